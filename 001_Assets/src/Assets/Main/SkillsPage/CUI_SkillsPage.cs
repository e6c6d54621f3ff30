/*
 * Runs the skills page screen. It shows a scrollable list of the player's skills, usable inventory
 * items or favourite equipment, and beside it a grid of up to eight hot-bar slot icons for the
 * current slot set. Awake finds the scene objects, sizes the layout, fills one shared icon atlas
 * and builds the first list and slot grid. The first Update selects a tab and turns on the camera.
 * A drag runs IconPressed, then IconDragged on each move, then IconUp, which assigns, swaps or
 * clears slots and rebuilds the grid. The item and skill popups call back into the equip, unequip,
 * favourite and use methods, which also change m_currentSlotSet.
 */
using System;
using System.Collections.Generic;
using Assets.Main.Script;
using UnityEngine;

namespace Assets.Main.SkillsPage
{
    /// <summary>
    /// Handles its own buttons, drag events from list and slot icons, and callbacks from the item
    /// popup.
    /// </summary>
    class CUI_SkillsPage : MonoBehaviour, iItemPopupHandler, IButtonHandler, IIconProcessor
    {
        /// <summary>
        /// Records which list the scrolling panel holds, so Refresh can rebuild only that list when
        /// its kind of data changes.
        /// </summary>
        enum ListVisible
        {
            Skills,
            Items,
            Equipment
        }

		/// <summary>
		/// Depth given to an icon while it is dragged, in IconPressed.
		/// </summary>
		internal static int DRAG_DEPTH = 3;

        /// <summary>
        /// Reference resolution (800x480) that the scrolling panel's clip region is laid out for;
        /// Resize rescales the region from these values to the real screen.
        /// </summary>
        private static readonly float originalScreenHeight = 480f;
        private static readonly float originalScreenWidth = 800f;

        /// <summary>
        /// Gap between neighbouring slot boxes; it is added to box_scale to get the grid pitch and
        /// the size of each hit area.
        /// </summary>
        private const int BOX_SEPARATION = 3;
        /// <summary>
        /// Size passed to the item and skill popups.
        /// </summary>
        private const float BOX_SIZE = 48;

        /// <summary>
        /// The buttons handled by ButtonPressed are looked for under this page's own GameObject.
        /// </summary>
        GameObject IButtonHandler.ButtonContainingObject
        {
            get { return this.gameObject; }
        }

        /// <summary>
        /// Sends each known button to its action. The three tab buttons share the list-switching
        /// methods that also run at startup.
        /// </summary>
        void IButtonHandler.ButtonPressed(GameObject button)
        {
            if (button == m_btnBack)
            {
                m_game.setNextScreen(CGame.GameScreen.Game);
            }
            else if (button == m_btnLeftArrow)
            {
                // Change to the previous page
                m_currentSlotSet = m_game.GetSlotManager().previousSet();
                // The grid is rebuilt for the new set before the game HUD refreshes, so both show
                // the same set.
                BuildCurrentHudPage();
                // Update Hud
                m_game.RefreshSkillHud();

            }
            else if (button == m_btnRightArrow)
            {
                // Change to the next page
                if (m_currentSlotSet.GetSetID() < m_game.GetSlotManager().setCount() - 1)
                {
                    // Moves forward only while the current set ID is below the last index
                    // (setCount - 1), so the right arrow never goes past the last set.
                    m_currentSlotSet = m_game.GetSlotManager().nextSet();
                    BuildCurrentHudPage();
                    // Update Hud
                    m_game.RefreshSkillHud();
                }
                else
                {
                    // On the last set, the right arrow opens a confirm popup that leads to the
                    // item shop instead of changing page.
                    m_game.m_controller.AddConfirmPopup("any extra hot bar slots", PopupDataContainer.POPUP_TYPE.POPUP_TO_ITEM_SHOP, HW_SOUND_EFFECT_ID.HW_SEI_POPUP, (int)m_game.GetPlayer().CharacterData.m_ServerCharacter_id, 30, 19);
                }

            }
            else if (button == m_btnEquipment)
            {
                // The UIToggle component goes where a bool is expected, through
                // UnityEngine.Object's implicit bool conversion, which is true whenever the
                // component exists.
                BtnEquipmentPressed(m_btnEquipment.GetComponent<UIToggle>());
            }
            else if (button == m_btnItems)
            {
                BtnItemsPressed(m_btnItems.GetComponent<UIToggle>());
            }
            else if (button == m_btnSkills)
            {
                BtnSkillsPressed(m_btnSkills.GetComponent<UIToggle>());
            }
        }

        /// <summary>
        /// Camera that draws this page. It is turned on only on the first Update, after the layout
        /// has been built.
        /// </summary>
        private Camera m_skillsCamera;
        /// <summary>
        /// This field and the scene objects below it are all found by name under this GameObject in
        /// Awake.
        /// </summary>
        private GameObject m_btnBack;
        private GameObject m_btnLeftArrow;
        private GameObject m_btnRightArrow;
        private GameObject m_btnSkills;
        private GameObject m_btnItems;
        private GameObject m_btnEquipment;
        private GameObject m_pnlScrolling;
        private GameObject m_pnlMain;
        private GameObject m_pnlLeft;
        private GameObject m_lblSkillPoints;
        private GameObject m_scrollBar;
        private GameObject m_objSkillPoints;

        /// <summary>
        /// Entries in the scrolling list. Each one is placed by the index it is given when created,
        /// so builders pass the current count to keep the layout gap-free.
        /// </summary>
        private List<CListItem> m_ListItems = new List<CListItem>();
        /// <summary>
        /// Icons in the slot grid, in slot order: the set's own slots first, then purchase icons up
        /// to eight. IconPressed swaps an entry for a blank icon while it is dragged.
        /// </summary>
        private List<CIcon> m_SlotIcons = new List<CIcon>();

        /// <summary>
        /// Last tab chosen. Refresh reads it to decide which list to rebuild.
        /// </summary>
        private ListVisible m_ListVisible;

        internal CGame m_game;

