// Stand-in for the game's server: the developers' side of it. The error reports a test build's
// client sends (its crash reporter) are kept; the server debug message (CController.ServerDebugMessage
// reads it) shows name/value pairs on a logged-in client.
using System;
using System.Collections.Generic;
using Assets.Engine.Enums;
using Lidgren.Network;

namespace GameServer
{
	internal partial class World
	{
		/// <summary>The error reports received, oldest first, as "user: text".</summary>
		internal readonly List<string> m_errorReports = new List<string>();
	}

	internal class DeveloperHandlers
	{
		// SERVER_DEBUG_TYPES
		const int SERVER_DEBUG_KEY_VAR = 2;

		/// <summary>Opens and closes the debug message's sections; any value no section starts with.</summary>
		const int DEBUG_KEY = -1;

		readonly GameProtocol m_protocol;

		internal DeveloperHandlers(GameProtocol protocol)
		{
			m_protocol = protocol;
		}

		internal void Register()
		{
			m_protocol.Register(NetworkCommandType.ErrorReport, ErrorReport);
		}

		/// <summary>S text.</summary>
		void ErrorReport(Session session, NetIncomingMessage msg)
		{
			string report = (session.LoggedIn ? session.m_account.m_user : "(not logged in)") + ": " + msg.ReadString();
			m_protocol.World.m_errorReports.Add(report);
			Console.WriteLine("game: error report from " + report);
		}

		/// <summary>
		/// I key, then per pair I SERVER_DEBUG_KEY_VAR, S name, S value, then I key. False when the
		/// account has no live session.
		/// </summary>
		internal static bool SendDebugValues(GameProtocol protocol, Account account, IDictionary<string, string> values)
		{
			List<Session> sessions;
			lock (protocol.World.Lock)
			{
				sessions = protocol.SessionsOf(account);
			}
			if (sessions.Count == 0)
				return false;
			foreach (Session session in sessions)
			{
				NetOutgoingMessage msg = protocol.CreateMessage(NetworkCommandType.ServerDebugMessage);
				msg.Write(DEBUG_KEY);
				foreach (KeyValuePair<string, string> pair in values)
				{
					msg.Write(SERVER_DEBUG_KEY_VAR);
					msg.Write(pair.Key);
					msg.Write(pair.Value);
				}
				msg.Write(DEBUG_KEY);
				protocol.Send(session, msg);
			}
			return true;
		}
	}
}
