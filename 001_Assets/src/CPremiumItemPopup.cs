/*
 * Builds a popup for one premium shop item from the pnlPremiumPopup prefab and drives it for an
 * owning iPremiumItemPopupHandler, which receives the buy, view and close requests. The
 * constructor instantiates the panel, fills its title, description and icon, and caches the child
 * objects that later methods move. It also adds a warning label when the player's platinum coins
 * are below the price. ResizePopup keeps each child at a fixed offset from a chosen corner of the
 * background sprite, so it must run after the constructor has cached those children. Drag handling
 * shares m_cursorDown between popupPressed, which records it on press, and popupDragged, which
 * advances it.
 */
using System;
using UnityEngine;

/// <summary>
/// A popup used to view and buy a premium shop item
/// </summary>
internal class CPremiumItemPopup : IPopupHandler, IButtonHandler
{
    /// <summary>
    /// The order matters: the panel must be instantiated and parented before any transform.Find
    /// call, and every child lookup assumes the prefab's names and hierarchy.
    /// </summary>
    public CPremiumItemPopup(CGame game, iPremiumItemPopupHandler popupHandler, GameObject parent, CPremiumShopItem premiumItem, ShopItem shopItem, float startX, float startY, int serverID, float iconsize)
	{
        CUtilities.logDebug("popup");

        m_premiumPopupHandler = popupHandler;
        m_game = game;
        m_shopItem = shopItem;
        m_premiumItem = premiumItem;

        GameObject premiumItemPopUpPrefab = (GameObject)Resources.Load("Prefabs/pnlPremiumPopup");
        m_pnlPremiumPopup = (GameObject)UnityEngine.Object.Instantiate(premiumItemPopUpPrefab);
        m_pnlPremiumPopup.transform.parent = parent.transform;
        m_pnlPremiumPopup.transform.localPosition = new Vector3(0, 0, -50);
        CController.resizeObject(m_pnlPremiumPopup);
        m_pnlPremiumPopup.name = "pnlPremiumPopup";
        
        m_serverID = serverID;

        m_itemTemplate = premiumItem.GetItemTemplate();

        m_title = m_pnlPremiumPopup.transform.Find("lblTitle").gameObject.GetComponent<UILabel>();
        // With no item template, the title keeps whatever text the prefab already holds.
        if (m_itemTemplate != null)
        {
            m_title.text = premiumItem.GetName();
        }

        m_description = m_pnlPremiumPopup.transform.Find("pnlPopupScroller/lblDetails").gameObject.GetComponent<UILabel>();
        if (m_premiumItem != null)
        {
            m_description.text = m_premiumItem.GetDescription();
        }
        
        m_lblCoins = m_pnlPremiumPopup.transform.Find("lblCoins").gameObject.GetComponent<UILabel>();
        
        //
        // Item icon
        //
        CIcon icon;
        // A template supplies an icon image chosen by the player's gender; otherwise the
        // background sprite name is used as the image too, giving an empty icon box.
        if (m_itemTemplate != null)
        {
            icon = new CIcon(null, m_itemTemplate.getIconImage(CGame.ThePlayer.CharacterData.GetAppearance().GetGender()),
        m_pnlPremiumPopup, "inv_rightboxiconbg", -1,
        -1, serverID, ICON_TYPE.NONE, iconsize, m_description.font, false, false, null, 0.75f);
        }
        else
        {
            icon = new CIcon(null, "inv_rightboxiconbg",
        m_pnlPremiumPopup, "inv_rightboxiconbg", -1,
        -1, serverID, ICON_TYPE.NONE, iconsize, m_description.font, false, false, null, 0.75f);
        }
        // The position is local to the popup root, placing the icon left of centre and slightly in
        // front (z -0.1) so it draws over the background.
        icon.setLocalPosition(new Vector3(-120, 32, -0.1f));
        icon.setDepth(10);
        m_icon = icon;
        
        //
        // Button - Buy
        //
        m_btnBuy = m_pnlPremiumPopup.transform.Find("btnBuy").gameObject;

        //
        // Button - View Item
        //
        m_btnViewItem = m_pnlPremiumPopup.transform.Find("btnViewItem").gameObject;
        
        //
        // Coin graphic
        //
        m_imgCoins = m_pnlPremiumPopup.transform.Find("imgCoins").gameObject;
        
        //
        // Backgrounds
        //
        var imgBackground = m_pnlPremiumPopup.transform.Find("SlicedSprite (popup)").gameObject;
        m_imgBackground = imgBackground.GetComponent<UISprite>();
        m_collider = m_imgBackground.GetComponent<BoxCollider>();
        //
        // Scrollbar
        //
        m_scrollBar = m_pnlPremiumPopup.transform.Find("Scroll Bar").gameObject;

        GameObject pnlPopupScroller = CUtilities.RecursiveFind(m_pnlPremiumPopup, "pnlPopupScroller");
        if(pnlPopupScroller != null)
        {
            m_textPanel = pnlPopupScroller.GetComponent<UIPanel>();
        }
        
        //
        // Popup
        //
        m_pnlPremiumPopup.GetComponentInChildren<PopupHandler>().setPopup(this);

        // Affordability is checked once, at construction; later coin changes do not add or remove
        // the label.
        if (m_game.m_playersInvent.m_platCoins < m_premiumItem.GetPrice())
        {
            AddUnaffordableLabel();
        }

        CUtilities.SetUpButtonManager(this);
	}

