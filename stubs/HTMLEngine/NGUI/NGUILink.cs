// Part of the stand-in for the HTMLEngine library.
using UnityEngine;

namespace HTMLEngine.NGUI
{
	/// <summary>
	/// Sits on a drawn link: tints the widget while it is hovered or pressed (HtEngine.LinkHoverColor,
	/// HtEngine.LinkPressedFactor) and, when clicked, sends HtEngine.LinkFunctionName to the link
	/// object with the clicked object; a link object without that method gets buttonPressed (the
	/// game's button-handler message) instead.
	/// </summary>
	public class NGUILink : MonoBehaviour
	{
		public object m_link;
		private UIWidget m_widget;
		private Color m_color;

		internal void SetUp(object link, UIWidget widget)
		{
			m_link = link;
			m_widget = widget;
			m_color = widget.color;
		}

		void OnHover(bool isOver)
		{
			if (m_widget != null)
			{
				m_widget.color = isOver ? NGUIDevice.ToColor(HtEngine.LinkHoverColor) : m_color;
			}
		}

		void OnPress(bool isPressed)
		{
			if (m_widget == null)
			{
				return;
			}
			if (isPressed)
			{
				float f = HtEngine.LinkPressedFactor;
				m_widget.color = new Color(m_color.r * f, m_color.g * f, m_color.b * f, m_color.a);
			}
			else
			{
				m_widget.color = m_color;
			}
		}

		void OnClick()
		{
			if (m_link == null)
			{
				return;
			}
			string function = HtEngine.LinkFunctionName;
			if (!string.IsNullOrEmpty(function) && Messages.Call(m_link, function, gameObject, true))
			{
				return;
			}
			Messages.Call(m_link, "buttonPressed", gameObject, true);
		}
	}
}
