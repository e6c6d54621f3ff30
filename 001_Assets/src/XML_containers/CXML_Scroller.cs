/*
 * Describes the draggable thumb of a table column's scroll bar: its texture path, element ID, and
 * a width taken from the AT_WIDTH attribute. The column sizes the thumb sprite with that width and
 * calls SetUpAtlasInfo before building it. Destroy releases the attribute holder.
 */
using System;
using System.Linq;
using UnityEngine;
namespace XML_containers
{
    class CXML_Scroller
    {
        private string m_texture; // The texture to use
        private CController m_controller; // The xml overlay handler
        private CXML_AttributeHolder m_attributes;
        private float m_width; // The width of the scroller
        private int m_id; // Id of the element
        private bool m_atlasSet = false;    // Has the atlas information been set

        internal CXML_Scroller(CController controller, string imgName, int objectID)
        {
            m_controller = controller;
            m_texture = imgName;
            m_attributes = null;
            m_id = objectID;
            m_width = 0.0f;
        }

        internal string GetTexture() { return m_texture; }
        CXML_AttributeHolder GetAttributes() { return m_attributes; }

        /// <summary>
        /// Destroys the attribute holder and drops the reference, so a second call does nothing.
        /// </summary>
        internal void Destroy()
        {
            if(m_attributes != null)
            {
                m_attributes.Destroy();
                m_attributes = null;
            }
        }

        /// <summary>
        /// The width keeps its previous value, 0 from construction, when the holder is null or has
        /// no AT_WIDTH attribute.
        /// </summary>
        internal void SetAttributes(CXML_AttributeHolder newVal)
        {
            m_attributes = newVal;
            if(newVal != null)
            {
                CXML_Attributes attTemp = newVal.GetAttributeForType(CXML_Attributes.ATTRIBUTE_TYPE.AT_WIDTH);
                if(attTemp != null)
                {
                    m_width = attTemp.GetValue();
                }
            }
        }

        internal float GetWidth() { return m_width; }
        internal int GetID() { return m_id; }

        /// <summary>
        /// Runs once per instance. The atlas is found by the part of the path after the last '/',
        /// so "hud/thumb" gives "thumb", and capping is applied with the full path. The flag is set
        /// whether or not an atlas was found.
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
            if(theAtlas != null)
            {
                CXML_Image.SetUpAtlasWithCapping(theAtlas, m_attributes,m_texture);
            }
            m_atlasSet = true;
        }
    }
}
