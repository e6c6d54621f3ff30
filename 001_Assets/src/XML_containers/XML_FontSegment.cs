/*
 * Lays out one run of text as HTMLEngine text chunks on device lines. CXML_FontSegment gets its
 * text from SetText and a font from SetAttributes, which resolves an HtFont through the base
 * container; PrepareForDraw then gathers alignment, colour and font from the inherited attributes
 * and passes them to SetUpTextChunk. That static method appends the text to the current line,
 * opening lines as needed and splitting text that does not fit across further lines, each added to
 * the shared line list. SetAttributes should run before PrepareForDraw, because the fallback font
 * comes from the settings it builds. CFontRender only holds integer constants, and CFontSettings
 * carries the chosen font.
 */
using UnityEngine;
using HTMLEngine.Core;
using HTMLEngine;
using System.Collections.Generic;

namespace XML_containers
{
	internal class CFontRender
	{
		// text rendering
		internal static int JUSTIFY_LEFT = 0;
		internal static int JUSTIFY_PARAGRAPH = 1;
		internal static int JUSTIFY_CENTER = 2;
		internal static int JUSTIFY_RIGHT = 3;

		internal static int FONT_BODY = 1;
		internal static int FONT_TINY = 2;
		internal static int FONT_LARGE;
		internal static int FONT_DAMAGE = 3;
		internal static int NUM_FONTS = 4;

		public CFontRender()
		{

		}
	}

	internal class CXML_FontSegment : CI_XML_DrawableObject
	{
		// our con as this will wrap a container
		private CController m_controller;
		/// <summary>
		/// Source of both indexed fonts and the default font for SetAttributes.
		/// </summary>
		private CXML_Container m_baseContainer;

		private string m_string;
		// basic identification of our font and data
		// standardized to be agnostic of NGUI UIfont
		private CFontSettings m_fontSettings;

		// rendering properties
		private bool m_prevIsString;

		#region constructors
		internal CXML_FontSegment(CController controller, CI_XML_DrawableObject owner, CXML_Container baseContainer) :
			base(owner)
		{
			m_controller = controller;
			m_string = null;
			m_fontSettings = null;
			m_baseContainer = baseContainer;
		}

		~CXML_FontSegment()
		{
			m_fontSettings = null;
			m_string = null;
		}

		/// <summary>
		/// After this, SetAttributes can no longer find any font and PrepareForDraw falls back only
		/// to fonts given by the attributes.
		/// </summary>
		internal override void Destroy ()
		{
			m_fontSettings = null;
			m_controller = null;
			m_baseContainer = null;
		}
		#endregion

		#region abstract implementations
		/// <summary>
		/// Passed on to AddChunk as prevIsWord when this segment is laid out; it stays false until
		/// set.
		/// </summary>
		internal bool PrevIsString
		{
			set { m_prevIsString = value; }
		}

		internal void SetText(string theText)
		{
			m_string = theText;
		}

		internal XML_PageParser.PAGE_PARSER_TAGS GetType ()
		{
			return XML_PageParser.PAGE_PARSER_TAGS.PPT_FONT_SEGMENT;
		}

		internal override void SetAttributes (CXML_AttributeHolder attributes)
		{
			base.SetAttributes(attributes);

			// init out font settings
			m_fontSettings = null;
			// A fresh settings object is built on every call, so a font picked by an earlier call
			// never carries over.
			m_fontSettings = new CFontSettings();

			// see if we need to load a new font
			if (attributes != null)
			{
				// -1 stands for no font type given; only values of zero or more are looked up by
				// index.
				int fontType = -1;
				CXML_Attributes fontInfo = attributes.GetAttributeForType(CXML_Attributes.ATTRIBUTE_TYPE.AT_FONT_TYPE);
				if (fontInfo != null)
				{
					fontType = fontInfo.GetValue();
				}

				// load our font from our container
				if(m_baseContainer != null)
				{
					if (fontType >= 0)
					{
						m_fontSettings.m_font = m_baseContainer.GetFontForIndex(fontType);
					}

					// Reached when no index lookup ran or the lookup gave null; either way the
					// container's default font is used.
					if (m_fontSettings.m_font == null)
					{
						// use default font
						m_fontSettings.m_font = m_baseContainer.DefaultFont;
					}
				}
			}
			else if(m_baseContainer != null)
			{
				// Without attributes the default font is still chosen; with no base container the
				// font stays null.
				m_fontSettings.m_font = m_baseContainer.DefaultFont;
			}
		}

