/*
 * Lays out a table column's contents in a band of fixed width. When the laid-out content is taller
 * than the column's set height, the column becomes a clipped, vertically scrolling NGUI panel with
 * a scroll bar built from its scroller and scroll background sprites. SetUpGameObject builds an
 * outer object holding the UIPanel and UIScrollView, plus an inner content object. PrepareForDraw
 * measures the content and either adds the bar or removes the scroll parts, and FinaliseClips then
 * sets the panel's clip rectangle. Drags on the panel or on the owner update the clip and are
 * passed on to nested objects through m_dragFunctions.
 */
using HTMLEngine.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
namespace XML_containers
{
    internal class CXML_TableCol : CI_XML_DrawableContentOwner
    {
        // Types of vertical alignment allowed
        internal enum VERTICAL_ALIGN
        {
            VA_TOP,
            VA_MIDDLE,
            VA_BOTTOM
        }

        private bool m_positionSet;
        private float m_width;
        private Vector2 m_position;
        private Vector2 m_dimensions;
        private float m_maxScroll;
        private float m_scrollY;
        private int m_touchDownX;
        private int m_touchDownY;
        private int m_lastX;
        private int m_lastY;
        private bool m_dragging;
        /// <summary>
        /// The clip set by PrepareClip as centre x, centre y, width and height; OwnerDragged
        /// intersects against it and falls back to it when there is no overlap.
        /// </summary>
        private Vector4 m_clipVal = new Vector4(0.0f, 0.0f, 0.0f, 0.0f);
        /// <summary>
        /// Local position of the scroll view recorded in SetUpDragInfo; every drag offset is
        /// measured from it.
        /// </summary>
        private Vector3  m_dragStartPos = new Vector3(0.0f, 0.0f, 0.0f);

        /// <summary>
        /// Height from the column's first line to the bottom of its last line, measured in
        /// PrepareForDraw; it is compared with m_height to decide whether to scroll.
        /// </summary>
        private float m_contentHeight;
        private CXML_ScrollBackground m_scrollerBack;
        private CXML_Scroller m_scroller;
        protected GameObject			m_positionContainer;	// The scrolling panel
        
        /// <summary>
        /// Clipping panel on the outer object. It becomes null once PrepareForDraw finds the
        /// content fits, which sends the drag handlers and FinaliseClips down their non-scrolling
        /// paths.
        /// </summary>
        private UIPanel m_contentsPanel;
        /// <summary>
        /// Scroll view that drives vertical drags; it receives the scroll bar, and it is destroyed
        /// together with the panel when the content fits.
        /// </summary>
        private UIScrollView m_dragContents;


        private CXML_Container m_container;

        UIScrollBar m_scrollbar;

        internal CXML_TableCol(CI_XML_DrawableObject owner, CXML_Container container) : base(owner) 
        {
            m_positionSet = false;
            m_width = 0.0f;
            m_position = new Vector2(0.0f, 0.0f);
            m_dimensions = new Vector2(0.0f,0.0f);
            m_scrollY = 0.0f;
            m_maxScroll = 0.0f;
            m_scrollerBack = null;
            m_scroller = null;
            m_contentHeight = 0.0f;
            m_container = container;
            // The column owns drag handling for its children until PrepareForDraw finds the
            // content fits; at that point it hands their drag functions up to its owner.
            m_dragOwner = true;

        }
        ~CXML_TableCol() 
        {
            m_scrollerBack = null;
            m_scroller = null;
        }

        internal override XML_PageParser.PAGE_PARSER_TAGS TagType() { return XML_PageParser.PAGE_PARSER_TAGS.PPT_TABLE_COL; }
        internal void SetWidth(float newVal) { m_width = newVal; }
        internal float GetWidth() { return m_width; }


        /// <summary>
        /// Keeps the scroll limits consistent with a new visible height: content of 500 with height
        /// 200 gives a maximum scroll of 300, and the current scroll is clamped to it. Content
        /// shorter than the height gives a maximum of 0.
        /// </summary>
        void SetNewHeight(float newHeight)
        {
            m_dimensions.y = newHeight;
            m_maxScroll = m_contentHeight - newHeight;
            if (m_maxScroll < 0.0f)
            {
                m_maxScroll = 0.0f;
            }
            if (m_scrollY > m_maxScroll)
            {
                m_scrollY = m_maxScroll;
            }
        }
        internal void SetScroller(CXML_Scroller newVal) { m_scroller = newVal; }
        internal void SetScrollBack(CXML_ScrollBackground newVal) { m_scrollerBack = newVal; }

