/*
 * Declares how a cover page and a sequence of page documents are combined into one composed
 * result, wrapped in a PdfComposerResult. Two overloads work on in-memory ReadOnlyMemory<byte>
 * data and return the composed bytes; the two ComposeAsync overloads read Streams, obtain the
 * output Stream from the caller's factory, and accept a CancellationToken. Each form comes with
 * and without a cover page plus CoverPageModel, and each takes an ignoreErrors flag and an
 * optional callback that configures IPdfConversionOptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace GartaRix.Imaging.Pdf
{
    public interface IPdfComposer
    {
        PdfComposerResult<ReadOnlyMemory<byte>> Compose(
            ReadOnlyMemory<byte> coverPageData,
            CoverPageModel coverPageModel,
            IEnumerable<ReadOnlyMemory<byte>> pagesData,
            bool ignoreErrors,
            Action<IPdfConversionOptions>? pdfConversionOptions = null);

        PdfComposerResult<ReadOnlyMemory<byte>> Compose(
            IEnumerable<ReadOnlyMemory<byte>> pagesData,
            bool ignoreErrors,
            Action<IPdfConversionOptions>? pdfConversionOptions = null);

        /// <summary>
        /// The output Stream comes from outputStreamFactory, not from a parameter, so the
        /// implementation decides when to call it.
        /// </summary>
        Task<PdfComposerResult<Stream>> ComposeAsync(
            Stream coverPageStream,
            CoverPageModel coverPageModel,
            IEnumerable<Stream> pagesStreams,
            Func<Stream> outputStreamFactory,
            bool ignoreErrors,
            Action<IPdfConversionOptions>? pdfConversionOptions = null,
            CancellationToken cancellationToken = default);

        Task<PdfComposerResult<Stream>> ComposeAsync(
            IEnumerable<Stream> pagesStreams,
            Func<Stream> outputStreamFactory,
            bool ignoreErrors,
            Action<IPdfConversionOptions>? pdfConversionOptions = null,
            CancellationToken cancellationToken = default);
    }
}
