/*
 * CGame is the singleton MonoBehaviour that holds the in-game state: the mob, player and social
 * lists, references to the UI pages, camera settings and the per-frame game loop. Awake publishes
 * the instance, finds the controller and scene roots, keeps them alive across scene loads and
 * creates a placeholder player. Start then builds the managers and reads game_config.txt, in that
 * order. The lowercase update runs only when something calls it, and hands control to updateGame.
 * updateGame clamps the tick and streams queued characters in a few per frame, then updates the
 * player, camera and NPCs, re-sorts the distance lists, culls renderers through a quadtree and
 * creates or removes collectables by distance.
 */
using UnityEngine;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using CelticHeroesGUI;
using Lidgren.Network;
using Assets.Engine.Enums;
using Assets.Main.Script;
using Assets.Main.SkillsPage;
using Assets.Main.TokenVendors;
using Assets.Main.HUD;
using Assets.Main.Tutorial;

internal partial class CGame : MonoBehaviour, IGameEventListener
{
    /// <summary>
    /// Full mob objects. SortMobs orders this list by each mob's basic NPC m_currentDistance,
    /// nearest first.
    /// </summary>
    private List<CNonPlayerCharacter> m_theMobs = new List<CNonPlayerCharacter>();
    private List<CBasicNPC>       m_basicMobs = new List<CBasicNPC>();        // Used for displaying an easily accessible list of VISIBLE mobs in mobs in range UI (in game)
    /// <summary>
    /// Mobs waiting to be built. updateGame dequeues at most CHARACTERS_TO_LOAD_PER_FRAME of these
    /// each frame and links the built mob back through m_mobData only when CreateMob returns
    /// non-null.
    /// </summary>
    internal Queue<CBasicNPC> m_mobsToLoad = new Queue<CBasicNPC>();
    /// <summary>
    /// Players waiting to be built. Each one dequeued in updateGame gets its m_FullCharacter and is
    /// marked visible, whatever CreateOtherPlayerCharacter returns.
    /// </summary>
    internal Queue<CBasicPC> m_playersToLoad = new Queue<CBasicPC>();
    private List<COtherPlayerCharacter>    m_otherPlayers = new List<COtherPlayerCharacter>();
    private List<CSocialPlayerCharacter>   m_partyMembers = new List<CSocialPlayerCharacter>();    // Used for displaying an easily accessible list of party members in social list UI (in game)
    
    /// <summary>
    /// Awake fills m_pending with this many false entries.
    /// </summary>
    private const int NUM_PENDS = 4;  // The number of GUI Actions that need to complete before we allow the level to load again. GUI maintenance. 

    private const int HW_COMBAT_MUSIC_TIME_OUT = 20;
    private const int HW_COMBAT_MUSIC_COUNT_IN = 20;
    private const float HW_C_GAME_HIGH_PLAYER_MIN_RANGE = 10f;
    private const float HW_C_GAME_HIGH_PLAYER_MAX_RANGE = 45f;
    private const float HW_C_GAME_HIGH_MOB_MIN_RANGE = 10f;
    private const float HW_C_GAME_HIGH_MOB_MAX_RANGE = 45f;
    /// <summary>
    /// Awake copies this into both ...VisibleDistanceSQR fields. Read as a squared distance, 1600
    /// is 40 units.
    /// </summary>
    private const float HW_C_GAME_CHARACTER_MIN_DELETION_VAL = 1600f;
    private const float HW_C_GAME_CHARACTER_MAX_DELETION_VAL = 3600f;
    /// <summary>
    /// Seconds between sorts. Because updateGame sorts the mob list and the PC list in turn, each
    /// list is re-sorted about every 1.0 s.
    /// </summary>
    private const float m_sortInterval = 0.5f;
    private const float DEFAULT_FADE_RANGE = 10f;
    /// <summary>
    /// Starting value of m_currentZoom, set both where the field is declared and again in Awake.
    /// </summary>
    private const float DEFAULT_MAX_ZOOM = 4.2f;
    private const float shadowTransitionSpeed = 0.5f;
    
    /// <summary>
    /// Assigned in Awake. The static accessors below read it without a null check, so they throw if
    /// used before Awake runs.
    /// </summary>
    public static CGame Instance = null;
	
    #region Damn monodevelop won't show these members in the editor
    [SerializeField]
    internal Transform m_gameCameraHolder;
    [SerializeField]
    internal Camera m_gameCamera;
    [SerializeField]
    private CharacterController m_cameraController;
	
    [SerializeField]
    internal GameHUD gameHUD;

    [SerializeField]
    internal ConversationHUD conversationHUD;

    #endregion

    /// <summary>
    /// Unlike MIN_CAMERA_RANGE, the two statics below are not const and can be changed at runtime.
    /// </summary>
    internal float m_detailDistanceModifier;
    internal static float MAX_CAMERA_RANGE = 5.4f;
    internal static float FIRST_PERSON_RANGE = 0.001f;
    private const float MIN_CAMERA_RANGE = 0.62f;

