/// <summary>
/// Enum of post kinds: none (0), user (1) or level (2).
/// </summary>
public enum SOCIAL_NETWORKING_POST_TYPE
{
	SNPT_NONE = 0,
	SNPT_USER,
	SNPT_LEVEL
}
