/*
 * A string-keyed map of JSONValue items, with typed getters, conversion to plain dictionaries and
 * a parser built on Json.NET. Parse sets up a JsonTextReader and hands it to the recursive Read
 * methods of JSONObject, JSONArray and JSONValue. These all advance with JSONValue.ReadToken, so
 * comments are skipped. Write and ToString go the other way, through a JsonWriter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace Rebar.Util
{
    /// <summary>
    /// A JSON object. The getters answer for a missing key: GetString string.Empty, GetNumber NaN,
    /// GetBoolean false, GetObject, GetArray and GetValue null.
    /// </summary>
    public class JSONObject : IEnumerable<KeyValuePair<string, JSONValue>>
    {
        private readonly Dictionary<string, JSONValue> values = new Dictionary<string, JSONValue>();

        public JSONValue this[string key]
        {
            get { return GetValue(key); }
            // Both the setter and Add overwrite an existing key rather than throwing.
            set { values[key] = value; }
        }

        public void Add(string key, JSONValue value)
        {
            values[key] = value;
        }

        public bool ContainsKey(string key)
        {
            return values.ContainsKey(key);
        }

        public JSONValue GetValue(string key)
        {
            JSONValue value;
            values.TryGetValue(key, out value);
            return value;
        }

        public string GetString(string key)
        {
            JSONValue value = GetValue(key);
            // A key mapped to a non-string value, including JSON null, gives null here, because
            // Str is set only for strings.
            return value == null ? string.Empty : value.Str;
        }

        public double GetNumber(string key)
        {
            JSONValue value = GetValue(key);
            // A key that is present but holds a non-number value gives 0, not NaN.
            return value == null ? double.NaN : value.Number;
        }

        public bool GetBoolean(string key)
        {
            JSONValue value = GetValue(key);
            return value != null && value.Boolean;
        }

        public JSONObject GetObject(string key)
        {
            JSONValue value = GetValue(key);
            // A present key whose value is not an object gives null, the same as a missing key.
            return value == null ? null : value.Obj;
        }

        public JSONArray GetArray(string key)
        {
            JSONValue value = GetValue(key);
            return value == null ? null : value.Array;
        }

        /// <summary>
        /// The object as a Dictionary&lt;string, object&gt;, its arrays as List&lt;object&gt; (see JSONValue.ToObject).
        /// </summary>
        public Dictionary<string, object> ToDictionary()
        {
            Dictionary<string, object> result = new Dictionary<string, object>(values.Count);
            foreach (KeyValuePair<string, JSONValue> pair in values)
            {
                // Null entries stay null; all other entries are converted recursively.
                result[pair.Key] = pair.Value == null ? null : pair.Value.ToObject();
            }
            return result;
        }

        public IEnumerator<KeyValuePair<string, JSONValue>> GetEnumerator()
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

        /// <summary>
        /// Parses a JSON object; null when the text is null, is not valid JSON or is not an object.
        /// </summary>
        public static JSONObject Parse(string text)
        {
            if (text == null)
            {
                return null;
            }
            try
            {
                using (JsonTextReader reader = new JsonTextReader(new StringReader(text)))
                {
                    // Keeps date-like strings as String tokens, so the string cast of reader.Value
                    // in JSONValue.Read holds.
                    reader.DateParseHandling = DateParseHandling.None;
                    // Non-integer numbers arrive as double, which JSONValue.Read unboxes directly.
                    reader.FloatParseHandling = FloatParseHandling.Double;
                    if (!JSONValue.ReadToken(reader) || reader.TokenType != JsonToken.StartObject)
                    {
                        return null;
                    }
                    JSONObject result = Read(reader);
                    // Any token left after the closing brace, such as a second value, makes the
                    // whole parse return null. Trailing comments are skipped and allowed.
                    return JSONValue.ReadToken(reader) ? null : result;
                }
            }
            catch (JsonException)
            {
                // Token errors raised by the Read methods, including unexpected tokens and
                // unterminated containers, are turned into null here.
                return null;
            }
        }

        internal void Write(JsonWriter writer)
        {
            writer.WriteStartObject();
            foreach (KeyValuePair<string, JSONValue> pair in values)
            {
                writer.WritePropertyName(pair.Key);
                if (pair.Value == null)
                {
                    writer.WriteNull();
                }
                else
                {
                    pair.Value.Write(writer);
                }
            }
            writer.WriteEndObject();
        }

        /// <summary>
        /// Called with the reader on StartObject. Each round reads a PropertyName token, whose
        /// value is the key, and then the value token. A repeated key keeps its last value.
        /// </summary>
        internal static JSONObject Read(JsonReader reader)
        {
            JSONObject obj = new JSONObject();
            while (true)
            {
                if (!JSONValue.ReadToken(reader))
                {
                    throw new JsonReaderException("Unterminated object");
                }
                if (reader.TokenType == JsonToken.EndObject)
                {
                    return obj;
                }
                string key = (string)reader.Value;
                if (!JSONValue.ReadToken(reader))
                {
                    throw new JsonReaderException("Missing value for " + key);
                }
                obj.values[key] = JSONValue.Read(reader);
            }
        }
    }
}
