/*
 * Exposes a single Update call for the receiving service.
 */
namespace GartaRix.Integration.Service
{
    public interface IReceiverService
    {
        void Update();
    }
}