        internal override void PrepareForDraw(GameObject parentObject, int width, DeviceChunkLine currentLine, List<DeviceChunkLine> lineList)
        {
            TextAlign xAlign = TextAlign.Left;
            VertAlign yAlign = VertAlign.Middle;
            GetAlignVals(xAlign, yAlign, out xAlign, out yAlign);

            // The background width replaces the thumb width when both are set, so the reserved
            // strip follows the background. For example, a column 400 wide with a background 20
            // wide lays out its content in 380.
            float scrollWidth = 0.0f;
            if(m_scroller != null)
            {
                scrollWidth = m_scroller.GetWidth();
            }
            if (m_scrollerBack != null)
            {
                scrollWidth = m_scrollerBack.GetWidth();
            }
            // A column with no width of its own takes the whole width it is offered.
            if (m_width <= 0.0f) 
            { 
                m_width = width; 
            }
                
            int usedWidth = (int)(m_width - scrollWidth);
            // Content starts on a new line of the reduced width, and that line's Y is the
            // reference for measuring the content height.
            currentLine = DeviceChunkCollection.SoftNewLine(currentLine, usedWidth, xAlign, yAlign);
            lineList.Add(currentLine);
            int startY = currentLine.Y;
            base.PrepareForDraw(parentObject, usedWidth, currentLine, lineList);
            currentLine = lineList.Last();
            // The content height runs from the start line to the bottom of the last line the
            // children produced.
            m_contentHeight = (currentLine.Y + currentLine.Height) - startY;
            // Scrolling applies only when a height is set and the content exceeds it. The bar is
            // built only when both sprite descriptions exist, but the line jump and the owner
            // registration below happen either way.
            if (m_height != 0 && m_contentHeight > m_height)
            {
                if (m_scrollerBack != null && m_scroller != null)
                {

                    GameObject theScroller = new GameObject();
                    if(parentObject != null)
                    {
                        // Parented to the owner's game object rather than to parentObject, so
                        // m_owner must be set whenever parentObject is.
                        theScroller.transform.parent = m_owner.GetGameObject().transform;
                    }
                    theScroller.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                    theScroller.transform.localPosition = new Vector3(0.0f, 0.0f, CI_XML_DrawableObject.ContainerZOffset);
                    theScroller.name = ToString() + "_scroll";

                    UIScrollBar bar = theScroller.AddComponent<UIScrollBar>();
                    bar.fillDirection = UIProgressBar.FillDirection.TopToBottom;
                    // The two contents
                    Rect rScroller = new Rect(0.0f, 0.0f, m_scroller.GetWidth(), (float)m_height * ((float)m_height / m_contentHeight));
                    Rect rScrollerBack = new Rect(0.0f, 0.0f, m_scroller.GetWidth(), m_height);
                    // add the sprites for the scrollers
                    bar.backgroundWidget = GetSpriteForScrollBack(m_height, theScroller, rScrollerBack);
                    // The thumb height is the visible fraction of the track: height 200 with
                    // content 400 gives a thumb 100 high. Both sprites use the thumb's width.
                    bar.foregroundWidget = GetSpriteForScroller(m_height, theScroller, rScroller);

                    // Colliders let both the track and the thumb receive input.
                    BoxCollider collider = NGUITools.AddWidgetCollider(bar.backgroundWidget.gameObject);
                    Vector3 cen = collider.center;
                    // Keeps each collider centred on its sprite, which is pivoted at its centre.
                    cen.y = 0.0f;
                    cen.z = 0.0f;
                    collider.center = cen;
                    collider = NGUITools.AddWidgetCollider(bar.foregroundWidget.gameObject);
                    cen = collider.center;           
                    cen.y = 0.0f;
                    cen.z = 0.0f;
                    collider.center = cen;


                    // m_dragContents, created in SetUpGameObject, must exist by this point.
                    m_dragContents.verticalScrollBar = bar;
                    m_scrollbar = bar;

                    // Dragging the thumb also passes the panel's current clip on to the nested
                    // drag functions.
                    UIEventListener.Get(bar.foregroundWidget.gameObject).onDrag += panelDragged;

                    // Scale and final placement are applied after the sprites are built. The bar
                    // is centred in the reserved strip to the right of the content: usedWidth 380
                    // with a strip of 20 puts it at x 390 times the UI scale. Y is negated because
                    // layout Y grows downward.
                    theScroller.transform.localScale = new Vector3(CController.m_uiScaling, CController.m_uiScaling, 1.0f);
                    theScroller.transform.localPosition = new Vector3((((float)usedWidth + scrollWidth / 2.0f) * CController.m_uiScaling), -((float)(startY) * CController.m_uiScaling), 1.0f);
                }
                currentLine = DeviceChunkCollection.SoftNewLine(currentLine, usedWidth, xAlign, yAlign);
                lineList.Add(currentLine);
                // Following content starts right below the visible window, m_height below the
                // start, not below the full content.
                currentLine.Y = (int)(startY + m_height);
                // Once registered, OwnerDragged runs when the owner is dragged, so this panel's
                // clip follows the owner's.
                m_owner.RegisterClipDragFuction(OwnerDragged);

            }
            else
            {
                // The content fits, so the column shrinks to the content height, drops its
                // collider request and its scroll components, and hands its children's drag
                // functions to its owner.
                m_height = (int)m_contentHeight;
                m_container.m_objectsNeedingCollider.Remove(m_containerObject);
                UnityEngine.Object.Destroy(m_dragContents);
                UnityEngine.Object.Destroy(m_contentsPanel);
                m_contentsPanel = null;
                m_dragContents = null;

                if(m_owner != null)
                {
                    if(m_dragFunctions != null)
                    {
                        m_owner.RegisterClipDragFuction(m_dragFunctions);
                        m_dragFunctions.Clear();
                        m_dragFunctions = null;
                    }
                }
                m_dragOwner = false;
            }            
        }

