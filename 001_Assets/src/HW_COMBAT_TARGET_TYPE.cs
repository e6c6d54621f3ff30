/// <summary>
/// Sent as a variable int in the target lock message.
/// </summary>
public enum HW_COMBAT_TARGET_TYPE
{
	MOB = 0,
	PLAYER = 1
};
