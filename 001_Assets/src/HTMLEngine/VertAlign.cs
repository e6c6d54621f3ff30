/*
 * Vertical alignment codes 0 to 2, with Top, 0, as the default.
 */
namespace HTMLEngine
{
	namespace Core
	{
		internal enum VertAlign
		{
			Top = 0, 
			Middle,
			Bottom
		}
	}
}
