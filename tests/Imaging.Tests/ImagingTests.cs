/*
 * Exercises the imaging services end to end. Images and text become PDFs, PDFs get cover pages and
 * are merged, counted and rotated, TIFF pages are rotated, and PDFs are converted back to TIFF.
 * One static provider is built once for the whole class and shared by every test. Output is
 * checked with separate readers (PdfPig, iTextSharp's PdfReader and LibTiff) rather than with the
 * services under test. The inputs come from Samples, whose fax size and pixel pattern the
 * assertions depend on.
 */
using GartaRix;
using GartaRix.Imaging;
using GartaRix.Imaging.iText;
using GartaRix.Imaging.Pdf;
using GartaRix.Imaging.Tiff;
using Microsoft.Extensions.DependencyInjection;
using UglyToad.PdfPig;
using Weave.Imaging.CrossPlatform;
using BitMiracle.LibTiff.Classic;

namespace Imaging.Tests;

/// <summary>The imaging services as a caller gets them: through AddiTextConverters and AddImagingCrossPlatformServices.</summary>
public class ImagingTests
{
    /// <summary>
    /// Built once for the class and never disposed, with every service resolved from this root
    /// provider; the generic argument picks the PDF-to-TIFF converter that gets registered.
    /// </summary>
    private static readonly ServiceProvider Services = new ServiceCollection()
        .AddLogging()
        .AddiTextConverters<iTextSkiaSharpPdfToTiffConverter>()
        .AddImagingCrossPlatformServices()
        .BuildServiceProvider();

    private static T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    private static string[] PageTexts(byte[] pdf)
    {
        using var doc = PdfDocument.Open(pdf);
        // Page texts in order, so index 0 is page 1.
        return doc.GetPages().Select(p => p.Text).ToArray();
    }

    private static byte[] TextPdf(string text) => Get<ITextToPdfConverter>().ConvertToPdf(text);

    [Fact]
    public void FaxTiffAndJpegBecomeOnePdfWithAPagePerImage()
    {
        // Two fax pages plus one JPEG give three PDF pages, and both page counters must agree.
        var pdf = Get<IImageToPdfConverter>().ConvertToPdf(new[] { Samples.FaxTiff(), Samples.Jpeg() });

        Assert.Equal(3, Get<IPdfPageCountProvider>().GetPageCount(pdf));
        Assert.Equal(3, ImageHelper.GetPageCount(pdf));
        using var doc = PdfDocument.Open(pdf);
        // Exactly one image per page shows that each input image became a page of its own.
        var images = doc.GetPages().Select(p => p.GetImages().Single()).ToArray();
        // The standard-resolution fax pages are stretched to the fax's true proportions (204 x 98 dpi).
        var fax = images[0].Bounds;
        // Height over width must come out about twice the pixel ratio, since 204 / 98 is about
        // 2.08; the 2.0 to 2.2 range allows for rounding.
        Assert.InRange(fax.Height / fax.Width, Samples.FaxHeight / (double)Samples.FaxWidth * 2.0, Samples.FaxHeight / (double)Samples.FaxWidth * 2.2);
        // Page 3 is the JPEG, which keeps its own 400-sample width.
        Assert.Equal(400, images[2].WidthInSamples);
    }

    [Theory]
    // iText cannot read a JPEG-compressed TIFF: it goes to the LibTiff converter.
    [InlineData(Compression.JPEG, 98f)]
    // A fax without a vertical resolution is not stretched.
    [InlineData(Compression.CCITTFAX4, 0f)]
    public void TiffsThatITextCannotReadOrStretchStillGiveAPageEach(Compression compression, float yResolution)
    {
        // Both pages must come out, whichever converter ends up reading the TIFF.
        var pdf = Get<IImageToPdfConverter>().ConvertToPdf(Samples.FaxTiff(2, compression, yResolution));

        Assert.Equal(2, Get<IPdfPageCountProvider>().GetPageCount(pdf));
    }

