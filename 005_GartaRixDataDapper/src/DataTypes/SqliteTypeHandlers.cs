/*
 * Type handlers that adapt .NET types to what the SQLite provider stores. The integer handlers
 * convert whatever numeric value is read into the target width. Guids are stored as 16 bytes in
 * textual order, and strings are accepted when read. DateTimeOffset and TimeSpan are parsed from
 * text, with null becoming MinValue or Zero.
 */
using System;
using System.Data;
using Dapper;

namespace GartaRix.Data.Dapper.DataTypes
{
    public class SqliteInt16TypeHandler : BaseConvertTypeHandler<Int16>
    {
        public SqliteInt16TypeHandler()
        {
        }
    }

    public class SqliteInt32TypeHandler : BaseConvertTypeHandler<int>
    {
        public SqliteInt32TypeHandler()
        {
        }
    }
    public class SqliteByteTypeHandler : BaseConvertTypeHandler<byte>
    {
        public SqliteByteTypeHandler()
        {
        }
    }

    /// <summary>
    /// Convert.ChangeType turns, for example, a long 5 into an int 5. A value that does not fit in
    /// T makes it throw an OverflowException.
    /// </summary>
    public class BaseConvertTypeHandler<T> : SqlMapper.TypeHandler<T>
    {
        public override T Parse(object value)
        {
            return (T)Convert.ChangeType(value, typeof(T));
        }

        public override void SetValue(IDbDataParameter parameter, T value)
        {
            parameter.Value = value;
        }
    }

    public class SqliteGuidTypeHandler : SqlMapper.TypeHandler<Guid>
    {
        public override Guid Parse(object value)
        {
            if (value is byte[] byteValue)
            {
                // Guid.ToByteArray keeps the first three groups in reversed byte order. This swap
                // undoes that, so stored bytes match the written form. For
                // 00112233-4455-6677-8899-aabbccddeeff, ToByteArray gives 33 22 11 00 55 44 77 66
                // 88 99 …, and the swap yields 00 11 22 33 44 55 66 77 88 99 …. The swap is its
                // own inverse, so SetValue uses it too.
                return new Guid(new[] { byteValue[3], byteValue[2], byteValue[1], byteValue[0], byteValue[5], byteValue[4], byteValue[7], byteValue[6], byteValue[8], byteValue[9], byteValue[10], byteValue[11], byteValue[12], byteValue[13], byteValue[14], byteValue[15] });
            }

            if (value is string stringValue)
            {
                return Guid.Parse(stringValue);
            }

            // Any value that is neither bytes nor a string, including null, ends up here.
            throw new Exception("Unsupported GUID storage format");
        }

        public override void SetValue(IDbDataParameter parameter, Guid value)
        {
            var x = value.ToByteArray();
            var byteValue = new[] { x[3], x[2], x[1], x[0], x[5], x[4], x[7], x[6], x[8], x[9], x[10], x[11], x[12], x[13], x[14], x[15] };
            parameter.Value = byteValue;
        }
    }

    public class SqliteDateTimeOffsetTypeHandler : SqlMapper.TypeHandler<DateTimeOffset>
    {
        public override DateTimeOffset Parse(object value)
        {
            if (value == null)
            {
                return DateTimeOffset.MinValue;
            }

            // Parses the value's text with the current culture's rules.
            return DateTimeOffset.Parse(value.ToString());
        }

        public override void SetValue(IDbDataParameter parameter, DateTimeOffset value)
        {
            parameter.Value = value;
        }
    }

    public class SqliteTimeSpanTypeHandler : SqlMapper.TypeHandler<TimeSpan>
    {
        public override TimeSpan Parse(object value)
        {
            if (value == null)
            {
                return TimeSpan.Zero;
            }

            return TimeSpan.Parse(value.ToString());
        }

        public override void SetValue(IDbDataParameter parameter, TimeSpan value)
        {
            parameter.Value = value;
        }
    }
}
