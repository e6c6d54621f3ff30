/*
 * Drives the client side of a Lidgren connection as a staged state machine. Each call to update()
 * reads up to 50 queued messages into HandleMessage while a connection exists or world selection
 * is pending. Before a connection is established, it steps connect() through the stages up to
 * CS_Connecting. Once connected, it sends the login or account action chosen by
 * m_PostConnectAction. HandleMessage turns status changes into stage moves and passes data
 * messages to processCommand. m_connectionstage, m_connectionAttempts and the m_readyTo* flags are
 * the state that connect(), update() and HandleMessage share.
 */
using Assets;
using Assets.Engine;
using Lidgren.Network;
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Threading;

using Assets.Engine.Enums;
using MainMenu = Assets.Engine.Enums.MainMenu;
using Assets.Main.Script.networking_classes;

public partial class NetworkManager
{
    public bool m_loggedIn;
	internal bool m_testingInternet = false;
	/// <summary>
	/// Static, so one internet-check result is shared by every instance; CheckInternetSettings
	/// writes it.
	/// </summary>
	public static bool internetAvailable;
	/// <summary>
	/// When no connection exists and world selection is not pending, update() returns early unless
	/// this is true.
	/// </summary>
	public bool m_readyToConnect = false;
	public bool m_readyToLogin = false;
	/// <summary>
	/// If this is set when the status becomes Connected, HandleMessage logs in at once with the
	/// controller's stored username and password.
	/// </summary>
	public bool m_awaitingLogin = false;
	int m_serverPatchVersion;
	/// <summary>
	/// Reset to the controller's current seconds when patch connection starts, at several connect()
	/// stages and in startWaitingForServerReply.
	/// </summary>
	internal double m_timeWaitingForServerStart = 0;
	public NetConnectionStatus m_ConnectionStatus;
	public SERVER_CONNECTION_ERRROR m_LastConnectionError = SERVER_CONNECTION_ERRROR.SCE_NO_ERROR;
    public NetClient m_client;
	NetConnection m_connection;
	/// <summary>
	/// Chosen before connecting; update() reads it once the stage is CS_Connected and
	/// m_readyToLogin is set, to decide whether to log in, create an account or change account
	/// options.
	/// </summary>
	public POST_CONNECT_ACTION m_PostConnectAction;
	CAccountOptionsAction m_accountAction;
	const bool DEBUG_SOCKET = false;
	const bool ALLOW_ACCESS_TO_BETA_SERVERS = true;
    public const bool ALLOW_ACCESS_TO_PRIVATE_SERVERS = true;
	int logCounter = 0;
	internal CController m_controller;
	/// <summary>
	/// Current stage of the connection state machine; update() compares its numeric value against
	/// CS_Connecting to decide whether connect() still drives it.
	/// </summary>
	public NetworkConnectionStatus m_connectionstage = NetworkConnectionStatus.CS_NotStarted;

    internal CPatcher m_patcher;
    internal List<CWorldData> m_worldList = new List<CWorldData>();
    internal CWorldData m_currentWorld;
    /// <summary>
    /// Counts patch-connection tries, which give up at 7, and world-connection tries, which give up
    /// at 2; CS_FinishedConnectingToPatch and CS_OpeningPorts reset it to 0 between the two phases.
    /// </summary>
    internal int m_connectionAttempts = 0;
    internal SERVER_ACKNOWLEDGEMENT m_waitingForServer = SERVER_ACKNOWLEDGEMENT.SERVER_ACKNOWLEDGEMENT_NO_REQUEST;
    internal double MAX_INTERNET_CHECK_TIME = 2;

    string automatedLoginPlayerName;
    int automatedLoginCharacterID;
    public uint m_sessionID;
    public float HW_NETWORK_TIME_TIME_ROLLBACK = 1f;
    public NetworkCommandStatus m_currentCommandStatus = NetworkCommandStatus.Outstanding;
    internal string m_currentNetworkCommandReplyString = String.Empty;

    NetPeerConfiguration config;

    public NetworkLatency m_LatencyInd;

    DateTime lastMobUpdate;

    private readonly CH_TradeNetworkHandler m_tradeNetworkHandler;
    internal CH_TradeNetworkHandler TradeNetworkHandler { get { return m_tradeNetworkHandler; } }

    private readonly CH_PVPNetworkHandler m_pvpNetworkHandler;
    internal CH_PVPNetworkHandler PvpNetworkHandler { get { return m_pvpNetworkHandler; } }

    private readonly CH_PartyNetworkHandler m_partyNetworkHandler;
    internal CH_PartyNetworkHandler PartyNetworkHandler { get { return m_partyNetworkHandler; } }

