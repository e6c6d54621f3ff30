// Stand-in for the game's server: friends, block lists, parties, clans and duels
// (CH_FriendNetworkHandler, CH_PartyNetworkHandler, CH_ClanNetworkHandler and CH_PVPNetworkHandler
// write the requests and read the replies; NetworkManager.Dispatch and .Combat read the lists). A request to the
// companion, the character the server plays, is answered by the server at once: it accepts.
using System;
using System.Collections.Generic;
using Assets.Engine.Enums;
using Lidgren.Network;

namespace GameServer
{
	internal class SocialHandlers
	{
		// HW_FRIEND_REPLY
		const int REPLY_ERROR = 0, REPLY_ACCEPT = 1, REPLY_REJECT = 2;
		// CH_PartyNetworkHandler.PartyMessageType
		const int PARTY_REQUEST_FROM_PLAYER = 0, PARTY_REQUEST_FROM_SERVER = 1, PARTY_REPLY_FROM_PLAYER = 2,
			PARTY_REPLY_FROM_SERVER = 3, PARTY_CONFIGURATION = 4, PARTY_LEAVE = 5;
		// CH_ClanNetworkHandler.HW_CLAN_MESSAGE_TYPE
		const int CLAN_CREATE = 0, CLAN_LIST = 1, CLAN_INVITE = 2, CLAN_INVITE_REPLY = 3, CLAN_PROMOTE = 4,
			CLAN_DEMOTE = 5, CLAN_INVITE_SERVER_REQUEST = 8, CLAN_DISBAND = 10, CLAN_CHANGE_MESSAGE = 11;
		// CH_PVPNetworkHandler.PVP_MESSAGE_TYPE
		const int DUEL_CLIENT_REQUEST = 0, DUEL_SERVER_REQUEST = 1, DUEL_CLIENT_REPLY = 2, DUEL_SERVER_REPLY = 3,
			DUEL_BEGIN = 4, DUEL_END = 5;
		// HW_CHAT_BOX_CHANNEL_SYSTEM; a system line's sender is its SYSTEM_MESSAGE_TYPE (0: none)
		const int SYSTEM_CHANNEL = 8;
		internal const string NO_MESSAGE_TYPE = "0";
		// CDuelTarget.DUEL_END_CONDITIONS
		const int DUEL_VICTORY = 2, DUEL_DEFEAT = 3, DUEL_TIME_OUT = 4;

		readonly GameProtocol m_protocol;

		internal SocialHandlers(GameProtocol protocol)
		{
			m_protocol = protocol;
		}

		World World
		{
			get { return m_protocol.World; }
		}

		internal void Register()
		{
			m_protocol.Register(NetworkCommandType.ClientFriendRequest, ClientFriendRequest);
			m_protocol.Register(NetworkCommandType.ClientFriendReply, ClientFriendReply);
			m_protocol.Register(NetworkCommandType.RemoveFriend, RemoveFriend);
			m_protocol.Register(NetworkCommandType.BlockCharacter, BlockCharacter);
			m_protocol.Register(NetworkCommandType.UnblockCharacter, UnblockCharacter);
			m_protocol.Register(NetworkCommandType.RequestSocialLists, RequestSocialLists);
			m_protocol.Register(NetworkCommandType.PartyMessage, PartyMessage);
			m_protocol.Register(NetworkCommandType.ClanMessage, ClanMessage);
			m_protocol.Register(NetworkCommandType.PVPMessage, PVPMessage);
		}

		#region sending

		bool IsOnline(Character c)
		{
			return c == World.Companion || m_protocol.SessionOf(c) != null;
		}

		/// <summary>Sends a message made for the character, when a client plays it.</summary>
		void SendTo(Character c, NetworkCommandType command, Action<NetOutgoingMessage> write)
		{
			Session session = m_protocol.SessionOf(c);
			if (session == null)
				return;
			NetOutgoingMessage msg = m_protocol.CreateMessage(command);
			write(msg);
			m_protocol.Send(session, msg);
		}

		/// <summary>GeneralChat on the system channel: VI channel, S message type, S text, VI message id.</summary>
		internal void SendSystemLine(Character c, string text)
		{
			SendTo(c, NetworkCommandType.GeneralChat, msg =>
			{
				msg.WriteVariableInt32(SYSTEM_CHANNEL);
				msg.Write(NO_MESSAGE_TYPE);
				msg.Write(text);
				msg.WriteVariableInt32(0);
			});
		}

