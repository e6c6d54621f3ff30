// Part of the stand-in for NGUI.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A clickable button: a click runs its onClick list while UIButton.current names it. Its widget
/// is tinted with the default, hover or disabled colour; disabling it turns off its collider so
/// it can no longer be tapped.
/// </summary>
public class UIButton : MonoBehaviour
{
	public static UIButton current;

	public List<EventDelegate> onClick = new List<EventDelegate>();

	public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
	public Color disabledColor = Color.gray;

	private Color m_defaultColor = Color.white;
	private bool m_defaultColorSet;

	/// <summary>
	/// The colour of the button's widget when enabled; read from the widget the first time.
	/// </summary>
	public Color defaultColor
	{
		get
		{
			RememberDefaultColor();
			return m_defaultColor;
		}
		set
		{
			m_defaultColor = value;
			m_defaultColorSet = true;
		}
	}

	/// <summary>
	/// Whether the button reacts: the component is enabled and its collider (if any) is on.
	/// </summary>
	public bool isEnabled
	{
		get
		{
			if (!enabled)
			{
				return false;
			}
			Collider c = NGUITools.Get<Collider>(gameObject);
			return c == null || c.enabled;
		}
		set
		{
			Collider c = NGUITools.Get<Collider>(gameObject);
			if (c != null)
			{
				c.enabled = value;
			}
			else
			{
				enabled = value;
			}
			UpdateColor(value, false);
		}
	}

	private void RememberDefaultColor()
	{
		if (!m_defaultColorSet)
		{
			UIWidget w = GetTargetWidget();
			if (w != null)
			{
				m_defaultColor = w.color;
			}
			m_defaultColorSet = true;
		}
	}

	private UIWidget GetTargetWidget()
	{
		UIWidget w = NGUITools.Get<UIWidget>(gameObject);
		if (w == null)
		{
			w = NGUITools.GetInChildren<UIWidget>(gameObject);
		}
		return w;
	}

	/// <summary>
	/// Tints the widget with the default colour when enabled, else the disabled colour. Colours
	/// change at once (nothing is animated here), so immediate makes no difference.
	/// </summary>
	public void UpdateColor(bool shouldBeEnabled, bool immediate)
	{
		UIWidget w = GetTargetWidget();
		if (w != null)
		{
			w.color = shouldBeEnabled ? defaultColor : disabledColor;
		}
	}

	/// <summary>
	/// Draws attention to the button: on tints its widget with flashColour, off puts back the
	/// normal colour.
	/// </summary>
	public void flashButton(bool on, bool immediate, Color flashColour)
	{
		if (on)
		{
			RememberDefaultColor();
			UIWidget w = GetTargetWidget();
			if (w != null)
			{
				w.color = flashColour;
			}
		}
		else
		{
			UpdateColor(isEnabled, immediate);
		}
	}

	void OnClick()
	{
		if (current == null && isEnabled)
		{
			current = this;
			try
			{
				EventDelegate.Execute(onClick);
			}
			finally
			{
				current = null;
			}
		}
	}
}
