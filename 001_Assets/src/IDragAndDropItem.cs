/// <summary>
/// Something dragged with the mouse; told where it was let go (true for a window, false for the world).
/// </summary>
public interface IDragAndDropItem {
    void OnDrop(bool bGUI);
}
