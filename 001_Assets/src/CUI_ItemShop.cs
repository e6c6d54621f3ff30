/*
 * Runs an in-game premium shop screen. Start finds its widgets, asks the network for the shop
 * contents, builds a pool of reusable row objects, sizes the layout to the screen and subscribes
 * to in-app purchase outcome events. Network callbacks add items through AddItem and emptyShop and
 * set a dirty flag. Update then rebuilds the current category's rows and completes any selection
 * requested by ShopDataReceived. Tabs and platinum bundle buttons arrive through ButtonPressed,
 * and a row tap opens a premium popup whose buy action sends a buy request. LeavePage must be
 * called to undo the purchase subscriptions made in Start.
 */
using System.Collections.Generic;
using Assets.Engine.Enums;
using UnityEngine;

/// <summary>
/// Serves as the handler for item popups, premium popups, the number box, its own buttons and
/// icons; several of the interface members further down have empty bodies and do nothing on this
/// screen.
/// </summary>
public class CUI_ItemShop : MonoBehaviour, iItemPopupHandler, iPremiumItemPopupHandler, INumBoxOwner, IButtonHandler, IIconProcessor
{
    /// <summary>
    /// Number of ShopItem rows that createPool makes up front; setUpShopItemObject reuses them by
    /// index and instantiates extra rows only when a category holds more items than this.
    /// </summary>
    private const int m_kPoolObjects = 64;

    /// <summary>
    /// Required by IButtonHandler; returns this screen's own GameObject.
    /// </summary>
    public GameObject ButtonContainingObject { get { return gameObject; } }
    #region variables

    #region user interface variables
    /// <summary>
    /// Last position of the item popup: closePopup stores it before destroying the popup and
    /// setupPopup places the next popup there, so an inspected item reopens where it was left.
    /// </summary>
    private Vector3 m_itemPopupPosition = new Vector3(0.0f, 0.0f, 0.0f);
    private Camera m_itemShopCamera;
    private GameObject m_pnlMain = null;

    //Main Buttons
    private GameObject m_btnBack;

    //Text Variables
    private UILabel m_lblGold;
    private UILabel m_lblPlat;

    //buttonContainer buttons
    private GameObject m_buttonContainer;
    private GameObject m_chkGold;
    private GameObject m_chkItemsUpgrades;
    private GameObject m_chkPotionsScrolls;
    private GameObject m_chkElixirs;
    private GameObject m_chkPlatinum;

    //Platinum buttons
    private GameObject m_platContainer;
    private GameObject m_btnHandful;
    private GameObject m_btnPile;
    private GameObject m_btnBag;
    private GameObject m_btnSack;
    private GameObject m_btnBox;
    private GameObject m_btnChest;
    private UILabel m_titleHandful;
    private UILabel m_lblBtnHandful;
    private UILabel m_lblPlatBtnHandful;
    private UILabel m_titlePile;
    private UILabel m_lblBtnPile;
    private UILabel m_lblPlatBtnPile;
    private UILabel m_titleBag;
    private UILabel m_lblBtnBag;
    private UILabel m_lblPlatBtnBag;
    private UILabel m_titleSack;
    private UILabel m_lblBtnSack;
    private UILabel m_lblPlatBtnSack;
    private UILabel m_titleBox;
    private UILabel m_lblBtnBox;
    private UILabel m_lblPlatBtnBox;
    private UILabel m_titleChest;
    private UILabel m_lblBtnChest;
    private UILabel m_lblPlatBtnChest;
    //shop items
    private GameObject m_pnlShop;

    //Inventory scroll
    private GameObject m_objScrollInventory;
    private UISprite m_imgInventoryScrollBack;
    private UIScrollBar m_scrollInventory;
    #endregion

    #region general use variables

    private CController m_controller;
    private CGame m_game;
    private UI_NumBox m_buyNumbox;

    private CItemPopup m_itemPopup;
    private CPremiumItemPopup m_premiumItemPopup;

    /// <summary>
    /// Entries of m_premiumItemShopList whose category equals m_currentCategory, in the same order;
    /// index i here corresponds to row i in m_shopItemObjects.
    /// </summary>
    private List<CPremiumShopItem> m_currentCategoryItems;
    /// <summary>
    /// Every item received through AddItem, across all categories; emptyShop clears it.
    /// </summary>
    private List<CPremiumShopItem> m_premiumItemShopList;
    /// <summary>
    /// Rows placed in the scroll panel; Start replaces this initial list with a new one before
    /// createPool fills it.
    /// </summary>
    private List<ShopItem> m_shopItemObjects = new List<ShopItem>(m_kPoolObjects);
    /// <summary>
    /// Row prefab loaded in Start and instantiated by createPool and setUpShopItemObject.
    /// </summary>
    private GameObject m_popupTemplate;

    /// <summary>
    /// FillAtlasManager queues icon textures here and builds the atlas; GetAtlasForSprite hands out
    /// this one manager for every sprite name.
    /// </summary>
    private Texture2DAtlasManager m_iconAtlasManager = new Texture2DAtlasManager();
    private float BOX_SIZE = 48f;
    /// <summary>
    /// Unscaled row width. Start calls createPool before resize, so pooled rows get this initial
    /// value, while rows set up later by setUpShopItemObject get the value that resize derives from
    /// the screen width.
    /// </summary>
    private float m_shopBaseWidth = 214.0f;
    /// <summary>
    /// Reference screen size that the shop panel's clip range was laid out for; resize divides the
    /// clip range by these to get ratios.
    /// </summary>
    private float originalScreenHeight = 320.0f;
    private float originalScreenWidth = 480.0f;

    #endregion
    #region selection variables

    /// <summary>
    /// Premium item being bought or highlighted. ShopDataReceived and buySelectedPremiumItem set
    /// it; BuyItem, NumBox_ConfirmPressed and the selection step in Update read it; BuyItem clears
    /// it after sending.
    /// </summary>
    private CPremiumShopItem m_selectedItem;
    private ShopItem m_selectedShopItem;
    /// <summary>
    /// Set by ShopDataReceived; Update searches the rows for m_selectedItem every frame until one
    /// matches, then clears it.
    /// </summary>
    private bool m_bSelectItemNeeded;

    /// <summary>
    /// Dirty flag set by AddItem, emptyShop and SetCategory; the next Update rebuilds the category
    /// list and rows once and clears it, however many changes came in.
    /// </summary>
    private bool m_listInvalid;
    /// <summary>
    /// Active category as an int matching eItemShopFilterCategories (0 to 4); it starts at 0, the
    /// Gold value.
    /// </summary>
    private int m_currentCategory;
    private int m_maxCategories;

    #endregion

    #region debug flags

    /// <summary>
    /// True from the shop request in Start until Update sees the network command accepted or
    /// rejected.
    /// </summary>
    private bool m_waitingforShopStart = false;

    #endregion

    #endregion

