/*
 * Stores any value as a JSON string and deserializes string values into the requested type. A
 * non-string value yields a new instance from the type's parameterless constructor.
 */
using System;
using System.Data;
using GartaRix.Serialization;

namespace GartaRix.Data.Dapper.DataTypes
{
    public class JsonTypeHandler : global::Dapper.SqlMapper.ITypeHandler
    {
        private readonly IJsonSerializer _jsonSerializer;

        public JsonTypeHandler(IJsonSerializer jsonSerializer)
        {
            _jsonSerializer = jsonSerializer ?? throw new ArgumentNullException(nameof(jsonSerializer));
        }

        public void SetValue(IDbDataParameter parameter, object value)
        {
            parameter.Value = _jsonSerializer.SerializeAsString(value);
        }

        public object Parse(Type destinationType, object value)
        {
            if (value is string stringValue)
            {
                return _jsonSerializer.Deserialize(destinationType, stringValue);
            }

            // Throws if destinationType has no public parameterless constructor.
            return Activator.CreateInstance(destinationType);
        }
    }
}
