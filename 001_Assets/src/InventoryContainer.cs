/*
 * Lays out an inventory's item icons as a scrolling grid inside a UI panel, and maps screen
 * positions back to grid cells. SetUp must run first to supply the panel, container and
 * IconManager. Resize then derives the cell pitch, column count, start position, clip region and
 * minimum rows from screen-relative fractions, and RefreshInventory rebuilds the icons from a list
 * of items using those values. GetPositionForIconIndex and GetIndexAtScreenPosition share the same
 * start position and pitch, with y growing downward, so both depend on the last Resize.
 * DetatchIcon and ReplaceIconAtIndex share a single placeholder box.
 */
using System.Collections.Generic;
using UnityEngine;

internal class InventoryContainer
{
    private UIPanel m_panel;
    private GameObject m_container;
    private CIconBackground m_backgroundIcon;
    internal IconManager m_iconManager;
    internal GameObject dummyObject;
    private float m_lowestYPosition;
    private UIFont m_font;
    private IIconProcessor m_owner;
    private bool m_allowGapResize;
    private int m_depth = 1;

    /// <summary>
    /// Box size and gap are unscaled; Resize multiplies them by CController.m_uiScaling.
    /// </summary>
    private float BOX_SIZE = 48.0f;
    private float BOX_SEPARATION = 12.0f;
    private GENDER m_inventoryGender = GENDER.GENDER_MALE;
    private FILTER_TYPE m_inventFilter = FILTER_TYPE.NONE;
    private Vector2 m_inventoryStartPosition = new Vector2(0.0f, 0.0f);
    /// <summary>
    /// Distance from one cell's position to the next, in scaled units, used for both x and y; set
    /// by Resize and read by every position calculation.
    /// </summary>
    private float SCALED_BOX_SEPARATION = 1;
    /// <summary>
    /// A value of 0 or below means Resize applies no column cap.
    /// </summary>
    private int m_maxColumns = 6;
    private int m_numColumns = 3;
    /// <summary>
    /// Overwritten by every Resize, so a value from setMinRows holds only until the next one.
    /// </summary>
    private int m_minRows = 4;

    internal void setBoxSeperation(float changeTo)
    {
        this.BOX_SEPARATION = changeTo;
    }

    internal FILTER_TYPE InventFilter
    {
        get { return m_inventFilter; }
        set { m_inventFilter = value; }
    }

    internal float BoxSize
    {
        set { BOX_SIZE = value; }
    }

    internal float BoxSeparation
    {
        set { BOX_SEPARATION = value; }
    }

    internal bool AllowGapResize
    {
        set { m_allowGapResize = value; }
    }
	
    internal int Depth
    {
        set { m_depth = value; }
    }

    internal void setMaxColumns(int changeTo)
    {
        this.m_maxColumns = changeTo;
    }

    internal void setMinRows(int changeTo)
    {
        this.m_minRows = changeTo;
    }

    internal List<CIcon> IconList
    {
        get { return m_iconManager.IconValueList; }
    }

    internal void SetUp(GameObject container, UIPanel panel, IIconProcessor owner, GENDER gender, UIFont font)
    {
        m_panel = panel;
        m_container = container;
        m_inventoryGender = gender;
        m_owner = owner;
        m_font = font;

        m_iconManager = new IconManager(owner, font, m_container);
    }

