/*
 * Shows a draggable item detail popup and routes its button presses. The constructor instantiates
 * a panel prefab and finds its labels, buttons, icon, scroll bar and clipped text panel by child
 * name. It then fills the detail label with the item's description, the linked skill's text and a
 * stat summary built by a chain of add* helpers. Most stat values are coloured by comparing them
 * with the item in the same equip slot through the game's getStatTextColour. Callers pick the
 * visible buttons with the show* methods and may call ResizePopup, which moves every child
 * relative to a corner of the background. Pointer, button and favourite events go to the
 * iItemPopupHandler along with the item's server ID.
 */
using System;
using UnityEngine;
using System.Text;

/// <summary>
/// Implements the popup and button callbacks, so one instance handles both pointer events on the
/// panel and presses on its buttons.
/// </summary>
internal class CItemPopup : IPopupHandler, IButtonHandler

{
	/// <summary>
	/// Server ID of the item instance. It is passed to every handler call, and getStatsString uses
	/// it to find the live CItem in the inventory, bank or trade windows.
	/// </summary>
	protected int m_serverID;
	/// <summary>
	/// May be null. The title then keeps the prefab's text, the icon shows only the background
	/// sprite and the detail text stays empty.
	/// </summary>
	protected CItemTemplate m_itemTemplate;
	protected CGame m_game;	
	protected float m_startX;
	protected float m_startY;
	protected float m_contentX;
	protected float m_additionalHeight;
	protected int m_maxHeight;
	protected int m_minHeight;

	/// <summary>
	/// Top-left and bottom-right corners of the background before the latest ResizePopup call. They
	/// are recomputed from the current sprite size on every call.
	/// </summary>
	private Vector3 m_initialStartPos;
	private Vector3 m_initialEndPos;
	/// <summary>
	/// The same corners after the latest ResizePopup call. Children keep their offset from the old
	/// corner as they move to the new one.
	/// </summary>
	private Vector3 m_startPos;
	private Vector3 m_endPos;

	protected UILabel m_title;
    protected UILabel m_text;
    protected UILabel m_lblCoins;

	protected GameObject m_pnlPopup;
	protected GameObject m_btnEquip;
	protected GameObject m_btnUse;
	protected GameObject m_btnDrop;
	protected GameObject m_btnBack;
	protected GameObject m_btnUnequip;
	protected GameObject m_btnFavourite;
	protected GameObject m_btnReady;
	protected GameObject m_btnUnready;
    protected GameObject m_btnBuy;
    protected GameObject m_btnSell;
    protected GameObject m_imgCoins;

    protected UISprite m_imgBackground;

	protected GameObject m_scrollBar;
	/// <summary>
	/// Pointer position at the last press or drag step. Drag moves add only the change since this
	/// point.
	/// </summary>
	protected Vector3 m_cursorDown;
	/// <summary>
	/// Receives every button action and every close request. The popup never destroys itself.
	/// </summary>
	protected iItemPopupHandler m_popupHandler;
	/// <summary>
	/// Clipped panel that holds the detail label. ResizePanel changes its clip region.
	/// </summary>
	protected UIPanel m_textPanel;
    /// <summary>
    /// Collider on the background sprite, switched on and off by SetPopupColliderActive.
    /// </summary>
    protected BoxCollider m_collider;

    /// <summary>
    /// When false, releasing over the top-left close area is handled as the end of a drag instead
    /// of closing the popup.
    /// </summary>
    protected bool m_hasClosingCross = true;
    protected bool m_canDrag = true;

    /// <summary>
    /// Kept so that ResizePopup can move the icon's root object along with the top-right corner.
    /// </summary>
    private CIcon m_icon;


    /// <summary>
    /// Every child lookup below runs on the freshly instantiated panel. A renamed or missing child
    /// makes the chained .gameObject or GetComponent call throw, and construction stops.
    /// </summary>
    public CItemPopup(CGame game, iItemPopupHandler popupHandler, GameObject parent, CItemTemplate itemTemplate, float startX, float startY, int serverID, float iconsize  )
    {
        CUtilities.logDebug("popup");
        m_popupHandler = popupHandler;

		m_game = game;	

		// The prefab must exist at this Resources path. Loading returns null otherwise, and
		// Instantiate then fails.
		GameObject pnlPopupPrefab = Resources.Load("Prefabs/pnlPopup") as GameObject;
        m_pnlPopup = GameObject.Instantiate(pnlPopupPrefab) as GameObject;
		// The panel is parented first and then placed at local zero, which centres it on the
		// parent.
		m_pnlPopup.transform.parent = parent.transform;
		m_pnlPopup.transform.localPosition = new Vector3(0, 0, 0);
         
        CController.resizeObject(m_pnlPopup);
        m_pnlPopup.name = "pnlPopup";
        m_serverID = serverID;
        m_itemTemplate = itemTemplate;
        // Transform.Find searches only the given path below the panel. Nested children therefore
        // need the full path, as the scroller label does.
        m_title = m_pnlPopup.transform.Find("lblTitle").gameObject.GetComponent<UILabel>();
		if(itemTemplate != null)
		{
        	m_title.text = itemTemplate.getName();
		}
        m_text = m_pnlPopup.transform.Find("pnlPopupScroller/lblDetails").gameObject.GetComponent<UILabel>();
        m_lblCoins = m_pnlPopup.transform.Find("lblCoins").gameObject.GetComponent<UILabel>();
       
		CIcon icon = null;
        // The icon image depends on the current player's gender. It is read through the static
        // CGame.ThePlayer, which must already be set.
        if( itemTemplate != null )
		{
            icon = new CIcon(null, itemTemplate.getIconImage( CGame.ThePlayer.CharacterData.GetAppearance().GetGender() ), m_pnlPopup, "inv_rightboxiconbg", -1, -1, serverID, ICON_TYPE.NONE, iconsize, m_text.font, false, false, null, 0.75f);
		}
		else
		{
            icon = new CIcon(null, "inv_rightboxiconbg", m_pnlPopup, "inv_rightboxiconbg", -1, -1, serverID, ICON_TYPE.NONE, iconsize, m_text.font, false, false, null, 0.75f);		
		}

        // Fixed local spot for the icon. ResizePopup later keeps its offset from the background's
        // top-right corner.
        icon.setLocalPosition(new Vector3(112, 54, -0.1f));
        icon.setDepth(10);
        m_icon = icon;

        m_btnEquip = m_pnlPopup.transform.Find("btnEquip").gameObject;
        m_btnUse = m_pnlPopup.transform.Find("btnUse").gameObject;
        m_btnUnequip = m_pnlPopup.transform.Find("btnUnequip").gameObject;
		m_btnDrop = m_pnlPopup.transform.Find("btnDrop").gameObject;
        // The Back button is found with a recursive search, so it may sit at any depth. It is
        // hidden straight away.
        m_btnBack = CUtilities.RecursiveFind(m_pnlPopup, "btnBack");
		showBack(false);
        m_btnBuy = m_pnlPopup.transform.Find("btnBuy").gameObject;
        m_btnSell = m_pnlPopup.transform.Find("btnSell").gameObject;
        m_imgCoins = m_pnlPopup.transform.Find("imgCoins").gameObject;
        m_btnFavourite = m_pnlPopup.transform.Find("chkFavourite").gameObject;
        m_btnReady = m_pnlPopup.transform.Find("btnReady").gameObject;
        m_btnUnready = m_pnlPopup.transform.Find("btnUnready").gameObject;
       

		// The background sprite's width and height define the box that ResizePopup measures and
		// the close area in popupPressed.
		GameObject go = m_pnlPopup.transform.Find("SlicedSprite (popup)").gameObject;
        m_imgBackground = go.GetComponent<UISprite>();
        m_collider = m_imgBackground.GetComponent<BoxCollider>();
        
        m_scrollBar = m_pnlPopup.transform.Find("Scroll Bar").gameObject;
        
        GameObject tempObj;
        tempObj = CUtilities.RecursiveFind(m_pnlPopup, "pnlPopupScroller");
        
        if (tempObj != null)
            m_textPanel = tempObj.GetComponent<UIPanel>();

      
        // Keeps the text panel's x and y and forces its z to zero.
        Vector3 temp = m_textPanel.transform.localPosition;
       
        m_textPanel.transform.localPosition = new Vector3(temp.x, temp.y, 0);

        // Hands this popup to the PopupHandler component found in the panel's children.
        m_pnlPopup.GetComponentInChildren<PopupHandler>().setPopup(this);

		StringBuilder text = new StringBuilder();
		string description = string.Empty;
		// The description is followed by a blank line only when it is non-empty. That keeps the
		// stat block from starting with empty lines.
		if(itemTemplate != null)
		{
			description = itemTemplate.getDescription();
		}
		if(!string.IsNullOrEmpty(description))
		{
        	text.Append(description).Append("\n\n");
		}
       
		// getSkillString needs the linked skill to exist, so the lookup is done here first. The
		// skill text is only added when it succeeds.
		CSkillTemplate skillTemp = null;
		if(m_game != null && itemTemplate != null)
		{
 			skillTemp = m_game.GetSkillTemplateManager().GetSkillTemplateForID(itemTemplate.m_skillLinkID);
		}
        if (skillTemp != null)
        {
			text.Append(getSkillString(itemTemplate));
        }
		if(itemTemplate != null)
		{
			text.Append(getStatsString(itemTemplate));
		}
        m_text.text = text.ToString();

        CUtilities.SetUpButtonManager(this);
		
		// Every button starts hidden, and the caller shows only the ones that fit the context.
		SetAllButtonsToInactive();
    }


