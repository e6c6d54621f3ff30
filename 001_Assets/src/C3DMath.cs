using System;
using UnityEngine;

/// <summary>
/// Ground-plane maths: the game moves on X/Z, so heights are left out.
/// </summary>
internal static class C3DMath
{
	/// <summary>
	/// Angle about Y in degrees, 0 to 360, of a direction; +Z is 0 and +X is 90, the inverse of
	/// CUtilities.GetDirectionFromYAngle.
	/// </summary>
	internal static float GetYAngleForDirection(Vector3 direction)
	{
		float angle = (float)(Math.Atan2(direction.x, direction.z) * 180.0 / Math.PI);
		if (angle < 0f)
		{
			angle += 360f;
		}
		return angle;
	}

	internal static float Magnitude2D(Vector3 vector)
	{
		return (float)Math.Sqrt(Magnitude2DSquared(vector));
	}

	internal static float Magnitude2DSquared(Vector3 vector)
	{
		return vector.x * vector.x + vector.z * vector.z;
	}
}
