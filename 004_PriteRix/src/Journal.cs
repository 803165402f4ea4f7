/*
 * Holds one journal of a bookyear as filled by Bookyear.RefreshJournal: its code, types and
 * description, plus the bank account, IBAN, BIC and currency parsed from the journal options of
 * type 4 journals. Every string getter except Type returns an empty string for a null or blank
 * value and trims the rest, so callers get no null from them.
 */
using System;

namespace PriteRix
{
    public class Journal
    {
        /**
         * Describe The journal list of the bookyear
         */

        #region Private Attributes
        private string _Code; //Code de writing du journal
        private string _Type; //Type de journal
        private string _Type2; //deuxieme type de journal
        /// <summary>
        /// The four banking fields below are set only for type 4 journals; for other journals they
        /// read as empty strings.
        /// </summary>
        private string _BankAccount; //compte banquaire du journal
        private string _IBAN; //IBAN du journal
        private string _Bic; //BIC du journal
        private string _Currency; //Currency of bank account
        private string _Desc;
        #endregion

        #region Properties
        public string Description
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_Desc)) return "";
                return _Desc.Trim();
            }
            set { _Desc = value; }
        }
        public string Code
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_Code)) return "";
                return _Code.Trim();
            }
            set
            {
                _Code = value;
            }
        }
        public string Type
        {
            // Type is returned exactly as stored, untrimmed and possibly null, and RefreshJournal
            // compares it to "4" in this raw form.
            get { return _Type; }
            set { _Type = value; }
        }
        public string Type2
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_Type2)) return "";
                return _Type2.Trim();
            }
            set { _Type2 = value; }
        }
        public string BankAccount
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_BankAccount)) return "";
                return _BankAccount.Trim();
            }
            set { _BankAccount = value; }
        }
        public string IBAN
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_IBAN)) return "";
                return _IBAN.Trim();
            }
            set { _IBAN = value; }
        }
        public string BIC
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_Bic)) return "";
                return _Bic.Trim();
            }
            set { _Bic = value; }
        }
        public string Currency
        {
            get
            {
                if (string.IsNullOrWhiteSpace(_Currency)) return "";
                return _Currency.Trim();
            }
            set { _Currency = value; }
        }
        #endregion
    }
}
