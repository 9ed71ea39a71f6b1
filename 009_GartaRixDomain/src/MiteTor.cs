namespace GartaRix.Domain
{
    /// <summary>
    /// Values are implicit from 0, so new members belong at the end.
    /// </summary>
    public enum MiteTor
    {
        /// <summary>
        /// SEN
        /// </summary>
        SEN,

        /// <summary>
        /// Web Client
        /// </summary>
        Web,

        /// <summary>
        /// Federation
        /// </summary>
        Federation
    }
}
