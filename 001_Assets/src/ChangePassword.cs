/*
 * A main-menu subpage that validates old, new and confirm password inputs and submits a
 * change-password account action through the network manager. Start registers with the menu, finds
 * the controller and UI objects by name, and clears the static password fields. Pressing change
 * validates the inputs, copies them into the statics and sets m_awaitingApproval. Update then
 * polls the network manager's command status each frame: Accepted moves to character select and
 * destroys the page, while Failed only clears the flag so the user can retry. The fade and
 * transition methods fulfil UIMainMenuSubPage.
 */
using System;
using UnityEngine;
using Assets.Engine.Enums;

/// <summary>
/// Provides a panel that allows the user to change their password.
/// </summary>
internal class ChangePassword : MonoBehaviour, UIMainMenuSubPage, IButtonHandler
{
    // Instance fields.
    internal static string m_oldPassword = string.Empty;
    /// <summary>
    /// Static, so the values are shared across instances and outlive the page. The *String fields
    /// hold validated input, and m_oldPassword and m_newPassword are what RegisterPassword sends.
    /// </summary>
    internal static string m_newPassword = string.Empty;
    internal static string m_confirmPassword = string.Empty;
    internal static string m_oldPasswordString = string.Empty;
    internal static string m_newPasswordString = string.Empty;
    private CController m_controller;
    private UIMainMenu m_mainMenu;
    private UIPanel m_pnlMain;
    private GameObject m_btnBack;
    private GameObject m_btnRegister;
    private GameObject m_txtOldPass;
    private GameObject m_txtNewPass;
    private GameObject m_txtConfirmPass;
    private GameObject m_chkHidePassword;
    /// <summary>
    /// True from submission until the network status becomes Accepted or Failed.
    /// </summary>
    private bool m_awaitingApproval;


    private void Start()
    {
        CUtilities.SetUpButtonManager(this);

        // If a lookup fails, the exception is swallowed and the field stays null. A null menu
        // skips SubpageOpened here but makes GoBack throw later.
        try
        {
            this.m_mainMenu = GameObject.Find("UIMainMenu").GetComponent<UIMainMenu>();
            if (this.m_mainMenu != null)
            {
                this.m_mainMenu.SubpageOpened(this);
            }

            this.m_controller = GameObject.Find("ControllerObject").GetComponent<CController>();
        }
        catch (System.Exception)
        {
            
        }

        // Cleared because the static values would otherwise carry over from an earlier page
        // instance.
        m_oldPassword = string.Empty;
        m_newPassword = string.Empty;
        m_confirmPassword = string.Empty;

        // The panel and back button are searched for only under this object; the other controls
        // are found by global name.
        this.m_pnlMain = CUtilities.RecursiveFind(this.gameObject, "Panel").GetComponent<UIPanel>();
        this.m_chkHidePassword = GameObject.Find("chkHidePassword");
        if (this.m_pnlMain != null)
        {
            // Starts at the same 0.1 floor that SetFadeVal enforces, ready to fade in.
            this.m_pnlMain.alpha = .1f;
        }

        this.m_btnBack = CUtilities.RecursiveFind(this.gameObject, "btn_back");
        this.m_btnRegister = GameObject.Find("btn_change");
        this.m_txtOldPass = GameObject.Find("txtCurrentPass");
        this.m_txtNewPass = GameObject.Find("txtNewPass");
        this.m_txtConfirmPass = GameObject.Find("txtConfirmPass");

        this.Resize();
    }

    private void Update()
    {
        if (this.m_awaitingApproval)
        {
            // Any status other than Accepted or Failed leaves the flag set, so polling continues
            // on later frames.
            Assets.Engine.Enums.NetworkCommandStatus status = this.m_controller.m_networkManager.m_currentCommandStatus;
            if (status == Assets.Engine.Enums.NetworkCommandStatus.Accepted)
            {
                this.m_awaitingApproval = false;
                this.m_mainMenu.SetNextPage(Assets.Engine.Enums.MainMenu.SIGNIN_PAGES.CharacterSelect);
                Destroy(this.gameObject);
            }
            else if (status == NetworkCommandStatus.Failed)
            {
                this.m_awaitingApproval = false;
            }
        }
    }

    private void Resize()
    {
        this.SetScaling();
    }

    private void SetScaling()
    {
        CController.resizeObject(this.m_pnlMain.gameObject);
    }

    /// <summary>
    /// Sends the password to the server to attempt to register it.
    /// </summary>
    private void RegisterPassword()
    {
        // The action is stored before the prepare call, and the flag is set last so Update starts
        // polling on the next frame.
        CAccountOptionsAction accAction = new CAccountOptionsAction(this.m_controller, CAccountOptionsAction.ACCOUNT_ACTION.AA_CHANGE_PASSWORD, string.Empty, m_oldPassword, m_newPassword, null);

        this.m_controller.m_networkManager.SetAccountAction(accAction);
        this.m_controller.m_networkManager.PrepareToChangeAccountOptions();
        this.m_awaitingApproval = true;
    }

    private bool OnSubmitOldPassword()
    {
        // Only the length is checked, so a password made only of spaces passes.
        String oldPassword = this.m_txtOldPass.GetComponent<UIInput>().value;

        if (oldPassword.Length <= 0)
        {
            this.m_controller.CreateAlert("Empty field", "Your old password must be entered.");
            return false;
        }

        m_oldPasswordString = oldPassword;
        return true;
    }

