/*
 * Transaction kinds numbered from zero, with Federation fixed at 10.
 */
namespace GartaRix.Client
{
    public enum TransactionType
    {
        Fax,
        SEN,
        SENDocument,
        SENx,
        SENCapture,
        Federation = 10
    }

}