    private void AddUnaffordableLabel()
    {
        // The label is made a child of the popup root, so it moves, hides and is destroyed with
        // the panel.
        m_affordLabel = new GameObject("dragPanelObject");
        m_affordLabel.name = "lblAfford";
        m_affordLabel.transform.parent = m_pnlPremiumPopup.transform;

        UILabel UILabel = (UILabel)m_affordLabel.AddComponent(typeof(UILabel));
        UILabel.width = 150;
        UILabel.maxLineCount = 1;
        UILabel.text = "You cannot afford this";
        UILabel.depth = 3;
        // Placement is relative to the background size: a 400x300 sprite puts the label at (84.2,
        // -100), right of centre and below it.
        m_affordLabel.transform.localPosition = new Vector3(m_imgBackground.width / 4.75f, -m_imgBackground.height / 3.0f, 0.0f);
        UILabel.bitmapFont = m_game.m_NumberFont;
        m_affordLabel.layer = 10;
    }

    internal void SetPopupColliderActive(bool active)
    {
        m_collider.enabled = active;
    }

    internal void show(bool show)
    {
        m_pnlPremiumPopup.SetActiveRecursively(show);
    }

    /// <summary>
    /// Corners are derived from the background's current centre and size, so repeated calls measure
    /// against the previous resize. Example: a background at (0,0) going from 400x300 to 500x400
    /// moves the bottom-right corner from (200,-150) to (250,-200). A buy button at (150,-120)
    /// keeps its (-50,30) offset and lands at (200,-170). The centre never moves, so the popup
    /// grows evenly on all sides.
    /// </summary>
    internal void ResizePopup(float newWidth, float newHeight)
    {
        Vector3 oldbasePos = m_imgBackground.transform.localPosition;
        Vector3 oldSize = new Vector3(m_imgBackground.width, m_imgBackground.height, 1.0f);

        m_initialStartPos.x = oldbasePos.x - oldSize.x * 0.5f;
        m_initialStartPos.y = oldbasePos.y + oldSize.y * 0.5f;
        m_initialStartPos.z = oldbasePos.z;
        m_initialEndPos.x = oldbasePos.x + oldSize.x * 0.5f;
        m_initialEndPos.y = oldbasePos.y - oldSize.y * 0.5f;
        m_initialEndPos.z = oldbasePos.z;

        Vector3 newbasePos = oldbasePos;
        m_startPos.x = newbasePos.x - newWidth * 0.5f;
        m_startPos.y = newbasePos.y + newHeight * 0.5f;
        m_startPos.z = newbasePos.z;
        m_endPos.x = newbasePos.x + newWidth * 0.5f;
        m_endPos.y = newbasePos.y - newHeight * 0.5f;
        m_endPos.z = newbasePos.z;

        m_imgBackground.width = (int)newWidth;
        m_imgBackground.height = (int)newHeight;

        // Buttons and the price display are anchored to the bottom-right corner.
        Reposition(m_initialEndPos, m_endPos, m_btnBuy);
        Reposition(m_initialEndPos, m_endPos, m_btnViewItem);
        Reposition(m_initialEndPos, m_endPos, m_lblCoins.gameObject);
        Reposition(m_initialEndPos, m_endPos, m_imgCoins);

        // The icon and scroll bar are anchored to the top-right corner, built from the end x and
        // the start y.
        Reposition(new Vector3(m_initialEndPos.x, m_initialStartPos.y), new Vector3(m_endPos.x, m_startPos.y), m_icon.RootObject);

        // Title and description stay at their offset from the top-left corner.
        Reposition(m_initialStartPos, m_startPos, m_title.gameObject);
        Reposition(m_initialStartPos, m_startPos, m_description.gameObject);

        Reposition(new Vector3(m_initialEndPos.x, m_initialStartPos.y), new Vector3(m_endPos.x, m_startPos.y), m_scrollBar);

        // Change default Scroll Bar sprite height;

        float oldHeight = (float)oldSize.y;
        // The scroll bar height scales with the popup: 300 to 400 gives 1.333, so a 240px bar
        // becomes 320 before the UI-scaling division.
        float resizeScaleFactor = newHeight / oldHeight;

        UIScrollBar uiScrollBar = m_scrollBar.GetComponent<UIScrollBar>();
        int oldSpriteHeight = uiScrollBar.backgroundWidget.height;

        // Height in pixels is incorrect, when using the UI in the UI test scene, but on Char selection scene its correct
        // Ergo, a scrollbar height needs to be multiplied by the uiscaling factor, so that it matches the height in other scenes
        SetHeightOfScrollBar(oldSpriteHeight * resizeScaleFactor / CController.m_uiScaling);

        // The clip panel must be resized before its clipRange is read for the description width.
        ResizePanel(m_textPanel, m_initialStartPos, m_initialEndPos, m_startPos, m_endPos);
        // The label width is the clip width divided by 0.666, e.g. a 333-wide clip gives 500.
        m_description.width = (int)Mathf.Floor(m_textPanel.clipRange.z / 0.666f);

        //because you've resized the popup/panel and changed the lenght of the text, you need to comfirm the getting of the text within the panel (within scrolling panel)

        UIScrollView uiScrollView = m_textPanel.gameObject.GetComponent<UIScrollView>();
        if (uiScrollView != null)
        {
            // Resetting snaps the scroll view back to its start so the re-wrapped text is not left
            // scrolled past its new bounds.
            uiScrollView.ResetPosition();
        }
    }

