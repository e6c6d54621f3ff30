/// <summary>
/// Enum of point kinds: none (0), stone (1) or link (2).
/// </summary>
public enum POINT_TYPE
{
	POINT_NONE = 0,
	POINT_STONE,
	POINT_LINK
}
