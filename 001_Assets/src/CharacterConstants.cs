/*
 * Gathers tuning values for character movement, footstep timing, floating damage numbers and a few
 * status effect type IDs. The const members are fixed when the code is compiled. The static float
 * and Color fields are ordinary mutable statics, so changing one at runtime affects every reader.
 */
using UnityEngine;

static class CharacterConstants
{
    public const float HW_C_CHARACTER_RUN_ANIMATION_OFFSET = 0.21f;
    public const float HW_C_CHARACTER_WALK_ANIMATION_OFFSET = 0.5f;

    public const float HW_C_CHARACTER_PENDING_DAMAGE_CHECKUP_TIME = 5.0f;

    public const float HW_CHAR_DAMAGE_TEXT_SCALE = 0.64f;
    public const float HW_CHAR_DAMAGE_ICON_SCALE = 0.48f;
    public const float C_CHARACTER_DAMAGE_X = -0.3f;

    public const float HW_CHAR_MIN_PROJECTILE_RANGE = 0.0f;

    /// <summary>
    /// Smallest vertical gap CharacterDamagePlayer allows between a new damage text and the
    /// previous one. A new text that would sit closer is placed this far below the previous one.
    /// </summary>
    public const float HW_MIN_DAMAGE_SPACE = 0.3f;

    public const float HW_BASE_ATTACK_SPEED = 1.0f;

    public const float HW_DAMAGE_MIN_DRAWING_DISTANCE = 1.0f;
    public const float HW_DAMAGE_MAX_DRAWING_DISTANCE = 50.0f;
    public const float HW_DAMAGE_FADEOUT_BEFORE_MIN_DIST = 0.5f;
    public const float HW_DAMAGE_SCALE_BEFORE_MIN_DIST = 2.0f;
    public const float HW_DAMAGE_LOWEST_SCALE = 0.5f;

    public const float HW_DEFAULT_DAMAGE_ANIM_PROGRESS = 0.5f;
    public const float HW_BOW_DAMAGE_ANIM_PROGRESS = 0.579f;

    public const float HW_WAIT_ONCE_IN_RANGE_TIME = 5;


    /// <summary>
    /// CharacterDamagePlayer disables a text once it rises more than ENDING_DIFF_Y above its start
    /// height, and moves texts up by INCREMENT_Y per unit of game tick. STARTING_Y is used only
    /// when the character has no data to give a height.
    /// </summary>
    public static float C_CHARACTER_DAMAGE_ENDING_DIFF_Y = 1.0f;
    public static float C_CHARACTER_DAMAGE_INCREMENT_Y = 0.5f;
    public static float C_CHARACTER_DAMAGE_STARTING_Y = 2.0f;


    public static Color HW_ENEMY_DAMAGE_COL = Color.white;
    public static Color HW_ENEMY_HEALING_COL = Color.green;
    public static Color HW_ENEMY_REACTION_TEXT_COL = Color.white;

    public static Color HW_PLAYER_HEALING_COL = Color.green;
    public static Color HW_PLAYER_DAMAGE_COL = Color.red;
    public static Color HW_PLAYER_REACTION_TEXT_COL = Color.red;

    public const int STATUS_EFFECT_TYPE_HIDE = 9;

    public const int STATUS_EFFECT_TYPE_INVISIBILITY = 19;

    public const int STATUS_EFFECT_TYPE_CAMO = 22;

    public const int STATUS_EFFECT_TYPE_CAMO2 = 26;

    public const int STATUS_EFFECT_TYPE_FREEZE = 28;

    public const int STATUS_EFFECT_TYPE_PLAY_DEAD = 29;

    public const int STATUS_EFFECT_TYPE_STUN_2 = 31;

    public const int C_CHARACTER_MIN_DISTANCE_TO_START_RUNNING = 1;
    public const int C_CHARACTER_RUN_SPEED = 100;
    public const int C_CHARACTER_WALK_SPEED = 50;
    /// <summary>
    /// Size of CharacterDamagePlayer's ring of damage texts, so at most this many show at once for
    /// one character.
    /// </summary>
    public const int C_CHARACTER_MAX_DAMAGE_VALUES_SHOWN = 5;

    public const float PLAYER_DAMAGE_SPACE_FROM_BOTTOM = 30f;
    public const float PLAYER_FOOTSTEP_1_PROGRESS_START = 0.085f;
    public const float PLAYER_FOOTSTEP_2_PROGRESS_START = 0.585f;
    public const float PLAYER_FOOTSTEP_ERROR_THRESHOLD = 0.2f;

    public const float PLAYER_RUN_FOOTSTEP_1_PROGRESS_START = 0.45f;
    public const float PLAYER_RUN_FOOTSTEP_2_PROGRESS_START = 0.95f;
    public const float PLAYER_RUN_FOOTSTEP_ERROR_THRESHOLD = 0.2f;
}