    internal void Resize(float defaultStartX, float defaultStartY, float defaultWidth, float defaultHeight)
    {
      // Example at scale 1 with the 48 box and 12 gap: the pitch is 60. With a 1000-wide screen
      // and defaultStartX 0.1, the start x is 100 + 30 = 130, half a pitch in from the panel's
      // left edge.
      SCALED_BOX_SEPARATION = (BOX_SIZE + BOX_SEPARATION) * CController.m_uiScaling;
      float RAW_BOX_SIZE = BOX_SIZE * CController.m_uiScaling;
      float RAW_BOX_SEPARATION = BOX_SEPARATION * CController.m_uiScaling;

      m_inventoryStartPosition.x = defaultStartX * Screen.width + SCALED_BOX_SEPARATION / 2.0f;
      m_inventoryStartPosition.y = defaultStartY * Screen.height + SCALED_BOX_SEPARATION / 2.0f;

      //Set up UIPanel
      float startX = m_inventoryStartPosition.x - SCALED_BOX_SEPARATION / 2.0f;
      // startY holds the panel's right edge in x. With defaultWidth 0.4 it is 100 + 400 = 500,
      // giving panelWidth 400 and floor(400 / 60) = 6 columns.
      float startY = startX + (Screen.width * defaultWidth);
      float panelWidth = startY - startX;
      m_numColumns = (int)(Mathf.Floor(panelWidth / SCALED_BOX_SEPARATION));

      if (m_maxColumns > 0) // only change number of columns if theres a valid value ... -1 is max
      {
          if (m_numColumns > m_maxColumns)
              m_numColumns = m_maxColumns;
      }

      float panelFullX = (panelWidth);
      float panelHeight = Screen.height * defaultHeight;

      // Converts the top-left based coordinates into a clip rectangle measured from the screen
      // middle with y pointing up, shifted by half a scaled box.
      float clipRegionX = m_inventoryStartPosition.x - (Screen.width / 2) + (panelWidth / 2) - (BOX_SIZE * CController.m_uiScaling) / 2;
      float clipRegionY = (Screen.height / 2) - m_inventoryStartPosition.y - (panelHeight / 2) + (BOX_SIZE * CController.m_uiScaling) / 2;

      m_panel.baseClipRegion = new Vector4(clipRegionX, clipRegionY, panelFullX, panelHeight);

      // Gap resize spreads the leftover width evenly: 6 boxes of 48 use 288 of 400, so each of the
      // 7 gaps is floor(112 / 7) = 16 and the pitch becomes 64. Otherwise the grid is centred: 6 ×
      // 60 = 360 leaves 40, which moves the start x right by 20.
      if (m_allowGapResize)
      {
        float widthOfIcons = (m_numColumns * (BOX_SIZE * CController.m_uiScaling));
        float openSpace = panelWidth - widthOfIcons;

        SCALED_BOX_SEPARATION = (int)System.Math.Floor(openSpace / (m_numColumns + 1));
        SCALED_BOX_SEPARATION += RAW_BOX_SIZE;
      }
      else
      {
        float powerWidth = (m_numColumns * SCALED_BOX_SEPARATION);
        m_inventoryStartPosition.x += (panelWidth - powerWidth) / 2;
      }

        // Rows that fit the panel height: a height of 400 with a 60 pitch gives floor(412 / 60) =
        // 6. The raw gap is added because n boxes need only n - 1 gaps between them.
        m_minRows = (int)Mathf.Floor((panelHeight + RAW_BOX_SEPARATION) / (SCALED_BOX_SEPARATION));

    }

    /// <summary>
    /// Optionally reparents the icon to newPanel, leaves an empty box at its old spot, and sets its
    /// z to -15 instead of the grid's -2. Only one placeholder is tracked, so a later detach
    /// overwrites the reference.
    /// </summary>
    internal void DetatchIcon(CIcon icon, UIPanel newPanel, GameObject newContainer)
    {
        if (newPanel != null)
            icon.select(newPanel.gameObject);

        m_backgroundIcon = new CIconBackground(m_owner, m_container, BOX_SIZE * CController.m_uiScaling, true);
        m_backgroundIcon.setPosition(new Vector3(icon.m_pos.x, icon.m_pos.y , icon.m_pos.z));

        Vector3 localPos = icon.GetPosition();
        icon.setPosition(new Vector3(localPos.x, localPos.y, -15.0f));

    }

    internal CIcon GetIconAtIndex(int index)
    {
        // Returns null for an index past the end of the list.
        if (IconList.Count > index)
        {
            return IconList[index];
        }

        return null;
    }

    /// <summary>
    /// Destroys the placeholder left by DetatchIcon, reparents the icon to the grid container and
    /// snaps it to the cell for index.
    /// </summary>
    internal void ReplaceIconAtIndex(CIcon icon, int index)
    {
        if (m_backgroundIcon != null)
            m_backgroundIcon.Destroy();

        icon.replace(m_container);
        icon.setPosition(GetPositionForIconIndex(index));
    }

