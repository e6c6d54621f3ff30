/// <summary>
/// One ability of a character: its trained level and the level with item bonuses.
/// </summary>
public class CCharacterAbility
{
    public int m_ability_id;
    public int m_level;
    public int m_combinedLevel;

    public CCharacterAbility(int ability_id, int level, int combinedLevel)
    {
        m_ability_id = ability_id;
        m_level = level;
        m_combinedLevel = combinedLevel;
    }
}
