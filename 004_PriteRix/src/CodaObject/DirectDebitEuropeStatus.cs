/*
 * Names the direct debit statuses; None, value zero, is the default.
 */
namespace PriteRix.CodaObject
{
    public enum DirectDebitEuropeStatus
    {
        None,
        Paid,
        TechnicalProblem,
        Unspecified,
        DontAgree,
        BankProblem
    }
}
