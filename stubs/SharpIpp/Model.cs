// Stands in for SharpIpp's model types (SharpIpp is not served). Only the members that 017's
// IppHandler and IppController use; numeric values are the wire codes of RFC 8010 / RFC 8011.
using System.Collections.Generic;
using System.IO;

namespace SharpIpp.Model
{
    /// <summary>Value tags (RFC 8010 section 3.5.2).</summary>
    public enum Tag : byte
    {
        NoValue = 0x13,
        Integer = 0x21,
        Boolean = 0x22,
        Enum = 0x23,
        DateTime = 0x31,
        RangeOfInteger = 0x33,
        BegCollection = 0x34,
        TextWithLanguage = 0x35,
        NameWithLanguage = 0x36,
        EndCollection = 0x37,
        TextWithoutLanguage = 0x41,
        NameWithoutLanguage = 0x42,
        Keyword = 0x44,
        Uri = 0x45,
        UriScheme = 0x46,
        Charset = 0x47,
        NaturalLanguage = 0x48,
        MimeMediaType = 0x49,
    }

    /// <summary>Delimiter tags that open an attribute group (RFC 8010 section 3.5.1).</summary>
    public enum SectionTag : byte
    {
        OperationAttributes = 0x01,
        JobAttributes = 0x02,
        PrinterAttributes = 0x04,
    }

    public enum IppOperation : short
    {
        PrintJob = 0x0002,
        CancelJob = 0x0008,
        GetJobAttributes = 0x0009,
        GetJobs = 0x000A,
        GetPrinterAttributes = 0x000B,
    }

    public enum IppStatusCode : short
    {
        Ok = 0x0000,
        ClientErrorBadRequest = 0x0400,
        ClientErrorNotFound = 0x0406,
        ClientErrorDocumentFormatNotSupported = 0x040A,
        ServerErrorOperationNotSupported = 0x0501,
    }

    /// <summary>job-state values (RFC 8011 section 5.3.7).</summary>
    public enum JobState
    {
        Pending = 3,
        Processing = 5,
        Completed = 9,
    }

    /// <summary>printer-state values (RFC 8011 section 5.4.11).</summary>
    public enum PrinterState
    {
        Idle = 3,
        Processing = 4,
    }

    /// <summary>rangeOfInteger value.</summary>
    public readonly struct Range
    {
        public Range(int lower, int upper)
        {
            Lower = lower;
            Upper = upper;
        }

        public int Lower { get; }
        public int Upper { get; }

        public override string ToString() => $"{Lower}-{Upper}";
    }

    /// <summary>
    /// One attribute value. Additional values of a 1setOf attribute are separate instances that
    /// carry the same name.
    /// </summary>
    public class IppAttribute
    {
        public IppAttribute(Tag tag, string name, object value)
        {
            Tag = tag;
            Name = name;
            Value = value;
        }

        public Tag Tag { get; }
        public string Name { get; }
        public object Value { get; }

        /// <summary>The value as text, so an attribute can be put into a string as its value.</summary>
        public override string ToString() => Value?.ToString() ?? string.Empty;
    }

    public class IppSection
    {
        public SectionTag Tag { get; set; }
        public List<IppAttribute> Attributes { get; } = new List<IppAttribute>();
    }

    public class IppRequestMessage
    {
        /// <summary>Major version in the high byte, minor in the low byte: 257 is IPP/1.1.</summary>
        public int Version { get; set; }
        public IppOperation IppOperation { get; set; }
        public int RequestId { get; set; }
        public List<IppAttribute> OperationAttributes { get; } = new List<IppAttribute>();
        public List<IppAttribute> JobAttributes { get; } = new List<IppAttribute>();
        /// <summary>The data after the attributes, or null when the request has none.</summary>
        public Stream Document { get; set; }
    }

    public class IppResponseMessage
    {
        /// <summary>Major version in the high byte, minor in the low byte: 257 is IPP/1.1.</summary>
        public int Version { get; set; }
        public IppStatusCode StatusCode { get; set; }
        public int RequestId { get; set; }
        public List<IppSection> Sections { get; } = new List<IppSection>();
    }
}
