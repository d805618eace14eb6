/*
 * Extension helpers for loosely typed dictionaries, mostly string-to-object maps. They read a key
 * as a requested type and return a default instead of throwing. The typed getters try a direct
 * cast, then Convert.ChangeType, and swallow conversion errors; the shorter Get overloads forward
 * to the three-parameter one. Other helpers walk or create nested child dictionaries, coerce a
 * value into a list, and merge, hash, overwrite or compare dictionaries.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Rebar.Util
{
    public static class DictionaryExtensions
    {

        /// <summary>
        /// Returns defaultValue for a null dictionary, a missing key, or a value that can be
        /// neither cast nor converted to R. For example, a stored string "42" read as int converts
        /// to 42, while "abc" falls back to the default.
        /// </summary>
        public static R Get<R, K, V>(
            this IDictionary<K, V> dict,
            K key,
            [Optional]R defaultValue) where R : V
        {
            if (dict == null) return defaultValue;

            V v;
            if (dict.TryGetValue(key, out v))
            {
                if (v is R) return (R)v;
                try
                {
                    // Convert.ChangeType throws for values that are not IConvertible or cannot be
                    // converted. Those exceptions are caught here, and the default is returned.
                    return (R)Convert.ChangeType(v, typeof(R));
                }
                catch (Exception)
                {
                }
            }
            return defaultValue;
        }

        public static R Get<R>(
            this IDictionary<string, object> dict,
            string key,
            R defaultValue = default(R))
        {
            return dict.Get<R, string, object>(key, defaultValue);
        }

        public static R Get<R, K>(
            this IDictionary<K, object> dict,
            K key,
            R defaultValue = default(R))
        {
            return dict.Get<R, K, object>(key, defaultValue);
        }

        /// <summary>
        /// defaultValue is used only if it actually is a V; otherwise default(V) is returned. A
        /// null or mistyped default is therefore silently replaced.
        /// </summary>
        public static V Get<K, V>(
            this IDictionary<K, V> dict,
            K key,
            object defaultValue = null)
        {
            V v;
            if (dict != null && dict.TryGetValue(key, out v))
            {
                return v;
            }
            return defaultValue is V ? (V)defaultValue : default(V);
        }

        /// <summary>
        /// Struct-only variant that also handles enums. A string is parsed by name with Enum.Parse,
        /// and any other value goes through Enum.ToObject, so a stored 3 becomes the enum value 3
        /// even if no member declares it. Parse or conversion failures return defaultValue.
        /// </summary>
        public static R GetValueType<R>(
            this Dictionary<string, object> dict,
            string key,
            [Optional]R defaultValue) where R : struct
        {
            if (dict == null) return defaultValue;

            object v;
            if (dict.TryGetValue(key, out v))
            {
                if (v is R) return (R)v;
                try
                {
                    if (typeof(R).IsEnum)
                    {
                        if (v is string)
                        {
                            return (R)Enum.Parse(typeof(R), (string)v);
                        }
                        else
                        {
                            return (R)Enum.ToObject(typeof(R), v);
                        }
                    }
                    else
                    {
                        return (R)Convert.ChangeType(v, typeof(R));
                    }
                }
                catch (Exception)
                {
                }
            }
            return defaultValue;
        }

        public static bool TryGetValue<R, K, V>(
            this IDictionary<K, V> dict,
            K key,
            out R value) where R : V
        {
            // value is reset to default(R) first so that it is defined on every false return.
            value = default(R);
            if (dict == null) return false;

            V v;
            if (dict.TryGetValue(key, out v))
            {
                if (v is R)
                {
                    value = (R)v;
                    return true;
                }
                try
                {
                    // If ChangeType throws, value still holds default(R) because the assignment
                    // never happened.
                    value = (R)Convert.ChangeType(v, typeof(R));
                    return true;
                }
                catch (Exception)
                {
                }
            }
            return false;
        }

        /// <summary>
        /// Coerces the stored value into a list, and returns null for a missing key. An existing
        /// List&lt;object&gt; is returned as is, not copied. A non-empty string is split on the
        /// separator when one is given. Strings and dictionaries are tested before IEnumerable so
        /// they are wrapped whole, not flattened into characters or entries. For example, "a,b"
        /// with ',' gives ["a","b"], and with the default '\0' gives ["a,b"].
        /// </summary>
        public static List<object> GetList<K>(this IDictionary<K, object> dict, K key, char separator = '\0')
        {
            object v;
            if (dict.TryGetValue(key, out v))
            {
                if (v is List<object>)
                {
                    return (List<object>)v;
                }
                else if (v is string && separator != 0 && ((string)v).Length > 0)
                {
                    return new List<object>(((string)v).Split(new char[] { separator }));
                }
                else if (v is string || v is IDictionary)
                {
                    var l = new List<object>();
                    l.Add(v);
                    return l;
                }
                else if (v is IEnumerable)
                {
                    return ((IEnumerable)v).Cast<object>().ToList();
                }
                else
                {
                    var l = new List<object>();
                    l.Add(v);
                    return l;
                }
            }
            return null;
        }

        /// <summary>
        /// Walks the key path and returns the nested dictionary, or dict itself when no keys are
        /// given. Any missing or non-dictionary step yields a new empty dictionary not attached to
        /// the parent, so writes to it are not stored.
        /// </summary>
        public static Dictionary<string, object> GetChildDictionary(this Dictionary<string, object> dict, params string[] keys)
        {
            var d = dict;
            for (int i = 0; i < keys.Length; i++)
            {
                d = d.Get<Dictionary<string, object>, string, object>(keys[i], null);
                if (d == null)
                {
                    return new Dictionary<string, object>();
                }
            }
            return d;
        }

        /// <summary>
        /// Like GetChildDictionary, but inserts an empty dictionary at each missing step, so the
        /// returned dictionary is attached to the tree. A step that holds a non-dictionary value
        /// fails the typed Get and is overwritten.
        /// </summary>
        public static Dictionary<string, object> CreateChildDictionary(this Dictionary<string, object> dict, params string[] keys)
        {
            var d = dict;
            for (int i = 0; i < keys.Length; i++)
            {
                var child = d.Get<Dictionary<string, object>, string, object>(keys[i], null);
                if (child == null)
                {
                    child = new Dictionary<string, object>();
                    d[keys[i]] = child;
                }
                d = child;
            }
            return d;
        }


        /// <summary>
        /// Builds a fresh T and copies me, then each of others, into it in order. Later
        /// dictionaries win on duplicate keys, and me is not modified. For example, {a:1} merged
        /// with {a:2, b:3} gives {a:2, b:3}.
        /// </summary>
        public static T MergeDictionary<T, K, V>(this T me, params IDictionary<K, V>[] others)
            where T : IDictionary<K, V>, new()
        {
            var subject = new T();
            foreach (var otherDict in new IDictionary<K, V>[] { me }.Concat(others))
            {
                foreach (var kvp in otherDict)
                {
                    subject[kvp.Key] = kvp.Value;
                }
            }
            return subject;
        }

        public static long DeepHashCode<K, V>(this Dictionary<K, V> dict)
        {
            long sum = 0;
            foreach (var k in dict.Keys)
            {
                // XORs the key and value hashes of each entry, with null values counting as 13.
                // Because XOR is commutative, the result does not depend on iteration order.
                sum ^= k.GetHashCode() ^ (dict[k] == null ? 13 : dict[k].GetHashCode());
            }
            return sum;
        }

        /// <summary>
        /// Replaces any existing entry for key instead of throwing the way Add alone would on a
        /// duplicate.
        /// </summary>
        public static void Put<K, V>(this Dictionary<K, V> dict, K key, V value)
        {
            if (dict.ContainsKey(key))
            {
                dict.Remove(key);
            }
            dict.Add(key, value);
        }

        /// <summary>
        /// If the counts match and every key of dict is in otherDict with an equal value, the key
        /// sets are the same, given both use the same key comparer. One direction of checking
        /// therefore suffices. Values are compared with comparer when given, otherwise with
        /// object.Equals.
        /// </summary>
        public static bool DictionaryEquals<K, V>(this Dictionary<K, V> dict, Dictionary<K, V> otherDict, IEqualityComparer<V> comparer = null)
        {
            if (otherDict == null) return false;
            if (dict.Count != otherDict.Count) return false;

            foreach (var kvp in dict)
            {
                V otherValue;
                if (!otherDict.TryGetValue(kvp.Key, out otherValue))
                {
                    return false;
                }
                if (comparer != null)
                {
                    if (!comparer.Equals(kvp.Value, otherValue))
                    {
                        return false;
                    }
                }
                else
                {
                    if (!object.Equals(kvp.Value, otherValue))
                    {
                        return false;
                    }
                }
            }
            return true;
        }
    }
}
