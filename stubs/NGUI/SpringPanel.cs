// Part of the stand-in for NGUI.
using UnityEngine;

/// <summary>
/// Eases a scroll view back into place after a drag. The stand-in's scroll views move at once,
/// so it has nothing to do; it is only looked up and turned off.
/// </summary>
public class SpringPanel : MonoBehaviour
{
}
