using System;
using System.Collections.Generic;

namespace GartaRix.Imaging.Pdf
{
    /// <summary>
    /// The composed document and the errors passed over on the way (when errors are ignored).
    /// </summary>
    public class PdfComposerResult<T>
    {
        public PdfComposerResult(T output, IReadOnlyList<Exception> errors)
        {
            Output = output;
            Errors = errors ?? Array.Empty<Exception>();
        }

        public T Output { get; }

        public IReadOnlyList<Exception> Errors { get; }
    }
}
