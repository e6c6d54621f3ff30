/*
 * Runs the shop screen. Awake finds the scene's panels, sizes the two grids to the screen, asks
 * the server for the current shop's stock and builds the inventory grid. layout later refreshes
 * the coin labels, rebuilds the inventory icons and, through a coroutine, the shop rows. Inventory
 * icons sit in a column grid filtered by equipment slot, while shop rows are pooled ShopItem
 * objects reused by index. Press, drag and release events from both panels meet in IconUp, which
 * hit-tests the dropped icon against the panel clip regions to choose a sale, a purchase or a slot
 * swap, each of which passes through item popups, number boxes or confirm popups before a request
 * reaches the shop network handler.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

/*
 * PURPOSE:
 * This script handles the shop page:
 * 
 * shows the shop stock and the player's inventory
 * lets the player buy and sell items by dragging them or through the item popup
 * quits the shop page on the press of a button.
 * 
 */
internal class ShopPage : MonoBehaviour, IImportantItemPopupHandler, iItemPopupHandler, INumBoxOwner, IButtonHandler, IIconProcessor
{
    private Camera m_shopCamera;

    private UIPanel m_pnlInventory;
    private UIPanel m_pnlMain;
    private UIPanel m_pnlShop;
    private UIPanel m_pnlDragItemLayer;
    private UIPanel m_pnlShopScroller;

    private UILabel m_lblPlat;
    private UILabel m_lblGold;

    private GameObject m_btnBack;

    private GameObject m_chkArmour;
    private GameObject m_chkWeapon;
    private GameObject m_chkOther;

    private GameObject m_objInvButtonContainer;
    private GameObject m_objLblGold;
    private GameObject m_objLblPlat;
    private GameObject m_objScrollInvent;
    private GameObject m_objShopInvent;

    /// <summary>
    /// Inventory icon currently lifted by the pointer; IconPressed sets it, and it is cleared at
    /// the end of IconUp or after CheckDragInv places it in the grid.
    /// </summary>
    private CIcon m_draggingIcon;
    /// <summary>
    /// Temporary icon created when a shop row is dragged sideways; its index is -1, which IconUp
    /// uses to tell a purchase from a sale, and ShopPressed destroys it on release.
    /// </summary>
    private CIcon m_dragShopIcon;
    /// <summary>
    /// Panel the lifted icon came from; while it is non-null the next IconDragged call moves
    /// nothing and clears it.
    /// </summary>
    private UIPanel m_dragIconOldPanel;
    /// <summary>
    /// Icons of the inventory grid in slot order, padding slots included, so an icon's m_index is
    /// its position in this list.
    /// </summary>
    private List<CIcon> m_inventoryIcons = new List<CIcon>();

    private UI_NumBox m_sellNumbox;
    private UI_NumBox m_buyNumbox;

    private CItemPopup m_itemPopup;
    /// <summary>
    /// Where the next item popup opens; closePopup stores the last popup's position here so a
    /// reopened popup appears where the previous one was left.
    /// </summary>
    private Vector3 m_itemPopupPosition = new Vector3(0, 0, 0);

    private GameObject m_btnSort;
    private GameObject m_sortInventoryPopupObj;
    private SortInventoryPopup m_sortInventoryPopup;
    private CInventory m_filteredInventory = new CInventory();
    private bool m_bFiltered = false; //Used to determine if displayed inventory is filtered. Needed for refresh inventory calls

    //icon vars
    private Material m_iconBackground;
    private CGame m_game;
    private NetworkManager m_networkManager;
    private FILTER_TYPE m_currentInventFilter;
    private GameObject m_shopItemTemplate;
    private CInventory m_bagInventory;
    private GENDER m_currentGender;
    private UIFont m_iconFont;
    /// <summary>
    /// Captured in Awake; ShopDragged divides scroll deltas by its height.
    /// </summary>
    private Vector2 m_screenSize = new Vector2(1, 1);
    private Texture2DAtlasManager m_iconAtlasManager = new Texture2DAtlasManager();
    private UIScrollBar m_scrollInventory;
    private UIScrollBar m_scrollShop;
    int m_scrollbarHeight;
    /// <summary>
    /// False when all shop rows together are shorter than the visible clip height (set in
    /// DisplayShopStock); restrictPanel then freezes the shop scroll view.
    /// </summary>
    bool m_dragEnabled = true;

    /// <summary>
    /// Starts at 3; Resize raises it to 4 when one more column fits, and nothing here lowers it
    /// again.
    /// </summary>
    private int m_numColumns = 3;
    /// <summary>
    /// Draw origins and box sizes are in pixels; Resize overwrites the start positions and the
    /// scaled separation from the screen size and CController.m_uiScaling.
    /// </summary>
    private float INVENTORY_DRAW_STARTX = 510;
    private float INVENTORY_DRAW_STARTY = 170;
    private float BOX_SIZE = 48;
    private float BOX_SEPARATION = 12;
    /// <summary>
    /// Distance between neighbouring slot centres after scaling, (48 + 12) * scale: 60 at scale 1,
    /// 90 at scale 1.5.
    /// </summary>
    private float SCALED_BOX_SEPARATION = 1;
    private float BANK_DRAW_STARTX = 490;
    private float BANK_DRAW_STARTY = 190;
    private float m_iconDepth = -2;

    /// <summary>
    /// Absolute drag distance summed on each axis since the last press on a shop row; ShopDragged
    /// compares it with the two thresholds below to choose between dragging an item out and
    /// scrolling.
    /// </summary>
    private Vector2 m_totalDrag = new Vector2(0, 0);
    private float m_dragThresholdX = 15;
    private float m_dragThresholdY = 30;

    private float m_shopBaseWidth = 214f;

    private List<ShopItem> m_shopItemObjects = new List<ShopItem>();
    private ShopItem m_selectedShopItem;
    /// <summary>
    /// Set once the current shop gesture has been classified as an item drag or a scroll, so the
    /// thresholds are not checked again; it also makes the click that ends the gesture be ignored
    /// by ShopItemPressed.
    /// </summary>
    private bool m_dragging = false;
    /// <summary>
    /// True until the first Update; until then RefreshInventory and DisplayShopStock keep the
    /// current scroll position and skip refitting colliders.
    /// </summary>
    private bool m_bFirstUpdate = true;

    private ImportantItemPopup m_importantPop;

    //Loading screen stuff
    private GameObject m_objLoading;
    private UILabel m_lblLoading;

