// Part of the stand-in for NGUI.
using UnityEngine;

/// <summary>
/// Fades the alpha of the object's widget or panel from one value to another.
/// </summary>
public class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	protected override void OnUpdate(float f)
	{
		UIRect rect = NGUITools.Get<UIRect>(gameObject);
		if (rect != null)
		{
			rect.alpha = Mathf.Lerp(from, to, f);
		}
	}

	public static TweenAlpha Begin(GameObject go, float duration, float from, float to)
	{
		TweenAlpha comp = Begin<TweenAlpha>(go, duration);
		comp.from = from;
		comp.to = to;
		comp.ResetToBeginning();
		return comp;
	}
}
