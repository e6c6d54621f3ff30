using System.Collections.Generic;

/// <summary>
/// What the client knows about one character: identity, class and race, level, appearance,
/// equipment, stats, abilities and avoidances. Mobs are set up from their appearance template,
/// other players from their CBasicPC record.
/// </summary>
public class CCharacterData
{
    /// <summary>
    /// When a mob's name is shown above it; read from the mob list as a number.
    /// </summary>
    public enum DISPLAY_NAME_TYPE
    {
        DNT_ALWAYS_ON = 0
    }

    internal uint m_ServerCharacter_id;
    internal uint m_level;
    internal uint m_zone_id;
    internal CLASS_TYPE m_classType = CLASS_TYPE.CLASS_TYPE_UNDEFINED;
    internal RACE_TYPE m_raceType = RACE_TYPE.RACE_TYPE_IRRELEVANT;
    internal int m_mobRace;
    internal string m_characterProfession = string.Empty;
    internal int m_powerLevel;
    internal int m_pvpLevel;
    internal int m_pvpRating;

    /// <summary>
    /// Model height before scaling; 2 for players, taken from the appearance template for mobs.
    /// </summary>
    internal float m_baseHeight = 2f;

    internal List<CCharacterAbility> m_abilityList = new List<CCharacterAbility>();
    internal List<CAvoidanceType> m_avoidanceList = new List<CAvoidanceType>();

    private string m_name = string.Empty;
    private string m_clanName = string.Empty;
    private DISPLAY_NAME_TYPE m_nameType = DISPLAY_NAME_TYPE.DNT_ALWAYS_ON;
    private CCharacterAppearanceData m_appearance = new CCharacterAppearanceData();
    private CInventory m_inventory = new CInventory();
    private CCharacterDetails m_characterDetails = new CCharacterDetails();

    internal CCharacterData()
    {
    }

    /// <summary>
    /// Another player as its CBasicPC record describes it; the equipped slots hold appearance-only
    /// items made from the record's template ids.
    /// </summary>
    internal CCharacterData(CController controller, CBasicPC basicPC)
    {
        m_ServerCharacter_id = (uint)basicPC.m_serverID;
        m_name = basicPC.m_name;
        m_clanName = basicPC.m_clanName;
        m_level = (uint)basicPC.m_level;
        m_zone_id = (uint)basicPC.m_zoneID;
        m_classType = basicPC.m_classType;
        m_raceType = (RACE_TYPE)basicPC.m_raceID;
        m_pvpLevel = basicPC.m_pvpLevel;
        m_pvpRating = basicPC.m_pvpRating;

        m_appearance.SetRaceID((RACE_TYPE)basicPC.m_raceID);
        m_appearance.SetGender(basicPC.m_gender);
        m_appearance.SetFaceID(basicPC.m_faceID);
        m_appearance.setSlot(HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_SKIN, basicPC.m_skinID);
        m_appearance.SetSkinColourID(basicPC.m_skinColourID);
        m_appearance.SetHairID(basicPC.m_hairID);
        m_appearance.SetHairColour(basicPC.m_hairColourID);
        m_appearance.SetFaceAccessoryID(basicPC.m_faceAccessoryID);
        m_appearance.SetFaceAccessoryColourID(basicPC.m_faceAccessoryColour);
        m_appearance.SetScale(basicPC.m_scale);
        m_appearance.SetShowHeadGear(basicPC.m_showHelmet);
        m_appearance.SetShowFashion(basicPC.m_showFashion);

        for (int slot = 0; slot < CInventory.NO_EQUIP_SLOTS; slot++)
        {
            if (basicPC.m_equipment[slot] > 0)
            {
                m_inventory.CreateEquipmentAppItem(controller.m_masterItemsManager, basicPC.m_equipment[slot], slot);
            }
        }

        m_characterDetails.SetAttackRange(basicPC.m_attackRange);
        m_characterDetails.SetAttackSpeed(basicPC.m_attackSpeed);
        // Another player's health is known only as a percentage of its maximum.
        m_characterDetails.SetMaxHealth(100);
        m_characterDetails.SetHealthByPercent(basicPC.m_currentPercentHealth);
    }

    internal CCharacterDetails CharacterDetails
    {
        get { return m_characterDetails; }
    }

    /// <summary>
    /// How far the model is raised above its position; CurrentYOffset is the value in use, which
    /// drops to 0 while a mob's death animation plays.
    /// </summary>
    internal float CharacterYOffset { get; set; }
    internal float CurrentYOffset { get; set; }

    internal string ClanName
    {
        get { return m_clanName; }
    }

    internal string GetName()
    {
        return m_name;
    }

    internal void SetName(string name)
    {
        m_name = name;
    }

    internal void SetClanName(string clanName)
    {
        m_clanName = clanName;
    }

    internal void SetNameType(DISPLAY_NAME_TYPE nameType)
    {
        m_nameType = nameType;
    }

    internal CCharacterAppearanceData GetAppearance()
    {
        return m_appearance;
    }

    internal CInventory GetInventory()
    {
        return m_inventory;
    }

    internal CLASS_TYPE GetClassType()
    {
        return m_classType;
    }

