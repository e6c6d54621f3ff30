using UnityEngine;

/// <summary>
/// Use this enum to specify the end points mode for a certain path
/// </summary>
public enum eEndPointsMode
{
    /// <summary>
    /// AUTO is 0, the default.
    /// </summary>
    AUTO,
    AUTOCLOSED,
    /// <summary>
    /// User has to build the path by itself
    /// </summary>
    EXPLICIT
}
