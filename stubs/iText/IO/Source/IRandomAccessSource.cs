// Stands in for iText 7's iText.IO.Source.IRandomAccessSource (package itext7, not served):
// the members PdfReader reads through, which 014's ReadOnlyMemoryRandomAccessSource implements.
namespace iText.IO.Source
{
    public interface IRandomAccessSource
    {
        /// <summary>Copies up to len bytes from the position; returns the count copied, or -1 past the end.</summary>
        int Get(long position, byte[] bytes, int off, int len);

        long Length();
    }
}
