/*
 * Holds the model IDs that decide how a character looks: armour pieces, weapon, off-hand, face,
 * skin, hair, face accessory, helmet, rig, creature skin and their colour IDs. It turns these IDs
 * into render data. SetAppearance copies the body IDs from appearance data. SetEquipment fills the
 * equipment IDs from the inventory, choosing between equipped and fashion items and dropping slots
 * that other items block. SetUpMeshDataForIDs then runs CheckHiddenItems to set the hair, head and
 * beard flags and caches skin colour, hair colour and the skin template. Last, it calls
 * AddComponent once per slot to build one CBodyPartData per found template.
 */
using System.Collections.Generic;
using UnityEngine;

internal class CModelIDs
{
	public void SetShowHelmet(bool newVal)
	{
		m_showHelmet = newVal;
	}
	
	public bool GetShowHelmet()
	{
		return m_showHelmet;
	}

	private bool m_showHelmet;
	/// <summary>
	/// Starts from SetDefaultIDs, so every slot ID is 0 except the creature skin and its colour,
	/// which are -1.
	/// </summary>
	internal CModelIDs(CModelIDTemplateManager modelIDTemplateManager)
	{
		m_ModelIDTemplateManager = modelIDTemplateManager;
		SetDefaultIDs();
	}

	/// <summary>
	/// Copies every slot, colour, rig, race and gender ID from sourceIDs. m_misc is not copied and
	/// stays 0, and the helmet is shown whatever sourceIDs held.
	/// </summary>
	internal CModelIDs(CModelIDTemplateManager modelIDTemplateManager, CModelIDs sourceIDs)
	{
		m_ModelIDTemplateManager = modelIDTemplateManager;
		
		m_torso = sourceIDs.GetTorsoID();
		m_hands = sourceIDs.GetHandsID();
		m_legs = sourceIDs.GetLegsID();
		m_feet = sourceIDs.GetFeetID();
		m_weapon = sourceIDs.GetWeaponID();
		m_offhand = sourceIDs.GetOffhandID();
		
		m_face = sourceIDs.GetFaceID();
		m_skin = sourceIDs.GetSkinID();
		m_skinColourID = sourceIDs.GetSkinColourID();
		m_hair = sourceIDs.GetHairID();
		m_hairColourID = sourceIDs.GetHairColourID();
		m_faceAccessory = sourceIDs.GetFaceAccessoryID();
		m_faceAccessoryColour = sourceIDs.GetFaceAccessoryColourID();
		
		m_helmet = sourceIDs.GetHelmetID();
		m_rigID = sourceIDs.GetRigID();
		m_creatureSkin = sourceIDs.GetCreatureSkinID();
		m_creatureSkinColour = sourceIDs.GetCreatureSkinColour();
		
		m_gender = sourceIDs.m_gender;
		m_race = sourceIDs.m_race;
		m_showHelmet = true;
	}
	
	/// <summary>
	/// Builds the list in a fixed order: face, torso, hands, legs, feet, helmet, hair, weapon,
	/// off-hand, face accessory, creature skin. A slot whose template lookup fails adds nothing, so
	/// the list can be shorter than eleven entries.
	/// </summary>
	internal List<CBodyPartData> SetUpMeshDataForIDs()
	{
		List<CBodyPartData> retVal = new List<CBodyPartData>();
		
		if (retVal == null)
		{
			CUtilities.logDebug("The list failed to create");
			return null;
		}
		

		// This must run first. It resets and then sets the three m_currentIDs flags that are read
		// just below.
		CheckHiddenItems();
		
		bool removeHead = m_currentIDsRemoveHead;
		bool removeBeard = m_currentIDsRemoveBeard;
		
		// These are cached in fields because AddComponent reads them for every mesh. Hair colour
		// comes from the same palette lookup as face accessory colours.
		m_skinColour = m_ModelIDTemplateManager.getSkinColour(m_skinColourID);
		m_hairColour = m_ModelIDTemplateManager.getFaceAccessoryColor(m_hairColourID);
		m_skinTemplate = m_ModelIDTemplateManager.GetSkinTemplate(m_skin, m_gender, m_race);
		
		// The face is left out when any checked equipment template removes the head.
		if (!removeHead)
		{
			AddComponent(retVal, m_face, HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FACE);
		}
		AddComponent(retVal, m_torso, HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_TORSO);
		AddComponent(retVal, m_hands, HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_HANDS);
		AddComponent(retVal, m_legs, HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_LEGS);
		AddComponent(retVal, m_feet, HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FEET);
		
		// Hair survives only if two things hold. The shown helmet's template must keep hair, and a
		// missing helmet template counts as keeping it. Also, no checked template may have cleared
		// m_currentIDsKeepHair. For example, a helmet that keeps hair worn with a torso whose
		// m_keepHair is false still drops the hair.
		bool bKeepHair = true;
		if (m_showHelmet && m_helmet > 0)
		{
			bKeepHair = KeepHair(m_helmet);
			AddComponent(retVal, m_helmet, HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_HELMET);
		}

		if (!m_currentIDsKeepHair)
		{
			bKeepHair = false;
		}
		
		if (bKeepHair)
		{
			AddComponent(retVal, m_hair, HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_HAIR);
		}
		AddComponent(retVal, m_weapon, HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_WEAPON);
		AddComponent(retVal, m_offhand, HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_OFFHAND);
		
		// The face accessory is left out when any checked equipment template removes the beard.
		if (!removeBeard)
		{
			AddComponent(retVal, m_faceAccessory, HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FACE_ACCESSORY);

		}
		AddComponent(retVal, m_creatureSkin, HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_CREATURESKIN);		

		return retVal;
	}
	
