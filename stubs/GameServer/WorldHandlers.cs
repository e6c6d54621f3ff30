// Stand-in for the game's server: the in-world requests (moving, zone content, combat and skills,
// attributes, abilities, chat and emotes, zoning, teleporting, death and resurrection), each
// answered from the request and the state in WorldState.cs. The client's readers are in
// NetworkManager's partial files; stubs/GameServer/PROTOCOL.md lists the layouts this stand-in chooses.
using System;
using System.Collections.Generic;
using Assets.Engine.Enums;
using Lidgren.Network;

namespace GameServer
{
	internal class WorldHandlers
	{
		// HW_CHAT_BOX_CHANNEL
		const int CHANNEL_LOCAL = 1, CHANNEL_ZONE = 2, CHANNEL_GUILD = 4, CHANNEL_TEAM = 5, CHANNEL_WHISPER_INCOMING = 6,
			CHANNEL_WHISPER_OUTGOING = 7, CHANNEL_SYSTEM = 8, CHANNEL_COMMAND = 10;
		// The health records of a combat message name players 0 and mobs 1.
		const int KIND_PLAYER = 0, KIND_MOB = 1;
		// A damage record's message type (CGame.DealDamage) and attack type (ATTACK_TYPE; skill 0 is the weapon's blow).
		const int PLAYER_TO_MOB = 0, MOB_TO_PLAYER = 1, PLAYER_TO_PLAYER = 3;
		const int ATTACK_TYPE_ATTACK = 0, ATTACK_TYPE_SKILL = 1;
		// CHARACTER_TYPE of an attack's or skill's target.
		const int TARGET_OTHER_PLAYER = 1;

		readonly GameProtocol m_protocol;

		internal WorldHandlers(GameProtocol protocol)
		{
			m_protocol = protocol;
		}

		World World
		{
			get { return m_protocol.World; }
		}

		internal void Register()
		{
			m_protocol.Register(NetworkCommandType.PlayerMove, PlayerMove);
			m_protocol.Register(NetworkCommandType.ChatMessage, ChatMessage);
			m_protocol.Register(NetworkCommandType.CharacterPlayingEmote, Emote);
			m_protocol.Register(NetworkCommandType.StartAttacking, StartAttacking);
			m_protocol.Register(NetworkCommandType.StopAttacking, StopAttacking);
			m_protocol.Register(NetworkCommandType.UseSkillOnNPC, UseSkill);
			m_protocol.Register(NetworkCommandType.CancelSkill, CancelSkill);
			m_protocol.Register(NetworkCommandType.PickupItem, PickupItem);
			m_protocol.Register(NetworkCommandType.AttributesUpdate, AttributesUpdate);
			m_protocol.Register(NetworkCommandType.SigilsCount, SigilsCount);
			m_protocol.Register(NetworkCommandType.BuySkill, BuySkill);
			m_protocol.Register(NetworkCommandType.HUDSlotsUpdate, HudSlotsUpdate);
			m_protocol.Register(NetworkCommandType.LearnAbility, LearnAbility);
			m_protocol.Register(NetworkCommandType.ZoningRequest, ZoningRequest);
			m_protocol.Register(NetworkCommandType.TeleportRequest, TeleportRequest);
			m_protocol.Register(NetworkCommandType.CharacterStuck, CharacterStuck);
			m_protocol.Register(NetworkCommandType.Resurrection, Resurrection);
		}

		/// <summary>
		/// What the zone holds, sent after the client has loaded it: its mobs and NPCs
		/// (BatchZoneMonsterUpdate) and the items on its ground (ItemSpawns).
		/// </summary>
		internal void SendZoneState(Session session)
		{
			Character c = session.m_character;
			List<Mob> mobs = new List<Mob>();
			foreach (Mob mob in World.m_mobs)
			{
				if (mob.m_zoneID == c.m_zoneID && !mob.Dead)
					mobs.Add(mob);
			}
			// The fields are read under other names but handed to CGame.AddMob in this order:
			// server id, template, position, facing, opinion, health, energy, conversation, level,
			// aggro range, scale.
			NetOutgoingMessage msg = m_protocol.CreateMessage(NetworkCommandType.BatchZoneMonsterUpdate);
			msg.WriteVariableUInt32((uint)mobs.Count);
			foreach (Mob mob in mobs)
				WriteMob(msg, mob);
			m_protocol.Send(session, msg);

			List<GroundItem> items = new List<GroundItem>();
			foreach (GroundItem item in World.m_groundItems)
			{
				if (item.m_zoneID == c.m_zoneID)
					items.Add(item);
			}
			m_protocol.Send(session, ItemSpawns(items));
		}

		/// <summary>ItemSpawns: VI n × (VI spawn id, VI item template, F x, F y, F z).</summary>
		NetOutgoingMessage ItemSpawns(List<GroundItem> items)
		{
			NetOutgoingMessage msg = m_protocol.CreateMessage(NetworkCommandType.ItemSpawns);
			msg.WriteVariableInt32(items.Count);
			foreach (GroundItem item in items)
			{
				msg.WriteVariableInt32(item.m_spawnID);
				msg.WriteVariableInt32(item.m_templateID);
				msg.Write(item.m_x);
				msg.Write(item.m_y);
				msg.Write(item.m_z);
			}
			return msg;
		}

