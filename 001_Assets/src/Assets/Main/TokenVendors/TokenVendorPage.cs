/*
 * Runs the token vendor screen in Unity with NGUI. On Awake it finds the scene widgets and
 * rescales them for the current screen. It then registers itself with the game, builds
 * TokenVendorData for the open vendor, sends a page request and fills a pool of shop rows. Layout
 * then loads the icon atlas, shows up to three token balances and binds each stock entry to a row.
 * Clicking a row selects it and opens a TokenVendorItemPopup. Buying either sends a purchase of
 * one or opens a number box whose confirm sends the chosen quantity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Main.ItemPopup;
using UnityEngine;

namespace Assets.Main.TokenVendors
{
	internal class TokenVendorPage : MonoBehaviour, iItemPopupHandler, ITokenVendorItemPopupHandler, INumBoxOwner, IButtonHandler, IIconProcessor
	{
		/// <summary>
		/// The clip regions were laid out for this 800 by 480 reference size. Resize divides rect
		/// values by it to get fractions, then multiplies by the real screen size, so an x of 400
		/// on a 1600-wide screen becomes 400 / 800 * 1600 = 800.
		/// </summary>
		private const int OriginalScreenWidth = 800;
		private const int OriginalScreenHeight = 480;
		/// <summary>
		/// Number of shop rows CreatePool instantiates ahead of time. SetUpTokenVendorItemObjects
		/// reuses these by index and instantiates more only when the stock outgrows them.
		/// </summary>
		private const int m_kPoolObjects = 10;

		#region Variables

		#region GameObjects, Widgets, Components
		private CController m_controller;
		private CGame m_game;
		private GENDER m_playerGender;
		private GameObject m_btnBack;

		private GameObject m_titleContainer;

		/// <summary>
		/// Three fixed currency slots, each a texture plus a count label. SetUpTokenCost fills them
		/// by index 0 to 2.
		/// </summary>
		private UITexture m_imgToken1;
		private UILabel m_lblToken1;
		private UITexture m_imgToken2;
		private UILabel m_lblToken2;
		private UITexture m_imgToken3;
		private UILabel m_lblToken3;

		private GameObject m_pnlShop;
		private GameObject m_pnlMain;
		private GameObject m_pnlRecentlyPurchasedInventory;
		private GameObject m_containerMoreInformation;

		private GameObject m_containerLoading;

		private GameObject m_objScrollShop;
		private UISprite m_imgShopScrollBack;
		private UIScrollBar m_scrollShop;

		private GameObject m_objScrollInventory;
		private UISprite m_imgInventoryScrollBack;
		private UIScrollBar m_scrollInventory;

		private UIToggle m_togMoreInfo;
		private UILabel m_lblMoreInfo;
		private UIToggle m_togRecentPurchases;
		#endregion

		#region Item Vars

		/// <summary>
		/// Set to true in Awake only after the page request is sent without throwing; it is
		/// internal so other code can read it.
		/// </summary>
		internal bool WaitingForReply = false;
		private GameObject m_tokenVendorItemTemplate;
		/// <summary>
		/// Awake replaces this list before CreatePool runs, so the pool is what first fills it.
		/// </summary>
		private List<TokenVendorItem> m_tokenVendorItemObjects = new List<TokenVendorItem>(m_kPoolObjects);
		/// <summary>
		/// Resize overwrites this default with the rescaled shop clip width. Every row gets the
		/// value through SetShopWidth, so Resize must run before CreatePool.
		/// </summary>
		private float m_shopBaseWidth = 214f;
		private TokenVendorStock m_selectedItem;
		/// <summary>
		/// Set by SelectTokenVendorItem when a row is clicked. buySelectedTokenVendorItem reads it,
		/// so a row must be selected before a buy.
		/// </summary>
		private TokenVendorItem m_selectedTokenVendorItem;
		private CItemPopup m_itemPopup;
		private readonly Vector3 m_itemPopupPosition = new Vector3(0f, 0f, 0f);

		#endregion


		#region Local Vars
		/// <summary>
		/// Single atlas for every icon on this page. FillAtlasManager loads names into it, and
		/// GetAtlasForSprite returns it whatever name is asked for.
		/// </summary>
		private readonly Texture2DAtlasManager m_iconAtlasManager = new Texture2DAtlasManager();

		private GameObject m_tokenVendorItemPopupTemplate;
		private TokenVendorItemPopup m_tokenVendorItemPopup;
		private UI_NumBox m_buyNumbox;
		/// <summary>
		/// Shows the recently purchased items. IconPressed maps clicked icons back to items through
		/// it.
		/// </summary>
		private readonly InventoryContainer m_inventoryItemContainer = new InventoryContainer();

		/// <summary>
		/// Replaced with a freshly read table on each call to GetTokenVendorDescription.
		/// </summary>
		private IDictionary<int, string> tokenVendorDescriptions = new Dictionary<int, string>();
		private IStringManager StringManager;
		#endregion
		#endregion

		#region Interface Methods
		/// <summary>
		/// Explicit implementation so the item popup's close request reaches the private
		/// closePopup, which destroys the CItemPopup.
		/// </summary>
		void iItemPopupHandler.closePopup()
		{
			closePopup();
		}
		#endregion

		/// <summary>
		/// Created in Awake for the vendor id held by ConversationHUD. Holds the vendor id, stock,
		/// cost lists, currency template ids and recently purchased inventory that the rest of the
		/// page reads.
		/// </summary>
		internal TokenVendorData TokenVendorData { get; set; }

		/// <summary>
		/// FindAllObjects must run before Resize, because Resize works only on the references it
		/// stores. The game lookup, data setup and page request sit in a try. If one of them
		/// throws, the catch swallows it and later steps run with whatever was assigned up to that
		/// point.
		/// </summary>
		void Awake()
		{
			FindAllObjects();
			Resize();
			try
			{
				m_game = GameObject.Find("GameController").GetComponent<CGame>();
				m_game.m_UI_Token_Vendor = this;
				m_controller = m_game.m_controller;
				StringManager = m_controller.StringManager;
				TokenVendorData = new TokenVendorData();
				TokenVendorData.SetUpForTokenVendor(CGame.ConversationHUD.m_OpenTokenVendorID);
				// A fresh empty list; CreatePool fills it a few steps later.
				m_tokenVendorItemObjects = new List<TokenVendorItem>();
				
				m_game.m_controller.m_networkManager.TokenVendorNetworkHandler.SendTokenVendorPageRequest(TokenVendorData.TokenVendorId);
				// Only reached if the request call returned without throwing.
				WaitingForReply = true;
			}
			catch { } //Token Vendor page is still debug. no need to crash it.
			// Binds the hidden recent-purchases panel to the container and shows whatever recently
			// purchased inventory TokenVendorData holds at this point.
			m_inventoryItemContainer.SetUp(m_pnlRecentlyPurchasedInventory, m_pnlRecentlyPurchasedInventory.GetComponent<UIPanel>(), this, m_playerGender, m_game.m_NumberFont);
			m_inventoryItemContainer.Resize(0.585f, 0.215f, 0.376f, 0.675f);
			m_inventoryItemContainer.RefreshInventory(TokenVendorData.GetRecentlyPurchasedInventory().m_InventoryItems);

			// Empty when StringManager was never assigned; see GetTokenVendorDescription.
			m_lblMoreInfo.text = GetTokenVendorDescription(TokenVendorData.TokenVendorId);

			// Loaded once here; openTokenVendorItemPopup passes it to every popup it builds.
			m_tokenVendorItemPopupTemplate = (GameObject)Resources.Load("Prefabs/pnlTokenVendorItemPopup");
			SetUpNumBox();

			// Icon names are chosen per gender, so this must be read before CreatePool and before
			// any Layout.
			m_playerGender = m_game.GetPlayer().GetGender();
			CreatePool();
			CUtilities.SetUpButtonManager(this);

			// Tells the game that the token vendor screen has finished loading.
			m_game.screenFinishedLoading(CGame.GameScreen.TokenVendor);
		}

		/// <summary>
		/// Returns an empty string when no string manager is present. Otherwise it reloads the
		/// id-to-text table for "token_vendor_descriptions" and looks up this vendor's id in it.
		/// </summary>
		private string GetTokenVendorDescription(int tokenVendorId)
		{
			if (StringManager == null)
				return "";

			tokenVendorDescriptions = StringManager.ReadStringIDsIntoVector("token_vendor_descriptions");

			return StringManager.GetStringForID(tokenVendorDescriptions, tokenVendorId);
		}

		private void SetUpNumBox() //it's a modal class like popup. Must destroy it
		{
			// Instantiates the number-box prefab and parents it under pnlMain when that panel was
			// found, with unit scale.
			GameObject objGo = (GameObject)Resources.Load("Prefabs/pnlNumBox");

			GameObject instanceNumBox = (GameObject)Instantiate(objGo);
			m_buyNumbox = instanceNumBox.GetComponent<UI_NumBox>();
			if (m_pnlMain != null)
			{
				m_buyNumbox.transform.parent = m_pnlMain.transform;
			}
			m_buyNumbox.transform.localPosition = new Vector3(0f, 0f, -25f);
			m_buyNumbox.transform.localScale = new Vector3(1f, 1f, 1f);
			m_buyNumbox.name = "pnlNumBox";
			// Registers this page as owner, so the NumBox_* callbacks below receive the box's
			// events.
			m_buyNumbox.SetUp(this);
		}

		/// <summary>
		/// Panels are found by global name lookup; the other widgets are searched recursively under
		/// this object. The scroll-back sprites are optional and checked for null. The containers,
		/// scroll bars and tabs are dereferenced at once and must exist.
		/// </summary>
		private void FindAllObjects()
		{
			m_tokenVendorItemTemplate = (GameObject)Resources.Load("Prefabs/objTokenVendorItem");
			m_pnlShop = GameObject.Find("pnlShop");
			m_pnlMain = GameObject.Find("pnlMain");
			m_pnlRecentlyPurchasedInventory = GameObject.Find("pnlRecentlyPurchasedInventory");

			m_btnBack = CUtilities.RecursiveFind(gameObject, "btnBack");
			m_titleContainer = CUtilities.RecursiveFind(gameObject, "TitleContainer");

			GameObject objToken1 = CUtilities.RecursiveFind(gameObject, "Token1Container");
			m_lblToken1 = objToken1.GetComponentInChildren<UILabel>();
			m_imgToken1 = objToken1.GetComponentInChildren<UITexture>();

			GameObject objToken2 = CUtilities.RecursiveFind(gameObject, "Token2Container");
			m_lblToken2 = objToken2.GetComponentInChildren<UILabel>();
			m_imgToken2 = objToken2.GetComponentInChildren<UITexture>();

			GameObject objToken3 = CUtilities.RecursiveFind(gameObject, "Token3Container");
			m_lblToken3 = objToken3.GetComponentInChildren<UILabel>();
			m_imgToken3 = objToken3.GetComponentInChildren<UITexture>();

			m_objScrollShop = CUtilities.RecursiveFind(gameObject, "objShopScroll");
			GameObject objShopScroll = CUtilities.RecursiveFind(gameObject, "scrollShop");
			m_scrollShop = objShopScroll.GetComponent<UIScrollBar>();
			var imgScrollShopBack = CUtilities.RecursiveFind(gameObject, "imgScrollShopBack");
			if (imgScrollShopBack != null)
			{
				m_imgShopScrollBack = imgScrollShopBack.GetComponent<UISprite>();
			}

			m_objScrollInventory = CUtilities.RecursiveFind(gameObject, "objInventoryScroll");
			GameObject objInventoryScroll = CUtilities.RecursiveFind(gameObject, "scrollInventory");
			m_scrollInventory = objInventoryScroll.GetComponent<UIScrollBar>();
			// Reuses the same local for the inventory scroll back sprite.
			imgScrollShopBack = CUtilities.RecursiveFind(gameObject, "imgScrollInventoryBack");
			if (imgScrollShopBack != null)
			{
				m_imgInventoryScrollBack = imgScrollShopBack.GetComponent<UISprite>();
			}

			m_containerLoading = CUtilities.RecursiveFind(gameObject, "LoadingContainer");

			m_togMoreInfo = CUtilities.RecursiveFind(gameObject, "MoreInformationTab").GetComponent<UIToggle>();
			m_containerMoreInformation = CUtilities.RecursiveFind(gameObject, "MoreInformationContainer");
			m_lblMoreInfo = m_containerMoreInformation.GetComponentInChildren<UILabel>();
			m_togRecentPurchases = CUtilities.RecursiveFind(gameObject, "RecentPurchasesTab").GetComponent<UIToggle>();

			// Starts hidden so the More Information tab content shows first.
			m_pnlRecentlyPurchasedInventory.SetActive(false);
		}

		private void Resize()
		{
			CController.resizeObject(m_btnBack);
			CController.resizeObject(m_objScrollShop);
			CController.resizeObject(m_objScrollInventory);
			CController.resizeObject(m_titleContainer);
			CController.resizeObject(m_imgToken1.gameObject);
			CController.resizeObject(m_imgToken2.gameObject);
			CController.resizeObject(m_imgToken3.gameObject);
			CController.resizeObject(m_togMoreInfo.gameObject);
			CController.resizeObject(m_togRecentPurchases.gameObject);

			// Multiplies the first token label's scale by m_uiScaling and copies it to the other
			// two token labels and the description label. With scale 1 and scaling 1.5 all four
			// become 1.5.
			var tokenLabelScale = m_lblToken1.transform.localScale;
			m_lblToken1.transform.localScale = new Vector3(tokenLabelScale.x * CController.m_uiScaling, tokenLabelScale.y * CController.m_uiScaling, tokenLabelScale.z * CController.m_uiScaling);
			m_lblToken2.transform.localScale = m_lblToken1.transform.localScale;
			m_lblToken3.transform.localScale = m_lblToken1.transform.localScale;
			m_lblMoreInfo.transform.localScale = m_lblToken1.transform.localScale;

			#region scroll bars
			// The shop bar spans 0.78 of the screen height and the inventory bar 0.6. Each is
			// divided by m_uiScaling to get local units: on a 480-high screen with scaling 1.5,
			// 480 * 0.78 = 374.4, and 374.4 / 1.5 = 249.6.
			float scrollBackHeight = Screen.height * 0.78f;
			float thisScaling = scrollBackHeight / CController.m_uiScaling;

			UIScrollBar theScrollBar = m_scrollShop;
			UISprite scrollBarBack = m_imgShopScrollBack;
			SetHeightOfScrollBar(theScrollBar, scrollBarBack, thisScaling);

			scrollBackHeight = Screen.height * 0.6f;
			thisScaling = scrollBackHeight / CController.m_uiScaling;

			theScrollBar = m_scrollInventory;
			scrollBarBack = m_imgInventoryScrollBack;
			SetHeightOfScrollBar(theScrollBar, scrollBarBack, thisScaling);
			#endregion

			//set shop bounds
			UIPanel panelComponent = m_pnlShop.GetComponent<UIPanel>();
			// Worked case: a clip region of (0, 0, 400, 240) on a 1600 by 960 screen becomes (0,
			// 0, 800, 480).
			Vector4 worldNGUIRect = panelComponent.baseClipRegion; //getting panel shop rect.

			//NGUI rects are all between 0 - 1
			float origWidthPercent = worldNGUIRect.z / OriginalScreenWidth; //these 4 lines are converting rect into rect in the world space. (consider the original hw screen resolution
			float origHeightPercent = worldNGUIRect.w / OriginalScreenHeight; //because the original artwork is made up of this resolution in mind). so we convert back out to world space.
			float origXPercent = worldNGUIRect.x / OriginalScreenWidth;
			float origYPercent = worldNGUIRect.y / OriginalScreenHeight;

			float wid = origWidthPercent * Screen.width;
			float hei = origHeightPercent * Screen.height;
			float x = origXPercent * Screen.width;
			float y = origYPercent * Screen.height;

			panelComponent.baseClipRegion = new Vector4(x, y, wid, hei);
			// Two units are removed before unscaling, so a rescaled width of 800 at scaling 2
			// gives (800 - 2) / 2 = 399.
			m_shopBaseWidth = (wid - 2) / CController.m_uiScaling;

			#region MoreInfo
			panelComponent = m_containerMoreInformation.GetComponent<UIPanel>();
			worldNGUIRect = panelComponent.baseClipRegion;

			//NGUI rects are all between 0 - 1
			origWidthPercent = worldNGUIRect.z / OriginalScreenWidth; //these 4 lines are converting rect into rect in the world space. (consider the original hw screen resolution
			origHeightPercent = worldNGUIRect.w / OriginalScreenHeight; //because the original artwork is made up of this resolution in mind). so we convert back out to world space.
			origXPercent = worldNGUIRect.x / OriginalScreenWidth;
			origYPercent = worldNGUIRect.y / OriginalScreenHeight;

			wid = origWidthPercent * Screen.width;
			hei = origHeightPercent * Screen.height;
			x = origXPercent * Screen.width;
			y = origYPercent * Screen.height;

			panelComponent.baseClipRegion = new Vector4(x, y, wid, hei);

			// The width is set in the label's own scaled units so it spans the rescaled panel; the
			// x position is scaled and z is zeroed.
			m_lblMoreInfo.width = (int)(wid / m_lblMoreInfo.gameObject.transform.localScale.x);
			m_lblMoreInfo.gameObject.transform.localPosition = new Vector3(m_lblMoreInfo.gameObject.transform.localPosition.x * CController.m_uiScaling,
																			m_lblMoreInfo.gameObject.transform.localPosition.y,
																			.0f);

			// The collider is sized to the label and centred half a width right and half a height
			// down from the label's origin.
			m_lblMoreInfo.GetComponent<BoxCollider>().size = new Vector3(m_lblMoreInfo.width, m_lblMoreInfo.height);
			m_lblMoreInfo.GetComponent<BoxCollider>().center = new Vector3(m_lblMoreInfo.width / 2f, -m_lblMoreInfo.height / 2f);
			#endregion
		}

		/// <summary>
		/// Measures how much taller the back sprite is than the bar background and shrinks the
		/// target height by that gap. It then sets the back to the new bar height plus 30. Example:
		/// back 300, background 280, height 250 gives bars of 230 and a back of 260. Nothing
		/// happens when there is no back sprite.
		/// </summary>
		private void SetHeightOfScrollBar(UIScrollBar scrollbar, UISprite scrollBarBack, float height)
		{
			if (scrollBarBack != null)
			{
				float heightDifference = scrollBarBack.height - scrollbar.backgroundWidget.height;
				int newHeight = (int)(height - heightDifference);

				scrollbar.backgroundWidget.height = newHeight;
				scrollbar.foregroundWidget.height = newHeight;

				scrollBarBack.height = scrollbar.backgroundWidget.height + 30;
			}
		}

		void Update()
		{
		}

		/// <summary>
		/// The atlas must be filled before SetUpTokenCost and the row setup, since their textures
		/// are looked up in it. After a purchase the Recent Purchases tab is switched on and its
		/// panel shown.
		/// </summary>
		internal void Layout(bool itemPurchased)
		{
			FillAtlasManager();
			SetUpTokenCost();
			SetUpTokenVendorItemObjects();
			m_inventoryItemContainer.RefreshInventory(TokenVendorData.GetRecentlyPurchasedInventory().m_InventoryItems);
			m_containerLoading.SetActive(false);
			if (itemPurchased)
			{
				m_togRecentPurchases.value = true;
				SwitchToggleObjects(false);
			}
		}

		/// <summary>
		/// This function is responsible for getting the token currency icons and filling them in
		/// </summary>
		public void SetUpTokenCost()
		{
			// Every slot is hidden first, so a vendor with one or two currencies leaves the rest
			// hidden. Templates past the third are looked up but shown nowhere.
			DisableAllTokenCosts();

			int totalIconsRequired = TokenVendorData.TokenVendorCostItemTemplateIds.Count;

			for (int i = 0; i < totalIconsRequired; i++)
			{
				CItemTemplate template = m_controller.m_masterItemsManager.GetItemTemplateForID(TokenVendorData.TokenVendorCostItemTemplateIds[i]);

				switch (i)
				{
					case 0:
						m_imgToken1.gameObject.SetActive(true);
						m_lblToken1.gameObject.SetActive(true);
						// The label shows how many of this currency item the player holds, not a
						// price.
						m_lblToken1.text = m_game.m_playersInvent.getInventoryCount(template.GetID()).ToString();
						SetTexture(m_imgToken1, template.getIconImage(m_playerGender));
						break;
					case 1:
						m_imgToken2.gameObject.SetActive(true);
						m_lblToken2.gameObject.SetActive(true);
						m_lblToken2.text = m_game.m_playersInvent.getInventoryCount(template.GetID()).ToString();
						SetTexture(m_imgToken2, template.getIconImage(m_playerGender));
						break;
					case 2:
						m_imgToken3.gameObject.SetActive(true);
						m_lblToken3.gameObject.SetActive(true);
						m_lblToken3.text = m_game.m_playersInvent.getInventoryCount(template.GetID()).ToString();
						SetTexture(m_imgToken3, template.getIconImage(m_playerGender));
						break;
				}
			}
		}

		private void DisableAllTokenCosts()
		{
			m_imgToken1.gameObject.SetActive(false);
			m_imgToken2.gameObject.SetActive(false);
			m_imgToken3.gameObject.SetActive(false);

			m_lblToken1.gameObject.SetActive(false);
			m_lblToken2.gameObject.SetActive(false);
			m_lblToken3.gameObject.SetActive(false);
		}

		/// <summary>
		/// Don't duplicate textures on the texture atlas
		/// </summary>
		private void SetTexture(UITexture textureObject, string textureName)
		{
			// Skips reloading when the texture already carries that name. Otherwise it tries the
			// atlas and falls back to loading "Icons/" plus the name directly when the atlas load
			// reports failure.
			if (textureObject.mainTexture == null || textureObject.mainTexture.name != textureName)
			{
				bool setTextureSuccessful = false;
				Texture2DAtlasManager theManager = null;
				theManager = GetAtlasForSprite(textureName);
				if (theManager != null)
				{
					setTextureSuccessful = theManager.LoadTexture(textureObject, textureName);
				}
				if (!setTextureSuccessful)
				{
					textureObject.mainTexture = (Texture2D)CController.LoadTextureForFilename("Icons/" + textureName);
				}
			}
		}

		/// <summary>
		/// Builds m_kPoolObjects inactive rows under the shop panel. Each is wired for clicks once
		/// and added to m_tokenVendorItemObjects. Each row's y is passed to SetPos as its current y
		/// plus i * height, with height = 65 * m_uiScaling.
		/// </summary>
		private void CreatePool()
		{
			float height = 65f * CController.m_uiScaling;
			for (int i = 0; i < m_kPoolObjects; ++i)
			{
				GameObject instance = (GameObject)Instantiate(m_tokenVendorItemTemplate);
				TokenVendorItem inventoryItem = instance.GetComponent<TokenVendorItem>();
				if (m_pnlShop != null)
				{
					inventoryItem.transform.parent = m_pnlShop.transform; // set instanced object's parent relationship.
				}

				if (m_pnlShop != null)
				{
					inventoryItem.transform.parent = m_pnlShop.transform;
					Vector4 clip = m_pnlShop.GetComponent<UIPanel>().clipRange;
					float paddingOfScale = 0f;
					// The half-width padding takes the sign of clip.x. With clip.x = -100 and
					// width 400, x = -100 - 200 - 50 = -350; with clip.x = 100, x = 100 + 200 - 50
					// = 250. Unlike SetUpTokenVendorItemObjects, this subtracts 50.
					if (clip.x < 0f)
					{
						paddingOfScale = -(clip.z / 2);
					}
					else
					{
						paddingOfScale = clip.z / 2;
					}
					inventoryItem.transform.localPosition = new Vector3(clip.x + paddingOfScale-50f, -height, m_pnlShop.transform.localPosition.z);
				}
				inventoryItem.transform.localScale = new Vector3(1f, 1f, 1f);
				inventoryItem.SetShopWidth(m_shopBaseWidth);
				inventoryItem.gameObject.layer = m_pnlShop.gameObject.layer;
				CController.resizeObject(inventoryItem.gameObject);
				inventoryItem.SetPos(new Vector3(inventoryItem.transform.localPosition.x, inventoryItem.transform.localPosition.y + (i * height), inventoryItem.transform.localPosition.z));
				// Initial data with an empty cost list; SetUpTokenVendorItemObjects replaces it
				// through SetData when the row is bound to stock.
				inventoryItem.SetData("blue_glowstone", 5678, new List<TokenVendorCost>(), m_game.m_playersInvent, m_playerGender);

				GameObject theCheckbox = inventoryItem.transform.Find("chkItemBack").gameObject;

				// Fixed scrolling problem here by disabling drag after mouse interaction stops.
				theCheckbox.AddComponent<UIDragScrollView>();
				// Links the row's drag handler to the shop scroll view, so dragging on a row
				// scrolls the list.
				theCheckbox.GetComponent<UIDragScrollView>().scrollView = m_pnlShop.GetComponent<UIScrollView>();

				// Clicks go through an NGUI listener on the checkbox when it exists, otherwise
				// through ClickFunction. Pooled rows are wired only here, which is why the setup
				// method wires only newly created rows.
				if (inventoryItem.m_chkItemBack != null && inventoryItem.m_chkItemBack.gameObject != null)
				{
					UIEventListener.Get(inventoryItem.m_chkItemBack.gameObject).onClick += TokenVendorItemPressed;
				}
				else
				{
					inventoryItem.ClickFunction = TokenVendorItemPressed;
				}


				// Uses the GameObject.active property to start the row inactive.
				inventoryItem.gameObject.active = false;
				m_tokenVendorItemObjects.Add(inventoryItem);
			}
		}


		/// <summary>
		/// Hides every row, then walks the stock. A row at the same index is reused and
		/// reactivated, and any index past the list gets a new instance. A stock entry with no
		/// template is skipped and its row stays hidden, leaving a gap at its position. With 12
		/// usable entries and a pool of 10, two rows are instantiated and appended.
		/// </summary>
		private void SetUpTokenVendorItemObjects()
		{
			if (m_game == null)
			{
				return;
			}

			float height = 65f * CController.m_uiScaling;

			// by default kill off all objects.We will reactivate what we need.
			for (int i = 0; i < m_tokenVendorItemObjects.Count; i++)
			{
				m_tokenVendorItemObjects[i].gameObject.SetActive(false);
			}

			for (int i = 0; i < TokenVendorData.TokenVendorStock.Count; i++)
			{
				GameObject instance = null;
				TokenVendorItem inventoryItem = null;
				CItem theItem = TokenVendorData.TokenVendorStock[i].Item;
				CItemTemplate theItemTemplate = theItem.m_itemTemplate;

				if (theItemTemplate == null)
					continue;

				bool mReused = false;
				if (i < m_tokenVendorItemObjects.Count)
				{
					TokenVendorItem item = m_tokenVendorItemObjects[i];
					if (item != null)
					{
						instance = item.gameObject;
						inventoryItem = item;
						inventoryItem.gameObject.active = true;
						mReused = true;
					}
				}
				if (instance == null)
				{
					instance = (GameObject)Instantiate(m_tokenVendorItemTemplate);
				}

				if (inventoryItem == null) //instance != null - instance was successfully Instantiated, not reused. Editor doesn't recognize that.
				{
					inventoryItem = instance.GetComponent<TokenVendorItem>();
				}

				if (m_pnlShop != null)
				{
					inventoryItem.SetTemplate(theItemTemplate);
					inventoryItem.transform.parent = m_pnlShop.transform;
					Vector4 clip = m_pnlShop.GetComponent<UIPanel>().clipRange;
					float paddingOfScale = 0f;
					if (clip.x < 0f)
					{
						paddingOfScale = -(clip.z / 2);
					}
					else
					{
						paddingOfScale = clip.z / 2;
					}
					// The same placement as in CreatePool, without the extra 50 subtracted.
					inventoryItem.transform.localPosition = new Vector3(clip.x + paddingOfScale, -height, m_pnlShop.transform.localPosition.z);
				}
				inventoryItem.transform.localScale = new Vector3(1f, 1f, 1f);
				inventoryItem.SetShopWidth(m_shopBaseWidth);
				inventoryItem.gameObject.layer = m_pnlShop.gameObject.layer;
				CController.resizeObject(inventoryItem.gameObject);
				inventoryItem.SetPos(new Vector3(inventoryItem.transform.localPosition.x, inventoryItem.transform.localPosition.y + (i * height), inventoryItem.transform.localPosition.z));
				inventoryItem.SetIconProcessor(this);
				// The row's costs are the list found in TokenVendorCosts under the entry's
				// TokenVendorCostId.
				inventoryItem.SetData(theItemTemplate.getIconImage(m_playerGender),
					TokenVendorData.TokenVendorStock[i].TokenVendorStockId,
					TokenVendorData.TokenVendorCosts[TokenVendorData.TokenVendorStock[i].TokenVendorCostId],
					m_game.m_playersInvent,
					m_playerGender);

				GameObject theLabel = CUtilities.RecursiveFind(inventoryItem.gameObject, "lblItemStack");
				UILabel lblItemStack = CUtilities.RecursiveFind(inventoryItem.gameObject, "lblItemStack").GetComponent<UILabel>();
				if (theLabel != null && lblItemStack != null)
				{
					// The stack count on a shop row is reset to "0" and hidden.
					lblItemStack.text = "0";
					lblItemStack.active = false;
				}
				// Only newly instantiated rows get a click handler and are appended; reused rows
				// were wired earlier.
				if (!mReused)
				{
					if (inventoryItem.m_chkItemBack != null && inventoryItem.m_chkItemBack.gameObject != null)
					{
						UIEventListener.Get(inventoryItem.m_chkItemBack.gameObject).onClick += TokenVendorItemPressed;
					}
					else
					{
						inventoryItem.ClickFunction = TokenVendorItemPressed;
					}
					m_tokenVendorItemObjects.Add(inventoryItem);
				}
			}
			// Returns the scroll view to its start after the rows are rebound.
			m_pnlShop.GetComponent<UIScrollView>().ResetPosition();
		}

		/// <summary>
		/// Leaves for the game screen and posts the error text to the system chat channel.
		/// </summary>
		public void FailedToOpenShop(string error)
		{
			m_game.setNextScreen(CGame.GameScreen.Game);

			CGame.Instance.AddLine(error, HW_CHAT_BOX_CHANNEL.HW_CHAT_BOX_CHANNEL_SYSTEM, 0, false);
		}

		/// <summary>
		/// Scans rows until one whose checkbox is the clicked object is found. For each stock entry
		/// whose id matches that row, it opens the item popup. SelectTokenVendorItem runs on every
		/// pass, so the last call selects the match. If nothing matches, the selection ends as null
		/// and all rows are deselected.
		/// </summary>
		private void TokenVendorItemPressed(GameObject button)
		{
			CUtilities.logDebug("ShopItemPressed");

			TokenVendorItem item = null;
			for (int i = 0; i < m_tokenVendorItemObjects.Count && item == null; i++)
			{
				TokenVendorItem tokenVendorItem = m_tokenVendorItemObjects[i];
				if (tokenVendorItem.m_chkItemBack.gameObject == button)
				{
					item = tokenVendorItem;

					for (int j = 0; j < TokenVendorData.TokenVendorStock.Count; j++)
					{
						TokenVendorStock stockItem = TokenVendorData.TokenVendorStock[j];
						if (stockItem.TokenVendorStockId == item.GetTokenVendorStockID()) {
							openTokenVendorItemPopup(item);
						}
					}
				}
				SelectTokenVendorItem(item);
			}
		}

		/// <summary>
		/// Marks only the given row as selected and clears the flag on every other non-null row.
		/// </summary>
		private void SelectTokenVendorItem(TokenVendorItem selectedItem)
		{
			m_selectedTokenVendorItem = selectedItem;
			for (int i = 0; i < m_tokenVendorItemObjects.Count; i++)
			{
				TokenVendorItem tokenVendorItem = m_tokenVendorItemObjects[i];
				if (tokenVendorItem != null)
				{
					if (tokenVendorItem == m_selectedTokenVendorItem)
					{
						tokenVendorItem.Selected = true;
					}
					else
					{
						tokenVendorItem.Selected = false;
					}
				}
			}
		}

		/// <summary>
		/// Collects each stock entry's icon name and every cost item's icon name, chosen by gender.
		/// Each name is queued under "Icons/", and the atlas is built with the "Unlit/Transparent
		/// Colored" shader. Names shared by several entries are queued once per use.
		/// </summary>
		private void FillAtlasManager()
		{
			if (m_game == null)
			{
				return;
			}
			List<string> listOfIconNames = new List<string>();
			for (int i = 0; i < TokenVendorData.TokenVendorStock.Count; i++)
			{
				CItem theItem = TokenVendorData.TokenVendorStock[i].Item;
				CItemTemplate theItemTemplate = theItem.m_itemTemplate;

				if (theItemTemplate == null)
					continue;
				listOfIconNames.Add(theItem.m_itemTemplate.getIconImage(m_playerGender));
			}

			for (int i = 0; i < TokenVendorData.TokenVendorCosts.Count; i++)
			{
				List<TokenVendorCost> thisCostItem = TokenVendorData.TokenVendorCosts.ElementAt(i).Value;

				for (int j = 0; j < thisCostItem.Count; j++)
				{
					listOfIconNames.Add(thisCostItem[j].ItemTemplate.getIconImage(m_playerGender));
				}
			}
			for (int i = 0; i < listOfIconNames.Count; i++)
			{
				m_iconAtlasManager.AddTextureNameToLoadList("Icons/" + listOfIconNames[i]);
			}
			m_iconAtlasManager.BuildAtlasList("Unlit/Transparent Colored");
		}

		private void BuyTokenVendorItem(int tokenVendorStockId, int quantity)
		{
			// Sends a purchase of the given stock entry and quantity for this vendor.
			m_controller.m_networkManager.TokenVendorNetworkHandler.SendPurchaseItemRequest(TokenVendorData.TokenVendorId, tokenVendorStockId, quantity);
		}

		/// <summary>
		/// Starts at a cap of 100 and, for each cost line, divides the held count by the required
		/// quantity using integer division. It keeps the smallest result. Holding 10 of a 3-cost
		/// and 12 of a 5-cost gives 3 and 2, so 2. An empty cost list returns 100; a quantity of 0
		/// throws DivideByZeroException.
		/// </summary>
		private int CalculateMaxNumberOfPurchasable(TokenVendorItem theTokenVendorItem)
		{
			int numberPurchasable = 100;
			for (int i = 0; i < theTokenVendorItem.GetItemCost().Count; i++)
			{
				int templateId = theTokenVendorItem.GetItemCost()[i].ItemTemplate.GetID();
				var numberPurchasableForThisPart = m_game.m_playersInvent.getInventoryCount(templateId) / theTokenVendorItem.GetItemCost()[i].Quantity;
				if (numberPurchasableForThisPart < numberPurchasable)
				{
					numberPurchasable = numberPurchasableForThisPart;
				}
			}
			return numberPurchasable;
		}

		/// <summary>
		/// Ignores a null item and closes any open popup first. It then builds a CItemPopup for the
		/// item's template and server id, shown with a backing on layer 10 at m_itemPopupPosition.
		/// </summary>
		private void SetupPopup(CItem item)
		{
			if (item == null) return;
			closePopup();
			m_itemPopup = new CItemPopup(m_game, this, m_pnlMain, item.m_itemTemplate, 0, 0, item.m_ServerInventoryID, 48);
			m_itemPopup.showBack(true);
			m_itemPopup.setLayer(10);
			m_itemPopup.SetPosition(m_itemPopupPosition);
		}

		#region iItemPopupHandler implementations - currently unused.
		public void equipSelectedItem(int serverID) {}

		public void unEquipSelectedItem(int serverID) {}

		public void sellSelectedItem(int serverID) {}

		public void buySelectedItem(int serverID) {}

		public void backToPremiumPopup(int serverID) {}

		public void useSelectedItem(int serverID) {}

		public void dropSelectedItem(int serverID) {}

		public void favouriteItem(int serverID) {}

		public void unfavouriteItem(int serverID) {}
		#endregion

		/// <summary>
		/// Calls Destroy on the current CItemPopup when one is held.
		/// </summary>
		private void closePopup() {
			if (m_itemPopup != null) {
				m_itemPopup.Destroy();
			}
		}

		/************** iButtonHandler **************/

		private void SwitchToggleObjects(bool showMoreInfo)
		{
			// Resets the inventory scroll bar and shows either the description label or the
			// recent-purchases panel, never both.
			m_scrollInventory.value = 0;
			m_lblMoreInfo.gameObject.SetActive(showMoreInfo);
			m_pnlRecentlyPurchasedInventory.gameObject.SetActive(!showMoreInfo);
		}

		public GameObject ButtonContainingObject
		{
			get { return this.gameObject; }
		}

		/// <summary>
		/// The back button returns to the game screen. Both tabs route through the More Info
		/// toggle's value, so either tab press shows the matching content.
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
			else if (button == m_togMoreInfo.gameObject || button == m_togRecentPurchases.gameObject)
			{
				SwitchToggleObjects(m_togMoreInfo.value);
			}
		}

		/// <summary>
		/// Opens the number box with bounds 1 and maxPurchasable, tagged with the row's stock id.
		/// NumBox_ConfirmPressed reads that id back as InfoID.
		/// </summary>
		private void ShowNumItem(bool show, TokenVendorItem theTokenVendorItem, int maxPurchasable) {
			if (show)
				m_buyNumbox.Open(1, maxPurchasable, "Select number of items", 1, theTokenVendorItem.GetTokenVendorStockID());
			else
				m_buyNumbox.Close();
		}

		/************* INumBoxOwner begin ****************/

		public void NumBox_NumberChanged(ref int newNumber, UI_NumBox numBox)
		{
		}

		/// <summary>
		/// Buys the stock entry whose id was stored in the box, in the confirmed quantity.
		/// </summary>
		public void NumBox_ConfirmPressed(int finalValue, UI_NumBox numBox)
		{
			BuyTokenVendorItem(numBox.InfoID, finalValue);
		}

		public void NumBox_CancelPressed(UI_NumBox numBox)
		{
		}

		public void NumBox_BoxClosed(UI_NumBox numBox)
		{
		}

		/************* INumBoxOwner end ****************/

		#region IIconProcessor
		public Material BackgroundMaterial { get; private set; }

		/// <summary>
		/// Resolves the clicked icon to its server id, looks the item up in the recently purchased
		/// inventory and shows a CItemPopup for it.
		/// </summary>
		public void IconPressed(GameObject gameObject)
		{
			CIcon theIcon = m_inventoryItemContainer.GetIconForGameObject(gameObject);
			CItem theItem = TokenVendorData.GetRecentlyPurchasedInventory().getItemFromServerID(theIcon.m_server_id);
			SetupPopup(theItem);
		}

		public void IconUp(GameObject gameObject) { }

		public void IconDragged(GameObject gameObject) { }

		public void IconDragged(GameObject gameObject, Vector2 dragAmount) { }

		public void IconClicked(GameObject gameObject) { }
		#endregion

		/// <summary>
		/// Every texture name maps to the one page atlas.
		/// </summary>
		public Texture2DAtlasManager GetAtlasForSprite(string texName)
		{
			return m_iconAtlasManager;
		}

		/// <summary>
		/// Does nothing for a null row and destroys any popup already open. It then builds a new
		/// one with this page as both handlers and enables the buy option only when
		/// CalculateMaxNumberOfPurchasable gives at least one.
		/// </summary>
		public void openTokenVendorItemPopup(TokenVendorItem tokenVendorItem)
		{
			if (tokenVendorItem == null)
				return;

			if (m_tokenVendorItemPopup != null)
			{
				m_tokenVendorItemPopup.Destroy();
				m_tokenVendorItemPopup = null;
			}

			m_tokenVendorItemPopup = new TokenVendorItemPopup(this, m_tokenVendorItemPopupTemplate, m_pnlMain, tokenVendorItem, this, 48f, m_game.m_playersInvent, m_playerGender);
			m_tokenVendorItemPopup.SetActive(true);

			if (CalculateMaxNumberOfPurchasable(tokenVendorItem) > 0)
			{
				m_tokenVendorItemPopup.SetBuyOption(true);
			}
			else
			{
				m_tokenVendorItemPopup.SetBuyOption(false);
			}
		}

		/// <summary>
		/// Uses the selected row for the limit and stackability. A stackable item affordable more
		/// than once opens the number box; anything else buys one at once, so a stackable item
		/// affordable once is bought directly.
		/// </summary>
		public void buySelectedTokenVendorItem(int tokenVendorStockId)
		{
			int maxPurchasable = CalculateMaxNumberOfPurchasable(m_selectedTokenVendorItem);
			if (m_selectedTokenVendorItem.ItemTemplate.m_stackable && maxPurchasable > 1) {
				ShowNumItem(true, m_selectedTokenVendorItem, maxPurchasable);
			}
			else {
				BuyTokenVendorItem(tokenVendorStockId, 1);
			}
		}

		public void closeTokenVendorItemPopup()
		{
			// Expects a popup to be open; the field is cleared after it is destroyed.
			m_tokenVendorItemPopup.Destroy();
			m_tokenVendorItemPopup = null;
		}
	}
}
