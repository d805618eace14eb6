/*
 * Try-style conversion of non-primitive objects for serialization, and conversion back to a target
 * Type.
 */
using System;

public interface IPlistSerializerStrategy
{
	bool TrySerializeNonPrimitiveObject(object input, out object output);

	object DeserializeObject(object value, Type type);
}
