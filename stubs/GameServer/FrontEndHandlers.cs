// Stand-in for the game's server: the requests the client sends from its menu pages that the
// account and character handlers do not cover (the options page's "character stuck" reset).
using Assets.Engine.Enums;
using Lidgren.Network;

namespace GameServer
{
	internal class FrontEndHandlers
	{
		readonly GameProtocol m_protocol;

		internal FrontEndHandlers(GameProtocol protocol)
		{
			m_protocol = protocol;
		}

		internal void Register()
		{
			m_protocol.Register(NetworkCommandType.CharacterStuck, CharacterStuck);
		}

		/// <summary>
		/// Empty. The character in play, else the account's last chosen one, goes back to the start
		/// zone's origin; the client awaits no reply.
		/// </summary>
		void CharacterStuck(Session session, NetIncomingMessage msg)
		{
			Account account = session.m_account;
			if (account == null)
				return;
			lock (m_protocol.World.Lock)
			{
				Character character = session.m_character ?? account.LastSelectedCharacter;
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
