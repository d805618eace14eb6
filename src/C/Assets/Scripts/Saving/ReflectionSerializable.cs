/*
 * Gives save-data classes default reflection-driven behaviour over the members that
 * ReflectionSerialization.GetMembers lists. It provides validation that logs failures into one
 * static log, a test for data beyond a fresh state, deep comparison, and the Serialize/Deserialize
 * hooks that ReflectionSerialization calls. Each walk branches on the runtime value. A SecureValue
 * decides for itself. A nested ReflectionSerializable is reached through its virtual method, so
 * overrides apply. Strings, primitives and enums are leaves. Dictionaries and other enumerables
 * are walked element by element, and remaining objects are walked member by member.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Rebar.Util;

namespace Rebar.Saving
{
	/// <summary>
	/// Base of the save data. By default its members (see ReflectionSerialization) are serialized, validated,
	/// tested for nontrivial data and compared by reflection; subclasses override what needs more.
	/// </summary>
	public partial class ReflectionSerializable
	{
		/// <summary>
		/// Shared by every instance and thread, so each access locks it. It grows until
		/// ClearValidationLog empties it.
		/// </summary>
		static readonly StringBuilder validationLog = new StringBuilder();

		public static string ValidationLog
		{
			get
			{
				lock (validationLog)
				{
					return validationLog.ToString();
				}
			}
		}

		public static void ClearValidationLog()
		{
			lock (validationLog)
			{
				validationLog.Length = 0;
			}
		}

		protected static void LogValidationFailure(string message)
		{
			lock (validationLog)
			{
				validationLog.AppendLine(message);
			}
		}

		/// <summary>Validates the nested serializables and SecureValues, also those in collections, and logs the ones that fail.</summary>
		public virtual bool Validate()
		{
			bool valid = true;
			// Does not stop at the first failure, so every failing member is logged. A nested
			// serializable logs its own members as well, so one failure gives a line at each
			// level.
			foreach (var member in ReflectionSerialization.GetMembers(GetType()))
			{
				if (!ValidateValue(member.GetValue(this)))
				{
					LogValidationFailure(GetType().Name + "." + member.Name + " failed validation");
					valid = false;
				}
			}
			return valid;
		}

		static bool ValidateValue(object value)
		{
			if (value == null)
				return true;
			if (value is SecureValue)
				return ((SecureValue)value).Validate();
			var serializable = value as ReflectionSerializable;
			if (serializable != null)
				return serializable.Validate();
			// Strings are checked before IEnumerable so that they are not walked as characters.
			if (value is string)
				return true;
			var dictionary = value as IDictionary;
			// Only a dictionary's values are validated; its keys are not.
			if (dictionary != null)
				value = dictionary.Values;
			var enumerable = value as IEnumerable;
			// Other values, such as numbers, enums and structs, count as valid without looking at
			// their members.
			if (enumerable == null)
				return true;
			bool valid = true;
			foreach (var element in enumerable)
				valid &= ValidateValue(element);
			return valid;
		}

		/// <summary>
		/// Whether any member holds more than a new game would: a value other than its [TrivialValue] or its default,
		/// a collection that is not empty, a nested serializable with nontrivial data. [IgnoreNonTrivialValue] members are skipped.
		/// </summary>
		public virtual bool HasNontrivialData()
		{
			foreach (var member in ReflectionSerialization.GetMembers(GetType()))
			{
				if (member.IgnoreNonTrivialValue)
					continue;
				var value = member.GetValue(this);
				// A [TrivialValue] replaces the general test. For example, a member marked
				// [TrivialValue(1)] is trivial when it holds 1, not 0.
				if (member.TrivialValue != null)
				{
					if (DiffersFromTrivialValue(value, member.TrivialValue.Value, member.Type))
						return true;
				}
				else if (IsNontrivial(value))
				{
					return true;
				}
			}
			return false;
		}

		static bool DiffersFromTrivialValue(object value, object trivial, Type type)
		{
			if (value is SecureValue)
				return ((SecureValue)value).HasNontrivialData(trivial);
			// Both null counts as equal; only one null counts as different.
			if (value == null || trivial == null)
				return value != trivial;
			// Attribute arguments arrive as their literal type, such as a boxed int for a long or
			// enum member, and a boxed int 1 does not Equal 1L. The value is converted to the
			// member's type first; if conversion throws, the original is kept and compared as is.
			if (trivial.GetType() != type)
			{
				try
				{
					trivial = type.IsEnum ? Enum.ToObject(type, trivial) : Convert.ChangeType(trivial, type, CultureInfo.InvariantCulture);
				}
				catch (Exception)
				{
				}
			}
			return !value.Equals(trivial);
		}

		static bool IsNontrivial(object value)
		{
			if (value == null)
				return false;
			if (value is SecureValue)
				return ((SecureValue)value).HasNontrivialData();
			var serializable = value as ReflectionSerializable;
			if (serializable != null)
				return serializable.HasNontrivialData();
			// Any non-null string counts as nontrivial, including an empty one.
			if (value is string)
				return true;
			var collection = value as ICollection;
			// A collection uses its count; another enumerable is started once to see whether it
			// yields anything.
			if (collection != null)
				return collection.Count > 0;
			var enumerable = value as IEnumerable;
			if (enumerable != null)
				return enumerable.GetEnumerator().MoveNext();
			var type = value.GetType();
			// These are compared with their type's default: 0, false, the zero enum value or
			// DateTime.MinValue.
			if (type.IsPrimitive || type.IsEnum || value is DateTime)
				return !value.Equals(Activator.CreateInstance(type));
			// Other structs and classes are nontrivial if any of their members is.
			foreach (var member in ReflectionSerialization.GetMembers(type))
			{
				if (IsNontrivial(member.GetValue(value)))
					return true;
			}
			return false;
		}

		/// <summary>Whether other holds different data: compares the members deeply.</summary>
		public virtual bool DiffersFrom(ReflectionSerializable other)
		{
			// A different runtime type counts as different even when the members match.
			if (other == null || other.GetType() != GetType())
				return true;
			return MembersDiffer(this, other);
		}

		static bool MembersDiffer(object a, object b)
		{
			foreach (var member in ReflectionSerialization.GetMembers(a.GetType()))
			{
				if (ValuesDiffer(member.GetValue(a), member.GetValue(b)))
					return true;
			}
			return false;
		}

		internal static bool ValuesDiffer(object a, object b)
		{
			if (a == null || b == null)
				return a != b;
			// Different runtime types always differ, for example a List<int> and an int[] holding
			// the same numbers.
			if (a.GetType() != b.GetType())
				return true;
			if (a is SecureValue)
				return !SecureValuesEqual((SecureValue)a, (SecureValue)b);
			var serializable = a as ReflectionSerializable;
			if (serializable != null)
				return serializable.DiffersFrom((ReflectionSerializable)b);
			if (a is string || a.GetType().IsPrimitive || a.GetType().IsEnum || a is DateTime)
				return !a.Equals(b);
			var dictionaryA = a as IDictionary;
			if (dictionaryA != null)
			{
				var dictionaryB = (IDictionary)b;
				// Compares the counts first, then looks up each key of a in b, so entry order does
				// not matter.
				if (dictionaryA.Count != dictionaryB.Count)
					return true;
				foreach (DictionaryEntry entry in dictionaryA)
				{
					if (!dictionaryB.Contains(entry.Key) || ValuesDiffer(entry.Value, dictionaryB[entry.Key]))
						return true;
				}
				return false;
			}
			var enumerableA = a as IEnumerable;
			if (enumerableA != null)
			{
				var enumeratorA = enumerableA.GetEnumerator();
				var enumeratorB = ((IEnumerable)b).GetEnumerator();
				// Other enumerables are compared in lockstep, so order matters and any difference
				// in length differs. Two sets holding the same items in a different enumeration
				// order count as different.
				while (true)
				{
					bool hasA = enumeratorA.MoveNext();
					bool hasB = enumeratorB.MoveNext();
					if (hasA != hasB)
						return true;
					if (!hasA)
						return false;
					if (ValuesDiffer(enumeratorA.Current, enumeratorB.Current))
						return true;
				}
			}
			// A type with its own Equals is compared with it; otherwise its members are compared
			// one by one.
			if (OverridesEquals(a.GetType()))
				return !a.Equals(b);
			return MembersDiffer(a, b);
		}

		/// <summary>
		/// Compares the int values. If either conversion throws InvalidOperationException, the two
		/// count as unequal.
		/// </summary>
		static bool SecureValuesEqual(SecureValue a, SecureValue b)
		{
			try
			{
				return (int)a == (int)b;
			}
			catch (InvalidOperationException)
			{
				return false;
			}
		}

		internal static bool OverridesEquals(Type type)
		{
			// GetMethod finds the most derived public Equals(object). One declared on object or
			// ValueType is the default, so plain structs are compared member by member rather than
			// through ValueType's own comparison.
			var equals = type.GetMethod("Equals", new[] { typeof(object) });
			return equals != null && equals.DeclaringType != typeof(object) && equals.DeclaringType != typeof(ValueType);
		}

		/// <summary>
		/// The default writes the members in GetMembers order; subclasses can override it to write
		/// more or other data.
		/// </summary>
		public virtual void Serialize(ISerializer serializer)
		{
			ReflectionSerialization.SerializeMembers(this, serializer);
		}

		public virtual void Deserialize(IDeserializer deserializer)
		{
			ReflectionSerialization.DeserializeMembers(this, deserializer);
		}
	}
}
