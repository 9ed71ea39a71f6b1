namespace GartaRix.Domain
{
    /// <summary>
    /// Fax priority enum.
    /// </summary>
    public enum FaxPriority
    {
        /// <summary>
        /// Low priority.
        /// </summary>
        Low = 0,
        /// <summary>
        /// Normal priority.
        /// </summary>
        Normal = 1,
        /// <summary>
        /// High priority.
        /// </summary>
        High = 2,
    };
}
