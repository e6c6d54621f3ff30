/// <summary>
/// Interface for handlers of IGameEvent, returning a bool from each call.
/// </summary>
public interface IGameEventListener
{
	bool HandleGameEvent( IGameEvent evt );
}
