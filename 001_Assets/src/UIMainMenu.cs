/*
 * Runs the game's main menu as a Unity behaviour. It finds the menu widgets, preloads character
 * meshes, shows the last login name, and each frame moves between sign-in pages, pulses the
 * touch-to-play and server-alert sprites, polls server status and runs the login flows. A page
 * change is requested through SetNextPage, which records the target and a start time; Update then
 * calls UpdateActivePage, which fades the current subpage out over PAGE_TRANSITION_TIME and waits
 * for the background camera before changeToPage tears down the old page and opens the new one. The
 * class is itself the subpage for the main menu page, so the same fade and destroy calls reach it.
 * Logins write the chosen type and credentials into the controller's settings and hand off to the
 * network manager; guest account creation and server status run as tasks queued on the controller,
 * and their results arrive through the static fields and the controller's ServerStatus object.
 */
using System;
using System.Collections.Generic;
using Assets.Engine.Enums;
using Assets.Engine.Enums.MainMenu;
using UnityEngine;
using Lidgren.Network;

public class UIMainMenu : MonoBehaviour, IButtonHandler, UIMainMenuSubPage
{
    private const float PAGE_TRANSITION_TIME = 0.3f;		// transition time in seconds
    private const float SERVER_STATUS_RECHECK_TIME = 60f;   // number of seconds between rechecks of the server status
    /// <summary>
    /// Smallest width of the sign-in box; refreshLoginUsername widens the box past this only when
    /// the scaled account label is wider.
    /// </summary>
    private const int MIN_ACCOUNT_BOX_SIZE = 115;
    public const float MAX_ZOOM_STEP = 10.0f;
    public const float MAXY_STEP = 4.0f;
    public const float HEAD_Y_OFFSET = -0.1f;
    private const float m_animationTotalTime = 1.5f;   // seconds, duration of the fade/grow animation
    private UIMainMenuSubPage m_currentSubPage;     // the current page displayed on-screen
    internal SIGNIN_PAGES m_nextPage = SIGNIN_PAGES.None;           // the page that was or is to be switched into
    private SIGNIN_PAGES m_currentPage;                   // the type of the current subpage
    private SIGNIN_PAGES m_previousPage;                   // the type of the previous page
    internal SIGNIN_PAGES m_previousOptionsPage = SIGNIN_PAGES.None;   // the type of the page which we going into options from
    /// <summary>
    /// Zero means no transition is running: UpdateActivePage and changeToPage only fade while this
    /// is above zero, and setting it to zero ends a fade where it stands.
    /// </summary>
    private double m_transitionStart;           // timestamp in seconds when the transition started
    /// <summary>
    /// Set by SetNextPage when a subpage is on screen, so the current page fades out first; cleared
    /// only in UpdateActivePage once the background camera has stopped moving.
    /// </summary>
    private bool m_pageClosing;                 // flag for whether the current page is fading
    private VERIFY_STATE m_userNameVerified = VERIFY_STATE.VERIFY_STATE_UNVERIFIED;
    /// <summary>
    /// While true, Update watches m_accountCreated each frame for success or failure.
    /// </summary>
    private bool m_creatingAccount = false;
    /// <summary>
    /// Static, so it is shared by every instance and reachable through AccountCreated; Update acts
    /// on SUCCESS or FAILED only while m_creatingAccount is set, and UNVERIFIED keeps it waiting.
    /// </summary>
    private static VERIFY_STATE m_accountCreated = VERIFY_STATE.VERIFY_STATE_UNVERIFIED;
    /// <summary>
    /// On a successful guest registration this value is stored as the guest pass and used for the
    /// guest login that follows.
    /// </summary>
    private static String m_newGuestAccount = String.Empty;
    private static String m_newOtherAccount = String.Empty;
    /// <summary>
    /// Chooses which branch of the success handling in Update runs once an account has been
    /// created.
    /// </summary>
    private static Registration_Type m_newRegType = Registration_Type.Normal;
    /// <summary>
    /// Set when an other-service sign-in has been started; CheckIfOtherLoginComplete polls for its
    /// outcome each frame until it succeeds or fails.
    /// </summary>
    private bool m_waitingForOtherLogin = false;
    private Registration_Type m_waitingForLoginType = Registration_Type.Normal;
    private String m_backgroundName = "3dscene";
    /// <summary>
    /// Faded inversely to the page by SetFadeVal and destroyed when the page is fully shown;
    /// replaced through the DisplayedCharacter setter.
    /// </summary>
    private CCharacter m_displayedCharacter;

    /// <summary>
    /// Dropped by changeToPage whenever the page being left is one of the three options pages.
    /// </summary>
    internal UIOptions m_optionsPage;
    private bool m_fadingForward = true;                   // whether we are fading the page we are on out of view or into view
    /// <summary>
    /// Lets the first-frame loading check in Update run once; after that frame it is true.
    /// </summary>
    private bool m_loadingComplete = false;				// flag to indication that loading of the scenes assets have completed
    private double m_startLoading;                          // game time when we started to load,
    /// <summary>
    /// Filled by addMeshesToList for each gender and released in OnDestroy.
    /// </summary>
    private PreLoadedRepository maleRepository;
    private PreLoadedRepository femaleRepository;
    private WWW www;
    private WWW www1;

    // --------------------- on-screen loading variables -----------------------
    private bool m_loadingScreenActive;                 // bool for whether the on screen loading is activated
    private UIPanel m_pnlMenuLoading;                   // panel for the loading screen stuff
    private GameObject m_rootLoadingLogo;               // object for the loading root for the logo
    private UILabel m_lblLoadingText;
    internal CharacterSelect m_uiCharSelect;			// character selector page
    internal CharacterCreate m_uiCharacterCreate;		// character creator page

    // --------------------- Main Menu UI Widget group -----------------------
    private GameObject m_pnlMain;			// main menu panel
    private GameObject m_container;			// container for all the main menu objects
    private GameObject m_btnAlert;          // alert button containing the warning sprite
    private GameObject m_btnEditor;			// editor button
    private GameObject m_btnContinue;		// continue button
    private GameObject m_btnSignIn;			// sign-in button
    private UILabel m_lblSignInAccount;     // label for the username of the current/last login
    private UISprite m_imgBackground;       // background of the signin button, containing the account and textbox components
    private UISprite m_imgTextbox;          // textbox of the sign-in button
    private GameObject m_btnTouch;			// touch to play button
    private GameObject m_imgTitle;			// Main Heroes title
    private UISprite m_imgServerStatusAlert;		// The alert icon for the current server status

    private GameObject m_camera;
    private Camera m_backgroundCam;
    private GameObject m_backgroundZone;
    // --------------------- end Main Menu UI Widget group -----------------------

    private CController m_controller;
    /// <summary>
    /// This panel's alpha is the main menu's fade value, returned by GetFadeVal; the touch-to-play
    /// and alert pulses are capped at it so they never outshine a page that is fading.
    /// </summary>
    private UIPanel m_uiPanel;
    private UIPanel m_touchPanel;
    /// <summary>
    /// Found lazily on the ZoneRoot object in several places and may stay null if that object is
    /// missing.
    /// </summary>
    private MenuBackgroundControl m_backgroundController;
    /// <summary>
    /// Set when the main menu opens and cleared when its fade-in finishes; while set, SetFadeVal
    /// drives the touch panel with the page and Update skips both pulse animations.
    /// </summary>
    private bool m_bTransitioning = false;

    // animation variables
    private bool m_waitingForServerStatus = false;
    /// <summary>
    /// Seconds since the previous Update, measured on the controller clock; both pulse animations
    /// advance by it.
    /// </summary>
    internal double m_deltaTime;
    /// <summary>
    /// Elapsed time within the current touch-to-play pulse, wrapped back to zero once a full cycle
    /// has passed.
    /// </summary>
    private double m_FadeAnimDuration = 0.0;
    /// <summary>
    /// Starts at zero, so on the first frame the delta equals the controller clock reading itself.
    /// </summary>
    private double m_lastUpdateTime = 0.0;
    /// <summary>
    /// Elapsed time within the current alert-icon pulse, reset the same way as m_FadeAnimDuration.
    /// </summary>
    private double m_AlertFadeAnimDuration = 0.0;
    private const float m_AlertAnimationTotalTime = 2.5f;   // seconds, duration of the fade/grow animation