    private float m_oldMouseX;
    private float m_oldMouseY;
    private float m_oldTouchX;
    private float m_oldTouchY;
    private bool draggingCamera;
    private bool m_moving;
    private CharacterController charController;
    internal CController m_controller;
    public UIFont m_NumberFont;
    public UIFont m_FloatyLabelFont;
    private CCombatManager m_combatManager;
    private CStatusEffectManager m_statusManager;
    private TutorialManager m_tutorialManager;
    private TutorialPositionInfoManager m_tutorialUIPositions;
    private double m_lastMobSort;
    private bool m_sortToggle;
    private CHUDSlotManager m_hudSlotManager;
    /// <summary>
    /// Squared visibility distances, so they can be compared without a square root. Both start at
    /// HW_C_GAME_CHARACTER_MIN_DELETION_VAL.
    /// </summary>
    private float m_mobVisibleDistanceSQR;
    private float m_otherPlayerVisibleDistanceSQR;
    private CClan m_playersClan;
    private bool m_primaryTouchDown;
    private bool m_secondaryTouchDown;
    private bool m_joypadDown;
    private string[] m_levelLoadingBuffer;
    private bool m_socialListsUpdated;
    private bool m_occlusionOptional;
    private CMailbox m_playerMail;
    private double m_lastUpdateSentTime;
    private double m_timeAtLastServerPositionCorrection;
    internal CMapManager m_mapManager;
    private bool m_combatMusicPlaying;
    private double m_combatMusicTimer;
    public int UI_SCREEN_EXIT_X;
    public bool m_loadComplete;
    internal CMobTemplateManager m_mobTemplateManager;
    private CPlayableCharacter m_thePlayer;
    private AsyncOperation m_loadLevelOperation;
    public UIAtlas m_atlas;
    public bool m_ZoneLoadingComplete;
    public SOCIAL_LIST m_lastSocial;
    internal double m_lastCleanup;
    public int m_nextZone;
    public int m_nextZonePoint;
    private CResourceManager m_ResourceManager;
    private CSpawnIconInfoManager m_SpawnIconInfoManager;
    internal CSkillEffectConfigManager m_SkillEffectConfigManager;
    internal CAbilityDescManager m_AbilityDescManager;
    internal ItemCooldownManager m_itemCooldownManager;
    private CZoneDesc m_currentZone;
    internal int m_currentZoneID;
    private CCharacterDetails m_CharacterDetails;
    public float m_xpos;
    public float m_ypos;
    public float m_zpos;
    private Vector3 m_lastPlayerPos;
    internal float m_yangle;
    internal float m_xangle;
    private bool m_godModeEnabled;
    private GameObject godCamGameObject;
    private double m_travelAngle;
    internal double m_timeBetweenPositionUpdates;
    private float m_oldcameraOffset;
    internal CUI_Inventory m_UI_Inventory;
    internal CUI_HelpPage m_UI_HelpPage;
    internal CUI_ItemShop m_UI_ItemShop;
    internal CUI_Map m_UI_Map;
    internal CUI_Character m_UI_Character;
    internal CUI_SkillsPage m_UI_SkillsPage;
    internal CUI_GameOptionsPage m_UI_GameOptionsPage;
    internal CUI_SocialNetwork m_UI_SocialNetworkPage;
    internal CSkillTemplateManager m_skillTemplateManager;
    internal ShopPage m_UI_Shop;
    internal BankPage m_UI_Bank;
    internal CUI_Trade m_UI_Trade;
    internal UI_MailInbox m_UI_MailInbox;
    internal UI_MailOpen m_UI_MailOpen;
    internal UI_MailCompose m_UI_MailCompose;
    internal CUI_Abilities m_UI_Abilities;
    internal CUI_Social m_UI_Social;
    internal CUI_QuestPage m_UI_QuestPage;
    internal ExamineHUD m_examineScreen;
    internal CUI_SupportRequest m_UI_IG_SupportRequest;
    internal TokenVendorPage m_UI_Token_Vendor;
    private CZonePointManager m_zonePointManager;
    private int frobX;
    private int frobY;
    private int frobW;
    private int frobH;
    private int frobButton;
    internal bool bEquipItemPressed;
    internal bool bFoundZoneLastTick;
    private CPan m_activeCameraPan;
    private List<CCharacter> m_characterList;
    private GameObject m_HRBinaryASE;
    private GameObject m_BuildingsBinaryASE;
    private GameObject m_ZoneRoot;
    private GameObject m_DirectionalLightObject;
    private Light m_DirectionalLight;
    private GameObject m_LRBinaryASE;
    internal CMissileManager m_MissileManager;
    internal Vector3 m_activeCameraPos;
    private float m_joypadTouchdownX;
    private float m_joypadTouchdownY;
    internal C3DEntity m_selectedEntity;
    private C3DEntity m_newSelectedEntity;
    private C3DEntity m_lastSelectedEntity;
    private double m_doubleTapSelectTimeExpired;
    private int m_maxNearbyPCs;
    private int m_maxParticles;
    private bool m_tutorialMode;
    private bool tutorialHighlightHack;
    private bool tutorialHackAdded;
    private CRendererQuadTreeNode m_rootRenderQuadTree;
    private GameObject audioRoot;
    private double m_lastGameTime;
    private double m_gameTickTime;
    internal int m_zone;
    private GameScreen m_previousScreen;
    public GameScreen m_activeScreen;
    private GameScreen m_nextScreen;
    private bool bHumanSelected;
    internal int m_lastSelectedQuest;
    internal FILTER_TYPE m_lastInventoryButton;
    internal int m_lastSkillPopup;
    private CCharacter m_currentExaminedChar;
    internal CInventory m_playersInvent;
    internal QuestHolder m_quests;
    private float m_oldPinchDistance;
    private GameObject m_MobsAndPlayersRoot;
    private GameObject m_ZoneObjectsRoot;
    private GameObject m_CollectablesRoot;
    private GameObject m_SelectionCircleMaster;
    private GameObject m_SelectionCircle;
    private GameObject m_DamageRoot;
    private Shader m_standardShader;
    private Vector3 m_lastCameraPos;
    private int m_lightWeights;
    private double m_lastLightSort;
    private float m_dragDistance;
    private int currentMobDrawCount;
    private int currentPlayerDrawCount;
    private float shadowOriginalStrength;
    private float shadowCurrentStrength;
    private LightShadows shadowOriginalSetting;

