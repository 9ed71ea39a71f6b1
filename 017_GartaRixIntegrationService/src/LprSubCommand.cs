/*
 * Sub-command codes whose values 2 and 3 match the ControlFile and DataFile members of LprState.
 */
namespace GartaRix.Integration.Service
{
    public enum LprSubCommand : int
    {
        ControlFile = 2,
        DataFile = 3,
    }
}
