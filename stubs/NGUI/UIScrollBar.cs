// Part of the stand-in for NGUI.
using UnityEngine;

/// <summary>
/// A scroll bar: value is the scrolled position from 0 to 1, barSize the visible part of the
/// content.
/// </summary>
public class UIScrollBar : UIProgressBar
{
	private float m_barSize = 1f;

	public float barSize
	{
		get { return m_barSize; }
		internal set
		{
			m_barSize = Mathf.Clamp01(value);
			ForceUpdate();
		}
	}

	public float scrollValue
	{
		get { return value; }
		set { this.value = value; }
	}

	/// <summary>
	/// The thumb covers barSize of the background.
	/// </summary>
	public override void ForceUpdate()
	{
		if (foregroundWidget == null || backgroundWidget == null)
		{
			return;
		}
		if (fillDirection == FillDirection.TopToBottom)
		{
			foregroundWidget.height = (int)(backgroundWidget.height * m_barSize);
		}
		else
		{
			foregroundWidget.width = (int)(backgroundWidget.width * m_barSize);
		}
	}
}
