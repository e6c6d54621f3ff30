/*
 * Holds the client's user options and saved login details in memory, mirrors them to Unity's
 * PlayerPrefs, and pushes some changes straight into the running game. The constructor stores the
 * controller and calls init. init assigns every default and then calls LoadSettings, which
 * replaces a default only when its key already exists and ends by loading account data. Most
 * setters change a field and then call SaveSettings, which rewrites the general keys, calls
 * SaveAccountData and flushes to disk. Chat visibility, chat colours, draw distances and a few
 * other setters write only their own key. Inventory and bank sort data are stored under keys built
 * from the upper-cased player name and a world ID.
 */
using System;

using UnityEngine;

using Assets.Engine.Enums;

//used to store player submitted settings from PlayerPrefs, which is also used to store account data eg. username and password etc.
internal class GameSettings
{
	/// <summary>
	/// Assigned only at the end of the constructor, after init and LoadSettings have finished, so
	/// it stays null while loading runs; constructing another GameSettings replaces it.
	/// </summary>
	public static GameSettings instance = null;
	
    /// <summary>
    /// Members are turned into PlayerPrefs keys with ToString(), so the stored key is the member
    /// name, such as "GUEST_PASS", not its number. Renaming a member leaves its saved value under
    /// the old key, while the starting value of 30 has no effect on storage.
    /// </summary>
    private enum Settings_Keys
	{
		GUEST_PASS = 30,
		GUEST_REGISTER_REQ,
		OTHER_LOGIN_ID,
		OTHER_LOGIN_DISPLAY_NAME,
		LAST_LOGIN_TYPE,
		PREVENT_COMBAT_ATTACKS
	}
	
	/// <summary>
	/// Empty until set or loaded; GetLastUsername returns it when the last login type is Guest.
	/// </summary>
	private string m_guestPass = string.Empty;
	/// <summary>
	/// Starts at -1 until SetLastLoginType or LoadAccountData gives it a value; GetLastUsername
	/// casts it to Registration_Type to pick which stored name to return.
	/// </summary>
	private int m_lastLoginType = -1;
	private string m_LastLoginPassword;
	private string m_LastLoginUserName;
	private string m_lastOtherLogin = string.Empty;
	private string m_lastOtherLoginDisplay = string.Empty;
	private float m_OverHeadTextSize;
	private bool m_accountActuallyRegistered;
	private bool m_autoAttack;
	private bool m_bGuidenceArrowEnabled;
	private bool m_bSecondaryArrowEnabled;
	private bool m_bINVShowDeletePrompt;
	private bool m_bINVShowHelmet;
	private bool m_bINVShowReplacePrompt;
	private bool m_bLowMemory;
	private bool m_bPlayerImpostors;
	private bool m_bGraphicImpostors;
	private bool m_bMusicOn;
	private bool m_bPreventCancelAttacksInCombat;
	private bool m_bSHOPShowBuyPrompt;
	private bool m_bSHOPShowSellPrompt;
	private bool m_bSKILLShowConfirmPrompt;
	private bool m_bShowHelpOverlay;
	/// <summary>
	/// Set to true by SetSoundOn after it saves; nothing in this class sets it back to false.
	/// </summary>
	internal bool m_bSoundChanged;
	private bool m_bSoundOn;
	private bool m_bTutorialEnabled;
	private bool m_bbeenToSocialNetworking;
	private bool m_bcameraInvertX;
	private bool m_bcameraInvertY;
	private bool m_bdrawNames;
	private bool m_bdrawShouts;
	private bool m_bShowClanChat;
	private bool m_bShowGroupChat;
	private bool m_bShowWhisperChat;
	private bool m_bShowSystemChat;
	private bool m_bShowGeneralChat;
	private bool m_bdrawSymbols;
	private bool m_bplayFootsteps;
	private bool m_bprofanityFilter;
	private float m_cameraSensitivity;
	/// <summary>
	/// Stored by the constructor before init runs. LoadSettings, SetSoundOn and the low-memory and
	/// impostor getters dereference it without a null check, so the constructor needs a non-null
	/// controller.
	/// </summary>
	private CController m_control;
	/// <summary>
	/// Starts at -1. SetDetailDistance caps it at DRAWDISTANCE_MAX but sets no lower bound.
	/// </summary>
	private float m_detailDistance;
	private bool m_deviceNotifications;
	/// <summary>
	/// Starts at -1. SetDrawDistance caps it at DRAWDISTANCE_MAX but sets no lower bound, and
	/// LoadSettings reads it back without a cap.
	/// </summary>
	private float m_drawDistance;
	/// <summary>
	/// Only SetChatTextScale forces this into the CHATSCALE range. The init default of 0.66 and any
	/// value loaded from CHAT_TEXT_SCALE are kept as they are.
	/// </summary>
	private float m_chatTextScale;
	private bool m_emailNotifications;
	private bool m_facebookPostForLevel;
	private int m_lastSelectedCharacterID;
	/// <summary>
	/// Starts at -1 and is saved under WORLD_ID. The sort setters use it as the world part of their
	/// per-character keys.
	/// </summary>
	private int m_lastSelectedWorldID = -1;
	/// <summary>
	/// SaveAccountData writes this under TAC_ACCEPT, but LoadAccountData never reads that key back.
	/// After init it holds today's date until SetLastTACAccept changes it.
	/// </summary>
	private DateTime m_lastTACAccept;
	private float m_musicVolume;
	private bool m_registerRequired;
	private bool m_savePassword;
	private bool m_tweetForLevel;
	private bool m_twitterAuthorised;
	private int m_iSortMethod;
	/// <summary>
	/// Comma-separated item template IDs built by SetSortedInventoryIDList, for example "12,7,40".
	/// </summary>
	private string m_strSortedInventoryIDList;
	private int m_iSortBankMethod;
	private string m_strSortedBankIDList;

	internal int m_maxNPCDraw;
	internal int m_maxPlayerDraw;
	/// <summary>
	/// Starts at 1 and is stored under PATCH_VERSION by SaveSettings.
	/// </summary>
	private int m_currentPatchLevel;

	//chat color variables that need to be set by the user.
	private string m_generalChatColor;
	private string m_clanChatColor;
	private string m_groupChatColor;
	private string m_shoutChatColor;
	private string m_whisperOutgoingChatColor;
	private string m_whisperIncomingChatColor;
	private string m_systemChatColor;

	/// <summary>
	/// Upper cap used by SetDrawDistance and SetDetailDistance; any larger input is replaced with
	/// this value.
	/// </summary>
	internal const float DRAWDISTANCE_MAX = 1.0f;
	internal const float DRAWDISTANCE_MIN = 0f;

	/// <summary>
	/// Range that SetChatTextScale clamps to, after it has replaced inputs below the minimum.
	/// </summary>
	internal const float CHATSCALE_MAX = 2.2f;
	internal const float CHATSCALE_MIN = 1.0f;

	/// <summary>
	/// Stored under LAST_OPTIONS_MENU by SetLastOptionsMenu and read back in LoadSettings. If the
	/// key is absent it keeps the int default of 0.
	/// </summary>
	private int m_lastOptionsMenu;

	//True if the user has clicked in a way to override the delay for logging in with a new account.
	private bool m_bFastLoginTransitions;

	/// <summary>
	/// Assigned only in init and never saved or loaded; the text begins with a space.
	/// </summary>
	private string m_whisperChannelMutedReplyMessage;

	/// <summary>
	/// Defaults to true in init and is stored under SHOW_MAP_LIST by its setter.
	/// </summary>
	private bool m_showMapList;

	internal const string PASS_KEY = "YOUR_PASS_KEY";
	
	//This allows a game setting to choose if clients will ignore other players when Client-side Raycasting for selecting.
	public bool ignoreOtherPlayersWhenSelecting = false;

	/// <summary>
	/// m_control has to be assigned before init, because LoadSettings reads m_control.m_game. The
	/// static instance is published only after all loading has finished.
	/// </summary>
	public GameSettings(CController in_controller)
	{
		m_control = in_controller;
		init();
		instance = this;
	}
	
	/// <summary>
	/// Every assignment runs the full SaveSettings, which also rewrites the account keys and
	/// flushes PlayerPrefs to disk.
	/// </summary>
	public bool TwitterAuthorised
	{
		get { return this.m_twitterAuthorised; }
		set { this.m_twitterAuthorised = value; SaveSettings(); }
	}

