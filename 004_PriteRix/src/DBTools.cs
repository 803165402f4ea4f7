/*
 * Wraps common reads and writes on the shared Global.DB aliases used when posting accounting
 * entries. Lookups resolve a central account from a VAT code through CODEVAT and ACF, or from a
 * customer or supplier record in CSF, and CheckIfDocExist probes ACT over every period of a book
 * year. AddRecordACT appends one ACT line and then calls UpdateSolde, which adds the amount to the
 * third party's debit or credit totals in CSF and, by calling itself, to the central GL account in
 * ACF. WriteAnalytical records the matching analytic lines in ANT. Global and Tools must be
 * assigned before any call, and each overload without a log passes a null log to the full version.
 */
using System;
using System.Diagnostics.Eventing.Reader;
using System.Windows.Forms;
using PriteRix.Classes;

namespace PriteRix
{
    public class DBTools
    {
        private Global global;
        private Tools tools;
        /// <summary>
        /// Holds the message of the last failed AddRecordACT; nothing here clears it on success, so
        /// it is only meaningful right after a false return.
        /// </summary>
        private string _LastErrorMessage;

        public Global Global
        {
            get { return global; }
            set { global = value; }
        }
        public Tools Tools
        {
            get { return tools; }
            set { tools = value; }
        }

        public string LastErrorMessage
        {
            get
            {
                return _LastErrorMessage;
            }
            set
            {
                _LastErrorMessage = value;
            }
        }

