/*
 * Compares an original and a new value and records each mismatch as a Difference with a dotted
 * path and string forms of both sides. Scalars go through AddNewIfDifferent. Collections go
 * through CollectEnumerableDifferences, which pairs elements by position and names them by index.
 * Dictionaries go through CollectDictionaryDifferences, which pairs entries by key. The generic
 * overloads only wrap their typed callbacks as object callbacks and forward to the non-generic
 * ones, which supply defaults and do the walking. Results are appended to a caller-owned list, and
 * callers can pass their own adder to recurse into nested values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using Rebar.Util;
using UnityEngine;

namespace Rebar.Saving
{
	[DebuggerDisplay("[Difference: Path={Path}; OriginalValue={OriginalValue}; NewValue={NewValue}]")]
	public class Difference
	{
		public readonly string Path;
		public readonly string OriginalValue;
		public readonly string NewValue;
		
		public Difference(string path, string originalValue, string newValue)
		{
			Path = path;
			OriginalValue = originalValue;
			NewValue = newValue;
		}
		
		public override string ToString()
		{
			return String.Format("[Difference: Path={0}; OriginalValue={1}, NewValue={2}]", Path, OriginalValue, NewValue);
		}

		/// <summary>
		/// A null or empty prefix marks the root, so AppendPath("", "gold") gives gold and
		/// AppendPath("inventory", "3") gives inventory.3.
		/// </summary>
		public static string AppendPath(string prefix, string name)
		{
			if (String.IsNullOrEmpty(prefix))
			{
				//first part of the path
				return name;
			}
			return prefix + "." + name;
		}
		
		/// <summary>
		/// Null on both sides counts as equal; otherwise Equals on the original decides, so a null
		/// original against a non-null new value is always recorded. With no formatter,
		/// StringUtil.SafeToString renders both sides.
		/// </summary>
		public static void AddNewIfDifferent<T>(List<Difference> differences, string prefix, string name, T originalValue, T newValue, Func<T, string> toString = null)
		{
			if (originalValue == null && newValue == null)
			{
				return; //equal
			}
			if (originalValue != null && originalValue.Equals(newValue))
			{
				return; //considered equal by Equals, may have the same string value anyway
			}
			if (toString == null)
			{
				toString = (o) => StringUtil.SafeToString(o);
			}
			differences.Add(new Difference(AppendPath(prefix, name), toString(originalValue), toString(newValue)));
		}
		
		/// <summary>
		/// Signature for per-element callbacks, letting callers compare nested values under
		/// prefix.name instead of by Equals.
		/// </summary>
		public delegate void DifferenceAdder<T>(List<Difference> differences, string prefix, string name, T originalValue, T newValue);
		
		//null is a valid value for originalValue and newValue
		public static void CollectEnumerableDifferences<T>(List<Difference> differences, string listPrefix, IEnumerable<T> originalValue, IEnumerable<T> newValue, Func<T, string> toString = null, DifferenceAdder<T> elementDifferenceAdder = null)
		{
			//create wrappers so we can use non-generic methods
			Func<object, string> toStringWrapper = null;
			// Casting back to T maps a null object to default(T), so for value types a missing
			// element reaches the typed callbacks as the default. With int lists {1, 2, 3} against
			// {1, 2}, a custom adder sees index 2 as 3 against 0.
			if (toString != null)
			{
				toStringWrapper = (o) => toString(o == null ? default(T) : (T)o);
			}
			DifferenceAdder<object> adderWrapper = null;
			if (elementDifferenceAdder != null)
			{
				adderWrapper = (ldifferences, lprefix, lname, loriginalValue, lnewValue) =>
				{
					elementDifferenceAdder(ldifferences, lprefix, lname, loriginalValue == null ? default(T) : (T)loriginalValue, lnewValue == null ? default(T) : (T)lnewValue);
				};
			}
			CollectEnumerableDifferences(differences, listPrefix, (IEnumerable)originalValue, (IEnumerable)newValue, toStringWrapper, adderWrapper);
		}
		
		//null is a valid value for originalValue and newValue
		public static void CollectEnumerableDifferences(List<Difference> differences, string listPrefix, IEnumerable originalValue, IEnumerable newValue, Func<object, string> toString = null, DifferenceAdder<object> elementDifferenceAdder = null)
		{
			if (toString == null)
			{
				toString = (o) => StringUtil.SafeToString(o);
			}
			if (elementDifferenceAdder == null)
			{
				elementDifferenceAdder = (ldifferences, lprefix, lname, loriginalValue, lnewValue) =>
				{
					AddNewIfDifferent(ldifferences, lprefix, lname, loriginalValue, lnewValue, toString);
				};
			}
			// When exactly one side is null, the whole collection becomes one Difference at
			// listPrefix, with both sides rendered by EnumerableToString, instead of
			// element-by-element entries.
			if ((newValue == null) != (originalValue == null))
			{
				//one is null, different
				differences.Add(new Difference(listPrefix, EnumerableToString(originalValue, toString), EnumerableToString(newValue, toString)));
				return;
			}
			if (originalValue == null)
			{
				//both are null, equal
				return;
			}
			var originalEnumerator = originalValue.GetEnumerator();
			var newEnumerator = newValue.GetEnumerator();
			bool originalDoneIterating = false;
			bool newDoneIterating = false;
			int index = 0;
			// Walks both enumerators in lockstep. For {a, b, c} against {a, x}: index 0 compares
			// equal, index 1 records listPrefix.1 as b to x, and index 2 is passed with null as
			// the new side. The next pass finds both exhausted, compares nothing and ends the
			// loop.
			do
			{
				//once at the end and done iterating, we stop calling MoveNext (since some iterators may not like being called again).
				originalDoneIterating = originalDoneIterating || !originalEnumerator.MoveNext(); 
				newDoneIterating = newDoneIterating || !newEnumerator.MoveNext();
				string name = index.ToString();
				if (originalDoneIterating == false && newDoneIterating == false)
				{
					//compare element at that index
					elementDifferenceAdder(differences, listPrefix, name, originalEnumerator.Current, newEnumerator.Current);
				}
				else if (originalDoneIterating == false)
				{
					//new is missing
					elementDifferenceAdder(differences, listPrefix, name, originalEnumerator.Current, null);
				}
				else if (newDoneIterating == false)
				{
					//original is missing
					elementDifferenceAdder(differences, listPrefix, name, null, newEnumerator.Current);
				}
				index += 1;
			} while (originalDoneIterating == false || newDoneIterating == false);
		}
		
		/// <summary>
		/// Renders elements as {e1, e2}. The trailing separator is cut only when at least one
		/// element was appended, so an empty collection gives {} and null gives null.
		/// </summary>
		private static string EnumerableToString(IEnumerable enumerable, Func<object, string> toString)
		{
			if (enumerable == null)
			{
				return "null";
			}
			StringBuilder builder = new StringBuilder();
			builder.Append("{");
			foreach (var element in enumerable)
			{
				builder.Append(toString(element));
				builder.Append(", ");
			}
			if (builder.Length > 1)
			{
				builder.Length -= 2;
			}
			builder.Append("}");
			return builder.ToString();
		}
		
		//null is a valid value for originalValue and newValue
		public static void CollectDictionaryDifferences<K, V>(List<Difference> differences, string dictionaryPrefix, IDictionary<K, V> originalValue, IDictionary<K, V> newValue, Func<K, string> keyToString = null, Func<V, string> valueToString = null, DifferenceAdder<V> valueDifferenceAdder = null)
		{
			//create wrappers so we can use non-generic methods
			Func<object, string> keyToStringWrapper = null;
			// Same null-to-default mapping as the enumerable overload, so a removed int value
			// reaches a custom adder as 0.
			if (keyToString != null)
			{
				keyToStringWrapper = (o) => keyToString(o == null ? default(K) : (K)o);
			}
			Func<object, string> valueToStringWrapper = null;
			if (valueToString != null)
			{
				valueToStringWrapper = (o) => valueToString(o == null ? default(V) : (V)o);
			}
			DifferenceAdder<object> adderWrapper = null;
			if (valueDifferenceAdder != null)
			{
				adderWrapper = (ldifferences, lprefix, lname, loriginalValue, lnewValue) =>
				{
					valueDifferenceAdder(ldifferences, lprefix, lname, loriginalValue == null ? default(V) : (V)loriginalValue, lnewValue == null ? default(V) : (V)lnewValue);
				};
			}
			CollectDictionaryDifferences(differences, dictionaryPrefix, (IDictionary)originalValue, (IDictionary)newValue, keyToStringWrapper, valueToStringWrapper, adderWrapper);
		}
		
		//null is a valid value for originalValue and newValue
		public static void CollectDictionaryDifferences(List<Difference> differences, string dictionaryPrefix, IDictionary originalValue, IDictionary newValue, Func<object, string> keyToString = null, Func<object, string> valueToString = null, DifferenceAdder<object> valueDifferenceAdder = null)
		{
			if (keyToString == null)
			{
				keyToString = (v) => StringUtil.SafeToString(v);
			}
			if (valueToString == null)
			{
				valueToString = (v) => StringUtil.SafeToString(v);
			}
			if (valueDifferenceAdder == null)
			{
				valueDifferenceAdder = (ldifferences, lprefix, lname, loriginalValue, lnewValue) =>
				{
					AddNewIfDifferent(ldifferences, lprefix, lname, loriginalValue, lnewValue, valueToString);
				};
			}
			if ((newValue == null) != (originalValue == null))
			{
				//one is null, different
				differences.Add(new Difference(dictionaryPrefix, DictionaryToString(originalValue, keyToString, valueToString), DictionaryToString(newValue, keyToString, valueToString)));
				return;
			}
			if (originalValue == null)
			{
				//both are null, equal
				return;
			}
			//look in the new dictionary for obvious extensions
			foreach (var key in newValue.Keys)
			{
				valueDifferenceAdder(differences, dictionaryPrefix, keyToString(key), originalValue[key], newValue[key]);
			}
			//look in the original dictionary to report removed values
			foreach (var key in originalValue.Keys)
			{
				if (newValue.Contains(key) == false)
				{
					valueDifferenceAdder(differences, dictionaryPrefix, keyToString(key), originalValue[key], null);
				}
			}
		}
		
		/// <summary>
		/// Renders entries as {k1=v1, k2=v2} in the dictionary's enumeration order, trimming the
		/// separator the same way EnumerableToString does.
		/// </summary>
		private static string DictionaryToString(IDictionary dict, Func<object, string> keyToString, Func<object, string> valueToString)
		{
			if (dict == null)
			{
				return "null";
			}
			StringBuilder builder = new StringBuilder();
			builder.Append("{");
			foreach (DictionaryEntry element in dict)
			{
				builder.Append(keyToString(element.Key));
				builder.Append("=");
				builder.Append(valueToString(element.Value));
				builder.Append(", ");
			}
			if (builder.Length > 1)
			{
				builder.Length -= 2;
			}
			builder.Append("}");
			return builder.ToString();
		}
	}
}
