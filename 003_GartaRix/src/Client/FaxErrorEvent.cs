/*
 * Handler signature for fax error notifications, taking a sender and FaxErrorEventArgs.
 */
namespace GartaRix.Client
{
    public delegate void FaxErrorEvent(object o, FaxErrorEventArgs e);
}