        /// <summary>
        /// Builds the thumb sprite under the bar object, named after the texture's last path
        /// segment. Its size comes from the object's scale, set to the rect. With a centre pivot,
        /// the position rect.x + width/2, -(rect.y + height/2) puts the rect's top-left at the
        /// bar's origin. Its depth matches the column's depth.
        /// </summary>
        UISprite GetSpriteForScroller(int height, GameObject root, Rect rect)
        {
            CXML_Scroller scroller = m_scroller;

            scroller.SetUpAtlasInfo(m_container);

            int absDepth = m_currentDepth;
            string theTex = scroller.GetTexture();
            if(theTex != null)
            {
                if(theTex.Contains("/"))
                {
                    theTex = theTex.Substring(theTex.LastIndexOf('/') + 1);
                }
            }
            UIAtlas theAtlas = m_container.GetAtlasForStrite(theTex);
            GameObject spriteRoot = new GameObject("scroller_" + scroller.GetID(), typeof(UISprite));
            spriteRoot.layer = root.gameObject.layer;
            spriteRoot.transform.parent = root.transform;
            spriteRoot.transform.localPosition = new Vector3(rect.x + (rect.width / 2.0f), -rect.y - (rect.height / 2.0f), -1.0f); 
            spriteRoot.transform.localScale = new Vector3(rect.width, rect.height, 1.0f);

            UISprite theSprite = spriteRoot.GetComponent<UISprite>();
            theSprite.pivot = UIWidget.Pivot.Center;
            theSprite.atlas = theAtlas;
            theSprite.type = UISprite.Type.Sliced;
            theSprite.depth = absDepth;

            theSprite.spriteName = theTex;
            return theSprite;
        }

