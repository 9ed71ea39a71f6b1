using System.IO;
using BitMiracle.LibTiff.Classic;

namespace GartaRix.Common
{
    /// <summary>
    /// Fax image checks the driver makes before an upload.
    /// </summary>
    public static class ImageHelper
    {
        /// <summary>
        /// True for data that starts with a TIFF header, little ("II*\0") or big endian ("MM\0*").
        /// </summary>
        public static bool IsTiff(byte[] data)
        {
            return data != null && data.Length >= 4 &&
                ((data[0] == 'I' && data[1] == 'I' && data[2] == 42 && data[3] == 0) ||
                 (data[0] == 'M' && data[1] == 'M' && data[2] == 0 && data[3] == 42));
        }

        /// <summary>
        /// Pages of a TIFF; 0 when it cannot be read.
        /// </summary>
        public static int GetPageCount(byte[] data)
        {
            using (Tiff tiff = Tiff.ClientOpen("image", "r", new MemoryStream(data), new TiffStream()))
            {
                return tiff == null ? 0 : tiff.NumberOfDirectories();
            }
        }
    }
}
