// Part of the stand-in for NGUI.

/// <summary>
/// A bar whose value the player sets by dragging its thumb.
/// </summary>
public class UISlider : UIProgressBar
{
}
