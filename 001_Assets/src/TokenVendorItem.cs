/*
 * Drives one card in the token vendor list. The card shows an item's icon and name plus up to
 * three cost icons with required quantities, each coloured by whether the player holds enough.
 * SetTemplate and SetData may run before or after Unity calls Awake. SetUpGameObjects runs from
 * both and fills the card only once data is set and the child widgets have been found. Icons come
 * from an atlas through the icon processor when possible, otherwise from the Icons folder. Width,
 * selection and input delegates given before Awake are stored and applied there.
 */
using System.Collections.Generic;
using Assets.Main.TokenVendors;
using UnityEngine;

public class TokenVendorItem : MonoBehaviour
{
   /// <summary>
   /// Side length in pixels that every cost icon is forced to after the textures are assigned.
   /// </summary>
   private const int IconCostSize = 18;

   private UITexture m_imgItemTex;
   internal UIToggle m_chkItemBack;
   private IIconProcessor m_iconProcessor;
   private UILabel m_lblItemName;
   /// <summary>
   /// Set by SetData; until then SetUpGameObjects does nothing.
   /// </summary>
   private bool m_dataSet;
   private string m_textureName;
   private string m_itemName;
   private CItemTemplate m_itemTemplate;
   private bool m_selected;
   private UILabel m_lblTokenVendorItemCost1;
   private UILabel m_lblTokenVendorItemCost2;
   private UILabel m_lblTokenVendorItemCost3;
   private UITexture m_imgTokenVendorItemCost1;
   private UITexture m_imgTokenVendorItemCost2;
   private UITexture m_imgTokenVendorItemCost3;
   /// <summary>
   /// Default card width, applied in Awake unless SetShopWidth replaced it first.
   /// </summary>
   private float m_shopItemWidth = 214;
   /// <summary>
   /// Stays -1 until SetData supplies a stock id.
   /// </summary>
   private int m_TokenVendorStockID = -1;
   /// <summary>
   /// Only the first three entries are shown, one per cost label and icon pair.
   /// </summary>
   private List<TokenVendorCost> m_itemCost = new List<TokenVendorCost>();
   private CInventory m_playerInventory;
   private GENDER m_playerGender;

   // Event listeners attached to the item's toggle on Awake.
   internal UIEventListener.VectorDelegate DragFunction;
   internal UIEventListener.BoolDelegate PressFunction;
   internal UIEventListener.VoidDelegate ClickFunction;

   internal CItemTemplate ItemTemplate
   {
      get
      {
         return m_itemTemplate;
      }
   }

   /// <summary>
   /// Write-only. The value is kept so Awake can apply it when it is set before the toggle has been
   /// found.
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

   //===========================================================
   // <summary>
   // Used to create the object when started.
   // </summary>
   //===========================================================
   void Awake()
   {
      // Link up the object.
      GameObject foundObject = CUtilities.RecursiveFind(gameObject, "imgItemTex");
      m_imgItemTex = foundObject.GetComponent<UITexture>();

      foundObject = CUtilities.RecursiveFind(gameObject, "chkItemBack");
      m_chkItemBack = foundObject.GetComponent<UIToggle>();
      // Applies a selection made before Awake.
      m_chkItemBack.value = m_selected;

      foundObject = CUtilities.RecursiveFind(gameObject, "imgTokenCost1");
      m_imgTokenVendorItemCost1 = foundObject.GetComponent<UITexture>();

      foundObject = CUtilities.RecursiveFind(gameObject, "lblTokenCost1");
      m_lblTokenVendorItemCost1 = foundObject.GetComponent<UILabel>();

      foundObject = CUtilities.RecursiveFind(gameObject, "imgTokenCost2");
      m_imgTokenVendorItemCost2 = foundObject.GetComponent<UITexture>();

      foundObject = CUtilities.RecursiveFind(gameObject, "lblTokenCost2");
      m_lblTokenVendorItemCost2 = foundObject.GetComponent<UILabel>();

      foundObject = CUtilities.RecursiveFind(gameObject, "imgTokenCost3");
      m_imgTokenVendorItemCost3 = foundObject.GetComponent<UITexture>();

      foundObject = CUtilities.RecursiveFind(gameObject, "lblTokenCost3");
      m_lblTokenVendorItemCost3 = foundObject.GetComponent<UILabel>();

      foundObject = CUtilities.RecursiveFind(gameObject, "lblItemName");
      m_lblItemName = foundObject.GetComponent<UILabel>();

      // Fills the card when SetData ran before Awake; otherwise it returns without change.
      SetUpGameObjects();

      // The delegates are attached only here, so they must be assigned before Awake; assigning
      // them later never reaches the toggle.
      if (DragFunction != null)
         UIEventListener.Get(m_chkItemBack.gameObject).onDrag += DragFunction;

      if (PressFunction != null)
         UIEventListener.Get(m_chkItemBack.gameObject).onPress += PressFunction;

      if (ClickFunction != null)
         UIEventListener.Get(m_chkItemBack.gameObject).onClick += ClickFunction;

      if (m_chkItemBack != null)
      {
         SetShopItemWidth(m_shopItemWidth);
      }
   }

