/// <summary>
/// Tracks one character's copy of a skill template: its trained and compiled level, its maximum
/// level, the time it was last used and an extra weapon delay that is added to the casting time.
/// Setting the compiled level fetches and caches the template level with that number, and every
/// timing query reads the PvE or PvP component of that cached level. For this reason,
/// SetCompiledLevel runs inside the constructor, before any timing method can be called.
/// </summary>
internal class CSkill
{
    public enum SKILL_STATE
    {
        SKILL_STATE_READY = 0,
        SKILL_STATE_CAST = 1,
        SKILL_STATE_CHARGE = 2
    }

    private readonly CSkillTemplate m_skillTemplate;
    internal int m_Level;
    private int m_compiledLevel;
    private int m_maxLevel;
    private bool m_processing;
    private CSkillTemplateLevel m_skillTemplateLevel;
    internal SKILL_STATE m_state;

    private float m_timeLastActive;
    private double m_timeout;

    private float m_weapon_delay;

    internal CSkill(CSkillTemplate skillTemplate, int level, int maxLevel, double timeout, float weapon_delay)
    {
        m_skillTemplate = skillTemplate;
        m_Level = level;
        m_maxLevel = maxLevel;
        m_state = SKILL_STATE.SKILL_STATE_READY;
        m_timeout = timeout;
        m_processing = false;
        // m_skillTemplateLevel starts out null, and the null test in SetCompiledLevel makes sure
        // this first call fills it; if the template has no level with this number, the cache stays
        // null.
        SetCompiledLevel(m_Level);

        if (skillTemplate.m_includes_weapon_attack)
        {
            setWeaponDelay(weapon_delay);
        }
        else
        {
            m_weapon_delay = 0.0f;
        }
    }

    internal double GetTimeout()
    {
        return m_timeout;
    }

    internal void SetTimeout(double newVal)
    {
        if (m_timeout != newVal)
        {
            m_timeout = newVal;
        }
    }

    internal CSkillTemplate GetTemplate()
    {
        return m_skillTemplate;
    }

    internal CSkillTemplateLevelComponent GetTemplateLevel(bool pvp)
    {
        return m_skillTemplateLevel.GetComponent(pvp);
    }

    /// <summary>
    /// The first check applies only after a timeout has been recorded. For example, with timeout 10
    /// and recharge time 5, any in_time below 15 counts as timing out. A timeout of 0 skips
    /// straight to the casting-time check.
    /// </summary>
    internal bool isTimingOut(double in_time)
    {
        var comp = GetTemplateLevel(false);

        if (m_timeout != 0 && in_time < m_timeout + comp.m_rechargeTime)
        {
            return true;
        }

        // This compares in_time with the casting time itself, not with timeout plus casting time.
        if (in_time < getCastingTime(false))
        {
            return true;
        }

        return false;
    }

    internal void SetLevel(int newVal)
    {
        m_Level = newVal;
    }

    internal void SetIsProcessing(bool newVal)
    {
        m_processing = newVal;
    }

    internal bool GetIsProcessing()
    {
        return m_processing;
    }

    private void setWeaponDelay(float delay)
    {
        // ms
        if (m_skillTemplate.m_includes_weapon_attack)
        {
            // The delay comes in milliseconds and 35% of it is kept, converted to seconds; for
            // example, 2000 ms becomes 0.7.
            m_weapon_delay = delay*0.35f/1000.0f;
        }
    }

    public void SetMaxLevel(int newVal)
    {
        m_maxLevel = newVal;
    }

    public int GetMaxLevel()
    {
        return m_maxLevel;
    }

    internal float getCastingTime(bool pvp)
    {
        var comp = GetTemplateLevel(pvp);
        return comp.getBaseCastingTime() + m_weapon_delay;
    }

    public int GetCompiledLevel()
    {
        return m_compiledLevel;
    }

    public void SetCompiledLevel(int newVal)
    {
        // The level is fetched again only when the number changes or nothing is cached yet; a
        // level the template lacks replaces the cache with null.
        if (m_compiledLevel != newVal || m_skillTemplateLevel == null)
        {
            m_skillTemplateLevel = m_skillTemplate.getSkillTemplateLevel(newVal);
        }
        m_compiledLevel = newVal;
    }

    public int GetHardCap()
    {
        // This is one less than the number of level entries the template has loaded; for example,
        // 5 entries give 4.
        return m_skillTemplate.GetHardCap() - 1;
    }
}
