/*
 * Runs an options screen with five tabs (graphics, gameplay, audio, notifications and chat) and a
 * colour editor that opens over the chat tab. Awake finds every widget by name, hooks the scroll
 * bars' drag-finished events, sizes the panels for the current screen, copies stored values from
 * the controller's settings into the widgets, and then shows the last-used tab. After that, clicks
 * arrive through ButtonPressed and scroll-bar releases arrive through the *Updated handlers, and
 * the value handlers write each new value straight back into the settings object. Graphics changes
 * go through a ChangeGraphicSettings helper, which decides every frame whether Apply is enabled
 * and whether Back may leave the page.
 */
using UnityEngine;
using System;

using Assets.Main.Script;

/// <summary>
/// Implements IButtonHandler, so ButtonPressed receives every click on this page and compares the
/// pressed object against the stored widget references.
/// </summary>
class CUI_GameOptionsPage : MonoBehaviour, IButtonHandler
{
    /// <summary>
    /// The member order is the numbering used outside this class: loadPrevSettings casts a stored
    /// int into this enum and GetCurrentMenuPage casts it back. Graphics comes first, so it is the
    /// default value of m_currentMenu until settings are loaded.
    /// </summary>
    enum OPTIONS_MENU
    {
        Graphics,
        Gameplay,
        Audio,
        Notify,
        Chat
    }    
    /// <summary>
    /// Reference layout size in pixels. resize divides the designed clip regions by these values
    /// and multiplies by the real screen size. For example, an 800-wide region on a 1600-pixel
    /// screen becomes 1600 wide.
    /// </summary>
    private const int originalScreenHeight = 480;
    private const int originalScreenWidth = 800;

    private CGame m_game;
    private Camera m_gamesOptionsCamera;
    private OPTIONS_MENU m_currentMenu;
    private CController m_controller;
    private GameObject m_GameOptionsPanel;
    
    private GameObject m_MainBackground_Group;
    private GameObject m_MainButtons_Group;
	private GameObject m_MenuAudio_Group;
    private GameObject m_MenuGameplay_Group;
    private GameObject m_MenuGraphics_Group;
    private GameObject m_MenuNotify_Group;    
    private GameObject m_MenuChat_Group;
    private GameObject m_MenuColor_Group;    
    
    private GameObject m_objGraphicsScroll;
    private GameObject m_objChatScroll;
    
    private GameObject m_GraphicsTabLines;
    
    private GameObject m_btnBack;
    private GameObject m_btn_MainMenu;
    private GameObject m_btnHelp;
    private GameObject m_sbMusicVolume;
    private GameObject m_sbCameraSense;
    private GameObject m_sbDetailDistance;
    private GameObject m_sbDrawDistance;
    private GameObject m_sbNameSize;
    private GameObject m_sbChatTextScale;
    private GameObject m_sbRed;
    private GameObject m_sbBlue;
    private GameObject m_sbGreen;

    
    private GameObject m_chkMusicOn;
    private GameObject m_chkPlayFootsteps;
    private GameObject m_chkSoundOn;    
    private GameObject m_chkAutoAttack;
    private GameObject m_chkInvertX;
    private GameObject m_chkInvertY;
    private GameObject m_chkPreventCancelAttacks;
    private GameObject m_chkFilterOtherPlayers;
    private GameObject m_chkShowNames;
    private GameObject m_chkShowSymbols;
    private GameObject m_chkDeviceNotify;
    private GameObject m_chkEmailNotify;
    private GameObject m_chkTutorialOn;
    private GameObject m_chkGuidanceArrowOn;
    private GameObject m_chkFastLoginTransitions;
    private GameObject m_lblServerTime;
    private GameObject m_chkProfanityFilter;

    GameObject m_chkShowGeneral;
    GameObject m_chkShowGroup;
    GameObject m_chkShowClan;
    GameObject m_chkShowShouts;
    GameObject m_chkShowSystem;
    GameObject m_chkShowWhispers;

    GameObject m_btnGeneral;
    UILabel m_lblGeneral;

    GameObject m_btnGroup;
    UILabel m_lblGroup;

    GameObject m_btnClan;
    UILabel m_lblClan;

    GameObject m_btnShout;
    UILabel m_lblShout;

    GameObject m_btnWhisperOutgoing;
    UILabel m_lblWhisperOutgoing;

    GameObject m_btnWhisperIncoming;
    UILabel m_lblWhisperIncoming;

    GameObject m_btnSystem;
    UILabel m_lblSystem;

    GameObject m_btnRestoreAllToDefault;

    /// <summary>
    /// The chat channel the colour editor is working on. It is set just before OpenColorPanel and
    /// set back to NONE by CloseColorPanel, so SetNewColor writes nothing once the editor is
    /// closed.
    /// </summary>
    HW_CHAT_BOX_CHANNEL m_channelForColor;

    UILabel m_lblColorExample;
    GameObject m_btnApplyChangeColor;
    GameObject m_btnRevertChanges;
    GameObject m_btnCloseColorMenu;

    /// <summary>
    /// The colour the editor opened with. RevertChangesToColor puts the sliders back to this value.
    /// </summary>
    Color m_originalColor;
    
    // The tab selection buttons
    private GameObject m_chkAudio;
    private GameObject m_chkChat;
    private GameObject m_chkGameplay;
    private GameObject m_chkGraphics;
    private GameObject m_chkNotify;

    /// <summary>
    /// Built in Awake from the controller and three graphics checkboxes. It answers whether Apply
    /// should be enabled and whether Back may leave the page, and it handles the Apply press
    /// itself.
    /// </summary>
    ChangeGraphicSettings m_changeGraphicSettings;
    GameObject m_btnApply;

    private GameObject m_scrollbar;

    /// <summary>
    /// The screen to move to once a blocking graphics popup is dismissed. Back stores Game here
    /// when it cannot leave at once, and GraphicsQualityUnChanged later reads it.
    /// </summary>
    CGame.GameScreen m_screenToChangeTo;