	/// <summary>
	/// Calling this again resets every field to its default and then reloads from PlayerPrefs. Any
	/// in-memory value that was never written, such as the TAC date or a password set without a
	/// save, is lost.
	/// </summary>
	public void init()
	{
		//initalise all settings
		m_LastLoginUserName = string.Empty;
		m_LastLoginPassword = string.Empty;
		m_lastTACAccept  = DateTime.Today;
        m_bINVShowReplacePrompt = false;

		m_bSoundOn = true;
		// on IOS, these devices are not powerful enough to play music well.
		if (SystemInfo.deviceModel == "iPod4,1" || SystemInfo.deviceModel == "iPhone1,2" || SystemInfo.deviceModel == "iPhone2,1" || SystemInfo.deviceModel == "iPad1,1")		
		{
			m_bMusicOn = false;
		}
		else
		{
			m_bMusicOn = true;
		}
		m_bShowHelpOverlay = true;
		m_bPreventCancelAttacksInCombat = true;
		m_bINVShowDeletePrompt = true;
		m_bINVShowHelmet = true;
		m_bINVShowReplacePrompt = false;
		m_bSHOPShowBuyPrompt = true;
		m_bSHOPShowSellPrompt = true;
		m_bSKILLShowConfirmPrompt = true;
		m_bbeenToSocialNetworking = false;
		m_autoAttack = true;
		m_bdrawShouts = true;
		m_bShowClanChat = true;
		m_bShowGroupChat = true;
		m_bShowWhisperChat = true;
		m_bShowSystemChat = true;
		m_bShowGeneralChat = true;
		m_bprofanityFilter = true;
		m_whisperChannelMutedReplyMessage = " is currently busy.";
		m_bdrawNames = true;
		m_bdrawSymbols = true;
		m_bLowMemory = false;
		m_bPlayerImpostors = false;
		m_bGraphicImpostors = false;
		m_bplayFootsteps = true;
		// -1 marks a distance that has not been chosen yet; a DRAW_DISTANCE key replaces it in
		// LoadSettings.
		m_drawDistance = -1;
		m_detailDistance = -1;
		m_chatTextScale = 0.66f; //this is the size I wanted the chat to be by default.
		m_OverHeadTextSize = 0.5f;
		m_musicVolume = 0.75f;
		m_cameraSensitivity = 0.3f;
		m_bcameraInvertY = false;
		m_bcameraInvertX = false;
		m_facebookPostForLevel = false;
		m_tweetForLevel = false;
		m_LastLoginUserName = string.Empty;
		m_LastLoginPassword = string.Empty;
		m_lastTACAccept = DateTime.Today;
		m_lastSelectedWorldID = -1;
		m_lastSelectedCharacterID = -1;
		m_savePassword = true;
		m_accountActuallyRegistered = true;
		m_twitterAuthorised = false;
		m_deviceNotifications = false;
		m_emailNotifications = false;
		m_bTutorialEnabled = true;
		m_bGuidenceArrowEnabled = true;
		m_bSecondaryArrowEnabled = true;
		m_bFastLoginTransitions = false;
		m_iSortMethod = 0;
		m_strSortedInventoryIDList = string.Empty;
		m_iSortBankMethod = 0;
		m_strSortedBankIDList = string.Empty;
		// Default patch level, replaced by PATCH_VERSION when that key exists.
		m_currentPatchLevel = 1;
		m_showMapList = true;

		// Passing true only assigns the default colour strings, with no PlayerPrefs writes and no
		// event. Any colours loaded in LoadSettings afterwards therefore win.
		SetAllChatColorToDefault(true);
		
        
        //Load ALL settings
        LoadSettings();
    }

	/// <summary>
	/// Saves all the non-user data passed settings to PlayerPrefs.
	/// These setting live in the device memory and are stored with the other settings of your device.
	/// </summary>
	public void SaveSettings()
	{
		CUtilities.logDebug("SETTINGS: Saving settings...");

		// SAVED = 1 lets LoadSettings read the sound, music, volume and footstep keys, which it
		// skips unless SAVED is 1. Draw and detail distance, chat scale, chat colours, chat
		// visibility, last options menu, fast login and map list are not written here. Their own
		// setters write them without calling PlayerPrefs.Save, so they reach disk at the next Save
		// or when Unity flushes PlayerPrefs on quit.
		PlayerPrefs.SetInt("SAVED", 1);
		PlayerPrefs.SetInt("SOUND", m_bSoundOn ? 1 : 0);
		PlayerPrefs.SetInt("MUSIC", m_bMusicOn ? 1 : 0);
		PlayerPrefs.SetInt("PLAY_FOOTSTEPS", m_bplayFootsteps ? 1 : 0);
		PlayerPrefs.SetInt("SHOWHELP", m_bShowHelpOverlay ? 1 : 0);
		// The key is the enum member name, "PREVENT_COMBAT_ATTACKS", and LoadSettings reads it
		// back the same way.
		PlayerPrefs.SetInt(Settings_Keys.PREVENT_COMBAT_ATTACKS.ToString(), m_bPreventCancelAttacksInCombat ? 1 : 0);
		PlayerPrefs.SetInt("INV_DELETE", m_bINVShowDeletePrompt ? 1 : 0);
		PlayerPrefs.SetInt("INV_HELMET", m_bINVShowHelmet ? 1 : 0);
		PlayerPrefs.SetInt("INV_REPLACE", m_bINVShowReplacePrompt ? 1 : 0);
		PlayerPrefs.SetInt("SHOP_BUY", m_bSHOPShowBuyPrompt ? 1 : 0);
		PlayerPrefs.SetInt("SHOP_SELL", m_bSHOPShowSellPrompt ? 1 : 0);
		PlayerPrefs.SetInt("SKILL_CONFIRM", m_bSKILLShowConfirmPrompt ? 1 : 0);
		PlayerPrefs.SetInt("DRAW_NAMES", m_bdrawNames ? 1 : 0);
		PlayerPrefs.SetInt("DRAW_SYMBOLS", m_bdrawSymbols ? 1 : 0);
		PlayerPrefs.SetInt("LOW_MEMORY", m_bLowMemory ? 1 : 0);
		PlayerPrefs.SetInt("PLAYER_IMPOSTORS", m_bPlayerImpostors ? 1 : 0);
		PlayerPrefs.SetInt("GRAPHIC_IMPOSTORS", m_bGraphicImpostors ? 1 : 0);
		PlayerPrefs.SetFloat("OVERHEAD_TEXT", m_OverHeadTextSize); //float for overhead text scale
		PlayerPrefs.SetInt("DRAW_SHOUT", m_bdrawShouts ? 1 : 0);
		PlayerPrefs.SetInt("AUTO_ATTACK", m_autoAttack ? 1 : 0);
		PlayerPrefs.SetInt("PROFANITY_FILTER", m_bprofanityFilter ? 1 : 0);

		PlayerPrefs.SetFloat("MUSIC_VOLUME", m_musicVolume);
		PlayerPrefs.SetInt("CAMERA_INVERT_Y", m_bcameraInvertY ? 1 : 0);
		PlayerPrefs.SetInt("CAMERA_INVERT_X", m_bcameraInvertX ? 1 : 0);
		PlayerPrefs.SetFloat("CAMERA_SENSITIVITY", m_cameraSensitivity);

		PlayerPrefs.SetInt("FACEBOOK_POST_LEVEL", m_facebookPostForLevel ? 1 : 0);
		PlayerPrefs.SetInt("TWITTER_TWEET_LEVEL", m_tweetForLevel ? 1 : 0);

		PlayerPrefs.SetInt("BEEN_TO_SOCIAL_NET_PAGE", m_bbeenToSocialNetworking ? 1 : 0);
		PlayerPrefs.SetInt("INTRO_TUTORIAL_ON", m_bTutorialEnabled ? 1 : 0);
		PlayerPrefs.SetInt("GUIDENCE_ARROW_ON", m_bGuidenceArrowEnabled ? 1 : 0);
		PlayerPrefs.SetInt("SECONDARY_ARROWS_ON", m_bSecondaryArrowEnabled ? 1 : 0);
		PlayerPrefs.SetInt("TWITTER_AUTHORISED", m_twitterAuthorised ? 1 : 0);
		// Written with every settings save, so SetPatchVersion persists through this path.
		PlayerPrefs.SetInt("PATCH_VERSION", this.m_currentPatchLevel);


		// Flushes the general keys first; SaveAccountData then writes its keys and flushes again.
		PlayerPrefs.Save();

		// Runs on every settings save, so each setter that calls SaveSettings also rewrites USER,
		// PASS, the guest and other-login keys, WORLD_ID and CHAR_ID.
		SaveAccountData();

        //This ensures to check activiity indication sounds are enabled or disabled correctly by the user.
        NGUITools.soundVolume = (GetSoundOn() ? 1 : 0);
	}

