/*
 * Converts Excel workbooks to PDF. The byte-array overload wraps its input and output in memory
 * streams, and both public methods hand off to one static stream-based routine. That routine opens
 * the workbook, renders it with chart settings, and saves the PDF into the caller's stream.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using Syncfusion.XlsIO;
using Syncfusion.XlsIORenderer;
using Syncfusion.Pdf;

using GartaRix.Imaging.Pdf;

namespace GartaRix.Syncfusion
{
    public class SyncfusionExcelToPdfConverter : IExcelToPdfConverter
    {
        /// <summary>
        /// ToArray copies the PDF out before the using blocks dispose the result stream.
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
        /// The work runs synchronously on the caller's thread. The returned task is already
        /// complete, and any failure is thrown directly rather than carried by the task.
        /// </summary>
        public Task ConvertToPdfAsync(Stream inputStream, Stream outputStream, Action<IPdfConversionOptions> optionsBuilder = null)
        {
            ConvertToPdf(inputStream, outputStream, optionsBuilder);

            return Task.CompletedTask;
        }

        /// <summary>
        /// The output stream is written at its current position and is neither flushed, rewound nor
        /// closed here, so it stays owned by the caller.
        /// </summary>
        static void ConvertToPdf(Stream inputStream, Stream outputStream, Action<IPdfConversionOptions> optionsBuilder = null)
        {
            //Instantiate the spreadsheet creation engine.
            using (var excelEngine = new ExcelEngine())
            {
                //Instantiate the excel application object.
                var application = excelEngine.Excel;

                // This sets the version for workbooks the application creates; opening below
                // detects the input format with ExcelOpenType.Automatic.
                application.DefaultVersion = ExcelVersion.Excel2013;

                //Open the Excel workbook.
                var workbook = application.Workbooks.Open(inputStream, ExcelOpenType.Automatic);

                //Initialize the renderer.
                var engine = new XlsIORenderer();

                // Update chart options
                engine.ChartRenderingOptions.ScalingMode = ScalingMode.Best;
                // Charts are turned into JPEG images at the best scaling before being placed in
                // the PDF.
                engine.ChartRenderingOptions.ImageFormat = ExportImageFormat.Jpeg;

                //Converting the Excel workbook to PDF document.
                using (var pdfDocument = engine.ConvertToPDF(workbook))
                {
                    //Save the result stream.
                    pdfDocument.Save(outputStream);
                }
            }
        }
    }
}
