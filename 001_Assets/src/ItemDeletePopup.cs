/*
 * Confirmation popup for deleting one inventory item, placed over a CItemPopup that shows the
 * item. SetUpData and Start may run in either order, and whichever runs second builds the embedded
 * description. Yes finds the item again by server ID and asks the network manager to delete it.
 * For an important item it first opens a nested ImportantItemPopup, whose yes and no callbacks
 * finish the flow. Every way of closing destroys this GameObject and then tells the owner through
 * DeletePopupClosed.
 */
using System;
using UnityEngine;

public class ItemDeletePopup : MonoBehaviour, IImportantItemPopupHandler, iItemPopupHandler, IButtonHandler
{
    private GameObject m_lblTitle;
    private GameObject m_btnNo;
    private GameObject m_btnYes;
    private GameObject m_imgItemDelBack;
    private GameObject m_objItemDeletePopup;

    private CItemPopup m_descriptionPopup;
    
    private CItemTemplate m_template;
    private IItemDeletePopupHandler m_owner;
    private ImportantItemPopup m_importantPop;

    private CGame m_game;

    /// <summary>
    /// The item is looked up again from the player's inventory on each press rather than stored as
    /// a CItem, so an item that has since gone just closes the popup.
    /// </summary>
    private int m_serverID;
    /// <summary>
    /// Set only by SetUpData, so Start can tell whether the data arrived before it.
    /// </summary>
    private bool m_dataSet;

    public ItemDeletePopup()
    {
        
    }

    private void Start()
    {
        // These lookups happen only here, so m_lblTitle stays null before Start; SetUpData uses
        // that null to defer building the description.
        m_lblTitle = CUtilities.RecursiveFind(this.gameObject, "lblTitle");
        m_btnNo = CUtilities.RecursiveFind(this.gameObject, "btnNo");
        m_btnYes = CUtilities.RecursiveFind(this.gameObject, "btnYes");
        m_imgItemDelBack = CUtilities.RecursiveFind(this.gameObject, "imgItemDelBack");
        m_objItemDeletePopup = CUtilities.RecursiveFind(this.gameObject, "objItemDeletePopup");

        CController.resizeObject(m_objItemDeletePopup);

        CUtilities.SetUpButtonManager(this);

        // Covers the case where SetUpData ran before Start.
        if (m_dataSet == true)
        {
            SetUpItemPopup();
        }

        // When the description was built just above, it is already a child, so it gets layer 10
        // too. When SetUpData builds it later, SetUpItemPopup copies this layer onto it instead.
        CUtilities.SetLayerRecursively(m_objItemDeletePopup, 10);

    }
    private void SetUpItemPopup()
    {
        m_descriptionPopup = new CItemPopup(
            m_game, this, this.gameObject, m_template,
            0, 0, -1, 52);

        // Making the description a child means it moves with this popup, is destroyed with it, and
        // is hidden when m_objItemDeletePopup is deactivated for the important-item prompt.
        m_descriptionPopup.PnlPopup.transform.parent = m_objItemDeletePopup.transform;
        m_descriptionPopup.PnlPopup.layer = m_objItemDeletePopup.layer;

        m_descriptionPopup.SetPopupColliderActive(false);

        m_descriptionPopup.ResizePopup(260, 160);

        m_descriptionPopup.CanDrag = false;
        m_descriptionPopup.HasClosingCross = false;

        m_descriptionPopup.SetNewBackground("popup");
        
    }

    internal void SetUpData(CItemTemplate itemTemp, int serverID, CGame game, IItemDeletePopupHandler owner)
    {
        m_serverID = serverID;
        
        m_template = itemTemp;
        m_dataSet = true;
        m_game = game;

        // A non-null m_lblTitle means Start has already run and the child objects exist.
        if (m_lblTitle != null)
        {
            SetUpItemPopup();
        }

        m_owner = owner;
    }

    private void Update()
    {

    }

    internal void Destroy()
    {
        UnityEngine.Object.Destroy(this.gameObject);
    }

    public UnityEngine.GameObject ButtonContainingObject
    {
        get { return this.gameObject; }
    }