	/// <summary>
	/// Saves the sorted inventory ID list. This list is a string of all the inventory items placed in the order requested by the player.
	/// </summary>
	/// <param name="worldID">World ID.</param>
	public void SaveSortedInventoryIDList(string playername, int worldID)
	{
		// Builds the key from the upper-cased name, so "abc" in world 3 gives
		// "ABC_3_SORTED_INVENTORY_ID_LIST" and names differing only by case share it. A null
		// playername throws here. This write is not followed by PlayerPrefs.Save.
		string keyv = playername.ToUpper() + "_" + worldID + "_SORTED_INVENTORY_ID_LIST";
		PlayerPrefs.SetString(keyv, this.m_strSortedInventoryIDList);
	}
	
	public void SaveSortedInventoryMethod(string playername, int worldID)
	{
		// Same key pattern as the list key, ending in "_SORT_INVENTORY_METHOD";
		// LoadSortedInventoryVariables rebuilds it to read the value back.
		string keyv = playername.ToUpper() + "_" + worldID + "_SORT_INVENTORY_METHOD";
		PlayerPrefs.SetInt(keyv, m_iSortMethod);
	}
	
	public void SaveSortedBankIDList(string playername, int worldID)
	{
		// Bank list key, for example "ABC_3_SORTED_BANK_ID_LIST"; it is written without a flush.
		string keyv = playername.ToUpper() + "_" + worldID + "_SORTED_BANK_ID_LIST";
		PlayerPrefs.SetString(keyv, this.m_strSortedBankIDList);
	}
	
	public void SaveSortedBankMethod(string playername, int worldID)
	{
		// Bank sort-method key, ending in "_SORT_BANK_METHOD", matching the key read in
		// LoadSortedInventoryVariables.
		string keyv = playername.ToUpper() + "_" + worldID + "_SORT_BANK_METHOD";
		PlayerPrefs.SetInt(keyv, m_iSortBankMethod);
	}
	
	/// <summary>
	/// Loads all saved settings from Player Prefs
	/// They are loaded here as soon as the app is started
	/// </summary>
	public void LoadSettings()
	{
		
		CUtilities.logDebug("SETTINGS: Loading settings...");

		// Sound, music, volume and footsteps are read only after a save has set SAVED to 1. Every
		// other key below is read whenever it exists, and a missing key keeps the default from
		// init. Booleans load as true only when the stored int is exactly 1, so a stored 2 loads
		// as false.
		if (PlayerPrefs.GetInt("SAVED") == 1)
		{
			if(PlayerPrefs.HasKey("SOUND")) 
			{ 
				m_bSoundOn = (PlayerPrefs.GetInt("SOUND") == 1); 
			}
			if(PlayerPrefs.HasKey("MUSIC")) 
			{ 
				m_bMusicOn = (PlayerPrefs.GetInt("MUSIC") == 1); 
			}
            if (PlayerPrefs.HasKey("MUSIC_VOLUME"))
            {
                m_musicVolume = PlayerPrefs.GetFloat("MUSIC_VOLUME"); 
            }
            if (PlayerPrefs.HasKey("PLAY_FOOTSTEPS"))
            {
				m_bplayFootsteps = (PlayerPrefs.GetInt("PLAY_FOOTSTEPS") == 1);
            }
		}
		
		if(PlayerPrefs.HasKey(Settings_Keys.PREVENT_COMBAT_ATTACKS.ToString())) 
		{ 
			m_bPreventCancelAttacksInCombat = (PlayerPrefs.GetInt(Settings_Keys.PREVENT_COMBAT_ATTACKS.ToString()) == 1);
		}
        if(PlayerPrefs.HasKey("INV_DELETE")) 
        { 
            m_bINVShowDeletePrompt = (PlayerPrefs.GetInt("INV_DELETE") == 1); 
        }
		if(PlayerPrefs.HasKey("INV_REPLACE")) 
        { 
			m_bINVShowReplacePrompt = (PlayerPrefs.GetInt("INV_REPLACE") == 1); 
		}
		if(PlayerPrefs.HasKey("INV_HELMET"))  
        { 
			m_bINVShowHelmet = (PlayerPrefs.GetInt("INV_HELMET") == 1); 
        }
		if(PlayerPrefs.HasKey("SHOP_BUY")) 
        { 
			m_bSHOPShowBuyPrompt = (PlayerPrefs.GetInt("SHOP_BUY") == 1); 
        }
		if(PlayerPrefs.HasKey("SHOP_SELL")) 
        { 
			m_bSHOPShowSellPrompt = (PlayerPrefs.GetInt("SHOP_SELL") == 1); 
        }
		if(PlayerPrefs.HasKey("SKILL_CONFIRM")) 
        { 
			m_bSKILLShowConfirmPrompt = (PlayerPrefs.GetInt("SKILL_CONFIRM") == 1); 
		}

		// Both distances are read back as stored, with no cap, and are not passed to the game
		// here.
		if(PlayerPrefs.HasKey("DRAW_DISTANCE")) 
		{ 
			m_drawDistance = PlayerPrefs.GetFloat("DRAW_DISTANCE"); 
		}
		if(PlayerPrefs.HasKey("DETAIL_DISTANCE")) 
		{ 
			m_detailDistance = PlayerPrefs.GetFloat("DETAIL_DISTANCE"); 
		}
		// Loaded without the CHATSCALE clamp, and the HUD is not rescaled; that happens only in
		// SetChatTextScale.
		if(PlayerPrefs.HasKey("CHAT_TEXT_SCALE")) 
		{ 
			m_chatTextScale = PlayerPrefs.GetFloat("CHAT_TEXT_SCALE");
		}
		if(PlayerPrefs.HasKey("LOW_MEMORY")) 
        { 
            m_bLowMemory = (PlayerPrefs.GetInt("LOW_MEMORY") == 1); 
        }
		if(PlayerPrefs.HasKey("PLAYER_IMPOSTORS")) 
        { 
			m_bPlayerImpostors = (PlayerPrefs.GetInt("PLAYER_IMPOSTORS") == 1); 
		}
		if(PlayerPrefs.HasKey("GRAPHIC_IMPOSTORS")) 
        { 
			m_bGraphicImpostors = (PlayerPrefs.GetInt("GRAPHIC_IMPOSTORS") == 1); 
        }
		if(PlayerPrefs.HasKey("DRAW_NAMES")) 
        { 
			m_bdrawNames = (PlayerPrefs.GetInt("DRAW_NAMES") == 1); 
        }
		if(PlayerPrefs.HasKey("DRAW_SYMBOLS")) 
        { 
			m_bdrawSymbols = (PlayerPrefs.GetInt("DRAW_SYMBOLS") == 1); 
		}

		if(PlayerPrefs.HasKey("OVERHEAD_TEXT")) 
        { 
			m_OverHeadTextSize = PlayerPrefs.GetFloat("OVERHEAD_TEXT"); //float for overhead text scale
		}

		if(PlayerPrefs.HasKey("DRAW_SHOUT")) 
		{ 
			m_bdrawShouts = (PlayerPrefs.GetInt("DRAW_SHOUT") == 1); 
		}
		if(PlayerPrefs.HasKey("AUTO_ATTACK")) 
		{ 
			m_autoAttack = (PlayerPrefs.GetInt("AUTO_ATTACK") == 1); 
		}
		if(PlayerPrefs.HasKey("PROFANITY_FILTER")) 
		{ 
			m_bprofanityFilter = (PlayerPrefs.GetInt("PROFANITY_FILTER") == 1); 
		}
		
		if(PlayerPrefs.HasKey("CAMERA_INVERT_Y")) 
		{ 
			m_bcameraInvertY = (PlayerPrefs.GetInt("CAMERA_INVERT_Y") == 1); 
		}
		if(PlayerPrefs.HasKey("CAMERA_INVERT_X")) 
		{ 
			m_bcameraInvertX = (PlayerPrefs.GetInt("CAMERA_INVERT_X") == 1); 
		}
		if(PlayerPrefs.HasKey("CAMERA_SENSITIVITY")) 
		{ 
			m_cameraSensitivity = PlayerPrefs.GetFloat("CAMERA_SENSITIVITY"); 
		}

		if(PlayerPrefs.HasKey("FACEBOOK_POST_LEVEL")) 
		{ 
			m_facebookPostForLevel = (PlayerPrefs.GetInt("FACEBOOK_POST_LEVEL") == 1); 
		}
		if(PlayerPrefs.HasKey("TWITTER_TWEET_LEVEL")) 
		{ 
			m_tweetForLevel = (PlayerPrefs.GetInt("TWITTER_TWEET_LEVEL") == 1); 
		}
				
		
		if(PlayerPrefs.HasKey("BEEN_TO_SOCIAL_NET_PAGE")) 
		{ 
			m_bbeenToSocialNetworking = (PlayerPrefs.GetInt("BEEN_TO_SOCIAL_NET_PAGE") == 1); 
		}

		if (PlayerPrefs.HasKey("INTRO_TUTORIAL_ON"))
		{
			m_bTutorialEnabled = (PlayerPrefs.GetInt("INTRO_TUTORIAL_ON") == 1);
		}
		
		if (PlayerPrefs.HasKey("FAST_LOGIN_TRANSITIONS"))
		{
			m_bFastLoginTransitions = (PlayerPrefs.GetInt("FAST_LOGIN_TRANSITIONS") == 1);
		}
		
		if (PlayerPrefs.HasKey("GUIDENCE_ARROW_ON"))
		{
			m_bGuidenceArrowEnabled = (PlayerPrefs.GetInt("GUIDENCE_ARROW_ON") == 1);
		}
		
		if (PlayerPrefs.HasKey("SECONDARY_ARROWS_ON"))
		{
			m_bSecondaryArrowEnabled = (PlayerPrefs.GetInt("SECONDARY_ARROWS_ON") == 1);
		}
		
		// Music volume is the only loaded float that is clamped: a stored 1.3 becomes 1 and -0.2
		// becomes 0.
		if (m_musicVolume > 1f)
		{
			m_musicVolume = 1f;
		}
		if (m_musicVolume < 0f)
		{
			m_musicVolume = 0f;
		}

		// When no game exists yet, this step is skipped and the camera AudioSource keeps its
		// current state. m_gameCamera itself is not null-checked.
		if (m_control.m_game != null)
        ((AudioSource) m_control.m_game.m_gameCamera.GetComponent<AudioSource>()).enabled = GetSoundOn();

		if (PlayerPrefs.HasKey("TWITTER_AUTHORISED"))
		{
			m_twitterAuthorised = (PlayerPrefs.GetInt("TWITTER_AUTHORISED") == 1);
		}

		// Each colour key found here replaces the default set by SetAllChatColorToDefault(true) in
		// init.
		if (PlayerPrefs.HasKey("GENERAL_CHAT_COLOR"))
		{
			m_generalChatColor = PlayerPrefs.GetString("GENERAL_CHAT_COLOR");
		}
		if (PlayerPrefs.HasKey("CLAN_CHAT_COLOR"))
		{
			m_clanChatColor = PlayerPrefs.GetString("CLAN_CHAT_COLOR");
		}
		if (PlayerPrefs.HasKey("GROUP_CHAT_COLOR"))
		{
			m_groupChatColor = PlayerPrefs.GetString("GROUP_CHAT_COLOR");
		}
		if (PlayerPrefs.HasKey("SHOUT_CHAT_COLOR"))
		{
			m_shoutChatColor = PlayerPrefs.GetString("SHOUT_CHAT_COLOR");
		}
		if (PlayerPrefs.HasKey("WHISPEROUTGOING_CHAT_COLOR"))
		{
			m_whisperOutgoingChatColor = PlayerPrefs.GetString("WHISPEROUTGOING_CHAT_COLOR");
		}
		if (PlayerPrefs.HasKey("WHISPERINCOMING_CHAT_COLOR"))
		{
			m_whisperIncomingChatColor = PlayerPrefs.GetString("WHISPERINCOMING_CHAT_COLOR");
		}
		if (PlayerPrefs.HasKey("SYSTEM_CHAT_COLOR"))
		{
			m_systemChatColor = PlayerPrefs.GetString("SYSTEM_CHAT_COLOR");
		}

		if (PlayerPrefs.HasKey("LAST_OPTIONS_MENU"))
		{
			m_lastOptionsMenu = PlayerPrefs.GetInt("LAST_OPTIONS_MENU");
		}
		if (PlayerPrefs.HasKey("SHOW_SYSTEM_CHAT"))
		{
			m_bShowSystemChat = (PlayerPrefs.GetInt("SHOW_SYSTEM_CHAT") == 1);
		}
		if (PlayerPrefs.HasKey("SHOW_GENERAL_CHAT"))
		{
			m_bShowGeneralChat = (PlayerPrefs.GetInt("SHOW_GENERAL_CHAT") == 1);
		}
		if (PlayerPrefs.HasKey("SHOW_CLAN_CHAT"))
		{
			m_bShowClanChat = (PlayerPrefs.GetInt("SHOW_CLAN_CHAT") == 1);
		}
		if (PlayerPrefs.HasKey("SHOW_GROUP_CHAT"))
		{
			m_bShowGroupChat = (PlayerPrefs.GetInt("SHOW_GROUP_CHAT") == 1);
		}
		if (PlayerPrefs.HasKey("SHOW_WHISPER_CHAT"))
		{
			m_bShowWhisperChat = (PlayerPrefs.GetInt("SHOW_WHISPER_CHAT") == 1);
		}

		if (PlayerPrefs.HasKey("PATCH_VERSION"))
		{
			this.m_currentPatchLevel = PlayerPrefs.GetInt("PATCH_VERSION");
		}

		if (PlayerPrefs.HasKey("SHOW_MAP_LIST"))
		{
			m_showMapList = (PlayerPrefs.GetInt("SHOW_MAP_LIST") == 1);
		}
		
		//Load up the password and username etc.
		LoadAccountData();
        
		CUtilities.logDebug("SETTINGS: Settings loaded.");
	}

