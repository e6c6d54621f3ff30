/*
 * Screen for the Facebook and Twitter options. Awake finds the controller through the
 * GameController object, caches child objects by name, scales them, loads the saved toggle states
 * and shows the Facebook panel. Each frame, Update polls the Refresh of the network currently
 * shown and rebuilds the panel through setMenuView when data has changed. The first Update also
 * enables the camera and tells the game the screen has finished loading. Presses arrive through
 * IButtonHandler.ButtonPressed, which matches the pressed object against the cached ones; login
 * and logout act on whichever network currScreen names.
 */
using UnityEngine;

/*
UI Items
	Facebook
		Post
		Like
		
	Twitter
		Tweet
		
*/
internal class CUI_SocialNetwork : MonoBehaviour, IButtonHandler 
{
	#region Variables
	
	private Camera m_socialNetworkCamera;
	
	private GameObject m_btnBack;
	private GameObject m_btnLogin;
	private GameObject m_btnLogout;
	private GameObject m_chkFacebook;
	private GameObject m_chkTwitter;
	
	private GameObject m_menuTwitter;
	private GameObject m_menuFacebook;
	private GameObject m_menuButtons;
	private GameObject m_chkPostFacebook;
	private GameObject m_chkTweetTwitter;
	
	private GameObject m_loggedInFacebook;
	private GameObject m_loggedInTwitter;
	
	private GameObject m_btnLike;
	private GameObject m_btnPost;
	private GameObject m_btnViewFacebook;
	
	private GameObject m_btnTweet;
	private GameObject m_btnFollow;
	
	private GameObject m_txtTwitterInputObject;
	private UIInput m_txtTweetEntry;

	/// <summary>
	/// Decides which controller Login, Logout and the Update polling use.
	/// </summary>
	private SOCIAL_NETWORK_MENU currScreen;
	
	private CGame m_game;
    private CController m_controller;

    private bool m_bFirstUpdate = true;

    /// <summary>
    /// Cached sign-in states, refreshed in Update only while the matching tab is shown; setMenuView
    /// reads these rather than the controllers.
    /// </summary>
    private bool bTwitterLoggedIn;
    private bool bFacebookLoggedIn;
	
	#endregion
	
	#region Button Events

	/// <summary>
	/// The first chain handles back and the tab toggles. The second chain is separate, but a tab
	/// object matches none of its branches, so each press triggers one action.
	/// </summary>
	void IButtonHandler.ButtonPressed(GameObject button)
    {
		if(button == m_btnBack)
        {
			m_game.setNextScreen(CGame.GameScreen.Game);
		}
		else if(button == m_chkFacebook)
		{
			setMenuView(SOCIAL_NETWORK_MENU.Facebook);
		}
		else if(button == m_chkTwitter)
		{
			setMenuView(SOCIAL_NETWORK_MENU.Twitter);
		}
		
		if(button == m_btnLogin)
		{
			// Any tab other than Facebook is treated as Twitter here.
			if(currScreen == SOCIAL_NETWORK_MENU.Facebook)
			{
				if(m_controller.m_facebookSettings != null)
				{
					m_controller.m_facebookSettings.Login();
				}
				else
				{
					m_controller.CreateAlert("Facebook isn't currently available.", "Please check back later.");
				}
			}
			else
			{
				if(m_controller.m_twitterController != null)
				{
					m_controller.m_twitterController.Login();
				}
				else
				{
					m_controller.CreateAlert("Twitter isn't currently available.", "Please check back later.");
				}
			}
		}
		else if(button == m_btnLogout)
		{
			if(currScreen == SOCIAL_NETWORK_MENU.Facebook)
			{
				m_controller.m_facebookSettings.Logout();
			}
			else
			{
				m_controller.m_twitterController.Logout();
			}
		}
		else if(button == m_btnPost)
		{
			m_controller.m_facebookSettings.OpenPost();
		}
		else if(button == m_btnLike)
		{
			Application.OpenURL("http://www.facebook.com/examplegame");
		}
		else if(button == m_btnViewFacebook)
		{
			Application.OpenURL("http://www.facebook.com/examplegame");
		}
		else if(button == m_btnFollow)
		{
			m_controller.m_twitterController.followCH();
		}
		else if(button == m_btnTweet)
		{
			// Shows the input, clears it and focuses it; the text is sent by OnSubmitTweet, which
			// Awake registered on onSubmit.
			m_txtTwitterInputObject.SetActive(true);
			m_txtTweetEntry.value = string.Empty;
			
			m_txtTweetEntry.isSelected = true;
		}
		else if(button == m_chkPostFacebook)
		{
			// The toggle value is stored in settings whether or not Facebook is available.
			if(m_controller.m_facebookSettings != null)
            {
				m_controller.m_facebookSettings.SetPostLevel(m_chkPostFacebook.GetComponent<UIToggle>().value);
                m_controller.GetSettings().SetFacebookPostLevel(m_chkPostFacebook.GetComponent<UIToggle>().value);
			}
            else
            {
                m_controller.GetSettings().SetFacebookPostLevel(m_chkPostFacebook.GetComponent<UIToggle>().value);
            }
		}
		else if(button == m_chkTweetTwitter)
		{
			m_controller.m_settings.SetTweetLevel(m_chkTweetTwitter.GetComponent<UIToggle>().value);
		}
	}