		internal override void PrepareForDraw(GameObject parentObject, int width, DeviceChunkLine currentLine, List<DeviceChunkLine> lineList)
		{
			base.PrepareForDraw (parentObject, width, currentLine, lineList);

			// Justification
			// Vertical Align
			// Font properties
			// Colors
			// Deco
			// Effect
			// EffectColor
			// EffectAmount
			// prevIsWord

			// Get inherited params from Container via 'attributes'
			TextAlign align = TextAlign.Left;
			VertAlign valign = VertAlign.Middle;
			DrawTextDeco deco = DrawTextDeco.None;
			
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

			// Standard set up.
			HtFont font = null;
			// White is used unless an AT_COLOR attribute supplies a string for HtColor.Parse.
			HtColor color = HtColor.white;

			// look for font and colour in our attributes
			if (m_attributes != null)
			{
				font = m_attributes.GetFont();
				CXML_Attributes colorInfo =
					m_attributes.GetAttributeForType(
						CXML_Attributes.ATTRIBUTE_TYPE.AT_COLOR);
				if (colorInfo != null)
				{
					string colorStr = colorInfo.GetStringValue();
					color = HtColor.Parse(colorStr);
				}
			}

			// otherwise use the font from the font settings we constructed
			if (font == null && m_fontSettings != null)
			{
				// A font from the attributes wins; the one chosen in SetAttributes is only the
				// fallback, and font can still be null after this.
				font = m_fontSettings.m_font;
			}


			// No effect is set here, so SetUpTextChunk takes its plain DeviceChunkDrawText
			// branches for every segment.
			DrawTextEffect effect = DrawTextEffect.None;
			HtColor effectColor = HtEngine.DefaultColor;
			int effectAmount = 1;

			Dictionary<DeviceChunk, string> Links =
				new Dictionary<DeviceChunk, string>();

			// Tells the line whether a word run came just before this segment, as set through
			// PrevIsString.
			bool prevIsWord = m_prevIsString;
			string id = null;

			if (m_attributes != null)
			{
				CXML_Attributes vertAlign = m_attributes.GetAttributeForType(
					CXML_Attributes.ATTRIBUTE_TYPE.AT_VERTICAL_ALIGN);
				if (vertAlign != null)
				{
					valign = (VertAlign) vertAlign.GetValue();
				}
				vertAlign = m_attributes.GetAttributeForType(
					CXML_Attributes.ATTRIBUTE_TYPE.AT_JUSTIFY);
				if (vertAlign != null)
				{
					align = (TextAlign) vertAlign.GetValue();
				}
			}

			GameObject targetObj = null;
			// A lone newline is never drawn, so it gets no parent object; other text is parented
			// to the owner's content object.
			if(m_owner != null && m_string != "\n") targetObj = m_owner.GetContentObject();


			SetUpTextChunk(m_string, prevIsWord, id, width, Links,
			               lineList, currentLine,
			               align, valign,
			               font, color, deco,
			               effect, effectColor, effectAmount,
			               targetObj, m_currentDepth);
		}

