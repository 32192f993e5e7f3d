// Stand-in for SimpleJSON: JSON.Parse / JSONNode.Parse read JSON text into a tree of JSONNode
// (JSONClass objects, JSONArray arrays, JSONData values; JSON null and a missing key read as null),
// a string converts to and from a node, and ToString writes the tree back as JSON text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json.Nodes;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string text)
        {
            return JSONNode.Parse(text);
        }
    }

    public abstract class JSONNode
    {
        public virtual JSONNode this[string key]
        {
            get { return null; }
            // Setting a key on an array or a value throws here, where SimpleJSON's base node
            // ignores the assignment.
            set { throw new InvalidOperationException("Only a JSONClass has keys"); }
        }

        // A value's text; "" for objects and arrays.
        public virtual string Value
        {
            get { return ""; }
        }

        public virtual int Count
        {
            get { return 0; }
        }

        public JSONArray AsArray
        {
            get { return this as JSONArray; }
        }

        public long AsLong
        {
            // Text that is not a whole number, including the "" of objects and arrays, throws a
            // FormatException in this stub, where SimpleJSON's AsLong gives 0.
            get { return long.Parse(Value, CultureInfo.InvariantCulture); }
        }

        public static implicit operator string(JSONNode node)
        {
            return ReferenceEquals(node, null) ? null : node.Value;
        }

        public static implicit operator JSONNode(string value)
        {
            return new JSONData(value, true);
        }

        public static JSONNode Parse(string text)
        {
            return From(JsonNode.Parse(text));
        }

        public override string ToString()
        {
            JsonNode json = ToJson();
            return json == null ? "null" : json.ToJsonString();
        }

        internal abstract JsonNode ToJson();

        static JSONNode From(JsonNode json)
        {
            if (json == null)
                return null;
            if (json is JsonObject)
            {
                var o = new JSONClass();
                foreach (KeyValuePair<string, JsonNode> p in (JsonObject) json)
                    o[p.Key] = From(p.Value);
                return o;
            }
            if (json is JsonArray)
            {
                var a = new JSONArray();
                foreach (JsonNode e in (JsonArray) json)
                    a.Add(From(e));
                return a;
            }
            bool isString = json.GetValueKind() == System.Text.Json.JsonValueKind.String;
            return new JSONData(isString ? json.GetValue<string>() : json.ToJsonString(), isString);
        }

        internal static JsonNode ToJson(JSONNode node)
        {
            return ReferenceEquals(node, null) ? null : node.ToJson();
        }
    }

    public class JSONClass : JSONNode
    {
        readonly Dictionary<string, JSONNode> fields = new Dictionary<string, JSONNode>();

        public override JSONNode this[string key]
        {
            get
            {
                JSONNode value;
                return fields.TryGetValue(key, out value) ? value : null;
            }
            set { fields[key] = value; }
        }

        public override int Count
        {
            get { return fields.Count; }
        }

        internal override JsonNode ToJson()
        {
            var o = new JsonObject();
            foreach (KeyValuePair<string, JSONNode> p in fields)
                o[p.Key] = ToJson(p.Value);
            return o;
        }
    }

    public class JSONArray : JSONNode, IEnumerable<JSONNode>
    {
        readonly List<JSONNode> items = new List<JSONNode>();

        public override int Count
        {
            get { return items.Count; }
        }

        internal void Add(JSONNode item)
        {
            items.Add(item);
        }

        public IEnumerator<JSONNode> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal override JsonNode ToJson()
        {
            var a = new JsonArray();
            foreach (JSONNode item in items)
                a.Add(ToJson(item));
            return a;
        }
    }

    // A string, number or true/false; Value is its text.
    internal class JSONData : JSONNode
    {
        readonly string value;
        readonly bool isString;

        internal JSONData(string value, bool isString)
        {
            this.value = value;
            this.isString = isString;
        }

        public override string Value
        {
            get { return value; }
        }

        internal override JsonNode ToJson()
        {
            return isString ? JsonValue.Create(value) : JsonNode.Parse(value);
        }
    }
}
