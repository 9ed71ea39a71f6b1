using System.IO;
using GartaRix.Imaging;
using GartaRix.Imaging.iText;
using iText.IO.Image;

namespace GartaRix
{
    /// <summary>
    /// Document helpers for callers outside the imaging services.
    /// </summary>
    public static class ImageHelper
    {
        public static bool IsTiff(byte[] data) => DocumentTools.IsTiff(data);

        /// <summary>
        /// The page count of a PDF or TIFF; other data has no pages (0).
        /// </summary>
        public static int GetPageCount(byte[] data)
        {
            if (DocumentTools.IsPdf(data))
                return new iTextPdfPageCountProvider().GetPageCount(data);
            if (DocumentTools.IsTiff(data))
                return TiffImageData.GetNumberOfPages(data);
            return 0;
        }
    }
}