	GameObject IButtonHandler.ButtonContainingObject
	{
		get { return gameObject; }
	}
	
	#endregion

	#region Unity Methods
	
	/// <summary>
	/// If the lookup throws, the error is logged and m_controller stays null, which Update checks
	/// before polling. The child lookups must run before resize and setMenuView, which use the
	/// cached objects.
	/// </summary>
	void Awake()
	{
		try
		{
			m_game = GameObject.Find("GameController").GetComponent<CGame>();
            m_game.m_UI_SocialNetworkPage = this;
            m_controller = m_game.m_controller;
		}
		catch(System.Exception e)
		{
			CUtilities.logDebug(e.Message + e.StackTrace);
		}
		
		CUtilities.SetUpButtonManager(this);
		
		m_socialNetworkCamera = CUtilities.RecursiveFind(this.gameObject, "SocialNetworkCamera").GetComponent<Camera>();
		
		m_btnBack = CUtilities.RecursiveFind(this.gameObject, "btnBack");
		m_btnLogin = CUtilities.RecursiveFind(this.gameObject, "btnLogin");
		m_btnLogout = CUtilities.RecursiveFind(this.gameObject, "btnLogout");
		m_chkFacebook = CUtilities.RecursiveFind(this.gameObject, "chkFacebook");
		m_chkTwitter  = CUtilities.RecursiveFind(this.gameObject, "chkTwitter");
		
		m_txtTwitterInputObject = CUtilities.RecursiveFind(this.gameObject, "txtTwitterInput");
		m_txtTweetEntry = m_txtTwitterInputObject.GetComponent<UIInput>();

		// Submitting the input field calls OnSubmitTweet.
		m_txtTweetEntry.onSubmit.Add(new EventDelegate(OnSubmitTweet));
		
		m_menuFacebook = CUtilities.RecursiveFind(this.gameObject, "pnlMenuFacebook");
		m_chkPostFacebook = CUtilities.RecursiveFind(this.gameObject, "chkPostFacebook");
		m_loggedInFacebook = CUtilities.RecursiveFind(this.gameObject, "LoggedInFacebook");
		
		m_btnPost = CUtilities.RecursiveFind(this.gameObject, "btnPost");
		m_btnLike = CUtilities.RecursiveFind(this.gameObject, "btnLike");
		m_btnViewFacebook = CUtilities.RecursiveFind(this.gameObject, "btnViewFacebook");
		
		m_menuTwitter = CUtilities.RecursiveFind(this.gameObject, "pnlMenuTwitter");
		m_chkTweetTwitter = CUtilities.RecursiveFind(this.gameObject, "chkTweetTwitter");
		m_loggedInTwitter = CUtilities.RecursiveFind(this.gameObject, "LoggedInTwitter");
		
		m_btnFollow = CUtilities.RecursiveFind(this.gameObject, "btnFollow");
		m_btnTweet = CUtilities.RecursiveFind(this.gameObject, "btnTweet");
		
		resize();
		// Hidden after resize so it is only shown once the Tweet button is pressed.
		m_txtTwitterInputObject.SetActive(false);
		
		// set up previous settings
        loadPrevSettings();

		// The screen always opens on the Facebook tab.
		setMenuView(SOCIAL_NETWORK_MENU.Facebook);
	}

    private void EnableCameras()
    {
        m_socialNetworkCamera.enabled = true;
    }
    
    // Update is called once per frame
    void Update () 
	{
        if(m_controller != null)
        {
            bool forceUpdate = false;

            if(currScreen == SOCIAL_NETWORK_MENU.Facebook)
			{
                if (m_controller.m_facebookSettings != null)
                {
                    // Refresh returns true once after the controller records new data, so the
                    // panel is rebuilt only then rather than every frame.
                    forceUpdate = m_controller.m_facebookSettings.Refresh();

                    bFacebookLoggedIn = m_controller.m_facebookSettings.GetSignedIn();
                }
			}
			else if(currScreen == SOCIAL_NETWORK_MENU.Twitter)
			{
                if (m_controller.m_twitterController != null)
                {
                    forceUpdate = m_controller.m_twitterController.Refresh();

                    bTwitterLoggedIn = m_controller.m_twitterController.GetSignedIn();
                }
			}
			if(forceUpdate)
			{
				setMenuView(currScreen);
			}
        }

        // Runs once, after Awake has cached everything, so the camera comes on and the game is
        // told the screen has loaded.
        if(m_bFirstUpdate)
        {
            m_bFirstUpdate = false;
            EnableCameras();
            this.m_game.screenFinishedLoading(CGame.GameScreen.SocialNetworking);
        }
	}
	
