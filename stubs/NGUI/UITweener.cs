// Part of the stand-in for NGUI.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays a change over duration seconds, one frame at a time; when it ends the component turns
/// itself off and runs onFinished.
/// </summary>
public class UITweener : MonoBehaviour
{
	public enum Method
	{
		Linear,
		EaseIn,
		EaseOut,
	}

	public Method method = Method.Linear;
	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	private float m_factor;

	void Update()
	{
		m_factor = duration > 0f ? m_factor + Time.deltaTime / duration : 1f;
		if (m_factor >= 1f)
		{
			m_factor = 1f;
			Sample(1f);
			enabled = false;
			EventDelegate.Execute(onFinished);
		}
		else
		{
			Sample(m_factor);
		}
	}

	/// <summary>
	/// Goes back to the start of the change.
	/// </summary>
	public void ResetToBeginning()
	{
		m_factor = 0f;
		Sample(0f);
	}

	/// <summary>
	/// Starts the change again from the beginning on the next frame.
	/// </summary>
	protected void Play()
	{
		m_factor = 0f;
		enabled = true;
	}

	private void Sample(float factor)
	{
		float f = factor;
		if (method == Method.EaseIn)
		{
			f = 1f - Mathf.Sin(0.5f * Mathf.PI * (1f - factor));
		}
		else if (method == Method.EaseOut)
		{
			f = Mathf.Sin(0.5f * Mathf.PI * factor);
		}
		OnUpdate(f);
	}

	/// <summary>
	/// Applies the change at f, from 0 (start) to 1 (end).
	/// </summary>
	protected virtual void OnUpdate(float f)
	{
	}

	/// <summary>
	/// The object's tweener of type T, added when it has none, set to last duration seconds.
	/// </summary>
	internal static T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T comp = NGUITools.Get<T>(go);
		if (comp == null)
		{
			comp = go.AddComponent<T>();
		}
		comp.duration = duration;
		comp.Play();
		return comp;
	}
}
