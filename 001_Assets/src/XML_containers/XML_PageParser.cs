/*
 * Turns popup markup into a tree of drawable objects inside a CXML_Container. The markup comes
 * from a text asset or a string. Every "&nbsp;" is rewritten as a tag, and the result is compiled
 * at width 480 by the HTMLEngine compiler, which holds a reference back to this parser. The static
 * handlers didStartElement, didEndElement and foundCharacters build the tree: each hangs new
 * objects on the top open container and inherits that container's attributes. m_tagStack tracks
 * the open recognised tags so that end tags close the matching object. After a successful parse,
 * Draw lays out and draws the container and the compiled result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Assets.Engine.Consts;
using HTMLEngine;
using HTMLEngine.Core;
using HTMLEngine.NGUI;
using HTMLEngine.Unity3D;

namespace XML_containers
{
    internal class XML_PageParser
    {
        /// <summary>
        /// Element kinds returned by getTagForString. PPT_NONE marks unknown tags, and no tag name
        /// maps to PPT_FONT_SEGMENT.
        /// </summary>
        internal enum PAGE_PARSER_TAGS
        {
            PPT_NONE,
            PPT_CONTAINER,
            PPT_PARAGRAPH,
            PPT_FONT,
            PPT_FONT_SEGMENT,
            PPT_TABLE,
            PPT_TABLE_ROW,
            PPT_TABLE_COL,
            PPT_IMAGE,
            PPT_NEW_LINE,
            PPT_SPACE,
            PPT_LINK,
			PPT_SCROLLER,
			PPT_SCROLL_BACK,
			PPT_ATLAS,
        }
		
		internal const bool LOG_PAGE_PARSE = false;

		private bool m_loadedSuccessfully = false;
        internal CXML_Container m_container;
        internal CController m_controller;
		internal HtCompiler compiler;
		private NGUIDevice m_nguiDevice = null;
        /// <summary>
        /// Holds the open recognised tags in start order. Tags marked IsSingle are never pushed,
        /// and didEndElement pops entries back to the matching one.
        /// </summary>
        internal List<PAGE_PARSER_TAGS> m_tagStack = new List<PAGE_PARSER_TAGS>();

		internal XML_PageParser(CController controller)
		{
			m_controller = controller;
			m_container = new CXML_Container(m_controller);
			
			// Only the first parser ever built registers the logger and the NGUI device and sets
			// the link colour, pressed factor and click function globally. The static firstRun
			// flag makes later parsers skip this step.
			if(firstRun)
			{
				HtEngine.RegisterLogger(new Unity3DLogger());
				HtEngine.RegisterDevice(new NGUIDevice());
				
				firstRun = false;
				HtEngine.LinkHoverColor = HtColor.Parse("#FF4444");
				HtEngine.LinkPressedFactor = 0.5f;
				HtEngine.LinkFunctionName = "onLinkClicked";
			}
			
			// The compiler is fetched only when OP<HtCompiler>.Instance is non-null. It is then
			// given this parser through m_parserContainer.
			if(OP<HtCompiler>.Instance != null)
			{
				compiler = HtEngine.GetCompiler();
				compiler.m_parserContainer = this;
			}
		}
		
		private static bool firstRun = true;
	
		internal bool LoadedSuccessfully{ 
			get{
				return m_loadedSuccessfully;
			}
		}
		
		/// <summary>
		/// Disposes the compiler. CXML_Popup.Destroy calls this and then clears the compiler field.
		/// </summary>
		internal void CleanUp()
		{
			compiler.Dispose();
		}
		
        internal void Destroy()
        {

        }
		
		/// <summary>
		/// Hands the container to the caller and clears the field, so this parser no longer refers
		/// to it.
		/// </summary>
		internal CXML_Container takeResult()
		{
			CXML_Container toRet = m_container;
			m_container = null;
			return toRet;
		}
		
        internal CController Controller
        {
            get
            {
                return m_controller;
            }
            set
            {
                m_controller = value;
            }
        }

        /// <summary>
        /// Matching ignores case because of ToLower, so "TD" and "td" both give PPT_TABLE_COL. Any
        /// name not listed gives PPT_NONE.
        /// </summary>
        internal static PAGE_PARSER_TAGS getTagForString(string tagName)
        {
            if (tagName.ToLower() == "p")
            {
                return PAGE_PARSER_TAGS.PPT_PARAGRAPH;
            }
            else if (tagName.ToLower() == "font")
            {
                return PAGE_PARSER_TAGS.PPT_FONT;
            }
            else if (tagName.ToLower() == "table")
            {
                return PAGE_PARSER_TAGS.PPT_TABLE;
            }
            else if (tagName.ToLower() == "tr")
            {
                return PAGE_PARSER_TAGS.PPT_TABLE_ROW;
            }
            else if (tagName.ToLower() == "td")
            {
                return PAGE_PARSER_TAGS.PPT_TABLE_COL;
            }
            else if (tagName.ToLower() == "img")
            {
                return PAGE_PARSER_TAGS.PPT_IMAGE;
            }
            else if (tagName.ToLower() == "br")
            {
                return PAGE_PARSER_TAGS.PPT_NEW_LINE;
            }
            else if (tagName.ToLower() == "a")
            {
                return PAGE_PARSER_TAGS.PPT_LINK;
            }
            else if (tagName.ToLower() == "nbsp")
            {
                // Matches the <nbsp/> tag that parseString and parseFileWithName write in place of
                // "&nbsp;".
                return PAGE_PARSER_TAGS.PPT_SPACE;
            }
            else if (tagName.ToLower() == "body")
            {
                return PAGE_PARSER_TAGS.PPT_CONTAINER;
            }
            else if (tagName.ToLower() == "scroller")
            {
                return PAGE_PARSER_TAGS.PPT_SCROLLER;
            }
            else if (tagName.ToLower() == "scroll_back")
            {
                return PAGE_PARSER_TAGS.PPT_SCROLL_BACK;
            }
            else if (tagName.ToLower() == "atlas")
            {
                return PAGE_PARSER_TAGS.PPT_ATLAS;
            }
            return PAGE_PARSER_TAGS.PPT_NONE;
        }
        
        /// <summary>
        /// Returns null when the tag has none of the recognised size, colour, alignment, face,
        /// padding or cap attributes. Otherwise it returns a holder with one entry per value that
        /// could be read, each keeping its raw string as the last argument.
        /// </summary>
        internal CXML_AttributeHolder GetAttributes(HtmlChunkTag attributeDict)
        {
            const bool addTempAttributes = true;

            bool foundAttributes = false;
            CXML_AttributeHolder holder = null;
            string width = attributeDict.GetAttr("width");
            if (width != null)
                { foundAttributes = true; }
            string height = attributeDict.GetAttr("height");
            if (height != null)
                { foundAttributes = true; }
            string color = attributeDict.GetAttr("color");
            if (color != null)
                { foundAttributes = true; }
            string size = attributeDict.GetAttr("size");
            if (size != null)
                { foundAttributes = true; }
            string justify = attributeDict.GetAttr("align");
            if (justify != null)
                { foundAttributes = true; }
            string valign = attributeDict.GetAttr("valign");
            if (valign != null)
                { foundAttributes = true; }
            string facename = attributeDict.GetAttr("face");
            if (facename != null)
                { foundAttributes = true; }
            string cellpadding = attributeDict.GetAttr("cellpadding");
            if (cellpadding != null)
                { foundAttributes = true; }
            // The holder is created as soon as any of these attributes is present. It can
            // therefore end up empty if every value fails to parse, for example width="wide".
            if (foundAttributes)
            {
                holder = new CXML_AttributeHolder();
                if (width != null)
                {
                    // For example, width="50%" is stripped to "50" and adds AT_WIDTH_PERCENT 50
                    // with "50%". width="200" adds AT_WIDTH 200, and a value that is not an
                    // integer adds nothing.
                    bool isPercent = width.Contains("%") == true;
                    int widthPercentVal = 100;
                    width = width.Replace("%", string.Empty);
                    if (int.TryParse(width, out widthPercentVal))
                    {
                        if (isPercent)
                        {
                            if (addTempAttributes) holder.AddAttribute(CXML_Attributes.ATTRIBUTE_TYPE.AT_WIDTH_PERCENT, widthPercentVal, width + "%");
                        }
                        else
                        {
                            if (addTempAttributes) holder.AddAttribute(CXML_Attributes.ATTRIBUTE_TYPE.AT_WIDTH, widthPercentVal, width);
                       }
                    }
                }
                if (height != null)
                {
                    bool isPercent = height.Contains("%") == true;
                    int heightPercentVal = 100;
                    height = height.Replace("%", string.Empty);
                    if (int.TryParse(height, out heightPercentVal))
                    {
                        if (isPercent)
                        {
                            if (addTempAttributes) holder.AddAttribute(CXML_Attributes.ATTRIBUTE_TYPE.AT_HEIGHT_PERCENT, heightPercentVal, height + "%");
                        }
                        else
                        {
                            if (addTempAttributes) holder.AddAttribute(CXML_Attributes.ATTRIBUTE_TYPE.AT_HEIGHT, heightPercentVal, height);
                       }
                    }
                }
                if (color != null)
                {
                    // The numeric value here is always 0; only the raw string carries the colour.
                    uint col = 0;
                    if(addTempAttributes) holder.AddAttribute(CXML_Attributes.ATTRIBUTE_TYPE.AT_COLOR, (int)col, color);
                }
                if (size != null)
                {
                    int newsize = 0;
                    if (int.TryParse(size, out newsize))
                    {
                        if (addTempAttributes) holder.AddAttribute(CXML_Attributes.ATTRIBUTE_TYPE.AT_SIZE, newsize, size);
                    }
                }
                if (justify != null)
                {
                    // Later checks override earlier ones, so a value containing both "center" and
                    // "left" ends up Left. A value with none of the three words also stays Left.
                    TextAlign newjust = TextAlign.Left;
                    if (justify.Contains("center")) { newjust = TextAlign.Center; }
                    if (justify.Contains("right")) { newjust = TextAlign.Right; }
                    if (justify.Contains("left")) { newjust = TextAlign.Left; }
                    if (addTempAttributes) holder.AddAttribute(CXML_Attributes.ATTRIBUTE_TYPE.AT_JUSTIFY, (int)newjust, justify);
                }
                if (facename != null)
                {
                    // The numeric value is always -1, and the face name travels only as the raw
                    // string.
                    int type = -1;
                    if (addTempAttributes) holder.AddAttribute(CXML_Attributes.ATTRIBUTE_TYPE.AT_FONT_TYPE, (int)type, facename);
                }
                if (cellpadding != null)
                {
                    int padding = 0;
                    if (int.TryParse(cellpadding, out padding))
                    {
                        if (addTempAttributes) holder.AddAttribute(CXML_Attributes.ATTRIBUTE_TYPE.AT_PADDING, padding, cellpadding);
                    }
                }
                if (valign != null)
                {
                    // As with align, the last matching word wins: bottom beats middle, and middle
                    // beats top. No match leaves VA_TOP.
                    CXML_TableCol.VERTICAL_ALIGN newVal = CXML_TableCol.VERTICAL_ALIGN.VA_TOP;
                    if (valign.Contains("top")) { newVal = CXML_TableCol.VERTICAL_ALIGN.VA_TOP; }
                    if (valign.Contains("middle")) { newVal = CXML_TableCol.VERTICAL_ALIGN.VA_MIDDLE; }
                    if (valign.Contains("bottom")) { newVal = CXML_TableCol.VERTICAL_ALIGN.VA_BOTTOM; }
                    if (addTempAttributes) holder.AddAttribute(CXML_Attributes.ATTRIBUTE_TYPE.AT_VERTICAL_ALIGN, (int)newVal, valign);
                }
            }

            // Uses 9-point-slice
            bool foundCapping = false;
            string capping = attributeDict.GetAttr("capping");
            if (capping != null)
                { foundCapping = true; }
            string capLeft = attributeDict.GetAttr("cap-left");
            if (capLeft != null)
                { foundCapping = true; }
            string capRight = attributeDict.GetAttr("cap-right");
            if (capRight != null)
                { foundCapping = true; }
            string capTop = attributeDict.GetAttr("cap-top");
            if (capTop != null)
                { foundCapping = true; }
            string capBottom = attributeDict.GetAttr("cap-bottom");
            if (capBottom != null)
                { foundCapping = true; }
            // Cap attributes are added even when none of the general ones were found, and the
            // holder is created if needed. A value that fails int.TryParse is still added with 0,
            // so cap-left="x" gives AT_CAP_LEFT 0 with "x".
            if (foundCapping)
            {
                if (holder == null)
                    { holder = new CXML_AttributeHolder(); }
                if (capping != null)
                {
                    int cap = 0;
                    int.TryParse(capping, out cap);
                    holder.AddAttribute(CXML_Attributes.ATTRIBUTE_TYPE.AT_CAPPING, cap, capping);
                }
                if (capLeft != null)
                {
                    int cap = 0;
                    int.TryParse(capLeft, out cap);
                    holder.AddAttribute(CXML_Attributes.ATTRIBUTE_TYPE.AT_CAP_LEFT, cap, capLeft);
                }
                if (capRight != null)
                {
                    int cap = 0;
                    int.TryParse(capRight, out cap);
                    holder.AddAttribute(CXML_Attributes.ATTRIBUTE_TYPE.AT_CAP_RIGHT, cap, capRight);
                }
                if (capTop != null)
                {
                    int cap = 0;
                    int.TryParse(capTop, out cap);
                    holder.AddAttribute(CXML_Attributes.ATTRIBUTE_TYPE.AT_CAP_TOP, cap, capTop);
                }
                if (capBottom != null)
                {
                    int cap = 0;
                    int.TryParse(capBottom, out cap);
                    holder.AddAttribute(CXML_Attributes.ATTRIBUTE_TYPE.AT_CAP_BOTTOM, cap, capBottom);
                }
            }

            return holder;
        }
		
		/// <summary>
		/// Wraps text in a CXML_FontSegment and appends it to the nearest list that accepts
		/// contents: the top open container's own list, else its owner's, else the root
		/// container's. Nothing is added for an empty string. Nothing is added either when no
		/// container is open, because the list then stays null and the segment is dropped.
		/// </summary>
		internal void addStringToCurrentOpenTag(string theString, bool prevIsString)
		{
            if (theString.Length > 0)
			{

				CI_XML_DrawableObject currOpenContainer = m_container.GetTopOpenContainer();
                CI_XML_DrawableObject holder = null;
                List<CI_XML_DrawableObject> containerList = null;

                if (currOpenContainer != null)
                {
                    containerList = currOpenContainer.GetContents();
                    if (containerList != null)
                        { holder = currOpenContainer; }

                    CI_XML_DrawableObject owner = currOpenContainer.GetOwner();
                    if (containerList == null && owner != null)
                    {
                        containerList = owner.GetContents();
                        if (containerList != null)
                            { holder = owner; }
                    }

                    if (containerList == null)
                    {
                        containerList = m_container.GetContents();
                        holder = m_container;
                    }
                }

				CXML_AttributeHolder combinedAttribute = null;
                CXML_AttributeHolder parentsAttributes = null;
				if (holder != null)
					{ parentsAttributes = holder.GetAttributes(); }
				
				// The segment takes only the attributes inherited from its holder, and gets null
				// when nothing is inherited. Unlike didStartElement, this path does not call
				// BuildAttributes.
				if (parentsAttributes != null)
				{
					if (combinedAttribute == null) { combinedAttribute = new CXML_AttributeHolder(); }
					combinedAttribute.InheritParentsAttributes(parentsAttributes);
					if (combinedAttribute.GetNumAttributes() == 0)
						{ combinedAttribute = null; }
				}
				
					CI_XML_DrawableObject newObj = null;
					CXML_FontSegment newSeg = new CXML_FontSegment(m_controller, holder, m_container);
					newSeg.PrevIsString = prevIsString;
					newSeg.SetText(theString);
					newObj = newSeg;
				
					if (newObj != null)
                    {
                        newObj.SetAttributes(combinedAttribute);

                        if (containerList != null)
                        {
                            // The owner index is the list count before adding, which is the new
                            // object's position: the third item gets index 2.
                            int outIndex = containerList.Count;
                            containerList.Add(newObj);
                            newObj.SetOwnerIndex(outIndex);
                        }
                        else
                        {
                            newObj = null;
                        }
					}
			}
		}
		
		/// <summary>
		/// Walks up the owner chain from endObject and closes the first object whose tag type
		/// matches. If no object up to the top matches, nothing is closed.
		/// </summary>
		internal static void CloseFirstOfTag(CI_XML_DrawableObject endObject, PAGE_PARSER_TAGS endTag)
		{
			bool done = false;
			while (endObject != null && done == false)
			{
				if (endObject.TagType() == endTag)
				{
					endObject.Close();
					done = true;
				}
				else
				{
					endObject = endObject.GetOwner();
				}
			}
		}

		/// <summary>
		/// Handles one start tag. Objects are created only when the container has a top open
		/// container. Without one, the tag may still be pushed on m_tagStack, but nothing else
		/// happens.
		/// </summary>
		internal static void didStartElement(HtmlChunkTag tag, XML_PageParser parseResult, bool prevIsString)
		{
			CController controller = parseResult.m_controller;

			PAGE_PARSER_TAGS tagFound = getTagForString(tag.Tag);
			if (tagFound != PAGE_PARSER_TAGS.PPT_NONE && !tag.IsSingle)
			{
				parseResult.m_tagStack.Add(tagFound);
			}

			CXML_Container container = parseResult.m_container;
			
			CI_XML_DrawableObject currOpenContainer = container.GetTopOpenContainer();
			CI_XML_DrawableObject drawableHolder = null;
			List<CI_XML_DrawableObject> containerList = null;
			if (currOpenContainer != null)
			{
				// Uses the same lookup as addStringToCurrentOpenTag. drawableHolder is the object
				// that owns the chosen list, and it becomes the owner of the new object.
				containerList = currOpenContainer.GetContents();
				if (containerList != null)
					{ drawableHolder = currOpenContainer; }
				CI_XML_DrawableObject owner = currOpenContainer.GetOwner();
				if (containerList == null && owner != null)
				{
					containerList = owner.GetContents();
					if (containerList != null)
					{
						drawableHolder = owner;
					}
				}
				if (containerList == null)
				{
					containerList = container.GetContents();
					drawableHolder = container;
				}



                // The tag's own attributes are merged with those inherited from the holder. An
                // empty merged set becomes null; otherwise BuildAttributes resolves it against the
                // parent's set and the container. When the holder has no attributes, the tag's own
                // set is kept exactly as read.
                CXML_AttributeHolder combinedAttribute = parseResult.GetAttributes(tag);
                CXML_AttributeHolder parentsAttributes = null;
				if (drawableHolder != null)
					{ parentsAttributes = drawableHolder.GetAttributes(); }
				
				if (parentsAttributes != null)
				{
					if (combinedAttribute == null) { combinedAttribute = new CXML_AttributeHolder(); }
					combinedAttribute.InheritParentsAttributes(parentsAttributes);
					if (combinedAttribute.GetNumAttributes() == 0)
						{ combinedAttribute = null; }
					else { combinedAttribute.BuildAttributes(parentsAttributes, container); }
				}
				
				CI_XML_DrawableObject newObj = null;
				switch(tagFound)
				{
					// A <body> tag creates no object; its attributes configure the root container
					// itself.
					case PAGE_PARSER_TAGS.PPT_CONTAINER:
						// Set stats based on container.
						string img = tag.GetAttr("background");
						if (img != null)
						{
							// Background images are also queued in the container's image load
							// list.
							container.SetBackground(img);
							container.AddFilenameToImageLoadList(img);
						}
                        string scaleBack = tag.GetAttr("scale_back");
                        if (scaleBack != null && scaleBack.ToLower() == "true")
                        {
                            container.ScaleUpBackground = true;
                        }
                        string fullImg = tag.GetAttr("full_background");
						if (fullImg != null)
						{
							container.SetFullBackground(fullImg);
							container.AddFilenameToImageLoadList(fullImg);
						}
						// Uses 9-point-slice
						string fullCapping = tag.GetAttr("full_capping");
						string fullCapLeft = tag.GetAttr("full_cap-left");
						string fullCapRight = tag.GetAttr("full_cap-right");
						string fullCapTop = tag.GetAttr("full_cap-top");
						string fullCapBottom = tag.GetAttr("full_cap-bottom");
						// The full_ cap values follow the same rule as the cap values in
						// GetAttributes: text that is not an integer is added as 0 together with
						// its raw string.
						if (fullCapping != null || fullCapLeft != null || fullCapRight != null || fullCapTop != null || fullCapBottom != null)
						{
							if (combinedAttribute == null)
	                            { combinedAttribute = new CXML_AttributeHolder(); }
							if (fullCapping != null)
							{
								int cap = 0;
								int.TryParse(fullCapping, out cap);
								combinedAttribute.AddAttribute(CXML_Attributes.ATTRIBUTE_TYPE.AT_CAPPING_FULL, cap, fullCapping);
							}
							if (fullCapLeft != null)
							{
								int cap = 0;
								int.TryParse(fullCapLeft, out cap);
								combinedAttribute.AddAttribute(CXML_Attributes.ATTRIBUTE_TYPE.AT_CAP_LEFT_FULL, cap, fullCapLeft);
							}
							if (fullCapRight != null)
							{
								int cap = 0;
								int.TryParse(fullCapRight, out cap);
								combinedAttribute.AddAttribute(CXML_Attributes.ATTRIBUTE_TYPE.AT_CAP_RIGHT_FULL, cap, fullCapRight);
							}
							if (fullCapTop != null)
							{
								int cap = 0;
								int.TryParse(fullCapTop, out cap);
								combinedAttribute.AddAttribute(CXML_Attributes.ATTRIBUTE_TYPE.AT_CAP_TOP_FULL, cap, fullCapTop);
							}
							if (fullCapBottom != null)
							{
								int cap = 0;
								int.TryParse(fullCapBottom, out cap);
								combinedAttribute.AddAttribute(CXML_Attributes.ATTRIBUTE_TYPE.AT_CAP_BOTTOM_FULL, cap, fullCapBottom);
							}
						}
						string blocksBackground = tag.GetAttr("modal");
						if (blocksBackground != null && blocksBackground.ToLower() == "true")
						{
							container.SetBlocksBackground(true);
						}
						string showClose = tag.GetAttr("close");
						if (showClose != null && showClose.ToLower() == "true")
						{
							container.SetCloseButton(true);
						}
						string atType = tag.GetAttr("active");
						if (atType != null)
						{
							CXML_Container.XML_ACTIVE_TYPE activeType = CXML_Container.GetActiveTypeForStr(atType);
							container.SetActiveType(activeType);
						}
						string autoScale = tag.GetAttr("auto_scale");
						if (autoScale != null && autoScale.ToLower() == "true")
						{
							container.SetAutoScaleY(true);
						}
						
						// The merged attributes go to the container and are then nulled so that
						// nothing else in this call uses them.
						if (combinedAttribute != null)
						{
							container.SetAttributes(combinedAttribute);
							combinedAttribute = null;
						}
						
						string scrollerVal = tag.GetAttr("scroller");
						string scrollBackVal = tag.GetAttr("scroll_back");
						
						// scroller and scroll_back name an integer id, which is looked up in the
						// container. A non-numeric id, or one with no match, leaves the setting
						// unchanged.
						if (scrollerVal != null)
						{
						    int readInt = 0;
						    if (int.TryParse(scrollerVal, out readInt))
						    {
						        CXML_Scroller scroll = container.GetScrollerForID(readInt);
						        if (scroll != null)
						        {
						            container.SetScroller(scroll);
						        }
						    }
						}
						
						if (scrollBackVal != null)
						{
						    int readInt = 0;
						    if (int.TryParse(scrollBackVal, out readInt))
						    {
						        CXML_ScrollBackground scrollBack = container.GetScrollerBackgroundForID(readInt);
						        if (scrollBack != null)
						        {
						            container.SetScrollBack(scrollBack);
						        }
						    }
						}
						
						break;
					case PAGE_PARSER_TAGS.PPT_PARAGRAPH:
						CXML_Paragraph newPara = new CXML_Paragraph(drawableHolder);
						newObj = newPara;
						break;
					case PAGE_PARSER_TAGS.PPT_FONT:
						CXML_Font newFont = new CXML_Font(drawableHolder);
						newObj = newFont;
						break;
					case PAGE_PARSER_TAGS.PPT_IMAGE:
						string loc = tag.GetAttr("src");
						string altText = tag.GetAttr("alt");
						CXML_Image newImg = new CXML_Image(drawableHolder, parseResult.m_controller, loc, altText, parseResult.m_container);
						newObj = newImg;
						// When the image sits inside a link, the link also keeps a reference to
						// the image.
						if (drawableHolder != null && drawableHolder.TagType() == PAGE_PARSER_TAGS.PPT_LINK)
						{
							CXML_Link linkObj = (CXML_Link)(drawableHolder);
							linkObj.SetImage(newImg);
						}
						break;
					case PAGE_PARSER_TAGS.PPT_TABLE:
						CXML_Table newTable = new CXML_Table(drawableHolder);
						newObj = newTable;
						break;
					case PAGE_PARSER_TAGS.PPT_TABLE_COL:
						// Table cells use the same scroller and scroll_back id lookups as <body>,
						// but apply the result to the cell instead of the container.
						CXML_TableCol newCol = new CXML_TableCol(drawableHolder, container);
						string scrollerValCol = tag.GetAttr("scroller");
						string scrollBackValCol = tag.GetAttr("scroll_back");
						if (scrollerValCol != null)
						{
						    int readInt = 0;
						    if (int.TryParse(scrollerValCol, out readInt))
						    {
						        CXML_Scroller scroll = container.GetScrollerForID(readInt);
						        if (scroll != null)
						        {
						            newCol.SetScroller(scroll);
						        }
						    }
						}
						if (scrollBackValCol != null)
						{
						    int readInt = 0;
						    if (int.TryParse(scrollBackValCol, out readInt))
						    {
						        CXML_ScrollBackground scrollBack = container.GetScrollerBackgroundForID(readInt);
						        if (scrollBack != null)
						        {
						            newCol.SetScrollBack(scrollBack);
						        }
						    }
						}
						newObj = newCol;
						break;
					case PAGE_PARSER_TAGS.PPT_TABLE_ROW:
						CXML_TableRow newRow = new CXML_TableRow(drawableHolder);
						newObj = newRow;
						break;
					case PAGE_PARSER_TAGS.PPT_NEW_LINE:
						// <br> and <nbsp/> do not become objects of their own. Each adds a text
						// segment holding a newline or a space to the current open container.
						parseResult.addStringToCurrentOpenTag("\n", prevIsString);
						break;
					case PAGE_PARSER_TAGS.PPT_SPACE:
						parseResult.addStringToCurrentOpenTag(" ", prevIsString);
						break;
					case PAGE_PARSER_TAGS.PPT_LINK:
						string hrefLink = tag.GetAttr("href");
						CXML_Link newLink = new CXML_Link(parseResult.m_container, drawableHolder);
						newLink.SetAction(hrefLink);
						newObj = newLink;
						break;
				    // Scrollers go into the container's own scroller list, not into containerList.
				    // Their image is queued for loading, and they take the merged attributes.
				    case PAGE_PARSER_TAGS.PPT_SCROLLER:
				        {
				            string scrollerSrc = tag.GetAttr("src");
                            string idStr = tag.GetAttr("id");
				            int id = -1;
				            if (idStr != null)
				            {
				               // int.Parse throws on an id that is not an integer, whereas the
				               // lookups that refer to it use TryParse. A missing id gives -1.
				               id = int.Parse(idStr);
				            }
				            parseResult.m_container.AddFilenameToImageLoadList(scrollerSrc);
				            CXML_Scroller scroll = new CXML_Scroller(controller, scrollerSrc, id);
							if (combinedAttribute != null)
							{
								scroll.SetAttributes(combinedAttribute);
								combinedAttribute = null;
							}
				            container.AddScroller(scroll);
				            break;
				        }
				    case PAGE_PARSER_TAGS.PPT_SCROLL_BACK:
				        {
				            string scrollBackSrc = tag.GetAttr("src");
				            parseResult.m_container.AddFilenameToImageLoadList(scrollBackSrc);
				            string idStr = tag.GetAttr("id");
				            string endPad = tag.GetAttr("endpadding");
				            float endPadVal = 0;
				            int id = -1;
				            if (idStr != null)
				            {
				                id = int.Parse(idStr);
				            }
				            if (endPad != null)
				            {
				                // float.Parse uses the invariant culture, so the decimal separator
				                // is always a dot whatever the device culture.
				                endPadVal = float.Parse(endPad, System.Globalization.CultureInfo.InvariantCulture);
				            }
				            CXML_ScrollBackground scrollBack = new CXML_ScrollBackground(controller, scrollBackSrc, id, endPadVal);
							if (combinedAttribute != null)
							{
								scrollBack.SetAttributes(combinedAttribute);
								combinedAttribute = null;
							}
				            container.AddScrollBack(scrollBack);
				            break;
				        }
				    case PAGE_PARSER_TAGS.PPT_ATLAS:
				        {
				            string atlasPath = tag.GetAttr("src");
				            // The atlas path is only registered with the container here; Draw
				            // calls SetUpAtlas later.
				            container.AddAtlas(atlasPath);
				            break;
				        }
					default:
						// Odd tag found.
						break;
				}
				
				// New objects are appended with their position as owner index. If no list was
				// found, the new object is destroyed instead. For tags that created no object, the
				// merged attributes are dropped.
				if (newObj != null)
				{
					newObj.SetAttributes(combinedAttribute);
					if (containerList != null)
					{
						int outIndex = containerList.Count;
						containerList.Add(newObj);
						newObj.SetOwnerIndex(outIndex);
					}
					else
					{
						newObj.Destroy();
						newObj = null;
					}
				}
				else
				{
					combinedAttribute = null;
				}
			}
		}
		
		/// <summary>
		/// Pops m_tagStack down to and including the latest entry matching this tag, discarding any
		/// entries above it. For example, with [body, p, font], &lt;/p&gt; pops font and p. If no
		/// entry matches, the whole stack is emptied and nothing is closed. Otherwise the first
		/// object of that tag type up the owner chain is closed. Unknown tags are ignored.
		/// </summary>
		internal static void didEndElement(HtmlChunkTag tag, XML_PageParser parseResult)
		{
			PAGE_PARSER_TAGS tagFound = getTagForString(tag.Tag);

			bool foundTag = false;
			if (tagFound != PAGE_PARSER_TAGS.PPT_NONE)
			{
				List<PAGE_PARSER_TAGS> stack = parseResult.m_tagStack;
				while (stack.Count > 0 && foundTag == false)
				{
					PAGE_PARSER_TAGS topTag = stack[(stack.Count)-1];
					stack.RemoveAt(stack.Count-1);
					if (topTag == tagFound)
					{
						foundTag = true;
					}
				}
			}

			if (foundTag)
			{
				CXML_Container container = parseResult.m_container;

				CI_XML_DrawableObject currOpenObj = container.GetTopOpenContainer();
				CloseFirstOfTag(currOpenObj, tagFound);
			}
        }
		
		internal static void foundCharacters(string inText, XML_PageParser parseResult, bool prevIsString)
		{
			// Newlines are removed and the text is trimmed at both ends, so "\n  Hello \n" becomes
			// "Hello". Text made only of whitespace adds nothing, while spaces between words are
			// kept.
			string foundString = inText.Replace("\n", string.Empty);
			foundString = foundString.Trim();
			if (prevIsString)
			{
				// Leave any spaces here.
			}
			if (foundString.Length > 0)
			{
				parseResult.addStringToCurrentOpenTag(foundString, prevIsString);
			}
		}
		
        internal void parseFileWithName(string filename, List<string> replacementVals)
        {
			// Files are looked up under the popups folder of Constants.TEXT_FILES_DIRECTORY. If
			// the asset cannot be loaded, nothing is parsed and LoadedSuccessfully stays false.
			string filepath = string.Format("{0}/popups/{1}", Constants.TEXT_FILES_DIRECTORY, filename);
			UnityEngine.TextAsset xmlHandle = (UnityEngine.TextAsset)ResourceLocator.LoadResourceImmediate(typeof(UnityEngine.TextAsset), filepath);

			if (xmlHandle != null)
			{
				string xmlString = xmlHandle.text;

				// "&nbsp;" becomes a self-closing tag so it reaches didStartElement as PPT_SPACE.
				string filteredString = xmlString.Replace("&nbsp;", "<nbsp/>");
				// Replacement i is swapped in for the placeholder built from "<r%d/>" and i.
				// Because "&nbsp;" was rewritten first, any "&nbsp;" inside a replacement value is
				// not turned into <nbsp/>.
				if (replacementVals != null)
				{
					for (int i = 0; i < replacementVals.Count(); i++)
					{
						string repStr = replacementVals[i];
						string kStrNum = CUtilities.CreateFormattedString("<r%d/>", i);
			            filteredString = filteredString.Replace(kStrNum, repStr);
					}
				}
				
				// A fresh container replaces the one made by the constructor, so m_container keeps
				// nothing from an earlier parse.
				m_container = new CXML_Container(m_controller);
				int containerWidth = 480;
				// Compiles at a fixed width of 480, the same width Draw uses for layout.
				compiler.Compile(filteredString, containerWidth);

				m_loadedSuccessfully = true;
			}

	    }
		
		/// <summary>
		/// Must follow a successful parse. The container is attached to containerObject and its
		/// atlas is set up before layout at width 480 with the compiled lines. After that, the
		/// compiler merges same text chunks, updates its height and draws.
		/// </summary>
		internal void Draw(UnityEngine.GameObject containerObject)
		{
			int containerWidth = 480;
			m_container.SetUpGameObject(containerObject);
			m_container.SetUpAtlas();
			m_container.PrepareForDraw(null, containerWidth, null, compiler.d.Lines);
			compiler.MergeSameTextChunks();
			compiler.UpdateHeight();
			compiler.Draw(0.1f, null);
		}

        /// <summary>
        /// Works like parseFileWithName but without the file lookup or placeholder replacement. A
        /// null string leaves LoadedSuccessfully false.
        /// </summary>
        internal void parseString(string xmlString)
        {
			if (xmlString != null)
			{
				string filteredString = xmlString.Replace("&nbsp;", "<nbsp/>");

				m_container = new CXML_Container(m_controller);
				int containerWidth = 480;
                compiler.Compile(filteredString, containerWidth);
				
				m_loadedSuccessfully = true;
			}
        }
	}
}
