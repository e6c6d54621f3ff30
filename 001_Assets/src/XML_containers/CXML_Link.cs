/*
 * Ties a parsed <a> element to an image and an action string. SetImage and SetAction store these;
 * PrepareForDraw runs the base preparation and then hands this link to the image, and a later
 * press sends the stored action to the container's TakeAction. CXML_Image.SetUpLink only keeps the
 * link once that image's own PrepareForDraw has produced an NGUI image, so SetImage must be called
 * and the image prepared before this link is prepared.
 */
using UnityEngine;
using HTMLEngine.Core;
using HTMLEngine.NGUI;
using System.Collections.Generic;


namespace XML_containers
{
	internal class CXML_Link : CI_XML_DrawableContentOwner
	{
		private GameObject m_button;
		private string m_action;
		private bool m_positionSet;
		private CXML_Container m_container;
		private CXML_Image m_buttonImages;
		private bool m_attributesSet;

		internal CXML_Link(CXML_Container container, CI_XML_DrawableObject owner) :
			base(owner)
		{
			m_container = container;
			m_buttonImages = null;
			m_action = null;       // null mean no action
			m_positionSet = false; // for moving up and down container
			m_button = null;
			m_attributesSet = false;
		}

		~CXML_Link()
		{

		}

		internal override XML_PageParser.PAGE_PARSER_TAGS TagType()
		{
			return XML_PageParser.PAGE_PARSER_TAGS.PPT_LINK;
		}

		internal void SetImage(CXML_Image buttonImages)
		{
			m_buttonImages = buttonImages;
		}

		internal void SetAction(string actionStr)
		{
			m_action = actionStr;
		}

		private string GetAction()
		{
			return m_action;
		}

		internal void SetButton(GameObject button)
		{
			m_button = button;
		}
		
		/// <summary>
		/// The pressed object is not consulted; every press forwards the same stored action, null
		/// included, to the owning container.
		/// </summary>
		public void buttonPressed(GameObject button)
		{
			m_container.TakeAction(m_action);
		}

		internal override void PrepareForDraw(UnityEngine.GameObject parentObject, int width, HTMLEngine.Core.DeviceChunkLine currentLine, List<HTMLEngine.Core.DeviceChunkLine> lineList)
		{
			// get sub class data first
			base.PrepareForDraw(parentObject, width, currentLine, lineList);

			// Set our custom params on this buttonimage
			// so that we can process this
			// particular attribute.
			m_buttonImages.SetUpLink(this);
		}

		public override string ToString ()
		{
			return "<a>";
		}
	}
}