    #region IMainMenuSubPage
    GameObject IButtonHandler.ButtonContainingObject
    {
        get
        {
            // Hands out this behaviour's own game object as the object holding the menu buttons.
            return base.gameObject;
        }
    }

    /// <summary>
    /// Compares the pressed object against the cached button references and runs that button's
    /// action; an object that matches none of them does nothing.
    /// </summary>
    void IButtonHandler.ButtonPressed(GameObject button)
    {
        if (button == m_btnAlert)
        {
            // The server's own message is shown only when the status is valid and non-empty; any
            // other case shows the fixed "no known issues" text.
            if (m_controller.ServerStatus.ServerStatusStringValid && m_controller.ServerStatus.ServerStatusString.Length > 0)
            {
                m_controller.CreateAlert("Server Status", m_controller.ServerStatus.ServerStatusString);
            }
            else
            {
                m_controller.CreateAlert("Server Status", "No known issues at this time.");
            }
        }
        else if (button == m_btnSignIn)
        {
            // With a guest pass stored, the sign-in button opens the main-menu options page
            // instead of the sign-in page.
            if (!String.IsNullOrEmpty(m_controller.m_settings.GetGuestPass()))
            {
                SetNextPage(SIGNIN_PAGES.MainMenuOptions);
            }
            else
            {
                SetNextPage(SIGNIN_PAGES.SignIn);
            }
        }
        else if (button == m_btnContinue)
        {
            // Continue prefers the stored username and password, falls back to the guest pass, and
            // does nothing if neither is stored; both logins pass the CONTINUE post-connect action
            // rather than LOGIN.
            if (!String.IsNullOrEmpty(m_controller.m_settings.GetLastLoginUserName()) && !String.IsNullOrEmpty(m_controller.m_settings.GetLastLoginPassword()))
            {
                Login(POST_CONNECT_ACTION.PCON_ACT_CONTINUE);
            }
            else if (!String.IsNullOrEmpty(m_controller.m_settings.GetGuestPass()))
            {
                LoginAsGuest(POST_CONNECT_ACTION.PCON_ACT_CONTINUE);
            }
        }
        else if (button == m_btnTouch)
        {
            CUtilities.logDebug("data in : " + Application.persistentDataPath);
            // Tapping anywhere on the touch-to-play layer logs in with whichever account type was
            // used last.
            LoginLastAccount();
        }
        else if (button == m_btnEditor)
        {
            // The editor button hands control to the dressup state of the controller.
            m_controller.setState(ControllerState.Dressup);
        }
    }

    internal UIMainMenuSubPage getCurrentSubPage()
    {
        // Can be null, for example during changeToPage or before the first page has opened, and is
        // this object while the main menu is shown.
        return m_currentSubPage;
    }

    /// <summary>
    /// These static accessors let code outside the menu write the account-creation result, new
    /// account names and registration type that Update reads.
    /// </summary>
    internal static VERIFY_STATE AccountCreated
    {
        get { return m_accountCreated; }
        set { m_accountCreated = value; }
    }
    
    internal static String NewGuestAccount
    {
        get { return m_newGuestAccount; }
        set { m_newGuestAccount = value; }
    }

    internal static String NewOtherAccount
    {
        get { return m_newOtherAccount; }
        set { m_newOtherAccount = value; }
    }

    internal static Registration_Type NewRegType
    {
        get { return m_newRegType; }
        set { m_newRegType = value; }
    }

    internal VERIFY_STATE UserNameVerified
    {
        get { return m_userNameVerified; }
        set { m_userNameVerified = value; }
    }

    internal bool CreatingAccount
    {
        get { return m_creatingAccount; }
        set { m_creatingAccount = value; }
    }

    internal CCharacter DisplayedCharacter
    {
        set {
            // A different character, or null, destroys the previous model before the reference is
            // replaced; assigning the current character again keeps its model.
            if (m_displayedCharacter != null && m_displayedCharacter != value)
            {
                m_displayedCharacter.DestroyModel();
            }
            m_displayedCharacter = value;
        }
    }

    internal SIGNIN_PAGES PreviousPage
    {
        // changeToPage records here the page being left each time it switches.
        get { return m_previousPage; }
        set { m_previousPage = value; }
    }
    #endregion

    #region Initialisation
    /// <summary>
    /// Full teardown of the menu, separate from UnityEngine.Object.Destroy, which the body calls
    /// for the zone and for this game object.
    /// </summary>
    internal void Destroy()
    {
        if (m_backgroundZone == null)
        {
            // The background zone is looked up by name when it was never cached, so it is
            // destroyed even if no controller was found for it.
            m_backgroundZone = GameObject.Find("ZoneRoot");
        }
        if (m_backgroundZone != null)
        {
            Destroy(m_backgroundZone);
            m_backgroundZone = null;
        }
		if (m_uiCharSelect != null)
		{
            // The current subpage is cleared first when it is one of the two persistent pages, so
            // the general branch below does not destroy it a second time.
            if (m_currentSubPage == m_uiCharSelect)
            {
                m_currentSubPage = null;
            }
			m_uiCharSelect.DestroySelf();
		}
		if (m_uiCharacterCreate != null)
		{
            if (m_currentSubPage == m_uiCharacterCreate)
            {
                m_currentSubPage = null;
            }
			m_uiCharacterCreate.DestroySelf();
		}
        // Any other current subpage is destroyed, but not this menu, whose own game object is
        // destroyed last.
        if (m_currentSubPage != null && m_currentSubPage != this)
        {
            m_currentSubPage.DestroySelf();
        }
        Destroy(gameObject);
	}

