/*
 * Interface for objects that receive button presses and expose the object holding the buttons.
 */
using UnityEngine;

internal interface IButtonHandler
{	
	GameObject ButtonContainingObject
	{
		get;
	}

	void ButtonPressed(GameObject button);
};
