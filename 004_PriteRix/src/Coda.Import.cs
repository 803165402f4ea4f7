/*
 * Imports parsed CODA bank statements into the accounting ledger, one header at a time, and
 * returns a status list per header. Each header passes a date window check, has its book period
 * and journal resolved, and gets a document number from the journal's CONF records. Each line then
 * gets a general-ledger account, third party and match record through keyword and operation-code
 * lookups, falling back to the CODA_WAITIMPUT account. Lines are written as accounting,
 * analytical, match and memo records, followed by one centralising entry built from the debit and
 * credit sums. The shared Global.DB cursor and aliases are moved throughout, so query, MoveTop and
 * alias restore calls must stay in their current order; finally, statuses are grouped by source
 * file and FinishImport runs for files whose status allows it.
 */
using System;
using System.Collections.Generic;
using PriteRix.CodaObject;
using PriteRix.Classes;

namespace PriteRix
{
    public partial class Coda
    {
        /// <summary>
        /// Import header and detail coda
        /// </summary>
        /// <param name="listCoda"></param>
        /// <returns>List of headers with status after treatment</returns>
        public IList<CodaHeaderStatus> ImportCoda_WBC(IList<CodaHeader> listCoda)
        { 
            // Starts a structured log entry for this run, tagged with the company short name,
            // label and current book-year number; later steps reuse MyLog through the local log
            // variable.
            MyLog.InitLog("ImportCoda", System.Reflection.MethodBase.GetCurrentMethod().Name, Global.SocParam.SocShortName
                , Global.SocParam.ShortLabel(), Global.SocParam.CurrentBookyearNum.ToString());
            // Keeps only the file name after the last backslash; with no backslash, LastIndexOf
            // gives -1, so the start index is 0 and the whole path is logged.
            MyLog.AddValue("file_name", PathFile.Substring(PathFile.LastIndexOf(@"\") + 1));
            Logger.Info<Coda>(MyLog);

            // Set to MyLog again before each record write so the "action" values logged for that
            // write are added to the shared entry.
            Logger.Log log;
            // Per-header result, reset for every header; ManageCard may change it by reference,
            // and it is added to listStatus after the header's lines are written.
            TreatmentStatus status = TreatmentStatus.ToTreat;

            // Day prefix "01" plus the month format build the eight-character period key
            // "01MMyyyy" that is searched in the period date string.
            string strOldDate = "01";
            string strTimePeriod = "{0:00}";
            string strDatePer, strMonth, strJournal;
            bool bWrite;
            short iNumOrder;
            string strMaxPicNumEx, strMaxDocNumberJournal, strMaxDateDoc;
            string strGLAccount, strMaxType, strDocField, strTipsImport;
            bool bExigibilityOnInvoice, bAlreadyTreated;
            int iMaxGLTransRecnoMatch;
            decimal fSumDebit, fSumCredit, fSumAmountCurrDebit, fSumAmountCurrCredit;
            string strDocNumber;
            bool bCodaKeyExist;
            string strDocOrder;
            int iLineOrder;
            // Filled by ImportCodaKey and passed unchanged to every ManageCard call.
            List<CodaObject.SplitKey> lstKeyFormat = new List<CodaObject.SplitKey>();
            List<CodaObject.SplitKey> lstKeyImport = new List<CodaObject.SplitKey>();

            // A null or empty input returns null, not an empty list, so callers must test for
            // null.
            if (listCoda == null || listCoda.Count <= 0) { return null; }
            // Defaults the language to "F" when none was set before the import.
            if (string.IsNullOrEmpty(Language)) { Language = "F"; }

            // Collects one or more statuses per header; a header can get several entries, for
            // example a balance warning followed by its final status.
            IList<CodaHeaderStatus> listStatus = new List<CodaHeaderStatus>();
            //Preload parameters to improve performance
            string strCodaParam = Global.SocParam.GetParamValue("CODA_PARAM");

            //1)Search the next doc number :
            string strMaxDocNumber = "";
            // True when document numbers are built from the period key with no fixed prefix; it
            // selects the padded comparison in the existing-number scan.
            bool bNumAuto = false;

            // If NUMAUTO does not parse, TryParse leaves iNumAuto at 0 and bNumAuto stays false. A
            // value of 0 uses the fixed NUMBEFORE prefix, while a positive value later takes that
            // many trailing characters of the period key as the prefix.
            if (Int16.TryParse(Tools.GetItemValueInList(strCodaParam, "NUMAUTO").Trim(), out Int16 iNumAuto))
            {
                if (iNumAuto == 0)
                {
                    strMaxDocNumber = Tools.GetItemValueInList(strCodaParam, "NUMBEFORE").Trim();
                }
                // With NUMAUTO above zero, strMaxDocNumber is still empty here, so bNumAuto is
                // true; with NUMAUTO 0, it is true only when NUMBEFORE is blank.
                bNumAuto = (strMaxDocNumber.Trim() == string.Empty);
            }

            // A bare picture such as "000000" is wrapped into "{0:000000}" so it can be used as a
            // composite format string; a value that already contains "{" is kept as it is.
            strMaxPicNumEx = Tools.GetItemValueInList(strCodaParam, "PICTURENUMEX");
            if (!(strMaxPicNumEx.IndexOf("{") >= 0))
            { strMaxPicNumEx = "{0:" + strMaxPicNumEx + "}"; }
            // Existing-number checking (bRecup) is on when CODARECUP is missing, empty or "1"; any
            // other value switches to computing the next order suffix instead.
            bool bRecup = (Tools.GetItemValueInList(strCodaParam, "CODARECUP") == string.Empty || Tools.GetItemValueInList(strCodaParam, "CODARECUP") == "1");

            // Missing SEEKREC, REPLACEACCNT and ONLYVCS keys get defaults in this local copy only.
            // The test is a plain substring search, so a key whose name appears anywhere in the
            // text counts as present.
            if (!(strCodaParam.IndexOf("SEEKREC", 0) >= 0))
            { strCodaParam = Tools.PutItemValueInList(strCodaParam, "SEEKREC", "1"); }
            if (!(strCodaParam.IndexOf("REPLACEACCNT", 0) >= 0))
            { strCodaParam = Tools.PutItemValueInList(strCodaParam, "REPLACEACCNT", "0"); }
            if (!(strCodaParam.IndexOf("ONLYVCS", 0) >= 0))
            { strCodaParam = Tools.PutItemValueInList(strCodaParam, "ONLYVCS", "0"); }

            // These three flags decide whether collective transfers, other bank globals and
            // domiciliation collections are booked as one global line or as their detail lines.
            bool bVirCollGlobal = Tools.GetItemValueInList(strCodaParam, "VIRCOLL") == "1";
            bool bOtherGlobal = Tools.GetItemValueInList(strCodaParam, "OTHGLB") == "1";
            bool bDomCollGlobal = Tools.GetItemValueInList(strCodaParam, "DOMCOLL") == "1";
            string strCurrency = string.Empty;
            bool bSequenceHeader = false;
            // Despite its string-style name, this is a bool: true only when PROCESSCAN in
            // CODA_PARAMFILE is exactly "TRUE", which turns on PDF copying and passes the RTF flag
            // to record writes.
            bool strAddCard = Tools.GetItemValueInList(Global.SocParam.GetParamValue("CODA_PARAMFILE"), "PROCESSCAN").Trim() == "TRUE";

            //Strings initialized to set method parameters
            string strPeriod = string.Empty,
                strPicNumEx = string.Empty,
                strGLAccountComp = string.Empty,
                strRef = string.Empty,
                strType = string.Empty,
                strTypeComp = string.Empty,
                strAlias = string.Empty,
                strAliasLocked = string.Empty,
                strMaxAlias = string.Empty;
            // Filled by IsKeyWordsCards and passed to every ManageKeyWord call.
            bool bIsKeyWordsCard = false;
            bool bIsKeywordsChequeEco = false;
            // Match record number for the current line; a positive value later triggers
            // WriteMatch.
            int iMatch = -1;
            
            // Stores the IBAN/BIC setting in a class field so the lookup helpers called below can
            // read it.
            isIbanBicAuto = DBTools.IsIbanBic();
            
            // Loads the key format and import lists from the organisation path once per run
            // instead of once per header.
            ImportCodaKey(Tools.GetOrgPath(), out lstKeyFormat, out lstKeyImport);

            // Loads vouchers into the class field once, before any line is handled.
            vouchers = ImportVouchers(Tools.GetOrgPath());

            // Sets the card and meal or eco cheque keyword flags, plus the class-level card
            // fields, from the CODA parameters.
            IsKeyWordsCards(strCodaParam, ref bIsKeyWordsCard, ref bIsKeywordsChequeEco,ref IsCards, ref IsCardsTerm, ref IsChqRepas, ref IsChqEco);
            foreach (CodaHeader codaHeader in listCoda)
            {
                // Each header restarts with the run log and the ToTreat status, so one header's
                // result does not carry into the next.
                log = MyLog;
                status = TreatmentStatus.ToTreat;

                strOldDate = "01";
                strTimePeriod = "{0:00}";

                // Builds the period key "01" + two-digit month + four-digit year from the creation
                // date; the outer string.Format has no placeholders, so it returns the text
                // unchanged.
                strDatePer = string.Format(strOldDate +
               string.Format(strTimePeriod, codaHeader.DateCreation.Value.Date.Month) +
               string.Format("{0:0000}", codaHeader.DateCreation.Value.Date.Year));

                // In normal mode, a header is skipped when its creation date plus the configured
                // delay is still after today. In on-demand mode, it is skipped when the creation
                // date is after the on-demand limit.
                if (!Global.SocParam.CodaIsOnDemande())
                {
                    if (DateTime.Compare(codaHeader.DateCreation.Value.Date.AddDays(Global.SocParam.CodaDateDelay()),
                        (DateTime.Today).Date) > 0)
                    {
                        // The break ends the loop over all headers, so headers after a skipped one
                        // get no status entry from this run.
                        listStatus.Add(new CodaHeaderStatus(codaHeader, TreatmentStatus.ToSkip));
                        break;
                    }
                }
                else
                {
                    if (DateTime.Compare(codaHeader.DateCreation.Value.Date,Global.SocParam.CodaOnDemandeUntil()) > 0)
                    {
                        listStatus.Add(new CodaHeaderStatus(codaHeader, TreatmentStatus.ToSkip));
                        break;
                    }
                }

                // Monthly book years look the period key up in PerDate; any other layout converts
                // the date to a period and back before searching.
                if (Global.SocParam.IsMonthly(0))
                {
                    // A period key missing from PerDate means the date is outside the current book
                    // year's periods. The code then searches the book year by date and reports
                    // either an unknown period, an archived year or the year label, and every path
                    // ends the header loop.
                    if (Global.SocParam.PerDate().IndexOf(strDatePer) < 0)
                    {
                        strPeriod = "-1";
                        strDatePer = "01/" + string.Format(strTimePeriod, codaHeader.DateCreation.Value.Date.Month)
                            + "/" + string.Format("{0:0000}", codaHeader.DateCreation.Value.Date.Year);

                        string strBy = Global.SocParam.FindBookYearFromDate(strDatePer);
                        if (string.IsNullOrWhiteSpace(strBy))
                        {
                            // FindBookYearFromDate returned blank, so no book year holds this date
                            // and the status carries that blank value.
                            listStatus.Add(new CodaHeaderStatus(codaHeader, TreatmentStatus.ErrorPeriod, strBy)); //not existing period
                            break;
                        }
                        else
                        {
                            if (Global.SocParam.IsBookYearArchive(Tools.YearVal(strBy)))
                            {
                                listStatus.Add(new CodaHeaderStatus(codaHeader, TreatmentStatus.ErrorArchive)); //period archived
                                break;
                            }
                            listStatus.Add(new CodaHeaderStatus(codaHeader, TreatmentStatus.ErrorPeriod
                                , Global.SocParam.ShortLabel(Tools.YearVal(strBy))));//not existing period
                            break;
                        }
                    }
                    // Drops the first and last eight-character blocks of PerDate, then turns the
                    // match position into a period number. For example, a match at index 0 gives
                    // (0+8)/8 = 1, shown as "01", and a match at index 16 gives 24/8 = 3, shown as
                    // "03".
                    strPeriod = string.Format("{0:00}", (Global.SocParam.PerDate().Substring(8, Global.SocParam.PerDate().Length - 16).IndexOf(strDatePer) + 8) / 8);
                }
                else
                {
                    // Splits the "ddMMyyyy" key into year (4,4), month (2,2) and day (0,2),
                    // converts the date to a period and back, and treats an empty result as a
                    // missing period.
                    if (Tools.PerToDate(Tools.DateToPer(new DateTime(Convert.ToInt16(strDatePer.Substring(4, 4))
                        , Convert.ToInt16(strDatePer.Substring(2, 2)), Convert.ToInt16(strDatePer.Substring(0, 2)))), false) == string.Empty)
                    {
                        strPeriod = "-1";
                        // This branch rebuilds the slash date from the header's Date, not from
                        // DateCreation as the monthly branch does.
                        strDatePer = "01/" + string.Format(strTimePeriod, codaHeader.Date.Value.Date.Month)
                            + "/" + string.Format("{0:0000}", codaHeader.Date.Value.Date.Year);

                        string strBy = Global.SocParam.FindBookYearFromDate(strDatePer);
                        if (string.IsNullOrWhiteSpace(strBy))
                        {
                            listStatus.Add(new CodaHeaderStatus(codaHeader, TreatmentStatus.ErrorPeriod, strBy)); //not existing period
                            break;
                        }
                        else
                        {
                            if (Global.SocParam.IsBookYearArchive(Tools.YearVal(strBy)))
                            {
                                listStatus.Add(new CodaHeaderStatus(codaHeader, TreatmentStatus.ErrorArchive)); //period archived
                                break;
                            }
                            listStatus.Add(new CodaHeaderStatus(codaHeader, TreatmentStatus.ErrorPeriod
                                , Global.SocParam.ShortLabel(Tools.YearVal(strBy))));//not existing period
                            break;
                        }
                    }
                    // Same block-index arithmetic as the monthly case, but the search uses the
                    // date returned by the period round trip instead of the raw key.
                    strPeriod = string.Format("{0:00}",
                        (Global.SocParam.PerDate().Substring(8, Global.SocParam.PerDate().Length - 16).
                        IndexOf(Tools.PerToDate(Tools.DateToPer(new DateTime(Convert.ToInt16(strDatePer.Substring(4, 4))
                        , Convert.ToInt16(strDatePer.Substring(2, 2)), Convert.ToInt16(strDatePer.Substring(0, 2))))
                        , false))+8) / 8);
                }
                
                // The header is always stamped with the current book year, so the period found
                // above is read as a period of that year.
                codaHeader.BookPeriod = strPeriod;
                codaHeader.Bookyear = Tools.ValYear(Global.SocParam.CurrentBookyearNum);
                // The journal is resolved from bank reference, business account and ISO country;
                // without one, the header cannot be booked.
                strJournal = GetJournal(codaHeader.BankReference, codaHeader.BusinessAccount, codaHeader.ISOCountry);
                if (string.IsNullOrEmpty(strJournal))
                {

                    // The message template gets the bank reference, followed by the business
                    // account in parentheses when there is one.
                    listStatus.Add(new CodaHeaderStatus(codaHeader, TreatmentStatus.ErrorJournal, string.Format(GetTreatmentStatus(Convert.ToInt16(TreatmentStatus.ErrorJournal),string.Empty)
                        , codaHeader.BankReference + (string.IsNullOrWhiteSpace(codaHeader.BusinessAccount) ? "" : " (" + codaHeader.BusinessAccount + ")"))));
                    break;//Journal not found
                }
                codaHeader.Journal= strJournal;
                // The journal's sequence setting picks which header sequence number is used and,
                // for headers where IsTriodos is set, turns on numbering per line.
                bSequenceHeader = GetSequenceHeader(strJournal);
                strCurrency = GetJournalCurrency(strJournal);

                // Reads the last closed financial period of the current book year; both it and
                // strPeriod must parse as Int16.
                strMonth = Tools.GetItemValueInList(Global.SocParam.GetParamValue("BOOKYEAR" + Global.SocParam.CurrentBookyearNum.ToString() + ".CLOSEDPER"), "FINANCIALS");
                // A period at or before the closed one moves to the first open period; for
                // example, period "03" with closed period "05" becomes "06".
                if (Convert.ToInt16(strPeriod) <= Convert.ToInt16(strMonth)) { strPeriod = string.Format("{0:00}", Convert.ToInt16(strMonth) + 1); }

                // With NUMAUTO n above zero, the prefix is the last n characters of the period
                // key; for example, n = 4 takes the four year digits.
                if (iNumAuto > 0)
                { strMaxDocNumber = strDatePer.Substring(strDatePer.Length - iNumAuto); }

                // Selects the CONF records of this journal and book year; the key is the journal
                // padded to six characters plus the year. This selection stays active for the
                // document-number scan below.
                Global.DB.AddQuery("ACT", "CONF", "JNL", "", 0, strJournal.PadRight(6) + Tools.ValYear(Global.SocParam.CurrentBookyearNum), strJournal.PadRight(6)
                    + Tools.ValYear(Global.SocParam.CurrentBookyearNum), "NO COMMENT");
                Global.DB.ActivateQuery("CONF");
                Global.DB.MoveTop();

                bWrite = false;
                // iNumOrder and the journal maximum reset per header only, so in per-line
                // numbering the order suffix keeps growing across the header's lines.
                iNumOrder = 0;
                strMaxDocNumberJournal = "00";
                strMaxDateDoc = string.Empty;
                strGLAccount = string.Empty;
                strMaxType = string.Empty;
                bExigibilityOnInvoice = false;
                strDocField = string.Empty;
                iMaxGLTransRecnoMatch = 0;
                strTipsImport = string.Empty;
                fSumDebit = 0;
                fSumCredit = 0;
                fSumAmountCurrDebit = 0;
                fSumAmountCurrCredit = 0;
                strDocNumber = string.Empty;
                // Tests CODAKEY on the active CONF selection; when it exists, the global-line memo
                // key also gets the document order.
                bCodaKeyExist = Global.DB.FieldExist("CODAKEY");

                // A blank or non-positive left sequence means the right one is used, and the
                // reverse; when both are set, the journal's sequence setting picks right,
                // otherwise left. A non-blank value must be numeric, or Convert.ToInt16 throws.
                if (string.IsNullOrWhiteSpace(codaHeader.SequenceLeft.Trim())
                    || Convert.ToInt16(codaHeader.SequenceLeft.Trim()) < 1)
                {
                    codaHeader.Sequence = codaHeader.SequenceRight.Trim();
                }
                else
                {
                    if (string.IsNullOrWhiteSpace(codaHeader.SequenceRight.Trim())
                        || Convert.ToInt16(codaHeader.SequenceRight.Trim()) < 1)
                    {
                        codaHeader.Sequence = codaHeader.SequenceLeft.Trim();
                    }
                    else
                    {
                        codaHeader.Sequence = bSequenceHeader ?
                        codaHeader.SequenceRight.Trim()
                        : codaHeader.SequenceLeft.Trim();
                    }
                }

                bool treatmentComplementary = bSequenceHeader && codaHeader.IsTriodos;
                for (int i=0;i < codaHeader.CodaLines.Count;i++)
                {
                    // Reset per line so a match found for an earlier line does not stop the scan
                    // for the next one.
                    bWrite = false;
                    if (!treatmentComplementary && i == 0)
                    {
                        // Gives the first line the chosen header sequence so the number computed
                        // below is based on it.
                        codaHeader.CodaLines[i].SequenceHeader = codaHeader.Sequence;
                    }

                    //Number document
                    if (treatmentComplementary || i == 0)
                    {
                        // Formats the candidate document number from the prefix, picture and line
                        // sequence, with no order suffix yet.
                        strPicNumEx = PictureNumExFormat(bRecup, strMaxDocNumber, strMaxPicNumEx
                            , codaHeader.CodaLines[i].SequenceHeader, "");
                        // Rewinds the CONF selection because an earlier scan left the cursor at
                        // its end.
                        Global.DB.MoveTop();
                        if (bRecup)
                        {
                            // Stops at the first existing DOCNUMBER equal to the candidate,
                            // compared after left-padding to eight characters in auto mode and
                            // after trimming otherwise; a match means the statement is already
                            // booked.
                            while (!Global.DB.SelectionEof() && !bWrite)
                            {
                                strDocNumber = Global.DB.GetStringValue("DOCNUMBER").Trim();
                                if (bNumAuto)
                                {
                                    if (strDocNumber.PadLeft(8).Equals(strPicNumEx.PadLeft(8))) { bWrite = true; }
                                }
                                else
                                {
                                    if (strDocNumber.Trim().Equals(strPicNumEx.Trim())) { bWrite = true; }
                                }
                                Global.DB.MoveNext();
                            }
                        }
                        else
                        {
                            // Without existing-number checking, the scan keeps the highest
                            // two-digit order suffix found under the same prefix. Each DOCNUMBER
                            // must start with as many digits as the candidate.
                            while (!Global.DB.SelectionEof())
                            {
                                strDocNumber = Global.DB.GetStringValue("DOCNUMBER");
                                if (Convert.ToInt32(strDocNumber.Substring(0, strPicNumEx.Trim().Length)) > Convert.ToInt32(strMaxDocNumberJournal) && Convert.ToInt32(LastChar(strDocNumber.Trim(), 2)) >= Convert.ToInt32(iNumOrder))
                                {
                                    strMaxDocNumberJournal = strDocNumber.Substring(0, strPicNumEx.Trim().Length).Trim();
                                    strMaxDateDoc = Global.DB.GetStringValue("DATE");
                                }
                                if (Convert.ToInt32(strDocNumber.Substring(0, strPicNumEx.Trim().Length)) == Convert.ToInt32(strPicNumEx.Trim()) && Convert.ToInt32(LastChar(strDocNumber.Trim(), 2)) >= Convert.ToInt32(iNumOrder))
                                {
                                    // For example, records "12345601" and "12345602" under
                                    // candidate "123456" leave iNumOrder at 2; the increment below
                                    // gives 3, and the new number ends in "03".
                                    iNumOrder = Convert.ToInt16((LastChar(strDocNumber.Trim(), 2)));
                                    strMaxDateDoc = Global.DB.GetStringValue("DATE");
                                }
                                Global.DB.MoveNext();
                            }

                            iNumOrder++;
                            strPicNumEx = PictureNumExFormat(bRecup, strMaxDocNumber, strMaxPicNumEx
                                , codaHeader.CodaLines[i].SequenceHeader, string.Format("{0:00}", iNumOrder));
                        }
                        if (bWrite)
                        {
                            // An already existing document number gives an ErrorNumDoc status with
                            // the number in the message; the break leaves the line loop, and the
                            // check after the loop ends the header loop.
                            listStatus.Add(new CodaHeaderStatus(codaHeader, TreatmentStatus.ErrorNumDoc
                                , string.Format(GetTreatmentStatus(Convert.ToInt16(TreatmentStatus.ErrorNumDoc), string.Empty), strPicNumEx)));
                            break;
                        }

                    }
                    codaHeader.CodaLines[i].SequenceHeader = strPicNumEx;
                }
                // The document number must be numeric for Convert.ToInt64; it is replaced again
                // per line in the next loop.
                if (codaHeader.CodaLines.Count > 0) { codaHeader.DocNumber = Convert.ToInt64(strPicNumEx); }

                if (bWrite) { break; }
                var strCurency = Global.SocParam.SocCurrency();
                // A mismatch between the statement amount and the journal balance adds a status
                // and a warning but does not stop the import. The second argument is true when the
                // header's ISO country differs from the company currency.
                if (codaHeader.Amount != GetBalanceOfJournal(codaHeader.Journal, codaHeader.ISOCountry != strCurency))
                {
                    listStatus.Add(new CodaHeaderStatus(codaHeader, TreatmentStatus.ErrorBalanceJournal, string.Format(GetTreatmentStatus(Convert.ToInt16(TreatmentStatus.ErrorBalanceJournal),string.Empty), codaHeader.Journal)));
                    // The custom format "{0:1000}" keeps the leading 1 as a literal and pads the
                    // code into the three zeros, so code 12 is logged as "1012".
                    Logger.Warn<Coda>(log.AddValue("error_code", string.Format("{0:1000}", Convert.ToInt16(TreatmentStatus.ErrorBalanceJournal)))
                        .AddValue("error_message", string.Format(GetTreatmentStatus(Convert.ToInt16(TreatmentStatus.ErrorBalanceJournal), string.Empty), codaHeader.Journal)));
                }

                // Second pass: resolves the account, third party, type and match for each line
                // before anything is written.
                for (int j = 0; j < codaHeader.CodaLines.Count; j++)
                {
                    strGLAccount = string.Empty;
                    strRef = string.Empty;
                    strGLAccountComp = string.Empty;
                    strType = string.Empty;
                    strTypeComp = string.Empty;
                    // Resets every lookup output per line so values found for an earlier line are
                    // not reused.
                    iMatch = 0;

                    CodaLine codaLine =  codaHeader.CodaLines[j];

                    // Message and detail must be filled first, because the searches below read the
                    // customer reference, communication and IBAN from them.
                    FillCodaMessage(ref codaLine);
                    FillCodaDetail(ref codaLine);
                    codaHeader.DocNumber=Convert.ToInt64(codaLine.SequenceHeader);
                    // Searches by the customer reference when there is one, otherwise by the
                    // comment, using the amount made negative when SignNegative is set. The two
                    // calls differ only in the structured-communication flag.
                    if (codaLine.IsVCS)
                    {
                        SeekInforWithComm((codaLine.CodaMessage!=null && !string.IsNullOrWhiteSpace(codaLine.CodaMessage.CustomerReference))
                            ?codaLine.CodaMessage.CustomerReference: codaLine.Comment, true, codaLine.Amount * (codaLine.SignNegative ? -1 : 1)
                            , codaLine.CodaThird != null ? codaLine.CodaThird.IBAN:string.Empty
                            , ref strGLAccount, ref strRef, ref strGLAccountComp, ref strType, ref strTypeComp, ref iMatch
                            , codaLine.Comment);
                    }
                    else
                    {
                        SeekInforWithComm((codaLine.CodaMessage != null && !string.IsNullOrWhiteSpace(codaLine.CodaMessage.CustomerReference))
                            ? codaLine.CodaMessage.CustomerReference : codaLine.Comment, false, codaLine.Amount * (codaLine.SignNegative ? -1 : 1)
                            , codaLine.CodaThird!=null ? codaLine.CodaThird.IBAN : string.Empty
                            , ref strGLAccount, ref strRef, ref strGLAccountComp, ref strType, ref strTypeComp, ref iMatch
                            , codaLine.Comment);
                    }

                    codaLine.Type = strType;

                    // A second lookup by operation code (code type + family + operation) receives
                    // the same ref variables, so it can replace what the communication search
                    // found.
                    SeekInforWithCodeOperation(ReturnCodeType(codaLine) + codaLine.Family + codaLine.Operation
                        , codaLine.CodaMessage != null ? codaLine.CodaMessage.CustomerReference : string.Empty
                        , codaLine.Amount * (codaLine.SignNegative ? -1 : 1), ref strGLAccountComp
                        , ref strGLAccount, ref strTypeComp, ref iMatch, codaLine.IsVCS, ref strMaxType
                        , ref bExigibilityOnInvoice, ref strDocField, ref iMaxGLTransRecnoMatch, ref strTipsImport);

                    // A customer reference of at least eight characters that starts with "WB" and
                    // has a positive number in characters 2 to 7 is treated as a collective
                    // transfer invoice when IsODVirColExist is set. For example, "WB001234..."
                    // gives invoice 1234; the reference becomes the comment and the third party is
                    // cleared.
                    if ((bVirCollGlobal | bOtherGlobal) && codaLine.CodaMessage != null && codaLine.CodaMessage.CustomerReference!=null
                        && codaLine.CodaMessage.CustomerReference.Length >= 8 && codaLine.CodaMessage.CustomerReference.Substring(0, 2) == "WB")
                    {
                        int invoiceNo = 0;
                        if (int.TryParse(codaLine.CodaMessage.CustomerReference.Substring(2, 6), out invoiceNo) && IsODVirColExist && invoiceNo > 0)
                        {
                            codaLine.Comment = codaLine.CodaMessage.CustomerReference;
                            strRef = string.Empty;
                            strType = "3";
                        }
                    }

                    //no word search and no customer belonging to triodos
                    if (string.IsNullOrWhiteSpace(strGLAccountComp) && string.IsNullOrWhiteSpace(strRef))
                    {
                        // No account and no third party were found, so the line goes to the
                        // waiting account with type "3".
                        strGLAccountComp = Global.SocParam.GetParamValue("CODA_WAITIMPUT");
                        strTypeComp = "3";
                        strType = "3";
                    }
                    // Keeps type "3" for the waiting account when IsMatchable rejects it.
                    if (strTypeComp == "3" && strGLAccountComp.Trim() == Global.SocParam.GetParamValue("CODA_WAITIMPUT").Trim() && !IsMatchable(strGLAccountComp))
                    {
                        strTypeComp = "3";
                        strType = "3";
                    }
                    // An account with no third party reference is booked as type "3".
                    if (!string.IsNullOrWhiteSpace(strGLAccountComp) && string.IsNullOrWhiteSpace(strRef)) { strType = "3"; }
                    
                    bool bNameRstExist = false;             

                    // Decides whether the found third party may be used. With KEYWORD = 1, it may
                    // only if some BNK_CODA_USEIT row for type + reference has USEIT true;
                    // otherwise, a line with a bank account always accepts it.
                    if (!string.IsNullOrEmpty(strRef) && codaLine.CodaThird != null && !string.IsNullOrEmpty(codaLine.CodaThird.BankAccount))
                    {
                       
                        if (Tools.GetItemValueInList(strCodaParam, "KEYWORD") == "1")
                        {
                            // The current alias is saved and restored because SetQuery changes the
                            // active selection, and later code expects the earlier one.
                            strAlias = Global.DB.GetCurrentAlias();
                            SetQuery("BNK_CODA_USEIT", strType + strRef, strType + strRef);
                            bNameRstExist = false;
                            while (!Global.DB.SelectionEof())
                            {
                                if (Convert.ToBoolean(Global.DB.GetFieldValue("USEIT"))) { bNameRstExist = true; break; }
                                Global.DB.MoveNext();
                            }
                            Global.DB.ActivateAlias(strAlias);
                        }
                        else { bNameRstExist = true; }
                    }
                    else
                    {
                        // With no counterpart bank account, a reference is accepted only for
                        // family and operation "0301"; otherwise, any found account is enough.
                        if (!string.IsNullOrEmpty(strRef) && (codaLine.CodaThird == null ||string.IsNullOrEmpty(codaLine.CodaThird.BankAccount))
                            && codaLine.Family + codaLine.Operation == "0301")
                        {
                            bNameRstExist = true;
                        }
                        else if (!string.IsNullOrEmpty(strGLAccountComp)) { bNameRstExist = true; }
                    }
                    if (!string.IsNullOrEmpty(strGLAccountComp) && string.IsNullOrEmpty(strRef)) { strType = "3"; }
                    
                    // A rejected third party sends the line to the waiting account and drops its
                    // match.
                    if (!bNameRstExist)
                    {
                        strRef = string.Empty;
                        strType = "3";
                        strTypeComp = "3";
                        strGLAccountComp = Global.SocParam.GetParamValue("CODA_WAITIMPUT");
                        iMatch = 0;

                    }

                    // IsLocked can change the type by reference; a locked account or third party
                    // gets the same waiting-account fallback.
                    if (IsLocked(ref strType, strGLAccountComp, strRef, ref strAliasLocked, ref strMaxAlias))
                    {
                        strRef = string.Empty;
                        strType = "3";
                        strTypeComp = "3";
                        strGLAccountComp = Global.SocParam.GetParamValue("CODA_WAITIMPUT");
                        iMatch = 0;
                    }
                    codaLine.Type = strType;
                    // A line without a third party gets an empty CodaThird so the account, name
                    // and match can always be stored; the writing pass relies on CodaThird being
                    // set.
                    if (codaLine.CodaThird == null) { codaLine.CodaThird = new CodaThird(); }
                    codaLine.CodaThird.GLAccount = strGLAccountComp;
                    codaLine.CodaThird.Name = strRef;
                    codaLine.GLTransRecnoMatch = iMatch;


                }

                // The empty check runs only after numbering and the balance check; it adds
                // ErrorEmpty and ends the loop over all headers.
                if (codaHeader.CodaLines.Count == 0)
                {
                    listStatus.Add(new CodaHeaderStatus(codaHeader, TreatmentStatus.ErrorEmpty
                        , GetTreatmentStatus(Convert.ToInt16(TreatmentStatus.ErrorEmpty), string.Empty)));
                    Logger.Error<Coda>(log.AddValue("error_code", string.Format("{0:1000}", Convert.ToInt16(TreatmentStatus.ErrorEmpty)))
                        .AddValue("error_message", string.Format(GetTreatmentStatus(Convert.ToInt16(TreatmentStatus.ErrorEmpty), string.Empty), string.Empty)));
                    break;
                }


                //4) ACT WRITING
                bAlreadyTreated = false;
                // The document order starts at "000" per header, and Tools.GetNextDocOrder
                // advances it before each written record.
                strDocOrder = "000";
                iLineOrder = 0;
                // saveCodaLine holds the previous line. A global line that is not last is written
                // only when the next line starts a new sequence, so its details are known by then.
                CodaLine saveCodaLine = null;
                CodaLine codaLineManaged = null;
                bool glob = false;

                bool convertedToRTF = false;
                // When PDF processing is on, the processed PDF is copied for this statement; a
                // returned name sets the flag that tells record writes to attach it.
                if (strAddCard)
                {
                    codaHeader.PDFName = CopyFilePdfProcessed(codaHeader.FilePath, Global.SocParam.CurrentBookyearNum, strJournal
        , strDatePer, strPicNumEx, false, codaHeader.BankReference, codaHeader.BusinessAccount
        , strCurrency, codaHeader, ref listStatus);
                    convertedToRTF = !string.IsNullOrWhiteSpace(codaHeader.PDFName);
                
                }

                foreach (CodaLine cl in codaHeader.CodaLines)
                {
                    bool bIsValid = false;
                    // A null line ends this header's writing; a zero amount marks the header
                    // Treated and also stops writing its remaining lines.
                    if (cl == null) { break; }
                    if (cl.Amount == 0) { status = TreatmentStatus.Treated; break; }
                    glob = false;
                    // glob is true only for the last line (a single line is also the last), so a
                    // global line there is written at once because no later line will trigger it.
                    if (codaHeader.CodaLines.Count == 1) { glob = true; }
                    iLineOrder++;
                    if (codaHeader.CodaLines.Count == iLineOrder) { glob = true; }
                    if (saveCodaLine != null)
                    {

                        // A change of sequence closes the previous group; a current line that is
                        // itself a global detail is marked valid and written below.
                        if (cl.Sequence != saveCodaLine.Sequence)
                        {

                            if (cl.IsDetailGlobalCust || cl.IsDetailGlobalBank || cl.IsDetailGlobal) { bIsValid = true; }
                            else
                            {
                                if (saveCodaLine.IsGlobalCust || saveCodaLine.IsGlobalBank || saveCodaLine.IsGlobal)
                                {
                                    // Family and operation codes 0150, 0107, 0105, 0250, 0207,
                                    // 0205 and 0350 are collective transfer operations, booked
                                    // globally only when VIRCOLL is set; 0550 depends on DOMCOLL,
                                    // and bank or generic globals depend on OTHGLB.
                                    if (saveCodaLine.Family + saveCodaLine.Operation == "0150" || saveCodaLine.Family + saveCodaLine.Operation == "0107"
                                        || saveCodaLine.Family + saveCodaLine.Operation == "0105" || saveCodaLine.Family + saveCodaLine.Operation == "0250"
                                        || saveCodaLine.Family + saveCodaLine.Operation == "0207" || saveCodaLine.Family + saveCodaLine.Operation == "0205"
                                        || saveCodaLine.Family + saveCodaLine.Operation == "0350")
                                    {
                                        if (saveCodaLine.IsGlobalCust & bVirCollGlobal) { bIsValid = true; }
                                    }
                                    if (saveCodaLine.Family + saveCodaLine.Operation == "0550" && saveCodaLine.IsGlobalCust & bDomCollGlobal) { bIsValid = true; }


                                    if ((saveCodaLine.IsGlobalBank || saveCodaLine.IsGlobal) & bOtherGlobal) { bIsValid = true; }

                                    if (bIsValid)
                                    {

                                        // Both variables point to the same line. ManageKeyWord and
                                        // ManageCard take it by reference and may replace it,
                                        // which is why type, third party and message are copied
                                        // back afterwards.
                                        codaLineManaged = saveCodaLine;
                                        ManageKeyWord(ref codaLineManaged, bIsKeyWordsCard, bIsKeywordsChequeEco);
                                        saveCodaLine.Type = codaLineManaged.Type;
                                        saveCodaLine.CodaThird =codaLineManaged.CodaThird;
                                        ManageCard(ref codaLineManaged, lstKeyFormat, lstKeyImport, strJournal, strCurrency, strPeriod
                                            , saveCodaLine.SequenceHeader, codaHeader.DateCreation, ref strDocOrder, ref status
                                            , ref bAlreadyTreated, strAddCard && convertedToRTF, ref fSumDebit, ref fSumCredit, ref fSumAmountCurrDebit, ref fSumAmountCurrCredit
                                            , bCodaKeyExist, codaHeader, ref listStatus
                                        );
                                        saveCodaLine.CodaMessage = codaLineManaged.CodaMessage;
                                        saveCodaLine.CodaThird = codaLineManaged.CodaThird;
                                        // bAlreadyTreated is set by ManageCard; when it is true,
                                        // the line was handled there and no record or sum is added
                                        // here.
                                        if (!bAlreadyTreated)
                                        {
                                            // For a foreign-currency journal, the original amount
                                            // moves to AmountCurr and Amount becomes the converted
                                            // value rounded to that currency's decimals. For
                                            // example, 110 at rate 1.1 gives 100.
                                            if (strCurrency != Global.SocParam.SocCurrency())
                                            {
                                                saveCodaLine.AmountCurr = saveCodaLine.Amount;
                                                saveCodaLine.Amount = Math.Round(saveCodaLine.Amount / Tools.GetCoursCurrency(strCurrency, codaHeader.DateCreation.Value.ToString("yyyyMMdd"))
                                                    , Tools.GetNbDecimal(strCurrency));
                                                saveCodaLine.Currency = strCurrency;
                                            }

                                            // A line without an account gets the waiting account
                                            // when it has no type, otherwise the collective
                                            // account of its type.
                                            if (string.IsNullOrWhiteSpace(saveCodaLine.CodaThird.GLAccount))
                                            {
                                                if (string.IsNullOrWhiteSpace(saveCodaLine.Type))
                                                {
                                                    saveCodaLine.Type = "3";
                                                    saveCodaLine.CodaThird.GLAccount = Global.SocParam.GetParamValue("CODA_WAITIMPUT");
                                                }
                                                else { saveCodaLine.CodaThird.GLAccount = GetCentralisateur(saveCodaLine.Type); }
                                            }
                                            strDocOrder = Tools.GetNextDocOrder(strDocOrder);

                                            log = MyLog;
                                            log.AddValue("action", string.Format("Add record in accounting {0} - {1}", strJournal, saveCodaLine.SequenceHeader));

                                            // The ledger amount is negated unless SignNegative is
                                            // set. A structured communication of 12 digits, after
                                            // removing "+" and "/", is rewritten by the format, so
                                            // "123456789012" becomes "+++123/4567/89012+++"; other
                                            // structured ones get an empty description.
                                            if (!DBTools.AddRecordACT(saveCodaLine.Type, strJournal, "4", saveCodaLine.SequenceHeader, strDocOrder
                                            , "MAIN", saveCodaLine.CodaThird.GLAccount, saveCodaLine.CodaThird.Name
                                            , Tools.ValYear(Global.SocParam.CurrentBookyearNum), strPeriod, saveCodaLine.Date, codaHeader.DateCreation, null
                                            , saveCodaLine.IsVCS && saveCodaLine.Comment.Replace("+", "").Replace("/", "").Trim().Length == 12
                                            ? string.Format("{0:+++000/0000/00000+++}", Convert.ToInt64(saveCodaLine.Comment.Replace("+", "").Replace("/", "").Trim()))
                                            : saveCodaLine.IsVCS ? string.Empty : saveCodaLine.Comment, "", 0.00M
                                            , saveCodaLine.Amount * (saveCodaLine.SignNegative ? 1 : -1), 0.00M, ""
                                            , saveCodaLine.AmountCurr * (saveCodaLine.SignNegative ? 1 : -1), saveCodaLine.Currency, 0.00M
                                            , 0.00M, "", 0.00M, "", null, false, false, ref MyLog,convertedToRTF && strAddCard,strDocOrder))
                                            {
                                                status = TreatmentStatus.ErrorACT;
                                                Logger.Error<Coda>(log.AddValue("error_code", string.Format("{0:1000}", Convert.ToInt16(TreatmentStatus.ErrorACT)))
                                                    .AddValue("error_message", GetTreatmentStatus(Convert.ToInt16(TreatmentStatus.ErrorACT), string.Empty)));
                                            }
                                            else
                                            {
                                                Logger.Debug<Coda>(log.AddValue("error_code", "")
                                                    .AddValue("error_message", ""));
                                                // ManageCard may have set status to Error by
                                                // reference; in that case, analytics, match and memo
                                                // are not written for this line.
                                                if (status != TreatmentStatus.Error)
                                                {
                                                    //4) ANALYTICS WRITING 
                                                    log = MyLog;
                                                    log.AddValue("action", string.Format("Add analytical data of the header {0} - {1}", strJournal, saveCodaLine.SequenceHeader));

                                                    if (!DBTools.WriteAnalytical(strDocOrder, "4", strJournal, saveCodaLine.SequenceHeader
                                                                        , saveCodaLine.CodaThird.GLAccount, saveCodaLine.Amount * (saveCodaLine.SignNegative ? 1 : -1)
                                                                        , Tools.ValYear(Global.SocParam.CurrentBookyearNum), strPeriod
                                                                        , saveCodaLine.IsVCS && saveCodaLine.Comment.Replace("+", "").Replace("/", "").Trim().Length == 12
                                                                        ? string.Format("{0:+++000/0000/00000+++}", Convert.ToInt64(saveCodaLine.Comment.Replace("+", "").Replace("/", "").Trim())) : saveCodaLine.Comment
                                                                        , ref MyLog))
                                                    {
                                                        // An analytical failure adds its own status entry,
                                                        // but the status is still set to Treated below.
                                                        listStatus.Add(new CodaHeaderStatus(codaHeader, TreatmentStatus.ErrorAnalytical));
                                                        Logger.Warn<Coda>(log.AddValue("error_code", string.Format("{0:1000}", Convert.ToInt16(TreatmentStatus.ErrorAnalytical)))
                                                    .AddValue("error_message", GetTreatmentStatus(Convert.ToInt16(TreatmentStatus.ErrorAnalytical), string.Empty)));
                                                    }

                                                    else
                                                    {
                                                        Logger.Debug<Coda>(log.AddValue("error_code", "")
                                                    .AddValue("error_message", ""));
                                                    }
                                                        Global.DB.FlushAndUnlock();
                                                    status = TreatmentStatus.Treated;
                                                    // A positive match record number links the new entry
                                                    // to the matched ledger transaction.
                                                    if (saveCodaLine.GLTransRecnoMatch > 0)
                                                    {
                                                        WriteMatch(strJournal, Tools.ValYear(Global.SocParam.CurrentBookyearNum), strPeriod
                                                            , saveCodaLine.SequenceHeader, strDocOrder, saveCodaLine.GLTransRecnoMatch);
                                                    }

                                                    // The current alias is saved, then MEMO is activated
                                                    // and a memo record added. Its key is "CA" + year +
                                                    // journal padded to 6 + document number padded to 8,
                                                    // plus the document order only when CODAKEY exists.
                                                    strAlias = Global.DB.GetCurrentAlias();
                                                    Global.DB.ActivateAlias("MEMO");
                                                    if (Global.DB.RecordAdd("MEMO"))
                                                    {
                                                        Global.DB.PutFieldValue("KEYMEMO", "CA" + Tools.ValYear(Global.SocParam.CurrentBookyearNum)
                                                            + strJournal.PadRight(6)
                                                            + saveCodaLine.SequenceHeader.PadRight(8) + (bCodaKeyExist ? strDocOrder : ""));
                                                        // The memo text holds the operation label,
                                                        // references, message and communication, and ends
                                                        // with a "[->WBREFINTERNAL,...<-]" tag. The tag
                                                        // carries the customer (or supplier), type,
                                                        // counterpart IBAN padded to 34 characters and the
                                                        // ISO code, which defaults to "EUR".
                                                        Global.DB.PutBlobValue("MEMO", ConvertStringToRTF(ReturnCodeOperation(saveCodaLine.Family + saveCodaLine.Operation)
                                                            + "\n\n" + (saveCodaLine.IsVCS ? "------------\n\n" : string.Empty)
                                                            + (!string.IsNullOrWhiteSpace(saveCodaLine.CodaMessage.CompensationReference) ? saveCodaLine.CodaMessage.CompensationReference + "\n" : string.Empty)
                                                            + (!string.IsNullOrWhiteSpace(saveCodaLine.CodaMessage.Message) ? saveCodaLine.CodaMessage.Message : string.Empty) + "\n"
                                                            + (!saveCodaLine.IsVCS ? MsgT(10) + (!string.IsNullOrWhiteSpace(saveCodaLine.CodaMessage.CustomerReference)
                                                            ? saveCodaLine.CodaMessage.CustomerReference : string.Empty)
                                                            + "\nBIC:" + (!string.IsNullOrWhiteSpace(saveCodaLine.CodaMessage.BIC) ? saveCodaLine.CodaMessage.BIC : string.Empty) + "\n" : string.Empty)
                                                            + MsgT(20) + (!string.IsNullOrWhiteSpace(saveCodaLine.CodaMessage.CompensationReference) ? saveCodaLine.CodaMessage.CompensationReference : string.Empty) + "\n"
                                                            + MsgT(30) + (saveCodaLine.IsVCS && saveCodaLine.Comment.Replace("+", "").Replace("/", "").Trim().Length == 12
                                                            ? string.Format("{0:+++000/0000/00000+++}", Convert.ToInt64(saveCodaLine.Comment.Replace("+", "").Replace("/", "").Trim())) : saveCodaLine.CodaMessage.Communication)
                                                            + "\n\n[->WBREFINTERNAL,REF=" + (!string.IsNullOrEmpty(saveCodaLine.CodaThird.Customer) ? saveCodaLine.CodaThird.Customer : saveCodaLine.CodaThird.Supplier)
                                                            + ",TYPE=" + saveCodaLine.Type + ",CPTBNK=" + (!string.IsNullOrEmpty(saveCodaLine.CodaMessage.IBAN) ? saveCodaLine.CodaMessage.IBAN.PadRight(34) : string.Empty)
                                                            + (string.IsNullOrWhiteSpace(saveCodaLine.ISOCountry) ? "EUR" : saveCodaLine.ISOCountry) + "<-]"));
                                                    }
                                                    // Restores the alias that was active before the memo
                                                    // write.
                                                    Global.DB.ActivateAlias(strAlias);
                                                }
                                            }
                                        }
                                        if (!bAlreadyTreated)
                                        {
                                            // A negative ledger amount adds to the credit sums and
                                            // any other amount adds to the debit sums. For
                                            // example, 50 without SignNegative books -50, so
                                            // fSumCredit becomes -50; 20 with SignNegative books
                                            // 20, so fSumDebit becomes 20.
                                            if (saveCodaLine.Amount * (saveCodaLine.SignNegative ? 1 : -1) < 0.00M) { fSumCredit -= saveCodaLine.Amount; fSumAmountCurrCredit -= saveCodaLine.AmountCurr; }
                                            else { fSumDebit += saveCodaLine.Amount; fSumAmountCurrDebit += saveCodaLine.AmountCurr; }
                                        }
                                    }
                                    bIsValid = false;
                                }
                            }
                        }
                        else
                        {
                            // A line in the same sequence as the previous one takes over the
                            // previous line's details when it has none.
                            if (cl.CodaLineDetails == null || cl.CodaLineDetails.Count < 1)
                                cl.CodaLineDetails = saveCodaLine.CodaLineDetails;

                        }
                    }
                    // Starts by assuming the line is a detail line to book; the settings below
                    // switch it off for lines that belong to the global-or-detail choice not in
                    // use.
                    bool bItWillBeDetailLine = true;

                    // we know the details lines and the header with "global" is "virement collectif" depending the customer
                    if (cl.Family + cl.Operation == "0150" || cl.Family + cl.Operation == "0107" || cl.Family + cl.Operation == "0105" ||
                        cl.Family + cl.Operation == "0250" || cl.Family + cl.Operation == "0207" || cl.Family + cl.Operation == "0205" ||
                        cl.Family + cl.Operation == "0350")
                    {
                        // A customer global is booked when VIRCOLL is set; otherwise, its customer
                        // detail lines are booked instead.
                        if (cl.IsGlobalCust & bVirCollGlobal) { bItWillBeDetailLine = false; }
                        else if (cl.IsDetailGlobalCust && !bVirCollGlobal) { bItWillBeDetailLine = false; }
                    }
                    if (cl.Family + cl.Operation == "0550")
                    {
                        if (cl.IsGlobalCust & bDomCollGlobal) { bItWillBeDetailLine = false; }
                        else if (cl.IsDetailGlobalCust && !bDomCollGlobal) { bItWillBeDetailLine = false; }
                    }
                    // Bank and generic globals are booked when OTHGLB is set; their detail lines
                    // are booked only when it is not.
                    if ((cl.IsGlobalBank || cl.IsGlobal) & bOtherGlobal) { bItWillBeDetailLine = false; }
                    else if (cl.IsDetailGlobalBank || cl.IsDetailGlobal)
                    {
                        if (!bOtherGlobal) { bItWillBeDetailLine = false; }
                    }
                    // A bank detail line with a comment, in the same sequence as the previous
                    // line, takes the comment of its global line, or the global comment passed
                    // down to the previous detail.
                    if (bItWillBeDetailLine && cl.IsDetailGlobalBank && saveCodaLine != null && saveCodaLine.Sequence == cl.Sequence && !string.IsNullOrEmpty(cl.Comment))
                    {
                        if (saveCodaLine.IsGlobalBank) { cl.GlobalComment = saveCodaLine.Comment; }
                        else { cl.GlobalComment = saveCodaLine.GlobalComment; }
                    }
                    if (!bItWillBeDetailLine)
                    {
                        if (cl.IsDetailGlobalCust || cl.IsDetailGlobalBank || cl.IsDetailGlobal)
                        {
                            // A detail line with no earlier global line would otherwise never be
                            // booked, so it is booked as a detail and marked GlobalMissing.
                            if (saveCodaLine == null)
                            {
                                bItWillBeDetailLine = true;
                                cl.GlobalMissing = true;
                            }
                        }
                    }
                    if (!bItWillBeDetailLine)
                    {
                        // Once a group is marked GlobalMissing, the rest of its detail lines in
                        // the same sequence are also booked as details.
                        if ((cl.IsDetailGlobalCust || cl.IsDetailGlobalBank || cl.IsDetailGlobal)
                            && saveCodaLine.Sequence == cl.Sequence && saveCodaLine.GlobalMissing)
                        {
                            bItWillBeDetailLine = true;
                            cl.GlobalMissing = true;
                        }
                    }

                    // A line is written when it is a detail to book, a global detail flagged valid
                    // above, or a global line that is the header's last line.
                    if (bItWillBeDetailLine || bIsValid || (!bItWillBeDetailLine && (cl.IsGlobalBank || cl.IsGlobalCust || cl.IsGlobal) && glob))
                    {
                        codaLineManaged = cl;
                        ManageKeyWord(ref codaLineManaged, bIsKeyWordsCard, bIsKeywordsChequeEco);
                        cl.Type = codaLineManaged.Type;
                        cl.CodaThird = codaLineManaged.CodaThird;
                        ManageCard(ref codaLineManaged, lstKeyFormat, lstKeyImport, strJournal, strCurrency, strPeriod, cl.SequenceHeader
                            , codaHeader.DateCreation, ref strDocOrder, ref status
                            , ref bAlreadyTreated,
                            strAddCard
                            && convertedToRTF, ref fSumDebit, ref fSumCredit, ref fSumAmountCurrDebit, ref fSumAmountCurrCredit, bCodaKeyExist, codaHeader, ref listStatus);
                        cl.CodaMessage = codaLineManaged.CodaMessage;
                        cl.CodaThird = codaLineManaged.CodaThird;

                        if (!bAlreadyTreated)
                        {

                            if (strCurrency != Global.SocParam.SocCurrency())
                            {
                                cl.AmountCurr = cl.Amount;
                                // Same currency conversion as for deferred globals: the original
                                // amount goes to AmountCurr and Amount is divided by the rate for
                                // the creation date.
                                cl.Amount = Math.Round(cl.Amount / Tools.GetCoursCurrency(strCurrency, codaHeader.DateCreation.Value.ToString("yyyyMMdd")), Tools.GetNbDecimal(strCurrency));
                                cl.Currency = strCurrency;
                            }
                            if (string.IsNullOrWhiteSpace(cl.CodaThird.GLAccount))
                            {
                                if (string.IsNullOrWhiteSpace(cl.Type))
                                {
                                    cl.Type = "3";
                                    cl.CodaThird.GLAccount = Global.SocParam.GetParamValue("CODA_WAITIMPUT");
                                }
                                else { cl.CodaThird.GLAccount = GetCentralisateur(cl.Type); }
                            }
                            strDocOrder = Tools.GetNextDocOrder(strDocOrder);
                            log = MyLog;
                            log.AddValue("action", string.Format("Add record in accounting {0} - {1}", strJournal, cl.SequenceHeader));
                            // Same signing and structured-communication formatting as the global
                            // write; a failed write sets ErrorACT.
                            if (!DBTools.AddRecordACT(cl.Type, strJournal, "4", cl.SequenceHeader, strDocOrder
                            , "MAIN", cl.CodaThird.GLAccount, cl.CodaThird.Name
                            , Tools.ValYear(Global.SocParam.CurrentBookyearNum), strPeriod, cl.Date, codaHeader.DateCreation, null
                            , cl.IsVCS ? (cl.Comment.Replace("+", "").Replace("/", "").Trim().Length == 12
                            ? string.Format("{0:+++000/0000/00000+++}", Convert.ToInt64(cl.Comment.Replace("+", "").Replace("/", "").Trim())) :string.Empty) : cl.Comment, "", 0.00M
                            , cl.Amount * (cl.SignNegative ? 1 : -1), 0.00M, ""
                            , cl.AmountCurr * (cl.SignNegative ? 1 : -1), cl.Currency, 0.00M
                            , 0.00M, "", 0.00M, "", null, false, false, ref MyLog, strAddCard && convertedToRTF, strDocOrder))
                            {
                                status = TreatmentStatus.ErrorACT;
                                Logger.Error<Coda>(log.AddValue("error_code", string.Format("{0:1000}", Convert.ToInt16(TreatmentStatus.Error)))
                                    .AddValue("error_message", GetTreatmentStatus(Convert.ToInt16(TreatmentStatus.Error), string.Empty)));
                            }
                            else if (status != TreatmentStatus.Error)
                            {
                                //4) ANALYTICS WRITING 
                                log = MyLog;
                                log.AddValue("action", string.Format("Add analytical data of the header {0} - {1}", strJournal, cl.SequenceHeader));
                                if (!DBTools.WriteAnalytical(strDocOrder, "4", strJournal, cl.SequenceHeader
                                                    , cl.CodaThird.GLAccount, cl.Amount * (cl.SignNegative ? 1 : -1)
                                                    , Tools.ValYear(Global.SocParam.CurrentBookyearNum), strPeriod
                                                    , cl.IsVCS && cl.Comment.Replace("+", "").Replace("/", "").Trim().Length == 12
                                                    ? string.Format("{0:+++000/0000/00000+++}", Convert.ToInt64(cl.Comment.Replace("+", "").Replace("/", "").Trim())) : cl.Comment
                                                    , ref MyLog))
                                {
                                    listStatus.Add(new CodaHeaderStatus(codaHeader, TreatmentStatus.ErrorAnalytical));
                                    Logger.Warn<Coda>(log.AddValue("error_code", string.Format("{0:1000}", Convert.ToInt16(TreatmentStatus.ErrorAnalytical)))
                                    .AddValue("error_message", GetTreatmentStatus(Convert.ToInt16(TreatmentStatus.ErrorAnalytical), string.Empty)));
                                }

                                else  
                                {
                                    Logger.Debug<Coda>(log.AddValue("error_code", "")
                                    .AddValue("error_message", ""));
                                }
                                // Treated is set even after an analytical failure, which already
                                // added its own status entry.
                                status = TreatmentStatus.Treated;
                                Global.DB.FlushAndUnlock();
                                if (cl.GLTransRecnoMatch > 0)
                                {
                                    WriteMatch(strJournal, Tools.ValYear(Global.SocParam.CurrentBookyearNum), strPeriod
                                        , cl.SequenceHeader, strDocOrder, cl.GLTransRecnoMatch);
                                }
                                strAlias = Global.DB.GetCurrentAlias();
                                Global.DB.ActivateAlias("MEMO");
                                if (Global.DB.RecordAdd("MEMO"))
                                {
                                    // In this path, the memo key always ends with the document
                                    // order, whether or not CODAKEY exists.
                                    Global.DB.PutFieldValue("KEYMEMO", "CA" + Tools.ValYear(Global.SocParam.CurrentBookyearNum)
                                        + strJournal.PadRight(6)
                                        + cl.SequenceHeader.PadRight(8) + strDocOrder);
                                    Global.DB.PutBlobValue("MEMO", ConvertStringToRTF(ReturnCodeOperation(cl.Family + cl.Operation)
                                        + "\n\n" + (cl.IsVCS ? "------------\n\n" : string.Empty)
                                        + (!string.IsNullOrWhiteSpace(cl.CodaMessage.CompensationReference) ? cl.CodaMessage.CompensationReference + "\n" : string.Empty)
                                        + (!string.IsNullOrWhiteSpace(cl.CodaMessage.Message) ? cl.CodaMessage.Message : string.Empty) + "\n"
                                        + (!cl.IsVCS ? MsgT(10) + (!string.IsNullOrWhiteSpace(cl.CodaMessage.CustomerReference) ? cl.CodaMessage.CustomerReference : string.Empty)
                                        + "\nBIC:" + (!string.IsNullOrWhiteSpace(cl.CodaMessage.BIC) ? cl.CodaMessage.BIC : string.Empty) + "\n" : string.Empty)
                                        + MsgT(20) + (!string.IsNullOrWhiteSpace(cl.CodaMessage.CompensationReference) ? cl.CodaMessage.CompensationReference : string.Empty) + "\n"
                                        + MsgT(30) + (cl.IsVCS && cl.Comment.Replace("+", "").Replace("/", "").Trim().Length == 12
                                        ? string.Format("{0:+++000/0000/00000+++}", Convert.ToInt64(cl.Comment.Replace("+", "").Replace("/", "").Trim())) : cl.CodaMessage.Communication) + "\n\n"
                                        + "[->WBREFINTERNAL,REF=" + (!string.IsNullOrEmpty(cl.CodaThird.Customer) ? cl.CodaThird.Customer : cl.CodaThird.Supplier)
                                        + ",TYPE=" + cl.Type + ",CPTBNK=" + (!string.IsNullOrEmpty(cl.CodaMessage.IBAN) ? cl.CodaMessage.IBAN.PadRight(34) : string.Empty)
                                        + (string.IsNullOrWhiteSpace(cl.ISOCountry) ? "EUR" : cl.ISOCountry) + "<-]"));
                                }
                                Global.DB.ActivateAlias(strAlias);
                            }
                            // Same debit and credit accumulation as for deferred globals; these
                            // sums feed the single centralising entry.
                            if (cl.Amount * (cl.SignNegative ? 1 : -1) < 0.00M)
                            {
                                fSumCredit -= cl.Amount;
                                fSumAmountCurrCredit -= cl.AmountCurr;
                            }
                            else { fSumDebit += cl.Amount; fSumAmountCurrDebit += cl.AmountCurr; }
                        }
                        // Reset so the ManageCard result for this line does not skip writing the
                        // next one.
                        bAlreadyTreated = false;
                    }
                    // Every line becomes the previous line, written or not, so deferred globals
                    // and sequence comparisons see it.
                    saveCodaLine = cl;
                    
                }
                // The sums are negated to book the balancing counterpart. With the example above,
                // fSumDebit 20 and fSumCredit -50 are passed as -20 and 50. The currency is passed
                // only when the journal is not in the company currency.
                AddCentralisateur(strPicNumEx, strJournal, strPeriod, -fSumDebit, -fSumAmountCurrDebit, -fSumCredit, -fSumAmountCurrCredit
                            , strCurrency == Global.SocParam.SocCurrency() ? string.Empty:strCurrency, codaHeader.DateCreation
                            , strAddCard && convertedToRTF, codaHeader, ref listStatus);
                // Final status for the header; earlier warnings for the same header stay in the
                // list before it.
                listStatus.Add(new CodaHeaderStatus(codaHeader, status));
            }
            if (listStatus != null && listStatus.Count > 0)
            {
                // Groups neighbouring statuses by source file path and keeps in statusComp the
                // first status outside the finishing set: ErrorAnalytical, Treated,
                // ErrorBalanceJournal, ErrorConnect, ErrorMoveFile and ErrorEmpty.
                CodaHeaderStatus codaHeaderStatusSave = null;
                TreatmentStatus statusComp = TreatmentStatus.ToTreat;
                IList<CodaHeaderStatus> listStatusOutput = new List<CodaHeaderStatus>();

                foreach (CodaHeaderStatus codaHeaderStatus in listStatus)
                {
                    if (codaHeaderStatusSave == null)
                    {
                        codaHeaderStatusSave = codaHeaderStatus;
                        statusComp = codaHeaderStatus.Status;
                    }
                    else
                    {
                        // When the file changes, FinishImport runs for the previous file's last
                        // entry only if every status seen for that file was in the finishing set.
                        if (codaHeaderStatusSave.CodaHeader.FilePath != codaHeaderStatus.CodaHeader.FilePath)
                        {
                            if (statusComp == TreatmentStatus.ErrorAnalytical || statusComp == TreatmentStatus.Treated
                                    || statusComp == TreatmentStatus.ErrorBalanceJournal || statusComp == TreatmentStatus.ErrorConnect
                                    || statusComp == TreatmentStatus.ErrorMoveFile || statusComp == TreatmentStatus.ErrorEmpty)
                            {
                                FinishImport(codaHeaderStatusSave, ref listStatusOutput);
                            }
                            statusComp = codaHeaderStatus.Status;
                        }
                        else
                        {
                            // Within one file, statusComp moves on only while it is still in the
                            // finishing set. For example, ErrorACT followed by Treated leaves
                            // ErrorACT, so FinishImport is not called.
                            if (statusComp == TreatmentStatus.ErrorAnalytical || statusComp == TreatmentStatus.Treated
                                || statusComp == TreatmentStatus.ErrorBalanceJournal || statusComp == TreatmentStatus.ErrorConnect
                                || statusComp == TreatmentStatus.ErrorMoveFile || statusComp == TreatmentStatus.ErrorEmpty)
                            {
                                statusComp = codaHeaderStatus.Status;
                            }
                        }
                        // Each earlier entry is added after the FinishImport call, so anything
                        // FinishImport adds to the output comes before it.
                        listStatusOutput.Add(codaHeaderStatusSave);
                        codaHeaderStatusSave = codaHeaderStatus;
                    }
                }

                // The last file group is checked the same way, because the loop only handles a
                // group when the next file starts.
                if (codaHeaderStatusSave != null)
                {
                    if (statusComp == TreatmentStatus.ErrorAnalytical || statusComp == TreatmentStatus.Treated
                            || statusComp == TreatmentStatus.ErrorBalanceJournal || statusComp == TreatmentStatus.ErrorConnect
                            || statusComp == TreatmentStatus.ErrorMoveFile || statusComp == TreatmentStatus.ErrorEmpty)
                    {
                        FinishImport(codaHeaderStatusSave, ref listStatusOutput);
                    }
                    listStatusOutput.Add(codaHeaderStatusSave);
                    
                }
                // The output keeps the original order of all entries, plus any entries
                // FinishImport added.
                listStatus = listStatusOutput;
            }
            return listStatus;
        }
    }
}
