// Part of the stand-in for NGUI.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A text field. Keeps its value and shows it on the label under it (stars for a password, the
/// label's first text while empty and unfocused); a change runs onChange, Return runs onSubmit.
/// On a device the text comes from the on-screen keyboard the game hands it with SetKeyboard.
/// </summary>
public class UIInput : MonoBehaviour
{
	public enum InputType
	{
		Standard,
		Password,
	}

	public List<EventDelegate> onChange = new List<EventDelegate>();
	public List<EventDelegate> onSubmit = new List<EventDelegate>();

	public int characterLimit;

	private string m_value = string.Empty;
	private InputType m_inputType = InputType.Standard;
	private bool m_selected;
	private TouchScreenKeyboard m_keyboard;
	private UILabel m_label;
	private string m_defaultText;

	public string value
	{
		get { return m_value; }
		set
		{
			string v = value ?? string.Empty;
			if (v == m_value)
			{
				return;
			}
			m_value = v;
			UpdateLabel();
			EventDelegate.Execute(onChange);
		}
	}

	public InputType inputType
	{
		get { return m_inputType; }
		set
		{
			m_inputType = value;
			UpdateLabel();
		}
	}

	/// <summary>
	/// Whether the field has the focus; setting it moves the focus here or away.
	/// </summary>
	public bool isSelected
	{
		get { return m_selected && UICamera.selectedObject == gameObject; }
		set
		{
			if (value)
			{
				UICamera.selectedObject = gameObject;
			}
			else if (UICamera.selectedObject == gameObject)
			{
				UICamera.selectedObject = null;
			}
		}
	}

	public TouchScreenKeyboard GetKeyboard()
	{
		return m_keyboard;
	}

	public void SetKeyboard(TouchScreenKeyboard keyboard)
	{
		m_keyboard = keyboard;
	}

	protected virtual void OnSelect(bool isSelected)
	{
		m_selected = isSelected;
		UpdateLabel();
	}

	/// <summary>
	/// Adds typed text at the end, within the character limit.
	/// </summary>
	internal void Insert(string text)
	{
		string v = m_value + text;
		if (characterLimit > 0 && v.Length > characterLimit)
		{
			v = v.Substring(0, characterLimit);
		}
		value = v;
	}

	/// <summary>
	/// Return was pressed: onSubmit runs.
	/// </summary>
	internal void Submit()
	{
		EventDelegate.Execute(onSubmit);
	}

	/// <summary>
	/// Takes the keyboard's text while one is open; its Done key submits.
	/// </summary>
	void Update()
	{
		if (m_keyboard == null)
		{
			return;
		}
		string text = m_keyboard.text ?? string.Empty;
		if (characterLimit > 0 && text.Length > characterLimit)
		{
			text = text.Substring(0, characterLimit);
		}
		value = text;
		if (m_keyboard.done)
		{
			m_keyboard = null;
			Submit();
		}
	}

	private void UpdateLabel()
	{
		if (m_label == null)
		{
			// Found as the game finds it (GetComponentInChildren), so that a blank input's label is
			// the one the game reads back.
			m_label = gameObject.GetComponentInChildren<UILabel>();
			if (m_label == null)
			{
				return;
			}
			m_defaultText = m_label.text;
		}
		if (m_value.Length == 0)
		{
			m_label.text = m_selected ? string.Empty : m_defaultText;
		}
		else if (m_inputType == InputType.Password)
		{
			m_label.text = new string('*', m_value.Length);
		}
		else
		{
			m_label.text = m_value;
		}
	}
}
