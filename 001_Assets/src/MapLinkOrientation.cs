/// <summary>
/// Where a zone link sits on the map, clockwise from the top.
/// </summary>
public enum MapLinkOrientation
{
	TOP = 0,
	TOP_RIGHT,
	RIGHT,
	BOTTOM_RIGHT,
	BOTTOM,
	BOTTOM_LEFT,
	LEFT,
	TOP_LEFT
};
