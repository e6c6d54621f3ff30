/*
 * Stands in for an item being dragged between windows. SetData records the item's category, source
 * equipment index, slot and texture, then starts the mouse drag at the end of the frame. When
 * UIManager reports the drop, OnDrop hands the icon to the window for its category, or to that
 * window's world-drop handler, and then destroys the icon.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class DragDropIcon : NewWindow, IDragAndDropItem {

    Texture2D m_texture;
    int m_fromEquipment;
    int m_fromSlot;
    ThingCursor.ThingCategory thingType;

    public void SetData(ThingCursor.ThingCategory cat, int fromEquipment, int fromSlot, Texture2D tex)
    {
		thingType = cat;
        m_fromEquipment = fromEquipment;
        m_fromSlot = fromSlot;
        // Sizes the GUI texture to the texture's own pixels; a 64x64 texture gives a 64x64 inset
        // at the origin.
        if (guiTexture) {
            guiTexture.pixelInset = new Rect(0, 0, tex.width, tex.height);
        }
        m_texture = tex;
        // Unity cannot start coroutines on an inactive object, so the drag starts only when the
        // icon is active. Stopping earlier coroutines keeps a repeated SetData from starting two
        // drags.
        if (gameObject.activeInHierarchy) {
            StopAllCoroutines();
            StartCoroutine(OnDragEnabled());
        }
        else {
            Debug.LogWarning("DragDropIcon.SetData() on non-active object");
        }
    }

	IEnumerator OnDragEnabled() {
        // in case this is called before StartDragMouse()
        yield return new WaitForEndOfFrame();

        UIManager.StartDragMouse(m_texture);
	}

	// called by UIManager
	public void OnDrop(bool bGUI) {
		// A drop over GUI goes to the open window of the matching category, and an auction-cancel
		// icon cancels instead of dropping. If that window is not found, nothing happens.
		if (bGUI) {
			if (thingType == ThingCursor.ThingCategory.EquipmentType) {
				EquipmentWindow equipWindow = (EquipmentWindow)UIManager.GetWindow(UIManager.WINDOW_EQUIPMENT_WINDOW);
				if (equipWindow) {
					equipWindow.DropDragDropIcon(this);
				}
			}
			else if (thingType == ThingCursor.ThingCategory.TradeType) {
				TradeWindow tradeWindow = (TradeWindow)UIManager.GetWindow(UIManager.WINDOW_TRADE_WINDOW);
				if (tradeWindow) {
					tradeWindow.DropDragDropIcon(this);
				}
			}
			else if (thingType == ThingCursor.ThingCategory.AHCancelType) {
                AHWindow ahWindow = (AHWindow)UIManager.GetWindow(UIManager.WINDOW_AH);
				if (ahWindow) {
					ahWindow.CancelDragDropIcon(this);
				}
			}
            else if (thingType == ThingCursor.ThingCategory.BackpackType) {
                BackpackWindow backpackWindow = (BackpackWindow)UIManager.GetWindow(UIManager.WINDOW_BACKPACK);
                if (backpackWindow) {
                    backpackWindow.DropDragDropIcon(this);
                }
            }

		}
		else {
            if (thingType == ThingCursor.ThingCategory.EquipmentType)
                EquipmentWindow.DropOnWorld();
            else if (thingType == ThingCursor.ThingCategory.TradeType)
                TradeWindow.DropOnWorld();
            else if (thingType == ThingCursor.ThingCategory.AHCancelType)
                AHWindow.DropOnWorld();
            else if (thingType == ThingCursor.ThingCategory.BackpackType)
                BackpackWindow.DropOnWorld();
        }

		// Runs after every drop, whichever branch ran, including when no category matched.
		Destroy (gameObject);
	}
}
