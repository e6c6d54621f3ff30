/*
 * A Unity main-menu subpage that creates or registers an account, either from a typed username and
 * password or through a Facebook login. Start locates the UI objects, hooks input listeners, masks
 * the password fields and resets the shared static state. Pressing create validates the fields and
 * queues an availability-check task on the controller's m_backgroundTasks queue, storing the
 * credentials in static fields. Each frame, Update pulses the prompt labels and polls a pending
 * Facebook login. Once the static AccountPassed flag is true, which this class itself only ever
 * clears, Update validates again and queues the actual create or guest-register task under a lock
 * on that queue.
 */
using System;
using System.IO;
using System.Net;
using UnityEngine;
using Assets.Engine.Enums;
using MainMenu = Assets.Engine.Enums.MainMenu;

class AccountCreate : MonoBehaviour, UIMainMenuSubPage, IButtonHandler
{
    /// <summary>
    /// Length in seconds of one full pulse of the unfilled field labels; fadeLabels divides elapsed
    /// time by it.
    /// </summary>
    private const float m_animationTotalTime = 2.5f;

    /// <summary>
    /// Read by Update as the signal to run the second stage (CreateAccount); this class only writes
    /// false to it.
    /// </summary>
    static internal bool AccountPassed = false;
    /// <summary>
    /// Set true when an availability check is queued so further create presses queue nothing;
    /// within this class only Start resets it.
    /// </summary>
    static internal bool RequestingAccountAvailable = false;

    /// <summary>
    /// Static copies of the entered credentials, cleared in Start and DestroySelf;
    /// sendCreateAccountRequest stores the username lowercased, ButtonPressed stores it as typed.
    /// </summary>
    static internal String Username = string.Empty;
    static internal String Password = string.Empty;

    private CController m_controller;
    private UIMainMenu m_mainMenu;
    private GameObject m_pnlMain;
    private UIPanel m_fadingPanel;
    private GameObject m_btnBack;
    private GameObject m_btnCreateAccount;
    private GameObject m_btnRegisterFacebook;
    private GameObject m_chkSound;
    private GameObject m_chkHidePassword;
    private GameObject m_imgConfirmPasswordCheckSprite;
    private GameObject m_imgEnterPasswordCheckSprite;
    private GameObject m_imgEnterUsernameCheckSprite;
    private GameObject m_txtPassword;
    private GameObject m_txtConfirmPassword;
    private GameObject m_txtUsername;
    private GameObject m_lblUsernameObject;
    private GameObject m_lblPasswordObject;
    private GameObject m_lblConfirmPasswordObject;
    private UIMainMenu m_mainMenuLink;
    private UILabel m_lblTitle;
    /// <summary>
    /// Seconds accumulated in the current label pulse, wrapped back to zero once it reaches
    /// m_animationTotalTime.
    /// </summary>
    private double m_FadeAnimDuration = 0;
    /// <summary>
    /// Set once by InputEntered when the matching field gets input and never cleared here, so that
    /// label stays fully opaque afterwards.
    /// </summary>
    private bool m_bUsernameEntered = false;
    private bool m_bPasswordEntered = false;
    private bool m_bConfirmPasswordEntered = false;
    /// <summary>
    /// True while a Facebook login started by StartRegistrationWithFacebook is still being polled
    /// in Update.
    /// </summary>
    private bool m_preparingToRegister = false;
    private Registration_Type m_regType;

    /// <summary>
    /// Built from the patch server root each time it is read; only TestAccountAvailability uses it.
    /// </summary>
    static internal string USER_AVAILABILITY_ADDR
    {
        get
        {
            return CUtilities.PATCH_SERVER_ROOT + "accountAvailability.aspx";
        }
    }

