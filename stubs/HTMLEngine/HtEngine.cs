// Part of the stand-in for the HTMLEngine library.
using HTMLEngine.Core;

namespace HTMLEngine
{
	/// <summary>
	/// The engine's settings and registrations: the device it draws with, the logger, link styling
	/// and defaults.
	/// </summary>
	public static class HtEngine
	{
		private static HtDevice s_device;
		private static HtLogger s_logger;

		static HtEngine()
		{
			DefaultColor = HtColor.white;
			DefaultFontFace = "default";
			DefaultFontSize = 16;
			LinkHoverColor = HtColor.white;
			LinkPressedFactor = 1f;
			LinkFunctionName = string.Empty;
		}

		public static HtColor DefaultColor { get; set; }
		public static string DefaultFontFace { get; set; }
		public static int DefaultFontSize { get; set; }

		/// <summary>
		/// The message a clicked link sends to its link object.
		/// </summary>
		public static string LinkFunctionName { get; set; }

		/// <summary>
		/// The colour a link takes while the pointer is over it.
		/// </summary>
		public static HtColor LinkHoverColor { get; set; }

		/// <summary>
		/// How much of its colour a link keeps while it is pressed (0.5 is half as bright).
		/// </summary>
		public static float LinkPressedFactor { get; set; }

		public static HtDevice Device
		{
			get { return s_device; }
		}

		public static void RegisterDevice(HtDevice device)
		{
			s_device = device;
		}

		public static void RegisterLogger(HtLogger logger)
		{
			s_logger = logger;
		}

		/// <summary>
		/// A compiler from the pool; its Dispose gives it back.
		/// </summary>
		public static HtCompiler GetCompiler()
		{
			return OP<HtCompiler>.Acquire();
		}

		public static void Log(HtLogLevel level, string format, params object[] args)
		{
			if (s_logger == null)
			{
				return;
			}
			string message = args != null && args.Length > 0 ? string.Format(format, args) : format;
			s_logger.Log(level, message);
		}

		/// <summary>
		/// The font text without a font of its own is measured and drawn in.
		/// </summary>
		internal static HtFont DefaultFont
		{
			get { return s_device != null ? s_device.LoadFont(DefaultFontFace, DefaultFontSize, false, false) : null; }
		}
	}
}
