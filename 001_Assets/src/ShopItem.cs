/*
 * Drives one entry in a shop list: it finds its icon, coin sprite, toggle and two labels among its
 * children by name, shows an item's icon, name and cost, and sizes the toggle's sprites and
 * collider to a given width. Data passed to SetData is stored and shown at once if the widgets are
 * already found; otherwise Start shows it after finding them, so either order works. Drag, press
 * and click handlers must be assigned before Start runs, since they are attached to the toggle
 * only there.
 */
using UnityEngine;

public class ShopItem : MonoBehaviour
{
    private UnityEngine.GameObject m_objShopItem;
    private UITexture m_imgItemTex;
    private UISprite m_imgShopItemCoins;
    internal UIToggle m_chkItemBack;
    private UILabel m_lblItemCost;
    private UILabel m_lblItemName;
    private string m_textureName = string.Empty;
    private string m_itemName = string.Empty;
    /// <summary>
    /// Cost and premium stock ID stay -1 until SetData supplies them; only the five-argument
    /// overload sets the stock ID.
    /// </summary>
    private int m_itemCost = -1;
    private IIconProcessor m_iconHolder;
    private float m_shopItemWidth = 214;
    private int m_premiumItemStockID = -1;
    
    /// <summary>
    /// Set by either SetData overload; until then SetUpGameObjects shows nothing, so the labels
    /// keep whatever they held.
    /// </summary>
    private bool m_dataSet = false;

    private CItemTemplate m_itemTemplate;

    private bool m_selected = false;
        
    internal CItemTemplate ItemTemplate { get { return m_itemTemplate; } }

    internal UIEventListener.VectorDelegate DragFunction;
    internal UIEventListener.BoolDelegate PressFunction;
    internal UIEventListener.VoidDelegate ClickFunction;

    /// <summary>
    /// Write-only; the value is remembered so Start can apply it to the toggle if it is set before
    /// the toggle is found.
    /// </summary>
    internal bool Selected
    {
        set
        {
            m_selected = value;
            if (m_chkItemBack != null)
            {
                m_chkItemBack.value = m_selected;
            }
        }
    }

    //----------------------------------------------------------------------
    void Start()
    {
        GameObject objTex = CUtilities.RecursiveFind(this.gameObject, "imgItemTex");
        m_imgItemTex = objTex.GetComponent<UITexture>();

        objTex = CUtilities.RecursiveFind(this.gameObject, "imgShopItemCoins");
        m_imgShopItemCoins = objTex.GetComponent<UISprite>();

        objTex = CUtilities.RecursiveFind(this.gameObject, "chkItemBack");
        m_chkItemBack = objTex.GetComponent<UIToggle>();

        m_chkItemBack.isChecked = m_selected;

        objTex = CUtilities.RecursiveFind(this.gameObject, "lblItemCost");
        m_lblItemCost = objTex.GetComponent<UILabel>();

        objTex = CUtilities.RecursiveFind(this.gameObject, "lblItemName");
        m_lblItemName = objTex.GetComponent<UILabel>();
        

        SetUpGameObjects();

        if (DragFunction != null)
        {
            UIEventListener.Get(m_chkItemBack.gameObject).onDrag += DragFunction;
        }

        if (PressFunction != null)
        {
            UIEventListener.Get(m_chkItemBack.gameObject).onPress += PressFunction;
        }        
        
        if (ClickFunction != null)
        {
            UIEventListener.Get(m_chkItemBack.gameObject).onClick += ClickFunction;
        }

        // Applies the width stored so far, which SetShopWidth could not apply while the toggle was
        // still unfound.
        if (m_chkItemBack != null)
        {
            SetShopItemWidth(m_shopItemWidth);
        }
    }