    /// <summary>
    /// Each of these finger IDs starts at -1 before any touch is tracked.
    /// </summary>
    private int m_primaryTouchFingerID = -1;
    private int m_secondaryTouchFingerID = -1;
    private int m_joypadFingerID = -1;
    private int m_levelLoadingLine = -2;
    private COpenPageInfo m_openingPageData = new COpenPageInfo();
    internal List<CSocialPlayerCharacter> m_blockedList = new List<CSocialPlayerCharacter>();
    internal List<CSocialPlayerCharacter> m_friendsList = new List<CSocialPlayerCharacter>();
    internal List<CBasicPC> m_basicPCs = new List<CBasicPC>();
    private List<IBasicEntity> m_entitiesAttackingPlayers = new List<IBasicEntity>();
    private List<IBasicEntity> m_entitiesAttackingMobs = new List<IBasicEntity>();
    /// <summary>
    /// Holds NUM_PENDS flags, all false after Awake.
    /// </summary>
    public List<bool> m_pending = new List<bool>();
    private List<CSocialPlayerCharacter> m_globalSocialList = new List<CSocialPlayerCharacter>();
    private bool m_CameraPosXEnabled = true;
    private bool m_CameraPosYEnabled = true;
    private bool m_CameraNegXEnabled = true;
    private bool m_CameraNegYEnabled = true;
    private ShopData m_shopData = new ShopData();
    internal int m_tradeCharacterID = -1;
    private HW_CHAT_BOX_CHANNEL m_previousChatChannel = HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_LOCAL;
    /// <summary>
    /// updateGame walks this list backwards and reports, destroys and removes each projectile whose
    /// update returns false.
    /// </summary>
    internal List<CProjectileSpellEffect> m_projectiles = new List<CProjectileSpellEffect>();
    /// <summary>
    /// checkSpawnedItemVisibility adds collectables here when they are created and removes them
    /// when they are destroyed.
    /// </summary>
    private List<C3DEntity> m_activeEntities = new List<C3DEntity>();
    /// <summary>
    /// Known item spawn locations. The clickable object for each one is built only while the player
    /// is close to it.
    /// </summary>
    internal List<CClickableObjectLoc> m_spawnedItems = new List<CClickableObjectLoc>();
    /// <summary>
    /// updateSpawnedItems reruns the visibility checks only when the player's position differs from
    /// this value.
    /// </summary>
    private Vector3 m_lastItemSpawnLocationCheck = Vector3.zero;
    private List<CActor> m_Actors = new List<CActor>();
    private List<GameObject> m_DetailASEs = new List<GameObject>();
    private List<RenderChild> m_FloorRenderChildren = new List<RenderChild>();
    private List<RenderChild> m_LEFloorRenderChildren = new List<RenderChild>();
    internal float m_currentZoom = DEFAULT_MAX_ZOOM;
    private List<LightConfig> m_lights = new List<LightConfig>();

    /// <summary>
    /// True once Awake has set Instance. Check it before using the static accessors.
    /// </summary>
    public static bool Ready {
        get {
            return Instance != null;
        }
    }

    /// <summary>
    /// Never null after Awake, because Awake creates a placeholder CPlayableCharacter.
    /// </summary>
    public static CPlayableCharacter ThePlayer {
        get {
            return Instance.m_thePlayer;
        }
    }
    public static GameHUD GameHUD {
        get {
            return Instance.gameHUD;
        }
    }

    public static ConversationHUD ConversationHUD {
        get {
            return Instance.conversationHUD;
        }
    }

    /// <summary>
    /// Reaches through gameHUD, so it throws if the serialized HUD is unassigned.
    /// </summary>
    public static Assets.Main.HUD.SwitchHud SwitchHUD {
        get {
            return Instance.gameHUD.m_SwitchHud;
        }
    }

