// Part of the stand-in for the HTMLEngine library.

namespace HTMLEngine
{
	/// <summary>
	/// An image as the device loaded it, with its own size in pixels.
	/// </summary>
	public abstract class HtImage
	{
		public abstract int Width { get; }
		public abstract int Height { get; }
	}
}
