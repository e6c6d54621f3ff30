/*
 * Makes a cell both a drag source and a drop target for the equipment window. Pressing a cell that
 * SetData has filled starts a drag with that slot's texture, and any release reports a drop on the
 * inventory.
 */
using UnityEngine;

public class InventoryCell : MonoBehaviour {

    EquipmentWindow m_paperDoll;
    /// <summary>
    /// -1 marks a cell that SetData has not set, and such a cell starts no drag.
    /// </summary>
    int m_type = -1;
    int m_slot = -1;
    
    void Start() {
        // The equipment window instance must already exist when this cell starts.
        m_paperDoll = EquipmentWindow.instance;
    }

    void OnPress(bool isDown) {
        if(isDown && m_type != -1 && m_slot != -1) {
            UIManager.StartDragMouse(GetCloneTexture());            
        }
        else if(!isDown) {
            // drop on us
            m_paperDoll.OnDropOnInventory();
        }
    }

    Texture2D GetCloneTexture() {
        switch(m_type) {
            case EquipmentWindow.TYPE_BACKPACK:
                return m_paperDoll.GetBackpackTexAtSlot(m_slot);
            case EquipmentWindow.TYPE_QUICK:
                return m_paperDoll.GetQuickItemTexAtSlot(m_slot);
        }
        return null;
    }

    // set cell type and slot
    public void SetData(int type, int slot) {
        m_type = type;
        m_slot = slot;
    }

}
