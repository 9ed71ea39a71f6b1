namespace GartaRix.Domain.CoverPages;

/// <summary>
/// Both values are in seconds. The defaults are 3,600 (one hour) for an account's device settings
/// and 86,400 (one day) for templates.
/// </summary>
public class CoverPageCacheConfiguration
{
    /// <summary>
    /// The number of seconds an account's <see cref="DeviceSetting"/>s will be cached for.
    /// </summary>
    public int AccountDeviceExpirationSeconds { get; set; } = 3_600;

    /// <summary>
    /// The number of seconds that a cover page's template will be cached for.
    /// </summary>
    public int TemplateExpirationSeconds { get; set; } = 86_400;
}
