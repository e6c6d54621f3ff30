// Part of the stand-in for Lidgren.Network.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Threading;

namespace Lidgren.Network
{
	/// <summary>
	/// What client and server share: the queue ReadMessage polls (filled by the connections' reader threads),
	/// the connections, and a once-a-second heartbeat that pings each connection and drops silent ones.
	/// </summary>
	public abstract class NetPeer
	{
		internal const double PingInterval = 1.0;
		internal const double ConnectionTimeout = 25.0;

		readonly NetPeerConfiguration m_configuration;
		readonly ConcurrentQueue<NetIncomingMessage> m_incoming = new ConcurrentQueue<NetIncomingMessage>();
		readonly List<NetConnection> m_connections = new List<NetConnection>();
		readonly object m_lock = new object();
		Timer m_heartbeat;
		volatile bool m_running;

		protected NetPeer(NetPeerConfiguration configuration)
		{
			if (configuration == null)
				throw new ArgumentNullException("configuration");
			m_configuration = configuration;
		}

		public NetPeerConfiguration Configuration
		{
			get { return m_configuration; }
		}

		/// <summary>The local port listened on (servers), 0 when not listening.</summary>
		public int Port { get; protected set; }

		internal bool IsRunning
		{
			get { return m_running; }
		}

		public void Start()
		{
			lock (m_lock)
			{
				if (m_running)
					return;
				OnStart();
				m_running = true;
				m_heartbeat = new Timer(Heartbeat, null, TimeSpan.FromSeconds(PingInterval), TimeSpan.FromSeconds(PingInterval));
			}
		}

		/// <summary>Disconnects every connection with the given reason and stops listening.</summary>
		public void Shutdown(string bye)
		{
			List<NetConnection> connections;
			lock (m_lock)
			{
				if (!m_running)
					return;
				m_running = false;
				m_heartbeat.Dispose();
				m_heartbeat = null;
				OnShutdown();
				connections = new List<NetConnection>(m_connections);
			}
			foreach (NetConnection connection in connections)
				connection.Close(bye, true);
		}

		/// <summary>The next queued message, or null when none is waiting.</summary>
		public NetIncomingMessage ReadMessage()
		{
			NetIncomingMessage message;
			return m_incoming.TryDequeue(out message) ? message : null;
		}

		public NetOutgoingMessage CreateMessage()
		{
			return new NetOutgoingMessage();
		}

		/// <summary>Sends a copy of the message to the recipient; dropped when it is not connected.</summary>
		public void SendMessage(NetOutgoingMessage msg, NetConnection recipient, NetDeliveryMethod method)
		{
			if (msg == null)
				throw new ArgumentNullException("msg");
			if (recipient == null)
				throw new ArgumentNullException("recipient");
			recipient.SendData(msg);
		}

		/// <summary>
		/// Asks the server at host:port for its state on a link of its own; each answer it sends comes as a
		/// DiscoveryResponse message. No answer (no server there) raises nothing.
		/// </summary>
		public void DiscoverKnownPeer(string host, int serverPort)
		{
			NetConnection connection = new NetConnection(this, null);
			if (AddConnection(connection))
				connection.BeginDiscover(host, serverPort);
		}

		/// <summary>Answers the discovery request that came from the recipient.</summary>
		public void SendDiscoveryResponse(NetOutgoingMessage msg, IPEndPoint recipient)
		{
			NetConnection connection;
			lock (m_lock)
			{
				connection = m_connections.Find(c => recipient.Equals(c.RemoteEndPoint));
			}
			if (connection != null)
				connection.SendDiscoveryResponse(msg);
		}

		protected virtual void OnStart()
		{
		}

		protected virtual void OnShutdown()
		{
		}

		internal void Deliver(NetIncomingMessage message)
		{
			m_incoming.Enqueue(message);
		}

		internal bool AddConnection(NetConnection connection)
		{
			lock (m_lock)
			{
				if (!m_running)
					return false;
				m_connections.Add(connection);
				return true;
			}
		}

		internal void RemoveConnection(NetConnection connection)
		{
			lock (m_lock)
			{
				m_connections.Remove(connection);
			}
		}

		void Heartbeat(object state)
		{
			List<NetConnection> connections;
			lock (m_lock)
			{
				connections = new List<NetConnection>(m_connections);
			}
			double now = NetTime.Now;
			foreach (NetConnection connection in connections)
				connection.Heartbeat(now);
		}
	}
}
