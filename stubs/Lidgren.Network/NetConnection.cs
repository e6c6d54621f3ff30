// Part of the stand-in for Lidgren.Network.
using System;
using System.Buffers.Binary;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Lidgren.Network
{
	/// <summary>
	/// One TCP link between two peers. Each frame is a 4-byte little-endian length, a kind byte and the body.
	/// The client opens with its application identifier, the server accepts or says why not; after that each
	/// side pings the other every second to measure the roundtrip and the remote clock's offset.
	/// A discovery link opens with a discovery request instead, takes the server's discovery responses and
	/// never connects; it closes when idle past the timeout.
	/// A reader thread queues the received messages on the peer in arrival order.
	/// </summary>
	public sealed class NetConnection
	{
		/// <summary>
		/// These frames travel over one TCP stream per link, whereas Lidgren runs its own protocol
		/// over UDP, with unconnected packets, resends and fragmentation; none of that exists in
		/// this code.
		/// </summary>
		const byte FrameData = 0;
		const byte FrameConnect = 1;
		const byte FrameAccept = 2;
		const byte FrameDisconnect = 3;
		const byte FramePing = 4;
		const byte FramePong = 5;
		const byte FrameDiscoveryRequest = 6;
		const byte FrameDiscoveryResponse = 7;
		const int MaxFrameBytes = 64 * 1024 * 1024;

		readonly NetPeer m_peer;
		readonly object m_stateLock = new object();
		readonly object m_sendLock = new object();
		Socket m_socket;
		NetworkStream m_stream;
		volatile NetConnectionStatus m_status;
		IPEndPoint m_remoteEndPoint;
		double m_lastHeard;
		float m_averageRoundtripTime;
		double m_remoteTimeOffset;
		bool m_measured;

		internal NetConnection(NetPeer peer, IPEndPoint remoteEndPoint)
		{
			m_peer = peer;
			m_remoteEndPoint = remoteEndPoint;
			m_status = NetConnectionStatus.None;
			Volatile.Write(ref m_lastHeard, NetTime.Now);
		}

		public NetConnectionStatus Status
		{
			get { return m_status; }
		}

		public IPEndPoint RemoteEndPoint
		{
			get { return m_remoteEndPoint; }
		}

		/// <summary>Smoothed roundtrip of the pings, in seconds; 0 before the first answer.</summary>
		public float AverageRoundtripTime
		{
			get { lock (m_stateLock) return m_averageRoundtripTime; }
		}

		/// <summary>Remote NetTime.Now minus local NetTime.Now, in seconds, estimated from the pings.</summary>
		public double RemoteTimeOffset
		{
			get { lock (m_stateLock) return m_remoteTimeOffset; }
		}

		public object Tag { get; set; }

		public void Disconnect(string byeMessage)
		{
			Close(byeMessage, true);
		}

		public override string ToString()
		{
			return "[NetConnection " + m_remoteEndPoint + " " + m_status + "]";
		}

		internal void BeginConnect(string host, int port)
		{
			m_status = NetConnectionStatus.InitiatedConnect;
			StartThread("NetConnection connect " + host + ":" + port, () => ConnectAndRead(host, port, FrameConnect));
		}

		/// <summary>
		/// Discovery here opens a TCP link of its own and sends the request as that link's first
		/// frame, then takes the answers on it; Lidgren sends the request as one unconnected UDP
		/// packet.
		/// </summary>
		internal void BeginDiscover(string host, int port)
		{
			StartThread("NetConnection discover " + host + ":" + port, () => ConnectAndRead(host, port, FrameDiscoveryRequest));
		}

		internal void SendDiscoveryResponse(NetOutgoingMessage msg)
		{
			SendFrame(FrameDiscoveryResponse, msg.m_data, msg.m_lengthBytes);
		}

		internal void BeginAccepted(Socket socket)
		{
			lock (m_stateLock)
			{
				m_socket = socket;
				m_stream = new NetworkStream(socket, true);
			}
			StartThread("NetConnection " + m_remoteEndPoint, ReadLoop);
		}

		internal void SendData(NetOutgoingMessage msg)
		{
			if (m_status != NetConnectionStatus.Connected)
				return;
			SendFrame(FrameData, msg.m_data, msg.m_lengthBytes);
		}

		internal void Heartbeat(double now)
		{
			NetConnectionStatus status = m_status;
			if (status == NetConnectionStatus.Disconnected)
				return;
			if (now - Volatile.Read(ref m_lastHeard) > NetPeer.ConnectionTimeout)
			{
				Close("Connection timed out", true);
				return;
			}
			if (status == NetConnectionStatus.Connected)
				SendPing();
		}

		/// <summary>
		/// Ends the link once; a StatusChanged Disconnected with the reason is queued when the link had been
		/// connected or was being connected from here.
		/// </summary>
		internal void Close(string reason, bool notifyRemote)
		{
			NetConnectionStatus previous;
			Socket socket;
			lock (m_stateLock)
			{
				previous = m_status;
				if (previous == NetConnectionStatus.Disconnected)
					return;
				m_status = NetConnectionStatus.Disconnected;
				socket = m_socket;
			}
			if (notifyRemote && socket != null)
				SendFrame(FrameDisconnect, StringBody(reason));
			if (socket != null)
			{
				try
				{
					socket.Shutdown(SocketShutdown.Both);
				}
				catch (SocketException)
				{
				}
				catch (ObjectDisposedException)
				{
				}
				socket.Close();
			}
			m_peer.RemoveConnection(this);
			if (previous == NetConnectionStatus.Connected || previous == NetConnectionStatus.InitiatedConnect)
				DeliverStatus(NetConnectionStatus.Disconnected, reason);
		}

		static void StartThread(string name, ThreadStart start)
		{
			Thread thread = new Thread(start);
			thread.IsBackground = true;
			thread.Name = name;
			thread.Start();
		}

		void ConnectAndRead(string host, int port, byte opening)
		{
			Socket socket = null;
			string failure = "no response from remote host";
			try
			{
				IPAddress[] addresses = Dns.GetHostAddresses(host).OrderBy(a => a.AddressFamily == AddressFamily.InterNetwork ? 0 : 1).ToArray();
				foreach (IPAddress address in addresses)
				{
					Socket attempt = new Socket(address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
					try
					{
						Task connecting = attempt.ConnectAsync(address, port);
						if (connecting.Wait(TimeSpan.FromSeconds(NetPeer.ConnectionTimeout)))
						{
							m_remoteEndPoint = new IPEndPoint(address, port);
							socket = attempt;
							break;
						}
					}
					catch (AggregateException e)
					{
						failure = e.InnerException != null ? e.InnerException.Message : e.Message;
					}
					attempt.Close();
				}
			}
			catch (SocketException e)
			{
				failure = e.Message;
			}
			catch (ArgumentException e)
			{
				failure = e.Message;
			}
			if (socket == null)
			{
				Close("Failed to establish connection - " + failure, false);
				return;
			}
			socket.NoDelay = true;
			lock (m_stateLock)
			{
				if (m_status == NetConnectionStatus.Disconnected)
				{
					socket.Close();
					return;
				}
				m_socket = socket;
				m_stream = new NetworkStream(socket, true);
			}
			SendFrame(opening, StringBody(m_peer.Configuration.AppIdentifier));
			ReadLoop();
		}

		void ReadLoop()
		{
			string reason = "Connection closed by remote host";
			NetworkStream stream;
			lock (m_stateLock)
			{
				stream = m_stream;
			}
			try
			{
				byte[] header = new byte[5];
				while (true)
				{
					stream.ReadExactly(header, 0, 5);
					int length = BinaryPrimitives.ReadInt32LittleEndian(header);
					// A length below 1 (no kind byte) or above 64 MB ends the link; Lidgren splits
					// large messages into fragments instead.
					if (length < 1 || length > MaxFrameBytes)
					{
						reason = "Bad frame received";
						break;
					}
					byte[] body = new byte[length - 1];
					stream.ReadExactly(body, 0, body.Length);
					Volatile.Write(ref m_lastHeard, NetTime.Now);
					if (!HandleFrame(header[4], body))
						return;
				}
			}
			catch (EndOfStreamException)
			{
			}
			catch (IOException e)
			{
				reason = e.InnerException != null ? e.InnerException.Message : e.Message;
			}
			catch (ObjectDisposedException)
			{
			}
			catch (InvalidOperationException e)
			{
				reason = "Bad frame received: " + e.Message;
			}
			Close(reason, false);
		}

		/// <summary>Handles one frame; false once the link is closed.</summary>
		bool HandleFrame(byte kind, byte[] body)
		{
			NetBuffer buffer = new NetBuffer(body, body.Length);
			switch (kind)
			{
				case FrameData:
					if (m_status == NetConnectionStatus.Connected)
						m_peer.Deliver(new NetIncomingMessage(NetIncomingMessageType.Data, this, body, body.Length));
					return true;
				case FrameConnect:
					if (!(m_peer is NetServer) || m_status != NetConnectionStatus.None)
						return true;
					if (buffer.ReadString() != m_peer.Configuration.AppIdentifier)
					{
						Close("Wrong application identifier!", true);
						return false;
					}
					SendFrame(FrameAccept, null);
					SetConnected();
					return true;
				case FrameAccept:
					if (m_status == NetConnectionStatus.InitiatedConnect)
						SetConnected();
					return true;
				case FrameDiscoveryRequest:
					if (m_peer is NetServer && m_status == NetConnectionStatus.None)
						m_peer.Deliver(new NetIncomingMessage(NetIncomingMessageType.DiscoveryRequest, this, body, body.Length));
					return true;
				case FrameDiscoveryResponse:
					if (!(m_peer is NetServer) && m_status == NetConnectionStatus.None)
						m_peer.Deliver(new NetIncomingMessage(NetIncomingMessageType.DiscoveryResponse, this, body, body.Length));
					return true;
				case FrameDisconnect:
					Close(buffer.ReadString(), false);
					return false;
				case FramePing:
					{
						NetBuffer pong = new NetBuffer(new byte[16], 0);
						pong.Write(buffer.ReadDouble());
						pong.Write(NetTime.Now);
						SendFrame(FramePong, pong);
						return true;
					}
				case FramePong:
					UpdateTiming(buffer.ReadDouble(), buffer.ReadDouble());
					return true;
				default:
					return true;
			}
		}

		void SetConnected()
		{
			lock (m_stateLock)
			{
				if (m_status == NetConnectionStatus.Disconnected)
					return;
				m_status = NetConnectionStatus.Connected;
			}
			DeliverStatus(NetConnectionStatus.Connected, "Connected");
			SendPing();
		}

		void SendPing()
		{
			NetBuffer ping = new NetBuffer(new byte[8], 0);
			ping.Write(NetTime.Now);
			SendFrame(FramePing, ping);
		}

		void UpdateTiming(double sentAt, double remoteNow)
		{
			double now = NetTime.Now;
			double roundtrip = Math.Max(0.0, now - sentAt);
			double offset = remoteNow + roundtrip / 2 - now;
			lock (m_stateLock)
			{
				if (!m_measured)
				{
					m_averageRoundtripTime = (float)roundtrip;
					m_remoteTimeOffset = offset;
					m_measured = true;
				}
				else
				{
					m_averageRoundtripTime = (float)(m_averageRoundtripTime * 0.7 + roundtrip * 0.3);
					m_remoteTimeOffset = m_remoteTimeOffset * 0.7 + offset * 0.3;
				}
			}
		}

		void DeliverStatus(NetConnectionStatus status, string reason)
		{
			NetBuffer body = new NetBuffer(new byte[32], 0);
			body.Write((byte)status);
			body.Write(reason);
			m_peer.Deliver(new NetIncomingMessage(NetIncomingMessageType.StatusChanged, this, body.m_data, body.m_lengthBytes));
		}

		static NetBuffer StringBody(string value)
		{
			NetBuffer body = new NetBuffer(new byte[32], 0);
			body.Write(value);
			return body;
		}

		void SendFrame(byte kind, NetBuffer body)
		{
			if (body == null)
				SendFrame(kind, Array.Empty<byte>(), 0);
			else
				SendFrame(kind, body.m_data, body.m_lengthBytes);
		}

		void SendFrame(byte kind, byte[] data, int length)
		{
			NetworkStream stream;
			lock (m_stateLock)
			{
				stream = m_stream;
			}
			if (stream == null)
				return;
			byte[] frame = new byte[5 + length];
			BinaryPrimitives.WriteInt32LittleEndian(frame, length + 1);
			frame[4] = kind;
			Buffer.BlockCopy(data, 0, frame, 5, length);
			string failure = null;
			lock (m_sendLock)
			{
				try
				{
					stream.Write(frame, 0, frame.Length);
				}
				catch (IOException e)
				{
					failure = e.InnerException != null ? e.InnerException.Message : e.Message;
				}
				catch (ObjectDisposedException)
				{
					failure = "Connection closed";
				}
			}
			if (failure != null)
				Close(failure, false);
		}
	}
}
