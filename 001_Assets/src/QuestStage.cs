/// <summary>
/// One stage of a quest the player is on: whether it is reached (active) and whether its task is
/// done, with the server's progress counts.
/// </summary>
class QuestStage
{
    internal bool bActive;
    internal bool bTaskDone;
    internal int m_remaining;
    internal int m_completionSum;
}
