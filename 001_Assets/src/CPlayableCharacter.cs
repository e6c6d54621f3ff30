/*
 * Drives the locally controlled player character on top of the shared CCharacter behaviour. Each
 * frame Update advances the duel timer, recent events, pending request, death handling, combat,
 * talking or item pickup, then movement and footsteps, while SendPositionUpdate sends the server
 * only the movement changes that matter. Input and combat hooks such as ProcessJoyPad,
 * SetMovementSpeed and StartCasting shorten CGame's position-update interval whenever direction or
 * speed changes. Guidance arrows pass through three lists (opening, active, closing) driven by
 * UpdateHelpInfo, and skill casts are tracked in a pending-action record manager until the
 * completion notification removes them.
 */
using System;
using System.Collections.Generic;
using Lidgren.Network;
using Assets.Engine.Enums;
using Assets.Main.Tutorial;


/// <summary>
/// Player-only specialisation of CCharacter; GetCharacterType always reports
/// CHARACTER_TYPE_THE_PLAYER, which AttemptToUseItem and IsInPartyWith rely on.
/// </summary>
internal class CPlayableCharacter : CCharacter {
    /// <summary>
    /// Used by UpdateWalkTowardsObject as the reduced movement speed (50) for the last stretch
    /// before an item.
    /// </summary>
    private const float PLAYER_DAMAGE_SPACE_FROM_BOTTOM = 50;
    private int m_baseVitality;
    private int m_baseFocus;
    private int m_baseStrength;
    private int m_baseDexterity;
    /// <summary>
    /// Seconds the pickup animation plays before CGame.PickupObject is called.
    /// </summary>
    private const float PICKUP_DELAY = 1f;
    /// <summary>
    /// Values start at 1, so the three members are 1, 2 and 3.
    /// </summary>
    internal enum Tutorial_Message_type  {
        StartTutorial = 1,
        EndTutorial,
        TutorialComplete
    }

    /// <summary>
    /// Server character IDs; duplicates are allowed and ClearHateList empties it.
    /// </summary>
    private List<int> m_hateList = new List<int> ();
    /// <summary>
    /// Values as of the last PlayerMove message; SendPositionUpdate compares against them to decide
    /// whether to send again.
    /// </summary>
    private UnityEngine.Vector3 m_lastSentPosition;
    private float m_lastSentSpeed;
    private UnityEngine.Vector2 m_lastSentDirection;
    private double m_lastSentTime;
    /// <summary>
    /// Set by HitCollision to force the next SendPositionUpdate to send even if nothing else
    /// changed.
    /// </summary>
    private bool m_hitCollision;

    /// <summary>
    /// Arrow settings that RefreshHelpArrow turns into a new DirectingArrow HelpInfo; -1 IDs mean
    /// no zone or mob set.
    /// </summary>
    private UnityEngine.Vector3 m_helpDestination;
    private bool m_helpArrowOn;
    /// <summary>
    /// Set by ReportDamage after the first melee hit on the attack target lands, cleared by
    /// SetAttackTarget.
    /// </summary>
    private bool m_readyToAttack;
    /// <summary>
    /// One-shot flag: IgnoreAttackDistance returns it and resets it to false.
    /// </summary>
    private bool m_ignoreAttackDistance;
    private int m_helpZoneID = -1;
    private HelpInfo.TargetType m_helpType;
    private int m_helpMobID = -1;

    private bool m_recordSkillEvents;
    private bool m_recordCameraEvents;

    private bool m_footstep1Played;
    private bool m_footstep2Played;

    private bool m_isCheatCharacter;
    private int m_platinum;

    private PlayerTutorialManager m_tutorialManager = new PlayerTutorialManager ();

    /// <summary>
    /// A HelpInfo moves opening → active → closing and is destroyed when it leaves closing.
    /// </summary>
    private List<HelpInfo> m_openingHelp = new List<HelpInfo>();
    private List<HelpInfo> m_activeHelp = new List<HelpInfo> ();
    private List<HelpInfo> m_closingHelp = new List<HelpInfo>();

    private List<CharacterEvent> m_recentEvents = new List<CharacterEvent> ();
    private CClickableObjectLoc m_objectToPickUp;
    /// <summary>
    /// Update-loop time when the pickup animation started; 0 means the animation has not started.
    /// </summary>
    private double m_pickupStart;

    private List<int> m_knownZones = new List<int> ();
    private List<int> m_knownTeleportPoints = new List<int> ();

    /// <summary>
    /// Seconds a CharacterEvent stays in m_recentEvents before UpdateRecentEvents drops it.
    /// </summary>
    internal static float MAX_EVENT_LIFE = 600f;

    /// <summary>
    /// Records skills cast but not yet confirmed by EffectCompletionNotification.
    /// </summary>
    private CPendingActionRecordManager m_pendingActions;
    private CPendingRequest m_pendingRequest;
    private CDuelTarget m_currentDuelTarget;
    /// <summary>
    /// Snapshot from the previous updateStatusEffects call, used to spot added or removed effects.
    /// </summary>
    private List<CCharacterStatusEffect> m_previousStatusEffects;


    internal CPlayableCharacter (CController controller) : base(controller) {
        m_baseVitality = 0;
        m_baseFocus = 0;
        m_baseStrength = 0;
        m_baseDexterity = 0;
        m_attackTimer = .1f;
        m_pendingActions = null;
        m_currentDuelTarget = null;
        m_pendingRequest = null;
        m_lastSentSpeed = 0f;
        m_lastSentPosition = new UnityEngine.Vector3(0f, 0f, 0f);
        m_lastSentDirection = new UnityEngine.Vector2(0f, 0f);
        m_objectToPickUp = null;
        // The pending-action manager is created here, so later code calls it without null checks.
        m_pendingActions = new CPendingActionRecordManager ();
        m_refreshFloatyInfo = false;
    }

