// Part of the stand-in for Lidgren.Network.
namespace Lidgren.Network
{
	/// <summary>
	/// Data carries what the remote peer sent; StatusChanged carries the connection's new status as a byte and
	/// a reason string; DiscoveryRequest (servers) and DiscoveryResponse (what the server answered) carry the
	/// discovery frames' bodies. The peer raises no log messages, the rest are named by the readers' switch.
	/// </summary>
	public enum NetIncomingMessageType
	{
		Error,
		StatusChanged,
		Data,
		DiscoveryRequest,
		DiscoveryResponse,
		VerboseDebugMessage,
		DebugMessage,
		WarningMessage,
		ErrorMessage
	}
}