    private readonly CH_ClanNetworkHandler m_clanNetworkHandler;
    internal CH_ClanNetworkHandler ClanNetworkHandler { get { return m_clanNetworkHandler; } }

    private readonly CH_FriendNetworkHandler m_friendNetworkHandler;
    internal CH_FriendNetworkHandler FriendNetworkHandler { get { return m_friendNetworkHandler; } }

    private readonly CH_ShopNetworkHandler m_shopNetworkHandler;
    internal CH_ShopNetworkHandler ShopNetworkHandler { get { return m_shopNetworkHandler; } }

    private readonly MailNetworkHandler m_mailNetworkHandler;
    internal MailNetworkHandler MailNetworkHandler { get { return m_mailNetworkHandler; } }

    private readonly CH_ItemShopNetworkHandler m_itemShopNetworkHandler;
    internal CH_ItemShopNetworkHandler ItemShopNetworkHandler { get { return m_itemShopNetworkHandler; } }

    private readonly TokenVendorNetworkHandler m_tokenVendorNetworkHandler;
    internal TokenVendorNetworkHandler TokenVendorNetworkHandler { get { return m_tokenVendorNetworkHandler; } }

    /// <summary>
    /// Builds every feature handler with this manager as its owner, then creates and starts the
    /// NetClient straight away, so m_client is non-null before the first update().
    /// </summary>
    internal NetworkManager(CController controller)
    {
        m_controller = controller;

        m_tradeNetworkHandler = new CH_TradeNetworkHandler(controller, this);

        m_pvpNetworkHandler = new CH_PVPNetworkHandler(controller, this);

        m_partyNetworkHandler = new CH_PartyNetworkHandler(controller, this);

        m_clanNetworkHandler = new CH_ClanNetworkHandler(controller, this);

        m_friendNetworkHandler = new CH_FriendNetworkHandler(controller, this);

        m_shopNetworkHandler = new CH_ShopNetworkHandler(controller, this);

        m_mailNetworkHandler = new MailNetworkHandler(controller, this);

        m_itemShopNetworkHandler = new CH_ItemShopNetworkHandler(controller, this);

        m_tokenVendorNetworkHandler = new TokenVendorNetworkHandler(controller, this);

        m_LatencyInd = new NetworkLatency(this);

        // Lidgren only lets peers connect when their application identifiers match, so this string
        // has to equal the server's.
        config = new NetPeerConfiguration("Chat");
        m_client = new NetClient(config);
        m_client.Start();
	}
	
	/// <summary>
	/// Adds the connection's measured remote clock offset to local NetTime to estimate the server
	/// clock in seconds; returns 0 when no connection exists.
	/// </summary>
	public double getServerTime()
	{
        if (m_connection != null)
		    return (m_connection.RemoteTimeOffset + NetTime.Now);
        return 0;
	}

    void Start()
    {
    }

    /// <summary>
    /// Clearing both ready flags and the post-connect action means that, once no connection exists,
    /// update() returns early and no login is sent when the main menu opens.
    /// </summary>
    void bailOutToMainMenu()
    {
        m_readyToConnect = false;
        m_readyToLogin = false;

        m_PostConnectAction = POST_CONNECT_ACTION.PCON_ACT_NO_ACTION;
        
        m_controller.startMenuPage(MainMenu.SIGNIN_PAGES.MainMenu);
        m_controller.DestroyLoadingScreenRequired = true;
    }

