/*
 * Fills a cover page from a CoverPageModel, working on file paths, byte spans or streams, and
 * reporting success as a bool.
 */
using System;
using System.IO;

namespace GartaRix.Imaging.Pdf
{
    public interface IPdfCoverPageCreator
    {
        bool Create(string inputFilename, string outputFilename, CoverPageModel model);

        /// <summary>
        /// Unlike the other overloads, this one returns the produced bytes instead of a success
        /// flag.
        /// </summary>
        ReadOnlySpan<byte> Create(ReadOnlySpan<byte> coverPageData, CoverPageModel model);

        bool Create(Stream inputStream, Stream outputStream, CoverPageModel model, bool closeStreams = false);

        /// <summary>
        /// These two overloads also take a separate cover template; closeStreams defaults to false.
        /// </summary>
        bool Create(string coverTemplateFilename, string inputFilename, string outputFilename, CoverPageModel model);

        bool Create(Stream coverTemplateStream, Stream inputStream, Stream outputStream, CoverPageModel model, bool closeStreams = false);
    }
}
