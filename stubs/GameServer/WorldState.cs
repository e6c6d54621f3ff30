// Stand-in for the game's server: the in-world state (zones with their mobs, NPCs and items on the
// ground, who is in which zone) kept beside the accounts and characters of World.cs, and the zone
// and skill data it reads from the game's own data files (map_list.txt, Zones/*/zonepoints.txt,
// skills_list.txt) so that its answers agree with what the client shows.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;

namespace GameServer
{
	/// <summary>A mob or NPC standing in a zone.</summary>
	internal partial class Mob
	{
		internal int m_id;
		internal int m_templateID;
		internal int m_zoneID;
		internal float m_x, m_y, m_z;
		internal int m_level;
		internal int m_health, m_maxHealth;
		internal int m_energy;
		// Below 50 hostile (attack), 50 friendly (talk), -5 to be inspected.
		internal int m_opinion;
		internal int m_conversationID = -1;
		/// <summary>Brings a killed mob back (World.MOB_RESPAWN_SECONDS).</summary>
		internal System.Threading.Timer m_respawn;

		internal bool Dead { get { return m_health <= 0; } }
		internal float Experience { get { return m_level * 10f; } }
		internal int HitDamage { get { return m_level * 5; } }
	}

	/// <summary>An item lying in a zone, to be picked up.</summary>
	internal partial class GroundItem
	{
		internal int m_spawnID;
		internal int m_templateID;
		internal int m_count = 1;
		internal int m_zoneID;
		internal float m_x, m_y, m_z;
	}

	/// <summary>A zone's map: its bounds, the levels its links need, its waypoint stones.</summary>
	internal partial class ZoneMap
	{
		internal int m_zoneID;
		internal float m_left, m_right, m_bottom, m_top;
		internal Dictionary<int, int> m_linkMinLevel = new Dictionary<int, int>();
		internal List<Stone> m_stones = new List<Stone>();
	}

	internal partial class Stone
	{
		internal int m_teleportID;
		internal string m_name;
		internal int m_zoneID;
		internal float m_x, m_y, m_z;
		internal bool m_freeTravel;
	}

	internal partial class ZonePoint
	{
		internal int m_id;
		internal int m_zoneID;
		internal int m_targetStartPoint;
		internal int m_targetZoneID;
		internal float m_x, m_y, m_z;
	}

	/// <summary>One level of a skill: what it costs and what it deals (skills_list.txt).</summary>
	internal partial class SkillLevel
	{
		internal int m_level;
		internal double m_initialDamage;
		internal double m_baseDamage;
		internal float m_rechargeTime;
		internal int m_energyCost;
		internal int m_minCharacterLevel;

		internal int Damage { get { return (int)Math.Ceiling(m_baseDamage + m_initialDamage); } }
	}

	internal partial class Character
	{
		internal bool m_dead;
		internal int m_lastEmote = -1;
		internal int m_attackTargetID = -1;
		internal Dictionary<int, List<KeyValuePair<int, int>>> m_hudSlots = new Dictionary<int, List<KeyValuePair<int, int>>>();
		/// <summary>Ability id and level.</summary>
		internal Dictionary<int, int> m_abilities = new Dictionary<int, int>();

		/// <summary>Experience needed to leave the current level.</summary>
		internal float ExperienceToLevel { get { return m_level * 20f; } }
	}

	internal partial class World
	{
		internal const int FIRST_MOB_ID = 100;
		internal const int FIRST_SPAWN_ID = 200;
		internal const int ATTRIBUTE_POINTS_PER_LEVEL = 5;
		internal const int SKILL_POINTS_PER_LEVEL = 1;
		internal const int MOB_RESPAWN_SECONDS = 10;
		/// <summary>How near (x, z) a move must come to a waypoint stone to find it.</summary>
		internal const float WAYPOINT_RANGE = 3f;
		internal static readonly int[] TotemTemplates = { 7, 8 };
		internal const int TELEPORT_TOKEN_TEMPLATE = 5;

		/// <summary>What was said, as delivered: channel, from, text.</summary>
		internal readonly List<string> m_chatLog = new List<string>();
		internal readonly List<Mob> m_mobs = new List<Mob>();
		internal readonly List<GroundItem> m_groundItems = new List<GroundItem>();
		internal readonly Dictionary<int, ZoneMap> m_maps = new Dictionary<int, ZoneMap>();
		internal readonly List<ZonePoint> m_zonePoints = new List<ZonePoint>();
		internal readonly Dictionary<int, List<SkillLevel>> m_skillLevels = new Dictionary<int, List<SkillLevel>>();
		int m_nextItemServerID = 1000;
		int m_nextSpawnID = FIRST_SPAWN_ID;
		/// <summary>What a mob drops when killed: mob template, item template (wolf: pelt, bear and boar: potion, bandit: sword).</summary>
		static readonly int[,] s_drops = { { 1, 500 }, { 2, 110 }, { 5, 110 }, { 6, 100 } };

