// Part of the stand-in for Lidgren.Network.
namespace Lidgren.Network
{
	/// <summary>
	/// A message being written; made by the peer's CreateMessage and handed to SendMessage, which copies it.
	/// </summary>
	public sealed class NetOutgoingMessage : NetBuffer
	{
		internal NetOutgoingMessage()
			: base(new byte[64], 0)
		{
		}
	}
}
