/*
 * Queues damage reports for one character, plays them on their targets, and shows floating damage
 * numbers. Reports wait in PendingDamage until PlayDamages finds the ones that match an attack
 * type and ID, passes each to the target's TakeDamage, and removes it. Damage text uses a fixed
 * ring of CDamageText slots indexed by m_mostRecentDamage. AddNewDamageText fills the next slot,
 * while UpdateDamageText runs each update to move, fade, scale and retire the texts and to advance
 * combat splashes. ClearDamage destroys all texts and splashes.
 */
using System.Collections.Generic;
using UnityEngine;
using Assets.Engine.Enums;

class CharacterDamagePlayer
{
    /// <summary>
    /// Ring buffer. Each new text reuses slot (m_mostRecentDamage + 1) % 5, so the sixth text
    /// reuses the first text's slot and object.
    /// </summary>
    public CDamageText[] m_latestDamage = new CDamageText[CharacterConstants.C_CHARACTER_MAX_DAMAGE_VALUES_SHOWN];

    public List<CDamageReport> PendingDamage { get; private set; }
    public List<CCombatSplash> CombatSplashes { get; set; }

    private CController m_Controller;
    /// <summary>
    /// Index of the newest slot. It starts at the last index so the first text lands in slot 0. If
    /// the constructor returns early, it stays 0 and the first text goes to slot 1.
    /// </summary>
    private int m_mostRecentDamage;

    private CCharacterData m_characterData;
    private CCharacter m_character;
    private CMD5_ModelController m_modelController;

    /// <summary>
    /// Start height of the most recently added text. UpdateDamageText measures every text's rise
    /// from this value, so older texts are positioned relative to the newest start.
    /// </summary>
    private float initY;
    private UIPanel panel;
    private GameObject parent;

    public CharacterDamagePlayer(CController controller, CCharacterData data, CCharacter character, CMD5_ModelController modelController)
    {
        m_Controller = controller;
        m_characterData = data;
        m_character = character;
        m_modelController = modelController;
        PendingDamage = new List<CDamageReport>();
        CombatSplashes = new List<CCombatSplash>();

        if (controller.m_game == null)
        {
            return;
        }

        m_mostRecentDamage = (CharacterConstants.C_CHARACTER_MAX_DAMAGE_VALUES_SHOWN - 1);
    }

    /// <summary>
    /// Runs lazily on the first AddNewDamageText. Players draw into the HUD damage holder and its
    /// panel, and other characters draw into the game's shared damage root.
    /// </summary>
    private void CreatePanel()
    {
        if ((m_character.GetCharacterType()) == CHARACTER_TYPE.CHARACTER_TYPE_PLAYER)
        {
            // use Hud damage holder.
            parent = CGame.GameHUD.DamageHolder;
            panel = CGame.GameHUD.HudPanel.GetComponent<UIPanel>();
        }      
        else
        {
            // use instance damage holder
            parent = CGame.Instance.DamageRoot;
            panel = parent.GetComponent<UIPanel>();
        }
    }

    /// <summary>
    /// Resolves the target from its ID only when the game is ready. Otherwise nothing plays and the
    /// result is false.
    /// </summary>
    public bool PlayDamages(ATTACK_TYPE damageType, int attackID, bool targetIsMob, int targetID, bool showEffects, bool onlyPlayFirst)
    {
        if (CGame.Ready == true)
        {
            CCharacter target = CGame.Instance.GetCharacterForID(targetID, targetIsMob);
            bool retVal = PlayDamages(damageType, attackID, showEffects, target, onlyPlayFirst);

            return retVal;
        }

        return false;
    }

    /// <summary>
    /// Looks up the target from the report when none is given. Returns true only when a target was
    /// found and TakeDamage was called.
    /// </summary>
    public bool PlayDamage(CDamageReport theDamage, bool showEffects, CCharacter target)
    {
        if (theDamage == null || CGame.Ready == false)
        {
            return false;
        }

        bool retVal = false;

        if (target == null)
        {
            bool targetIsMob = theDamage.GetTargetIsMob();
            target = CGame.Instance.GetCharacterForID(theDamage.GetTargetID(), targetIsMob);
        }

        if (target != null)
        {
            target.TakeDamage(theDamage, showEffects);
            retVal = true;
        }



        return retVal;
    }

