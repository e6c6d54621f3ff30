// Part of the stand-in for Lidgren.Network.
using System.Diagnostics;

namespace Lidgren.Network
{
	/// <summary>
	/// Local clock shared by every peer in the process: seconds since the first use.
	/// </summary>
	public static class NetTime
	{
		static readonly Stopwatch s_clock = Stopwatch.StartNew();

		public static double Now
		{
			get { return s_clock.Elapsed.TotalSeconds; }
		}
	}
}
