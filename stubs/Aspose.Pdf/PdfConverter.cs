// Stand-in for Aspose.Pdf's PDF-to-TIFF conversion (Aspose.PDF is not served): only the members 011
// calls. Pages are rendered by Debian's ghostscript (gs) to 8-bit gray, turned black and white by
// TiffSettings.Brightness and written as CCITT Group 4 TIFF pages with LibTiff.NET.
using System;
using System.Diagnostics;
using System.IO;
using Aspose.Pdf.Devices;
using BitMiracle.LibTiff.Classic;

namespace Aspose.Pdf.Facades
{
    public class PdfConverter : IDisposable
    {
        private byte[] _pdf;

        public PdfConverter()
        {
            RenderingOptions = new RenderingOptions();
        }

        public Resolution Resolution { get; set; }
        public RenderingOptions RenderingOptions { get; private set; }

        /// <summary>
        /// The bound PDF, read by DoConvert; a page Rect set here is the box rendered.
        /// </summary>
        public Document Document { get; private set; }

        public void BindPdf(Stream srcStream)
        {
            using (var copy = new MemoryStream())
            {
                srcStream.CopyTo(copy);
                _pdf = copy.ToArray();
            }
        }

        public void DoConvert()
        {
            Document = new Document(_pdf);
        }

        /// <summary>
        /// Writes every page as one TIFF page at Resolution. A gray level below (1 - Brightness)
        /// of white turns black, so a higher Brightness gives a lighter page.
        /// </summary>
        public void SaveAsTIFF(Stream outputStream, TiffSettings settings)
        {
            string folder = Path.Combine(Path.GetTempPath(), "pdfconverter-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                string pdf = Path.Combine(folder, "in.pdf");
                string gray = Path.Combine(folder, "gray.tif");
                using (var file = File.Create(pdf))
                {
                    Document.Save(file);
                }
                // Pages are rendered by starting a gs process found on the PATH, and any exit code
                // other than zero throws with gs's error output. Aspose.Pdf renders in process and
                // needs no outside program.
                RunGhostscript(string.Format("-q -dNOPAUSE -dBATCH -dSAFER -sDEVICE=tiffgray -r{0}x{1} -sOutputFile=\"{2}\" \"{3}\"",
                    Resolution.X, Resolution.Y, gray, pdf));
                int threshold = (int)Math.Round((1 - settings.Brightness) * 255);
                WriteBlackAndWhite(gray, outputStream, threshold);
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }

        private void WriteBlackAndWhite(string grayFile, Stream outputStream, int threshold)
        {
            using (Tiff input = Tiff.Open(grayFile, "r"))
            using (Tiff output = Tiff.ClientOpen("tiff", "w", outputStream, new KeepOpenTiffStream()))
            {
                int pages = input.NumberOfDirectories();
                for (short page = 0; page < pages; page++)
                {
                    input.SetDirectory(page);
                    int width = input.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
                    int height = input.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
                    output.SetField(TiffTag.SUBFILETYPE, FileType.PAGE);
                    output.SetField(TiffTag.PAGENUMBER, page, (short)pages);
                    output.SetField(TiffTag.IMAGEWIDTH, width);
                    output.SetField(TiffTag.IMAGELENGTH, height);
                    output.SetField(TiffTag.BITSPERSAMPLE, 1);
                    output.SetField(TiffTag.SAMPLESPERPIXEL, 1);
                    output.SetField(TiffTag.COMPRESSION, Compression.CCITTFAX4);
                    output.SetField(TiffTag.PHOTOMETRIC, Photometric.MINISWHITE);
                    output.SetField(TiffTag.FILLORDER, FillOrder.MSB2LSB);
                    output.SetField(TiffTag.ROWSPERSTRIP, height);
                    output.SetField(TiffTag.XRESOLUTION, (float)Resolution.X);
                    output.SetField(TiffTag.YRESOLUTION, (float)Resolution.Y);
                    output.SetField(TiffTag.RESOLUTIONUNIT, ResUnit.INCH);

                    var line = new byte[input.ScanlineSize()];
                    var bits = new byte[(width + 7) / 8];
                    for (int row = 0; row < height; row++)
                    {
                        input.ReadScanline(line, row);
                        Array.Clear(bits, 0, bits.Length);
                        for (int x = 0; x < width; x++)
                        {
                            if (line[x] < threshold)
                            {
                                bits[x >> 3] |= (byte)(0x80 >> (x & 7));
                            }
                        }
                        output.WriteScanline(bits, row);
                    }
                    output.WriteDirectory();
                }
            }
        }

        private static void RunGhostscript(string arguments)
        {
            var start = new ProcessStartInfo("gs", arguments)
            {
                UseShellExecute = false,
                RedirectStandardError = true
            };
            using (var process = Process.Start(start))
            {
                string errors = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    throw new InvalidOperationException("ghostscript failed (" + process.ExitCode + "): " + errors);
                }
            }
        }

        public void Dispose()
        {
            if (Document != null)
            {
                Document.Dispose();
            }
        }

        /// <summary>
        /// Keeps the caller's stream open when LibTiff closes its output.
        /// </summary>
        private class KeepOpenTiffStream : TiffStream
        {
            public override void Close(object clientData)
            {
            }
        }
    }
}
