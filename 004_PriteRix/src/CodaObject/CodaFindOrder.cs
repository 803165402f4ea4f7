/*
 * Names the find orders; None, value zero, is the default.
 */
namespace PriteRix.CodaObject
{
    public enum CodaFindOrder
    {
        None,
        Operation,
        BankAccount,
        Keywords
    }
}
