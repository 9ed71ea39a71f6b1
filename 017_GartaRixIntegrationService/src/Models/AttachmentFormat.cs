namespace GartaRix.Integration.Service.Models
{
    /// <summary>
    /// AttachmentFormat specifies the document format to be used for this routine.
    /// </summary>
    public enum AttachmentFormat : int
    {
        /// <summary>
        /// The values run from 0, Pdf then Tiff, and match the first two PrintFormat values.
        /// </summary>
        Pdf,       // The file is a `PDF` file.
        Tiff       // The file is in `TIFF` format.
    }
}
