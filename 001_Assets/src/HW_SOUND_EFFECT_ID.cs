/// <summary>
/// Enum of sound effect IDs with explicit values. Some names are aliases: UI_NO_SOUND equals
/// HW_SEI_NONE (-1), and the two FOOTSTEP names equal 11 and 12. Horse sounds sit at 1013 and 1014,
/// and quest sounds at 252 to 254.
/// </summary>
public enum HW_SOUND_EFFECT_ID
{
	HW_SEI_NONE = -1,
	UI_NO_SOUND = HW_SEI_NONE,
	HW_SEI_LEVEL_UP = 0,
	HW_SEI_DIE = 1,
	HW_SEI_NOTIFY = 2,
	HW_SEI_BUTTON_PRESSED = 3,
	HW_SEI_POPUP = 4,
	HW_SEI_HIT = 5,
    HW_SEI_ATTACK_MISS = 6,
	HW_SEI_SKILL_USED = 7,
	HW_SEI_ATTACK_BLOCK = 8,
	HW_SEI_ATTACK_DODGE = 9,
	HW_SEI_FIREBOLT = 10,
	HW_SEI_FOOTSTEP_WALK = 11,
	HW_SEI_FOOTSTEP_RUN = 12,
	HW_SOUND_EFFECT_ID_FOOTSTEP_WALK = HW_SEI_FOOTSTEP_WALK,
	HW_SOUND_EFFECT_ID_FOOTSTEP_RUN = HW_SEI_FOOTSTEP_RUN,
	HW_SEI_ATTACK_PARRY = 13,

	// Horse sounds
	HW_SEI_HORSEMOUNT_WALK = 1000 + 13,
	HW_SEI_HORSEMOUNT_RUN = 1000 + 14,

	// Quest sounds
	HW_SEI_QuestStart = 252,
	HW_SEI_QuestStage = 253,
	HW_SEI_QuestComplete = 254,
};
