/*
 * Holds a skill's static data as read from file: how it targets, its range and area, icon, colour,
 * weapon requirements, and a list of per-level entries, each with a PvE and a PvP component. Level
 * lookups scan that list in order and match on the level number stored in each entry. The target
 * checks combine the kind of cast target with the relation between caster and target, and the
 * revive skill has its own rule. GetDescription fills a text with placeholders using values from
 * the chosen level, the local player's stats and the linked status effect, and wraps most numbers
 * in a colour prefix and closing tag.
 */
using System.Collections.Generic;
using Assets.Engine.Enums;
using UnityEngine;

internal class CSkillTemplate
{
    public enum SKILL_TARGET
    {
        SKILL_TARGET_NONE = -1,
        SKILL_TARGET_ENEMY = 0,
        SKILL_TARGET_SELF = 1,
        SKILL_TARGET_FRIENDLY = 2,
        SKILL_TARGET_GROUP = 3
    }

    /// <summary>
    /// GetIsValidTarget treats this skill ID specially: it needs a dead target and always fails
    /// when there is no target.
    /// </summary>
    private const int SKILL_ID_REVIVE = 144;
    private readonly int m_AOE;
    private readonly int m_castRange;
    private readonly SKILL_TARGET m_castTarget;
    private readonly string m_desc;
    private readonly float m_primary_stat_divisor;
    private readonly int m_statusEffectID;

    /// <summary>
    /// Entries are kept in the order they were added. Lookups match on m_templateLevel, not on
    /// position in the list, and the first match wins.
    /// </summary>
    private readonly List<CSkillTemplateLevel> m_SkillTemplateLevels = new List<CSkillTemplateLevel>();
    internal Color m_SkillColour;
    internal int m_abilityID;
    internal int m_avoidanceType;
    internal int m_iconID;

    internal bool m_includes_weapon_attack;
    internal string m_name;
    internal int m_primary_stat_modifier;
    internal int m_skillEffectConfigID;
    internal int m_skillID;
    /// <summary>
    /// Equipment subtypes the skill accepts, stored as ints. An empty list means any equipment
    /// passes.
    /// </summary>
    internal List<int> m_skillWeaponRequirements = new List<int>();

    public CSkillTemplate(int skillID, string name, int aoe, int castRange, int iconID, string desc, int castTarget,
        int in_abilityID, int skillEffectConfigID, Color skillColour, int statusEffectID, int primary_stat_modifier,
        float primary_stat_divisor, bool includes_weapon_attack, int avoidanceType)
    {
        this.m_skillID = skillID;
        this.m_name = name;
        this.m_AOE = aoe;
        this.m_castRange = castRange;
        this.m_iconID = iconID;
        this.m_desc = desc;
        // The int is cast without a range check. A value outside -1..3 matches no case in the
        // target checks, so with a target present they return false.
        this.m_castTarget = (SKILL_TARGET) castTarget;
        this.m_abilityID = in_abilityID;
        this.m_skillEffectConfigID = skillEffectConfigID;
        this.m_SkillColour = skillColour;
        this.m_statusEffectID = statusEffectID;
        this.m_primary_stat_modifier = primary_stat_modifier;
        this.m_primary_stat_divisor = primary_stat_divisor;
        this.m_includes_weapon_attack = includes_weapon_attack;
        this.m_avoidanceType = avoidanceType;
    }

    /// <summary>
    /// Returns null when no entry has this level number; CSkill caches whatever comes back.
    /// </summary>
    internal CSkillTemplateLevel getSkillTemplateLevel(int level)
    {
        for (var i = 0; i < m_SkillTemplateLevels.Count; i++)
        {
            if (m_SkillTemplateLevels[i].m_templateLevel == level)
            {
                return m_SkillTemplateLevels[i];
            }
        }

        return null;
    }

    internal CSkillTemplateLevelComponent getSkillTemplateLevelComponent(int level, bool pvp)
    {
        for (var i = 0; i < m_SkillTemplateLevels.Count; i++)
        {
            if (m_SkillTemplateLevels[i].m_templateLevel == level)
            {
                return m_SkillTemplateLevels[i].GetComponent(pvp);
            }
        }

        return null;
    }

