/*
 * Lays out one table row: it starts the row on a fresh line, splits the row's width among its
 * column children, prepares each column in turn on that shared line and shifts it right by the
 * scaled widths already placed, then opens a closing line below the tallest column. Column widths
 * come from each column's own width attribute, and columns without one share the remaining space
 * equally. Row height is worked out separately by GetHeightForRowIfSet, which must be called
 * before PrepareForDraw for the columns to receive it. Only children tagged as table columns take
 * part; other children are skipped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HTMLEngine;
using HTMLEngine.Core;
using UnityEngine;
using XML_containers;

namespace XML_containers
{
    //==============================================================================================================
    //==============================================================================================================
    /// <summary>
    /// Defines a table row
    /// </summary>
    //==============================================================================================================
    class CXML_TableRow : CI_XML_DrawableContentOwner
    {
        /// <summary>
        /// Row height in pixels from GetHeightForRowIfSet; while it stays 0, SetColWidths leaves
        /// column heights alone.
        /// </summary>
        private int m_intPixelHeight;

        internal CXML_TableRow(CI_XML_DrawableObject owner)
            : base(owner)
        { }

        ~CXML_TableRow()
        { }

        internal override XML_PageParser.PAGE_PARSER_TAGS TagType()
        {
            return XML_PageParser.PAGE_PARSER_TAGS.PPT_TABLE_ROW;
        }

        //----------------------------------------------------------------------------------------
        private int GetCols()
        {
            // Counts only children tagged as table columns, so other content in the row does not
            // change the result.
            int retVal = 0;

            for (int i = 0; i < m_contents.Count; i++)
            {
                //----------------------------------------------------------------------
                // Count the number of child TD's
                //----------------------------------------------------------------------
                if (m_contents[i].TagType() == XML_PageParser.PAGE_PARSER_TAGS.PPT_TABLE_COL)
                {
                    retVal++;
                }
            }

            return retVal;

        }

        //----------------------------------------------------------------------------------------
        private void GetColWidths(List<Vector2> widthVec, ref Vector2 areaDimensions)
        {

            // Collects an (index, width) pair for each column whose width is fixed; x holds the
            // column's position in m_contents, other children included, and y holds the width.
            for (int i = 0; i < m_contents.Count(); i++)
            {
                //----------------------------------------------------------------------
                // find those with set widths
                //----------------------------------------------------------------------
                if (m_contents[i].TagType() == XML_PageParser.PAGE_PARSER_TAGS.PPT_TABLE_COL)
                {
                    CXML_TableCol td = (CXML_TableCol)m_contents[i];
                    CXML_AttributeHolder holder = td.GetAttributes();

                    if (holder != null)
                    {

                        CXML_Attributes width = holder.GetAttributeForType(CXML_Attributes.ATTRIBUTE_TYPE.AT_WIDTH);
                        CXML_Attributes widthPC = holder.GetAttributeForType(CXML_Attributes.ATTRIBUTE_TYPE.AT_WIDTH_PERCENT);

                        // A pixel width wins over a percentage; with a 500-wide area, 20% gives
                        // 100. Columns with neither, or with a result of zero or less, are left
                        // out of the list.
                        float colWidth = -1;
                        if (width != null)
                        {
                            //----------------------------------------------------------------------
                            // set width in Pixels
                            //----------------------------------------------------------------------
                            colWidth = width.GetValue();
                        }
                        else if (widthPC != null)
                        {
                            //----------------------------------------------------------------------
                            // set width in % of available area
                            //----------------------------------------------------------------------
                            colWidth = areaDimensions.x * (widthPC.GetValue() / 100.0f);
                        }

                        if (colWidth > 0)
                        {
                            widthVec.Add(new Vector2(i, colWidth));
                        }
                    }


                }
            }
        }

        //----------------------------------------------------------------------------------------
        private int SetColWidths(float newWidth, List<Vector2> widthVec)
        {


            // Gives each column the width listed under its m_contents index in widthVec, found by
            // a linear search that stops at the first match, and newWidth otherwise; the return is
            // newWidth truncated to an int.
            for (int i = 0; i < m_contents.Count(); i++)
            {
                if (m_contents[i].TagType() == XML_PageParser.PAGE_PARSER_TAGS.PPT_TABLE_COL)
                {
                    CXML_TableCol td = (CXML_TableCol)m_contents[i];

                    bool foundWidth = false;
                    //----------------------------------------------------------------------
                    // Preset width?
                    //----------------------------------------------------------------------
                    for (int j = 0; j < widthVec.Count && !foundWidth; j++)
                    {
                        if (widthVec[j].x == i)
                        {
                            td.SetWidth(widthVec[j].y);
                            foundWidth = true;
                        }
                    }

                    //----------------------------------------------------------------------
                    // if no wdith set, set it based on available space
                    //----------------------------------------------------------------------
                    if (!foundWidth)
                    {
                        td.SetWidth(newWidth);
                    }
                }
            }

            return (int)newWidth;
        }

        //----------------------------------------------------------------------------------------
        private CI_XML_DrawableObject.SPACE_REMAINING_IN_LINE GetEndsLine()
        {
            // Always reports that a row fills its line.
            return CI_XML_DrawableObject.SPACE_REMAINING_IN_LINE.SRIL_FILLS_LINE;
        }


        //----------------------------------------------------------------------------------------
        internal override void PrepareForDraw(GameObject parentObject, int width, DeviceChunkLine currentLine, List<DeviceChunkLine> lineList)
        {

            // A row sits one level deeper than its owner; with no owner, the depth keeps its
            // previous value.
            if (m_owner != null)
            {
                m_currentDepth = m_owner.GetCurrentDepth() + 1;
            }

            SetUpGameObject(parentObject);

            TextAlign horiz = TextAlign.Left;
            VertAlign vert = VertAlign.Middle;

            GetAlignVals(horiz, vert, out horiz, out vert);

            float currentWidth = width;

            // The row's own width attribute, taken relative to the incoming width, replaces it
            // when present; otherwise the incoming width is used.
            if (m_attributes != null)
            {
                if (!m_attributes.GetWidthForBaseValue(width, out currentWidth))
                {
                    currentWidth = width;
                }
            }

            int intWidth = (int)currentWidth;

            //--------------------------------------------------------------
            // Set padding, allow space for border
            //--------------------------------------------------------------
            int leftPad;
            // SetUpPadding returns the width left after padding and border, and that narrower
            // width is what gets shared among the columns.
            intWidth = SetUpPadding(out leftPad, m_containerObject, intWidth);


            //--------------------------------------------------------------
            // FOR TABLES, EACH NEW ROW REQUIRES A NEW LINE
            //--------------------------------------------------------------
            if (currentLine == null || currentLine.Width > 0)
            {
                // A new line is opened only when there is none or the current one already holds
                // content, so an empty line left by the previous row is reused.
                currentLine = DeviceChunkCollection.SoftNewLine(currentLine, width, horiz, vert);
                lineList.Add(currentLine);
            }

            if (currentLine != null)
            {
                m_firstLineY = currentLine.Y;
            }

            // Sets every column's width, and its height when m_intPixelHeight is positive, before
            // any column is prepared below.
            SetColWidths(intWidth);
            //----------------------------------------------------------------

            float xAccum = 0;
            float largestYAdjust = 0.0f;

            // Every column starts from this Y, and the row's final height is measured from it.
            int originalY = currentLine.Y;

            //----------------------------------------------------------------
            // all the children will be columns
            //----------------------------------------------------------------
            for (int i = 0; i < m_contents.Count; i++)
            {
                CI_XML_DrawableObject child = m_contents[i];

                if (child.TagType() == XML_PageParser.PAGE_PARSER_TAGS.PPT_TABLE_COL)
                {
                    CXML_TableCol column = (CXML_TableCol)child;

                    // Each column gets the row's incoming width and the same current line, so the
                    // columns share one starting line and are separated only by the x shift below.
                    column.PrepareForDraw(m_containerObject, width, currentLine, lineList);

                    //----------------------------------------------------------------
                    // adjust the Y offset to match the longest
                    //----------------------------------------------------------------
                    if (lineList.Count > 0)
                    {
                        DeviceChunkLine line = lineList.Last();             
                        // Vertical reach of the newest line measured from the row's top; for
                        // example, originalY 100 and a last line at Y 160 with height 20 give 80.
                        float change = (line.Y + line.Height) - originalY;
                        if (change > largestYAdjust)
                        {
                            largestYAdjust = change;
                        }
                    }

                    GameObject columnGo = column.GetGameObject();
                    Vector3 localPos = columnGo.transform.localPosition;

                    //----------------------------------------------------------------
                    // position the column correctly within the row
                    //----------------------------------------------------------------
                    localPos.x += xAccum;
                    
                    // The column's recorded offset moves by the same amount in the opposite
                    // direction to its game object.
                    column.m_currentOffset.x -= xAccum;

                    columnGo.transform.localPosition = localPos;

                    // Widths are scaled by CController.m_uiScaling before accumulating; with
                    // widths 200 and 150 and a scaling of 1.5, the second column is shifted by
                    // 300.
                    xAccum += column.GetWidth() * CController.m_uiScaling;
                }
            }


            // The closing line is pinned below the tallest column, so the next content starts
            // under the whole row; with the numbers above, it sits at Y 180.
            currentLine = DeviceChunkCollection.SoftNewLine(currentLine, width, horiz, vert);

            currentLine.Y = (int)(originalY + largestYAdjust);
            lineList.Add(currentLine);


        }

        //----------------------------------------------------------------------------------------
        private void SetColWidths(float totalWidth)
        {
            // Columns whose attributes yield a width take it and reduce widthLeft; the rest share
            // what is left equally.
            List<CXML_TableCol> notForcedCols = new List<CXML_TableCol>();

            int numWidthsUnknown = 0;

            float widthLeft = totalWidth;

            //--------------------------------------------------------------------
            // Use forced widths if able
            //--------------------------------------------------------------------

            for (int i = 0; i < m_contents.Count; i++)
            {
                if (m_contents[i].TagType() == XML_PageParser.PAGE_PARSER_TAGS.PPT_TABLE_COL)
                {
                    CXML_TableCol column = (CXML_TableCol)m_contents[i];

                    // A stored row height is pushed to every column so all cells in the row have
                    // the same height.
                    if (m_intPixelHeight > 0)
                    {
                        column.SetHeight(m_intPixelHeight);
                    }

                    CXML_AttributeHolder attributes = column.GetAttributes();

                    float newWidth = totalWidth;
                    // The starting value of newWidth is always replaced through out; when no width
                    // is found, the column is counted as unforced.
                    if (attributes != null && attributes.GetWidthForBaseValue(totalWidth, out newWidth))
                    {
                        widthLeft -= newWidth;
                        column.SetWidth(newWidth);
                    }
                    else
                    {
                        numWidthsUnknown++;
                        notForcedCols.Add(column);
                    }
                }
            }

            //--------------------------------------------------------------------
            // Split the remaining space between the rest of the columns
            //--------------------------------------------------------------------
            float remaining = widthLeft / numWidthsUnknown;

            // With a total of 600, one column fixed at 200 and two unforced, each of the two gets
            // 200. When every column is fixed, numWidthsUnknown is 0 and this loop has no column
            // to assign.
            for (int i = 0; i < notForcedCols.Count; i++)
            {
                CXML_TableCol column = notForcedCols[i];

                column.SetWidth(remaining);
            }
        }

        //----------------------------------------------------------------------------------------
        internal float GetHeightForRowIfSet(float tableHeight)
        {
            // A height attribute on the row itself, taken relative to the table height, decides
            // the row height directly.
            CXML_AttributeHolder attributes = GetAttributes();

            float height = tableHeight;
            if (attributes != null && attributes.GetHeightForBaseValue(tableHeight, out height))
            {
                m_intPixelHeight = (int)height;
            }
            else
            {
                // Without one, the row takes the largest height that any column's own attribute
                // gives, starting from the value m_intPixelHeight already holds.
                height = 0;
                for (int i = 0; i < m_contents.Count; i++)
                {
                    if (m_contents[i].TagType() == XML_PageParser.PAGE_PARSER_TAGS.PPT_TABLE_COL)
                    {
                        CXML_TableCol column = (CXML_TableCol)m_contents[i];

                        CXML_AttributeHolder colAttributes = column.GetAttributes();

                        float newHeight = tableHeight;

                        if (colAttributes != null && colAttributes.GetHeightForBaseValue(tableHeight, out newHeight))
                        {
                            if (newHeight > m_intPixelHeight)
                            {
                                m_intPixelHeight = (int)newHeight;
                            }
                        }
                    }
                }
            }

            // The result is the stored pixel height, so a fractional height such as 45.7 comes
            // back as 45.
            return m_intPixelHeight;
        }


        internal override bool RequiresNewLine()
        {
            // Each row asks for a line of its own.
            return true;
        }
    }
    //==============================================================================================================
}
//==============================================================================================================
