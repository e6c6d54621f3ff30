// Part of the stand-in for NGUI.
using UnityEngine;

/// <summary>
/// Base of widgets and panels: something with an alpha and anchors.
/// </summary>
public class UIRect : MonoBehaviour
{
	/// <summary>
	/// One side's anchor; absolute is the offset in pixels from the anchoring point.
	/// </summary>
	public class AnchorPoint
	{
		public int absolute;
	}

	public AnchorPoint leftAnchor = new AnchorPoint();

	private float m_alpha = 1f;

	public virtual float alpha
	{
		get { return m_alpha; }
		set { m_alpha = value; }
	}
}
