/*
 * Serializable wall point with a position, a pre-snap position and two ignore flags.
 */
using System;
using UnityEngine;

[Serializable]
public struct WallSegment
{
	public Vector3 position;
	public Vector3 preSnapPosition;
	public bool ignoreCamera;
	public bool ignore;
}
