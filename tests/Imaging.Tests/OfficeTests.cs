/*
 * Checks that Word, Excel and PowerPoint files built in memory with the Open XML SDK come out of
 * the registered converters as PDFs that carry the expected text. Each test resolves its converter
 * from one shared service provider and feeds it bytes from Docx, Xlsx or Pptx. Words then reads
 * the PDF back with PdfPig, so each check is a plain substring test on the extracted text. The
 * cover-page tests also check that merge fields in a Word template are filled from a
 * CoverPageModel. They check as well that a workbook or an empty stream gets false back and leaves
 * the output empty.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using GartaRix.Imaging.Pdf;
using GartaRix.Syncfusion;
using Microsoft.Extensions.DependencyInjection;
using UglyToad.PdfPig;
using A = DocumentFormat.OpenXml.Drawing;
using P = DocumentFormat.OpenXml.Presentation;
using S = DocumentFormat.OpenXml.Spreadsheet;
using W = DocumentFormat.OpenXml.Wordprocessing;

namespace Imaging.Tests;

/// <summary>Word, Excel and PowerPoint to PDF as a caller gets them: through AddSyncfusionConverters (LibreOffice underneath).</summary>
public class OfficeTests
{
    /// <summary>
    /// Static, so every test in the class resolves its converter from this one provider.
    /// </summary>
    private static readonly ServiceProvider Services = new ServiceCollection()
        .AddLogging()
        .AddSyncfusionConverters()
        .BuildServiceProvider();

    /// <summary>
    /// GetRequiredService throws when the type is not registered, so a missing registration fails
    /// the test at this call rather than through a null converter.
    /// </summary>
    private static T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    private static string Words(byte[] pdf)
    {
        // Words from every page are joined with single spaces, so an asserted phrase matches only
        // when its words come out in that order, whatever the spacing or line breaks in the PDF.
        using var doc = PdfDocument.Open(pdf);
        return string.Join(" ", doc.GetPages().SelectMany(p => p.GetWords()).Select(w => w.Text));
    }

    [Fact]
    public void WordDocumentBecomesPdf()
    {
        var pdf = Get<IWordToPdfConverter>().ConvertToPdf(Docx(new W.Run(new W.Text("Hello from Word"))));

        Assert.Contains("Hello from Word", Words(pdf));
    }

    [Fact]
    public void WorkbookBecomesPdf()
    {
        var pdf = Get<IExcelToPdfConverter>().ConvertToPdf(Xlsx("Total", 1234.5));

        // A1's label and B1's number are separate cells, so this match needs them extracted as
        // neighbouring words, and needs 1234.5 printed with no thousands separator or extra
        // digits.
        Assert.Contains("Total 1234.5", Words(pdf));
    }

    [Fact]
    public async Task PresentationBecomesPdf()
    {
        using var output = new MemoryStream();

        // The stream overload writes into output, which is read only after the await completes.
        await Get<IPowerPointToPdfConverter>().ConvertToPdfAsync(new MemoryStream(Pptx("Quarterly fax volume")), output);

        Assert.Contains("Quarterly fax volume", Words(output.ToArray()));
    }

    [Fact]
    public void WordCoverPageHasItsMergeFieldsFilled()
    {
        // The template mixes simple fields with a begin/separate/end field, lower-case names, a
        // quoted name and a format switch. The expected sentence needs every one of them replaced
        // by its value. Preserve keeps the leading and trailing spaces of the literal runs, which
        // XML would otherwise drop.
        var template = Docx(
            new W.Run(new W.Text("To ") { Space = SpaceProcessingModeValues.Preserve }),
            new W.SimpleField(new W.Run(new W.Text("«recipientname»"))) { Instruction = " MERGEFIELD RecipientName \\* MERGEFORMAT " },
            new W.Run(new W.Text(" from ") { Space = SpaceProcessingModeValues.Preserve }),
            new W.Run(new W.FieldChar { FieldCharType = W.FieldCharValues.Begin }),
            new W.Run(new W.FieldCode(" MERGEFIELD sendername ")),
            new W.Run(new W.FieldChar { FieldCharType = W.FieldCharValues.Separate }),
            new W.Run(new W.Text("«sendername»")),
            new W.Run(new W.FieldChar { FieldCharType = W.FieldCharValues.End }),
            new W.Run(new W.Text(" of ") { Space = SpaceProcessingModeValues.Preserve }),
            new W.SimpleField(new W.Run(new W.Text("«company»"))) { Instruction = " MERGEFIELD \"Company\" " },
            new W.Run(new W.Text(", pages ") { Space = SpaceProcessingModeValues.Preserve }),
            new W.SimpleField(new W.Run(new W.Text("«pages»"))) { Instruction = " MERGEFIELD pages " });
        // The assertion expects "pages" to show TotalPages (3) and "Company" to come from
        // CustomFields, beside the two named properties.
        var model = new CoverPageModel { RecipientName = "Bob Receiver", SenderName = "Alice Sender", TotalPages = 3 };
        model.CustomFields["Company"] = "Acme Ltd";

        var pdf = Get<IWordCoverPageCreator>().Create(template, model).ToArray();

        Assert.Contains("To Bob Receiver from Alice Sender of Acme Ltd, pages 3", Words(pdf));
    }

    [Fact]
    public void CoverPageFromAWorkbookOrAnEmptyFileIsRefused()
    {
        using var output = new MemoryStream();

        // A workbook and an empty stream both get false back from the stream overload.
        Assert.False(Get<IWordCoverPageCreator>().Create(new MemoryStream(Xlsx("Not a letter", 1)), output, new CoverPageModel()));
        Assert.False(Get<IWordCoverPageCreator>().Create(new MemoryStream(), output, new CoverPageModel()));
        // Length 0 shows that neither refused call wrote anything into output.
        Assert.Equal(0, output.Length);
    }

    private static byte[] Docx(params OpenXmlElement[] runs)
    {
        var stream = new MemoryStream();
        // The package is written into the stream when the document is disposed, so the bytes are
        // taken only after the using block ends.
        using (var doc = WordprocessingDocument.Create(stream, WordprocessingDocumentType.Document))
            doc.AddMainDocumentPart().Document = new W.Document(new W.Body(new W.Paragraph(runs)));
        return stream.ToArray();
    }

    private static byte[] Xlsx(string label, double value)
    {
        var stream = new MemoryStream();
        using (var doc = SpreadsheetDocument.Create(stream, SpreadsheetDocumentType.Workbook))
        {
            var workbook = doc.AddWorkbookPart();
            var sheet = workbook.AddNewPart<WorksheetPart>();
            sheet.Worksheet = new S.Worksheet(new S.SheetData(new S.Row(
                new S.Cell { CellReference = "A1", DataType = S.CellValues.InlineString, InlineString = new S.InlineString(new S.Text(label)) },
                new S.Cell { CellReference = "B1", CellValue = new S.CellValue(value) })));
            // The sheet entry points at the worksheet part through the relationship id that
            // GetIdOfPart returns.
            workbook.Workbook = new S.Workbook(new S.Sheets(new S.Sheet { Id = workbook.GetIdOfPart(sheet), SheetId = 1, Name = "Sheet1" }));
        }
        return stream.ToArray();
    }

    private static byte[] Pptx(string title)
    {
        var stream = new MemoryStream();
        using (var doc = PresentationDocument.Create(stream, PresentationDocumentType.Presentation))
        {
            var presentation = doc.AddPresentationPart();
            var slide = presentation.AddNewPart<SlidePart>();
            // The tree's own group properties come first, and the title shape has its own id (2),
            // distinct from the tree's (1).
            slide.Slide = new P.Slide(new P.CommonSlideData(new P.ShapeTree(
                new P.NonVisualGroupShapeProperties(new P.NonVisualDrawingProperties { Id = 1, Name = "" }, new P.NonVisualGroupShapeDrawingProperties(), new P.ApplicationNonVisualDrawingProperties()),
                new P.GroupShapeProperties(),
                new P.Shape(
                    new P.NonVisualShapeProperties(new P.NonVisualDrawingProperties { Id = 2, Name = "Title" }, new P.NonVisualShapeDrawingProperties(), new P.ApplicationNonVisualDrawingProperties()),
                    new P.ShapeProperties(new A.Transform2D(new A.Offset { X = 914400, Y = 914400 }, new A.Extents { Cx = 7315200, Cy = 1371600 })),
                    new P.TextBody(new A.BodyProperties(), new A.Paragraph(new A.Run(new A.RunProperties { FontSize = 3600 }, new A.Text(title))))))));
            presentation.Presentation = new P.Presentation(
                new P.SlideIdList(new P.SlideId { Id = 256, RelationshipId = presentation.GetIdOfPart(slide) }),
                new P.SlideSize { Cx = 9144000, Cy = 6858000 }, new P.NotesSize { Cx = 6858000, Cy = 9144000 });
        }
        return stream.ToArray();
    }
}