		/// <summary>
		/// "user:password:character": an account with one warrior, as if made through the menu; then
		/// optionally ":email", ":gold:platinum:tokens" and ":template*count,..." items carried.
		/// </summary>
		internal Character HoldAccount(string spec)
		{
			string[] parts = spec.Split(':');
			if (parts.Length < 3 || parts.Length == 5 || parts.Length == 6 || parts.Length > 8 || parts[0].Length == 0 || parts[2].Length == 0)
				throw new ArgumentException("account setting is user:password:character[:email[:gold:platinum:tokens[:template*count,...]]], not " + spec);
			lock (Lock)
			{
				Account account = FindAccount(parts[0]) ?? CreateAccount(parts[0], parts[1], string.Empty, false);
				if (parts.Length > 3)
					account.m_email = parts[3];
				Character character = CreateCharacter(account, 0, parts[2]);
				character.m_race = 1;
				character.m_gender = 1;
				character.m_class = 1;
				character.m_skills.Add(new Skill { m_skillID = 1, m_level = 0, m_maxLevel = 1, m_weaponDelay = 1f });
				character.m_skills.Add(new Skill { m_skillID = 2, m_level = 0, m_maxLevel = 0, m_weaponDelay = 1f });
				account.m_lastSelectedCharacterID = (int)character.m_id;
				if (parts.Length > 4)
				{
					character.m_coins = int.Parse(parts[4]);
					character.m_platinum = int.Parse(parts[5]);
					AddItems(character.m_carried, Character.BAG_SIZE, TOKEN_TEMPLATE, int.Parse(parts[6]));
				}
				if (parts.Length > 7)
				{
					foreach (string entry in parts[7].Split(',', StringSplitOptions.RemoveEmptyEntries))
					{
						string[] item = entry.Split('*');
						AddItems(character.m_carried, Character.BAG_SIZE, int.Parse(item[0]), item.Length > 1 ? int.Parse(item[1]) : 1);
					}
				}
				return character;
			}
		}

		/// <summary>
		/// The zones' maps and zone points and the skills from the data folder, then what stands in
		/// the zones: in the start zone a wolf, a bear, the druid who teaches an ability, an item and two
		/// wolf pelts on the ground, the farmer, the bounty board, the merchant (shop, bank, post, token
		/// vendor), a standing stone to inspect and a boar; in the next zone a wolf and a bandit.
		/// </summary>
		internal void LoadZoneData(string dataDir)
		{
			if (dataDir != null)
			{
				LoadMaps(Path.Combine(dataDir, "map_list.txt"));
				foreach (ZoneMap map in m_maps.Values)
					LoadZonePoints(map.m_zoneID, Path.Combine(dataDir, "Zones", "Zone" + map.m_zoneID, "zonepoints.txt"));
				LoadSkills(Path.Combine(dataDir, "skills_list.txt"));
			}
			AddMob(0, 1, 1, 30, 6, 0, 6, 0, -1);
			AddMob(0, 2, 3, 80, -6, 0, 6, 0, -1);
			AddMob(0, 3, 10, 500, 0, 0, 3.5f, 50, 3);
			AddMob(1, 1, 2, 40, 5, 0, -5, 0, -1);
			AddMob(0, 101, 5, 200, 3, 0, 3, 50, 1);
			AddMob(0, 110, 1, 100, -3, 0, 3, 50, 440);
			AddMob(0, 120, 5, 200, -1.5f, 0, 2, 50, 2);
			AddMob(0, 4, 1, 100, 1.5f, 0, 6, -5, -1);
			AddMob(0, 5, 1, 30, 4.5f, 0, 9.5f, 0, -1);
			AddMob(1, 6, 2, 40, -3, 0, -11, 0, -1);
			m_groundItems.Add(new GroundItem { m_spawnID = NextSpawnID(), m_templateID = 100, m_count = 1, m_zoneID = 0, m_x = 2, m_y = 0, m_z = 2 });
			m_groundItems.Add(new GroundItem { m_spawnID = NextSpawnID(), m_templateID = 500, m_count = 2, m_zoneID = 0, m_x = 1, m_y = 0, m_z = 4 });
		}

		void AddMob(int zone, int template, int level, int health, float x, float y, float z, int opinion, int conversation)
		{
			m_mobs.Add(new Mob
			{
				m_id = FIRST_MOB_ID + m_mobs.Count, m_templateID = template, m_zoneID = zone, m_level = level, m_health = health, m_maxHealth = health,
				m_energy = 0, m_x = x, m_y = y, m_z = z, m_opinion = opinion, m_conversationID = conversation
			});
		}

		internal Mob FindMob(int id)
		{
			foreach (Mob mob in m_mobs)
			{
				if (mob.m_id == id)
					return mob;
			}
			return null;
		}