    /// <summary>
    /// Scans PendingDamage in order. A report qualifies if its attack type equals damageType, or if
    /// damageType is a direct or attack-triggered skill and the report is an AoE skill. A non-AoE
    /// report must also match the target, and for anything but a normal attack the attack ID must
    /// match. Every qualifying report is removed whether or not its own target still exists, and so
    /// is every null entry. The result says whether any play succeeded with effects.
    /// </summary>
    public bool PlayDamages(ATTACK_TYPE damageType, int attackID, bool showEffects, CCharacter target, bool onlyPlayFirst)
    {
        if (target == null)
        {
            return false;
        }
        CHARACTER_TYPE characterType = target.GetCharacterType();
        bool targetIsMob = (characterType == CHARACTER_TYPE.CHARACTER_TYPE_MOB);

        int targetID = (int)target.CharacterData.m_ServerCharacter_id;
        int numTimesPlayed = 0;

        bool playedAnEffect = false;

        bool forceExit = false;

        bool damageTypeIsSkill = (damageType == ATTACK_TYPE.ATTACK_TYPE_SKILL || damageType == ATTACK_TYPE.ATTACK_TYPE_ATTACK_TRIGGERED_SKILL);

        int totalHit = 0;

        for (int i = 0; i < PendingDamage.Count && !forceExit; i++)
        {
            bool remove = false;
            CDamageReport d = PendingDamage[i];
            if (d != null)
            {
                ATTACK_TYPE attackType = d.GetAttackType();

                bool attackTypeMatching = (attackType == damageType ||
                                            (
                                                (damageType == ATTACK_TYPE.ATTACK_TYPE_SKILL || damageType == ATTACK_TYPE.ATTACK_TYPE_ATTACK_TRIGGERED_SKILL) &&
                                                    attackType == ATTACK_TYPE.ATTACK_TYPE_AOE_SKILL
                                            )
                                          );

                if (attackTypeMatching)
                {
                    bool isAoESkill = (attackType == ATTACK_TYPE.ATTACK_TYPE_AOE_SKILL);
                    // AoE reports are accepted whatever their target and are played on their own
                    // target instead of the given one.
                    if (isAoESkill || (d.GetTargetIsMob() == targetIsMob && d.GetTargetID() == targetID))
                    {
                        // Check we also have the right skill or their ID's match
                        if (damageType == ATTACK_TYPE.ATTACK_TYPE_NORMAL_ATTACK || d.GetAttackID() == attackID)
                        {
                            // With onlyPlayFirst, further reports of exactly damageType are
                            // skipped once one has been counted, and they stay queued. AoE reports
                            // under a skill type are never counted, so they keep playing.
                            if ((onlyPlayFirst && numTimesPlayed > 0 && damageType == attackType))
                            {
                                continue;
                            }

                            CCharacter damageTarget = target;
                            if (attackType == ATTACK_TYPE.ATTACK_TYPE_AOE_SKILL)
                            {
                                int dTargetID = d.GetTargetID();
                                bool dTargetIsMob = d.GetTargetIsMob();
                                damageTarget = CGame.Instance.GetCharacterForID(dTargetID, dTargetIsMob);
                            }

                            if (damageTarget != null)
                            {
                                if (playedAnEffect == false)
                                {
                                    // After the first successful play, later reports play with
                                    // effects turned off, so one call fires only one set of
                                    // effects.
                                    playedAnEffect = PlayDamage(d, showEffects, damageTarget);
                                }
                                else
                                {
                                    PlayDamage(d, false, damageTarget);
                                }
                            }

                            remove = true;
                            totalHit++;
                            if (damageType == attackType)
                            {
                                numTimesPlayed++;
                            }

                            // For non-skill types, onlyPlayFirst ends the scan after the first
                            // match. For skills the scan continues, so AoE reports for the same
                            // skill are still drained.
                            if (onlyPlayFirst && !damageTypeIsSkill)
                            {
                                forceExit = true;
                            }
                        }
                    }
                }
            }
            else
            {
                remove = true;
            }

            if (remove)
            {
                // Stepping i back after RemoveAt revisits the index that now holds the next
                // report.
                PendingDamage.RemoveAt(i);
                i--;
            }
        }

        return playedAnEffect;
    }

