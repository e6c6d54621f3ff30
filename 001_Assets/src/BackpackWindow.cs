/// <summary>
/// The backpack window: takes the dragged icons let go over it.
/// </summary>
public class BackpackWindow : NewWindow {
    public static void DropOnWorld() {
        UIManager.EndDragMouse();
    }

    public void DropDragDropIcon(DragDropIcon icon) {
        UIManager.EndDragMouse();
    }
}