   /// <summary>
   /// Does nothing when the widget already shows a texture with this name. Otherwise it loads from
   /// the icon processor's atlas for the sprite. It falls back to "Icons/" plus the name when there
   /// is no processor, no atlas, or LoadTexture returns false.
   /// </summary>
   private void SetTexture(UITexture textureObject, string textureName)
   {
      if (textureObject.mainTexture == null || textureObject.mainTexture.name != textureName)
      {
         bool bResult = false;
         if (m_iconProcessor != null)
         {
            Texture2DAtlasManager atlasManager = m_iconProcessor.GetAtlasForSprite(textureName);
            if (atlasManager != null)
            {
               bResult = atlasManager.LoadTexture(textureObject, textureName);
            }
         }

         if (!bResult)
         {
            textureObject.mainTexture = CController.LoadTextureForFilename("Icons/" + textureName);
         }
      }
   }

   //=========================================================== 
   // <summary> 
   // Used for setting up UI components for the shop item card. /// </summary> 
   //=========================================================== 
   private void SetUpGameObjects()
   {
      // Set up the player item icon data if initialized before Awake.
      if (m_dataSet && m_imgItemTex != null)
      {
         // Clear the cache to make sure the new texture is displayed.
         m_imgItemTex.mainTexture = null;

         // Because mainTexture was just cleared, SetTexture's name check cannot skip the reload.
         SetTexture(m_imgItemTex, m_textureName);

         m_lblItemName.text = m_itemName;

         // Hides every slot first, so a card reused with fewer costs shows no stale entries; going
         // from three costs to one leaves slots two and three hidden.
         DeactivateAllCost();

         if (m_itemCost.Count > 0)
         {
            int costsCount = m_itemCost.Count;
            for (int i = 0; i < costsCount; i++)
            {
               // The index picks the slot; a fourth or later cost matches no case and is not
               // displayed.
               switch (i)
               {
                  case 0:
                     m_lblTokenVendorItemCost1.gameObject.SetActive(true);
                     m_imgTokenVendorItemCost1.gameObject.SetActive(true);
                     // Compares the required quantity with the player's count for that cost's
                     // template id.
                     SetDetailsBasedOnQuantityVsInventoryCount(m_lblTokenVendorItemCost1, m_itemCost[i].Quantity, m_playerInventory.getInventoryCount(m_itemCost[i].ItemTemplate.GetID()));
                     SetTexture(m_imgTokenVendorItemCost1, m_itemCost[i].ItemTemplate.getIconImage(m_playerGender));
                     break;
                  case 1:
                     m_lblTokenVendorItemCost2.gameObject.SetActive(true);
                     m_imgTokenVendorItemCost2.gameObject.SetActive(true);
                     SetDetailsBasedOnQuantityVsInventoryCount(m_lblTokenVendorItemCost2, m_itemCost[i].Quantity, m_playerInventory.getInventoryCount(m_itemCost[i].ItemTemplate.GetID()));
                     SetTexture(m_imgTokenVendorItemCost2, m_itemCost[i].ItemTemplate.getIconImage(m_playerGender));
                     break;
                  case 2:
                     m_lblTokenVendorItemCost3.gameObject.SetActive(true);
                     m_imgTokenVendorItemCost3.gameObject.SetActive(true);
                     SetDetailsBasedOnQuantityVsInventoryCount(m_lblTokenVendorItemCost3, m_itemCost[i].Quantity, m_playerInventory.getInventoryCount(m_itemCost[i].ItemTemplate.GetID()));
                     SetTexture(m_imgTokenVendorItemCost3, m_itemCost[i].ItemTemplate.getIconImage(m_playerGender));
                     break;
               }
            }
            // Runs after the textures are set, and resizes all three icons, hidden ones included.
            ResizeAllCostTextures();
         }
      }
   }

   /// <summary>
   /// Red when the player holds fewer than required, white otherwise. For example, 5 required with
   /// 3 held shows a red "5", and with 5 held a white "5". Being static, other code can style
   /// labels the same way.
   /// </summary>
   internal static void SetDetailsBasedOnQuantityVsInventoryCount(UILabel labelToSetColorOn, int quantityRequired, int playerCount)
   {
      if (quantityRequired > playerCount)
      {
         labelToSetColorOn.color = Color.red;
      }
      else if (quantityRequired <= playerCount)
      {
         labelToSetColorOn.color = Color.white;
      }
      labelToSetColorOn.text = quantityRequired.ToString();
   }

