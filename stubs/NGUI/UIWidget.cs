// Part of the stand-in for NGUI.
using UnityEngine;

/// <summary>
/// A rectangle drawn by a panel: colour, depth, size and pivot. The widget joins the nearest
/// panel above it.
/// </summary>
public class UIWidget : UIRect
{
	public enum Pivot
	{
		TopLeft,
		Top,
		TopRight,
		Left,
		Center,
		Right,
		BottomLeft,
		Bottom,
		BottomRight,
	}

	private Color m_color = Color.white;
	private int m_depth;
	private int m_width = 100;
	private int m_height = 100;
	private Pivot m_pivot = Pivot.Center;
	private UIPanel m_panel;

	public bool autoResizeBoxCollider;

	public Color color
	{
		get { return m_color; }
		set { m_color = value; }
	}

	public override float alpha
	{
		get { return m_color.a; }
		set
		{
			Color c = m_color;
			c.a = value;
			color = c;
		}
	}

	public int depth
	{
		get { return m_depth; }
		set { m_depth = value; }
	}

	public virtual int width
	{
		get { return m_width; }
		set { SetSize(value, m_height); }
	}

	public virtual int height
	{
		get { return m_height; }
		set { SetSize(m_width, value); }
	}

	public Pivot pivot
	{
		get { return m_pivot; }
		set { m_pivot = value; }
	}

	/// <summary>
	/// The panel that draws this widget: the nearest one above it, made on the root when there
	/// is none.
	/// </summary>
	public UIPanel panel
	{
		get
		{
			if (m_panel == null)
			{
				m_panel = UIPanel.Find(transform);
				if (m_panel != null)
				{
					m_panel.AddWidget(this);
				}
			}
			return m_panel;
		}
		set { m_panel = value; }
	}

	protected void SetSize(int w, int h)
	{
		if (w < 2)
		{
			w = 2;
		}
		if (h < 2)
		{
			h = 2;
		}
		if (w == m_width && h == m_height)
		{
			return;
		}
		m_width = w;
		m_height = h;
		if (autoResizeBoxCollider)
		{
			ResizeCollider();
		}
	}

	/// <summary>
	/// The widget's corner offsets from its own position, from the pivot and size.
	/// </summary>
	internal Vector2 pivotOffset
	{
		get
		{
			float x = 0.5f;
			float y = 0.5f;
			if (m_pivot == Pivot.TopLeft || m_pivot == Pivot.Left || m_pivot == Pivot.BottomLeft)
			{
				x = 0f;
			}
			else if (m_pivot == Pivot.TopRight || m_pivot == Pivot.Right || m_pivot == Pivot.BottomRight)
			{
				x = 1f;
			}
			if (m_pivot == Pivot.BottomLeft || m_pivot == Pivot.Bottom || m_pivot == Pivot.BottomRight)
			{
				y = 0f;
			}
			else if (m_pivot == Pivot.TopLeft || m_pivot == Pivot.Top || m_pivot == Pivot.TopRight)
			{
				y = 1f;
			}
			return new Vector2(x, y);
		}
	}

	/// <summary>
	/// Lower-left and upper-right corners in the widget's local space.
	/// </summary>
	internal void GetLocalCorners(out Vector3 min, out Vector3 max)
	{
		Vector2 po = pivotOffset;
		float x0 = -po.x * width;
		float y0 = -po.y * height;
		min = new Vector3(x0, y0, 0f);
		max = new Vector3(x0 + width, y0 + height, 0f);
	}

	public void ResizeCollider()
	{
		BoxCollider box = NGUITools.Get<BoxCollider>(gameObject);
		if (box != null)
		{
			NGUITools.UpdateWidgetCollider(box, true);
		}
	}

	public virtual void MakePixelPerfect()
	{
		Vector3 pos = transform.localPosition;
		pos.x = (float)System.Math.Round(pos.x);
		pos.y = (float)System.Math.Round(pos.y);
		transform.localPosition = pos;
	}

	/// <summary>
	/// Asks for the widget to be drawn again; nothing is drawn here.
	/// </summary>
	public void MarkAsChanged()
	{
	}

	/// <summary>
	/// Called after the widget is moved under another parent: it joins the panel now above it.
	/// </summary>
	public void ParentHasChanged()
	{
		UIPanel p = UIPanel.Find(transform);
		if (p != m_panel)
		{
			if (m_panel != null)
			{
				m_panel.RemoveWidget(this);
			}
			m_panel = p;
			if (p != null)
			{
				p.AddWidget(this);
			}
		}
	}

	protected virtual void OnDestroy()
	{
		if (m_panel != null)
		{
			m_panel.RemoveWidget(this);
			m_panel = null;
		}
	}
}
