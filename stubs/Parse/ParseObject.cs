// Stand-in for the Parse SDK's ParseObject: a stored object's fields, id and update time.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Parse
{
    public class ParseObject
    {
        readonly string className;
        internal readonly Dictionary<string, object> Fields = new Dictionary<string, object>();

        internal ParseObject(string className)
        {
            this.className = className;
        }

        public string ObjectId { get; internal set; }

        public DateTime? UpdatedAt { get; internal set; }

        public object this[string key]
        {
            get { return Fields[key]; }
            set { Fields[key] = value; }
        }

        public bool ContainsKey(string key)
        {
            return Fields.ContainsKey(key);
        }

        public void Add(string key, object value)
        {
            Fields.Add(key, value);
        }

        /// <summary>
        /// Get casts the stored value directly, so Get&lt;int&gt; on a number decoded as long
        /// throws InvalidCastException; the SDK's ParseObject.Get converts between numeric types
        /// instead.
        /// </summary>
        public T Get<T>(string key)
        {
            return (T) Fields[key];
        }

        // Sends every field; the server's answer gives the id and update time.
        public async Task SaveAsync()
        {
            var args = new Dictionary<string, object>(Fields);
            if (ObjectId != null)
                args["objectId"] = ObjectId;
            CopyFrom((ParseObject) await ParseTransport.Call("classes/" + className, args));
        }

        internal virtual void CopyFrom(ParseObject other)
        {
            ObjectId = other.ObjectId;
            UpdatedAt = other.UpdatedAt;
            foreach (KeyValuePair<string, object> field in other.Fields)
                Fields[field.Key] = field.Value;
        }
    }
}
