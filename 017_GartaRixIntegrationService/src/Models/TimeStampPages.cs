/*
 * Two page options for time stamps: All is 0 and First is 1.
 */
namespace GartaRix.Integration.Service.Models
{
    public enum TimeStampPages
    {
        All,
        First
    }
}
