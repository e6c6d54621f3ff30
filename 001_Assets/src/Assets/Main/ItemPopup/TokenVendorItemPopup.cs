/*
 * Shows a popup for one token vendor stock entry: it clones a UI template under a parent, fills
 * title, description, icon and up to three cost slots, and forwards Buy and close presses to the
 * vendor handler. The constructor order matters, because the icon and cost setup read the widgets
 * that FindAllGameObjects looks up. ResizePopup moves each child widget by its offset from the
 * corner it is tied to, then rescales the scroll bar and the text clip panel. Pointer input
 * arrives through popupPressed and popupDragged, which share m_cursorDown to move the panel by
 * pointer deltas.
 */
using UnityEngine;

namespace Assets.Main.ItemPopup
{
    public class TokenVendorItemPopup : IPopupHandler, IButtonHandler
    {
        const bool m_canDrag = true;

        /// <summary>
        /// Receives the buy and close requests raised from ButtonPressed and popupPressed.
        /// </summary>
        readonly ITokenVendorItemPopupHandler m_tokenVendorPopupHandler;
        readonly IIconProcessor m_iconProcessor;

        readonly int m_tokenVendorStockId;
        readonly CItemTemplate m_itemTemplate;
        readonly TokenVendorItem m_tokenVendorItem;
        readonly GENDER m_playerGender;
        readonly CInventory m_playerInventory;

        float m_startX;
        float m_startY;
        float m_contentX;

        float m_additionalHeight;
        int m_maxHeight;
        int m_minHeight;

        /// <summary>
        /// Corners of the background before and after a resize, set only by ResizePopup: Start is
        /// top-left (smaller x, larger y) and End is bottom-right.
        /// </summary>
        Vector3 m_initialStartPos;
        Vector3 m_initialEndPos;
        Vector3 m_startPos;
        Vector3 m_endPos;

        GameObject m_btnBuy;

        UILabel m_title;
        UILabel m_description;

        readonly GameObject m_pnlTokenVendorPopup;
        UISprite m_imgBackground;
        GameObject m_scrollBar;
        /// <summary>
        /// Pointer position from the last press or drag step, used as the origin for the next drag
        /// delta.
        /// </summary>
        Vector3 m_cursorDown;
        UIPanel m_textPanel;
        BoxCollider m_collider;
        UITexture m_imgCost1, m_imgCost2, m_imgCost3;
        UILabel m_lblCost1, m_lblCost2, m_lblCost3;

        readonly CIcon m_icon;

        /// <summary>
        /// Template widgets are looked up before the icon is built, because the icon takes its font
        /// from m_description.
        /// </summary>
        public TokenVendorItemPopup(ITokenVendorItemPopupHandler popupHandler,
                                    GameObject popupTemplate,
                                    GameObject parent,
                                    TokenVendorItem tokenVendorItem,
                                    IIconProcessor iconProcessor,
                                    float iconsize,
                                    CInventory playerInventory,
                                    GENDER playerGender)
        {
            m_tokenVendorPopupHandler = popupHandler;

            m_tokenVendorItem = tokenVendorItem;
            m_tokenVendorStockId = m_tokenVendorItem.GetTokenVendorStockID();
            m_itemTemplate = m_tokenVendorItem.ItemTemplate;

            m_iconProcessor = iconProcessor;
            m_playerInventory = playerInventory;
            m_playerGender = playerGender;

            // The template is cloned, so each popup owns its own panel, and Destroy removes only
            // this copy.
            m_pnlTokenVendorPopup = (GameObject)Object.Instantiate(popupTemplate);

            m_pnlTokenVendorPopup.transform.parent = parent.transform;
            // A local z of -50 places the popup in front of its parent.
            m_pnlTokenVendorPopup.transform.localPosition = new Vector3(0.0f, 0.0f, -50.0f);
            m_pnlTokenVendorPopup.name = "pnlTokenVendorPopup";

            FindAllGameObjects();

            if (m_itemTemplate != null)
            {
                m_icon = new CIcon(m_iconProcessor, m_itemTemplate.getIconImage(playerGender), m_pnlTokenVendorPopup,
                        "inv_rightboxiconbg", -1, -1, m_tokenVendorStockId, ICON_TYPE.NONE, iconsize, m_description.bitmapFont, false);
            }
            else
            {
                // Without an item template the icon uses the background sprite name as its image,
                // and the title and description keep the template's own text.
                m_icon = new CIcon(m_iconProcessor, "inv_rightboxiconbg", m_pnlTokenVendorPopup, "inv_rightboxiconbg", -1, -1, m_tokenVendorStockId, ICON_TYPE.NONE, iconsize, m_description.bitmapFont, false);
            }

            m_icon.setLocalPosition(new Vector3(-120.0f, 32.0f, -0.1f));
            m_icon.setDepth(10);

            // Routes pointer presses and drags on the panel to popupPressed and popupDragged.
            m_pnlTokenVendorPopup.GetComponentInChildren<PopupHandler>().setPopup(this);

            SetUpCost();

            CUtilities.SetUpButtonManager(this);

        }

