/*
 * Holds one level's skill numbers parsed from a comma-split row and turns them into damage values
 * and a casting time.
 */
using System;
using System.Globalization;

class CSkillTemplateLevelComponent
{
	internal double m_initialDamage;
	private readonly double m_baseDamage;
	internal double m_rechargeTime;
	private readonly double m_castingTime;
	internal int m_energyCost;
	internal int m_chanceOfSuccess;
	internal int m_chargingProtection;

	public CSkillTemplateLevelComponent(string[] array)
	{
		m_initialDamage = double.Parse(array[1], CultureInfo.InvariantCulture);
		m_castingTime = double.Parse(array[2], CultureInfo.InvariantCulture);
		m_rechargeTime = double.Parse(array[3], CultureInfo.InvariantCulture);
		m_energyCost = int.Parse(array[4]);
		m_chanceOfSuccess = int.Parse(array[5]);
		m_chargingProtection = int.Parse(array[6]);
		m_baseDamage = double.Parse(array[8], CultureInfo.InvariantCulture);
	}

	public int getUnModifiedDamage()
	{
		return (int)Math.Ceiling(m_baseDamage + m_initialDamage);
	}

	/*returns the nearest integer modified damage amount.*/
	public int getModifiedDamage(double abilityLevel, float statModifier)
	{
		// Math.Ceiling rounds any fraction up. Example: base 10, initial 20, abilityLevel 25 and
		// statModifier 4 give 10 + 20 × (1 + 0.5 + 2) = 80. With both inputs at 0 the result
		// matches getUnModifiedDamage.
		return (int)Math.Ceiling((m_baseDamage + (m_initialDamage) * (1 + (Math.Sqrt(abilityLevel / 100)) + Math.Sqrt(statModifier))));
	}

	public float getBaseCastingTime()
	{
		return (float)m_castingTime;
	}
};