    public void ButtonPressed(UnityEngine.GameObject button)
    {
        if (button == m_btnYes)
        {
            CItem selectedItem = m_game.m_playersInvent.getItemFromServerID(m_serverID);

            if (selectedItem != null)
            {
                // Important items need a second confirmation, so nothing is sent yet and this
                // popup stays open.
                if (selectedItem.m_itemTemplate.m_importantItem == true)
                {
                    this.ShowImportantDropPopup(true);
                }
                else
                {
                    m_game.m_controller.m_networkManager.sendDeleteItem(selectedItem);

                    CloseDeletePopup();
                }
            }
            else
            {
                CloseDeletePopup();
            }
        }
        else if (button == m_btnNo)
        {
            CloseDeletePopup();
        }

    }

    /// <summary>
    /// Unity delays Object.Destroy until the end of the frame, so the owner still receives a live
    /// reference in the callback.
    /// </summary>
    private void CloseDeletePopup()
    {
        this.Destroy();

        if  (m_owner != null)
        {
            m_owner.DeletePopupClosed(this);
        }
    }

    private void ShowImportantDropPopup(bool show)
    {
        // When show is false, or the item no longer exists, the only effect is to remove any open
        // important-item popup.
        CItem selectedItem = m_game.m_playersInvent.getItemFromServerID(m_serverID);
        if ((show == true)
            && (selectedItem != null))
        {
            // Only one nested popup exists at a time, so an earlier one is destroyed before
            // another is made.
            if (m_importantPop != null)
            {
                m_importantPop.Destroy();
                m_importantPop = null;
            }

            UnityEngine.GameObject loadedObject = (UnityEngine.GameObject)UnityEngine.Resources.Load("prefabs/objImportantItemPopup");
            UnityEngine.GameObject importantPopObj = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(loadedObject);

            ImportantItemPopup impPop = importantPopObj.GetComponent<ImportantItemPopup>();
            m_importantPop = impPop;
            impPop.transform.parent = this.gameObject.transform;
            // A z of -1 places the nested popup just in front of this one.
            impPop.transform.localPosition = new UnityEngine.Vector3(0, 0, -1);
            impPop.transform.localScale = new UnityEngine.Vector3(1, 1, 1);

            // Male is the fallback gender when there is no player.
            GENDER playerGender = GENDER.GENDER_MALE;
            CCharacter player = m_game.GetPlayer();
            if (player != null)
            {
                playerGender = player.GetGender();
            }
            impPop.SetData(this, m_game.m_controller.m_masterItemsManager, selectedItem, CItemManager.STRING_IDS.STRING_ID_DROP_IMPORTANT_ITEM_HEADER, CItemManager.STRING_IDS.STRING_ID_DROP_IMPORTANT_ITEM_BODY, playerGender);
            impPop.gameObject.layer = this.gameObject.layer;

            CController.resizeObject(impPop.gameObject);

            // Only the delete popup's contents are hidden; this GameObject stays active so it can
            // receive the nested popup's callbacks.
            m_objItemDeletePopup.SetActive(false);
            CUtilities.SetLayerRecursively(impPop.gameObject, 10);
        }
        else
        {
            if (m_importantPop != null)
            {
                m_importantPop.Destroy();
                m_importantPop = null;
            }
        }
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

    public void closePopup()
    {

    }

    public void favouriteItem(int serverID)
    {
    }

    public void unfavouriteItem(int serverID)
    {
    }

    #region IImportantItemPopupHandler Members

    /// <summary>
    /// The item is found again by m_serverID and the theItem argument is ignored. If the item has
    /// gone, no request is sent, but the popup still closes.
    /// </summary>
    public void ImportantItemPopup_YesPressed(CItem theItem)
    {
        CItem selectedItem = m_game.m_playersInvent.getItemFromServerID(m_serverID);

        if (selectedItem != null)
        {
            m_game.m_controller.m_networkManager.sendDeleteItem(selectedItem);
        }

        this.Destroy();

        if (m_owner != null)
        {
            m_owner.DeletePopupClosed(this);
        }
    }

    /// <summary>
    /// Cancelling here closes the whole delete flow rather than going back to the first
    /// confirmation.
    /// </summary>
    public void ImportantItemPopup_NoPressed(CItem theItem)
    {
        this.Destroy();

        if (m_owner != null)
        {
            m_owner.DeletePopupClosed(this);
        }
    }

    #endregion

    #region iItemPopupHandler Members


    public void backToPremiumPopup(int serverID)
    {
    }

    #endregion

}
