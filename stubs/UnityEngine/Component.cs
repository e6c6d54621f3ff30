// Part of the stand-in for the UnityEngine engine.
using System;

namespace UnityEngine
{
    // Something attached to a GameObject; most calls go to its object.
    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject => m_gameObject;
        public Transform transform => m_gameObject?.transform;

        public override string name
        {
            get { return m_gameObject != null ? m_gameObject.name : base.name; }
            set { if (m_gameObject != null) m_gameObject.name = value; else base.name = value; }
        }

        public string tag { get { return m_gameObject.tag; } set { m_gameObject.tag = value; } }

        // The engine's old shortcut for the object's active state.
        public bool active { get { return m_gameObject.active; } set { m_gameObject.active = value; } }

        public T GetComponent<T>() => m_gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => m_gameObject.GetComponent(type);
        public Component GetComponent(string type) => m_gameObject.GetComponent(type);
        public T GetComponentInChildren<T>() => m_gameObject.GetComponentInChildren<T>();
        public T[] GetComponents<T>() => m_gameObject.GetComponents<T>();
        public T[] GetComponentsInChildren<T>() => m_gameObject.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => m_gameObject.GetComponentsInChildren<T>(includeInactive);
        public Component[] GetComponentsInChildren(Type type, bool includeInactive) => m_gameObject.GetComponentsInChildren(type, includeInactive);

        public Renderer renderer => (Renderer)m_gameObject.Find(typeof(Renderer));
        public Collider collider => (Collider)m_gameObject.Find(typeof(Collider));
        public Camera camera => (Camera)m_gameObject.Find(typeof(Camera));
        public Light light => (Light)m_gameObject.Find(typeof(Light));
        public Animation animation => (Animation)m_gameObject.Find(typeof(Animation));
        public AudioSource audio => (AudioSource)m_gameObject.Find(typeof(AudioSource));
        public GUIText guiText => (GUIText)m_gameObject.Find(typeof(GUIText));
        public GUITexture guiTexture => (GUITexture)m_gameObject.Find(typeof(GUITexture));
        public ParticleSystem particleSystem => (ParticleSystem)m_gameObject.Find(typeof(ParticleSystem));

        public void SendMessage(string methodName) => m_gameObject.SendMessage(methodName);
        public void SendMessage(string methodName, object value) => m_gameObject.SendMessage(methodName, value);
        public void BroadcastMessage(string methodName) => m_gameObject.BroadcastMessage(methodName);
    }

    // A component that can be switched on and off.
    public class Behaviour : Component
    {
        internal bool m_enabled = true;

        public bool enabled
        {
            get { return m_enabled; }
            set
            {
                if (m_enabled == value) return;
                m_enabled = value;
                if (this is MonoBehaviour mb) Engine.EnabledChanged(mb);
            }
        }
    }
}
