/*
 * Supplies the System.Drawing bitmap steps the base converter calls: decoding a PDF image into a
 * Bitmap, re-encoding a Bitmap as JPEG bytes, and copying its pixels as packed 1-bit rows.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using iText.Kernel.Pdf.Xobject;

namespace GartaRix.Imaging.iText;

public class iTextSystemDrawingCommonPdfToTiffConverter : iTextBasePdfToTiffConverter<Bitmap>
{
    protected override ReadOnlySpan<byte> GetAsRawJpegBytes(Bitmap bitmap)
    {
        using (MemoryStream memStream = new())
        {
            bitmap.Save(memStream, ImageFormat.Jpeg);
            return memStream.ToArray();
        }
    }

    /// <summary>
    /// Passing true asks iText for the decoded image bytes, which the Bitmap constructor then reads
    /// from the stream.
    /// </summary>
    protected override Bitmap GetBitmap(PdfImageXObject image) => new(new MemoryStream(image.GetImageBytes(true)));

    protected override ReadOnlySpan<byte> GetBitonalRasterBytes(Bitmap bitmap)
    {
        byte[] rawData = null;
        BitmapData data = null;

        try
        {
            Rectangle rect = new(0, 0, bitmap.Width, bitmap.Height);
            data = bitmap.LockBits(rect, ImageLockMode.ReadOnly, PixelFormat.Format1bppIndexed);

            // Each locked row is padded to Stride bytes, so the buffer holds Stride times Height
            // bytes, not just the pixel bits.
            rawData = new byte[data.Stride * data.Height];
            System.Runtime.InteropServices.Marshal.Copy(data.Scan0, rawData, 0, rawData.Length);
        }
        catch { }
        finally
        {
            if (data != null)
            {
                bitmap.UnlockBits(data);
            }
        }

        // If locking or copying throws, the exception is swallowed and null is returned.
        return rawData;
    }
}