    /// <summary>
    /// Setup runs in a fixed order: scene lookups, atlas and sizing, binding to the game and
    /// requesting stock, then cloning the number boxes and the sort popup.
    /// </summary>
    void Awake()
    {
        // Every reference below is found by child name under this object, so renaming an object in
        // the scene breaks this setup.
        m_shopCamera = CUtilities.RecursiveFind(gameObject, "ShopCamera").GetComponent<Camera>();

        GameObject panelObj;
        panelObj = CUtilities.RecursiveFind(gameObject, "pnlInventory");
        m_pnlInventory = panelObj.GetComponent<UIPanel>();
        panelObj = CUtilities.RecursiveFind(gameObject, "pnlMain");
        m_pnlMain = panelObj.GetComponent<UIPanel>();
        panelObj = CUtilities.RecursiveFind(gameObject, "pnlShop");
        m_pnlShop = panelObj.GetComponent<UIPanel>();
        panelObj = CUtilities.RecursiveFind(gameObject, "pnlDragItemLayer");
        m_pnlDragItemLayer = panelObj.GetComponent<UIPanel>();

        m_btnBack = CUtilities.RecursiveFind(gameObject, "btnQuit");

        m_chkArmour = CUtilities.RecursiveFind(gameObject, "chkArmour");
        m_chkWeapon = CUtilities.RecursiveFind(gameObject, "chkWeapons");
        m_chkOther = CUtilities.RecursiveFind(gameObject, "chkOther");

        GameObject scrollObj;
        scrollObj = CUtilities.RecursiveFind(gameObject, "scrollInvent");
        m_scrollInventory = scrollObj.GetComponent<UIScrollBar>();
        scrollObj = CUtilities.RecursiveFind(gameObject, "scrollShop");
        m_scrollShop = scrollObj.GetComponent<UIScrollBar>();

        panelObj = CUtilities.RecursiveFind(gameObject, "lblPlat");
        m_lblPlat = panelObj.GetComponent<UILabel>();
        panelObj = CUtilities.RecursiveFind(gameObject, "lblGold");
        m_lblGold = panelObj.GetComponent<UILabel>();

        m_objInvButtonContainer = CUtilities.RecursiveFind(gameObject, "objInvButtonContainer");
        m_objLblGold = CUtilities.RecursiveFind(gameObject, "objLblGold");
        m_objLblPlat = CUtilities.RecursiveFind(gameObject, "objLblPlat");
        m_objScrollInvent = CUtilities.RecursiveFind(gameObject, "objScrollInvent");
        m_objShopInvent = CUtilities.RecursiveFind(gameObject, "objShopInvent");


        m_btnSort = CUtilities.RecursiveFind(gameObject, "btnSort");
        // The sort toggle starts off; Update turns it off again whenever the sort popup closes.
        m_btnSort.GetComponent<UIToggle>().value = false;

        // Prefab cloned for each shop row when the pool in m_shopItemObjects is shorter than the
        // stock.
        m_shopItemTemplate = (GameObject)Resources.Load("Prefabs/objShopItem");

        //Initialise loading screen obj and reference to the label texture
        m_objLoading = CUtilities.RecursiveFind(gameObject, "LoadingContainer");
        m_lblLoading = m_objLoading.GetComponentInChildren<UILabel>();

        m_screenSize.x = Screen.width;
        m_screenSize.y = Screen.height;

        // m_game is still unassigned here, so FillAtlasManager returns at its null check, and the
        // RefreshInventory inside setInventoryFilter also returns early; only the toggles and the
        // filter value are set at this point.
        FillAtlasManager();

        Resize();


        // set up based on current game value
        setInventoryFilter(FILTER_TYPE.ARMOUR);

        // Any exception while locating the game controller or the player is logged and swallowed;
        // m_game may then stay null, and the shop request and inventory build below are skipped.
        try
        {

            m_game = GameObject.Find("GameController").GetComponent<CGame>();
            m_game.m_UI_Shop = this;
            m_bagInventory = m_game.m_playersInvent;
            m_networkManager = m_game.m_controller.m_networkManager;

            // Gender chooses which icon image each template returns; without a player it keeps the
            // enum's default value.
            CPlayableCharacter player = m_game.GetPlayer();
            if (player != null)
            {
                m_currentGender = player.CharacterData.GetAppearance().GetGender();
            }

            m_iconFont = m_game.m_NumberFont;


        }
        catch (Exception e) { CUtilities.logDebug(e.Message + e.StackTrace); }

        m_shopItemObjects = new List<ShopItem>();

        if (m_game != null)
        {
            // Only the stock request is sent here; the shop rows are built by RefreshShopStock,
            // which is reached through layout.
            m_networkManager.ShopNetworkHandler.SendShopRequest(m_game.CurrentShopData);
            RefreshInventory();
        }

        CUtilities.SetUpButtonManager(this);

        // initialise number boxes
        GameObject numBoxObj = (GameObject)Resources.Load("Prefabs/pnlNumBox");
        GameObject numBoxGameObj = (GameObject)Instantiate(numBoxObj);
        m_sellNumbox = numBoxGameObj.GetComponent<UI_NumBox>();
        if (m_pnlMain != null)
        {
            m_sellNumbox.transform.parent = m_pnlMain.transform;
        }
        m_sellNumbox.transform.localPosition = new Vector3(0, 0, -50);
        m_sellNumbox.transform.localScale = new Vector3(1, 1, 1);
        m_sellNumbox.name = "pnlNumBox";
        m_sellNumbox.SetUp(this);

        numBoxGameObj = (GameObject)Instantiate(numBoxObj);
        m_buyNumbox = numBoxGameObj.GetComponent<UI_NumBox>();
        if (m_pnlMain != null)
        {
            m_buyNumbox.transform.parent = m_pnlMain.transform;
        }
        m_buyNumbox.transform.localPosition = new Vector3(0, 0, -50);
        m_buyNumbox.transform.localScale = new Vector3(1, 1, 1);
        m_buyNumbox.name = "pnlNumBox";
        m_buyNumbox.SetUp(this);

        // The sort popup starts hidden; Update polls its flags each frame to learn when it has
        // closed.
        GameObject sortInventoryPopupPrefab = (GameObject)Resources.Load("prefabs/pnlSortInventoryPopup");
        m_sortInventoryPopupObj = (GameObject)Instantiate(sortInventoryPopupPrefab);
        m_sortInventoryPopupObj.transform.parent = m_pnlMain.transform;
        m_sortInventoryPopupObj.transform.localScale = new Vector3(1, 1, 1);
        m_sortInventoryPopupObj.SetActive(false);
        m_sortInventoryPopup = m_sortInventoryPopupObj.GetComponent<SortInventoryPopup>();
    }

    private void EnableCameras()
    {
        m_shopCamera.enabled = true;
    }

    /// <summary>
    /// Queues an icon texture for every shop item and every item in the player's full inventory,
    /// not the filtered one, then builds the atlas list with the unlit transparent shader; items
    /// without a template are logged and skipped.
    /// </summary>
    void FillAtlasManager()
    {
        if (m_game == null)
            return;

        List<string> texturesForAtlas = new List<string>();

        List<CItem> itemList = m_game.CurrentShopData.ShopItems;
        for (int i = 0; i < itemList.Count; i++)
        {
            CItem item = itemList[i];
            CItemTemplate itemTemplate = item.m_itemTemplate;
            if (itemTemplate == null)
            {
                CUtilities.logDebug("can't find template " + item.m_ServerInventoryID);
                continue;
            }

            texturesForAtlas.Add(item.m_itemTemplate.getIconImage(m_currentGender));
        }

        for (int i = 0; i < m_game.m_playersInvent.m_InventoryItems.Count; i++)
        {
            CItem item = m_game.m_playersInvent.m_InventoryItems[i];
            CItemTemplate itemTemplate = item.m_itemTemplate;
            if (itemTemplate == null)
            {
                CUtilities.logDebug("can't find template " + item.m_ServerInventoryID);
                continue;
            }

            texturesForAtlas.Add(item.m_itemTemplate.getIconImage(m_currentGender));
        }

        for (int i = 0; i < texturesForAtlas.Count; i++)
        {
            // Icon names are resource paths under Icons/, the same folder BackgroundMaterial loads
            // from.
            m_iconAtlasManager.AddTextureNameToLoadList("Icons/" + texturesForAtlas[i]);
        }

        m_iconAtlasManager.BuildAtlasList("Unlit/Transparent Colored");
    }


    /// <summary>
    /// Lays out both grids from the screen size: it rescales the fixed objects, then computes each
    /// panel's clip rectangle in coordinates centred on the screen with y up, starting from
    /// positions measured from the top-left corner.
    /// </summary>
    private void Resize()
    {

        CController.resizeObject(m_objLoading);
        CController.resizeObject(m_objInvButtonContainer);
        CController.resizeObject(m_objLblGold);
        CController.resizeObject(m_objLblPlat);
        CController.resizeObject(m_objScrollInvent);
        CController.resizeObject(m_objShopInvent);
        CController.resizeObject(m_btnBack);

        // do inventory
        SCALED_BOX_SEPARATION = (BOX_SIZE + BOX_SEPARATION) * CController.m_uiScaling;
        // Example at 1000x600 with scale 1: SCALED_BOX_SEPARATION is 60 and the inventory grid
        // starts at x = 600 + 30 = 630.
        INVENTORY_DRAW_STARTX = 0.6f * Screen.width + SCALED_BOX_SEPARATION / 2;


        // In that example three columns end at 630 + 180 = 810, leaving 190 pixels, more than one
        // slot, so a fourth column is used.
        if (Screen.width - (INVENTORY_DRAW_STARTX + m_numColumns * SCALED_BOX_SEPARATION) > SCALED_BOX_SEPARATION)
        {
            m_numColumns = 4;
        }
        // Continuing the example: start y = 132 + 30 = 162, panel width = 3 * 60 + 48 = 228,
        // height = 600 - 162 + 24 - 72 = 390, which puts the clip centre at (220, -33).
        INVENTORY_DRAW_STARTY = 0.22f * Screen.height + SCALED_BOX_SEPARATION / 2;
        float invpanelwidth = (m_numColumns - 1) * SCALED_BOX_SEPARATION + (BOX_SIZE * CController.m_uiScaling);
        float invpanelheight = Screen.height - INVENTORY_DRAW_STARTY + (BOX_SIZE * CController.m_uiScaling) / 2 - 0.12f * Screen.height;
        float invpanelPosX = INVENTORY_DRAW_STARTX - Screen.width / 2 + invpanelwidth / 2 - (BOX_SIZE * CController.m_uiScaling) / 2;
        float invpanelPosY = Screen.height / 2 - INVENTORY_DRAW_STARTY - invpanelheight / 2 + (BOX_SIZE * CController.m_uiScaling) / 2;
        m_pnlInventory.GetComponent<UIPanel>().clipRange = new Vector4(invpanelPosX, invpanelPosY, invpanelwidth, invpanelheight);

        // The scroll bar is sized in unscaled units, so the pixel height is divided by the UI
        // scale.
        SetHeightOfInvScrollBar(invpanelheight / CController.m_uiScaling);


        // do shop
        BANK_DRAW_STARTX = 0.01f * Screen.width + SCALED_BOX_SEPARATION / 2;
        BANK_DRAW_STARTY = 0.12f * Screen.height + SCALED_BOX_SEPARATION / 2;
        float shoppanelwidth = Screen.width * 0.45f;
        float shoppanelheight = Screen.height - BANK_DRAW_STARTY + (BOX_SIZE * CController.m_uiScaling) / 2 - 0.03f * Screen.height;
        float shoppanelPosX = BANK_DRAW_STARTX - Screen.width / 2 + shoppanelwidth / 2 - (BOX_SIZE * CController.m_uiScaling) / 2;
        float shoppanelPosY = Screen.height / 2 - BANK_DRAW_STARTY - shoppanelheight / 2 + (BOX_SIZE * CController.m_uiScaling) / 2;
        m_pnlShop.clipRange = new Vector4(shoppanelPosX, shoppanelPosY, shoppanelwidth, shoppanelheight);
        // The collider's x/y centre and size are matched to the clip rectangle while its z values
        // are kept; DisplayShopStock later refits it to the content bounds.
        BoxCollider shopBoxCollider = m_pnlShop.GetComponent<BoxCollider>();
        if (shopBoxCollider != null)
        {
            shopBoxCollider.center = new Vector3(shoppanelPosX, shoppanelPosY, shopBoxCollider.center.z);
            shopBoxCollider.size = new Vector3(shoppanelwidth, shoppanelheight, shopBoxCollider.size.z);
        }

        //this sets where the shopitems width should be. Done it this way as the shopitem is a button so it is loaded into a pnlCollider.
        m_shopBaseWidth = shoppanelwidth / CController.m_uiScaling;

        SetHeightOfShopScrollBar(shoppanelheight / CController.m_uiScaling);
    }