    internal Vector3 GetLocalPosition()
    {
        return m_pnlPopup.transform.localPosition;    
    }

    internal void SetPosition(Vector3 newPosition)
    {
        m_pnlPopup.transform.localPosition = newPosition;
    }

    internal bool HasClosingCross
    {
        get
        {
            return m_hasClosingCross;
        }
        set
        {
            m_hasClosingCross = value;
        }
    }

    internal bool CanDrag
    {
        get
        {
            return m_canDrag;
        }
        set
        {
            m_canDrag = value;
        }
    }

    internal GameObject PnlPopup
    {
        get
        {
            return m_pnlPopup;
        }
    }
    

	/// <summary>
	/// The order matters. showEquip(false) switches Unequip on and showReady(false) switches
	/// Unready on, so the showUnequip(false) and showUnready(false) calls after them hide those two
	/// again. showFavourite also clears the toggle's checked state.
	/// </summary>
	private void SetAllButtonsToInactive()
	{
        showBack(false);
        showUse(false);
        showDrop(false);
        showBuy(false);
        showPrice(false);
        showSell(false);
        showEquip(false);
        showUnequip(false);
        showFavourite(false, false);
		showReady(false);
		showUnready(false);
    }

	
 	/// <summary>
 	/// Builds the skill block from the skill's description, then its ability, primary stat, energy
 	/// cost and avoidance lines, each ending in a newline. It needs the linked skill to resolve,
 	/// because the lines after the first block read skill fields directly.
 	/// </summary>
 	private string getSkillString(CItemTemplate itemTemp)
    {
        StringBuilder sb = new StringBuilder();

        CSkillTemplate skill = m_game.GetSkillTemplateManager().GetSkillTemplateForID(itemTemp.m_skillLinkID);
        if (skill != null)
        {
            float baseCastTime = 0;
            // If no level component exists for the item's skill level, the cast time passed to
            // GetDescription stays 0.
            CSkillTemplateLevelComponent skillTempLevel = skill.getSkillTemplateLevelComponent(itemTemp.m_skillLinkLevel, false);
            if (skillTempLevel != null)
            {
                baseCastTime = skillTempLevel.getBaseCastingTime();
            }
            // The last argument is an NGUI colour tag handed to the skill's own description
            // formatter.
            string skillText = skill.GetDescription(m_game, itemTemp.m_skillLinkLevel, baseCastTime, "[FFFFFF]");
            sb.Append(skillText).Append("\n");
        }

		if(skill.m_abilityID != -1)
		{
			string abilityName = m_game.m_AbilityDescManager.getDescription(skill.m_abilityID);
			sb.Append("Ability: ").Append(abilityName).Append("\n");
		}

		// -1 means no stat modifier. Values outside the four named cases add nothing.
		if(skill.m_primary_stat_modifier != -1)
		{
			switch(skill.m_primary_stat_modifier)
			{                	
               case (int)PRIMARY_STAT_TYPE.PRIMARY_STAT_STRENGTH:  //Str ==0
               		{
               			sb.Append("Stat: " + "Strength" + "\n");
						break;
               		}
               	case (int)PRIMARY_STAT_TYPE.PRIMARY_STAT_DEXTERITY: //Dex==1
               		{
               			sb.Append("Stat: " + "Dexterity" + "\n");
               			break;
               		}
               	case (int)PRIMARY_STAT_TYPE.PRIMARY_STAT_FOCUS: //Focus==2
               		{
               			sb.Append("Stat: " + "Focus" + "\n");
               			break;
               		}               
               	case (int)PRIMARY_STAT_TYPE.PRIMARY_STAT_VITALITY:  //Vit==3
               		{
               			sb.Append("Stat: " + "Vitality" +"\n");
               			break;
               		}
          
			}
		}

		// The level is checked against the skill's maximum before the lookup. Above the maximum,
		// levelComp stays null and no energy line is written.
		int skillLevel = m_itemTemplate.m_skillLinkLevel;
		CSkillTemplateLevelComponent levelComp = null;
		if(skillLevel <= skill.GetMaxLevel())
		{
			levelComp = skill.getSkillTemplateLevelComponent(skillLevel,false);
		}
		// The energy cost line only appears when the cost is positive. For example, a cost of 15
		// gives "Energy Cost: 15".
		if(levelComp != null && levelComp.m_energyCost > 0)
		{
			sb.Append("Energy Cost: ").Append(levelComp.m_energyCost).Append("\n");
		}

        // The avoidance line needs three things: the format string, a non-negative avoidance type,
        // and text for that type. If any is missing, the line is left out.
        string avoidString = m_game.GetSkillTemplateManager().GetStringForID((int)CSkillTemplateManager.STRING_IDS.STRING_ID_AVOIDABLE_BY);
		if(avoidString !=null)
		{
			if(skill.m_avoidanceType >=0)
            {
                string avoidText = m_game.GetSkillTemplateManager().GetAvoidanceTypeText(skill.m_avoidanceType);
				if(avoidText != null)
                { 
                    sb.Append(CUtilities.CreateFormattedString(avoidString, avoidText)).Append("\n");
                }
            }
		}
        		
        return sb.ToString();
    }