		/// <summary>S name, VI id, B online, VI zone, VI level, VI class.</summary>
		void WriteListedCharacter(NetOutgoingMessage msg, Character c)
		{
			msg.Write(c.m_name);
			msg.WriteVariableInt32((int)c.m_id);
			msg.Write((byte)(IsOnline(c) ? 1 : 0));
			msg.WriteVariableInt32(c.m_zoneID);
			msg.WriteVariableInt32(c.m_level);
			msg.WriteVariableInt32(c.m_class);
		}

		/// <summary>FRL: VI n × (S name, VI id, B online, VI zone, VI level, VI class).</summary>
		internal void WriteFriendList(NetOutgoingMessage msg, Character c)
		{
			msg.WriteVariableInt32(c.m_friends.Count);
			foreach (Character friend in c.m_friends)
				WriteListedCharacter(msg, friend);
		}

		/// <summary>
		/// CLAN: VI clan id (-1: none, nothing follows); S name, VI n × (S name, VI id, B online,
		/// VI zone, VI level, VI class, VI race, VI rank), S message.
		/// </summary>
		internal void WriteClan(NetOutgoingMessage msg, Character c)
		{
			Clan clan = c.m_clan;
			if (clan == null)
			{
				msg.WriteVariableInt32(-1);
				return;
			}
			msg.WriteVariableInt32(clan.m_id);
			msg.Write(clan.m_name);
			msg.WriteVariableInt32(clan.m_members.Count);
			foreach (Character member in clan.m_members)
			{
				WriteListedCharacter(msg, member);
				msg.WriteVariableInt32(member.m_race);
				msg.WriteVariableInt32(member.m_clanRank);
			}
			msg.Write(clan.m_message);
		}

		void SendFriendList(Character c)
		{
			SendTo(c, NetworkCommandType.FriendList, msg => WriteFriendList(msg, c));
		}

		/// <summary>BlockedList: VI n × (VI id, S name).</summary>
		void SendBlockedList(Character c)
		{
			SendTo(c, NetworkCommandType.BlockedList, msg =>
			{
				msg.WriteVariableInt32(c.m_blocked.Count);
				foreach (Character blocked in c.m_blocked)
				{
					msg.WriteVariableInt32((int)blocked.m_id);
					msg.Write(blocked.m_name);
				}
			});
		}

		void SendClanList(Character c)
		{
			SendTo(c, NetworkCommandType.ClanMessage, msg =>
			{
				msg.WriteVariableInt32(CLAN_LIST);
				WriteClan(msg, c);
			});
		}

		void SendClanListToMembers(Clan clan)
		{
			foreach (Character member in clan.m_members)
				SendClanList(member);
		}

		/// <summary>Party 4: VI n × (S name, VI id, VI zone, VI level, VI class); none when not in a party.</summary>
		void SendPartyConfiguration(Character c)
		{
			SendTo(c, NetworkCommandType.PartyMessage, msg =>
			{
				msg.WriteVariableInt32(PARTY_CONFIGURATION);
				List<Character> members = c.m_party != null ? c.m_party.m_members : new List<Character>();
				msg.WriteVariableInt32(members.Count);
				foreach (Character member in members)
				{
					msg.Write(member.m_name);
					msg.WriteVariableInt32((int)member.m_id);
					msg.WriteVariableInt32(member.m_zoneID);
					msg.WriteVariableInt32(member.m_level);
					msg.WriteVariableInt32(member.m_class);
				}
			});
		}

		#endregion

		#region friends and block list

		/// <summary>VI character id. Answer: ServerFriendRequest to the other player, or ServerFriendReply.</summary>
		void ClientFriendRequest(Session session, NetIncomingMessage msg)
		{
			int id = msg.ReadVariableInt32();
			Character me = session.m_character;
			if (me == null)
				return;
			Character target = World.FindCharacter(id);
			if (target == null || target == me || me.m_friends.Contains(target) || target.HasBlocked(me) || me.HasBlocked(target) || !IsOnline(target))
			{
				SendFriendReply(me, target != null ? target.m_name : string.Empty, REPLY_ERROR);
				return;
			}
			if (target == World.Companion)
			{
				MakeFriends(me, target);
				SendFriendReply(me, target.m_name, REPLY_ACCEPT);
				return;
			}
			if (!target.m_friendRequestsFrom.Contains(me))
				target.m_friendRequestsFrom.Add(me);
			SendFriendRequest(target, me);
		}