    /// <summary>
    /// Resizes the decorative backing sprite to the given height and the scroll bar's own
    /// background and foreground to that height minus the gap the two already had. Example: sprite
    /// 400 and background 380 give a gap of 20, so a new height of 390 sets the sprite to 390 and
    /// the bar to 370. Only the y of the copied localScale vectors is used, as a holder for the new
    /// height, and heights are truncated to int.
    /// </summary>
    private void SetHeightOfShopScrollBar(float height)
    {
        GameObject shopScrollGraphic = CUtilities.RecursiveFind(m_objShopInvent, "imgScrollShopBack");
        UISprite shopScrollSprite = (UISprite)shopScrollGraphic.GetComponent<UISprite>();
        float difference = 0;
        if (shopScrollSprite != null)
        {
            Vector3 newScrollSize = shopScrollSprite.transform.localScale;
            newScrollSize.y = height;
            difference = shopScrollSprite.height - m_scrollShop.backgroundWidget.height;
            shopScrollSprite.height = (int)newScrollSize.y;
        }
        Vector3 newScaleInv = m_scrollShop.backgroundWidget.transform.localScale;
        newScaleInv.y = height - difference;
        m_scrollShop.backgroundWidget.height = (int)newScaleInv.y;
        m_scrollShop.foregroundWidget.height = (int)newScaleInv.y;
    }

    /// <summary>
    /// Same calculation as SetHeightOfShopScrollBar, applied to the inventory scroll bar and its
    /// backing sprite.
    /// </summary>
    private void SetHeightOfInvScrollBar(float height)
    {
        GameObject invScrollGraphic = CUtilities.RecursiveFind(m_objScrollInvent, "imgScrollInventBack");
        UISprite invScrollSprite = (UISprite)invScrollGraphic.GetComponent<UISprite>();
        float difference = 0;
        if (invScrollSprite != null)
        {
            Vector3 newScrollSize = invScrollSprite.transform.localScale;
            newScrollSize.y = height;
            difference = invScrollSprite.height - m_scrollInventory.backgroundWidget.height;
            invScrollSprite.height = (int)newScrollSize.y;
        }
        Vector3 newScaleInv = m_scrollInventory.backgroundWidget.transform.localScale;
        newScaleInv.y = height - difference;
        m_scrollInventory.backgroundWidget.height = (int)newScaleInv.y;
        m_scrollInventory.foregroundWidget.height = (int)newScaleInv.y;
    }


    // Update is called once per frame
    void Update()
    {
        // First frame only: scroll the shop to its start, enable the shop camera and report the
        // screen as loaded; clearing the flag also lets later refreshes reset scroll views and
        // refit colliders.
        if (m_bFirstUpdate)
        {
            m_pnlShop.GetComponent<UIScrollView>().ResetPosition();
            m_bFirstUpdate = false;

            EnableCameras();
            m_game.screenFinishedLoading(CGame.GameScreen.Shop);
        }

        // check sort inventory button
        if (m_sortInventoryPopupObj.active && m_sortInventoryPopup.PopupNeedsClosed)
        {
            // The popup reports its result through flags: a returned inventory turns filtering on
            // and shows it, otherwise filtering is dropped and the full inventory is shown again.
            // The flags and the sort toggle are then reset and the popup hidden, so this block
            // runs once for each close.
            if (m_sortInventoryPopup.InventoryNeedsReturned)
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

            m_btnSort.GetComponent<UIToggle>().value = false;
            m_sortInventoryPopupObj.SetActive(false);
            m_sortInventoryPopup.PopupNeedsClosed = false;
        }

        // Shop scrolling is frozen while a shop item is being dragged out.
        if (m_dragShopIcon != null)
        {
            restrictPanel(true);
        }
        else
        {
            restrictPanel(false);
        }
    }

    /// <summary>
    /// Freezes the shop scroll view by switching it to custom movement with a zero vector when
    /// asked or when dragging is disabled; otherwise it sets the custom vector to vertical only and
    /// leaves the movement mode as it is.
    /// </summary>
    private void restrictPanel(bool restrict)
    {
        UIScrollView scrollView = m_pnlShop.GetComponent<UIScrollView>();
        if (restrict || !m_dragEnabled)
        {
            scrollView.movement = UIScrollView.Movement.Custom;
            scrollView.customMovement.x = 0f;
            scrollView.customMovement.y = 0f;
        }
        else
        {
            scrollView.customMovement.x = 0f;
            scrollView.customMovement.y = 1f;
        }
    }

    /// <summary>
    /// Fills the inventory grid with 30 empty placeholder slots at a fixed UI scale of 1.5, which
    /// it writes to the global CController.m_uiScaling that every size in this class reads. Slot i
    /// sits at column i % columns and row i / columns, so with 3 columns slot 7 is column 1, row 2.
    /// </summary>
    private void LoadDefaultInvent()
    {



        CController.m_uiScaling = 1.5f;
        SCALED_BOX_SEPARATION = (BOX_SIZE + BOX_SEPARATION) * CController.m_uiScaling;
        // do shop
        for (int i = 0; i < 30; i++)
        {
            CIcon invenIcon = new CIcon(this, "inv_rightboxiconbg", m_pnlInventory.gameObject, "inv_rightboxiconbg", i, 1, -1, ICON_TYPE.NONE,
                                        BOX_SIZE * CController.m_uiScaling, m_iconFont, true, false, null, 0.75f);
            Vector3 newPos = new Vector3(INVENTORY_DRAW_STARTX + (i % m_numColumns) * SCALED_BOX_SEPARATION, INVENTORY_DRAW_STARTY + (i / m_numColumns) * SCALED_BOX_SEPARATION, m_iconDepth);
            invenIcon.setPosition(newPos);
            CUtilities.logDebug("i = " + i + "      :     newPos = " + newPos.ToString("F"));
            m_inventoryIcons.Add(invenIcon);
        }
    }

    /// <summary>
    /// Builds 20 sample shop rows with fixed text and price, stacked 70 scaled units apart from
    /// (10, 10), with the same event wiring as CreateShopObjects, then rescrolls the shop and fits
    /// its collider to the content bounds.
    /// </summary>
    private void LoadDefaultStock()
    {
        int numStoreItems = 20;
        Vector3 imagePos = new Vector3(10, 10, -1);
        imagePos *= CController.m_uiScaling;
        float itemHeight = 70f * CController.m_uiScaling;
        for (int i = 0; i < numStoreItems; i++)
        {
            GameObject itemtemplate = (GameObject)Resources.Load("Prefabs/objShopItem");

            GameObject itemGameObj = (GameObject)Instantiate(itemtemplate);
            ShopItem newItem = itemGameObj.GetComponent<ShopItem>();
            if (m_pnlShop != null)
            {
                newItem.transform.parent = m_pnlShop.transform;
            }
            newItem.SetPos(new Vector3(imagePos.x, imagePos.y + (i * itemHeight), imagePos.z));
            newItem.transform.localScale = new Vector3(1, 1, 1);

            // testing icon definition

            newItem.SetData("blue_glowstone", i + "new Name to test this is working", 5678, this);
            // Events come either from the row's background toggle through UIEventListener or, when
            // the row has none, through the ShopItem's own delegate fields.
            if (newItem.m_chkItemBack != null && newItem.m_chkItemBack.gameObject != null)
            {
                UIEventListener.Get(newItem.m_chkItemBack.gameObject).onDrag += ShopDragged;
                UIEventListener.Get(newItem.m_chkItemBack.gameObject).onPress += ShopPressed;
                UIEventListener.Get(newItem.m_chkItemBack.gameObject).onClick += ShopItemPressed;
            }
            else
            {
                newItem.DragFunction = ShopDragged;
                newItem.ClickFunction = ShopItemPressed;
                newItem.PressFunction = ShopPressed;
            }

            newItem.gameObject.layer = m_pnlShop.gameObject.layer;
            CController.resizeObject(newItem.gameObject);
            m_shopItemObjects.Add(newItem);
        }

        //Reset the shop scroll bar
        UIScrollView shopScrollView = m_pnlShop.GetComponent<UIScrollView>();
        if(shopScrollView != null)
        {
            shopScrollView.ResetPosition();
        }
        BoxCollider shopBoxCollider = m_pnlShop.GetComponent<BoxCollider>();
        if (shopBoxCollider != null && shopScrollView != null)
        {
            Bounds shopBounds = shopScrollView.bounds;
            Vector3 shopCenter = shopBounds.center;
            shopCenter.z += 40;
            Vector3 shopSize = shopBounds.size;
            CUtilities.logDebug("shopSize = " + shopSize.ToString("F"));
            shopSize.z = 1;
            shopBoxCollider.center = shopCenter;
            shopBoxCollider.size = shopSize;
        }
    }

