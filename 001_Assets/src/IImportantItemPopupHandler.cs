/*
 * Interface that receives the yes or no choice from an important-item popup.
 */
using UnityEngine;

internal interface IImportantItemPopupHandler
{	
	void ImportantItemPopup_YesPressed(CItem theItem);
	void ImportantItemPopup_NoPressed(CItem theItem);
}