		/// <summary>ServerFriendRequest: VI requester id, S requester name.</summary>
		void SendFriendRequest(Character to, Character from)
		{
			SendTo(to, NetworkCommandType.ServerFriendRequest, msg =>
			{
				msg.WriteVariableInt32((int)from.m_id);
				msg.Write(from.m_name);
			});
		}

		/// <summary>ServerFriendReply: S name of the one asked, VI HW_FRIEND_REPLY.</summary>
		void SendFriendReply(Character to, string name, int reply)
		{
			SendTo(to, NetworkCommandType.ServerFriendReply, msg =>
			{
				msg.Write(name);
				msg.WriteVariableInt32(reply);
			});
		}

		void MakeFriends(Character a, Character b)
		{
			if (!a.m_friends.Contains(b))
				a.m_friends.Add(b);
			if (!b.m_friends.Contains(a))
				b.m_friends.Add(a);
			SendFriendList(a);
			SendFriendList(b);
		}

		/// <summary>VI requester id, VI HW_FRIEND_REPLY.</summary>
		void ClientFriendReply(Session session, NetIncomingMessage msg)
		{
			int requesterID = msg.ReadVariableInt32();
			int reply = msg.ReadVariableInt32();
			Character me = session.m_character;
			Character requester = World.FindCharacter(requesterID);
			if (me == null || requester == null || !me.m_friendRequestsFrom.Remove(requester))
				return;
			if (reply == REPLY_ACCEPT)
				MakeFriends(me, requester);
			SendFriendReply(requester, me.m_name, reply == REPLY_ACCEPT ? REPLY_ACCEPT : REPLY_REJECT);
		}

		/// <summary>VI character id; the friendship ends for both.</summary>
		void RemoveFriend(Session session, NetIncomingMessage msg)
		{
			Character me = session.m_character;
			Character other = World.FindCharacter(msg.ReadVariableInt32());
			if (me == null || other == null)
				return;
			me.m_friends.Remove(other);
			other.m_friends.Remove(me);
			SendFriendList(me);
			SendFriendList(other);
		}

		/// <summary>VI character id; its requests to the blocker are dropped.</summary>
		void BlockCharacter(Session session, NetIncomingMessage msg)
		{
			Character me = session.m_character;
			Character other = World.FindCharacter(msg.ReadVariableInt32());
			if (me == null || other == null || other == me)
				return;
			if (!me.m_blocked.Contains(other))
				me.m_blocked.Add(other);
			me.m_friendRequestsFrom.Remove(other);
			me.m_partyRequestsFrom.Remove(other);
			me.m_duelRequestsFrom.Remove(other);
			SendBlockedList(me);
		}

		void UnblockCharacter(Session session, NetIncomingMessage msg)
		{
			Character me = session.m_character;
			Character other = World.FindCharacter(msg.ReadVariableInt32());
			if (me == null || other == null)
				return;
			me.m_blocked.Remove(other);
			SendBlockedList(me);
		}

		/// <summary>Empty. Answer: the friend list, the block list, the clan and the party.</summary>
		void RequestSocialLists(Session session, NetIncomingMessage msg)
		{
			Character me = session.m_character;
			if (me == null)
				return;
			SendFriendList(me);
			SendBlockedList(me);
			SendClanList(me);
			SendPartyConfiguration(me);
		}

		#endregion

		#region party

		void PartyMessage(Session session, NetIncomingMessage msg)
		{
			Character me = session.m_character;
			int type = msg.ReadVariableInt32();
			if (me == null)
				return;
			switch (type)
			{
				case PARTY_REQUEST_FROM_PLAYER:
					PartyRequest(me, World.FindCharacter(msg.ReadVariableInt32()));
					break;
				case PARTY_REPLY_FROM_PLAYER:
					{
						Character requester = World.FindCharacter(msg.ReadVariableInt32());
						int reply = msg.ReadVariableInt32();
						if (requester != null && me.m_partyRequestsFrom.Remove(requester))
							PartyAnswer(requester, me, reply == REPLY_ACCEPT);
						break;
					}
				case PARTY_LEAVE:
					LeaveParty(me);
					break;
			}
		}

