/// <summary>
/// Enum of SII kinds with explicit values, NONE at -1 and 0 to 10 for the rest.
/// </summary>
public enum SII_TYPE
{
	SII_NONE = -1,
	SII_QUEST_GIVER = 0,
    SII_QUEST_ADVANCER = 1,
	SII_TRAINER = 2,
    SII_SHOP = 3,
	SII_QUEST_GIVER_NOT_YET = 4,
	SII_ENEMY_OWNED = 5,
	SII_ENEMY_LOCKED = 6,
	SII_MAIL = 7,
	SII_BOUNTYBOARD = 8,
    SII_BOUNTYBOARD_NOT_YET = 9,
    SII_GROUP = 10
}