    internal RACE_TYPE GetRaceType()
    {
        return m_raceType;
    }

    internal uint GetZoneID()
    {
        return m_zone_id;
    }

    internal bool hasAbility(int abilityID)
    {
        for (int i = 0; i < m_abilityList.Count; i++)
        {
            if (m_abilityList[i].m_ability_id == abilityID)
            {
                return true;
            }
        }
        return false;
    }

    internal void CopyAppearanceData(CCharacterAppearanceData appearance)
    {
        m_appearance.CopyFrom(appearance);
    }

    /// <summary>
    /// Takes over everything the other character data holds; appearance, stats and lists are
    /// copied, the equipped items are shared where no real item is worn.
    /// </summary>
    internal void CopyCharacterData(CCharacterData other)
    {
        m_ServerCharacter_id = other.m_ServerCharacter_id;
        m_level = other.m_level;
        m_zone_id = other.m_zone_id;
        m_classType = other.m_classType;
        m_raceType = other.m_raceType;
        m_mobRace = other.m_mobRace;
        m_characterProfession = other.m_characterProfession;
        m_powerLevel = other.m_powerLevel;
        m_pvpLevel = other.m_pvpLevel;
        m_pvpRating = other.m_pvpRating;
        m_baseHeight = other.m_baseHeight;
        m_name = other.m_name;
        m_clanName = other.m_clanName;
        m_nameType = other.m_nameType;
        CharacterYOffset = other.CharacterYOffset;
        CurrentYOffset = other.CurrentYOffset;

        m_appearance.CopyFrom(other.m_appearance);

        CInventory otherInventory = other.GetInventory();
        for (int slot = 0; slot < CInventory.NO_EQUIP_SLOTS; slot++)
        {
            // A real item already worn here (one with a server id, as the player's inventory
            // reply gives) is not replaced by an appearance-only copy.
            CItem worn = m_inventory.m_EquipedItems[slot];
            if (worn == null || worn.m_ServerInventoryID < 0)
            {
                m_inventory.m_EquipedItems[slot] = otherInventory.m_EquipedItems[slot];
            }
        }

        m_abilityList = new List<CCharacterAbility>(other.m_abilityList);
        m_avoidanceList = new List<CAvoidanceType>(other.m_avoidanceList);

        CCharacterDetails details = other.m_characterDetails;
        m_characterDetails = new CCharacterDetails();
        m_characterDetails.m_health = details.m_health;
        m_characterDetails.m_maxHealth = details.m_maxHealth;
        m_characterDetails.m_energy = details.m_energy;
        m_characterDetails.m_maxEnergy = details.m_maxEnergy;
        m_characterDetails.m_experience = details.m_experience;
        m_characterDetails.m_pvpExperience = details.m_pvpExperience;
        m_characterDetails.m_attributePoints = details.m_attributePoints;
        m_characterDetails.m_skillPoints = details.m_skillPoints;
        m_characterDetails.m_strength = details.m_strength;
        m_characterDetails.m_dexterity = details.m_dexterity;
        m_characterDetails.m_focus = details.m_focus;
        m_characterDetails.m_vitality = details.m_vitality;
        m_characterDetails.m_armour = details.m_armour;
        m_characterDetails.m_attack = details.m_attack;
        m_characterDetails.m_defence = details.m_defence;
        m_characterDetails.m_weaponDamage = details.m_weaponDamage;
        m_characterDetails.m_encumbrance = details.m_encumbrance;
        m_characterDetails.m_fastTravelLimit = details.m_fastTravelLimit;
        m_characterDetails.m_soloBankItemLimit = details.m_soloBankItemLimit;
        m_characterDetails.m_maxSpeed = details.m_maxSpeed;
        m_characterDetails.m_attackRange = details.m_attackRange;
        m_characterDetails.m_attackSpeed = details.m_attackSpeed;
        m_characterDetails.BonusTypes = new List<CBonusType>(details.BonusTypes);
        m_characterDetails.SigilsOfEnergy = details.SigilsOfEnergy;
        m_characterDetails.SigilsOfHealth = details.SigilsOfHealth;
        m_characterDetails.specialOffers = details.specialOffers;
    }

    /// <summary>
    /// A mob's look: base height, gender and the model of each equipment slot (-1 leaves a slot
    /// empty).
    /// </summary>
    internal void SetupFromMobTemplate(CMobAppearanceTemplate template)
    {
        m_baseHeight = template.m_baseHeight;
        m_appearance.SetGender(template.m_gender);
        for (int slot = 0; slot < CInventory.NO_EQUIP_SLOTS; slot++)
        {
            int modelID = template.m_ModelIDTemplate_Ids[slot];
            m_inventory.m_EquipedItems[slot] = modelID != -1 ? new CItem(modelID) : null;
        }
    }

    /// <summary>
    /// Puts an appearance-only item with the given model into an equipment slot.
    /// </summary>
    internal void ChangeInventory(CInventory.EQUIP_SLOT slot, int modelID)
    {
        if ((int)slot >= 0 && (int)slot < CInventory.NO_EQUIP_SLOTS)
        {
            m_inventory.m_EquipedItems[(int)slot] = new CItem(modelID);
        }
    }
}