    /// <summary>
    /// With impostors enabled, or at fastest, fast or good quality, text on a non-player character
    /// is shown only when the local player cast it. Otherwise the text is placed in the next ring
    /// slot, below the previous text if the two would crowd.
    /// </summary>
    public void AddNewDamageText(string theText, Color textColour, string texName, int casterID, int damageID)
    {
        if (parent == null)
        {
            CreatePanel();
        }

        if (m_Controller.m_settings.GetGraphicImpostors() && m_character.GetCharacterType() != CHARACTER_TYPE.CHARACTER_TYPE_PLAYER && casterID != CGame.ThePlayer.CharacterData.m_ServerCharacter_id)
        {
            return;
        }

        switch (GameQuality.quality)
        {
            case GameQuality.Quality.fastest:
            case GameQuality.Quality.fast:
            case GameQuality.Quality.good:
                if (casterID != CGame.ThePlayer.CharacterData.m_ServerCharacter_id &&
                    m_character.GetCharacterType() != CHARACTER_TYPE.CHARACTER_TYPE_PLAYER)
                {
                    return;
                }
                break;
            case GameQuality.Quality.great:
            case GameQuality.Quality.best:
            default:
                break;
        }

        // Example: m_mostRecentDamage 4 gives (4 + 1) % 5 = 0, which wraps to the first slot.
        int latestNum = m_mostRecentDamage + 1;
        latestNum = latestNum % CharacterConstants.C_CHARACTER_MAX_DAMAGE_VALUES_SHOWN;

        int previousOne = m_mostRecentDamage;

        Vector3 sourcePos = new Vector3(CharacterConstants.C_CHARACTER_DAMAGE_X, CharacterConstants.C_CHARACTER_DAMAGE_STARTING_Y, 0); // Initial Damage Offset

        Vector3 charPos = m_character.GetPos();
        // For a non-player, the start height is base height times appearance scale, replacing the
        // default Y. Players use a HUD-local origin, with y 0 and a zero character position.
        if (m_characterData != null)
        {
            // Applying Mob Height 
            sourcePos.y = m_characterData.m_baseHeight * m_characterData.GetAppearance().GetScale();
        }
        if (m_character.GetCharacterType() == CHARACTER_TYPE.CHARACTER_TYPE_PLAYER)
        {
            sourcePos.y = 0;
            charPos = Vector3.zero;
        }

        initY = sourcePos.y;

        CDamageText previous = m_latestDamage[previousOne];
        // The test also holds for negative gaps, so a new text always starts at least 0.3 below an
        // enabled previous one. Example: previous at y 2.1 and new at 2.0 give a gap of 0.1, so
        // the new text starts at 1.8.
        if (previous != null && previous.enabled == true)
        {
            float prevY = previous.Position.y;
            float diffY = prevY - sourcePos.y;
            if (diffY < CharacterConstants.HW_MIN_DAMAGE_SPACE) // if they overlap
            {
                sourcePos.y = prevY - CharacterConstants.HW_MIN_DAMAGE_SPACE;
            }
        }

        // Slot objects are created once and then reused through Enable.
        if (m_latestDamage[latestNum] == null)
        {
            m_latestDamage[latestNum] = new CDamageText(CGame.Instance, m_character.GetCharacterType(), parent, panel);
        }

        m_latestDamage[latestNum].Enable(theText, sourcePos, textColour, casterID, damageID, texName, charPos);


        m_mostRecentDamage = latestNum;
    }

