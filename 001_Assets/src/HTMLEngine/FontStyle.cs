/*
 * Style bit flags, so Bold|Italic is 3; Normal, 0, means none set.
 */
using System;

namespace HTMLEngine
{
	namespace Core
	{
		[Flags]
		internal enum FontStyle
		{
			Normal = 0x00,
			Bold = 0x01,
			Italic = 0x02,
			Underline = 0x04,
			Strike = 0x08
		}
	}
}