	void Start ()
    {
        CUtilities.SetUpButtonManager(this);

        // Lookup failures are swallowed, so a missing "ControllerObject" leaves m_controller null
        // and the later m_controller accesses in Start throw instead.
        try
        {
            m_mainMenu = GameObject.Find("UIMainMenu").GetComponent<UIMainMenu>();
            m_controller = GameObject.Find("ControllerObject").GetComponent<CController>();
            m_mainMenuLink = m_controller.m_uiMainMenu;
            if (m_mainMenuLink != null)
                m_mainMenuLink.SubpageOpened(this);
        }
        catch (Exception)
        {
        }
        
        // Reset the animation check.
        RequestingAccountAvailable = false;

        // Reset variables.
        AccountPassed = false;
        // Clears credentials left in the static fields by an earlier instance of this page.
        Username = string.Empty;
        Password = string.Empty;

        // Check the open variable.
        if (m_controller.m_openOnRegisterAccount)
        {
            // Opening this page consumes the pending register-account popup, and the flag is
            // cleared so it is not handled twice.
            m_controller.m_popupHUD.RemovePopupType(PopupDataContainer.POPUP_TYPE.POPUP_REGISTER_ACCOUNT);
            m_controller.m_openOnRegisterAccount = false;
        }

        m_btnBack = CUtilities.RecursiveFind(gameObject, "btnBack");
        m_btnCreateAccount = CUtilities.RecursiveFind(gameObject, "btnCreateAccount");
        m_btnRegisterFacebook = GameObject.Find("btnRegisterFacebook");
        m_chkSound = GameObject.Find("chkSound");
        m_chkHidePassword = GameObject.Find("chkHidePassword");

        m_txtPassword = CUtilities.RecursiveFind(gameObject, "txtPassword");
        m_txtConfirmPassword = CUtilities.RecursiveFind(gameObject, "txtConfirmPassword");
        m_txtUsername = CUtilities.RecursiveFind(gameObject, "txtUsername");

        // Each input's UILabel child is the prompt text that fadeLabels pulses until the user
        // types.
        m_lblUsernameObject = m_txtUsername.GetComponentInChildren<UILabel>().gameObject;
        m_lblPasswordObject = m_txtPassword.GetComponentInChildren<UILabel>().gameObject;
        m_lblConfirmPasswordObject = m_txtConfirmPassword.GetComponentInChildren<UILabel>().gameObject;

        // All three fields share one handler, which tells them apart by comparing the sender
        // object.
        UIEventListener.Get(m_txtUsername).onInput += InputEntered;
        UIEventListener.Get(m_txtPassword).onInput += InputEntered;
        UIEventListener.Get(m_txtConfirmPassword).onInput += InputEntered;


        m_pnlMain = GameObject.Find("UIAccountCreatePanel");
        m_fadingPanel = m_pnlMain.GetComponent<UIPanel>(); ;

        // The panel starts fully transparent; SetFadeVal raises its alpha during the page
        // transition.
        if (m_fadingPanel != null)
        {
            m_fadingPanel.alpha = 0.0f;
        }

        m_lblTitle = GameObject.Find("lblTitle").GetComponent<UILabel>();

        // The title depends on which page led here, and GoBack uses the same value to choose where
        // to return.
        if(m_mainMenu.m_previousOptionsPage == MainMenu.SIGNIN_PAGES.SignInOptions)
        {
            m_lblTitle.text = "Create an Account";
        }
        else
        {
            m_lblTitle.text = "Register your Account";
        }

        // Passwords are masked by default, matching the toggle's initial checked state that
        // ButtonPressed later reads.
        m_chkHidePassword.GetComponent<UIToggle>().value = true;
        m_txtConfirmPassword.GetComponent<UIInput>().inputType = UIInput.InputType.Password;
        m_txtPassword.GetComponent<UIInput>().inputType = UIInput.InputType.Password;

        resize();
    }

    private void resize()
    {
        CController.resizeObject(m_pnlMain);
    }

    void Update ()
    {
        UpdatePreparingToRegister();

        fadeLabels();

        // AccountPassed is cleared right after CreateAccount, so each true signal triggers at most
        // one create attempt.
        if (AccountPassed && !string.IsNullOrEmpty(Username) && Password != null)
        {
            CreateAccount();
            AccountPassed = false;
        }
    }

    internal void fadeLabels()
    {
        UILabel m_lblUsername = m_lblUsernameObject.GetComponent<UILabel>();
        UILabel m_lblPassword = m_lblPasswordObject.GetComponent<UILabel>();
        UILabel m_lblConfirmPassword = m_lblConfirmPasswordObject.GetComponent<UILabel>();

        // Worked pulse: at 0 s animUV is 0, sin is 0 and the alpha is 0.2; at 1.25 s animUV is
        // 0.5, sin is 1 and the alpha is 1.0; at 2.5 s it is back to about 0.2. So unfilled labels
        // swing between 0.2 and 1.0.
        m_FadeAnimDuration = m_FadeAnimDuration + m_mainMenu.m_deltaTime;
        float animUV = (float)(m_FadeAnimDuration / m_animationTotalTime);
        float fAnimStep = Mathf.Sin(Mathf.PI * animUV);
        fAnimStep = 0.2f + (fAnimStep * 0.8f);

        // Wrapping resets to zero rather than subtracting the period, so time past 2.5 s on that
        // frame is dropped.
        if (animUV >= 1.0f)
        {
            m_FadeAnimDuration = 0.0;
        }

        if (m_bUsernameEntered)
        {
            m_lblUsername.alpha = 1.0f;
        }
        else
        {
            m_lblUsername.alpha = fAnimStep;
        }

        if (m_bPasswordEntered)
        {
            m_lblPassword.alpha = 1.0f;
        }
        else
        {
            m_lblPassword.alpha = fAnimStep;
        }

        if (m_bConfirmPasswordEntered)
        {
            m_lblConfirmPassword.alpha = 1.0f;
        }
        else
        {
            m_lblConfirmPassword.alpha = fAnimStep;
        }
    }

