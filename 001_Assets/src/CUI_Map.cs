/*
 * Runs a map screen built on NGUI panels that the player can zoom and drag. Awake finds the scene
 * objects, loads button prefabs and computes two clip areas: a full one, and a narrower one used
 * when the area list on the left is open. It then loads the player's zone map and places zone
 * links, waypoints, NPC, party and player icons in one scrolling container. Every icon converts a
 * world x/z to texture pixels the same way: normalise against the map's left/bottom and
 * width/height, subtract 0.5 so the texture centre is the origin, then multiply by the texture
 * size. Each Update turns mouse or touch drags into movePanel calls and two-finger pinches into
 * setScale calls, then refreshes party and icon positions. buttonPressed handles clicks on the
 * back button, the area-list toggle, zone links and waypoints.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Assets.Main.HUD;

internal class CUI_Map : MonoBehaviour
{
	/// <summary>
	/// Finger ID of the touch that drives dragging and anchors a pinch. Each frame
	/// getTouchWithFingerID looks up its index in Input.touches again, because touch indexes can
	/// shift as fingers lift.
	/// </summary>
	private int m_primaryTouchFingerID = -1;	// if -1, count that as no touch
	/// <summary>
	/// Finger ID of the pinch partner. It is only assigned while a primary touch exists.
	/// </summary>
	private int m_secondaryTouchFingerID = -1;	// if -1, count that as no touch
	
	/// <summary>
	/// These border values are fractions of Screen.width or Screen.height. They are margins for the
	/// left area panel and its buttons.
	/// </summary>
	private const float xBorder = 0.02f;
	private const float topBorder = 0.125f;
	private const float bottomBorder = 0.033f;
	/// <summary>
	/// Unscaled pixel width of the left area list. Every use multiplies it by
	/// CController.m_uiScaling.
	/// </summary>
	private const float areaPanelWidth = 120f;
	
	/// <summary>
	/// Uniform scale of the scrolling container. setScale keeps it between the scale that fits the
	/// map width into the current area width and m_maxScale.
	/// </summary>
	private float  m_mapScale = 1f;
	private const float m_maxScale = 6f;
	
	/// <summary>
	/// Depth given to NPC icons and the help icon. Party icons are created at depth 5 instead.
	/// </summary>
	private int m_iconDepth = 1;
	
	/// <summary>
	/// The toggle button's sprite name also stores whether the area panel is open. buttonPressed
	/// compares spriteName with these constants to decide which way to toggle.
	/// </summary>
	private const string m_openAreaSpriteName = "button_openAreaSprite";
	private const string m_closeAreaSpriteName = "button_closeAreaSprite";
	
	private CGame m_game;
	
	/// <summary>
	/// These lists own the link, waypoint and NPC/party icon objects they hold. DestroyObjects
	/// clears the first two and RemoveAllIcons clears the icons.
	/// </summary>
	private List<CBtnMapZoneLink> m_mapLinks = new List<CBtnMapZoneLink>();
	private List<CBtnWaypoint> m_mapWaypoints = new List<CBtnWaypoint>();
	private List<CHUDIcon> m_mapIcons = new List<CHUDIcon>();
	
	private UnityEngine.Camera m_mapCamera;
	
	private CPlayableCharacter m_thePlayer;
	private GameObject m_playerIcon;
	private GameObject m_playerDirectionIcon;
	private GameObject m_ImgMap;
	/// <summary>
	/// Parent of the map texture and every icon. Its localPosition is the pan offset and its
	/// localScale is the zoom, so children are placed in unscaled texture pixel coordinates.
	/// </summary>
	private GameObject m_scrollingArea;
	private UIPanel m_pnlClipped;
	private UITexture m_ImgMapTexture;
	private GameObject m_btnMapZoneLinkTopTemplate;
	private GameObject m_btnMapZoneLinkBottomTemplate;
	private GameObject m_btnWaypointTopLeftTemplate;
	private GameObject m_btnWaypointTopTemplate;
	private GameObject m_btnWaypointTopRightTemplate;
	private GameObject m_btnWaypointBottomLeftTemplate;
	private GameObject m_btnWaypointBottomTemplate;
	private GameObject m_btnWaypointBottomRightTemplate;
	/// <summary>
	/// True until the first Update. That frame enables the map camera and reports the map screen as
	/// loaded.
	/// </summary>
	private bool m_bFirstUpdate = true;
	
	private CMapManager m_mapManager;
	private GameObject m_btnBack;
	private UIAtlas m_mapAtlas;
	
	private bool m_primaryTouchDown = false;
	private bool m_secondaryTouchDown = false;
	/// <summary>
	/// Base pixel size of NPC and party icons. It is divided by the map scale so the icons keep the
	/// same size on screen at any zoom.
	/// </summary>
	private static float MOB_ICON_SIZE = 40f;
	
	/// <summary>
	/// Screen position where the current drag began. movePanel ignores drags that started left of
	/// currentPanelSplit, which is the area list.
	/// </summary>
	private Vector2 m_touchStart;
	
	/// <summary>
	/// Desktop drag state. m_lastdragx/y hold the mouse position from the previous frame, so each
	/// frame pans by the difference.
	/// </summary>
	public bool m_mouseDown = false;
	public float m_lastdragx = 0;
	public float m_lastdragy = 0;
	
	/// <summary>
	/// Touch position from the previous frame for one-finger scrolling. It is reset each time a new
	/// scroll starts.
	/// </summary>
	private float m_oldTouchX;
	private float m_oldTouchY;
	/// <summary>
	/// Distance between the two touches on the last frame. The ratio of the new distance to this
	/// one is passed to setScale.
	/// </summary>
	private float m_oldPinchDistance;
	/// <summary>
	/// Width of the map UITexture widget, read once in Awake after the first map load. movePanel
	/// uses it for both the horizontal and vertical bounds, and setScale uses it for the minimum
	/// scale.
	/// </summary>
	private float m_mapWidth;
	
	/// <summary>
	/// Pan offset copied into the scrolling area's localPosition.
	/// </summary>
	public float m_panelx;
	public float m_panely;
	
	/// <summary>
	/// Animated help marker. It is visible only while the player's help arrow is on and the help
	/// target lies on the displayed map.
	/// </summary>
	private Assets.Main.HUD.CHUDIcon m_helpIcon;
	
	/// <summary>
	/// Set once a one-finger scroll has a reference position. Cleared when the primary touch ends.
	/// </summary>
	private bool scrolling = false;
	
	/// <summary>
	/// Both lists are filled in Awake. UpdatePartyMembers later appends newly visible party members
	/// to m_allParty.
	/// </summary>
	private List<CBasicNPC> m_allNPCs;
	private List<CBasicPC> m_allParty;
	/// <summary>
	/// Zone whose map is displayed, which can differ from the player's zone m_game.m_zone.
	/// m_previousZoneMap holds the zone shown before the last loadMap, and links back to it are
	/// used to place the view.
	/// </summary>
	private int m_currentZoneMap = 0 ;
	private int m_previousZoneMap = 0 ;

	/// <summary>
	/// m_totalItems and the two flags below are computed once in Awake. They decide which teleport
	/// popup a waypoint click opens.
	/// </summary>
	private int m_totalItems;
	private bool m_bOverEncumbered = false;
	private bool m_hasTeleportToken = false;
	
	private GameObject m_btnOpenAreaPanel;
	private GameObject m_btnCloseAreaPanel;
	private GameObject m_objPnlLeft;
	private UIPanel m_pnlLeft;
	private UISprite m_leftBackground;
	private List<GameObject> m_listOfBtnAreas = new List<GameObject>();
	
	private Vector4 m_originalMapArea;			// From lower left corner, top left is 1.0w, 1.0h. Unique to this instantiation of the map.
	private Vector4 m_clippedMapArea;			// From lower left corner, top left is 1.0w, 1.0h. Unique to this instantiation of the map.
	/// <summary>
	/// movePanel and setScale read z and w as the area's width and height, and x and y as its
	/// centre offset. MoveByOffSet copies either the original or the clipped area into this field.
	/// </summary>
	private Vector4 m_currentMapArea;			// From lower left corner, top left is 1.0w, 1.0h. Unique to this instantiation of the map.
	
	private float clippedPanelSplit;			// Where the panel splits, pixels from top left of screen.
	/// <summary>
	/// Stays 0 while the list is hidden, so drags starting anywhere on screen move the map.
	/// </summary>
	private float currentPanelSplit = 0f;		// Where the current panel split is, pixels from top left of screen.
	
	/// <summary>
	/// The order of steps below matters. The clip areas must exist before MoveByOffSet. loadMap
	/// must set m_currentZoneMap before SetUpAreaButtons marks the selected zone. MoveByOffSet's
	/// zoom reset must come before CenterOnPlayer and before the player icon is scaled.
	/// </summary>
	private void Awake()
	{			
		// UI Camera
		m_mapCamera = CUtilities.RecursiveFind(this.gameObject, "MapCamera").GetComponent<Camera>();
				
		// Objects
		m_ImgMap = GameObject.Find("imgMap");
		// GameObject.Find searches the whole scene by name. CUtilities.RecursiveFind searches
		// under this object.
		m_scrollingArea = GameObject.Find("ScrollingArea");
		m_objPnlLeft = CUtilities.RecursiveFind(this.gameObject, "pnlLeft");
		m_pnlLeft = m_objPnlLeft.GetComponent<UIPanel>();
		m_leftBackground = CUtilities.RecursiveFind(this.gameObject, "leftBackground").GetComponent<UISprite>();
		m_btnOpenAreaPanel = GameObject.Find("btnOpenAreaPanel");
		
		// Components
		m_ImgMapTexture = m_ImgMap.GetComponent(typeof(UITexture)) as UITexture;
		
		// Prefabs
		m_btnMapZoneLinkTopTemplate = Resources.Load("Maps/btnZoneLinkT") as GameObject;
		m_btnMapZoneLinkBottomTemplate = Resources.Load("Maps/btnZoneLinkB") as GameObject;
		m_btnWaypointTopLeftTemplate = Resources.Load("Maps/btnWaypointTL") as GameObject;
		m_btnWaypointTopTemplate = Resources.Load("Maps/btnWaypointT") as GameObject;
		m_btnWaypointTopRightTemplate = Resources.Load("Maps/btnWaypointTR") as GameObject;
		m_btnWaypointBottomLeftTemplate = Resources.Load("Maps/btnWaypointBL") as GameObject;
		m_btnWaypointBottomTemplate = Resources.Load("Maps/btnWaypointB") as GameObject;
		m_btnWaypointBottomRightTemplate = Resources.Load("Maps/btnWaypointBR") as GameObject;
		
		m_btnBack = CUtilities.RecursiveFind(this.gameObject, "btnBack");
		UISprite _btnBackSprite = m_btnBack.GetComponentInChildren<UISprite>();
		// Every map icon draws from the same atlas as the back button's sprite.
		m_mapAtlas = _btnBackSprite.atlas;
		
		// If any step throws, the exception is swallowed. m_game may then stay null and m_mapScale
		// stays 1, so the zone, NPC and inventory setup further down is skipped.
		try
		{
			m_game = GameObject.Find("GameController").GetComponent("CGame") as CGame;
			m_game.m_UI_Map = this;
			m_mapScale = CController.m_uiScaling;
		} catch (Exception) {}
		
		m_pnlClipped = CUtilities.RecursiveFind(this.gameObject, "pnlClipped").GetComponent<UIPanel>();
		resize();
		
		if(m_pnlClipped != null)
		{
			// Full map clip area. Example on a 1000x800 screen: (0, -36.8, 960, 673.6).
			float x1 = 0f;
			float y1 = -Screen.height * 0.046f;
			float x2 = Screen.width * 0.96f;
			float y2 = Screen.height * 0.842f;
			
			m_originalMapArea = new Vector4(x1, y1, x2, y2);
			
			// The clipped area moves its centre right by half the list width and shrinks by the
			// full list width, so its left edge moves right by one list width. With scaling 1 on
			// that screen: x = 60 and width = 840, so the left edge goes from -480 to -360.
			x1 = areaPanelWidth * CController.m_uiScaling * 0.5f;
			x2 = Screen.width * 0.96f - areaPanelWidth * CController.m_uiScaling;
			m_clippedMapArea = new Vector4(x1, y1, x2, y2);
			
			// Stretches the list background vertically to the screen height and centres it at
			// minus half the full map width.
			m_leftBackground.transform.localScale = new Vector3(CController.m_uiScaling, (float)Screen.height / (float)m_leftBackground.height);
			m_leftBackground.transform.localPosition = new Vector3(m_originalMapArea.z / -2f, 0f, 0f);
			
			// Centres the left panel's clip region so its left edge sits xBorder from the screen's
			// left edge and its bottom sits bottomBorder above the screen's bottom. On 1000x800 at
			// scale 1: x1 = -500 + 20 + 60 = -420 and y1 = -400 + 26.4 + 336.8 = -36.8, which
			// matches the map area's y.
			x2 = areaPanelWidth * CController.m_uiScaling;
			y2 = Screen.height * 0.842f;
			x1 = (float)Screen.width / -2.0f + xBorder * Screen.width + x2 / 2.0f;
			y1 = (float)Screen.height / -2.0f + bottomBorder * Screen.height + y2 / 2.0f;
			m_pnlLeft.baseClipRegion = new Vector4(x1, y1, x2, y2);
			
			// Screen x where the list ends. Example: 120 + 20 = 140 on a 1000-pixel-wide screen at
			// scale 1.
			clippedPanelSplit = areaPanelWidth*CController.m_uiScaling + Screen.width*xBorder;
		}
		
		if(m_game != null)
		{
			m_mapManager = m_game.m_mapManager;
			// loadMap records the player's zone as m_currentZoneMap.
			loadMap(m_game.m_zone);
			
			//Fetches all NPCs and PCs so that we can check for updates when the map is initially loaded
			//and make sure they set the correct icon that when, not neccesarily the ones set when the
			//map was created. ONE EXAMPLE IS: when you got to the map and directly above your chareacter
			//there are both trainers and shops that need to be displayed, but one is drawn on top of the other.
			//Therefore when you get to the map we can see both.
			m_allNPCs = new List<CBasicNPC>( m_game.GetBasicMobs() );
			m_allParty = new List<CBasicPC>();
			List<CSocialPlayerCharacter> partyMembers = m_game.GetPartyMembers();
			for(int i = 0; i < partyMembers.Count; i++)
			{
				CSocialPlayerCharacter currentPartyMember = partyMembers[i];
				if(currentPartyMember.m_basicPCLink != null)
				{
					m_allParty.Add(currentPartyMember.m_basicPCLink);
				}
			}
			
			// Creates icons for NPCs whose connection type is not SII_NONE and for each party
			// member with a PC link.
			UpdateMapIcon();
			
			m_thePlayer = m_game.GetPlayer();
			
			// Adds one for each inventory entry, so m_totalItems ends equal to the item count.
			for(int i = 0; i < m_game.m_playersInvent.m_InventoryItems.Count; i++)
			{
				m_totalItems++;
			}
			
			int fastTravelLimit = m_game.GetPlayer().CharacterData.CharacterDetails.GetFastTravelLimit();
			
			// Only a count strictly above the limit counts as over-encumbered. A count equal to
			// the limit does not.
			if (m_totalItems > fastTravelLimit)
				m_bOverEncumbered = true;
			else
				m_bOverEncumbered = false;
			
			// Holding any item of this inventory type lets an over-encumbered player fast-travel
			// by spending it; see buttonPressed.
			m_hasTeleportToken = m_game.m_playersInvent.GetItemOfInventoryIDType(5) != null;
		}
		
		m_mapWidth = m_ImgMapTexture.width;
		if (m_playerIcon == null)
		{
			m_scrollingArea.transform.localPosition = new Vector3(m_currentMapArea.x, 0f, 0f);
		}
		
		// Parented to the scrolling area so it pans and zooms with the map. It stays hidden until
		// UpdatePlayerHelp shows it.
		m_helpIcon = new CHUDIcon("charstat_help0", m_scrollingArea, null, null, SII_TYPE.SII_NONE, m_mapAtlas, m_iconDepth);
		m_helpIcon.SetActive(false);
		
		// Cycles through the sprites named with this prefix at 2 frames per second.
		UISpriteAnimation animator = m_helpIcon.BackgroundObject.AddComponent<UISpriteAnimation>();
		animator.namePrefix = "charstat_help";
		animator.framesPerSecond = 2;
		
		// Restores the saved visibility of the area list. MoveByOffSet picks the matching clip
		// area and zooms fully out.
		if(GameSettings.instance.GetShowMapList())
		{
			MoveByOffSet(true);
			m_btnOpenAreaPanel.GetComponentInChildren<UISprite>().spriteName = m_closeAreaSpriteName;
			m_objPnlLeft.SetActive(true);
			m_leftBackground.enabled = true;
		}
		else
		{
			MoveByOffSet(false);
			m_btnOpenAreaPanel.GetComponentInChildren<UISprite>().spriteName = m_openAreaSpriteName;
			m_objPnlLeft.SetActive(false);
			m_leftBackground.enabled = false;
		}
		
		SetUpAreaButtons();
		
		// Pans to the player first. AddPlayerToMap then creates the player icon scaled for the
		// current m_mapScale.
		CenterOnPlayer();
		
		AddPlayerToMap();
    }
	
	/// <summary>
	/// Builds one toggle button for each map that passes ShouldShowMap, stacked downward in steps
	/// of 32 scaled pixels from half the screen height. It then scrolls the list so the current
	/// zone's button is in view, or disables scrolling when every button fits.
	/// </summary>
	void SetUpAreaButtons()
	{
		GameObject btnMapAreaPrefab = Resources.Load("Prefabs/btnMapArea") as GameObject;
		
		float topOfSelectedBtn = 0f;
		float offsetFromStartOfList = 0f;
		float totalBtnStackHeight = (float)Screen.height / 2f;
		
		foreach(CMap _map in m_mapManager.m_maps)
		{
			if(!ShouldShowMap(_map))
				continue;
			
			GameObject btnArea = GameObject.Instantiate(btnMapAreaPrefab) as GameObject;
			btnArea.transform.parent = m_objPnlLeft.transform;
			
			Vector4 pnlLeftRegion = m_objPnlLeft.GetComponent<UIPanel>().baseClipRegion;
			CController.resizeObject(btnArea);
			
			pnlLeftRegion.x = (float)-Screen.width / 2f + xBorder * Screen.width;
			// The n-th shown button sits 32*scaling*n below the top. At scale 1 the third button
			// (n = 2) is at -64.
			offsetFromStartOfList = -32f * CController.m_uiScaling * m_listOfBtnAreas.Count;
			btnArea.transform.localPosition = new Vector3(pnlLeftRegion.x, offsetFromStartOfList + totalBtnStackHeight, -5f);
			btnArea.name = m_game.m_controller.getZoneName(_map.m_zoneID);
			
			UIMapButton mapButton = btnArea.AddComponent<UIMapButton>();
			mapButton.SetZoneId(_map.m_zoneID);
			mapButton.SetMapScreen(this);
			
			btnArea.transform.Find("lblText").gameObject.GetComponent<UILabel>().text = btnArea.name;
			
			if(_map.m_zoneID == m_currentZoneMap)
			{
				btnArea.GetComponent<UIToggle>().value = true;
				// Distance from the top of the list down to the selected button, as a positive
				// value.
				topOfSelectedBtn = -offsetFromStartOfList;
			}
			else
			{
				btnArea.GetComponent<UIToggle>().value = false;
			}
			
			m_listOfBtnAreas.Add(btnArea);
		}
		
		// After the loop this holds the last button's offset. Negating it and adding one button
		// height gives the total list height, e.g. five buttons at scale 1 give 128 + 32 = 160.
		// With no buttons shown it gives 32.
		offsetFromStartOfList = -offsetFromStartOfList + (32f * CController.m_uiScaling);
		
		float halfPanelHeight = m_clippedMapArea.w/2f;
		// The clipped map area has the same height as the left panel, so this tests whether the
		// list overflows it.
		if(offsetFromStartOfList > m_clippedMapArea.w)
		{
			// InverseLerp maps the selected button's top into 0..1 between half a panel height
			// from each end of the list, and the scroll view takes that as its drag amount.
			// Example: list 600, panel 400, selected at 300 gives (300 - 200) / (400 - 200) = 0.5.
			float lerpToPoint = Mathf.InverseLerp(halfPanelHeight, offsetFromStartOfList - halfPanelHeight, topOfSelectedBtn);
			m_objPnlLeft.GetComponent<UIScrollView>().SetDragAmount(0f, lerpToPoint, false);
		}
		else
		{
			// The list fits, so it is pinned in place and dragging is disabled.
			m_objPnlLeft.GetComponent<UIScrollView>().SetDragAmount(0f, -10f, false);
			m_objPnlLeft.GetComponent<UIScrollView>().enabled = false;
		}
		m_pnlLeft.Refresh();
	}
	
	/// <summary>
	/// A map with stone points is unlocked only if the player knows at least one stone's spawn
	/// point. A map with no stones follows its dependant zone through ShouldShowMap, which can
	/// recurse along a chain of dependencies. A map with neither stones nor a dependant zone stays
	/// locked.
	/// </summary>
	private bool MapUnlocked(CMap map)
	{
		bool has_a_stone = false;
		for(int i = 0; i < map.m_mapPoints.Count; i++)
		{
			CMapPoint point = map.m_mapPoints[i];
			if(point.m_type == POINT_TYPE.POINT_STONE)
			{
				has_a_stone = true;
				if(KnownPoint(point.m_spawnPointID))
					return true;
			}
		}
		
		if(has_a_stone)
			return false;
		
		// -1 means no dependant zone. Since ShouldShowMap accepts the player's own zone, a map
		// that depends on it is shown.
		if(map.m_dependantZone != -1)
			return ShouldShowMap(m_mapManager.GetMapFromZoneID(map.m_dependantZone));
		return false;
	}
	
	/// <summary>
	/// The player's current zone is always shown. Any other map must be unlocked, and its
	/// accessibility level must be allowed by the build: Test shows every unlocked map, Beta shows
	/// Live and Beta, and Prod shows only Live. Any other environment shows nothing.
	/// </summary>
	private bool ShouldShowMap(CMap map)
	{
		if(map.m_zoneID == m_game.m_zone)
			return true;
		
		if(!MapUnlocked(map))
			return false;
			
		switch(BuildEnvironment.GetTargetEnvironment())
		{
		case TargetEnvironment.Test:
			return true;
			
		case TargetEnvironment.Beta:
			switch(map.m_AccessibilityLevel)
			{
			case AccessibilityLevel.Live:
				return true;
			case AccessibilityLevel.Beta:
				return true;
			case AccessibilityLevel.Test:
				return false;
			default:
				return false;
			}
			
		case TargetEnvironment.Prod:
			switch(map.m_AccessibilityLevel)
			{
			case AccessibilityLevel.Live:
				return true;
			case AccessibilityLevel.Beta:
				return false;
			case AccessibilityLevel.Test:
				return false;
			default:
				return false;
			}
		}
		return false;
	}

    /// <summary>
    /// Applies the controller's UI scaling to the two fixed buttons.
    /// </summary>
    private void resize()
    {
        CController.resizeObject(this.m_btnBack);
		CController.resizeObject(this.m_btnOpenAreaPanel);
    }
	
	private void EnableCameras()
	{
		// HACK TO PREVENT CAMERAS FROM SHOWING UP TOO EARLY
		this.m_mapCamera.enabled = true;
	}
	
	/// <summary>
	/// Each frame runs keyboard zoom, first-frame setup, mouse drag on desktop, touch bookkeeping
	/// and pinch zoom, then the party and icon refresh.
	/// </summary>
	private void Update()
	{
		// PageUp and PageDown zoom only on non-mobile platforms.
		if(!CUtilities.isMobile())
			updateInput();
		
		// HACK TO PREVENT CAMERAS FROM SHOWING UP TOO EARLY
		if(m_bFirstUpdate)
		{
			EnableCameras();
			m_game.screenFinishedLoading(CGame.GameScreen.Map);
			m_bFirstUpdate = false;
		}
		
		int primaryIndex = -1;
		
		Touch t;
		
		// Mouse dragging pans by the change in mouse position since the last frame. m_touchStart
		// records where the press began, for movePanel's list check.
		if(Application.platform != RuntimePlatform.IPhonePlayer &&
			Application.platform != RuntimePlatform.Android)
		{
			if(m_mouseDown)
			{
				if(!Input.GetMouseButton(0))
				{
					m_mouseDown = false;
				}
				else
				{
					movePanel(Input.mousePosition.x - m_lastdragx, Input.mousePosition.y - m_lastdragy, false);
					m_lastdragx = Input.mousePosition.x;
					m_lastdragy = Input.mousePosition.y;
				}
			}
			if(!m_mouseDown && Input.GetMouseButton(0))
			{
				// With no touches present, the primary-touch lookup next frame finds finger -1
				// missing and clears m_primaryTouchDown. Mouse dragging then depends on
				// m_mouseDown alone.
				m_touchStart = Input.mousePosition;
				m_primaryTouchDown = true;
				m_mouseDown = true;
				m_lastdragx = Input.mousePosition.x;
				m_lastdragy = Input.mousePosition.y;
			}
		}
		
		// figure out what the primary touch should be, if we have one
		// if there isn't one, we need to change one of the other touches to primary if there is one
		if(m_primaryTouchDown)
		{
			// Looks the finger up by ID, because its index in Input.touches can change between
			// frames.
			primaryIndex = getTouchWithFingerID(m_primaryTouchFingerID);
			
			// need to figure out a new primary touch
			if(primaryIndex == -1) 
			{
				m_primaryTouchDown = false;
				m_primaryTouchFingerID = -1;
				
				scrolling = false;
			}
			else if(!m_secondaryTouchDown && Input.touchCount == 1)
			{
				// with only one touch down and no secondary touch we're scrolling
				if(!scrolling)	// we just started scrolling
				{
					// On the first scroll frame the position is only recorded, so the map does not
					// jump when the finger lands.
					m_oldTouchX = Input.touches[primaryIndex].position.x;
					m_oldTouchY = Input.touches[primaryIndex].position.y;
					
					m_touchStart = Input.touches[primaryIndex].position;
					
					scrolling = true;
				}
				else
				{
					// Movement between frames in screen pixels, passed straight to movePanel.
					float xDelta = Input.touches[primaryIndex].position.x - m_oldTouchX;
					float yDelta = Input.touches[primaryIndex].position.y - m_oldTouchY;
					
					m_oldTouchX = Input.touches[primaryIndex].position.x;
					m_oldTouchY = Input.touches[primaryIndex].position.y;
					
					movePanel(xDelta, yDelta, false);
				}
			}
		}
		
		// secondary touch MIGHT need an update. No harm in storing index every update, since we need to do it sometimes
		int secondaryIndex = -1;
		
		if(m_secondaryTouchDown)
		{
			secondaryIndex = getTouchWithFingerID(m_secondaryTouchFingerID);
			
			// touch is no longer down, only possible if one of the touches DROPPED instead of BEGAN
			if(secondaryIndex == -1)
			{
				m_secondaryTouchDown = false;
				m_secondaryTouchFingerID = -1;
			}
		}
		
		// if we get into the state where we have a secondary touch down but no primary, we need to set the secondary to primary
		if(!m_primaryTouchDown && m_secondaryTouchDown)
		{
			// Promotes the remaining finger to primary when the first one lifts. The scrolling
			// flag is already false, so scrolling restarts from this finger's position.
			m_primaryTouchDown = true;
			primaryIndex = secondaryIndex;
			m_primaryTouchFingerID = m_secondaryTouchFingerID;
			
			m_secondaryTouchDown = false;
			m_secondaryTouchFingerID = -1;
			secondaryIndex = -1;
		}
		
		// Setting a new primary touch
		if(!m_primaryTouchDown)
		{
			// go through all the touches
			for(int i = 0 ; i < Input.touchCount ; i++)
			{
				// Takes the first touch that is not the secondary. The index is a loop index, so a
				// finger found here is used for pinching on this same frame.
				t = Input.touches[i];
				
				// do not set the primary to the secondary.
				if(i != secondaryIndex)
				{
					// set primary touch down, set up the index and fingerID 
					m_primaryTouchDown = true;
					m_primaryTouchFingerID = t.fingerId;
					primaryIndex = i;
					break;
				}
			}
		}
		
		// setting up a new secondary touch
		if(!m_secondaryTouchDown)
		{
			// go through all the touches
			for(int i = 0 ; i < Input.touchCount ; i++)
			{
				t = Input.touches[i];
				
				// we need to check if there is another touch that may be used as a touch
				if(primaryIndex != -1)
				{
					// do not set the primary touch as the secondary touch, we're checking for it in the next if statement
					// also only set the secondary touch if the primary IS set
					if(i != primaryIndex)
					{
						// set secondary touch down, set up the secondary touch index and fingerID, and also set up oldPinchDistance
						m_secondaryTouchDown = true;
						m_secondaryTouchFingerID = t.fingerId;
						secondaryIndex = i;
						
						// Records the starting distance the moment the second finger lands, so the
						// first pinch frame gives a ratio near 1.
						m_oldPinchDistance = (Input.touches[secondaryIndex].position - Input.touches[primaryIndex].position).magnitude;
						
						break;
					}
				}
			}
		}
		
		// double touch/"pinch" operation
		if(m_primaryTouchDown && m_secondaryTouchDown)
		{
			// Example: fingers 200 apart that move to 220 call setScale(1.1), so a scale of 2
			// becomes 2.2 before clamping.
			float newDistance = (Input.touches[secondaryIndex].position - Input.touches[primaryIndex].position).magnitude;
			
			// if the new distance matches the old one, we don't have to do any work
			if(m_oldPinchDistance != newDistance)
			{
				// change the scale by the pinch and how that affects the delta
				setScale(newDistance / m_oldPinchDistance);
				m_oldPinchDistance = newDistance;
			}
		}
		// Runs every frame whether or not there was input.
		UpdatePartyMembers();
		UpdateMapIcons();
	}
	
	/// <summary>
	/// Runs only while the displayed map is the player's zone. A member with no PC link loses its
	/// icon. A newly visible member is added to m_allParty, and on the next frame the third branch
	/// gives it an icon. A member that turns invisible loses its icon but stays listed, so the icon
	/// returns if it becomes visible again.
	/// </summary>
	private void UpdatePartyMembers()
	{
		if(m_game.m_zone == m_currentZoneMap)
		{
			List<CSocialPlayerCharacter> partyMembers = m_game.GetPartyMembers();
			for(int i = 0; i < partyMembers.Count; i++)
			{
				CSocialPlayerCharacter currentPartyMember = partyMembers[i];
				if(currentPartyMember.m_basicPCLink == null)
				{
					RemoveFromIcons(currentPartyMember.m_serverID, false);
					// Skips a member with no PC link and goes on with the rest of the list.
					continue;
				}
				if(currentPartyMember.m_basicPCLink.m_visible && !m_allParty.Contains(currentPartyMember.m_basicPCLink))
				{
					m_allParty.Add(currentPartyMember.m_basicPCLink);
				}
				else if(!currentPartyMember.m_basicPCLink.m_visible && m_allParty.Contains(currentPartyMember.m_basicPCLink))
				{
					RemoveFromIcons(currentPartyMember.m_serverID, false);
				}
				else if(currentPartyMember.m_basicPCLink.m_visible && m_allParty.Contains(currentPartyMember.m_basicPCLink) && GetIconForServerID(currentPartyMember.m_serverID, false) == null)
				{
					//If we are already on the map and get a party member, they may have been added to the party
					//without being on our map, therefore we need to add them and make sure they are visible on the map
					AddPartyMemberToIcons(currentPartyMember.m_basicPCLink);
				}
			}
			
		}
	}

	/// <summary>
	/// Adds the drag to the pan and clamps it so the scaled map edge cannot move inside the current
	/// area. The range is centred on the area's x and y. Example: map width 1024, scale 1, area
	/// width 960 and x 0 allow m_panelx from -32 to 32. The vertical range uses m_mapWidth together
	/// with the area height w.
	/// </summary>
	private void movePanel(float dragx, float dragy, bool force)
	{
		// this check makes sure that we are moving touch points within the visible part of the map
		if(force || (m_touchStart.x > currentPanelSplit))
		{
			m_panelx += dragx;
			float minx = (-((m_mapWidth  * m_mapScale) - m_currentMapArea.z) / 2f) + m_currentMapArea.x;
			float maxx = (((m_mapWidth  * m_mapScale) - m_currentMapArea.z) / 2f) + m_currentMapArea.x;
			if(m_panelx < minx)
			{
				m_panelx = minx;
			}
			if(m_panelx > maxx)
			{
				m_panelx = maxx;
			}
			
			m_panely += dragy;
			float miny = (-((m_mapWidth  * m_mapScale) - m_currentMapArea.w) / 2f) + m_currentMapArea.y;
			float maxy = (((m_mapWidth  * m_mapScale) - m_currentMapArea.w) / 2f) + m_currentMapArea.y;
			if(m_panely < miny)
			{
				m_panely = miny;
			}
			if(m_panely > maxy)
			{
				m_panely = maxy;
			}
			m_scrollingArea.transform.localPosition = new Vector3(m_panelx, m_panely, 0);
		}
	}
	
	/// <summary>
	/// A held key changes the zoom by 1% every frame.
	/// </summary>
	private void updateInput()
	{
		if(Input.GetKey(KeyCode.PageUp))
		{
			setScale(1.01f);
		}
		else if(Input.GetKey(KeyCode.PageDown))
		{
			setScale(0.99f);
		}
	}
	
	/// <summary>
	/// Multiplies the zoom, then clamps it between the scale that fills the area width and
	/// m_maxScale; area 960 with map 1024 gives a minimum of 0.9375. Children get ScalingCorrection
	/// / scale, e.g. 0.5 at scale 2 with correction 1, so icons keep their on-screen size. The
	/// final movePanel re-clamps the pan because the bounds depend on the scale.
	/// </summary>
	private void setScale(float scaleAdjust)
	{
		m_mapScale *= scaleAdjust;
		if (m_mapScale < m_currentMapArea.z / m_mapWidth)
			m_mapScale = m_currentMapArea.z / m_mapWidth;
		if (m_mapScale > m_maxScale)
			m_mapScale = m_maxScale;
		
		float adjustScaleFactor = CController.ScalingCorrection / m_mapScale;
		
		m_scrollingArea.transform.localScale = new Vector3(m_mapScale, m_mapScale, m_mapScale);
		
		for(int i = 0; i < m_mapLinks.Count; i++)
		{
			m_mapLinks[i].setScale(adjustScaleFactor);
		}
		
		for(int i = 0; i < m_mapWaypoints.Count; i++)
		{
			m_mapWaypoints[i].setScale(adjustScaleFactor);
		}
		
		if(m_playerIcon != null)
		{
			m_playerIcon.transform.localScale = new Vector3(adjustScaleFactor, adjustScaleFactor, adjustScaleFactor);
		}
		
		if(m_playerDirectionIcon != null)
		{
			m_playerDirectionIcon.transform.localScale = new Vector3(adjustScaleFactor, adjustScaleFactor, adjustScaleFactor);
		}
		
		for(int i = 0; i < m_mapIcons.Count; i++)
		{
			m_mapIcons[i].setScale(MOB_ICON_SIZE * adjustScaleFactor);
		}
		
		if (m_helpIcon != null)
		{
			// Divides by the sprite height so the help icon is drawn MOB_ICON_SIZE high after
			// correction, whatever its sprite size.
			float iconScale = MOB_ICON_SIZE * CController.ScalingCorrection / m_helpIcon.IconSprite.height;
			iconScale /= m_mapScale;
			m_helpIcon.RootObject.transform.localScale = new Vector3(iconScale, iconScale, 1);
		}
		
		movePanel(0, 0, true);
	}
	
	/// <summary>
	/// Returns false when there is no game or no player.
	/// </summary>
	private bool KnownZone(int zoneID)
	{
		if(m_game != null && m_game.GetPlayer() != null)
		{
			return m_game.GetPlayer().KnownZonePoint(zoneID);
		}
		return false;
	}
	
	private bool KnownPoint(int pointID)
	{
		if(m_game != null && m_game.GetPlayer() != null)
		{
			return m_game.GetPlayer().KnownTeleportationPoint(pointID);
		}
		return false;
	}
	
	/// <summary>
	/// Destroys only zone links and waypoints. NPC, party and player icons are left alone.
	/// </summary>
	private void DestroyObjects()
	{
		for(int i = 0; i < m_mapLinks.Count; i++)
		{
			m_mapLinks[i].Destroy();
			m_mapLinks[i] = null;
		}
		m_mapLinks.Clear();
		
		for(int i = 0; i < m_mapWaypoints.Count; i++)
		{
			m_mapWaypoints[i].Destroy();
			m_mapWaypoints[i] = null;
		}
		m_mapWaypoints.Clear();
	}
	
	internal void AddPlayerToMap()
	{
		if (m_thePlayer != null)
		{
			Vector3 playerPosition = m_thePlayer.GetPos();
			Vector2 playerDirection = m_thePlayer.GetDirection();
			CreatePlayerIcon(playerPosition, playerDirection);
		}
	}
	
	/// <summary>
	/// Sets the pan to the negative of the player's scaled texture position, which brings the
	/// player to the area centre, then clamps it. Example: map left 0, width 200, player x 150 and
	/// a 1024 texture give (0.75 - 0.5) * 1024 = 256, so m_panelx = -256 * scale.
	/// </summary>
	internal void CenterOnPlayer()
	{
		if (m_thePlayer != null)
		{
			Vector3 playerPosition = m_thePlayer.GetPos();
			
			CMap _map = m_mapManager.GetCurrentMap();
			if(_map != null)
			{
				float tx = (((playerPosition.x - _map.m_left)/_map.m_Width) - 0.5f) * m_ImgMapTexture.mainTexture.width;
    		    float ty = (((playerPosition.z - _map.m_bottom)/_map.m_Height) - 0.5f) * m_ImgMapTexture.mainTexture.height;
				
				m_panelx = -tx * m_mapScale;
				m_panely = -ty * m_mapScale;
				
				movePanel(0f, 0f, true);
			}
		}
	}
    
	/// <summary>
	/// Both icons go at the player's texture position, scaled against the current zoom. Icon scales
	/// are also updated on later setScale calls.
	/// </summary>
	internal void CreatePlayerIcon(Vector3 playerPosition, Vector2 playerDirection)
	{
		GameObject youAreHerePrefab = (GameObject)Resources.Load("Maps/objYouAreHere");
		GameObject arrowPrefab = (GameObject)Resources.Load("Maps/objDirectionArrow");
		
		CMap _map = m_mapManager.GetCurrentMap();
		float tx = (((playerPosition.x - _map.m_left)/_map.m_Width) - 0.5f) * m_ImgMapTexture.mainTexture.width;
        float ty = (((playerPosition.z - _map.m_bottom)/_map.m_Height) - 0.5f) * m_ImgMapTexture.mainTexture.height;
		
		if(youAreHerePrefab != null)
		{
			m_playerIcon = (GameObject)GameObject.Instantiate(youAreHerePrefab);
			m_playerIcon.transform.parent = m_scrollingArea.transform;
			m_playerIcon.transform.localScale = new Vector3(CController.ScalingCorrection/m_mapScale, CController.ScalingCorrection/m_mapScale, CController.ScalingCorrection/m_mapScale);
			m_playerIcon.transform.localPosition = new Vector3(tx, ty, -20f);
		}
		
		if(arrowPrefab != null)
		{
			m_playerDirectionIcon = (GameObject)GameObject.Instantiate(arrowPrefab);
			m_playerDirectionIcon.transform.parent = m_scrollingArea.transform;
			m_playerDirectionIcon.transform.localScale = new Vector3(CController.ScalingCorrection/m_mapScale, CController.ScalingCorrection/m_mapScale, CController.ScalingCorrection/m_mapScale);
			m_playerDirectionIcon.transform.localPosition = new Vector3(tx, ty, -20f);
			
			// Vector2.Angle returns 0..180 degrees from straight up, and -Sign(x) makes rightward
			// directions negative. For example (1,0) gives -90 and (-1,0) gives 90. Mathf.Sign(0)
			// is 1, so straight down gives -180.
			float angle = Vector2.Angle(playerDirection, new Vector2(0,1)) * -Mathf.Sign(playerDirection.x);
            // Takes the x and y rotation from the you-are-here icon and sets only z on the arrow.
            Vector3 newEulerAngles = m_playerIcon.transform.localEulerAngles;
            newEulerAngles.z = angle;
            m_playerDirectionIcon.transform.localEulerAngles = newEulerAngles;
		}
	}
	
	internal void RemovePlayerIcon()
	{
		GameObject.Destroy(m_playerIcon);
		m_playerIcon = null;
		GameObject.Destroy(m_playerDirectionIcon);
		m_playerDirectionIcon = null;
	}
	
	/// <summary>
	/// Skips NPCs that are null or have no health left. The connection type picks the sprite: a
	/// quest advancer with opinion below 50 gets the enemy variant, QUEST_GIVER_NOT_YET gets a grey
	/// sprite but icon type SII_NONE, and any other type gets no sprite and no icon.
	/// </summary>
	internal void AddMobToIcons(CBasicNPC currentMob)
	{
		SII_TYPE currentSII = SII_TYPE.SII_NONE;
		if(currentMob == null || currentMob.m_currentHealth <= 0)
		{
			return;
		}
		
		string mobImage = null;
		int opinion = currentMob.m_opinion;
		switch(currentMob.getActiveConnectionType())
		{
		case SII_TYPE.SII_QUEST_GIVER:
			mobImage = "map_quest";
			currentSII = SII_TYPE.SII_QUEST_GIVER;
			break;
		case SII_TYPE.SII_QUEST_GIVER_NOT_YET:
			mobImage = "map_quest_grey";
			break;
		case SII_TYPE.SII_QUEST_ADVANCER:
			if(opinion < 50)
			{
				mobImage = "map_enemy_quest";
				currentSII = SII_TYPE.SII_QUEST_ADVANCER;
			}
			else
			{
				mobImage = "map_quest_advance";
				currentSII = SII_TYPE.SII_QUEST_ADVANCER;
			}
			break;
		case SII_TYPE.SII_TRAINER:
			mobImage = "map_trainer";
			currentSII = SII_TYPE.SII_TRAINER;
			break;
		case SII_TYPE.SII_SHOP:
			mobImage = "map_vendor";
			currentSII = SII_TYPE.SII_SHOP;
			break;
		case SII_TYPE.SII_MAIL:
			mobImage = "map_mail";
			currentSII = SII_TYPE.SII_MAIL;
			break;
		case SII_TYPE.SII_BOUNTYBOARD:
			mobImage = "map_bountyboard";
			currentSII = SII_TYPE.SII_BOUNTYBOARD;
			break;
		case SII_TYPE.SII_BOUNTYBOARD_NOT_YET:
			mobImage = "map_bountyboard_grey";
			currentSII = SII_TYPE.SII_BOUNTYBOARD_NOT_YET;
			break;
		default:
			currentSII = SII_TYPE.SII_NONE;
			break;
		}
		
		if(mobImage != null)
		{
			// Uses the live position from m_mobData when it exists, otherwise the stored
			// m_position.
			Vector3 vectorOfMob = currentMob.m_position;
			if(currentMob.m_mobData != null)
			{
				vectorOfMob = currentMob.m_mobData.GetPos();
			}
			
			CreateNewImageIcon(mobImage, currentMob, vectorOfMob, MOB_ICON_SIZE, currentSII, m_iconDepth);
		}
	}
	
	internal void AddPartyMemberToIcons(CBasicPC currentPartyMember)
	{
		if(currentPartyMember == null || currentPartyMember.m_currentPercentHealth <= 0)
		{
			return;
		}
		
		// Removes any earlier icon for this member first, so repeated calls leave just one.
		RemoveFromIcons(currentPartyMember.ServerID, false);
		
		Vector3 vectorOfIcon = currentPartyMember.m_position;
		
		CreateNewImageIcon("map_ingroup", currentPartyMember, vectorOfIcon, MOB_ICON_SIZE, SII_TYPE.SII_NONE, 5);
	}
	
	/// <summary>
	/// Removes only the first icon that matches. Breaking right away also avoids the index shift
	/// caused by RemoveAt.
	/// </summary>
	internal void RemoveFromIcons(int serverID, bool isMob)
	{
		for(int i = 0; i < m_mapIcons.Count; i++)
		{
			if(isMob)
			{
				if(m_mapIcons[i].m_basicNPC != null && m_mapIcons[i].m_basicNPC.m_serverID == serverID)
				{
					m_mapIcons[i].Destroy();
					m_mapIcons.RemoveAt(i);
					break;
				}
			}
			else
			{
				if(m_mapIcons[i].m_basicPC != null && m_mapIcons[i].m_basicPC.m_serverID == serverID)
				{
					m_mapIcons[i].Destroy();
					m_mapIcons.RemoveAt(i);
					break;
				}
			}
		}
	}
	
	internal void RemoveAllIcons()
	{
		for(int i = 0; i < m_mapIcons.Count; i++)
		{
			m_mapIcons[i].Destroy();
		}
		m_mapIcons.Clear();
	}
	
	/// <summary>
	/// Uses the same type-to-sprite mapping as AddMobToIcons. It expects an icon to exist already;
	/// UpdateMapIcon calls it only when GetIconForServerID found one.
	/// </summary>
	internal void UpdateMobIcon(CBasicNPC basicNPC)
	{
		//Gets the existing icon, sets the icon upon creation if there is no exsiting icon, set by function below.
		CHUDIcon icon = GetIconForServerID(basicNPC.m_serverID, true);
		
		string mobImage = null;
		SII_TYPE currentSII = SII_TYPE.SII_NONE;
		int opinion = basicNPC.m_opinion;
		switch(basicNPC.getActiveConnectionType())
		{
		case SII_TYPE.SII_QUEST_GIVER:
			mobImage = "map_quest";
			currentSII = SII_TYPE.SII_QUEST_GIVER;
			break;
		case SII_TYPE.SII_QUEST_GIVER_NOT_YET:
			mobImage = "map_quest_grey";
			break;
		case SII_TYPE.SII_QUEST_ADVANCER:
			if(opinion < 50)
			{
				mobImage = "map_enemy_quest";
				currentSII = SII_TYPE.SII_QUEST_ADVANCER;
			}
			else
			{
				mobImage = "map_quest_advance";
				currentSII = SII_TYPE.SII_QUEST_ADVANCER;
			}
			break;
		case SII_TYPE.SII_TRAINER:
			mobImage = "map_trainer";
			currentSII = SII_TYPE.SII_TRAINER;
			break;
		case SII_TYPE.SII_SHOP:
			mobImage = "map_vendor";
			currentSII = SII_TYPE.SII_SHOP;
			break;
		case SII_TYPE.SII_MAIL:
			mobImage = "map_mail";
			currentSII = SII_TYPE.SII_MAIL;
			break;
		case SII_TYPE.SII_BOUNTYBOARD:
			mobImage = "map_bountyboard";
			currentSII = SII_TYPE.SII_BOUNTYBOARD;
			break;
		case SII_TYPE.SII_BOUNTYBOARD_NOT_YET:
			mobImage = "map_bountyboard_grey";
			currentSII = SII_TYPE.SII_BOUNTYBOARD_NOT_YET;
			break;
		default:
			currentSII = SII_TYPE.SII_NONE;
			break;
		}
		icon.m_iconType = currentSII;
		icon.SetIconImageTo(mobImage);
	}
	
	/// <summary>
	/// Reconciles NPC icons with each NPC's connection type: adds an icon when one is needed and
	/// missing, removes it when the type is SII_NONE, otherwise updates it. Party members get an
	/// icon only when they have none.
	/// </summary>
	internal void UpdateMapIcon()
	{
		for(int i = 0; i < m_allNPCs.Count; i++)
		{
			int serverID = m_allNPCs[i].m_serverID;
			CHUDIcon currentIcon = GetIconForServerID(serverID, true);
			
			if(m_allNPCs[i].getActiveConnectionType() != SII_TYPE.SII_NONE && currentIcon == null)
			{
				AddMobToIcons(m_allNPCs[i]);
			}
			else if(m_allNPCs[i].getActiveConnectionType() == SII_TYPE.SII_NONE && currentIcon != null)
			{
				RemoveFromIcons(serverID, true);
			}
			else if(m_allNPCs[i].getActiveConnectionType() != SII_TYPE.SII_NONE && currentIcon != null)
			{
				UpdateMobIcon(m_allNPCs[i]);
			}
		}
		
		for(int i = 0; i < m_allParty.Count; i++)
		{
			int serverID = m_allParty[i].m_serverID;
			CHUDIcon currentIcon = GetIconForServerID(serverID, false);
			
			if(currentIcon == null)
			{
				AddPartyMemberToIcons(m_allParty[i].m_basicPCLink);
			}
		}
	}
	
	/// <summary>
	/// Linear search that returns the first icon linked to this server ID. isMob chooses between
	/// the NPC link and the PC link.
	/// </summary>
	internal CHUDIcon GetIconForServerID(int serverID, bool isMob)
	{
		for(int i = 0; i < m_mapIcons.Count; i++)
		{
			CHUDIcon currentIcon = m_mapIcons[i];
			if(isMob)
			{
				if(currentIcon.m_basicNPC != null && currentIcon.m_basicNPC.m_serverID == serverID)
				{
					return currentIcon;
				}
			}
			else
			{
				if(currentIcon.m_basicPC != null && currentIcon.m_basicPC.m_serverID == serverID)
				{
					return currentIcon;
				}
			}
		}
		return null;
	}
	
	/// <summary>
	/// Unlike the party overload, this one does not call setScale, so the icon keeps its
	/// constructed scale until the next setScale pass.
	/// </summary>
	private void CreateNewImageIcon(string iconImage, CBasicNPC basicNPC, Vector3 vectorOfMob, float iconSize, 
		SII_TYPE iconType, int depth)
	{
		CHUDIcon icon = new CHUDIcon(iconImage, m_scrollingArea, null, basicNPC, iconType, m_mapAtlas, depth);
		m_mapIcons.Add(icon);
		
		CMap _map = m_mapManager.GetCurrentMap();
		float tx = (((vectorOfMob.x - _map.m_left)/_map.m_Width) - 0.5f) * m_ImgMapTexture.mainTexture.width;
        float ty = (((vectorOfMob.z - _map.m_bottom)/_map.m_Height) - 0.5f) * m_ImgMapTexture.mainTexture.height;
		
		icon.setIconSize(iconSize * 1f);
		icon.SetLiteralPosition(new Vector3(tx, ty, -1f));
	}
	
	private void CreateNewImageIcon(string iconImage, CBasicPC basicPC, Vector3 vectorOfMob, float iconSize, 
		SII_TYPE iconType, int depth)
	{
		CHUDIcon icon = new CHUDIcon(iconImage, m_scrollingArea, basicPC, null, iconType, m_mapAtlas, depth);
		m_mapIcons.Add(icon);
		
		CMap _map = m_mapManager.GetCurrentMap();
		float tx = (((vectorOfMob.x - _map.m_left)/_map.m_Width) - 0.5f) * m_ImgMapTexture.mainTexture.width;
        float ty = (((vectorOfMob.z - _map.m_bottom)/_map.m_Height) - 0.5f) * m_ImgMapTexture.mainTexture.height;

		icon.setIconSize(iconSize * 1f);
		// Applies the zoom counter-scale at once, so a party icon added mid-zoom matches the
		// others.
		icon.setScale(MOB_ICON_SIZE * CController.ScalingCorrection/m_mapScale);
		icon.SetLiteralPosition(new Vector3(tx, ty, -1f));
	}
	
	private void SetIconPositionForWorldPos(CHUDIcon icon, Vector3 worldPos)
	{
		CMap _map = m_mapManager.GetCurrentMap();
		float tx = (((worldPos.x - _map.m_left)/_map.m_Width) - 0.5f) * m_ImgMapTexture.mainTexture.width;
        float ty = (((worldPos.z - _map.m_bottom)/_map.m_Height) - 0.5f) * m_ImgMapTexture.mainTexture.height;
		
		icon.SetLiteralPosition(new Vector3(tx, ty, -1f));
	}
	
	/// <summary>
	/// The count is captured once. Nothing in the loop adds or removes icons, so it stays valid.
	/// </summary>
	private void UpdateMapIcons()
	{
		for(int i = m_mapIcons.Count, iconIndex = 0; iconIndex < i; iconIndex++)
		{
			CHUDIcon hudIcon = m_mapIcons[iconIndex];
			CBasicNPC mappedNPC = hudIcon.m_basicNPC;
			CBasicPC mappedPC = hudIcon.m_basicPC;
			
			if(mappedNPC != null)
			{
				Vector3 position = mappedNPC.m_position;
				if(mappedNPC.m_mobData != null)
				{
					position = mappedNPC.m_mobData.GetPos();
				}
				SetIconPositionForWorldPos(hudIcon, position);
			}
			else if(mappedPC != null)
			{
				Vector3 position = mappedPC.m_position;
				SetIconPositionForWorldPos(hudIcon, position);
			}
		}
		
		UpdatePlayerHelp();
	}
	
	/// <summary>
	/// Shows the help marker only when the help arrow is on, the displayed map is the player's
	/// zone, and HelpInfo reports through _mapsMatch that the target is on it. Otherwise the marker
	/// is hidden.
	/// </summary>
	private void UpdatePlayerHelp()
	{
		CPlayableCharacter player = m_game.GetPlayer();
		if(m_helpIcon != null && player != null)
		{
			if(player.GetHelpArrowOn() && m_mapManager.GetCurrentMap().m_zoneID == m_game.m_zone)
			{
				bool _mapsMatch = false;
				Vector3 helpPosition = HelpInfo.GetHelpPosition(m_game.m_controller, m_game.GetPlayer(),
					m_game.GetPlayer().GetHelpType(),
					m_game.GetPlayer().GetHelpMobID(), ref _mapsMatch);
				if(_mapsMatch)
				{
					SetIconPositionForWorldPos(m_helpIcon, helpPosition);
					float iconScale = MOB_ICON_SIZE * CController.ScalingCorrection / m_helpIcon.IconSprite.height;
					iconScale /= m_mapScale;
					// The scale is reset only when the current scale is at or above the target.
					// Example: a target of 0.5 replaces 0.8, while 0.3 is left as it is.
					if(m_helpIcon.RootObject.transform.localScale.x >= iconScale)
					{
						m_helpIcon.RootObject.transform.localScale = new Vector3(iconScale, iconScale, 1);
					}
					if(!m_helpIcon.IsActive())
					{
						m_helpIcon.SetActive(true);
					}
				}
				else if(m_helpIcon.IsActive())
				{
					m_helpIcon.SetActive(false);
				}
			}
			else if(m_helpIcon.IsActive())
			{
				m_helpIcon.SetActive(false);
			}
		}
	}
	
    /// <summary>
    /// Removes pending teleport popups, destroys old links and waypoints, selects the map, and
    /// swaps the texture, using the uncharted image when the map is locked. It then places known
    /// waypoints and zone links. On a locked map only links to shown maps appear. Links back to the
    /// previous zone set the pan.
    /// </summary>
    private void loadMap(int zone_id)
	{
		m_currentZoneMap = zone_id;
		
		m_game.m_controller.m_popupHUD.RemovePopupType(PopupDataContainer.POPUP_TYPE.POPUP_TELEPORT);
		m_game.m_controller.m_popupHUD.RemovePopupType(PopupDataContainer.POPUP_TYPE.POPUP_NO_TELEPORT);
		m_game.m_controller.m_popupHUD.RemovePopupType(PopupDataContainer.POPUP_TYPE.POPUP_TELEPORT_USING_ITEM);
		
		DestroyObjects();
		
		m_mapManager.m_currentMap = m_mapManager.GetMapNumfromZoneID(zone_id);
		CMap _map = m_mapManager.GetCurrentMap();
		string mapImage = m_mapManager.LoadMap(zone_id);
		// Unloads the old texture before loading the new one.
		Resources.UnloadAsset(m_ImgMapTexture.mainTexture);
		
		bool showLockedImage = !ShouldShowMap(_map);
		if(!showLockedImage)
			m_ImgMapTexture.mainTexture = (Texture2D)Resources.Load("Maps/" + mapImage.Substring(0, mapImage.Length - 4));
		else
			m_ImgMapTexture.mainTexture = (Texture2D)Resources.Load("Maps/uncharted_map");
			
		// Turning the widget off and on again makes it pick up the new texture.
		m_ImgMapTexture.enabled = false;
		m_ImgMapTexture.enabled = true;
		
		List<Vector2> _links = new List<Vector2>();
		for(int i = 0; i < _map.m_mapPoints.Count; i++)
		{
			CMapPoint _point = _map.m_mapPoints[i];
			if(_point.m_type == POINT_TYPE.POINT_LINK)
			{
				if(showLockedImage && !ShouldShowMap(m_mapManager.GetMapFromZoneID(_point.m_destinationZoneID)))
					continue;
					
				string mapLinkTo = m_game.m_controller.getZoneName(_point.m_destinationZoneID);
				
				float tx = (((_point.m_x - _map.m_left) / _map.m_Width) - 0.5f) * m_ImgMapTexture.mainTexture.width;
				float ty = (((_point.m_z - _map.m_bottom) / _map.m_Height) - 0.5f) * m_ImgMapTexture.mainTexture.height;

				// Stores the negated, scaled link position. Averaging these pans the view onto the
				// way back to the previous map.
				if(_point.m_destinationZoneID == m_previousZoneMap)
				{
					_links.Add(new Vector2(-tx*m_mapScale, -ty*m_mapScale));
				}
				
				GameObject prefabTemplate = null;
				// LEFT and RIGHT share the top prefab with the top orientations. An orientation
				// not listed leaves the template null.
				switch(_point.m_mappointOrientation)
				{
				case MapLinkOrientation.TOP:
				case MapLinkOrientation.TOP_RIGHT:
				case MapLinkOrientation.RIGHT:
				case MapLinkOrientation.LEFT:
				case MapLinkOrientation.TOP_LEFT:
					prefabTemplate = m_btnMapZoneLinkTopTemplate;
					break;
				case MapLinkOrientation.BOTTOM_RIGHT:
				case MapLinkOrientation.BOTTOM:
				case MapLinkOrientation.BOTTOM_LEFT:
					prefabTemplate = m_btnMapZoneLinkBottomTemplate;
					break;
				}
				
				CBtnMapZoneLink _zoneLink = new CBtnMapZoneLink(prefabTemplate, 
																m_scrollingArea, 
																tx, 
																ty, 
																mapLinkTo, 
																_point);
                m_mapLinks.Add(_zoneLink);
			}
			else if(_point.m_type == POINT_TYPE.POINT_STONE)
			{
				if(KnownPoint(_point.m_spawnPointID))
				{
					GameObject prefabTemplate = null;
					switch(_point.m_mappointOrientation)
					{
					case MapLinkOrientation.LEFT:
					case MapLinkOrientation.TOP_LEFT:
						prefabTemplate = m_btnWaypointTopLeftTemplate;
						break;
					case MapLinkOrientation.TOP:
						prefabTemplate = m_btnWaypointTopTemplate;
						break;
					case MapLinkOrientation.TOP_RIGHT:
					case MapLinkOrientation.RIGHT:
						prefabTemplate = m_btnWaypointTopRightTemplate;
						break;
					case MapLinkOrientation.BOTTOM_LEFT:
						prefabTemplate = m_btnWaypointBottomLeftTemplate;
						break;
					case MapLinkOrientation.BOTTOM:
						prefabTemplate = m_btnWaypointBottomTemplate;
						break;
					case MapLinkOrientation.BOTTOM_RIGHT:
						prefabTemplate = m_btnWaypointBottomRightTemplate;
						break;
					}
					
					float tx = (((_point.m_x - _map.m_left) / _map.m_Width) - 0.5f) * m_ImgMapTexture.mainTexture.width;
					float ty = (((_point.m_z - _map.m_bottom) / _map.m_Height) - 0.5f) * m_ImgMapTexture.mainTexture.height;
					
					CBtnWaypoint _waypoint = new CBtnWaypoint(prefabTemplate, 
																m_scrollingArea, 
																_point.m_spawnPointID,
																tx, 
																ty, 
																_point.m_pointName,
																_point.m_freeTravel,
																_point.m_mappointOrientation);
					m_mapWaypoints.Add(_waypoint);
				}
			}
		}
		
		// Updated after the loop, so the comparison above still saw the zone shown before this
		// load.
		m_previousZoneMap = m_currentZoneMap;
		// center the map on the links
		if(_links.Count > 0)
		{
			float total_x = 0;
			float total_y = 0;
			for(int i = 0; i < _links.Count; i++)
			{
				total_x += _links[i].x;
				total_y += _links[i].y;
			}
			
			// The pan is not clamped here. A later movePanel or setScale clamps it.
			m_panelx = total_x / _links.Count;
			m_panely = total_y / _links.Count;
		}
	}
	
	/// <summary>
	/// Sets the smallest allowed scale, then setScale(1) applies it, counter-scales the icons and
	/// re-clamps the pan. The guard skips this while the map width is still 0.
	/// </summary>
	private void ZoomOutFully()
	{
		if(m_mapWidth > 0)
		{
			m_mapScale = m_currentMapArea.z / m_mapWidth;
			setScale(1f);
		}
	}
	
    /// <summary>
    /// Unloads the map texture, destroys the texture component and its object, then the links and
    /// waypoints.
    /// </summary>
    internal void Destroy()
    {
		Resources.UnloadAsset(m_ImgMapTexture.mainTexture);
		GameObject.Destroy(m_ImgMapTexture);
		GameObject.Destroy(m_ImgMapTexture.gameObject);
		DestroyObjects();
		
		m_ImgMapTexture = null;
    }
	
	/// <summary>
	/// The back button returns to the game screen and clears teleport popups. The toggle flips the
	/// area list and saves the choice. A zone link loads its destination map. A waypoint opens one
	/// of three popups: a plain teleport if the player is not over-encumbered or the waypoint is
	/// free travel, a use-item teleport if a token is held, and otherwise a refusal.
	/// </summary>
	internal void buttonPressed(GameObject gameObject)
	{
		if(gameObject == m_btnBack)
		{
			m_game.setNextScreen(CGame.GameScreen.Game);
			m_game.m_controller.m_popupHUD.RemovePopupType(PopupDataContainer.POPUP_TYPE.POPUP_TELEPORT);
			m_game.m_controller.m_popupHUD.RemovePopupType(PopupDataContainer.POPUP_TYPE.POPUP_NO_TELEPORT);
			m_game.m_controller.m_popupHUD.RemovePopupType(PopupDataContainer.POPUP_TYPE.POPUP_TELEPORT_USING_ITEM);
		}
		else if(gameObject == m_btnOpenAreaPanel)
		{
			 UISprite buttonSprite = m_btnOpenAreaPanel.GetComponentInChildren<UISprite>();
			if(buttonSprite.spriteName == m_openAreaSpriteName)
			{
				buttonSprite.spriteName = m_closeAreaSpriteName;
				m_objPnlLeft.SetActive(true);
				m_leftBackground.enabled = true;
				MoveByOffSet(true);
				
				GameSettings.instance.SetShowMapList(true);
			}
			else
			{
				buttonSprite.spriteName = m_openAreaSpriteName;
				m_objPnlLeft.SetActive(false);
				m_leftBackground.enabled = false;
				MoveByOffSet(false);
				
				GameSettings.instance.SetShowMapList(false);
			}
		}
		else
		{
			for(int i = 0; i < m_mapLinks.Count; i++)
			{
				if(m_mapLinks[i].m_rootObject == gameObject)
				{
					ChangeMapToZoneId(m_mapLinks[i].m_mapPoint.m_destinationZoneID, 
							new Vector2(m_mapLinks[i].m_mapPoint.m_x, m_mapLinks[i].m_mapPoint.m_z));
					return;
				}
			}
			
			for(int i = 0; i < m_mapWaypoints.Count; i++)
			{
				if(m_mapWaypoints[i].m_rootObject == gameObject)
				{
					m_game.m_controller.m_popupHUD.RemovePopupType(PopupDataContainer.POPUP_TYPE.POPUP_TELEPORT);
					m_game.m_controller.m_popupHUD.RemovePopupType(PopupDataContainer.POPUP_TYPE.POPUP_NO_TELEPORT);
					m_game.m_controller.m_popupHUD.RemovePopupType(PopupDataContainer.POPUP_TYPE.POPUP_TELEPORT_USING_ITEM);
					
					if(m_bOverEncumbered == false || m_mapWaypoints[i].m_freeTravel == true)
						m_game.m_controller.AddConfirmPopup(m_mapWaypoints[i].m_label, 
						                                    PopupDataContainer.POPUP_TYPE.POPUP_TELEPORT, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, 
						                                    m_mapWaypoints[i].m_linkID, 0,
						                                    m_mapManager.GetCurrentMap().m_zoneID);
					else if(m_hasTeleportToken)
					{
						string itemName = m_game.m_playersInvent.GetItemOfInventoryIDType(5).getItemName();
						m_game.m_controller.AddConfirmPopup("Do you want to use a " + itemName 
						   + " to fast-travel to " + m_mapWaypoints[i].m_label + "?", PopupDataContainer.POPUP_TYPE.POPUP_TELEPORT_USING_ITEM,
							HW_SOUND_EFFECT_ID.HW_SEI_POPUP, 
						    m_mapWaypoints[i].m_linkID, 0, 
							m_mapManager.GetCurrentMap().m_zoneID);
					}
					else
						m_game.m_controller.AddConfirmPopup(string.Empty, PopupDataContainer.POPUP_TYPE.POPUP_NO_TELEPORT, 
							HW_SOUND_EFFECT_ID.HW_SEI_POPUP, 
							m_mapWaypoints[i].m_linkID, 0,
							m_mapManager.GetCurrentMap().m_zoneID);
					
					return;
				}
			}
		}
	}
	
	/// <summary>
	/// Switches between the clipped and full areas, updates the split used by movePanel, applies
	/// the area to the clip panel, resets the pan to the area's x, and zooms fully out.
	/// </summary>
	private void MoveByOffSet(bool shouldMove)
	{
		if(shouldMove)
		{
			m_currentMapArea = m_clippedMapArea;
			currentPanelSplit = clippedPanelSplit;
		}
		else
		{
			m_currentMapArea = m_originalMapArea;
			currentPanelSplit = 0f;
		}
		
		m_pnlClipped.baseClipRegion = m_currentMapArea;
		
		m_panelx = m_currentMapArea.x;
		m_panely = 0f;
		movePanel(0f, 0f, true);
		
		m_scrollingArea.transform.localPosition = new Vector3(m_currentMapArea.x, 0f, 0f);		// Always left edge with panels enabled.
		
		ZoomOutFully();
	}
	
	// Changing the map via the left panel.
	public void ChangeMapToZoneId(int zoneId, Vector2 point)
	{
		// Also reached from zone-link clicks in buttonPressed.
		loadMap(zoneId);
		// Icon positions are worked out against the displayed map, so NPC, party and player icons
		// are cleared when another zone is shown. Returning to the player's zone rebuilds them and
		// centres on the player. ZoomOutFully then resets the zoom in both cases.
		if(m_game.m_zone != m_currentZoneMap)
		{
			RemoveAllIcons();
			RemovePlayerIcon();
			movePanel(0f, 0f, true);
		}
		else
		{
			UpdateMapIcon();
			AddPlayerToMap();
			CenterOnPlayer();
		}
		
		ZoomOutFully();
	}
	
	// this function checks if we're at a stationary index, if not,
	// we need to find the index again and make sure we don't put the second touch down in the first touch's place
    private int getTouchWithFingerID(int fingerID)
	{
		// if fingerID is -1, that means that whoever called this is trying to find a stationary fingerID
		if(fingerID == -1)
		{
			return -1;
		}
		
		// go through all the touches and find the one we're searching for
		for(int i = 0 ; i < Input.touchCount ; i++)
		{
			if(Input.touches[i].fingerId == fingerID)
			{
				return i;
			}
		}
		
		return -1;
	}
}
