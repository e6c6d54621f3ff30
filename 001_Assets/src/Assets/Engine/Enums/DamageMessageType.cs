/*
 * Enum naming who damaged whom: a player or mob hitting a player or mob.
 */
namespace Assets.Engine.Enums
{
	public enum DamageMessageType
	{
		DMT_PlayerToMob = 0,
		DMT_MobToPlayer = 1,
		DMT_MobToMob = 2,
		DMT_PlayerToPlayer = 3,
	};
}
