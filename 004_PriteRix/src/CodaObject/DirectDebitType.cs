/*
 * Names the debit types; None is zero, apart from Unspecified at one.
 */
namespace PriteRix.CodaObject
{
    public enum DirectDebitType
    {
        None,
        Unspecified,
        Recurrent,
        OneOff,
        FirstCollection,
        LastCollection
    }
}
