// Part of the stand-in for Lidgren.Network.
namespace Lidgren.Network
{
	/// <summary>
	/// The transport is one ordered stream per connection, so every method delivers reliably and in order.
	/// </summary>
	public enum NetDeliveryMethod
	{
		ReliableSequenced,
		ReliableOrdered
	}
}
