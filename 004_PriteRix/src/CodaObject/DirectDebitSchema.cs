/*
 * Names the schemas; None is zero, apart from Unspecified at one.
 */
namespace PriteRix.CodaObject
{
    public enum DirectDebitSchema
    {
        None,
        Unspecified,
        SEPACore,
        SEPAB2B
    }
}
