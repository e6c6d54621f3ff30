// Part of the stand-in for Lidgren.Network.
namespace Lidgren.Network
{
	/// <summary>
	/// Data carries what the remote peer sent; StatusChanged carries the connection's new status as a byte and
	/// a reason string. The peer raises no discovery or log messages, the rest are named by the readers' switch.
	/// </summary>
	public enum NetIncomingMessageType
	{
		Error,
		StatusChanged,
		Data,
		DiscoveryResponse,
		VerboseDebugMessage,
		DebugMessage,
		WarningMessage,
		ErrorMessage
	}
}
