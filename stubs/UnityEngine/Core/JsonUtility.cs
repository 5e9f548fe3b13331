// Stand-in for the Unity engine: JsonUtility (JSON of the fields the engine serializes).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    // The engine's rules: public fields and [SerializeField] private ones (not [NonSerialized], static or readonly),
    // base class fields first; arrays, List<T>, nested [Serializable] classes and structs; enums as numbers (names are
    // accepted when reading); a null string or plain class is written as "" or a default object. A field that refers to
    // an Object is read from a Resources path string and written as that path (or {"instanceID":n}).
    public static class JsonUtility
    {
        private const BindingFlags k_fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private const int k_maxDepth = 10;
        private static readonly Dictionary<Type, FieldInfo[]> s_fieldCache = new Dictionary<Type, FieldInfo[]>();

        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
            {
                return "";
            }
            Type type = obj.GetType();
            if (type.IsPrimitive || obj is string || type.IsArray || obj is IList)
            {
                return "{}";
            }
            using (MemoryStream stream = new MemoryStream())
            {
                using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = prettyPrint, Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                {
                    WriteObject(writer, obj, 0);
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        public static T FromJson<T>(string json)
        {
            return (T)FromJson(json, typeof(T));
        }

        public static object FromJson(string json, Type type)
        {
            if (typeof(Object).IsAssignableFrom(type))
            {
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            }
            // As in the engine, no text gives no object.
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            object instance = Instantiator.CreatePlain(type);
            using (JsonDocument document = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }))
            {
                return PopulateObject(instance, document.RootElement, 0);
            }
        }

        // ---- fields ----

        internal static FieldInfo[] SerializedFields(Type type)
        {
            lock (s_fieldCache)
            {
                if (s_fieldCache.TryGetValue(type, out FieldInfo[] cached))
                {
                    return cached;
                }
            }
            List<Type> chain = new List<Type>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType) && t != typeof(Object) && t != typeof(Component) && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                chain.Insert(0, t);
            }
            List<FieldInfo> fields = new List<FieldInfo>();
            foreach (Type t in chain)
            {
                foreach (FieldInfo field in t.GetFields(k_fields))
                {
                    if (Instantiator.IsSerializedField(field))
                    {
                        fields.Add(field);
                    }
                }
            }
            FieldInfo[] result = fields.ToArray();
            lock (s_fieldCache)
            {
                s_fieldCache[type] = result;
            }
            return result;
        }

        // ---- reading ----

        // Sets the serialized fields named in the JSON object; returns the object (a struct comes back boxed anew).
        internal static object PopulateObject(object target, JsonElement element, int depth)
        {
            if (element.ValueKind != JsonValueKind.Object || depth > k_maxDepth)
            {
                return target;
            }
            Type type = target.GetType();
            if (type == typeof(Rect) || type == typeof(Bounds))
            {
                return ReadSpecialStruct(type, element, target);
            }
            foreach (FieldInfo field in SerializedFields(type))
            {
                if (!element.TryGetProperty(field.Name, out JsonElement value))
                {
                    continue;
                }
                field.SetValue(target, ReadValue(value, field.FieldType, field.GetValue(target), depth + 1));
            }
            if (target is ISerializationCallbackReceiver)
            {
                ((ISerializationCallbackReceiver)target).OnAfterDeserialize();
            }
            return target;
        }

        internal static object ReadValue(JsonElement e, Type type, object existing, int depth)
        {
            if (e.ValueKind == JsonValueKind.Null || e.ValueKind == JsonValueKind.Undefined)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : (type == typeof(string) ? "" : null);
            }
            if (type == typeof(string))
            {
                return e.ValueKind == JsonValueKind.String ? e.GetString() : e.GetRawText();
            }
            if (type == typeof(bool))
            {
                if (e.ValueKind == JsonValueKind.True || e.ValueKind == JsonValueKind.False)
                {
                    return e.GetBoolean();
                }
                return e.ValueKind == JsonValueKind.Number ? e.GetDouble() != 0 : string.Equals(e.ToString(), "true", StringComparison.OrdinalIgnoreCase);
            }
            if (type.IsEnum)
            {
                if (e.ValueKind == JsonValueKind.Number)
                {
                    return Enum.ToObject(type, e.GetInt64());
                }
                string text = e.ToString();
                return long.TryParse(text, out long number) ? Enum.ToObject(type, number) : Enum.Parse(type, text.Replace('|', ','), true);
            }
            if (type.IsPrimitive || type == typeof(decimal))
            {
                if (type == typeof(char))
                {
                    string text = e.ToString();
                    return text.Length > 0 ? text[0] : '\0';
                }
                double number = e.ValueKind == JsonValueKind.Number ? e.GetDouble() : double.Parse(e.ToString(), CultureInfo.InvariantCulture);
                if (type == typeof(long) && e.ValueKind == JsonValueKind.Number && e.TryGetInt64(out long l))
                {
                    return l;
                }
                if (type == typeof(ulong) && e.ValueKind == JsonValueKind.Number && e.TryGetUInt64(out ulong ul))
                {
                    return ul;
                }
                return Convert.ChangeType(number, type, CultureInfo.InvariantCulture);
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                return e.ValueKind == JsonValueKind.String ? Resources.LoadReference(e.GetString(), type) : null;
            }
            if (type.IsArray)
            {
                Type elementType = type.GetElementType();
                List<object> items = ReadItems(e, elementType, depth);
                Array array = Array.CreateInstance(elementType, items.Count);
                for (int i = 0; i < items.Count; i++)
                {
                    array.SetValue(items[i], i);
                }
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (object item in ReadItems(e, type.GetGenericArguments()[0], depth))
                {
                    list.Add(item);
                }
                return list;
            }
            if (e.ValueKind == JsonValueKind.Object)
            {
                object instance = existing ?? Instantiator.CreatePlain(type);
                return PopulateObject(instance, e, depth);
            }
            return existing;
        }

        private static List<object> ReadItems(JsonElement e, Type elementType, int depth)
        {
            List<object> items = new List<object>();
            if (e.ValueKind != JsonValueKind.Array)
            {
                return items;
            }
            foreach (JsonElement item in e.EnumerateArray())
            {
                items.Add(ReadValue(item, elementType, null, depth + 1));
            }
            return items;
        }

        private static object ReadSpecialStruct(Type type, JsonElement e, object target)
        {
            if (type == typeof(Rect))
            {
                Rect rect = (Rect)target;
                return new Rect(Number(e, "x", rect.x), Number(e, "y", rect.y), Number(e, "width", rect.width), Number(e, "height", rect.height));
            }
            Bounds bounds = (Bounds)target;
            Vector3 center = e.TryGetProperty("m_Center", out JsonElement c) ? (Vector3)ReadValue(c, typeof(Vector3), bounds.center, 1) : bounds.center;
            Vector3 extents = e.TryGetProperty("m_Extent", out JsonElement x) ? (Vector3)ReadValue(x, typeof(Vector3), bounds.extents, 1) : bounds.extents;
            return new Bounds(center, extents * 2f);
        }

        private static float Number(JsonElement e, string name, float fallback)
        {
            return e.TryGetProperty(name, out JsonElement value) && value.ValueKind == JsonValueKind.Number ? value.GetSingle() : fallback;
        }

        // ---- writing ----

        private static void WriteObject(Utf8JsonWriter writer, object obj, int depth)
        {
            if (obj is ISerializationCallbackReceiver)
            {
                ((ISerializationCallbackReceiver)obj).OnBeforeSerialize();
            }
            writer.WriteStartObject();
            Type type = obj.GetType();
            if (type == typeof(Rect))
            {
                Rect rect = (Rect)obj;
                WriteFloat(writer, "x", rect.x);
                WriteFloat(writer, "y", rect.y);
                WriteFloat(writer, "width", rect.width);
                WriteFloat(writer, "height", rect.height);
            }
            else if (type == typeof(Bounds))
            {
                Bounds bounds = (Bounds)obj;
                writer.WritePropertyName("m_Center");
                WriteValue(writer, bounds.center, typeof(Vector3), depth + 1);
                writer.WritePropertyName("m_Extent");
                WriteValue(writer, bounds.extents, typeof(Vector3), depth + 1);
            }
            else if (depth <= k_maxDepth)
            {
                foreach (FieldInfo field in SerializedFields(type))
                {
                    writer.WritePropertyName(field.Name);
                    WriteValue(writer, field.GetValue(obj), field.FieldType, depth + 1);
                }
            }
            writer.WriteEndObject();
        }

        private static void WriteFloat(Utf8JsonWriter writer, string name, float value)
        {
            writer.WritePropertyName(name);
            WriteNumber(writer, value);
        }

        private static void WriteNumber(Utf8JsonWriter writer, double value)
        {
            if (double.IsNaN(value) || double.IsInfinity(value))
            {
                writer.WriteNumberValue(0);
            }
            else
            {
                writer.WriteNumberValue(value);
            }
        }

        private static void WriteValue(Utf8JsonWriter writer, object value, Type type, int depth)
        {
            if (type == typeof(string))
            {
                writer.WriteStringValue((string)value ?? "");
                return;
            }
            if (type.IsEnum)
            {
                writer.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
                return;
            }
            if (type == typeof(bool))
            {
                writer.WriteBooleanValue((bool)value);
                return;
            }
            if (type == typeof(float))
            {
                float f = (float)value;
                if (float.IsNaN(f) || float.IsInfinity(f))
                {
                    writer.WriteNumberValue(0);
                }
                else
                {
                    writer.WriteNumberValue(f);
                }
                return;
            }
            if (type == typeof(char))
            {
                writer.WriteNumberValue((int)(char)value);
                return;
            }
            if (type.IsPrimitive || type == typeof(decimal))
            {
                if (value is double)
                {
                    WriteNumber(writer, (double)value);
                }
                else if (value is ulong)
                {
                    writer.WriteNumberValue((ulong)value);
                }
                else if (value is decimal)
                {
                    writer.WriteNumberValue((decimal)value);
                }
                else
                {
                    writer.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
                }
                return;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                Object reference = value as Object;
                // Unity always writes an Object reference as {"instanceID":n}. This stub writes
                // the Resources path when there is one, and when reading it resolves only such a
                // path string: an {"instanceID":n} object reads back as null.
                string path = Resources.PathOf(reference);
                if (path != null)
                {
                    writer.WriteStringValue(path);
                }
                else
                {
                    writer.WriteStartObject();
                    writer.WriteNumber("instanceID", Object.IsAlive(reference) ? reference.GetInstanceID() : 0);
                    writer.WriteEndObject();
                }
                return;
            }
            if (type.IsArray || value is IList || type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type elementType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                writer.WriteStartArray();
                if (value != null && depth <= k_maxDepth)
                {
                    foreach (object item in (IEnumerable)value)
                    {
                        WriteValue(writer, item, elementType, depth + 1);
                    }
                }
                writer.WriteEndArray();
                return;
            }
            if (value == null)
            {
                value = depth <= k_maxDepth ? Instantiator.CreatePlain(type) : null;
                if (value == null)
                {
                    writer.WriteStartObject();
                    writer.WriteEndObject();
                    return;
                }
            }
            WriteObject(writer, value, depth);
        }
    }
}