        /// <summary>
        /// Hides all three cost slots so that slots from a longer cost list never stay visible.
        /// </summary>
        private void DeactivateAllCost()
        {
            m_lblCost1.gameObject.SetActive(false);
            m_lblCost2.gameObject.SetActive(false);
            m_lblCost3.gameObject.SetActive(false);
            m_imgCost1.gameObject.SetActive(false);
            m_imgCost2.gameObject.SetActive(false);
            m_imgCost3.gameObject.SetActive(false);
        }

        /// <summary>
        /// Shows one label and image pair for each of the first three cost entries; the switch has
        /// no case past index 2, so further entries are not shown. An empty cost list leaves every
        /// slot hidden. Each label compares the required quantity with the player's inventory count
        /// for that cost item.
        /// </summary>
        private void SetUpCost()
        {
            DeactivateAllCost();
            for (int i = 0; i < m_tokenVendorItem.GetItemCost().Count; i++)
            {
                switch (i)
                {
                    case 0:
                        m_lblCost1.gameObject.SetActive(true);
                        m_imgCost1.gameObject.SetActive(true);
                        TokenVendorItem.SetDetailsBasedOnQuantityVsInventoryCount(this.m_lblCost1, m_tokenVendorItem.GetItemCost()[i].Quantity, m_playerInventory.getInventoryCount(m_tokenVendorItem.GetItemCost()[i].ItemTemplate.GetID()));
                        SetTexture(m_imgCost1, m_tokenVendorItem.GetItemCost()[i].ItemTemplate.getIconImage(m_playerGender));
                        break;
                    case 1:
                        m_lblCost2.gameObject.SetActive(true);
                        m_imgCost2.gameObject.SetActive(true);
                        TokenVendorItem.SetDetailsBasedOnQuantityVsInventoryCount(this.m_lblCost2, m_tokenVendorItem.GetItemCost()[i].Quantity, m_playerInventory.getInventoryCount(m_tokenVendorItem.GetItemCost()[i].ItemTemplate.GetID()));
                        SetTexture(m_imgCost2, m_tokenVendorItem.GetItemCost()[i].ItemTemplate.getIconImage(m_playerGender));
                        break;
                    case 2:
                        m_lblCost3.gameObject.SetActive(true);
                        m_imgCost3.gameObject.SetActive(true);
                        TokenVendorItem.SetDetailsBasedOnQuantityVsInventoryCount(this.m_lblCost3, m_tokenVendorItem.GetItemCost()[i].Quantity, m_playerInventory.getInventoryCount(m_tokenVendorItem.GetItemCost()[i].ItemTemplate.GetID()));
                        SetTexture(m_imgCost3, m_tokenVendorItem.GetItemCost()[i].ItemTemplate.getIconImage(m_playerGender));
                        break;
                }
            }
        }

