/*
 * Shows the world list as a page of buttons and keeps it current. Start registers the page with
 * the controller, asks the network manager to discover worlds and builds the buttons. Each
 * discovery reply updates one world's state and rebuilds every button. A world button maps back to
 * its CWorldData through m_worldButtons, which ShowWorlds refills. Choosing a world stores it as
 * the current world and returns to the main menu.
 */
using System.Collections.Generic;
using Assets.Engine.Enums;
using Assets.Engine.Enums.MainMenu;
using Lidgren.Network;
using UnityEngine;

/// <summary>
/// The world select page: one button per world of the world list, showing its state (as its server
/// answers discovery) and the account's characters there. Choosing a world remembers it and, when
/// the connection waits for a world, signs in to it with the pending post-connect action.
/// </summary>
internal class CUI_WorldSelect : MonoBehaviour, UIMainMenuSubPage, IButtonHandler
{
	private const float ROW_HEIGHT = 40f;

	private CController m_controller;
	private UIMainMenu m_mainMenu;
	private UIPanel m_fadingPanel;
	private GameObject m_btnBack;
	private GameObject m_pnlWorlds;
	/// <summary>
	/// Maps each button object to the world it shows. ButtonPressed looks clicks up here, and
	/// ShowWorlds destroys and refills it on every rebuild.
	/// </summary>
	private readonly Dictionary<GameObject, CWorldData> m_worldButtons = new Dictionary<GameObject, CWorldData>();

	void Start()
	{
		try
		{
			m_controller = GameObject.Find("ControllerObject").GetComponent<CController>();
			// OnDestroy clears this link only while it still points at this page.
			m_controller.m_worldSelect = this;
			m_controller.m_networkManager.DiscoverWorlds();
			m_mainMenu = GameObject.Find("UIMainMenu").GetComponent<UIMainMenu>();
			if (m_mainMenu != null)
			{
				m_mainMenu.SubpageOpened(this);
			}
		}
		catch (System.Exception)
		{
		}

		GameObject pnlMain = CUtilities.RecursiveFind(gameObject, "UIWorldSelectPanel");
		if (pnlMain != null)
		{
			m_fadingPanel = pnlMain.GetComponent<UIPanel>();
			CController.resizeObject(pnlMain);
		}
		if (m_fadingPanel != null)
		{
			// The page starts nearly transparent; 0.1 is also the lowest alpha that SetFadeVal
			// allows.
			m_fadingPanel.alpha = 0.1f;
		}
		m_btnBack = CUtilities.RecursiveFind(gameObject, "btnBack");
		m_pnlWorlds = CUtilities.RecursiveFind(gameObject, "pnlWorlds");

		// Wires the back button and any other clickable child already present. The world buttons
		// made by ShowWorlds are wired there through SetUpNewButtons, whose remove-then-add keeps
		// a rewired button from reporting twice.
		CUtilities.SetUpButtonManager(this);
		ShowWorlds();
	}

	/// <summary>
	/// A world server answering discovery reports its state: world id (VI), state (byte,
	/// CWorldData.StatusCode) and whether it takes logins (byte, 0 or 1).
	/// </summary>
	internal void DiscoveryReturned(NetIncomingMessage msg)
	{
		// The fields must be read in this order. A reply for a world that is not in the list is
		// ignored.
		int worldID = msg.ReadVariableInt32();
		CWorldData.StatusCode status = (CWorldData.StatusCode)msg.ReadByte();
		bool loginAvailable = msg.ReadByte() != 0;
		CWorldData world = FindWorld(worldID);
		if (world != null)
		{
			world.SetStatus(status, loginAvailable);
			ShowWorlds();
		}
	}

	private CWorldData FindWorld(int worldID)
	{
		List<CWorldData> worlds = m_controller.m_networkManager.m_worldList;
		for (int i = 0; i < worlds.Count; i++)
		{
			if (worlds[i].GetWorldID() == worldID)
			{
				return worlds[i];
			}
		}
		return null;
	}

