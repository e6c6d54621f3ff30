/// <summary>
/// A job for the controller's background thread. TakeAction runs once, off the main thread, and
/// returns false when it could not reach the network, which makes the controller test the
/// internet connection.
/// </summary>
internal abstract class BaseTask
{
	internal abstract bool TakeAction(CController controller);
}