    public void UpdateDamageText(CGame theGame, float timeSinceLastUpdate)
    {
        // combat splashes
        for (int i = 0; i < CombatSplashes.Count; i++)
        {
            CCombatSplash splash = CombatSplashes[i];
            if (splash != null)
            {
                splash.Update(timeSinceLastUpdate, theGame);
                // A completed splash is destroyed and removed, and i steps back so the next splash
                // is not skipped.
                if (CombatSplashes[i].Complete() == true)
                {
                    splash.Destroy();
                    CombatSplashes.Remove(splash);
                    i--;
                }
            }
        }

        // If the newest text started below initY because it was pushed down, every text rises
        // faster. Example: initY 2.0 and newest at 1.4 give 1.0 + 0.6 = 1.6 units, so the speed is
        // scaled by 1.6² = 2.56.
        float damageTimeScale = 1;
        CDamageText last = m_latestDamage[m_mostRecentDamage];
        if (last != null && last.enabled == true)
        {

            float currY = last.Position.y;

            if (currY < initY)
            {
                float additionalLength = CharacterConstants.C_CHARACTER_DAMAGE_ENDING_DIFF_Y + (initY - currY);
                float addiLengthUnits = additionalLength / CharacterConstants.C_CHARACTER_DAMAGE_ENDING_DIFF_Y;

                if (addiLengthUnits > 1)
                {
                    damageTimeScale = (addiLengthUnits) * (addiLengthUnits);
                }
            }
        }

        float InitialFloatRange = CharacterConstants.C_CHARACTER_DAMAGE_ENDING_DIFF_Y;
        // Visits the slots from oldest to newest, starting with the one after m_mostRecentDamage.
        for (int i = 1; i <= CharacterConstants.C_CHARACTER_MAX_DAMAGE_VALUES_SHOWN; i++)
        {
            int damageID = (m_mostRecentDamage + i) % CharacterConstants.C_CHARACTER_MAX_DAMAGE_VALUES_SHOWN;
            CDamageText d = m_latestDamage[damageID];
            if (d != null && d.enabled == true)
            {

                //pull from Y
                float currY = (float)(d.Position.y + theGame.GetGameTick() * CharacterConstants.C_CHARACTER_DAMAGE_INCREMENT_Y * damageTimeScale);

                // The ratio is 0 at initY and 1 at the end height. Example: a text 0.5 above initY
                // has ratio 0.5, alpha sin(0.5π) = 1 and scale 0.65, and its alpha falls towards 0
                // at either end.
                float relativeRatioFromOrigin = (currY - initY) / InitialFloatRange;

                float scaleFactor = 0.6f + 0.1f * relativeRatioFromOrigin;

                d.Alpha = Mathf.Sin(relativeRatioFromOrigin * Mathf.PI);

                d.SetScale(scaleFactor);
                d.PosY = currY;

                // A text that passes the end height is disabled but is still positioned in this
                // frame.
                if (d.Position.y > initY + CharacterConstants.C_CHARACTER_DAMAGE_ENDING_DIFF_Y)
                {
                    d.Disable();
                }

                {
                    if ((m_character.GetCharacterType()) == CHARACTER_TYPE.CHARACTER_TYPE_PLAYER)
                    {
                        d.DamageTransform.localPosition = d.Position;
                    }
                    else
                    {
                        // Non-player text is placed at the character's position plus its offset,
                        // moved back by the game's forward vector, and turned to face along that
                        // vector.
                        Vector3 cameraForward = CGame.Instance.GetForwardVector();
                        Vector3 desiredPosition = m_character.GetPos() + d.Position - cameraForward;
                        d.DamageTransform.localPosition = desiredPosition;
                        d.DamageTransform.forward = cameraForward;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Destroys and nulls every slot, so AddNewDamageText later creates new CDamageText objects.
    /// m_mostRecentDamage keeps its value.
    /// </summary>
    internal void ClearDamage()
    {
        for (int i = 0; i < m_latestDamage.Length; i++)
        {
            if (m_latestDamage[i] != null)
            {
                m_latestDamage[i].Destroy();
                m_latestDamage[i] = null;
            }
        }
        for (int i = 0; i < CombatSplashes.Count; i++)
        {
            if (CombatSplashes[i] != null)
            {
                CombatSplashes[i].Destroy();
                CombatSplashes[i] = null;
            }
        }
        CombatSplashes.Clear();
    }

    /// <summary>
    /// Cancels every enabled text whose caster ID and damage ID both match.
    /// </summary>
    internal void PullDamageFromDisplay(int casterID, int damageID)
    {
        for (int i = 0; i < m_latestDamage.Length; i++)
        {
            var damage = m_latestDamage[i];
            if (damage != null && damage.enabled == true && damage.GetDamageID() == damageID && damage.GetCasterID() == casterID)
            {
                damage.CancelDamage(m_Controller);
            }
        }
    }

   /// <summary>
   /// A report counts as a duplicate when a pending one lies within 0.2 of its report time in
   /// either direction and also matches its target health, damage, attack ID and attack type.
   /// Target identity is not compared. Example: pending at 10.05 and new at 10.20 differ by 0.15,
   /// which is inside the window.
   /// </summary>
   public bool CheckForDuplicateDamageReport(ATTACK_TYPE attackType, int attackID, int damage, double reportTime, int targetHealth)
    {
        bool isDupe = false;

        for (int i = 0; i < PendingDamage.Count && isDupe == false; i++)
        {
            CDamageReport d = PendingDamage[i];
            if (d != null)
            {
                double timeSinceDamage = d.GetTimeReported() - reportTime;
                if (timeSinceDamage < 0)
                {
                    timeSinceDamage *= -1;
                }




                if (timeSinceDamage < 0.2 &&
                    d.GetTargetHealth() == targetHealth &&
                    d.GetDamage() == damage && d.GetAttackID() == attackID &&
                    d.GetAttackType() == attackType)
                {
                    isDupe = true;
                }
            }
        }

        return isDupe;
    }
}
