/*
 * Converts fax images between PDF and TIFF using Aspose.Pdf and System.Drawing, and recognises PDF
 * data by its header. ConvertPdfToTiff turns PDF bytes into CCITT Group 4 TIFF bytes at fax
 * resolution. ConvertTiffToPdf writes one PDF page per TIFF frame to a file. Both report failure
 * by logging and returning null or false rather than throwing.
 */
using System;
using System.IO;

using log4net;
using Aspose.Pdf.Facades;
using Aspose.Pdf.Devices;
using Aspose.Pdf;
using Aspose.Pdf.Text;
using System.Drawing;
using System.Drawing.Imaging;


namespace GartaRix.IM
{
	public class PdfHelper
	{

		/// <summary>
		/// Page width in points that ConvertPdfToTiff rescales every page to.
		/// </summary>
		public const double FaxWidthPoints = 610;

		/// <summary>
		/// Uses JobScheduler's logger name, so these messages appear alongside the scheduler's.
		/// </summary>
		private static readonly ILog _log = LogManager.GetLogger(typeof(JobScheduler));

		public static byte[] ConvertPdfToTiff(
			byte[] data
			)
		{

			byte[] tiffData = null;

			try
			{

				using (MemoryStream input = new MemoryStream(data))
				{

					PdfConverter pc = new PdfConverter();
					try
					{

						// 204 by 196 dpi is the horizontal and vertical resolution of fine-mode
						// fax.
						pc.Resolution = new Resolution(204, 196);
						pc.BindPdf(input);
						pc.DoConvert();
						TiffSettings tiffSettings = new TiffSettings();
						tiffSettings.Shape = ShapeType.None;
						tiffSettings.Brightness = Properties.Settings.Default.Brightness;
						tiffSettings.Compression = CompressionType.CCITT4;
					
						pc.RenderingOptions.SystemFontsNativeRendering = true;

						foreach (Page page in pc.Document.Pages)
						{
							// adjust page height based on width of letter paper
							page.Rect = new Aspose.Pdf.Rectangle(0, 0, FaxWidthPoints, (page.Rect.Height * page.Rect.Width) / FaxWidthPoints);
						}

						using (MemoryStream output = new MemoryStream())
						{
							pc.SaveAsTIFF(output, tiffSettings);
							output.Seek(0, SeekOrigin.Begin);
							tiffData = output.ToArray();
						}

					}
					catch (Exception ex)
					{
						// A conversion error leaves tiffData null, and that null is returned after
						// the converter is disposed.
						_log.Error("error convering document: " + ex.Message);
					}

					pc.Dispose();
				}
			}
			catch (Exception ex)
			{
				_log.Error("error converting document: " + ex.Message);
				return null;
			}

			return tiffData;
		}


		public static bool ConvertTiffToPdf(
			byte[] data,
			string outputFile
			)
		{

			bool bOk = false;

			try
			{
				using (MemoryStream ms = new MemoryStream(data))
				{


					Document pdfDoc = new Document();
					Bitmap tiff = new Bitmap(ms);

					int frames = tiff.GetFrameCount(FrameDimension.Page);

					for (int page = 0; page < frames; page++)
					{
						Page pdfPage = pdfDoc.Pages.Add();
						pdfPage.PageInfo.Margin.Top = 0;
						pdfPage.PageInfo.Margin.Bottom = 0;
						pdfPage.PageInfo.Margin.Left = 0;
						pdfPage.PageInfo.Margin.Right = 0;

						// Each frame is re-saved into its own stream, so each PDF image holds just
						// that page.
						tiff.SelectActiveFrame(FrameDimension.Page, page);
						MemoryStream imgStream = new MemoryStream();
						tiff.Save(imgStream, ImageFormat.Tiff);

						pdfPage.Paragraphs.Add(new Aspose.Pdf.Image() { ImageStream = imgStream });
					}

					pdfDoc.Save(outputFile);
					tiff.Dispose();

					bOk = true;
				} // memory stream
			}
			catch (Exception ex)
			{
				_log.Error("error converting tiff document: " + ex.Message);
			}

			return bOk;
		}


		public static bool IsPdf(
			byte[] data
			)
		{
			if (data != null && data.Length >= 4)
			{
				// Checks for the %PDF signature that starts PDF files; null or fewer than four
				// bytes returns false.
				if (data[0] == '%' && data[1] == 'P' && data[2] == 'D' && data[3] == 'F')
				{
					return true;
				}
			}

			return false;
		}

	} // class PdfHelper

} // namespace