	/// <summary>
	/// Loads the sorted inventory variables.
	/// This is called by the game class whenever a new game scene loads, because at this point it will know the players ID.
	/// </summary>
	/// <param name="playername">Player name.</param>
	/// <param name="worldID">World I.</param>
	public void LoadSortedInventoryVariables(string playername, int worldID)
	{
		// Any missing key leaves the field unchanged. Loading for a character with no saved sort
		// data therefore keeps the list and method from whichever character was loaded before.
		string keys = playername.ToUpper() + "_" + worldID + "_SORTED_INVENTORY_ID_LIST";
		if(PlayerPrefs.HasKey(keys)) 
		{ 
			this.m_strSortedInventoryIDList = PlayerPrefs.GetString(keys);
		}
		
		keys = playername.ToUpper() + "_" + worldID + "_SORT_INVENTORY_METHOD";
		if(PlayerPrefs.HasKey(keys)) 
		{ 
			this.m_iSortMethod = PlayerPrefs.GetInt(keys);
		}
		
		keys = playername.ToUpper() + "_" + worldID + "_SORTED_BANK_ID_LIST";
		if(PlayerPrefs.HasKey(keys)) 
		{ 
			this.m_strSortedBankIDList = PlayerPrefs.GetString(keys);
		}
		
		keys = playername.ToUpper() + "_" + worldID + "_SORT_BANK_METHOD";
		if(PlayerPrefs.HasKey(keys)) 
		{ 
			this.m_iSortBankMethod = PlayerPrefs.GetInt(keys);
		}
	}

