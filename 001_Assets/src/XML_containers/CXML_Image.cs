using System.Collections.Generic;
using HTMLEngine.Core;
using HTMLEngine.NGUI;
using HTMLEngine;
using UnityEngine;

namespace XML_containers
{
	/// <summary>
	/// Inline image; both paths are queued for loading on the container when the node is built.
	/// </summary>
	internal class CXML_Image : CI_XML_DrawableObject
	{
		// as we are an image
		// we load the image up and get it's width
		// from the HTML engine device

		// two image paths, one for normal images, the other for alt images
		private string m_imgMain, m_imgAlt;
		private CController m_controller;

		private float m_width, m_height;

		// container - my wrapper class
		private CXML_Container m_container;

		private NGUIImage m_nguiImage;

		internal CXML_Image(CI_XML_DrawableObject owner, CController controller, string mainName, string altName, CXML_Container container) :
			base(owner)
		{
			m_controller = controller;

			m_imgMain = mainName;
			m_imgAlt = altName;

			m_container = container;

			if (mainName != null && mainName.Length > 0)
			{
				m_container.AddFilenameToImageLoadList(mainName);
			}

			if (altName != null && altName.Length > 0)
			{
				m_container.AddFilenameToImageLoadList(altName);
			}

			m_width = 0.0f;
			m_height = 0.0f;
		}

		~CXML_Image()
		{

		}

		internal override XML_PageParser.PAGE_PARSER_TAGS TagType ()
		{
			return XML_PageParser.PAGE_PARSER_TAGS.PPT_IMAGE;
		}

		internal override void PrepareForDraw(UnityEngine.GameObject parentObject, int width, HTMLEngine.Core.DeviceChunkLine currentLine, List<HTMLEngine.Core.DeviceChunkLine> lineList)
		{
			// Justification
			// Vertical-Align
			// Font
			// prevIsWord
			// Props:
			// Depth (prop)

			// get sub class data first
			base.PrepareForDraw(parentObject, width, currentLine, lineList);

			// Get inherited params.
			TextAlign align = TextAlign.Left;
			VertAlign valign = VertAlign.Middle;
			
			if (m_attributes != null)
			{
				CXML_Attributes justInfo =
					m_attributes.GetAttributeForType(
						CXML_Attributes.ATTRIBUTE_TYPE.AT_JUSTIFY);
				CXML_Attributes vertInfo =
					m_attributes.GetAttributeForType(
						CXML_Attributes.ATTRIBUTE_TYPE.AT_VERTICAL_ALIGN);
				if (justInfo != null)
				{
					align = (TextAlign) justInfo.GetValue();
				}
				if (vertInfo != null)
				{
					valign = (VertAlign) vertInfo.GetValue();
				}
			}
			
			HtFont font = null;
			if (m_attributes != null)
			{
				font = m_attributes.GetFont();
			}

			bool prevIsWord = false;
			Dictionary<DeviceChunk, string> Links =
				new Dictionary<DeviceChunk, string>();

			// Image properties.
			string imgTag = m_imgMain;
			string altImgTag = m_imgAlt;

			int width2 = int.MaxValue;
			int height = int.MaxValue;
			int cacheID = -1;
			float floatWidth = width; 

			if(m_attributes != null)
			{
				// When no width attribute is present the width becomes -1, which later means the
				// image's own width.
				if(!m_attributes.GetWidthForBaseValue(floatWidth, out floatWidth))
				{
					floatWidth = -1f;
				}
			}
			else
			{
				floatWidth = -1f;
			}

			// Height is resolved against the screen height, not the line or the container.
			float floatHeight = Screen.height;
			if(m_attributes != null)
			{
				if(!m_attributes.GetHeightForBaseValue(floatHeight, out floatHeight))
				{
					floatHeight = -1f;
				}
			}
			else
			{
				floatHeight = -1f;
			}

			// Unless a dimension is -1, the float size is cut down to whole pixels.
			width2 = (int) floatWidth;
			height = (int) floatHeight;

			DeviceChunkLine line = currentLine;

			// load our img via the HTMLEngine DEVICE - hitting the Unity texture
			// reading the width/height and putting that into our dimensions
			HtImage HTMLEngineImage = HtEngine.Device.LoadImage(imgTag, altImgTag, cacheID);

			// a negative width means we use the image's own width
			if(width2 < 0)
			{
				width2 = HTMLEngineImage.Width;
			}
			
			// a negative height means we use the image's own height
			if(height < 0)
			{
				height = HTMLEngineImage.Height;
			}

			DeviceChunkDrawImage btn =
				OP<DeviceChunkDrawImage>.Acquire();
			
			btn.parentObject = parentObject;

			// Images inside an owner are parented to the owner's content object, which replaces
			// the passed parent.
			if(m_owner != null)
			{
				btn.parentObject = m_owner.GetContentObject();
			}

			btn.Image = HTMLEngineImage;

			btn.Rect.Width = width2;
			btn.Rect.Height = height;

			btn.Depth = m_currentDepth;

			NGUIImage nguiImage = btn.Image as NGUIImage;
			if (nguiImage != null)
			{
				// set up the image in an atlas for our container
				// and apply the capping to the main and alt sprites
				UIAtlas atlas = nguiImage.SetUpImageForAtlas(m_container);
				// The alt sprite is capped first, then the main one; both take the same capping
				// attributes.
				if(atlas != null)
				{
					SetUpAtlasWithCapping(atlas, m_attributes, m_imgAlt);
					SetUpAtlasWithCapping(atlas, m_attributes, m_imgMain);
				}

				nguiImage.depth = m_currentDepth;
				m_nguiImage = nguiImage;

			}

			if (line == null)
			{
				line = DeviceChunkCollection.SoftNewLine(
					line, width, align, valign);
				lineList.Add(line);
			}
			
			btn.Font = font;
			btn.Id = this.ToString();

			// One retry on a fresh line; the old line is marked full so nothing else is added to
			// it.
			if (!line.AddChunk(btn, prevIsWord))
			{
				// really, a very basic word wrap as for images
				// we just need to overflow to the next line leaving any 'space' at the end of line
				line.IsFull = true;
				line = DeviceChunkCollection.SoftNewLine(
					line, width, align, valign);
				lineList.Add(line);
				
				// If the image is wider than an empty line, it is logged and returned to the pool,
				// and it is never drawn.
				if(!line.AddChunk(btn, prevIsWord))
				{
					// couldn't fit obviously
					HtEngine.Log(HtLogLevel.Error,
					             "Could not fit image into line. Image is too big: {0}", btn);
					btn.Dispose();
				}
			}

		}

