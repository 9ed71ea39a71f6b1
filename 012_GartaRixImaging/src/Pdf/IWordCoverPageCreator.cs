/*
 * Fills a Word cover page from a CoverPageModel via file paths, byte spans or streams; these are
 * the same three shapes as IPdfCoverPageCreator, minus the template overloads.
 */
using System;
using System.IO;

namespace GartaRix.Imaging.Pdf
{
    public interface IWordCoverPageCreator
    {
        bool Create(string inputFilename, string outputFilename, CoverPageModel model);

        ReadOnlySpan<byte> Create(ReadOnlySpan<byte> coverPageData, CoverPageModel model);

        bool Create(Stream inputStream, Stream outputStream, CoverPageModel model, bool closeStreams = false);
    }
}