	internal void LoadAccountData()
	{
		// if this is a new install, no user data has been set and we should insert a new record.
		if (!PlayerPrefs.HasKey("USER"))
		{
			SaveAccountData();
		}
		else
		{
			if (PlayerPrefs.HasKey("USER"))
			{
				string user = PlayerPrefs.GetString("USER");
				// The user name is assigned only when a value is returned; the same pattern guards
				// the password and the other string keys below.
				if (user != null)
					m_LastLoginUserName = user;
			}
			if (PlayerPrefs.HasKey("PASS"))
			{
				string pass = PlayerPrefs.GetString("PASS");
				if (pass != null)
					m_LastLoginPassword = pass;
			}
			if (PlayerPrefs.HasKey(Settings_Keys.GUEST_PASS.ToString()))
			{
				string aguestPass = PlayerPrefs.GetString(Settings_Keys.GUEST_PASS.ToString());
				if (aguestPass != null)
					m_guestPass = aguestPass;
			}
			if (PlayerPrefs.HasKey(Settings_Keys.GUEST_REGISTER_REQ.ToString()))
			{
				int registerReq = PlayerPrefs.GetInt(Settings_Keys.GUEST_REGISTER_REQ.ToString());
				// Only a stored 1 sets the flag; any other value leaves it at its current value,
				// which is false after construction.
				if (registerReq == 1)
					m_registerRequired = true;
			}
			if (PlayerPrefs.HasKey(Settings_Keys.LAST_LOGIN_TYPE.ToString()))
			{
				m_lastLoginType = PlayerPrefs.GetInt(Settings_Keys.LAST_LOGIN_TYPE.ToString());
			}
			if (PlayerPrefs.HasKey(Settings_Keys.OTHER_LOGIN_DISPLAY_NAME.ToString()))
			{
				string aLastLDisplay = PlayerPrefs.GetString(Settings_Keys.OTHER_LOGIN_DISPLAY_NAME.ToString());
				if (aLastLDisplay != null)
					m_lastOtherLoginDisplay = aLastLDisplay;
			}
			if (PlayerPrefs.HasKey(Settings_Keys.OTHER_LOGIN_ID.ToString()))
			{
				string aLastLLogin = PlayerPrefs.GetString(Settings_Keys.OTHER_LOGIN_ID.ToString());
				if (aLastLLogin != null)
					m_lastOtherLogin = aLastLLogin;
			}

			if (PlayerPrefs.HasKey("WORLD_ID"))
			{
				this.m_lastSelectedWorldID = PlayerPrefs.GetInt("WORLD_ID");
			}
			if (PlayerPrefs.HasKey("CHAR_ID"))
			{
				this.m_lastSelectedCharacterID = PlayerPrefs.GetInt("CHAR_ID");
			}
			if (PlayerPrefs.HasKey("SAVE_PASS"))
			{
				// Like the other booleans, only 1 counts as true. A saved 0 turns off password
				// saving, and SaveAccountData then stops storing the in-memory password.
				this.m_savePassword = (PlayerPrefs.GetInt("SAVE_PASS") == 1);
			}
		}
	}
	
	internal void SaveAccountData()
	{
        PlayerPrefs.SetInt("SAVED", 1);
        
        // USER is written on every call, even when the name is empty, which is what
        // LoadAccountData uses to recognise an existing install.
        PlayerPrefs.SetString("USER", m_LastLoginUserName);
        
		// When password saving is off, the in-memory m_LastLoginPassword is not written; PASS is
		// set from null instead.
		if (!m_savePassword)
        {
			PlayerPrefs.SetString("PASS", null);
		}
        else
		{
			PlayerPrefs.SetString("PASS", m_LastLoginPassword);
		}
		PlayerPrefs.SetString(Settings_Keys.GUEST_PASS.ToString(), m_guestPass);
		int registerREQ = 0;
		if (m_registerRequired)
			registerREQ = 1;
		PlayerPrefs.SetInt(Settings_Keys.GUEST_REGISTER_REQ.ToString(), registerREQ);
		PlayerPrefs.SetString(Settings_Keys.OTHER_LOGIN_ID.ToString(), m_lastOtherLogin);
		PlayerPrefs.SetString(Settings_Keys.OTHER_LOGIN_DISPLAY_NAME.ToString(), m_lastOtherLoginDisplay);
		PlayerPrefs.SetInt(Settings_Keys.LAST_LOGIN_TYPE.ToString(), m_lastLoginType);

		PlayerPrefs.SetInt("WORLD_ID", m_lastSelectedWorldID);
        PlayerPrefs.SetInt("CHAR_ID", m_lastSelectedCharacterID);
        PlayerPrefs.SetInt("SAVE_PASS", m_savePassword ? 1 : 0);
        // Stored with DateTime.ToString(), whose format depends on the current culture; no code in
        // this class parses it back.
        PlayerPrefs.SetString("TAC_ACCEPT",m_lastTACAccept.ToString());
        
        //ensure e variables are actually saved to disk
        PlayerPrefs.Save();

        CUtilities.logDebug("Settings Saved");
	}
	
	#region accesors
	
	public float GetDrawDistance()
	{
		return this.m_drawDistance;
	}
	
	public float GetDetailDistance()
	{
        return this.m_detailDistance;
	}

	public float GetChatTextScale()
	{
		return this.m_chatTextScale;
	}

	public int GetPatchVersion()
	{
		return this.m_currentPatchLevel;
	}

	public void SetPatchVersion(int newPatchVersion)
	{
		this.m_currentPatchLevel = newPatchVersion;
		SaveSettings();
	}
	
	public void SetDrawDistance(float in_distance)
	{
		// Inputs above 1 are cut to 1, but nothing is raised: -1 stays -1. The running game
		// receives both current distances, and the key is written without a flush.
		if (in_distance > DRAWDISTANCE_MAX) in_distance = DRAWDISTANCE_MAX;
		this.m_drawDistance = in_distance;
        if (this.m_control.m_game != null)
        this.m_control.m_game.setDrawDistance(this.m_drawDistance, this.m_detailDistance);
		PlayerPrefs.SetFloat("DRAW_DISTANCE", this.m_drawDistance);
	}
	
	public void SetDetailDistance(float in_distance)
	{
		// Same cap as SetDrawDistance. The game is given the current draw distance together with
		// the new detail distance.
		if (in_distance > DRAWDISTANCE_MAX) in_distance = DRAWDISTANCE_MAX;
		this.m_detailDistance = in_distance;
        if (this.m_control.m_game != null)
		this.m_control.m_game.setDrawDistance(this.m_drawDistance, this.m_detailDistance);
		PlayerPrefs.SetFloat("DETAIL_DISTANCE", this.m_detailDistance);
	}
	
	public void SetChatTextScale(float in_scale)
	{
        // Inputs below the minimum become 1.5 rather than 1.0 before the clamp, so 0.66 gives 1.5,
        // 3.0 gives 2.2 and 1.8 stays 1.8.
        if (in_scale < CHATSCALE_MIN)
        {
            // Use default min on 1.5f.
            in_scale = 1.5f;
        }
		in_scale = Mathf.Clamp(in_scale, CHATSCALE_MIN, CHATSCALE_MAX);
		this.m_chatTextScale = in_scale;
		PlayerPrefs.SetFloat("CHAT_TEXT_SCALE", this.m_chatTextScale);
		// The scale is applied uniformly to the floating-text root, chat root and chat input.
		// CGame.Instance itself is not null-checked.
		if (CGame.Instance.gameHUD != null)
        {
			CGame.Instance.gameHUD.m_SwitchHud.m_lblFloatingTextRoot.transform.localScale = new Vector3(m_chatTextScale, m_chatTextScale, m_chatTextScale);
			CGame.Instance.gameHUD.m_SwitchHud.m_chatRoot.transform.localScale = new Vector3(m_chatTextScale, m_chatTextScale, m_chatTextScale);
			CGame.Instance.gameHUD.m_SwitchHud.chatInput.transform.localScale = new Vector3(m_chatTextScale, m_chatTextScale, m_chatTextScale);
			Debug.Log("scaling chat in GameSettings");
		}
	}

	public bool GetSoundOn()
	{
		return this.m_bSoundOn;
	}

	public void SetSoundOn(bool in_bool)
	{
		this.m_bSoundOn = in_bool;
		// Turning sound on reloads the sound files through the controller's SoundManager before
		// environment audio is switched; turning it off skips the reload.
		if (this.m_bSoundOn)
		{
			m_control.SoundManager.ReadSoundFiles();
		}
        
        CGame.Instance.SwitchEnvironmentAudio(this.m_bSoundOn);
        
        //save settings
        SaveSettings();
		
		this.m_bSoundChanged = true;
	}

	public bool GetMusicOn()
	{
		return this.m_bMusicOn;
	}

