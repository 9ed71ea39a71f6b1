/*
 * One shared default ReaderProperties, passed to each PdfReader the rotator opens.
 */
using iText.Kernel.Pdf;

namespace GartaRix.Imaging.iText
{
    public static class StaticReaderProperties
    {
        public static readonly ReaderProperties Properties = new ReaderProperties();
    }
}
