/*
 * Tracks the timing and action details shared by spell effects. update compares the controller's
 * clock against the start time plus duration. SetActionVariables records who cast which action at
 * whom, so that ReportBack can later tell that caster the effect has completed.
 */
using UnityEngine;

using Lidgren.Network;

using Assets.Engine.Enums;

internal class CBasicSpellEffect
{
    internal const float MIN_MISSILE_DRAW_DISTANCE = 1f;

    internal CGame m_game;

    internal SpellEffectType m_EffectType;

    internal double m_startTime;

    internal double m_duration;

    private bool m_expired = false;

    internal Vector3 m_currentPos;

    internal CEmitter m_particleEmitter;

    private int m_creatorID;

    private bool m_creatorIsMob;

    private ATTACK_TYPE m_actionType;

    private int m_actionID;

    private int m_targetID;

    private bool m_targetIsMob;

    /// <summary>
    /// An ID of -1 means no creator or no target. ReportBack does nothing while the creator ID is
    /// negative.
    /// </summary>
    internal CBasicSpellEffect()
    {
        m_creatorIsMob = false;
        m_creatorID = -1;
        m_targetIsMob = false;
        m_targetID = -1;
        m_actionType = ATTACK_TYPE.ATTACK_TYPE_ATTACK;
        m_actionID = -1;
    }

    /// <summary>
    /// Returns true while the effect should keep running. It returns false only once the current
    /// time is strictly past m_startTime + m_duration.
    /// </summary>
    public virtual bool update()
    {
        if (m_game.m_controller.SystemcurrentTimeSeconds() > m_startTime + m_duration)
        {
            return false;
        }

        return true;
    }

    internal void SetActionVariables(ATTACK_TYPE actionType, int actionID, CCharacter caster, CCharacter target)
    {
        if (caster != null)
        {
            m_creatorID = (int)caster.CharacterData.m_ServerCharacter_id;
            m_creatorIsMob = caster.GetCharacterType() == CHARACTER_TYPE.CHARACTER_TYPE_MOB;
        }
        else
        {
            m_creatorID = -1;
            m_creatorIsMob = false;
        }

        m_actionType = actionType;
        m_actionID = actionID;
        // A null target leaves the previous target fields unchanged rather than resetting them to
        // -1.
        if (target != null)
        {
            m_targetID = (int)target.CharacterData.m_ServerCharacter_id;
            m_targetIsMob = target.GetCharacterType() == CHARACTER_TYPE.CHARACTER_TYPE_MOB;
        }
    }

    internal void ReportBack()
    {
        if (m_creatorID >= 0)
        {
            CCharacter characterForID = m_game.GetCharacterForID(m_creatorID, m_creatorIsMob);
            if (characterForID != null)
            {
                characterForID.EffectCompletionNotification(m_actionType, m_actionID, m_targetID, m_targetIsMob);
            }

            // Clearing the ID makes later calls do nothing, so the caster is notified at most once
            // per SetActionVariables call.
            m_creatorID = -1;
        }
    }
}
