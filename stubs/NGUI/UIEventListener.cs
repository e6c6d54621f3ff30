// Part of the stand-in for NGUI.
using UnityEngine;

/// <summary>
/// Passes the UI messages its object receives (OnClick, OnPress, OnDrag, OnSelect, OnInput) on
/// to delegates, with the object as first argument.
/// </summary>
public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject go);
	public delegate void BoolDelegate(GameObject go, bool state);
	public delegate void VectorDelegate(GameObject go, Vector2 delta);
	public delegate void StringDelegate(GameObject go, string text);

	public VoidDelegate onClick;
	public BoolDelegate onPress;
	public VectorDelegate onDrag;
	public BoolDelegate onSelect;
	public StringDelegate onInput;

	/// <summary>
	/// The object's listener, added when it has none.
	/// </summary>
	public static UIEventListener Get(GameObject go)
	{
		UIEventListener listener = NGUITools.Get<UIEventListener>(go);
		if (listener == null)
		{
			listener = go.AddComponent<UIEventListener>();
		}
		return listener;
	}

	void OnClick()
	{
		if (onClick != null)
		{
			onClick(gameObject);
		}
	}

	void OnPress(bool isPressed)
	{
		if (onPress != null)
		{
			onPress(gameObject, isPressed);
		}
	}

	void OnDrag(Vector2 delta)
	{
		if (onDrag != null)
		{
			onDrag(gameObject, delta);
		}
	}

	void OnSelect(bool selected)
	{
		if (onSelect != null)
		{
			onSelect(gameObject, selected);
		}
	}

	void OnInput(string text)
	{
		if (onInput != null)
		{
			onInput(gameObject, text);
		}
	}
}
