// Stands in for Syncfusion.XlsIO and its renderer (not to be used): the members 020's Excel converter
// calls. A workbook is kept as the bytes it was opened from; LibreOffice (Calc) renders it to PDF.
// Chart settings are kept but change nothing (LibreOffice draws charts as vector graphics).
using System;
using System.IO;
using DocumentFormat.OpenXml.Packaging;

namespace Syncfusion.XlsIO
{
    public enum ExcelVersion
    {
        Excel2013
    }

    public enum ExcelOpenType
    {
        Automatic
    }

    public enum ScalingMode
    {
        Best
    }

    public enum ExportImageFormat
    {
        Jpeg
    }

    public class ChartRenderingOptions
    {
        public ScalingMode ScalingMode { get; set; }

        public ExportImageFormat ImageFormat { get; set; }
    }

    public class ExcelEngine : IDisposable
    {
        public ExcelApplication Excel { get; } = new ExcelApplication();

        public void Dispose()
        {
        }
    }

    public class ExcelApplication
    {
        /// <summary>The format of new workbooks; nothing here creates one, opened files keep their own.</summary>
        public ExcelVersion DefaultVersion { get; set; }

        public Workbooks Workbooks { get; } = new Workbooks();
    }

    public class Workbooks
    {
        /// <summary>
        /// Opens an xlsx or xls workbook from the stream's position. An xlsx package of another kind
        /// is refused here; a binary file that is not an xls is refused by LibreOffice when rendered.
        /// </summary>
        public Workbook Open(Stream stream, ExcelOpenType openType)
        {
            var data = LibreOffice.ReadAll(stream);
            if (LibreOffice.IsPackage(data))
                using (var package = SpreadsheetDocument.Open(new MemoryStream(data), false))
                    if (package.WorkbookPart?.Workbook == null) throw new InvalidDataException("The package is not a workbook.");
            return new Workbook(data);
        }
    }

    public class Workbook
    {
        internal Workbook(byte[] data) => Data = data;

        internal byte[] Data { get; }
    }
}

namespace Syncfusion.XlsIORenderer
{
    using Syncfusion.Pdf;
    using Syncfusion.XlsIO;

    public class XlsIORenderer
    {
        public ChartRenderingOptions ChartRenderingOptions { get; } = new ChartRenderingOptions();

        public PdfDocument ConvertToPDF(Workbook workbook) =>
            new PdfDocument(LibreOffice.Convert(workbook.Data,
                LibreOffice.IsPackage(workbook.Data) ? "Calc MS Excel 2007 XML" : "MS Excel 97", "pdf"));
    }
}
