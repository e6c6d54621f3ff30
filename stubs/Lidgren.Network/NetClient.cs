// Part of the stand-in for Lidgren.Network.
using System;

namespace Lidgren.Network
{
	/// <summary>
	/// A peer with at most one connection, to a server.
	/// </summary>
	public class NetClient : NetPeer
	{
		NetConnection m_serverConnection;

		public NetClient(NetPeerConfiguration config)
			: base(config)
		{
		}

		/// <summary>
		/// Starts connecting in the background and returns the connection at once; a StatusChanged message
		/// tells when it is Connected, or Disconnected with the reason when it cannot be made.
		/// </summary>
		public NetConnection Connect(string host, int port)
		{
			if (!IsRunning)
				throw new InvalidOperationException("Must call Start() first");
			if (host == null)
				throw new ArgumentNullException("host");
			NetConnection previous = m_serverConnection;
			if (previous != null && previous.Status != NetConnectionStatus.Disconnected)
				throw new InvalidOperationException("Connect attempt failed; already connected");
			NetConnection connection = new NetConnection(this, null);
			m_serverConnection = connection;
			AddConnection(connection);
			connection.BeginConnect(host, port);
			return connection;
		}

		public void SendMessage(NetOutgoingMessage msg, NetDeliveryMethod method)
		{
			NetConnection connection = m_serverConnection;
			if (connection != null)
				SendMessage(msg, connection, method);
		}

		public void Disconnect(string byeMessage)
		{
			NetConnection connection = m_serverConnection;
			if (connection != null)
				connection.Disconnect(byeMessage);
		}
	}
}
