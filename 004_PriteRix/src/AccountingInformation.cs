/*
 * Loads one accounting document from the ACT table of the shared Global.DB and exposes its
 * journal, dates, signed amount, currency, references and payment state as trimmed strings. The
 * constructor does all the work: it seeks the document by journal, book year, period and number,
 * and takes the first customer or supplier line it meets. It then looks up the third party's VAT
 * number, name, IBAN and BIC in CSF. For a matched line it also totals the other ACT lines that
 * share its match key. It adds and removes its own named queries and reactivates the alias that
 * was current on entry, and every property turns a missing or blank value into an empty string.
 */
using System;

namespace PriteRix
{
    public class AccountingInformation
    {
        /// <summary>
        /// Together with _DocNumber, _Bookyear and _Period, holds the document key as passed to the
        /// constructor; all four are reset to null when ACT is not open or no usable line is found.
        /// </summary>
        private String _DbkCode; 
        private String _DocNumber;           
        private String _Bookyear;
        private String _Period;
        private String _duedate;
        /// <summary>
        /// Amount in hundredths of the currency unit, kept as text and negated for journal types
        /// below 2; the constructor shows a worked value.
        /// </summary>
        private String _Amount;
        private String _vat_no;
        private string _refAccountName;
        private string _datedoc;
        private string _dbktype;
        private string _curr;
        private string _paymentReference;
        /// <summary>
        /// 1 when the line is matched or its DOCSTATUS is "2", otherwise 0, including when no line
        /// is found, since the field keeps its default.
        /// </summary>
        private int _paymentStatus;
        private string _reference;
        private string _thirdCode;
        private string _bankAccountIban;
        private string _bankAccountBic;
        private string _paidAmount;
        private Global global;
        private Tools tools;
        public Tools Tools
        {
            get { return tools; }
            set { tools = value; }
        }

        public Global Global
        {
            get { return global; }
            set { global = value; }
        }

