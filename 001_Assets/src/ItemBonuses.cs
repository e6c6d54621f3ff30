/*
 * Plain data holders that pair an item property kind with a number. Damage, bonus, requirement,
 * primary-stat, ability and skill entries each carry an amount, while CClassType holds only a
 * class number. Kinds are typed by enums where one exists and by integer ids for abilities, skills
 * and classes. Each constructor only stores its arguments in public fields, so nothing here checks
 * ranges or combines entries.
 */
using UnityEngine;

public class CDamageType
{
    public DAMAGE_TYPE m_damageType;
    public int m_amount;

    public CDamageType(DAMAGE_TYPE damageType, int amount)
    {
        m_damageType = damageType;
        m_amount = amount;
    }
}

public class CBonusType
{
    public BONUS_TYPE m_bonusType;
    public int m_amount;
    public CBonusType(BONUS_TYPE bonusType, int amount)
    {
        m_bonusType = bonusType;
        m_amount = amount;
    }
}

public class CRequirementType
{
    public REQUIREMENT_TYPE m_requirementType;
    public int m_amount;
    public CRequirementType(REQUIREMENT_TYPE requirementType, int amount)
    {
        m_requirementType = requirementType;
        m_amount = amount;
    }
}

/// <summary>
/// The only holder without an amount; the class is identified by a bare integer.
/// </summary>
public class CClassType
{
    public int m_classType;
    public CClassType(int classType)
    {
        m_classType = classType;
    }
}
public class CPrimaryStatBonusType
{
    public PRIMARY_STAT_TYPE m_statBonus;
    public int m_amount;
    public CPrimaryStatBonusType(PRIMARY_STAT_TYPE statBonus, int amount)
    {
        m_statBonus = statBonus;
        m_amount = amount;
    }
}

public class CAbilityBonusType
{
    public int m_ability_id;
    public int m_amount;
    public CAbilityBonusType(int ability_id, int amount)
    {
        m_ability_id = ability_id;
        m_amount = amount;
    }
}

public class CSkillBonusType
{
    public int m_skill_template_id;
    public int m_amount;
    public CSkillBonusType(int skill_template_id, int amount)
    {
        m_skill_template_id = skill_template_id;
        m_amount = amount;
    }
}