    /// <summary>
    /// Built on first access by BackgroundMaterial and cached afterwards.
    /// </summary>
    private Material m_iconBackground = null;
    /// <summary>
    /// Stays false until setPlatinumBundlePrices fills all six bundle buttons; while false, Update
    /// calls that method again every frame.
    /// </summary>
    private bool m_platiumButtonsSet;

    #region public functions

    // Use this for initialization
    private void Start()
    {
        // Widgets are found first because createPool needs m_pnlShop and m_popupTemplate, and
        // resize needs the platinum container and scroll widgets located here.
        CUtilities.SetUpButtonManager(this);

        m_itemShopCamera = CUtilities.RecursiveFind(gameObject, "ItemShopCamera").GetComponent<Camera>();
        m_pnlMain = GameObject.Find("UIItemShopPanel");
        m_pnlShop = GameObject.Find("pnlShop");
        //text for gold and plat coins
        m_lblGold = GameObject.Find("lblGold").GetComponent<UILabel>();
        m_lblPlat = GameObject.Find("lblPlat").GetComponent<UILabel>();

        var objGold = GameObject.Find("objGold");
        var objPlat = GameObject.Find("objPlat");

        // Gold and platinum counters are scaled evenly on all three axes by the global UI scaling
        // factor.
        var scalling = CController.m_uiScaling;
        objGold.transform.localScale = new Vector3(scalling, scalling, scalling);
        objPlat.transform.localScale = new Vector3(scalling, scalling, scalling);
        //tabs and buttons
        m_btnBack = CUtilities.RecursiveFind(gameObject, "btnBack");
        m_buttonContainer = GameObject.Find("buttonContainer");
        m_chkGold = GameObject.Find("chkGold");
        m_chkItemsUpgrades = GameObject.Find("chkItemsUpgrades");
        // The other four tabs start unchecked; the Gold toggle keeps whatever state the scene
        // gives it.
        m_chkItemsUpgrades.GetComponent<UIToggle>().value = false;
        m_chkPotionsScrolls = GameObject.Find("chkPotionsScrolls");
        m_chkPotionsScrolls.GetComponent<UIToggle>().value = false;
        m_chkElixirs = GameObject.Find("chkElixirs");
        m_chkElixirs.GetComponent<UIToggle>().value = false;
        m_chkPlatinum = GameObject.Find("chkPlatinum");
        m_chkPlatinum.GetComponent<UIToggle>().value = false;

        // platinum
        m_platContainer = CUtilities.RecursiveFind(gameObject, "platContainer");
        // Hidden until the Platinum tab is chosen in changeSelected.
        m_platContainer.SetActive(false);
        m_btnHandful = CUtilities.RecursiveFind(gameObject, "btnHandful");
        m_btnPile = CUtilities.RecursiveFind(gameObject, "btnPile");
        m_btnBag = CUtilities.RecursiveFind(gameObject, "btnBag");
        m_btnSack = CUtilities.RecursiveFind(gameObject, "btnSack");
        m_btnBox = CUtilities.RecursiveFind(gameObject, "btnBox");
        m_btnChest = CUtilities.RecursiveFind(gameObject, "btnChest");

        // Each bundle button has three child labels, "Title", "Label" for the price and
        // "LabelPlat" for the amount text. EnableOrDisableLabel switches all three together while
        // a purchase runs.
        m_titleHandful = RecursiveFindTitle(m_btnHandful);
        m_titlePile = RecursiveFindTitle(m_btnPile);
        m_titleBag = RecursiveFindTitle(m_btnBag);
        m_titleSack = RecursiveFindTitle(m_btnSack);
        m_titleBox = RecursiveFindTitle(m_btnBox);
        m_titleChest = RecursiveFindTitle(m_btnChest);

        m_lblBtnHandful = RecursiveFindLabel(m_btnHandful);
        m_lblBtnPile = RecursiveFindLabel(m_btnPile);
        m_lblBtnBag = RecursiveFindLabel(m_btnBag);
        m_lblBtnSack = RecursiveFindLabel(m_btnSack);
        m_lblBtnBox = RecursiveFindLabel(m_btnBox);
        m_lblBtnChest = RecursiveFindLabel(m_btnChest);

        m_lblPlatBtnHandful = RecursiveFindLabelPlat(m_btnHandful);
        m_lblPlatBtnPile = RecursiveFindLabelPlat(m_btnPile);
        m_lblPlatBtnBag = RecursiveFindLabelPlat(m_btnBag);
        m_lblPlatBtnSack = RecursiveFindLabelPlat(m_btnSack);
        m_lblPlatBtnBox = RecursiveFindLabelPlat(m_btnBox);
        m_lblPlatBtnChest = RecursiveFindLabelPlat(m_btnChest);


        //inv
        m_objScrollInventory = CUtilities.RecursiveFind(gameObject, "objScrollInventory");
        var scrollObj = CUtilities.RecursiveFind(gameObject, "scrollInventory");
        m_scrollInventory = scrollObj.GetComponent<UIScrollBar>();
        var backObj = CUtilities.RecursiveFind(gameObject, "imgInventoryScrollBack");
        // The scroll background sprite is optional; SetHeightOfInvScrollBar checks it for null
        // too.
        if (backObj != null)
        {
            m_imgInventoryScrollBack = backObj.GetComponent<UISprite>();
        }

        // Registers this screen on the game object so network callbacks can reach it, then sends
        // the shop request and makes Update watch the command status. Any exception in this block
        // is swallowed without logging, and m_waitingforShopStart then stays false.
        try
        {
            m_game = GameObject.Find("GameController").GetComponent<CGame>();
            m_game.m_UI_ItemShop = this;
            m_controller = m_game.m_controller;
            m_game.m_controller.m_networkManager.ItemShopNetworkHandler.sendItemShopRequest();
            m_waitingforShopStart = true;
        }
        catch
        {
        }

        m_currentCategoryItems = new List<CPremiumShopItem>();
        m_premiumItemShopList = new List<CPremiumShopItem>();
        m_shopItemObjects = new List<ShopItem>();

        // Counters are formatted with thousands separators and no decimals, e.g. 12345 shows as
        // 12,345 in an English culture.
        m_lblGold.text = string.Format("{0:n0}", m_game.m_playersInvent.getCoins());
        m_lblPlat.text = string.Format("{0:n0}", m_game.m_playersInvent.getPlatCoins());

        // The number box is made from a prefab, parented under the main panel when that exists and
        // placed at local z -25; SetUp makes this screen its owner, so the NumBox_ callbacks below
        // arrive here.
        GameObject numbox = (GameObject)Resources.Load("Prefabs/pnlNumBox");
        GameObject numboxO = (GameObject)Object.Instantiate(numbox);
        m_buyNumbox = numboxO.GetComponent<UI_NumBox>();
        if (m_pnlMain != null)
            m_buyNumbox.transform.parent = m_pnlMain.transform;
        m_buyNumbox.transform.localPosition = new Vector3(0.0f, 0.0f, -25.0f);
        m_buyNumbox.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        m_buyNumbox.name = "pnlNumBox";
        m_buyNumbox.SetUp(this);
        m_popupTemplate = (GameObject)Resources.Load("Prefabs/objShopItem");

        // createPool runs before resize, so pooled rows use the initial row width and the clip
        // range as loaded.
        createPool();
        resize();

        // First attempt at bundle prices; when no bundles exist yet, the labels are cleared and
        // Update keeps retrying.
        setPlatinumBundlePrices();
        EnableCameras();
        m_game.screenFinishedLoading(CGame.GameScreen.ItemShop);
        // Marks an in-app purchase session and subscribes to its three outcomes; each outcome
        // re-enables the buttons that StartPurchase disabled. LeavePage undoes both.
        m_controller.InAppPurchaseInProgress = true;
        m_controller.m_purchaseManager.PurchaseSuccessfulEvent += PurchaseManagerOnPurchaseSuccessfulEvent;
        m_controller.m_purchaseManager.PurchaseFailedEvent += PurchaseManagerOnPurchaseFailedEvent;
        m_controller.m_purchaseManager.PurchaseCancelledEvent += PurchaseManagerOnPurchaseCancelledEvent;
    }