	/// <summary>
	/// Resets to a male highlander with every slot ID 0, the creature skin and its colour at -1 and
	/// the helmet shown. m_misc is not reset.
	/// </summary>
	internal void SetDefaultIDs()
	{
		m_torso = 0;
		m_hands = 0;
		m_legs = 0;
		m_feet = 0;
		m_weapon = 0;
		m_offhand = 0;
		
		m_face = 0;
		m_skin = 0;
		m_skinColourID = 0;
		m_hair = 0;
		m_hairColourID = 0;
		m_faceAccessory = 0;
		m_faceAccessoryColour = 0;
		
		m_helmet = 0;
		m_creatureSkin = -1;
		m_creatureSkinColour = -1;
		
		m_rigID = 0;
		m_gender = GENDER.GENDER_MALE;
		m_race = RACE_TYPE.RACE_TYPE_HIGHLANDER;
		
		m_showHelmet = true;
	}
	
	internal int GetTorsoID()
	{
		return m_torso;	
	}
	
	internal int GetHandsID()
	{
		return m_hands;	
	}
	
	internal int GetLegsID()
	{
		return m_legs;	
	}
	
	internal int GetFeetID()
	{
		return m_feet;	
	}
	
	internal int GetWeaponID()
	{
		return m_weapon;	
	}
	
	internal int GetOffhandID()
	{
		return m_offhand;	
	}
	
	internal int GetRigID()
	{
		return m_rigID;	
	}
	
	internal RACE_TYPE GetRaceID()
	{
		return m_race;	
	}
	
	internal GENDER GetGender()
	{
		return m_gender;
	}
	
	internal int GetFaceID()
	{
		return m_face;	
	}
	
	internal int GetSkinID()
	{
		return m_skin;	
	}
	
	internal int GetSkinColourID()
	{
		return m_skinColourID;	
	}
	
	internal int GetHairID()
	{
		return m_hair;	
	}
	
	internal int GetHairColourID()
	{
		return m_hairColourID;	
	}
	
	internal int GetFaceAccessoryID()
	{
		return m_faceAccessory;	
	}
	
	internal int GetFaceAccessoryColourID()
	{
		return m_faceAccessoryColour;	
	}
	
	internal int GetCreatureSkinID()
	{
		return m_creatureSkin;	
	}
	
	internal int GetHelmetID()
	{
		return m_helmet;	
	}
	
	internal int GetCreatureSkinColour()
	{
		return m_creatureSkinColour;	
	}
	
	internal int GetMiscID()
	{
		return m_misc;	
	}
	
	
	internal void SetTorsoID(int newVal)
	{
		m_torso = newVal;	
	}
	
	internal void SetHandsID(int newVal)
	{
		m_hands = newVal;	
	}
	
	internal void SetLeggingsID(int newVal)
	{
		m_legs = newVal;	
	}
	
	internal void SetFeetID(int newVal)
	{
		m_feet = newVal;	
	}
	
	internal void SetWeaponID(int newVal)
	{
		m_weapon = newVal;	
	}

	internal void SetOffhandID(int newVal)
	{
		m_offhand = newVal;	
	}
	
	internal void SetRigID(int newVal)
	{
		m_rigID = newVal;	
	}

	internal void SetFaceID(int newVal)
	{
		m_face = newVal;	
	}
	
	internal void SetSkinID(int newVal)
	{
		m_skin = newVal;	
	}
	
	internal void SetSkinColourID(int newVal)
	{
		m_skinColourID = newVal;	
	}
	
	internal void SetHairID(int newVal)
	{
		m_hair = newVal;
	}
	
	internal void SetHairTintID(int newVal)
	{
		m_hairColourID = newVal;	
	}
	
	internal void SetFaceAccessoryID(int newVal)
	{
		m_faceAccessory = newVal;	
	}
	
	internal void SetFaceAccessoryColourID(int newVal)
	{
		m_faceAccessoryColour = newVal;	
	}
	
	internal void SetCreatureSkinID(int newVal)
	{
		m_creatureSkin = newVal;	
	}
	
