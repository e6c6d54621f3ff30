// Stand-in for the game's server: quests (start, stage progress, completion with rewards, reward
// preview), the bounty board's dynamic data and dropping a bounty, conversations' server messages,
// finished tutorials and notification settings. Requests: QuestHolder.cs, BountyBoard.cs,
// NetworkManager.Dispatch.cs and .Session.cs; replies read by NetworkManager's partial files (see PROTOCOL.md).
using System.Collections.Generic;
using Assets.Engine.Enums;
using Lidgren.Network;

namespace GameServer
{
	internal class ContentHandlers
	{
		const string BOUNTY_DATA = "BB-DATA";
		const string BOUNTY_BUY = "BB-BUY";
		const int DROP_BOUNTY = 1;
		const int HOT_BAR_SLOTS = 8;
		const int ICON_SKILL = 1;
		// QuestMetricType.KILL_MOB
		const int METRIC_KILL_MOB = 3;

		readonly GameProtocol m_protocol;

		internal ContentHandlers(GameProtocol protocol)
		{
			m_protocol = protocol;
			World.AddContentTemplates();
		}

		internal void Register()
		{
			m_protocol.Register(NetworkCommandType.QuestStart, QuestStart);
			m_protocol.Register(NetworkCommandType.QuestStageProgress, QuestStageProgress);
			m_protocol.Register(NetworkCommandType.PreviewQuestRewards, PreviewQuestRewards);
			m_protocol.Register(NetworkCommandType.ServerDynamicDataRequest, ServerDynamicDataRequest);
			m_protocol.Register(NetworkCommandType.BountyBoard, BountyBoardMessage);
			m_protocol.Register(NetworkCommandType.Tutorial, Tutorial);
			m_protocol.Register(NetworkCommandType.SettingsMessage, Settings);
		}

		/// <summary>
		/// AQ: the quests the character may start, then those it is too low a level for.
		/// </summary>
		internal static void WriteAvailableQuests(NetOutgoingMessage msg, Character c)
		{
			List<int> available = c.AvailableQuests();
			msg.WriteVariableInt32(available.Count);
			foreach (int questID in available)
				msg.WriteVariableInt32(questID);
			List<int> later = c.NotYetAvailableQuests();
			msg.WriteVariableInt32(later.Count);
			foreach (int questID in later)
				msg.WriteVariableInt32(questID);
		}

		/// <summary>
		/// As the character enters its zone: its hot bar (ServerHUDUpdate: the sets it laid out, else
		/// one set of HOT_BAR_SLOTS holding its skills), which EnteringNewZoneUpdate then draws:
		/// F x, F y, F z, F zone edition (0), AQ, VU players already there (none), FRL (none).
		/// </summary>
		internal static void SendEnteringZone(GameProtocol protocol, Session session)
		{
			Character c = session.m_character;
			NetOutgoingMessage msg = protocol.CreateMessage(NetworkCommandType.ServerHUDUpdate);
			if (c.m_hudSlots.Count == 0)
			{
				List<KeyValuePair<int, int>> slots = new List<KeyValuePair<int, int>>();
				for (int i = 0; i < HOT_BAR_SLOTS; i++)
					slots.Add(new KeyValuePair<int, int>(i < c.m_skills.Count ? ICON_SKILL : 0, i < c.m_skills.Count ? c.m_skills[i].m_skillID : 0));
				c.m_hudSlots[0] = slots;
			}
			msg.WriteVariableInt32(c.m_hudSlots.Count);
			foreach (KeyValuePair<int, List<KeyValuePair<int, int>>> set in c.m_hudSlots)
			{
				msg.WriteVariableInt32(set.Key);
				msg.WriteVariableInt32(set.Value.Count);
				foreach (KeyValuePair<int, int> slot in set.Value)
				{
					msg.WriteVariableInt32(slot.Key);
					msg.WriteVariableInt32(slot.Value);
				}
			}
			protocol.Send(session, msg);

			msg = protocol.CreateMessage(NetworkCommandType.EnteringNewZoneUpdate);
			msg.Write(c.m_x);
			msg.Write(c.m_y);
			msg.Write(c.m_z);
			msg.Write(0f);
			WriteAvailableQuests(msg, c);
			msg.WriteVariableUInt32(0);
			msg.WriteVariableInt32(0);
			protocol.Send(session, msg);
		}

