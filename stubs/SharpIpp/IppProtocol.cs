// Stands in for SharpIpp's protocol reader/writer (SharpIpp is not served): reads an IPP request
// and writes an IPP response in the binary encoding of RFC 8010, using only the BCL.
using System;
using System.Buffers.Binary;
using System.IO;
using System.Text;
using SharpIpp.Model;

namespace SharpIpp.Protocol
{
    /// <summary>Operation codes (RFC 8011 section 5.4.15).</summary>
    public enum Operation : short
    {
        PrintJob = 0x0002,
        CancelJob = 0x0008,
        GetJobAttributes = 0x0009,
        GetJobs = 0x000A,
        GetPrinterAttributes = 0x000B,
    }

    public class IppProtocol
    {
        private const byte EndOfAttributesTag = 0x03;
        private const byte MemberAttrNameTag = 0x4A;

        /// <summary>
        /// Reads the header, every attribute group and the document data that follows. Operation
        /// and job attributes are kept; other groups are read and dropped. Additional values
        /// (empty name) get the name of the attribute before them.
        /// </summary>
        public IppRequestMessage ReadIppRequest(Stream stream)
        {
            var reader = new BinaryReader(stream, Encoding.UTF8, true);
            var message = new IppRequestMessage
            {
                Version = ReadInt16(reader) & 0xFFFF,
                IppOperation = (IppOperation)ReadInt16(reader),
                RequestId = ReadInt32(reader)
            };
            System.Collections.Generic.List<IppAttribute> group = null;
            string lastName = null;
            while (true)
            {
                int tag = stream.ReadByte();
                if (tag < 0)
                    throw new EndOfStreamException("IPP request ends before end-of-attributes-tag");
                if (tag == EndOfAttributesTag)
                    break;
                if (tag <= 0x0F)
                {
                    // a delimiter tag starts a new group
                    group = tag switch
                    {
                        (int)SectionTag.OperationAttributes => message.OperationAttributes,
                        (int)SectionTag.JobAttributes => message.JobAttributes,
                        _ => new System.Collections.Generic.List<IppAttribute>()
                    };
                    lastName = null;
                    continue;
                }
                if (group == null)
                    throw new InvalidDataException("IPP attribute outside of an attribute group");
                string name = Encoding.UTF8.GetString(ReadExactly(reader, ReadInt16(reader) & 0xFFFF));
                byte[] value = ReadExactly(reader, ReadInt16(reader) & 0xFFFF);
                if (name.Length == 0)
                    name = lastName ?? throw new InvalidDataException("IPP additional value without an attribute");
                lastName = name;
                group.Add(new IppAttribute((Tag)tag, name, DecodeValue(tag, value)));
            }
            var document = new MemoryStream();
            stream.CopyTo(document);
            document.Position = 0;
            message.Document = document.Length > 0 ? document : null;
            return message;
        }

        /// <summary>
        /// Writes the header, each section with its delimiter tag, the end-of-attributes tag.
        /// An attribute with the same name as the one before it in the section is written as an
        /// additional value (empty name).
        /// </summary>
        public void Write(IppResponseMessage message, Stream stream)
        {
            var writer = new BinaryWriter(stream, Encoding.UTF8, true);
            WriteInt16(writer, (short)message.Version);
            WriteInt16(writer, (short)message.StatusCode);
            WriteInt32(writer, message.RequestId);
            foreach (var section in message.Sections)
            {
                writer.Write((byte)section.Tag);
                string lastName = null;
                foreach (var attribute in section.Attributes)
                {
                    if (attribute == null)
                        continue;
                    // endCollection has an empty name (RFC 8010 section 3.1.6)
                    string name = attribute.Tag == Tag.EndCollection || attribute.Name == lastName
                        ? string.Empty
                        : attribute.Name;
                    lastName = attribute.Name;
                    byte[] nameBytes = Encoding.UTF8.GetBytes(name ?? string.Empty);
                    byte[] value = EncodeValue(attribute.Tag, attribute.Value);
                    writer.Write((byte)attribute.Tag);
                    WriteInt16(writer, (short)nameBytes.Length);
                    writer.Write(nameBytes);
                    WriteInt16(writer, (short)value.Length);
                    writer.Write(value);
                }
            }
            writer.Write(EndOfAttributesTag);
            writer.Flush();
        }

