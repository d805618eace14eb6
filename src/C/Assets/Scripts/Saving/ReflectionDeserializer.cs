/*
 * Turns JSON text into typed objects in two passes. ParseJSON uses Json.NET's reader to build a
 * tree of dictionaries, lists and scalars, and ConvertValue then maps that tree onto the requested
 * type. For a plain object, ConvertValue creates an instance and passes a ReflectionDeserializer
 * over the object's dictionary to ReflectionSerialization.Deserialize, which calls back into
 * Deserialize for each member, so conversion recurses down the graph. Registered custom
 * deserializers are tried before the collection and object paths. The encodings mirror
 * ReflectionSerializer: DateTime as ticks with kind bits, and enums as names or numbers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Numerics;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Rebar.Util;

namespace Rebar.Saving
{
	/// <summary>
	/// Reads the members of an object from its parsed form: a Dictionary&lt;string, object&gt; whose values are
	/// dictionaries, List&lt;object&gt;, long (ulong above long.MaxValue), double, bool, string or null.
	/// </summary>
	public class ReflectionDeserializer : IDeserializer
	{
		/// <summary>
		/// Maps member name to parsed value. Deserialize indexes it directly, so a name that is not
		/// present throws KeyNotFoundException; DeserializeMembers checks Contains first.
		/// </summary>
		readonly IDictionary<string, object> values;

		public ReflectionDeserializer(IDictionary<string, object> values)
		{
			if (values == null)
				throw new ArgumentNullException("values");
			this.values = values;
		}

		public bool Contains(string name)
		{
			return values.ContainsKey(name);
		}

		public object Deserialize(string name, Type type)
		{
			return ConvertValue(values[name], type);
		}

		public static T DeserializeFromJSON<T>(string json)
		{
			// A JSON null with a reference or Nullable T gives null; with a plain value type
			// ConvertValue throws.
			return (T)ConvertValue(ParseJSON(json), typeof(T));
		}

		internal static object ParseJSON(string json)
		{
			using (var reader = new JsonTextReader(new StringReader(json)))
			{
				// DateParseHandling.None keeps date-like strings as strings, and
				// FloatParseHandling.Double makes fractional numbers arrive as double rather than
				// decimal, which ConvertValue expects.
				reader.DateParseHandling = DateParseHandling.None;
				reader.FloatParseHandling = FloatParseHandling.Double;
				reader.Culture = CultureInfo.InvariantCulture;
				// Read skips comments, so empty input or input holding only comments throws here.
				if (!Read(reader))
					throw new SerializationException("No JSON value");
				var result = ReadValue(reader);
				// Any token after the first value other than a comment is rejected; for example "1
				// 2" fails.
				if (Read(reader))
					throw new SerializationException("Unexpected " + reader.TokenType + " after the JSON value");
				return result;
			}
		}

		/// <summary>
		/// Advances to the next token that is not a comment and returns false at the end of input.
		/// </summary>
		static bool Read(JsonReader reader)
		{
			while (reader.Read())
			{
				if (reader.TokenType != JsonToken.Comment)
					return true;
			}
			return false;
		}

		static object ReadValue(JsonReader reader)
		{
			switch (reader.TokenType)
			{
				case JsonToken.StartObject:
					var dict = new Dictionary<string, object>();
					// The loop stops at the first token that is not a property name, and that
					// token must be EndObject. A repeated key keeps its later value.
					while (Read(reader) && reader.TokenType == JsonToken.PropertyName)
					{
						var key = (string)reader.Value;
						// If input ends right after a property name, the token is still
						// PropertyName, so the check below throws.
						if (!Read(reader))
							break;
						dict[key] = ReadValue(reader);
					}
					if (reader.TokenType != JsonToken.EndObject)
						throw new SerializationException("Unterminated JSON object");
					return dict;
				case JsonToken.StartArray:
					var list = new List<object>();
					// ReadValue leaves the reader on the last token of the element, either the
					// scalar or its closing End token, so the next Read moves on to the following
					// element.
					while (Read(reader) && reader.TokenType != JsonToken.EndArray)
						list.Add(ReadValue(reader));
					if (reader.TokenType != JsonToken.EndArray)
						throw new SerializationException("Unterminated JSON array");
					return list;
				case JsonToken.Integer:
					// Json.NET gives a BigInteger for integers outside the long range. Those
					// within ulong, such as 18446744073709551615, become ulong; larger or more
					// negative ones become double and lose precision.
					if (reader.Value is BigInteger)
					{
						var big = (BigInteger)reader.Value;
						if (big >= ulong.MinValue && big <= ulong.MaxValue)
							return (ulong)big;
						return (double)big;
					}
					return Convert.ToInt64(reader.Value, CultureInfo.InvariantCulture);
				case JsonToken.Float:
					return Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture);
				case JsonToken.String:
				case JsonToken.Boolean:
					return reader.Value;
				case JsonToken.Null:
				case JsonToken.Undefined:
					return null;
				default:
					throw new SerializationException("Unexpected JSON token " + reader.TokenType);
			}
		}

		/// <summary>
		/// Inverse of ReflectionSerializer.EncodeDateTime: the low 62 bits are ticks and the top
		/// two bits are the DateTimeKind. Casting to ulong makes the shift logical; Local (2) sets
		/// the sign bit, and an arithmetic shift would give -2 instead of 2.
		/// </summary>
		internal static DateTime DecodeDateTime(long data)
		{
			return new DateTime(data & 0x3FFFFFFFFFFFFFFF, (DateTimeKind)((ulong)data >> 62));
		}

		internal static object ConvertValue(object raw, Type type)
		{
			// A declared object type keeps the raw tree as parsed: dictionaries, lists and
			// scalars.
			if (type == typeof(object))
				return raw;
			if (raw == null)
			{
				// Null can only become a reference type or a Nullable; a plain value type throws.
				if (type.IsValueType && Nullable.GetUnderlyingType(type) == null)
					throw new SerializationException("Null for a value of type " + type.Name);
				return null;
			}
			// Unwraps Nullable so that, for example, int? follows the int path; the boxed int is a
			// valid int? value.
			type = Nullable.GetUnderlyingType(type) ?? type;
			if (type == typeof(SecureValue))
				return new SecureValue(Convert.ToInt32(raw, CultureInfo.InvariantCulture));
			// A non-string scalar becomes its invariant text; for example 12 gives "12".
			if (type == typeof(string))
				return raw as string ?? Convert.ToString(raw, CultureInfo.InvariantCulture);
			if (type.IsEnum)
			{
				// Names are what the serializer writes. Enum.Parse is case-sensitive here. Numbers
				// go through ToObject, and a ulong is kept as is so that values above
				// long.MaxValue still fit.
				if (raw is string)
					return Enum.Parse(type, (string)raw);
				return Enum.ToObject(type, raw is ulong ? raw : Convert.ToInt64(raw, CultureInfo.InvariantCulture));
			}
			if (type == typeof(DateTime))
				return DecodeDateTime(Convert.ToInt64(raw, CultureInfo.InvariantCulture));
			// Both floating types also accept strings parsed in the invariant culture, such as
			// "1.5" or "NaN", which a JSON number cannot carry.
			if (type == typeof(float))
				return raw is string ? float.Parse((string)raw, CultureInfo.InvariantCulture) : (float)Convert.ToDouble(raw, CultureInfo.InvariantCulture);
			if (type == typeof(double))
				return raw is string ? double.Parse((string)raw, CultureInfo.InvariantCulture) : Convert.ToDouble(raw, CultureInfo.InvariantCulture);
			// Other primitives such as int, byte or bool go through ChangeType, which throws
			// OverflowException when the value does not fit, for example 300 for a byte.
			if (type.IsPrimitive)
				return Convert.ChangeType(raw, type, CultureInfo.InvariantCulture);

			// A registered deserializer that returns null leaves the value to the default paths
			// below.
			var custom = ReflectionSerialization.FindDeserializer(type);
			if (custom != null)
			{
				var result = custom(raw);
				if (result != null)
					return result;
			}

			// ReflectionSerializable types skip the collection paths even if they implement
			// collection interfaces. The writer likewise writes an enumerable
			// ReflectionSerializable as an object.
			if (!typeof(ReflectionSerializable).IsAssignableFrom(type))
			{
				// Dictionaries are checked first because IDictionary<,> also brings
				// ICollection<KeyValuePair<,>>, which would otherwise match the collection path.
				var dictionaryType = FindGenericInterface(type, typeof(IDictionary<,>));
				if (dictionaryType != null)
					return ConvertDictionary(raw, type, dictionaryType.GetGenericArguments());
				// ICollection<> is preferred; the IEnumerable<> fallback covers a declared
				// IEnumerable<T>, which ConvertCollection fills as a List<T>.
				var collectionType = FindGenericInterface(type, typeof(ICollection<>)) ?? FindGenericInterface(type, typeof(IEnumerable<>));
				if (collectionType != null)
					return ConvertCollection(raw, type, collectionType.GetGenericArguments()[0]);
			}

			// Every remaining type needs a JSON object holding its members.
			var members = raw as IDictionary<string, object>;
			if (members == null)
				throw new SerializationException("Expected an object for " + type.Name + " but found " + raw.GetType().Name);
			// Reaching here for an abstract type or interface means no registered deserializer
			// produced a value for it.
			if (type.IsAbstract || type.IsInterface)
				throw new SerializationException("No deserializer for " + type.Name + " made an object from " + StringUtil.SafeToString(raw));
			object target;
			try
			{
				// nonPublic true allows a private parameterless constructor. A struct is created
				// boxed, so the member setters below change the box that is returned.
				target = Activator.CreateInstance(type, true);
			}
			catch (MissingMethodException ex)
			{
				throw new SerializationException(type.FullName + " has no parameterless constructor", ex);
			}
			// The nested ReflectionDeserializer hands each member back to ConvertValue through
			// Deserialize, so the conversion recurses.
			ReflectionSerialization.Deserialize(target, new ReflectionDeserializer(members));
			return target;
		}

		/// <summary>
		/// Checks the type itself first, because GetInterfaces on an interface type does not list
		/// that interface, so a declared IList&lt;int&gt; still matches its own definition.
		/// </summary>
		static Type FindGenericInterface(Type type, Type definition)
		{
			if (type.IsGenericType && type.GetGenericTypeDefinition() == definition)
				return type;
			foreach (var face in type.GetInterfaces())
			{
				if (face.IsGenericType && face.GetGenericTypeDefinition() == definition)
					return face;
			}
			return null;
		}

		static IList AsList(object raw, Type type)
		{
			var list = raw as IList;
			if (list == null)
				throw new SerializationException("Expected a list for " + type.Name + " but found " + raw.GetType().Name);
			return list;
		}

		static object ConvertDictionary(object raw, Type type, Type[] keyValue)
		{
			var entries = raw as IDictionary<string, object>;
			if (entries == null)
				throw new SerializationException("Expected an object for " + type.Name + " but found " + raw.GetType().Name);
			// An interface becomes Dictionary<K,V>. Any concrete type must also implement the
			// non-generic IDictionary for the cast to succeed.
			var concrete = type.IsInterface ? typeof(Dictionary<,>).MakeGenericType(keyValue) : type;
			var dictionary = (IDictionary)Activator.CreateInstance(concrete, true);
			foreach (var entry in entries)
				dictionary[ConvertKey(entry.Key, keyValue[0])] = ConvertValue(entry.Value, keyValue[1]);
			return dictionary;
		}

		/// <summary>
		/// Inverse of ReflectionSerializer.KeyToString. For example, "42" becomes int 42 and "Red"
		/// becomes the enum member of that name.
		/// </summary>
		static object ConvertKey(string key, Type type)
		{
			if (type == typeof(string) || type == typeof(object))
				return key;
			if (type.IsEnum)
				return Enum.Parse(type, key);
			return Convert.ChangeType(key, type, CultureInfo.InvariantCulture);
		}

		static object ConvertCollection(object raw, Type type, Type elementType)
		{
			var list = AsList(raw, type);
			// An array has a fixed size, so it is created at the list's count and filled by index.
			if (type.IsArray)
			{
				var array = Array.CreateInstance(elementType, list.Count);
				for (int i = 0; i < list.Count; i++)
					array.SetValue(ConvertValue(list[i], elementType), i);
				return array;
			}
			// An interface becomes List<T>; a concrete type is created directly. Add is looked up
			// on ICollection<T>, so explicit implementations of Add are still reached. The
			// argument array is reused for every call.
			var concrete = type.IsInterface ? typeof(List<>).MakeGenericType(elementType) : type;
			var collection = Activator.CreateInstance(concrete, true);
			var add = typeof(ICollection<>).MakeGenericType(elementType).GetMethod("Add");
			var arguments = new object[1];
			foreach (var element in list)
			{
				arguments[0] = ConvertValue(element, elementType);
				add.Invoke(collection, arguments);
			}
			return collection;
		}
	}
}
