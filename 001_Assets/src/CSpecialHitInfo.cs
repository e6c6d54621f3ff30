/*
 * Reads five tables that map reaction numbers to text from the string manager when constructed,
 * then answers lookups for a given reaction from them. Animation and sound entries are parsed into
 * numbers, falling back to -1 when the lookup gives null; particle, damage and pre-damage texts
 * are returned as found.
 */
using System.Collections.Generic;

internal class CSpecialHitInfo
{
    readonly IDictionary<int, string> m_animations;
    readonly IDictionary<int, string> m_soundEffect;
    readonly IDictionary<int, string> m_particleEffect;
    readonly IDictionary<int, string> m_damageText;
    readonly IDictionary<int, string> m_preDamageText;

    readonly IStringManager stringManager;

    public CSpecialHitInfo(IStringManager stringManager)
    {
        this.stringManager = stringManager;
        // All five tables are filled once here; the getters only read them.
        m_animations = stringManager.ReadStringIDsIntoVector("special_hit_anim_ids");
        m_soundEffect = stringManager.ReadStringIDsIntoVector("special_hit_sound_ids");
        m_particleEffect = stringManager.ReadStringIDsIntoVector("special_hit_particles");
        m_damageText = stringManager.ReadStringIDsIntoVector("special_hit_damage");
        m_preDamageText = stringManager.ReadStringIDsIntoVector("special_hit_pre_damage");
    }

    public int GetAnimationNumForReaction(int reaction)
    {
        int animNum = -1;
        string anim = stringManager.GetStringForID(m_animations, reaction);
        if (anim != null)
        {
            // int.Parse throws a FormatException if the stored text is not a whole number.
            animNum = int.Parse(anim);
        }

        return animNum;
    }

    public HW_SOUND_EFFECT_ID GetSoundEffectForReaction(int reaction)
    {
        int soundEffectNum = -1;
        string soundEffect = stringManager.GetStringForID(m_soundEffect, reaction);
        if (soundEffect != null)
        {
            soundEffectNum = int.Parse(soundEffect);
        }

        // Without an entry the result is -1 cast to the sound enum, which need not name any
        // defined sound.
        return (HW_SOUND_EFFECT_ID)soundEffectNum;
    }

    public string GetParticleEffectForReaction(int reaction)
    {
        return stringManager.GetStringForID(m_particleEffect, reaction);
    }

    public string GetDamageTextForReaction(int reaction)
    {
        return stringManager.GetStringForID(m_damageText, reaction);
    }

    public string GetPreDamageTextForReaction(int reaction)
    {
        return stringManager.GetStringForID(m_preDamageText, reaction);
    }


}
