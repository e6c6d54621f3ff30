// Stand-in for the game's server: the state of the content jobs (quests, bounty boards, tutorials,
// notification settings) and the quests the server knows: their stage counts, as the client's
// 001_Assets/Resources/quest_list.txt has them, and the rewards the server gives for them.
using System.Collections.Generic;
using System.Text;

namespace GameServer
{
	/// <summary>A quest the character is on: per stage, done, reached (active) and mobs killed for it.</summary>
	internal partial class QuestProgress
	{
		internal int m_questID;
		internal bool[] m_done;
		internal bool[] m_active;
		internal int[] m_kills;

		internal QuestProgress(QuestInfo quest)
		{
			m_questID = quest.m_questID;
			m_done = new bool[quest.m_stages];
			m_active = new bool[quest.m_stages];
			m_kills = new int[quest.m_stages];
			m_active[0] = true;
		}

		/// <summary>The first stage not done yet, -1 when all are.</summary>
		internal int NextStage
		{
			get
			{
				for (int i = 0; i < m_done.Length; i++)
				{
					if (!m_done[i])
						return i;
				}
				return -1;
			}
		}
	}

	/// <summary>One of the day's bounties; the status values are the client's BountyBoard.Bounty.tStatus.</summary>
	internal partial class Bounty
	{
		internal const int NOT_READY = 0, PURCHASABLE = 1, AVAILABLE = 2, STARTED = 3, COMPLETED = 4, HANDED_IN = 5, DROPPED = 6;

		internal string m_name;
		internal int m_questID;
		internal int m_cost;
		internal int m_status;
	}

	internal partial class Character
	{
		internal List<int> m_completedQuests = new List<int>();
		internal List<QuestProgress> m_currentQuests = new List<QuestProgress>();
		/// <summary>Today's bounties, made the first time the character reads a bounty board.</summary>
		internal List<Bounty> m_bounties;
		internal List<int> m_completedTutorials = new List<int>();
		/// <summary>The keys of the conversations' SERVER_MESSAGE actions, in the order they came.</summary>
		internal List<string> m_serverMessages = new List<string>();

		internal QuestProgress FindQuest(int questID)
		{
			foreach (QuestProgress quest in m_currentQuests)
			{
				if (quest.m_questID == questID)
					return quest;
			}
			return null;
		}

		internal Bounty FindBounty(int questID)
		{
			if (m_bounties == null)
				return null;
			foreach (Bounty bounty in m_bounties)
			{
				if (bounty.m_questID == questID)
					return bounty;
			}
			return null;
		}

		internal int CountBounties(int status)
		{
			int count = 0;
			if (m_bounties != null)
			{
				foreach (Bounty bounty in m_bounties)
				{
					if (bounty.m_status == status)
						count++;
				}
			}
			return count;
		}

		/// <summary>
		/// The quests the character may start from a conversation: every quest that is no bounty,
		/// not current, not done, and within the character's level.
		/// </summary>
		internal List<int> AvailableQuests()
		{
			List<int> available = new List<int>();
			foreach (QuestInfo quest in QuestBook.Quests)
			{
				if (!quest.m_bounty && FindQuest(quest.m_questID) == null && !m_completedQuests.Contains(quest.m_questID) && m_level >= quest.m_minLevel)
					available.Add(quest.m_questID);
			}
			return available;
		}

		/// <summary>Quests within the next few levels: shown as not yet available.</summary>
		internal List<int> NotYetAvailableQuests()
		{
			List<int> later = new List<int>();
			foreach (QuestInfo quest in QuestBook.Quests)
			{
				if (!quest.m_bounty && !m_completedQuests.Contains(quest.m_questID) && m_level < quest.m_minLevel)
					later.Add(quest.m_questID);
			}
			return later;
		}
	}

	internal partial class Account
	{
		/// <summary>The notification settings the client sent, by SettingTypes value.</summary>
		internal Dictionary<int, bool> m_settings = new Dictionary<int, bool>();
	}

	internal partial class World
	{
		/// <summary>The quest and bounty items, as in the client's item_list.txt.</summary>
		internal static void AddContentTemplates()
		{
			AddTemplate(new ItemTemplate { m_id = 500, m_name = "Wolf Pelt", m_stackable = true });
			AddTemplate(new ItemTemplate { m_id = 501, m_name = "Rusty Key" });
			AddTemplate(new ItemTemplate { m_id = 502, m_name = "Shepherd's Crook" });
			AddTemplate(new ItemTemplate { m_id = QuestBook.BOUNTY_TOKEN, m_name = "Bounty Token", m_stackable = true });
		}
	}

