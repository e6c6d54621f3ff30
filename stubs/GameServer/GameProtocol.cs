// Stand-in for the game's server: the game port. Accepts the client's connections (Lidgren stand-in
// NetServer, application identifier "Chat"), reads the command id each message starts with and hands
// the rest to the handler registered for it.
using System;
using System.Collections.Generic;
using System.Threading;
using Assets.Engine.Enums;
using Lidgren.Network;

namespace GameServer
{
	/// <summary>
	/// One client connection: who is logged in on it and which character it plays.
	/// </summary>
	internal partial class Session
	{
		internal NetConnection m_connection;
		internal Account m_account;
		internal uint m_sessionID;
		internal Character m_character;
		internal bool m_zoneLoaded;
		internal bool m_backgrounded;
		internal double m_secondsInactive;

		internal bool LoggedIn
		{
			get { return m_account != null; }
		}
	}

	internal delegate void CommandHandler(Session session, NetIncomingMessage msg);

	internal class GameProtocol
	{
		internal const string APP_IDENTIFIER = "Chat";

		readonly World m_world;
		readonly NetServer m_server;
		readonly Dictionary<NetworkCommandType, CommandHandler> m_handlers = new Dictionary<NetworkCommandType, CommandHandler>();
		readonly Dictionary<NetConnection, Session> m_sessions = new Dictionary<NetConnection, Session>();
		WorldHandlers m_worldHandlers;
		Thread m_thread;
		volatile bool m_running;

		internal GameProtocol(World world, int port)
		{
			m_world = world;
			NetPeerConfiguration config = new NetPeerConfiguration(APP_IDENTIFIER);
			config.Port = port;
			m_server = new NetServer(config);
			new AccountHandlers(this).Register();
			new CharacterHandlers(this).Register();
			new SessionHandlers(this).Register();
			new ItemHandlers(this).Register();
			new TradeHandlers(this).Register();
			new MailHandlers(this).Register();
			new PremiumHandlers(this).Register();
			Content = new ContentHandlers(this);
			Content.Register();
			m_worldHandlers = new WorldHandlers(this);
			m_worldHandlers.Register();
			Social = new SocialHandlers(this);
			Social.Register();
			Support = new SupportHandlers(this);
			Support.Register();
			new DeveloperHandlers(this).Register();
		}

		/// <summary>The social and server-driven replies; tests and the companion's moves go through them.</summary>
		internal readonly SocialHandlers Social;
		internal readonly ContentHandlers Content;
		internal readonly SupportHandlers Support;

		internal World World
		{
			get { return m_world; }
		}

		internal int Port
		{
			get { return m_server.Port; }
		}

		internal void Register(NetworkCommandType command, CommandHandler handler)
		{
			m_handlers[command] = handler;
		}

		internal void Start()
		{
			m_server.Start();
			m_running = true;
			m_thread = new Thread(Run);
			m_thread.IsBackground = true;
			m_thread.Name = "GameProtocol";
			m_thread.Start();
		}

		internal void Stop()
		{
			m_running = false;
			if (m_thread != null)
				m_thread.Join();
			m_server.Shutdown("server stopping");
		}

		internal NetOutgoingMessage CreateMessage(NetworkCommandType command)
		{
			NetOutgoingMessage msg = m_server.CreateMessage();
			msg.WriteVariableUInt32((uint)command);
			return msg;
		}

		internal void Send(Session session, NetOutgoingMessage msg)
		{
			m_server.SendMessage(msg, session.m_connection, NetDeliveryMethod.ReliableOrdered);
		}

		internal WorldHandlers WorldHandlers
		{
			get { return m_worldHandlers; }
		}

		/// <summary>The live sessions playing a character.</summary>
		internal List<Session> Playing()
		{
			List<Session> found = new List<Session>();
			foreach (Session session in m_sessions.Values)
			{
				if (session.m_character != null)
					found.Add(session);
			}
			return found;
		}

		/// <summary>The other live sessions logged in to an account.</summary>
		internal List<Session> SessionsOf(Account account)
		{
			List<Session> found = new List<Session>();
			foreach (Session session in m_sessions.Values)
			{
				if (session.m_account == account)
					found.Add(session);
			}
			return found;
		}

		/// <summary>The live session playing a character, null when it is offline.</summary>
		internal Session SessionOf(Character character)
		{
			foreach (Session session in m_sessions.Values)
			{
				if (character != null && session.m_character == character)
					return session;
			}
			return null;
		}

		/// <summary>The live session playing the character; null when nobody plays it.</summary>
		internal Session SessionPlaying(Character character)
		{
			return SessionOf(character);
		}

		void Run()
		{
			while (m_running)
			{
				NetIncomingMessage msg = m_server.ReadMessage();
				if (msg == null)
				{
					Thread.Sleep(5);
					continue;
				}
				try
				{
					Handle(msg);
				}
				catch (Exception e)
				{
					Console.WriteLine("game: message from " + msg.SenderConnection + " failed: " + e.Message);
				}
			}
		}

		void Handle(NetIncomingMessage msg)
		{
			NetConnection connection = msg.SenderConnection;
			switch (msg.MessageType)
			{
				case NetIncomingMessageType.StatusChanged:
					{
						NetConnectionStatus status = (NetConnectionStatus)msg.ReadByte();
						string reason = msg.ReadString();
						if (status == NetConnectionStatus.Connected)
						{
							Session session = new Session();
							session.m_connection = connection;
							m_sessions[connection] = session;
							Console.WriteLine("game: " + connection.RemoteEndPoint + " connected");
						}
						else if (status == NetConnectionStatus.Disconnected)
						{
							Session session;
							if (m_sessions.TryGetValue(connection, out session))
							{
								m_sessions.Remove(connection);
								Console.WriteLine("game: " + (session.LoggedIn ? session.m_account.m_user : "(not logged in)") + " logged out (" + reason + ")");
							}
						}
						break;
					}
				case NetIncomingMessageType.DiscoveryRequest:
					FrontEndHandlers.AnswerDiscovery(m_world, m_server, msg.SenderEndPoint);
					break;
				case NetIncomingMessageType.Data:
					{
						Session session;
						if (!m_sessions.TryGetValue(connection, out session))
							break;
						NetworkCommandType command = (NetworkCommandType)msg.ReadVariableUInt32();
						CommandHandler handler;
						if (m_handlers.TryGetValue(command, out handler))
						{
							lock (m_world.Lock)
							{
								handler(session, msg);
							}
						}
						else
						{
							Console.WriteLine("game: no handler for " + command);
						}
						break;
					}
			}
		}
	}
}
