// Stand-in for Unity: JsonUtility, with Unity's rules: public fields and [SerializeField] non-public
// fields of [Serializable] types; lists, arrays, nested serializable classes; enums as numbers;
// a null string is written as "", a null list as [] and a null nested class as a fresh one.
// Reading creates the object so its field initialisers run and overwrites only the keys present.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static T FromJson<T>(string json) => (T)FromJson(json, typeof(T));
        /// <summary>
        /// No type check happens here. Unity's FromJson throws for types derived from
        /// UnityEngine.Object, such as MonoBehaviour, which need FromJsonOverwrite instead.
        /// </summary>
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            using var doc = JsonDocument.Parse(json);
            return Read(type, doc.RootElement, null);
        }

        /// <summary>
        /// Only the overload with prettyPrint exists in this stub. Unity's JsonUtility also has
        /// ToJson(object), which writes compact output.
        /// </summary>
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var sb = new StringBuilder();
            Write(sb, obj, obj.GetType(), prettyPrint ? 0 : -1);
            return sb.ToString();
        }

        static IEnumerable<FieldInfo> Fields(Type t)
        {
            var chain = new List<Type>();
            for (var b = t; b != null && b != typeof(object) && b != typeof(ValueType); b = b.BaseType) chain.Insert(0, b);
            return chain.SelectMany(b => b.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(f => !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute)) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && Supported(f.FieldType));
        }

        static Type Element(Type t) => t.IsArray ? t.GetElementType()
            : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

        /// <summary>
        /// A field whose type derives from UnityEngine.Object is skipped here, since that class is
        /// not marked Serializable. Unity's JsonUtility writes such references by instance ID
        /// instead.
        /// </summary>
        static bool Supported(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
            var e = Element(t);
            if (e != null) return Element(e) == null && Supported(e);
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsGenericType;
        }

        static object Read(Type t, JsonElement e, object old)
        {
            var k = e.ValueKind;
            if (t == typeof(string)) return k == JsonValueKind.String ? e.GetString() : old;
            if (t == typeof(bool)) return k == JsonValueKind.True || k == JsonValueKind.False ? e.GetBoolean() : old;
            if (t.IsEnum) return k == JsonValueKind.Number ? Enum.ToObject(t, e.GetInt64()) : old;
            if (t.IsPrimitive)
            {
                if (k != JsonValueKind.Number) return old;
                if (t == typeof(float) || t == typeof(double)) return Convert.ChangeType(e.GetDouble(), t, CultureInfo.InvariantCulture);
                return e.TryGetInt64(out long l) ? Convert.ChangeType(l, t, CultureInfo.InvariantCulture) : Convert.ChangeType(Math.Round(e.GetDouble()), t, CultureInfo.InvariantCulture);
            }
            var et = Element(t);
            if (et != null)
            {
                if (k != JsonValueKind.Array) return old;
                var items = e.EnumerateArray().Select(x => Read(et, x, et.IsValueType ? Activator.CreateInstance(et) : null)).ToList();
                IList list = t.IsArray ? Array.CreateInstance(et, items.Count) : (IList)Activator.CreateInstance(t);
                for (int i = 0; i < items.Count; i++) { if (t.IsArray) list[i] = items[i]; else list.Add(items[i]); }
                return list;
            }
            if (k != JsonValueKind.Object) return old;
            object o = old ?? Activator.CreateInstance(t, true);
            foreach (var f in Fields(t))
                if (e.TryGetProperty(f.Name, out var v)) f.SetValue(o, Read(f.FieldType, v, f.GetValue(o)));
            return o;
        }

        // indent < 0: compact; otherwise the current depth, each level indented by 4 spaces.
        static void Write(StringBuilder sb, object v, Type t, int indent)
        {
            if (t == typeof(string)) { Str(sb, (string)v ?? ""); return; }
            if (t == typeof(bool)) { sb.Append((bool)v ? "true" : "false"); return; }
            if (t.IsEnum) { sb.Append(Convert.ToInt64(v, CultureInfo.InvariantCulture)); return; }
            if (t == typeof(float) || t == typeof(double))
            {
                string s = t == typeof(float) ? ((float)v).ToString("R", CultureInfo.InvariantCulture) : ((double)v).ToString("R", CultureInfo.InvariantCulture);
                sb.Append(s.IndexOfAny(new[] { '.', 'E', 'N', 'I' }) < 0 ? s + ".0" : s);
                return;
            }
            if (t.IsPrimitive) { sb.Append(Convert.ToString(v, CultureInfo.InvariantCulture)); return; }
            bool pretty = indent >= 0;
            var et = Element(t);
            if (et != null)
            {
                var items = v == null ? new List<object>() : ((IEnumerable)v).Cast<object>().ToList();
                if (items.Count == 0) { sb.Append("[]"); return; }
                sb.Append('[');
                for (int i = 0; i < items.Count; i++)
                {
                    if (i > 0) sb.Append(',');
                    if (pretty) Line(sb, indent + 1);
                    Write(sb, items[i], et, pretty ? indent + 1 : -1);
                }
                if (pretty) Line(sb, indent);
                sb.Append(']');
                return;
            }
            // A null nested class becomes a fresh instance at every depth, with no limit here.
            // Unity stops nesting after ten levels.
            v ??= Activator.CreateInstance(t, true);
            sb.Append('{');
            bool first = true;
            foreach (var f in Fields(t))
            {
                if (!first) sb.Append(',');
                first = false;
                if (pretty) Line(sb, indent + 1);
                Str(sb, f.Name);
                sb.Append(pretty ? ": " : ":");
                Write(sb, f.GetValue(v), f.FieldType, pretty ? indent + 1 : -1);
            }
            if (pretty) Line(sb, indent);
            sb.Append('}');
        }

        static void Line(StringBuilder sb, int indent) => sb.Append('\n').Append(' ', indent * 4);

        static void Str(StringBuilder sb, string s)
        {
            sb.Append('"');
            foreach (char c in s)
            {
                switch (c)
                {
                    case '"': sb.Append("\\\""); break;
                    case '\\': sb.Append("\\\\"); break;
                    case '\n': sb.Append("\\n"); break;
                    case '\r': sb.Append("\\r"); break;
                    case '\t': sb.Append("\\t"); break;
                    default: if (c < 0x20) sb.Append("\\u").Append(((int)c).ToString("x4")); else sb.Append(c); break;
                }
            }
            sb.Append('"');
        }
    }
}