		static void WriteMob(NetOutgoingMessage msg, Mob mob)
		{
			msg.WriteVariableUInt32((uint)mob.m_id);
			msg.WriteVariableUInt32((uint)mob.m_templateID);
			msg.Write(mob.m_x);
			msg.Write(mob.m_y);
			msg.Write(mob.m_z);
			msg.Write(0f);
			msg.Write(1f);
			msg.WriteVariableInt32(mob.m_opinion);
			msg.WriteVariableInt32(mob.m_health);
			msg.WriteVariableInt32(mob.m_energy);
			msg.WriteVariableInt32(mob.m_conversationID);
			msg.WriteVariableInt32(mob.m_level);
			msg.Write(5f);
			msg.Write(1f);
		}

		/// <summary>
		/// D server time, F x, F y, F z, F facing, F speed. A position outside the zone's map is put
		/// back inside it and the client is told (CorrectPlayerPosition). A waypoint stone of the map
		/// within WAYPOINT_RANGE is found and kept (PlayerSpawnPointDiscovered: VI teleport id).
		/// </summary>
		void PlayerMove(Session session, NetIncomingMessage msg)
		{
			Character c = session.m_character;
			if (c == null)
				return;
			msg.ReadDouble();
			float x = msg.ReadFloat();
			float y = msg.ReadFloat();
			float z = msg.ReadFloat();
			float facing = msg.ReadFloat();
			msg.ReadFloat();
			c.m_direction = facing;
			ZoneMap map = World.MapOf(c.m_zoneID);
			float cx = map != null ? Math.Max(map.m_left, Math.Min(map.m_right, x)) : x;
			float cz = map != null ? Math.Max(map.m_bottom, Math.Min(map.m_top, z)) : z;
			c.m_x = cx;
			c.m_y = y;
			c.m_z = cz;
			if (cx != x || cz != z)
				SendCorrection(session);
			if (map == null)
				return;
			foreach (Stone stone in map.m_stones)
			{
				if (c.m_teleportPoints.Contains(stone.m_teleportID) || Math.Sqrt((stone.m_x - cx) * (stone.m_x - cx) + (stone.m_z - cz) * (stone.m_z - cz)) > World.WAYPOINT_RANGE)
					continue;
				c.m_teleportPoints.Add(stone.m_teleportID);
				NetOutgoingMessage found = m_protocol.CreateMessage(NetworkCommandType.PlayerSpawnPointDiscovered);
				found.WriteVariableInt32(stone.m_teleportID);
				m_protocol.Send(session, found);
			}
		}

		/// <summary>
		/// CorrectPlayerPosition: the reader hands its first field to CGame.CorrectPlayerData as the
		/// zone and its second as the character, so they go in that order.
		/// </summary>
		void SendCorrection(Session session)
		{
			Character c = session.m_character;
			NetOutgoingMessage msg = m_protocol.CreateMessage(NetworkCommandType.CorrectPlayerPosition);
			msg.WriteVariableUInt32((uint)c.m_zoneID);
			msg.WriteVariableInt32((int)c.m_id);
			msg.Write(c.m_x);
			msg.Write(c.m_y);
			msg.Write(c.m_z);
			msg.Write(c.m_direction);
			m_protocol.Send(session, msg);
		}

		/// <summary>
		/// VI channel, S text, S sender. Plain text goes to the players of the zone; on the command
		/// channel the prefix says where: "s " the zone, "w name, " one player, "g " the group,
		/// "c " the clan.
		/// </summary>
		void ChatMessage(Session session, NetIncomingMessage msg)
		{
			Character c = session.m_character;
			int channel = msg.ReadVariableInt32();
			string text = msg.ReadString();
			msg.ReadString();
			if (c == null || text.Trim().Length == 0)
				return;
			if (channel != CHANNEL_COMMAND)
			{
				ToZone(c, channel, text);
				return;
			}
			if (text.StartsWith("s ", StringComparison.OrdinalIgnoreCase))
			{
				ToZone(c, CHANNEL_ZONE, text.Substring(2));
			}
			else if (text.StartsWith("w ", StringComparison.OrdinalIgnoreCase))
			{
				int comma = text.IndexOf(',');
				string name = comma > 2 ? text.Substring(2, comma - 2).Trim() : string.Empty;
				string body = comma > 2 ? text.Substring(comma + 1).Trim() : string.Empty;
				Session target = SessionPlaying(name);
				bool toCompanion = string.Equals(name, World.Companion.m_name, StringComparison.OrdinalIgnoreCase);
				if (target == null && !toCompanion)
				{
					SendChat(session, CHANNEL_SYSTEM, string.Empty, name.Length == 0 ? "Whisper to whom? Type w name, message." : name + " is not online.");
					return;
				}
				if (target != null)
					SendChat(target, CHANNEL_WHISPER_INCOMING, c.m_name, body);
				else
					World.m_chatLog.Add(CHANNEL_WHISPER_INCOMING + "|" + c.m_name + "|" + body);
				SendChat(session, CHANNEL_WHISPER_OUTGOING, target != null ? target.m_character.m_name : World.Companion.m_name, body);
			}
			else if (text.StartsWith("g ", StringComparison.OrdinalIgnoreCase))
			{
				if (c.m_party == null)
					SendChat(session, CHANNEL_SYSTEM, string.Empty, "You are not in a group.");
				else
					ToMembers(c, c.m_party.m_members, CHANNEL_TEAM, text.Substring(2));
			}
			else if (text.StartsWith("c ", StringComparison.OrdinalIgnoreCase))
			{
				if (c.m_clan == null)
					SendChat(session, CHANNEL_SYSTEM, string.Empty, "You are not in a clan.");
				else
					ToMembers(c, c.m_clan.m_members, CHANNEL_GUILD, text.Substring(2));
			}
			else
			{
				SendChat(session, CHANNEL_SYSTEM, string.Empty, "Unknown command: " + text);
			}
		}

