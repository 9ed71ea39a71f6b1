/*
 * Stores a value of T as a JSON string and turns a string read back into T. Any value that is not
 * a string, including null, reads back as default(T), which is null for reference types.
 */
using GartaRix.Serialization;
using System;
using System.Data;

namespace GartaRix.Data.Dapper.DataTypes
{
    public class JsonTypeHandler<T> : global::Dapper.SqlMapper.TypeHandler<T>
    {
        private readonly IJsonSerializer _jsonSerializer;

        public JsonTypeHandler(IJsonSerializer jsonSerializer)
        {
            _jsonSerializer = jsonSerializer ?? throw new ArgumentNullException(nameof(jsonSerializer));
        }

        public override void SetValue(IDbDataParameter parameter, T value)
        {
            parameter.Value = _jsonSerializer.SerializeAsString(value);
        }

        public override T Parse(object value)
        {
            if (value is string stringValue)
            {
                return _jsonSerializer.Deserialize<T>(stringValue);
            }

            return default(T);
        }
    }
}
