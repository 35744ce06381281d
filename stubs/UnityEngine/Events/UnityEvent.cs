// Stand-in for Unity's UnityEvent and UnityAction: a plain list of listeners invoked in order.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase
    {
        // The listeners added at run time; not [Serializable], so a copied object starts without them, as in Unity.
        private sealed class CallList
        {
            internal readonly List<Delegate> Calls = new List<Delegate>();
        }

        private readonly CallList m_Calls = new CallList();

        protected void Add(Delegate call) { if (call != null) m_Calls.Calls.Add(call); }

        protected void Remove(Delegate call) { m_Calls.Calls.Remove(call); }

        public void RemoveAllListeners() { m_Calls.Calls.Clear(); }

        // A copy, so listeners may add or remove listeners while being invoked.
        protected Delegate[] Snapshot() { return m_Calls.Calls.ToArray(); }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { Add(call); }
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