    /// <summary>
    /// Hides every pooled row first, so rows left over from a longer previous stock stay hidden;
    /// the coroutine then fills rows in place and DisplayShopStock shows the ones needed.
    /// </summary>
    private void RefreshShopStock()
    {
        //Cover case that shop stock update is called before shopdata
        if (m_game == null)
            return;

        //Deactivate all shop objects
        for (int i = 0; i < m_shopItemObjects.Count; i++)
            m_shopItemObjects[i].gameObject.SetActive(false);

        StartCoroutine(CreateShopObjects());
    }

    /// <summary>
    /// Coroutine that fills pooled rows by stock index and clones new rows when the pool is too
    /// short. New rows are created inactive; after every fifth row it updates the loading label and
    /// waits for a fixed update, so a large stock is spread over several frames. Items without a
    /// template are skipped.
    /// </summary>
    private IEnumerator CreateShopObjects()
    {
        ShopData shopData = m_game.CurrentShopData;
        List<CItem> shopItems = shopData.ShopItems;

        float itemHeight = 70f * CController.m_uiScaling;
        int counter = 0;
        for (int i = 0; i < shopItems.Count; i++)
        {

            ShopItem newItem = null;

            CItem currentItem = shopItems[i];

            CItemTemplate currentTemplate = currentItem.m_itemTemplate;
            if (currentTemplate == null)
            {
                continue;
            }


            // Stock entry i always uses pool slot i, so rows keep their order across refreshes.
            if (i < m_shopItemObjects.Count)
            {
                ShopItem oldItem = m_shopItemObjects[i];

                if (oldItem != null)
                {
                    newItem = oldItem;
                }
            }
            else
            {
                GameObject newGameObject = (GameObject)Instantiate(m_shopItemTemplate);
                newGameObject.SetActive(false);
                newItem = newGameObject.GetComponent<ShopItem>();
                // Handlers are attached only when a row is first cloned; reused rows keep theirs,
                // so they are not added twice.
                if (newItem.m_chkItemBack != null && newItem.m_chkItemBack.gameObject != null)
                {
                    UIEventListener.Get(newItem.m_chkItemBack.gameObject).onDrag += ShopDragged;
                    UIEventListener.Get(newItem.m_chkItemBack.gameObject).onPress += ShopPressed;
                    UIEventListener.Get(newItem.m_chkItemBack.gameObject).onClick += ShopItemPressed;
                }
                else
                {
                    newItem.DragFunction = ShopDragged;
                    newItem.ClickFunction = ShopItemPressed;
                    newItem.PressFunction = ShopPressed;
                }

                m_shopItemObjects.Add(newItem);
            }

            if (m_pnlShop != null)
            {
                newItem.SetTemplate(currentTemplate);
                newItem.transform.parent = m_pnlShop.transform;

                // The row is anchored on an edge of the clip rectangle: the left edge when the
                // clip centre x is negative, otherwise the right edge. With clip centre -259 and
                // width 450 that gives x = -259 - 225 = -484.
                Vector4 parentPanelPosition = m_pnlShop.GetComponent<UIPanel>().clipRange;
                float halfWidth;

                if (parentPanelPosition.x < 0)
                {
                    halfWidth = -(parentPanelPosition.z / 2);
                }
                else
                {
                    halfWidth = parentPanelPosition.z / 2;
                }

                // y starts at minus one row height and SetPos below adds i rows, so with a row
                // height of 105 (scale 1.5) row 0 sits at -105 and row 2 at 105.
                newItem.transform.localPosition = new Vector3(parentPanelPosition.x + halfWidth, -itemHeight, m_pnlShop.transform.localPosition.z);
            }
            newItem.transform.localScale = new Vector3(1, 1, 1);

            newItem.SetShopWidth(m_shopBaseWidth);

            newItem.gameObject.layer = m_pnlShop.gameObject.layer;
            CController.resizeObject(newItem.gameObject);

            newItem.SetPos(new Vector3(newItem.transform.localPosition.x, newItem.transform.localPosition.y + (i * itemHeight), newItem.transform.localPosition.z));
            newItem.SetData(currentTemplate.getIconImage(m_currentGender), currentTemplate.getName(), currentTemplate.m_currentShopSellPrice, this);

            counter++;
            // Every fifth row adds a dot to the loading label, wrapping back to a single dot after
            // three, then yields.
            if(counter == 5)
            {
                if (m_lblLoading.text.Contains("..."))
                {
                    m_lblLoading.text = "Loading.";
                }
                else
                {
                    m_lblLoading.text += ".";
                }

                counter = 0;
                yield return new WaitForFixedUpdate();
            }
        }

        // DisplayShopStock activates the objects by index, up to ShopItems.Count or the list
        // length, whichever is smaller.
        DisplayShopStock();
    }

    /// <summary>
    /// Ends a stock refresh: hides the loading screen, activates rows, restores the user's scroll
    /// position, refits the shop collider to the content and decides whether the shop can scroll.
    /// </summary>
    private void DisplayShopStock()
    {
        ///Turn loading obj off
        m_objLoading.SetActive(false);

        //Activate all items that we need
        for (int i = 0; i < m_game.CurrentShopData.ShopItems.Count && i < m_shopItemObjects.Count; i++)
            m_shopItemObjects[i].active = true;

        //Reset the shop scroll bar

        UIScrollView shopScrollView = m_pnlShop.GetComponent<UIScrollView>();
        if (shopScrollView != null)
        {
            // ResetPosition moves the content back to its start, so the scroll bar value is saved
            // and written back afterwards to keep the user's place.
            float scrollValue = m_scrollShop.scrollValue;
            if (!m_bFirstUpdate)
            {
                //Don't reset if the shop has just been opened
                shopScrollView.ResetPosition();
            }
            m_scrollShop.scrollValue = scrollValue;
        }
        BoxCollider shopBoxCollider = m_pnlShop.GetComponent<BoxCollider>();
        if (shopBoxCollider != null && shopScrollView != null)
        {
            Bounds shopBounds = shopScrollView.bounds;
            Vector3 shopCenter = shopBounds.center;
            // The collider centre is pushed 40 units along z and its depth flattened to 1, the
            // same placement used for the inventory collider.
            shopCenter.z += 40;
            Vector3 shopSize = shopBounds.size;
            shopSize.z = 1;
            shopBoxCollider.center = shopCenter;
            shopBoxCollider.size = shopSize;


            // When the rows together are shorter than the clip height there is nothing to scroll,
            // so drag scrolling is turned off; restrictPanel reads this every frame.
            if (shopSize.y < m_pnlShop.clipRange.w)
            {
                m_dragEnabled = false;
            }
            else
            {
                m_dragEnabled = true;
            }
        }

        // Reapplies the selection flags, since reused rows may still carry a Selected state from
        // the previous stock.
        SelectShopItem(m_selectedShopItem);
    }

