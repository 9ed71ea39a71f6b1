namespace GartaRix.Domain
{
    /// <summary>
    /// Values are implicit from 0, so reordering changes stored numbers.
    /// </summary>
    public enum DocumentStorageType
    {
        /// <summary>
        /// Database
        /// </summary>
        Database,
        /// <summary>
        /// Amazon S3 Storage
        /// </summary>
        S3,
    }
}
