/*
 * Text effect codes 0 to 2, declared without the Flags attribute.
 */
namespace HTMLEngine
{
	namespace Core
	{
		public enum DrawTextEffect
		{
			None = 0,
			Shadow = 1,
			Outline = 2
		}
	}
}
