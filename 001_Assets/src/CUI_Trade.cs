/*
 * Runs a two-player trade screen that keeps three icon grids in step with three CInventory
 * objects: the player's filterable inventory, the local offer (m_localTrade) and the partner's
 * offer (m_remoteTrade). Awake finds every widget by name, links the screen to the game
 * controller, builds two number boxes and a sort popup, then sizes and fills the grids. Dragging
 * goes through IIconProcessor: IconPressed lifts an icon onto the drag layer, IconDragged moves
 * it, and IconUp decides whether to reorder slots, open an item popup or ask the server to move
 * the item through TradeNetworkHandler. Stack counts and coin amounts pass through the number
 * boxes, and their confirm callback sends the message. Update polls the two ready flags to show
 * the confirm panel, and polls the sort popup to switch the filtered view on or off.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Implements the button, icon, number box and popup handler interfaces so that each of those
/// widgets calls straight back into this screen.
/// </summary>
public class CUI_Trade : MonoBehaviour, IImportantItemPopupHandler, iItemPopupHandler, INumBoxOwner, IButtonHandler, IIconProcessor {
	private GameObject m_pnlDragItem;
	/// <summary>
	/// Current inventory tab. Awake sets ARMOUR before its first setInventoryFilter call.
	/// </summary>
	private FILTER_TYPE panelType = FILTER_TYPE.NONE;

	private Camera m_tradeCamera;

	/// <summary>
	/// RefreshInventory reassigns this to the game's inventory, or to the sort popup's filtered
	/// result when m_bFiltered is set. Lookups through it can therefore miss items that the filter
	/// hides.
	/// </summary>
	internal CInventory m_playerInventory;
	private CInventory m_filteredInventory = new CInventory();

	private GameObject m_btnBack;
	private GameObject m_pnlInventory;
	private GameObject m_chkArmour;
	private GameObject m_chkWeapons;
	private GameObject m_chkOther;
	private GameObject m_lblPlat;
	private GameObject m_lblGold;
	private GameObject m_pnlEquipment;

	private GameObject m_pnlConfirm;
	private GameObject m_lblSure;
	private GameObject m_lblWarning;
	private GameObject m_btnCancelTrade;
	private GameObject m_btnConfirmTrade;

	private GameObject m_pnlLeftTop;
	private GameObject m_chkReady;
	private GameObject m_lblName;
	private GameObject m_imgTradeReady;	
	private GameObject m_pnlTradeInventory;
	private GameObject m_btnAddGold;
	private GameObject m_lblAddGold;		
	private GameObject m_pnlLeftBottom;
	private GameObject m_chkTradeReady;
	private GameObject m_lblOtherCharName;
	private GameObject m_imgTradeOtherReady;		
	private GameObject m_pnlOtherPlayerTradeInventory;
	private GameObject m_btnOtherPlayerGold;
	private GameObject m_lblOtherPlayerGold;
	private GameObject m_objTradeReadySelf;
	private GameObject m_objTradeReadyOther;
	
	private InventoryContainer m_playerInventoryItemContainer = new InventoryContainer();
	private InventoryContainer m_tradeInventoryItemContainer = new InventoryContainer();
	
	private GameObject m_btnSort;
	private GameObject m_sortInventoryPopupObj;
	private SortInventoryPopup m_sortInventoryPopup;
		
	/// <summary>
	/// Set by Update when the sort popup closes. While true, RefreshInventory shows the popup's
	/// filtered inventory instead of the full one.
	/// </summary>
	private bool m_bFiltered;

	/// <summary>
	/// Items and coins the local player has offered. The shown code only reads m_remoteTrade and
	/// never writes to it.
	/// </summary>
	internal CInventory m_localTrade = new CInventory();
	internal CInventory m_remoteTrade = new CInventory();
	
	/// <summary>
	/// Update opens the confirm panel once both flags are true. m_localReady follows the local
	/// ready toggle.
	/// </summary>
	internal	bool	m_remoteReady;
	internal	bool	m_localReady;

	private CGame	m_game;
	/// <summary>
	/// Holds the position of the last closed item popup so that the next popup opens in the same
	/// place.
	/// </summary>
	private Vector3 m_itemPopupPosition = new Vector3(0,0,0);
	private bool	m_firstUpdate = true;
	private InventoryContainer m_otherPlayerTradeInventoryItemContainer = new InventoryContainer();

	private GENDER m_currentGender = GENDER.GENDER_MALE;
	
	private	Texture2DAtlasManager	m_iconAtlasManager = new Texture2DAtlasManager();
	private Material	m_iconBackground;
	
	
	/// <summary>
	/// Multiplied by CController.m_uiScaling in resize.
	/// </summary>
	private float BOX_SIZE = 48;
	
	/// <summary>
	/// -1 means no partner. Awake replaces it only when the game holds an id other than -1.
	/// </summary>
	private int m_tradingCharacterID = -1;
	
	/// <summary>
	/// The icon held between IconPressed and IconUp. CheckDragInv and CheckDragTrade clear it early
	/// once they perform a swap.
	/// </summary>
	private CIcon		m_draggingIcon;
	private UIPanel		m_dragIconOldPanel;
	
	/// <summary>
	/// Two number boxes built from one prefab. NumBox_ConfirmPressed tells them apart by reference:
	/// m_numbox handles stack counts and m_coinBox handles coins.
	/// </summary>
	private	UI_NumBox	m_numbox;
	private UI_NumBox	m_coinBox; // so we can trade coin	
	private CItemPopup 	m_itemPopup;
	private ImportantItemPopup m_importantPop;
	
	private	int	m_tradeGold = 0;
	
	/// <summary>
	/// m_maxCoins is the coin count read in Awake. m_playerCoins is that count minus the amount
	/// offered, e.g. 500 held with 120 offered shows 380.
	/// </summary>
	private	int	m_maxCoins = 0, m_playerCoins = 0;
	
	/// <summary>
	/// Reference resolution that resize uses to rescale panel clip ranges to the real screen.
	/// </summary>
	private float originalScreenHeight = 480;
	private float originalScreenWidth =  800;
	
	/// <summary>
	/// Starts at the held icon's local position and adds up each drag delta. layout uses it to put
	/// a held icon back after the grids are rebuilt.
	/// </summary>
	private Vector3 m_DragPos;
	
	private bool m_bFirstUpdate = true;
	
	private GameObject m_objScrollInventory;
	private UISprite m_imgInventoryScrollBack;
	private UIScrollBar	m_scrollInventory;
	
	GameObject IButtonHandler.ButtonContainingObject { get { return gameObject;} }
	/// <summary>
	/// Compares the pressed object by reference with each cached widget. Only the first match acts.
	/// </summary>
	void IButtonHandler.ButtonPressed(GameObject button) {
		
		if(button == m_btnBack) {
			// Back cancels the trade with the partner on the server and asks for the game screen.
			m_game.m_controller.m_networkManager.TradeNetworkHandler.cancelTrade(GetTradingCharacterID());
			m_game.setNextScreen( CGame.GameScreen.Game);
		}
		
		else if(button == m_chkArmour) {
			panelType = FILTER_TYPE.ARMOUR;
			setInventoryFilter(panelType);
		}
		
		else if(button == m_chkWeapons) {
			panelType = FILTER_TYPE.WEAPONS;
			setInventoryFilter(panelType);
		}
		
		else if(button == m_chkOther) {
			panelType = FILTER_TYPE.OTHER;
			setInventoryFilter(panelType);
		}
		
		else if (button == m_chkReady)
		{
			// Sends the toggle's current value to the server and mirrors it into m_localReady,
			// which Update reads together with m_remoteReady.
			if(m_chkReady.GetComponent<UIToggle>().value == true)
			{
				m_game.m_controller.m_networkManager.TradeNetworkHandler.toggleTradeReady(true);
				m_localReady = true;
			}
			else
			{
				m_game.m_controller.m_networkManager.TradeNetworkHandler.toggleTradeReady(false);
				m_localReady = false;
			}				
		}
		
		else if (button == m_chkTradeReady)
		{
			// The partner's ready box only displays state. A click that ticks it is undone at
			// once, and refreshCheckbox sets its real value from m_remoteReady.
			if (m_chkTradeReady.GetComponent<UIToggle>().value == true)
				m_chkTradeReady.GetComponent<UIToggle>().value = false;
		}
		
		else if(button == m_btnConfirmTrade) {
			// Hides the confirm button so that one click sends one accept, and shows a waiting
			// prompt in its place.
			m_btnConfirmTrade.SetActive(false);
			m_lblSure.GetComponent<UILabel>().text = "Waiting for other player";
			
			m_game.m_controller.m_networkManager.TradeNetworkHandler.SendTradeAcceptMessage(GetTradingCharacterID());		
		}
		
		else if(button == m_btnCancelTrade) {
			// Unlike Back, Cancel also destroys this screen's GameObject after asking for the game
			// screen.
			m_game.m_controller.m_networkManager.TradeNetworkHandler.cancelTrade(GetTradingCharacterID());
			m_game.setNextScreen( CGame.GameScreen.Game);
			destroy();
		}
		
		else if(button == m_btnAddGold) {
			AttemptGoldTransaction();
		}
		else if (button == m_btnOtherPlayerGold)
		{
		}
		else if (button == m_btnSort)
		{
			OpenSortInventoryPopup();
		}
	}

    void IIconProcessor.IconPressed(GameObject gameObject)
    {
		// getIcon searches all three grids. The icon is moved onto the drag layer only when it
		// belongs to the player grid or the local trade grid, so partner icons stay in their own
		// grid.
		CIcon icon = getIcon(gameObject);

		m_draggingIcon = icon;
		
		if(icon != null) {
			m_DragPos = icon.getLocalPosition();
			
			m_dragIconOldPanel = m_draggingIcon.m_uiTexture.panel;
			if(m_playerInventoryItemContainer.IconList.Contains(icon))
			{
				m_draggingIcon = icon;
				m_playerInventoryItemContainer.DetatchIcon(icon, m_pnlDragItem.GetComponent<UIPanel>(),m_pnlDragItem);				
			}
			else if(m_tradeInventoryItemContainer.IconList.Contains(icon))
			{
				m_draggingIcon = icon;						
				m_tradeInventoryItemContainer.DetatchIcon(icon, m_pnlDragItem.GetComponent<UIPanel>(),m_pnlDragItem);	
			}
			else
            {
				m_draggingIcon = icon;
			}
		}
	}

    void IIconProcessor.IconUp(GameObject gameObject) {
		// Uses the held icon rather than the released object, because the image under the pointer
		// may not be the icon being dragged.
		CIcon icon = m_draggingIcon;  
		if(icon != null) {
			// find posistion
	
			GameObject parent = m_pnlEquipment;
			if(m_localTrade.getItemFromServerID(icon.m_server_id) != null)
				parent = m_pnlTradeInventory;
			else if(m_remoteTrade.getItemFromServerID(icon.m_server_id) != null)
				parent = m_pnlOtherPlayerTradeInventory;
			
			// Adds the local position of the icon root's parent so that the drop point can be
			// compared with the panel positions below.
			Vector3 selectedPos = icon.getLocalPosition();
			Vector3 parentPos = icon.RootObject.transform.parent.localPosition;
			selectedPos += parentPos;
			
			GameObject selectedParent = null;
			// The trade grid is tested first. The equipment rectangle is checked only when the
			// icon is not over the trade grid.
			if(m_tradeInventoryItemContainer.IconWithinInventory(icon))
				selectedParent = m_pnlTradeInventory;
			
			if(m_pnlEquipment != null && selectedParent == null) {
				// NGUI's finalClipRegion is (centre x, centre y, width, height). Offsetting it by
				// the panel position and halving the size gives the bounds. For example, region
				// (0,0,300,200) at panel (100,50) gives x from -50 to 250 and y from -50 to 150.
				Vector4	eqRegion = m_pnlEquipment.GetComponent<UIPanel>().finalClipRegion;			
				Vector3 panelPos = m_pnlEquipment.transform.localPosition;
				eqRegion.x += panelPos.x;
				eqRegion.y += panelPos.y;
								
				float minX = eqRegion.x - eqRegion.z/2f;
				float maxX = eqRegion.x + eqRegion.z/2f;
				float minY = eqRegion.y - eqRegion.w/2f;
				float maxY = eqRegion.y + eqRegion.w/2f;
				
				// The comparisons are strict, so a drop exactly on an edge does not count as
				// inside.
				if(selectedPos.x > minX && selectedPos.x < maxX && selectedPos.y > minY && selectedPos.y < maxY)
					selectedParent = m_pnlEquipment;
			}
			
			// A drop outside every tested area counts as a drop on the icon's own panel. That
			// leads to the same-panel branch, which snaps the icon back unless it finds a slot.
			if(selectedParent == null)
				selectedParent = parent;		
			
			if(selectedParent != null) {
				
				// A partner icon released over the partner panel opens its item popup and never
				// starts a transfer.
				if(selectedParent == m_pnlOtherPlayerTradeInventory && parent == m_pnlOtherPlayerTradeInventory) {						
					CheckOther(icon);
				}
				else   
				{
					if(selectedParent == m_pnlOtherPlayerTradeInventory) {
						ReturnIconToStartPos(icon);
					}
				}
				
				//if moved from inventory into trade msg to other player
				if(selectedParent !=  parent ) 
				{
					CItem item = m_playerInventory.getItemFromServerID(icon.m_server_id);				
					CUtilities.logDebug("AttemptingTransaction");
										
					// No-trade or bound items raise an alert and snap back without any network
					// message.
					if(item != null && (item.m_itemTemplate.m_noTrade || item.m_bound))					
					{
						m_game.m_controller.CreateAlert("", "You cannot trade this item");
						ReturnIconToStartPos(icon);
					}
					else if(item != null && item.m_itemTemplate.m_importantItem)
					{
						// Important items snap back and wait for confirmation. The actual move
						// happens in ImportantItemPopup_YesPressed.
						ShowImportantItemPopup(true, item);
						ReturnIconToStartPos(icon);
						icon = null;					
					}
					else
					{
						// AttemptTransaction either sends the move at once or opens the number box
						// for a stack of more than one.
						AttemptTransaction(m_draggingIcon);	
						icon.ResetIcon();							
					}		
				}
				else 
				{
					// swap slots
					int swappedIndex = -1;
					if(selectedParent == m_pnlEquipment && parent != m_pnlOtherPlayerTradeInventory) {						
						icon.deSelect(selectedParent);									
						swappedIndex = CheckDragInv(icon);					
					} else if(selectedParent == m_pnlTradeInventory && parent != m_pnlOtherPlayerTradeInventory) {
						icon.deSelect(selectedParent);
						swappedIndex = CheckDragTrade(icon);		
					} else {
						CheckOther(icon);
					}					
					if(swappedIndex < 0)
						ReturnIconToStartPos(icon);	
				}		
				
			} else { // move back to old spot
				ReturnIconToStartPos(icon);	
			}			
		}		
		
		// Cleared so that getIcon and layout no longer treat the icon as held.
		m_draggingIcon = null;
	}
    /// <summary>
    /// Movement is handled by the overload that receives the drag amount.
    /// </summary>
    void IIconProcessor.IconDragged(GameObject gameObject)
    {

	}
    void IIconProcessor.IconDragged(GameObject gameObject, Vector2 dragAmount)
    {
		CIcon icon = m_draggingIcon;
		if(icon != null) {
			// m_DragPos follows the pointer even for partner icons. Only icons outside the partner
			// grid actually move.
			m_DragPos.x += dragAmount.x;
			m_DragPos.y += dragAmount.y;
			
			if(m_otherPlayerTradeInventoryItemContainer.IconWithinInventory(icon))
				return;
			
			Vector3 oldPos = icon.getLocalPosition();
			Vector3 changePos = new Vector3(dragAmount.x, dragAmount.y, 0);
			Vector3 newPos = oldPos +  changePos;
			icon.setLocalPosition(newPos);			
		}	
	}
    void IIconProcessor.IconClicked(GameObject gameObject) {
    }


    /// <summary>
    /// The background material is created on the first request and reused for every later icon.
    /// </summary>
    Material IIconProcessor.BackgroundMaterial
    {
        get
        {
			Texture2D bgTexture = null;
			if(m_iconBackground == null)
            {
                CUtilities.logDebug("Invent Loading inv_rightboxiconbg");
                bgTexture = (Texture2D)Resources.Load("Icons/inv_rightboxiconbg");

				m_iconBackground = new Material(Shader.Find("Unlit/Transparent Colored"));						
				m_iconBackground.SetTexture("_MainTex",bgTexture);
			}
			return m_iconBackground;
		}
	}
	
	/// <summary>
	/// Every sprite name gets the same atlas manager, which FillAtlasManager fills.
	/// </summary>
	Texture2DAtlasManager IIconProcessor.GetAtlasForSprite(string texName)
	{	
		return m_iconAtlasManager;
	}
    /// <summary>
    /// The item popup's equip, sell, buy, use and drop actions do nothing on this screen.
    /// </summary>
    void iItemPopupHandler.equipSelectedItem( int serverID) { }
    void iItemPopupHandler.unEquipSelectedItem( int serverID) { }
    void iItemPopupHandler.sellSelectedItem( int serverID) { }
    void iItemPopupHandler.buySelectedItem( int serverID) { }
    void iItemPopupHandler.useSelectedItem( int serverID) { }
    void iItemPopupHandler.dropSelectedItem( int serverID) { }
    /// <summary>
    /// This interface close destroys the popup without saving its position. The public closePopup
    /// saves it.
    /// </summary>
    void iItemPopupHandler.closePopup()
    {
		m_itemPopup.Destroy();
		m_itemPopup = null;
	}
    void INumBoxOwner.NumBox_NumberChanged( ref int newNumber, UI_NumBox numBox) { }

    void INumBoxOwner.NumBox_ConfirmPressed(int finalValue, UI_NumBox numBox)
    {
		if(numBox == m_numbox)
		{
			// InfoID is the server inventory id that ShowNumItem passed to Open. The item is
			// looked up in the player inventory first and then in the local offer.
			CItem theItem = m_playerInventory.getItemFromServerID(numBox.InfoID);
			
			bool bFromTrade = false;
			//if we can not find it in our inventory it must be in trade
			if(theItem == null)			
			{
				theItem = m_localTrade.getItemFromServerID(numBox.InfoID);
				bFromTrade = true;
			}
	
			if (theItem == null)
				return;
		
			// Choosing the whole stack removes the entry locally at once. For a part, e.g. 4 of
			// 10, the entry stays as it is and only the message carries the 4.
			if(bFromTrade)
			{
				if(theItem.m_number == finalValue)	
					m_localTrade.m_InventoryItems.Remove(theItem);
				
				// The first argument is false for trade-to-inventory and true for
				// inventory-to-trade, matching the two branches in AttemptTransaction.
				m_game.m_controller.m_networkManager.TradeNetworkHandler.sendTradeItem(false,theItem.m_itemTemplate.GetID(), theItem.m_ServerInventoryID, finalValue);			
			}
			else
			{
				if(theItem.m_number == finalValue)
					m_playerInventory.m_InventoryItems.Remove(theItem);
				
				m_game.m_controller.m_networkManager.TradeNetworkHandler.sendTradeItem(true,theItem.m_itemTemplate.GetID(), theItem.m_ServerInventoryID, finalValue);						
			}
		}
		
		else if(numBox == m_coinBox)
		{
			// The chosen amount replaces the offer; it is not added to it. The gold shown is
			// recomputed from m_maxCoins, e.g. 500 held with 200 chosen shows 300 and an offer of
			// 200.
			m_tradeGold = finalValue;
			m_localTrade.setCoins(m_tradeGold);
			
			m_playerCoins = m_maxCoins - m_tradeGold;
		
			m_game.m_controller.m_networkManager.TradeNetworkHandler.sendTradeMoney(m_tradeGold);
			
			ShowNumGold(false);
				
			m_lblAddGold.GetComponent<UILabel>().text = m_tradeGold.ToString(); 
			m_lblGold.GetComponent<UILabel>().text = m_playerCoins.ToString(); 
		}
	}

    void INumBoxOwner.NumBox_CancelPressed(UI_NumBox numBox) { }
    void INumBoxOwner.NumBox_BoxClosed(UI_NumBox numBox) { }

    /// <summary>
    /// The order matters. Widgets are found by name first. Then m_game and the partner are read,
    /// the number boxes and sort popup are built, resize sets up the grids (which needs m_game),
    /// and setInventoryFilter and layout fill them before the game is told the screen has loaded. A
    /// missing partner cancels the trade and requests the game screen, but setup still runs to the
    /// end.
    /// </summary>
    void Awake() {
		CUtilities.SetUpButtonManager(this);
		panelType = FILTER_TYPE.ARMOUR;		
		
		m_tradeCamera = CUtilities.RecursiveFind(gameObject, "TradeCamera").GetComponent<Camera>();

		m_pnlDragItem = CUtilities.RecursiveFind(gameObject, "pnlDragItemLayer");
		m_pnlLeftBottom = CUtilities.RecursiveFind(gameObject, "pnlLeftBottom");
		m_pnlLeftTop = CUtilities.RecursiveFind(gameObject, "pnlLeftTop");

		m_pnlInventory = CUtilities.RecursiveFind(gameObject, "pnlInventory");
		m_pnlEquipment = CUtilities.RecursiveFind(gameObject, "pnlEquipment");

		m_btnBack = CUtilities.RecursiveFind(gameObject, "btnBack");
		m_chkArmour = CUtilities.RecursiveFind(gameObject, "chkArmour");
		m_chkWeapons = CUtilities.RecursiveFind(gameObject, "chkWeapons");
		m_chkOther = CUtilities.RecursiveFind(gameObject, "chkOther");
		m_lblGold = CUtilities.RecursiveFind(gameObject, "lblGold");
		m_lblPlat = CUtilities.RecursiveFind(gameObject, "lblPlat");
		
		m_pnlConfirm = CUtilities.RecursiveFind(gameObject, "objConfirm");
		m_lblSure = CUtilities.RecursiveFind(m_pnlConfirm, "lblSure");
		m_lblWarning = CUtilities.RecursiveFind(m_pnlConfirm, "lblWarning");
		m_btnCancelTrade = CUtilities.RecursiveFind(m_pnlConfirm, "btnCancelTrade");
		m_btnConfirmTrade = CUtilities.RecursiveFind(m_pnlConfirm, "btnConfirmTrade");		
		
		m_chkReady = CUtilities.RecursiveFind(gameObject, "chkReady");
		// Both ready boxes start unticked.
		m_chkReady.GetComponent<UIToggle>().isChecked = false;
		m_lblName = m_pnlLeftTop.transform.Find("lblName").gameObject;
		m_imgTradeReady = CUtilities.RecursiveFind(gameObject, "imgTradeReady");
		m_pnlTradeInventory = CUtilities.RecursiveFind(gameObject, "pnlTradeInventory");
		m_btnAddGold = CUtilities.RecursiveFind(gameObject, "btnAddGold");
		m_lblAddGold = CUtilities.RecursiveFind(gameObject, "lblAddGold");				
		
		m_chkTradeReady = CUtilities.RecursiveFind(gameObject, "chkTradeReady");		
		m_chkTradeReady.GetComponent<UIToggle>().isChecked = false;
		m_lblOtherCharName = m_pnlLeftBottom.transform.Find("lblOtherCharName").gameObject;
		m_imgTradeOtherReady = CUtilities.RecursiveFind(gameObject, "imgTradeOtherReady");		
		m_pnlOtherPlayerTradeInventory = CUtilities.RecursiveFind(gameObject, "pnlOtherPlayerTradeInventory");
		m_btnOtherPlayerGold = CUtilities.RecursiveFind(gameObject, "btnOtherPlayerGold");
		m_lblOtherPlayerGold = CUtilities.RecursiveFind(gameObject, "lblOtherPlayerGold");
		
		
		m_objScrollInventory = CUtilities.RecursiveFind(gameObject, "objScrollInventory");
		GameObject scrollInventory = CUtilities.RecursiveFind(gameObject, "scrollInventory");
		m_scrollInventory = scrollInventory.GetComponent<UIScrollBar>();
		GameObject imgInvScrollBack = CUtilities.RecursiveFind(gameObject, "imgInventoryScrollBack");
		if(imgInvScrollBack != null)
		{
			m_imgInventoryScrollBack = imgInvScrollBack.GetComponent<UISprite>();
		}
		
		m_objTradeReadySelf = CUtilities.RecursiveFind(gameObject, "objTradeReadySelf");
		m_objTradeReadyOther = CUtilities.RecursiveFind(gameObject, "objTradeReadyOther");
		
		m_btnSort      = CUtilities.RecursiveFind(gameObject, "btnSort");

		
		// A failure to find the game controller is only logged. Registering as m_UI_Trade lets the
		// game reach this screen.
		try{
			m_game = GameObject.Find("GameController").GetComponent<CGame>();
			m_game.m_UI_Trade = this;
		} catch(Exception e) {
			CUtilities.logDebug(e.Message + e.StackTrace);
		}
		
		if(m_game != null)
		{
			if (m_game.m_tradeCharacterID != -1)
			{
				SetTradingCharacterID(m_game.m_tradeCharacterID);
			}
		}
		

		
		m_currentGender = m_game.GetPlayer().GetGender();
		
		m_lblName.GetComponent<UILabel>().text = CGame.ThePlayer.CharacterData.GetName();
	
		
		// getBasicPC returning null means the partner could not be found, so the trade is
		// cancelled at once.
		if (m_game.getBasicPC(m_tradingCharacterID) == null)
		{
			m_game.m_controller.m_networkManager.TradeNetworkHandler.cancelTrade(GetTradingCharacterID());
			m_game.setNextScreen( CGame.GameScreen.Game);
		}
		else
		{
			// Shows the partner as "name, level".
			m_lblOtherCharName.GetComponent<UILabel>().text = m_game.getBasicPC(m_tradingCharacterID).m_name + ", " +   m_game.getBasicPC(m_tradingCharacterID).m_level;
		}
		
		
		CInventory playerInventory = m_game.GetPlayer().CharacterData.GetInventory();		
		m_lblPlat.GetComponent<UILabel>().text = playerInventory.getPlatCoins().ToString();
		// Both start at the coins held. m_maxCoins is the amount the coin box offers.
		m_playerCoins = m_maxCoins = playerInventory.getCoins();		
		m_lblGold.GetComponent<UILabel>().text = m_playerCoins.ToString();
		
		m_lblOtherPlayerGold.GetComponent<UILabel>().text = m_remoteTrade.getCoins().ToString();
		
		m_lblAddGold.GetComponent<UILabel>().text = m_tradeGold.ToString();
				
		// One prefab is instantiated twice. Both copies go on layer 10 under the drag layer at the
		// same local position.
		GameObject m_numObj = (GameObject)Resources.Load("Prefabs/pnlNumBox");		
		GameObject m_numObjForBoxNumber = (GameObject)UnityEngine.Object.Instantiate(m_numObj);
		GameObject m_numObjForBoxGold = (GameObject)UnityEngine.Object.Instantiate(m_numObj);
		CUtilities.SetLayerRecursively(m_numObjForBoxNumber.gameObject, 10);		
		m_numbox = m_numObjForBoxNumber.GetComponent<UI_NumBox>();			
		if(m_pnlDragItem != null)
			m_numbox.transform.parent = m_pnlDragItem.transform;
		m_numbox.transform.localPosition = new Vector3(0,0,-25);
		m_numbox.transform.localScale = new Vector3(1f,1f,1f);	
		m_numbox.name = "pnlNumBox";
		m_numbox.SetUp(this);
		
		CUtilities.SetLayerRecursively(m_numObjForBoxGold.gameObject, 10);
		m_coinBox = m_numObjForBoxGold.GetComponent<UI_NumBox>();
		if(m_pnlDragItem != null)
			m_coinBox.transform.parent = m_pnlDragItem.transform;
		m_coinBox.transform.localPosition = new Vector3(0,0,-25);
		m_coinBox.transform.localScale = new Vector3(1f,1f,1f);
		m_coinBox.name = "pnlNumGold";
		m_coinBox.SetUp(this);
		
		// The sort popup starts hidden. Update watches its flags to learn when it closes.
		GameObject sortInventoryPopupPrefab = (GameObject) Resources.Load("prefabs/pnlSortInventoryPopup");
		m_sortInventoryPopupObj = (GameObject) UnityEngine.Object.Instantiate(sortInventoryPopupPrefab);
		m_sortInventoryPopupObj.transform.parent = m_pnlDragItem.transform;
		m_sortInventoryPopupObj.transform.localScale = new Vector3(1f,1f,1f);
		m_sortInventoryPopupObj.SetActive(false);		
		m_sortInventoryPopup = m_sortInventoryPopupObj.GetComponent<SortInventoryPopup>();		
		
		
		// resize must run before setInventoryFilter, because it sets up the containers that the
		// filter refreshes.
		resize();
		
		setInventoryFilter(this.panelType);		
		
		m_pnlConfirm.SetActive(false);	
		
		layout();
		
		m_scrollInventory.value = 0f;
		
		m_scrollInventory.ForceUpdate();
		
		EnableCameras();
		
		// Tells the game that the trade screen has finished loading.
		m_game.screenFinishedLoading(CGame.GameScreen.Trade);		
		
		m_DragPos = new Vector3();
			
	}
	
	private void	EnableCameras()
	{
		m_tradeCamera.enabled = true;
	}

	/// <summary>
	/// Scales the buttons and labels by m_uiScaling, and rescales the clip ranges of the two left
	/// panels in proportion to the real screen size.
	/// </summary>
	private void resize() {
		
		CController.resizeObject(m_btnBack);
		CController.resizeObject(m_chkArmour);
		CController.resizeObject(m_chkWeapons);
		CController.resizeObject(m_chkOther);
		CController.resizeObject(m_objTradeReadyOther);
		CController.resizeObject(m_objTradeReadySelf);		
		
		CController.resizeObject(m_btnOtherPlayerGold);
		CController.resizeObject(m_btnAddGold);


		CController.resizeObject(m_btnSort);	
		
		BOX_SIZE *= CController.m_uiScaling;
		Vector3 sc = m_lblName.transform.localScale;
		m_lblName.transform.localScale = new Vector3(sc.x * CController.m_uiScaling, sc.y * CController.m_uiScaling, sc.z * CController.m_uiScaling);
		sc = m_lblOtherCharName.transform.localScale;
		m_lblOtherCharName.transform.localScale = new Vector3(sc.x * CController.m_uiScaling, sc.y * CController.m_uiScaling, sc.z * CController.m_uiScaling);
		sc = m_lblGold.transform.localScale;
		m_lblGold.transform.localScale = new Vector3(sc.x * CController.m_uiScaling, sc.y * CController.m_uiScaling, sc.z * CController.m_uiScaling);
		sc = m_lblPlat.transform.localScale;
		m_lblPlat.transform.localScale = new Vector3(sc.x * CController.m_uiScaling, sc.y * CController.m_uiScaling, sc.z * CController.m_uiScaling);
		
		//CONFIRM
		CController.resizeObject(m_pnlConfirm);
		
		CController.resizeObject(m_objScrollInventory);
		// Scroll bar height is 60% of the screen height divided by the UI scaling. For example, a
		// 1080-pixel screen at scaling 2 gives 648 / 2 = 324.
		float maxHeight = Screen.height*0.6f;
		float invScrollHeight = maxHeight/CController.m_uiScaling;
		SetHeightOfInvScrollBar(invScrollHeight);
		
				
		// fix clip'
		Vector4	panelClip = m_pnlLeftBottom.GetComponent<UIPanel>().clipRange;
        // Each clip value becomes a fraction of the 800x480 reference and is then multiplied by
        // the real screen size. For example, width 400 on a 1600-wide screen becomes 400 / 800 *
        // 1600 = 800.
        float width = panelClip.z / originalScreenWidth;
        float height = panelClip.w / originalScreenHeight;
        float x = panelClip.x / originalScreenWidth;
        float y = panelClip.y / originalScreenHeight;
		
		float newWidth = width * Screen.width;
		float newHeight = height * Screen.height;
		float newX = x * Screen.width;
		float newY = y * Screen.height;
		
		m_pnlLeftBottom.GetComponent<UIPanel>().clipRange = new Vector4(newX, newY, newWidth, newHeight);
		
		
		// fix clip'
		panelClip = m_pnlLeftTop.GetComponent<UIPanel>().clipRange;
        width = panelClip.z / originalScreenWidth;
        height = panelClip.w / originalScreenHeight;
        x = panelClip.x / originalScreenWidth;
        y = panelClip.y / originalScreenHeight;
		
		newWidth = width * Screen.width;
		newHeight = height * Screen.height;
		newX = x * Screen.width;
		newY = y * Screen.height;
		
		m_pnlLeftTop.GetComponent<UIPanel>().clipRange = new Vector4(newX, newY, newWidth, newHeight);
		
		
		// Both offer grids get the same settings, so the two offers line up.
		m_tradeInventoryItemContainer.SetUp(m_pnlTradeInventory, m_pnlTradeInventory.GetComponent<UIPanel>(), this, m_game.GetPlayer().GetGender(), m_game.m_NumberFont);
		m_tradeInventoryItemContainer.setBoxSeperation(1);
		m_tradeInventoryItemContainer.setMaxColumns(4);
		m_tradeInventoryItemContainer.Resize(0.27f, 0.32f, 0.39f, 0.41f);
		m_tradeInventoryItemContainer.setMinRows(2);
		
		
		m_otherPlayerTradeInventoryItemContainer.SetUp(m_pnlOtherPlayerTradeInventory, m_pnlOtherPlayerTradeInventory.GetComponent<UIPanel>(), this, m_game.GetPlayer().GetGender(), m_game.m_NumberFont);
		m_otherPlayerTradeInventoryItemContainer.setBoxSeperation(1);
		m_otherPlayerTradeInventoryItemContainer.setMaxColumns(4);
		m_otherPlayerTradeInventoryItemContainer.Resize(0.27f, 0.32f, 0.39f, 0.41f);
		m_otherPlayerTradeInventoryItemContainer.setMinRows(2);
		
		m_playerInventoryItemContainer.SetUp(m_pnlEquipment, m_pnlEquipment.GetComponent<UIPanel>(), this, m_game.GetPlayer().GetGender(), m_game.m_NumberFont);
		m_playerInventoryItemContainer.Resize(0.57f, 0.215f, 0.375f, 0.65f);
		
	}	



	/// <summary>
	/// For the three known filters, exactly one tab ends up ticked. NONE leaves the toggles
	/// unchanged.
	/// </summary>
	internal void setInventoryFilter(FILTER_TYPE newFilter) {
		
		CUtilities.logDebug("setInventoryFilter:" + newFilter.ToString()+" check");
		if(newFilter == FILTER_TYPE.WEAPONS)
		{
			m_chkWeapons.GetComponent<UIToggle>().value = true;
			m_chkArmour.GetComponent<UIToggle>().value = false;
			m_chkOther.GetComponent<UIToggle>().value = false;
		}
		
		else if(newFilter == FILTER_TYPE.ARMOUR)
		{
			m_chkWeapons.GetComponent<UIToggle>().value = false;
			m_chkArmour.GetComponent<UIToggle>().value = true;
			m_chkOther.GetComponent<UIToggle>().value = false;
		}
		
		else if(newFilter == FILTER_TYPE.OTHER)
		{
			m_chkWeapons.GetComponent<UIToggle>().value = false;
			m_chkArmour.GetComponent<UIToggle>().value = false;
			m_chkOther.GetComponent<UIToggle>().value = true;
		}
		
		if(!m_firstUpdate)
			m_pnlEquipment.GetComponent<UIScrollView>().ResetPosition();
		
		// The container filter is taken from panelType, not from newFilter. Every caller in this
		// class sets panelType first.
		bool panelSwitch = m_playerInventoryItemContainer.InventFilter != panelType;
		
		m_playerInventoryItemContainer.InventFilter = panelType;
		
		RefreshInventory();
		
		if (panelSwitch && m_pnlEquipment != null)
			m_pnlEquipment.GetComponent<UIScrollView>().ResetPosition();
	}
	
	/// <summary>
	/// Starts from the game's inventory on every call. The gold label is read before any filtered
	/// view replaces m_playerInventory.
	/// </summary>
	internal void RefreshInventory() {
		if(m_game != null) {
			m_playerInventory = m_game.m_playersInvent;
		}
		m_lblGold.GetComponent<UILabel>().text = "" + m_playerInventory.getCoins(); 
		
		if(m_bFiltered)
		{
			// The filtered view is rebuilt from the popup on every refresh, and the scroll bar
			// returns to the top each time.
			m_sortInventoryPopup.FinaliseInventoryToReturn();
			m_filteredInventory = m_sortInventoryPopup.ReturnInventory();
			
			m_playerInventory = m_filteredInventory;
			m_scrollInventory.value = 0f;
			m_scrollInventory.ForceUpdate();
		}
		
		m_playerInventoryItemContainer.RefreshInventory(m_playerInventory.m_InventoryItems);	
	}
	
	private void RefreshTradeItems() {
		m_tradeInventoryItemContainer.RefreshInventory(m_localTrade.m_InventoryItems);
		m_lblAddGold.GetComponent<UILabel>().text = "" + m_localTrade.getCoins(); 
	}
	
	private void RefreshOtherPlayerTradeItems() {
		m_otherPlayerTradeInventoryItemContainer.RefreshInventory(m_remoteTrade.m_InventoryItems);
		m_lblOtherPlayerGold.GetComponent<UILabel>().text = "" + m_remoteTrade.getCoins(); 
	}
	
	/// <summary>
	/// Copies both ready flags into their toggles.
	/// </summary>
	internal void refreshCheckbox()
	{
		m_chkTradeReady.GetComponent<UIToggle>().value = m_remoteReady;
		m_chkReady.GetComponent<UIToggle>().value = m_localReady;
	}
	
	/// <summary>
	/// Queues the icon image for each item with a template in the player inventory and both offers,
	/// using the current gender's image. Items without a template are skipped, names are prefixed
	/// with "Icons/", and duplicates are queued as they come. The atlas is then built.
	/// </summary>
	private void FillAtlasManager() {
		CUtilities.logDebug("FillAtlasManager");
		List<String> texturesToAdd = new List<String>();
	
		CInventory invent = m_game.m_playersInvent;
		
		for(int i=0; i<invent.m_InventoryItems.Count; ++i) {
			CItem theItem = invent.m_InventoryItems[i];
			CItemTemplate  itemT = theItem.m_itemTemplate;
			
			if(itemT == null)
				continue;
			
			texturesToAdd.Add(theItem.m_itemTemplate.getIconImage(m_currentGender));
		}
		
		for(int i=0; i<m_localTrade.m_InventoryItems.Count; ++i) {
			CItemTemplate  itemT = m_localTrade.m_InventoryItems[i].m_itemTemplate;
			if(itemT == null)
				continue;
			texturesToAdd.Add(itemT.getIconImage(m_currentGender));
		}
		
		CInventory remoteInvent = m_remoteTrade;
		
		for(int i=0; i<remoteInvent.m_InventoryItems.Count; ++i) {
			CItem theItem = remoteInvent.m_InventoryItems[i];
			CItemTemplate  itemT = theItem.m_itemTemplate;
			if(itemT == null)
				continue;
			texturesToAdd.Add(theItem.m_itemTemplate.getIconImage(m_currentGender));
		}
				
		for(int i =0; i<texturesToAdd.Count; ++i)
			m_iconAtlasManager.AddTextureNameToLoadList("Icons/"+texturesToAdd[i]);
		
		m_iconAtlasManager.BuildAtlasList("Unlit/Transparent Colored");
	}

	/// <summary>
	/// showConfirm is called every frame while both sides are ready. It acts only while the confirm
	/// panel is inactive.
	/// </summary>
	void Update() 
	{
		//Check if both ready to trade and load confirmation screen
		if(m_localReady && m_remoteReady)
		{
			showConfirm();
		}
		
		
		if(m_sortInventoryPopupObj != null)
		{
			if(m_sortInventoryPopupObj.active == true)
			{
				if( m_sortInventoryPopup.PopupNeedsClosed)
				{
					// InventoryNeedsReturned switches to the filtered view; otherwise the filter
					// is cleared. Either way layout rebuilds the grids.
					if(m_sortInventoryPopup.InventoryNeedsReturned)
					{
						m_bFiltered = true;
						m_filteredInventory = m_sortInventoryPopup.ReturnInventory();
						layout();
						m_sortInventoryPopup.InventoryNeedsReturned = false;	
					}
					else
					{
						m_bFiltered = false;
						layout();
					}	
					
					// Unticks the sort button, hides the popup and resets its flag so that the
					// close is handled once.
					m_btnSort.GetComponent<UIToggle>().value = false;
					m_sortInventoryPopupObj.SetActive(false);
					m_sortInventoryPopup.PopupNeedsClosed = false;
				}	
			}
		}
	}
	
	/// <summary>
	/// Replaces the inventory, ready indicators and sort popup with the confirm panel.
	/// </summary>
	private void showConfirm()
	{		
		if(m_pnlConfirm.activeSelf == false)
		{	
			m_pnlConfirm.SetActive(true);
			m_pnlInventory.gameObject.SetActive(false);
			m_pnlEquipment.gameObject.SetActive(false);
			
			m_objTradeReadyOther.SetActive(false);
			m_objTradeReadySelf.SetActive(false);	
			
			m_sortInventoryPopupObj.SetActive(false);	
            m_sortInventoryPopup.PopupNeedsClosed = false;
		}
	}
	
	/// <summary>
	/// Hands the sort popup the full game inventory, not the filtered one.
	/// </summary>
	private void OpenSortInventoryPopup()
	{
		this.closePopup();
		
		m_sortInventoryPopup.SetInventoryToSort(m_game.m_playersInvent);
		
		m_sortInventoryPopup.OpenPopup(m_game.m_controller);
	}

	/// <summary>
	/// Refills the atlas before the grids draw their icons. A held icon is detached again and
	/// placed at m_DragPos so that a rebuild in mid-drag keeps it under the pointer.
	/// </summary>
	internal void layout() {	
		int swappedIndex = -1;
		
		if(m_game != null)
			FillAtlasManager();
		
		RefreshInventory();
		RefreshTradeItems();
		RefreshOtherPlayerTradeItems();
		
		
		if(m_draggingIcon != null) {			
				m_playerInventoryItemContainer.DetatchIcon(m_draggingIcon,  m_pnlDragItem.GetComponent<UIPanel>(),m_pnlDragItem);
				m_draggingIcon.setLocalPosition(m_DragPos);		
		}
	}
	
	/// <summary>
	/// The background sprite takes the full height, and the bar is shortened by the previous gap
	/// between the two. For example, sprite 300 and bar 280 give a gap of 20, so a height of 324
	/// gives sprite 324 and bar 304.
	/// </summary>
	private void SetHeightOfInvScrollBar(float height)
	{
		float imgHeightDiff = 0;
		
		if(m_imgInventoryScrollBack != null)
		{
			Vector3 scale = m_imgInventoryScrollBack.transform.localScale;
			scale.y = height;
			//Because backgrounds of these two elements are made differently sizes the background image is made smaller to prevent the scroll bar from completely covering it
			imgHeightDiff =  m_imgInventoryScrollBack.height - m_scrollInventory.backgroundWidget.height;										
			m_imgInventoryScrollBack.height = (int)(scale.y);							
		}
		
		int newHeight = m_scrollInventory.backgroundWidget.height;
		newHeight = (int)(height-imgHeightDiff);
		m_scrollInventory.backgroundWidget.height = newHeight;
		m_scrollInventory.foregroundWidget.height = newHeight;	

        // The collider matches the bar height and its centre moves down by half, so it covers the
        // widget from its top.
        BoxCollider backgroundCollider = m_scrollInventory.backgroundWidget.GetComponent<BoxCollider>();
        backgroundCollider.size = new Vector3( backgroundCollider.size.x, m_scrollInventory.backgroundWidget.height);
        backgroundCollider.center = new Vector3(0, -m_scrollInventory.backgroundWidget.height / 2f);
		
	}
	
	public void SetTradingCharacterID(int characterID)
	{
		m_tradingCharacterID = characterID;		
	}
	public int GetTradingCharacterID()
	{
		return m_tradingCharacterID;	
	}
	
	/// <summary>
	/// Closes any item popup first. It passes the stack size and the server inventory id, which
	/// comes back to NumBox_ConfirmPressed as InfoID.
	/// </summary>
	private void ShowNumItem(bool in_bool, CItem theItem) {
		if(m_itemPopup != null) {
			closePopup();
		}
		
		int val = 0;
		if (in_bool)
		{
			val = theItem.m_number;
			m_numbox.Open(CItemManager.NUM_BOX_TYPE.NUM_BOX_TYPE_SINGLE_NUMBER,val,"Select number of items",1, theItem.m_ServerInventoryID	);
		}
		else
			m_numbox.Close();
	}
	
	/// <summary>
	/// Offers up to m_maxCoins and passes -1 as the id, because no item is involved.
	/// </summary>
	private void ShowNumGold(bool in_bool) {
		if(m_itemPopup != null) {
			closePopup();
		}
		int val = 0;
		if (in_bool)
		{
			val = m_maxCoins;
			m_coinBox.Open(CItemManager.NUM_BOX_TYPE.NUM_BOX_TYPE_NUMBER_AND_GOLD,val,"How many coins do you want to trade?",0, -1);
		}
		else
			m_coinBox.Close();
	}
	
	/// <summary>
	/// Closing the old popup first stores its position, and the new popup then opens at that
	/// position under tradeAnchor on layer 10.
	/// </summary>
	private void setupPopup(CItem item) {
		if(item == null)
			return;
		
		closePopup();
		
		m_itemPopup = new CItemPopup(m_game, this, GameObject.Find("tradeAnchor"), item.m_itemTemplate,0,0, item.m_ServerInventoryID, 72f);
		m_itemPopup.setLayer(10);
		m_itemPopup.SetPosition(m_itemPopupPosition);
	}
	
	/// <summary>
	/// Stores the popup's position before destroying it so that setupPopup can reuse it.
	/// </summary>
	public void closePopup() {
		if(m_itemPopup != null) {
			m_itemPopupPosition = m_itemPopup.GetLocalPosition();
			m_itemPopup.Destroy();
			m_itemPopup = null;
		}
	}
	
	public void favouriteItem(int serverID) {
	}
	
	public void unfavouriteItem(int serverID) {
	}
	
	internal void	destroy()
	{
		GameObject.Destroy(gameObject);
	}
	
	
	/// <summary>
	/// Searches the player grid, then the local trade grid, then the partner grid. The held icon
	/// wins whenever its image object is the one passed in.
	/// </summary>
	internal CIcon getIcon(GameObject gameObject) {
		
		
		CIcon result = null;
		
		if(result == null)
			result = m_playerInventoryItemContainer.GetIconForGameObject(gameObject);
		
		if(result == null)
			result = m_tradeInventoryItemContainer.GetIconForGameObject(gameObject);
		
		if(result == null)
			result = m_otherPlayerTradeInventoryItemContainer.GetIconForGameObject(gameObject);
		
		if(m_draggingIcon != null)
			if(gameObject == m_draggingIcon.m_ImageObject)
				result = m_draggingIcon;
		return result;
	}
	
	/// <summary>
	/// Returns -1 when the icon is outside the player grid, which makes IconUp snap it back.
	/// Dropping on its own slot, an empty slot or outside the range puts it back, and the own-slot
	/// case also opens the item popup. Any other slot swaps the two items by server id.
	/// </summary>
	private int CheckDragInv(CIcon icon) {

        int index = -1;
		Vector3 localPos= icon.GetPosition();
        if (m_playerInventoryItemContainer.IconWithinInventory(icon))
        {           			
            index = m_playerInventoryItemContainer.GetIndexAtScreenPosition(localPos, 0);
 			
            if(index == icon.m_index || index >= m_playerInventoryItemContainer.IconList.Count || index < 0) // if this is true the item returns to the start
            {
                m_playerInventoryItemContainer.ReplaceIconAtIndex(icon, icon.m_index);
                
                if(index == icon.m_index)
				{
					CInventory inventory = m_game.m_playersInvent;
					CItem item = inventory.getItemFromServerID(icon.m_server_id);
					setupPopup(item);
				}
				
				RefreshInventory();
				
                index = icon.m_index;
            }
            else
            {
                int oldServerID = m_draggingIcon.m_server_id;
				
                CIcon overthisIcon = m_playerInventoryItemContainer.GetIconAtIndex(index);
				
				// Clearing m_draggingIcon here stops layout from re-placing the icon while
				// RefreshInventory rebuilds the grid.
				m_draggingIcon.ResetIcon();
				m_draggingIcon = null;
				
				if(overthisIcon != null)
                m_game.m_playersInvent.swapSlotsWithServerIDs(m_game.m_controller, oldServerID,overthisIcon.m_server_id);
				
				RefreshInventory();
				
            }
        }
		
        return index;
	}
	
	
	/// <summary>
	/// Opens the item popup only when the icon lies within the partner grid.
	/// </summary>
	private void CheckOther(CIcon icon) {
		
		if(m_otherPlayerTradeInventoryItemContainer.IconWithinInventory(icon))
		{
			CInventory inventory = m_remoteTrade;
			CItem item = inventory.getItemFromServerID(icon.m_server_id);	
			setupPopup(item);
		}
	}
	
	/// <summary>
	/// Works like CheckDragInv but uses the local offer. The index range is checked against
	/// m_localTrade's item count rather than the grid's icon list.
	/// </summary>
	private int CheckDragTrade(CIcon icon) {
        int index = -1;
		Vector3 localPos= icon.getLocalPosition();
		Vector3 posOnScreen = icon.GetPosition();
        if (m_tradeInventoryItemContainer.IconWithinInventory(icon))
        {            		
		
            index = m_tradeInventoryItemContainer.GetIndexAtScreenPosition(posOnScreen, 0);
						
            if(index == icon.m_index || index >= m_localTrade.m_InventoryItems.Count || index < 0) // if this is true the item returns to the start
            {
                m_tradeInventoryItemContainer.ReplaceIconAtIndex(icon, icon.m_index);
                if(index == icon.m_index)
				{					
					CInventory inventory = m_localTrade;
					CItem item = inventory.getItemFromServerID(icon.m_server_id);			
					setupPopup(item);
				}
				
                index = icon.m_index;
            }
            else
            {
                int oldServerID = m_draggingIcon.m_server_id;
				
                CIcon overthisIcon = m_tradeInventoryItemContainer.GetIconAtIndex(index);
					
				m_draggingIcon.ResetIcon();
				m_draggingIcon = null;
				
				if(overthisIcon != null)
                m_localTrade.swapSlotsWithServerIDs(m_game.m_controller, oldServerID, overthisIcon.m_server_id);
				
				RefreshTradeItems();
				RefreshInventory();
				
            }
        }
		
        return index;
	}

	/// <summary>
	/// Finds which inventory holds the item by server id and puts the icon back at its original
	/// index. Partner items are left where they are.
	/// </summary>
	private void ReturnIconToStartPos(CIcon icon) {
		int serverID = icon.m_server_id;
		int startIndex = icon.m_index;
		
		if(m_playerInventory.getItemFromServerID(serverID) != null)
			m_playerInventoryItemContainer.ReplaceIconAtIndex(icon, startIndex);
		else if(m_localTrade.getItemFromServerID(serverID) != null)
			m_tradeInventoryItemContainer.ReplaceIconAtIndex(icon, startIndex);
	}

	
	/// <summary>
	/// The offer holds up to 8 entries. When it is full, only a stackable item whose template is
	/// already in the offer can be added. For example, with 8 entries including potions, another
	/// potion can go in but a sword cannot. An unknown template id leaves canAdd true.
	/// </summary>
	private bool CanAddItem(int templateID)
	{
		bool canAdd = true;
		
		int ALLOWED_TRADE_SIZE = 8;
		
		if(m_localTrade.m_InventoryItems.Count >= ALLOWED_TRADE_SIZE) // if its full check to see if we can stack it
		{
			CItemTemplate itemTemplate = m_game.m_controller.m_masterItemsManager.GetItemTemplateForID(templateID);
			
			if(itemTemplate != null)
			{
				if(itemTemplate.m_stackable)
				{
					if(m_localTrade.getInventoryCount(templateID) > 0)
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
	/// Opens the coin box and rebuilds the grids. The coins move only when NumBox_ConfirmPressed
	/// runs.
	/// </summary>
	private void AttemptGoldTransaction()
	{
		ShowNumGold(true);
		layout();
	}
	
	/// <summary>
	/// An item missing from the player inventory is looked up in the local offer and treated as
	/// moving out of the trade.
	/// </summary>
	private void AttemptTransaction(CIcon itemIcon) {
		CItem theItem = m_playerInventory.getItemFromServerID(itemIcon.m_server_id);
		
		bool bFromTrade = false;
		//if we cannot find it in our inventory it must be in trade
		if(theItem == null)			
		{
			theItem = m_localTrade.getItemFromServerID(itemIcon.m_server_id);
			bFromTrade = true;
		}
		
		AttemptTransaction(theItem, bFromTrade);
	}
	
	/// <summary>
	/// Stackable items with more than one unit open the number box, and the move waits for its
	/// confirm. Anything else is removed locally at once and sent in full. The capacity check
	/// applies only to inventory-to-trade moves, and both grids refresh in every case.
	/// </summary>
	private void AttemptTransaction(CItem theItem, bool inTrade) {
		if (theItem == null)
			return;
		
		CItemTemplate theTemplate = theItem.m_itemTemplate;
		
		bool bValidNumeric = theTemplate.m_stackable;
		bValidNumeric = bValidNumeric && theItem.getNumber() > 1;
		
		bool canTrade = true;
		if(!inTrade)
		{	
			canTrade = CanAddItem(theTemplate.GetID());
			if(!canTrade)
				m_game.m_controller.CreateAlert("Trade full","your trade screen is full");
		}
		if(canTrade)
		{
			if(bValidNumeric) {
				ShowNumItem(true, theItem);
			} 
			else {
				if(inTrade) {
					m_localTrade.m_InventoryItems.Remove(theItem);
					m_game.m_controller.m_networkManager.TradeNetworkHandler.sendTradeItem(false, theTemplate.GetID(), theItem.m_ServerInventoryID, theItem.getNumber());	
					Debug.Log("returning item from trade to inventory");
				}
				else
				{
					m_playerInventory.m_InventoryItems.Remove(theItem);
					m_game.m_controller.m_networkManager.TradeNetworkHandler.sendTradeItem(true,theTemplate.GetID(), theItem.m_ServerInventoryID, theItem.getNumber());			
					Debug.Log("Item to trade from inventory");
				}
			}
		}
		
		RefreshInventory();
		RefreshTradeItems();
	}

	/// <summary>
	/// Saves the current inventory order to the settings when the sort method setting is 0.
	/// </summary>
	internal void LeavePage() {
		if(m_game.m_controller.GetSettings().GetSortInventoryMethod() == 0)
			m_game.m_controller.GetSettings().SetSortedInventoryIDList(m_game.m_playersInvent);
	}

    /// <summary>
    /// Confirming moves the item from the inventory into the offer, then closes the popup.
    /// </summary>
    public void ImportantItemPopup_YesPressed(CItem theItem)
    {
		if(m_game != null)
		{
			CItem curItem = theItem;
			
			if(curItem != null)
			{	
				AttemptTransaction(curItem, false);	
			}
		}
		ShowImportantItemPopup(false, null);
	}

	public void ImportantItemPopup_NoPressed(CItem theItem)
	{
		ShowImportantItemPopup(false, null);
	}
	


	/// <summary>
	/// Showing closes the item popup and replaces any existing important-item popup. The new one is
	/// placed under the drag layer at z -50, on the drag layer's layer. Hiding destroys the current
	/// popup.
	/// </summary>
	private void ShowImportantItemPopup(bool show, CItem item)
	{
        if (show)
        {
            closePopup();
            if(item == null)
			{
                CUtilities.logDebug("ShowImportantItemPopup item == null");
				return;
			}

            if (m_importantPop != null) { m_importantPop.Destroy(); m_importantPop = null; }

            GameObject pnlPrefab = (GameObject)Resources.Load("Prefabs/objImportantItemPopup");

            GameObject newPop = (GameObject)UnityEngine.Object.Instantiate(pnlPrefab);
            ImportantItemPopup pop = newPop.GetComponent<ImportantItemPopup>();
            m_importantPop = pop;

            if (m_pnlDragItem != null)
                pop.transform.parent = m_pnlDragItem.transform;

            pop.transform.localPosition = new Vector3(0, 0, -50f);
            pop.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			
			GENDER gender = m_currentGender;
			
			pop.SetData(this, m_game.m_controller.m_masterItemsManager, item,CItemManager.STRING_IDS.STRING_ID_TRADE_IMPORTANT_ITEM_HEADER,CItemManager.STRING_IDS.STRING_ID_TRADE_IMPORTANT_ITEM_BODY,gender);
			
            pop.gameObject.layer = m_pnlDragItem.gameObject.layer;
            CController.resizeObject(pop.gameObject);

        }
        else
        {
            if (m_importantPop != null)
            { m_importantPop.Destroy(); m_importantPop = null; }
        }
		
	}

    public void backToPremiumPopup(int serverID)
    {
    }
}