		/// <summary>
		/// VI quest id. A quest the character may take (or a bounty open on the board, with a free
		/// bounty slot) starts at its first stage: QuestStartReply B st; accepted: VI quest, VI stages
		/// × (B done, B active), AQ; rejected: S reason.
		/// </summary>
		void QuestStart(Session session, NetIncomingMessage msg)
		{
			int questID = msg.ReadVariableInt32();
			Character c = session.m_character;
			if (c == null)
				return;
			QuestInfo quest = QuestBook.Find(questID);
			Bounty bounty = c.FindBounty(questID);
			string refusal = null;
			if (quest == null)
				refusal = "There is no such quest.";
			else if (c.FindQuest(questID) != null)
				refusal = "You are already on that quest.";
			else if (c.m_completedQuests.Contains(questID))
				refusal = "You have already completed that quest.";
			else if (quest.m_bounty && (bounty == null || bounty.m_status != Bounty.AVAILABLE))
				refusal = "That bounty is not open to you.";
			else if (quest.m_bounty && c.CountBounties(Bounty.STARTED) >= QuestBook.CONCURRENT_BOUNTIES)
				refusal = "You already hold as many bounties as you may.";
			else if (c.m_level < quest.m_minLevel)
				refusal = "You are not experienced enough for that quest.";

			NetOutgoingMessage reply = m_protocol.CreateMessage(NetworkCommandType.QuestStartReply);
			if (refusal != null)
			{
				reply.Write((byte)NetworkCommandStatus.Rejected);
				reply.Write(refusal);
				m_protocol.Send(session, reply);
				return;
			}
			QuestProgress progress = new QuestProgress(quest);
			c.m_currentQuests.Add(progress);
			if (bounty != null)
				bounty.m_status = Bounty.STARTED;
			reply.Write((byte)NetworkCommandStatus.Accepted);
			reply.WriteVariableInt32(questID);
			WriteStages(reply, progress);
			WriteAvailableQuests(reply, c);
			m_protocol.Send(session, reply);
			if (bounty != null)
				SendBountyBoard(session);
		}

		static void WriteStages(NetOutgoingMessage msg, QuestProgress progress)
		{
			msg.WriteVariableInt32(progress.m_done.Length);
			for (int i = 0; i < progress.m_done.Length; i++)
			{
				msg.Write((byte)(progress.m_done[i] ? 1 : 0));
				msg.Write((byte)(progress.m_active[i] ? 1 : 0));
			}
		}

		/// <summary>
		/// VI quest id, VI stage index: the reached stage of a current quest is done. The next stage
		/// opens (QuestStageProgressReply B st, VI 1, VI quest, VI stage, VI next stage, B 0), or,
		/// after the last, the quest is complete and its rewards are given (QuestCompleteReply).
		/// </summary>
		void QuestStageProgress(Session session, NetIncomingMessage msg)
		{
			int questID = msg.ReadVariableInt32();
			int stage = msg.ReadVariableInt32();
			Character c = session.m_character;
			if (c == null)
				return;
			QuestProgress progress = c.FindQuest(questID);
			if (progress == null || stage < 0 || stage >= progress.m_done.Length || !progress.m_active[stage] || progress.m_done[stage])
			{
				NetOutgoingMessage refusal = m_protocol.CreateMessage(NetworkCommandType.QuestStageProgressReply);
				refusal.Write((byte)NetworkCommandStatus.Rejected);
				refusal.Write(progress == null ? "You are not on that quest." : "That part of the quest is not open.");
				m_protocol.Send(session, refusal);
				return;
			}
			CompleteStage(session, progress, stage);
		}

		void CompleteStage(Session session, QuestProgress progress, int stage)
		{
			progress.m_done[stage] = true;
			progress.m_active[stage] = false;
			int next = progress.NextStage;
			if (next < 0)
			{
				CompleteQuest(session, progress);
				return;
			}
			progress.m_active[next] = true;
			NetOutgoingMessage reply = m_protocol.CreateMessage(NetworkCommandType.QuestStageProgressReply);
			reply.Write((byte)NetworkCommandStatus.Accepted);
			reply.WriteVariableInt32(1);
			reply.WriteVariableInt32(progress.m_questID);
			reply.WriteVariableInt32(stage);
			reply.WriteVariableInt32(next);
			reply.Write((byte)0);
			m_protocol.Send(session, reply);
		}

