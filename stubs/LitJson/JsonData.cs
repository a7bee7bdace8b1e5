// Stand-in for LitJSON's JsonData: a JSON object (its members kept in order), array or value.
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace LitJson
{
    public class JsonData : OrderedDictionary
    {
        internal bool isObject;
        internal List<JsonData> array;
        private readonly object _value;

        public JsonData()
        {
        }

        private JsonData(object value)
        {
            _value = value;
        }

        public JsonData this[string name]
        {
            // A missing name gives null here, as OrderedDictionary does; LitJSON's indexer throws
            // KeyNotFoundException.
            get { return (JsonData)base[name]; }
            set { isObject = true; base[name] = value; }
        }

        /// <summary>The n-th element of an array, or the n-th member of an object.</summary>
        public new JsonData this[int index]
        {
            get { return array != null ? array[index] : (JsonData)base[index]; }
        }

        public new int Count
        {
            get { return array != null ? array.Count : base.Count; }
        }

        public void Add(JsonData value)
        {
            if (array == null)
            {
                array = new List<JsonData>();
            }
            array.Add(value);
        }

        public static implicit operator JsonData(string value) { return new JsonData(value); }
        public static implicit operator JsonData(int value) { return new JsonData(value); }
        public static implicit operator JsonData(long value) { return new JsonData(value); }
        public static implicit operator JsonData(bool value) { return new JsonData(value); }
        public static implicit operator JsonData(double value) { return new JsonData(value); }

        /// <summary>A string as it is; anything else as its JSON text.</summary>
        public override string ToString()
        {
            // Non-string values give JSON text here; LitJSON uses .NET ToString for scalars and
            // placeholder text for objects and arrays.
            string text = _value as string;
            return text ?? ToJson();
        }

        public string ToJson()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                {
                    Write(writer);
                }
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        private void Write(Utf8JsonWriter writer)
        {
            if (array != null)
            {
                writer.WriteStartArray();
                foreach (JsonData item in array)
                {
                    item.Write(writer);
                }
                writer.WriteEndArray();
            }
            else if (isObject)
            {
                writer.WriteStartObject();
                foreach (DictionaryEntry member in this)
                {
                    writer.WritePropertyName((string)member.Key);
                    ((JsonData)member.Value).Write(writer);
                }
                writer.WriteEndObject();
            }
            else
            {
                JsonSerializer.Serialize(writer, _value);
            }
        }
    }
}
