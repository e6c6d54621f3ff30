using System;
using UnityEngine;
using Assets.Engine.Enums;
using Assets.Engine.Enums.MainMenu;

/// <summary>
/// The page that registers or changes the account's e-mail address (prefab UIRegisterEmail, opened
/// as RegisterEmail or ChangeEmail). The address goes to the server as an account-options action.
/// </summary>
internal class RegisterEmail : MonoBehaviour, UIMainMenuSubPage, IButtonHandler
{
    private CController m_controller;
    private UIMainMenu m_mainMenu;
    private UIPanel m_pnlMain;
    private GameObject m_btnBack;
    private GameObject m_btnSend;
    private GameObject m_txtEmail;
    private SIGNIN_PAGES m_pageType = SIGNIN_PAGES.RegisterEmail;
    private bool m_awaitingApproval;

    private void Start()
    {
        CUtilities.SetUpButtonManager(this);

        this.m_controller = GameObject.Find("ControllerObject").GetComponent<CController>();
        this.m_mainMenu = GameObject.Find("UIMainMenu").GetComponent<UIMainMenu>();
        this.m_pageType = this.m_mainMenu.GetCurrentPageType();
        // The page asked for after a registration is open now; later sign-ins go on as usual.
        this.m_controller.m_openRegisterEmailAfter = false;

        this.m_pnlMain = CUtilities.RecursiveFind(this.gameObject, "UIRegisterEmailPanel").GetComponent<UIPanel>();
        this.m_pnlMain.alpha = .1f;
        this.m_btnBack = CUtilities.RecursiveFind(this.gameObject, "btn_back");
        this.m_btnSend = CUtilities.RecursiveFind(this.gameObject, "btn_email");
        this.m_txtEmail = CUtilities.RecursiveFind(this.gameObject, "txtEmail");
        this.m_mainMenu.SubpageOpened(this);

        CController.resizeObject(this.m_pnlMain.gameObject);
    }

    /// <summary>
    /// An accepted address returns to the account options, which then offer to change it; a
    /// refusal leaves the page open for another try.
    /// </summary>
    private void Update()
    {
        if (this.m_awaitingApproval)
        {
            NetworkCommandStatus status = this.m_controller.m_networkManager.m_currentCommandStatus;
            if (status == NetworkCommandStatus.Accepted)
            {
                this.m_awaitingApproval = false;
                this.GoBack();
            }
            else if (status == NetworkCommandStatus.Rejected)
            {
                this.m_awaitingApproval = false;
            }
        }
    }

    private void SendEmail()
    {
        String email = this.m_txtEmail.GetComponent<UIInput>().value.Trim();
        if (email.Length <= 0)
        {
            this.m_controller.CreateAlert("Empty field", "Please enter your e-mail address.");
            return;
        }

        CAccountOptionsAction accAction = new CAccountOptionsAction(this.m_controller, CAccountOptionsAction.ACCOUNT_ACTION.AA_REGISTER_EMAIL, this.m_controller.m_settings.GetLastLoginUserName(), null, null, email);
        this.m_controller.m_networkManager.SetAccountAction(accAction);
        this.m_controller.m_networkManager.PrepareToChangeAccountOptions();
        this.m_awaitingApproval = true;
    }

    private void GoBack()
    {
        this.m_mainMenu.SetNextPage(SIGNIN_PAGES.AccountOptions);
    }

    public GameObject ButtonContainingObject
    {
        get
        {
            return this.gameObject;
        }
    }

    public void ButtonPressed(GameObject button)
    {
        if (button == this.m_btnBack)
        {
            this.GoBack();
        }
        else if (button == this.m_btnSend)
        {
            this.SendEmail();
        }
    }

    public void SetFadeVal(float currentFade)
    {
        // As on the sibling pages, the panel never fades below 0.1, so it still takes touches.
        this.m_pnlMain.alpha = Math.Max(currentFade, .1f);
    }

    public float GetFadeVal()
    {
        return this.m_pnlMain.alpha;
    }

    public void DestroySelf()
    {
        Destroy(this.gameObject);
    }

    public SIGNIN_PAGES GetPageType()
    {
        return this.m_pageType;
    }

    public void finishedTransition()
    {
    }

    public void enableCameras(bool enable)
    {
    }

    public void androidBackButton()
    {
        this.GoBack();
    }
}
