using System;
using System.IO;
using System.Threading.Tasks;

namespace GartaRix.Serialization
{
    // <summary>
    // Json writer.
    // </summary>
    public interface IJsonWriter
    {
        // <summary>
        // Flushes the remaining buffered bytes in the underlying System.IO.TextWriter.
        // </summary>
        // <returns>
        // This Json writer.
        // </returns>
        IJsonWriter Flush();

        // <summary>
        // Flushes the remaining buffered bytes in the underlying System.IO.Stream.
        // </summary>
        // <returns>
        // A task that represents the flush operation.
        // </returns>
        Task<IJsonWriter> FlushAsync();

        // <summary>
        // Writes the beginning of a Json object.
        // </summary>
        // <returns>
        // This Json writer.
        // </returns>
        IJsonWriter WriteStartObject();

        // <summary>
        // Writes the end of a Json object.
        // </summary>
        // <returns>
        // This Json writer.
        // </returns>
        IJsonWriter WriteEndObject();

        // <summary>
        // Writes the beginning of a Json array.
        // </summary>
        // <returns>
        // This Json writer.
        // </returns>
        IJsonWriter WriteStartArray();

        // <summary>
        // Writes the end of a Json array.
        // </summary>
        // <returns>
        // This Json writer.
        // </returns>
        IJsonWriter WriteEndArray();

        // <summary>
        // Writes the property name of a name/value pair of a Json object.
        // </summary>
        // <param name="propertyName">
        // The property name
        // </param>
        // <returns>
        // This Json writer.
        // </returns>
        IJsonWriter WritePropertyName(string propertyName);

        // <summary>
        // Writes a value of a name/value pair of a Json object.
        // </summary>
        // <param name="propertyName">
        // The property name
        // </param>
        // <param name="value">
        // The property value.
        // </param>
        // <returns>
        // This Json writer.
        // </returns>
        IJsonWriter WriteProperty(string propertyName, char value);
        /// <summary>
        /// Each overload writes a name/value pair, differing only in the value type written.
        /// </summary>
        IJsonWriter WriteProperty(string propertyName, byte value);
        IJsonWriter WriteProperty(string propertyName, short value);
        IJsonWriter WriteProperty(string propertyName, int value);
        IJsonWriter WriteProperty(string propertyName, uint value);
        IJsonWriter WriteProperty(string propertyName, long value);
        IJsonWriter WriteProperty(string propertyName, ulong value);
        IJsonWriter WriteProperty(string propertyName, float value);
        IJsonWriter WriteProperty(string propertyName, double value);
        IJsonWriter WriteProperty(string propertyName, decimal value);
        /// <summary>
        /// A string overload exists alongside WritePropertyNull, which writes an explicit null
        /// value.
        /// </summary>
        IJsonWriter WriteProperty(string propertyName, string value);
        IJsonWriter WriteProperty(string propertyName, bool value);
        /// <summary>
        /// Date and time values come as DateTime, DateTimeOffset and TimeSpan; how each is
        /// formatted is left to the implementation.
        /// </summary>
        IJsonWriter WriteProperty(string propertyName, DateTime value);
        IJsonWriter WriteProperty(string propertyName, DateTimeOffset value);
        IJsonWriter WriteProperty(string propertyName, TimeSpan value);
        /// <summary>
        /// Guid gets its own overload so callers need not convert it to a string first.
        /// </summary>
        IJsonWriter WriteProperty(string propertyName, Guid value);

        // <summary>
        // Writes base-64 encoded text of a name/value pair of a Json object.
        // </summary>
        // <param name="propertyName">
        // The property name
        // </param>
        // <param name="value">
        // The binary value.
        // </param>
        // <returns>
        // This Json writer.
        // </returns>
        IJsonWriter WritePropertyBase64(string propertyName, ReadOnlySpan<byte> value);

        // <summary>
        // Writes base-64 encoded text of a name/value pair of a Json object.
        // </summary>
        // <param name="propertyName">
        // The string name/key.
        // </param>
        // <param name="value">
        // binary value.
        // </param>
        // <returns>
        // This Json writer.
        // </returns>
        IJsonWriter WritePropertyBase64(string propertyName, Memory<byte> value);

        // <summary>
        // Writes a null valued name/value pair of a Json object.
        // </summary>
        // <param name="propertyName">
        // The property name.
        // </param>
        // <returns>
        // This Json writer.
        // </returns>
        IJsonWriter WritePropertyNull(string propertyName);


        // <summary>
        // writes an unnamed value to a json writer
        // </summary>
        // <param name="value">
        // The value to write.
        // </param>
        // <returns>
        // This Json writer.
        // </returns>
        IJsonWriter WriteValue(char value);
        /// <summary>
        /// Unnamed values go into the current array or follow a WritePropertyName call.
        /// </summary>
        IJsonWriter WriteValue(byte value);
        IJsonWriter WriteValue(short value);
        IJsonWriter WriteValue(int value);
        IJsonWriter WriteValue(uint value);
        IJsonWriter WriteValue(long value);
        IJsonWriter WriteValue(ulong value);
        IJsonWriter WriteValue(float value);
        IJsonWriter WriteValue(double value);
        IJsonWriter WriteValue(decimal value);
        /// <summary>
        /// WriteValueNull is the way to write a null value without a name.
        /// </summary>
        IJsonWriter WriteValue(string value);
        IJsonWriter WriteValue(bool value);
        IJsonWriter WriteValue(DateTime value);
        IJsonWriter WriteValue(DateTimeOffset value);
        IJsonWriter WriteValue(TimeSpan value);
        /// <summary>
        /// Binary data is not written through these overloads; WriteValueBase64 covers it.
        /// </summary>
        IJsonWriter WriteValue(Guid value);


        // <summary>
        // Writes an unamed base-64 encoded text value an IJsonWriter
        // </summary>
        // <param name="value">
        // The binary value.
        // </param>
        // <returns>
        // This Json writer.
        // </returns>
        IJsonWriter WriteValueBase64(ReadOnlySpan<byte> value);

        // <summary>
        // Writes an unamed base-64 encoded text value an IJsonWriter
        // </summary>
        // <param name="value">
        // The binary value.
        // </param>
        // <returns>
        // This Json writer.
        // </returns>
        IJsonWriter WriteValueBase64(Memory<byte> value);

        // <summary>
        // Writes an unnamed null value.
        // </summary>
        // <returns>
        // This Json writer.
        // </returns>
        IJsonWriter WriteValueNull();
    }
}
