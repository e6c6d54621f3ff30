using UnityEngine;
using Assets.Engine.Enums;
using Assets.Main.HUD;

/// <summary>
/// A mob or NPC in the zone. The server gives it a destination and the server time it should get
/// there; each update it walks towards that point at the speed needed to arrive on time, then
/// turns to the orientation it was given.
/// </summary>
internal class CNonPlayerCharacter : CCharacter
{
    private int m_monsterID;
    private CActor m_actor;
    private int m_lockStatus;
    private ConversationHUD m_convoHud;
    private CDeathReport m_deathReport;

    private Vector3 m_destination;
    private double m_destinationTime;
    private Vector2 m_desiredOrientation;
    private bool m_hasDesiredOrientation;

    internal CBasicNPC m_basicNPC;
    internal float m_aggroRange;
    internal int m_missile_id = -1;
    internal double m_missile_speed;

    /// <summary>
    /// Seconds since the mob last reached or was given a patrol point.
    /// </summary>
    internal float m_timeSinceLastPoint;

    internal CNonPlayerCharacter(CController controller, int monsterID) : base(controller)
    {
        m_monsterID = monsterID;
        m_destination = GetPos();
    }

    public override CHARACTER_TYPE GetCharacterType()
    {
        return CHARACTER_TYPE.CHARACTER_TYPE_MOB;
    }

    /// <summary>
    /// The model is selected as an NPC: its actor decides what the action button does with it.
    /// </summary>
    internal override void LoadModel(GameObject parent, CResourceManager resourceManager, CHARACTER_TYPE characterType, CBGLoadingTask.Priority priority)
    {
        base.LoadModel(parent, resourceManager, characterType, priority);
        m_modelController.SetEntityType(C3DEntity.ENTITY_TYPE.ENTITY_NPC);
    }

    internal int getMonsterID()
    {
        return m_monsterID;
    }

    internal CActor GetActor()
    {
        return m_actor;
    }

    internal void SetActor(CActor actor)
    {
        m_actor = actor;
    }

    /// <summary>
    /// The server's opinion of the player carried by the actor (below 50 hostile).
    /// </summary>
    public override int GetOpinionOf(CCharacter otherCharacter)
    {
        return m_actor != null ? m_actor.GetOpinion() : base.GetOpinionOf(otherCharacter);
    }

    /// <summary>
    /// The server's target lock state of this mob, read as a TargetLockType.
    /// </summary>
    internal int GetLockStatus()
    {
        return m_lockStatus;
    }

    internal void SetLockStatus(int lockStatus)
    {
        m_lockStatus = lockStatus;
    }

    internal void SetAggroRange(float aggroRange)
    {
        m_aggroRange = aggroRange;
    }

    /// <summary>
    /// The conversation this NPC is in, or null when it is not talking.
    /// </summary>
    internal void SetConvoHud(ConversationHUD convoHud)
    {
        m_convoHud = convoHud;
    }

    /// <summary>
    /// The kill message is shown when the mob dies, or at once if it is already dead.
    /// </summary>
    internal void SetDeathReport(CDeathReport deathReport)
    {
        m_deathReport = deathReport;
        if (m_behaviourState == CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_DEAD)
        {
            PlayDeathReport();
        }
    }

    protected override void JustDied()
    {
        base.JustDied();
        PlayDeathReport();
    }

    private void PlayDeathReport()
    {
        if (m_deathReport != null && CGame.Instance != null)
        {
            CGame.Instance.PlayMobDeathReport(m_deathReport);
        }
        m_deathReport = null;
    }

    internal void SetDestination(Vector3 destination, Vector2 direction, double arrivalTime)
    {
        m_destination = destination;
        m_destinationTime = arrivalTime;
        m_timeSinceLastPoint = 0f;
        if (direction.sqrMagnitude > 0f)
        {
            SetDirection(direction.x, direction.y);
        }
    }

    /// <summary>
    /// The direction to face once the destination is reached.
    /// </summary>
    internal void SetDesiredOrientation(Vector2 orientation)
    {
        m_desiredOrientation = orientation;
        m_hasDesiredOrientation = true;
    }

    public override void Update(CGame theGame, float timeSinceLastMove)
    {
        m_timeSinceLastPoint += timeSinceLastMove;
        if (m_behaviourState != CHARACTER_BEHAVIOUR_STATE.CHARACTER_BEHAVIOUR_STATE_DEAD)
        {
            SteerToDestination(timeSinceLastMove);
        }
        base.Update(theGame, timeSinceLastMove);
        Move(theGame, timeSinceLastMove);
    }

    /// <summary>
    /// Sets direction and speed so the mob reaches the destination at the given server time; with
    /// that time passed it goes at full speed. Within 0.1 of the point it stops and turns.
    /// </summary>
    private void SteerToDestination(float timeSinceLastMove)
    {
        Vector3 pos = GetPos();
        Vector2 toDestination = new Vector2(m_destination.x - pos.x, m_destination.z - pos.z);
        float distance = toDestination.magnitude;

        if (distance <= 0.1f || timeSinceLastMove <= 0f)
        {
            SetMovementSpeed(0f);
            if (m_hasDesiredOrientation)
            {
                SetDirection(m_desiredOrientation.x, m_desiredOrientation.y);
                m_hasDesiredOrientation = false;
            }
            return;
        }

        float maxSpeed = CharacterData.CharacterDetails.GetMaxSpeed();
        float speed = maxSpeed;
        double timeLeft = m_destinationTime - m_Controller.m_networkManager.getServerTime();
        if (timeLeft > 0)
        {
            speed = (float)(distance / timeLeft);
        }
        if (speed * timeSinceLastMove > distance)
        {
            speed = distance / timeSinceLastMove;
        }

        SetDirection(toDestination.x, toDestination.y);
        SetMovementSpeed(maxSpeed > 0f ? speed / maxSpeed * 100f : 0f);
    }
}
