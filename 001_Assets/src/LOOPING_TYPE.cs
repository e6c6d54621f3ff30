/// <summary>
/// Enum of loop modes: none (0), one way or bidirectional.
/// </summary>
public enum LOOPING_TYPE
{
	LOOPING_NONE = 0,
	LOOPING_ONE_WAY,
	LOOPING_BIDIRECTIONAL
}
