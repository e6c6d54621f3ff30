/// <summary>
/// Per-level numbers of a status effect are kept in CStatusEffectLevel objects, which
/// CStatusEffectInfo collects under one effect and finds again by template level and pvp flag. To
/// describe an active effect, GetDescription asks the effect for its level, computes an unmodified
/// amount and one scaled by the caster's ability level and stat modifier, and writes both into
/// placeholders in the description text.
/// </summary>
public class CStatusEffectLevel
{
    public int m_templateLevel;
    public int m_class_level;
    public double m_amount;
    public double m_baseAmount;
    public double m_duration;
    public int m_templateID;
    public bool m_pvp;

    public CStatusEffectLevel(int templateLevel, int templateID, int class_level, double amount,
            double duration, double baseAmount, bool pvp)
    {
        this.m_templateLevel = templateLevel;
        this.m_templateID = templateID;
        this.m_class_level = class_level;
        this.m_amount = amount;
        this.m_duration = duration;
        this.m_baseAmount = baseAmount;
        this.m_pvp = pvp; 
    }

    public int getUnModifiedAmount()
    {
        // Rounds the sum up, so a base of 10 and an amount of 2.3 give 13.
        return (int)System.Math.Ceiling(m_baseAmount + m_amount);
    }

    public int getModifiedAmount(int abilityLevel, float statModifier)
    {
        // Only the amount is scaled, by 1 plus the square roots of abilityLevel/100 and
        // statModifier; with base 10, amount 20, ability level 25 and modifier 0.25 the factor is
        // 1 + 0.5 + 0.5 = 2, giving 10 + 40 = 50, rounded up.
        return (int)System.Math.Ceiling(m_baseAmount + m_amount * (1.0 + System.Math.Sqrt(abilityLevel/100f) + System.Math.Sqrt(statModifier)));
    }

}

public class CStatusEffectInfo
{
    public int m_ID;
    public int m_iconID;
    public string m_name;
    public string m_description;
    public int m_effectType;

    System.Collections.Generic.List<CStatusEffectLevel> m_effectLevels = new System.Collections.Generic.List<CStatusEffectLevel>();

    public CStatusEffectInfo(int in_ID, int in_iconID, string in_name, string in_desc, int effectType)
    {
        this.m_ID = in_ID;
        this.m_iconID = in_iconID;
        this.m_name = in_name;
        this.m_description = in_desc;
        this.m_effectType = effectType;
    }

    public CStatusEffectLevel getLevel(int level, bool pvp)
    {
        // Returns the first level matching both template level and pvp flag, or null when none
        // does.
        for (int i = 0; i < m_effectLevels.Count; i++)
        {
            if (m_effectLevels[i].m_templateLevel == level && m_effectLevels[i].m_pvp == pvp)
                return m_effectLevels[i];
        }
        return null;
    }

    public void addLevel(CStatusEffectLevel newLevel)
    {
        m_effectLevels.Add(newLevel);
    }

    internal string GetDescription(CGame game, CCharacterStatusEffect statusEffect)
    {
        int unModifiedAmount = statusEffect.GetEffectLevel().getUnModifiedAmount();
        int modifiedAmount = statusEffect.GetEffectLevel().getModifiedAmount((int)statusEffect.getCasterAbilityLevel(), statusEffect.getStatModifier());

        string with_replaced_description = this.m_description.Replace("<AM>", unModifiedAmount.ToString());
        // The minus forms insert the negated value, so an amount of -5 shows as 5 under <-AM>.
        with_replaced_description = with_replaced_description.Replace("<-AM>", (-unModifiedAmount).ToString());
        with_replaced_description = with_replaced_description.Replace("<AMA>", modifiedAmount.ToString());
        with_replaced_description = with_replaced_description.Replace("<-AMA>", (-modifiedAmount).ToString());
        return with_replaced_description;
    }
}
