/*
 * Horizontal alignment codes 0 to 3, with Left, 0, as the default.
 */
namespace HTMLEngine
{
	namespace Core
	{
		internal enum TextAlign
		{
			Left = 0,
			Right,
			Center,
			Justify
		}
	}
}
