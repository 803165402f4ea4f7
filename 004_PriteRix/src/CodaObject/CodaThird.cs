/*
 * Holds a counterparty's identifiers: name, bank reference, IBAN, ledger account, customer,
 * supplier and bank account. It also records how it was linked. Every string starts empty, and
 * LinkBy starts at its enum's zero value.
 */
namespace PriteRix.CodaObject
{
    public class CodaThird
    {
        public LinkBy LinkBy;
        public string Name = string.Empty;

        public string BankReference = string.Empty;

        public string IBAN = string.Empty;

        public string GLAccount = string.Empty;

        public string Customer = string.Empty;

        public string Supplier = string.Empty;

        public string BankAccount = string.Empty;
    }
}
