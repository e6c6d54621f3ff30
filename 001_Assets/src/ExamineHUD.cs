/*
 * Shows a selected player's character on an examine screen: a 3D copy of the model rendered by its
 * own camera, which the user can rotate by dragging and zoom in or out; a left panel of
 * equipment-slot icons split into three tabs; and a right panel of social action buttons. Awake
 * finds the scene objects by name, resolves the selected entity to a CBasicPC, requests its item
 * templates, then calls resize to scale the UI and build the model, before laying out the default
 * tab and setting button visibility. Update refreshes the buttons every frame, steps the zoom
 * animation by wall-clock time, finishes loading on its first frame, and returns to the game
 * screen once nothing is selected. The zoom fields (current and target z and y, plus the vertical
 * offset) are shared by the zoom buttons, UpdatePage and the drag handler. Releasing an equipment
 * icon opens an item popup whose position is remembered from one popup to the next.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

internal class ExamineHUD : MonoBehaviour, iItemPopupHandler, IButtonHandler, IIconProcessor
{
    /// <summary>
    /// Model local positions for the two zoom states: zoomed out sits at z 2.5, y -0.8 and zoomed
    /// in at z 1.0, y -1.4. UpdatePage moves the current values toward whichever pair is the
    /// target.
    /// </summary>
    private const float ZOOM_OUT_Z = 2.5f;
    private const float ZOOM_OUT_Y = -0.8f;
    private const float ZOOM_IN_Z = 1.0f;
    private const float ZOOM_IN_Y = -1.4f;
    /// <summary>
    /// Used only to derive the rate at which the drag offset returns to zero. For example, an
    /// offset of 0.6 gives 0.6 / 0.5 = 1.2 per second, so the offset reaches zero in half a second.
    /// </summary>
    private const float ZOOM_TIME = 0.5f;
    /// <summary>
    /// Bounds for m_offsetY, applied in equipmentDragged and only while the model is fully zoomed
    /// in.
    /// </summary>
    private const float MAX_OFFSET_Y = 1.1f;
    private const float MIN_OFFSET_Y = -0.1f;

    private CGame m_game;
    private CController m_controller;

    private Camera m_backgroundCam;
    private Camera m_foregroundCam;
    private CBasicPC m_basicPC;

    private GameObject m_btnBack;
    private GameObject m_pnlLeft;
    private GameObject m_chkEquipment;
    private GameObject m_chkFashion;
    private GameObject m_chkJewellery;
    private GameObject m_btnZoomIn;
    private GameObject m_btnZoomOut;
    /// <summary>
    /// Icons for the current tab only. layoutEquipment resets and rebuilds this list, and getIcon
    /// searches it.
    /// </summary>
    private List<CIcon> m_EquipmentIcons = new List<CIcon>();
    private UISprite m_equipmentOverlay;
    private GameObject m_objZoom;
    private UISprite m_backgroundOverlay;
    private Camera m_characterCam;
    /// <summary>
    /// Camera viewport rect as authored, captured in resize before the rect is rescaled. The
    /// rescale shrinks or grows the rect around its centre.
    /// </summary>
    private float m_characterCamDefaultWidth = 1.0f;
    private float m_characterCamDefaultHeight = 1.0f;
    private float m_characterCamDefaultX;
    private float m_characterCamDefaultY;

    CMD5_ModelController m_pcModel;
    EQUIPMENT_PAGE m_currentEquipmentPage;

    /// <summary>
    /// Per-slot x position, indexed by equipment slot index. The same index is used for m_equipment
    /// and getEmptyEquipmentIconName, and every value is multiplied by m_uiScaling. There are 20
    /// entries, matching the highest section end of 20.
    /// </summary>
    readonly int[] SLOTS_X = new int[]{ 105, -100, -100, 105, -100, -100, 105,
                                        105, -100, -100, 105, 105, -100, 105, -100, -100, -100,
                                        105, -100, 105 };

    /// <summary>
    /// Per-slot y position for the same slot indexes as SLOTS_X. It must stay the same length as
    /// SLOTS_X.
    /// </summary>
    readonly int[] SLOTS_Y = new int[]{ -52, 72, 10, -110, -110, -52, 10,
                                        72, -52, -110, -52, -110, 10, 10, 72,  60,  -15,
                                        -95,  -95, -15 };

    /// <summary>
    /// Size of icons and slot backgrounds. The field initializer runs when the component is
    /// created, so it uses the m_uiScaling value of that moment.
    /// </summary>
    private float BOX_SIZE = (48 * CController.m_uiScaling);
    private Material m_iconBackground;

    /// <summary>
    /// The current zoom starts at the zoomed-out values, matching the position resize gives the
    /// model, so no animation runs until a zoom button changes the target.
    /// </summary>
    private float m_current_zoom_z = ExamineHUD.ZOOM_OUT_Z;
    private float m_current_zoom_y = ExamineHUD.ZOOM_OUT_Y;
    /// <summary>
    /// Extra vertical offset added to the model's y. It builds up only from vertical drags while
    /// zoomed in, and UpdatePage eases it back to zero when zooming out.
    /// </summary>
    private float m_offsetY = 0.0f;
    /// <summary>
    /// Default rate until a zoom button recomputes it from the current offset.
    /// </summary>
    private float m_offsetChangePerSec = 2.4f;
    private float m_target_zoom_z = ExamineHUD.ZOOM_OUT_Z;
    private float m_target_zoom_y = ExamineHUD.ZOOM_OUT_Y;
    /// <summary>
    /// Zoom speeds chosen so both axes finish together. z covers 1.5 at 3 per second and y covers
    /// 0.6 at 1.2 per second, so each takes 0.5 seconds.
    /// </summary>
    private float m_zoomZPerSec = 3.0f;
    private float m_zoomYPerSec = 1.2f;

    private float m_characterAngle;
    /// <summary>
    /// Cleared on every press of the equipment overlay.
    /// </summary>
    private Vector2 m_dragAmount = new Vector2(0f, 0f);
    /// <summary>
    /// Size of the overlay's collider in scaled pixels. Drag deltas are divided by it, so a drag
    /// across the full width rotates the model by pi radians. It stays (1, 1) if the overlay has no
    /// BoxCollider.
    /// </summary>
    private Vector2 m_characterDraggableSpace = new Vector2(1f, 1f);

    /// <summary>
    /// Timestamp for UpdatePage's frame delta. It is set at construction, so the first delta covers
    /// the time since the component was created.
    /// </summary>
    DateTime m_lastInventUpdateTime = DateTime.Now;

    private CItemPopup m_itemPopup;
    /// <summary>
    /// Popup position saved by the public closePopup and reapplied by setupPopup, so the next popup
    /// opens where the last one was left.
    /// </summary>
    private Vector3 m_itemPopupPosition = new Vector3(0.0f, 0.0f, 0.0f);
    /// <summary>
    /// Reference resolution of 800 by 480. resize divides the panel clip ranges by it to get screen
    /// fractions, then multiplies by the real screen size.
    /// </summary>
    private float originalScreenHeight = 480f;
    private float originalScreenWidth = 800f;
    /// <summary>
    /// Screen.width / 480 in effect; for example, 960 pixels gives 2. resize divides m_uiScaling by
    /// these values when rescaling the character camera. Screen is read when the component is
    /// created.
    /// </summary>
    float realScaleX = Screen.width / 240f / 2f;
    float realScaleY = Screen.height / 160f / 2f;
    /// <summary>
    /// Set until the first Update, which performs the deferred layout, enables the cameras and
    /// reports the screen as loaded.
    /// </summary>
    private bool m_bFirstUpdate = true;
    private Vector3 m_lastMousePos;

    /// <summary>
    /// Slot background objects made by CreateBackgroundIcon. layoutEquipment destroys them before
    /// each rebuild.
    /// </summary>
    private List<GameObject> m_backgroundEquipmentIcons = new List<GameObject>();

    private GameObject m_pnlRight;
    private GameObject m_btnAddFriend;
    private GameObject m_btnBlock;
    private GameObject m_btnDemote;
    private GameObject m_btnDuel;
    private GameObject m_btnGroup;
    private GameObject m_btnInviteClan;
    private GameObject m_btnLeaveGroup;
    private GameObject m_btnRemoveFriend;
    private GameObject m_btnTrade;
    private GameObject m_btnUnblock;
    private GameObject m_btnWhisper;

    private UILabel m_lblLevel;
    private UILabel m_lblName;
    private UILabel m_lblRank;

    /// <summary>
    /// Keeps Update from requesting the game screen again on every frame after the selection is
    /// cleared.
    /// </summary>
    private bool m_transitioning;

    /// <summary>
    /// Exposes this screen's object as the container for its buttons.
    /// </summary>
    GameObject IButtonHandler.ButtonContainingObject
    {
        get { return this.gameObject; }
    }

    /// <summary>
    /// Handles button presses with two separate if chains. The first covers back and the three
    /// tabs; the second covers the social actions and zoom, so any one button matches at most one
    /// branch in each chain. Most social actions need m_game and m_basicPC, and they check the
    /// current friend, block or party state first, so a request already satisfied is not sent
    /// again.
    /// </summary>
    void IButtonHandler.ButtonPressed(GameObject button)
    {
        if (button == m_btnBack)
        {
            // Leaving sets the page to NONE. That page's section is empty, so layoutEquipment
            // clears every icon and background without creating new ones, and the tab toggles are
            // left as they were.
            m_game.setNextScreen(CGame.GameScreen.Game);
            SetEquipmentPage(EQUIPMENT_PAGE.NONE);
        }
        else if (button == m_chkEquipment)
        {
            SetEquipmentPage(EQUIPMENT_PAGE.EQUIPMENT);
        }
        else if (button == m_chkFashion)
        {
            SetEquipmentPage(EQUIPMENT_PAGE.FASHION);
        }
        else if (button == m_chkJewellery)
        {
            SetEquipmentPage(EQUIPMENT_PAGE.JEWELLERY);
        }

        // Social and zoom actions. sendFriendRequest returns a bool, and the system chat line is
        // added only when it returns true.
        if (button == m_btnAddFriend)
        {
            if (m_game != null && m_basicPC != null)
            {
                if (!isFriend(m_basicPC.m_serverID))
                {
                    bool result = m_game.m_controller.m_networkManager.FriendNetworkHandler.sendFriendRequest(m_basicPC.m_serverID);
                    if (result)
                    {
                        string message = "Friend request sent to " + m_basicPC.m_name;
                        CGame.Instance.AddLine(message, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0, false);
                    }
                }
            }
        }
        else if (button == m_btnBlock)
        {
            if (m_game != null && m_basicPC != null)
            {
                if (!isBlocked(m_basicPC.m_serverID))
                {
                    // Blocking is not sent straight away. It opens a confirm popup carrying the
                    // target's name and server ID.
                    m_controller.AddConfirmPopup(m_basicPC.m_name, PopupDataContainer.POPUP_TYPE.POPUP_BLOCK, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, m_basicPC.m_serverID, 30, -1);
                }
            }
        }
        else if (button == m_btnDemote)
        {
            if ((m_game != null) && (m_basicPC != null))
            {
                // Looks up a clan rank value by the target's server ID and passes it with the
                // demote message.
                int inviteID = m_game.GetClanRankFromID(m_basicPC.m_serverID);
                // A positive m_clanRank sends the demote message at once. Zero or below opens a
                // confirm popup that carries the rank instead.
                if (m_basicPC.m_clanRank > 0)
                {
                    m_game.m_controller.m_networkManager.ClanNetworkHandler.SendClanChangeRankMessage(m_basicPC.m_serverID, inviteID, CH_ClanNetworkHandler.HW_CLAN_MESSAGE_TYPE.HW_CLAN_MESSAGE_TYPE_DEMOTE_MEMBER);
                }
                else
                {
                    m_controller.AddConfirmPopup(m_basicPC.m_name, PopupDataContainer.POPUP_TYPE.POPUP_CLAN_DEMOTE, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, m_basicPC.m_serverID, 30, m_basicPC.m_clanRank);
                }
            }
        }
        else if (button == m_btnDuel)
        {
            // Sends the duel request, then leaves the screen the same way the back button does.
            m_game.m_controller.m_networkManager.PvpNetworkHandler.sendClientDuelRequest(m_basicPC.m_serverID);
            m_game.setNextScreen(CGame.GameScreen.Game);
            SetEquipmentPage(EQUIPMENT_PAGE.NONE);
        }
        else if (button == m_btnGroup)
        {
            if (m_game != null && m_basicPC != null)
            {
                if (!isGrouped(m_basicPC.m_serverID))
                {
                    bool result = m_game.m_controller.m_networkManager.PartyNetworkHandler.SendPartyRequest(m_basicPC.m_serverID);

                    if (result)
                    {
                        string name = m_basicPC.m_name;
                        m_game.AddLine("Group request sent to " + name, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0, false);
                    }
                }
            }
        }
        else if (button == m_btnInviteClan)
        {
            if ((m_game != null) && (m_basicPC != null))
            {
                // A clan ID of -1 means the local player has no clan, and an alert is shown
                // instead. On an invite, the game's pending flag at index 2 is also set.
                if (m_game.GetClan().GetClanID() != -1)
                {
                    m_game.m_controller.m_networkManager.ClanNetworkHandler.SendClanOrganisationMessage(m_basicPC.m_serverID, CH_ClanNetworkHandler.HW_CLAN_MESSAGE_TYPE.HW_CLAN_MESSAGE_TYPE_INVITE_MEMBER_REQUEST);
                    m_game.m_pending[2] = true;
                }
                else
                {
                    m_controller.CreateAlert("You are not in a clan","Please create one and try again");
                }
            }
        }
        else if (button == m_btnLeaveGroup)
        {
            if ((m_game != null) && (m_basicPC != null))
            {
                if (isGrouped(m_basicPC.m_serverID))
                {
                    // Leaving the party needs no target ID. setButtons is called here so the
                    // visibility changes at once instead of waiting for the next Update.
                    m_game.m_controller.m_networkManager.PartyNetworkHandler.sendLeaveParty();
                    setButtons();
                }
            }
        }
        else if (button == m_btnRemoveFriend)
        {
            if (m_game != null && m_basicPC != null)
            {
                if (isFriend(m_basicPC.m_serverID))
                {
                    m_game.m_controller.m_networkManager.FriendNetworkHandler.sendRemoveFriend(m_basicPC.m_serverID);
                    setButtons();
                }
            }
        }
        else if (button == m_btnTrade)
        {
            // Trade checks only that a target exists. The chat line is added only if initiateTrade
            // returns true.
            CBasicPC player = null;
            player = m_basicPC;

            if (player != null)
            {
                bool result = m_game.m_controller.m_networkManager.TradeNetworkHandler.initiateTrade(player.m_serverID, false);
                if (result)
                {
                    m_game.AddLine("Trade request sent to " + player.m_name, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0, false);
                }
            }
        }
        else if (button == m_btnUnblock)
        {
            CSocialPlayerCharacter player = null;
            if (m_game != null && m_basicPC != null)
            {
                if (isBlocked(m_basicPC.m_serverID))
                {
                    m_game.m_controller.m_networkManager.FriendNetworkHandler.sendUnblockCharacter(m_basicPC.m_serverID);
                }
            }
        }
        else if (button == m_btnWhisper)
        {
            CSocialPlayerCharacter player = null;
            if (m_basicPC != null)
            {
                player = m_basicPC;
                // Whispering sets the chat target, opens the chat window and its entry box
                // prefilled with "w name, ", and switches the chat toggle on.
                CGame.SwitchHUD.m_playerToPlayerConversation.SetWhisperTarget(player.m_name);
                CGame.SwitchHUD.m_playerToPlayerConversation.showChatWindow(true);
                CGame.SwitchHUD.m_playerToPlayerConversation.showEntryWindow("w " + player.m_name + ", ");
                CGame.SwitchHUD.MBtnChatToggle.value = true;
            }
        }
        else if (button == m_btnZoomIn)
        {
            // Zoom buttons only set targets; UpdatePage animates toward them. The offset rate is
            // taken from the current offset so that it reaches zero in ZOOM_TIME. That rate is
            // used only while moving toward larger z and y, which is the zoom-out direction.
            m_target_zoom_z = ZOOM_IN_Z;
            m_target_zoom_y = ZOOM_IN_Y;
            m_offsetChangePerSec = Mathf.Abs(m_offsetY / ZOOM_TIME);
        }
        else if (button == m_btnZoomOut)
        {
            // Example: zooming out with an offset of 0.6 gives a rate of 1.2 per second. z goes
            // from 1.0 to 2.5 at 3 per second, y from -1.4 to -0.8 at 1.2 per second, and the
            // offset from 0.6 to 0, all finishing together in 0.5 seconds.
            m_target_zoom_z = ZOOM_OUT_Z;
            m_target_zoom_y = ZOOM_OUT_Y;
            m_offsetChangePerSec = Mathf.Abs(m_offsetY / ZOOM_TIME);
        }
    }

    void iItemPopupHandler.equipSelectedItem(int serverID)
    {
    }

    void iItemPopupHandler.unEquipSelectedItem(int serverID)
    {
    }

    void iItemPopupHandler.sellSelectedItem(int serverID)
    {
    }

    void iItemPopupHandler.buySelectedItem(int serverID)
    {
    }

    void iItemPopupHandler.useSelectedItem(int serverID)
    {
    }

    void iItemPopupHandler.dropSelectedItem(int serverID)
    {
    }

    /// <summary>
    /// The interface version destroys the popup without saving its position, unlike the public
    /// closePopup further down.
    /// </summary>
    void iItemPopupHandler.closePopup()
    {
        if (m_itemPopup != null)
        {
            m_itemPopup.Destroy();
            m_itemPopup = null;
        }
    }

    /// <summary>
    /// Scene objects are found by name, and GameObject.Find returns null for a name that is absent
    /// or inactive. m_game has to be assigned before the selected entity is read further down.
    /// </summary>
    private void Awake()
    {
        CUtilities.SetUpButtonManager(this);
        m_btnBack = GameObject.Find("btnBack");
        m_pnlLeft = GameObject.Find("pnlLeft");
        m_chkEquipment = GameObject.Find("chkEquipment");
        m_chkFashion = GameObject.Find("chkFashion");
        m_chkJewellery = GameObject.Find("chkJewellery");
        m_btnZoomIn = GameObject.Find("btnZoomIn");
        m_btnZoomOut = GameObject.Find("btnZoomOut");
        m_equipmentOverlay = GameObject.Find("imgEquipmentOverlay").GetComponent<UISprite>();
        m_objZoom = GameObject.Find("objZoom");

        m_backgroundOverlay = GameObject.Find("imgBackgroundOverlay").GetComponentInChildren<UISprite>();

        m_currentEquipmentPage = EQUIPMENT_PAGE.EQUIPMENT;

        // Right Pane
        m_pnlRight = GameObject.Find("pnlRight");

        m_btnAddFriend = GameObject.Find("btnAddFriend");
        m_btnBlock = GameObject.Find("btnBlock");
        m_btnDemote = GameObject.Find("btnDemote");
        m_btnDuel = GameObject.Find("btnDuel");
        m_btnGroup = GameObject.Find("btnGroup");
        m_btnInviteClan = GameObject.Find("btnInviteClan");
        m_btnLeaveGroup = GameObject.Find("btnLeaveGroup");
        m_btnRemoveFriend = GameObject.Find("btnRemoveFriend");
        m_btnTrade = GameObject.Find("btnTrade");
        m_btnUnblock = GameObject.Find("btnUnblock");
        m_btnWhisper = GameObject.Find("btnWhisper");

        m_lblName = GameObject.Find("lblName").GetComponent<UILabel>();
        m_lblRank = GameObject.Find("lblRank").GetComponent<UILabel>();
        m_lblLevel = GameObject.Find("lblLevel").GetComponent<UILabel>();

        try
        {
            m_game = (GameObject.Find("GameController")).GetComponent<CGame>();
            // Registers this screen with the game object, and takes the controller from it for the
            // later lookups.
            m_game.m_examineScreen = this;
            m_controller = m_game.m_controller;
        }
        catch (Exception e)
        {
            CUtilities.logDebug(e.Message + e.StackTrace);
        }

        m_backgroundCam = (GameObject.Find("BackgroundCamera")).GetComponent<Camera>();
        m_foregroundCam = (GameObject.Find("ForegroundCamera")).GetComponent<Camera>();

        // Presses and drags on the equipment overlay drive the model rotation and the vertical
        // pan.
        UIEventListener.Get(m_equipmentOverlay.gameObject).onPress += equipmentPressed;
        UIEventListener.Get(m_equipmentOverlay.gameObject).onDrag += equipmentDragged;

        BoxCollider equipmentBoxCollider = m_equipmentOverlay.gameObject.GetComponent<BoxCollider>();
        if (equipmentBoxCollider != null)
        {
            // Draggable size is local scale × m_uiScaling × collider size. For example, scale 1,
            // scaling 2 and a 200 by 300 collider give 400 by 600.
            float boxWidth = m_equipmentOverlay.transform.localScale.x * CController.m_uiScaling * equipmentBoxCollider.size.x;
            float boxHeight = m_equipmentOverlay.transform.localScale.y * CController.m_uiScaling * equipmentBoxCollider.size.y;

            m_characterDraggableSpace = new Vector2(boxWidth, boxHeight);
        }

        // The selected entity is cast to CMD5_ModelController. Its character's server ID is then
        // used to fetch the CBasicPC whose details this screen shows.
        CCharacter pcModel = ((CMD5_ModelController)m_game.m_selectedEntity).Character;
        int selectedID = (int)pcModel.CharacterData.m_ServerCharacter_id;
        m_basicPC = m_game.getBasicPC(selectedID);

        // Without a CBasicPC, the labels, template loading, resize, tab layout and button setup
        // are all skipped.
        if (m_basicPC == null)
        {
            return;
        }

        m_transitioning = false;

        m_lblName.text = m_basicPC.m_name;
        m_lblLevel.text = m_basicPC.m_level.ToString();
        // The rank label joins the PvP rating title and the ranking title with a single space.
        m_lblRank.text = m_controller.m_PVPTitlesManager.getRatingTitle(m_basicPC.m_pvpRating) + " " +
                         m_controller.m_PVPTitlesManager.getRankingTitle(m_basicPC.m_pvpLevel, m_basicPC.m_classType, m_basicPC.m_gender);

        // Item templates are requested for every page, so each tab can show its equipped items.
        loadPlayerItemTemplates(m_basicPC);
        // resize scales the widgets and builds the model copy. SetEquipmentPage then lays out the
        // default EQUIPMENT tab, and Update's first frame lays it out once more.
        resize();
        SetEquipmentPage(m_currentEquipmentPage);
        setButtons();

    }

    /// <summary>
    /// Called once from the first Update. The character camera is null if resize found no model to
    /// show.
    /// </summary>
    private void EnableCameras()
    {
        m_backgroundCam.enabled = true;
        m_foregroundCam.enabled = true;
        if (m_characterCam != null)
        {
            m_characterCam.enabled = true;
        }
    }

    private void Update()
    {
        // Runs every frame so the paired buttons follow the friend, block, party and clan lists as
        // they change.
        setButtons();
        UpdatePage();

        if (m_pcModel != null)
        {
            m_pcModel.update();
        }

        // First frame only: lays out the icons again, turns on the cameras and tells the game the
        // examine screen has finished loading.
        if (m_bFirstUpdate)
        {
            layoutEquipment();
            EnableCameras();
            m_game.screenFinishedLoading(CGame.GameScreen.Examine);
            m_bFirstUpdate = false;
        }

        // Once the selection is cleared, the game screen is requested a single time.
        if (m_game.m_selectedEntity == null && !m_transitioning)
        {
            m_transitioning = true;
            m_game.setNextScreen(CGame.GameScreen.Game);
        }
    }

    /// <summary>
    /// Converts both panel clip ranges from the 800 by 480 reference to real pixels and multiplies
    /// widget scales by m_uiScaling. Each call multiplies the existing local scales again, so it is
    /// called once, from Awake. It also builds the model copy and fits the character camera's
    /// viewport.
    /// </summary>
    private void resize()
    {
        CController.resizeObject(m_btnBack);

        Vector4 clip = m_pnlLeft.GetComponent<UIPanel>().clipRange;

        // Example: a clip width of 400 on the 800 reference gives 0.5, so on a 1600-pixel screen
        // the clip becomes 800 wide.
        float scaleX = (clip.z / originalScreenWidth);
        float scaleY = (clip.w / originalScreenHeight);
        float uiOriginX = (clip.x / originalScreenWidth);
        float uiOriginY = (clip.y / originalScreenHeight);

        float w = scaleX * Screen.width;
        float h = scaleY * Screen.height;
        float x = uiOriginX * Screen.width;
        float y = uiOriginY * Screen.height;
        m_pnlLeft.GetComponent<UIPanel>().clipRange = new Vector4(x, y, w, h);

        m_chkEquipment.transform.localScale = new Vector3(m_chkEquipment.transform.localScale.x * CController.m_uiScaling, m_chkEquipment.transform.localScale.y * CController.m_uiScaling, 1f);
        m_chkJewellery.transform.localScale = new Vector3(m_chkJewellery.transform.localScale.x * CController.m_uiScaling, m_chkJewellery.transform.localScale.y * CController.m_uiScaling, 1f);
        m_chkFashion.transform.localScale = new Vector3(m_chkFashion.transform.localScale.x * CController.m_uiScaling, m_chkFashion.transform.localScale.y * CController.m_uiScaling, 1f);
        m_objZoom.transform.localScale = new Vector3(m_objZoom.transform.localScale.x * CController.m_uiScaling, m_objZoom.transform.localScale.y * CController.m_uiScaling, 1f);
        m_equipmentOverlay.transform.localScale = new Vector3(m_equipmentOverlay.transform.localScale.x * CController.m_uiScaling, m_equipmentOverlay.transform.localScale.y * CController.m_uiScaling, 1f);
        m_backgroundOverlay.transform.localScale = new Vector3(m_backgroundOverlay.transform.localScale.x * CController.m_uiScaling, m_backgroundOverlay.transform.localScale.y * CController.m_uiScaling, 1f);

        // Builds a separate model from the selected character's data, parents it to the object
        // named "Character Camera" and puts it on that object's layer. It is built only when the
        // character has both a model base and a model controller.
        CCharacter pcModel = ((CMD5_ModelController)m_game.m_selectedEntity).Character;
        if (pcModel.GetModelBase() != null && pcModel.GetModelController() != null)
        {
            CMD5_Model characterModel = new CMD5_Model(m_game.m_controller.m_resourceManager, m_game.m_controller, pcModel.CharacterData, pcModel.GetCharacterType(),
                "inventory model", CBGLoadingTask.Priority.Immediate);
            characterModel.setLabel("inventory model");

            GameObject foundCharacterCamObject = CUtilities.RecursiveFind(this.gameObject, "Character Camera");
            m_characterCam = foundCharacterCamObject.GetComponent<Camera>();
            characterModel.m_rootObjectTransform.parent = foundCharacterCamObject.transform;
            characterModel.setLayer(foundCharacterCamObject.layer);

            // Stores the authored viewport before the rect is rescaled further down.
            m_characterCamDefaultHeight = m_characterCam.rect.height;
            m_characterCamDefaultWidth = m_characterCam.rect.width;
            m_characterCamDefaultX = m_characterCam.rect.x;
            m_characterCamDefaultY = m_characterCam.rect.y;

            // Turns the model 180 degrees about Y and places it at the zoom-out position, which
            // matches the initial current-zoom values.
            characterModel.m_rootObjectTransform.localRotation = Quaternion.AngleAxis(180f, Vector3.up);
            characterModel.m_rootObjectTransform.localPosition = new Vector3(0f, ExamineHUD.ZOOM_OUT_Y, ExamineHUD.ZOOM_OUT_Z);
            // Wraps the model in a controller and sets the UI idle animation. Update advances this
            // controller every frame.
            m_pcModel = new CMD5_ModelController(m_game.m_controller, characterModel, 1f);
            m_pcModel.setAnimation(BASIC_ANIMATIONS.BASIC_ANIMATIONS_UI_SCREEN_IDLE, pcModel.GetSubType());
            m_pcModel.playAnimation(false, true);
        }

        // Scales the viewport by m_uiScaling / realScale and shifts the origin by half the size
        // change to keep it centred. Example: width 0.5 at x 0.25 with a factor of 0.75 gives
        // width 0.375 at x 0.3125, so the centre stays at 0.5.
        if (m_characterCam != null)
        {
            // First cancel out the current scaling
            float uncancelledScaleX = CController.m_uiScaling / realScaleX;
            float uncancelledScaleY = CController.m_uiScaling / realScaleY;

            // new width and new height
            float scaledAreaWidth = m_characterCamDefaultWidth * uncancelledScaleX;
            float scaledAreaHeight = m_characterCamDefaultHeight * uncancelledScaleY;

            float scaleDisplacmentX = m_characterCamDefaultWidth - scaledAreaWidth;
            float scaleDisplacmentY = m_characterCamDefaultHeight - scaledAreaHeight;

            float finalX = m_characterCamDefaultX + (scaleDisplacmentX / 2);
            float finalY = m_characterCamDefaultY + (scaleDisplacmentY / 2);

            m_characterCam.rect = new Rect(finalX, finalY, scaledAreaWidth, scaledAreaHeight);
        }

        // The right panel's clip range is converted the same way as the left panel's.
        clip = m_pnlRight.GetComponent<UIPanel>().clipRange;

        scaleX = (clip.z / originalScreenWidth);
        scaleY = (clip.w / originalScreenHeight);
        uiOriginX = (clip.x / originalScreenWidth);
        uiOriginY = (clip.y / originalScreenHeight);

        w = scaleX * Screen.width;
        h = scaleY * Screen.height;
        x = uiOriginX * Screen.width;
        y = uiOriginY * Screen.height;
        m_pnlRight.GetComponent<UIPanel>().clipRange = new Vector4(x, y, w, h);

        m_lblName.transform.localScale = new Vector3(m_lblName.transform.localScale.x * CController.m_uiScaling, m_lblName.transform.localScale.y * CController.m_uiScaling, 1f);
        m_lblLevel.transform.localScale = new Vector3(m_lblLevel.transform.localScale.x * CController.m_uiScaling, m_lblLevel.transform.localScale.y * CController.m_uiScaling, 1f);
        m_lblRank.transform.localScale = new Vector3(m_lblRank.transform.localScale.x * CController.m_uiScaling, m_lblRank.transform.localScale.y * CController.m_uiScaling, 1f);

        // Action buttons are scaled to 80% of the UI scaling; the labels above use the full
        // scaling.
        float scale = (CController.m_uiScaling * 0.8f);

        m_btnTrade.transform.localScale = new Vector3(m_btnTrade.transform.localScale.x * scale, m_btnTrade.transform.localScale.y * scale, 1f);
        m_btnWhisper.transform.localScale = new Vector3(m_btnWhisper.transform.localScale.x * scale, m_btnWhisper.transform.localScale.y * scale, 1f);
        m_btnBlock.transform.localScale = new Vector3(m_btnBlock.transform.localScale.x * scale, m_btnBlock.transform.localScale.y * scale, 1f);
        m_btnUnblock.transform.localScale = new Vector3(m_btnUnblock.transform.localScale.x * scale, m_btnUnblock.transform.localScale.y * scale, 1f);
        m_btnAddFriend.transform.localScale = new Vector3(m_btnAddFriend.transform.localScale.x * scale, m_btnAddFriend.transform.localScale.y * scale, 1f);
        m_btnRemoveFriend.transform.localScale = new Vector3(m_btnRemoveFriend.transform.localScale.x * scale, m_btnRemoveFriend.transform.localScale.y * scale, 1f);
        m_btnGroup.transform.localScale = new Vector3(m_btnGroup.transform.localScale.x * scale, m_btnGroup.transform.localScale.y * scale, 1f);
        m_btnLeaveGroup.transform.localScale = new Vector3(m_btnLeaveGroup.transform.localScale.x * scale, m_btnLeaveGroup.transform.localScale.y * scale, 1f);
        m_btnDemote.transform.localScale = new Vector3(m_btnDemote.transform.localScale.x * scale, m_btnDemote.transform.localScale.y * scale, 1f);
        m_btnInviteClan.transform.localScale = new Vector3(m_btnInviteClan.transform.localScale.x * scale, m_btnInviteClan.transform.localScale.y * scale, 1f);
        m_btnDuel.transform.localScale = new Vector3(m_btnDuel.transform.localScale.x * scale, m_btnDuel.transform.localScale.y * scale, 1f);
    }

    /// <summary>
    /// Moves the model toward the target zoom using wall-clock time from DateTime.Now. The
    /// timestamp is updated before the null check, so time spent without a model does not build up
    /// into one large step.
    /// </summary>
    internal void UpdatePage()
    {
        DateTime now = DateTime.Now;
        float timeDiff = (float)(now - m_lastInventUpdateTime).TotalSeconds;
        m_lastInventUpdateTime = now;

        if (m_pcModel == null)
        {
            return;
        }

        Vector3 localPos = m_pcModel.m_currentModel.m_rootObjectTransform.localPosition;
        // Taken when either axis is above its target, which is the zoom-in direction. Both axes
        // step down and are clamped at the target, and the current offset is kept on y.
        if (m_current_zoom_z > m_target_zoom_z || m_current_zoom_y > m_target_zoom_y)
        {
            Vector3 newPosition = localPos;
            m_current_zoom_z -= timeDiff * m_zoomZPerSec;
            if (m_current_zoom_z < m_target_zoom_z)
            {
                m_current_zoom_z = m_target_zoom_z;
            }
            m_current_zoom_y -= timeDiff * m_zoomYPerSec;
            if (m_current_zoom_y < m_target_zoom_y)
            {
                m_current_zoom_y = m_target_zoom_y;
            }

            newPosition.z = m_current_zoom_z;
            newPosition.y = m_current_zoom_y + m_offsetY;

            m_pcModel.m_currentModel.m_rootObjectTransform.localPosition = newPosition;

        }
        else if (m_current_zoom_z < m_target_zoom_z || m_current_zoom_y < m_target_zoom_y)
        {
            Vector3 newPosition = localPos;
            m_current_zoom_z += timeDiff * m_zoomZPerSec;
            if (m_current_zoom_z > m_target_zoom_z)
            {
                m_current_zoom_z = m_target_zoom_z;
            }
            m_current_zoom_y += timeDiff * m_zoomYPerSec;
            if (m_current_zoom_y > m_target_zoom_y)
            {
                m_current_zoom_y = m_target_zoom_y;
            }

            // The offset moves toward zero and is clamped there, so it never crosses to the other
            // sign.
            if (m_offsetY > 0.0f)
            {
                m_offsetY -= timeDiff * m_offsetChangePerSec;
                if (m_offsetY < 0.0f)
                {
                    m_offsetY = 0.0f;
                }
            }
            else if (m_offsetY < 0.0f)
            {
                m_offsetY += timeDiff * m_offsetChangePerSec;
                if (m_offsetY > 0.0f)
                {
                    m_offsetY = 0.0f;
                }
            }

            newPosition.z = m_current_zoom_z;
            newPosition.y = m_current_zoom_y + m_offsetY;
            m_pcModel.m_currentModel.m_rootObjectTransform.localPosition = newPosition;
        }
    }

    /// <summary>
    /// Shows one button of each pair based on the target's current state; whisper and trade are
    /// always shown. If the local player is in a clan, a target who is a clan member gets demote
    /// and any other target gets invite. With no clan, the invite button is visible but disabled.
    /// Nothing changes when m_basicPC is null.
    /// </summary>
    internal void setButtons()
    {
        CBasicPC player = m_basicPC;
        if (player != null)
        {
            if (isFriend(player.m_serverID))
            {
                CUtilities.SetActiveRecursively(m_btnRemoveFriend, true);
                CUtilities.SetActiveRecursively(m_btnAddFriend, false);
            }
            else
            {
                CUtilities.SetActiveRecursively(m_btnRemoveFriend, false);
                CUtilities.SetActiveRecursively(m_btnAddFriend, true);
            }

            if (isGrouped(player.m_serverID))
            {
                CUtilities.SetActiveRecursively(m_btnLeaveGroup, true);
                CUtilities.SetActiveRecursively(m_btnGroup, false);
            }
            else
            {
                CUtilities.SetActiveRecursively(m_btnLeaveGroup, false);
                CUtilities.SetActiveRecursively(m_btnGroup, true);
            }

            if (isBlocked(player.m_serverID))
            {
                CUtilities.SetActiveRecursively(m_btnUnblock, true);
                CUtilities.SetActiveRecursively(m_btnBlock, false);
            }
            else
            {
                CUtilities.SetActiveRecursively(m_btnUnblock, false);
                CUtilities.SetActiveRecursively(m_btnBlock, true);
            }

            CUtilities.SetActiveRecursively(m_btnWhisper, true);
            CUtilities.SetActiveRecursively(m_btnTrade, true);

            if (m_game.GetClan().GetClanID() != -1)
            {
                if (player.ClanMember)
                {
                    CUtilities.SetActiveRecursively(m_btnDemote, true);
                    CUtilities.SetActiveRecursively(m_btnInviteClan, false);
                }
                else
                {
                    CUtilities.SetActiveRecursively(m_btnDemote, false);
                    // The button is re-enabled here because the no-clan branch disables it.
                    m_btnInviteClan.GetComponent<UIImageButton>().isEnabled = true;
                    CUtilities.SetActiveRecursively(m_btnInviteClan, true);
                }

            }
            else
            {
                CUtilities.SetActiveRecursively(m_btnDemote, false);
                CUtilities.SetActiveRecursively(m_btnInviteClan, true);
                m_btnInviteClan.GetComponent<UIImageButton>().isEnabled = false;
            }
        }
    }

    /// <summary>
    /// Linear scan of the friends list by server ID. An empty list returns false.
    /// </summary>
    private bool isFriend(int in_ID)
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
    /// Same scan over the blocked list.
    /// </summary>
    private bool isBlocked(int in_ID)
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
    /// Same scan over the party members.
    /// </summary>
    private bool isGrouped(int in_ID)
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
    /// Move to different tab group
    /// </summary>
    /// <param name="newPage"></param>
    private void SetEquipmentPage(EQUIPMENT_PAGE newPage)
    {
        // Each of the three real pages turns exactly one toggle on. NONE leaves the toggles alone.
        // In every case the page is stored and the icons are rebuilt.
        switch (newPage)
        {
            case EQUIPMENT_PAGE.EQUIPMENT:
                m_chkEquipment.GetComponent<UIToggle>().value = true;
                m_chkJewellery.GetComponent<UIToggle>().value = false;
                m_chkFashion.GetComponent<UIToggle>().value = false;
                break;
            case EQUIPMENT_PAGE.JEWELLERY:
                m_chkEquipment.GetComponent<UIToggle>().value = false;
                m_chkJewellery.GetComponent<UIToggle>().value = true;
                m_chkFashion.GetComponent<UIToggle>().value = false;
                break;
            case EQUIPMENT_PAGE.FASHION:
                m_chkEquipment.GetComponent<UIToggle>().value = false;
                m_chkJewellery.GetComponent<UIToggle>().value = false;
                m_chkFashion.GetComponent<UIToggle>().value = true;
                break;
            default:
                break;
        }

        m_currentEquipmentPage = newPage;
        layoutEquipment();
    }

    /// <summary>
    /// Pulls info from clicked entity's model
    /// </summary>
    internal void layoutEquipment()
    {
        // Clears the previous tab by resetting its icons and destroying the slot backgrounds, then
        // builds one icon and one background for each slot in the current section's half-open
        // range.
        for (int i = 0; i < m_EquipmentIcons.Count; ++i)
        {
            m_EquipmentIcons[i].ResetIcon();
        }
        m_EquipmentIcons.Clear();

        for (int i = 0; i < m_backgroundEquipmentIcons.Count; ++i)
        {
            UnityEngine.GameObject.Destroy(m_backgroundEquipmentIcons[i]);
        }
        m_backgroundEquipmentIcons.Clear();

        for (int i = GetStartOfSection(m_currentEquipmentPage); i < GetEndOfSection(m_currentEquipmentPage); i++)
        {
            CCharacter pcModel = ((CMD5_ModelController)m_game.m_selectedEntity).Character;
            int selectedID = (int)pcModel.CharacterData.m_ServerCharacter_id;

            // m_basicPC is fetched again from the selected entity for every slot, so it follows
            // the current selection.
            m_basicPC = m_game.getBasicPC(selectedID);
            // A null template means the slot shows a placeholder sprite for its slot type. That
            // icon gets type NONE and -1 IDs.
            CItemTemplate itemTemplate = m_controller.m_masterItemsManager.GetItemTemplateForID(m_basicPC.m_equipment[i]);
            CIcon icon = null;
            if (itemTemplate != null)
            {
                

                // The slot index is passed as the icon's IDs. IconUp indexes m_equipment with the
                // icon's m_server_id, so that value has to be a slot index.
                icon = new CIcon(this, 
                    itemTemplate.getIconImage(pcModel.CharacterData.GetAppearance().GetGender()), m_pnlLeft,
                    string.Empty, i, 1, i, ICON_TYPE.EQUIPMENT, BOX_SIZE, m_game.m_NumberFont, false, false, null, .75f);

                // Example: slot 0 at scaling 2 is placed at (210, -104, -2).
                // screenToEquipmentCoords returns its input unchanged, so both setters get the
                // same point.
                icon.setPosition(screenToEquipmentCoords(new Vector3((SLOTS_X[i] * CController.m_uiScaling), (SLOTS_Y[i] * CController.m_uiScaling), -2f)));
                icon.setLocalPosition(new Vector3((SLOTS_X[i] * CController.m_uiScaling), (SLOTS_Y[i] * CController.m_uiScaling), -2f));

                // Every slot gets a background sprite, whether it is filled or empty.
                CreateBackgroundIcon(new Vector3((SLOTS_X[i] * CController.m_uiScaling), (SLOTS_Y[i] * CController.m_uiScaling), -2f));
            }
            else
            {
                icon = new CIcon(this, string.Empty, m_pnlLeft,
                                    getEmptyEquipmentIconName(i), i, -1, -1, ICON_TYPE.NONE, BOX_SIZE, m_game.m_NumberFont, false, false, null, .75f);

                icon.setPosition(screenToEquipmentCoords(new Vector3((SLOTS_X[i] * CController.m_uiScaling), (SLOTS_Y[i] * CController.m_uiScaling), -2f)));
                icon.setLocalPosition(new Vector3((SLOTS_X[i] * CController.m_uiScaling), (SLOTS_Y[i] * CController.m_uiScaling), -2f));

                CreateBackgroundIcon(new Vector3((SLOTS_X[i] * CController.m_uiScaling), (SLOTS_Y[i] * CController.m_uiScaling), -2f));
            }

            m_EquipmentIcons.Add(icon);
        }
    }

    /// <summary>
    /// The range runs from the start of EQUIPMENT to the end of FASHION, which is slots 0 to 19,
    /// covering all three tabs in one request.
    /// </summary>
    private void loadPlayerItemTemplates(CBasicPC basicPc)
    {
        List<int> templates = new List<int>();
        for (int i = GetStartOfSection(EQUIPMENT_PAGE.EQUIPMENT); i < GetEndOfSection(EQUIPMENT_PAGE.FASHION); i++)
        {
            templates.Add(basicPc.m_equipment[i]);
        }
        m_controller.m_masterItemsManager.LoadItemTemplateList(templates, false);
    }

    internal Vector3 screenToEquipmentCoords(Vector3 inCoords)
    {
        // The icons must be children of the panel (and therefore offsets will
        // be applied by NGUI) - these coordinates are relative to the top left
        // of the equipment panel and include the current scaling of said panel
        float x = inCoords.x;
        float y = inCoords.y;
        float z = inCoords.z;

        return new Vector3(x, y, z);
    }

    /// <summary>
    /// Finds an icon by its image object. It returns null for objects that do not belong to the
    /// current tab.
    /// </summary>
    internal CIcon getIcon(GameObject gameObject)
    {
        for (int i = 0; i < m_EquipmentIcons.Count; i++)
        {
            if (m_EquipmentIcons[i].m_ImageObject == gameObject)
            {
                return m_EquipmentIcons[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Builds a parent widget at depth 2 under the left panel, with a child slot sprite at depth 1.
    /// The sprite uses the equipment toggle's atlas and is BOX_SIZE square, truncated to an int.
    /// </summary>
    internal GameObject CreateBackgroundIcon(Vector3 position)
    {
        // create gameobject
        GameObject parentGO = new GameObject();
        parentGO.transform.parent = m_pnlLeft.transform;
        parentGO.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        parentGO.layer = m_pnlLeft.layer;

        UIWidget uiWidget = parentGO.AddComponent<UIWidget>();
        uiWidget.depth = 2;

        GameObject newGO = new GameObject();
        newGO.transform.parent = parentGO.transform;

        newGO.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

        newGO.layer = parentGO.layer;

        UISprite newSprite = newGO.AddComponent<UISprite>();
        newSprite.atlas = m_chkEquipment.GetComponentInChildren<UISprite>().atlas;
        newSprite.spriteName = "inv_equipment_slot";
        newSprite.width = (int)BOX_SIZE;
        newSprite.height = (int)BOX_SIZE;
        newSprite.depth = 1;

        Vector3 localpos = screenToEquipmentCoords(position);
        parentGO.transform.localPosition = new Vector3(localpos.x, localpos.y, localpos.z);
        m_backgroundEquipmentIcons.Add(parentGO);
        // The name is numbered after the add, so the first background is "backgroundIcon1".
        parentGO.name = "backgroundIcon" + m_backgroundEquipmentIcons.Count;
        return parentGO;
    }

    /// <summary>
    /// Section bounds are half-open: EQUIPMENT is 0 to 6, JEWELLERY 7 to 14 and FASHION 15 to 19.
    /// Any other page gives 0 to 0, an empty range.
    /// </summary>
    private int GetStartOfSection(EQUIPMENT_PAGE currentPage)
    {
        switch (currentPage)
        {
            case EQUIPMENT_PAGE.EQUIPMENT:
                return 0;
            case EQUIPMENT_PAGE.JEWELLERY:
                return 7;
            case EQUIPMENT_PAGE.FASHION:
                return 15; //15, 16, 17, 18, 19
            default:
                return 0;
        }
    }

    private int GetEndOfSection(EQUIPMENT_PAGE currentPage)
    {
        switch (currentPage)
        {
            case EQUIPMENT_PAGE.EQUIPMENT:
                return 7;
            case EQUIPMENT_PAGE.JEWELLERY:
                return 15;
            case EQUIPMENT_PAGE.FASHION:
                return 20;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Maps a panel-local position to screen pixels with y measured down from the top. Example: an
    /// 800 by 480 screen, the panel at the origin, scaling 1 and local (105, -52) give (505, 292).
    /// </summary>
    internal Vector3 getScreenCoordsFromEquipmentCoords(Vector3 localPosition)
    {
        return new Vector3
        {
            x = localPosition.x * CController.m_uiScaling + m_pnlLeft.transform.localPosition.x + (Screen.width / 2),
            y = (Screen.height / 2) - m_pnlLeft.transform.localPosition.y - localPosition.y * CController.m_uiScaling,
            z = localPosition.z
        };
    }

    /// <summary>
    /// Casts the slot index to EQUIP_SLOT to pick the placeholder sprite. An index with no case
    /// returns an empty name.
    /// </summary>
    internal string getEmptyEquipmentIconName(int slot)
    {
        switch ((CInventory.EQUIP_SLOT)slot)
        {
            case CInventory.EQUIP_SLOT.SLOT_HEAD:
                return "inv_leftoverlay_01";

            case CInventory.EQUIP_SLOT.SLOT_TORSO:
                return "inv_leftoverlay_02";

            case CInventory.EQUIP_SLOT.SLOT_LEGS:
                return "inv_rightoverlay_04";

            case CInventory.EQUIP_SLOT.SLOT_HANDS:
                return "inv_rightoverlay_02";

            case CInventory.EQUIP_SLOT.SLOT_OFFHAND:
                return "inv_leftoverlay_03";

            case CInventory.EQUIP_SLOT.SLOT_FEET:
                return "inv_leftoverlay_04";

            case CInventory.EQUIP_SLOT.SLOT_MISC:
                return "inv_rightoverlay_01";

            case CInventory.EQUIP_SLOT.SLOT_WEAPON:
                return "inv_rightoverlay_03";

            case CInventory.EQUIP_SLOT.SLOT_FASH_HEAD:
                return "inv_fash_head";

            case CInventory.EQUIP_SLOT.SLOT_FASH_TORSO:
                return "inv_fash_body";

            case CInventory.EQUIP_SLOT.SLOT_FASH_HANDS:
                return "inv_fash_hands";

            case CInventory.EQUIP_SLOT.SLOT_FASH_LEGS:
                return "inv_fash_legs";

            case CInventory.EQUIP_SLOT.SLOT_FASH_FEET:
                return "inv_fash_feet";

            case CInventory.EQUIP_SLOT.SLOT_RING_R1:
                return "inv_right_ring_1";

            case CInventory.EQUIP_SLOT.SLOT_RING_R2:
                return "inv_right_ring_2";

            case CInventory.EQUIP_SLOT.SLOT_RING_L1:
                return "inv_left_ring_1";

            case CInventory.EQUIP_SLOT.SLOT_RING_L2:
                return "inv_left_ring_2";

            case CInventory.EQUIP_SLOT.SLOT_BANGLE_L:
                return "inv_left_bracelet";

            case CInventory.EQUIP_SLOT.SLOT_BANGLE_R:
                return "inv_right_bracelet";

            case CInventory.EQUIP_SLOT.SLOT_NECK:
                return "inv_neck_slot";

            default:
                return string.Empty;
        }
    }

    // Gesture handlers
    private void equipmentPressed(GameObject go, bool state)
    {
        m_dragAmount = new Vector2(0f, 0f);
    }

    private void equipmentDragged(GameObject go, Vector2 drag)
    {
        // A horizontal drag across the full draggable width turns the model pi radians about its
        // local Y. Example: 200 of 400 gives -0.5, which is about -1.571 radians; the sign is
        // flipped against drag.x.
        float dragAngleX = -drag.x / m_characterDraggableSpace.x;
        float dragAngleY = drag.y / m_characterDraggableSpace.y;

        float radians = (float)(dragAngleX * System.Math.PI);
        m_pcModel.m_currentModel.m_rootObjectTransform.RotateAroundLocal(new Vector3(0f, 1f, 0f), (radians));

        // Vertical panning works only when the target is zoomed in and the current y has reached
        // it exactly. UpdatePage's clamping makes that exact match possible. The offset moves by
        // 1.2 times the drag fraction and is held between -0.1 and 1.1.
        if (m_target_zoom_y == ZOOM_IN_Y && m_current_zoom_y == m_target_zoom_y)
        {
            // rotate up/down when zoomed in
            m_offsetY += dragAngleY * 1.20f;
            if (m_offsetY > MAX_OFFSET_Y)
            {
                m_offsetY = MAX_OFFSET_Y;
            }
            else if (m_offsetY < MIN_OFFSET_Y)
            {
                m_offsetY = MIN_OFFSET_Y;
            }
            Vector3 newPosition = m_pcModel.m_currentModel.m_rootObjectTransform.localPosition;
            newPosition.z = m_current_zoom_z;
            newPosition.y = m_current_zoom_y + m_offsetY;

            m_pcModel.m_currentModel.m_rootObjectTransform.localPosition = newPosition;
        }
    }

    /// <summary>
    /// Only logs the click. The icon it looks up is not used further here.
    /// </summary>
    public void IconClicked(GameObject gameObject)
    {
        CIcon icon = getIcon(gameObject);
        CUtilities.logDebug("Clicked");
    }

    public void IconPressed(GameObject gameObject)
    {
    }

    /// <summary>
    /// Builds an item from the template in the icon's slot and opens a popup for it. Icons not on
    /// the current tab are ignored.
    /// </summary>
    public void IconUp(GameObject gameObject)
    {
        CIcon icon = getIcon(gameObject);
        if (icon == null)
            return;

        CUtilities.logDebug("icon up");

        CItem invItem = new CItem(m_controller.m_masterItemsManager.GetItemTemplateForID(m_basicPC.m_equipment[icon.m_server_id]));
        setupPopup(invItem);
    }

    public void IconDragged(GameObject gameObject)
    {
    }

    public void IconDragged(GameObject gameObject, Vector2 dragAmount)
    {
    }

    /// <summary>
    /// Created on first access from the icon background texture, then cached for every later call.
    /// </summary>
    public Material BackgroundMaterial
    {
        get
        {
            Texture2D tex = null;
            if (m_iconBackground == null)
            {
                CUtilities.logDebug("Invent Loading inv_rightboxiconbg");
                tex = (Texture2D)Resources.Load("Icons/inv_rightboxiconbg");
                m_iconBackground = new Material(Shader.Find("Unlit/Transparent Colored"));
                m_iconBackground.SetTexture("_MainTex", tex);
            }
            return m_iconBackground;

        }
    }

    /*** IIConProcessor ***/
    public Texture2DAtlasManager GetAtlasForSprite(string texName)
    {
        // Returns null for every sprite name.
        return null;
    }

    /// <summary>
    /// Closes any open popup first, which saves its position. It then creates the new popup at the
    /// origin and moves it to the saved spot. Dividing by m_uiScaling passes the box size back at
    /// its unscaled value.
    /// </summary>
    private void setupPopup(CItem item)
    {
        closePopup();

        float x = 0;
        float y = 0;

        m_itemPopup = new CItemPopup(m_game, this, GameObject.Find("ForegroundAnchor"), item.m_itemTemplate, x, y, item.m_ServerInventoryID, BOX_SIZE / CController.m_uiScaling);
        m_itemPopup.showUse(item.m_itemTemplate.isUsable());
        m_itemPopup.SetPosition(m_itemPopupPosition);
    }

    /// <summary>
    /// Saves the popup's position before destroying it, so the next setupPopup reopens it in the
    /// same place.
    /// </summary>
    public void closePopup()
    {
        if (m_itemPopup != null)
        {
            m_itemPopupPosition = m_itemPopup.GetLocalPosition();
            m_itemPopup.Destroy();
            m_itemPopup = null;
        }

    }

    public void favouriteItem(int serverID)
    {
    }

    public void unfavouriteItem(int serverID)
    {
    }

    public void backToPremiumPopup(int serverID)
    {
    }
}
