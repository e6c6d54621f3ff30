/*
 * Interface that is told when a StatusEffectBox popup closes.
 */
using UnityEngine;

internal interface IStatusPopupHolder
{	
	void PopupClosed(StatusEffectBox effectBox);
}
