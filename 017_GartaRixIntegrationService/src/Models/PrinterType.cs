/*
 * Two printer kinds as enum values: Lpd is 0 and Ipp is 1.
 */
namespace GartaRix.Integration.Service.Models
{
    public enum PrinterType
    {
        Lpd,
        Ipp
    }
}
