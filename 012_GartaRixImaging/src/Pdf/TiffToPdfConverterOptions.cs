/*
 * A settable property bag for TIFF-to-PDF conversion: compression, default resolution and page
 * size, paper size, display flags, and document metadata such as title and author. It holds no
 * logic. Nullable properties let an unset value be told apart from an explicit zero.
 */
using System;

namespace GartaRix.Imaging.Pdf
{
    public class TiffToPdfConverterOptions
    {
        public TiffToPdfCompressionType CompressionType { get; set; }

        /// <summary>
        /// Nullable so that leaving it unset differs from an explicit quality of zero; no range is
        /// enforced here.
        /// </summary>
        public short? CompressionQuality { get; set; }

        public bool NoPassThrough { get; set; }

        public bool UseCentimeters { get; set; }

        public float? DefaultResolutionX { get; set; }

        public float? DefaultResolutionY { get; set; }

        public float? DefaultPageWidth { get; set; }

        public float? DefaultPageLength { get; set; }

        public bool OverrideResolution { get; set; }

        public TiffToPdfPaperSize? PaperSize { get; set; }

        public bool InvertColorspace { get; set; }

        public bool FitWindow { get; set; }

        public DateTime? DateTime { get; set; }

        public string DateTimeFormat { get; set; }

        public string Creator { get; set; }

        public string Author { get; set; }

        public string Title { get; set; }

        public string Subject { get; set; }

        public string Keywords { get; set; }

        public bool InterpolateImage { get; set; }
    }
}
