// Part of the stand-in for the HTMLEngine library.

namespace HTMLEngine
{
	/// <summary>
	/// Where the engine's messages go (see HtEngine.RegisterLogger).
	/// </summary>
	public abstract class HtLogger
	{
		public abstract void Log(HtLogLevel level, string message);
	}
}
