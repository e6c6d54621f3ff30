using System.Collections.Generic;
using UnityEngine;
using Lidgren.Network;
using Assets.Engine.Enums;

/// <summary>
/// The player's quests: ids of available, not yet available and completed quests, and the current
/// quests with their stages. The Request methods ask the server; the Actually methods apply its
/// reply. A quest goes available -> current (its stages done one by one) -> completed.
/// </summary>
class QuestHolder
{
    private static Dictionary<int, QuestTemplate> s_questTemplates;

    private CGame m_game;

    internal List<int> m_availableQuests = new List<int>();
    internal List<int> m_notYetAvailableQuests = new List<int>();
    internal List<int> m_completedQuests = new List<int>();
    internal List<Quest> m_currentQuests = new List<Quest>();

    internal QuestHolder(CGame game)
    {
        m_game = game;
    }

    /// <summary>
    /// Quest templates are read from quest_list.txt once, the first time one is needed.
    /// </summary>
    internal QuestTemplate GetQuestTemplate(int questID)
    {
        if (s_questTemplates == null)
        {
            TextAsset questList = ResourceLocator.LoadTextAssetImmediately("quest_list.txt");
            s_questTemplates = questList != null ? QuestTemplate.ReadTemplates(questList.text) : new Dictionary<int, QuestTemplate>();
        }

        QuestTemplate template;
        s_questTemplates.TryGetValue(questID, out template);
        return template;
    }

    internal string GetQuestName(int questID)
    {
        QuestTemplate template = GetQuestTemplate(questID);
        return template != null ? template.questName : string.Empty;
    }

    internal Quest CreateQuest(int questID)
    {
        return new Quest(questID, GetQuestTemplate(questID));
    }

    /// <summary>
    /// Makes the quest current, replacing a current quest with the same id.
    /// </summary>
    internal void AddExistingQuest(Quest quest)
    {
        Quest existing = GetQuest(quest.m_quest_id);
        if (existing != null)
        {
            m_currentQuests.Remove(existing);
        }
        m_currentQuests.Add(quest);
        m_availableQuests.Remove(quest.m_quest_id);
        m_notYetAvailableQuests.Remove(quest.m_quest_id);
    }

    internal Quest GetQuest(int questID)
    {
        for (int i = 0; i < m_currentQuests.Count; i++)
        {
            if (m_currentQuests[i].m_quest_id == questID)
            {
                return m_currentQuests[i];
            }
        }
        return null;
    }

    internal bool IsAvailable(int questID)
    {
        return m_availableQuests.Contains(questID);
    }

    internal bool IsNotYetAvailable(int questID)
    {
        return m_notYetAvailableQuests.Contains(questID);
    }

    internal bool IsCompleted(int questID)
    {
        return m_completedQuests.Contains(questID);
    }

    private QuestStage GetStage(int questID, int stageIndex)
    {
        Quest quest = GetQuest(questID);
        if (quest == null || stageIndex < 0 || stageIndex >= quest.stages.Count)
        {
            return null;
        }
        return quest.stages[stageIndex];
    }

    /// <summary>
    /// True for a reached stage of a current quest whose task is not done yet.
    /// </summary>
    internal bool IsStageAvailable(int questID, int stageIndex)
    {
        QuestStage stage = GetStage(questID, stageIndex);
        return stage != null && stage.bActive && !stage.bTaskDone;
    }

    /// <summary>
    /// Every stage of a completed quest counts as complete.
    /// </summary>
    internal bool IsStageComplete(int questID, int stageIndex)
    {
        if (IsCompleted(questID))
        {
            return true;
        }
        QuestStage stage = GetStage(questID, stageIndex);
        return stage != null && stage.bTaskDone;
    }

    /// <summary>
    /// The first available stage of a current quest that an NPC of this template advances, or null.
    /// </summary>
    internal QuestIconInfo GetQuestIconInfoForMobTemplateId(int mobTemplateId)
    {
        for (int i = 0; i < m_currentQuests.Count; i++)
        {
            Quest quest = m_currentQuests[i];
            if (quest.m_QuestTemplate == null)
                continue;

            for (int stage = 0; stage < quest.stages.Count; stage++)
            {
                if (quest.m_QuestTemplate.m_stageAdvancers[stage] == mobTemplateId && IsStageAvailable(quest.m_quest_id, stage))
                {
                    return new QuestIconInfo(quest.m_quest_id, stage);
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Asks the server to start the quest; QuestStartReply brings the answer. A quest that is
    /// already current or completed is not asked for.
    /// </summary>
    internal void RequestAddQuest(int questID)
    {
        if (GetQuest(questID) != null || IsCompleted(questID))
        {
            return;
        }
        NetworkManager networkManager = m_game.m_controller.m_networkManager;
        NetOutgoingMessage msg = networkManager.createMessage(NetworkCommandType.QuestStart);
        msg.WriteVariableInt32(questID);
        networkManager.m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
    }

    /// <summary>
    /// Asks the server to complete a stage of a current quest; QuestStageProgressReply (or
    /// QuestCompleteReply for the last stage) brings the answer.
    /// </summary>
    internal void RequestCompleteStage(int questID, int stageIndex)
    {
        if (GetQuest(questID) == null)
        {
            return;
        }
        NetworkManager networkManager = m_game.m_controller.m_networkManager;
        NetOutgoingMessage msg = networkManager.createMessage(NetworkCommandType.QuestStageProgress);
        msg.WriteVariableInt32(questID);
        msg.WriteVariableInt32(stageIndex);
        networkManager.m_client.SendMessage(msg, NetDeliveryMethod.ReliableOrdered);
    }

    /// <summary>
    /// The server started the quest: it becomes current with fresh stages and leaves the available
    /// lists. Returns null when the quest has no template, so a reply's stage flags are skipped.
    /// </summary>
    internal Quest ActuallyAddQuest(int questID)
    {
        Quest quest = CreateQuest(questID);
        AddExistingQuest(quest);
        if (quest.m_QuestTemplate == null)
        {
            CUtilities.logDebug("Quest " + questID + " has no template");
            return null;
        }
        return quest;
    }

    internal void ActuallyCompleteStage(int questID, int stageIndex)
    {
        QuestStage stage = GetStage(questID, stageIndex);
        if (stage != null)
        {
            stage.bTaskDone = true;
            stage.bActive = false;
        }
    }

    /// <summary>
    /// The stage's task is undone (e.g. a collected item was lost), so it is the stage to do again.
    /// </summary>
    internal void ActuallyUncompleteStage(int questID, int stageIndex)
    {
        QuestStage stage = GetStage(questID, stageIndex);
        if (stage != null)
        {
            stage.bTaskDone = false;
            stage.bActive = true;
        }
    }

    internal void MakeQuestStageAvailable(int questID, int stageIndex)
    {
        QuestStage stage = GetStage(questID, stageIndex);
        if (stage != null)
        {
            stage.bActive = true;
        }
    }

    internal void MakeQuestStageUnavailable(int questID, int stageIndex)
    {
        QuestStage stage = GetStage(questID, stageIndex);
        if (stage != null)
        {
            stage.bActive = false;
        }
    }

    /// <summary>
    /// The quest is done: it stops being current and is listed as completed.
    /// </summary>
    internal void ActuallyCompleteQuest(int questID)
    {
        Quest quest = GetQuest(questID);
        if (quest != null)
        {
            m_currentQuests.Remove(quest);
        }
        m_availableQuests.Remove(questID);
        m_notYetAvailableQuests.Remove(questID);
        if (!m_completedQuests.Contains(questID))
        {
            m_completedQuests.Add(questID);
        }
    }
}
