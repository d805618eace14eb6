/*
 * Attributes that tune which members ReflectionSerialization picks and how ReflectionSerializable
 * checks them. The strategy attributes are read from each class without inheritance, so they cover
 * only the members that class declares. The member attributes are read with inheritance switched
 * on.
 */
using System;

namespace Rebar.Saving
{
	/// <summary>The member may be missing when deserializing.</summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class OptionalAttribute : Attribute
	{
	}

	/// <summary>
	/// Leaves the member out of serialization and deserialization, and so out of every reflection
	/// walk over serialized members. It wins over [Serialize] and does not affect the property-list
	/// members.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class DoNotSerializeAttribute : Attribute
	{
	}

	/// <summary>Includes the member even when the inclusion strategy of its class leaves it out.</summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class SerializeAttribute : Attribute
	{
	}

	/// <summary>
	/// Sets the level of fields and of properties, taken separately, that are serialized from the
	/// class it marks.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
	public class SerializationInclusionStrategyAttribute : Attribute
	{
		public InclusionStrategyLevel IncludeFields { get; set; }
		public InclusionStrategyLevel IncludeProperties { get; set; }

		public SerializationInclusionStrategyAttribute(InclusionStrategyLevel includeFields, InclusionStrategyLevel includeProperties)
		{
			IncludeFields = includeFields;
			IncludeProperties = includeProperties;
		}
	}

	/// <summary>The value of the member for which HasNontrivialData considers it trivial.</summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class TrivialValueAttribute : Attribute
	{
		/// <summary>
		/// A constant, converted to the member's type when it is compared; for example a boxed int
		/// for a long member.
		/// </summary>
		public readonly object Value;

		public TrivialValueAttribute(object value)
		{
			Value = value;
		}
	}

	/// <summary>HasNontrivialData does not look at the member.</summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class IgnoreNonTrivialValueAttribute : Attribute
	{
	}

	/// <summary>
	/// Leaves the member out of the property-list members only.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public class PlistIgnoreAttribute : Attribute
	{
	}

	/// <summary>
	/// Property-list counterpart of SerializationInclusionStrategyAttribute; in that mode the
	/// serialization strategy is ignored.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct)]
	public class PlistInclusionStrategyAttribute : Attribute
	{
		public InclusionStrategyLevel IncludeFields { get; set; }
		public InclusionStrategyLevel IncludeProperties { get; set; }

		public PlistInclusionStrategyAttribute(InclusionStrategyLevel includeFields, InclusionStrategyLevel includeProperties)
		{
			IncludeFields = includeFields;
			IncludeProperties = includeProperties;
		}
	}
}
