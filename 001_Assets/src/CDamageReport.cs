/// <summary>
/// Records one damage event: target and caster IDs with mob flags, the damage amount, attack type
/// and ID, target health, reaction, damage ID and the reported time. All of these are fixed by the
/// constructor and read through getters, with only the attempted time changeable afterwards.
/// </summary>
public class CDamageReport
{
	int				m_targetID;
	bool			m_targetIsMob;
	int				m_damage;
	ATTACK_TYPE		m_attackType;
	int				m_attackID;
	double			m_reportedTime;
	double			m_attemptedTime;
	int				m_targetHealth;
	int				m_reaction;
	int				m_casterID;
	bool			m_casterIsMob;
	int				m_damageID;
	
	public	CDamageReport (int targetID, bool targetIsMob, ATTACK_TYPE attackType, int attackID, int damage, double reportedTime, int targetHealth, int reaction, int casterID, bool casterIsMob, int damageID)
	{
		m_targetID = targetID;
		m_targetIsMob = targetIsMob;
		m_damage = damage;
		m_attackType = attackType;
		m_attackID = attackID;
		m_targetHealth = targetHealth;
		m_reportedTime = reportedTime;
		// Attempted time starts at 0 and changes only through SetTimeAttempted.
		m_attemptedTime = 0;
		m_reaction = reaction;
		m_casterID = casterID;
		m_casterIsMob = casterIsMob;
		m_damageID = damageID;
	}
	
	public	int	GetTargetID ()
	{
		return m_targetID;
	}
	
	public	bool	GetTargetIsMob ()
	{
		return (m_targetIsMob);
	}
	
	public	int	GetDamage ()
	{
		return (m_damage);
	}
	
	public	int	GetAttackID ()
	{
		return m_attackID;
	}
	
	public	ATTACK_TYPE	GetAttackType ()
	{
		return m_attackType;
	}
	
	public	int	GetTargetHealth ()
	{
		return m_targetHealth;
	}
	
	
	public int GetReaction ()
	{
		return m_reaction;
	}
	
	/// <summary>
	/// Kept apart from the attempted time, so recording an attempt never alters the reported time.
	/// </summary>
	public double GetTimeReported ()
	{
		return (m_reportedTime);
	}
	
	public double GetTimeAttempted ()
	{
		return (m_attemptedTime);
	}
	
	public void SetTimeAttempted (double timeAttempted)
	{
		m_attemptedTime = timeAttempted;
	}

	internal int GetCasterID ()
	{
		return m_casterID;
	}
	
	internal bool GetCasterIsMob ()
	{
		return m_casterIsMob;
	}
	
	internal int GetDamageID ()
	{
		return m_damageID;
	}
}
