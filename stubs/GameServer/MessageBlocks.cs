// Stand-in for the game's server: the blocks several replies share, written in the order the
// client's readers take them (NetworkManager.Session.cs, NetworkManager.Combat.cs; stubs/GameServer/PROTOCOL.md).
using System.Collections.Generic;
using Lidgren.Network;

namespace GameServer
{
	internal static class MessageBlocks
	{
		/// <summary>
		/// CHAR (readCharacterSummary): who the character is, how it looks, its equipment's templates.
		/// </summary>
		internal static void WriteCharacterSummary(NetOutgoingMessage msg, Character c)
		{
			msg.WriteVariableUInt32(c.m_id);
			msg.Write(c.m_name);
			msg.Write(c.m_clanName);
			msg.WriteVariableInt32(c.m_race);
			msg.WriteVariableInt32(c.m_class);
			msg.WriteVariableInt32(c.m_gender);
			msg.WriteVariableInt32(c.m_level);
			msg.WriteVariableInt32(c.m_zoneID);
			msg.WriteVariableInt32(c.m_face);
			msg.WriteVariableInt32(c.m_skin);
			msg.WriteVariableInt32(c.m_skinColour);
			msg.WriteVariableInt32(c.m_hair);
			msg.WriteVariableInt32(c.m_hairColour);
			msg.WriteVariableInt32(c.m_faceAccessory);
			msg.WriteVariableInt32(c.m_faceAccessoryColour);
			msg.Write(c.m_scale);
			msg.Write((byte)(c.m_showHelmet ? 1 : 0));
			msg.Write((byte)(c.m_showFashion ? 1 : 0));
			for (int slot = 0; slot < Character.EQUIPMENT_SLOTS; slot++)
			{
				Item item = c.m_equipped[slot];
				msg.WriteVariableInt32(item != null ? item.m_templateID : 0);
			}
		}

		/// <summary>
		/// STATS (readStats). Attack and defence follow strength and dexterity; armour, weapon damage
		/// and encumbrance the equipped items; the rest are the client's own defaults for an unarmed
		/// character (CCharacter, CMobTemplate).
		/// </summary>
		internal static void WriteStats(NetOutgoingMessage msg, Character c)
		{
			msg.WriteVariableInt32(c.m_level);
			msg.WriteVariableInt32(c.m_health);
			msg.WriteVariableInt32(c.MaxHealth);
			msg.WriteVariableInt32(c.m_energy);
			msg.WriteVariableInt32(c.MaxEnergy);
			msg.Write(c.m_experience);
			msg.WriteVariableInt32(c.m_strength);
			msg.WriteVariableInt32(c.m_dexterity);
			msg.WriteVariableInt32(c.m_focus);
			msg.WriteVariableInt32(c.m_vitality);
			msg.WriteVariableInt32(c.m_attributePoints);
			msg.WriteVariableInt32(c.m_skillPoints);
			msg.WriteVariableInt32(c.Armour);
			msg.WriteVariableInt32(c.m_strength);
			msg.WriteVariableInt32(c.m_dexterity);
			msg.WriteVariableInt32(c.WeaponDamage);
			msg.Write(0.5f);
			msg.WriteVariableInt32(1000);
			msg.Write(5f);
			msg.WriteVariableInt32(c.Encumbrance);
			msg.WriteVariableInt32(Character.FAST_TRAVEL_LIMIT);
			msg.WriteVariableInt32(Character.BANK_SIZE);
			msg.WriteVariableInt32(c.m_pvpLevel);
			msg.WriteVariableInt32(c.m_pvpRating);
			msg.WriteVariableInt32(c.m_pvpExperience);
		}

		/// <summary>
		/// BASE (readBaseStats): the attributes before item bonuses.
		/// </summary>
		internal static void WriteBaseStats(NetOutgoingMessage msg, Character c)
		{
			msg.WriteVariableInt32(c.m_strength);
			msg.WriteVariableInt32(c.m_dexterity);
			msg.WriteVariableInt32(c.m_focus);
			msg.WriteVariableInt32(c.m_vitality);
		}