    /// <summary>
    /// Lets callers stop the background from taking pointer input, for example while something else
    /// covers it.
    /// </summary>
    internal void SetPopupColliderActive(bool active)
    {
        m_collider.enabled = active;
    }

    /// <summary>
    /// Only the sprite name changes. The background keeps its size and children stay where they
    /// are.
    /// </summary>
    internal void SetNewBackground(string spriteName)
    {
        if(m_imgBackground != null)
        {
			m_imgBackground.GetComponent<UISprite>().spriteName = spriteName;
        }
    }

    // Resizes the box the popup is displayed in
    internal void ResizePopup(float newWidth, float newHeight)
    {
        // The corners are taken as centre plus or minus half the size, which matches the sprite
        // only when its pivot is centred. Each call measures the current size, so repeated calls
        // build on each other.
        Vector3 basePos = m_imgBackground.transform.localPosition;
        Vector3 size = new Vector3(m_imgBackground.width, m_imgBackground.height, 1);


        m_initialStartPos.x = basePos.x - size.x * 0.5f;
        m_initialStartPos.y = basePos.y + size.y * 0.5f;
        m_initialStartPos.z = basePos.z;

        m_initialEndPos.x = basePos.x + size.x * 0.5f;
        m_initialEndPos.y = basePos.y - size.y * 0.5f;
        m_initialEndPos.z = basePos.z;

        // Example: a background centred at (0,0) and 400×300, resized to 500×400, gives old
        // corners (-200,150)/(200,-150) and new corners (-250,200)/(250,-200).
        m_startPos.x = basePos.x - newWidth * 0.5f;
        m_startPos.y = basePos.y + newHeight * 0.5f;
        m_startPos.z = basePos.z;

        m_endPos.x = basePos.x + newWidth * 0.5f;
        m_endPos.y = basePos.y - newHeight * 0.5f;
        m_endPos.z = basePos.z;


        // The new size is truncated to whole pixels, so 500.7 becomes 500.
        m_imgBackground.width = (int)newWidth;
        m_imgBackground.height = (int)newHeight;

        //change the positioning of everything on the popup relative to the background image
        Reposition(m_initialEndPos, m_endPos, m_btnBuy);
        Reposition(m_initialEndPos, m_endPos, m_btnBack);
        Reposition(m_initialEndPos, m_endPos, m_btnDrop);
        Reposition(m_initialEndPos, m_endPos, m_btnEquip);
        Reposition(m_initialEndPos, m_endPos, m_btnSell);
        Reposition(m_initialEndPos, m_endPos, m_btnUnequip);
        Reposition(m_initialEndPos, m_endPos, m_btnUse);
        Reposition(m_initialEndPos, m_endPos, m_btnFavourite);
        Reposition(m_initialEndPos, m_endPos, m_btnReady);
        Reposition(m_initialEndPos, m_endPos, m_btnUnready);

        Reposition(m_initialEndPos, m_endPos, m_lblCoins.gameObject);
        Reposition(m_initialEndPos, m_endPos, m_imgCoins);

        // The icon follows the top-right corner and the title follows the top-left corner. The
        // scroll bar follows the midpoint of the right edge.
        Reposition(new Vector3(m_initialEndPos.x, m_initialStartPos.y),              new Vector3(m_endPos.x, m_startPos.y), m_icon.RootObject);
        Reposition(m_initialStartPos, m_startPos, m_title.gameObject);
        Reposition(new Vector3(m_initialEndPos.x, (m_initialStartPos.y + m_initialEndPos.y) / 2f) , new Vector3(m_endPos.x, (m_endPos.y + m_startPos.y) / 2f), m_scrollBar);

        // The scroll bar height scales with the background height and is divided by 1.5. Example:
        // height 300 to 400 gives a scale of 1.333, so a 240 bar becomes 240×1.333/1.5 = 213.3,
        // stored as 213.
        float newScale = newHeight / size.y;
        UIScrollBar scrollBar = m_scrollBar.GetComponent<UIScrollBar>();
        int height = scrollBar.backgroundWidget.height;

        SetHeightOfScrollBar(height * newScale / 1.5f);

        //resize the panel holding the text
        ResizePanel(m_textPanel, m_initialStartPos, m_initialEndPos, m_startPos, m_endPos);

        // The label width is the clip width divided by 0.666 and floored. A 400 clip width gives
        // 600.6, which becomes 600.
        m_text.width = (int)Mathf.Floor(m_textPanel.clipRange.z / 0.666f);

        //Reset position to top (clip also resets position).
        UIScrollView scrollView = m_textPanel.gameObject.GetComponent<UIScrollView>();
        if (scrollView != null)
        {
            scrollView.ResetPosition();
        }
    }

    /// <summary>
    /// Sets both the background and foreground widgets of the scroll bar to the given height,
    /// truncated toward zero. Other scroll bar properties are left as they are.
    /// </summary>
    private void SetHeightOfScrollBar(float height)
    {
        float oldheight = 0;
        UIScrollBar scrollBar = m_scrollBar.GetComponent<UIScrollBar>();
        int ogheight = scrollBar.backgroundWidget.height;

        ogheight = (int)(height - oldheight);
        scrollBar.backgroundWidget.height = (ogheight);
        scrollBar.foregroundWidget.height = (ogheight);

    }

    /// <summary>
    /// Grows or shrinks the clip region by the same amount the background changed in each
    /// direction. diffX is old width minus new width, and diffY is old height minus new height.
    /// Example: background 400×300 to 500×400 with a 360×200 clip gives a 460×300 clip.
    /// </summary>
    private void ResizePanel(UIPanel panel, Vector3 initialStartPos, Vector3 initialEndPos, Vector3 startPos, Vector3 endPos)
    {
        // finalClipRegion packs the centre into x,y and the size into z,w.
        Vector4 temp = panel.finalClipRegion;
        Vector3 pos = new Vector3(temp.x, temp.y, 0);
        Vector3 baseSize = new Vector3(temp.z, temp.w, 0);

        Vector3 initialStartPosition;
        initialStartPosition.x = pos.x - baseSize.x * 0.5f;
        initialStartPosition.y = pos.y + baseSize.y * 0.5f;
        initialStartPosition.z = pos.z;

        Vector3 InitialEndPosition;
        InitialEndPosition.x = pos.x + baseSize.x * 0.5f;
        InitialEndPosition.y = pos.y - baseSize.y * 0.5f;
        InitialEndPosition.z = pos.z;

        float diffX = initialEndPos.x - initialStartPos.x - (endPos.x - startPos.x);
        float diffY = endPos.y - startPos.y - (initialEndPos.y - initialStartPos.y);

        Vector3 newSize = new Vector3(baseSize.x - diffX, baseSize.y - diffY, 0);
        Vector3 newPosition = pos;

        // The left edge stays fixed, so extra width is added on the right. The vertical centre is
        // kept, so extra height spreads equally up and down.
        newPosition.x = initialStartPosition.x + newSize.x / 2f;

        // The new region becomes the base clip, and the panel's transform is moved back to its
        // parent's origin.
        panel.baseClipRegion = new Vector4(newPosition.x, newPosition.y, newSize.x, newSize.y);
        panel.transform.localPosition = new Vector3(0, 0, 0);
    }

