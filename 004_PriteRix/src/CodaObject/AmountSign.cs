/*
 * Names the amount signs; None, value zero, is the default.
 */
namespace PriteRix.CodaObject
{
    public enum AmountSign
    {
        None,
        Debit,
        Credit
    }
}