    /// <summary>
    /// Set to true when the name, symbol or name-size options change. Nothing in this class clears
    /// it, so it stays true until code that reads it resets it.
    /// </summary>
    internal bool m_bSettingAffectingMobsAndPlayers;

    private GameSettings m_settings;

    /// <summary>
    /// Gives other code the same helper instance that this page uses for the Apply button and the
    /// Back check.
    /// </summary>
    internal Assets.Main.Script.ChangeGraphicSettings GetChangeGraphicSettings()
    {
        return m_changeGraphicSettings;
    }

    internal CGame.GameScreen ScreenToChangeTo
    {
        set
        {
            m_screenToChangeTo = value;
        }
        get
        {
            return m_screenToChangeTo;
        }
    }

    // For the Button Manager
    public GameObject ButtonContainingObject
    {
        get { return gameObject; }
    }

    // Use this for initialization
    void Awake()
    {
        // If the GameController lookup fails, the error is logged and Awake carries on, leaving
        // m_game and m_controller unset.
        try
        {
            // Get a reference to the game controller script
            m_game = GameObject.Find("GameController").GetComponent<CGame>();
            m_game.m_UI_GameOptionsPage = this;
            m_controller = m_game.m_controller;
        }
        catch (Exception c)
        {
            CUtilities.logDebug(c.Message + "\n" + c.StackTrace);
        }

        // The camera is found here but only enabled at the end of Awake, after the layout and the
        // stored values are in place.
        m_gamesOptionsCamera = CUtilities.RecursiveFind(gameObject, "GamesOptionsCamera").GetComponent<Camera>();        
        
        // Set up the game parameters panel
		CUtilities.SetActiveRecursively(GameObject.Find("GameOptionsPanel"), true);
                
        // GameObject.Find only returns active objects, so these lookups and those below depend on
        // the options panel having just been made active.
        m_MainBackground_Group = GameObject.Find("MainBackground");
        m_MainButtons_Group = GameObject.Find("MainButtons");
        m_MenuAudio_Group = GameObject.Find("MenuAudio");
        m_MenuGameplay_Group = GameObject.Find("MenuGameplay");
        m_MenuGraphics_Group = GameObject.Find("MenuGraphics");
        m_MenuNotify_Group = GameObject.Find("MenuNotify");
        m_MenuChat_Group = GameObject.Find("MenuChat");
        m_MenuColor_Group = GameObject.Find("MenuColor");

        m_objGraphicsScroll = GameObject.Find("scrollGraphics");
        m_objChatScroll = GameObject.Find("scrollChat");

        // Back and Help are searched under this object only, while the other widgets are found by
        // name anywhere in the scene.
        m_btnBack = CUtilities.RecursiveFind(this.gameObject, "btnBack");
        m_btnHelp = CUtilities.RecursiveFind(this.gameObject, "btnHelp");
        m_chkAudio = GameObject.Find("cbAudio");
        m_chkGameplay = GameObject.Find("cbGameplay");
        m_chkGraphics = GameObject.Find("cbGraphics");
        m_chkNotify = GameObject.Find("cbNotify");
        m_chkChat = GameObject.Find("cbChat");
        m_btn_MainMenu = GameObject.Find("btnMainMenu");

        m_sbMusicVolume = GameObject.Find("sbMusicVolume");
        m_sbCameraSense = GameObject.Find("sbCameraSense");
        m_sbDetailDistance = GameObject.Find("sbDetailDistance");
        m_sbDrawDistance = GameObject.Find("sbDrawDistance");
        m_sbChatTextScale = GameObject.Find("sbChatTextScale");
        m_sbNameSize = GameObject.Find("sbNameSize");
        m_sbRed = GameObject.Find("sbRed");
        m_sbBlue = GameObject.Find("sbBlue");
        m_sbGreen = GameObject.Find("sbGreen");

        // onDragFinished fires when the user lets go, so each setting is saved once per drag and
        // not on every movement. All three colour bars share one handler, which only refreshes the
        // preview.
        m_sbDrawDistance.GetComponent<UIScrollBar>().onDragFinished += drawDistanceUpdated;
        m_sbMusicVolume.GetComponent<UIScrollBar>().onDragFinished += musicVolumeUpdated;
        m_sbCameraSense.GetComponent<UIScrollBar>().onDragFinished += cameraSensitivityUpdated;
        m_sbDetailDistance.GetComponent<UIScrollBar>().onDragFinished += detailDistanceUpdated;
        m_sbNameSize.GetComponent<UIScrollBar>().onDragFinished += nameSizeUpdated;
        m_sbChatTextScale.GetComponent<UIScrollBar>().onDragFinished += chatTextScaleChanged;
        m_sbRed.GetComponent<UIScrollBar>().onDragFinished += colorScrollBarChanged;
        m_sbBlue.GetComponent<UIScrollBar>().onDragFinished += colorScrollBarChanged;
        m_sbGreen.GetComponent<UIScrollBar>().onDragFinished += colorScrollBarChanged;
               
        m_chkMusicOn = GameObject.Find("cbMusicOn");
        m_chkPlayFootsteps = GameObject.Find("cbPlayFootsteps");
        m_chkSoundOn = GameObject.Find("cbSoundOn");
        m_chkAutoAttack = GameObject.Find("cbAutoAttack");
        m_chkInvertX = GameObject.Find("cbInvertX");
        m_chkInvertY = GameObject.Find("cbInvertY");
        m_chkPreventCancelAttacks = GameObject.Find("cbPreventCancelAttacks");
        m_chkFilterOtherPlayers = GameObject.Find("cbFilterOtherPlayers");
        m_chkShowNames = GameObject.Find("cbShowNames");
        m_chkShowSymbols = GameObject.Find("cbShowSymbols");
               
        m_chkTutorialOn = GameObject.Find("cbTutorialOn");
        m_chkGuidanceArrowOn = GameObject.Find("cbGuidenceArrowOn");
        m_chkFastLoginTransitions = GameObject.Find("cbFastLoginTransitions");

        // Shows the build constant and the selected device specification id on two lines.
        GameObject buildVersion = GameObject.Find("lblBuildVersion");
        buildVersion.GetComponent<UILabel>().text = "Build Version: " + CUtilities.TARGET_BUILD_VERSION + "\n" +
            "Device Spec: " + CController.SelectedDeviceSpecification.m_deviceSpecificationID;

        // Fills the clock label at once so it is not blank before the first Update.
        m_lblServerTime = GameObject.Find("lblServerTime");
        labelWorldTime();
                
        m_chkDeviceNotify = GameObject.Find("cbDeviceNotify");
        m_chkEmailNotify = GameObject.Find("cbEmailNotify");
        m_btnApply = GameObject.Find("btnApply");
        // Apply starts disabled. While the Graphics tab is showing, Update turns it on or off from
        // the helper's state every frame.
        enableApplyButton(false);
                
        GameObject objCbLowMemory = GameObject.Find("cbLowMemory");
        GameObject objCbPlayerImpostors = GameObject.Find("cbPlayerImpostors");
        GameObject objCbGraphicImpostor = GameObject.Find("cbGraphicImpostor");
        // These three checkboxes are held only by the helper, so clicks on them never reach the
        // field comparisons in ButtonPressed.
        m_changeGraphicSettings = new ChangeGraphicSettings(m_controller, objCbLowMemory, objCbPlayerImpostors, objCbGraphicImpostor);

        m_chkProfanityFilter = GameObject.Find("cbProfanityFilter");
        m_chkShowShouts = GameObject.Find("cbShowShouts");
        m_chkShowGeneral = GameObject.Find("cbShowGeneral");
        m_chkShowClan = GameObject.Find("cbShowClan");
        m_chkShowGroup = GameObject.Find("cbShowGroup");
        m_chkShowSystem = GameObject.Find("cbShowSystem");
        m_chkShowWhispers = GameObject.Find("cbShowWhispers");

        // Each chat-channel button has a child label named after it. The label's colour is used as
        // that channel's colour sample, and it is also the starting colour when the editor opens.
        m_btnGeneral = GameObject.Find("btnGeneral");
        m_lblGeneral = m_btnGeneral.transform.FindChild("lblGeneral").GetComponent<UILabel>();
        m_btnGroup = GameObject.Find("btnGroup");
        m_lblGroup = m_btnGroup.transform.FindChild("lblGroup").GetComponent<UILabel>();
        m_btnClan = GameObject.Find("btnClan");
        m_lblClan = m_btnClan.transform.FindChild("lblClan").GetComponent<UILabel>();
        m_btnShout = GameObject.Find("btnShout");
        m_lblShout = m_btnShout.transform.FindChild("lblShout").GetComponent<UILabel>();
        m_btnWhisperOutgoing = GameObject.Find("btnWhisperOutgoing");
        m_lblWhisperOutgoing = m_btnWhisperOutgoing.transform.FindChild("lblWhisperOutgoing").GetComponent<UILabel>();
        m_btnWhisperIncoming = GameObject.Find("btnWhisperIncoming");
        m_lblWhisperIncoming = m_btnWhisperIncoming.transform.FindChild("lblWhisperIncoming").GetComponent<UILabel>();
        m_btnSystem = GameObject.Find("btnSystem");
        m_lblSystem = m_btnSystem.transform.FindChild("lblSystem").GetComponent<UILabel>();

        m_lblColorExample = GameObject.Find("lblDisplayColor").GetComponent<UILabel>();
        m_btnRestoreAllToDefault = GameObject.Find("btnRestoreAllToDefault");
        m_btnApplyChangeColor = GameObject.Find("btnApplyColorChange");
        m_btnRevertChanges = GameObject.Find("btnRevertChanges");
        m_btnCloseColorMenu = GameObject.Find("btnCloseColorMenu");
        m_scrollbar = CUtilities.RecursiveFind(gameObject, "scrollbar");

        // resize also calls setMenuView, but at this point m_currentMenu still holds its default
        // (Graphics), because loadPrevSettings has not run yet.
        resize();

        // Registers this handler with the button manager. From here on, clicks are routed to
        // ButtonPressed.
        CUtilities.SetUpButtonManager(this);
        // If reading the stored settings throws, the page still opens, showing whatever values the
        // widgets already had and the default tab.
        try
        {
            loadPrevSettings();
        }
        catch (Exception d)
        {
            CUtilities.logDebug("couldn't load prev settings " + d.StackTrace);
        }

        // Shows the tab restored by loadPrevSettings, replacing the Graphics view that resize set
        // up.
        setMenuView(m_currentMenu);

        // reset the scrollView
        m_MenuGraphics_Group.GetComponent<UIScrollView>().ResetPosition();

        // Both scrolling tabs start at the top, even if the tab being shown is another one.
        m_MenuChat_Group.GetComponent<UIScrollView>().ResetPosition();

        EnableCameras();

        // Tells the game that the Options screen is ready. This is called only after every lookup
        // and layout step above.
        m_game.screenFinishedLoading(CGame.GameScreen.Options);
    }