		/// <summary>
		/// A mob of the template was killed: it counts for each current quest whose open stage asks
		/// for it (QuestBook.KillsNeeded). QuestStageProgressReply B st, VI 0, VI quest, VI stage,
		/// VI 3 (KILL_MOB), VI template, VI remaining, VI -1, B 0; the last kill completes the stage.
		/// </summary>
		internal void Killed(Session session, int mobTemplate)
		{
			foreach (QuestProgress progress in session.m_character.m_currentQuests.ToArray())
			{
				int stage = progress.NextStage;
				int needed = stage >= 0 && progress.m_active[stage] ? QuestBook.KillsNeeded(progress.m_questID, stage, mobTemplate) : 0;
				if (needed == 0)
					continue;
				int remaining = needed - ++progress.m_kills[stage];
				if (remaining <= 0)
				{
					CompleteStage(session, progress, stage);
					continue;
				}
				NetOutgoingMessage reply = m_protocol.CreateMessage(NetworkCommandType.QuestStageProgressReply);
				reply.Write((byte)NetworkCommandStatus.Accepted);
				reply.WriteVariableInt32(0);
				reply.WriteVariableInt32(progress.m_questID);
				reply.WriteVariableInt32(stage);
				reply.WriteVariableInt32(METRIC_KILL_MOB);
				reply.WriteVariableInt32(mobTemplate);
				reply.WriteVariableInt32(remaining);
				reply.WriteVariableInt32(-1);
				reply.Write((byte)0);
				m_protocol.Send(session, reply);
			}
		}

		/// <summary>
		/// QuestCompleteReply: B st, VI quest, VI xp gained, F total xp, VI coins gained, VI 0, VI 0,
		/// VI n × (VI template, VI count), INV, AQ.
		/// </summary>
		void CompleteQuest(Session session, QuestProgress progress)
		{
			Character c = session.m_character;
			QuestInfo quest = QuestBook.Find(progress.m_questID);
			c.m_currentQuests.Remove(progress);
			c.m_completedQuests.Add(quest.m_questID);
			c.m_experience += quest.m_xp;
			c.m_coins += quest.m_coins;
			if (quest.m_itemID > 0)
				m_protocol.World.AddItems(c.m_carried, Character.BAG_SIZE, quest.m_itemID, quest.m_itemCount);
			Bounty bounty = c.FindBounty(quest.m_questID);
			if (bounty != null)
				bounty.m_status = Bounty.HANDED_IN;

			NetOutgoingMessage reply = m_protocol.CreateMessage(NetworkCommandType.QuestCompleteReply);
			reply.Write((byte)NetworkCommandStatus.Accepted);
			reply.WriteVariableInt32(quest.m_questID);
			reply.WriteVariableInt32(quest.m_xp);
			reply.Write(c.m_experience);
			reply.WriteVariableInt32(quest.m_coins);
			reply.WriteVariableInt32(0);
			reply.WriteVariableInt32(0);
			reply.WriteVariableInt32(quest.m_itemID > 0 ? 1 : 0);
			if (quest.m_itemID > 0)
			{
				reply.WriteVariableInt32(quest.m_itemID);
				reply.WriteVariableInt32(quest.m_itemCount);
			}
			MessageBlocks.WriteInventoryWithMoney(reply, c);
			WriteAvailableQuests(reply, c);
			m_protocol.Send(session, reply);
			if (bounty != null)
				SendBountyBoard(session);
		}

		/// <summary>
		/// B from the quest log, I32 quest id (fixed width, as requestQuestRewardPreview writes it).
		/// Reply: B from the quest log, VI quest, VI xp, S xp text, VI coins, VI item template, VI count.
		/// </summary>
		void PreviewQuestRewards(Session session, NetIncomingMessage msg)
		{
			bool fromQuestLog = msg.ReadBoolean();
			int questID = msg.ReadInt32();
			QuestInfo quest = QuestBook.Find(questID);
			NetOutgoingMessage reply = m_protocol.CreateMessage(NetworkCommandType.PreviewQuestRewards);
			reply.Write(fromQuestLog);
			reply.WriteVariableInt32(questID);
			reply.WriteVariableInt32(quest != null ? quest.m_xp : 0);
			reply.Write(quest != null ? quest.m_xp + " XP" : string.Empty);
			reply.WriteVariableInt32(quest != null ? quest.m_coins : 0);
			reply.WriteVariableInt32(quest != null ? quest.m_itemID : 0);
			reply.WriteVariableInt32(quest != null ? quest.m_itemCount : 0);
			m_protocol.Send(session, reply);
		}