		/// <summary>
		/// INV (readInventoryWithMoney): coins, the equipped slots, then the carried items.
		/// </summary>
		internal static void WriteInventoryWithMoney(NetOutgoingMessage msg, Character c)
		{
			msg.WriteVariableInt32(c.m_coins);
			int equipped = 0;
			foreach (Item item in c.m_equipped)
			{
				if (item != null)
					equipped++;
			}
			msg.WriteVariableInt32(equipped);
			for (int slot = 0; slot < Character.EQUIPMENT_SLOTS; slot++)
			{
				if (c.m_equipped[slot] != null)
				{
					msg.WriteVariableInt32(slot);
					WriteItem(msg, c.m_equipped[slot]);
				}
			}
			msg.WriteVariableInt32(c.m_carried.Count);
			foreach (Item item in c.m_carried)
				WriteItem(msg, item);
		}

		/// <summary>
		/// ITEM (readItem).
		/// </summary>
		internal static void WriteItem(NetOutgoingMessage msg, Item item)
		{
			msg.WriteVariableInt32(item.m_serverID);
			msg.WriteVariableInt32(item.m_templateID);
			msg.WriteVariableInt32(item.m_count);
			msg.Write((byte)(item.m_bound ? 1 : 0));
			msg.WriteVariableInt32(item.m_charges);
			msg.Write((byte)(item.m_favourite ? 1 : 0));
		}

		/// <summary>
		/// SKILLS (readSkillList): skill id, level, max level, weapon delay.
		/// </summary>
		internal static void WriteSkillList(NetOutgoingMessage msg, Character c)
		{
			msg.WriteVariableInt32(c.m_skills.Count);
			foreach (Skill skill in c.m_skills)
			{
				msg.WriteVariableInt32(skill.m_skillID);
				msg.WriteVariableInt32(skill.m_level);
				msg.WriteVariableInt32(skill.m_maxLevel);
				msg.Write(skill.m_weaponDelay);
			}
		}

		/// <summary>
		/// ABIL (readAbilityList): ability id, level, combined level.
		/// </summary>
		internal static void WriteAbilities(NetOutgoingMessage msg, Character c)
		{
			msg.WriteVariableInt32(c.m_abilities.Count);
			foreach (KeyValuePair<int, int> ability in c.m_abilities)
			{
				msg.WriteVariableInt32(ability.Key);
				msg.WriteVariableInt32(ability.Value);
				msg.WriteVariableInt32(ability.Value);
			}
		}

		/// <summary>
		/// ReadFullCharacterData: CHAR, STATS, BASE, INV, SKILLS.
		/// </summary>
		internal static void WriteFullCharacterData(NetOutgoingMessage msg, Character c)
		{
			WriteCharacterSummary(msg, c);
			WriteStats(msg, c);
			WriteBaseStats(msg, c);
			WriteInventoryWithMoney(msg, c);
			WriteSkillList(msg, c);
		}

		/// <summary>
		/// FQL (readFullQuestList): completed quest ids, then the current quests with their stages
		/// (B done, B active).
		/// </summary>
		internal static void WriteFullQuestList(NetOutgoingMessage msg, Character c)
		{
			msg.WriteVariableInt32(c.m_completedQuests.Count);
			foreach (int questID in c.m_completedQuests)
				msg.WriteVariableInt32(questID);
			msg.WriteVariableInt32(c.m_currentQuests.Count);
			foreach (QuestProgress quest in c.m_currentQuests)
			{
				msg.WriteVariableInt32(quest.m_questID);
				msg.WriteVariableInt32(quest.m_done.Length);
				for (int i = 0; i < quest.m_done.Length; i++)
				{
					msg.Write((byte)(quest.m_done[i] ? 1 : 0));
					msg.Write((byte)(quest.m_active[i] ? 1 : 0));
				}
			}
		}

	}
}