    private void SetHeightOfScrollBar(float height)
    {
        // With the correction at zero, the requested height is only truncated to an int before
        // being applied.
        float uiScalingCorrect = 0.0f;
        UIScrollBar uiScrollBar = m_scrollBar.GetComponent<UIScrollBar>();
        int spriteHeight = uiScrollBar.backgroundWidget.height;
        spriteHeight = (int)(height - uiScalingCorrect);
        // Background and foreground get the same height.
        uiScrollBar.backgroundWidget.height = spriteHeight;
        uiScrollBar.foregroundWidget.height = spriteHeight;
    }

    /// <summary>
    /// The clip range is treated as centre plus size and converted to top-left and bottom-right
    /// corners.
    /// </summary>
    private void ResizePanel(UIPanel panel, Vector3 initialStartPos, Vector3 initialEndPos, Vector3 startPos, Vector3 endPos)
    {
        Vector4 curRegion = panel.clipRange;

        Vector3 curCenterPos = new Vector3(curRegion.x, curRegion.y, 0);
        Vector3 curSize = new Vector3(curRegion.z, curRegion.w, 0);

        Vector3 curStartPos;
        curStartPos.x = curCenterPos.x - curSize.x * 0.5f;
        curStartPos.y = curCenterPos.y + curSize.y * 0.5f;
        curStartPos.z = curCenterPos.z;
        Vector3 curEndPos;
        curEndPos.x = curCenterPos.x + curSize.x * 0.5f;
        curEndPos.y = curCenterPos.y - curSize.y * 0.5f;
        curEndPos.z = curCenterPos.z;

        // Both changes come out as old size minus new size, because the y corners give negative
        // spans. For 400x300 to 500x400 each change is -100, so a 300x200 clip becomes 400x300.
        float widthChange = (initialEndPos.x - initialStartPos.x) - (endPos.x - startPos.x);
        float heightChange = (endPos.y - startPos.y) - (initialEndPos.y - initialStartPos.y);

        Vector3 newSize = new Vector3(curSize.x - widthChange, curSize.y -heightChange, 0);

        Vector3 newStartPos = curStartPos;

        Vector3 newCenterPos = curCenterPos;
        // Only x is recomputed, keeping the clip's left edge fixed; y keeps its centre, so height
        // grows evenly up and down.
        newCenterPos.x = newStartPos.x + newSize.x / 2;

        panel.clipRange = new Vector4(newCenterPos.x, newCenterPos.y, newSize.x, newSize.y);
    }

