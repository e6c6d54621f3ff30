/*
 * Lays out a table as a block that fills its line. It sizes itself from its width and height
 * attributes, shares the table height among its row children, and has each row prepare its own
 * lines inside the table's container object. Rows that set a height keep it, and the rest split
 * what is left equally; children that are not rows are skipped in both passes. A closing soft new
 * line makes following content start below the table.
 */
using HTMLEngine.Core;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace XML_containers
{
    internal class CXML_Table : CI_XML_DrawableContentOwner
    {
        internal CXML_Table(CI_XML_DrawableObject owner) : base(owner) { }
        ~CXML_Table() { }

        internal override XML_PageParser.PAGE_PARSER_TAGS TagType() { return XML_PageParser.PAGE_PARSER_TAGS.PPT_TABLE; }
        CI_XML_DrawableObject.SPACE_REMAINING_IN_LINE GetEndsLine() { return CI_XML_DrawableObject.SPACE_REMAINING_IN_LINE.SRIL_FILLS_LINE; }
        bool RequiresNewLine() { return true; }
        internal virtual float GetStartLineHeight() { return 0.0f; }

        internal override void PrepareForDraw(GameObject parentObject, int width, DeviceChunkLine currentLine, List<DeviceChunkLine> lineList)
        {
            if(m_owner != null)
            {
                // Takes one level deeper than its owner's current depth before the game object is
                // built.
                m_currentDepth = m_owner.GetCurrentDepth() + 1;
            }
            SetUpGameObject(parentObject);
            TextAlign xAlign = TextAlign.Left;
            VertAlign yAlign = VertAlign.Middle;
            // Left and middle are defaults, replaced by any alignment the table's attributes give.
            GetAlignVals(xAlign, yAlign, out xAlign, out yAlign);
            float attWidth = width;
            if(m_attributes != null)
            {
                // The width attribute is resolved against the available width; if it does not
                // resolve, the table takes the whole width.
                if(!m_attributes.GetWidthForBaseValue(width, out attWidth))
                {
                    attWidth = width;
                }
            }
            int usedWidth = (int)attWidth;

            // With no attributes the table height is CXML_Container.UI_HEIGHT; with attributes but
            // no resolvable height it is 0. m_height is recorded only when a height does resolve.
            float height = CXML_Container.UI_HEIGHT;
            if(m_attributes != null)
            {
                if(!m_attributes.GetHeightForBaseValue(height, out height))
                {
                    height = 0;
                }
                else
                {
                    m_height = (int)height;
                }
            }

            int tableHeight = (int)height; // The total height for the table
            // get the heights for each row in the table
            SetRowHeights(tableHeight);
            int paddingWidth = 0;
            // Padding is taken off the width that the rows receive.
            usedWidth = SetUpPadding(out paddingWidth, m_containerObject, usedWidth);
            // A fresh line is started unless the current line exists and is still empty, so the
            // table never shares a line with earlier content.
            if (currentLine == null || currentLine.Width > 0)
            {
                currentLine = DeviceChunkCollection.SoftNewLine(currentLine, width, xAlign, yAlign);
                lineList.Add(currentLine);
            }
            if(currentLine != null)
            {
                m_firstLineY = currentLine.Y;
            }
            for (int i = 0; i < m_contents.Count; i++)
            {
                CI_XML_DrawableObject drawable = m_contents[i];
                if (drawable.TagType() == XML_PageParser.PAGE_PARSER_TAGS.PPT_TABLE_ROW)
                {
                    CXML_TableRow theCol = (CXML_TableRow)drawable;
                    // Each row starts on the last line the previous row produced, which stacks the
                    // rows vertically.
                    theCol.PrepareForDraw(m_containerObject, usedWidth, currentLine, lineList);
                    if (lineList.Count > 0)
                    {
                        currentLine = lineList.Last();
                    }
                }
            }
            currentLine = DeviceChunkCollection.SoftNewLine(currentLine, width, xAlign, yAlign);
            lineList.Add(currentLine);
        }

        /// <summary>
        /// Example: a total of 300 with one row set to 100 and two unset rows leaves 200, so each
        /// unset row gets 100; three unset rows would get 200/3, truncated to 66. If every row is
        /// set, the quotient is never used. If the set rows exceed the total, the remainder and the
        /// share go negative.
        /// </summary>
        private void SetRowHeights(float totalTableHeight)
        {
            List<CXML_TableRow> variableHeights = new List<CXML_TableRow>();
            int numVariableHeights = 0;
            float remainingHeight = totalTableHeight;
            for (int i = 0; i < m_contents.Count; i++)
            {
                if(m_contents[i].TagType() == XML_PageParser.PAGE_PARSER_TAGS.PPT_TABLE_ROW)
                {
                    CXML_TableRow theRow = (CXML_TableRow)m_contents[i];
                    float rowHeight = theRow.GetHeightForRowIfSet(totalTableHeight);
                    // A row height of exactly 0 means the row did not set one, so it joins the
                    // rows that share the remainder.
                    if(rowHeight != 0.0f)
                    {
                        remainingHeight -= rowHeight;
                        theRow.SetHeight((int)rowHeight);
                    }
                    else
                    {
                        numVariableHeights++;
                        variableHeights.Add(theRow);
                    }
                }
            }
            float perRowHeight = remainingHeight / numVariableHeights;
            for(int i = 0; i < variableHeights.Count; i++)
            {
                CXML_TableRow theRow = variableHeights[i];
                theRow.SetHeight((int)perRowHeight);
            }
        }

    }
}
