/*
 * Pairs the fax image bytes with their document parameters; both are settable.
 */
namespace GartaRix.Domain
{
    public interface IHasDocument
    {
        byte[] FaxImage { get; set; }
        DocumentParams DocumentParams { get; set; }
    }
}