		/// <summary>Party 3: VI id of the one asked, VI HW_FRIEND_REPLY.</summary>
		void SendPartyReply(Character to, Character asked, int reply)
		{
			SendTo(to, NetworkCommandType.PartyMessage, msg =>
			{
				msg.WriteVariableInt32(PARTY_REPLY_FROM_SERVER);
				msg.WriteVariableInt32((int)asked.m_id);
				msg.WriteVariableInt32(reply);
			});
		}

		void PartyRequest(Character me, Character invitee)
		{
			if (invitee == null || invitee == me)
				return;
			bool full = me.m_party != null && me.m_party.m_members.Count >= Party.MAX_MEMBERS;
			if (full || invitee.m_party != null || !IsOnline(invitee) || invitee.HasBlocked(me) || me.HasBlocked(invitee))
			{
				SendPartyReply(me, invitee, REPLY_ERROR);
				return;
			}
			if (invitee == World.Companion)
			{
				PartyAnswer(me, invitee, true);
				return;
			}
			if (!invitee.m_partyRequestsFrom.Contains(me))
				invitee.m_partyRequestsFrom.Add(me);
			// Party 1: VI inviter id.
			SendTo(invitee, NetworkCommandType.PartyMessage, msg =>
			{
				msg.WriteVariableInt32(PARTY_REQUEST_FROM_SERVER);
				msg.WriteVariableInt32((int)me.m_id);
			});
		}

		/// <summary>The answer of the one asked; on yes they join the asker's party (made if need be).</summary>
		void PartyAnswer(Character asker, Character asked, bool accept)
		{
			bool joined = accept && asked.m_party == null && (asker.m_party == null || asker.m_party.m_members.Count < Party.MAX_MEMBERS);
			if (joined)
			{
				if (asker.m_party == null)
				{
					asker.m_party = new Party();
					asker.m_party.m_members.Add(asker);
				}
				asker.m_party.m_members.Add(asked);
				asked.m_party = asker.m_party;
			}
			SendPartyReply(asker, asked, joined ? REPLY_ACCEPT : (accept ? REPLY_ERROR : REPLY_REJECT));
			if (joined)
			{
				foreach (Character member in asker.m_party.m_members)
					SendPartyConfiguration(member);
			}
		}

		/// <summary>A party left with one member ends.</summary>
		void LeaveParty(Character me)
		{
			Party party = me.m_party;
			if (party == null)
				return;
			party.m_members.Remove(me);
			me.m_party = null;
			if (party.m_members.Count == 1)
			{
				party.m_members[0].m_party = null;
				SendPartyConfiguration(party.m_members[0]);
				party.m_members.Clear();
			}
			foreach (Character member in party.m_members)
				SendPartyConfiguration(member);
			SendPartyConfiguration(me);
		}

		#endregion

		#region clan

		void ClanMessage(Session session, NetIncomingMessage msg)
		{
			Character me = session.m_character;
			int type = msg.ReadVariableInt32();
			if (me == null)
				return;
			switch (type)
			{
				case CLAN_CREATE:
					CreateClan(session, me, msg.ReadString());
					break;
				case CLAN_INVITE:
					ClanInvite(me, World.FindCharacter(msg.ReadVariableInt32()));
					break;
				case CLAN_INVITE_REPLY:
					{
						int clanID = msg.ReadVariableInt32();
						int reply = msg.ReadVariableInt32();
						int inviterID = msg.ReadVariableInt32();
						ClanInviteReply(me, World.FindClan(clanID), reply == REPLY_ACCEPT, World.FindCharacter(inviterID));
						break;
					}
				case CLAN_PROMOTE:
					{
						Character target = World.FindCharacter(msg.ReadVariableInt32());
						msg.ReadVariableInt32();
						Promote(me, target);
						break;
					}
				case CLAN_DEMOTE:
					{
						Character target = World.FindCharacter(msg.ReadVariableInt32());
						msg.ReadVariableInt32();
						Demote(me, target);
						break;
					}
				case CLAN_DISBAND:
					Disband(me);
					break;
				case CLAN_CHANGE_MESSAGE:
					ChangeClanMessage(me, msg.ReadString());
					break;
			}
		}

