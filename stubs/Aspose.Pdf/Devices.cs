// Stand-in for Aspose.Pdf's rendering settings (Aspose.PDF is not served): only the members 011
// calls; PdfConverter (Facades) reads them.
namespace Aspose.Pdf
{
    public class RenderingOptions
    {
        /// <summary>
        /// Kept for the caller; ghostscript renders every font itself.
        /// </summary>
        public bool SystemFontsNativeRendering { get; set; }
    }
}

namespace Aspose.Pdf.Devices
{
    /// <summary>
    /// Dots per inch across (X) and down (Y).
    /// </summary>
    public class Resolution
    {
        public Resolution(int resolutionX, int resolutionY)
        {
            X = resolutionX;
            Y = resolutionY;
        }

        public int X { get; private set; }
        public int Y { get; private set; }
    }

    public class TiffSettings
    {
        public ShapeType Shape { get; set; }
        public float Brightness { get; set; }
        public CompressionType Compression { get; set; }
    }

    /// <summary>
    /// None keeps each page as it is.
    /// </summary>
    public enum ShapeType
    {
        None
    }

    public enum CompressionType
    {
        CCITT4
    }
}

namespace Aspose.Pdf.Text
{
    /// <summary>
    /// 011 imports this namespace and calls nothing in it.
    /// </summary>
    internal static class NamespaceHolder
    {
    }
}
