// Part of the stand-in for the UnityEngine engine.
namespace UnityEngine
{
    // Axis-aligned box given by its center and half-size (extents).
    public struct Bounds
    {
        Vector3 m_center;
        Vector3 m_extents;

        public Bounds(Vector3 center, Vector3 size) { m_center = center; m_extents = size * 0.5f; }

        public Vector3 center { get { return m_center; } set { m_center = value; } }
        public Vector3 extents => m_extents;
        public Vector3 size { get { return m_extents * 2f; } set { m_extents = value * 0.5f; } }
        public Vector3 min => m_center - m_extents;
        public Vector3 max => m_center + m_extents;

        // Grows the box to hold the other box too.
        public void Encapsulate(Bounds other)
        {
            Vector3 lo = min, hi = max, olo = other.min, ohi = other.max;
            lo = new Vector3(Mathf.Min(lo.x, olo.x), Mathf.Min(lo.y, olo.y), Mathf.Min(lo.z, olo.z));
            hi = new Vector3(Mathf.Max(hi.x, ohi.x), Mathf.Max(hi.y, ohi.y), Mathf.Max(hi.z, ohi.z));
            m_center = (lo + hi) * 0.5f;
            m_extents = (hi - lo) * 0.5f;
        }

        public override string ToString() => "Center: " + m_center + ", Extents: " + m_extents;
    }
}
