// Part of the stand-in for Lidgren.Network.
namespace Lidgren.Network
{
	public enum NetConnectionStatus
	{
		None,
		InitiatedConnect,
		Connected,
		Disconnected
	}
}
