using UnityEngine;

/// <summary>
/// The platform's game service (leaderboards, achievements). Its pages open only for a player
/// signed in to the service; this client has no sign-in to it.
/// </summary>
internal class GameServicesManager
{
	private bool m_signedIn;

	internal string ServiceStr()
	{
		if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			return "Game Center";
		}
		return "Google Play Games";
	}

	internal bool ShowLeaderBoards()
	{
		return m_signedIn;
	}

	internal bool ShowAchievements()
	{
		return m_signedIn;
	}
}