		void ToZone(Character from, int channel, string text)
		{
			foreach (Session other in m_protocol.Playing())
			{
				if (other.m_character.m_zoneID == from.m_zoneID)
					SendChat(other, channel, from.m_name, text);
			}
		}

		/// <summary>The party's or clan's members who are playing hear the line (the companion is played by the server).</summary>
		void ToMembers(Character from, List<Character> members, int channel, string text)
		{
			foreach (Character member in members)
			{
				Session other = m_protocol.SessionOf(member);
				if (other != null)
					SendChat(other, channel, from.m_name, text);
			}
		}

		/// <summary>GeneralChat: VI channel, S from (system lines: the SYSTEM_MESSAGE_TYPE, "0" none), S text, VI server message id.</summary>
		void SendChat(Session session, int channel, string from, string text)
		{
			World.m_chatLog.Add(channel + "|" + from + "|" + text);
			NetOutgoingMessage msg = m_protocol.CreateMessage(NetworkCommandType.GeneralChat);
			msg.WriteVariableInt32(channel);
			msg.Write(channel == CHANNEL_SYSTEM ? SocialHandlers.NO_MESSAGE_TYPE : from);
			msg.Write(text);
			msg.WriteVariableInt32(0);
			m_protocol.Send(session, msg);
		}

		Session SessionPlaying(string name)
		{
			foreach (Session other in m_protocol.Playing())
			{
				if (string.Equals(other.m_character.m_name, name, StringComparison.OrdinalIgnoreCase))
					return other;
			}
			return null;
		}

		/// <summary>VI emote; everyone in the zone sees it (VU character, VI emote).</summary>
		void Emote(Session session, NetIncomingMessage msg)
		{
			Character c = session.m_character;
			int emote = msg.ReadVariableInt32();
			if (c == null)
				return;
			c.m_lastEmote = emote;
			foreach (Session other in m_protocol.Playing())
			{
				if (other.m_character.m_zoneID != c.m_zoneID)
					continue;
				NetOutgoingMessage reply = m_protocol.CreateMessage(NetworkCommandType.CharacterPlayingEmote);
				reply.WriteVariableUInt32(c.m_id);
				reply.WriteVariableInt32(emote);
				m_protocol.Send(other, reply);
			}
		}

		/// <summary>
		/// VU target, VI its kind. The player starts attacking a mob of the zone or the opponent of a
		/// begun duel (AttackState) and lands a blow of its weapon damage (strength / 2).
		/// </summary>
		void StartAttacking(Session session, NetIncomingMessage msg)
		{
			Character c = session.m_character;
			int targetID = (int)msg.ReadVariableUInt32();
			int kind = msg.ReadVariableInt32();
			if (c == null || c.m_dead)
				return;
			Character opponent = kind == TARGET_OTHER_PLAYER ? DuelOpponent(c, targetID) : null;
			Mob mob = World.FindMob(targetID);
			if (opponent == null && (kind == TARGET_OTHER_PLAYER || mob == null || mob.Dead || mob.m_zoneID != c.m_zoneID || mob.m_opinion >= 50))
				return;
			c.m_attackTargetID = targetID;
			NetOutgoingMessage reply = m_protocol.CreateMessage(NetworkCommandType.AttackState);
			reply.Write((byte)1);
			reply.Write((byte)0);
			reply.WriteVariableInt32((int)c.m_id);
			reply.Write((byte)(opponent == null ? 1 : 0));
			reply.WriteVariableInt32(targetID);
			m_protocol.Send(session, reply);
			if (opponent != null)
				DuelHit(session, opponent, 0, Math.Max(1, c.m_strength / 2));
			else
				Hit(session, mob, 0, Math.Max(1, c.m_strength / 2));
		}

		/// <summary>The character's duel opponent when the duel has begun and the id names him.</summary>
		static Character DuelOpponent(Character c, int id)
		{
			Character opponent = c.m_duel != null && c.m_duel.m_begun ? c.m_duel.OpponentOf(c) : null;
			return opponent != null && (int)opponent.m_id == id ? opponent : null;
		}

