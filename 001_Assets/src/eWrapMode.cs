using UnityEngine;

/// <summary>
/// Use this enum to specify the wrap mode of a bezier curve
/// </summary>
public enum eWrapMode
{
	/// <summary>
	/// ONCE is 0, the default.
	/// </summary>
	ONCE,
	LOOP
}