    /// <summary>
    /// Chooses m_currentWorld from m_worldList. Example with saved ID 5 and worlds [2, 5]: index 1
    /// matches and, if unblocked, world 5 is chosen. If world 5 is blocked, the result is null and
    /// the fallback is skipped.
    /// </summary>
    internal void setSelectedWorld()
    {
        CUtilities.logDebug("selected world " + m_controller.m_settings.GetLastSelectedWorldID());

        int lastWorldID = m_controller.m_settings.GetLastSelectedWorldID();

        for (int x = 0; x < m_worldList.Count; x++)
        {
            if (lastWorldID == m_worldList[x].GetWorldID())
            {
                if (!m_worldList[x].GetBlocked())
                {
                    m_currentWorld = m_worldList[x];
                }
                else
                {
                    m_currentWorld = null;
                }
                return;
            }
            else if ( lastWorldID < 0 && m_worldList[x].GetWorldID() > 1)
            {
                if (!m_worldList[x].GetBlocked() && (m_worldList[x].GetLoginAvailable() || m_worldList[x].GetStatusCode() != CWorldData.StatusCode.Closed) )
                {
                    m_currentWorld = m_worldList[x];
                    m_controller.m_settings.SetLastSelectedWorldID(m_currentWorld.GetWorldID());
                    CUtilities.logDebug("autoSelecting world" + m_currentWorld.GetWorldID() + " name " + m_currentWorld.GetName());
                    return;
                }
            }
        }
        // The fallback only checks for unblocked and ID above 1, not login status. If a world from
        // an earlier call is still set because nothing here returned, or the list is empty, the
        // else branch clears it.
        if(m_currentWorld == null && m_worldList.Count > 0)
        {
            for(int x = 0; x < m_worldList.Count && m_currentWorld == null; x++)
            {
                CWorldData world = m_worldList[x];
                if (!world.GetBlocked() && world.GetWorldID() > 1)
                {
                    m_currentWorld = world;
                    m_controller.m_settings.SetLastSelectedWorldID(m_currentWorld.GetWorldID());
                    CUtilities.logDebug("autoSelecting world" + m_currentWorld.GetWorldID() + " name " + m_currentWorld.GetName());
                    break;
                }
            }
        }
        else
        {
            m_currentWorld = null;
        }
    }
    internal void SetConnectionState(NetworkConnectionStatus newVal)
    {
        m_connectionstage = newVal;
    }
   
    /// <summary>
    /// Marks a request as outstanding and stamps when the wait began in
    /// m_timeWaitingForServerStart.
    /// </summary>
    internal void startWaitingForServerReply()
    {
        m_waitingForServer = SERVER_ACKNOWLEDGEMENT.SERVER_ACKNOWLEDGEMENT_WAITING_FOR_SERVER;
        m_timeWaitingForServerStart = m_controller.SystemcurrentTimeSeconds();
    }

    /// <summary>
    /// Advances at most one stage per call, so update() has to keep calling it. Stages such as
    /// CS_Connecting and CS_Connected do nothing here, because HandleMessage moves them on when the
    /// status changes.
    /// </summary>
    void connect()
    {
        // Recreates the client if it was cleared, using the same configuration as the constructor.
        if (m_client == null)
        {
            m_client = new NetClient(config);
            m_client.Start();
        }
        switch (m_connectionstage)
        {
            case NetworkConnectionStatus.CS_NotStarted:
                {
                    // Each call in CS_NotStarted under 7 attempts starts connectToPatch on a new
                    // thread after moving the stage to CS_ConnectingToPatch.
                    if (m_connectionAttempts < 7)
                    {
                        CUtilities.logDebug("connection attempts: " + m_connectionAttempts);
                        m_timeWaitingForServerStart = m_controller.SystemcurrentTimeSeconds();
                        SetConnectionState(NetworkConnectionStatus.CS_ConnectingToPatch);
                        Thread test = new Thread(new ThreadStart(connectToPatch));
                        test.Start();
                    }
                    else
                    {
                        m_LastConnectionError = SERVER_CONNECTION_ERRROR.SCE_FAILED_TO_FIND_PATCH_SERVER;
                        // Bumping the count from 7 to 8 makes the internet test and disconnect
                        // happen only once. Later calls just keep the patch-server error set.
                        if (m_connectionAttempts == 7 )
                        {
                            m_connectionAttempts++;
                            if (!m_testingInternet)
                            {
                                createTestPing();
                                disconnect();
                            }
                        }
                    }
                    break;
                }
            case NetworkConnectionStatus.CS_FinishedConnectingToPatch:
                {
                    m_connectionAttempts = 0;
                    m_LastConnectionError = SERVER_CONNECTION_ERRROR.SCE_NO_ERROR;
                    SetConnectionState(NetworkConnectionStatus.CS_StartPatching);
                    break;
                }
            // Patching is skipped: the stage jumps straight to CS_FinishedPatching.
            case NetworkConnectionStatus.CS_StartPatching:
                {
                    m_connectionstage = NetworkConnectionStatus.CS_FinishedPatching;
                    break;
                }
            case NetworkConnectionStatus.CS_Patching:
                {

                    break;
                }
            case NetworkConnectionStatus.CS_FinishedPatching:
                {
                    m_timeWaitingForServerStart = m_controller.SystemcurrentTimeSeconds();

                    setSelectedWorld();

                    // With no usable world, requests stop and world selection opens;
                    // CS_NeedWorldSelect still lets update() drain messages.
                    if (m_currentWorld == null)
                    {
                        m_waitingForServer = SERVER_ACKNOWLEDGEMENT.SERVER_ACKNOWLEDGEMENT_NO_REQUEST;
                        SetConnectionState(NetworkConnectionStatus.CS_NeedWorldSelect);
                        m_controller.startWorldSelect();
                    }
                    else
                    {
                        SetConnectionState(NetworkConnectionStatus.CS_OpeningPorts);
                    }
                    break;
                }
            case NetworkConnectionStatus.CS_OpeningPorts:
                {
                    m_timeWaitingForServerStart = m_controller.SystemcurrentTimeSeconds();
                    // Resetting here gives the world connection its own retry budget, which
                    // HandleMessage checks against 2.
                    m_connectionAttempts = 0;
                    SetConnectionState(NetworkConnectionStatus.CS_ReadyToConnect);
                    break;
                }
            case NetworkConnectionStatus.CS_ReadyToConnect:
                {

                    // m_currentWorld is non-null here, because CS_OpeningPorts is only reached
                    // when setSelectedWorld found a world.
                    m_connectionAttempts++;
                    m_connection = m_client.Connect(m_currentWorld.GetIP(), m_currentWorld.GetPortNo());

                    SetConnectionState(NetworkConnectionStatus.CS_Connecting);
                    break;
                }
            case NetworkConnectionStatus.CS_Connecting:
                break;
            case NetworkConnectionStatus.CS_Connected:
                break;
            case NetworkConnectionStatus.CS_ConnectionLost:
                break;
            default:
                break;
        }
    }
    /// <summary>
    /// Only raises the flag; the actual check runs at the end of the next update().
    /// </summary>
    internal void createTestPing()
    {
        m_testingInternet = true;
        
    }
    /// <summary>
    /// Blocks the caller while it opens an HTTP stream. Any exception counts as no internet and
    /// shows an alert. Either way the flag is cleared, so one request produces one check.
    /// </summary>
    internal void CheckInternetSettings()
    {
        if (m_testingInternet)
        {
            try
            {
                CUtilities.logDebug("Try webclient");
                using (var client = new System.Net.WebClient())
                using (var stream = client.OpenRead("http://www.google.com"))
                {
                    CUtilities.logDebug("Return true - we have internet!");
                    m_testingInternet = false;
                    internetAvailable = true; 
                }

            }
            catch
            {
                CUtilities.logDebug("Return false - we have do not have internet!");
                string cTitle = "No Internet Connection";
                string cMessage = "Please check your settings and try again.";
                m_controller.CreateAlert(cTitle, cMessage);
                m_testingInternet = false;
                internetAvailable = false;
            }
        }
    }

