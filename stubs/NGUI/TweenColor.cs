// Part of the stand-in for NGUI.
using UnityEngine;

/// <summary>
/// Changes the colour of the object's widget from its current colour to another.
/// </summary>
public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	protected override void OnUpdate(float f)
	{
		UIWidget w = NGUITools.Get<UIWidget>(gameObject);
		if (w != null)
		{
			w.color = Color.Lerp(from, to, f);
		}
	}

	public static TweenColor Begin(GameObject go, float duration, Color color)
	{
		UIWidget w = NGUITools.Get<UIWidget>(go);
		TweenColor comp = Begin<TweenColor>(go, duration);
		comp.from = w != null ? w.color : color;
		comp.to = color;
		return comp;
	}
}
