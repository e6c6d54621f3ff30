/// <summary>
/// Unlike SOCIAL_NETWORK_MENU, 0 here is SNT_NONE, so Facebook is 1.
/// </summary>
public enum SOCIAL_NETWORKING_TYPE
{
	SNT_NONE = 0,
	SNT_FACEBOOK,
	SNT_TWITTER
}
