// Stand-in for Unity's PlayerPrefs: int/float/string values by key, kept in a JSON file in Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> _values;

        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

        static Dictionary<string, object> Values
        {
            get
            {
                if (_values != null) return _values;
                _values = new Dictionary<string, object>();
                if (!File.Exists(FilePath)) return _values;
                using (var doc = JsonDocument.Parse(File.ReadAllText(FilePath)))
                    foreach (var p in doc.RootElement.EnumerateObject())
                    {
                        var v = p.Value;
                        string kind = v.GetProperty("t").GetString();
                        _values[p.Name] = kind == "i" ? v.GetProperty("v").GetInt32()
                            : kind == "f" ? v.GetProperty("v").GetSingle()
                            : (object)v.GetProperty("v").GetString();
                    }
                return _values;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) { return Values.TryGetValue(key, out var v) && v is int i ? i : defaultValue; }
        public static string GetString(string key, string defaultValue = "") { return Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue; }

        /// <summary>
        /// Each set writes the whole file to disk at once, unlike Unity, which keeps changes in
        /// memory until Save is called or the application quits normally.
        /// </summary>
        public static void SetInt(string key, int value) { Values[key] = value; Save(); }
        public static void SetString(string key, string value) { Values[key] = value; Save(); }

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            using (var stream = File.Create(FilePath))
            using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = true }))
            {
                w.WriteStartObject();
                foreach (var kv in Values)
                {
                    w.WriteStartObject(kv.Key);
                    switch (kv.Value)
                    {
                        case int i: w.WriteString("t", "i"); w.WriteNumber("v", i); break;
                        case float f: w.WriteString("t", "f"); w.WriteNumber("v", f); break;
                        default: w.WriteString("t", "s"); w.WriteString("v", (string)kv.Value); break;
                    }
                    w.WriteEndObject();
                }
                w.WriteEndObject();
            }
        }

        /// <summary>Forgets the values in memory; they are read again from the file.</summary>
        internal static void Reset() { _values = null; }
    }
}
