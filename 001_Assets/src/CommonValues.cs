/*
 * Gathers shared constants for timing, networking, trade and social time-outs, item and template
 * IDs, display layers and UI tuning. It also holds a shared random generator and one helper,
 * getNameNoPrefixes, which strips bracketed prefixes, asterisks and a leading space from a display
 * name.
 */
using System;
using UnityEngine;

public class CommonValues
{
		internal const float STANDARD_SCALING = 1.5f;
		
		internal const int HW_NETWORK_TIME_MAX_TIME_BETWEEN_CORRECTING_CLOCKS = 60;  // milliseconds
		internal const int HW_NETWORK_TIME_MAX_LAG_TO_AMEND_CLOCK = 500;
		internal const int HW_SERVER_TIME_TO_CONSIDER_OFFLINE = 60;		// value is in seconds
		internal const int HW_NETWORK_TIME_TIME_ROLLBACK = 1;
		internal const int HW_LAG_OUT_TIME = 30;		// value is in seconds
		
		internal const float RELIABLE_RETRY_TIME = 0.5f;
		internal const int RELIABLE_ABANDON_TIME = 20;
		
		internal const float HW_NETWORK_TIME_TIME_MOB_ROLLBACK = 0;  // milliseconds
		
		internal const int HW_TRADE_TIME_OUT = 15;
		internal const int HW_PARTY_TIME_OUT = 5;
		internal const int HW_FRIEND_TIME_OUT = 15;
		internal const int HW_CLAN_TIME_OUT = 15;
		
		internal const int	MAXIMUM_TRANSMISSION_UNIT = 1406;
		internal const int	NET_incoming_buffLEN = 4096;
		
		const int		HW_CHARACTER_TOTAL_NUMBER_OF_SKILLS = 50;
		const int		HW_CHARACTER_TOTAL_NUMBER_OF_SKILLS_ON_SCREEN = 4;
		internal const int		HW_PLAYER_MAX_SELECT_DISTANCE = 20;
		internal const int		HW_ITEM_SUB_TYPE_BOW = 11;
		const int		HW_ITEM_SUB_TYPE_ARROW = 16;
		
		/// <summary>
		/// Same value as the 1 used by CCombatManager.StartAttack when a character has no details.
		/// </summary>
		internal const float	HW_CHARACTER_DEFAULT_RANGE = 1.0f;

		/// <summary>
		/// Through StartAttack's division by 1000, an attack speed of this value gives a wait of 1.
		/// </summary>
		public const int HW_CHARACTER_DEFAULT_ATTACK_SPEED = 1000;
		public const int HW_CHARACTER_DEFAULT_RADIUS = 1;
		
		const string			HW_TEXTURE_DOWN_ENDING = "_down";
		
		
		internal const int		HW_MALE_RIG_ID = 0;
		internal const int		HW_FEMALE_RIG_ID = 2;
		
		internal const float	HW_PICK_UP_OBJECT_RANGE = 1.0f;
		
		internal const int		HW_UI_LARGEST_POSSIBLE_TEXT_BOX = 100000;
		
		internal enum DisplayLayers
		{
			None = -1,
			Default = 0,
			Background = 8,
			Character = 9,
			Elements2D = 10,
			CollisionBoxes = 11,
			Detail = 12,
			ControllerOverlay = 13,
		}
		
		internal const int		HW_TELEPORT_TOKEN_ID = 5;
		internal const int		HW_BACKPACK_ID = 13;
		internal const int		HW_ZONE_CHAT_TOKEN_ID = 7;
		internal const int		HW_CREATE_CLAN_TOKEN_ID = 6;
		internal const int		HW_EXTRA_HUD_SLOT_ID = 19;
		internal const int		HW_OLD_RESURECTION_ITEM_ID = 20;
		internal const int		HW_RESURECTION_ITEM_ID = 36759;
		internal const int		HW_EXTRA_BANK_SLOT_ID = 92;
		internal const int		POSTAGE_STAMP_ID = 21948;
		internal const int		SPELL_EFFECT_LEVEL_UP_ID = 148; 
		internal const int		SPELL_EFFECT_ON_DEATH_ID = 666; 
		const	int			NUM_SKILLSLOTS = 3;
		const	int			NUM_ITEMSLOTS = 2;
		
		internal const int		DEFAULTARROWS_TEMPLATEID = 15038;
		
		internal const float HW_ATTACK_SPLASH_SIZE = 0.9f;
		internal const float HW_ATTACK_SPLASH_TIME = 1f;
		internal const float HW_SKILL_SPLASH_SIZE = 2f;
		internal const float HW_SKILL_SPLASH_TIME = 0.9f;

		internal const int MIN_USERNAMR_LENGTH = 3;
		internal const int MIN_PASSWORD_LENGTH = 5;
		internal const float HW_C_CONSTANTS_TIME_BETWEEN_POSITION_SENDS_SPEED_CONSTANT = 5f;
		internal const float HW_C_CONSTANTS_TIME_BETWEEN_POSITION_SENDS_SPEED_ALTERED = 0.2f;
		internal const float HW_C_CONSTANTS_SPEED_CHANGE_FOR_HIGH_SEND_TIME = 0.2f;
		
		internal const int HW_TRACKED_LEVEL_UP = 5;
		internal const int HW_TRACKED_TUTORIAL_COMPLETE_QUESTID = 1304;
		
		private const int EMOTE_ANIMATIONS_SIZE = 5;

		/// <summary>
		/// One generator shared by every user of CommonValues.
		/// </summary>
		internal static System.Random m_rand = new System.Random ();

		internal const float	DOUBLE_TAP_ACCEPT_SECS = 0.8f;
		internal const string STRING_TAG_OMIT = "%OMIT%";
		
		internal const bool SHOW_FAILED_LOAD_ANIMS = false;
		internal const bool SHOW_LOAD_ANIMS = true;

		internal const string FavouriteOverlayFilename = "favourite_overlay";

        internal const int BountyBoardConversationId = 440; 
		
		/// <summary>
		/// Keeps the text after the first '}', up to any next '}', or failing that the text after
		/// the first ']'. It then removes every '*', a leading "[] " and one leading space.
		/// Example: "{r}[] *Bob*" splits to "[] *Bob*", loses the asterisks to become "[] Bob",
		/// then loses the prefix to become "Bob".
		/// </summary>
		internal static string getNameNoPrefixes(string in_name) {
				string name;
				
				string[] split = in_name.Split('}');
				// Split returns a single element when the character is absent, so Length > 1 means
				// it was found.
				if (split.Length > 1) {
						name = split[1];
				} else { // for anything without custom rig
						// Example: "[GM] Bob" gives " Bob" here, and the leading-space step below
						// turns it into "Bob".
						split = in_name.Split(']');
						if (split.Length > 1) {
								name = split[1];
						} else {
								name = in_name;
						}
				}
				// Asterisks are removed anywhere in the name, not only at the ends.
				name = name.Replace("*", string.Empty);
				if (name.StartsWith("[] ")) {
						name = name.Substring (3);
				}
				// Only one leading space is removed.
				if (name.StartsWith(" ")) {
						name = name.Substring (1);
				}
				return name;
		}
}