		/// <summary>The attack ends (AttackState not attacking, naming the old target).</summary>
		void StopAttacking(Session session, NetIncomingMessage msg)
		{
			Character c = session.m_character;
			if (c == null || c.m_attackTargetID < 0)
				return;
			SendAttackStopped(session, c.m_attackTargetID);
		}

		void SendAttackStopped(Session session, int targetID)
		{
			Character c = session.m_character;
			c.m_attackTargetID = -1;
			NetOutgoingMessage reply = m_protocol.CreateMessage(NetworkCommandType.AttackState);
			reply.Write((byte)0);
			reply.Write((byte)0);
			reply.WriteVariableInt32((int)c.m_id);
			reply.Write((byte)(DuelOpponent(c, targetID) == null ? 1 : 0));
			reply.WriteVariableInt32(targetID);
			m_protocol.Send(session, reply);
		}

		/// <summary>
		/// D time, VI target kind, VU target, VU skill. The skill's damage at the player's level of
		/// it (skills_list.txt: base + initial) lands on the mob (or duel opponent), its energy cost is
		/// paid, and the skill recharges (SkillUpdate); too little energy or an unknown skill is refused
		/// with a system line.
		/// </summary>
		void UseSkill(Session session, NetIncomingMessage msg)
		{
			Character c = session.m_character;
			msg.ReadDouble();
			int kind = msg.ReadVariableInt32();
			int targetID = (int)msg.ReadVariableUInt32();
			int skillID = (int)msg.ReadVariableUInt32();
			if (c == null || c.m_dead)
				return;
			Skill skill = c.m_skills.Find(s => s.m_skillID == skillID);
			SkillLevel level = skill != null ? World.FindSkillLevel(skillID, skill.m_level) : null;
			Mob mob = World.FindMob(targetID);
			Character opponent = kind == TARGET_OTHER_PLAYER ? DuelOpponent(c, targetID) : null;
			if (level == null)
			{
				SendChat(session, CHANNEL_SYSTEM, string.Empty, "You do not know that skill.");
				return;
			}
			if (opponent == null && (kind == TARGET_OTHER_PLAYER || mob == null || mob.Dead || mob.m_zoneID != c.m_zoneID || mob.m_opinion >= 50))
			{
				SendChat(session, CHANNEL_SYSTEM, string.Empty, "Invalid target.");
				return;
			}
			if (c.m_energy < level.m_energyCost)
			{
				SendChat(session, CHANNEL_SYSTEM, string.Empty, "Not enough energy.");
				return;
			}
			c.m_energy -= level.m_energyCost;
			if (opponent != null)
				DuelHit(session, opponent, skillID, level.Damage);
			else
				Hit(session, mob, skillID, level.Damage);
			SendStats(session);
			SendSkillUpdate(session, skillID, skill.m_level, level.m_rechargeTime);
		}

		/// <summary>SkillUpdate: VI skill, VI level, F seconds of recharge left; ends the client's cast.</summary>
		void SendSkillUpdate(Session session, int skillID, int level, float recharge)
		{
			NetOutgoingMessage msg = m_protocol.CreateMessage(NetworkCommandType.SkillUpdate);
			msg.WriteVariableInt32(skillID);
			msg.WriteVariableInt32(level);
			msg.Write(recharge);
			m_protocol.Send(session, msg);
		}

		/// <summary>
		/// One blow on a mob (CombatDamageMessage); a living mob hits back for its level × 5, which
		/// may kill the player; a dead one gives the win (WonCombat), its experience, and a level
		/// when the experience passes the level's need (LevelUp).
		/// </summary>
		void Hit(Session session, Mob mob, int skillID, int damage)
		{
			Character c = session.m_character;
			mob.m_health = Math.Max(0, mob.m_health - damage);
			int taken = 0;
			if (!mob.Dead)
			{
				taken = Math.Min(c.m_health, mob.HitDamage);
				c.m_health -= taken;
				c.m_dead = c.m_health <= 0;
			}
			NetOutgoingMessage msg = m_protocol.CreateMessage(NetworkCommandType.CombatDamageMessage);
			msg.WriteVariableInt32(taken > 0 ? 2 : 1);
			WriteDamage(msg, PLAYER_TO_MOB, (int)c.m_id, mob.m_id, skillID, damage, mob.m_health);
			if (taken > 0)
				WriteDamage(msg, MOB_TO_PLAYER, mob.m_id, (int)c.m_id, 0, taken, c.m_health);
			msg.WriteVariableInt32(0);
			// Health records: the reader's first field is taken as the kind, the second as the id.
			msg.WriteVariableInt32(KIND_MOB);
			msg.WriteVariableInt32(mob.m_id);
			msg.WriteVariableInt32(mob.m_health);
			msg.WriteVariableInt32(KIND_PLAYER);
			msg.WriteVariableInt32((int)c.m_id);
			msg.WriteVariableInt32(c.m_health);
			m_protocol.Send(session, msg);

			if (mob.Dead)
				Won(session, mob, skillID, damage);
			else if (c.m_dead)
				SendAttackStopped(session, mob.m_id);
		}