		/// <summary>
		/// A free name of 1 to 30 characters, no clan yet, and a clan token carried, which the new
		/// clan uses up (the inventory follows).
		/// </summary>
		void CreateClan(Session session, Character me, string name)
		{
			name = name.Trim();
			Item token = me.m_carried.Find(item => item.m_templateID == World.CLAN_TOKEN_TEMPLATE);
			string refusal = null;
			if (me.m_clan != null)
				refusal = "You are already in a clan.";
			else if (name.Length == 0)
				refusal = "Please enter a clan name.";
			else if (name.Length > Clan.MAX_NAME_LENGTH)
				refusal = "Clan names may have at most " + Clan.MAX_NAME_LENGTH + " characters.";
			else if (!World.IsClanNameFree(name))
				refusal = "A clan called " + name + " already exists.";
			else if (token == null)
				refusal = "You need a clan token to create a clan.";
			if (refusal != null)
			{
				SendSystemLine(me, refusal);
				return;
			}
			if (token.m_count > 1)
				token.m_count--;
			else
				me.m_carried.Remove(token);
			SendTo(me, NetworkCommandType.InventoryUpdate, msg => MessageBlocks.WriteInventoryWithMoney(msg, me));
			Clan clan = World.CreateClan(name, me);
			Console.WriteLine("game: " + me.m_name + " created clan " + name + " (" + clan.m_id + ")");
			SendClanList(me);
		}

		void ClanInvite(Character me, Character target)
		{
			Clan clan = me.m_clan;
			if (clan == null || target == null || target == me)
				return;
			if (target.m_clan != null || !IsOnline(target) || target.HasBlocked(me))
			{
				SendSystemLine(me, target.m_name + " cannot join your clan.");
				return;
			}
			if (target == World.Companion)
			{
				ClanInviteReply(target, clan, true, me);
				return;
			}
			if (!target.m_clanInvitesFrom.Contains(clan))
				target.m_clanInvitesFrom.Add(clan);
			SendClanInvite(target, me);
		}

		/// <summary>Clan 8: VI clan id, S clan name, VI inviter id, S inviter name.</summary>
		void SendClanInvite(Character to, Character inviter)
		{
			Clan clan = inviter.m_clan;
			SendTo(to, NetworkCommandType.ClanMessage, msg =>
			{
				msg.WriteVariableInt32(CLAN_INVITE_SERVER_REQUEST);
				msg.WriteVariableInt32(clan.m_id);
				msg.Write(clan.m_name);
				msg.WriteVariableInt32((int)inviter.m_id);
				msg.Write(inviter.m_name);
			});
		}

		void ClanInviteReply(Character me, Clan clan, bool accept, Character inviter)
		{
			if (clan == null || (me != World.Companion && !me.m_clanInvitesFrom.Remove(clan)))
				return;
			if (!accept || me.m_clan != null || clan.m_members.Count == 0)
			{
				if (inviter != null)
					SendSystemLine(inviter, me.m_name + " declined to join your clan.");
				return;
			}
			World.JoinClan(clan, me, Clan.RANK_RECRUIT);
			SendClanListToMembers(clan);
		}

		/// <summary>One rank up; only a higher rank may promote, and a leader who makes another leader steps down.</summary>
		void Promote(Character me, Character target)
		{
			Clan clan = me.m_clan;
			if (clan == null || target == null || target == me || target.m_clan != clan || target.m_clanRank >= Clan.RANK_LEADER)
				return;
			int newRank = target.m_clanRank + 1;
			if (me.m_clanRank != Clan.RANK_LEADER && me.m_clanRank <= newRank)
			{
				SendSystemLine(me, "You cannot promote " + target.m_name + ".");
				return;
			}
			target.m_clanRank = newRank;
			if (newRank == Clan.RANK_LEADER)
				me.m_clanRank = Clan.RANK_GENERAL;
			SendClanListToMembers(clan);
		}