        /// <summary>
        /// Resolves the central account in two steps: the VAT code row's account field chosen by
        /// Type, then the ACF account whose per-year GLCENTRAL index matches it. Type "0" and "2"
        /// read ACCINV1, "1" and "3" read ACCCN1, and any other Type leaves the account blank
        /// before the ACF search.
        /// </summary>
        public string FindCentralVat(string VATCode, string Type, string BookYear)
        {
            string prevAlias;
            string CentralVat = "";

            prevAlias = Global.DB.GetCurrentAlias();

            //1- Retrouver les comptes centraux par rapport au code vat
            Global.DB.AddQuery("CODEVAT", "CNTLVAT", "CODE", "", 0, VATCode, VATCode, "");
            Global.DB.ActivateQuery("CNTLVAT");
            Global.DB.MoveTop();
            if (Global.DB.SelectionReccount() > 0)
            {
                switch (Type)
                {
                    case "0":
                        CentralVat = Global.DB.GetStringValue("CODEVAT->ACCINV1");
                        break;
                    case "1":
                        CentralVat = Global.DB.GetStringValue("CODEVAT->ACCCN1");
                        break;
                    case "2":
                        CentralVat = Global.DB.GetStringValue("CODEVAT->ACCINV1");
                        break;
                    case "3":
                        CentralVat = Global.DB.GetStringValue("CODEVAT->ACCCN1");
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // An unknown VAT code falls back to the central code "V01" for the ACF search.
                CentralVat = "V01";

            }
            Global.DB.RemoveQuery("CNTLVAT");

            // The index name is GLCENTRAL followed by the book year's index from SocParam, so each
            // year has its own central index; year index 1 gives "GLCENTRAL1".
            Global.DB.AddQuery("ACF", "SEEKCNTL", "GLCENTRAL" + Global.SocParam.SigIndiceOfYear(Tools.YearVal(BookYear)).ToString(), "", 0, CentralVat, CentralVat, "");
            Global.DB.ActivateQuery("SEEKCNTL");
            Global.DB.MoveTop();
            if (Global.DB.SelectionReccount() > 0)
            {
                return Global.DB.GetStringValue("ACF->NUMBER");
            }
            else
            {
                // When no ACF account matches, the fixed account "451000" is returned instead of
                // an empty string.
                return "451000";

            }


        }


        /// <summary>
        /// Recherche du compte central d'un tiers
        /// </summary>
        /// <param name="Type">Tipo de tiercero</param>
        /// <param name="_Reference"></param>
        /// <returns></returns>
        public string FindCentralThirdParty(string Type, string _Reference)
        {

            // Selects the CSF record keyed by type plus reference; unlike UpdateSolde, the
            // reference is not passed through Tools.UnTrim, so it must already match the stored
            // key. An empty string means no record, otherwise the CENTRAL field of the selected
            // record is returned, read without an alias prefix.
            Global.DB.AddQuery("CSF", "SEEKCSF", "NUMBER", "", 0, Type + _Reference, Type + _Reference, "");
            Global.DB.ActivateQuery("SEEKCSF");
            Global.DB.MoveTop();
            if (Global.DB.SelectionReccount() == 0)
            {
                return "";

            }
            return Global.DB.GetStringValue("CENTRAL");

        }

        public string FindCentralCustomer(string _Reference)
        {
            // Type "1" selects customers, the same code AddRecordACT treats as a sale.
            return FindCentralThirdParty("1", _Reference);
        }

        public string FindCentralSupplier(string _Reference)
        {
            // Type "2" selects suppliers, the same code AddRecordACT treats as a purchase.
            return FindCentralThirdParty("2", _Reference);
        }




        /// <summary>
        /// Probes ACT for the document in each period of the book year and returns true at the
        /// first hit, with FindPeriod set to that period code; FindPeriod stays empty when nothing
        /// is found.
        /// </summary>
        public bool CheckIfDocExist(string BookYear, string Journal, string DocNumber, out String FindPeriod)
        {
            FindPeriod = "";
            string prevAlias;
            prevAlias = Global.DB.GetCurrentAlias();
            int i;
            bool result = false;
            string period = "";
            // The period count comes from SocParam for the given book year, so the loop runs once
            // per period of that year.
            for (i = 0; i < Global.SocParam.NbrPeriodByYear(Tools.YearVal(BookYear)); i++)
            {
                // Period codes are two digits built from the loop index, and the last index is
                // replaced by "99": with 14 periods the codes tried are "00" to "12" and then
                // "99".
                if (i < 10)
                    period = "0" + i.ToString();
                else
                    period = i.ToString();
                if (i == Global.SocParam.NbrPeriodByYear(Tools.YearVal(BookYear)) - 1)
                {
                    period = "99";
                }
                // Same key layout as the ACT seek in AccountingInformation: journal padded to 6,
                // book year, two-digit period, document number padded left to 8.
                Global.DB.AddQuery("ACT", "ISDOCEXIST", "JNL", "", 0, Journal.PadRight(6) + BookYear + period + DocNumber.PadLeft(8), Journal.PadRight(6) + BookYear + period + DocNumber.PadLeft(8), "");
                Global.DB.ActivateQuery("ISDOCEXIST");
                Global.DB.MoveTop();
                if (Global.DB.SelectionReccount() > 0)
                {
                    result = true;
                    FindPeriod = period;
                    break;
                }
                // Runs only after a miss; a hit breaks out of the loop first.
                Global.DB.RemoveQuery("ISDOCEXIST");
            }
            return result;
        }

        public bool AddRecordACT(string DocType, string DbkCode, string DbkType, string DocNumber, string DocOrder, string OpCode, string AccountGL, string AccountRP, string Bookyear, string Period, DateTime? Date, DateTime? DateDoc, DateTime? DueDate, string Comment, string CommentExt, decimal Amount, decimal AmountEur, decimal VatBase, string VatCode, decimal CurrAmount, string CurrCode, decimal CurrEurBase, decimal VatTax, string VatImput, decimal CurrRate, string MatchNo, DateTime? OldDate, bool IsMatch, bool IsTemp, bool? isDoc = null, string CodaKey = "")
        {
            Logger.Log myLog = null;
            // Forwards every argument unchanged to the logging overload, with a null log.
            return AddRecordACT(DocType, DbkCode, DbkType, DocNumber, DocOrder, OpCode, AccountGL, AccountRP, Bookyear, Period,
                 Date, DateDoc, DueDate, Comment, CommentExt, Amount, AmountEur,
                 VatBase, VatCode, CurrAmount, CurrCode, CurrEurBase,
                 VatTax, VatImput, CurrRate, MatchNo, OldDate, IsMatch, IsTemp, ref myLog, isDoc, CodaKey);
        }

        /// <summary>
        /// Appends one ACT line, fills it from the arguments, then updates running totals;
        /// ISPOSITIVE is always written as true. It returns false, with LastErrorMessage set, only
        /// when the record cannot be added; the individual field writes are not checked.
        /// </summary>
        public bool AddRecordACT(string DocType, string DbkCode, string DbkType, string DocNumber, string DocOrder, string OpCode, string AccountGL, string AccountRP, string Bookyear, string Period, DateTime? Date, DateTime? DateDoc, DateTime? DueDate, string Comment, string CommentExt, decimal Amount, decimal AmountEur, decimal VatBase, string VatCode, decimal CurrAmount, string CurrCode, decimal CurrEurBase, decimal VatTax, string VatImput, decimal CurrRate, string MatchNo, DateTime? OldDate, bool IsMatch, bool IsTemp, ref Logger.Log myLog, bool? isDoc = null, string CodaKey = "")
        {
            string prevAlias;
            prevAlias = Global.DB.GetCurrentAlias();
            Global.DB.ActivateAlias("ACT");
            if (!Global.DB.RecordAdd("ACT", ref myLog))
            {
                // The entry alias is restored before returning, so the caller finds the same alias
                // active on both paths.
                Global.DB.ActivateAlias(prevAlias);
                _LastErrorMessage = "Error: Unable to add record in ACT file";
                return false;
            }
            Global.DB.PutFieldValue("DOCTYPE", DocType, ref myLog);
            Global.DB.PutFieldValue("DBKCODE", DbkCode, ref myLog);
            Global.DB.PutFieldValue("DBKTYPE", DbkType, ref myLog);
            Global.DB.PutFieldValue("DOCNUMBER", DocNumber, ref myLog);
            Global.DB.PutFieldValue("DOCORDER", DocOrder, ref myLog);
            Global.DB.PutFieldValue("OPCODE", OpCode, ref myLog);
            Global.DB.PutFieldValue("ACCOUNTGL", AccountGL, ref myLog);
            Global.DB.PutFieldValue("ACCOUNTRP", AccountRP, ref myLog);
            Global.DB.PutFieldValue("BOOKYEAR", Bookyear, ref myLog);
            Global.DB.PutFieldValue("PERIOD", Period, ref myLog);
            Global.DB.PutFieldValue("DATE", Converter.DateTimeToString(Date), ref myLog);
            Global.DB.PutFieldValue("DATEDOC", Converter.DateTimeToString(DateDoc), ref myLog);
            Global.DB.PutFieldValue("DUEDATE", Converter.DateTimeToString(DueDate), ref myLog);
            Global.DB.PutFieldValue("COMMENT", Comment, ref myLog);
            Global.DB.PutFieldValue("COMMENTEXT", CommentExt, ref myLog);
            Global.DB.PutFieldValue("AMOUNT", Amount, ref myLog);
            Global.DB.PutFieldValue("AMOUNTEUR", AmountEur, ref myLog);
            Global.DB.PutFieldValue("VATBASE", VatBase, ref myLog);
            Global.DB.PutFieldValue("VATCODE", VatCode, ref myLog);
            Global.DB.PutFieldValue("CURRAMOUNT", CurrAmount, ref myLog);
            Global.DB.PutFieldValue("CURRCODE", CurrCode, ref myLog);
            Global.DB.PutFieldValue("CURREURBASE", CurrEurBase, ref myLog);
            Global.DB.PutFieldValue("VATTAX", VatTax, ref myLog);
            Global.DB.PutFieldValue("VATIMPUT", VatImput, ref myLog);
            Global.DB.PutFieldValue("CURRATE", CurrRate, ref myLog);
            Global.DB.PutFieldValue("MATCHNO", MatchNo, ref myLog);
            Global.DB.PutFieldValue("OLDDATE", Converter.DateTimeToString(OldDate), ref myLog);
            Global.DB.PutFieldValue("ISMATCH", IsMatch, ref myLog);
            Global.DB.PutFieldValue("ISTEMP", IsTemp, ref myLog);
            Global.DB.PutFieldValue("ISPOSITIVE", true, ref myLog);
            // CODAKEY is written only when the ACT table has that column, so tables without it
            // still accept the record.
            if (Global.DB.FieldExist("CODAKEY"))
            {
                Global.DB.PutFieldValue("CODAKEY", CodaKey, ref myLog);

            }
            // ISDOC keeps its default unless the caller passes a value.
            if (isDoc != null)
            {

                Global.DB.PutFieldValue("ISDOC", isDoc.Value, ref myLog);
            }

            string DebitCredit;
            // The side comes from the euro amount: a negative AmountEur such as -150 posts as
            // credit, zero or positive as debit, and UpdateSolde then adds the absolute value 150
            // to the credit total.
            if (AmountEur < 0)
            {
                DebitCredit = "C";
            }
            else
            {
                DebitCredit = "D";
            }

            // Sales and purchases update the third party's totals in CSF, and through it the
            // central account; type "3" updates the GL account itself. Any other document type
            // writes the line without touching totals.
            switch (DocType)
            {
                case "1": //Sale
                    UpdateSolde("1", AccountRP, DebitCredit, AmountEur, CurrAmount, Bookyear, IsTemp, ref myLog);
                    break;
                case "2": //Purchase
                    UpdateSolde("2", AccountRP, DebitCredit, AmountEur, CurrAmount, Bookyear, IsTemp, ref myLog);
                    break;
                case "3":
                    UpdateSolde("3", AccountGL, DebitCredit, AmountEur, CurrAmount, Bookyear, IsTemp, ref myLog);
                    break;

            }
            Global.DB.ActivateAlias(prevAlias);
            return true;

        }


        /// <summary>
        /// Ecriture d'une info analytique
        /// </summary>
        /// <param name="DocOrder"></param>
        /// <param name="dbktype"></param>
        /// <param name="journalCode"></param>
        /// <param name="DocNumber"></param>
        /// <param name="glAccount"></param>
        /// <param name="Amount"></param>
        /// <param name="Bookyear"></param>
        /// <param name="Period"></param>
        /// <param name="Comment"></param>
        /// <returns></returns>
        public bool WriteAnalytical(string DocOrder, string dbktype, string journalCode, string DocNumber, string glAccount, decimal Amount, string Bookyear, string Period, string Comment, int iLineOrder = 1)
        {
            Logger.Log myLog = null;
            // Forwards to the logging overload with a null log and no forced section or zone.
            return WriteAnalytical(DocOrder, dbktype, journalCode, DocNumber, glAccount, Amount, Bookyear, Period, Comment, ref myLog, iLineOrder, "", "");
        }

        /// <summary>
        /// Does nothing and returns true when the company is not analytical. Otherwise sections 1
        /// to AnalyticalSectionsCount are visited: the first qualifying section creates the ANT
        /// line or split lines, and each later qualifying section fills its own zone on that
        /// existing line through Tools. Returns false as soon as a split check reports "*ERROR*",
        /// before ASF is flushed.
        /// </summary>
        public bool WriteAnalytical(string DocOrder, string dbktype, string journalCode, string DocNumber, string glAccount, decimal Amount, string Bookyear, string Period, string Comment, ref Logger.Log myLog, int iLineOrder = 1, string anaType = "", string anaSection = "")
        {
            string SplitImput;
            bool addedRec;
            bool FieldExist;
            int iOrder, i;
            string zone = string.Empty;
            // Starting order for the ANT lines written here; it advances by one once the first
            // line has been created.
            iOrder = iLineOrder;
            if (Global.SocParam.IsAnalytical)
            {
                addedRec = false;
                // Checked once up front, so DOCORDER is written only on ANT tables that have the
                // column.
                FieldExist = Global.DB.FieldExist("ANT->DOCORDER");
                for (i = 1; i <= Global.SocParam.AnalyticalSectionsCount; i++)
                {
                    // A section qualifies either because no anaType was given and the account is
                    // analytical in it, or because anaType names it: anaType "2" limits the work
                    // to section 2. anaType must then parse as a 16-bit integer.
                    if ((string.IsNullOrWhiteSpace(anaType) && (Global.SocParam.IsAccountAnalytical(glAccount, i) == true)) || 
                        (!string.IsNullOrWhiteSpace(anaType) && Convert.ToInt16(anaType) == i))
                    {
                        // Without anaSection, this overload of IsAccountAnalytical supplies the
                        // zone through its ref argument; with anaSection, that text becomes the
                        // zone.
                        if ((string.IsNullOrWhiteSpace(anaSection) && (Global.SocParam.IsAccountAnalytical(glAccount.Trim(), i, ref zone, true) == true)) || !string.IsNullOrWhiteSpace(anaSection))
                        {
                            //Gestion du cas ou le compte choisi possède soit une analytique accountable soit une analytique de type cadresplit.
                            if (!string.IsNullOrWhiteSpace(anaSection))
                            {
                                zone = anaSection.Trim();
                            }

                            if (addedRec == false)
                            {
                                // The split string is built from the full Amount; "*ERROR*"
                                // signals split totals beyond that amount, and returning here
                                // leaves no analytic line written for this section.
                                SplitImput = Tools.GetStringOfSplitImputsImmo(i, zone, Amount);
                                
                                //Debut de prise en compte de l'erreur de vérification des splitximputs dans le tool
                                //Cela permet de ne pas créer d'info analytique si le total des splitximputs dépasse le montant de l'analytique
                                if (SplitImput == "*ERROR*")
                                {
                                    return false;
                                }
                                //Fin
                      
                                if (!string.IsNullOrWhiteSpace(SplitImput))
                                {
                                    //on met comme ordre id du premier analytique, partant du principe que le grid détail sera trier par ordre croissant
                                    //Cest à dire au moment ou l'user sélection plusieurs analytiques, l'ordre de sélection devra être maintenu. 
                                    //Ceci servira à créer l'analytique du compte bancaire au bon ordre.
                                    Tools.LoopForWriteSplitAna(SplitImput, zone, i, glAccount, Amount, DocNumber, Bookyear, Period, DocOrder, journalCode, DateTime.Now.ToShortDateString(), ref myLog, (iLineOrder != 1 ? iOrder : 1));
                                }
                                else
                                {
                                    // With no split, one ANT line carries the whole amount in
                                    // AMOUNTEUR and AMOUNTGL, while AMOUNT is written as 0.
                                    if (Global.DB.RecordAdd("ANT", ref myLog))
                                    {
                                        Global.DB.PutFieldValue("ANT->DBKCODE", journalCode.PadRight(6), ref myLog);
                                        Global.DB.PutFieldValue("ANT->DBKTYPE", dbktype, ref myLog);
                                        Global.DB.PutFieldValue("ANT->DOCNUMBER", DocNumber, ref myLog);
                                        Global.DB.PutFieldValue("ANT->BOOKYEAR", Bookyear, ref myLog);
                                        Global.DB.PutFieldValue("ANT->PERIOD", Period, ref myLog);
                                        Global.DB.PutFieldValue("ANT->ACCOUNTGL", glAccount, ref myLog);
                                        Global.DB.PutFieldValue("ANT->DATE", DateTime.Now.ToShortDateString(), ref myLog);
                                        Global.DB.PutFieldValue("ANT->AMOUNT", 0, ref myLog);
                                        Global.DB.PutFieldValue("ANT->AMOUNTEUR", Amount, ref myLog);
                                        Global.DB.PutFieldValue("ANT->AMOUNTGL", Amount, ref myLog);
                                        // The comment is cut to at most 40 characters: a
                                        // 55-character comment keeps its first 40.
                                        Global.DB.PutFieldValue("ANT->COMMENT", Comment.Substring(0, (Comment.Length > 40) ? 40 : Comment.Length), ref myLog);
                                        Global.DB.PutFieldValue("ANT->DBKCODE", journalCode.PadRight(6), ref myLog);
                                        if (FieldExist)
                                        {
                                            Global.DB.PutFieldValue("ANT->DOCORDER", DocOrder, ref myLog);
                                        }
                                        Global.DB.PutFieldValue("ANT->LINEORDER", iOrder, ref myLog);
                                        // The zone column is chosen per section, e.g. ZONANA2 for
                                        // section 2, which lets later sections fill their own zone
                                        // on this same line.
                                        Global.DB.PutFieldValue("ANT->ZONANA" + i.ToString(), zone, ref myLog);
                                        // For sections of type "AT", the totals are updated with
                                        // the amount just stored on the ANT line.
                                        if (Global.SocParam.AnalyticalSectionType(i) == "AT")
                                            Tools.MajTotANF(i, zone, Global.DB.GetDecimalValue("ANT->AMOUNTEUR"), true, ref myLog);
                                    }
                                }
                                iOrder = iOrder + 1;
                                addedRec = true;
                            }
                            else
                            {
                                // Later sections reuse the AMOUNTEUR of the ANT record left
                                // current by the first write, so every section works from that
                                // line's amount.
                                SplitImput = Tools.GetStringOfSplitImputsImmo(i, zone, Global.DB.GetDecimalValue("ANT->AMOUNTEUR"));
                                
                                //Prise en compte erreur splitximputs dans tool
                                //Cela permet de ne pas mettre à jour l'analytique si le total des splitximputs dépasse le montant du compte analytique.
                                if (SplitImput == "*ERROR*")
                                {
                                    return false;
                                }
                                //Fin
                                
                                if (!string.IsNullOrWhiteSpace(SplitImput))
                                {
                                    Tools.LoopForWriteSplitExistingAna(i, zone, ref myLog);
                                }
                                else
                                {
                                    Tools.UpdateExistingAna(i, zone, ref myLog);
                                }
                            }
                        }
                    }
                }
                // ASF is flushed and unlocked once, after all sections, and only on the analytical
                // path.
                Global.DB.FlushAndUnlock("ASF");
            }
            return true;

        }

        public bool UpdateSolde(string Type, string Reference, string DebitCredit, decimal Amount, decimal CurrAmount, string BookYear, bool IsTemp)
        {
            Logger.Log myLog = null;
            // Forwards to the logging overload with a null log.
            return UpdateSolde(Type, Reference, DebitCredit, Amount, CurrAmount, BookYear, IsTemp, ref myLog);
        }
        /// <summary>
        /// Adds an amount to the year-indexed debit or credit total of a CSF third party (Type "1"
        /// or "2") or an ACF GL account (Type "3"), and for third parties repeats the update on
        /// their central account. Always returns true.
        /// </summary>
        public bool UpdateSolde(string Type, string Reference, string DebitCredit, decimal Amount, decimal CurrAmount, string BookYear, bool IsTemp, ref Logger.Log myLog)
        {
            String MyAlias;
            decimal Sold;
            string MyField = "";

            MyAlias = Global.DB.GetCurrentAlias();

            switch (Type)
            {
                case "1":
                    // The key is the type followed by the trimmed reference passed through
                    // Tools.UnTrim with length 10.
                    Global.DB.AddQuery("CSF", "UPDSOLDE", "NUMBER", "", 0, Type + Tools.UnTrim(Reference.Trim(), 10), Type + Tools.UnTrim(Reference.Trim(), 10), "");
                    break;
                case "2":
                    Global.DB.AddQuery("CSF", "UPDSOLDE", "NUMBER", "", 0, Type + Tools.UnTrim(Reference.Trim(),10), Type + Tools.UnTrim(Reference.Trim(),10), "");
                    break;
                case "3":
                    // GL accounts use the per-year GLNUMBER index, and their key is also prefixed
                    // by Type, here "3".
                    Global.DB.AddQuery("ACF", "UPDSOLDE", "GLNUMBER" + Global.SocParam.SigIndiceOfYear(Tools.YearVal(BookYear)).ToString(), "", 0, Type + Reference, Type + Reference, "");
                    break;
                default:
                    break;
            }




            Global.DB.ActivateQuery("UPDSOLDE");
            Global.DB.MoveTop();
            // Totals change only when exactly one record matches; no match or several matches
            // leave them untouched.
            if (Global.DB.SelectionReccount() == 1)
            {
                // The field name is built in steps: debit, temporary and year index 2 give
                // "TOTDEBTMP2", while a final credit in year index 1 gives "TOTCRE1".
                switch (DebitCredit)
                {
                    case "D":
                        MyField = "TOTDEB";
                        break;
                    case "C":
                        MyField = "TOTCRE";
                        break;
                    default:
                        break;
                }
                if (IsTemp)
                {
                    MyField += "TMP";
                }
                MyField += Global.SocParam.SigIndiceOfYear(Tools.YearVal(BookYear)).ToString();
                Sold = Global.DB.GetDecimalValue(MyField);
                // The absolute value is added because the column already says which side it is: an
                // amount of -150 adds 150 to TOTCRE.
                Global.DB.PutFieldValue(MyField, Sold + Math.Abs(Amount), ref myLog);
                // The currency total is signed, has no temporary variant and is skipped for a zero
                // currency amount.
                if (CurrAmount != 0)
                {
                    MyField = "TOTCUR" + Global.SocParam.SigIndiceOfYear(Tools.YearVal(BookYear)).ToString();
                    Sold = Global.DB.GetDecimalValue(MyField);
                    Global.DB.PutFieldValue(MyField, Sold + CurrAmount, ref myLog);
                }
            }
            // Third-party postings also reach the central GL account named by the CENTRAL field of
            // the CSF record just selected; the nested call uses Type "3", which does not call
            // itself again.
            if (Type == "1" || Type == "2")
            {
                UpdateSolde("3", Global.DB.GetStringValue("CENTRAL"), DebitCredit, Amount, CurrAmount, BookYear, IsTemp, ref myLog);
            }
            return true;
        }


        /// <summary>
        /// True only when CSF has both IBANAUTO and BICAUTO columns and both names appear,
        /// case-insensitively and trimmed, among the CLIFOU zone names in the company parameters;
        /// AccountingInformation reads these same columns. The alias active on entry is restored on
        /// both paths.
        /// </summary>
        public bool IsIbanBic()
        {
            string prevAlias;
            bool foundiban = false;
            bool foundbic = false;
            prevAlias = Global.DB.GetCurrentAlias();
            Global.DB.ActivateAlias("CSF");
            if (Global.DB.FieldExist("IBANAUTO") && Global.DB.FieldExist("BICAUTO"))
            {

                for (int i = 1; i <= Global.SocParam.SigCSParamZoneCount; i++)
                {
                    if (Global.SocParam.GetSigParamItemValue("CLIFOU", "NAME", i).ToUpper().Trim() == "IBANAUTO")
                    {
                        foundiban = true;
                    }
                    if (Global.SocParam.GetSigParamItemValue("CLIFOU", "NAME", i).ToUpper().Trim() == "BICAUTO")
                    {
                        foundbic = true;
                    }
                }
                Global.DB.ActivateAlias(prevAlias);

                return (foundiban && foundbic);

            }
            Global.DB.ActivateAlias(prevAlias);
            return false;
        }
    }
}
