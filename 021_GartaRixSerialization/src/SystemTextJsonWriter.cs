using System;
using System.Buffers.Text;
using System.IO;
using System.Text.Json;
using System.Threading.Tasks;

namespace GartaRix.Serialization
{
    /// <summary>
    /// Fluent IJsonWriter over Utf8JsonWriter; every method returns this so calls can be chained,
    /// and output may stay buffered until Flush or FlushAsync.
    /// </summary>
    public class SystemTextJsonWriter : IJsonWriter
    {
        readonly Utf8JsonWriter _writer;

        public SystemTextJsonWriter(Stream stream, bool indented = false)
        {
            // Writes UTF-8 bytes directly to the stream; indentation is fixed for the life of the
            // writer.
            _writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Indented = indented });
        }

        public SystemTextJsonWriter(TextWriter writer, bool indented = false)
        {
            // Text output goes through BufferTextWriter, which decodes each chunk from UTF-8 and
            // passes it to the TextWriter.
            _writer = new Utf8JsonWriter(new BufferTextWriter(writer), new JsonWriterOptions { Indented = indented });
        }

        /// <summary>
        /// Flushes the written Json to the underlying output.
        /// </summary>
        public IJsonWriter Flush()
        {
            // Pushes buffered bytes to the stream or BufferTextWriter; skipping this can leave
            // trailing output unwritten.
            _writer.Flush();
            return this;
        }

        /// <summary>
        /// Asynchronously flushes the written Json to the underlying output.
        /// </summary>
        public async Task<IJsonWriter> FlushAsync()
        {
            await _writer.FlushAsync();
            return this;
        }

        /// <summary>
        /// Writes an end of array.
        /// </summary>
        public IJsonWriter WriteEndArray()
        {
            // Utf8JsonWriter checks nesting by default and throws if no array is open.
            _writer.WriteEndArray();
            return this;
        }

        /// <summary>
        /// Writes the specified end of JSON object.
        /// </summary>
        public IJsonWriter WriteEndObject()
        {
            // Throws under the default validation if no object is open or a property name has no
            // value.
            _writer.WriteEndObject();
            return this;
        }

        /// <summary>
        /// Writes a property name with the specified Json character.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="value">A <see cref="char"/> value.</param>
        public IJsonWriter WriteProperty(string propertyName, char value)
        {
            // Each WriteProperty overload writes the name and value as a pair, so they cannot be
            // split by another call.
            _writer.WritePropertyName(propertyName);
            // A char has no JSON type of its own, so it is written as a one-character string.
            _writer.WriteStringValue(value.ToString());
            return this;
        }

        /// <summary>
        /// Writes a property name with the specified Json byte.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="value">A <see cref="byte"/> value.</param>
        public IJsonWriter WriteProperty(string propertyName, byte value)
        {
            _writer.WritePropertyName(propertyName);
            // byte values widen to the library's integer number overloads.
            _writer.WriteNumberValue(value);
            return this;
        }

        /// <summary>
        /// Writes a property name with the specified Json short.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="value">A <see cref="short"/> value.</param>
        public IJsonWriter WriteProperty(string propertyName, short value)
        {
            _writer.WritePropertyName(propertyName);
            _writer.WriteNumberValue(value);
            return this;
        }

        /// <summary>
        /// Writes a property name with the specified Json int.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="value">A <see cref="int"/> value.</param>
        public IJsonWriter WriteProperty(string propertyName, int value)
        {
            _writer.WritePropertyName(propertyName);
            _writer.WriteNumberValue(value);
            return this;
        }

        /// <summary>
        /// Writes a property name with the specified Json uint.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="value">A <see cref="uint"/> value.</param>
        public IJsonWriter WriteProperty(string propertyName, uint value)
        {
            _writer.WritePropertyName(propertyName);
            // Unsigned values keep their full range; a ulong above long.MaxValue is still written
            // as a plain number.
            _writer.WriteNumberValue(value);
            return this;
        }

        /// <summary>
        /// Writes a property name with the specified Json long.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="value">A <see cref="long"/> value.</param>
        public IJsonWriter WriteProperty(string propertyName, long value)
        {
            _writer.WritePropertyName(propertyName);
            _writer.WriteNumberValue(value);
            return this;
        }

        /// <summary>
        /// Writes a property name with the specified Json ulong.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="value">A <see cref="ulong"/> value.</param>
        public IJsonWriter WriteProperty(string propertyName, ulong value)
        {
            _writer.WritePropertyName(propertyName);
            _writer.WriteNumberValue(value);
            return this;
        }

        /// <summary>
        /// Writes a property name with the specified Json float.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="value">A <see cref="float"/> value.</param>
        public IJsonWriter WriteProperty(string propertyName, float value)
        {
            _writer.WritePropertyName(propertyName);
            // Utf8JsonWriter throws for NaN and infinities, so only finite floats and doubles can
            // be written.
            _writer.WriteNumberValue(value);
            return this;
        }

        /// <summary>
        /// Writes a property name with the specified Json double.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="value">A <see cref="double"/> value.</param>
        public IJsonWriter WriteProperty(string propertyName, double value)
        {
            _writer.WritePropertyName(propertyName);
            // NaN and infinity throw here too, as for float.
            _writer.WriteNumberValue(value);
            return this;
        }

        /// <summary>
        /// Writes a property name with the specified Json decimal.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="value">A <see cref="decimal"/> value.</param>
        public IJsonWriter WriteProperty(string propertyName, decimal value)
        {
            _writer.WritePropertyName(propertyName);
            // Decimal keeps its exact digits, for example 1.10 stays 1.10.
            _writer.WriteNumberValue(value);
            return this;
        }

        /// <summary>
        /// Writes a property name with the specified Json string.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="value">A <see cref="string"/> value.</param>
        public IJsonWriter WriteProperty(string propertyName, string value)
        {
            _writer.WritePropertyName(propertyName);
            // A null string is written as JSON null rather than throwing.
            _writer.WriteStringValue(value);
            return this;
        }

        /// <summary>
        /// Writes a property name with the specified Json <see cref="bool"/> value.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="value">A <see cref="bool"/> value.</param>
        public IJsonWriter WriteProperty(string propertyName, bool value)
        {
            _writer.WritePropertyName(propertyName);
            _writer.WriteBooleanValue(value);
            return this;
        }

        /// <summary>
        /// Writes a property name with the specified Json <see cref="DateTime"/>.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="value">A <see cref="DateTime"/> value.</param>
        public IJsonWriter WriteProperty(string propertyName, DateTime value)
        {
            _writer.WritePropertyName(propertyName);
            // The library writes DateTime as an ISO 8601 string.
            _writer.WriteStringValue(value);
            return this;
        }

        /// <summary>
        /// Writes a property name with the specified Json <see cref="DateTimeOffset"/> string.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="value">A <see cref="DateTimeOffset"/> value.</param>
        public IJsonWriter WriteProperty(string propertyName, DateTimeOffset value)
        {
            _writer.WritePropertyName(propertyName);
            // DateTimeOffset is written as an ISO 8601 string that includes its offset.
            _writer.WriteStringValue(value);
            return this;
        }

        /// <summary>
        /// Writes a property name with the specified Json <see cref="TimeSpan"/> string.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="value">A <see cref="TimeSpan"/> value.</param>
        public IJsonWriter WriteProperty(string propertyName, TimeSpan value)
        {
            _writer.WritePropertyName(propertyName);
            // TimeSpan has no library overload here, so ToString's constant format is used; 90
            // minutes becomes "01:30:00".
            _writer.WriteStringValue(value.ToString());
            return this;
        }

        /// <summary>
        /// Writes a property name with the specified Json <see cref="Guid"/>.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="value">A <see cref="Guid"/> value.</param>
        public IJsonWriter WriteProperty(string propertyName, Guid value)
        {
            _writer.WritePropertyName(propertyName);
            // The Guid is written in its standard hyphenated form.
            _writer.WriteStringValue(value);
            return this;
        }

        /// <summary>
        /// Writes a property name with the specified property name and a Base64 value.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="value">A value.</param>
        public IJsonWriter WritePropertyBase64(string propertyName, ReadOnlySpan<byte> value)
        {
            _writer.WritePropertyName(propertyName);
            // The bytes are written Base64-encoded as a JSON string; an empty span gives an empty
            // string.
            _writer.WriteBase64StringValue(value);
            return this;
        }

        /// <summary>
        /// Writes a property name with the specified property name and a Base64 value.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        /// <param name="value">A value.</param>
        public IJsonWriter WritePropertyBase64(string propertyName, Memory<byte> value)
        {
            // Memory is turned into a span so both overloads share one encoding path.
            return WritePropertyBase64(propertyName, value.Span);
        }

        /// <summary>
        /// Writes a property name.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        public IJsonWriter WritePropertyName(string propertyName)
        {
            // Must be followed by exactly one value or a start of object or array before the next
            // property.
            _writer.WritePropertyName(propertyName);
            return this;
        }

        /// <summary>
        /// Writes a property name with a null value.
        /// </summary>
        /// <param name="propertyName">The name of the property.</param>
        public IJsonWriter WritePropertyNull(string propertyName)
        {
            _writer.WritePropertyName(propertyName);
            // Writes an explicit null, unlike SystemTextJsonSerializer, which writes nothing for a
            // null instance.
            _writer.WriteNullValue();
            return this;
        }

        /// <summary>
        /// Writes the start array value.
        /// </summary>
        public IJsonWriter WriteStartArray()
        {
            _writer.WriteStartArray();
            return this;
        }

        /// <summary>
        /// Writes the start of a JSON object value.
        /// </summary>
        public IJsonWriter WriteStartObject()
        {
            _writer.WriteStartObject();
            return this;
        }

        /// <summary>
        /// Writes the particular character as a Json string value.
        /// </summary>
        /// <param name="value">A <see cref="char"/> value.</param>
        public IJsonWriter WriteValue(char value)
        {
            // Written as a one-character string, as in the property overload.
            _writer.WriteStringValue(value.ToString());
            return this;
        }

        /// <summary>
        /// Writes the particular byte as a Json number value.
        /// </summary>
        /// <param name="value">A <see cref="byte"/> value.</param>
        public IJsonWriter WriteValue(byte value)
        {
            _writer.WriteNumberValue(value);
            return this;
        }

        /// <summary>
        /// Writes the particular <see cref="short"/> as a Json number value.
        /// </summary>
        /// <param name="value">A <see cref="short"/> value.</param>
        public IJsonWriter WriteValue(short value)
        {
            _writer.WriteNumberValue(value);
            return this;
        }

        /// <summary>
        /// Writes the particular number as a Json number value.
        /// </summary>
        /// <param name="value">A <see cref="int"/> value.</param>
        public IJsonWriter WriteValue(int value)
        {
            _writer.WriteNumberValue(value);
            return this;
        }

        /// <summary>
        /// Writes the particular <see cref="uint"/> as a Json number value.
        /// </summary>
        /// <param name="value">A <see cref="uint"/> value.</param>
        public IJsonWriter WriteValue(uint value)
        {
            _writer.WriteNumberValue(value);
            return this;
        }

        /// <summary>
        /// Writes the particular <see cref="long"/> as a Json number value.
        /// </summary>
        /// <param name="value">A <see cref="long"/> value.</param>
        public IJsonWriter WriteValue(long value)
        {
            _writer.WriteNumberValue(value);
            return this;
        }

        /// <summary>
        /// Writes the particular <see cref="ulong"/> as a Json number value.
        /// </summary>
        /// <param name="value">A <see cref="ulong"/> value.</param>
        public IJsonWriter WriteValue(ulong value)
        {
            _writer.WriteNumberValue(value);
            return this;
        }

        /// <summary>
        /// Writes the particular <see cref="float"/> as a Json number value.
        /// </summary>
        /// <param name="value">A <see cref="float"/> value.</param>
        public IJsonWriter WriteValue(float value)
        {
            _writer.WriteNumberValue(value);
            return this;
        }

        /// <summary>
        /// Writes the particular <see cref="double"/> as a Json number value.
        /// </summary>
        /// <param name="value">A <see cref="double"/> value.</param>
        public IJsonWriter WriteValue(double value)
        {
            _writer.WriteNumberValue(value);
            return this;
        }

        /// <summary>
        /// Writes the particular <see cref="decimal"/> as a Json number value.
        /// </summary>
        /// <param name="value">A <see cref="decimal"/> value.</param>
        public IJsonWriter WriteValue(decimal value)
        {
            _writer.WriteNumberValue(value);
            return this;
        }

        /// <summary>
        /// Writes the particular string as a Json string value.
        /// </summary>
        /// <param name="value">A <see cref="string"/> value.</param>
        public IJsonWriter WriteValue(string value)
        {
            _writer.WriteStringValue(value);
            return this;
        }

        /// <summary>
        /// Writes the particular <see cref="bool"/> as a Json value boolean.
        /// </summary>
        /// <param name="value">A <see cref="bool"/> value.</param>
        public IJsonWriter WriteValue(bool value)
        {
            _writer.WriteBooleanValue(value);
            return this;
        }

        /// <summary>
        /// Writes the particular <see cref="DateTime"/> as a Json value string.
        /// </summary>
        /// <param name="value">A <see cref="DateTime"/> value.</param>
        public IJsonWriter WriteValue(DateTime value)
        {
            _writer.WriteStringValue(value);
            return this;
        }

        /// <summary>
        /// Writes the particular <see cref="DateTimeOffset"/> as a Json value string.
        /// </summary>
        /// <param name="value">A <see cref="DateTimeOffset"/> value.</param>
        public IJsonWriter WriteValue(DateTimeOffset value)
        {
            _writer.WriteStringValue(value);
            return this;
        }

        /// <summary>
        /// Writes the particular <see cref="TimeSpan"/> as a Json value string.
        /// </summary>
        /// <param name="value">A <see cref="TimeSpan"/> value.</param>
        public IJsonWriter WriteValue(TimeSpan value)
        {
            // Uses TimeSpan.ToString's constant format, as in the property overload.
            _writer.WriteStringValue(value.ToString());
            return this;
        }

        /// <summary>
        /// Writes the particular <see cref="Guid"/> as a Json value string.
        /// </summary>
        /// <param name="value">A <see cref="Guid"/> value.</param>
        public IJsonWriter WriteValue(Guid value)
        {
            _writer.WriteStringValue(value);
            return this;
        }

        /// <summary>
        /// Writes the particular value as a Base64 string value.
        /// </summary>
        /// <param name="value">A value.</param>
        public IJsonWriter WriteValueBase64(ReadOnlySpan<byte> value)
        {
            // Bytes are Base64-encoded into a JSON string.
            _writer.WriteBase64StringValue(value);
            return this;
        }

        /// <summary>
        /// Writes the particular value as a Base64 string value.
        /// </summary>
        /// <param name="value">A value.</param>
        public IJsonWriter WriteValueBase64(Memory<byte> value)
        {
            return WriteValueBase64(value.Span);
        }

        /// <summary>
        /// Writes a Json null value.
        /// </summary>
        public IJsonWriter WriteValueNull()
        {
            _writer.WriteNullValue();
            return this;
        }
    }
}
