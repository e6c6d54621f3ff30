// Stand-in for the game's server: the state it keeps in memory (accounts, guest accounts, characters).
using System;
using System.Collections.Generic;

namespace GameServer
{
	internal partial class Account
	{
		internal string m_user;
		internal string m_password;
		internal string m_email = string.Empty;
		internal bool m_guest;
		internal int m_numSlots = World.CHARACTER_SLOTS;
		internal int m_lastSelectedCharacterID = -1;
		/// <summary>A slot per index, null when free.</summary>
		internal Character[] m_slots = new Character[World.CHARACTER_SLOTS];

		internal int NumCharacters
		{
			get
			{
				int count = 0;
				foreach (Character character in m_slots)
				{
					if (character != null)
						count++;
				}
				return count;
			}
		}
	}

	internal partial class Item
	{
		internal int m_serverID;
		internal int m_templateID;
		internal int m_count = 1;
		internal bool m_bound;
		internal int m_charges;
		internal bool m_favourite;
	}

	internal partial class Skill
	{
		internal int m_skillID;
		internal int m_level;
		internal int m_maxLevel;
		internal float m_weaponDelay;
	}

	internal partial class Character
	{
		internal const int EQUIPMENT_SLOTS = 20;
		internal const int BAG_SIZE = 30;
		internal const int BANK_SIZE = 50;
		/// <summary>Carried entries beyond which fast travel takes a teleport token.</summary>
		internal const int FAST_TRAVEL_LIMIT = 20;

		internal uint m_id;
		internal string m_name;
		internal string m_clanName = string.Empty;
		internal int m_race;
		internal int m_class;
		internal int m_gender;
		internal int m_level = 1;
		internal int m_zoneID;
		internal float m_x, m_y, m_z, m_direction;

		internal int m_face, m_skin, m_skinColour, m_hair, m_hairColour, m_faceAccessory, m_faceAccessoryColour;
		internal float m_scale = 1f;
		internal bool m_showHelmet = true;
		internal bool m_showFashion = true;

		internal int m_coins;
		internal int m_platinum;
		internal Item[] m_equipped = new Item[EQUIPMENT_SLOTS];
		internal List<Item> m_carried = new List<Item>();
		internal List<Skill> m_skills = new List<Skill>();

		internal float m_experience;
		internal int m_health, m_energy;
		internal int m_strength = 10, m_dexterity = 10, m_focus = 10, m_vitality = 10;
		internal int m_attributePoints;
		internal int m_skillPoints = 1;
		internal int m_pvpLevel, m_pvpRating, m_pvpExperience;

		internal List<int> m_teleportPoints = new List<int>();
		internal List<int> m_knownZones = new List<int>();

		internal int MaxHealth { get { return m_vitality * 10 + (m_level - 1) * 10; } }
		internal int MaxEnergy { get { return m_focus * 10 + (m_level - 1) * 5; } }
	}

	/// <summary>
	/// Everything the server holds; callers lock Lock around each request.
	/// </summary>
	internal partial class World
	{
		internal const int CHARACTER_SLOTS = 5;
		internal const int START_ZONE = 0;
		internal const int START_COINS = 0;

		internal readonly object Lock = new object();
		readonly Dictionary<string, Account> m_accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
		readonly Dictionary<uint, Character> m_characters = new Dictionary<uint, Character>();
		uint m_nextCharacterID = 1;

		internal Account FindAccount(string user)
		{
			Account account;
			return user != null && m_accounts.TryGetValue(user, out account) ? account : null;
		}

		internal bool IsAccountNameFree(string user)
		{
			return !string.IsNullOrEmpty(user) && !m_accounts.ContainsKey(user);
		}

		internal Account CreateAccount(string user, string password, string email, bool guest)
		{
			Account account = new Account();
			account.m_user = user;
			account.m_password = password;
			account.m_email = email ?? string.Empty;
			account.m_guest = guest;
			m_accounts[user] = account;
			return account;
		}

		internal void RemoveAccount(Account account)
		{
			foreach (Character character in account.m_slots)
			{
				if (character != null)
					m_characters.Remove(character.m_id);
			}
			m_accounts.Remove(account.m_user);
		}

		internal bool IsCharacterNameFree(string name)
		{
			foreach (Character character in m_characters.Values)
			{
				if (string.Equals(character.m_name, name, StringComparison.OrdinalIgnoreCase))
					return false;
			}
			return true;
		}

		internal IEnumerable<string> CharacterNames
		{
			get
			{
				foreach (Character character in m_characters.Values)
					yield return character.m_name;
			}
		}

		/// <summary>
		/// A new character at the start zone's origin with full health and energy; the account's
		/// first free slot holds it.
		/// </summary>
		internal Character CreateCharacter(Account account, int slot, string name)
		{
			Character character = new Character();
			character.m_id = m_nextCharacterID++;
			character.m_name = name;
			character.m_zoneID = START_ZONE;
			character.m_coins = START_COINS;
			character.m_knownZones.Add(START_ZONE);
			character.m_health = character.MaxHealth;
			character.m_energy = character.MaxEnergy;
			account.m_slots[slot] = character;
			m_characters[character.m_id] = character;
			return character;
		}

		internal void DeleteCharacter(Account account, int slot)
		{
			Character character = account.m_slots[slot];
			account.m_slots[slot] = null;
			m_characters.Remove(character.m_id);
			if (account.m_lastSelectedCharacterID == (int)character.m_id)
				account.m_lastSelectedCharacterID = -1;
		}
	}
}
