/*
 * Holds one JSON value tagged by JSONValueType, with implicit conversions from C# primitives,
 * JSONObject and JSONArray, and reads and writes itself through Json.NET. Numbers sit in a private
 * boxed long, ulong or double so that large integers survive a round trip, while Number hands them
 * out as double. Read dispatches on the reader's current token and calls JSONObject.Read or
 * JSONArray.Read for containers, which call back here for their members; ReadToken is the shared
 * step that moves past comments.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;

namespace Rebar.Util
{
    /// <summary>
    /// Null marks both a JSON null and a value built from a null string, object or array.
    /// </summary>
    public enum JSONValueType
    {
        String,
        Number,
        Object,
        Array,
        Boolean,
        Null
    }

    /// <summary>
    /// One JSON value: a string, number, object, array, boolean or null. Integers keep their exact value.
    /// </summary>
    public class JSONValue
    {
        /// <summary>
        /// Boxed long, ulong or double for Number values; null for every other type.
        /// </summary>
        private object number;

        public JSONValue(JSONValueType type)
        {
            Type = type;
        }

        public JSONValue(string str)
        {
            // A null string makes a Null value, which is written as JSON null.
            Type = str == null ? JSONValueType.Null : JSONValueType.String;
            Str = str;
        }

        public JSONValue(double number)
        {
            Type = JSONValueType.Number;
            this.number = number;
        }

        public JSONValue(long number)
        {
            Type = JSONValueType.Number;
            this.number = number;
        }

        public JSONValue(ulong number)
        {
            Type = JSONValueType.Number;
            this.number = number;
        }

        public JSONValue(JSONObject obj)
        {
            Type = obj == null ? JSONValueType.Null : JSONValueType.Object;
            Obj = obj;
        }

        public JSONValue(JSONArray array)
        {
            Type = array == null ? JSONValueType.Null : JSONValueType.Array;
            Array = array;
        }

        public JSONValue(bool boolean)
        {
            Type = JSONValueType.Boolean;
            Boolean = boolean;
        }

        public JSONValueType Type { get; private set; }
        public string Str { get; private set; }
        public JSONObject Obj { get; private set; }
        public JSONArray Array { get; private set; }
        public bool Boolean { get; private set; }

        public double Number
        {
            get
            {
                // Example: the ulong 18446744073709551615 comes back as the double
                // 1.8446744073709552E19, losing its low digits. ToObject returns the exact value.
                if (number is long)
                {
                    return (long)number;
                }
                if (number is ulong)
                {
                    return (ulong)number;
                }
                // Values that are not numbers give 0.
                return number is double ? (double)number : 0;
            }
        }

        public static implicit operator JSONValue(string str)
        {
            return new JSONValue(str);
        }

        public static implicit operator JSONValue(double number)
        {
            return new JSONValue(number);
        }

        public static implicit operator JSONValue(long number)
        {
            return new JSONValue(number);
        }

        public static implicit operator JSONValue(int number)
        {
            // Ints are widened to long, so they take the exact-integer path.
            return new JSONValue((long)number);
        }

        public static implicit operator JSONValue(bool boolean)
        {
            return new JSONValue(boolean);
        }

        public static implicit operator JSONValue(JSONObject obj)
        {
            return new JSONValue(obj);
        }

        public static implicit operator JSONValue(JSONArray array)
        {
            return new JSONValue(array);
        }

        /// <summary>
        /// The value as plain objects: string, long (or ulong) for integers, double, bool, null,
        /// Dictionary&lt;string, object&gt; and List&lt;object&gt;.
        /// </summary>
        public object ToObject()
        {
            switch (Type)
            {
            case JSONValueType.String:
                return Str;
            case JSONValueType.Number:
                // Returns the boxed long, ulong or double itself, so integers keep their exact
                // value.
                return number;
            case JSONValueType.Object:
                // Recurses through JSONObject.ToDictionary, which calls back here for each member.
                return Obj.ToDictionary();
            case JSONValueType.Array:
                List<object> list = new List<object>(Array.Length);
                foreach (JSONValue value in Array)
                {
                    list.Add(value == null ? null : value.ToObject());
                }
                return list;
            case JSONValueType.Boolean:
                return Boolean;
            default:
                return null;
            }
        }

        public override string ToString()
        {
            StringWriter text = new StringWriter(CultureInfo.InvariantCulture);
            // Disposing the JsonTextWriter flushes it before the StringWriter's text is read.
            using (JsonTextWriter writer = new JsonTextWriter(text))
            {
                Write(writer);
            }
            return text.ToString();
        }

        internal void Write(JsonWriter writer)
        {
            switch (Type)
            {
            case JSONValueType.String:
                writer.WriteValue(Str);
                break;
            case JSONValueType.Number:
                // The boxed number is written according to its runtime type, so long, ulong and
                // double each keep their form.
                writer.WriteValue(number);
                break;
            case JSONValueType.Object:
                Obj.Write(writer);
                break;
            case JSONValueType.Array:
                Array.Write(writer);
                break;
            case JSONValueType.Boolean:
                writer.WriteValue(Boolean);
                break;
            default:
                writer.WriteNull();
                break;
            }
        }

        /// <summary>
        /// Uses the token the reader is already on and, for containers, consumes everything up to
        /// the matching end token.
        /// </summary>
        internal static JSONValue Read(JsonReader reader)
        {
            switch (reader.TokenType)
            {
            case JsonToken.String:
                return new JSONValue((string)reader.Value);
            case JsonToken.Integer:
                if (reader.Value is long)
                {
                    return new JSONValue((long)reader.Value);
                }
                // Json.NET gives a BigInteger only when the integer does not fit in a long. Values
                // from 2^63 to 2^64-1 are kept exactly as ulong; anything larger, or below the
                // long range, becomes an approximate double.
                System.Numerics.BigInteger big = (System.Numerics.BigInteger)reader.Value;
                return big >= 0 && big <= ulong.MaxValue ? new JSONValue((ulong)big) : new JSONValue((double)big);
            case JsonToken.Float:
                return new JSONValue((double)reader.Value);
            case JsonToken.Boolean:
                return new JSONValue((bool)reader.Value);
            case JsonToken.Null:
                return new JSONValue(JSONValueType.Null);
            case JsonToken.StartObject:
                return new JSONValue(JSONObject.Read(reader));
            case JsonToken.StartArray:
                return new JSONValue(JSONArray.Read(reader));
            default:
                // PropertyName, EndObject, EndArray and other stray tokens fail here.
                throw new JsonReaderException("Unexpected " + reader.TokenType);
            }
        }

        internal static bool ReadToken(JsonReader reader)
        {
            // Skips comment tokens. A false result means the input ended.
            while (reader.Read())
            {
                if (reader.TokenType != JsonToken.Comment)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
