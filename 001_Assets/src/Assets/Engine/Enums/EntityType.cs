/*
 * Enum telling whether an entity is a player (0) or a mob (1).
 */
namespace Assets.Engine.Enums
{
	public enum EntityType
	{
		EntityType_Player = 0,
		EntityType_Mob = 1,
	}
}
