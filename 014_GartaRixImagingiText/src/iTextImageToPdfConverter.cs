using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GartaRix.Extensions;
using GartaRix.Imaging.BitMiracle;
using GartaRix.Imaging.Pdf;
using GartaRix.IO;
using GartaRix.Imaging.Printing;
using iText.Commons.Actions.Processors;
using iText.IO.Image;
using iText.Kernel.Actions.Events;
using iText.Kernel.Pdf;
using iText.Layout;
using iText.Layout.Element;
using Microsoft.Extensions.Logging;
using AreaBreak = iText.Layout.Element.AreaBreak;
using Image = iText.Layout.Element.Image;

namespace GartaRix.Imaging.iText
{
     /// <summary>
     /// Converts image files to one PDF with iText, sending any input iText cannot read through a
     /// LibTiff-based converter and merging the results.
     /// </summary>
     public class iTextImageToPdfConverter : IImageToPdfConverter
     {
          private readonly ILoggerFactory _loggerFactory;
          private readonly IPdfMerger _pdfMerger;

          /// <summary>
          /// The logger factory may be null; it is only passed on to the fallback converter.
          /// </summary>
          public iTextImageToPdfConverter(IPdfMerger pdfMerger, ILoggerFactory loggerFactory = null)
          {
               _loggerFactory = loggerFactory;
               _pdfMerger = pdfMerger ?? throw new ArgumentNullException(nameof(pdfMerger));
          }

          /// <inheritdoc />
          public byte[] ConvertToPdf(byte[] inputData, Action<IPdfConversionOptions> optionsBuilder = null)
          {
               return ConvertToPdf(inputData.ToSingleEnumerable(), optionsBuilder);
          }

          /// <inheritdoc />
          public byte[] ConvertToPdf(IEnumerable<byte[]> inputData, Action<IPdfConversionOptions> optionsBuilder = null)
          {
               using var outputStream = new MemoryStream();
               ImageToPdf(inputData, outputStream, optionsBuilder);
               return outputStream.ToArray();
          }

          /// <inheritdoc />
          public async Task ConvertToPdfAsync(Stream inputStream, Stream outputStream, Action<IPdfConversionOptions> optionsBuilder = null)
          {
               var data = await inputStream.ToByteArrayAsync();
               ImageToPdf(data.ToSingleEnumerable(), outputStream, optionsBuilder);
          }

          /// <inheritdoc />
          public async Task ConvertToPdfAsync(IEnumerable<Stream> inputStreams, Stream outputStream, Action<IPdfConversionOptions> optionsBuilder = null)
          {
               var data= new List<byte[]>();
               foreach (var stream in inputStreams)
               {
                    data.Add(await stream.ToByteArrayAsync());
               }
               ImageToPdf(data, outputStream, optionsBuilder);
          }