	internal void SetHelmetID(int newVal)
	{
		m_helmet = newVal;	
	}
	
	public void SetMiscID(int newVal)
	{
		m_misc = newVal;
	}
	
	internal void SetGender(GENDER gender)
	{
		m_gender = gender;
	}
	
	internal void SetRace(RACE_TYPE race)
	{	
		m_race = race;
	}
	
	public void SetCreatureSkinColour(int newVal)
	{
		m_creatureSkinColour = newVal;
	}
	
	/// <summary>
	/// Sets the armour, weapon, off-hand, face, skin, hair and accessory IDs and their colour IDs
	/// to -1. Helmet, rig, creature skin and its colour, misc, race, gender and the helmet flag
	/// keep their values.
	/// </summary>
	internal void MakeBlank()
	{
		m_torso = -1;
		m_hands = -1;
		m_legs = -1;
		m_feet = -1;
		m_weapon = -1;
		m_offhand = -1;
		
		m_face = -1;
		m_skin = -1;
		m_skinColourID = -1;
		m_hair = -1;
		m_hairColourID = -1;
		m_faceAccessory = -1;
		m_faceAccessoryColour = -1;
	}
	
	/// <summary>
	/// Copies only body-related IDs from the appearance. Torso, hands, legs, feet, weapon,
	/// off-hand, helmet and misc are left for SetEquipment.
	/// </summary>
	internal void SetAppearance(CCharacterAppearanceData newAppearance, CController controller)
	{

		SetRigID(newAppearance.GetRigID());
		SetFaceID(newAppearance.GetFaceID());
		SetSkinID(newAppearance.GetSkinID());
		SetSkinColourID(newAppearance.GetSkinColourID());
		SetHairID(newAppearance.GetHairID());
		SetHairTintID(newAppearance.GetHairColour());

		
		SetFaceAccessoryID(newAppearance.GetFaceAccessoryID());
		SetFaceAccessoryColourID(newAppearance.GetFaceAccessoryColourID());
		SetCreatureSkinID(newAppearance.GetCreatureSkinID());
		SetCreatureSkinColour(newAppearance.GetCreatureSkinColourID());
		m_race = newAppearance.GetRaceID();
		m_gender = newAppearance.GetGender();
		

	}
	
