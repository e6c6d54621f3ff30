// Part of the stand-in for NGUI.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Draws the widgets under it, clipped to a region when clipping is set. Keeps its widgets,
/// alpha, depth and clip region.
/// </summary>
public class UIPanel : UIRect
{
	private readonly List<UIWidget> m_widgets = new List<UIWidget>();
	private float m_alpha = 1f;

	public UIDrawCall.Clipping clipping = UIDrawCall.Clipping.None;
	public bool cullWhileDragging = true;
	public int depth;

	/// <summary>Clip region as centre x, centre y, width, height.</summary>
	public Vector4 baseClipRegion;

	/// <summary>How far the clipped content has been scrolled.</summary>
	public Vector2 clipOffset;

	public override float alpha
	{
		get { return m_alpha; }
		set { m_alpha = Mathf.Clamp01(value); }
	}

	/// <summary>
	/// The clip region with the scroll offset applied.
	/// </summary>
	public Vector4 clipRange
	{
		get { return new Vector4(baseClipRegion.x + clipOffset.x, baseClipRegion.y + clipOffset.y, baseClipRegion.z, baseClipRegion.w); }
		set { baseClipRegion = new Vector4(value.x - clipOffset.x, value.y - clipOffset.y, value.z, value.w); }
	}

	/// <summary>
	/// The region the panel shows: its clip range when it clips or was given a clip region, else
	/// the size of the screen.
	/// </summary>
	public Vector4 finalClipRegion
	{
		get
		{
			if (clipping == UIDrawCall.Clipping.None && baseClipRegion.z <= 0f)
			{
				return new Vector4(baseClipRegion.x + clipOffset.x, baseClipRegion.y + clipOffset.y, Screen.width, Screen.height);
			}
			return clipRange;
		}
	}

	public float width
	{
		get { return finalClipRegion.z; }
	}

	public void AddWidget(UIWidget w)
	{
		if (w != null && !m_widgets.Contains(w))
		{
			m_widgets.Add(w);
		}
	}

	public void RemoveWidget(UIWidget w)
	{
		m_widgets.Remove(w);
	}

	/// <summary>
	/// Drops widgets that were destroyed or moved under another panel.
	/// </summary>
	public void Refresh()
	{
		for (int i = m_widgets.Count - 1; i >= 0; i--)
		{
			UIWidget w = m_widgets[i];
			if (w == null || NGUITools.FindInParents<UIPanel>(w.gameObject) != this)
			{
				m_widgets.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// The nearest panel at or above the transform; one is added to the root when none is found.
	/// </summary>
	internal static UIPanel Find(Transform t)
	{
		if (t == null)
		{
			return null;
		}
		UIPanel p = NGUITools.FindInParents<UIPanel>(t.gameObject);
		if (p == null)
		{
			Transform root = t;
			while (root.parent != null)
			{
				root = root.parent;
			}
			p = root.gameObject.AddComponent<UIPanel>();
		}
		return p;
	}
}
