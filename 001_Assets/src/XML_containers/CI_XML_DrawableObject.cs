/*
 * Defines the base node of a drawable tree built from parsed XML pages. Each node keeps its owner,
 * its attributes, an open flag, its depth, its height and line-fitting values. Subclasses override
 * the virtual members, whose defaults return this node, null or empty results. Height falls back
 * to the owner's height when unset, and depth is worked out in PrepareForDraw from the owner's
 * depth.
 */
using UnityEngine;
using HTMLEngine.Core;
using System.Collections.Generic;

namespace XML_containers {
    internal class CI_XML_DrawableObject {
        protected CI_XML_DrawableObject m_owner;
        internal static float ContainerZOffset = -1f;
        protected CXML_AttributeHolder m_attributes;

        /// <summary>
        /// Depth in the tree; 1 until PrepareForDraw sets it to the owner's depth plus one.
        /// </summary>
        protected int m_currentDepth = 1;

        protected bool m_open;
        /// <summary>
        /// Stays -1 until SetOwnerIndex assigns a value.
        /// </summary>
        protected int m_ownerIndex;

        protected float m_endLineHeight;
        protected float m_startLineHeight;

        protected float m_startLineWidth;

        protected SPACE_REMAINING_IN_LINE m_endsLine;

        /// <summary>
        /// Possible outcomes when fitting a piece into the space remaining on a line.
        /// </summary>
        internal enum SPACE_REMAINING_IN_LINE {
            SRIL_WILL_NOT_FIT,
            SRIL_SPACE_REMAINS,
            SRIL_FILLS_LINE,
            SRIL_FILLS_TO_NEXT_LINE,
        }

        /// <summary>
        /// Zero means the node has no height of its own, and GetHeight then asks the owner.
        /// </summary>
        protected int m_height;

        protected float m_firstLineY;

        internal CI_XML_DrawableObject(CI_XML_DrawableObject owner) {
            m_owner = owner;
            m_open = true;
            m_attributes = null;
            m_ownerIndex = -1;
            m_endLineHeight = 0;
            m_startLineHeight = 0;
            m_endsLine = SPACE_REMAINING_IN_LINE.SRIL_SPACE_REMAINS;
            m_startLineWidth = 0;
        }
        internal virtual void SetAttributes(CXML_AttributeHolder attributes) {
            if(m_attributes != null) {
                m_attributes = null;
            }
            m_attributes = attributes;
        }
        internal virtual CXML_AttributeHolder GetAttributes() {
            return m_attributes;
        }
        //thse are required to allow objects to check their owner classes
        internal virtual XML_PageParser.PAGE_PARSER_TAGS TagType() {
            return XML_PageParser.PAGE_PARSER_TAGS.PPT_NONE;
        }
        
        internal virtual void Close() {
            m_open = false;
        }

        internal virtual CI_XML_DrawableObject GetOwner() {
            return m_owner;    
        }

        internal virtual List<CI_XML_DrawableObject> GetContents() {
            return null;
        }

        internal float GetHeight() {
            // Walks up the owner chain until it finds a non-zero height; e.g. a node with 0 under
            // an owner with 0 under a root with 30 reports 30, and a root with 0 reports 0.
            if(m_height == 0 && m_owner != null) {
                return m_owner.GetHeight();
            }
            return m_height;
        }
        /// <summary>
        /// Returns only this node's own height, without the owner fallback.
        /// </summary>
        internal float GetSetHeight() {
            return m_height;
        }
        internal void SetHeight(int newVal) {
            m_height = newVal;
        }


        internal virtual int GetOwnerIndex() {
            return m_ownerIndex;
        }

        internal virtual void SetOwnerIndex(int newVal) {
            m_ownerIndex = newVal;
        }

        internal virtual CI_XML_DrawableObject GetTopOpenContainer() {
            return this;
        }

        internal virtual bool IsOpen() {
            return m_open;
        }

        internal virtual bool RequiresNewLine() {
            return false;
        }

        internal int GetCurrentDepth() {
            return m_currentDepth;
        }

        ~CI_XML_DrawableObject() {
            m_attributes = null;
        }

        /// <summary>
        /// Drops the owner link and destroys the attribute holder, so the node should not be used
        /// afterwards.
        /// </summary>
        internal virtual void Destroy() {
            m_owner = null;
            if(m_attributes != null) {
                m_attributes.Destroy();
                m_attributes = null;
            }
        }

        /// <summary>
        /// Owners must be prepared before their contents for the depth to come out right: root 1,
        /// child 2, grandchild 3.
        /// </summary>
        internal virtual void PrepareForDraw(GameObject parentProject, int width, DeviceChunkLine currentLine, List<DeviceChunkLine> lineList) {
            if (m_owner != null) {
                m_currentDepth = m_owner.GetCurrentDepth() + 1;
            }
        }

        /// <summary>
        /// Prints as the name of its tag type.
        /// </summary>
        public override string ToString()
        {
            return(TagType().ToString());
        }

        internal virtual GameObject GetGameObject() {
            return null;
        }
        public delegate void DraggedClipRange(Vector4 ownerClip, Vector2 dragOffset);

        internal virtual GameObject GetContentObject() {
            return null;
        }
        /// <summary>
        /// The default does nothing; only overriding nodes take part in drag clipping.
        /// </summary>
        internal virtual void RegisterClipDragFuction(DraggedClipRange newFunc) {

        }
        internal virtual void RegisterClipDragFuction(List<DraggedClipRange> newFuncs) {

        }
        internal virtual void FinaliseClips(Vector2 parentOffset) {

        }
        internal virtual void SetUpDragInfo() {
        }


    }
}