	/// <summary>
	/// Appends each slot the item's template blocks and skips values already present, so the list
	/// acts as a set. A null item or a null template adds nothing.
	/// </summary>
	private void AddItemsBlockSlotsToVector(CItem item, List<int> inVector)
	{
		if( item != null )
		{
			CItemTemplate itemTemplate = item.m_itemTemplate;
			if( itemTemplate != null )
			{
				for( int i = 0; i < itemTemplate.m_blockedSlots.Count; ++i)
				{
					if( ContainsIntInVector(inVector, itemTemplate.m_blockedSlots[i] ) == false )
					{
						inVector.Add(itemTemplate.m_blockedSlots[i]);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Fills the weapon, off-hand, misc and armour IDs from the inventory. Blocked slots from
	/// fashion items, weapon, off-hand and misc collect in fashionBlockedSlots and feed every later
	/// conflict check, so the order weapon, off-hand, misc, then armour matters. Armour blocks go
	/// to equipBlockedSlots instead. They take effect only in the final clearing pass, so armour
	/// pieces never block one another's conflict checks.
	/// </summary>
	internal void SetEquipment(CCharacterData charData, CController controller)
	{
		CInventory inventory = charData.GetInventory();
		List<int> fashionBlockedSlots = new List<int>();
		List<int> equipBlockedSlots = new List<int>();

		//Before we do anything get all the blocked slots
		for (int i = 15; i <= 19; i++)
		{
			// Indices 15 to 19 are the same inventory indices read below as fallbacks for
			// headgear, top, legs, feet and hands.
			CItem currentItem = inventory.m_EquipedItems[i];
			AddItemsBlockSlotsToVector(currentItem, fashionBlockedSlots);
		}
		
		// On a conflict, or when the slot is empty, the weapon uses the default model for
		// SLOT_MISC and its blocked slots are not recorded. The off-hand and misc checks below
		// follow the same pattern.
		if (!EquipmentConflictsWithFashion(fashionBlockedSlots, 0, inventory))
		{
			SetWeaponID(charData.GetInventory().getWeaponTemplateID());
			AddItemsBlockSlotsToVector(inventory.m_EquipedItems[0], fashionBlockedSlots);
		} else
		{
			SetWeaponID(CInventory.GetDefaultAppIDForSlot(CInventory.EQUIP_SLOT.SLOT_MISC));
		}
		
		//Checks whether the offhand equipment is blocked, if so the default appearance is shown.
		if (!EquipmentConflictsWithFashion(fashionBlockedSlots, 5, inventory))
		{
			SetOffhandID(charData.GetInventory().getOffHandTemplateID());
			AddItemsBlockSlotsToVector(inventory.m_EquipedItems[5], fashionBlockedSlots);
		} else
		{
			SetOffhandID(CInventory.GetDefaultAppIDForSlot(CInventory.EQUIP_SLOT.SLOT_MISC));
		}
		
		//Checks whether the misc equipment is blocked, if so the default appearance is shown.
		if (!EquipmentConflictsWithFashion(fashionBlockedSlots, 7, inventory))
		{
			SetMiscID(charData.GetInventory().getMiscTemplateID());
			AddItemsBlockSlotsToVector(inventory.m_EquipedItems[7], fashionBlockedSlots);
		} else
		{
			SetMiscID(CInventory.GetDefaultAppIDForSlot(CInventory.EQUIP_SLOT.SLOT_MISC));
		}

		// With fashion hidden, each armour piece uses the equipped item unless it conflicts, and
		// on a conflict it uses the item at the paired index from 15 to 19. An empty equipped slot
		// counts as a conflict, so a bare slot falls back to the fashion item.
		if (!charData.GetAppearance().GetShowFashion())
		{
			SetShowHelmet(charData.GetAppearance().GetShowHeadGear());
			if (!EquipmentConflictsWithFashion(fashionBlockedSlots, 1, inventory))
			{
				SetHelmetID(inventory.getEquipmentTemplateID(1));
				AddItemsBlockSlotsToVector(inventory.m_EquipedItems[1], equipBlockedSlots);
			} else
			{
				SetHelmetID(inventory.getEquipmentTemplateID(15));
			}
			if (!EquipmentConflictsWithFashion(fashionBlockedSlots, 6, inventory))
			{
				SetHandsID(inventory.getEquipmentTemplateID(6));
				AddItemsBlockSlotsToVector(inventory.m_EquipedItems[6], equipBlockedSlots);
			} else
			{
				SetHandsID(inventory.getEquipmentTemplateID(19));
			}
			if (!EquipmentConflictsWithFashion(fashionBlockedSlots, 2, inventory))
			{
				SetTorsoID(inventory.getEquipmentTemplateID(2));
				AddItemsBlockSlotsToVector(inventory.m_EquipedItems[2], equipBlockedSlots);
			} else
			{
				SetTorsoID(inventory.getEquipmentTemplateID(16));
			}
			if (!EquipmentConflictsWithFashion(fashionBlockedSlots, 3, inventory))
			{
				SetLeggingsID(inventory.getEquipmentTemplateID(3));
				AddItemsBlockSlotsToVector(inventory.m_EquipedItems[3], equipBlockedSlots);
			} else
			{
				SetLeggingsID(inventory.getEquipmentTemplateID(17));
			}
			if (!EquipmentConflictsWithFashion(fashionBlockedSlots, 4, inventory))
			{
				SetFeetID(inventory.getEquipmentTemplateID(4));
				AddItemsBlockSlotsToVector(inventory.m_EquipedItems[4], equipBlockedSlots);
			} else
			{
				SetFeetID(inventory.getEquipmentTemplateID(18));
			}
		} else
		{
			// With fashion shown, all five armour IDs come straight from the fashion slots and no
			// armour blocks are recorded.
			SetShowHelmet(charData.GetAppearance().GetShowHeadGear());
			SetHelmetID(charData.GetInventory().getEquipmentTemplateID((int)CInventory.EQUIP_SLOT.SLOT_FASHION_HEADGEAR));
			SetHandsID(charData.GetInventory().getEquipmentTemplateID((int)CInventory.EQUIP_SLOT.SLOT_FASHION_HANDS));
			SetLeggingsID(charData.GetInventory().getEquipmentTemplateID((int)CInventory.EQUIP_SLOT.SLOT_FASHION_LEGS));
			SetFeetID(charData.GetInventory().getEquipmentTemplateID((int)CInventory.EQUIP_SLOT.SLOT_FASHION_FEET));
			SetTorsoID(charData.GetInventory().getEquipmentTemplateID((int)CInventory.EQUIP_SLOT.SLOT_FASHION_TOP));
		}
		
		// Merges the armour blocks into the fashion list without duplicates, so that one pass can
		// clear every blocked slot.
		for (int i = 0; i < equipBlockedSlots.Count; ++i)
		{
			if( ContainsIntInVector(fashionBlockedSlots, equipBlockedSlots[i] ) == false )
			{
				fashionBlockedSlots.Add(equipBlockedSlots[i]);
			}
		}
		
		// Each blocked entry is mapped from its fashion form to the equipment slot, and that
		// slot's model ID is set to -1. For example, a recorded SLOT_FASHION_TOP maps to
		// SLOT_TORSO and clears the torso. Entries that map to zero or below are ignored.
		for (int i = 0; i < fashionBlockedSlots.Count; i++)
		{
			CInventory.EQUIP_SLOT slot = (CInventory.EQUIP_SLOT)GetEquipSlotEquivalent(fashionBlockedSlots[i]);
			if ((int)slot > 0)
			{
				if (slot == CInventory.EQUIP_SLOT.SLOT_TORSO)
				{
					SetTorsoID(-1);
				}
				if (slot == CInventory.EQUIP_SLOT.SLOT_LEGS)
				{
					SetLeggingsID(-1);
				}
				if (slot == CInventory.EQUIP_SLOT.SLOT_HEAD)
				{
					SetHelmetID(-1);
				}
				if (slot == CInventory.EQUIP_SLOT.SLOT_HANDS)
				{
					SetHandsID(-1);
				}
				
				if (slot == CInventory.EQUIP_SLOT.SLOT_FEET)
				{
					SetFeetID(-1);
				}
				
				if (slot == CInventory.EQUIP_SLOT.SLOT_MISC)
				{
					SetMiscID(-1);
				}
				if (slot == CInventory.EQUIP_SLOT.SLOT_OFFHAND)
				{
					SetOffhandID(-1);
				}
				
				if (slot == CInventory.EQUIP_SLOT.SLOT_FEET)
				{
					SetFeetID(-1);
				}
			}
		}

		//Fix for torches and empty off hands.
		if (controller != default(CController))
		{
			// This applies only when a controller is given. A main-hand item of subtype 11 with an
			// empty off-hand gets the model ID of item template 15038 as its off-hand. If the
			// items manager or that template is missing, the earlier off-hand ID stays.
			CItem mainHandItem = charData.GetInventory().m_EquipedItems[(int)CInventory.EQUIP_SLOT.SLOT_WEAPON];
			CItem offHandItem = charData.GetInventory().m_EquipedItems[(int)CInventory.EQUIP_SLOT.SLOT_OFFHAND];
			if (mainHandItem != null && offHandItem == null)
			{
				if (mainHandItem.m_itemTemplate != null)
				{
					if (mainHandItem.m_itemTemplate.m_subtype == 11 && controller.m_masterItemsManager != null)
					{
						CItemTemplate torchFix = controller.m_masterItemsManager.GetItemTemplateForID(15038);
					
						if (torchFix != null)
						{
							SetOffhandID(torchFix.GetModelID());
						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Maps the five armour equipment slots to their fashion slots. Any other slot returns -1,
	/// which callers treat as having no fashion counterpart.
	/// </summary>
	private int GetFashEquivalent(int equipSlot)
	{
		if (equipSlot == (int)CInventory.EQUIP_SLOT.SLOT_HANDS)
		{
			return (int)CInventory.EQUIP_SLOT.SLOT_FASHION_HANDS;
		}
		
		if (equipSlot == (int)CInventory.EQUIP_SLOT.SLOT_HEAD)
		{
			return (int)CInventory.EQUIP_SLOT.SLOT_FASHION_HEADGEAR;
		}
		
		if (equipSlot == (int)CInventory.EQUIP_SLOT.SLOT_FEET)
		{
			return (int)CInventory.EQUIP_SLOT.SLOT_FASHION_FEET;
		}
		
		if (equipSlot == (int)CInventory.EQUIP_SLOT.SLOT_LEGS)
		{
			return (int)CInventory.EQUIP_SLOT.SLOT_FASHION_LEGS;
		}
		
		if (equipSlot == (int)CInventory.EQUIP_SLOT.SLOT_TORSO)
		{
			return (int)CInventory.EQUIP_SLOT.SLOT_FASHION_TOP;
		}
		
		return -1;
	}
	
	/// <summary>
	/// Reverses GetFashEquivalent for the five fashion slots. Any other value, including the
	/// equipment slots themselves, comes back unchanged.
	/// </summary>
	private int GetEquipSlotEquivalent(int equipSlot)
	{
		if (equipSlot == (int)CInventory.EQUIP_SLOT.SLOT_FASHION_HANDS)
		{
			return (int)CInventory.EQUIP_SLOT.SLOT_HANDS;
		}
		
		if (equipSlot == (int)CInventory.EQUIP_SLOT.SLOT_FASHION_HEADGEAR)
		{
			return (int)CInventory.EQUIP_SLOT.SLOT_HEAD;
		}
		
		if (equipSlot == (int)CInventory.EQUIP_SLOT.SLOT_FASHION_FEET)
		{
			return (int)CInventory.EQUIP_SLOT.SLOT_FEET;
		}
		
		if (equipSlot == (int)CInventory.EQUIP_SLOT.SLOT_FASHION_LEGS)
		{
			return (int)CInventory.EQUIP_SLOT.SLOT_LEGS;
		}
		
		if (equipSlot == (int)CInventory.EQUIP_SLOT.SLOT_FASHION_TOP)
		{
			return (int)CInventory.EQUIP_SLOT.SLOT_TORSO;
		}
		
		return equipSlot;
	}
	
	private bool ContainsIntInVector(List<int> inVector, int searchInt)
	{
		for (int i = 0; i < inVector.Count; ++i)
		{
			if (inVector[i] == searchInt)
			{
				return true;
			}
		}
		
		return false;
	}	
	
	internal void ClearDownBLockedSlots(CCharacterData charData)
	{
		CInventory inventory = charData.GetInventory();
	}
	
	/// <summary>
	/// Looks up the rig for the current rig ID through the template manager on each call.
	/// </summary>
	public CRigNameHolder GetRig()
	{
		return m_ModelIDTemplateManager.getRigForID(m_rigID);
	}
	
	/// <summary>
	/// True when the list holds either the fashion counterpart of searchInt or its equipment
	/// counterpart. Searching for SLOT_TORSO matches SLOT_TORSO or SLOT_FASHION_TOP. A slot with
	/// neither mapping matches only itself.
	/// </summary>
	private bool ContainsBodySlotInVector(List<int> inVector, int searchInt)
	{
		int fashEquivalent = GetFashEquivalent(searchInt);
		int equipEquivalent = GetEquipSlotEquivalent(searchInt);
		
		for (int i = 0; i < inVector.Count; ++i)
		{
			if (inVector[i] == fashEquivalent || inVector[i] == equipEquivalent)
			{
				return true;
			}
		}
		
		return false;
	}

	/// <summary>
	/// Returns true, meaning the equipped item must not be shown, in three cases: the paired
	/// fashion slot holds an item, the equipment slot is empty, or any slot the item blocks is
	/// already in fashionBlockedSlots in either form. It returns false only for a present item with
	/// no template or with no blocked slot already in the list.
	/// </summary>
	private bool EquipmentConflictsWithFashion(List<int> fashionBlockedSlots, int equipmentSlot, CInventory inv)
	{
		CItem item = inv.m_EquipedItems[equipmentSlot];
		int equipFashionSlot = GetFashEquivalent(equipmentSlot);
		
		// A result of -1 means the slot has no fashion pair, so the fashion-slot check is skipped.
		if (equipFashionSlot >= 0)
		{
		if (inv.m_EquipedItems[equipFashionSlot] != null)
			{
				return true;
			}
		}
		
		if (item != null)
		{
			CItemTemplate itemTemplate = item.m_itemTemplate;
			if (itemTemplate != null)
			{
				for (int i = 0; i < itemTemplate.m_blockedSlots.Count; ++i)
				{
					if (ContainsBodySlotInVector(fashionBlockedSlots, itemTemplate.m_blockedSlots[i]))
					{
						return true;
					}
				}
			}
		} else
		{
			return true;
		}
		
		return false;
	}
	
	
	/// <summary>
	/// A helmet ID with no template is treated as keeping hair.
	/// </summary>
	internal bool KeepHair(int modelID)
	{
		CModelIDTemplate template = m_ModelIDTemplateManager.getEquipmentTemplate(HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_HELMET,modelID);
		return  template == null || template.m_keepHair;
	}
	
	/// <summary>
	/// Picks the template lookup by slot. It then adds one CBodyPartData for the template, with one
	/// mesh entry for each component whose gender and race are non-specific or equal to this
	/// character's. A missing template adds nothing. A template with no matching component still
	/// adds a part with no meshes.
	/// </summary>
	internal void AddComponent(List<CBodyPartData> theList, int modelID, HW_CHARACTER_SLOT_IDS slotID)
	{
		CModelIDTemplate template = null;
		switch (slotID)
		{
		case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FACE:
			template = m_ModelIDTemplateManager.getFaceTemplate(modelID);
			break;
		case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FACE_ACCESSORY:
			template = m_ModelIDTemplateManager.getFaceAccessoryTemplate(modelID);
			break;
		case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_HAIR:
			template = m_ModelIDTemplateManager.getHairTemplate(modelID);
			break;
		case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_CREATURESKIN:
			template = m_ModelIDTemplateManager.getCreatureSkinTemplate(modelID);
			break;
		default:
			//Typical equipment IDs.
			template = m_ModelIDTemplateManager.getEquipmentTemplate(slotID,modelID);
			break;
		}
		
		if (template == null)
		{
			return;
		}
		
		CBodyPartData bodyPartData = new CBodyPartData(template);
		theList.Add(bodyPartData);
		
		CMeshData meshData = null;
		
		for (int i = 0; i < template.m_components.Count; i++)
		{
			CModelIDComponent component = template.m_components[i];

			// Both the gender filter and the race filter must pass for a component to get a mesh.
			if (component.m_gender == GENDER.GENDER_NOT_SPECIFIC || component.m_gender == m_gender)
			{
			if (component.m_race_id == RACE_TYPE.RACE_TYPE_NOT_SPECIFIC || component.m_race_id == m_race)
			{
					// The material template takes the component colour, the cached skin and hair
					// colours and a skin texture name, which is empty when no skin template was
					// found.
					if (component.m_materialTemplate != null)
					{
						string skinName = m_skinTemplate == null ? string.Empty : m_skinTemplate.getSkinTextureName(component.m_skin_slot_id);
						// We're using material manager.
						meshData = new CMeshData(component.getMeshName(), component.m_materialTemplate, slotID, m_ModelIDTemplateManager.getComponentColour(component.m_tex1Colour),
							m_skinColour, m_hairColour, skinName);
					}
					else
					{
						// Old method of assigning material definitions... In the process of refactoring this away
						MaterialAsset mat = new MaterialAsset();

						// The legacy path builds the material by hand from the shader
						// specification's flags.
						ShaderSpecification shaderSpec = component.m_shaderSpecification;
						mat.shaderSpecification = shaderSpec;
						List<MaterialAsset.Property> properties = new List<MaterialAsset.Property>();

						string textureName = string.Empty;
						string textureDetailName = string.Empty;
						Color temp1Col;
						bool maskExists = true;

						// Picks the tint per slot. Face uses the skin colour, hair and face
						// accessory use the accessory palette, creature skin uses its own palette,
						// and the rest use the component's tex1 colour. Helmets take the hair
						// colour when the component has a skin underlay, and they also mark that
						// no skin mask is used.
						switch (slotID)
						{
						case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FACE:
							temp1Col = m_skinColour;
							break;
						case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FACE_ACCESSORY:
							temp1Col = m_ModelIDTemplateManager.getFaceAccessoryColor(m_faceAccessoryColour);
							break;
						case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_HAIR:
							temp1Col = m_ModelIDTemplateManager.getFaceAccessoryColor(m_hairColourID);
							break;
						case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_CREATURESKIN:
							temp1Col = m_ModelIDTemplateManager.getCreatureSkinColour(m_creatureSkinColour);
							break;
						case HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_HELMET:
							if (component.m_skinUnderlay)
							{
								temp1Col = m_ModelIDTemplateManager.getFaceAccessoryColor(m_hairColourID);
							}
							else
							{
								temp1Col = m_ModelIDTemplateManager.getComponentColour(component.m_tex1Colour);
							}
							maskExists = false;
							break;
						default:
							temp1Col = m_ModelIDTemplateManager.getComponentColour(component.m_tex1Colour);
							break;
						}
						
						// On slots other than the helmet, a skin-underlay component takes the skin
						// texture for this skin, gender and race as its main texture, its own
						// texture as detail and the skin colour as tint. On a helmet, the
						// component's own texture is the main one, the detail name stays empty and
						// the hair colour from above is kept.
						if (component.m_skinUnderlay)
						{
							Dictionary<string, string> skinPatchTextures = new Dictionary<string, string>();
							if (maskExists)
							{
								textureName = m_ModelIDTemplateManager.getSkinTexture(component.m_skin_slot_id, m_skin, m_gender, m_race);
								textureDetailName = component.getTextureName();
								temp1Col = m_skinColour;
							}
							else
							{
								textureName = component.getTextureName();
							}
						}
						else
						{
							textureName = component.getTextureName();
							textureDetailName = component.getTexture2Name();
						}
						
						//Set up the shader properties and send it off to the meshdata.
						if (shaderSpec.m_hasColour == true)
						{
							// Properties are added in the order _Color, _Mask, _MainTex,
							// _DetailMask, _Detail, and each one only when the shader
							// specification asks for it.
							properties.Add(new MaterialAsset.Property("_Color", temp1Col));
						}
						
						if (shaderSpec.m_hasPrimary == true)
						{
							string primaryPath = textureName;
							// With a masked primary, CUtilities splits the path into a mask name
							// and an RGB name, and only those two are assigned.
							if (shaderSpec.m_hasMaskPrimary == true)
							{
								string maskPath = CUtilities.getMaskName(primaryPath);
								primaryPath = CUtilities.getRGBName(primaryPath);
								properties.Add(new MaterialAsset.Property("_Mask", maskPath));
							}

							// An empty primary path is logged but still assigned as _MainTex.
							if (string.IsNullOrEmpty(primaryPath))
							{
								CUtilities.logDebug("Attempting to assign null main texture in material property! " + component.getMeshName() + ", " + template.m_modelIDTemplate_id);
							}
							properties.Add(new MaterialAsset.Property("_MainTex", primaryPath));
						}
						
						if (shaderSpec.m_hasDetail == true)
						{
							//Check for missing detailtexture
							if (textureDetailName != string.Empty)
							{
								// Detail properties are set only when a detail name exists.
								// Otherwise only a log line is written.
								string detailPath = textureDetailName;
								
								if (shaderSpec.m_hasMaskDetail == true)
								{
									string detailMask = CUtilities.getMaskName(detailPath);
									detailPath = CUtilities.getRGBName(detailPath);
									properties.Add(new MaterialAsset.Property("_DetailMask", detailMask));
								}

								properties.Add(new MaterialAsset.Property("_Detail", detailPath));
							}
							else
							{
								CUtilities.logDebug("Missing expected detail texture for mesh " + component.getMeshName());
							}
						}

						mat.properties = properties.ToArray();
						// The component's own alpha cutoff is carried over to the material.
						mat.alphaCutoff = component.m_alphaCutoff;
						meshData = new CMeshData(component.getMeshName(), mat, slotID);
					}
					
					// One of the two branches above has always set meshData by this point.
					bodyPartData.AddMeshData(meshData);
				}
			}
		}
	}
	
	/// <summary>
	/// Resets the three flags, then each checked template can only move them towards hiding:
	/// keep-hair can only become false, and remove-head and remove-beard can only become true. The
	/// helmet counts only when it is shown and its ID is above 0. Face, hair, accessory and
	/// creature skin are not checked.
	/// </summary>
	private void CheckHiddenItems()
	{
		//First check weapons.
		m_currentIDsKeepHair = true;	
		m_currentIDsRemoveHead = false;
		m_currentIDsRemoveBeard = false;
		
		CheckTemplateHidesItems(m_weapon,CInventory.EQUIP_SLOT.SLOT_WEAPON);
		
		if (m_showHelmet && m_helmet > 0)
		{
			CheckTemplateHidesItems(m_helmet,CInventory.EQUIP_SLOT.SLOT_HEAD);
		}
		
		CheckTemplateHidesItems(m_torso,CInventory.EQUIP_SLOT.SLOT_TORSO);
		CheckTemplateHidesItems(m_legs,CInventory.EQUIP_SLOT.SLOT_LEGS);
		CheckTemplateHidesItems(m_feet,CInventory.EQUIP_SLOT.SLOT_FEET);
		CheckTemplateHidesItems(m_offhand,CInventory.EQUIP_SLOT.SLOT_OFFHAND);
		CheckTemplateHidesItems(m_hands,CInventory.EQUIP_SLOT.SLOT_HANDS);

	}
	
	/// <summary>
	/// The EQUIP_SLOT is converted by its integer value to a HW_CHARACTER_SLOT_IDS, so the lookup
	/// relies on both enums numbering these slots alike. A missing template changes no flag.
	/// </summary>
	private void CheckTemplateHidesItems(int itemID, CInventory.EQUIP_SLOT slotID )
	{
		CModelIDTemplate template = null;
		template = m_ModelIDTemplateManager.getEquipmentTemplate((HW_CHARACTER_SLOT_IDS)slotID, itemID);
		
		if (template == null)
		{
			return;
		}
		
		if (template.m_keepHair == false)
		{
			m_currentIDsKeepHair = false;
		}
		
		if (template.m_removeHead)
		{
			m_currentIDsRemoveHead = true;
		}
		
		if (template.m_removeBeard)
		{
			m_currentIDsRemoveBeard = true;
		}
	}
	
	//torso
	//hands
	//legs
	//feet
	//weapon
	//offhand

	//race
	//gender
	//face
	//skin
	//skinColour
	//hair
	//hairColour
	//faceAccessory
	//faceAccessoryColour
	//helmet
	//rigID
	//creatureSkin
	//creatureSkinColour
	
	private int m_torso;
	private int m_hands;
	private int m_legs;
	private int m_feet;
	private int m_helmet;
	private int m_weapon;
	private int m_offhand;
	private int m_rigID;
	private int m_face;
	private int m_skin;
	private int m_skinColourID;
	private int m_hair;
	private int m_hairColourID;
	private int m_faceAccessory;
	private int m_faceAccessoryColour;
	private int m_creatureSkin;
	private int m_misc;
	private int m_creatureSkinColour;
	private RACE_TYPE m_race;
	private GENDER m_gender;
	/// <summary>
	/// m_skinColour, m_hairColour and m_skinTemplate are refreshed by SetUpMeshDataForIDs and read
	/// by AddComponent. A direct AddComponent call therefore uses whatever the last build cached.
	/// </summary>
	private Color m_skinColour;
	private Color m_hairColour;	
	private CSkinTemplate m_skinTemplate;
	/// <summary>
	/// These are scratch flags for one mesh build. CheckHiddenItems writes them and
	/// SetUpMeshDataForIDs reads them.
	/// </summary>
	private bool m_currentIDsKeepHair = true;
	private bool m_currentIDsRemoveHead;
	private bool m_currentIDsRemoveBeard;
	
	/// <summary>
	/// Serves every template, colour, texture and rig lookup, and is set only in the constructors.
	/// </summary>
	private CModelIDTemplateManager m_ModelIDTemplateManager;
	
	
}