	public void SetMusicOn(bool in_bool)
	{
		// The field and the music event change only when the value differs and a controller
		// exists. In any other case the field is left as it is, but the settings are still saved.
		if (this.m_bMusicOn != in_bool && m_control != null)
		{
			this.m_bMusicOn = in_bool;
			IEvent theEvent = null;
			if (m_bMusicOn)
			{
				// Turning music on queues a PlayMusic event carrying the controller's area music
				// info; turning it off queues StopMusic with no info.
				MusicInfo theInfo = m_control.GetMusicInfo(MusicSituation.Area);
				theEvent = m_control.GetCHEvent(CelticHeroesEvent.PlayMusic, theInfo);
			}
			else
			{
				theEvent = m_control.GetCHEvent(CelticHeroesEvent.StopMusic, null);
			}
			
			EventManager.Instance.QueueEvent(theEvent);
		}
		SaveSettings();
	}

	public bool GetPlayFootsteps()
	{
		return this.m_bplayFootsteps;
	}

	public void SetPlayFootsteps(bool in_bool)
	{
		this.m_bplayFootsteps = in_bool;
		SaveSettings();
	}

	public float GetMusicVolume()
	{
		return this.m_musicVolume;
	}

	public void SetMusicVolume(float newVal)
	{
		// Clamped to 0 to 1, so 1.4 becomes 1. The SoundManager is told only when the clamped
		// value differs from the current one, but the field is always assigned and saved.
		if (newVal > 1) { newVal = 1; }
		if (newVal < 0) { newVal = 0; }
		if (this.m_musicVolume != newVal)
		{ 
			if (this.m_control != null && m_control.SoundManager != null)
			m_control.SoundManager.SetVolume(newVal);
		}
		this.m_musicVolume = newVal;
		SaveSettings();
	}
	
	public bool GetINVShowHelmet()
	{
		return this.m_bINVShowHelmet;
	}

	public void SetINVShowHelmet(bool in_showHelmet)
	{
		this.m_bINVShowHelmet = in_showHelmet;
		SaveSettings();
	}

	public bool GetINVShowReplacePrompt()
	{
		return this.m_bINVShowReplacePrompt;
	}

	public void SetINVShowReplacePrompt(bool in_showReplace)
	{
		this.m_bINVShowReplacePrompt = in_showReplace;
		SaveSettings();
	}

	public bool GetINVShowDeletePrompt()
	{
		return this.m_bINVShowDeletePrompt;
	}

	public void SetINVShowDeletePrompt(bool in_showDelete)
	{
		this.m_bINVShowDeletePrompt = in_showDelete;
		SaveSettings();
	}

	public bool GetSKILLShowConfirmPrompt()
	{
		return this.m_bSKILLShowConfirmPrompt;
	}

	public void SetSKILLShowConfirmPrompt(bool in_val)
	{
		this.m_bSKILLShowConfirmPrompt = in_val;
		SaveSettings();
	}

	public bool GetSHOPShowBuyPrompt()
	{
		return this.m_bSHOPShowBuyPrompt;
	}

	public void SetSHOPShowBuyPrompt(bool in_val)
	{
		this.m_bSHOPShowBuyPrompt = in_val;
		SaveSettings();
	}
	
	public bool GetSHOPShowSellPrompt()
	{
		return this.m_bSHOPShowSellPrompt;
	}

	public void SetSHOPShowSellPrompt(bool in_val)
	{
		this.m_bSHOPShowSellPrompt = in_val;
		SaveSettings();
	}

	public bool GetShowHelpOverlay()
	{
		return this.m_bShowHelpOverlay;
	}

	public void SetShowHelpOverlay(bool in_val)
	{
		this.m_bShowHelpOverlay = in_val;
		SaveSettings();
	}
	
	public bool GetPreventCancelAttackInCombat()
	{
		return this.m_bPreventCancelAttacksInCombat;
	}

	public void SetPreventCancelAttackInCombat(bool in_val)
	{
		this.m_bPreventCancelAttacksInCombat= in_val;
		SaveSettings();
	}

