/*
 * Adapts SkiaSharp to the base converter's bitmap hooks: it decodes a PDF image object into an
 * SKBitmap, re-encodes a bitmap as JPEG at quality 100, or packs it into one-bit-per-pixel rows
 * after drawing it onto an 8-bit grey canvas.
 */
using System;
using iText.Kernel.Pdf.Xobject;
using SkiaSharp;

namespace GartaRix.Imaging.iText
{
    public class iTextSkiaSharpPdfToTiffConverter : iTextBasePdfToTiffConverter<SKBitmap>
    {
        protected override ReadOnlySpan<byte> GetAsRawJpegBytes(SKBitmap bitmap)
        {
            // Bitmaps below 24 bits per pixel are copied into opaque 32-bit BGRA before JPEG
            // encoding, and the bitmap passed in is disposed here.
            if (bitmap.Info.BitsPerPixel < 24)
            {
                SKBitmap newBitmap = new SKBitmap(bitmap.Width, bitmap.Height, SKColorType.Bgra8888, SKAlphaType.Opaque);
                bitmap.CopyTo(newBitmap, SKColorType.Bgra8888);
                bitmap.Dispose();
                bitmap = newBitmap;
            }

            using (var image = bitmap.Encode(SKEncodedImageFormat.Jpeg, 100))
            {
                return image.ToArray();
            }
        }

        protected override SKBitmap GetBitmap(PdfImageXObject image)
        {
            return SKBitmap.FromImage(SKImage.FromEncodedData(image.GetImageBytes()));
        }

        protected override ReadOnlySpan<byte> GetBitonalRasterBytes(SKBitmap bitmap)
        {
            using (SKBitmap b = new SKBitmap(bitmap.Width, bitmap.Height, SKColorType.Gray8, SKAlphaType.Opaque))
            {
                using (SKCanvas canvas = new SKCanvas(b))
                {
                    canvas.DrawBitmap(bitmap, new SKRect(0, 0, bitmap.Width, bitmap.Height));
                }

                int width = b.Width;
                int height = b.Height;
                // Each row is padded to whole bytes, so a width of 10 gives 2 bytes per row.
                byte[] results = new byte[(width + 7) / 8 * height];

                for (int y = 0; y < height; y++)
                {
                    int pos = (width + 7) / 8 * y;

                    for (int x = 0; x < width; x++)
                    {
                        if (b.GetPixel(x, y).Red >= 128)
                        {
                            // A grey value of 128 or brighter sets a bit, most significant bit
                            // first: x 9 sets 0x40 in the row's second byte.
                            results[pos] |= (byte)((0x80 >> (x % 8)));
                        }

                        if (x % 8 == 7) pos++;
                    }
                }

                return results;
            }
        }
    }
}
