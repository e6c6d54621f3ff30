/*
 * Reset-password page of the main menu. It collects a username and an email, sends a reset request
 * through the network manager, and polls the command status each frame until the server accepts or
 * rejects it. On acceptance it moves to the main menu. It also acts as a menu sub-page, taking
 * part in fade transitions and back navigation.
 */
using UnityEngine;
using System;


class ResetPassword : MonoBehaviour, UIMainMenuSubPage, IButtonHandler
{
	/// <summary>
	/// The values actually sent with the request. They are cleared in Start and set from the input
	/// strings only when both fields are filled.
	/// </summary>
	internal static string m_email = string.Empty;
	internal static string m_username = string.Empty;
	internal static string m_emailString = string.Empty;	//Strings to store the text from the email text box when the user puts it in.
	internal static string m_usernameString = string.Empty;	//Strings to store the text from the username text box when the user puts it in.
	
	private CController m_controller;
	
	private UIMainMenu m_mainMenu;
	private GameObject m_pnlMain = null;
	private UIPanel m_fadingPanel = null;

	private GameObject m_btnBack = null;
	private GameObject m_btnPassword = null;
	private GameObject m_txtEmail =null;
	private GameObject m_txtUsername = null;
	
	private bool m_awaitingApproval;
	
	void  Start (){
		CUtilities.SetUpButtonManager(this);
		
		try {
			m_controller = GameObject.Find("ControllerObject").GetComponent<CController>();
			m_mainMenu = GameObject.Find("UIMainMenu").GetComponent<UIMainMenu>();
			if(m_mainMenu != null) {
				// Registers the page with the menu so the menu can drive its transitions.
				m_mainMenu.SubpageOpened(this);
			}
		}
		catch(System.Exception) {
		}
		
		m_email     = string.Empty;
		m_username  = string.Empty;
		
		m_pnlMain = GameObject.Find("UIResetPasswordPanel");
		
		// store this panel so that we can use it for fading in/out
		m_fadingPanel = m_pnlMain.GetComponent<UIPanel>();
		
		if (m_fadingPanel != null){
			// Starts nearly transparent; 0.1 matches the minimum that SetFadeVal allows.
			m_fadingPanel.alpha = 0.1f;
		}
		m_btnBack = CUtilities.RecursiveFind(this.gameObject, "btn_back");
		m_btnPassword = GameObject.Find("btn_password");
		m_txtEmail = GameObject.Find("txtEmail");
		m_txtUsername = GameObject.Find("txtUsername");

		Resize();
	}
	
	void Update () {
		
		// Polls only while a request is pending. A rejection just clears the flag, leaving the
		// page open so the user can try again.
		if(m_awaitingApproval) {
			Assets.Engine.Enums.NetworkCommandStatus networkStatus = m_controller.m_networkManager.m_currentCommandStatus;
			if(networkStatus == Assets.Engine.Enums.NetworkCommandStatus.Accepted) {
				m_awaitingApproval = false;
				m_mainMenu.SetNextPage(Assets.Engine.Enums.MainMenu.SIGNIN_PAGES.MainMenu);
			}
			else if(networkStatus == Assets.Engine.Enums.NetworkCommandStatus.Rejected) {
				m_awaitingApproval = false;
			}
		}
		
	}
	
	void Resize() {
		SetScaling();
	}
	
	void SetScaling() {
		
		CController.resizeObject(m_pnlMain);
		
	}
	
	void resetPassword() {
		
		// Builds a reset action carrying only the username and email, hands it to the network
		// manager, and flags Update to watch for the result.
		CAccountOptionsAction newOptionsAction = new CAccountOptionsAction(m_controller, CAccountOptionsAction.ACCOUNT_ACTION.AA_RESET_PASSWORD, m_username, null, null, m_email);
		m_controller.m_networkManager.SetAccountAction(newOptionsAction);

		m_controller.m_networkManager.PrepareToChangeAccountOptions();
		m_awaitingApproval = true;
	}

	
	#region IButtonHandler Members
	public GameObject ButtonContainingObject { get { return this.gameObject; } }
	
	public void ButtonPressed(GameObject button) {
	
		if(button == m_btnBack) {
			GoBack();
		} else if(button == m_btnPassword){
			// The email is checked first; because of &&, the username is read only when the email
			// is non-empty. Nothing is sent unless both fields have text.
			if(OnSubmitEmail() && OnSubmitUsername()){
			m_username = m_usernameString;
			m_email = m_emailString;
			resetPassword();
			}
		}
	}
	#endregion	//IButtonHandler Members
	
	#region UIMainMenuSubPage Members
	
	public void SetFadeVal(float currentFade) {
		
		// fix of pants for solving fading erorr
		// if fade too small, ui becomes unable to handle events
		if (currentFade < 0.1f)
		{
			currentFade = 0.1f;
		}
		
		if (m_fadingPanel != null){
			m_fadingPanel.alpha = currentFade;
		}
	}
	
	public void DestroySelf() {
		Destroy(gameObject);
	}
	
	public Assets.Engine.Enums.MainMenu.SIGNIN_PAGES GetPageType() { return Assets.Engine.Enums.MainMenu.SIGNIN_PAGES.ResetPassword; }
	
	public float GetFadeVal() {
		if (m_fadingPanel != null){
			return m_fadingPanel.alpha;
		}
		else {
			// Without a panel, the page reports itself as fully visible.
			return 1.0f;
		}
	}
	
	public void finishedTransition() {
		// all work is complete and we don't need any idle cpu! yay!
	}
	#endregion	//UIMainMenuSubPage Members
	
	#region AndroidHardwareAssistant Members
	
	public void enableCameras(bool enable) {
		// the controller always enables the camera or disables them
	}
	
	public void androidBackButton() {
		GoBack();
	}
	
	#endregion	//AndroidHardwareAssistant members

	
	bool OnSubmitEmail()
	{
		// Empty text returns false and leaves the stored string unchanged.
		string  text = m_txtEmail.GetComponent<UIInput>().value;
		
		if (0 == text.Length)
		{
			return false;
		}
		m_emailString = text;
		return true;
	}
	bool OnSubmitUsername()
	{
		string  text = m_txtUsername.GetComponent<UIInput>().value;
		
		if (0 == text.Length)
		{
			return false;
		}
		m_usernameString = text;

		return true;
	}
	void GoBack() {
		// Returns to whichever options page came before: sign-in options if that was the previous
		// page, otherwise main menu options.
		if(m_mainMenu.m_previousOptionsPage == Assets.Engine.Enums.MainMenu.SIGNIN_PAGES.SignInOptions) {
			m_mainMenu.SetNextPage(Assets.Engine.Enums.MainMenu.SIGNIN_PAGES.SignInOptions);
		} else {
			m_mainMenu.SetNextPage(Assets.Engine.Enums.MainMenu.SIGNIN_PAGES.MainMenuOptions);
		}
	}
}
