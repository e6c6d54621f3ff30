/// <summary>
/// Enum of the kinds carried in IGameEvent.EventType, starting at 0.
/// </summary>
public enum GameEventType
{
	CharacterCollision = 0,
	ZoneMessageLoadingCheck,
	ChatTextSizeSettingChanged,
	ChatColorSettingChanged,
	ChatChannelSettingChanged
}
