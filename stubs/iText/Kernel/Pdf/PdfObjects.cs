// Stands in for iText 7's iText.Kernel.Pdf object model (package itext7, not served): PdfObject,
// PdfDictionary, PdfStream and PdfName with only the members 014's PDF-to-TIFF base calls. Each
// wraps the matching iTextSharp.LGPLv2.Core object.
using Sharp = iTextSharp.text.pdf;

namespace iText.Kernel.Pdf
{
    public class PdfObject
    {
        internal PdfObject(Sharp.PdfObject value) => Value = value;

        internal Sharp.PdfObject Value { get; }

        public bool IsStream() => Value is Sharp.PrStream;

        /// <summary>A name prints as "/Name", as in the PDF file.</summary>
        public override string ToString() => Value?.ToString();

        internal static PdfObject Wrap(Sharp.PdfObject value) => value switch
        {
            null => null,
            Sharp.PrStream s => new PdfStream(s),
            Sharp.PdfDictionary d => new PdfDictionary(d),
            _ => new PdfObject(value)
        };
    }

    public class PdfDictionary : PdfObject
    {
        internal PdfDictionary(Sharp.PdfDictionary value) : base(value) { }

        private Sharp.PdfDictionary Dictionary => (Sharp.PdfDictionary)Value;

        public bool ContainsKey(PdfName key) => Dictionary.Contains(key.Name);

        public PdfObject Get(PdfName key) => Wrap(Sharp.PdfReader.GetPdfObject(Dictionary.Get(key.Name)));
    }

    public class PdfStream : PdfDictionary
    {
        internal PdfStream(Sharp.PrStream value) : base(value) { }

        internal Sharp.PrStream Stream => (Sharp.PrStream)Value;

        /// <summary>The number under the key, or null when it is missing or not a number.</summary>
        public int? GetAsInt(PdfName key) =>
            Sharp.PdfReader.GetPdfObject(Stream.Get(key.Name)) is Sharp.PdfNumber n ? n.IntValue : null;
    }

    public class PdfName
    {
        public static readonly PdfName Subtype = new PdfName(Sharp.PdfName.Subtype);
        public static readonly PdfName Width = new PdfName(Sharp.PdfName.Width);
        public static readonly PdfName Height = new PdfName(Sharp.PdfName.Height);
        public static readonly PdfName BitsPerComponent = new PdfName(Sharp.PdfName.Bitspercomponent);

        private PdfName(Sharp.PdfName name) => Name = name;

        internal Sharp.PdfName Name { get; }

        public override string ToString() => Name.ToString();
    }
}
