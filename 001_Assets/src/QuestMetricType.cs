/// <summary>
/// Sent as a variable int in QuestStageProgressReply; each of these is followed by an id and a
/// remaining count.
/// </summary>
public enum QuestMetricType
{
	COLLECT_QUEST_ITEM = 1,
	COLLECT_ITEM_ATTACHED = 2,
	KILL_MOB = 3,
	KILL_BOSS = 4
};