    /// <summary>
    /// Destroys every current inventory icon and rebuilds the grid from the full player inventory
    /// or, while a sort is active, the popup's filtered copy, keeping only items whose equip slot
    /// matches the current tab. Kept items take consecutive slots from 0, then empty slots pad the
    /// grid. It ends by restoring the scroll value and, after the first frame, refitting the
    /// collider.
    /// </summary>
    internal void RefreshInventory()
    {
        //Cover the case that this is called before the game data is present
        if (m_game == null)
            return;


        for (int i = 0; i < m_inventoryIcons.Count; i++)
        {
            m_inventoryIcons[i].ResetIcon();
        }
        m_inventoryIcons.Clear();
        FILTER_TYPE filter = m_currentInventFilter;
        int startPlace = 0;


        // m_bagInventory switches between the full and the filtered inventory here; SellItem,
        // NumBox_ConfirmPressed and ReturnIconToStartPos look items up in whichever was chosen
        // last.
        m_bagInventory = m_game.m_playersInvent;
       
        if (m_bFiltered)
        {   //In case the inventory is not finalised before refresh is called
            m_sortInventoryPopup.FinaliseInventoryToReturn();

            m_filteredInventory = m_sortInventoryPopup.ReturnInventory(); //In case the inventory contents change while filter still active
            m_bagInventory = m_filteredInventory;

            //Need to reset inventory scroll bar since we are refreshing inventory values
            //Probably could check to see if its needed but slight performance cost outweighed by minimal visual glith if not done
            m_scrollInventory.value = 0;
            m_scrollInventory.ForceUpdate();
        }

        for (int i = 0; i < m_bagInventory.m_InventoryItems.Count; i++)
        {
            CItem item = m_bagInventory.m_InventoryItems[i];
            CItemTemplate itemTemplate = item.m_itemTemplate;
            if (itemTemplate == null)
            {
                CUtilities.logDebug("can't find template " + item.m_ServerInventoryID);
                continue;
            }

            bool shouldAddToTable = false;
            // A filter value other than these three cases adds no items.
            switch (filter)
            {
                case FILTER_TYPE.WEAPONS:
                    if (itemTemplate.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_OFFHAND || itemTemplate.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_MAINHAND)
                    {
                        shouldAddToTable = true;
                    }
                    break;
                case FILTER_TYPE.ARMOUR:
                    if (itemTemplate.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_LEGS || itemTemplate.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_TORSO || itemTemplate.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_HEAD || itemTemplate.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_FEET || itemTemplate.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_HANDS)
                    {
                        shouldAddToTable = true;
                    }
                    break;
                case FILTER_TYPE.OTHER:
                    // OTHER takes every slot value from SLOT_INVALID upwards plus
                    // SLOT_UNEQUIPABLE, so it depends on the enum's declared order.
                    if (itemTemplate.m_EquipSlot >= CInventory.EQUIP_SLOT.SLOT_INVALID || itemTemplate.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_UNEQUIPABLE)
                    {
                        shouldAddToTable = true;
                    }
                    break;
            }
            if (shouldAddToTable)
            {
                CIcon invIcon = new CIcon(this, item.m_itemTemplate.getIconImage(m_currentGender), m_pnlInventory.gameObject, "inv_rightboxiconbg", startPlace, item.m_number, item.m_ServerInventoryID, ICON_TYPE.INVENTORY,
                              BOX_SIZE * CController.m_uiScaling, m_iconFont, true, item.IsFavourite, "favourite_overlay", 0.75f);

                // The slot number becomes the icon's index; CheckDragInv and ReturnIconToStartPos
                // rely on it matching the icon's position in m_inventoryIcons.
                invIcon.setPosition(new Vector3(INVENTORY_DRAW_STARTX + (startPlace % m_numColumns) * SCALED_BOX_SEPARATION, INVENTORY_DRAW_STARTY + (startPlace / m_numColumns) * SCALED_BOX_SEPARATION, m_iconDepth));
                startPlace++;
                m_inventoryIcons.Add(invIcon);
            }
        }


        // Pads with empty slots to at least four rows and always to a whole row: with 3 columns
        // and 5 items it pads to 12, with 4 columns and 17 items to 20.
        while (startPlace < 4 * m_numColumns || startPlace % m_numColumns != 0)
        {
            // add empty slots 
            // normal icon
            string bgImageName = "inv_rightboxiconbg";
            CIcon invIcon = new CIcon(this, "", m_pnlInventory.gameObject, bgImageName, startPlace, 1, -1, ICON_TYPE.NONE,
                                      BOX_SIZE * CController.m_uiScaling, m_game.m_NumberFont, true, false, null, 0.75f);
            invIcon.setPosition(new Vector3(INVENTORY_DRAW_STARTX + (startPlace % m_numColumns) * SCALED_BOX_SEPARATION, INVENTORY_DRAW_STARTY + (startPlace / m_numColumns) * SCALED_BOX_SEPARATION, -2));
            startPlace++;
            m_inventoryIcons.Add(invIcon);
        }


        UIScrollView invContView = m_pnlInventory.GetComponent<UIScrollView>();
        if (invContView != null)
        {
            // Same save and restore of the scroll value as in DisplayShopStock, with no reset
            // during the first frame.
            float scrollValue = m_scrollInventory.scrollValue;
            if (!m_bFirstUpdate)
            {
                invContView.ResetPosition();
            }
            m_scrollInventory.scrollValue = scrollValue;
        }


        BoxCollider invBoxCollider = m_pnlInventory.GetComponent<BoxCollider>();
        if (!m_bFirstUpdate && invBoxCollider != null && invContView != null)
        {

            Bounds invBounds = invContView.bounds;
            Vector3 invCenter = invBounds.center;
            invCenter.z += 40;
            Vector3 invSize = invBounds.size;
            invSize.z = 1;
            invBoxCollider.center = invCenter;
            invBoxCollider.size = invSize;
        }
    }

    private void OpenSortInventoryPopup()
    {
        // Any open item popup is closed first so only the sort popup is open.
        closePopup();
        //feed in normal inventory to sort inventory popup as it may have a filtered inventory when returning back to shop
        m_sortInventoryPopup.SetInventoryToSort(m_game.m_playersInvent);
        m_sortInventoryPopup.OpenPopup(m_game.m_controller);
    }

    /// <summary>
    /// Full refresh of the page: rebuilds the atlas list, sets the gold and platinum labels from
    /// the full inventory, then rebuilds the inventory grid and starts rebuilding the shop rows.
    /// </summary>
    internal void layout()
    {
        FillAtlasManager();

        if (m_game != null)
        {
            if (m_lblGold != null)
            {
                m_lblGold.text = m_game.m_playersInvent.m_coins.ToString();
            }
            if (m_lblPlat != null)
            {
                m_lblPlat.text = m_game.m_playersInvent.m_platCoins.ToString();
            }
        }

        RefreshInventory();
        RefreshShopStock();
    }

    /// <summary>
    /// Press handler for shop rows. Press down starts a new gesture by clearing the drag total and
    /// the classification; release hands an item being dragged out to IconUp, which may start a
    /// purchase. In both cases any shop drag icon is destroyed afterwards, so it lives only from a
    /// classifying drag to the release.
    /// </summary>
    void ShopPressed(GameObject go, bool down)
    {
        if (down)
        {
            m_totalDrag = new Vector2(0, 0);
            m_dragging = false;
        }
        else
        {
            // up
            if (m_dragShopIcon != null && m_dragShopIcon.m_iconHandler != null)
            {
                IconUp(m_dragShopIcon.m_iconHandler.gameObject);
            }
        }

        if (m_dragShopIcon != null)
        {
            m_dragShopIcon.ResetIcon();
            m_dragShopIcon = null;
        }

    }

    /// <summary>
    /// Classifies a drag on a shop row. Until a drag icon exists every delta scrolls the shop
    /// vertically, scaled by screen height, and adds its absolute size to m_totalDrag. More than 15
    /// sideways with under 30 vertical picks the row and creates a drag icon; more than 30 vertical
    /// marks the gesture as a scroll. Totals of (20, 10) start an item drag, (5, 35) a scroll. Once
    /// a drag icon exists, deltas move it through IconDragged.
    /// </summary>
    void ShopDragged(GameObject go, Vector2 delta)
    {
        UIScrollView beltContView = m_pnlShop.GetComponent<UIScrollView>();

        m_totalDrag.x += Math.Abs(delta.x);
        m_totalDrag.y += Math.Abs(delta.y);
        // if no shop item is being dragged, then move the shop
        if (beltContView != null && m_dragShopIcon == null)
        {
            // restrict drag to just y direction
            Vector2 moveTo = delta;
            moveTo.x = 0;
            if (m_dragEnabled)
            {
                CUtilities.ManualDrag(beltContView, moveTo / m_screenSize.y);
            }

            // only allow shop item to be dragged if they haven't moved much in the other direction and it haven't been dragged
            // previously the stop has moved,  once a drag has started ignore this check and just let it drag
            if (!m_dragging)
            {

                if (m_totalDrag.x > m_dragThresholdX && m_totalDrag.y < m_dragThresholdY)
                {

                    // has the user dragged on a shop object?
                    ShopItem currentShopItem = null;
                    // The row is found by comparing the event's object with each row's background
                    // toggle object.
                    for (int i = 0; i < m_shopItemObjects.Count && currentShopItem == null; i++)
                    {
                        ShopItem shopItemObj = m_shopItemObjects[i];
                        if (shopItemObj.m_chkItemBack.gameObject == go)
                        {
                            currentShopItem = shopItemObj;
                            if (currentShopItem.ItemTemplate != null)
                            {
                                CUtilities.logDebug(currentShopItem.ItemTemplate.getName() + " shop item pressed");
                            }
                        }
                    }
                    if (currentShopItem != null)
                    {
                        SelectShopItem(currentShopItem);
                        m_dragging = true;

                        //create a new icon to show an item being dragged

                        CItemTemplate itemTemplate = currentShopItem.ItemTemplate;

                        CIcon invIcon;
                        if (itemTemplate != null)
                        {
                            invIcon = new CIcon(this, itemTemplate.getIconImage(m_currentGender), m_pnlDragItemLayer.gameObject, "", -1, 1, -1, ICON_TYPE.NONE,
                                           BOX_SIZE * CController.m_uiScaling, m_iconFont, true, false, null, 0.75f);
                        }
                        else
                        {
                            invIcon = new CIcon(this, "inv_rightboxiconbg", m_pnlDragItemLayer.gameObject, "", -1, 1, -1, ICON_TYPE.NONE,
                                          BOX_SIZE * CController.m_uiScaling, m_iconFont, true, false, null, 0.75f);
                        }
                        // The pointer y is flipped to Screen.height - y, matching the top-down
                        // grid coordinates used with setPosition in this class, and z -15 is the
                        // same depth IconPressed gives lifted inventory icons.
                        Vector3 posInScreenSpace = CGame.getPointerPos();

                        posInScreenSpace.z = -15;
                        posInScreenSpace.y = Screen.height - posInScreenSpace.y;


                        Vector3 newPos = posInScreenSpace;

                        m_dragShopIcon = invIcon;
                        invIcon.setPosition(newPos);
                     }
                }
                else if (m_totalDrag.y > m_dragThresholdY)
                {
                    m_dragging = true;
                }
            }
        }
        else if (m_dragShopIcon != null)
        {
            IconDragged(m_dragShopIcon.m_iconHandler.gameObject, delta);
        }
    }

