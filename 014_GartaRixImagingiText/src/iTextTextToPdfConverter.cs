/*
 * Renders a plain string as a single paragraph into a PDF, written either to a caller's stream or
 * to a new byte array. A caller delegate fills in the options. They are then applied to an iText
 * layout Document in turn: alignment, colour, size, fonts, page size and margins.
 */
using System;
using GartaRix.Imaging.Pdf;
using GartaRix.Imaging.Printing;
using iText.Kernel.Colors;
using iText.Kernel.Pdf;
using iText.Layout;
using iText.Layout.Element;
using iText.Layout.Font;
using iText.Layout.Properties;
using iText.StyledXmlParser.Resolver.Font;
using System.IO;

namespace GartaRix.Imaging.iText
{
    public class iTextTextToPdfConverter: ITextToPdfConverter
    {
        public byte[] ConvertToPdf(string textData, Action<IPdfConversionOptions> optionsBuilder = null)
        {
            using (var memoryStream = new MemoryStream())
            {
                ConvertToPdf(textData, memoryStream, optionsBuilder);

                return memoryStream.ToArray();
            }
        }

        public void ConvertToPdf(string textData, Stream outputStream, Action<IPdfConversionOptions> optionsBuilder = null)
        {
            var options = new iTextPdfConversionOptions();
            if (optionsBuilder != null) optionsBuilder(options);
            // Unset margins default to 10 on every side.
            if (options.Margins == null) options.Margins = new Margins(10, 10, 10, 10);

            var pdf = new PdfDocument(new PdfWriter(outputStream));
            // Keeps the caller's outputStream open after the document is closed.
            pdf.SetCloseWriter(false);
            var doc = new Document(pdf);

            if (options.TextAlignment.HasValue)
            {
                // This is a numeric cast, so the option enum's values must match iText's
                // TextAlignment values.
                doc.SetTextAlignment((global::iText.Layout.Properties.TextAlignment)options.TextAlignment.Value);
            }
            else
            {
                doc.SetTextAlignment(global::iText.Layout.Properties.TextAlignment.JUSTIFIED);
            }

            if (options.FontColor.HasValue)
            {
                doc.SetFontColor(new DeviceRgb(options.FontColor.Value.R, options.FontColor.Value.G, options.FontColor.Value.B));
            }

            if (options.FontSize.HasValue)
            {
                doc.SetFontSize(options.FontSize.Value);
            }

            if (options.FontFamilies?.Length > 0)
            {
                // The provider is created with both flags on, and fonts are then looked up through
                // it by the family names given.
                var basicFontProvider = new BasicFontProvider(true, true);
                doc.SetFontProvider(basicFontProvider);
                doc.SetFontFamily(options.FontFamilies);
            }

            // Set before the paragraph is added, so the first page already has this size and
            // orientation.
            pdf.SetDefaultPageSize(options.PageSize, options.Landscape);

            if(!(options.Margins is null))
                doc.SetMargins((float)options.Margins.Top, (float)options.Margins.Right, (float)options.Margins.Bottom, (float)options.Margins.Left);

            doc.Add(new Paragraph(textData));
            // Closing lays out and writes the PDF, so the output is incomplete until this returns.
            doc.Close();
        }
    }
}