    private UILabel RecursiveFindTitle(GameObject label)
    {
        // Returns the UILabel on the child named "Title" under the given button.
        return RecursiveFind(label, "Title");
    }

    private UILabel RecursiveFindLabel(GameObject label)
    {
        // Returns the UILabel on the child named "Label", which holds the bundle price.
        return RecursiveFind(label, "Label");
    }

    private UILabel RecursiveFindLabelPlat(GameObject label)
    {
        // Returns the UILabel on the child named "LabelPlat", which holds the bundle amount text.
        return RecursiveFind(label, "LabelPlat");
    }

    private static UILabel RecursiveFind(GameObject label, string searchName)
    {
        // Shared lookup: finds a descendant by name through CUtilities and takes its UILabel
        // component.
        return CUtilities.RecursiveFind(label, searchName).GetComponent<UILabel>();
    }

    /// <summary>
    /// Success, failure and cancellation are all handled the same way: bundle buttons, labels and
    /// HUD navigation come back on, and the event argument is ignored.
    /// </summary>
    private void PurchaseManagerOnPurchaseCancelledEvent(object o)
    {
        EnableAllPlatButtons();
    }

    private void PurchaseManagerOnPurchaseFailedEvent(object o)
    {
        EnableAllPlatButtons();
    }

    private void PurchaseManagerOnPurchaseSuccessfulEvent(object o)
    {
        EnableAllPlatButtons();
    }

    /// <summary>
    /// Copies store-formatted prices onto the bundle objects, then writes price and amount text to
    /// the six buttons by list position, from 0 for Handful to 5 for Chest. StartPurchase, by
    /// contrast, finds bundles by bundle ID.
    /// </summary>
    private void setPlatinumBundlePrices()
    {
        var platBundles = m_controller.GetPlatinumBundles();
        // No bundles yet: price labels are blanked and m_platiumButtonsSet stays false, so Update
        // calls this again next frame.
        if (platBundles.Count == 0)
        {
            m_lblBtnHandful.text = string.Empty;
            m_lblBtnPile.text = string.Empty;
            m_lblBtnBag.text = string.Empty;
            m_lblBtnSack.text = string.Empty;
            m_lblBtnBox.text = string.Empty;
            m_lblBtnChest.text = string.Empty;
            return;
        }
        CUtilities.logDebug("Skus count = " + m_controller.m_virtualGoods.Count + " | Bundle list count = " + platBundles.Count);
        // Compares every virtual good with every bundle; SetPrice is called only where ProductId
        // equals the bundle identifier, and the logging inside runs once per pair.
        foreach (var google in m_controller.m_virtualGoods)
        {
            foreach (var bundle in platBundles)
            {
                CUtilities.logDebug("Product ID = " + google.ProductId + " | Price = " + google.FormattedPrice + " | Title = " + google.Title);
                CUtilities.logDebug("Bundle Indentifier = " + bundle.GetBundleIdentifier());
                if (google.ProductId == bundle.GetBundleIdentifier())
                {
                    CUtilities.logDebug("Found Matching ID");
                    bundle.SetPrice(google.FormattedPrice);
                }
            }
        }
        m_lblBtnHandful.text = platBundles[0].GetPrice();
        m_lblBtnPile.text = platBundles[1].GetPrice();
        m_lblBtnBag.text = platBundles[2].GetPrice();
        m_lblBtnSack.text = platBundles[3].GetPrice();
        m_lblBtnBox.text = platBundles[4].GetPrice();
        m_lblBtnChest.text = platBundles[5].GetPrice();

        //Change text to amounts
        m_lblPlatBtnHandful.text = platBundles[0].GetBundleText();
        m_lblPlatBtnPile.text = platBundles[1].GetBundleText();
        m_lblPlatBtnBag.text = platBundles[2].GetBundleText();
        m_lblPlatBtnSack.text = platBundles[3].GetBundleText();
        m_lblPlatBtnBox.text = platBundles[4].GetBundleText();
        m_lblPlatBtnChest.text = platBundles[5].GetBundleText();

        // Set only after all six buttons are written, which ends the retry in Update.
        m_platiumButtonsSet = true;
    }

    private void EnableCameras()
    {
        m_itemShopCamera.enabled = true;
    }

    private void resize()
    {
        // Row width is 45% of the screen width stored without UI scaling; e.g. a 960-wide screen
        // with scaling 2 gives 432 / 2 = 216.
        var shopWidth = Screen.width * 0.45f;
        m_shopBaseWidth = shopWidth / CController.m_uiScaling; //stores the unscaled size for back compatibility

        CController.resizeObject(m_btnBack);
        CController.resizeObject(m_buttonContainer);

        //Platinum container size
        var scale = Mathf.Min((Screen.height * 0.87f) / 290.0f, (Screen.width * 0.42f) / 200.0f);
        m_platContainer.transform.localScale = new Vector3(scale, scale, 1.0f);

        m_pnlShop.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);

        UIPanel pnlShops = m_pnlShop.GetComponent<UIPanel>();
        Vector4 defaultClip = pnlShops.clipRange;

        // The clip range (x, y centre and z, w size) is turned into fractions of the 480x320
        // reference and applied to the real screen; a clip width of 200 becomes 400 on a 960-wide
        // screen.
        float xClipRatio = defaultClip.z / originalScreenWidth;
        float yClipRatio = defaultClip.w / originalScreenHeight;
        float xOffsetRatio = defaultClip.x / originalScreenWidth;
        float yOffsetRatio = defaultClip.y / originalScreenHeight;

        shopWidth = xClipRatio * Screen.width;
        float shopHeight = yClipRatio * Screen.height;

        float xOffset = xOffsetRatio * Screen.width;
        float yOffset = yOffsetRatio * Screen.height;

        m_pnlShop.GetComponent<UIPanel>().clipRange = new Vector4(xOffset, yOffset, shopWidth, shopHeight);