        /// <summary>
        /// Each Find call reads .gameObject on its result, so a template missing any of these
        /// children throws a NullReferenceException. The scroller panel is the one child that is
        /// looked up recursively and checked for null.
        /// </summary>
        void FindAllGameObjects()
        {
            // Resizing runs before the lookups, so the widgets are read after scaling.
            CController.resizeObject(m_pnlTokenVendorPopup);

            GameObject backGround;
            backGround = m_pnlTokenVendorPopup.transform.Find("SlicedSprite (popup)").gameObject;
            m_imgBackground = backGround.GetComponent<UISprite>();
            m_collider = m_imgBackground.GetComponent<BoxCollider>();
            m_scrollBar = m_pnlTokenVendorPopup.transform.Find("Scroll Bar").gameObject;

            GameObject pnlScroller = CUtilities.RecursiveFind(m_pnlTokenVendorPopup, "pnlPopupScroller");
            if (pnlScroller != null)
            {
                m_textPanel = pnlScroller.GetComponent<UIPanel>();
            }

            m_title = m_pnlTokenVendorPopup.transform.Find("lblTitle").gameObject.GetComponent<UILabel>();
            m_description = m_pnlTokenVendorPopup.transform.Find("pnlPopupScroller/lblDetails").gameObject.GetComponent<UILabel>();
            if (m_itemTemplate != null)
            {
                m_title.text = m_itemTemplate.getName();
                m_description.text = m_itemTemplate.getDescription();
            }

            m_lblCost1 = m_pnlTokenVendorPopup.transform.Find("lblTokenCost1").gameObject.GetComponent<UILabel>();
            m_lblCost2 = m_pnlTokenVendorPopup.transform.Find("lblTokenCost2").gameObject.GetComponent<UILabel>();
            m_lblCost3 = m_pnlTokenVendorPopup.transform.Find("lblTokenCost3").gameObject.GetComponent<UILabel>();

            m_imgCost1 = m_pnlTokenVendorPopup.transform.Find("imgTokenCost1").gameObject.GetComponent<UITexture>();
            // Cost images are drawn one depth above the background so that it does not hide them.
            m_imgCost1.depth = m_imgBackground.depth + 1;
            m_imgCost2 = m_pnlTokenVendorPopup.transform.Find("imgTokenCost2").gameObject.GetComponent<UITexture>();
            m_imgCost2.depth = m_imgBackground.depth + 1;
            m_imgCost3 = m_pnlTokenVendorPopup.transform.Find("imgTokenCost3").gameObject.GetComponent<UITexture>();
            m_imgCost3.depth = m_imgBackground.depth + 1;

            m_btnBuy = m_pnlTokenVendorPopup.transform.Find("btnBuy").gameObject;
        }

        /// <summary>
        /// Skips loading when the texture already has the wanted name. Otherwise it tries the icon
        /// processor's atlas first and falls back to a file load under "Icons/" when there is no
        /// atlas or the atlas load fails.
        /// </summary>
        private void SetTexture(UITexture textureObject, string textureName)
        {
            if ((textureObject.mainTexture == null) || (textureObject.mainTexture.name != textureName))
            {
                bool haveTexture = false;
                Texture2DAtlasManager spriteAtlas = null;

                spriteAtlas = m_iconProcessor.GetAtlasForSprite(textureName);

                if (spriteAtlas != null)
                {
                    haveTexture = spriteAtlas.LoadTexture(textureObject, textureName);
                }
                if (!haveTexture)
                {
                    textureObject.mainTexture = CController.LoadTextureForFilename("Icons/" + textureName);
                }
            }
        }

        internal void SetPopupColliderActive(bool active)
        {
            m_collider.enabled = active;
        }

        internal void SetActive(bool active)
        {
            m_pnlTokenVendorPopup.SetActive(active);
        }