	#endregion

	#region Utility Methods

	/// <summary>
	/// Buttons are scaled by CController.resizeObject, and labels by multiplying each axis by
	/// m_uiScaling; for example, a scale of 1,1,1 with m_uiScaling 1.5 becomes 1.5,1.5,1.5. Calling
	/// this a second time would compound the scale.
	/// </summary>
	private void resize()
	{
		CController.resizeObject(this.m_btnLogin);
		CController.resizeObject(this.m_btnLogout);
		CController.resizeObject(this.m_btnBack);
		CController.resizeObject(this.m_chkFacebook);
		CController.resizeObject(this.m_chkTwitter);
		CController.resizeObject(this.m_chkPostFacebook);
		CController.resizeObject(this.m_btnLike);
		CController.resizeObject(this.m_btnPost);
		CController.resizeObject(this.m_btnViewFacebook);
		CController.resizeObject(this.m_chkTweetTwitter);
		CController.resizeObject(this.m_btnTweet);
		CController.resizeObject(this.m_btnFollow);
		CController.resizeObject(this.m_txtTwitterInputObject);
		
		UILabel lblLevelChanges = this.m_menuFacebook.transform.Find("lblLevelChanges").GetComponent<UILabel>();
        lblLevelChanges.transform.localScale = new Vector3(lblLevelChanges.transform.localScale.x * CController.m_uiScaling, lblLevelChanges.transform.localScale.y * CController.m_uiScaling, lblLevelChanges.transform.localScale.z * CController.m_uiScaling);
		
		UILabel lblOptions = this.m_menuFacebook.transform.Find("lblOptions").GetComponent<UILabel>();
        lblOptions.transform.localScale = new Vector3(lblOptions.transform.localScale.x * CController.m_uiScaling, lblOptions.transform.localScale.y * CController.m_uiScaling, lblOptions.transform.localScale.z * CController.m_uiScaling);
		
		UILabel lblPlat = this.m_menuFacebook.transform.Find("lblPlat").GetComponent<UILabel>();
        lblPlat.transform.localScale = new Vector3(lblPlat.transform.localScale.x * CController.m_uiScaling, lblPlat.transform.localScale.y * CController.m_uiScaling, lblPlat.transform.localScale.z * CController.m_uiScaling);
		
		UILabel lblFacebookAccount = this.m_loggedInFacebook.transform.Find("lblFacebookAccount").GetComponent<UILabel>();
        lblFacebookAccount.transform.localScale = new Vector3(lblFacebookAccount.transform.localScale.x * CController.m_uiScaling, lblFacebookAccount.transform.localScale.y * CController.m_uiScaling, lblFacebookAccount.transform.localScale.z * CController.m_uiScaling);


		UILabel lblLevelChangesTwitter = this.m_menuTwitter.transform.Find("lblLevelChanges").GetComponent<UILabel>();
        lblLevelChangesTwitter.transform.localScale = new Vector3(lblLevelChangesTwitter.transform.localScale.x * CController.m_uiScaling, lblLevelChangesTwitter.transform.localScale.y * CController.m_uiScaling, lblLevelChangesTwitter.transform.localScale.z * CController.m_uiScaling);
		
		UILabel lblOptionsTwitter = this.m_menuTwitter.transform.Find("lblOptions").GetComponent<UILabel>();
        lblOptionsTwitter.transform.localScale = new Vector3(lblOptionsTwitter.transform.localScale.x * CController.m_uiScaling, lblOptionsTwitter.transform.localScale.y * CController.m_uiScaling, lblOptionsTwitter.transform.localScale.z * CController.m_uiScaling);
		
		UILabel lblPlatTwitter = this.m_menuTwitter.transform.Find("lblPlat").gameObject.GetComponent<UILabel>();
        lblPlatTwitter.transform.localScale = new Vector3(lblPlatTwitter.transform.localScale.x * CController.m_uiScaling, lblPlatTwitter.transform.localScale.y * CController.m_uiScaling, lblPlatTwitter.transform.localScale.z * CController.m_uiScaling);
		
		UILabel lblTwitterAccount = this.m_loggedInTwitter.transform.Find("lblTwitterAccount").GetComponent<UILabel>();
        lblTwitterAccount.transform.localScale = new Vector3(lblTwitterAccount.transform.localScale.x * CController.m_uiScaling, lblTwitterAccount.transform.localScale.y * CController.m_uiScaling, lblTwitterAccount.transform.localScale.z * CController.m_uiScaling);
	}
	