		internal GroundItem FindGroundItem(int spawnID)
		{
			foreach (GroundItem item in m_groundItems)
			{
				if (item.m_spawnID == spawnID)
					return item;
			}
			return null;
		}

		internal Character FindCharacter(string name)
		{
			foreach (Character character in m_characters.Values)
			{
				if (string.Equals(character.m_name, name, StringComparison.OrdinalIgnoreCase))
					return character;
			}
			return null;
		}

		internal int NextItemServerID()
		{
			return m_nextItemServerID++;
		}

		internal int NextSpawnID()
		{
			return m_nextSpawnID++;
		}

		/// <summary>The item a mob of the template drops, 0 for none.</summary>
		internal static int DropOf(int mobTemplate)
		{
			for (int i = 0; i < s_drops.GetLength(0); i++)
			{
				if (s_drops[i, 0] == mobTemplate)
					return s_drops[i, 1];
			}
			return 0;
		}

		internal ZoneMap MapOf(int zoneID)
		{
			ZoneMap map;
			return m_maps.TryGetValue(zoneID, out map) ? map : null;
		}

		internal SkillLevel FindSkillLevel(int skillID, int level)
		{
			List<SkillLevel> levels;
			if (!m_skillLevels.TryGetValue(skillID, out levels))
				return null;
			foreach (SkillLevel skillLevel in levels)
			{
				if (skillLevel.m_level == level)
					return skillLevel;
			}
			return null;
		}

		/// <summary>"zone,links,stones,file,left,right,bottom,top[,access]", then the link and stone lines.</summary>
		void LoadMaps(string file)
		{
			if (!File.Exists(file))
				return;
			string[] lines = File.ReadAllLines(file);
			for (int i = 0; i < lines.Length; i++)
			{
				if (lines[i].Trim().Length == 0)
					continue;
				string[] args = lines[i].Split(',');
				ZoneMap map = new ZoneMap();
				map.m_zoneID = int.Parse(args[0]);
				int links = int.Parse(args[1]);
				int stones = int.Parse(args[2]);
				map.m_left = Float(args[4]);
				map.m_right = Float(args[5]);
				map.m_bottom = Float(args[6]);
				map.m_top = Float(args[7]);
				for (int l = 0; l < links; l++)
				{
					string[] link = lines[++i].Split(',');
					map.m_linkMinLevel[int.Parse(link[0])] = int.Parse(link[1]);
				}
				for (int s = 0; s < stones; s++)
				{
					string[] stone = lines[++i].Split(';');
					map.m_stones.Add(new Stone { m_teleportID = int.Parse(stone[0]), m_name = stone[1], m_zoneID = map.m_zoneID, m_x = Float(stone[2]), m_y = Float(stone[3]), m_z = Float(stone[4]), m_freeTravel = stone[5] == "1" });
				}
				m_maps[map.m_zoneID] = map;
			}
		}

		/// <summary>"index,target start point,target zone,shape,x,y,z,..." a line.</summary>
		void LoadZonePoints(int zoneID, string file)
		{
			if (!File.Exists(file))
				return;
			foreach (string line in File.ReadAllLines(file))
			{
				string[] fields = line.Split(',');
				if (fields.Length < 7)
					continue;
				m_zonePoints.Add(new ZonePoint
				{
					m_id = int.Parse(fields[0]), m_zoneID = zoneID, m_targetStartPoint = int.Parse(fields[1]), m_targetZoneID = int.Parse(fields[2]),
					m_x = Float(fields[4]), m_y = Float(fields[5]), m_z = Float(fields[6])
				});
			}
		}

		/// <summary>A '^' header (id, level count, ...) and its "level,initial,cast,recharge,energy,chance,protection,minLevel,base,pvp" lines.</summary>
		void LoadSkills(string file)
		{
			if (!File.Exists(file))
				return;
			string[] lines = File.ReadAllLines(file);
			for (int i = 0; i < lines.Length; i++)
			{
				string[] header = lines[i].Split('^');
				if (header.Length < 2)
					continue;
				int skillID = int.Parse(header[0]);
				int levels = int.Parse(header[1]);
				List<SkillLevel> list = new List<SkillLevel>();
				for (int l = 0; l < levels; l++)
				{
					string[] v = lines[++i].Split(',');
					if (v[9] == "1")
						continue;
					list.Add(new SkillLevel { m_level = int.Parse(v[0]), m_initialDamage = Double(v[1]), m_rechargeTime = Float(v[3]), m_energyCost = int.Parse(v[4]), m_minCharacterLevel = int.Parse(v[7]), m_baseDamage = Double(v[8]) });
				}
				m_skillLevels[skillID] = list;
			}
		}

		static float Float(string s)
		{
			return float.Parse(s, CultureInfo.InvariantCulture);
		}

		static double Double(string s)
		{
			return double.Parse(s, CultureInfo.InvariantCulture);
		}
	}
}
