// Part of the stand-in for NGUI.
using UnityEngine;

/// <summary>
/// A bitmap font; only its pixel size is kept (glyphs are not drawn).
/// </summary>
public class UIFont : MonoBehaviour
{
	public int defaultSize = 16;

	public int size
	{
		get { return defaultSize; }
	}
}
