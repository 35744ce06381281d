// Stand-in for Unity's Component, Behaviour and MonoBehaviour: forwards to the GameObject, enabled with OnEnable/OnDisable, coroutines and Invoke.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_gameObject;
        internal bool m_awoken;
        internal bool m_enabledCalled;
        internal bool m_started;

        public GameObject gameObject { get { return m_gameObject; } }
        public Transform transform { get { return m_gameObject?.transform; } }

        public string tag { get { return m_gameObject.tag; } set { m_gameObject.tag = value; } }
        public bool CompareTag(string tag) { return m_gameObject.tag == tag; }

        internal virtual bool IsEnabledSelf { get { return true; } }
        internal bool IsRunning { get { return !m_destroyed && IsEnabledSelf && m_gameObject.activeInHierarchy; } }

        public Component GetComponent(Type type) { return m_gameObject.GetComponent(type); }
        public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
        public Component[] GetComponents(Type type) { return m_gameObject.GetComponents(type); }
        public T[] GetComponents<T>() { return m_gameObject.GetComponents<T>(); }
        public void GetComponents<T>(List<T> results) { m_gameObject.GetComponents(results); }
        public Component GetComponentInChildren(Type t, bool includeInactive = false) { return m_gameObject.GetComponentInChildren(t, includeInactive); }
        public T GetComponentInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentInChildren<T>(includeInactive); }
        public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(false); }
        public Component[] GetComponentsInChildren(Type t, bool includeInactive = false) { return m_gameObject.GetComponentsInChildren(t, includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentsInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>() { return m_gameObject.GetComponentsInChildren<T>(false); }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) { m_gameObject.GetComponentsInChildren(includeInactive, result); }
        public void GetComponentsInChildren<T>(List<T> results) { m_gameObject.GetComponentsInChildren(false, results); }
        public Component GetComponentInParent(Type t) { return m_gameObject.GetComponentInParent(t); }
        public T GetComponentInParent<T>() { return m_gameObject.GetComponentInParent<T>(); }
        public Component[] GetComponentsInParent(Type t, bool includeInactive = false) { return m_gameObject.GetComponentsInParent(t, includeInactive); }
        public T[] GetComponentsInParent<T>(bool includeInactive) { return m_gameObject.GetComponentsInParent<T>(includeInactive); }
        public T[] GetComponentsInParent<T>() { return m_gameObject.GetComponentsInParent<T>(false); }

        public void SendMessage(string methodName) { m_gameObject.SendMessage(methodName); }
        public void SendMessage(string methodName, object value) { m_gameObject.SendMessage(methodName, value); }
        public void SendMessage(string methodName, SendMessageOptions options) { m_gameObject.SendMessage(methodName, options); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { m_gameObject.SendMessage(methodName, value, options); }
        public void BroadcastMessage(string methodName) { m_gameObject.BroadcastMessage(methodName); }
        public void BroadcastMessage(string methodName, object parameter) { m_gameObject.BroadcastMessage(methodName, parameter); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { m_gameObject.BroadcastMessage(methodName, options); }
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { m_gameObject.BroadcastMessage(methodName, parameter, options); }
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

        public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null, false); }
        public Coroutine StartCoroutine(string methodName, object value) { return StartCoroutine(methodName, value, true); }

        Coroutine StartCoroutine(string methodName, object value, bool hasArg)
        {
            if (m_destroyed || !gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            var m = Messages.Pick(GetType(), methodName, value, hasArg);
            if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
            object result;
            try { result = m.Invoke(this, m.GetParameters().Length == 1 ? new[] { value } : null); }
            catch (System.Reflection.TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
            return result is IEnumerator routine ? Coroutines.Start(this, routine, methodName) : null;
        }

        public void StopCoroutine(Coroutine routine) { Coroutines.Stop(this, c => c == routine); }
        public void StopCoroutine(IEnumerator routine) { Coroutines.Stop(this, c => c.m_routine == routine); }
        public void StopCoroutine(string methodName) { Coroutines.Stop(this, c => c.m_methodName == methodName); }
        public void StopAllCoroutines() { Coroutines.StopAll(this); }

        // ---- Invoke ----
        public void Invoke(string methodName, float time) { Invokes.Add(this, methodName, time, -1f); }
        public void InvokeRepeating(string methodName, float time, float repeatRate) { Invokes.Add(this, methodName, time, repeatRate); }
        public void CancelInvoke() { Invokes.CancelAll(this); }
        public void CancelInvoke(string methodName) { Invokes.Cancel(this, methodName); }
        public bool IsInvoking() { return Invokes.IsInvoking(this, null); }
        public bool IsInvoking(string methodName) { return Invokes.IsInvoking(this, methodName); }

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
        internal static bool IsInvoking(MonoBehaviour owner, string method) { return Entries.Exists(e => e.Owner == (object)owner && (method == null || e.Method == method)); }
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
