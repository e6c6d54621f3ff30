/// <summary>
/// Interface for item popup owners; each item action receives the item's server ID, while
/// closePopup takes no argument.
/// </summary>
public interface iItemPopupHandler
{
	void equipSelectedItem( int serverID );
	void unEquipSelectedItem( int serverID );
	void sellSelectedItem( int serverID );
	void buySelectedItem( int serverID );
	void backToPremiumPopup( int serverID );
	void useSelectedItem( int serverID );
	void dropSelectedItem( int serverID );
	void closePopup();
	void favouriteItem( int serverID );
	void unfavouriteItem( int serverID );
}
