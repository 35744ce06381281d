// Stand-in for Unity's UnityEvent and UnityAction: plain lists of listeners (the persistent calls a scene wires, then those added at run time) invoked in order.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        // The persistent calls and the listeners added at run time; not [Serializable], so a copied object starts
        // without them (in Unity the persistent calls are copied, re-pointed to the copy's objects).
        private sealed class CallList
        {
            internal readonly List<Delegate> Persistent = new List<Delegate>();
            internal readonly List<Delegate> Calls = new List<Delegate>();
        }

        private readonly CallList m_Calls = new CallList();

        protected void Add(Delegate call) { if (call != null) m_Calls.Calls.Add(call); }

        protected void AddPersistent(Delegate call) { m_Calls.Persistent.Add(call); }

        protected void Remove(Delegate call) { m_Calls.Calls.Remove(call); }

        // The persistent calls stay, as in Unity.
        public void RemoveAllListeners() { m_Calls.Calls.Clear(); }

        // A copy, so listeners may add or remove listeners while being invoked.
        protected Delegate[] Snapshot() { return m_Calls.Persistent.Concat(m_Calls.Calls).ToArray(); }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
        /// <summary>Stand-in only: a call wired in the scene (UnityEditor.Events.UnityEventTools.AddPersistentListener in Unity).</summary>
        public void AddPersistentListener(UnityAction call) { AddPersistent(call); }
        public void Invoke()
        {
            foreach (var call in Snapshot()) ((UnityAction)call)();
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { Add(call); }
        public void Invoke(T0 arg0)
        {
            foreach (var call in Snapshot()) ((UnityAction<T0>)call)(arg0);
        }
    }

    [Serializable]
    public abstract class UnityEvent<T0, T1> : UnityEventBase
    {
    }
}