		/// <summary>A damage record: message type, caster, target, attack type, skill, damage, the target's health after it, reaction (none), damage id.</summary>
		static void WriteDamage(NetOutgoingMessage msg, int messageType, int casterID, int targetID, int skillID, int damage, int targetHealth)
		{
			msg.WriteVariableInt32(messageType);
			msg.WriteVariableInt32(casterID);
			msg.WriteVariableInt32(targetID);
			msg.WriteVariableInt32(skillID > 0 ? ATTACK_TYPE_SKILL : ATTACK_TYPE_ATTACK);
			msg.WriteVariableInt32(skillID);
			msg.WriteVariableInt32(damage);
			msg.WriteVariableInt32(targetHealth);
			msg.WriteVariableInt32(0);
			msg.WriteVariableInt32(0);
		}

		/// <summary>
		/// The kill: WonCombat names the mob's drop (World.DropOf) as its reward, the drop lies where
		/// the mob fell (ItemSpawns) and the mob is gone from the zone (ZoneMonsterDisappeared) until it
		/// comes back after MOB_RESPAWN_SECONDS (ZoneMonsterAppeared, a BatchZoneMonsterUpdate record);
		/// the kill counts for the player's quests.
		/// </summary>
		void Won(Session session, Mob mob, int skillID, int damage)
		{
			Character c = session.m_character;
			c.m_attackTargetID = -1;
			c.m_experience += mob.Experience;
			int drop = World.DropOf(mob.m_templateID);
			NetOutgoingMessage msg = m_protocol.CreateMessage(NetworkCommandType.WonCombat);
			msg.WriteVariableInt32(mob.m_templateID);
			msg.WriteVariableInt32(mob.m_id);
			msg.WriteVariableInt32(skillID);
			msg.WriteVariableInt32(damage);
			msg.Write(c.m_experience);
			msg.WriteVariableInt32(0);
			msg.WriteVariableInt32(drop > 0 ? 1 : 0);
			if (drop > 0)
			{
				msg.WriteVariableInt32(drop);
				msg.WriteVariableInt32(1);
			}
			MessageBlocks.WriteInventoryWithMoney(msg, c);
			m_protocol.Send(session, msg);

			GroundItem loot = drop > 0 ? new GroundItem { m_spawnID = World.NextSpawnID(), m_templateID = drop, m_zoneID = mob.m_zoneID, m_x = mob.m_x, m_y = mob.m_y, m_z = mob.m_z } : null;
			if (loot != null)
				World.m_groundItems.Add(loot);
			foreach (Session other in m_protocol.Playing())
			{
				if (other.m_character.m_zoneID != mob.m_zoneID)
					continue;
				NetOutgoingMessage gone = m_protocol.CreateMessage(NetworkCommandType.ZoneMonsterDisappeared);
				gone.WriteVariableUInt32((uint)mob.m_id);
				m_protocol.Send(other, gone);
				if (loot == null)
					continue;
				m_protocol.Send(other, ItemSpawns(new List<GroundItem> { loot }));
			}
			mob.m_respawn = new System.Threading.Timer(state => Respawn(mob), null, TimeSpan.FromSeconds(World.MOB_RESPAWN_SECONDS), System.Threading.Timeout.InfiniteTimeSpan);
			m_protocol.Content.Killed(session, mob.m_templateID);

			bool levelled = false;
			while (c.m_experience >= c.ExperienceToLevel)
			{
				c.m_experience -= c.ExperienceToLevel;
				c.m_level++;
				c.m_attributePoints += World.ATTRIBUTE_POINTS_PER_LEVEL;
				c.m_skillPoints += World.SKILL_POINTS_PER_LEVEL;
				levelled = true;
			}
			if (levelled)
			{
				c.m_health = c.MaxHealth;
				c.m_energy = c.MaxEnergy;
				NetOutgoingMessage up = m_protocol.CreateMessage(NetworkCommandType.LevelUp);
				up.WriteVariableInt32(c.m_level);
				up.WriteVariableInt32(0);
				up.WriteVariableInt32(0);
				m_protocol.Send(session, up);
			}
			SendStats(session);
		}

		void Respawn(Mob mob)
		{
			lock (World.Lock)
			{
				mob.m_health = mob.m_maxHealth;
				foreach (Session other in m_protocol.Playing())
				{
					if (other.m_character.m_zoneID != mob.m_zoneID)
						continue;
					NetOutgoingMessage msg = m_protocol.CreateMessage(NetworkCommandType.ZoneMonsterAppeared);
					WriteMob(msg, mob);
					m_protocol.Send(other, msg);
				}
			}
		}

