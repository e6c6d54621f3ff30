/*
 * Holds one character's item storage: an ordered bag list, a fixed array of equipment slots
 * indexed by EQUIP_SLOT values, and two coin counters. Lookups usually search the bag list first
 * and then the slots, matching on server inventory ID or template ID and returning the first hit.
 * Items move between the two stores through equipItem and UnequipItem, and ReplaceItem applies
 * server updates to items in place or removes them. A new inventory starts in appearance-only
 * mode, where the create*AppItem methods fill slots for display, and deleteTempEquipmentItems must
 * run once before real equipment is loaded because it empties every slot. The bag can be reordered
 * by name or by a saved list of template IDs.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class CInventory 
{
    /// <summary>
    /// Each value is the index into m_EquipedItems and SLOT_NAMES, so the real slots run from 0 to
    /// 19, and SLOT_UNEQUIPABLE (-1) must never be used as an index.
    /// </summary>
    public enum EQUIP_SLOT
    {
        SLOT_UNEQUIPABLE    = -1,
        SLOT_WEAPON         =   0,
        SLOT_HEAD           =   1,    //EQUIP_HEAD, hat
        SLOT_TORSO          =   2,    //EQUIP_CHEST, chest
        SLOT_LEGS           =   3,
        SLOT_FEET           =   4,
        SLOT_OFFHAND        =   5,
        SLOT_HANDS          =   6,
        SLOT_MISC           =   7,
        //START_JEWEL
        SLOT_RING_R1        =   8,    //SLOT_RINGR1 right ring - first (from top),
        SLOT_RING_R2        =   9,    //SLOT_RINGR2 right ring - second,
        SLOT_RING_L1        =  10,    //SLOT_RINGL1 left ring - first,
        SLOT_RING_L2        =  11,    //SLOT_RINGL2 left ring - second,
        SLOT_BANGLE_R       =  12,
        SLOT_BANGLE_L       =  13,
        SLOT_NECK           =  14,
        //START_FASH
        SLOT_FASH_HEAD      =  15,
        SLOT_FASH_TORSO     =  16,
        SLOT_FASH_LEGS      =  17,
        SLOT_FASH_FEET      =  18,
        SLOT_FASH_HANDS     =  19,

        // Other spellings of the slots above.
        SLOT_INVALID        = SLOT_UNEQUIPABLE,
        SLOT_BASE           = SLOT_WEAPON,
        SLOT_MAINHAND       = SLOT_WEAPON,
        SLOT_MAIN_HAND      = SLOT_WEAPON,
        SLOT_TWO_HANDED     = SLOT_WEAPON,
        SLOT_SHIELD         = SLOT_OFFHAND,
        SLOT_OTHER1Start    = SLOT_MISC,
        SLOT_INSTRUMENTS    = SLOT_MISC,
        SLOT_FASHION_HEADGEAR = SLOT_FASH_HEAD,
        SLOT_FASHION_TOP    = SLOT_FASH_TORSO,
        SLOT_FASHION_LEGS   = SLOT_FASH_LEGS,
        SLOT_FASHION_FEET   = SLOT_FASH_FEET,
        SLOT_FASHION_HANDS  = SLOT_FASH_HANDS,
    }

	/// <summary>
	/// Bag contents in display order. Positions in this list are what equipItem, dropItem and
	/// swapSlots take, and the sort methods replace this list with a new instance.
	/// </summary>
	public List<CItem> m_InventoryItems = new List<CItem>();
	/// <summary>
	/// One entry per equipment slot; null means the slot is empty.
	/// </summary>
	public CItem[] m_EquipedItems = new CItem[NO_EQUIP_SLOTS];
	public int m_coins;
	public int m_platCoins;
    /// <summary>
    /// True from construction until deleteTempEquipmentItems first runs; while it is true the slots
    /// hold display-only items.
    /// </summary>
    public bool m_EquipmentAppearanceOnly;
	/// <summary>
	/// Sent with item swaps; SortCustom treats a value of 2 as a bank.
	/// </summary>
	public char m_inventoryType;

	/// <summary>
	/// Equals SLOT_FASH_HANDS + 1, so it must grow if a slot is added after the fashion range.
	/// </summary>
	public const int NO_EQUIP_SLOTS  = 20;
	public const int INV_EQUIP_START =  0;   //SLOT_WEAPON
	public const int INV_JEWEL_START =  7;
    public const int INV_FASH_START  = 15;   //SLOT_FASH_HEAD
	/// <summary>
	/// Covers slots 0 to 7, weapon through misc.
	/// </summary>
	public const int BASE_EQUIP_SLOTS = 8;   //SLOT_MISC + 1
	
	public CInventory()
	{
		m_inventoryType = '\0';
		m_coins = m_platCoins = 0;
		// The array is already null-filled when it is allocated; this loop only makes the empty
		// start explicit.
		for (int i = 0; i < (int)(NO_EQUIP_SLOTS); ++i)
		{
			m_EquipedItems[i] = null;
		}

        m_EquipmentAppearanceOnly = true;
	}

    /// <summary>
    /// Indexed by EQUIP_SLOT value, so its 20 entries must stay in enum order.
    /// </summary>
    public static string[] SLOT_NAMES = 
    {
        "Main Hand",
        "Head",
        "Chest",
        "Legs",
        "Feet",
        "Offhand",
        "Hands",
        "Misc",
        "Ring",     //Ring_R1
        "Ring_inval",   //R2
        "Ring_inval",   //L1
        "Ring_inval",   //L2
        "Wrist",   // Wrist (R)
        "Wrist_inval", //Wrist (L)
        "Neck",
        "Hat",      //Head Fashion
        "Top",      //Chest Fashion
        "Bottoms",  //Legs Fashion
        "Shoes",    //Feet Fashion
        "Gloves",   //Hands Fashion
    };

    /// <summary>
    /// Empties only the equipment slots and leaves the bag, the coins and m_EquipmentAppearanceOnly
    /// as they are, which makes its effect the same as clearEquipedItems.
    /// </summary>
    public void DeleteAllItems_Unsafe()
    {
        for (int i = 0; i < NO_EQUIP_SLOTS; ++i ) 
        {
            m_EquipedItems[i] = null;
        }
    }

	public CItem getItem(int i)
	{
		// Returns null instead of throwing for any index outside 0 to Count-1.
		if (i < m_InventoryItems.Count && i >= 0)
		{
			return m_InventoryItems[i];
		}
		else
		{
			return null;
		}
	}


    /// <summary>
    /// Searches only the equipment slots, skipping empty ones, and returns the item in the
    /// lowest-numbered slot with the given server inventory ID.
    /// </summary>
    public CItem GetEquippedItemForServerId(int id)
    {
        for (int i = 0; i < NO_EQUIP_SLOTS; ++i)
        {
            if (m_EquipedItems[i] == null)
            {
                continue;
            }

            if (id == m_EquipedItems[i].m_ServerInventoryID)
            {
                return m_EquipedItems[i];
            }
        }

        return null;
    }

    public CItem getItemFromServerID(int in_ID)
	{
		// Bag items are checked before equipped ones, so if both hold the same server ID the bag
		// item is returned.
		for (int i = 0; i < m_InventoryItems.Count; i++)
		{
            if (m_InventoryItems[i] != null && in_ID == m_InventoryItems[i].m_ServerInventoryID)
			{
				return m_InventoryItems[i];
			}
		}
		
		for (int i = 0; i < NO_EQUIP_SLOTS; i++)
		{
            if (m_EquipedItems[i] != null && in_ID == m_EquipedItems[i].m_ServerInventoryID)
			{
				return m_EquipedItems[i];
			}
		}
		
		return null;
	}

    /// <summary>
    /// Matches by template ID rather than server ID. With several items of one template it returns
    /// the first one in the bag, or failing that the one in the lowest-numbered slot.
    /// </summary>
    public CItem GetItemOfInventoryIDType(int in_ID)
	{
        for (int i = 0; i < m_InventoryItems.Count; i++)
		{
            if (m_InventoryItems[i] != null && in_ID == m_InventoryItems[i].GetTemplateID())
			{
				return m_InventoryItems[i];
			}
		}
		
		for (int i = 0; i < NO_EQUIP_SLOTS; i++)
		{
            if (m_EquipedItems[i] != null && in_ID == m_EquipedItems[i].GetTemplateID())
			{
				return m_EquipedItems[i];
			}
		}
		
		return null;
	}
	
	//Equipping item
	//Move item from Satchel to Equip slot
	public bool equipItem(int inventoryPos)
	{
		// Returns false when the position is past the end, when the template's slot is
		// SLOT_UNEQUIPABLE, or when that slot is already occupied; nothing moves in those cases.
		bool success = false;
		if (inventoryPos >= m_InventoryItems.Count)
		{
			success = false;
		}
		else 
		{
			CItem item = m_InventoryItems[inventoryPos];
			
			CItemTemplate itemTemplate = getItemTemplate(item);
			// The template's slot is used directly as the array index, so an item whose template
			// names SLOT_RING_R1 only ever goes to slot 8, even when slot 9 is free.
			// GetFirstFreeSlotForSlotType is the search that looks further.
			CInventory.EQUIP_SLOT slot = itemTemplate.m_EquipSlot;
			if (slot != CInventory.EQUIP_SLOT.SLOT_UNEQUIPABLE)
			{
				if (m_EquipedItems[(int)slot] == null)
				{
					m_EquipedItems[(int)slot] = item;
					// Later bag positions shift down by one after this removal.
					m_InventoryItems.RemoveAt(inventoryPos);
					return true;
				}
				else
				{
					return false;   
				}
			}
		}
		return success;
	}

    /// <summary>
    /// Always returns true; an empty slot simply stays null. The removed item is appended to the
    /// end of the bag, not put back at its old position. ReplaceItem calls this with null for game.
    /// </summary>
    internal bool UnequipItem(CGame game, int slot)
    {
		CItem item = m_EquipedItems[slot];
		m_EquipedItems[slot] = null;
		if (item != null)
		{
			m_InventoryItems.Add(item);
		}
        return true;
    }

	/// <summary>
	/// Always appends and returns true; no duplicate or capacity check is made.
	/// </summary>
	public bool addToInventory(CItem item)
	{
		m_InventoryItems.Add(item);
		
		return true;
	}
	
	public int getInventorySize()
	{
		return m_InventoryItems.Count;
	}

	//Destroy item
	internal bool dropItem(CGame game, int inventoryPos, bool bDelete)
	{
		// Only the upper bound is checked. The item at that position leaves the bag and the items
		// after it shift down by one.
		if (inventoryPos >= m_InventoryItems.Count)
		{
			return false;
		}
		CItem item = (CItem)m_InventoryItems[inventoryPos];
		m_InventoryItems.RemoveAt(inventoryPos);

        if (!bDelete)
        {
        }
		
		return true;
	}
	
	/// <summary>
	/// Removes the first bag item with the server ID, or else clears the first equipment slot
	/// holding it; returns false when neither store has it.
	/// </summary>
	internal bool dropItemWithServerID(CGame game, int serverID, bool bDelete)
	{
		for (int i = 0; i < m_InventoryItems.Count; i++)
		{
			if (m_InventoryItems[i] != null && serverID == m_InventoryItems[i].m_ServerInventoryID)
			{
				CItem item = (CItem)m_InventoryItems[i];
				
				m_InventoryItems.RemoveAt(i);
				if (!bDelete)
				{
				}
				
				return true;
			}
		}
		
		for(int i = 0; i < NO_EQUIP_SLOTS; i++)
		{
            if (m_EquipedItems[i] != null && serverID == m_EquipedItems[i].m_ServerInventoryID)
			{
                CItem item = m_EquipedItems[i];

                if (!bDelete)
                {
                }
                m_EquipedItems[i] = null;
				
				return true; 
			}
		}
		
		return false;
	}

	//Destroy item
	public void removeItem(CItem item)
	{
		// Removes only the first bag entry that compares equal to item with ==. Equipment slots
		// are not searched, and nothing happens when the item is absent.
		for(int i = 0; i < m_InventoryItems.Count; i++)
		{
			if (item == (CItem)m_InventoryItems[i])
			{
				m_InventoryItems.RemoveAt(i);
				break;
			}
		}
	}

	/// <summary>
	/// Returns true only when the slot held an item; that item is discarded, not moved to the bag.
	/// </summary>
	internal bool dropEquipedItem(CGame game, int item_slot)
	{
		if (m_EquipedItems[item_slot] != null)
		{
			m_EquipedItems[item_slot] = null;

			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Swaps by list position, so an index outside the list makes the indexer throw
	/// ArgumentOutOfRangeException. Unlike swapSlotsWithServerIDs, it sends no network message.
	/// </summary>
	internal bool swapSlots(CController controller, int slot1, int slot2)
	{
		//Mixed between server and client IDs.
		CItem tmp = m_InventoryItems[slot1];
		m_InventoryItems[slot1] = m_InventoryItems[slot2];
		m_InventoryItems[slot2] = tmp;

		return true;
	}

	/// <summary>
	/// The whole bag is scanned, so with duplicate IDs the last match is used. If both IDs are
	/// equal the first branch always wins, item2 stays null and the method returns false without
	/// changing anything.
	/// </summary>
	internal bool swapSlotsWithServerIDs(CController controller, int serverID1, int serverID2)
	{
		CUtilities.logDebug("swapping ids " + serverID1 + " with " + serverID2);
		int slot1 = -1;
		int slot2 = -1;
		CItem item1 = null;
		CItem item2 = null;
		for (int i = 0; i < m_InventoryItems.Count; i++)
		{
			CItem item = m_InventoryItems[i] as CItem;
			if (item != null && item.m_ServerInventoryID == serverID1)
			{
				CUtilities.logDebug("found item 1, slot:" + i);
				slot1 = i; item1 = item;
			}
			else if (item != null && item.m_ServerInventoryID == serverID2)
			{
				CUtilities.logDebug("found item 2, slot: " + i);
				slot2 = i; item2 = item; 
			}
		}

		if (item1 == null || item2 == null)
		{
			return false;
		}


		m_InventoryItems[slot1] = item2;
		m_InventoryItems[slot2] = item1;


		// After the swap slot1 holds item2, so the message lists the items in their new positions.
		// Example: A (ID 10) at 0 and B (ID 20) at 3, called with 10 and 20, leaves B at 0 and A
		// at 3, and the message carries 20 and B's template first, then 10 and A's template.
		controller.m_networkManager.sendItemSwap(m_inventoryType, 
		                                         m_InventoryItems[slot1].m_ServerInventoryID,
		                                         m_InventoryItems[slot1].GetTemplateID(),
		                                         m_InventoryItems[slot2].m_ServerInventoryID,
		                                         m_InventoryItems[slot2].GetTemplateID());
		return true;
	}
	
	/// <summary>
	/// Matches on the template's GetID rather than the server ID, and returns the first bag
	/// position or -1. It expects every bag entry and its template to be non-null.
	/// </summary>
	public int GetInventorySlotForItemID(int itemID)
	{
		for(int i = 0; i < m_InventoryItems.Count; i++)
		{
			if (m_InventoryItems[i].m_itemTemplate.GetID() == itemID)
			{
				return i;
			}
		}
		return -1;
	}

    /// <summary>
    /// Returns the index of the first slot holding that server inventory ID, not the item itself,
    /// or -1.
    /// </summary>
    public int GetEquipmentSlotForID(int inventoryID)
    {
        for (int i = 0; i < NO_EQUIP_SLOTS; ++i)
        {
            if (m_EquipedItems[i] != null && m_EquipedItems[i].m_ServerInventoryID == inventoryID)
            {
                return i;
            }
        }
        return -1;
    }

	
	public CItemTemplate getItemTemplate(CItem item)
	{
		if (item != null)
		{
			return item.m_itemTemplate;
		}
		return null;
	}
	
	public int getCoins()
	{
		return m_coins;
	}
	public void setCoins(int coins)
	{
		m_coins = coins;
	}
	/// <summary>
	/// Adds a signed delta, so a negative value spends coins; no bounds are applied.
	/// </summary>
	public void adjustCoins(int coins)
	{
		m_coins += coins;
	}
	
	public int getPlatCoins()
	{
		return m_platCoins;
	}
	public void setPlatCoins(int platCoins)
	{
		m_platCoins = platCoins;
	}
	/// <summary>
	/// Follows the same signed-delta rule as adjustCoins.
	/// </summary>
	public void adjustPlatCoins(int platCoins)
	{
		m_platCoins += platCoins;
	}


    /// <summary>
    /// Clears only once. The first call after construction empties every slot and leaves
    /// appearance-only mode, and later calls do nothing. Call it before loading real equipment,
    /// because a first call made after loading would wipe the loaded items.
    /// </summary>
    public void deleteTempEquipmentItems()
    {
        if (m_EquipmentAppearanceOnly)
        {
            m_EquipmentAppearanceOnly = false;
            for (int i = 0; i < NO_EQUIP_SLOTS; i++)
            {
                m_EquipedItems[i] = null;
            }
        }
    }


    //-- appearance switching
    public int getWeaponTemplateID()
    {
        // Returns the appearance ID, not the template ID. An empty weapon slot gives -1, while the
        // other fixed-slot getters below give 0 for an empty slot.
        if (m_EquipedItems[(int)EQUIP_SLOT.SLOT_WEAPON] != null) 
        {
            return m_EquipedItems[(int)EQUIP_SLOT.SLOT_WEAPON].GetAppearanceID();
        }
        else
        {
            return -1;
        }
    }

    public int getHeadTemplateID()
    {
        if (m_EquipedItems[(int)EQUIP_SLOT.SLOT_HEAD] != null)
        {
            return m_EquipedItems[(int)EQUIP_SLOT.SLOT_HEAD].GetAppearanceID();
        }
        else
        {
            return 0;
        }
    }

    public int getChestTemplateID()
    {
        if (m_EquipedItems[(int)EQUIP_SLOT.SLOT_TORSO] != null)
        {
            return m_EquipedItems[(int)EQUIP_SLOT.SLOT_TORSO].GetAppearanceID();
        }
        else
        {
            return 0;
        }
    }

    public int getLegTemplateID()
    {
        if (m_EquipedItems[(int)EQUIP_SLOT.SLOT_LEGS] != null)
        {
            return m_EquipedItems[(int)EQUIP_SLOT.SLOT_LEGS].GetAppearanceID();
        }
        else
        {
            return 0;
        }
    }

    public int getFeetTemplateID()
    {
        if (m_EquipedItems[(int)EQUIP_SLOT.SLOT_FEET] != null)
        {
            return m_EquipedItems[(int)EQUIP_SLOT.SLOT_FEET].GetAppearanceID();
        }
        else
        {
            return 0;
        }
    }

    public int getOffHandTemplateID()
    {
        if (m_EquipedItems[(int)EQUIP_SLOT.SLOT_OFFHAND] != null)
        {
            return m_EquipedItems[(int)EQUIP_SLOT.SLOT_OFFHAND].GetAppearanceID();
        }
        else
        {
            return 0;
        }
    }

    public int getHandsTemplateID()
    {
        if (m_EquipedItems[(int)EQUIP_SLOT.SLOT_HANDS] != null)
        {
            return m_EquipedItems[(int)EQUIP_SLOT.SLOT_HANDS].GetAppearanceID();
        }
        else
        {
            return 0;
        }
    }
    public int getMiscTemplateID()
    {
        // An empty misc slot gives 0 here, whereas getEquipmentTemplateID(7) gives -1 through
        // GetDefaultAppIDForSlot.
        if (m_EquipedItems[(int)EQUIP_SLOT.SLOT_MISC] != null)
        {
            return m_EquipedItems[(int)EQUIP_SLOT.SLOT_MISC].GetAppearanceID();
        }
        else
        {
            return 0;
        }
    }
    public int getEquipmentTemplateID(int slot)
    {
        // A slot outside 0 to 19 gives -1. An empty slot gives that slot's default: 0 for body and
        // fashion slots, -1 for weapon, offhand, misc and jewelry.
        if (slot < NO_EQUIP_SLOTS && slot >= 0)
        {
            if (m_EquipedItems[(int)slot] != null)
            {
                return m_EquipedItems[(int)slot].GetAppearanceID();
            }
            else
            {
                return GetDefaultAppIDForSlot((EQUIP_SLOT)slot);
            }
        }
        return -1;
    }

    public CItem createAppItem(CItemManager itemManager, int templateID)
    {
        // Builds a display item from the known template when the manager has one, otherwise from
        // the raw template ID alone. The item is not placed in any slot here.
        CItemTemplate itemTemplate = (CItemTemplate)itemManager.GetItemTemplateForID(templateID);
        if (itemTemplate != null)
        {
            return new CItem(itemTemplate);
        }
        else
        {
            return new CItem(templateID);
        }
    }

    public void createWeaponAppItem(CItemManager itemManager, int templateID)
    {
        // -1 means no appearance, so the slot is left as it was rather than cleared; the other
        // fixed-slot creators below follow the same rule.
        if (templateID != -1)
        {
            m_EquipedItems[(int)EQUIP_SLOT.SLOT_WEAPON] = createAppItem(itemManager, templateID);
        }
    }

    public void createHeadAppItem(CItemManager itemManager, int templateID)
    {
        if (templateID != -1)
        {
            m_EquipedItems[(int)EQUIP_SLOT.SLOT_HEAD] = createAppItem(itemManager, templateID);
        }
    }

    public void createChestAppItem(CItemManager itemManager, int templateID)
    {
        if (templateID != -1)
        {
            m_EquipedItems[(int)EQUIP_SLOT.SLOT_TORSO] = createAppItem(itemManager, templateID);
        }
    }

    public void createLegAppItem(CItemManager itemManager, int templateID)
    {
        if (templateID != -1)
        {
            m_EquipedItems[(int)EQUIP_SLOT.SLOT_LEGS] = createAppItem(itemManager, templateID);
        }
    }

    public void createFeetAppItem(CItemManager itemManager, int templateID)
    {
        if (templateID != -1)
        {
            m_EquipedItems[(int)EQUIP_SLOT.SLOT_FEET] = createAppItem(itemManager, templateID);
        }
    }

    public void createOffHandAppItem(CItemManager itemManager, int templateID)
    {
        if (templateID != -1)
        {
            m_EquipedItems[(int)EQUIP_SLOT.SLOT_OFFHAND] = createAppItem(itemManager, templateID);
        }
    }

    public void createHandsAppItem(CItemManager itemManager, int templateID)
    {
        if (templateID != -1)
        {
            m_EquipedItems[(int)EQUIP_SLOT.SLOT_HANDS] = createAppItem(itemManager, templateID);
        }
    }

    public void createMiscAppItem(CItemManager itemManager, int templateID)
    {
        if (templateID != -1)
        {
            m_EquipedItems[(int)EQUIP_SLOT.SLOT_MISC] = createAppItem(itemManager, templateID);
        }
    }

    public CItem CreateEquipmentAppItem(CItemManager itemManager, int templateID, int slot)
    {
        CItem newItem = null;
        // Returns the new item, or null when templateID is -1 or the slot is outside 0 to 19; in
        // that case the slot is unchanged.
        if (templateID != -1 && slot < NO_EQUIP_SLOTS && slot >= 0)
        {
            newItem = createAppItem(itemManager, templateID);

            m_EquipedItems[(int)slot] = newItem;
        }
        return newItem;
    }

    public void setWeaponItem(CItem item)
    {
        // These fixed-slot setters assign directly, and passing null empties the slot.
        m_EquipedItems[(int)EQUIP_SLOT.SLOT_WEAPON] = item;
    }

    public void setHeadItem(CItem item)
    {
        m_EquipedItems[(int)EQUIP_SLOT.SLOT_HEAD] = item;
    }

    public void setChestItem(CItem item)
    {
        m_EquipedItems[(int)EQUIP_SLOT.SLOT_TORSO] = item;
    }

    public void setLegItem(CItem item)
    {
        m_EquipedItems[(int)EQUIP_SLOT.SLOT_LEGS] = item;
    }

    public void setFeetItem(CItem item)
    {
        m_EquipedItems[(int)EQUIP_SLOT.SLOT_FEET] = item;
    }

    public void setOffHandItem(CItem item)
    {
        m_EquipedItems[(int)EQUIP_SLOT.SLOT_OFFHAND] = item;
    }

    public void setHandsItem(CItem item)
    {
        m_EquipedItems[(int)EQUIP_SLOT.SLOT_HANDS] = item;
    }

    public void setMiscItem(CItem item)
    {
        m_EquipedItems[(int)EQUIP_SLOT.SLOT_MISC] = item;
    }

    public void setEquipmentItem(CItem item, int slot)
    {
        // A slot outside 0 to 19 is ignored without any signal.
        if (slot < NO_EQUIP_SLOTS && slot >= 0)
        {
            m_EquipedItems[(int)slot] = item;
        }

    }


    public void createWeaponItem(CItemManager itemManager, int inventoryID, int templateID, int quantityID)
    {
        // Creates a real item carrying a server inventory ID and a quantity, overwriting whatever
        // the slot held. The result of the template lookup is passed to the item unchecked.
        m_EquipedItems[(int)EQUIP_SLOT.SLOT_WEAPON] = new CItem(itemManager.GetItemTemplateForID(templateID), inventoryID, quantityID);
    }

    public void createHeadItem(CItemManager itemManager, int inventoryID, int templateID, int quantityID)
    {
        m_EquipedItems[(int)EQUIP_SLOT.SLOT_HEAD] = new CItem(itemManager.GetItemTemplateForID(templateID), inventoryID, quantityID);
    }

    public void createChestItem(CItemManager itemManager, int inventoryID, int templateID, int quantityID)
    {
        m_EquipedItems[(int)EQUIP_SLOT.SLOT_TORSO] = new CItem(itemManager.GetItemTemplateForID(templateID), inventoryID, quantityID);
    }

    public void createLegItem(CItemManager itemManager, int inventoryID, int templateID, int quantityID)
    {
        m_EquipedItems[(int)EQUIP_SLOT.SLOT_LEGS] = new CItem(itemManager.GetItemTemplateForID(templateID), inventoryID, quantityID);
    }

    public void createFeetItem(CItemManager itemManager, int inventoryID, int templateID, int quantityID)
    {
        m_EquipedItems[(int)EQUIP_SLOT.SLOT_FEET] = new CItem(itemManager.GetItemTemplateForID(templateID), inventoryID, quantityID);
    }

    public void createOffHandItem(CItemManager itemManager, int inventoryID, int templateID, int quantityID)
    {
        m_EquipedItems[(int)EQUIP_SLOT.SLOT_OFFHAND] = new CItem(itemManager.GetItemTemplateForID(templateID), inventoryID, quantityID);
    }

    public void createHandsItem(CItemManager itemManager, int inventoryID, int templateID, int quantityID)
    {
        m_EquipedItems[(int)EQUIP_SLOT.SLOT_HANDS] = new CItem(itemManager.GetItemTemplateForID(templateID), inventoryID, quantityID);
    }

    public void createMiscItem(CItemManager itemManager, int inventoryID, int templateID, int quantityID)
    {
        m_EquipedItems[(int)EQUIP_SLOT.SLOT_MISC] = new CItem(itemManager.GetItemTemplateForID(templateID), inventoryID, quantityID);
    }

    public void CreateEquipmentItem(CItemManager itemManager, int inventoryID, int templateID, int quantityID, int slot)
    {
        // Works like the fixed-slot creators but for any slot from 0 to 19; other values are
        // ignored.
        if (slot < NO_EQUIP_SLOTS && slot >= 0)
        {
            m_EquipedItems[(int)slot] = new CItem(itemManager.GetItemTemplateForID(templateID), inventoryID, quantityID);
        }
    }

    public bool ReplaceItem(CItemManager itemManager, int oldInventoryID, int newInventoryID, int newTemplateID, int newQuantity, bool bound, int numCharges)
    {
        // Applies a server change to the item with oldInventoryID. Equipment slots are checked
        // before the bag, and the method stops at the first match. A non-negative newInventoryID
        // updates the item in place, and a negative one removes it. Returns true only when an item
        // was removed from a visible equipment slot.
        bool bRequiresNewHealthBar = false;
        for (int i = 0; i < NO_EQUIP_SLOTS; ++i)
        {

            if (m_EquipedItems[i] != null && m_EquipedItems[i].m_ServerInventoryID == oldInventoryID)
            {
                CItem item1 = m_EquipedItems[i];
                if (newInventoryID >= 0)
                {
                    item1.m_ServerInventoryID = newInventoryID;
                    item1.m_itemTemplate = itemManager.GetItemTemplateForID(newTemplateID);
                    item1.setNumber(newQuantity);
                    item1.m_bound = bound;
                    item1.m_remainingCharges = numCharges;
                }
                else
                {
                    // ok, so we have a sucessful drag-drop into s1/p2's inventory (don't forget fashion items take up an equip slot, that's correct behaviour!).
                    UnequipItem(null, i);
                    // UnequipItem appended the item to the bag and this call takes it back out, so
                    // the item leaves the inventory entirely.
                    removeItem(item1);

                    int weapon_start_slot = (int)CInventory.EQUIP_SLOT.SLOT_WEAPON;
                    int misc_slot = (int)CInventory.EQUIP_SLOT.SLOT_MISC;
                    int fash_head_slot = (int)CInventory.EQUIP_SLOT.SLOT_FASH_HEAD;
                    int last_fash_slot = ((int)CInventory.EQUIP_SLOT.SLOT_FASH_HANDS) + 1;

                    // Slots 0 to 6 (weapon to hands) and 15 to 19 (fashion) set the flag; misc (7)
                    // and the jewelry slots (8 to 14) do not. Example: i = 16 gives true, i = 7
                    // gives false.
                    if ((i >= weapon_start_slot && i < misc_slot) ||
                        (i >= fash_head_slot && i < last_fash_slot))
                    {
                        bRequiresNewHealthBar = true;
                    }
                }
                return bRequiresNewHealthBar;
            }

        }

        for (int i = 0; i < m_InventoryItems.Count; i++)
        {

            if (m_InventoryItems[i] != null && m_InventoryItems[i].m_ServerInventoryID == oldInventoryID)
            {
                if (newInventoryID >= 0)
                {
                    // Bag items get only the new ID, template and quantity; bound and charges are
                    // updated only for equipped items.
                    m_InventoryItems[i].m_ServerInventoryID = newInventoryID;
                    m_InventoryItems[i].m_itemTemplate = itemManager.GetItemTemplateForID(newTemplateID);
                    m_InventoryItems[i].setNumber(newQuantity);
                }
                else
                {
                    //burned
                    CItem item = m_InventoryItems[i];
                    removeItem(m_InventoryItems[i]);
                }
                // Bag matches always return false, because the flag is only set on the equipment
                // path.
                return bRequiresNewHealthBar;
            }
        }
        return bRequiresNewHealthBar;
    }
    
    public void clearInventoryItems()
    {
        m_InventoryItems.Clear();
    }

    public void clearEquipedItems()
    {
        for (int i = 0; i < NO_EQUIP_SLOTS; ++i)
        {
            m_EquipedItems[i] = null;
        }
    }

    public void writeDistinctTemplateList(Lidgren.Network.NetOutgoingMessage outbuffer)
    {
        // get count of different items as output
        List<int> itemList = new List<int>();
        // Writes the number of distinct template IDs in the bag, then each ID in order of first
        // appearance, as Lidgren variable-length ints. Example: templates 5, 3, 5 write 2, 5, 3.
        // Equipped items are not included, and every bag entry must be non-null.
        for (int i = 0; i < m_InventoryItems.Count; ++i)
        {
            int tempid = m_InventoryItems[i].GetTemplateID();
            bool badd = true;
            for(int j = 0; j < itemList.Count; ++j)
            {
                if (itemList[j] == tempid)
                {
                    badd = false;
                    break;
                }
            }
            if (badd)
            {
                itemList.Add(tempid);
            }
        }
        outbuffer.WriteVariableInt32(itemList.Count);
        for (int i = 0; i < itemList.Count; i++)
        {
            outbuffer.WriteVariableInt32(itemList[i]);
        }
    }

    public int getInventoryCount(int itemTemplate)
    {
        // Sums getNumber over every equipped and bag item of that template, so stacks count by
        // quantity, not by entry; the result is 0 when there are none.
        int typeQuantity = 0;

        for (int i = 0; i < NO_EQUIP_SLOTS; ++i)
        {
            if (m_EquipedItems[i] != null && m_EquipedItems[i].GetTemplateID() == itemTemplate)
            {
                typeQuantity += m_EquipedItems[i].getNumber();
            }
        }

        for (int i = 0; i < m_InventoryItems.Count; ++i)
        {
            if (m_InventoryItems[i] != null && m_InventoryItems[i].GetTemplateID() == itemTemplate)
            {
                typeQuantity += m_InventoryItems[i].getNumber();
            }
        }

        return typeQuantity;
    }


    // returns the itemtemplateid for a given slot (eg EQUIP_SLOT.SLOT_HEAD)
    public int getEquipmentSlotTemplateID(EQUIP_SLOT slot)
    {
        // Gives the template ID, not the appearance ID, and 0 for an empty slot. The slot must be
        // 0 to 19, since SLOT_UNEQUIPABLE makes the array index throw.
        if (m_EquipedItems[(int)slot] == null)
        {
            return 0;
        }
        return m_EquipedItems[(int)slot].GetTemplateID();
    }

    public int GetFirstFreeSlotForSlotType(CInventory.EQUIP_SLOT slotType)
    {
        // Starts at slotType's own index and walks upward while CanBeEquippedInSlot accepts each
        // slot, returning the first empty one. The walk stops at the first slot that rejects the
        // type, or at 20. Example: if slot 8 is occupied and slot 9 accepts the type and is empty,
        // asking for SLOT_RING_R1 returns 9. Returns -1 for negative types or when no accepted
        // slot is free.
        int output = -1; //Initialize as invalid


        if ((int)slotType < 0)
        {
            return output;
        }

        bool bCanEquip = true;

        for (int slot = (int)slotType; slot < NO_EQUIP_SLOTS && bCanEquip && output < 0; slot++)
        {
            bCanEquip = CItemTemplate.CanBeEquippedInSlot((CInventory.EQUIP_SLOT)slot, slotType);
            if (bCanEquip)
            {
                if (m_EquipedItems[slot] == null)     //Empty
                {
                    output = slot;
                }
            }
        }

        return output;
    }

    public static int GetDefaultAppIDForSlot(EQUIP_SLOT slot)
    {
        // Gives 0 for the body armour and fashion slots and -1 for everything else, including
        // weapon, offhand, misc, jewelry and invalid values; getEquipmentTemplateID uses this for
        // empty slots.
        switch (slot)
        {
            case EQUIP_SLOT.SLOT_HEAD:
            case EQUIP_SLOT.SLOT_TORSO:
            case EQUIP_SLOT.SLOT_LEGS:
            case EQUIP_SLOT.SLOT_FEET:
            case EQUIP_SLOT.SLOT_HANDS:
            case EQUIP_SLOT.SLOT_FASH_HEAD:
            case EQUIP_SLOT.SLOT_FASH_TORSO:
            case EQUIP_SLOT.SLOT_FASH_LEGS:
            case EQUIP_SLOT.SLOT_FASH_FEET:
            case EQUIP_SLOT.SLOT_FASH_HANDS:
            {
                return 0;
            }
            default:
            {
                return -1;
            }
        }
    }

    //-- Differing sorting functions 
    public void SortNameAscending()
    {
        // OrderBy is stable, so items with equal names keep their previous relative order. A new
        // list is assigned, so code holding the old m_InventoryItems reference keeps the unsorted
        // list.
        IOrderedEnumerable<CItem> orderedItems = m_InventoryItems.OrderBy(s => s.getItemName());
        m_InventoryItems = orderedItems.ToList();
    }
    public void SortNameDescending()
    {
        IOrderedEnumerable<CItem> orderedItems = m_InventoryItems.OrderByDescending(s => s.getItemName());
        m_InventoryItems = orderedItems.ToList();
    }
    public void SortCustom()
    {
        // Reorders the bag by a saved comma-separated list of template IDs from the controller
        // settings. Items of the first listed ID come first in their old order, then those of the
        // next ID, and items whose templates are not listed follow in their old order. The object
        // named ControllerObject must exist; if it has no CController, or the saved list is empty,
        // the bag is left unchanged.
        CInventory newInv = new CInventory();

        CController controller = GameObject.Find("ControllerObject").GetComponent<CController>();
        if (controller != null)
        {
            string prefs;

            //-- If the inventory being sorted is a bank
            if (m_inventoryType == 2)
            {
                // The type char is compared with the code value 2, not the digit '2', to choose
                // the bank order.
                prefs = controller.GetSettings().GetSortedBankIDList();
            }
            else
            {
                prefs = controller.GetSettings().GetSortedInventoryIDList();
            }

            //-- If prefs are stored move things as per those prefs
            if (!string.IsNullOrEmpty(prefs))
            {
                
                string[] saveData = prefs.Split(',');
                List<int> sortedIDs = new List<int>();

                for (int i = 0; i < saveData.Length; i++)
                {
                    // Each entry must be an integer; int.Parse throws on anything else, before any
                    // item has moved.
                    sortedIDs.Add(int.Parse(saveData[i]));
                }

                //-- add things to the new inventory as per those prefs
                for (int i = 0; i < sortedIDs.Count; i++)
                {
                    for (int j = 0; j < m_InventoryItems.Count; j++)
                    {
                        if (m_InventoryItems[j].GetTemplateID() == sortedIDs[i])
                        {
                            newInv.addToInventory(m_InventoryItems[j]);
                            m_InventoryItems.RemoveAt(j);
                            // Stepping j back after RemoveAt re-checks the element that slid into
                            // position j, so consecutive matches are not skipped. Example: two
                            // items of template 5 at j = 0 and 1 both move.
                            j--;
                        }
                    }

                }

                //-- add unsorted items at the end
                for (int itemCount = 0; itemCount < m_InventoryItems.Count; itemCount++)
                {
                    // Items still in this list were not moved by the loop above, so this appends
                    // the leftovers in their original order.
                    if (!newInv.m_InventoryItems.Contains(m_InventoryItems[itemCount]))
                    {
                        newInv.addToInventory(m_InventoryItems[itemCount]);
                    }
                    
                }

                //-- set the new list
                m_InventoryItems.Clear();
                // Clear runs on the old list before the reassignment, so the old list object ends
                // up empty and this inventory takes over newInv's list.
                m_InventoryItems = newInv.m_InventoryItems;
            }
        }
    }

    //-- All entry points
    public void SortInventory(int methodToFollow)
    {
        // 0 sorts by the saved template order, 1 by name ascending and 2 by name descending; other
        // values leave the bag unchanged.
        if (methodToFollow == 0)
        {
            SortCustom();
        }
        else if (methodToFollow == 1)
        {
            SortNameAscending();
        }
        else if (methodToFollow == 2)
        {
            SortNameDescending();
        }
    }
}