		/// <summary>One rank down; below recruit is out of the clan. Anyone may demote themselves.</summary>
		void Demote(Character me, Character target)
		{
			Clan clan = me.m_clan;
			if (clan == null || target == null || target.m_clan != clan)
				return;
			if (target != me && me.m_clanRank <= target.m_clanRank)
			{
				SendSystemLine(me, "You cannot demote " + target.m_name + ".");
				return;
			}
			if (target.m_clanRank > Clan.RANK_RECRUIT)
				target.m_clanRank--;
			else
			{
				World.LeaveClan(target);
				SendClanList(target);
			}
			SendClanListToMembers(clan);
		}

		void Disband(Character me)
		{
			Clan clan = me.m_clan;
			if (clan == null || me.m_clanRank != Clan.RANK_LEADER)
				return;
			foreach (Character member in new List<Character>(clan.m_members))
			{
				World.LeaveClan(member);
				SendClanList(member);
			}
		}

		void ChangeClanMessage(Character me, string message)
		{
			Clan clan = me.m_clan;
			if (clan == null || me.m_clanRank < Clan.RANK_GENERAL)
				return;
			clan.m_message = message;
			SendClanListToMembers(clan);
		}

		#endregion

		#region duel

		void PVPMessage(Session session, NetIncomingMessage msg)
		{
			Character me = session.m_character;
			int type = msg.ReadVariableInt32();
			if (me == null)
				return;
			switch (type)
			{
				case DUEL_CLIENT_REQUEST:
					DuelRequest(me, World.FindCharacter((int)msg.ReadVariableUInt32()));
					break;
				case DUEL_CLIENT_REPLY:
					{
						bool accept = msg.ReadByte() == 1;
						Character challenger = World.FindCharacter((int)msg.ReadVariableUInt32());
						if (challenger != null && me.m_duelRequestsFrom.Remove(challenger))
							DuelAnswer(challenger, me, accept);
						break;
					}
			}
		}

		/// <summary>PvP 3: B accepted, VU id of the one challenged, S message.</summary>
		void SendDuelReply(Character to, Character target, bool accepted, string message)
		{
			SendTo(to, NetworkCommandType.PVPMessage, msg =>
			{
				msg.WriteVariableInt32(DUEL_SERVER_REPLY);
				msg.Write((byte)(accepted ? 1 : 0));
				msg.WriteVariableUInt32(target.m_id);
				msg.Write(message);
			});
		}

		void DuelRequest(Character me, Character target)
		{
			if (target == null || target == me)
				return;
			string refusal = null;
			if (me.m_duel != null || target.m_duel != null)
				refusal = "already in a duel";
			else if (!IsOnline(target) || target.m_zoneID != me.m_zoneID)
				refusal = "not nearby";
			else if (target.HasBlocked(me))
				refusal = "declined";
			if (refusal != null)
			{
				SendDuelReply(me, target, false, refusal);
				return;
			}
			if (target == World.Companion)
			{
				DuelAnswer(me, target, true);
				return;
			}
			if (!target.m_duelRequestsFrom.Contains(me))
				target.m_duelRequestsFrom.Add(me);
			SendDuelChallenge(target, me);
		}

		/// <summary>PvP 1: VU challenger id.</summary>
		void SendDuelChallenge(Character to, Character challenger)
		{
			SendTo(to, NetworkCommandType.PVPMessage, msg =>
			{
				msg.WriteVariableInt32(DUEL_SERVER_REQUEST);
				msg.WriteVariableUInt32(challenger.m_id);
			});
		}

		void DuelAnswer(Character challenger, Character target, bool accept)
		{
			bool begins = accept && challenger.m_duel == null && target.m_duel == null;
			SendDuelReply(challenger, target, begins, begins || !accept ? string.Empty : "already in a duel");
			if (begins)
				BeginDuel(challenger, target);
		}