        CController.resizeObject(m_objScrollInventory);
        // The scroll bar is given 78% of the screen height in unscaled units; 640 high with
        // scaling 2 gives 499.2 / 2 = 249.6.
        var scrollBarHeight = Screen.height * 0.78f;
        var scrollBarHeightScaled = scrollBarHeight / CController.m_uiScaling;
        SetHeightOfInvScrollBar(scrollBarHeightScaled);
    }

    internal void layout()
    {
        // Called from Update once the shop request is answered. It builds the icon atlas from all
        // received items and refreshes the coin counters; the null checks let it run even if
        // lookups in Start failed.
        FillAtlasManager();
        if (m_game != null)
        {
            if (m_lblGold != null)
                m_lblGold.text = string.Format("{0:n0}", m_game.m_playersInvent.getCoins());
            if (m_lblPlat != null)
                m_lblPlat.text = string.Format("{0:n0}", m_game.m_playersInvent.getPlatCoins());
        }
    }

    private void SetHeightOfInvScrollBar(float height)
    {
        // The background and foreground widgets get the requested height minus however much taller
        // the background sprite already is than the scroll background; the sprite then ends 30
        // taller. With height 250, sprite 280 and background 250, the offset is 30, the widgets
        // become 220 and the sprite 250.
        float backgroundSpriteOffset = 0f;
        if (m_imgInventoryScrollBack != null)
        {   //set the scroll back height
            var localScale = m_imgInventoryScrollBack.transform.localScale;
            localScale.y = height;
            backgroundSpriteOffset = m_imgInventoryScrollBack.height - m_scrollInventory.backgroundWidget.height;
        }
        var scrollBackHeight = m_scrollInventory.backgroundWidget.height;
        // Cast to int truncates, so 249.6 with no sprite offset becomes 249.
        scrollBackHeight = (int)(height - backgroundSpriteOffset);
        m_scrollInventory.backgroundWidget.height = scrollBackHeight;
        m_scrollInventory.foregroundWidget.height = scrollBackHeight;
        // Like the check above, this line applies only when the background sprite exists.
        if (m_imgInventoryScrollBack != null)
            m_imgInventoryScrollBack.height = m_scrollInventory.backgroundWidget.height + 30;
    }

    void Update()
    {
        #region shopDataLoaded


        // Rebuilds at most once per frame, so many AddItem calls in one frame cause a single
        // rebuild.
        if (m_listInvalid)
        {
            SetUpCurrentCategoryList();
            setUpShopItemObject();
            m_listInvalid = false;
        }

        // Pending selection: when no row matches yet, or there are no rows, the flag stays set and
        // the search repeats next frame.
        if (m_bSelectItemNeeded)
        {
            var found = false;
            if (m_shopItemObjects.Count > 0)
            {
                for (int i = 0; i < m_currentCategoryItems.Count && !found; i++)
                {
                    if (m_shopItemObjects[i].GetPremiumStockID() == m_selectedItem.GetStockID())
                    {
                        SelectShopItem(m_shopItemObjects[i]);
                        found = true;
                        m_bSelectItemNeeded = false;

                        // Items in the last three rows scroll fully to the end (value 1). For the
                        // others the value is the row offset over the total list height; with
                        // scaling 1, i = 5 of 20, first row at y -65 and panel at 0, that is (260
                        // - 65) / 1300 = 0.15.
                        if (i >= (m_shopItemObjects.Count - 3))
                        {
                            m_scrollInventory.value = 1;
                        }
                        else
                        {
                            var posShopItem = m_shopItemObjects[0].transform.localPosition;
                            var posPanel = m_pnlShop.transform.localPosition;
                            float itemYPos = ((i - 1) * 65 * CController.m_uiScaling) + posShopItem.y + posPanel.y;
                            float scrollR = m_currentCategoryItems.Count * 65 * CController.m_uiScaling;
                            m_scrollInventory.value = (float)(itemYPos / scrollR);
                        }
                    }
                }
            }
        }

        #endregion
        #region startup check for shop

        if(m_waitingforShopStart)
        {
            // Accepted and rejected both stop the wait and run layout; a rejection also shows an
            // alert with the network reply text.
            if (m_game.m_controller.m_networkManager.m_currentCommandStatus == NetworkCommandStatus.Accepted)
            {
                m_waitingforShopStart = false;
                layout();
            }
            else if (m_game.m_controller.m_networkManager.m_currentCommandStatus == NetworkCommandStatus.Rejected)
            {
                m_waitingforShopStart = false;
                layout();
                m_game.m_controller.CreateAlert("Error", m_game.m_controller.m_networkManager.m_currentNetworkCommandReplyString);
            }
        }

        #endregion

        // Keeps retrying until the bundle list is available and the buttons are filled.
        if (!m_platiumButtonsSet)
        {
            setPlatinumBundlePrices();
        }
    }

    #region Selected
    private void changeSelected(eItemShopFilterCategories changeSelectedTo)
    {
        // All five toggles are cleared and the bundle buttons hidden before the requested tab is
        // checked, so at most one tab is left on.
        m_chkGold.GetComponent<UIToggle>().value = false;
        m_chkItemsUpgrades.GetComponent<UIToggle>().value = false;
        m_chkPotionsScrolls.GetComponent<UIToggle>().value = false;
        m_chkElixirs.GetComponent<UIToggle>().value = false;
        m_chkPlatinum.GetComponent<UIToggle>().value = false;

        showPlatinumButtons(false);

        switch (changeSelectedTo)
        {
            case eItemShopFilterCategories.Gold:
                m_chkGold.GetComponent<UIToggle>().value = true;
                SetCategory(0);
                break;
            case eItemShopFilterCategories.ItemsAndUpgrades:
                m_chkItemsUpgrades.GetComponent<UIToggle>().value = true;
                SetCategory(1);
                break;
            case eItemShopFilterCategories.PotionsAndScrolls:
                m_chkPotionsScrolls.GetComponent<UIToggle>().value = true;
                SetCategory(2);
                break;
            case eItemShopFilterCategories.Elixirs:
                m_chkElixirs.GetComponent<UIToggle>().value = true;
                SetCategory(3);
                break;
            case eItemShopFilterCategories.Platinum:
                m_chkPlatinum.GetComponent<UIToggle>().value = true;
                SetCategory(4);
                // Only the Platinum tab shows the bundle purchase buttons as well as switching the
                // category.
                showPlatinumButtons(true);
                break;
        }
    }
    #endregion
    #region ShopPressed
    private void ShopItemPressed(GameObject button)
    {
        // Finds the row whose chkItemBack object was clicked, opens the premium popup for the
        // category item with that row's stock ID, and marks the row selected.
        CUtilities.logDebug("ShopItemPressed");
        ShopItem theClickedPreviewItem = null;

        for (int i = 0; i < m_shopItemObjects.Count && theClickedPreviewItem == null; i++)
        {
            ShopItem si = m_shopItemObjects[i];
            if (si.m_chkItemBack.gameObject == button)
            {
                theClickedPreviewItem = si;
                for (int j = 0; j < m_currentCategoryItems.Count; j++)
                {
                    CPremiumShopItem psi = m_currentCategoryItems[i];
                    if (m_currentCategoryItems[j].GetStockID() == theClickedPreviewItem.GetPremiumStockID())
                    {
                        setUpPremiumPopup(m_currentCategoryItems[j], si);
                    }

                }
            }
            SelectShopItem(theClickedPreviewItem);
        }
    }
    private void SelectShopItem(ShopItem selectedItem)
    {
        // Only the given row is marked Selected and every other row is unmarked; passing null
        // unmarks them all. Null entries are logged and skipped.
        m_selectedShopItem = selectedItem;
        for (int i = 0; i < m_shopItemObjects.Count; i++)
        {
            ShopItem si = m_shopItemObjects[i];
            if (si != null)
            {
                if (si == m_selectedShopItem)
                {
                    si.Selected = true;
                }
                else
                {
                    si.Selected = false;
                }
            }
            else
            {
                CUtilities.logDebug("null shop item, waaaaaat");
            }
        }
    }

    private void showPlatinumButtons(bool show)
    {
        // Activates or deactivates the platinum container together with all its children.
        CUtilities.SetActiveRecursively(m_platContainer, show);
    }

    #endregion
    #region Shop_Item_list
    internal void emptyShop()
    {
        // Clears both item lists and marks them dirty, so the next Update hides every row and
        // shows none.
        m_currentCategoryItems.Clear();
        m_premiumItemShopList.Clear();
        m_listInvalid = true;
    }

    private void clearShopItemObjects()
    {
        // Destroys each row's GameObject and empties the list; the slots are nulled one by one
        // before Clear.
        if (m_shopItemObjects != null)
        {
            for (int i = 0; i < m_shopItemObjects.Count; i++)
            {
                Destroy(m_shopItemObjects[i].gameObject);
                m_shopItemObjects[i] = null;
            }
            m_shopItemObjects.Clear();
        }
    }

    private void clearCategoryList()
    {
        if (m_currentCategoryItems != null)
        {
            for (int i = 0; i < m_currentCategoryItems.Count; i++)
            {
                m_currentCategoryItems[i] = null;
            }
            m_currentCategoryItems.Clear();
        }
    }

    internal void AddItem(int stockID, int itemTemplateID, int quantity, int price, string name, string description, int category)
    {
        // Ignored when m_game is null. Stock IDs are not checked for duplicates, so every call
        // adds an entry and marks the list dirty.
        if (m_game != null)
        {
            var newID = new CPremiumShopItem(m_game, stockID, itemTemplateID, quantity, price, name, description, category);
            m_premiumItemShopList.Add(newID);

            m_listInvalid = true;
        }
    }

    internal void SetItemsItemTemplate(int stockID, int itemTemplateID)
    {
        // Gives every entry with this stock ID the new template through the master items manager;
        // with no match nothing changes.
        for (int i = 0; i < m_premiumItemShopList.Count; i++)
        {
            if (m_premiumItemShopList[i].GetStockID() == stockID)
            {
                m_premiumItemShopList[i].SetItemTemplate(m_controller.m_masterItemsManager, itemTemplateID);
            }
        }
    }

    #endregion
    #region Functions For Buying Items
    internal void BuyItem(int itemID)
    {
        if (m_game != null && m_selectedItem != null)
        {
            // Sends a buy request for one unit only when itemID equals the selected stock ID, then
            // clears the selection, so repeat calls do nothing until an item is selected again.
            if (m_selectedItem.GetStockID() == itemID) // security check
            {
                m_game.m_controller.m_networkManager.ItemShopNetworkHandler.requestBuyItemShopItem(m_selectedItem.GetStockID(), 1);
                m_selectedItem = null;
            }
        }
    }

    #endregion
    #region communication from network callbacks
    internal void ShopDataReceived()
    {
        // Applies opening-page data that asks for this shop: action ID 0 is an item template ID, 2
        // a category.
        var opened = false;
        int openingUnitID = -1;
        int openingActionID = -1;
        int OpeningCategory = -1;

        COpenPageInfo open = m_game.GetOpeningPageData();
        List<int> openingActionIDs = open.GetActionIDs();
        if (open.GetOpenPageID() == (int)eCharacterSelectDataFlags.PopInItemShop)
        {
            if (openingActionIDs.Count > 0)
            {
                openingUnitID = openingActionIDs[0];
            }
            if (openingActionIDs.Count > 1)
            {
                openingActionID = openingActionIDs[1];
            }
            if (openingActionIDs.Count > 2)
            {
                OpeningCategory = openingActionIDs[2];
            }

            // The request is consumed here by resetting the page ID to -1 and clearing the IDs, so
            // it runs only once.
            open.SetOpenPageID(-1);
            openingActionIDs.Clear();

            CPremiumShopItem shopItem = null;
            int myShopIndex = -1;
            // A template ID takes priority over the category. If no item has that template,
            // nothing changes, and the category is not tried either.
            if (openingUnitID >= 0)
            {
                for (int i = 0; i < m_premiumItemShopList.Count && !opened; i++)
                {
                    CPremiumShopItem psi = m_premiumItemShopList[i];
                    if (psi != null && psi.GetItemTemplate() != null)
                    {
                        if (psi.GetItemTemplate().GetID() == openingUnitID)
                        {
                            shopItem = psi;
                            myShopIndex = i;
                            opened = true;
                        }
                    }
                }
                if (shopItem != null)
                {
                    // Switches to the item's tab, then Update highlights the row and scrolls to it
                    // once the rebuilt rows contain it.
                    changeSelected((eItemShopFilterCategories)shopItem.GetCategory());
                    m_selectedItem = shopItem;
                    m_bSelectItemNeeded = true;
                }
            }
            else if (OpeningCategory >= 0)
            {
                changeSelected((eItemShopFilterCategories)OpeningCategory);
            }
        }
    }

    #endregion

    #endregion
    #region private functions

    #region shop_list

    private void SetCategory(int newCategory)
    {
        // Values above Platinum (4) are ignored; only a real change marks the list dirty, so
        // choosing the current tab again does not rebuild.
        if (newCategory > (int)eItemShopFilterCategories.Platinum)
            return;

        if (m_currentCategory != newCategory)
        {
            m_currentCategory = newCategory;
            m_listInvalid = true;
        }
    }
    private void SetUpCurrentCategoryList()
    {
        // Keeps the order of m_premiumItemShopList, which fixes the row order on screen.
        clearCategoryList();
        for (int i = 0; i < m_premiumItemShopList.Count; i++)
        {
            if (m_premiumItemShopList[i].GetCategory() == m_currentCategory)
            {
                m_currentCategoryItems.Add(m_premiumItemShopList[i]);
            }
        }
    }
    private void createPool()
    {
        // Row height is 65 units times UI scaling.
        var shopItemHeight = 65f * CController.m_uiScaling;

        // Row i is placed at y = -height + i * height, so with scaling 1 row 0 sits at -65 and row
        // 3 at 130. X sits at the clip range edge on the side where the clip centre x lies, minus
        // 50; a clip x of 100 and width 200 give 150.
        for (int i = 0; i < m_kPoolObjects; i++)
        {
            GameObject shopObject = (GameObject)Object.Instantiate(m_popupTemplate);
            ShopItem shopItem = shopObject.GetComponent<ShopItem>();
            if (m_pnlShop != null)
            {
                shopItem.transform.parent = m_pnlShop.transform;
            }
            if (m_pnlShop != null)
            {
                shopItem.transform.parent = m_pnlShop.transform;
                var pnlShops = m_pnlShop.GetComponent<UIPanel>().clipRange;

                float xOffset;
                if (pnlShops.x < 0)
                {
                    xOffset = -(pnlShops.z / 2);
                }
                else
                {
                    xOffset = pnlShops.z / 2;
                }

                float yOffset = pnlShops.w / 2;
                shopItem.transform.localPosition = new Vector3(pnlShops.x + xOffset - 50.0f, -shopItemHeight, m_pnlShop.transform.localPosition.z);
            }
            shopItem.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
            shopItem.SetShopWidth(m_shopBaseWidth);
            shopItem.gameObject.layer = m_pnlShop.gameObject.layer;
            CController.resizeObject(shopItem.gameObject);
            shopItem.SetPos(new Vector3(shopItem.transform.localPosition.x, shopItem.transform.localPosition.y + (i * shopItemHeight), shopItem.transform.localPosition.z));
            // Rows are filled with placeholder data until setUpShopItemObject assigns a real item.
            shopItem.SetData("blue_glowstone", (i + "pool of objects"), 5678, this);

            // The row's background gets a UIDragScrollView, so dragging a row scrolls the shop
            // panel.
            var iconItemCoinBackground = shopItem.transform.Find("chkItemBack").gameObject;
            iconItemCoinBackground.AddComponent<UIDragScrollView>();
            iconItemCoinBackground.GetComponent<UIDragScrollView>().scrollView = m_pnlShop.GetComponent<UIScrollView>();

            UISprite coins = shopItem.transform.Find("imgShopItemCoins").GetComponent<UISprite>();
            coins.spriteName = "icon_overlay_coins_plat";
            // Clicks are routed to ShopItemPressed, through a UIEventListener when the row has a
            // chkItemBack and through the row's ClickFunction otherwise.
            if (shopItem.m_chkItemBack != null && shopItem.m_chkItemBack.gameObject != null)
            {
                UIEventListener.Get(shopItem.m_chkItemBack.gameObject).onClick += ShopItemPressed;
            }
            else
            {
                shopItem.ClickFunction = ShopItemPressed;
            }

            // Pooled rows stay hidden until setUpShopItemObject uses them.
            shopItem.gameObject.active = false;
            m_shopItemObjects.Add(shopItem);
        }
    }
    /// <summary>
    /// Hides every row, then gives each category item with a template the row of the same index, or
    /// a newly instantiated one past the pool, and places and fills it. An item without a template
    /// is skipped, leaving its row slot hidden.
    /// </summary>
    private void setUpShopItemObject()
    {
        if (m_game == null)
        {
            return;
        }

        var centerOffset = new Vector3(10, 10, -10);
        centerOffset *= CController.m_uiScaling;
        
        var shopItemHeight = 65f * CController.m_uiScaling;
        for (int j = 0; j < m_shopItemObjects.Count; j++)
        {
            m_shopItemObjects[j].gameObject.SetActive(false);
        }

        for (int i = 0; i < m_currentCategoryItems.Count; i++)
        {
            GameObject newShopItem = null;
            ShopItem si = null;
            CItem itm = m_currentCategoryItems[i].GetItem();
            CItemTemplate it = itm.m_itemTemplate;
            if (it == null)
            {
                continue;
            }

            var usingPool = false;

            // Row index equals item index, so items beyond the rows present get new instances.
            if (i < m_shopItemObjects.Count)
            {
                ShopItem shopObject = m_shopItemObjects[i];
                if (shopObject != null)
                {
                    newShopItem = shopObject.gameObject;
                    si = shopObject;
                    si.gameObject.active = true;
                    usingPool = true;
                }
            }
            if (newShopItem == null)
            {
                newShopItem = (GameObject)Object.Instantiate(m_popupTemplate);
            }

            if (si == null)
            {
                si = newShopItem.GetComponent<ShopItem>();
                UISprite coins = si.transform.Find("imgShopItemCoins").GetComponent<UISprite>();
                coins.spriteName = "icon_overlay_coins_plat";
            }

            // The player's gender selects which icon image the template supplies.
            GENDER playerGender = m_game.GetPlayer().GetGender();

            if (m_pnlShop != null)
            {
                si.SetTemplate(it);
                si.transform.parent = m_pnlShop.transform;
                var pnlShops = m_pnlShop.GetComponent<UIPanel>().clipRange;

                float xOffset;
                if (pnlShops.x < 0)
                {
                    xOffset = -(pnlShops.z / 2);
                }
                else
                {
                    xOffset = pnlShops.z / 2;
                }

                float yOffset = pnlShops.w / 2;
                // Same edge rule as createPool but without the 50-unit shift on x.
                si.transform.localPosition = new Vector3(pnlShops.x + xOffset, -shopItemHeight, m_pnlShop.transform.localPosition.z);

            }

            si.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

            si.SetShopWidth(m_shopBaseWidth);

            si.gameObject.layer = m_pnlShop.gameObject.layer;

            CController.resizeObject(si.gameObject);
            si.SetPos(new Vector3(si.transform.localPosition.x, si.transform.localPosition.y + (i * shopItemHeight), si.transform.localPosition.z));

            si.SetData(it.getIconImage(playerGender), m_currentCategoryItems[i].GetName(), m_currentCategoryItems[i].GetPrice(), this, m_currentCategoryItems[i].GetStockID());
            GameObject label = CUtilities.RecursiveFind(si.gameObject, "lblItemStack");
            UILabel stackLabel = CUtilities.RecursiveFind(si.gameObject, "lblItemStack").GetComponent<UILabel>();
            // The stack count appears only for quantities above 1; otherwise it is set to "0" and
            // hidden.
            if (label != null && stackLabel != null)
            {
                if (m_currentCategoryItems[i].GetItem().getNumber() > 1)
                {
                    stackLabel.active = true;
                    stackLabel.text = m_currentCategoryItems[i].GetItem().getNumber().ToString();
                }
                else
                {
                    stackLabel.text = "0";
                    stackLabel.active = false;
                }
            }


            // Pooled rows already had their click handler added in createPool; only new rows are
            // hooked and appended here, so no row is subscribed twice.
            if (usingPool == false)
            {
                if (si.m_chkItemBack != null && si.m_chkItemBack.gameObject != null)
                {
                    UIEventListener.Get(si.m_chkItemBack.gameObject).onClick += ShopItemPressed;
                }
                else
                {
                    si.ClickFunction = ShopItemPressed;
                }
                m_shopItemObjects.Add(si);
            }
        }
        // Returns the scroll view to its starting position after the rows change.
        m_pnlShop.GetComponent<UIScrollView>().ResetPosition();
    }

    /// <summary>
    /// Queues the icon for every received item, across all categories, under "Icons/" and builds
    /// one atlas with the unlit transparent shader. Items without a template are logged and
    /// skipped, and repeated icon names are not merged.
    /// </summary>
    private void FillAtlasManager()
    {
        if (m_game == null)
        {
            return;
        }
        List<string> items = new List<string>();
        for (int i = 0; i < m_premiumItemShopList.Count; i++)
        {
            CItem itm = m_premiumItemShopList[i].GetItem();
            CItemTemplate it = itm.m_itemTemplate;
            if (it == null)
            {
                CUtilities.logDebug("can't find template " + itm.m_ServerInventoryID);
                continue;
            }
            items.Add(itm.m_itemTemplate.getIconImage(m_game.GetPlayer().GetGender()));
        }


        List<string> iconsUsed = new List<string>();
        iconsUsed.AddRange(items);

        for (int i = 0; i < iconsUsed.Count; i++)
        {
            m_iconAtlasManager.AddTextureNameToLoadList("Icons/" + iconsUsed[i]);
        }
        m_iconAtlasManager.BuildAtlasList("Unlit/Transparent Colored");
    }

    #endregion

    private void StartPurchase(int realPurchaseId)
    {
        CUtilities.logDebug("Beginning Real Money Transaction...");
        // The bundle is found by bundle ID, not list position; the purchase starts with its store
        // identifier, and the buttons stay disabled until a purchase event calls
        // EnableAllPlatButtons.
        var bundle = m_controller.GetPlatinumBundles().Find(x => x.GetBundleID() == realPurchaseId);
        CUtilities.logDebug("Purchasing plat bundle: " + bundle.GetBundleID() + " : " + bundle.GetBundleIdentifier() + " : " + bundle.GetBundleText());
        m_controller.m_purchaseManager.BeginPurchase(bundle.GetBundleIdentifier());
        DisableAllPlatButtons();
    }

    private void DisableAllPlatButtons()
    {
        EnableOrDisableAllPlatButtons(false);
        // Also turns off HUD navigation, so the screen cannot be left while the purchase runs.
        CGame.SwitchHUD.DisableNavigation();
    }

    private void EnableAllPlatButtons()
    {
        EnableOrDisableAllPlatButtons(true);
        CGame.SwitchHUD.EnableNavigation();
    }

    private void EnableOrDisableAllPlatButtons(bool enable)
    {
        // The back button is switched with the bundle buttons, so it is disabled during a purchase
        // as well.
        EnableOrDisableButton(m_btnBack, enable);
        EnableOrDisableButton(m_btnSack, enable);
        EnableOrDisableButton(m_btnHandful, enable);
        EnableOrDisableButton(m_btnPile, enable);
        EnableOrDisableButton(m_btnBag, enable);
        EnableOrDisableButton(m_btnBox, enable);
        EnableOrDisableButton(m_btnChest, enable);

        EnableOrDisableLabel(m_titleHandful, m_lblBtnHandful, m_lblPlatBtnHandful, enable);
        EnableOrDisableLabel(m_titlePile, m_lblBtnPile, m_lblPlatBtnPile, enable);
        EnableOrDisableLabel(m_titleBag, m_lblBtnBag, m_lblPlatBtnBag, enable);
        EnableOrDisableLabel(m_titleSack, m_lblBtnSack, m_lblPlatBtnSack, enable);
        EnableOrDisableLabel(m_titleBox, m_lblBtnBox, m_lblPlatBtnBox, enable);
        EnableOrDisableLabel(m_titleChest, m_lblBtnChest, m_lblPlatBtnChest, enable);
    }

    private void EnableOrDisableButton(GameObject buttonGameObject, bool enable)
    {
        // Sets isEnabled on the object's UIButton component.
        buttonGameObject.GetComponent<UIButton>().isEnabled = enable;
    }

    private void EnableOrDisableLabel(Behaviour titleObject, Behaviour labelObject, Behaviour labelPlatObject, bool enable)
    {
        // Turns the title, price and amount labels on or off together.
        titleObject.enabled = enable;
        labelObject.enabled = enable;
        labelPlatObject.enabled = enable;
    }

    public void ButtonPressed(GameObject button)
    {
        // Dispatch is by object identity; a button not listed here is ignored. Bundle buttons pass
        // the fixed IDs 0 to 5 to StartPurchase.
        if (button == m_btnBack)
        {
            if (m_game != null)
                m_game.setNextScreen(CGame.GameScreen.Game);
        }
        else if (button == m_chkGold)
        {
            changeSelected(eItemShopFilterCategories.Gold);
        }
        else if (button == m_chkItemsUpgrades)
        {
            changeSelected(eItemShopFilterCategories.ItemsAndUpgrades);
        }
        else if (button == m_chkPotionsScrolls)
        {
            changeSelected(eItemShopFilterCategories.PotionsAndScrolls);
        }
        else if (button == m_chkElixirs)
        {
            changeSelected(eItemShopFilterCategories.Elixirs);
        }
        else if (button == m_chkPlatinum)
        {
            changeSelected(eItemShopFilterCategories.Platinum);
        }
        else if (button == m_btnHandful)
        {
            StartPurchase(0);
        }
        else if (button == m_btnPile)
        {
            StartPurchase(1);
        }
        else if (button == m_btnBag)
        {
            StartPurchase(2);
        }
        else if (button == m_btnSack)
        {
            StartPurchase(3);
        }
        else if (button == m_btnBox)
        {
            StartPurchase(4);
        }
        else if (button == m_btnChest)
        {
            StartPurchase(5);
        }
    }

    #endregion
    #region numbox
    private void ShowNumItem(bool show, CPremiumShopItem thePremiumItem)
    {
        // Any open item popup is closed before the number box opens or closes.
        if (m_itemPopup != null)
        {
            closePopup();
        }
        if (show)
        {
            CUtilities.logDebug("ShowNumItem attempting to open");
            int max = 0;
            // A free item is capped at 1; otherwise the maximum is what the player can afford by
            // integer division, e.g. 250 platinum at price 60 gives 4.
            if (thePremiumItem.GetPrice() == 0)
            {
                max = 1;
            }
            else
            {
                max = m_game.m_playersInvent.m_platCoins / thePremiumItem.GetPrice();
            }
            m_buyNumbox.Open(1, max, "Select number of items", 1, thePremiumItem.GetStockID());
        }
        else
        {
            m_buyNumbox.Close();
        }
    }
    public void NumBox_NumberChanged(ref int newNumber, UI_NumBox numBox)
    {

    }

    public void NumBox_ConfirmPressed(int finalValue, UI_NumBox numBox)
    {
        // Buys the chosen quantity of m_selectedItem, which buySelectedPremiumItem set before
        // opening the box.
        m_game.m_controller.m_networkManager.ItemShopNetworkHandler.requestBuyItemShopItem(m_selectedItem.GetStockID(), finalValue);
    }

    public void NumBox_CancelPressed(UI_NumBox numBox)
    {

    }

    public void NumBox_BoxClosed(UI_NumBox numBox)
    {

    }
    #endregion
    #region popup realted functions and button functions
    private void setUpPremiumPopup(CPremiumShopItem premiumShopItem, ShopItem shopItem)
    {
        if (premiumShopItem == null || shopItem == null)
        {
            return;
        }

        // Only one premium popup exists at a time; an old one is destroyed before the new one is
        // made.
        if (m_premiumItemPopup != null)
        {
            m_premiumItemPopup.Destroy();
            m_premiumItemPopup = null;
        }

        m_premiumItemPopup = new CPremiumItemPopup(m_game, this, m_pnlMain, premiumShopItem, shopItem, 0.0f, 0.0f, premiumShopItem.GetStockID(), BOX_SIZE);
        m_premiumItemPopup.show(true);
        m_premiumItemPopup.showPrice(true);

        int itemCost = premiumShopItem.GetPrice();
        m_premiumItemPopup.SetPrice(itemCost);
        // Buying is offered only when the price is within the player's platinum, e.g. price 60
        // with 50 platinum shows buy unavailable.
        if (itemCost <= m_game.m_playersInvent.m_platCoins)
        {
            m_premiumItemPopup.showBuy(true); //can buy actual item
        }
        else
        {
            m_premiumItemPopup.showBuy(false); //show we cannot buy this item
        }

        m_premiumItemPopup.showViewItem(true);

        m_premiumItemPopup.setLayer(10);

        // Closes any item popup so it does not stay open alongside the new premium popup.
        closePopup();
    }

    private void showPremiumPopup(bool show)
    {
        if (m_premiumItemPopup != null)
        {
            m_premiumItemPopup.show(show);

            // Affordability is checked again every time the popup is shown or hidden.
            int itemCost = m_premiumItemPopup.GetPremiumShopItem().GetPrice();
            if (itemCost <= m_game.m_playersInvent.m_platCoins)
            {
                m_premiumItemPopup.showBuy(true); //can buy actual item
            }
            else
            {
                m_premiumItemPopup.showBuy(false); //show we cannot buy this item
            }
        }
    }

    private void setupPopup(CItem item)
    {
        if (item == null)
        {
            return;
        }
        closePopup();

        // The new item popup is placed at the position remembered from the last one closed.
        m_itemPopup = new CItemPopup(m_game, this, m_pnlMain, item.m_itemTemplate, 0.0f, 0.0f, item.m_ServerInventoryID, BOX_SIZE);

        m_itemPopup.showBack(true);

        m_itemPopup.setLayer(10);
        m_itemPopup.SetPosition(m_itemPopupPosition);
    }

    public void equipSelectedItem(int serverID)
    {
    }
    public void unEquipSelectedItem(int serverID)
    {
    }
    public void sellSelectedItem(int serverID)
    {
    }
    public void buySelectedItem(int serverID)
    {
    }
    public void useSelectedItem(int serverID)
    {
    }
    public void dropSelectedItem(int serverID)
    {
    }
    public void backToPremiumPopup(int serverID)
    {
        // Returns from the item view: the premium popup is shown again and the item popup is
        // destroyed.
        showPremiumPopup(true);
        closePopup();
    }

    public void closePopup()
    {
        if (m_itemPopup != null)
        {
            // The position is saved before destroying, for setupPopup to reuse.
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

    #endregion
    #region iIcon 

    public void IconPressed(GameObject gameObject)
    {
    }
    public void IconUp(GameObject gameObject)
    {
    }
    public void IconDragged(GameObject gameObject)
    {
    }
    public void IconDragged(GameObject gameObject, Vector2 dragAmount)
    {
    }

    public void IconClicked(GameObject gameObject)
    {
    }

    public Material BackgroundMaterial
    {
        get
        {
            Texture2D tex = null;
            // The material is made once, on first access, from an icon texture with the unlit
            // transparent shader, and reused after that.
            if (m_iconBackground == null)
            {
                CUtilities.logDebug("Invent Loading inv_rightboxiconbg");
                tex = (Texture2D)Resources.Load("Icons/inv_rightboxiconbg");
                m_iconBackground = new Material(Shader.Find("Unlit/Transparent Colored"));
                m_iconBackground.SetTexture("_MainTex", tex);
            }
            return m_iconBackground;
        }
    }

    public Texture2DAtlasManager GetAtlasForSprite(string texName)
    {
        // texName is ignored; every sprite uses the one shared atlas manager.
        return m_iconAtlasManager;
    }

    #endregion

    public void buySelectedPremiumItem(int serverID)       //iPremiumItemPopupHandler overrides 
    {
        // purchase item
        m_selectedItem = m_premiumItemPopup.GetPremiumShopItem();

        if (m_selectedItem.GetItem().getIsStackable())
        {
            ShowNumItem(true, m_selectedItem);
        }
        else
        {
            BuyItem(serverID);
        }
    }
    public void viewItem(int serverID)      //iPremiumItemPopupHandler overrides 
    {
        // open inspect item
        ShopItem spItem = m_premiumItemPopup.GetShopItem();
        if (spItem != null)
        {
            CItem theItem = new CItem(spItem.ItemTemplate);

            if (theItem != null)
            {
                theItem.m_ServerInventoryID = spItem.ItemTemplate.GetID();
                setupPopup(theItem);
                showPremiumPopup(false);
            }
        }
    }
    public void closePremiumPopup()
    {
        if (m_premiumItemPopup != null)
        {
            m_premiumItemPopup.Destroy();
            m_premiumItemPopup = null;
        }
    }

    internal void LeavePage()
    {
        // Must run when leaving, to end the purchase session and drop the three subscriptions made
        // in Start; without it the purchase manager keeps references to this screen's handlers.
        m_controller.InAppPurchaseInProgress = false;
        m_controller.m_purchaseManager.PurchaseSuccessfulEvent -= PurchaseManagerOnPurchaseSuccessfulEvent;
        m_controller.m_purchaseManager.PurchaseFailedEvent -= PurchaseManagerOnPurchaseFailedEvent;
        m_controller.m_purchaseManager.PurchaseCancelledEvent -= PurchaseManagerOnPurchaseCancelledEvent;
    }

    /// <summary>
    /// Values 0 to 4 match the category numbers stored on items and in m_currentCategory;
    /// SetCategory ignores anything above Platinum.
    /// </summary>
    public enum eItemShopFilterCategories
    {
        Gold = 0,
        ItemsAndUpgrades,
        PotionsAndScrolls,
        Elixirs,
        Platinum
    }
}
