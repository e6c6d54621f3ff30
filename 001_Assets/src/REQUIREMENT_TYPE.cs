/// <summary>
/// Enum of requirement kinds; the first four follow PRIMARY_STAT_TYPE's order and values.
/// </summary>
public enum REQUIREMENT_TYPE
{
	STRENGTH_REQUIREMENT = 0,
	DEXTERITY_REQUIREMENT,
	FOCUS_REQUIREMENT,
	VITALITY_REQUIREMENT,
	GENDER_REQUIREMENT,
	LEVEL_REQUIREMENT
}