		/// <summary>
		/// PvP 4 to both: D start, D end (server NetTime), VU opponent id. At the start each duelist's
		/// hostile players (PlayerHateList) hold the opponent, which begins the fight on the client; the
		/// duel ends in a time-out at its end time unless it ended before.
		/// </summary>
		void BeginDuel(Character challenger, Character target)
		{
			Duel duel = new Duel();
			duel.m_challenger = challenger;
			duel.m_target = target;
			duel.m_start = NetTime.Now + World.DUEL_COUNTDOWN;
			duel.m_end = duel.m_start + World.m_duelSeconds;
			challenger.m_duel = duel;
			target.m_duel = duel;
			foreach (Character c in new[] { challenger, target })
			{
				Character opponent = duel.OpponentOf(c);
				SendTo(c, NetworkCommandType.PVPMessage, msg =>
				{
					msg.WriteVariableInt32(DUEL_BEGIN);
					msg.Write(duel.m_start);
					msg.Write(duel.m_end);
					msg.WriteVariableUInt32(opponent.m_id);
				});
			}
			duel.m_timer = new System.Threading.Timer(state =>
			{
				lock (World.Lock)
				{
					if (duel.m_challenger.m_duel != duel)
						return;
					if (duel.m_begun)
					{
						EndDuel(duel, DUEL_TIME_OUT, "Time ran out");
						return;
					}
					duel.m_begun = true;
					SendHateList(duel.m_challenger, duel.m_target);
					SendHateList(duel.m_target, duel.m_challenger);
					duel.m_timer.Change(TimeSpan.FromSeconds(Math.Max(0, duel.m_end - NetTime.Now)), System.Threading.Timeout.InfiniteTimeSpan);
				}
			}, null, TimeSpan.FromSeconds(duel.m_start - NetTime.Now), System.Threading.Timeout.InfiniteTimeSpan);
		}

		/// <summary>PlayerHateList: VI n × VU id of a player hostile to the character (none: n = 0).</summary>
		void SendHateList(Character to, Character hostile)
		{
			SendTo(to, NetworkCommandType.PlayerHateList, msg =>
			{
				msg.WriteVariableInt32(hostile != null ? 1 : 0);
				if (hostile != null)
					msg.WriteVariableUInt32(hostile.m_id);
			});
		}

		/// <summary>The duelist's health ran out: his opponent wins.</summary>
		internal void DuelLost(Character loser)
		{
			if (loser.m_duel != null)
				EndDuel(loser.m_duel, DUEL_DEFEAT, loser.m_name + " is defeated", loser);
		}

		/// <summary>
		/// PvP 5 to both: VU opponent id, VI end condition (CDuelTarget.DUEL_END_CONDITIONS; with a
		/// loser, defeat for him and victory for the other), S message. The companion is healed.
		/// </summary>
		void EndDuel(Duel duel, int endCondition, string message, Character loser = null)
		{
			if (duel.m_challenger.m_duel != duel)
				return;
			duel.m_challenger.m_duel = null;
			duel.m_target.m_duel = null;
			duel.m_timer.Dispose();
			foreach (Character c in new[] { duel.m_challenger, duel.m_target })
			{
				Character opponent = duel.OpponentOf(c);
				SendTo(c, NetworkCommandType.PVPMessage, msg =>
				{
					msg.WriteVariableInt32(DUEL_END);
					msg.WriteVariableUInt32(opponent.m_id);
					msg.WriteVariableInt32(loser == null ? endCondition : c == loser ? DUEL_DEFEAT : DUEL_VICTORY);
					msg.Write(message);
				});
				if (c == World.Companion)
					c.m_health = c.MaxHealth;
				if (duel.m_begun)
					SendHateList(c, null);
			}
		}

		#endregion

		#region entering a zone

		/// <summary>
		/// The player's zone has loaded: the companion stands beside them (CharacterZoningIn, before
		/// AllZoningMessagesSent, so no model is queued to load), then the friend and block lists
		/// and the party follow.
		/// </summary>
		internal void ZoneEntered(Session session)
		{
			Character me = session.m_character;
			Character companion = World.Companion;
			if (companion.m_duel == null)
			{
				companion.m_zoneID = me.m_zoneID;
				companion.m_x = me.m_x + 3f;
				companion.m_y = me.m_y;
				companion.m_z = me.m_z + 3f;
			}
			SendTo(me, NetworkCommandType.CharacterZoningIn, msg => WriteBasicPC(msg, companion));
			SendFriendList(me);
			SendBlockedList(me);
			if (me.m_party != null)
				SendPartyConfiguration(me);
		}

