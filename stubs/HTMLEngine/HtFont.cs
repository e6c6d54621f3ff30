// Part of the stand-in for the HTMLEngine library.

namespace HTMLEngine
{
	/// <summary>
	/// A font as the device loaded it: face, pixel size and style, and how wide text is in it.
	/// </summary>
	public abstract class HtFont
	{
		protected HtFont(string face, int size, bool bold, bool italic)
		{
			Face = face;
			Size = size;
			Bold = bold;
			Italic = italic;
		}

		public string Face { get; private set; }
		public int Size { get; private set; }
		public bool Bold { get; private set; }
		public bool Italic { get; private set; }

		/// <summary>
		/// The width and height the text takes on one line.
		/// </summary>
		public abstract HtSize Measure(string text);

		public override string ToString()
		{
			return string.Format("{0} {1}{2}{3}", Face, Size, Bold ? " bold" : string.Empty, Italic ? " italic" : string.Empty);
		}
	}
}
