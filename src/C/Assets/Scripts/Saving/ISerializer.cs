using System;

namespace Rebar.Saving
{
	public interface ISerializer
	{
		/// <summary>Writes one member of the object being serialized.</summary>
		void Serialize(string name, object value, Type type);
	}
}
