// Stand-in for Unity's coroutines and yield instructions: Coroutine, WaitForSeconds(Realtime), WaitForEndOfFrame, WaitForFixedUpdate, CustomYieldInstruction, AsyncOperation.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;
        public WaitForSeconds(float seconds) { m_Seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class WaitForFixedUpdate : YieldInstruction { }

    /// <summary>
    /// Unlike Unity's, this AsyncOperation has no completed event, allowSceneActivation or
    /// priority, and isDone and progress change only through Complete.
    /// </summary>
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        internal void Complete() { isDone = true; progress = 1f; }
    }

    /// <summary>A yield instruction that waits while keepWaiting is true (an IEnumerator, as in Unity).</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        /// <summary>
        /// Calling Reset() mid-wait leaves this deadline in place, unlike Unity, whose
        /// WaitForSecondsRealtime overrides Reset to clear it so that the wait starts over; in this
        /// stub only the end of a wait clears it.
        /// </summary>
        float _until = -1f;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (_until < 0f) _until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < _until) return true;
                _until = -1f;
                return false;
            }
        }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { Frame, Seconds, EndOfFrame, Fixed, Coroutine, Async }

        internal MonoBehaviour m_owner;
        internal IEnumerator m_routine;
        internal string m_methodName;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal bool m_done;
        internal Wait m_wait;
        internal int m_waitFrame;
        internal int m_waitFixedStep;
        internal float m_until;
        internal object m_waitOn;

        internal Coroutine() { }

        /// <summary>Runs the routine until its next yield, then records what it waits for.</summary>
        internal void Advance()
        {
            while (!m_done)
            {
                var top = m_stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); m_done = true; return; }
                if (m_done) return;
                if (!moved)
                {
                    m_stack.Pop();
                    if (m_stack.Count == 0) { m_done = true; return; }
                    continue;
                }
                var y = top.Current;
                m_waitFrame = Time.frameCount;
                m_waitFixedStep = Time.fixedStepCount;
                m_waitOn = y;
                switch (y)
                {
                    case WaitForSeconds w: m_wait = Wait.Seconds; m_until = Time.time + w.m_Seconds; return;
                    case WaitForEndOfFrame _: m_wait = Wait.EndOfFrame; return;
                    case WaitForFixedUpdate _: m_wait = Wait.Fixed; return;
                    case Coroutine c: m_wait = Wait.Coroutine; if (c.m_done) continue; return;
                    case AsyncOperation a: m_wait = Wait.Async; if (a.isDone) continue; return;
                    case IEnumerator e: m_stack.Push(e); continue;
                    default: m_wait = Wait.Frame; return;
                }
            }
        }
    }

    /// <summary>The running coroutines, resumed by the frame loop.</summary>
    internal static class Coroutines
    {
        static readonly List<Coroutine> Running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            var c = new Coroutine { m_owner = owner, m_routine = routine, m_methodName = methodName };
            c.m_stack.Push(routine);
            Running.Add(c);
            c.Advance();
            if (c.m_done) Finished(c);
            return c;
        }

        internal static void Stop(MonoBehaviour owner, Predicate<Coroutine> match)
        {
            foreach (var c in Running.ToArray())
                if (c.m_owner == (object)owner && match(c)) { c.m_done = true; Running.Remove(c); }
        }

        internal static void StopAll(MonoBehaviour owner) { Stop(owner, c => true); }

        internal static void Clear()
        {
            foreach (var c in Running) c.m_done = true;
            Running.Clear();
        }

        internal static void ResumeFixed() { Resume(c => c.m_wait == Coroutine.Wait.Fixed && Time.fixedStepCount > c.m_waitFixedStep); }

        internal static void ResumeEndOfFrame() { Resume(c => c.m_wait == Coroutine.Wait.EndOfFrame); }

        internal static void ResumeFrame()
        {
            Resume(c =>
            {
                switch (c.m_wait)
                {
                    case Coroutine.Wait.Frame: return Time.frameCount > c.m_waitFrame;
                    case Coroutine.Wait.Seconds: return Time.frameCount > c.m_waitFrame && Time.time >= c.m_until;
                    case Coroutine.Wait.Coroutine: return ((Coroutine)c.m_waitOn).m_done;
                    case Coroutine.Wait.Async: return ((AsyncOperation)c.m_waitOn).isDone;
                    default: return false;
                }
            });
        }

        static void Resume(Func<Coroutine, bool> ready)
        {
            if (Running.Count == 0) return;
            foreach (var c in Running.ToArray())
            {
                if (c.m_done) { Running.Remove(c); continue; }
                // A deactivated owner's coroutines are dropped only here, at the next resume,
                // while Unity stops them as soon as the GameObject is deactivated. So in this
                // stub, deactivating and reactivating between two resumes lets them run on.
                if (c.m_owner.m_destroyed || !c.m_owner.gameObject.activeInHierarchy) { c.m_done = true; Running.Remove(c); continue; }
                if (!ready(c)) continue;
                c.Advance();
                if (c.m_done) Finished(c);
            }
        }

        /// <summary>A coroutine ran to its end: those waiting on it resume at once.</summary>
        static void Finished(Coroutine done)
        {
            Running.Remove(done);
            foreach (var c in Running.ToArray())
            {
                if (c.m_done || c.m_wait != Coroutine.Wait.Coroutine || c.m_waitOn != done) continue;
                c.Advance();
                if (c.m_done) Finished(c);
            }
        }
    }
}
