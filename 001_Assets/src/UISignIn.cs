/*
 * Drives the sign-in sub-page of the main menu. Start looks up its buttons, inputs and panel by
 * name, registers with UIMainMenu, hides the panel and prefills the fields from saved settings.
 * Button presses arrive through IButtonHandler; signing in first checks that both fields are
 * filled, raising an alert otherwise. Login then stores the user name, password, login type and
 * remember flag in settings, resets the network stage and asks the network manager to connect. The
 * menu drives the page through UIMainMenuSubPage, fading it by panel alpha and destroying it on
 * request.
 */
using UnityEngine;
using System;
using Assets.Engine.Enums;
using MainMenu = Assets.Engine.Enums.MainMenu;

public class UISignIn : MonoBehaviour, UIMainMenuSubPage, IButtonHandler
{
	private GameObject		m_btnBack;
	private GameObject		m_btnOptions;
	private GameObject		m_btnSignIn;
	private GameObject		m_btnSignInFacebook;
	private GameObject		m_imgTitle;
	
	private GameObject		m_inptUsername;
	private GameObject		m_inptPassword;
	private GameObject		m_chkRemember;
	private GameObject		m_pnlMain;

	private UIPanel			m_fadingPanel;
	private CController		m_controller;
	private UIMainMenu 		m_mainMenu;
	
	GameObject IButtonHandler.ButtonContainingObject {
		get { return gameObject; }
	}
	/// <summary>
	/// Compares the pressed object against references cached in Start, so Start must have run;
	/// presses that match none of them are ignored.
	/// </summary>
	void IButtonHandler.ButtonPressed(GameObject button)
	{
		if(button == m_btnBack)
		{
			GoBack();
		}
		else if(button == m_btnOptions)
		{
			m_mainMenu.SetNextPage(MainMenu.SIGNIN_PAGES.SignInOptions);
		}
		else if(button == m_btnSignIn)
		{
			string name = m_inptUsername.GetComponent<UIInput>().value;
			string pass = m_inptPassword.GetComponent<UIInput>().value;

			// Empty-field checks run before any network work; each missing-field case has its own
			// message, and the two cases with an empty password also store that empty password in
			// settings.
			if(name.Length == 0 && pass.Length == 0)
			{
				m_controller.CreateAlert("Sign in failed", "Please enter your username and password.");
				m_controller.m_settings.SetLastLoginPassword(pass);
			}
			else if(name.Length == 0)
			{
				m_controller.CreateAlert("Sign in failed", "Please enter your username and try again.");
			}
			else if(pass.Length == 0)
			{
				m_controller.CreateAlert("Sign in failed", "Please enter your password and try again.");
				m_controller.m_settings.SetLastLoginPassword(pass);
			}
			else
			{
				Login(POST_CONNECT_ACTION.PCON_ACT_LOGIN);
			}
		}
	}
	
	void Start () 
	{
		CUtilities.SetUpButtonManager(this);
		
		m_btnBack = CUtilities.RecursiveFind(gameObject, "btnBack");		
		m_btnOptions = CUtilities.RecursiveFind(gameObject, "btnOptions");
		m_btnSignIn = CUtilities.RecursiveFind(gameObject, "btnSignIn");
		m_imgTitle = CUtilities.RecursiveFind(gameObject, "imgTitle");
		m_pnlMain = CUtilities.RecursiveFind(gameObject, "UISignInPanel");

		m_fadingPanel = m_pnlMain.GetComponent<UIPanel>();
		// The remember checkbox is found by a scene-wide GameObject.Find, while the other controls
		// are searched under this object.
		m_chkRemember = GameObject.Find("chkRememberPassword");
		m_inptUsername = CUtilities.RecursiveFind(gameObject, "inptUsername");
		m_inptPassword = CUtilities.RecursiveFind(gameObject, "inptPassword");

		// If UIMainMenu or ControllerObject is absent, Find returns null and GetComponent throws;
		// the catch leaves the fields null and the settings block below is skipped.
		try
		{
			m_mainMenu = GameObject.Find("UIMainMenu").GetComponent<UIMainMenu>();
			m_controller = GameObject.Find("ControllerObject").GetComponent<CController>();

			if(m_mainMenu != null)
			{
				m_mainMenu.SubpageOpened(this);	
			}
		}
		catch (System.Exception)
		{
			//means this is a subpage somewhere else, don't treat it otherwise
		}

		resize();

		// The page starts fully transparent until SetFadeVal raises the alpha.
		if(m_fadingPanel != null)
			m_fadingPanel.alpha = 0;

		if(m_controller != null)
		{
			// The user name is prefilled whenever one was saved; the password only when
			// save-password is on, which also ticks the checkbox.
			if(m_controller.m_settings.GetLastLoginUserName() != null)
				m_inptUsername.GetComponent<UIInput>().value = m_controller.m_settings.GetLastLoginUserName();
			
			if(m_controller.m_settings.GetSavePassword())
			{
				m_inptPassword.GetComponent<UIInput>().value = m_controller.m_settings.GetLastLoginPassword();
				m_chkRemember.GetComponent<UIToggle>().value = true;
			}
			else
			{
				m_chkRemember.GetComponent<UIToggle>().value = false;
			}
		}
	}
	
	private void Destroy() 
	{
		Destroy(gameObject);
	}
	
	private void resize()
	{
		CController.resizeObject(m_pnlMain);
	}
	
	private void GoBack()
	{
		m_mainMenu.SetNextPage(MainMenu.SIGNIN_PAGES.MainMenu);
	}
	
	private void Login(POST_CONNECT_ACTION postConnectionAction)
	{
		// The user name is lower-cased with the invariant culture before it is saved and used; the
		// password is kept exactly as typed.
		string userName = m_inptUsername.GetComponent<UIInput>().value.ToLowerInvariant();
		string password = m_inptPassword.GetComponent<UIInput>().value;

		CUtilities.logDebug("main menu login");
		m_controller.m_settings.SetLastLoginUserName(userName);
		m_controller.m_settings.SetLastLoginPassword(password);
		m_controller.m_settings.SetLastLoginType(0);
		// The stage is reset to CS_NotStarted before PrepareConnection so the network manager
		// starts from a fresh stage.
		m_controller.m_networkManager.m_connectionstage = NetworkConnectionStatus.CS_NotStarted;
		
		m_controller.m_settings.SetSavePassword(m_chkRemember.GetComponent<UIToggle>().value);
		m_controller.m_networkManager.PrepareConnection(postConnectionAction);
	}
	
	// UIMainMenuSubPage Interface Implementation

	public void SetFadeVal(float currentFade)
	{
		if(m_fadingPanel != null)
			m_fadingPanel.alpha = currentFade;
	}
	
	public float GetFadeVal()
	{
		// Without a panel the page reports itself fully visible.
		if(m_fadingPanel != null)
			return m_fadingPanel.alpha;
		else
			return 1.0f;
	}
	
	public void DestroySelf()
	{
		// The private Destroy takes no arguments, so its inner call with gameObject goes to
		// Unity's Object.Destroy.
		Destroy();
	}
	
	public MainMenu.SIGNIN_PAGES GetPageType()
	{
		return MainMenu.SIGNIN_PAGES.SignIn;
	}
	
	public void finishedTransition()
	{
	}
	
	public void enableCameras(bool enable)
	{
	}
	
	public void androidBackButton()
	{
		// The Android back button behaves like the Back button.
		GoBack();
	}

}