          private void ImageToPdf(IEnumerable<byte[]> imagesData,  Stream outputStream, Action<IPdfConversionOptions> optionsBuilder = null)
          {

               var options = new iTextPdfConversionOptions();

               Image SetImageMargins(Image img)
               {
                    if (options.Margins != null)
                         img.SetMargins(options.Margins.Top, options.Margins.Right, options.Margins.Bottom, options.Margins.Left);
                    return img;
               }

               optionsBuilder?.Invoke(options);

               // Margins default to 10 on every side when the caller sets none, so the null checks
               // further down are always true.
               if (options.Margins == null)
                    options.Margins = new Margins(10,10,10,10);

               var failed = new List<byte[]>();
               // Each input is kept with its parsed image data so TIFFs can be reopened page by
               // page later.
               var imagesDataSizes = new List<(byte[] data, ImageData size)>();

               foreach (var data in imagesData)
               {
                    try
                    {
                         // This is a neat trick found on the web to get the size info of an tiff in most cases. 
                         //Bitmap reportedly is not reliable when it comes to the size of a tiff
                         imagesDataSizes.Add((data, ImageDataFactory.Create(data)));
                    }
                    catch
                    {
          #region iText does not support some tiff compression types or corruption. So process it with BitMiracle instead
                         // Fallback output is a finished PDF, appended after the iText pages
                         // regardless of where the input sat in the original order.
                         failed.Add(TiffToPdfFallback(data));
                    }
          #endregion
               }

               // Collects the iText part in memory when fallback PDFs are to be merged after it.
               var itextOutput = failed.Count > 0 ? new MemoryStream() : outputStream;

               // best info out there on the layout element : https://kb.itextpdf.com/itext/how-to-use-layoutdocument
     #region Process images with iText library
               if (imagesDataSizes.Count > 0)
               {
                    // The iText part goes to memory when fallback PDFs must be merged with it,
                    // otherwise straight to the output stream.
                    var itextPdf = new PdfDocument(new PdfWriter(itextOutput));
                    // Leaves the caller's stream open once the document is closed.
                    itextPdf.SetCloseWriter(false);
                    itextPdf.SetDefaultPageSize(options.PageSize, options.Landscape);
                    //This document is what you use to add elements (images, tables, paragraphs etc.) to your PDF
                    // https://kb.itextpdf.com/itext/how-to-use-layoutdocument
                    var document = new Document(itextPdf); 

                    if (options.Margins != null)
                         document.SetMargins(options.Margins.Top, options.Margins.Right, options.Margins.Bottom, options.Margins.Left);
                    var imageCounter = 0;
                    foreach (var imageDataSizePair in imagesDataSizes)
                    {
                         imageCounter++;
                              if (imageDataSizePair.size is TiffImageData)
                              {
                                   //One Tiff can have multiple pages, loop through each one and set the page happens in the .SetPageNumber line below
                                   int nbrTiffPages = TiffImageData.GetNumberOfPages(imageDataSizePair.data);
                                   for (int p = 1; p <= nbrTiffPages; p++)
                                   {
                                        // Pages are 1-based; each TIFF page is decoded separately.
                                        var image = ImageDataFactory.CreateTiff(imageDataSizePair.data, true, p, false);

                                        // A 1728-wide fax page with horizontal dpi at least twice
                                        // the vertical (standard fax resolution) is stretched
                                        // vertically by that ratio so it is not squashed; e.g.
                                        // 204x98 dpi scales height by about 2.08.
                                        if (image.GetWidth() == 1728 && image.GetDpiY() > 0 && image.GetDpiX() / (float)image.GetDpiY() >= 2f)
                                        {
          #region If image is a TIFF 1727 x 1169 with a 4:1 ratio, stretch it more verticlly to give it a norm etric TIFF ratio (1727 x 2338)
                                             // This causes the aspect ratio to shift a lot and causes some elements in data.Data to skew. Although it's still readable, it's not ideal
                                             // https://stackoverflow.com/questions/19439865/convert-tiff-1169-x-1727-to-2338-x-1727-in-itext-to-stretch-image
                                             Image pdfImage = new Image(image).Scale(1f, image.GetDpiX() / (float)image.GetDpiY());

                                             document.Add(SetImageMargins(pdfImage.SetAutoScaleWidth(true).SetPageNumber(p)));
          #endregion
                                        }
                                        else
                                        {
                                             document.Add(SetImageMargins(new Image(image).SetPageNumber(p)));
                                        }
                                   }
                              }
                              else
                              {
                                   document.Add(SetImageMargins(new Image(imageDataSizePair.size)));
                              }

                         // A page break goes between inputs but not after the last, avoiding a
                         // trailing blank page.
                         if (imageCounter < imagesDataSizes.Count)
                         {
                              document.Add(new AreaBreak());
                         }
                    }

                    // Without this the writer would close the output stream and the fallback PDFs
                    // could not be written into it.
                    if (failed.Count > 0)
                    {
                         //forces PdfDocument to keep the stream open, so we can append fallback PDFs.
                         document.GetPdfDocument().SetCloseWriter(false);
                    }
                    document.Close();
               }
#endregion

               if (failed.Count > 0)
               {
                    // Holds only the iText part at this point; empty when every input failed.
                    var currentPdfBytes = ((MemoryStream)itextOutput).ToArray();
                    var allPdfs = currentPdfBytes.Length == 0
                         ? failed
                         : currentPdfBytes.ToSingleEnumerable().Concat(failed);

                    // Merging is only needed when there is more than one PDF; a single PDF is
                    // written back as is.
                    if (allPdfs.Count() > 1)
                    {
                         var merged = _pdfMerger.Merge(allPdfs);
                         // Nothing was written to the output stream yet, so the merged PDF is
                         // its only content.
                         outputStream.Write(merged, 0, merged.Length);
                    }
                    else
                    {
                         //There was only one of these, we don't need to merge PDFs
                         var singlePdf = allPdfs.First();
                         outputStream.Write(singlePdf, 0, singlePdf.Length);
                    }
               }
          }