	/// <summary>
	/// Copies the stored post and tweet preferences into the two toggles; saveSettings copies them
	/// back the other way.
	/// </summary>
	internal void loadPrevSettings()
	{
		findToggle(this.m_chkPostFacebook).value = m_controller.m_settings.GetFacebookPostLevel();

        findToggle(this.m_chkTweetTwitter).value = m_controller.m_settings.GetTweetLevel();
	}
	
	internal void saveSettings()
	{
		m_controller.m_settings.SetFacebookPostLevel(findToggle(this.m_chkPostFacebook).value);
		m_controller.m_settings.SetTweetLevel(findToggle(this.m_chkTweetTwitter).value);
	}
	
	internal UIToggle findToggle(GameObject obj)
	{
		return obj.GetComponent<UIToggle>();
	}
	
	/// <summary>
	/// Posts the entered text as a user tweet with level -1, then hides the input.
	/// </summary>
	internal void OnSubmitTweet()
	{
        m_controller.m_twitterController.postTweet(m_txtTweetEntry.value, SOCIAL_NETWORKING_POST_TYPE.SNPT_USER, -1);
        m_txtTwitterInputObject.SetActive(false);
	}
	
	/// <summary>
	/// Shows one network's panel and unchecks the other tab's toggle. The cached sign-in flag then
	/// chooses between the login and logout buttons and the account label. Facebook also swaps Like
	/// and View based on the like flag, and Twitter hides Follow when the user already follows.
	/// </summary>
	internal void setMenuView(SOCIAL_NETWORK_MENU menuChoice)
	{
		switch(menuChoice)
		{
			case SOCIAL_NETWORK_MENU.Facebook:
				m_chkTwitter.GetComponent<UIToggle>().value = false;	
				currScreen = SOCIAL_NETWORK_MENU.Facebook;
				CUtilities.SetActiveRecursively(m_menuFacebook, true);
				CUtilities.SetActiveRecursively(m_menuTwitter, false);
				
				if(bFacebookLoggedIn)
				{
					CUtilities.SetActiveRecursively(m_loggedInFacebook, true);
					CUtilities.SetActiveRecursively(m_btnLogout, true);
					CUtilities.SetActiveRecursively(m_btnLogin, false);
					
					// GameObject.Find only returns active objects, so this lookup depends on the
					// account panel having been activated just above.
					GameObject.Find("lblFacebookAccount").GetComponent<UILabel>().text = "Currently logged\ninto Facebook as\n" + m_controller.m_facebookSettings.GetName();
					
					if(m_controller.m_facebookSettings.GetLikesOnFacebook())
					{
						CUtilities.SetActiveRecursively(m_btnViewFacebook, true);
						CUtilities.SetActiveRecursively(m_btnLike, false);
					}
					else
					{
						CUtilities.SetActiveRecursively(m_btnViewFacebook, false);
						CUtilities.SetActiveRecursively(m_btnLike, true);
					}
				}
				else
				{
					CUtilities.SetActiveRecursively(m_loggedInFacebook, false);
					CUtilities.SetActiveRecursively(m_btnLogout, false);
					CUtilities.SetActiveRecursively(m_btnLogin, true);
				}
			break;
			
			case SOCIAL_NETWORK_MENU.Twitter:
				m_chkFacebook.GetComponent<UIToggle>().value = false;
				currScreen = SOCIAL_NETWORK_MENU.Twitter;				
				CUtilities.SetActiveRecursively(m_menuFacebook, false);
				CUtilities.SetActiveRecursively(m_menuTwitter, true);
				// Any tweet being entered is hidden whenever the Twitter panel is rebuilt,
				// including rebuilds triggered by Update.
				CUtilities.SetActiveRecursively(m_txtTwitterInputObject, false);
				
				if(bTwitterLoggedIn)
				{
					CUtilities.SetActiveRecursively(m_loggedInTwitter, true);
					CUtilities.SetActiveRecursively(m_btnLogout, true);
					CUtilities.SetActiveRecursively(m_btnLogin, false);
					
					if(m_controller.m_twitterController.GetFollowingOnTwitter())
					{
						m_btnFollow.SetActive(false);
					}
					else
					{
						m_btnFollow.SetActive(true);
					}
					
					GameObject.Find("lblTwitterAccount").GetComponent<UILabel>().text = "Currently logged\ninto Twitter as\n" + m_controller.m_twitterController.GetUserName();
				}
				else
				{
					CUtilities.SetActiveRecursively(m_loggedInTwitter, false);
					CUtilities.SetActiveRecursively(m_btnLogout, false);
					CUtilities.SetActiveRecursively(m_btnLogin, true);
				}
			break;
		}
	}
	#endregion
}
