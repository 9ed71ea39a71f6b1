/*
 * Turns each image XObject found in a PDF into one page of a TIFF built in memory. ConvertToTiff
 * walks the PDF's indirect objects rather than its pages. For each image stream it asks the
 * subclass to decode a TBitmap, then writes one strip to the TIFF. Images with one bit per
 * component become a CCITT G4 strip built from packed rows; all other images become a raw JPEG
 * strip. The three abstract methods are the only link to a bitmap library, and the base class owns
 * the PDF reader, the LibTiff handle and both memory streams.
 */
using System;
using System.IO;
using BitMiracle.LibTiff.Classic;
using GartaRix.Imaging.Pdf;
using iText.Kernel.Pdf;
using iText.Kernel.Pdf.Xobject;

namespace GartaRix.Imaging.iText
{
     using Tiff = global::BitMiracle.LibTiff.Classic.Tiff;

     /// <summary>
     /// TBitmap is disposed after each image, so a subclass may hand out a fresh bitmap per call.
     /// </summary>
     public abstract  class iTextBasePdfToTiffConverter<TBitmap> : IPdfToTiffConverter where TBitmap : class, IDisposable
     {

          public byte[] ConvertToTiff(byte[] inputFile)
          {
               using (MemoryStream tiffStream = new MemoryStream())
               using (MemoryStream inputStream = new MemoryStream(inputFile))
               {
                    PdfReader reader = new PdfReader(inputStream);
                    using PdfDocument pdfDoc = new PdfDocument(reader);

                    // LibTiff writes through the TiffStream adapter into tiffStream; if opening
                    // fails the method returns null instead of throwing.
                    Tiff tiff = Tiff.ClientOpen("in-memory", "w", tiffStream, new TiffStream());
                    if (tiff == null)
                    {
                         pdfDoc.Close();
                         return null;
                    }

                    int numPages = pdfDoc.GetNumberOfPages();
                    int tiffPageIndex = 0;

                    // Object numbers are 1-based and run up to the object count, so each indirect
                    // object is inspected, and TIFF pages follow object numbering.
                    for (int i = 1; i <= pdfDoc.GetNumberOfPdfObjects(); i++)
                    {
                         PdfObject obj = pdfDoc.GetPdfObject(i);
                         if (obj == null || !obj.IsStream())
                              continue;

                         PdfDictionary str = (PdfDictionary)obj;
                         // Only streams whose Subtype is /Image are kept; fonts, content streams
                         // and other streams are skipped.
                         if (!str.ContainsKey(PdfName.Subtype) || str.Get(PdfName.Subtype).ToString() != "/Image")
                              continue;

                         tiff.CreateDirectory();

                         PdfStream pdfStream = (PdfStream)obj;
                         int? width = pdfStream.GetAsInt(PdfName.Width);
                         int? height = pdfStream.GetAsInt(PdfName.Height);
                         // A missing BitsPerComponent becomes 0, and so it takes the JPEG branch.
                         int bitsPerComponent = pdfStream.GetAsInt(PdfName.BitsPerComponent) ?? 0;
                         // Resolution scales with width: a width of 1728 gives 200 dpi, 864 gives
                         // 100 dpi and 2592 gives 300 dpi.
                         float resolution = 200 * width.Value / 1728f;
                         PdfImageXObject pdfImage = new PdfImageXObject(pdfStream);
                         using TBitmap bitmap = GetBitmap(pdfImage);
                         tiff.SetField(TiffTag.IMAGEWIDTH, width);
                         tiff.SetField(TiffTag.IMAGELENGTH, height);
                         // One strip covers the whole image, so strip 0 is the only strip written
                         // for it.
                         tiff.SetField(TiffTag.ROWSPERSTRIP, height);
                         tiff.SetField(TiffTag.SUBFILETYPE, numPages > 1 ? FileType.PAGE : (FileType)0);
                         tiff.SetField(TiffTag.XRESOLUTION, resolution);
                         tiff.SetField(TiffTag.YRESOLUTION, resolution);
                         tiff.SetField(TiffTag.FILLORDER, FillOrder.MSB2LSB);
                         tiff.SetField(TiffTag.ORIENTATION, Orientation.TOPLEFT);
                         // The page number is the running image index, counted against the PDF's
                         // page count.
                         tiff.SetField(TiffTag.PAGENUMBER, tiffPageIndex, numPages);
                         tiff.SetField(TiffTag.RESOLUTIONUNIT, ResUnit.INCH);

                         if (bitsPerComponent == 1)
                         {
                              tiff.SetField(TiffTag.COMPRESSION, Compression.CCITTFAX4);
                              tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISBLACK);
                              tiff.SetField(TiffTag.SAMPLESPERPIXEL, 1);
                              tiff.SetField(TiffTag.BITSPERSAMPLE, 1);
                              // The subclass must return packed rows with one bit per pixel, in
                              // the MSB-first fill order set above; LibTiff encodes them to G4.
                              var pixelBytes = GetBitonalRasterBytes(bitmap);
                              tiff.WriteEncodedStrip(0, pixelBytes.ToArray(), pixelBytes.Length);
                         }
                         else
                         {
                              tiff.SetField(TiffTag.COMPRESSION, Compression.JPEG);
                              tiff.SetField(TiffTag.JPEGTABLESMODE, JpegTablesMode.NONE);
                              tiff.SetField(TiffTag.PHOTOMETRIC, Photometric.YCBCR);
                              tiff.SetField(TiffTag.BITSPERSAMPLE, 8);
                              tiff.SetField(TiffTag.SAMPLESPERPIXEL, 3);
                              tiff.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
                              
                              var rawJpegBytes = GetAsRawJpegBytes(bitmap);

                              // WriteRawStrip stores the bytes unchanged, so they must already
                              // form a complete JPEG stream that matches the three 8-bit YCbCr
                              // samples declared above.
                              tiff.WriteRawStrip(0, rawJpegBytes.ToArray(), rawJpegBytes.Length);
                         }

                         tiff.WriteDirectory();
                         tiffPageIndex++;
                    }

                    // The result is read back from tiffStream through the client data handle.
                    byte[] result = ((MemoryStream)tiff.Clientdata()).ToArray();
                    tiff.Close();
                    tiff.Dispose();
                    return result;
               }
          }
          /// <summary>
          /// Decodes the PDF image into the subclass's bitmap type; it is called once per image
          /// object.
          /// </summary>
          protected abstract TBitmap GetBitmap(PdfImageXObject image);
          /// <summary>
          /// Must return rows whose width and height match the PDF's Width and Height.
          /// </summary>
          protected abstract ReadOnlySpan<byte> GetBitonalRasterBytes(TBitmap bitmap);
          /// <summary>
          /// Must return encoded JPEG data, not pixels.
          /// </summary>
          protected abstract ReadOnlySpan<byte> GetAsRawJpegBytes(TBitmap bitmap);
     }
}