    [Fact]
    public async Task PagesOfTiffsITextCannotReadFollowTheOtherPages()
    {
        // The JPEG-compressed TIFF is passed first but goes to the other converter, so its pages
        // land after the JPEG: page 1 is 400 samples wide and page 3 is fax width.
        var inputs = new Stream[] { new MemoryStream(Samples.FaxTiff(2, Compression.JPEG)), new MemoryStream(Samples.Jpeg()) };
        using var output = new MemoryStream();

        await Get<IImageToPdfConverter>().ConvertToPdfAsync(inputs, output);

        using var doc = PdfDocument.Open(output.ToArray());
        Assert.Equal(3, doc.NumberOfPages);
        Assert.Equal(400, doc.GetPage(1).GetImages().Single().WidthInSamples);
        Assert.Equal(Samples.FaxWidth, doc.GetPage(3).GetImages().Single().WidthInSamples);
    }

    [Fact]
    public async Task TheCallersOutputStreamStaysOpen()
    {
        using var output = new MemoryStream();

        // The output is rewound and read again after the call, which would throw if the converter
        // had closed the MemoryStream.
        await Get<IImageToPdfConverter>().ConvertToPdfAsync(new MemoryStream(Samples.Jpeg()), output);

        output.Position = 0;
        using var doc = PdfDocument.Open(output);
        Assert.Equal(1, doc.NumberOfPages);
    }

    [Fact]
    public void TextBecomesPdfWithTheOptionsGiven()
    {
        var pdf = Get<ITextToPdfConverter>().ConvertToPdf("Hello fax\nSecond line of the text file.", o =>
        {
            o.PageSize = GartaRix.Imaging.Pdf.PageSize.A4;
            o.Landscape = true;
            o.FontSize = 20;
            o.FontColor = new Color(0, 0, 200);
            o.TextAlignment = TextAlignment.Center;
            // NoSuchFont cannot be found, so the next family in the list is used, as the Courier
            // check below shows.
            o.FontFamilies = new[] { "NoSuchFont", "Courier" };
        });

        using var doc = PdfDocument.Open(pdf);
        var page = doc.GetPage(1);
        Assert.Contains("Hello fax", page.Text);
        Assert.Contains("Second line", page.Text);
        // Landscape A4 in points is 842 by 595, which is portrait with width and height swapped.
        Assert.Equal(842, page.Width, 0);
        Assert.Equal(595, page.Height, 0);
        var letter = page.Letters.First();
        Assert.Equal(20, letter.PointSize, 0);
        Assert.Contains("Courier", letter.FontName);
    }

    [Fact]
    public void LandscapeWithoutPageSizeIsRefused()
    {
        // Landscape needs a page size to turn, so with none set the converter throws.
        Assert.Throws<ArgumentNullException>(() => Get<ITextToPdfConverter>().ConvertToPdf("x", o => o.Landscape = true));
    }

    [Fact]
    public void CoverPageIsFilledAndPutInFrontOfTheDocument()
    {
        // Model values, including CustomFields, fill fields whose names differ from the property
        // names, for example company for the Company custom field and faxnumber for
        // RecipientFaxNumber.
        var template = Samples.FormPdf("SenderName", "faxnumber", "pages", "company", "subject");
        var model = new CoverPageModel { SenderName = "Alice Sender", RecipientFaxNumber = "+15550100", TotalPages = 3, Subject = "" };
        model.CustomFields["Company"] = "Acme Ltd";
        using var output = new MemoryStream();

        // Fills the template and puts its page in front of the document's pages; the result
        // reports success.
        var ok = Get<IPdfCoverPageCreator>().Create(new MemoryStream(template), new MemoryStream(TextPdf("The document itself")), output, model);
        var pdf = output.ToArray();

        Assert.True(ok);
        Assert.Equal(2, Get<IPdfPageCountProvider>().GetPageCount(pdf));
        // The template's own static text stays on page 1 beside the filled fields.
        Assert.Contains("FAX COVER PAGE", PageTexts(pdf)[0]);
        Assert.Contains("The document itself", PageTexts(pdf)[1]);
        var values = FieldValues(pdf);
        Assert.Equal("Alice Sender", values["SenderName"]);
        Assert.Equal("+15550100", values["faxnumber"]);
        Assert.Equal("3", values["pages"]);
        Assert.Equal("Acme Ltd", values["company"]);
        // A blank model value leaves the field empty.
        Assert.Equal("", values.GetValueOrDefault("subject", ""));
    }

