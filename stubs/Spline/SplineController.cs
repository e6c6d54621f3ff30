// Stand-in for the spline controller script's SplineController component: FollowNewSpline moves
// this object (local position and rotation) through the spline's control points over Duration
// seconds on a Catmull-Rom curve, turning from each point's rotation to the next, then calls
// CallbackFunc.
using System.Collections.Generic;
using UnityEngine;

public class SplineController : MonoBehaviour
{
	public delegate void OnEndCallback();

	public OnEndCallback CallbackFunc;
	public float Duration = 10f;

	private readonly List<Vector3> m_points = new List<Vector3>();
	private readonly List<Quaternion> m_rotations = new List<Quaternion>();
	private float m_elapsed;
	private bool m_moving;

	public void FollowNewSpline(Spline spline)
	{
		m_points.Clear();
		m_rotations.Clear();
		foreach (Transform point in spline.splinePositions)
		{
			m_points.Add(point.localPosition);
			m_rotations.Add(point.localRotation);
		}
		m_elapsed = 0f;
		m_moving = true;
		Place(0f);
	}

	private void Update()
	{
		if (!m_moving)
		{
			return;
		}
		m_elapsed += Time.deltaTime;
		float t = Duration > 0f ? Mathf.Clamp01(m_elapsed / Duration) : 1f;
		Place(t);
		if (t >= 1f)
		{
			m_moving = false;
			if (CallbackFunc != null)
			{
				CallbackFunc();
			}
		}
	}

	private void Place(float t)
	{
		int segments = m_points.Count - 1;
		if (segments <= 0)
		{
			transform.localPosition = m_points[0];
			transform.localRotation = m_rotations[0];
			return;
		}
		float scaled = t * segments;
		int i = Mathf.Min((int)scaled, segments - 1);
		float u = scaled - i;
		Vector3 p0 = m_points[Mathf.Max(i - 1, 0)];
		Vector3 p1 = m_points[i];
		Vector3 p2 = m_points[i + 1];
		Vector3 p3 = m_points[Mathf.Min(i + 2, segments)];
		float u2 = u * u;
		float u3 = u2 * u;
		transform.localPosition = 0.5f * ((2f * p1) + (p2 - p0) * u + (2f * p0 - 5f * p1 + 4f * p2 - p3) * u2 + (3f * p1 - p0 - 3f * p2 + p3) * u3);
		transform.localRotation = Quaternion.Lerp(m_rotations[i], m_rotations[i + 1], u);
	}
}
