// Stand-in for Unity's Component, Behaviour and MonoBehaviour: forwards to the GameObject, enabled with OnEnable/OnDisable, coroutines and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Lookups and SendMessage on a component go straight to its GameObject. Only part of Unity's
    /// MonoBehaviour API is here: there is no InvokeRepeating, IsInvoking, parameterless
    /// CancelInvoke, or string-named StartCoroutine or StopCoroutine. This holds even though the
    /// Invokes queue below keeps a repeat rate and a cancel-all.
    /// </summary>
    public class Component : Object
    {
        internal GameObject m_gameObject;
        internal bool m_awoken;
        internal bool m_enabledCalled;
        internal bool m_started;

        public GameObject gameObject { get { return m_gameObject; } }
        public Transform transform { get { return m_gameObject?.transform; } }

        public bool CompareTag(string tag) { return m_gameObject.tag == tag; }

        internal virtual bool IsEnabledSelf { get { return true; } }
        internal bool IsRunning { get { return !m_destroyed && IsEnabledSelf && m_gameObject.activeInHierarchy; } }

        public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
        public T[] GetComponents<T>() { return m_gameObject.GetComponents<T>(); }
        public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentsInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return m_gameObject.GetComponentsInChildren<T>(false); }
        public T GetComponentInParent<T>() { return m_gameObject.GetComponentInParent<T>(); }

        public void SendMessage(string methodName) { m_gameObject.SendMessage(methodName); }
    }

    public class Behaviour : Component
    {
        bool _enabled = true;

        internal override bool IsEnabledSelf { get { return _enabled; } }

        internal void SetEnabledSilently(bool value) { _enabled = value; }

        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value) return;
                _enabled = value;
                if (m_destroyed || m_gameObject == null || !m_gameObject.activeInHierarchy || !m_awoken) return;
                if (value && !m_enabledCalled) { m_enabledCalled = true; Messages.Send(this, "OnEnable"); }
                else if (!value && m_enabledCalled) { m_enabledCalled = false; Messages.Send(this, "OnDisable"); }
            }
        }

        public bool isActiveAndEnabled { get { return !m_destroyed && m_gameObject != null && _enabled && m_gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour
    {
        // ---- Coroutines ----
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null) return null;
            if (m_destroyed || !gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine, null);
        }

        public void StopCoroutine(Coroutine routine) { Coroutines.Stop(this, c => c == routine); }
        public void StopAllCoroutines() { Coroutines.StopAll(this); }

        // ---- Invoke ----
        public void Invoke(string methodName, float time) { Invokes.Add(this, methodName, time, -1f); }
        public void CancelInvoke(string methodName) { Invokes.Cancel(this, methodName); }

        public static void print(object message) { Debug.Log(message); }
    }

    /// <summary>Pending Invoke/InvokeRepeating calls, run each frame after Update on scaled time.</summary>
    internal static class Invokes
    {
        sealed class Entry { public MonoBehaviour Owner; public string Method; public float Due; public float Rate; }

        static readonly List<Entry> Entries = new List<Entry>();

        internal static void Add(MonoBehaviour owner, string method, float time, float rate)
        {
            Entries.Add(new Entry { Owner = owner, Method = method, Due = Time.time + time, Rate = rate });
        }

        internal static void Cancel(MonoBehaviour owner, string method) { Entries.RemoveAll(e => e.Owner == (object)owner && e.Method == method); }
        internal static void CancelAll(MonoBehaviour owner) { Entries.RemoveAll(e => e.Owner == (object)owner); }
        internal static void Clear() { Entries.Clear(); }

        internal static void Run()
        {
            if (Entries.Count == 0) return;
            foreach (var e in Entries.ToArray())
            {
                if (!Entries.Contains(e) || Time.time < e.Due) continue;
                if (e.Owner.m_destroyed) { Entries.Remove(e); continue; }
                if (e.Rate > 0f) e.Due += e.Rate; else Entries.Remove(e);
                var m = Messages.Pick(e.Owner.GetType(), e.Method, null, false);
                if (m == null) { Debug.LogError("Trying to Invoke method: " + e.Owner.GetType().Name + "." + e.Method + " couldn't be called."); continue; }
                Messages.Call(e.Owner, m, null);
            }
        }
    }
}