    internal bool IconWithinInventory(CIcon icon)
    {
        // Adds the local position of the icon root's parent to the icon's own local position
        // before the bounds test.
        Vector3 position = icon.getLocalPosition();

        Transform iconTransform = icon.RootObject.transform.parent;
        position += iconTransform.localPosition;


        return ScreenPositionWithinInventory(position);
    }
    internal CIcon getIconWithServerID(int serverID)
    {
        for (int i = 0; i < IconList.Count; i++)
        {
            if (IconList[i].m_server_id == serverID)
            {
                return IconList[i];
            }
        }
        return null;
    }

    /// <summary>
    /// The clip rectangle is stored as centre and size and is shifted by the panel's local
    /// position. The test is strict on every side, and the left edge allows half a box of overhang.
    /// </summary>
    internal bool ScreenPositionWithinInventory(Vector3 position)
    {
        float minx = 0;
        float maxx = 0;
        float miny = 0;
        float maxy = 0;
        float adjustX = BOX_SIZE * CController.m_uiScaling;

        bool returnValue = false;

        Vector4 finalClipRegion = m_panel.finalClipRegion;

        Vector3 panelLocalPosition = m_panel.gameObject.transform.localPosition;
        finalClipRegion.x += panelLocalPosition.x;
        finalClipRegion.y += panelLocalPosition.y;


        minx = finalClipRegion.x - (finalClipRegion.z / 2.0f);
        maxx = finalClipRegion.x + (finalClipRegion.z / 2.0f);
        miny = finalClipRegion.y - (finalClipRegion.w / 2.0f);
        maxy = finalClipRegion.y + (finalClipRegion.w / 2.0f);

        if (position.x + adjustX / 2 > minx)
            if (position.y > miny)
                if (position.x < maxx)
                    if (position.y < maxy)
                        returnValue = true;

        return returnValue;
    }

    /// <summary>
    /// Each cell spans half a pitch either side of its position. Example: with start x 130 and
    /// pitch 60, x = 175 falls in column (175 - 130 + 30) / 60 = 1. scrollOffset is added to y
    /// before dividing; -1 means left of or above the grid, or past the last icon.
    /// </summary>
    internal int GetIndexAtScreenPosition(Vector2 screenPos, float scrollOffset)
    {
        // Checking if the mouse exceeded the borders
        int iconSelected = -1;

        Vector3 mousePos = screenPos;

        if (mousePos.x > m_inventoryStartPosition.x - SCALED_BOX_SEPARATION / 2 && mousePos.y > (m_inventoryStartPosition.y - SCALED_BOX_SEPARATION / 2))
        {
            int horizontal = (int)((mousePos.x - m_inventoryStartPosition.x + SCALED_BOX_SEPARATION / 2) / SCALED_BOX_SEPARATION);
            int vertical = (int)((mousePos.y - m_inventoryStartPosition.y + SCALED_BOX_SEPARATION / 2 + scrollOffset) / SCALED_BOX_SEPARATION);

            iconSelected = horizontal + vertical * m_numColumns;

            if (iconSelected >= IconList.Count)
                iconSelected = -1;
        }

        return iconSelected;
    }

