/*
 * Drives a yes/no popup about one item: it fills the popup's labels and icon from the item and
 * string IDs, then reports which button was pressed to an owner. Start finds the child widgets by
 * name, and SetData stores the owner, item, text IDs and gender. Both end by calling
 * SetUpObjectsWithData, which does nothing until Start has run and SetData has been called, so the
 * two may happen in either order. Destroy removes the popup's game object and clears the
 * reference, which also stops any later filling.
 */
using UnityEngine;


public class ImportantItemPopup : MonoBehaviour, IButtonHandler
{
    private GameObject m_objImportantItemPopup;
    private UIPanel m_pnlImportantItemPopup;

    private UIButton m_btnNo;
    private UIButton m_btnYes;
    private UISprite m_imgBackground;
    private UITexture m_imgItemIcon;

    private UILabel m_lblItemName;

    private UILabel m_lblQuestion1;
    private UILabel m_lblText1;
    
    /// <summary>
    /// Set only by SetData; together with m_objImportantItemPopup it gates SetUpObjectsWithData.
    /// </summary>
    private bool m_dataSet;

    private CItemManager m_itemManager;
    private CItem m_popupItem;
    private GENDER m_playerGender;

    private CItemManager.STRING_IDS m_strQuestionID1;
    private CItemManager.STRING_IDS m_strQuestionID2;
    private CItemManager.STRING_IDS m_strTextID1;

    private IImportantItemPopupHandler m_owner;
    
    private void Start()
    {
        // Assigned first so the SetUpObjectsWithData call at the end of Start passes its guard if
        // SetData has already run.
        m_objImportantItemPopup = gameObject;

        // A missing child leaves its field null; label and icon fields are checked before use in
        // SetUpObjectsWithData.
        GameObject obj = CUtilities.RecursiveFind (gameObject, "pnlImportantItemPopup");
        if (obj != null) 
        {
            m_pnlImportantItemPopup = obj.GetComponent<UIPanel> ();
        }

        obj = CUtilities.RecursiveFind (gameObject, "btnNo");
        if (obj != null)
        {
            m_btnNo = obj.GetComponent<UIButton> ();
        }

        obj = CUtilities.RecursiveFind (gameObject, "btnYes");
        if (obj != null)
        {
            m_btnYes = obj.GetComponent<UIButton>();
        }
        
        obj = CUtilities.RecursiveFind (gameObject, "imgBackground");
        if (obj != null)
        {
            m_imgBackground = obj.GetComponent<UISprite>();
        }

        obj = CUtilities.RecursiveFind (gameObject, "imgItemIcon");
        if (obj != null)
        {
            m_imgItemIcon = obj.GetComponent<UITexture>();
        }
        
        obj = CUtilities.RecursiveFind (gameObject, "lblItemName");
        if (obj != null)
        {
            m_lblItemName= obj.GetComponent<UILabel>();
        }

        obj = CUtilities.RecursiveFind (gameObject, "lblQuestion1");
        if (obj != null)
        {
            m_lblQuestion1 = obj.GetComponent<UILabel>();
        }

        obj = CUtilities.RecursiveFind (gameObject, "lblText1");
        if (obj != null)
        {
            m_lblText1 = obj.GetComponent<UILabel>();
        }

        CUtilities.SetUpButtonManager(this);

        SetUpObjectsWithData();
    }

    internal void SetData (IImportantItemPopupHandler owner, CItemManager itemManager, CItem Item, CItemManager.STRING_IDS questionID1, CItemManager.STRING_IDS textID1, GENDER playerGender )
    {
        m_owner = owner;
        m_itemManager = itemManager;
        m_popupItem = Item;
        m_strQuestionID1 = questionID1;
        m_strTextID1 = textID1;
        m_playerGender = playerGender;
        m_dataSet = true;
        // Example: if SetData runs before this component's Start, this call returns early and the
        // fill happens at the end of Start; if Start has already run, the fill happens here.
        SetUpObjectsWithData();
    }

    private void SetUpObjectsWithData ()
    {
        // If we haven't instantiated our prefab or we don't have data, return
        if ((m_objImportantItemPopup != null) && m_dataSet)
        {
            string strQuestion1 = m_itemManager.GetStringForID( m_strQuestionID1 );
            string strQuestion2 = m_itemManager.GetStringForID( m_strQuestionID2 );
            string strText1 = m_itemManager.GetStringForID( m_strTextID1 );
            
            // SET STRINGS ON SCREEN
            if ( m_lblQuestion1 != null )
            {
                m_lblQuestion1.text = strQuestion1;
            }
            
            // SET STRINGS ON SCREEN
            if ( m_lblText1 != null )
            {
                m_lblText1.text = strText1;
            }
            
            // If we have an icon and name label                
            if ((m_imgItemIcon != null) && (m_lblItemName != null) && (m_popupItem.m_itemTemplate != null))
            {
                CItemTemplate itemTemplate = m_popupItem.m_itemTemplate;

                m_lblItemName.text = itemTemplate.getName();

                // The path is Icons/ plus the template's image name for the given gender;
                // Resources.Load returns null when nothing is found there, leaving no texture on
                // the icon.
                m_imgItemIcon.mainTexture = (Texture2D)Resources.Load("Icons/" + itemTemplate.getIconImage(m_playerGender));
            }
        }
    }

    /*
    * Called every frame
    */
    private void Update ()
    {
    }

    public GameObject ButtonContainingObject
    {
        get
        {
            return gameObject;
        }
    }

    /// <summary>
    /// Matches the pressed object against each button's game object and passes the item to the
    /// owner; presses while m_owner is null are ignored.
    /// </summary>
    public void ButtonPressed (GameObject button)
    {
        if (button == m_btnNo.gameObject)
        {
            if (m_owner != null)
            {
                m_owner.ImportantItemPopup_NoPressed( m_popupItem );
            }
        }
        else if (button == m_btnYes.gameObject)
        {
            if (m_owner != null)
            {
                m_owner.ImportantItemPopup_YesPressed (m_popupItem);
            }
        }
    }

    /*
    * Destroy this, its components and any nameless children.
    * http://answers.unity3d.com/questions/8398/how-do-i-remove-an-object-at-runtime-in-c.html
    */
    internal void Destroy ()
    {
        // Unity destroys the object at the end of the current frame; clearing the field makes any
        // later SetUpObjectsWithData return without touching widgets.
        GameObject.Destroy( m_objImportantItemPopup );
        m_objImportantItemPopup = null;
    }        
}