    internal void SetClan(CClan newClan)
    {
        m_playersClan = newClan;
    }

    public bool ZoneLoadingComplete
    {
        get { return m_ZoneLoadingComplete; }
        set { m_ZoneLoadingComplete = value; }
    }

    internal CSkillTemplateManager GetSkillTemplateManager()
    {
        return m_skillTemplateManager;
    }

    internal List<CBasicNPC> GetBasicMobs()
    {
        return m_basicMobs;
    }

    internal List<CBasicPC> GetAllPCList()
    {
        return m_basicPCs;
    }

    internal List<CSocialPlayerCharacter> GetFriendsList()
    {
        return m_friendsList;
    }

    internal List<CSocialPlayerCharacter> GetBlockedList()
    {
        return m_blockedList;
    }

    internal List<CSocialPlayerCharacter> GetPartyMembers()
    {
        return m_partyMembers;
    }

    internal List<CSocialPlayerCharacter> GetGlobalSocialList()
    {
        return m_globalSocialList;
    }

    internal CStatusEffectManager GetStatusManager()
    {
        return m_statusManager;
    }

    internal CClan GetClan()
    {
        return m_playersClan;
    }

    /// <summary>
    /// When no camera holder is assigned, this falls back to world up (0,1,0).
    /// </summary>
    internal Vector3 GetUpVector()
    {
        if (m_gameCameraHolder != null)
        {
            return m_gameCameraHolder.up;
        }
        return new Vector3(0.0f, 1.0f, 0.0f);
    }

    /// <summary>
    /// The fallback is (-1,0,0), which points along negative x, the opposite of Unity's
    /// Vector3.right.
    /// </summary>
    internal Vector3 GetRightVector()
    {
        if (m_gameCameraHolder != null)
        {
            return m_gameCameraHolder.right;
        }
        return new Vector3(-1.0f, 0.0f, 0.0f);
    }

    /// <summary>
    /// When no camera holder is assigned, this falls back to world forward (0,0,1).
    /// </summary>
    internal Vector3 GetForwardVector()
    {
        if (m_gameCameraHolder != null)
        {
            return m_gameCameraHolder.forward;
        }
        return new Vector3(0.0f, 0.0f, 1.0f);
    }

    internal HW_CHAT_BOX_CHANNEL PreviousChatChannel
    {
        get { return m_previousChatChannel; }
        set { m_previousChatChannel = value; }
    }

    internal QuestHolder GetQuestHolder()
    {
        return m_quests;
    }

    internal GameObject DamageRoot
    {
        get { return m_DamageRoot; }
    }

    internal Shader StandardShader
    {
        get { return m_standardShader; }
    }

    internal List<IBasicEntity> EntitiesAttackingPlayers
    {
        get { return m_entitiesAttackingPlayers; }
    }

    internal List<IBasicEntity> EntitiesAttackingMobs
    {
        get { return m_entitiesAttackingMobs; }
    }

    internal ShopData CurrentShopData
    {
        get { return m_shopData; }
    }

    internal TutorialManager MasterTutorialManager
    {
        get { return m_tutorialManager; }
    }

    internal TutorialPositionInfoManager MasterTutorialUIInfoManager
    {
        get { return m_tutorialUIPositions; }
    }

    internal bool CameraPosXEnabled
    {
        get { return m_CameraPosXEnabled; }
        set { m_CameraPosXEnabled = value; }
    }

    internal bool CameraPosYEnabled
    {
        get { return m_CameraPosYEnabled; }
        set { m_CameraPosYEnabled = value; }
    }

    internal bool CameraNegXEnabled
    {
        get { return m_CameraNegXEnabled; }
        set { m_CameraNegXEnabled = value; }
    }

    internal bool CameraNegYEnabled
    {
        get { return m_CameraNegYEnabled; }
        set { m_CameraNegYEnabled = value; }
    }

    internal CPan ActiveCameraPan
    {
        get { return m_activeCameraPan; }
        set { m_activeCameraPan = value; }
    }

    /// <summary>
    /// The per-frame load cap. For example, 12 queued mobs load over three frames as 5, 5 and 2.
    /// </summary>
    const int CHARACTERS_TO_LOAD_PER_FRAME = 5;
    
    /// <summary>
    /// These raycast hit lists and the index below are created or reset in Start.
    /// </summary>
    IList<RaycastHit> currSelectedHitlist;
    IList<RaycastHit> prevSelectedHitlist;
    byte prevSelectedIndex;

    bool m_alwaysHidePC = false;

