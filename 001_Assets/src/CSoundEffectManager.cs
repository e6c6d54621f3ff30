/*
 * Groups sound effect IDs by gender and then by subtype so that one can be picked at random, and
 * also holds a simple pairing of sound ID and filename.
 */
using UnityEngine;
using System.Collections.Generic;
using Assets.Engine.Enums;


internal class CSoundEffectFilename
{
    internal string m_filename;
    internal int m_sound_id;

    internal CSoundEffectFilename(int sound_id, string filename)
    {
        m_sound_id = sound_id;
        m_filename = filename;
    }
}


internal class CSoundEffectSubType
{
    public int m_subtype;
    readonly List<int> m_soundEffectIDs = new List<int>();

    internal CSoundEffectSubType(int subtype)
    {
        m_subtype = subtype;
    }

    internal void addSoundID(int soundID)
    {
        m_soundEffectIDs.Add(soundID);
    }
    /// <summary>
    /// Picks one stored ID uniformly at random; an empty subtype returns 0.
    /// </summary>
    internal int getSoundID()
    {
        var count = m_soundEffectIDs.Count;
        if(count == 0)
            return 0;
        return m_soundEffectIDs[CommonValues.m_rand.Next(count)];
    }
}

internal class CSoundEffectGender
{
    internal GENDER m_gender;
    readonly List<CSoundEffectSubType> m_SoundEffectSubTypes = new List<CSoundEffectSubType>();

    internal CSoundEffectGender(GENDER gender)
    {
        m_gender = gender;
    }

    internal void addSubType(CSoundEffectSubType newSubType)
    {
        m_SoundEffectSubTypes.Add(newSubType);
    }

    /// <summary>
    /// Subtypes are searched in the order they were added, and the first one with a matching number
    /// answers.
    /// </summary>
    internal int getSoundID(int subtype)
    {
        for (var i = 0; i < m_SoundEffectSubTypes.Count; i++)
        {
            if (m_SoundEffectSubTypes[i].m_subtype == subtype)
            {
                return m_SoundEffectSubTypes[i].getSoundID();
            }
        }

        // An unknown subtype falls back to the first subtype added; with no subtypes at all, the
        // [0] index throws.
        return m_SoundEffectSubTypes[0].getSoundID();
    }
}
