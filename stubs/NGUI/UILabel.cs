// Part of the stand-in for NGUI.
using UnityEngine;

/// <summary>
/// A text widget. Keeps its text, font and layout settings; its printed size is the estimate of
/// NGUIText.
/// </summary>
public class UILabel : UIWidget
{
	public enum Overflow
	{
		ShrinkContent,
		ResizeFreely,
	}

	private string m_text = string.Empty;
	// Saved with the label, so a label standing for missing prefab content gets a font.
	[SerializeField]
	private UIFont m_font;
	private Overflow m_overflow = Overflow.ShrinkContent;

	public int maxLineCount;

	public string text
	{
		get { return m_text; }
		set
		{
			m_text = value ?? string.Empty;
			FitToText();
		}
	}

	public UIFont bitmapFont
	{
		get { return m_font; }
		set
		{
			m_font = value;
			FitToText();
		}
	}

	public UIFont font
	{
		get { return bitmapFont; }
		set { bitmapFont = value; }
	}

	public Overflow overflowMethod
	{
		get { return m_overflow; }
		set
		{
			m_overflow = value;
			FitToText();
		}
	}

	/// <summary>
	/// Wrapping width; the same as the label's width.
	/// </summary>
	public int lineWidth
	{
		get { return width; }
		set { width = value; }
	}

	/// <summary>
	/// Size of the printed text: wrapped at the label's width unless the label resizes freely.
	/// </summary>
	public Vector2 printedSize
	{
		get
		{
			UIFont oldFont = NGUIText.bitmapFont;
			int oldWidth = NGUIText.rectWidth;
			int oldLines = NGUIText.maxLines;
			NGUIText.bitmapFont = m_font;
			NGUIText.rectWidth = m_overflow == Overflow.ResizeFreely ? 0 : width;
			NGUIText.maxLines = maxLineCount;
			Vector2 size = NGUIText.CalculatePrintedSize(m_text);
			NGUIText.bitmapFont = oldFont;
			NGUIText.rectWidth = oldWidth;
			NGUIText.maxLines = oldLines;
			return size;
		}
	}

	/// <summary>
	/// Size of the label's area.
	/// </summary>
	public Vector2 relativeSize
	{
		get { return new Vector2(width, height); }
	}

	/// <summary>
	/// A freely resizing label takes the size of its text.
	/// </summary>
	private void FitToText()
	{
		if (m_overflow == Overflow.ResizeFreely)
		{
			Vector2 size = printedSize;
			int fontSize = (m_font != null && m_font.defaultSize > 0) ? m_font.defaultSize : NGUIText.DEFAULT_FONT_SIZE;
			SetSize(Mathf.CeilToInt(size.x), Mathf.Max(fontSize, Mathf.CeilToInt(size.y)));
		}
	}
}