    internal PlayerTutorialManager TutorialManager {
        get {
            return m_tutorialManager;
        }
    }

    /// <summary>
    /// Server clock from the network manager, unlike the local SystemcurrentTimeSeconds used
    /// elsewhere.
    /// </summary>
    internal override double ServerTime {
        get {
            return m_Controller.m_networkManager.getServerTime ();
        }
    }

    internal List<CharacterEvent> RecentEvents {
        get {
            return m_recentEvents;
        }
    }

    internal bool RecordSkillEvents {
        get {
            return m_recordSkillEvents;
        }
        set {
            m_recordSkillEvents = value;
        }
    }

    internal bool RecordCameraEvents {
        get {
            return m_recordCameraEvents;
        }
        set {
            m_recordCameraEvents = value;
        }
    }

    /// <summary>
    /// The order matters: expiry of the duel and pending request runs before base.Update, and the
    /// dead check returns before any combat, pickup or movement logic, so a dead player never
    /// moves.
    /// </summary>
    public override void Update(CGame theGame, float timeSinceLastMove) {
        double currentTime = m_Controller.SystemcurrentTimeSeconds ();


        if ( m_currentDuelTarget != null ) {
            m_currentDuelTarget.Update( m_Controller, m_Controller.m_networkManager.getServerTime(), currentTime, this );


            // When the duel target reports it can be destroyed, the HUD countdown and timer labels
            // are hidden with it.
            if ( m_currentDuelTarget.ReadyToBeDestroyed( currentTime, m_Controller ) ) {
                m_currentDuelTarget = null;
                CGame.GameHUD.m_lblCountdownToStart.SetActive( false );
                CGame.GameHUD.m_lblTimer.SetActive( false );

            }
        }

        UpdateRecentEvents ();

        if ( m_pendingRequest != null && m_pendingRequest.shouldBeDestroyed( currentTime ) ) {
            m_pendingRequest = null;
        }

        base.Update(theGame, timeSinceLastMove);

        // Targets more than 20 units away end attacking and talking and clear the selection; for
        // example a target at distance 25 is dropped on this frame.
        if (m_characterTarget != null) {
            UnityEngine.Vector3 distanceAway = m_characterTarget.GetPos() - m_position;
            if (distanceAway.magnitude > 20f) {
                if (m_attacking) {
                    StopAttacking();
                    StopTalking();
                } 
                if (theGame != null) {
                    theGame.ResetSelection();
                }
            }
        }
        // A health of 0 or less also returns early even before the behaviour state becomes DEAD,
        // but the attack stop and death sound only run once the state is DEAD.
        if (m_behaviourState == CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_DEAD || CharacterData.CharacterDetails.GetHealth () <= 0) {
            if (m_behaviourState == CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_DEAD) {
                if (m_attacking) {
                    StopAttacking();
                    CGame.GameHUD.m_actionButton.ActionInUse(false);
                }                
                // m_deathSoundPlayed makes the sound and tutorial death notice fire once per
                // death; it is reset on any frame the player is alive.
                if (!m_deathSoundPlayed) {
                    m_deathSoundPlayed = true;
                    if (theGame != null) {
                        SoundInfo sound = m_Controller.GetSoundInfo(m_modelBase.getSoundObject(), HW_SOUND_EFFECT_ID.HW_SEI_DIE, CharacterData.m_mobRace, GetGender(), 0);
                        EventManager.Instance.QueueEvent(m_Controller.GetCHEvent(CelticHeroesEvent.PlaySound, sound));
                    }
					
                    m_tutorialManager.CharacterDied(m_Controller);
                }
            }
            return;
        } else {
            m_deathSoundPlayed = false;
        }
        
        // Combat persists 10 seconds after m_inAttackCounter with no targets; for example at
        // counter 100 the state clears on the first frame after time 110.
        if (m_attackTarget != null || m_nextSkillTarget != null || m_currentSkillTarget != null || m_pendingActionTarget != null || m_inCombat) {
            SetBehaviourState (CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_COMBAT);
        } else {
            float timeSinceCombat = (float)(m_Controller.SystemcurrentTimeSeconds() - m_inAttackCounter);
            if (timeSinceCombat > 10f) {
                StopBehaviorState (CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_COMBAT);
            }
        }

        // Pickup walking takes priority over combat, and combat over talking; only one of these
        // runs per frame.
        if (GetObjectToPickUp () != null) {
            UpdateWalkTowardsObject ();
        } else if (m_behaviourState == CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_COMBAT) {
            UpdateCombat (theGame);
        } else if (m_behaviourState == CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_TALKING) {
            UpdateTalk (theGame);
        }
		
        // Animation reset and Move run every living frame, after the behaviour step has set
        // direction and speed.
        ResetAnimation ();
        Move (theGame, timeSinceLastMove);
        checkPlayFootsteps ();
    }

    /// <summary>
    /// Help arrows update only when the guidance arrow setting is on; a null tutorial manager is
    /// recreated and skips its update this call.
    /// </summary>
    internal void UpdateTutorials(CGame theGame) {
        if (m_Controller.m_settings.GetGuidenceArrowEnabled ()) {
            UpdateHelpInfo(theGame);
        }
        if (m_tutorialManager == null) {
            m_tutorialManager = new PlayerTutorialManager ();
        } else {
            m_tutorialManager.Update(m_Controller);
        }
        
    }

