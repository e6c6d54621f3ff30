/*
 * Holds one character's stat block as plain fields with get and set pairs. Other code fills it
 * field by field and reads it back. Only SetHealthByPercent and GetBonusType derive a value; the
 * rest just store or return it. CCharacterData.CopyCharacterData copies every field here by name
 * into a fresh instance, so a field added to this class is lost on copy unless it is added there
 * as well.
 */
using System.Collections.Generic;

/// <summary>
/// A character's stats as the server reports them: health and energy, experience, points to
/// spend, primary stats, combat values and limits. Attack speed is in milliseconds between
/// attacks.
/// </summary>
public class CCharacterDetails
{
    internal int m_health;
    internal int m_maxHealth;
    internal int m_energy;
    internal int m_maxEnergy;
    internal float m_experience;
    internal int m_pvpExperience;
    internal int m_attributePoints;
    internal int m_skillPoints;

    internal int m_strength;
    internal int m_dexterity;
    internal int m_focus;
    internal int m_vitality;

    internal int m_armour;
    internal int m_attack;
    internal int m_defence;
    internal int m_weaponDamage;
    internal int m_encumbrance;
    internal int m_fastTravelLimit;
    internal int m_soloBankItemLimit;

    /// <summary>
    /// Movement code turns the speed it needs into a percentage of this value, so the default 5
    /// means 100%. A value of 0 makes that code set the speed to 0.
    /// </summary>
    internal float m_maxSpeed = 5f;
    /// <summary>
    /// A character that is never given an attack range keeps a range of 1.
    /// </summary>
    internal float m_attackRange = 1f;
    internal int m_attackSpeed;

    /// <summary>
    /// Several entries may share one bonus type; GetBonusType adds them together.
    /// </summary>
    internal List<CBonusType> BonusTypes = new List<CBonusType>();

    internal int SigilsOfEnergy { get; set; }
    internal int SigilsOfHealth { get; set; }
    internal int specialOffers { get; set; }

    internal int GetHealth() { return m_health; }
    internal void SetHealth(int health) { m_health = health; }

    internal int GetMaxHealth() { return m_maxHealth; }
    internal void SetMaxHealth(int maxHealth) { m_maxHealth = maxHealth; }

    /// <summary>
    /// Health given as a percentage of the maximum, e.g. 50 of 300 gives 150.
    /// </summary>
    internal void SetHealthByPercent(int percent)
    {
        // The multiply comes before the divide, so integer division truncates only once: 33
        // percent of 250 gives 8250 / 100 = 82. m_maxHealth must be set first; CCharacterData sets
        // it to 100 so that the percentage becomes the health value.
        m_health = m_maxHealth * percent / 100;
    }

    internal int GetEnergy() { return m_energy; }
    internal void SetEnergy(int energy) { m_energy = energy; }

    internal int GetMaxEnergy() { return m_maxEnergy; }
    internal void SetMaxEnergy(int maxEnergy) { m_maxEnergy = maxEnergy; }

    internal float GetExperience() { return m_experience; }
    internal void SetExperience(float experience) { m_experience = experience; }

    internal int GetAttributePoints() { return m_attributePoints; }
    internal void SetAttributePoints(int attributePoints) { m_attributePoints = attributePoints; }

    /// <summary>
    /// Skill points and the four primary stats have no setters; the fields are assigned directly,
    /// as CopyCharacterData does.
    /// </summary>
    internal int GetSkillPoints() { return m_skillPoints; }

    internal int GetStrength() { return m_strength; }
    internal int GetDexterity() { return m_dexterity; }
    internal int GetFocus() { return m_focus; }
    internal int GetVitality() { return m_vitality; }

    internal int GetArmourValue() { return m_armour; }
    internal void SetArmourValue(int armour) { m_armour = armour; }

    internal int GetAttack() { return m_attack; }
    internal void SetAttack(int attack) { m_attack = attack; }

    internal int GetDefence() { return m_defence; }
    internal void SetDefence(int defence) { m_defence = defence; }

    internal int GetWeaponDamage() { return m_weaponDamage; }
    internal void SetWeaponDamage(int weaponDamage) { m_weaponDamage = weaponDamage; }

    internal int GetEncumbrance() { return m_encumbrance; }
    internal void SetEncumbrance(int encumbrance) { m_encumbrance = encumbrance; }

    internal int GetFastTravelLimit() { return m_fastTravelLimit; }
    internal void SetFastTravelLimit(int fastTravelLimit) { m_fastTravelLimit = fastTravelLimit; }

    internal int GetSoloBankItemLimit() { return m_soloBankItemLimit; }
    internal void SetSoloBankItemLimit(int soloBankItemLimit) { m_soloBankItemLimit = soloBankItemLimit; }

    internal float GetMaxSpeed() { return m_maxSpeed; }
    internal void SetMaxSpeed(float maxSpeed) { m_maxSpeed = maxSpeed; }

    internal float GetAttackRange() { return m_attackRange; }
    internal void SetAttackRange(float attackRange) { m_attackRange = attackRange; }

    /// <summary>
    /// The stored value is whole milliseconds and is widened to float only on the way out.
    /// </summary>
    internal float GetAttackSpeed() { return m_attackSpeed; }
    internal void SetAttackSpeed(int attackSpeed) { m_attackSpeed = attackSpeed; }

    /// <summary>
    /// The total amount of one bonus type over all bonuses the character has.
    /// </summary>
    internal int GetBonusType(int bonusType)
    {
        // Starts at 0, so a type with no entries gives 0 rather than an error.
        int total = 0;
        for (int i = 0; i < BonusTypes.Count; i++)
        {
            // The enum value is cast to int to compare it with the requested id, so callers pass
            // the numeric type.
            if ((int)BonusTypes[i].m_bonusType == bonusType)
            {
                total += BonusTypes[i].m_amount;
            }
        }
        return total;
    }
}