   internal void ResizeAllCostTextures()
   {
      m_imgTokenVendorItemCost1.height = IconCostSize;
      m_imgTokenVendorItemCost1.width = IconCostSize;
      m_imgTokenVendorItemCost2.height = IconCostSize;
      m_imgTokenVendorItemCost2.width = IconCostSize;
      m_imgTokenVendorItemCost3.height = IconCostSize;
      m_imgTokenVendorItemCost3.width = IconCostSize;
   }

   internal void DeactivateAllCost()
   {
      m_lblTokenVendorItemCost1.gameObject.SetActive(false);
      m_lblTokenVendorItemCost2.gameObject.SetActive(false);
      m_lblTokenVendorItemCost3.gameObject.SetActive(false);
      m_imgTokenVendorItemCost1.gameObject.SetActive(false);
      m_imgTokenVendorItemCost2.gameObject.SetActive(false);
      m_imgTokenVendorItemCost3.gameObject.SetActive(false);
   }

   /// <summary>
   /// Must be set before the textures load for atlases to be used; otherwise icons come from the
   /// Icons folder.
   /// </summary>
   internal void SetIconProcessor(IIconProcessor iconProcessor)
   {
      m_iconProcessor = iconProcessor;
   }

   //=========================================================== 
   // <summary> 
   // Sets up the shop item.
   // </summary> 
   // <param name="textureName">The texture for the shop item</param> 
   // <param name="cost"> 
   // The item cost of this item with the quantity featured 
   // </param> 
   //=========================================================== 
   internal void SetData(string textureName, int TokenVendorStockID, List<TokenVendorCost> cost, CInventory playerInventory, GENDER playerGender)
   {
      m_textureName = textureName;
      // The list is stored by reference, and GetItemCost hands back this same list.
      m_itemCost = cost;
      m_TokenVendorStockID = TokenVendorStockID;
      m_playerInventory = playerInventory;
      m_playerGender = playerGender;
      m_dataSet = true;
      // If Awake has not run yet, m_imgItemTex is null and filling the card waits for Awake.
      SetUpGameObjects();
   }

   internal int GetTokenVendorStockID()
   {
      return m_TokenVendorStockID;
   }

   /// <summary>
   /// The name reaches the label only inside SetUpGameObjects, so calling this after both SetData
   /// and Awake leaves the label unchanged.
   /// </summary>
   internal void SetTemplate(CItemTemplate itemTemplate)
   {
      m_itemTemplate = itemTemplate;
      m_itemName = m_itemTemplate.getName();
   }

   //=========================================================== 
   // <summary>Sets the position of this inventory item.</summary> 
   // <param name="newPos">The new position of this item</param> 
   //=========================================================== 
   internal void SetPos(Vector3 newPos)
   {
      // Negates y so a larger layout y moves the card down; (0, 120, 0) becomes (0, -120, 0).
      transform.localPosition = new Vector3(newPos.x, -newPos.y, newPos.z);
   }

   //=========================================================== 
   // <summary>Sets the width of this shop item.</summary>
   // <param name="width">width in pixels</param> 
   //=========================================================== 
   internal void SetShopWidth(float width)
   {
      // Kept so Awake can apply it when the toggle has not been found yet.
      m_shopItemWidth = width;
      if (m_chkItemBack != null)
      {
         SetShopItemWidth(width);
      }
   }

   /// <summary>
   /// Sets the background and checkmark sprite widths to the given width, cut to an int, and widens
   /// the toggle's collider to match.
   /// </summary>
   private void SetShopItemWidth(float width)
   {
      UISprite Back = CUtilities.RecursiveFind(m_chkItemBack.gameObject, "Background").GetComponent<UISprite>();
      UISprite Check = CUtilities.RecursiveFind(m_chkItemBack.gameObject, "Checkmark").GetComponent<UISprite>();
      if (Back != null)
      {
         Vector3 scale = Back.transform.localScale;
         scale.x = width;
         Back.width = (int)scale.x;
      }
      if (Check != null)
      {
         Vector3 scale = Check.transform.localScale;
         scale.x = width;
         Check.width = (int)scale.x;
      }

      BoxCollider col = m_chkItemBack.GetComponent<BoxCollider>();
      if (col != null)
      {
         Vector3 center = col.center;
         Vector3 size = col.size;
         size.x = width;
         // Moves the centre by half the change so the collider's left edge stays put. An old width
         // of 200 and a new width of 214 shift centre.x right by 7. This reads col.size before the
         // new size is assigned.
         center.x += (width - col.size.x) * 0.5f;
         col.center = center;
         col.size = size;
      }
   }

   /// <summary>
   /// Returns the list given to SetData, not a copy.
   /// </summary>
   internal List<TokenVendorCost> GetItemCost()
   {
      return m_itemCost;
   }
}
