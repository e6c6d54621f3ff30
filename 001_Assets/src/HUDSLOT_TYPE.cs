/// <summary>
/// Enum of HUD slot contents: empty (0), skill, item or either.
/// </summary>
internal enum HUDSLOT_TYPE 
{	
	HUDSLOT_EMPTY = 0,
	HUDSLOT_SKILL,
	HUDSLOT_ITEM,
	HUDSLOT_EITHER
};
