/*
 * Describes one item type: its equip slot, stats, icons, prices, skill links and bonus lists. The
 * internal constructor builds it from one '|'-separated record of at least 41 fields. It looks up
 * icons through the item manager and the 3DS config by ID in the controller's list, and parses
 * ';'-separated lists of '^'-joined type and amount pairs. Name and description are not in the
 * record: getName and getDescription load them on first use from the text database through
 * setTextData. The lookup helpers return the first matching bonus or 0, and CanBeEquippedInSlot
 * maps the item's slot onto the slots it fits.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class CItemTemplate
{
	private int m_templateID;
	private int m_modelID;
	private string m_name;
 
	private string m_description;
	public CInventory.EQUIP_SLOT m_EquipSlot;
    public bool m_stackable;
    public bool bUsable;
    public int m_armour;
    public int m_speed;
    public int m_weight;
    public float m_range;
    public string m_mesh;
	public CIconTemplate m_icon;
	public CIconTemplate m_femaleicon;
    public List<CDamageType> m_damageTypes = new List<CDamageType>();
    public List<CBonusType> m_bonusTypes = new List<CBonusType>();
	public List<CRequirementType> m_requirementTypes = new List<CRequirementType>();
    public List<int> m_classTypes = new List<int>();
	public int m_currentShopBuyPrice;
	public int m_currentShopSellPrice;
	public int m_subtype;
	public bool m_noTrade;
	public bool m_importantItem;
	public int m_missileID;
	public Color m_baseColour;
	public int m_skillLinkID;
	public int m_skillLinkLevel;
	public double m_missile_speed=0;
	public List<int> m_blockedSlots = new List<int>();
	public int m_procSkillID;
	public int m_procSkillLevel;
	public float m_procSkillChance;
	public int m_equipSkillID;
	public int m_equipSkillLevel;
	public List<CPrimaryStatBonusType> m_primaryStatBonuses = new List<CPrimaryStatBonusType>();
	public List<CAbilityBonusType> m_abilityBonuses = new List<CAbilityBonusType>();
	public List<CAbilityBonusType> m_avoidanceBonuses = new List<CAbilityBonusType>();
	public List<CSkillBonusType> m_skillBonuses = new List<CSkillBonusType>();
	public int m_unique_id;
	public bool m_bindOnEquip;
	public int m_maxCharges;
	public bool m_destroyOnNoCharges;
	public C3DSConfigs m_3dsConfig;
	
	private readonly CItemManager itemManager;
	
	/// <summary>
	/// Builds an empty template for callers that fill it through the setters; both shop prices
	/// start at 1 and the template ID at 0.
	/// </summary>
	public CItemTemplate()
    {
		m_armour = 0;
		m_speed = 0;
		m_weight =0;
		m_name = null;
		m_mesh = null;
		m_icon = null;
		m_description = null;
		m_femaleicon = null;
		m_currentShopBuyPrice = 1;
		m_currentShopSellPrice = 1;
		m_subtype = 0;
		m_stackable = false;
		m_modelID = 0;
		m_noTrade = false;
		m_importantItem = false;
		m_3dsConfig = null;
		m_range = 0;	
		bUsable = false;
		m_skillLinkLevel = 0;
		m_procSkillID = 0;
		m_procSkillLevel = 0;
		m_procSkillChance = 0;
		m_equipSkillID = 0;
		m_equipSkillLevel = 0;
		m_unique_id = 0;
		m_bindOnEquip = false;
		m_maxCharges = 0;
		m_destroyOnNoCharges = false;
    }

    /// <summary>
    /// A record with fewer than 41 fields, or any numeric field that fails to parse, throws out of
    /// the constructor. For example, a record starting "12|1|0|3|" gives ID 12, stackable, armour 0
    /// and slot 3.
    /// </summary>
    internal CItemTemplate(CItemManager itemManager, CController controller, string templateLine)
    {
		this.itemManager = itemManager;
        String[] args = templateLine.Split('|');
		m_templateID = int.Parse(args[0]);
		
		m_name = null;
		m_description = null;
		m_mesh = null;
		// A flag is true only for the exact text "1"; "0", "true" and an empty field all give
		// false.
		m_stackable = (args[1]=="1")?true:false;
		m_armour = int.Parse(args[2]);
		m_EquipSlot = (CInventory.EQUIP_SLOT)(int.Parse(args[3]));
		m_weight = int.Parse(args[4]);
		m_speed = int.Parse(args[5]);
		m_subtype = int.Parse(args[6]);
		m_modelID = int.Parse(args[7]);				
		m_icon = itemManager.getIconTemplate(int.Parse( args[8]) );
		m_femaleicon = itemManager.getIconTemplate(int.Parse( args[9]) );
		m_noTrade = (args[10]=="1")?true:false;	
		int configID = int.Parse(args[11]);				
		m_3dsConfig = null;
		
		// Takes the first config whose ID matches; with no match m_3dsConfig stays null.
		for (int i =0;i<controller.m_3DSConfigs.Count;i++)
		{
			if (controller.m_3DSConfigs[i].m_configID == configID)
			{
				m_3dsConfig = controller.m_3DSConfigs[i];
				break;
			}
		}
				
		// Splitting an empty field yields one empty string, so checking the first entry's length
		// skips empty lists. For example, "1^10;3^5" gives damage type 1 with amount 10 and type 3
		// with amount 5. Every pair needs both parts, or dmg[1] is out of range.
		String[] damageTypes = args[12].Split(';');		
		if (damageTypes[0].Length > 0){
			for (int i=0;i<damageTypes.Length;i++){
				String[] dmg = damageTypes[i].Split('^');
				DAMAGE_TYPE type = (DAMAGE_TYPE)(int.Parse(dmg[0]));
				int amount = int.Parse(dmg[1]);
				m_damageTypes.Add(new CDamageType(type,amount));
			}
		}
		
		String[] bonusTypes = args[13].Split(';');		
		if (bonusTypes[0].Length > 0){
			for (int i=0;i<bonusTypes.Length;i++){
				String[] bonus = bonusTypes[i].Split('^');
				BONUS_TYPE type = (BONUS_TYPE)(int.Parse(bonus[0]));
				int amount = int.Parse(bonus[1]);
				m_bonusTypes.Add(new CBonusType(type,amount));
			}
		}
		
		String[] requirementTypes = args[14].Split(';');				
		if (requirementTypes[0].Length > 0){
			for (int i=0;i<requirementTypes.Length;i++){
				String[] req = requirementTypes[i].Split('^');	
				REQUIREMENT_TYPE type = (REQUIREMENT_TYPE)(int.Parse(req[0]));
				int amount = int.Parse(req[1]);
				m_requirementTypes.Add(new CRequirementType(type,amount));
			}
		}
		
		// Class IDs are bare integers separated by ';'; an empty list lets every class use the
		// item, as isClassCompatible shows.
		if (args[15].Length > 0)
		{
			String[] properties = args[15].Split(';');				
			if (properties[0].Length > 0){
				for (int i=0;i<properties.Length;i++){
					m_classTypes.Add(int.Parse(properties[i]));				
				}
			}
		}
		
		bUsable = (args[16]=="1")?true:false;
		// The range field must be a whole number even though it is stored as a float.
		m_range = int.Parse(args[17]);
		m_skillLinkID = int.Parse(args[18]);
		m_missileID = int.Parse(args[19]);
		// double.Parse and float.Parse use the invariant culture, so the decimal separator is a
		// point whatever the device culture.
		m_missile_speed = double.Parse(args[20], System.Globalization.CultureInfo.InvariantCulture);
		m_procSkillID = int.Parse(args[21]);
		m_procSkillLevel = int.Parse(args[22]);
		m_procSkillChance = float.Parse(args[23], System.Globalization.CultureInfo.InvariantCulture);
		m_equipSkillID = int.Parse(args[24]);
		m_equipSkillLevel = int.Parse(args[25]);
		m_unique_id = int.Parse(args[26]);
		m_bindOnEquip = (args[27]=="1")?true:false;
		m_maxCharges = int.Parse(args[28]);
		m_destroyOnNoCharges = (args[29]=="1")?true:false;
		// Blocked slots are separated by ',', unlike the ';' lists around them.
		String slots = args[30];
		
		if (slots.Length > 0)
		{
			String[] properties = slots.Split(',');				
			if (properties[0].Length > 0){
				for (int i=0;i<properties.Length;i++){
					m_blockedSlots.Add(int.Parse(properties[i]));				
				}
			}
		}
		
		String[] primaryStatBonuses = args[31].Split(';');				
		if (primaryStatBonuses[0].Length > 0){
			for (int i=0;i<primaryStatBonuses.Length;i++){
				String[] bonus = primaryStatBonuses[i].Split('^');				
				PRIMARY_STAT_TYPE type = (PRIMARY_STAT_TYPE)(int.Parse(bonus[0]));
				int amount = int.Parse(bonus[1]);
				m_primaryStatBonuses.Add(new CPrimaryStatBonusType(type,amount));
			}
		}
		
		String[] abilityBonuses = args[32].Split(';');				
		if (abilityBonuses[0].Length > 0){
			for (int i=0;i<abilityBonuses.Length;i++){
				String[] bonus = abilityBonuses[i].Split('^');				
				int type = int.Parse(bonus[0]);
				int amount = int.Parse(bonus[1]);
				m_abilityBonuses.Add(new CAbilityBonusType(type,amount));
			}
		}
		
		String[] skillBonuses = args[33].Split(';');				
		if (skillBonuses[0].Length > 0){
			for (int i=0;i<skillBonuses.Length;i++){
				String[] bonus = skillBonuses[i].Split('^');				
				int type = int.Parse(bonus[0]);
				int amount = int.Parse(bonus[1]);
				m_skillBonuses.Add(new CSkillBonusType(type,amount));
			}
		}
		
		// The four 0–255 channel fields become 0–1 floats, so 255, 128, 0, 255 give about (1,
		// 0.502, 0, 1).
		m_baseColour = new Color((int.Parse(args[34])/255.0f),(int.Parse(args[35])/255.0f),(int.Parse(args[36])/255.0f), (int.Parse(args[37])/255.0f));
		m_skillLinkLevel = int.Parse(args[38]);
		m_importantItem = (args[39]=="1")?true:false;
		
		// Avoidance bonuses reuse CAbilityBonusType and are read back by GetAvoidanceModOfType.
		String[] avoidBonuses = args[40].Split(';');				
		if (avoidBonuses[0].Length > 0){
			for (int i=0;i<avoidBonuses.Length;i++){
				String[] bonus = avoidBonuses[i].Split('^');				
				int type = int.Parse(bonus[0]);
				int amount = int.Parse(bonus[1]);
				m_avoidanceBonuses.Add(new CAbilityBonusType(type,amount));
			}
		}
    }

    public void setFemaleIcon(CIconTemplate icon)
    {
        m_femaleicon = icon;
    }

    public CIconTemplate GetFemaleIcon()
    {
        return m_femaleicon;
    }
    
    public void setIcon(CIconTemplate icon)
    {
        m_icon = icon;
    }

    public CIconTemplate getIcon()
    {
        return m_icon;
    }

	/// <summary>
	/// The female icon is used only for a female character and only when it is set; otherwise the
	/// default icon is used. The last four characters of the template name are cut off, so
	/// "sword.png" gives "sword", and a name shorter than four characters throws. With neither
	/// icon, a blank button image name is returned.
	/// </summary>
	public String getIconImage(GENDER gender)
	{	
		if (m_femaleicon != null && gender == GENDER.GENDER_FEMALE)
			return m_femaleicon.m_icon_template_name.Substring(0,m_femaleicon.m_icon_template_name.Length-4);			
		
		if (m_icon != null)
			return m_icon.m_icon_template_name.Substring(0,m_icon.m_icon_template_name.Length-4);
		
		return "skillpage_skillbutton_blank";
	}
	
    public void setMesh(string mesh)
    {
        m_mesh = mesh;
    }

    public string getMesh()
    {
       return m_mesh;
    }

    public void setName(string name)
    {
        m_name = name;
    }


    public bool isNameNull()
    {
        if (m_name == null)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Loads the name from the text database on first call; if no row matches, the name stays null
    /// and each later call queries again.
    /// </summary>
    public string getName()
    {
        if (m_name == null)
        {
            setTextData();
        }
        return m_name;
    }

    public void setDescription(string description)
    {
        m_description = description;
    }

    /// <summary>
    /// Uses the same setTextData as getName, so either call fills both the name and the
    /// description.
    /// </summary>
    public string getDescription()
    {
        if (m_description == null)
        {
            setTextData();
        }
        return m_description;
    }

    public void setUsable(bool newVal)
    {
        bUsable = newVal;
    }

    public bool isUsable()
    {
        return bUsable;
    }

    public void setAttackSpeed(int speed)
    {
        m_speed = speed;
        
    }

    public int getAttackSpeed()
    {
        return m_speed;
    }


	public void setWeight(int weight)
	{
		m_weight = weight;
		
	}
	 
	public int getWeight()
    {
        return m_weight;
    }

	
    public int getDamage()
    {
        return 0;
    }

    public int getDamageType()
    {   
        return 0;
    }
	
	public float getRange()
	{
		return m_range;
	}
	
	
	public int getSecondaryDamage()
    {
        return 0;
    }
	
	/// <summary>
	/// Returns the amount of the first entry with that damage type, or 0 when there is none; later
	/// entries of the same type are ignored.
	/// </summary>
	public int getDamageOfType(int type)
	{
		for (int i=0;i<m_damageTypes.Count;i++)
		{
			if ((int)m_damageTypes[i].m_damageType == type)
				return m_damageTypes[i].m_amount;			
		}
		return 0;
	}
	
	
	/// <summary>
	/// Uses the same first-match-or-0 search, here over skill bonuses keyed by skill template ID.
	/// </summary>
	public int GetSkillModOfType(int skillType)
	{
		int ret = 0;
		
		for (int i=0;i<m_skillBonuses.Count;i++)
		{
			if (m_skillBonuses[i].m_skill_template_id == skillType)
				return m_skillBonuses[i].m_amount;
		}
		
		return ret;
	}
	 
	
	public int GetAbilityModOfType(int abilityType)
	{
		int ret = 0;
		
		for (int i=0;i<m_abilityBonuses.Count;i++)
		{
			if (m_abilityBonuses[i].m_ability_id == abilityType)
				return m_abilityBonuses[i].m_amount;
		}
		
		return ret;
	}
	
	
	public int GetAvoidanceModOfType(int avoidanceType)
	{
		int ret = 0;
		
		for (int i=0;i<m_avoidanceBonuses.Count;i++)
		{
			if (m_avoidanceBonuses[i].m_ability_id == avoidanceType)
				return m_avoidanceBonuses[i].m_amount;
		}
		
		return ret;
	}
	
	/// <summary>
	/// Compares by casting the stat enum to int, so attType must be the numeric PRIMARY_STAT_TYPE
	/// value.
	/// </summary>
	public int GetBaseAttributeModOfType(int attType)
	{
		int ret = 0;
		
		for (int i=0;i<m_primaryStatBonuses.Count;i++)
		{
			if ((int)m_primaryStatBonuses[i].m_statBonus == attType)
				return m_primaryStatBonuses[i].m_amount;
		}
		
		return ret;
	}
	
	/// <summary>
	/// An empty class list allows every class; otherwise classType must appear in the list.
	/// </summary>
	public bool isClassCompatible(int classType)
	{
		if (m_classTypes.Count == 0)
			return true;
		
		for (int i =0;i<m_classTypes.Count;i++)
		{
			if (m_classTypes[i] == classType)
				return true;
		}

		return false;
	}	
   
	
    public void setArmour(int armour)
    {
        m_armour = armour;
    }

    public int getArmour()
    {
        return m_armour;
    }
	
	public int GetModelID()
	{
		return m_modelID;
	}
	
	public void SetModelID(int newVal)
	{
		m_modelID = newVal;
	}
	
	public int GetID()
	{
		return m_templateID;
	}
	
	public void SetID(int newVal)
	{
		m_templateID = newVal;
	}
	
	public void setShopPrices(int shopBuyPrice, int shopSellPrice)
	{
		m_currentShopBuyPrice = shopBuyPrice;
		m_currentShopSellPrice = shopSellPrice;
	}
	
	public bool CanBeEquippedInSlot(CInventory.EQUIP_SLOT slot)
	{
		return CanBeEquippedInSlot(slot,m_EquipSlot);
	}
	
	/// <summary>
	/// Negative slots never match. Besides an exact match, an item made for SLOT_RING_R1 also fits
	/// R2, L1 and L2, and one made for SLOT_BANGLE_R also fits SLOT_BANGLE_L. An item made for
	/// SLOT_RING_L1 fits only SLOT_RING_L1.
	/// </summary>
	public static bool CanBeEquippedInSlot(CInventory.EQUIP_SLOT desiredSlot,CInventory.EQUIP_SLOT equipSlot)
	{
		bool ret = false;
				
		if (desiredSlot < 0 || equipSlot < 0) {
			return false;
		}
				
		if (equipSlot == desiredSlot)
			ret = true;
		
		if (equipSlot == CInventory.EQUIP_SLOT.SLOT_RING_R1)
		{
			if (desiredSlot == CInventory.EQUIP_SLOT.SLOT_RING_R2
			    || desiredSlot == CInventory.EQUIP_SLOT.SLOT_RING_L1
			    || desiredSlot == CInventory.EQUIP_SLOT.SLOT_RING_L2)
				ret = true;
			
		}
		
		if (equipSlot == CInventory.EQUIP_SLOT.SLOT_BANGLE_R)
		{
			if (desiredSlot == CInventory.EQUIP_SLOT.SLOT_BANGLE_L)
				ret = true;
		}
		
		return ret;
	}
	
	public String SetStringForBonusType(int type)
	{		
		return itemManager.GetStringForBonusTypeID(type);
	}
	
	public void clearImage()
    {
    }

    /// <summary>
    /// Opens the text database on each call and reads item_name and item_description for this
    /// template ID; if Step finds no row, both fields are left as they were. On any exception it
    /// logs the error and sets placeholder text, so later getName calls do not query again.
    /// </summary>
    public void setTextData()
    {
        try
        {
            Community.CsharpSqlite.SQLiteDB db = new Community.CsharpSqlite.SQLiteDB();
            string filepath = ResourceLocator.GetTextDBPath();
            db.Open(filepath);
            Community.CsharpSqlite.SQLiteQuery query = new Community.CsharpSqlite.SQLiteQuery(db, "select item_name,item_description from item_templates where item_id=" + m_templateID);
            if (query.Step())
            {
                setName(query.GetString("item_name"));
                setDescription(query.GetString("item_description"));
            }
            query.Release();
            db.Close();
        }
        catch (Exception e)
        {
            CUtilities.logDebug("failed to connect to database " + e);
            this.setName("item name");
            this.setDescription("item description");
        }
    }
}