    /// <summary>
    /// Any input event, even one that later empties the field, marks that field as entered.
    /// </summary>
    void InputEntered(GameObject go, string strInput)
    {
        if (go == m_txtUsername)
        {
            m_bUsernameEntered = true;
        }
        else if (go == m_txtPassword)
        {
            m_bPasswordEntered = true;
        }
        else if (go == m_txtConfirmPassword)
        {
            m_bConfirmPasswordEntered = true;
        }
    }

    void CreateAccount()
    {
        // The fields are validated again at this point because their contents may have changed
        // since the availability check was queued.
        if (CheckCreateAccountValues())
        {
            m_mainMenuLink.CreatingAccount = true;
            UIMainMenu.AccountCreated = MainMenu.VERIFY_STATE.VERIFY_STATE_UNVERIFIED;
            UIMainMenu.NewRegType = Registration_Type.Normal;

            sendCreateAccountRequest();
        }
    }

    void sendCreateAccountRequest()
    {
        // The username is lowercased before it is sent and stored; the password is kept exactly as
        // typed.
        String uname = m_txtUsername.GetComponent<UIInput>().value.ToLowerInvariant();
        String pword = m_txtPassword.GetComponent<UIInput>().value;

        AccountCreate.Username = uname;
        AccountCreate.Password = pword;

        // NOTE: We don't need to save the guest pass here. We'll do it once this new account is registered.
        String gpass = m_controller.m_settings.GetGuestPass();

        // First we should test if the user is trying to register a guest account.
        if (String.IsNullOrEmpty(gpass))
        {
            CreateAccountTask task = new CreateAccountTask(uname, pword, Registration_Type.Normal);
            AccountPassed = false;
            // The queue is shared with whatever consumes background tasks, so every enqueue in
            // this class takes the same lock.
            lock (m_controller.m_backgroundTasks)
            {
                m_controller.m_backgroundTasks.Enqueue(task);
            }
        }
        else
        {
            String gpassuser = m_controller.m_networkManager.GuestPassForUsername(gpass);

            RegisterGuestAccountTask task = new RegisterGuestAccountTask(uname, pword, gpass, gpassuser);
            AccountPassed = false;
            lock (m_controller.m_backgroundTasks)
            {
                m_controller.m_backgroundTasks.Enqueue(task);
            }
        }
    }

    /// <summary>
    /// Rules run in order and only the first failure is reported. A username needs at least 4
    /// characters (e.g. "bob" fails) and a password at least 5. The username check also keeps an
    /// empty username from reaching the Contains test, which would always match "".
    /// </summary>
    bool CheckCreateAccountValues()
    {
        bool bSuccess = true;
        String username = m_txtUsername.GetComponent<UIInput>().value;
        String password = m_txtPassword.GetComponent<UIInput>().value;
        String confirmpassword = m_txtConfirmPassword.GetComponent<UIInput>().value;

        String strTitle = string.Empty;
        String strMessage = string.Empty;

        String lccheck = password.ToLowerInvariant();
        String lcusername = username.ToLowerInvariant();

        if (username.Length <= 3)
        {
            bSuccess = false;
            strTitle = "Account Validation";
            strMessage = "User Name too short";

        }
        else if (password.Length < 5)
        {
            bSuccess = false;
            strTitle = "Account Validation";
            strMessage = "Password too short";
        }
        else if (lccheck.Contains(lcusername))
        {
            bSuccess = false;
            strTitle = "Account Validation";
            strMessage = "Password must not contain the username";
        }
        else if (password != confirmpassword)
        {
            bSuccess = false;
            strTitle = "Account Validation";
            strMessage = "Passwords do not match";
        }
        else if (password.Contains(" "))
        {
            bSuccess = false;
            strTitle = "Account Validation";
            strMessage = "Password cannot contain spaces";
        }
        else if (username.Contains(" "))
        {
            bSuccess = false;
            strTitle = "Account Validation";
            strMessage = "User name cannot contain spaces";
        }

        if (!bSuccess)
        {
            // On failure the title and message are always set by the branch taken, so the alert is
            // always shown.
            if (!(strTitle.Length == 0 && strMessage.Length == 0))
            {
                m_controller.CreateAlert(strTitle, strMessage);
            }
        }

        return bSuccess;
    }
    
