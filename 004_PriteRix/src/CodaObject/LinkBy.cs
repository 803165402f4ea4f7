/*
 * Names the link methods; None, value zero, is the default.
 */
namespace PriteRix.CodaObject
{
    public enum LinkBy
    {
        None,
        VCS,
        Keywords,
        BankAccount,
        Operation,
        CreditCard
    }
}