    private void Awake()
    {
        // Start of loading on the network clock; Update logs the time taken once loading is judged
        // complete.
        m_startLoading = NetTime.Now;
        CUtilities.SetUpButtonManager(this);

        // get pointers to the UI objects in the main menu page
        m_pnlMain = GameObject.Find("UIMainMenuPanel");
        m_container = GameObject.Find("container");
        m_btnAlert = GameObject.Find("btnAlert");
        // The editor button is removed from the scene at start-up and is not cached in
        // m_btnEditor.
        GameObject btnEditor = GameObject.Find("btnEditor");
        Destroy(btnEditor);
        // Scene objects are found by name and used without null checks, so every named object must
        // exist in the menu scene.
        m_imgServerStatusAlert = m_btnAlert.transform.Find("Alert").GetComponent<UISprite>();
        m_btnContinue = GameObject.Find("btnContinue");
        m_btnSignIn = GameObject.Find("btnSignIn");
        m_lblSignInAccount = m_btnSignIn.transform.Find("Account").GetComponent<UILabel>();
        m_imgBackground = m_btnSignIn.GetComponent<UISprite>();
        m_imgTextbox = m_btnSignIn.transform.FindChild("Textbox").GetComponent<UISprite>();
        m_btnTouch = GameObject.Find("btnTouch");

        // create the main pages objects
        GameObject tempPtr = (GameObject)UnityEngine.Resources.Load("prefabs/pages/UICharacterSelect");
        // The character select and create pages are instantiated once here and reused for the life
        // of the menu; SubpageOpened and changeToPage never destroy them. A missing prefab leaves
        // the field null.
        if (tempPtr != null)
        {
            GameObject tempPage = (GameObject)GameObject.Instantiate(tempPtr);
            tempPage.name = "UICharacterSelect";

            m_uiCharSelect = tempPage.GetComponent<CharacterSelect>();
        }
        tempPtr = (GameObject)UnityEngine.Resources.Load("prefabs/pages/UICharacterCreate");
        if (tempPtr != null)
        {
            GameObject tempPage = (GameObject)GameObject.Instantiate(tempPtr);
            tempPage.name = "UICharacterCreate";

            m_uiCharacterCreate = tempPage.GetComponent<CharacterCreate>();
        }

        // These panels are searched for only under this object, while the buttons above are found
        // anywhere in the scene by name.
        GameObject obj = CUtilities.RecursiveFind(this.gameObject, "UIMainMenuPanel");
        m_uiPanel = obj.GetComponent<UIPanel>();

        obj = CUtilities.RecursiveFind(this.gameObject, "TouchPanel");
        m_touchPanel = obj.GetComponent<UIPanel>();
        // The touch panel starts fully visible; updateTouchToPlay and SetFadeVal lower it later.
        m_touchPanel.alpha = 1f;

        m_camera = GameObject.Find("MainMenuCamera");

        obj = CUtilities.RecursiveFind(this.gameObject, "pnlMenuLoading");
        m_pnlMenuLoading = obj.GetComponent<UIPanel>();
        m_rootLoadingLogo = CUtilities.RecursiveFind(this.gameObject, "rootLoadingLogo");
        GameObject gloadingtext = CUtilities.RecursiveFind(m_rootLoadingLogo, "lblLoadingText");
        // The loading label is optional here; a missing label leaves the field null.
        if (gloadingtext != null)
        {
            m_lblLoadingText = gloadingtext.GetComponent<UILabel>();
        }

        // get the state of the world from the controller
        try
        {
            // Any exception in this block is swallowed, so a missing ControllerObject leaves
            // m_controller null; the status block below checks for that.
            m_controller = GameObject.Find("ControllerObject").GetComponent<CController>();
            m_controller.m_uiMainMenu = this;
            // The login type selects the label: 0 shows the stored username, 2 shows the stored
            // display name of the other login, and type 1, unknown types or empty names show
            // "Guest".
            switch (m_controller.m_settings.GetLastLoginType())
            {
                case 0:
                    if (!String.IsNullOrEmpty(m_controller.m_settings.GetLastLoginUserName()))
                    {
                        m_lblSignInAccount.text = m_controller.m_settings.GetLastLoginUserName();
                    }
                    else
                    {
                        m_lblSignInAccount.text = "Guest";
                    }
                    break;
                case 1:
                    m_lblSignInAccount.text = "Guest";
                    break;
                case 2:
                    if (!String.IsNullOrEmpty(m_controller.m_settings.GetLastLastOtherDisplay()))
                    {
                        m_lblSignInAccount.text = m_controller.m_settings.GetLastLastOtherDisplay();
                    }
                    else
                    {
                        m_lblSignInAccount.text = "Guest";
                    }
                    break;
                default:
                    m_lblSignInAccount.text = "Guest";
                    break;
            }

            // Setting next to MainMenu while current is None makes the SetNextPage below always
            // accept: even if the controller asks for MainMenu, the pending target is not yet
            // current. m_currentSubPage is still null, so no fade-out is started.
            m_currentPage = SIGNIN_PAGES.None;
            m_nextPage = SIGNIN_PAGES.MainMenu;
            SetNextPage(m_controller.m_mainMenuPage);
            // The controller's requested page is reset so the next time the menu loads it starts
            // on the main menu unless told otherwise.
            m_controller.m_mainMenuPage = SIGNIN_PAGES.MainMenu;
            if ((m_nextPage == SIGNIN_PAGES.CharacterSelect) || (m_nextPage == SIGNIN_PAGES.CharacterSelect))
            {
                if (m_backgroundController == null)
                {
                    GameObject ptr = GameObject.Find("ZoneRoot");
                    if (ptr != null)
                    {
                        m_backgroundController = ptr.GetComponent<MenuBackgroundControl>();
                    }
                }
                // When starting on character select, the ZoneRoot background controller is asked
                // to move to that page's position.
                if (m_backgroundController != null)
                {
                    m_backgroundController.MoveToPosition(m_nextPage, true);
                }
            }
            else if (m_nextPage == SIGNIN_PAGES.None)
            {
                // A None request from the controller falls back to the main menu.
                SetNextPage(SIGNIN_PAGES.MainMenu);
            }

            m_controller.ServerStatus.Reset();
        }
        catch (Exception)
        {
        }

        resize();

        // On the main menu there is no current subpage, so changeToPage opens the menu through
        // SubpageOpened(this); for any other start page the menu itself counts as the page being
        // left.
        if (m_nextPage == SIGNIN_PAGES.MainMenu)
        {
            m_currentSubPage = null;
        }
        else
        {
            m_currentSubPage = this;
        }
        // Toggle button settings based on server status
        if (m_controller != null)
        {
            // The status text and colour are copied under a lock on the ServerStatus object, and
            // the copies are used afterwards.
            string svrStatusString = string.Empty;
            string svrStatusColor = string.Empty;
            lock (m_controller.ServerStatus)
            {
                svrStatusString = m_controller.ServerStatus.ServerStatusString;
                svrStatusColor = m_controller.ServerStatus.ServerStatusColor;
            }

            // The alert button is turned on and tinted only for a valid, non-empty status with a
            // colour; otherwise it keeps whatever state it has in the scene.
            if ((m_controller.ServerStatus.ServerStatusStringValid) && (!string.IsNullOrEmpty(svrStatusString)))
            {
                // no alert if the server reports no issues
                if (!m_controller.ServerStatus.ServerStatusStringValid && svrStatusString.Length <= 0)
                {
                    m_btnAlert.SetActive(false);
                }
                else if (svrStatusColor.Length > 0)
                {
                    m_btnAlert.SetActive(true);
                    if (m_imgServerStatusAlert.gameObject != null)
                    {
                        m_imgServerStatusAlert.color = CUtilities.hexStringToColor(svrStatusColor);
                    }
                }  // end else
            }  // end if (m_serverController.serverStatusStringValid)

            // A stored character id of -1 means none was selected, so Continue is hidden.
            if (m_controller.m_settings.GetLastSelectedCharacterID() == -1)
            {
                m_btnContinue.SetActive(false);
            }
            else
            {
                m_btnContinue.SetActive(true);
            }
        } // end if (m_controller != null)
        loadPrecachedResources();
        // Shadow casters under ZoneRoot are scanned only when the device specification does not
        // use deferred rendering.
        if (!CController.m_SelectedDeviceSpecification.m_use_deferred)
        {
            CUtilities.scanForShadowCasters(GameObject.Find("ZoneRoot"));
        }
    }  
    void OnDestroy()
    {
        // Releases the references the preload repositories took on their resources.
        if (maleRepository != null)
        {
            maleRepository.deReferenceResources();
        }
        if (femaleRepository != null)
        {
            femaleRepository.deReferenceResources();
        }
    }

    private void resize()
    {
        CController.resizeObject(m_container);
        CController.resizeObject(m_btnTouch);
        // The touch button's collider is sized to the whole screen so a tap anywhere hits it, and
        // the main panel clips to a screen-sized rectangle centred at the origin.
        m_btnTouch.GetComponent<BoxCollider>().size = new Vector3((float)Screen.width, (float)Screen.height, 0.0f);
        m_pnlMain.GetComponent<UIPanel>().clipRange = new Vector4(0, 0,(float)Screen.width, (float)Screen.height);
        CController.resizeObject(m_rootLoadingLogo);
    }

