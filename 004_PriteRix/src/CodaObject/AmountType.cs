/*
 * Names the amount types; None, value zero, is the default.
 */
namespace PriteRix.CodaObject
{
    public enum AmountType
    {
        None,
        Dividend,
        Interest
    }
}