    //move everything that is based on the background image
    private void Reposition(Vector3 oldbasePos, Vector3 newbasePos, GameObject go)
    {
        // Keeps the object's x,y offset from an anchor constant while the anchor moves; z is
        // unchanged. Example: a button at (150,-120) with anchor (200,-150) has offset (50,-30).
        // When the anchor moves to (250,-200), the button lands at (200,-170).
        Vector3 iter = go.transform.localPosition;

        Vector3 diff = new Vector3(0, 0, 0);
        diff.x = oldbasePos.x - iter.x;
        diff.y = oldbasePos.y - iter.y;

        Vector3 newPos = iter;
        newPos.x = newbasePos.x - diff.x;
        newPos.y = newbasePos.y - diff.y;

        go.transform.localPosition = newPos;
    }

    /// <summary>
    /// Chooses the item to compare against and the live item instance, then joins every section in
    /// a fixed order. That order is: slot, weapon, primary stats, skill bonuses, procs, charges,
    /// abilities, armour, bonus types, avoidance, restrictions, weight.
    /// </summary>
    private string getStatsString(CItemTemplate itemTemp)
    {
        StringBuilder sb = new StringBuilder();

        CItem equippedItem = null;
        CInventory inventory = m_game.m_playersInvent;
        // Only slots 0 to 19 index the equipped array. Any other slot leaves equippedItem null,
        // and every comparison then uses the helpers' defaults.
        if (((int)itemTemp.m_EquipSlot >= 0) && ((int)itemTemp.m_EquipSlot < 20))
        {
            equippedItem = inventory.m_EquipedItems[(int)itemTemp.m_EquipSlot];
        }

        CItemManager itemManager = m_game.m_controller.m_masterItemsManager;

        // The live item is searched in the player's inventory first. If it is missing and the bank
        // UI exists, only the bank is searched. Otherwise the remote and then the local trade
        // inventories are tried.
        CItem theItem = inventory.getItemFromServerID(m_serverID);
        if (theItem == null && m_game.m_UI_Bank != null)
        {
            CInventory bank = m_game.m_UI_Bank.BankInventory;
            theItem = bank.getItemFromServerID(m_serverID);
        }
        else if (theItem == null && m_game.m_UI_Trade != null)
        {
            CInventory remote = m_game.m_UI_Trade.m_remoteTrade;
            theItem = remote.getItemFromServerID(m_serverID);
            if (theItem == null)
            {
                CInventory local = m_game.m_UI_Trade.m_localTrade;
                theItem = local.getItemFromServerID(m_serverID);
            }

        }


        sb.Append(addSlot(itemTemp, itemManager)).Append(addWeaponStats(itemTemp, itemManager, equippedItem)).Append(addPrimaryStats(itemTemp, itemManager, equippedItem)).Append(addSkillBonuses(itemTemp, itemManager, equippedItem));

        sb.Append(addProcInfo(itemTemp, itemManager));
        // theItem decides the wording of some lines. When it is null, the charges and bind lines
        // describe the template, not an instance.
        sb.Append(addCharges(itemTemp, itemManager, theItem));

        sb.Append(addAbilityBonuses(itemTemp, itemManager, equippedItem)).Append(addArmourAndResistances(itemTemp, itemManager, equippedItem));
        sb.Append(addBonusType(itemTemp, itemManager, equippedItem));
        sb.Append(addAvoidenceBonuses(itemTemp, itemManager, equippedItem));
        sb.Append(addRestrictionStats(itemTemp, itemManager, theItem));
        sb.Append(addWeight(itemTemp, itemManager, equippedItem));

        return sb.ToString();
    }

