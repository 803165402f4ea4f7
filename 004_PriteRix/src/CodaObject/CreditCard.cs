/*
 * Names the card kinds; None, value zero, is the default.
 */
namespace PriteRix.CodaObject
{
    public enum CreditCard
    {
        None,
        Bancontact,
        Maestro,
        Private,
        Tina,
        Other
    }
}