    private void Reposition(Vector3 oldbasePos, Vector3 newbasePos, GameObject go)
    {
        // The object's offset from the old corner is reapplied to the new corner; z is left
        // unchanged.
        Vector3 curPos = go.transform.localPosition;
        Vector3 offsetPos = new Vector3(0, 0, 0);

        offsetPos.x = oldbasePos.x - curPos.x;
        offsetPos.y = oldbasePos.y - curPos.y;

        Vector3 pos = curPos;
        pos.x = newbasePos.x - offsetPos.x;
        pos.y = newbasePos.y - offsetPos.y;

        go.transform.localPosition = pos;
    }

	private void Start ()
    {
	}
	
	private void Update ()
    {
	}

    internal CPremiumShopItem GetPremiumShopItem()
    {
        return m_premiumItem;
    }

    internal ShopItem GetShopItem()
    {
        return m_shopItem;
    }

    internal void showViewItem(bool show)
    {
        CUtilities.SetActiveRecursively(m_btnViewItem, show);
    }

    internal void showBuy(bool show)
    {
        CUtilities.SetActiveRecursively(m_btnBuy, show);
    }

    internal void showPrice(bool show)
    {
        CUtilities.SetActiveRecursively(m_lblCoins.gameObject, show);
        CUtilities.SetActiveRecursively(m_imgCoins.gameObject, show);
    }

    public void SetPrice(int amount)
    {
        if (m_lblCoins != null)
        {
            m_lblCoins.text = amount.ToString();
        }
    }

