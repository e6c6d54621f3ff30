/*
 * Holds the client-side view of one server-driven NPC: its stats, status effects and attack
 * target, a straight-line movement segment it is placed on by time, and the icon shown over it to
 * the player. updateConnectionToCharacter picks the icon either from the bounty board, for one
 * conversation ID, or from the NPC's own spawn-icon collection plus the game's quest holder. It
 * stores the choice in m_activeSpawnIconInfo and returns true when the displayed icon may need
 * refreshing. getActiveConnectionType then reads the chosen type, or SII_NONE when nothing is
 * chosen.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Main.Script;
using Assets.Engine.Enums;

internal class CBasicNPC : IBasicEntity
{
    // These are @important. Set whenever m_conversation_id is changed
    public CSpawnIconInfoCollection m_SpawnIconInfoCollection;
    public CSpawnIconInfo m_activeSpawnIconInfo;

    public Vector3 m_position;
    /// <summary>
    /// m_startPos/m_endPos and m_startTime/m_endTime describe the current movement segment that
    /// updateEstimatedPosition interpolates over.
    /// </summary>
    public Vector3 m_startPos;
    public Vector3 m_endPos;
    public double m_startTime;
    public double m_endTime;
    public Vector2 m_direction;
    public int m_serverID;
    public int m_templateNumber;
    public int m_opinion;
    public int m_hitpoints;
    public int m_energy;
    public int m_conversation_id;
    public int m_level;
    public float m_aggroRange;
    public float m_scale;
    public int m_currentHealth;
    public int m_lockedStatus;
    public float m_currentDistance;
    internal CNonPlayerCharacter m_mobData;

    public bool m_inCombat;
    public List<CCharacterStatusEffect> m_statusEffects = new List<CCharacterStatusEffect>();
    private CHARACTER_TYPE m_attackTargetType = CHARACTER_TYPE.CHARACTER_TYPE_NONE;
    /// <summary>
    /// An ID of -1 with CHARACTER_TYPE_NONE means there is no attack target; both values are
    /// exposed through the IBasicEntity properties.
    /// </summary>
    private int m_attackTargetID = -1;

    internal CBasicNPC(int serverID,
        int templateNumber,
        Vector3 position,
        Vector2 direction,
        int opinion,
        int hitpoints,
        int energy,
        int conversation_id,
        int level,
        float aggroRange,
        float scale,
        double currentTime)
    {
        m_serverID = serverID;
        m_templateNumber = templateNumber;
        m_position = position;
        m_startPos = position;
        // Start and end positions and times are equal, so until a new segment is set,
        // updateEstimatedPosition keeps the NPC at this position.
        m_endPos = position;
        m_startTime = currentTime;
        m_endTime = currentTime;
        m_direction = direction;
        m_opinion = opinion;
        m_hitpoints = hitpoints;
        // Current health starts at the full hitpoint value.
        m_currentHealth = hitpoints;
        m_energy = energy;
        m_conversation_id = conversation_id;
        m_level = level;
        m_mobData = null;
        m_aggroRange = aggroRange;
        m_scale = scale;

        m_SpawnIconInfoCollection = null;
        m_activeSpawnIconInfo = null;
        m_inCombat = false;
    }

    internal bool updateConnectionToCharacter(CGame game)
    {
        // Conversation ID 440 takes its icon from the bounty board instead of the spawn-icon
        // collection; both paths return true when the caller should refresh the icon.
        if (m_conversation_id == 440)
        {
            return UpdateBountyConnectionToCharacter(game);
        }
        else
        {
            return UpdateNormalConnectionToCharacter(game);
        }
    }

    private bool UpdateBountyConnectionToCharacter(CGame game)
    {
        //Record old icon
        SII_TYPE oldtype = SII_TYPE.SII_NONE;
        if (m_activeSpawnIconInfo != null)
            oldtype = m_activeSpawnIconInfo.m_type;
        // The previous choice is dropped so the loop starts from nothing; if the board has no
        // bounties, it stays null and the method returns false.
        m_activeSpawnIconInfo = null;

        List<BountyBoard.Bounty> bounties = BountyBoard.GetBounties();
        // One scratch entry is reused for every bounty; only its type and param1 are rewritten on
        // each pass, and only those two are copied into the active entry.
        CSpawnIconInfo tmp = new CSpawnIconInfo(SII_TYPE.SII_NONE, 0, 0, 0);

        for (int i = 0; i < bounties.Count; i++)
        {
            // Each bounty is classified in this order: available, not yet available, done (shown
            // as a quest advancer), otherwise none.
            if (BountyBoard.IsAvailable(bounties[i].QuestID))
            {
                tmp.m_param1 = bounties[i].QuestID;
                tmp.m_type = SII_TYPE.SII_BOUNTYBOARD;
            }
            else if (BountyBoard.IsNotYetAvailable(bounties[i].QuestID))
            {
                tmp.m_param1 = bounties[i].QuestID;
                tmp.m_type = SII_TYPE.SII_BOUNTYBOARD_NOT_YET;
            }
            else if (BountyBoard.IsBountyDone(bounties[i].QuestID))
            {
                tmp.m_param1 = bounties[i].QuestID;
                tmp.m_type = SII_TYPE.SII_QUEST_ADVANCER;
            }
            else
            {
                tmp.m_param1 = bounties[i].QuestID;
                tmp.m_type = SII_TYPE.SII_NONE;
            }

            // The first bounty seeds the active entry with a copy of the scratch entry; later
            // bounties replace its type and quest ID only when TakesPreferenceOver favours them.
            if (m_activeSpawnIconInfo == null)
                m_activeSpawnIconInfo = new CSpawnIconInfo(tmp.m_type, tmp.m_param1, tmp.m_param2, tmp.m_param3);
            if (tmp.TakesPreferenceOver(m_activeSpawnIconInfo))
            {
                m_activeSpawnIconInfo.m_type = tmp.m_type;
                m_activeSpawnIconInfo.m_param1 = tmp.m_param1;
            }
        }
        // Returns true only when the chosen type differs from the type held before this call.
        if (m_activeSpawnIconInfo != null)
            if (oldtype != m_activeSpawnIconInfo.m_type)
                return true;
        return false;
    }
    private bool UpdateNormalConnectionToCharacter(CGame game)
    {
        if (m_SpawnIconInfoCollection != null)
        {
            //Record old icon
            SII_TYPE oldtype = SII_TYPE.SII_NONE;
            if (m_activeSpawnIconInfo != null)
                oldtype = m_activeSpawnIconInfo.m_type;
            // Clearing first means every pass chooses afresh from the collection; an entry that
            // wins on preference but fails its check below leaves the earlier choice in place.
            m_activeSpawnIconInfo = null;

            //Go through all spawn icons; which one to use
            for (int i = 0; i < m_SpawnIconInfoCollection.m_SpawnIconInfos.Count; i++)
            {
                CSpawnIconInfo si = m_SpawnIconInfoCollection.m_SpawnIconInfos[i];
                //Want to display the most important icon so pick one based on preference: quest giver > trainer > quest advancer
                bool takesPreference = si.TakesPreferenceOver(m_activeSpawnIconInfo);
                if (takesPreference == true)
                {
                    // Icon types not listed in this switch are never selected.
                    switch (si.m_type)
                    {
                        case SII_TYPE.SII_QUEST_GIVER:
                        case SII_TYPE.SII_QUEST_GIVER_NOT_YET:
                            {
                                if (game.m_quests != null)
                                {
                                    if (game.m_quests.IsAvailable(si.m_param1))
                                    {
                                        m_activeSpawnIconInfo = si;
                                        // Both quest-giver types share this case, and the entry's
                                        // own type is rewritten from the current quest state, so
                                        // the same collection entry can switch between giver and
                                        // not-yet across calls.
                                        si.m_type = SII_TYPE.SII_QUEST_GIVER;
                                    }
                                    else if (game.m_quests.IsNotYetAvailable(si.m_param1))
                                    {
                                        if (m_activeSpawnIconInfo == null || m_activeSpawnIconInfo.m_type != SII_TYPE.SII_QUEST_ADVANCER || m_activeSpawnIconInfo.m_type != SII_TYPE.SII_QUEST_GIVER)
                                        {
                                            m_activeSpawnIconInfo = si;
                                            si.m_type = SII_TYPE.SII_QUEST_GIVER_NOT_YET;
                                        }
                                    }
                                }
                                break;
                            }
                        case SII_TYPE.SII_QUEST_ADVANCER:
                            {
                                if (game.m_quests != null)
                                {
                                    // An advancer is shown only while the quest in m_param1 has
                                    // stage m_param2 available.
                                    if (game.m_quests.IsStageAvailable(si.m_param1, si.m_param2) == true)
                                    {
                                        m_activeSpawnIconInfo = si;
                                    }
                                }
                                break;
                            }
                        case SII_TYPE.SII_TRAINER:
                            {
                                if (game.GetPlayer() != null && game.GetPlayer().CharacterData.hasAbility(si.m_param1) == false)
                                {
                                    // The trainer is shown when the player lacks the ability in
                                    // m_param1 and m_param2 is 0 (any class) or equals the
                                    // player's class type.
                                    if (si.m_param2 == 0 || si.m_param2 == (int)game.GetPlayer().CharacterData.GetClassType())
                                    {
                                        m_activeSpawnIconInfo = si;
                                    }
                                }
                            }
                            break;
                        case SII_TYPE.SII_SHOP:
                            {
                                if (game.GetPlayer() != null)
                                {
                                    // For shops, the class filter is m_param3, and 0 matches any
                                    // class.
                                    if (si.m_param3 == 0 || si.m_param3 == (int)game.GetPlayer().CharacterData.GetClassType())
                                        m_activeSpawnIconInfo = si;
                                }
                            }
                            break;
                        case SII_TYPE.SII_MAIL:
                            {
                                if (game.GetPlayer() != null)
                                {
                                    // Mail uses the same m_param3 class filter as shops.
                                    if (si.m_param3 == 0 || si.m_param3 == (int)game.GetPlayer().CharacterData.GetClassType())
                                        m_activeSpawnIconInfo = si;
                                }
                            }
                            break;
                    }
                }

            }

            //If the icon changed to a new one, return now
            SII_TYPE newtype = SII_TYPE.SII_NONE;
            if (m_activeSpawnIconInfo != null)
                newtype = m_activeSpawnIconInfo.m_type;
            // A change to a real icon returns at once, before the quest holder is consulted.
            if (newtype != oldtype && newtype != SII_TYPE.SII_NONE)
            {
                return true;
            }

            // When the quest holder knows of an advancer for this NPC template, it replaces
            // whatever the collection chose, and the call always reports a change.
            QuestIconInfo questIconInfo = CheckQuestHolderAdvancers(game, m_templateNumber);
            if (questIconInfo != null)
            {
                m_activeSpawnIconInfo = new CSpawnIconInfo(SII_TYPE.SII_QUEST_ADVANCER, questIconInfo.mQuestId, questIconInfo.mQuestStageId, 0);
                return true;
            }

            if (m_activeSpawnIconInfo != null)
                newtype = m_activeSpawnIconInfo.m_type;
            // This second check also catches a change to SII_NONE, which the earlier check skips.
            if (newtype != oldtype)
            {
                return true;
            }
        }
        else
        {
            QuestIconInfo questIconInfo = CheckQuestHolderAdvancers(game, m_templateNumber);
            if (questIconInfo != null)
            {
                m_activeSpawnIconInfo = new CSpawnIconInfo(SII_TYPE.SII_QUEST_ADVANCER, questIconInfo.mQuestId, questIconInfo.mQuestStageId, 0);
                return true;
            }
            //(No SpawnIconInfoCollection)
            if(m_activeSpawnIconInfo != null)
            {
                // Without a collection, the icon is reset to an all-zero SII_NONE entry; the first
                // reset returns true, and later calls return false once the entry is already
                // SII_NONE.
                if (m_activeSpawnIconInfo.m_type == SII_TYPE.SII_NONE)
                    return false;
                else
                {
                    //Erase condition
                    m_activeSpawnIconInfo.m_type = SII_TYPE.SII_NONE;
                    m_activeSpawnIconInfo.m_param1 = 0;
                    m_activeSpawnIconInfo.m_param2 = 0;
                    m_activeSpawnIconInfo.m_param3 = 0;
                }
            }
            else
            {
                m_activeSpawnIconInfo = new CSpawnIconInfo(SII_TYPE.SII_NONE, 0, 0, 0);
            }
            return true;
        }

        // Reached only with a collection, when the chosen type matches the previous one.
        return false;
    }

    private QuestIconInfo CheckQuestHolderAdvancers(CGame game, int mobTemplateId)
    {
        // A non-null result means the quest holder has a quest and stage to advance for this
        // template.
        return game.GetQuestHolder().GetQuestIconInfoForMobTemplateId(mobTemplateId);
    }

    public void updateEstimatedPosition(double currentTime)
    {
        // Linear interpolation over the segment: with start (0,0,0) at time 5, end (10,0,0) at
        // time 7 and currentTime 6, percent is 0.5 and the position is (5,0,0).
        double timespan = m_endTime - m_startTime;
        // A zero or negative timespan, or a time at or past the end, snaps to m_endPos, which also
        // avoids dividing by zero.
        if (timespan <= 0 || currentTime >= m_endTime)
        {
            m_position = m_endPos;
        }
        else
        {
            double percent = (currentTime - m_startTime) / timespan;
            m_position = m_startPos + (m_endPos - m_startPos) * (float)percent;
        }
    }

    public SII_TYPE getActiveConnectionType()
    {
        if (m_activeSpawnIconInfo != null)
            return m_activeSpawnIconInfo.m_type;

        return SII_TYPE.SII_NONE;
    }

    internal void AddStatusEffect(CStatusEffectInfo statusEffectTemplate, CStatusEffectLevel effectLevel, double expiryTime, float casterAbilityLevel, float statModifier)
    {
        CCharacterStatusEffect newStatusEffect = new CCharacterStatusEffect(statusEffectTemplate, effectLevel, expiryTime, casterAbilityLevel, statModifier);
        // Effects are appended without checking for an existing effect of the same template, so
        // duplicates are kept.
        m_statusEffects.Add(newStatusEffect);
    }

    internal void ClearStatusEffects()
    {
        m_statusEffects.Clear();
    }

    #region IBasicEntity Interface Methods

    public int ServerID
    {
        get { return m_serverID; }
    }

    public Assets.Engine.Enums.CHARACTER_TYPE CharacterType
    {
        // Every NPC reports itself as a mob, whatever its template.
        get { return CHARACTER_TYPE.CHARACTER_TYPE_MOB; }
    }

    public int AttackTargetID
    {
        get { return m_attackTargetID; }
        set { m_attackTargetID = value; }
    }

    public Assets.Engine.Enums.CHARACTER_TYPE AttackTargetType
    {
        get { return m_attackTargetType; }
        set { m_attackTargetType = value; }
    }

    #endregion
}
