// Part of the stand-in for the HTMLEngine library.
using UnityEngine;

namespace HTMLEngine.Unity3D
{
	/// <summary>
	/// Writes the engine's messages to the engine's log, warnings and errors as such.
	/// </summary>
	public class Unity3DLogger : HtLogger
	{
		public override void Log(HtLogLevel level, string message)
		{
			switch (level)
			{
			case HtLogLevel.Error:
				Debug.LogError(message);
				break;
			case HtLogLevel.Warning:
				Debug.LogWarning(message);
				break;
			default:
				Debug.Log(message);
				break;
			}
		}
	}
}