        /// <summary>
        /// Reads everything in one pass, so the object reflects the database at construction time.
        /// period must parse as a 16-bit integer, and dbkCode and docNumber must be non-null,
        /// because all three are formatted into the seek key.
        /// </summary>
        public AccountingInformation(Global global, Tools tools, string dbkCode, string docNumber, string bookYear, string period)
        {
            this.Global = global;
            this.Tools = tools;
            bool isFind = false;

            string prevAlias;
            // Saved so the alias active on entry can be restored at the end; the early return
            // below has not changed the alias, so there is nothing to restore there.
            prevAlias = global.DB.GetCurrentAlias();

            int oldRecno = 0;
            decimal netAmount = 0;

            // Without an open ACT alias no lookup is possible, so the key fields are nulled and
            // every property returns an empty string.
            if (!global.DB.IsAlias("ACT"))
            {
                _DbkCode = null;
                _DocNumber = null;
                _Bookyear = null;
                _Period = null;
                return;
            }
            _DbkCode = dbkCode;
            _DocNumber = docNumber;
            _Bookyear = bookYear;
            _Period = period;

            global.DB.ActivateAlias("ACT");
            // The key is the journal code padded right to 6, the book year, the period as two
            // digits and the document number padded left to 8: "VEN", "A", "3", "15" gives "VEN
            // A03      15". The same key is passed twice to select just that document.
            global.DB.AddQuery("ACT", "SEEKACT", "JNL", "", 0, dbkCode.PadRight(6) + bookYear + String.Format("{0:00}", Convert.ToInt16(period)) + docNumber.PadLeft(8), dbkCode.PadRight(6) + bookYear + String.Format("{0:00}", Convert.ToInt16(period)) + docNumber.PadLeft(8), "NO COMMENT");
            global.DB.ActivateQuery("SEEKACT");
            global.DB.MoveTop();
            // The loop stops at the first line that either has journal type 4 or more or is a
            // customer or supplier line; all other lines are passed over by MoveNext.
            while (!global.DB.SelectionEof() && !isFind)
            {
                // Such a line ends the search at once without filling any detail field, so the key
                // properties keep their values but dates, amount, currency and third-party data
                // stay empty.
                if (tools.Val(global.DB.GetStringValue("ACT->DBKTYPE")) >= 4)//Bank-cash-Misc operation
                {
                    isFind = true;

                    continue;
                }
                if ((global.DB.GetStringValue("ACT->DOCTYPE") == "1") || (global.DB.GetStringValue("ACT->DOCTYPE") == "2"))
                {
                    // Values of four characters or fewer count as empty, so no date is parsed and
                    // DueDate stays blank.
                    if (!String.IsNullOrWhiteSpace(global.DB.GetStringValue("ACT->DUEDATE")) && (global.DB.GetStringValue("ACT->DUEDATE").Trim().Length > 4))
                        _duedate = global.DB.GetDateValue("ACT->DUEDATE").ToShortDateString();

                    if (!String.IsNullOrWhiteSpace(global.DB.GetStringValue("ACT->DATEDOC")) && (global.DB.GetStringValue("ACT->DATEDOC").Trim().Length > 4))
                        _datedoc = global.DB.GetDateValue("ACT->DATEDOC").ToShortDateString();
                    _dbktype = global.DB.GetStringValue("ACT->DBKTYPE");
                    _curr = global.DB.GetStringValue("ACT->CURRCODE").Trim();
                    _paidAmount = "0";
                    // A blank currency code is treated as euros, which also selects AMOUNTEUR
                    // below.
                    if (String.IsNullOrEmpty(_curr))
                    {
                        _curr = "EUR";
                    }
                    // Converts to hundredths and negates for journal types 0 and 1: an AMOUNTEUR
                    // of 12.34 with journal type "0" becomes -1234.00, and with type "2" it stays
                    // 1234.00. _dbktype must parse as a 16-bit integer here.
                    if (_curr == "EUR")
                        _Amount = Convert.ToString(Convert.ToDecimal(global.DB.GetFieldValue("ACT->AMOUNTEUR")) * 100 * ((Convert.ToInt16(_dbktype) < 2) ? -1 : 1));
                    else
                        _Amount = Convert.ToString(Convert.ToDecimal(global.DB.GetFieldValue("ACT->CURRAMOUNT")) * 100 * ((Convert.ToInt16(_dbktype) < 2) ? -1 : 1));

                    _reference = global.DB.GetStringValue("ACT->COMMENT");
                    _paymentReference = global.DB.GetStringValue("ACT->COMMENTEXT");
                    _paymentStatus = global.DB.GetBooleanValue("ACT->IsMatched") ? 1 : 0;
                    _thirdCode = global.DB.GetStringValue("act->accountrp");
                    // A DOCSTATUS of "2" marks the line as settled; the match-number block below
                    // can still overwrite the paid amount.
                    if (global.DB.GetStringValue("ACT->DOCSTATUS") == "2")
                    {
                        _paidAmount = _Amount;
                        _paymentStatus = 1;
                    }
                    // CSF gets its own query, then the seek uses document type plus third-party
                    // account, so the key starts with "1" for a customer line or "2" for a
                    // supplier line. The four fields stay unset when the seek fails.
                    global.DB.ActivateAlias("CSF");
                    global.DB.AddQuery("CSF", "SEEKCSF", "NUMBER", "", 0, "",
                        "", "");
                    global.DB.ActivateQuery("SEEKCSF");
                    global.DB.MoveTop();

                    if (global.DB.SeekKey(global.DB.GetStringValue("act->doctype") + global.DB.GetStringValue("act->accountrp"), false))
                    {
                        _vat_no = global.DB.GetStringValue("csf->VATNUMBER").Trim();
                        _refAccountName = global.DB.GetStringValue("csf->NAME1").Trim();
                        _bankAccountIban = global.DB.GetStringValue("csf->ibanauto").Trim();
                        _bankAccountBic = global.DB.GetStringValue("csf->Bicauto").Trim();
                    }
                    global.DB.RemoveQuery("SEEKCSF");

                    // RecNo() below takes no alias, so ACT must be active again before the record
                    // position is saved.
                    global.DB.ActivateAlias("ACT");
                    // Only lines carrying a match number get a paid amount from matching; the
                    // others keep "0" or the DOCSTATUS value.
                    if (!String.IsNullOrWhiteSpace(global.DB.GetStringValue("ACT->MATCHNO")))
                    {
                        if (global.DB.GetBooleanValue("ACT->IsMatched"))
                        {
                            _paidAmount = _Amount;
                        }
                        else
                        {
                            // For a line that is not fully matched, sums every ACT line sharing
                            // document type, third-party account, old date and match number, in
                            // the line's currency. It then applies the same ×100 and sign rule as
                            // the amount: lines of 100.00 and -40.00 on journal type "2" give
                            // 6000.00.
                            netAmount = 0;
                            oldRecno = global.DB.RecNo();
                            global.DB.ActivateAlias("ACT");
                            global.DB.AddQuery("ACT", "SEEKPAID", "ALL", "", 0, global.DB.GetStringValue("ACT->DOCTYPE") + global.DB.GetStringValue("ACT->ACCOUNTRP") + String.Format(global.DB.GetStringValue("ACT->OLDDATE"), "YYYYMMDD") + global.DB.GetStringValue("ACT->MATCHNO"), global.DB.GetStringValue("ACT->DOCTYPE") + global.DB.GetStringValue("ACT->ACCOUNTRP") + String.Format(global.DB.GetStringValue("ACT->OLDDATE"), "YYYYMMDD") + global.DB.GetStringValue("ACT->MATCHNO"), "NO COMMENT");
                            global.DB.ActivateQuery("SEEKPAID");
                            global.DB.MoveTop();
                            while (!global.DB.SelectionEof())
                            {
                                if (_curr == "EUR")
                                {
                                    netAmount += global.DB.GetDecimalValue("ACT->AMOUNTEUR");
                                }
                                else
                                {
                                    netAmount += global.DB.GetDecimalValue("ACT->CURRAMOUNT");
                                }

                                global.DB.MoveNext();
                            }
                            _paidAmount = Convert.ToString(netAmount * 100 * ((Convert.ToInt16(_dbktype) < 2) ? -1 : 1));
                            global.DB.RemoveQuery("SEEKPAID");
                            // Reactivates SEEKACT and returns to the saved record, so the outer
                            // MoveNext continues from the document line and not from the end of
                            // SEEKPAID.
                            global.DB.ActivateQuery("SEEKACT");
                            global.DB.MoveAbsolute(oldRecno);

                        }
                    }
                    // Set after the first customer or supplier line, so later lines of the same
                    // document never overwrite the fields.
                    isFind = true;
                }
                global.DB.MoveNext();
            }
            // Reaching the end of the selection without a qualifying line nulls the key fields, so
            // every property reports an empty string.
            if (!isFind)
            {
                _DbkCode = null;
                _Bookyear = null;
                _Period = null;
                _DocNumber = null;
            }
            global.DB.RemoveQuery("SEEKACT");
            global.DB.ActivateAlias(prevAlias);
        }
        /// <summary>
        /// Journal of selected transaction
        /// </summary>
        public string JournalCode
        {
            get
            {
                // Covers both the null left by a failed lookup and a blank value; the trim also
                // strips the padding a journal code may carry.
                if (String.IsNullOrWhiteSpace(this._DbkCode))
                {
                    return "";
                }
                return this._DbkCode.Trim();
            }
        }
        /// <summary>
        /// Document number of selected transaction
        /// </summary>
        public string DocNumber
        {
            get
            {
                if (String.IsNullOrWhiteSpace(this._DocNumber))
                {
                    return "";
                }
                return this._DocNumber.Trim();
            }
        }

