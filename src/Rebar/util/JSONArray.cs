/*
 * An ordered list of JSONValue items that writes itself as a JSON array and reads one from a
 * Json.NET reader, going through JSONValue for each element.
 */
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Rebar.Util
{
    public class JSONArray : IEnumerable<JSONValue>
    {
        private readonly List<JSONValue> values = new List<JSONValue>();

        public JSONValue this[int index]
        {
            get { return values[index]; }
            set { values[index] = value; }
        }

        public int Length
        {
            get { return values.Count; }
        }

        public void Add(JSONValue value)
        {
            values.Add(value);
        }

        public IEnumerator<JSONValue> GetEnumerator()
        {
            return values.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return values.GetEnumerator();
        }

        public override string ToString()
        {
            return new JSONValue(this).ToString();
        }

        internal void Write(JsonWriter writer)
        {
            writer.WriteStartArray();
            foreach (JSONValue value in values)
            {
                // Null slots are allowed and are written as JSON null.
                if (value == null)
                {
                    writer.WriteNull();
                }
                else
                {
                    value.Write(writer);
                }
            }
            writer.WriteEndArray();
        }

        /// <summary>
        /// Expects the reader to be on the StartArray token. It reads up to and including the
        /// matching EndArray, and nested containers are consumed by the recursive JSONValue.Read
        /// call.
        /// </summary>
        internal static JSONArray Read(JsonReader reader)
        {
            JSONArray array = new JSONArray();
            while (true)
            {
                // Running out of input before EndArray means the array was never closed.
                if (!JSONValue.ReadToken(reader))
                {
                    throw new JsonReaderException("Unterminated array");
                }
                if (reader.TokenType == JsonToken.EndArray)
                {
                    return array;
                }
                array.Add(JSONValue.Read(reader));
            }
        }
    }
}
