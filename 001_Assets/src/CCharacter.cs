/*
 * Drives one on-screen character every frame. It walks the character toward attack, skill, item or
 * conversation targets. It picks and plays movement, idle, attack, casting and death animations on
 * its model. It also holds the server's damage reports until the animation moment at which they
 * should show. Update runs the periodic damage clean-up, death detection, swing damage timing,
 * deferred model refreshes and subtype swaps, status-effect tints and floaty label refreshes,
 * while Move advances the position and chooses the locomotion animation. ReportDamage decides for
 * each report whether to queue it in the damage player's PendingDamage list, play it at once or
 * drop it; UpdateAttacks, EffectCompletionNotification and the Remove… methods later play or drop
 * queued entries, so the target fields they share must stay consistent. LoadModel must run before
 * Update or Move, because both use the model controller and damage player it creates.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Lidgren.Network;
using Assets.Engine.Enums;

internal class CCharacter
{
    /// <summary>
    /// Created in LoadModel. It owns the PendingDamage list, combat splashes and floating damage
    /// text that the damage methods below read and edit, so those methods expect LoadModel to have
    /// run first.
    /// </summary>
    protected CharacterDamagePlayer damagePlayer = null;
    /// <summary>
    /// Created in LoadModel and advanced by checkPlayFootsteps.
    /// </summary>
    private FootStepTracker footStepTracker = null;

    /// <summary>
    /// When set, the next Update rebuilds the full floaty label details and then clears both
    /// refresh flags. SetAttackTarget and UpdateRefreshModel set it.
    /// </summary>
    public bool m_refreshFloatyInfo = false;
    /// <summary>
    /// Lighter request: Update only refreshes the label text, and only when m_refreshFloatyInfo is
    /// not also set.
    /// </summary>
    public bool m_refreshFloatyLabelOnly = false;

    /// <summary>
    /// Fraction of the attack animation's progress after which UpdateAttacks applies the swing's
    /// damage. UpdateSubtype sets it to 0.579 for subtype 11 and to 0.5 otherwise.
    /// </summary>
    private float m_damageAnimationProgress = 0.5f;

    /// <summary>
    /// System time at which UpdateCombat found the target in range with nothing pending. While it
    /// is non-zero, UpdateCombat skips its range check until five seconds after that time.
    /// </summary>
    double m_reachedAttackRangeTime = 0;

    protected int m_movementErrors;
    /// <summary>
    /// Time from timeSinceAppStarted of the last pending damage sweep. Update sweeps again once
    /// more than five seconds have passed.
    /// </summary>
    protected double m_timeOfLastPendingDamageCheck = 0f;

    /// <summary>
    /// Set by RecievedFinalDamageInfo when a queued report says this character's health reached
    /// zero. Update holds back the dead state until this clears or five seconds pass after
    /// m_finalDamageTime.
    /// </summary>
    protected bool m_finalDamagePending = false;
    protected double m_finalDamageTime = 0f;

    /// <summary>
    /// False only between StartAttack and the moment UpdateAttacks applies the swing or launches
    /// its projectile, so each attack animation delivers damage at most once.
    /// </summary>
    protected bool m_damageApplied;

    protected CMD5_ModelController m_modelController; //this stores representation information
    protected CMD5_Model m_modelBase; //This stores the data segment (i.e. the actual graphics)

    /// <summary>
    /// Receives UseSkill, BeginAttacking and StopAttacking calls. Several paths call it without a
    /// null check, so SetCombatManager must run before combat starts.
    /// </summary>
    protected CCombatManager m_theCombatManager;

    /// <summary>
    /// Unit facing vector on the ground plane, kept normalised by SetDirection. The constructor's
    /// (0, 1) faces along positive Z.
    /// </summary>
    protected float m_directionX;
    protected float m_directionZ;
    protected float m_percentageSpeed;
    /// <summary>
    /// Refreshed from CharacterDetails.GetMaxSpeed on every SetMovementSpeed call; 5 is only the
    /// starting value.
    /// </summary>
    protected float m_maxSpeed;
    /// <summary>
    /// World units per second that Move applies. It is forced to zero while m_isAnimating is set.
    /// </summary>
    protected float m_currentSpeed;

    protected CHARACTER_BEHAVIOUR_STATE m_behaviourState;

    /// <summary>
    /// Logical position. Move writes it through SetPos each frame, and the distance checks read it
    /// through GetPos.
    /// </summary>
    protected Vector3 m_position;

    protected CCharacter m_characterTarget;

    /// <summary>
    /// Separate target slots: the attack target for auto attacks, the skill targets for the casting
    /// and queued skills, the pending action target the character walks to before using a skill or
    /// item, and the finishing blow target that keeps an old attack target alive until its last
    /// queued attack damage has played.
    /// </summary>
    protected CCharacter m_attackTarget;
    protected CCharacter m_currentSkillTarget;
    protected CCharacter m_nextSkillTarget;
    protected CCharacter m_pendingActionTarget;
    protected CCharacter m_finishingBlowTarget;

    /// <summary>
    /// Seconds per attack. StartAttack speeds up the attack clip so that it fits inside this time.
    /// </summary>
    protected float m_attackTimer;
    /// <summary>
    /// True while an uninterruptible animation such as an attack, cast or death runs. It freezes
    /// movement in Move and SetMovementSpeed, and ResetAnimation clears it once the controller
    /// reports the animation finished.
    /// </summary>
    protected bool m_isAnimating;
    /// <summary>
    /// True while an interruptible animation such as an emote, idle variation or hit reaction runs.
    /// Move returns before choosing a locomotion animation so that this animation is not replaced.
    /// </summary>
    protected bool m_animatingInterruptible;
    /// <summary>
    /// When set, Move repeats the terrain height adjustment for non-player characters even at zero
    /// speed.
    /// </summary>
    protected bool m_PositionUpdated;
    /// <summary>
    /// Last idle stand variation that Move picked, so that the same variation is not chosen twice
    /// in a row.
    /// </summary>
    protected int m_lastStandVariationPlayed = 0;

    /// <summary>
    /// System time at which the character last entered the combat behaviour state, stamped by
    /// SetBehaviourState.
    /// </summary>
    internal float m_inAttackCounter = 0;
    /// <summary>
    /// Set by Move when the current subtype has the into, out-of and combat run animations. Only
    /// then does Move swap locomotion animations according to combatState.
    /// </summary>
    private bool useIntos = false;
    /// <summary>
    /// Into / combat / out-of transition state that Move advances on each frame in which the
    /// character can move.
    /// </summary>
    private combatStates combatState = combatStates.normal;
    private enum combatStates { normal, into, combat, outof };

    /// <summary>
    /// Skill ids, where -1 means none. m_pendingAction holds a skill id, or an item's server
    /// inventory id when m_pendingActionSkill is false.
    /// </summary>
    protected int m_currentSkill;
    protected int m_nextSkill;
    protected int m_pendingAction;
    protected bool m_pendingActionSkill;
    protected bool m_attacking;
    protected float m_offlineTimer;
    protected float m_radius;
    protected float m_animationSpeed;
    /// <summary>
    /// Set by StartAttack. UpdateCombat only checks ranges and pending actions while this is false.
    /// </summary>
    protected bool m_actionInProgress;
    protected bool m_actionInProgressLastFrame;

    /// <summary>
    /// Current animation subtype used for every animation lookup. Changes go through
    /// m_animationSubTypePending and UpdateSubtype, so they only take effect once the model is
    /// fully loaded.
    /// </summary>
    protected int m_animationSubType = 0;
    protected int m_animationSubTypePending;
    /// <summary>
    /// Starting as true makes the first UpdateSubtype after loading apply the subtype and label
    /// offset, even when the value is still 0.
    /// </summary>
    private bool m_animationSubTypeChangePending = true;
    /// <summary>
    /// Tells Move to restart the current animation and to recheck useIntos after a subtype change.
    /// </summary>
    private bool m_animationSubTypeHasChanged = true;
    /// <summary>
    /// Set by RefreshModel. The rebuild waits in UpdateRefreshModel until no uninterruptible
    /// animation is running.
    /// </summary>
    private bool m_modelRefreshPending = false;
    private CBGLoadingTask.Priority m_modelRefreshPriority = CBGLoadingTask.Priority.Mid;
    /// <summary>
    /// Alternative subtype that StartAttack uses for about half of all attacks; -1 disables it.
    /// </summary>
    protected int m_animationSecondaryAttackType = -1;
    protected bool m_deathSoundPlayed = false;

    protected int m_offhandSubType = 0;

    /// <summary>
    /// Absolute system time until which a skill or level-up effect is expected to block further
    /// actions.
    /// </summary>
    protected double m_timeTillActionWillComplete = 0;

    protected bool m_inCombat = false;

    private CCharacterData m_characterData;

    internal CController m_Controller;
    public bool m_killedByPlayer = false;

    public bool m_CheatMode = false;

    public bool bShowHelmet = true;

    public bool m_visible;

    /// <summary>
    /// Span of death-animation progress over which UpdateYOffset lowers the body to the ground. It
    /// is set through SetDeathDropDuration.
    /// </summary>
    public float m_deathDropDuration = 1f;
    /// <summary>
    /// Idle seconds (IdleStandCounter divided by 100) before Move plays an idle variation. After
    /// each variation it is re-rolled with UnityEngine.Random.Range(10, 20), which gives 10 to 19.
    /// </summary>
    protected float m_idleStandCondition = 20f;
    protected BASIC_ANIMATIONS m_combatRunAnim = BASIC_ANIMATIONS.BASIC_ANIMATIONS_ATTACK_RUN;
    protected BASIC_ANIMATIONS m_intoRunAnim = BASIC_ANIMATIONS.BASIC_ANIMATIONS_INTO_MOVE;
    protected BASIC_ANIMATIONS m_outofRunAnim = BASIC_ANIMATIONS.BASIC_ANIMATIONS_OUTOF_MOVE;
    /// <summary>
    /// True until the first attack after the combat state returns to normal. It is passed to
    /// setAttackAnimation and lets the into state end early in Move once it is false.
    /// </summary>
    internal bool m_firstAttack = true;

    /// <summary>
    /// Leaves the model controller, model base, damage player, footstep tracker and combat manager
    /// null. LoadModel and SetCombatManager fill them in, and Update, Move and most combat methods
    /// use them without checking.
    /// </summary>
    internal CCharacter(CController controller)
    {
        m_Controller = controller;

        m_animationSubType = 0;
        m_animationSubTypeChangePending = true;
        m_animationSubTypeHasChanged = true;
        m_killedByPlayer = false;
        m_CheatMode = false;
        bShowHelmet = true;
        m_PositionUpdated = false;
        m_visible = false;
        m_deathSoundPlayed = false;

        m_percentageSpeed = 0;
        m_position = new Vector3(0, 0, 0);
        m_maxSpeed = 5;
        m_currentSpeed = 0;
        m_damageAnimationProgress = 0.5f;
        // Starting attack time of 0.1 seconds, which is also copied into m_offlineTimer below.
        m_attackTimer = .1f;

        m_directionX = 0;
        m_directionZ = 1;
        m_currentSkill = -1;
        m_nextSkill = -1;
        m_pendingAction = -1;
        m_pendingActionSkill = true;
        m_animationSpeed = 1f;
        m_attacking = false;
        m_characterData = new CCharacterData();
        m_behaviourState = CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_NORMAL;
        m_isAnimating = false;
        m_animatingInterruptible = false;
        m_radius = 1f;
        m_movementErrors = 0;
        m_offlineTimer = m_attackTimer;
        m_actionInProgress = false;
        m_actionInProgressLastFrame = false;
        // Starts true so that UpdateAttacks applies nothing until StartAttack clears it.
        m_damageApplied = true;
        m_timeOfLastPendingDamageCheck = 0;
        m_animationSecondaryAttackType = -1;

        m_offhandSubType = 0;

        m_reachedAttackRangeTime = 0;

        m_timeTillActionWillComplete = 0;

        m_finalDamageTime = 0;
        m_finalDamagePending = false;

        m_inCombat = false;
    }


    /// <summary>
    /// Base characters report a time of 0; derived characters may override this.
    /// </summary>
    internal virtual double ServerTime
    {
        get { return 0; }
    }

    /// <summary>
    /// Set by ReportDamage for skills used by non-player characters: success, or failed when the
    /// reported attack id is negative.
    /// </summary>
    public CHARACTER_SKILLS_STATUS CurrentSkillStatus { get; set; }

    /// <summary>
    /// Root transform of the current model. It throws if the model controller or its current model
    /// is not yet set, so it is only usable after LoadModel.
    /// </summary>
    internal Transform transform
    {
        get
        {
            return m_modelController.m_currentModel.m_rootObjectTransform;
        }
    }

    /// <summary>
    /// Walks toward the attack target, or toward the pending action target when a skill or item use
    /// is pending, and fires the pending action once within range. The range is the character's
    /// attack range or the pending skill template's range. Nothing happens while an attack action
    /// is in progress.
    /// </summary>
    protected void UpdateCombat(CGame theGame)
    {
        if (m_actionInProgress == false)
        {
            // After range is reached with no pending action, the range check rests for five
            // seconds. With m_reachedAttackRangeTime at 100 s, calls up to 105 s return here, and
            // the first call after that clears the stamp.
            if (m_reachedAttackRangeTime > 0)
            {
                double timeNow = m_Controller.SystemcurrentTimeSeconds();
                if (m_reachedAttackRangeTime + 5 > timeNow)
                {
                    return;
                }
                else
                {
                    m_reachedAttackRangeTime = 0;
                }
            }

            float range = m_characterData.CharacterDetails.GetAttackRange();
            CCharacter target = m_attackTarget;

            //do skill here
            if (m_pendingAction >= 0)
            {
                // A pending action with no target, or whose skill or item template cannot be
                // found, is dropped rather than retried.
                if (m_pendingActionTarget == null)
                {
                    ClearPendingAction();
                    m_actionInProgressLastFrame = m_actionInProgress;
                    return;
                }
                CSkillTemplate theTemplate = null;
                // Skill ids are looked up in this character's learned skills. Item ids are looked
                // up in the inventory, and the item's template links to a skill through
                // m_skillLinkID, where a negative value means no linked skill.
                if (m_pendingActionSkill == true)
                {
                    CSkill checkSkill = getSkillForID(m_pendingAction);
                    if (checkSkill != null)
                    {
                        theTemplate = checkSkill.GetTemplate();
                    }
                }
                else
                {
                    CItem checkItem = m_characterData.GetInventory().getItemFromServerID(m_pendingAction);
                    if (checkItem != null && CGame.Ready == true)
                    {
                        if (checkItem.m_itemTemplate.m_skillLinkID >= 0)
                        {
                            theTemplate = CGame.Instance.GetSkillTemplateManager().GetSkillTemplateForID(checkItem.m_itemTemplate.m_skillLinkID);
                        }
                    }
                }
                if (theTemplate == null)
                {
                    ClearPendingAction();
                    m_actionInProgressLastFrame = m_actionInProgress;
                    return;
                }
                // A pending action overrides both the range and the target for this frame.
                range = theTemplate.GetRange();
                target = m_pendingActionTarget;
            }

            if (target != null)
            {

                // Auto attacking a dead target stops. A pending action still goes ahead toward its
                // target even when that target is dead.
                if (target.GetBehaviourState() == CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_DEAD && m_pendingAction < 0)
                {
                    StopAttacking();
                    return;
                }

                Vector3 targetPos = target.GetPos();
                Vector3 difference = targetPos - m_position;
                difference.y = 0f;
                // Ground distance between the two radii edges. Example: a target 5 units away with
                // both radii 1 gives 3. With a range of 2 that is within range + 1 but beyond
                // range, so the character moves at 50 %.
                float distance = difference.magnitude - m_radius - target.GetRadius();

                // More than one unit beyond range: move at full speed toward the target.
                if (distance > range + 1.0f)
                {
                    SetDirection(difference.x, difference.z);
                    SetMovementSpeed(100);
                }
                else
                    if (distance > range)		// few inches too far away, move slowly, but still do attack anim...
                {
                    SetDirection(difference.x, difference.z);
                    SetMovementSpeed(50);
                }
                else
                    if (m_pendingAction >= 0)
                {
                    // In range: a skill goes to the combat manager. An item use is sent to the
                    // server only when this character is the local player, and the pending action
                    // is cleared either way.
                    if (m_pendingActionSkill == true)
                    {
                        m_theCombatManager.UseSkill(this, m_pendingActionTarget, m_pendingAction);
                        ClearPendingAction();
                    }
                    else
                    {
                        CItem checkItem = m_characterData.GetInventory().getItemFromServerID(m_pendingAction);
                        if (checkItem != null && CGame.Ready == true)
                        {
                            if (this == CGame.Instance.GetPlayer())    // only do this for self
                            {
                                int targetType = -1;
                                int targetID = -1;
                                target = GetPendingActionTarget();
                                if (target != null)
                                {
                                    targetType = (int)target.GetCharacterType();
                                    targetID = (int)target.CharacterData.m_ServerCharacter_id;
                                }
                                m_Controller.m_networkManager.requestUseItem(checkItem.m_ServerInventoryID, targetID, targetType);
                            }
                        }
                        ClearPendingAction();
                    }
                }
                else
                {
                    // In range with no pending action: stamp the time so that the range check
                    // above rests for five seconds.
                    m_reachedAttackRangeTime = m_Controller.SystemcurrentTimeSeconds();
                }
            }
        }
        m_actionInProgressLastFrame = m_actionInProgress;
    }

    /// <summary>
    /// Keeps the conversation partner in reach. A partner that is dead or is not a mob ends the
    /// talk. Beyond 2 units the character moves at full speed, between 1 and 2 units at 20 %, and
    /// within 1 unit it stops and faces the partner unless an animation is playing. Distance here
    /// is measured in 3D from centre to centre, without radii.
    /// </summary>
    protected void UpdateTalk(CGame theGame)
    {
        if (m_characterTarget != null)
        {
            if (m_characterTarget.CharacterData.CharacterDetails.GetHealth() <= 0 || m_characterTarget.GetCharacterType() != CHARACTER_TYPE.CHARACTER_TYPE_MOB)
            {
                StopTalking();
                return;
            }

            float range = 1f;
            Vector3 targetPos = m_characterTarget.GetPos();
            Vector3 difference = targetPos - m_position;
            float distance = (float)Math.Sqrt(difference.x * difference.x +
                difference.y * difference.y +
                difference.z * difference.z);

            if (distance >= range + 1.0f)
            {
                SetDirection(difference.x, difference.z);
                SetMovementSpeed(100);
            }
            else
                if (distance > range)		// few inches too far away, move slowly
            {
                SetDirection(difference.x, difference.z);
                SetMovementSpeed(20);
            }
            else
            {
                if (!m_isAnimating)
                {
                    SetDirection(difference.x, difference.z);
                }
                SetMovementSpeed(0);
            }
        }
    }

    /// <summary>
    /// Clears both animation flags once the model controller reports the current animation
    /// finished. Without a controller only m_isAnimating is cleared.
    /// </summary>
    protected void ResetAnimation()
    {
        if (m_modelController != null)
        {
            if (m_isAnimating || m_animatingInterruptible)
            {
                if (m_modelController.AnimationFinished())
                {
                    m_isAnimating = false;
                    m_animatingInterruptible = false;
                }
            }
        }
        else
        {
            m_isAnimating = false;
        }
    }


    internal CCharacterData CharacterData
    {
        get { return m_characterData; }
        set { m_characterData = value; }
    }

    /// <summary>
    /// The emote starts only when no uninterruptible animation runs, the model exists, the
    /// character is not playing dead and the subtype has the animation. Weapons are hidden only
    /// when m_animatingInterruptible shows that an interruptible animation is running.
    /// </summary>
    internal void PlayEmote(int AnimationNumber)
    {
        startInteruptableAnimation(AnimationNumber);

        if (m_modelController != null &&
            m_animatingInterruptible == true)
        {
            m_modelController.HideOffhandForDurationOfCurrentAnimation(true);
            m_modelController.HideMainhandForDurationOfCurrentAnimation(true);
        }
    }

    /// <summary>
    /// Acts only when the value changes. Showing lets the model decide its culling again and
    /// unhides it; hiding forces the model to keep animating and hides it. Without both model parts
    /// only m_visible changes.
    /// </summary>
    internal bool Visible
    {
        set
        {
            if (value != m_visible)
            {
                m_visible = value;
                if (m_modelBase != null && m_modelController != null)
                {
                    if (m_visible == true)
                    {
                        GetModelBase().AllowToCheckCullType();
                        GetModelController().SetHidden(false);
                    }
                    else
                    {
                        GetModelBase().SetToAlwaysAnimate();
                        GetModelController().SetHidden(true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// False until LoadModel has created the model base and that model reports it has finished
    /// loading.
    /// </summary>
    internal bool FullyLoaded
    {
        get
        {
            bool returnVal = false;
            if (m_modelBase != null)
            {
                returnVal = m_modelBase.m_isFullyLoaded;
            }
            return returnVal;
        }
    }


    /// <summary>
    /// Destroys and releases the model controller and clears the shown damage. The model base and
    /// damage player are kept.
    /// </summary>
    public void DestroyModel()
    {
        if (m_modelController != null)
        {
            m_modelController.DestroyModel();
            m_modelController = null;
        }
        if (damagePlayer != null)
        {
            damagePlayer.ClearDamage();
        }
    }

    /// <summary>
    /// Returns to the normal state and clears every target and skill slot. The combat manager is
    /// only told to stop when an attack target was set. The model clears its animation, resumes
    /// cull checks and gets back the box collider that JustDied disabled.
    /// </summary>
    public virtual void Respawn()
    {
        m_behaviourState = CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_NORMAL;

        // reset combat references
        if (m_attackTarget != null)
        {
            // Clearing the attack target may turn it into the finishing blow target;
            // SetFinishingBlowTarget(null) further down then clears that as well.
            SetAttackTarget(null);
            if (m_theCombatManager != null)
            {
                m_theCombatManager.StopAttacking(this);
            }
            m_attacking = false;
        }

        SetCharacterTarget(null);

        SetCurrentSkill(-1);
        SetCurrentSkillTarget(null);
        SetNextSkill(-1);
        SetNextSkillTarget(null);
        ClearPendingAction();

        SetFinishingBlowTarget(null);

        // reset model
        CMD5_Model theModel = GetModelBase();
        if (theModel != null)
        {
            theModel.ClearCurrentAnim();
            theModel.AllowToCheckCullType();
            theModel.enableBoxCollider(true);
        }
        m_isAnimating = false;
        m_animatingInterruptible = false;

    }

    /// <summary>
    /// Reads the flag that updateStatusEffects pushes to the model controller on each Update. Like
    /// getFrozen, it reports false when there is no controller.
    /// </summary>
    public bool getPlayingDead()
    {
        if (m_modelController != null)
        {
            return m_modelController.m_playingDead;
        }
        return false;
    }
    public bool getFrozen()
    {
        if (m_modelController != null)
        {
            return m_modelController.m_frozen;
        }
        return false;
    }

    internal CMD5_Model GetModelBase()
    {
        return m_modelBase;
    }

    public CMD5_ModelController GetModelController()
    {
        return m_modelController;
    }

    /// <summary>
    /// Only marks the model for a rebuild, which UpdateRefreshModel performs once no
    /// uninterruptible animation runs. With force, m_isAnimating is cleared so that the rebuild
    /// happens immediately.
    /// </summary>
    public void RefreshModel(CBGLoadingTask.Priority priority, bool force = false)
    {
        m_modelRefreshPending = true;
        m_modelRefreshPriority = priority;
        if (force == true)
        {
            m_isAnimating = false;
            UpdateRefreshModel();
        }
    }

    /// <summary>
    /// Rebuilds the model from the character data at the stored priority. It reloads particle
    /// attachments, relabels the model with the name and server id, re-derives the weapon subtype
    /// and requests a full floaty refresh. The model is set to always animate during the rebuild
    /// and goes back to cull checks afterwards.
    /// </summary>
    public void UpdateRefreshModel()
    {
        if (m_modelRefreshPending == true && m_isAnimating == false)
        {
            m_modelRefreshPending = false;

            if (m_modelBase != null)
            {
                m_modelBase.SetToAlwaysAnimate();
            }

            m_modelBase.RefreshModel(m_characterData, m_modelRefreshPriority);
            m_modelController.loadParticleAttachments();
            m_refreshFloatyInfo = true;

            m_modelBase.setLabel(m_characterData.GetName() + " (" + m_characterData.m_ServerCharacter_id + ")");

            SetDetailsForCurrentWeapon();

            if (m_modelBase != null)
            {
                m_modelBase.AllowToCheckCullType();
            }

            // Visible only acts on a change, so m_visible is flipped first to force the hidden
            // state onto the rebuilt model.
            if (m_visible == false)
            {
                m_visible = true;
                Visible = false;
            }
        }
    }

    /// <summary>
    /// Builds the model base and its controller and parents the model. It applies scale, height and
    /// the standing animation, derives the weapon subtype, and creates the footstep tracker and
    /// damage player. Characters start hidden through the same m_visible flip used in
    /// UpdateRefreshModel.
    /// </summary>
    internal virtual void LoadModel(GameObject parent, CResourceManager resourceManager, CHARACTER_TYPE characterType, CBGLoadingTask.Priority priority)
    {
        m_modelBase = new CMD5_Model(resourceManager, m_Controller, m_characterData, characterType, m_characterData.GetName() + " (" + m_characterData.m_ServerCharacter_id + ")", priority);

        if (parent != null)
        {
            m_modelBase.m_rootObjectTransform.parent = parent.transform;
        }

        m_modelController = new CMD5_ModelController(m_Controller, m_modelBase, m_characterData.GetAppearance().GetScale());	// create visual controller
        m_modelController.Character = this;
        m_modelController.SetEntityType(C3DEntity.ENTITY_TYPE.ENTITY_CHARACTER);

        m_modelBase.setScale(m_characterData.GetAppearance().GetScale());
        m_modelController.setAnimation(BASIC_ANIMATIONS.BASIC_ANIMATIONS_STAND, m_animationSubType);
        m_modelController.SetHeight(m_characterData.m_baseHeight);

        SetDetailsForCurrentWeapon();

        if (m_visible == false)
        {
            m_visible = true;
            Visible = false;
        }

        footStepTracker = new FootStepTracker(m_Controller, m_modelController, m_modelBase, m_characterData);
        damagePlayer = new CharacterDamagePlayer(m_Controller, CharacterData, this, m_modelController);
    }


    public void SetAttackingState(bool in_state)
    {
        m_attacking = in_state;

    }


    /// <summary>
    /// Normalises the given ground vector, stores it and turns the model to match. It returns
    /// whether the facing changed by more than 0.001 on either axis. Example: (3, 4) becomes (0.6,
    /// 0.8), about 36.87 degrees from +Z. A zero vector does not turn the character; it stops it
    /// and returns whether the speed changed.
    /// </summary>
    internal virtual bool SetDirection(float dirX, float dirZ)
    {
        float oldDirX = m_directionX;
        float oldDirZ = m_directionZ;
        float distance = (float)Math.Sqrt(dirX * dirX + dirZ * dirZ);

        if (distance > 0)
        {
            dirX = dirX / distance;
            dirZ = dirZ / distance;
            m_directionX = dirX;
            m_directionZ = dirZ;
            if (m_modelController != null)
            {
                // Atan2(x, z) gives the yaw measured from +Z toward +X, converted here to degrees.
                float newAngleRad = (float)(Math.Atan2(dirX, dirZ) * 180 / Math.PI);
                m_modelController.setAngle(newAngleRad);
            }

            return ((Math.Abs(oldDirX - m_directionX) > 0.001f) || (Math.Abs(oldDirZ - m_directionZ) > 0.001f));
        }
        else
        {
            return SetMovementSpeed(0f);
        }
    }

    /// <summary>
    /// Sets the facing from a yaw in degrees. The vector from CUtilities.GetDirectionFromYAngle is
    /// the one kept, after normalising. It returns false and restores the old facing only when that
    /// vector has zero length.
    /// </summary>
    internal virtual bool SetDirection(float angle)
    {
        float oldDirX = m_directionX;
        float oldDirZ = m_directionZ;

        m_directionX = (float)Math.Sin(0.017453292519943295 * angle);
        m_directionZ = (float)Math.Cos(0.017453292519943295 * angle);

        Vector3 theVec = CUtilities.GetDirectionFromYAngle(angle);
        m_directionX = theVec.x;
        m_directionZ = theVec.z;

        float distance = (float)Math.Sqrt(m_directionX * m_directionX + m_directionZ * m_directionZ);

        if (distance > 0)
        {
            m_directionX = m_directionX / distance;
            m_directionZ = m_directionZ / distance;
            if (m_modelController != null)
            {
                m_modelController.setAngle(angle);
            }
        }
        else
        {
            m_directionX = oldDirX;
            m_directionZ = oldDirZ;
            return false;
        }
        return true;
    }

    internal Vector2 GetDirection()
    {
        return new Vector2(m_directionX, m_directionZ);
    }

    /// <summary>
    /// Turns a percentage of the maximum speed into m_currentSpeed, clamped to 0–100, and returns
    /// whether the speed changed. Example: a max speed of 5 at 50 % gives 2.5 units per second, and
    /// 150 % is clamped to 100 %, giving 5. While an uninterruptible animation runs, the speed is
    /// forced to 0.
    /// </summary>
    public virtual bool SetMovementSpeed(float percentageSpeed)
    {
        float oldSpeed = m_currentSpeed;

        if (percentageSpeed > 100)
        {
            percentageSpeed = 100;
        }
        else if (percentageSpeed < 0)
        {
            percentageSpeed = 0;
        }
        else
        {
            m_percentageSpeed = percentageSpeed;
        }

        if (m_characterData != null && m_characterData.CharacterDetails != null)
        {
            m_maxSpeed = m_characterData.CharacterDetails.GetMaxSpeed();
        }

        m_currentSpeed = m_maxSpeed * percentageSpeed * .01f;

        if (m_isAnimating)
        {
            m_currentSpeed = 0f;
        }

        return !(oldSpeed == m_currentSpeed);
    }


    /// <summary>
    /// Disables the box collider; Respawn enables it again.
    /// </summary>
    protected virtual void JustDied()
    {
        m_modelController.m_currentModel.enableBoxCollider(false);
    }

    /// <summary>
    /// Per-frame logic. A character at zero health that is not yet dead waits for any pending final
    /// damage, for at most five seconds. It then enters the dead state, plays the die sound and a
    /// death animation once, and informs all entities. Living characters run UpdateAttacks.
    /// Afterwards the model is updated, deferred refreshes and subtype swaps run, status effects,
    /// floaty labels and the death-drop Y offset are updated. The damage player and model base must
    /// already exist.
    /// </summary>
    public virtual void Update(CGame theGame, float timeSinceLastMove)
    {
        UpdateDamageText(theGame, timeSinceLastMove);
        double timeNow = m_Controller.timeSinceAppStarted();
        //check for old pending damages
        if (damagePlayer.PendingDamage.Count > 0)
        {
            // if more than 5 seconds since the last check, play the damage we have
            if (timeNow - m_timeOfLastPendingDamageCheck > 5)
            {
                CleanUpPendingDamage();
            }
        }
        if (m_characterData.CharacterDetails.GetHealth() <= 0 && m_behaviourState == CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_DEAD)
        {
            // already playing death anim!!
            m_modelController.UpdateFloatyLabelAngle();
        }
        else if (m_characterData.CharacterDetails.GetHealth() <= 0 && m_behaviourState != CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_DEAD)
        {
            // This lets the killing blow show before death. After RecievedFinalDamageInfo, death
            // waits until TakeDamage or FinalDamageInfoDiscarded clears the flag, or until five
            // seconds pass.
            if (m_finalDamagePending == false || timeNow - m_finalDamageTime > 5)
            {
                m_behaviourState = CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_DEAD;
                JustDied();

                SoundInfo theSoundInfo = m_Controller.GetSoundInfo(m_modelBase.getSoundObject(), HW_SOUND_EFFECT_ID.HW_SEI_DIE, this.m_characterData.m_mobRace, GetGender(), 0);
                EventManager.Instance.QueueEvent(m_Controller.GetCHEvent(CelticHeroesEvent.PlaySound, theSoundInfo));

                // just died, run death anim
                if (m_modelController != null)
                {
                    ResetAnimation();
                    if ((m_modelController.GetAnimation() != BASIC_ANIMATIONS.BASIC_ANIMATIONS_DEATH_1) && (m_modelController.GetAnimation() != BASIC_ANIMATIONS.BASIC_ANIMATIONS_DEATH_2))
                    {
                        if (m_modelController.m_loopAnimation == false && (m_modelController.GetAnimation() == BASIC_ANIMATIONS.BASIC_ANIMATIONS_DEATH_1 || m_modelController.GetAnimation() == BASIC_ANIMATIONS.BASIC_ANIMATIONS_DEATH_2))
                        {
                            m_animationSpeed = 1.0f;
                        }
                        else
                        {
                            if (GetCharacterType() == CHARACTER_TYPE.CHARACTER_TYPE_MOB)
                            {
                                //red wash for the time that the death animation is in play
                                CSkillEffect jiggity = CGame.Instance.m_SkillEffectConfigManager.addEffect(666, this, this, ATTACK_TYPE.ATTACK_TYPE_SKILL, 0, Color.white);
                            }
                            if (m_modelController.m_currentModel != null)
                            {
                                m_modelController.m_currentModel.SetToAlwaysAnimate();
                            }

                            m_animationSpeed = 1.0f;
                            // A coin flip picks DEATH_1 or DEATH_2, and DEATH_1 is used whenever
                            // the subtype has no DEATH_2.
                            if (CommonValues.m_rand.Next(2) == 0 || !m_modelController.getAnimationIsAvailable(BASIC_ANIMATIONS.BASIC_ANIMATIONS_DEATH_2, m_animationSubType))
                            {
                                m_modelController.setAnimation(BASIC_ANIMATIONS.BASIC_ANIMATIONS_DEATH_1, m_animationSubType);
                            }
                            else
                            {
                                m_modelController.setAnimation(BASIC_ANIMATIONS.BASIC_ANIMATIONS_DEATH_2, m_animationSubType);
                            }
                            m_modelController.playAnimation(true, false);
                            // Marks the death animation as uninterruptible so that Move stops
                            // moving the body.
                            m_isAnimating = true;
                        }
                    }
                }

                if (CGame.Ready == true)
                {
                    CGame.Instance.InformAllEntitiesOfEntityDeath(this);
                }
            }
        }
        else
        {
            UpdateAttacks();
        }

        // The model update, deferred refresh and subtype change run for dead and living characters
        // alike. UpdateSubtype runs after UpdateRefreshModel, so it sees a refresh flag cleared in
        // the same frame.
        if (m_modelController != null)
        {
            m_modelController.update();

            UpdateRefreshModel();

            UpdateSubtype();
        }

        updateStatusEffects();
        // A full label refresh also covers the lighter text-only request, so both flags are
        // cleared.
        if (m_refreshFloatyInfo == true)
        {
            m_modelBase.setFloatyLabelDetails(this);
            m_refreshFloatyInfo = false;
            m_refreshFloatyLabelOnly = false;
        }
        else if (m_refreshFloatyLabelOnly == true)
        {
            m_modelBase.RefreshFloatyLabel(this);
            m_refreshFloatyLabelOnly = false;
        }

        UpdateYOffset();
    }

    /// <summary>
    /// Lowers a character with a non-zero CharacterYOffset to the ground during a non-looping death
    /// animation, linearly over m_deathDropDuration of animation progress. Example: offset 2, drop
    /// duration 1 and progress 0.25 give 2 × 0.75 = 1.5. Past the duration, or once the animation
    /// finishes, the offset is 0. In any other animation the full offset applies, and the model
    /// only moves when the value changes.
    /// </summary>
    private void UpdateYOffset()
    {
        float newYOffset = m_characterData.CharacterYOffset;
        if (m_modelController != null && m_characterData.CharacterYOffset != 0)
        {
            if (m_modelController.m_loopAnimation == false)
            {
                if (m_modelController.GetAnimation() == BASIC_ANIMATIONS.BASIC_ANIMATIONS_DEATH_1 ||
                    m_modelController.GetAnimation() == BASIC_ANIMATIONS.BASIC_ANIMATIONS_DEATH_2)
                {
                    float currentProgress = m_modelController.GetCurrentAnimationProgress();
                    if (currentProgress > m_deathDropDuration || m_modelController.AnimationFinished() == true)
                    {
                        newYOffset = 0.0f;
                    }
                    else
                    {
                        // A zero drop duration skips the division, so the full offset is kept.
                        if (newYOffset != 0 && m_deathDropDuration != 0f)
                        {
                            newYOffset = m_characterData.CharacterYOffset * (1f - (currentProgress / m_deathDropDuration));
                        }
                    }
                }
            }
        }
        if (m_characterData.CurrentYOffset != newYOffset)
        {
            m_characterData.CurrentYOffset = newYOffset;
            if (m_modelController != null && m_modelController.m_currentModel != null)
            {
                m_modelController.m_currentModel.setPrimaryOffset(m_characterData.CurrentYOffset);
            }
        }
    }

    /// <summary>
    /// Applies one swing's damage once the attack animation passes m_damageAnimationProgress,
    /// against the finishing blow target if one is set, otherwise the attack target. Ranged swings
    /// spawn a projectile for each missile component instead of playing damage here. Melee swings
    /// play the queued attack damage through the damage player and try a proc skill.
    /// </summary>
    private void UpdateAttacks()
    {
        CCharacter target = m_finishingBlowTarget;
        if (target == null)
        {
            target = m_attackTarget;
        }

        // While a skill target is set, the swing counts as already applied, so casting never deals
        // attack damage here.
        if (m_currentSkillTarget != null)
        {
            m_damageApplied = true;
        }
        //determine if damage should happen
        if (m_isAnimating == true && target != null && m_modelController != null && m_damageApplied == false)
        {
            float currentProgress = m_modelController.GetCurrentAnimationProgress();
            if (currentProgress > m_damageAnimationProgress)
            {
                // Subtype 11: non-mob characters fire the main hand item's missile at its speed,
                // or use item template 15038 when the main hand is empty. The speed defaults to 20
                // and the missile to none if that template is missing. Mobs use their own missile
                // id and speed.
                if (m_animationSubType == 11)
                {
                    if (GetCharacterType() != CHARACTER_TYPE.CHARACTER_TYPE_MOB && target != null && CGame.Ready == true)
                    {
                        // No projectile is launched when the target stands exactly on this
                        // character's ground position; the damage then plays directly below.
                        if (C3DMath.Magnitude2DSquared((target.GetPos() - m_position)) > 0)
                        {
                            CItem mainHandItem = m_characterData.GetInventory().m_EquipedItems[(int)EQUIPMENT_SLOT.EQUIPMENT_SLOT_MAINHAND];
                            float theSpeed = 20f;
                            int missileID = -1;
                            if (mainHandItem != null)
                            {
                                theSpeed = (float)mainHandItem.m_itemTemplate.m_missile_speed;
                                missileID = mainHandItem.m_itemTemplate.m_missileID;
                            }
                            else
                            {
                                // default to a fixed bow template
                                CItemTemplate checkTemplate = m_Controller.m_masterItemsManager.GetItemTemplateForID(15038);
                                if (checkTemplate != null)
                                {
                                    theSpeed = (float)checkTemplate.m_missile_speed;
                                    missileID = checkTemplate.m_missileID;
                                }
                            }
                            // A missile id of -1 means the damage plays at once, and the swing is
                            // marked applied.
                            if (missileID >= 0)
                            {
                                CMissile theMissile = CGame.Instance.m_MissileManager.getMissile(missileID);
                                for (int i = 0; i < theMissile.m_missileComponents.Count; i++)
                                {
                                    CProjectileSpellEffect newEffect = new CProjectileSpellEffect(CGame.Instance, theMissile.m_missileComponents[i], target, ATTACK_TYPE.ATTACK_TYPE_ATTACK, -1, this, theSpeed);
                                    if (newEffect != null)
                                    {
                                        if ((bool)CGame.Instance)
                                            CGame.Instance.m_projectiles.Add(newEffect);
                                    }
                                }
                            }
                            else
                            {
                                damagePlayer.PlayDamages(ATTACK_TYPE.ATTACK_TYPE_ATTACK, 0, true, target, false);
                                AttemptToPlayProcSkill();
                            }
                            m_damageApplied = true;
                        }
                    }
                    else if (GetCharacterType() == CHARACTER_TYPE.CHARACTER_TYPE_MOB && target != null && CGame.Ready == true)
                    {
                        CNonPlayerCharacter monster = (CNonPlayerCharacter)(object)this;
                        if (monster != null && monster.m_missile_id >= 0)
                        {
                            if (C3DMath.Magnitude2DSquared((target.GetPos() - m_position)) > 0)
                            {
                                CMissile theMissile = CGame.Instance.m_MissileManager.getMissile(monster.m_missile_id);
                                for (int i = 0; i < theMissile.m_missileComponents.Count; i++)
                                {
                                    CProjectileSpellEffect newEffect = new CProjectileSpellEffect(CGame.Instance, theMissile.m_missileComponents[i], target, ATTACK_TYPE.ATTACK_TYPE_ATTACK, -1, this, (float)monster.m_missile_speed);
                                    if (newEffect != null)
                                    {
                                        CGame.Instance.m_projectiles.Add(newEffect);
                                    }
                                }

                                m_damageApplied = true;
                            }
                        }
                    }
                    // Any case that left the swing unapplied plays the damage directly. Otherwise
                    // the offhand is hidden for the rest of the animation.
                    if (!m_damageApplied)
                    {
                        damagePlayer.PlayDamages(ATTACK_TYPE.ATTACK_TYPE_ATTACK, 0, true, target, false);
                        AttemptToPlayProcSkill();
                        m_damageApplied = true;
                    }
                    else
                    {
                        m_modelController.HideOffhandForDurationOfCurrentAnimation(true);
                    }
                }
                else
                {
                    // Other subtypes: mobs with a missile id fire it, and non-mob characters fire
                    // only when the offhand item's template has a missile id. When a projectile is
                    // launched, no damage plays here.
                    if (GetCharacterType() == CHARACTER_TYPE.CHARACTER_TYPE_MOB && target != null && CGame.Ready == true)
                    {
                        CNonPlayerCharacter monster = (CNonPlayerCharacter)(object)this;
                        if (monster != null && monster.m_missile_id >= 0 && CGame.Ready == true)
                        {
                            if (C3DMath.Magnitude2DSquared((target.GetPos() - m_position)) > 0)
                            {
                                CMissile theMissile = CGame.Instance.m_MissileManager.getMissile(monster.m_missile_id);
                                for (int i = 0; i < theMissile.m_missileComponents.Count; i++)
                                {
                                    CProjectileSpellEffect newEffect = new CProjectileSpellEffect(CGame.Instance, theMissile.m_missileComponents[i], target, ATTACK_TYPE.ATTACK_TYPE_ATTACK, -1, this, (float)monster.m_missile_speed);
                                    if (newEffect != null)
                                    {
                                        CGame.Instance.m_projectiles.Add(newEffect);
                                    }
                                }

                                m_damageApplied = true;
                            }
                        }
                    }
                    else if (GetCharacterType() != CHARACTER_TYPE.CHARACTER_TYPE_MOB && target != null && CGame.Ready == true)
                    {
                        CItem checkItem = m_characterData.GetInventory().m_EquipedItems[(int)EQUIPMENT_SLOT.EQUIPMENT_SLOT_OFFHAND];
                        if (checkItem != null && checkItem.m_itemTemplate != null)
                        {
                            if (checkItem.m_itemTemplate.m_missileID >= 0)
                            {
                                if (C3DMath.Magnitude2DSquared((target.GetPos() - m_position)) > 0)
                                {
                                    float theSpeed = (float)checkItem.m_itemTemplate.m_missile_speed;
                                    int missileID = checkItem.m_itemTemplate.m_missileID;
                                    CMissile theMissile = CGame.Instance.m_MissileManager.getMissile(missileID);
                                    for (int i = 0; i < theMissile.m_missileComponents.Count; i++)
                                    {
                                        CProjectileSpellEffect newEffect = new CProjectileSpellEffect(CGame.Instance, theMissile.m_missileComponents[i], target, ATTACK_TYPE.ATTACK_TYPE_ATTACK, -1, this, theSpeed);
                                        CGame.Instance.m_projectiles.Add(newEffect);
                                    }
                                    m_damageApplied = true;
                                }
                            }
                        }
                    }
                    //normal attack
                    if (!m_damageApplied)
                    {
                        damagePlayer.PlayDamages(ATTACK_TYPE.ATTACK_TYPE_ATTACK, 0, true, target, false);
                        AttemptToPlayProcSkill();
                        // A landed melee swing ends the finishing blow. SetFinishingBlowTarget
                        // plays out any remaining attack damage on that target when it is no
                        // longer the attack target.
                        if (m_finishingBlowTarget != null)
                        {
                            SetFinishingBlowTarget(null);
                        }

                        m_damageApplied = true;
                    }
                }
            }
        }
    }


    /// <summary>
    /// Looks for a queued attack-triggered skill damage on the current target, checking the
    /// finishing blow target first. If one exists, the character faces the target and stops, and
    /// the skill template's effect is added with its action sound. The damage is played directly
    /// only when no effect could be added. GetDamageOfType is called with removeOnDiscovery false,
    /// so nothing is taken from the queue here.
    /// </summary>
    private void AttemptToPlayProcSkill()
    {
        CCharacter target = m_finishingBlowTarget;
        if (target == null)
        {
            target = m_attackTarget;
        }
        CDamageReport procDamage = GetDamageOfType(ATTACK_TYPE.ATTACK_TYPE_ATTACK_TRIGGERED_SKILL, -1, target, false);
        if (procDamage != null)
        {
            if (target != null && target != this)
            {
                Vector3 targetPos = target.GetPos();
                Vector3 difference = targetPos - m_position;
                SetDirection(difference.x, difference.z);
            }
            m_isAnimating = false;
            SetMovementSpeed(0f);
            int attackID = procDamage.GetAttackID();
            bool effectPlayed = false;
            if (m_modelController != null && CGame.Ready == true)
            {
                CSkillTemplate checkSkillTemplate = CGame.Instance.m_skillTemplateManager.GetSkillTemplateForID(attackID);
                if (checkSkillTemplate != null && checkSkillTemplate.m_skillEffectConfigID != -1)
                {
                    CSkillEffect theEffect = CGame.Instance.m_SkillEffectConfigManager.addEffect(checkSkillTemplate.m_skillEffectConfigID, this, target, ATTACK_TYPE.ATTACK_TYPE_ATTACK_TRIGGERED_SKILL, attackID, checkSkillTemplate.m_SkillColour);
                    if (theEffect != null)
                    {
                        SoundInfo theSound = m_Controller.GetSoundInfo(m_modelBase.getSoundObject(), theEffect.m_skillEffectConfig.m_soundActionID, m_characterData.m_mobRace, GetGender(), m_animationSubType);
                        EventManager.Instance.QueueEvent(m_Controller.GetCHEvent(CelticHeroesEvent.PlaySound, theSound));
                        effectPlayed = true;
                    }
                }

            }
            if (effectPlayed == false)
            {
                damagePlayer.PlayDamages(ATTACK_TYPE.ATTACK_TYPE_ATTACK_TRIGGERED_SKILL, -1, true, target, false);
            }
        }
    }

    /// <summary>
    /// Advances the position by facing × speed × elapsed time and picks the run, walk or stand
    /// animation. Nothing moves while an uninterruptible animation plays, while the character is
    /// dead, at zero health or frozen. Cheat mode triples speed and lets the camera pitch change
    /// height. Non-player characters are fitted to the terrain, and the local player moves through
    /// the model controller's translate. Finally the model faces the movement direction, or the
    /// camera while it is the player's conversation partner.
    /// </summary>
    public virtual void Move(CGame theGame, float timeSinceLastMove)
    {
        float speed = 0;
        //determine if in attack anim, this controls speed
        if (m_isAnimating && m_modelBase != null)
        {
            m_modelBase.checkIsVisible();
            // Players keep their animation state even when off screen.
            if (m_modelBase.isVisible() == false && GetCharacterType() != CHARACTER_TYPE.CHARACTER_TYPE_PLAYER)
            {
                // the character has moved out of view without our knowledge, so remove its attack state
                m_isAnimating = false;
            }
        }
        if (m_isAnimating || m_behaviourState == CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_DEAD ||
            m_characterData.CharacterDetails.GetHealth() <= 0 || getFrozen() == true)
        {
            if (m_modelController != null && m_modelController.m_currentModel != null)
            {
                m_modelController.UpdateFloatyLabelAngle();
            }
            return;  // don't move anywhere until anim complete
        }

        speed = m_currentSpeed;


        if (m_CheatMode == true)
        {
            speed = speed * 3;
        }

        BASIC_ANIMATIONS currentAnim;

        // Transition rules: normal goes to into when combat starts. Into goes to combat once the
        // current animation is 90 % done, or at once when this is not the first attack. Combat
        // goes to outof when combat has ended and the character stands still. Outof returns to
        // normal when its animation completes or the character moves again, which re-arms
        // m_firstAttack.
        switch (combatState)
        {
            case combatStates.normal:
                if (m_behaviourState == CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_COMBAT)
                {
                    combatState = combatStates.into;
                }
                break;
            case combatStates.into:
                if (m_firstAttack == false || m_modelBase.GetCurrentAnimationProgress() > 0.9f)
                {
                    combatState = combatStates.combat;
                    m_firstAttack = false;
                }
                break;
            case combatStates.combat:
                if (m_behaviourState != CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_COMBAT && m_currentSpeed <= 0f)
                {
                    combatState = combatStates.outof;
                }
                break;
            case combatStates.outof:
                if (m_modelBase.isAnimationComplete() || m_currentSpeed > 0f)
                {
                    combatState = combatStates.normal;
                    m_firstAttack = true;
                }
                break;
        }

        // get new coordinates
        float xMovement = m_directionX * timeSinceLastMove * speed;
        float zMovement = m_directionZ * timeSinceLastMove * speed;

        float xPos = this.GetPos().x + xMovement;
        float zPos = this.GetPos().z + zMovement;
        float yPos = this.GetPos().y;

        // Lifts the target point 0.2 units while moving. For non-player characters the terrain
        // step below then sets the height.
        if (speed > 0)
        {
            yPos += 0.2f;
        }

        //work out whether we are running, walking or standing
        if (speed / m_maxSpeed > .7 || (m_modelController.GetCurrentAnimationID() == BASIC_ANIMATIONS.BASIC_ANIMATIONS_RUN && speed / m_maxSpeed > .6f))
        {
            //run
            m_animationSpeed = speed * 0.21f;
            if (m_animationSpeed > 1f)
            {
                m_animationSpeed = 1f;
            }
            currentAnim = BASIC_ANIMATIONS.BASIC_ANIMATIONS_RUN;
            m_animatingInterruptible = false;
        }
        else if (speed > 0)
        {
            m_animatingInterruptible = false;
            //walk
            currentAnim = BASIC_ANIMATIONS.BASIC_ANIMATIONS_WALK;
            m_animationSpeed = speed * 0.5f;
            if (m_animationSpeed > 1f)
            {
                m_animationSpeed = 1f;
            }
        }
        else
        {
            //standing
            m_animationSpeed = 1f;
            // Standing while any animation runs: only the label turns, and the rest of Move,
            // including SetPos, is skipped.
            if (m_animatingInterruptible == true || m_isAnimating == true)
            {
                if (m_modelController != null && m_modelController.m_currentModel != null)
                {
                    m_modelController.UpdateFloatyLabelAngle();
                }
                return;
            }
            else
                if (m_Controller.m_settings.GetLowMemory() == false && m_modelController.m_bInStandAnimation)
            {
                // Example: a counter of 2170 gives 21.7, which exceeds the default condition of
                // 20. (int)21.7 % 4 = 1 selects variation 1, unless that was the last one played,
                // in which case plain standing is chosen. The counter is reset and a new condition
                // is drawn.
                float counter = m_modelController.IdleStandCounter / 100;
                if (counter > m_idleStandCondition && m_modelBase != null)
                {
                    m_modelController.IdleStandCounter = 0f;
                    m_idleStandCondition = UnityEngine.Random.Range(10, 20);
                    int newInt = ((int)counter % 4);

                    if (newInt == m_lastStandVariationPlayed)
                    {
                        newInt = 0;
                    }
                    bool found = false;
                    switch (newInt)
                    {
                        case 0:
                            {
                                m_modelController.setAnimation(BASIC_ANIMATIONS.BASIC_ANIMATIONS_STAND, m_animationSubType);
                                found = true;
                            }
                            break;
                        case 1:
                            {
                                if (m_modelBase.GetAnimAvailableForSubtype(BASIC_ANIMATIONS.BASIC_ANIMATIONS_STAND_VARIATION1, m_animationSubType))
                                {
                                    startInteruptableAnimation(34);
                                    m_lastStandVariationPlayed = newInt;
                                    found = true;
                                }
                            }
                            break;
                        case 2:
                            {
                                if (m_modelBase.GetAnimAvailableForSubtype(BASIC_ANIMATIONS.BASIC_ANIMATIONS_STAND_VARIATION2, m_animationSubType))
                                {
                                    startInteruptableAnimation(35);
                                    m_lastStandVariationPlayed = newInt;
                                    found = true;
                                }
                            }
                            break;
                        case 3:
                            {
                                if (m_modelBase.GetAnimAvailableForSubtype(BASIC_ANIMATIONS.BASIC_ANIMATIONS_STAND_VARIATION2, m_animationSubType))
                                {
                                    startInteruptableAnimation(36);
                                    m_lastStandVariationPlayed = newInt;
                                    found = true;
                                }
                            }
                            break;
                    }
                    // When the chosen variation is not available for this subtype, plain standing
                    // plays instead.
                    if (found == false)
                    {
                        m_modelController.setAnimation(BASIC_ANIMATIONS.BASIC_ANIMATIONS_STAND, m_animationSubType);
                    }
                }
            }

            currentAnim = BASIC_ANIMATIONS.BASIC_ANIMATIONS_STAND;
            // Without into animations, a character in combat stands in attack mode.
            if (useIntos == false && m_inCombat == true)
            {
                currentAnim = BASIC_ANIMATIONS.BASIC_ANIMATIONS_ATTACK_MODE_STAND;
            }

        }

        // With into animations, combatState takes over. Into and outof play their transition
        // animations, and combat swaps run and walk for the combat run animation and stand for
        // attack mode stand.
        if (useIntos == true)
        {
            if (combatState != combatStates.normal)
            {
                if (combatState == combatStates.into)
                {
                    currentAnim = m_intoRunAnim;
                }
                else
                    if (combatState == combatStates.outof)
                {
                    currentAnim = m_outofRunAnim;
                }
                else
                {
                    switch (currentAnim)
                    {
                        case BASIC_ANIMATIONS.BASIC_ANIMATIONS_RUN:
                            {
                                currentAnim = m_combatRunAnim;
                            }
                            break;
                        case BASIC_ANIMATIONS.BASIC_ANIMATIONS_WALK:
                            {
                                currentAnim = m_combatRunAnim;
                            }
                            break;
                        case BASIC_ANIMATIONS.BASIC_ANIMATIONS_STAND:
                            {
                                currentAnim = BASIC_ANIMATIONS.BASIC_ANIMATIONS_ATTACK_MODE_STAND;
                            }
                            break;
                    }
                }
            }
        }

        Vector3 letsGoHere = new Vector3(xPos, yPos, zPos);
        // Cheat mode: height follows the camera pitch, dropping by sin(m_xangle) × the distance
        // moved this frame, with no terrain check.
        if (m_CheatMode == true)
        {
            yPos -= (float)(Math.Sin((theGame.m_xangle) * (Math.PI / 180d)) * timeSinceLastMove * speed);

            letsGoHere = new Vector3(xPos, yPos, zPos);
        }
        else
        {
            letsGoHere = new Vector3(xPos, yPos, zPos);

            // no speed, don't mess with positions
            if (speed != 0 || m_PositionUpdated)
            {
                // Only non-player characters are fitted to the terrain here; the player moves
                // through translate further down.
                if (GetCharacterType() != CHARACTER_TYPE.CHARACTER_TYPE_PLAYER)
                {
                    // check whether the position we want to get to overlaps with the actual height of the model
                    Vector3 currentPoint = transform.position;

                    // determine what 'movement' we have made so far
                    float changeInX = letsGoHere.x - currentPoint.x;
                    float changeInZ = letsGoHere.z - currentPoint.z;

                    // see where we're going to be placed (taking into account terrain height)
                    Vector3 heightLocation = m_modelController.m_currentModel.translate(new Vector3(changeInX, -2, changeInZ));
                    if (C3DMath.Magnitude2DSquared(heightLocation - letsGoHere) > 1)
                    {
                        // really move where we want to go.
                        letsGoHere = m_modelController.setPos(letsGoHere, m_modelController.m_yAngle);
                    }
                    else
                    {
                        letsGoHere.y = heightLocation.y;
                    }

                    m_modelController.m_pos = letsGoHere;
                }
            }
        }
        SetPos(letsGoHere);

        // Yaw in degrees from +Z, the same formula that SetDirection uses.
        double newAngleRad = ((float)(Math.Atan2(m_directionX, m_directionZ) * 180 / Math.PI));
        if (m_modelController != null)
        {
            bool theBool = true;

            // While playing dead, a death pose replaces the locomotion animation and is played
            // with false as playAnimation's second argument.
            if (getPlayingDead() == true)
            {
                //play death
                if (m_modelController.getAnimationIsAvailable(BASIC_ANIMATIONS.BASIC_ANIMATIONS_DEATH_2, m_animationSubType))
                {
                    currentAnim = BASIC_ANIMATIONS.BASIC_ANIMATIONS_DEATH_2;
                }
                else
                {
                    currentAnim = BASIC_ANIMATIONS.BASIC_ANIMATIONS_DEATH_1;
                }
                theBool = false;
            }

            // While an interruptible animation plays, it is left running and the facing is not
            // updated this frame.
            if (m_animatingInterruptible)
            {
                return;
            }

            // The animation is restarted only when it changes or the subtype has changed. On a
            // subtype change the controller is reset and useIntos is recomputed from whether all
            // three combat locomotion animations exist.
            if (m_modelController.GetAnimation() != currentAnim || m_animationSubTypeHasChanged)
            {
                if (m_animationSubTypeHasChanged == true)
                {
                    m_modelController.resetAnimation(false); //we want to replay the animation if it's already playing
                    if ((m_modelController.getAnimationIsAvailable(m_intoRunAnim, m_animationSubType)) && (m_modelController.getAnimationIsAvailable(m_outofRunAnim, m_animationSubType)) && (m_modelController.getAnimationIsAvailable(m_combatRunAnim, m_animationSubType)))
                    {
                        useIntos = true;
                    }
                    else
                    {
                        useIntos = false;
                    }
                }
                m_animationSubTypeHasChanged = false;
                m_modelController.setAnimation(currentAnim, m_animationSubType);
                m_modelController.playAnimation(false, theBool);
            }
            AnimationClip checkClip = null;
            if (m_modelController != null && m_modelController.m_currentModel != null)
            {
                checkClip = m_modelController.m_currentModel.GetAnim((int)currentAnim, m_animationSubType);
            }
            // Only player and other-player characters get a per-clip speed, and flying mounts
            // always play at speed 1.
            if (GetCharacterType() == CHARACTER_TYPE.CHARACTER_TYPE_OTHER_PLAYER || GetCharacterType() == CHARACTER_TYPE.CHARACTER_TYPE_PLAYER)
            {
                if (isOnFlyingMount())
                {
                    m_animationSpeed = 1f;
                }
                if (checkClip != null)
                {
                    m_modelController.SetAnimationSpeed(checkClip.name, m_animationSpeed);
                }
            }

            bool conversing = false;

            // A mob is a conversation partner while a conversation is showing and the player's
            // character target is this mob.
            if (theGame.showingConversation() == true)
            {
                CCharacter player = theGame.GetPlayer();
                if (GetCharacterType() == CHARACTER_TYPE.CHARACTER_TYPE_MOB && player != null && player.GetCharacterTarget() == this)
                {
                    conversing = true;
                }
            }

            if (GetCharacterType() == CHARACTER_TYPE.CHARACTER_TYPE_PLAYER)
            {
                m_modelController.translate(new Vector3(xMovement, -2, zMovement), (float)newAngleRad);
            }
            else
                if (conversing == false)
            {
                m_modelController.setAngle((float)newAngleRad);
            }
            else
            {
                // Faces the camera holder but keeps only the yaw, so the mob does not tilt.
                if (CGame.ThePlayer.GetCharacterTarget() == this)
                {
                    transform.LookAt(theGame.m_gameCameraHolder);
                    transform.localEulerAngles = new Vector3(0f, transform.localEulerAngles.y, 0f);

                    m_modelController.m_currentModel.setFloatyLabelAngle(CGame.Instance);
                }
            }
        }
    }

    public Vector3 GetPos()
    {
        return m_position;
    }

    /// <summary>
    /// Copies all three axes. SetPos2D leaves the height unchanged.
    /// </summary>
    public void SetPos(Vector3 newPos)
    {
        m_position.x = newPos.x;
        m_position.y = newPos.y;
        m_position.z = newPos.z;
    }

    public void SetPos2D(Vector3 newPos)
    {
        m_position.x = newPos.x;
        m_position.z = newPos.z;
    }

    /// <summary>
    /// True whenever an attack target is set, whatever the value of m_attacking.
    /// </summary>
    public bool GetAttackState()
    {
        if (m_attackTarget != null)
        {
            return true;
        }
        return false;
    }

    public CCharacter GetCharacterTarget()
    {
        return m_characterTarget;
    }

    /// <summary>
    /// Refuses to select a dead enemy. It also refuses a target playing dead through a status
    /// effect of type 29 whose unmodified level is at least this character's level; in those cases
    /// the target is cleared instead. Example: a level 10 character cannot select a target playing
    /// dead at level 12, while a level 15 character can.
    /// </summary>
    public virtual void SetCharacterTarget(CCharacter newTarget)
    {
        bool hasDeathEffect = false;
        if (newTarget != null && newTarget.getPlayingDead() == true)
        {
            for (int i = 0; i < newTarget.GetStatusEffects().Count && hasDeathEffect == false; i++)
            {
                CCharacterStatusEffect theEffect = newTarget.GetStatusEffects()[i];
                if (theEffect != null && theEffect.GetEffectLevel() != null && theEffect.m_statusEffectTemplate != null)
                {
                    if (theEffect.m_statusEffectTemplate.m_effectType == 29)
                    {
                        //playing dead
                        if (this.GetLevel() <= theEffect.GetEffectLevel().getUnModifiedAmount())
                        {
                            hasDeathEffect = true;
                        }
                    }
                }
            }
        }

        if ((newTarget != null && newTarget.IsEnemyOf(this) && newTarget.GetBehaviourState() == CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_DEAD) || hasDeathEffect == true)
        {
            newTarget = null;
        }

        m_characterTarget = newTarget;
    }

    public CCharacter GetAttackTarget()
    {
        return m_attackTarget;
    }

    /// <summary>
    /// On clearing, a target that still has queued attack damage becomes the finishing blow target
    /// so that its pending swing can still land. On setting or switching, queued attack damage on
    /// every other entity is played out at once. The floaty label is refreshed on every call, even
    /// when the target is unchanged.
    /// </summary>
    public virtual void SetAttackTarget(CCharacter newTarget)
    {
        if (m_attackTarget != newTarget)
        {
            if (newTarget == null && m_attackTarget != null)
            {
                CDamageReport theDamage = GetDamageOfType(ATTACK_TYPE.ATTACK_TYPE_ATTACK, -1, m_attackTarget, false);
                if (theDamage != null)
                {
                    // there is a finishing blow please keep that target
                    SetFinishingBlowTarget(m_attackTarget);
                }
            }
            else
            {
                RemoveAllAttacksOnEntityOtherThanTarget(true, false, false, -1, newTarget);
            }
        }
        m_refreshFloatyInfo = true;
        m_attackTarget = newTarget;
    }

    public CCharacter GetFinishingBlowTarget()
    {
        return m_finishingBlowTarget;
    }

    /// <summary>
    /// Before a finishing blow target that is not also the attack target is replaced, its remaining
    /// attack damage is played out and removed.
    /// </summary>
    public virtual void SetFinishingBlowTarget(CCharacter newTarget)
    {
        if (m_finishingBlowTarget != null && m_attackTarget != m_finishingBlowTarget && m_finishingBlowTarget != newTarget)
        {
            // clear all attacks on this finishing blow target
            RemoveAllAttacksOnTarget(true, false, false, -1, m_finishingBlowTarget);
        }
        m_finishingBlowTarget = newTarget;
    }

    public CCharacter GetCurrentSkillTarget()
    {
        return m_currentSkillTarget;
    }

    public void SetCurrentSkillTarget(CCharacter newTarget)
    {
        m_currentSkillTarget = newTarget;
    }

    public CCharacter GetNextSkillTarget()
    {
        return m_nextSkillTarget;
    }

    public void SetNextSkillTarget(CCharacter newTarget)
    {
        m_nextSkillTarget = newTarget;
    }

    public CCharacter GetPendingActionTarget()
    {
        return m_pendingActionTarget;
    }

    public void SetPendingActionTarget(CCharacter newTarget)
    {
        m_pendingActionTarget = newTarget;
    }

    internal void SetDeathDropDuration(float newVal)
    {
        m_deathDropDuration = newVal;
    }

    /// <summary>
    /// Looks the skill up in the learned skills, or for non-player characters in the global
    /// template list. The local player casts only within range, measured as in UpdateCombat;
    /// otherwise it sets up a pending skill that UpdateCombat walks toward. Other characters always
    /// cast at once. Casting first cancels a running plain attack, and a null target or unknown
    /// skill does nothing.
    /// </summary>
    public void UseSkill(CCharacter targetCharacter, int skillID)
    {
        if (targetCharacter == null)
        {
            return;
        }

        // do we know this skill...if we're the player, then check the skill list
        CSkill checkSkill = getSkillForID(skillID);
        CSkillTemplate theTemplate = null;
        if (checkSkill != null)
        {
            theTemplate = checkSkill.GetTemplate();
        }
        else
        {
            if (GetCharacterType() != CHARACTER_TYPE.CHARACTER_TYPE_PLAYER)
            {
                if (CGame.Ready == true)
                {
                    theTemplate = CGame.Instance.GetSkillTemplateManager().GetSkillTemplateForID(skillID);
                }
            }
        }

        if (theTemplate == null)
        {
            // we don't know this skill...So there's nothing to use
            return;
        }
        float range = theTemplate.GetRange();

        // check if we're close enough
        Vector3 targetPos = targetCharacter.GetPos();

        Vector3 difference = targetPos - m_position;
        difference.y = 0;
        float distance = difference.magnitude - m_radius - targetCharacter.GetRadius();
        if (range > distance || GetCharacterType() != CHARACTER_TYPE.CHARACTER_TYPE_PLAYER)
        {
            // if we're closer, cast
            CancelCurrentAttack();
            m_theCombatManager.UseSkill(this, targetCharacter, skillID);
        }
        else
        {
            // if not move closer, then cast
            SetUpPendingSkill(targetCharacter, skillID);
        }

    }

    public CHARACTER_BEHAVIOUR_STATE GetBehaviourState()
    {
        return m_behaviourState;
    }

    /// <summary>
    /// Leaving combat while attacking stops the attack through the combat manager first. Entering
    /// combat stamps m_inAttackCounter with the system time.
    /// </summary>
    internal virtual void SetBehaviourState(CHARACTER_BEHAVIOUR_STATE newVal)
    {
        if (m_behaviourState == CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_COMBAT && newVal != CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_COMBAT && m_attacking == true)
        {
            StopAttacking();
        }
        m_behaviourState = newVal;
        if (m_behaviourState == CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_COMBAT)
        {
            m_inAttackCounter = (float)m_Controller.SystemcurrentTimeSeconds();
        }
    }

    /// <summary>
    /// Returns to normal only if the given state is the current one, so a stop for an old state
    /// does not cancel a newer one.
    /// </summary>
    public virtual void StopBehaviorState(CHARACTER_BEHAVIOUR_STATE stateToStop)
    {
        if (m_behaviourState != stateToStop)
            return;

        m_behaviourState = CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_NORMAL;
    }

    public void SetCombatManager(CCombatManager newVal)
    {
        m_theCombatManager = newVal;
    }

    public CCombatManager GetCombatManager()
    {
        return m_theCombatManager;
    }

    /// <summary>
    /// Starts one attack swing. It is ignored while casting or frozen, and while another animation
    /// runs unless overwriting is requested and that animation is itself an attack or block. It
    /// clears m_damageApplied so that UpdateAttacks can land this swing, then faces the target and
    /// stops. The clip is sped up to fit m_attackTimer, capped at 3×: a 2 s clip with a 1 s timer
    /// plays at 2×, and with a 0.5 s timer at 3×.
    /// </summary>
    public virtual void StartAttack(bool overwriteAttackAnims)
    {
        if (m_currentSkillTarget != null || getFrozen() == true)
        {
            return;
        }

        if (m_isAnimating == true)
        {
            if (overwriteAttackAnims == false)
            {
                return;
            }
            else
            {
                if (AttackAnimInProgress() == false)
                {
                    return;
                }
            }
        }

        CCharacter target = m_finishingBlowTarget;
        if (target == null)
        {
            target = m_attackTarget;
        }
        SetActionInProgress(true);
        m_damageApplied = false;
        if (target != null)
        {
            Vector3 targetPos = target.GetPos();
            Vector3 difference = targetPos - m_position;
            SetDirection(difference.x, difference.z);
        }
        SetMovementSpeed(0); // stop moving when we attack!
        if (m_modelController != null)
        {
            int animationSubType = m_animationSubType;
            // Next(100) > 50 is true for 51–99, so the secondary attack subtype is used 49 % of
            // the time.
            if (m_animationSecondaryAttackType >= 0 && CommonValues.m_rand.Next(100) > 50)
            {
                animationSubType = m_animationSecondaryAttackType;
            }
            m_modelController.setAttackAnimation(animationSubType, m_firstAttack);
            m_firstAttack = false;
            m_animationSpeed = 1f;
            if (m_modelController.m_currentModel != null)
            {
                AnimationClip clip = m_modelController.m_currentModel.cur_animation;
                if (clip != null)
                {
                    float duration = clip.length;
                    if (m_attackTimer < duration && m_attackTimer > 0)
                    {
                        m_animationSpeed = duration / m_attackTimer;
                        if (m_animationSpeed > 3)
                        {
                            m_animationSpeed = 3;
                        }
                    }
                    if (GetCharacterType() == CHARACTER_TYPE.CHARACTER_TYPE_OTHER_PLAYER || GetCharacterType() == CHARACTER_TYPE.CHARACTER_TYPE_PLAYER)
                    {
                        m_modelController.SetAnimationSpeed(clip.name, m_animationSpeed);
                    }
                }
            }
            m_modelController.playAnimation(true, false);

            m_isAnimating = true;
        }
    }

    /// <summary>
    /// True for the three attacks, both special attacks and both blocks.
    /// </summary>
    private bool AttackAnimInProgress()
    {
        if (m_modelController == null)
        {
            return false;
        }
        BASIC_ANIMATIONS theAnimation = m_modelController.GetAnimation();
        bool answer = false;
        if (theAnimation == BASIC_ANIMATIONS.BASIC_ANIMATIONS_ATTACK1 || theAnimation == BASIC_ANIMATIONS.BASIC_ANIMATIONS_ATTACK2 || theAnimation == BASIC_ANIMATIONS.BASIC_ANIMATIONS_ATTACK3 || theAnimation == BASIC_ANIMATIONS.BASIC_ANIMATIONS_SPECIAL_ATTACK2 || theAnimation == BASIC_ANIMATIONS.BASIC_ANIMATIONS_SPECIAL_ATTACK || theAnimation == BASIC_ANIMATIONS.BASIC_ANIMATIONS_BLOCK || theAnimation == BASIC_ANIMATIONS.BASIC_ANIMATIONS_BLOCK_OFFHAND)
        {
            answer = true;
        }
        return answer;
    }

    public virtual void EndAttack()
    {
    }

    /// <summary>
    /// Plays animation 23 as an interruptible animation only for skills with a casting time. The
    /// character then faces the skill target unless it is a self-cast, and stops.
    /// </summary>
    public virtual void StartCasting()
    {
        CSkill checkSkill = getSkillForID(m_currentSkill);
        if (checkSkill != null && checkSkill.getCastingTime(false) > 0)
        {
            startInteruptableAnimation(23);
        }
        //face the skill target
        if (m_currentSkillTarget != null)
        {
            if (m_currentSkillTarget != this)
            {
                Vector3 targetPos = m_currentSkillTarget.GetPos();

                Vector3 difference = targetPos - m_position;

                SetDirection(difference.x, difference.z);
            }
        }

        SetMovementSpeed(0); // stop moving when we attack!
    }

    public virtual void EndCasting()
    {
        if (m_modelController != null)
        {
            m_isAnimating = false;
            m_animatingInterruptible = false;
        }
    }

    /// <summary>
    /// Shows the current skill firing. The character faces the target and the attack state ends. It
    /// then plays either the generic skill animation, when the template has no effect config, or
    /// the configured effect. The effect's blocking time sets when the action will complete and its
    /// action sound is queued. The current skill slot is cleared either way.
    /// </summary>
    public virtual void CarryOutSkill()
    {
        if (m_currentSkillTarget != null)
        {
            if (m_currentSkillTarget != this)
            {
                Vector3 targetPos = m_currentSkillTarget.GetPos();

                Vector3 difference = targetPos - m_position;

                SetDirection(difference.x, difference.z);
            }
        }
        m_isAnimating = false;

        SetMovementSpeed(0); // stop moving when we attack!
        if (m_modelController != null)
        {
            if (CGame.Ready == true)
            {
                CSkillTemplate checkTemplate = CGame.Instance.m_skillTemplateManager.GetSkillTemplateForID(m_currentSkill);

                if (checkTemplate != null)
                {
                    if (checkTemplate.m_skillEffectConfigID == -1)
                    {
                        startUninteruptableAnimation(BASIC_ANIMATIONS.BASIC_ANIMATIONS_SKILL_GENERAL);
                    }
                    else
                    {
                        //do specified animation
                        CSkillEffect effect = CGame.Instance.m_SkillEffectConfigManager.addEffect(checkTemplate.m_skillEffectConfigID, this, this.m_currentSkillTarget, ATTACK_TYPE.ATTACK_TYPE_SKILL, m_currentSkill, checkTemplate.m_SkillColour);
                        if (effect != null)
                        {
                            double timeNow = m_Controller.SystemcurrentTimeSeconds();
                            double blockTime = effect.GetBlockingTime();

                            SetTimeTillActionWillComplete(timeNow + blockTime);

                            if (effect.m_skillEffectConfig.m_soundActionID != HW_SOUND_EFFECT_ID.HW_SEI_NONE)
                            {
                                SoundInfo theSound = m_Controller.GetSoundInfo(m_modelBase.getSoundObject(), effect.m_skillEffectConfig.m_soundActionID, m_characterData.m_mobRace, GetGender(), m_animationSubType);
                                EventManager.Instance.QueueEvent(m_Controller.GetCHEvent(CelticHeroesEvent.PlaySound, theSound));
                            }
                        }
                    }
                }
            }
        }
        SetCurrentSkill(-1);
        SetCurrentSkillTarget(null);
    }

    /// <summary>
    /// Plays out every queued attack damage not recorded against target id -1, since a null target
    /// leaves that id. It then adds skill effect 148 on this character with its blocking time and
    /// sound, and needs the game instance to exist.
    /// </summary>
    internal void LevelUp()
    {
        // Do all the job to prep the new level up ani
        RemoveAllAttacksOnEntityOtherThanTarget(true, false, false, -1, null);
        // Add the ani
        CSkillEffect effect = CGame.Instance.m_SkillEffectConfigManager.addEffect(148, this, this, ATTACK_TYPE.ATTACK_TYPE_NONE, 0, Color.white);
        if (effect != null)
        {
            double timeNow = m_Controller.SystemcurrentTimeSeconds();
            double blockTime = effect.GetBlockingTime();

            SetTimeTillActionWillComplete(timeNow + blockTime);

            SoundInfo theSound = m_Controller.GetSoundInfo(m_modelBase.getSoundObject(), effect.m_skillEffectConfig.m_soundActionID, m_characterData.m_mobRace, GetGender(), m_animationSubType);
            EventManager.Instance.QueueEvent(m_Controller.GetCHEvent(CelticHeroesEvent.PlaySound, theSound));
        }
    }

    public virtual void FailedSkill()
    {
        m_isAnimating = false;
        m_animatingInterruptible = false;
        SetCurrentSkill(-1);
        SetCurrentSkillTarget(null);
    }

    /// <summary>
    /// Clears every slot that points at a removed character and drops all its queued damage without
    /// playing it. Unlike ReactToEntityDeath, clearing the character target always resets the
    /// game's selection.
    /// </summary>
    public void RemoveCombatReferencesTo(CCharacter removedCharacter)
    {
        if (m_attackTarget == removedCharacter)
        {
            SetAttackTarget(null);
            m_theCombatManager.StopAttacking(this);
            m_attacking = false;
        }
        if (m_characterTarget == removedCharacter)
        {
            SetCharacterTarget(null);
            if (CGame.Ready == true)
            {
                CGame.Instance.ResetSelection();
            }
        }
        if (m_currentSkillTarget == removedCharacter)
        {
            SetCurrentSkill(-1);
            SetCurrentSkillTarget(null);
        }
        if (m_nextSkillTarget == removedCharacter)
        {
            SetNextSkill(-1);
            SetNextSkillTarget(null);
        }
        if (m_finishingBlowTarget == removedCharacter)
        {
            SetFinishingBlowTarget(null);
        }
        if (removedCharacter != null)
        {
            RemoveAllDamagesOnTarget(removedCharacter);
        }
    }

    /// <summary>
    /// Clears the target slots other than the character target and the pending action.
    /// SetAttackTarget(null) may set a finishing blow target, which the last call then clears after
    /// playing its remaining attack damage.
    /// </summary>
    public void RemoveAllCombatReferences()
    {
        SetAttackTarget(null);
        SetCurrentSkill(-1);
        SetCurrentSkillTarget(null);
        SetNextSkill(-1);
        SetNextSkillTarget(null);
        SetFinishingBlowTarget(null);
    }



    public double GetTimeTillActionWillComplete()
    {
        return m_timeTillActionWillComplete;
    }

    public void SetTimeTillActionWillComplete(double newTime)
    {
        m_timeTillActionWillComplete = newTime;
    }

    /// <summary>
    /// Counts as an enemy when the other character's opinion of this one is below 50, or when the
    /// other character is on this character's hate list. The base GetOpinionOf gives 0 for hated
    /// characters and 100 otherwise, and the base hate list is always empty.
    /// </summary>
    internal bool IsEnemyOf(CCharacter otherCharacter)
    {
        bool answer = false;
        int thisOpinionOfCharacter = otherCharacter.GetOpinionOf(this);
        bool onHateList = IsOnHateList(otherCharacter);
        if (thisOpinionOfCharacter < 50 || onHateList == true)
        {
            answer = true;
        }
        return answer;
    }

    public virtual bool IsOnHateList(CCharacter otherCharacter)
    {
        return false;
    }

    public virtual int GetOpinionOf(CCharacter otherCharacter)
    {
        bool isonList = IsOnHateList(otherCharacter);
        if (isonList == true)
        {
            return 0;
        }
        return 100;
    }

    public virtual bool IgnoreAttackDistance(CCharacter target)
    {
        return false;
    }

    /// <summary>
    /// Selects the target, enters combat and hands the attack loop to the combat manager.
    /// m_attacking tells StopAttacking that it has work to do.
    /// </summary>
    public void StartAttacking(CCharacter newTarget)
    {
        SetCharacterTarget(newTarget);
        m_attacking = true;
        SetBehaviourState(CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_COMBAT);
        m_theCombatManager.BeginAttacking(this, newTarget);
    }

    public void StopAttacking()
    {
        if (m_attacking == true)
        {
            m_attacking = false;

            m_animatingInterruptible = false;
            m_theCombatManager.StopAttacking(this);
            StopBehaviorState(CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_COMBAT);
        }
    }

    /// <summary>
    /// Acts only when a skill target is set and the interrupted id is the current skill. The
    /// animation flags clear, the model's animation is played again with both arguments false, and
    /// the action is no longer in progress.
    /// </summary>
    public void SkillInterrupted(int skillID)
    {
        if (m_currentSkillTarget != null)
        {
            if (m_currentSkill == skillID)
            {
                SetCurrentSkillTarget(null);
                SetCurrentSkill(-1);
                m_isAnimating = false;
                m_animatingInterruptible = false;
                if (m_modelController != null)
                {
                    m_modelController.playAnimation(false, false);
                }
                SetActionInProgress(false);
            }
        }
    }

    /// <summary>
    /// Only a target whose model actor has a conversation id of 0 or more can be talked to.
    /// m_attacking is also set here, and StopTalking clears it.
    /// </summary>
    public void StartTalking(CCharacter newTarget)
    {
        bool isValid = false;
        if (newTarget != null && newTarget.GetModelController() != null)
        {
            CActor actor = newTarget.GetModelController().m_Actor;
            if (actor != null && actor.m_conversation_id >= 0)
            {
                isValid = true;
            }
        }
        if (isValid)
        {
            SetCharacterTarget(newTarget);
            m_attacking = true;
            SetBehaviourState(CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_TALKING);
        }
    }

    public void StopTalking()
    {
        if (m_behaviourState == CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_TALKING)
        {
            m_attacking = false;
            StopBehaviorState(CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_TALKING);
        }
    }

    public bool GetTalkingState()
    {
        if (m_behaviourState == CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_TALKING)
        {
            return true;
        }
        return false;
    }

    public int GetNextSkill()
    {
        return m_nextSkill;
    }

    public int GetCurrentSkill()
    {
        return m_currentSkill;
    }

    public int GetPendingAction()
    {
        return m_pendingAction;
    }

    public float GetAttackTimer()
    {
        return m_attackTimer;
    }

    public void SetNextSkill(int newVal)
    {
        m_nextSkill = newVal;
    }

    public void SetCurrentSkill(int newVal)
    {
        m_currentSkill = newVal;
    }

    public void SetPendingAction(int newVal)
    {
        m_pendingAction = newVal;
    }

    public void SetAttackTimer(double newVal)
    {
        m_attackTimer = (float)newVal;
    }

    /// <summary>
    /// Returns the pending action id, whether it is a skill or an item.
    /// </summary>
    internal int GetPendingSkill()
    {
        return m_pendingAction;
    }

    public float GetRadius()
    {
        return m_radius;
    }

    public void SetRadius(float newVal)
    {
        m_radius = newVal;
    }

    /// <summary>
    /// Plays the animation at speed 1 and blocks movement until it finishes; nothing happens when
    /// the subtype lacks the animation. Unlike the interruptible version, it overrides a running
    /// animation and ignores playing dead.
    /// </summary>
    public void startUninteruptableAnimation(BASIC_ANIMATIONS AnimationNumber)
    {
        if (m_modelController != null)
        {
            bool animAvailable = m_modelController.getAnimationIsAvailable(AnimationNumber, m_animationSubType);
            if (animAvailable)
            {
                m_modelController.setAnimation(AnimationNumber, m_animationSubType);
                m_animationSpeed = 1f;
                m_modelController.playAnimation(true, false);

                m_isAnimating = true;
                m_animatingInterruptible = false;
            }
        }
    }

    /// <summary>
    /// Plays only when no uninterruptible animation runs, the model exists, the character is not
    /// playing dead and the subtype has the animation. Movement is not blocked, but Move leaves the
    /// animation playing.
    /// </summary>
    public void startInteruptableAnimation(int AnimationNumber)
    {
        if (m_isAnimating == false && m_modelController != null && getPlayingDead() == false)
        {
            bool animAvailable = m_modelController.getAnimationIsAvailable((BASIC_ANIMATIONS)AnimationNumber, m_animationSubType);
            if (animAvailable)
            {
                m_animationSpeed = 1f;
                m_modelController.setAnimation((BASIC_ANIMATIONS)AnimationNumber, m_animationSubType);
                m_modelController.playAnimation(true, false);
                m_animatingInterruptible = true;
            }
        }
    }

    public virtual CHARACTER_TYPE GetCharacterType()
    {
        return CHARACTER_TYPE.CHARACTER_TYPE_NONE;
    }

    public bool GetActionInProgress()
    {
        return m_actionInProgress;
    }

    public void SetActionInProgress(bool newVal)
    {
        m_actionInProgress = newVal;
    }

    public List<CCharacterStatusEffect> GetStatusEffects()
    {
        return m_currentStatusEffects;
    }

    /// <summary>
    /// Kept ordered by AddStatusEffect. updateStatusEffects reads it on each Update and passes it
    /// to the HUD.
    /// </summary>
    protected List<CCharacterStatusEffect> m_currentStatusEffects = new List<CCharacterStatusEffect>();

    public GENDER GetGender()
    {
        return m_characterData.GetAppearance().GetGender();
    }

    public int GetLevel()
    {
        return (int)m_characterData.m_level;
    }

    internal List<CSkill> m_Skills = new List<CSkill>();

    /// <summary>
    /// Linear search where the first match wins; returns null for an unknown skill.
    /// </summary>
    internal CSkill getSkillForID(int skillID)
    {
        for (int i = 0; i < m_Skills.Count; i++)
        {
            if (m_Skills[i].GetTemplate().GetSkillID() == skillID)
            {
                return m_Skills[i];
            }
        }
        return null;
    }


    /// <summary>
    /// Resets each skill's compiled level to its base level.
    /// </summary>
    internal void ResetAllSkills()
    {
        for (int i = 0; i < m_Skills.Count; i++)
        {
            CSkill temp = (CSkill)m_Skills[i];
            temp.SetCompiledLevel(temp.m_Level);
        }
    }

    public virtual void shouldDrawOverheadSymbol(bool enable)
    {
        m_modelController.m_currentModel.enableFloatyLabelDetails(this, enable);
    }
    public virtual void shouldDrawName(bool enable)
    {
        m_modelController.m_currentModel.enableFloatyLabelText(this, enable);
    }

    /// <summary>
    /// The label scale is 0.2 plus the settings' extra scale on X and Y, while Z stays 1.
    /// </summary>
    public virtual void changeNameSize()
    {
        float scaleTextinc = m_Controller.GetSettings().GetOverHeadTextScale();

        if (m_modelController.m_currentModel.m_floatyLabelObject != null)
        {
            m_modelController.m_currentModel.m_floatyLabelObjectTransform.localScale = new Vector3(0.2f + scaleTextinc, 0.2f + scaleTextinc, 1f);
        }
    }

    /// <summary>
    /// Derives animation choices from the equipped items. The animation subtype is the offhand slot
    /// item's subtype, or 0 when that slot is empty, and it is always requested with force so that
    /// UpdateSubtype applies it again. The main hand slot's subtype goes to SetOffHandType, or -1
    /// when that slot is empty.
    /// </summary>
    internal void SetDetailsForCurrentWeapon()
    {
        CCharacterDetails theDetails = m_characterData.CharacterDetails;
        CInventory theInventory = m_characterData.GetInventory();

        if (theInventory != null && theDetails != null)
        {
            int animationSubType = 0;
            CItem mainHandItem = theInventory.m_EquipedItems[(int)EQUIPMENT_SLOT.EQUIPMENT_SLOT_MAINHAND];
            CItemTemplate mainHandTemplate = null;
            if (mainHandItem != null)
            {
                mainHandTemplate = mainHandItem.m_itemTemplate;
            }
            CItem offHandItem = theInventory.m_EquipedItems[(int)EQUIPMENT_SLOT.EQUIPMENT_SLOT_OFFHAND];
            CItemTemplate offHandTemplate = null;
            if (offHandItem != null)
            {
                offHandTemplate = offHandItem.m_itemTemplate;
            }
            if (offHandItem != null && offHandTemplate != null)
            {
                float theRange = offHandTemplate.getRange();
                if (offHandTemplate.m_subtype == (int)ITEM_SUB_TYPE.ITEM_SUB_TYPE_BOW)
                {
                    if (mainHandItem != null && mainHandTemplate != null)
                    {
                        theRange += mainHandTemplate.getRange();
                    }
                }
                animationSubType = offHandTemplate.m_subtype;
            }

            SetSubType(animationSubType, true);

            if (mainHandTemplate != null)
            {
                SetOffHandType(mainHandTemplate.m_subtype);
            }
            else
            {
                SetOffHandType(-1);
            }
        }
    }

    /// <summary>
    /// Only records the request; UpdateSubtype applies it. An equal value without force cancels any
    /// earlier pending request.
    /// </summary>
    public void SetSubType(int newVal, bool force = false)
    {
        if (newVal != m_animationSubType || force == true)
        {
            m_animationSubTypeChangePending = true;
            m_animationSubTypePending = newVal;
        }
        else
        {
            m_animationSubTypeChangePending = false;
        }
    }

    /// <summary>
    /// Applies a pending subtype once the model is fully loaded and no refresh is waiting. Subtype
    /// 11 hides the offhand out of combat and moves the damage point to 0.579 of the swing. The
    /// floaty label sits at base height × scale × mount factor (1.5, 1.3 or 1) + Y offset + 0.1.
    /// Example: height 2, scale 1, a horse mount and no offset give 3.1. Any interruptible
    /// animation is ended.
    /// </summary>
    public void UpdateSubtype()
    {
        if (m_animationSubTypeChangePending == true && m_modelBase != null && m_modelBase.m_isFullyLoaded == true &&
            m_modelRefreshPending == false)
        {
            if (m_animationSubType != m_animationSubTypePending)
            {
                m_animationSubTypeHasChanged = true;
                m_animationSubType = m_animationSubTypePending;
            }
            if (m_animationSubType == 11)
            {
                if (m_modelController != null)
                {
                    m_modelController.SetHideOffhandOutOfCombat(true);
                }
                m_damageAnimationProgress = 0.579f;
            }
            else
            {
                if (m_modelController != null)
                {
                    m_modelController.SetHideOffhandOutOfCombat(false);
                }
                m_damageAnimationProgress = 0.5f;
            }

            if (m_modelBase != null)
            {
                switch ((ITEM_SUB_TYPE)m_animationSubType)
                {
                    case ITEM_SUB_TYPE.ITEM_SUB_TYPE_MAGIC_CARPET:
                    case ITEM_SUB_TYPE.ITEM_SUB_TYPE_HORSEMOUNT:
                        {
                            m_modelBase.m_floatyLabelOffset = 1.5f;
                        }
                        break;
                    case ITEM_SUB_TYPE.ITEM_SUB_TYPE_BROOM_NOVELTY:
                    case ITEM_SUB_TYPE.ITEM_SUB_TYPE_NOVELTY_DRAGONSTAFF:
                    case ITEM_SUB_TYPE.ITEM_SUB_TYPE_NOVELTY_BATMOUNT:
                    case ITEM_SUB_TYPE.ITEM_SUB_TYPE_NOVELTY_ANGEL_WINGS:
                    case ITEM_SUB_TYPE.ITEM_SUB_TYPE_NOVELTY_EAGLEMOUNT:
                    case ITEM_SUB_TYPE.ITEM_SUB_TYPE_BROOM:
                        {
                            m_modelBase.m_floatyLabelOffset = 1.3f;
                        }
                        break;
                    default:
                        {
                            m_modelBase.m_floatyLabelOffset = 1f;
                        }
                        break;
                }

                float newYOffset = CharacterData.m_baseHeight * CharacterData.GetAppearance().GetScale();
                newYOffset = newYOffset * m_modelBase.m_floatyLabelOffset;
                newYOffset = newYOffset + CharacterData.CharacterYOffset + 0.1f;
                m_modelBase.setFloatyLabelOffset(newYOffset);
            }

            m_animationSubTypeChangePending = false;
            m_animatingInterruptible = false;
        }
    }

    /// <summary>
    /// Reports the pending subtype while one is waiting, so callers see the value that is about to
    /// apply.
    /// </summary>
    public int GetSubType()
    {
        if (m_animationSubTypeChangePending == true)
        {
            return m_animationSubTypePending;
        }
        return m_animationSubType;
    }

    /// <summary>
    /// Skill and item uses share m_pendingAction; m_pendingActionSkill tells UpdateCombat which
    /// lookup to use.
    /// </summary>
    public void SetUpPendingSkill(CCharacter newTarget, int skillID)
    {
        SetPendingAction(skillID);
        SetPendingActionTarget(newTarget);
        m_pendingActionSkill = true;
    }

    public void SetUpUseItem(CCharacter newTarget, int itemServerID)
    {
        SetPendingAction(itemServerID);
        SetPendingActionTarget(newTarget);
        m_pendingActionSkill = false;
    }

    /// <summary>
    /// Back to the "no action" state, with the flag reset to skill.
    /// </summary>
    public void ClearPendingAction()
    {
        SetPendingAction(-1);
        SetPendingActionTarget(null);
        m_pendingActionSkill = true;
    }

    /// <summary>
    /// Called on the target when a killing report is queued, and holds that target's death in
    /// Update for up to five seconds. The time is stamped only when the game is ready; otherwise
    /// the previous stamp is kept.
    /// </summary>
    public void RecievedFinalDamageInfo()
    {
        m_finalDamagePending = true;
        if (CGame.Ready == true)
        {
            m_finalDamageTime = m_Controller.timeSinceAppStarted();
        }
    }

    public void FinalDamageInfoDiscarded()
    {
        m_finalDamagePending = false;
    }

    /// <summary>
    /// Handles a damage report in which this character is the attacker. Queued for the animation:
    /// the player's skill damage whose skill is current or next, attacks and proc skills on the
    /// current attack target, and area skills. Played at once: the player's other skill damage,
    /// attacks on a different target, and every other type. Dropped: duplicate skill reports and
    /// status effects with a negative id.
    /// </summary>
    internal virtual void ReportDamage(int targetID,
                               bool targetIsMob,
                               ATTACK_TYPE attackType,
                               int attackID,
                               int damage,
                               double reportedTime,
                               int targetHealth,
                               CCharacter target, int reaction, int damageID)
    {
        bool discard = false;
        bool discardDamageAndPlay = false;
        CHARACTER_TYPE selfFirepCharacterType = GetCharacterType();

        if (attackType == ATTACK_TYPE.ATTACK_TYPE_SKILL)
        {
            // Other characters' skill use is known only through these reports. The queued damage
            // of their announced next skill plays first unless this report is a duplicate, and
            // then the reported skill starts through UseSkill with the absolute id.
            if (selfFirepCharacterType != CHARACTER_TYPE.CHARACTER_TYPE_PLAYER)
            {
                if (m_nextSkill > -1)
                {
                    bool discardedDueToDup = damagePlayer.CheckForDuplicateDamageReport(attackType, attackID, damage, reportedTime, targetHealth);

                    if (discardedDueToDup == false)
                    {
                        damagePlayer.PlayDamages(ATTACK_TYPE.ATTACK_TYPE_SKILL, m_nextSkill, false, m_nextSkillTarget, true);
                    }
                    else
                    {
                        discard = true;
                    }
                }
                UseSkill(target, Math.Abs(attackID));
                CurrentSkillStatus = CHARACTER_SKILLS_STATUS.CHARACTER_SKILLS_STATUS_SUCCESS;
                // A negative attack id marks a failed skill.
                if (attackID < 0)
                {
                    CurrentSkillStatus = CHARACTER_SKILLS_STATUS.CHARACTER_SKILLS_STATUS_FAILED;
                }
            }
            else
            {
                // if we have started casting the skill, we're a-ok
                if (SkillDamageHasYetToReport(targetID, targetIsMob, attackType, attackID))
                {
                    bool discardedDueToDup = damagePlayer.CheckForDuplicateDamageReport(attackType, attackID, damage, reportedTime, targetHealth);

                    if (discardedDueToDup == true)
                    {
                        discard = true;
                    }
                }
                else
                {
                    discardDamageAndPlay = true;
                }
            }
        }
        else if (attackType == ATTACK_TYPE.ATTACK_TYPE_ATTACK)
        {
            if (GetAttackTarget() != target)
            {
                // now casting something else?
                discardDamageAndPlay = true;
            }
        }
        else if (attackType == ATTACK_TYPE.ATTACK_TYPE_ATTACK_TRIGGERED_SKILL)
        {
            if (GetAttackTarget() != target)
            {
                // now casting something else?
                discardDamageAndPlay = true;
            }
        }
        else if (attackType == ATTACK_TYPE.ATTACK_TYPE_AOE_SKILL)
        {
        }
        else
        {
            // STATUS EFFECT...just send it...we have to send all of them
            discardDamageAndPlay = true;
        }

        if (attackType == ATTACK_TYPE.ATTACK_TYPE_STATUS_EFFECT)
        {
            // a negative id means that it was a skill but it failed!
            if (attackID < 0)
            {
                discard = true;
            }
        }

        if (discard == false)
        {
            CDamageReport theDamage = new CDamageReport(targetID, targetIsMob, attackType, attackID, damage, reportedTime, targetHealth, reaction, (int)m_characterData.m_ServerCharacter_id, GetCharacterType() == CHARACTER_TYPE.CHARACTER_TYPE_MOB, damageID);

            if (discardDamageAndPlay == false)
            {
                // A queued killing blow tells the target to hold its death state until the damage
                // shows.
                if (targetHealth <= 0 && target != null)
                {
                    target.RecievedFinalDamageInfo();
                }
                damagePlayer.PendingDamage.Add(theDamage);
            }
            else
            {
                // Instant damage first goes to the overridable DealWithInstantPlayDamage hook,
                // which is empty here, and is then played with effects off.
                DealWithInstantPlayDamage(theDamage, target);
                damagePlayer.PlayDamage(theDamage, false, target);
            }
        }
    }

    /// <summary>
    /// Shows a report against this character as floating text and reactions. Positive damage uses
    /// the player or enemy damage colour and plays a hit sound, except for mob race 20. The hit
    /// sound is the skill's own when the sound manager maps the attack id, and the generic one
    /// otherwise. Negative damage shows as healing. Reaction text recolours the text, appearing as
    /// a separate entry before the number or alone when there is no number. A zero-health report
    /// clears the pending final damage flag.
    /// </summary>
    public virtual void TakeDamage(CDamageReport theDamage, bool showEffects)
    {
        CHARACTER_TYPE selfFirepCharacterType = GetCharacterType();
        CSpecialHitInfo theInfo = m_Controller.GetSpecialHitInfo();

        bool currentCharacter = (selfFirepCharacterType == CHARACTER_TYPE.CHARACTER_TYPE_PLAYER || selfFirepCharacterType == CHARACTER_TYPE.CHARACTER_TYPE_OTHER_PLAYER);
        int damage = theDamage.GetDamage();
        int health = theDamage.GetTargetHealth();
        if (health <= 0)
        {
            m_finalDamagePending = false;
        }

        ATTACK_TYPE type = theDamage.GetAttackType();
        int attackID = theDamage.GetAttackID();
        int reaction = theDamage.GetReaction();

        string damageFormat = null;
        Color damageColour = Color.white;

        string damageValueText = theInfo.GetDamageTextForReaction(reaction);
        if (damage > 0 && damageValueText != null)
        {
            if (currentCharacter == true)
            {
                damageFormat = CUtilities.CreateFormattedString(damageValueText, Mathf.Abs(damage));
                damageColour = CharacterConstants.HW_PLAYER_DAMAGE_COL;
            }
            else
            {
                damageFormat = CUtilities.CreateFormattedString(damageValueText, Mathf.Abs(damage));
                damageColour = CharacterConstants.HW_ENEMY_DAMAGE_COL;
            }

            if (CGame.Ready == true)
            {
                if (m_characterData.m_mobRace != 20)
                {
                    if (m_Controller.SoundManager.m_skillTosoundHitIDs.ContainsKey(attackID))
                    {
                        int theSoundName = m_Controller.SoundManager.m_skillTosoundHitIDs[attackID];
                        string theSoundFilename = m_Controller.SoundManager.GetFilenameForID(theSoundName);

                        m_Controller.SoundManager.PlaySound(m_modelBase.m_rootObject, theSoundName, theSoundFilename);
                    }
                    else
                    {
                        SoundInfo theSoundInfo = m_Controller.GetSoundInfo(m_modelBase.getSoundObject(), HW_SOUND_EFFECT_ID.HW_SEI_HIT, this.m_characterData.m_mobRace, GetGender(), 0);
                        EventManager.Instance.QueueEvent(m_Controller.GetCHEvent(CelticHeroesEvent.PlaySound, theSoundInfo));
                    }
                }
            }
        }
        else if (damage < 0 && damageValueText != null)
        {
            damageFormat = CUtilities.CreateFormattedString(damageValueText, Mathf.Abs(damage));
            damageColour = currentCharacter ? CharacterConstants.HW_PLAYER_HEALING_COL : CharacterConstants.HW_ENEMY_HEALING_COL;
        }

        string preDamageReactionFormat = null;
        string preDamageText = theInfo.GetPreDamageTextForReaction(reaction);
        if (preDamageText != null)
        {
            damageColour = currentCharacter ? CharacterConstants.HW_PLAYER_REACTION_TEXT_COL : CharacterConstants.HW_ENEMY_REACTION_TEXT_COL;
            if (damageFormat != null)
            {
                preDamageReactionFormat = preDamageText;
            }
            else
            {
                damageFormat = preDamageText;
            }
        }

        string damageImage = null;
        if (CGame.Ready == true && attackID >= 0)
        {
            switch (type)
            {
                case ATTACK_TYPE.ATTACK_TYPE_SKILL:
                case ATTACK_TYPE.ATTACK_TYPE_ATTACK_TRIGGERED_SKILL:
                case ATTACK_TYPE.ATTACK_TYPE_AOE_SKILL:
                    {
                        int skillID = attackID;
                        skillID = Math.Abs(skillID);
                        damageImage = CGame.Instance.GetSkillTemplateManager().getSkillIconFilenameForSkillID(skillID);
                    }
                    break;
                case ATTACK_TYPE.ATTACK_TYPE_STATUS_EFFECT:
                    {
                        int statusEffectID = Math.Abs(attackID);
                        CStatusEffectInfo theInfow = CGame.Instance.GetStatusManager().GetStatusEffectInfoForID(statusEffectID);
                        if (theInfow != null)
                        {
                            int iconID = theInfow.m_iconID;
                            damageImage = CGame.Instance.GetSkillTemplateManager().getSkillIconFilenameForIconID(iconID);
                        }
                    }
                    break;
            }
        }

        if (damageFormat != null)
        {
            if (preDamageReactionFormat != null)
            {
                damagePlayer.AddNewDamageText(preDamageReactionFormat, damageColour, null, theDamage.GetCasterID(), theDamage.GetDamageID());
            }
            damagePlayer.AddNewDamageText(damageFormat, damageColour, damageImage, theDamage.GetCasterID(), theDamage.GetDamageID());
        }


        // Hit reactions: an interruptible reaction animation plays only when no animation runs and
        // the character is alive, and the reaction sound plays whenever the character is alive.
        if (CGame.Ready == true && showEffects == true)
        {
            if (m_isAnimating == false && m_animatingInterruptible == false && m_modelController != null)
            {
                if (m_behaviourState != CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_DEAD && showEffects == true)
                {
                    int animationNumber = theInfo.GetAnimationNumForReaction(reaction);
                    if (animationNumber >= 0)
                    {
                        startInteruptableAnimation(animationNumber);
                    }
                }
            }
            if (m_behaviourState != CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_DEAD && showEffects == true)
            {
                HW_SOUND_EFFECT_ID reactionSound = theInfo.GetSoundEffectForReaction(reaction);
                if (reactionSound >= 0)
                {
                    SoundInfo soundInfo = m_Controller.GetSoundInfo(m_modelBase.getSoundObject(), reactionSound, m_characterData.m_mobRace, GetGender(), 0);
                    EventManager.Instance.QueueEvent(m_Controller.GetCHEvent(CelticHeroesEvent.PlaySound, soundInfo));
                }
            }
        }
    }

    /// <summary>
    /// Returns the first queued report of the given type against the target; attack and proc-skill
    /// reports match any attack id. With removeOnDiscovery the match is also removed. A null target
    /// gives null.
    /// </summary>
    public CDamageReport GetDamageOfType(ATTACK_TYPE type, int attackID, CCharacter target, bool removeOnDiscovery)
    {
        CDamageReport reportFound = null;

        if (target == null)
        {
            return reportFound;
        }

        CHARACTER_TYPE targetType = target.GetCharacterType();
        bool targetIsMob = targetType == CHARACTER_TYPE.CHARACTER_TYPE_MOB;
        int targetID = (int)target.CharacterData.m_ServerCharacter_id;

        for (int i = 0; i < damagePlayer.PendingDamage.Count && reportFound == null; i++)
        {
            bool deleteReport = false;
            CDamageReport checkReport = damagePlayer.PendingDamage[i];
            if (checkReport != null)
            {
                if (checkReport.GetAttackType() == type && checkReport.GetTargetIsMob() == targetIsMob && checkReport.GetTargetID() == targetID)
                {
                    if (type == ATTACK_TYPE.ATTACK_TYPE_ATTACK || type == ATTACK_TYPE.ATTACK_TYPE_ATTACK_TRIGGERED_SKILL || (checkReport.GetAttackID() == attackID))
                    {
                        reportFound = damagePlayer.PendingDamage[i];
                        if (removeOnDiscovery == true)
                        {
                            deleteReport = true;
                        }
                    }
                }
            }

            if (deleteReport == true)
            {
                damagePlayer.PendingDamage.RemoveAt(i);
                i--;
            }
        }

        return reportFound;
    }

    /// <summary>
    /// Removes every queued report with this damage id on the given target, walking backwards so
    /// that removals do not skip entries. Returns whether any report was removed.
    /// </summary>
    public bool AttemptToCancelDamage(bool targetIsMob, int targetID, int damageID)
    {
        bool cancelSucceded = false;

        for (int i = damagePlayer.PendingDamage.Count - 1; i >= 0; i--)
        {
            CDamageReport checkReport = damagePlayer.PendingDamage[i];
            if (checkReport != null && checkReport.GetDamageID() == damageID)
            {
                if (checkReport.GetTargetIsMob() == targetIsMob && checkReport.GetTargetID() == targetID)
                {
                    damagePlayer.PendingDamage.RemoveAt(i);
                    cancelSucceded = true;
                }
            }
        }
        return cancelSucceded;
    }

    internal void PullDamageFromDisplay(int casterID, int damageID)
    {
        damagePlayer.PullDamageFromDisplay(casterID, damageID);
    }

    /// <summary>
    /// Flushes queued attack and proc-skill reports on one target, playing them first when asked,
    /// and drops null entries. The target is found from its id when not given; otherwise its id and
    /// mob flag are taken from it. Returns only the result of the last played report.
    /// </summary>
    public bool RemoveAllAttacksOnTarget(bool playOnDiscovery, bool showEffects, bool targetIsMob, int targetID, CCharacter target)
    {
        if (target == null)
        {
            if (CGame.Ready == true)
            {
                bool isMob = targetIsMob;
                target = CGame.Instance.GetCharacterForID(targetID, isMob);
            }
        }
        else
        {
            targetID = (int)target.CharacterData.m_ServerCharacter_id;
            CHARACTER_TYPE targetType = target.GetCharacterType();
            targetIsMob = targetType == CHARACTER_TYPE.CHARACTER_TYPE_MOB;
        }

        bool damageSucceded = false;
        for (int i = 0; i < damagePlayer.PendingDamage.Count; i++)
        {
            bool deleteReport = false;
            CDamageReport checkReport = damagePlayer.PendingDamage[i];
            if (checkReport != null)
            {
                if (checkReport.GetAttackType() == ATTACK_TYPE.ATTACK_TYPE_ATTACK || checkReport.GetAttackType() == ATTACK_TYPE.ATTACK_TYPE_ATTACK_TRIGGERED_SKILL)
                {
                    if (checkReport.GetTargetIsMob() == targetIsMob && checkReport.GetTargetID() == targetID)
                    {
                        if (playOnDiscovery == true)
                        {
                            damageSucceded = damagePlayer.PlayDamage(checkReport, showEffects, target);

                        }
                        deleteReport = true;
                    }
                }
            }
            else
            {
                deleteReport = true;
            }

            if (deleteReport == true)
            {
                damagePlayer.PendingDamage.RemoveAt(i);
                i--;
            }
        }
        return damageSucceded;
    }

    /// <summary>
    /// Drops, without playing, every queued report of any type on the target along with every null
    /// entry. Always returns false.
    /// </summary>
    public bool RemoveAllDamagesOnTarget(CCharacter target)
    {
        if (target == null)
        {
            return false;
        }
        int targetID = (int)target.CharacterData.m_ServerCharacter_id;
        CHARACTER_TYPE targetType = target.GetCharacterType();
        bool targetIsMob = targetType == CHARACTER_TYPE.CHARACTER_TYPE_MOB;

        for (int i = 0; i < damagePlayer.PendingDamage.Count; i++)
        {
            bool deleteReport = false;
            CDamageReport checkReport = damagePlayer.PendingDamage[i];
            if (checkReport != null)
            {
                if (checkReport.GetTargetIsMob() == targetIsMob && checkReport.GetTargetID() == targetID)
                {
                    deleteReport = true;
                }
            }
            else
            {
                deleteReport = true;
            }

            if (deleteReport == true)
            {
                damagePlayer.PendingDamage.RemoveAt(i);
                i--;
            }
        }

        return false;
    }

    /// <summary>
    /// Flushes queued attack and proc-skill reports aimed at anyone other than the given target.
    /// They are played when asked. Otherwise they are dropped, and a dropped killing blow tells its
    /// target to stop holding its death.
    /// </summary>
    public bool RemoveAllAttacksOnEntityOtherThanTarget(bool playOnDiscovery, bool showEffects, bool targetIsMob, int targetID, CCharacter target)
    {
        if (target != null)
        {
            targetID = (int)target.CharacterData.m_ServerCharacter_id;
            CHARACTER_TYPE targetType = target.GetCharacterType();
            targetIsMob = targetType == CHARACTER_TYPE.CHARACTER_TYPE_MOB;
        }

        bool returnVal = false;

        for (int i = 0; i < damagePlayer.PendingDamage.Count; i++)
        {
            bool deleteReport = false;
            CDamageReport checkReport = damagePlayer.PendingDamage[i];
            if (checkReport != null)
            {
                if (checkReport.GetAttackType() == ATTACK_TYPE.ATTACK_TYPE_ATTACK || checkReport.GetAttackType() == ATTACK_TYPE.ATTACK_TYPE_ATTACK_TRIGGERED_SKILL)
                {
                    if (checkReport.GetTargetIsMob() != targetIsMob || checkReport.GetTargetID() != targetID)
                    {
                        if (playOnDiscovery == true)
                        {
                            returnVal = damagePlayer.PlayDamage(checkReport, showEffects, null);
                        }
                        else
                        {
                            //a. forbid target from getting more info
                            int enemyHealth = checkReport.GetTargetHealth();
                            //b. if it's dead, nuke it
                            if (enemyHealth <= 0)
                            {
                                if (CGame.Ready == true)
                                {
                                    CCharacter actualTarget = CGame.Instance.GetCharacterForID(checkReport.GetTargetID(), checkReport.GetTargetIsMob());
                                    if (actualTarget != null)
                                    {
                                        actualTarget.FinalDamageInfoDiscarded();
                                    }
                                }
                            }
                        }
                        deleteReport = true;
                    }
                }
            }
            else
            {
                deleteReport = true;
            }

            if (deleteReport == true)
            {
                damagePlayer.PendingDamage.RemoveAt(i);
                i--;
            }
        }
        return returnVal;
    }

    /// <summary>
    /// Removes null entries from the queue.
    /// </summary>
    private void CheckPendingDamageValues()
    {
        for (int i = 0; i < damagePlayer.PendingDamage.Count; i++)
        {
            bool deleteReport = false;
            CDamageReport checkReport = damagePlayer.PendingDamage[i];
            if (checkReport == null)
            {
                deleteReport = true;
            }

            if (deleteReport == true)
            {
                damagePlayer.PendingDamage[i] = null;
                damagePlayer.PendingDamage.Remove(damagePlayer.PendingDamage[i]);
                i--;
            }
        }
    }

    /// <summary>
    /// Handles reports whose reported time is more than maxTimeAlive seconds before
    /// timeSinceAppStarted. They are played when asked; otherwise they are dropped, with the same
    /// death release as above. Example with 5: a report stamped at 100 s is handled at 105.1 s.
    /// Does nothing before the game is ready.
    /// </summary>
    private void PlayTimedOutDamages(double maxTimeAlive, bool playOnDiscovery, bool showEffects)
    {
        if (CGame.Ready == false)
        {
            return;
        }

        double timeNow = m_Controller.timeSinceAppStarted();

        //Play out of time damages
        bool discardMatches = false;
        for (int i = 0; i < damagePlayer.PendingDamage.Count && discardMatches == false; i++)
        {
            bool deleteReport = false;
            CDamageReport checkReport = damagePlayer.PendingDamage[i];
            if (checkReport != null)
            {
                double targetTime = checkReport.GetTimeReported();
                double theDif = (timeNow - targetTime);

                if (theDif > maxTimeAlive)
                {
                    deleteReport = true;
                    if (playOnDiscovery == true)
                    {
                        damagePlayer.PlayDamage(checkReport, showEffects, null);
                    }
                    else
                    {
                        int targetHealth = checkReport.GetTargetHealth();
                        if (targetHealth <= 0)
                        {
                            CCharacter target = CGame.Instance.GetCharacterForID(checkReport.GetTargetID(), checkReport.GetTargetIsMob());
                            if (target != null)
                            {
                                target.FinalDamageInfoDiscarded();
                            }
                        }
                    }
                }
            }
            else
            {
                deleteReport = true;
            }

            if (deleteReport == true)
            {
                damagePlayer.PendingDamage[i] = null;
                damagePlayer.PendingDamage.Remove(damagePlayer.PendingDamage[i]);
                i--;
            }
        }
    }

    /// <summary>
    /// Plays reports older than five seconds without hit effects, drops null entries and restamps
    /// the check time that Update compares against.
    /// </summary>
    private void CleanUpPendingDamage()
    {
        PlayTimedOutDamages(5, true, false);
        CheckPendingDamageValues();
        if (CGame.Ready == true)
        {
            m_timeOfLastPendingDamageCheck = m_Controller.timeSinceAppStarted();
        }
    }

    /// <summary>
    /// Plays the queued damage of this type and id on the target once its visual effect finishes.
    /// Attacks then try a proc skill and end the finishing blow. The last PlayDamages argument is
    /// true only for types other than attacks and proc skills.
    /// </summary>
    public virtual void EffectCompletionNotification(ATTACK_TYPE attackType, int attackID, int targetID, bool targetIsMob)
    {
        if (attackType == ATTACK_TYPE.ATTACK_TYPE_ATTACK)
        {	// play pending play damages
            damagePlayer.PlayDamages(attackType, attackID, targetIsMob, targetID, true, false);
            AttemptToPlayProcSkill();
            if (m_finishingBlowTarget != null)
            {
                SetFinishingBlowTarget(null);
            }
        }
        else if (attackType == ATTACK_TYPE.ATTACK_TYPE_ATTACK_TRIGGERED_SKILL)
        {
            damagePlayer.PlayDamages(attackType, attackID, targetIsMob, targetID, true, false);
        }
        else
        {	// play pending play damages
            damagePlayer.PlayDamages(attackType, attackID, targetIsMob, targetID, true, true);
        }
    }

    public virtual void DealWithInstantPlayDamage(CDamageReport theDamage, CCharacter target)
    {
    }

    /// <summary>
    /// Clears the attack and character target slots that point at the dead entity, resetting the
    /// selection only for the local player. It then plays out, without effects, all queued skill,
    /// area skill, attack and proc reports on it.
    /// </summary>
    public void ReactToEntityDeath(CCharacter deadEntity)
    {
        if (m_attackTarget == deadEntity)
        {
            SetAttackTarget(null);
            m_theCombatManager.StopAttacking(this);
            m_attacking = false;
        }
        if (m_characterTarget == deadEntity)
        {
            SetCharacterTarget(null);
            if (GetCharacterType() == CHARACTER_TYPE.CHARACTER_TYPE_PLAYER && CGame.Ready == true)
            {
                CGame.Instance.ResetSelection();
            }
        }
        if (deadEntity != null)
        {
            RemoveAllSkillsOnTarget(true, false, deadEntity.GetCharacterType() == CHARACTER_TYPE.CHARACTER_TYPE_MOB, (int)deadEntity.CharacterData.m_ServerCharacter_id, deadEntity);
            RemoveAllAttacksOnTarget(true, false, deadEntity.GetCharacterType() == CHARACTER_TYPE.CHARACTER_TYPE_MOB, (int)deadEntity.CharacterData.m_ServerCharacter_id, deadEntity);
        }
    }

    /// <summary>
    /// Works like RemoveAllAttacksOnTarget for skill and area skill reports, including the killing
    /// blow release when they are not played.
    /// </summary>
    private void RemoveAllSkillsOnTarget(bool playOnDiscovery, bool showEffects, bool targetIsMob, int targetID, CCharacter target)
    {
        if (target == null)
        {
            if (CGame.Ready == true)
            {
                bool isMob = targetIsMob;
                target = CGame.Instance.GetCharacterForID(targetID, isMob);
            }
        }
        else
        {
            targetID = (int)target.CharacterData.m_ServerCharacter_id;
            CHARACTER_TYPE targetType = target.GetCharacterType();
            targetIsMob = targetType == CHARACTER_TYPE.CHARACTER_TYPE_MOB;
        }

        bool damageSucceded = false;
        for (int i = 0; i < damagePlayer.PendingDamage.Count; i++)
        {
            bool deleteReport = false;
            CDamageReport checkReport = damagePlayer.PendingDamage[i];
            if (checkReport != null)
            {
                if (checkReport.GetAttackType() == ATTACK_TYPE.ATTACK_TYPE_SKILL || checkReport.GetAttackType() == ATTACK_TYPE.ATTACK_TYPE_AOE_SKILL)
                {
                    if (checkReport.GetTargetIsMob() == targetIsMob && checkReport.GetTargetID() == targetID)
                    {
                        if (playOnDiscovery == true)
                        {
                            damageSucceded = damagePlayer.PlayDamage(checkReport, showEffects, target);
                        }
                        else
                        {
                            //a. forbid target from getting more info
                            int enemyHealth = checkReport.GetTargetHealth();
                            //b. if it's dead, nuke it
                            if (enemyHealth <= 0)
                            {
                                if (CGame.Ready == true)
                                {
                                    CCharacter actualTarget = CGame.Instance.GetCharacterForID(checkReport.GetTargetID(), checkReport.GetTargetIsMob());
                                    if (actualTarget != null)
                                    {
                                        actualTarget.FinalDamageInfoDiscarded();
                                    }
                                }
                            }
                        }
                        deleteReport = true;
                    }
                }
            }
            else
            {
                deleteReport = true;
            }

            if (deleteReport == true)
            {
                damagePlayer.PendingDamage.RemoveAt(i);
                i--;
            }
        }
    }

    /// <summary>
    /// Enables a secondary attack subtype equal to the given type only when the type is not 0, the
    /// model has that attack, and the current animation subtype is not 10. Otherwise the secondary
    /// attack stays at -1.
    /// </summary>
    public void SetOffHandType(int offHandType)
    {
        m_offhandSubType = offHandType;

        // if we don't have a third anim for each type, don't include it
        m_animationSecondaryAttackType = -1;

        if (m_modelController != null && offHandType != 0)
        {
            if (m_modelController.AttackIsAvailable(offHandType) && m_animationSubType != 10)
            {
                m_animationSecondaryAttackType = offHandType;
            }
        }
    }

    public void UpdateScale()
    {
        if (m_modelController != null)
        {
            m_modelController.m_scale = m_characterData.GetAppearance().GetScale();
        }
    }

    /// <summary>
    /// Spawns a combat splash on the body, between half and five sixths of the scaled height,
    /// pulled toward the camera by one forward vector. Example: height 2, scale 1 and radius 1 give
    /// a low point of 1 and a band of 0.667. Horizontal offsets are 0–0.49 minus 0.25, and height
    /// adds 0–0.65 plus a quarter of the splash scale. Ranges below one hundredth become 1 so that
    /// Next gets a positive bound.
    /// </summary>
    internal void addSplash(string splashTexture, float scale, float duration, bool randomisePosition)
    {
        float baseHeight = (m_characterData.m_baseHeight * m_characterData.GetAppearance().GetScale());

        float radiusByTwo = m_radius / 2;
        float lowPoint = baseHeight / 2;

        float highPoint = lowPoint + (baseHeight / 3);
        float difference = highPoint - lowPoint;

        float randomX = 0;
        float randomY = 0;
        float randomZ = 0;

        if (randomisePosition == true)
        {
            int intToRandomNumbers = (int)(radiusByTwo * 100);

            int intToRandomNumbersForY = (int)(difference * 100);

            if (intToRandomNumbers <= 0)
            {
                intToRandomNumbers = 1;
            }

            if (intToRandomNumbersForY <= 0)
            {
                intToRandomNumbersForY = 1;
            }

            randomX = ((CommonValues.m_rand.Next(intToRandomNumbers) / 100f) - (radiusByTwo / 2));
            randomY = ((CommonValues.m_rand.Next(intToRandomNumbers) / 100f) - (radiusByTwo / 2));
            randomZ = ((CommonValues.m_rand.Next(intToRandomNumbersForY) / 100f));
        }

        Vector3 theDamagePos = m_position + new Vector3(randomX, lowPoint + randomZ + (scale / 4), randomY) + (CGame.Instance.GetForwardVector() * -1f);
        Color stringColour = new Color(1f, 1f, 1f, 1f);
        CCombatSplash newSplash = new CCombatSplash(splashTexture,
                                stringColour,
                                theDamagePos,
                                scale,
                                duration,
                                CGame.Instance,
                                new Vector3(0, 0, 0));
        damagePlayer.CombatSplashes.Add(newSplash);
    }

    protected virtual void UpdateDamageText(CGame theGame, float timeSinceLastUpdate)
    {
        damagePlayer.UpdateDamageText(theGame, timeSinceLastUpdate);
    }

    /// <summary>
    /// True when the reported skill is the current or next skill. ReportDamage uses this to queue
    /// the player's skill damage instead of playing it at once.
    /// </summary>
    public virtual bool SkillDamageHasYetToReport(int targetID, bool targetIsMob, ATTACK_TYPE attackType, int attackID)
    {
        //damage from skills of this type is used because the type is skill
        // but, in this entity, the current skill has yet to complete
        return (m_currentSkill == attackID || m_nextSkill == attackID);
    }

    /// <summary>
    /// Cancels only a plain first attack animation while no skill target is set; clearing the flags
    /// lets a skill start at once.
    /// </summary>
    public void CancelCurrentAttack()
    {
        if (m_currentSkillTarget == null && m_modelController != null && m_modelController.GetAnimation() == BASIC_ANIMATIONS.BASIC_ANIMATIONS_ATTACK1)
        {
            m_isAnimating = false;
            m_animatingInterruptible = false;
            m_actionInProgress = false;
        }
    }

    /// <summary>
    /// Returns 0 for -1 and for unknown abilities, otherwise the first matching ability's combined
    /// level.
    /// </summary>
    public double GetCombinedAbilityLevel(int abilityID)
    {
        if (abilityID == -1)
        {
            return 0;
        }
        for (int i = 0; i < m_characterData.m_abilityList.Count; i++)
        {
            if (abilityID == m_characterData.m_abilityList[i].m_ability_id)
            {
                return m_characterData.m_abilityList[i].m_combinedLevel;
            }
        }
        return 0;
    }

    public float GetAttackSpeed()
    {
        if (m_characterData != null && m_characterData.CharacterDetails != null)
        {
            return (m_characterData.CharacterDetails.GetAttackSpeed());
        }

        return 0f;
    }

    public bool GetInCombat()
    {
        return m_inCombat;
    }

    public void SetInCombat(bool newVal)
    {
        m_inCombat = newVal;
    }

    /// <summary>
    /// Base characters are only in a party with themselves.
    /// </summary>
    internal virtual bool IsInPartyWith(CCharacter otherCharacter)
    {
        if (otherCharacter == this)
        {
            return true;
        }
        return false;
    }

    internal void addSkill(CSkill skill)
    {
        m_Skills.Add(skill);
    }

    internal void clearSkills()
    {
        m_Skills.Clear();
    }

    /// <summary>
    /// True for the broom, carpet and flying novelty subtypes listed here. Footsteps and player
    /// animation speed depend on it.
    /// </summary>
    private bool isOnFlyingMount()
    {
        if (m_animationSubType == (int)ITEM_SUB_TYPE.ITEM_SUB_TYPE_BROOM ||
           m_animationSubType == (int)ITEM_SUB_TYPE.ITEM_SUB_TYPE_MAGIC_CARPET ||
           m_animationSubType == (int)ITEM_SUB_TYPE.ITEM_SUB_TYPE_NOVELTY_DRAGONSTAFF ||
           m_animationSubType == (int)ITEM_SUB_TYPE.ITEM_SUB_TYPE_NOVELTY_EAGLEMOUNT ||
           m_animationSubType == (int)ITEM_SUB_TYPE.ITEM_SUB_TYPE_BROOM_NOVELTY ||
           m_animationSubType == (int)ITEM_SUB_TYPE.ITEM_SUB_TYPE_NOVELTY_BATMOUNT ||
           m_animationSubType == (int)ITEM_SUB_TYPE.ITEM_SUB_TYPE_NOVELTY_GRIFFINMOUNT ||
           m_animationSubType == (int)ITEM_SUB_TYPE.ITEM_SUB_TYPE_NOVELTY_ANGEL_WINGS)
        {
            return true;
        }
        return false;
    }

    protected void checkPlayFootsteps()
    {
        footStepTracker.UpdateFootsteps(isOnFlyingMount());
    }

    /// <summary>
    /// Keeps unexpired effects ordered by expiry, latest first. The new effect goes before the
    /// first unexpired effect that expires sooner, or before the first unexpired effect at all when
    /// its own expiry has already passed; otherwise it is appended. Example: with existing expiries
    /// now+30 and now+10, a new now+20 lands between them. Expired entries are passed over.
    /// </summary>
    internal void AddStatusEffect(CStatusEffectInfo statusEffectTemplate, CStatusEffectLevel newStatusEffect, double expiryTime, float casterAbilityLevel, float statModifer)
    {
        CCharacterStatusEffect newEffect = new CCharacterStatusEffect(statusEffectTemplate, newStatusEffect, expiryTime, casterAbilityLevel, statModifer);
        bool added = false;
        for (int i = 0; i < m_currentStatusEffects.Count; i++)
        {
            if (m_currentStatusEffects[i].GetExpiryTime() - NetTime.Now >= 0)
            {
                if (expiryTime - NetTime.Now < 0)
                {
                    // if child is perma and new is not, put ours at the front
                    m_currentStatusEffects.Insert(i, newEffect);
                    added = true;
                    break;
                }
                else
                {
                    if (expiryTime > m_currentStatusEffects[i].GetExpiryTime())
                    {
                        m_currentStatusEffects.Insert(i, newEffect);
                        added = true;
                        break;
                    }
                }
            }
        }

        if (added == false)
        {
            m_currentStatusEffects.Add(newEffect);
        }
    }

    internal void ClearStatusEffects()
    {
        m_currentStatusEffects.Clear();
    }

    /// <summary>
    /// Turns the effects into model state: tint, frozen and playing dead. Tints are overwritten in
    /// list order, so the last matching effect wins, except that hide polytype only tints when no
    /// earlier invisibility or freeze was seen. Frozen blocks movement and attacks. Playing dead is
    /// announced to all entities on every Update while it lasts. The list then goes to the player's
    /// HUD, or to the target HUD when the player has this character selected.
    /// </summary>
    internal virtual void updateStatusEffects()
    {
        Color tintColour = Color.white;
        bool invisibility = false;
        bool frozen = false;
        bool playingDead = false;
        for (int i = 0; i < m_currentStatusEffects.Count; i++)
        {
            int statusEffect = m_currentStatusEffects[i].m_statusEffectTemplate.m_effectType;
            switch (statusEffect)
            {
                case (int)STATUS_EFFECT_TYPE.STATUS_EFFECT_TYPE_INVISIBILITY:
                {
                    tintColour = new Color(0.5f, 0.5f, 0.5f, 0.25f);
                    invisibility = true;
                } break;
                case (int)STATUS_EFFECT_TYPE.STATUS_EFFECT_TYPE_ELIXIR_OF_INVISIBILITY:
                {
                    tintColour = new Color(0.8f, 0.8f, 0.8f, 0.25f);
                    invisibility = true;
                } break;
                case (int)STATUS_EFFECT_TYPE.STATUS_EFFECT_TYPE_HIDE_POLYTYPE:
                {
                    if (invisibility == false && frozen == false)
                    {
                        tintColour = new Color(0.93f, 0.93f, 0.93f, 0.8f);
                    }
                }
                break;
                case (int)STATUS_EFFECT_TYPE.STATUS_EFFECT_TYPE_ICED:
                {
                    tintColour = new Color(0.7f, 0.7f, 1f, 0.5f);
                    frozen = true;
                } break;
                case (int)STATUS_EFFECT_TYPE.STATUS_EFFECT_TYPE_FREEZE:
                {
                    frozen = true;
                }
                break;
                case (int)STATUS_EFFECT_TYPE.STATUS_EFFECT_TYPE_PLAY_DEAD:
                {
                    playingDead = true;
                    if (CGame.Ready)
                    {
                        CGame.Instance.InformAllEntitiesOfPlayingDead(this, m_currentStatusEffects[i]);
                    }
                }
                break;
            }
        }

        if (m_modelController != null)
        {
            m_modelController.TintColour = tintColour;
            m_modelController.Frozen = frozen;
            m_modelController.m_playingDead = playingDead;
        }

        if (m_Controller != null && CGame.Ready)
        {
            if (GetCharacterType() == CHARACTER_TYPE.CHARACTER_TYPE_PLAYER)
            {
                CGame.GameHUD.playerStatus.m_playerStatusEffects.UpdateStatusEffects(m_currentStatusEffects);
            }
            else
            {
                if (CGame.Ready)
                {
                    CCharacter player = CGame.ThePlayer;
                    CCharacter targeted = player.GetCharacterTarget();
                    if (targeted == this)
                    {
                        CGame.GameHUD.npcStatus.m_targetStatusEffects.UpdateStatusEffects(m_currentStatusEffects);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Drops the playing-dead character as character target when this character's level is at or
    /// below the effect's unmodified level, matching SetCharacterTarget's rule. The local player
    /// also loses the selection.
    /// </summary>
    internal void ReactToPlayDead(CCharacter deadEntity, CCharacterStatusEffect theEffect)
    {
        if (m_characterTarget == deadEntity && this.GetLevel() <= theEffect.GetEffectLevel().getUnModifiedAmount())
        {
            SetCharacterTarget(null);
            if (GetCharacterType() == CHARACTER_TYPE.CHARACTER_TYPE_PLAYER && CGame.Ready == true)
            {
                CGame.Instance.ResetSelection();
            }
        }
    }
}