    [Fact]
    public void CoverPageOnlyKeepsTheFormFilled()
    {
        // The date is 23:30 at UTC. Shown in the +2 zone with this format it becomes 01:30 on the
        // next day, so the zone must be applied before formatting.
        var model = new CoverPageModel { RecipientName = "Bob", Date = new DateTimeOffset(2026, 1, 2, 23, 30, 0, TimeSpan.Zero), DateFormat = "yyyy-MM-dd HH:mm", TimeZone = TimeZoneInfo.CreateCustomTimeZone("plus2", TimeSpan.FromHours(2), "plus2", "plus2") };
        // This overload only fills the form and returns it, with no document appended after it.
        var filled = Get<IPdfCoverPageCreator>().Create(Samples.FormPdf("recipientname", "date"), model).ToArray();

        var reader = new iTextSharp.text.pdf.PdfReader(filled);
        Assert.Equal("Bob", reader.AcroFields.GetField("recipientname"));
        Assert.Equal("2026-01-03 01:30", reader.AcroFields.GetField("date"));
    }

    /// <summary>
    /// Reads values straight from the page 1 widget annotations, where T is the field name and V
    /// its value. Widgets without a V are skipped, and that is how an empty field shows up.
    /// </summary>
    private static Dictionary<string, string> FieldValues(byte[] pdf)
    {
        var reader = new iTextSharp.text.pdf.PdfReader(pdf);
        var result = new Dictionary<string, string>();
        var annots = reader.GetPageN(1).GetAsArray(iTextSharp.text.pdf.PdfName.Annots);
        for (var i = 0; i < annots.Size; i++)
        {
            var widget = annots.GetAsDict(i);
            var value = widget.GetAsString(iTextSharp.text.pdf.PdfName.V);
            if (value != null) result[widget.GetAsString(iTextSharp.text.pdf.PdfName.T).ToUnicodeString()] = value.ToUnicodeString();
        }
        return result;
    }

    [Fact]
    public void MergeKeepsEveryPageInOrder()
    {
        var first = Get<IImageToPdfConverter>().ConvertToPdf(Samples.FaxTiff());
        var second = TextPdf("Second document");

        var merged = Get<IPdfMerger>().Merge(new[] { first, second });

        // Two fax pages come first, so the text document's page sits at index 2.
        Assert.Equal(3, Get<IPdfPageCountProvider>().GetPageCount(new MemoryStream(merged)));
        Assert.Contains("Second document", PageTexts(merged)[2]);
    }

    [Fact]
    public void PdfPageTwoTurnsAndTurnsBack()
    {
        var rotator = Get<IPdfPageRotator>();
        var pdf = Get<IPdfMerger>().Merge(new[] { TextPdf("one"), TextPdf("two") });

        // Only page 2 is turned, so page 1 stays at 0.
        var turned = rotator.RotatePage(pdf, 2, 90);

        Assert.Equal(0, rotator.GetPageRotation(turned, 1));
        // Reading through a new stream over the bytes shows that the rotation is saved in the
        // output itself.
        Assert.Equal(90, rotator.GetPageRotation(new MemoryStream(turned.ToArray()), 2));
        var rotated = Assert.Single(rotator.GetAllRotatedPages(turned));
        Assert.Equal((2, 90), (rotated.PageNumber, rotated.Degrees));
        // A further 270 degrees makes 360, which reads back as 0, so no page is reported as
        // rotated.
        Assert.Empty(rotator.GetAllRotatedPages(rotator.RotatePage(turned, 2, 270)));
        // The PDF has two pages, so page 3 is out of range.
        Assert.Throws<ArgumentOutOfRangeException>(() => rotator.RotatePage(pdf, 3, 90));
    }