    internal void update()
    {
        if (m_connection != null ||
            m_connectionstage == NetworkConnectionStatus.CS_NeedWorldSelect)
        {
            if (m_client != null)
            {
                // At most 50 messages are read per call to bound the work; the rest stay queued
                // for the next call.
                for (int a = 0; a < 50; a++)
                {
                    // m_client is checked again before every read, not just once before the loop.
                    if (m_client != null)
                    {
                        NetIncomingMessage msg = m_client.ReadMessage();
                        if (msg != null)
                        {
                            HandleMessage(msg);
                        }
                        else
                        {
                            break;
                        }
                    }
                    else
                    {
                        break;
                    }
                }
            }
        }

        else
        if (!m_readyToConnect)
        {
            return;
        }

        // Which stages reach connect() depends on the numeric order of NetworkConnectionStatus:
        // every value at or below CS_Connecting goes there.
        if ((int)m_connectionstage <= (int)NetworkConnectionStatus.CS_Connecting)
        {
            connect();
        }
        else
        if (m_connectionstage == NetworkConnectionStatus.CS_Connected)
        {
            if (m_readyToLogin)
            {
                CUtilities.logDebug("ready to login");

                if (m_PostConnectAction == POST_CONNECT_ACTION.PCON_ACT_CREATE_ACCOUNT)
                {
                    sendAccountCreate(m_controller.m_settings.GetGuestPass(), GuestPassForUsername(m_controller.m_settings.GetGuestPass()), AccountCreate.Username, AccountCreate.Password);
                }
                else if (m_PostConnectAction == POST_CONNECT_ACTION.PCON_ACT_CONTINUE || m_PostConnectAction == POST_CONNECT_ACTION.PCON_ACT_LOGIN)
                {
                    // The stored login type is cast from an int. A value matching none of the
                    // three cases sends nothing, yet m_readyToLogin is still cleared below.
                    Registration_Type loginType = (Registration_Type)m_controller.m_settings.GetLastLoginType();

                    switch (loginType)
                    {
                        case Registration_Type.Normal:
                            login(m_controller.m_settings.GetLastLoginUserName(), m_controller.m_settings.GetLastLoginPassword());
                            break;

                        case Registration_Type.Guest:
                            loginGuest(m_controller.m_settings.GetGuestPass());
                            break;

                        case Registration_Type.Facebook:
                            loginFacebook(m_controller.m_settings.GetLastLastOtherLogin());
                            break;
                    }
                }
                else if (m_PostConnectAction == POST_CONNECT_ACTION.PCON_ACT_CHANGE_ACCOUNT)
                {
                    SendAccountOptionChange(m_accountAction);
                }

                // Cleared after dispatch so the login or account request goes out only once per
                // connection.
                m_readyToLogin = false;
            }
            else if (m_connection.Status == NetConnectionStatus.Disconnected)
            {
                CUtilities.logDebug("NetConnectStatus update: Disconnected");
                string reason = String.Empty;
                m_readyToConnect = false;
                if (m_loggedIn)
                {
                    m_loggedIn = false;
                    if (reason != null && reason.Length > 0)
                    {
                        m_controller.CreateAlert("Connection lost", reason);
                    }
                    else
                    {
                        m_controller.CreateAlert("Connection lost", "Disconnected from server, please try again.");
                    }
                }
                m_loggedIn = false;

                m_controller.startMenuPage(MainMenu.SIGNIN_PAGES.MainMenu);
                disconnect();
            }
        }

        // Runs on every update that gets this far, but does work only after createTestPing has set
        // the flag.
        CheckInternetSettings();
    }

