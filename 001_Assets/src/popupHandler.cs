/*
 * Passes NGUI press and drag messages to the IPopupHandler given to setPopup and does nothing
 * until one is set; it can also return the pointer's offset from the object.
 */
using UnityEngine;

public class PopupHandler : MonoBehaviour 
{

    internal IPopupHandler m_popup;

	// Handles the presses events from NGUI
	void OnPress(bool up)
	{
        if (m_popup != null)
        {
            m_popup.popupPressed(up);
        }
    }

    void OnDrag()
    {
        if (m_popup != null)
        {
            m_popup.popupDragged();
        }
    }

    internal void setPopup(IPopupHandler popup)
    {
        m_popup = popup;
    }

    internal Vector3 getRelPointerOffset()
    {
        // For example, a pointer at (100,50), a local position of (20,-30) and an x scale of 1
        // give (81,-19,0).
        return new Vector3(
            CGame.getPointerPos().x - gameObject.transform.localPosition.x + transform.localScale.x,
            -CGame.getPointerPos().y - gameObject.transform.localPosition.y + transform.localScale.x,
            0.0f
        );
    }

}
