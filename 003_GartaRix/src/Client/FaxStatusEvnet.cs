/*
 * Handler signature for fax status updates, taking a sender and FaxStatusEventArgs.
 */
namespace GartaRix.Client
{
    public delegate void FaxStatusEvent(object o, FaxStatusEventArgs e);
}
