/*
 * Handles a few game events, prepares loaded zone geometry, and drives the switch between the game
 * world and its full-screen pages. Zone setup covers static batching of optional prefabs, shader
 * swaps, key-light and shadow flags, collider layers, and gathering enabled renderers into lists
 * or the render quad tree. A screen change is two-phase: setNextScreen records the target and
 * starts a fade-in. gotoNextScreen then waits out the fade, leaves the active screen, enters the
 * next one by instantiating and naming a page prefab, and fades out. unloadPreviousScreen destroys
 * the page of m_previousScreen, found by the names given at creation or through the stored m_UI_*
 * references.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Lidgren.Network;

partial class CGame : MonoBehaviour, IGameEventListener
{
	/// <summary>
	/// Returns true for the event types handled here and false for all others.
	/// </summary>
	public bool HandleGameEvent (IGameEvent evt)
	{
		switch (evt.EventType) {
		case GameEventType.CharacterCollision:
			// Collisions are throttled: a hit only registers while m_timeBetweenPositionUpdates is
			// above 0.2, and it is then set to exactly 0.2. For example, 0.5 triggers HitCollision
			// and drops to 0.2, so a second collision at 0.2 is skipped, because the test is
			// strictly greater.
			if( m_timeBetweenPositionUpdates > 0.2f )
			{
				ThePlayer.HitCollision();
				m_timeBetweenPositionUpdates = 0.2f;
			}
			return true;
		
		case GameEventType.ZoneMessageLoadingCheck:
			// Loading completes only once both the mob and player queues are empty. Otherwise the
			// event is still reported as handled but changes nothing, so the check must be raised
			// again later.
			if( m_mobsToLoad.Count == 0 && m_playersToLoad.Count == 0 )
			{
				if( m_controller.m_ControllerLoadingScreen != null )
				{
					m_controller.DestroyLoadingScreenRequired = true;
				}
				
				ZoneLoadingComplete = true;
			}
			return true;
		
		case GameEventType.ChatTextSizeSettingChanged:
			GameHUD.m_SwitchHud.m_playerToPlayerConversation.resizeChat();
			return true;
		
		case GameEventType.ChatColorSettingChanged:
			GameHUD.m_SwitchHud.m_playerToPlayerConversation.UpdateChatColors();
			return true;
		
		case GameEventType.ChatChannelSettingChanged:
			GameHUD.m_SwitchHud.m_playerToPlayerConversation.UpdateChatChannelPrefs();
			return true;
		
		default:
			return false;
		}
	}

	/// <summary>
	/// If the resource is missing, nothing happens. The prefab asset is turned 180 degrees and
	/// flagged static before it is copied, so the copy inherits those settings. The asset is then
	/// turned back by -180 so it is left in its starting orientation, and only the copy is
	/// static-batched.
	/// </summary>
	private static void LoadOptionalGeometry( string resourceName )
	{
		GameObject obj = Resources.Load( resourceName ) as GameObject;
		
		if( obj != null )
		{
			obj.transform.Rotate(Vector3.up,180);
			// I loved how flat and clean the unity side was, so I will rotate the model here instead. Since the loop was already here, I use it in case 
			// the prefab also has large slabs of static geometry, that should NOT be moving...
			for( int i = 0; i<obj.transform.childCount; i++ )
			{
				Transform child = obj.transform.GetChild(i);
				child.gameObject.isStatic = true;
				child.renderer.castShadows = false;
			}
			
			obj.isStatic = true;
			UnityEngine.Object gameObjectCopy = UnityEngine.Object.Instantiate(obj);
			obj.transform.Rotate(Vector3.up,-180);
			StaticBatchingUtility.Combine(gameObjectCopy as GameObject);
		}
	}

	private void replaceShaders()
	{
		// Every material whose shader is named "Custom/LM Shadows" gets plain diffuse, or its
		// mobile variant on mobile. "Custom/Vegetation" gets the two-sided cutout shader. Once a
		// material has been swapped to diffuse, its name no longer matches the second test, so the
		// two replacements never chain.
		Shader smoothDiff = Shader.Find("Diffuse");
		Shader diffAlpha = Shader.Find("Custom/Transparent-Cutout-Diffuse-2-Sided");
		if(CUtilities.isMobile())
		{
			smoothDiff = Shader.Find("Mobile/Diffuse");
		}
		else
		{
			smoothDiff = Shader.Find("Diffuse");
		}
		Renderer[] renderers = m_ZoneRoot.GetComponentsInChildren<Renderer>();
		
		for(int i = 0; i<renderers.Length; i++)
		{
			for(int j = 0; j<renderers[i].materials.Length; j++)
			{
				if(renderers[i].materials[j].shader.name == "Custom/LM Shadows")
				{
					renderers[i].materials[j].shader = smoothDiff;
				}
				if(renderers[i].materials[j].shader.name == "Custom/Vegetation")
				{
					renderers[i].materials[j].shader = diffAlpha;
				}
			}
		}
	}
	
	/// <summary>
	/// Each object tagged KeyLight is wrapped in a LightConfig and appended to m_lights, so a
	/// second call would add duplicates.
	/// </summary>
	private void scanForLights()
	{
		GameObject[] lightHolders = GameObject.FindGameObjectsWithTag("KeyLight");
		
		for(int i = 0; i<lightHolders.Length; i++)
		{
			m_lights.Add(new LightConfig(lightHolders[i]));
			//This removes the shadow buffer edge on the normal light.
			lightHolders[i].light.shadows = LightShadows.None;
		}
		
		// The directional light is dimmed to 0.01 rather than switched off, and only when at least
		// one key light was found.
		if(m_lights.Count>0)
		{
			//This make sure shadows are still working while inactive
			m_DirectionalLight.intensity = 0.01f;
		}
	}
	
	private void removeCharacterInspectionLayerFromZoneLights()
	{
		// 1 << 17 is 0x20000; inverting it gives a mask of every layer except 17. That mask is
		// written to every Light in the scene, replacing whatever culling mask each light had.
		int layerMask = 1 << 17;
		layerMask = ~layerMask;
		Light[] lights = FindObjectsOfType<Light>();
		for (int i = 0; i < lights.Length; ++i)
		{
			lights[i].cullingMask = layerMask;
		}		
	}
	
	/// <summary>
	/// Tags map to flags: Shadows_N_Y receives but does not cast, Shadows_Y_Y casts and receives,
	/// and any other tag (including untagged) does neither.
	/// </summary>
	public void scanForShadowCasters( GameObject root )
	{
		Renderer[] renderers = root.GetComponentsInChildren<Renderer>();
		
		for(int i = 0; i<renderers.Length; i++)
		{
			if(renderers[i].gameObject.tag == "Shadows_N_Y")
			{
				renderers[i].castShadows = false;
				renderers[i].receiveShadows = true;
			}
			else if(renderers[i].gameObject.tag == "Shadows_Y_Y")
			{
				renderers[i].castShadows = true;
				renderers[i].receiveShadows = true;
			}
			else
			{
				renderers[i].castShadows = false;
				renderers[i].receiveShadows = false;
			}
		}
	}

	/// <summary>
	/// Mesh colliders and triggers are left untouched. Other colliders whose names start with "-"
	/// go to layer 15 and keep colliding with the camera holder; the rest go to layer 19 and ignore
	/// the camera holder's collider.
	/// </summary>
	private void scanColliders(GameObject parentObject)
	{
		Collider[] cols = parentObject.GetComponentsInChildren<Collider>();
		
		foreach(Collider col in cols)
		{
			if(col.GetType() != typeof(MeshCollider) && !col.isTrigger)
			{
				if(!col.name.StartsWith("-"))
				{
					col.gameObject.layer = 19;   //  Used for the "spider" check. 
					Physics.IgnoreCollision(m_gameCameraHolder.collider, col);  //  The first person bug fix.
				}
				else
				{
					col.gameObject.layer = 15;   //  Used for the "spider" check. 
				}
			}
		}
	}
	
	/// <summary>
	/// Looks up the root by name; if it is not found, the list is left unchanged. Only renderers
	/// enabled at call time are wrapped, each with the shared shader manager, the detail flag and
	/// the fade range, and appended to the caller's list.
	/// </summary>
	private void findRenderChildren(List<RenderChild> childList, string rootObjectName, float fadeRange, bool isDetail)
	{
		GameObject activeObject = (GameObject)GameObject.Find(rootObjectName);
		
		if(activeObject != null)
		{
			Renderer[] renderArray = activeObject.GetComponentsInChildren<Renderer>();
			for(int i = 0; i<renderArray.Length; i++)
			{
				if(renderArray[i].enabled)
				{
					childList.Add( new RenderChild(m_controller.m_shaderManager, renderArray[i].gameObject, isDetail, fadeRange) );
				}
			}
		}
	}
	/// <summary>
	/// Same filtering as findRenderChildren, but each RenderChild goes straight into
	/// m_rootRenderQuadTree instead of a list. The extra braces only form a block.
	/// </summary>
	private void addToRenderQuadTree(string rootObjectName, float fadeRange, bool isDetail)
	{
		GameObject activeObject = (GameObject)GameObject.Find(rootObjectName);
		
		if(activeObject != null)
		{
			Renderer[] renderArray = activeObject.GetComponentsInChildren<Renderer>();
			{
				for(int i = 0; i<renderArray.Length; i++)
				{
					if(renderArray[i].enabled)
					{
						m_rootRenderQuadTree.insertObject(new RenderChild(m_controller.m_shaderManager, renderArray[i].gameObject, isDetail, fadeRange));
					}
				}
			}
		}
	}
	private void SetTimeAtLastServerPositionCorrection(double newVal)
	{
		m_timeAtLastServerPositionCorrection = newVal;
	}
	
	internal double GetTimeAtLastServerPositionCorrection()
	{
		return m_timeAtLastServerPositionCorrection;
	}
	
	public void detailLoaded( UnityEngine.Object obj )
	{
		// The instance is kept in m_DetailASEs so it stays reachable after loading.
		GameObject spawnedDetailAse = (GameObject)UnityEngine.Object.Instantiate(obj);
		m_DetailASEs.Add( spawnedDetailAse );
	}
	
	public void buildingsLoaded( UnityEngine.Object obj )
	{
        m_BuildingsBinaryASE = (GameObject)UnityEngine.Object.Instantiate(obj);
        // The root is turned 180 degrees while the buildings are parented, then turned back.
        // Parenting keeps the world rotation, so the buildings' local rotation absorbs the -180.
        // Once the root returns to 0, they end up turned 180 degrees about Y from how they were
        // instantiated. This matches the turn in LoadOptionalGeometry.
        m_ZoneObjectsRoot.transform.localEulerAngles = new Vector3(0, 180, 0);
        m_BuildingsBinaryASE.transform.parent = m_ZoneObjectsRoot.transform;
        m_ZoneObjectsRoot.transform.localEulerAngles = new Vector3(0, 0, 0);
        
		// [uv scrolling] need to find any special materials throughout the scene
		m_controller.FindAnimatedTextures(m_BuildingsBinaryASE);
	}
	
	internal void setZone( CZoneDesc zone )
	{
		m_currentZone = zone;
	}
	
	/// <summary>
	/// Only records the target and starts a 0.1 fade-in. The actual switch happens in
	/// gotoNextScreen once the fade has finished.
	/// </summary>
	internal void setNextScreen(GameScreen newScreen)
	{
		m_nextScreen = newScreen;
		GameHUD.m_SwitchHud.boFadeIn(0.1f);
	}
	
	internal void screenFinishedLoading(GameScreen newScreen)
	{
		// The newScreen argument is not read. Cameras are switched and the previous page unloaded,
		// while m_previousScreen still names it.
		enableCameras(false, true);
		unloadPreviousScreen();
		GameHUD.ChangeScreen(Assets.Main.HUD.GameHUD.HUDScreen.None);
		CleanupAssets();
	}
	
	internal void gotoNextScreen()
	{
		//Check Screen has finished fading in/out
		if(GameHUD.m_SwitchHud.isBOFading())
		{
			GameHUD.m_SwitchHud.boUpdate();
			return;
		}
		// With no pending change, only the navigation buttons are refreshed.
		if(m_activeScreen == m_nextScreen )
		{
			GameHUD.m_SwitchHud.CheckNavButtons();
			return; 
		}
		// This must be stored before m_activeScreen is overwritten, because unloadPreviousScreen
		// picks the page to destroy from it.
		m_previousScreen = m_activeScreen;
		
		CUtilities.logDebug("goto Screen " + m_nextScreen );
		
		// First switch: leave the old screen. Bank saves its inventory lists. Shop and TokenVendor
		// tell the network manager the player left the shop. Options applies any pending mob and
		// player setting changes, remembers the open menu page, and removes the listeners it added
		// on entry. Character and any screen not listed do nothing here.
		switch(m_activeScreen)
		{
		case GameScreen.Character:
			break;
		
		case GameScreen.Game:
            if (GameHUD != null)
            {
                GameHUD.EnableHudIfActive(false);
            }
            CleanupAssets();
			break;
		
		case GameScreen.Examine:
            GameHUD.m_SwitchHud.setChatSwitchMenuToActive(false);
			break;
		
		case GameScreen.Bank:
            GameHUD.m_SwitchHud.setChatSwitchMenuToActive(false);
            m_UI_Bank.SaveInventoryLists();
			break;

		
		case GameScreen.Shop:
            GameHUD.m_SwitchHud.setChatSwitchMenuToActive(false);
			m_controller.m_networkManager.PlayerIsInShop(false);
			break;

		case GameScreen.TokenVendor:
            GameHUD.m_SwitchHud.setChatSwitchMenuToActive(false);
			m_controller.m_networkManager.PlayerIsInShop(false);
			break;
		
		case GameScreen.Trade:
            GameHUD.m_SwitchHud.setChatSwitchMenuToActive(false);
			break;
        
		case GameScreen.Social:
            GameHUD.m_SwitchHud.setSwitchMenuToActive(false);
            break;
        
		case GameScreen.Options:
			if (m_UI_GameOptionsPage.m_bSettingAffectingMobsAndPlayers)
			{
				changedSettingsAffectingMobsAndPlayers();
			}
			m_controller.GetSettings().SetLastOptionsMenu(m_UI_GameOptionsPage.GetCurrentMenuPage());
			RemoveSettingEventListeners();
			break;

		case GameScreen.Inventory:
			m_UI_Inventory.LeavePage();
			break;

		case GameScreen.ItemShop:
            m_UI_ItemShop.LeavePage();
			break;
		}
		// From here on active equals next, so later calls fall into the navigation-button branch
		// until setNextScreen sets a new target.
		m_activeScreen = m_nextScreen;
		
        // Conversation is turned off on every switch and only turned back on when entering Game.
        if (ConversationHUD != null)
        {
            ConversationHUD.EnableConversationIfActive(false);
        }
        
		// Second switch: enter the new screen. Most cases load a page prefab, instantiate it, and
		// rename it so unloadPreviousScreen can find it by that name. If the prefab fails to load,
		// setNextScreen(Game) queues a return to the world and starts a new fade-in.
		switch(m_activeScreen)
		{
		case GameScreen.Game:				// The non-interface world
            if (ConversationHUD != null)
            {
                // The HUD is hidden while the conversation window is showing.
                if (ConversationHUD.bShowWindow)
                {
                    GameHUD.showHud(false);
                }
                ConversationHUD.EnableConversationIfActive(true);
            }
            if (GameHUD != null)
            {
                GameHUD.EnableHudIfActive(true);
                GameHUD.m_SwitchHud.setSwitchMenuToActive(false);
                GameHUD.groupDisplay.ShowPartyMemberHUDGroupIcons(true);
            }
            // Pages are destroyed here on return to Game; screenFinishedLoading also calls
            // unloadPreviousScreen.
            unloadPreviousScreen();
            
			enableCameras(true, true);
			break;
		
		case GameScreen.Inventory:
			GameHUD.m_SwitchHud.setSwitchMenuToActive(true);
            GameObject newInventoryPage = (GameObject)UnityEngine.Resources.Load("prefabs/pages/InventoryPage");
            if (newInventoryPage != null)
            {
                GameObject page = (GameObject)UnityEngine.Object.Instantiate(newInventoryPage);
                page.name = "InventoryPage";
            }
            else
            {
                setNextScreen(GameScreen.Game);
			}
			break;
		
		// Nothing is loaded; the screen only becomes active.
		case GameScreen.InventoryOptions:
			//NOT USED!!
			break;
		
		case GameScreen.Quest:
            // Quest also clears the HUD's own screen before loading its page.
            GameHUD.ChangeScreen(Assets.Main.HUD.GameHUD.HUDScreen.None);
			GameHUD.m_SwitchHud.setSwitchMenuToActive(true);
			GameObject newQuestPage = (GameObject)UnityEngine.Resources.Load("prefabGUIs/UI Root - Quests");
            if (newQuestPage != null)
            {
                GameObject page = (GameObject)UnityEngine.Object.Instantiate(newQuestPage);
				page.name = "QuestPage";
                CUtilities.logDebug("loading Quest Page by prefab");
			}
            else
            {
                setNextScreen(GameScreen.Game);
            }
            break;
            
        case GameScreen.Help:
			GameHUD.m_SwitchHud.setSwitchMenuToActive(true);
			GameObject newHelpPage = (GameObject)UnityEngine.Resources.Load("prefabs/pages/HelpPage");
            if (newHelpPage != null)
            {
                GameObject page = (GameObject)UnityEngine.Object.Instantiate(newHelpPage);
                page.name = "HelpPage";
            }
            else
            {
                setNextScreen(GameScreen.Game);
			}
			break;

		case GameScreen.Map:
            GameHUD.m_SwitchHud.setSwitchMenuToActive(true);
			GameObject tMapScreen = (GameObject)UnityEngine.Resources.Load("prefabs/pages/MapScreen");
            if (tMapScreen != null)
            {
                GameObject tNewMap = (GameObject)UnityEngine.Object.Instantiate(tMapScreen);
                tNewMap.name = "MapScreen";
            }
            else
            {
                setNextScreen(GameScreen.Game);
            }
			break;

		case GameScreen.Options:
			// Listeners are added before the page exists and are removed again when Options is
			// left in the first switch.
			AddSettingEventListeners();
			GameHUD.m_SwitchHud.setSwitchMenuToActive(true);
			GameObject newOptionsPage = (GameObject)UnityEngine.Resources.Load("prefabs/pages/GameOptionsPage");
            if (newOptionsPage != null)
            {
                GameObject page = (GameObject)UnityEngine.Object.Instantiate(newOptionsPage);
                page.name = "GameOptionsPage";
            }
            else
            {
                setNextScreen(GameScreen.Game);
			}
			break;
		
		case GameScreen.ItemShop:
			GameHUD.m_SwitchHud.setSwitchMenuToActive(true);
			GameObject tItemShop = (GameObject)UnityEngine.Resources.Load("prefabs/pages/UIItemShopPage");
			if(tItemShop != null)
			{
				GameObject tShopPage = (GameObject)UnityEngine.Object.Instantiate(tItemShop);
				// The new page is named "ItemShop"; unloadPreviousScreen tries "UIItemShopPage"
				// first and falls back to this name.
				tShopPage.name = "ItemShop";
			}
			else
			{
				setNextScreen(GameScreen.Game);
			}
			break;

		case GameScreen.Character:
			GameHUD.m_SwitchHud.setSwitchMenuToActive(true);
			GameHUD.m_SwitchHud.setNotifyShouldBeActive(false);
			GameObject newCharacterPage = (GameObject)UnityEngine.Resources.Load("prefabs/pages/StatsPage");
			if(newCharacterPage != null)
			{
				GameObject page = (GameObject)UnityEngine.Object.Instantiate(newCharacterPage);
				page.name = "StatsPage";
			}
			else
			{
				setNextScreen(GameScreen.Game);
			}
			break;
		
		case GameScreen.SkillTree:
			GameHUD.m_SwitchHud.setSwitchMenuToActive(true);
			GameHUD.m_SwitchHud.setNotifyShouldBeActive(false);
			GameObject newSkillsPage = (GameObject)UnityEngine.Resources.Load("prefabs/pages/SkillsPage");
			if(newSkillsPage != null)
			{
				GameObject page = (GameObject)UnityEngine.Object.Instantiate(newSkillsPage);
					page.name = "SkillsPage";
			}
			else
			{
				setNextScreen(GameScreen.Game);
			}
			break;
		
		case GameScreen.Shop:
			GameHUD.m_SwitchHud.setSwitchMenuToActive(true);
			GameObject shop = (GameObject)UnityEngine.Resources.Load("prefabs/pages/ShopPage");
			if(shop != null)
			{
				GameObject shopPage = (GameObject)UnityEngine.Object.Instantiate(shop);
				shopPage.name = "ShopPage";
			}
			else
			{
				setNextScreen(GameScreen.Game);
			}
			break;
			
		case GameScreen.TokenVendor:
			GameHUD.m_SwitchHud.setSwitchMenuToActive(true);
			GameObject tokenVendor = (GameObject)UnityEngine.Resources.Load("prefabs/pages/TokenVendorPage");
			if(tokenVendor != null)
			{
				GameObject tokenVendorPage = (GameObject)UnityEngine.Object.Instantiate(tokenVendor);
				tokenVendorPage.name = "TokenVendorPage";
			}
			else
			{
				setNextScreen(GameScreen.Game);
			}
			// The open vendor id is reset to -1 whether or not the page loaded.
			ConversationHUD.m_OpenTokenVendorID = -1;
			break;
		
		case GameScreen.Bank:
			GameHUD.m_SwitchHud.setSwitchMenuToActive(true);
			GameObject bank = (GameObject)UnityEngine.Resources.Load("prefabs/pages/BankPage");
			if(bank != null)
			{
				GameObject bankPage = (GameObject)UnityEngine.Object.Instantiate(bank);
				bankPage.name = "BankPage";
			}
			else
			{
				setNextScreen(GameScreen.Game);
			}
			break;

		case GameScreen.Trade:
			GameHUD.m_SwitchHud.setSwitchMenuToActive(false);
			GameHUD.m_SwitchHud.setChatSwitchMenuToActive(true);
			GameObject tradeScreen = (GameObject)UnityEngine.Resources.Load("prefabs/pages/TradePage");
			if(tradeScreen != null)
			{
				GameObject tTradePage = (GameObject)UnityEngine.Object.Instantiate(tradeScreen);
				tTradePage.name = "TradePage";
			}
			else
			{
				setNextScreen(GameScreen.Game);
			}
			break;

		case GameScreen.Abilities:
			GameHUD.m_SwitchHud.setSwitchMenuToActive(true);
			GameObject tQuestScreen = (GameObject)UnityEngine.Resources.Load("prefabs/pages/AbilityPage");
			if(tQuestScreen != null)
			{
				GameObject tQuestPage = (GameObject)UnityEngine.Object.Instantiate(tQuestScreen);
				tQuestPage.name = "AbilityPage";
			}
			else
			{
				setNextScreen(GameScreen.Game);
			}
			break;

		case GameScreen.Social:
			GameHUD.m_SwitchHud.setSwitchMenuToActive(true);
			GameObject tMenteeScreen = (GameObject)UnityEngine.Resources.Load("prefabs/pages/SocialPage");
			if(tMenteeScreen != null)
			{
				GameObject tMenteePage = (GameObject)UnityEngine.Object.Instantiate(tMenteeScreen);
				tMenteePage.name = "SocialPage";
			}
			else
			{
				setNextScreen(GameScreen.Game);
			}
			break;

		case GameScreen.SocialNetworking:
			GameHUD.m_SwitchHud.setSwitchMenuToActive(true);
			GameObject tMenteeNetworking = (GameObject)UnityEngine.Resources.Load("prefabs/pages/SocialNetworkPage");
			if(tMenteeNetworking != null)
			{
				GameObject tMenteeNetPage = (GameObject)UnityEngine.Object.Instantiate(tMenteeNetworking);
				tMenteeNetPage.name = "SocialNetworkPage";
			}
			else
			{
				setNextScreen(GameScreen.Game);
			}
			break;

		case GameScreen.Support:
			// Support and ComposeMail leave the switch menu as it was.
			GameObject tSupportPage = (GameObject)UnityEngine.Resources.Load("prefabs/pages/SupportRequest");
			if(tSupportPage != null)
			{
				GameObject tSupport = (GameObject)UnityEngine.Object.Instantiate(tSupportPage);
				tSupport.name = "SupportRequest";
			}
			else
			{
				setNextScreen(GameScreen.Game);
			}
			break;
		
		case GameScreen.Examine:
			GameHUD.m_SwitchHud.setChatSwitchMenuToActive(true);
			GameObject tHudExamineScreen = (GameObject)UnityEngine.Resources.Load("prefabs/pages/ExamineHUD");
			if(tHudExamineScreen != null)
			{
				GameObject tHudExaminePage = (GameObject)UnityEngine.Object.Instantiate(tHudExamineScreen);
				tHudExaminePage.name = "ExamineHUD";
			}
			else
			{
				setNextScreen(GameScreen.Game);
			}
			break;
		
		case GameScreen.ComposeMail:
			GameObject tMailCompose = (GameObject)UnityEngine.Resources.Load("prefabs/pages/UI_MailCompose");
			if(tMailCompose != null)
			{
				GameObject tMailPage = (GameObject)UnityEngine.Object.Instantiate(tMailCompose);
				tMailPage.name = "UI_MailCompose";
			}
			else
			{
				setNextScreen(GameScreen.Game);
			}
			break;
		
		case GameScreen.MailInbox:
			GameHUD.m_SwitchHud.setSwitchMenuToActive(true);
			GameObject tMailInbox = (GameObject)UnityEngine.Resources.Load("prefabs/pages/UI_MailInbox");
			if(tMailInbox != null)
			{
				GameObject tMailInboxPage = (GameObject)UnityEngine.Object.Instantiate(tMailInbox);
				tMailInboxPage.name = "UI_MailInbox";
			}
			else
			{
				setNextScreen(GameScreen.Game);
			}
			break;
		
		case GameScreen.OpenMail:
			GameHUD.m_SwitchHud.setSwitchMenuToActive(true);
			GameObject tMailOpen = (GameObject)UnityEngine.Resources.Load("prefabs/pages/UI_OpenMail");
			if(tMailOpen != null)
			{
				GameObject tMailOpenPage = (GameObject)UnityEngine.Object.Instantiate(tMailOpen);
				// The page is named "UI_MailOpen", but teardown goes through
				// m_UI_MailOpen.Destroy(), not a name lookup.
				tMailOpenPage.name = "UI_MailOpen";
			}
			else
			{
				setNextScreen(GameScreen.Game);
			}
			break;
		}
        
		// After each real switch, the tutorial re-checks what it needs, and then the 0.1 fade-out
		// starts.
		if( ThePlayer != null )
			ThePlayer.TutorialManager.RecheckRequired();
			
		
		GameHUD.m_SwitchHud.boFadeOut(0.1f);
	}
	
	internal Assets.Main.Tutorial.TutorialUIElementHolder GetTutorialImageHolderForScreen( GameScreen currentScreen )
	{
		// Only Game has a tutorial image holder; every other screen yields null, so callers must
		// handle null.
		Assets.Main.Tutorial.TutorialUIElementHolder destBag = null;
		
		switch(currentScreen)
		{
		case GameScreen.Game:
			destBag = GameHUD.TutorialImages;
			break;
		}
		return destBag;
	}
	
	private void unloadPreviousScreen()
	{
		// Each block requires both a live page reference and a matching m_previousScreen. The
		// screens tested are all different, so at most one block runs per call. If the reference
		// is already null, the page object is left in place.
		if(m_examineScreen != null && m_previousScreen == GameScreen.Examine )
		{
			UnityEngine.Object.Destroy(GameObject.Find("ExamineHUD"));
			m_examineScreen = null;
		}

		if(m_UI_Character != null && m_previousScreen == GameScreen.Character )
		{
			UnityEngine.Object.Destroy(GameObject.Find("StatsPage"));
			m_UI_Character = null;
		}
		
		if(m_UI_SkillsPage != null && m_previousScreen == GameScreen.SkillTree )
		{
			UnityEngine.Object.Destroy(GameObject.Find("SkillsPage"));
			// Object.Destroy takes effect at the end of the frame, so the HUD slots are sent while
			// the skills page object still exists.
			sendHudSlots();
			m_UI_SkillsPage = null;
		}
		
		
		if(m_UI_Inventory != null && m_previousScreen == GameScreen.Inventory )
		{
			// The inventory releases its own objects before its page root is destroyed.
			m_UI_Inventory.DestroyObjects();
			UnityEngine.Object.Destroy(GameObject.Find("InventoryPage"));
			m_UI_Inventory = null;
		}
		
		if(m_UI_HelpPage != null && m_previousScreen == GameScreen.Help )
		{
			UnityEngine.Object.Destroy(GameObject.Find("HelpPage"));
			m_UI_HelpPage = null;
		}
		
		if(m_UI_QuestPage != null && m_previousScreen == GameScreen.Quest )
		{
			//Destroy is here because of the issues from the game sending activate() and deactivate() to the parent...
			UnityEngine.Object.Destroy(m_UI_QuestPage.gameObject);
			m_UI_QuestPage = null;
		}

		if(m_UI_IG_SupportRequest != null && m_previousScreen == GameScreen.Support )
		{
			UnityEngine.Object.Destroy(GameObject.Find("SupportRequest"));
			m_UI_IG_SupportRequest = null;
		}
		
		if(m_UI_Abilities != null && m_previousScreen == GameScreen.Abilities )
		{
			UnityEngine.Object.Destroy(GameObject.Find("AbilityPage"));
			m_UI_Abilities = null;
		}
		
		if(m_UI_Map != null && m_previousScreen == GameScreen.Map )
		{
			m_UI_Map.Destroy();
			UnityEngine.Object.Destroy(GameObject.Find("MapScreen"));
			m_UI_Map = null;
		}

		if(m_UI_ItemShop != null && m_previousScreen == GameScreen.ItemShop)
		{
			// Checks the "UIItemShopPage" name first and otherwise destroys the page by the
			// "ItemShop" name given in gotoNextScreen.
			if(GameObject.Find("UIItemShopPage") != null) //NEW
			{
				UnityEngine.Object.Destroy(GameObject.Find("UIItemShopPage"));
			}
			else //OLD
			{
				UnityEngine.Object.Destroy(GameObject.Find("ItemShop"));
			}
			m_UI_ItemShop = null;
		}
		
		if(m_UI_Social != null && m_previousScreen == GameScreen.Social )
		{
			m_UI_Social.Destroy();
			if(GameObject.Find("SocialPage") != null)
			{
				UnityEngine.Object.Destroy(GameObject.Find("SocialPage"));
			}
			m_UI_Social = null;
		}
		
		
		if(m_UI_GameOptionsPage != null && m_previousScreen == GameScreen.Options )
		{
			// Leaving Options clears the sound-changed flag along with the page.
			m_controller.GetSettings().m_bSoundChanged = false;
			UnityEngine.Object.Destroy(GameObject.Find("GameOptionsPage"));
			m_UI_GameOptionsPage = null;
		}
		
		if(m_UI_Bank != null && m_previousScreen == GameScreen.Bank )
		{
			UnityEngine.Object.Destroy(GameObject.Find("BankPage"));
			m_UI_Bank = null;
		}

		if(m_UI_SocialNetworkPage != null && m_previousScreen == GameScreen.SocialNetworking )
		{
			UnityEngine.Object.Destroy(GameObject.Find("SocialNetworkPage"));
			m_UI_SocialNetworkPage = null;
		}

		if(m_UI_Shop != null && m_previousScreen == GameScreen.Shop )
		{
			UnityEngine.Object.Destroy(GameObject.Find("ShopPage"));
			m_UI_Shop = null;
		}
		
		if(m_UI_Token_Vendor != null && m_previousScreen == GameScreen.TokenVendor )
		{
			UnityEngine.Object.Destroy(GameObject.Find("TokenVendorPage"));
			m_UI_Token_Vendor = null;
		}
		if(m_UI_MailInbox != null && m_previousScreen == GameScreen.MailInbox)
		{
			// Inbox and open-mail pages are torn down through their own Destroy methods, without a
			// name lookup.
			m_UI_MailInbox.Destroy();
			m_UI_MailInbox = null;
		}
		
		if(m_UI_MailOpen != null && m_previousScreen == GameScreen.OpenMail)
		{
			m_UI_MailOpen.Destroy();
			m_UI_MailOpen = null;
		}
		
		if(m_UI_MailCompose != null && m_previousScreen == GameScreen.ComposeMail )
		{
			UnityEngine.Object.Destroy(GameObject.Find("UI_MailCompose"));
			m_UI_MailCompose = null;
		}
		
		if(m_UI_Trade != null && m_previousScreen == GameScreen.Trade )
		{
			UnityEngine.Object.Destroy(GameObject.Find("TradePage"));
			m_UI_Trade = null;
		}
	}
}
