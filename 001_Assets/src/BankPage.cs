/*
 * Shows the player's bag and the bank as two scrolling icon grids and moves items between them by
 * drag and drop. Awake finds the child widgets, creates two sort popups and a number box, sends an
 * opening bank message and fills the bag grid. Update polls the sort popups and rebuilds both
 * grids when one closes. A drag runs IconPressed, then IconDragged, then IconUp. IconUp either
 * reorders within one grid through CheckDragInv or CheckDragBank, or moves the item across through
 * AttemptTransaction, which hands stacks of more than one to the number box and
 * NumBox_ConfirmPressed. m_draggingIcon is the state shared by these calls, and IconUp clears it
 * at the end.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

// ReSharper disable once CheckNamespace
class BankPage : MonoBehaviour, iItemPopupHandler, INumBoxOwner, IButtonHandler, IIconProcessor
{
    /// <summary>
    /// Found in Awake but only enabled on the first Update, through EnableCameras.
    /// </summary>
    private Camera m_bankCamera; 

    /// <summary>
    /// closePopup copies the item popup's local position here before destroying it, and setupPopup
    /// places the next popup at this stored position.
    /// </summary>
    private Vector3 m_itemPopupPosition = new Vector3(0.0f, 0.0f, 0.0f); // this is to remember its position

    /// <summary>
    /// FillAtlasManager fills it with the icon names of bag and bank items. GetAtlasForSprite hands
    /// back this same manager for every sprite name.
    /// </summary>
    private Texture2DAtlasManager m_iconAtlasManager = new Texture2DAtlasManager();

    /// <summary>
    /// RefreshInventory points this at the game's player inventory, or at the sort popup's filtered
    /// copy while bag filtering is on. AttemptTransaction and NumBox_ConfirmPressed look items up
    /// here before the bank.
    /// </summary>
    CInventory m_bagInventory;
    
	/// <summary>
	/// The BankInventory property can replace this object. The slot label always counts this full
	/// list, even when the bank grid shows a filtered view.
	/// </summary>
	CInventory m_bankInventory = new CInventory();

	CInventory m_filteredInventory = new CInventory();
	CInventory m_filteredBank = new CInventory();
	
	/// <summary>
	/// These are unscaled sizes. Resize multiplies their sum by CController.m_uiScaling, so a
	/// scaling of 1.5 gives SCALED_BOX_SEPARATION = (48 + 12) * 1.5 = 90.
	/// </summary>
	private float BOX_SIZE = 48;
	private float BOX_SEPARATION = 12;
	private float SCALED_BOX_SEPARATION = 1.0f;
	
	/// <summary>
	/// Resize overwrites both start values from the screen size, so these initial numbers only hold
	/// until Awake calls it.
	/// </summary>
	private float INVENTORY_DRAW_STARTX = 490;			// only used for setting clip panel for now
	private float INVENTORY_DRAW_STARTY = 190;
	
	private float BANK_DRAW_STARTX = 490;
	private float BANK_DRAW_STARTY = 190;
	
	
	/// <summary>
	/// Resize uses this column count for the bag panel width: (3 - 1) gaps plus one box.
	/// </summary>
	private int m_numColumns = 3;
	private int m_numBankColumns = 4;
	
	GameObject m_pnlInventory;
	GameObject m_pnlBankItems;
	GameObject m_pnlMain;
	GameObject m_pnlSelection;
	GameObject m_btnBuySlots;
	
	GameObject m_btnArmor;
	GameObject m_btnWeapon;
	GameObject m_btnOther;	
	GameObject m_btnBack;	
	
	GameObject m_chkArmour;
	GameObject m_chkWeapon;
	GameObject m_chkOther;

	GameObject m_objLabelContainer;
	
	GameObject m_lblSlots;

	GameObject m_imgTitle;

	GameObject m_objScrollBank;
	GameObject m_objScrollInventory;
	UISprite   m_imgBankScrollBack;
	UISprite   m_imgInventoryScrollBack;
	
	UIScrollBar m_scrollInventory;
	UIScrollBar m_scrollBank;
	
	private InventoryContainer m_bankItemContainer = new InventoryContainer();
	private InventoryContainer m_inventoryItemContainer = new InventoryContainer();
	
	GameObject m_btnSortFilterInventory;
	GameObject m_sortInventoryPopupObj;
	SortInventoryPopup m_sortInventoryPopup;
	/// <summary>
	/// When true, RefreshInventory shows the sort popup's returned inventory instead of the
	/// player's own.
	/// </summary>
	bool m_bFilteredInventory;
	
	GameObject m_btnSortFilterBank;
	GameObject m_sortBankInventoryPopupObj;
	SortInventoryPopup m_sortBankInventoryPopup;
	/// <summary>
	/// This is the bank counterpart of m_bFilteredInventory; RefreshBankItems reads it.
	/// </summary>
	bool m_bFilteredBank;
	
	/// <summary>
	/// Awake sets this page as its owner, so the confirm callback arrives at NumBox_ConfirmPressed.
	/// </summary>
	private UI_NumBox m_numbox;	//to send items and seems logical to link with UI_NumBox.cs
	private CItemPopup m_itemPopup;
	
	private CGame m_game;

	FILTER_TYPE m_currentInventFilter;

	GENDER m_currentGender = GENDER.GENDER_MALE;
	
	/// <summary>
	/// IconPressed sets it, IconDragged moves it, and IconUp consumes it and clears it. getIcon
	/// returns it when asked for its image object.
	/// </summary>
	CIcon m_draggingIcon;
	/// <summary>
	/// BackgroundMaterial creates it on first access and caches it.
	/// </summary>
	Material m_iconBackground;

	public int m_scrollbarHeight;
	
	/// <summary>
	/// Makes the first-frame work in Update run exactly once.
	/// </summary>
	bool m_bFirstUpdate = true;
	
	internal CInventory BankInventory
	{
		get { return m_bankInventory; }
		set { m_bankInventory = value; }
	}
	
	private void Awake()
	{	
		
		// A missing GameController is only logged here, and m_game stays null. The setup below
		// then skips the atlas, the number font and the opening bank message.
		try
		{
			m_game = GameObject.Find("GameController").GetComponent<CGame>();
			// Registers this page on the game so other code can reach it as m_UI_Bank.
			m_game.m_UI_Bank = this;
		}
		catch(Exception e)
		{
			CUtilities.logDebug(e.Message+e.StackTrace);
		}
		
		if (m_game != null)
		{
			// FillAtlasManager reads the player's inventory from m_game, so it only runs when the
			// game was found.
			FillAtlasManager();
		}
		
		m_bankCamera = CUtilities.RecursiveFind(gameObject, "BankPageCamera").GetComponent<Camera>();
		
		m_pnlInventory = CUtilities.RecursiveFind(gameObject, "pnlInventoryItems");
		m_pnlMain = CUtilities.RecursiveFind(gameObject, "pnlMain");
		m_pnlBankItems = CUtilities.RecursiveFind(gameObject, "pnlBankItems");
		m_pnlSelection = CUtilities.RecursiveFind(gameObject, "pnlSelection");
		
		m_btnBuySlots = CUtilities.RecursiveFind(gameObject, "btnBuySlots");
		
		m_btnBack = CUtilities.RecursiveFind(gameObject, "btnBack");
		
		m_chkArmour = CUtilities.RecursiveFind(gameObject, "chkArmour");
		m_chkWeapon = CUtilities.RecursiveFind(gameObject, "chkWeapon");
		m_chkOther = CUtilities.RecursiveFind(gameObject, "chkOther");

		m_objLabelContainer = CUtilities.RecursiveFind(gameObject, "objLabelContainer");
		
		m_lblSlots = CUtilities.RecursiveFind(gameObject, "lblSlots");

		m_imgTitle = CUtilities.RecursiveFind(gameObject, "imgTitle");
		
		
		m_objScrollBank = CUtilities.RecursiveFind(gameObject, "objScrollBank");
		m_objScrollInventory = CUtilities.RecursiveFind(gameObject, "objScrollInventory");
		
		GameObject goScrollBarInv = CUtilities.RecursiveFind(gameObject,"scrollInventory");
		m_scrollInventory = goScrollBarInv.GetComponent<UIScrollBar>();
		
		GameObject goScrollBarBank = CUtilities.RecursiveFind(gameObject,"scrollBank");
		m_scrollBank = goScrollBarBank.GetComponent<UIScrollBar>();		
		
		GameObject imgGO = CUtilities.RecursiveFind(gameObject,"imgBankScrollBack");
		if (imgGO != null) m_imgBankScrollBack = imgGO.GetComponent<UISprite>();
		
		imgGO = CUtilities.RecursiveFind(gameObject,"imgInventoryScrollBack");
		if (imgGO != null) m_imgInventoryScrollBack = imgGO.GetComponent<UISprite>();
		
		// These two buttons are looked up by name across the whole scene, not under this object
		// like the widgets above.
		m_btnSortFilterBank = GameObject.Find("btnSortFilterBank");
		m_btnSortFilterInventory = GameObject.Find("btnSortFilterInventory");

		
		// The prefab is loaded once and instantiated twice: one popup sorts the bag and the other
		// sorts the bank. Both sit under pnlMain and stay hidden until opened.
		GameObject theSortInventoryPopup = (GameObject)Resources.Load("prefabs/pnlSortInventoryPopup");
		
		m_sortInventoryPopupObj = (GameObject)Instantiate(theSortInventoryPopup);
		m_sortInventoryPopupObj.name = "pnlSortInventoryPopup";
		m_sortInventoryPopupObj.transform.parent = m_pnlMain.transform;
		// Reparenting through transform.parent keeps the world transform, so the local scale is
		// reset to 1 to match pnlMain.
		m_sortInventoryPopupObj.transform.localScale = new Vector3(1,1,1);
		m_sortInventoryPopupObj.SetActive(false);
		m_sortInventoryPopup = m_sortInventoryPopupObj.GetComponent<SortInventoryPopup>();	

		
		m_sortBankInventoryPopupObj = (GameObject)Instantiate(theSortInventoryPopup);
		m_sortBankInventoryPopupObj.name = "pnlSortBankPopup";
		m_sortBankInventoryPopupObj.transform.parent = m_pnlMain.transform;
		m_sortBankInventoryPopupObj.transform.localScale = new Vector3(1,1,1);
		m_sortBankInventoryPopupObj.SetActive(false);
		m_sortBankInventoryPopup = m_sortBankInventoryPopupObj.GetComponent<SortInventoryPopup>();			
		
		
		if (m_game != null)
		{
			m_currentGender = m_game.GetPlayer().GetGender();
			
			// Sends a bank message with both flags false and zero values. The transfer calls in
			// AttemptTransaction and NumBox_ConfirmPressed pass true as the first flag.
			m_game.m_controller.m_networkManager.sendBankMessage(false,false,0,0,0);
			
			// Each container gets this page as its icon handler and the player's gender, which
			// selects the icon images.
			m_bankItemContainer.SetUp(m_pnlBankItems, m_pnlBankItems.GetComponent<UIPanel>(), this, m_currentGender, m_game.m_NumberFont);
			m_inventoryItemContainer.SetUp(m_pnlInventory, m_pnlInventory.GetComponent<UIPanel>(), this, m_currentGender, m_game.m_NumberFont);
		}
		else
		{
			m_bankItemContainer.SetUp(m_pnlBankItems, m_pnlBankItems.GetComponent<UIPanel>(), this, m_currentGender, null);
			m_inventoryItemContainer.SetUp(m_pnlInventory, m_pnlInventory.GetComponent<UIPanel>(), this, m_currentGender, null);
		}
		
		// Resize runs first, so the bag clip range and the container sizes are set before
		// setInventoryFilter fills the bag grid.
		Resize ();
		CUtilities.logDebug("Still Compiling test 1");
		
		// Starts on the ARMOUR filter with its checkbox ticked. Only the bag grid is filled here;
		// the bank grid fills when layout or RefreshBankItems runs.
		setInventoryFilter(FILTER_TYPE.ARMOUR);
		
		CUtilities.SetUpButtonManager(this);
		
		// The number box comes from its own prefab and sits at z = -25 under pnlMain (when pnlMain
		// exists), in front of the grids.
		GameObject PopupPrefab = (GameObject)Resources.Load("Prefabs/pnlNumBox");
		GameObject popup = (GameObject)Instantiate(PopupPrefab);
		m_numbox = popup.GetComponent<UI_NumBox>();
		if (m_pnlMain != null)
		{
			m_numbox.transform.parent = m_pnlMain.transform;	
		}
		m_numbox.transform.localPosition = new Vector3(0.0f, 0.0f, -25.0f);
		m_numbox.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f); 
		m_numbox.name = "pnlNumBox";
		m_numbox.SetUp(this);
		
		m_pnlBankItems.GetComponent<UIPanel>().Refresh();

        if (m_bankInventory != null) m_bankInventory.m_inventoryType = '\u0002';
	}
	
	private void EnableCameras()
	{
		m_bankCamera.enabled = true;
	}
	
	/// <summary>
	/// Gathers the icon name of every bag and bank item that has a template and prefixes each with
	/// "Icons/". It then builds the atlas with the Unlit/Transparent Colored shader. Items without
	/// a template are logged and skipped. Awake and every layout call run it again, so the atlas
	/// follows the current items.
	/// </summary>
	private void FillAtlasManager()
	{
		List<string> spriteNames = new List<string>();
		for(int i = 0; i < m_game.m_playersInvent.m_InventoryItems.Count; i++)
		{
			CItem  currItem = m_game.m_playersInvent.m_InventoryItems[i];
			CItemTemplate template = currItem.m_itemTemplate;
			
			if (template == null)
			{
				CUtilities.logDebug("can't find template "+currItem.m_ServerInventoryID);
				continue;
			}
			
			spriteNames.Add(currItem.m_itemTemplate.getIconImage(m_currentGender));
		}
		
		for(int i = 0; i < m_bankInventory.m_InventoryItems.Count; i++)
		{
			CItem  currItem = m_bankInventory.m_InventoryItems[i];
			CItemTemplate template = currItem.m_itemTemplate;
			
			if (template == null)
			{
				CUtilities.logDebug("can't find template "+currItem.m_ServerInventoryID);
				continue;
			}
			
			spriteNames.Add(currItem.m_itemTemplate.getIconImage(m_currentGender));
		}
		for(int i=0; i < spriteNames.Count; i++)
		{
			m_iconAtlasManager.AddTextureNameToLoadList("Icons/"+spriteNames[i]);
		}
		
		
		m_iconAtlasManager.BuildAtlasList("Unlit/Transparent Colored");
	}
	
	
	private void Update()
	{	
		// Enabling the camera and reporting the Bank screen as loaded happen on the first frame
		// rather than in Awake.
		if(m_bFirstUpdate)
		{
			EnableCameras();
			m_game.screenFinishedLoading(CGame.GameScreen.Bank);
			
			m_bFirstUpdate = false;
		}
		

		// Update polls the bag sort popup. When it asks to close, it either adopts the popup's
		// returned inventory as the filtered view or turns filtering off. It then relayouts,
		// unticks the toggle button, hides the popup and clears PopupNeedsClosed, so this block
		// runs once per close.
		if (m_sortInventoryPopupObj.active && m_sortInventoryPopup.PopupNeedsClosed)
		{
			if (m_sortInventoryPopup.InventoryNeedsReturned)
			{
				m_bFilteredInventory = true;
				m_filteredInventory = m_sortInventoryPopup.ReturnInventory();
				layout();
				m_sortInventoryPopup.InventoryNeedsReturned = false;
			}
			else
			{
				m_bFilteredInventory = false;
				layout ();
			}
			
			m_btnSortFilterInventory.GetComponent<UIToggle>().value = false;
			
			m_sortInventoryPopupObj.SetActive(false);
			m_sortInventoryPopup.PopupNeedsClosed = false;
		}
		
		// This is the same close handling for the bank sort popup, driving m_bFilteredBank and the
		// bank toggle.
		if (m_sortBankInventoryPopupObj.active && m_sortBankInventoryPopup.PopupNeedsClosed)
		{
			if (m_sortBankInventoryPopup.InventoryNeedsReturned)
			{
				m_bFilteredBank = true;
				m_filteredBank = m_sortBankInventoryPopup.ReturnInventory();
				layout();
				m_sortBankInventoryPopup.InventoryNeedsReturned = false;
			}
			else
			{
				m_bFilteredBank = false;
				layout ();
			}
			
			m_btnSortFilterBank.GetComponent<UIToggle>().value = false;
			
			m_sortBankInventoryPopupObj.SetActive(false);
			m_sortBankInventoryPopup.PopupNeedsClosed = false;
		}
	}
	
	private void Resize()
	{
		// Example with scaling 1 on a 1280x720 screen: separation = 60, STARTX = 768 + 30 = 798,
		// and STARTY = 158.4 + 30 = 188.4.
		SCALED_BOX_SEPARATION = ( BOX_SIZE + BOX_SEPARATION ) * CController.m_uiScaling; 
		
		
		INVENTORY_DRAW_STARTX = 0.6f*(float)Screen.width + SCALED_BOX_SEPARATION / 2.0f;
	
		INVENTORY_DRAW_STARTY = 0.22f*(float)Screen.height + SCALED_BOX_SEPARATION / 2.0f;
		
		
		CController.resizeObject(m_btnBuySlots);
		
		CController.resizeObject(m_chkArmour);
		CController.resizeObject(m_chkWeapon);
		CController.resizeObject(m_chkOther);
		

		CController.resizeObject(m_objLabelContainer);

		CController.resizeObject(m_objScrollInventory);
		CController.resizeObject(m_objScrollBank);
		
		CController.resizeObject(m_btnBack);
		
		CController.resizeObject(m_btnSortFilterInventory);
		CController.resizeObject(m_btnSortFilterBank);
		
	
		// Width covers (columns - 1) separations plus one box. With the example numbers, 2 * 60 +
		// 48 = 168, and height = 720 - 188.4 + 24 = 555.6.
		float panelWidth = ((float)m_numColumns-1)*SCALED_BOX_SEPARATION + BOX_SIZE*CController.m_uiScaling;
		
		float panelHeight = (float)Screen.height-INVENTORY_DRAW_STARTY + BOX_SIZE*CController.m_uiScaling/2.0f;
		
		// This converts from screen pixels to coordinates centred on the screen, with y measured
		// down from the top. Example: posX = 798 - 640 + 84 - 24 = 218 and posY = 360 - 188.4 -
		// 277.8 + 24 = -82.2. Screen.width / 2 is integer division.
		float panelPosX = INVENTORY_DRAW_STARTX - (Screen.width/2) + panelWidth/2.0f - BOX_SIZE*CController.m_uiScaling/2.0f;
		float panelPosY = Screen.height/2 - INVENTORY_DRAW_STARTY - panelHeight/2.0f + BOX_SIZE*CController.m_uiScaling/2.0f;

		m_pnlInventory.GetComponent<UIPanel>().clipRange = new Vector4(panelPosX,panelPosY,panelWidth,panelHeight);


		// Both scroll bars get 73% of the screen height divided by the UI scaling. For example,
		// 720 * 0.73 = 525.6 becomes 350.4 at a scaling of 1.5.
		m_inventoryItemContainer.Resize(0.58f, 0.215f, 0.376f, 0.76f);
		float heightInv = Screen.height*0.73f;
		
		float heightScrollBarInv = heightInv / CController.m_uiScaling;
		
		SetHeightOfInvScrollBar(heightScrollBarInv);

		m_bankItemContainer.Resize(0.01f, 0.215f, 0.5f, 0.76f);
		float heightBank = Screen.height*0.73f;
		
		float heightScrollBarBank = heightBank / CController.m_uiScaling;
		
		SetHeightOfBankScrollBar(heightScrollBarBank);


	}
	
	/// <summary>
	/// extra is the gap between the backing image and the bar background before resizing. The image
	/// is set to the new height and the bar to height minus that gap. Example: image 400 and bar
	/// 380 give extra = 20, so a new height of 350 gives image 350 and bar 330. Without an image,
	/// the bar takes the full height.
	/// </summary>
	private void SetHeightOfInvScrollBar(float height)
	{
		float extra = 0.0f;
		
		if (m_imgInventoryScrollBack != null) 
		{
			Vector3 scale = m_imgInventoryScrollBack.transform.localScale;
			scale.y = height;
			extra = (float)m_imgInventoryScrollBack.height - (float)m_scrollInventory.backgroundWidget.height;
			m_imgInventoryScrollBack.height = (int)scale.y;			
		}
		
		int newHeight = m_scrollInventory.backgroundWidget.height;
	
		newHeight = (int)(height-extra);
		m_scrollInventory.foregroundWidget.height = newHeight;
		m_scrollInventory.backgroundWidget.height = newHeight;
	}
	
	/// <summary>
	/// This is the same height logic for the bank scroll bar and its backing image.
	/// </summary>
	private void SetHeightOfBankScrollBar(float height)
	{
		float extra = 0.0f;
		
		if (m_imgBankScrollBack != null) 
		{
			Vector3 scale = m_imgBankScrollBack.transform.localScale;
			scale.y = height;
			extra = (float)m_imgBankScrollBack.height - (float)m_scrollBank.backgroundWidget.height;
			m_imgBankScrollBack.height = (int)scale.y;			
		}
		
		int newHeight = m_scrollBank.backgroundWidget.height;
	
		newHeight = (int)(height-extra);
		m_scrollBank.foregroundWidget.height = newHeight;
		m_scrollBank.backgroundWidget.height = newHeight;
	}

	
	
	/// <summary>
	/// Searches the bag container first, then the bank container. A match on the dragged icon's
	/// image object overrides both results.
	/// </summary>
	internal CIcon getIcon(GameObject gameObject)
	{
		CIcon result = null;
		
		if (result == null)
		{
			result = m_inventoryItemContainer.GetIconForGameObject(gameObject);
		}
		if (result == null)
		{
			result = m_bankItemContainer.GetIconForGameObject(gameObject);
		}
		
		if (m_draggingIcon != null && gameObject == m_draggingIcon.m_ImageObject)
		{
			return m_draggingIcon;
		}
		
		return result;
	}
	
	/// <summary>
	/// Ticks only the checkbox for the new filter; any other filter value leaves the checkboxes as
	/// they are. It scrolls the bag to the top, passes the filter to the bag container and rebuilds
	/// the bag grid. The bank grid is not filtered by this.
	/// </summary>
	internal void setInventoryFilter(FILTER_TYPE newFilter)
	{
		
		CUtilities.logDebug("setInventoryFilter:"+newFilter+" check");
		
        if (newFilter == FILTER_TYPE.WEAPONS)
        {
            m_chkWeapon.GetComponent<UIToggle>().value = true;
            m_chkArmour.GetComponent<UIToggle>().value = false;
            m_chkOther.GetComponent<UIToggle>().value = false;
        }
        else if (newFilter == FILTER_TYPE.ARMOUR)
        {
            m_chkWeapon.GetComponent<UIToggle>().value = false;
            m_chkArmour.GetComponent<UIToggle>().value = true;
            m_chkOther.GetComponent<UIToggle>().value = false;
        }
        else if(newFilter == FILTER_TYPE.OTHER)
        {
            m_chkWeapon.GetComponent<UIToggle>().value = false;
            m_chkArmour.GetComponent<UIToggle>().value = false;
            m_chkOther.GetComponent<UIToggle>().value = true;
        }

		m_scrollInventory.value = 0.0f;
		
        m_currentInventFilter = newFilter;
				
		m_inventoryItemContainer.InventFilter = m_currentInventFilter;
	
		RefreshInventory();
				
	}
	
	/// <summary>
	/// Cancels any drag in progress by resetting and dropping the dragged icon. It then rebuilds
	/// the atlas so newly arrived items have icons, and refreshes both grids.
	/// </summary>
	internal void layout()
	{
		if (m_draggingIcon != null)
		{
			m_draggingIcon.ResetIcon();
			m_draggingIcon = null;
		}
		
		if (m_game != null)
		{
			FillAtlasManager();
		}
		
		RefreshBankItems();
		RefreshInventory();
	}
	
	
	
	
	
	/// <summary>
	/// Without a game it keeps the existing bag or creates an empty one. With filtering on, the
	/// sort popup is finalised and its result replaces the bag source, scrolled to the top.
	/// ForceUpdate and ResizeCollider then fit the scroll bar to the new content.
	/// </summary>
	internal void RefreshInventory()
	{
		if (m_game != null)
		{
			m_bagInventory = m_game.m_playersInvent;
		}
		else
		{
			if (m_bagInventory == null) m_bagInventory = new CInventory();
		}
		
		if (m_bFilteredInventory)
		{
			m_sortInventoryPopup.FinaliseInventoryToReturn();
			m_filteredInventory = m_sortInventoryPopup.ReturnInventory();
			m_bagInventory = m_filteredInventory; 
			m_scrollInventory.value = 0.0f;
		}
		
		m_inventoryItemContainer.RefreshInventory(m_bagInventory.m_InventoryItems);
		
		m_scrollInventory.ForceUpdate();
		m_scrollInventory.foregroundWidget.ResizeCollider();
		
	}
	
	/// <summary>
	/// Shows the filtered copy when bank filtering is on, but the slot label always counts the full
	/// bank. For example, 37 items with a limit of 50 gives "Slots Used 37/50".
	/// </summary>
	internal void RefreshBankItems()
	{
		CInventory inventToRefresh = m_bankInventory;
		
		if (m_bFilteredBank)
		{
			m_sortBankInventoryPopup.FinaliseInventoryToReturn();
			m_filteredBank = m_sortBankInventoryPopup.ReturnInventory();
			inventToRefresh = m_filteredBank;
			m_scrollBank.value = 0.0f;
		}
		
		m_bankItemContainer.RefreshInventory(inventToRefresh.m_InventoryItems);	

		if (m_lblSlots != null)
		{
			UILabel lblSlots = m_lblSlots.GetComponent<UILabel>();

            int maxAllowedItemsInBank = CGame.ThePlayer.CharacterData.CharacterDetails.GetSoloBankItemLimit();

			if (lblSlots != null)
			{
				lblSlots.text = "Slots Used "+m_bankInventory.m_InventoryItems.Count + "/"+maxAllowedItemsInBank;
			}
		}

		m_scrollBank.ForceUpdate();
		m_scrollBank.foregroundWidget.ResizeCollider();
	}
	
	/// <summary>
	/// Any item popup is closed first. The bag popup always sorts the player's full inventory, not
	/// the filtered view.
	/// </summary>
	void OpenSortInventoryPopup()
	{
		closePopup();
			
		m_sortInventoryPopup.SetInventoryToSort(m_game.m_playersInvent);

		m_sortBankInventoryPopup.isBankInventory = false;
		
		m_sortInventoryPopup.OpenPopup(m_game.m_controller);
	}
	
	/// <summary>
	/// The bank popup is flagged as bank sorting and works on the full bank inventory.
	/// </summary>
	void OpenSortBankPopup()
	{
		closePopup();

		m_sortBankInventoryPopup.SetInventoryToSort(m_bankInventory);
		
		m_sortBankInventoryPopup.isBankInventory = true;
			
		m_sortBankInventoryPopup.OpenPopup(m_game.m_controller);
	}
	
	/// <summary>
	/// Saves the current order to settings only when the sort method is ID order.
	/// AttemptTransaction calls this before each transfer.
	/// </summary>
	internal void SaveInventoryLists()
	{
		if (m_game.m_controller.GetSettings().GetSortInventoryMethod() == (int)SortInventoryPopup.SortType.SortMethodID)
		{
			m_game.m_controller.GetSettings().SetSortedInventoryIDList(m_game.m_playersInvent);
		}
		
		if (m_game.m_controller.GetSettings().GetSortBankMethod() == (int)SortInventoryPopup.SortType.SortMethodID)
		{
			m_game.m_controller.GetSettings().SetSortedBankIDList(m_bankInventory);
		}
	}
	
	
	/// <summary>
	/// Starts a drag. The icon is detached from whichever container holds it, judged by the bag
	/// container's icon list; anything not in that list is treated as a bank icon.
	/// </summary>
	public void IconPressed(GameObject gameObject)
	{
		CIcon icon = getIcon(gameObject);
		
		m_draggingIcon = icon;
	 	
		if (icon != null)
		{
			// deinit from container
			if (m_inventoryItemContainer.m_iconManager.IconValueList.Contains(icon) == true)
			{						
				m_draggingIcon = icon;
				//move the component to another parent - othewise the sprite will be rendering over other icons
				m_inventoryItemContainer.DetatchIcon(icon, m_pnlSelection.GetComponent<UIPanel>(), m_pnlSelection);
			}
			else
			{								
				m_draggingIcon = icon;
				m_bankItemContainer.DetatchIcon(icon, m_pnlSelection.GetComponent<UIPanel>(), m_pnlSelection);
			}
		}
	}
	
	/// <summary>
	/// The start panel is the bank when the bank holds the icon's server ID, otherwise the bag. A
	/// drop on a different panel attempts a transfer, a drop on the same panel reorders, and a drop
	/// outside both panels snaps the icon back.
	/// </summary>
	public void IconUp(GameObject gameObject)
	{
		CIcon icon = m_draggingIcon;
		
		if (icon != null)
		{
			
			GameObject startPanel = m_pnlInventory;
			
			if (m_bankInventory.getItemFromServerID(icon.m_server_id) != null) 
			{
				startPanel = m_pnlBankItems;
			}
			
			Vector3 iconLocPos = icon.getLocalPosition();

			float panelWidth = BOX_SIZE * CController.m_uiScaling;

			GameObject receivingPanel = null;
			
			float left = 0;
			float right = 0;
			float bottom = 0;
			float top = 0;

			// The bank container decides its own drop area; the bag area is tested by hand below
			// only when the bank did not claim the icon.
			if (m_bankItemContainer.IconWithinInventory(icon))
			{
				receivingPanel = m_pnlBankItems;
			}
			
			if (m_pnlInventory != null && receivingPanel == null)
			{
				// The clip region holds the centre in x,y and the size in z,w, relative to the
				// panel, so the panel offset is added. With the Resize example and no offset: left
				// 134, right 302, bottom -360, top 195.6. Adding half a box to the icon x lets an
				// icon that overlaps the left edge count as inside.
				Vector4 clipRegion = m_pnlInventory.GetComponent<UIPanel>().finalClipRegion;
						
				Vector3 panelOffset = m_pnlInventory.transform.localPosition;
					
				clipRegion.x += panelOffset.x;
				clipRegion.y += panelOffset.y;
					
				left = clipRegion.x-clipRegion.z/2.0f;
				right = clipRegion.x+clipRegion.z/2.0f;
				bottom = clipRegion.y-clipRegion.w/2.0f;
				top = clipRegion.y+clipRegion.w/2.0f;
				
				if ((iconLocPos.x + panelWidth/2.0f) > left && iconLocPos.y > bottom && iconLocPos.x < right && iconLocPos.y < top)
				{
					receivingPanel = m_pnlInventory;
				}
			
			}
			
			if (receivingPanel != null)
			{
				// pannel is valid location	
				icon.deSelect(receivingPanel);		
					
				// if this item is coming from another panel then attempt transaction!
				if (receivingPanel != startPanel)
				{	
					CUtilities.logDebug("AttemptingTransaction");
					AttemptTransaction();		
				}
				// item is returning back to the same panel
				else
				{	
					// mouse has to be within the inventory panel region
					int newInventoryIndex;
					if(receivingPanel == m_pnlInventory)
					{
						// icon locked to this col and row
						// need to change its screen position to its row/column location
						newInventoryIndex = CheckDragInv(icon);	
					}
					else
					{
						newInventoryIndex = CheckDragBank(icon);	
					}
				
					// A negative index means the icon fell outside the container's item area, so
					// it goes back to its start slot.
					if (newInventoryIndex < 0)
					{
						ReturnIconToStartPos(icon);		
					}
				}
				
				
				
			}
			else
			{			
				ReturnIconToStartPos(icon);								
			}	
		}
		
		
		// Cleared on every release, including when nothing was being dragged.
		m_draggingIcon = null;
	}
	
	/// <summary>
	/// This overload does nothing; the overload that takes the drag amount moves the icon.
	/// </summary>
	public void IconDragged(GameObject gameObject)
	{
	}
	
	
	/// <summary>
	/// Turns the icon position and scroll value into a slot index. A drop on its own slot, past the
	/// last icon, or at a negative index snaps the icon back. Its own slot also opens the item
	/// popup, acting as a tap. Any other slot swaps the two items by server ID, switches the sort
	/// method to ID order to keep the manual order, and rebuilds the grid. The method returns -1
	/// only when the icon is outside the container.
	/// </summary>
	private int CheckDragInv(CIcon icon)
	{
		int newInventoryIndex = -1;	
		
		float scrollOffset = m_scrollInventory.value;
		
		Vector3 iconPos = icon.GetPosition();
		
		if (m_inventoryItemContainer.IconWithinInventory(icon))
		{
			newInventoryIndex = m_inventoryItemContainer.GetIndexAtScreenPosition((Vector2)iconPos, scrollOffset);
			
			
			if (newInventoryIndex == icon.m_index || newInventoryIndex >= m_inventoryItemContainer.m_iconManager.IconValueList.Count || newInventoryIndex < 0)
			{
				m_inventoryItemContainer.ReplaceIconAtIndex(icon, icon.m_index);
				
				
				if(newInventoryIndex == icon.m_index)
				{
					// check if the actual item is still in the inventory
					CInventory currInvent = m_game.m_playersInvent;
					CItem currItem = currInvent.getItemFromServerID(icon.m_server_id);
					
					setupPopup(currItem);
				}
				
					
				RefreshInventory();
			}
			else
			{
				// The server ID is read before ResetIcon, because m_draggingIcon is cleared next.
				// From IconUp, icon and m_draggingIcon are the same object.
				int draggingServerID = m_draggingIcon.m_server_id;
				
				CIcon iconToSwap = m_inventoryItemContainer.GetIconAtIndex(newInventoryIndex);
				
				m_draggingIcon.ResetIcon();
				m_draggingIcon = null;
				
				if(iconToSwap != null)
				{
					m_game.m_playersInvent.swapSlotsWithServerIDs(m_game.m_controller, draggingServerID, iconToSwap.m_server_id);								
				}
				
				m_game.m_controller.GetSettings().SetSortInventoryMethod((int)SortInventoryPopup.SortType.SortMethodID);
				
				RefreshInventory();			
			}
	
		}
		return newInventoryIndex;
	}
	
	
	/// <summary>
	/// Mirrors CheckDragInv for the bank, with two differences: the upper bound is the bank's item
	/// count, and the snap-back path does not rebuild the grid.
	/// </summary>
	private int CheckDragBank(CIcon icon)
	{
		
		int newInventoryIndex = -1;	
		
		float scrollOffset = m_scrollBank.value;
		
		Vector3 iconPos = icon.GetPosition();
		
		if (m_bankItemContainer.IconWithinInventory(icon))
		{
			newInventoryIndex = m_bankItemContainer.GetIndexAtScreenPosition((Vector2)iconPos, scrollOffset);
			
			
			if (newInventoryIndex == icon.m_index || newInventoryIndex >= m_bankInventory.m_InventoryItems.Count || newInventoryIndex < 0)
			{
				m_bankItemContainer.ReplaceIconAtIndex(icon, icon.m_index);
				
				if(newInventoryIndex == icon.m_index)
				{
					// check if the actual item is still in the inventory
					CInventory currInvent = m_bankInventory;
					CItem currItem = currInvent.getItemFromServerID(icon.m_server_id);
					
					setupPopup(currItem);
				}
			}
			else
			{
				int draggingServerID = m_draggingIcon.m_server_id;
				CIcon iconToSwap = m_bankItemContainer.GetIconAtIndex(newInventoryIndex);
				
				m_draggingIcon.ResetIcon();
				m_draggingIcon = null;
				
				if(iconToSwap != null)
				{
					m_bankInventory.swapSlotsWithServerIDs(m_game.m_controller, draggingServerID, iconToSwap.m_server_id);								
				}
				
				m_game.m_controller.GetSettings().SetSortBankMethod((int)SortInventoryPopup.SortType.SortMethodID);
				
				RefreshBankItems();

			}
	
		}
		
		return newInventoryIndex;
	}
	
	
	/// <summary>
	/// The target container follows which inventory holds the server ID, checking the bag first. If
	/// neither inventory holds it, the icon is left where it is.
	/// </summary>
	private void ReturnIconToStartPos(CIcon icon)
	{
		// work out where we are returning to...
		CUtilities.logDebug("ReturnIconToStartPos");
		
		int id = icon.m_server_id;
		int startIndex = icon.m_index;
		
		if (m_bagInventory.getItemFromServerID(id) != null)
		{
			m_inventoryItemContainer.ReplaceIconAtIndex(icon, startIndex);
		}
		else if (m_bankInventory.getItemFromServerID(id) != null)
		{
			m_bankItemContainer.ReplaceIconAtIndex(icon, startIndex);
		}
	}
	
	/// <summary>
	/// Always true below the bank limit. At or over the limit, only a stackable template that
	/// already has a count above zero in the bank is allowed. An unknown template ID keeps true.
	/// Example: limit 50 with 50 items, a stackable with 3 in the bank gives true and a
	/// non-stackable gives false.
	/// </summary>
	private bool CanAddItem(int templateID)
	{
		bool canAdd = true;

        int maxAllowedItems = CGame.ThePlayer.CharacterData.CharacterDetails.GetSoloBankItemLimit();

		if (m_bankInventory.m_InventoryItems.Count >= maxAllowedItems)
		{
			// Is this a stackable item and is one currently in the bank
			CItemTemplate currTemplate = m_game.m_controller.m_masterItemsManager.GetItemTemplateForID(templateID);
			if (currTemplate != null)
			{
				if (currTemplate.m_stackable == true)
				{
					int numItemInBank = m_bankInventory.getInventoryCount(templateID);
					
					if (numItemInBank >0)
					{
						canAdd = true;
					}
					else
					{
						canAdd = false;
					}
				}
				else
				{
					canAdd = false;
				}
			}
		}
		
		return canAdd;
		
	}
	
	/// <summary>
	/// Direction comes from which inventory holds the dragged item: bag means a move to the bank,
	/// otherwise a move to the bag. Capacity is checked only for moves into the bank. A stackable
	/// with more than one unit opens the number box and finishes in NumBox_ConfirmPressed.
	/// Otherwise the item is removed locally and the whole count is sent, with the second flag true
	/// for a move into the bank.
	/// </summary>
	private void AttemptTransaction()
	{
		if (m_draggingIcon == null)
		{
			return;
		}
		
		
		CItem currItem = m_bagInventory.getItemFromServerID(m_draggingIcon.m_server_id);
		
		bool movingToBag = false;
		
		if (currItem == null)
		{
			currItem = m_bankInventory.getItemFromServerID(m_draggingIcon.m_server_id);
			movingToBag = true;
		}
		
		
		if (currItem == null)
		{
			return;
		}


		CItemTemplate template = currItem.m_itemTemplate;
		
		bool showPopup = false;
		
		if (template.m_stackable == true)
		{
			if (currItem.getNumber() > 1)
			{
				showPopup = true;
			}
		}
		
		
		bool canAddItem = true;
		
		// we are trying to add an item to the bank return true if we have room
		if (movingToBag == false)
		{
			canAddItem = CanAddItem(template.GetID());
			
			if (canAddItem == false)
			{
				// Rebuilds the bag grid from its unchanged data before the alert shows.
				RefreshInventory();	
				m_game.m_controller.CreateAlert("Bank Full", "Your bank is full.");
			}
		}
		
		if (canAddItem)
		{	
			SaveInventoryLists();
			if (showPopup == true)
			{
				ShowNumItem(true, currItem);				
			}
			else
			{
				if(movingToBag)
				{
					// The item leaves the local list right away; this method does not relayout the
					// grids.
					m_bankInventory.m_InventoryItems.Remove(currItem);
					
					m_game.m_controller.m_networkManager.sendBankMessage(true,false,m_draggingIcon.m_server_id, template.GetID(), currItem.getNumber());
				}
				else
				{
					m_bagInventory.m_InventoryItems.Remove(currItem);
					
					m_game.m_controller.m_networkManager.sendBankMessage(true,true, m_draggingIcon.m_server_id, template.GetID(), currItem.getNumber());
				}
				
			}	
		}
		
	}
	
	/// <summary>
	/// Adds the raw drag delta to the icon's local position with no scaling.
	/// </summary>
	public void IconDragged(GameObject g, Vector2 dragAmount)
	{
		CIcon icon = m_draggingIcon;
		
		if (icon != null)
		{
			Vector3 iconLocPos = icon.getLocalPosition();

			Vector3 iconDelta = new Vector3(dragAmount.x, dragAmount.y ,0.0f);
			
			Vector3 newPos = iconLocPos+iconDelta;
			
			icon.setLocalPosition(newPos);
		}	
	}
	

	public void IconClicked(GameObject gameObject)
	{
	}
	
	/// <summary>
	/// The background texture and material are created on first access and reused after that.
	/// </summary>
	public Material BackgroundMaterial
	{
		get
		{	

			Texture2D texture = null;
			if (m_iconBackground == null)
			{
				CUtilities.logDebug("Invent Loading inv_rightboxiconbg");
				texture = (Texture2D)Resources.Load("Icons/inv_rightboxiconbg");
				m_iconBackground = new Material(Shader.Find("Unlit/Transparent Colored")); 
				m_iconBackground.SetTexture("_MainTex", texture);
			}
			
			return m_iconBackground;
		}
	}
	
	/// <summary>
	/// texName is ignored; every sprite is served from the one atlas built by FillAtlasManager.
	/// </summary>
	public Texture2DAtlasManager GetAtlasForSprite(string texName)
	{
		return m_iconAtlasManager;
	}
	
	public GameObject ButtonContainingObject
	{
		get { return base.gameObject; }
	}

	/// <summary>
	/// Routes by comparing the pressed object with the stored widgets. Back only acts when the game
	/// was found, and the filter checkboxes reuse setInventoryFilter.
	/// </summary>
	public void ButtonPressed( GameObject button ) {
		if ( button == m_btnBack ) {
			if (m_game != null) {
				m_game.setNextScreen(CGame.GameScreen.Game);
			}
		}
		else if ( button == m_chkArmour ) {
			setInventoryFilter(FILTER_TYPE.ARMOUR);
		}
		else if ( button == m_chkWeapon ) {
			setInventoryFilter (FILTER_TYPE.WEAPONS);
		}
		else if ( button == m_chkOther ) {
			setInventoryFilter(FILTER_TYPE.OTHER);
		}
		else if ( button == m_btnSortFilterBank ) {
	        OpenSortBankPopup(); 
		}
		else if ( button == m_btnSortFilterInventory ) {
			OpenSortInventoryPopup();
		}
		else if ( button == m_btnBuySlots ) {
			m_game.GetOpeningPageData().OpenItemShopSelectingItem( m_game, 92, -1, -1 );
		}
	}
	
	/// <summary>
	/// Closes any item popup first. When in_bool is true, the number box opens with 1 and the
	/// item's full count as its first two values, and the item's server inventory ID last.
	/// NumBox_ConfirmPressed then looks up numBox.InfoID in the bag and bank.
	/// </summary>
	private void ShowNumItem(bool in_bool, CItem theItem)
	{
		if(m_itemPopup != null)
			closePopup();
			
		int number = 0;
		if(in_bool)
		{
			CUtilities.logDebug("ShowNumItem attempting to open");
			
			number = theItem.m_number;
			
				m_numbox.Open(
		            1		, 
		            number	, 
		            "Select number of items"	,
                    1,
                    theItem.m_ServerInventoryID
					);
		}
		else
		{
			m_numbox.Close();
		}
	}
	
	/// <summary>
	/// A null item opens nothing. closePopup saves the old popup's position, and the new popup
	/// anchors to bankAnchor on layer 10 at that saved position.
	/// </summary>
	private void setupPopup(CItem item)
	{
		if (item == null)
		{
			return;
		}
		
		
		closePopup();
		m_itemPopup = new CItemPopup(m_game, 
									 this, 
									 GameObject.Find("bankAnchor"), 
									 item.m_itemTemplate,
									 0.0f, 0.0f,
									 item.m_ServerInventoryID,
									 BOX_SIZE);

		m_itemPopup.setLayer(10); // NGUI			
		m_itemPopup.SetPosition(m_itemPopupPosition);
	}	

	/// <summary>
	/// Saves the position before Destroy so setupPopup can reopen the popup in the same spot.
	/// </summary>
	public void closePopup()
	{
		if(m_itemPopup != null)
		{
			m_itemPopupPosition = m_itemPopup.GetLocalPosition();
			m_itemPopup.Destroy();
			m_itemPopup = null;
		}
	}
	
	
	
	// Implement iItemPopup
	public void favouriteItem(int serverID) { }
	public void unfavouriteItem(int serverID) { }
	
	public void NumBox_NumberChanged(ref int newNumber, UI_NumBox numBox)
	{
	}	
	
	/// <summary>
	/// Finds the item and its direction as AttemptTransaction does. The item leaves the local list
	/// only when the whole stack is chosen: for a stack of 10, choosing 10 removes it, while
	/// choosing 4 leaves it listed with its count unchanged. finalValue is sent as the amount, and
	/// layout rebuilds both grids.
	/// </summary>
	public void NumBox_ConfirmPressed(int finalValue, UI_NumBox numBox)
	{
		
		CItem currItem = m_bagInventory.getItemFromServerID(numBox.InfoID);
		
		bool movingToBag = false;
		if (currItem == null)
		{
			currItem = m_bankInventory.getItemFromServerID(numBox.InfoID);
			movingToBag = true;
		}
		
		if (currItem == null)
		{
			return;
		}
		
		if (movingToBag)
		{
			if(currItem.m_number == finalValue)
			{
				m_bankInventory.m_InventoryItems.Remove(currItem);
			}
			m_game.m_controller.m_networkManager.sendBankMessage(true,false, currItem.m_ServerInventoryID, currItem.m_itemTemplate.GetID(), finalValue);				
		}
		else
		{
			if(currItem.m_number == finalValue)
			{
				m_bagInventory.m_InventoryItems.Remove(currItem);
			}
			m_game.m_controller.m_networkManager.sendBankMessage(true,true, currItem.m_ServerInventoryID, currItem.m_itemTemplate.GetID(), finalValue);
		}
		
		layout ();
		
	}
	public void NumBox_CancelPressed(UI_NumBox numBox)
	{
	}
	
	public void NumBox_BoxClosed(UI_NumBox numBox)
	{
	}
	
	
	/// <summary>
	/// These item popup actions do nothing on the bank page.
	/// </summary>
	public void equipSelectedItem(int serverID) { }
	public void unEquipSelectedItem(int serverID) { }
	public void sellSelectedItem(int serverID) { }
	public void buySelectedItem(int serverID) { }
	public void useSelectedItem(int serverID) { }
	public void dropSelectedItem(int serverID){ }
	
    public void backToPremiumPopup(int serverID)
    {
    }
}
