namespace GartaRix.Integration.Service.Models
{
    /// <summary>
    /// DataFileFormat specifies the format to be used with DataFile
    /// </summary>
    public enum DataFileFormat : int
    {
        /// <summary>
        /// None is 0, so an unset value means no data file.
        /// </summary>
        None,
        Xml,
        Json,
        Tpl
    }
}