        /// <summary>
        /// Pointer position at the last drag step. IconDragged moves the icon by the change since
        /// then.
        /// </summary>
        private Vector3 m_lastMousePos;
        /// <summary>
        /// Pointer position at press time. IconUp compares it with the release point to tell a tap
        /// from a drag.
        /// </summary>
        private Vector3 m_touchDownPos;
        /// <summary>
        /// Icon being dragged. It is set in IconPressed and is non-null until IconUp destroys it.
        /// </summary>
        private CIcon m_DraggedIcon;
        public UIFont m_font;

        /// <summary>
        /// Scale factors against a 480x320 layout, used only for the scroll bar. For example, a
        /// 960x640 screen gives 2 and 2. They are read from Screen when the component is
        /// constructed.
        /// </summary>
        private readonly float realScaleX = Screen.width/(240f*2);
        private readonly float realScaleY = Screen.height/(160f*2);

        /// <summary>
        /// Base list box size. Resize overwrites it with the value implied by the rounded
        /// box_scale.
        /// </summary>
        private float LIST_BOX_SIZE = 38;
        /// <summary>
        /// Screen-space anchor of the slot grid, set by Resize. Columns run leftward from START_X
        /// and rows run downward from START_Y.
        /// </summary>
        private int START_X;
        private int START_Y;
        /// <summary>
        /// Scaled size of one slot box including separation, in whole pixels. It is used for
        /// layout, hit-testing and the tap threshold.
        /// </summary>
        private int box_scale;
        /// <summary>
        /// Cleared after the first Update has run its one-time setup.
        /// </summary>
        private bool m_bFirstUpdate = true;
        /// <summary>
        /// Where the item and skill popups were when last closed. New popups open at these
        /// positions.
        /// </summary>
        private Vector3 m_itemPopupPosition = new Vector3(0, 0, 0);
        private Vector3 m_skillPopupPosition = new Vector3(0, 0, 0);

        // skill popup
        private CSkillPopup m_skillPopup;

        // item popup
        private CItemPopup m_itemPopup;

        /// <summary>
        /// Slot set shown in the grid. Every slot change in this class writes through it.
        /// </summary>
        private CSlotSet m_currentSlotSet;
        /// <summary>
        /// Player gender as read in Awake. Only FillAtlasManager uses it to pick icon images; the
        /// list and grid builders read the gender again.
        /// </summary>
        private GENDER m_currentGender;

        // shared atlas  stuff
        private Texture2DAtlasManager m_iconAtlasManager = new Texture2DAtlasManager();

        /// <summary>
        /// Background material, created on first access by BackgroundMaterial and reused
        /// afterwards.
        /// </summary>
        private Material m_iconBackground;

        /// <summary>
        /// Skills tab toggle. Update clears it when the page opens straight on the items tab.
        /// </summary>
        private UIToggle m_skillToggle;
        
        /// <summary>
        /// Sends favourite changes. It is created in Awake only when the game controller was found.
        /// </summary>
        private Assets.Main.Script.FavouriteItem FavouriteItemFunctionality;

        /// <summary>
        /// Finds scene objects, lays them out, links to the game controller and builds the first
        /// list and grid. Resize must follow the lookups because it uses the found objects.
        /// </summary>
        void Awake()
        {
            // Sets this page up with the button manager before any lookups run.
            CUtilities.SetUpButtonManager(this);
            m_skillsCamera = CUtilities.RecursiveFind(gameObject, "SkillsCamera").GetComponent<Camera>();
            m_btnBack = CUtilities.RecursiveFind(gameObject, "btnBack");
            m_pnlScrolling = CUtilities.RecursiveFind(gameObject, "pnlScrolling");
            m_pnlMain = CUtilities.RecursiveFind(gameObject, "pnlMain");
            m_pnlLeft = CUtilities.RecursiveFind(gameObject, "pnlLeft");
            m_btnLeftArrow = CUtilities.RecursiveFind(gameObject, "btnLeftArrow");
            m_btnRightArrow = CUtilities.RecursiveFind(gameObject, "btnRightArrow");
            m_btnItems = CUtilities.RecursiveFind(gameObject, "btnItems");
            m_btnSkills = CUtilities.RecursiveFind(gameObject, "btnSkills");
            m_btnEquipment = CUtilities.RecursiveFind(gameObject, "btnEquipment");
            m_lblSkillPoints = CUtilities.RecursiveFind(gameObject, "lblSkillPoints");
            m_scrollBar = CUtilities.RecursiveFind(gameObject, "Scroll Bar");
            m_objSkillPoints = CUtilities.RecursiveFind(gameObject, "objSkillPoints");
            m_skillToggle = m_btnSkills.GetComponent<UIToggle>();
            Resize();
            
            // If the game controller or player cannot be reached, the exception is logged and
            // m_game stays null. The m_game block below then skips all list, atlas and grid
            // building.
            try
            {
                m_game = GameObject.Find("GameController").GetComponent<CGame>();
                m_game.m_UI_SkillsPage = this;
                m_font = m_game.m_NumberFont;
                m_currentGender = m_game.GetPlayer().CharacterData.GetAppearance().GetGender();
            }
            catch (Exception theException)
            {
                CUtilities.logDebug(theException.Message + theException.StackTrace);
            }

            // Stops the HUD's skills highlight flashing and hides the level-up popup, since the
            // player is now on the skills page.
            CGame.GameHUD.m_HudCamera.GetComponentInChildren<GUIHighlightElements>().flash_skills = false;
            CGame.GameHUD.m_notifications.HideLevelupPopup();

            if (m_game != null)
            {
                FavouriteItemFunctionality = new Assets.Main.Script.FavouriteItem(m_game);
                // The atlas is filled before any list item or icon is made, because they receive
                // this page as their icon processor and GetAtlasForSprite hands out this atlas.
                FillAtlasManager();
                BuildSkillsList();
                m_pnlScrolling.GetComponent<UIScrollView>().ResetPosition();
                int skillPoints = m_game.GetPlayer().CharacterData.CharacterDetails.GetSkillPoints();
                UILabel skillPointsLabel = m_lblSkillPoints.GetComponent<UILabel>();
                skillPointsLabel.text = "Skill Points : " + skillPoints;
                // The grid starts on whichever set the slot manager holds as current.
                m_currentSlotSet = m_game.GetSlotManager().GetCurrentSet();
                BuildCurrentHudPage();
            }
        }

        /// <summary>
        /// Called once, from the first Update.
        /// </summary>
        private void EnableCameras()
        {
            m_skillsCamera.enabled=true;
        }