    //----------------------------------------------------------------------
    private void SetUpGameObjects()
    {
        if (m_dataSet && m_imgItemTex != null)
        {
            // Only reloads when no texture is shown or its name differs from the wanted one, so
            // repeated SetData calls with the same icon do no loading.
            if (m_imgItemTex.mainTexture == null || m_imgItemTex.mainTexture.name != m_textureName)
            {
                bool success = false;

                if (m_iconHolder != null)
                {

                    Texture2DAtlasManager atlasManager = null;
                    if (m_iconHolder != null)
                    {
                        atlasManager = m_iconHolder.GetAtlasForSprite(m_textureName);
                    }

                    if (atlasManager != null)
                    {
                        success = atlasManager.LoadTexture(m_imgItemTex, m_textureName);
                    }
                }

                // Falls back to loading the icon from the Icons folder by name when there is no
                // icon holder, it has no atlas for the sprite, or the atlas load reports failure.
                if (!success)
                {
                    m_imgItemTex.mainTexture = CController.LoadTextureForFilename("Icons/" + m_textureName);
                }
            }

            m_lblItemName.text = m_itemName;
            m_lblItemCost.text = m_itemCost.ToString();
        }
    }

    //----------------------------------------------------------------------
    internal void SetData(string textureName, string itemName, int itemCost, IIconProcessor iconHolder)
    {
        m_textureName = textureName;
        m_itemName = itemName;
        m_itemCost = itemCost;
        m_iconHolder = iconHolder;
        m_dataSet = true;
        SetUpGameObjects();
    }

    //----------------------------------------------------------------------
    internal void SetData(string textureName, string itemName, int itemCost, IIconProcessor iconHolder, int premiumStockID)
    {
        m_textureName = textureName;
        m_itemName = itemName;
        m_itemCost = itemCost;
        m_iconHolder = iconHolder;
        m_premiumItemStockID = premiumStockID;
        m_dataSet = true;
        SetUpGameObjects();
    }

    //----------------------------------------------------------------------
    internal int GetPremiumStockID()
    {
        return m_premiumItemStockID;
    }

    //----------------------------------------------------------------------
    internal void SetTemplate(CItemTemplate itemTemplate)
    {
        m_itemTemplate = itemTemplate;
    }

    //----------------------------------------------------------------------
    internal void SetPos(Vector3 newPos)
    {
        // Y is negated, so a position of (0, 100) places the item 100 units below its parent's
        // origin.
        this.transform.localPosition = new Vector3(newPos.x, -newPos.y, newPos.z);
    }


    //----------------------------------------------------------------------
    internal void SetShopWidth(float width)
    {
        m_shopItemWidth = width;
        // Before Start has found the toggle, only the stored width changes; Start applies it
        // later.
        if (m_chkItemBack != null)
        {
            SetShopItemWidth(width);
        }
    }

    //----------------------------------------------------------------------
    private void SetShopItemWidth(float width)
    {
        // Both the Background and Checkmark sprites get the same width; the transforms' own scale
        // is never written.
        UISprite checkmark = CUtilities.RecursiveFind(m_chkItemBack.gameObject, "Background").GetComponent<UISprite>();
        UISprite active = CUtilities.RecursiveFind(m_chkItemBack.gameObject, "Checkmark").GetComponent<UISprite>();

        if (checkmark != null)
        {
            Vector3 scale = checkmark.transform.localScale;
            scale.x = width;
            checkmark.width = (int)scale.x;
        }

        if (active != null)
        {
            Vector3 scale = active.transform.localScale;
            scale.x = width;
            active.width = (int)scale.x;
        }

        BoxCollider box = m_chkItemBack.GetComponent<BoxCollider>();

        if (box != null)
        {
            Vector3 pos = box.center;
            Vector3 size = box.size;

            size.x = width;
            // The center moves by half the size change so the collider's left edge stays put:
            // going from width 214 at center 0 to width 300, the center shifts to 43 and the left
            // edge stays at -107.
            pos.x += (width - box.size.x) * 0.5f;

            box.center = pos;
            box.size = size;
        }

    }


}
