// Stand-in for the spline controller script's Spline component: a path through control points,
// which are the spline object's child transforms in order (a spline with no children is the single
// point at its own transform).
using System.Collections.Generic;
using UnityEngine;

public class Spline : MonoBehaviour
{
	public List<Transform> splinePositions
	{
		get
		{
			List<Transform> positions = new List<Transform>();
			for (int i = 0; i < transform.childCount; i++)
			{
				positions.Add(transform.GetChild(i));
			}
			if (positions.Count == 0)
			{
				positions.Add(transform);
			}
			return positions;
		}
	}
}