		/// <summary>
		/// The zone's messages have all come: the companion's place, as the zone's position updates
		/// give it (BatchZonePositionUpdate: D server time, VI n × (VU id, F x, y, z, F y angle, B
		/// flying)), so the client builds his model near the player.
		/// </summary>
		internal void CompanionInView(Session session)
		{
			Character companion = World.Companion;
			if (companion.m_zoneID != session.m_character.m_zoneID)
				return;
			SendTo(session.m_character, NetworkCommandType.BatchZonePositionUpdate, msg =>
			{
				msg.Write(NetTime.Now);
				msg.WriteVariableInt32(1);
				msg.WriteVariableUInt32(companion.m_id);
				msg.Write(companion.m_x);
				msg.Write(companion.m_y);
				msg.Write(companion.m_z);
				msg.Write(companion.m_direction);
				msg.Write((byte)0);
			});
		}

		/// <summary>
		/// BPC (CBasicPC): VU id, S name, S clan, VI race, face, skin, skin colour, hair, hair colour,
		/// face accessory, its colour, F scale, B gender, B show helmet, B show fashion, 20 × VI
		/// equipped template, VI zone, level, class, F attack range, VI attack speed, pvp level, pvp
		/// rating, F x, y, z, direction.
		/// </summary>
		static void WriteBasicPC(NetOutgoingMessage msg, Character c)
		{
			msg.WriteVariableUInt32(c.m_id);
			msg.Write(c.m_name);
			msg.Write(c.m_clanName);
			msg.WriteVariableInt32(c.m_race);
			msg.WriteVariableInt32(c.m_face);
			msg.WriteVariableInt32(c.m_skin);
			msg.WriteVariableInt32(c.m_skinColour);
			msg.WriteVariableInt32(c.m_hair);
			msg.WriteVariableInt32(c.m_hairColour);
			msg.WriteVariableInt32(c.m_faceAccessory);
			msg.WriteVariableInt32(c.m_faceAccessoryColour);
			msg.Write(c.m_scale);
			msg.Write((byte)c.m_gender);
			msg.Write((byte)(c.m_showHelmet ? 1 : 0));
			msg.Write((byte)(c.m_showFashion ? 1 : 0));
			for (int slot = 0; slot < Character.EQUIPMENT_SLOTS; slot++)
				msg.WriteVariableInt32(c.m_equipped[slot] != null ? c.m_equipped[slot].m_templateID : 0);
			msg.WriteVariableInt32(c.m_zoneID);
			msg.WriteVariableInt32(c.m_level);
			msg.WriteVariableInt32(c.m_class);
			msg.Write(0.5f);
			msg.WriteVariableInt32(1000);
			msg.WriteVariableInt32(c.m_pvpLevel);
			msg.WriteVariableInt32(c.m_pvpRating);
			msg.Write(c.m_x);
			msg.Write(c.m_y);
			msg.Write(c.m_z);
			msg.Write(c.m_direction);
		}

		#endregion

		#region the companion's own requests

		/// <summary>The companion asks a player to be friends; the player's answer comes as ClientFriendReply.</summary>
		internal void CompanionAsksFriend(Character player)
		{
			Character companion = World.Companion;
			if (!player.m_friendRequestsFrom.Contains(companion))
				player.m_friendRequestsFrom.Add(companion);
			SendFriendRequest(player, companion);
		}

		/// <summary>The companion invites a player to a party; the answer comes as a party reply.</summary>
		internal void CompanionInvitesToParty(Character player)
		{
			Character companion = World.Companion;
			if (!player.m_partyRequestsFrom.Contains(companion))
				player.m_partyRequestsFrom.Add(companion);
			SendTo(player, NetworkCommandType.PartyMessage, msg =>
			{
				msg.WriteVariableInt32(PARTY_REQUEST_FROM_SERVER);
				msg.WriteVariableInt32((int)companion.m_id);
			});
		}

		/// <summary>The companion invites a player to his clan; the answer comes as a clan invite reply.</summary>
		internal void CompanionInvitesToClan(Character player)
		{
			Character companion = World.Companion;
			if (companion.m_clan == null)
				return;
			if (!player.m_clanInvitesFrom.Contains(companion.m_clan))
				player.m_clanInvitesFrom.Add(companion.m_clan);
			SendClanInvite(player, companion);
		}

		/// <summary>The companion challenges a player to a duel; the answer comes as a duel reply.</summary>
		internal void CompanionChallenges(Character player)
		{
			Character companion = World.Companion;
			if (!player.m_duelRequestsFrom.Contains(companion))
				player.m_duelRequestsFrom.Add(companion);
			SendDuelChallenge(player, companion);
		}

		#endregion
	}
}