    internal SKILL_TARGET GetCastTarget()
    {
        return m_castTarget;
    }

    internal int GetSkillID()
    {
        return m_skillID;
    }

    internal float GetRange()
    {
        return m_castRange;
    }

    /// <summary>
    /// With no target, self, friendly and group skills pass, while enemy skills and revive fail.
    /// With a target, revive first requires that target to be dead, and then the kind of cast
    /// target decides the result.
    /// </summary>
    internal bool GetIsValidTarget(CCharacter caster, CCharacter target)
    {
        var val = false;

        if (target == null)
        {
            if (m_skillID == SKILL_ID_REVIVE)
            {
                val = false;
                return val;
            }
            if (m_castTarget == SKILL_TARGET.SKILL_TARGET_SELF)
            {
                return true;
            }
            if (m_castTarget == SKILL_TARGET.SKILL_TARGET_FRIENDLY)
            {
                return true;
            }
            if (m_castTarget == SKILL_TARGET.SKILL_TARGET_GROUP)
            {
                return true;
            }
            return false;
        }

        // target is already non-null at this point, so in practice this only rejects a missing
        // caster.
        if (caster == null || target == null)
        {
            return false;
        }

        if (m_skillID == SKILL_ID_REVIVE &&
            target.GetBehaviourState() != CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_DEAD)
        {
            val = false;
            return val;
        }

        switch (m_castTarget)
        {
            case SKILL_TARGET.SKILL_TARGET_SELF:
                if (caster == target)
                {
                    val = true;
                }
                break;
            case SKILL_TARGET.SKILL_TARGET_FRIENDLY:
                // Friendly accepts the caster itself or any character for whom IsEnemyOf returns
                // false.
                if (caster == target || !caster.IsEnemyOf(target))
                {
                    val = true;
                }
                break;
            case SKILL_TARGET.SKILL_TARGET_ENEMY:
                if (caster.IsEnemyOf(target))
                {
                    val = true;
                }
                break;
            case SKILL_TARGET.SKILL_TARGET_GROUP:
                if (caster.IsInPartyWith(target))
                {
                    val = true;
                }
                break;
        }

        return val;
    }

    /// <summary>
    /// Applies the same target rules as GetIsValidTarget to a cast target kind passed in, but
    /// without the revive rule, and a null target is always rejected.
    /// </summary>
    internal static bool CheckTargetConnection(CCharacter caster, CCharacter target, SKILL_TARGET castTarget)
    {
        var val = false;

        if (target == null)
        {
            return false;
        }

        if (caster == null || target == null)
        {
            return false;
        }

        switch (castTarget)
        {
            case SKILL_TARGET.SKILL_TARGET_SELF:
                if (caster == target)
                {
                    val = true;
                }
                break;
            case SKILL_TARGET.SKILL_TARGET_FRIENDLY:
                if (caster == target || !caster.IsEnemyOf(target))
                {
                    val = true;
                }
                break;
            case SKILL_TARGET.SKILL_TARGET_ENEMY:
                if (caster.IsEnemyOf(target))
                {
                    val = true;
                }
                break;
            case SKILL_TARGET.SKILL_TARGET_GROUP:
                if (caster.IsInPartyWith(target))
                {
                    val = true;
                }
                break;
        }

        return val;
    }

