/*
 * Stores the typed attributes of a drawable XML element and derives layout and font values from
 * them. Each attribute is a type tag with an integer and a string value. A holder keeps at most
 * one attribute per type, because AddAttribute replaces an existing entry of the same type instead
 * of adding a second one. A child holder takes the inheritable attributes it does not already have
 * from its parent. BuildAttributes resolves the font from the parent or the container default and
 * then from any face or size overrides. Width and height helpers turn absolute or percentage
 * attributes into pixel values against a base size.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace XML_containers
{
    /// <summary>
    /// Data storage class for an CI_XML_DrawableObject Attribute, e.g. a window width.
    /// </summary>
    class CXML_Attributes
    {
        private ATTRIBUTE_TYPE m_attributeType;
        private int m_value;
        private string m_valueStr;

        internal CXML_Attributes( ATTRIBUTE_TYPE attributeType, int value, string valueStr )
        {
            m_attributeType = attributeType;
            m_value = value;
            m_valueStr = valueStr;
        }

        /// <summary>
        /// Declared with new, so it hides object.GetType and returns the attribute's tag instead of
        /// the runtime type.
        /// </summary>
        internal new ATTRIBUTE_TYPE GetType()
        {
            return m_attributeType;
        }

        internal int GetValue()
        {
            return m_value;
        }

        internal string GetStringValue()
        {
            return m_valueStr;
        }

        internal static bool CanInheritType( ATTRIBUTE_TYPE attributeType )
        {
            // Only colour, size, justification and font type pass to children; widths, heights,
            // padding, caps and vertical alignment stay on the element that declares them.
            bool retVal = false;

            switch( attributeType )
            {
                case ATTRIBUTE_TYPE.AT_COLOR:
                case ATTRIBUTE_TYPE.AT_SIZE:
                case ATTRIBUTE_TYPE.AT_JUSTIFY:
                case ATTRIBUTE_TYPE.AT_FONT_TYPE:
                    retVal = true;
                    break;
            }

            return retVal;
        }

        internal enum ATTRIBUTE_TYPE
        {
            AT_HEIGHT,
            AT_HEIGHT_PERCENT,
            AT_WIDTH,
            AT_WIDTH_PERCENT,
            AT_COLOR,
            AT_SIZE,
            AT_JUSTIFY,
            AT_FONT_TYPE,
            AT_PADDING,

            AT_CAPPING,
            AT_CAP_LEFT,
            AT_CAP_RIGHT,
            AT_CAP_TOP,
            AT_CAP_BOTTOM,

            AT_VERTICAL_ALIGN,

            AT_CAPPING_FULL,
            AT_CAP_LEFT_FULL,
            AT_CAP_RIGHT_FULL,
            AT_CAP_TOP_FULL,
            AT_CAP_BOTTOM_FULL,
        }
    }

    class CXML_AttributeHolder
    {
        private HTMLEngine.HtFont m_font;

        private List<CXML_Attributes> m_attributes = new List<CXML_Attributes>();

        internal CXML_AttributeHolder()
        {
        }

        internal HTMLEngine.HtFont GetFont()
        {
            return m_font;
        }

        internal void Destroy()
        {
            if( m_font != null )
            {
                m_font = null;
            }

            m_attributes.Clear();
        }

        ~CXML_AttributeHolder()
        {
            m_attributes.Clear();
        }

        /// <summary>
        /// Attributes the child already has win over the parent's, so this should run after the
        /// child's own attributes are added. The font, however, is always replaced by the parent's.
        /// </summary>
        internal void InheritParentsAttributes( CXML_AttributeHolder parentsAttributes )
        {
            for( int i = 0; i < parentsAttributes.m_attributes.Count; ++i )
            {
                CXML_Attributes attribute = parentsAttributes.m_attributes[i];
                CXML_Attributes.ATTRIBUTE_TYPE attrType = attribute.GetType();
                if( CXML_Attributes.CanInheritType( attrType ) )
                {
                    CXML_Attributes child = GetAttributeForType( attrType );
                    if( child == null )
                    {
                        AddAttribute( attribute.GetType(), attribute.GetValue(), attribute.GetStringValue() );
                    }
                }
            }

            m_font = parentsAttributes.GetFont();
        }

        internal void AddAttribute( CXML_Attributes.ATTRIBUTE_TYPE attributeType, int value, string valueStr )
        {
            bool found = false;
            CXML_Attributes newAttribute = null;

            // Replacing an entry of the same type in place keeps the list at one entry per type,
            // which GetAttributeForType relies on when it returns the first match.
            for( int i = 0; i < m_attributes.Count() && !found; ++i )
            {
                CXML_Attributes attr = m_attributes[i];

                if( attr.GetType() == attributeType )
                {
                    newAttribute = new CXML_Attributes( attributeType, value, valueStr );
                    m_attributes[i] = newAttribute;

                    attr = null;
                    found = true;
                }
            }

            if( !found )
            {
                newAttribute = new CXML_Attributes( attributeType, value, valueStr );
                m_attributes.Add( newAttribute );
            }
        }

        internal void DestroyAttributeForType( CXML_Attributes.ATTRIBUTE_TYPE attributeType )
        {
            // Iterating backward lets RemoveAt delete entries without skipping the element that
            // shifts into the freed slot.
            for( int i = m_attributes.Count() - 1; i >= 0; --i )
            {
                CXML_Attributes attr = m_attributes[i];

                if( attr.GetType() == attributeType )
                {
                    m_attributes[i] = null;
                    m_attributes.RemoveAt( i );
                }
            }
        }

        internal CXML_Attributes GetAttributeForType( CXML_Attributes.ATTRIBUTE_TYPE attributeType )
        {
            for( int i = 0; i < m_attributes.Count(); ++i )
            {
                CXML_Attributes attr = m_attributes[i];

                if( attr.GetType() == attributeType )
                {
                    return attr;
                }
            }

            return null;
        }

        internal bool GetWidthForBaseValue
        (
            float baseWidth,
            out float finalWidth
        )
        {
            finalWidth = baseWidth;

            bool usesBaseWidth = false;

            CXML_Attributes wVal = GetAttributeForType( CXML_Attributes.ATTRIBUTE_TYPE.AT_WIDTH );
            CXML_Attributes wPerVal = GetAttributeForType( CXML_Attributes.ATTRIBUTE_TYPE.AT_WIDTH_PERCENT );

            // An absolute width takes priority over a percentage. For example, with a base of 800
            // and only AT_WIDTH_PERCENT 25, the result is 200. When neither attribute exists the
            // method returns false and finalWidth stays equal to the base.
            if( wVal != null )
            {
                finalWidth = wVal.GetValue();
                usesBaseWidth = true;
            }
            else if( wPerVal != null )
            {
                finalWidth = ( baseWidth * ( wPerVal.GetValue() / 100f ) );
                usesBaseWidth = true;
            }

            return usesBaseWidth;
        }

        internal bool GetHeightForBaseValue
        (
            float baseHeight,
            out float finalHeight
        )
        {
            finalHeight = baseHeight;

            bool usesBaseHeight = false;

            CXML_Attributes hVal = GetAttributeForType( CXML_Attributes.ATTRIBUTE_TYPE.AT_HEIGHT );
            CXML_Attributes hPerVal = GetAttributeForType( CXML_Attributes.ATTRIBUTE_TYPE.AT_HEIGHT_PERCENT );

            // Same rules as for width: an absolute AT_HEIGHT wins, then a percentage of the base;
            // otherwise the method returns false and the base is kept.
            if( hVal != null )
            {
                finalHeight = hVal.GetValue();
                usesBaseHeight = true;
            }
            else if( hPerVal != null )
            {
                finalHeight = ( baseHeight * ( hPerVal.GetValue() / 100f ) );
                usesBaseHeight = true;
            }

            return usesBaseHeight;
        }

        internal int GetNumAttributes()
        {
            return m_attributes.Count;
        }

        internal void BuildAttributes
        (
            CXML_AttributeHolder parentAttributes,
            CXML_Container container
        )
        {
            // The parent's font is used first and the container's DefaultFont is the fallback, so
            // container must be non-null whenever there is no parent font. m_font must be non-null
            // after this step for the reads below.
            if( parentAttributes != null )
            {
                m_font = parentAttributes.m_font;
            }

            if( m_font == null )
            {
                m_font = container.DefaultFont;
            }

            string fontFace = m_font.Face;
            int fontSize = m_font.Size;
            bool isBold = m_font.Bold;
            bool isItalic = m_font.Italic;

            bool fontVarsChanged = false;

            CXML_Attributes fTypeValue = GetAttributeForType( CXML_Attributes.ATTRIBUTE_TYPE.AT_FONT_TYPE );
            CXML_Attributes fSizeValue = GetAttributeForType( CXML_Attributes.ATTRIBUTE_TYPE.AT_SIZE );

            if( fTypeValue != null )
            {
                fontFace = fTypeValue.GetStringValue();
                fontVarsChanged = true;
            }

            if( fSizeValue != null )
            {
                fontSize = fSizeValue.GetValue();
                fontVarsChanged = true;
            }

            // Only face and size can be overridden; bold and italic are carried from the current
            // font. If the container finds no matching font, the inherited font is kept.
            if( fontVarsChanged )
            {
                HTMLEngine.HtFont tmpFont = container.GetFontForVals( fontFace, fontSize, isBold, isItalic );
                if( tmpFont != null )
                {
                    m_font = tmpFont;
                }
            }
        }
    }
}