        /// <summary>
        /// Scales the buttons and works out the slot grid size and anchor. For example, with
        /// m_uiScaling 2, box_scale is (38+3)*2 = 82 and LIST_BOX_SIZE becomes 82/2 = 41.
        /// </summary>
        private void Resize()
        {
            CController.resizeObject(m_btnBack);
            CController.resizeObject(m_btnLeftArrow);
            CController.resizeObject(m_btnRightArrow);
            CController.resizeObject(m_btnItems);
            CController.resizeObject(m_btnSkills);
            CController.resizeObject(m_btnEquipment);
            CController.resizeObject(m_objSkillPoints);
            
            box_scale = (int)((LIST_BOX_SIZE + BOX_SEPARATION) * CController.m_uiScaling);
            LIST_BOX_SIZE = (box_scale / CController.m_uiScaling);
            // On an 800x480 screen with box_scale 82, START_X is 400 + 85/2 = 442 (integer
            // division) and START_Y is 240 - (int)127.5 = 113.
            START_X = (Screen.width / 2) + (BOX_SEPARATION + box_scale) / 2;
            START_Y = (Screen.height / 2) - (int)((BOX_SEPARATION + box_scale) * 1.5f);
			
			// Start
			
			Vector4 baseClipRegion = m_pnlScrolling.GetComponent<UIPanel>().baseClipRegion;
			// The clip region is turned into fractions of the 800x480 reference and then scaled to
			// the real screen. For example, a width of 400 on a 1600-pixel-wide screen becomes
			// 800.
			float preScaledWidth = baseClipRegion.z / originalScreenWidth;
			float preScaledHeight = baseClipRegion.w / originalScreenHeight;
			float preScaledX = baseClipRegion.x / originalScreenWidth;
			float preScaledY = baseClipRegion.y / originalScreenHeight;
			
			float updatedWidth = preScaledWidth * Screen.width;
			float updatedHeight = preScaledHeight * Screen.height;
			float updatedX = preScaledX * Screen.width;
			float updatedY = preScaledY * Screen.height;
			
			m_pnlScrolling.GetComponent<UIPanel>().baseClipRegion = new Vector4(updatedX, updatedY, updatedWidth, updatedHeight);
            
			// End

            // scroll bar
            m_scrollBar.transform.localScale = new Vector3(realScaleX * 0.8f, realScaleY * 0.65f, 1.0f);
            int screenHeight = Screen.height;
			int screenWidth = Screen.width;
			// Places the scroll bar a little left of screen centre. On an 800-wide screen, scale x
			// is 800/480*0.8 ≈ 1.333, so x ≈ 400 - 18.7 = 381.3.
			float newXPosition = (screenWidth / 2) - ((m_scrollBar.transform.localScale.x * 14));
			// Puts it at 18% of the screen height, with z -1 so it sits in front.
			m_scrollBar.transform.localPosition = new Vector3(newXPosition, (screenHeight * 0.18f), (-1.0f));
		}

        /// <summary>
        /// On the first frame, selects the skills tab. It switches to the items tab if the level-up
        /// popup's equip button led here, turns on the camera and reports the screen as loaded.
        /// After that it only drives the skill popup each frame.
        /// </summary>
        void Update()
        {
            if (m_bFirstUpdate)
            {
                // Rebuilds the skills list built in Awake and resets the scroll, so the page
                // always opens on the skills tab.
                BtnSkillsPressed(true);
                if (m_game.bEquipItemPressed)
                {
                    // equip item pressed - on the level up popup - go to the item page
                    m_btnItems.GetComponent<UIToggle>().value = true;
                    m_skillToggle.value = false;
                    BtnItemsPressed(true);
                    // The flag is cleared so the items tab is forced only once.
                    m_game.bEquipItemPressed = false;
                }

                EnableCameras();
                m_game.screenFinishedLoading(CGame.GameScreen.SkillTree);
                m_bFirstUpdate = false;
            }
            // update skill popup
            if (m_skillPopup != null)
            {
                // The skill popup is not a MonoBehaviour here, so this page drives its Update.
                m_skillPopup.Update();
            }
        }

        /// <summary>
        /// The set whose slots the grid currently shows and edits.
        /// </summary>
        internal CSlotSet GetCurrentSlotSet()
        {
            return m_currentSlotSet;
        }

        /// <summary>
        /// A false value, or a missing game controller, leaves the current list unchanged.
        /// </summary>
        void BtnSkillsPressed(bool isChecked)
        {
            if (isChecked && m_game != null)
            {
                m_ListVisible = ListVisible.Skills;
                m_pnlScrolling.GetComponent<UIScrollView>().ResetPosition();
                BuildSkillsList();
            }
        }

        /// <summary>
        /// Rebuilds the list with one entry per skill, in the player's skill order.
        /// </summary>
        void BuildSkillsList()
        {
            ClearListItems();
            for (int i = 0; i < m_game.GetPlayer().m_Skills.Count; i++)
            {
                CSkill skill = m_game.GetPlayer().m_Skills[i];
                CListItem li = new CListItem(this, skill, m_pnlScrolling, i, m_font, box_scale);
                m_ListItems.Add(li);
            }
        }

        /// <summary>
        /// Destroys each entry's objects before emptying the list, so nothing is left in the scroll
        /// panel.
        /// </summary>
        void ClearListItems()
        {
            foreach (CListItem li in m_ListItems)
            {
                li.Destroy();
            }
			
            m_ListItems.Clear();
        }

        /// <summary>
        /// Shows the usable inventory items. A false value, or a missing game controller, does
        /// nothing.
        /// </summary>
        void BtnItemsPressed(bool isChecked)
        {
            if (isChecked && m_game != null)
            {
                m_ListVisible = ListVisible.Items;
                m_pnlScrolling.GetComponent<UIScrollView>().ResetPosition();
                BuildItemsList();
            }
        }

