/*
 * Handler signature for received-fax notifications, taking a sender and FaxReceiveEventArgs.
 */
namespace GartaRix.Client
{
    public delegate void FaxReceiveEvent(object o, FaxReceiveEventArgs e);
}
