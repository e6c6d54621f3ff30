/// <summary>
/// Holds one applied status effect as plain data: its template, its level, its expiry time, and the
/// caster's ability level and stat modifier captured when it was created. The constructor sets
/// every value, and only the public template field can be reassigned afterwards.
/// </summary>
public class CCharacterStatusEffect
{
    private CStatusEffectLevel m_effectLevel;

    private double m_expiryTime;

    public CStatusEffectInfo m_statusEffectTemplate;
    private float m_casterAbilityLevel;

    private float m_statModifier;


    internal CCharacterStatusEffect(CStatusEffectInfo statusEffectTemplate, CStatusEffectLevel effectLevel, double expiryTime, float casterAbilityLevel, float statModifier)
    {
        m_effectLevel = effectLevel;
        m_expiryTime = expiryTime;
        m_statusEffectTemplate = statusEffectTemplate;
        m_casterAbilityLevel = casterAbilityLevel;
        m_statModifier = statModifier;
    }

    internal CStatusEffectLevel GetEffectLevel()
    {
        return m_effectLevel;
    }

    internal double GetExpiryTime()
    {
        return m_expiryTime;
    }

    internal float getCasterAbilityLevel()
    {
        return m_casterAbilityLevel;
    }

    internal float getStatModifier()
    {
        return m_statModifier;
    }
}
