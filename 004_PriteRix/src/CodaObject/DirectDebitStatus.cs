/*
 * Names the direct debit statuses; None, value zero, is the default.
 */
namespace PriteRix.CodaObject
{
    public enum DirectDebitStatus
    {
        None,
        Paid, 
        RevokedNonExist,
        OtherReason,
        DontAgree,
        BadLink
    }
}
