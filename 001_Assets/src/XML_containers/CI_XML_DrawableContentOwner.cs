/*
 * Lays out a container element that owns an ordered list of child drawables. The work runs in a
 * fixed order. PrepareForDraw sets depth and alignment, creates the container GameObject, works
 * out a width from the width attributes minus padding, and passes that width and the newest line
 * to each child in turn. FinaliseClips then pushes the accumulated offset down the same tree. Drag
 * callbacks registered by clips climb the owner chain until they reach an owner flagged as a drag
 * owner. The child list, the two GameObjects and the padding flag are shared by these passes and
 * are released by Destroy.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using HTMLEngine.Core;

namespace XML_containers
{
    internal class CI_XML_DrawableContentOwner
        : CI_XML_DrawableObject
    {
        internal CI_XML_DrawableContentOwner
        (
            CI_XML_DrawableObject owner
        ) : base( owner )
        {
        }

        protected GameObject m_containerObject;
        protected GameObject m_contentsObject;
        protected bool m_paddingApplied;

        protected List<CI_XML_DrawableObject> m_contents = new List<CI_XML_DrawableObject>();

        internal Vector2 m_currentOffset = new Vector2( 0, 0 );

        internal Vector2 GetOffset()
        {
            // The cast requires any owner to be a content owner itself; a null owner ends the
            // recursion, so the result is the sum of m_currentOffset over this object and every
            // ancestor.
            CI_XML_DrawableContentOwner owner = (CI_XML_DrawableContentOwner)m_owner;

            if( owner != null )
            {
                return owner.GetOffset() + m_currentOffset;
            }
            return m_currentOffset;
        }

        protected List<DraggedClipRange> m_dragFunctions;

        //if this is true it is an owner which needs to provide scroll information from its clips. The drag goes up from the clip.
        protected bool m_dragOwner = false;

        internal override void RegisterClipDragFuction( DraggedClipRange newFunc )
        {

            // A drag owner keeps the callback. Any other object forwards it upward, and if no
            // ancestor is a drag owner the callback is dropped at the root.
            if( m_dragOwner )
            {
                if( m_dragFunctions == null )
                {
                    m_dragFunctions = new List<DraggedClipRange>();
                }
                m_dragFunctions.Add( newFunc );
            }
            else if( m_owner != null )
            {
                m_owner.RegisterClipDragFuction( newFunc );
            }
        }

        internal override void RegisterClipDragFuction( List<DraggedClipRange> newFuncs )
        {
            if( m_dragOwner )
            {
                if( m_dragFunctions == null )
                {
                    m_dragFunctions = new List<DraggedClipRange>();
                }
                m_dragFunctions.AddRange( newFuncs );
            }
            else if( m_owner != null )
            {
                m_owner.RegisterClipDragFuction( newFuncs );
            }
        }

        internal override GameObject GetGameObject()
        {
            return m_containerObject;
        }

        internal override GameObject GetContentObject()
        {
            // The contents object is created lazily, only once the container exists. It sits at
            // the container's origin, and its scale makes everything drawn inside follow
            // CController.m_uiScaling on x and y.
            if( m_contentsObject == null && m_containerObject != null )
            {
                GameObject contentsObject = new GameObject();
                if( m_containerObject != null )
                {
                    contentsObject.transform.parent = m_containerObject.transform;
                }

                contentsObject.transform.localScale = new Vector3( CController.m_uiScaling, CController.m_uiScaling, 1 );
                contentsObject.transform.localPosition = new Vector3( 0, 0, 0 );

                contentsObject.name = ToString() + "_Draw";

                m_contentsObject = contentsObject;
            }
            return m_contentsObject;
        }

        internal override void Destroy()
        {
            // Children are destroyed first, so each one releases its own state before this owner
            // clears its list and references.
            for( int i = 0; i < m_contents.Count; ++i )
            {
                m_contents[i].Destroy();
            }
            m_contents.Clear();

            if( m_dragFunctions != null )
            {
                m_dragFunctions.Clear();
                m_dragFunctions = null;
            }

            m_containerObject = null;
            m_contentsObject = null;

            base.Destroy();
        }

        internal override CI_XML_DrawableObject GetTopOpenContainer()
        {
            // The search follows only the last child. For example, if this object's last child is
            // open and that child's last child is also open, the deepest of them is returned; if
            // the last child is closed, this object is returned.
            CI_XML_DrawableObject retVal = this; //if no others are open then its always room to add it.
            int count = m_contents.Count;

            if( count > 0 )
            {
                CI_XML_DrawableObject topObject = m_contents[count - 1];

                if( topObject != null && topObject.IsOpen() )
                {
                    topObject = topObject.GetTopOpenContainer();
                    retVal = topObject;
                }
            }
            return retVal;
        }

        internal virtual void SetUpGameObject( GameObject parentObject )
        {
            // The container is created once; repeated calls keep the first object and ignore the
            // new parent.
            if( m_containerObject == null )
            {
                GameObject containerObject = new GameObject();
                if( parentObject != null )
                {
                    containerObject.transform.parent = parentObject.transform;
                }

                containerObject.transform.localScale = new Vector3( 1, 1, 1 );
                // Only z is set from ContainerZOffset; x and y start at zero and may later be
                // shifted by SetUpPadding.
                containerObject.transform.localPosition = new Vector3( 0, 0, ContainerZOffset );

                containerObject.name = ToString();

                m_containerObject = containerObject;
            }
        }

        internal override List<CI_XML_DrawableObject> GetContents()
        {
            return m_contents;
        }

        internal override void SetUpDragInfo()
        {
            for( int i = 0; i < m_contents.Count; ++i )
            {
                CI_XML_DrawableObject currentItem = m_contents[i];
                currentItem.SetUpDragInfo();
            }
        }

        internal override void PrepareForDraw
        (
            GameObject parentObject,
            int width,
            DeviceChunkLine currentLine,
            List<DeviceChunkLine> lineList )
        {
            // Depth is one more than the owner's current depth; an object with no owner keeps
            // whatever depth it already had.
            if( m_owner != null )
            {
                m_currentDepth = m_owner.GetCurrentDepth() + 1;
            }

            TextAlign align = TextAlign.Left;
            VertAlign valign = VertAlign.Middle;

            // Left and Middle are the defaults; AT_JUSTIFY and AT_VERTICAL_ALIGN attributes on
            // this object override them.
            GetAlignVals( align, valign, out align, out valign );

            SetUpGameObject( parentObject );

            // When the caller passes no line, layout continues from the most recent line in the
            // shared list.
            if( currentLine == null && lineList.Count > 0 )
            {
                currentLine = lineList.Last();
            }

            float fWidth = width;

            // Example: a width of 400 with AT_WIDTH_PERCENT 50 gives 200, while an absolute
            // AT_WIDTH takes precedence over the percentage.
            if( m_attributes != null && !m_attributes.GetWidthForBaseValue( width, out fWidth ) )
            {
                fWidth = width; //if the window does not have a specified size the content should use the full length.
            }

            int intWidth = (int)fWidth;

            int wVal = 0;
            // Padding is taken off both sides, so a width of 200 with padding 10 leaves 180 for
            // the children.
            intWidth = SetUpPadding( out wVal, m_containerObject, intWidth );

            if( currentLine != null )
            {
                m_firstLineY = currentLine.Y;
            }


            // Children are laid out in list order, and each one starts from whichever line the
            // previous child left last in lineList.
            for( int i = 0; i < m_contents.Count; ++i )
            {
                CI_XML_DrawableObject dObject = m_contents[i];
                dObject.PrepareForDraw( m_containerObject, intWidth, currentLine, lineList );
                if( lineList.Count > 0 )
                {
                    currentLine = lineList.Last();
                }
            }

            // After the children are placed, a soft new line at the padded width and with this
            // object's alignment ends the block, so later content starts below it.
            if( RequiresNewLine() && lineList.Count > 0 )
            {
                currentLine = lineList.Last();
                currentLine = DeviceChunkCollection.SoftNewLine( currentLine, intWidth, align, valign );
                lineList.Add( currentLine );
            }
        }

        internal override void FinaliseClips( Vector2 parentOffset )
        {
            // Each child gets the sum of the parent offset and this object's own offset, so
            // offsets accumulate down the tree in the same way GetOffset sums them upward.
            Vector2 mPlusp = parentOffset + m_currentOffset;

            for( int i = 0; i < m_contents.Count; ++i )
            {
                CI_XML_DrawableObject dObject = m_contents[i];
                dObject.FinaliseClips( mPlusp );
            }
        }

        /// <summary>
        /// Sets up padding, returns back an updated intWidth value (if padding is set will be intWidth - (padding * 2) )
        /// </summary>
        internal int SetUpPadding
        (
            out int padVal,
            GameObject objectToMove,
            int intWidth
        )
        {
            // With no attributes, or no padding attribute, padVal stays 0 and the width is
            // returned unchanged.
            padVal = 0;

            if( m_attributes != null )
            {
                CXML_Attributes pVal = m_attributes.GetAttributeForType( CXML_Attributes.ATTRIBUTE_TYPE.AT_PADDING );

                if( pVal != null )
                {
                    padVal = pVal.GetValue();
                    // The width is reduced on every call, but the flag below means the object is
                    // moved only once. For example, padding 8 on a width of 300 returns 284 each
                    // time and shifts the object by +8 on x and -8 on y once; objectToMove must be
                    // non-null whenever padding is set.
                    intWidth -= 2 * padVal;

                    if( !m_paddingApplied )
                    {
                        Vector3 vPos = objectToMove.transform.localPosition;
                        vPos.x += padVal;
                        vPos.y -= padVal;
                        objectToMove.transform.localPosition = vPos;
                    }

                    m_paddingApplied = true;
                }
            }

            return intWidth;
        }

        internal void GetAlignVals
        (
            TextAlign currentAlign,
            VertAlign currentValign,
            out TextAlign align,
            out VertAlign valign
        )
        {
            align = currentAlign;
            valign = currentValign;

            if( m_attributes != null )
            {
                CXML_Attributes aVal = m_attributes.GetAttributeForType( CXML_Attributes.ATTRIBUTE_TYPE.AT_JUSTIFY );
                CXML_Attributes vAlignVal = m_attributes.GetAttributeForType( CXML_Attributes.ATTRIBUTE_TYPE.AT_VERTICAL_ALIGN );
                if( aVal != null )
                {
                    // The stored integer is cast straight to the enum, so it has to hold a valid
                    // TextAlign or VertAlign value.
                    align = (TextAlign)aVal.GetValue();
                }

                if( vAlignVal != null )
                {
                    valign = (VertAlign)vAlignVal.GetValue();
                }
            }
        }
    }
}