        /// <summary>
        /// Bookyear of selected transaction
        /// </summary>
        public string BookyearLetter
        {
            get
            {
                if (String.IsNullOrWhiteSpace(this._Bookyear))
                {
                    return "";
                }
                return this._Bookyear.Trim();
            }
        }

        /// <summary>
        /// Period number of selected transaction
        /// </summary>
        public string PeriodNumber
        {
            get
            {
                if (String.IsNullOrWhiteSpace(this._Period))

                {
                    return "";
                }
                // Returned as passed to the constructor, not in the two-digit form used in the
                // seek key, so "3" stays "3".
                return this._Period.Trim();
            }
        }
        /// <summary>
        /// Due date of selected transaction
        /// </summary>
        public string DueDate
        {
            get
            {
                if (String.IsNullOrWhiteSpace(this._duedate))
                {
                    return "";
                }
                return this._duedate.Trim();
            }
        }
        /// <summary>
        /// Amount of selected transaction
        /// </summary>
        public string Amount
        {
            get
            {
                if (String.IsNullOrWhiteSpace(this._Amount))
                {
                    return "";
                }
                // The text comes from Convert.ToString, so its decimal separator follows the
                // current culture.
                return this._Amount.Trim();
            }
        }
        /// <summary>
        /// Third VAT number
        /// </summary>
        public string VATNo
        {
            get
            {
                if (String.IsNullOrWhiteSpace(this._vat_no))
                {
                    return "";
                }
                return this._vat_no.Trim();
            }
        }
        /// <summary>
        /// Third name
        /// </summary>
        public string RefAccountName
        {
            get
            {
                if (String.IsNullOrWhiteSpace(this._refAccountName))
                {
                    return "";
                }
                return this._refAccountName.Trim();
            }
        }
        /// <summary>
        /// Date of selected transaction
        /// </summary>
        public string DateDoc
        {
            get
            {
                if (String.IsNullOrWhiteSpace(this._datedoc))
                {
                    return "";
                }
                return this._datedoc.Trim();
            }
        }
        /// <summary>
        /// Journal type of selected transaction
        /// </summary>
        public string JournalType
        {
            get
            {
                if (String.IsNullOrWhiteSpace(this._dbktype))
                {
                    return "";
                }
                return this._dbktype.Trim();
            }
        }
        /// <summary>
        /// Currency code of selected transaction
        /// </summary>
        public string Currency
        {
            get
            {
                if (String.IsNullOrWhiteSpace(this._curr))
                {
                    return "";
                }
                return this._curr.Trim();
            }
        }
        /// <summary>
        /// Payment reference of selected transaction
        /// </summary>
        public string PaymentReference
        {
            get
            {
                if (String.IsNullOrWhiteSpace(this._paymentReference))
                {
                    return "";
                }
                return this._paymentReference.Trim();
            }
        }