    void EnableCameras()
    {
        m_gamesOptionsCamera.enabled = true;
    }
    
    internal void loadPrevSettings()
    {
        // UIScrollBar values run from 0 to 1. These five settings are assigned to the bars
        // unchanged, so their stored values use that same range.
        m_sbDrawDistance.GetComponent<UIScrollBar>().value = m_controller.GetSettings().GetDrawDistance();
        m_sbMusicVolume.GetComponent<UIScrollBar>().value = m_controller.GetSettings().GetMusicVolume();
        m_sbCameraSense.GetComponent<UIScrollBar>().value = m_controller.GetSettings().GetCameraSensitivity();
        m_sbDetailDistance.GetComponent<UIScrollBar>().value = m_controller.GetSettings().GetDetailDistance();
        m_sbNameSize.GetComponent<UIScrollBar>().value = m_controller.GetSettings().GetOverHeadTextScale();
        // Chat text scale is stored in a different range, so it goes through a conversion and is
        // not assigned directly.
        chatTextScaleToScrollBar();

        findToggle(m_chkMusicOn).value = m_controller.GetSettings().GetMusicOn();
        findToggle(m_chkPlayFootsteps).value = m_controller.GetSettings().GetPlayFootsteps();      
        findToggle(m_chkSoundOn).value = m_controller.GetSettings().GetSoundOn();        
        findToggle(m_chkAutoAttack).value = m_controller.GetSettings().GetAutoAttack();        
        findToggle(m_chkInvertX).value = m_controller.GetSettings().GetCameraInvertX();        
        findToggle(m_chkInvertY).value = m_controller.GetSettings().GetCameraInvertY();        
        findToggle(m_chkPreventCancelAttacks).value = m_controller.GetSettings().GetPreventCancelAttackInCombat();        
        findToggle(m_chkFilterOtherPlayers).value = m_controller.GetSettings().ignoreOtherPlayersWhenSelecting;        
        findToggle(m_chkShowNames).value = m_controller.GetSettings().GetShowNames();        
        findToggle(m_chkShowSymbols).value = m_controller.GetSettings().GetShowSymbols();

        findToggle(m_chkProfanityFilter).value = m_controller.GetSettings().GetProfanityFilter();
        findToggle(m_chkShowShouts).value = m_controller.GetSettings().GetDrawShouts();
        findToggle(m_chkShowGeneral).value = m_controller.GetSettings().GetShowGeneralChat();
        findToggle(m_chkShowClan).value = m_controller.GetSettings().GetShowClanChat();
        findToggle(m_chkShowGroup).value = m_controller.GetSettings().GetShowGroupChat();
        findToggle(m_chkShowSystem).value = m_controller.GetSettings().GetShowSystemChat();
        findToggle(m_chkShowWhispers).value = m_controller.GetSettings().GetShowWhisperChat();

        findToggle(m_chkTutorialOn).value = m_controller.GetSettings().GetTutorialEnabled();
        findToggle(m_chkGuidanceArrowOn).value = m_controller.GetSettings().GetGuidenceArrowEnabled();
        findToggle(m_chkFastLoginTransitions).value = m_controller.GetSettings().GetFastLoginTransitions();
        // The device-notification box is always shown unchecked and its toggle component disabled,
        // whatever the stored setting is.
        var deviceNotify = findToggle(m_chkDeviceNotify);
        deviceNotify.value = false;
        deviceNotify.enabled = false;
        findToggle(m_chkEmailNotify).value = m_controller.GetSettings().GetEmailNotifications();

        // The stored number becomes the tab to show. A number with no matching member falls
        // through to the default case in setMenuView, which changes nothing.
        m_currentMenu = (OPTIONS_MENU)m_controller.GetSettings().GetLastOptionsMenu();
        RefreshChatColorButtons();
    }

