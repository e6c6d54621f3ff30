/*
 * Runs a popup that lets the player pick a sort order, narrow a given inventory by item category
 * and equipment slot, and search it by name. Filter choices come from buttons built at runtime in
 * a scrolling selection panel. Picking one stores the choice and raises a flag, so the next Update
 * rebuilds the filtered inventory from the source inventory. Name search matches a
 * case-insensitive substring into its own inventory, and ReturnInventory hands back either the
 * searched or the filtered copy after sorting it. Confirm and Cancel store or restore the sort
 * method in the controller's settings, which are kept separately for bank and normal inventories,
 * and set flags asking for the popup to close.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;

public class SortInventoryPopup : MonoBehaviour, IButtonHandler {

    /// <summary>
    /// The numeric values are cast to and from the ints held in the settings and passed to
    /// CInventory.SortInventory, so Custom, Ascending and Descending must keep 0, 1 and 2.
    /// </summary>
    public enum eSortMethod
    {
        Custom = 0,
        Ascending = 1,
        Descending = 2,
    }

    /// <summary>
    /// The saved sort method under which the order is kept as an id list: the custom order.
    /// </summary>
    public enum SortType
    {
        SortMethodID = eSortMethod.Custom,
    }

    //Enum used to determine how to filter the inventory
    public enum eFilterOptions
    {
        /// <summary>
        /// Value names double as button names and label text: each option button is named "btn"
        /// plus the value's name and is matched back by that name, so renaming a value changes
        /// both. None through OffHand are 0 to 14, and Count is 15, which bounds the loops that
        /// walk every value.
        /// </summary>
        None = 0,

        /// <summary>
        /// General categories, offered in the first filter list.
        /// </summary>
        Equipment,
        Jewellery,
        Fashion,

        /// <summary>
        /// Body slots; a slot filter on these matches both the normal and the fashion version of
        /// the slot.
        /// </summary>
        Hands,
        Feet,
        Head,
        Torso,
        Legs,

        /// <summary>
        /// Jewellery slots; Ring covers all four ring slots and Bangle both sides.
        /// </summary>
        Ring,
        Bangle,
        Neck,
        Misc,

        /// <summary>
        /// Hand slots, offered only in the full slot list shown when no category is set.
        /// </summary>
        MainHand,
        OffHand,

        Count
    }

    //Buttons
    GameObject m_btnConfirmed;
    GameObject m_btnCancel;
    GameObject m_btnResetSearch;
    GameObject m_btnSortCustom, m_btnSortAscending, m_btnSortDescending;

    //Sorting
    CInventory m_InventoryToSort;
    /// <summary>
    /// True from a non-empty search until resetSearch runs; while it is set, ReturnInventory and
    /// Confirm treat the search as the active result.
    /// </summary>
    bool m_bSearching = false;
    GameObject m_inptSearchName; //Search bar text
    GameObject m_btnCancelSearch;

    //Panels
    UIPanel m_mainPanel;
    UIPanel m_pnlFilter;
    UIPanel m_pnlSort;
    UIPanel m_pnlButtons;

    //What's selected for each method
    eSortMethod m_sortMethod = eSortMethod.Custom;
    /// <summary>
    /// Category filter and slot filter. The slot filter must belong to the list for the chosen
    /// category, which CheckValidSlotOption enforces whenever the category changes.
    /// </summary>
    eFilterOptions m_equipmentFilter = eFilterOptions.None, m_equipmentSlotFilter = eFilterOptions.None;

    /// <summary>
    /// Working copies. The filtered inventory is rebuilt from m_InventoryToSort by FilterInventory
    /// and stays empty when both filters are None. The searched inventory is rebuilt by each
    /// search.
    /// </summary>
    CInventory m_FilteredInventory = new CInventory(), m_SearchedInventory = new CInventory();

    /// <summary>
    /// Option lists for the selection panel. Array order is on-screen order from top to bottom, and
    /// each list starts with None so a filter can be cleared.
    /// </summary>
    eFilterOptions[] filterByGeneral = new eFilterOptions[] { eFilterOptions.None, eFilterOptions.Equipment, eFilterOptions.Jewellery, eFilterOptions.Fashion };
    eFilterOptions[] filterByEquipment = new eFilterOptions[] { eFilterOptions.None, eFilterOptions.Hands, eFilterOptions.Feet, eFilterOptions.Head, eFilterOptions.Torso, eFilterOptions.Legs };
    eFilterOptions[] filterByJewellery = new eFilterOptions[] { eFilterOptions.None, eFilterOptions.Ring, eFilterOptions.Bangle, eFilterOptions.Neck, eFilterOptions.Misc };
    eFilterOptions[] filterByWeapon = new eFilterOptions[] { eFilterOptions.None, eFilterOptions.MainHand, eFilterOptions.OffHand };

    CController m_controller;

    bool m_bResettingEquipmentSlotFilter = false;

    bool m_bIsJewelleryFilterToReset = false;

    /// <summary>
    /// Set by the filter setters and consumed in Update, so refiltering happens once, on the frame
    /// after a choice.
    /// </summary>
    bool m_bUpdateToInventoryNeeded = false;

    UIPanel m_pnlSelection;
    GameObject m_btnFilterEquipment;
    GameObject m_btnFilterSlot;

    /// <summary>
    /// Tells which set a pressed option belongs to: true after the slot filter button opened the
    /// panel, false after the category button. Closing with an option clears it.
    /// </summary>
    bool m_bFilteringSlots = false;

    /// <summary>
    /// Covers the screen above the selection panel; its close button hides both panels without
    /// changing a filter.
    /// </summary>
    UIPanel m_pnlOppositeSelection;
    GameObject m_btnCloseSelectionPanel;

    /// <summary>
    /// Both flags are set only by ButtonPressed. Confirm sets InventoryNeedsReturned only when a
    /// filter or a search is active, and Cancel clears it.
    /// </summary>
    internal bool InventoryNeedsReturned { get; set; }
    internal bool PopupNeedsClosed { get; set; }

    /// <summary>
    /// Height of one option row in panel units: 25 scaled by the UI scaling read when the component
    /// is created. For example, a scaling of 2 gives 50.
    /// </summary>
    int LABELHIEGHT = (int)(25f * CController.m_uiScaling);
    /// <summary>
    /// Option buttons currently in the selection panel. Category lists fill the first entries in
    /// row order. The full slot list stores each button at its enum value, so entries 1 to 3 are
    /// left as they were. The 16 entries cover values 0 to 14.
    /// </summary>
    UIButton[] btnOptions = new UIButton[16];

    GameObject m_imgBackground, m_labelTitleContainer;

    /// <summary>
    /// Vertical centre of the selection panel, computed in Resize and used as the base for option
    /// button positions.
    /// </summary>
    float m_fPanelYPos;

    /// <summary>
    /// Chooses whether the bank sort setting or the normal inventory sort setting is read and
    /// written.
    /// </summary>
    internal bool isBankInventory { get; set; }



    void Awake()
    {
        // All lookups below go by scene object name, so these names must match the scene.
        m_mainPanel = GetComponent<UIPanel>();

        // The controller found here can later be replaced through SetController or OpenPopup.
        m_controller = GameObject.Find("ControllerObject").GetComponent<CController>();

        m_pnlFilter = GameObject.Find("pnlFilter").GetComponent<UIPanel>();
        m_pnlSort = GameObject.Find("pnlSort").GetComponent<UIPanel>();
        m_pnlButtons = GameObject.Find("pnlButtons").GetComponent<UIPanel>();

        // The filter and button panels draw two layers above the popup and the sort panel one
        // above, so they stay over its background.
        m_pnlFilter.depth = m_mainPanel.depth + 2;
        m_pnlSort.depth = m_mainPanel.depth + 1;
        m_pnlButtons.depth = m_mainPanel.depth + 2;

        m_btnFilterEquipment = GameObject.Find("btnFilterEquipment");
        m_btnFilterSlot = GameObject.Find("btnFilterSlot");

        m_btnCancelSearch = GameObject.Find("btnCancelSearch");

        m_inptSearchName = GameObject.Find("inptSearch");
        // Searching runs when the input is submitted, not on every keystroke.
        m_inptSearchName.GetComponent<UIInput>().onSubmit.Add(new EventDelegate(SearchForName));

        // Cancel search starts disabled and greyed because no search is active yet.
        m_btnCancelSearch.GetComponent<UIButton>().isEnabled = false;
        m_btnCancelSearch.GetComponent<UIButton>().UpdateColor(false, true);

        //Find buttons
        m_btnSortCustom = CUtilities.RecursiveFind(m_pnlSort.gameObject, "btnNoSort");
        m_btnSortAscending = CUtilities.RecursiveFind(m_pnlSort.gameObject, "btnAscending");
        m_btnSortDescending = CUtilities.RecursiveFind(m_pnlSort.gameObject, "btnDescending");

        m_btnConfirmed = CUtilities.RecursiveFind(m_pnlButtons.gameObject, "btnConfirmed");
        m_btnCancel = CUtilities.RecursiveFind(m_pnlButtons.gameObject, "btnCancel");
        m_btnResetSearch = CUtilities.RecursiveFind(m_pnlButtons.gameObject, "btnReset");

        m_imgBackground = CUtilities.RecursiveFind(this.gameObject, "imgBackground");

        m_pnlSelection = CUtilities.RecursiveFind(this.gameObject, "pnlSelection").GetComponent<UIPanel>();

        m_labelTitleContainer = CUtilities.RecursiveFind(this.gameObject, "LabelTitleContainer");

        //Opposite selection panel and its button that cancels it
        m_pnlOppositeSelection = CUtilities.RecursiveFind(this.gameObject, "pnlOppositeSelection").GetComponent<UIPanel>();
        m_btnCloseSelectionPanel = CUtilities.RecursiveFind(m_pnlOppositeSelection.gameObject, "btnCloseSelectionPanel");

        // Resize must run after the panels and images are found, because it scales and positions
        // them.
        Resize();

        CUtilities.SetUpButtonManager(this);

        // Hides both selection panels at start; with no pressed button, no filter changes.
        SetSelectionPanelActive(false, false, null);

        // Sets the toggles from the normal inventory setting. OpenPopup applies the bank setting
        // later when isBankInventory is set.
        SetSortMethod((eSortMethod)m_controller.GetSettings().GetSortInventoryMethod());

    }

    /// <summary>
    /// Scales the fixed panels, then sizes the two selection panels from the screen. With a 900
    /// pixel high screen, the selection panel clip is 300 high and centred at -300, which is the
    /// bottom third. The opposite panel is 600 high and centred at 150, which is the top two
    /// thirds.
    /// </summary>
    private void Resize()
    {
        //Resize
        CController.resizeObject(m_pnlFilter.gameObject);
        CController.resizeObject(m_pnlSort.gameObject);
        CController.resizeObject(m_pnlButtons.gameObject);

        CController.resizeObject(m_imgBackground);
        CController.resizeObject(m_labelTitleContainer);

        // Screen.height / 3 is integer division, so the height is rounded down before it becomes a
        // float.
        m_pnlSelection.baseClipRegion = new Vector4(0, 0, Screen.width, Screen.height / 3);
        m_fPanelYPos = -(Screen.height / 2) + (m_pnlSelection.baseClipRegion.w / 2f);
        m_pnlSelection.transform.localPosition = new Vector3(0, m_fPanelYPos, 0);

        m_pnlOppositeSelection.baseClipRegion = new Vector4(0, 0, Screen.width, Screen.height / 3 * 2);
        m_pnlOppositeSelection.transform.localPosition = new Vector3(0, -(Screen.height / 2) + (Screen.height / 3 * 2), 0);
    }

    internal void SetController(CController controller)
    {
        m_controller = controller;
    }

    /// <summary>
    /// Sets the source that filters and searches read. They read it without a null check, so it has
    /// to be set before any filter or search runs.
    /// </summary>
    public void SetInventoryToSort(CInventory in_inventory)
    {
        m_InventoryToSort = in_inventory;
    }

    //---------------------------------SELECTION BUTTONS-----------------------------------------

    private void SetSelectionPanelActive(bool active, bool filterBySlot, UIButton buttonPressed)
    {
        // Opens the panel with fresh option buttons or, when closing, applies the option that was
        // pressed. Opening with filterBySlot false lists the categories; with true it lists the
        // slots that fit the current category. When closing, filterBySlot is ignored and
        // m_bFilteringSlots decides the set the name is matched against. The scroll view is reset
        // first so a new list starts at the top.
        m_pnlSelection.GetComponent<UIScrollView>().ResetPosition();

        if (active)
        {
            //Delete all current buttons
            for (int i = 0; i < btnOptions.Count(); i++)
            {
                // Every stored button is destroyed, including ones left from an earlier list,
                // before new ones fill the array.
                if (btnOptions[i] != null && btnOptions[i].gameObject != null)
                {
                    Destroy(btnOptions[i].gameObject);
                }
            }

            //Add new buttons

            //Set up general filter
            if (!filterBySlot)
            {
                SetUpNewButtonsForOption(filterByGeneral);
            }
            else
            {
                // Slot choices depend on the category: no category gives every slot, Equipment or
                // Fashion gives the body slots, and Jewellery gives the jewellery slots.
                if (m_equipmentFilter == eFilterOptions.None)
                {
                    SetUpSlotButtons();
                }
                else if (m_equipmentFilter == eFilterOptions.Equipment || m_equipmentFilter == eFilterOptions.Fashion)
                {
                    SetUpNewButtonsForOption(filterByEquipment);
                }
                else if (m_equipmentFilter == eFilterOptions.Fashion)
                {
                    SetUpNewButtonsForOption(filterByEquipment);
                }
                else if (m_equipmentFilter == eFilterOptions.Jewellery)
                {
                    SetUpNewButtonsForOption(filterByJewellery);
                }
            }

        }
        else //Inactive
        {
            if (buttonPressed != null) //If buttonPressed = null, then they just clicked the close button
            {
                // The button name was built as "btn" plus the option name, so removing "btn"
                // yields the enum name; for example, "btnFashion" becomes "Fashion".
                string btnPressedName = buttonPressed.name;

                //Get enum value from button pressed name
                btnPressedName = btnPressedName.Replace("btn", string.Empty);

                if (!m_bFilteringSlots)
                {
                    m_bFilteringSlots = false;
                    //Normal sorting
                    for (int i = 0; i < filterByGeneral.Count(); i++)
                    {
                        if (btnPressedName == filterByGeneral[i].ToString())
                        {
                            SetEquipmentFilterTo(filterByGeneral[i]);
                            break;
                        }
                    }
                }
                else //Filtering for individual slots
                {
                    m_bFilteringSlots = false;
                    // Slot mode matches any value from None to OffHand, so the None button clears
                    // the slot filter.
                    for (int i = 0; i < (int)eFilterOptions.Count; i++)
                    {
                        if (btnPressedName == ((eFilterOptions)i).ToString())
                        {
                            SetSlotFilterTo((eFilterOptions)i);
                            break;
                        }
                    }
                }
            }
        }

        // The opposite panel is shown and hidden with the selection panel, so its close button is
        // there exactly while the list is shown.
        m_pnlOppositeSelection.gameObject.SetActive(active);
        m_pnlSelection.gameObject.SetActive(active);
    }

    private void SetUpNewButtonsForOption(eFilterOptions[] theFilterOptions)
    {
        // Top row position is the clip height plus the panel centre plus one and a half rows. With
        // a 900 high screen and scaling 1, 300 - 300 + 37.5 gives 37, then 12, then -13, and so
        // on.
        int posToSetButtonsAt = (int)(m_pnlSelection.baseClipRegion.w + m_fPanelYPos + (LABELHIEGHT * 1.5f));

        List<GameObject> newButtons = new List<GameObject>();

        for (int i = 0; i < theFilterOptions.Count(); i++)
        {
            GameObject newButton = CreateButtonForSelectionList(theFilterOptions[i], posToSetButtonsAt);
            newButtons.Add(newButton);
            // Stored by row index so ButtonPressed can find which option was pressed.
            btnOptions[i] = newButton.GetComponent<UIButton>();

            posToSetButtonsAt -= LABELHIEGHT; //One row below the previous
        }

        CUtilities.SetUpNewButtons(this, newButtons);
    }


    //Only needed for setting up equipmentSlotFilter
    private void SetUpSlotButtons()
    {
        int posToSetButtonsAt = (int)(m_pnlSelection.baseClipRegion.w + m_fPanelYPos + (LABELHIEGHT * 1.5f));

        List<GameObject> newButtons = new List<GameObject>();

        // Walks every value below Count and skips Equipment, Jewellery and Fashion. That leaves 12
        // buttons: None, the five body slots, the four jewellery slots and the two hand slots.
        for (int i = 0; i < (int)eFilterOptions.Count; i++)
        {
            eFilterOptions newOption = (eFilterOptions)i;

            bool canContinue = false;
            //Exclude general options
            for (int j = 0; j < filterByGeneral.Count(); j++)
            {
                if (newOption == filterByGeneral[j] && newOption != eFilterOptions.None)
                {
                    canContinue = true;
                    break;
                }
            }

            if (!canContinue)
            {
                GameObject newButton = CreateButtonForSelectionList(newOption, posToSetButtonsAt);
                newButtons.Add(newButton);
                // Indexed by enum value rather than by row, unlike SetUpNewButtonsForOption, so
                // the array has gaps where the categories were skipped.
                btnOptions[i] = newButton.GetComponent<UIButton>();

                posToSetButtonsAt -= LABELHIEGHT; //One row below the previous
            }
        }

        CUtilities.SetUpNewButtons(this, newButtons);
    }

    /// <summary>
    /// Builds one option row as a button with a child label. The name "btn" plus the option is what
    /// SetSelectionPanelActive matches on close, and the label shows the bare option name.
    /// </summary>
    private GameObject CreateButtonForSelectionList(eFilterOptions option, int yOffset)
    {
        GameObject newButton = new GameObject();
        newButton.transform.parent = m_pnlSelection.transform;
        newButton.layer = m_pnlSelection.gameObject.layer;
        newButton.name = "btn" + option;
        newButton.transform.localScale = new Vector3(CController.m_uiScaling, CController.m_uiScaling, CController.m_uiScaling);
        newButton.transform.localPosition = new Vector3(0, yOffset, 0);

        newButton.AddComponent<UIWidget>().depth = 2;
        newButton.AddComponent<UIButton>();
        // Lets drags that start on the button scroll the selection panel.
        newButton.AddComponent<UIDragScrollView>();
        newButton.AddComponent<CGUIButton>();
        newButton.AddComponent<UIEventListener>();

        //Add label, parented to the button
        GameObject objLabel = new GameObject();
        objLabel.transform.parent = newButton.transform;
        objLabel.layer = newButton.layer;
        objLabel.transform.localPosition = new Vector3(0, 0, 0);

        UILabel newLabel = objLabel.AddComponent<UILabel>();
        newLabel.font = CGame.Instance.m_NumberFont;
        newLabel.color = Color.black;

        newLabel.text = option.ToString();

        newLabel.depth = 2;

        // The label grows to fit its text, so its width is known before the button width is copied
        // from it.
        newLabel.overflowMethod = UILabel.Overflow.ResizeFreely;

        //Set button width = label width, height = one row
        newButton.GetComponent<UIWidget>().width = newLabel.width;
        newButton.GetComponent<UIWidget>().height = LABELHIEGHT;

        BoxCollider newCollider = newButton.AddComponent<BoxCollider>();
        // The hit area spans the full screen width, so a tap anywhere on the row counts, but it is
        // only three quarters of a row high; for example, a 25 high row gives 18.75.
        newCollider.size = new Vector3(Screen.width, newButton.GetComponent<UIWidget>().height * 0.75f, 0);
        newCollider.isTrigger = true;

        return newButton;
    }


    //---------------------------------FUNCTIONAL-----------------------------------------

    public CInventory ReturnInventory()
    {
        // Uses the searched inventory while a search is active, otherwise the filtered one, and
        // sorts it in place by the chosen method. The search result reflects the filters only if
        // FinaliseInventoryToReturn ran after the last filter change. With no filter and no
        // search, the filtered inventory is empty.
        CInventory inv;

        if (m_bSearching)
        {
            inv = m_SearchedInventory;
        }
        else
        {
            inv = m_FilteredInventory;
        }

        SortInventory(inv);

        return inv;
    }

    void Update()
    {
        // Filtering is deferred to here, so several filter changes within one frame lead to a
        // single rebuild.
        if (m_bUpdateToInventoryNeeded)
        {
            m_bUpdateToInventoryNeeded = false;
            FilterInventory();
        }
    }

    /// <summary>
    /// Stores the category and shows it on the filter button. It then drops a slot filter that does
    /// not belong to the new category and asks Update to refilter.
    /// </summary>
    private void SetEquipmentFilterTo(eFilterOptions optionToSetTo)
    {
        m_equipmentFilter = optionToSetTo;

        m_btnFilterEquipment.GetComponentInChildren<UILabel>().text = m_equipmentFilter.ToString();

        CheckValidSlotOption(m_equipmentFilter);

        m_bUpdateToInventoryNeeded = true;
    }

    /// <summary>
    /// No check against the category is made here, because the slot buttons offered when the panel
    /// opened were already limited to it.
    /// </summary>
    private void SetSlotFilterTo(eFilterOptions optionToSetTo)
    {
        m_equipmentSlotFilter = optionToSetTo;

        m_btnFilterSlot.GetComponentInChildren<UILabel>().text = m_equipmentSlotFilter.ToString();

        m_bUpdateToInventoryNeeded = true;
    }

    /// <summary>
    /// Clears the slot filter when it does not belong to the new category. For example, slot Ring
    /// with category Equipment is not in the body list, so it becomes None, while slot Hands with
    /// Fashion stays. A category of None keeps any slot, and a slot of None is in both lists, so it
    /// is kept.
    /// </summary>
    void CheckValidSlotOption(eFilterOptions optionToSetTo)
    {
        if (optionToSetTo == eFilterOptions.None)
        {
            return;
        }

        if (optionToSetTo == eFilterOptions.Equipment || optionToSetTo == eFilterOptions.Fashion)
        {
            bool isValidOption = false;

            for (int i = 0; i < filterByEquipment.Count(); i++)
            {
                if (m_equipmentSlotFilter == filterByEquipment[i])
                {
                    isValidOption = true;
                    break;
                }
            }

            //Not a valid option
            if (!isValidOption)
            {
                ResetSlotFilter();
            }
        }
        else if (optionToSetTo == eFilterOptions.Jewellery)
        {
            bool isValidOption = false;

            for (int i = 0; i < filterByJewellery.Count(); i++)
            {
                if (m_equipmentSlotFilter == filterByJewellery[i])
                {
                    isValidOption = true;
                    break;
                }
            }

            //Not a valid option
            if (!isValidOption)
            {
                ResetSlotFilter();
            }
        }
    }

    /// <summary>
    /// Rebuilds the search result through the current filters; it does nothing without an active
    /// search.
    /// </summary>
    internal void FinaliseInventoryToReturn()
    {
        if (m_bSearching)
        {
            RecheckSearchInventory();
        }
    }

    /// <summary>
    /// Rebuilds m_FilteredInventory from scratch. The slot filter first copies matching items from
    /// the source, then the category filter narrows either the source or that result. For example,
    /// slot Hands with category Fashion collects hand and fashion hand items, then keeps only the
    /// fashion hand items. If the category is None, the slot result stands.
    /// </summary>
    internal void FilterInventory()
    {
        CUtilities.logDebug("Filtering inventory");
        m_FilteredInventory.clearInventoryItems();

        FilterByEquipmentSlot();

        FilterByEquipment();
    }

    /// <summary>
    /// Keeps the items whose template slot belongs to the category. Without a slot filter it reads
    /// the source inventory, otherwise the slot filter's result. It then replaces the filtered
    /// inventory's items with the matches. A category of None leaves the filtered inventory as the
    /// slot step left it.
    /// </summary>
    private void FilterByEquipment()
    {
        CInventory invToFlip;
        // Matches are collected separately because the filtered inventory may be the collection
        // being read.
        CInventory invToSave = new CInventory();

        if (m_equipmentSlotFilter == eFilterOptions.None)
        {
            invToFlip = m_InventoryToSort;
        }
        else
        {
            invToFlip = m_FilteredInventory;
        }

        switch (m_equipmentFilter)
        {
            case eFilterOptions.Equipment:
                {
                    for (int i = 0; i < invToFlip.m_InventoryItems.Count; i++)
                    {
                        // Equipment keeps only the five normal body slots; fashion body slots,
                        // jewellery and hand slots are dropped.
                        CInventory.EQUIP_SLOT itemSlot = invToFlip.m_InventoryItems[i].getTemplateEquipmentSlot();

                        if (itemSlot == CInventory.EQUIP_SLOT.SLOT_FEET ||
                            itemSlot == CInventory.EQUIP_SLOT.SLOT_HANDS ||
                            itemSlot == CInventory.EQUIP_SLOT.SLOT_HEAD ||
                            itemSlot == CInventory.EQUIP_SLOT.SLOT_LEGS ||
                            itemSlot == CInventory.EQUIP_SLOT.SLOT_TORSO)
                        {
                            invToSave.addToInventory(invToFlip.m_InventoryItems[i]); ;
                        }
                    }

                    CopyInventoryOver(invToSave, m_FilteredInventory);
                }
                break;
            case eFilterOptions.Fashion:
                {
                    for (int i = 0; i < invToFlip.m_InventoryItems.Count; i++)
                    {
                        // Fashion keeps only the five fashion body slots.
                        CInventory.EQUIP_SLOT itemSlot = invToFlip.m_InventoryItems[i].getTemplateEquipmentSlot();

                        if (itemSlot == CInventory.EQUIP_SLOT.SLOT_FASH_FEET ||
                            itemSlot == CInventory.EQUIP_SLOT.SLOT_FASH_HANDS ||
                            itemSlot == CInventory.EQUIP_SLOT.SLOT_FASH_HEAD ||
                            itemSlot == CInventory.EQUIP_SLOT.SLOT_FASH_LEGS ||
                            itemSlot == CInventory.EQUIP_SLOT.SLOT_FASH_TORSO)
                        {
                            invToSave.addToInventory(invToFlip.m_InventoryItems[i]);
                        }
                    }

                    CopyInventoryOver(invToSave, m_FilteredInventory);
                }
                break;
            case eFilterOptions.Jewellery:
                {
                    for (int i = 0; i < invToFlip.m_InventoryItems.Count; i++)
                    {
                        // Jewellery keeps eight slots: both bangles, the neck, all four rings and
                        // misc.
                        CInventory.EQUIP_SLOT itemSlot = invToFlip.m_InventoryItems[i].getTemplateEquipmentSlot();

                        if (itemSlot == CInventory.EQUIP_SLOT.SLOT_BANGLE_L ||
                            itemSlot == CInventory.EQUIP_SLOT.SLOT_BANGLE_R ||
                            itemSlot == CInventory.EQUIP_SLOT.SLOT_NECK ||
                            itemSlot == CInventory.EQUIP_SLOT.SLOT_RING_L1 ||
                            itemSlot == CInventory.EQUIP_SLOT.SLOT_RING_L2 ||
                            itemSlot == CInventory.EQUIP_SLOT.SLOT_RING_R2 ||
                            itemSlot == CInventory.EQUIP_SLOT.SLOT_RING_R1 ||
                            itemSlot == CInventory.EQUIP_SLOT.SLOT_MISC)
                        {
                            invToSave.addToInventory(invToFlip.m_InventoryItems[i]);
                        }
                    }

                    CopyInventoryOver(invToSave, m_FilteredInventory);
                }
                break;
            case eFilterOptions.None:
            default:
                break;
        }
    }

    /// <summary>
    /// Clears the target, then gives it the source's item collection instead of adding the items
    /// one by one.
    /// </summary>
    private void CopyInventoryOver(CInventory invToCopyFrom, CInventory invToCopyTo)
    {
        invToCopyTo.clearInventoryItems();
        invToCopyTo.m_InventoryItems = invToCopyFrom.m_InventoryItems;
    }

    /// <summary>
    /// Adds to m_FilteredInventory each source item whose template slot fits the slot filter. It
    /// appends without clearing, which is why FilterInventory clears first. A slot filter of None
    /// adds nothing.
    /// </summary>
    private void FilterByEquipmentSlot()
    {
        switch (m_equipmentSlotFilter)
        {
            case eFilterOptions.Hands:
                {
                    for (int i = 0; i < m_InventoryToSort.m_InventoryItems.Count; i++)
                    {
                        CInventory.EQUIP_SLOT itemSlot = m_InventoryToSort.m_InventoryItems[i].getTemplateEquipmentSlot();

                        if (itemSlot == CInventory.EQUIP_SLOT.SLOT_HANDS || itemSlot == CInventory.EQUIP_SLOT.SLOT_FASH_HANDS)
                        {
                            m_FilteredInventory.addToInventory(m_InventoryToSort.m_InventoryItems[i]);
                        }
                    }
                }
                break;
            case eFilterOptions.Feet:
                {
                    for (int i = 0; i < m_InventoryToSort.m_InventoryItems.Count; i++)
                    {
                        CInventory.EQUIP_SLOT itemSlot = m_InventoryToSort.m_InventoryItems[i].getTemplateEquipmentSlot();

                        if (itemSlot == CInventory.EQUIP_SLOT.SLOT_FEET || itemSlot == CInventory.EQUIP_SLOT.SLOT_FASH_FEET)
                        {
                            m_FilteredInventory.addToInventory(m_InventoryToSort.m_InventoryItems[i]);
                        }
                    }
                }
                break;
            case eFilterOptions.Torso:
                {
                    for (int i = 0; i < m_InventoryToSort.m_InventoryItems.Count; i++)
                    {
                        CInventory.EQUIP_SLOT itemSlot = m_InventoryToSort.m_InventoryItems[i].getTemplateEquipmentSlot();

                        if (itemSlot == CInventory.EQUIP_SLOT.SLOT_TORSO || itemSlot == CInventory.EQUIP_SLOT.SLOT_FASH_TORSO)
                        {
                            m_FilteredInventory.addToInventory(m_InventoryToSort.m_InventoryItems[i]);
                        }
                    }
                }
                break;
            case eFilterOptions.Legs:
                {
                    for (int i = 0; i < m_InventoryToSort.m_InventoryItems.Count; i++)
                    {
                        CInventory.EQUIP_SLOT itemSlot = m_InventoryToSort.m_InventoryItems[i].getTemplateEquipmentSlot();

                        if (itemSlot == CInventory.EQUIP_SLOT.SLOT_LEGS || itemSlot == CInventory.EQUIP_SLOT.SLOT_FASH_LEGS)
                        {
                            m_FilteredInventory.addToInventory(m_InventoryToSort.m_InventoryItems[i]);
                        }
                    }
                }
                break;
            case eFilterOptions.Head:
                {
                    for (int i = 0; i < m_InventoryToSort.m_InventoryItems.Count; i++)
                    {
                        CInventory.EQUIP_SLOT itemSlot = m_InventoryToSort.m_InventoryItems[i].getTemplateEquipmentSlot();

                        if (itemSlot == CInventory.EQUIP_SLOT.SLOT_HEAD || itemSlot == CInventory.EQUIP_SLOT.SLOT_FASH_HEAD)
                        {
                            m_FilteredInventory.addToInventory(m_InventoryToSort.m_InventoryItems[i]);
                        }
                    }
                }
                break;
            case eFilterOptions.Ring:
                {
                    for (int i = 0; i < m_InventoryToSort.m_InventoryItems.Count; i++)
                    {
                        CInventory.EQUIP_SLOT itemSlot = m_InventoryToSort.m_InventoryItems[i].getTemplateEquipmentSlot();

                        if (itemSlot == CInventory.EQUIP_SLOT.SLOT_RING_L1 ||
                            itemSlot == CInventory.EQUIP_SLOT.SLOT_RING_L2 ||
                            itemSlot == CInventory.EQUIP_SLOT.SLOT_RING_R1 ||
                            itemSlot == CInventory.EQUIP_SLOT.SLOT_RING_R2)
                        {
                            m_FilteredInventory.addToInventory(m_InventoryToSort.m_InventoryItems[i]);
                        }
                    }
                }
                break;
            case eFilterOptions.Neck:
                {
                    for (int i = 0; i < m_InventoryToSort.m_InventoryItems.Count; i++)
                    {
                        CInventory.EQUIP_SLOT itemSlot = m_InventoryToSort.m_InventoryItems[i].getTemplateEquipmentSlot();

                        if (itemSlot == CInventory.EQUIP_SLOT.SLOT_NECK)
                        {
                            m_FilteredInventory.addToInventory(m_InventoryToSort.m_InventoryItems[i]);
                        }
                    }
                }
                break;
            case eFilterOptions.Bangle:
                {
                    for (int i = 0; i < m_InventoryToSort.m_InventoryItems.Count; i++)
                    {
                        CInventory.EQUIP_SLOT itemSlot = m_InventoryToSort.m_InventoryItems[i].getTemplateEquipmentSlot();

                        if (itemSlot == CInventory.EQUIP_SLOT.SLOT_BANGLE_L || itemSlot == CInventory.EQUIP_SLOT.SLOT_BANGLE_R)
                        {
                            m_FilteredInventory.addToInventory(m_InventoryToSort.m_InventoryItems[i]);
                        }
                    }
                }
                break;
            case eFilterOptions.Misc:
                {
                    for (int i = 0; i < m_InventoryToSort.m_InventoryItems.Count; i++)
                    {
                        CInventory.EQUIP_SLOT itemSlot = m_InventoryToSort.m_InventoryItems[i].getTemplateEquipmentSlot();

                        if (itemSlot == CInventory.EQUIP_SLOT.SLOT_MISC)
                        {
                            m_FilteredInventory.addToInventory(m_InventoryToSort.m_InventoryItems[i]);
                        }
                    }
                }
                break;
            case eFilterOptions.MainHand:
                {
                    for (int i = 0; i < m_InventoryToSort.m_InventoryItems.Count; i++)
                    {
                        CInventory.EQUIP_SLOT itemSlot = m_InventoryToSort.m_InventoryItems[i].getTemplateEquipmentSlot();

                        if (itemSlot == CInventory.EQUIP_SLOT.SLOT_MAINHAND)
                        {
                            m_FilteredInventory.addToInventory(m_InventoryToSort.m_InventoryItems[i]);
                        }
                    }
                }
                break;
            case eFilterOptions.OffHand:
                {
                    for (int i = 0; i < m_InventoryToSort.m_InventoryItems.Count; i++)
                    {
                        CInventory.EQUIP_SLOT itemSlot = m_InventoryToSort.m_InventoryItems[i].getTemplateEquipmentSlot();

                        if (itemSlot == CInventory.EQUIP_SLOT.SLOT_OFFHAND)
                        {
                            m_FilteredInventory.addToInventory(m_InventoryToSort.m_InventoryItems[i]);
                        }
                    }
                }
                break;
            case eFilterOptions.None:
            default:
                break;
        }
    }

    /// <summary>
    /// Sorts by name in either direction, or calls SortCustom for Custom. Any other value leaves
    /// the order unchanged.
    /// </summary>
    private void SortInventory(CInventory inv)
    {
        if (m_sortMethod == eSortMethod.Ascending) //Ascending
        {
            inv.SortNameAscending();
        }
        else if (m_sortMethod == eSortMethod.Descending) //Descending
        {
            inv.SortNameDescending();
        }
        else if (m_sortMethod == eSortMethod.Custom) //Custom
        {
            inv.SortCustom();
        }
    }

    /// <summary>
    /// Selects a method and updates the three toggles so only the matching one is on; a value
    /// outside 0 to 2 leaves all three off. When both the current method and the saved normal
    /// inventory method are Custom, the player's inventory is first saved as the custom id list,
    /// before the method changes.
    /// </summary>
    private void SetSortMethod(eSortMethod changeToMethod)
    {
        if (m_sortMethod == eSortMethod.Custom && m_controller.GetSettings().GetSortInventoryMethod() == (int)eSortMethod.Custom)
        {
            //Restore custom sort to forcefully reset it.
            m_controller.GetSettings().SetSortedInventoryIDList(CGame.Instance.m_playersInvent);
        }

        m_sortMethod = changeToMethod;

        m_btnSortCustom.GetComponent<UIToggle>().value = false;
        m_btnSortAscending.GetComponent<UIToggle>().value = false;
        m_btnSortDescending.GetComponent<UIToggle>().value = false;

        switch (changeToMethod)
        {
            case eSortMethod.Custom:
                m_btnSortCustom.GetComponent<UIToggle>().value = true;
                break;
            case eSortMethod.Ascending:
                m_btnSortAscending.GetComponent<UIToggle>().value = true;
                break;
            case eSortMethod.Descending:
                m_btnSortDescending.GetComponent<UIToggle>().value = true;
                break;
            default:
                break;
        }
    }

    /// <summary>
    /// Shows the popup and sets the toggles from the saved setting for the bank or normal
    /// inventory. If the given controller is null, it looks one up in the scene. GameObject.Find
    /// returns null when nothing matches, and the exception from calling GetComponent on that null
    /// is caught and logged, leaving the sort method as it was.
    /// </summary>
    internal void OpenPopup(CController controller)
    {
        gameObject.SetActive(true);
        SetController(controller);

        if (m_controller != null)
        {
            if (isBankInventory)
            {
                SetSortMethod((eSortMethod)m_controller.GetSettings().GetSortBankMethod());
            }
            else
            {
                SetSortMethod((eSortMethod)m_controller.GetSettings().GetSortInventoryMethod());
            }
        }
        else //No controller was given, so try to find it in the scene.
        {
            try
            {
                m_controller = GameObject.Find("ControllerObject").GetComponent<CController>();

                if (m_controller != null)
                {
                    if (isBankInventory)
                    {
                        SetSortMethod((eSortMethod)m_controller.GetSettings().GetSortBankMethod());
                    }
                    else
                    {
                        SetSortMethod((eSortMethod)m_controller.GetSettings().GetSortInventoryMethod());
                    }
                }
            }
            catch
            {
                CUtilities.logDebug("Error while trying to find controller");
            }
        }
    }

    /// <summary>
    /// Runs on submit, and an empty input resets the search. Otherwise it lowercases the text and
    /// keeps each source item whose lowercased name contains it; for example, "ring" matches "Gold
    /// Ring". It searches the whole source inventory regardless of filters, then enables cancel
    /// search.
    /// </summary>
    private void SearchForName()
    {
        string name = m_inptSearchName.GetComponent<UIInput>().value;

        if (name == null || name == string.Empty)
        {
            resetSearch();
            return;
        }

        m_bSearching = true;

        name = name.ToLower();
        string compare = string.Empty;
        // Cleared first so that repeated searches do not accumulate items.
        m_SearchedInventory.clearInventoryItems();
        CInventory inv = m_InventoryToSort;

        for (int i = 0; i < inv.getInventorySize(); i++)
        {
            compare = inv.getItem(i).getItemName().ToLower();
            if (compare.Contains(name))
            {
                m_SearchedInventory.addToInventory(inv.getItem(i));
            }
        }

        //Enable cancel search button
        m_btnCancelSearch.GetComponent<UIButton>().isEnabled = true;
        m_btnCancelSearch.GetComponent<UIButton>().UpdateColor(true, true);
    }

    internal void RecheckSearchInventory() //This function is only to be called when the user has checked a filter they want to use for searching.
    {
        // Uses the same matching as SearchForName, but over the filtered inventory when any filter
        // is set. An empty text matches every item, since every string contains the empty string.
        string name = m_inptSearchName.GetComponent<UIInput>().value;

        m_bSearching = true;

        name = name.ToLower();
        string compare = string.Empty;
        m_SearchedInventory.clearInventoryItems();
        CInventory inv = m_InventoryToSort;

        if (CheckFilters())
        {
            inv = m_FilteredInventory;
        }

        for (int i = 0; i < inv.getInventorySize(); i++)
        {
            compare = inv.getItem(i).getItemName().ToLower();
            if (compare.Contains(name))
            {
                m_SearchedInventory.addToInventory(inv.getItem(i));
            }
        }
    }

    /// <summary>
    /// Clears the search flag and text and disables cancel search. The searched inventory keeps its
    /// items, but they are no longer returned.
    /// </summary>
    void resetSearch()
    {
        m_bSearching = false;
        m_inptSearchName.GetComponent<UIInput>().value = string.Empty;

        //Disable cancel search button
        m_btnCancelSearch.GetComponent<UIButton>().isEnabled = false;
        m_btnCancelSearch.GetComponent<UIButton>().UpdateColor(false, true);
    }

    /// <summary>
    /// Sets both filters to None and relabels both buttons. Unlike the setters, it does not ask
    /// Update to refilter.
    /// </summary>
    private void ResetFilters()
    {
        m_equipmentFilter = eFilterOptions.None;
        m_equipmentSlotFilter = eFilterOptions.None;

        UILabel temp = m_btnFilterEquipment.GetComponentInChildren<UILabel>();

        string labelText = eFilterOptions.None.ToString();

        m_btnFilterSlot.GetComponentInChildren<UILabel>().text = labelText;
        temp.text = labelText;
    }

    /// <summary>
    /// Called when a category change makes the slot filter invalid; the label is reset too so the
    /// button shows None.
    /// </summary>
    private void ResetSlotFilter()
    {
        m_equipmentSlotFilter = eFilterOptions.None;

        m_btnFilterSlot.GetComponentInChildren<UILabel>().text = eFilterOptions.None.ToString();
    }

    /// <summary>
    /// Tells whether the filtered inventory holds a filter result, which decides what Confirm sorts
    /// and what a recheck searches.
    /// </summary>
    private bool CheckFilters()
    {
        if (m_equipmentFilter != eFilterOptions.None || m_equipmentSlotFilter != eFilterOptions.None)
        {
            return true;
        }

        return false;
    }



    public GameObject ButtonContainingObject
    {
        get { return gameObject; }
    }

    /// <summary>
    /// Dispatches a press by comparing the pressed object with each known button in turn. Anything
    /// unmatched is checked against the option buttons in the selection panel.
    /// </summary>
    public void ButtonPressed(GameObject button)
    {
        //------------SORT BUTTONS------------

        if (button == m_btnSortCustom)
        {
            SetSortMethod(eSortMethod.Custom);
        }
        else if (button == m_btnSortDescending)
        {
            SetSortMethod(eSortMethod.Descending);
        }
        else if (button == m_btnSortAscending)
        {
            SetSortMethod(eSortMethod.Ascending);
        }

        //------------FILTER BUTTONS-------------

        else if (button == m_btnFilterEquipment)
        {
            // The mode is stored so the later option press is matched against the category set.
            m_bFilteringSlots = false;
            SetSelectionPanelActive(true, false, null);
        }
        else if (button == m_btnFilterSlot)
        {
            // The mode is stored so the later option press is matched against the slot values.
            m_bFilteringSlots = true;
            SetSelectionPanelActive(true, true, null);
        }

        //------------OTHER BUTTONS--------------

        else if (button == m_btnConfirmed)
        {
            // With a filter or search active, the filtered inventory is sorted and flagged to be
            // returned. Otherwise the source inventory itself is sorted by the chosen method and
            // nothing needs returning. Either way the method is saved for the bank or the normal
            // inventory.
            if (CheckFilters() || m_bSearching)
            {
                m_FilteredInventory.SortInventory((int)m_sortMethod);
                InventoryNeedsReturned = true;
            }
            else
            {
                m_InventoryToSort.SortInventory((int)m_sortMethod);
                InventoryNeedsReturned = false;
            }

            if (isBankInventory)
            {
                m_controller.GetSettings().SetSortBankMethod((int)m_sortMethod);
            }
            else
            {
                m_controller.GetSettings().SetSortInventoryMethod((int)m_sortMethod);
            }
            PopupNeedsClosed = true;
        }
        else if (button == m_btnCancel)
        {
            PopupNeedsClosed = true;
            InventoryNeedsReturned = false;

            resetSearch();
            ResetFilters();

            //Selecting cancel before confirmation means there may be a difference in sort method, so we must reset any changes that were made.
            int sortMethod;
            if (isBankInventory)
            {
                sortMethod = m_controller.GetSettings().GetSortBankMethod();
            }
            else
            {
                sortMethod = m_controller.GetSettings().GetSortInventoryMethod();
            }

            // Puts the source inventory back in the saved method's order, then sets the toggles
            // and the current method back to match it.
            m_InventoryToSort.SortInventory(sortMethod);

            SetSortMethod((eSortMethod)sortMethod);
        }
        else if (button == m_btnResetSearch)
        {
            // Clears the search and filters but keeps the popup open; the filtered inventory is
            // not rebuilt here.
            resetSearch();
            ResetFilters();
        }
        else if (button == m_btnCancelSearch)
        {
            // Only ends an active search; the filters stay as they are.
            if (m_bSearching)
            {
                resetSearch();
            }
        }

        //------------SELECTION PANEL BUTTONS-------------

        else if (button == m_btnCloseSelectionPanel)
        {
            // Hides the panels without choosing an option.
            SetSelectionPanelActive(false, false, null);
        }
        else //Option buttons
        {
            //Loop through every active button, compare game object
            for (int i = 0; i < btnOptions.Count(); i++)
            {
                if (btnOptions[i] != null && button == btnOptions[i].gameObject)
                {
                    // The filterBySlot argument is ignored on close; m_bFilteringSlots chooses the
                    // set that the button name is matched against.
                    SetSelectionPanelActive(false, false, btnOptions[i]);
                    break;
                }
            }
        }
    }
}
