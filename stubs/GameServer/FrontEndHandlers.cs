// Stand-in for the game's server: the requests the client sends from its menu pages that the
// account and character handlers do not cover (the options page's "character stuck" reset).

namespace GameServer
{
	internal static class FrontEndHandlers
	{
		/// <summary>
		/// The options page's "character stuck" reset before play: the account's last chosen
		/// character goes back to the start zone's origin; the client awaits no reply.
		/// </summary>
		internal static void ResetLastSelected(Session session, World world)
		{
			Account account = session.m_account;
			if (account == null)
				return;
			lock (world.Lock)
			{
				Character character = account.LastSelectedCharacter;
				if (character == null)
					return;
				character.m_zoneID = World.START_ZONE;
				character.m_x = character.m_y = character.m_z = 0f;
			}
		}
	}

	internal partial class Account
	{
		internal Character LastSelectedCharacter
		{
			get
			{
				foreach (Character character in m_slots)
				{
					if (character != null && (int)character.m_id == m_lastSelectedCharacterID)
						return character;
				}
				return null;
			}
		}
	}
}