        /// <summary>
        /// Lists only items whose template exists and is usable. The index comes from
        /// m_ListItems.Count, so skipped items leave no gaps: with three items where the second is
        /// unusable, the entries get indices 0 and 1.
        /// </summary>
        void BuildItemsList()
        {
            ClearListItems();
            CInventory inventory = m_game.GetPlayer().CharacterData.GetInventory();
            GENDER gender = m_game.GetPlayer().CharacterData.GetAppearance().GetGender();
            for (int i = 0; i < inventory.m_InventoryItems.Count; i++)
            {
                CItem item = inventory.m_InventoryItems[i];

                // Item template could be null if we didn't get one back in the EquipPacket
                if (item.m_itemTemplate != null && item.m_itemTemplate.isUsable())
                {
                    CListItem li = new CListItem(this, item, m_pnlScrolling, (m_ListItems.Count), m_font, box_scale, gender, true);
                    m_ListItems.Add(li);
                }
            }
        }

        /// <summary>
        /// Shows the favourite equipment. A false value, or a missing game controller, does
        /// nothing.
        /// </summary>
        void BtnEquipmentPressed(bool isChecked)
        {
            if (isChecked && m_game != null)
            {
                m_ListVisible = ListVisible.Equipment;
                m_pnlScrolling.GetComponent<UIScrollView>().ResetPosition();
                BuildEquipmentList();
            }
        }

        /// <summary>
        /// Lists favourite items with templates: equipped slots first, then carried items. Empty
        /// equipment slots are skipped.
        /// </summary>
        void BuildEquipmentList()
        {
            ClearListItems();
            CInventory inventory = m_game.GetPlayer().CharacterData.GetInventory();
            GENDER gender = m_game.GetPlayer().CharacterData.GetAppearance().GetGender();
            for (int i = 0; i < inventory.m_EquipedItems.Length; i++)
            {
                CItem item = inventory.m_EquipedItems[i];

                if (item == null || item.m_itemTemplate == null || !item.IsFavourite)
                {
                    continue;
                }

                CListItem li = new CListItem(this, item, m_pnlScrolling, (m_ListItems.Count), m_font, box_scale, gender, false);
                m_ListItems.Add(li);
            }

            for (int i = 0; i < inventory.m_InventoryItems.Count; i++)
            {
                CItem item = inventory.m_InventoryItems[i];

                if (item == null || item.m_itemTemplate == null || !item.IsFavourite)
                {
                    continue;
                }

                CListItem li = new CListItem(this, item, m_pnlScrolling, (m_ListItems.Count), m_font, box_scale, gender, false);
                m_ListItems.Add(li);
            }
        }

        /// <summary>
        /// Destroys and recreates every slot icon from m_currentSlotSet. Slot i sits in column i/4,
        /// going left, and row i%4, going down. For example, i=5 is placed one pitch left of
        /// START_X and one pitch below START_Y.
        /// </summary>
        void BuildCurrentHudPage()
        {
            for (int i = 0; i < m_SlotIcons.Count; i++)
            {
                m_SlotIcons[i].Destroy();
            }
            m_SlotIcons.Clear();


            CInventory inventory = m_game.GetPlayer().CharacterData.GetInventory();
            GENDER gender = m_game.GetPlayer().CharacterData.GetAppearance().GetGender();

            // Each slot icon gets index 1000+i. IconUp treats indices of 1000 or more as coming
            // from the grid and finds the slot with % 1000.
            for (int i = 0; i < m_currentSlotSet.GetNumSlotsInSet(); i++)
            {
                int startX = START_X - ((i / 4) * (box_scale + BOX_SEPARATION));
                int startY = ((i % 4) * (BOX_SEPARATION + box_scale)) + START_Y;
                CHudItem h = m_currentSlotSet.GetSlot(i);
                CIcon m_SlotIcon = null;
                // A slot whose skill or item can no longer be found is shown as an empty NONE
                // icon. Any other slot type leaves m_SlotIcon null, so nothing is added for it.
                switch (h.m_itemType)
                {
                    case ICON_TYPE.SKILL:
                        CSkill skill = m_game.GetPlayer().getSkillForID(h.m_serverID);
                        if (skill != null)
                        {
                            string filename = m_game.GetSkillTemplateManager().getSkillIconFilenameForSkillID(skill.GetTemplate().GetSkillID());
                            // strip the ".png"
                            filename = filename.Substring(0, filename.Length - 4);
                            m_SlotIcon = new CIcon(this, filename, m_pnlLeft, "inv_rightboxiconbg", 1000 + i, 0, skill.GetTemplate().GetSkillID(), ICON_TYPE.SKILL, box_scale , m_game.m_NumberFont, true, false, null, 0.75f);
                        }
                        else
                        {
                            m_SlotIcon = new CIcon(this, string.Empty, m_pnlLeft, "inv_rightboxiconbg", 1000 + i, -1, -1, ICON_TYPE.NONE, box_scale, m_game.m_NumberFont, true, false, null, 0.75f);
                        }
                        break;
                    case ICON_TYPE.CONSUMABLE:
                        CItem item = inventory.getItemFromServerID(h.m_serverID);
                        if (item != null)
                        {
                            string iconName = item.m_itemTemplate.getIconImage(gender);
                            // A consumable slot shows the item count (m_number) and keys the icon
                            // by its server inventory ID.
                            m_SlotIcon = new CIcon(this, iconName, m_pnlLeft, "inv_rightboxiconbg", 1000 + i, item.m_number, item.m_ServerInventoryID, ICON_TYPE.CONSUMABLE, box_scale, m_game.m_NumberFont, true, false, null, 0.75f);
                        }
                        else
                        {
                            m_SlotIcon = new CIcon(this, string.Empty, m_pnlLeft, "inv_rightboxiconbg", 1000 + i, -1, -1, ICON_TYPE.NONE, box_scale, m_game.m_NumberFont, true, false, null, 0.75f);
                        }
                        break;
                    case ICON_TYPE.EQUIPMENT:
                        CItem equipItem = inventory.getItemFromServerID(h.m_serverID);
                        if (equipItem != null)
                        {
                            string equipIconName = equipItem.m_itemTemplate.getIconImage(gender);
                            // An equipment slot also gets the favourite overlay when the item is a
                            // favourite.
                            m_SlotIcon = new CIcon(this, equipIconName, m_pnlLeft, "inv_rightboxiconbg", 1000 + i, equipItem.m_number, equipItem.m_ServerInventoryID, ICON_TYPE.EQUIPMENT, box_scale, m_game.m_NumberFont, true, equipItem.IsFavourite, "favourite_overlay", 0.75f);
                        }
                        else
                        {
                            m_SlotIcon = new CIcon(this, string.Empty, m_pnlLeft, "inv_rightboxiconbg", 1000 + i, -1, -1, ICON_TYPE.NONE, box_scale, m_game.m_NumberFont, true, false, null, 0.75f);
                        }
                        break;
                    case global::ICON_TYPE.NONE:
                        m_SlotIcon = new CIcon(this, string.Empty, m_pnlLeft,"inv_rightboxiconbg", 1000 + i, -1, -1, ICON_TYPE.NONE, box_scale, m_game.m_NumberFont, true, false, null, 0.75f);
                        break;
                        
                }
                if (m_SlotIcon != null)
                {
                    m_SlotIcon.setPosition(new Vector3(startX, startY, 0.0f));
                    m_SlotIcons.Add(m_SlotIcon);
                }
            }

            // Add icon for extra slots
            for (int i = m_currentSlotSet.GetNumSlotsInSet(); i < 8; i++)
            {
                // Positions after the set's own slots, up to eight, get purchase icons. For
                // example, a six-slot set gets purchase icons at i=6 and i=7, in column 1, rows 2
                // and 3.
                int startX = START_X - ((i / 4) * (box_scale + BOX_SEPARATION));
                int startY = ((i % 4) * (box_scale + BOX_SEPARATION)) + START_Y;
                CIcon slotBuyIcon = new CIcon(this, "skillpage_skillbutton_buyslot", m_pnlLeft, "skillpage_skillbutton_buyslot", 1000 + i, 0, -1, ICON_TYPE.PURCHASE, box_scale, m_font, true, false, null, 0.75f);
                slotBuyIcon.setPosition(new Vector3(startX, startY, 0.0f));
                m_SlotIcons.Add(slotBuyIcon);
            }

            // display left arrow if needed
            int currentSet = m_currentSlotSet.GetSetID();
            // The left arrow is usable only after the first set. The right arrow stays active and
            // handles the last set itself in ButtonPressed.
            if (currentSet > 0)
            {
                m_btnLeftArrow.GetComponent<UIImageButton>().isEnabled = true;
            }
            else
            {
                m_btnLeftArrow.GetComponent<UIImageButton>().isEnabled = false;
            }

        }

