/*
 * Result codes for line printer jobs; Ok is 0 and each failure stage has its own explicit value.
 */
namespace GartaRix.Integration.Service
{
    public enum LinePrinterResult : int
    {
        Ok = 0,
        Error = 1,
        ConnectError = 2,
        QueueCommandError = 3,
        ControlCommandError = 4,
        ControlFileError = 5,
        ReceiveFileCommandError = 6,
        ReceiveFileError = 7,
        FileError = 8,
        JobAborted = 9,
        JobCancelled = 10,
    }
}
