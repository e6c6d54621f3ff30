// Part of the stand-in for NGUI.
using UnityEngine;

/// <summary>
/// Lets presses and drags on its object scroll a scroll view (the nearest one above it unless
/// one is given).
/// </summary>
public class UIDragScrollView : MonoBehaviour
{
	public UIScrollView scrollView;

	void Start()
	{
		if (scrollView == null)
		{
			scrollView = NGUITools.FindInParents<UIScrollView>(gameObject);
		}
	}

	void OnPress(bool pressed)
	{
		if (scrollView != null && enabled && NGUITools.GetActive(gameObject))
		{
			scrollView.Press(pressed);
		}
	}

	void OnDrag(Vector2 delta)
	{
		if (scrollView != null && enabled && NGUITools.GetActive(gameObject))
		{
			scrollView.Drag();
		}
	}
}