        /// <summary>
        /// Opens the popup that matches a tapped icon, after closing any open one. Ready is offered
        /// only when the object is not already in the current set. The popup opens where the
        /// previous one of its kind was closed.
        /// </summary>
        private void CreatePopup(CIcon iconDragged)
        {
            closePopup();

            switch (iconDragged.m_iconType)
            {
                case ICON_TYPE.CONSUMABLE:
                    CItem item = m_game.m_playersInvent.getItemFromServerID(iconDragged.m_server_id);
                    if (item != null)
                    {
                        // The popup offers Use only for usable item templates.
                        m_itemPopup = new CItemPopup(m_game, this, m_pnlMain, item.m_itemTemplate, 0, 0, item.m_ServerInventoryID, BOX_SIZE);
                        m_itemPopup.setLayer(10);
                        m_itemPopup.showUse(item.m_itemTemplate.isUsable());
                        m_itemPopup.showReady(!CheckIconAgainstSlotsInCurrentSlotSet(iconDragged.m_server_id));
                        m_itemPopup.SetPosition(m_itemPopupPosition);
                    }
                    break;
                case ICON_TYPE.SKILL:
                    CSkill skill = CGame.ThePlayer.getSkillForID(iconDragged.m_server_id);
                    m_skillPopup = new CSkillPopup(m_game, m_pnlMain, skill, iconDragged.m_server_id, BOX_SIZE);
                    m_skillPopup.setLayer(10);
                    m_skillPopup.showReady(!CheckIconAgainstSlotsInCurrentSlotSet(iconDragged.m_server_id));
                    int skillPoints = m_game.GetPlayer().CharacterData.CharacterDetails.GetSkillPoints();
                    // Upgrade is offered only while the skill is below its maximum level and the
                    // player has at least one skill point.
                    if (skill.m_Level < skill.GetMaxLevel() && skillPoints > 0)
                    {
                        m_skillPopup.showUpgradeAvailable(true);
                    }
                    else
                    {
                        m_skillPopup.showUpgradeAvailable(false);
                    }
                    m_skillPopup.SetPosition(m_skillPopupPosition);
                    break;
                case ICON_TYPE.EQUIPMENT:
                    CItem eqItem = m_game.m_playersInvent.getItemFromServerID(iconDragged.m_server_id);
                    if (eqItem != null)
                    {
                        m_itemPopup = new CItemPopup(m_game, this, m_pnlMain, eqItem.m_itemTemplate, 0, 0, eqItem.m_ServerInventoryID, BOX_SIZE);
                        m_itemPopup.setLayer(10);
                        // The favourite option appears only for non-usable items that can be
                        // equipped in some slot.
                        if (!eqItem.m_itemTemplate.isUsable() && eqItem.m_itemTemplate.m_EquipSlot != CInventory.EQUIP_SLOT.SLOT_UNEQUIPABLE)
                        {
                            m_itemPopup.showFavourite(true, eqItem.IsFavourite);
                        }
                        m_itemPopup.showReady(!CheckIconAgainstSlotsInCurrentSlotSet(iconDragged.m_server_id));
                        m_itemPopup.SetPosition(m_itemPopupPosition);
                    }
                    break;
                    
            }
        }

