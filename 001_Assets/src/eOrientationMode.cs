using UnityEngine;

/// <summary>
/// Use this enum to specify the orientation of a bezier curve connection
/// </summary>
public enum eOrientationMode
{
	/// <summary>
	/// NODE is 0, the default.
	/// </summary>
	NODE,
	TANGENT
}
