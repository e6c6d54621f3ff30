/*
 * Options subpage of the main menu, whose visible buttons depend on the page that opened it, read
 * from UIMainMenu.m_previousOptionsPage: SignInOptions, AccountOptions or anything else. Awake
 * registers the page with the main menu, finds every button and subpanel by name, hides the
 * warning, graphics and character-stuck subpanels, and starts the fading panel fully transparent.
 * Each button press either asks UIMainMenu to switch to another sign-in page or swaps the options
 * panel for one of its subpanels. Graphics checkboxes are handled by a ChangeGraphicSettings
 * helper, whose state Update polls to enable Apply, and the main menu drives fading and
 * destruction through the UIMainMenuSubPage members.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Engine.Enums;
using MainMenu = Assets.Engine.Enums.MainMenu;
using UnityEngine;
using Assets.Main.Script;

public class UIOptions : MonoBehaviour, UIMainMenuSubPage, IButtonHandler {

    private CController m_controller;
    private IStringManager stringManager;
    private UIMainMenu m_mainMenu;

    private GameObject m_pnlMain;
    private GameObject m_pnlOptions;

    private GameObject m_btnBack;
    private GameObject m_btnForgottenPassword;
    private GameObject m_btnRegisterAccount;
    private GameObject m_btnSignIn;
    private GameObject m_btnGraphics;
    private GameObject m_btnRegisterEmail;
    private GameObject m_btnChangeEmail;
    private GameObject m_btnChangePassword;
    private GameObject m_btnCharacterStuck;

    /// <summary>
    /// Strings loaded from the account_options_text set; entry 3 becomes the warning popup text.
    /// </summary>
    IDictionary<int, string> m_listStrings;
    private UIPanel m_fadingPanel;

    private GameObject m_pnlWarningPopup;
    private GameObject m_btnRegisterNow;
    private GameObject m_btnContinueToSignIn;
    private GameObject m_lblWarning;

    private GameObject m_pnlGraphics;
    private GameObject m_btnGraphicsBack;
    private GameObject m_btnApply;
    
    /// <summary>
    /// Holds the three graphics checkboxes and decides when Apply is enabled and whether the
    /// graphics panel may be left.
    /// </summary>
    ChangeGraphicSettings m_changeGraphicSettings;

    /// <summary>
    /// Read from the controller once in Awake; in the AccountOptions layout it chooses between the
    /// change-email and register-email buttons.
    /// </summary>
    private bool m_bRegistered = false;

    private GameObject m_pnlCharacterStuck;
    private GameObject m_btnCharacterStuckBack;
    private GameObject m_btnReset;
    
    /// <summary>
    /// Gives other code that holds this page access to its graphics-settings helper.
    /// </summary>
    internal ChangeGraphicSettings GetChangeGraphicSettings() {
        return m_changeGraphicSettings;
    }

    void Awake() {

        // Exceptions in these lookups are swallowed, but the rest of Awake dereferences
        // stringManager and m_mainMenu, so in practice both the UIMainMenu and ControllerObject
        // objects must be present.
        try
        {
            m_mainMenu = GameObject.Find("UIMainMenu").GetComponent<UIMainMenu>();
            // Registering here lets the main menu reach this page through m_optionsPage.
            m_mainMenu.m_optionsPage = this;
            m_controller = GameObject.Find("ControllerObject").GetComponent<CController>();
            stringManager = m_controller.StringManager;
            m_bRegistered = m_controller.getEmailRegistered();

        }
        catch (Exception ) {
            
        }
        
        CUtilities.SetUpButtonManager(this);
        m_listStrings = stringManager.ReadStringIDsIntoVector("account_options_text");
        // UIOptionsPanel is found globally here for resizing, and found again below inside this
        // object to get its UIPanel for fading.
        m_pnlMain = GameObject.Find("UIOptionsPanel");
        m_pnlOptions = GameObject.Find("Options");
        m_btnBack = CUtilities.RecursiveFind(this.gameObject, "btnBack");
        m_btnForgottenPassword = CUtilities.RecursiveFind(this.gameObject, "btnForgottenPassword");
        m_btnRegisterAccount = CUtilities.RecursiveFind(this.gameObject, "btnRegisterAccount");
        m_btnSignIn = CUtilities.RecursiveFind(this.gameObject, "btnSignIn");
        m_btnGraphics = CUtilities.RecursiveFind(this.gameObject, "btnGraphics");
        m_btnChangeEmail = CUtilities.RecursiveFind(this.gameObject, "btnChangeEmail");
        m_btnChangePassword = CUtilities.RecursiveFind(this.gameObject, "btnChangePassword");
        m_btnRegisterEmail = CUtilities.RecursiveFind(this.gameObject, "btnRegisterEmail");
        m_btnCharacterStuck = CUtilities.RecursiveFind(this.gameObject, "btnCharacterStuck");

        GameObject fadingPanel = CUtilities.RecursiveFind(gameObject, "UIOptionsPanel");
        m_fadingPanel = fadingPanel.GetComponent<UIPanel>();

        if (m_fadingPanel != null) {

            // Starting at alpha 0 lets the main menu fade the page in through SetFadeVal.
            m_fadingPanel.alpha = 0;

        }

        m_pnlWarningPopup = CUtilities.RecursiveFind(this.gameObject, "WarningPopup");
        // The popup's children are looked up only if the popup exists, yet the calls just after
        // this block use both the popup and its label.
        if (m_pnlWarningPopup != null) {
            m_btnRegisterNow = CUtilities.RecursiveFind(m_pnlWarningPopup, "btnRegisterNow");
            m_btnContinueToSignIn = CUtilities.RecursiveFind(m_pnlWarningPopup, "btnContinue");
            m_lblWarning = CUtilities.RecursiveFind(m_pnlWarningPopup, "lblWarning");
        }

        enableWarningPanel(false);
        // The warning text is the entry with ID 3 in the account options strings.
        setWarningLabelString(stringManager.GetStringForID(m_listStrings, 3));

        m_pnlGraphics = CUtilities.RecursiveFind(this.gameObject, "Graphics");
        m_btnGraphicsBack = CUtilities.RecursiveFind(this.gameObject, "btnGraphicsBack");
        m_btnApply = CUtilities.RecursiveFind(this.gameObject, "btnApply");

        GameObject lowMemoryCheckbox = CUtilities.RecursiveFind(this.gameObject, "cbLowMemory");
        GameObject playerImpostorCheckbox = CUtilities.RecursiveFind(this.gameObject, "cbPlayerImpostors");
        GameObject nonPlayerImpostorCheckbox = CUtilities.RecursiveFind(this.gameObject, "cbGraphicImpostor");
        // The controller and the three checkbox objects are passed to ChangeGraphicSettings, which
        // tracks their state from here on.
        m_changeGraphicSettings = new ChangeGraphicSettings(m_controller,lowMemoryCheckbox,playerImpostorCheckbox,nonPlayerImpostorCheckbox);

        m_pnlCharacterStuck = CUtilities.RecursiveFind(this.gameObject, "CharacterStuck");
        m_btnCharacterStuckBack = CUtilities.RecursiveFind(m_pnlCharacterStuck, "btnCharacterStuckBack");
        m_btnReset = CUtilities.RecursiveFind(m_pnlCharacterStuck, "btnReset");

        // All subpanels start hidden and Apply starts disabled; Update updates Apply only while
        // the graphics panel is shown.
        enableCharacterStuckPanel(false);
        enableGraphicsPanel(false);
        enableApplyButton(false);

        // Chooses the button layout by source page. From SignInOptions it offers create-account
        // and forgotten-password; from AccountOptions it offers account management, with email
        // register or change chosen by m_bRegistered; from any other page it offers sign-in and
        // register. Graphics is shown in every case.
        if (m_mainMenu.m_previousOptionsPage == MainMenu.SIGNIN_PAGES.SignInOptions)
        {

            m_btnSignIn.SetActive(false);
            m_btnRegisterAccount.SetActive(true);
            // The same register button is relabelled per layout: Create Account here, Register
            // Account in the default branch.
            m_btnRegisterAccount.GetComponentInChildren<UILabel>().text = "Create Account";
            m_btnForgottenPassword.SetActive(true);
            m_btnChangePassword.SetActive(false);
            m_btnCharacterStuck.SetActive(false);
            m_btnChangeEmail.SetActive(false);
            m_btnRegisterEmail.SetActive(false);
            m_btnGraphics.SetActive(true);
        } 
        else if (m_mainMenu.m_previousOptionsPage == MainMenu.SIGNIN_PAGES.AccountOptions)
        {

            m_btnSignIn.SetActive(false);
            m_btnRegisterAccount.SetActive(false);
            m_btnForgottenPassword.SetActive(false);
            m_btnCharacterStuck.SetActive(true);
            m_btnChangePassword.SetActive(true);
            m_btnGraphics.SetActive(true);
            if (m_bRegistered) {
                m_btnChangeEmail.SetActive(true);
                m_btnRegisterEmail.SetActive(false);
            }else {

                m_btnChangeEmail.SetActive(false);
                m_btnRegisterEmail.SetActive(true);

            }
            

        }
        else
        {
            m_btnSignIn.SetActive(true);
            m_btnRegisterAccount.SetActive(true);
            m_btnRegisterAccount.GetComponentInChildren<UILabel>().text = "Register Account";
            m_btnForgottenPassword.SetActive(false);
            m_btnCharacterStuck.SetActive(false);
            m_btnChangePassword.SetActive(false);
            m_btnChangeEmail.SetActive(false);
            m_btnRegisterEmail.SetActive(false);
            m_btnGraphics.SetActive(true);

        }

        m_mainMenu.SubpageOpened(this);
        resize();
    }

    void resize() {

        CController.resizeObject(m_pnlMain);
    }

    /// <summary>
    /// Runs each frame only while the graphics panel is active, so Apply tracks the current
    /// checkbox state and is left alone while other panels show.
    /// </summary>
    void Update() {

        if (m_pnlGraphics.activeInHierarchy) {
            enableApplyButton(m_changeGraphicSettings.IsApplyButtonEnabled());

        }

    }

    private void enableWarningPanel(bool enable)
    {
        m_pnlWarningPopup.SetActive(enable);
    }

    private void enableOptionsPanel(bool enable)
    {
        m_pnlOptions.SetActive(enable);
    }

    private void enableGraphicsPanel(bool enable)
    {
        m_pnlGraphics.SetActive(enable);
    }

    private void enableCharacterStuckPanel(bool enable)
    {
        m_pnlCharacterStuck.SetActive(enable);
    }

    private void setWarningLabelString(string warningText)
    {
        m_lblWarning.GetComponent<UILabel>().text = warningText;
    }

    /// <summary>
    /// Sets isEnabled and also refreshes the button colour, so the enabled or disabled look follows
    /// the new state.
    /// </summary>
    private void enableApplyButton(bool enable)
    {
        m_btnApply.GetComponent<UIButton>().isEnabled = enable;
        m_btnApply.GetComponent<UIButton>().UpdateColor(enable,true);
    }

    /// <summary>
    /// Hides the graphics panel and shows the options panel again; ButtonPressed calls it only when
    /// CanMoveOffPage allows.
    /// </summary>
    internal void backOutOfGraphicsPanel()
    {
        enableGraphicsPanel(false);
        enableOptionsPanel(true);
    }

    /// <summary>
    /// Passing true shows the character-stuck panel and hides the options panel, and false does the
    /// reverse, so one of the two is always visible.
    /// </summary>
    internal void ChangeToCharacterStuckPanel(bool changingToCharacterPanel)
    {
        enableCharacterStuckPanel(changingToCharacterPanel);
        enableOptionsPanel(!changingToCharacterPanel);
    }

    /// <summary>
    /// The back target matches the Awake layout: SignInOptions returns to SignIn, AccountOptions to
    /// CharacterSelect, and any other source to MainMenu. The Android back key also lands here.
    /// </summary>
    void GoBack() {

        if (m_mainMenu.m_previousOptionsPage == MainMenu.SIGNIN_PAGES.SignInOptions)
        {
            m_mainMenu.SetNextPage(MainMenu.SIGNIN_PAGES.SignIn);
        }
        else if (m_mainMenu.m_previousOptionsPage == MainMenu.SIGNIN_PAGES.AccountOptions)
        {
            m_mainMenu.SetNextPage(MainMenu.SIGNIN_PAGES.CharacterSelect);
        }
        else
        {
            m_mainMenu.SetNextPage(MainMenu.SIGNIN_PAGES.MainMenu);
        }

    }

    #region IButtonHandler implementation

    public GameObject ButtonContainingObject {

        get { return this.gameObject; }
        
    }

    /// <summary>
    /// Compares the pressed object with each cached button reference in turn; a button that matches
    /// none does nothing.
    /// </summary>
    public void ButtonPressed(GameObject button) {

        

        if (button == m_btnBack) {

            GoBack();

        } else if (button == m_btnForgottenPassword) {

            m_mainMenu.SetNextPage(Assets.Engine.Enums.MainMenu.SIGNIN_PAGES.ResetPassword);

        } else if (button == m_btnRegisterAccount) {

            m_mainMenu.SetNextPage(Assets.Engine.Enums.MainMenu.SIGNIN_PAGES.RegisterAccount);

        } else if (button == m_btnSignIn ) {

            // With a non-empty guest pass, sign-in first shows the warning popup, whose buttons
            // then lead to RegisterAccount or SignIn; with an empty pass it goes straight to
            // SignIn.
            if (m_controller.m_settings.GetGuestPass().Length != 0)
            {
                enableWarningPanel(true);
                enableOptionsPanel(false);
            }
            else
            {
                m_mainMenu.SetNextPage(Assets.Engine.Enums.MainMenu.SIGNIN_PAGES.SignIn);
            }

        } else if (button == m_btnRegisterEmail) {

            m_mainMenu.SetNextPage(Assets.Engine.Enums.MainMenu.SIGNIN_PAGES.RegisterEmail);

        }else if (button == m_btnChangeEmail) {

            m_mainMenu.SetNextPage(Assets.Engine.Enums.MainMenu.SIGNIN_PAGES.ChangeEmail);

        }else if (button == m_btnChangePassword) {
            
            m_mainMenu.SetNextPage(Assets.Engine.Enums.MainMenu.SIGNIN_PAGES.ChangePassword);

        }else if (button == m_btnContinueToSignIn) {

            m_mainMenu.SetNextPage(Assets.Engine.Enums.MainMenu.SIGNIN_PAGES.SignIn);

        }else if (button == m_btnRegisterNow)
        {
            m_mainMenu.SetNextPage(Assets.Engine.Enums.MainMenu.SIGNIN_PAGES.RegisterAccount);
        }
        else if (button == m_btnGraphics)
        {
            enableGraphicsPanel(true);
            enableOptionsPanel(false);

        }else if (button == m_btnGraphicsBack)
        {
            // ChangeGraphicSettings decides whether the graphics panel may be left; if it refuses,
            // the panel stays open.
            if (m_changeGraphicSettings.CanMoveOffPage())
            {
                backOutOfGraphicsPanel();
            }
        }
        else if (button == m_btnApply)
        {
            // Apply only forwards to the settings helper, and the page stays on the graphics
            // panel.
            m_changeGraphicSettings.ApplyButtonPressed();
        }else if (button == m_btnCharacterStuck)
        {
            ChangeToCharacterStuckPanel(true);

        }else if (button == m_btnCharacterStuckBack)
        {
            ChangeToCharacterStuckPanel(false);
        }
        else if (button == m_btnReset)
        {
            // Sends the character-stuck request, then returns to the options panel without waiting
            // for a reply.
            m_controller.m_networkManager.SendCharacterStuck();
            ChangeToCharacterStuckPanel(false);
        }

    }

    #endregion

    /// <summary>
    /// Clamps the fade to at least 0.1, so a call with 0.05 sets alpha 0.1; after the page has
    /// faded in, only Awake's initial alpha of 0 makes it fully transparent.
    /// </summary>
    public void SetFadeVal(float currentFade) {

        if (currentFade < 0.1f) {

            currentFade = 0.1f;

        }

        if (m_fadingPanel != null) {

            m_fadingPanel.alpha = currentFade;

        }
    
    }

    /// <summary>
    /// Returns 1, fully visible, when there is no fading panel.
    /// </summary>
    public float GetFadeVal() {


        if (m_fadingPanel != null) {

            return m_fadingPanel.alpha;
        
        }

        return 1;
    }

    public void DestroySelf() {

        Destroy(this.gameObject);
    
    }

    /// <summary>
    /// Reports a page type swapped from the source page: opened from SignInOptions it returns
    /// AccountOptions, from AccountOptions it returns SignInOptions, and from any other page it
    /// returns MainMenuOptions.
    /// </summary>
    public MainMenu.SIGNIN_PAGES GetPageType() {

        if (m_mainMenu.m_previousOptionsPage == Assets.Engine.Enums.MainMenu.SIGNIN_PAGES.SignInOptions) {

            return Assets.Engine.Enums.MainMenu.SIGNIN_PAGES.AccountOptions;

        } else if (m_mainMenu.m_previousOptionsPage == Assets.Engine.Enums.MainMenu.SIGNIN_PAGES.AccountOptions) {

            return Assets.Engine.Enums.MainMenu.SIGNIN_PAGES.SignInOptions;

        }


        return Assets.Engine.Enums.MainMenu.SIGNIN_PAGES.MainMenuOptions;
    }

    #region UIMainMenuSubPage implementation

    public void finishedTransition() {
        
    }

    #endregion

    #region UIMainMenuSubPage implementation
    public void enableCameras(bool enable) {
        
    }
    #endregion

    #region UIMainMenuSubPage implementation

    /// <summary>
    /// The Android back key does the same as the Back button.
    /// </summary>
    public void androidBackButton() {

        GoBack();
    }

    #endregion
}
