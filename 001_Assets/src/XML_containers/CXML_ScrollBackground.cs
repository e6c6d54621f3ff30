/*
 * Describes the background track of a table column's scroll bar: its texture path, element ID, end
 * padding, and a width read from the AT_WIDTH XML attribute. A table column reads that width to
 * reserve a strip beside its content. It calls SetUpAtlasInfo before building the track sprite,
 * which looks up the atlas by the texture's file name and applies capping one time.
 */
using System;
using System.Linq;
using UnityEngine;
namespace XML_containers
{
    internal class CXML_ScrollBackground
    {
        private string m_texture; // The texture to use
        private CController m_controller; // The xml overlay handler
        private CXML_AttributeHolder m_attributes;
        private float m_endPadding; // The amount to pad the bounds along the height
        private float m_width; // The width of the scroller
        private int m_id; // Id of the element
        private bool m_atlasSet = false;    // Has the atlas information been set

        internal CXML_ScrollBackground(CController controller, string imgName, int objectID, float endPadding)
        {
            m_controller = controller;
            m_texture = imgName;
            m_id = objectID;
            m_endPadding = endPadding;
            m_width = 0.0f;
            m_attributes = null;
        }
        CXML_AttributeHolder GetAttributes() { return m_attributes; }


        /// <summary>
        /// The width stays at 0 when the holder is null or lacks AT_WIDTH; a later holder that does
        /// have it overwrites the width.
        /// </summary>
        internal void SetAttributes(CXML_AttributeHolder newVal)
        {
            m_attributes = newVal;
            if (newVal != null)
            {
                CXML_Attributes attTemp = newVal.GetAttributeForType(CXML_Attributes.ATTRIBUTE_TYPE.AT_WIDTH);
                if (attTemp != null)
                {
                    m_width = attTemp.GetValue();
                }
            }
        }

        internal string TextureName { get { return m_texture; } }
        internal float GetWidth() { return m_width; }
        internal int GetID() { return m_id; }
        float GetEndPadding() { return m_endPadding; }

        /// <summary>
        /// Strips any folder prefix before the atlas lookup, e.g. "ui/bars/back" becomes "back",
        /// while SetUpAtlasWithCapping still gets the full path. The flag is set even when no atlas
        /// is found, so the lookup is never retried.
        /// </summary>
        internal void SetUpAtlasInfo(CXML_Container container)
        {
            if (m_atlasSet == true)
            {
                return;
            }
            string theTex = m_texture;
            if (theTex != null)
            {
                if (theTex.Contains("/"))
                {
                    theTex = theTex.Substring(theTex.LastIndexOf('/') + 1);
                }
            }
            UIAtlas theAtlas = container.GetAtlasForStrite(theTex);
            if (theAtlas != null)
            {
                CXML_Image.SetUpAtlasWithCapping(theAtlas, m_attributes, m_texture);
            }
            m_atlasSet = true;
        }
    }
}
