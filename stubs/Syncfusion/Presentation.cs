// Stands in for Syncfusion.Presentation and its PDF converter (not to be used): the members 020's
// PowerPoint converter calls. A presentation is kept as the bytes it was opened from; LibreOffice
// (Impress) renders it to PDF. Chart settings are kept but change nothing (LibreOffice draws charts
// as vector graphics).
using System;
using System.IO;
using DocumentFormat.OpenXml.Packaging;
using Syncfusion.OfficeChart;

namespace Syncfusion.Presentation
{
    public class Presentation : IDisposable
    {
        private Presentation(byte[] data) => Data = data;

        internal byte[] Data { get; }

        public PresentationRenderer PresentationRenderer { get; } = new PresentationRenderer();

        /// <summary>
        /// Opens a pptx or ppt presentation from the stream's position. A pptx package of another kind
        /// is refused here; a binary file that is not a ppt is refused by LibreOffice when rendered.
        /// </summary>
        public static Presentation Open(Stream stream)
        {
            var data = LibreOffice.ReadAll(stream);
            if (LibreOffice.IsPackage(data))
                using (var package = PresentationDocument.Open(new MemoryStream(data), false))
                    if (package.PresentationPart?.Presentation == null) throw new InvalidDataException("The package is not a presentation.");
            return new Presentation(data);
        }

        public void Dispose()
        {
        }
    }

    public class PresentationRenderer
    {
        public ChartRenderingOptions ExportChartImageOptions { get; set; }
    }
}

namespace Syncfusion.PresentationToPdfConverter
{
    using Syncfusion.Pdf;

    public static class PresentationToPdfConverter
    {
        public static PdfDocument Convert(Presentation.Presentation presentation) =>
            new PdfDocument(LibreOffice.Convert(presentation.Data,
                LibreOffice.IsPackage(presentation.Data) ? "Impress MS PowerPoint 2007 XML" : "MS PowerPoint 97", "pdf"));
    }
}
