/*
 * Converts PowerPoint presentations to PDF. The byte-array overload buffers input and output in
 * memory streams, and the task-returning method runs the same stream routine synchronously. That
 * routine sets chart image options when a renderer exists, then converts the presentation and
 * saves the PDF.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using Syncfusion.Pdf;

using Syncfusion.Presentation;
using Syncfusion.OfficeChart;
using Syncfusion.PresentationToPdfConverter;

using GartaRix.Imaging.Pdf;

namespace GartaRix.Syncfusion
{
    public class SyncfusionPowerPointToPdfConverter : IPowerPointToPdfConverter
    {
        /// <summary>
        /// The result is copied with ToArray while the stream is still open.
        /// </summary>
        public byte[] ConvertToPdf(byte[] input, Action<IPdfConversionOptions> optionsBuilder = null)
        {
            using (var inputStream = new MemoryStream(input))
            using (var resultStream = new MemoryStream())
            {
                ConvertToPdf(inputStream, resultStream, optionsBuilder);

                return resultStream.ToArray();
            }
        }

        /// <summary>
        /// The returned task is already complete; exceptions surface from this call itself.
        /// </summary>
        public Task ConvertToPdfAsync(Stream inputStream, Stream outputStream, Action<IPdfConversionOptions> optionsBuilder = null)
        {
            ConvertToPdf(inputStream, outputStream, optionsBuilder);

            return Task.CompletedTask;
        }

        void ConvertToPdf(Stream inputStream, Stream outputStream, Action<IPdfConversionOptions> optionsBuilder = null)
        {
            //Load a PowerPoint presentation
            using (var pptDoc = Presentation.Open(inputStream))
            {
                // Chart options are only set when the presentation has a renderer; otherwise the
                // conversion uses the renderer's defaults for charts.
                if (pptDoc.PresentationRenderer != null)
                    pptDoc.PresentationRenderer.ExportChartImageOptions = new ChartRenderingOptions
                    {
                        ScalingMode = ScalingMode.Best,
                        ImageFormat = ExportImageFormat.Jpeg
                    };

                //Convert the presentation to PDF document
                using (var pdfDoc = PresentationToPdfConverter.Convert(pptDoc))
                {
                    //Save the PDF
                    pdfDoc.Save(outputStream);
                }
            }
        }
    }
}
