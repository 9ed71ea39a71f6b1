namespace GartaRix.Domain
{
    /// <summary>
    /// Values are implicit from 0, so Unknown is also the default of an unset field.
    /// </summary>
    public enum FaxDocumentType
    {
        /// <summary>
        /// Unknown document format.
        /// </summary>
        Unknown,
        /// <summary>
        /// Tiff document.
        /// </summary>
        Tiff,
        /// <summary>
        /// PDF document.
        /// </summary>
        Pdf,
        /// <summary>
        /// PCL document.
        /// </summary>
        Pcl,
        /// <summary>
        /// Postscript document.
        /// </summary>
        Postscript,
        /// <summary>
        /// RTF document.
        /// </summary>
        Rtf,
        /// <summary>
        /// SENx document.
        /// </summary>
        SENx,
        /// <summary>
        /// Native document.
        /// </summary>
        Native
    }
}