    /// <summary>
    /// Colours are read back from the settings as hex strings and not from the sliders, so the
    /// labels always show what was actually saved.
    /// </summary>
    private void RefreshChatColorButtons()
    {
        m_lblGeneral.color = CUtilities.hexStringToColor(m_controller.m_settings.GetGeneralChatColor());
        m_lblClan.color = CUtilities.hexStringToColor(m_controller.m_settings.GetClanChatColor());
        m_lblGroup.color = CUtilities.hexStringToColor(m_controller.m_settings.GetGroupChatColor());
        m_lblShout.color = CUtilities.hexStringToColor(m_controller.m_settings.GetShoutChatColor());
        m_lblWhisperOutgoing.color = CUtilities.hexStringToColor(m_controller.m_settings.GetWhisperOutgoingChatColor());
        m_lblWhisperIncoming.color = CUtilities.hexStringToColor(m_controller.m_settings.GetWhisperIncomingChatColor());
        m_lblSystem.color = CUtilities.hexStringToColor(m_controller.m_settings.GetSystemChatColor());
    }

    /// <summary>
    /// Assumes the object has a UIToggle. Every checkbox and tab button on this page is read
    /// through this method.
    /// </summary>
    internal UIToggle findToggle(GameObject obj)
    {
        return obj.GetComponent<UIToggle>();
    }

    /// <summary>
    /// Sets both the button's enabled state and its look. The sprite and label colour are switched
    /// by hand so the greyed-out state is visible, and the label takes the button's own default or
    /// disabled colour.
    /// </summary>
    void enableApplyButton(bool enable)
    {
        m_btnApply.GetComponent<UIButton>().isEnabled = enable;
        m_btnApply.GetComponent<UIButton>().UpdateColor(enable, true);

        if (enable)
        {
            m_btnApply.GetComponentInChildren<UISprite>().spriteName = "button_up";
            m_btnApply.GetComponentInChildren<UILabel>().color = m_btnApply.GetComponentInChildren<UIButton>().defaultColor;
        }
        else
        {
            m_btnApply.GetComponentInChildren<UISprite>().spriteName = "button_grey";
            m_btnApply.GetComponentInChildren<UILabel>().color = m_btnApply.GetComponentInChildren<UIButton>().disabledColor;
        }
    }
    
    /// <summary>
    /// Removes the graphics restart popup and then goes to the screen saved when Back was blocked.
    /// </summary>
    internal void GraphicsQualityUnChanged()
    {
        m_controller.m_popupHUD.RemovePopupType(PopupDataContainer.POPUP_TYPE.POPUP_GRAPHICS_RESTART);
        m_game.setNextScreen(ScreenToChangeTo);
    }