    private void HandleMessage(NetIncomingMessage msg)
    {
        switch (msg.MessageType)
        {
            // All Lidgren diagnostic types carry a text payload, read here as one string.
            case NetIncomingMessageType.Error:
            case NetIncomingMessageType.VerboseDebugMessage:
            case NetIncomingMessageType.DebugMessage:
            case NetIncomingMessageType.WarningMessage:
            case NetIncomingMessageType.ErrorMessage:
                {
                    string error = msg.ReadString();

                    if (!String.IsNullOrEmpty(error))
                    {
                        // A socket exception forces logout and the main menu, except in the Test
                        // environment and on the Windows player, where it is only logged.
                        if (error.Contains("SocketException"))
                        {
                            if ((CUtilities.TARGET_ENVIRONMENT != TargetEnvironment.Test) &&
                                Application.platform != RuntimePlatform.WindowsPlayer)
                            {
                                logout();
                                m_controller.startMenuPage(MainMenu.SIGNIN_PAGES.MainMenu);
                            }
                        }
                    }

                    CUtilities.logDebug(error);
                    break;
                }

            case NetIncomingMessageType.StatusChanged:
                {
                    // The new status is read from m_connection, not from the message, so status
                    // messages are ignored while no connection object exists.
                    if (m_connection != null)
                    {
                        CUtilities.logDebug("connection status changed " + m_connection.Status);


                        if (m_connection.Status == NetConnectionStatus.Disconnected)
                        {
                            // A failed attempt while connecting drops the connection object. With
                            // world attempts reset to 0, the first failure leaves 1 and retries.
                            // The second leaves 2, which stops retrying and opens world selection.
                            if (m_connectionstage == NetworkConnectionStatus.CS_Connecting)
                            {
                                m_connection = null;
                                if (m_connectionAttempts < 2)
                                {
                                    SetConnectionState(NetworkConnectionStatus.CS_ReadyToConnect);
                                }
                                else
                                {
                                    SetConnectionState(NetworkConnectionStatus.CS_NeedWorldSelect);
                                    m_readyToConnect = false;
                                    m_controller.startWorldSelect();
                                }
                            }
                        }
                        else if (m_connection.Status == NetConnectionStatus.Connected)
                        {
                            SetConnectionState(NetworkConnectionStatus.CS_Connected);

                            if (m_awaitingLogin)
                            {
                                login(m_controller.m_username, m_controller.m_password);
                            }
                        }
                    }
                    break;
                }

            case NetIncomingMessageType.DiscoveryResponse:
                {
                    // The cast to UnityEngine.Object uses Unity's overloaded null check, so a
                    // destroyed world-select object is treated as missing.
                    if ((UnityEngine.Object)m_controller.m_worldSelect != null)
                    {
                        m_controller.m_worldSelect.DiscoveryReturned(msg);
                    }

                    break;

                }

            // Application data goes to processCommand.
            case NetIncomingMessageType.Data:
                {
                    processCommand(msg);

                    break;
                }
            default:
                {
                    break;
                }
        }
    }
    #region logging section
    static Dictionary<string, int> el = new Dictionary<string, int>();
    #endregion
}
