/*
 * Converts Word documents to PDF. The byte-array overload buffers through memory streams, and the
 * task-returning method runs synchronously and returns a completed task. The static routine loads
 * the document with format detection, renders it with JPEG chart images, and saves the PDF.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using Syncfusion.DocIO.DLS;
using Syncfusion.DocIO;
using Syncfusion.DocIORenderer;
using Syncfusion.Pdf;

using GartaRix.Imaging.Pdf;

namespace GartaRix.Syncfusion
{
    public class SyncfusionWordToPdfConverter : IWordToPdfConverter
    {
        /// <summary>
        /// The PDF bytes are copied out with ToArray before the result stream is disposed.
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
        /// Exceptions are thrown from this call rather than stored in the task, since no
        /// asynchronous work is started.
        /// </summary>
        public Task ConvertToPdfAsync(Stream inputStream, Stream outputStream, Action<IPdfConversionOptions> optionsBuilder = null)
        {
            ConvertToPdf(inputStream, outputStream, optionsBuilder);

            return Task.CompletedTask;
        }

        /// <summary>
        /// The document, renderer and PDF are all disposed here, but the caller's streams are left
        /// open and positioned after the written PDF.
        /// </summary>
        static void ConvertToPdf(Stream inputStream, Stream outputStream, Action<IPdfConversionOptions> optionsBuilder = null)
        {
            //Load an existing Word document into DocIO instance
            using (var document = new WordDocument(inputStream, global::Syncfusion.DocIO.FormatType.Automatic))
            //Instantiation of DocIORenderer for Word to PDF conversion
            using (var render = new DocIORenderer())
            {
                // Update chart rendering options
                render.Settings.ChartRenderingOptions.ScalingMode = global::Syncfusion.OfficeChart.ScalingMode.Best;
                // Chart images are rendered as JPEG at the best scaling before they are placed in
                // the PDF.
                render.Settings.ChartRenderingOptions.ImageFormat = global::Syncfusion.OfficeChart.ExportImageFormat.Jpeg;

                //Convert Word document into PDF document
                using (var pdfDocument = render.ConvertToPDF(document))
                {
                    //Save the document into stream
                    pdfDocument.Save(outputStream);
                }
            }
        }
    }
}
