/*
 * Builds test inputs in memory: a multi-page 1-bit or 8-bit grey fax TIFF drawn from the FaxBlack
 * pattern, a coloured JPEG and a one-page PDF form with named text fields. DarkPixels reads one
 * TIFF page back as a flat top-to-bottom array of dark flags, so tests can compare it with
 * FaxBlack pixel by pixel. FaxBlack draws bars whose height is 10 rows times the page number, plus
 * a stepped diagonal. On page 1, rows 0–9 are black for x 101–1599, and x 0–63 is black in rows
 * 0–11.
 */
global using Xunit;
using BitMiracle.LibTiff.Classic;
using SkiaSharp;

namespace Imaging.Tests;

/// <summary>Small inputs made on the spot: a G4 fax TIFF, a JPEG and a PDF form.</summary>
internal static class Samples
{
    public const int FaxWidth = 1728;
    public const int FaxHeight = 300;

    /// <summary>True where page (from 1) of the sample fax is black: bars whose height differs per page.</summary>
    public static bool FaxBlack(int page, int x, int y) =>
        (y / (10 * page)) % 2 == 0 && x > 100 && x < 1600 || (x / 64 == y / 12);

    /// <summary>A G4 fax TIFF at standard resolution (204 x 98 dpi), black is 1 (min-is-white).</summary>
    public static byte[] FaxTiff(int pages = 2, Compression compression = Compression.CCITTFAX4, float yResolution = 98)
    {
        var ms = new MemoryStream();
        using (var tiff = Tiff.ClientOpen("fax", "w", ms, new TiffStream()))
        {
            for (var p = 1; p <= pages; p++)
            {
                tiff.SetField(TiffTag.SUBFILETYPE, FileType.PAGE);
                tiff.SetField(TiffTag.IMAGEWIDTH, FaxWidth);
                tiff.SetField(TiffTag.IMAGELENGTH, FaxHeight);
                // One strip holds the whole page on the 1-bit path; the JPEG branch overrides this
                // with 16-row strips.
                tiff.SetField(TiffTag.ROWSPERSTRIP, FaxHeight);
                tiff.SetField(TiffTag.XRESOLUTION, 204f);
                // A yResolution of zero or less leaves the tag out, so a test can get a page with
                // no vertical resolution.
                if (yResolution > 0) tiff.SetField(TiffTag.YRESOLUTION, yResolution);
                tiff.SetField(TiffTag.RESOLUTIONUNIT, ResUnit.INCH);
                // Page numbers count from 0, while p counts from 1.
                tiff.SetField(TiffTag.PAGENUMBER, p - 1, pages);
                if (compression == Compression.JPEG)
                {
                    // 8-bit grey: JPEG compression cannot hold 1-bit pixels.
                    tiff.SetField(TiffTag.BITSPERSAMPLE, 8);
                    tiff.SetField(TiffTag.SAMPLESPERPIXEL, 1);
                    tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISBLACK);
                    tiff.SetField(TiffTag.COMPRESSION, Compression.JPEG);
                    tiff.SetField(TiffTag.ROWSPERSTRIP, 16);
                    var row = new byte[FaxWidth];
                    for (var y = 0; y < FaxHeight; y++)
                    {
                        // With MINISBLACK, 0 is black, the reverse of the 1-bit path below, where
                        // a set bit is black.
                        for (var x = 0; x < FaxWidth; x++) row[x] = FaxBlack(p, x, y) ? (byte)0 : (byte)255;
                        tiff.WriteScanline(row, y);
                    }
                }
                else
                {
                    tiff.SetField(TiffTag.BITSPERSAMPLE, 1);
                    tiff.SetField(TiffTag.SAMPLESPERPIXEL, 1);
                    tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISWHITE);
                    // MSB2LSB puts the leftmost pixel in the high bit, matching the mask below:
                    // for x = 10 that is byte 1, mask 0x80 >> 2 = 0x20.
                    tiff.SetField(TiffTag.FILLORDER, FillOrder.MSB2LSB);
                    tiff.SetField(TiffTag.COMPRESSION, compression);
                    // 1728 is a multiple of 8, so a row packs into exactly 216 bytes.
                    var row = new byte[FaxWidth / 8];
                    for (var y = 0; y < FaxHeight; y++)
                    {
                        // The row buffer is reused, so it is cleared first; otherwise set bits
                        // from the previous row would carry over.
                        Array.Clear(row);
                        for (var x = 0; x < FaxWidth; x++)
                            if (FaxBlack(p, x, y)) row[x / 8] |= (byte)(0x80 >> (x % 8));
                        tiff.WriteScanline(row, y);
                    }
                }
                // Ends this page's directory, so the next loop pass starts a new page.
                tiff.WriteDirectory();
            }
        }
        return ms.ToArray();
    }

    /// <summary>A 400 x 300 JPEG: white, a red square and a blue circle.</summary>
    public static byte[] Jpeg()
    {
        using var bitmap = new SKBitmap(400, 300);
        using (var canvas = new SKCanvas(bitmap))
        {
            canvas.Clear(SKColors.White);
            // Draws a 150-pixel square from (20,20); the circle spans x 180–380 and y 50–250.
            canvas.DrawRect(20, 20, 150, 150, new SKPaint { Color = SKColors.Red });
            canvas.DrawCircle(280, 150, 100, new SKPaint { Color = SKColors.Blue });
        }
        using var data = bitmap.Encode(SKEncodedImageFormat.Jpeg, 90);
        return data.ToArray();
    }

    /// <summary>A one-page PDF form with the text fields named.</summary>
    public static byte[] FormPdf(params string[] fieldNames)
    {
        // The writer streams into ms, and the PDF is complete only after document.Close.
        var ms = new MemoryStream();
        var document = new iTextSharp.text.Document(iTextSharp.text.PageSize.A4);
        var writer = iTextSharp.text.pdf.PdfWriter.GetInstance(document, ms);
        document.Open();
        document.Add(new iTextSharp.text.Paragraph("FAX COVER PAGE"));
        var top = 700f;
        foreach (var name in fieldNames)
        {
            // Fields are 24 points high and stack downwards 40 points apart, from the bottom edge:
            // the first at 700–724, the second at 660–684.
            var field = new iTextSharp.text.pdf.TextField(writer, new iTextSharp.text.Rectangle(100, top, 400, top + 24), name)
            {
                FontSize = 14
            };
            writer.AddAnnotation(field.GetTextField());
            top -= 40;
        }
        document.Close();
        return ms.ToArray();
    }

    /// <summary>Whether each pixel of a TIFF page (from 1) is dark, row by row.</summary>
    public static bool[] DarkPixels(byte[] tiffData, int page, out int width, out int height)
    {
        using var tiff = Tiff.ClientOpen("check", "r", new MemoryStream(tiffData), new TiffStream());
        // Directories count from 0, so page 1 is directory 0.
        tiff.SetDirectory((short)(page - 1));
        width = tiff.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
        height = tiff.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
        var raster = new int[width * height];
        // TOPLEFT makes index y * width + x match the row-by-row order the summary promises.
        Assert.True(tiff.ReadRGBAImageOriented(width, height, raster, Orientation.TOPLEFT));
        // Only the red channel is tested. A grey or black-and-white page gives the same value in
        // every channel, and anything under 128 counts as dark.
        return raster.Select(p => Tiff.GetR(p) < 128).ToArray();
    }
}