		/// <summary>
		/// One blow on the duel opponent (CombatDamageMessage, player to player, to each duelist
		/// playing: his own health, the other's in percent); the companion hits back with his weapon
		/// damage. A blow that would take the last health defeats: the loser keeps 1 and the duel ends
		/// (victory for one, defeat for the other).
		/// </summary>
		void DuelHit(Session session, Character opponent, int skillID, int damage)
		{
			Character c = session.m_character;
			Character loser = damage >= opponent.m_health ? opponent : null;
			opponent.m_health = loser != null ? 1 : opponent.m_health - damage;
			int taken = loser == null && opponent == World.Companion ? Math.Max(1, opponent.m_strength / 2) : 0;
			if (taken > 0 && taken >= c.m_health)
				loser = c;
			c.m_health = loser == c ? 1 : c.m_health - taken;
			foreach (Character to in new[] { c, opponent })
			{
				Session s = m_protocol.SessionOf(to);
				if (s == null)
					continue;
				Character other = to == c ? opponent : c;
				NetOutgoingMessage msg = m_protocol.CreateMessage(NetworkCommandType.CombatDamageMessage);
				msg.WriteVariableInt32(taken > 0 ? 2 : 1);
				WriteDamage(msg, PLAYER_TO_PLAYER, (int)c.m_id, (int)opponent.m_id, skillID, damage, opponent.m_health);
				if (taken > 0)
					WriteDamage(msg, PLAYER_TO_PLAYER, (int)opponent.m_id, (int)c.m_id, 0, taken, c.m_health);
				msg.WriteVariableInt32(0);
				msg.WriteVariableInt32(KIND_PLAYER);
				msg.WriteVariableInt32((int)to.m_id);
				msg.WriteVariableInt32(to.m_health);
				msg.WriteVariableInt32(KIND_PLAYER);
				msg.WriteVariableInt32((int)other.m_id);
				msg.WriteVariableInt32(other.m_health * 100 / Math.Max(1, other.MaxHealth));
				m_protocol.Send(s, msg);
			}
			if (loser != null)
				m_protocol.Social.DuelLost(loser);
		}

		void CancelSkill(Session session, NetIncomingMessage msg)
		{
			msg.ReadVariableUInt32();
		}

		internal void SendStats(Session session)
		{
			NetOutgoingMessage msg = m_protocol.CreateMessage(NetworkCommandType.StatsUpdate);
			MessageBlocks.WriteStats(msg, session.m_character);
			m_protocol.Send(session, msg);
		}

		/// <summary>
		/// VI spawn. The item goes into the bag (PickupItemReply: B status, VI template, VI count,
		/// INV; refused: S reason) and off the ground for everyone in the zone (ItemDespawn).
		/// </summary>
		void PickupItem(Session session, NetIncomingMessage msg)
		{
			Character c = session.m_character;
			int spawnID = msg.ReadVariableInt32();
			GroundItem item = World.FindGroundItem(spawnID);
			NetOutgoingMessage reply = m_protocol.CreateMessage(NetworkCommandType.PickupItemReply);
			string reason = c == null ? "Not in the game." : item == null || item.m_zoneID != c.m_zoneID ? "That item is gone." : c.m_carried.Count >= Character.BAG_SIZE ? "Your bag is full." : null;
			if (reason != null)
			{
				reply.Write((byte)NetworkCommandStatus.Rejected);
				reply.Write(reason);
				m_protocol.Send(session, reply);
				return;
			}
			World.m_groundItems.Remove(item);
			c.m_carried.Add(new Item { m_serverID = World.NextItemServerID(), m_templateID = item.m_templateID, m_count = item.m_count });
			reply.Write((byte)NetworkCommandStatus.Accepted);
			reply.WriteVariableInt32(item.m_templateID);
			reply.WriteVariableInt32(item.m_count);
			MessageBlocks.WriteInventoryWithMoney(reply, c);
			m_protocol.Send(session, reply);
			foreach (Session other in m_protocol.Playing())
			{
				if (other.m_character.m_zoneID != item.m_zoneID)
					continue;
				NetOutgoingMessage gone = m_protocol.CreateMessage(NetworkCommandType.ItemDespawn);
				gone.WriteVariableInt32(spawnID);
				m_protocol.Send(other, gone);
			}
		}

		/// <summary>
		/// VU strength, dexterity, focus, vitality added, VU points left. Taken when the points
		/// added and left make the points the character had; answered with StatsUpdate and BaseStats.
		/// </summary>
		void AttributesUpdate(Session session, NetIncomingMessage msg)
		{
			Character c = session.m_character;
			int str = (int)msg.ReadVariableUInt32();
			int dex = (int)msg.ReadVariableUInt32();
			int focus = (int)msg.ReadVariableUInt32();
			int vit = (int)msg.ReadVariableUInt32();
			int left = (int)msg.ReadVariableUInt32();
			if (c == null)
				return;
			if (str + dex + focus + vit + left == c.m_attributePoints)
			{
				c.m_strength += str;
				c.m_dexterity += dex;
				c.m_focus += focus;
				c.m_vitality += vit;
				c.m_attributePoints = left;
			}
			SendStats(session);
			NetOutgoingMessage baseStats = m_protocol.CreateMessage(NetworkCommandType.BaseStats);
			MessageBlocks.WriteBaseStats(baseStats, c);
			m_protocol.Send(session, baseStats);
		}

		/// <summary>VI energy sigils, VI health sigils: none are kept.</summary>
		void SigilsCount(Session session, NetIncomingMessage msg)
		{
			NetOutgoingMessage reply = m_protocol.CreateMessage(NetworkCommandType.SigilsCount);
			reply.WriteVariableInt32(0);
			reply.WriteVariableInt32(0);
			m_protocol.Send(session, reply);
		}

