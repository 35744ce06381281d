// Stand-in for Unity's Object: name, destroyed-is-null, Instantiate (cloning), Destroy, DontDestroyOnLoad, FindObjectOfType(s).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Object
    {
        internal string m_name;
        internal bool m_destroyed;
        int _instanceId;

        public string name
        {
            get { return this is Component c && c.m_gameObject != null ? c.m_gameObject.m_name : m_name; }
            set { if (this is Component c && c.m_gameObject != null) c.m_gameObject.m_name = value; else m_name = value; }
        }

        public int GetInstanceID()
        {
            if (_instanceId == 0) _instanceId = World.NextId();
            return _instanceId;
        }

        public override string ToString() { return name + " (" + GetType().FullName + ")"; }

        static bool IsNull(Object o) { return (object)o == null || o.m_destroyed; }

        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) { return !(a == b); }

        public static implicit operator bool(Object o) { return !IsNull(o); }

        public static T Instantiate<T>(T original) where T : Object { return (T)Cloner.Clone(original, null, false, null, null); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Cloner.Clone(original, parent, false, null, null); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Cloner.Clone(original, null, true, position, rotation); }
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object { return (T)Cloner.Clone(original, parent, true, position, rotation); }

        // ---- Destroy ----
        /// <summary>Destroys at the end of the frame (or t seconds later).</summary>
        public static void Destroy(Object obj, float t = 0f)
        {
            if (IsNull(obj)) return;
            World.DestroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }

        /// <summary>
        /// allowDestroyingAssets is ignored in this stub. Unity refuses to destroy an asset unless
        /// it is true, and logs an error instead.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets = false) { DestroyNow(obj); }

        internal static void DestroyNow(Object obj)
        {
            if (IsNull(obj)) return;
            if (obj is GameObject go) DestroyGameObject(go);
            else if (obj is Component c) DestroyComponent(c);
            else obj.m_destroyed = true;
        }

        static void DestroyGameObject(GameObject go)
        {
            if (go.activeInHierarchy) World.Deactivate(go);
            var t = go.transform;
            if (t.m_parent != null) { t.m_parent.m_children.Remove(t); t.m_parent = null; }
            DestroyTree(go);
        }

        static void DestroyTree(GameObject go)
        {
            foreach (var c in go.m_components.ToArray())
            {
                if (c.m_destroyed) continue;
                if (c.m_awoken) Messages.Send(c, "OnDestroy");
                Forget(c);
            }
            foreach (var child in go.transform.m_children.ToArray()) DestroyTree(child.gameObject);
            go.m_destroyed = true;
            World.Remove(go);
        }

        static void DestroyComponent(Component c)
        {
            if (c is Transform) { Debug.LogError("Can't destroy Transform component of '" + c.name + "'."); return; }
            if (c.m_enabledCalled) { c.m_enabledCalled = false; Messages.Send(c, "OnDisable"); }
            if (c.m_awoken) Messages.Send(c, "OnDestroy");
            Forget(c);
            c.m_gameObject.m_components.Remove(c);
        }

        static void Forget(Component c)
        {
            c.m_destroyed = true;
            if (c is MonoBehaviour mb) { Coroutines.StopAll(mb); Invokes.CancelAll(mb); }
            World.Remove(c);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            var go = target as GameObject ?? (target as Component)?.gameObject;
            // The flag goes on the root of whatever hierarchy holds the target, even when the
            // target is a child. Unity applies DontDestroyOnLoad only to root GameObjects or
            // components on them, and only warns for others.
            if (go != null) go.transform.root.gameObject.m_dontDestroyOnLoad = true;
        }

        // ---- Find ----
        public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }

        public static Object FindObjectOfType(Type type)
        {
            foreach (var o in Live(type, false)) return o;
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var list = new List<T>();
            foreach (var o in Live(typeof(T), false)) list.Add((T)o);
            return list.ToArray();
        }

        /// <summary>As in Unity, the array's element type is the type asked for, so callers may cast it (as Gate[]).</summary>
        public static Object[] FindObjectsOfType(Type type)
        {
            var list = new List<Object>();
            foreach (var o in Live(type, false)) list.Add(o);
            var found = (Object[])Array.CreateInstance(type, list.Count);
            list.CopyTo(found);
            return found;
        }

        /// <summary>The scene's GameObjects or components of that type, in creation order (active ones unless includeInactive).</summary>
        internal static IEnumerable<Object> Live(Type type, bool includeInactive)
        {
            if (type.IsAssignableFrom(typeof(GameObject)))
                foreach (var go in World.Objects.ToArray())
                    if (!go.m_destroyed && (includeInactive || go.activeInHierarchy)) yield return go;
            if (typeof(GameObject) == type) yield break;
            foreach (var c in World.Components.ToArray())
                if (!c.m_destroyed && type.IsInstanceOfType(c) && (includeInactive || c.m_gameObject.activeInHierarchy)) yield return c;
        }
    }
}
