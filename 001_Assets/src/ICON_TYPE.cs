/// <summary>
/// Enum of icon kinds, from NONE at 0 to STATUS_EFFECT at 6.
/// </summary>
public enum ICON_TYPE
{
	NONE = 0,
	SKILL,
	CONSUMABLE,
	INVENTORY,
	EQUIPMENT,
	PURCHASE,
	STATUS_EFFECT
}
