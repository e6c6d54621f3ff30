/// <summary>
/// Enum of system message categories, with NONE at 0, then skills, item use, trade and so on up to
/// POPUP at 10.
/// </summary>
public enum SYSTEM_MESSAGE_TYPE
{
	SYSTEM_MESSAGE_TYPE_NONE = 0,
	SYSTEM_MESSAGE_TYPE_SKILLS,
	SYSTEM_MESSAGE_TYPE_ITEM_USE,
    SYSTEM_MESSAGE_TYPE_TRADE,
    SYSTEM_MESSAGE_TYPE_FREINDS,
    SYSTEM_MESSAGE_TYPE_CLAN,
    SYSTEM_MESSAGE_TYPE_BATTLE,
    SYSTEM_MESSAGE_TYPE_PARTY,
    SYSTEM_MESSAGE_TYPE_BLOCK,
	SYSTEM_MESSAGE_TYPE_SHOP,
	SYSTEM_MESSAGE_TYPE_POPUP
}
