// Part of the stand-in for NGUI.
using UnityEngine;

/// <summary>
/// Holder of the panels' clipping kinds; nothing is drawn.
/// </summary>
public class UIDrawCall : MonoBehaviour
{
	public enum Clipping
	{
		None,
		AlphaClip,
	}
}
