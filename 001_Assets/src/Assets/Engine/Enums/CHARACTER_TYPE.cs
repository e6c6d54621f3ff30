/*
 * Enum of character kinds, with NONE at -1.
 */
namespace Assets.Engine.Enums
{
	public enum CHARACTER_TYPE
	{
		CHARACTER_TYPE_NONE = -1,
		CHARACTER_TYPE_THE_PLAYER = 0,
		CHARACTER_TYPE_PLAYER = CHARACTER_TYPE_THE_PLAYER,
		/// <summary>
		/// This follows the PLAYER alias, so it is 1 and MOB is 2.
		/// </summary>
		CHARACTER_TYPE_OTHER_PLAYER,
		CHARACTER_TYPE_MOB
	}
}
