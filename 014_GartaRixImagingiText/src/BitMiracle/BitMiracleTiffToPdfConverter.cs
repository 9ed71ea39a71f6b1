/*
 * Turns TIFF bytes into PDF bytes without iText. ConvertToPdf decodes every directory with LibTiff
 * into an RGB buffer plus its size and resolution. WritePdf then writes a minimal PDF 1.4 by hand,
 * with one page per directory, each holding a Flate-compressed image that fills a MediaBox sized
 * from pixels and dpi. The writer records byte offsets as it goes to build the cross-reference
 * table at the end.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text;
using BitMiracle.LibTiff.Classic;
using GartaRix.Imaging.Pdf;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;

namespace GartaRix.Imaging.BitMiracle
{
    using Tiff = global::BitMiracle.LibTiff.Classic.Tiff;

    /// <summary>
    /// Converts a TIFF to PDF with LibTiff alone, for TIFFs that iText cannot read: each page is
    /// decoded to RGB pixels and written as one Flate-compressed image on a page of its own size
    /// (its pixels at its resolution, 204x196 dpi when it names none).
    /// </summary>
    public class BitMiracleTiffToPdfConverter : ITiffToPdfConverter
    {
        private readonly ILogger _logger;

        public BitMiracleTiffToPdfConverter(ILoggerFactory loggerFactory = null)
        {
            _logger = (loggerFactory ?? NullLoggerFactory.Instance).CreateLogger<BitMiracleTiffToPdfConverter>();
        }

        public byte[] ConvertToPdf(byte[] rawTiff, TiffToPdfConverterOptions options = null)
        {
            var pages = new List<(int Width, int Height, float DpiX, float DpiY, byte[] Rgb)>();
            using (var input = new MemoryStream(rawTiff))
            using (var tiff = Tiff.ClientOpen("input", "r", input, new TiffStream()))
            {
                if (tiff == null)
                    throw new InvalidDataException("Not a TIFF the fallback converter can read.");
                // LibTiff opens on the first directory, so the body runs before ReadDirectory
                // advances; it returns false after the last page.
                do
                {
                    var width = tiff.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
                    var height = tiff.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
                    // Resolution falls back from the TIFF tag to the options and then to 204 by
                    // 196 dpi; zero or negative values are replaced again when the page is stored.
                    var dpiX = tiff.GetField(TiffTag.XRESOLUTION)?[0].ToFloat() ?? options?.DefaultResolutionX ?? 204f;
                    var dpiY = tiff.GetField(TiffTag.YRESOLUTION)?[0].ToFloat() ?? options?.DefaultResolutionY ?? 196f;
                    var raster = new int[width * height];
                    // TOPLEFT puts the first raster row at the top, matching the top-down sample
                    // order of a PDF image; one failed page aborts the whole conversion.
                    if (!tiff.ReadRGBAImageOriented(width, height, raster, Orientation.TOPLEFT))
                        throw new InvalidDataException("TIFF page " + tiff.CurrentDirectory() + " could not be decoded.");
                    var rgb = new byte[width * height * 3];
                    // Each raster int packs one pixel; GetR, GetG and GetB extract its channels
                    // and alpha is dropped, so a 2x2 page yields 12 bytes.
                    for (var i = 0; i < raster.Length; i++)
                    {
                        rgb[i * 3] = (byte)Tiff.GetR(raster[i]);
                        rgb[i * 3 + 1] = (byte)Tiff.GetG(raster[i]);
                        rgb[i * 3 + 2] = (byte)Tiff.GetB(raster[i]);
                    }
                    pages.Add((width, height, dpiX > 0 ? dpiX : 204f, dpiY > 0 ? dpiY : 196f, rgb));
                } while (tiff.ReadDirectory());
            }

            _logger.LogDebug("Converted a TIFF of {Pages} pages with LibTiff", pages.Count);
            return WritePdf(pages);
        }

        private static byte[] WritePdf(List<(int Width, int Height, float DpiX, float DpiY, byte[] Rgb)> pages)
        {
            var output = new MemoryStream();
            var offsets = new List<long>();
            void Write(string text) { var b = Encoding.ASCII.GetBytes(text); output.Write(b, 0, b.Length); }
            // Offsets are appended in call order, so objects must be begun in ascending number
            // with no gaps for the xref entries to line up.
            void Begin(int number) { offsets.Add(output.Position); Write(number + " 0 obj\n"); }
            // Invariant culture keeps a dot as decimal separator in any locale, with at most two
            // decimals: 609.882 becomes 609.88.
            string F(float value) => value.ToString("0.##", CultureInfo.InvariantCulture);

            // Objects: 1 catalog, 2 page tree, then per page: page, content, image.
            Write("%PDF-1.4\n");
            Begin(1);
            Write("<< /Type /Catalog /Pages 2 0 R >>\nendobj\n");
            Begin(2);
            var kids = new StringBuilder();
            // Page i is object 3+3i, its content 4+3i and its image 5+3i; with two pages, Kids
            // reads 3 0 R 6 0 R and objects run to 8.
            for (var i = 0; i < pages.Count; i++) kids.Append(3 + i * 3).Append(" 0 R ");
            Write("<< /Type /Pages /Kids [" + kids + "] /Count " + pages.Count + " >>\nendobj\n");
            for (var i = 0; i < pages.Count; i++)
            {
                var page = pages[i];
                var number = 3 + i * 3;
                // Points are pixels times 72 over dpi: 1728 pixels at 204 dpi give about 609.88
                // points.
                var w = page.Width * 72f / page.DpiX;
                var h = page.Height * 72f / page.DpiY;
                Begin(number);
                Write("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + F(w) + " " + F(h) + "] /Resources << /XObject << /Im0 " + (number + 2) + " 0 R >> >> /Contents " + (number + 1) + " 0 R >>\nendobj\n");
                // The cm matrix scales the image's unit square to the full MediaBox, while q and Q
                // save and restore the graphics state.
                var content = Encoding.ASCII.GetBytes("q " + F(w) + " 0 0 " + F(h) + " 0 0 cm /Im0 Do Q");
                Begin(number + 1);
                Write("<< /Length " + content.Length + " >>\nstream\n");
                output.Write(content, 0, content.Length);
                Write("\nendstream\nendobj\n");
                var compressed = new MemoryStream();
                // ZLibStream writes the zlib format that FlateDecode reads; leaveOpen keeps
                // compressed usable, and disposing flushes it so Length below is complete.
                using (var z = new ZLibStream(compressed, CompressionLevel.Optimal, true))
                    z.Write(page.Rgb, 0, page.Rgb.Length);
                Begin(number + 2);
                Write("<< /Type /XObject /Subtype /Image /Width " + page.Width + " /Height " + page.Height + " /ColorSpace /DeviceRGB /BitsPerComponent 8 /Filter /FlateDecode /Length " + compressed.Length + " >>\nstream\n");
                compressed.WriteTo(output);
                Write("\nendstream\nendobj\n");
            }

            var xref = output.Position;
            // The entry count is the objects plus free object 0; each entry is a fixed-width line
            // with a ten-digit offset.
            Write("xref\n0 " + (offsets.Count + 1) + "\n0000000000 65535 f \n");
            foreach (var offset in offsets) Write(offset.ToString("D10") + " 00000 n \n");
            Write("trailer\n<< /Size " + (offsets.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            return output.ToArray();
        }
    }
}