    /// <summary>
    /// Both fields must be non-empty and equal. For example, new "abc" with an empty confirm field
    /// shows "Please confirm your new password" and returns false.
    /// </summary>
    private bool OnSubmitNewPassword()
    {
        String newPassword = this.m_txtNewPass.GetComponent<UIInput>().value;
        String confirmedPassword = this.m_txtConfirmPass.GetComponent<UIInput>().value;

        bool newpasschar = false;
        bool confpasschar = false;

        if (newPassword.Length > 0)
            newpasschar = true;
        else
            newpasschar = false;

        if (confirmedPassword.Length > 0)
            confpasschar = true;
        else
            confpasschar = false;

        if (newpasschar && confpasschar)
        {
            if (newPassword == confirmedPassword)
            {
                m_newPasswordString = newPassword;
                return true;
            }

            this.m_controller.CreateAlert("Passwords do not match", String.Empty);
            return false;
        }

        if (!newpasschar && !confpasschar)
            m_controller.CreateAlert("Empty fields detected", "Please enter a new password and confirm it");
        else if (!confpasschar)
            m_controller.CreateAlert("Empty field detected", "Please confirm your new password");
        else if (!newpasschar)
            m_controller.CreateAlert("Empty field detected", "Please make enter a new password");

        return false;
    }

    private void GoBack()
    {
        // Sends the menu back to AccountOptions without sending anything.
        this.m_mainMenu.SetNextPage(Assets.Engine.Enums.MainMenu.SIGNIN_PAGES.AccountOptions);
    }

    #region Properties
    public GameObject ButtonContainingObject
    {
        get
        {
            return this.gameObject;
        }
    }
    #endregion

    #region Button Events
    /// <summary>
    /// Buttons are matched against the GameObjects cached in Start. For change, the new-password
    /// check runs only if the old one passes, so an empty old password shows only its own alert.
    /// </summary>
    public void ButtonPressed(GameObject button)
    {
        CUtilities.logDebug("Button Pressed");
        if (button == m_btnBack)
        {
            this.GoBack();
        }
        else if (button == this.m_chkHidePassword)
		{
			if(m_chkHidePassword.GetComponent<UIToggle>().value)
			{
				m_txtOldPass.GetComponent<UIInput>().inputType = UIInput.InputType.Password;
				m_txtNewPass.GetComponent<UIInput>().inputType = UIInput.InputType.Password;
				m_txtConfirmPass.GetComponent<UIInput>().inputType = UIInput.InputType.Password;
				// Force a "refreeh" to update the password display.
				m_txtOldPass.GetComponent<UIInput>().isSelected = true;
			}
			else
			{
				m_txtOldPass.GetComponent<UIInput>().inputType = UIInput.InputType.Standard;
				m_txtNewPass.GetComponent<UIInput>().inputType = UIInput.InputType.Standard;
				m_txtConfirmPass.GetComponent<UIInput>().inputType = UIInput.InputType.Standard;
				// Force a "refreeh" to update the password display.
				m_txtOldPass.GetComponent<UIInput>().isSelected = true;
			}
		}
        else if ((button == m_btnRegister) && (this.OnSubmitOldPassword() && this.OnSubmitNewPassword()))
        {
            // Copies the validated strings into the fields RegisterPassword reads.
            m_newPassword = m_newPasswordString;
            m_oldPassword = m_oldPasswordString;
            this.RegisterPassword();
        }
    }
    #endregion

    #region Public Functions
    /// <summary>
    /// Fades the panel using the supplied value, creating a "faded in"
    /// effect.
    /// </summary>
    /// <param name="currentFade"></param>
    public void SetFadeVal(float currentFade)
    {
        // Only a lower bound is applied, so the panel never goes fully transparent; values above 1
        // pass through unchanged.
        if (currentFade < .1f)
        {
            currentFade = .1f;
        }

        if (this.m_pnlMain != null)
        {
            this.m_pnlMain.alpha = currentFade;
        }
    }

    /// <summary>
    /// Destroys this panel in the next frame.
    /// </summary>
    public void DestroySelf()
    {
        Destroy(this.gameObject);
    }

    /// <summary>
    /// Gets the current fade value.
    /// </summary>
    /// <returns></returns>
    public float GetFadeVal()
    {
        // Reports 1.0 when there is no panel, so the page reads as fully faded in.
        if (this.m_pnlMain != null)
        {
            return this.m_pnlMain.alpha;
        }

        return 1.0f;
    }

    public Assets.Engine.Enums.MainMenu.SIGNIN_PAGES GetPageType()
    {
        return Assets.Engine.Enums.MainMenu.SIGNIN_PAGES.ChangePassword;
    }

    /// <summary>
    /// Called when the transition to this page is complete.
    /// </summary>
    public void finishedTransition()
    {
    }

    /// <summary>
    /// Toggles the in-world cameras.
    /// </summary>
    /// <param name="enable">True if the cameras should be enabled.</param>
    public void enableCameras(bool enable)
    {
    }

    /// <summary>
    /// Indicates that the Android back button has been pressed.
    /// </summary>
    public void androidBackButton()
    {
        // Acts the same as the back button.
        this.GoBack();
    }

    #endregion
}
