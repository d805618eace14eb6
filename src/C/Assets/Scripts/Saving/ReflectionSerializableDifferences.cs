/*
 * Lists where one save object differs from another, as path, old and new text. CollectDifferences
 * walks the members, and AddDifferences branches on each value. Nested serializables recurse
 * through the virtual method. Dictionaries and enumerables go to the Difference helpers with a
 * callback into AddDifferences for each entry. Other composite objects recurse member by member,
 * and leaves are compared with ValuesDiffer. The context is passed down unchanged.
 */
using System.Collections;
using System.Collections.Generic;
using Rebar.Util;

namespace Rebar.Saving
{
	public partial class ReflectionSerializable
	{
		/// <summary>Adds to differences each member, list element or dictionary entry that differs from original, under its path.</summary>
		public virtual void CollectDifferences(ReflectionSerializable original, List<Difference> differences, string prefix, CollectDifferencesContext context = null)
		{
			// With no original or a different type, the whole object is one difference at prefix,
			// shown as text.
			if (original == null || original.GetType() != GetType())
			{
				differences.Add(new Difference(prefix, StringUtil.SafeToString(original), StringUtil.SafeToString(this)));
				return;
			}
			foreach (var member in ReflectionSerialization.GetMembers(GetType()))
				AddDifferences(differences, prefix, member.Name, member.GetValue(original), member.GetValue(this), context);
		}

		static void AddDifferences(List<Difference> differences, string prefix, string name, object originalValue, object newValue, CollectDifferencesContext context)
		{
			// A null on either side or a change of type is passed to Difference.AddNewIfDifferent,
			// with the name not yet appended to the prefix.
			if (originalValue == null || newValue == null || originalValue.GetType() != newValue.GetType())
			{
				Difference.AddNewIfDifferent(differences, prefix, name, originalValue, newValue);
				return;
			}
			var path = Difference.AppendPath(prefix, name);
			var serializable = newValue as ReflectionSerializable;
			if (serializable != null)
			{
				serializable.CollectDifferences((ReflectionSerializable)originalValue, differences, path, context);
				return;
			}
			// The callback captures context so that entries inside collections keep passing it
			// down.
			Difference.DifferenceAdder<object> adder = (ldifferences, lprefix, lname, loriginalValue, lnewValue) =>
				AddDifferences(ldifferences, lprefix, lname, loriginalValue, lnewValue, context);
			var type = newValue.GetType();
			// Leaves are compared whole. Strings would otherwise be walked as characters, and any
			// type with its own Equals counts as a leaf even if it is a collection.
			bool leaf = newValue is SecureValue || newValue is string || type.IsPrimitive || type.IsEnum || OverridesEquals(type);
			if (!leaf && newValue is IDictionary)
			{
				Difference.CollectDictionaryDifferences(differences, path, (IDictionary)originalValue, (IDictionary)newValue, null, null, adder);
				return;
			}
			if (!leaf && newValue is IEnumerable)
			{
				Difference.CollectEnumerableDifferences(differences, path, (IEnumerable)originalValue, (IEnumerable)newValue, null, adder);
				return;
			}
			if (!leaf)
			{
				foreach (var member in ReflectionSerialization.GetMembers(type))
					AddDifferences(differences, path, member.Name, member.GetValue(originalValue), member.GetValue(newValue), context);
				return;
			}
			// A leaf adds one entry, and only when the values differ.
			if (ValuesDiffer(originalValue, newValue))
				differences.Add(new Difference(path, StringUtil.SafeToString(originalValue), StringUtil.SafeToString(newValue)));
		}
	}
}
