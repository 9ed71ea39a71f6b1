namespace GartaRix
{
    /// <summary>
    /// How a job's number is dialled (the DialMode setting): normalized national digits, E.164
    /// with the plus sign, or E.164 without it.
    /// </summary>
    public enum DialModes
    {
        Default,
        E164,
        E164NoPlus
    }

    /// <summary>
    /// Kind of a GartaRixArchive entry; no caller names a value.
    /// </summary>
    public enum GartaRixArchiveType
    {
    }
}
