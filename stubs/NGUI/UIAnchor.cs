// Part of the stand-in for NGUI.
using UnityEngine;

/// <summary>
/// Keeps its object at a side of a container (or of the screen), moved by relativeOffset times
/// the container's size. The stand-in holds the settings; nothing is laid out.
/// </summary>
public class UIAnchor : MonoBehaviour
{
	public enum Side
	{
		Right,
		Center,
	}

	public GameObject container;
	public Side side = Side.Center;
	public Vector2 relativeOffset = new Vector2(0f, 0f);
}
