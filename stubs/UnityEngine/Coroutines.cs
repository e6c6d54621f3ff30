// Part of the stand-in for the UnityEngine engine.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    // Runs coroutines: each is a stack of IEnumerators (a yielded IEnumerator runs nested) and
    // waits for what it yielded last: the next frame (null), a time, the end of the frame, the
    // next fixed step, a download, an async operation or another coroutine.
    internal static class Coroutines
    {
        internal enum Phase { Frame, EndOfFrame, Fixed }

        sealed class Routine
        {
            public MonoBehaviour owner;
            public readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
            public Coroutine handle;
            public Phase phase;
            public float until;
            public int frame;
            public Func<bool> ready;
        }

        static readonly List<Routine> s_routines = new List<Routine>();

        internal static void Reset() => s_routines.Clear();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var r = new Routine { owner = owner, handle = new Coroutine() };
            if (routine == null) { r.handle.m_done = true; return r.handle; }
            r.stack.Push(routine);
            Step(r);
            if (!r.handle.m_done) s_routines.Add(r);
            return r.handle;
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            foreach (Routine r in s_routines)
                if (ReferenceEquals(r.owner, owner)) r.handle.m_done = true;
            s_routines.RemoveAll(r => r.handle.m_done);
        }

        // Resumes the coroutines waiting for this phase whose wait is over.
        internal static void Run(Phase phase)
        {
            foreach (Routine r in s_routines.ToArray())
            {
                if (r.handle.m_done || r.phase != phase) continue;
                if (r.owner.m_destroyed || !r.owner.gameObject.activeInHierarchy) { r.handle.m_done = true; continue; }
                if (r.ready != null && !r.ready()) continue;
                if (r.until > Time.time || (phase != Phase.EndOfFrame && r.frame >= Engine.s_frame)) continue;
                // An exception ends the coroutine; the engine reports it and the frame goes on.
                try { Step(r); }
                catch (Exception e) { r.handle.m_done = true; EngineHost.ReportException(e); }
            }
            s_routines.RemoveAll(r => r.handle.m_done);
        }

        static void Step(Routine r)
        {
            r.phase = Phase.Frame;
            r.until = 0f;
            r.ready = null;
            r.frame = Engine.s_frame;
            while (r.stack.Count > 0)
            {
                IEnumerator e = r.stack.Peek();
                if (!e.MoveNext())
                {
                    r.stack.Pop();
                    continue;
                }
                object y = e.Current;
                if (y is IEnumerator nested)
                {
                    r.stack.Push(nested);
                    continue;
                }
                if (y is WaitForSeconds w) r.until = Time.time + w.m_seconds;
                else if (y is WaitForEndOfFrame) r.phase = Phase.EndOfFrame;
                else if (y is WaitForFixedUpdate) r.phase = Phase.Fixed;
                else if (y is Coroutine c) r.ready = () => c.m_done;
                else if (y is AsyncOperation op) r.ready = () => op.isDone;
                else if (y is WWW www) r.ready = () => www.isDone;
                return;
            }
            r.handle.m_done = true;
        }
    }
}