        /// <summary>
        /// Builds the track the same way as GetSpriteForScroller; a rect of 20 by 200 puts its
        /// centre at (10, -100). Atlas set-up runs before the atlas is looked up by the stripped
        /// name.
        /// </summary>
        UISprite GetSpriteForScrollBack(int height, GameObject root, Rect rect)
        {
            CXML_ScrollBackground scroller = m_scrollerBack;

            int absDepth = m_currentDepth;
            string theTex = scroller.TextureName;
            scroller.SetUpAtlasInfo(m_container);
            if (theTex != null)
            {
                if (theTex.Contains("/"))
                {
                    theTex = theTex.Substring(theTex.LastIndexOf('/') + 1);
                }
            }
            UIAtlas theAtlas = m_container.GetAtlasForStrite(theTex);
            GameObject spriteRoot = new GameObject("scrollback_" + scroller.GetID(), typeof(UISprite));
            spriteRoot.layer = root.gameObject.layer;
            spriteRoot.transform.parent = root.transform;
            spriteRoot.transform.localPosition = new Vector3(rect.x + (rect.width / 2.0f), -rect.y - (rect.height / 2.0f), -1.0f);
            spriteRoot.transform.localScale = new Vector3(rect.width, rect.height, 1.0f);

            UISprite theSprite = spriteRoot.GetComponent<UISprite>();
            theSprite.pivot = UIWidget.Pivot.Center;
            theSprite.atlas = theAtlas;
            theSprite.type = UISprite.Type.Sliced;
            theSprite.depth = absDepth;

            theSprite.spriteName = theTex;
            return theSprite;
        }

        /// <summary>
        /// Only a scrolling column sets its own clip. Its children are then finalised with the
        /// parent offset shifted right by half the clip width, and dragging the content object
        /// calls panelDragged. A column without a panel uses the base behaviour.
        /// </summary>
        internal override void FinaliseClips(Vector2 parentOffset)
        {
            if (m_contentsPanel != null)
            {
                PrepareClip(parentOffset);
                Vector2 totalOffset = parentOffset;
                totalOffset.x += m_contentsPanel.clipRange.z / 2.0f;
                for (int i = 0; i < m_contents.Count; i++)
                {
                    CI_XML_DrawableObject contentObject = m_contents[i];
                    contentObject.FinaliseClips(totalOffset);
                }
                UIEventListener.Get(m_containerObject).onDrag += panelDragged;
            }
            else
            {
                base.FinaliseClips(parentOffset);
            }
        }

        internal override bool RequiresNewLine() { return true; }

        /// <summary>
        /// Builds the objects only once. The outer object holds a UIPanel and a vertical
        /// UIScrollView with no momentum or drag effect. The inner content object gets a
        /// UIDragScrollView and is registered with the container as needing a collider.
        /// </summary>
        internal override void SetUpGameObject(GameObject parentObject)
        {
            if (m_containerObject == null)
            {
                GameObject theContainer = new GameObject();
                if (parentObject != null)
                {
                    theContainer.transform.parent = parentObject.transform;
                }
                theContainer.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                theContainer.transform.localPosition = new Vector3(0.0f, 0.0f, CI_XML_DrawableObject.ContainerZOffset);
                theContainer.name = ToString() + "_panel"; ;

                m_positionContainer = theContainer;
                UIPanel thePanel = m_positionContainer.AddComponent<UIPanel>();
                thePanel.cullWhileDragging = true;
                UIScrollView theScroller = m_positionContainer.AddComponent<UIScrollView>();
                theScroller.movement = UIScrollView.Movement.Vertical;
                theScroller.dragEffect = UIScrollView.DragEffect.None;
                theScroller.momentumAmount = 0.0f;
                m_dragContents = theScroller;
                m_contentsPanel = thePanel;

                theContainer = new GameObject();
                if (m_positionContainer != null)
                {
                    theContainer.transform.parent = m_positionContainer.transform;
                }
                theContainer.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                theContainer.transform.localPosition = new Vector3(0.0f, 0.0f, CI_XML_DrawableObject.ContainerZOffset);               
                theContainer.name = ToString();
                m_containerObject = theContainer;
                                
                m_containerObject.AddComponent<UIDragScrollView>();
                m_container.m_objectsNeedingCollider.Add(m_containerObject);
            }
        }

        /// <summary>
        /// The scroll view's position at this point becomes the zero for every later drag offset.
        /// </summary>
        internal override void SetUpDragInfo()
        {
            if(m_dragContents != null)
            {
                m_dragStartPos = m_dragContents.transform.localPosition;
            }

            base.SetUpDragInfo();
        }

