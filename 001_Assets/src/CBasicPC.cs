/*
 * Keeps a client-side record of another player's character, built from network messages. The
 * constructor reads a full snapshot in a fixed field order. The instance updateAppearance applies
 * later slot/value changes to these fields and, when a full character is passed in, to its data as
 * well. The static updateAppearance reads the same slot/value pairs and discards them. SetLagging
 * and SetConnectionToPlayer forward to m_FullCharacter when it is set, and status effects build up
 * in a list until ClearStatusEffects empties it.
 */
using UnityEngine;
using System.Collections.Generic;
using Lidgren.Network;
using Assets.Engine.Enums;

    class CBasicPC : CSocialPlayerCharacter, IBasicEntity
    {		
		/// <summary>
		/// Reads the snapshot fields strictly in sender order, so adding, removing or reordering a
		/// read shifts every later field. The server ID arrives unsigned and is cast to int, so
		/// 4294967295 becomes -1.
		/// </summary>
		public CBasicPC(NetIncomingMessage buffer)
		{
			m_serverID	= (int)buffer.ReadVariableUInt32();
			m_name		= buffer.ReadString();
			m_clanName	= buffer.ReadString();
			m_raceID	= buffer.ReadVariableInt32();
			m_faceID	= buffer.ReadVariableInt32();
			m_skinID	= buffer.ReadVariableInt32();
			m_skinColourID	= buffer.ReadVariableInt32();
			m_hairID		= buffer.ReadVariableInt32();
			m_hairColourID	= buffer.ReadVariableInt32();
			m_faceAccessoryID	= buffer.ReadVariableInt32();
			m_faceAccessoryColour = buffer.ReadVariableInt32();			
			m_scale	= buffer.ReadFloat();
			m_gender = (GENDER)buffer.ReadByte();
			
			// Here any non-zero byte means shown, while updateAppearance counts only a byte of
			// exactly 1 as shown; a byte of 2 is true here and false there.
			byte showHelmet = buffer.ReadByte();
			if(showHelmet == 0) { m_showHelmet = false; }
			else { m_showHelmet = true; }
			
			byte showFashion = buffer.ReadByte();
			if(showFashion == 0) { m_showFashion = false; }
			else { m_showFashion = true; }
			
			// Reads exactly 20 equipment IDs in index order, matching the size of m_equipment and
			// the bounds used by GetIDForSlot.
			for(int i = 0; i < 20; i++)
			{
				m_equipment[i] = buffer.ReadVariableInt32();
			}
			m_zoneID	= buffer.ReadVariableInt32();
			m_level		= buffer.ReadVariableInt32();
			
			m_classType	= (CLASS_TYPE) buffer.ReadVariableInt32();
			
			m_attackRange	= buffer.ReadFloat();
			m_attackSpeed	= buffer.ReadVariableInt32();
		
			m_pvpLevel	= buffer.ReadVariableInt32();
			m_pvpRating = buffer.ReadVariableInt32();
			
			m_lagging =false;
			
			// The position comes as three floats in X, Y, Z order, and the facing follows as a
			// single float.
			float posX	= buffer.ReadFloat();
			float posY	= buffer.ReadFloat();
			float posZ	= buffer.ReadFloat();
			m_position = new Vector3(posX, posY, posZ);
			m_direction = buffer.ReadFloat();
			
			// No full character is attached yet, so SetLagging and SetConnectionToPlayer update
			// only this record until m_FullCharacter is set.
			m_FullCharacter = null;
			
			// Health starts at 100 and combat starts off; the snapshot carries no value for
			// either.
			m_currentPercentHealth	= 100;
		
			m_inCombat = false;
			
			m_flags = 8;
		}
		
		/// <summary>
		/// Stores the flag and mirrors it to the attached full character when there is one, so the
		/// two stay in step.
		/// </summary>
		internal void SetLagging(bool newVal)
		{
			m_lagging = newVal;			
			if(m_FullCharacter != null)
			{
				m_FullCharacter.SetLagging(newVal);
			}
		}
		
		private bool GetLagging()
		{
			return m_lagging;
		}
		
		/// <summary>
		/// Stores the connection state and forwards it to the full character when one is attached.
		/// </summary>
		internal void SetConnectionToPlayer(HW_PC_CONNECTION_TO_PLAYER newVal)
		{
			m_connectionToPlayer = newVal;			
			if(m_FullCharacter != null)
			{
				m_FullCharacter.SetConnectionToPlayer(newVal);
			}
		}
		
		internal HW_PC_CONNECTION_TO_PLAYER GetConnectionToPlayer()
		{
			return m_connectionToPlayer; 			
		}
						
		/// <summary>
		/// Returns -1 for any slot outside 0 to 19 instead of indexing the array; for example, slot
		/// 20 gives -1 and slot 3 gives m_equipment[3].
		/// </summary>
		internal int GetIDForSlot(int slot)
		{
			if(slot < 0 || slot >= 20) return-1;
			return m_equipment[slot];
		}
				
		/// <summary>
		/// Reads an appearance update and keeps nothing, so the message can be consumed without a
		/// record to write to. It must read the same value type per slot as the instance overload
		/// below, or later pairs are read from the wrong offset. It returns false in every case.
		/// </summary>
		internal static bool updateAppearance(NetIncomingMessage buffer)
		{
			// The message is a count followed by that many pairs, each a slot ID and then a value
			// whose type depends on the slot.
			int slotCount = buffer.ReadVariableInt32();
			
			for(int j = 0; j < slotCount; ++j)
			{						
				int slot = buffer.ReadVariableInt32();
				
				switch(slot)
				{	
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_WEAPON:
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_HELMET:
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_TORSO:
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_LEGS:
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FEET:
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_OFFHAND:
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_HANDS:
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_MISC:
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_RING_R1:
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_RING_R2:
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_RING_L1:
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_RING_L2:
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_BANGLE_R:
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_BANGLE_L:
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_NECK:					
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FASH_HEAD:
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FASH_TORSO:
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FASH_LEGS:
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FASH_FEET:
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FASH_HANDS:
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FACE:			
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_HAIR:			
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_HAIR_COLOUR:	
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FACE_ACCESSORY:	
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FACE_ACCESSORY_COLOUR:	
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_SKIN:	
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_SKIN_COLOUR:
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_GENDER:
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_RACE:
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_LEVEL:
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_CLASS:
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_ATTACK_SPEED:
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_PVP_LEVEL:
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_PVP_RATING:
						// Equipment, body, race, class, gender, level, attack speed and PvP slots
						// each carry one variable-length int.
						buffer.ReadVariableInt32();
						break;
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_SHOW_HEADGEAR:
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_SHOW_FASHION:
						// The two visibility slots carry one byte.
						buffer.ReadByte();
						break;
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_ATTACK_RANGE:
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_SCALE:
						buffer.ReadFloat();
						break;
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_NAME:
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_CLAN_NAME:
						// Name and clan name carry a string; any slot not listed here reads no
						// value.
						buffer.ReadString();
						break;
				}
			}
			return false;
		}

		/// <summary>
		/// Applies each slot/value pair to this record's fields, and also to the passed character's
		/// data when it and the needed parts are non-null. Returns true once any equipment, face,
		/// hair, skin, race, class, gender, visibility or scale slot appears. Name, level, PvP,
		/// attack and logged slots leave the result unchanged, so a message carrying only a level
		/// change returns false.
		/// </summary>
		internal bool updateAppearance(CItemManager itemManager, NetIncomingMessage buffer, CCharacter character)
		{
			bool needsFullRebuild = false;
			
			int slotCount = buffer.ReadVariableInt32();
			
			for(int j = 0; j < slotCount; ++j)
			{
				int slot = buffer.ReadVariableInt32();
				
				switch(slot)
				{
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_WEAPON:
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_HELMET:
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_TORSO:
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_LEGS:
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FEET:
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_OFFHAND:
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_HANDS:
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_MISC:
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_RING_R1:
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_RING_R2:
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_RING_L1:
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_RING_L2:
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_BANGLE_R:
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_BANGLE_L:
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_NECK:
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FASH_HEAD:
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FASH_TORSO:
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FASH_LEGS:
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FASH_FEET:
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FASH_HANDS:
						// The slot ID is the index into m_equipment, so every equipment slot ID
						// has to fall within 0 to 19.
						int newItemVal = buffer.ReadVariableInt32();
						m_equipment[slot] = newItemVal;
						if(
							character != null &&
							character.CharacterData != null &&
							character.CharacterData.GetInventory() != null
						)
						{
							CInventory inventory = character.CharacterData.GetInventory();
							inventory.m_EquipedItems[slot] = null;
							// Rebuilds the equipped item for the slot from the new ID through the
							// inventory, replacing whatever was there.
							inventory.m_EquipedItems[slot] = inventory.CreateEquipmentAppItem(itemManager, newItemVal, slot);
							// Weapon and off-hand changes also update the character's subtype and
							// off-hand type. When no item was created they are reset to 0.
							if(slot == (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_WEAPON)
							{
								if(inventory.m_EquipedItems[slot] != null)
								{
									character.SetSubType(inventory.m_EquipedItems[slot].GetSubtype(), false);
								}
								else
								{
									character.SetSubType(0, false);
								}
							}
							else if(slot == (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_OFFHAND)
							{
								if(inventory.m_EquipedItems[slot] != null)
								{
									character.SetOffHandType(inventory.m_EquipedItems[slot].GetSubtype());
								}
								else
								{
									character.SetOffHandType(0);
								}
							}
						}
						needsFullRebuild = true;
						break;
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FACE:
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_HAIR:
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_HAIR_COLOUR:
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FACE_ACCESSORY:
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FACE_ACCESSORY_COLOUR:
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_SKIN:
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_SKIN_COLOUR:
						// All seven face and body slots share one read. The chain below picks the
						// matching field, and the same slot/value pair is passed on to the
						// appearance.
						int newFaceVal = buffer.ReadVariableInt32();
						if(slot == (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FACE) m_faceID = newFaceVal;
						else if(slot == (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_HAIR) m_hairID = newFaceVal;
						else if(slot == (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_HAIR_COLOUR) m_hairColourID = newFaceVal;
						else if(slot == (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FACE_ACCESSORY) m_faceAccessoryID = newFaceVal;
						else if(slot == (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FACE_ACCESSORY_COLOUR) m_faceAccessoryColour = newFaceVal;
						else if(slot == (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_SKIN) m_skinID = newFaceVal;
						else if(slot == (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_SKIN_COLOUR) m_skinColourID = newFaceVal;
						if(
							character != null &&
							character.CharacterData != null &&
							character.CharacterData.GetAppearance() != null
						)
						{
							character.CharacterData.GetAppearance().setSlot((HW_CHARACTER_SLOT_IDS)slot, newFaceVal);
						}
						needsFullRebuild = true;
						break;
					// Race updates the field here, the character data's race type and the
					// appearance's race ID, each guarded separately.
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_RACE:
						int newRaceVal = buffer.ReadVariableInt32();
						m_raceID = newRaceVal;
						if(
							character != null &&
							character.CharacterData != null
						)
						{
							character.CharacterData.m_raceType = (RACE_TYPE) newRaceVal;
							if(character.CharacterData.GetAppearance() != null)
							{
								character.CharacterData.GetAppearance().SetRaceID((RACE_TYPE) newRaceVal);
							}
						}
						needsFullRebuild = true;
						break;
					// Class updates this record and the character data but not the appearance.
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_CLASS:
						CLASS_TYPE newClassVal = (CLASS_TYPE) buffer.ReadVariableInt32();
						m_classType = newClassVal;
						if(
							character != null &&
							character.CharacterData != null
						)
						{
							character.CharacterData.m_classType = newClassVal;
						}
						needsFullRebuild = true;
						break;
					// Creature skin, creature skin colour and rig are not applied to a player.
					// These cases read no value from the buffer, so the static overload leaves
					// them unread as well.
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_CREATURESKIN:
						CUtilities.logDebug("Unexpected attempt to set creatureskin on pc");
						break;
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_CREATURESKIN_COLOUR:
						CUtilities.logDebug("Unexpected attempt to set creatureskincolour on pc");
						break;
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_RIG:
						CUtilities.logDebug("Unexpected attempt to set rig on pc");
						break;
					// Gender travels as a variable-length int in updates, while the constructor
					// reads it as a single byte.
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_GENDER:
						GENDER newGenderVal = (GENDER) buffer.ReadVariableInt32();
						m_gender = newGenderVal;
						if(
							character != null &&
							character.CharacterData != null &&
							character.CharacterData.GetAppearance() != null
						)
						{
							character.CharacterData.GetAppearance().SetGender(newGenderVal);
						}
						needsFullRebuild = true;
						break;
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_SHOW_HEADGEAR:
						// Only a byte of exactly 1 counts as showing the headgear.
						bool showHat = (buffer.ReadByte() == 1);
						m_showHelmet = showHat;
						if(
							character != null &&
							character.CharacterData != null &&
							character.CharacterData.GetAppearance() != null
						)
						{
							character.CharacterData.GetAppearance().SetShowHeadGear(showHat);
						}
						needsFullRebuild = true;
						break;
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_SHOW_FASHION:
						bool showFashion = (buffer.ReadByte() == 1);
						m_showFashion = showFashion;
						if(
							character != null &&
							character.CharacterData != null &&
							character.CharacterData.GetAppearance() != null
						)
						{
							character.CharacterData.GetAppearance().SetShowFashion(showFashion);
						}
						needsFullRebuild = true;
						break;
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_SCALE:
						float newScaleVal = buffer.ReadFloat();
						m_scale = newScaleVal;
						if(
							character != null &&
							character.CharacterData != null &&
							character.CharacterData.GetAppearance() != null
						)
						{
							character.CharacterData.GetAppearance().SetScale(newScaleVal);
						}
						needsFullRebuild = true;
						break;
					// Attack range and speed go to the character details and do not set the result
					// flag.
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_ATTACK_RANGE:
						float newAttRangeVal = buffer.ReadFloat();
						m_attackRange = newAttRangeVal;
						if(
							character != null &&
							character.CharacterData != null &&
							character.CharacterData.CharacterDetails != null
						)
						{
							character.CharacterData.CharacterDetails.SetAttackRange(newAttRangeVal);
						}
						break;
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_ATTACK_SPEED:
						int newAttSpeedVal = buffer.ReadVariableInt32();
						m_attackSpeed = newAttSpeedVal;
						if(
							character != null &&
							character.CharacterData != null &&
							character.CharacterData.CharacterDetails != null
						)
						{
							character.CharacterData.CharacterDetails.SetAttackSpeed(newAttSpeedVal);
						}
						break;
					// Server ID and zone changes are logged and ignored, and no value is read for
					// them.
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_SERVER_ID:
						CUtilities.logDebug("Unexpected attempt to set serverid on pc");
						break;
					// The name is stored on this record first and then copied to the character
					// data, so the record stays current even without a full character.
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_NAME:
						m_name = buffer.ReadString();
						if(
							character != null &&
							character.CharacterData != null
						)
						{
							character.CharacterData.SetName(m_name);
						}
						break;
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_ZONE_ID:
						CUtilities.logDebug("unexpected attempt to set zone on pc");
						break;
					// The level is stored as an int here but cast to uint for the character data,
					// so a negative value wraps to a large unsigned number.
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_LEVEL:
						int newLevelVal = buffer.ReadVariableInt32();
						m_level = newLevelVal;
						if(
							character != null &&
							character.CharacterData != null
						)
						{
							character.CharacterData.m_level = (uint) newLevelVal;
						}
						break;
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_PVP_LEVEL:
						int newPVPLevel = buffer.ReadVariableInt32();
						m_pvpLevel = newPVPLevel;
						if(
							character != null &&
							character.CharacterData != null
						)
						{
							character.CharacterData.m_pvpLevel = newPVPLevel;
						}
						break;
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_PVP_RATING:
						int newPVPRating = buffer.ReadVariableInt32();
						m_pvpRating = newPVPRating;
						if(
							character != null &&
							character.CharacterData != null
						)
						{
							character.CharacterData.m_pvpRating = newPVPRating;
						}
						break;
					case (int) HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_CLAN_NAME:
						m_clanName = buffer.ReadString();
						if(
							character != null &&
							character.CharacterData != null
						)
						{
							character.CharacterData.SetClanName(m_clanName);
						}
						break;
				}
			}
			return needsFullRebuild;
		}

		/// <summary>
		/// Wraps the template, level, expiry time and caster values into a new effect and appends
		/// it. Nothing here removes expired or duplicate effects; the list only shrinks through
		/// ClearStatusEffects.
		/// </summary>
		internal void AddStatusEffect(CStatusEffectInfo statusEffectTemplate, CStatusEffectLevel effectLevel,
				double expiryTime, float casterAbilityLevel, float statModifer)
		{			
			CCharacterStatusEffect passiveStatusEffect = new CCharacterStatusEffect(statusEffectTemplate, effectLevel, expiryTime, casterAbilityLevel, statModifer);
			m_statusEffects.Add(passiveStatusEffect);
		}
		
		internal void ClearStatusEffects()
		{			
			m_statusEffects.Clear();
		}
		
		//CBasicPC Implementation
		private bool							m_lagging;		
		
		/// <summary>
		/// Set through SetConnectionToPlayer, which also pushes the value to the full character.
		/// </summary>
		private HW_PC_CONNECTION_TO_PLAYER		m_connectionToPlayer;

		/// <summary>
		/// Appearance IDs read by the constructor and overwritten by the face, hair and skin slots
		/// in updateAppearance.
		/// </summary>
		public int				m_faceID;
		public int				m_skinID;
		public int				m_skinColourID;
		public int				m_hairID;
		public int				m_hairColourID;
		public int				m_faceAccessoryID;
		public int				m_faceAccessoryColour;
		
		public float			m_attackRange;
		
		public bool				m_visible;
		
		/// <summary>
		/// Holds 20 item IDs indexed by slot ID; the constructor fills every entry and
		/// updateAppearance replaces single entries.
		/// </summary>
		public int[]			m_equipment = new int[20];
			
		public int				m_attackSpeed;
			
		public bool				m_showHelmet;
		public bool				m_showFashion;
			
		public float			m_scale;
		
		/// <summary>
		/// A target ID of -1 together with the NONE type is the state before any target is assigned
		/// through the properties below.
		/// </summary>
		CHARACTER_TYPE	m_attackTargetType	= CHARACTER_TYPE.CHARACTER_TYPE_NONE;		
		private int				m_attackTargetID	= -1;
        public int ServerID
        {
			get { return m_serverID;  }
        }
		/// <summary>
		/// Returns the other-player type for every instance, whatever the stored fields hold.
		/// </summary>
		public CHARACTER_TYPE CharacterType
		{
		    get { return CHARACTER_TYPE.CHARACTER_TYPE_OTHER_PLAYER; }
		}
		public int AttackTargetID
		{
		    get{ return m_attackTargetID; }
		    set{ m_attackTargetID = value; }
		}
        public CHARACTER_TYPE AttackTargetType
        {
            get { return m_attackTargetType; }
            set { m_attackTargetType = value; }
        }
		public GENDER			m_gender;		
		public Vector3			m_position;
		public float			m_direction;			
		public int				m_pvpLevel;
		public int				m_pvpRating;
		
		/// <summary>
		/// Starts null from the constructor; the lagging and connection setters check it before
		/// forwarding.
		/// </summary>
		internal COtherPlayerCharacter		m_FullCharacter;
		
		public int				m_currentPercentHealth;
		
		public bool				m_inCombat;
		
		public float 			m_currentDistance;

		/// <summary>
		/// Filled by AddStatusEffect and emptied by ClearStatusEffects; the same effect can appear
		/// more than once.
		/// </summary>
		public List<CCharacterStatusEffect>			m_statusEffects = new List<CCharacterStatusEffect>();
    }
