// Stand-in for the game's server: the keep-alive messages and the end of zone loading.
// Logging out is closing the connection (NetworkManager.logout), handled in GameProtocol.
using Assets.Engine.Enums;
using Lidgren.Network;

namespace GameServer
{
	internal class SessionHandlers
	{
		readonly GameProtocol m_protocol;

		internal SessionHandlers(GameProtocol protocol)
		{
			m_protocol = protocol;
		}

		internal void Register()
		{
			m_protocol.Register(NetworkCommandType.Inactivity, Inactivity);
			m_protocol.Register(NetworkCommandType.ClientBackgrounding, ClientBackgrounding);
			m_protocol.Register(NetworkCommandType.ClientResume, ClientResume);
			m_protocol.Register(NetworkCommandType.ZoningFinished, ZoningFinished);
		}

		/// <summary>D seconds the player has been idle.</summary>
		void Inactivity(Session session, NetIncomingMessage msg)
		{
			session.m_secondsInactive = msg.ReadDouble();
		}

		void ClientBackgrounding(Session session, NetIncomingMessage msg)
		{
			session.m_backgrounded = true;
		}

		void ClientResume(Session session, NetIncomingMessage msg)
		{
			session.m_backgrounded = false;
			session.m_secondsInactive = 0;
		}

		/// <summary>
		/// The client has loaded the zone of the started character. The zone's state (players, mobs,
		/// items) comes from later in-world handlers; AllZoningMessagesSent always ends it.
		/// </summary>
		void ZoningFinished(Session session, NetIncomingMessage msg)
		{
			if (session.m_character == null)
				return;
			session.m_zoneLoaded = true;
			ContentHandlers.SendEnteringZone(m_protocol, session);
			m_protocol.WorldHandlers.SendZoneState(session);
			ContentHandlers.SendCompletedTutorials(m_protocol, session);
			ContentHandlers.SendSettings(m_protocol, session);
			m_protocol.WorldHandlers.SendAbilities(session);
			m_protocol.Social.ZoneEntered(session);
			m_protocol.Send(session, m_protocol.CreateMessage(NetworkCommandType.AllZoningMessagesSent));
			m_protocol.Social.CompanionInView(session);
		}
	}
}
