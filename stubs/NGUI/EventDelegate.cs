// Part of the stand-in for NGUI.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A callback kept in a widget's notification list (onClick, onSubmit, onChange, onFinished...).
/// A callback whose target behaviour has been destroyed is skipped.
/// </summary>
public class EventDelegate
{
	public delegate void Callback();

	private Callback m_callback;
	private MonoBehaviour m_target;

	public EventDelegate(Callback call)
	{
		m_callback = call;
		if (call != null)
		{
			m_target = call.Target as MonoBehaviour;
		}
	}

	/// <summary>
	/// The behaviour the callback's method runs on. Setting another behaviour of a type that has
	/// the method moves the callback onto it.
	/// </summary>
	public MonoBehaviour target
	{
		get { return m_target; }
		set
		{
			m_target = value;
			if (m_callback != null && value != null && !m_callback.Method.IsStatic
				&& m_callback.Method.DeclaringType.IsAssignableFrom(value.GetType()))
			{
				m_callback = (Callback)System.Delegate.CreateDelegate(typeof(Callback), value, m_callback.Method);
			}
		}
	}

	internal bool isValid
	{
		get
		{
			if (m_callback == null)
			{
				return false;
			}
			// A destroyed engine object compares equal to null.
			object owner = m_callback.Target;
			if (owner is Object && (Object)owner == null)
			{
				return false;
			}
			return true;
		}
	}

	internal bool Matches(Callback call)
	{
		return m_callback != null && m_callback.Equals(call);
	}

	public void Execute()
	{
		if (isValid)
		{
			m_callback();
		}
	}

	/// <summary>
	/// Adds the callback to the list unless it is already there; returns its entry.
	/// </summary>
	public static EventDelegate Add(List<EventDelegate> list, Callback callback)
	{
		if (list == null)
		{
			return null;
		}
		for (int i = 0; i < list.Count; i++)
		{
			if (list[i] != null && list[i].Matches(callback))
			{
				return list[i];
			}
		}
		EventDelegate del = new EventDelegate(callback);
		list.Add(del);
		return del;
	}

	/// <summary>
	/// Runs every entry of the list in order. Entries added while running run too.
	/// </summary>
	public static void Execute(List<EventDelegate> list)
	{
		if (list == null)
		{
			return;
		}
		for (int i = 0; i < list.Count; i++)
		{
			EventDelegate del = list[i];
			if (del != null)
			{
				del.Execute();
			}
		}
	}
}
