/*
 * Runs the inventory screen. It builds its own animated copy of the player model, seen through a
 * separate character camera, and lays out the equipment slots for one of three equipment pages. It
 * shows the bag icons through an InventoryContainer and turns icon presses, drags and drops into
 * equip, unequip, swap, bind-confirm and item-popup actions. Awake finds the scene objects and
 * sets up the model, the container and the sort popup, then calls layout, which fills the icon
 * atlas before it builds any icons. Each Update steps the zoom animation, keeps the appearance
 * toggles in line with the character data, and re-lays out the bag once the sort popup asks to
 * close. The handlers share m_draggedIcon, the current equipment page, the inventory filter and
 * the zoom and offset values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The handler interfaces let icons, item popups, the delete popup and buttons call back into this
/// component; Awake passes this component to CUtilities.SetUpButtonManager.
/// </summary>
class CUI_Inventory : MonoBehaviour, IItemDeletePopupHandler, iItemPopupHandler, IButtonHandler, IIconProcessor {
	#region Constants
	/// <summary>
	/// Size in unscaled UI units of each equipment icon and of its slot background sprite; the bag
	/// icon refresh multiplies it by CController.m_uiScaling.
	/// </summary>
	private const float BOX_SIZE = 48.0f;
	private const float BOX_SEPARATION = 12.0f;
	/// <summary>
	/// Local x of each of the 20 equipment slots under the equipment anchor, indexed by slot
	/// number: 0-6 belong to the equipment page, 7-14 to jewellery and 15-19 to fashion, as
	/// GetStartOfSection and GetEndOfSection split them.
	/// </summary>
	private readonly int[] SLOTS_X = new int[20] { 100, -100, -100, 100, -100, -100, 100, 100, -100, -100, 100, 100, -100, 100, -100, -100, -100, 100, -100, 100 };
	/// <summary>
	/// Local y of each slot, with the same indexing as SLOTS_X; getScreenCoordsFromEquipmentCoords
	/// turns both into screen pixels for hit tests.
	/// </summary>
	private readonly int[] SLOTS_Y = new int[20] { -190, -69, -128, -251, -251, -190, -128, -69, -190, -251, -190, -251, -128, -128, -69, -83, -155, -235, -235, -155 };
	/// <summary>
	/// Local z and y of the model root when zoomed out; Awake places the model at these values and
	/// the current and target zoom values start here.
	/// </summary>
	private const float ZOOM_OUT_Z = 2.6f;
	private const float ZOOM_OUT_Y = -1.0f;
	/// <summary>
	/// Local z and y of the model root when zoomed in; the model moves closer (smaller z) and lower
	/// (smaller y) than when zoomed out.
	/// </summary>
	private const float ZOOM_IN_Z = 1.0f;
	private const float ZOOM_IN_Y = -1.4f;
	/// <summary>
	/// Seconds one full zoom takes; the per-second zoom speeds and the offset decay speed are
	/// derived from it.
	/// </summary>
	private const float ZOOM_TIME = 0.5f;
	/// <summary>
	/// Clamp range for m_offsetY, the vertical shift applied by dragging over the model while fully
	/// zoomed in.
	/// </summary>
	private const float MAX_OFFSET_Y = 1.1f;
	private const float MIN_OFFSET_Y = -0.1f;
	#endregion
	#region Members
	private GameObject m_pnlMainButton, m_pnlInventory, m_dragScrollObj;
	private GameObject scrollInventoryUp, scrollInventoryDown;
	private GameObject m_ancInventory, m_btnArmour, m_btnBack, m_btnEquipment, m_btnFashion, m_btnJewelry, m_btnOther, m_btnWeapons, m_btnZoomIn, m_btnZoomOut, m_btnSort;
	private GameObject m_sortInventoryPopupObj;
	private SortInventoryPopup m_sortInventoryPopup;
	private bool m_bFiltered;
	private UIToggle m_chkHideEquip, m_chkShowHelmet;
	private Camera m_characterCam;
	private GameObject m_equipmentAnchor;
	private UIScrollBar m_scrollBar;
	private UISprite m_EquipmentOverlay;
	
	/// <summary>
	/// Set in Awake to 60 times the UI scale. It is the edge length of each slot hit box in
	/// GetSlotSuitableForItem and the margin in the bag-area tests in IconUp.
	/// </summary>
	private float SCALED_BOX_SEPARATION = 0;
	
	internal CMD5_ModelController m_pcModel;
	/// <summary>
	/// Screen-pixel corner of the bag area, with y measured down from the top; IconUp compares drop
	/// points against these values less half a separation to tell the bag area from the equipment
	/// area.
	/// </summary>
	private float INVENTORY_DRAW_STARTX;
	private float INVENTORY_DRAW_STARTY;
	
	/// <summary>
	/// Viewport rect of the character camera as found in the scene, captured in Awake before resize
	/// rescales it.
	/// </summary>
	private float m_characterCamDefaultX;
	private float m_characterCamDefaultY;
	
	
	/// <summary>
	/// Result returned by the sort popup; layoutInventory uses it instead of the full inventory
	/// only while m_bFiltered is true.
	/// </summary>
	private CInventory m_filteredInventory = new CInventory();
	
	/// <summary>
	/// Icon currently lifted by IconPressed; IconUp and ResetEquipmentIconToSlot read it, and drops
	/// set it back to null.
	/// </summary>
	private CIcon m_draggedIcon;
	
	
	/// <summary>
	/// Icons for the current equipment page only, in slot order from the page start, so list
	/// position plus GetStartOfSection gives the slot index.
	/// </summary>
	private List<CIcon> m_EquipmentIcons = new List<CIcon>();
	
	private GENDER m_currentGender = GENDER.GENDER_MALE;
	
	/// <summary>
	/// Starts at 3; Awake raises it to 4 when there is room for a fourth column.
	/// </summary>
	private int m_numColumns = 3;
	
	private CGame m_game;
	
	public int m_scrollbarHeight = 0;
	
	private float m_characterCamDefaultWidth = 1.0f;
	private float m_characterCamDefaultHeight = 1.0f;
	/// <summary>
	/// Current and target zoom; UpdatePage moves the current values toward the targets each frame,
	/// and the zoom buttons only change the targets.
	/// </summary>
	private float m_current_zoom_z = ZOOM_OUT_Z;
	private float m_current_zoom_y = ZOOM_OUT_Y;
	/// <summary>
	/// Speed at which m_offsetY returns to zero while the model zooms out; the zoom buttons
	/// recompute it from the current offset.
	/// </summary>
	private float m_offsetChangePerSec = 2.4f;
	
	private float m_target_zoom_z = ZOOM_OUT_Z;
	private float m_target_zoom_y = ZOOM_OUT_Y;
	
	/// <summary>
	/// Extra y shift of the model from vertical drags while zoomed in, kept within
	/// MIN_OFFSET_Y..MAX_OFFSET_Y.
	/// </summary>
	private float m_offsetY = 0.0f;
	private float m_characterAngle = 0.0f;
	
	/// <summary>
	/// Zoom speeds that cover a full zoom in ZOOM_TIME: z moves (2.6 - 1.0) / 0.5 = 3.2 units per
	/// second and y moves (-1.0 - -1.4) / 0.5 = 0.8 units per second.
	/// </summary>
	private float m_zoomZPerSec = (ZOOM_OUT_Z - ZOOM_IN_Z) / ZOOM_TIME;
	private float m_zoomYPerSec = (ZOOM_OUT_Y - ZOOM_IN_Y) / ZOOM_TIME;

	/// <summary>
	/// Set by refreshModel; UpdateSubtype waits until the rebuilt model is fully loaded before it
	/// restarts the idle animation and clears this flag.
	/// </summary>
	private bool m_subtypeChanged = false;
	
	private CItemPopup m_itemPopup;
	
	private GameObject m_deletePopupTemp;
	
	private ItemDeletePopup m_deletepopup;
	
	/// <summary>
	/// Pointer position at the last equipment drag step, so IconDragged(GameObject) can move the
	/// icon by the change in position.
	/// </summary>
	private Vector3 m_lastMousePos = new Vector3();
	
	private Vector2 m_dragAmount = new Vector2(0.0f, 0.0f);
	
	/// <summary>
	/// Size in screen units of the equipment overlay collider, used to turn drag amounts into
	/// ratios; it stays (1, 1) if the overlay has no BoxCollider.
	/// </summary>
	private Vector2 m_characterDraggableSpace = new Vector2(1.0f, 1.0f);
	
	/// <summary>
	/// Wall-clock time of the previous UpdatePage call; the zoom animation runs on DateTime.Now
	/// differences rather than on Unity frame time.
	/// </summary>
	private DateTime m_lastInventUpdateTime = DateTime.Now;
	
	/// <summary>
	/// Saved by closePopup so that the next item popup opens where the previous one was.
	/// </summary>
	private Vector3 m_itemPopupPosition = new Vector3(0.0f, 0.0f, 0.0f);
	
	/// <summary>
	/// One slot background object per equipment icon on the current page; layoutEquipment destroys
	/// and rebuilds them together with the icons.
	/// </summary>
	private List<GameObject> m_backgroundEquipmentIcons = new List<GameObject>();
	
	/// <summary>
	/// Widget depths: equipment and bag icons sit at 2, and a lifted icon goes to 3 so it draws
	/// above them.
	/// </summary>
	internal static int EQUIPMENT_DEPTH = 2;
	
	internal static int INVENT_DEPTH = 2;
	
	internal static int DRAG_DEPTH = 3;
	
	private EQUIPMENT_PAGE m_currentEquipmentPage = EQUIPMENT_PAGE.EQUIPMENT;
	
	private Material m_iconBackground;
	
	/// <summary>
	/// Filled by FillAtlasManager with every icon texture the screen may show; GetAtlasForSprite
	/// returns this one manager for every sprite name.
	/// </summary>
	private Texture2DAtlasManager m_iconAtlasManager = new Texture2DAtlasManager();
	
	/// <summary>
	/// Owns the bag icons, their layout, scrolling and index lookups; this class only passes items
	/// and icons in and out.
	/// </summary>
	private InventoryContainer m_inventoryItemContainer = new InventoryContainer();
	
	/// <summary>
	/// Lets the first Update enable the foreground camera and report to CGame that the screen has
	/// finished loading, once only.
	/// </summary>
	private bool m_bFirstUpdate = true;
	/// <summary>
	/// Only ever set to true in the shown code, in UpdatePage.
	/// </summary>
	private bool m_showDefaultArrows = false;

	private Camera m_foregroundCam = null;

	private Assets.Main.Script.FavouriteItem favouriteItemFunctionality = null;
	#endregion
	
	
	private void Awake() {
		// For example, a UI scale of 1.5 gives a separation of 90 pixels.
		SCALED_BOX_SEPARATION = 60 * CController.m_uiScaling;
		INVENTORY_DRAW_STARTX = 0.6f * Screen.width + SCALED_BOX_SEPARATION / 2f;
		// A fourth column is used when the width left after three columns is more than one
		// separation; at a width of 1280 and scale 1, the start x is 768 + 30 = 798, the right
		// edge of three columns is 978, and 302 > 60, so 4 columns are used.
		if ((Screen.width - (INVENTORY_DRAW_STARTX + m_numColumns * SCALED_BOX_SEPARATION)) > SCALED_BOX_SEPARATION)
		{
			m_numColumns = 4;
		}
		INVENTORY_DRAW_STARTY = 0.22f * Screen.height + (SCALED_BOX_SEPARATION / 2f);
		// Any exception in this block is discarded, which can leave m_game or m_pcModel null;
		// later code checks both in several places.
		try {
            m_game = GameObject.Find("GameController").GetComponent<CGame>();
            m_game.m_UI_Inventory = this;
            favouriteItemFunctionality = new Assets.Main.Script.FavouriteItem(m_game);
			CPlayableCharacter player = m_game.GetPlayer();
			// The inventory model is only built when the in-game player has both a model base and
			// a model controller; otherwise m_pcModel stays null and Update skips all model work.
			if (player.GetModelBase() != null && player.GetModelController() != null)
			{
				CMD5_ModelController oldModelController = player.GetModelController();
				// A separate model is built from the character data at Immediate priority, so the
				// in-game model is left as it is.
				CMD5_Model charModel = new CMD5_Model(m_game.m_controller.m_resourceManager, m_game.m_controller, player.CharacterData, player.GetCharacterType(), "inventory model", CBGLoadingTask.Priority.Immediate);
				charModel.setLabel("inventory model");
				charModel.HasShadows(false);
				// The model is placed under the "Character Camera" object and put on its layer so
				// that it is rendered by that camera.
				GameObject characterModelTemplate = CUtilities.RecursiveFind(base.gameObject, "Character Camera");
				m_characterCam = characterModelTemplate.GetComponent<Camera>();
				charModel.m_rootObjectTransform.parent = characterModelTemplate.transform;
				charModel.setLayer(characterModelTemplate.layer);
				// The scene's default rect is read before resize() replaces it with a scaled one.
				m_characterCamDefaultHeight = m_characterCam.rect.height;
				m_characterCamDefaultWidth = m_characterCam.rect.width;
				m_characterCamDefaultX = m_characterCam.rect.x;
				m_characterCamDefaultY = m_characterCam.rect.y;
                // A 180-degree turn about the up axis makes the model face the character camera.
                charModel.m_rootObjectTransform.localRotation = Quaternion.AngleAxis(180.0f, Vector3.up);
				charModel.m_rootObjectTransform.localPosition = new Vector3(0.0f, ZOOM_OUT_Y, ZOOM_OUT_Z);
				m_pcModel = new CMD5_ModelController(m_game.m_controller, charModel, 1.0f);
				// The offhand display state is copied from the in-game controller so both models
				// show the offhand the same way.
				m_pcModel.SetHideOffhandOutOfCombat(oldModelController.GetHideOffhandOutOfCombat());
				m_pcModel.SetOffhandHidden(oldModelController.GetOffhandHidden());
				m_pcModel.m_currentModel.SetToAlwaysAnimate();
				m_pcModel.setAnimation(BASIC_ANIMATIONS.BASIC_ANIMATIONS_UI_SCREEN_IDLE, m_game.GetPlayer().GetSubType());
				m_pcModel.playAnimation(true, true);
			}
		}
		catch (Exception) {
		}
		
		// The foreground camera is found here but only enabled on the first Update.
		m_foregroundCam = CUtilities.RecursiveFind( base.gameObject, "foregroundCamera" ).GetComponent<Camera>();

		
		m_pnlMainButton = CUtilities.RecursiveFind(this.gameObject, "pnlMainButton");
		
		m_pnlInventory = CUtilities.RecursiveFind(this.gameObject, "pnlInventory");
		
		m_dragScrollObj = CUtilities.RecursiveFind(this.gameObject, "DragScrollObj");
		
		scrollInventoryUp = CUtilities.RecursiveFind(this.gameObject, "scrollInventoryUp");
		scrollInventoryDown = CUtilities.RecursiveFind(this.gameObject, "scrollInventoryDown");
		
		m_ancInventory = CUtilities.RecursiveFind(this.gameObject, "Inventory Anchor");
		
		m_btnArmour = CUtilities.RecursiveFind(this.gameObject, "btnArmour");
		
		m_btnBack = CUtilities.RecursiveFind(this.gameObject, "btnBack");
		
		m_btnEquipment = CUtilities.RecursiveFind(this.gameObject, "btnEquipment");
		
		m_btnFashion = CUtilities.RecursiveFind(this.gameObject, "btnFashion");
		// The fashion and jewellery page toggles start off, so the equipment page starts as the
		// selected page.
		m_btnFashion.gameObject.GetComponent<UIToggle>().value = false;
		
		m_btnJewelry = CUtilities.RecursiveFind(this.gameObject, "btnJewelry");
		m_btnJewelry.gameObject.GetComponent<UIToggle>().value = false;
		
		m_btnOther = CUtilities.RecursiveFind(this.gameObject, "btnOther");
		
		m_btnWeapons = CUtilities.RecursiveFind(this.gameObject, "btnWeapons");
		
		m_btnZoomIn = CUtilities.RecursiveFind(this.gameObject, "btnZoomIn");
		
		m_btnZoomOut = CUtilities.RecursiveFind(this.gameObject, "btnZoomOut");
		
		m_equipmentAnchor = CUtilities.RecursiveFind(this.gameObject, "EquipmentAnchor");
		
		GameObject chkHideEquipButton = CUtilities.RecursiveFind(this.gameObject, "chkHideEquip");
		m_chkHideEquip = chkHideEquipButton.GetComponent<UIToggle>();
		
		chkHideEquipButton = CUtilities.RecursiveFind(this.gameObject, "chkShowHelmet");
		m_chkShowHelmet = chkHideEquipButton.GetComponent<UIToggle>();
		
		// Found with a scene-wide GameObject.Find, unlike the other controls, which are searched
		// for under this object.
		m_btnSort = GameObject.Find("btnSort");
		
		// With a game, the checkboxes start from the character's appearance and the container gets
		// the number font and the last filter used; without one, the filter defaults to ARMOUR.
		if (m_game != null)
		{
			m_currentGender = m_game.GetPlayer().GetGender();
			m_chkHideEquip.value = m_game.GetPlayer().CharacterData.GetAppearance().GetShowFashion();
			m_chkShowHelmet.value = m_game.GetPlayer().CharacterData.GetAppearance().GetShowHeadGear();
			m_inventoryItemContainer.SetUp(m_dragScrollObj, m_pnlInventory.GetComponent<UIPanel>(), this, m_currentGender, m_game.m_NumberFont);
			m_inventoryItemContainer.InventFilter = m_game.m_lastInventoryButton;
		}
		else
		{
			m_inventoryItemContainer.SetUp(m_dragScrollObj, m_pnlInventory.GetComponent<UIPanel>(), this, m_currentGender, null);
			m_inventoryItemContainer.InventFilter = FILTER_TYPE.ARMOUR;
		}
		// resize() runs after SetUp because it calls Resize on the container and reads the
		// inventory panel's clip region.
		resize();
		m_EquipmentOverlay = CUtilities.RecursiveFind(this.gameObject, "EquipmentOverlay").GetComponent<UISprite>();
		// Pressing and dragging on the overlay over the character rotates the model and pans it
		// vertically; see equipmentDragged.
		UIEventListener.Get(m_EquipmentOverlay.gameObject).onPress += equipmentPressed;
		UIEventListener.Get(m_EquipmentOverlay.gameObject).onDrag += equipmentDragged;
		
		BoxCollider m_characterDraggableSpaceObj = m_EquipmentOverlay.gameObject.GetComponent<BoxCollider>();
		
		
		// The collider size is scaled by the overlay's scale and the UI scale; for example, a
		// 200x300 collider at scale 1 and UI scale 2 gives a draggable space of 400x600.
		if (m_characterDraggableSpaceObj != null)
		{
			float x = m_EquipmentOverlay.transform.localScale.x * CController.m_uiScaling * m_characterDraggableSpaceObj.size.x;
			float y = m_EquipmentOverlay.transform.localScale.y * CController.m_uiScaling * m_characterDraggableSpaceObj.size.y;
			m_characterDraggableSpace = new Vector2(x, y);
		}
		
		m_scrollBar = CUtilities.RecursiveFind(this.gameObject, "sbMainInventory").GetComponent<UIScrollBar>();
		
		m_scrollBar.value = 0f;
		
		CUtilities.SetUpButtonManager(this);
		
		m_deletePopupTemp = (GameObject)Resources.Load("prefabs/pnlItemDeletePopup");
		
		GameObject tempInvSortPopup = (GameObject)Resources.Load("prefabs/pnlSortInventoryPopup");
		
		// The sort popup is created once, hidden under the main button panel, and reused; Update
		// hides it again when it sets PopupNeedsClosed.
		m_sortInventoryPopupObj = (GameObject)GameObject.Instantiate(tempInvSortPopup);
		m_sortInventoryPopupObj.transform.parent = m_pnlMainButton.transform;
		m_sortInventoryPopupObj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		m_sortInventoryPopupObj.SetActive(false);
		m_sortInventoryPopup = m_sortInventoryPopupObj.GetComponent<SortInventoryPopup>();
		m_sortInventoryPopup.SetInventoryToSort(m_game.m_playersInvent);
		
		// Opening the inventory clears the inventory flash on the HUD.
		CGame.GameHUD.m_HudCamera.GetComponentInChildren<GUIHighlightElements>().flash_inventory = false;
		if ( m_game != null )
		{
			layout();
		}
		
		// The filter tab toggles are set to match the filter kept from the last visit; ARMOUR
		// needs no change.
		if (m_inventoryItemContainer.InventFilter == FILTER_TYPE.WEAPONS)
		{
			m_btnArmour.gameObject.GetComponent<UIToggle>().startsActive = false;
			m_btnWeapons.gameObject.GetComponent<UIToggle>().startsActive = true;
			m_btnWeapons.gameObject.GetComponent<UIToggle>().value = true;
		}
		else if (m_inventoryItemContainer.InventFilter == FILTER_TYPE.OTHER)
		{
			m_btnArmour.gameObject.GetComponent<UIToggle>().startsActive = false;
            m_btnOther.gameObject.GetComponent<UIToggle>().startsActive = true;
			m_btnOther.gameObject.GetComponent<UIToggle>().value = true;
		}
		
		// The character camera is only enabled when the model setup found it.
		if (m_characterCam != null)
		{
			m_characterCam.enabled = true;
		}
	}

	/// <summary>
	/// Called once, from the first Update.
	/// </summary>
	private void EnableCameras()
	{
		m_foregroundCam.enabled = true;
	}
	
	/// <summary>
	/// Collects the icon texture names the screen can draw and builds them into atlases before any
	/// icon is created; layout calls it first.
	/// </summary>
	private void FillAtlasManager()
	{
		List<string> textureList = new List<string>();
		
		for (int iItems = 0; iItems < m_game.m_playersInvent.m_InventoryItems.Count; iItems++)
		{
			CItem item = m_game.m_playersInvent.m_InventoryItems[iItems];
			CItemTemplate itemTemplate = item.m_itemTemplate;
			// A missing template is loaded on demand by server ID; if it is still missing
			// afterwards, that item adds no texture.
			if (itemTemplate == null)
			{
				m_game.m_controller.m_masterItemsManager.LoadSpecificItemTemplate(item.m_ServerInventoryID);
				item.m_itemTemplate = m_game.m_controller.m_masterItemsManager.GetItemTemplateForID(item.m_ServerInventoryID);
				itemTemplate = item.m_itemTemplate;
			}
			if ( itemTemplate != null )
			{
				textureList.Add(item.m_itemTemplate.getIconImage( m_currentGender ));
			}
		}
		
		CItem[] theEquipment = m_game.m_playersInvent.m_EquipedItems;
		for (int iEquipmentItems = 0; iEquipmentItems < theEquipment.Length; iEquipmentItems++)
		{
			CItem item = theEquipment[iEquipmentItems];
			// Only occupied slots add their item icon and that slot's empty-slot sprite name.
			if ( item != null )
			{
				textureList.Add(item.m_itemTemplate.getIconImage( m_currentGender ));
				textureList.Add(getEmptyEquipmentIconName( iEquipmentItems ));
			}
		}
		// The favourite overlay sprite is added once, and every name is looked up under the
		// "Icons/" folder.
		textureList.Add("favourite_overlay");
		for (int iTextures = 0; iTextures < textureList.Count; iTextures++)
		{
			m_iconAtlasManager.AddTextureNameToLoadList("Icons/" + textureList[iTextures]);
		}
		m_iconAtlasManager.BuildAtlasList("Unlit/Transparent Colored");
	}
	
	private void resize()
	{
		// These objects are found by name across the scene, not under this object.
		CController.resizeObject(GameObject.Find("EquipmentAnchor"));
		CController.resizeObject(GameObject.Find("anchorCharBack"));
		CController.resizeObject(GameObject.Find("scrollbarAnchorInventory"));
		CController.resizeObject(m_btnBack);
		CController.resizeObject(m_btnEquipment);
		CController.resizeObject(m_btnFashion);
		CController.resizeObject(m_btnJewelry);
		CController.resizeObject(m_btnOther);
		CController.resizeObject(m_btnArmour);
		CController.resizeObject(m_btnWeapons);
		CController.resizeObject(m_btnSort);
		
		// Passes fixed fractions to the container's Resize.
		m_inventoryItemContainer.Resize(0.585f, 0.215f, 0.376f, 0.77f);
		
		Vector4 iconPanel = m_pnlInventory.GetComponent<UIPanel>().baseClipRegion;
		// The drag-scroll object starts at the centre of the inventory panel's base clip region.
		m_dragScrollObj.transform.localPosition = new Vector3(iconPanel.x, iconPanel.y);
		
		if (m_characterCam != null)
		{
			// The rect is scaled by UI scale / (screen / 480) in width and UI scale / (screen /
			// 320) in height. At a width of 960 and scale 1 the factor is 0.5, so a default width
			// of 0.4 becomes 0.2 and x moves right by 0.1 to keep the view centred; y moves by the
			// whole height difference so the top edge stays fixed.
			float charHalfWidth = (float)Screen.width / 240f / 2f;
			float charHalfHeight = (float)Screen.height / 160f / 2f;
			float widthScaleFactor = CController.m_uiScaling / (charHalfWidth);
			float heightScaleFactor = CController.m_uiScaling / (charHalfHeight);
			float charWidth = m_characterCamDefaultWidth * widthScaleFactor;
			float charHeight = m_characterCamDefaultHeight * heightScaleFactor;
			float widthDiff = m_characterCamDefaultWidth - charWidth;
			float heightDiff = m_characterCamDefaultHeight - charHeight;
			float newX = m_characterCamDefaultX + (widthDiff / 2f);
			float newY = m_characterCamDefaultY + heightDiff;
			m_characterCam.rect = new Rect(newX, newY, charWidth, charHeight);
		}
	}
	
	/// <summary>
	/// Sizes the drag collider to the panel's width and to the content height lowestY, with its top
	/// edge at the top of the clip region (y + w/2). For example, a clip y of 0, w of 400 and
	/// lowestY of 1000 give a centre of -300, spanning 200 down to -800.
	/// </summary>
	private void UpdateDragScrollCollider(float lowestY)
	{
		BoxCollider dragCollider = m_dragScrollObj.GetComponent<BoxCollider>();
		Vector4 iconPanel = m_pnlInventory.GetComponent<UIPanel>().finalClipRegion;
		float yOffsetFromCenter = lowestY / 2f - iconPanel.w / 2f - (iconPanel.y);
		m_dragScrollObj.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
		dragCollider.size = new Vector3(iconPanel.z, lowestY, 0.0f);
		dragCollider.center = new Vector3(iconPanel.x, -yOffsetFromCenter, 0.0f);
	}
	
	/// <summary>
	/// Rebuilds the inventory model from the current character data and keeps its zoom position and
	/// drag rotation.
	/// </summary>
	internal void refreshModel()
	{
		CPlayableCharacter player = m_game.GetPlayer();
		if (player.GetModelBase() != null && player.GetModelController() != null)
		{
			// Position and rotation are saved before RefreshModel and written back after it, so
			// that the rebuild does not reset the zoom or the rotation.
			Transform oldTransform = m_pcModel.m_currentModel.m_rootObjectTransform;
			Vector3 oldPosition = oldTransform.localPosition;
			Quaternion oldRotation = oldTransform.localRotation;
			m_pcModel.m_currentModel.SetToAlwaysAnimate();
			m_pcModel.m_currentModel.RefreshModel(player.CharacterData, CBGLoadingTask.Priority.Immediate);
			// The animation cannot be restarted until the rebuilt model has loaded, so the flag
			// defers that work to UpdateSubtype.
			m_subtypeChanged = true;
			m_pcModel.m_currentModel.setScale(1.0f);
			m_pcModel.loadParticleAttachments();
			oldTransform.localRotation = oldRotation;
			oldTransform.localPosition = oldPosition;
			m_pcModel.SetHideOffhandOutOfCombat(player.GetModelController().GetHideOffhandOutOfCombat());
			m_pcModel.m_currentModel.HasShadows(false);
		}
	}
	
	private void UpdateSubtype()
	{
		// Does nothing until refreshModel has set the flag and the model reports m_isFullyLoaded,
		// then restarts the idle animation for the current subtype exactly once.
		if (m_subtypeChanged && m_pcModel.m_currentModel != null && m_pcModel.m_currentModel.m_isFullyLoaded)
		{
			int newSubtype = m_game.GetPlayer().GetSubType();
			m_pcModel.resetAnimation(true);
			m_pcModel.setAnimation(BASIC_ANIMATIONS.BASIC_ANIMATIONS_UI_SCREEN_IDLE, newSubtype);
			m_pcModel.playAnimation(true, true);
			// Subtype 11 sets hide-offhand-out-of-combat and any other subtype clears it.
			if (newSubtype == 11)
			{
				m_pcModel.SetHideOffhandOutOfCombat(true);
			}
			else
			{
				m_pcModel.SetHideOffhandOutOfCombat(false);
			}
			m_subtypeChanged = false;
		}
	}
	
	private void Update() {
		// Runs once, on the first frame after Awake.
		if (m_bFirstUpdate) {
			EnableCameras();
			m_game.screenFinishedLoading( CGame.GameScreen.Inventory );
			m_bFirstUpdate = false;
		}
		UpdatePage();
		if (m_pcModel != null)
		{
			m_pcModel.update();
			UpdateSubtype();
		}
		// The sort popup only sets flags; this block reacts once per close and then clears
		// PopupNeedsClosed.
		if (m_sortInventoryPopupObj.active && m_sortInventoryPopup.PopupNeedsClosed)
		{
			// When the popup returns a result, filtered mode is switched on and the bag is laid
			// out from that result; otherwise filtered mode is switched off and the full inventory
			// is shown again.
			if (m_sortInventoryPopup.InventoryNeedsReturned)
			{
				m_bFiltered = true;
				m_filteredInventory = m_sortInventoryPopup.ReturnInventory();
				layoutInventory();
				m_sortInventoryPopup.InventoryNeedsReturned = false;
			}
			else
			{
				m_bFiltered = false;
				layoutInventory();
			}
			// The sort button toggle is reset so it does not stay lit once the popup is closed.
			m_btnSort.gameObject.GetComponent<UIToggle>().value = false;
			m_sortInventoryPopupObj.SetActive(false);
			m_sortInventoryPopup.PopupNeedsClosed = false;
		}
	}

	/// <summary>
	/// Steps the zoom animation and then brings the appearance checkboxes and the fashion checkbox
	/// visibility in line with the player's data.
	/// </summary>
	internal void UpdatePage()
	{
		DateTime now = DateTime.Now;
		// The frame delta comes from the wall clock, so it includes any time spent outside
		// updates.
		float offsetTime = (float)(now - m_lastInventUpdateTime).TotalSeconds;
		m_lastInventUpdateTime = now;

		if (m_pcModel != null)
		{
			Vector3 oldPosition = m_pcModel.m_currentModel.m_rootObjectTransform.localPosition;
			// Both axes move in the same direction for a given zoom, so one branch handles zooming
			// in (values falling) and the other zooming out (values rising). For example, zooming
			// in for 0.25 s takes z from 2.6 to 1.8 and y from -1.0 to -1.2, and at 0.5 s both
			// reach their targets and are clamped there.
			if (m_current_zoom_z > m_target_zoom_z || m_current_zoom_y > m_target_zoom_y)
			{
				Vector3 newPosition = oldPosition;
				m_current_zoom_z -= offsetTime * m_zoomZPerSec;
				if (m_current_zoom_z < m_target_zoom_z)
				{
					m_current_zoom_z = m_target_zoom_z;
				}
				m_current_zoom_y -= offsetTime * m_zoomYPerSec;
				if (m_current_zoom_y < m_target_zoom_y)
				{
					m_current_zoom_y = m_target_zoom_y;
				}
				newPosition.z = m_current_zoom_z;
				// While zooming in, the drag offset is kept and added on top of y.
				newPosition.y = m_current_zoom_y + m_offsetY;
				m_pcModel.m_currentModel.m_rootObjectTransform.localPosition = newPosition;
			}
			else if (m_current_zoom_z < m_target_zoom_z || m_current_zoom_y < m_target_zoom_y)
			{
				Vector3 newPosition = oldPosition;
				m_current_zoom_z += offsetTime * m_zoomZPerSec;
				if (m_current_zoom_z > m_target_zoom_z)
				{
					m_current_zoom_z = m_target_zoom_z;
				}
				m_current_zoom_y += offsetTime * m_zoomYPerSec;
				if (m_current_zoom_y > m_target_zoom_y)
				{
					m_current_zoom_y = m_target_zoom_y;
				}
				// Only while zooming out does the drag offset decay toward zero, at
				// m_offsetChangePerSec, and it is clamped at zero so it cannot overshoot.
				if (m_offsetY > 0.0f)
				{
					m_offsetY -= offsetTime * m_offsetChangePerSec;
					if (m_offsetY < 0.0f)
					{
						m_offsetY = 0.0f;
					}
				}
				else if (m_offsetY < 0.0f)
				{
					m_offsetY += offsetTime * m_offsetChangePerSec;
					if (m_offsetY > 0.0f)
					{
						m_offsetY = 0.0f;
					}
				}
				newPosition.z = m_current_zoom_z;
				newPosition.y = m_current_zoom_y + m_offsetY;
				// The position is only written while a zoom is in progress; at rest,
				// equipmentDragged is the only code that moves the model.
				m_pcModel.m_currentModel.m_rootObjectTransform.localPosition = newPosition;
			}
		}

		CInventory inv = null;
		if (m_game != null) {
			inv = m_game.m_playersInvent;
		}
		// Without an inventory there is nothing to sync, so the rest of the method is skipped.
		if (inv == null) {
			return;
		}

		bool hasFashion = false;

		if (!m_showDefaultArrows)
		{
			// Sets the flag once the item at equipped index 0 has template subtype 11 and index 5
			// is empty; nothing here clears it.
			CItem weaponItem = inv.m_EquipedItems[0];
			if (weaponItem != null && weaponItem.m_itemTemplate != null)
			{
				if (weaponItem.m_itemTemplate.m_subtype == (int)(11) && inv.m_EquipedItems[5] == null)
				{
					m_showDefaultArrows = true;
				}
			}
		}
		// hasFashion is true when any slot from SLOT_FASH_HEAD to SLOT_FASH_FEET is occupied,
		// scanning the enum values between them.
		for (int iSlot = (int)(CInventory.EQUIP_SLOT.SLOT_FASH_HEAD); iSlot <= (int)(CInventory.EQUIP_SLOT.SLOT_FASH_FEET); iSlot++)
		{
			if (inv.m_EquipedItems[iSlot] != null)
			{
				hasFashion = true;
			}
		}
		
		CPlayableCharacter player = m_game.GetPlayer();
		if (player != null)
		{
			
			// The checkboxes mirror the character's appearance data; any difference is copied into
			// the checkbox and triggers one model refresh this frame.
			bool shouldUpdateSkin = false;
			bool showHeadGear = player.CharacterData.GetAppearance().GetShowHeadGear();
			bool showFashion = player.CharacterData.GetAppearance().GetShowFashion();
			if (showHeadGear != m_chkShowHelmet.value)
			{
				m_chkShowHelmet.value = showHeadGear;
				shouldUpdateSkin = true;
			}
			if (showFashion != m_chkHideEquip.value)
			{
				m_chkHideEquip.value = showFashion;
				shouldUpdateSkin = true;
			}
			
			if (shouldUpdateSkin)
			{
				refreshModel();
			}
			// On the fashion page, the hide-equipment checkbox is shown only while at least one
			// fashion item is equipped.
			if (m_currentEquipmentPage == EQUIPMENT_PAGE.FASHION)
			{
				if (m_chkHideEquip.gameObject.activeSelf == false)
				{
					if (hasFashion)
					{
						m_chkHideEquip.gameObject.SetActive(true);
					}
				}
				else
				{
					if (!hasFashion)
					{
						m_chkHideEquip.gameObject.SetActive(false);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Creates the empty-slot frame behind an equipment icon: a parent widget at EQUIPMENT_DEPTH
	/// with a child sprite, "inv_equipment_slot", that uses the armour button's atlas.
	/// </summary>
	internal GameObject CreateBackgroundIcon(Vector3 position)
	{
		GameObject bgIcon = new GameObject();
		bgIcon.transform.parent = m_equipmentAnchor.transform;
		bgIcon.layer = m_equipmentAnchor.layer;
		bgIcon.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		
		UIWidget bgIconWidget = bgIcon.AddComponent<UIWidget>();
		bgIconWidget.depth = EQUIPMENT_DEPTH;
		
		GameObject iconObj = new GameObject();
		iconObj.transform.parent = bgIcon.transform;
		iconObj.layer = bgIcon.layer;
		iconObj.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
		
		UISprite bgSprite = iconObj.AddComponent<UISprite>();
		
		bgSprite.atlas = m_btnArmour.GetComponentInChildren<UISprite>().atlas;
		bgSprite.spriteName = "inv_equipment_slot";
		bgSprite.width = (int)(BOX_SIZE);
		bgSprite.height = (int)(BOX_SIZE);
		bgSprite.depth = (int)(1);
		
		// screenToEquipmentCoords returns its input unchanged, so the position is used as a local
		// position under the equipment anchor.
		Vector3 resultPosition = screenToEquipmentCoords(position);
		bgIcon.transform.localPosition = new Vector3(resultPosition.x, resultPosition.y, resultPosition.z);
		
		m_backgroundEquipmentIcons.Add((GameObject)(bgIcon));
		
		// Named after the list count once it has been added, so the first background is
		// "backgroundIcon1".
		bgIcon.name = "backgroundIcon" + (int)(m_backgroundEquipmentIcons.Count);
		return bgIcon;
		
	}
	
	
	/// <summary>
	/// Start (inclusive) and, below, end (exclusive) of each page's slot range: [0,7), [7,15) and
	/// [15,20). Any other page gives 0 and 0, which is an empty range.
	/// </summary>
	private int GetStartOfSection(EQUIPMENT_PAGE currentPage)
	{
		switch (currentPage)
		{
			case EQUIPMENT_PAGE.EQUIPMENT:
			{
				return 0;
			}
			case EQUIPMENT_PAGE.JEWELLERY:
			{
				return 7;
			}
			case EQUIPMENT_PAGE.FASHION:
			{
				return 15;
			}
		}
		return 0;
	}
	
	private int GetEndOfSection(EQUIPMENT_PAGE currentPage)
	{
		switch (currentPage)
		{
			case EQUIPMENT_PAGE.EQUIPMENT:
			{
				return 7;
			}
			case EQUIPMENT_PAGE.JEWELLERY:
			{
				return 15;
			}
			case EQUIPMENT_PAGE.FASHION:
			{
				return 20;
			}
		}
		return 0;
	}
	
	/// <summary>
	/// Switches the bag filter tab. Choosing the tab already active only re-asserts its toggle, so
	/// a click cannot turn it off and the bag is not laid out again.
	/// </summary>
	internal void setInventoryFilter(FILTER_TYPE newFilter)
	{
		if (m_game.m_lastInventoryButton != newFilter)
		{
			if (newFilter == FILTER_TYPE.WEAPONS)
			{
				m_btnWeapons.GetComponent<UIToggle>().value = true;
				m_btnArmour.GetComponent<UIToggle>().value = false;
				m_btnOther.GetComponent<UIToggle>().value = false;
			}
			else if (newFilter == FILTER_TYPE.ARMOUR)
			{
				m_btnWeapons.GetComponent<UIToggle>().value = false;
				m_btnArmour.GetComponent<UIToggle>().value = true;
				m_btnOther.GetComponent<UIToggle>().value = false;
			}
			else if (newFilter == FILTER_TYPE.OTHER)
			{
				m_btnWeapons.GetComponent<UIToggle>().value = false;
				m_btnArmour.GetComponent<UIToggle>().value = false;
				m_btnOther.GetComponent<UIToggle>().value = true;
			}
			// The choice is stored on CGame so that Awake restores it on the next visit, and the
			// scroll goes back to the top before the new layout.
			m_game.m_lastInventoryButton = newFilter;
			m_scrollBar.value = 0.0f;
			m_inventoryItemContainer.InventFilter = newFilter;
			layoutInventory();
		}
		else
		{
			if (newFilter == FILTER_TYPE.WEAPONS)
			{
				m_btnWeapons.GetComponent<UIToggle>().value = true;
			}
			else if (newFilter == FILTER_TYPE.ARMOUR)
			{
				m_btnArmour.GetComponent<UIToggle>().value = true;
			}
			else if (newFilter == FILTER_TYPE.OTHER)
			{
				m_btnOther.GetComponent<UIToggle>().value = true;
			}
		}
	}
	
	/// <summary>
	/// Order matters: the atlas must hold every icon texture before the equipment and bag icons are
	/// created.
	/// </summary>
	internal void layout()
	{
		FillAtlasManager();
		layoutEquipment();
		layoutInventory();
	}
	
	/// <summary>
	/// Shows either the player's inventory or, in filtered mode, the sort popup's filtered view of
	/// it, then sizes the drag area to the result.
	/// </summary>
	internal void layoutInventory()
	{
		CInventory theInventory = null;
		if (m_game != null)
		{
			theInventory = m_game.m_playersInvent;
		}
		else if(theInventory == null)
		{
			theInventory = new CInventory();
		}
		
		// In filtered mode the popup's filter is run again on the live inventory, so equips, drops
		// and swaps show up in the filtered view; the scroll is reset because the item count may
		// change.
		if (m_bFiltered)
		{
			m_sortInventoryPopup.SetInventoryToSort(theInventory);
			m_sortInventoryPopup.FilterInventory();
			m_sortInventoryPopup.FinaliseInventoryToReturn();
			m_filteredInventory = m_sortInventoryPopup.ReturnInventory();
			theInventory = m_filteredInventory;
			m_scrollBar.value = 0.0f;
		}
		m_inventoryItemContainer.RefreshInventory(theInventory.m_InventoryItems);
		// The drag collider and the scrollbar are updated after the icons so that they use the new
		// lowest icon position.
		UpdateDragScrollCollider(m_inventoryItemContainer.GetLowestYPosition());
		m_scrollBar.ForceUpdate();
		
	}
	/// <summary>
	/// Destroys the previous page's icons and slot backgrounds, then builds one icon and one
	/// background per slot in the current page's range.
	/// </summary>
	internal void layoutEquipment() {
		for (int iEquipment = 0; iEquipment < m_EquipmentIcons.Count; iEquipment++)
		{
			m_EquipmentIcons[iEquipment].Destroy();
		}
		m_EquipmentIcons.Clear();
		for (int iBGEquipment = 0; iBGEquipment < m_backgroundEquipmentIcons.Count; iBGEquipment++)
		{
			GameObject.Destroy(m_backgroundEquipmentIcons[iBGEquipment]);
		}
		m_backgroundEquipmentIcons.Clear();
		
		int startOfSection = GetStartOfSection(m_currentEquipmentPage);
		int endOfSection = GetEndOfSection(m_currentEquipmentPage);
		
		for (int index = startOfSection; index < endOfSection; index++) {
			CItem item = m_game.m_playersInvent.m_EquipedItems[index];
			
			CIcon icon = null;
			// An occupied slot gets an EQUIPMENT icon carrying the item's server ID and favourite
			// overlay; an empty slot gets a NONE icon with the slot's empty sprite and server ID
			// -1. In both cases the icon index is the slot index.
			if (item != null) {
				icon = new CIcon(this, item.m_itemTemplate.getIconImage(CGame.ThePlayer.CharacterData.GetAppearance().GetGender()), m_equipmentAnchor, string.Empty, index, item.m_number, item.m_ServerInventoryID, ICON_TYPE.EQUIPMENT, BOX_SIZE, m_game.m_NumberFont, false, item.IsFavourite,"favourite_overlay",0.75f);
			}
			else {
				icon = new CIcon(this, string.Empty, m_equipmentAnchor, getEmptyEquipmentIconName(index), index, -1, -1, ICON_TYPE.NONE, BOX_SIZE, m_game.m_NumberFont, false, false, null, 0.75f);
			}
			
			// The icon gets both a position and a local position; IconPressed later reads the
			// local position to place the lifted icon in screen space.
			icon.setPosition(screenToEquipmentCoords(new Vector3(SLOTS_X[index], SLOTS_Y[index], -2f)));
			icon.setLocalPosition(new Vector3((float)SLOTS_X[index], (float)SLOTS_Y[index], -2f));
			icon.setDepth(EQUIPMENT_DEPTH);
			CreateBackgroundIcon(new Vector3((float)SLOTS_X[index], (float)SLOTS_Y[index], -2f));
			m_EquipmentIcons.Add(icon);
		}
	}
	
	/// <summary>
	/// Returns a new vector with the same components, so equipment coordinates and the input are
	/// identical.
	/// </summary>
	internal Vector3 screenToEquipmentCoords(Vector3 inCoords)
	{
		float x = inCoords.x;
		float y = inCoords.y;
		float z = inCoords.z;
		return new Vector3(x, y, z);
	}
	
	/// <summary>
	/// Lifts an icon for dragging. A bag icon is detached from the container into the main button
	/// panel; an equipment icon is moved to its screen position under that panel and the pointer is
	/// recorded for delta dragging.
	/// </summary>
	public void IconPressed(GameObject gameObject)
	{
		CIcon icon = getIcon(gameObject);
		if (icon != null) {
			
			if (m_inventoryItemContainer.IconList.Contains(icon)) {
				m_draggedIcon = icon;
				m_inventoryItemContainer.DetatchIcon(icon, m_pnlMainButton.GetComponent<UIPanel>(), m_pnlMainButton);
				m_draggedIcon.setDepth(DRAG_DEPTH);
			}
			
			if (icon.m_iconType == ICON_TYPE.EQUIPMENT) {
				m_draggedIcon = icon;
				// The slot's local position is turned into screen pixels because the selected icon
				// leaves the equipment anchor's space.
				Vector3 equipmentCoords = getScreenCoordsFromEquipmentCoords(icon.getLocalPosition());
				m_draggedIcon.select(m_pnlMainButton);
				m_draggedIcon.setPosition(equipmentCoords);
				m_lastMousePos = CGame.getPointerPos();
				m_draggedIcon.setDepth(DRAG_DEPTH);
			}
		}
	}
	
	/// <summary>
	/// x = local x * UI scale + anchor x + half the width, and y = half the height - anchor y -
	/// local y * UI scale, so y grows downward; the halves use integer division. For example, slot
	/// 0 at (100, -190), UI scale 1, anchor (-300, 0) and a 1280x720 screen give (440, 550).
	/// </summary>
	internal Vector3 getScreenCoordsFromEquipmentCoords(Vector3 localPosition)
	{
		Vector3 returnVect = new Vector3();
		returnVect.x = localPosition.x * CController.m_uiScaling + m_equipmentAnchor.transform.localPosition.x + Screen.width / 2;
		returnVect.y = Screen.height / 2 - m_equipmentAnchor.transform.localPosition.y - localPosition.y * CController.m_uiScaling;
		returnVect.z = localPosition.z;;
		return returnVect;
	}
	
	/// <summary>
	/// Maps a slot index to the sprite shown when that slot is empty; indexes without a case return
	/// an empty string.
	/// </summary>
	internal string getEmptyEquipmentIconName(int slot)
	{
		switch ((CInventory.EQUIP_SLOT)slot)
		{
			case CInventory.EQUIP_SLOT.SLOT_HEAD:	return "inv_leftoverlay_01";
			case CInventory.EQUIP_SLOT.SLOT_TORSO:	return "inv_leftoverlay_02";
			case CInventory.EQUIP_SLOT.SLOT_LEGS:	return "inv_rightoverlay_04";
			case CInventory.EQUIP_SLOT.SLOT_HANDS:	return "inv_rightoverlay_02";
			case CInventory.EQUIP_SLOT.SLOT_OFFHAND:return "inv_leftoverlay_03";
			case CInventory.EQUIP_SLOT.SLOT_FEET:	return "inv_leftoverlay_04";
			case CInventory.EQUIP_SLOT.SLOT_MISC:	return "inv_rightoverlay_01";
			case CInventory.EQUIP_SLOT.SLOT_WEAPON:	return	"inv_rightoverlay_03";
			case CInventory.EQUIP_SLOT.SLOT_FASH_HEAD:  return "inv_fash_head";
			case CInventory.EQUIP_SLOT.SLOT_FASH_TORSO:	return "inv_fash_body";
			case CInventory.EQUIP_SLOT.SLOT_FASH_HANDS:	return "inv_fash_hands";
			case CInventory.EQUIP_SLOT.SLOT_FASH_LEGS:	return "inv_fash_legs";
			case CInventory.EQUIP_SLOT.SLOT_FASH_FEET:	return "inv_fash_feet";
			case CInventory.EQUIP_SLOT.SLOT_RING_R1:    return "inv_right_ring_1";
			case CInventory.EQUIP_SLOT.SLOT_RING_R2:    return "inv_right_ring_2";
			case CInventory.EQUIP_SLOT.SLOT_RING_L1:    return "inv_left_ring_1"; 
			case CInventory.EQUIP_SLOT.SLOT_RING_L2:    return "inv_left_ring_2"; 
			case CInventory.EQUIP_SLOT.SLOT_BANGLE_L:    return "inv_left_bracelet"; 
			case CInventory.EQUIP_SLOT.SLOT_BANGLE_R:    return "inv_right_bracelet"; 
			case CInventory.EQUIP_SLOT.SLOT_NECK:    return "inv_neck_slot"; 
			default:				return string.Empty;
		}
	}
	
	/// <summary>
	/// Only logs; taps are handled in IconUp.
	/// </summary>
	public void IconClicked(GameObject gameObject) {
		CIcon icon = getIcon(gameObject);
		CUtilities.logDebug("Clicked");
	}
	
	/// <summary>
	/// Finishes a drag. The drop point decides between the bag area and the equipment area, and the
	/// icon type decides whether the drop is a reorder, an equip, an unequip, a bind confirmation
	/// or a tap that opens the item popup.
	/// </summary>
	public void IconUp(GameObject gameObject) {
		CIcon icon = getIcon(gameObject);

		if (icon == null) {
			return;
		}
		CUtilities.logDebug("icon up");

		// The pointer y is flipped to count from the top of the screen, matching
		// INVENTORY_DRAW_STARTY and getScreenCoordsFromEquipmentCoords.
		Vector3 touchUpPos = new Vector3(CGame.getPointerPos().x, Screen.height - CGame.getPointerPos().y, -5f);
		if (icon.m_iconType == ICON_TYPE.INVENTORY && icon.m_server_id > -1 && icon.m_selected) {
			icon.setDepth(INVENT_DEPTH);
			CUtilities.logDebug("is selected and valid " + touchUpPos + " , " + INVENTORY_DRAW_STARTX + "," + INVENTORY_DRAW_STARTY);
			// The drop is inside the bag area: right of and below the bag start less half a
			// separation.
			if (touchUpPos.x > (INVENTORY_DRAW_STARTX - SCALED_BOX_SEPARATION / 2f) &&
				touchUpPos.y > (INVENTORY_DRAW_STARTY - SCALED_BOX_SEPARATION / 2f)) {
				icon.deSelect(m_pnlInventory);
				touchUpPos = icon.GetPosition();
				float barValue = m_scrollBar.value;
				// The index is found from the icon's own position at the current scroll value;
				// landing on its own index, or on no index, puts it back.
				int touchedIndex = m_inventoryItemContainer.GetIndexAtScreenPosition(touchUpPos, barValue);
				if (touchedIndex == icon.m_index || touchedIndex < 0) {
					CUtilities.logDebug("hasn't moved");
					// dragged & dropped in place. repopulate.
					m_inventoryItemContainer.ReplaceIconAtIndex(icon, icon.m_index);
					// Landing on its own index counts as a tap and opens the popup with the equip
					// options.
					if (touchedIndex == icon.m_index)
					{
						CInventory inventory = m_game.m_playersInvent;
						CItem item = inventory.getItemFromServerID(icon.m_server_id);
						if (item != null) {
							setupPopup(item, true);
						}
					}
					m_draggedIcon = null;
					layoutInventory();
				}
				else
				{
					// m_draggedIcon is read here, so it must have been set by IconPressed for this
					// drag.
					CIcon otherIcon = m_inventoryItemContainer.GetIconAtIndex(touchedIndex);
					int draggedIconID = m_draggedIcon.m_server_id;
					m_draggedIcon.ResetIcon();
					m_draggedIcon = null;
					if (otherIcon != null)
					{
						// A drop on another bag icon swaps the two items by server ID; a drop on
						// an empty index only puts the icon back.
						m_game.m_playersInvent.swapSlotsWithServerIDs(m_game.m_controller, draggedIconID, otherIcon.m_server_id);
					}
					// Any manual move sets the stored sort method to 0, which LeavePage checks
					// before it saves the current ID order.
					m_game.m_controller.GetSettings().SetSortInventoryMethod(0);
					layoutInventory();
				}
			}
			else if (touchUpPos.x < (INVENTORY_DRAW_STARTX - SCALED_BOX_SEPARATION / 2f) &&
					 touchUpPos.y > (INVENTORY_DRAW_STARTY - SCALED_BOX_SEPARATION / 2f)) {
				CInventory inventory = m_game.m_playersInvent;
				CItem item = inventory.getItemFromServerID(icon.m_server_id);
				if (item == null )
				{
					return;
				}
				// Slot choice falls back in three steps: a suitable slot under the pointer on the
				// current page, then the first free slot of the item's slot type, then the
				// template's own slot index.
				int validSlot = GetSlotSuitableForItem(item, (int)touchUpPos.x, (int)touchUpPos.y, m_currentEquipmentPage);
				if (validSlot < 0)
				{
					validSlot = inventory.GetFirstFreeSlotForSlotType(item.m_itemTemplate.m_EquipSlot);
				}
				if (validSlot < 0)
				{
					validSlot = (int)(item.m_itemTemplate.m_EquipSlot);
				}
				// Items that cannot be equipped go straight back to their bag position.
				if (item.m_itemTemplate.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_UNEQUIPABLE)
				{
					ReplaceInventoryIcon(icon.m_index, icon);
				}
				else if (!item.m_itemTemplate.m_bindOnEquip || item.m_bound)
				{
					m_draggedIcon.m_selected = false;
					m_draggedIcon.ResetIcon();
					m_draggedIcon = null;
					equipItem(item.m_ServerInventoryID, validSlot);
				}
				else
				{
					// Bind-on-equip items that are not yet bound need confirmation first, so only
					// the popup is shown here.
					ShowBindPopup(item.m_ServerInventoryID, validSlot);
					if (icon.m_iconType != ICON_TYPE.INVENTORY)
					{
						ResetEquipmentIconToSlot(validSlot, icon, item);
						m_draggedIcon.m_selected = false;
						m_draggedIcon.ResetIcon();
						m_draggedIcon = null;
					}
					else
					{
						// The icon goes back to its bag index while the confirmation is pending.
						icon.deSelect(m_pnlInventory);
						m_inventoryItemContainer.ReplaceIconAtIndex(icon, icon.m_index);
					}
				}
			}
			else {
				// A drop above the top margin of both areas puts the icon back.
				ReplaceInventoryIcon(icon.m_index, icon);
				m_draggedIcon = null;
			}
		}
		else if(icon.m_iconType == ICON_TYPE.EQUIPMENT && icon.m_selected) {
			
			icon.setDepth(EQUIPMENT_DEPTH);			
			
			CInventory inventory = m_game.m_playersInvent;
			CItem item = inventory.getItemFromServerID(icon.m_server_id);
			// If the item is no longer in the inventory, everything is rebuilt.
			if (item == null)
			{
				layout();
				return;
			}
			
			// Dropping an equipped item on the bag area unequips it from its current slot.
			if (touchUpPos.x > (INVENTORY_DRAW_STARTX - SCALED_BOX_SEPARATION / 2f) &&
				touchUpPos.y > (INVENTORY_DRAW_STARTY - SCALED_BOX_SEPARATION / 2f))
			{
				int validSlot = inventory.GetEquipmentSlotForID(item.m_ServerInventoryID);
				unequipItem(item.m_ServerInventoryID, validSlot);
			}
			else if (touchUpPos.x < (INVENTORY_DRAW_STARTX - SCALED_BOX_SEPARATION / 2f) &&
					touchUpPos.y > (INVENTORY_DRAW_STARTY - SCALED_BOX_SEPARATION / 2f))
			{
				int validSlot = GetSlotSuitableForItem(item, (int)touchUpPos.x, (int)touchUpPos.y, m_currentEquipmentPage);
				if (validSlot < 0)
				{
					validSlot = inventory.GetFirstFreeSlotForSlotType(item.m_itemTemplate.m_EquipSlot);
				}
				if (validSlot < 0)
				{
					validSlot = (int)(item.m_itemTemplate.m_EquipSlot);
				}
				// Landing on its current slot counts as a tap: the popup opens without equip
				// options and the icon snaps back.
				if (validSlot == inventory.GetEquipmentSlotForID(item.m_ServerInventoryID))
				{
					setupPopup(item, false);
					ResetEquipmentIconToSlot(validSlot, icon, item);
				}
				else if (!item.m_itemTemplate.m_bindOnEquip || item.m_bound)
				{
					equipItem(item.m_ServerInventoryID, validSlot);
				}
				else
				{
					// Moving an unbound bind-on-equip item to another slot asks for confirmation,
					// and the icon returns to its old position until then.
					ShowBindPopup(item.m_ServerInventoryID, validSlot);
					ResetEquipmentIconToSlot(validSlot, icon, item);
					m_draggedIcon.m_selected = false;
					m_draggedIcon.ResetIcon();
					m_draggedIcon = null;
				}
			}
			else
			{						
				// A drop outside both areas snaps the icon back to the slot it is equipped in.
				int oldSlot = inventory.GetEquipmentSlotForID(item.m_ServerInventoryID);
				ResetEquipmentIconToSlot(oldSlot, icon, item);
			}
		}
	}
	/// <summary>
	/// Only shows a bind confirmation carrying the item ID and target slot; no equip request is
	/// sent from this method.
	/// </summary>
	private void ShowBindPopup(int itemID, int slotID)
	{
		string popupMessage = m_game.m_controller.m_masterItemsManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_BIND_CONFIRM);
		m_game.m_controller.AddConfirmPopup(popupMessage, PopupDataContainer.POPUP_TYPE.POPUP_BIND, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, itemID, 0, slotID);
	}
	
	/// <summary>
	/// Puts an equipment icon back at a slot's position and refreshes its favourite overlay. It
	/// deselects m_draggedIcon back under the equipment anchor, so that field must be set when this
	/// is called.
	/// </summary>
	public void ResetEquipmentIconToSlot(int slot, CIcon icon, CItem item)
	{
		Vector3 resetPosition = getScreenCoordsFromEquipmentCoords(new Vector3(SLOTS_X[slot], SLOTS_Y[slot], -2f));
		m_draggedIcon.deSelect(m_equipmentAnchor, m_pnlMainButton);
		icon.setPosition(resetPosition);
		icon.setLocalPosition(new Vector3((float)SLOTS_X[slot], (float)SLOTS_Y[slot], -2f));
		icon.SetFavourite(this, item.IsFavourite);
	}
	
	public Material BackgroundMaterial
	{
		get
		{
			// Created on first use from "Icons/inv_rightboxiconbg" and cached for every later
			// call.
			if (m_iconBackground == null)
			{
				Texture2D textureBg = (Texture2D)Resources.Load("Icons/inv_rightboxiconbg");
				m_iconBackground = new Material(Shader.Find("Unlit/Transparent Colored"));
				m_iconBackground.SetTexture("_MainTex", textureBg);
			}
			return m_iconBackground;
		}
	}
	
	/// <summary>
	/// The name is ignored; every sprite uses the one atlas manager that FillAtlasManager fills.
	/// </summary>
	public Texture2DAtlasManager GetAtlasForSprite( string texName )
	{
		return m_iconAtlasManager;
	}
	
	/// <summary>
	/// Opens the item popup, closing any open item or delete popup first so only one is on screen.
	/// showEquip chooses the bag-side buttons (equip, or ready for usable items); false hides
	/// equip, for equipped items.
	/// </summary>
	private void setupPopup(CItem item, bool showEquip) {
		CloseDeletePopup();
		closePopup();
		
		m_itemPopup = new CItemPopup(m_game, this, m_ancInventory, item.m_itemTemplate, 0, 0, item.m_ServerInventoryID, BOX_SIZE);
		// The favourite option is offered only for equipable items that are not usable.
		if(!item.m_itemTemplate.isUsable() && item.m_itemTemplate.m_EquipSlot != CInventory.EQUIP_SLOT.SLOT_UNEQUIPABLE){
			m_itemPopup.showFavourite(true, item.IsFavourite);
		}
		m_itemPopup.showUse(item.m_itemTemplate.isUsable());
		m_itemPopup.showDrop(true);
		if (showEquip) {
			if (item.m_itemTemplate.m_EquipSlot != CInventory.EQUIP_SLOT.SLOT_UNEQUIPABLE)
			{
				m_itemPopup.showEquip(true);
			}
			else if (item.m_itemTemplate.isUsable())
			{
				m_itemPopup.showReady(true);
			}
			else
			{
				m_itemPopup.showEquip(false);
			}
			m_itemPopup.showUnequip(false);
		}
		else {
			m_itemPopup.showEquip(false);
		}
		// The popup reopens where the last one was closed, as saved in closePopup.
		m_itemPopup.SetPosition(m_itemPopupPosition);
	}
	
	private void ReplaceInventoryIcon(int iconIndex, CIcon icon)
	{
		m_inventoryItemContainer.ReplaceIconAtIndex(icon, iconIndex);
	}
	
	/// <summary>
	/// A slot of -1 sends nothing and instead sets bEquipItemPressed and moves to the skill tree
	/// screen. Any other slot sends the equip request and removes the item from the local bag list.
	/// </summary>
	private void equipItem(int in_item, int slot) {
		CInventory inv = m_game.m_playersInvent;
		CItem item = inv.getItemFromServerID(in_item);
		if (item == null)
		{
			return;
		}
		if (slot != -1){
			m_game.m_controller.m_networkManager.SendEquipItem(item, slot);
			inv.dropItemWithServerID(m_game, item.m_ServerInventoryID, false);
		}
		if (slot == -1)
		{
			m_game.bEquipItemPressed = true;
			m_game.setNextScreen(CGame.GameScreen.SkillTree);
		}
	}
	
	/// <summary>
	/// Sends the unequip request for the slot given and removes the item from the local inventory;
	/// an unknown server ID does nothing.
	/// </summary>
	private void unequipItem(int in_item, int slot) {
		CInventory inv = m_game.m_playersInvent;
		CItem item = inv.getItemFromServerID(in_item);
		if (item != null) {
			m_game.m_controller.m_networkManager.SendUnequipItem(item, slot);
			inv.dropItemWithServerID(m_game, item.m_ServerInventoryID, false);
		}
	}
	
	
	/// <summary>
	/// Drag step for equipment icons only: the icon moves by the change in pointer position, with y
	/// negated because icon positions count y from the top.
	/// </summary>
	public void IconDragged(GameObject gameObject)
	{
		CIcon icon = getIcon(gameObject);
		if (icon != null && icon.m_iconType != ICON_TYPE.INVENTORY &&  icon != null && icon.m_server_id > -1 && icon.m_selected) {
			Vector3 moveVect = new Vector3(CGame.getPointerPos().x - m_lastMousePos.x, -(CGame.getPointerPos().y - m_lastMousePos.y), 0f);
			Vector3 newVect = icon.m_pos + moveVect;
			icon.setPosition(newVect);
			m_lastMousePos = CGame.getPointerPos();
		}
	}
	/// <summary>
	/// Drag step for a lifted bag icon; the object argument is ignored and m_draggedIcon moves by
	/// the drag amount in local coordinates.
	/// </summary>
	public void IconDragged(GameObject g, Vector2 dragAmount)
	{
		CIcon icon = m_draggedIcon;
		if (icon != null && icon.m_iconType == ICON_TYPE.INVENTORY && icon != null) {
			
			Vector3 originalVect = icon.getLocalPosition();
			Vector3 moveVect = new Vector3(dragAmount.x , dragAmount.y, 0f);
			Vector3 newVect = originalVect + moveVect;
			icon.setLocalPosition(newVect);
		}
	}
	
	/// <summary>
	/// Looks in the bag container first, then in the current equipment icons, then at the dragged
	/// icon, which IconPressed detached from the container.
	/// </summary>
	internal CIcon getIcon(GameObject gameObject) {
		
		
		CIcon retIcon = null;
		if (retIcon == null)
		{
			retIcon = m_inventoryItemContainer.GetIconForGameObject(gameObject);
			if (retIcon!= null)
			{
				return retIcon;
			}
		}
		
		for (int i = 0; i < m_EquipmentIcons.Count; i++) {
			if (m_EquipmentIcons[i].m_ImageObject == gameObject) {
				return m_EquipmentIcons[i];
			}
		}
		if ((m_draggedIcon != null) && (gameObject == m_draggedIcon.m_ImageObject)) {
			return m_draggedIcon;
		}
		return null;
	}
	
	/// <summary>
	/// Both checkboxes are hidden first and then only the one for the new page is shown again:
	/// show-helmet on the equipment page, hide-equipment on the fashion page. UpdatePage may hide
	/// the latter again when no fashion item is equipped.
	/// </summary>
	private void SetEquipmentPage(EQUIPMENT_PAGE newPage)
	{
		m_chkHideEquip.gameObject.SetActive(false);
		m_chkShowHelmet.gameObject.SetActive(false);
		switch (newPage)
		{
			case EQUIPMENT_PAGE.EQUIPMENT:
			{
				m_btnEquipment.gameObject.GetComponent<UIToggle>().value = true;
				m_btnJewelry.gameObject.GetComponent<UIToggle>().value = false;
				m_btnFashion.gameObject.GetComponent<UIToggle>().value = false;
				m_chkShowHelmet.gameObject.SetActive(true);
			}
			break;
			case EQUIPMENT_PAGE.JEWELLERY:
			{
				m_btnEquipment.gameObject.GetComponent<UIToggle>().value = false;
				m_btnJewelry.gameObject.GetComponent<UIToggle>().value = true;
				m_btnFashion.gameObject.GetComponent<UIToggle>().value = false;
				
			}
			break;
			case EQUIPMENT_PAGE.FASHION:
			{
				m_btnEquipment.gameObject.GetComponent<UIToggle>().value = false;
				m_btnJewelry.gameObject.GetComponent<UIToggle>().value = false;
				m_btnFashion.gameObject.GetComponent<UIToggle>().value = true;
				m_chkHideEquip.gameObject.SetActive(true);
			}
			break;
		}
		m_currentEquipmentPage = newPage;
		layoutEquipment();
	}
	
	/// <summary>
	/// Returns the slot under the drop point that the item can be equipped in, or -1. The item's
	/// own slot type must lie in the current page's range, or -1 is returned at once.
	/// </summary>
	private int GetSlotSuitableForItem(CItem theItem, int touchUpX, int touchUpY, EQUIPMENT_PAGE currentPage)
	{
		int validSlot = -1;
		
		if (theItem == null || theItem.m_itemTemplate == null)
		{
			return validSlot;
		}
		
		CItemTemplate template = theItem.m_itemTemplate;
		
		int sectionStart = GetStartOfSection(currentPage);
		int sectionEnd = GetEndOfSection(currentPage);
		
		int startPos = 0;
		int endPos = 20;
		
		if ( (int)(template.m_EquipSlot) < sectionStart || (int)(template.m_EquipSlot) >= sectionEnd )
		{
			return validSlot;
		}
		
		CInventory skillTreeInventory = m_game.m_playersInvent;
		if ( skillTreeInventory == null )
		{
			return validSlot;
		}
		
		bool firstFree = false;
		// All 20 slot boxes are tested, not only the page range. Each box is a square of
		// SCALED_BOX_SEPARATION centred on the slot's screen position, and a box whose minimum x
		// or y is not positive never matches.
		for (int index = startPos; index < endPos; index++)
		{
			Vector3 localIconPos = new Vector3(SLOTS_X[index], SLOTS_Y[index], 0f);
			Vector3 worldSpace = getScreenCoordsFromEquipmentCoords(localIconPos);
			
			int minX = (int)(worldSpace.x - (SCALED_BOX_SEPARATION / 2));
			int minY = (int)(worldSpace.y - (SCALED_BOX_SEPARATION / 2));
			
			int maxX = (int)(minX + SCALED_BOX_SEPARATION);
			int maxY = (int)(minY + SCALED_BOX_SEPARATION);
			
			if (minX > 0 && minY > 0 && touchUpX >= minX  && touchUpX <= maxX && touchUpY >= minY && touchUpY <= maxY)
			{
				bool thisFree = skillTreeInventory.m_EquipedItems[index] == null;
				// Where boxes overlap, the first matching slot is taken, and a later one replaces
				// it only if the earlier slot is occupied and the later one is free.
				if (validSlot < 0 || (!firstFree && thisFree))
				{
					if (template.CanBeEquippedInSlot((CInventory.EQUIP_SLOT)(index)))
					{
						validSlot = index;
						firstFree = thisFree;
					}
				}
			}
		}
		return validSlot;
	}
	
	/// <summary>
	/// Saves the popup's position before destroying it, so the next popup opens in the same place.
	/// </summary>
	public void closePopup() {
		if (m_itemPopup != null) {
			m_itemPopupPosition = m_itemPopup.GetLocalPosition();
			m_itemPopup.Destroy();
			m_itemPopup = null;
		}
	}
	
	// iItemPopupHandler methods
	public void favouriteItem(int serverId)
	{
		SendFavouriteItem( serverId, true );
		m_inventoryItemContainer.RefreshInventory( m_game.m_playersInvent.m_InventoryItems );
	}
	
	public void unfavouriteItem(int serverId)
	{
		SendFavouriteItem( serverId, false );
		m_inventoryItemContainer.RefreshInventory( m_game.m_playersInvent.m_InventoryItems );

	}
	
	
	
	/// <summary>
	/// The favourite flag is set on the local item before it is sent, and then the icon showing
	/// that item is rebuilt.
	/// </summary>
	private void SendFavouriteItem( int serverId, bool isFavourite )
	{
		CInventory inv = m_game.m_playersInvent;
		CItem theItem = inv.getItemFromServerID( serverId );
		theItem.IsFavourite = isFavourite;
		favouriteItemFunctionality.SendFavouriteItem(theItem, isFavourite);
        RefreshIconForServerId(serverId, theItem);		
	}
	
    /// <summary>
    /// An equipment icon for the item is replaced by a new icon at slot start + list position;
    /// otherwise the bag icon with that server ID is refreshed at the scaled box size.
    /// </summary>
    private void RefreshIconForServerId(int serverId, CItem item)
    {
        for (int iEquipment = 0; iEquipment < m_EquipmentIcons.Count; iEquipment++)
        {
            if (m_EquipmentIcons[iEquipment].m_server_id == serverId)
            {
                int startOfSection = GetStartOfSection(m_currentEquipmentPage);
                int pos_x = SLOTS_X[startOfSection + iEquipment];
                int pos_y = SLOTS_Y[startOfSection + iEquipment];
                CIcon oldIcon = m_EquipmentIcons[iEquipment];
                m_EquipmentIcons[iEquipment].Destroy();
                m_EquipmentIcons[iEquipment] = new CIcon(this, item.m_itemTemplate.getIconImage(CGame.ThePlayer.CharacterData.GetAppearance().GetGender()), m_equipmentAnchor, string.Empty, iEquipment, item.m_number, item.m_ServerInventoryID, oldIcon.m_iconType, BOX_SIZE, m_game.m_NumberFont, false, item.IsFavourite, "favourite_overlay", 0.75f );
                m_EquipmentIcons[iEquipment].setPosition(screenToEquipmentCoords(new Vector3(pos_x, pos_y, -2f)));
                m_EquipmentIcons[iEquipment].setLocalPosition(new Vector3((float)pos_x, (float)pos_y, -2f));
                m_EquipmentIcons[iEquipment].setDepth(EQUIPMENT_DEPTH);
                return;
            }
        }
        CIcon invIcon = null;
        invIcon = m_inventoryItemContainer.getIconWithServerID(serverId);
        m_inventoryItemContainer.RefreshIcon( item.m_itemTemplate.getIconImage(CGame.ThePlayer.CharacterData.GetAppearance().GetGender()), invIcon.m_index, item.m_number, item.m_ServerInventoryID, invIcon.m_iconType, BOX_SIZE * CController.m_uiScaling, true, item.IsFavourite);
    }
	
    /// <summary>
    /// The item popup is closed first so it does not stay open under the sort popup.
    /// </summary>
    private void OpenSortInventoryPopup()
	{
		closePopup();
		m_sortInventoryPopup.OpenPopup(m_game.m_controller);
	}
	
	/// <summary>
	/// Moves the scroll by one bar size per press and clamps it to 0..1; for example, a bar size of
	/// 0.25 at 0.9 scrolling down gives 1.15, which is clamped to 1.
	/// </summary>
	private void scrollInventory( int direction )
	{		
		float scrollBarSize = m_scrollBar.barSize;
		Debug.Log("scrollBarSize." + scrollBarSize.ToString( "0.00" ));
		m_scrollBar.value = m_scrollBar.value + ( direction * scrollBarSize );
		m_scrollBar.value = Mathf.Clamp( m_scrollBar.value, 0.0f, 1.0f );
	}
	
	/// <summary>
	/// Equip from the item popup. The point (0, 0) can never fall inside a slot box, because boxes
	/// need a positive minimum, so the slot always comes from the first-free-slot or template-slot
	/// fallbacks.
	/// </summary>
	public void equipSelectedItem(int serverID)
	{
		CInventory inventory = m_game.m_playersInvent;
		CItem item = inventory.getItemFromServerID(serverID);
		
		// take from inventory, send to verify server. receive confirmation.
		int validSlot = GetSlotSuitableForItem(item, 0, 0, m_currentEquipmentPage);
		if (validSlot < 0)
		{
			validSlot = inventory.GetFirstFreeSlotForSlotType(item.m_itemTemplate.m_EquipSlot);
		}
		if (validSlot < 0)
		{
			validSlot = (int)(item.m_itemTemplate.m_EquipSlot);
		}
		if (!item.m_itemTemplate.m_bindOnEquip || item.m_bound)
		{
			equipItem(item.m_ServerInventoryID, validSlot);
		}
		else
		{
			ShowBindPopup(item.m_ServerInventoryID, validSlot);
		}
	}
	
	/// <summary>
	/// Unequips from whichever slot the inventory reports for this server ID.
	/// </summary>
	public void unEquipSelectedItem(int serverID)
	{
		// take from inventory, send to verify server. receive confirmation.
		CInventory inventory = m_game.m_playersInvent;
		int validSlot = inventory.GetEquipmentSlotForID(serverID);
		unequipItem(serverID, validSlot);
	}
	
	public void sellSelectedItem(int serverID)
	{
	}
	public void buySelectedItem(int serverID)
	{
	}
	
	/// <summary>
	/// The item is used on the player's current target, and only when both the player and the item
	/// exist.
	/// </summary>
	public void useSelectedItem(int serverID)
	{
		if (m_game != null)
		{
			CPlayableCharacter player = m_game.GetPlayer();
			CItem item = m_game.m_playersInvent.getItemFromServerID(serverID);
			if (player != null && item != null)
			{
				CCharacter target = CGame.ThePlayer.GetCharacterTarget();
				CGame.ThePlayer.UseItem(target, item);
			}
		}
	}
	
	/// <summary>
	/// Opens at most one delete popup, under "Inventory Anchor" at z -50 with panel depth 5, and
	/// moves the whole popup to layer 10.
	/// </summary>
	public void dropSelectedItem(int serverID)
	{
		CInventory inventory = m_game.m_playersInvent;
		CItem item = inventory.getItemFromServerID(serverID);
		if (m_deletepopup == null && item != null)
		{
			GameObject obj = (GameObject)Instantiate(m_deletePopupTemp);
			m_deletepopup = obj.GetComponent<ItemDeletePopup>();
			m_deletepopup.SetUpData(item.m_itemTemplate, serverID, m_game, this);
			GameObject target = GameObject.Find("Inventory Anchor");
			m_deletepopup.transform.parent = target.transform;
			m_deletepopup.transform.localPosition = new Vector3(0.0f, 0.0f, -50.0f);
			m_deletepopup.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			m_deletepopup.GetComponent<UIPanel>().depth = 5;
			CUtilities.SetLayerRecursively(obj, 10);
		}
	}
	
	/// <summary>
	/// Destroys the delete popup if one is open and clears the reference.
	/// </summary>
	private void CloseDeletePopup()
	{
		if (m_deletepopup != null)
		{
			m_deletepopup.Destroy();
			m_deletepopup = null;
		}
	}
	
	/// <summary>
	/// Each press clears m_dragAmount; the rest only logs.
	/// </summary>
	private void equipmentPressed(GameObject go, bool state)
	{
		m_dragAmount = new Vector2(0.0f, 0.0f);
		if (state == false)
		{
			CUtilities.logDebug("equipmentPressed state == false");
		}
		else
		{
			CUtilities.logDebug("equipmentPressed state == true");
		}
	}
	/// <summary>
	/// A horizontal drag rotates the model about its local up axis by -drag.x / width * PI, so a
	/// drag across the whole overlay width gives an angle of PI.
	/// </summary>
	private void equipmentDragged(GameObject go, Vector2 drag)
	{
		float xRatio = -drag.x / m_characterDraggableSpace.x;
		float yRatio = drag.y / m_characterDraggableSpace.y;
		float realX = (xRatio * (float)(Mathf.PI));
		m_pcModel.m_currentModel.m_rootObjectTransform.RotateAroundLocal( new Vector3(0.0f, 1.0f, 0.0f), realX);
		// A vertical pan only happens when the model is fully zoomed in. A drag across the whole
		// overlay height adds 1.2 to the offset, which is clamped to -0.1..1.1.
		if (m_target_zoom_y == ZOOM_IN_Y && m_current_zoom_y == m_target_zoom_y)
		{
			m_offsetY += yRatio * 1.2f;
			if (m_offsetY > MAX_OFFSET_Y)
			{
				m_offsetY = MAX_OFFSET_Y;
			}
			else if (m_offsetY < MIN_OFFSET_Y)
			{
				m_offsetY = MIN_OFFSET_Y;
			}
			
			Vector3 newPosition = m_pcModel.m_currentModel.m_rootObjectTransform.localPosition;
			
			newPosition.z = m_current_zoom_z;
			newPosition.y = m_current_zoom_y + m_offsetY;
			m_pcModel.m_currentModel.m_rootObjectTransform.localPosition = newPosition;
		}
	}
	
	/// <summary>
	/// When the stored sort method is 0, the current inventory order is saved to the settings as
	/// the sorted ID list.
	/// </summary>
	internal void LeavePage()
	{
		if (m_game.m_controller.GetSettings().GetSortInventoryMethod() == 0)
		{
			m_game.m_controller.GetSettings().SetSortedInventoryIDList(m_game.m_playersInvent);
		}
	
	}
	
	
	public GameObject ButtonContainingObject { get {
			return this.gameObject;
		}}
	
	/// <summary>
	/// Dispatches on which control was pressed. The scroll buttons are checked in separate ifs
	/// after the main chain.
	/// </summary>
	public void ButtonPressed(GameObject button)
	{
		CUtilities.logDebug("Inventory ButtonPressed : " + button.name);

		// The checkbox values are first reset from the character data, then the request sends the
		// current helmet value with the fashion value inverted; UpdatePage copies the new data
		// back into the checkboxes once it changes.
		if (button == m_chkHideEquip.gameObject)
		{
			CPlayableCharacter player = m_game.GetPlayer();
			if (player != null)
			{
				m_chkShowHelmet.value = player.CharacterData.GetAppearance().GetShowHeadGear();
				m_chkHideEquip.value = player.CharacterData.GetAppearance().GetShowFashion();
			}
			m_game.m_controller.m_networkManager.SendUpdateCharacterOptions(m_chkShowHelmet.value, !m_chkHideEquip.value);
		}
		else if (button == m_chkShowHelmet.gameObject)
		{
			// Same pattern for the helmet checkbox: the helmet value is inverted and the fashion
			// value is sent unchanged.
			CPlayableCharacter player = m_game.GetPlayer();
			if (player != null)
			{
				m_chkShowHelmet.value = player.CharacterData.GetAppearance().GetShowHeadGear();
				m_chkHideEquip.value = player.CharacterData.GetAppearance().GetShowFashion();
			}
			m_game.m_controller.m_networkManager.SendUpdateCharacterOptions(!m_chkShowHelmet.value, m_chkHideEquip.value);
		}
		else if (button == m_btnArmour)
		{
			setInventoryFilter( FILTER_TYPE.ARMOUR );
		}
		else if (button == m_btnBack)
		{
			m_game.setNextScreen( CGame.GameScreen.Game );
		}
		else if (button == m_btnEquipment)
		{
			SetEquipmentPage(EQUIPMENT_PAGE.EQUIPMENT);
		}
		else if (button == m_btnFashion)
		{
			SetEquipmentPage(EQUIPMENT_PAGE.FASHION);
		}
		else if (button == m_btnJewelry)
		{
			SetEquipmentPage(EQUIPMENT_PAGE.JEWELLERY);
		}
		else if (button == m_btnOther)
		{
			setInventoryFilter( FILTER_TYPE.OTHER );
		}
		else if (button == m_btnWeapons)
		{
			setInventoryFilter( FILTER_TYPE.WEAPONS );
		}
		else if (button == m_btnZoomIn)
		{
			// The offset speed is set so the offset would reach zero in ZOOM_TIME; for example, an
			// offset of 0.6 gives 1.2 per second. UpdatePage only applies it while zooming out.
			m_target_zoom_z = ZOOM_IN_Z;
			m_target_zoom_y = ZOOM_IN_Y;
			m_offsetChangePerSec = (float)(Mathf.Abs(m_offsetY)) / ZOOM_TIME;
		}
		else if (button == m_btnZoomOut)
		{
			m_target_zoom_z = ZOOM_OUT_Z;
			m_target_zoom_y = ZOOM_OUT_Y;
			m_offsetChangePerSec = (float)(Mathf.Abs(m_offsetY)) / ZOOM_TIME;
		}
		else if (button == m_btnSort)
		{
			OpenSortInventoryPopup();
		}
		if (button == scrollInventoryUp)
		{			
			Debug.Log("scroll up please");
			scrollInventory(-1);
		}
		if (button == scrollInventoryDown)
		{
			Debug.Log("scroll down please");
			scrollInventory(1);
		}
	}
	
	/// <summary>
	/// Clears the reference only when the popup that closed is the one this screen opened.
	/// </summary>
	public void DeletePopupClosed(ItemDeletePopup closedPopup)
	{
		if (m_deletepopup == closedPopup)
		{
			m_deletepopup = null;
		}
	}
	
	/// <summary>
	/// Destroys the inventory model, so m_pcModel must have been created in Awake.
	/// </summary>
	internal void DestroyObjects()
	{
		m_pcModel.DestroyModel();
	}
	
	public void backToPremiumPopup(int serverID)
	{
	}
}
