/*
 * Opens image files with GDI+ to count their pages and to check whether their rows are stored in
 * more than one strip, returning a default when anything fails.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace GartaRix.Common
{
    public class FaxImaging
    {
        public FaxImaging()
        {
        }
        
        /// <summary>
        /// Returns 0 when opening or counting fails, so a failure looks the same as an empty file.
        /// </summary>
        public static int GetPageCount(string imageFile)
        {
            int PageCount = 0;

            try
            {
                using(Bitmap ImageInfo = new Bitmap(imageFile))
                {
                    PageCount = ImageInfo.GetFrameCount(FrameDimension.Page);
                }
            }
            catch
            {
                PageCount = 0;
            }

            return PageCount;
        }

        public static bool IsMultiStrip(string imageFile)
        {
            bool MultiStrip = false;

            try
            {
                using (Bitmap ImageInfo = new Bitmap(imageFile))
                {
                    PropertyItem ImageHints;
                    int StripRows = ImageInfo.Height;

                    try
                    {
                        ImageHints = ImageInfo.GetPropertyItem(278);
                        // Reads the first two bytes of property 278 as a little-endian number, so
                        // Value [0x10, 0x00] gives 16 rows.
                        StripRows = (ImageHints.Value[1] << 8) | ImageHints.Value[0];
                    }
                    catch { }

                    // If property 278 cannot be read, StripRows stays at the image height and the
                    // result is false.
                    MultiStrip = StripRows < ImageInfo.Height;
                }
            }
            catch { }

            return MultiStrip;
        }
    }
}
