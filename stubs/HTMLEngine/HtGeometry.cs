// Part of the stand-in for the HTMLEngine library.

namespace HTMLEngine
{
	/// <summary>
	/// A measured size in pixels.
	/// </summary>
	public struct HtSize
	{
		public int Width;
		public int Height;

		public HtSize(int width, int height)
		{
			Width = width;
			Height = height;
		}
	}

	/// <summary>
	/// A chunk's place on the page: X from the left of its line's start, Y down from the page top.
	/// </summary>
	public struct HtRect
	{
		public int X;
		public int Y;
		public int Width;
		public int Height;

		public override string ToString()
		{
			return string.Format("({0},{1} {2}x{3})", X, Y, Width, Height);
		}
	}
}
