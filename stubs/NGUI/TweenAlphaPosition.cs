// Part of the stand-in for NGUI.
using UnityEngine;

/// <summary>
/// Moves the object to a local position while fading its widget or panel to an alpha, both
/// starting from where they are.
/// </summary>
public class TweenAlphaPosition : UITweener
{
	private Vector3 m_fromPosition;
	private Vector3 m_toPosition;
	private float m_fromAlpha = 1f;
	private float m_toAlpha = 1f;

	protected override void OnUpdate(float f)
	{
		transform.localPosition = Vector3.Lerp(m_fromPosition, m_toPosition, f);
		UIRect rect = NGUITools.Get<UIRect>(gameObject);
		if (rect != null)
		{
			rect.alpha = Mathf.Lerp(m_fromAlpha, m_toAlpha, f);
		}
	}

	public static TweenAlphaPosition Begin(GameObject go, float duration, Vector3 position, float alpha)
	{
		TweenAlphaPosition comp = Begin<TweenAlphaPosition>(go, duration);
		UIRect rect = NGUITools.Get<UIRect>(go);
		comp.m_fromPosition = go.transform.localPosition;
		comp.m_toPosition = position;
		comp.m_fromAlpha = rect != null ? rect.alpha : 1f;
		comp.m_toAlpha = alpha;
		return comp;
	}
}
