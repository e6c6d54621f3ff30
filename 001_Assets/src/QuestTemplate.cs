using System.Collections.Generic;
using System.IO;

/// <summary>
/// A quest as quest_list.txt describes it. Each quest is a header line
/// "id^name^text^stageCount" followed by stageCount lines "advancerMobTemplateId^stageText";
/// the advancer is the NPC template that completes the stage, -1 for none.
/// </summary>
class QuestTemplate
{
    internal int m_quest_id;
    internal string questName;
    internal string questText;
    internal int m_num_stages;
    internal string[] stageText;
    internal int[] m_stageAdvancers;

    internal QuestTemplate(int questID, string name, string text, int numStages)
    {
        m_quest_id = questID;
        questName = name;
        questText = text;
        m_num_stages = numStages;
        stageText = new string[numStages];
        m_stageAdvancers = new int[numStages];
        for (int i = 0; i < numStages; i++)
        {
            stageText[i] = string.Empty;
            m_stageAdvancers[i] = -1;
        }
    }

    /// <summary>
    /// Reads every quest of the file; a file that ends early leaves the missing stages empty.
    /// </summary>
    internal static Dictionary<int, QuestTemplate> ReadTemplates(string fileText)
    {
        Dictionary<int, QuestTemplate> templates = new Dictionary<int, QuestTemplate>();
        using (StringReader sr = new StringReader(fileText))
        {
            string line;
            while ((line = sr.ReadLine()) != null)
            {
                if (line.Trim().Length == 0)
                    continue;

                string[] tokens = line.Split('^');
                QuestTemplate template = new QuestTemplate(int.Parse(tokens[0]), tokens[1], tokens[2], int.Parse(tokens[3]));
                for (int i = 0; i < template.m_num_stages; i++)
                {
                    line = sr.ReadLine();
                    if (line == null)
                        break;
                    string[] stageTokens = line.Split(new char[] { '^' }, 2);
                    template.m_stageAdvancers[i] = int.Parse(stageTokens[0]);
                    template.stageText[i] = stageTokens.Length > 1 ? stageTokens[1] : string.Empty;
                }
                templates[template.m_quest_id] = template;
            }
        }
        return templates;
    }
}