        /// <summary>
        /// Widgets tied to the bottom-right corner (Buy button and costs) keep their offset from
        /// that corner. Title and description keep theirs from the top-left, and the icon and
        /// scroll bar from the top-right. With the background centred at (0,0) and 400x300 resized
        /// to 500x400, the bottom-right goes from (200,-150) to (250,-200), so a Buy button at
        /// (150,-100) moves to (200,-150).
        /// </summary>
        internal void ResizePopup(float newWidth, float newHeight)
        {
            Vector3 c = m_imgBackground.transform.localPosition;
            Vector3 currentsize = new Vector3(m_imgBackground.width, m_imgBackground.height, 1f);

            m_initialStartPos.x = c.x - currentsize.x * 0.5f;
            m_initialStartPos.y = c.y + currentsize.y * 0.5f;
            m_initialStartPos.z = c.z;
            m_initialEndPos.x = c.x + currentsize.x * 0.5f;
            m_initialEndPos.y = c.y - currentsize.y * 0.5f;
            m_initialEndPos.z = c.z;
            m_startPos.x = c.x - newWidth * 0.5f;
            m_startPos.y = c.y + newHeight * 0.5f;
            m_startPos.z = c.z;
            m_endPos.x = c.x + newWidth * 0.5f;
            m_endPos.y = c.y - newHeight * 0.5f;
            m_endPos.z = c.z;

            // The corners are computed from the old size above before the new size is written
            // here, because every Reposition call needs both.
            m_imgBackground.width = (int)(newWidth);
            m_imgBackground.height = (int)(newHeight);

            Reposition(m_initialEndPos, m_endPos, m_btnBuy);
            Reposition(m_initialEndPos, m_endPos, m_lblCost1.gameObject);
            Reposition(m_initialEndPos, m_endPos, m_lblCost2.gameObject);
            Reposition(m_initialEndPos, m_endPos, m_lblCost3.gameObject);
            Reposition(m_initialEndPos, m_endPos, m_imgCost1.gameObject);
            Reposition(m_initialEndPos, m_endPos, m_imgCost2.gameObject);
            Reposition(m_initialEndPos, m_endPos, m_imgCost3.gameObject);
            Reposition(new Vector3(m_initialEndPos.x, m_initialStartPos.y), new Vector3(m_endPos.x, m_startPos.y), m_icon.RootObject);
            Reposition(m_initialStartPos, m_startPos, m_title.gameObject);
            Reposition(m_initialStartPos, m_startPos, m_description.gameObject);
            Reposition(new Vector3(m_initialEndPos.x, m_initialStartPos.y), new Vector3(m_endPos.x, m_startPos.y), m_scrollBar);

            // The scroll bar length scales by the height ratio and is then divided by the UI
            // scaling factor. Example: old height 300, new height 450 and bar 200 give 300 before
            // scaling.
            float ratiow = newHeight / currentsize.y;
            UIScrollBar scrollbar = m_scrollBar.GetComponent<UIScrollBar>();
            int width = scrollbar.backgroundWidget.height;
            SetHeightOfScrollBar(width * ratiow / CController.m_uiScaling);

            // m_textPanel is used without a null check, so the template must contain
            // pnlPopupScroller.
            ResizePanel(m_textPanel, m_initialStartPos, m_initialEndPos, m_startPos, m_endPos);
            // The description is made wider than the clip width, by a factor of 1/0.666: a clip
            // width of 400 gives floor(600.6) = 600.
            m_description.width = (int)Mathf.Floor(m_textPanel.clipRange.z / 0.666f);

            //Is there a scroll view and if so reset its position
            UIScrollView scrollView = m_textPanel.gameObject.GetComponent<UIScrollView>();
            if (scrollView != null)
            {
                // Moves the scroll view back to its start after the size change.
                scrollView.ResetPosition();
            }
        }

        /// <summary>
        /// The subtracted allowance is zero, so both the bar's background and foreground get the
        /// passed height truncated to an int.
        /// </summary>
        private void SetHeightOfScrollBar(float height)
        {
            float widthToTakeIntoConsideationForHeight = 0f;
            UIScrollBar scrollbar = m_scrollBar.GetComponent<UIScrollBar>();
            int width = scrollbar.backgroundWidget.height;
            width = (int)(height - widthToTakeIntoConsideationForHeight);
            scrollbar.backgroundWidget.height = width;
            scrollbar.foregroundWidget.height = width;
        }

        /// <summary>
        /// The clip panel grows or shrinks by the same amounts as the background, with its left
        /// edge fixed and its vertical centre unchanged. dx is old width minus new width, and dy
        /// has the same meaning for height, because the End y values are below the Start y values.
        /// Example: clip (0,0,300,200) with the 400x300 to 500x400 resize gives dx = dy = -100 and
        /// size 400x300. The left edge stays at -150, so the centre x becomes 50.
        /// </summary>
        private void ResizePanel(UIPanel panel, Vector3 initialStartPos, Vector3 initialEndPos, Vector3 startPos, Vector3 endPos)
        {
            Vector4 clipRange = panel.clipRange;
            Vector3 c = new Vector3(clipRange.x, clipRange.y, 0f);
            Vector3 dimensions = new Vector3(clipRange.z, clipRange.w, 0f);
            Vector3 initialStart;
            initialStart.x = c.x - dimensions.x * 0.5f;
            initialStart.y = c.y + dimensions.y * 0.5f;
            initialStart.z = c.z;
            Vector3 initialEnd;
            initialEnd.x = c.x + dimensions.x * 0.5f;
            initialEnd.y = c.y - dimensions.y * 0.5f;
            initialEnd.z = c.z;

            float dx = (initialEndPos.x - initialStartPos.x) - (endPos.x - startPos.x);
            float dy = (endPos.y - startPos.y) - (initialEndPos.y - initialStartPos.y);

            Vector3 newdimensions = new Vector3(dimensions.x - dx, dimensions.y - dy, 0f);
            Vector3 newcenter = c;
            newcenter.x = initialStart.x + (newdimensions.x) / 2.0f;

            panel.clipRange = new Vector4(newcenter.x, newcenter.y, newdimensions.x, newdimensions.y);
        }

