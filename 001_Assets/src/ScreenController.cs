using Assets.Engine.Enums;
using Assets.Engine.Enums.MainMenu;
using UnityEngine;

/// <summary>
/// Moves the controller between its screens: the main menu and its pages, the loading overlay
/// and the game.
/// </summary>
internal class ScreenController
{
	private const string MAIN_MENU_PREFAB = "prefabs/pages/UIMainMenu";

	private readonly CController m_controller;

	internal ScreenController(CController controller)
	{
		m_controller = controller;
	}

	/// <summary>
	/// Builds the main menu once the menu scene is in; the menu opens the page the controller
	/// asked for.
	/// </summary>
	public void LoadMainMenu()
	{
		m_controller.LoadMainMenuRequired = false;
		if (m_controller.UiMainMenu != null)
		{
			return;
		}
		GameObject prefab = (GameObject)Resources.Load(MAIN_MENU_PREFAB);
		if (prefab == null)
		{
			CUtilities.logDebug("main menu prefab missing");
			return;
		}
		GameObject menu = (GameObject)GameObject.Instantiate(prefab);
		menu.name = "UIMainMenu";
	}

	public void RemoveLoadingScreen()
	{
		m_controller.DestroyLoadingScreenRequired = false;
		ControllerLoadingScreen loadingScreen = m_controller.ControllerLoadingScreen;
		if (loadingScreen == null)
		{
			return;
		}
		if (m_controller.OverlayManager != null)
		{
			m_controller.OverlayManager.RemoveMember(loadingScreen);
		}
		loadingScreen.Destroy();
		m_controller.ControllerLoadingScreen = null;
	}

	/// <summary>
	/// The loading overlay shows the patch progress.
	/// </summary>
	public void SetupUnpackingScreen()
	{
		if (m_controller.ControllerLoadingScreen != null)
		{
			m_controller.ControllerLoadingScreen.setLoadingScreenMode(ControllerLoadingScreen.LoadingScreenMode.Unpacking);
		}
	}

	public void StartCharacterCreate()
	{
		m_controller.startMenuPage(SIGNIN_PAGES.CharacterCreate);
	}

	public void StartCharacterSelect()
	{
		m_controller.startMenuPage(SIGNIN_PAGES.CharacterSelect);
	}

	public void StartRegisterAccount()
	{
		m_controller.startMenuPage(SIGNIN_PAGES.RegisterAccount);
	}

	public void StartRegisterEmail()
	{
		m_controller.m_openRegisterEmail = false;
		m_controller.startMenuPage(SIGNIN_PAGES.RegisterEmail);
	}

	/// <summary>
	/// A new game load starts from the first loading stage; the controller's update does the rest.
	/// </summary>
	public void StartNormalGame()
	{
		m_controller.Loaded = false;
		m_controller.LoadingProgress = 0;
		m_controller.LoadingStage = LOADING_STATE.LOADING_STATE_STARTED;
	}
}