    private void loadPrecachedResources()
    {
        // The impostor setting chooses the repository ids: 0 and 2 without impostors, 1 and 3 with
        // them, the first of each pair for male and the second for female.
        bool bGraphicImpostors = m_controller.m_settings.GetGraphicImpostors();
        if (!bGraphicImpostors)
        {
            maleRepository = new PreLoadedRepository(m_controller, 0);
            femaleRepository = new PreLoadedRepository(m_controller, 2);
        }
        else
        {
            maleRepository = new PreLoadedRepository(m_controller, 1);
            femaleRepository = new PreLoadedRepository(m_controller, 3);
        }
        // One model-id builder is reused for every gender, with SetGender called before each pass;
        // a fresh part list is built per gender.
        CModelIDs modelIDs = new CModelIDs(m_controller.m_ModelIDTemplateManager);
        CModelIDTemplateManager templateManager = m_controller.m_ModelIDTemplateManager;

        // The loop runs from GENDER_MALE up to but not including GENDER_NONE, relying on the enum
        // order, and adds every face, face accessory and hair template plus each class's starting
        // equipment.
        for (GENDER renderedGender = GENDER.GENDER_MALE; renderedGender < GENDER.GENDER_NONE; renderedGender++)
        {
            modelIDs.SetGender(renderedGender);
            List<CBodyPartData> list = new List<CBodyPartData>();
            foreach (CModelIDTemplate faceTemplate in templateManager.m_PCFaceModelIDTemplates)
            {
                // Each entry goes back through the template manager by its id, and the id returned
                // is added under the matching slot.
                modelIDs.AddComponent(list, templateManager.getFaceTemplate(faceTemplate.m_modelIDTemplate_id).m_modelIDTemplate_id, HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FACE);
            }
            foreach (CModelIDTemplate faceTemplate in templateManager.m_PCFaceAccessoryModelIDTemplates)
            {
                modelIDs.AddComponent(list, templateManager.getFaceTemplate(faceTemplate.m_modelIDTemplate_id).m_modelIDTemplate_id, HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_FACE_ACCESSORY);
            }
            foreach (CModelIDTemplate hairTemplate in templateManager.m_PCHairModelIDTemplates)
            {
                modelIDs.AddComponent(list, templateManager.getHairTemplate(hairTemplate.m_modelIDTemplate_id).m_modelIDTemplate_id, HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_HAIR);
            }

            // Classes are enumerated from CLASS_TYPE_WARRIOR up to CLASS_TYPE_NONE exclusive,
            // again relying on enum order.
            for (CLASS_TYPE type = CLASS_TYPE.CLASS_TYPE_WARRIOR; type < CLASS_TYPE.CLASS_TYPE_NONE; type++)
            {
                List<int> itemIDs = m_controller.GetClassNameManager().GetStartingEqiupmentForClass(type);
                for (int i = 0; i < itemIDs.Count; i++)
                {
                    CItemTemplate template = m_controller.m_masterItemsManager.GetItemTemplateForID(itemIDs[i]);
                    int modelID = template.GetModelID();
                    // The item's equip slot value is cast directly to a character slot id.
                    modelIDs.AddComponent(list, modelID, (HW_CHARACTER_SLOT_IDS)template.m_EquipSlot);
                }

                // Special case for a missed model that is required for a ranger
                if (type == CLASS_TYPE.CLASS_TYPE_RANGER)
                {
                    CItemTemplate template = m_controller.m_masterItemsManager.GetItemTemplateForID(15038);
                    if (template != null)
                    {
                        modelIDs.AddComponent(list, template.GetModelID(), HW_CHARACTER_SLOT_IDS.HW_SLOT_IDS_OFFHAND);
                    }  
                }
            }
            addMeshesToList(renderedGender, list);
        }
    }

    private void addMeshesToList(GENDER gender, List<CBodyPartData> theList)
    {
        // Every mesh of every part is queued at Immediate priority; a male gender goes to the male
        // repository and any other gender to the female one.
        for (int i = 0; i < theList.Count; i++)
        {
            CBodyPartData data = theList[i];
            List<CMeshData> meshes = data.GetMeshData();
            if (meshes.Count > 0)
            {
                for (int j = 0; j < meshes.Count; j++)
                {
                    if (gender == GENDER.GENDER_MALE)
                    {
                        maleRepository.AddItem(m_controller.m_resourceManager, meshes[j], CBGLoadingTask.Priority.Immediate);
                    }
                    else
                    {
                        femaleRepository.AddItem(m_controller.m_resourceManager, meshes[j], CBGLoadingTask.Priority.Immediate);
                    }
                }
            }
        }
    }

    #endregion

    #region Update
    /// <summary>
    /// Tick the main menu controller during the game loop
    /// </summary>
    void Update()
    {
        // Each frame runs in a fixed order: loading check, time delta, pulses, other-login poll,
        // page transitions, server status, loading overlay, account-creation result, and finally
        // storing the update time that the next delta is measured from. m_controller is used here
        // without a null check.
        if (m_loadingComplete == false)
        {
            bool allDone = true;

            // On the first frame the loading screen is flagged for removal unless the menu is
            // starting on character select.
            if (allDone && m_nextPage != SIGNIN_PAGES.CharacterSelect)
            {
                CUtilities.logDebug("@@@@@@@ Time taken to load everything=" +((NetTime.Now - m_startLoading) * 1000.0).ToString("F2"));
                m_controller.DestroyLoadingScreenRequired = true;
            }
            m_loadingComplete = allDone;
        }
        m_deltaTime = m_controller.SystemcurrentTimeSeconds() - m_lastUpdateTime;

        // always run the updatetouchtoplay function
        if (m_currentPage == SIGNIN_PAGES.MainMenu && !m_bTransitioning)
        {
            // Both pulses run only on the main menu once its opening transition has finished.
            updateTouchToPlay();
            updateServerStatus();
        }

        CheckIfOtherLoginComplete();

        // UpdateActivePage runs before UpdateConnecting, so a page change requested this frame is
        // handled before the loading overlay is considered.
        UpdateActivePage();
        if (m_currentPage == SIGNIN_PAGES.MainMenu)
        {
            UpdateMainMenu();
        }

        UpdateConnecting();

        if (m_creatingAccount)
        {
            // Success handling depends on the registration type; a failure only clears the
            // creating flag, and UNVERIFIED leaves the flag set so the check repeats next frame.
            if (m_accountCreated == VERIFY_STATE.VERIFY_STATE_SUCCESS)
            {
                m_creatingAccount = false;
                switch (m_newRegType)
                {
                    case Registration_Type.Normal:
                        String username = AccountCreate.Username;
                        // An empty username skips the whole block, but the creating flag has
                        // already been cleared, so the success is not handled again.
                        if (!String.IsNullOrEmpty(username))
                        {
                            MobileAppTracker.RegisterEvent(Application.platform, m_controller.m_deviceID, username, Registration_Type.Normal);
                            m_controller.m_settings.SetAccountActuallyRegistered(true);
                            m_controller.m_settings.SetLastLoginUserName(AccountCreate.Username);
                            m_controller.m_settings.SetLastLoginPassword(AccountCreate.Password);
                            // Clearing the guest pass means later sign-in and continue presses
                            // take the username path instead of the guest path.
                            m_controller.m_settings.SetGuestPass(string.Empty);
                            m_controller.m_settings.SetGuestRegisterRequired(false);

                            // now clear the create information
                            AccountCreate.Username = String.Empty;
                            AccountCreate.Password = String.Empty;

                            // The create-account reply has signed the new account in already; a
                            // registration asked for by support goes on to the e-mail page.
                            m_controller.m_settings.SetLastLoginType(0);
                            if (m_controller.m_openRegisterEmailAfter)
                            {
                                SetNextPage(SIGNIN_PAGES.RegisterEmail);
                            }
                        }
                        break;
                    case Registration_Type.Guest:
                        // The new guest pass is stored before the guest login is started.
                        m_controller.m_settings.SetGuestPass(NewGuestAccount);
                        MobileAppTracker.RegisterEvent(Application.platform, m_controller.m_deviceID, NewGuestAccount, Registration_Type.Guest);
                        LoginAsGuest(POST_CONNECT_ACTION.PCON_ACT_LOGIN);
                        break;
                    case Registration_Type.Facebook:
                        CFacebookSettings fbSettings = m_controller.getFacebookSettings();
                        // The service's user id and display name are stored as the last other
                        // login before the login is started.
                        m_controller.m_settings.SetLastOtherLogin(fbSettings.GetUserID());
                        m_controller.m_settings.SetLastOtherDisplay(fbSettings.GetName());
                        LoginWithFacebook(POST_CONNECT_ACTION.PCON_ACT_LOGIN);
                        break;
                }
                
            }
            else if (m_accountCreated == VERIFY_STATE.VERIFY_STATE_FAILED)
            {
                // A failed creation only clears the flag; no alert is raised and the page does not
                // change here.
                m_creatingAccount = false;
            }
        }

        // Stored after all the work of the frame, so the next delta covers the whole frame.
        m_lastUpdateTime = m_controller.SystemcurrentTimeSeconds();
    }

