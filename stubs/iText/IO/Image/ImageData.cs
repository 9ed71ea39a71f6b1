// Stands in for iText 7's iText.IO.Image types (package itext7, not served): ImageData (width and
// resolution), TiffImageData (type test, page count) and ImageDataFactory (Create, CreateTiff), as
// 014's image converter calls them. Images are read with iTextSharp.LGPLv2.Core's Image and TiffImage.
using System;
using Sharp = iTextSharp.text;
using SharpCodec = iTextSharp.text.pdf.codec;
using RandomAccessFileOrArray = iTextSharp.text.pdf.RandomAccessFileOrArray;

namespace iText.IO.Image
{
    public class ImageData
    {
        internal ImageData(Sharp.Image image) => Image = image ?? throw new ArgumentException("Image format cannot be recognized.");

        internal Sharp.Image Image { get; }

        /// <summary>Width in pixels.</summary>
        public float GetWidth() => Image.Width;

        public float GetHeight() => Image.Height;

        /// <summary>Horizontal resolution in dots per inch, 0 when the image does not say.</summary>
        public int GetDpiX() => Image.DpiX;

        /// <summary>Vertical resolution in dots per inch, 0 when the image does not say.</summary>
        public int GetDpiY() => Image.DpiY;
    }

    public class TiffImageData : ImageData
    {
        internal TiffImageData(Sharp.Image image) : base(image) { }

        public static int GetNumberOfPages(byte[] raw) =>
            SharpCodec.TiffImage.GetNumberOfPages(new RandomAccessFileOrArray(raw));
    }

    public static class ImageDataFactory
    {
        /// <summary>Reads a JPEG, PNG, GIF, BMP or (its first page) TIFF; throws when the data cannot be read.</summary>
        public static ImageData Create(byte[] bytes)
        {
            if (IsTiff(bytes))
                return new TiffImageData(SharpCodec.TiffImage.GetTiffImage(new RandomAccessFileOrArray(bytes), 1));
            return new ImageData(Sharp.Image.GetInstance(bytes));
        }

        /// <summary>One page (from 1) of a TIFF.</summary>
        public static ImageData CreateTiff(byte[] bytes, bool recoverFromImageError, int page, bool direct)
        {
            return new TiffImageData(SharpCodec.TiffImage.GetTiffImage(new RandomAccessFileOrArray(bytes), page, direct));
        }

        private static bool IsTiff(byte[] b) =>
            b.Length > 4 && ((b[0] == 'I' && b[1] == 'I' && b[2] == 42 && b[3] == 0) || (b[0] == 'M' && b[1] == 'M' && b[2] == 0 && b[3] == 42));
    }
}
