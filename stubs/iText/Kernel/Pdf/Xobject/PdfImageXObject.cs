// Stands in for iText 7's iText.Kernel.Pdf.Xobject.PdfImageXObject (package itext7, not served):
// the constructor and GetImageBytes that 015 and 016 call to get an image they can decode. JPEG
// (DCTDecode) data is handed back as it is; CCITT fax data is decoded with iTextSharp.LGPLv2.Core's
// TiffFaxDecoder, other data with its stream filters, and the pixels are handed back as a PNG.
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using System.Text;
using Sharp = iTextSharp.text.pdf;
using SharpCodec = iTextSharp.text.pdf.codec;

namespace iText.Kernel.Pdf.Xobject
{
    public class PdfImageXObject
    {
        private readonly Sharp.PrStream _stream;

        public PdfImageXObject(PdfStream pdfStream)
        {
            _stream = pdfStream?.Stream ?? throw new ArgumentNullException(nameof(pdfStream));
        }

        public byte[] GetImageBytes() => GetImageBytes(true);

        /// <summary>The image as a JPEG or PNG file.</summary>
        public byte[] GetImageBytes(bool decoded)
        {
            var filter = Sharp.PdfReader.GetPdfObject(_stream.Get(Sharp.PdfName.Filter));
            if (filter is Sharp.PdfArray array && array.Size == 1) filter = Sharp.PdfReader.GetPdfObject(array[0]);
            var width = Number(Sharp.PdfName.Width);
            var height = Number(Sharp.PdfName.Height);

            if (Sharp.PdfName.Dctdecode.Equals(filter))
                return Sharp.PdfReader.GetStreamBytesRaw(_stream);

            // iText 7 hands a CCITT fax image back as a TIFF file, unlike this stub, which decodes
            // it to a PNG.
            if (Sharp.PdfName.Ccittfaxdecode.Equals(filter))
                return Png(width, height, 1, 1, DecodeFax(width, height));

            var pixels = Sharp.PdfReader.GetStreamBytes(_stream);
            var bits = Number(Sharp.PdfName.Bitspercomponent);
            var rowBytes = pixels.Length / Math.Max(height, 1);
            var components = bits == 8 ? Math.Max(1, rowBytes / Math.Max(width, 1)) : 1;
            if ((bits != 8 && bits != 1) || (components != 1 && components != 3))
                throw new NotSupportedException("Image with " + bits + " bits per component and " + components + " components.");
            return Png(width, height, bits, components, pixels);
        }

        private int Number(Sharp.PdfName key) =>
            Sharp.PdfReader.GetPdfObject(_stream.Get(key)) is Sharp.PdfNumber n ? n.IntValue : 0;

        /// <summary>One bit a pixel, rows padded to bytes, 1 for white as in a grey PNG.</summary>
        private byte[] DecodeFax(int width, int height)
        {
            var parms = Sharp.PdfReader.GetPdfObject(_stream.Get(Sharp.PdfName.Decodeparms));
            if (parms is Sharp.PdfArray a) parms = Sharp.PdfReader.GetPdfObject(a[0]);
            var dict = parms as Sharp.PdfDictionary;
            var k = dict?.Get(Sharp.PdfName.K) is Sharp.PdfNumber kn ? kn.IntValue : 0;
            var blackIs1 = dict?.Get(Sharp.PdfName.Blackis1) is Sharp.PdfBoolean b && b.BooleanValue;
            var decode = Sharp.PdfReader.GetPdfObject(_stream.Get(Sharp.PdfName.Decode)) as Sharp.PdfArray;
            var inverted = decode != null && decode.Size > 0 && decode[0] is Sharp.PdfNumber d0 && d0.IntValue == 1;

            var data = Sharp.PdfReader.GetStreamBytesRaw(_stream);
            var pixels = new byte[(width + 7) / 8 * height];
            var decoder = new SharpCodec.TiffFaxDecoder(1, width, height);
            if (k < 0) decoder.DecodeT6(pixels, data, 0, height, 0);
            else if (k == 0) decoder.Decode1D(pixels, data, 0, height);
            else throw new NotSupportedException("CCITT group 3 two-dimensional data.");

            // The decoder sets a bit for each black-coded pixel; that shows black unless BlackIs1 or an
            // inverted /Decode turns it round.
            if (!(blackIs1 ^ inverted))
                for (var i = 0; i < pixels.Length; i++) pixels[i] = (byte)~pixels[i];
            return pixels;
        }

        private static byte[] Png(int width, int height, int bits, int components, byte[] pixels)
        {
            var rowBytes = (width * components * bits + 7) / 8;
            var raw = new MemoryStream();
            using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
            {
                for (var y = 0; y < height; y++)
                {
                    z.WriteByte(0);
                    z.Write(pixels, y * rowBytes, Math.Min(rowBytes, Math.Max(0, pixels.Length - y * rowBytes)));
                }
            }

            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            var header = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(header, width);
            BinaryPrimitives.WriteInt32BigEndian(header.AsSpan(4), height);
            header[8] = (byte)bits;
            header[9] = (byte)(components == 3 ? 2 : 0);
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", raw.ToArray());
            Chunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        private static void Chunk(Stream png, string type, byte[] data)
        {
            var head = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(head, data.Length);
            png.Write(head);
            var typeAndData = new byte[4 + data.Length];
            Encoding.ASCII.GetBytes(type, 0, 4, typeAndData, 0);
            data.CopyTo(typeAndData, 4);
            png.Write(typeAndData);
            BinaryPrimitives.WriteUInt32BigEndian(head, Crc32(typeAndData));
            png.Write(head);
        }

        private static uint Crc32(byte[] data)
        {
            var crc = 0xFFFFFFFFu;
            foreach (var b in data)
            {
                crc ^= b;
                for (var i = 0; i < 8; i++) crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
            }
            return ~crc;
        }
    }
}