	internal class QuestInfo
	{
		internal int m_questID;
		internal string m_name;
		internal int m_stages;
		internal int m_minLevel;
		internal bool m_bounty;
		internal int m_xp;
		internal int m_coins;
		internal int m_itemID;
		internal int m_itemCount;

		internal QuestInfo(int questID, string name, int stages, int minLevel, bool bounty, int xp, int coins, int itemID, int itemCount)
		{
			m_questID = questID;
			m_name = name;
			m_stages = stages;
			m_minLevel = minLevel;
			m_bounty = bounty;
			m_xp = xp;
			m_coins = coins;
			m_itemID = itemID;
			m_itemCount = itemCount;
		}
	}

	/// <summary>
	/// The quests and the bounty board the server runs. A bounty board posts the bounty quests each
	/// day: the free ones open, the paid ones to be bought with its token.
	/// </summary>
	internal static class QuestBook
	{
		internal const int BOUNTY_TOKEN = 503;
		internal const int BOUNTIES_A_DAY = 3;
		internal const int CONCURRENT_BOUNTIES = 1;
		internal const int BOUNTY_MIN_LEVEL = 1;

		internal static readonly QuestInfo[] Quests =
		{
			new QuestInfo(1, "Wolves at the Gate", 3, 1, false, 150, 20, 0, 0),
			new QuestInfo(2, "The Lost Satchel", 2, 1, false, 100, 10, 0, 0),
			new QuestInfo(3, "A Message for the Village", 1, 2, false, 80, 5, 0, 0),
			new QuestInfo(4, "Wolf Pelts", 2, 1, false, 120, 25, 502, 1),
			new QuestInfo(5, "Boar Hunt", 2, 1, true, 200, 30, 0, 0),
			new QuestInfo(6, "Bandit Watch", 2, 1, true, 200, 30, 0, 0),
			new QuestInfo(7, "Wolf Cull", 2, 1, true, 300, 50, 0, 0),
		};

		/// <summary>Bounty quest id and the tokens it costs (0 = free).</summary>
		static readonly int[,] s_bounties = { { 5, 0 }, { 6, 0 }, { 7, 1 } };

		/// <summary>The kill stages (quest_list.txt's stages of NPC -1): quest, stage, mob template, kills.</summary>
		static readonly int[,] s_killStages = { { 1, 0, 1, 2 }, { 5, 0, 5, 5 }, { 6, 0, 6, 3 }, { 7, 0, 1, 4 } };

		/// <summary>How many mobs of the template the quest's stage asks to be killed, 0 when none.</summary>
		internal static int KillsNeeded(int questID, int stage, int mobTemplate)
		{
			for (int i = 0; i < s_killStages.GetLength(0); i++)
			{
				if (s_killStages[i, 0] == questID && s_killStages[i, 1] == stage && s_killStages[i, 2] == mobTemplate)
					return s_killStages[i, 3];
			}
			return 0;
		}

		internal static QuestInfo Find(int questID)
		{
			foreach (QuestInfo quest in Quests)
			{
				if (quest.m_questID == questID)
					return quest;
			}
			return null;
		}

		internal static List<Bounty> PostBounties()
		{
			List<Bounty> bounties = new List<Bounty>();
			for (int i = 0; i < s_bounties.GetLength(0); i++)
			{
				Bounty bounty = new Bounty();
				bounty.m_questID = s_bounties[i, 0];
				bounty.m_cost = s_bounties[i, 1];
				bounty.m_name = Find(bounty.m_questID).m_name;
				bounty.m_status = bounty.m_cost > 0 ? Bounty.PURCHASABLE : Bounty.AVAILABLE;
				bounties.Add(bounty);
			}
			return bounties;
		}

		/// <summary>
		/// The board's text as BountyBoard.RecBounties reads it: a tag, then token, bounties a day,
		/// concurrent bounties, free and paid bounties a day, minimum level, then name^quest^cost^status
		/// per bounty, all '~'-separated.
		/// </summary>
		internal static string BountyBoardText(Character c)
		{
			int free = 0, paid = 0;
			foreach (Bounty bounty in c.m_bounties)
			{
				if (bounty.m_cost > 0)
					paid++;
				else
					free++;
			}
			StringBuilder text = new StringBuilder("BB");
			text.Append('~').Append(BOUNTY_TOKEN).Append('~').Append(BOUNTIES_A_DAY).Append('~').Append(CONCURRENT_BOUNTIES);
			text.Append('~').Append(free).Append('~').Append(paid).Append('~').Append(BOUNTY_MIN_LEVEL);
			foreach (Bounty bounty in c.m_bounties)
				text.Append('~').Append(bounty.m_name).Append('^').Append(bounty.m_questID).Append('^').Append(bounty.m_cost).Append('^').Append(bounty.m_status);
			return text.ToString();
		}
	}
}
