/*
 * Shows the items attached to the player's draft mail in a scrollable box that sits over the mail
 * confirmation screen, and opens an item popup when an icon is released. Awake finds
 * UI_MailConfirm by name, registers itself there, takes the game object from it, fills the
 * inventory container and scales the layout to the current screen. After that, Update keeps the
 * object's active state matching m_isOpen, which the OK button clears and Open sets again. The box
 * destroys itself once UI_MailConfirm is gone. Most popup and icon callbacks are empty because the
 * box only displays items.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ConfirmItemBox : MonoBehaviour, iItemPopupHandler, IButtonHandler, IIconProcessor
{

    private Material m_iconBackground;
    private CItemPopup m_itemPopup;
    /// <summary>
    /// Last local position of the item popup. closePopup saves it and setupPopup reuses it, so a
    /// new popup appears where the previous one was left; it starts at the origin.
    /// </summary>
    Vector3 m_itemPopupPosition = new Vector3(0, 0, 0);

    private CGame m_game;

    private UI_MailConfirm m_mailConfirm;

    private CInventory m_mailInventory;

    private UIPanel m_pnlMain;
    private GameObject m_pnlMailInventory;
    private GameObject m_btnOk;
    private GameObject m_objScrollMailInventory;
    private UISprite m_imgMailInventoryScrollBack;
    private UIScrollBar m_scrollMailInventory;
    private bool m_isOpen;

    private Texture2DAtlasManager m_iconAtlasManager = new Texture2DAtlasManager();

    // Keeps track of the inventory container.
    private InventoryContainer m_mailInventoryItemContainer = new InventoryContainer();
    private GENDER m_currentGender = GENDER.GENDER_MALE;
    /// <summary>
    /// The clip range is read as if it were set for a 480x320 screen and resize scales it to the
    /// real screen. For example, a clip width of 240 on a 960-pixel-wide screen becomes 240/480*960
    /// = 480.
    /// </summary>
    float originalScreenHeight = 320;
    float originalScreenWidth = 480;

    /// <summary>
    /// When called through the interface, the popup is discarded without saving its position,
    /// unlike the public closePopup.
    /// </summary>
    void iItemPopupHandler.closePopup()
    {
        m_itemPopup.Destroy();
        m_itemPopup = null;
    }

    // Use this for initialization
    void Awake()
    {
        CUtilities.SetUpButtonManager(this);
        m_isOpen = true;

        // The box registers itself on UI_MailConfirm. It also reads m_game from it, so that field
        // must already be set for the attached items to load.
        m_mailConfirm = GameObject.Find("UI_MailConfirm").GetComponent<UI_MailConfirm>();
        m_mailConfirm.m_confirmItemBox = this;

        // Only the atlas, gender and attached inventory depend on m_game being set; the container
        // setup below also reads m_game and m_mailInventory, so it runs only when m_game is set.
        m_game = m_mailConfirm.m_game;
        if (m_game != null)
        {
            fillAtlasManager();
            m_currentGender = m_game.GetPlayer().GetGender();
            m_mailInventory = m_game.GetPlayerMail().GetDraftMail().GetAttachedInventory();
        }

        m_pnlMain = gameObject.GetComponent<UIPanel>();

        m_btnOk = CUtilities.RecursiveFind(gameObject, "btnOk");
        m_pnlMailInventory = CUtilities.RecursiveFind(gameObject, "pnlMailInventory");
        m_objScrollMailInventory = CUtilities.RecursiveFind(gameObject, "objScrollMailInventory");
        GameObject mailScrollBar = CUtilities.RecursiveFind(gameObject, "scrollMailInventory");
        // scrollMailInventory is used without a null check, so the child must exist; the scroll
        // backdrop below is optional.
        m_scrollMailInventory = mailScrollBar.GetComponent<UIScrollBar>();

        GameObject mailScrollBar2 = CUtilities.RecursiveFind(gameObject, "imgMailInventoryScrollBack");
        if (mailScrollBar2 != null)
        {
            m_imgMailInventoryScrollBack = mailScrollBar2.GetComponent<UISprite>();
        }

        if (m_game != null)
        {
            m_mailInventoryItemContainer.SetUp(m_pnlMailInventory, m_pnlMailInventory.GetComponent<UIPanel>(), this, m_currentGender, m_game.m_NumberFont);
            m_mailInventoryItemContainer.Resize(0.33f, 0.18f, 0.37f, 0.55f);
            m_mailInventoryItemContainer.RefreshInventory(m_mailInventory.m_InventoryItems);
        }

        resize();
    }

    // Update is called once per frame
    void Update()
    {
        // Unity calls Update only while the object is active. Once this deactivates the box, it
        // stays hidden until Open is called from outside.
        if (m_isOpen)
        {
            gameObject.SetActive(true);
        }
        else
        {
            gameObject.SetActive(false);
        }

        // Unity's overloaded == also treats a destroyed UI_MailConfirm as null, so the box is
        // removed together with its owner screen.
        if (m_mailConfirm == null)
        {
            Destroy(this.gameObject);
        }
    }

    private void resize()
    {
        transform.localScale = new Vector3(m_mailConfirm.transform.localScale.x, m_mailConfirm.transform.localScale.y, m_mailConfirm.transform.localScale.z);

        // The clip range holds the centre in x and y and the size in z and w. Each value is scaled
        // by the screen's ratio to the reference size: (0,0,480,320) on a 960x640 screen becomes
        // (0,0,960,640).
        Vector4 cr = m_pnlMain.GetComponent<UIPanel>().clipRange;
        float ratioWidth = cr.z / originalScreenWidth;
        float ratioHeight = cr.w / originalScreenHeight;
        float ratioX = cr.x / originalScreenWidth;
        float ratioY = cr.y / originalScreenHeight;

        float sizeOfClipWidth = ratioWidth * Screen.width;
        float sizeOfClipHeight = ratioHeight * Screen.height;
        float posXOfClip = ratioX * Screen.width;
        float posYOfClip = ratioY * Screen.height;

        m_pnlMain.GetComponent<UIPanel>().clipRange = new Vector4(posXOfClip, posYOfClip, sizeOfClipWidth, sizeOfClipHeight);

        //size button to fit in popup 
        CController.resizeObject(m_btnOk);

        CController.resizeObject(m_objScrollMailInventory);

        // The scroll bar takes 65% of the screen height, divided by the UI scaling. For example, a
        // 640-pixel screen with scaling 2 gives 416/2 = 208.
        float height = Screen.height * 0.65f;
        float heightOfScrollBar = height / CController.m_uiScaling;
        SetHeightOfMailScrollBar(heightOfScrollBar);
    }

    /// <summary>
    /// The gap between the backdrop and the bar background is measured before the backdrop is
    /// resized. Both bar widgets then get the new height minus that gap. The collider is centred
    /// half a height below the pivot, so it covers the bar from its top edge downward.
    /// </summary>
    private void SetHeightOfMailScrollBar(float height)
    {
        float difference = 0f;
        if (m_imgMailInventoryScrollBack != null)
        {
            var size = m_imgMailInventoryScrollBack.transform.localScale;
            size.y = height;
            difference = m_imgMailInventoryScrollBack.height - m_scrollMailInventory.backgroundWidget.height;
            m_imgMailInventoryScrollBack.height = (int)size.y;
        }

        int depth = m_scrollMailInventory.backgroundWidget.height;
        // Worked case: backdrop 200, background 190 gives a difference of 10. With height 208, the
        // backdrop becomes 208, the bars 198, and the collider centre sits at -99.
        depth = (int)(height - difference);
        m_scrollMailInventory.backgroundWidget.height = depth;
        m_scrollMailInventory.foregroundWidget.height = depth;

        BoxCollider boxColl = m_scrollMailInventory.backgroundWidget.GetComponent<BoxCollider>();
        boxColl.size = new Vector3(boxColl.size.x, m_scrollMailInventory.backgroundWidget.height);
        boxColl.center = new Vector3(0, -m_scrollMailInventory.backgroundWidget.height / 2f);
    }

    internal void Open()
    {
        m_isOpen = true;
        this.gameObject.SetActive(true);
    }

    /// <summary>
    /// A null item is ignored. Any open popup is closed first, which saves its position, then the
    /// new popup is built from the item's template and server id and placed at that saved position.
    /// </summary>
    private void setupPopup(CItem item)
    {
        if (item == null)
            return;

        closePopup();
        m_itemPopup = new CItemPopup(m_game, this, this.gameObject, item.m_itemTemplate, 0f, 0f, item.m_ServerInventoryID,72);
        m_itemPopup.setLayer(10);
        m_itemPopup.SetPosition(m_itemPopupPosition);
    }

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

    internal void destroy()
    {
        Destroy(this.gameObject);
    }

    /// <summary>
    /// Maps a clicked UI object back to the icon that the mail inventory container created for it.
    /// </summary>
    internal CIcon getIcon(GameObject gameObject)
    {
        return m_mailInventoryItemContainer.GetIconForGameObject(gameObject);
    }

    #region IButtonHandler
    public UnityEngine.GameObject ButtonContainingObject
    {
        get { return this.gameObject; }
    }

    public void ButtonPressed(UnityEngine.GameObject button)
    {
        // Only the OK button is handled. Clearing the flag lets the next Update hide the box, and
        // any other button is ignored.
        if (button == m_btnOk)
        {
            m_isOpen = false;
        }
    }
    #endregion

    #region IIconProcessor

    public void IconPressed(UnityEngine.GameObject gameObject)
    {
    }

    /// <summary>
    /// The item is looked up in the attached mail inventory by the icon's server id, so only
    /// attached items open a popup.
    /// </summary>
    public void IconUp(UnityEngine.GameObject gameObject)
    {
        // Find the icon tracking this game object.
        CIcon icon = getIcon(gameObject);

        // Open item popup with this icon.
        CItem item = m_mailInventory.getItemFromServerID(icon.m_server_id);
        setupPopup(item);
    }

    public void IconDragged(UnityEngine.GameObject gameObject)
    {
    }

    public void IconDragged(UnityEngine.GameObject gameObject, Vector2 dragAmount)
    {
    }

    public void IconClicked(UnityEngine.GameObject gameObject)
    {
    }

    /// <summary>
    /// The material is created on first access from the Icons/inv_rightboxiconbg resource and then
    /// cached for every later call.
    /// </summary>
    public Material BackgroundMaterial
    {
        get
        {
            Texture2D t = null;
            if (m_iconBackground == null)
            {
                CUtilities.logDebug("Invent Loading inv_rightboxiconbg");
                t = (Texture2D)Resources.Load("Icons/inv_rightboxiconbg");
                m_iconBackground = new Material(Shader.Find("Unlit/Transparent Colored"));
                m_iconBackground.SetTexture("_MainTex", t);
            }
            return m_iconBackground;
        }
    }

    /// <summary>
    /// Every texture name maps to the same atlas manager.
    /// </summary>
    public Texture2DAtlasManager GetAtlasForSprite(string texName)
    {
        return m_iconAtlasManager;
    }

    /// <summary>
    /// Goes through the player's own inventory, not the mail attachment, and sorts each item's icon
    /// name for m_currentGender into local lists by equip slot. Items without a template are logged
    /// and skipped.
    /// </summary>
    private void fillAtlasManager()
    {
        CUtilities.logDebug("FillAtlasManager");

        List<String> legendaryTextures = new List<string>();
        List<String> rareTextures = new List<string>();
        List<String> normalTextures = new List<string>();
        List<String> byproductTextures = new List<string>();
        for (int i = 0; i < m_game.m_playersInvent.m_InventoryItems.Count; i++)
        {
            CItem item = m_game.m_playersInvent.m_InventoryItems[i];
            CItemTemplate template = item.m_itemTemplate;
            if (template == null)
            {
                CUtilities.logDebug("can't find template " + item.m_ServerInventoryID);
                continue;
            }
            if (template.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_OFFHAND || template.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_BASE)
            {
                legendaryTextures.Add(item.m_itemTemplate.getIconImage(m_currentGender));
            }
            else if (template.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_LEGS ||
                     template.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_TORSO ||
                     template.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_HEAD ||
                     template.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_FEET ||
                     template.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_HANDS)
            {
                rareTextures.Add(item.m_itemTemplate.getIconImage(m_currentGender));
            }
            else if (template.m_EquipSlot >= CInventory.EQUIP_SLOT.SLOT_INSTRUMENTS ||
                template.m_EquipSlot == CInventory.EQUIP_SLOT.SLOT_UNEQUIPABLE)
            {
                normalTextures.Add(item.m_itemTemplate.getIconImage(m_currentGender));
            }
        }
    }

    #endregion

    #region iItemPopupHander implementation
    /// <summary>
    /// These popup actions do nothing here, because items shown in the mail confirmation can only
    /// be inspected.
    /// </summary>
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
    #endregion

    public void backToPremiumPopup(int serverID)
    {
    }
}