    [Fact]
    public void TiffPageTwoTurnsAndItsImageStays()
    {
        var rotator = Get<ITiffPageRotator>();
        var tiff = Samples.FaxTiff();

        var turned = rotator.RotatePage(tiff, 2, 90).ToArray();

        Assert.Equal(0, rotator.GetPageRotation(turned, 1));
        Assert.Equal(90, rotator.GetPageRotation(turned, 2));
        // Rotations add up: 90 more on a page already at 90 gives 180.
        Assert.Equal(180, rotator.GetPageRotation(rotator.RotatePage(turned, 2, 90), 2));
        var rotated = Assert.Single(rotator.GetAllRotatedPages(new MemoryStream(turned)));
        Assert.Equal(2, rotated.PageNumber);
        Assert.Equal(2, Get<ITiffPageCountProvider>().GetPageCount(turned));
        // LibTiff counts directories from 0, so directory 1 is page 2.
        using var check = Tiff.ClientOpen("check", "r", new MemoryStream(turned), new TiffStream());
        check.SetDirectory(1);
        var row = new byte[Samples.FaxWidth / 8];
        check.ReadScanline(row, 0);
        // A byte in page 2's first row must still hold the sample's value, which shows the turn
        // changed only the recorded rotation and not the pixels.
        Assert.Equal(0xFF, row[100 / 8 + 1]);
    }

    [Theory]
    [InlineData(-90, 270)]
    [InlineData(810, 90)]
    [InlineData(630, 270)]
    public void TiffTurnsBeyondAQuarterEitherWayAreTakenModulo360(int degrees, int expected)
    {
        var rotator = Get<ITiffPageRotator>();

        // Degrees reduce modulo 360 into 0 to 359: -90 gives 270, 810 gives 90, and 630 gives 270.
        Assert.Equal(expected, rotator.GetPageRotation(rotator.RotatePage(Samples.FaxTiff(), 2, degrees), 2));
    }

    [Fact]
    public void PdfImagesBecomeTiffPages()
    {
        var converter = Get<IPdfToTiffConverter>();
        var faxPdf = Get<IImageToPdfConverter>().ConvertToPdf(Samples.FaxTiff());
        var jpegPdf = Get<IImageToPdfConverter>().ConvertToPdf(Samples.Jpeg());

        // Converting back must give the same pixels the fax PDF was made from, page by page.
        var faxTiff = converter.ConvertToTiff(faxPdf);
        var jpegTiff = converter.ConvertToTiff(jpegPdf);

        Assert.Equal(2, ImageHelper.GetPageCount(faxTiff));
        for (var page = 1; page <= 2; page++)
        {
            var dark = Samples.DarkPixels(faxTiff, page, out var width, out var height);
            Assert.Equal((Samples.FaxWidth, Samples.FaxHeight), (width, height));
            // Every pixel is compared with Samples.FaxBlack, and any mismatch counts, so zero
            // means an exact match.
            var wrong = Enumerable.Range(0, dark.Length).Count(i => dark[i] != Samples.FaxBlack(page, i % width, i / width));
            Assert.Equal(0, wrong);
        }
        var jpegDark = Samples.DarkPixels(jpegTiff, 1, out var w, out var h);
        Assert.Equal((400, 300), (w, h));
        // Index y * 400 + x looks at row 150 column 280 and row 290 column 10 of the 400 by 300
        // JPEG; the first must be dark and the second not.
        Assert.True(jpegDark[150 * 400 + 280]);
        Assert.False(jpegDark[290 * 400 + 10]);
    }
}
