namespace Assets.Engine.Enums
{
	// Named function differently from HW_COMBAT_SKILLS because they deal with slightly different things
	public enum CHARACTER_SKILLS
	{
		/// <summary>
		/// NONE is -1 and attack is 0, unlike HW_COMBAT_SKILLS where 0 is none.
		/// </summary>
		CHARACTER_SKILLS_NONE = -1,
		CHARACTER_SKILLS_ATTACK = 0,
		CHARACTER_SKILLS_HEAL	
	}
}