    internal void UpdateMainMenu()
    {
        if (m_controller != null)
        {
            double curTime = m_controller.SystemcurrentTimeSeconds();
            // A new status request is made when the last one is invalid or older than
            // SERVER_STATUS_RECHECK_TIME; with a check time of 100 s a new request goes out once
            // the clock passes 160 s.
            if (!m_controller.ServerStatus.ServerStatusStringValid || m_controller.ServerStatus.ServerStatusCheckTime + SERVER_STATUS_RECHECK_TIME < curTime)
            {
                // The requested flag keeps a second task from being queued while one is still
                // running.
                if (!m_controller.ServerStatus.ServerStatusStringRequested)
                {
                    m_controller.ServerStatus.ServerStatusRequested();

                    // The task is queued under a lock on the controller's background task queue,
                    // the same lock CreateGuestAccount takes.
                    ServerStatusTask task = new ServerStatusTask();
                    lock (m_controller.m_backgroundTasks)
                    {
                        m_controller.m_backgroundTasks.Enqueue(task);
                    }
                    m_waitingForServerStatus = true;
                }
            }

            // A result is applied only once per request, because the waiting flag is cleared as
            // soon as a valid status is seen.
            if (m_waitingForServerStatus && m_controller.ServerStatus.ServerStatusStringValid)
            {
                string serverStatusString = string.Empty;
                string serverStatusColor = string.Empty;
                // We use this lock as no one else uses the ServerStatusColor so we are confident that this will block any other access to the data while writing
                lock (m_controller.ServerStatus.ServerStatusColor)
                {
                    serverStatusString = m_controller.ServerStatus.ServerStatusString;
                    serverStatusColor = m_controller.ServerStatus.ServerStatusColor;
                }

                m_waitingForServerStatus = false;

                // no alert if the server reports no issues
                if (serverStatusString.Length <= 0)
                {
                    // An empty status hides the alert button altogether.
                    m_btnAlert.SetActive(false);
                }
                else if (serverStatusString.Length > 0)
                {
                    // A non-empty status re-enables the button with a white default colour, then
                    // tints the icon from the hex colour, or leaves it white when no colour was
                    // sent.
                    m_btnAlert.SetActive(true);

                    m_btnAlert.GetComponent<UIButton>().defaultColor = UnityEngine.Color.white;
                    m_btnAlert.GetComponent<UIButton>().isEnabled = true;

                    if (serverStatusColor.Length > 0)
                    {
                        if (m_imgServerStatusAlert.gameObject != null)
                        {
                            m_imgServerStatusAlert.color = CUtilities.hexStringToColor(serverStatusColor);
                        }
                    }
                    else
                    {
                        if (m_imgServerStatusAlert.gameObject != null)
                        {
                            m_imgServerStatusAlert.color = UnityEngine.Color.white;
                        }
                    }
                }  // end else
            }  // end if (m_waitingForServerStatus)
        }
    }

    internal void UpdateConnecting()
    {
        // Nothing here changes while a page change is still pending, so the loading overlay does
        // not fight the transition.
        if (m_nextPage != SIGNIN_PAGES.None && m_nextPage != m_currentPage)
        {
            return;
        }

        // Not connecting and a page on screen: the loading overlay is removed, unless the network
        // manager is still testing the internet connection.
        if (!m_controller.m_connectingToServer && m_currentSubPage != null)
        {
            if (!m_controller.m_networkManager.m_testingInternet)
            {
                if (m_loadingScreenActive)
                {
                    // Ending the loading screen restarts the transition timer, so UpdateActivePage
                    // fades the current page in from zero over PAGE_TRANSITION_TIME.
                    m_loadingScreenActive = false;
                    m_transitionStart = NetTime.Now;
                }

                if (m_pnlMenuLoading.enabled)
                    m_pnlMenuLoading.enabled = false;

                // The touch-to-play layer is brought back only on the main menu with no other page
                // pending.
                if (!m_btnTouch.activeInHierarchy && m_currentPage == SIGNIN_PAGES.MainMenu)
                {
                    if (m_nextPage == SIGNIN_PAGES.MainMenu || m_nextPage == SIGNIN_PAGES.None)
                    {
                        setTouch(true);
                    }
                }
            }
        }
        else if (!m_controller.m_connectingToServer && m_currentSubPage == null)
        {
            // Not connecting and no page on screen: the overlay shows the loading text.
            m_lblLoadingText.text = "Loading Game...";
            if (m_pnlMenuLoading.enabled == false)
            {
                m_pnlMenuLoading.enabled = true;			
            }
            
			if (m_loadingScreenActive == false)
            {
                m_loadingScreenActive = true;
                if (m_currentSubPage != null)
                {
                    m_currentSubPage.SetFadeVal(0.0f);
                }
                // A zero start time stops UpdateActivePage from running any fade while the overlay
                // is shown.
                m_transitionStart = 0.0f;
            }
        }
        else if (m_controller.m_connectingToServer || m_creatingAccount)
        {
            // While connecting, the overlay shows the connecting text and the touch-to-play layer
            // is hidden so it cannot be tapped again.
            m_lblLoadingText.text = "Connecting...";
            if (m_pnlMenuLoading.enabled == false)
            {
                m_pnlMenuLoading.enabled = true;
            }

            if (m_loadingScreenActive == false)
            {
                m_loadingScreenActive = true;
                if (m_currentSubPage != null)
                {
                    m_currentSubPage.SetFadeVal(0.0f);
                }
                m_transitionStart = 0.0f;
            }
            if (m_btnTouch.activeInHierarchy && m_currentPage == SIGNIN_PAGES.MainMenu)
            {
                setTouch(false);
            }
        }
    }
    internal void SubpageOpened(UIMainMenuSubPage subpage)
    {
        // check that its a new page
        if (m_currentSubPage != subpage)
        {
            // The previous subpage is destroyed unless it is this menu or one of the two
            // persistent character pages, which are only hidden by fading.
            if (m_currentSubPage != null && this != m_currentSubPage && m_uiCharacterCreate != m_currentSubPage && m_uiCharSelect != m_currentSubPage)
            {
                m_currentSubPage.DestroySelf();
            }
            m_currentSubPage = subpage;
            if (subpage != null)
            {
                if ( m_backgroundController != null)
                {
                    // The background moves only when this subpage is the pending target or nothing
                    // is pending, using the fast-transition setting from the controller.
                    if (m_nextPage == subpage.GetPageType() || m_nextPage == SIGNIN_PAGES.None)
                    {
                        m_backgroundController.MoveToPosition(subpage.GetPageType(), m_controller.GetSettings().GetFastLoginTransitions());
                    }
                }

            }
            // This menu's camera is on only while the menu itself is the current subpage.
            if ( m_currentSubPage != this)
            {
                enableCameras(false);
            }
            else
            {
                enableCameras(true);
            }
            // Starts the fade-in timer for the new subpage; opening the same subpage again changes
            // nothing.
            m_transitionStart = NetTime.Now;
        }
    }

    /// <summary>
    /// handle animating touch to play button
    /// </summary>
    internal void updateTouchToPlay()
    {
        // update touch to play
        m_FadeAnimDuration += m_deltaTime;
        // The pulse follows half a sine wave scaled into 0.2 to 1.0; with a 1.5 s cycle, 0.75 s in
        // gives sin(π·0.5) = 1 and alpha 1.0, while 0 s gives 0.2.
        float animTime = (float)(m_FadeAnimDuration / m_animationTotalTime);

        float lerp = Mathf.Sin(Mathf.PI * animTime);
        lerp = 0.2f + (lerp * 0.8f);

        if (animTime >= 1.0f)
        {
            // The cycle wraps to zero, dropping any overshoot past the end.
            m_FadeAnimDuration = 0.0;
        }

        // check if we've got other pages fading as well
        if (m_uiPanel.alpha < lerp)
        {
            // The touch layer is never brighter than the main panel, so it fades out with the
            // page.
            lerp = m_uiPanel.alpha;
        }
        m_touchPanel.alpha = lerp;
    }