    //also adds damage type and attack speed, because that is printed on a separate line.
    private string addWeaponStats(CItemTemplate itemTemp, CItemManager itemManager, CItem equippedItem)
    {
        StringBuilder sb = new StringBuilder();
        // An item in the two-handed slot is labelled two-handed if it blocks the shield slot or
        // its subtype is in the listed group. The subtype check sits inside the blocked-slot loop,
        // so an item with no blocked slots is labelled one-handed.
        if ((int)itemTemp.m_EquipSlot == (int)CInventory.EQUIP_SLOT.SLOT_TWO_HANDED)
        {
            bool twoHanded = false;
            for (int i = 0; i < itemTemp.m_blockedSlots.Count; i++)
            {
                if (itemTemp.m_blockedSlots[i] == (int)CInventory.EQUIP_SLOT.SLOT_SHIELD)
                {
                    twoHanded = true;
                }
                int subtype = itemTemp.m_subtype;
                switch ((ITEM_SUB_TYPE)subtype)
                {
                    case ITEM_SUB_TYPE.ITEM_SUB_TYPE_STAFF:
                    case ITEM_SUB_TYPE.ITEM_SUB_TYPE_BOW:
                    case ITEM_SUB_TYPE.ITEM_SUB_TYPE_SWORD_TWO_HANDED:
                    case ITEM_SUB_TYPE.ITEM_SUB_TYPE_AXE_TWO_HANDED:
                    case ITEM_SUB_TYPE.ITEM_SUB_TYPE_BLUNT_TWO_HANDED:
                    case ITEM_SUB_TYPE.ITEM_SUB_TYPE_BROOM:
                        twoHanded = true;
                        break;
                    default:
                        break;
                }
            }
            if (twoHanded)
            {
                string twoHandString = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_TWO_HANDED);
                if (twoHandString != null)
                {
                    sb.Append(twoHandString).Append(addNewLine());
                }
            }
            else
            {
                string oneHandString = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_ONE_HANDED_DESC);
                if (oneHandString != null)
                {
                    sb.Append(oneHandString).Append(addNewLine());
                }
            }
        }

        int originalStat = 0;
        // Damage entries with a non-positive amount or no type name are skipped. originalStat is
        // only replaced when something is equipped, and otherwise stays 0.
        for (int i = 0; i < itemTemp.m_damageTypes.Count; i++)
        {
            DAMAGE_TYPE damageType = itemTemp.m_damageTypes[i].m_damageType;
            string damageName = m_game.getDamageTypeName(damageType);
            int damage = itemTemp.m_damageTypes[i].m_amount;
            if (damage <= 0 || damageName == null)
            {
                continue;
            }
            if (equippedItem != null)
            {
                originalStat = equippedItem.m_itemTemplate.getDamageOfType((int)damageType);
            }
            string colour = m_game.getStatTextColour(originalStat, damage);
            sb.Append(damageName).Append(" Damage: ").Append(colour).Append(damage).Append(addNewLineAndStopsColour());
        }
        // The colour arguments are in reverse order compared with damage, since a lower speed is
        // better. With nothing equipped, the baseline is 9999, and a zero speed adds no line.
        int attackSpeed = itemTemp.getAttackSpeed(); //lower is better
        originalStat = 9999;
        if (attackSpeed > 0)
        {
            if (equippedItem != null)
            {
                originalStat = equippedItem.m_itemTemplate.getAttackSpeed();
            }
            string colour = m_game.getStatTextColour(attackSpeed, originalStat);
            sb.Append("Attack Speed: ").Append(colour).Append(attackSpeed).Append(addNewLineAndStopsColour());
        }
        return sb.ToString();
    }

    private string addNewLine()
    {
        return "\n";
    }

    /// <summary>
    /// The NGUI tag "[-]" ends the colour opened earlier on the same line before the line break.
    /// </summary>
    private string addNewLineAndStopsColour()
    {
        return "[-]\n";
    }

    /// <summary>
    /// Maximum charges above 1 show the remaining charges for a found instance, or the maximum for
    /// a template. Negative maximums show an infinite-charges string. A maximum of 0 or 1, or a
    /// missing string, adds nothing.
    /// </summary>
    private string addCharges(CItemTemplate itemTemp, CItemManager itemManager, CItem theItem)
    {
        if (itemTemp.m_maxCharges > 1)
        {
            if (theItem != null)
            {
                string chargeString = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_REMAINING_CHARGES);
                if (chargeString != null)
                {
                    return chargeString + theItem.m_remainingCharges + addNewLine();
                }
            }
            else
            {
                string chargeString = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_MAX_CHARGES);
                if (chargeString != null)
                {
                    return chargeString + itemTemp.m_maxCharges + addNewLine();
                }
            }
        }
        else if (itemTemp.m_maxCharges < 0)      // -1 indicates infinite charges
        {
            if (theItem != null)
            {
                string chargeString = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_INFINITE_INV);
                if (chargeString != null)
                {
                    return chargeString + addNewLine();
                }
            }
            else
            {
                string chargeString = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_INFINITE_TEMPLATE);
                if (chargeString != null)
                {
                    return chargeString + addNewLine();
                }
            }
        }
        return string.Empty;
    }

    /// <summary>
    /// Builds the red-tagged bind, no-trade and no-sale lines, then one line per required class and
    /// one per stat, gender or level requirement, each coloured by whether the player meets it.
    /// </summary>
    private string addRestrictionStats(CItemTemplate itemTemp, CItemManager itemManager, CItem theItem)
    {
        StringBuilder sb = new StringBuilder();

        if (itemTemp.m_bindOnEquip)
        {
            // The already-bound wording needs a found instance that is bound. Otherwise the
            // will-bind wording is used, including for templates with no instance.
            if (theItem != null && theItem.m_bound)
            {
                string bindString = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_ALREADY_BOUND);
                if (bindString != null)
                {
                    sb.Append("[F00000]").Append(bindString).Append(addNewLineAndStopsColour());
                }
            }
            else
            {
                string bindString = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_WILL_BIND);
                if (bindString != null)
                {
                    sb.Append("[F00000]").Append(bindString).Append(addNewLineAndStopsColour());
                }
            }

        }
        if (itemTemp.m_noTrade)
        {
            string noTradeString = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_NO_TRADE);
            if (noTradeString != null)
            {
                sb.Append("[F00000]").Append(noTradeString).Append(addNewLineAndStopsColour());
            }
        }
        if (itemTemp.m_importantItem)
        {
            string noSaleString = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_NO_SALE);
            if (noSaleString != null)
            {
                sb.Append("[F00000]").Append(noSaleString).Append(addNewLineAndStopsColour());
            }
        }


        for (int i = 0; i < itemTemp.m_classTypes.Count; i++)
        {
            string className = m_game.m_controller.GetClassNameManager().GetClassNameForType((CLASS_TYPE)itemTemp.m_classTypes[i]);
            string colour = string.Empty;
            // The (0,1) and (1,0) argument pairs are the fixed colour choices for a met and an
            // unmet requirement, reused below.
            if ((int)m_game.GetPlayer().CharacterData.GetClassType() == itemTemp.m_classTypes[i])
            {
                colour = m_game.getStatTextColour(0, 1);
            }
            else
            {
                colour = m_game.getStatTextColour(1, 0);
            }
            sb.Append("Class required: ").Append(colour).Append(className).Append(addNewLineAndStopsColour());
        }
        for (int i = 0; i < itemTemp.m_requirementTypes.Count; i++)
        {
            int playerStat = 0;
            int requiredStat = itemTemp.m_requirementTypes[i].m_amount;
            GENDER gender = GENDER.GENDER_BOTH;
            switch (itemTemp.m_requirementTypes[i].m_requirementType)
            {
                case REQUIREMENT_TYPE.STRENGTH_REQUIREMENT:
                    playerStat = m_game.GetPlayer().CharacterData.CharacterDetails.GetStrength();
                    string colour;
                    // A met requirement always gets the met colour. An unmet one passes the
                    // required and actual values, so for example required 20 against a player's 12
                    // becomes getStatTextColour(20, 12).
                    if (playerStat >= requiredStat)
                    {
                        colour = m_game.getStatTextColour(0, 1);
                    }
                    else
                    {
                        colour = m_game.getStatTextColour(requiredStat, playerStat);
                    }
                    sb.Append("Strength Requirement: ").Append(colour).Append(requiredStat).Append(addNewLineAndStopsColour());
                    break;
                case REQUIREMENT_TYPE.DEXTERITY_REQUIREMENT:
                    playerStat = m_game.GetPlayer().CharacterData.CharacterDetails.GetDexterity();
                    string colour2;
                    if (playerStat >= requiredStat)
                    {
                        colour2 = m_game.getStatTextColour(0, 1);
                    }
                    else
                    {
                        colour2 = m_game.getStatTextColour(requiredStat, playerStat);
                    }
                    sb.Append("Dexterity Requirement: ").Append(colour2).Append(requiredStat).Append(addNewLineAndStopsColour());
                    break;
                case REQUIREMENT_TYPE.FOCUS_REQUIREMENT:
                    playerStat = m_game.GetPlayer().CharacterData.CharacterDetails.GetFocus();
                    string colour3;
                    if (playerStat >= requiredStat)
                    {
                        colour3 = m_game.getStatTextColour(0, 1);
                    }
                    else
                    {
                        colour3 = m_game.getStatTextColour(requiredStat, playerStat);
                    }
                    sb.Append("Focus Requirement: ").Append(colour3).Append(requiredStat).Append(addNewLineAndStopsColour());
                    break;
                case REQUIREMENT_TYPE.VITALITY_REQUIREMENT:
                    playerStat = m_game.GetPlayer().CharacterData.CharacterDetails.GetVitality();
                    string colour4;
                    if (playerStat >= requiredStat)
                    {
                        colour4 = m_game.getStatTextColour(0, 1);
                    }
                    else
                    {
                        colour4 = m_game.getStatTextColour(requiredStat, playerStat);
                    }
                    sb.Append("Vitality Requirement: ").Append(colour4).Append(requiredStat).Append(addNewLineAndStopsColour());
                    break;
                case REQUIREMENT_TYPE.GENDER_REQUIREMENT:
                    {
                        // A required gender of 0 adds no line. A value of 1 prints "Male only",
                        // and any other value prints "Female only". The colour depends on whether
                        // it equals the player's gender as an int.
                        if (requiredStat == 0)
                            break;
                        gender = m_game.GetPlayer().CharacterData.GetAppearance().GetGender();
                        string colour5;
                        if ((int)gender == requiredStat)
                        {
                            colour5 = m_game.getStatTextColour(0, 1);
                        }
                        else
                        {
                            colour5 = m_game.getStatTextColour(1, 0);
                        }
                        if (requiredStat == 1)
                        {
                            sb.Append(colour5).Append("Male only").Append(addNewLineAndStopsColour());
                        }
                        else
                        {
                            sb.Append(colour5).Append("Female only").Append(addNewLineAndStopsColour());
                        }
                        break;
                    }
                case REQUIREMENT_TYPE.LEVEL_REQUIREMENT:
                    playerStat = (int)m_game.GetPlayer().CharacterData.m_level;
                    string colour6;
                    if (playerStat >= requiredStat)
                    {
                        colour6 = m_game.getStatTextColour(0, 1);
                    }
                    else
                    {
                        colour6 = m_game.getStatTextColour(requiredStat, playerStat);
                    }
                    sb.Append("Level Requirement:  ").Append(colour6).Append(requiredStat).Append(addNewLineAndStopsColour());
                    break;
                default:
                    break;
            }
        }
        return sb.ToString();
    }

    private string addSlot(CItemTemplate itemTemp, CItemManager itemManager)
    {
        // A temporary CItem is built only to ask for the template's slot. Unequipable items and
        // slots outside 0 to 19 add nothing.
        CItem item = new CItem(itemTemp);
        if (item.getTemplateEquipmentSlot() != CInventory.EQUIP_SLOT.SLOT_UNEQUIPABLE)
        {
            if (((int)itemTemp.m_EquipSlot >= 0) && ((int)itemTemp.m_EquipSlot < 20))
            {
                return "Slot: " + CInventory.SLOT_NAMES[((int)itemTemp.m_EquipSlot)] + addNewLine();
            }
        }
        return string.Empty;
    }

    private string addArmourAndResistances(CItemTemplate itemTemp, CItemManager itemManager, CItem equippedItem)
    {
        // Only the armour value is written, and only when it is positive. The comparison is
        // against the equipped item's armour, or 0.
        int armour = itemTemp.getArmour();
        int originalStat = 0;
        if (armour > 0)
        {
            if (equippedItem != null)
            {
                originalStat = equippedItem.m_itemTemplate.getArmour();
            }
            string colour = m_game.getStatTextColour(originalStat, armour);
            return "Armour: " + colour + armour + addNewLineAndStopsColour();
        }
        return string.Empty;
    }

    private string addProcInfo(CItemTemplate itemTemp, CItemManager itemManager)
    {
        StringBuilder sb = new StringBuilder();
        // The proc lines need a non-negative proc skill ID, a skill that resolves, and the name
        // format string. The chance and energy lines each also need their own format string.
        if (itemTemp.m_procSkillID >= 0)
        {
            string chanceToProc = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_PROC_SKILL_NAME);
            string colourString = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_PROC_SKILL_CHANCE);

            CSkillTemplate chosenSkill = m_game.GetSkillTemplateManager().GetSkillTemplateForID(itemTemp.m_procSkillID);
            string skillName = null;
            int energyCost = 0;
            if (chosenSkill != null)
            {
                skillName = chosenSkill.m_name;
                CSkillTemplateLevelComponent skillTempLevel;
                skillTempLevel = chosenSkill.getSkillTemplateLevelComponent(itemTemp.m_procSkillLevel, false);
                if (skillTempLevel != null)
                {
                    energyCost = skillTempLevel.m_energyCost;
                }
            }
            if (chanceToProc != null && chosenSkill != null)
            {
                sb.Append(CUtilities.CreateFormattedString(chanceToProc, skillName)).Append(addNewLine());
                if (colourString != null)
                {
                    // The chance is stored as a fraction and turned into a whole percentage.
                    // Convert.ToInt32 rounds halves to even, so 0.25 becomes 25 and 0.125 becomes
                    // 12.
                    float procChance = itemTemp.m_procSkillChance * 100;
                    int intToProc = System.Convert.ToInt32(procChance);
                    string colourText = CUtilities.CreateFormattedString(colourString, intToProc);
                    sb.Append(colourText).Append(addNewLine());
                }
                if (energyCost > 0)
                {
                    string playerEnergyCost = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_PROC_ENERGY_COST);
                    if (playerEnergyCost != null)
                    {
                        sb.Append(CUtilities.CreateFormattedString(playerEnergyCost, energyCost)).Append(addNewLine());
                    }
                }
            }
        }


        // A granted equip skill adds one "gain skill" line when both its skill and its format
        // string resolve.
        if (itemTemp.m_equipSkillID >= 0)
        {
            string gainSkillString = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_GAIN_SKILL_NAME);
            CSkillTemplate chosenSkill = m_game.GetSkillTemplateManager().GetSkillTemplateForID(itemTemp.m_equipSkillID);
            string skillName = string.Empty;
            if (chosenSkill != null)
            {
                skillName = chosenSkill.m_name;
            }

            if (gainSkillString != null && chosenSkill != null)
            {
                sb.Append(CUtilities.CreateFormattedString(gainSkillString, skillName)).Append(addNewLine());
            }
        }

        return sb.ToString();
    }

    private string addWeight(CItemTemplate itemTemp, CItemManager itemManager, CItem equippedItem)
    {
        int weight = itemTemp.getWeight();
        int originalStat = 0;
        if (weight > 0)
        {
            if (equippedItem != null)
            {
                originalStat = equippedItem.m_itemTemplate.getWeight();
            }
            // The colour arguments are in reverse order, as with attack speed, with the equipped
            // weight or 0 as the other value. A non-positive weight adds no line.
            string colour = m_game.getStatTextColour(weight, originalStat);
            return "Weight: " + colour + weight + addNewLineAndStopsColour();
        }
        return string.Empty;
    }

    private string addBonusType(CItemTemplate itemTemp, CItemManager itemManager, CItem equippedItem)
    {
        StringBuilder sb = new StringBuilder();
        string bonusString = string.Empty;
        int originalStat = 0;
        // Null bonus entries are skipped. The equipped item's first bonus of the same type is the
        // comparison value, and the label comes from the template's SetStringForBonusType.
        for (int i = 0; i < itemTemp.m_bonusTypes.Count; i++)
        {
            if (itemTemp.m_bonusTypes[i] != null)
            {
                int amount = itemTemp.m_bonusTypes[i].m_amount;
                int type = (int)itemTemp.m_bonusTypes[i].m_bonusType;
                if (equippedItem != null)
                {
                    for (int j = 0; j < equippedItem.m_itemTemplate.m_bonusTypes.Count; j++)
                    {
                        if (equippedItem.m_itemTemplate.m_bonusTypes[j].m_bonusType == itemTemp.m_bonusTypes[i].m_bonusType)
                        {
                            originalStat = equippedItem.m_itemTemplate.m_bonusTypes[j].m_amount;
                            break;
                        }
                    }
                }
                string colour = m_game.getStatTextColour(originalStat, amount);
                bonusString = itemTemp.SetStringForBonusType(type);
                sb.Append(bonusString).Append(": ").Append(colour).Append(amount).Append(addNewLineAndStopsColour());
            }
        }
        return sb.ToString();
    }

    private string addPrimaryStats(CItemTemplate itemTemp, CItemManager itemManager, CItem equippedItem)
    {
        StringBuilder sb = new StringBuilder();
        // Each primary stat bonus uses its own format string filled with the colour and amount.
        // Stat types outside the four cases add nothing.
        for (int i = 0; i < itemTemp.m_primaryStatBonuses.Count; i++)
        {
            string statText = null;
            CPrimaryStatBonusType stat = itemTemp.m_primaryStatBonuses[i];
            int bonus = stat.m_amount;
            int originalStat = 0;
            if (equippedItem != null)
            {
                originalStat = equippedItem.m_itemTemplate.GetBaseAttributeModOfType((int)stat.m_statBonus);
            }
            string colour = string.Empty;
            colour = m_game.getStatTextColour(originalStat, bonus);
            switch (stat.m_statBonus)
            {
                case PRIMARY_STAT_TYPE.PRIMARY_STAT_STRENGTH:
                    statText = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_STR_MOD);
                    if (statText != null)
                    {
                        sb.Append(CUtilities.CreateFormattedColouredString(statText, colour, bonus)).Append(addNewLineAndStopsColour());
                    }
                    break;
                case PRIMARY_STAT_TYPE.PRIMARY_STAT_DEXTERITY:
                    statText = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_DEX_MOD);
                    if (statText != null)
                    {
                        sb.Append(CUtilities.CreateFormattedColouredString(statText, colour, bonus)).Append(addNewLineAndStopsColour());
                    }
                    break;
                case PRIMARY_STAT_TYPE.PRIMARY_STAT_FOCUS:
                    statText = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_FOC_MOD);
                    if (statText != null)
                    {
                        sb.Append(CUtilities.CreateFormattedColouredString(statText, colour, bonus)).Append(addNewLineAndStopsColour());
                    }
                    break;
                case PRIMARY_STAT_TYPE.PRIMARY_STAT_VITALITY:
                    statText = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_VIT_MOD);
                    if (statText != null)
                    {
                        sb.Append(CUtilities.CreateFormattedColouredString(statText, colour, bonus)).Append(addNewLineAndStopsColour());
                    }
                    break;
                default:
                    break;
            }
        }
        return sb.ToString();
    }

    private string addAbilityBonuses(CItemTemplate itemTemp, CItemManager itemManager, CItem equippedItem)
    {
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < itemTemp.m_abilityBonuses.Count; i++)
        {
            CAbilityBonusType ability = itemTemp.m_abilityBonuses[i];
            int abilityID = ability.m_ability_id;
            int bonus = ability.m_amount;
            string abilityName = m_game.m_AbilityDescManager.getDescription(abilityID);
            int originalStat = 0;
            if (equippedItem != null)
            {
                originalStat = equippedItem.m_itemTemplate.GetAbilityModOfType(abilityID);
            }
            string colour = m_game.getStatTextColour(originalStat, bonus);
            // Negative bonuses use the negative format, and zero or positive bonuses use the
            // positive one. The ability name comes from the ability description manager.
            if (bonus < 0)
            {
                string bonusString = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_ABILITY_MOD_NEG);
                if (bonusString != null)
                {
                    sb.Append(CUtilities.CreateFormattedColouredString(bonusString, colour, abilityName, bonus)).Append(addNewLineAndStopsColour());
                }
            }
            else
            {
                string bonusString = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_ABILITY_MOD_POS);
                if (bonusString != null)
                {
                    sb.Append(CUtilities.CreateFormattedColouredString(bonusString, colour, abilityName, bonus)).Append(addNewLineAndStopsColour());
                }
            }
        }
        return sb.ToString();
    }

    private string addSkillBonuses(CItemTemplate itemTemp, CItemManager itemManager, CItem equippedItem)
    {
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < itemTemp.m_skillBonuses.Count; i++)
        {
            CSkillBonusType skill = itemTemp.m_skillBonuses[i];
            int skillTemplateID = skill.m_skill_template_id;
            int bonus = skill.m_amount;
            CSkillTemplate chosenSkill = m_game.GetSkillTemplateManager().GetSkillTemplateForID(skillTemplateID);
            string skillName = null;
            if (chosenSkill != null)
            {
                skillName = chosenSkill.m_name;
            }
            int originalStat = 0;
            if (equippedItem != null)
            {
                originalStat = equippedItem.m_itemTemplate.GetSkillModOfType(skillTemplateID);
            }
            string colour = m_game.getStatTextColour(originalStat, bonus);
            // Bonuses whose skill template cannot be found are left out entirely.
            if (skillName != null)
            {
                if (bonus < 0)
                {
                    string bonusString = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_SKILL_LVL_NEG);
                    if (bonusString != null)
                    {
                        sb.Append(CUtilities.CreateFormattedColouredString(bonusString, colour, skillName, bonus)).Append(addNewLineAndStopsColour());
                    }
                }
                else
                {
                    string bonusString = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_SKILL_LVL_POS);
                    if (bonusString != null)
                    {
                        sb.Append(CUtilities.CreateFormattedColouredString(bonusString, colour, skillName, bonus)).Append(addNewLineAndStopsColour());
                    }

                }
            }

        }
        return sb.ToString();
    }

    private string addAvoidenceBonuses(CItemTemplate itemTemp, CItemManager itemManager, CItem equippedItem)
    {
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < itemTemp.m_avoidanceBonuses.Count; i++)
        {
            CAbilityBonusType avoidance = itemTemp.m_avoidanceBonuses[i];
            int abilityID = avoidance.m_ability_id;
            int bonus = avoidance.m_amount;
            // Works like the ability bonuses, but the name comes from the avoidance type text and
            // the comparison value from the equipped template's avoidance modifier.
            string abilityName = m_game.GetSkillTemplateManager().GetAvoidanceTypeText(abilityID);
            int originalStat = 0;
            if (equippedItem != null)
            {
                originalStat = equippedItem.m_itemTemplate.GetAvoidanceModOfType(abilityID);
            }
            string colour = m_game.getStatTextColour(originalStat, bonus);
            if (bonus < 0)
            {
                string bonusString = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_AVOID_MOD_NEG);
                if (bonusString != null)
                {
                    sb.Append(CUtilities.CreateFormattedColouredString(bonusString, colour, abilityName, bonus)).Append(addNewLineAndStopsColour());
                }
            }
            else
            {
                string bonusString = itemManager.GetStringForID(CItemManager.STRING_IDS.STRING_ID_AVOID_MOD_POS);
                if (bonusString != null)
                {
                    sb.Append(CUtilities.CreateFormattedColouredString(bonusString, colour, abilityName, bonus)).Append(addNewLineAndStopsColour());
                }
            }
        }
        return sb.ToString();
    }

    #region Button States
    /// <summary>
    /// Also sets Unequip to the opposite state. When setting both buttons, call showEquip first, or
    /// it will undo an earlier showUnequip.
    /// </summary>
    internal void showEquip(bool show)
    {
        CUtilities.SetActiveRecursively(m_btnEquip, show);
        CUtilities.SetActiveRecursively(m_btnUnequip, !show);
    }

    internal void showUnequip(bool show)
    {
        CUtilities.SetActiveRecursively(m_btnUnequip, show);
    }

    internal void showUse(bool show)
    {
        CUtilities.SetActiveRecursively(m_btnUse, show);
    }

    /// <summary>
    /// Sets the toggle's checked state along with its visibility. Hiding it therefore also needs
    /// the intended checked value.
    /// </summary>
    internal void showFavourite(bool show, bool isFavourited)
    {
        CUtilities.SetActiveRecursively(m_btnFavourite, show);
        m_btnFavourite.GetComponent<UIToggle>().value = isFavourited;
    }

    /// <summary>
    /// Works like showEquip. Unready is set to the opposite state, so showReady must come before
    /// showUnready.
    /// </summary>
    internal void showReady(bool show)
    {
        CUtilities.SetActiveRecursively(m_btnReady, show);
        CUtilities.SetActiveRecursively(m_btnUnready, !show);
    }

    internal void showUnready(bool show)
    {
        CUtilities.SetActiveRecursively(m_btnUnready, show);
    }

    internal void showDrop(bool show)
    {
        CUtilities.SetActiveRecursively(m_btnDrop, show);
    }

    internal void showBack(bool show)
    {
        CUtilities.SetActiveRecursively(m_btnBack, show);
    }

    internal void showSell(bool show)
    {
        CUtilities.SetActiveRecursively(m_btnSell, show);
    }

    internal void showBuy(bool show)
    {
        CUtilities.SetActiveRecursively(m_btnBuy, show);
    }

    /// <summary>
    /// Shows or hides the price label and the coin image together.
    /// </summary>
    internal void showPrice(bool show)
    {
        CUtilities.SetActiveRecursively(m_lblCoins.gameObject, show);
        CUtilities.SetActiveRecursively(m_imgCoins.gameObject, show);
    }

    #endregion

    #region Button handlers
    /// <summary>
    /// Ready shares the equip path and Unready shares the unequip path. Each action button sends
    /// the server ID and then asks the handler to close. The favourite toggle reads the state the
    /// click left it in and keeps the popup open.
    /// </summary>
    public void ButtonPressed(GameObject button)
    {
        if (button == m_btnEquip || button == m_btnReady)
        {
            m_popupHandler.equipSelectedItem(m_serverID);
            m_popupHandler.closePopup();
        }
        else if (button == m_btnUnequip || button == m_btnUnready)
        {
            m_popupHandler.unEquipSelectedItem(m_serverID);
            m_popupHandler.closePopup();
        }
        else if (button == m_btnBuy)
        {
            m_popupHandler.buySelectedItem(m_serverID);
            m_popupHandler.closePopup();
        }
        else if (button == m_btnSell)
        {
            m_popupHandler.sellSelectedItem(m_serverID);
            m_popupHandler.closePopup();
        }
        else if (button == m_btnBack)
        {
            m_popupHandler.backToPremiumPopup(m_serverID);
            m_popupHandler.closePopup();
        }
        else if (button == m_btnUse)
        {
            m_popupHandler.useSelectedItem(m_serverID);
            m_popupHandler.closePopup();
        }
        else if (button == m_btnDrop)
        {
            m_popupHandler.dropSelectedItem(m_serverID);
            m_popupHandler.closePopup();
        }
        else if (button == m_btnFavourite)
        {
            if (m_btnFavourite.GetComponent<UIToggle>().value == true)
            {
                m_popupHandler.favouriteItem(m_serverID);
            }
            else
            {
                m_popupHandler.unfavouriteItem(m_serverID);
            }
        }
    }

    /// <summary>
    /// Positive amounts are shown as plain numbers, and zero or negative amounts show "No value".
    /// Nothing happens if the coin label is missing.
    /// </summary>
    public void SetPrice(int amount)
    {
        if (m_lblCoins != null)
        {
            if (amount > 0)
            {
                m_lblCoins.text = amount.ToString();
            }
            else
            {
                m_lblCoins.text = "No value";
            }
        }
    }
    #endregion

    /// <summary>
    /// Root object whose children are the buttons this handler answers for.
    /// </summary>
    public GameObject ButtonContainingObject
    {
        get
        {
            return m_pnlPopup;
        }
    }

    /// <summary>
    /// A press only records the pointer. On release, a square of side 60 × m_uiScaling at the
    /// background's top-left corner, in screen coordinates, is checked first for closing. Otherwise
    /// the panel moves by the pointer change since the last recorded point.
    /// </summary>
    public void popupPressed(bool down)
    {

        if (!down)
        {
            GameObject background = GameObject.Find("SlicedSprite (popup)");
            Vector2 cursorPos = (Vector2)CGame.getPointerPos();

            // Half the scaled width gives the left edge. Example: width 400 at scale 1 with the
            // panel at x 0 gives -200, and a 1024-wide screen moves that to 312. Screen.width / 2
            // is integer division, so 1025 gives 512.
            float topLeft = (background.GetComponent<UISprite>().width * m_pnlPopup.transform.localScale.x) / 2;
            float topLeftX = m_pnlPopup.transform.localPosition.x - topLeft;
            float topLeftXadjusted = topLeftX + Screen.width / 2; //fix this because 0 is at the centre of screen 

            // The top edge works the same way. Example: height 300 at scale 1 with the panel at y
            // 0 gives 150, and a 768-high screen moves that to 534.
            float topLeftY = (background.GetComponent<UISprite>().height * m_pnlPopup.transform.localScale.y) / 2;
            float topLeftYadjusted = m_pnlPopup.transform.localPosition.y + topLeftY;
            float topLeftYadjusted2 = topLeftYadjusted + Screen.height / 2; //fix this because 0 is at the centre of screen 

            bool isCrossSelected = false;
			
            Rect closeButton = new Rect(topLeftXadjusted, topLeftYadjusted2, 60 * CController.m_uiScaling, -60 * CController.m_uiScaling);
            if (cursorPos.x > closeButton.xMin && cursorPos.x < closeButton.xMax && cursorPos.y < closeButton.yMin && cursorPos.y > closeButton.yMax)
            {
                isCrossSelected = true;
            }

            // The close area only closes the popup when HasClosingCross is true. Otherwise the
            // release falls through to the drag move, if dragging is allowed.
            if (isCrossSelected && m_hasClosingCross)
            {
                //close the popup
                m_popupHandler.closePopup();
            }
            else if (m_canDrag)
            {
                Vector3 change = CGame.getPointerPos() - m_cursorDown;
                m_pnlPopup.transform.localPosition = m_pnlPopup.transform.localPosition + change;
            }
        }
        else
        {
            m_cursorDown = CGame.getPointerPos();
        }
		 
    }

    /// <summary>
    /// Destroys the panel root along with the icon and buttons below it. Unity carries this out at
    /// the end of the current frame.
    /// </summary>
    internal void Destroy()
    {
        GameObject.Destroy(m_pnlPopup);
    }

    /// <summary>
    /// Each drag step applies only the movement since the last step and then stores the new pointer
    /// position. This keeps steps from adding up twice.
    /// </summary>
    public void popupDragged()
    {
        if (m_canDrag)
        {
            Vector3 change = CGame.getPointerPos() - m_cursorDown;
            m_pnlPopup.transform.localPosition = m_pnlPopup.transform.localPosition + change;
            m_cursorDown = CGame.getPointerPos();
        }
    }

    /// <summary>
    /// Applies the layer to the panel and all its children, including the icon and buttons.
    /// </summary>
    internal void setLayer(int layer)
    {
        CUtilities.SetLayerRecursively(m_pnlPopup, layer);
    }
}
