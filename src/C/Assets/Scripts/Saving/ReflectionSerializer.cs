/*
 * Writes an object graph as compact JSON through Json.NET, recursing in WriteValue. Objects go
 * through ReflectionSerialization.Serialize, which calls back into Serialize for each member to
 * write its name and value into the open JSON object. The output is what ReflectionDeserializer
 * reads: enums by name, a DateTime as an encoded long, and dictionaries as objects with string
 * keys in sorted order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Rebar.Util;

namespace Rebar.Saving
{
	/// <summary>
	/// Writes objects as JSON: an object's members (see ReflectionSerialization) under their names, a dictionary
	/// with its keys in ordinal order, so that the same data always gives the same text.
	/// </summary>
	public class ReflectionSerializer : ISerializer
	{
		/// <summary>
		/// One writer serves the whole recursion, including the members written through Serialize.
		/// </summary>
		readonly JsonWriter writer;

		ReflectionSerializer(JsonWriter writer)
		{
			this.writer = writer;
		}

		public static string SerializeToJSON(object obj)
		{
			var text = new StringWriter(CultureInfo.InvariantCulture);
			using (var writer = new JsonTextWriter(text))
			{
				writer.Formatting = Formatting.None;
				writer.Culture = CultureInfo.InvariantCulture;
				// Disposing the writer flushes it; the StringWriter's text can still be read
				// afterwards.
				new ReflectionSerializer(writer).WriteValue(obj);
			}
			return text.ToString();
		}

		public void Serialize(string name, object value, Type type)
		{
			writer.WritePropertyName(name);
			WriteValue(value);
		}

		/// <summary>The ticks of a DateTime with its Kind in the two top bits.</summary>
		internal static long EncodeDateTime(DateTime date)
		{
			// Ticks never exceed 62 bits, so the kind fits above them. Local (2) sets the sign
			// bit, giving a negative long that DecodeDateTime reads back with a logical shift.
			return date.Ticks | ((long)date.Kind << 62);
		}

		internal static string KeyToString(object key)
		{
			if (key is string)
				return (string)key;
			// Enum keys are written by name, matching Enum.Parse in
			// ReflectionDeserializer.ConvertKey.
			if (key is Enum)
				return key.ToString();
			var formattable = key as IFormattable;
			// Invariant formatting keeps keys culture-independent; for example 1.5 is written as
			// "1.5", never "1,5".
			if (formattable != null)
				return formattable.ToString(null, CultureInfo.InvariantCulture);
			return key.ToString();
		}

		void WriteValue(object value)
		{
			if (value == null)
			{
				writer.WriteNull();
				return;
			}
			if (value is SecureValue)
			{
				// A SecureValue is written as a plain int, which ConvertValue reads back with
				// Convert.ToInt32.
				writer.WriteValue((int)(SecureValue)value);
				return;
			}
			if (value is string)
			{
				writer.WriteValue((string)value);
				return;
			}
			if (value is Enum)
			{
				writer.WriteValue(value.ToString());
				return;
			}
			switch (Type.GetTypeCode(value.GetType()))
			{
				case TypeCode.Boolean:
					writer.WriteValue((bool)value);
					return;
				case TypeCode.SByte:
				case TypeCode.Byte:
				case TypeCode.Int16:
				case TypeCode.UInt16:
				case TypeCode.Int32:
				case TypeCode.UInt32:
				case TypeCode.Int64:
					// The smaller integers are widened to long. ulong has its own case so that
					// values above long.MaxValue keep their value.
					writer.WriteValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
					return;
				case TypeCode.UInt64:
					writer.WriteValue((ulong)value);
					return;
				case TypeCode.Single:
					writer.WriteValue((float)value);
					return;
				case TypeCode.Double:
					writer.WriteValue((double)value);
					return;
				case TypeCode.DateTime:
					writer.WriteValue(EncodeDateTime((DateTime)value));
					return;
			}
			var dictionary = value as IDictionary;
			if (dictionary != null)
			{
				var entries = new List<KeyValuePair<string, object>>();
				foreach (DictionaryEntry entry in dictionary)
					entries.Add(new KeyValuePair<string, object>(KeyToString(entry.Key), entry.Value));
				// Ordinal sorting makes the output independent of the dictionary's enumeration
				// order.
				entries.Sort((a, b) => string.CompareOrdinal(a.Key, b.Key));
				writer.WriteStartObject();
				foreach (var entry in entries)
				{
					writer.WritePropertyName(entry.Key);
					WriteValue(entry.Value);
				}
				writer.WriteEndObject();
				return;
			}
			var enumerable = value as IEnumerable;
			// A ReflectionSerializable that is also enumerable is written as an object of members.
			if (enumerable != null && !(value is ReflectionSerializable))
			{
				writer.WriteStartArray();
				foreach (var element in enumerable)
					WriteValue(element);
				writer.WriteEndArray();
				return;
			}
			// Everything else becomes an object whose members are written through Serialize.
			writer.WriteStartObject();
			ReflectionSerialization.Serialize(value, this);
			writer.WriteEndObject();
		}
	}
}
