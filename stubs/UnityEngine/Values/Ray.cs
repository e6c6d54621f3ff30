// Part of the stand-in for the UnityEngine engine.
namespace UnityEngine
{
    // Half-line from origin along a unit direction.
    public struct Ray
    {
        Vector3 m_origin;
        Vector3 m_direction;

        public Ray(Vector3 origin, Vector3 direction) { m_origin = origin; m_direction = direction.normalized; }

        public Vector3 origin => m_origin;
        public Vector3 direction => m_direction;
    }

    // What a physics ray query hit.
    public struct RaycastHit
    {
        public Collider collider { get; set; }
        public Vector3 normal { get; set; }
        public Vector3 point { get; set; }
    }
}