          private byte[] TiffToPdfFallback(byte[] input)
          {
               // Last resort: try using BitMiracle library.
               return new BitMiracleTiffToPdfConverter(_loggerFactory).ConvertToPdf(input);
          }
     }


     // An older copy of PdfDocumentExtensions (PdfDocumentExtensions.cs holds the full one); it
     // stays out of the build.
#if OLDER_PDFDOCUMENTEXTENSIONS
     public static class PdfDocumentExtensions
     {
          /// <summary>
          /// Sets the default page size.
          /// </summary>
          /// <param name="document">The document.</param>
          /// <param name="pageSize">Size of the page.</param>
          /// <param name="landscape">if set to <c>true</c> portrait will show in landscape.</param>
          public static void SetDefaultPageSize(this PdfDocument document, PageSize? pageSize, bool landscape)
          {
               // A4 is used when no size is given or the value has no case below.
               var size = global::iText.Kernel.Geom.PageSize.A4;
               if (pageSize != null)
               {
                    switch (pageSize)
                    {
                         case PageSize.A1:
                              size = global::iText.Kernel.Geom.PageSize.A1;
                              break;
                         case PageSize.A2:
                              size = global::iText.Kernel.Geom.PageSize.A2;
                              break;
                         case PageSize.A3:
                              size = global::iText.Kernel.Geom.PageSize.A3;
                              break;
                         case PageSize.A4:
                              size = global::iText.Kernel.Geom.PageSize.A4;
                              break;
                         case PageSize.A5:
                              size = global::iText.Kernel.Geom.PageSize.A5;
                              break;
                         case PageSize.A6:
                              size = global::iText.Kernel.Geom.PageSize.A6;
                              break;
                         case PageSize.B0:
                              size = global::iText.Kernel.Geom.PageSize.B0;
                              break;
                         case PageSize.B1:
                              size = global::iText.Kernel.Geom.PageSize.B1;
                              break;
                         case PageSize.B2:
                              size = global::iText.Kernel.Geom.PageSize.B2;
                              break;
                         case PageSize.B3:
                              size = global::iText.Kernel.Geom.PageSize.B3;
                              break;
                         case PageSize.B4:
                              size = global::iText.Kernel.Geom.PageSize.B4;
                              break;
                         case PageSize.B5:
                              size = global::iText.Kernel.Geom.PageSize.B5;
                              break;
                         case PageSize.B6:
                              size = global::iText.Kernel.Geom.PageSize.B6;
                              break;
                         case PageSize.C0:
                              size = global::iText.Kernel.Geom.PageSize.C0;
                              break;
                         case PageSize.C1:
                              size = global::iText.Kernel.Geom.PageSize.C1;
                              break;
                         case PageSize.C2:
                              size = global::iText.Kernel.Geom.PageSize.C2;
                              break;
                         case PageSize.C3:
                              size = global::iText.Kernel.Geom.PageSize.C3;
                              break;
                         case PageSize.C4:
                              size = global::iText.Kernel.Geom.PageSize.C4;
                              break;
                         case PageSize.C5:
                              size = global::iText.Kernel.Geom.PageSize.C5;
                              break;
                         case PageSize.C6:
                              size = global::iText.Kernel.Geom.PageSize.C6;
                              break;
                         case PageSize.Legal:
                              size = global::iText.Kernel.Geom.PageSize.LEGAL;
                              break;
                         case PageSize.Ledger:
                              size = global::iText.Kernel.Geom.PageSize.LEDGER;
                              break;
                         case PageSize.Tabloid:
                              size = global::iText.Kernel.Geom.PageSize.TABLOID;
                              break;
                    }
               }
               if (landscape)
               {
                    // Landscape swaps width and height of whichever size was chosen.
                    size = size.Rotate();
               }
               document.SetDefaultPageSize(size);
          }
    }
#endif

     /// <summary>
     /// iText options; only Margins, PageSize and Landscape are read by the image converter shown.
     /// </summary>
     public class iTextPdfConversionOptions : IPdfConversionOptions
     {
          public Margins Margins { get; set; }
          public float? FontSize { get; set; }


          public string[] FontFamilies { get; set; }

          public Color? FontColor { get; set; }

          public PageSize? PageSize { get; set; }

          public bool Landscape { get; set; }

          public TextAlignment? TextAlignment { get; set; }
     }
}
