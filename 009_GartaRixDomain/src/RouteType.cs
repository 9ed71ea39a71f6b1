/*
 * Delivery routes, numbered implicitly from Fax at 0.
 */
namespace GartaRix.Domain
{
    public enum RouteType
    {
        Fax,
        SEN,
        Federation,
        Npi,
        Direct,
    }
}
