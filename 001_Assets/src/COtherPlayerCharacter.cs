/*
 * Places another player from server position updates. setDestination stores the target point, the
 * facing and the arrival server time, or snaps the character there at once. Move reads those
 * stored values every frame to choose a direction and a speed, then hands the actual stepping to
 * the base class.
 */
using UnityEngine;
using Assets.Engine.Enums;

/// <summary>
/// Another player in the zone. Position updates give the place and the server time it is reached;
/// each move walks it there at the speed needed, or puts it there at once for a correction (time 0)
/// or a jump of more than 20.
/// </summary>
internal class COtherPlayerCharacter : CCharacter
{
    internal HW_PC_CONNECTION_TO_PLAYER m_connectionToPlayer = HW_PC_CONNECTION_TO_PLAYER.HW_PC_CONNECTION_TO_PLAYER_NONE;
    internal bool m_lagging;

    internal Vector3 m_DesiredDestination;
    internal Vector2 m_DesiredOrientation;
    private double m_destinationTime;
    private bool m_isFlying;

    internal COtherPlayerCharacter(CController controller) : base(controller)
    {
    }

    public override CHARACTER_TYPE GetCharacterType()
    {
        return CHARACTER_TYPE.CHARACTER_TYPE_OTHER_PLAYER;
    }

    internal void SetConnectionToPlayer(HW_PC_CONNECTION_TO_PLAYER connection)
    {
        m_connectionToPlayer = connection;
    }

    internal void SetLagging(bool lagging)
    {
        m_lagging = lagging;
    }

    internal void setDestination(Vector3 destination, Vector2 orientation, bool isFlying, double serverTime)
    {
        m_DesiredDestination = destination;
        m_DesiredOrientation = orientation;
        m_isFlying = isFlying;
        m_destinationTime = serverTime;

        Vector3 pos = GetPos();
        // 400 is a squared distance, so the snap happens beyond 20 units; the check includes
        // height, while walking uses only x and z.
        if (serverTime <= 0 || (destination - pos).sqrMagnitude > 400f)
        {
            SetPos(destination);
            SetMovementSpeed(0f);
            SetDirection(orientation.x, orientation.y);
        }
    }

    public override void Move(CGame theGame, float timeSinceLastMove)
    {
        Vector3 pos = GetPos();
        // Height is left out, so a character walks only over the ground plane.
        Vector2 toDestination = new Vector2(m_DesiredDestination.x - pos.x, m_DesiredDestination.z - pos.z);
        float distance = toDestination.magnitude;

        // The 0.1 tolerance counts as arrival. A zero frame time also ends here, which keeps the
        // division below from dividing by zero.
        if (distance <= 0.1f || timeSinceLastMove <= 0f)
        {
            SetMovementSpeed(0f);
            if (m_DesiredOrientation.sqrMagnitude > 0f)
            {
                SetDirection(m_DesiredOrientation.x, m_DesiredOrientation.y);
            }
            // Steering covers only x and z, so a flying player is set to the full destination,
            // height included.
            if (m_isFlying)
            {
                SetPos(m_DesiredDestination);
            }
        }
        else
        {
            float maxSpeed = CharacterData.CharacterDetails.GetMaxSpeed();
            float speed = maxSpeed;
            // Example: distance 6 with 2 seconds left gives a speed of 3. Once the time has
            // passed, the speed stays at the maximum.
            double timeLeft = m_destinationTime - m_Controller.m_networkManager.getServerTime();
            if (timeLeft > 0)
            {
                speed = (float)(distance / timeLeft);
            }
            // This stops an overshoot: speed 5 over a 0.5 second frame with 1 left would move 2.5,
            // so the speed becomes 2.
            if (speed * timeSinceLastMove > distance)
            {
                speed = distance / timeSinceLastMove;
            }
            SetDirection(toDestination.x, toDestination.y);
            // Nothing clamps this, so 10 units in 1 second at a maximum of 5 gives 200%.
            SetMovementSpeed(maxSpeed > 0f ? speed / maxSpeed * 100f : 0f);
        }

        // The base class moves using the direction and speed set above, so it must run last.
        base.Move(theGame, timeSinceLastMove);
    }
}
