// Part of the stand-in for Lidgren.Network.
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Lidgren.Network
{
	/// <summary>
	/// A peer that listens on 127.0.0.1 at the configuration's Port (0 = a free port, read back from Port)
	/// and accepts every client with the same application identifier.
	/// </summary>
	public class NetServer : NetPeer
	{
		TcpListener m_listener;

		public NetServer(NetPeerConfiguration config)
			: base(config)
		{
		}

		protected override void OnStart()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, Configuration.Port);
			listener.Start();
			m_listener = listener;
			Port = ((IPEndPoint)listener.LocalEndpoint).Port;
			Thread thread = new Thread(() => AcceptLoop(listener));
			thread.IsBackground = true;
			thread.Name = "NetServer accept " + Port;
			thread.Start();
		}

		protected override void OnShutdown()
		{
			m_listener.Stop();
			m_listener = null;
			Port = 0;
		}

		void AcceptLoop(TcpListener listener)
		{
			while (true)
			{
				Socket socket;
				try
				{
					socket = listener.AcceptSocket();
				}
				catch (SocketException)
				{
					return;
				}
				catch (System.ObjectDisposedException)
				{
					return;
				}
				catch (System.InvalidOperationException)
				{
					return;
				}
				socket.NoDelay = true;
				NetConnection connection = new NetConnection(this, (IPEndPoint)socket.RemoteEndPoint);
				if (!AddConnection(connection))
				{
					socket.Close();
					return;
				}
				connection.BeginAccepted(socket);
			}
		}
	}
}
