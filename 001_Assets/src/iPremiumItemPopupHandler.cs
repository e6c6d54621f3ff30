/// <summary>
/// Premium popup actions keyed by server ID, plus a close call with no argument.
/// </summary>
public interface iPremiumItemPopupHandler
{	
	void buySelectedPremiumItem( int serverID );
	void viewItem( int serverID );
	void closePremiumPopup();
}