        /// <summary>
        /// Narrows this panel's clip to the part that also lies inside the owner's clip, then
        /// shifts it by how far the panel has moved since SetUpDragInfo. Example: an own clip with
        /// y 100 and h 200 spans 0 to 200, and an owner clip with y 150 and h 100 spans 100 to 200,
        /// so the new clip has h 100 and y 150. With no overlap, the clip is reset and the panel is
        /// hidden.
        /// </summary>
        internal void OwnerDragged(Vector4 ownerClip, Vector2 dragOffset)
        {
            if (m_contentsPanel == null)
            {
                return;
            }
            // The base is the current clip
            // The top is the top or the top of the owners clip
            float top = (m_clipVal.y - (m_clipVal.w / 2.0f));
            float bottom = (m_clipVal.y - (m_clipVal.w / 2.0f));
            float ogTop = (m_clipVal.y + (m_clipVal.w / 2.0f));
            float ownerTop = (ownerClip.y - (ownerClip.w / 2.0f));
            float ownerBottom = (ownerClip.y + (ownerClip.w / 2.0f));

            if (ownerTop > bottom)
            {
                bottom = ownerTop;
            }
            if(ownerBottom < ogTop)
            {
                ogTop = ownerBottom;
            }
            Vector4 newClip = m_clipVal;

            newClip.w = (ogTop - bottom);
            newClip.y = bottom + (newClip.w / 2.0f);

            Vector3 startPos = m_contentsPanel.transform.localPosition;

            // The offset is start minus current position, so a panel now 30 above its start gives
            // y -30.
            Vector2 offset = new Vector2(m_dragStartPos.x - startPos.x, m_dragStartPos.y - startPos.y);
            if (newClip.w > 0.0f)
            {
                newClip.x += offset.x;
                newClip.y += offset.y;

                m_contentsPanel.clipRange = newClip;
                m_contentsPanel.gameObject.SetActive(true);
                // Nested clipping children receive the narrowed clip, so they stay inside both
                // this column and its owner.
                if (m_dragFunctions != null)
                {
                    for (int i = 0; i < m_dragFunctions.Count; i++)
                    {
                        CI_XML_DrawableObject.DraggedClipRange theFunction = m_dragFunctions[i];
                        theFunction(newClip, offset);
                    }
                }
            }
            else
            {
                newClip = m_clipVal;
                m_contentsPanel.clipRange = m_clipVal;
                m_contentsPanel.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Passes the panel's current clip and its offset from the drag start to every registered
        /// nested drag function; the drag delta itself is not used.
        /// </summary>
        private void panelDragged(GameObject go, Vector2 drag)
        {
            if (m_contentsPanel == null)
            {
                return;
            }
            Vector4 clip = m_contentsPanel.clipRange;
            Vector3 startPos = m_contentsPanel.transform.localPosition;

            Vector2 offset = new Vector2(m_dragStartPos.x - startPos.x, m_dragStartPos.y - startPos.y);
            if (m_dragFunctions != null)
            {
                for (int i = 0; i < m_dragFunctions.Count; i++)
                {
                    CI_XML_DrawableObject.DraggedClipRange theFunction = m_dragFunctions[i];
                    theFunction(clip, offset);
                }
            }


            CUtilities.logDebug("panelDragged");
        }

        /// <summary>
        /// Computes the clip centre and size in scaled units. With screen height 800, zero offsets,
        /// first line Y 50, scale 1, width 300 and height 200, this gives x -150, y 400 - 50 - 100
        /// = 250, z 300 and w 200. The result is also kept in m_clipVal for OwnerDragged.
        /// </summary>
        internal void PrepareClip(Vector2 parentOffset)
        {
            m_contentsPanel.clipping = UIDrawCall.Clipping.AlphaClip;
            Vector4 newClip = new Vector4(-(m_currentOffset.x + parentOffset.x), 0, m_width, (float)m_height);
            newClip.y += Screen.height / 2;
            newClip.y -= parentOffset.y;
            // The x set by the constructor is discarded and rebuilt here from the offsets.
            newClip.x = 0.0f;
            newClip.x -= parentOffset.x;
            newClip.x -= m_currentOffset.x;
            newClip.y -= ((float)m_firstLineY * CController.m_uiScaling);
            newClip.z *= CController.m_uiScaling;
            newClip.w *= CController.m_uiScaling;
            newClip.x -= newClip.z / 2.0f;
            newClip.y -= newClip.w / 2.0f;
            m_contentsPanel.clipRange = newClip;
            m_clipVal = newClip;
        }
    }
}
