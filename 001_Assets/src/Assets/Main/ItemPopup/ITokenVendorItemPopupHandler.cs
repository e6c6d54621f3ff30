/*
 * Popup handler contract: open with an item, buy by stock id, close.
 */
namespace Assets.Main.ItemPopup
{
	public interface ITokenVendorItemPopupHandler
	{
		void openTokenVendorItemPopup( TokenVendorItem tokenVendorItem );
		
		void buySelectedTokenVendorItem( int tokenVendorStockId );
		
		void closeTokenVendorItemPopup();
	};
}