        private static object DecodeValue(int tag, byte[] value)
        {
            if (tag >= 0x10 && tag <= 0x1F)
                return null; // out-of-band values carry no data
            switch ((Tag)tag)
            {
                case Tag.Integer:
                case Tag.Enum:
                    return BinaryPrimitives.ReadInt32BigEndian(value);
                case Tag.Boolean:
                    return value[0] != 0;
                case Tag.RangeOfInteger:
                    return new Model.Range(BinaryPrimitives.ReadInt32BigEndian(value),
                        BinaryPrimitives.ReadInt32BigEndian(value.AsSpan(4)));
                case Tag.DateTime:
                    return DecodeDateTime(value);
                case Tag.TextWithLanguage:
                case Tag.NameWithLanguage:
                {
                    // language length, language, text length, text: the text is kept
                    int languageLength = BinaryPrimitives.ReadInt16BigEndian(value);
                    int textLength = BinaryPrimitives.ReadInt16BigEndian(value.AsSpan(2 + languageLength));
                    return Encoding.UTF8.GetString(value, 4 + languageLength, textLength);
                }
            }
            if (tag >= 0x40 && tag <= MemberAttrNameTag || tag == (int)Tag.BegCollection || tag == (int)Tag.EndCollection)
                return Encoding.UTF8.GetString(value);
            return value; // octetString, resolution and unknown types stay raw
        }

        private static byte[] EncodeValue(Tag tag, object value)
        {
            int t = (int)tag;
            if (t >= 0x10 && t <= 0x1F || tag == Tag.BegCollection || tag == Tag.EndCollection)
                return Array.Empty<byte>();
            switch (tag)
            {
                case Tag.Integer:
                case Tag.Enum:
                {
                    var bytes = new byte[4];
                    BinaryPrimitives.WriteInt32BigEndian(bytes, Convert.ToInt32(value));
                    return bytes;
                }
                case Tag.Boolean:
                    return new[] { (byte)(Convert.ToBoolean(value) ? 1 : 0) };
                case Tag.RangeOfInteger:
                {
                    var range = (Model.Range)value;
                    var bytes = new byte[8];
                    BinaryPrimitives.WriteInt32BigEndian(bytes, range.Lower);
                    BinaryPrimitives.WriteInt32BigEndian(bytes.AsSpan(4), range.Upper);
                    return bytes;
                }
                case Tag.DateTime:
                    return EncodeDateTime((DateTimeOffset)value);
            }
            if (value is byte[] raw)
                return raw;
            return Encoding.UTF8.GetBytes(value?.ToString() ?? string.Empty);
        }

        // dateTime: RFC 2579 DateAndTime, 11 octets
        private static DateTimeOffset DecodeDateTime(byte[] v)
        {
            var offset = new TimeSpan(v[9], v[10], 0);
            if (v[8] == '-')
                offset = -offset;
            return new DateTimeOffset(BinaryPrimitives.ReadInt16BigEndian(v), v[2], v[3], v[4], v[5], v[6],
                v[7] * 100, offset);
        }

        private static byte[] EncodeDateTime(DateTimeOffset d)
        {
            var v = new byte[11];
            BinaryPrimitives.WriteInt16BigEndian(v, (short)d.Year);
            v[2] = (byte)d.Month;
            v[3] = (byte)d.Day;
            v[4] = (byte)d.Hour;
            v[5] = (byte)d.Minute;
            v[6] = (byte)d.Second;
            v[7] = (byte)(d.Millisecond / 100);
            v[8] = (byte)(d.Offset < TimeSpan.Zero ? '-' : '+');
            v[9] = (byte)Math.Abs(d.Offset.Hours);
            v[10] = (byte)Math.Abs(d.Offset.Minutes);
            return v;
        }

        private static short ReadInt16(BinaryReader reader) =>
            BinaryPrimitives.ReadInt16BigEndian(ReadExactly(reader, 2));

        private static int ReadInt32(BinaryReader reader) =>
            BinaryPrimitives.ReadInt32BigEndian(ReadExactly(reader, 4));

        private static byte[] ReadExactly(BinaryReader reader, int count)
        {
            byte[] bytes = reader.ReadBytes(count);
            if (bytes.Length != count)
                throw new EndOfStreamException("IPP request is truncated");
            return bytes;
        }

        private static void WriteInt16(BinaryWriter writer, short value)
        {
            Span<byte> bytes = stackalloc byte[2];
            BinaryPrimitives.WriteInt16BigEndian(bytes, value);
            writer.Write(bytes);
        }

        private static void WriteInt32(BinaryWriter writer, int value)
        {
            Span<byte> bytes = stackalloc byte[4];
            BinaryPrimitives.WriteInt32BigEndian(bytes, value);
            writer.Write(bytes);
        }
    }
}