    /// <summary>
    /// Clears the page and the placeholder, then gives each item that has a template and passes the
    /// filter the next free cell, so filtered-out items leave no gaps.
    /// </summary>
    internal void RefreshInventory(List<CItem> invList)
    {
        FILTER_TYPE inventFilter = m_inventFilter;
        int index = 0;

        m_iconManager.RefreshPage();

        if (m_backgroundIcon != null)
            m_backgroundIcon.Destroy();

        for (int i = 0; i < invList.Count; i++)
        {
            System.DateTime dt = System.DateTime.Now;
            
            CItem currentItem = invList[i];
            if(currentItem.m_itemTemplate == null)
                continue;

            CInventory.EQUIP_SLOT slot = currentItem.m_itemTemplate.m_EquipSlot;

            bool validItem = false;

            switch (inventFilter)
            {
                case FILTER_TYPE.NONE:
                    validItem = true;
                    break;

                case FILTER_TYPE.WEAPONS:
                    if (slot == CInventory.EQUIP_SLOT.SLOT_OFFHAND || slot == CInventory.EQUIP_SLOT.SLOT_WEAPON)
                        validItem = true;
                    break;

                case FILTER_TYPE.ARMOUR:
                    if (slot == CInventory.EQUIP_SLOT.SLOT_LEGS ||
                        slot == CInventory.EQUIP_SLOT.SLOT_TORSO ||
                        slot == CInventory.EQUIP_SLOT.SLOT_HEAD ||
                        slot == CInventory.EQUIP_SLOT.SLOT_FEET ||
                        slot == CInventory.EQUIP_SLOT.SLOT_HANDS)
                        validItem = true;
                    break;

                case FILTER_TYPE.OTHER:
                    // Relies on the slot enum order: every slot from SLOT_OTHER1Start upward
                    // counts, plus SLOT_UNEQUIPABLE.
                    if (slot >= CInventory.EQUIP_SLOT.SLOT_OTHER1Start ||
                        slot == CInventory.EQUIP_SLOT.SLOT_UNEQUIPABLE)
                        validItem = true;
                    break;
            }

            if (validItem)
            {

                CIcon newIcon = m_iconManager.AddIcon(currentItem.m_itemTemplate.getIconImage(m_inventoryGender), "inv_rightboxiconbg", index, currentItem.m_number, currentItem.m_ServerInventoryID, ICON_TYPE.INVENTORY, BOX_SIZE * CController.m_uiScaling, true, currentItem.IsFavourite, "favourite_overlay");
                newIcon.setDepth(m_depth);
                newIcon.setPosition(GetPositionForIconIndex(index));

                index++;

                // Cells are placed in index order, so the last one placed has the largest y.
                m_lowestYPosition = newIcon.GetPosition().y;

            }
        }


        int signed_index = index;

        // Pads with empty boxes until there are at least m_minRows full rows and the last row is
        // complete. With 3 columns and 4 minimum rows, 7 items pad to 12 cells and 14 items pad to
        // 15.
        while( (index < m_minRows * m_numColumns) || (index % m_numColumns != 0) )
        {
            // Background boxes are numbered from 0, counting only the padding.
            CIconBackground newIconBg = m_iconManager.AddBackgroundIcon(index-signed_index, BOX_SIZE * CController.m_uiScaling, true);
            newIconBg.setPosition(GetPositionForIconIndex(index));

            index++;

            m_lowestYPosition = newIconBg.GetPosition().y;
        }

        // A UILabel child is placed 20 units past the last row. Screen.height / 2 minus that y
        // turns the downward grid y into the container's upward local y. The label is created once
        // and reused on later refreshes.
        m_lowestYPosition += 20;

        if (dummyObject == null)
        {
            dummyObject = new GameObject();
            UILabel dummyLabel = dummyObject.AddComponent<UILabel>();

            dummyObject.transform.parent = m_container.transform;
            dummyObject.layer = m_container.layer;
        }

        dummyObject.transform.localScale = Vector3.one;
        dummyObject.transform.localPosition = new Vector3(200, Screen.height / 2 - m_lowestYPosition, 0);

    }

    internal void RefreshIcon(string filename, int index, int number, int server_id, ICON_TYPE iconType, float iconsize, bool prescaled, bool isFavourite)
    {
        m_iconManager.RefreshIcon(filename, "inv_rightboxiconbg", index, number, server_id, iconType, iconsize, prescaled, isFavourite);
    }

    /// <summary>
    /// Example with start (130, y0), pitch 60 and 3 columns: index 7 is column 1, row 2, at (190,
    /// y0 + 120, -2).
    /// </summary>
    internal Vector3 GetPositionForIconIndex(int index)
    {
        return new Vector3(m_inventoryStartPosition.x + ((index % m_numColumns) * SCALED_BOX_SEPARATION), 
            m_inventoryStartPosition.y + ((index / m_numColumns) * SCALED_BOX_SEPARATION), -2.0f);
    }

    internal float GetLowestYPosition()
    {
        return m_lowestYPosition;
    }

    /// <summary>
    /// Matches against each icon's image object, not its root object.
    /// </summary>
    internal CIcon GetIconForGameObject(GameObject gameObject)
    {
        for (int i = 0; i < IconList.Count; i++)
        {
            if (IconList[i].m_ImageObject == gameObject)
            {
                return IconList[i];
            }
        }

        return null;
    }





}