    /// <summary>
    /// The same sine pulse as touch-to-play over a 2.5 s cycle, run only while the alert icon is
    /// active in the hierarchy; 1.25 s in gives alpha 1.0.
    /// </summary>
    internal void updateServerStatus()
    {
        // Is there an alert displayed?
        if (m_imgServerStatusAlert != null && m_imgServerStatusAlert.gameObject.activeInHierarchy == true)
        {
            m_AlertFadeAnimDuration += m_deltaTime;
            float animTime = (float)(m_AlertFadeAnimDuration/ m_AlertAnimationTotalTime);
			
            float lerp = Mathf.Sin(Mathf.PI * animTime);
            lerp = 0.2f + (lerp * 0.8f);

            if (animTime >= 1.0f)
            {
                m_AlertFadeAnimDuration = 0.0;
            }

            // check if we've got other pages fading as well
            if (m_uiPanel.alpha < lerp)
            {
                // Capped at the main panel alpha so the icon fades with the page.
                lerp = m_uiPanel.alpha;
            }
            m_imgServerStatusAlert.alpha = lerp;
        }
    }
    #endregion

    /// <summary>
    /// turns the touch collider of the page on or off
    /// </summary>
    /// <param name="enable">whether to enable the collider</param>
    internal void setTouch(bool enable)
    {
        // Shows or hides the whole touch button object, which also turns its full-screen collider
        // on or off.
        m_btnTouch.SetActive(enable);
    }


    private void refreshLoginUsername()
    {
        // Any path that finds no name, including type 1 and unknown types, ends with the label set
        // to "Guest".
        bool bFoundName = false;
        switch (m_controller.m_settings.GetLastLoginType())
        {
            case 0:
                if (!String.IsNullOrEmpty(m_controller.m_settings.GetLastLoginUserName()))
                {
                    m_lblSignInAccount.text = m_controller.m_settings.GetLastLoginUserName();
                    bFoundName = true;
                }
                break;
            case 1:
                // this leaves the string as it is
                break;
            case 2:
                if (!String.IsNullOrEmpty(m_controller.m_settings.GetLastLastOtherDisplay()))
                {
                    m_lblSignInAccount.text = m_controller.m_settings.GetLastLastOtherDisplay();
                    bFoundName = true;
                }
                break;
            default:
                // this leaves the string as it is
                break;
        }
        if (!bFoundName)
        {
            m_lblSignInAccount.text = "Guest";
        }
        // work out if we're stretching the box over minimum size
        int lblWidth = (int)(m_lblSignInAccount.width * m_lblSignInAccount.transform.localScale.x);
        // The label width is multiplied by its x scale; a width of 90 is below 115 and gives a box
        // of 115 and a textbox of 100, while 150 gives a box of 175 and a textbox of 155.
        if (lblWidth < MIN_ACCOUNT_BOX_SIZE)
        {
            // stretch out the container
            m_imgBackground.width = MIN_ACCOUNT_BOX_SIZE;
            m_imgTextbox.width = MIN_ACCOUNT_BOX_SIZE - 15;
        }
        else
        {
            m_imgBackground.width = lblWidth + 25;
            m_imgTextbox.width = lblWidth + 5;
        }
    }


    /// <summary>
    /// determines if this has a different page to transition to, if so it transitions to that page
    /// </summary>
    private void UpdateActivePage()
    {
        // check if we are changing page, if we are handle that and run the fade anim
        if (m_nextPage != SIGNIN_PAGES.None && m_nextPage != m_currentPage)
        {
            // A pending page that differs from the current one goes to changeToPage every frame;
            // that call itself returns early while the old page is still fading out.
            changeToPage(m_nextPage);
        }
        else
        {
            // With no page pending, the transition timer drives the fade: wait for the camera,
            // then fade out under the loading screen or fade in otherwise.
            double currentTime = NetTime.Now;
            if (m_transitionStart > 0.0f)
            {
                if (m_backgroundController == null)
                {
                    GameObject ptr = GameObject.Find("ZoneRoot");
                    if (ptr != null)
                    {
                        m_backgroundController = ptr.GetComponent<MenuBackgroundControl>();
                    }
                }
                // wait for the camera to settle before starting the next
                if (m_pageClosing && m_backgroundController != null && !m_backgroundController.CameraAnimating)
                {
                    // When the camera has settled the timer is restarted, so the fade-in of the
                    // new page begins only after the camera has arrived; without a background
                    // controller m_pageClosing stays set and no fade-in runs.
                    m_transitionStart = NetTime.Now;
                    m_pageClosing = false;
                }
                // check we're transitioning and we're using the on-screen loading and the camera is transitioned
                if (m_transitionStart > 0.0f && m_loadingScreenActive && m_currentSubPage != null && m_transitionStart + PAGE_TRANSITION_TIME > currentTime)
                {
                    // Under the loading screen the page fades out linearly, and only ever lower;
                    // 0.15 s into a 0.3 s transition gives 0.5.
                    float currentFade = 1.0f - (float)((currentTime - m_transitionStart) / PAGE_TRANSITION_TIME);
                    if (m_currentSubPage.GetFadeVal() > currentFade)
                    {
                        m_currentSubPage.SetFadeVal(currentFade);
                    }
                    return;
                }
                // Fade-in runs only when the page is not closing and no loading screen is up.
                if (!m_pageClosing && !m_loadingScreenActive)
                {
                    if (m_transitionStart + PAGE_TRANSITION_TIME > currentTime)
                    {
                        if (m_currentSubPage != null)
                        {
                            // 0.15 s in gives 0.5; the value is held at 0.01 or more so the page
                            // receives a non-zero start.
                            float currentFade = (float)((currentTime - m_transitionStart) / PAGE_TRANSITION_TIME);
                            // force the init
                            if (currentFade < 0.01f)
                            {
                                currentFade = 0.01f;
                            }
                            m_currentSubPage.SetFadeVal(currentFade);
                            if (m_currentSubPage.GetPageType() == SIGNIN_PAGES.MainMenu && currentFade == 1.0f)
                            {
                                m_bTransitioning = false;
                            }
                        }
                    }
                    else
                    {
                        if (m_currentSubPage != null)
                        {
                            // Once the time has passed, the page is set fully visible and
                            // finishedTransition is called exactly once, because the timer is then
                            // cleared.
                            m_currentSubPage.SetFadeVal(1.0f);
                            if (m_currentSubPage.GetPageType() == SIGNIN_PAGES.MainMenu)
                            {
                                m_bTransitioning = false;
                            }
                            m_currentSubPage.finishedTransition();
                        }
                        m_transitionStart = 0.0f;
                    }
                }
            }
        }
    }

    internal void setCurrentPageToActive(bool active)
    {
        SIGNIN_PAGES pageType = m_currentSubPage.GetPageType();
    }

