// Stand-in for the game's server: the requests the client sends from its menu pages that the
// account and character handlers do not cover (the options page's "character stuck" reset, the
// world select page's discovery of the worlds' states).
using System;
using System.Net;
using Lidgren.Network;

namespace GameServer
{
	/// <summary>A world of the world list; every world is served by this server's game port.</summary>
	internal class WorldEntry
	{
		internal int m_id;
		internal string m_name;
		/// <summary>CWorldData.StatusCode: 0 Open, 1 Busy, 2 Full, 3 Closed.</summary>
		internal int m_status;
		internal bool m_loginAvailable = true;
	}

	internal partial class World
	{
		// The client picks a world on its own only when its id is above 1.
		internal readonly WorldEntry[] m_worldList = { new WorldEntry { m_id = 2, m_name = "Local" }, new WorldEntry { m_id = 3, m_name = "Second" } };
	}

	internal static class FrontEndHandlers
	{
		/// <summary>
		/// A discovery request is answered with each world's state, one response a world:
		/// VI worldId, B status, B loginAvailable.
		/// </summary>
		internal static void AnswerDiscovery(World world, NetServer server, IPEndPoint from)
		{
			Console.WriteLine("game: discovery from " + from);
			lock (world.Lock)
			{
				foreach (WorldEntry entry in world.m_worldList)
				{
					NetOutgoingMessage answer = server.CreateMessage();
					answer.WriteVariableInt32(entry.m_id);
					answer.Write((byte)entry.m_status);
					answer.Write((byte)(entry.m_loginAvailable ? 1 : 0));
					server.SendDiscoveryResponse(answer, from);
				}
			}
		}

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
