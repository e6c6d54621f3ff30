using System.Collections.Generic;

/// <summary>
/// A quest the player is on, with one QuestStage per stage of its template.
/// </summary>
class Quest
{
    internal int m_quest_id;
    internal QuestTemplate m_QuestTemplate;
    internal List<QuestStage> stages = new List<QuestStage>();

    internal Quest(int questID, QuestTemplate template)
    {
        m_quest_id = questID;
        m_QuestTemplate = template;
        int numStages = template != null ? template.m_num_stages : 0;
        for (int i = 0; i < numStages; i++)
        {
            stages.Add(new QuestStage());
        }
    }
}
