// Part of the stand-in for the UnityEngine engine.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    // A node of the scene: a name, tag, layer, active flag and a list of components, the first of
    // which is its Transform. A blank object stands for missing scene or prefab content.
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        internal bool m_blank;
        internal bool m_isAsset;     // a prefab template loaded from Resources: not part of the scene
        internal bool m_keepOnLoad;
        readonly Transform m_transform;

        /// <summary>
        /// Any string is accepted as a tag here, while Unity throws when a tag that is not defined
        /// in the project is assigned.
        /// </summary>
        public string tag = "Untagged";
        public int layer;
        public bool isStatic;

        public GameObject() : this("New Game Object") { }

        public GameObject(string name, params Type[] components) : this(name, false, false)
        {
            foreach (Type t in components) AddComponent(t);
        }

        internal GameObject(string name, bool blank, bool isAsset)
        {
            this.name = name;
            m_blank = blank;
            m_isAsset = isAsset;
            m_transform = new Transform();
            m_transform.m_gameObject = this;
            m_components.Add(m_transform);
            if (!isAsset) Engine.Register(this);
        }

        public Transform transform => m_transform;
        public GameObject gameObject => this;

        public bool activeSelf => m_activeSelf;

        public bool activeInHierarchy
        {
            get
            {
                if (m_destroyed || m_isAsset) return false;
                for (Transform t = m_transform; t != null; t = t.m_parent)
                    if (!t.m_gameObject.m_activeSelf) return false;
                return true;
            }
        }

        public bool active { get { return activeInHierarchy; } set { SetActive(value); } }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            bool was = activeInHierarchy;
            m_activeSelf = value;
            Engine.ActiveChanged(this, was);
        }

        public void SetActiveRecursively(bool state)
        {
            foreach (Transform child in m_transform.m_children.ToArray()) child.m_gameObject.SetActiveRecursively(state);
            SetActive(state);
        }

        // --- components ---

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(string className) => AddComponent(Engine.ComponentType(className));

        public Component AddComponent(Type componentType) => Engine.AddComponent(this, componentType);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(string type) => GetComponent(Engine.ComponentType(type));

        public Component GetComponent(Type type)
        {
            foreach (Component c in m_components)
                if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
            // On a blank object a missing component is created on demand when Engine.CanAdd allows
            // it, whereas Unity's GetComponent returns null when no such component is attached.
            if (m_blank && Engine.CanAdd(type)) return AddComponent(type);
            return null;
        }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            foreach (Component c in m_components)
                if (!c.m_destroyed && c is T t) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>() => (T)(object)GetComponentInChildren(typeof(T));

        public Component GetComponentInChildren(Type type)
        {
            foreach (Component c in Collect(type, false)) return c;
            // As with GetComponent, a blank object adds the missing component itself instead of
            // returning null as Unity does.
            if (m_blank && Engine.CanAdd(type)) return AddComponent(type);
            return null;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var list = new List<T>();
            foreach (Component c in Collect(typeof(T), includeInactive)) list.Add((T)(object)c);
            return list.ToArray();
        }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive) => Collect(type, includeInactive).ToArray();

        // The components of the type on this object and below it, depth first; inactive objects only if asked.
        internal List<Component> Collect(Type type, bool includeInactive)
        {
            var list = new List<Component>();
            CollectInto(list, type, includeInactive);
            return list;
        }

        void CollectInto(List<Component> list, Type type, bool includeInactive)
        {
            if (!includeInactive && !m_activeSelf) return;
            foreach (Component c in m_components)
                if (!c.m_destroyed && type.IsInstanceOfType(c)) list.Add(c);
            foreach (Transform child in m_transform.m_children) child.m_gameObject.CollectInto(list, type, includeInactive);
        }

        // The shortcut properties (camera, renderer, ...) answer as GetComponent does, so a blank
        // object gains the component as the prefab it stands for would have it.
        internal Component Find(Type type) => GetComponent(type);

        public Animation animation => (Animation)Find(typeof(Animation));
        public Camera camera => (Camera)Find(typeof(Camera));
        public Light light => (Light)Find(typeof(Light));
        public Renderer renderer => (Renderer)Find(typeof(Renderer));
        public GUIText guiText => (GUIText)Find(typeof(GUIText));
        public ParticleSystem particleSystem => (ParticleSystem)Find(typeof(ParticleSystem));

        // --- messages ---

        public void SendMessage(string methodName) => Messages.Send(this, methodName, null, false);
        public void SendMessage(string methodName, object value) => Messages.Send(this, methodName, value, true);
        /// <summary>
        /// The options argument is ignored, so a missing receiver never reports an error, unlike
        /// Unity's RequireReceiver, which logs one.
        /// </summary>
        public void SendMessage(string methodName, SendMessageOptions options) => Messages.Send(this, methodName, null, false);
        public void SendMessage(string methodName, object value, SendMessageOptions options) => Messages.Send(this, methodName, value, true);

        public void BroadcastMessage(string methodName)
        {
            if (!activeInHierarchy) return;
            Messages.Send(this, methodName, null, false);
            foreach (Transform child in m_transform.m_children.ToArray())
                if (child.m_gameObject.activeSelf) child.m_gameObject.BroadcastMessage(methodName);
        }

        // --- finding ---

        // An active object with the name, or the object at the path ("a/b/c") from a root.
        public static GameObject Find(string name)
        {
            if (name == null) return null;
            if (name.Contains("/"))
            {
                string path = name.TrimStart('/');
                int cut = path.IndexOf('/');
                string rootName = cut < 0 ? path : path.Substring(0, cut);
                foreach (GameObject root in Engine.Roots())
                {
                    if (root.name != rootName || !root.activeInHierarchy) continue;
                    Transform t = cut < 0 ? root.transform : root.transform.FindPath(path.Substring(cut + 1), false);
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
                return null;
            }
            foreach (GameObject go in Engine.AllObjects())
                if (go.name == name && go.activeInHierarchy) return go;
            return null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            var list = new List<GameObject>();
            foreach (GameObject go in Engine.AllObjects())
                if (go.tag == tag && go.activeInHierarchy) list.Add(go);
            return list.ToArray();
        }
    }
}