		/// <summary>
		/// VI skill, VI new level. Each level up costs a skill point; a level the skill does not have
		/// or a character level too low is refused. Reply: VI skill points, VI skill (-1 when none
		/// was learned), SKILLS; a bought level then comes as a SkillUpdate, which refreshes the page.
		/// </summary>
		void BuySkill(Session session, NetIncomingMessage msg)
		{
			Character c = session.m_character;
			int skillID = msg.ReadVariableInt32();
			int newLevel = msg.ReadVariableInt32();
			if (c == null)
				return;
			Skill skill = c.m_skills.Find(s => s.m_skillID == skillID);
			int current = skill != null ? skill.m_level : -1;
			int cost = newLevel - current;
			SkillLevel level = World.FindSkillLevel(skillID, newLevel);
			bool learned = false;
			bool bought = cost > 0 && cost <= c.m_skillPoints && level != null && level.m_minCharacterLevel <= c.m_level;
			if (bought)
			{
				if (skill == null)
				{
					List<SkillLevel> levels = World.m_skillLevels[skillID];
					skill = new Skill { m_skillID = skillID, m_maxLevel = levels[levels.Count - 1].m_level, m_weaponDelay = 1f };
					c.m_skills.Add(skill);
					learned = true;
				}
				skill.m_level = newLevel;
				c.m_skillPoints -= cost;
			}
			NetOutgoingMessage reply = m_protocol.CreateMessage(NetworkCommandType.BuySkillReply);
			reply.WriteVariableInt32(c.m_skillPoints);
			reply.WriteVariableInt32(learned ? skillID : -1);
			MessageBlocks.WriteSkillList(reply, c);
			m_protocol.Send(session, reply);
			if (bought)
				SendSkillUpdate(session, skillID, newLevel, 0f);
		}

		/// <summary>VI set, VI n × (VI icon type, VI server id): the hot bar as the player laid it out.</summary>
		void HudSlotsUpdate(Session session, NetIncomingMessage msg)
		{
			Character c = session.m_character;
			int set = msg.ReadVariableInt32();
			int n = msg.ReadVariableInt32();
			List<KeyValuePair<int, int>> slots = new List<KeyValuePair<int, int>>();
			for (int i = 0; i < n; i++)
			{
				int type = msg.ReadVariableInt32();
				slots.Add(new KeyValuePair<int, int>(type, msg.ReadVariableInt32()));
			}
			if (c != null)
				c.m_hudSlots[set] = slots;
		}

		/// <summary>
		/// VI ability, VI level. Each level costs one attribute point; reply B status, then ABIL or
		/// S reason.
		/// </summary>
		void LearnAbility(Session session, NetIncomingMessage msg)
		{
			Character c = session.m_character;
			int abilityID = msg.ReadVariableInt32();
			int level = msg.ReadVariableInt32();
			if (c == null)
				return;
			int current;
			c.m_abilities.TryGetValue(abilityID, out current);
			NetOutgoingMessage reply = m_protocol.CreateMessage(NetworkCommandType.LearnAbilityReply);
			if (level <= current)
			{
				reply.Write((byte)NetworkCommandStatus.Rejected);
				reply.Write("You already know that.");
			}
			else
			{
				c.m_abilities[abilityID] = level;
				reply.Write((byte)NetworkCommandStatus.Accepted);
				MessageBlocks.WriteAbilities(reply, c);
			}
			m_protocol.Send(session, reply);
		}

		/// <summary>AbilityUpdate: the character's abilities (ABIL), as it enters the world.</summary>
		internal void SendAbilities(Session session)
		{
			NetOutgoingMessage msg = m_protocol.CreateMessage(NetworkCommandType.AbilityUpdate);
			MessageBlocks.WriteAbilities(msg, session.m_character);
			m_protocol.Send(session, msg);
		}

		/// <summary>
		/// VI zone point. The point's target zone must be linked from the map with a level the
		/// character has; then the character stands at the target zone's point and the client
		/// loads the zone (CorrectPlayerPosition with the new zone).
		/// </summary>
		void ZoningRequest(Session session, NetIncomingMessage msg)
		{
			Character c = session.m_character;
			int pointID = msg.ReadVariableInt32();
			if (c == null || c.m_dead)
				return;
			ZonePoint point = World.m_zonePoints.Find(p => p.m_id == pointID && p.m_zoneID == c.m_zoneID);
			if (point == null)
			{
				SendChat(session, CHANNEL_SYSTEM, string.Empty, "You cannot go that way.");
				return;
			}
			ZoneMap map = World.MapOf(c.m_zoneID);
			int minLevel;
			if (map != null && map.m_linkMinLevel.TryGetValue(point.m_targetZoneID, out minLevel) && c.m_level < minLevel)
			{
				SendChat(session, CHANNEL_SYSTEM, string.Empty, "You must be level " + minLevel + " to go there.");
				return;
			}
			ZonePoint arrival = World.m_zonePoints.Find(p => p.m_id == point.m_targetStartPoint && p.m_zoneID == point.m_targetZoneID);
			MoveTo(session, point.m_targetZoneID, arrival != null ? arrival.m_x : 0f, arrival != null ? arrival.m_y : 0f, arrival != null ? arrival.m_z + 3f : 0f);
		}

