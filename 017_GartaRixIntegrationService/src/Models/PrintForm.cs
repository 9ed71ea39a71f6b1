namespace GartaRix.Integration.Service.Models
{
    /// <summary>
    /// PrintForm specifies the print form
    /// </summary>
    public enum PrintForm : int
    {
        /// <summary>
        /// Auto is 0, so an unset form uses the job's own page size.
        /// </summary>
        Auto,       // Uses the job's message form
        Letter,     // Generate output for letter size page
        Legal,      // Generate output for legal size page
        A4          // Generates output for A4 size page
    }
}
