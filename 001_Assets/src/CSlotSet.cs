/*
 * Keeps one numbered set of HUD slots plus a changed flag that marks when the set must be sent to
 * the server. Slots are added only through SetCapacity, which grows the list with empty items.
 * SetSlot, CheckSlotsStillValid and ClearSet replace items in place and raise the flag when the
 * content differs, and SetChanged is how the flag is cleared.
 */
using System.Collections.Generic;

public class CSlotSet
{
    private readonly int m_setID;

    // the server needs informing when the slotset has changed.
    private bool m_changed;

    private readonly List<CHudItem> m_slots = new List<CHudItem>();

    public CSlotSet(int setID)
    {
        m_setID = setID;
    }

    internal List<CHudItem> Slots
    {
        get { return m_slots; }
    }

    internal bool GetChanged()
    {
        return m_changed;
    }

    internal void SetChanged(bool newVal)
    {
        m_changed = newVal;
    }

    internal void SetCapacity(int newCapacity)
    {
        // Only grows; a smaller capacity leaves the existing slots alone. For example, with 3
        // slots a capacity of 5 adds empty slots numbered 3 and 4.
        if (m_slots.Count < newCapacity)
        {
            int count = 0;
            while (m_slots.Count < newCapacity && count < 1000)
            {
                var newItem = new CHudItem(ICON_TYPE.NONE, GetNumSlotsInSet(), -1);
                AddSlot(newItem);
            }
        }
    }

    internal int GetNumSlotsInSet()
    {
        return m_slots.Count;
    }

    private void AddSlot(CHudItem newSlot)
    {
        m_slots.Add(newSlot);
        int size = m_slots.Count - 1;
        // The slot number is the item's index in the list at the moment it is added.
        newSlot.m_slotNum = size;
    }

    internal void SetSlot(int slotNum, CHudItem newSlot)
    {
        CHudItem oldSlot = GetSlot(slotNum);
        // An out-of-range slotNum is ignored without error.
        if (oldSlot != null)
        {
            bool changed = false;
            if (newSlot != null)
            {
                // Whether this counts as a change is decided by CHudItem.Equals against the old
                // item.
                changed = !newSlot.Equals(oldSlot);
            }
            else
            {
                // A null item is stored as an empty item and always counts as a change.
                newSlot = new CHudItem(ICON_TYPE.NONE, 0, -1);
                changed = true;
            }

            m_slots[slotNum] = newSlot;
            if (changed)
            {
                m_changed = true;
            }
        }
    }

    internal CHudItem GetSlot(int i)
    {
        if (i >= 0 && i < m_slots.Count)
        {
            return m_slots[i];
        }
        return null;
    }

    internal void CheckSlotsStillValid(CInventory inv, CGame game)
    {
        for (int i = 0; i < m_slots.Count; i++)
        {
            CHudItem item = m_slots[i];
            switch (item.m_itemType)
            {
                case ICON_TYPE.CONSUMABLE:
                case ICON_TYPE.EQUIPMENT:
                    // Consumables and equipment are looked up by server id in the inventory, and
                    // skills in the player's skill list. A missing one is replaced by an empty
                    // item, and other icon types are left as they are.
                    CItem check = inv.getItemFromServerID(item.m_serverID);
                    if (check == null)
                    {
                        CHudItem invalid = new CHudItem(ICON_TYPE.NONE, 0, -1);
                        SetSlot(i, invalid);
                    }
                    break;
                case ICON_TYPE.SKILL:
                    CSkill skill = game.GetPlayer().getSkillForID(item.m_serverID);
                    if (skill == null)
                    {
                        CHudItem invalid = new CHudItem(ICON_TYPE.NONE, 0, -1);
                        SetSlot(i, invalid);
                    }
                    break;
            }
        }
    }

    internal void ClearSet()
    {
        for (int i = 0; i < m_slots.Count; i++)
        {
            // Goes through SetSlot, so the changed flag is raised for any slot that was not
            // already equal to an empty item.
            var newOne = new CHudItem(ICON_TYPE.NONE, 0, -1);
            SetSlot(i, newOne);
        }
    }

    internal int GetSetID()
    {
        return m_setID;
    }
}