		public override string ToString ()
		{
			return "<img>";
		}

		/// <summary>
		/// SetUpAtlasWithCapping - looks up the sprite for the given image name
		/// in the atlas and applies the capping attributes to it
		/// </summary>
		internal static void SetUpAtlasWithCapping(UIAtlas atlas, CXML_AttributeHolder attributes, string spriteName)
		{
			if(attributes != null && atlas != null && spriteName != null)
			{
				// basic path retrieval
				if(spriteName != null && spriteName.Contains("/"))
				{
					spriteName = spriteName.Substring(spriteName.LastIndexOf('/') + 1);
				}

				UISpriteData imgSprite = atlas.GetSprite(spriteName); 
				if(imgSprite != null)
				{
					SetUpSpriteWithCapping(imgSprite, atlas, attributes);
				}
			}
		}

		/// <summary>
		/// SetUpSpriteWithCapping - sets the sprite's borders
		/// from the capping attributes
		/// </summary>
		internal static void SetUpSpriteWithCapping(UISpriteData imgSprite, UIAtlas atlas, CXML_AttributeHolder attributes)
		{
			float capLeft = 0.0f;
			float capRight = 0.0f;
			float capTop = 0.0f;
			float capBottom = 0.0f;
			
			CXML_Attributes capping = attributes.GetAttributeForType(CXML_Attributes.ATTRIBUTE_TYPE.AT_CAPPING);
			CXML_Attributes leftCap = attributes.GetAttributeForType(CXML_Attributes.ATTRIBUTE_TYPE.AT_CAP_LEFT);
			CXML_Attributes rightCap = attributes.GetAttributeForType(CXML_Attributes.ATTRIBUTE_TYPE.AT_CAP_RIGHT);
			CXML_Attributes topCap = attributes.GetAttributeForType(CXML_Attributes.ATTRIBUTE_TYPE.AT_CAP_TOP);
			CXML_Attributes bottomCap = attributes.GetAttributeForType(CXML_Attributes.ATTRIBUTE_TYPE.AT_CAP_BOTTOM);
				
			if(capping != null)
			{
				int value = capping.GetValue();
					
				capLeft = value;
				capRight = value;
				capTop = value;
				capBottom = value;
			}
				
			if(leftCap != null)
			{
				capLeft = leftCap.GetValue();
			}
				
			if(rightCap != null)
			{
				capRight = rightCap.GetValue();
			}
				
			if(topCap != null)
			{
				capTop = topCap.GetValue();
			}
				
			if(bottomCap != null)
			{
				capBottom = bottomCap.GetValue();
			}

			imgSprite.borderBottom = (int) capBottom;
			imgSprite.borderLeft = (int) capLeft;
			imgSprite.borderRight = (int) capRight;
			imgSprite.borderTop = (int) capTop;

		}

		/// <summary>
		/// This only works after PrepareForDraw has run, because the NGUI image does not exist
		/// before that.
		/// </summary>
		internal void SetUpLink(CXML_Link link)
		{
			if(m_nguiImage != null)
			{
				m_nguiImage.m_link = link;
			}
		}
	}
}
