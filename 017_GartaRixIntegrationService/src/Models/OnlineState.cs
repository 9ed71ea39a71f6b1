/*
 * Service connection states with fixed values: Offline 0, Online 1, Unauthorized 2.
 */
namespace GartaRix.Integration.Service.Models
{
    public enum OnlineState : int
    {
        Offline = 0,
        Online = 1,
        Unauthorized = 2
    }
}
