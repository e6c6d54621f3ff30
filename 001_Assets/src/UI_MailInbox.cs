/*
 * Builds the mail inbox screen: a scrolling list with one stub per mail in the player's mailbox,
 * plus write-mail and back buttons. Awake finds the game controller, asks the mail network handler
 * for the mailbox, sizes the clip panel and scroll bar to the screen, and loads the UI strings. It
 * then instantiates a stub for each mail already held. Layout later discards the stubs and builds
 * them again from the mailbox's current list. Without a game controller, the mailbox is filled
 * with test data instead of being requested. The first Update enables the camera and reports the
 * screen as loaded.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

public class UI_MailInbox : MonoBehaviour, IButtonHandler {

    CMailbox m_playersMail;

    List<UI_MailStub> m_mailStubList = new List<UI_MailStub>();
    Camera m_mailInboxCamera;

    //Drag panel
    GameObject m_stubTemplate;
    GameObject m_objInboxContents;
    UIPanel m_pnlInboxItems;
    UIScrollView m_mailDragPanel;

    UI_MailStub m_currentSelected;
    /// <summary>
    /// These are the fractions of the screen the clipped list panel covers; Resize replaces the
    /// width fraction with 0.88.
    /// </summary>
    float m_panelWidthToScreen = 0.9f;
    float m_panelHeightToScreen = 0.701f;
    /// <summary>
    /// Resize recomputes the stub width from the screen width; the stub height is also the row
    /// spacing used in SetUpStubsForMail.
    /// </summary>
    float m_itemWidth = 428; //width of one stub
    float m_itemHeight = 54; //height of one stub

    bool m_bFirstUpdate = true;
    //Scroll bar
    GameObject m_objScrollInventory;
    UIScrollBar m_scrollInventory;
    UISprite m_imgInventoryScrollBack;

    GameObject m_btnWriteMail;
    GameObject m_btnBack;

    CGame m_game;
    IDictionary<int,String> m_strings;
    IStringManager stringManager;
    int counter;

    /// <summary>
    /// These are keys into the ui_mailbox_strings table read in Awake; only SID_STR_NO_STAMPS_POPUP
    /// is looked up in this file.
    /// </summary>
    enum STRING_ID
    {
        SID_IMG_BACKGROUND = 1,
        SID_IMG_PLAYERMAIL_BACK = 2,
        SID_IMG_PLAYERMAIL_BACK_SEL=3,
        SID_IMG_ITEM_EMPTY=4,
        SID_IMG_ITEM_FULL=5,
        SID_IMG_COINS_EMPTY=6,
        SID_IMG_COINS_FULL=7,
        SID_IMG_PLAYERMAIL_BACK_UNREAD=8,
        SID_IMG_SCROLLER_BACK=9,
        SID_IMG_SCROLLER_BAR=10,

        SID_STR_DAYS_REMAINING_PLURAL=50,
        SID_STR_DAYS_REMAINING_SINGLE=51,
        SID_STR_UNREAD_SENDER=52,
        SID_STR_UNREAD_SUBJECT=53,
        SID_STR_READ_SENDER=54,
        SID_STR_READ_SUBJECT=55,
        SID_STR_NO_STAMPS_POPUP = 56,

        SID_IMG_BTN_BACK=100,
        SID_IMG_BTN_BACK_DOWN=101,
        SID_IMG_BTN_COMPOSE=102,
        SID_IMG_BTN_COMPOSE_DOWN=103,
        SID_IMG_BTN_OPEN=104,
        SID_IMG_BTN_OPEN_DOWN=105
    }

    void Awake()
    {
        CUtilities.SetUpButtonManager(this);

        // A missing GameController or controller throws here. The exception is only logged,
        // leaving whichever of m_game and stringManager was not yet assigned null for the checks
        // below.
        try
        {
            m_game = GameObject.Find("GameController").GetComponent<CGame>();
            m_game.m_UI_MailInbox = this;
            stringManager = m_game.m_controller.StringManager;
        } 
        catch (Exception ex)
        {
            CUtilities.logDebug(ex.Message + ex.StackTrace);
        }

        if (m_game != null)
        {
            m_playersMail = m_game.GetPlayerMail();

            // The request goes out, but the stubs below are built at once from whatever the
            // mailbox holds now.
            m_game.m_controller.m_networkManager.MailNetworkHandler.SendRequestMailbox();
        }
        else
        {
            m_playersMail = new CMailbox(null);
            m_playersMail.LoadUpTestData();
        }

        GameObject pnlInboxItems = CUtilities.RecursiveFind(gameObject, "pnlInboxItems");
        m_pnlInboxItems = pnlInboxItems.GetComponent<UIPanel>();
        m_mailDragPanel = pnlInboxItems.GetComponent<UIScrollView>(); 

        m_stubTemplate = (GameObject)Resources.Load("Prefabs/objMailStub");

        m_objInboxContents = CUtilities.RecursiveFind(gameObject, "objInboxContents");

        m_objScrollInventory = CUtilities.RecursiveFind(gameObject, "objScrollInbox");
        GameObject scrObj = CUtilities.RecursiveFind(gameObject, "scrollInbox");
        m_scrollInventory = scrObj.GetComponent<UIScrollBar>();
        GameObject scrObjSprite = CUtilities.RecursiveFind(gameObject, "imgInboxScrollBack");
        if (scrObjSprite != null)
            m_imgInventoryScrollBack = scrObjSprite.GetComponent<UISprite>();

        m_btnWriteMail = CUtilities.RecursiveFind(gameObject, "btnWriteMail");

        m_btnBack = CUtilities.RecursiveFind(gameObject, "btnBack");

        m_mailInboxCamera = CUtilities.RecursiveFind(gameObject, "UI_MailInboxCamera").GetComponent<Camera>();

        Resize();

        // Needs stringManager from the try block above; if that block failed, the strings are not
        // read.
        if (stringManager != null)
            m_strings = stringManager.ReadStringIDsIntoVector("ui_mailbox_strings");

        SetUpStubsForMail();
    }
    void EnableCameras()
    {
        m_mailInboxCamera.enabled = true;
    }
    /// <summary>
    /// Stubs are stacked downward from the top of the clip area. startY is half the panel height in
    /// UI units less half a row, and each stub sits 54 units below the last. With a 640-pixel
    /// screen and scaling 1: startY = 640*0.701*0.5 - 27 = 197.32, so the second stub sits at
    /// 143.32 and the third at 89.32.
    /// </summary>
    void SetUpStubsForMail()
    {
        float startY = (Screen.height*m_panelHeightToScreen*0.5f)/ CController.m_uiScaling;
        startY -= (m_itemHeight)/2;
        
        List<CPlayerMail> playerMail = m_playersMail.GetPlayerMail();
        for ( int count=0; count<playerMail.Count; count++)
        {
            CPlayerMail playerMailStub = playerMail[count];

            GameObject stubGameObject = (GameObject)Instantiate(m_stubTemplate);
            UI_MailStub stub = stubGameObject.GetComponent<UI_MailStub>();

            // Without the contents object the stub stays unparented, so its local position is a
            // world position.
            if (m_objInboxContents != null)
            {
                stub.transform.parent = m_objInboxContents.transform;
            }

            stub.transform.localPosition = new Vector3(0, startY - (count*54), -25);
            stub.transform.localScale = new Vector3(1, 1, 1);
            // Each stub object is named after its mail id.
            stubGameObject.name = "mailStubID"+playerMailStub.GetMailID();
            stub.SetUpData( playerMailStub, m_game );
            stub.gameObject.SetActive(true);
			stub.ItemLength = m_itemWidth;
            m_mailStubList.Add(stub);
        } 
        // The scroll view is reset to its start only after all stubs are placed.
        m_mailDragPanel.ResetPosition();
    }
    /// <summary>
    /// The clip range is centred at 1% of screen height above the origin and spans 88% of the
    /// screen width by 70.1% of its height, in pixels. The stub width is that panel width in UI
    /// units, for example 0.88*800/1 = 704 on an 800-pixel screen.
    /// </summary>
    private void Resize()
    {
        CController.resizeObject(m_objScrollInventory);
        CController.resizeObject(m_objInboxContents);
        CController.resizeObject(m_btnWriteMail);
        CController.resizeObject(m_btnBack);

        m_panelWidthToScreen = 0.88f;

        ((UIPanel)m_pnlInboxItems.GetComponent<UIPanel>()).clipRange =  new Vector4(0,Screen.height*0.01f, Screen.width * m_panelWidthToScreen, Screen.height * m_panelHeightToScreen);

        m_itemWidth = ((((m_panelWidthToScreen)*Screen.width)/CController.m_uiScaling));
        // The scroll bar is three quarters of the screen height, in UI units.
        float invScrollHeight = ((Screen.height * 0.75f)/CController.m_uiScaling);
 
        SetHeightOfInvScrollBar(invScrollHeight);
    }
    /// <summary>
    /// Keeps the gap between the scroll back sprite and the scroll bar background. If the sprite is
    /// 300 high and the background 280, a gap of 20 is measured; the sprite becomes the new height,
    /// and the background, foreground and collider become height minus 20. Without the sprite, the
    /// gap is 0.
    /// </summary>
    void SetHeightOfInvScrollBar(float height)
    {
        int tempHeight = 0;
        
        float extraHeightOnSprite = 0;
        if ( m_imgInventoryScrollBack != null )
        {
            tempHeight = m_imgInventoryScrollBack.height;
            tempHeight = (int)height; 

            extraHeightOnSprite = m_imgInventoryScrollBack.height - m_scrollInventory.backgroundWidget.height;

            m_imgInventoryScrollBack.height = tempHeight;
        }

        ///////////////////////////////
        ///BACKGROUND
        /////////////////////////////////
        tempHeight = m_scrollInventory.backgroundWidget.height;
        tempHeight = (int)(height- extraHeightOnSprite);
        m_scrollInventory.backgroundWidget.height = tempHeight;

        //FOREGROUND
        m_scrollInventory.foregroundWidget.height = tempHeight;

        //Collider
        BoxCollider colliderForSliderGroup = m_scrollInventory.GetComponentInChildren<BoxCollider>();
        colliderForSliderGroup.size = new Vector3(colliderForSliderGroup.size.x, tempHeight, colliderForSliderGroup.size.z);
    }

    /// <summary>
    /// Runs once, on the first frame: it shows the camera, tells the game the inbox screen has
    /// loaded, and removes pending delete-mail popups.
    /// </summary>
    void Update()
    {
        if (m_bFirstUpdate)
        {
            EnableCameras();
            m_game.screenFinishedLoading( CGame.GameScreen.MailInbox );
            m_game.m_controller.m_popupHUD.RemovePopupType(PopupDataContainer.POPUP_TYPE.POPUP_DELETE_MAIL);
            m_bFirstUpdate = false;
        }
    }

    /// <summary>
    /// Destroys every stub, empties the list and rebuilds it from the mailbox, so a call after the
    /// mailbox changes refreshes the view.
    /// </summary>
    internal void Layout()
    {
        for (int count = 0; count < m_mailStubList.Count; count++)
        {
            UI_MailStub stub = m_mailStubList[count];
            stub.Destroy();
            m_mailStubList[count] = null;
        }

        m_mailStubList.Clear();

        SetUpStubsForMail();
    }

    #region IButtonHandler implementation
    public GameObject ButtonContainingObject
    {
        get
        {
            return this.gameObject;
        }
    }
    public void ButtonPressed(GameObject button)
    {
        // Back tells the server the mailbox was closed, returns to the game screen and refreshes
        // the HUD mail notification; it does nothing without a game.
        if (button == m_btnBack)
        {
            if (m_game != null)
            {

                m_game.m_controller.m_networkManager.MailNetworkHandler.SendClosedMailBox();
                m_game.setNextScreen(CGame.GameScreen.Game);
                CGame.SwitchHUD.MailNotification();
            }
        }
        else if (button == m_btnWriteMail)
        {
            if (m_game != null)
            {
                // Writing needs a positive inventory count for item id 21948. With none, or with
                // no inventory, the SID_STR_NO_STAMPS_POPUP alert is shown instead.
                int writeMailStampsCount = 0;

                if ( m_game.m_playersInvent != null)
                    writeMailStampsCount = m_game.m_playersInvent.getInventoryCount( 21948 );

                if (writeMailStampsCount > 0)
                {
                    m_game.setNextScreen(CGame.GameScreen.ComposeMail);
                    if (m_playersMail != null)
                    {
                        // The mailbox's open mail id and draft are cleared only after the screen
                        // switch is requested.
                        m_playersMail.SetOpenMailID(-1);
                        m_playersMail.SetDraftMail(null);
                    }
                }
                else
                {
                    string alertMessage = stringManager.GetStringForID(m_strings, (int)STRING_ID.SID_STR_NO_STAMPS_POPUP);
                    m_game.m_controller.CreateAlert(string.Empty, alertMessage);
                }
            }
        }
    }
    #endregion
    /// <summary>
    /// Finds the inbox by the object name UI_MailInbox instead of using this component's own game
    /// object.
    /// </summary>
    internal void Destroy()
    {
        Destroy(GameObject.Find("UI_MailInbox"));
    }
}