    /// <summary>
    /// Exactly one tab is shown at a time. The tab toggles act as radio buttons, and each case
    /// turns its own panel on and the others off.
    /// </summary>
    void setMenuView(OPTIONS_MENU menuChoice)
    {
        // All five tab toggles are cleared first, so only the chosen one ends up checked. The
        // default case leaves all of them cleared.
        findToggle(m_chkAudio).value = false;
        findToggle(m_chkGameplay).value = false;
        findToggle(m_chkGraphics).value = false;
        findToggle(m_chkNotify).value = false;
        findToggle(m_chkChat).value = false;

        switch (menuChoice)
        {
            // Graphics and Chat are the scrolling tabs. They hide the shared background, show the
            // scroll bar at position 0 and reset their scroll view. The other three tabs do the
            // opposite.
            case OPTIONS_MENU.Graphics:
                findToggle(m_chkGraphics).value = true;
                m_currentMenu = OPTIONS_MENU.Graphics;
                // This case also closes the colour editor, so switching to Graphics hides any
                // colour editing that is open.
                CUtilities.SetActiveRecursively(m_MainBackground_Group, false);
                CUtilities.SetActiveRecursively(m_MenuGraphics_Group, true);
                CUtilities.SetActiveRecursively(m_scrollbar, true);
                m_scrollbar.GetComponent<UIScrollBar>().value = 0;
                CUtilities.SetActiveRecursively(m_MenuGameplay_Group, false);
                CUtilities.SetActiveRecursively(m_MenuAudio_Group, false);
                CUtilities.SetActiveRecursively(m_MenuNotify_Group, false);
                CUtilities.SetActiveRecursively(m_MenuChat_Group, false);
                CUtilities.SetActiveRecursively(m_MenuColor_Group, false);
                m_MenuGraphics_Group.GetComponent<UIScrollView>().ResetPosition();
                break;

            case OPTIONS_MENU.Gameplay:
                findToggle(m_chkGameplay).value = true;
                m_currentMenu = OPTIONS_MENU.Gameplay;
                CUtilities.SetActiveRecursively(m_MainBackground_Group, true);
                CUtilities.SetActiveRecursively(m_MenuGraphics_Group, false);
                CUtilities.SetActiveRecursively(m_scrollbar, false);
                CUtilities.SetActiveRecursively(m_MenuGameplay_Group, true);
                CUtilities.SetActiveRecursively(m_MenuAudio_Group, false);
                CUtilities.SetActiveRecursively(m_MenuNotify_Group, false);
                CUtilities.SetActiveRecursively(m_MenuChat_Group, false);
                CUtilities.SetActiveRecursively(m_MenuColor_Group, false);
                break;

            case OPTIONS_MENU.Audio:
                findToggle(m_chkAudio).value = true;
                m_currentMenu = OPTIONS_MENU.Audio;
                CUtilities.SetActiveRecursively(m_MainBackground_Group, true);
                CUtilities.SetActiveRecursively(m_MenuGraphics_Group, false);
                CUtilities.SetActiveRecursively(m_scrollbar, false);
                CUtilities.SetActiveRecursively(m_MenuGameplay_Group, false);
                CUtilities.SetActiveRecursively(m_MenuAudio_Group, true);
                CUtilities.SetActiveRecursively(m_MenuNotify_Group, false);
                CUtilities.SetActiveRecursively(m_MenuChat_Group, false);
                CUtilities.SetActiveRecursively(m_MenuColor_Group, false);
                break;

            case OPTIONS_MENU.Notify:
                findToggle(m_chkNotify).value = true;
                m_currentMenu = OPTIONS_MENU.Notify;
                CUtilities.SetActiveRecursively(m_MainBackground_Group, true);
                CUtilities.SetActiveRecursively(m_MenuGraphics_Group, false);
                CUtilities.SetActiveRecursively(m_scrollbar, false);
                CUtilities.SetActiveRecursively(m_MenuGameplay_Group, false);
                CUtilities.SetActiveRecursively(m_MenuAudio_Group, false);
                CUtilities.SetActiveRecursively(m_MenuNotify_Group, true);
                CUtilities.SetActiveRecursively(m_MenuChat_Group, false);
                CUtilities.SetActiveRecursively(m_MenuColor_Group, false);
                break;
            
            // Chat also shows the scroll bar. The colour editor is only opened from this tab's
            // channel buttons.
            case OPTIONS_MENU.Chat:
                findToggle(m_chkChat).value = true;
                m_currentMenu = OPTIONS_MENU.Chat;
                CUtilities.SetActiveRecursively(m_MainBackground_Group, false);
                CUtilities.SetActiveRecursively(m_MenuGraphics_Group, false);
                CUtilities.SetActiveRecursively(m_scrollbar, true);
                m_scrollbar.GetComponent<UIScrollBar>().value = 0;
                CUtilities.SetActiveRecursively(m_MenuGameplay_Group, false);
                CUtilities.SetActiveRecursively(m_MenuAudio_Group, false);
                CUtilities.SetActiveRecursively(m_MenuNotify_Group, false);
                CUtilities.SetActiveRecursively(m_MenuChat_Group, true);
                m_MenuChat_Group.GetComponent<UIScrollView>().ResetPosition();
                break;

            default:
                break;
        }
    }

