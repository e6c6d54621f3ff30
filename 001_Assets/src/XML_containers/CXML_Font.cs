/*
 * Marks a font element in the parsed page; beyond its content-owner base it only reports the
 * PPT_FONT tag and prints as "<font>".
 */
using UnityEngine;

namespace XML_containers
{
	internal class CXML_Font : CI_XML_DrawableContentOwner
	{
		internal CXML_Font (CI_XML_DrawableObject owner) : base(owner)
		{

		}

		~CXML_Font()
		{
		}

		internal override XML_PageParser.PAGE_PARSER_TAGS TagType ()
		{
			return XML_PageParser.PAGE_PARSER_TAGS.PPT_FONT;
		}

		public override string ToString ()
		{
			return "<font>";
		}
	}
}
