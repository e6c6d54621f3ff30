// Part of the stand-in for NGUI.
using UnityEngine;

/// <summary>
/// Moves the content under its panel when dragged, keeping the content within the panel's clip
/// region. The panel sits on the same object; moving the content moves the object and shifts the
/// clip offset the other way, so the region stays put on screen.
/// </summary>
public class UIScrollView : MonoBehaviour
{
	public enum Movement
	{
		Vertical,
		Custom,
	}

	public enum DragEffect
	{
		None,
		MomentumAndSpring,
	}

	public delegate void OnDragNotification();

	/// <summary>Pixels moved by one unit of scroll wheel.</summary>
	private const float SCROLL_STEP = 100f;

	public Movement movement = Movement.Vertical;
	public DragEffect dragEffect = DragEffect.MomentumAndSpring;
	public bool restrictWithinPanel = true;
	public bool disableDragIfFits;
	public float momentumAmount = 35f;
	public Vector2 customMovement = new Vector2(1f, 0f);
	public Vector2 relativePositionOnReset = new Vector2(0f, 0f);
	public Vector3 currentMomentum = new Vector3(0f, 0f, 0f);
	public OnDragNotification onDragFinished;

	private UIPanel m_panel;
	private UIProgressBar m_verticalScrollBar;
	private bool m_pressed;
	private bool m_updatingScrollbars;

	public UIPanel panel
	{
		get
		{
			if (m_panel == null)
			{
				m_panel = NGUITools.Get<UIPanel>(gameObject);
				if (m_panel == null)
				{
					m_panel = gameObject.AddComponent<UIPanel>();
				}
			}
			return m_panel;
		}
	}

	/// <summary>
	/// The scroll bar that shows and sets the vertical position.
	/// </summary>
	public UIProgressBar verticalScrollBar
	{
		get { return m_verticalScrollBar; }
		set
		{
			if (m_verticalScrollBar == value)
			{
				return;
			}
			m_verticalScrollBar = value;
			if (value != null)
			{
				EventDelegate.Add(value.onChange, OnScrollBar);
			}
		}
	}

	/// <summary>
	/// Bounds of the widgets under the scroll view, in its own space.
	/// </summary>
	public Bounds bounds
	{
		get { return NGUITools.CalculateRelativeWidgetBounds(transform, transform, false); }
	}

	/// <summary>
	/// How much each axis moves for a drag of one pixel.
	/// </summary>
	private Vector2 movementScale
	{
		get { return movement == Movement.Custom ? customMovement : new Vector2(0f, 1f); }
	}

	/// <summary>
	/// Whether the content is taller than the region it shows in.
	/// </summary>
	public bool shouldMoveVertically
	{
		get
		{
			if (movementScale.y == 0f)
			{
				return false;
			}
			float clipHeight = panel.finalClipRegion.w;
			return clipHeight > 0f && bounds.size.y > clipHeight;
		}
	}

	private bool ContentFits()
	{
		Vector4 clip = panel.finalClipRegion;
		Vector3 size = bounds.size;
		return (size.x <= clip.z || clip.z == 0f) && (size.y <= clip.w || clip.w == 0f);
	}

	private void MoveRelative(Vector3 relative)
	{
		transform.localPosition += relative;
		UIPanel p = panel;
		Vector2 offset = p.clipOffset;
		offset.x -= relative.x;
		offset.y -= relative.y;
		p.clipOffset = offset;
	}

	/// <summary>
	/// Moves the content by a distance given in world space.
	/// </summary>
	public void MoveAbsolute(Vector3 absolute)
	{
		Vector3 a = transform.InverseTransformPoint(absolute);
		Vector3 b = transform.InverseTransformPoint(new Vector3(0f, 0f, 0f));
		MoveRelative(a - b);
	}

	/// <summary>
	/// Moves the content back inside the clip region along the axes it moves on. Returns whether
	/// it had to move.
	/// </summary>
	public bool RestrictWithinBounds(bool instant)
	{
		Vector4 clip = panel.finalClipRegion;
		Bounds b = bounds;
		Vector3 bMin = b.center - b.extents;
		Vector3 bMax = b.center + b.extents;
		Vector2 scale = movementScale;
		float dx = scale.x != 0f ? ConstrainOffset(bMin.x, bMax.x, clip.x - clip.z * 0.5f, clip.x + clip.z * 0.5f, false) : 0f;
		float dy = scale.y != 0f ? ConstrainOffset(bMin.y, bMax.y, clip.y - clip.w * 0.5f, clip.y + clip.w * 0.5f, true) : 0f;
		if (dx * dx + dy * dy < 0.01f)
		{
			return false;
		}
		MoveRelative(new Vector3(dx, dy, 0f));
		currentMomentum = new Vector3(0f, 0f, 0f);
		UpdateScrollbars();
		return true;
	}

	/// <summary>
	/// How far content spanning min..max must move on one axis to sit within areaMin..areaMax:
	/// larger content must cover the area, smaller content must stay inside it, against the top
	/// (or left) when it has to move.
	/// </summary>
	private static float ConstrainOffset(float min, float max, float areaMin, float areaMax, bool topFirst)
	{
		if (areaMax <= areaMin)
		{
			return 0f;
		}
		if (max - min > areaMax - areaMin)
		{
			if (min > areaMin)
			{
				return areaMin - min;
			}
			if (max < areaMax)
			{
				return areaMax - max;
			}
			return 0f;
		}
		if (min < areaMin || max > areaMax)
		{
			return topFirst ? areaMax - max : areaMin - min;
		}
		return 0f;
	}

