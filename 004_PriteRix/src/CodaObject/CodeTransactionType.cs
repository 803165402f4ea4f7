/*
 * Names the transaction type codes; None, value zero, is the default.
 */
namespace PriteRix.CodaObject
{
    public enum CodeTransactionType
    {
        None,
        Paid,
        Reject,
        Return,
        Refund,
        Reversal,
        Cancellation
    }
}
