/*
 * Represents a <p> element: a drawable content owner whose tag type is paragraph and which always
 * asks to start on a new line.
 */
namespace XML_containers
{
    internal class CXML_Paragraph : CI_XML_DrawableContentOwner
    {
        internal CXML_Paragraph(CI_XML_DrawableObject owner) : base(owner)
        {

        }

        internal override XML_PageParser.PAGE_PARSER_TAGS TagType()
        {
            return XML_PageParser.PAGE_PARSER_TAGS.PPT_PARAGRAPH;
        }

        internal override bool RequiresNewLine()
        { return true;
        }

        public override string ToString()
        {
            return "<p>";
        }
    }
}
