/*
 * Decides which members of a type are saved, and reads and writes them. FindMembers builds the
 * list once per type for each of two modes, serialization and property list, and caches it under a
 * lock. Member hides whether a value lives in a field or an auto-property. Serialize and
 * Deserialize send ReflectionSerializable instances through their virtual methods, which by
 * default come back to SerializeMembers and DeserializeMembers. A per-type registry of custom
 * deserializers is kept here for ReflectionDeserializer.ConvertValue.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;

namespace Rebar.Saving
{
	/// <summary>
	/// The members that ReflectionSerializer and ReflectionDeserializer read and write: the instance fields of every
	/// visibility and the auto-properties with a setter, walking the base classes first, in declaration order. A class may
	/// narrow this with SerializationInclusionStrategy; [Serialize] brings a member back, [DoNotSerialize] and
	/// [NonSerialized] leave it out.
	/// </summary>
	public static class ReflectionSerialization
	{
		/// <summary>
		/// Wraps either a field or an auto-property, reading its attributes once when it is
		/// created.
		/// </summary>
		internal sealed class Member
		{
			public readonly string Name;
			public readonly Type Type;
			public readonly bool Optional;
			public readonly bool IgnoreNonTrivialValue;
			public readonly TrivialValueAttribute TrivialValue;
			/// <summary>
			/// Exactly one of these is set, and it selects the access path in GetValue and
			/// SetValue.
			/// </summary>
			readonly FieldInfo field;
			readonly PropertyInfo property;

			public Member(FieldInfo field)
				: this(field.Name, field.FieldType, field)
			{
				this.field = field;
			}

			public Member(PropertyInfo property)
				: this(property.Name, property.PropertyType, property)
			{
				this.property = property;
			}

			Member(string name, Type type, MemberInfo info)
			{
				Name = name;
				Type = type;
				Optional = info.IsDefined(typeof(OptionalAttribute), true);
				IgnoreNonTrivialValue = info.IsDefined(typeof(IgnoreNonTrivialValueAttribute), true);
				TrivialValue = info.GetCustomAttribute<TrivialValueAttribute>(true);
			}

			public object GetValue(object target)
			{
				// Non-public getters are accepted; FindMembers only keeps auto-properties, and
				// those always have a getter.
				return field != null ? field.GetValue(target) : property.GetGetMethod(true).Invoke(target, null);
			}

			public void SetValue(object target, object value)
			{
				// For a boxed struct target, the change lands in the box itself.
				if (field != null)
					field.SetValue(target, value);
				else
					property.GetSetMethod(true).Invoke(target, new object[] { value });
			}
		}

		/// <summary>
		/// Shared registry; every access locks it.
		/// </summary>
		static readonly Dictionary<Type, Func<object, object>> deserializers = new Dictionary<Type, Func<object, object>>();
		static readonly Dictionary<Type, Member[]> members = new Dictionary<Type, Member[]>();
		/// <summary>
		/// Kept apart from members because the property-list mode uses other attributes and can
		/// give a different list for the same type.
		/// </summary>
		static readonly Dictionary<Type, Member[]> plistMembers = new Dictionary<Type, Member[]>();

		public static Func<object, object> GetDeserializer<T>()
		{
			return GetDeserializer(typeof(T));
		}

		/// <summary>Sets the function that makes a T from its parsed form (a dictionary for an object); it may return null to leave it to the default.</summary>
		public static void SetDeserializer<T>(Func<object, object> deserializer)
		{
			lock (deserializers)
			{
				// Passing null removes the registration.
				if (deserializer == null)
					deserializers.Remove(typeof(T));
				else
					deserializers[typeof(T)] = deserializer;
			}
		}

		internal static Func<object, object> GetDeserializer(Type type)
		{
			lock (deserializers)
			{
				Func<object, object> deserializer;
				return deserializers.TryGetValue(type, out deserializer) ? deserializer : null;
			}
		}

		/// <summary>The custom deserializer of the declared type, after running its class constructor, which may register it.</summary>
		internal static Func<object, object> FindDeserializer(Type type)
		{
			// Running the static constructor first means a type that registers its deserializer
			// there is found even if nothing has touched the type yet. The runtime runs it at most
			// once.
			RuntimeHelpers.RunClassConstructor(type.TypeHandle);
			return GetDeserializer(type);
		}

		/// <summary>Reads the members of target from the deserializer; a ReflectionSerializable reads itself.</summary>
		public static void Deserialize(object target, IDeserializer deserializer)
		{
			if (target == null)
				throw new ArgumentNullException("target");
			var serializable = target as ReflectionSerializable;
			if (serializable != null)
				serializable.Deserialize(deserializer);
			else
				DeserializeMembers(target, deserializer);
		}

		/// <summary>Writes the members of source to the serializer; a ReflectionSerializable writes itself.</summary>
		public static void Serialize(object source, ISerializer serializer)
		{
			if (source == null)
				throw new ArgumentNullException("source");
			var serializable = source as ReflectionSerializable;
			if (serializable != null)
				serializable.Serialize(serializer);
			else
				SerializeMembers(source, serializer);
		}

		internal static void SerializeMembers(object source, ISerializer serializer)
		{
			foreach (var member in GetMembers(source.GetType()))
				serializer.Serialize(member.Name, member.GetValue(source), member.Type);
		}

		internal static void DeserializeMembers(object target, IDeserializer deserializer)
		{
			foreach (var member in GetMembers(target.GetType()))
			{
				// A missing member without [Optional] throws. A missing optional member keeps
				// whatever the constructor or initializer set. A present null is assigned as null.
				if (deserializer.Contains(member.Name))
					member.SetValue(target, deserializer.Deserialize(member.Name, member.Type));
				else if (!member.Optional)
					throw new SerializationException("Missing value for " + target.GetType().Name + "." + member.Name);
			}
		}

		internal static Member[] GetMembers(Type type)
		{
			return GetMembers(type, members, false);
		}

		/// <summary>The members that a property list holds: as for serialization, but narrowed by PlistInclusionStrategy and [PlistIgnore].</summary>
		internal static Member[] GetPlistMembers(Type type)
		{
			return GetMembers(type, plistMembers, true);
		}

		static Member[] GetMembers(Type type, Dictionary<Type, Member[]> cache, bool plist)
		{
			// FindMembers runs inside the lock, so each type's list is built once and later calls
			// share the same array.
			lock (cache)
			{
				Member[] result;
				if (!cache.TryGetValue(type, out result))
				{
					result = FindMembers(type, plist);
					cache[type] = result;
				}
				return result;
			}
		}

		static Member[] FindMembers(Type type, bool plist)
		{
			var hierarchy = new List<Type>();
			// Insert at 0 orders the classes from the base down, so base members come first. The
			// walk stops before object and ValueType.
			for (var t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
				hierarchy.Insert(0, t);

			var result = new List<Member>();
			var names = new HashSet<string>();
			const BindingFlags declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			foreach (var t in hierarchy)
			{
				// Each class in the hierarchy uses its own strategy attribute, read without
				// inheritance, or else includes everything. A derived class's strategy does not
				// change its base's members.
				var fieldLevel = InclusionStrategyLevel.All;
				var propertyLevel = InclusionStrategyLevel.All;
				var strategy = t.GetCustomAttribute<SerializationInclusionStrategyAttribute>(false);
				var plistStrategy = t.GetCustomAttribute<PlistInclusionStrategyAttribute>(false);
				// Each mode reads only its own strategy attribute; the other one is ignored.
				if (!plist && strategy != null)
				{
					fieldLevel = strategy.IncludeFields;
					propertyLevel = strategy.IncludeProperties;
				}
				else if (plist && plistStrategy != null)
				{
					fieldLevel = plistStrategy.IncludeFields;
					propertyLevel = plistStrategy.IncludeProperties;
				}

				var fields = t.GetFields(declared);
				// Sorting by metadata token gives a fixed order, since reflection does not
				// guarantee the order that GetFields returns.
				Array.Sort(fields, (a, b) => a.MetadataToken.CompareTo(b.MetadataToken));
				foreach (var field in fields)
				{
					// Names starting with "<" are auto-property backing fields, which are picked
					// up as properties below. [NonSerialized] fields and delegates are skipped.
					if (field.Name.StartsWith("<") || field.IsNotSerialized || typeof(Delegate).IsAssignableFrom(field.FieldType))
						continue;
					if (!Included(field, field.IsPublic, fieldLevel, plist))
						continue;
					Add(result, names, new Member(field), t);
				}

				var properties = t.GetProperties(declared);
				Array.Sort(properties, (a, b) => a.MetadataToken.CompareTo(b.MetadataToken));
				foreach (var property in properties)
				{
					var getter = property.GetGetMethod(true);
					var setter = property.GetSetMethod(true);
					// Only auto-properties with a setter are kept, recognised by their backing
					// field. Get-only and computed properties are skipped.
					if (setter == null || t.GetField("<" + property.Name + ">k__BackingField", declared) == null)
						continue;
					// A property counts as public only if both of its accessors are public.
					if (!Included(property, getter.IsPublic && setter.IsPublic, propertyLevel, plist))
						continue;
					Add(result, names, new Member(property), t);
				}
			}
			return result.ToArray();
		}

		static bool Included(MemberInfo info, bool isPublic, InclusionStrategyLevel level, bool plist)
		{
			// The exclusion attribute is checked first, so [DoNotSerialize] wins over [Serialize].
			// In plist mode only [PlistIgnore] excludes, and [Serialize] has no effect there.
			if (info.IsDefined(plist ? typeof(PlistIgnoreAttribute) : typeof(DoNotSerializeAttribute), true))
				return false;
			if (!plist && info.IsDefined(typeof(SerializeAttribute), true))
				return true;
			// Any level other than All or Public leaves the member out.
			return level == InclusionStrategyLevel.All || (level == InclusionStrategyLevel.Public && isPublic);
		}

		static void Add(List<Member> result, HashSet<string> names, Member member, Type declaringType)
		{
			// Names key the JSON object, so two members with the same name in the hierarchy throw.
			// This includes a private field in a base class and a field of the same name in a
			// derived class.
			if (!names.Add(member.Name))
				throw new InvalidOperationException("Two serialized members named " + member.Name + " in " + declaringType.FullName);
			result.Add(member);
		}
	}
}
