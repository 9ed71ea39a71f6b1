using GartaRix.IO;

namespace GartaRix.Imaging
{
    /// <summary>
    /// Tells document types apart by their first bytes; null data (an empty span) is neither.
    /// </summary>
    public static class DocumentTools
    {
        public static bool IsPdf(byte[] data) => FileTypeDetector.IsPdf(data);

        public static bool IsTiff(byte[] data) => FileTypeDetector.IsTiff(data);
    }
}
