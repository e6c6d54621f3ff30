using UnityEngine;

public class ItemPopupButtonHandler : MonoBehaviour
{
    internal CItemPopup m_ItemPopup;

	private void Start ()
    {	
	}
	
	private void Update ()
    {	
	}	

    /// <summary>
    /// Called by Unity when a button, that has this class attached, is pressed
    /// </summary>
    private void OnClick()
    {
        // Forwards the pressed button's own GameObject, so the item popup can tell its buttons
        // apart by reference.
        m_ItemPopup.ButtonPressed(gameObject);
    }
}
