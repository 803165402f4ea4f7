/*
 * Names the accounting modes; None, value zero, is the default.
 */
namespace PriteRix.CodaObject
{
    public enum AccountingMode
    {
        None,
        Nominal,
        Individually
    }
}