    /// <summary>
    /// Click on a shop row. A plain click opens a buy-only item popup for that row and selects it;
    /// a click that ends a drag or scroll only clears m_dragging and keeps the current selection.
    /// </summary>
    private void ShopItemPressed(GameObject button)
    {
        // has the user pressed any buttons
        ShopItem currentShopItem = null;
        if (m_dragShopIcon == null && !m_dragging)
        {
            for (int i = 0; i < m_shopItemObjects.Count && currentShopItem == null; i++)
            {
                ShopItem shopItemObj = m_shopItemObjects[i];
                if (shopItemObj.m_chkItemBack.gameObject == button)
                {
                    currentShopItem = shopItemObj;
                    if (currentShopItem.ItemTemplate != null)
                    {
                        CUtilities.logDebug(currentShopItem.ItemTemplate.getName() + " shop item pressed");
                        // The popup gets a fresh item whose server inventory ID is set to the
                        // template ID, which is the kind of ID buySelectedItem looks up.
                        CItem itemPressed = new CItem(currentShopItem.ItemTemplate);
                        itemPressed.m_ServerInventoryID = currentShopItem.ItemTemplate.GetID();
                        setupPopup(itemPressed, false, true);
                    }
                }
            }
        }
        else
        {
            m_dragging = false;
            currentShopItem = m_selectedShopItem;
        }

        // this just makes sure that if the user clicks on a different shop item whilst one is selected it goes onto the new
        // one
        SelectShopItem(currentShopItem);
    }

    /// <summary>
    /// Marks only the given row as selected and clears all others; null clears every row. BuyItem
    /// and the buy number box act only on this row.
    /// </summary>
    private void SelectShopItem(ShopItem selectedItem)
    {
        m_selectedShopItem = selectedItem;

        for (int i = 0; i < m_shopItemObjects.Count; i++)
        {
            ShopItem shopObj = m_shopItemObjects[i];
            if (shopObj != null)
            {
                if (shopObj == m_selectedShopItem)
                {
                    shopObj.Selected = true;
                }
                else
                {
                    shopObj.Selected = false;
                }

            }
        }
    }


    /// <summary>
    /// Syncs the three tab toggles to the filter, scrolls the inventory back to the top and
    /// rebuilds the grid. A value outside the three tabs leaves the toggles as they are but is
    /// still stored, and the grid then shows only empty slots.
    /// </summary>
    internal void setInventoryFilter(FILTER_TYPE newFilter)
    {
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
        else if (newFilter == FILTER_TYPE.OTHER)
        {
            m_chkWeapon.GetComponent<UIToggle>().value = false;
            m_chkArmour.GetComponent<UIToggle>().value = false;
            m_chkOther.GetComponent<UIToggle>().value = true;
        }

        m_scrollInventory.scrollValue = 0;
        m_currentInventFilter = newFilter;
        RefreshInventory();
    }

