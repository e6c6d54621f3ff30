/*
 * Lets the player move items between a working copy of their inventory and a mail attachment
 * inventory by dragging icons between two panels, then copies the mail side into the mail compose
 * screen when OK is pressed. Awake finds the scene objects, clones the game's player inventory
 * into m_playerInventory, builds the number box and sort popup, and lays out both icon containers.
 * IconPressed detaches the touched icon into a drag panel and records m_startingPanel, IconDragged
 * moves it, and IconUp picks the drop target and then rejects the drop, asks for confirmation,
 * reorders within the same panel, or calls AttemptTransaction. Stackable items with more than one
 * in the stack go through the number box, whose confirm splits the stack, and every change ends in
 * layout, which rebuilds both icon lists. Update keeps the object's active state in step with
 * m_isOpen and applies the sort popup's result when it closes.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

internal class ItemTransferBox : MonoBehaviour, IImportantItemPopupHandler, iItemPopupHandler, INumBoxOwner, IButtonHandler, IIconProcessor
{
	#region Interface Methods
	GameObject IButtonHandler.ButtonContainingObject
    {
        get { return this.gameObject; }
    }
	
	/// <summary>
	/// Routes a press by comparing the pressed object with the buttons found in Awake. OK hides the
	/// box by clearing m_isOpen, which Update turns into deactivation, and re-enables the compose
	/// panel.
	/// </summary>
	void IButtonHandler.ButtonPressed(GameObject button)
	{
			
		if(button == m_btnOk)
		{
			m_isOpen = false;
			m_mailCompose.EnablePanel(true);
			m_mailCompose.DisableSocialBoxColliders(false);
		
			// CloneInventory clears the destination first, so the attached items always match the
			// current mail inventory rather than adding to an earlier attachment.
			CloneInventory(m_mailInventory, m_mailCompose.m_attachedItems);
			
			// The compose screen's check flag and cost follow the attachment count: for example, 3
			// attached items give SetCheckItems(true) and UpgradeCost(3), and none gives false and
			// 0.
			if( m_mailCompose.m_attachedItems.m_InventoryItems.Count > 0)
			{
				m_mailCompose.SetCheckItems(true);
				m_mailCompose.UpgradeCost(m_mailCompose.m_attachedItems.m_InventoryItems.Count);
			}
			else
			{
				m_mailCompose.SetCheckItems(false);
				m_mailCompose.UpgradeCost(0);
			}
			
			m_mailCompose.RefreshTotalStamps();
		}
		else if(button == m_chkArmour)
		{
			// setInventoryFilter forces the three toggles so that only the chosen one stays
			// checked.
			setInventoryFilter(FILTER_TYPE.ARMOUR);
		}
		else if(button == m_chkWeapons)
		{
			setInventoryFilter(FILTER_TYPE.WEAPONS);
		}
		else if(button == m_chkOther)
		{
			setInventoryFilter(FILTER_TYPE.OTHER);
		}
		else if(button == m_btnSort)
		{
			OpenSortInventoryPopup();
		}
	}
	
	
	//Icon callback Handler
    void IIconProcessor.IconPressed(GameObject gameObject)
	{
		// getIcon searches the player container, then the mail container, and returns the held
		// drag icon if the pressed object is its image.
		m_draggingIcon = getIcon(gameObject);
		CIcon draggingIcon = m_draggingIcon;
		
		if(draggingIcon != null)
		{
			
			// Storing the old panel makes the first IconDragged call after this press consume its
			// delta instead of moving the icon.
			m_dragIconOldPanel = m_draggingIcon.m_uiTexture.panel;
			
			
			// The owning container decides m_startingPanel, which later selects the source
			// inventory in IconUp, AttemptTransaction, NumBox_ConfirmPressed and
			// ReturnIconToStartPos.
			if(m_playerInventoryItemContainer.IconList.Contains(draggingIcon))
			{
				m_draggingIcon = draggingIcon;
				m_playerInventoryItemContainer.DetatchIcon(draggingIcon, m_dragPanelObject.GetComponent< UIPanel>(), base.gameObject);
				m_startingPanel = m_pnlInventory;
			}
			else
			{
				m_draggingIcon = draggingIcon;
				m_mailInventoryItemContainer.DetatchIcon(draggingIcon, m_dragPanelObject.GetComponent< UIPanel>(), base.gameObject);
				m_startingPanel = m_pnlMailInventory;
			}
		}
	}
	
	/// <summary>
	/// Icon frame width in unscaled units; IconUp multiplies it by CController.m_uiScaling for the
	/// player panel hit test.
	/// </summary>
	private const float SIZE_OFFSET = 72f;
	
	//Icon callback Handler
    void IIconProcessor.IconUp(GameObject gameObject)
	{
		// Decides where a released icon lands. The mail panel is tested first through its
		// container, and the player panel is tested only if the mail panel did not claim the icon.
		CIcon draggingIcon = m_draggingIcon;
		if(draggingIcon != null)
		{
			
            Vector3 pos = draggingIcon.getLocalPosition();
            float frameWidth = SIZE_OFFSET * CController.m_uiScaling;
            
			GameObject goalParent = null;
			
			
			float left = 0f;
			float right = 0f;
			float bottom = 0f;
			float top = 0f;
			
			if(m_mailInventoryItemContainer.IconWithinInventory(draggingIcon))
			{
				goalParent = m_pnlMailInventory;
				Vector4 UIPanelClipRegion = m_pnlMailInventory.GetComponent< UIPanel>().finalClipRegion;
				Vector3 parentLocalPos = m_pnlMailInventory.transform.localPosition;
				UIPanelClipRegion.x = (UIPanelClipRegion.x + parentLocalPos.x);
				UIPanelClipRegion.y = (UIPanelClipRegion.y + parentLocalPos.y);
			}
			
			// The player panel's bounds are its clip region centre shifted by the panel's local
			// position, plus or minus half the clip size. With clip x 0, width 200 and panel x
			// 100, left is 0 and right is 200. Half the frame width is added on the left test
			// only, so with scaling 1 (frame 72) an icon at x -30 gives -30 + 36 = 6 > 0 and still
			// counts as inside.
			if(m_pnlInventory != null && goalParent == null)
			{
				Vector4 UIPanelClipRegion = m_pnlInventory.GetComponent< UIPanel>().finalClipRegion;
				Vector3 parentLocalPos = m_pnlInventory.transform.localPosition;
				UIPanelClipRegion.x = (UIPanelClipRegion.x + parentLocalPos.x);
				UIPanelClipRegion.y = (UIPanelClipRegion.y + parentLocalPos.y);
				left	= UIPanelClipRegion.x - (UIPanelClipRegion.z/2f);
				right	= UIPanelClipRegion.x + (UIPanelClipRegion.z/2f);
				bottom	= UIPanelClipRegion.y - (UIPanelClipRegion.w/2f);
				top		= UIPanelClipRegion.y + (UIPanelClipRegion.w/2f);
				if(pos.x + (frameWidth/2f) > left && pos.y > bottom && pos.x < right && pos.y < top)
				{
				 	goalParent = m_pnlInventory;
				}
			}

			// A drop outside both panels always sends the icon back to its slot.
			if(goalParent!=null)
			{
				// Crossing panels means a transfer, so the item is looked up by server id in the
				// inventory the drag started from.
				if(goalParent != m_startingPanel)
				{
					CItem theItem;
					if(m_startingPanel == m_pnlInventory)
					{
						theItem = m_playerInventory.getItemFromServerID(draggingIcon.m_server_id);
					}
					else
					{
						theItem = m_mailInventory.getItemFromServerID(draggingIcon.m_server_id);
					}
					
					// No-trade or bound items are refused with an alert in either direction.
					if(theItem != null && (theItem.m_itemTemplate.m_noTrade || theItem.m_bound))
					{
						m_game.m_controller.CreateAlert(string.Empty, "You cannot trade this item");
						ReturnIconToStartPos(draggingIcon);
					}
					else if(theItem != null && theItem.m_itemTemplate.m_importantItem && m_startingPanel != m_pnlMailInventory )
					{
						// The important-item prompt is shown only for moves out of the player
						// inventory. Its Yes handler performs the transfer later through
						// AttemptTransaction(CItem).
						ShowImportantItemPopup(true, theItem);
						ReturnIconToStartPos(draggingIcon);
					}
					else
					{
						CUtilities.logDebug("AttemptingTransaction");
						AttemptTransaction();
					}
				}
				else
				{
					// A drop on the starting panel is a reorder or a tap. CheckDragInv and
					// CheckMailInv return -1 when the icon is outside their container, and any
					// negative result puts the icon back.
					int index = -1;
					
					if(goalParent == m_pnlInventory)
					{
						draggingIcon.deSelect(goalParent);
						index = CheckDragInv(draggingIcon);
					}
					else
					{
						draggingIcon.deSelect(goalParent);
						index = CheckMailInv(draggingIcon);
					}
					
					if(index < 0)
					{
						ReturnIconToStartPos(draggingIcon);
					}
				}
			}
			else
			{
				ReturnIconToStartPos(draggingIcon);
			}
		}
		
		// Runs on every release, even when no icon was held, and always drops the reference to the
		// held icon.
		m_pnlMailInventory.GetComponent< UIScrollView>().ResetPosition(); //Reset the ScrollView
		m_draggingIcon = null;
	}

	
    void IIconProcessor.IconDragged(GameObject gameObject)
    {
        
    }


    // Dragging the icon relates to the below method
    void IIconProcessor.IconDragged(GameObject gameObject, Vector2 dragAmount)
	
    {
        // Moves the held icon by the raw drag delta, with no UI scaling applied.
        CIcon draggingIcon = m_draggingIcon;

        if (draggingIcon != null)
        {
			
			// The first drag event after IconPressed only clears m_dragIconOldPanel and returns,
			// so that delta is never applied.
			if(m_dragIconOldPanel != null)
			{
				dragAmount = new Vector2(0f,0f);
				m_dragIconOldPanel = null;
				return;
			}
			
            Vector3 location = draggingIcon.getLocalPosition();
            Vector3 locScaled = new Vector3(dragAmount.x, dragAmount.y, 0);
            Vector3 newLoc = location + locScaled;
            draggingIcon.setLocalPosition(newLoc);

           
        }
    }
	
    void IIconProcessor.IconClicked(GameObject gameObject)
	{
		
	}
	
	
	#region Icon Processor
	#region Properties
	/// <summary>
	/// The background material is created once on first access, from the Icons/inv_rightboxiconbg
	/// texture, and the cached instance is returned after that.
	/// </summary>
	Material IIconProcessor.BackgroundMaterial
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
	#endregion
	
	
	#region Icon Processor Methods
	 /// <summary>
	 /// Every sprite name resolves to the one atlas manager that fillAtlasManager fills.
	 /// </summary>
	 Texture2DAtlasManager IIconProcessor.GetAtlasForSprite(string texName)
    {
        return m_iconAtlasManager;
    }
	#endregion
	#endregion

	
	#region item popup handler
	void iItemPopupHandler.equipSelectedItem(int serverID)
    {
    }
    void iItemPopupHandler.unEquipSelectedItem(int serverID)
    {
    }
    void iItemPopupHandler.sellSelectedItem(int serverID)
    {
    }
    void iItemPopupHandler.buySelectedItem(int serverID)
    {
    }
    void iItemPopupHandler.useSelectedItem(int serverID)
    {
    }
    void iItemPopupHandler.dropSelectedItem(int serverID)
    {
    }
    /// <summary>
    /// Unlike the public closePopup, this destroys the popup without remembering its position.
    /// </summary>
    void iItemPopupHandler.closePopup()
    {
        m_itemPopup.Destroy();
        m_itemPopup = null;
    }
	#endregion
	
	#region iNumBoxOwner
    void INumBoxOwner.NumBox_NumberChanged(ref int newNumber, UI_NumBox numBox)
    {
      
    }

    /// <summary>
    /// Completes a stack split chosen in the number box. The item is looked up by numBox.InfoID in
    /// the inventory the drag started from.
    /// </summary>
    void INumBoxOwner.NumBox_ConfirmPressed(int finalValue, UI_NumBox numBox)
    {
			CItem itemToTransfer;

			if (m_startingPanel == m_pnlMailInventory)
			{
				itemToTransfer = m_mailInventory.getItemFromServerID(numBox.InfoID);
			}
			else
			{
				itemToTransfer = m_playerInventory.getItemFromServerID(numBox.InfoID);
			}
				
			// Nothing changes if the item is gone or the chosen amount is more than the stack
			// holds.
			if(itemToTransfer == null || itemToTransfer.m_number < finalValue)
			{
				return;
			}
			
			// Mail to player: the amount is merged into a player entry with the same server id, or
			// else a new CItem built from the source with m_number set to the amount is added. For
			// example, with 5 in mail and 2 chosen, the player gets 2 and mail keeps 3; choosing 5
			// leaves 0, and the mail entry is removed.
			if(m_startingPanel == m_pnlMailInventory)
			{
				CItem itemAlreadyInPlayerInventory = m_playerInventory.getItemFromServerID(numBox.InfoID);
				if(itemAlreadyInPlayerInventory != null)
				{
					itemAlreadyInPlayerInventory.m_number += finalValue;
				}
				else
				{
					CItem newItem = new CItem(itemToTransfer);
					newItem.m_number = finalValue;
					m_playerInventory.addToInventory(newItem);
				}
				
				itemToTransfer.m_number -= finalValue;
				if(itemToTransfer.m_number <= 0)
				{
					m_mailInventory.removeItem(itemToTransfer);
				}
			}
			else
			{
				// Player to mail follows the same merge-or-add rule in the opposite direction.
				CItem itemAlreadyInMailInventory = m_mailInventory.getItemFromServerID(numBox.InfoID);
				if(itemAlreadyInMailInventory != null)
				{
					itemAlreadyInMailInventory.m_number += finalValue;
				}
				else
				{
					CItem newItem = new CItem(itemToTransfer);
					newItem.m_number = finalValue;
					m_mailInventory.addToInventory(newItem);
				}
				
				
				itemToTransfer.m_number -= finalValue;
				if(itemToTransfer.m_number <= 0)
				{
					m_playerInventory.removeItem(itemToTransfer);
				}
			}
		
			
		// Rebuilds both icon lists so the new counts are shown.
		layout();
    }

    void INumBoxOwner.NumBox_CancelPressed(UI_NumBox numBox)
    {
		
    }
	
    void INumBoxOwner.NumBox_BoxClosed(UI_NumBox numBox)
    {
		
    }
    #endregion
	
	/// <summary>
	/// Read by other code to see whether the box is meant to be shown.
	/// </summary>
	internal bool isOpen
	{
		get{return m_isOpen;}
	}
	#endregion
	private CGame m_game; 
	
	UI_MailCompose m_mailCompose;
	
	UISprite m_imgBackground;
	UISprite m_imgTransfer;
	
	/// <summary>
	/// Containers that create and place the icons for each panel; they are set up in Awake with the
	/// panels and this object as icon processor.
	/// </summary>
	InventoryContainer m_playerInventoryItemContainer = new InventoryContainer();
	InventoryContainer m_mailInventoryItemContainer = new InventoryContainer();

	CInventory m_selectedInventory;
	/// <summary>
	/// Working player inventory, cloned in Awake from m_game.m_playersInvent; transfers and the
	/// sort popup work on this list.
	/// </summary>
	internal CInventory m_playerInventory = new CInventory();
	/// <summary>
	/// Items chosen for attachment; copied into the compose screen's m_attachedItems on OK.
	/// </summary>
	internal CInventory m_mailInventory = new CInventory();
	
	/// <summary>
	/// Panel the current drag began on; it chooses the source inventory for every later transfer
	/// step.
	/// </summary>
	private GameObject m_startingPanel;
 	/// <summary>
 	/// Extra UIPanel created in Awake that a detached icon is parented to while it is dragged.
 	/// </summary>
 	private GameObject m_dragPanelObject;
	Material m_iconBackground;
	/// <summary>
	/// Icon currently held; it is set in IconPressed and cleared on release, on layout, and before
	/// a slot swap.
	/// </summary>
	CIcon m_draggingIcon;
	UIPanel m_dragIconOldPanel;
	
	/// <summary>
	/// Position of the last closed item popup, reused so the next popup opens where the previous
	/// one was.
	/// </summary>
	Vector3	m_itemPopupPosition = new Vector3(0f,0f,0f);
	
	UI_NumBox m_numbox;
	private CItemPopup 		m_itemPopup;
	private ImportantItemPopup m_importantPop;
	
	
	/// <summary>
	/// Inventory shown in place of m_playerInventory while m_bFiltered is true; it is fetched from
	/// the sort popup.
	/// </summary>
	CInventory m_filteredInventory = new CInventory();
	
		
	// Store the current gender;
	GENDER m_currentGender = GENDER.GENDER_MALE;
	// Displaying Icon sizes
	float BOX_SIZE = 48f;
	
	GameObject m_objScrollInventory;
    UISprite m_imgInventoryScrollBack;
    UIScrollBar m_scrollInventory;
	
	GameObject m_objScrollMailInventory;
    UISprite m_imgMailInventoryScrollBack;
    UIScrollBar m_scrollMailInventory;
	
	GameObject m_btnSort;
	
	GameObject m_sortInventoryPopupObj;
	SortInventoryPopup m_sortInventoryPopup;
	
    private Texture2DAtlasManager m_iconAtlasManager = new Texture2DAtlasManager();
	
	// original screen dimensions;
	float originalScreenWidth = 480;
	float originalScreenHeight =320;
	
	/// <summary>
	/// True after the sort popup returned an inventory; it makes RefreshInventory show
	/// m_filteredInventory.
	/// </summary>
	bool m_bFiltered = false;
	
	//UI toggle objects
	GameObject m_chkArmour;
	GameObject m_chkWeapons;
	GameObject m_chkOther;
	GameObject m_btnOk;
	UIPanel m_pnlMain;
	GameObject m_pnlInventory;
	GameObject m_pnlMailInventory;
	
	// used to stop the initial call of change when new scene is loaded.
	// Also to not reset the position to 0 on first call
	bool m_bFirstUpdate = true;
	/// <summary>
	/// Drives the object's active state in Update; it is set by Awake, Open, Hide and the OK
	/// button.
	/// </summary>
	bool m_isOpen;
	
	/// <summary>
	/// Requires the named scene objects and the UI_MailCompose object to exist, and registers this
	/// box on the compose screen so the two can reach each other.
	/// </summary>
	void Awake()
	{
		CUtilities.SetUpButtonManager(this);

	
		m_isOpen = true;
		m_mailCompose = GameObject.Find("UI_MailCompose").GetComponent<UI_MailCompose>();
		m_mailCompose.m_itemTransferBox = this;
		m_game = m_mailCompose.m_game;
		m_imgBackground = GameObject.Find("img_background").GetComponent<UISprite>();
		m_imgTransfer = GameObject.Find("img_transfer").GetComponent<UISprite>();
		m_chkArmour = GameObject.Find("chkArmour");
		m_chkOther = GameObject.Find("chkOther");
		m_chkWeapons = GameObject.Find("chkWeapons");
		m_btnOk = GameObject.Find("btnOk");
        m_pnlMain = base.gameObject.GetComponent< UIPanel>();
		m_pnlInventory = GameObject.Find("pnlInventory");
		m_pnlMailInventory = GameObject.Find("pnlMailInventory");
		// The drag panel gets depth 15 and layer 10 so a dragged icon draws above the inventory
		// panels.
		m_dragPanelObject = new GameObject("dragPanelObject");
		m_dragPanelObject.transform.parent = this.transform;
		m_dragPanelObject.AddComponent(typeof(UIPanel));
		m_dragPanelObject.GetComponent< UIPanel>().depth =15;
		m_dragPanelObject.GetComponent< UIPanel>().transform.localScale = new Vector3 (1f , 1f , 1f);
		m_dragPanelObject.layer = 10;
		m_btnSort = GameObject.Find("btnSort");
		
		if(m_dragPanelObject==null)
		{
			CUtilities.logDebug("NULL DRAG PANEL");
		}
		
		if(m_game!=null)
		{
			fillAtlasManager();
			// Fills the working player inventory from the game's inventory; m_playerInventory
			// starts out empty before this.
			CloneInventory(m_game.m_playersInvent, m_playerInventory);
		}		
		
		
		
		m_objScrollInventory = CUtilities.RecursiveFind(this.gameObject, "objScrollInventory");
		GameObject objScrollInventory = (CUtilities.RecursiveFind(this.gameObject, "scrollInventory"));
		
		m_scrollInventory = objScrollInventory.GetComponent< UIScrollBar>();
		GameObject objInventoryScrollBack = (CUtilities.RecursiveFind(this.gameObject, "imgInventoryScrollBack"));
		if(objInventoryScrollBack != null)
		{
			m_imgInventoryScrollBack = objInventoryScrollBack.GetComponent< UISprite>();
		}
		
		
		
		
		m_objScrollMailInventory = CUtilities.RecursiveFind(this.gameObject, "objScrollMailInventory");
		GameObject objScrollMailInventory = (CUtilities.RecursiveFind(this.gameObject, "scrollMailInventory"));
		
		m_scrollMailInventory = objScrollMailInventory.GetComponent< UIScrollBar>();
		GameObject objMailInventoryScrollBack = (CUtilities.RecursiveFind(this.gameObject, "imgMailInventoryScrollBack"));
		if(objMailInventoryScrollBack != null)
		{
			m_imgMailInventoryScrollBack = objMailInventoryScrollBack.GetComponent< UISprite>();
		}
		
		
		// The number box is instantiated from Resources, put on layer 10 under the main panel,
		// given a depth one above its prefab value, and bound to this object by SetUp so its
		// callbacks reach the INumBoxOwner methods.
		GameObject newGUIObj = (GameObject)Resources.Load("Prefabs/pnlNumBox");
		GameObject nGO = (GameObject)GameObject.Instantiate(newGUIObj);
        CUtilities.SetLayerRecursively(nGO.gameObject, 10);
		m_numbox = nGO.GetComponent< UI_NumBox>();
		if(m_pnlMain != null)
		{
	        m_numbox.transform.parent = m_pnlMain.transform;
		}
        m_numbox.transform.localPosition = new Vector3(0, 0, -25);
        m_numbox.transform.localScale = new Vector3(1, 1, 1);
        m_numbox.name = "pnlNumBoxItem";
		m_numbox.GetComponent<UIPanel>().depth = m_numbox.GetComponent<UIPanel>().depth + 1;
        m_numbox.SetUp(this);
		
		// The sort popup starts hidden at depth 8; OpenSortInventoryPopup shows it, and Update
		// hides it again.
		GameObject obj = (GameObject)Resources.Load("prefabs/pnlSortInventoryPopup");
        m_sortInventoryPopupObj = ((GameObject)GameObject.Instantiate(obj));
        m_sortInventoryPopupObj.transform.parent = m_pnlMain.transform;
        m_sortInventoryPopupObj.SetActive(false);
        m_sortInventoryPopupObj.GetComponent<UIPanel>().depth = 8;
        m_sortInventoryPopup = m_sortInventoryPopupObj.GetComponent<SortInventoryPopup>();
		
		m_mailInventoryItemContainer.SetUp(m_pnlMailInventory,m_pnlMailInventory.GetComponent<UIPanel>(), this, m_game.GetPlayer().GetGender(), m_game.m_NumberFont);
		m_mailInventoryItemContainer.Resize(0.1f, 0.22f, 0.376f, 0.55f);
		
		m_playerInventoryItemContainer.SetUp(m_pnlInventory,m_pnlInventory.GetComponent<UIPanel>(), this, m_game.GetPlayer().GetGender(), m_game.m_NumberFont);
		m_playerInventoryItemContainer.Resize(0.53f, 0.22f, 0.376f, 0.6f);
		
		// resize must run before the first layout so the scroll bars and background have their
		// screen-based sizes.
		resize();
		
		// Setup the initial filter;
		setInventoryFilter(FILTER_TYPE.ARMOUR);

		m_chkWeapons.GetComponent< UIToggle>().value=false;
		m_chkArmour.GetComponent< UIToggle>().value=true;
		m_chkOther.GetComponent< UIToggle>().value=false;
		
		//layout inventories icons;
		layout();
		m_pnlMailInventory.GetComponent< UIScrollView>().ResetPosition();
	}
	
	/// <summary>
	/// Sizes the box from the current screen: it copies the compose screen's scale and converts
	/// screen pixels to widget units by dividing by CController.m_uiScaling.
	/// </summary>
	private void resize()
	{
		this.transform.localScale = new Vector3(m_mailCompose.transform.localScale.x, m_mailCompose.transform.localScale.y, m_mailCompose.transform.localScale.z);
		
		// Integer division truncates before the multiply: a width of 1025 gives 102 * 9 = 918
		// rather than 922.5.
		float fScreenWidth = (Screen.width/10) * 9;
		float fScreenHeight = (Screen.height/10) * 9;
		
		
        m_imgBackground.height = (int)((fScreenHeight) / CController.m_uiScaling);
        m_imgBackground.width = (int)((fScreenWidth)  / CController.m_uiScaling);
        CController.resizeObject(m_imgBackground.gameObject);
		
		CController.resizeObject(m_objScrollInventory);
		CController.resizeObject(m_objScrollMailInventory);
		
		//the height offset of the player and mail scroll bars.
		float scrollHeight = (Screen.height)*0.6f;
		float scaledScrollHeight = (scrollHeight)/CController.m_uiScaling;
		
		SetHeightOfInvScrollBar(scaledScrollHeight);
		SetHeightOfMailScrollBar(scaledScrollHeight);
		
		CController.resizeObject(m_btnOk);
		CController.resizeObject(m_chkArmour);
		CController.resizeObject(m_chkOther);
		CController.resizeObject(m_chkWeapons);
		CController.resizeObject(m_btnSort);
		
		
		CController.resizeObject(m_imgTransfer.gameObject);

	}
	
	/// <summary>
	/// Keeps the object's active state in step with m_isOpen, destroys this object once the compose
	/// screen is gone, and applies the sort popup's result when it asks to close.
	/// </summary>
	void Update()
	{
		if(m_isOpen)
		{
			this.gameObject.SetActive(true);
		}
		else
		{
			this.gameObject.SetActive(false);
		}
		
		if(m_mailCompose ==null)
		{
			UnityEngine.Object.Destroy(this.gameObject);
		}

        // When the popup returns an inventory, filtered mode starts; otherwise it ends. In both
        // cases the lists are rebuilt, the sort toggle is unchecked, the popup is hidden and its
        // close flag reset.
        if (m_sortInventoryPopupObj.active && m_sortInventoryPopup.PopupNeedsClosed)
        {
            if (m_sortInventoryPopup.InventoryNeedsReturned)
            {
				m_bFiltered = true;// we are now filtering the contents;
                m_filteredInventory = m_sortInventoryPopup.ReturnInventory();
                layout();
                m_sortInventoryPopup.InventoryNeedsReturned = false;
            }
            else
            {
				m_bFiltered = false;// we are no longer filtering the contents;
            	layout();
            }
			
            m_btnSort.GetComponent< UIToggle>().value = false;
            m_sortInventoryPopupObj.SetActive(false);
            m_sortInventoryPopup.PopupNeedsClosed = false;
        }
	}
	
	/// <summary>
	/// Sets the player scroll bar to the given height while keeping the difference that existed
	/// between the backing sprite and the bar background. With a back of 300 and a bar of 280 the
	/// offset is 20, so a height of 192 gives a back of 192 and a bar of 172. The collider is
	/// resized to the bar and centred at minus half its height, so it extends downward from the
	/// pivot.
	/// </summary>
	private void SetHeightOfInvScrollBar(float height)
    {
        float bgOffset = 0f;
        if (m_imgInventoryScrollBack != null)
        {
            Vector3 bgScale = m_imgInventoryScrollBack.transform.localScale;
            bgScale.y = height;
			bgOffset = m_imgInventoryScrollBack.height - m_scrollInventory.backgroundWidget.height;
            m_imgInventoryScrollBack.height = (int)bgScale.y;
        }

        int bgHeight = m_scrollInventory.backgroundWidget.height;
        bgHeight = (int)(height-bgOffset);
        m_scrollInventory.backgroundWidget.height = bgHeight;
        m_scrollInventory.foregroundWidget.height = bgHeight;
        BoxCollider boxCol = m_scrollInventory.backgroundWidget.GetComponent<BoxCollider>();
        boxCol.size = new Vector3(boxCol.size.x, m_scrollInventory.backgroundWidget.height);
        boxCol.center = new Vector3(0f, (-m_scrollInventory.backgroundWidget.height) / 2f);

    }
	
	/// <summary>
	/// Same sizing as SetHeightOfInvScrollBar, applied to the mail scroll bar and its backing
	/// sprite.
	/// </summary>
	private void SetHeightOfMailScrollBar(float height)
    {
        float bgOffset = 0f;
        if (m_imgMailInventoryScrollBack != null)
        {
            Vector3 bgScale = m_imgMailInventoryScrollBack.transform.localScale;
            bgScale.y = height;
			bgOffset = m_imgMailInventoryScrollBack.height - m_scrollMailInventory.backgroundWidget.height;
            m_imgMailInventoryScrollBack.height = (int)bgScale.y;
        }

        int bgHeight = m_scrollMailInventory.backgroundWidget.height;
        bgHeight = (int)(height-bgOffset);
        m_scrollMailInventory.backgroundWidget.height = bgHeight;
        m_scrollMailInventory.foregroundWidget.height = bgHeight;
        BoxCollider boxCol = m_scrollMailInventory.backgroundWidget.GetComponent<BoxCollider>();
        boxCol.size = new Vector3(boxCol.size.x, m_scrollMailInventory.backgroundWidget.height);
        boxCol.center = new Vector3(0f, (-m_scrollMailInventory.backgroundWidget.height) / 2f);

    }
	
	/// <summary>
	/// Full rebuild after any inventory change. The held icon is reset and dropped first because
	/// both icon lists are recreated, the atlas is refilled when a game exists, and both containers
	/// are refreshed.
	/// </summary>
	private void layout()
	{
			//clear the held icon from memory
			if(m_draggingIcon != null)
			{
				m_draggingIcon.ResetIcon();
				m_draggingIcon = null;
			}
			
			if(m_game!=null)
			{
				// Refill the texture manager
				fillAtlasManager();
			}
			
			RefreshInventory();
			RefreshMailInventory();
	}
	
	/// <summary>
	/// Clears the destination's equipped and inventory items, then appends a new CItem built from
	/// each non-null source inventory item. Null entries are skipped, so the destination can end up
	/// shorter; the source's equipped items are not copied.
	/// </summary>
	internal static void CloneInventory(CInventory inventoryToClone, CInventory destinationInventory)
	{
		destinationInventory.clearEquipedItems();
        destinationInventory.clearInventoryItems();
		
		 for (int nInventryIndex = 0; nInventryIndex < inventoryToClone.m_InventoryItems.Count; nInventryIndex++)
        {
            CItem currentItem = inventoryToClone.m_InventoryItems[nInventryIndex];
            if (currentItem != null)
            {
                CItem newItem = new CItem(currentItem);
                destinationInventory.m_InventoryItems.Add(newItem);
            }
        }
	}
	
	/// <summary>
	/// Open and Hide set m_isOpen together with the active state, so Update does not reverse the
	/// change.
	/// </summary>
	internal void Open()
	{
		CUtilities.logDebug("Open the item transfer box");
		m_isOpen = true;
		this.gameObject.SetActive(true);
	}
	
	internal void Hide()
	{
		CUtilities.logDebug("Hide the item transfer box");
		m_isOpen = false;
		this.gameObject.SetActive(false);
	}
	
	/// <summary>
	/// With true, opens the number box for the item's stack, passing the stack count and the item's
	/// server inventory id; with false, closes it. The theItem argument is read only when in_bool
	/// is true.
	/// </summary>
	private void ShowNumItem(bool in_bool, CItem theItem)
	{
		CUtilities.logDebug("Numbox set to :"+in_bool);
		
        int itemID = 0;

        if (in_bool)
        {
            CUtilities.logDebug("ShowNumItem attempting to open");

			itemID = theItem.m_number;

            m_numbox.Open(1, itemID, "Select number of items", 1, theItem.m_ServerInventoryID);
        }
        else
        {
            CUtilities.logDebug("Numbox closed");
            m_numbox.Close();
        }
	}
	
	//Checkbox filters
	private void setInventoryFilter(FILTER_TYPE newFilter)
	{
		CUtilities.logDebug("setInventoryFilter:"+newFilter.ToString()+" checked");
		
		if(newFilter == FILTER_TYPE.WEAPONS)
		{
			m_chkWeapons.GetComponent< UIToggle>().value = true;
			
			m_chkArmour.GetComponent< UIToggle>().value = false;
			m_chkOther.GetComponent< UIToggle>().value = false;
		}
		else if(newFilter == FILTER_TYPE.ARMOUR)
		{
			m_chkWeapons.GetComponent< UIToggle>().value = false;
			
			m_chkArmour.GetComponent< UIToggle>().value = true;
			m_chkOther.GetComponent< UIToggle>().value = false;
		}
		else if(newFilter == FILTER_TYPE.OTHER)
		{
			m_chkWeapons.GetComponent< UIToggle>().value = false;
			
			m_chkArmour.GetComponent< UIToggle>().value = false;
			m_chkOther.GetComponent< UIToggle>().value = true;
		}
			
		if(!m_bFirstUpdate)
		{
			m_pnlInventory.GetComponent< UIScrollView>().ResetPosition();
		}
		m_bFirstUpdate = false;
			
		// The container applies the filter when it rebuilds its icons in RefreshInventory.
		m_playerInventoryItemContainer.InventFilter = newFilter;
		
		RefreshInventory();
	}

	/// <summary>
	/// When filtered, asks the sort popup to finalise and fetches its inventory again on every
	/// refresh, then scrolls the player bar to the top; otherwise it shows the working player
	/// inventory.
	/// </summary>
	void RefreshInventory()
	{
		if(m_playerInventory == null)
		{
			m_playerInventory =  new CInventory();
		}
		
		CInventory InventoryToDisplay = m_playerInventory;
		if(m_bFiltered)
		{
			m_sortInventoryPopup.FinaliseInventoryToReturn();
			m_filteredInventory = m_sortInventoryPopup.ReturnInventory();
			InventoryToDisplay = m_filteredInventory;
			
			m_scrollInventory.value = 0f;
			m_scrollInventory.ForceUpdate();
		}	
		
		m_playerInventoryItemContainer.RefreshInventory(InventoryToDisplay.m_InventoryItems);
		
	}
	
	void RefreshMailInventory()
	{
		m_mailInventoryItemContainer.RefreshInventory(m_mailInventory.m_InventoryItems);
	}
	
	/// <summary>
	/// Looks up the held icon's item by server id in the starting inventory, and returns without
	/// effect when there is no held icon or no matching item.
	/// </summary>
	void AttemptTransaction()
	{
		if(m_draggingIcon == null)
		{
			return;
		}
		CItem theItem ;

		if (m_startingPanel == m_pnlMailInventory)
		{
			theItem = m_mailInventory.getItemFromServerID(m_draggingIcon.m_server_id);
		}
		else
		{
			theItem = m_playerInventory.getItemFromServerID(m_draggingIcon.m_server_id);
		}
		
		if(theItem == null)
			return;

		AttemptTransaction(theItem);
	}
	
	/// <summary>
	/// A stackable item with more than one in the stack opens the number box, and the move happens
	/// later in NumBox_ConfirmPressed. Anything else moves as the same CItem object between the two
	/// lists; for example, a stackable item with 1 moves directly. layout runs in both cases and
	/// drops the held icon.
	/// </summary>
	void AttemptTransaction(CItem theItem)
	{
		CItemTemplate item = theItem.m_itemTemplate;
		
		bool moreThanOneInStack = (item.m_stackable && theItem.getNumber() > 1);
		
		if(moreThanOneInStack)
		{
			ShowNumItem(true,theItem);
		}
		else
		{
			if (m_startingPanel == m_pnlMailInventory)
			{
				m_mailInventory.m_InventoryItems.Remove(theItem);
				m_playerInventory.m_InventoryItems.Add(theItem);
			}
			else
			{
				m_playerInventory.m_InventoryItems.Remove(theItem);
				m_mailInventory.m_InventoryItems.Add(theItem);
			}
		}
		
		layout();

	}
	
	/// <summary>
	/// The container lookups run first, but a press on the held icon's image object always returns
	/// m_draggingIcon.
	/// </summary>
	internal CIcon getIcon(GameObject gameObject)
	{
		CIcon foundIcon = null;
		
		if(foundIcon == null)
		{
			foundIcon = m_playerInventoryItemContainer.GetIconForGameObject(gameObject);
		}
		
		if(foundIcon == null)
		{
			foundIcon = m_mailInventoryItemContainer.GetIconForGameObject(gameObject);
		}		
		
		if(m_draggingIcon != null && gameObject == m_draggingIcon.m_ImageObject)
		{
			return m_draggingIcon;
		}
		
		return foundIcon;
	}

	/// <summary>
	/// Returns the player slot index under the dropped icon, or -1 when the icon is outside the
	/// container. Dropping on its own slot, a negative slot or one past the icon list puts the icon
	/// back, and its own slot also counts as a tap that opens the item popup from
	/// m_game.m_playersInvent. Any other slot swaps the two items by server id through the game
	/// controller, after the held icon is reset.
	/// </summary>
	int CheckDragInv(CIcon icon)
	{

	    Vector3 iconPos = icon.GetPosition();

		int idx = -1; 
		
		if(m_playerInventoryItemContainer.IconWithinInventory(icon))
		{
			idx = m_playerInventoryItemContainer.GetIndexAtScreenPosition(iconPos, 0);

			if(idx == icon.m_index || idx >= m_playerInventoryItemContainer.IconList.Count || idx < 0 )
			{
				
				m_playerInventoryItemContainer.ReplaceIconAtIndex(icon, icon.m_index);
				if(idx == icon.m_index)
				{
					CInventory theinv = m_game.m_playersInvent;
					CItem theItem = theinv.getItemFromServerID(icon.m_server_id);
					setupPopup(theItem);
				}
				
			}
			else
			{
				int selectedIconID = m_draggingIcon.m_server_id;
					
				CIcon lastDraggedIcon = m_playerInventoryItemContainer.GetIconAtIndex(idx);

				m_draggingIcon.ResetIcon();
				m_draggingIcon = null;
				
				if(lastDraggedIcon != null)
				{
					//Game method to swap Slots using server item ids;
					m_playerInventory.swapSlotsWithServerIDs(m_game.m_controller, selectedIconID, (int)lastDraggedIcon.m_server_id);
				}
				
				RefreshInventory();

			}
	
		}
		
		return idx;
	}
	
	/// <summary>
	/// Mail-side counterpart of CheckDragInv. Here the upper bound is the mail inventory's item
	/// count, a tap opens the popup from m_mailInventory, and only the mail list is refreshed.
	/// </summary>
	int CheckMailInv(CIcon icon)
	{
	    Vector3 iconLocalPos = icon.getLocalPosition();
	    Vector3 iconPos = icon.GetPosition();

		int idx = -1; 
		
		if(m_mailInventoryItemContainer.IconWithinInventory(icon))
		{
			
			idx = m_mailInventoryItemContainer.GetIndexAtScreenPosition(iconPos, 0);
			
			if(idx == icon.m_index || idx >= m_mailInventory.m_InventoryItems.Count || idx < 0 )
			{
				
				m_mailInventoryItemContainer.ReplaceIconAtIndex(icon, icon.m_index);
				
				if(idx == icon.m_index)
				{
					CInventory theinv = m_mailInventory;
					CItem theItem = theinv.getItemFromServerID(icon.m_server_id);
					setupPopup(theItem);
				}

			}
			else
			{
				int selectedIconID = m_draggingIcon.m_server_id;
				CIcon lastDraggedIcon = m_mailInventoryItemContainer.GetIconAtIndex(idx);
				
				m_draggingIcon.ResetIcon();
				m_draggingIcon = null;
				
				if(lastDraggedIcon != null)
				{
					//Game method to swap Slots using server item ids;
					m_mailInventory.swapSlotsWithServerIDs(m_game.m_controller, selectedIconID, lastDraggedIcon.m_server_id);
				}
				

				RefreshMailInventory();
			}
	
		}
		
		return idx;
		
	}
	
	/// <summary>
	/// Puts the icon back in the player container only when the drag did not start on the mail
	/// panel and the player inventory still holds its server id. Otherwise it uses the mail
	/// container if the mail inventory holds the id, and leaves the icon unplaced if neither does.
	/// </summary>
	void ReturnIconToStartPos(CIcon icon)
	{
		CUtilities.logDebug("ReturnIconToStartPos");
		//icons now hold their own server id;
		int serverID = icon.m_server_id;
		int index = icon.m_index;
		
		//find out which container the icon belongs to;
		if(m_startingPanel != m_pnlMailInventory && m_playerInventory.getItemFromServerID(serverID) != null)
		{
			m_playerInventoryItemContainer.ReplaceIconAtIndex(icon,index);
		}		
		else if(m_mailInventory.getItemFromServerID(serverID) != null)
		{
			m_mailInventoryItemContainer.ReplaceIconAtIndex(icon,index);
		}
	}
	
	/// <summary>
	/// Closes any open popup, storing its position, then creates a new one at that stored position
	/// on layer 10; a null item opens nothing.
	/// </summary>
	void setupPopup(CItem item)
	{
		if(item == null)
		{
			return;
		}
		
	    closePopup();
		
	    
	    m_itemPopup = new CItemPopup(m_game, this, this.gameObject, item.m_itemTemplate, 0, 0, item.m_ServerInventoryID, BOX_SIZE );

	    m_itemPopup.setLayer(10);
	    m_itemPopup.SetPosition(m_itemPopupPosition);
		
	}
	
    /// <summary>
    /// Stores the popup's position before destroying it, so setupPopup can reopen at the same
    /// place.
    /// </summary>
    public void closePopup()
    {
        if (m_itemPopup != null)
        {
			m_itemPopupPosition = m_itemPopup.GetLocalPosition();
            m_itemPopup.Destroy();
            m_itemPopup = null;
        }

    }
	
    public void favouriteItem(int serverID)
    {
    }
    public void unfavouriteItem(int serverID)
    {
    }

	// Destroy this object
	internal void destroy()
	{
		Destroy(this.gameObject);
	}


    /// <summary>
    /// Queues an icon texture under Icons/ for each item in the game's player inventory, skipping
    /// items with no template, using m_currentGender for the image, and then builds the atlas. It
    /// runs in Awake and on every layout.
    /// </summary>
    private void fillAtlasManager()
    {
		 CUtilities.logDebug("FillAtlasManager");
        List<string> iconImageList = new List<string>();
        for (int i = 0; i < m_game.m_playersInvent.m_InventoryItems.Count; i++)
        {
            CItem item = m_game.m_playersInvent.m_InventoryItems[i];
            CItemTemplate template = item.m_itemTemplate;
            if (template == null)
            {
                CUtilities.logDebug("can't find template " + item.m_ServerInventoryID);
                continue;
            }
            iconImageList.Add(item.m_itemTemplate.getIconImage(m_currentGender));
        }
			
		for (int count = 0 ; count < iconImageList.Count; count++)
		{
			m_iconAtlasManager.AddTextureNameToLoadList("Icons/"+iconImageList[count]);
		}
	
		m_iconAtlasManager.BuildAtlasList("Unlit/Transparent Colored");
    }
	
	/// <summary>
	/// Closes any item popup and hands the working player inventory to the sort popup; Update picks
	/// up the result when the popup asks to close.
	/// </summary>
	private void OpenSortInventoryPopup()
	{
        closePopup();
		
		m_sortInventoryPopup.SetInventoryToSort(m_playerInventory);
        m_sortInventoryPopup.OpenPopup(m_game.m_controller);
	}
	
	/// <summary>
	/// Transfers only when a game exists, the item is not null, and the player's
	/// getInventoryCount(21948) is at least the number of mail items. The confirmation popup is
	/// closed in every case.
	/// </summary>
	public void ImportantItemPopup_YesPressed(CItem theItem)
	{
		if(m_game != null)
		{
			CItem theItemToTransfer = theItem;
			
			if(theItemToTransfer != null)
			{
				
				if(m_playerInventory.getInventoryCount(21948) >= m_mailInventory.m_InventoryItems.Count)
				{
					AttemptTransaction(theItemToTransfer);
				}
			}	
		}
		
		ShowImportantItemPopup(false,null);
	}
	public void ImportantItemPopup_NoPressed(CItem theItem)
	{
		ShowImportantItemPopup(false,null);
	}
	
	
	/// <summary>
	/// Showing first closes any item popup and replaces any existing important-item popup. It then
	/// instantiates the prefab under the main panel at z -50 and passes this object as handler, so
	/// Yes and No come back here. Hiding only destroys the popup.
	/// </summary>
	private void ShowImportantItemPopup(bool show, CItem item)
	{
		if(show)
		{
			closePopup();
			
			if(item==null)
			{
				CUtilities.logDebug("ShowImportantItemPopup item == null");
				return;
			}
			
			// Destroy any existing popup before creating a new one
			if(m_importantPop!=null)
			{
				m_importantPop.Destroy();
				m_importantPop = null;
			}
			// Create the important popup
			GameObject newGUIObj = (GameObject)Resources.Load("Prefabs/objImportantItemPopup");
			GameObject nGO = (GameObject)GameObject.Instantiate(newGUIObj);
			ImportantItemPopup popup = nGO.GetComponent<ImportantItemPopup>();
			m_importantPop = popup;
			
			if(m_pnlMain != null)
			{
				popup.transform.parent = m_pnlMain.transform;
			}
			
			popup.transform.localPosition = new Vector3(0, 0, -50);
			popup.transform.localScale = new Vector3(1, 1, 1);

			GENDER currentGender = m_currentGender;
			popup.SetData(this, m_game.m_controller.m_masterItemsManager, item, CItemManager.STRING_IDS.STRING_ID_TRADE_IMPORTANT_ITEM_HEADER, CItemManager.STRING_IDS.STRING_ID_TRADE_IMPORTANT_ITEM_BODY, currentGender);            
	        popup.gameObject.layer = m_pnlMain.gameObject.layer;
			
			CController.resizeObject(popup.gameObject);
			
		}
		else
		{
			//Close the popup
			if(m_importantPop != null)
			{
				m_importantPop.Destroy();
				m_importantPop = null;
			}
		}
	}

    public void backToPremiumPopup(int serverID)
    {
    }
}