    /// <summary>
    /// Makes a blocking HTTP GET on the calling thread and reads the first non-empty line of the
    /// body: "Y" means available and "N" means taken. Any other text or a non-OK status shows a
    /// retry alert. Only "Y" returns true.
    /// </summary>
    bool TestAccountAvailability()
    {
        bool availability = false;

        String username = m_txtUsername.GetComponent<UIInput>().value;

        String addr = USER_AVAILABILITY_ADDR + "?uname=" + username.ToLowerInvariant();

        CUtilities.logDebug("testAccountAvailability address=" + addr);

        WebRequest webreq = WebRequest.Create(addr);
        HttpWebResponse webresp = (HttpWebResponse)webreq.GetResponse();

        CUtilities.logDebug("response Code " + webresp.StatusCode);

        if (webresp.StatusCode == HttpStatusCode.OK)
        {
            Stream strm = webresp.GetResponseStream();
            StreamReader sread = new StreamReader(strm);

            String str = sread.ReadToEnd();

            // Splitting on CR and LF with empty entries removed tolerates both line-ending styles
            // and leading blank lines.
            string[] msgs = str.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            String strstatus = string.Empty;

            if (msgs.Length > 0)
            {
                strstatus = msgs[0];
            }

            CUtilities.logDebug("status str '" + strstatus + "'");

            if (strstatus.Equals("Y"))
            {
                availability = true;
            }
            else if (strstatus.Equals("N"))
            {
                m_controller.CreateAlert("Account Creation", "Account Name is already in use.\nPlease try another");
            }
            else
            {
                m_controller.CreateAlert("Account Creation", "Unable to check Account Availability.\nPlease try again");
            }
        }
        else
        {
            m_controller.CreateAlert("Account Creation", "Unable to check Account Availability.\nPlease try again.");
        }

        return availability;
    }

    /// <summary>
    /// Leaving disconnects the network manager and drops the pending register-email request before
    /// returning to the page recorded in m_previousOptionsPage. Any page other than the two sign-in
    /// options falls back to the main menu.
    /// </summary>
    private void GoBack()
    {
        m_controller.m_networkManager.disconnect();
        if (m_controller.m_openRegisterEmailAfter)
        {
            m_controller.m_openRegisterEmailAfter = false;
        }

        if (m_mainMenu.m_previousOptionsPage == MainMenu.SIGNIN_PAGES.SignInOptions)
        {
            m_mainMenu.SetNextPage(MainMenu.SIGNIN_PAGES.SignInOptions);
        }
        else if (m_mainMenu.m_previousOptionsPage == MainMenu.SIGNIN_PAGES.MainMenuOptions)
        {
            m_mainMenu.SetNextPage(MainMenu.SIGNIN_PAGES.MainMenuOptions);
        }
        else
        {
            m_mainMenu.SetNextPage(MainMenu.SIGNIN_PAGES.MainMenu);
        }
    }

    /// <summary>
    /// Handed to the button manager set up in Start as the root under which presses are routed to
    /// ButtonPressed.
    /// </summary>
    public GameObject ButtonContainingObject
    {
        get
        {
            return gameObject;
        }
    }
    public void ButtonPressed(GameObject button)
    {
        if (button == m_btnBack)
        {
            GoBack();
        }
        else if (button == m_btnCreateAccount)
        {
            // Validation runs before anything is queued, so an invalid form never reaches the
            // server check. The username goes to the task and the static field as typed, not
            // lowercased.
            bool passed = CheckCreateAccountValues();

            // The create stage happens only later, when Update sees AccountPassed.
            if (passed && !RequestingAccountAvailable)
            {
                String uname = m_txtUsername.GetComponent<UIInput>().value;
                String password = m_txtPassword.GetComponent<UIInput>().value;
                CheckAccountAvailableTask task = new CheckAccountAvailableTask(uname);

                AccountCreate.Username = uname;
                AccountCreate.Password = password;

                RequestingAccountAvailable = true;
                AccountPassed = false;
                lock (m_controller.m_backgroundTasks)
                {
                    m_controller.m_backgroundTasks.Enqueue(task);
                }
            }
        }
        else if (button == m_btnRegisterFacebook)
        {
            StartRegistrationWithFacebook();
        }
        else if (button == m_chkHidePassword)
        {
            // The toggle's value is read after the press has flipped it. Both fields switch mask
            // mode together, and the password field is selected again.
            if (m_chkHidePassword.GetComponent<UIToggle>().value)
            {
                m_txtConfirmPassword.GetComponent<UIInput>().inputType = UIInput.InputType.Password;
                m_txtPassword.GetComponent<UIInput>().inputType = UIInput.InputType.Password;
                m_txtPassword.GetComponent<UIInput>().isSelected = true;
            }
            else
            {
                m_txtConfirmPassword.GetComponent<UIInput>().inputType = UIInput.InputType.Standard;
                m_txtPassword.GetComponent<UIInput>().inputType = UIInput.InputType.Standard;
                m_txtPassword.GetComponent<UIInput>().isSelected = true;
            }
        }
    }