	public bool GetLowMemory()
	{
        // With the controller's low-end test flag set and the platform Android or the macOS
        // editor, this returns true whatever is stored. The two impostor getters below follow the
        // same rule.
        if (m_control.m_testLowEndInEditor)
        {
            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.OSXEditor)
            {
                return true;
            }
        }
		return this.m_bLowMemory;
	}

	public void SetLowMemory(bool in_val)
	{
		this.m_bLowMemory = in_val;
		SaveSettings();
	}
	
	public bool GetPlayerImpostors()
	{
        if (m_control.m_testLowEndInEditor)
        {
            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.OSXEditor)
            {
                return true;
            }
        }
		return this.m_bPlayerImpostors;
	}

	public void SetPlayerImpostors(bool in_val)
	{
		this.m_bPlayerImpostors = in_val;
		SaveSettings();
	}
	
	public bool GetGraphicImpostors()
	{
        if (m_control.m_testLowEndInEditor)
        {
            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.OSXEditor)
            {
                return true;
            }
        }
		return this.m_bGraphicImpostors;
	}

	public void SetGraphicImpostors(bool in_val)
	{
		this.m_bGraphicImpostors = in_val;
		SaveSettings();
	}
	
	public bool GetShowNames()
	{
		return this.m_bdrawNames;
	}

	public void SetShowNames(bool newVal)
	{
		this.m_bdrawNames = newVal;
		SaveSettings();
	}

	public bool GetShowSymbols()
	{
		return this.m_bdrawSymbols;
	}

	public void SetShowSymbols(bool newVal)
	{
		this.m_bdrawSymbols = newVal;
		SaveSettings();
	}
	
	public bool GetAutoAttack()
	{
		return this.m_autoAttack;
	}

	public void SetAutoAttack(bool newVal)
	{
		this.m_autoAttack = newVal;
		SaveSettings();
	}
	
	public bool GetCameraInvertY()
	{
		return this.m_bcameraInvertY;
	}

	public void SetCameraInvertY(bool newVal)
	{
		this.m_bcameraInvertY = newVal;
		SaveSettings();
	}
	
	public bool GetCameraInvertX()
	{
		return this.m_bcameraInvertX;
	}

	public void SetCameraInvertX(bool newVal)
	{
		this.m_bcameraInvertX = newVal;
		SaveSettings();
	}
	
	public float GetCameraSensitivity()
	{
		return this.m_cameraSensitivity;
	}

	public void SetCameraSensitivity(float newVal)
	{
		// Values below 0.001, including 0 and negatives, become 0.001; there is no upper limit.
		if (newVal < 0.001f) { newVal = 0.001f; }
		this.m_cameraSensitivity = newVal;
		SaveSettings();
	}

	public bool GetTutorialEnabled()
	{
		return this.m_bTutorialEnabled;
	}

	public void SetTutorialEnabled(bool enable)
	{
		this.m_bTutorialEnabled = enable;
		SaveSettings();
	}
	
	public bool GetGuidenceArrowEnabled()
	{
		return this.m_bGuidenceArrowEnabled;
	}
	
	public bool GetSecondaryArrowEnabled()
	{
		return this.m_bSecondaryArrowEnabled;
	}

	public void SetGuidenceArrowEnabled(bool enable)
	{
		this.m_bGuidenceArrowEnabled = enable;
		SaveSettings();
	}
	
	public void SetSecondaryArrowsEnabled(bool enable)
	{
		this.m_bSecondaryArrowEnabled = enable;
		SaveSettings();
	}

	public bool GetProfanityFilter()
	{
		return this.m_bprofanityFilter;
	}

	public void SetProfanityFilter(bool newVal)
	{
		this.m_bprofanityFilter = newVal;
		SaveSettings();
	}
	
	public bool GetDrawShouts()
	{
		return this.m_bdrawShouts;
	}

	public void SetDrawShouts(bool newVal)
	{
		this.m_bdrawShouts = newVal;
		// Queues ChatChannelSettingChanged before saving, just as the chat visibility setters
		// below do.
		GameEventManager.instance.QueueGameEvent(new GameEvent(GameEventType.ChatChannelSettingChanged, null));
		SaveSettings();
	}

	public bool GetShowSystemChat()
	{
		return this.m_bShowSystemChat;
	}

	public void SetShowSystemChat(bool newVal)
	{
		// The chat visibility setters queue ChatChannelSettingChanged and write only their own
		// key, with no SaveSettings call and no flush.
		this.m_bShowSystemChat = newVal;
		GameEventManager.instance.QueueGameEvent(new GameEvent(GameEventType.ChatChannelSettingChanged, null));
		PlayerPrefs.SetInt("SHOW_SYSTEM_CHAT", this.m_bShowSystemChat ? 1 : 0);
	}
	
	public bool GetShowClanChat()
	{
		return this.m_bShowClanChat;
	}

	public void SetShowClanChat(bool newVal)
	{
		this.m_bShowClanChat = newVal;
		GameEventManager.instance.QueueGameEvent(new GameEvent(GameEventType.ChatChannelSettingChanged, null));
		PlayerPrefs.SetInt("SHOW_CLAN_CHAT", this.m_bShowClanChat ? 1 : 0);
	}
	
	public bool GetShowGroupChat()
	{
		return this.m_bShowGroupChat;
	}

	public void SetShowGroupChat(bool newVal)
	{
		this.m_bShowGroupChat = newVal;
		GameEventManager.instance.QueueGameEvent(new GameEvent(GameEventType.ChatChannelSettingChanged, null));
		PlayerPrefs.SetInt("SHOW_GROUP_CHAT", this.m_bShowGroupChat ? 1 : 0);
	}
	
	public bool GetShowGeneralChat()
	{
		return this.m_bShowGeneralChat;
	}

	public void SetShowGeneralChat(bool newVal)
	{
		this.m_bShowGeneralChat = newVal;
		GameEventManager.instance.QueueGameEvent(new GameEvent(GameEventType.ChatChannelSettingChanged, null));
		PlayerPrefs.SetInt("SHOW_GENERAL_CHAT", this.m_bShowGeneralChat ? 1 : 0);
	}
	
	public bool GetShowWhisperChat()
	{
		return this.m_bShowWhisperChat;
	}

	public void SetShowWhisperChat(bool newVal)
	{
		this.m_bShowWhisperChat = newVal;
		GameEventManager.instance.QueueGameEvent(new GameEvent(GameEventType.ChatChannelSettingChanged, null));
		PlayerPrefs.SetInt("SHOW_WHISPER_CHAT", this.m_bShowWhisperChat ? 1 : 0);
	}
	
	public float GetOverHeadTextScale()
	{
		return this.m_OverHeadTextSize;
	}

	public void SetOverHeadTextScale(float newVal)
	{
		// Clamped to 0 to 1 before saving, so 1.2 becomes 1 and -0.5 becomes 0.
		if (newVal > 1) { newVal = 1; }
		if (newVal < 0) { newVal = 0; }
		this.m_OverHeadTextSize = newVal;
		SaveSettings();
	}

	public void SetAllChatColorToDefault(bool isStartUp)
	{
		// The same default strings are used at startup and on a reset. The bracketed strings are
		// kept as they are and returned unchanged by the colour getters.
		this.m_generalChatColor = "[FFFF80]";
		this.m_clanChatColor  = "[00B2FF]";
		this.m_groupChatColor = "[00FF00]";
		this.m_shoutChatColor = "[FF0000]";
		this.m_whisperOutgoingChatColor  = "[B200FF]";
		this.m_whisperIncomingChatColor = "[B200FF]";
		this.m_systemChatColor = "[FFFFFF]";
		
		// On a reset after startup, the defaults are written over any saved colours and
		// ChatColorSettingChanged is queued once for all seven.
		if(!isStartUp)
		{
			PlayerPrefs.SetString("GENERAL_CHAT_COLOR", this.m_generalChatColor);
			PlayerPrefs.SetString("CLAN_CHAT_COLOR", this.m_clanChatColor);
			PlayerPrefs.SetString("GROUP_CHAT_COLOR", this.m_groupChatColor);
			PlayerPrefs.SetString("SHOUT_CHAT_COLOR", this.m_shoutChatColor);
			PlayerPrefs.SetString("WHISPEROUTGOING_CHAT_COLOR", this.m_whisperOutgoingChatColor);
			PlayerPrefs.SetString("WHISPERINCOMING_CHAT_COLOR", this.m_whisperIncomingChatColor);
			PlayerPrefs.SetString("SYSTEM_CHAT_COLOR", this.m_systemChatColor);
			
			GameEventManager.instance.QueueGameEvent(new GameEvent(GameEventType.ChatColorSettingChanged, null));
		}
	}


	public void SetGeneralChatColor(Color newColor)
	{
		// Stores the string returned by CUtilities.ColorToRGB and queues ChatColorSettingChanged
		// before writing the key. The other colour setters follow the same pattern, with no flush.
		this.m_generalChatColor = CUtilities.ColorToRGB(newColor);
		
		GameEventManager.instance.QueueGameEvent(new GameEvent(GameEventType.ChatColorSettingChanged, null));
		PlayerPrefs.SetString("GENERAL_CHAT_COLOR", this.m_generalChatColor);
	}

	public string GetGeneralChatColor()
	{
		return this.m_generalChatColor;
	}
	
	public void SetClanChatColor(Color newColor)
	{
		this.m_clanChatColor = CUtilities.ColorToRGB(newColor);
		
		GameEventManager.instance.QueueGameEvent(new GameEvent(GameEventType.ChatColorSettingChanged, null));
		PlayerPrefs.SetString("CLAN_CHAT_COLOR", this.m_clanChatColor);
	}
	
	public string GetClanChatColor()
	{
		return this.m_clanChatColor;
	}

	public void SetGroupChatColor(Color newColor)
	{
		this.m_groupChatColor = CUtilities.ColorToRGB(newColor);
		
		GameEventManager.instance.QueueGameEvent(new GameEvent(GameEventType.ChatColorSettingChanged, null));
		PlayerPrefs.SetString("GROUP_CHAT_COLOR", this.m_groupChatColor);
	}

	public string GetGroupChatColor()
	{
		return this.m_groupChatColor;
	}

	public void SetShoutChatColor(Color newColor)
	{
		this.m_shoutChatColor = CUtilities.ColorToRGB(newColor);
		
		GameEventManager.instance.QueueGameEvent(new GameEvent(GameEventType.ChatColorSettingChanged, null));
		PlayerPrefs.SetString("SHOUT_CHAT_COLOR", this.m_shoutChatColor);
	}

	public string GetShoutChatColor()
	{
		return this.m_shoutChatColor;
	}

	public void SetWhisperOutgoingChatColor(Color newColor)
	{
		this.m_whisperOutgoingChatColor = CUtilities.ColorToRGB(newColor);
		
		GameEventManager.instance.QueueGameEvent(new GameEvent(GameEventType.ChatColorSettingChanged, null));
		PlayerPrefs.SetString("WHISPEROUTGOING_CHAT_COLOR", this.m_whisperOutgoingChatColor);
	}

	public string GetWhisperOutgoingChatColor()
	{
		return this.m_whisperOutgoingChatColor;
	}

	public void SetWhisperIncomingChatColor(Color newColor)
	{
		this.m_whisperIncomingChatColor = CUtilities.ColorToRGB(newColor);
		
		GameEventManager.instance.QueueGameEvent(new GameEvent(GameEventType.ChatColorSettingChanged, null));
		PlayerPrefs.SetString("WHISPERINCOMING_CHAT_COLOR", this.m_whisperIncomingChatColor);
	}

	public string GetWhisperIncomingChatColor()
	{
		return this.m_whisperIncomingChatColor;
	}

	public void SetSystemChatColor(Color newColor)
	{
		this.m_systemChatColor = CUtilities.ColorToRGB(newColor);
		
		GameEventManager.instance.QueueGameEvent(new GameEvent(GameEventType.ChatColorSettingChanged, null));
		PlayerPrefs.SetString("SYSTEM_CHAT_COLOR", this.m_systemChatColor);
	}

	public string GetSystemChatColor()
	{
		return this.m_systemChatColor;
	}

	public bool GetFacebookPostLevel()
	{
		return this.m_facebookPostForLevel;
	}

	public void SetFacebookPostLevel(bool newVal)
	{
		this.m_facebookPostForLevel = newVal;
		SaveSettings();
	}
	
	public bool GetTweetLevel()
	{
		return this.m_tweetForLevel;
	}

	public void SetTweetLevel(bool newVal)
	{
		this.m_tweetForLevel = newVal;
		SaveSettings();
	}
	
	public void SetBeenToSocialNetworking(bool newVal)
	{
		// Saves only when the value actually changes, so repeated calls with the same value write
		// nothing.
		if (this.m_bbeenToSocialNetworking != newVal)
		{
			this.m_bbeenToSocialNetworking = newVal;
			SaveSettings();
		}
	}
	
	public bool GetBeenToSocialNetworking()
	{
		return this.m_bbeenToSocialNetworking;
	}
	
	public string GetLastLoginUserName()
	{
		return this.m_LastLoginUserName;
	}

	public void SetLastLoginUserName(string newVal)
	{
		this.m_LastLoginUserName = newVal;
		SaveSettings();
	}
	
	public string GetLastLoginPassword()
	{
		return this.m_LastLoginPassword;
	}

	public void SetLastLoginPassword(string newVal)
	{
		// Not saved here. The password reaches PlayerPrefs at the next SaveSettings or
		// SaveAccountData call, and only while m_savePassword is true.
		this.m_LastLoginPassword = newVal;
	}
	
	public int GetLastSelectedWorldID()
	{
		return this.m_lastSelectedWorldID;
	}

	public void SetLastSelectedWorldID(int newVal)
	{
		this.m_lastSelectedWorldID = newVal;
		SaveSettings();
	}

	public string GetGuestPass()
	{
		return this.m_guestPass;
	}

	public void SetGuestPass(string newVal)
	{
		this.m_guestPass = newVal;
		SaveSettings();
	}

	public bool GetGuestRegisterRequired()
	{
		return this.m_registerRequired;
	}

	public void SetGuestRegisterRequired(bool newVal)
	{
		m_registerRequired = newVal;
		SaveSettings();
	}

	public int GetLastLoginType()
	{
		return this.m_lastLoginType;
	}

	public void SetLastLoginType(int newVal)
	{
		this.m_lastLoginType = newVal;
		SaveSettings();
	}

	internal string GetLastUsername()
	{
		// Picks the stored identity for the last login type: the other-login ID for Facebook, the
		// user name for Normal, the guest value for Guest. Any other value returns an empty
		// string.
		switch ((Registration_Type)m_lastLoginType)
		{
			case Registration_Type.Facebook:
				return this.m_lastOtherLogin;

			case Registration_Type.Normal:
				return this.m_LastLoginUserName;

			case Registration_Type.Guest:
				return this.m_guestPass;
		}
		return string.Empty;
	}

	public string GetLastLastOtherLogin()
	{
		return this.m_lastOtherLogin;
	}

	public void SetLastOtherLogin(string newVal)
	{
		this.m_lastOtherLogin = newVal;
		SaveSettings();
	}
	public string GetLastLastOtherDisplay()
	{
		return this.m_lastOtherLoginDisplay;
	}

	public void SetLastOtherDisplay(string newVal)
	{
		m_lastOtherLoginDisplay = newVal;
		SaveSettings();
	}

	public int GetLastSelectedCharacterID()
	{
		return this.m_lastSelectedCharacterID;
	}

	public void SetLastSelectedCharacterID(int newVal)
	{
		this.m_lastSelectedCharacterID = newVal;
		SaveSettings();
	}
	
	public bool GetSavePassword()
	{
		return this.m_savePassword;
	}

	public void SetSavePassword(bool newVal)
	{
		this.m_savePassword = newVal;
		SaveSettings();
	}
	
	public DateTime GetLastTACAccept()
	{
		return this.m_lastTACAccept;
	}

	public string GetAppStoreValue(string key)
	{
		// Reads any PlayerPrefs key directly; Unity returns an empty string when the key does not
		// exist.
		return PlayerPrefs.GetString(key);
	}

	public void SetAppStoreValue(string key, string value)
	{
		// Writes the key directly, outside the settings fields, without calling PlayerPrefs.Save.
		PlayerPrefs.SetString(key, value);
	}
	
	public void SetLastTACAccept(DateTime newData)
	{
		// Changes only the field; SaveAccountData writes it the next time it runs.
		this.m_lastTACAccept = newData;
	}

	public bool GetAccountActuallyRegistered()
	{
		return this.m_accountActuallyRegistered;
	}

	public void SetAccountActuallyRegistered(bool newVal)
	{
		this.m_accountActuallyRegistered = newVal;
		SaveSettings();
	}

	public bool GetEmailNotifications()
	{
		return this.m_emailNotifications;
	}

	public void SetEmailNotifications(bool newVal, bool updateServer)
	{
		// Not stored in PlayerPrefs. The field is assigned before SendSettingInfo runs, and
		// passing false only updates the local value.
		this.m_emailNotifications = newVal;
		if (updateServer)
		{
			m_control.m_networkManager.SendSettingInfo();
		}
	}

	internal bool GetDeviceNotifications()
	{
		return this.m_deviceNotifications;
	}
	
	internal void SetDeviceNotifications(bool newVal, bool updateServer)
	{
		// Same behaviour as SetEmailNotifications: a local field only, with the network manager
		// called only when updateServer is true.
		this.m_deviceNotifications = newVal;
		if (updateServer)
		{
			m_control.m_networkManager.SendSettingInfo();
		}
	}

	internal int GetSortInventoryMethod()
	{
		return this.m_iSortMethod;
	}
	
	internal void SetSortInventoryMethod(int newVal)
	{
		this.m_iSortMethod = newVal;
		// Saves under the current player's name and the last selected world ID, so CGame.ThePlayer
		// and its CharacterData must already exist.
		SaveSortedInventoryMethod(CGame.ThePlayer.CharacterData.GetName(), GetLastSelectedWorldID());
	}

	internal string GetSortedInventoryIDList()
	{
		return this.m_strSortedInventoryIDList;
	}
	
	internal void SetSortedInventoryIDList(CInventory sortedInventory)
	{
		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		
		// Joins the template IDs in list order with commas and no trailing comma. IDs 12, 7 and 40
		// give "12,7,40"; an empty inventory gives an empty string.
		for(int i = 0; i < sortedInventory.m_InventoryItems.Count; i++)
		{
			sb.Append(sortedInventory.m_InventoryItems[i].GetTemplateID());
			
			if (i != sortedInventory.m_InventoryItems.Count - 1)
			{
				sb.Append(",");
			}
		}
		
		this.m_strSortedInventoryIDList = sb.ToString();
		SaveSortedInventoryIDList(CGame.ThePlayer.CharacterData.GetName(), GetLastSelectedWorldID());
	}

	internal int GetSortBankMethod()
	{
		return this.m_iSortBankMethod;
	}
	
	internal void SetSortBankMethod(int newVal)
	{
		this.m_iSortBankMethod = newVal;
		// Keyed by the current player's name and last selected world, like SetSortInventoryMethod.
		SaveSortedBankMethod(CGame.ThePlayer.CharacterData.GetName(), GetLastSelectedWorldID());
	}
	
	internal string GetSortedBankIDList()
	{
		return this.m_strSortedBankIDList;
	}
	
	internal void SetSortedBankIDList(CInventory sortedBank)
	{
		System.Text.StringBuilder sb = new System.Text.StringBuilder();
		
		// Builds the bank list the same way as the inventory list; one item with ID 5 gives "5".
		for(int i = 0; i < sortedBank.m_InventoryItems.Count; i++)
		{
			sb.Append(sortedBank.m_InventoryItems[i].GetTemplateID());
			
			if (i != sortedBank.m_InventoryItems.Count - 1)
			{
				sb.Append(",");
			}
		}
		
		this.m_strSortedBankIDList = sb.ToString();
		SaveSortedBankIDList(CGame.ThePlayer.CharacterData.GetName(), GetLastSelectedWorldID());
	}

	internal int GetLastOptionsMenu()
	{
		return this.m_lastOptionsMenu;
	}
	
	internal void SetLastOptionsMenu(int lastOption)
	{
		this.m_lastOptionsMenu = lastOption;
		// Writes only its own key without a flush; LoadSettings reads it back at the next start.
		PlayerPrefs.SetInt("LAST_OPTIONS_MENU", this.m_lastOptionsMenu);
	}

	internal bool GetFastLoginTransitions()
	{
		return this.m_bFastLoginTransitions;
	}
	internal void SetFastLoginTransitions(bool isFast)
	{
		this.m_bFastLoginTransitions = isFast;
		// LoadSettings reads FAST_LOGIN_TRANSITIONS back, but SaveSettings does not write it; only
		// this setter stores it.
		PlayerPrefs.SetInt("FAST_LOGIN_TRANSITIONS", this.m_bFastLoginTransitions ? 1 : 0);
	}

	internal bool GetShowMapList()
	{
		return this.m_showMapList;
	}

	internal void SetShowMapList(bool value)
	{
		this.m_showMapList = value;
		// Written only here, without a flush; LoadSettings reads SHOW_MAP_LIST when the key
		// exists.
		PlayerPrefs.SetInt("SHOW_MAP_LIST", this.m_showMapList ? 1 : 0);
	}
	#endregion
}
