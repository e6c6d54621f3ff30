/// <summary>
/// Item template ids the client looks for by number.
/// </summary>
public enum HW_ITEM_TYPE
{
	HW_ITEM_TYPE_CLAN_TOKEN = 6
};
