// Part of the stand-in for Lidgren.Network.
using System.Net;

namespace Lidgren.Network
{
	/// <summary>
	/// A message handed out by the peer's ReadMessage, read from the start.
	/// </summary>
	public sealed class NetIncomingMessage : NetBuffer
	{
		readonly NetIncomingMessageType m_messageType;
		readonly NetConnection m_senderConnection;

		internal NetIncomingMessage(NetIncomingMessageType messageType, NetConnection senderConnection, byte[] data, int lengthBytes)
			: base(data, lengthBytes)
		{
			m_messageType = messageType;
			m_senderConnection = senderConnection;
		}

		public NetIncomingMessageType MessageType
		{
			get { return m_messageType; }
		}

		/// <summary>The connection the message came from or is about; null for none.</summary>
		public NetConnection SenderConnection
		{
			get { return m_senderConnection; }
		}

		/// <summary>The remote end point; a discovery response is sent back to it.</summary>
		public IPEndPoint SenderEndPoint
		{
			get { return m_senderConnection != null ? m_senderConnection.RemoteEndPoint : null; }
		}

		public override string ToString()
		{
			return "[NetIncomingMessage " + m_messageType + " " + LengthBytes + " bytes]";
		}
	}
}
