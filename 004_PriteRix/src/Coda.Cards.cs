/*
 * Posts one bank statement line as two accounting entries when the instance is in a card mode
 * (IsCards, IsCardsTerm) or in the IsChqRepas or IsChqEco mode. The first entry carries the line
 * amount plus a configured gross amount; the second carries the gross amount alone on a second
 * account. A lookup (SearchCards or SearchChq) returns a fixed-layout string that holds a
 * transaction-type digit, both account numbers and the gross amount in cents, and the method cuts
 * that string apart. When the journal currency differs from the company currency, amounts are
 * converted with the header-date exchange rate before each entry goes through AddRecordACT,
 * WriteAnalytical, a MEMO record and the running 998/999 totals. The line, document counter,
 * header status, write flag and totals are all ref parameters, and failed writes are appended to
 * lstCodaHeaderStatus instead of being raised.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using PriteRix.Classes;
using PriteRix.CodaObject;
using Logger = PriteRix.Classes.Logger;

namespace PriteRix
{
    public partial class Coda
    {
        #region Cards

        /// <summary>
        /// Handles a single statement line; if none of the four mode flags is set, it does nothing
        /// beyond the exchange-rate step. codaLine is changed in place: its amount, currency,
        /// third-party name and account, and transaction type. counterLine advances once per entry,
        /// and val998/val999 and their currency twins accumulate the posted amounts for the caller.
        /// hStatus becomes Treated after a complete pair of entries unless it was already Error.
        /// listGross and listCommission are only forwarded to SearchCards.
        /// </summary>
        private void ManageCard(ref CodaLine codaLine, List<SplitKey> listGross, List<SplitKey> listCommission,
            /* Cards & Head & Line */             string journal, string journalCurrency, string CalcPeriod, string docNumber,
            /* Cards & Head & Vouchers & Line */  DateTime? codaHeaderDate,
            /* Cards & Vouchers & Line */         ref string counterLine, ref TreatmentStatus hStatus, ref bool Writting,
            /* Cards & Vouchers & Line */         bool isDoc, ref decimal val998, ref decimal val999,
            /* Cards & Vouchers & Line */         ref decimal val998Curr, ref decimal val999Curr,
            /* Cards & Vouchers */                bool CodaKeyExist, CodaHeader codaHeader,
            /* Cards */                           ref IList<CodaHeaderStatus> lstCodaHeaderStatus)
        {
            // All four stay null until a configuration string is found, and every path that reads
            // .Value on them assigns them first, in both the card branch and the
            // IsChqRepas/IsChqEco branch.
            decimal? grossAmount = null,
                                gscAmount = null,
                                finalCurAmount = null,
                                finalAmount = null;

            // Holds the database alias that was active before a MEMO record is written, so that
            // alias can be reactivated once the memo is stored.
            string audKeymemo = string.Empty;

            #region ExchangeRate
            // A journal whose currency equals the company currency is treated as local: no rate is
            // fetched, currency amounts stay zero and codaLine.Currency is left as it was.
            bool isCurr = journalCurrency != Global.SocParam.SocCurrency();
            // Stays 0 for local journals, where it is never used, because every division by it
            // sits inside an isCurr branch. For foreign journals GetCoursCurrency must return a
            // non-zero rate, since decimal division by zero throws.
            decimal exchangeRate = 0;
            // The rate is looked up for the header date formatted as yyyyMMdd, so codaHeaderDate
            // must have a value for a foreign journal or .Value throws.
            if (isCurr)
                exchangeRate = Tools.GetCoursCurrency(journalCurrency, codaHeaderDate.Value.ToString("yyyyMMdd"));
            else
                journalCurrency = string.Empty;
            #endregion

            // The rate lookup above runs even when none of these four modes is set; in that case
            // the method ends without touching the line.
            if (IsCards || IsCardsTerm || IsChqRepas || IsChqEco)
            {
                #region Init log
                // A fresh log context is opened on every call, tagged with the method name
                // obtained by reflection and with company and book-year parameters, before the
                // mode flags are added.
                MyLog.InitLog("ImportCoda",
                                        System.Reflection.MethodBase.GetCurrentMethod().Name,
                                        Global.SocParam.SocShortName,
                                        Global.SocParam.ShortLabel(),
                                        Global.SocParam.CurrentBookyearNum.ToString());
                // Keeps only the part after the last backslash, so C:\in\stmt.cod gives stmt.cod;
                // with no backslash LastIndexOf returns -1, the start index becomes 0 and the
                // whole PathFile is logged.
                MyLog.AddValue("file_name", PathFile.Substring(PathFile.LastIndexOf("\\") + 1));
                MyLog.AddValue("IsCards", IsCards.ToString());
                MyLog.AddValue("IsCardsTerm", IsCardsTerm.ToString());
                MyLog.AddValue("IsChqRepas", IsChqRepas.ToString());
                MyLog.AddValue("IsChqEco", IsChqEco.ToString());
                // This Info entry is written before the line filter below, so it also appears for
                // lines that are then skipped.
                Logger.Info<Coda>(MyLog);
                #endregion
                // Because && binds tighter than ||, the non-empty Comment and non-VCS checks apply
                // only to the first group: IsCards with family-operation 0150, or any of 0250,
                // 0450, 0492, 0392, 3089, 3090 in whichever mode is set. The other three
                // alternatives stand alone. An IsCardsTerm line of Type 3, or an
                // IsChqRepas/IsChqEco line with 0150 or 0250, therefore passes even with an empty
                // comment or a VCS.
                if (!string.IsNullOrEmpty(codaLine.Comment) && !codaLine.IsVCS &&
                            ((IsCards && codaLine.CodaMessage.FamilyOperationCode == "0150") ||
                            (codaLine.CodaMessage.FamilyOperationCode == "0250" ||
                             codaLine.CodaMessage.FamilyOperationCode == "0450" ||
                             codaLine.CodaMessage.FamilyOperationCode == "0492" ||
                             codaLine.CodaMessage.FamilyOperationCode == "0392" ||
                             codaLine.CodaMessage.FamilyOperationCode == "3089" ||
                             codaLine.CodaMessage.FamilyOperationCode == "3090")) ||
                              (IsCardsTerm && codaLine.Type == "3") ||
                              (IsChqRepas && (codaLine.CodaMessage.FamilyOperationCode == "0150" ||
                                                  codaLine.CodaMessage.FamilyOperationCode == "0250")) ||
                              (IsChqEco && (codaLine.CodaMessage.FamilyOperationCode == "0150" ||
                                                  codaLine.CodaMessage.FamilyOperationCode == "0250")))
                {
                    // Empty means no configuration matched. The IsChqRepas/IsChqEco branch below
                    // only searches while this is still blank, so a card match prevents a second
                    // lookup when both kinds of flags are set.
                    string account = "";
                    // When both IsCards and IsCardsTerm are set, IsCards decides the mode value
                    // passed below.
                    if (IsCards || IsCardsTerm)
                    {
                        // The fourth argument is the upper-cased global comment when the line is a
                        // detail of a global bank entry, otherwise the plain comment. The fifth
                        // argument appends the compensation reference when there is one. The sixth
                        // is 0 whenever IsCards is set and 1 otherwise.
                        account = SearchCards(codaLine.CodaMessage.TransactionType,
                                                    codaLine.CodaThird.Name,
                                                    codaLine.CodaThird.GLAccount,
                                                    codaLine.IsDetailGlobalBank ? codaLine.GlobalComment.ToUpper() : codaLine.Comment,
                                                    codaLine.Comment + (codaLine.CodaMessage != null && !string.IsNullOrEmpty(codaLine.CodaMessage.CompensationReference) ? codaLine.CodaMessage.CompensationReference : string.Empty),
                                                    IsCards ? "0" : "1",
                                                    listGross,
                                                    listCommission);

                        #region Card treatment
                        // A blank result writes nothing for the card modes and leaves the line
                        // untouched. A non-blank result must have at least 21 characters, because
                        // the cuts below read positions 0 to 20.
                        if (!string.IsNullOrWhiteSpace(account))
                        {
                            #region Get transaction type code given by file configuration
                            // The first character is a digit that replaces the line's transaction
                            // type. A string starting with 2 sets the enum value 2, which
                            // AddRecordACT later receives back as the text 2; a non-digit
                            // character makes Convert.ToInt16 throw.
                            codaLine.CodaMessage.TransactionType = (CodeTransactionType)Convert.ToInt16(account.Substring(0, 1));
                            #endregion

                            #region Get account for commission
                            // The third-party name is blanked, so both accounting entries below
                            // carry an empty name.
                            codaLine.CodaThird.Name = "";
                            // Characters 1 to 10 give the account of the first entry, which posts
                            // the line amount plus the gross amount.
                            codaLine.CodaThird.GLAccount = account.Substring(1, 10);
                            #endregion

                            #region Get gross amount given in file configuration
                            // The last 8 characters hold the gross amount in cents: 00001250 gives
                            // 12.50 and eight blanks give 0. Convert.ToDecimal accepts surrounding
                            // spaces, so a right-aligned value of four blanks followed by 1250
                            // also gives 12.50.
                            if (string.IsNullOrWhiteSpace(account.Substring(account.Length - 8)))
                                grossAmount = 0;
                            else
                                grossAmount = Convert.ToDecimal(account.Substring(account.Length - 8)) / 100;
                            #endregion

                            #region Get Gross amount in currency
                            // For a foreign journal, the configured gross amount and the statement
                            // amount are both read as journal-currency values and divided by the
                            // rate to get company-currency values. The originals are kept as the
                            // currency amounts.
                            if (isCurr)
                            {
                                // gscAmount keeps the configured amount in journal currency for
                                // the currency column of the second entry and for the currency
                                // totals.
                                gscAmount = grossAmount;
                                // 12.50 at a rate of 1.25 gives 10.00, rounded to the number of
                                // decimals returned for journalCurrency.
                                grossAmount = Math.Round((decimal)grossAmount / exchangeRate, Tools.GetNbDecimal(journalCurrency));
                                #region Get Amount in currency
                                // The raw statement amount is saved as the currency amount before
                                // Amount is overwritten; in the reverse order both fields would
                                // hold the converted value.
                                codaLine.AmountCurr = codaLine.Amount;
                                // 250.00 at a rate of 1.25 becomes 200.00, and the caller sees
                                // this converted amount on codaLine after the method returns.
                                codaLine.Amount = Math.Round((codaLine.Amount / exchangeRate), Tools.GetNbDecimal(journalCurrency));
                                // Continuing the example, 250.00 + 12.50 = 262.50 in journal
                                // currency, before the sign factor below is applied.
                                finalCurAmount = codaLine.AmountCurr + gscAmount;
                                // A SignNegative line keeps its sign and any other line is
                                // negated, so 262.50 becomes -262.50 for a line without
                                // SignNegative.
                                finalCurAmount = finalCurAmount * (codaLine.SignNegative ? 1 : -1);
                                #endregion
                                // Only foreign journals set the line currency; for local journals
                                // AddRecordACT receives whatever codaLine.Currency already held.
                                codaLine.Currency = journalCurrency;
                            }
                            else
                            {
                                // Local journals post no currency amounts, so both entries and the
                                // currency totals get zero.
                                finalCurAmount = 0;
                                gscAmount = 0;
                            }
                            #endregion

                            #region Get grossAmount
                            // Uses the possibly converted Amount and grossAmount: 200.00 + 10.00 =
                            // 210.00 in the foreign example, or 100.00 + 2.50 = 102.50 for a local
                            // journal.
                            finalAmount = codaLine.Amount + grossAmount;
                            // Same sign rule as the currency amount: 102.50 becomes -102.50 unless
                            // SignNegative is set.
                            finalAmount = finalAmount * (codaLine.SignNegative ? 1 : -1);
                            #endregion

                            #region Check if account is null
                            // A blank account slice falls back to the CODA_WAITIMPUT company
                            // parameter, so the entry is never written without an account.
                            if (string.IsNullOrWhiteSpace(codaLine.CodaThird.GLAccount))
                            {
                                codaLine.CodaThird.GLAccount = Global.SocParam.GetParamValue("CODA_WAITIMPUT");
                            }
                            #endregion

                            #region Save Gross amount
                            // counterLine is advanced before each entry and also passed as
                            // CodaKey. The first entry therefore uses the order that follows the
                            // value received from the caller.
                            counterLine = Tools.GetNextDocOrder(counterLine);

                            // The action is set on the shared log context before the call. MyLog
                            // is passed by ref, so AddRecordACT can add values to it before it is
                            // logged below.
                            MyLog.AddValue("action", $"Add record in accounting {journal} - {docNumber}");
                            // The first entry posts finalAmount and finalCurAmount on the account
                            // from characters 1 to 10, with the description taken from the VCS or
                            // the comment. A false result records ErrorACTCardLine and skips
                            // everything else for this line, including the second entry.
                            if (!DBTools.AddRecordACT(Convert.ToInt16(codaLine.CodaMessage.TransactionType).ToString(),
                                                      /* Cards & Head & Vouchers & Line  */  journal,
                                                      /* Cards & Head & Line             */  "4",
                                                      /* Cards & Head                    */  docNumber,
                                                      /* Cards & Head & Line             */  counterLine,
                                                      /* Cards & Head                    */  "MAIN",
                                                      /* Cards & Head                    */  codaLine.CodaThird.GLAccount,
                                                      /* Cards & Head                    */  codaLine.CodaThird.Name,
                                                      /* Cards & Head                    */  Tools.ValYear(Global.SocParam.CurrentBookyearNum),
                                                      /* Cards & Head & Vouchers & Line  */  CalcPeriod,
                                                      /* Cards & Head & Vouchers & Line  */  codaHeaderDate,
                                                      /* Cards & Line                    */  codaLine.Date,
                                                      /* Cards & Head                    */  null,
                                                      /* Cards & Head & Vouchers & Line  */  codaLine.IsVCS ? codaLine.VCS : codaLine.Comment,
                                                      /* Cards & Head                    */  "",
                                                      /* Cards & Head                    */  0,
                                                      /* Cards & Head                    */  finalAmount.Value,
                                                      /* Cards                           */  0,
                                                      /* Cards & Head                    */  "",
                                                      /* Cards & Head & Vouchers & Line  */  finalCurAmount.Value,
                                                      /* Cards & Head & Vouchers & Line  */  codaLine.Currency,
                                                      /* Cards & Head                    */  0,
                                                      /* Cards & Head & Vouchers & Line  */  0,
                                                      /* Cards & Vouchers & Head         */  "",
                                                      /* Cards                           */  0,
                                                      /* Cards                           */  "",
                                                      /* Cards & Head                    */  null,
                                                      /* Cards & Head                    */  false,
                                                      /* Cards                           */  false,
                                                      ref MyLog,
                                                      isDoc: isDoc,
                                                      CodaKey: counterLine))
                            #region Manage error
                            {
                                // Statuses are appended per header, so one header can collect
                                // several entries across its lines.
                                lstCodaHeaderStatus.Add(new CodaHeaderStatus(codaHeader, TreatmentStatus.ErrorACTCardLine));
                                // The custom format 1000 copies the leading 1 literally and pads
                                // the value to three digits, so a status value of 7 is logged as
                                // 1007.
                                Logger.Error<Coda>(MyLog.AddValue("error_code", $"{((int)TreatmentStatus.ErrorACTCardLine):1000}").AddValue("error_message", GetTreatmentStatus(Convert.ToInt16(TreatmentStatus.ErrorACTCardLine), string.Empty)));
                            }
                            #endregion
                            else
                            {
                                // On success the error fields are reset to empty, so the shared
                                // log context does not carry an earlier error into this Debug
                                // entry.
                                Logger.Debug<Coda>(MyLog.AddValue("error_code", "").AddValue("error_message", ""));

                                #region Write Analytical         
                                MyLog.AddValue("action", $"Add analytical data of the header {journal} - {docNumber}");
                                // Writes analytical data for the same order, account and signed
                                // finalAmount as the first entry. A failure records
                                // ErrorAnalytical and logs a warning, but the memo, the totals and
                                // the second entry still follow.
                                if (!DBTools.WriteAnalytical(counterLine,     /* Cards & Head & Line & Vouchers  */
                                                             "4",             /* Cards & Head & Line & Vouchers  */
                                                             journal,         /* Cards & Head & Line & Vouchers  */
                                                             docNumber,       /* Cards & Head & Line & Vouchers  */
                                                             codaLine.CodaThird.GLAccount,         /* Cards & Head & Line & Vouchers  */
                                                             finalAmount.Value,         /* Cards & Head & Line & Vouchers  */
                                                             Tools.ValYear(Global.SocParam.CurrentBookyearNum),          /* Cards & Head & Line & Vouchers  */
                                                             CalcPeriod,      /* Cards & Head & Line & Vouchers  */
                                                             codaLine.IsVCS ? codaLine.VCS : codaLine.Comment,         /* Cards & Head & Line & Vouchers  */
                                                             ref MyLog,       /* Cards & Head & Line & Vouchers  */
                                                             1,                     /* Cards & Head & Line & Vouchers  */
                                                             "",              /* Cards && Line */
                                                             ""))            /* Cards && Line && Vouchers*/
                                {
                                    lstCodaHeaderStatus.Add(new CodaHeaderStatus(codaHeader, TreatmentStatus.ErrorAnalytical));
                                    Logger.Warn<Coda>(MyLog.AddValue("error_code", $"{((int)TreatmentStatus.ErrorAnalytical):1000}").AddValue("error_message", GetTreatmentStatus(Convert.ToInt16(TreatmentStatus.ErrorAnalytical), string.Empty)));
                                }
                                else
                                    Logger.Debug<Coda>(MyLog.AddValue("error_code", "").AddValue("error_message", ""));
                                #endregion

                                #region Save memo               
                                // The alias saved here is restored after the memo, so later
                                // database calls run on the alias that was active before MEMO was
                                // selected.
                                audKeymemo = Global.DB.GetCurrentAlias();
                                Global.DB.ActivateAlias("MEMO");
                                // If the MEMO record cannot be added, no key or text is written,
                                // but the saved alias is still restored below.
                                if (Global.DB.RecordAdd("MEMO"))
                                {
                                    // The key joins CA, the book-year value, the journal padded to
                                    // 6 characters and the document number padded to 8, then
                                    // counterLine only when CodaKeyExist is true. Without
                                    // CodaKeyExist, every memo of the same journal and document
                                    // gets the same key.
                                    Global.DB.PutFieldValue("KEYMEMO", ("CA" + Tools.ValYear(Global.SocParam.CurrentBookyearNum)) +
                                                                      journal.PadRight(6) +                                         /* Cards & Head & Line & Vouchers  */
                                                                      docNumber.PadRight(8) +                          /* Cards & Head & Line & Vouchers  */
                                                                      (CodaKeyExist ? counterLine : ""));
                                    // The memo text, converted to RTF, holds the operation
                                    // description for Family plus Operation, a dashed separator
                                    // for VCS lines, the compensation reference and message, and
                                    // the customer reference and BIC for non-VCS lines. Labelled
                                    // compensation reference and communication follow, then a
                                    // bracketed marker with the customer (or the supplier when no
                                    // customer is set), the line Type, the IBAN padded to 34
                                    // characters and the ISO country, or EUR when that is blank. A
                                    // VCS comment with 12 characters left after removing + and /
                                    // is reformatted: 001234567890 becomes +++001/2345/67890+++,
                                    // and the zero placeholders restore the leading zeros that
                                    // Convert.ToInt64 drops.
                                    Global.DB.PutBlobValue("MEMO", ConvertStringToRTF(ReturnCodeOperation(codaLine.Family + codaLine.Operation) /* Cards & Head & Line & Vouchers  */
                                                                                     + "\n\n" + (codaLine.IsVCS ? "------------\n\n" : string.Empty) +
                                                                                      ((!string.IsNullOrWhiteSpace(codaLine.CodaMessage.CompensationReference) ? codaLine.CodaMessage.CompensationReference + "\n" : string.Empty) +
                                                                                       (!string.IsNullOrWhiteSpace(codaLine.CodaMessage.Message) ? codaLine.CodaMessage.Message : string.Empty)) + "\n" +
                                                                                       (!codaLine.IsVCS ? (MsgT((int)CodaMsg.CustomerReference) + (!string.IsNullOrWhiteSpace(codaLine.CodaMessage.CustomerReference) ? codaLine.CodaMessage.CustomerReference : string.Empty) + "\nBIC:" + (!string.IsNullOrWhiteSpace(codaLine.CodaMessage.BIC) ? codaLine.CodaMessage.BIC : string.Empty) + "\n") : string.Empty) +
                                                                                      MsgT((int)CodaMsg.CompensationReference) + (!string.IsNullOrWhiteSpace(codaLine.CodaMessage.CompensationReference) ? codaLine.CodaMessage.CompensationReference : string.Empty) + "\n" +
                                                                                      MsgT((int)CodaMsg.Communication) + (codaLine.IsVCS && (codaLine.Comment.Replace("+", "").Replace("/", "").Trim().Length == 12) ? string.Format("{0:+++000/0000/00000+++}", Convert.ToInt64(codaLine.Comment.Replace("+", "").Replace("/", "").Trim())) : codaLine.CodaMessage.Communication) + "\n" +
                                                                                      "\n[->WBREFINTERNAL,REF=" + (!string.IsNullOrEmpty(codaLine.CodaThird.Customer) ? codaLine.CodaThird.Customer : codaLine.CodaThird.Supplier) + ",TYPE=" +
                                                                                      codaLine.Type + ",CPTBNK=" + (!string.IsNullOrEmpty(codaLine.CodaMessage.IBAN) ? codaLine.CodaMessage.IBAN.PadRight(34) : string.Empty) + (string.IsNullOrWhiteSpace(codaLine.ISOCountry) ? "EUR" : codaLine.ISOCountry) + "<-]"));
                                }
                                // Restores the saved alias whether or not the memo record was
                                // added.
                                Global.DB.ActivateAlias(audKeymemo);
                                #endregion

                                #region Calc total
                                // A negative amount is added to val999 and any other amount is
                                // subtracted from val998, so both totals move downward: -102.50
                                // lowers val999 by 102.50, while 50.00 lowers val998 by 50.00. The
                                // currency totals follow the branch chosen by the company-currency
                                // amount.
                                if (finalAmount.Value < 0)
                                {
                                    val999 += finalAmount.Value;
                                    val999Curr += finalCurAmount.Value;
                                }
                                else
                                {
                                    val998 -= finalAmount.Value;
                                    val998Curr -= finalCurAmount.Value;
                                }
                                #endregion

                                #region Save commission
                                // The second entry gets its own order, one step after the first;
                                // with CodaKeyExist this also gives its memo a distinct key.
                                counterLine = Tools.GetNextDocOrder(counterLine);
                                // Characters 11 to 20 give the account of the second entry, which
                                // posts only the gross amount.
                                codaLine.CodaThird.GLAccount = account.Substring(11, 10);
                                // Same CODA_WAITIMPUT fallback as for the first account.
                                if (string.IsNullOrWhiteSpace(codaLine.CodaThird.GLAccount))
                                {
                                    codaLine.CodaThird.GLAccount = Global.SocParam.GetParamValue("CODA_WAITIMPUT");
                                }
                                MyLog.AddValue("action", $"Add record in accounting {journal} - {docNumber}");
                                // The second entry posts grossAmount and gscAmount without the
                                // sign factor applied to finalAmount, so the local example posts
                                // 2.50 beside -102.50 on the first entry. The transaction type,
                                // description, dates and currency are the same as for the first
                                // entry.
                                if (!DBTools.AddRecordACT(Convert.ToInt16(codaLine.CodaMessage.TransactionType).ToString(),
                                                      /* Cards & Head & Line & Vouchers  */  journal,
                                                      /* Cards & Head & Line             */  "4",
                                                      /* Cards & Head                    */  docNumber,
                                                      /* Cards & Head & Line             */  counterLine,
                                                      /* Cards & Head                    */  "MAIN",
                                                      /* Cards & Head                    */  codaLine.CodaThird.GLAccount,
                                                      /* Cards & Head                    */  codaLine.CodaThird.Name,
                                                      /* Cards & Head                    */  Tools.ValYear(Global.SocParam.CurrentBookyearNum),
                                                      /* Cards & Head & Vouchers & Line  */  CalcPeriod,
                                                      /* Cards & Head & Vouchers & Line  */  codaHeaderDate,
                                                      /* Cards & Line                    */  codaLine.Date,
                                                      /* Cards & Head                    */  null,
                                                      /* Cards & Head & Vouchers & Line  */  codaLine.IsVCS ? codaLine.VCS : codaLine.Comment,
                                                      /* Cards & Head                    */  "",
                                                      /* Cards & Head                    */  0,
                                                      /* Cards & Head                    */  grossAmount.Value,
                                                      /* Cards                           */  0,
                                                      /* Cards & Head                    */  "",
                                                      /* Cards & Head & Vouchers & Line  */  gscAmount.Value,
                                                      /* Cards & Head & Vouchers & Line  */  codaLine.Currency,
                                                      /* Cards & Head                    */  0,
                                                      /* Cards & Head & Vouchers & Line  */  0,
                                                      /* Cards & Vouchers & Head         */  "",
                                                      /* Cards                           */  0,
                                                      /* Cards                           */  "",
                                                      /* Cards & Head                    */  null,
                                                      /* Cards & Head                    */  false,
                                                      /* Cards                           */  false,
                                                      ref MyLog,
                                                      isDoc: isDoc,
                                                      CodaKey: counterLine))
                                #region Manage error
                                {
                                    // A failure here stops the line before the analytical data,
                                    // memo, totals, flush and status update of the second entry,
                                    // after the first entry and its memo have already been
                                    // written.
                                    lstCodaHeaderStatus.Add(new CodaHeaderStatus(codaHeader, TreatmentStatus.ErrorACTCardLine));
                                    Logger.Error<Coda>(MyLog.AddValue("error_code", $"{((int)TreatmentStatus.Error):1000}").AddValue("error_message", GetTreatmentStatus(Convert.ToInt16(TreatmentStatus.Error), string.Empty)));
                                }
                                #endregion
                                else
                                {
                                    // Clears the error fields for the Debug entry that records the
                                    // successful second write.
                                    Logger.Debug<Coda>(MyLog.AddValue("error_code", "").AddValue("error_message", ""));

                                    #region Write Analytical                               
                                    MyLog.AddValue("action", $"Add analytical data of the header {journal} - {docNumber}");
                                    // Analytical data for the second order uses the account from
                                    // characters 11 to 20 and grossAmount. As before, a failure
                                    // only adds ErrorAnalytical and processing continues.
                                    if (!DBTools.WriteAnalytical(counterLine,     /* Cards & Head & Line & Vouchers  */
                                                             "4",             /* Cards & Head & Line & Vouchers  */
                                                             journal,         /* Cards & Head & Line & Vouchers  */
                                                             docNumber,       /* Cards & Head & Line & Vouchers  */
                                                             codaLine.CodaThird.GLAccount,         /* Cards & Head & Line & Vouchers  */
                                                             grossAmount.Value,  /* Cards & Head & Line & Vouchers  */
                                                             Tools.ValYear(Global.SocParam.CurrentBookyearNum),          /* Cards & Head & Line & Vouchers  */
                                                             CalcPeriod,      /* Cards & Head & Line & Vouchers  */
                                                             codaLine.IsVCS ? codaLine.VCS : codaLine.Comment,         /* Cards & Head & Line & Vouchers  */
                                                             ref MyLog,       /* Cards & Head & Line & Vouchers  */
                                                             1,                     /* Cards & Head & Line & Vouchers  */
                                                             "",              /* Cards && Line */
                                                             ""))            /* Cards && Line && Vouchers*/
                                    {
                                        lstCodaHeaderStatus.Add(new CodaHeaderStatus(codaHeader, TreatmentStatus.ErrorAnalytical));
                                        Logger.Warn<Coda>(MyLog.AddValue("error_code", $"{((int)TreatmentStatus.ErrorAnalytical):1000}").AddValue("error_message", GetTreatmentStatus(Convert.ToInt16(TreatmentStatus.ErrorAnalytical), string.Empty)));
                                    }
                                    else
                                        Logger.Debug<Coda>(MyLog.AddValue("error_code", "").AddValue("error_message", ""));
                                    #endregion

                                    #region Save memo               
                                    // The memo repeats the first entry's text. With CodaKeyExist
                                    // its key ends with the second order; otherwise it equals the
                                    // first memo's key.
                                    audKeymemo = Global.DB.GetCurrentAlias();
                                    Global.DB.ActivateAlias("MEMO");
                                    if (Global.DB.RecordAdd("MEMO"))
                                    {
                                        Global.DB.PutFieldValue("KEYMEMO", ("CA" + Tools.ValYear(Global.SocParam.CurrentBookyearNum)) +
                                                                          journal.PadRight(6) +                                         /* Cards & Head & Line & Vouchers  */
                                                                          docNumber.PadRight(8) +                          /* Cards & Head & Line & Vouchers  */
                                                                          (CodaKeyExist ? counterLine : ""));
                                        Global.DB.PutBlobValue("MEMO", ConvertStringToRTF(ReturnCodeOperation(codaLine.Family + codaLine.Operation) /* Cards & Head & Line & Vouchers  */
                                                                                         + "\n\n" + (codaLine.IsVCS ? "------------\n\n" : string.Empty) +
                                                                                          ((!string.IsNullOrWhiteSpace(codaLine.CodaMessage.CompensationReference) ? codaLine.CodaMessage.CompensationReference + "\n" : string.Empty) +
                                                                                           (!string.IsNullOrWhiteSpace(codaLine.CodaMessage.Message) ? codaLine.CodaMessage.Message : string.Empty)) + "\n" +
                                                                                           (!codaLine.IsVCS ? (MsgT((int)CodaMsg.CustomerReference) + (!string.IsNullOrWhiteSpace(codaLine.CodaMessage.CustomerReference) ? codaLine.CodaMessage.CustomerReference : string.Empty) + "\nBIC:" + (!string.IsNullOrWhiteSpace(codaLine.CodaMessage.BIC) ? codaLine.CodaMessage.BIC : string.Empty) + "\n") : string.Empty) +
                                                                                          MsgT((int)CodaMsg.CompensationReference) + (!string.IsNullOrWhiteSpace(codaLine.CodaMessage.CompensationReference) ? codaLine.CodaMessage.CompensationReference : string.Empty) + "\n" +
                                                                                          MsgT((int)CodaMsg.Communication) + (codaLine.IsVCS && (codaLine.Comment.Replace("+", "").Replace("/", "").Trim().Length == 12) ? string.Format("{0:+++000/0000/00000+++}", Convert.ToInt64(codaLine.Comment.Replace("+", "").Replace("/", "").Trim())) : codaLine.CodaMessage.Communication) + "\n" +
                                                                                          "\n[->WBREFINTERNAL,REF=" + (!string.IsNullOrEmpty(codaLine.CodaThird.Customer) ? codaLine.CodaThird.Customer : codaLine.CodaThird.Supplier) + ",TYPE=" +
                                                                                          codaLine.Type + ",CPTBNK=" + (!string.IsNullOrEmpty(codaLine.CodaMessage.IBAN) ? codaLine.CodaMessage.IBAN.PadRight(34) : string.Empty) + (string.IsNullOrWhiteSpace(codaLine.ISOCountry) ? "EUR" : codaLine.ISOCountry) + "<-]"));
                                    }
                                    // Restores the alias saved just before this second memo.
                                    Global.DB.ActivateAlias(audKeymemo);
                                    #endregion

                                    #region Calc total
                                    // The gross amount moves the totals the opposite way from the
                                    // first entry: a positive 2.50 raises val998 by 2.50, and a
                                    // negative gross amount raises val999 by its absolute value.
                                    if (grossAmount.Value < 0)
                                    {
                                        val999 -= grossAmount.Value;
                                        val999Curr -= gscAmount.Value;
                                    }
                                    else
                                    {
                                        val998 += grossAmount.Value;
                                        val998Curr += gscAmount.Value;
                                    }
                                    #endregion

                                    // Set only once both accounting records of the line were
                                    // written; the caller reads it through the ref parameter.
                                    Writting = true;
                                    // Called once per line, after both entries, their analytical
                                    // data and their memos.
                                    Global.DB.FlushAndUnlock();
                                    // An Error status set earlier for the header is never
                                    // overwritten, and any other value becomes Treated even if an
                                    // analytical write failed.
                                    if (hStatus != TreatmentStatus.Error)
                                    {
                                        hStatus = TreatmentStatus.Treated;
                                    }
                                }
                                #endregion
                            }
                            #endregion
                        }
                        #endregion
                    }
                    // This check is independent of the card branch, so both branches can run when
                    // card and IsChqRepas/IsChqEco flags are set together.
                    if (IsChqRepas || IsChqEco)
                    {
                        // The lookup only happens when the card branch did not run or found no
                        // configuration.
                        if (string.IsNullOrWhiteSpace(account))
                        {
                            // SearchChq receives the comment with the compensation reference
                            // appended, as both its fourth and its fifth argument. Its result is
                            // cut at the same positions as the card configuration string.
                            account = SearchChq(codaLine.CodaMessage.TransactionType,
                                                        codaLine.CodaThird.Name,
                                                        codaLine.CodaThird.GLAccount,
                                                        codaLine.Comment + (codaLine.CodaMessage != null && !string.IsNullOrEmpty(codaLine.CodaMessage.CompensationReference) ? codaLine.CodaMessage.CompensationReference : string.Empty),
                                                        codaLine.Comment + (codaLine.CodaMessage != null && !string.IsNullOrEmpty(codaLine.CodaMessage.CompensationReference) ? codaLine.CodaMessage.CompensationReference : string.Empty));

                            #region Card treatment
                            // The steps below follow the card branch, with three differences: zero
                            // amounts skip the accounting call, a failed accounting call ends the
                            // method, and the second entry depends on hStatus.
                            if (!string.IsNullOrWhiteSpace(account))
                            {
                                #region Get transaction type code given by file configuration
                                // Same single-digit transaction type taken from the first
                                // character; a non-digit makes Convert.ToInt16 throw.
                                codaLine.CodaMessage.TransactionType = (CodeTransactionType)Convert.ToInt16(account.Substring(0, 1));
                                #endregion

                                #region Get account for commission
                                // The name is cleared, and characters 1 to 10 give the first
                                // entry's account, as in the card branch.
                                codaLine.CodaThird.Name = "";
                                codaLine.CodaThird.GLAccount = account.Substring(1, 10);
                                #endregion

                                #region Get gross amount given in file configuration
                                // The last 8 characters are cents: 00000300 gives 3.00, and blanks
                                // give 0.
                                if (string.IsNullOrWhiteSpace(account.Substring(account.Length - 8)))
                                    grossAmount = 0;
                                else
                                    grossAmount = Convert.ToDecimal(account.Substring(account.Length - 8)) / 100;
                                #endregion

                                #region Get Gross amount in currency
                                // Conversion for a foreign journal is the same as in the card
                                // branch, and the line's Amount is overwritten with the
                                // company-currency value.
                                if (isCurr)
                                {
                                    gscAmount = grossAmount;
                                    grossAmount = Math.Round((decimal)grossAmount / exchangeRate, Tools.GetNbDecimal(journalCurrency));
                                    #region Get Amount in currency
                                    // The original amount is kept as the currency amount before
                                    // the conversion on the next line.
                                    codaLine.AmountCurr = codaLine.Amount;
                                    codaLine.Amount = Math.Round((codaLine.Amount / exchangeRate), Tools.GetNbDecimal(journalCurrency));
                                    // 80.00 + 3.00 = 83.00 in journal currency, before the sign
                                    // factor.
                                    finalCurAmount = codaLine.AmountCurr + gscAmount;
                                    finalCurAmount = finalCurAmount * (codaLine.SignNegative ? 1 : -1);
                                    #endregion
                                    codaLine.Currency = journalCurrency;
                                }
                                else
                                {
                                    // Local journals carry no currency amounts for either entry or
                                    // for the currency totals.
                                    finalCurAmount = 0;
                                    gscAmount = 0;
                                }
                                #endregion

                                #region Get grossAmount
                                // A local line of 80.00 with a gross amount of 3.00 and no
                                // SignNegative gives -83.00.
                                finalAmount = codaLine.Amount + grossAmount;
                                finalAmount = finalAmount * (codaLine.SignNegative ? 1 : -1);
                                #endregion

                                #region Check if account is null
                                // Same CODA_WAITIMPUT fallback for a blank account slice.
                                if (string.IsNullOrWhiteSpace(codaLine.CodaThird.GLAccount))
                                {
                                    codaLine.CodaThird.GLAccount = Global.SocParam.GetParamValue("CODA_WAITIMPUT");
                                }
                                #endregion

                                #region Save Gross amount
                                // The order is advanced even when finalAmount is zero and no
                                // record is written, so the analytical data and memo below use
                                // this new order anyway.
                                counterLine = Tools.GetNextDocOrder(counterLine);

                                MyLog.AddValue("action", $"Add record in accounting {journal} - {docNumber}");
                                // A zero net amount writes no accounting record. The analytical
                                // call, memo and totals below still run, and the totals receive
                                // zero.
                                if (finalAmount != 0)
                                {
                                    // Same arguments as the first card entry: finalAmount and
                                    // finalCurAmount on the account from characters 1 to 10.
                                    if (!DBTools.AddRecordACT(Convert.ToInt16(codaLine.CodaMessage.TransactionType).ToString(),
                                                          /* Cards & Head & Line & Vouchers  */  journal,
                                                          /* Cards & Head & Line             */  "4",
                                                          /* Cards & Head                    */  docNumber,
                                                          /* Cards & Head & Line             */  counterLine,
                                                          /* Cards & Head                    */  "MAIN",
                                                          /* Cards & Head                    */  codaLine.CodaThird.GLAccount,
                                                          /* Cards & Head                    */  codaLine.CodaThird.Name,
                                                          /* Cards & Head                    */  Tools.ValYear(Global.SocParam.CurrentBookyearNum),
                                                          /* Cards & Head & Vouchers & Line  */  CalcPeriod,
                                                          /* Cards & Head & Vouchers & Line  */  codaHeaderDate,
                                                          /* Cards & Line                    */  codaLine.Date,
                                                          /* Cards & Head                    */  null,
                                                          /* Cards & Head & Vouchers & Line  */  codaLine.IsVCS ? codaLine.VCS : codaLine.Comment,
                                                          /* Cards & Head                    */  "",
                                                          /* Cards & Head                    */  0,
                                                          /* Cards & Head                    */  finalAmount.Value,
                                                          /* Cards                           */  0,
                                                          /* Cards & Head                    */  "",
                                                          /* Cards & Head & Vouchers & Line  */  finalCurAmount.Value,
                                                          /* Cards & Head & Vouchers & Line  */  codaLine.Currency,
                                                          /* Cards & Head                    */  0,
                                                          /* Cards & Head & Vouchers & Line  */  0,
                                                          /* Cards & Vouchers & Head         */  "",
                                                          /* Cards                           */  0,
                                                          /* Cards                           */  "",
                                                          /* Cards & Head                    */  null,
                                                          /* Cards & Head                    */  false,
                                                          /* Cards                           */  false,
                                                          ref MyLog,
                                                          isDoc: isDoc,
                                                          CodaKey: counterLine))
                                    #region Manage error
                                    {
                                        // Failures in this branch record ErrorACTVoucherLine
                                        // instead of the card status.
                                        lstCodaHeaderStatus.Add(new CodaHeaderStatus(codaHeader, TreatmentStatus.ErrorACTVoucherLine));
                                        Logger.Error<Coda>(MyLog.AddValue("error_code", $"{((int)TreatmentStatus.ErrorACTVoucherLine):1000}").AddValue("error_message", GetTreatmentStatus(Convert.ToInt16(TreatmentStatus.ErrorACTVoucherLine), string.Empty)));
                                        // Returning leaves the line without analytical data, memo,
                                        // totals or second entry. counterLine has already been
                                        // advanced and goes back to the caller with that value.
                                        return;
                                    }
                                    #endregion
                                }
                                // Reached both when the record was written and when it was skipped
                                // for a zero amount; both cases clear the error fields.
                                Logger.Debug<Coda>(MyLog.AddValue("error_code", "").AddValue("error_message", ""));

                                #region Write Analytical                               
                                MyLog.AddValue("action", $"Add analytical data of the header {journal} - {docNumber}");
                                // Runs even when finalAmount is zero and no accounting record
                                // exists for this order. A failure only adds ErrorAnalytical.
                                if (!DBTools.WriteAnalytical(counterLine,     /* Cards & Head & Line & Vouchers  */
                                                             "4",             /* Cards & Head & Line & Vouchers  */
                                                             journal,         /* Cards & Head & Line & Vouchers  */
                                                             docNumber,       /* Cards & Head & Line & Vouchers  */
                                                             codaLine.CodaThird.GLAccount,         /* Cards & Head & Line & Vouchers  */
                                                             finalAmount.Value,         /* Cards & Head & Line & Vouchers  */
                                                             Tools.ValYear(Global.SocParam.CurrentBookyearNum),          /* Cards & Head & Line & Vouchers  */
                                                             CalcPeriod,      /* Cards & Head & Line & Vouchers  */
                                                             codaLine.IsVCS ? codaLine.VCS : codaLine.Comment,         /* Cards & Head & Line & Vouchers  */
                                                             ref MyLog,       /* Cards & Head & Line & Vouchers  */
                                                             1,                     /* Cards & Head & Line & Vouchers  */
                                                             "",              /* Cards && Line */
                                                             ""))            /* Cards && Line && Vouchers*/
                                {
                                    lstCodaHeaderStatus.Add(new CodaHeaderStatus(codaHeader, TreatmentStatus.ErrorAnalytical));
                                    Logger.Warn<Coda>(MyLog.AddValue("error_code", $"{((int)TreatmentStatus.ErrorAnalytical):1000}").AddValue("error_message", GetTreatmentStatus(Convert.ToInt16(TreatmentStatus.ErrorAnalytical), string.Empty)));
                                }
                                else
                                    Logger.Debug<Coda>(MyLog.AddValue("error_code", "").AddValue("error_message", ""));
                                #endregion

                                #region Save memo               
                                // Memo with the same key and text rules as in the card branch,
                                // keyed on the current order when CodaKeyExist is true.
                                audKeymemo = Global.DB.GetCurrentAlias();
                                Global.DB.ActivateAlias("MEMO");
                                if (Global.DB.RecordAdd("MEMO"))
                                {
                                    Global.DB.PutFieldValue("KEYMEMO", ("CA" + Tools.ValYear(Global.SocParam.CurrentBookyearNum)) +
                                                                      journal.PadRight(6) +                                         /* Cards & Head & Line & Vouchers  */
                                                                      docNumber.PadRight(8) +                          /* Cards & Head & Line & Vouchers  */
                                                                      (CodaKeyExist ? counterLine : ""));
                                    Global.DB.PutBlobValue("MEMO", ConvertStringToRTF(ReturnCodeOperation(codaLine.Family + codaLine.Operation) /* Cards & Head & Line & Vouchers  */
                                                                                     + "\n\n" + (codaLine.IsVCS ? "------------\n\n" : string.Empty) +
                                                                                      ((!string.IsNullOrWhiteSpace(codaLine.CodaMessage.CompensationReference) ? codaLine.CodaMessage.CompensationReference + "\n" : string.Empty) +
                                                                                       (!string.IsNullOrWhiteSpace(codaLine.CodaMessage.Message) ? codaLine.CodaMessage.Message : string.Empty)) + "\n" +
                                                                                       (!codaLine.IsVCS ? (MsgT((int)CodaMsg.CustomerReference) + (!string.IsNullOrWhiteSpace(codaLine.CodaMessage.CustomerReference) ? codaLine.CodaMessage.CustomerReference : string.Empty) + "\nBIC:" + (!string.IsNullOrWhiteSpace(codaLine.CodaMessage.BIC) ? codaLine.CodaMessage.BIC : string.Empty) + "\n") : string.Empty) +
                                                                                      MsgT((int)CodaMsg.CompensationReference) + (!string.IsNullOrWhiteSpace(codaLine.CodaMessage.CompensationReference) ? codaLine.CodaMessage.CompensationReference : string.Empty) + "\n" +
                                                                                      MsgT((int)CodaMsg.Communication) + (codaLine.IsVCS && (codaLine.Comment.Replace("+", "").Replace("/", "").Trim().Length == 12) ? string.Format("{0:+++000/0000/00000+++}", Convert.ToInt64(codaLine.Comment.Replace("+", "").Replace("/", "").Trim())) : codaLine.CodaMessage.Communication) + "\n" +
                                                                                      "\n[->WBREFINTERNAL,REF=" + (!string.IsNullOrEmpty(codaLine.CodaThird.Customer) ? codaLine.CodaThird.Customer : codaLine.CodaThird.Supplier) + ",TYPE=" +
                                                                                      codaLine.Type + ",CPTBNK=" + (!string.IsNullOrEmpty(codaLine.CodaMessage.IBAN) ? codaLine.CodaMessage.IBAN.PadRight(34) : string.Empty) + (string.IsNullOrWhiteSpace(codaLine.ISOCountry) ? "EUR" : codaLine.ISOCountry) + "<-]"));
                                }
                                // Restores the alias saved before this memo.
                                Global.DB.ActivateAlias(audKeymemo);
                                #endregion

                                #region Calc total
                                // Same rule as for the card entries: -83.00 lowers val999 by
                                // 83.00.
                                if (finalAmount.Value < 0)
                                {
                                    val999 += finalAmount.Value;
                                    val999Curr += finalCurAmount.Value;
                                }
                                else
                                {
                                    val998 -= finalAmount.Value;
                                    val998Curr -= finalCurAmount.Value;
                                }
                                #endregion

                                #region Save commission
                                // Advanced before the hStatus check, so the order moves on even
                                // when the second entry is skipped.
                                counterLine = Tools.GetNextDocOrder(counterLine);
                                // The account from characters 11 to 20 is also read before the
                                // status check, so codaLine keeps this account whether or not the
                                // entry is written.
                                codaLine.CodaThird.GLAccount = account.Substring(11, 10);
                                // When the header is already in Error, the second entry, its
                                // analytical data, memo and totals, the flush and the status
                                // update are all skipped, and Writting keeps its incoming value.
                                if (hStatus != TreatmentStatus.Error)
                                {
                                    if (string.IsNullOrWhiteSpace(codaLine.CodaThird.GLAccount))
                                    {
                                        codaLine.CodaThird.GLAccount = Global.SocParam.GetParamValue("CODA_WAITIMPUT");
                                    }
                                    MyLog.AddValue("action", $"Add record in accounting {journal} - {docNumber}");
                                    // A zero gross amount writes no record, but the analytical
                                    // data, memo and totals below still run.
                                    if (grossAmount != 0)
                                    {
                                        // Posts grossAmount and gscAmount on the second account.
                                        // CodaKey concatenates counterLine with empty strings,
                                        // which gives the same text as counterLine.
                                        if (!DBTools.AddRecordACT(Convert.ToInt16(codaLine.CodaMessage.TransactionType).ToString(),
                                                              /* Cards & Head & Line & Vouchers  */  journal,
                                                              /* Cards & Head & Line             */  "4",
                                                              /* Cards & Head                    */  docNumber,
                                                              /* Cards & Head & Line             */  counterLine,
                                                              /* Cards & Head                    */  "MAIN",
                                                              /* Cards & Head                    */  codaLine.CodaThird.GLAccount,
                                                              /* Cards & Head                    */  codaLine.CodaThird.Name,
                                                              /* Cards & Head                    */  Tools.ValYear(Global.SocParam.CurrentBookyearNum),
                                                              /* Cards & Head & Vouchers & Line  */  CalcPeriod,
                                                              /* Cards & Head & Vouchers & Line  */  codaHeaderDate,
                                                              /* Cards & Line                    */  codaLine.Date,
                                                              /* Cards & Head                    */  null,
                                                              /* Cards & Head & Vouchers & Line  */  codaLine.IsVCS ? codaLine.VCS : codaLine.Comment,
                                                              /* Cards & Head                    */  "",
                                                              /* Cards & Head                    */  0,
                                                              /* Cards & Head                    */  grossAmount.Value,
                                                              /* Cards                           */  0,
                                                              /* Cards & Head                    */  "",
                                                              /* Cards & Head & Vouchers & Line  */  gscAmount.Value,
                                                              /* Cards & Head & Vouchers & Line  */  codaLine.Currency,
                                                              /* Cards & Head                    */  0,
                                                              /* Cards & Head & Vouchers & Line  */  0,
                                                              /* Cards & Vouchers & Head         */  "",
                                                              /* Cards                           */  0,
                                                              /* Cards                           */  "",
                                                              /* Cards & Head                    */  null,
                                                              /* Cards & Head                    */  false,
                                                              /* Cards                           */  false,
                                                              ref MyLog,
                                                              isDoc: isDoc,
                                                              CodaKey: "" + counterLine + ""))
                                        #region Manage error
                                        {
                                            // Records the same ErrorACTVoucherLine status as a
                                            // failed first entry.
                                            lstCodaHeaderStatus.Add(new CodaHeaderStatus(codaHeader, TreatmentStatus.ErrorACTVoucherLine));
                                            Logger.Error<Coda>(MyLog.AddValue("error_code", $"{((int)TreatmentStatus.Error):1000}").AddValue("error_message", GetTreatmentStatus(Convert.ToInt16(TreatmentStatus.Error), string.Empty)));
                                            // Ends the method before Writting is set or the data
                                            // is flushed, after the first entry's record and memo
                                            // have been written.
                                            return;
                                        }
                                        #endregion
                                    }
                                    // Clears the error fields after a successful or skipped second
                                    // write.
                                    Logger.Debug<Coda>(MyLog.AddValue("error_code", "").AddValue("error_message", ""));

                                    #region Write Analytical                               
                                    MyLog.AddValue("action", $"Add analytical data of the header {journal} - {docNumber}");
                                    // Analytical data for the second order with grossAmount,
                                    // written even when no record was written for a zero gross
                                    // amount.
                                    if (!DBTools.WriteAnalytical(counterLine,     /* Cards & Head & Line & Vouchers  */
                                                                 "4",             /* Cards & Head & Line & Vouchers  */
                                                                 journal,         /* Cards & Head & Line & Vouchers  */
                                                                 docNumber,       /* Cards & Head & Line & Vouchers  */
                                                                 codaLine.CodaThird.GLAccount,         /* Cards & Head & Line & Vouchers  */
                                                                 grossAmount.Value,  /* Cards & Head & Line & Vouchers  */
                                                                 Tools.ValYear(Global.SocParam.CurrentBookyearNum),          /* Cards & Head & Line & Vouchers  */
                                                                 CalcPeriod,      /* Cards & Head & Line & Vouchers  */
                                                                 codaLine.IsVCS ? codaLine.VCS : codaLine.Comment,         /* Cards & Head & Line & Vouchers  */
                                                                 ref MyLog,       /* Cards & Head & Line & Vouchers  */
                                                                 1,                     /* Cards & Head & Line & Vouchers  */
                                                                 "",              /* Cards && Line */
                                                                 ""))            /* Cards && Line && Vouchers*/
                                    {
                                        lstCodaHeaderStatus.Add(new CodaHeaderStatus(codaHeader, TreatmentStatus.ErrorAnalytical));
                                        Logger.Warn<Coda>(MyLog.AddValue("error_code", $"{((int)TreatmentStatus.ErrorAnalytical):1000}").AddValue("error_message", GetTreatmentStatus(Convert.ToInt16(TreatmentStatus.ErrorAnalytical), string.Empty)));
                                    }
                                    else
                                        Logger.Debug<Coda>(MyLog.AddValue("error_code", "").AddValue("error_message", ""));
                                    #endregion

                                    #region Save memo               
                                    // Saves the current alias again before switching to MEMO for
                                    // the second memo.
                                    audKeymemo = Global.DB.GetCurrentAlias();
                                    Global.DB.ActivateAlias("MEMO");
                                    if (Global.DB.RecordAdd("MEMO"))
                                    {
                                        // With CodaKeyExist this key ends with the second order;
                                        // otherwise it equals the first memo's key.
                                        Global.DB.PutFieldValue("KEYMEMO", ("CA" + Tools.ValYear(Global.SocParam.CurrentBookyearNum)) +
                                                                          journal.PadRight(6) +                                             /* Cards & Head & Line & Vouchers  */
                                                                          docNumber.PadRight(8) +                             /* Cards & Head & Line & Vouchers  */
                                                                          (CodaKeyExist ? counterLine : ""));
                                        Global.DB.PutBlobValue("MEMO", ConvertStringToRTF(ReturnCodeOperation(codaLine.Family + codaLine.Operation) /* Cards & Head & Line & Vouchers  */
                                                                                         + "\n\n" + (codaLine.IsVCS ? "------------\n\n" : string.Empty) +
                                                                                          ((!string.IsNullOrWhiteSpace(codaLine.CodaMessage.CompensationReference) ? codaLine.CodaMessage.CompensationReference + "\n" : string.Empty) +
                                                                                           (!string.IsNullOrWhiteSpace(codaLine.CodaMessage.Message) ? codaLine.CodaMessage.Message : string.Empty)) + "\n" +
                                                                                           (!codaLine.IsVCS ? (MsgT((int)CodaMsg.CustomerReference) + (!string.IsNullOrWhiteSpace(codaLine.CodaMessage.CustomerReference) ? codaLine.CodaMessage.CustomerReference : string.Empty) + "\nBIC:" + (!string.IsNullOrWhiteSpace(codaLine.CodaMessage.BIC) ? codaLine.CodaMessage.BIC : string.Empty) + "\n") : string.Empty) +
                                                                                          MsgT((int)CodaMsg.CompensationReference) + (!string.IsNullOrWhiteSpace(codaLine.CodaMessage.CompensationReference) ? codaLine.CodaMessage.CompensationReference : string.Empty) + "\n" +
                                                                                          MsgT((int)CodaMsg.Communication) + (codaLine.IsVCS && (codaLine.Comment.Replace("+", "").Replace("/", "").Trim().Length == 12) ? string.Format("{0:+++000/0000/00000+++}", Convert.ToInt64(codaLine.Comment.Replace("+", "").Replace("/", "").Trim())) : codaLine.CodaMessage.Communication) + "\n" +
                                                                                          "\n[->WBREFINTERNAL,REF=" + (!string.IsNullOrEmpty(codaLine.CodaThird.Customer) ? codaLine.CodaThird.Customer : codaLine.CodaThird.Supplier) + ",TYPE=" +
                                                                                          codaLine.Type + ",CPTBNK=" + (!string.IsNullOrEmpty(codaLine.CodaMessage.IBAN) ? codaLine.CodaMessage.IBAN.PadRight(34) : string.Empty) + (string.IsNullOrWhiteSpace(codaLine.ISOCountry) ? "EUR" : codaLine.ISOCountry) + "<-]"));
                                    }
                                    // Restores the alias saved just before this memo.
                                    Global.DB.ActivateAlias(audKeymemo);
                                    #endregion

                                    #region Calc total
                                    // Same opposite-direction rule as in the card branch: a gross
                                    // amount of 3.00 raises val998 by 3.00, and the currency total
                                    // rises by gscAmount.
                                    if (grossAmount.Value < 0)
                                    {
                                        val999 -= grossAmount.Value;
                                        val999Curr -= gscAmount.Value;
                                    }
                                    else
                                    {
                                        val998 += grossAmount.Value;
                                        val998Curr += gscAmount.Value;
                                    }
                                    #endregion

                                    // Set only when this branch reaches its end, which requires
                                    // that hStatus was not Error at the check above.
                                    Writting = true;
                                    // Called once per line, after the second memo.
                                    Global.DB.FlushAndUnlock();
                                    // The caller sees Treated through the ref parameter; an
                                    // existing Error is kept.
                                    if (hStatus != TreatmentStatus.Error)
                                    {
                                        hStatus = TreatmentStatus.Treated;
                                    }
                                }
                                #endregion
                                #endregion
                            }
                        }
                        #endregion
                    }
                }
            }
        }
        #endregion
    }
}
