/// <summary>
/// Open page ids handed to a page through COpenPageInfo.
/// </summary>
public enum eCharacterSelectDataFlags
{
	PopInItemShop = 1
};
