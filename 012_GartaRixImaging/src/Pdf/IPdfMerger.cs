/*
 * Merges several PDFs into one, either from byte arrays into a returned array or from streams into
 * a caller-supplied stream.
 */
using System.Collections.Generic;
using System.IO;

namespace GartaRix.Imaging.Pdf
{
    public interface IPdfMerger
    {
        byte[] Merge(IEnumerable<byte[]> inputPdfs);

        void Merge(IEnumerable<Stream> inputStreams, Stream outputStream);
    }
}
