/// <summary>
/// Enum of item filters; NONE is -1, so ARMOUR starts at 0.
/// </summary>
public enum FILTER_TYPE
{
	NONE = -1,
	ARMOUR,
	WEAPONS,
	OTHER
}
