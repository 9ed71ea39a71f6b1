/*
 * Five alert levels, with Information as 0 and Critical as 4.
 */
namespace GartaRix.Integration.Service.Models
{
    public enum ServiceAlertType
    {
        Information,
        Warning,
        Error,
        Severe,
        Critical
    }
}
