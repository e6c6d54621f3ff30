/// <summary>
/// The trade window: takes the dragged icons let go over it.
/// </summary>
public class TradeWindow : NewWindow {
    public static void DropOnWorld() {
        UIManager.EndDragMouse();
    }

    public void DropDragDropIcon(DragDropIcon icon) {
        UIManager.EndDragMouse();
    }
}