        /// <summary>
        /// Payment status of the selected transaction
        /// </summary>
        public int? PaymentStatus
        {
            get
            {
                // The nullable return type never carries null here, because the underlying int
                // field always has a value.
                return this._paymentStatus;
            }
        }
        /// <summary>
        /// Reference of selected transaction
        /// </summary>
        public string Reference
        {
            get
            {
                if (String.IsNullOrWhiteSpace(this._reference))
                {
                    return "";
                }
                return this._reference.Trim();
            }
        }

        /// <summary>
        /// Third code
        /// </summary>
        public string ThirdCode
        {
            get
            {
                if (String.IsNullOrWhiteSpace(this._thirdCode))
                {
                    return "";
                }
                return this._thirdCode.Trim();
            }
        }
        /// <summary>
        /// BankAccountIban of third
        /// </summary>
        public string BankAccountIban
        {
            get
            {
                if (String.IsNullOrWhiteSpace(this._bankAccountIban))
                {
                    return "";
                }
                return this._bankAccountIban.Trim();
            }
        }
        /// <summary>
        /// Bank Account Bic of third
        /// </summary>
        public string BankAccountBic
        {
            get
            {
                if (String.IsNullOrWhiteSpace(this._bankAccountBic))
                {
                    return "";
                }
                return this._bankAccountBic.Trim();
            }
        }
    }
}
