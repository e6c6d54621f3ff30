// Part of the stand-in for the UnityEngine engine.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    // The engine's inner state: the scene's objects and scripts, the life cycle, destruction,
    // copying (Instantiate), blank objects, Invoke timers, scene loading and the frame loop.
    internal static class Engine
    {
        internal static int s_frame;
        static readonly List<GameObject> s_objects = new List<GameObject>();
        static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        static readonly List<(Object obj, float at)> s_pendingDestroy = new List<(Object, float)>();
        static readonly List<InvokeTimer> s_invokes = new List<InvokeTimer>();
        internal static readonly Dictionary<string, List<(string root, Type[] components)>> s_scenes =
            new Dictionary<string, List<(string, Type[])>>(StringComparer.OrdinalIgnoreCase);
        internal static readonly List<string> s_sceneOrder = new List<string>();
        // Saved references the host told: (object name, field) -> path of the referred object below it.
        internal static readonly Dictionary<(string, string), string> s_references = new Dictionary<(string, string), string>();
        static readonly List<(string scene, bool additive, AsyncOperation op)> s_pendingLoads = new List<(string, bool, AsyncOperation)>();
        const int MaxBlankDepth = 5;
        // While a scene is built: its roots, and the scripts that wake once all its objects are made.
        static List<GameObject> s_buildingRoots;
        static List<MonoBehaviour> s_toWake;

        sealed class InvokeTimer
        {
            public MonoBehaviour target;
            public string method;
            public float at;
            public float repeat;
        }

        internal static void Reset()
        {
            foreach (GameObject go in s_objects.ToArray())
                if (go.transform.m_parent == null) DestroyNow(go);
            s_objects.Clear();
            s_behaviours.Clear();
            s_pendingDestroy.Clear();
            s_invokes.Clear();
            s_scenes.Clear();
            s_sceneOrder.Clear();
            s_references.Clear();
            s_pendingLoads.Clear();
            Coroutines.Reset();
            s_frame = 0;
        }

        internal static void Register(GameObject go) => s_objects.Add(go);

        internal static IEnumerable<GameObject> AllObjects()
        {
            foreach (GameObject go in s_objects.ToArray())
                if (!go.m_destroyed) yield return go;
        }

        internal static IEnumerable<GameObject> Roots()
        {
            foreach (GameObject go in AllObjects())
                if (go.transform.m_parent == null) yield return go;
        }

        internal static IEnumerable<Object> FindObjects(Type type)
        {
            foreach (GameObject go in AllObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (type.IsInstanceOfType(go)) yield return go;
                foreach (Component c in go.m_components.ToArray())
                    if (!c.m_destroyed && type.IsInstanceOfType(c)) yield return c;
            }
        }

        // --- components and the life cycle ---

        internal static bool CanAdd(Type type) =>
            typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && type != typeof(Component) &&
            type != typeof(Behaviour) && type != typeof(MonoBehaviour) && type != typeof(Transform);

        static readonly Dictionary<string, Type> s_typeNames = new Dictionary<string, Type>();

        // The component class with the name, from any loaded assembly.
        internal static Type ComponentType(string name)
        {
            if (s_typeNames.TryGetValue(name, out Type found)) return found;
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types; }
                foreach (Type t in types)
                    if (t != null && t.Name == name && typeof(Component).IsAssignableFrom(t)) { found = t; break; }
                if (found != null) break;
            }
            if (found == null) throw new ArgumentException("no component class named " + name);
            s_typeNames[name] = found;
            return found;
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (!CanAdd(type)) throw new ArgumentException("cannot add a component of type " + type);
            Component c = Create(go, type);
            if (go.m_blank) FillBlank(c);
            if (c is MonoBehaviour mb && go.activeInHierarchy)
            {
                if (s_toWake != null) s_toWake.Add(mb);
                else Wake(mb);
            }
            return c;
        }

        static Component Create(GameObject go, Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.m_gameObject = go;
            go.m_components.Add(c);
            if (c is MonoBehaviour mb) s_behaviours.Add(mb);
            return c;
        }

        static void Wake(MonoBehaviour mb)
        {
            if (!mb.m_awoken)
            {
                mb.m_awoken = true;
                Messages.Call(mb, "Awake");
            }
            if (mb.m_enabled && !mb.m_destroyed && mb.gameObject.activeInHierarchy) Messages.Call(mb, "OnEnable");
        }

        internal static void EnabledChanged(MonoBehaviour mb)
        {
            if (!mb.m_awoken || mb.m_destroyed || !mb.gameObject.activeInHierarchy) return;
            Messages.Call(mb, mb.m_enabled ? "OnEnable" : "OnDisable");
        }

        internal static void ActiveChanged(GameObject go, bool wasActive)
        {
            bool now = go.activeInHierarchy;
            if (now == wasActive) return;
            if (now) Activate(go); else Deactivate(go);
        }

        static void Activate(GameObject go)
        {
            if (!go.m_activeSelf || go.m_destroyed) return;
            foreach (Component c in go.m_components.ToArray())
                if (c is MonoBehaviour mb && !mb.m_destroyed) Wake(mb);
            foreach (Transform child in go.transform.m_children.ToArray()) Activate(child.m_gameObject);
        }

        // The top object may have just been switched off itself; below it only active ones were running.
        static void Deactivate(GameObject go, bool top = true)
        {
            if (!top && !go.m_activeSelf) return;
            foreach (Component c in go.m_components.ToArray())
                if (c is MonoBehaviour mb && mb.m_awoken && mb.m_enabled && !mb.m_destroyed) Messages.Call(mb, "OnDisable");
            foreach (Transform child in go.transform.m_children.ToArray()) Deactivate(child.m_gameObject, false);
        }

        // --- blank objects ---

        internal static GameObject Blank(string name, bool isAsset) => new GameObject(name, true, isAsset);

        internal static GameObject BlankChild(GameObject parent, string name)
        {
            var child = new GameObject(name, true, parent.m_isAsset);
            child.layer = parent.layer;
            child.transform.SetParentLocal(parent.transform);
            return child;
        }

        static int BlankDepth(GameObject go)
        {
            int depth = 0;
            for (Transform t = go.transform.m_parent; t != null && t.m_gameObject.m_blank; t = t.m_parent) depth++;
            return depth;
        }

        // Fills each empty serialized field of an engine-object type, as loading the prefab would.
        static void FillBlank(Component c)
        {
            GameObject go = c.gameObject;
            // Unity leaves such fields as the saved data set them; on a blank object this instead
            // invents children, placeholders and empty arrays or lists for empty engine-object
            // fields, and stops once five blank ancestors stand above, so blank children whose
            // scripts ask for more children cannot nest forever.
            if (BlankDepth(go) >= MaxBlankDepth) return;
            foreach (FieldInfo f in SerializedFields(c.GetType(), false))
            {
                Type ft = f.FieldType;
                object value = f.GetValue(c);
                if (value is Object o && o) continue;
                if (value != null && !(value is Object)) continue;
                string path = s_references.TryGetValue((go.name, f.Name), out string told) ? told : f.Name;
                if (ft == typeof(GameObject)) value = Child(go, path);
                else if (ft == typeof(Transform)) value = Child(go, path).transform;
                else if (CanAdd(ft)) value = SceneRootComponent(ft) ?? Child(go, path).GetComponent(ft);
                else if (typeof(Object).IsAssignableFrom(ft) && !ft.IsAbstract && ft != typeof(Object) && !typeof(Component).IsAssignableFrom(ft))
                    value = Placeholder(ft, f.Name);
                else if (ft.IsArray && typeof(Object).IsAssignableFrom(ft.GetElementType())) value = Array.CreateInstance(ft.GetElementType(), 0);
                else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) && typeof(Object).IsAssignableFrom(ft.GetGenericArguments()[0]))
                    value = Activator.CreateInstance(ft);
                else continue;
                if (value != null) f.SetValue(c, value);
            }
        }

        // A field naming a script that one of the scene's roots carries refers to that root's script,
        // as the scene's saved references do.
        static Component SceneRootComponent(Type type)
        {
            if (s_buildingRoots == null) return null;
            foreach (GameObject root in s_buildingRoots)
                foreach (Component c in root.m_components)
                    if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        static GameObject Child(GameObject go, string name) => go.transform.FindPath(name, true).gameObject;

        // A placeholder for missing art or another asset: an empty object of the type.
        internal static Object Placeholder(Type type, string name)
        {
            if (type == typeof(GameObject)) return Blank(name, true);
            var o = (Object)Activator.CreateInstance(type, true);
            o.name = name;
            return o;
        }

        // Fields the engine saves: public or [SerializeField], not static, readonly or [NonSerialized].
        // The stand-ins' own classes (engine, UI toolkit) keep all their fields.
        static IEnumerable<FieldInfo> SerializedFields(Type type, bool stubsKeepAll)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                bool keepAll = stubsKeepAll && t.Assembly == typeof(Object).Assembly;
                foreach (FieldInfo f in t.GetFields(flags))
                {
                    if (f.IsLiteral) continue;
                    // Unity also skips fields whose type it cannot serialize, such as dictionaries
                    // or interfaces; this test looks only at visibility and attributes, so such
                    // fields are copied too.
                    if (keepAll || (!f.IsInitOnly && !f.IsNotSerialized &&
                                    (f.IsPublic || f.IsDefined(typeof(SerializeField), true))))
                        yield return f;
                }
            }
        }

        // --- copying ---

        internal static Object Instantiate(Object original)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject go) return CloneTree(go);
            if (original is Component c)
            {
                var map = new Dictionary<Object, Object>();
                CloneTree(c.gameObject, map);
                return map[c];
            }
            Object copy = original.CloneAsset();
            copy.name = original.name + "(Clone)";
            return copy;
        }

        static GameObject CloneTree(GameObject src, Dictionary<Object, Object> map = null)
        {
            map = map ?? new Dictionary<Object, Object>();
            var pairs = new List<(Component from, Component to)>();
            GameObject root = CopyNode(src, null, map, pairs);
            root.name = src.name + "(Clone)";
            foreach (var (from, to) in pairs)
            {
                foreach (FieldInfo f in SerializedFields(from.GetType(), true))
                    f.SetValue(to, CopyValue(f.GetValue(from), map));
                if (from is Behaviour fb) ((Behaviour)to).m_enabled = fb.m_enabled;
            }
            if (root.activeInHierarchy) Activate(root);
            return root;
        }

        static GameObject CopyNode(GameObject src, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var go = new GameObject(src.name, src.m_blank, false);
            go.tag = src.tag;
            go.layer = src.layer;
            go.isStatic = src.isStatic;
            go.m_activeSelf = src.m_activeSelf;
            go.transform.SetParentLocal(parent);
            go.transform.localPosition = src.transform.localPosition;
            go.transform.localRotation = src.transform.localRotation;
            go.transform.localScale = src.transform.localScale;
            map[src] = go;
            map[src.transform] = go.transform;
            foreach (Component c in src.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                Component copy = Create(go, c.GetType());
                map[c] = copy;
                pairs.Add((c, copy));
            }
            foreach (Transform child in src.transform.m_children) CopyNode(child.m_gameObject, go.transform, map, pairs);
            return go;
        }

        static object CopyValue(object v, Dictionary<Object, Object> map)
        {
            if (v is Object o) return map.TryGetValue(o, out Object m) ? m : o;
            if (v is Array a)
            {
                var copy = (Array)a.Clone();
                if (!a.GetType().GetElementType().IsValueType)
                    for (int i = 0; i < copy.Length; i++) copy.SetValue(CopyValue(copy.GetValue(i), map), i);
                return copy;
            }
            if (v is IList list && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(v.GetType());
                foreach (object e in list) copy.Add(CopyValue(e, map));
                return copy;
            }
            // Other reference values, such as instances of [Serializable] classes, are shared
            // between original and copy, where Unity's Instantiate gives the copy its own.
            return v;
        }

        // --- destruction ---

        internal static void Destroy(Object obj, float delay)
        {
            if (!obj) return;
            s_pendingDestroy.Add((obj, Time.time + delay));
        }

        internal static void DestroyNow(Object obj)
        {
            if (ReferenceEquals(obj, null) || obj.m_destroyed) return;
            if (obj is GameObject go)
            {
                if (go.activeInHierarchy) Deactivate(go);
                DestroyTree(go);
                go.transform.m_parent?.m_children.Remove(go.transform);
                go.transform.m_parent = null;
            }
            else if (obj is Transform t)
            {
                // Unity refuses to destroy a Transform; here it destroys the whole object.
                DestroyNow(t.gameObject);
            }
            else if (obj is Component c)
            {
                if (c is MonoBehaviour mb)
                {
                    if (mb.m_awoken && mb.m_enabled && c.gameObject.activeInHierarchy) Messages.Call(mb, "OnDisable");
                    if (mb.m_awoken) Messages.Call(mb, "OnDestroy");
                    Coroutines.StopAll(mb);
                }
                c.m_destroyed = true;
                c.gameObject.m_components.Remove(c);
            }
            else obj.m_destroyed = true;
        }

        static void DestroyTree(GameObject go)
        {
            foreach (Transform child in go.transform.m_children.ToArray()) DestroyTree(child.m_gameObject);
            foreach (Component c in go.m_components.ToArray())
            {
                if (c is MonoBehaviour mb)
                {
                    if (mb.m_awoken) Messages.Call(mb, "OnDestroy");
                    Coroutines.StopAll(mb);
                }
                c.m_destroyed = true;
            }
            go.m_destroyed = true;
        }

        // --- Invoke ---

        internal static void AddInvoke(MonoBehaviour target, string method, float delay, float repeat) =>
            s_invokes.Add(new InvokeTimer { target = target, method = method, at = Time.time + delay, repeat = repeat });

        static void RunInvokes()
        {
            foreach (InvokeTimer inv in s_invokes.ToArray())
            {
                if (inv.target.m_destroyed) { s_invokes.Remove(inv); continue; }
                if (inv.at > Time.time || !inv.target.gameObject.activeInHierarchy) continue;
                if (inv.repeat > 0f) inv.at += inv.repeat; else s_invokes.Remove(inv);
                Messages.Call(inv.target, inv.method);
            }
        }

        // --- scenes ---

        internal static void LoadLevel(string scene, bool additive, AsyncOperation op) => s_pendingLoads.Add((scene, additive, op));

        internal static void BuildScene(string scene)
        {
            if (!s_scenes.TryGetValue(scene, out var roots))
                throw new ArgumentException("Scene '" + scene + "' is not registered with EngineHost.RegisterScene");
            // As the engine loads a scene: every object and script is made and the saved references
            // filled first, then the scripts wake in the order of the roots.
            var made = new List<GameObject>();
            var created = new List<Component>();
            s_buildingRoots = made;
            s_toWake = new List<MonoBehaviour>();
            try
            {
                foreach (var (rootName, components) in roots)
                {
                    // Unity rebuilds the saved objects with their saved fields, positions and
                    // children; here each root is a blank object holding just its listed
                    // components, and the rest comes from FillBlank.
                    GameObject root = Blank(rootName, false);
                    made.Add(root);
                    foreach (Type t in components)
                    {
                        if (!CanAdd(t)) throw new ArgumentException("cannot add a component of type " + t);
                        Component c = Create(root, t);
                        created.Add(c);
                        if (c is MonoBehaviour mb) s_toWake.Add(mb);
                    }
                }
                foreach (Component c in created) FillBlank(c);
            }
            finally
            {
                List<MonoBehaviour> toWake = s_toWake;
                s_buildingRoots = null;
                s_toWake = null;
                foreach (MonoBehaviour mb in toWake)
                    if (!mb.m_destroyed && mb.gameObject.activeInHierarchy) Wake(mb);
            }
            Time.LevelLoaded();
            Application.s_loadedLevelName = scene;
        }

        static void RunLoads()
        {
            while (s_pendingLoads.Count > 0)
            {
                var (scene, additive, op) = s_pendingLoads[0];
                s_pendingLoads.RemoveAt(0);
                if (!additive)
                    foreach (GameObject root in Roots())
                        if (!root.m_keepOnLoad) DestroyNow(root);
                BuildScene(scene);
                if (op != null) op.m_isDone = true;
                int index = s_sceneOrder.IndexOf(scene);
                foreach (MonoBehaviour mb in Live())
                    if (mb.gameObject.activeInHierarchy) Messages.Call(mb, "OnLevelWasLoaded", index, true);
            }
        }

        // --- the frame ---

        static List<MonoBehaviour> Live()
        {
            var list = new List<MonoBehaviour>();
            foreach (MonoBehaviour mb in s_behaviours.ToArray())
                if (!mb.m_destroyed) list.Add(mb);
            return list;
        }

        static void Each(string message)
        {
            foreach (MonoBehaviour mb in Live())
                if (mb.m_started && mb.m_enabled && !mb.m_destroyed && mb.gameObject.activeInHierarchy) Messages.Call(mb, message);
        }

        internal static void RunFrame()
        {
            s_frame++;
            Time.NextFrame();
            RunLoads();
            foreach (MonoBehaviour mb in Live())
            {
                if (mb.m_started || !mb.m_awoken || !mb.m_enabled || mb.m_destroyed || !mb.gameObject.activeInHierarchy) continue;
                mb.m_started = true;
                Messages.Call(mb, "Start");
            }
            // FixedUpdate runs exactly once per frame here, not as many times as the fixed
            // timestep fits into the frame time as in Unity, and WaitForFixedUpdate coroutines
            // resume before Physics.Simulate rather than after the physics step.
            Each("FixedUpdate");
            Coroutines.Run(Coroutines.Phase.Fixed);
            Physics.Simulate();
            Each("Update");
            RunInvokes();
            Coroutines.Run(Coroutines.Phase.Frame);
            Each("LateUpdate");
            // Each script's OnGUI is called once per frame here; Unity calls it for each GUI
            // event, several times a frame.
            Each("OnGUI");
            GUI.EndFrame();
            Coroutines.Run(Coroutines.Phase.EndOfFrame);
            foreach (var (obj, at) in s_pendingDestroy.ToArray())
                if (at <= Time.time)
                {
                    s_pendingDestroy.Remove((obj, at));
                    DestroyNow(obj);
                }
            s_behaviours.RemoveAll(b => b.m_destroyed);
            s_objects.RemoveAll(g => g.m_destroyed);
            RunLoads();
            Input.EndFrame();
        }
    }
}