    /// <summary>
    /// Change the loaded page from main menu to a properly initialised page
    /// </summary>
    /// <param name="toPage">the type of page to load</param>
    internal void changeToPage(SIGNIN_PAGES toPage)
    {
        // Switching to the page already current does nothing.
        if (m_currentPage == toPage)
        {
            return;
        }
        if ( m_backgroundController == null )
        {
            GameObject ptr = GameObject.Find("ZoneRoot");
            if (ptr != null)
            {
                m_backgroundController = ptr.GetComponent<MenuBackgroundControl>();
            }
        }
        double currentTime = NetTime.Now;
        // While the old page is still closing within PAGE_TRANSITION_TIME, it is faded out and the
        // call returns; UpdateActivePage calls again each frame, so 0.1 s after SetNextPage the
        // fade is about 0.667.
        if (m_transitionStart > 0.0f && m_pageClosing)
        {
            // check we're transitioning and we're using the on-screen loading and the camera is transitioned
            if (m_transitionStart > 0.0f && m_pageClosing && m_currentSubPage != null && m_transitionStart + PAGE_TRANSITION_TIME > currentTime)
            {
                float currentFade = 1.0f - (float)((currentTime - m_transitionStart) / PAGE_TRANSITION_TIME);
                if (m_currentSubPage.GetFadeVal() > currentFade)
                {
                    m_currentSubPage.SetFadeVal(currentFade);
                }
                if (m_currentSubPage.GetPageType() == SIGNIN_PAGES.MainMenu && currentFade == 1.0f)
                {
                    m_bTransitioning = false;
                }
                return;
            }
        }
        // From here the switch is immediate: the timer is cleared and the old page is torn down.
        m_transitionStart = 0.0f;

        // cleanup the current page
        if (m_currentPage == SIGNIN_PAGES.CharacterSelect)
        {
            // The persistent character pages are told they are closing instead of being destroyed.
            m_uiCharSelect.PageClosing();
        }
        else if (m_currentPage == SIGNIN_PAGES.CharacterCreate)
        {
            m_uiCharacterCreate.PageClosing();
        }
        else if (m_currentPage == SIGNIN_PAGES.MainMenuOptions
            || m_currentPage == SIGNIN_PAGES.SignInOptions
            || m_currentPage == SIGNIN_PAGES.AccountOptions
            )
        {
            m_optionsPage = null;
        }
        if (m_currentSubPage != null)
        {
            // The old subpage is set fully transparent and destroyed unless it is this menu or a
            // persistent page, then cleared, so for pages other than the main menu
            // m_currentSubPage stays null after this call until SubpageOpened receives the new
            // page.
            m_currentSubPage.SetFadeVal(0.0f);
            if (m_currentSubPage != this && m_uiCharacterCreate != m_currentSubPage && m_uiCharSelect != m_currentSubPage)
            {
                m_currentSubPage.DestroySelf();
            }
            m_currentSubPage = null;
        }

        m_previousPage = m_currentPage;
        // Intialise the new page
        if (toPage == SIGNIN_PAGES.MainMenu)
        {
            // Returning to the main menu re-enables its panel, refreshes the account label, shows
            // the touch layer and registers the menu as the current subpage with its opening
            // transition flagged.
            m_uiPanel.enabled = true;

            refreshLoginUsername();

            setTouch(true);
            m_currentPage = toPage;
            SubpageOpened(this);
            m_bTransitioning = true;
            return;
        }
        else if ( toPage == SIGNIN_PAGES.MainMenuOptions 
            || toPage == SIGNIN_PAGES.SignInOptions
            || toPage == SIGNIN_PAGES.AccountOptions )
        {
            // The options page is remembered in m_previousOptionsPage as well, and its instance is
            // named after the page value; these pages return before the main panel is disabled.
            m_previousOptionsPage = m_currentPage = toPage;
            GameObject tempPtr = (GameObject)UnityEngine.Resources.Load("prefabs/pages/UIOptions");
            if (tempPtr != null)
            {
                GameObject tempPage = (GameObject)GameObject.Instantiate(tempPtr);
                tempPage.name = toPage.ToString();
            }
            return;
        }
        else if (toPage == SIGNIN_PAGES.RegisterAccount)
        {
            m_currentPage = toPage;
            // The account-creation and e-mail pages also return before the main panel is disabled,
            // so the menu stays visible behind them.
            GameObject tempPtr = (GameObject)UnityEngine.Resources.Load("prefabs/pages/UIAccountCreate");
            if (tempPtr != null)
            {
                GameObject tempPage = (GameObject)GameObject.Instantiate(tempPtr);
                tempPage.name = "UIAccountCreate";
            }
            return;
        }
        else if (toPage == SIGNIN_PAGES.ChangeEmail)
        {
            m_currentPage = toPage;
            GameObject tempPtr = (GameObject)UnityEngine.Resources.Load("prefabs/pages/UIRegisterEmail");
            if (tempPtr != null)
            {
                GameObject tempPage = (GameObject)GameObject.Instantiate(tempPtr);
                tempPage.name = "UIRegisterEmail";
            }
            return;
        }
        else if (toPage == SIGNIN_PAGES.Connected)
        {

        }
        // it is now safe to turn off the main page - helps do ondevice transitions
        m_uiPanel.enabled = false;
        {
            // Character select also raises the loading overlay before its page opens.
            if (toPage == SIGNIN_PAGES.CharacterSelect)
            {
                if (!m_pnlMenuLoading.enabled)
                {
                    m_pnlMenuLoading.enabled = true;
                }
                m_uiCharSelect.PageOpening();
            }
            else if (toPage == SIGNIN_PAGES.CharacterCreate)
            {
                m_uiCharacterCreate.PageOpening();
            }
            else
            {
                // Any other page loads a prefab named from the page value, so SignIn loads
                // "prefabs/pages/UISignIn"; a missing prefab still changes the current page type
                // but opens nothing.
                GameObject tempPtr = (GameObject)UnityEngine.Resources.Load("prefabs/pages/UI" + toPage);
                if (tempPtr != null)
                {
                    GameObject tempPage = (GameObject)GameObject.Instantiate(tempPtr);
                    tempPage.name = "UI" + toPage;
                }
            }
            m_currentPage = toPage;
        }
    }

    internal void BackToLastPage(UIMainMenuSubPage currentSubPage)
    {
        // Back is handed to the given subpage; for the main menu itself that quits the game.
        currentSubPage.androidBackButton();
    }

    internal void SetNextPage(SIGNIN_PAGES toPage)
    {
        // check its a different page
        if (toPage != m_nextPage || ( m_nextPage != m_currentPage && m_nextPage != SIGNIN_PAGES.None))
        {
            m_nextPage = toPage;
            m_transitionStart = NetTime.Now;
            if (m_currentSubPage != null)
            {
                // With a page on screen the change begins by fading it out; with none the new page
                // opens without a fade-out.
                m_pageClosing = true;
            }
            else
            {
                m_pageClosing = false;
            }
        }
    }

    #region Connection and Login to server

    private void LoginLastAccount()
    {
        // Chooses the login from the last login type: 0 with a stored username logs in or opens
        // sign-in, 2 with a stored other-login id tries that service, and everything else starts
        // as guest.
        switch (m_controller.m_settings.GetLastLoginType())
        {
            case 0:
                String username = m_controller.m_settings.GetLastLoginUserName();
                if (!String.IsNullOrEmpty(username))
                {
                    // A saved password is required to log in straight away; the check is only
                    // against null, so an empty stored password still logs in.
                    if (m_controller.m_settings.GetSavePassword()
                        && m_controller.m_settings.GetLastLoginPassword() != null)
                    {
                        Login(POST_CONNECT_ACTION.PCON_ACT_LOGIN);
                    }
                    else
                    {
                        SetNextPage(SIGNIN_PAGES.SignIn);
                    }
                }
                else
                {
                    StartAsGuest();
                }
                break;
            case 1:
                StartAsGuest();
                break;
            case 2:
                String otherUsername = m_controller.m_settings.GetLastLastOtherLogin();
                if (!string.IsNullOrEmpty(otherUsername))
                {
                    AttemptToLoginWithFacebook();
                }
                else
                {
                    StartAsGuest();
                }
                break;
            default:
                StartAsGuest();
                break;
        }

    }

    private void StartAsGuest()
    {
        String password = m_controller.m_settings.GetGuestPass();
        // Without a guest pass a new guest account is created first; its success handling in
        // Update then stores the pass and logs in.
        if (String.IsNullOrEmpty(password))
        {
            CreateGuestAccount();
        }
        else
        {
            LoginAsGuest(POST_CONNECT_ACTION.PCON_ACT_LOGIN);
        }
    }

