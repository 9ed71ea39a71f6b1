using System;
using BitMiracle.LibTiff.Classic;

namespace WelsaRix.FaxServer.Imaging
{
    /// <summary>
    /// Checks and rewrites of fax TIFF files (bilevel, one strip or many).
    /// </summary>
    public static class ImageConverter
    {
        /// <summary>
        /// Vertical resolution below this (dots per inch) is a standard (low) resolution fax, 98 lpi
        /// against 196 for fine.
        /// </summary>
        private const float FineResolution = 150;

        /// <summary>
        /// True when the first page has standard (low) vertical resolution.
        /// </summary>
        public static bool IsLowRes(string imageFile)
        {
            using (Tiff tiff = Open(imageFile))
            {
                return GetYResolution(tiff) < FineResolution;
            }
        }

        /// <summary>
        /// True when a page holds its rows in more than one strip.
        /// </summary>
        public static bool IsMultiStrip(string imageFile)
        {
            using (Tiff tiff = Open(imageFile))
            {
                do
                {
                    if (tiff.NumberOfStrips() > 1)
                    {
                        return true;
                    }
                }
                while (tiff.ReadDirectory());
            }
            return false;
        }

        /// <summary>
        /// Writes every page to destFile as one strip; true when written.
        /// </summary>
        public static bool ConvertToSingleStrip(string imageFile, string destFile)
        {
            return CopyPages(imageFile, destFile, false) > 0;
        }

        /// <summary>
        /// Copies the pages of a bilevel TIFF, each as one strip with its compression; with fine,
        /// standard resolution pages get each row twice and double vertical resolution. Returns the
        /// pages written.
        /// </summary>
        internal static int CopyPages(string imageFile, string destFile, bool fine)
        {
            int pages = 0;
            using (Tiff input = Open(imageFile))
            using (Tiff output = Tiff.Open(destFile, "w"))
            {
                if (output == null)
                {
                    throw new InvalidOperationException("cannot create " + destFile);
                }
                do
                {
                    int width = input.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
                    int height = input.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
                    float xres = GetField(input, TiffTag.XRESOLUTION, 204);
                    float yres = GetYResolution(input);
                    int repeat = fine && yres < FineResolution ? 2 : 1;

                    output.SetField(TiffTag.SUBFILETYPE, FileType.PAGE);
                    output.SetField(TiffTag.IMAGEWIDTH, width);
                    output.SetField(TiffTag.IMAGELENGTH, height * repeat);
                    output.SetField(TiffTag.BITSPERSAMPLE, 1);
                    output.SetField(TiffTag.SAMPLESPERPIXEL, 1);
                    output.SetField(TiffTag.ROWSPERSTRIP, height * repeat);
                    output.SetField(TiffTag.PLANARCONFIG, PlanarConfig.CONTIG);
                    output.SetField(TiffTag.PHOTOMETRIC, (Photometric)GetField(input, TiffTag.PHOTOMETRIC, (int)Photometric.MINISWHITE));
                    output.SetField(TiffTag.FILLORDER, (FillOrder)GetField(input, TiffTag.FILLORDER, (int)FillOrder.MSB2LSB));
                    output.SetField(TiffTag.COMPRESSION, (Compression)GetField(input, TiffTag.COMPRESSION, (int)Compression.CCITTFAX4));
                    FieldValue[] t4 = input.GetField(TiffTag.T4OPTIONS);
                    if (t4 != null)
                    {
                        output.SetField(TiffTag.T4OPTIONS, t4[0].ToInt());
                    }
                    output.SetField(TiffTag.RESOLUTIONUNIT, ResUnit.INCH);
                    output.SetField(TiffTag.XRESOLUTION, xres);
                    output.SetField(TiffTag.YRESOLUTION, yres * repeat);

                    byte[] row = new byte[input.ScanlineSize()];
                    int outRow = 0;
                    for (int y = 0; y < height; y++)
                    {
                        if (!input.ReadScanline(row, y))
                        {
                            throw new InvalidOperationException("cannot read row " + y + " of " + imageFile);
                        }
                        for (int r = 0; r < repeat; r++)
                        {
                            output.WriteScanline(row, outRow++);
                        }
                    }
                    output.WriteDirectory();
                    pages++;
                }
                while (input.ReadDirectory());
            }
            return pages;
        }

        private static Tiff Open(string imageFile)
        {
            Tiff tiff = Tiff.Open(imageFile, "r");
            if (tiff == null)
            {
                throw new InvalidOperationException("not a TIFF file: " + imageFile);
            }
            return tiff;
        }

        /// <summary>
        /// Vertical resolution in dots per inch (centimetre units converted).
        /// </summary>
        private static float GetYResolution(Tiff tiff)
        {
            float yres = GetField(tiff, TiffTag.YRESOLUTION, 196);
            return GetField(tiff, TiffTag.RESOLUTIONUNIT, (int)ResUnit.INCH) == (int)ResUnit.CENTIMETER ? yres * 2.54f : yres;
        }

        private static float GetField(Tiff tiff, TiffTag tag, float missing)
        {
            FieldValue[] value = tiff.GetField(tag);
            return value == null ? missing : value[0].ToFloat();
        }

        private static int GetField(Tiff tiff, TiffTag tag, int missing)
        {
            FieldValue[] value = tiff.GetField(tag);
            return value == null ? missing : value[0].ToInt();
        }
    }
}