        /// <summary>
        /// Keeps go's x/y offset from a reference corner constant as that corner moves, and leaves
        /// z unchanged.
        /// </summary>
        private void Reposition(Vector3 oldbasePos, Vector3 newbasePos, GameObject go)
        {
            Vector3 c = go.transform.localPosition;
            Vector3 offset = new Vector3(0.0f, 0.0f, 0.0f);

            offset.x = oldbasePos.x - c.x;
            offset.y = oldbasePos.y - c.y;

            Vector3 newpos = c;
            newpos.x = (newbasePos.x - offset.x);
            newpos.y = (newbasePos.y - offset.y);

            go.transform.localPosition = newpos;
        }

        internal int GetTokenVendorStockId()
        {
            return m_tokenVendorStockId;
        }

        internal TokenVendorItem GetTokenVendorItem()
        {
            return m_tokenVendorItem;
        }

        internal void Destroy()
        {
            Object.Destroy(m_pnlTokenVendorPopup);
        }

        public GameObject ButtonContainingObject
        {
            get { return m_pnlTokenVendorPopup; }
        }

        /// <summary>
        /// Buy is requested before the close call, so the handler sees the stock id while the popup
        /// is still open.
        /// </summary>
        public void ButtonPressed(GameObject button)
        {
            if (button == m_btnBuy)
            {
                m_tokenVendorPopupHandler.buySelectedTokenVendorItem(m_tokenVendorStockId);
                m_tokenVendorPopupHandler.closeTokenVendorItemPopup();
            }
        }

        /// <summary>
        /// On a press with up false, the pointer is converted to a position relative to the popup's
        /// top-left, using the background's local scale as its size. A press within 50 units of
        /// both edges closes the popup, and any other press moves the panel by the delta from
        /// m_cursorDown. On a press with up true, only the pointer position is stored.
        /// </summary>
        public void popupPressed(bool up)
        {
            if (!up)
            {
                // The background is looked up by name in the whole scene, not under this popup's
                // panel.
                GameObject background = GameObject.Find("SlicedSprite (popup)");
                float xpos = CGame.getPointerPos().x + (background.transform.localScale.x - Screen.width) / 2.0f - m_pnlTokenVendorPopup.transform.localPosition.x;
                float ypos = background.transform.localScale.y - (CGame.getPointerPos().y + (background.transform.localScale.y - Screen.height) / 2.0f - m_pnlTokenVendorPopup.transform.localPosition.y);

                // hit close button
                if ((xpos < 50) && (ypos < 50))
                {
                    m_tokenVendorPopupHandler.closeTokenVendorItemPopup();
                }
                else // move popup
                {
                    Vector3 dragVector = CGame.getPointerPos() - m_cursorDown;
                    m_pnlTokenVendorPopup.transform.localPosition = m_pnlTokenVendorPopup.transform.localPosition + dragVector;
                }
            }
            else
            {
                m_cursorDown = CGame.getPointerPos();
            }
        }

        /// <summary>
        /// m_cursorDown is reset after each step, so every call applies only the motion since the
        /// previous one.
        /// </summary>
        public void popupDragged()
        {
            Vector3 dragVector = CGame.getPointerPos() - m_cursorDown;
            m_pnlTokenVendorPopup.transform.localPosition = m_pnlTokenVendorPopup.transform.localPosition + dragVector;
            m_cursorDown = CGame.getPointerPos();
        }

        /// <summary>
        /// Hides or shows only the Buy button; the cost slots stay as they are.
        /// </summary>
        public void SetBuyOption(bool show)
        {
            m_btnBuy.SetActive(show);
        }
    }
}
