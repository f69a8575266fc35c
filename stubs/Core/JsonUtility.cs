// Stand-in for Unity (stubs/): JsonUtility, JSON of [Serializable] classes' public and [SerializeField] fields
// (nested classes, lists, arrays; enums as ints; engine objects as {"instanceID":n}).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            // A top-level string, number, list or array is written as that JSON value here;
            // Unity's JsonUtility takes only plain classes and structs (or MonoBehaviour and
            // ScriptableObject) at the top level.
            JsonNode node = Write(obj, obj.GetType(), 0);
            return node.ToJsonString(new JsonSerializerOptions
            {
                WriteIndented = prettyPrint,
                IndentSize = 4,
                Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
            });
        }

        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            object target = New(type);
            Fill(target, JsonNode.Parse(json) as JsonObject);
            return target;
        }

        static object New(Type t)
        {
            if (t.IsValueType) return Activator.CreateInstance(t);
            try { return Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(t); }
        }

        static JsonNode Write(object v, Type declared, int depth)
        {
            Type t = v?.GetType() ?? declared;
            if (t == typeof(string)) return JsonValue.Create((string)v ?? "");
            if (t.IsEnum) return JsonValue.Create(Convert.ToInt64(v, CultureInfo.InvariantCulture));
            if (t == typeof(bool)) return JsonValue.Create((bool)v);
            if (t == typeof(float)) return JsonValue.Create((float)v);
            if (t == typeof(double)) return JsonValue.Create((double)v);
            if (t.IsPrimitive) return JsonValue.Create(Convert.ToDecimal(v, CultureInfo.InvariantCulture));
            if (typeof(Object).IsAssignableFrom(t))
                return new JsonObject { ["instanceID"] = v is Object o && o ? o.GetInstanceID() : 0 };
            // Elements are written by recursion, so a list or array of lists or arrays comes out
            // as nested JSON arrays; Unity's serializer skips nested containers like these.
            if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
            {
                Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                JsonArray arr = new JsonArray();
                if (v != null) foreach (object item in (IEnumerable)v) arr.Add(Write(item, et, depth + 1));
                return arr;
            }
            JsonObject obj = new JsonObject();
            if (depth > 10) return obj;
            if (v == null) v = New(t);
            foreach (FieldInfo f in Cloner.SerializedFields(t))
                obj[f.Name] = Write(f.GetValue(v), f.FieldType, depth + 1);
            return obj;
        }

        static void Fill(object target, JsonObject json)
        {
            if (json == null) return;
            foreach (FieldInfo f in Cloner.SerializedFields(target.GetType()))
                if (json.TryGetPropertyValue(f.Name, out JsonNode node))
                    f.SetValue(target, Read(node, f.FieldType, f.GetValue(target)));
        }

        static object Read(JsonNode node, Type t, object current)
        {
            if (t == typeof(string)) return node == null ? null : node.GetValueKind() == JsonValueKind.String ? node.GetValue<string>() : node.ToJsonString();
            if (node == null) return current;
            if (t.IsEnum) return Enum.ToObject(t, node.GetValue<long>());
            if (t == typeof(bool)) return node.GetValue<bool>();
            if (t.IsPrimitive) return Convert.ChangeType(node.GetValue<double>(), t, CultureInfo.InvariantCulture);
            if (typeof(Object).IsAssignableFrom(t)) return current;
            if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
            {
                Type et = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                List<object> items = new List<object>();
                if (node is JsonArray arr) foreach (JsonNode n in arr) items.Add(Read(n, et, et.IsValueType ? Activator.CreateInstance(et) : null));
                if (t.IsArray)
                {
                    Array a = Array.CreateInstance(et, items.Count);
                    for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i);
                    return a;
                }
                IList list = (IList)Activator.CreateInstance(t);
                foreach (object item in items) list.Add(item);
                return list;
            }
            object obj = current ?? New(t);
            Fill(obj, node as JsonObject);
            return obj;
        }
    }
}