    private void CreateGuestAccount()
    {
        // The flags are set before the task is queued, so a result written back by the task is not
        // overwritten by the reset to UNVERIFIED.
        CreatingAccount = true;
        AccountCreated = VERIFY_STATE.VERIFY_STATE_UNVERIFIED;
        NewRegType = Registration_Type.Guest;
        CreateGuestAccountTask CGTask = new CreateGuestAccountTask();
        lock (m_controller.m_backgroundTasks)
        {
            m_controller.m_backgroundTasks.Enqueue(CGTask);
        }
    }
    
    private void Login(POST_CONNECT_ACTION postConnectionAction)
    {
        // Callers check that the stored name is non-empty before calling, since ToLowerInvariant
        // is called on it directly; the lowercased name is written back to the settings.
        String username = m_controller.m_settings.GetLastLoginUserName().ToLowerInvariant();
        String password = m_controller.m_settings.GetLastLoginPassword();

        CUtilities.logDebug("main menu login");
        m_controller.m_settings.SetLastLoginUserName(username);
        m_controller.m_settings.SetLastLoginPassword(password);
        SetPrepareForLoginVariables(postConnectionAction);
        // The login type is set to 0 after the connection has been prepared.
        m_controller.m_settings.SetLastLoginType(0);
    }

    private void LoginAsGuest(POST_CONNECT_ACTION postConnectionAction)
    {
        // The login type is set to 1 before the connection is prepared.
        m_controller.m_settings.SetLastLoginType(1);
        SetPrepareForLoginVariables(postConnectionAction);
    }

    private void LoginWithFacebook(POST_CONNECT_ACTION postConnectionAction)
    {
        CFacebookSettings fbSettings = m_controller.getFacebookSettings();
        // verify we are signed in and have a facebook ID now
        if (fbSettings.GetSignedIn() && !String.IsNullOrEmpty(fbSettings.GetUserID()))
        {
            // Only a signed-in session with a user id stores type 2, the id and the display name;
            // otherwise an alert is raised and the settings are left unchanged.
            m_controller.m_settings.SetLastLoginType(2);
            m_controller.m_settings.SetLastOtherLogin(fbSettings.GetUserID());
            m_controller.m_settings.SetLastOtherDisplay(fbSettings.GetName());

            SetPrepareForLoginVariables(postConnectionAction);
        }
        else
        {
            m_controller.CreateAlert("Login failed", "Failed to login to Facebook");
        }
    }

    internal void AttemptToLoginWithFacebook()
    {
        CFacebookSettings fbSettings = m_controller.getFacebookSettings();
        // verify we are signed in and have a facebook ID
        if (fbSettings.GetSignedIn() && !String.IsNullOrEmpty(fbSettings.GetUserID())
            && fbSettings.GetUserID() == m_controller.m_settings.GetLastLastOtherLogin())
        {
            // The stored other-login id must match the signed-in user for an immediate login; any
            // mismatch goes through a fresh sign-in.
            string strLoginDebug = string.Format("Already logged into facebook with usernameID {0} and name {1}", fbSettings.GetUserID(), fbSettings.GetName());
            CUtilities.logDebug(strLoginDebug);
            LoginWithFacebook(POST_CONNECT_ACTION.PCON_ACT_LOGIN);
        }
        else
        {
            // this logout just clears the last name etc, we don't actually logout of facebook
            if (fbSettings.GetSignedIn())
            {
                fbSettings.Logout();
            }
            // Starting the sign-in sets the waiting flags that CheckIfOtherLoginComplete polls in
            // each Update.
            fbSettings.Login();
            m_waitingForOtherLogin = true;
            m_waitingForLoginType = Registration_Type.Facebook;
        }
    }

    private void CheckIfOtherLoginComplete()
    {
        if (m_waitingForOtherLogin)
        {
            // A signed-in session with a user id logs in and stops the wait, a reported failure
            // raises an alert and stops it, and otherwise the wait continues; any other login type
            // stops waiting at once.
            switch (m_waitingForLoginType)
            {
                case Registration_Type.Facebook:
                    CFacebookSettings fbSettings = m_controller.getFacebookSettings();
                    if (fbSettings.GetSignedIn() && !String.IsNullOrEmpty(fbSettings.GetUserID()))
                    {
                        CUtilities.logDebug("Log into facebook complete with usernameID " + fbSettings.GetUserID() + " and name " + fbSettings.GetName());
                        LoginWithFacebook(POST_CONNECT_ACTION.PCON_ACT_LOGIN);
                        m_waitingForOtherLogin = false;
                    }
                    else if (fbSettings.LastLoginFailed)
                    {
                        CUtilities.logDebug("Log into facebook failed");
                        m_waitingForOtherLogin = false;
                        m_controller.CreateAlert("Login failed", "Failed to log into Facebook");
                    }
                    break;
                default:
                    m_waitingForOtherLogin = false;
                    break;
            }
        }
    }

    private void SetPrepareForLoginVariables(POST_CONNECT_ACTION postConnectionAction)
    {
        // The connection stage is reset to not started before PrepareConnection, which receives
        // the LOGIN or CONTINUE action chosen by the caller.
        m_controller.m_networkManager.m_connectionstage = NetworkConnectionStatus.CS_NotStarted;
        m_controller.m_networkManager.PrepareConnection(postConnectionAction);
    }
    #endregion

    #region IMainMenuSubPage

    public void SetFadeVal(float currentFade)
    {
        // The main panel alpha is the menu's fade value; the touch panel follows it only during
        // the menu's opening transition and is never brighter than it afterwards.
        m_uiPanel.alpha = currentFade;
        if (m_bTransitioning)
        {
            m_touchPanel.alpha = currentFade;
        }
        
        // Check the touch to play value against the uipanel value
        if (m_uiPanel.alpha < m_touchPanel.alpha)
        {
            m_touchPanel.alpha = m_uiPanel.alpha;
        }

        if (m_displayedCharacter != null)
        {
            // The displayed character fades the opposite way: a page fade of 0.25 gives the model
            // a camera alpha of 0.75, and at a full fade of 1.0 the model is destroyed.
            float alpha = 1.0f - currentFade;
            CMD5_Model model = m_displayedCharacter.GetModelBase();
            if (model != null)
            {
                model.CameraAlpha = 1.0f - currentFade;
                if (currentFade >= 1.0f)
                {
                    m_displayedCharacter.DestroyModel();
                }
            }
        }
    }

    public float GetFadeVal()
    {
        // Reporting the panel alpha lets the fade-out code lower the value without ever raising
        // it.
        return m_uiPanel.alpha;
    }

    public void DestroySelf()
    {
        // Only hides both panels; the menu object is left in place, and changeToPage and
        // SubpageOpened never destroy it this way. Full teardown goes through Destroy().
        m_uiPanel.alpha = 0.0f;
        m_touchPanel.alpha = 0.0f;
    }

    public SIGNIN_PAGES GetPageType()
    {
        // Always MainMenu, which lets UpdateActivePage clear m_bTransitioning and SubpageOpened
        // move the background for this page.
        return SIGNIN_PAGES.MainMenu;
    }

    public SIGNIN_PAGES GetCurrentPageType()
    {
        // The page changeToPage last switched to, which can differ from the MainMenu type this
        // object reports for itself.
        return m_currentPage;
    }

    public void finishedTransition()
    {
        // Called by UpdateActivePage when the menu's fade-in ends; it needs the background
        // controller to have been found by then.
        m_backgroundController.ResetPositions();
    }
	
    #endregion

    public void enableCameras(bool enable)
    {
        // Toggles the first Camera found on this object or its children; SubpageOpened turns it
        // off whenever another page is current.
        gameObject.GetComponentInChildren<Camera>().enabled = enable;
    }
	
    public void androidBackButton()
    {
        // Back on the main menu quits the game.
        CUtilities.QuitGame();
    }

    internal void UpdateSelectCameraZoom(Vector3 pos)
    {
        // Both zoom updates pass straight through to the background controller and need it to have
        // been found.
        m_backgroundController.UpdateSelectCameraZoom(pos);
    }
    internal void UpdateCreateCameraZoom(Vector3 pos)
    {
        m_backgroundController.UpdateCreateCameraZoom(pos);
    }
}