		/// <summary>
		/// S key. BB-DATA: the bounty board's text. BB-BUY: the first bounty still to be bought opens
		/// (the client has deleted its tokens), then the board's text. Any other key is a
		/// conversation's server message, kept with the character.
		/// </summary>
		void ServerDynamicDataRequest(Session session, NetIncomingMessage msg)
		{
			string key = msg.ReadString();
			Character c = session.m_character;
			if (c == null)
				return;
			if (key == BOUNTY_DATA)
			{
				SendBountyBoard(session);
			}
			else if (key == BOUNTY_BUY)
			{
				if (c.m_bounties == null)
					c.m_bounties = QuestBook.PostBounties();
				foreach (Bounty bounty in c.m_bounties)
				{
					if (bounty.m_status == Bounty.PURCHASABLE)
					{
						bounty.m_status = Bounty.AVAILABLE;
						break;
					}
				}
				SendBountyBoard(session);
			}
			else
			{
				c.m_serverMessages.Add(key);
			}
		}

		/// <summary>RecServerDynamicData: S BB-DATA, S the board's text.</summary>
		void SendBountyBoard(Session session)
		{
			Character c = session.m_character;
			if (c.m_bounties == null)
				c.m_bounties = QuestBook.PostBounties();
			NetOutgoingMessage reply = m_protocol.CreateMessage(NetworkCommandType.RecServerDynamicData);
			reply.Write(BOUNTY_DATA);
			reply.Write(QuestBook.BountyBoardText(c));
			m_protocol.Send(session, reply);
		}

		/// <summary>
		/// VI type (1 = drop), VI quest id: a started bounty is dropped and its quest given up; the
		/// client gets its quests again (QuestRefreshMessage: FQL, AQ) and the board's text.
		/// </summary>
		void BountyBoardMessage(Session session, NetIncomingMessage msg)
		{
			int type = msg.ReadVariableInt32();
			int questID = msg.ReadVariableInt32();
			Character c = session.m_character;
			if (c == null || type != DROP_BOUNTY)
				return;
			Bounty bounty = c.FindBounty(questID);
			if (bounty == null || bounty.m_status != Bounty.STARTED)
				return;
			bounty.m_status = Bounty.DROPPED;
			QuestProgress progress = c.FindQuest(questID);
			if (progress != null)
				c.m_currentQuests.Remove(progress);
			NetOutgoingMessage refresh = m_protocol.CreateMessage(NetworkCommandType.QuestRefreshMessage);
			MessageBlocks.WriteFullQuestList(refresh, c);
			WriteAvailableQuests(refresh, c);
			m_protocol.Send(session, refresh);
			SendBountyBoard(session);
		}

		/// <summary>VI tutorial id: the character has finished that tutorial.</summary>
		void Tutorial(Session session, NetIncomingMessage msg)
		{
			int tutorialID = msg.ReadVariableInt32();
			Character c = session.m_character;
			if (c != null && !c.m_completedTutorials.Contains(tutorialID))
				c.m_completedTutorials.Add(tutorialID);
		}

		/// <summary>
		/// The tutorials the character has finished (S→C Tutorial: VI n × VI id), sent as it enters
		/// its zone.
		/// </summary>
		internal static void SendCompletedTutorials(GameProtocol protocol, Session session)
		{
			NetOutgoingMessage msg = protocol.CreateMessage(NetworkCommandType.Tutorial);
			msg.WriteVariableInt32(session.m_character.m_completedTutorials.Count);
			foreach (int tutorialID in session.m_character.m_completedTutorials)
				msg.WriteVariableInt32(tutorialID);
			protocol.Send(session, msg);
		}

		/// <summary>
		/// The account's settings (S→C SettingsMessage: VI n × (VI SettingTypes, B value)), sent as
		/// the character enters its zone.
		/// </summary>
		internal static void SendSettings(GameProtocol protocol, Session session)
		{
			NetOutgoingMessage msg = protocol.CreateMessage(NetworkCommandType.SettingsMessage);
			msg.WriteVariableInt32(session.m_account.m_settings.Count);
			foreach (KeyValuePair<int, bool> setting in session.m_account.m_settings)
			{
				msg.WriteVariableInt32(setting.Key);
				msg.Write((byte)(setting.Value ? 1 : 0));
			}
			protocol.Send(session, msg);
		}

		/// <summary>VI n × (VI SettingTypes, B value): kept with the account.</summary>
		void Settings(Session session, NetIncomingMessage msg)
		{
			int count = msg.ReadVariableInt32();
			for (int i = 0; i < count; i++)
			{
				int setting = msg.ReadVariableInt32();
				bool value = msg.ReadByte() == 1;
				if (session.m_account != null)
					session.m_account.m_settings[setting] = value;
			}
		}
	}
}
