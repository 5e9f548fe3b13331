// Stand-in for SimpleJSON (the old JSONClass/JSONData flavour): JSON.Parse, JSONNode, JSONClass, JSONArray, JSONData.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace SimpleJSON
{
    public static class JSON
    {
        /// <summary>
        /// Parses JSON text: an object gives a JSONClass, an array a JSONArray, a value a
        /// JSONData. Null or blank text gives null; malformed text throws.
        /// </summary>
        public static JSONNode Parse(string aJSON)
        {
            if (string.IsNullOrWhiteSpace(aJSON))
            {
                return null;
            }
            JsonDocumentOptions options = new JsonDocumentOptions
            {
                AllowTrailingCommas = true,
                CommentHandling = JsonCommentHandling.Skip
            };
            try
            {
                // System.Text.Json rejects unquoted keys and bare words that are not JSON
                // literals, and this stub then throws. The library's own parser keeps such tokens
                // as text.
                using (JsonDocument document = JsonDocument.Parse(aJSON, options))
                {
                    return JSONNode.FromElement(document.RootElement);
                }
            }
            catch (JsonException e)
            {
                throw new Exception("JSON Parse: " + e.Message, e);
            }
        }
    }

    /// <summary>
    /// A node of a parsed or built JSON tree. Reading a missing key (or index) gives a stand-in
    /// node that compares equal to null and whose Value is empty; reading it As-something, or
    /// writing through it, adds that value to its parent, as the library does.
    /// </summary>
    public class JSONNode
    {
        public virtual JSONNode this[int aIndex]
        {
            get { return null; }
            set { }
        }

        public virtual JSONNode this[string aKey]
        {
            get { return null; }
            set { }
        }

        public virtual string Value
        {
            get { return ""; }
            set { }
        }

        public virtual int Count
        {
            get { return 0; }
        }

        public virtual void Add(string aKey, JSONNode aItem)
        {
        }

        public virtual JSONNode Remove(string aKey)
        {
            return null;
        }

        public virtual IEnumerable<JSONNode> Children
        {
            get { yield break; }
        }

        public virtual int AsInt
        {
            get
            {
                int v;
                return int.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out v) ? v : 0;
            }
        }

        public virtual float AsFloat
        {
            get
            {
                float v;
                return float.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out v) ? v : 0.0f;
            }
        }

        public virtual bool AsBool
        {
            get
            {
                bool v;
                return bool.TryParse(Value, out v) ? v : !string.IsNullOrEmpty(Value);
            }
        }

        public virtual JSONArray AsArray
        {
            get { return this as JSONArray; }
        }

        public virtual JSONClass AsObject
        {
            get { return this as JSONClass; }
        }

        /// <summary>
        /// Compact JSON text of the node.
        /// </summary>
        public override string ToString()
        {
            return Write(false);
        }

        public string ToJson()
        {
            return ToString();
        }

        /// <summary>
        /// Indented JSON text of the node.
        /// </summary>
        public virtual string ToJSON(int prefix)
        {
            return Write(true);
        }

        /// <summary>
        /// Copies the top-level keys of this node (an object) into a new T.
        /// </summary>
        public T FromJsonJSONNodeToJSONClass<T>() where T : JSONClass, new()
        {
            T result = new T();
            JSONClass data = AsObject;
            if (data != null)
            {
                foreach (KeyValuePair<string, JSONNode> pair in data)
                {
                    result.Add(pair.Key, pair.Value);
                }
            }
            return result;
        }

        public static implicit operator JSONNode(string s)
        {
            return new JSONData(s);
        }

        public static implicit operator string(JSONNode d)
        {
            return (d == null) ? null : d.Value;
        }

        public static bool operator ==(JSONNode a, object b)
        {
            if (b == null && a is JSONLazyCreator)
            {
                return true;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(JSONNode a, object b)
        {
            return !(a == b);
        }

        public override bool Equals(object obj)
        {
            return ReferenceEquals(this, obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        internal virtual void WriteTo(Utf8JsonWriter writer)
        {
            writer.WriteNullValue();
        }

        private string Write(bool indented)
        {
            JsonWriterOptions options = new JsonWriterOptions
            {
                Indented = indented,
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
            };
            using (MemoryStream stream = new MemoryStream())
            {
                using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, options))
                {
                    WriteTo(writer);
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        internal static void WriteNode(Utf8JsonWriter writer, JSONNode node)
        {
            if (ReferenceEquals(node, null))
            {
                writer.WriteNullValue();
            }
            else
            {
                node.WriteTo(writer);
            }
        }

        internal static JSONNode FromElement(JsonElement element)
        {
            switch (element.ValueKind)
            {
                case JsonValueKind.Object:
                    JSONClass obj = new JSONClass();
                    foreach (JsonProperty property in element.EnumerateObject())
                    {
                        obj[property.Name] = FromElement(property.Value);
                    }
                    return obj;
                case JsonValueKind.Array:
                    JSONArray array = new JSONArray();
                    foreach (JsonElement item in element.EnumerateArray())
                    {
                        array.Add(null, FromElement(item));
                    }
                    return array;
                case JsonValueKind.String:
                    return new JSONData(element.GetString());
                case JsonValueKind.Number:
                    return new JSONData(element.GetRawText(), JSONData.Kind.Number);
                case JsonValueKind.True:
                    return new JSONData(true);
                case JsonValueKind.False:
                    return new JSONData(false);
                default:
                    return new JSONData("null", JSONData.Kind.Null);
            }
        }
    }

    public class JSONArray : JSONNode, IEnumerable<JSONNode>
    {
        private readonly List<JSONNode> m_List = new List<JSONNode>();

        public override JSONNode this[int aIndex]
        {
            get
            {
                if (aIndex < 0 || aIndex >= m_List.Count)
                {
                    return new JSONLazyCreator(this);
                }
                return m_List[aIndex];
            }
            set
            {
                if (aIndex < 0 || aIndex >= m_List.Count)
                {
                    m_List.Add(value);
                }
                else
                {
                    m_List[aIndex] = value;
                }
            }
        }

        public override JSONNode this[string aKey]
        {
            get { return new JSONLazyCreator(this); }
            set { m_List.Add(value); }
        }

        public override int Count
        {
            get { return m_List.Count; }
        }

        public override void Add(string aKey, JSONNode aItem)
        {
            m_List.Add(aItem);
        }

        public override IEnumerable<JSONNode> Children
        {
            get
            {
                foreach (JSONNode node in m_List)
                {
                    yield return node;
                }
            }
        }

        public IEnumerator<JSONNode> GetEnumerator()
        {
            foreach (JSONNode node in m_List)
            {
                yield return node;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal override void WriteTo(Utf8JsonWriter writer)
        {
            writer.WriteStartArray();
            foreach (JSONNode node in m_List)
            {
                WriteNode(writer, node);
            }
            writer.WriteEndArray();
        }
    }

    public class JSONClass : JSONNode, IEnumerable<KeyValuePair<string, JSONNode>>
    {
        private readonly OrderedDictionary<string, JSONNode> m_Dict = new OrderedDictionary<string, JSONNode>();

        public override JSONNode this[string aKey]
        {
            get
            {
                JSONNode node;
                if (m_Dict.TryGetValue(aKey, out node))
                {
                    return node;
                }
                return new JSONLazyCreator(this, aKey);
            }
            set { m_Dict[aKey] = value; }
        }

        public override JSONNode this[int aIndex]
        {
            get
            {
                if (aIndex < 0 || aIndex >= m_Dict.Count)
                {
                    return null;
                }
                return m_Dict.GetAt(aIndex).Value;
            }
            set
            {
                if (aIndex >= 0 && aIndex < m_Dict.Count)
                {
                    m_Dict.SetAt(aIndex, value);
                }
            }
        }

        public override int Count
        {
            get { return m_Dict.Count; }
        }

        /// <summary>
        /// Adds or replaces the value of a key; an empty key gets a generated one.
        /// </summary>
        public override void Add(string aKey, JSONNode aItem)
        {
            if (string.IsNullOrEmpty(aKey))
            {
                aKey = Guid.NewGuid().ToString();
            }
            m_Dict[aKey] = aItem;
        }

        public override JSONNode Remove(string aKey)
        {
            JSONNode node;
            if (!m_Dict.TryGetValue(aKey, out node))
            {
                return null;
            }
            m_Dict.Remove(aKey);
            return node;
        }

        public override IEnumerable<JSONNode> Children
        {
            get
            {
                foreach (KeyValuePair<string, JSONNode> pair in m_Dict)
                {
                    yield return pair.Value;
                }
            }
        }

        public IEnumerator<KeyValuePair<string, JSONNode>> GetEnumerator()
        {
            foreach (KeyValuePair<string, JSONNode> pair in m_Dict)
            {
                yield return pair;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal override void WriteTo(Utf8JsonWriter writer)
        {
            writer.WriteStartObject();
            foreach (KeyValuePair<string, JSONNode> pair in m_Dict)
            {
                writer.WritePropertyName(pair.Key);
                WriteNode(writer, pair.Value);
            }
            writer.WriteEndObject();
        }
    }

    /// <summary>
    /// A single value; its Value is its text. Numbers and booleans are written as such, text as a
    /// JSON string.
    /// </summary>
    public class JSONData : JSONNode
    {
        internal enum Kind
        {
            String,
            Number,
            Bool,
            Null
        }

        private string m_Data;
        private Kind m_kind;

        public JSONData(string aData)
        {
            m_Data = aData;
            m_kind = Kind.String;
        }

        public JSONData(float aData)
        {
            m_Data = aData.ToString("R", CultureInfo.InvariantCulture);
            m_kind = Kind.Number;
        }

        public JSONData(double aData)
        {
            m_Data = aData.ToString("R", CultureInfo.InvariantCulture);
            m_kind = Kind.Number;
        }

        public JSONData(bool aData)
        {
            m_Data = aData ? "true" : "false";
            m_kind = Kind.Bool;
        }

        public JSONData(int aData)
        {
            m_Data = aData.ToString(CultureInfo.InvariantCulture);
            m_kind = Kind.Number;
        }

        internal JSONData(string aData, Kind kind)
        {
            m_Data = aData;
            m_kind = kind;
        }

        public override string Value
        {
            get { return m_Data; }
            set
            {
                m_Data = value;
                m_kind = Kind.String;
            }
        }

        internal override void WriteTo(Utf8JsonWriter writer)
        {
            long integer;
            decimal exact;
            double number;
            // Numbers and booleans are written here as bare JSON numbers and literals. The
            // library's JSONData writes every value as a quoted string, numbers and booleans
            // included.
            switch (m_kind)
            {
                case Kind.Number:
                    if (long.TryParse(m_Data, NumberStyles.Integer, CultureInfo.InvariantCulture, out integer))
                    {
                        writer.WriteNumberValue(integer);
                    }
                    else if (decimal.TryParse(m_Data, NumberStyles.Float, CultureInfo.InvariantCulture, out exact))
                    {
                        writer.WriteNumberValue(exact);
                    }
                    else if (double.TryParse(m_Data, NumberStyles.Float, CultureInfo.InvariantCulture, out number) && double.IsFinite(number))
                    {
                        writer.WriteNumberValue(number);
                    }
                    else
                    {
                        // NaN and infinities have no JSON number form.
                        writer.WriteStringValue(m_Data);
                    }
                    break;
                case Kind.Bool:
                    writer.WriteBooleanValue(m_Data == "true");
                    break;
                case Kind.Null:
                    writer.WriteNullValue();
                    break;
                default:
                    if (m_Data == null)
                    {
                        writer.WriteNullValue();
                    }
                    else
                    {
                        writer.WriteStringValue(m_Data);
                    }
                    break;
            }
        }
    }

    // What a missing key or index reads as: equal to null, empty Value; it joins its parent as
    // soon as something is written through it or it is read as a value.
    internal class JSONLazyCreator : JSONNode
    {
        private JSONNode m_Node;
        private readonly string m_Key;

        public JSONLazyCreator(JSONNode aNode)
        {
            m_Node = aNode;
            m_Key = null;
        }

        public JSONLazyCreator(JSONNode aNode, string aKey)
        {
            m_Node = aNode;
            m_Key = aKey;
        }

        private void Set(JSONNode aVal)
        {
            if (m_Node != null)
            {
                m_Node.Add(m_Key, aVal);
                m_Node = null;
            }
        }

        public override JSONNode this[int aIndex]
        {
            get { return new JSONLazyCreator(this); }
            set
            {
                JSONArray tmp = new JSONArray();
                tmp.Add(null, value);
                Set(tmp);
            }
        }

        public override JSONNode this[string aKey]
        {
            get { return new JSONLazyCreator(this, aKey); }
            set
            {
                JSONClass tmp = new JSONClass();
                tmp.Add(aKey, value);
                Set(tmp);
            }
        }

        public override void Add(string aKey, JSONNode aItem)
        {
            if (m_Key == null && aKey == null)
            {
                JSONArray tmpArray = new JSONArray();
                tmpArray.Add(null, aItem);
                Set(tmpArray);
                return;
            }
            JSONClass tmp = new JSONClass();
            tmp.Add(aKey, aItem);
            Set(tmp);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return true;
            }
            return ReferenceEquals(this, obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override string ToString()
        {
            return "";
        }

        public override string ToJSON(int prefix)
        {
            return "";
        }

        public override int AsInt
        {
            get
            {
                Set(new JSONData(0));
                return 0;
            }
        }

        public override float AsFloat
        {
            get
            {
                Set(new JSONData(0.0f));
                return 0.0f;
            }
        }

        public override bool AsBool
        {
            get
            {
                Set(new JSONData(false));
                return false;
            }
        }

        public override JSONArray AsArray
        {
            get
            {
                JSONArray tmp = new JSONArray();
                Set(tmp);
                return tmp;
            }
        }

        public override JSONClass AsObject
        {
            get
            {
                JSONClass tmp = new JSONClass();
                Set(tmp);
                return tmp;
            }
        }
    }
}
