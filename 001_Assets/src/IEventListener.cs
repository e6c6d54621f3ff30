/// <summary>
/// Interface for objects that handle an IEvent and return a bool.
/// </summary>
public interface IEventListener
{
	bool HandleEvent( IEvent evt );
}
