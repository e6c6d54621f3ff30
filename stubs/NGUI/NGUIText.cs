// Part of the stand-in for NGUI.
using UnityEngine;

/// <summary>
/// Text measuring with a shared font setting. Sizes are an estimate: each character is half the
/// font size wide and each line one font size high; lines wrap at the wrap width.
/// </summary>
public static class NGUIText
{
	internal const int DEFAULT_FONT_SIZE = 16;

	public static UIFont bitmapFont;

	/// <summary>Width at which lines wrap; 0 or less means no wrapping.</summary>
	internal static int rectWidth;

	/// <summary>Most lines printed; 0 means no limit.</summary>
	internal static int maxLines;

	internal static int fontSize
	{
		get { return (bitmapFont != null && bitmapFont.defaultSize > 0) ? bitmapFont.defaultSize : DEFAULT_FONT_SIZE; }
	}

	public static Vector2 CalculatePrintedSize(string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return Vector2.zero;
		}
		float charWidth = fontSize * 0.5f;
		int maxChars = 0;
		if (rectWidth > 0)
		{
			maxChars = Mathf.Max(1, (int)(rectWidth / charWidth));
		}

		int lines = 0;
		int widest = 0;
		string[] paragraphs = text.Replace("\r", string.Empty).Split('\n');
		for (int i = 0; i < paragraphs.Length; i++)
		{
			int length = StripColourCodes(paragraphs[i]).Length;
			if (maxChars > 0 && length > maxChars)
			{
				lines += (length + maxChars - 1) / maxChars;
				widest = Mathf.Max(widest, maxChars);
			}
			else
			{
				lines += 1;
				widest = Mathf.Max(widest, length);
			}
		}
		if (maxLines > 0 && lines > maxLines)
		{
			lines = maxLines;
		}
		return new Vector2(widest * charWidth, lines * fontSize);
	}

	/// <summary>
	/// Removes colour codes such as [ff0000] and [-], which print nothing.
	/// </summary>
	private static string StripColourCodes(string text)
	{
		System.Text.StringBuilder sb = new System.Text.StringBuilder(text.Length);
		int i = 0;
		while (i < text.Length)
		{
			if (text[i] == '[')
			{
				if (i + 2 < text.Length && text[i + 1] == '-' && text[i + 2] == ']')
				{
					i += 3;
					continue;
				}
				if (i + 7 < text.Length && text[i + 7] == ']' && IsHex(text, i + 1, 6))
				{
					i += 8;
					continue;
				}
			}
			sb.Append(text[i]);
			i++;
		}
		return sb.ToString();
	}

	private static bool IsHex(string text, int start, int count)
	{
		for (int i = start; i < start + count; i++)
		{
			if (System.Uri.IsHexDigit(text[i]) == false)
			{
				return false;
			}
		}
		return true;
	}
}
