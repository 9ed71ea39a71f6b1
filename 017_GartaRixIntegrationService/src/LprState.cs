/*
 * States of an LPR exchange, numbered from command to data file.
 */
namespace GartaRix.Integration.Service
{
    public enum LprState : int
    {
        Command = 0,
        SubCommand = 1,
        ControlFile = 2,
        DataFile = 3,
    }
}
