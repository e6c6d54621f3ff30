// Part of the stand-in for the HTMLEngine library.
using System.Globalization;

namespace HTMLEngine
{
	/// <summary>
	/// A colour as red, green, blue and alpha bytes.
	/// </summary>
	public struct HtColor
	{
		public byte R;
		public byte G;
		public byte B;
		public byte A;

		public HtColor(byte r, byte g, byte b, byte a)
		{
			R = r;
			G = g;
			B = b;
			A = a;
		}

		public static HtColor white
		{
			get { return new HtColor(255, 255, 255, 255); }
		}

		public static HtColor black
		{
			get { return new HtColor(0, 0, 0, 255); }
		}

		/// <summary>
		/// Reads "#RGB", "#RRGGBB", "#RRGGBBAA" (the '#' may be left out) or one of the basic HTML
		/// colour names; anything else gives white.
		/// </summary>
		public static HtColor Parse(string text)
		{
			if (string.IsNullOrEmpty(text))
			{
				return white;
			}
			string s = text.Trim();
			switch (s.ToLowerInvariant())
			{
			case "white": return white;
			case "black": return black;
			case "red": return new HtColor(255, 0, 0, 255);
			case "green": return new HtColor(0, 128, 0, 255);
			case "lime": return new HtColor(0, 255, 0, 255);
			case "blue": return new HtColor(0, 0, 255, 255);
			case "yellow": return new HtColor(255, 255, 0, 255);
			case "gray":
			case "grey": return new HtColor(128, 128, 128, 255);
			case "silver": return new HtColor(192, 192, 192, 255);
			case "orange": return new HtColor(255, 165, 0, 255);
			}
			if (s.StartsWith("#"))
			{
				s = s.Substring(1);
			}
			uint v;
			if (!uint.TryParse(s, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out v))
			{
				return white;
			}
			switch (s.Length)
			{
			case 3:
				return new HtColor((byte)(((v >> 8) & 0xF) * 17), (byte)(((v >> 4) & 0xF) * 17), (byte)((v & 0xF) * 17), 255);
			case 6:
				return new HtColor((byte)(v >> 16), (byte)(v >> 8), (byte)v, 255);
			case 8:
				return new HtColor((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
			}
			return white;
		}

		public override bool Equals(object obj)
		{
			return obj is HtColor && this == (HtColor)obj;
		}

		public override int GetHashCode()
		{
			return (R << 24) | (G << 16) | (B << 8) | A;
		}

		public static bool operator ==(HtColor a, HtColor b)
		{
			return a.R == b.R && a.G == b.G && a.B == b.B && a.A == b.A;
		}

		public static bool operator !=(HtColor a, HtColor b)
		{
			return !(a == b);
		}

		public override string ToString()
		{
			return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", R, G, B, A);
		}
	}
}
