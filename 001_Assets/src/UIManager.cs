using System;
using UnityEngine;

/// <summary>
/// Finds the open windows by number and holds the texture dragged with the mouse.
/// </summary>
public static class UIManager {
    public const int WINDOW_EQUIPMENT_WINDOW = 0;
    public const int WINDOW_TRADE_WINDOW = 1;
    public const int WINDOW_AH = 2;
    public const int WINDOW_BACKPACK = 3;

    static readonly Type[] s_windowTypes = { typeof(EquipmentWindow), typeof(TradeWindow), typeof(AHWindow), typeof(BackpackWindow) };

    internal static Texture2D m_dragTexture;

    // null when no window of that kind is open
    public static NewWindow GetWindow(int window) {
        return (NewWindow)UnityEngine.Object.FindObjectOfType(s_windowTypes[window]);
    }

    public static void StartDragMouse(Texture2D tex) {
        m_dragTexture = tex;
    }

    internal static void EndDragMouse() {
        m_dragTexture = null;
    }
}
