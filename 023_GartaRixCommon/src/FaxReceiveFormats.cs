namespace GartaRix.Common
{
    /// <summary>
    /// Determines the format in which received documents are converted.
    /// </summary>
    public enum FaxReceiveFormats
    {
        /// <summary>
        /// Used the format in which the document is received.
        /// </summary>
        Default,
        /// <summary>
        /// Convert the document into a TIFF Grp 3 format.
        /// </summary>
        TiffG3,
        /// <summary>
        /// Convert the document into a TIFF Grp 4 format.
        /// </summary>
        TiffG4
    }
}
