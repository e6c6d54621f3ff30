/// <summary>
/// Menu choice enum where Facebook is 0 and Twitter is 1.
/// </summary>
public enum SOCIAL_NETWORK_MENU
{
	Facebook = 0,	
	Twitter	
}
