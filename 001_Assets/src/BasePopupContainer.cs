using UnityEngine;

/// <summary>
/// Defines a storage bank for popups
/// </summary>
internal class BasePopupContainer
{
	private BasePopup m_popupObject;
	
	#region BASE FUNCS
	
	internal BasePopupContainer(
		GameObject parent,
		double timeToLive,
		bool confirmOnly,
		bool modal,
	    string title,
	    string mainText)
    {
		// Loaded from a Resources folder path; if the prefab is moved or renamed the cast and
		// Instantiate fail.
		GameObject tempPopUp = (GameObject)Resources.Load("Prefabs/pnlBasePopup");
		
		GameObject objectToInstantiate = (GameObject)GameObject.Instantiate(tempPopUp);
		
		this.m_popupObject = objectToInstantiate.GetComponent<BasePopup>();
		
		if (parent != null)
		{
			m_popupObject.transform.parent = parent.transform;
		}
		
		// Z of -5 places the popup in front of siblings at depth zero under the same parent.
		m_popupObject.transform.localPosition = new Vector3(0f, 0f, -5f);
		m_popupObject.name = "pnlBasePopup";
		
		// Runs before the popup's Start, so text is stored now and laid out again once Start finds
		// the child widgets.
		m_popupObject.SetUp(timeToLive, confirmOnly, modal, title, mainText);
    }
	
	internal BasePopup PopupObject
	{
		get { return m_popupObject; }
	}
	
	internal void Destroy()
	{
		// Unity destroys the object at the end of the frame, not immediately.
		GameObject.Destroy(m_popupObject.gameObject);
	}
	
	internal bool Closed()
	{
		return m_popupObject.ReadyToBeDestroyed;
	}

	#endregion
	
	#region MEMBER FUNCS
	
	/// <summary>
	/// Initiates the closing sequence of the popup.  OK to call when the popup is closed, the popup will do nothing.
	/// </summary>
	internal void PrepareToClose()
	{
		// Only sets the flag; the owner polls Closed and destroys the popup itself.
		m_popupObject.ReadyToBeDestroyed = true;
	}
	
	#endregion
}
