/*
 * Names the issuing institutions; None, value zero, is the default.
 */
namespace PriteRix.CodaObject
{
    public enum IssuingInstitution
    {
        None,
        Mastercard,
        Visa,
        AmericanExpress,
        DinersClub,
        Other
    }
}
