// Part of the stand-in for NGUI.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A bar showing a value from 0 to 1; a change of value runs onChange. Releasing a press on it
/// ends a drag and calls onDragFinished.
/// </summary>
public class UIProgressBar : MonoBehaviour
{
	public enum FillDirection
	{
		LeftToRight,
		TopToBottom,
	}

	public delegate void OnDragFinished();

	public List<EventDelegate> onChange = new List<EventDelegate>();
	public OnDragFinished onDragFinished;

	public FillDirection fillDirection = FillDirection.LeftToRight;
	public UIWidget foregroundWidget;
	public UIWidget backgroundWidget;

	private float m_value = 1f;

	public float value
	{
		get { return m_value; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (v == m_value)
			{
				return;
			}
			m_value = v;
			ForceUpdate();
			EventDelegate.Execute(onChange);
		}
	}

	/// <summary>
	/// Brings the foreground in line with the value.
	/// </summary>
	public virtual void ForceUpdate()
	{
		UISprite sprite = foregroundWidget as UISprite;
		if (sprite != null && sprite.type == UISprite.Type.Filled)
		{
			sprite.fillAmount = m_value;
		}
	}

	void OnPress(bool pressed)
	{
		if (!pressed && onDragFinished != null)
		{
			onDragFinished();
		}
	}
}