	public void DisableSpring()
	{
		SpringPanel sp = NGUITools.Get<SpringPanel>(gameObject);
		if (sp != null)
		{
			sp.enabled = false;
		}
	}

	/// <summary>
	/// A press on the content starts a drag; the release ends it, puts the content back within
	/// the panel and calls onDragFinished.
	/// </summary>
	public void Press(bool pressed)
	{
		if (!enabled || !NGUITools.GetActive(gameObject))
		{
			return;
		}
		if (pressed)
		{
			m_pressed = true;
			currentMomentum = new Vector3(0f, 0f, 0f);
			DisableSpring();
		}
		else if (m_pressed)
		{
			m_pressed = false;
			if (restrictWithinPanel && panel.clipping != UIDrawCall.Clipping.None)
			{
				RestrictWithinBounds(dragEffect == DragEffect.None);
			}
			if (onDragFinished != null)
			{
				onDragFinished();
			}
		}
	}

	/// <summary>
	/// Moves the content by the movement of the drag being delivered.
	/// </summary>
	public void Drag()
	{
		if (!enabled || !NGUITools.GetActive(gameObject))
		{
			return;
		}
		if (disableDragIfFits && ContentFits())
		{
			return;
		}
		Vector2 delta = UICamera.currentDelta;
		Vector2 scale = movementScale;
		Vector3 offset = new Vector3(delta.x * scale.x, delta.y * scale.y, 0f);
		currentMomentum = Vector3.Lerp(currentMomentum, currentMomentum + offset * (0.01f * momentumAmount), 0.67f);
		MoveRelative(offset);
		if (restrictWithinPanel && panel.clipping != UIDrawCall.Clipping.None && dragEffect != DragEffect.MomentumAndSpring)
		{
			RestrictWithinBounds(true);
		}
		UpdateScrollbars();
	}

	/// <summary>
	/// The scroll wheel moves the content up or down.
	/// </summary>
	public void Scroll(float delta)
	{
		if (!enabled || !NGUITools.GetActive(gameObject) || delta == 0f)
		{
			return;
		}
		if (disableDragIfFits && ContentFits())
		{
			return;
		}
		Vector2 scale = movementScale;
		MoveRelative(new Vector3(0f, -delta * SCROLL_STEP * (scale.y != 0f ? 1f : 0f), 0f));
		if (restrictWithinPanel && panel.clipping != UIDrawCall.Clipping.None)
		{
			RestrictWithinBounds(true);
		}
		UpdateScrollbars();
	}

	/// <summary>
	/// Puts the content at a relative position: 0 shows its left or top edge, 1 its right or
	/// bottom edge.
	/// </summary>
	public void SetDragAmount(float x, float y, bool updateScrollbars)
	{
		Vector4 clip = panel.finalClipRegion;
		Bounds b = bounds;
		Vector3 bMin = b.center - b.extents;
		Vector3 bMax = b.center + b.extents;
		float hx = clip.z * 0.5f;
		float hy = clip.w * 0.5f;
		Vector2 scale = movementScale;
		float dx = 0f;
		float dy = 0f;
		if (scale.x != 0f && bMax.x - bMin.x > clip.z)
		{
			float cx = Mathf.Lerp(bMin.x + hx, bMax.x - hx, x);
			dx = clip.x - cx;
		}
		if (scale.y != 0f && bMax.y - bMin.y > clip.w)
		{
			float cy = Mathf.Lerp(bMax.y - hy, bMin.y + hy, y);
			dy = clip.y - cy;
		}
		MoveRelative(new Vector3(dx, dy, 0f));
		if (updateScrollbars)
		{
			UpdateScrollbars();
		}
	}

	/// <summary>
	/// Shows the content at relativePositionOnReset.
	/// </summary>
	public void ResetPosition()
	{
		if (NGUITools.GetActive(gameObject))
		{
			currentMomentum = new Vector3(0f, 0f, 0f);
			SetDragAmount(relativePositionOnReset.x, relativePositionOnReset.y, true);
		}
	}

	/// <summary>
	/// Sets the vertical scroll bar's size and value from the content's position.
	/// </summary>
	private void UpdateScrollbars()
	{
		if (m_verticalScrollBar == null)
		{
			return;
		}
		Vector4 clip = panel.finalClipRegion;
		Bounds b = bounds;
		float contentHeight = b.size.y;
		float scrolled = 0f;
		float visible = 1f;
		if (contentHeight > clip.w && clip.w > 0f)
		{
			float top = b.center.y + b.extents.y;
			float clipTop = clip.y + clip.w * 0.5f;
			scrolled = Mathf.Clamp01((top - clipTop) / (contentHeight - clip.w));
			visible = clip.w / contentHeight;
		}
		m_updatingScrollbars = true;
		UIScrollBar sb = m_verticalScrollBar as UIScrollBar;
		if (sb != null)
		{
			sb.barSize = visible;
		}
		m_verticalScrollBar.value = scrolled;
		m_updatingScrollbars = false;
	}

	private void OnScrollBar()
	{
		if (!m_updatingScrollbars && m_verticalScrollBar != null)
		{
			SetDragAmount(0f, m_verticalScrollBar.value, false);
		}
	}
}
