/// <summary>
/// What the mouse is dragging; the category picks the window that takes the drop.
/// </summary>
public class ThingCursor {
    public enum ThingCategory {
        EquipmentType,
        TradeType,
        AHCancelType,
        BackpackType
    }
}
