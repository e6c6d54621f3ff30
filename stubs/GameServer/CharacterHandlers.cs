// Stand-in for the game's server: the character list, creating and deleting characters, and starting
// the game with one (NetworkManager.Session.cs writes the requests; NetworkManager.Combat and .Session read the replies).
using Assets.Engine.Enums;
using Lidgren.Network;

namespace GameServer
{
	internal class CharacterHandlers
	{
		// RACE_TYPE, GENDER and CLASS_TYPE values a new character may take.
		const int FIRST_RACE = 1, LAST_RACE = 3;
		const int FIRST_GENDER = 1, LAST_GENDER = 2;
		const int FIRST_CLASS = 1, LAST_CLASS = 5;

		readonly GameProtocol m_protocol;

		internal CharacterHandlers(GameProtocol protocol)
		{
			m_protocol = protocol;
		}

		World World
		{
			get { return m_protocol.World; }
		}

		internal void Register()
		{
			m_protocol.Register(NetworkCommandType.RequestCharacterList, RequestCharacterList);
			m_protocol.Register(NetworkCommandType.CreateCharacter, CreateCharacter);
			m_protocol.Register(NetworkCommandType.DeleteCharacter, DeleteCharacter);
			m_protocol.Register(NetworkCommandType.StartGame, StartGame);
		}

		/// <summary>
		/// B status; accepted: VI slots, VI last selected id, per slot B used and CHAR when used;
		/// rejected: S reason.
		/// </summary>
		void RequestCharacterList(Session session, NetIncomingMessage msg)
		{
			NetOutgoingMessage reply = m_protocol.CreateMessage(NetworkCommandType.RequestCharacterListReply);
			Account account = session.m_account;
			if (account == null)
			{
				reply.Write((byte)NetworkCommandStatus.Rejected);
				reply.Write("Not logged in.");
				m_protocol.Send(session, reply);
				return;
			}
			reply.Write((byte)NetworkCommandStatus.Accepted);
			reply.WriteVariableInt32(account.m_numSlots);
			reply.WriteVariableInt32(account.m_lastSelectedCharacterID);
			for (int slot = 0; slot < account.m_numSlots; slot++)
			{
				Character character = account.m_slots[slot];
				reply.Write((byte)(character != null ? 1 : 0));
				if (character != null)
					MessageBlocks.WriteCharacterSummary(reply, character);
			}
			m_protocol.Send(session, reply);
		}

		/// <summary>
		/// S name, VI race, VI face, VI skin, VI skin colour, VI hair, VI hair colour, VI face accessory,
		/// VI its colour, F size, VI gender, VI class. Reply: B status, then VU id and S name, or S reason.
		/// </summary>
		void CreateCharacter(Session session, NetIncomingMessage msg)
		{
			string name = msg.ReadString().Trim();
			int race = msg.ReadVariableInt32();
			int face = msg.ReadVariableInt32();
			int skin = msg.ReadVariableInt32();
			int skinColour = msg.ReadVariableInt32();
			int hair = msg.ReadVariableInt32();
			int hairColour = msg.ReadVariableInt32();
			int faceAccessory = msg.ReadVariableInt32();
			int faceAccessoryColour = msg.ReadVariableInt32();
			float size = msg.ReadFloat();
			int gender = msg.ReadVariableInt32();
			int classType = msg.ReadVariableInt32();

			Account account = session.m_account;
			int slot = -1;
			string reason = null;
			if (account == null)
				reason = "Not logged in.";
			else if (name.Length == 0)
				reason = "Please enter a name.";
			else if (!World.IsCharacterNameFree(name))
				reason = "That name is already taken. Please try another.";
			else if (race < FIRST_RACE || race > LAST_RACE || gender < FIRST_GENDER || gender > LAST_GENDER || classType < FIRST_CLASS || classType > LAST_CLASS)
				reason = "Invalid race, gender or class.";
			else
			{
				for (int i = 0; i < account.m_numSlots && slot < 0; i++)
				{
					if (account.m_slots[i] == null)
						slot = i;
				}
				if (slot < 0)
					reason = "All character slots are in use.";
			}

			NetOutgoingMessage reply = m_protocol.CreateMessage(NetworkCommandType.CreateCharacterReply);
			if (reason != null)
			{
				reply.Write((byte)NetworkCommandStatus.Rejected);
				reply.Write(reason);
				m_protocol.Send(session, reply);
				return;
			}

			Character character = World.CreateCharacter(account, slot, name);
			character.m_race = race;
			character.m_gender = gender;
			character.m_class = classType;
			character.m_face = face;
			character.m_skin = skin;
			character.m_skinColour = skinColour;
			character.m_hair = hair;
			character.m_hairColour = hairColour;
			character.m_faceAccessory = faceAccessory;
			character.m_faceAccessoryColour = faceAccessoryColour;
			character.m_scale = size;
			account.m_lastSelectedCharacterID = (int)character.m_id;
			System.Console.WriteLine("game: " + account.m_user + " created character " + name + " (" + character.m_id + ")");

			reply.Write((byte)NetworkCommandStatus.Accepted);
			reply.WriteVariableUInt32(character.m_id);
			reply.Write(character.m_name);
			m_protocol.Send(session, reply);
		}

