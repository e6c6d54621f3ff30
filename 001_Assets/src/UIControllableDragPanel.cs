/*
 * Moves a scroll view by a supplied delta instead of touch input: the delta is rescaled, blended
 * into the momentum, applied as a move, then clamped to the panel when needed.
 */
using UnityEngine;

internal class UIControllableDragPanel : UIScrollView
{
	/// <summary>
	/// Panel that allows manually dragging.
	/// </summary>
	public void ManualDrag (Vector2 delta)
	{
		if (this.enabled && NGUITools.GetActive(gameObject))
		{
			float val = 0f;
			Vector3 vec1 = delta;
			if (vec1.x != val || vec1.y != val)
			{
				// The delta is scaled in local space, then turned back into world space.
				vec1 = this.transform.InverseTransformDirection(vec1);
				vec1.Scale(CUtilities.draggableScale(this));
				vec1 = this.transform.TransformDirection(vec1);
			}
			// The lerp at 0.67 adds two thirds of the scaled push: with momentumAmount 35 and a y
			// delta of 1, momentum grows by about 0.23.
			this.currentMomentum = 
				Vector3.Lerp(
					this.currentMomentum,
					this.currentMomentum + vec1 * (0.01f * this.momentumAmount), 0.67f);
			base.MoveAbsolute(vec1);
			// Bounds are clamped at once only when clipping is on and the drag effect is not
			// MomentumAndSpring.
			if (this.restrictWithinPanel
				&& this.panel.clipping != UIDrawCall.Clipping.None
				&& this.dragEffect != UIScrollView.DragEffect.MomentumAndSpring)
			{
				this.RestrictWithinBounds(true);
			}
		}
	}
}
