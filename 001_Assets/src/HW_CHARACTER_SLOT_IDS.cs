
/// <summary>
/// Enum of character slot IDs, each with an explicit value. Values 0 to 7 are gear slots such as
/// weapon, helmet, torso and offhand, 8 to 14 cover rings, bangles and neck, and 15 to 19 are FASH
/// slots. From 50 on, the IDs cover appearance and character data such as face, hair, skin, rig,
/// gender, race, level, class, PvP values, name and clan name, ending at 74. NONE is -1, and 20 to
/// 49 name no slot.
/// </summary>
public enum HW_CHARACTER_SLOT_IDS
{
	HW_SLOT_IDS_NONE = -1,

	HW_SLOT_IDS_WEAPON = 0,
	HW_SLOT_IDS_HELMET = 1,	
	HW_SLOT_IDS_TORSO = 2,	
	HW_SLOT_IDS_LEGS = 3,	
	HW_SLOT_IDS_FEET = 4,	
	HW_SLOT_IDS_OFFHAND = 5,	
	HW_SLOT_IDS_HANDS = 6,	
	HW_SLOT_IDS_MISC = 7,

	HW_SLOT_IDS_RING_R1 = 8,	
	HW_SLOT_IDS_RING_R2 = 9,	
	HW_SLOT_IDS_RING_L1 = 10,	
	HW_SLOT_IDS_RING_L2 = 11,	
	HW_SLOT_IDS_BANGLE_R = 12,	
	HW_SLOT_IDS_BANGLE_L = 13,	
	HW_SLOT_IDS_NECK = 14,	
	
	HW_SLOT_IDS_FASH_HEAD = 15,	
	HW_SLOT_IDS_FASH_TORSO = 16,	
	HW_SLOT_IDS_FASH_LEGS = 17,	
	HW_SLOT_IDS_FASH_FEET = 18,	
	HW_SLOT_IDS_FASH_HANDS = 19,

	HW_SLOT_IDS_FACE = 50,	
	HW_SLOT_IDS_HAIR = 51,	
	HW_SLOT_IDS_HAIR_COLOUR = 52,	
	HW_SLOT_IDS_FACE_ACCESSORY = 53,
	HW_SLOT_IDS_FACE_ACCESSORY_COLOUR = 54,
	HW_SLOT_IDS_SKIN = 55,	
	HW_SLOT_IDS_SKIN_COLOUR = 56,	
        HW_SLOT_IDS_CREATURESKIN = 57,
        HW_SLOT_IDS_CREATURESKIN_COLOUR = 58,
        HW_SLOT_IDS_RIG = 59,
	HW_SLOT_IDS_GENDER = 60,
	HW_SLOT_IDS_RACE = 61,	
	HW_SLOT_IDS_ATTACK_RANGE = 62,	
	HW_SLOT_IDS_SHOW_HEADGEAR = 63,	
	HW_SLOT_IDS_SHOW_FASHION = 64,
	HW_SLOT_IDS_SCALE = 65,
	HW_SLOT_IDS_SERVER_ID = 66,
	HW_SLOT_IDS_NAME = 67,
	HW_SLOT_IDS_ZONE_ID = 68,	
	HW_SLOT_IDS_LEVEL = 69,	
	HW_SLOT_IDS_CLASS = 70,
	HW_SLOT_IDS_ATTACK_SPEED = 71,
	HW_SLOT_IDS_PVP_LEVEL = 72,
	HW_SLOT_IDS_PVP_RATING = 73,
	HW_SLOT_IDS_CLAN_NAME = 74,
};