    public void popupPressed(bool down)
    {
        if (!down)
        {
            // GameObject.Find matches by name across the whole scene, so this is whichever active
            // object named "SlicedSprite (popup)" it finds first.
            GameObject obj = GameObject.Find("SlicedSprite (popup)");

            //extra 50 on x and 50 on y as a border
            float x = CGame.getPointerPos().x + (obj.transform.localScale.x - Screen.width) / 2 - m_pnlPremiumPopup.transform.localPosition.x;
            // The pointer is converted to a position measured from the sprite using its
            // localScale, the screen size and the popup's offset; y is flipped so it counts from
            // the top.
            float y = obj.transform.localScale.y - (CGame.getPointerPos().y + (obj.transform.localScale.y - Screen.height) / 2 - m_pnlPremiumPopup.transform.localPosition.y);

            // A release inside the 50x50 corner zone closes the popup when m_hasClosingCross is
            // set; any other release applies the remaining drag.
            if (x < 50 && y < 50 && m_hasClosingCross)
            {
                m_premiumPopupHandler.closePremiumPopup();
            }
            else
            {
                if (m_canDrag)
                {
                    // m_cursorDown has already been advanced by popupDragged, so only the movement
                    // since the last drag event is added here.
                    Vector3 delta = CGame.getPointerPos() - m_cursorDown;

                    m_pnlPremiumPopup.transform.localPosition += delta;
                }
            }
        }
        else
        {
            // Pressing records the pointer as the drag origin.
            m_cursorDown = CGame.getPointerPos();
        }
    }

    internal void Destroy()
    {
        // Destroying the root also removes its children, including the unaffordable label.
        GameObject.Destroy(m_pnlPremiumPopup);
    }

    public void popupDragged()
    {
        if (m_canDrag)
        {
            Vector3 delta = CGame.getPointerPos() - m_cursorDown;

            m_pnlPremiumPopup.transform.localPosition += delta;
            // Advancing the origin after each move makes every drag event apply only its
            // incremental delta.
            m_cursorDown = CGame.getPointerPos();
        }
    }

    internal void setLayer(int layer)
    {
        CUtilities.SetLayerRecursively(m_pnlPremiumPopup, layer);
    }

    /// <summary>
    /// This is the popup root created in the constructor.
    /// </summary>
    public GameObject ButtonContainingObject
    {
        get
        {
            return m_pnlPremiumPopup;
        }
    }

    /// <summary>
    /// Buttons are matched by object identity against the cached children; any other object is
    /// ignored.
    /// </summary>
    public void ButtonPressed(GameObject button)
    {
        if (button == m_btnBuy)
        {
            // The purchase request goes out before the close request, both using the server ID
            // given to the constructor.
            m_premiumPopupHandler.buySelectedPremiumItem(m_serverID);
            m_premiumPopupHandler.closePremiumPopup();
        }
        else if (button == m_btnViewItem)
        {
            m_premiumPopupHandler.viewItem(m_serverID);
        }
    }

    protected int m_serverID;

    protected CItemTemplate m_itemTemplate;
    protected CPremiumShopItem m_premiumItem;
    protected ShopItem m_shopItem;
    protected CGame m_game;

    protected float m_startX;
    protected float m_startY;
    protected float m_contentX;

    protected float m_additionalHeight;
    protected int m_maxHeight;
    protected int m_minHeight;

    /// <summary>
    /// These hold the corners from the last ResizePopup call: initial ones from the size before it,
    /// the others from the requested size.
    /// </summary>
    private Vector3 m_initialStartPos;
    private Vector3 m_initialEndPos;
    private Vector3 m_startPos;
    private Vector3 m_endPos;

    protected GameObject m_btnViewItem;
    protected GameObject m_btnBuy;
    protected UILabel m_title;
    protected UILabel m_description;
    protected UILabel m_lblCoins;
    protected GameObject m_affordLabel;
    protected GameObject m_imgCoins;
    protected GameObject m_pnlPremiumPopup;
    
    protected UISprite m_imgBackground;
    protected GameObject m_scrollBar;

    /// <summary>
    /// This is the pointer position from the last press or drag step.
    /// </summary>
    protected Vector3 m_cursorDown;

    protected iPremiumItemPopupHandler m_premiumPopupHandler;
    /// <summary>
    /// Both flags start true.
    /// </summary>
    protected bool m_hasClosingCross = true;
    protected bool m_canDrag = true;

    protected UIPanel m_textPanel;
    protected BoxCollider m_collider;
    private CIcon m_icon;
}
