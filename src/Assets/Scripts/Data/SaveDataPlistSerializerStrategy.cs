/*
 * Extends the plist serializer with static, per-type conversion tables so save-data types can be
 * stored as plain plist values. The static constructor registers SecureValue to travel as an int.
 * Deserialization consults the table by requested type before deferring to the base class.
 * Serialization tries the base class first and falls back to the table. The tables are static, so
 * every instance shares the same registrations.
 */
using System;
using System.Collections.Generic;
using Rebar;
using Rebar.Util;
using UnityEngine;

public class SaveDataPlistSerializerStrategy : PocoPlistSerializerStrategy
{
    public new delegate object Serializer(object value);
    
    // Has to be a separate dictionary, because Dictionary<Type, object> isn't covariant
    private static Dictionary<Type, System.Func<object, object>> Deserializers;
    private static Dictionary<Type, Serializer> Serializers;
    
    public SaveDataPlistSerializerStrategy()
    {
    }
    
    static SaveDataPlistSerializerStrategy()
    {
        AddDeserializer<SecureValue>(
            obj =>
            {
                // Convert.ToInt32 accepts any convertible numeric, so a stored long 42 becomes int
                // 42. Values outside int range throw.
                int value = Convert.ToInt32(obj);
                return new SecureValue(value);
            });
            
        AddSerializer<SecureValue>(
            obj => (int)(SecureValue)obj);
            
    }
    
    
    public static void AddDeserializer<T>(Func<object, object> deserializer)
    {
        if (Deserializers == null)
        {
            Deserializers = new Dictionary<Type, System.Func<object, object>>();
        }
        // The indexer overwrites, so registering a type again replaces its earlier converter.
        Deserializers[typeof(T)] = deserializer;
    }
    
    public static void AddSerializer<T>(Serializer serializer)
    {
        if (Serializers == null)
        {
            Serializers = new Dictionary<Type, Serializer>();
        }
        Serializers[typeof(T)] = serializer;
    }
    
    public override object DeserializeObject(object value, Type type)
    {
        System.Func<object, object> deserializer;
        // Matches only the exact requested type; subclasses or interfaces of a registered type
        // fall through to the base.
        if (Deserializers != null && Deserializers.TryGetValue(type, out deserializer))
        {
            return deserializer(value);
        }
        return base.DeserializeObject(value, type);
    }
    
    protected override bool TrySerializeKnownTypes(object input, out object output)
    {
        // Base handling wins, so a registered serializer applies only to types the base does not
        // already know.
        if (!base.TrySerializeKnownTypes(input, out output))
        {
            if (Serializers != null)
            {
                Type type = input.GetType();
                Serializer serializer;
                // Looks up by the exact runtime type, not by assignable base types.
                if (Serializers.TryGetValue(type, out serializer))
                {
                    output = serializer(input);
                    return true;
                }
            }
            return false;
        }
        return true;
    }
}
