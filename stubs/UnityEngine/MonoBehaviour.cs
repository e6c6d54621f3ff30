// Part of the stand-in for the UnityEngine engine.
using System.Collections;

namespace UnityEngine
{
    // A script component. The engine calls its messages (Awake, OnEnable, Start, Update, LateUpdate,
    // FixedUpdate, OnGUI, OnDisable, OnDestroy, ...) by name, whatever their access.
    public class MonoBehaviour : Behaviour
    {
        internal bool m_awoken;
        internal bool m_started;

        public Coroutine StartCoroutine(IEnumerator routine) => Coroutines.Start(this, routine);
        public void StopAllCoroutines() => Coroutines.StopAll(this);

        public void Invoke(string methodName, float time) => Engine.AddInvoke(this, methodName, time, -1f);
        public void InvokeRepeating(string methodName, float time, float repeatRate) => Engine.AddInvoke(this, methodName, time, repeatRate);
    }

    // A script asset not attached to any object.
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            T o = (T)System.Activator.CreateInstance(typeof(T), true);
            Messages.Call(o, "Awake");
            Messages.Call(o, "OnEnable");
            return o;
        }
    }

    public class YieldInstruction { }

    // A running coroutine; yielding it waits until it has finished.
    public sealed class Coroutine : YieldInstruction
    {
        internal Coroutine() { }
        internal bool m_done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    // A background operation (level loading, asset bundle loading) that a coroutine can wait for.
    public class AsyncOperation : YieldInstruction
    {
        internal bool m_isDone;
        public bool isDone => m_isDone;
    }
}
