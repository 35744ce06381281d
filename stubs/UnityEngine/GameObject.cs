// Stand-in for Unity's GameObject: components, activation (Awake/OnEnable/OnDisable), tag, layer, GetComponent(s), SendMessage.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_activeSelf = true;
        internal bool m_dontDestroyOnLoad;
        internal bool m_isAsset;
        Transform _transform;

        /// <summary>
        /// Any int is kept, unlike Unity, which rejects a layer outside 0 to 31 with an error.
        /// </summary>
        public int layer { get; set; }
        /// <summary>
        /// Any string is accepted, unlike Unity, which throws when the tag is not defined in the
        /// project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(typeof(Transform), name) { }

        public GameObject(string name, params Type[] components) : this(typeof(Transform), name)
        {
            foreach (var t in components) AddComponent(t);
        }

        internal GameObject(Type transformType, string name)
        {
            m_name = name;
            _transform = (Transform)Activator.CreateInstance(transformType, true);
            Attach(_transform);
            World.Add(this);
        }

        void Attach(Component c)
        {
            c.m_gameObject = this;
            m_components.Add(c);
            World.Add(c);
        }

        public Transform transform { get { return _transform; } }
        public GameObject gameObject { get { return this; } }

        public bool activeSelf { get { return m_activeSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                if (!m_activeSelf || m_isAsset || m_destroyed) return false;
                var p = _transform.m_parent;
                return p == null || p.m_gameObject.activeInHierarchy;
            }
        }

        public void SetActive(bool value)
        {
            if (m_activeSelf == value) return;
            bool was = activeInHierarchy;
            m_activeSelf = value;
            bool now = activeInHierarchy;
            if (was == now) return;
            if (now) World.Activate(this); else World.Deactivate(this);
        }

        // ---- AddComponent ----
        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

        /// <summary>
        /// No DisallowMultipleComponent check is made, so a second instance of such a type is
        /// added, unlike Unity, which refuses it and returns null.
        /// </summary>
        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var t in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (t != null && !t.IsAbstract && GetComponent(t) == null) AddComponent(t);

            if (typeof(Transform).IsAssignableFrom(componentType))
            {
                if (componentType.IsInstanceOfType(_transform)) return _transform;
                ReplaceTransform(componentType);
                return _transform;
            }

            var c = (Component)Activator.CreateInstance(componentType, true);
            Attach(c);
            if (activeInHierarchy)
            {
                c.m_awoken = true;
                Messages.Send(c, "Awake");
                if (!c.m_destroyed && activeInHierarchy && c.IsEnabledSelf && !c.m_enabledCalled)
                {
                    c.m_enabledCalled = true;
                    Messages.Send(c, "OnEnable");
                }
            }
            return c;
        }

        /// <summary>Adding a RectTransform turns the Transform into one, as in Unity.</summary>
        void ReplaceTransform(Type type)
        {
            var old = _transform;
            var t = (Transform)Activator.CreateInstance(type, true);
            t.m_gameObject = this;
            t.m_localPosition = old.m_localPosition;
            t.m_localRotation = old.m_localRotation;
            t.m_localScale = old.m_localScale;
            t.m_parent = old.m_parent;
            if (t.m_parent != null) t.m_parent.m_children[t.m_parent.m_children.IndexOf(old)] = t;
            foreach (var child in old.m_children) { child.m_parent = t; t.m_children.Add(child); }
            t.m_awoken = old.m_awoken;
            m_components[m_components.IndexOf(old)] = t;
            World.Remove(old);
            World.Add(t);
            old.m_destroyed = true;
            _transform = t;
        }

        // ---- GetComponent ----
        public Component GetComponent(Type type)
        {
            foreach (var c in m_components) if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

        public T[] GetComponents<T>()
        {
            var list = new List<T>();
            GetComponents(list);
            return list.ToArray();
        }

        public void GetComponents<T>(List<T> results)
        {
            results.Clear();
            foreach (var c in m_components) if (!c.m_destroyed && c is T t) results.Add(t);
        }

        public Component GetComponentInChildren(Type type, bool includeInactive = false)
        {
            if (includeInactive || activeInHierarchy)
            {
                var c = GetComponent(type);
                if (c != null) return c;
            }
            foreach (var child in _transform.m_children)
            {
                var c = child.m_gameObject.GetComponentInChildren(type, includeInactive);
                if (c != null) return c;
            }
            return null;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
        public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }

        public Component[] GetComponentsInChildren(Type type, bool includeInactive = false)
        {
            var list = new List<Component>();
            CollectInChildren(type, includeInactive, list);
            return list.ToArray();
        }

        void CollectInChildren(Type type, bool includeInactive, List<Component> list)
        {
            if (!includeInactive && !activeInHierarchy) return;
            foreach (var c in m_components) if (!c.m_destroyed && type.IsInstanceOfType(c)) list.Add(c);
            foreach (var child in _transform.m_children) child.m_gameObject.CollectInChildren(type, includeInactive, list);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            GetComponentsInChildren(includeInactive, list);
            return list.ToArray();
        }

        public T[] GetComponentsInChildren<T>() { return GetComponentsInChildren<T>(false); }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            foreach (var c in GetComponentsInChildren(typeof(T), includeInactive)) results.Add((T)(object)c);
        }

        public Component GetComponentInParent(Type type, bool includeInactive = false)
        {
            for (var t = _transform; t != null; t = t.m_parent)
            {
                if (!includeInactive && !t.m_gameObject.activeInHierarchy) continue;
                var c = t.m_gameObject.GetComponent(type);
                if (c != null) return c;
            }
            return null;
        }

        public T GetComponentInParent<T>(bool includeInactive = false) { return (T)(object)GetComponentInParent(typeof(T), includeInactive); }
        public T GetComponentInParent<T>() { return GetComponentInParent<T>(false); }

        // ---- Messages ----
        public void SendMessage(string methodName) { Send(methodName, null, false, SendMessageOptions.RequireReceiver); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { Send(methodName, value, true, options); }

        void Send(string methodName, object value, bool hasArg, SendMessageOptions options)
        {
            if (!Deliver(methodName, value, hasArg) && options == SendMessageOptions.RequireReceiver) NoReceiver(methodName);
        }

        /// <summary>Calls the method on every MonoBehaviour of this (active) GameObject, enabled or not.</summary>
        bool Deliver(string methodName, object value, bool hasArg)
        {
            if (!activeInHierarchy) return false;
            bool any = false;
            foreach (var c in m_components.ToArray())
                if (c is MonoBehaviour && !c.m_destroyed) any |= Messages.Send(c, methodName, value, hasArg);
            return any;
        }

        void NoReceiver(string methodName) { Debug.LogError("SendMessage " + methodName + " has no receiver!"); }
    }
}
