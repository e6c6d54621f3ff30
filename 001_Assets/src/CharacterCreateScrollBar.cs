/*
 * Scroll bar component whose change callback only writes a debug log.
 */
using UnityEngine;

public class CharacterCreateScrollBar : MonoBehaviour 
{
	void Start () 
	{
	
	}
	
	void Update () 
	{
	
	}

	void OnScrollBarChange(UIScrollBar sb)
	{
		CUtilities.logDebug ("OnScrollbarChange");
	}
}
