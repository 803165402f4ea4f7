// Stands in for the Connect service's client library: the objects the service returns and takes
// (companies, folders, documents with their accounting and invoice data, pages).
using System.Collections.Generic;

namespace ObdaLin.Connect.SDK.Client.OM
{
    public class Company
    {
        public int id;
        public string name, identifier;
    }

    public class Folder
    {
        public int id;
    }

    public class Document
    {
        public int id, type, status, folder_id;
        public bool unread;
        public string name;
        public Accounting accounting;
        public Invoice invoice;
        public List<Page> pages;

        public class Accounting
        {
            public int? doc_nr;
            public string journal, period, third_code;
        }

        public class Invoice
        {
            public int? amount, payment_reference_format, payment_status;
            public string currency, date, due_date, payment_reference, reference, third_name;
            public List<VatNumber> vat_numbers;
            public List<BankAccount> bank_accounts;
        }

        public class VatNumber
        {
            public string number;

            public VatNumber(string number)
            {
                this.number = number;
            }
        }

        public class BankAccount
        {
            public string iban, bic;

            public BankAccount(string iban, string bic)
            {
                this.iban = iban;
                this.bic = bic;
            }
        }
    }

    public class Page
    {
        public int id;
        public PageFile file;
    }

    /// <summary>
    /// The uploaded file of a page; hash is the MD5 of its bytes in lowercase hex.
    /// </summary>
    public class PageFile
    {
        public string hash;
    }
}
