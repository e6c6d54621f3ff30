/// <summary>
/// Combat skill enum where NONE is 0, whereas CHARACTER_SKILLS uses -1.
/// </summary>
public enum HW_COMBAT_SKILLS
{
	HW_COMBAT_SKILLS_NONE = 0,
	HW_COMBAT_SKILLS_ATTACK,
	HW_COMBAT_SKILLS_HEAL
};
