// Stand-in for the game's server: the social state it keeps (friends, block lists, requests waiting
// for an answer, parties, clans, duels, support requests) and the second character the server plays
// itself, so a lone player has someone to befriend, invite, and duel.
using System;
using System.Collections.Generic;

namespace GameServer
{
	internal partial class Character
	{
		internal List<Character> m_friends = new List<Character>();
		internal List<Character> m_blocked = new List<Character>();
		/// <summary>Who asked this character to be friends, to join a party or to duel, not yet answered.</summary>
		internal List<Character> m_friendRequestsFrom = new List<Character>();
		internal List<Character> m_partyRequestsFrom = new List<Character>();
		internal List<Character> m_duelRequestsFrom = new List<Character>();
		internal List<Clan> m_clanInvitesFrom = new List<Clan>();
		internal Party m_party;
		internal Clan m_clan;
		internal int m_clanRank;
		internal Duel m_duel;

		internal bool HasBlocked(Character other)
		{
			return m_blocked.Contains(other);
		}
	}

	internal partial class Account
	{
		internal List<SupportRequest> m_supportRequests = new List<SupportRequest>();
	}

	internal class SupportRequest
	{
		internal string m_characterName;
		internal string m_subject;
		internal string m_body;
	}

	internal class Party
	{
		internal const int MAX_MEMBERS = 5;
		internal List<Character> m_members = new List<Character>();
	}

	internal class Clan
	{
		internal const int MAX_NAME_LENGTH = 30;
		// CClan.CLAN_RANK
		internal const int RANK_RECRUIT = 0;
		internal const int RANK_GENERAL = 3;
		internal const int RANK_LEADER = 4;

		internal int m_id;
		internal string m_name;
		internal string m_message = string.Empty;
		internal List<Character> m_members = new List<Character>();
	}

	internal class Duel
	{
		internal Character m_challenger;
		internal Character m_target;
		/// <summary>Server NetTime seconds.</summary>
		internal double m_start;
		internal double m_end;
		/// <summary>The countdown is over and the duelists are hostile to each other.</summary>
		internal bool m_begun;
		internal System.Threading.Timer m_timer;

		internal Character OpponentOf(Character c)
		{
			return c == m_challenger ? m_target : m_challenger;
		}
	}

	internal partial class World
	{
		/// <summary>The second character: played by the server, always online, in the start zone.</summary>
		internal const string COMPANION_NAME = "Cadoc";
		/// <summary>Seconds from a duel's acceptance to its start (the client counts the last three down).</summary>
		internal const double DUEL_COUNTDOWN = 5.0;
		/// <summary>The clan-token item: its template id (HW_ITEM_TYPE_CLAN_TOKEN).</summary>
		internal const int CLAN_TOKEN_TEMPLATE = 6;

		/// <summary>Seconds a duel runs before it ends in a time-out.</summary>
		internal double m_duelSeconds = 120.0;

		Character m_companion;
		readonly Dictionary<int, Clan> m_clans = new Dictionary<int, Clan>();
		int m_nextClanID = 1;

		internal Character Companion
		{
			get
			{
				if (m_companion == null)
				{
					Character c = new Character();
					c.m_id = m_nextCharacterID++;
					c.m_name = COMPANION_NAME;
					c.m_race = 1;
					c.m_gender = 1;
					c.m_class = 1;
					c.m_level = 5;
					c.m_zoneID = START_ZONE;
					c.m_x = 4f;
					c.m_z = 4f;
					c.m_health = c.MaxHealth;
					c.m_energy = c.MaxEnergy;
					m_characters[c.m_id] = c;
					m_companion = c;
				}
				return m_companion;
			}
		}

		internal Character FindCharacter(int id)
		{
			Character character;
			if (id == (int)Companion.m_id)
				return m_companion;
			return id > 0 && m_characters.TryGetValue((uint)id, out character) ? character : null;
		}

		internal IEnumerable<Clan> Clans
		{
			get { return m_clans.Values; }
		}

		internal bool IsClanNameFree(string name)
		{
			foreach (Clan clan in m_clans.Values)
			{
				if (string.Equals(clan.m_name, name, StringComparison.OrdinalIgnoreCase))
					return false;
			}
			return true;
		}

		internal Clan CreateClan(string name, Character leader)
		{
			Clan clan = new Clan();
			clan.m_id = m_nextClanID++;
			clan.m_name = name;
			m_clans[clan.m_id] = clan;
			JoinClan(clan, leader, Clan.RANK_LEADER);
			return clan;
		}

		internal Clan FindClan(int id)
		{
			Clan clan;
			return m_clans.TryGetValue(id, out clan) ? clan : null;
		}

		internal void JoinClan(Clan clan, Character c, int rank)
		{
			clan.m_members.Add(c);
			c.m_clan = clan;
			c.m_clanRank = rank;
			c.m_clanName = clan.m_name;
		}

		internal void LeaveClan(Character c)
		{
			Clan clan = c.m_clan;
			if (clan == null)
				return;
			clan.m_members.Remove(c);
			c.m_clan = null;
			c.m_clanRank = 0;
			c.m_clanName = string.Empty;
			if (clan.m_members.Count == 0)
				m_clans.Remove(clan.m_id);
		}
	}
}