		/// <summary>
		/// Appends text to currLine, or to a new line, and wraps what does not fit. currLine is
		/// passed by value, so callers see the lines created here only through Lines.
		/// </summary>
		internal static void SetUpTextChunk(
			string text, bool prevIsWord, string id, int viewportWidth,
			Dictionary<DeviceChunk, string> Links,
			List<DeviceChunkLine> Lines, DeviceChunkLine currLine,
			TextAlign align, VertAlign valign,
			HtFont font, HtColor color, DrawTextDeco deco,
			DrawTextEffect effect, HtColor effectColor, int effectAmount,
			GameObject parentObject, int depth)
		{
			DeviceChunkDrawText DChunk = null;
			// If first chunk on device, convert to line.
			if (currLine == null)
			{
				// With no current line yet, a first line is opened and registered so the chunk has
				// somewhere to go.
				currLine = DeviceChunkCollection.SoftNewLine(
							currLine, viewportWidth,
							align, valign);
				Lines.Add(currLine);
			}

			// Create the chunk here.
			if (effect == DrawTextEffect.None)
			{
				DChunk = DeviceChunkCollection.AcquireDeviceChunkDrawText(id, text,
				                              font, color, deco,
				                        		DChunk != null && (DChunk.Deco != deco), prevIsWord);
			}
			else
			{
				DChunk = DeviceChunkCollection.AcquireDeviceChunkDrawTextEffect(id, text,
				                       font, color, deco,
				                       DChunk != null && (DChunk.Deco != deco),
				                       effect, effectAmount, effectColor, prevIsWord);
			}

			// A newline chunk is only measured: it opens a new line whose height is taken from the
			// chunk, and the chunk is then disposed, so a newline adds vertical space without a
			// drawn chunk.
			if (text == "\n")
			{
				currLine = DeviceChunkCollection.SoftNewLine(
					currLine, viewportWidth, align, valign);
				Lines.Add(currLine);
				currLine.Height = DChunk.Rect.Height;
				DChunk.Dispose();
			}
			else
			{
				// Add the chunk to the line.
				DChunk.parentObject = parentObject;
				DChunk.Depth = depth;


				string Link = null;
				// When AddChunk refuses the chunk, its text is taken back, the chunk disposed, and
				// the text re-split; every piece from here on is added with prevIsWord true.
				if (!currLine.AddChunk(DChunk, prevIsWord))
				{
					// Close this line and start a new one
					prevIsWord = true;


					string remainder = DChunk.Text;
					DChunk.Dispose();
					DChunk = null;

					bool dechunkWordWrap = DChunk != null && (DChunk.Deco != deco);

					/* split at spaces or non-ascii  */
					string part1 = null;
					int part1len = 0;
					
					// Finds the first space or character above 255: "hello world" gives part1
					// "hello" with part1len 5. With neither, part1 stays null and the whole text
					// goes to the width loop below.
					for (part1len = 0; part1len < remainder.Length; part1len++)
					{
						if (remainder[part1len] > 255 || remainder[part1len] == ' ')
						{
							/* Take chars before break */
							part1 = remainder.Substring(0, part1len);
							break;
						}
					}
					
					if (part1 != null)
					{
						DeviceChunkDrawText DChunk2;
						if (effect == DrawTextEffect.None)
						{
							DChunk2 = DeviceChunkCollection.AcquireDeviceChunkDrawText(
								id, part1,
								font, color, deco,
							        		dechunkWordWrap, prevIsWord);
						}
						else
						{
							DChunk2 = DeviceChunkCollection.AcquireDeviceChunkDrawTextEffect(
								id, part1,
								font, color, deco,
								dechunkWordWrap,
								effect, effectAmount, effectColor, prevIsWord);
						}
						DChunk2.parentObject = parentObject;
						DChunk2.Depth = depth;

						// If the first word fits on the current line it stays there, and the
						// remainder keeps the break character onward, " world" in the example
						// above.
						if (currLine.AddChunk(DChunk2, prevIsWord))
						{
							if (Link != null && ! Links.ContainsKey(DChunk2))
							{
								Links.Add(DChunk2, Link);
							}
							remainder = remainder.Substring(part1len);
							dechunkWordWrap = false;
						}
					}

					// Splits the remainder into line-sized pieces by summing single-character
					// widths. With viewportWidth 100 and every character 30 wide, avail goes 70,
					// 40, 10, then -20 at i = 3, so the first three characters go onto a new line
					// and counting restarts at the fourth.
					int i = 0;
					int avail = viewportWidth;
					while (i < remainder.Length)
					{
						avail -= font.Measure(remainder[i].ToString()).Width;
						// The i > 0 check puts at least one character on each line, so a character
						// wider than the viewport still moves the loop forward instead of
						// repeating forever.
						if (avail < 0 && i > 0)
						{
							string s;
							DeviceChunkDrawText DChunk2;
							if (effect == DrawTextEffect.None)
							{
								s = remainder.Substring(0, i);
								DChunk2 = DeviceChunkCollection.AcquireDeviceChunkDrawText(
									id, s,
									font, color, deco,
								        		dechunkWordWrap, prevIsWord);
							}
							else
							{
								s = remainder.Substring(0, i);
								DChunk2 = DeviceChunkCollection.AcquireDeviceChunkDrawTextEffect(
									id, s,
									font, color, deco, dechunkWordWrap,
									effect, effectAmount, effectColor, prevIsWord);
							}
							// Each piece opens its own new line, which is why avail restarts at
							// the full viewport width below.
							currLine = DeviceChunkCollection.SoftNewLine(
								currLine, viewportWidth, align, valign);
							Lines.Add(currLine);
							DChunk2.parentObject = parentObject;
							DChunk2.Depth = depth;

							currLine.AddChunk(DChunk2, prevIsWord);
							if (Link != null && ! Links.ContainsKey(DChunk2))
							{
								Links.Add(DChunk2, Link);
							}


							remainder = remainder.Substring(i);
							i = 0;
							avail = viewportWidth;
						}
						else
						{
							i++;
						}
					}

					// Whatever the loop leaves is placed on one more new line of its own.
					if (!string.IsNullOrEmpty(remainder))
					{
						if (effect == DrawTextEffect.None)
						{
							DChunk = DeviceChunkCollection.AcquireDeviceChunkDrawText(
								id, remainder,
								font, color, deco,
							        		dechunkWordWrap, prevIsWord);
						}
						else
						{
							DChunk = DeviceChunkCollection.AcquireDeviceChunkDrawTextEffect(
								id, remainder,
								font, color, deco, dechunkWordWrap,
								effect, effectAmount, effectColor, prevIsWord);
						}
						
						currLine = DeviceChunkCollection.SoftNewLine(
							currLine, viewportWidth, align, valign);
						Lines.Add(currLine);
						DChunk.parentObject = parentObject;
						DChunk.Depth = depth;

						currLine.AddChunk(DChunk, prevIsWord);
						if (Link != null && ! Links.ContainsKey(DChunk))
						{
							Links.Add(DChunk, Link);
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns the raw text, so it is null until SetText runs.
		/// </summary>
		public override string ToString ()
		{
			return m_string;
		}

		#endregion
	}

	internal class CFontSettings
	{
		internal int m_selectedFontId;
		internal string m_fontName = string.Empty;

		private float m_stretch;

		// for this content - we are talking worldspace
		// not pixels - so units will be worldspace
		private float ms_fontHeight;
		private float m_widthOfSpaceCharacter;
		private float m_fontSpaceBetweenEachLetter;
		private float m_fontScale;

		/// <summary>
		/// Written by CXML_FontSegment.SetAttributes and used by its PrepareForDraw when the
		/// attributes give no font.
		/// </summary>
		internal HtFont m_font;

		internal CFontSettings()
		{
		}

		internal void SetDefaultSettings(bool is3D)
		{

		}

		internal void SetScale(float newVal)
		{

		}
	}
}
