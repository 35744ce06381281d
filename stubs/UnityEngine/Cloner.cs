// Stand-in for Unity's Instantiate: clones a GameObject with its children and components, copying fields and re-pointing references inside the clone.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    /// <summary>
    /// Clones a hierarchy in two passes. CreateTree builds every copy and maps each source object
    /// to it, and then CopyFields fills the copies. That way references to objects inside the tree
    /// point to their copies, while other references stay as they are.
    /// </summary>
    internal static class Cloner
    {
        static readonly Dictionary<Type, FieldInfo[]> FieldCache = new Dictionary<Type, FieldInfo[]>();
        static readonly object Keep = new object();

        /// <summary>The engine's own bookkeeping types; their fields are not copied as data.</summary>
        static bool IsCoreType(Type t)
        {
            return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour)
                || t == typeof(Transform) || t == typeof(GameObject) || t == typeof(ScriptableObject);
        }

        static FieldInfo[] Fields(Type type)
        {
            lock (FieldCache)
            {
                if (FieldCache.TryGetValue(type, out var found)) return found;
                var list = new List<FieldInfo>();
                // Gathers every instance field below the engine's own types, public or private,
                // marked for serialization or not. Unity's Instantiate copies only serialized
                // fields, so a private unmarked field of a clone gets its initializer value in
                // Unity but the source's value here.
                for (var t = type; t != null && t != typeof(object) && !IsCoreType(t); t = t.BaseType)
                    list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
                found = list.ToArray();
                FieldCache[type] = found;
                return found;
            }
        }

        internal static Object Clone(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            var sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo == null) return CloneAsset(original);

            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var rootClone = CreateTree(sourceGo, map);
            rootClone.m_name = sourceGo.m_name + "(Clone)";
            var memo = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            foreach (var pair in map)
                if (pair.Key is Component src) CopyFields(src, pair.Value, map, memo);

            var src0 = sourceGo.transform;
            var t = rootClone.transform;
            var worldPos = src0.position;
            var worldRot = src0.rotation;
            if (parent != null)
            {
                t.m_parent = parent;
                parent.m_children.Add(t);
            }
            if (position.HasValue) { t.position = position.Value; t.rotation = rotation.Value; }
            else if (parent == null || worldSpace) { t.position = worldPos; t.rotation = worldRot; }

            rootClone.m_activeSelf = sourceGo.m_activeSelf;
            if (rootClone.activeInHierarchy) World.Activate(rootClone);
            return (Object)map[original];
        }

        /// <summary>Builds the clone's GameObjects and components (inactive, unregistered messages), filling the source-to-clone map.</summary>
        static GameObject CreateTree(GameObject source, Dictionary<object, object> map)
        {
            var clone = new GameObject(source.transform.GetType(), source.m_name);
            clone.m_activeSelf = source.m_activeSelf;
            clone.layer = source.layer;
            clone.tag = source.tag;
            map[source] = clone;
            var st = source.transform;
            var ct = clone.transform;
            ct.m_localPosition = st.m_localPosition;
            ct.m_localRotation = st.m_localRotation;
            ct.m_localScale = st.m_localScale;
            map[st] = ct;
            clone.m_activeSelf = false;
            foreach (var c in source.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                var cc = (Component)Activator.CreateInstance(c.GetType(), true);
                cc.m_gameObject = clone;
                clone.m_components.Add(cc);
                World.Add(cc);
                if (c is Behaviour b) ((Behaviour)cc).SetEnabledSilently(b.enabled);
                map[c] = cc;
            }
            foreach (var child in st.m_children)
            {
                var childClone = CreateTree(child.m_gameObject, map);
                childClone.m_activeSelf = child.m_gameObject.m_activeSelf;
                childClone.transform.m_parent = ct;
                ct.m_children.Add(childClone.transform);
            }
            return clone;
        }

        /// <summary>A copy of a non-scene object (ScriptableObject, placeholder art ...).</summary>
        static Object CloneAsset(Object original)
        {
            var type = original.GetType();
            var clone = (Object)(type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(type, true) : RuntimeHelpers.GetUninitializedObject(type));
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance) { [original] = clone };
            CopyFields(original, clone, map, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
            clone.m_name = original.m_name + "(Clone)";
            return clone;
        }

        static void CopyFields(object source, object target, Dictionary<object, object> map, Dictionary<object, object> memo)
        {
            foreach (var f in Fields(source.GetType()))
            {
                var v = Remap(f.GetValue(source), map, memo);
                if (v != Keep) f.SetValue(target, v);
            }
        }

        /// <summary>The value for the clone: references into the cloned hierarchy re-pointed, arrays, lists and [Serializable] data copied; other references (dictionaries, delegates ...) keep the clone's own initial value.</summary>
        static object Remap(object v, Dictionary<object, object> map, Dictionary<object, object> memo)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            var t = v.GetType();
            if (t.IsPrimitive || t.IsEnum || t.IsValueType || v is string) return v;
            // The memo makes a list, array or [Serializable] object that is reached through
            // several fields be copied once and shared in the clone, as in the source. Unity's
            // serializer, without SerializeReference, gives each field its own copy.
            if (memo.TryGetValue(v, out var done)) return done;
            if (v is Array array)
            {
                var copy = Array.CreateInstance(t.GetElementType(), array.Length);
                memo[v] = copy;
                for (int i = 0; i < array.Length; i++)
                {
                    var item = Remap(array.GetValue(i), map, memo);
                    copy.SetValue(item == Keep ? array.GetValue(i) : item, i);
                }
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(t);
                memo[v] = copy;
                foreach (var item in (IList)v)
                {
                    var r = Remap(item, map, memo);
                    copy.Add(r == Keep ? item : r);
                }
                return copy;
            }
            if (t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && !(t.Namespace ?? "").StartsWith("System"))
            {
                var copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                    ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t);
                memo[v] = copy;
                CopyFields(v, copy, map, memo);
                return copy;
            }
            return Keep;
        }
    }
}
