using UnityEngine;

/// <summary>
/// A circle on the ground plane (x,z as a Vector2), used as the bounds of quad tree nodes and
/// objects.
/// </summary>
class CCircle
{
    internal Vector2 m_centre;
    internal float m_radius;

    internal CCircle(Vector2 centre, float radius)
    {
        m_centre = centre;
        m_radius = radius;
    }
}