    /// <summary>
    /// The first matching branch wins. Each widget is compared by reference with the fields found
    /// in Awake, and an object that matches none is ignored.
    /// </summary>
    public void ButtonPressed(GameObject gameObj)
    {
        if (gameObj == m_btnBack)
        {
            // A pending graphics change can keep the page open. In that case the target screen is
            // remembered, and GraphicsQualityUnChanged moves there later.
            if (m_changeGraphicSettings.CanMoveOffPage())
            {
                m_game.setNextScreen(CGame.GameScreen.Game);
            }
            else
            { // A popup is stopping us from moving off
                ScreenToChangeTo = CGame.GameScreen.Game;
            }
        }

        else if (gameObj == m_btnHelp)
        {
            m_game.setNextScreen(CGame.GameScreen.Help);
        }
        // Now for the menu items
        else if (gameObj == m_chkAudio)
        {
            setMenuView(OPTIONS_MENU.Audio);
        }
        else if (gameObj == m_chkGameplay)
        {
            setMenuView(OPTIONS_MENU.Gameplay);
        }
        else if (gameObj == m_chkGraphics)
        {
            setMenuView(OPTIONS_MENU.Graphics);
        }
        else if (gameObj == m_chkNotify)
        {
            setMenuView(OPTIONS_MENU.Notify);
        }
        else if (gameObj == m_chkChat)
        {
            setMenuView(OPTIONS_MENU.Chat);
        }
        else if (gameObj == m_btnApply)
        {
            // The helper applies the graphics change. Whether Apply is enabled comes from the
            // per-frame check in Update.
            m_changeGraphicSettings.ApplyButtonPressed();
        }
        else if (gameObj == m_chkMusicOn)
        {
            m_controller.m_settings.SetMusicOn(findToggle(m_chkMusicOn).value);
        }
        else if (m_btn_MainMenu == gameObj)
        {
            // Only raises the controller's shutdown flag. The screen itself is not changed here.
            m_controller.m_gameShutdownPending = true;
        }
        else if (gameObj == m_chkPlayFootsteps)
        {
            m_controller.GetSettings().SetPlayFootsteps(findToggle(m_chkPlayFootsteps).value);
        }
        else if (gameObj == m_chkSoundOn)
        {
            m_controller.GetSettings().SetSoundOn(findToggle(m_chkSoundOn).value);
        }
        else if (gameObj == m_chkAutoAttack)
        {
            m_controller.GetSettings().SetAutoAttack(findToggle(m_chkAutoAttack).value);            
        }
        else if (gameObj == m_chkInvertX)
        {
            m_controller.GetSettings().SetCameraInvertX(findToggle(m_chkInvertX).value);
        }
        else if (gameObj == m_chkInvertY)
        {
            m_controller.GetSettings().SetCameraInvertY(findToggle(m_chkInvertY).value);
        }       
        else if (gameObj == m_chkProfanityFilter)
        {
            m_controller.GetSettings().SetProfanityFilter(findToggle(m_chkProfanityFilter).value);
            // The chat log is rebuilt only when the game reports it is ready, so changing the
            // filter from the options screen at another time just saves the setting.
            if (CGame.Ready)
            {
                CGame.Instance.UpdateChatLog();
            }
        }
        else if (gameObj == m_chkPreventCancelAttacks)
        {
            m_controller.GetSettings().SetPreventCancelAttackInCombat(findToggle(m_chkPreventCancelAttacks).value);
        }
        else if (gameObj == m_chkFilterOtherPlayers)
        {
            m_controller.GetSettings().ignoreOtherPlayersWhenSelecting = findToggle(m_chkFilterOtherPlayers).value;
        }
        else if (gameObj == m_chkShowShouts)
        {
            m_controller.GetSettings().SetDrawShouts(findToggle(m_chkShowShouts).value);
            if (CGame.Ready)
            {
                CGame.Instance.UpdateChatLog();
            }
        }
        else if (gameObj == m_chkShowNames)
        {
            // Name, symbol and name-size changes also raise m_bSettingAffectingMobsAndPlayers for
            // code outside this class.
            m_controller.GetSettings().SetShowNames(findToggle(m_chkShowNames).isChecked);
            m_bSettingAffectingMobsAndPlayers = true;
        }
        else if (gameObj == m_chkShowSymbols)
        {
            m_controller.GetSettings().SetShowSymbols(findToggle(m_chkShowSymbols).isChecked);
            m_bSettingAffectingMobsAndPlayers = true;
        }

        else if (gameObj == m_chkTutorialOn)
        {
            m_controller.GetSettings().SetTutorialEnabled(findToggle(m_chkTutorialOn).value);

            // The setting is saved first, and then a confirm popup of the leave-game type is
            // queued.
            m_controller.AddConfirmPopup(String.Empty,
            PopupDataContainer.POPUP_TYPE.POPUP_SETTING_LEAVE_GAME,
            HW_SOUND_EFFECT_ID.HW_SEI_POPUP, 1, 0, -1);
        }
        else if (gameObj == m_chkGuidanceArrowOn)
        {
            m_controller.GetSettings().SetGuidenceArrowEnabled(findToggle(m_chkGuidanceArrowOn).value);

            m_controller.AddConfirmPopup(String.Empty,
            PopupDataContainer.POPUP_TYPE.POPUP_SETTING_LEAVE_GAME,
            HW_SOUND_EFFECT_ID.HW_SEI_POPUP, 1, 0, -1);
        }
        else if (gameObj == m_chkFastLoginTransitions)
        {
            m_controller.GetSettings().SetFastLoginTransitions(findToggle(m_chkFastLoginTransitions).value);
        }
        else if (gameObj == m_chkDeviceNotify)
        {
            m_controller.GetSettings().SetDeviceNotifications(
            findToggle(m_chkDeviceNotify).value, true);
        }
        else if (gameObj == m_chkEmailNotify)
        {
            m_controller.GetSettings().SetEmailNotifications(
            findToggle(m_chkEmailNotify).value, true);
        }
        else if (gameObj == m_btnGeneral)
        {
            // Each channel button records which channel is being edited and opens the editor with
            // that label's current colour.
            m_channelForColor = HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_GLOBAL;

            OpenColorPanel(m_lblGeneral.color);
        }
        else if (gameObj == m_btnClan)
        {
            m_channelForColor = HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_GUILD;

            OpenColorPanel(m_lblClan.color);
        }
        else if (gameObj == m_btnGroup)
        {
            m_channelForColor = HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_TEAM;

            OpenColorPanel(m_lblGroup.color);
        }
        else if (gameObj == m_btnShout)
        {
            m_channelForColor = HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_ZONE;

            OpenColorPanel(m_lblShout.color);
        }
        else if (gameObj == m_btnWhisperIncoming)
        {
            m_channelForColor = HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_WHISPER_INCOMING;

            OpenColorPanel(m_lblWhisperIncoming.color);
        }
        else if (gameObj == m_btnWhisperOutgoing)
        {
            m_channelForColor = HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_WHISPER_OUTGOING;

            OpenColorPanel(m_lblWhisperOutgoing.color);
        }
        else if (gameObj == m_btnSystem)
        {
            m_channelForColor = HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM;

            OpenColorPanel(m_lblSystem.color);
        }
        else if(gameObj == m_btnRestoreAllToDefault)
        {
            // After restoring the defaults, the labels are refreshed from the settings so they
            // show the restored colours.
            m_controller.GetSettings().SetAllChatColorToDefault(false);
            RefreshChatColorButtons();
        }
        else if (gameObj == m_btnApplyChangeColor)
        {
            // The order matters. SetNewColor needs m_channelForColor, and CloseColorPanel resets
            // it to NONE, so closing first would throw away the edit.
            SetNewColor();
            RefreshChatColorButtons();
            CloseColorPanel();
        }
        else if (gameObj == m_btnRevertChanges)
        {
            // Only the sliders and the preview go back to the opening colour. The editor stays
            // open and nothing is saved.
            RevertChangesToColor();
        }
        else if (gameObj == m_btnCloseColorMenu)
        {
            CloseColorPanel();
        }
        else if (gameObj == m_chkShowClan)
        {
            m_controller.GetSettings().SetShowClanChat(findToggle(m_chkShowClan).value);
        }
        else if (gameObj == m_chkShowGroup)
        {
            m_controller.GetSettings().SetShowGroupChat(findToggle(m_chkShowGroup).value);
        }
        else if (gameObj == m_chkShowGeneral)
        {
            m_controller.GetSettings().SetShowGeneralChat(findToggle(m_chkShowGeneral).value);
        }
        else if (gameObj == m_chkShowSystem)
        {
            m_controller.GetSettings().SetShowSystemChat(findToggle(m_chkShowSystem).value);
        }
        else if (gameObj == m_chkShowWhispers)
        {
            m_controller.GetSettings().SetShowWhisperChat(findToggle(m_chkShowWhispers).value);
        }
    }

