/*
 * Keeps the paper doll's backpack and quick-item slot textures behind one static instance, and
 * ends the mouse drag on each kind of drop.
 */
using UnityEngine;

/// <summary>
/// The paper doll: the backpack and quick item slots' textures, and the drops onto them.
/// </summary>
public class EquipmentWindow : NewWindow {
    public const int TYPE_BACKPACK = 0;
    public const int TYPE_QUICK = 1;

    /// <summary>
    /// Set in Awake, so the last EquipmentWindow to wake is the one reached here.
    /// </summary>
    public static EquipmentWindow instance;

    public Texture2D[] m_backpackTextures = new Texture2D[0];
    public Texture2D[] m_quickItemTextures = new Texture2D[0];

    void Awake() {
        instance = this;
    }

    public static void DropOnWorld() {
        UIManager.EndDragMouse();
    }

    public void DropDragDropIcon(DragDropIcon icon) {
        UIManager.EndDragMouse();
    }

    public void OnDropOnInventory() {
        UIManager.EndDragMouse();
    }

    /// <summary>
    /// Any slot outside the array, such as -1 or Length, gives null instead of throwing, so an
    /// empty array yields null for every slot.
    /// </summary>
    public Texture2D GetBackpackTexAtSlot(int slot) {
        return (slot >= 0 && slot < m_backpackTextures.Length) ? m_backpackTextures[slot] : null;
    }

    public Texture2D GetQuickItemTexAtSlot(int slot) {
        return (slot >= 0 && slot < m_quickItemTextures.Length) ? m_quickItemTextures[slot] : null;
    }
}
