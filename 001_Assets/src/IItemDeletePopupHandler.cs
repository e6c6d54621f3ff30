/*
 * Interface that is told when an ItemDeletePopup closes and is handed that popup.
 */
using UnityEngine;

internal interface IItemDeletePopupHandler
{	
	void DeletePopupClosed(ItemDeletePopup closedPopup);	
}
