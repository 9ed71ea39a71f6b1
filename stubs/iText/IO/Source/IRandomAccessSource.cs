// Stands in for iText 7's iText.IO.Source.IRandomAccessSource (package itext7, not served):
// the members that 014's ReadOnlyMemoryRandomAccessSource implements and PdfReader reads through.
namespace iText.IO.Source
{
    public interface IRandomAccessSource
    {
        /// <summary>The byte at the position, or -1 past the end.</summary>
        int Get(long position);

        /// <summary>Copies up to len bytes from the position; returns the count copied, or -1 past the end.</summary>
        int Get(long position, byte[] bytes, int off, int len);

        long Length();

        void Close();
    }
}
