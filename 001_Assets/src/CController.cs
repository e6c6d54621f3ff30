/*
 * Drives the app from launch to gameplay as a per-frame state machine on a Unity object that
 * survives scene loads. Start wires up the overlay camera, anchor and downloading screen and picks
 * the first state: CheckObb on Android, PreInit elsewhere. Each Update applies any transition
 * requested through setState, pumps events, networking and background loading, and then runs the
 * work of the current state: expansion-file download, one-time decompression, device settings,
 * patching, manager creation, splash, and staged game loading followed by the game loop. After
 * that it reacts to server acknowledgements and timeouts, and consumes the pending flags for game
 * start, game shutdown and zone loading. A worker thread empties a locked task queue and reports
 * failures back through a flag. init also parses the conversation, zone and model-config text
 * tables that the lookup methods search.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using Assets.Engine.Consts;
using Assets.Engine.Enums;
using Assets.Main.Script;


using Lidgren.Network;

using UnityEngine;


class CController : MonoBehaviour
{
	public static bool memoryOptimisationGlobablFlag = true;

	/// <summary>
	/// -1 means no override. Any other value is read only in setupDeviceSettings under the Test
	/// target environment, where it replaces the selected device specification and rescales it for
	/// the screen's shorter side.
	/// </summary>
	public int m_deviceIDOverride = -1;
	/// <summary>
	/// Honoured only under the Test target environment. When set, setupDeviceSettings forces
	/// low-memory, quality 0, short draw and detail distances and no realtime lighting onto the
	/// selected specification.
	/// </summary>
	public bool m_testLowEndInEditor = false;
	public GameQuality.Quality m_testQualityInEditor = GameQuality.Quality.best;
	/// <summary>
	/// When set under the Test target environment, the quality level is replaced by the one mapped
	/// from m_testQualityInEditor.
	/// </summary>
	public bool m_shouldOverrideQuality = false;
	/// <summary>
	/// Assigned in Start, so it stays null until the first frame of this component.
	/// </summary>
	public static CController instance;

	/// <summary>
	/// Stays false until the splash state ends. ShouldIgnoreBackgrounding uses it so that pause and
	/// resume during patching and startup are ignored.
	/// </summary>
	bool startupSequenceFinished = false;
	/// <summary>
	/// Seconds the Developer_Splash state waits, measured with SystemcurrentTimeSeconds, before it
	/// requests the Menu state.
	/// </summary>
	private const float SPLASH_TIME = 1.0f;

	private readonly List<CConversation_Lookup> m_ConversationLookups = new List<CConversation_Lookup>();
	private readonly List<CZoneDesc> m_ZoneDescriptors = new List<CZoneDesc>();
	public static Assets.Main.OnScreenKeyboardInterface onScreenKeyboard = new Assets.Main.OnScreenKeyboardInterface();
	public static bool useOnScreenKeyboard = false;

	/// <summary>
	/// Seconds a pending server acknowledgement may wait, counted from m_timeWaitingForServerStart.
	/// After that, Update tears down the loading screen and reports or reroutes, unless a patch
	/// file is downloading.
	/// </summary>
	private const float MAX_TIME_TO_WAIT_FOR_SERVER = 20.0f;
	internal static AnimationCache m_AnimationCache = null;

	internal static List<AssetBundle> m_unloadList = new List<AssetBundle>();
	private readonly List<CSocialPlayerCharacter> m_characters = new List<CSocialPlayerCharacter>();
	private readonly List<CPlatinumBundleInfo> m_platinumBundles = new List<CPlatinumBundleInfo>();
	private readonly ServerStatus m_serverStatus = new ServerStatus();
	internal List<C3DSConfigs> m_3DSConfigs = new List<C3DSConfigs>();
	/// <summary>
	/// Shared between the main thread and the worker thread. runBackgroundProcess dequeues while
	/// holding a lock on this queue, so code that enqueues must lock the same object.
	/// </summary>
	internal Queue<BaseTask> m_backgroundTasks = new Queue<BaseTask>();
	internal string m_deviceID = string.Empty;
	public Assets.Engine.Enums.DEVICE_TYPE m_device_type = Assets.Engine.Enums.DEVICE_TYPE.DEVICE_NORMAL;
	internal List<VirtualGoodInfo> m_virtualGoods = new List<VirtualGoodInfo>();

	/// <summary>
	/// Starts one full prompt interval before time zero.
	/// </summary>
	internal double m_lastRegisterRequestTime = -CharacterSelect.TIME_BETWEEN_REGISTER_PROMPTS_SEC;
	
	internal Assets.Engine.Enums.MainMenu.SIGNIN_PAGES m_mainMenuPage = Assets.Engine.Enums.MainMenu.SIGNIN_PAGES.None;
	public string m_password = string.Empty;
	public string m_username = string.Empty;

	internal IStringManager StringManager { get; private set; }

	internal ITextFileManager TextFileManager { get; private set; }

	/// <summary>
	/// Seconds between inactivity reports to the server. TimeToSendInactivityMessage compares the
	/// frame time against the last report with this value.
	/// </summary>
	private const double DEFAULT_INACTIVITY_MESSAGE_FREQ = 60;

	private const int NATIVEX_IOS_APP_ID = 0;
	private const int NATIVEX_ANDROID_BETA_APP_ID = 0;
	private const int NATIVEX_ANDROID_APP_ID = 0;

	/// <summary>
	/// Loaded in init and returned by LoadTextureForFilename when a resource is missing. Before
	/// init runs, that fallback is null.
	/// </summary>
	private static Texture2D m_failedToLoadTexture;
	internal static DeviceSpecification m_SelectedDeviceSpecification;
	private static AtlasSetManager m_atlasManager;
	/// <summary>
	/// Stamped with NetTime.Now at the top of every Update.
	/// </summary>
	internal static double m_UpdateLoopStart;
	private readonly ScreenController m_screenController;
	/// <summary>
	/// Set to 0.2 in Start. It caps how far gameTime can advance in a single frame.
	/// </summary>
	private double MAX_GAME_TICK;
	/// <summary>
	/// Game clock in seconds. It only advances in Normal_Game after loading, and every load() call
	/// resets it to 0.
	/// </summary>
	private double gameTime;
	private bool gameTimeRunning;
	/// <summary>
	/// Holds the SystemcurrentTimeSeconds value from the previous loaded game frame, in seconds. It
	/// starts at 0.
	/// </summary>
	private double lastSystemCurrentTimeMillis;
	private CAnimatedTextureManager m_AnimatedTextureManager;
	public CBGLoadingTaskManager m_BGLoadingTaskManager;
	internal ControllerLoadingScreen m_ControllerLoadingScreen;
	private DeviceSpecificationManager m_DeviceSpecificationManager;
	private DownloadingScreen m_DownloadingScreen;
	private GameObject m_DownloadingScreenObj;
	public CEmitterList m_Emitters;
	public CModelIDTemplateManager m_ModelIDTemplateManager;
	internal CPVPTitlesManager m_PVPTitlesManager;
	internal CParticleFileConfigManager m_ParticleFileConfigManager;
	private AlertManager m_alertPopup;
	private double m_appStartTime;
	private bool m_approvingAccount;
	public System.Threading.Thread m_backgroundThread;
	/// <summary>
	/// Set to ask updateBackgroundThread to stop once the queue is empty. The thread sets
	/// m_backgroundThreadFinished when its loop ends.
	/// </summary>
	internal bool m_backgroundThreadExit;
	internal bool m_backgroundThreadFinished;
	internal CharacterSelect m_characterSelectPage;
	/// <summary>
	/// Written by the worker thread when a task fails or throws. Update turns it into a test ping
	/// and sets m_checkingInternet.
	/// </summary>
	internal bool m_checkInternet;
	internal bool m_checkingInternet;
	private CCharacterClassNameManager m_classNameManager;
	internal bool m_connectingToServer;
	private FileDownloader m_currentDownloader;
	private bool m_destroyLoadingScreenRequired;
	private bool m_emailRegistered;
	public CFacebookSettings m_facebookSettings;
	internal CGame m_game;
	private GamePatcher m_gamePatcher;
	/// <summary>
	/// Consumed once by Update, which then opens the email registration, account registration or
	/// character select screen.
	/// </summary>
	internal bool m_gameShutdownPending;
	/// <summary>
	/// Consumed once by Update, which forces the Normal_Game state directly without going through
	/// ChangeToNewState.
	/// </summary>
	internal bool m_gameStartPending;
	internal string PushNotificationDeviceToken;
	/// <summary>
	/// -1 until load() sends the start-game request, which copies the chosen character ID into it.
	/// </summary>
	internal int m_lastSelectedCharacterID;
	private double m_lastUserActivitySentTime;
	private double m_lastUserActivityTime;
	private bool m_loadMainMenuRequired;
	internal bool m_loaded;
	internal string m_loadingFeedBack;
	internal float m_loadingProgress;
	internal Assets.Engine.Enums.LOADING_STATE m_loadingStage;
	internal CItemManager m_masterItemsManager;
	private NativeXHandler m_nativeX;
	public NetworkManager m_networkManager;
	internal Assets.Engine.Enums.ControllerState m_nextState;
	internal bool m_openOnRegisterAccount;
	internal bool m_openRegisterEmail;
	internal bool m_openRegisterEmailAfter;
	private GameObject m_overlayCamObject;
	private CH_LayerManager m_overlayManager;
	internal UIPanel m_overlayPanel;
	internal GameObject m_overlaysAnchor;
	private int m_playerCharacterID;
	private string m_playerName;
	internal ConfirmPopup_HUD m_popupHUD;
	internal InAppPurchaseManager m_purchaseManager;
	internal CResourceManager m_resourceManager;
	private CCharacterData m_savedCharacterData;
	public GameSettings m_settings;
	internal ShaderManager m_shaderManager;
	private CSoundManager m_soundManager;
	private CSpecialHitInfo m_specialHitInfo;
	private double m_splashTime;
	public Assets.Engine.Enums.ControllerState m_state;
	internal string m_statsWebsite;
	internal TwitterController m_twitterController;
	internal GameObject m_uiAccountCreate;
	internal GameObject m_uiCharacterSelect;
	internal UIMainMenu m_uiMainMenu;
	internal CUI_WorldSelect m_worldSelect;
	private CXML_PopupContainer m_xmlPopupContainer;
	/// <summary>
	/// -1 means no zone change is pending. While it is 0 or more, the loaded game loop is skipped,
	/// and the end of Update loads that zone and resets it to -1.
	/// </summary>
	internal int m_zonePending;
	private double timeAtStartOfApp;
	private Rect windowRect;
	internal bool m_bShowLagWarning;
	internal GameServicesManager mGameServicesManager;
	private SimpleCrashReporter m_crashReporter;
	public static bool loginAutomatically;
	private UIDeviceHardware m_DeviceHardware = new UIDeviceHardware();

	/// <summary>
	/// Builds the helpers that only need a reference to this controller, plus the shared music and
	/// event lookup tables. Everything that touches scene objects waits for Start.
	/// </summary>
	public CController()
	{
		m_screenController = new ScreenController(this);
		m_fileInstaller = new FileInstaller(this);
		m_BGLoadingTaskManager = new CBGLoadingTaskManager(this);
		m_crashReporter = new SimpleCrashReporter(this);
		BountyBoard.Init(this);
		PushNotificationDeviceToken = string.Empty;
		musicInfoDictionary = GetMusicInfoDictionary();
		chEventsDictionary = GetChEventsDictionary();
		soundInfo = new SoundInfo();
	}

	/// <summary>
	/// Runs once per frame. Deferred screen work and the state transition come first, so the
	/// per-state switch below always sees the state requested in an earlier frame.
	/// </summary>
	void Update()
	{
		m_UpdateLoopStart = NetTime.Now;
		// Events
		EventManager.Instance.Update();
		m_crashReporter.Update();


		// Set through DestroyLoadingScreenRequired, by Resume, or by the server timeout further
		// down. The removal therefore happens at the start of the next frame.
		if (m_destroyLoadingScreenRequired == true) {
			m_screenController.RemoveLoadingScreen();
		}

		// ChangeToNewState sets this after loading the menu 3D scene, so the main menu is built on
		// a later frame than the LoadLevel call.
		if (m_loadMainMenuRequired) {
			ScreenController.LoadMainMenu();
		}

		// Applying the pending transition here means a setState call made during this frame's
		// switch only takes effect on the next frame.
		ChangeToNewState();

		if (Application.platform == RuntimePlatform.Android) {
			// The Android back key goes to the game only once it is fully loaded. Otherwise it
			// steps the main menu back from its current sub-page.
			if (Input.GetKeyUp(KeyCode.Escape)) {
				if (m_state == Assets.Engine.Enums.ControllerState.Normal_Game && m_game != null && m_loaded) {
					m_game.backCheck();
				} else if (m_uiMainMenu != null) {
					m_uiMainMenu.BackToLastPage(m_uiMainMenu.getCurrentSubPage());
				}
			}
		}

		// Network communication
		if (m_networkManager != null) {
			// This only refreshes m_connectingToServer from the current connection stage and
			// pending state.
			SetWaitingForServerString();
			m_networkManager.update();
			// The worker thread raises m_checkInternet. A new test ping is created only if one is
			// not already running, and the checking below keeps going every frame until the test
			// ends.
			if (m_checkInternet == true) {
				CUtilities.logDebug("found internet fault");
				if (m_networkManager.m_testingInternet == false) {
					m_networkManager.createTestPing();
				}
				m_checkingInternet = true;
				m_checkInternet = false;
			}
		}

		// m_checkingInternet is only ever set inside the null check above, so m_networkManager is
		// known to exist here.
		if (m_checkingInternet == true) {
			m_networkManager.CheckInternetSettings();
			if (m_networkManager.m_testingInternet == false) {
				m_checkingInternet = false;
			}
		}

		m_BGLoadingTaskManager.update();

		// The frame timestamp that the inactivity check compares against. ResetLastActivityTime
		// also overwrites it when the user touches the screen.
		startProcess = SystemcurrentTimeSeconds();

		if (m_ControllerLoadingScreen != null) {
			m_ControllerLoadingScreen.update();
		}

		if (m_xmlPopupContainer != null) {
			m_xmlPopupContainer.Update();
		}

		// Inactivity reports are only sent while fully connected.
		if (m_networkManager != null && m_networkManager.m_connectionstage == Assets.Engine.Enums.NetworkConnectionStatus.CS_Connected) {
			CheckInactivity();
		}

		switch (m_state) {
			// If the data path already points into a main expansion file, the download is skipped
			// and startup goes straight to PreInit. Otherwise the main expansion file is fetched
			// from the patch server into Google Play's expansion path, with the downloading screen
			// shown.
			case Assets.Engine.Enums.ControllerState.CheckObb:
				string downloadPath = GooglePlayDownloader.GetExpansionFilePath();
				string mainObbPath = GooglePlayDownloader.GetMainOBBPath(downloadPath);

				if (ResourceLocator.GetDataPath().EndsWith("obb") && ResourceLocator.GetDataPath().Contains("main.")) {
					setState(Assets.Engine.Enums.ControllerState.PreInit);
					break;
				}

				m_currentDownloader = new FileDownloader(CUtilities.PATCH_SERVER_ROOT + "obb/celticheroes.main.obb", mainObbPath, DateTime.Now);
				EnableDownloadingScreen(true);
				setState(Assets.Engine.Enums.ControllerState.DownloadingObb);
				break;

			case Assets.Engine.Enums.ControllerState.DownloadingObb:
				if (m_DownloadingScreen != null) {
					m_DownloadingScreen.setUpdateDetails("Downloading files: " + CUtilities.downloadPercentage + "%");
				}
				m_currentDownloader.Update();

				// When the download completes, the app does not continue in-process. The user must
				// touch the screen, and the app quits so it can be relaunched with the expansion
				// file present.
				if (m_currentDownloader.m_complete) {
					m_DownloadingScreen.setUpdateDetails("Download finished. Press screen to quit");
					setState(Assets.Engine.Enums.ControllerState.TouchScreenToQuit);
				}
				break;

			case Assets.Engine.Enums.ControllerState.TouchScreenToQuit:
				if (Input.touches.Length > 0) {
					CUtilities.QuitGame();
				}
				break;

			// Decompression runs at most once per install. SetDecompressionComplete records
			// completion, and Resume later checks that record on Android.
			case Assets.Engine.Enums.ControllerState.PreInit:

				CloseDownloadingScreen();

				if (m_fileInstaller.DecompressionRequired() == true) {
					m_fileInstaller.SetupInstall();
					m_fileInstaller.SetDecompressionComplete();
				}

				setState(Assets.Engine.Enums.ControllerState.PostPreInit);
				break;

			case Assets.Engine.Enums.ControllerState.PostPreInit:
				setupDeviceSettings();
				setState(Assets.Engine.Enums.ControllerState.Patching);
				break;

			
			// The first frame in this state only creates the patcher, and later frames tick it.
			// Once it reports Complete, it is released and Init_App is requested for the next
			// frame.
			case Assets.Engine.Enums.ControllerState.Patching:
				if (m_gamePatcher == null) {
					CUtilities.logDebug("Setting up patcher...");
					m_gamePatcher = new GamePatcher(this);
				} else {
					m_gamePatcher.Update();

					if (m_gamePatcher.CurrentPatchState == GamePatcher.PatchState.Complete) {
						setState(Assets.Engine.Enums.ControllerState.Init_App);
						m_gamePatcher = null;
					}
				}
				break;

			// init() creates most managers, the network manager and the worker thread. The splash
			// timer starts from this frame.
			case Assets.Engine.Enums.ControllerState.Init_App:
				setupPreLoadingScreen();
				init();
				setState(Assets.Engine.Enums.ControllerState.Developer_Splash);
				m_splashTime = SystemcurrentTimeSeconds();
				break;

			// Example: a splash starting at t=10.0 ends on the first frame after t=11.0. Finishing
			// the splash also turns on background and resume handling, and an automatic login
			// starts if one was set up.
			case Assets.Engine.Enums.ControllerState.Developer_Splash:
				if (SystemcurrentTimeSeconds() - m_splashTime > SPLASH_TIME) {
					m_splashTime = SystemcurrentTimeSeconds();
					startupSequenceFinished = true;
					setState(Assets.Engine.Enums.ControllerState.Menu);

					if (loginAutomatically) {
						LoginAsSpecifiedAccountAndCharacter();
					}
				}
				break;

			case Assets.Engine.Enums.ControllerState.Normal_Game:
				// Before loading completes, each frame advances the staged load() by one step.
				// Reaching LOADING_FINISHED or beyond, including after a rejected start-game
				// request, also counts as loaded.
				if (m_loaded == false) {
					if (m_loadingStage == Assets.Engine.Enums.LOADING_STATE.LOADING_STATE_STARTED) {
						m_loadingStage = Assets.Engine.Enums.LOADING_STATE.LOADING_STATE_CREATE_GAME;
					}

					if (m_loadingStage >= Assets.Engine.Enums.LOADING_STATE.LOADING_FINISHED) {
						m_loaded = true; 
						break;
					}

					load();
				} else {
					// While a zone change is pending, the game is not updated and gameTime does
					// not move.
					if (m_zonePending < 0) {
						mainLoop();

						// The first loaded frame measures the gap from 0, so it is huge, but
						// gameTime is 0 and the gap is capped to 0.2. Later, a 0.05 s gap adds
						// 0.05 and a 0.5 s gap adds 0.2. A gap over 2 s while gameTime is above 0
						// is treated as a return from the background and adds nothing.
						double timeBetweenSystemCallsSeconds = SystemcurrentTimeSeconds() - lastSystemCurrentTimeMillis;

						if (gameTimeRunning) {
							if (timeBetweenSystemCallsSeconds > 2.0 && gameTime > 0.0) {
								// We've just returned from being in the background but we DO NOT pass this delta in to the game time
							} else {
								if (timeBetweenSystemCallsSeconds > MAX_GAME_TICK) {
									timeBetweenSystemCallsSeconds = MAX_GAME_TICK;
								}
								gameTime += timeBetweenSystemCallsSeconds;
							}
						}

						lastSystemCurrentTimeMillis = SystemcurrentTimeSeconds();
					}
				}
				break;
			case Assets.Engine.Enums.ControllerState.Settings:
				break;

			// m_loaded guards the scene load so it runs only once per entry into Dressup.
			case Assets.Engine.Enums.ControllerState.Dressup:
				if (m_loaded == false) {
					Application.LoadLevel("Dressup");
					m_loaded = true;
				}
				break;
		}

		// This handles whatever reply the network manager is waiting for. Acceptance while logged
		// in clears the wait, and the next step depends on the post-connect action.
		if (m_networkManager != null && m_networkManager.m_waitingForServer == Assets.Engine.Enums.SERVER_ACKNOWLEDGEMENT.SERVER_ACKNOWLEDGEMENT_WAITING) {
			if (m_networkManager.m_loggedIn == true && m_networkManager.m_currentCommandStatus == Assets.Engine.Enums.NetworkCommandStatus.Accepted) {
				m_networkManager.m_waitingForServer = Assets.Engine.Enums.SERVER_ACKNOWLEDGEMENT.SERVER_ACKNOWLEDGEMENT_NO_REQUEST;
				// The character list is requested and the wait restarts, so this block runs again
				// when that reply arrives.
				if (m_networkManager.m_PostConnectAction == Assets.Engine.Enums.POST_CONNECT_ACTION.PCON_ACT_CONTINUE) {
					m_networkManager.requestCharacterList();
					m_networkManager.startWaitingForServerReply();
				} else if (m_networkManager.m_PostConnectAction == Assets.Engine.Enums.POST_CONNECT_ACTION.PCON_ACT_CREATE_ACCOUNT) {
					m_networkManager.m_PostConnectAction = Assets.Engine.Enums.POST_CONNECT_ACTION.PCON_ACT_LOGIN;
				} else {
					// Routing checks run in this priority order: a migrated character still
					// needing creation, a pending email registration, no characters in any world
					// or in the current world (character creation), and otherwise character
					// select.
					bool worldsHaveCharacters = false;
					for (int index = 0; index < m_networkManager.m_worldList.Count; index++) {
						if (m_networkManager.m_worldList[index].m_numCharacters > 0) {
							worldsHaveCharacters = true;
							break;
						}
					}

					//if there is an uncreated character from a database migration. The user will be directed to finish off creation of their character.
					if (m_savedCharacterData != null && (m_networkManager.m_currentWorld != null && m_networkManager.m_currentWorld.m_numCharacters < m_networkManager.m_currentWorld.m_numMaxCharacters)) {
						ScreenController.StartCharacterCreate();
					} else if (m_openRegisterEmailAfter) {
						ScreenController.StartRegisterEmail();
					} else if (!worldsHaveCharacters || (m_networkManager.m_currentWorld != null && m_networkManager.m_currentWorld.m_numCharacters == 0)) {
						ScreenController.StartCharacterCreate();
					} else {
						ScreenController.StartCharacterSelect();
					}
				}
			} else if (m_networkManager.m_currentCommandStatus == Assets.Engine.Enums.NetworkCommandStatus.Rejected) {
				m_networkManager.m_waitingForServer = Assets.Engine.Enums.SERVER_ACKNOWLEDGEMENT.SERVER_ACKNOWLEDGEMENT_NO_REQUEST;
				CreateAlert("Alert",m_networkManager.m_currentNetworkCommandReplyString);
			} else if (m_networkManager.m_connectionstage != Assets.Engine.Enums.NetworkConnectionStatus.CS_Patching || m_networkManager.m_patcher.m_currentPatchState != CPatcher.PatchState.PSTATE_DOWNLOADING_FILE) {
				// Add a timeout to the loading screen
				if (SystemcurrentTimeSeconds() - m_networkManager.m_timeWaitingForServerStart > MAX_TIME_TO_WAIT_FOR_SERVER) {
					m_destroyLoadingScreenRequired = true;
					// The stage is captured before any disconnect below can change it. The
					// world-select check further down accepts either this value or the current
					// one.
					Assets.Engine.Enums.NetworkConnectionStatus connectionstage = m_networkManager.m_connectionstage;

					m_networkManager.m_waitingForServer = Assets.Engine.Enums.SERVER_ACKNOWLEDGEMENT.SERVER_ACKNOWLEDGEMENT_NO_REQUEST;
					// When the connection never got past ready-to-connect or the server sent no
					// text, the app shows a generic alert, goes back to the menu and disconnects.
					// The wait timer is also restarted.
					if (m_networkManager.m_connectionstage == Assets.Engine.Enums.NetworkConnectionStatus.CS_ReadyToConnect || m_networkManager.m_currentNetworkCommandReplyString.Length == 0) {
						CreateAlert("Cannot Connect To Server", "Please try again later.");
						setState(Assets.Engine.Enums.ControllerState.Menu);
						if (m_networkManager != null) {
							m_networkManager.disconnect();
							m_networkManager.m_timeWaitingForServerStart = SystemcurrentTimeSeconds();
						}
					} else if (m_networkManager.m_LastConnectionError == Assets.Engine.Enums.SERVER_CONNECTION_ERRROR.SCE_CLIENT_VERSION_INVALID) {
						string msg = string.Empty;
						msg = "popup_appversion_android";
						m_xmlPopupContainer.AddPopup(new CXML_Popup(this, -1, msg, null));
					} else if (m_networkManager.m_LastConnectionError != Assets.Engine.Enums.SERVER_CONNECTION_ERRROR.SCE_PATCHING_ERROR) {
						if (m_networkManager.m_LastConnectionError == Assets.Engine.Enums.SERVER_CONNECTION_ERRROR.SCE_NO_ERROR && m_networkManager.m_connectionstage > Assets.Engine.Enums.NetworkConnectionStatus.CS_FinishedPatching)
							CreateAlert("Cannot Connect To Server", m_networkManager.m_currentNetworkCommandReplyString);
					}
					// Without a recorded error, a connection that had got past patching is sent to
					// world select rather than left idle.
					if (m_networkManager.m_LastConnectionError == Assets.Engine.Enums.SERVER_CONNECTION_ERRROR.SCE_NO_ERROR) {
						if (m_networkManager.m_connectionstage > Assets.Engine.Enums.NetworkConnectionStatus.CS_FinishedPatching || connectionstage > Assets.Engine.Enums.NetworkConnectionStatus.CS_FinishedPatching) {
							m_networkManager.SetConnectionState(Assets.Engine.Enums.NetworkConnectionStatus.CS_NeedWorldSelect);
							startWorldSelect();
						}
					}
				}
			}
		}

		if (m_soundManager != null) {
			m_soundManager.Update();
		}

		// This is consumed once. Email registration takes priority over account registration, and
		// character select is the default.
		if (m_gameShutdownPending == true) {
			m_gameShutdownPending = false;
			if (m_openRegisterEmail == true) {
				ScreenController.StartRegisterEmail();
			} else if (m_openOnRegisterAccount == true) {
				ScreenController.StartRegisterAccount();
			} else {
				ScreenController.StartCharacterSelect();
			}
		}

		if (m_alertPopup != null) {
			m_alertPopup.Update();
		}
		if (m_popupHUD != null) {
			m_popupHUD.Update();
		}

		// The state is forced to Normal_Game here, and m_nextState is reset to None, so
		// ChangeToNewState does not also tear down or restart anything. A fresh level-load screen
		// replaces the menu first.
		if (m_gameStartPending == true) {
			m_gameStartPending = false;

			setupLoadingScreen();

			if (m_uiMainMenu != null) {
				m_uiMainMenu.Destroy();
				m_uiMainMenu = null;
			}
			m_characterSelectPage = null;
			m_nextState = Assets.Engine.Enums.ControllerState.None;
			m_state = Assets.Engine.Enums.ControllerState.Normal_Game;

			ScreenController.StartNormalGame();
		}

		// The zone is loaded after the game loop has been skipped for this frame. Players who were
		// listed only because they were regional are then dropped.
		if (m_zonePending > -1) {
			m_game.LoadUpZone(m_zonePending);
			m_zonePending = -1;
			ClearRegionalFlags();
		}
	}

	private readonly FileInstaller m_fileInstaller;

	/// <summary>
	/// Write-only. Setting it to true makes the next Update remove the loading screen.
	/// </summary>
	public bool DestroyLoadingScreenRequired {
		set {
			m_destroyLoadingScreenRequired = value;
		}
	}

	internal Texture2D FailedToLoadTexture {
		get {
			return m_failedToLoadTexture;
		}
	}

	/// <summary>
	/// Returns 0 until m_uiScaling is computed. Example: a scaling of 3 gives a correction of 2.
	/// </summary>
	public static float ScalingCorrection {
		get {
			return m_uiScaling / 1.5f;
		}
	}

	/// <summary>
	/// While true, backgrounding is ignored and the waiting-for-server status counts as
	/// "Processing".
	/// </summary>
	public bool InAppPurchaseInProgress { get; set; }

	/// <summary>
	/// This and the two flags below mark time spent in an outside screen, and they suppress the
	/// background notification. Any resume clears all three.
	/// </summary>
	public bool InSuperSonicOfferWall { get; set; }

	public bool InGameCenterLeaderboards { get; set; }

	public bool SocialNetworkLogin { get; set; }

	public ServerStatus ServerStatus {
		get {
			return m_serverStatus;
		}
	}

	public ScreenController ScreenController {
		get {
			return m_screenController;
		}
	}

	internal NativeXHandler NativeX {
		get {
			return m_nativeX;
		}
	}

	internal CCharacterData SavedCharacterData {
		get {
			return m_savedCharacterData;
		}
		set {
			m_savedCharacterData = value;
		}
	}

	public static DeviceSpecification SelectedDeviceSpecification {
		get {
			return m_SelectedDeviceSpecification;
		}
		set {
			m_SelectedDeviceSpecification = value;
		}
	}

	public bool LoadMainMenuRequired {
		get {
			return m_loadMainMenuRequired;
		}
		set {
			m_loadMainMenuRequired = value;
		}
	}

	public bool Loaded {
		get {
			return m_loaded;
		}
		set {
			m_loaded = value;
		}
	}

	public float LoadingProgress {
		get {
			return m_loadingProgress;
		}
		set {
			m_loadingProgress = value;
		}
	}

	public Assets.Engine.Enums.LOADING_STATE LoadingStage {
		get {
			return m_loadingStage;
		}
		set {
			m_loadingStage = value;
		}
	}

	public Assets.Engine.Enums.MainMenu.SIGNIN_PAGES MainMenuPage {
		get {
			return m_mainMenuPage;
		}
		set {
			m_mainMenuPage = value;
		}
	}

	public UIMainMenu UiMainMenu {
		get {
			return m_uiMainMenu;
		}
		set {
			m_uiMainMenu = value;
		}
	}

	public ControllerLoadingScreen ControllerLoadingScreen {
		get {
			return m_ControllerLoadingScreen;
		}
		set {
			m_ControllerLoadingScreen = value;
		}
	}

	public CH_LayerManager OverlayManager {
		get {
			return m_overlayManager;
		}
		set {
			m_overlayManager = value;
		}
	}

	public UIDeviceHardware DeviceHardware {
		get {
			return m_DeviceHardware;
		}
	}

	public CSoundManager SoundManager {
		get {
			return m_soundManager;
		}
	}

	internal CFacebookSettings getFacebookSettings()
	{
		return m_facebookSettings;
	}

	public GameSettings GetSettings()
	{
		return m_settings;
	}

	internal TwitterController GetTwitterBaseController()
	{
		return m_twitterController;
	}

	public List<CSocialPlayerCharacter> getOwnCharacterList()
	{
		return m_characters;
	}

	internal CSpecialHitInfo GetSpecialHitInfo()
	{
		return m_specialHitInfo;
	}

	internal CXML_PopupContainer GetXMLPopupContainer()
	{
		return m_xmlPopupContainer;
	}

	public void setEmailRegistered(bool newVal)
	{
		m_emailRegistered = newVal;
	}

	public bool getEmailRegistered()
	{
		return m_emailRegistered;
	}

	/// <summary>
	/// Stays 0 until resizeObject computes it from the screen height. 0 also makes
	/// ScalingCorrection return 0.
	/// </summary>
	public static float m_uiScaling = 0;

	/// <summary>
	/// Frame or activity timestamp in seconds, used by the inactivity checks.
	/// </summary>
	double startProcess;

	/// <summary>
	/// Runs once before the first Update. The scene must contain the downloading screen template
	/// and the overlay camera, because both are used below without a null check.
	/// </summary>
	void Start()
	{
		instance = this;
		m_settings = new GameSettings(this);

		m_appStartTime = SystemcurrentTimeSeconds();
		m_lastSelectedCharacterID = -1;
		m_loadingStage = Assets.Engine.Enums.LOADING_STATE.LOADING_STATE_STARTED;
		timeAtStartOfApp = 0.0;
		lastSystemCurrentTimeMillis = 0.0;
		gameTime = 0.0;
		gameTimeRunning = true;
		// Keeps the device screen from sleeping while the app runs.
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		m_loaded = false;
		m_lastUserActivityTime = m_lastUserActivitySentTime = SystemcurrentTimeSeconds();
		m_approvingAccount = false;
		m_gameShutdownPending = false;
		m_zonePending = -1;
		m_gameStartPending = false;

		MAX_GAME_TICK = 0.2f;

		m_splashTime = -1.0;
		m_statsWebsite = string.Empty;


		// The overlay anchor is optional. Without it, the layer manager gets a null anchor, and
		// the popups created in init get a null parent object.
		GameObject overlaysAnchorObj = CUtilities.RecursiveFind(gameObject, "ControllerOverlaysAnchor");
		UIAnchor controllerAnchor = null;
		if (overlaysAnchorObj != null) {
			controllerAnchor = overlaysAnchorObj.GetComponent<UIAnchor>();
			m_overlaysAnchor = controllerAnchor.gameObject;
			m_overlayPanel = m_overlaysAnchor.GetComponentInChildren<UIPanel>();
		}

		UICamera overlayCamera = null;
		m_overlayCamObject = CUtilities.RecursiveFind(gameObject, "ControllerOverlaysCamera");
		if (m_overlayCamObject != null) {
			overlayCamera = m_overlayCamObject.GetComponent<UICamera>();
		}
		m_overlayManager = new CH_LayerManager(overlayCamera, controllerAnchor, CommonValues.DisplayLayers.ControllerOverlay);

		m_DownloadingScreenObj = CUtilities.RecursiveFind(gameObject, "DownloadingScreenTemplate");
		m_DownloadingScreen = m_DownloadingScreenObj.GetComponent<DownloadingScreen>();
		m_overlayCamObject.SetActive(false);
		PreventDestroyOnLoad();

		// m_state is set directly so non-Android builds run PreInit on the first frame. Android
		// instead requests CheckObb, which ChangeToNewState applies at the start of the first
		// Update.
		m_state = Assets.Engine.Enums.ControllerState.PreInit;
		m_nextState = Assets.Engine.Enums.ControllerState.None;

		if (UnityEngine.Application.platform == RuntimePlatform.Android) {
			setState(Assets.Engine.Enums.ControllerState.CheckObb);
		} else {
			CloseDownloadingScreen();
		}

		setupSplashScreen();
	}

	/// <summary>
	/// Calling this twice is harmless: after the first call, the object reference is null and the
	/// body is skipped.
	/// </summary>
	private void CloseDownloadingScreen() {
		if (m_DownloadingScreenObj != null) {
			m_DownloadingScreen.Destroy();
			m_DownloadingScreen = null;
			Destroy(m_DownloadingScreenObj);
			m_DownloadingScreenObj = null;
		}
	}

	/// <summary>
	/// The screen's Awake is called by hand before the overlay camera and screen object are shown
	/// or hidden together.
	/// </summary>
	private void EnableDownloadingScreen(bool enable) {
		if (m_DownloadingScreenObj != null && m_DownloadingScreen != null) {
			m_DownloadingScreen.Awake();

			m_overlayCamObject.SetActive(enable);
			m_DownloadingScreenObj.SetActive(enable);
		}
	}

	private void CloseRestartingScreen() {
		GameObject restartingScreenObj = GameObject.Find("UIRestartingScreen");
		if (restartingScreenObj != null) {
			Destroy(restartingScreenObj);
		}
	}

	/// <summary>
	/// Pause events are ignored before the splash finishes and while a purchase is in progress.
	/// </summary>
	private bool ShouldIgnoreBackgrounding()
	{
		if (!startupSequenceFinished || InAppPurchaseInProgress) {
			return true;
		}

		return false;
	}

	private bool UserOutsideApp() {
		if(InSuperSonicOfferWall || SocialNetworkLogin || InGameCenterLeaderboards) {
			return true;
		}

		return false;
	}

	private void ResetOutsideAppFlags() {
		InSuperSonicOfferWall = false;

		SocialNetworkLogin = false;

		InGameCenterLeaderboards = false;
	}

	/// <summary>
	/// Unity calls this with true when the app goes to the background and false when it returns.
	/// The outside-app flags are cleared before they are checked on resume, so they only block the
	/// background notification. Example: opening leaderboards skips the pause notification, and
	/// returning still runs Resume. Both editors are excluded.
	/// </summary>
	void OnApplicationPause(bool pauseStatus)
	{
		CUtilities.logDebug("OnApplicationPause:" + pauseStatus);

		if (ShouldIgnoreBackgrounding()) {
			return;
		}

		if (!pauseStatus) {
			ResetOutsideAppFlags();
		}

		if (UserOutsideApp()) {
			return;
		}

		if (Application.platform != RuntimePlatform.WindowsEditor && Application.platform != RuntimePlatform.OSXEditor) {
			if (!pauseStatus) { // Resume
				Resume();
			} else { // Background
				EnterBackground();
			}
		}
	}

	/// <summary>
	/// The server is told about backgrounding only from a running game while logged in.
	/// </summary>
	private void EnterBackground() {
		if (m_state == Assets.Engine.Enums.ControllerState.Normal_Game && m_game != null && m_networkManager.m_loggedIn) {
			m_networkManager.NotifyServerOfClientBackgrounding();
		}
	}

	internal void ReconnectPlayerAfterBackground() {
		m_networkManager.PrepareConnection(Assets.Engine.Enums.POST_CONNECT_ACTION.PCON_ACT_CONTINUE);
	}

	/// <summary>
	/// Resets the inactivity clock first, so the return from the background is not reported as idle
	/// time.
	/// </summary>
	private void Resume() {
		ResetLastActivityTime();

		//If we resume back into the app after it's been started from the beginning previously, we will jump to the preinit state.
		//This shouldn't happen usually, I'm only guarding to ensure we don't corrupt the cached data.
		if (Application.platform == RuntimePlatform.Android && !m_fileInstaller.DidDecompressionComplete()) {
			CUtilities.logDebug("Platform is android and decompression isn't finished! Setting to pre-init");
			m_state = Assets.Engine.Enums.ControllerState.PreInit;
			return;
		}

		CUtilities.logDebug("Resume: NetworkState - " + m_networkManager.m_connectionstage);

		if (m_networkManager.m_connectionstage == Assets.Engine.Enums.NetworkConnectionStatus.CS_Disconnected) { //While we were away in the other app, we didn't remain connected very long.
			CUtilities.logDebug("Disconnected whilst backgrounded.");
			DestroyLoadingScreenRequired = true;
			startMenuPage(Assets.Engine.Enums.MainMenu.SIGNIN_PAGES.MainMenu);
		} else {				//Previously in-game and resuming
			CUtilities.logDebug("Resuming fron background. Notifying server.");
			// The acknowledgement timer restarts before the resume notification, so the 20-second
			// timeout in Update counts from now.
			m_networkManager.m_timeWaitingForServerStart = SystemcurrentTimeSeconds();
			m_networkManager.NotfiyServerOfClientResume();
			setGameTimeRunning(true);
		}
	}

	/// <summary>
	/// Logout is sent before the game is destroyed, and disconnect follows after. Settings are
	/// saved before quitting. The shutdown flag is set, but Update may not run again to consume it.
	/// </summary>
	void OnApplicationQuit()
	{
		CUtilities.logDebug("OnApplicationQuit");

		if (m_networkManager != null) {
			m_networkManager.logout();
		}

		if (m_game != null) {
			m_loaded = false;
			m_gameShutdownPending = true;
			DestroyGame();
		}

		if (m_networkManager != null) {
			m_networkManager.disconnect();
		}

		m_settings.SaveSettings();

		CUtilities.QuitGame();

		Destroy(this);
	}

	void OnDestroy()
	{
	}

	/// <summary>
	/// Indexed by the SERVER_DEBUG_TYPES values, so every value below SERVER_DEBUG_MAX must fit in
	/// these three slots.
	/// </summary>
	public int[] ShowDebug = new int[3];
	private string[] ShowDebugString = new string[3];

	/// <summary>
	/// The message starts with an integer key and ends when the next integer peeked equals that
	/// key. An effects section reads name and half-life string pairs until the key, then consumes
	/// it. A stats section reads one string and one integer. A key-variable section reads two
	/// strings and appends them to slot 0.
	/// </summary>
	public void ServerDebugMessage(NetIncomingMessage msg)
	{
		int DebugType;
		float x = 100;
		float y = 100;
		int panelHeight = 120;
		int panelWidth = 20;

		int key = msg.ReadInt32();

		for (Assets.Engine.Enums.SERVER_DEBUG_TYPES debug = Assets.Engine.Enums.SERVER_DEBUG_TYPES.SERVER_DEBUG_ENTITY_EFFECTS; debug < Assets.Engine.Enums.SERVER_DEBUG_TYPES.SERVER_DEBUG_MAX; debug++) {
			ShowDebugString[(int)debug] = "";
		}

		// The terminating key is only peeked, not consumed, so it stays in the message after this
		// method returns.
		while (msg.PeekInt32() != key) {
			DebugType = msg.ReadInt32();

			switch ((Assets.Engine.Enums.SERVER_DEBUG_TYPES)DebugType) {
				case Assets.Engine.Enums.SERVER_DEBUG_TYPES.SERVER_DEBUG_ENTITY_EFFECTS:
					while (msg.PeekInt32() != key) {
						String spellName = msg.ReadString();
						String HalfLife = msg.ReadString();
						ShowDebugString[DebugType] += "[" + spellName + ":" + HalfLife + "]";
					}
					msg.ReadInt32();
					ShowDebugString[DebugType] += "\n";
					ShowDebug[DebugType] = 1;
					break;
				case Assets.Engine.Enums.SERVER_DEBUG_TYPES.SERVER_DEBUG_ENTITY_STATS:
					ShowDebugString[DebugType] = msg.ReadString();
					msg.ReadInt32();
					ShowDebug[DebugType] = 1;
					break;
				case Assets.Engine.Enums.SERVER_DEBUG_TYPES.SERVER_DEBUG_KEY_VAR:
					{
						string d = msg.ReadString();
						string v = msg.ReadString();
						ShowDebugString[0] += "[" + d + ":" + v + "]" + "\n";
						ShowDebug[0] = 1;
					}
					break;
			}
		}
	}

	/// <summary>
	/// The splash, preloading, level-load and other-overlay setups all follow the same steps. Each
	/// removes the current loading screen, builds a new one from the named asset, hands it to the
	/// overlay manager and sets its mode.
	/// </summary>
	public void setupSplashScreen()
	{
		m_screenController.RemoveLoadingScreen();
		m_ControllerLoadingScreen = new ControllerLoadingScreen(this, "Loading_Max_03");
		m_overlayManager.TakeControl(m_ControllerLoadingScreen);
		m_ControllerLoadingScreen.setLoadingScreenMode(ControllerLoadingScreen.LoadingScreenMode.Splash);

		CloseRestartingScreen();
	}

	public void setupPreLoadingScreen()
	{
		m_screenController.RemoveLoadingScreen();
		m_ControllerLoadingScreen = new ControllerLoadingScreen(this, "Loading_Max_03");
		m_overlayManager.TakeControl(m_ControllerLoadingScreen);
		m_ControllerLoadingScreen.setLoadingScreenMode(ControllerLoadingScreen.LoadingScreenMode.Preload);

		CloseRestartingScreen();
	}

	/// <summary>
	/// setState also calls this, when entering a menu-type state without a suitable loading screen.
	/// </summary>
	internal void setupLoadingScreen()
	{
		m_screenController.RemoveLoadingScreen();
		m_ControllerLoadingScreen = new ControllerLoadingScreen(this, "Loading_screen");
		m_overlayManager.TakeControl(m_ControllerLoadingScreen);
		m_ControllerLoadingScreen.setLoadingScreenMode(ControllerLoadingScreen.LoadingScreenMode.LevelLoad);
	}

	internal void setupOtherOverlayScreen(string centreString) {
		m_screenController.RemoveLoadingScreen();
		m_ControllerLoadingScreen = new ControllerLoadingScreen(this, "connecting_to_server_1x");
		m_overlayManager.TakeControl(m_ControllerLoadingScreen);
		m_ControllerLoadingScreen.setLoadingScreenMode(ControllerLoadingScreen.LoadingScreenMode.Other);
	}

	/// <summary>
	/// timeAtStartOfApp is set to 0 in Start, so this returns the raw network clock. Unlike
	/// gameTime, it is never capped or paused.
	/// </summary>
	internal double getNonPausingGameTime()
	{
		return SystemcurrentTimeSeconds() - timeAtStartOfApp;
	}

	/// <summary>
	/// Runs once: the manager's existence guards repeat calls. The online specification is
	/// preferred and the local selection is the fallback. PlayerPrefs keys are written only when
	/// absent, so the user's saved choices survive, and LoadSettings reads them after that seeding.
	/// </summary>
	private void setupDeviceSettings()
	{
		if (m_DeviceSpecificationManager != null) {
			return;
		}

		m_DeviceSpecificationManager = new DeviceSpecificationManager();
		m_atlasManager = new AtlasSetManager();

		m_DeviceHardware.setup();

		m_SelectedDeviceSpecification = m_DeviceSpecificationManager.RequestOnlineDeviceSpecification();

		if (m_SelectedDeviceSpecification == null) {
			m_SelectedDeviceSpecification = m_DeviceSpecificationManager.selectDeviceSpecification();
		}

		if (CUtilities.TARGET_ENVIRONMENT == TargetEnvironment.Test) {
			if (m_deviceIDOverride != -1) {
				m_SelectedDeviceSpecification = m_DeviceSpecificationManager.GetDeviceSpecificationForID(m_deviceIDOverride);

				int width = Screen.width;
				int height = Screen.height;
				// Width and height are swapped so height is the shorter side. Example: a 1080x1920
				// portrait screen passes 1080.
				if (height > width) {
					width = Screen.height;
					height = Screen.width;
				}
				m_SelectedDeviceSpecification.m_scale = 0;
				m_DeviceSpecificationManager.checkScaling(m_SelectedDeviceSpecification, height);
			}

			if (m_testLowEndInEditor) {
				CUtilities.logDebug("Setting low end device spec for editor testing");
				m_SelectedDeviceSpecification.m_lowMemoryBuild = true;
				m_SelectedDeviceSpecification.m_qualitySetting = 0;
				m_SelectedDeviceSpecification.m_landscapeFar = 150;
				m_SelectedDeviceSpecification.m_landscapeLOD = 40;
				m_SelectedDeviceSpecification.DetailDistance = 0.25f;
				m_SelectedDeviceSpecification.DrawDistance = 100;
				m_SelectedDeviceSpecification.m_realtimeLighting = false;
			}

			if (m_shouldOverrideQuality) {
				m_SelectedDeviceSpecification.m_qualitySetting = GameQuality.GetQualitySetting(m_testQualityInEditor);
			}
		}

		if (!PlayerPrefs.HasKey("LOW_MEMORY")) {
			PlayerPrefs.SetInt("LOW_MEMORY", m_SelectedDeviceSpecification.m_lowMemoryBuild ? 1 : 0);
		}

		if (!PlayerPrefs.HasKey("PLAYER_IMPOSTORS")) {
			PlayerPrefs.SetInt("PLAYER_IMPOSTORS", m_SelectedDeviceSpecification.m_playerImpostors ? 1 : 0);
		}

		m_settings.LoadSettings();

		if (m_SelectedDeviceSpecification != null) {
			AtlasSet atlasSet = m_atlasManager.AtlasSetForID(m_SelectedDeviceSpecification.m_atlasSet);
			m_SelectedDeviceSpecification.m_atlasSetData = atlasSet;
		}

		m_AnimationCache = new AnimationCache(m_SelectedDeviceSpecification.m_animationCache);

		m_DeviceSpecificationManager.checkScaling(m_SelectedDeviceSpecification, Screen.height);

		QualitySettings.SetQualityLevel(m_SelectedDeviceSpecification.m_qualitySetting);

		// A masterTextureLimit of 0 makes Unity use full-resolution textures.
		if (m_settings.GetLowMemory()) {
			QualitySettings.masterTextureLimit = 0;
		}

		CUtilities.logDebug("scaling=" + m_uiScaling);

		if (m_settings.GetDetailDistance() < 0) {
			m_settings.SetDrawDistance((m_SelectedDeviceSpecification.DrawDistance - 30) / 200);
		}

		if (m_settings.GetDetailDistance() < 0) {
			m_settings.SetDetailDistance(m_SelectedDeviceSpecification.DetailDistance);
		}

		// NPC and player draw limits always come from the device specification, overriding
		// anything loaded from settings.
		m_settings.m_maxNPCDraw = m_SelectedDeviceSpecification.m_maxMOBDraw;
		m_settings.m_maxPlayerDraw = m_SelectedDeviceSpecification.m_maxPCDraw;

		GameQuality.Initialize(this);
	}

	/// <summary>
	/// Only PlayerPrefs are rewritten, from the current specification. DEFAULT_DEVICE_SETTING is
	/// copied as the saved specification and reads as 0 if it was never stored.
	/// </summary>
	internal void ResetQualityToDefault()
	{
		CUtilities.logDebug("Resetting device specification to default");

		int savedDevice = PlayerPrefs.GetInt("DEFAULT_DEVICE_SETTING");
		PlayerPrefs.SetInt("LOW_MEMORY", m_SelectedDeviceSpecification.m_lowMemoryBuild ? 1 : 0);
		PlayerPrefs.SetInt("PLAYER_IMPOSTORS", m_SelectedDeviceSpecification.m_playerImpostors ? 1 : 0);
		PlayerPrefs.SetInt("SAVED_DEVICE_SPECIFICATION", savedDevice);
	}

	/// <summary>
	/// Google Play billing is set up and its callbacks are attached. Every purchase the inventory
	/// query returns is sent to the server for verification, and each returned product is appended
	/// to m_virtualGoods. A successful purchase is verified the same way.
	/// </summary>
	private void InitialisePurchaseManager() {
		CUtilities.logDebug("Initialising Purchase Manager...");
		m_purchaseManager = new GooglePlayPurchaseManager();
		m_purchaseManager.BillingSupportedEvent += (x) => { };
		m_purchaseManager.Initialise();
		m_purchaseManager.QueryInventoryEvent += (x, y) => {
			List<GooglePurchase> purchases = (x as List<GooglePurchase>);
			List<GoogleSkuInfo> skus = (y as List<GoogleSkuInfo>);

			CUtilities.logDebug("Query inventory success...listing previous purchases and skus");
			if (purchases != null) {
				foreach (var purchase in purchases) {
					CUtilities.logDebug("GooglePurchase: " + purchase.ToString());
					m_networkManager.ItemShopNetworkHandler.RequestVerifyPlatinumPurchase(purchase.productId, purchase.purchaseToken, purchase.purchaseTime.ToString());
				}
			}
			if (skus != null) {
				foreach (var sku in skus) {
					VirtualGoodInfo virtualGood = new VirtualGoodInfo(sku.productId, sku.title, sku.description, sku.price);
					CUtilities.logDebug("Google SKU: " + sku.ToString());
					m_virtualGoods.Add(virtualGood);
				}
			}
		};
		m_purchaseManager.PurchaseSuccessfulEvent += (x) => {
			GooglePurchase purchase = x as GooglePurchase;
			CUtilities.logDebug("Purchase Successful: " + purchase.ToString());
			m_networkManager.ItemShopNetworkHandler.RequestVerifyPlatinumPurchase(purchase.productId, purchase.purchaseToken, purchase.purchaseTime.ToString());
		};
		m_purchaseManager.PurchaseFailedEvent += (x) => {
			CUtilities.logDebug("Purchase Failed: " + x.ToString());
		};
	}

	/// <summary>
	/// Asks billing for details on the six platinum product identifiers. LoadingGameLVLComplete
	/// calls this after every completed level load.
	/// </summary>
	private void QueryPurchaseInventory() {
		List<string> skus = new List<string> {
			"com.torbetia.rpg.platinum",
			"com.torbetia.rpg.platinum2",
			"com.torbetia.rpg.platinum3",
			"com.torbetia.rpg.platinum4",
			"com.torbetia.rpg.platinum5",
			"com.torbetia.rpg.platinum6"
		};
		CUtilities.logDebug("Querying SKU Inventory...");
		m_purchaseManager.QueryInventory(skus);
	}

	private void InitialiseGameServicesManager() {
		if (mGameServicesManager != null) {
		}
	}

	/// <summary>
	/// Two passes are needed because removing from the list inside the foreach would throw. Entries
	/// that are only regional are removed, while friends, clan members and group members stay with
	/// the regional flag cleared.
	/// </summary>
	private void ClearRegionalFlags() {
		List<CSocialPlayerCharacter> globalList = m_game.GetGlobalSocialList();
		List<CSocialPlayerCharacter> listForRemoval = new List<CSocialPlayerCharacter>();
		foreach (CSocialPlayerCharacter character in globalList) {
			if (character.Regional == true) {
				character.Regional = false;
				if (character.Friend == false && character.ClanMember == false && character.Grouped == false) {
					listForRemoval.Add(character);
				}
			}
		}

		foreach (CSocialPlayerCharacter characterToRemove in listForRemoval) {
			globalList.Remove(characterToRemove);
		}
	}

	/// <summary>
	/// Loops until an exit is requested and the queue is empty. It also stops when an exit is
	/// requested and a pass found nothing queued. The 1 ms sleep keeps an idle queue from spinning
	/// a core.
	/// </summary>
	internal void updateBackgroundThread()
	{
		while (!(m_backgroundThreadExit == true && m_backgroundTasks.Count <= 0)) {
			int count = runBackgroundProcess();
			Thread.Sleep(1);
			if (count == 0 && m_backgroundThreadExit == true) {
				break;
			}
		}
		m_backgroundThreadFinished = true;
	}

	/// <summary>
	/// The lock covers only the count and the dequeue, so a long task never blocks code that
	/// enqueues. Returns the queue length before the dequeue. Example: 3 queued tasks return 3 and
	/// leave 2.
	/// </summary>
	internal int runBackgroundProcess()
	{
		int count = 0;

		BaseTask task = null;

		lock (m_backgroundTasks) {
			count = m_backgroundTasks.Count;
			if (count > 0) {
				task = m_backgroundTasks.Dequeue();
			}
		}

		if (task != null) {
			try {
				// A false result or an exception raises m_checkInternet, which the main thread
				// turns into a connectivity test.
				if (task.TakeAction(this) == false) {
					m_checkInternet = true;
				}
			} catch (Exception e) {
				m_checkInternet = true;
				UnityEngine.Debug.LogError("Exception in background thread " + e.Message + " : " + e.StackTrace);
			}
			task = null;
		}
		return count;
	}

	/// <summary>
	/// Only runs once loading has finished. On Android, the menu key in either direction opens the
	/// game menu.
	/// </summary>
	void mainLoop()
	{
		if (m_loaded) {
			m_game.update();

			if (m_bShowLagWarning) {
			}

			if (UnityEngine.Application.platform == RuntimePlatform.Android) {
				if (Input.GetKeyUp(KeyCode.Menu) || Input.GetKeyDown(KeyCode.Menu)) {
					m_game.menuCheck();
				}
			}
		}
    }

	/// <summary>
	/// Advances the game load by one stage per frame. CREATE_GAME loads the Game scene additively
	/// and stays in that stage until m_game exists, then sends start-game and moves to NETWORK.
	/// NETWORK waits for acceptance, adding 10 to the progress, or rejection, which jumps to
	/// LOADING_FINISHED. LOADING_LVL starts the level load and moves on. PARTIAL keeps loading
	/// until LoadingGameLVLComplete marks completion.
	/// </summary>
	void load()
	{
		CUtilities.logDebug("load " + m_loadingStage);

		// gameTime restarts at 0 on every loading frame, so the clock only counts loaded play
		// time.
		gameTime = 0.0;

		// Update already turns STARTED into CREATE_GAME before calling load, so this branch only
		// runs when load is reached in the STARTED stage some other way.
		if (m_loadingStage == Assets.Engine.Enums.LOADING_STATE.LOADING_STATE_STARTED) {
			m_loadingStage = Assets.Engine.Enums.LOADING_STATE.LOADING_STATE_CREATE_GAME;
			m_loadingProgress = 0;
		} else if (m_loadingStage == Assets.Engine.Enums.LOADING_STATE.LOADING_STATE_CREATE_GAME) { //creating objects
			if (m_game == null) {
				UnityEngine.Application.LoadLevelAdditive("Game");
			} else {
				m_networkManager.sendStartGame((uint)m_playerCharacterID, m_playerName);
				m_lastSelectedCharacterID = m_playerCharacterID;
				m_loadingStage = Assets.Engine.Enums.LOADING_STATE.LOADING_STATE_NETWORK;
			}
		} else if (m_loadingStage == Assets.Engine.Enums.LOADING_STATE.LOADING_STATE_NETWORK) { //waiting for game start packet from sevrer
			if (m_state == Assets.Engine.Enums.ControllerState.Normal_Game) {
				Assets.Engine.Enums.NetworkCommandStatus cmds = m_networkManager.m_currentCommandStatus;
				if (cmds == Assets.Engine.Enums.NetworkCommandStatus.Accepted) {
					m_loadingStage = Assets.Engine.Enums.LOADING_STATE.LOADING_STATE_LOADING_LVL;
					m_loadingFeedBack = "Loading level";
					AddToProgress(10);
				} else if (cmds == Assets.Engine.Enums.NetworkCommandStatus.Rejected) {
					m_loadingStage = Assets.Engine.Enums.LOADING_STATE.LOADING_FINISHED;
				}
			} else {
				m_loadingStage = Assets.Engine.Enums.LOADING_STATE.LOADING_STATE_LOADING_LVL;
				m_loadingFeedBack = "Loading level";
				AddToProgress(10);
			}
		} else if (m_loadingStage == Assets.Engine.Enums.LOADING_STATE.LOADING_STATE_LOADING_LVL) { //waiting for lvl files to be loaded
			m_loadingFeedBack = "Loading level";
			if (m_state == Assets.Engine.Enums.ControllerState.Normal_Game) {
				m_game.LoadLVL(true);
			} else {
				CUtilities.logDebug("$$$$$$$$$$$$$$$$$$$$$$error loading game, in controller state " + m_state + " $$$$$$$$$$$$$$$$$$$$$$$$$$$" );
			}
			m_loadingStage = Assets.Engine.Enums.LOADING_STATE.LOADING_STATE_LOADING_LVL_PARTIAL;
		} else if (m_loadingStage == Assets.Engine.Enums.LOADING_STATE.LOADING_STATE_LOADING_LVL_PARTIAL) {
			if (m_state == Assets.Engine.Enums.ControllerState.Normal_Game) {
				m_game.LoadLVL(false);
			}
		} else if (m_loadingStage == Assets.Engine.Enums.LOADING_STATE.LOADING_STATE_COMPLETE) {
			// COMPLETE and the stages listed below each advance one step per frame until
			// LOADING_FINISHED or later is reached.
			m_loadingStage++;
		} else if (m_loadingStage < Assets.Engine.Enums.LOADING_STATE.LOADING_STATE_CREATE_GAME || (m_loadingStage > Assets.Engine.Enums.LOADING_STATE.LOADING_FINISHED && m_loadingStage < Assets.Engine.Enums.LOADING_STATE.LOADING_STATE_COMPLETE_INVALID)) {
			m_loadingStage++;
		}
	}

	internal double timeSinceAppStarted()
	{
		return (SystemcurrentTimeSeconds() - m_appStartTime);
	}

	/// <summary>
	/// Keeps this object, and the handler object if found, alive across the scene loads made by
	/// ChangeToNewState and load.
	/// </summary>
	private void PreventDestroyOnLoad()
	{
		//Don't destroy on level load.
		DontDestroyOnLoad(gameObject);

		GameObject nativeXHandlerObj = GameObject.Find("NativeXHandler");
		if (nativeXHandlerObj != null) {
			m_nativeX = nativeXHandlerObj.GetComponent<NativeXHandler>();
		}

		DontDestroyOnLoad(nativeXHandlerObj);
	}

	/// <summary>
	/// Order matters here. The string manager must exist before CSpecialHitInfo, the overlay
	/// manager from Start is needed by the popups, and the network manager is created before the
	/// worker thread so tasks can reach it.
	/// </summary>
	private void init()
	{
		m_deviceID = SystemInfo.deviceUniqueIdentifier;

		ITextFileReader textFileReader = new UnityTextFileReader();
		TextFileManager = new TextFileManager(textFileReader);
		StringManager = new StringManager(TextFileManager, string.Empty, Constants.STRINGS_ID_DIRECTORY);

		CUtilities.logDebug("ENVIRONMENT:" + CUtilities.TARGET_ENVIRONMENT);

		CUtilities.logDebug("Checking for NativeX Support...");
		// Compatibility is decided by whether the operating system string contains that version
		// text.
		if (SystemInfo.operatingSystem.Contains("iPhone OS 5")) {
			CUtilities.logDebug("IOS 5 Detected. NativeX unsupported. Disabling.");
			CUtilities.NativeXSupported = false;
		} else {
			CUtilities.logDebug("NativeX Supported.");
			CUtilities.NativeXSupported = true;
		}

		m_failedToLoadTexture = (Texture2D)Resources.Load("Icons/caution_error");

		m_alertPopup = new AlertManager(m_overlayManager, m_overlaysAnchor);
		m_popupHUD = new ConfirmPopup_HUD(this, m_overlayManager, m_overlaysAnchor);


		m_classNameManager = new CCharacterClassNameManager();
		m_resourceManager = new CResourceManager(this);

		m_animationManager = new CAnimationManager();

		m_facebookSettings = new CFacebookSettings(this);
		m_twitterController = new TwitterController(this);
		InitialisePurchaseManager();
		InitialiseGameServicesManager();

		m_networkManager = new NetworkManager(this);
		CUtilities.logDebug("creating background thread");
		m_backgroundThread = new System.Threading.Thread(new ThreadStart(updateBackgroundThread));
		m_backgroundThread.Start();

		m_xmlPopupContainer = new CXML_PopupContainer(this, m_overlayManager, m_overlaysAnchor);


		if (m_nativeX != null) {
			NativeXCore.appWasRun();
		}

		var iOSAppId = NATIVEX_IOS_APP_ID;
		// The Android ID switches to the beta constant under the Beta target environment, and the
		// iOS ID is fixed.
		var AndroidAppId = CUtilities.TARGET_ENVIRONMENT == TargetEnvironment.Beta ? NATIVEX_ANDROID_BETA_APP_ID : NATIVEX_ANDROID_APP_ID;
		CUtilities.logDebug("NativeXCore.initialization iOS AppId:" + iOSAppId + " Android AppId: " + AndroidAppId + " START");
		var success = NativeXCore.initialization(new NativeXAndroid(AndroidAppId, "torbetia.celticheroes", "Celtic Heroes", m_deviceID),
													new NativeXiOS(iOSAppId, "Celtic Heroes", m_deviceID));
		CUtilities.logDebug("NativeXCore.initialization iOS AppId:" + iOSAppId + " Android AppId: " + AndroidAppId + " STOPX");

		// Init Supersonic SDK
		CUtilities.logDebug("Supersonic init()");
		Supersonic.init();

		CUtilities.logDebug("*************device_id = " + m_deviceID + "********************");

		//Resetting activityTime here because touching the screen doesn't get picked up for UI elements.
		UIEventListener.Get(gameObject).onPress += delegate(GameObject x, bool y) {
			ResetLastActivityTime();
		};

		UIEventListener.Get(gameObject).onDrag += delegate(GameObject x, Vector2 y) {
			ResetLastActivityTime();
		};



		// The NGUI generic event handler receives a copy of every UI event, so these listeners
		// reset the inactivity clock for presses, drags, input and selection anywhere.
		UICamera.genericEventHandler = gameObject;
		UIEventListener.Get(gameObject).onInput += delegate(GameObject x, string y) {
			ResetLastActivityTime();
		};

		UIEventListener.Get(gameObject).onSelect += delegate(GameObject x, bool y) {
			ResetLastActivityTime();
		};

		// These loaders parse their tables synchronously on the main thread, and a malformed line
		// throws out of init.
		m_soundManager = new CSoundManager(this);
		loadZoneNames();
		m_ParticleFileConfigManager = new CParticleFileConfigManager(this);
		m_shaderManager = new ShaderManager();
		m_ModelIDTemplateManager = new CModelIDTemplateManager(this);
		load3dsConfigs();
		m_masterItemsManager = new CItemManager(this);
		loadConversationLookups();
		m_Emitters = new CEmitterList(this, -1, false);
		m_AnimatedTextureManager = new CAnimatedTextureManager();
		m_PVPTitlesManager = new CPVPTitlesManager();
		m_specialHitInfo = new CSpecialHitInfo(StringManager);
	}

	CAnimationManager m_animationManager;

	public CAnimationManager GetAnimationManager()
	{
		return m_animationManager;
    }

	private void loadConversationLookups()
	{
		TextAsset convLookups = ResourceLocator.LoadTextAssetImmediately("conversation_lookup.txt");		//loading the text asset won't cause Unity to load any prefabs or other assets so it will help loading times to use this rather than direct file open, on Android at least...
		using (StringReader reader = new StringReader(convLookups.text)) {
			while (true) {
				string fileData = reader.ReadLine();
				if (fileData == null) {
					break;
				}
				string[] rawData = fileData.Split(new char[] { ' ' });
				switch (rawData[0]) {
					case "conv":
						int conv_ID = int.Parse(rawData[1]);
						string filename = rawData[2];
						m_ConversationLookups.Add(new CConversation_Lookup(conv_ID, filename, CConversation_Lookup.ConversationType.Static));
						break;
					case "dyn_conv":
						conv_ID = int.Parse(rawData[1]);
						filename = rawData[2];
						m_ConversationLookups.Add(new CConversation_Lookup(conv_ID, filename, CConversation_Lookup.ConversationType.Dynamic));
						CUtilities.logDebug("Dynamic converstion " + conv_ID + ", " + filename + ", loaded.");
						break;
				}
			}
		}
	}

	/// <summary>
	/// Linear search over the table. An unknown ID returns UNKNOWN rather than throwing.
	/// </summary>
	internal CConversation_Lookup.ConversationType getConversationType(int conversation_id)
	{
		for (int i = 0; i < m_ConversationLookups.Count; i++) {
			if (m_ConversationLookups[i].m_conversation_id == conversation_id) {
				return m_ConversationLookups[i].ConvType;
			}
		}
		return CConversation_Lookup.ConversationType.UNKNOWN;
	}

	/// <summary>
	/// An unknown ID returns an empty string.
	/// </summary>
	internal string getConversationFilename(int conversation_id)
	{
		for (int i = 0; i < m_ConversationLookups.Count; i++) {
			if (m_ConversationLookups[i].m_conversation_id == conversation_id) {
				return m_ConversationLookups[i].m_Filename;
			}
		}
		return string.Empty;
	}

	internal CCharacterClassNameManager GetClassNameManager()
	{
		return m_classNameManager;
	}

	internal void AddLine(string theName, string theText, HW_CHAT_BOX_CHANNEL textChannel, int textID)
	{
		if (m_game != null) {
			m_game.AddLine(theName, theText, textChannel, textID);
		}
	}

	/// <summary>
	/// Each record is a comma-separated line with nine fields, followed by as many mip lines as its
	/// fourth field says, each with four fields. "Y" is the only true value for the flags. The
	/// seventh field is parsed as an integer before it becomes a float, and the ninth uses
	/// invariant-culture float parsing.
	/// </summary>
	private void load3dsConfigs()
	{
		TextAsset configFile = ResourceLocator.LoadTextAssetImmediately("3dsfiles.txt");
		using (StringReader reader = new StringReader(configFile.text)) {
			while (true) {
				string fileData = reader.ReadLine();
				if (fileData == null) {
					break;
				}
				string[] rawData = fileData.Split(new char[] { ',' });
				int id = int.Parse(rawData[0]);
				string filename = rawData[1];
				bool option1 = rawData[2].Equals("Y");
				int mipCount = int.Parse(rawData[3]);
				bool option2 = rawData[4].Equals("Y");
				bool option3 = rawData[5].Equals("Y");
				float value1 = int.Parse(rawData[6]);
				LOOPING_TYPE looping = (LOOPING_TYPE)int.Parse(rawData[7]);
				float value2 = float.Parse(rawData[8], System.Globalization.CultureInfo.InvariantCulture);
				float value3 = 0f;
				C3DSConfigs config = new C3DSConfigs(id, filename, mipCount, option1, option2, option3, value1, looping, value2, value3);
				// Mip lines are read inside the record loop, so a count that does not match the
				// following lines desynchronises every later record.
				for (int mip = 0; mip < mipCount; mip++) {
					string mipData = reader.ReadLine();
					string[] mipRawData = mipData.Split(new char[] { ',' });
					int mipIndex = int.Parse(mipRawData[0]);
					string mipFilename = mipRawData[1];
					int mipValue1 = int.Parse(mipRawData[2]);
					int mipValue2 = int.Parse(mipRawData[3]);
					config.addMipConfig(mipIndex, mipFilename, mipValue1, mipValue2);
				}
				m_3DSConfigs.Add(config);
			}
		}
	}

	/// <summary>
	/// Returns null for an unknown zone ID.
	/// </summary>
	internal string getZoneName(int in_ID)
	{
		for (int index = 0; index < m_ZoneDescriptors.Count; index++) {
			if (in_ID == m_ZoneDescriptors[index].m_index) {
				return m_ZoneDescriptors[index].m_screenName;
			}
		}
		return null;
	}

	/// <summary>
	/// Example: 95 plus 10 is clamped to 100.
	/// </summary>
	private void AddToProgress(float increment)
	{
		m_loadingProgress += increment;
		if (m_loadingProgress > 100) { //added in because async level load sometime causes a false alarm
			m_loadingProgress = 100;
		}
	}

	/// <summary>
	/// Does nothing unless a different state is pending. The old state is torn down first: the main
	/// menu is destroyed, or the game is destroyed. Unused resources are then unloaded, and the new
	/// state is set up. m_nextState is not cleared, so later calls return early while the two
	/// match.
	/// </summary>
	void ChangeToNewState()
	{
		if (m_state == m_nextState || m_nextState == Assets.Engine.Enums.ControllerState.None) {
			return;
		}

		CUtilities.logDebug("Changing to new state");

		switch (m_state) {
			case Assets.Engine.Enums.ControllerState.Menu:
				if (m_nextState == Assets.Engine.Enums.ControllerState.Character_Select) {
					m_uiMainMenu.SetNextPage(Assets.Engine.Enums.MainMenu.SIGNIN_PAGES.Connected);
				}
				// m_uiMainMenu must exist while in the Menu state, because it is dereferenced here
				// without a check.
				m_uiMainMenu.Destroy();
				m_uiMainMenu = null;
				break;
			case Assets.Engine.Enums.ControllerState.Normal_Game:
				CUtilities.logDebug("Destroying old game");
				DestroyGame();
				break;
		}

		ResourceLocator.UnloadUnusedResources();

		switch (m_nextState) {
			case Assets.Engine.Enums.ControllerState.Menu:		
				// Entering Menu without a main menu loads the low-end or full 3D scene, chosen by
				// the low-memory setting, and defers building the menu to the next frame through
				// m_loadMainMenuRequired.
				if (m_uiMainMenu == null) {
					if (m_settings.GetLowMemory()) {
						UnityEngine.Application.LoadLevel("3dscene_LowEnd");
					} else {
						UnityEngine.Application.LoadLevel("3dscene");
					}

					m_loadMainMenuRequired = true;
				} else {
					m_uiMainMenu.SetNextPage(Assets.Engine.Enums.MainMenu.SIGNIN_PAGES.MainMenu);
				}
				break;
			case Assets.Engine.Enums.ControllerState.Normal_Game:
				CUtilities.logDebug("Starting new game");
				ScreenController.StartNormalGame();
				break;
		}
		m_state = m_nextState;

	}

	/// <summary>
	/// Only records the request, and ChangeToNewState applies it at the start of the next Update. A
	/// request equal to the pending one is ignored. Menu, character select and character creation
	/// get a level-load screen unless one already exists in a mode other than Other.
	/// </summary>
	public void setState(Assets.Engine.Enums.ControllerState newState)
	{
		if (m_nextState == newState) {
			CUtilities.logDebug("next state == new state == " + newState);
			return;
		}
		CUtilities.logDebug("Setting new state on CONTROLLER to : " + newState);
		m_nextState = newState;

		if (newState == Assets.Engine.Enums.ControllerState.Menu ||
			newState == Assets.Engine.Enums.ControllerState.Character_Select ||
			newState == Assets.Engine.Enums.ControllerState.Character_Creation) {
			if (m_ControllerLoadingScreen == null || m_ControllerLoadingScreen.getMode() == ControllerLoadingScreen.LoadingScreenMode.Other) {
				setupLoadingScreen();
			}
		}
	}

	/// <summary>
	/// With a live menu, this only switches its page. Otherwise it requests the Menu state and
	/// remembers the page for when the menu is built.
	/// </summary>
	internal void startMenuPage(Assets.Engine.Enums.MainMenu.SIGNIN_PAGES pageType)
	{
		CUtilities.logDebug("Starting menu page inside function call");
		if (m_uiMainMenu != null) {
			m_uiMainMenu.SetNextPage(pageType);
		} else {
			CUtilities.logDebug("Main menu doesn't exist. Setting controller to menu state to create it.");
			setState(Assets.Engine.Enums.ControllerState.Menu);
			m_mainMenuPage = pageType;
		}
	}

	/// <summary>
	/// All timing in this class uses this Lidgren clock in seconds, not Unity's frame time.
	/// </summary>
	internal double SystemcurrentTimeSeconds()
	{
		return NetTime.Now;
	}

	internal double getGameTime()
	{
		return gameTime;
	}

	/// <summary>
	/// Marks the game loaded, queues the area music event, re-queries purchases and tells the
	/// server zoning is done. The shared PlayMusic event instance carries this music info.
	/// </summary>
	internal void LoadingGameLVLComplete()
	{
		m_loadingStage = Assets.Engine.Enums.LOADING_STATE.LOADING_STATE_COMPLETE;
		m_loaded = true;
		MusicInfo musicInfo = GetMusicInfo(MusicSituation.Area);
		EventManager.Instance.QueueEvent(GetCHEvent(CelticHeroesEvent.PlayMusic, musicInfo));

		QueryPurchaseInventory();
		m_networkManager.sendZoningFinished();
	}

	/// <summary>
	/// m_currentZoneID is updated even when no descriptor matches. m_zone and setZone change only
	/// on a match.
	/// </summary>
	internal void setGameZone(int zoneid)
	{
		if (m_game != null) {
			for (int index = 0; index < m_ZoneDescriptors.Count; index++) {
				if (zoneid == m_ZoneDescriptors[index].m_index) {
					m_game.m_zone = zoneid;
					m_game.setZone(m_ZoneDescriptors[index]);
					break;
				}
			}
			m_game.m_currentZoneID = zoneid;
		}
	}

	/// <summary>
	/// Each line is "index;file;screen name" split on semicolons, so screen names may contain
	/// spaces. Extra fields are ignored, and a line with fewer than three throws.
	/// </summary>
	private void loadZoneNames()
	{
		TextAsset zoneNames = ResourceLocator.LoadTextAssetImmediately("zone_names.txt");		//loading the text asset won't cause Unity to load any prefabs or other assets so it will help loading times to use this rather than direct file open, on Android at least...
		using (StringReader reader = new StringReader(zoneNames.text)) {
			while (true) {
				string fileData = reader.ReadLine();
				if (fileData == null) {
					break;
				}
				string[] separator = new string[] { ";" };
				string[] rawData = fileData.Split(separator, StringSplitOptions.None);
				int index = int.Parse(rawData[0]);
                string filename = rawData[1];
				string screenName = rawData[2];

				CZoneDesc zoneDesc = new CZoneDesc();
				zoneDesc.m_index = index;
				zoneDesc.setFileName(filename);
				zoneDesc.setScreenName(screenName);
				m_ZoneDescriptors.Add(zoneDesc);
			}
		}
	}

	internal void setPlayer(string player, uint playerID)
	{
		m_playerName = player;
		m_playerCharacterID = (int)playerID;
	}

	/// <summary>
	/// The scaling is computed once as floor(height / 160) / 2. Example: 1080 gives 6 / 2 = 3, and
	/// 600 gives 3 / 2 = 1.5. Below 160 it stays 0, objects are scaled to zero, and it is
	/// recomputed on the next call.
	/// </summary>
	internal static void resizeObject(GameObject obj)
	{
		if (m_uiScaling == 0) {
			m_uiScaling = (float)(System.Math.Floor(Screen.height / 160f) / 2);
		}

		obj.transform.localScale = new Vector3(m_uiScaling, m_uiScaling, m_uiScaling);
	}

	/// <summary>
	/// Writes m_nextState directly, which skips setState's loading-screen setup. The stored page is
	/// used when the menu is rebuilt.
	/// </summary>
	internal void startWorldSelect()
	{
		if (m_uiMainMenu != null) {
			m_uiMainMenu.SetNextPage(Assets.Engine.Enums.MainMenu.SIGNIN_PAGES.WorldSelect);
		} else {
			m_nextState = Assets.Engine.Enums.ControllerState.Menu;
			m_mainMenuPage = Assets.Engine.Enums.MainMenu.SIGNIN_PAGES.WorldSelect;
		}
	}

	System.Collections.IEnumerator WaitThenRemoveReconnectingScreen(int seconds) {
		yield return new WaitForSeconds(seconds);
		ScreenController.RemoveLoadingScreen();
	}

	/// <summary>
	/// The game is destroyed before its assets and item templates are released. The scene's
	/// GameController object is removed as well.
	/// </summary>
	internal void DestroyGame()
	{
		if (m_game != null) {
			m_game.destroy();
		}
		m_resourceManager.destroyAssets();
		m_game = null;
		Destroy(GameObject.Find("GameController"));
		m_masterItemsManager.clearItemTemplates();
	}

	/// <summary>
	/// Resetting startProcess too means an inactivity check later in the same frame sees zero
	/// elapsed time.
	/// </summary>
	internal void ResetLastActivityTime()
	{
		startProcess = SystemcurrentTimeSeconds();
		m_lastUserActivityTime = startProcess;
		m_lastUserActivitySentTime = m_lastUserActivityTime;
	}

	/// <summary>
	/// Example: a last report at 100.0 and a frame at 161.0 give 61 &gt; 60, so a report is due.
	/// </summary>
	private bool TimeToSendInactivityMessage()
	{
		if ((startProcess - m_lastUserActivitySentTime) > DEFAULT_INACTIVITY_MESSAGE_FREQ) {
			return true;
		}

		return false;
	}

	private void CheckInactivity()
	{
		if (TimeToSendInactivityMessage()) {
			// Reports idle time since the last real activity, not since the last report. An idle
			// player therefore sends growing values about once a minute.
			m_networkManager.SendInactivityMessage(startProcess - m_lastUserActivityTime);
			m_lastUserActivitySentTime = startProcess;
		}
	}

	private void setGameTimeRunning(bool _value)
	{
		gameTimeRunning = _value;
	}

	/// <summary>
	/// The message is logged even before init has created the alert manager, when no popup can be
	/// shown.
	/// </summary>
	internal void CreateAlert(string title, string message)
	{
		if (m_alertPopup != null) {
			m_alertPopup.CreateAlert(title,message);
		}

		CUtilities.logDebug("Alert - " + title + ":" + message);
	}

	/// <summary>
	/// Children are handled first, depth-first. Matching configs are looked up by the main texture
	/// name of each shared material. One AnimateTexture component per object is reused or added,
	/// and it animates the instanced material from renderer.materials at the same index.
	/// </summary>
	internal void FindAnimatedTextures(GameObject gameobject)
	{
		for (int charIndex = 0; charIndex < gameobject.transform.childCount; charIndex++) {
			FindAnimatedTextures(gameobject.transform.GetChild(charIndex).gameObject);
		}
		AnimateTexture texture = null;
		if (gameobject.renderer != null) {
			for (int count = 0; count < gameobject.renderer.sharedMaterials.Length; count++) {
				if (gameobject.renderer.sharedMaterials[count].mainTexture != null) {
					CAnimatedTextureConfig config = m_AnimatedTextureManager.getConfig(gameobject.renderer.sharedMaterials[count].mainTexture.name);
					if (config != null) {
						if (texture == null) {
							texture = gameobject.GetComponent<AnimateTexture>();
							if (texture == null) {
								texture = gameobject.AddComponent<AnimateTexture>();
							}
						}
						CAnimatedTexture data = new CAnimatedTexture(config, gameobject.renderer.materials[count]);
						texture.addConfig(data);
					}
				}
			}
		}
	}

	/// <summary>
	/// Same as the overload below with additionalID fixed to -1. Returns false when the popup HUD
	/// does not exist yet.
	/// </summary>
	internal bool AddConfirmPopup(string in_text, PopupDataContainer.POPUP_TYPE in_type, HW_SOUND_EFFECT_ID soundID, int in_ID = -1, int in_time = 0, int dataID = -1)
	{
		CUtilities.logDebug("AddConfirmPopup:" + in_type + " -" + in_text);
		if (m_popupHUD != null) {
			return m_popupHUD.AddPopup(in_text, in_type, soundID, in_ID, in_time, dataID, -1);
		}
		return false;
	}

	internal bool AddConfirmPopup(string in_text, PopupDataContainer.POPUP_TYPE in_type, HW_SOUND_EFFECT_ID soundID, int in_ID, int in_time, int dataID, int additionalID)
	{
		CUtilities.logDebug("AddConfirmPopup:" + in_type + " -" + in_text);
		if (m_popupHUD != null) {
			return m_popupHUD.AddPopup(in_text, in_type, soundID, in_ID, in_time, dataID, additionalID);
		}
		return false;
	}

	/// <summary>
	/// Only the info string is acted on, shown as an alert with a null title when it is not empty.
	/// </summary>
	internal void OpenAccountOptionsFromAccountAction(CAccountOptionsAction theAction,bool success,string infoString)
	{
		if (!String.IsNullOrEmpty(infoString)) {
			CreateAlert(null, infoString);
		}
	}

	/// <summary>
	/// Picks a status text by priority: account approval, then a pending move to character select,
	/// then the stage of a pending server wait. Only whether any text was chosen survives, as
	/// m_connectingToServer.
	/// </summary>
	private void SetWaitingForServerString()
	{
		string reconnectingStatus = string.Empty;
		string reconnectingStatus2 = string.Empty;

		if (InAppPurchaseInProgress) {
			reconnectingStatus = "Processing";
		}

		if (m_approvingAccount) {
			reconnectingStatus = "Processing";
		} else if (m_nextState == Assets.Engine.Enums.ControllerState.Character_Select) {
			//Changing from game to character select
			if (m_state == Assets.Engine.Enums.ControllerState.Normal_Game) {
				reconnectingStatus = "Exiting";
			} else if (m_state != Assets.Engine.Enums.ControllerState.Character_Select) { //Changing from menu to character select
				reconnectingStatus = "Processing";
			}
		} else if (m_networkManager != null && m_networkManager.m_waitingForServer == Assets.Engine.Enums.SERVER_ACKNOWLEDGEMENT.SERVER_ACKNOWLEDGEMENT_WAITING) {
			if (m_networkManager.m_connectionstage < Assets.Engine.Enums.NetworkConnectionStatus.CS_ConnectingToWorldServer) {
				switch (m_networkManager.m_connectionstage) {
					case Assets.Engine.Enums.NetworkConnectionStatus.CS_NotStarted:
					case Assets.Engine.Enums.NetworkConnectionStatus.CS_ConnectingToPatch:
						reconnectingStatus = "Connecting To Patch Server";
						break;
					case Assets.Engine.Enums.NetworkConnectionStatus.CS_FinishedConnectingToPatch:
						reconnectingStatus = "Finished With Patch Server";
						break;
					case Assets.Engine.Enums.NetworkConnectionStatus.CS_StartPatching:
						reconnectingStatus = "Start Patching";
						break;
					case Assets.Engine.Enums.NetworkConnectionStatus.CS_Patching:
						reconnectingStatus = "Patching";
						// While patching, the patcher fills in both status strings.
						m_networkManager.m_patcher.setPatchStateString(ref reconnectingStatus,ref reconnectingStatus2);
						break;
					case Assets.Engine.Enums.NetworkConnectionStatus.CS_FinishedPatching:
						reconnectingStatus = "Finished Patching";
						break;
					case Assets.Engine.Enums.NetworkConnectionStatus.CS_OpeningPorts:
						reconnectingStatus = "Opening Ports";
						break;
					case Assets.Engine.Enums.NetworkConnectionStatus.CS_ReadyToConnect:
						reconnectingStatus = "Finished initial Connection";
						break;
					default:
						reconnectingStatus = "Connecting";
						break;
				}
			} else {
				reconnectingStatus = "Connecting To World Server";
			}
		}

		m_connectingToServer = false;
		if (reconnectingStatus.Length > 0) {
			m_connectingToServer = true;
		}
	}

	/// <summary>
	/// A missing resource returns the shared fallback texture, which is null before init.
	/// </summary>
	internal static Texture2D LoadTextureForFilename(string filePath)
	{
		Texture2D retVal = (Texture2D)Resources.Load(filePath);
		if (retVal != null) {
			return retVal;
		}
		CUtilities.logDebug("failed to load texture : '" + filePath + "'");
		return m_failedToLoadTexture;
	}

	internal void ClearPlatinumBundles()
	{
		m_platinumBundles.Clear();
	}

	internal List<CPlatinumBundleInfo> GetPlatinumBundles()
	{
		return m_platinumBundles;
	}

	/// <summary>
	/// Positions are relative to the window. Example: a 400x200 window has its local centre at
	/// (200, 100), and the Quit button lands at (150, 115) with size 100x30.
	/// </summary>
	private void RenderStorageAlertWindow(int windowID)
	{
		float windowWidth = 100;
		float windowHeight = 30;

		//calculate window center
		float centerX = windowRect.center.x - windowRect.xMin;
		float centerY = windowRect.center.y - windowRect.yMin;

		GUI.Label(new Rect(centerX - windowWidth*0.9f, centerY - windowHeight*0.9f, windowWidth*1.8f, windowHeight*1.5f),"Please clear space on your device and retry");
		if (GUI.Button(new Rect(centerX - windowWidth / 2, centerY + windowHeight / 2, windowWidth, windowHeight), "Quit")) {
			CUtilities.QuitGame();
		}
	}

	/// <summary>
	/// Only runs when the game is ready. The page address is built from the stats website, last
	/// login name, world, character ID and name, then escaped so that characters such as spaces in
	/// the name become valid in the URL.
	/// </summary>
	internal void ShowStatsPage()
	{
		if (CGame.Ready) {
			string playerName = CGame.ThePlayer.CharacterData.GetName();
			int worldID = m_settings.GetLastSelectedWorldID();
			int charID = (int)CGame.ThePlayer.CharacterData.m_ServerCharacter_id;
			string page = CUtilities.CreateFormattedString("%@?uname=%@&world_id=%d&char_id=%d&char_name=%@&ipad=0", m_statsWebsite, m_settings.GetLastLoginUserName(), worldID, charID, playerName);
			page = Uri.EscapeUriString(page);
			CUtilities.logDebug("Opening URL  for States page: " + page);
			Application.OpenURL(page);
		}
	}

	private static void DebugLog(String msg)
	{
	}

	string startupArgs;

	/// <summary>
	/// Only stores the arguments and sets the flag. The login itself happens when the splash state
	/// ends.
	/// </summary>
	internal void SetLoginAsLastKnownCharOnStartup(object args)
	{
		loginAutomatically = true;
		startupArgs = args.ToString();
	}

	/// <summary>
	/// Expects the stored arguments as "username;character name;character ID", split on semicolons.
	/// The ID is parsed twice with int.Parse, so a missing or non-numeric third field throws. The
	/// connection starts with the CONTINUE action, which requests the character list after login.
	/// </summary>
	internal void LoginAsSpecifiedAccountAndCharacter()
	{
		CUtilities.logDebug("Logging in programatically for : " + startupArgs);
		string[] devLoginDetails = (startupArgs.Split(new Char[] { ';' }));
		string username = devLoginDetails[0];
		string PASSWORD = "<dev-password>"; 
		setPlayer(devLoginDetails[1], (uint)int.Parse(devLoginDetails[2]));
		m_settings.SetLastSelectedCharacterID(int.Parse(devLoginDetails[2]));
		m_settings.SetLastLoginUserName(username);
		m_settings.SetLastLoginPassword(PASSWORD);
		m_networkManager.SetCharacterDetailsForAutomatedLogin(m_playerName, m_playerCharacterID);
		m_networkManager.m_connectionstage = Assets.Engine.Enums.NetworkConnectionStatus.CS_NotStarted;
		m_networkManager.PrepareConnection(Assets.Engine.Enums.POST_CONNECT_ACTION.PCON_ACT_CONTINUE);
		m_settings.SetLastLoginType(0);
	}

	/// <summary>
	/// Matches case-insensitively. Example: "Hi [name]!" with "[NAME]" replaced by "Bob" becomes
	/// "Hi Bob!". Each new search starts at the position of the last replacement, not after it.
	/// </summary>
	private string CheckForReplace(string sourceString, string findString, string replaceString)
	{
		for (int index = sourceString.ToUpper().IndexOf(findString.ToUpper()); index > -1; index = sourceString.ToUpper().IndexOf(findString.ToUpper(), index)) {
			sourceString = (sourceString.Substring(0, index) + replaceString + sourceString.Substring(index + findString.Length));
		}
		return sourceString;
	}

	/// <summary>
	/// m_game and its player must exist, because both are dereferenced before the data check. The
	/// verbatim "\n" pattern turns literal backslash-n pairs into real newlines.
	/// </summary>
	public string DoStringSubstitutions(string sourceString)
	{
		CCharacterData data = m_game.GetPlayer().CharacterData;
		if (data != null) {
			sourceString = CheckForReplace(sourceString, "[NAME]", data.GetName());
			sourceString = CheckForReplace(sourceString, "[RACE]", m_game.m_controller.GetClassNameManager().GetRaceNameForType(data.GetRaceType()));
			sourceString = CheckForReplace(sourceString, "[CLASS]", m_game.m_controller.GetClassNameManager().GetClassNameForType(data.GetClassType()));

			sourceString = CheckForReplace(sourceString, @"\n", "\n");
		} else {
			CUtilities.logDebug("Conversation Parsing: No player data found!");
		}

		return sourceString;
	}

    private readonly IDictionary<MusicSituation, MusicInfo> musicInfoDictionary;
    private readonly IDictionary<CelticHeroesEvent, IEvent> chEventsDictionary;

    /// <summary>
    /// Only Menu, Area and Combat are in the table, and any other value throws
    /// KeyNotFoundException.
    /// </summary>
    public MusicInfo GetMusicInfo(MusicSituation situation)
    {
        return musicInfoDictionary[situation];
    }

    /// <summary>
    /// Returns the same instance for every call with a given type and overwrites its data each
    /// time. An event fetched earlier and still queued will therefore carry the newest data.
    /// </summary>
    public IEvent GetCHEvent(CelticHeroesEvent eventType, object data = null)
    {
        IEvent existingEvent = chEventsDictionary[eventType];
        existingEvent.SetData(data);
        return existingEvent;
    }

    private readonly SoundInfo soundInfo;

    /// <summary>
    /// A single shared SoundInfo is refilled and returned on each call, so a caller must use it
    /// before the next call.
    /// </summary>
    public SoundInfo GetSoundInfo(GameObject soundGameObject, HW_SOUND_EFFECT_ID action, int race, GENDER gender, int subType)
    {
        soundInfo.UpdateSoundInfo(soundGameObject, action, race, gender, subType);
        return soundInfo;
    }

    /// <summary>
    /// Built once in the constructor. These three keys are the only ones GetMusicInfo can find.
    /// </summary>
    private static IDictionary<MusicSituation, MusicInfo> GetMusicInfoDictionary()
    {
        var newDictionary = new Dictionary<MusicSituation, MusicInfo>();
        newDictionary.Add(MusicSituation.Menu, new MusicInfo(MusicSituation.Menu));
        newDictionary.Add(MusicSituation.Area, new MusicInfo(MusicSituation.Area));
        newDictionary.Add(MusicSituation.Combat, new MusicInfo(MusicSituation.Combat));
        return newDictionary;
    }

    /// <summary>
    /// Holds one reusable event per type for GetCHEvent. Other types throw KeyNotFoundException
    /// when fetched.
    /// </summary>
    private static IDictionary<CelticHeroesEvent, IEvent> GetChEventsDictionary()
    {
        var newDictionary = new Dictionary<CelticHeroesEvent, IEvent>();
        newDictionary.Add(CelticHeroesEvent.PlaySound, new CHEvent(CelticHeroesEvent.PlaySound));
        newDictionary.Add(CelticHeroesEvent.PlayMusic, new CHEvent(CelticHeroesEvent.PlayMusic));
        newDictionary.Add(CelticHeroesEvent.StopMusic, new CHEvent(CelticHeroesEvent.StopMusic));
        return newDictionary;
    }
}
