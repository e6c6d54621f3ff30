// Part of the stand-in for NGUI.

/// <summary>
/// Where one sprite lies in its atlas, with its border and padding in pixels.
/// </summary>
public class UISpriteData
{
	public string name = "Sprite";
	public int x;
	public int y;
	public int width;
	public int height;

	public int borderLeft;
	public int borderRight;
	public int borderTop;
	public int borderBottom;

	public int paddingLeft;
	public int paddingRight;
	public int paddingTop;
	public int paddingBottom;
}
