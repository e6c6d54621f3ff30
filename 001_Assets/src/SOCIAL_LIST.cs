/// <summary>
/// Enum of social lists: all (0), clan, friends or group.
/// </summary>
public enum SOCIAL_LIST
{
	All = 0,	
	Clan, 
	Friends,
	Group
}
