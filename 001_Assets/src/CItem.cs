/*
 * Represents one inventory item instance. A shared CItemTemplate holds the fixed item data, while
 * this object keeps per-instance state: equipped, bagged and bound flags, stack count, charges,
 * server inventory id and draw position. Accessors read through the template and return a fixed
 * fallback (empty name, 0, false, SLOT_WEAPON, -1) when no template is set, so an item built only
 * from an appearance id stays usable. Whenever a non-null template is given, the appearance id is
 * taken from the template's model id.
 */
using UnityEngine;
public class CItem
{
    // Holds overridden information for an item
    // Holds an instance to the actual items to keep memmory alocation down
    // Holds m_number so we do not need to create a cItem for each instance we want to create
    public bool m_equiped;
    public bool m_bagged;
    public bool m_magical;
    public bool m_bound;

    // how many charges this item has remaining
    public int m_remainingCharges;
    /// <summary>
    /// Stack count; every constructor sets it, to 1 unless it is passed in or copied.
    /// </summary>
    public int m_number;
    public CItemTemplate m_itemTemplate;
    
    public int m_appearanceID;
    /// <summary>
    /// -1 means no server inventory entry; the template and appearance constructors start with it.
    /// </summary>
    public int m_ServerInventoryID;
    // The number we are currently displaying in the world.
    // This is useful for procedural shoppes which build these objects in real time
    public int m_drawX, m_drawY;

    public CItem(CItemTemplate itemTemplate)
    {
        m_itemTemplate = itemTemplate;
        m_appearanceID = itemTemplate.GetModelID();
        m_ServerInventoryID = -1;
        m_equiped = false;
        m_bagged = false;
        m_number = 1;
        m_drawX = 0;
        m_drawY = 0;
        m_bound = false;
        m_remainingCharges = 1;
    }

    /// <summary>
    /// Builds a template-less item known only by appearance; m_bound, m_magical, m_remainingCharges
    /// and IsFavourite keep their C# defaults (false, false, 0, false).
    /// </summary>
    public CItem(int appearanceID)
    {
        m_itemTemplate = null;
        m_appearanceID = appearanceID;
        m_ServerInventoryID = -1;
        m_equiped = false;
        m_bagged = false;
        m_number = 1;
        m_drawX = 0;
        m_drawY = 0;
    }

    /// <summary>
    /// Copies every per-item field and shares the same template object, but resets the draw
    /// position to 0,0.
    /// </summary>
    public CItem(CItem item)
    {
        m_bagged = item.m_bagged;
        m_drawX = 0;
        m_drawY = 0;
        m_equiped = item.m_equiped;
        m_appearanceID = item.m_appearanceID;
        m_itemTemplate = item.m_itemTemplate;
        m_magical = item.m_magical;
        m_number = item.m_number;
        m_ServerInventoryID = item.m_ServerInventoryID;
        m_bound = item.m_bound;
        IsFavourite = item.IsFavourite;
        m_remainingCharges = item.m_remainingCharges;
    }

    /// <summary>
    /// When itemTemplate is null, m_appearanceID stays 0, and the charges and bound flag keep their
    /// defaults here too.
    /// </summary>
    public CItem(CItemTemplate itemTemplate, int serverInventoryID, int in_number)
    {
        m_itemTemplate = itemTemplate;
        if (itemTemplate != null)
        {
			m_appearanceID = itemTemplate.GetModelID();
        }
        m_equiped = false;
        m_bagged = false;
        m_ServerInventoryID = serverInventoryID;
        m_number = in_number;
        m_drawX = 0;
        m_drawY = 0;
    }
	
    /// <summary>
    /// Replacing the template also refreshes the appearance id; a null template clears the
    /// reference but leaves the old appearance id in place.
    /// </summary>
    public void SetItemTemplate(CItemTemplate itemTemplate)
	{
		m_itemTemplate = itemTemplate;
		if(itemTemplate != null)
		{
			m_appearanceID = itemTemplate.GetModelID();
		}
	}
  
    public int GetSubtype()
    {
        if (m_itemTemplate != null)
            return m_itemTemplate.m_subtype;
        return 0;
    }

    public bool IsFavourite { get; set; }

    public void setNumber(int number)
    {
        m_number = number;
    }

    public int getNumber()
    {
        return m_number;
    }

    public string getItemName()
    {
        if (m_itemTemplate == null)
            return string.Empty;
        return m_itemTemplate.getName();
    }

    public bool getIsStackable()
    {
        if (m_itemTemplate != null)
            return m_itemTemplate.m_stackable;
        return false;
    }

    public int getArmour()
    {
        if (m_itemTemplate == null)
            return 0;
        else
            return m_itemTemplate.getArmour();
    }

    /// <summary>
    /// With no template, the weapon slot is returned as the fallback.
    /// </summary>
    public CInventory.EQUIP_SLOT getTemplateEquipmentSlot()
    {
        if (m_itemTemplate == null)
            return CInventory.EQUIP_SLOT.SLOT_WEAPON;
        return m_itemTemplate.m_EquipSlot;
    }

	public int GetTemplateID()
	{
		if(m_itemTemplate != null)
		{
			return m_itemTemplate.GetID();
		}
		return -1;
	}
	
	public int GetAppearanceID()
	{
		return m_appearanceID;
	}
}