		void MoveTo(Session session, int zoneID, float x, float y, float z)
		{
			Character c = session.m_character;
			if (!c.m_knownZones.Contains(zoneID))
				c.m_knownZones.Add(zoneID);
			c.m_zoneID = zoneID;
			c.m_x = x;
			c.m_y = y;
			c.m_z = z;
			session.m_zoneLoaded = false;
			SendCorrection(session);
		}

		/// <summary>
		/// VI waypoint, VI zone of the map it was picked on (the map's teleport popup sends the
		/// waypoint as its sender and the zone as its data): to a stone the character has found.
		/// Carrying more entries than the fast-travel limit, to a stone not free to travel to, spends
		/// a teleport token (the bag is sent), else is refused (CUI_Map's rule).
		/// </summary>
		void TeleportRequest(Session session, NetIncomingMessage msg)
		{
			Character c = session.m_character;
			int teleportID = msg.ReadVariableInt32();
			int zoneID = msg.ReadVariableInt32();
			if (c == null || c.m_dead)
				return;
			foreach (ZoneMap map in World.m_maps.Values)
				foreach (Stone stone in map.m_stones)
					if (stone.m_teleportID == teleportID && stone.m_zoneID == zoneID && c.m_teleportPoints.Contains(teleportID))
					{
						if (!stone.m_freeTravel && c.m_carried.Count > Character.FAST_TRAVEL_LIMIT)
						{
							if (!World.TakeItems(c.m_carried, World.TELEPORT_TOKEN_TEMPLATE, 1))
							{
								SendChat(session, CHANNEL_SYSTEM, string.Empty, "You carry too many items to fast-travel.");
								return;
							}
							SendInventory(session);
						}
						MoveTo(session, stone.m_zoneID, stone.m_x, stone.m_y, stone.m_z);
						return;
					}
			SendChat(session, CHANNEL_SYSTEM, string.Empty, "You have not found that waypoint.");
		}

		/// <summary>
		/// In play: back to the zone's first waypoint (or its centre). From the menu's options: the
		/// account's last chosen character goes back to the start zone's origin.
		/// </summary>
		void CharacterStuck(Session session, NetIncomingMessage msg)
		{
			Character c = session.m_character;
			if (c == null)
			{
				FrontEndHandlers.ResetLastSelected(session, World);
				return;
			}
			Stone stone = FirstStone(c.m_zoneID);
			c.m_x = stone != null ? stone.m_x : 0f;
			c.m_y = stone != null ? stone.m_y : 0f;
			c.m_z = stone != null ? stone.m_z : 0f;
			SendCorrection(session);
		}

		Stone FirstStone(int zoneID)
		{
			ZoneMap map = World.MapOf(zoneID);
			return map != null && map.m_stones.Count > 0 ? map.m_stones[0] : null;
		}

		/// <summary>
		/// B use item, VI item. With an idol or totem from the bag (spent, the bag sent) the
		/// player rises where they fell with full health; without one at the zone's waypoint with
		/// half. RespawnPlayer: VI character, F x, F y, F z, VI health.
		/// </summary>
		void Resurrection(Session session, NetIncomingMessage msg)
		{
			Character c = session.m_character;
			bool useItem = msg.ReadByte() == 1;
			int itemID = msg.ReadVariableInt32();
			if (c == null || !c.m_dead)
				return;
			if (useItem)
			{
				Item totem = c.m_carried.Find(i => i.m_serverID == itemID);
				if (totem == null || !IsTotem(totem))
				{
					SendChat(session, CHANNEL_SYSTEM, string.Empty, "You have no totem.");
					return;
				}
				if (--totem.m_count <= 0)
					c.m_carried.Remove(totem);
				c.m_health = c.MaxHealth;
			}
			else
			{
				Stone stone = FirstStone(c.m_zoneID);
				if (stone != null)
				{
					c.m_x = stone.m_x;
					c.m_y = stone.m_y;
					c.m_z = stone.m_z;
				}
				c.m_health = Math.Max(1, c.MaxHealth / 2);
			}
			c.m_dead = false;
			NetOutgoingMessage reply = m_protocol.CreateMessage(NetworkCommandType.RespawnPlayer);
			reply.WriteVariableInt32((int)c.m_id);
			reply.Write(c.m_x);
			reply.Write(c.m_y);
			reply.Write(c.m_z);
			reply.WriteVariableInt32(c.m_health);
			m_protocol.Send(session, reply);
			SendStats(session);
			if (useItem)
				SendInventory(session);
		}

		internal void SendInventory(Session session)
		{
			NetOutgoingMessage msg = m_protocol.CreateMessage(NetworkCommandType.InventoryUpdate);
			MessageBlocks.WriteInventoryWithMoney(msg, session.m_character);
			m_protocol.Send(session, msg);
		}

		/// <summary>The idol and the totem (the client's EInventoryIDType template ids).</summary>
		static bool IsTotem(Item item)
		{
			return Array.IndexOf(World.TotemTemplates, item.m_templateID) >= 0;
		}
	}
}
