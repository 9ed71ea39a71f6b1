using GartaRix.IO;

namespace GartaRix.Imaging
{
    /// <summary>
    /// Tells document types apart by their first bytes.
    /// </summary>
    public static class DocumentTools
    {
        public static bool IsPdf(byte[] data) => data != null && FileTypeDetector.IsPdf(data);

        public static bool IsTiff(byte[] data) => data != null && FileTypeDetector.IsTiff(data);
    }
}