    private void StartRegistrationWithFacebook()
    {
        CFacebookSettings facebook = m_controller.getFacebookSettings();
        // An existing session is logged out first so that Login starts a fresh sign-in whose
        // result UpdatePreparingToRegister then polls.
        if (facebook.GetSignedIn())
        {
            facebook.Logout();
        }
        facebook.Login();
        m_regType = Registration_Type.Facebook;
        m_preparingToRegister = true;
    }

    /// <summary>
    /// Polled every frame from Update. The pending flag is cleared on success (signed in with a
    /// non-empty user ID) or on a reported login failure, so each attempt ends in exactly one
    /// create request or one alert.
    /// </summary>
    private void UpdatePreparingToRegister()
    {
        if (m_preparingToRegister)
        {
            switch (m_regType)
            {
                case Registration_Type.Facebook:
                    CFacebookSettings facebook = m_controller.getFacebookSettings();
                    if(facebook.GetSignedIn() && !string.IsNullOrEmpty(facebook.GetUserID()))
                    {
                        m_preparingToRegister = false;
                        PrepareToSendCreateFacebookAccount();
                    } else if (facebook.LastLoginFailed)
                    {
                        m_preparingToRegister = false;
                        m_controller.CreateAlert("Login failed", "Failed to login to Facebook");
                    }
                    break;
                default:
                    CUtilities.logDebug("Attempt to prepare " + m_regType + " but no set up is available");
                    break;
            }
        }
    }

    private void PrepareToSendCreateFacebookAccount()
    {
        m_mainMenuLink.CreatingAccount = true;
        UIMainMenu.AccountCreated = MainMenu.VERIFY_STATE.VERIFY_STATE_UNVERIFIED;
        UIMainMenu.NewRegType = Registration_Type.Facebook;

        CFacebookSettings facebook = m_controller.getFacebookSettings();
        // The Facebook user ID serves as the username, and the password is a random GUID in "N"
        // format (32 hex digits, no dashes).
        String uname = facebook.GetUserID();
        String pword = Guid.NewGuid().ToString("N");

        // NOTE: We don't need to save the guest pass here. We'll do it once this new account is registered.
        String gpass = m_controller.m_settings.GetGuestPass();
        CreateAccountTask task = new CreateAccountTask(uname, pword, Registration_Type.Facebook);
        AccountPassed = false;
        lock (m_controller.m_backgroundTasks)
        {
            m_controller.m_backgroundTasks.Enqueue(task);
        }
    }

    /// <summary>
    /// Alpha is clamped at a minimum of 0.1, so the panel never fades out completely through this
    /// method.
    /// </summary>
    public void SetFadeVal(float currentFade)
    {
        if (currentFade < 0.1f)
        {
            currentFade = 0.1f;
        }

        if (m_fadingPanel != null)
        {
            m_fadingPanel.alpha = currentFade;
        }
    }

    /// <summary>
    /// Always reports full opacity, whatever SetFadeVal last applied.
    /// </summary>
    public float GetFadeVal()
    {
        return 1f;
    }

    public void DestroySelf()
    {
        // Static credentials are cleared along with the page so the next instance starts empty.
        Destroy(gameObject);
        Username = string.Empty;
        Password = string.Empty;
    }

    public MainMenu.SIGNIN_PAGES GetPageType()
    {
        return MainMenu.SIGNIN_PAGES.RegisterAccount;
    }

    public void finishedTransition()
    {
    }

    public void enableCameras(bool enable)
    {
    }

    /// <summary>
    /// The Android back key behaves exactly like the on-screen back button.
    /// </summary>
    public void androidBackButton()
    {
        GoBack();
    }
}