		/// <summary>VU id, S name. Reply: B status, S reason when refused.</summary>
		void DeleteCharacter(Session session, NetIncomingMessage msg)
		{
			uint id = msg.ReadVariableUInt32();
			string name = msg.ReadString();

			Account account = session.m_account;
			int slot = FindSlot(account, id, name);
			NetOutgoingMessage reply = m_protocol.CreateMessage(NetworkCommandType.DeleteCharacterReply);
			if (slot < 0)
			{
				reply.Write((byte)NetworkCommandStatus.Rejected);
				reply.Write(account == null ? "Not logged in." : "No such character.");
				m_protocol.Send(session, reply);
				return;
			}
			if (session.m_character == account.m_slots[slot])
				session.m_character = null;
			World.DeleteCharacter(account, slot);
			System.Console.WriteLine("game: " + account.m_user + " deleted character " + name + " (" + id + ")");
			reply.Write((byte)NetworkCommandStatus.Accepted);
			m_protocol.Send(session, reply);
		}

		/// <summary>
		/// VU id, S name. Reply: B status; refused: S log text, S player text; accepted: VI platinum,
		/// the full character data, F x, F y, F z, F direction, the quest list, VI n × teleport point,
		/// the clan, VI n × known zone.
		/// </summary>
		void StartGame(Session session, NetIncomingMessage msg)
		{
			uint id = msg.ReadVariableUInt32();
			string name = msg.ReadString();

			Account account = session.m_account;
			int slot = FindSlot(account, id, name);
			NetOutgoingMessage reply = m_protocol.CreateMessage(NetworkCommandType.StartGameReply);
			if (slot < 0)
			{
				reply.Write((byte)NetworkCommandStatus.Rejected);
				reply.Write((account == null ? "start game without login: " : "start game with unknown character: ") + id + " " + name);
				reply.Write(account == null ? "Not logged in." : "That character could not be found.");
				m_protocol.Send(session, reply);
				return;
			}

			Character c = account.m_slots[slot];
			session.m_character = c;
			session.m_zoneLoaded = false;
			account.m_lastSelectedCharacterID = (int)c.m_id;
			System.Console.WriteLine("game: " + account.m_user + " starts the game as " + c.m_name + " in zone " + c.m_zoneID);

			reply.Write((byte)NetworkCommandStatus.Accepted);
			reply.WriteVariableInt32(c.m_platinum);
			MessageBlocks.WriteFullCharacterData(reply, c);
			reply.Write(c.m_x);
			reply.Write(c.m_y);
			reply.Write(c.m_z);
			reply.Write(c.m_direction);
			MessageBlocks.WriteFullQuestList(reply, c);
			reply.WriteVariableInt32(c.m_teleportPoints.Count);
			foreach (int teleport in c.m_teleportPoints)
				reply.WriteVariableInt32(teleport);
			m_protocol.Social.WriteClan(reply, c);
			reply.WriteVariableInt32(c.m_knownZones.Count);
			foreach (int zone in c.m_knownZones)
				reply.WriteVariableInt32(zone);
			m_protocol.Send(session, reply);
		}

		static int FindSlot(Account account, uint id, string name)
		{
			if (account == null)
				return -1;
			for (int slot = 0; slot < account.m_numSlots; slot++)
			{
				Character character = account.m_slots[slot];
				if (character != null && character.m_id == id && character.m_name == name)
					return slot;
			}
			return -1;
		}
	}
}
