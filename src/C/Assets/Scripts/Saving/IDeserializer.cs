using System;

namespace Rebar.Saving
{
	public interface IDeserializer
	{
		bool Contains(string name);

		/// <summary>Reads one member of the object being deserialized as the given type.</summary>
		object Deserialize(string name, Type type);
	}
}
