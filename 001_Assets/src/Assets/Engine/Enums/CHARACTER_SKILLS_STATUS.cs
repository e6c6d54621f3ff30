/*
 * Enum of skill states: none (0), charging, succeeded or failed.
 */
namespace Assets.Engine.Enums
{
	public enum CHARACTER_SKILLS_STATUS
	{
		CHARACTER_SKILLS_STATUS_NONE = 0,
		CHARACTER_SKILLS_STATUS_CHARGING,
		CHARACTER_SKILLS_STATUS_SUCCESS,
		CHARACTER_SKILLS_STATUS_FAILED
	}
}