    /// <summary>
    /// For example, requirements {3, 7} accept subtype 7 and reject subtype 5; an empty list
    /// accepts every subtype.
    /// </summary>
    internal bool EquipmentPassesRequirement(ITEM_SUB_TYPE equipmentSubtype)
    {
        if (m_skillWeaponRequirements.Count == 0)
        {
            return true;
        }

        for (var i = 0; i < m_skillWeaponRequirements.Count; i++)
        {
            if (m_skillWeaponRequirements[i] == (int) equipmentSubtype)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Returns the highest level number whose m_min_level is at most playerLevel, or 0 when the
    /// list is empty or no entry qualifies. For example, levels 1/2/3 with minimum levels 1/10/20
    /// give 2 at player level 15.
    /// </summary>
    private int getMaxLevel(int playerLevel)
    {
        var maxLevel = 0;
        for (var i = 0; i < m_SkillTemplateLevels.Count; i++)
        {
            if (m_SkillTemplateLevels[i].m_min_level <= playerLevel &&
                m_SkillTemplateLevels[i].m_templateLevel > maxLevel)
            {
                maxLevel = m_SkillTemplateLevels[i].m_templateLevel;
            }
        }
        return maxLevel;
    }

    /// <summary>
    /// Returns the largest level number, whereas GetHardCap counts entries; for example, levels
    /// numbered 0..4 give 4 here and 5 there. Returns 0 when the list is empty.
    /// </summary>
    internal int GetMaxLevel()
    {
        var maxLevel = 0;
        for (var i = 0; i < m_SkillTemplateLevels.Count; i++)
        {
            if (m_SkillTemplateLevels[i].m_templateLevel > maxLevel)
            {
                maxLevel = m_SkillTemplateLevels[i].m_templateLevel;
            }
        }
        return maxLevel;
    }

    internal void addTemplateLevel(CSkillTemplateLevel newLevel)
    {
        m_SkillTemplateLevels.Add(newLevel);
    }

    /// <summary>
    /// The skill's own text is returned unchanged when no level component is found. Otherwise each
    /// placeholder token in it is replaced by a value from the level's PvE component, the local
    /// player's stats or the status effect. castingTime is supplied by the caller and formatted
    /// with one decimal place.
    /// </summary>
    internal string GetDescription(CGame game, int skillLevel, float castingTime, string color)
    {
        string desc = null;
        var s_desc = m_desc;
        CSkillTemplateLevelComponent skill = null;

        // Check if we can get this skill level
        if (skillLevel < m_SkillTemplateLevels.Count)
        {
            // Attempt to find specific skill level
            skill = getSkillTemplateLevelComponent(skillLevel, false);
        }

        // The guard compares skillLevel with the number of entries, not with the level numbers. So
        // a level at or above that count, or one missing from the list, produces the raw text with
        // its tokens still in place.
        if (skill == null)
        {
            desc = s_desc;
            return desc;
        }

        var effect = string.Empty;
        var effectStatus = 0;
        double effectDuration = 0;

        var effectStatusModified = 0;

        // Weapon damage and ability level are always read from the local player through
        // CGame.ThePlayer, not from any character passed in.
        var weaponDamage = CGame.ThePlayer.CharacterData.CharacterDetails.GetWeaponDamage();
        var ability_level = CGame.ThePlayer.GetCombinedAbilityLevel(m_abilityID);

        var stat_amount = 0.0f;

        // The stat bonus is the chosen primary stat divided by the divisor; for example, strength
        // 50 with divisor 10 gives 5.0. It stays 0 when the divisor is not positive, when the
        // modifier is -1 or lower, or when the stat type matches no case.
        if (m_primary_stat_divisor > 0 && m_primary_stat_modifier > -1)
        {
            switch (m_primary_stat_modifier)
            {
                case (int) CSkillEffect.STAT_TYPES.STRENGTH:
                    stat_amount = CGame.ThePlayer.CharacterData.CharacterDetails.GetStrength()/m_primary_stat_divisor;
                    break;
                case (int) CSkillEffect.STAT_TYPES.DEXTERITY:
                    stat_amount = CGame.ThePlayer.CharacterData.CharacterDetails.GetDexterity()/m_primary_stat_divisor;
                    break;
                case (int) CSkillEffect.STAT_TYPES.FOCUS:
                    stat_amount = CGame.ThePlayer.CharacterData.CharacterDetails.GetFocus()/m_primary_stat_divisor;
                    break;
                case (int) CSkillEffect.STAT_TYPES.VITALITY:
                    stat_amount = CGame.ThePlayer.CharacterData.CharacterDetails.GetVitality()/m_primary_stat_divisor;
                    break;
            }
        }

        // A status effect is looked up only for positive IDs. Otherwise the effect name stays
        // empty and the amounts and duration stay 0. Each value asks the status manager again for
        // the same skill level.
        if (m_statusEffectID > 0)
        {
            effect = game.GetStatusManager().GetStatusEffectInfoForID(m_statusEffectID).m_name;
            effectStatus = game.GetStatusManager().GetStatusEffectLevel(m_statusEffectID, skillLevel).getUnModifiedAmount
                ();
            effectStatusModified =
                game.GetStatusManager()
                    .GetStatusEffectLevel(m_statusEffectID, skillLevel)
                    .getModifiedAmount((int) ability_level, stat_amount);
            effectDuration = game.GetStatusManager().GetStatusEffectLevel(m_statusEffectID, skillLevel).m_duration;
        }

        // Scaled damage is computed from ability level and the stat bonus. For the <IDAW> token
        // the weapon damage is cut to an int before it is added.
        var initDamage = skill.getModifiedDamage(ability_level, stat_amount);
        var initialDamageWithWeapon = initDamage + (int) weaponDamage;

        // Every token includes its angle brackets, so <ID> does not match inside <IDA>, <IDAW> or
        // <-ID>, nor <AM> inside <AMA>. The tokens with a minus sign show the same value with its
        // sign flipped.
        var s0 = s_desc.Replace("<ID>", AddColorToString(skill.m_initialDamage.ToString("F0"), color));
        var s1 = s0.Replace("<-ID>", AddColorToString((-skill.m_initialDamage).ToString("F0"), color));
        var s2 = s1.Replace("<CT>", AddColorToString(castingTime.ToString("F1"), color));
        var s3 = s2.Replace("<RT>", AddColorToString(skill.m_rechargeTime.ToString(), color));
        var s4 = s3.Replace("<EC>", AddColorToString(skill.m_energyCost.ToString(), color));
        var s5 = s4.Replace("<-EC>", AddColorToString((-skill.m_energyCost).ToString(), color));
        var s6 = s5.Replace("<CS>", AddColorToString(skill.m_chanceOfSuccess.ToString(), color));
        var s7 = s6.Replace("<CP>", AddColorToString(skill.m_chargingProtection.ToString(), color));
        // <AOE>, <R> and <SES> are inserted without colour markup, unlike the other tokens.
        var s8 = s7.Replace("<AOE>", m_AOE.ToString());
        var s9 = s8.Replace("<R>", GetRange().ToString());
        var s10 = s9.Replace("<SES>", effect);
        var s11 = s10.Replace("<AM>", AddColorToString(effectStatus.ToString(), color));
        var s12 = s11.Replace("<-AM>", AddColorToString((-effectStatus).ToString(), color));
        var s13 = s12.Replace("<IDA>", AddColorToString(initDamage.ToString(), color));
        var s14 = s13.Replace("<-IDA>", AddColorToString((-initDamage).ToString(), color));
        var s15 = s14.Replace("<AMA>", AddColorToString(effectStatusModified.ToString(), color));
        var s16 = s15.Replace("<-AMA>", AddColorToString((-effectStatusModified).ToString(), color));
        var s17 = s16.Replace("<IDAW>", AddColorToString(initialDamageWithWeapon.ToString(), color));
        var s18 = s17.Replace("<DUR>", AddColorToString(effectDuration.ToString(), color));

        return s18;
    }

    /// <summary>
    /// The colour prefix is placed before the text and "[-]" closes it; for example, "[ff0000]"
    /// with "12" gives "[ff0000]12[-]".
    /// </summary>
    public string AddColorToString(string stringToWrap, string color)
    {
        return color + stringToWrap + "[-]";
    }

    /// <summary>
    /// This counts the level entries, not the highest level number; CSkill.GetHardCap subtracts one
    /// from it.
    /// </summary>
    public int GetHardCap()
    {
        return m_SkillTemplateLevels.Count;
    }
}
