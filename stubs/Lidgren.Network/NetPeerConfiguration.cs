// Part of the stand-in for Lidgren.Network.
using System;

namespace Lidgren.Network
{
	/// <summary>
	/// Settings of a peer. Peers only talk to peers with the same application identifier.
	/// Port is where a server listens (0 = any free port; the peer's Port tells which one it got).
	/// </summary>
	public class NetPeerConfiguration
	{
		readonly string m_appIdentifier;

		public NetPeerConfiguration(string appIdentifier)
		{
			if (string.IsNullOrEmpty(appIdentifier))
				throw new ArgumentException("App identifier must be set", "appIdentifier");
			m_appIdentifier = appIdentifier;
		}

		public string AppIdentifier
		{
			get { return m_appIdentifier; }
		}

		public int Port { get; set; }
	}
}