    /// <summary>
    /// Unity calls Awake before any Start. Setting the static instance and the controller link here
    /// lets other objects' Start methods rely on CGame.Instance and ThePlayer.
    /// </summary>
    void Awake()
    {
        Instance = this;
        // A CController must already be in the scene, otherwise the next line throws. The game
        // stores itself on the controller's m_game.
        m_controller = GameObject.FindObjectOfType<CController>();
        m_controller.m_game = this;

        // Seeds NUM_PENDS false entries so indexes 0 to 3 of m_pending are valid from the start.
        for (int i = 0; i < NUM_PENDS; i++)
        {
            m_pending.Add(false);
        }

        UI_SCREEN_EXIT_X = 35;

        m_lastSocial = SOCIAL_LIST.All;

        m_combatMusicTimer = 0f;

        // -1 marks that no zone has been entered yet.
        m_currentZoneID = -1;

        m_activeScreen = GameScreen.Game;
        m_nextScreen = m_activeScreen;
        m_lastGameTime = 0f;

        m_lastSkillPopup = -1;
        bFoundZoneLastTick = false;

        // -1 marks that no zone change is queued.
        m_nextZone = m_nextZonePoint = -1;

        // The starting camera yaw and pitch, in degrees.
        m_yangle = 180.0f;
        m_xangle = 15.0f;

        m_zone = 0;

        m_gameTickTime = 0;
        bHumanSelected = false;
        m_lastInventoryButton = FILTER_TYPE.ARMOUR;
        m_lastSelectedQuest = -1;

        m_timeBetweenPositionUpdates = 0f;

        m_socialListsUpdated = false;

        m_lastUpdateSentTime = 0f;

        m_loadComplete = false;

        m_mobVisibleDistanceSQR             = HW_C_GAME_CHARACTER_MIN_DELETION_VAL;
        m_otherPlayerVisibleDistanceSQR     = HW_C_GAME_CHARACTER_MIN_DELETION_VAL;
        m_maxNearbyPCs = 0;

        m_combatMusicPlaying = false;

        m_currentZoom = DEFAULT_MAX_ZOOM;

        m_timeAtLastServerPositionCorrection = 0.0;

        m_maxParticles = -1;

        // GameObject.Find returns null when a path is missing, so these roots depend on the scene
        // hierarchy matching these strings exactly.
        m_MobsAndPlayersRoot    = GameObject.Find("GameController/Game Objects/Mobs and Players");
        m_ZoneObjectsRoot       = GameObject.Find("GameController/Game Objects/Zone Objects");
        m_CollectablesRoot      = GameObject.Find("GameController/Game Objects/Collectables");
        
        m_DamageRoot            = GameObject.Find("GameController/Game Objects/Damage");
        m_standardShader        = UnityEngine.Shader.Find("Unlit/Transparent Colored");

        m_playerMail = new CMailbox(m_controller);

        // DontDestroyOnLoad keeps the controller, the HUD and the context menu alive when a new
        // level scene loads.
        DontDestroyOnLoad(GameObject.Find("GameController"));
        DontDestroyOnLoad(GameObject.Find("Hud"));
        DontDestroyOnLoad(GameObject.Find("Switch")); // This is the context menu GO

        // Loaded once as a template for selection circles.
        m_SelectionCircleMaster = (GameObject)ResourceLocator.LoadResourceImmediate(typeof(GameObject), "Particles/Character/Selection Circle.prefab");

        m_thePlayer = new CPlayableCharacter(m_controller); // Creates an empty playerobject, so there are no null references at initialization time
    }

    // Use this for initialization
    void Start()
    {
        IStringManager sm = m_controller.StringManager;

        m_ResourceManager = m_controller.m_resourceManager;

        m_statusManager = new CStatusEffectManager();
        m_mapManager = new CMapManager();

        m_playersClan = new CClan(sm);
        // -1 marks that the player belongs to no clan.
        m_playersClan.SetClanID(-1);

        m_combatManager = new CCombatManager(this);
        ThePlayer.SetCombatManager(m_combatManager);

        m_mobTemplateManager = new CMobTemplateManager(sm);
        m_skillTemplateManager = new CSkillTemplateManager(sm);
        m_hudSlotManager = new CHUDSlotManager(this);
        m_tutorialManager = new TutorialManager();
        m_tutorialUIPositions = new TutorialPositionInfoManager();

        m_quests = new QuestHolder(this);

        m_playersInvent = ThePlayer.CharacterData.GetInventory();

        m_SpawnIconInfoManager = new CSpawnIconInfoManager();

        // Reads game_config.txt before the missile, ability and skill-effect managers are created.
        loadGameConfig();

        m_MissileManager = new CMissileManager(this);
        m_AbilityDescManager = new CAbilityDescManager();
        
        m_SkillEffectConfigManager = new CSkillEffectConfigManager(this);

        m_itemCooldownManager = new ItemCooldownManager();

        AddEventListeners();

        currSelectedHitlist = new List<RaycastHit>();
        prevSelectedHitlist = new List<RaycastHit>();
        prevSelectedIndex = 0;
    }


