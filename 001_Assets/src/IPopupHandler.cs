/*
 * Interface for popup owners that get press calls with a bool and drag calls.
 */
using UnityEngine;


public interface IPopupHandler
{
	void popupPressed(bool up);
	void popupDragged();
}
