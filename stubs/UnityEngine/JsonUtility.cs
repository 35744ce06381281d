// Stand-in for Unity's JsonUtility: public and [SerializeField] fields of [Serializable] types, arrays and List<T>, enums as ints, nested serializable classes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    /// <summary>
    /// Turns objects into JSON and back by reflecting over a per-type cached field list. ToJson
    /// writes each field with depth-limited recursion. FromJson and FromJsonOverwrite parse a
    /// JsonDocument and set each field whose name appears in it.
    /// </summary>
    public static class JsonUtility
    {
        const int MaxDepth = 10;
        static readonly Dictionary<Type, FieldInfo[]> FieldCache = new Dictionary<Type, FieldInfo[]>();

        /// <summary>
        /// Unity also offers a one-argument ToJson(object) overload, which this stub lacks, so
        /// callers here must always pass prettyPrint.
        /// </summary>
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            using (var stream = new MemoryStream())
            {
                // Indented output from Utf8JsonWriter uses two-space indentation, whereas Unity's
                // pretty-printed JSON indents by four spaces.
                using (var w = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = prettyPrint, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                    WriteObject(w, obj, obj.GetType(), 0);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (typeof(Object).IsAssignableFrom(type)) throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            var target = Create(type);
            using (var doc = JsonDocument.Parse(json)) ReadObject(doc.RootElement, ref target, type);
            return target;
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json)) return;
            var target = objectToOverwrite;
            using (var doc = JsonDocument.Parse(json)) ReadObject(doc.RootElement, ref target, objectToOverwrite.GetType());
        }

        // ---- Which fields and types ----
        internal static FieldInfo[] SerializedFields(Type type)
        {
            lock (FieldCache)
            {
                if (FieldCache.TryGetValue(type, out var found)) return found;
                var chain = new List<Type>();
                for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) chain.Insert(0, t);
                var list = new List<FieldInfo>();
                foreach (var t in chain)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
                        if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) continue;
                        if (!IsSerializable(f.FieldType)) continue;
                        list.Add(f);
                    }
                found = list.ToArray();
                FieldCache[type] = found;
                return found;
            }
        }

        static Type ElementType(Type t)
        {
            if (t.IsArray && t.GetArrayRank() == 1) return t.GetElementType();
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return t.GetGenericArguments()[0];
            return null;
        }

        static bool IsSerializable(Type t)
        {
            var element = ElementType(t);
            if (element != null) return ElementType(element) == null && IsSerializable(element);
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsAbstract || t.IsInterface || typeof(Delegate).IsAssignableFrom(t) || t.IsPointer) return false;
            if (t.Assembly == typeof(JsonUtility).Assembly && t.IsValueType) return true;
            return t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System");
        }

        static object Create(Type t)
        {
            if (t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null)
                return t.IsValueType ? Activator.CreateInstance(t) : RuntimeHelpers.GetUninitializedObject(t);
            return Activator.CreateInstance(t, true);
        }

        // ---- Writing ----
        static void WriteObject(Utf8JsonWriter w, object obj, Type type, int depth)
        {
            w.WriteStartObject();
            foreach (var f in SerializedFields(type))
            {
                if (depth >= MaxDepth && !IsLeaf(f.FieldType)) continue;
                w.WritePropertyName(f.Name);
                WriteValue(w, f.GetValue(obj), f.FieldType, depth + 1);
            }
            w.WriteEndObject();
        }

        static bool IsLeaf(Type t) { return t.IsPrimitive || t.IsEnum || t == typeof(string); }

        static void WriteValue(Utf8JsonWriter w, object value, Type type, int depth)
        {
            if (type.IsEnum) { w.WriteNumberValue(Convert.ToInt64(value)); return; }
            switch (value)
            {
                case bool b: w.WriteBooleanValue(b); return;
                case float f: w.WriteNumberValue(f); return;
                case double d: w.WriteNumberValue(d); return;
                case char c: w.WriteNumberValue(c); return;
                case ulong ul: w.WriteNumberValue(ul); return;
            }
            if (type.IsPrimitive) { w.WriteNumberValue(Convert.ToInt64(value)); return; }
            if (type == typeof(string)) { w.WriteStringValue((string)value ?? ""); return; }
            if (typeof(Object).IsAssignableFrom(type))
            {
                w.WriteStartObject();
                w.WriteNumber("instanceID", value is Object o && o ? o.GetInstanceID() : 0);
                w.WriteEndObject();
                return;
            }
            var element = ElementType(type);
            if (element != null)
            {
                w.WriteStartArray();
                if (value != null) foreach (var item in (IEnumerable)value) WriteValue(w, item, element, depth);
                w.WriteEndArray();
                return;
            }
            WriteObject(w, value ?? Create(type), type, depth);
        }

        // ---- Reading ----
        static void ReadObject(JsonElement el, ref object target, Type type)
        {
            if (el.ValueKind != JsonValueKind.Object) return;
            foreach (var f in SerializedFields(type))
            {
                if (!el.TryGetProperty(f.Name, out var v)) continue;
                f.SetValue(target, ReadValue(v, f.FieldType, f.GetValue(target)));
            }
        }

        static object ReadValue(JsonElement v, Type type, object existing)
        {
            if (type.IsEnum)
                return v.ValueKind == JsonValueKind.String ? Enum.Parse(type, v.GetString()) : Enum.ToObject(type, v.GetInt64());
            if (type == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.ValueKind == JsonValueKind.Null ? null : v.GetRawText();
            if (type == typeof(bool)) return v.ValueKind == JsonValueKind.True || (v.ValueKind == JsonValueKind.Number && v.GetDouble() != 0);
            if (type == typeof(float)) return (float)v.GetDouble();
            if (type == typeof(double)) return v.GetDouble();
            if (type == typeof(long)) return v.GetInt64();
            if (type == typeof(ulong)) return v.GetUInt64();
            if (type.IsPrimitive) return Convert.ChangeType(v.TryGetInt64(out var l) ? l : (long)v.GetDouble(), type);
            // An asset file names the assets it references; here by their Resources path.
            if (typeof(Object).IsAssignableFrom(type)) return v.ValueKind == JsonValueKind.String ? Resources.Load(v.GetString(), type) : existing;
            var element = ElementType(type);
            if (element != null)
            {
                var items = new List<object>();
                if (v.ValueKind == JsonValueKind.Array)
                    foreach (var item in v.EnumerateArray()) items.Add(ReadValue(item, element, null));
                if (type.IsArray)
                {
                    var array = Array.CreateInstance(element, items.Count);
                    for (int i = 0; i < items.Count; i++) array.SetValue(items[i], i);
                    return array;
                }
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in items) list.Add(item);
                return list;
            }
            if (v.ValueKind != JsonValueKind.Object) return existing;
            var target = existing ?? Create(type);
            ReadObject(v, ref target, type);
            return target;
        }
    }
}
