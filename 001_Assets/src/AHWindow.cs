/// <summary>
/// The auction house window: a listing dragged back over it is cancelled.
/// </summary>
public class AHWindow : NewWindow {
    public static void DropOnWorld() {
        UIManager.EndDragMouse();
    }

    public void CancelDragDropIcon(DragDropIcon icon) {
        UIManager.EndDragMouse();
    }
}
