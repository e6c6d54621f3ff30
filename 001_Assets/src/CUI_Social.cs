/*
 * Runs a paged social screen that lists area players, friends, clan members or group members, and
 * shows the actions available for the chosen one. Awake finds and scales the scene widgets,
 * registers itself with CGame, then sets the title, buttons and clip region for the game's last
 * chosen list. Update sends a social list request every 15 seconds, builds the pool of row objects
 * on the first frame, and redraws when the row coroutine or GlobalListChanged sets a flag.
 * listUpdated filters and sorts the game's global list into m_AllPlayersInSpecificList, and an
 * optional name search narrows that into m_SearchedPlayers. updateForPage binds up to 25 players
 * of the current page onto pooled rows, and ButtonPressed routes every click, including row clicks
 * that set the selected server ID that setButtons reads.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;

/// <summary>
/// Screen controller for the social list. It owns the page-number box through INumBoxOwner and
/// handles clicks through IButtonHandler, whose ButtonContainingObject returns this component's own
/// game object.
/// </summary>
class CUI_Social : MonoBehaviour, INumBoxOwner, IButtonHandler
{
    /// <summary>
    /// True until the first Update builds the pool and shows the first page. While it is true,
    /// pageChanged skips resetSearch and listUpdated skips the scroll view ResetPosition.
    /// </summary>
    bool m_bFirstUpdate = true;
    /// <summary>
    /// Minimum number of seconds between social list requests, compared against
    /// SystemcurrentTimeSeconds in Update.
    /// </summary>
    const double MIN_LIST_REQUEST_TIME = 15.0f;

    /// <summary>
    /// Clip region (x, y, width, height) laid out for the 800x480 reference screen. resize()
    /// rescales it to the real screen and writes the result back, so after Awake this field holds
    /// screen-scaled values. For example, on a 1600-wide screen the width 500 becomes 500/800*1600
    /// = 1000.
    /// </summary>
    Vector4 m_V4PnlScrollingOriginalPositionNormalPage = new Vector4(-135,-5,500,345);
    /// <summary>
    /// Clip region for the Group tab, 20 units lower and 45 units taller than the normal page.
    /// resize() rescales it and resetScrollingPanelToGroup applies it.
    /// </summary>
    Vector4 m_V4PnlScrollingOriginalPositionGroupPage = new Vector4(-135,-25,500,390);
    /// <summary>
    /// Reference resolution that every proportional rescale in resize() divides by.
    /// </summary>
    float originalScreenHeight = 480.0f;
    float originalScreenWidth = 800.0f;
    /******************************************InterFace****************************************/
    Camera m_socialCamera;

    /// <summary>
    /// Action buttons found by name under this object in Awake. setButtons switches them active or
    /// enabled for the current selection, and ButtonPressed identifies them by reference
    /// comparison.
    /// </summary>
    GameObject m_btnAddFriend;
    GameObject m_btnBack;
    GameObject m_btnBlock;
    GameObject m_btnCreateClan;
    GameObject m_btnInviteClan;
    GameObject m_btnDemote;
    GameObject m_btnInviteGroup;
    GameObject m_btnLeaveClan;
    GameObject m_btnLeaveGroup;
    GameObject m_btnPromote;
    GameObject m_btnRemoveFriend;
    GameObject m_btnTrade;
    GameObject m_btnWhisper;
    GameObject m_btnUnblock;

    /// <summary>
    /// m_objScrolling is the parent of every row object, and m_pnlScrolling is its panel, whose
    /// clip region bounds the visible part of the list.
    /// </summary>
    GameObject m_objScrolling;
    UIPanel m_pnlScrolling;
    /// <summary>
    /// Found by name across the whole scene rather than under this object. The page-number box is
    /// parented under it when it exists.
    /// </summary>
    GameObject m_pnlMain;
    UILabel m_lblBanner;
    
    GameObject m_btnClanMessage;
    GameObject m_lblClanName;
    GameObject m_lblClanOnline;
    /// <summary>
    /// Row template loaded from Resources in Awake. Its BoxCollider height times
    /// CController.m_uiScaling gives the vertical spacing between rows everywhere rows are placed.
    /// </summary>
    GameObject m_tmpSocialItem;
    UILabel m_lblInsertClanName;
    UIInput m_inputInsertClanName;
    GameObject m_pnlCreateClanInput;
    GameObject m_buttonHolder;
    /// <summary>
    /// Players per page. The page count is the player count divided by 25 and rounded up, with a
    /// minimum of 1.
    /// </summary>
    const int m_numberPerPage = 25;
    /// <summary>
    /// createPool builds exactly this many rows on the first Update; createRestOfGameObjects
    /// appends further rows to m_poolGameObjects afterwards.
    /// </summary>
    const int m_kPoolObjects = 9; // total number of social item objects that can appear at any one time

    
    /// <summary>
    /// True while the Clan tab is shown. Its negation is passed to setupGameObject for every bound
    /// row.
    /// </summary>
    bool m_bIsOnClanPage = false;

    GameObject m_pnlClanMessage;
    GameObject m_clanMessageBackground;
    GameObject m_scrollMessage;
    GameObject m_lblTitle;
    GameObject m_lblMessage;
    /// <summary>
    /// Positions for the empty-list label, computed in resize from the normal clip range. The clan
    /// variant sits 30 units lower and is used for the "No search results" case; the normal one is
    /// used for an empty full list or no clan.
    /// </summary>
    Vector3 m_lblEmptyPositionNormal;
    Vector3 m_lblEmptyPositionClan;
    GameObject m_btnConfirm;
    GameObject m_btnWriteMessage;
    GameObject m_inputMessage;
    bool m_isWritingMessage = false;
    /// <summary>
    /// One-shot request set from outside this class. The next Update consumes it to open the
    /// clan-name input, and clanNameEntered clears it.
    /// </summary>
    internal bool bConfirmCreateClan = false;
    
    CGame m_game;
    CController m_controller;

    /// <summary>
    /// Set when Create Clan is pressed, from whether the inventory holds a clan token item, and it
    /// decides which popup follows.
    /// </summary>
    bool m_hasRequiredToken = false;
    
    GameObject m_objScrollBar;
    UIScrollBar m_scrollSocial;
    int m_scrollbarHeight;

    /// <summary>
    /// Set by createRestOfGameObjects after it adds a row; Update clears it and redraws the current
    /// page.
    /// </summary>
    bool m_bRequiresUpdate = false;

    GameObject m_btnNextPage;
    GameObject m_btnBackPage;
    GameObject m_btnNoOfPages;
    UILabel m_lblNoOfPages;
    /// <summary>
    /// 1-based page index and page total. m_totalPages is kept at least 1, and m_currentPage is
    /// clamped or reset whenever the total is recomputed.
    /// </summary>
    int m_currentPage = 1;
    int m_totalPages = 1;

	/// <summary>
	/// The most recently filtered list for the current tab. In the Clan branch it is the same
	/// instance as m_AllPlayersInSpecificList; in the other tabs that field holds a copy.
	/// </summary>
	List<CSocialPlayerCharacter> m_playerList;
    /// <summary>
    /// Every player of the current tab in display order. It is the source for both unfiltered
    /// paging and the name search.
    /// </summary>
    List<CSocialPlayerCharacter> m_AllPlayersInSpecificList = new List<CSocialPlayerCharacter>();
    /// <summary>
    /// Subset of m_AllPlayersInSpecificList whose names contain the search term, in the same order.
    /// </summary>
    List<CSocialPlayerCharacter> m_SearchedPlayers = new List<CSocialPlayerCharacter>();
    /// <summary>
    /// Players shown on the current page. Selection lookups, the add and remove friend loops and
    /// row-click matching all search only this list.
    /// </summary>
    List<CSocialPlayerCharacter> m_playerPageObjects = new List<CSocialPlayerCharacter>();
    /// <summary>
    /// Row objects reused between pages. updateForPage binds them by position on the page and hides
    /// the rest.
    /// </summary>
    List<GameObject> m_poolGameObjects = new List<GameObject>();

    /// <summary>
    /// Y position of the first row. listUpdated sets it per tab: Screen.height/5 for Clan and
    /// Screen.height/3.8 for the others.
    /// </summary>
    float m_yScrollingPanelOffset;

    /// <summary>
    /// True while a non-empty search term filters the list. It decides which list updateForPage
    /// reads and whether listUpdated re-runs the search.
    /// </summary>
    bool m_bSearching = false;
    GameObject m_inptSearch;
    GameObject m_btnCancelSearch;

    GameObject m_lblEmpty;
    UITexture m_imgBackground;

    GameObject m_bottomObject;

    #region number
    UI_NumBox m_numBox;
    /// <summary>
    /// Server ID of the selected row, or -1 for none. Because it is an ID rather than an index,
    /// lookups go through m_playerPageObjects and return null once that player is no longer on the
    /// current page.
    /// </summary>
    int m_selectedPlayer;
    public UIFont m_labelFont;
    void INumBoxOwner.NumBox_NumberChanged(ref int newNumber, UI_NumBox numBox)
    {

    }
    /// <summary>
    /// Uses the confirmed value as the new page as it stands, with no range check here, redraws
    /// with the current search state, and closes the box.
    /// </summary>
    void INumBoxOwner.NumBox_ConfirmPressed(int finalValue, UI_NumBox numBox)
    {
        m_currentPage = finalValue;
        updateForPage(m_currentPage, m_bSearching);
        ShowNumPage(false);
    }
    void INumBoxOwner.NumBox_CancelPressed(UI_NumBox numBox)
    {
    }
    void INumBoxOwner.NumBox_BoxClosed(UI_NumBox numBox)
    {
    }
    #endregion

    /// <summary>
    /// Start position for pooled rows, computed once when the component is created. The x uses
    /// integer division: on an 800-wide screen it is 266 - 400 = -134. On a 480-high screen yPos is
    /// about 94.1, and createPool moves yPos down by one row for each row it makes.
    /// </summary>
    internal float xPos = Screen.width / 3 - Screen.width / 2;
    internal float yPos = ((float)Screen.height / 5.1f);

    /// <summary>
    /// Upper bound for the clan-name label length, checked in clanNameEntered.
    /// </summary>
    int MAX_CLAN_NAME_LENGTH = 30;

    /// <summary>
    /// Starts at 0, so the first Update with a clock reading above 15 seconds sends a request at
    /// once.
    /// </summary>
    double m_lastUpdateRequestTime = 0.0f;

    /// <summary>
    /// Set by other code when the global social list changes. Update consumes it at most once per
    /// frame with listUpdated(false), which keeps the current page.
    /// </summary>
    bool m_globalListChanged = false;
    internal bool GlobalListChanged { get { return m_globalListChanged; } set { m_globalListChanged = value; } }

    /// <summary>
    /// Setup runs in a fixed order: find widgets and hook submit events, create the page-number
    /// box, scale everything, register with CGame, then apply the title, buttons and clip region
    /// for m_lastSocial. resize must come before the panel resets, because those resets read the
    /// clip fields that resize rescales.
    /// </summary>
    void Awake()
    {
        CUtilities.SetUpButtonManager(this);
        // Find members
        m_socialCamera = CUtilities.RecursiveFind(gameObject, "SocialCamera").GetComponent<Camera>();
        m_btnAddFriend = CUtilities.RecursiveFind(gameObject, "btnAddFriend");
        m_btnBack = CUtilities.RecursiveFind(gameObject, "btnBack");
        m_btnBlock = CUtilities.RecursiveFind(gameObject, "btnBlock");
        m_btnCreateClan = CUtilities.RecursiveFind(gameObject, "btnCreateClan");
        m_btnInviteClan = CUtilities.RecursiveFind(gameObject, "btnInviteClan");
        m_btnDemote = CUtilities.RecursiveFind(gameObject, "btnDemote");
        m_btnInviteGroup = CUtilities.RecursiveFind(gameObject, "btnInviteGroup");
        m_btnLeaveClan = CUtilities.RecursiveFind(gameObject, "btnLeaveClan");
        m_btnLeaveGroup = CUtilities.RecursiveFind(gameObject, "btnLeaveGroup");
        m_btnPromote = CUtilities.RecursiveFind(gameObject, "btnPromote");
        m_btnRemoveFriend = CUtilities.RecursiveFind(gameObject, "btnRemoveFriend");
        m_btnTrade = CUtilities.RecursiveFind(gameObject, "btnTrade");
        m_btnWhisper = CUtilities.RecursiveFind(gameObject, "btnWhisper");
        m_btnUnblock = CUtilities.RecursiveFind(gameObject, "btnUnblock");


        m_objScrolling = CUtilities.RecursiveFind(gameObject, "pnlScrolling");
        m_pnlScrolling = m_objScrolling.GetComponent<UIPanel>();
        // GameObject.Find searches the entire scene and returns only active objects, unlike
        // RecursiveFind, which is scoped to this hierarchy.
        m_pnlMain = GameObject.Find("pnlMain");
        m_lblBanner = GameObject.Find("lblBanner").GetComponent<UILabel>();
       
        m_btnClanMessage = CUtilities.RecursiveFind(gameObject, "btnClanMessage");
        m_lblClanName = CUtilities.RecursiveFind(gameObject, "lblClanName");
        m_lblClanOnline = CUtilities.RecursiveFind(gameObject, "lblClanOnline");
		m_lblInsertClanName = CUtilities.RecursiveFind(gameObject, "lblInsertClan").GetComponent<UILabel>();
		m_inputInsertClanName = CUtilities.RecursiveFind(gameObject, "inputInsertClan").GetComponent<UIInput>();
        m_buttonHolder = GameObject.Find("ButtonHolder");

        m_pnlClanMessage = CUtilities.RecursiveFind(gameObject, "pnlClanMessage");
        m_clanMessageBackground = CUtilities.RecursiveFind(gameObject, "imgClanBg");
        m_lblTitle = CUtilities.RecursiveFind(gameObject, "lblTitle");
        m_lblMessage = CUtilities.RecursiveFind(gameObject, "lblMessage");
        m_btnConfirm = CUtilities.RecursiveFind(gameObject, "btnConfirm");
        m_btnWriteMessage = CUtilities.RecursiveFind(gameObject, "btnWriteMessage");
        m_scrollMessage = CUtilities.RecursiveFind(gameObject, "scrollMessage");
        m_inputMessage = CUtilities.RecursiveFind(gameObject, "inputMessage");
        m_btnNextPage = CUtilities.RecursiveFind(gameObject, "btnForwardAPage");
        m_btnBackPage = CUtilities.RecursiveFind(gameObject, "btnBackAPage");
        m_btnNoOfPages = CUtilities.RecursiveFind(gameObject, "btnNoOfPages");
        m_lblNoOfPages = m_btnNoOfPages.GetComponentInChildren<UILabel>();

        m_bottomObject = CUtilities.RecursiveFind(gameObject, "BottomObject");

        m_inptSearch = CUtilities.RecursiveFind(gameObject, "inptSearch");
        // Submitting the search field runs SearchForName.
        m_inptSearch.GetComponent<UIInput>().onSubmit.Add(new EventDelegate(SearchForName));
        m_btnCancelSearch = CUtilities.RecursiveFind(gameObject, "btnCancelSearch");
        // Cancel-search starts disabled; SearchForName and RecheckSearchList enable it, and
        // resetSearch disables it again.
        m_btnCancelSearch.GetComponent<UIButton>().isEnabled = false;
        m_btnCancelSearch.GetComponent<UIButton>().UpdateColor(false, true);
        m_lblEmpty = CUtilities.RecursiveFind(gameObject, "lblEmpty");
        // Hidden until a draw finds nothing to show.
        m_lblEmpty.SetActive(false);

        m_imgBackground = CUtilities.RecursiveFind(gameObject, "imgBackground").GetComponent<UITexture>();

        // Initial first-row offset; listUpdated replaces it per tab before any rows are bound.
        m_yScrollingPanelOffset = Screen.height/5.1f;

        m_objScrollBar = CUtilities.RecursiveFind(gameObject,"objScrollBar");
        GameObject objSocialScroll = CUtilities.RecursiveFind(gameObject, "scrollSocial");    
        m_scrollSocial = objSocialScroll.GetComponent<UIScrollBar>();

        if(m_inputInsertClanName != null)
        {
			m_inputInsertClanName.onSubmit.Add (new EventDelegate(clanNameEntered));
        }

        if(m_inputMessage != null)
        {
            m_inputMessage.GetComponent<UIInput>().onSubmit.Add(new EventDelegate(clanMessageEntered));
        }
        
        // The clan message panel starts hidden. When the panel was not found, the message input
        // itself is hidden instead.
        if(m_pnlClanMessage != null)
        m_pnlClanMessage.SetActive(false);

        if (m_pnlClanMessage == null)
            if (m_inputMessage != null)
                m_inputMessage.SetActive(false);

        m_pnlCreateClanInput = CUtilities.RecursiveFind(gameObject, "pnlCreateClanInput");

        // No selection at start, so setButtons takes its no-selection path.
        m_selectedPlayer = -1;
        m_tmpSocialItem = ((GameObject)Resources.Load("prefabs/tmpSocialItem"));

        //number
        GameObject numBoxObject = (GameObject)Resources.Load("prefabs/pnlNumBox");
        // The page-number box is created from a prefab and placed at local z -25 with unit scale,
        // under pnlMain when present. SetUp(this) routes its confirm callback back to this class.
        GameObject go = (GameObject)GameObject.Instantiate(numBoxObject);
        m_numBox = go.GetComponent<UI_NumBox>();
        
        if (m_pnlMain != null)
        {
            m_numBox.transform.parent = m_pnlMain.transform;
        }          
        
        m_numBox.transform.localPosition = new Vector3(0, 0, -25);
        m_numBox.transform.localScale = new Vector3(1, 1, 1);
        (m_numBox).name = "pnlNumBox";
        m_numBox.SetUp(this);

        
        // Scales widgets and clip regions to the screen before the title and panel resets below
        // use the scaled values.
        resize();
        // Errors while locating the game controller are logged instead of thrown.
        try
        {
            // Get references
            m_game = (GameObject.Find("GameController").GetComponent<CGame>());
            // Registering as m_UI_Social must happen before createPool, because createGameObject
            // subscribes row clicks through controller.m_game.m_UI_Social.
            m_game.m_UI_Social = this;
            m_controller = m_game.m_controller;
        }
        catch (Exception e)
        {
            CUtilities.logDebug(e.Message + e.StackTrace);
        }
        // Set Up UI
        changeTitle();
        setButtons();
        

        // Chooses the clip region matching the tab: Clan uses a reduced normal region, Group its
        // own taller region, and the rest the normal region.
        if (m_game.m_lastSocial == SOCIAL_LIST.Clan)
        {
            m_bIsOnClanPage = true;
            resetScrollingPanelToClan();
        }
        else if (m_game.m_lastSocial == SOCIAL_LIST.Group)
        {
            resetScrollingPanelToGroup();
            m_bIsOnClanPage = false;
        }
        else
        {
            resetScrollingPanelPosition();
            m_bIsOnClanPage = false;
        }
        EnableCameras();

        // Tells CGame the social screen has finished loading.
        m_game.screenFinishedLoading(CGame.GameScreen.Social);
    }
    
    void EnableCameras()
    {
        m_socialCamera.enabled = true;
    }

    /// <summary>
    /// Scales buttons through CController.resizeObject and other widgets by multiplying their
    /// localScale by m_uiScaling on all axes. It then rescales each clip region proportionally from
    /// the 800x480 reference, anchors the clan message label, and computes the empty-label
    /// positions.
    /// </summary>
    private void resize()
    {
        //info
        CController.resizeObject(m_btnBack);
        CController.resizeObject(m_btnClanMessage);
        CController.resizeObject(m_btnConfirm);
        CController.resizeObject(m_btnWriteMessage);
        CController.resizeObject(m_objScrollBar);

        // Widgets not passed to resizeObject are scaled by hand, multiplying their existing
        // localScale by the UI scaling factor.
        Vector3 scale = m_inputInsertClanName.transform.localScale;
        m_inputInsertClanName.transform.localScale = new Vector3(scale.x * CController.m_uiScaling,
                                                                    scale.y * CController.m_uiScaling,
                                                                    scale.z * CController.m_uiScaling);


        CController.resizeObject(m_btnWriteMessage.gameObject);
        CController.resizeObject(m_btnBackPage);
        CController.resizeObject(m_btnNextPage);
        CController.resizeObject(m_btnNoOfPages);
        CController.resizeObject(m_btnCancelSearch);
        CController.resizeObject(m_inptSearch);


        
      
        scale = m_lblEmpty.transform.localScale;
        m_lblEmpty.transform.localScale = new Vector3(scale.x * CController.m_uiScaling,
                                                        scale.y * CController.m_uiScaling,
                                                        scale.z * CController.m_uiScaling);
        scale = m_lblClanName.transform.localScale;
        m_lblClanName.transform.localScale = new Vector3(scale.x * CController.m_uiScaling,
                                                        scale.y * CController.m_uiScaling,
                                                        scale.z * CController.m_uiScaling);
        scale = m_lblClanOnline.transform.localScale;
        m_lblClanOnline.transform.localScale = new Vector3(scale.x * CController.m_uiScaling,
                                                        scale.y * CController.m_uiScaling,
                                                        scale.z * CController.m_uiScaling);

        scale = m_lblMessage.transform.localScale;
        m_lblMessage.transform.localScale = new Vector3(scale.x * CController.m_uiScaling,
                                                        scale.y * CController.m_uiScaling,
                                                        scale.z * CController.m_uiScaling);
        scale = m_inputMessage.transform.localScale;
        m_inputMessage.transform.localScale = new Vector3(scale.x * CController.m_uiScaling,
                                                        scale.y * CController.m_uiScaling,
                                                        scale.z * CController.m_uiScaling);
    
        scale = m_lblTitle.transform.localScale;
        m_lblTitle.transform.localScale = new Vector3(scale.x * CController.m_uiScaling,
                                                        scale.y * CController.m_uiScaling,
                                                        scale.z * CController.m_uiScaling);

        //list
        Vector4 originalClipRange = m_V4PnlScrollingOriginalPositionNormalPage;
        // Each component is divided by the reference size and multiplied by the real screen size.
        // On 1280x720, (-135,-5,500,345) becomes (-216,-7.5,800,517.5).
        float sizeScaleX = originalClipRange.z / originalScreenWidth;
        float sizeScaleY = originalClipRange.w / originalScreenHeight;
        float posScaleX = originalClipRange.x / originalScreenWidth;
        float posScaleY = originalClipRange.y / originalScreenHeight;

        float newSizeX = sizeScaleX * (float)Screen.width;
        float newSizeY = sizeScaleY * (float)Screen.height;
        float newPosX = posScaleX * (float)Screen.width;
        float newPosY = posScaleY * (float)Screen.height;
        // The scroll bar gets the scaled clip height divided by the UI scaling; with 517.5 and a
        // scaling of 1.5 that is 345.
        SetHeightOfScrollBar(newSizeY/CController.m_uiScaling);
        // The scaled region is applied to the panel and read back into the field, so later resets
        // restore exactly what the panel holds now.
        m_pnlScrolling.clipRange = new Vector4(newPosX,newPosY,newSizeX,newSizeY);
        m_V4PnlScrollingOriginalPositionNormalPage = m_pnlScrolling.clipRange;

        // The group region is only rescaled and stored here; resetScrollingPanelToGroup applies it
        // later.
        originalClipRange = m_V4PnlScrollingOriginalPositionGroupPage;
        sizeScaleX = originalClipRange.z / originalScreenWidth;
        sizeScaleY = originalClipRange.w / originalScreenHeight;
        posScaleX = originalClipRange.x / originalScreenWidth;
        posScaleY = originalClipRange.y / originalScreenHeight;

        newSizeX = sizeScaleX * (float)Screen.width;
        newSizeY = sizeScaleY * (float)Screen.height;
        newPosX = posScaleX * (float)Screen.width;
        newPosY = posScaleY * (float)Screen.height;

        m_V4PnlScrollingOriginalPositionGroupPage = new Vector4(newPosX,newPosY,newSizeX,newSizeY);

        
        // The message background collider covers the full screen in pixels, and its scale is
        // stretched proportionally from the reference size with z set to 0.
        m_clanMessageBackground.GetComponent<BoxCollider>().size = new Vector3((float)Screen.width, (float)Screen.height, 0);
        Vector3 originalScale = (Vector4)m_clanMessageBackground.transform.localScale;
        sizeScaleX = originalScale.x / originalScreenWidth;
        sizeScaleY = originalScale.y / originalScreenHeight;
        newSizeX = sizeScaleX * (float)Screen.width;
        newSizeY = sizeScaleY * (float)Screen.height;
        m_clanMessageBackground.transform.localScale = new Vector3(newSizeX,newSizeY,0);

        // The message scroll panel is rescaled the same way, then the message label is placed at
        // the clip's top-left corner (-width/2, height/2).
        originalClipRange = m_scrollMessage.GetComponent<UIPanel>().clipRange;
        sizeScaleX = originalClipRange.z / originalScreenWidth;
        sizeScaleY = originalClipRange.w / originalScreenHeight;
        posScaleX = originalClipRange.x / originalScreenWidth;
        posScaleY = originalClipRange.y / originalScreenHeight;

        newSizeX = sizeScaleX * (float)Screen.width;
        newSizeY = sizeScaleY * (float)Screen.height;
        newPosX = posScaleX * (float)Screen.width;
        newPosY = posScaleY * (float)Screen.height;
        m_scrollMessage.GetComponent<UIPanel>().clipRange = new Vector4(newPosX, newPosY, newSizeX, newSizeY);
        m_lblMessage.transform.localPosition = new Vector3(-newSizeX / 2, newSizeY/2);
        // Label x = -(width/2 - x - 50) and y = height/2 - y - 30, or - 60 for the clan variant.
        // With (-216,-7.5,800,517.5) this gives x = -566 and y = 236.25, or 206.25.
        m_lblEmptyPositionNormal = new Vector3(-((m_pnlScrolling.clipRange.z / 2) - m_pnlScrolling.clipRange.x - 50),(m_pnlScrolling.clipRange.w / 2) - m_pnlScrolling.clipRange.y - 30,0);
        m_lblEmptyPositionClan = new Vector3(-((m_pnlScrolling.clipRange.z / 2) - m_pnlScrolling.clipRange.x - 50),(m_pnlScrolling.clipRange.w / 2) - m_pnlScrolling.clipRange.y - 60,0);
        m_lblEmpty.transform.localPosition = new Vector3(-((m_pnlScrolling.clipRange.z / 2) - m_pnlScrolling.clipRange.x - 50),(m_pnlScrolling.clipRange.w / 2) - m_pnlScrolling.clipRange.y - 30,0);
        // The button holder is scaled last, after all clip-range work.
        CController.resizeObject(m_buttonHolder);
    }

    /// <summary>
    /// Stretches the scroll bar to the given height. If imgScrollBack carries a UISprite, that
    /// sprite takes the full height, and the gap between its old height and the bar background is
    /// kept. The background and foreground get the height minus that gap: with a sprite of 300, a
    /// background of 280 and a request of 345, the sprite becomes 345 and the bar 325.
    /// </summary>
    private void SetHeightOfScrollBar(float height)
    {
        UISprite backVisibleBit = GameObject.Find("imgScrollBack").GetComponent<UISprite>();
        float totalHeightTaken = 0;
        // Without the sprite, the gap stays 0 and the bar itself takes the full height.
        if(backVisibleBit != null)
        {
            Vector3 scale = backVisibleBit.transform.localScale;
            scale.y = height;
            totalHeightTaken = backVisibleBit.height - m_scrollSocial.backgroundWidget.height;
            backVisibleBit.height = (int)scale.y;
        }
        Vector3 backgorundlocalScale = m_scrollSocial.backgroundWidget.transform.localScale;
        backgorundlocalScale.y = height - totalHeightTaken;
        m_scrollSocial.backgroundWidget.height = (int)backgorundlocalScale.y;
        m_scrollSocial.foregroundWidget.height = (int)backgorundlocalScale.y;
    }

    // Creates an initial pool of social item objects 
    private void createPool()
    {
        // Rows are stacked from (xPos, yPos), moving yPos down one scaled row height each time.
        // With a collider height of 40 and a scaling of 1.5, the nine rows step 60 apart. They
        // stay hidden until updateForPage binds players to them.
        for (int i = 0; i < m_kPoolObjects; i++)
        {
            Vector3 originalPrefabSize = m_tmpSocialItem.GetComponent<BoxCollider>().size;
            Vector3 actualPrefabSize = originalPrefabSize*CController.m_uiScaling;

            GameObject newGameObject = createGameObject(m_controller, m_tmpSocialItem, m_objScrolling, xPos, yPos);
            newGameObject.SetActive(false);
            m_poolGameObjects.Add(newGameObject);
            yPos -= actualPrefabSize.y;
        }
    }

    // This function externally creates a GameObject so that can be used in the CC object
    internal GameObject createGameObject(CController controller, GameObject template, GameObject parent, float xpos, float ypos)
    {
        // Also replaces this component's controller reference with the one passed in.
        m_controller = controller;
        // The template is cloned under parent with unit scale, scaled by resizeObject, and placed
        // at (xpos, ypos, -2).
        GameObject newButton = (GameObject)GameObject.Instantiate(template);

        // The parent's clip region is read before reparenting; its width sets the row length
        // below.
        Vector4 original = parent.GetComponent<UIPanel>().clipRange;
        newButton.transform.parent = parent.transform;
        newButton.transform.localScale = new Vector3(1, 1, 1);
        CController.resizeObject(newButton);
        newButton.transform.localPosition = new Vector3(xpos, ypos, -2);
        
        tmpSocialItem socialItemScript = newButton.GetComponent<tmpSocialItem>();

        // ItemLength is the clip width and the widget width is that value divided by the UI
        // scaling, e.g. 800 / 1.5 gives 533 after int truncation.
        float sizeOfItem = original.z;
        socialItemScript.ItemLength = sizeOfItem;
        newButton.GetComponent<UIWidget>().width = (int)(sizeOfItem/CController.m_uiScaling);

        UIToggle toggle = newButton.GetComponent<UIToggle>();
        toggle.isChecked = false;
                
        // Clicks go to whichever instance CGame holds as m_UI_Social, so that registration must
        // already be in place.
        UIEventListener.Get(newButton).onClick += controller.m_game.m_UI_Social.ButtonPressed;

        // Linking the row to the parent's scroll view lets drags that start on a row scroll the
        // list.
        var dragScroll = newButton.GetComponent<UIDragScrollView>();
        dragScroll.scrollView = parent.GetComponent<UIScrollView>();

        return newButton;
    }


    /// <summary>
    /// Each frame handles, in order: a pending clan-name prompt, a refresh of the open clan
    /// message, the periodic list request, first-frame pool creation, a redraw requested by the row
    /// coroutine, and a change to the global list.
    /// </summary>
    void Update()
    {
		// The flag is cleared first, so the prompt opens only once per request.
		if (bConfirmCreateClan)
        {
            bConfirmCreateClan = false;
			// With the panel present it is activated; without it the name input is disabled. The
			// selection statement after this pair runs in both cases, because the unbraced nested
			// ifs govern only the single statement that follows them.
			if (m_pnlCreateClanInput != null) 
			{			
				CUtilities.SetActiveRecursively (m_pnlCreateClanInput, true);
			}
			if (m_pnlCreateClanInput == null)
			if (m_inputInsertClanName != null)
					m_inputInsertClanName.enabled = false;
			m_inputInsertClanName.isSelected = true;
		}
		
		// While the message panel is open, the label is reloaded from the clan every frame and its
		// collider resized to the new text height.
		if (m_pnlClanMessage != null)
		if (m_pnlClanMessage.activeSelf)
		{			
			m_lblMessage.GetComponent<UILabel>().text =m_game.GetClan().GetClanMessage();
			updateClanMessageBoxCollider();
		}
                
        // Once more than 15 seconds have passed since the last request, a new social list request
        // is sent unless the clan-name input has focus. The timestamp moves forward either way, so
        // a skipped request waits another full interval.
        double currentTime = m_controller.SystemcurrentTimeSeconds();
        if (m_controller != null)
        {
            // request update
            if (m_lastUpdateRequestTime + MIN_LIST_REQUEST_TIME < currentTime)
            {                
                if (!m_inputInsertClanName.isSelected)
                {
                    m_controller.m_networkManager.FriendNetworkHandler.sendSocialListRequest();
                }
                m_lastUpdateRequestTime = currentTime;
            }                    
        }

        
        // The pool is built before pageChanged so updateForPage has rows to bind. m_bFirstUpdate
        // is cleared only afterwards, so this first pass skips resetSearch and the scroll reset.
        if (m_bFirstUpdate)
        {            
            createPool();
            pageChanged();
            m_bFirstUpdate = false;            
        }

        // Set by the row creation coroutine. The page is redrawn with the current search state.
        if (m_bRequiresUpdate)
        {            
            m_bRequiresUpdate = false;
            updateForPage(m_currentPage, m_bSearching);
        }

        // An external list change rebuilds with isChangingPage false, so the page is kept, clamped
        // to the new total.
        if (m_globalListChanged)
        {
            m_globalListChanged = false;
            listUpdated(false); 
        }

        
    }
        
    /// <summary>
    /// Reads the clan-name label and sends a create-clan request. Names over 30 characters raise an
    /// alert, empty text does nothing, and one trailing '|' is removed, so "Knights|" is sent as
    /// "Knights". The input panel is then hidden, or the input disabled when there is no panel.
    /// </summary>
    internal void clanNameEntered()
    {
        string insertedClanName = m_lblInsertClanName.text;
        // The length is tested on the raw label text, before the trailing '|' is removed, so that
        // character counts toward the limit.
        if (insertedClanName.Length > MAX_CLAN_NAME_LENGTH)
        {
            m_controller.CreateAlert("Clan Name Invalid", "Clan name has too many characters, please choose another.");
            return;
        }
        int nameLength = m_lblInsertClanName.text.Length;
		if (nameLength > 0)
        {
			if (insertedClanName[nameLength-1] == '|')
			{
				insertedClanName = insertedClanName.Substring(0, nameLength - 1);
			}
            // Clearing the flag keeps Update from reopening the prompt after the request is sent.
            bConfirmCreateClan = false;
			m_game.m_controller.m_networkManager.ClanNetworkHandler.sendCreateClanRequest(insertedClanName);
			
			if (m_pnlCreateClanInput != null)
			{
				CUtilities.SetActiveRecursively(m_pnlCreateClanInput,false);
			}
			if (m_pnlCreateClanInput == null)
			if (m_inputInsertClanName != null)
				m_inputInsertClanName.enabled = false;
		}
	}

    /// <summary>
    /// Sends the input's text as the new clan message after dropping one trailing '|', then hides
    /// the input; an empty value sends nothing and leaves the input shown.
    /// </summary>
    internal void clanMessageEntered()
    {
        //will send message packet    
        string insertedMessage = m_inputMessage.GetComponent<UIInput>().value;
        int messageLength = insertedMessage.Length;
        if (messageLength > 0)
        {
            if (insertedMessage[messageLength - 1] == '|')
            {
                insertedMessage = insertedMessage.Substring(0, messageLength - 1);
            }
			m_game.m_controller.m_networkManager.ClanNetworkHandler.SendChangeClanMessage(insertedMessage);         
            
            if (m_inputMessage != null)
            {
                m_inputMessage.SetActive(false);
            }
        }
        // The on-screen keyboard is closed only when it exists and reports done, whether or not a
        // message was sent.
        if (CController.useOnScreenKeyboard)
        {
            if (CController.onScreenKeyboard.GetKeyboardObject() != null)
            {
                if (CController.onScreenKeyboard.IsDone())
                {
                    CController.onScreenKeyboard.Close();
                }
            }
        }
        
    }

    /// <summary>
    /// Lower-cases both the term and each name, keeps every player whose name contains the term in
    /// list order, and starts the result at page 1. For example, "an" matches both "Dan" and
    /// "ANNA". A null or empty term clears the search instead.
    /// </summary>
    internal void SearchForName()
    {
        string nameToSearchFor = m_inptSearch.GetComponent<UIInput>().value;

        if(nameToSearchFor == null || nameToSearchFor == string.Empty)
        {
            resetSearch();
            return;
        }

        m_bSearching = true;

        nameToSearchFor = nameToSearchFor.ToLower();
        string playerName = string.Empty;

        m_SearchedPlayers.Clear();
        for (int i = 0; i < m_AllPlayersInSpecificList.Count; i++)
        {
            playerName = m_AllPlayersInSpecificList[i].m_name.ToLower();
            if (playerName.Contains(nameToSearchFor))
            {
                m_SearchedPlayers.Add(m_AllPlayersInSpecificList[i]);
            }
        }
        // The true argument resets the page to 1 for a fresh search.
        setUpInitialValues(m_SearchedPlayers, true);
        updateForPage(1, true);
        m_btnCancelSearch.GetComponent<UIButton>().isEnabled = true;
        m_btnCancelSearch.GetComponent<UIButton>().UpdateColor(true, true);
        
    }

    /// <summary>
    /// Repeats the search filter when new list data arrives during a search. Unlike SearchForName,
    /// it keeps the current page, clamped to the new page total, so a refresh does not jump back to
    /// page 1.
    /// </summary>
    internal void RecheckSearchList()
    {
        string nameToSearchFor = m_inptSearch.GetComponent<UIInput>().value;
        
        if(nameToSearchFor == null || nameToSearchFor == string.Empty)
        {
            resetSearch();
            return;
        }

        m_bSearching = true;
        
        nameToSearchFor = nameToSearchFor.ToLower();
        string playerName = string.Empty;

        m_SearchedPlayers.Clear();
        for (int i = 0; i < m_AllPlayersInSpecificList.Count; i++)
        {
            playerName = m_AllPlayersInSpecificList[i].m_name.ToLower();
            if (playerName.Contains(nameToSearchFor))
            {
                m_SearchedPlayers.Add(m_AllPlayersInSpecificList[i]);
            }
        }
        
        // recheckValues only clamps the page and never resets it.
        recheckValues(m_SearchedPlayers);
        updateForPage(m_currentPage, true);
        m_btnCancelSearch.GetComponent<UIButton>().isEnabled = true;
        m_btnCancelSearch.GetComponent<UIButton>().UpdateColor(true, true);
        
    }

    /// <summary>
    /// Clears the flag and the input text, recounts pages over the full tab list starting at page
    /// 1, redraws, and disables the cancel button.
    /// </summary>
    void resetSearch()
    {
        //should be the same code as listupdated() call, when changingpageOrSearch equals true.
        m_bSearching = false;
        m_inptSearch.GetComponent<UIInput>().value = string.Empty;
        setUpInitialValues(m_AllPlayersInSpecificList, true);
        updateForPage(1,false);
        m_btnCancelSearch.GetComponent<UIButton>().isEnabled = false;
        m_btnCancelSearch.GetComponent<UIButton>().UpdateColor(false, true);
    }

    /// <summary>
    /// Zeroes the panel's local position and clip offset, applies the normal clip region, and
    /// zeroes them again so the new region starts at the origin.
    /// </summary>
    internal void resetScrollingPanelPosition()
    {
        resetScrollingPanelLocalPosition();
        m_pnlScrolling.baseClipRegion = m_V4PnlScrollingOriginalPositionNormalPage;
        resetScrollingPanelLocalPosition();
    }

    internal void resetScrollingPanelLocalPosition()
    {
        m_objScrolling.transform.localPosition = new Vector3(0, 0, 0);
        m_pnlScrolling.clipOffset = new Vector2(0, 0);
    }

    /// <summary>
    /// Offsets the clip by 0.034 of the screen height and trims a tenth off the normal region's
    /// height. On 720 rows that is an offset of -24.48, and a height of 517.5 becomes 465.75.
    /// </summary>
    internal void resetScrollingPanelToClan()
    {
        resetScrollingPanelLocalPosition();
        m_pnlScrolling.clipOffset = new Vector2(0, (float)-0.034*Screen.height);
        var original = m_V4PnlScrollingOriginalPositionNormalPage;
        m_pnlScrolling.baseClipRegion = new Vector4(original.x, original.y, original.z, (original.w - original.w / 10f));
        m_objScrolling.transform.localPosition = new Vector3(0, 0, 0);
    }

    /// <summary>
    /// Applies the group region computed in resize, with the same zeroing before and after as the
    /// normal reset.
    /// </summary>
    internal void resetScrollingPanelToGroup()
    {
        resetScrollingPanelLocalPosition();
        m_pnlScrolling.baseClipRegion = m_V4PnlScrollingOriginalPositionGroupPage;
        resetScrollingPanelLocalPosition();
    }

    /// <summary>
    /// Resets the screen for a tab switch or first show: it closes the clan message panel, clears
    /// the selection, clears any search after the first frame, and rebuilds the list with
    /// isChangingPage true, so the page returns to 1.
    /// </summary>
    internal void pageChanged()
    {
        //close windows
        m_pnlClanMessage.SetActive(false);

        m_selectedPlayer = -1;

        // On the first frame the search is left alone; listUpdated draws the page in any case.
        if (!m_bFirstUpdate)
            resetSearch();

        listUpdated(true);
    }

    /// <summary>
    /// Sets the banner text per tab. The clan name, online count and message button appear only on
    /// the Clan tab when the clan ID is not -1. The bottom object is hidden only on the Group tab,
    /// and a value matching no case changes nothing.
    /// </summary>
    private void changeTitle()
    {
        switch (m_game.m_lastSocial)
        {
            case SOCIAL_LIST.All:
                CUtilities.SetActiveRecursively(m_btnClanMessage, false);
                CUtilities.SetActiveRecursively(m_lblClanName, false);
                CUtilities.SetActiveRecursively(m_lblClanOnline, false);
                m_lblBanner.text = "Area";
                m_bottomObject.SetActive(true);
                break;
            case SOCIAL_LIST.Clan:
                if (m_game.GetClan().GetClanID() != -1)
                {
                    CUtilities.SetActiveRecursively(m_btnClanMessage, true);
                    CUtilities.SetActiveRecursively(m_lblClanOnline, true);
                    CUtilities.SetActiveRecursively(m_lblClanName, true);                    
                }
                else
                {
                    CUtilities.SetActiveRecursively(m_lblClanOnline, false);
                    CUtilities.SetActiveRecursively(m_btnClanMessage, false);
                    CUtilities.SetActiveRecursively(m_lblClanName, false);
                }

                m_lblBanner.text = "Clan";
                m_bottomObject.SetActive(true);
                break;
            case SOCIAL_LIST.Friends:
                CUtilities.SetActiveRecursively(m_btnClanMessage, false);
                CUtilities.SetActiveRecursively(m_lblClanOnline, false);
                CUtilities.SetActiveRecursively(m_lblClanName, false);
                m_lblBanner.text = "Friends";
                m_bottomObject.SetActive(true);
                break;
            case SOCIAL_LIST.Group:
                CUtilities.SetActiveRecursively(m_lblClanOnline, false);
                CUtilities.SetActiveRecursively(m_btnClanMessage, false);
                CUtilities.SetActiveRecursively(m_lblClanName, false);
                m_lblBanner.text = "Group";
                m_bottomObject.SetActive(false);
                break;
        }
    }

    /// <summary>
    /// Hides every pooled row, rebuilds the tab's player list from the game's global list, and
    /// redraws through either the plain or the search path. It then resets the scroll view and clip
    /// region for the tab, refreshes the buttons and restores the scroll bar value. isChangingPage
    /// also re-titles the screen and returns to page 1.
    /// </summary>
    internal void listUpdated(bool isChangingPage)
    {
        m_playerPageObjects.Clear();
        for (int i = 0; i < m_poolGameObjects.Count; i++)
		{
			m_poolGameObjects[i].SetActive(false);
		}

        // Cleared in place. After a Clan pass this list is the same instance as m_playerList, so
        // both empty before they are replaced below. The default case leaves it empty.
        m_AllPlayersInSpecificList.Clear();
        // Marks the no-clan case so the normal clip region is used below.
        bool checkIfClanEmpty = false;
        
        if(isChangingPage)
            changeTitle();
        switch (m_game.m_lastSocial)
        {
            case SOCIAL_LIST.Clan:
                m_bIsOnClanPage = true;
                // When the clan ID is -1 the branch below shows "You are not in a clan." instead.
                if (m_game.GetClan().GetClanID() != -1)
                {
                    UILabel lblClanName = m_lblClanName.GetComponent<UILabel>();
                    lblClanName.text = "Clan " + m_game.GetClan().GetClanName();
                    UILabel lblClanOnline = m_lblClanOnline.GetComponent<UILabel>();
                    m_yScrollingPanelOffset = Screen.height / 5f;
                    m_playerList = SortListByClanRank();
                    // Clan members are used as sorted, without a copy, so this list and
                    // m_playerList share one instance.
                    m_AllPlayersInSpecificList = m_playerList;
                    int numOfClanMembersOnline = 0;

                    for (int i = 0; i < m_AllPlayersInSpecificList.Count; i++)
                    {
                        if (m_AllPlayersInSpecificList[i].Online)
                            numOfClanMembersOnline++;
                    }

                    lblClanOnline.text = "Online: " + numOfClanMembersOnline;
                    //for searching;
                    if(!m_bSearching)
                    {
                        // Without a search the pages are recounted and the page redrawn; with one,
                        // RecheckSearchList filters the new data and redraws.
                        setUpInitialValues(m_AllPlayersInSpecificList, isChangingPage);
                        updateForPage(m_currentPage, m_bSearching);
                    }
                    else
                        RecheckSearchList();
                        
                }
                else
                {
                    // No clan: the rows are already hidden, and updateForPage is not called, so
                    // the page label and page buttons keep their last values.
                    m_lblEmpty.transform.localPosition = m_lblEmptyPositionNormal;
                    m_lblEmpty.GetComponent<UILabel>().text = "You are not in a clan.";
                    m_lblEmpty.SetActive(true);
                    checkIfClanEmpty = true;
                }
                break;
            case SOCIAL_LIST.All:
                m_bIsOnClanPage = false;
				m_yScrollingPanelOffset = Screen.height / 3.8f;
				// The All tab keeps regional players who are online or blocked, so blocked
				// regional players appear even when offline. The order follows the global list.
				m_playerList = m_game.GetGlobalSocialList().FindAll(x => x.Regional == true && (x.Online == true || x.Blocked == true)).ToList();
                m_AllPlayersInSpecificList = m_playerList.ToList();
				m_lblEmpty.GetComponent<UILabel>().text = "No results for this area.";
                if(!m_bSearching)
                {
                    setUpInitialValues(m_AllPlayersInSpecificList, isChangingPage);
                    updateForPage(m_currentPage, m_bSearching);
                }
                else
                    RecheckSearchList();
                break;
            case SOCIAL_LIST.Friends:
				m_bIsOnClanPage = false;
				m_yScrollingPanelOffset = Screen.height / 3.8f;
				// OrderByDescending on a bool puts true first, so online friends come before
				// offline ones, each group sorted by name: online "Zed" precedes offline "Amy".
				m_playerList = m_game.GetGlobalSocialList().Where(p => p.Friend).OrderByDescending(p => p.Online).ThenBy(p => p.m_name).ToList();
                m_AllPlayersInSpecificList = m_playerList.ToList();
				m_lblEmpty.GetComponent<UILabel>().text = "You have not added any friends yet.";
                if (!m_bSearching)
                {
                    setUpInitialValues(m_AllPlayersInSpecificList, isChangingPage);
                    updateForPage(m_currentPage, m_bSearching);
                }
                else
                    RecheckSearchList();
                break;
            case SOCIAL_LIST.Group:
				m_bIsOnClanPage = false;
				m_yScrollingPanelOffset = Screen.height / 3.8f;

				// Group members are sorted by name. updateForPage runs after either branch here.
				m_playerList = m_game.GetGlobalSocialList().Where(p => p.Grouped).OrderBy(p => p.m_name).ToList();
                m_AllPlayersInSpecificList = m_playerList.ToList();
				m_lblEmpty.GetComponent<UILabel>().text = "You are not in a group.";
                if (!m_bSearching)
                    setUpInitialValues(m_AllPlayersInSpecificList, isChangingPage);
                else
                    RecheckSearchList();
                updateForPage(m_currentPage, m_bSearching);
				break;
			// An unmatched tab value leaves the list empty and draws nothing.
			default:
				break;
        }
        // The scroll value is captured before the scroll view and clip region are reset, and
        // restored at the end, so a refresh keeps the bar where it was.
        float currentScrollVal = m_scrollSocial.value;
        if (!m_bFirstUpdate)
        {
            // Skipped on the first frame, before rows have been drawn once.
            m_objScrolling.GetComponent<UIScrollView>().ResetPosition();
        }
        // The Clan tab without a clan falls back to the normal region, since the clan header is
        // hidden.
        if (m_game.m_lastSocial == SOCIAL_LIST.Clan)
        {
            if (checkIfClanEmpty)
                resetScrollingPanelPosition();
            else
                resetScrollingPanelToClan();
        }
        else if (m_game.m_lastSocial == SOCIAL_LIST.Group)
        {
            resetScrollingPanelToGroup();
        }
        else
        {
            resetScrollingPanelPosition();
        }
        // The selected ID survives the rebuild, but setButtons finds it only if that player is
        // still on the current page.
        setButtons();

        m_scrollSocial.value = currentScrollVal;
        
        
    }

    /// <summary>
    /// Puts every clan member from the global list into a bucket by m_clanRank 0 to 4 and sorts
    /// each bucket by name. The buckets are joined from rank 4 down to rank 0, and offline members
    /// are moved to the end in their existing order.
    /// </summary>
    private List<CSocialPlayerCharacter> SortListByClanRank()
    {
        List<CSocialPlayerCharacter> allPlayers = m_game.GetGlobalSocialList();
        List<CSocialPlayerCharacter> allOwners = new List<CSocialPlayerCharacter>();
        List<CSocialPlayerCharacter> allSuperUsers = new List<CSocialPlayerCharacter>();
        List<CSocialPlayerCharacter> allOfficers = new List<CSocialPlayerCharacter>();
        List<CSocialPlayerCharacter> allMembers = new List<CSocialPlayerCharacter>();
        List<CSocialPlayerCharacter> allRecruits = new List<CSocialPlayerCharacter>();

        foreach (CSocialPlayerCharacter player in allPlayers)
        {
            // Players not flagged as clan members are skipped.
            if (!player.ClanMember)
                continue;

            switch(player.m_clanRank)
            {
                case 0:
                    allOwners.Add(player);
                break;
                case 1:
                    allSuperUsers.Add(player);
                break;
                case 2:
                    allOfficers.Add(player);
                break;
                case 3:
                    allMembers.Add(player);
                break;
                case 4:
                    allRecruits.Add(player);
                break;
                // Any rank outside 0 to 4 is grouped with rank 0.
                default:
                    allOwners.Add(player);
                break;
            }

        }
        allRecruits = allRecruits.OrderBy(l => l.m_name).ToList();
        allMembers = allMembers.OrderBy(g => g.m_name).ToList();
        allOfficers = allOfficers.OrderBy(n => n.m_name).ToList();
        allSuperUsers = allSuperUsers.OrderBy(m => m.m_name).ToList();
        allOwners = allOwners.OrderBy(r => r.m_name).ToList();

        // The concatenation order sets the display order: rank 4 first, rank 0 last.
        List<CSocialPlayerCharacter> allClanMembers = new List<CSocialPlayerCharacter>();
        allClanMembers.AddRange(allRecruits);
        allClanMembers.AddRange(allMembers);
        allClanMembers.AddRange(allOfficers);
        allClanMembers.AddRange(allSuperUsers);
        allClanMembers.AddRange(allOwners);

        int count = allClanMembers.Count;
        int i = 0;
        // Stable partition: each offline member is moved to the end once and count shrinks, so the
        // walk never revisits moved entries. [A off, B on, C off] becomes [B, C, A], then [B, A,
        // C], then stops: online B first, then A and C in their original order.
        while(i < count)
        {
            CSocialPlayerCharacter person = allClanMembers.ElementAt(i);
            if(person.Online)
            {
                i++;
            }
            else
            {
                count--;
                allClanMembers.Remove(person);
                allClanMembers.Add(person);
            }
        }
        
        return allClanMembers;
    }

    /// <summary>
    /// Creates rows for page players whose gameObject is still null. Each new row goes below the
    /// existing pool, joins m_poolGameObjects, is set up for that player, and is hidden until the
    /// redraw that m_bRequiresUpdate triggers. Every updateForPage starts another run, so runs can
    /// overlap.
    /// </summary>
    IEnumerator createRestOfGameObjects(List<CSocialPlayerCharacter> listOfPlayers)
    {
        int numLoop = 0;
        Vector3 originalPrefabSize = m_tmpSocialItem.GetComponent<BoxCollider>().size;
        Vector3 actualPrefabSize = originalPrefabSize * CController.m_uiScaling;
        foreach (CSocialPlayerCharacter person in listOfPlayers)
        {
            if(person == null)
                continue;
            // Only players without a row get one; players already bound are skipped.
            if (person.gameObject == null)
            {
                
                // Rows continue below the pool: with an offset of 189.5, a row height of 60 and 9
                // pooled rows, the new row sits at 189.5 - 540 = -350.5.
                float yOffSet = m_yScrollingPanelOffset - (actualPrefabSize.y)*m_poolGameObjects.Count;
                GameObject newGameObject = createGameObject(m_controller, m_tmpSocialItem, m_objScrolling, Screen.width / 3 - Screen.width / 2, yOffSet);
                m_poolGameObjects.Add(newGameObject);
                person.setupGameObject(m_controller, newGameObject, yOffSet, false, true);
                person.gameObject.SetActive(false);
                numLoop++;
                // Every second row created, the coroutine waits two seconds before continuing.
                if (numLoop == 2)
                {
                    yield return new WaitForSeconds(2.0f);
                    numLoop = 0;
                }
                // The flag is set after each row, so Update redraws and the new rows get bound by
                // page position.
                m_bRequiresUpdate = true;
            }
        }
    }

    /// <summary>
    /// Page total is count/25 rounded up, at least 1: 51 players give 2 + 1 = 3 pages, 50 give 2
    /// and 0 give 1. A tab change or new search returns to page 1; otherwise the page is clamped to
    /// the total. The label shows "current/total".
    /// </summary>
    void setUpInitialValues(List<CSocialPlayerCharacter> playerList, bool changingPageOrNewSearch)
    {
         m_totalPages = (playerList.Count() / m_numberPerPage);
            if ((playerList.Count() % m_numberPerPage) != 0)
                m_totalPages += 1;

            if (m_totalPages == 0)
            {
                m_totalPages = 1;
            }
            // With false, a page past the new end is pulled back to the last page, e.g. page 3
            // becomes 2.
            if(changingPageOrNewSearch)
                m_currentPage = 1;
            else if(m_currentPage > m_totalPages)
                m_currentPage = m_totalPages;

            m_lblNoOfPages.text = m_currentPage.ToString()+ '/'+ m_totalPages.ToString();
    }

    /// <summary>
    /// Same page arithmetic as setUpInitialValues but never resets to page 1; it only clamps the
    /// current page to the new total.
    /// </summary>
    void recheckValues(List<CSocialPlayerCharacter> playerList)
    {
        m_totalPages = (playerList.Count() / m_numberPerPage);
        if ((playerList.Count() % m_numberPerPage) != 0)
            m_totalPages += 1;

        if (m_totalPages == 0)
        {
            m_totalPages = 1;
        }

        if(m_currentPage > m_totalPages)
            m_currentPage = m_totalPages;

        m_lblNoOfPages.text = m_currentPage.ToString()+ '/' + m_totalPages.ToString();
    }

    /// <summary>
    /// Left maps to the back-page button and right to the next-page button.
    /// </summary>
    void enablePageButtons(bool LeftButtonToEnable, bool RightButtonToEnable)
    {
        m_btnNextPage.GetComponent<UIImageButton>().isEnabled = RightButtonToEnable;
        m_btnBackPage.GetComponent<UIImageButton>().isEnabled = LeftButtonToEnable;
    }

    /// <summary>
    /// Binds the players of the given page onto pooled rows, shows the empty label when there is
    /// nothing to show, hides unused rows and sets the page buttons. It then starts the coroutine
    /// that creates rows for page players without one. Callers must recount m_totalPages first,
    /// because the label reads it.
    /// </summary>
    void updateForPage(int currentPage, bool SearchList)
    {
        //clearupPlayersOnCurrentPage

        float currentScrollVal = m_scrollSocial.value;
        m_playerPageObjects.Clear();
        //change text
        m_lblNoOfPages.text = currentPage.ToString() + '/' + m_totalPages.ToString();
       
        //setup for next person -> model the positioning from createGameObjects
        float yOffSet = m_yScrollingPanelOffset;
        // Page p covers list indices 25*(p-1) up to but not including 25*p; page 2 is indices 25
        // to 49.
        int playerNumMax = m_numberPerPage * currentPage;
        int playerNumMin = playerNumMax - m_numberPerPage;
        if (playerNumMin < 0)
            playerNumMin = 0;

        // Starts from a copy of the pool; every row that gets bound is removed, and whatever
        // remains is hidden afterwards.
        List<GameObject> gameObjectsRemainInPool = new List<GameObject>(m_poolGameObjects); 

        // SearchList picks the source list: the full tab list or the search results.
        if(!SearchList)
        {
            if (m_AllPlayersInSpecificList.Count > 0)
            {
                for (int index = playerNumMin; index < playerNumMax; index++)
                {
                    if (index >= m_AllPlayersInSpecificList.Count)
                        break;
                    // A null entry leaves its pool row unbound, so that row is hidden below, and
                    // does not advance the y offset.
                    if (m_AllPlayersInSpecificList[index] == null) //this shouldn't happen
                        continue;
                    
                    Vector3 originalPrefabSize = m_tmpSocialItem.GetComponent<BoxCollider>().size;
                    Vector3 actualPrefabSize = originalPrefabSize * CController.m_uiScaling;
                    int poolObjectsIndex = index - playerNumMin;
                    // Pool row k shows the k-th player on the page. Players beyond the pool size
                    // are still added to m_playerPageObjects without a row, and the coroutine
                    // creates one for them.
                    if (poolObjectsIndex < m_poolGameObjects.Count)
                    {
                        m_AllPlayersInSpecificList[index].setupGameObject(m_controller, m_poolGameObjects[poolObjectsIndex], yOffSet, !m_bIsOnClanPage, true);
                        gameObjectsRemainInPool.Remove(m_poolGameObjects[poolObjectsIndex]);
                    }
                    m_playerPageObjects.Add(m_AllPlayersInSpecificList[index]);
                    yOffSet -= (actualPrefabSize).y;
                }
                m_lblEmpty.SetActive(false);
                // The full-list path restores the scroll value.
                m_scrollSocial.value = currentScrollVal;
            }
            else
            {
                m_lblEmpty.transform.localPosition = m_lblEmptyPositionNormal;
                m_lblEmpty.SetActive(true);
                m_scrollSocial.value = 0.0f;
            }
        }
        else
        {
            if(m_SearchedPlayers.Count > 0)
            {
                for (int index = playerNumMin; index < playerNumMax; index++)
                {
                    if(index >= m_SearchedPlayers.Count)
                        break;
                    if(m_SearchedPlayers[index] == null) 
                        continue;
                    
                    Vector3 originalPrefabSize = m_tmpSocialItem.GetComponent<BoxCollider>().size;
                    Vector3 actualPrefabSize = originalPrefabSize * CController.m_uiScaling;
                    int poolObjectsIndex = index - playerNumMin;
                    if (poolObjectsIndex < m_poolGameObjects.Count)
                    {
                        m_SearchedPlayers[index].setupGameObject(m_controller, m_poolGameObjects[poolObjectsIndex], yOffSet, !m_bIsOnClanPage, true);
                        gameObjectsRemainInPool.Remove(m_poolGameObjects[poolObjectsIndex]);
                    }
                    m_playerPageObjects.Add(m_SearchedPlayers[index]);
                    yOffSet -= (actualPrefabSize).y;
                }
                m_lblEmpty.SetActive(false);
                // Search results always start scrolled to the top.
                m_scrollSocial.value = 0.0f;
            }
            else
            {
                // The empty search result uses the lower clan label position and its own text.
                m_lblEmpty.transform.localPosition = m_lblEmptyPositionClan;
                m_lblEmpty.GetComponent<UILabel>().text = "No search results.";
                m_lblEmpty.SetActive(true);
                m_scrollSocial.value = 0.0f;
            }
        }

        // Rows not bound on this page are hidden.
        for(int i = 0; i < gameObjectsRemainInPool.Count; i++)
        {
            gameObjectsRemainInPool[i].SetActive(false);
        }

        //set page buttons
        if(m_totalPages == 1)
        {
            // Button state reads m_currentPage rather than the currentPage argument. Every caller
            // passes m_currentPage or 1 just after resetting it to 1, so the two agree.
            enablePageButtons(false, false);
        }
        else if(m_currentPage == 1 && m_totalPages > 1)
        {
            enablePageButtons(false, true);
        }
        else if(m_currentPage == m_totalPages)
        {
            enablePageButtons(true, false);
        }
        else
        {
            enablePageButtons(true, true);
        }

        // The coroutine gets its own copy because m_playerPageObjects is cleared on the next
        // redraw, and changing a List during foreach throws InvalidOperationException.
        StartCoroutine(createRestOfGameObjects(new List<CSocialPlayerCharacter>(m_playerPageObjects)));
        
    }

    /// <summary>
    /// Matches the message collider's height to the label's height and moves its centre to
    /// -height/2, so the box extends down from the label's top edge. A label 120 high gets size y
    /// 120 and centre y -60.
    /// </summary>
    void updateClanMessageBoxCollider()
    {
        Vector3 labelSize = m_lblMessage.GetComponent<BoxCollider>().size;
        float labelHeight = m_lblMessage.GetComponent<UILabel>().height;
        m_lblMessage.GetComponent<BoxCollider>().size = new Vector3(labelSize.x, labelHeight, labelSize.z);
        labelSize = m_lblMessage.GetComponent<BoxCollider>().center;
        m_lblMessage.GetComponent<BoxCollider>().center = new Vector3(labelSize.x, -labelHeight / 2, labelSize.z);
    }

    /// <summary>
    /// Three cases set the action buttons: another player selected, the local player selected, or
    /// no selection. The last case covers a selected ID that is not on the current page, since the
    /// lookup returns null.
    /// </summary>
    internal void setButtons()
    {
        // The lookup covers only the current page's players.
        CSocialPlayerCharacter currentPlayer = getSocialPlayerFromListWithServerID(m_selectedPlayer);

        if (currentPlayer != null)
        {
            // They are not selecting themselves
            if (currentPlayer.m_serverID != m_game.GetPlayer().CharacterData.m_ServerCharacter_id)
            {

                // Friend, group and block each show exactly one button of the pair, enabled,
                // according to the selected player's flags.
                if (currentPlayer.Friend)
                {
                    CUtilities.SetActiveRecursively(m_btnRemoveFriend, true);
                    CUtilities.SetActiveRecursively(m_btnAddFriend, false);
                    m_btnRemoveFriend.GetComponent<UIButton>().isEnabled = true;
                }
                else
                {
                    CUtilities.SetActiveRecursively(m_btnRemoveFriend, false);
                    CUtilities.SetActiveRecursively(m_btnAddFriend, true);
                    m_btnAddFriend.GetComponent<UIButton>().isEnabled = true;
                }

                if (currentPlayer.Grouped)
                {
                    CUtilities.SetActiveRecursively(m_btnLeaveGroup, true);
                    CUtilities.SetActiveRecursively(m_btnInviteGroup, false);
                    m_btnLeaveGroup.GetComponent<UIButton>().isEnabled = true;
                }
                else
                {
                    CUtilities.SetActiveRecursively(m_btnLeaveGroup, false);
                    CUtilities.SetActiveRecursively(m_btnInviteGroup, true);
                    m_btnInviteGroup.GetComponent<UIButton>().isEnabled = true;
                }

                if (currentPlayer.Blocked)
                {
                    CUtilities.SetActiveRecursively(m_btnUnblock, true);
                    CUtilities.SetActiveRecursively(m_btnBlock, false);
                    m_btnUnblock.GetComponent<UIButton>().isEnabled = true;
                }
                else
                {
                    CUtilities.SetActiveRecursively(m_btnUnblock, false);
                    CUtilities.SetActiveRecursively(m_btnBlock, true);
                    m_btnBlock.GetComponent<UIButton>().isEnabled = true;
                }

                // Whisper is enabled here; the offline check below can disable it again.
                m_btnWhisper.GetComponent<UIButton>().isEnabled = true;

                // He is in the same zone
                if (currentPlayer.m_zoneID ==
                    Convert.ToInt32(m_game.GetPlayer().CharacterData.GetZoneID()))
                {
                    // Trade is enabled only when the zone IDs match, with the local zone converted
                    // by Convert.ToInt32.
                    m_btnTrade.GetComponent<UIButton>().isEnabled = true;
                }
                else
                {
                    m_btnTrade.GetComponent<UIButton>().isEnabled = false;
                }

                // Your editing clan stuff (should be setup by now)
                if (m_game.GetClan().GetClanID() != -1)
                {
                    // Members get promote and demote and have clan invite hidden and disabled;
                    // non-members get the reverse. Outside a clan this block is skipped, and these
                    // three buttons keep their earlier state.
                    if (currentPlayer.ClanMember)
                    {
                        m_btnPromote.SetActiveRecursively(true);
                        m_btnDemote.SetActiveRecursively(true);
                        m_btnInviteClan.SetActiveRecursively(false);

                        m_btnDemote.GetComponent<UIButton>().isEnabled = true;
                        m_btnPromote.GetComponent<UIButton>().isEnabled = true;
                        m_btnInviteClan.GetComponent<UIButton>().isEnabled = false;

                    }
                    else
                    {
                        m_btnPromote.SetActiveRecursively(false);
                        m_btnDemote.SetActiveRecursively(false);
                        m_btnInviteClan.SetActiveRecursively(true);

                        m_btnPromote.GetComponent<UIButton>().isEnabled = false;
                        m_btnDemote.GetComponent<UIButton>().isEnabled = false;
                        m_btnInviteClan.GetComponent<UIButton>().isEnabled = true;
                    }
                    CUtilities.SetActiveRecursively(m_btnCreateClan, false);
                }
                // The clan-name panel is closed whenever another player is selected.
                if (m_pnlCreateClanInput != null)
                {
                    CUtilities.SetActiveRecursively(m_pnlCreateClanInput, false);
                }
                if (m_pnlCreateClanInput == null)
                if (m_inputInsertClanName != null)
				{					
						m_inputInsertClanName.enabled = false;
				}
                // Are they offline
                if (!currentPlayer.m_online)
                {
                    // Runs after the enabling above, so offline status always wins for these four
                    // buttons.
                    m_btnAddFriend.GetComponent<UIButton>().isEnabled = false;
                    m_btnTrade.GetComponent<UIButton>().isEnabled = false;
                    m_btnWhisper.GetComponent<UIButton>().isEnabled = false;
                    m_btnInviteGroup.GetComponent<UIButton>().isEnabled = false;
                }
            }
            else
            {
                // The local player selected: demote is enabled unless the rank is 4. Most pair
                // buttons are hidden, add friend stays visible but disabled, and leave clan is
                // enabled without changing whether it is active.
                if(currentPlayer.m_clanRank != 4)
                {
                    m_btnDemote.GetComponent<UIButton>().isEnabled = true;
                }
                else
                {
                    m_btnDemote.GetComponent<UIButton>().isEnabled = false;
                }
                CUtilities.SetActiveRecursively(m_btnPromote, false);
                CUtilities.SetActiveRecursively(m_btnCreateClan, false);
				CUtilities.SetActiveRecursively(m_btnInviteClan,false);
				CUtilities.SetActiveRecursively(m_btnRemoveFriend, false);
				CUtilities.SetActiveRecursively(m_btnAddFriend,true);
				CUtilities.SetActiveRecursively(m_btnLeaveGroup,false);
                CUtilities.SetActiveRecursively(m_btnUnblock, false);
                
				m_btnLeaveClan.GetComponent<UIButton>().isEnabled = true;
                m_btnAddFriend.GetComponent<UIButton>().isEnabled = false;
                m_btnInviteGroup.GetComponent<UIButton>().isEnabled = false;
                m_btnTrade.GetComponent<UIButton>().isEnabled = false;
                m_btnBlock.GetComponent<UIButton>().isEnabled = false;
                m_btnWhisper.GetComponent<UIButton>().isEnabled = false;

				if (m_pnlCreateClanInput != null)
				{
					CUtilities.SetActiveRecursively(m_pnlCreateClanInput,false);
				}
				if (m_pnlCreateClanInput == null)
				if (m_inputInsertClanName != null)
				{					
						m_inputInsertClanName.enabled = false;
				}
            }
        }
        else
        {
            // No selection: every contextual button is hidden and the always-visible ones are
            // disabled, then the tab adds its own.
            if (m_pnlCreateClanInput != null)
            {
                CUtilities.SetActiveRecursively(m_pnlCreateClanInput, false);
            }
            if (m_pnlCreateClanInput == null)
            if (m_inputInsertClanName != null)
			{				
					m_inputInsertClanName.enabled = false;
			}

            CUtilities.SetActiveRecursively(m_btnPromote, false);
            CUtilities.SetActiveRecursively(m_btnDemote, false);
            CUtilities.SetActiveRecursively(m_btnLeaveClan, false);
            CUtilities.SetActiveRecursively(m_btnCreateClan, false);
            CUtilities.SetActiveRecursively(m_btnInviteClan, false);
            CUtilities.SetActiveRecursively(m_btnRemoveFriend, false);
            CUtilities.SetActiveRecursively(m_btnLeaveGroup, false);
            CUtilities.SetActiveRecursively(m_btnUnblock, false);
            m_btnAddFriend.GetComponent<UIButton>().isEnabled = false;
            m_btnInviteGroup.GetComponent<UIButton>().isEnabled = false;
            m_btnTrade.GetComponent<UIButton>().isEnabled = false;
            m_btnBlock.GetComponent<UIButton>().isEnabled = false;
            m_btnWhisper.GetComponent<UIButton>().isEnabled = false;
            // Group shows leave group when the local party is not empty. Clan shows leave clan and
            // demote when in a clan, otherwise create clan. All and Friends add nothing.
            switch (m_game.m_lastSocial)
            {
                case SOCIAL_LIST.All:

                    break;
                case SOCIAL_LIST.Friends:

                    break;
                case SOCIAL_LIST.Group:
                    if (isPlayerGrouped())
                    {
                        m_btnLeaveGroup.SetActiveRecursively(true);
                    }
                    else
                    {
                        m_btnLeaveGroup.SetActiveRecursively(false);
                    }


                    break;
                case SOCIAL_LIST.Clan:
                    if (m_game.GetClan().GetClanID() != -1)
                    {
                        m_btnLeaveClan.GetComponent<UIButton>().isEnabled = true;
                        CUtilities.SetActiveRecursively(m_btnLeaveClan, true);
                        m_btnDemote.GetComponent<UIButton>().isEnabled = true;
                        CUtilities.SetActiveRecursively(m_btnDemote, true);
                    }
                    else
                    {
                        CUtilities.SetActiveRecursively(m_btnCreateClan, true);
                        m_btnCreateClan.GetComponent<UIButton>().isEnabled = true;
                    }
                    break;
            }
        }
        
    }

    /// <summary>
    /// Tears down the screen: page players' row objects through DestroyGameObject, pooled rows,
    /// searched players' objects, every widget found in Awake, and finally this component. Calls
    /// with an argument resolve to UnityEngine.Object.Destroy, which defers destruction to the end
    /// of the frame; only the parameterless form is this method.
    /// </summary>
    internal void Destroy()
    {
        // Page entries are nulled after their objects are destroyed, then the list is cleared.
        for (int i = 0; i < m_playerPageObjects.Count; i++)
        {
            m_playerPageObjects[i].DestroyGameObject();
            m_playerPageObjects[i] = null;
        }
        m_playerPageObjects.Clear();

        // Pool rows are destroyed and the list emptied, so no later redraw can bind to them.
        for (int i = 0; i < m_poolGameObjects.Count; i++)
        {
            Destroy(m_poolGameObjects[i]);
            Destroy(m_poolGameObjects[i]);
            m_poolGameObjects[i] = null;
        }
        m_poolGameObjects.Clear();

        m_AllPlayersInSpecificList.Clear();

        for (int i = 0; i < m_SearchedPlayers.Count; i++)
        {
            Destroy(m_SearchedPlayers[i].gameObject);
            Destroy(m_SearchedPlayers[i].gameObject);
            m_SearchedPlayers[i] = null;
        }
        m_SearchedPlayers.Clear();

        // Widgets are destroyed by reference. Components such as the scrolling panel and the
        // scroll bar are destroyed apart from their objects.
        Destroy(m_btnAddFriend);
        Destroy(m_btnBack);
        Destroy(m_btnBlock);
        Destroy(m_btnCreateClan);
        Destroy(m_btnInviteClan);
        Destroy(m_btnDemote);
        Destroy(m_btnInviteGroup);
        Destroy(m_btnLeaveClan);
        Destroy(m_btnLeaveGroup);
        Destroy(m_btnPromote);
        Destroy(m_btnRemoveFriend);
        Destroy(m_btnTrade);
        Destroy(m_btnWhisper);
        Destroy(m_btnUnblock);
        Destroy(m_objScrolling);
        Destroy(m_pnlScrolling);
        Destroy(m_pnlMain);
        Destroy(m_btnClanMessage);
        Destroy(m_lblClanName);
        Destroy(m_lblClanOnline);
		Destroy (m_lblInsertClanName.gameObject);
		Destroy (m_inputInsertClanName.gameObject);
		Destroy(m_pnlCreateClanInput);
        Destroy(m_buttonHolder);
        Destroy(m_pnlClanMessage);
        Destroy(m_clanMessageBackground);
        Destroy(m_scrollMessage);
        Destroy(m_lblTitle);
        Destroy(m_lblMessage);
        Destroy(m_btnConfirm);
        Destroy(m_btnWriteMessage);
        Destroy(m_objScrollBar);
        Destroy(m_scrollSocial);
        Destroy(m_btnNextPage);
        Destroy(m_btnBackPage);
        Destroy(m_btnNoOfPages);
        Destroy(m_inptSearch);
        Destroy(m_btnCancelSearch);
        Destroy(m_lblEmpty);
        Destroy(m_imgBackground.gameObject);
        Destroy(m_bottomObject);
        Destroy(this);
    }

    /// <summary>
    /// One else-if chain compares the clicked object by reference: paging and search controls
    /// first, then player and clan actions, and finally a row click that sets the selection.
    /// Actions on a player use the selected server ID, looked up on the current page.
    /// </summary>
    public void ButtonPressed(GameObject button)
    {
        #region interface buttons

        // Back asks CGame to switch to the game screen.
        if (button == m_btnBack)
        {
            m_game.setNextScreen(CGame.GameScreen.Game);        
        }
        else if (button == m_btnBackPage)
        {
            // Paging stops at page 1 and at the last page, and the redraw keeps the current search
            // state.
            if(m_currentPage == 1)
                return;
            
            m_currentPage -= 1;
            updateForPage(m_currentPage, m_bSearching);
        }
        else if(button == m_btnNextPage)
        {
            if(m_currentPage == m_totalPages)
                return;

            m_currentPage += 1;
            updateForPage(m_currentPage, m_bSearching);

        }
        else if(button == m_btnNoOfPages)
        {
            if(m_totalPages > 1) //if only one page don't display menu
                ShowNumPage(true);
        }
        else if(button == m_btnCancelSearch)
        {
            if(m_bSearching)
            {
                resetSearch();
            }
        }
#endregion
        
        else if (button == m_btnAddFriend)
        {
            //add to friends list
            for (int i = 0; i < m_playerPageObjects.Count; i++)
            {
                // Add friend acts on page players whose Selected flag is set; a row click leaves
                // at most one set. It sends a request only for players not in the game's friends
                // list, and posts a system chat line when the send reports success.
                if (m_playerPageObjects[i].Selected)
                {
                    CSocialPlayerCharacter currentPlayer = m_playerPageObjects[i];
                    if (m_game != null)
                    {
                        if (currentPlayer != null)
                        {
                            if (!isFriend(currentPlayer.m_serverID))
                            {
                                
                                bool sent = m_game.m_controller.m_networkManager.FriendNetworkHandler.sendFriendRequest(
                                    currentPlayer.m_serverID);
                                if (sent)
                                {
                                    string message = "Friend request sent to " + currentPlayer.m_name;
                                    CGame.Instance.AddLine(message, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM);
                                }
                            }
                        }
                    }
                }
            }
        }
        else if (button == m_btnRemoveFriend)
        {
            //remove from friends list
            for (int i = 0; i < m_playerPageObjects.Count; i++)
            {
                if (m_playerPageObjects[i].Selected)
                {
                    CBasicPC currentPlayerLocalFriend = m_playerPageObjects[i].m_basicPCLink;
                    CSocialPlayerCharacter currentPlayer = m_playerPageObjects[i];
                    if (m_game != null)
                    {
                        if (currentPlayer != null)
                        {
                            // Removal is sent only for players found in the game's friends list.
                            if (isFriend(currentPlayer.m_serverID))
                            {
                                m_game.m_controller.m_networkManager.FriendNetworkHandler.sendRemoveFriend(
                                    currentPlayer.m_serverID);
                            }
                        }
                    }
                }
            }
        }
        else if (button == m_btnInviteGroup)
        {
            // Sends a party request to the selected player when that ID is not in the party list,
            // and posts a chat line when the send reports success.
            if (m_game != null)
            {
                int currentPlayerID = -1;
                CSocialPlayerCharacter currentPlayer = null;
                if (m_selectedPlayer != -1)
                {
                    currentPlayer = getSocialPlayerFromListWithServerID(m_selectedPlayer);
                }
                if (currentPlayer != null)
                {
                    currentPlayerID = currentPlayer.m_serverID;
                }
                if (!isGrouped(currentPlayer.m_serverID))
                {
                    //invite to party
                    currentPlayer = null;
                    if (m_selectedPlayer != -1)
                    {
                        currentPlayer = getSocialPlayerFromListWithServerID(m_selectedPlayer);
                    }
                    
                    if (currentPlayer != null)
                    {
                        
                        bool sent = m_game.m_controller.m_networkManager.PartyNetworkHandler.SendPartyRequest(currentPlayer.m_serverID);
                        if(sent)
                        {

                            string playerName = currentPlayer.m_name;
                            m_game.AddLine("Group request sent to " + playerName, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM);
                        }
                    }
                }
            }
        }
        else if (button == m_btnLeaveGroup)
        {
            // Targets the selected player's ID, or the local player's when nothing is selected.
            if (m_game != null)
            {
                int currentPlayerID = -1;
                CSocialPlayerCharacter currentPlayer = null;

                
                if (m_selectedPlayer != -1)
                {
                    currentPlayer = getSocialPlayerFromListWithServerID(m_selectedPlayer);
                }
                if (currentPlayer != null)
                {
                    currentPlayerID = currentPlayer.m_serverID;
                }
                else if (currentPlayer == null)
                {
                    currentPlayerID = (int)m_game.GetPlayer().CharacterData.m_ServerCharacter_id;
                }
                
                // isGrouped can be true only for a non-empty party, and isPlayerGrouped is true
                // for any non-empty party, so leave is sent exactly when the local party has
                // members.
                if (isGrouped(currentPlayerID))
                {
                    m_game.m_controller.m_networkManager.PartyNetworkHandler.sendLeaveParty();
                }
                else if (isPlayerGrouped())
                {
                    m_game.m_controller.m_networkManager.PartyNetworkHandler.sendLeaveParty();
                }
            }
        }
        else if (button == m_btnCreateClan)
        {
            // Create Clan does anything only outside a clan (ID -1).
            if (m_game.GetClan().GetClanID() == -1)
            {
                //create a clan
                if (m_game != null)
                {
                    if (m_game.m_playersInvent != null)
                    {
                        // A clan token in the inventory sets the flag and clears both name fields.
                        // When the inventory is null, the flag keeps its value from the previous
                        // press.
                        if (m_game.m_playersInvent.GetItemOfInventoryIDType((int) HW_ITEM_TYPE.HW_ITEM_TYPE_CLAN_TOKEN) !=
                            null)
                        {
                            m_hasRequiredToken = true;
							m_lblInsertClanName.text = string.Empty;
							m_inputInsertClanName.value = string.Empty;
                        }
                        else
                        {
                            m_hasRequiredToken = false;

                        }
                    }
                }

                // With a token, a clan-create confirmation popup follows; without one, a popup
                // leading to the item shop names the token item.
                if (m_hasRequiredToken)
				{
                    m_controller.AddConfirmPopup(string.Empty, PopupDataContainer.POPUP_TYPE.POPUP_CLAN_CREATE,
                                                HW_SOUND_EFFECT_ID.HW_SEI_POPUP, -1, 30, -1);
				}
				else
				{
					// The item name falls back to empty when no template exists for the token
					// type, giving the text "a ".
					CItemTemplate m_itemTemplateData = m_game.m_controller.m_masterItemsManager.GetItemTemplateForID((int)HW_ITEM_TYPE.HW_ITEM_TYPE_CLAN_TOKEN);

					string name = string.Empty;
					if(m_itemTemplateData != null)
						name = m_itemTemplateData.getName();
					m_controller.AddConfirmPopup("a " + name, PopupDataContainer.POPUP_TYPE.POPUP_TO_ITEM_SHOP,
						HW_SOUND_EFFECT_ID.HW_SEI_POPUP,
						(int)m_game.GetPlayer().CharacterData.m_ServerCharacter_id, 30, 
						(int)HW_ITEM_TYPE.HW_ITEM_TYPE_CLAN_TOKEN); 
				}
            }
        }
        else if (button == m_btnLeaveClan)
        {
            if (m_game.GetClan().GetClanID() != -1)
            {
                // Rank comes from CGame for the local player. A rank of 2 in a clan of five gets
                // only the chat line, while a rank of 2 alone in the clan gets the disband popup.
                int myRank = m_game.GetClanRankFromID((int)m_game.GetPlayer().CharacterData.m_ServerCharacter_id);

                // Lowest rank can leave directly
                if (myRank <= 0)
                {
                    m_controller.AddConfirmPopup(string.Empty, PopupDataContainer.POPUP_TYPE.POPUP_CLAN_LEAVE, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, (int)m_game.GetPlayer().CharacterData.m_ServerCharacter_id, 30, myRank);
                }
                // if single clan member remaining
                else if (m_game.GetClan().GetNumClanMembers() <= 1)
                {
                    m_controller.AddConfirmPopup(string.Empty, PopupDataContainer.POPUP_TYPE.POPUP_CLAN_DISBAND, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, -1, 30, -1);
                }
                else
                {
                    m_game.AddLine("You must first demote themselves to Recruit to leave a clan", HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM);
                }
            }
        }
        // Part of the same else-if chain as the branches above, so only one action runs per press.
        else if (button == m_btnInviteClan)
        {
            //send an invite to join the clan
            if (m_game != null)
            {
                if (m_selectedPlayer != -1)
                {
                    CSocialPlayerCharacter currentPlayer = getSocialPlayerFromListWithServerID(m_selectedPlayer);
                    if (currentPlayer != null)
                    {

                        m_game.m_controller.m_networkManager.ClanNetworkHandler.SendClanOrganisationMessage(currentPlayer.m_serverID, CH_ClanNetworkHandler.HW_CLAN_MESSAGE_TYPE.HW_CLAN_MESSAGE_TYPE_INVITE_MEMBER_REQUEST);
                        m_game.m_pending[2] = true;
                    }
                }

                
            }
        
        }
        else if (button == m_btnPromote)
        {
            if(m_game != null)
            {
                CSocialPlayerCharacter currentPlayer = null;
                currentPlayer = getSocialPlayerFromListWithServerID(m_selectedPlayer);
                if (currentPlayer != null)
                {
                    // Both ranks come from CGame. A promoter at rank 4 raising a target whose next
                    // rank would be 4 or more gets a confirmation popup and stops; other
                    // promotions are sent at once with the target's current rank.
                    int currentPlayerRank = m_game.GetClanRankFromID(currentPlayer.m_serverID);
                    int playerPromoting = m_game.GetClanRankFromID((int)m_game.GetPlayer().CharacterData.m_ServerCharacter_id);

                    // Example: promoter 4 and target 3 give 3+1 = 4, so the popup; target 1 gives
                    // 2, so the message is sent directly.
                    if(playerPromoting == 4 && currentPlayerRank+1 >= 4)
                    {
                        m_controller.AddConfirmPopup(currentPlayer.m_name,PopupDataContainer.POPUP_TYPE.POPUP_CLAN_PROMOTE, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, currentPlayer.m_serverID, 30, currentPlayer.m_clanRank);
                        return;
                    }

                    m_game.m_controller.m_networkManager.ClanNetworkHandler.SendClanChangeRankMessage(currentPlayer.m_serverID, currentPlayerRank, CH_ClanNetworkHandler.HW_CLAN_MESSAGE_TYPE.HW_CLAN_MESSAGE_TYPE_PROMOTE_MEMBER);
                }
            }
        }
        else if (button == m_btnDemote)
        {
            if (m_game != null)
            {
                // Demote uses getClanRank, read from the clan's member link. Ranks above 0 are
                // sent at once; rank 0, or -1 when the member is not linked, gets a confirmation
                // popup.
                CSocialPlayerCharacter currentPlayer = getSocialPlayerFromListWithServerID(m_selectedPlayer);
                if (currentPlayer != null)
                {
                    int currentPlayerRank = m_game.GetClanRankFromID(currentPlayer.m_serverID);

                    if(getClanRank(currentPlayer.m_serverID) > 0)
                    {
                        m_game.m_controller.m_networkManager.ClanNetworkHandler.SendClanChangeRankMessage(currentPlayer.m_serverID, currentPlayerRank, CH_ClanNetworkHandler.HW_CLAN_MESSAGE_TYPE.HW_CLAN_MESSAGE_TYPE_DEMOTE_MEMBER);
                    }
                    else
                    {
                        m_controller.AddConfirmPopup(currentPlayer.m_name, PopupDataContainer.POPUP_TYPE.POPUP_CLAN_DEMOTE, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, currentPlayer.m_serverID, 30, currentPlayer.m_clanRank);
                    }
                    
                }
                else
                {
                    // Nothing selected: demote applies to the local player, and at rank 0 or below
                    // it becomes a leave-clan popup instead; the return ends handling here.
                    CPlayableCharacter player = m_game.GetPlayer();
                    int currentPlayerRank = m_game.GetClanRankFromID((int)player.CharacterData.m_ServerCharacter_id);
                    if(getClanRank((int)player.CharacterData.m_ServerCharacter_id) > 0)
                    {
                        m_game.m_controller.m_networkManager.ClanNetworkHandler.SendClanChangeRankMessage((int)player.CharacterData.m_ServerCharacter_id, currentPlayerRank, CH_ClanNetworkHandler.HW_CLAN_MESSAGE_TYPE.HW_CLAN_MESSAGE_TYPE_DEMOTE_MEMBER);
                    }
                    else
                    {
                        m_controller.AddConfirmPopup(string.Empty, PopupDataContainer.POPUP_TYPE.POPUP_CLAN_LEAVE, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, (int)player.CharacterData.m_ServerCharacter_id, 30, currentPlayerRank);
                    }
                    return;
                }  
            }
        }
        else if( button == m_btnTrade)
        {
            // Trade goes to the selected player on the current page, with a chat line when the
            // request reports sent.
            CSocialPlayerCharacter currentPlayer = getSocialPlayerFromListWithServerID(m_selectedPlayer);
            if (currentPlayer != null)
            {
                bool sent = m_game.m_controller.m_networkManager.TradeNetworkHandler.initiateTrade(currentPlayer.m_serverID, false);
                if(sent)
                {
                    m_game.AddLine("Trade request sent to " + currentPlayer.m_name, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM);
                }
            }           
        }
        else if(button == m_btnWhisper)
        {
            // Opens the chat window with the selected name as whisper target and the entry
            // prefilled as "w Name, ", then switches the HUD chat toggle on.
            if(m_selectedPlayer != -1)
            {
                CSocialPlayerCharacter currentPlayer = getSocialPlayerFromListWithServerID(m_selectedPlayer);
                CGame.GameHUD.m_SwitchHud.m_playerToPlayerConversation.SetWhisperTarget(currentPlayer.m_name);
                CGame.GameHUD.m_SwitchHud.m_playerToPlayerConversation.showChatWindow(true);
                CGame.GameHUD.m_SwitchHud.m_playerToPlayerConversation.showEntryWindow("w " + currentPlayer.m_name + ", ");
                CGame.GameHUD.m_SwitchHud.MBtnChatToggle.value = true;
            }
        }
        else if(button == m_btnBlock)
        {
            CSocialPlayerCharacter currentPlayer = null;
            if (m_game == null)
            {
                return;
            }
            if (m_selectedPlayer != -1)
            {
                currentPlayer = getSocialPlayerFromListWithServerID(m_selectedPlayer);
            }
            // Blocking only opens a confirmation popup, and only when the selected ID is not
            // already in the blocked list.
            if (!isBlocked(m_selectedPlayer))
            {
                m_controller.AddConfirmPopup(currentPlayer.m_name, PopupDataContainer.POPUP_TYPE.POPUP_BLOCK, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, currentPlayer.m_serverID, 30, -1);
            }
        }
         else if(button == m_btnUnblock)
        {
            CSocialPlayerCharacter currentPlayer = null;
            if (m_game == null)
            {
                return;
            }
            if (m_selectedPlayer != -1)
            {
                currentPlayer = getSocialPlayerFromListWithServerID(m_selectedPlayer);
            }
            // Unblocking is sent directly, with no popup, when the selected ID is in the blocked
            // list.
            if (isBlocked(m_selectedPlayer))
            {
                m_game.m_controller.m_networkManager.FriendNetworkHandler.sendUnblockCharacter(currentPlayer.m_serverID);
            }
        }
        else if (button == m_btnClanMessage)
        {
            //message open
            m_pnlClanMessage.SetActive(true);
            // The write button is hidden when the local player's rank is numerically below the
            // admin rank constant.
            if ( (int) m_game.GetClanRankFromID((int)m_game.GetPlayer().CharacterData.m_ServerCharacter_id) <
                (int)HW_CLAN_MEMBER_RANK.HW_CLAN_MEMBER_RANK_ADMIN)
            {
                m_btnWriteMessage.SetActive(false);
            }
			                  
			// The message is loaded immediately; Update keeps reloading it while the panel stays
			// open.
			m_lblMessage.GetComponent<UILabel>().text = m_game.GetClan().GetClanMessage();
            updateClanMessageBoxCollider();
        }
        else if (button == m_btnConfirm)
        {
            //message close
            m_pnlClanMessage.SetActive(false);
        }
        else if (button == m_btnWriteMessage)
        {
            // Shows, clears and focuses the message input; its submit handler, clanMessageEntered,
            // sends the text.
            m_inputMessage.SetActive(true);
            m_inputMessage.GetComponent<UIInput>().value = string.Empty;
            m_inputMessage.GetComponent<UIInput>().isSelected = true;
            // Uses the game's own on-screen keyboard when enabled, otherwise the platform
            // TouchScreenKeyboard with its input field shown.
            if (CController.useOnScreenKeyboard)
            {
                CController.onScreenKeyboard.Open(string.Empty);
                CController.onScreenKeyboard.CreateLabelIfNeeded(m_inputMessage.GetComponent<UIInput>());
            }
            else
            {
                TouchScreenKeyboard.hideInput = false;
                m_inputMessage.GetComponent<UIInput>().SetKeyboard(TouchScreenKeyboard.Open(string.Empty, TouchScreenKeyboardType.Default, false, false, false));
            }
            //open keyboard
        }
        else
        {
            // Setup buttons for selected character
            m_selectedPlayer = -1;
            // A click on a page row selects that player by server ID and clears Selected on all
            // the others. A click on an object matching no row clears the selection.
            for(int index = 0; index < m_playerPageObjects.Count; index++)
            {
                if (m_playerPageObjects[index].m_GameObject == button)
                {
                    m_selectedPlayer = m_playerPageObjects[index].m_serverID;
                    m_playerPageObjects[index].Selected = true;
                }
                else
                    m_playerPageObjects[index].Selected = false;
            }

            setButtons();
        }

    }

    /// <summary>
    /// Linear scan of the game's friends list by server ID.
    /// </summary>
    bool isFriend(int in_ID)
    {
        for (int i = 0; i < m_game.GetFriendsList().Count; i++)
        {
            if (in_ID == m_game.GetFriendsList()[i].m_serverID)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Linear scan of the game's blocked list. Callers pass m_selectedPlayer, so -1 is checked when
    /// nothing is selected.
    /// </summary>
    bool isBlocked(int in_ID)
    {
        for (int i = 0; i < m_game.GetBlockedList().Count; i++)
        {
            if (in_ID == m_game.GetBlockedList()[i].m_serverID)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Linear scan of the game's party members by server ID.
    /// </summary>
    bool isGrouped(int in_ID)
    {
        for (int i = 0; i < m_game.GetPartyMembers().Count; i++)
        {
            if (in_ID == m_game.GetPartyMembers()[i].m_serverID)
            {
                return true;
            }
        }
        return false;
    }
    
    /// <summary>
    /// True when the local party has any member at all.
    /// </summary>
    bool isPlayerGrouped()
    {
        if (m_game.GetPartyMembers().Count > 0)
        {
            return true;
        }
        return false;

    }

    /// <summary>
    /// Returns -1 outside a clan or when the clan has no link for the ID; otherwise returns the
    /// linked member's m_clanRank.
    /// </summary>
    internal int getClanRank(int in_ID)
	{
		CClan rClan = m_game.GetClan();
		if (rClan.GetClanID() == -1)
		{
				return -1;
		}

			
		CSocialPlayerCharacter member = rClan.GetLinkForID(in_ID);
		if (member != null)
		{
			return member.m_clanRank;
		}
		return -1;
    }

	/// <summary>
	/// Searches only the current page's players and returns the first match, or null when the ID is
	/// not on this page.
	/// </summary>
	private CSocialPlayerCharacter getSocialPlayerFromListWithServerID(int serverID)
    {
        for (int index = 0; index < m_playerPageObjects.Count; index++)
        {
            if (m_playerPageObjects[index].m_serverID == serverID)
                return m_playerPageObjects[index];
        }

        return null;
    }

    #region numberPage
    /// <summary>
    /// Opens the page-number box on the current page with the page total; the confirm callback then
    /// moves to the chosen page. false closes the box.
    /// </summary>
    void ShowNumPage(bool in_bool)
    {
        if (in_bool)
        {
            CUtilities.logDebug("ShowNumPage attempting to open");
            int m_numPages = m_totalPages; //number of pages it will be able to use.
            m_numBox.Open(m_currentPage, m_numPages, "Select a page number", 1, 0);
        }
        else
            m_numBox.Close();
    }
    #endregion

    /// <summary>
    /// Lets the button system reach the object that holds this handler.
    /// </summary>
    public GameObject ButtonContainingObject
    {
        get { return gameObject; }
    }
}
