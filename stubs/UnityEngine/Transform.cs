// Part of the stand-in for the UnityEngine engine.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    // Position, rotation and scale relative to the parent, and the list of children.
    public class Transform : Component, IEnumerable
    {
        internal Transform m_parent;
        internal readonly List<Transform> m_children = new List<Transform>();
        Vector3 m_localPosition = Vector3.zero;
        Quaternion m_localRotation = Quaternion.identity;
        Vector3 m_localScale = Vector3.one;

        internal Transform() { }

        public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; } }
        public Quaternion localRotation { get { return m_localRotation; } set { m_localRotation = value; } }
        public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; } }
        public Vector3 localEulerAngles { get { return m_localRotation.eulerAngles; } set { m_localRotation = Quaternion.Euler(value); } }

        public Vector3 position
        {
            get { return m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
            set { m_localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
            set { m_localRotation = m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

        /// <summary>
        /// Internal here, while the engine's lossyScale is public; here it multiplies the local
        /// scales up the parent chain axis by axis, so a parent's rotation does not change it.
        /// </summary>
        internal Vector3 lossyScale
        {
            get { return m_parent == null ? m_localScale : Mul(m_parent.lossyScale, m_localScale); }
        }

        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }
        public Vector3 right => rotation * Vector3.right;
        public Vector3 up => rotation * Vector3.up;

        /// <summary>
        /// Built from the world position, rotation and lossyScale, so it never holds shear; the
        /// engine chains the parents' matrices, which can shear under a rotated, unevenly scaled
        /// parent.
        /// </summary>
        public Matrix4x4 localToWorldMatrix => Matrix4x4.TRS(position, rotation, lossyScale);
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        static Vector3 Mul(Vector3 a, Vector3 b) => new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
        static Vector3 Div(Vector3 a, Vector3 b) =>
            new Vector3(b.x == 0f ? 0f : a.x / b.x, b.y == 0f ? 0f : a.y / b.y, b.z == 0f ? 0f : a.z / b.z);

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = m_localRotation * Mul(m_localScale, p) + m_localPosition;
            return m_parent == null ? v : m_parent.TransformPoint(v);
        }

        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (m_parent != null) p = m_parent.InverseTransformPoint(p);
            return Div(Quaternion.Inverse(m_localRotation) * (p - m_localPosition), m_localScale);
        }

        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;

        public void Translate(Vector3 translation) => position = position + TransformDirection(translation);
        public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z));

        public void Rotate(Vector3 axis, float angle) => m_localRotation = m_localRotation * Quaternion.AngleAxis(angle, axis);
        public void Rotate(float xAngle, float yAngle, float zAngle) => m_localRotation = m_localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);
        public void RotateAroundLocal(Vector3 axis, float angle) => Rotate(axis, angle);

        public void LookAt(Transform target) => LookAt(target.position);
        public void LookAt(Vector3 worldPosition)
        {
            Vector3 d = worldPosition - position;
            if (d != Vector3.zero) rotation = Quaternion.LookRotation(d, Vector3.up);
        }

        // --- hierarchy ---

        // Setting the parent keeps the world position, rotation and scale, as the engine does.
        public Transform parent
        {
            get { return m_parent; }
            set
            {
                if (value == m_parent) return;
                for (Transform t = value; t != null; t = t.m_parent) if (t == this) return;
                Vector3 pos = position;
                Quaternion rot = rotation;
                Vector3 scale = lossyScale;
                bool was = m_gameObject.activeInHierarchy;
                m_parent?.m_children.Remove(this);
                m_parent = value;
                value?.m_children.Add(this);
                position = pos;
                rotation = rot;
                m_localScale = value == null ? scale : Div(scale, value.lossyScale);
                Engine.ActiveChanged(m_gameObject, was);
            }
        }

        internal void SetParentLocal(Transform p)
        {
            m_parent = p;
            p?.m_children.Add(this);
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.m_parent != null) t = t.m_parent;
                return t;
            }
        }

        public int childCount => m_children.Count;
        public Transform GetChild(int index) => m_children[index];
        public IEnumerator GetEnumerator() => m_children.ToArray().GetEnumerator();

        // The child at the path ("a/b"); on a blank object a missing child is made as a blank one.
        public Transform Find(string name) => FindPath(name, true);
        public Transform FindChild(string name) => FindPath(name, true);

        internal Transform FindPath(string path, bool makeBlank)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (Transform c in t.m_children)
                    if (c.m_gameObject.name == part && !c.m_gameObject.m_destroyed) { next = c; break; }
                if (next == null)
                {
                    if (!makeBlank || !t.m_gameObject.m_blank) return null;
                    next = Engine.BlankChild(t.m_gameObject, part).transform;
                }
                t = next;
            }
            return t;
        }
    }
}