    /// <summary>
    /// The bar position (0 to 1) is saved unchanged as the draw distance. The next four handlers
    /// work the same way for their own settings.
    /// </summary>
    internal void drawDistanceUpdated()
    {
        float newVal = m_sbDrawDistance.GetComponent<UIScrollBar>().value;
        m_controller.m_settings.SetDrawDistance(newVal);
    }

    internal void musicVolumeUpdated()
    {
        float newVal = m_sbMusicVolume.GetComponent<UIScrollBar>().value;
        m_controller.m_settings.SetMusicVolume(newVal);
    }         

    internal void detailDistanceUpdated()
    {
        float newVal = m_sbDetailDistance.GetComponent<UIScrollBar>().value;
        m_controller.m_settings.SetDetailDistance(newVal);
    }

    /// <summary>
    /// Besides saving the scale, this marks the setting as one that affects mobs and players.
    /// </summary>
    internal void nameSizeUpdated()
    {
        float newVal = m_sbNameSize.GetComponent<UIScrollBar>().value;
        m_controller.m_settings.SetOverHeadTextScale(newVal);
        m_bSettingAffectingMobsAndPlayers = true;
    }
    /// <summary>
    /// Turns the bar position into a chat text scale between 1 and 2.2.
    /// </summary>
    private void chatTextScaleChanged()
    {
        float v = m_sbChatTextScale.GetComponent<UIScrollBar>().value;
        // Worked example: a bar at 0.5 gives 1 + 0.5 * 1.2 = 1.6, and a bar at 0 gives 1.
        v = Mathf.Lerp(1, 2.2f, v);  // Specfic scale range
        m_controller.m_settings.SetChatTextScale(v);
    }
    /// <summary>
    /// The reverse of chatTextScaleChanged, used when loading. It passes the same 1 to 2.2 bounds,
    /// so the bar goes back to where the saved scale was set.
    /// </summary>
    private void chatTextScaleToScrollBar()
    {
        float v = m_controller.m_settings.GetChatTextScale();
        float vs = CUtilities.ConvertToRange(1, 2.2f, 0, 1, v);
        m_sbChatTextScale.GetComponent<UIScrollBar>().value = vs;
    }

    internal void cameraSensitivityUpdated()
    {
        float newVal = m_sbCameraSense.GetComponent<UIScrollBar>().value;
        m_controller.m_settings.SetCameraSensitivity(newVal);
    }


    /// <summary>
    /// Only refreshes the preview. The chosen colour is saved only when Apply Colour is pressed.
    /// </summary>
    private void colorScrollBarChanged()
    {
        UpdateColorText();
    }

    /// <summary>
    /// Builds the preview from the three slider positions. Alpha is 1, because the three-argument
    /// Color constructor sets it.
    /// </summary>
    private void UpdateColorText()
    {
        float r = m_sbRed.GetComponent<UIScrollBar>().value;
        float b = m_sbBlue.GetComponent<UIScrollBar>().value;
        float g = m_sbGreen.GetComponent<UIScrollBar>().value;

        // The bars are read as r, b, g but passed in r, g, b order, so each value reaches its own
        // channel.
        m_lblColorExample.color = new Color(r, g, b);
    }

    /// <summary>
    /// The opening colour is saved for Revert before the sliders move. The sliders take the
    /// colour's 0 to 1 channel values, and the preview is refreshed before the panel is shown.
    /// </summary>
    private void OpenColorPanel(Color startingColor)
    {
        m_originalColor = startingColor;

        m_sbRed.GetComponent<UIScrollBar>().value = startingColor.r;
        m_sbGreen.GetComponent<UIScrollBar>().value = startingColor.g;
        m_sbBlue.GetComponent<UIScrollBar>().value = startingColor.b;

        UpdateColorText();

        CUtilities.SetActiveRecursively(m_MenuColor_Group, true);
    }

    /// <summary>
    /// Resets the channel so that nothing is written after the editor is closed.
    /// </summary>
    private void CloseColorPanel()
    {
        m_channelForColor = HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_NONE;
        CUtilities.SetActiveRecursively(m_MenuColor_Group, false);
    }

    /// <summary>
    /// Reads the sliders again instead of the preview label and stores the colour for the channel
    /// chosen when the editor was opened.
    /// </summary>
    private void SetNewColor()
    {
        float r = m_sbRed.GetComponent<UIScrollBar>().value;
        float g = m_sbGreen.GetComponent<UIScrollBar>().value;
        float b = m_sbBlue.GetComponent<UIScrollBar>().value;

        // Converting to Color32 scales each 0 to 1 channel into a byte from 0 to 255, which is the
        // form the settings setters take.
        Color32 newColor = (Color)new Color(r, g, b);

        // With NONE, or any channel not listed, nothing is saved.
        switch (m_channelForColor)
        {
            case HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_GLOBAL:
                m_controller.GetSettings().SetGeneralChatColor(newColor);
                break;
            case HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_ZONE:
                m_controller.GetSettings().SetShoutChatColor(newColor);
                break;
            case HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_TEAM:
                m_controller.GetSettings().SetGroupChatColor(newColor);
                break;
            case HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_GUILD:
                m_controller.GetSettings().SetClanChatColor(newColor);
                break;
            case HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_WHISPER_INCOMING:
                m_controller.GetSettings().SetWhisperIncomingChatColor(newColor);
                break;
            case HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_WHISPER_OUTGOING:
                m_controller.GetSettings().SetWhisperOutgoingChatColor(newColor);
                break;
            case HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM:
                m_controller.GetSettings().SetSystemChatColor(newColor);
                break;
            default:
                break;
        }

    }