        /// <summary>
        /// Reports whether any of the eight slots holds this server ID. Empty slots are skipped,
        /// and the slot type is not compared.
        /// </summary>
        public bool CheckIconAgainstSlotsInCurrentSlotSet(int serverID)
        {
            for (int i = 0; i < 8; i++ )
            {
                if (m_currentSlotSet.GetSlot(i) != null)
                {
                    if (m_currentSlotSet.GetSlot(i).m_serverID == serverID)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the slot number of the first of the eight slots holding this server ID, or -1 if
        /// none does.
        /// </summary>
        public int GetSlotForIconInCurrentSet(int serverID)
        {
            for (int i = 0; i < 8; i++)
            {
                if (m_currentSlotSet.GetSlot(i).m_serverID == serverID)
                {
                    return m_currentSlotSet.GetSlot(i).m_slotNum;
                }
            }
            return -1;
        }

        /// <summary>
        /// Queues every icon this page can show into the shared atlas, then builds it: usable or
        /// favourite item icons, then the slot background, then the skill icons.
        /// </summary>
        void FillAtlasManager()
        {
            List<string> icons = new List<string>();
            List<string> skillIcons = new List<string>();
            for (int i = 0; i < m_game.m_playersInvent.m_InventoryItems.Count; i++)
            {
                CItem item = m_game.m_playersInvent.m_InventoryItems[i];
                CItemTemplate itemTemplate = item.m_itemTemplate;

                // Items with no template are logged and left out of the atlas.
                if (itemTemplate == null)
                {
                    CUtilities.logDebug("can't find template " + item.m_ServerInventoryID);
                    continue;
                }

                // add the inventory items
                if (itemTemplate.isUsable())
                {
                    icons.Add(item.m_itemTemplate.getIconImage(m_currentGender));
                }
                else if (item.IsFavourite)
                {
                    icons.Add(item.m_itemTemplate.getIconImage(m_currentGender));
                }
            }
            for (int i = 0; i < m_game.GetPlayer().m_Skills.Count; i++)
            {
                CSkill skill = m_game.GetPlayer().m_Skills[i];
                string filename = m_game.GetSkillTemplateManager().getSkillIconFilenameForSkillID(skill.GetTemplate().GetSkillID());
                // A missing skill icon name becomes an empty string. The extension is stripped
                // only from names longer than four characters, so short names stay as they are.
                if (filename == null)
                {
                    filename = string.Empty;
                }
                // strip the ".png"
                if (filename.Length > 4)
                {
                    filename = filename.Substring(0, filename.Length - 4);
                }
                skillIcons.Add(filename);
            }
            icons.Add("inv_rightboxiconbg");
            icons.AddRange(skillIcons);

            for (int i = 0; i < icons.Count; i++)
            {
                m_iconAtlasManager.AddTextureNameToLoadList("Icons/" + icons[i]);
            }
            // All queued textures are loaded from the Icons resource folder and built with the
            // same shader the background material uses.
            m_iconAtlasManager.BuildAtlasList("Unlit/Transparent Colored");
        }

        /// <summary>
        /// Always updates the skill points label, refreshes an open skill popup and rebuilds the
        /// grid. A list is rebuilt only if it is the visible one and its flag is set. closePopup
        /// calls this with all flags false, which updates the label and grid only.
        /// </summary>
        internal void Refresh(bool isSkillUpdate, bool isItemUpdate, bool isEquipmentUpdate)
        {
            int skillPoints = m_game.GetPlayer().CharacterData.CharacterDetails.GetSkillPoints();
            UILabel skillPointsLabel = m_lblSkillPoints.GetComponent<UILabel>();
            skillPointsLabel.text = "Skill Points : " + skillPoints;

            if (m_skillPopup != null)
            {
                // This cannot loop back into closePopup: RestartPopup closes only when no skill
                // popup exists, and this call happens only when one does.
                RestartPopup();
            }

            if (m_ListVisible == ListVisible.Skills && isSkillUpdate)
            {
                BuildSkillsList();
            }
            else if (m_ListVisible == ListVisible.Items && isItemUpdate)
            {
                BuildItemsList();
            }
            else if (m_ListVisible == ListVisible.Equipment && isEquipmentUpdate)
            {
                BuildEquipmentList();
            }

            BuildCurrentHudPage();
        }

        /// <summary>
        /// Refreshes the skill popup in place. Without one, it closes whatever popup is open.
        /// </summary>
        public void RestartPopup()
        {
            if (m_skillPopup != null)
            {
                m_skillPopup.Refresh();
            }
            else
            {
                closePopup();
            }
        }

        /// <summary>
        /// Taps are handled in IconUp, which opens a popup when the pointer barely moved between
        /// press and release.
        /// </summary>
        public void IconClicked(GameObject button)
        {

        }

        /// <summary>
        /// Moves the dragged icon by the pointer's change since the last step. Y is negated because
        /// icon positions grow downward. For example, a pointer going from (100,200) to (110,190)
        /// moves the icon by (+10,+10).
        /// </summary>
        public void IconDragged(GameObject button)
        {
            if (m_DraggedIcon != null && button == m_DraggedIcon.m_ImageObject)
            {
                Vector3 newPos = m_DraggedIcon.m_pos + new Vector3(CGame.getPointerPos().x - m_lastMousePos.x, -(CGame.getPointerPos().y - m_lastMousePos.y), 0);
                m_DraggedIcon.setPosition(newPos);
                m_lastMousePos = CGame.getPointerPos();
            }
        }

        public void IconDragged(GameObject obj, Vector2 dragAmount)
        {

        }

        /// <summary>
        /// Finds the grid slot under the release point, then clears, swaps or assigns slots, or
        /// opens a popup. The dragged icon is always destroyed afterwards, because IconPressed
        /// already replaced it where it came from.
        /// </summary>
        public void IconUp(GameObject button)
        {
            Vector3 iconLocation = CGame.getPointerPos();

            if (m_DraggedIcon != null)
            {
                int slotDrop = -1;
                for (int i = 0; i < m_currentSlotSet.GetNumSlotsInSet(); i++)
                {
                    // Each hit area is one pitch wide and centred on the icon position from
                    // BuildCurrentHudPage. For example, with START_X 442, pitch 85 and the panel
                    // at x 0, slot 0 spans x 399.5 to 484.5. Y uses Screen.height minus the
                    // pointer y. Only the set's own slots are tested, so purchase icons never
                    // count as a hit.
                    float sTopX = START_X - ((i / 4) + 0.5f) * (box_scale + BOX_SEPARATION) + m_pnlLeft.transform.localPosition.x;
                    float sTopY = ((i %4) - 0.5f) * (box_scale + BOX_SEPARATION) + START_Y - m_pnlLeft.transform.localPosition.y;
                    if ((iconLocation.x >= sTopX) && (iconLocation.x < sTopX + box_scale + BOX_SEPARATION) &&
                        (Screen.height - iconLocation.y >= sTopY) && (Screen.height - iconLocation.y < sTopY + box_scale + BOX_SEPARATION))
                    {
                        slotDrop = i;
                        break;
                    }
                }


                if (slotDrop == -1)
                {
                    // A grid icon dropped outside the grid empties its old slot. For example,
                    // index 1003 clears slot 3.
                    if (m_DraggedIcon.m_index >= 1000)
                    {
                        // drag it back to the icon cell
                        CHudItem h = new CHudItem(ICON_TYPE.NONE, m_DraggedIcon.m_index % 1000, -1);
                        m_currentSlotSet.SetSlot(m_DraggedIcon.m_index % 1000, h);
                        BuildCurrentHudPage();
                    }
                    else
                    {
                        Vector3 endTouchPos = (m_touchDownPos - iconLocation);
                        // Icon wasn't dragged any significant distance
                        if (endTouchPos.magnitude < (box_scale * 0.75f))
                        {
                            CreatePopup(m_DraggedIcon);
                        }
                    }
                }
                else
                {
                    CHudItem h = m_currentSlotSet.GetSlot(slotDrop);
                    if (h == null)
                    {
                        CUtilities.logDebug("null slot item");
                    }
                    else if (m_DraggedIcon.m_index - 1000 == slotDrop)
                    {
                        //- If the icon is dragged to its original slot, open the skill/item page
                        BuildCurrentHudPage();
                        // Dropped back on its own slot, the icon is rebuilt in place and treated
                        // as a tap.
                        CreatePopup(m_DraggedIcon);
                    }
                    else if (m_DraggedIcon.m_index >= 1000)
                    {
                        //- If the icon came from the HUD, and has been dragged to a slot that is currently occupied on the HUD, swap those two icons around.
                        CHudItem h2 = new CHudItem(h.m_itemType, m_DraggedIcon.m_index % 1000, h.m_serverID);
                        m_currentSlotSet.SetSlot(m_DraggedIcon.m_index % 1000, h2);
                        CHudItem h1 = new CHudItem(m_DraggedIcon.m_iconType, slotDrop, m_DraggedIcon.m_server_id);
                        m_currentSlotSet.SetSlot(slotDrop, h1);
                        BuildCurrentHudPage();
                    }
                    else if (m_DraggedIcon.m_server_id == h.m_serverID && m_DraggedIcon.m_iconType == h.m_itemType)
                    {
                        //- If the icon is as same to the slot icon, do nothing.
                        BuildCurrentHudPage();
                    }
                    else 
                    {
                        // Empty out current slot position if icon already set, remove other duplicates
                        CHudItem currentHudItem;
                        // An item lookup hit is checked before the skill lookup, so an ID that
                        // matches both is treated as an item.
                        CItem dragItem = m_game.m_playersInvent.getItemFromServerID(m_DraggedIcon.m_server_id);
                        CSkill dragSkill = m_game.GetPlayer().getSkillForID(m_DraggedIcon.m_server_id);
                        
                        // Any slot already holding the dropped object is emptied first, so a list
                        // object appears at most once in the set.
                        for (int i = 0; i < 8; i++)
                        {
                            currentHudItem = m_currentSlotSet.GetSlot(i);

                            if (dragItem != null && currentHudItem != null)
                            {
                                CHudItem emptyItem = new CHudItem(ICON_TYPE.NONE, 0, -1);
                                if (dragItem.m_ServerInventoryID == currentHudItem.m_serverID)
                                {
                                    // Empty current slot if it is already being used. Only one of each object type can equipped
                                    m_currentSlotSet.SetSlot(i, emptyItem);
                                }
                            } else if (dragSkill != null && currentHudItem != null)
                            {
                                CHudItem emptyItem = new CHudItem(ICON_TYPE.NONE, 0, -1);
                                if (dragSkill.GetTemplate().m_skillID == currentHudItem.m_serverID)
                                {
                                    // Empty current slot if it is already being used. Only one of each object type can equipped
                                    m_currentSlotSet.SetSlot(i, emptyItem);
                                }
                            }
                        }

                        //- If the icon came from the skill/item page, make a new slot, while clearing information from the other slot
                        CHudItem h2 = new CHudItem(m_DraggedIcon.m_iconType, slotDrop, m_DraggedIcon.m_server_id);
                        m_currentSlotSet.SetSlot(slotDrop, h2);
                        BuildCurrentHudPage();
                    }
                    
                }
                // Runs on every release with a dragged icon, whichever branch ran, so the next
                // press starts with no drag.
                m_DraggedIcon.Destroy();
                m_DraggedIcon = null;
            }
        }

        /// <summary>
        /// Starts a drag from a grid icon or a list icon; purchase icons only log. Grid icons are
        /// checked first, and it returns after the first match.
        /// </summary>
        public void IconPressed(GameObject button)
        {
            // check icons
            for (int i = 0; i < m_SlotIcons.Count; i++)
            {
                if (this.m_SlotIcons[i].m_ImageObject == button)
                {
                    if (m_SlotIcons[i].m_iconType == ICON_TYPE.PURCHASE)
                    {
                        CUtilities.logDebug("purchase slot");
                    }
                    else
                    {
                        m_DraggedIcon = this.m_SlotIcons[i];
                        // The icon moves to the main panel, in front, at z -1. A blank icon takes
                        // its place in m_SlotIcons so the next grid rebuild destroys the blank,
                        // not the dragged icon. The left panel's offset keeps the icon where it
                        // appears on screen.
                        m_DraggedIcon.select(m_pnlMain);
                        m_DraggedIcon.setDepth(DRAG_DEPTH);
                        // create new blank icon
                        CIcon blankIcon = new CIcon(this, string.Empty, m_pnlMain, "inv_rightboxiconbg", -1, 0, -1, ICON_TYPE.NONE, box_scale, m_font, true, false, null, 0.75f);
                        Vector3 movePos = new Vector3(m_pnlLeft.transform.localPosition.x, -m_pnlLeft.transform.localPosition.y, 0);
                        blankIcon.setPosition(m_DraggedIcon.m_pos + movePos);
                        m_DraggedIcon.setPosition(m_DraggedIcon.m_pos + new Vector3(0, 0, -1) + movePos);
                        m_SlotIcons[i] = blankIcon;

                        m_lastMousePos = CGame.getPointerPos();
                        m_touchDownPos = m_lastMousePos;
                    }
                    return;
                }
            }

            // otherwise check the list icons
            for (int i = 0; i < m_ListItems.Count; i++)
            {
                if (this.m_ListItems[i].m_Icon.m_ImageObject == button)
                {
                    m_DraggedIcon = this.m_ListItems[i].m_Icon;
                    // The list keeps a copy of the icon so it still shows the object while the
                    // original is dragged.
                    CIcon copiedIcon = new CIcon(m_ListItems[i].m_Icon);
                    
                    m_DraggedIcon.select(m_pnlMain);

                    Vector3 scrollingPanelPosition = m_pnlScrolling.transform.localPosition;
                    Vector3 scrollingItemPosition = m_ListItems[i].m_rootObject.transform.localPosition;

                    Vector3 newPosition = scrollingPanelPosition + scrollingItemPosition;

                    // Converts from panel space, with its origin at the centre and y up, to the
                    // top-left, y-down space the drag uses. For example, on 800x480, (100,50)
                    // becomes (500,190).
                    Vector3 screenSpaceConvertedPosition = new Vector3(newPosition.x + (Screen.width/2), (Screen.height/2) - newPosition.y, -1);

                    m_DraggedIcon.setPosition(screenSpaceConvertedPosition);

                    m_DraggedIcon.setDepth(DRAG_DEPTH);

                    m_ListItems[i].m_Icon = copiedIcon;
                    
                    m_lastMousePos = CGame.getPointerPos();
                    m_touchDownPos = m_lastMousePos;
                    
                    return;
                }
            }
        }

        /// <summary>
        /// Loaded and built on first use, then cached in m_iconBackground.
        /// </summary>
        public Material BackgroundMaterial
        {
            get
            {
                Texture2D skillFrameTexture = null;
                if (m_iconBackground == null)
                {
                    skillFrameTexture = (Texture2D)Resources.Load("Icons/inv_rightboxiconbg");
                    m_iconBackground = new Material(Shader.Find("Unlit/Transparent Colored"));
                    m_iconBackground.SetTexture("_MainTex", skillFrameTexture);
                }
                return m_iconBackground;
            }
        }

        /// <summary>
        /// Every sprite name gets the same shared atlas built in FillAtlasManager.
        /// </summary>
        public Texture2DAtlasManager GetAtlasForSprite(string texName)
        {
            return m_iconAtlasManager;
        }

        /// <summary>
        /// Refreshes the page, then closes one popup, the item popup first. Its position is saved
        /// so the next popup of that kind opens in the same place.
        /// </summary>
        public void closePopup()
        {
            Refresh(false,false,false);	//Refresh the window in case the skill points number is updated
            if(m_itemPopup != null)
            {
                m_itemPopupPosition = m_itemPopup.GetLocalPosition();
                m_itemPopup.Destroy();
                m_itemPopup = null;
            }
            else if(m_skillPopup != null)
            {
                m_skillPopupPosition = m_skillPopup.GetLocalPosition();
                m_skillPopup.Destroy();
                m_skillPopup = null;
            }
        }

        public void favouriteItem(int serverId)
        {
            SendFavouriteItem(serverId, true);
        }

        public void unfavouriteItem(int serverId)
        {
            SendFavouriteItem(serverId, false);
        }

        /// <summary>
        /// The local item's favourite flag is set before sending, and the refresh rebuilds the
        /// equipment list if it is showing. The grid is always rebuilt, so favourite overlays
        /// update.
        /// </summary>
        private void SendFavouriteItem(int serverId, bool isFavourite)
        {
            CInventory inventory = m_game.m_playersInvent;
            CItem item = inventory.getItemFromServerID(serverId);
            item.IsFavourite = isFavourite;

            FavouriteItemFunctionality.SendFavouriteItem(item, isFavourite);
            Refresh(false, false, true);
        }

        /// <summary>
        /// Empties the current set's slot holding this ID and redraws. Nothing changes when no slot
        /// holds it.
        /// </summary>
        public void unEquipSelectedItem(int serverID)
        {
            int iSlot = GetSlotForIconInCurrentSet(serverID);
            if (iSlot != -1)
            {
                CHudItem h_item = new CHudItem(ICON_TYPE.NONE, iSlot, -1);
                m_currentSlotSet.SetSlot(iSlot, h_item);
                BuildCurrentHudPage();
            }
        }

        /// <summary>
        /// Places the object in the first grid slot whose icon is NONE, or in slot 0 when none is
        /// free. This relies on m_SlotIcons matching slot order. An open item popup gives EQUIPMENT
        /// for favourites and CONSUMABLE otherwise; an open skill popup gives SKILL.
        /// </summary>
        public void equipSelectedItem(int serverID)
        {
            int outSlot = 0;

            for (int i = 0; i < m_currentSlotSet.GetNumSlotsInSet(); i++ )
            {
                if (m_SlotIcons[i].m_iconType == ICON_TYPE.NONE)
                {
                    outSlot = i;
                    break;
                }
            }

            CHudItem h_item = null;
            if (m_itemPopup != null)
            {
                CInventory inventory = m_game.GetPlayer().CharacterData.GetInventory();
                CItem item = inventory.getItemFromServerID(serverID);

                if (item.IsFavourite)
                {
                    h_item = new CHudItem(ICON_TYPE.EQUIPMENT, outSlot, serverID);
                } 
                else
                {
                    h_item = new CHudItem(ICON_TYPE.CONSUMABLE, outSlot, serverID);
                }
            }
            else if (m_skillPopup != null)
            {
                h_item = new CHudItem(ICON_TYPE.SKILL, outSlot, serverID);
            }
            m_currentSlotSet.SetSlot(outSlot, h_item);
            BuildCurrentHudPage();
        }

        /// <summary>
        /// Popup callback that this page gives no action.
        /// </summary>
        public void sellSelectedItem(int serverID)
        {

        }

        public void buySelectedItem(int serverID)
        {

        }

        /// <summary>
        /// Uses the item on the player's current target. Nothing happens if the player or item
        /// cannot be found.
        /// </summary>
        public void useSelectedItem(int serverID)
        {
            CCharacter target = null;
            CItem item = m_game.m_playersInvent.getItemFromServerID(serverID);
            if (CGame.ThePlayer != null && item != null)
            {
                target = CGame.ThePlayer.GetCharacterTarget();
                CGame.ThePlayer.UseItem(target, item);
            }
        }

        public void dropSelectedItem(int serverID)
        {

        }
        
        public void backToPremiumPopup(int serverID)
        {

        }
    }
}
