/*
 * Queue direction as an enum: Send is 0 and Receive is 1.
 */
namespace GartaRix.Integration.Service.Models
{
    public enum QueueType
    {
        Send,
        Receive
    }
}
