using UnityEngine;

/// <summary>
/// The device platforms the mobile SDKs run on.
/// </summary>
internal static class SupportedPlatforms
{
	internal static bool IsRuntimePlatform(RuntimePlatform platform)
	{
		return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer;
	}
}