    /// <summary>
    /// The existing arrows are gathered before the new one is added, so the loop below closes only
    /// the old arrows and the replacement stays open.
    /// </summary>
    internal void RefreshHelpArrow() {
        List<HelpInfo> help = GetHelpInfo (HelpInfo.ActionType.DirectingArrow);

        // A new arrow is only created while the player is in the help zone recorded by
        // SetHelpZoneID.
        if (m_helpArrowOn == true && m_Controller != null && CGame.Ready == true && CGame.Instance.m_zone == m_helpZoneID) {
            HelpInfo newHelp = null;

            newHelp = new HelpInfo (HelpInfo.ActionType.DirectingArrow, m_helpType, m_helpMobID);

            if (m_helpType == HelpInfo.TargetType.Position) {
                newHelp.TargetPosition = m_helpDestination;
            }
		

            AddHelp (newHelp);
        }

        for (int i = 0; i < help.Count; i++) {
            HelpInfo helpInfo = help[i];
            helpInfo.Close (m_Controller.SystemcurrentTimeSeconds ());
        }
    }

    /// <summary>
    /// Lists are processed closing, active, opening, so an item promoted this call is not updated a
    /// second time in its new list; iterating backwards keeps indices valid while items are
    /// removed.
    /// </summary>
    internal void UpdateHelpInfo(CGame theGame) {
        double now = m_Controller.SystemcurrentTimeSeconds ();
        for (int i = m_closingHelp.Count - 1; i >= 0; i--) {
            HelpInfo item = m_closingHelp[i];
            item.Update (now, m_Controller, this);

            // Once a closing item reports any stage other than Closing, it is destroyed and
            // dropped.
            if (item.TransitionStage != HelpInfo.HelpInfoStage.Closing) {
                item.Destroy ();
                m_closingHelp.Remove (item);
            }
        }
        for (int i = m_activeHelp.Count - 1; i >= 0; i--) {
            HelpInfo item = m_activeHelp[i];
            item.Update (now, m_Controller, this);

            if (item.TransitionStage != HelpInfo.HelpInfoStage.Open) {
                m_closingHelp.Add (item);
                m_activeHelp.Remove (item);
            }
        }
        for (int i = m_openingHelp.Count - 1; i >= 0; i--) {
            HelpInfo item = m_openingHelp[i];
            item.Update (now, m_Controller, this);

            if (item.TransitionStage != HelpInfo.HelpInfoStage.Opening) {
                m_activeHelp.Add (item);
                m_openingHelp.Remove (item);
            }
        }
    }



    /// <summary>
    /// A negative targetID matches every target; results are ordered opening, active, closing, each
    /// walked from last to first.
    /// </summary>
    internal List<HelpInfo> GetHelpInfo(HelpInfo.ActionType actionType, HelpInfo.TargetType targetType, int targetID) {
        List<HelpInfo> result = new List<HelpInfo> ();

        for (int i = m_openingHelp.Count - 1; i >= 0; i--) {
            HelpInfo item = m_openingHelp[i];
            if (item.TargetID == targetID || targetID < 0) {
                if (item.HelpTargetType == targetType && item.HelpActionType == actionType) {
                    result.Add (item);
                }
            }
        }
        for (int i = m_activeHelp.Count - 1; i >= 0; i--) {
            HelpInfo item = m_activeHelp[i];
            if (item.TargetID == targetID || targetID < 0) {
                if (item.HelpTargetType == targetType && item.HelpActionType == actionType) {
                    result.Add (item);
                }
            }
        }
        for (int i = m_closingHelp.Count - 1; i >= 0; i--) {
            HelpInfo item = m_closingHelp[i];
            if (item.TargetID == targetID || targetID < 0) {
                if (item.HelpTargetType == targetType && item.HelpActionType == actionType) {
                    result.Add (item);
                }
            }
        }

        return result;
    }

    /// <summary>
    /// Same traversal as the overload above but filtered only by action type.
    /// </summary>
    internal List<HelpInfo> GetHelpInfo(HelpInfo.ActionType actionType) {
        List<HelpInfo> result = new List<HelpInfo> ();

        for (int i = m_openingHelp.Count - 1; i >= 0; i--) {
            HelpInfo item = m_openingHelp[i];
            if (item.HelpActionType == actionType) {
                result.Add (item);
            }
        }
        for (int i = m_activeHelp.Count - 1; i >= 0; i--) {
            HelpInfo item = m_activeHelp[i];
            if (item.HelpActionType == actionType) {
                result.Add (item);
            }
        }
        for (int i = m_closingHelp.Count - 1; i >= 0; i--) {
            HelpInfo item = m_closingHelp[i];
            if (item.HelpActionType == actionType) {
                result.Add (item);
            }
        }

        return result;
    }

    /// <summary>
    /// New help always starts in the opening list; UpdateHelpInfo moves it on.
    /// </summary>
    internal void AddHelp(HelpInfo newHelp) {
        m_openingHelp.Add (newHelp);
    }

    protected override void UpdateDamageText(CGame theGame, float timeSinceLastUpdate) {
        base.UpdateDamageText(theGame, timeSinceLastUpdate);
    }

