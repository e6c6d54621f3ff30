// Part of the stand-in for the HTMLEngine library.
using UnityEngine;

namespace HTMLEngine.NGUI
{
	/// <summary>
	/// A font for NGUI labels. Text is measured as NGUI's label estimate does: each character half
	/// the font size wide (rounded up over the run), one font size high.
	/// </summary>
	public class NGUIFont : HtFont
	{
		private UIFont m_uiFont;

		public NGUIFont(string face, int size, bool bold, bool italic) : base(face, size, bold, italic)
		{
		}

		public override HtSize Measure(string text)
		{
			int chars = 0;
			if (text != null)
			{
				for (int i = 0; i < text.Length; i++)
				{
					if (text[i] != '\n' && text[i] != '\r')
					{
						chars++;
					}
				}
			}
			return new HtSize((chars * Size + 1) / 2, Size);
		}

		/// <summary>
		/// The NGUI font labels in this font use: a font asset of this size, made when first asked
		/// for.
		/// </summary>
		public UIFont UIFont
		{
			get
			{
				if (m_uiFont == null)
				{
					GameObject holder = new GameObject(ToString(), false, true);
					m_uiFont = holder.AddComponent<UIFont>();
					m_uiFont.defaultSize = Size;
				}
				return m_uiFont;
			}
		}

		internal void Release()
		{
			if (m_uiFont != null)
			{
				Object.Destroy(m_uiFont.gameObject);
				m_uiFont = null;
			}
		}
	}
}
