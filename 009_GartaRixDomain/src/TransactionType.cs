/*
 * Transaction kinds numbered 0 to 5, with Federation fixed at 10.
 */
namespace GartaRix.Domain
{
    public enum TransactionType
    {
        Fax,
        SEN,
        SENDocument,
        SENx,
        SENCapture,
        ISEN,
        Federation = 10,
    }
}
