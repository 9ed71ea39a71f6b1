/*
 * Checks whether a byte span begins with a known file signature; a span that is empty or shorter
 * than the signature gives false. The Office checks need two things: the container signature at
 * the start, and a name found anywhere in the data, encoded the way that container stores it.
 */
using System;
using System.Text;

namespace GartaRix.IO
{
    /// <summary>
    /// Tells file types apart by their signatures. Office files are told apart by the names inside
    /// them: the stream names of a compound file (doc, xls, ppt) and the part names of a zip
    /// package (docx, xlsx, pptx).
    /// </summary>
    public static class FileTypeDetector
    {
        /// <summary>
        /// Compound files must begin with these eight bytes before IsCompound searches for a stream
        /// name.
        /// </summary>
        private static readonly byte[] Ole = { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 };
        private static readonly byte[] Zip = { 0x50, 0x4B, 0x03, 0x04 };

        public static bool IsPdf(ReadOnlySpan<byte> data) => data.StartsWith("%PDF"u8);

        public static bool IsJpeg(ReadOnlySpan<byte> data) => data.StartsWith(new byte[] { 0xFF, 0xD8, 0xFF });

        public static bool IsPng(ReadOnlySpan<byte> data) => data.StartsWith(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });

        public static bool IsBmp(ReadOnlySpan<byte> data) => data.StartsWith("BM"u8);

        public static bool IsGif(ReadOnlySpan<byte> data) => data.StartsWith("GIF87a"u8) || data.StartsWith("GIF89a"u8);

        public static bool IsTiff(ReadOnlySpan<byte> data) =>
            data.StartsWith(new byte[] { 0x49, 0x49, 0x2A, 0x00 }) || data.StartsWith(new byte[] { 0x4D, 0x4D, 0x00, 0x2A });

        public static bool IsDoc(ReadOnlySpan<byte> data) => IsCompound(data, "WordDocument");

        /// <summary>
        /// Either stream name counts, so a workbook holding just one of them is still taken as xls.
        /// </summary>
        public static bool IsXls(ReadOnlySpan<byte> data) => IsCompound(data, "Workbook") || IsCompound(data, "Book");

        public static bool IsPpt(ReadOnlySpan<byte> data) => IsCompound(data, "PowerPoint Document");

        public static bool IsDocx(ReadOnlySpan<byte> data) => IsPackage(data, "word/");

        public static bool IsXlsx(ReadOnlySpan<byte> data) => IsPackage(data, "xl/");

        public static bool IsPptx(ReadOnlySpan<byte> data) => IsPackage(data, "ppt/");

        /// <summary>
        /// The name is searched as UTF-16 little-endian with a NUL after it, so "Book" becomes 10
        /// bytes and only matches where the name ends there.
        /// </summary>
        private static bool IsCompound(ReadOnlySpan<byte> data, string streamName) =>
            data.StartsWith(Ole) && data.IndexOf(Encoding.Unicode.GetBytes(streamName + "\0")) >= 0;

        /// <summary>
        /// The prefix is plain ASCII, so its bytes are the same in the zip's name fields; a match
        /// inside stored file content would count too.
        /// </summary>
        private static bool IsPackage(ReadOnlySpan<byte> data, string partPrefix) =>
            data.StartsWith(Zip) && data.IndexOf(Encoding.ASCII.GetBytes(partPrefix)) >= 0;
    }
}
