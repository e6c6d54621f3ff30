/*
 * A flag set, so Underline|Strike gives 3 for both; None is 0.
 */
using System;

namespace HTMLEngine
{
	namespace Core
	{
		[Flags]
		internal enum DrawTextDeco
		{
			None = 0,
			Underline = 1,
			Strike = 2
		}
	}
}