    /// <summary>
    /// Maps a touched image object back to its icon. The lifted icon is checked first, since
    /// IconPressed has replaced it in m_inventoryIcons with a placeholder; null when nothing
    /// matches.
    /// </summary>
    internal CIcon getIcon(GameObject gameObject)
    {
        if (m_draggingIcon != null)
        {
            if (gameObject == m_draggingIcon.m_ImageObject)
            {
                return m_draggingIcon;
            }
        }

        for (int i = 0; i < m_inventoryIcons.Count; i++)
        {
            if (m_inventoryIcons[i].m_ImageObject == gameObject)
            {
                return m_inventoryIcons[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Puts a dropped icon back into the slot named by its index if its item still exists in
    /// m_bagInventory, destroying the placeholder that stood there; otherwise the icon itself is
    /// destroyed.
    /// </summary>
    private void ReturnIconToStartPos(CIcon icon)
    {
        // check to see if the item is still in the inventory
        // could have been moved or sold

        int serverID = icon.m_server_id;
        int index = icon.m_index;


        if (m_bagInventory != null && m_bagInventory.getItemFromServerID(serverID) != null)
        {

            CIcon oldIcon = ReplaceIconInInventoryAtIndex(icon, index);
            if (oldIcon != null)
            {
                oldIcon.ResetIcon();
            }
        }
        else
        {
            icon.ResetIcon();
            // Clearing the parameter does not touch the caller's reference; IconUp clears
            // m_draggingIcon itself.
            icon = null;
        }
    }

    /// <summary>
    /// Puts the icon into the list slot named by its own m_index; the index argument only serves
    /// the bounds check. The icon takes the position of the icon it replaces, which is returned so
    /// the caller can destroy it; null when the index is out of range.
    /// </summary>
    internal CIcon ReplaceIconInInventoryAtIndex(CIcon icon, int index)
    {
        CIcon oldIcon = null;
        if (m_inventoryIcons.Count > index)
        {
            int oldIconIndex = icon.m_index;
            icon.deSelect(m_pnlInventory.gameObject);
            Vector3 oldIconPos = m_inventoryIcons[oldIconIndex].GetPosition();
            icon.setPosition(oldIconPos);
            oldIcon = m_inventoryIcons[oldIconIndex];
            m_inventoryIcons[oldIconIndex] = icon;
        }
        return oldIcon;

    }

    public GameObject ButtonContainingObject
    {
        get { return this.gameObject; }
    }

    /// <summary>
    /// Back leaves for the game screen, the three tabs change the inventory filter and sort opens
    /// the sort popup.
    /// </summary>
    public void ButtonPressed(GameObject button)
    {
        if (button == m_btnBack)
        {
            if (m_game != null)
            {
                m_game.setNextScreen(CGame.GameScreen.Game);
            }
        }
        else if (button == m_chkArmour)
        {
            setInventoryFilter(FILTER_TYPE.ARMOUR);
        }
        else if (button == m_chkWeapon)
        {
            setInventoryFilter(FILTER_TYPE.WEAPONS);
        }
        else if (button == m_chkOther)
        {
            setInventoryFilter(FILTER_TYPE.OTHER);
        }
        else if (button == m_btnSort)
        {
            OpenSortInventoryPopup();
        }
    }

    /// <summary>
    /// Acts only when the ID matches the selected row, so an ID from a popup opened for another row
    /// sends nothing.
    /// </summary>
    internal void BuyItem(int itemID)
    {
        //buys a single item of the selected shop item
        if (m_game != null && m_selectedShopItem != null && m_selectedShopItem.ItemTemplate.GetID() == itemID)
        {
            m_game.m_controller.m_networkManager.ShopNetworkHandler.requestBuyItem(m_selectedShopItem.ItemTemplate.GetID(), m_game.CurrentShopData.NpcID, m_game.CurrentShopData.ShopID, 1);
        }
    }

    /// <summary>
    /// Sells one unit of a bag item. Important items are not sent; a one-unit copy goes to the
    /// confirmation popup, whose yes button sends the sale.
    /// </summary>
    internal void SellItem(int itemID)
    {
        if (m_game != null)
        {
            CItem item = m_bagInventory.getItemFromServerID(itemID);
            if (item != null)
            {
                if (!item.m_itemTemplate.m_importantItem)
                {
                    m_game.m_controller.m_networkManager.ShopNetworkHandler.requestSellItem(item, m_game.CurrentShopData.NpcID, m_game.CurrentShopData.ShopID, 1);
                }
                else
                {
                    CItem pendingImportantItem = new CItem(item);
                    pendingImportantItem.m_number = 1;
                    ShowImportantItemPopup(true, pendingImportantItem);
                }
            }
        }
    }

    internal void CancelActionOnItem(int itemID)
    {
    }

    /// <summary>
    /// Finds the grid slot under a dropped inventory icon. Adding half a separation puts slot
    /// boundaries midway between centres, and the panel's y position adds the scroll offset. With
    /// separation 60 and start x 630, x = 700 gives (700 - 630 + 30) / 60 = 1.66, column 1. Returns
    /// -1 when the icon is left of or above the grid, which makes IconUp return it to its slot.
    /// </summary>
    int CheckDragInv(CIcon icon)
    {
        int newIconIndex = -1;

        Vector3 iconPos = icon.GetPosition();
        float inventoryYOffset = m_pnlInventory.gameObject.transform.localPosition.y;

        CUtilities.logDebug("CheckDragInv:");
        if (iconPos.x > INVENTORY_DRAW_STARTX - SCALED_BOX_SEPARATION / 2 && iconPos.y > INVENTORY_DRAW_STARTY - SCALED_BOX_SEPARATION / 2)
        {
            int column = (int)((iconPos.x - INVENTORY_DRAW_STARTX + SCALED_BOX_SEPARATION / 2) / SCALED_BOX_SEPARATION);
            int row = (int)((iconPos.y - INVENTORY_DRAW_STARTY + SCALED_BOX_SEPARATION / 2 + inventoryYOffset) / SCALED_BOX_SEPARATION);
            newIconIndex = column + row * m_numColumns;
            CUtilities.logDebug("row=" + row + ",column=" + column);

            // Dropping on its own slot or past the last slot puts the icon back and destroys the
            // placeholder; its own slot also counts as a tap and opens the item popup with selling
            // allowed.
            if (newIconIndex == icon.m_index || newIconIndex >= m_inventoryIcons.Count)
            {
                CUtilities.logDebug("hasn't moved");
                m_inventoryIcons[icon.m_index].ResetIcon();
                m_inventoryIcons[icon.m_index] = m_draggingIcon;
                m_draggingIcon.deSelect(m_pnlInventory.gameObject);
                m_draggingIcon.setPosition(new Vector3(INVENTORY_DRAW_STARTX + (icon.m_index % m_numColumns) * SCALED_BOX_SEPARATION, INVENTORY_DRAW_STARTY + (icon.m_index / m_numColumns) * SCALED_BOX_SEPARATION, m_iconDepth));
                if (newIconIndex == icon.m_index && m_game != null)
                {
                    CInventory inventory = m_game.m_playersInvent;
                    CItem item = inventory.getItemFromServerID(icon.m_server_id);
                    setupPopup(item, true, false);


                }
                m_draggingIcon = null;
            }
            else
            {
                // swap the item with the one it's replacing and send the change to the server
                CUtilities.logDebug("swapped with index " + newIconIndex);
                // A different slot swaps the two items through the player's inventory by server
                // ID, then rebuilds the whole grid.
                int id1 = m_draggingIcon.m_server_id;
                m_draggingIcon.deSelect(m_pnlInventory.gameObject);
                m_game.m_playersInvent.swapSlotsWithServerIDs(m_game.m_controller, id1, m_inventoryIcons[newIconIndex].m_server_id);
                m_draggingIcon.ResetIcon();

                m_draggingIcon = null;

                RefreshInventory();
            }
        }
        return newIconIndex;
    }

    /// <summary>
    /// Replaces any open popup with one for the item, opened at the remembered position on layer
    /// 10; a null item does nothing. The price shown depends on which of selling or buying is
    /// allowed, and none is shown when neither is.
    /// </summary>
    private void setupPopup(CItem item, bool canSell, bool canBuy)
    {
        if (item == null)
            return;

        closePopup();
        m_itemPopup = new CItemPopup(m_game, this, GameObject.Find("shopAnchor"), item.m_itemTemplate, 0, 0, item.m_ServerInventoryID, BOX_SIZE);
        //Need to have these checks so old popup button or price don't show when they shouldn't
        m_itemPopup.showBuy(canBuy);
        m_itemPopup.showSell(canSell);
        if (canSell)
        {   //can sell item, so show buy price
            m_itemPopup.SetPrice(item.m_itemTemplate.m_currentShopBuyPrice);
            m_itemPopup.showPrice(true);
        }
        else if (canBuy)
        {   //can buy item, so show sell price
            m_itemPopup.SetPrice(item.m_itemTemplate.m_currentShopSellPrice);
            m_itemPopup.showPrice(true);
        }
        else
        {   //Can do neither can't show price
            m_itemPopup.showPrice(false);
        }
        m_itemPopup.setLayer(10);
        m_itemPopup.SetPosition(m_itemPopupPosition);
    }

    /// <summary>
    /// Opens the sell number box with a range of 1 to the stack size after closing the item popup
    /// and any important-item popup; false closes the box.
    /// </summary>
    private void ShowSellNumItem(bool in_bool, CItem theItem)
    {
        if (m_itemPopup != null)
        {
            closePopup();
        }
        int sellAmount = 0;
        if (in_bool)
        {
            ShowImportantItemPopup(false, null);
            CUtilities.logDebug("ShowNumItem attempting to open");
            sellAmount = theItem.m_number;

            m_sellNumbox.Open(1, sellAmount, "How many of this item do you wish to sell?", 1, theItem.m_ServerInventoryID);
        }
        else
        {
            m_sellNumbox.Close();
        }
    }

    /// <summary>
    /// Opens the buy number box with a maximum of floor(coins / sell price), so 250 coins at 60
    /// each allows 4. A price of zero or less keeps the maximum at 1, and without game data it
    /// comes out as 0.
    /// </summary>
    private void ShowBuyNumItem(bool in_bool, CItemTemplate itemTemplate)
    {
        if (m_itemPopup != null)
        {
            closePopup();
        }
        int buyable = 0;
        if (in_bool)
        {
            buyable = 1;
            int currentCoins = 0;
            int shopPrice = 1;
            if (m_game != null && itemTemplate != null)
            {
                currentCoins = m_game.m_playersInvent.getCoins();
                //Uses sell price because to player it's a buy option
                shopPrice = itemTemplate.m_currentShopSellPrice;
            }
            
            if (shopPrice > 0)
            {
                buyable = (int)Math.Floor((float)currentCoins / (float)shopPrice);
            }

            m_buyNumbox.Open(1, buyable, "How many of this item do you wish to buy?", 1, itemTemplate.GetID());
            if (m_itemPopup != null)
            {
                closePopup();
            }  // close the popup if it was opened            
        }
        else
        {
            m_buyNumbox.Close();
        }
    }

    #region INumBoxOwner

    public void NumBox_NumberChanged(ref int newNumber, UI_NumBox numBox)
    {

    }

    /// <summary>
    /// Sell re-reads the item from the bag and proceeds only if the stack still holds the chosen
    /// amount; important items go to the confirmation popup with that amount. Buy acts only if the
    /// box still refers to the selected row, recomputes what the coins afford and returns silently
    /// when the amount is now too high.
    /// </summary>
    public void NumBox_ConfirmPressed(int finalValue, UI_NumBox numBox)
    {
        if (numBox == m_sellNumbox)
        {
            if (m_game != null)
            {
                CItem item = m_bagInventory.getItemFromServerID(numBox.InfoID);
                if (item != null && item.m_number >= finalValue)
                {
                    if (!item.m_itemTemplate.m_importantItem)
                    {
                        m_game.m_controller.m_networkManager.ShopNetworkHandler.requestSellItem(item, m_game.CurrentShopData.NpcID, m_game.CurrentShopData.ShopID, finalValue);
                    }
                    else
                    {
                        CItem pendingImportantItem = new CItem(item);
                        pendingImportantItem.m_number = finalValue;
                        ShowImportantItemPopup(true, pendingImportantItem);
                    }
                }
            }
        }
        else if (numBox == m_buyNumbox)
        {
            if (m_selectedShopItem != null && m_selectedShopItem.ItemTemplate != null && numBox.InfoID == m_selectedShopItem.ItemTemplate.GetID())
            {
                //Check if player can still buy the number entered
                CItemTemplate itemTemplate = m_selectedShopItem.ItemTemplate;
                int buyable = 1;
                int currentCoins = 0;
                int shopPrice = 1;

                if (m_game != null && itemTemplate != null)
                {
                    currentCoins = m_game.m_playersInvent.getCoins();
                    //Uses sell price because to player it's a buy option
                    shopPrice = itemTemplate.m_currentShopSellPrice;
                }
                
                if (shopPrice > 0)
                {
                    buyable = (int)Math.Floor((float)currentCoins / (float)shopPrice);
                }

                if (finalValue > buyable)
                {   //Don't do anything, let the player buy items that they can afford
                    return;
                }

                if (m_game != null)
                {
                    m_game.m_controller.m_networkManager.ShopNetworkHandler.requestBuyItem(m_selectedShopItem.ItemTemplate.GetID(), m_game.CurrentShopData.NpcID, m_game.CurrentShopData.ShopID, finalValue);
                }
            }
        }
    }

    public void NumBox_CancelPressed(UI_NumBox numBox)
    {
    }

    public void NumBox_BoxClosed(UI_NumBox numBox)
    {
    }

    #endregion

    #region IIconProcessor

    /// <summary>
    /// Lifts an icon onto the drag layer. For grid icons an empty placeholder with index -1 takes
    /// the slot so the grid stays full while dragging, and the lifted icon moves to z -15. The old
    /// panel is remembered so the first drag event after the press is ignored.
    /// </summary>
    public void IconPressed(GameObject gameObject)
    {

        CIcon icon = getIcon(gameObject);
        m_draggingIcon = icon;
        if (icon != null)
        {
            m_dragIconOldPanel = icon.m_uiTexture.panel;
            Vector3 oldPosLeft = icon.m_pos;
            icon.select(m_pnlDragItemLayer.gameObject);

            if (m_inventoryIcons.Contains(icon))
            {
                // create an empty icon to stand in the inventory slot while the item is dragged
                // normal icon

                CIcon invIcon = new CIcon(this, "", m_dragIconOldPanel.gameObject, "inv_rightboxiconbg", -1, 0, -1, ICON_TYPE.NONE,
                                          BOX_SIZE * CController.m_uiScaling, m_iconFont, true, false, null, 0.75f);
                invIcon.setPosition(oldPosLeft);
                m_draggingIcon = icon;
                // remove item from inventory slot
                m_inventoryIcons[icon.m_index] = invIcon;
                // move icon in dragging panel
                Vector3 pos = m_draggingIcon.GetPosition();
                m_draggingIcon.setPosition(new Vector3(pos.x, pos.y, -15));
            }

        }
    }

    /// <summary>
    /// Drop handler for both drag sources; a shop drag icon wins over a lifted inventory icon. The
    /// icon's local position is tested against each panel's final clip region shifted by the
    /// panel's position, using the icon's right edge for the left test and its centre for the rest.
    /// The shop is tested first, so where both overlap the shop wins.
    /// </summary>
    public void IconUp(GameObject gameObject)
    {
        CIcon icon = (m_dragShopIcon != null ? m_dragShopIcon : m_draggingIcon);
        if (icon != null)
        {
            // has the item been dropped onto a panel
            UIPanel collidedPanel = m_pnlInventory;

            Vector3 iconPos = icon.getLocalPosition();
            float iconWidth = BOX_SIZE * CController.m_uiScaling;
            float iconHeight = BOX_SIZE * CController.m_uiScaling;
            UIPanel collidedWithPanel = null;

            float panelLeft = 0;
            float panelRight = 0;
            float panelTop = 0;
            float panelBottom = 0;

            if (m_pnlShop != null)
            {
                Vector4 panelClipRegion = m_pnlShop.finalClipRegion;
                Vector3 panelPos = m_pnlShop.transform.localPosition;
                panelClipRegion.x += panelPos.x;
                panelClipRegion.y += panelPos.y;
                panelLeft = panelClipRegion.x - panelClipRegion.z / 2;
                panelRight = panelClipRegion.x + panelClipRegion.z / 2;
                panelBottom = panelClipRegion.y - panelClipRegion.w / 2;
                panelTop = panelClipRegion.y + panelClipRegion.w / 2;

                if (iconPos.x + iconWidth / 2 > panelLeft && iconPos.y > panelBottom && iconPos.x < panelRight && iconPos.y < panelTop)
                {
                    collidedWithPanel = m_pnlShop;
                }

            }
            if (m_pnlInventory != null && collidedWithPanel == null)
            {
                Vector4 panelClipRegion = m_pnlInventory.GetComponent<UIPanel>().finalClipRegion;
                Vector3 panelPos = m_pnlInventory.transform.localPosition;
                panelClipRegion.x += panelPos.x;
                panelClipRegion.y += panelPos.y;
                panelLeft = panelClipRegion.x - panelClipRegion.z / 2;
                panelRight = panelClipRegion.x + panelClipRegion.z / 2;
                panelBottom = panelClipRegion.y - panelClipRegion.w / 2;
                panelTop = panelClipRegion.y + panelClipRegion.w / 2;

                if (iconPos.x + iconWidth / 2 > panelLeft && iconPos.y > panelBottom && iconPos.x < panelRight && iconPos.y < panelTop)
                {
                    collidedWithPanel = m_pnlInventory;
                }

            }

            if (collidedWithPanel != null)
            {

                // An inventory icon (index >= 0) over the shop starts a sale and goes back to its
                // slot; a shop icon (index -1) over the inventory starts buying the selected row;
                // an inventory icon over the inventory is placed by CheckDragInv. A shop icon
                // dropped back on the shop does nothing here and is destroyed by ShopPressed.
                if (collidedWithPanel == m_pnlShop && icon.m_index >= 0)
                {
                    CUtilities.logDebug("AttemptingToSell");
                    sellSelectedItem(icon.m_server_id);
                    ReturnIconToStartPos(icon);
                }
                else if (collidedWithPanel == m_pnlInventory && icon.m_index < 0)
                {
                    if (m_selectedShopItem != null && m_selectedShopItem.ItemTemplate != null)
                    {
                        CUtilities.logDebug("AttemptingToBuy");
                        buySelectedItem(m_selectedShopItem.ItemTemplate.GetID());
                    }
                }
                else if (icon.m_index >= 0)
                {
                    // Check to see if the icon is in the inventory, if its not in the inventory
                    // return it to its original slot
                    int newInvSlot = -1;
                    if (collidedWithPanel == m_pnlInventory)
                    {
                        newInvSlot = CheckDragInv(icon);

                    }

                    if (newInvSlot < 0)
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
        // m_dragShopIcon is left set here; ShopPressed clears it after calling this method.
        m_draggingIcon = null;
    }

    public void IconDragged(GameObject gameObject)
    {
    }

    /// <summary>
    /// Moves the active drag icon by the delta in local space. The first call after IconPressed
    /// only clears m_dragIconOldPanel and moves nothing.
    /// </summary>
    public void IconDragged(GameObject gameObject, Vector2 dragAmount)
    {
        CIcon icon = (m_dragShopIcon != null ? m_dragShopIcon : m_draggingIcon);
        if (icon != null)
        {
            if (m_dragIconOldPanel != null)
            {
                Vector3 posOfOldPanel = m_dragIconOldPanel.transform.localPosition;
                dragAmount = new Vector2(0, 0);
                m_dragIconOldPanel = null;
            }
            else
            {
                // has the item been dragged

                Vector3 pos = icon.getLocalPosition();

                Vector3 newPos = new Vector3(dragAmount.x, dragAmount.y, 0);
                Vector3 finalTo = pos + newPos;

                icon.setLocalPosition(finalTo);
            }
        }

    }

    public void IconClicked(GameObject gameObject)
    {
    }

    /// <summary>
    /// Created on first use from Icons/inv_rightboxiconbg with the unlit transparent shader and
    /// reused after that.
    /// </summary>
    public Material BackgroundMaterial
    {
        get
        {
            if (m_iconBackground == null)
            {
                Texture2D iconImage;
                CUtilities.logDebug("Invent Loading inv_rightboxiconbg");
                iconImage = (Texture2D)Resources.Load("Icons/inv_rightboxiconbg");
                m_iconBackground = new Material(Shader.Find("Unlit/Transparent Colored"));
                m_iconBackground.SetTexture("_MainTex", iconImage);
            }
            return m_iconBackground;
        }
    }

    /// <summary>
    /// One atlas holds every icon, so the texture name is not used.
    /// </summary>
    public Texture2DAtlasManager GetAtlasForSprite(string texName)
    {
        return m_iconAtlasManager;
    }
    #endregion

    #region iItemPopupHandler

    public void equipSelectedItem(int serverID)
    {
    }

    public void unEquipSelectedItem(int serverID)
    {
    }

    /// <summary>
    /// A single item with a template goes to the controller's sell confirm popup for one unit; a
    /// stack, or a single item without a template, opens the sell number box instead.
    /// </summary>
    public void sellSelectedItem(int serverID)
    {
        CUtilities.logDebug("sellSelectedItem");
        if (m_game != null)
        {

            CItem item = m_game.m_playersInvent.getItemFromServerID(serverID);

            if (item != null)
            {
                
                if (item.m_number == 1 && item.m_itemTemplate != null)
                {
                    m_game.m_controller.AddConfirmPopup(item.getItemName(), PopupDataContainer.POPUP_TYPE.POPUP_SELL_ITEM, HW_SOUND_EFFECT_ID.UI_NO_SOUND, serverID, 0, item.m_number);
                }
                else
                {
                    ShowSellNumItem(true, item);
                }
            }
        }
    }

    /// <summary>
    /// The ID is a template ID looked up in the master item list. Non-stackable items go to a buy
    /// confirm popup for one unit, stackable ones to the buy number box; an unknown ID does
    /// nothing.
    /// </summary>
    public void buySelectedItem(int serverID)
    {
        CUtilities.logDebug("buySelectedItem");
        if (m_game != null)
        {
            CItemTemplate itemTemplate = m_game.m_controller.m_masterItemsManager.GetItemTemplateForID(serverID);
            if (itemTemplate != null)
            {
                if (!itemTemplate.m_stackable)
                {
                    m_game.m_controller.AddConfirmPopup(itemTemplate.getName(), PopupDataContainer.POPUP_TYPE.POPUP_BUY_ITEM, HW_SOUND_EFFECT_ID.UI_NO_SOUND, serverID, 0, 1);
                }
                else
                {
                    ShowBuyNumItem(true, itemTemplate);
                }
            }
        }
    }

    public void useSelectedItem(int serverID)
    {
        //do nothing in shop as we don't need to use items here
    }

    public void dropSelectedItem(int serverID)
    {
        //do nothing in shop as we don't want to drop items
    }

    /// <summary>
    /// The popup's position is saved before it is destroyed, so setupPopup opens the next one in
    /// the same place.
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
    public void backToPremiumPopup(int serverID) { }

    #endregion

    #region IImportantItemPopupHandler

    /// <summary>
    /// Sends the sale for the pending copy made by SellItem or NumBox_ConfirmPressed, using the
    /// amount stored in that copy, then closes the popup.
    /// </summary>
    public void ImportantItemPopup_YesPressed(CItem theItem)
    {
        if (m_game != null)
        {
            CItem item = theItem;
            if (item != null)
            {
                m_game.m_controller.m_networkManager.ShopNetworkHandler.requestSellItem(item, m_game.CurrentShopData.NpcID, m_game.CurrentShopData.ShopID, item.m_number);
            }
        }
        ShowImportantItemPopup(false, null);
    }

    public void ImportantItemPopup_NoPressed(CItem theItem)
    {
        ShowImportantItemPopup(false, null);
    }

    /// <summary>
    /// With true, shows a fresh important-item popup in the main panel, destroying any earlier one;
    /// with false, destroys the current one. The item popup is closed before the null check, so a
    /// null item still closes it.
    /// </summary>
    void ShowImportantItemPopup(bool show, CItem item)
    {
        if (show)
        {
            closePopup();
            if (item == null)
            {
                CUtilities.logDebug("ShowImportantItemPopup item == null");
                return;
            }
            if (m_importantPop != null)
            {
                m_importantPop.Destroy();
                m_importantPop = null;
            }

            GameObject importantItemPopupPrefab = (GameObject)Resources.Load("Prefabs/objImportantItemPopup");
            GameObject importantItemPopupObj = (GameObject)Instantiate(importantItemPopupPrefab);
            ImportantItemPopup pop = importantItemPopupObj.GetComponent<ImportantItemPopup>();
            m_importantPop = pop;
            if (m_pnlMain != null)
            {
                pop.transform.parent = m_pnlMain.transform;
            }
            pop.transform.localPosition = new Vector3(0, 0, -50);
            pop.transform.localScale = new Vector3(1, 1, 1);

            GENDER theGender = m_currentGender;
            pop.SetData(this, m_game.m_controller.m_masterItemsManager, item, CItemManager.STRING_IDS.STRING_ID_SALE_IMPORTANT_ITEM_HEADER, CItemManager.STRING_IDS.STRING_ID_SALE_IMPORTANT_ITEM_BODY, theGender);
            pop.gameObject.layer = m_pnlMain.gameObject.layer;
            CController.resizeObject(pop.gameObject);
        }
        else if (m_importantPop != null)
        {
            m_importantPop.Destroy();
            m_importantPop = null;

        }
    }
    #endregion

}
