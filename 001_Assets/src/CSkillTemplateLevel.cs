/// <summary>
/// Holds one skill template level parsed from a comma-split row: field 0 is the level and field 7
/// the minimum level. addComponent stores a PvP or PvE component according to field 9 ("1" means
/// PvP), and a later row of the same kind replaces the earlier one. GetComponent returns null for a
/// kind never added.
/// </summary>
class CSkillTemplateLevel
{
	internal int m_templateLevel;
	internal int m_min_level;

	private CSkillTemplateLevelComponent m_pveLevel;
	private CSkillTemplateLevelComponent m_pvpLevel;

	public CSkillTemplateLevel(string[] array)
	{
		m_templateLevel = int.Parse(array[0]);
		m_min_level = int.Parse(array[7]);
	}

	internal void addComponent(string[] array)
	{
		bool pvp = (array[9] == "1");
		if (pvp)
		{
			m_pvpLevel = new CSkillTemplateLevelComponent(array);
		}
		else
		{
			m_pveLevel = new CSkillTemplateLevelComponent(array);
		}
	}

	internal CSkillTemplateLevelComponent GetComponent(bool pvp)
	{
		if (pvp)
		{
			return m_pvpLevel;
		}
		return m_pveLevel;
	}
};
