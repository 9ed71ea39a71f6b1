namespace GartaRix.Integration.Service.Models
{
    /// <summary>
    /// PrintFormat specifies the print format for this routing
    /// </summary>
    public enum PrintFormat : int
    {
        /// <summary>
        /// Pdf and Tiff match the AttachmentFormat values 0 and 1.
        /// </summary>
        Pdf,       // The file is a `PDF` file.
        Tiff,      // The file is in `TIFF` format.
        Pcl,       // The file is in `PCL` format.
        Ps,        // The file is in `PS` format.
        Xps        // The file is in `XPS` format
    }
}
