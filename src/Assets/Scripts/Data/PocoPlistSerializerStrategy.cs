/*
 * Serialisation tries the known types first, declines nulls, strings, collections and primitives
 * by returning false, and otherwise copies each plist member's raw value into a dictionary keyed
 * by member name. Deserialisation recurses through the target type, converting nested arrays,
 * generic lists, generic dictionaries and member dictionaries element by element.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Rebar.Saving;

/// <summary>
/// Turns plain objects into property-list values (a dictionary of their members, honouring PlistInclusionStrategy
/// and [PlistIgnore]) and property-list values back into objects of a given type.
/// </summary>
public class PocoPlistSerializerStrategy : IPlistSerializerStrategy
{
    public virtual bool TrySerializeNonPrimitiveObject(object input, out object output)
    {
        if (TrySerializeKnownTypes(input, out output))
            return true;
        // This check must follow the known-type one: enums, Guids and TimeSpans pass it and would
        // otherwise be turned into member dictionaries.
        if (input == null || input is string || input is IEnumerable || input.GetType().IsPrimitive)
        {
            output = null;
            return false;
        }
        var dict = new Dictionary<string, object>();
        foreach (var member in ReflectionSerialization.GetPlistMembers(input.GetType()))
            dict[member.Name] = member.GetValue(input);
        output = dict;
        return true;
    }

    protected virtual bool TrySerializeKnownTypes(object input, out object output)
    {
        if (input is Enum || input is Guid)
        {
            output = input.ToString();
            return true;
        }
        if (input is TimeSpan)
        {
            // One second becomes 10000000 ticks; DeserializeObject reverses this with
            // TimeSpan.FromTicks.
            output = ((TimeSpan)input).Ticks;
            return true;
        }
        output = null;
        return false;
    }

    public virtual object DeserializeObject(object value, Type type)
    {
        // Asking for object returns the value untouched, nested dictionaries included.
        if (value == null || type == typeof(object))
            return value;
        var underlying = Nullable.GetUnderlyingType(type);
        if (underlying != null)
            return DeserializeObject(value, underlying);
        if (type.IsEnum)
            return value is string ? Enum.Parse(type, (string)value) : Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
        if (type == typeof(Guid))
            return new Guid(value.ToString());
        if (type == typeof(TimeSpan))
            return TimeSpan.FromTicks(Convert.ToInt64(value, CultureInfo.InvariantCulture));
        // Collections fall through even when the type already matches, so their elements still get
        // converted.
        if (type.IsInstanceOfType(value) && !(value is IDictionary) && !(value is IList))
            return value;
        if (type.IsPrimitive || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime))
            return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        if (type.IsArray)
        {
            var list = (IList)value;
            var array = Array.CreateInstance(type.GetElementType(), list.Count);
            for (int i = 0; i < list.Count; ++i)
                array.SetValue(DeserializeObject(list[i], type.GetElementType()), i);
            return array;
        }
        if (type.IsGenericType && value is IDictionary && typeof(IDictionary).IsAssignableFrom(type))
        {
            var arguments = type.GetGenericArguments();
            var dictionary = (IDictionary)Activator.CreateInstance(type, true);
            foreach (DictionaryEntry entry in (IDictionary)value)
                dictionary[DeserializeObject(entry.Key, arguments[0])] = DeserializeObject(entry.Value, arguments[1]);
            return dictionary;
        }
        if (type.IsGenericType && value is IList && typeof(IList).IsAssignableFrom(type))
        {
            var elementType = type.GetGenericArguments()[0];
            var list = (IList)Activator.CreateInstance(type, true);
            foreach (var element in (IList)value)
                list.Add(DeserializeObject(element, elementType));
            return list;
        }
        // Anything left must be a string-keyed member dictionary; members it lacks keep the
        // constructor's defaults, and extra keys are ignored.
        var members = value as IDictionary<string, object>;
        if (members == null)
            throw new InvalidCastException("Cannot make a " + type.Name + " from " + value.GetType().Name);
        // The true argument also allows a non-public parameterless constructor.
        var result = Activator.CreateInstance(type, true);
        foreach (var member in ReflectionSerialization.GetPlistMembers(type))
        {
            object memberValue;
            if (members.TryGetValue(member.Name, out memberValue))
                member.SetValue(result, DeserializeObject(memberValue, member.Type));
        }
        return result;
    }
}