    /// <summary>
    /// Reuses OpenColorPanel, which also saves m_originalColor again with the same value.
    /// </summary>
    private void RevertChangesToColor()
    {
        OpenColorPanel(m_originalColor);
    }

    /// <summary>
    /// Public so the layout can be redone after a screen-size change. The panel is made active
    /// first so the objects being resized are turned on.
    /// </summary>
    public void resize()
    {
        CUtilities.SetActiveRecursively(GameObject.Find("GameOptionsPanel"), true);
        CController.resizeObject(m_scrollbar);
        // This is done before the groups are resized, so the panels for the current tab are active
        // while they are resized.
        setMenuView(m_currentMenu);
        CController.resizeObject(m_MainButtons_Group);
        
        CController.resizeObject(m_MenuAudio_Group);
        CController.resizeObject(m_MenuGameplay_Group);
        CController.resizeObject(m_MenuNotify_Group);
        CController.resizeObject(m_MenuColor_Group);        
       
        // Graphics Panel
        Vector4 fRegion = m_MenuGraphics_Group.GetComponent<UIPanel>().baseClipRegion;
        // The designed clip region is scaled to the screen size. For example, a z of 400 on a
        // 1600-wide screen gives 0.5 * 1600 = 800, and an x offset of 20 gives 20 / 800 * 1600 =
        // 40.
        float fWidthRatio = fRegion.z / originalScreenWidth;
        float fHeightRatio = fRegion.w / originalScreenHeight;
        float fX_offsetRatio = fRegion.x / originalScreenWidth;
        float fY_offsetRatio = fRegion.y / originalScreenHeight;
        float fWidth = fWidthRatio * (float)Screen.width;
        float fHeight = fHeightRatio * (float)Screen.height;
        float fX_offset = fX_offsetRatio * (float)Screen.width;
        float fY_offset = fY_offsetRatio * (float)Screen.height;
        // In an NGUI clip region, x and y are the centre offset and z and w are the size.
        m_MenuGraphics_Group.GetComponent<UIPanel>().baseClipRegion = new Vector4(fX_offset, fY_offset, fWidth, fHeight);

        CController.resizeObject(m_objGraphicsScroll);
        // The widget width is divided by the UI scaling factor to convert screen pixels into the
        // panel's own units.
        m_objGraphicsScroll.GetComponent<UIWidget>().width = (int)(fWidth / CController.m_uiScaling);
        // The scroll content is moved vertically to follow the scaled clip offset.
        m_objGraphicsScroll.transform.localPosition = new Vector3(0, fY_offset, 0);

        // Chat panel
        fRegion = m_MenuChat_Group.GetComponent<UIPanel>().baseClipRegion;
        // The chat panel uses the same scaling as the graphics panel, and then also fits its
        // widget height and collider.
        fWidthRatio = fRegion.z / originalScreenWidth;
        fHeightRatio = fRegion.w / originalScreenHeight;
        fX_offsetRatio = fRegion.x / originalScreenWidth;
        fY_offsetRatio = fRegion.y / originalScreenHeight;
        fWidth = fWidthRatio * (float)Screen.width;
        fHeight = fHeightRatio * (float)Screen.height;
        fX_offset = fX_offsetRatio * (float)Screen.width;
        fY_offset = fY_offsetRatio * (float)Screen.height;
        m_MenuChat_Group.GetComponent<UIPanel>().baseClipRegion = new Vector4(fX_offset, fY_offset, fWidth, fHeight);

        CController.resizeObject(m_objChatScroll);
        m_objChatScroll.GetComponent<UIWidget>().width = (int)(fWidth / CController.m_uiScaling);
        // Unlike the width, the height is not divided by the UI scaling factor.
        m_objChatScroll.GetComponent<UIWidget>().height = (int)fHeight;
        m_objChatScroll.transform.localPosition = new Vector3(0, fY_offset, 0);
                
        // The collider matches the widget's size, so drags are caught across the whole chat list.
        m_objChatScroll.GetComponent<BoxCollider>().size = new Vector3(fWidth / CController.m_uiScaling, fHeight);
        // The centre is moved down by half the height, so the collider extends downward from the
        // widget's position.
        m_objChatScroll.GetComponent<BoxCollider>().center = new Vector3(0, -(fHeight / 2), -0);
    }

    // Checks for changes to the graphics setting widgets and enable/disable the ApplyButton if a change has been made
    void Update()
    {
        // The Apply check runs only on the Graphics tab. On the other tabs the button keeps
        // whatever state it had last.
        if (m_currentMenu == OPTIONS_MENU.Graphics)
        {
            enableApplyButton(m_changeGraphicSettings.IsApplyButtonEnabled());
        }
                
        // Runs every frame, so the clock label is rewritten once per frame.
        labelWorldTime();
    }


    void labelWorldTime()
    {
        // The time is UTC, shown as day/month/two-digit year and a 24-hour time with dots between
        // the parts.
        DateTime n = DateTime.UtcNow;
        m_lblServerTime.GetComponent<UILabel>().text = "World Time: \n " + n.ToString("dd/MM/yy HH.mm.ss");
    }

    /// <summary>
    /// Gives the tab's number in the enum's order, the same numbering that loadPrevSettings reads
    /// from the settings.
    /// </summary>
    internal int GetCurrentMenuPage()
    {
        return (int)m_currentMenu;
    }
}
