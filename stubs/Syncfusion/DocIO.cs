// Stands in for Syncfusion.DocIO and its renderer (not to be used): the members 020's Word converter
// and Word cover page creator call. A document is kept as the bytes it was opened from; the mail
// merge fills its MERGEFIELDs with DocumentFormat.OpenXml and LibreOffice (Writer) renders it to PDF.
// Chart settings are kept but change nothing (LibreOffice draws charts as vector graphics).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace Syncfusion.DocIO
{
    public enum FormatType
    {
        Automatic,
        Docx
    }
}

namespace Syncfusion.DocIO.DLS
{
    public class WordDocument : IDisposable
    {
        /// <summary>
        /// Opens a docx or doc document from the stream's position. A docx package of another kind is
        /// refused here; a binary file that is not a doc is refused by LibreOffice when it is read.
        /// </summary>
        public WordDocument(Stream stream, FormatType formatType)
        {
            Data = LibreOffice.ReadAll(stream);
            if (LibreOffice.IsPackage(Data))
                using (var package = WordprocessingDocument.Open(new MemoryStream(Data), false))
                    if (package.MainDocumentPart?.Document == null) throw new InvalidDataException("The package is not a Word document.");
            MailMerge = new MailMerge(this);
        }

        internal byte[] Data { get; set; }

        public MailMerge MailMerge { get; }

        /// <summary>The document as docx: a doc is turned into one by LibreOffice.</summary>
        internal byte[] ToDocx() => LibreOffice.IsPackage(Data) ? Data : LibreOffice.Convert(Data, "MS Word 97", "docx");

        internal byte[] ToPdf() => LibreOffice.Convert(Data, LibreOffice.IsPackage(Data) ? "MS Word 2007 XML" : "MS Word 97", "pdf");

        /// <summary>Writes the document as docx, the one format 020 saves in, at the stream's position.</summary>
        public void Save(Stream stream, FormatType formatType)
        {
            var docx = ToDocx();
            stream.Write(docx, 0, docx.Length);
        }

        public void Close()
        {
        }

        public void Dispose()
        {
        }
    }

    public class MailMerge
    {
        private static readonly Regex MergeField = new Regex(@"^\s*MERGEFIELD\s+(?:""(?<name>[^""]*)""|(?<name>\S+))", RegexOptions.IgnoreCase);

        private readonly WordDocument _document;

        internal MailMerge(WordDocument document) => _document = document;

        /// <summary>
        /// Replaces each MERGEFIELD of the body, headers and footers whose name (any case) is among
        /// fieldNames by the value at the same index, as plain text in the field's formatting; the
        /// first of equal names wins, a null value leaves the place empty and a new line becomes a line
        /// break. Fields with no such name are left as they are.
        /// </summary>
        public void Execute(string[] fieldNames, string[] fieldValues)
        {
            using (var stream = new MemoryStream())
            {
                var docx = _document.ToDocx();
                stream.Write(docx, 0, docx.Length);
                using (var package = WordprocessingDocument.Open(stream, true))
                {
                    var main = package.MainDocumentPart;
                    foreach (var part in new OpenXmlPart[] { main }.Concat(main.HeaderParts).Concat(main.FooterParts))
                    {
                        foreach (var field in part.RootElement.Descendants<SimpleField>().ToList())
                        {
                            if (TryGetValue(field.Instruction?.Value, fieldNames, fieldValues, out var value))
                            {
                                field.InsertBeforeSelf(ValueRun(field.Descendants<Run>().FirstOrDefault(), value));
                                field.Remove();
                            }
                        }

                        foreach (var begin in part.RootElement.Descendants<FieldChar>().Where(c => c.FieldCharType?.Value == FieldCharValues.Begin).ToList())
                            MergeComplexField(begin, fieldNames, fieldValues);
                    }
                }
                _document.Data = stream.ToArray();
            }
        }

        /// <summary>
        /// A field written as runs: begin, instruction, separate, result, end (fields may nest). The
        /// runs from begin to end are replaced by one run with the value.
        /// </summary>
        private static void MergeComplexField(FieldChar begin, string[] fieldNames, string[] fieldValues)
        {
            // A begin inside a field already replaced is no longer in the document.
            if (!(begin.Parent is Run first) || first.Parent == null) return;

            var runs = new List<Run>();
            var instruction = new StringBuilder();
            Run resultRun = null;
            var depth = 0;
            var separated = false;
            for (var run = first; run != null && (depth > 0 || runs.Count == 0); run = run.NextSibling<Run>())
            {
                runs.Add(run);
                foreach (var element in run.ChildElements)
                {
                    if (element is FieldChar fieldChar)
                    {
                        if (fieldChar.FieldCharType?.Value == FieldCharValues.Begin) depth++;
                        else if (fieldChar.FieldCharType?.Value == FieldCharValues.End) depth--;
                        else if (depth == 1) separated = true;
                    }
                    else if (element is FieldCode code && depth == 1 && !separated) instruction.Append(code.Text);
                    else if (element is Text && separated && resultRun == null) resultRun = run;
                }
            }

            if (depth != 0 || !TryGetValue(instruction.ToString(), fieldNames, fieldValues, out var value)) return;
            first.InsertBeforeSelf(ValueRun(resultRun ?? first, value));
            foreach (var run in runs) run.Remove();
        }

        private static bool TryGetValue(string instruction, string[] fieldNames, string[] fieldValues, out string value)
        {
            var match = MergeField.Match(instruction ?? "");
            var index = match.Success
                ? Array.FindIndex(fieldNames, name => string.Equals(name, match.Groups["name"].Value, StringComparison.OrdinalIgnoreCase))
                : -1;
            value = index >= 0 ? fieldValues[index] : null;
            return index >= 0;
        }

        private static Run ValueRun(Run formattedLike, string value)
        {
            var run = new Run();
            if (formattedLike?.RunProperties != null) run.Append(formattedLike.RunProperties.CloneNode(true));
            var lines = (value ?? "").Replace("\r\n", "\n").Split('\n');
            for (var i = 0; i < lines.Length; i++)
            {
                if (i > 0) run.Append(new Break());
                run.Append(new Text(lines[i]) { Space = SpaceProcessingModeValues.Preserve });
            }
            return run;
        }
    }
}

namespace Syncfusion.DocIORenderer
{
    using Syncfusion.DocIO.DLS;
    using Syncfusion.OfficeChart;
    using Syncfusion.Pdf;

    public class DocIORendererSettings
    {
        public ChartRenderingOptions ChartRenderingOptions { get; } = new ChartRenderingOptions();
    }

    public class DocIORenderer : IDisposable
    {
        public DocIORendererSettings Settings { get; } = new DocIORendererSettings();

        public PdfDocument ConvertToPDF(WordDocument document) => new PdfDocument(document.ToPdf());

        public void Dispose()
        {
        }
    }
}
