/// <summary>
/// A quest stage an NPC can advance, shown as an advancer icon over it.
/// </summary>
class QuestIconInfo
{
    internal int mQuestId;
    internal int mQuestStageId;

    internal QuestIconInfo(int questId, int questStageId)
    {
        mQuestId = questId;
        mQuestStageId = questStageId;
    }
}
