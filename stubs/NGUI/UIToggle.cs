// Part of the stand-in for NGUI.
using UnityEngine;

/// <summary>
/// A check box: a click flips its value. Until it starts, setting the value sets the state it
/// starts in.
/// </summary>
public class UIToggle : MonoBehaviour
{
	public bool startsActive;

	private bool m_value;
	private bool m_begun;

	public bool value
	{
		get { return m_begun ? m_value : startsActive; }
		set
		{
			if (!m_begun)
			{
				startsActive = value;
			}
			m_value = value;
		}
	}

	public bool isChecked
	{
		get { return value; }
		set { this.value = value; }
	}

	void Start()
	{
		m_value = startsActive;
		m_begun = true;
	}

	void OnClick()
	{
		if (enabled)
		{
			value = !value;
		}
	}
}