	private void ShowWorlds()
	{
		if (m_pnlWorlds == null || m_controller == null || m_controller.m_networkManager == null)
		{
			return;
		}
		// Unity's Destroy takes effect at the end of the frame, so the keys can still be walked
		// here before Clear.
		foreach (GameObject button in m_worldButtons.Keys)
		{
			Destroy(button);
		}
		m_worldButtons.Clear();

		List<CWorldData> worlds = m_controller.m_networkManager.m_worldList;
		List<GameObject> buttons = new List<GameObject>();
		int row = 0;
		for (int i = 0; i < worlds.Count; i++)
		{
			CWorldData world = worlds[i];
			// Blocked worlds get no button and take no row, so the rows stay packed. For example,
			// the third shown world sits at y = -2 * 40 = -80.
			if (world.GetBlocked())
			{
				continue;
			}
			GameObject button = new GameObject("btnWorld" + world.GetWorldID());
			button.transform.parent = m_pnlWorlds.transform;
			button.layer = m_pnlWorlds.layer;
			button.transform.localScale = Vector3.one;
			button.transform.localPosition = new Vector3(0f, -row * ROW_HEIGHT, 0f);
			// The collider lets the label receive clicks.
			button.AddComponent<BoxCollider>();
			UILabel label = button.AddComponent<UILabel>();
			label.text = world.GetName() + " - " + world.GetStatusCode() + " (" + world.m_numCharacters + "/" + world.m_numMaxCharacters + ")";
			m_worldButtons.Add(button, world);
			buttons.Add(button);
			row++;
		}
		CUtilities.SetUpNewButtons(this, buttons);
	}

	private void SelectWorld(CWorldData world)
	{
		NetworkManager network = m_controller.m_networkManager;
		m_controller.m_settings.SetLastSelectedWorldID(world.GetWorldID());
		network.m_currentWorld = world;
		// Only a connection that is waiting for a world goes on to sign in, using the action it
		// was waiting to run. Otherwise the choice is only remembered.
		if (network.m_connectionstage == NetworkConnectionStatus.CS_NeedWorldSelect)
		{
			network.PrepareConnection(network.m_PostConnectAction);
			network.SetConnectionState(NetworkConnectionStatus.CS_OpeningPorts);
		}
		m_mainMenu.SetNextPage(SIGNIN_PAGES.MainMenu);
	}

	#region IButtonHandler Members
	public GameObject ButtonContainingObject { get { return gameObject; } }

	public void ButtonPressed(GameObject button)
	{
		CWorldData world;
		// A button that is neither the back button nor a world button is ignored.
		if (button == m_btnBack)
		{
			GoBack();
		}
		else if (m_worldButtons.TryGetValue(button, out world))
		{
			SelectWorld(world);
		}
	}
	#endregion

	private void GoBack()
	{
		m_mainMenu.SetNextPage(SIGNIN_PAGES.MainMenu);
	}

	void OnDestroy()
	{
		// Clears the link only if it still points here, so a newer page's registration is kept.
		if (m_controller != null && m_controller.m_worldSelect == this)
		{
			m_controller.m_worldSelect = null;
		}
	}

	#region UIMainMenuSubPage Members
	public void SetFadeVal(float currentFade)
	{
		// For example, 0.05 becomes 0.1, so the page never fades out completely.
		if (currentFade < 0.1f)
		{
			currentFade = 0.1f;
		}
		if (m_fadingPanel != null)
		{
			m_fadingPanel.alpha = currentFade;
		}
	}

	public float GetFadeVal()
	{
		if (m_fadingPanel != null)
		{
			return m_fadingPanel.alpha;
		}
		// Without a panel, the page counts as fully shown.
		return 1.0f;
	}

	public void DestroySelf()
	{
		Destroy(gameObject);
	}

	public SIGNIN_PAGES GetPageType()
	{
		return SIGNIN_PAGES.WorldSelect;
	}

	public void finishedTransition()
	{
	}

	public void enableCameras(bool enable)
	{
	}

	public void androidBackButton()
	{
		GoBack();
	}
	#endregion
}
