// Stand-in for Unity's Resources, TextAsset and ScriptableObject: data files next to the program, prefabs the host registered (stand-in-only Register), art as blank named placeholders.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] _bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { _bytes = System.Text.Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { _bytes = bytes; }
        public string text { get { return System.Text.Encoding.UTF8.GetString(_bytes); } }
        public override string ToString() { return text; }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.m_name = "";
            Messages.Send(so, "Awake");
            Messages.Send(so, "OnEnable");
            return so;
        }
    }

    public static class Resources
    {
        static readonly Dictionary<string, GameObject> Prefabs = new Dictionary<string, GameObject>();
        static readonly Dictionary<(string, Type), Object> Loaded = new Dictionary<(string, Type), Object>();

        /// <summary>Stand-in-only: makes a GameObject the prefab asset at that path. It leaves the scene (no messages); Instantiate makes live active clones.</summary>
        public static void Register(string path, GameObject prefab)
        {
            Prefabs[path] = prefab;
            MakeAsset(prefab);
        }

        static void MakeAsset(GameObject go)
        {
            if (go.transform.m_parent != null) { go.transform.m_parent.m_children.Remove(go.transform); go.transform.m_parent = null; }
            go.m_isAsset = true;
            go.m_activeSelf = true;
            Forget(go);
        }

        static void Forget(GameObject go)
        {
            World.Remove(go);
            foreach (var c in go.m_components)
            {
                World.Remove(c);
                if (c is MonoBehaviour mb) { Coroutines.StopAll(mb); Invokes.CancelAll(mb); }
            }
            foreach (var child in go.transform.m_children) Forget(child.m_gameObject);
        }

        public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

        public static Object Load(string path, Type systemTypeInstance)
        {
            var type = systemTypeInstance;
            if (Prefabs.TryGetValue(path, out var prefab))
            {
                if (type.IsAssignableFrom(typeof(GameObject))) return prefab;
                if (typeof(Component).IsAssignableFrom(type)) return prefab.GetComponent(type);
            }
            if (Loaded.TryGetValue((path, type), out var cached)) return cached;
            Object result = null;
            string file = FindFile(path);
            if (file != null && (type.IsAssignableFrom(typeof(TextAsset))))
                result = new TextAsset(File.ReadAllBytes(file));
            else if (file != null && typeof(ScriptableObject).IsAssignableFrom(type) && !type.IsAbstract)
            {
                var so = ScriptableObject.CreateInstance(type);
                // Fields are read from the file as JSON text here; Unity loads a ScriptableObject
                // from its own serialized asset, not from JSON.
                JsonUtility.FromJsonOverwrite(File.ReadAllText(file), so);
                result = so;
            }
            else if (!type.IsAbstract && typeof(Object).IsAssignableFrom(type) && type != typeof(Object)
                     && !typeof(GameObject).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type)
                     && type != typeof(TextAsset) && !typeof(ScriptableObject).IsAssignableFrom(type))
                result = (Object)Activator.CreateInstance(type, true);
            // Any other concrete Object type, such as Sprite or Font, is made blank whether or not
            // a file exists at the path; Unity returns null when no asset is found there.
            if (result == null) return null;
            result.m_name = Path.GetFileName(path);
            Loaded[(path, type)] = result;
            return result;
        }

        /// <summary>The file Resources/&lt;path&gt;.&lt;any extension&gt; next to the running program, or null.</summary>
        static string FindFile(string path)
        {
            // Only a Resources folder next to the program is searched, and a file with any
            // extension matches; Unity makes TextAssets only from known text file types and .bytes
            // files.
            string full = Path.Combine(AppContext.BaseDirectory, "Resources", path);
            string dir = Path.GetDirectoryName(full);
            if (!Directory.Exists(dir)) return null;
            foreach (var f in Directory.GetFiles(dir, Path.GetFileName(full) + ".*"))
                if (Path.GetFileNameWithoutExtension(f) == Path.GetFileName(full)) return f;
            return null;
        }

        /// <summary>Every GameObject or component of that type, active or not, scene objects and registered prefabs alike.</summary>
        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            var list = new List<T>();
            foreach (var o in Object.Live(typeof(T), true)) list.Add((T)o);
            foreach (var prefab in Prefabs.Values)
            {
                if (typeof(T) == typeof(GameObject)) { list.Add((T)(Object)prefab); continue; }
                foreach (var c in prefab.GetComponentsInChildren(typeof(T), true)) list.Add((T)(Object)c);
            }
            return list.ToArray();
        }

        internal static void Reset()
        {
            Prefabs.Clear();
            Loaded.Clear();
        }
    }
}