    /// <summary>
    /// Each line of the config is a key and a value separated by a single space. For example,
    /// "MAX_PCS 30" sets m_maxNearbyPCs to 30, and "MAX_PARTICLES 200" sets both m_maxParticles and
    /// the emitters' cap to 200. Unknown keys and empty lines are ignored. A known key with a
    /// missing or non-numeric value makes Split indexing or Parse throw.
    /// </summary>
    void loadGameConfig()
    {
        TextAsset config_str = ResourceLocator.LoadTextAssetImmediately("game_config.txt");
        using (TextReader t = new StringReader(config_str.text))
        {
            while (true)
            {
                string line = t.ReadLine();
                // ReadLine returns null only at the end of the text, which ends the loop.
                if (line == null)
                {
                    break;
                }
                // Split(' ') does not merge runs of spaces, so "MAX_PCS  30" puts an empty string
                // in words[1] and the parse fails.
                string[] words = line.Split(' ');
                if (words[0].Equals("MAX_PCS"))
                {
                    m_maxNearbyPCs = int.Parse(words[1]);
                }
                else if (words[0].Equals("MAX_PARTICLES"))
                {
                    m_maxParticles = int.Parse(words[1]);
                    m_controller.m_Emitters.m_nMaxParticles = m_maxParticles;
                }
                else if (words[0].Equals("MD5_DEFAULT_SELECT_RAD"))
                {
                    float def_rad = float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture);
                }
            }
        }
    }

    /// <summary>
    /// Skips the whole frame while there is no controller, while a zone change is pending
    /// (m_zonePending 0 or higher), or while the HUD is unassigned.
    /// </summary>
    internal void update()
    {
        if (m_controller == null || m_controller.m_zonePending >= 0 || GameHUD == null)
        {
            return;
        }


        // Mouse and keyboard input is polled here only on non-mobile platforms.
        if (!CUtilities.isMobile())
        {
            updateInput();
        }

        updateGame();

        // Keeps retrying until AddTutorialHackHighlight reports success, then stops.
        if (tutorialHighlightHack && !tutorialHackAdded)
        {
            tutorialHackAdded = AddTutorialHackHighlight();
        }
    }

    /// <summary>
    /// The order matters. Screen transitions come first, then time, the login check, character
    /// streaming, networking, the player and camera, NPCs and others, sorting, culling, social
    /// refresh and cache cleanup.
    /// </summary>
    void updateGame()
    {
        gotoNextScreen();

        if(m_controller == null)
        {
            return;
        }

        double gameTime = m_controller.getGameTime();
        // The tick is clamped to 0.2 s. A 1.5 s hitch still advances the simulation by only 0.2 s,
        // so characters do not jump.
        m_gameTickTime = gameTime - m_lastGameTime;
        if (m_gameTickTime > 0.2)
        {
            m_gameTickTime = 0.2;
        }
        m_lastGameTime = gameTime;
        

        // Losing the login returns the controller to the menu state and skips the rest of the
        // frame.
        if (!m_controller.m_networkManager.m_loggedIn)
        {
            m_controller.setState( Assets.Engine.Enums.ControllerState.Menu);
            return;
        }

        // Load the characters (mobs and players) in within a picture frame
        if (m_mobsToLoad.Count > 0 || m_playersToLoad.Count > 0)
        {
            // Check how many to load in this frame, either 5 or all that is left.
            int numberToLoad = Mathf.Min(CHARACTERS_TO_LOAD_PER_FRAME, m_mobsToLoad.Count);
            for (int i = 0; i < numberToLoad; i++)
            {
                CBasicNPC basicCharacter = m_mobsToLoad.Dequeue();

                CNonPlayerCharacter newCharacter = CreateMob(basicCharacter, CBGLoadingTask.Priority.Immediate);
                if (newCharacter != null)
                {
                    basicCharacter.m_mobData = newCharacter;
                }
            }

            // Players load after mobs in the same frame, each with its own cap of 5. A frame can
            // therefore build up to 10 characters.
            numberToLoad = Mathf.Min(CHARACTERS_TO_LOAD_PER_FRAME, m_playersToLoad.Count);
            for (int i = 0; i < numberToLoad; i++)
            {
                CBasicPC basicCharacter = m_playersToLoad.Dequeue();
 
                COtherPlayerCharacter pc = CreateOtherPlayerCharacter(basicCharacter, CBGLoadingTask.Priority.Immediate);
                basicCharacter.m_FullCharacter = pc;
                basicCharacter.m_visible = true;
            }

            // If we've exhaused our queues then we're done!
            if (m_mobsToLoad.Count == 0 && m_playersToLoad.Count == 0)
            {
                // Hooray! We are finished loading.
                enableCameras(true,true);
                m_controller.DestroyLoadingScreenRequired = true;
                ZoneLoadingComplete = true;
            }
        }

        GameEventManager.instance.Update();

        UpdateMusic();

        // m_timeBetweenPositionUpdates starts at 0, so the first eligible frame sends a position
        // update at once. Each send then sets the interval back to 5 seconds.
        if (m_lastGameTime - m_lastUpdateSentTime > m_timeBetweenPositionUpdates )
        {
            ThePlayer.SendPositionUpdate();
            m_lastUpdateSentTime = m_lastGameTime;
            m_timeBetweenPositionUpdates = 5; // Default to five seconds between updates
         }

        if (m_combatManager != null)
            m_combatManager.Update(this);

        GameHUD.Update();

        ThePlayer.Update(this, (float)GetGameTick());
        
        updateCamera();  
        UpdateShadows();

        ThePlayer.UpdateTutorials(this);

        // The player position is cached in public fields after the player and camera have been
        // updated for this frame.
        m_xpos = ThePlayer.GetPos().x;
        m_ypos = ThePlayer.GetPos().y;
        m_zpos = ThePlayer.GetPos().z;

        updateNPCs();

        // Each other player is updated first and then moved, with the same clamped tick.
        for (int i = 0; i < m_otherPlayers.Count; i++)
        {
            COtherPlayerCharacter pc = m_otherPlayers[i];
            pc.Update(this, (float)GetGameTick());
            pc.Move(this, (float)GetGameTick());
        }

        // A conversation starts when the player is talking but not attacking and the target is
        // less than 3 units away on the ground plane. The joypad is reset and the speed set to
        // zero first, so the player stops before the dialogue opens.
        if (ThePlayer.GetTalkingState() && !ThePlayer.GetAttackState())
        {
            CCharacter theCharTarget = ThePlayer.GetCharacterTarget();

            if (theCharTarget != null && (C3DMath.Magnitude2D(ThePlayer.GetPos() - theCharTarget.GetPos()) < 3))
            {
                GameHUD.ResetJoypad();
                ThePlayer.SetMovementSpeed(0.0f);
                StartConversation();
            }

        }

        // Sort the mobs if needed
        if (CController.m_UpdateLoopStart - m_lastMobSort > m_sortInterval)
        {
            // Alternate between sorting the two lists based on distance from player so we get a more accurate order
            if (m_sortToggle)
            {
                SortMobs();
            }
            else
            {
                SortNPCs();
            }
            m_lastMobSort = CController.m_UpdateLoopStart;
            m_sortToggle = !m_sortToggle;
        }
        updateMobsAndPlayers(m_activeCameraPos, false);

        updateSpawnedItems();

        m_SkillEffectConfigManager.update();

        // The loop runs backwards so that RemoveAt does not shift unvisited projectiles into the
        // current index.
        for (int i = m_projectiles.Count - 1; i >= 0; i--)
        {
            if (!m_projectiles[i].update())
            {
                m_projectiles[i].ReportBack();
                m_projectiles[i].Destroy();
                m_projectiles.RemoveAt(i);
            }
        }

        // Renderer culling reruns only when the camera has moved since the last pass.
        // resetRenderers forces a rerun by zeroing m_lastCameraPos.
        if (m_lastCameraPos != m_activeCameraPos)
        {
            testRendererList(m_rootRenderQuadTree, m_activeCameraPos, new Vector2(m_activeCameraPos.x, m_activeCameraPos.z), AtmosphericManager.buildingsFadeStart + 3.0f);

            // Splits the landscape into bands. With drawDistance 100 and LandscapeLOD 0.5, the
            // floor children are tested over 0–50 and the LE floor children over 50–100. Neither
            // list is tested when there are no LE floor children.
            float distance = AtmosphericManager.drawDistance * CController.m_SelectedDeviceSpecification.LandscapeLOD;

            if (m_LEFloorRenderChildren.Count > 0)
            {
                for (int i = 0; i < m_FloorRenderChildren.Count; i++)
                {
                    m_FloorRenderChildren[i].testDistanceLandscape(m_activeCameraPos, 0.0f, distance);
                }
                for (int i = 0; i < m_LEFloorRenderChildren.Count; i++)
                {
                    m_LEFloorRenderChildren[i].testDistanceLandscape(m_activeCameraPos, distance, AtmosphericManager.drawDistance);
                }
            }

            m_lastCameraPos = m_activeCameraPos;
        }

        // Refresh the social lists *once* after downloading on console
        if (m_socialListsUpdated)
        {
            // Call this again to make sure the friends assets that need to be downloaded have finished
            SetUpSocialConnectionsToPlayer();
            // Update the ui on the in-game group display
            GameHUD.groupDisplay.UpdatePartyMemberHUDGroupIcons();
            // No need to call again on event of newly downloaded asset since the update loop for assets is above
            m_socialListsUpdated = false; 
            if(m_UI_Social != null)
                m_UI_Social.listUpdated(false);

        }

        // Clean up old bundles from the cache
        if (CController.m_UpdateLoopStart - m_lastCleanup > 120.0)
        {
            m_lastCleanup = CController.m_UpdateLoopStart;
            CleanupAssets();
        }
    }

    // Sorting callback
    void SortMobs()
    {
        m_theMobs.Sort( delegate(CNonPlayerCharacter x, CNonPlayerCharacter y)
                            {
                                int result = x.m_basicNPC.m_currentDistance.CompareTo(y.m_basicNPC.m_currentDistance);
                                return result;
                            }
          );
    }

    // Sorting callback
    void SortNPCs()
    {
        m_basicPCs.Sort(delegate(CBasicPC x, CBasicPC y)
        {
            int result = x.m_currentDistance.CompareTo(y.m_currentDistance);
            return result;
        }
          );
    }

    /// <summary>
    /// Walks the renderer quadtree recursively. A node is visited when its bounding circle overlaps
    /// a circle of the given range around the centre. Squared lengths are compared to avoid a
    /// square root: with range 10, radius 5 and centres 12 apart, 144 &lt; 225, so the node is
    /// tested. A node stays enabled if any of its objects or children reports true. Nodes out of
    /// range, or with nothing enabled, are disabled. The method returns m_enabled as it stands
    /// afterwards.
    /// </summary>
    bool testRendererList(CRendererQuadTreeNode node, Vector3 cameraPos, Vector2 centre, float range)
    {
        bool needsTesting=false;

        if ((centre - node.m_boundingCircle.m_centre).sqrMagnitude < (range + node.m_boundingCircle.m_radius) * (range+node.m_boundingCircle.m_radius))
        {
            bool bEnabled=false;
            for (int i = 0; i < node.pObjList.Count; i++)
            {
                // The |= operator does not short-circuit, so every object still gets its distance
                // test after one returns true.
                bEnabled |= node.pObjList[i].testDistance(cameraPos); 
            }
            // Each node has up to four children, and null slots are skipped.
            for (int i = 0; i < 4; i++)
            {
                if (node.pChild[i] != null)
                {
                    bEnabled |= testRendererList(node.pChild[i], cameraPos, centre, range);
                }
            }
            node.m_enabled = bEnabled;
            needsTesting = !bEnabled;
        }
        else
        {
            needsTesting = true;
        }
        if (needsTesting)
        {
            node.disable();
        }
        return node.m_enabled;
    }

    /// <summary>
    /// Resets every renderer in the subtree and zeros m_lastCameraPos. The next updateGame then
    /// redoes culling, unless the camera sits exactly at the origin.
    /// </summary>
    void resetRenderers(CRendererQuadTreeNode node)
    {
        for (int i = 0; i < node.pObjList.Count; i++)
        {
            node.pObjList[i].reset();
        }
        for (int i = 0; i < 4; i++)
        {
            if (node.pChild[i] != null)
            {
                resetRenderers(node.pChild[i]);
            }
        }
        m_lastCameraPos=Vector3.zero;
    }

    /// <summary>
    /// The colours cycle on network time. The distance checks run only on frames where the player
    /// has moved, and otherwise only the existing objects cycle their colours.
    /// </summary>
    void updateSpawnedItems()
    {
        double gameTime = Lidgren.Network.NetTime.Now;

        Vector3 currPlayerPos = ThePlayer.GetPos();

        if (currPlayerPos != m_lastItemSpawnLocationCheck)
        {
            m_lastItemSpawnLocationCheck = currPlayerPos;
            for (int i = 0; i < m_spawnedItems.Count; i++)
            {
                CClickableObjectLoc spawnedItem = m_spawnedItems[i];
                currPlayerPos = checkSpawnedItemVisibility(currPlayerPos, spawnedItem, gameTime);
            }
        }
        else
        {
            for (int i = 0; i < m_spawnedItems.Count; i++)
            {
                CClickableObjectLoc spawnedItem = m_spawnedItems[i];
                if (spawnedItem.m_clickableObject != null)
                {
                    spawnedItem.m_clickableObject.cycleColor(gameTime);
                }
            }
        }
    }

    /// <summary>
    /// Compares the squared 2D distance with getNPCMinDestroyRange. A closer item with no object
    /// gets one built and registered as active. A farther item with an object has it destroyed and
    /// unregistered, and the selection is cleared first if it was that object. At exactly the
    /// limit, nothing changes. The position passed in is returned unchanged.
    /// </summary>
    Vector3 checkSpawnedItemVisibility(Vector3 playerPos, CClickableObjectLoc spawnedItem, double time)
    {
        float dist = C3DMath.Magnitude2DSquared(spawnedItem.m_location - playerPos);
        if (spawnedItem.m_clickableObject == null && dist < getNPCMinDestroyRange())
        {
            // create character
            CClickableObject obj = new CClickableObject(m_CollectablesRoot, spawnedItem.m_itemSpawnID, spawnedItem.m_itemTemplate, spawnedItem.m_location);
            spawnedItem.m_clickableObject = obj;
            // add it to the active entities list.
            m_activeEntities.Add(obj);
        }
        if (spawnedItem.m_clickableObject != null && dist > getNPCMinDestroyRange())
        {
            // A linear search for the object in m_activeEntities. Only the first match is removed.
            for (int i = 0; i < m_activeEntities.Count; i++)
            {
                if (m_activeEntities[i] == spawnedItem.m_clickableObject)
                {
                    if (m_selectedEntity == m_activeEntities[i])
                    {
                        ResetSelection();
                    }
                    spawnedItem.m_clickableObject.destroyObjects();
                    m_activeEntities.RemoveAt(i);
                    break;
                }
            }
            spawnedItem.m_clickableObject = null;
        }

        if (spawnedItem.m_clickableObject != null)
        {
            spawnedItem.m_clickableObject.cycleColor(time);
        }
        return playerPos;
    }
}