    /// <summary>
    /// Auto-response to damage: only when a live, non-feigning player with no attack target and no
    /// conflicting selection takes non-negative damage from a live enemy other than itself.
    /// </summary>
    public override void TakeDamage(CDamageReport theDamage, bool showEffects) {
        base.TakeDamage(theDamage, showEffects);
        if (CGame.Ready) {
            if (theDamage != null) {
                int damageDone = theDamage.GetDamage();
    
                if (damageDone >= 0) {
                    CCharacter theAttacker = CGame.Instance.GetCharacterForID(theDamage.GetCasterID(), theDamage.GetCasterIsMob());
                    if (theAttacker != this) {
                        if (theAttacker != null) {
                            if (IsEnemyOf(theAttacker)) {
                                if (m_characterTarget == null || m_characterTarget == theAttacker) {
                                    if (m_attackTarget == null) {
                                        if (CharacterData.CharacterDetails.GetHealth() > 0) {
                                            if (theAttacker.CharacterData.CharacterDetails.GetHealth() > 0) {
                                                if (!getPlayingDead()) {
                                                    bool isDamaging = false;
                                                    // Skill damage counts as hostile only when the
                                                    // skill's cast target is SKILL_TARGET_ENEMY; a
                                                    // missing template leaves it non-hostile.
                                                    if (theDamage.GetAttackType() == ATTACK_TYPE.ATTACK_TYPE_SKILL) {
                                                        CSkillTemplate sk = CGame.Instance.GetSkillTemplateManager().GetSkillTemplateForID(theDamage.GetAttackID());
                                                        if (sk != null) {
                                                            isDamaging = (sk.GetCastTarget() == CSkillTemplate.SKILL_TARGET.SKILL_TARGET_ENEMY);
                                                        }
                                                    }
                                                    bool autoAttack = m_Controller.GetSettings().GetAutoAttack();
                                                    // Auto-attack starts only while standing still with
                                                    // the setting on, and only for reports newer than
                                                    // the last server position correction, so older
                                                    // reports do not restart combat.
                                                    if (m_currentSpeed <= 0 && autoAttack && theDamage.GetTimeReported() > CGame.Instance.GetTimeAtLastServerPositionCorrection()) {
                                                        if (theDamage.GetAttackType() == ATTACK_TYPE.ATTACK_TYPE_ATTACK || (theDamage.GetAttackType() == ATTACK_TYPE.ATTACK_TYPE_SKILL && isDamaging)) {
                                                            StartAttacking(theAttacker);
                                                        }
                                                    }
                                                    // The attacker is selected even when auto-attack
                                                    // does not start.
                                                    CGame.Instance.SelectEntityWithIndex(theAttacker.GetModelController(), false);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sends a PlayerMove when the player has moved more than 1 unit since the last send, or speed,
    /// direction or the collision flag changed; for example drifting 0.6 units at the same speed
    /// and heading sends nothing.
    /// </summary>
    public void SendPositionUpdate() {
        float POSITION_UPDATE_THRESHOLD = 1f;
        NetworkManager theNetworkManager = null;
        if (CGame.Ready == true) {
            theNetworkManager = m_Controller.m_networkManager;
        }

        if ((m_lastSentPosition - m_position).magnitude > POSITION_UPDATE_THRESHOLD ||
            m_lastSentSpeed != m_currentSpeed ||
            m_lastSentDirection.x != m_directionX ||
            m_lastSentDirection.y != m_directionZ ||
            m_hitCollision) {
            
            if (CGame.Ready == true) {
                // Message layout: server time, x, y, z, model yaw (0 if no model controller),
                // speed; delivered ReliableSequenced.
                NetOutgoingMessage outmsg = theNetworkManager.createMessage (NetworkCommandType.PlayerMove);
                outmsg.Write (theNetworkManager.getServerTime ());
                outmsg.Write (m_position.x);
                outmsg.Write (m_position.y);
                outmsg.Write (m_position.z);
                if (m_modelController != null) {
                    outmsg.Write (m_modelController.m_yAngle);
                } else {
                    outmsg.Write ((float)0);
                }
                outmsg.Write (m_currentSpeed);
                theNetworkManager.m_client.SendMessage (outmsg, NetDeliveryMethod.ReliableSequenced);
            }
            // Last-sent values are updated even when the game is not ready and nothing was sent.
            m_hitCollision = false;
            m_lastSentPosition = m_position;
            m_lastSentSpeed = m_currentSpeed;
            m_lastSentDirection.x = m_directionX;
            m_lastSentDirection.y = m_directionZ;
        }
    }

    public void HitCollision() {
        m_hitCollision = true;
    }

    public override void Respawn() {
        base.Respawn();
        if (CGame.Ready) {
            CGame.Instance.ResetSelection ();
        }
        RefreshHelpArrow ();
        m_tutorialManager.DidMove (m_Controller);
        m_tutorialManager.CharacterDied (m_Controller);

    }

    internal void AddTeleportationPointID(int newTeleportationPointID) {
        m_knownTeleportPoints.Add (newTeleportationPointID);
    }

    internal bool KnownTeleportationPoint(int teleportationPointID) {
        return m_knownTeleportPoints.Contains (teleportationPointID);
    }

    /// <summary>
    /// Returns true when direction or speed changed; any positive stick input first cancels
    /// attacking, pickup, talking, the current and queued skills and pending actions.
    /// </summary>
    internal bool ProcessJoyPad(float diffX, float diffZ, float percentStrength) {
        if (percentStrength > 0f) {
            // Dead or frozen characters are held at speed 0 and ignore the input.
            if (m_behaviourState == CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_DEAD || getFrozen()) {
                SetMovementSpeed(0);
                return false;
            }
            if (m_behaviourState == CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_COMBAT) {
                StopAttacking();
                SetAttackTarget(null);
            }
            m_objectToPickUp = null;
            m_pickupStart = 0;
            if (m_behaviourState == CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_TALKING) {
                StopTalking();
            }
            if (m_currentSkillTarget != null) {
                if (CGame.Ready) {
                    m_Controller.m_networkManager.sendCancelSkill (m_currentSkill);
                }
                SkillInterrupted (m_currentSkill);
            }
            if (m_nextSkillTarget != null) {
                if (CGame.Ready) {
                    m_Controller.m_networkManager.sendCancelSkill (m_nextSkill);
                }
                SetNextSkill (-1);
                SetNextSkillTarget (null);
            }
            ClearPendingAction ();
            m_behaviourState = CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_NORMAL;

            // While an animation plays, the cancellations above still apply but direction and
            // speed are left alone.
            if (m_isAnimating) {
                return false;
            }
            m_animatingInterruptible = false;
            bool wasDirectionChanged = SetDirection(diffX, diffZ);
            if (wasDirectionChanged) {
                CGame.Instance.m_timeBetweenPositionUpdates = 0.2f;
            }
            // Atan2(x, z) gives the heading from the +Z axis toward +X; for example diffX 1, diffZ
            // 0 gives 90 degrees.
            m_modelController.setAngle((float)(Math.Atan2((double)diffX, (double)diffZ) * 180 / Math.PI));
            bool movementChanged = SetMovementSpeed(percentStrength);
            if (wasDirectionChanged || movementChanged)  {
                return true;
            }
            // The tutorial move notice here is reached only when neither direction nor speed
            // changed.
            m_tutorialManager.DidMove(m_Controller);
        } else if (m_behaviourState != CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_ATTACKING) {
            if (SetMovementSpeed(percentStrength)) {
                return true;
            }
        }
        return false;
    }

    public override void Move (CGame theGame, float timeSinceLastMove) {
        base.Move(theGame, timeSinceLastMove);
        if (m_currentSpeed > 0) {
            m_tutorialManager.DidMove(m_Controller);
        }
    }

	public override CHARACTER_TYPE GetCharacterType() {
		return CHARACTER_TYPE.CHARACTER_TYPE_THE_PLAYER;
	}

    /// <summary>
    /// Starting or stopping, or a change of more than 0.2 from the last sent speed (for example 0.5
    /// sent, now 0.8), resets the position-update interval to 0.2 s.
    /// </summary>
    public override bool SetMovementSpeed(float percentageSpeed) {
        float oldSpeed = m_currentSpeed;
        bool result = base.SetMovementSpeed (percentageSpeed);
        double joyPadDifference = Math.Abs (m_lastSentSpeed - m_currentSpeed);
        if (CGame.Ready) {
            if (oldSpeed == 0 && m_currentSpeed != 0 || oldSpeed != 0 && m_currentSpeed == 0) {
                CGame.Instance.m_timeBetweenPositionUpdates = 0.2f;
            }
            if (joyPadDifference > 0.2f) {
                CGame.Instance.m_timeBetweenPositionUpdates = 0.2f;
            }
        }

        return result;
    }

    private int GetPlatinum() {
        return m_platinum;
    }

    /// <summary>
    /// Keeps the inventory's platinum count in step with m_platinum when the inventory exists.
    /// </summary>
    public void SetPlatinum(int newVal) {
        if (CharacterData != null && CharacterData.GetInventory () != null) {
            CharacterData.GetInventory ().setPlatCoins (newVal);
        }
        m_platinum = newVal;
    }

    internal CClickableObjectLoc GetObjectToPickUp() {
        return m_objectToPickUp;
    }

    /// <summary>
    /// Resetting m_pickupStart makes the pickup animation start fresh for the new object.
    /// </summary>
    internal void WalkTowardsObject(CClickableObjectLoc objectToPickUp) {
        m_objectToPickUp = objectToPickUp;
        m_pickupStart = 0;
    }

    /// <summary>
    /// Walks toward the object at speed 100 from 2 units away or more, at 50 between 1 and 2 units,
    /// and within 1 unit plays the pickup animation and picks up after PICKUP_DELAY; at 1.5 units
    /// it slows to 50.
    /// </summary>
    private void UpdateWalkTowardsObject() {
        
        // Casting a skill abandons the pickup.
        if (m_currentSkillTarget != null) {
            m_objectToPickUp = null;
            m_pickupStart = 0;
            return;
        }
        float distanceToStopWalkingToItem = 1f;
        UnityEngine.Vector3 pointToLookAt = m_objectToPickUp.m_location;
        UnityEngine.Vector3 directionToLook = pointToLookAt - m_position;
        float distanceAway = C3DMath.Magnitude2D (directionToLook);
        if (distanceAway >= distanceToStopWalkingToItem + 1f) {
            SetDirection (directionToLook.x, directionToLook.z);
            SetMovementSpeed (100f);
        } else if (distanceAway > distanceToStopWalkingToItem) {
            SetDirection (directionToLook.x, directionToLook.z);
            SetMovementSpeed (PLAYER_DAMAGE_SPACE_FROM_BOTTOM);
        } else {
            if (m_pickupStart == 0) {
                startUninteruptableAnimation (BASIC_ANIMATIONS.BASIC_ANIMATIONS_PICK_UP);
                SetMovementSpeed (0f);
                m_pickupStart = CController.m_UpdateLoopStart;
            }
            // For example, animation started at 10.0 picks up on the first loop after 11.0.
            if (CController.m_UpdateLoopStart - m_pickupStart > PICKUP_DELAY) {
                if (CGame.Ready) {
                    CGame.Instance.PickupObject (m_objectToPickUp);
                }
                m_objectToPickUp = null;
                m_pickupStart = 0;
            }
        }
    }

    /// <summary>
    /// Not hidden from a null mob or from a mob already attacking this player; otherwise hidden if
    /// any status effect has template 29 or 30, or template 9 with the mob's level at or below the
    /// effect amount (amount 20 hides from a level 18 mob).
    /// </summary>
    internal bool IsHiddenFrom(CNonPlayerCharacter mob) {
        bool result = false;
        if (mob == null) {
            return false;
        }

        if (mob.GetAttackTarget() == this) {
            return false;
        }

        for (int i = 0; i < m_currentStatusEffects.Count; i++) {
            CCharacterStatusEffect effect = m_currentStatusEffects[i];
            CStatusEffectLevel level = effect.GetEffectLevel();
            if (level != null) {
                if (level.m_templateID == 9 && mob.CharacterData.m_level <= level.m_amount) {
                    return true;
                } else if (level.m_templateID == 29 || level.m_templateID == 30) {
                    return true;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// True with any attack target, or when the current skill target is an enemy.
    /// </summary>
    public bool IsInCombat() {

        if (m_attackTarget != null) {
            return true;
        }

        if (m_currentSkillTarget != null) {
            if (IsEnemyOf(m_currentSkillTarget)) {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// A null target means the player itself; if the immediate use fails, SetUpUseItem is given the
    /// item's inventory ID instead.
    /// </summary>
    internal void UseItem(CCharacter target, CItem theItem) {
        if (theItem == null) {
            return;
        }

        if (target == null) {
            target = this;
        }
        bool successful = AttemptToUseItem(target, theItem);
        if (!successful) {
            SetUpUseItem(target, theItem.m_ServerInventoryID);
        }
    }

    /// <summary>
    /// Only the game's own player can request use; returns true only after the server request is
    /// sent.
    /// </summary>
    private bool AttemptToUseItem(CCharacter target, CItem theItem) {
        bool result = false;
        if (theItem == null) {
            return result;
        }

        if (theItem != null && CGame.Ready && this == CGame.ThePlayer) {
            int type = -1;
            int id = -1;
            CCharacter realTarget = target;
            CSkillTemplate skillTemplate = CGame.Instance.GetSkillTemplateManager ().GetSkillTemplateForID(theItem.m_itemTemplate.m_skillLinkID);
            if (realTarget != null && skillTemplate != null) {
                type = (int)realTarget.GetCharacterType ();
                id = (int)realTarget.CharacterData.m_ServerCharacter_id;

                UnityEngine.Vector3 targetLocation = realTarget.GetPos ();
                UnityEngine.Vector3 directionVector = targetLocation - m_position;
                directionVector.y = 0;
                float radiusRange = skillTemplate.GetRange ();
                // Edge-to-edge 2D distance: centres 6 apart with radii 0.5 each gives 5, which
                // fits a range of 5.
                float distance = C3DMath.Magnitude2D (directionVector) - m_radius - realTarget.GetRadius ();

                CSkillTemplate.SKILL_TARGET castTarget = skillTemplate.GetCastTarget ();

                // Self-cast skills, and friendly or group skills aimed at an invalid target, are
                // redirected to the player at distance 0 so they always pass the range check.
                if (!skillTemplate.GetIsValidTarget(this, realTarget) && (castTarget == CSkillTemplate.SKILL_TARGET.SKILL_TARGET_FRIENDLY || castTarget == CSkillTemplate.SKILL_TARGET.SKILL_TARGET_GROUP) || castTarget == CSkillTemplate.SKILL_TARGET.SKILL_TARGET_SELF) {
                    distance = 0f;
                    type = (int)CHARACTER_TYPE.CHARACTER_TYPE_THE_PLAYER;
                    id = (int)CharacterData.m_ServerCharacter_id;
                }


                if (distance <= radiusRange) {
                    m_Controller.m_networkManager.requestUseItem (theItem.m_ServerInventoryID, id, type);
                    result = true;
                }
            }
        }
        return result;
    }

    public virtual bool ReadyToAttack() {
        return m_readyToAttack;
    }

    /// <summary>
    /// Reading this clears the flag, so the distance override applies to a single check.
    /// </summary>
    public override bool IgnoreAttackDistance(CCharacter target) {
        bool result = m_ignoreAttackDistance;
        m_ignoreAttackDistance = false;
        return result;
    }

    /// <summary>
    /// Damage for a skill is still expected if it is the current or queued skill or a pending
    /// record exists for it.
    /// </summary>
    public override bool SkillDamageHasYetToReport(int targetID, bool targetIsMob, ATTACK_TYPE attackType, int attackID) {
        bool result = (m_currentSkill == attackID || m_nextSkill == attackID || m_pendingActions.ActionRecordExistsForReport(targetID, targetIsMob, attackType, attackID));
        return result;
    }

    /// <summary>
    /// Direction is sampled before the base call so a turn caused by casting shortens the
    /// position-update interval.
    /// </summary>
    public override void StartCasting() {

        float xTemp = m_directionX;
        float yTemp = m_directionZ;

        base.StartCasting ();
        if (CGame.Ready) {
            if (xTemp != m_directionX || yTemp != m_directionZ) {
                CGame.Instance.m_timeBetweenPositionUpdates = 0.2f;
            }
        }

    }
    /// <summary>
    /// Records the cast against its target before the base class carries it out;
    /// EffectCompletionNotification removes the record.
    /// </summary>
    public override void CarryOutSkill () {
        if (m_currentSkillTarget != null && m_Controller != null && m_currentSkill >= 0) {
            m_pendingActions.AddRecord ((int)m_currentSkillTarget.CharacterData.m_ServerCharacter_id, m_currentSkillTarget.GetCharacterType() == CHARACTER_TYPE.CHARACTER_TYPE_MOB, ATTACK_TYPE.ATTACK_TYPE_SKILL, m_currentSkill, m_Controller.timeSinceAppStarted());
            // With skill recording on, a SkillUsed event is added whose only parameter is the
            // skill ID.
            if (m_recordSkillEvents) {
                List<float> parameters = new List<float> ();
                parameters.Add ((float)m_currentSkill); 
                CharacterEvent newEvent = new CharacterEvent (CharacterEvent.EventType.SkillUsed, parameters);
                RecentEvents.Add (newEvent);
            }
        }
        base.CarryOutSkill ();
    }

    public override void EffectCompletionNotification (ATTACK_TYPE attackType, int attackID, int targetID, bool targetIsMob) {
         m_pendingActions.RemoveRecordFor (targetID, targetIsMob, attackType, attackID);
            base.EffectCompletionNotification (attackType, attackID, targetID, targetIsMob);
	}

    /// <summary>
    /// Self always counts as party; other players match by server ID against CGame's party list,
    /// and all other types are never in party.
    /// </summary>
    internal override bool IsInPartyWith(CCharacter otherCharacter) {
        if (otherCharacter == this) {
            return true;
        } 
		
        if (otherCharacter.GetCharacterType () == CHARACTER_TYPE.CHARACTER_TYPE_OTHER_PLAYER) {
            if (CGame.Ready == true && CGame.Instance.GetPartyMembers ().Count > 0) {
                List<CSocialPlayerCharacter> partyMembers = CGame.Instance.GetPartyMembers ();
                for (int i = 0; i < partyMembers.Count; i++) {
                    if (partyMembers [i].m_serverID == otherCharacter.CharacterData.m_ServerCharacter_id) {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Only other players can be on the hate list; they are looked up by server character ID.
    /// </summary>
    public override bool IsOnHateList (CCharacter otherCharacter) {
        if (otherCharacter.GetCharacterType() == CHARACTER_TYPE.CHARACTER_TYPE_OTHER_PLAYER) {
           int otherID = (int)otherCharacter.CharacterData.m_ServerCharacter_id;
           return IsOnHateList(otherID);
        }
        return false;
    }

    internal void AddToHateList(int newID) {
        m_hateList.Add (newID);
    }

    internal bool IsOnHateList(int characterID) {
        for (int i = 0; i < m_hateList.Count; i++) {
            if (characterID == m_hateList[i]) {
                return true;
            }
        }
        return false;
    }

    internal void ClearHateList() {
        m_hateList.Clear ();
    }

    /// <summary>
    /// The duel only starts when the game is ready; otherwise the call does nothing.
    /// </summary>
    internal void SetUpDuel(uint targetID, double serverStartTime, double serverEndTime) {
        if ( CGame.Ready ) {
            m_currentDuelTarget = new CDuelTarget( targetID, serverStartTime, serverEndTime, CGame.Instance );
        }
    }

    /// <summary>
    /// DuelEnded lets the duel target finish; Update nulls it once ReadyToBeDestroyed is true.
    /// </summary>
    internal void EndDuel( int endCondition, uint characterID ) {
        if ( m_currentDuelTarget != null ) {
            m_currentDuelTarget.DuelEnded( endCondition, characterID, m_Controller, m_Controller.SystemcurrentTimeSeconds() );
        }
    }

    internal bool HasPendingRequest() {
        return ( m_pendingRequest != null );
    }

    /// <summary>
    /// The request is cleared only when both target ID and type match.
    /// </summary>
    internal void EndPendingRequest( int requestType, int requestTargetID ) {
        if ( m_pendingRequest != null ) {
            if ( m_pendingRequest.IsRequestFor( requestTargetID, (CPendingRequest.REQUEST_TYPE) requestType ) ) {
                m_pendingRequest = null;
            }
        }
    }

    /// <summary>
    /// Replaces any existing request; it expires timeAlive seconds from now, for example 30 seconds
    /// after time 100 means expiry at 130.
    /// </summary>
    internal void CreateRequest( int requestType, int requestTargetID, double timeAlive ) {
        m_pendingRequest = null;
        m_pendingRequest = new CPendingRequest( requestTargetID, (CPendingRequest.REQUEST_TYPE) requestType, m_Controller.SystemcurrentTimeSeconds() + timeAlive );
    }

    internal int GetBaseVitality() {
        return m_baseVitality;
    }

    internal int GetBaseFocus() {
        return m_baseFocus;
    }

    internal int GetBaseStrength() {
        return m_baseStrength;
    }

    internal int GetBaseDexterity() {
        return m_baseDexterity;
    }

    internal void SetBaseVitality(int newVal) {
        m_baseVitality = newVal;
    }

    internal void SetBaseFocus(int newVal) {
        m_baseFocus = newVal;
    }

    internal void SetBaseStrength(int newVal) {
        m_baseStrength = newVal;
    }

    internal void SetBaseDexterity(int newVal) {
        m_baseDexterity = newVal;
    }

    public override void SetCharacterTarget(CCharacter newTarget) {
        CCharacter oldTarget = m_characterTarget;
        base.SetCharacterTarget (newTarget);
        if (m_characterTarget != oldTarget) {
            m_tutorialManager.CharacterSelectionChange (m_Controller);
        }
    }

    /// <summary>
    /// Changing the attack target resets both melee-ready flags so the new target needs its own
    /// first hit.
    /// </summary>
    public override void SetAttackTarget(CCharacter newTarget) {
        CCharacter oldTarget = m_attackTarget;
        base.SetAttackTarget (newTarget);
        if (m_attackTarget != oldTarget) {
            m_tutorialManager.CharacterSelectionChange (m_Controller);
        }
        m_readyToAttack = false;
        m_ignoreAttackDistance = false;
    }

    internal override void ReportDamage(int targetID, bool targetIsMob, ATTACK_TYPE attackType, int attackID, int damage, double reportedTime, int targetHealth, CCharacter target, int reaction, int damageID) {
        base.ReportDamage (targetID, targetIsMob, attackType, attackID, damage, reportedTime, targetHealth, target, reaction, damageID);
        // The first melee damage report on the current attack target sets both flags, allowing the
        // next attack without the distance check.
        if (!m_readyToAttack) {
            if (attackType == ATTACK_TYPE.ATTACK_TYPE_ATTACK) {
                if (m_attackTarget != null) {
                    if (m_attackTarget == target) {
                        m_readyToAttack = true;
                        m_ignoreAttackDistance = true;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Only skills with an effect config get an instant effect; the player turns to face the target
    /// unless dead or targeting itself.
    /// </summary>
    public override void DealWithInstantPlayDamage(CDamageReport theDamage, CCharacter target) {
        if (theDamage.GetAttackType () == ATTACK_TYPE.ATTACK_TYPE_SKILL && CGame.Ready) {
            CSkillTemplate sk = CGame.Instance.m_skillTemplateManager.GetSkillTemplateForID (theDamage.GetAttackID ());

            if (sk != null && sk.m_skillEffectConfigID != -1) {
                if (target != null) {
                    if (target.GetModelController () != null) {
                        if (GetModelController () != null) {
                            if (GetBehaviourState () != CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_DEAD) {
                                if (target != null) {
                                    if (target != this) {
                                        UnityEngine.Vector3 targetPos = target.GetPos ();
                                        UnityEngine.Vector3 vecToTarget = targetPos - m_position;
                                        SetDirection (vecToTarget.x, vecToTarget.z);
                                    }
                                }
                            }
                            // The effect is registered under m_currentSkill and the skill's
                            // colour; its sound is queued only when the config has a sound action
                            // ID.
                            CSkillEffect skillEffect = CGame.Instance.m_SkillEffectConfigManager.addEffect (sk.m_skillEffectConfigID, this, target, ATTACK_TYPE.ATTACK_TYPE_SKILL, m_currentSkill, sk.m_SkillColour);
                            if (skillEffect != null) {
                                if (m_modelBase != null) {
                                    if (skillEffect.m_skillEffectConfig.m_soundActionID >= 0) {
                                        SoundInfo sound = m_Controller.GetSoundInfo (m_modelBase.getSoundObject (), skillEffect.m_skillEffectConfig.m_soundActionID, CharacterData.m_mobRace, GetGender (), m_animationSubType);
                                        EventManager.Instance.QueueEvent (m_Controller.GetCHEvent (CelticHeroesEvent.PlaySound, sound));
                                    }
                                }
                            }
                        }

                    }
                }
            }
        }
    }

    internal override void updateStatusEffects() {
        if (m_currentStatusEffects != null) {


            // Only runs when the count changed: the effect types of added effects (list grew) or
            // removed ones (list shrank) are collected by template ID, and types 9 or 19 refresh
            // the mob labels.
            if (m_previousStatusEffects != null && m_currentStatusEffects.Count != m_previousStatusEffects.Count) {
                List<int> changedEffects = new List<int> ();
                if (m_currentStatusEffects.Count > m_previousStatusEffects.Count) {
                    for (int i = 0; i < m_currentStatusEffects.Count; i++) {
                        bool wasFound = false;
                        for (int j = 0; j < m_previousStatusEffects.Count; j++) {
                            if (m_currentStatusEffects[i].m_statusEffectTemplate.m_ID == m_previousStatusEffects[j].m_statusEffectTemplate.m_ID) {
                                wasFound = true;
                                break;
                            }
                        }
                        if (!wasFound) {
                            changedEffects.Add (m_currentStatusEffects[i].m_statusEffectTemplate.m_effectType);
                        }
                    }
                } else {
                    for (int i = 0; i < m_previousStatusEffects.Count; i++) {
                        bool wasFound = false;
                        for (int j = 0; j < m_currentStatusEffects.Count; j++) {
                            if (m_previousStatusEffects[i].m_statusEffectTemplate.m_ID == m_currentStatusEffects[j].m_statusEffectTemplate.m_ID) {
                                wasFound = true;
                                break;
                            }
                        }
                        if (!wasFound) {
                            changedEffects.Add (m_previousStatusEffects[i].m_statusEffectTemplate.m_effectType);
                        }
                    }
                }

                for (int i = 0; i < changedEffects.Count; i++) {

               
                    if (changedEffects[i] == 9 || changedEffects[i] == 19) {
                        CGame.Instance.updateMobLabels ();
                    }
                }
            }

            // A copy of the list is kept so later changes to the current list do not alter the
            // snapshot.
            m_previousStatusEffects = new List<CCharacterStatusEffect> (m_currentStatusEffects);

            base.updateStatusEffects ();
        }
    }

    /// <summary>
    /// Camera deltas sum into the first CameraMovement event, so (2, 1) then (3, -1) give one event
    /// of (5, 0).
    /// </summary>
    internal void CameraChanged(float diffX, float diffY) {
        if (m_recordCameraEvents) {
            CharacterEvent moveEvent = CharacterEvent.GetFirstEventOfType (RecentEvents, CharacterEvent.EventType.CameraMovement);
            if (moveEvent != null) {
                moveEvent.Parameters [0] += diffX;
                moveEvent.Parameters [1] += diffY;
            } else {
                List<float> parameters = new List<float> ();
                parameters.Add (diffX);
                parameters.Add (diffY);
                moveEvent = new CharacterEvent (CharacterEvent.EventType.CameraMovement, parameters);
                m_recentEvents.Add (moveEvent);
            }
            m_tutorialManager.CameraChange (m_Controller);
        }
    }

    internal CLASS_TYPE GetClass() {
        return CharacterData.GetClassType ();
    }

    internal void SetHelpDestination(UnityEngine.Vector3 newVal) {
        m_helpDestination = newVal;
    }

    internal void SetHelpArrowOn(bool newVal) {
        m_helpArrowOn = newVal;
    }

    internal bool GetHelpArrowOn() {
        return m_helpArrowOn;
    }

    internal void SetHelpZoneID(int newVal) {
        m_helpZoneID = newVal;
    }

    internal int GetHelpZoneID() {
        return m_helpZoneID;
    }

    internal void SetHelpType(HelpInfo.TargetType newVal) {
        m_helpType = newVal;
    }

    internal HelpInfo.TargetType GetHelpType() {
        return m_helpType;
    }

    internal void SetHelpMobID(int newVal) {
        m_helpMobID = newVal;
    }

    internal int GetHelpMobID() {
        return m_helpMobID;
    }
    /// <summary>
    /// Drops at most one event per call and only checks the oldest; an event actioned at 100 is
    /// removed once NetTime passes 700.
    /// </summary>
    private void UpdateRecentEvents () {
        double nowClient = NetTime.Now;
        if (m_recentEvents.Count > 0) {
            CharacterEvent oldestEvent = m_recentEvents[0];
            if (oldestEvent.ActionedNetTime + MAX_EVENT_LIFE < nowClient) {
                m_recentEvents.RemoveAt (0);
            }
        }
    }

    /// <summary>
    /// Zone IDs may be added more than once; KnownZonePoint only checks presence.
    /// </summary>
    internal void AddZoneID(int newZoneID) {
        m_knownZones.Add (newZoneID);
    }

    internal bool KnownZonePoint(int zoneID) {
        return m_knownZones.Contains (zoneID);
    }
    
}
