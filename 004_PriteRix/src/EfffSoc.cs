/*
 * Imports a payroll accounting export, stored as XML, into the accounting database as journal
 * lines. ReadEfffSocFile turns one file into a header with entry lines, and asks
 * GetMappingIsGlobal whether per-worker details should replace each total. ImportEfffSoc_WBC then
 * gives each header a book year, period and document number. It writes one accounting line per
 * non-zero amount, with the account taken from GetMapping or, failing that, from the waiting
 * account, and then calls FinishImport to move the XML and PDF files and store the file name. The
 * mapping methods share the MEFFF alias on Global.DB and reactivate the caller's alias before they
 * return.
 */
using System;
using System.Linq;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Reflection;

using PriteRix;

using PriteRix.EfffSocObject;
using PriteRix.Classes;
using static PriteRix.Classes.Logger;
using PriteRix.CodaObject;

using WinBooksMO;

namespace PriteRix
{
    /// <summary>
    /// Holds the collaborators (Global, DBTools, Tools, WbksCon) and the current file path. Callers
    /// assign these, together with MyLog, before reading or importing a file.
    /// </summary>
    public class EfffSoc
    {
        /// <summary>
        /// Shared log record that most methods re-initialise and extend. As a field it can be
        /// passed by ref to the DBTools calls below, which a property could not be.
        /// </summary>
        public Log MyLog;
        /// <summary>
        /// Full path of the XML file being processed. The import uses it for the stored file name,
        /// for the duplicate check against EFFF_LASTFILE and for moving the XML and its PDF.
        /// </summary>
        public string PathFile = string.Empty;

        /// <summary>
        /// Connection object used only in CopyFilePdfProcessed, and only when the ParamWAP.Use
        /// parameter is "YES".
        /// </summary>
        private Connect wbksCon;
        public Connect WbksCon
        {
            get
            {
                return wbksCon;
            }
            set
            {
                wbksCon = value;
            }
        }

        private DBTools dbTools;
        public DBTools DBTools
        {
            get
            {
                return dbTools;
            }
            set
            {
                dbTools = value;
            }
        }

        private Global global;
        public Global Global
        {
            get
            {
                return global;
            }
            set
            {
                global = value;
            }
        }

        private Tools tools;
        public Tools Tools
        {
            get
            {
                return tools;
            }
            set
            {
                tools = value;
                // Assigning Tools also refreshes Language, so Tools must be set to a non-null
                // value. ImportEfffSoc_WBC replaces an empty Language with "F".
                Language = tools.GetLanguage();
            }
        }

        /// <summary>
        /// Filled only by the Tools setter or by the default applied at the start of the import.
        /// </summary>
        private string Language = string.Empty;

        /// <summary>
        /// Used for read XML file of EFFF.SOC
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public IList<EfffHeader> ReadEfffSocFile(string path)
        {
            // Re-initialises the shared MyLog for this read, so values logged by an earlier call
            // on the same instance start from this context.
            this.MyLog.InitLog(nameof(ReadEfffSocFile), MethodInfo.GetCurrentMethod().Name, this.Global.SocParam.SocShortName, this.Global.SocParam.ShortLabel(), this.Global.SocParam.CurrentBookyearNum.ToString());
            this.MyLog.AddValue("file_name", PathFile.Substring(path.LastIndexOf("\\") + 1));
            Logger.Info<Coda>(this.MyLog);

            // Created but not used by the parsing below.
            Log logCR = new Log();
            IList<EfffHeader> lstEfffs = new List<EfffHeader>();
            EfffHeader efffHeader = null;
            // Tells whether the entry currently being parsed has produced an amount that deserves
            // its own line. The "amount" elements set it. A "detailsWorkers" block clears it and
            // then hands it to each detail line. After each entry it is reset so it never leaks
            // into the next one.
            bool linkedAccountingEntries = false;
            // Don't use .Contains because its case senstitive (some file are .xml and others .XML)
            if (File.Exists(path) && Path.GetExtension(path).ToUpper() == ".XML")
            {
                // At most one header is produced per call. It is created only for an existing file
                // whose extension compares equal to ".XML" ignoring case; otherwise the returned
                // list is empty.
                efffHeader = new EfffHeader();

                // The whole file is read into memory and parsed in one go, so an XML syntax error
                // surfaces as an exception from LoadXml rather than as an empty result.
                string xmlText = File.ReadAllText(path);
                {
                    XmlDocument doc = new XmlDocument();
                    doc.LoadXml(xmlText);

                    XmlElement root = doc.DocumentElement;
                    XmlNodeList nl = null;
                    // The document number comes first from the root-level referenceNumber.
                    // Convert.ToInt32 throws if that text is not a whole number.
                    nl = root.SelectNodes("referenceNumber");
                    if (nl != null && nl.Count > 0)
                    {
                        efffHeader.DocNumber = Convert.ToInt32(nl[0].InnerText);
                    }
                    nl = root.SelectNodes("senderInformation/name");
                    // When the sender name contains this marker, DocNumber is set to -1. The first
                    // payrollJournalNumber met further down then replaces it. For example, a
                    // sender "UCM PAYROLL" with a first journal number of 42 gives a DocNumber of
                    // 42, whatever referenceNumber held.
                    if (nl != null && nl.Count > 0 && !string.IsNullOrWhiteSpace(nl[0].InnerText) && nl[0].InnerText.ToUpper().Contains("UCM"))
                    {
                        efffHeader.DocNumber = -1;
                    }
                    // Every employerDeclaration contributes to the same header. Later declarations
                    // therefore overwrite GenDate and append more lines to the same list.
                    nl = root.SelectNodes("employerDeclaration");
                    if (nl != null && nl.Count > 0)
                    {
                        foreach (XmlNode node in nl)
                        {
                            foreach (XmlNode nodeEmployer in node.ChildNodes)
                            {
                                switch (nodeEmployer.Name)
                                {
                                    case "startDayFiscalPayPeriod":
                                        // Only the exact "yyyy-MM-dd" shape is parsed: ten
                                        // characters with the first dash at index 4. For example,
                                        // "2023-03-01" becomes 1 March 2023. Any other shape
                                        // silently falls back to the current date.
                                        if (nodeEmployer.InnerText.Length == 10 && nodeEmployer.InnerText.IndexOf("-") == 4)
                                        {
                                            // Year, month and day are cut at fixed offsets 0, 5
                                            // and 8. Convert.ToInt16 or the DateTime constructor
                                            // throws if those digits are not a valid date.
                                            efffHeader.GenDate = new DateTime(Convert.ToInt16(nodeEmployer.InnerText.Substring(0, 4)), Convert.ToInt16(nodeEmployer.InnerText.Substring(5, 2)), Convert.ToInt16(nodeEmployer.InnerText.Substring(8, 2)));
                                        }
                                        else
                                        {
                                            efffHeader.GenDate = DateTime.Now;
                                        }
                                        break;
                                    case "accountingEntries":
                                        foreach (XmlNode nodeAccountingEntries in nodeEmployer.ChildNodes)
                                        {
                                            switch (nodeAccountingEntries.Name)
                                            {
                                                case "accountingEntry":
                                                    // One EfffLine per accountingEntry collects the
                                                    // date, the imputation type and the total amount.
                                                    // Details read later copy the date and type from it,
                                                    // so the XML order decides which values they see.
                                                    EfffLine efffLine = new EfffLine();
                                                    // Starts each entry with the flag cleared, so an
                                                    // entry without any amount element is dropped.
                                                    linkedAccountingEntries = false;
                                                    foreach (XmlNode nodeAccountingEntry in nodeAccountingEntries.ChildNodes)
                                                    {
                                                        switch (nodeAccountingEntry.Name)
                                                        {
                                                            case "payrollJournalNumber":
                                                                // The journal number is taken only while DocNumber
                                                                // is still -1. Once replaced, it is no longer -1, so
                                                                // later entries cannot change it again.
                                                                if (efffHeader.DocNumber == -1)
                                                                {
                                                                    efffHeader.DocNumber = Convert.ToInt32(nodeAccountingEntry.InnerText);
                                                                }
                                                                break;
                                                            case "entryDate":
                                                                // Uses the same fixed-position date parsing as
                                                                // startDayFiscalPayPeriod, with the same fallback to
                                                                // the current date.
                                                                if (nodeAccountingEntry.InnerText.Length == 10 && nodeAccountingEntry.InnerText.IndexOf("-") == 4)
                                                                {
                                                                    efffLine.EntryDate = new DateTime(Convert.ToInt16(nodeAccountingEntry.InnerText.Substring(0, 4)), Convert.ToInt16(nodeAccountingEntry.InnerText.Substring(5, 2)), Convert.ToInt16(nodeAccountingEntry.InnerText.Substring(8, 2)));
                                                                }
                                                                else
                                                                {
                                                                    efffLine.EntryDate = DateTime.Now;
                                                                }
                                                                break;
                                                            case "imputationType":
                                                                efffLine.ImputationType = nodeAccountingEntry.InnerText;
                                                                break;
                                                            case "amount":
                                                                // The amount text is converted by
                                                                // PayrollMO.GetAmount. The import later negates this
                                                                // value when it writes the line.
                                                                efffLine.Amount = new PayrollMO().GetAmount(nodeAccountingEntry.InnerText);
                                                                linkedAccountingEntries = true;
                                                                break;
                                                            case "detailsWorkers":
                                                                // When the imputation type is global, or has no
                                                                // mapping row at all, the worker details are
                                                                // ignored. The flag set by the total amount then
                                                                // stays true, so the entry is kept as a single line.
                                                                if (GetMappingIsGlobal(efffLine.ImputationType))
                                                                {
                                                                    break;
                                                                }

                                                                // Reset
                                                                linkedAccountingEntries = false;
                                                                // For a non-global type the total is cleared first,
                                                                // and each detailsWorker becomes its own line
                                                                // instead. For example, a total of 300 with details
                                                                // of 100 and 200 yields two lines, 100 and 200, and
                                                                // no line for 300. This holds when the total's
                                                                // amount element comes before the details; an amount
                                                                // that follows them sets the flag again and adds the
                                                                // total as well.
                                                                foreach (XmlNode nodeDetailsWorkers in nodeAccountingEntry.ChildNodes)
                                                                {
                                                                    // Each child of detailsWorkers gets a fresh line
                                                                    // that inherits the date, the type and Parent_Id
                                                                    // from the entry. Only children named detailsWorker
                                                                    // can fill it.
                                                                    EfffLine efffLineDetails = new EfffLine()
                                                                    {
                                                                        EntryDate = efffLine.EntryDate,
                                                                        ImputationType = efffLine.ImputationType,
                                                                        Parent_Id = efffLine.Parent_Id
                                                                    };
                                                                    switch (nodeDetailsWorkers.Name)
                                                                    {
                                                                        case "detailsWorker":
                                                                            {
                                                                                foreach (XmlNode nodeDetailsWorker in nodeDetailsWorkers.ChildNodes)
                                                                                {
                                                                                    switch (nodeDetailsWorker.Name)
                                                                                    {
                                                                                        case "INSS":
                                                                                            efffLineDetails.Inss = nodeDetailsWorker.InnerText;
                                                                                            break;
                                                                                        case "amount":
                                                                                            efffLineDetails.Amount = new PayrollMO().GetAmount(nodeDetailsWorker.InnerText);
                                                                                            linkedAccountingEntries = true;
                                                                                            break;
                                                                                        case "workerName":
                                                                                            efffLineDetails.WorkerName = nodeDetailsWorker.InnerText;
                                                                                            break;
                                                                                        case "workerFirstName":
                                                                                            efffLineDetails.WorkerFirstName = nodeDetailsWorker.InnerText;
                                                                                            break;
                                                                                        case "payrollSection":
                                                                                            efffLineDetails.payrollSection = nodeDetailsWorker.InnerText;
                                                                                            break;
                                                                                        case "payrollSectionLabel":
                                                                                            efffLineDetails.PayrollSectionLabel = nodeDetailsWorker.InnerText;
                                                                                            break;
                                                                                        default:
                                                                                            break;
                                                                                    }
                                                                                }
                                                                            }
                                                                            break;
                                                                        default:
                                                                            break;
                                                                    }
                                                                    // A detail line is kept only if it carried an
                                                                    // amount. Children other than detailsWorker never
                                                                    // set the flag, so they are discarded.
                                                                    if (linkedAccountingEntries)
                                                                    {
                                                                        efffHeader.EfffLines.Add(efffLineDetails);
                                                                    }

                                                                    // Cleared after every detail, so one worker's amount
                                                                    // cannot cause the next worker to be kept, nor the
                                                                    // parent entry.
                                                                    linkedAccountingEntries = false;
                                                                }
                                                                break;
                                                            default:
                                                                break;
                                                        }
                                                    }
                                                    // The entry's own line is added only when its flag
                                                    // is still true at this point, that is, when its
                                                    // amount was not superseded by worker details.
                                                    if (linkedAccountingEntries)
                                                    {
                                                        efffHeader.EfffLines.Add(efffLine);
                                                    }

                                                    linkedAccountingEntries = false;
                                                    break;
                                                default:
                                                    break;
                                            }
                                        }
                                        break;
                                    default:
                                        break;
                                }
                            }
                        }
                    }

                    // The header is added even when no entry produced a line. The import then
                    // handles it with an empty EfffLines list.
                    lstEfffs.Add(efffHeader);
                }
            }

            // Empty list for a missing or non-XML file, otherwise one header.
            return lstEfffs;
        }

        /// <summary>
        /// Used for import of EFFF.SOC in WinBooks
        /// </summary>
        /// <param name="listEfff"></param>
        /// <returns></returns>
        public IList<EfffHeaderStatus> ImportEfffSoc_WBC(IList<EfffHeader> listEfff)
        {
            // The log is tagged with the name "ImportEfffSoc" instead of the method name used in
            // the read.
            this.MyLog.InitLog("ImportEfffSoc", MethodInfo.GetCurrentMethod().Name, this.Global.SocParam.SocShortName, this.Global.SocParam.ShortLabel(), this.Global.SocParam.CurrentBookyearNum.ToString());
            this.MyLog.AddValue("file_name", PathFile.Substring(PathFile.LastIndexOf("\\") + 1));
            Logger.Info<Coda>(this.MyLog);

            Log logCR;
            TreatmentStatus lineStatus = TreatmentStatus.ToTreat;
            TreatmentStatus headerStatus = TreatmentStatus.Treated;

            // Returns null, not an empty list, when there is nothing to import. Callers must
            // handle both null and the status list.
            if (listEfff == null || listEfff.Count <= 0)
            {
                return null;
            }
            // Falls back to "F" when the Tools setter gave no language.
            if (string.IsNullOrEmpty(Language))
            {
                Language = "F";
            }

            long lineNumber = 0;
            string imputType = string.Empty;
            string glAccount = string.Empty;
            string anaRef = string.Empty;
            string glCurrency = string.Empty;
            // These values are read once for the whole run. The analytical type, the payroll
            // journal (the first journal matching GetPayrollJournal's query) and the waiting
            // account are shared by every header in listEfff.
            string anaType = this.Global.SocParam.GetParamValue("EFFF_ANATYPE").Trim();
            string payrollJournal = GetPayrollJournal();
            string waitingAccount = GetWaitingAccount();
            // Analytical position counter, advanced by Tools.GetNextDocOrder for each written
            // line. It is not reset between headers.
            string anaPos = "000";
            decimal montant = decimal.Zero;
            IList<EfffHeaderStatus> lstEfffHeaderStatus = new List<EfffHeaderStatus>();
            foreach (EfffHeader efffHeader in listEfff)
            {
                // logCR refers to the run's MyLog, so the error_code and error_message values
                // added below accumulate on that shared log.
                logCR = MyLog;

                // Statuses are reset for each header. A header stays Treated unless a period
                // problem, an ACT write failure or an analytical failure changes it.
                lineStatus = TreatmentStatus.ToTreat;
                headerStatus = TreatmentStatus.Treated;

                string errorStatus = null;

                // Keep the filename without path
                efffHeader.FileName = Path.GetFileName(PathFile);

                // Check the last import on the file
                if (this.Global.SocParam.GetParamValue("EFFF_LASTFILE") == efffHeader.FileName)
                {
                    // A file whose name matches EFFF_LASTFILE is reported as AlreadyTreated. The
                    // break then ends the loop, so no later header is processed either.
                    lstEfffHeaderStatus.Add(new EfffHeaderStatus(efffHeader, TreatmentStatus.AlreadyTreated));
                    break;
                }

                // Without a waiting account, lines whose type has no mapping would have no account
                // to post to. The import stops at this header with ErrorWaitingAccount.
                if (string.IsNullOrWhiteSpace(waitingAccount))
                {
                    // No account for error management
                    // Need to stop the import of the file
                    lstEfffHeaderStatus.Add(new EfffHeaderStatus(efffHeader, TreatmentStatus.ErrorWaitingAccount));
                    break;
                }

                // The period is derived only when the header has none, and only from the first
                // line's date. Lines with other dates are posted in that same period.
                if (string.IsNullOrWhiteSpace(efffHeader.BookPeriod))
                {
                    if (efffHeader.EfffLines.Count > 0)
                    {
                        // Years up to 2000 are treated as an invalid date and give ErrorPeriod. A
                        // header with no lines skips this check and stays ToTreat.
                        if (efffHeader.EfffLines[0].EntryDate.Year > 2000)
                        {
                            // GetBookPeriod fills BookPeriod and Bookyear through ref. On failure
                            // it also sets lineStatus, and errorStatus to a book-year label where
                            // one is known.
                            GetBookPeriod(efffHeader.EfffLines[0].EntryDate.Year, efffHeader.EfffLines[0].EntryDate.Month, ref efffHeader.BookPeriod, ref efffHeader.Bookyear, ref lineStatus, ref errorStatus);
                        }
                        else
                        {
                            lineStatus = TreatmentStatus.ErrorPeriod;
                        }
                    }

                    // Any period or archive error is recorded on this header and ends the loop for
                    // all remaining headers.
                    if (lineStatus != TreatmentStatus.ToTreat)
                    {
                        headerStatus = lineStatus;
                        lstEfffHeaderStatus.Add(new EfffHeaderStatus(efffHeader, lineStatus, errorStatus));
                        break;
                    }
                }

                efffHeader.Journal = payrollJournal;
                if (efffHeader.EfffLines.Count > 0)
                {
                    // A missing document number (below 1, including the -1 left by the sender
                    // marker) is taken from the journal's last number in that book year and
                    // period, plus one.
                    if (efffHeader.DocNumber < 1)
                    {
                        long lastnumber = GetLastDocnumber(payrollJournal, efffHeader.Bookyear, efffHeader.BookPeriod);
                        if (lastnumber != 0)
                        {
                            // For example, a last document 23000041 gives 23000042.
                            efffHeader.DocNumber = ++lastnumber;
                        }
                        else
                        {
                            // With no document in the period yet, the number is the two-digit
                            // entry year followed by 000001. For example, 2023 gives 23000001.
                            efffHeader.DocNumber = Convert.ToInt32(efffHeader.EfffLines[0].EntryDate.Year.ToString().Substring(2, 2) + "000001");
                        }
                    }
                    else
                    {
                        // A number from the file is widened to six digits and prefixed with the
                        // two-digit year. For example, 42 in 2023 gives "23" + "000042", which is
                        // 23000042. Convert.ToInt32 overflows if the file's number has more than
                        // seven digits after the year prefix is added.
                        efffHeader.DocNumber = Convert.ToInt32(efffHeader.EfffLines[0].EntryDate.Year.ToString().Substring(2, 2) + efffHeader.DocNumber.ToString("000000"));
                    }
                }
                for (int cptLine = 0; cptLine < efffHeader.EfffLines.Count; cptLine++)
                {
                    lineNumber += 1000;
                    // The amount is negated for posting, and a missing amount counts as zero. For
                    // example, 150.00 becomes -150.00 and is passed as the amount to AddRecordACT.
                    montant = -(efffHeader.EfffLines[cptLine].Amount.HasValue ? efffHeader.EfffLines[cptLine].Amount.Value : 0);

                    // Zero amounts write nothing, consume no analytical position and leave
                    // lineStatus as it was.
                    if (montant != decimal.Zero)
                    {
                        anaPos = Tools.GetNextDocOrder(anaPos);
                        imputType = efffHeader.EfffLines[cptLine].ImputationType;

                        glAccount = string.Empty;
                        anaRef = string.Empty;
                        // The account and analytical reference are cleared first, because
                        // GetMapping only assigns them when it finds rows. The INSS lets
                        // worker-level mapping rows override the type-level row.
                        GetMapping(efffHeader.EfffLines[cptLine].ImputationType, efffHeader.EfffLines[cptLine].Inss, ref glAccount, ref anaRef);
                        if (string.IsNullOrWhiteSpace(glAccount))
                        {
                            // If no mapping entries found
                            glAccount = GetWaitingAccount();
                        }

                        // The line comment records the original imputation type behind the account
                        // used, e.g. "S_GL=" followed by the type.
                        string glComment = "S_GL=" + efffHeader.EfffLines[cptLine].ImputationType.ToString();

                        // PerDate returns the period start dates as one string of 8-character
                        // DDMMYYYY blocks. Period "03" selects the block at offset 24; in a book
                        // year whose first period is January 2023, that block would be "01032023".
                        string PerYYYYMMDD = Global.SocParam.PerDate(Tools.YearVal(efffHeader.Bookyear)).Substring(Convert.ToInt16(efffHeader.BookPeriod) * 8, 8);

                        // Characters 2–3 give the month and 4–7 the year. The day is forced to 1,
                        // so "01032023" becomes 1 March 2023.
                        DateTime DayMonth = new DateTime(Convert.ToInt16(PerYYYYMMDD.Substring(4, 4)), Convert.ToInt16(PerYYYYMMDD.Substring(2, 2)), 1);
                        DayMonth = DayMonth.AddMonths(+1);
                        // Adding a month and subtracting a day gives the period's last day: 1
                        // March 2023 becomes 1 April, then 31 March 2023. Both dates passed to
                        // AddRecordACT use it, whatever the entry dates were.
                        var lineDate = DayMonth.AddDays(-1);

                        // The line is written in the payroll journal under the header's document
                        // number and the current analytical position, with the resolved account
                        // and the negated amount. A false return marks the line ErrorACT.
                        if (!this.DBTools.AddRecordACT("3", payrollJournal, "5", efffHeader.DocNumber.ToString(), anaPos, "MAIN", glAccount, string.Empty
                            , efffHeader.Bookyear, efffHeader.BookPeriod, lineDate, lineDate, null, imputType, glComment, decimal.Zero, montant, decimal.Zero
                            , string.Empty, 0, string.Empty, 0, 0, string.Empty, 0, string.Empty, null, false, false, ref this.MyLog, true, string.Empty))
                        {
                            // lineStatus keeps ErrorACT until a later line succeeds. The check
                            // after the write copies it into headerStatus right away, so the
                            // header ends as ErrorACT.
                            lineStatus = TreatmentStatus.ErrorACT;
                            Logger.Error<EfffSoc>(logCR.AddValue("error_code", string.Format("{0:1000}", Convert.ToInt16(TreatmentStatus.ErrorACT))).AddValue("error_message", new PayrollMO().GetTreatmentStatus(Convert.ToInt16(TreatmentStatus.ErrorACT))));
                        }
                        else
                        {
                            // On success an analytical split is attempted before the status is set
                            // to Treated.
                            Logger.Debug<EfffSoc>(logCR.AddValue("error_code", string.Empty).AddValue("error_message", string.Empty));
                            // The analytical split is written only when the mapping gave an
                            // analytical reference. A failure marks the header with the
                            // ErrorAnalytical status.
                            if (lineStatus != TreatmentStatus.Error && !string.IsNullOrWhiteSpace(anaRef))
                            {
                                // Rebinds logCR to the shared log before adding the analytical
                                // action, so the values from the ACT write stay on the same log.
                                logCR = this.MyLog;
                                logCR.AddValue("action", string.Format("Add analytical data of the header {0} - {1}", payrollJournal, efffHeader.DocNumber));
                                if (!this.DBTools.WriteAnalytical(anaPos, "5", payrollJournal, efffHeader.DocNumber.ToString(), glAccount, montant, efffHeader.Bookyear, efffHeader.BookPeriod, imputType, ref this.MyLog, 1, anaType, anaRef))
                                {
                                    headerStatus = TreatmentStatus.ErrorAnalytical;
                                    Logger.Warn<EfffSoc>(logCR.AddValue("error_code", string.Format("{0:1000}", Convert.ToInt16(TreatmentStatus.ErrorAnalytical))).AddValue("error_message", new PayrollMO().GetTreatmentStatus(Convert.ToInt16(TreatmentStatus.ErrorAnalytical))));
                                }
                                else
                                {
                                    Logger.Debug<EfffSoc>(logCR.AddValue("error_code", string.Empty).AddValue("error_message", string.Empty));
                                }
                            }

                            // Flushes and unlocks after every successful line, so each line is
                            // committed before the next one is written.
                            Global.DB.FlushAndUnlock();
                            // An analytical failure does not undo this: the line still counts as
                            // Treated, while headerStatus already holds ErrorAnalytical.
                            lineStatus = TreatmentStatus.Treated;
                        }
                    }

                    // Zero-amount lines are skipped here, so they do not change the header
                    // status.
                    if (montant != decimal.Zero && lineStatus != TreatmentStatus.Treated)
                    {
                        // Different status is an anomaly
                        headerStatus = lineStatus;
                    }
                }

                // Each header processed to the end gets exactly one status here. Errors that
                // stopped the loop earlier already added their status.
                lstEfffHeaderStatus.Add(new EfffHeaderStatus(efffHeader, headerStatus));
            }

            // Post Import
            if (lstEfffHeaderStatus != null && lstEfffHeaderStatus.Count > 0)
            {
                // Of the differents files of Payroll
                IList<EfffHeaderStatus> lstEfffHeaderStatusProcessed = new List<EfffHeaderStatus>();
                // The copy routines can append extra ErrorMoveFile or ErrorConnect statuses to the
                // processed list. Those land after the status that caused them and are not
                // iterated here, because this loop walks the original list.
                foreach (EfffHeaderStatus efffHeaderStatus in lstEfffHeaderStatus)
                {
                    lstEfffHeaderStatusProcessed.Add(efffHeaderStatus);

                    // The list is passed by ref so FinishImport and the copy routines can append
                    // to the same list object.
                    FinishImport(efffHeaderStatus, payrollJournal, ref lstEfffHeaderStatusProcessed);
                }

                // The result can hold more entries than there were headers: each original status,
                // followed by any file or connection errors it produced.
                lstEfffHeaderStatus = lstEfffHeaderStatusProcessed;
            }

            return lstEfffHeaderStatus;
        }

        /// <summary>
        /// Post-processing for one header status. Only the statuses listed, success, AlreadyTreated
        /// and some non-blocking errors, lead to moving files and recording the file name.
        /// ErrorACT, ErrorPeriod, ErrorArchive and ErrorWaitingAccount leave the XML where it is
        /// and EFFF_LASTFILE unchanged, so the file can be imported again.
        /// </summary>
        private void FinishImport(EfffHeaderStatus EfffHeaderStatus, string jnl, ref IList<EfffHeaderStatus> lstEfffHeaderStatus)
        {
            /*************************************************/
            /* Import in WinBooks is a success or file is already treated */
            /*************************************************/
            if (EfffHeaderStatus.Status == TreatmentStatus.ErrorAnalytical
                    || EfffHeaderStatus.Status == TreatmentStatus.Treated
                    || EfffHeaderStatus.Status == TreatmentStatus.ErrorBalanceJournal
                    || EfffHeaderStatus.Status == TreatmentStatus.ErrorConnect
                    || EfffHeaderStatus.Status == TreatmentStatus.ErrorMoveFile
                    || EfffHeaderStatus.Status == TreatmentStatus.ErrorEmpty
                    || EfffHeaderStatus.Status == TreatmentStatus.AlreadyTreated)
            {
                // The XML is moved only when the MOVE item of the PAYROLMO parameter is "1" and
                // the file still exists. An earlier move in the same run makes the second check
                // fail.
                if (tools.GetItemValueInList(Global.SocParam.GetParamValue("PAYROLMO"), "MOVE") == "1" && File.Exists(PathFile))
                {
                    CopyFileProcessed(PathFile, jnl, EfffHeaderStatus.EfffHeader, ref lstEfffHeaderStatus);
                }

                // The PDF step runs whatever the MOVE setting. It also contains the optional call
                // to the connection service.
                CopyFilePdfProcessed(PathFile, jnl, EfffHeaderStatus.EfffHeader, ref lstEfffHeaderStatus);

                // Recording the file name here is what makes the duplicate check in
                // ImportEfffSoc_WBC report AlreadyTreated on a later run of the same file.
                Global.SocParam.SaveParamNewSoc("EFFF_LASTFILE", EfffHeaderStatus.EfffHeader.FileName, true);
            }
        }

        /// <summary>
        /// Get the last document number
        /// </summary>
        /// <param name="jnl"></param>
        /// <returns></returns>
        private long GetLastDocnumber(string jnl, string bkj, string period)
        {
            // The minimum and maximum keys are the same, so the query selects exactly the
            // documents of one journal (passed through UnTrim with width 6), one book year and one
            // period.
            string MinKey = tools.UnTrim(jnl, 6) + bkj + period;
            string MaxKey = tools.UnTrim(jnl, 6) + bkj + period;

            // The temporary BROWSE_TMP query on ACT is added and activated but not removed here.
            Global.DB.AddQuery("ACT", "BROWSE_TMP", "JNLFINOD", "", 0, MinKey, MaxKey, "NO COMMENT");
            Global.DB.ActivateQuery("BROWSE_TMP");

            if (Global.DB.SelectionReccount() != 0)
            {
                // The last record in JNLFINOD order is taken as the highest document number of
                // that range.
                Global.DB.MoveBottom();

                // For example, when the last document is 23000041, this returns 23000041 and the
                // caller uses 23000042.
                return Convert.ToInt32(Global.DB.GetFieldValue("ACT->DOCNUMBER"));
            }
            else
            {
                // Zero means no document yet, and the caller then builds the year-based first
                // number.
                return 0;
            }
        }

        /// <summary>
        /// Resolves an imputation type to an account and an analytical reference from the company's
        /// MEFFFSOC mapping file. The lookup has two levels: a type row (line type "0") and an
        /// optional worker row (line type "1"). It returns false when the file is missing, when no
        /// type row is found, or when a worker lookup was attempted and failed. glDestination and
        /// anaRef keep whatever the type row gave.
        /// </summary>
        public bool GetMapping(string imputType, string inss, ref string glDestination, ref string anaRef)
        {
            // The active alias is saved so it can be reactivated at the end. Callers may have
            // their own alias active.
            string previousAlias = Global.DB.GetCurrentAlias();
            bool trouve = false;

            // Without the mapping file nothing is changed and false is returned. The import then
            // falls back to the waiting account.
            if (!File.Exists(Global.SocParam.PathName.ToString() + @"\" + this.Global.SocParam.SocShortName.ToString() + @"_MEFFFSOC.DBF"))
                return trouve;

            // Opens the file in shared mode under the MEFFF alias only if that alias is not
            // already open. An alias opened earlier is reused as is.
            if (!Global.DB.IsAlias("MEFFF"))
            {
                Global.DB.FileOpenExternal("MEFFF", Global.SocParam.PathName.ToString() + @"\" + this.Global.SocParam.SocShortName.ToString() + @"_MEFFFSOC.DBF", "SHARED", null);
            }

            // Defaults to global, so a type without a type row never goes on to the worker-level
            // lookup.
            bool bValue = true;
            Global.DB.ActivateAlias("MEFFF");
            Global.DB.AddQuery("MEFFF", "SEEKTYPE", "TYPE", "", 0, "X", "X", "NO COMMENT");
            Global.DB.ActivateQuery("SEEKTYPE");
            Global.DB.MoveTop();
            // The seek key matches the TYPE index expression 'X' + LINETYPE + TYPE built in
            // CreateMapping. It is "X", then line type "0", then the type passed through UnTrim
            // with width 40, the 40 characters that the space(41) blank key implies after the
            // one-character LINETYPE.
            if (Global.DB.SeekKey("X0" + tools.UnTrim(imputType, 40), false, ""))
            {
                // The type row supplies the default account and analytical reference, plus the
                // GLOBAL flag that decides whether worker rows are consulted.
                bValue = Convert.ToBoolean(Global.DB.GetFieldValue("MEFFF->GLOBAL"));
                glDestination = Global.DB.GetFieldValue("MEFFF->DEST").ToString();
                anaRef = Global.DB.GetFieldValue("MEFFF->ANA").ToString();
                trouve = true;
            }

            // The worker level is used only when the SPLIT item of PAYROLMO is "1", an INSS is
            // given and the type row exists with GLOBAL false.
            if (tools.GetItemValueInList(Global.SocParam.GetParamValue("PAYROLMO"), ParametersSoc.SPLIT.ToString()) == "1" && !string.IsNullOrWhiteSpace(inss) && !bValue)
            {
                Global.DB.ActivateAlias("MEFFF");
                Global.DB.AddQuery("MEFFF", "SEEKTYPE", "DETAIL", "", 0, "X", "X", "NO COMMENT");
                Global.DB.ActivateQuery("SEEKTYPE");
                Global.DB.MoveTop();
                // The key matches the DETAIL index 'X' + LINETYPE + TYPE + INSS: "X1", then 40
                // characters of type, then 12 of INSS, the 53 characters of its space(53) blank
                // key.
                if (Global.DB.SeekKey("X1" + tools.UnTrim(imputType, 40) + tools.UnTrim(inss, 12), false, ""))
                {
                    // A worker row overrides only the fields it fills. A blank DEST or ANA keeps
                    // the type row's value.
                    if (!string.IsNullOrWhiteSpace(Global.DB.GetFieldValue("MEFFF->DEST").ToString()))
                    {
                        glDestination = Global.DB.GetFieldValue("MEFFF->DEST").ToString();
                    }
                    if (!string.IsNullOrWhiteSpace(Global.DB.GetFieldValue("MEFFF->ANA").ToString()))
                    {
                        anaRef = Global.DB.GetFieldValue("MEFFF->ANA").ToString();
                    }
                }
                else
                {
                    // A missing worker row leaves the type row's values in place but reports
                    // false.
                    trouve = false;
                }
            }

            // Reactivates the caller's alias. Queries added on MEFFF are left defined.
            Global.DB.ActivateAlias(previousAlias);
            return trouve;
        }

        /// <summary>
        /// Trimmed account from the EFFF_WAITIMPUT parameter. It receives lines whose type has no
        /// mapping account, and an empty value stops the import.
        /// </summary>
        public string GetWaitingAccount()
        {
            return Global.SocParam.GetParamValue("EFFF_WAITIMPUT").Trim();
        }

        /// <summary>
        /// Find the book year and the period of a month
        /// </summary>
        /// <param name="relatedYear"></param>
        /// <param name="relatedMonth"></param>
        /// <returns></returns>
        private bool GetBookPeriod(int relatedYear, int relatedMonth, ref string period, ref string bookyear, ref TreatmentStatus efffStatus, ref string errorStatus)
        {
            // First day of the month in DDMMYYYY, the format of the PerDate blocks. For example,
            // March 2023 gives "01032023".
            string firstDay = "01" + string.Format("{0:00}", relatedMonth) + string.Format("{0:0000}", relatedYear);
            string periodDate;
            bool periodFound;

            // For monthly book years the month start must appear in PerDate. Otherwise the month
            // is converted to a period and back, and the period counts as found when that gives a
            // non-empty date.
            if (Global.SocParam.IsMonthly(0))
            {
                periodDate = firstDay;
                periodFound = Global.SocParam.PerDate().IndexOf(firstDay) >= 0;
            }
            else
            {
                periodDate = Tools.PerToDate(Tools.DateToPer(new DateTime(relatedYear, relatedMonth, 1)), false);
                periodFound = periodDate != string.Empty;
            }

            // When the month is outside the current periods, the method only works out which error
            // to report. It always returns false, and the period is never set.
            if (!periodFound)
            {
                string dateWithSlashes = "01/" + string.Format("{0:00}", relatedMonth) + "/" + string.Format("{0:0000}", relatedYear);
                // The book year is looked up with a "01/MM/YYYY" date, e.g. "01/03/2023".
                bookyear = Global.SocParam.FindBookYearFromDate(dateWithSlashes);
                if (string.IsNullOrWhiteSpace(bookyear))
                {
                    efffStatus = TreatmentStatus.ErrorPeriod;
                    // No book year covers the date. errorStatus receives that empty or blank
                    // value.
                    errorStatus = bookyear;
                    return false;
                }
                // A month in an archived book year is reported as ErrorArchive instead of
                // ErrorPeriod.
                if (Global.SocParam.IsBookYearArchive(Tools.YearVal(bookyear)))
                {
                    efffStatus = TreatmentStatus.ErrorArchive;
                    return false;
                }
                // A month in another open book year gives ErrorPeriod, with that book year's short
                // label in errorStatus.
                errorStatus = Global.SocParam.ShortLabel(Tools.YearVal(bookyear));
                efffStatus = TreatmentStatus.ErrorPeriod;
                return false;
            }

            // Only the current book year gets this far, so a successful header is always posted in
            // the current book year.
            bookyear = Tools.ValYear(Global.SocParam.CurrentBookyearNum);
            string allPeriods = Global.SocParam.PerDate();
            // The first and last 8-character blocks of PerDate are dropped before searching; the
            // match index, plus 8, is divided by 8. For example, a match at index 16 in the
            // shortened string gives (16 + 8) / 8 = 3, that is "03". If the date is found only in
            // a dropped block, IndexOf returns -1 and the result is (−1 + 8) / 8 = 0, that is
            // "00".
            period = string.Format("{0:00}", (allPeriods.Substring(8, allPeriods.Length - 16).IndexOf(periodDate) + 8) / 8);
            return true;
        }

        /// <summary>
        /// Get the payroll journal
        /// </summary>
        /// <returns></returns>
        private string GetPayrollJournal()
        {
            // Re-initialises the shared MyLog, and the ImportEfffSoc_WBC call that uses this
            // method does so before calling it.
            this.MyLog.InitLog("ImportEfffSoc", MethodInfo.GetCurrentMethod().Name, this.Global.SocParam.SocShortName, this.Global.SocParam.ShortLabel(), this.Global.SocParam.CurrentBookyearNum.ToString());
            this.MyLog.AddValue("file_name", PathFile.Substring(PathFile.LastIndexOf("\\") + 1));

            string dbkId = string.Empty;
            // The journal is the first DBK record, by ID order, whose ID key equals "5" and which
            // satisfies the DBKTYPE2 filter shown.
            Global.DB.AddQuery("DBK", "FNDBKPNUM", "ID", "DBKTYPE2='8'", 0, "5", "5", "NO COMMENT");
            Global.DB.ActivateQuery("FNDBKPNUM");
            Global.DB.MoveTop();
            // An empty string comes back when no journal matches. The import then writes lines
            // with an empty journal code.
            if (Global.DB.SelectionReccount() > 0)
            {
                dbkId = Global.DB.GetFieldValue("DBKID").ToString();
            }
            // The query is removed, so the database cursor is free for the next lookup.
            Global.DB.RemoveQuery("FNDBKPNUM");

            Logger.Info<Coda>(this.MyLog.AddValue("DbkId", dbkId));
            return dbkId;
        }

        /// <summary>
        /// Add or update the worker details of a prestation code in the mapping
        /// </summary>
        /// <param name="imputType"></param>
        /// <param name="inss"></param>
        /// <param name="workerName"></param>
        /// <param name="workerFirstName"></param>
        public void UpdateMappingDetailByFile(string imputType, string inss, string workerName, string workerFirstName)
        {
            // Records a worker (INSS, name, first name) under an imputation type in the mapping
            // file. It updates the names of an existing worker row or adds a new one. The type row
            // itself is never created here.
            string previousAlias = Global.DB.GetCurrentAlias();
            bool bValue = true;

            // A missing mapping file is first built by CreateMapping. The method stops only if
            // that fails.
            if (!File.Exists(Global.SocParam.PathName + @"\" + Global.SocParam.SocShortName.Trim() + @"_MEFFFSOC.DBF") && !CreateMapping())
                return;

            if (!Global.DB.IsAlias("MEFFF"))
            {
                Global.DB.FileOpenExternal("MEFFF", Global.SocParam.PathName.Trim() + @"\" + Global.SocParam.SocShortName.Trim() + @"_MEFFFSOC.DBF", "SHARED", null);
            }
            Global.DB.ActivateAlias("MEFFF");
            Global.DB.AddQuery("MEFFF", "SEEKTYPE", "TYPE", "", 0, "X", "X", "NO COMMENT");
            Global.DB.ActivateQuery("SEEKTYPE");
            Global.DB.MoveTop();
            // The type row is found with the same "X0" + 40-character key as in GetMapping. A
            // missing type row leaves bValue true, so no worker row is written.
            if (Global.DB.SeekKey("X0" + tools.UnTrim(imputType, 40), false, ""))
            {
                bValue = Convert.ToBoolean(Global.DB.GetFieldValue("MEFFF->GLOBAL"));
            }

            // Worker rows are written only when the SPLIT item of PAYROLMO is not "1" and the type
            // exists with GLOBAL false.
            if (tools.GetItemValueInList(Global.SocParam.GetParamValue("PAYROLMO"), "SPLIT") != "1" && !bValue)
            {
                Global.DB.ActivateAlias("MEFFF");
                Global.DB.AddQuery("MEFFF", "SEEKTYPE", "DETAIL", "", 0, "X", "X", "NO COMMENT");
                Global.DB.ActivateQuery("SEEKTYPE");
                Global.DB.MoveTop();
                // An existing worker row, with the same "X1" + type + INSS key as GetMapping, only
                // has its names refreshed, so the account and analytical values set there are
                // kept.
                if (Global.DB.SeekKey("X1" + tools.UnTrim(imputType, 40) + tools.UnTrim(inss, 12), false, ""))
                {
                    Global.DB.PutFieldValue("MEFFF->WORKERN", workerName.Trim());
                    Global.DB.PutFieldValue("MEFFF->WORKERFN", workerFirstName.Trim());
                }
                else if (Global.DB.RecordAdd("MEFFF"))
                {
                    // A new worker row gets line type "1" and GLOBAL false, so the DETAIL key will
                    // find it on the next lookup. DEST and ANA stay empty until filled elsewhere.
                    Global.DB.PutFieldValue("MEFFF->LINETYPE", "1");
                    Global.DB.PutFieldValue("MEFFF->TYPE", imputType.Trim());
                    Global.DB.PutFieldValue("MEFFF->GLOBAL", false);
                    Global.DB.PutFieldValue("MEFFF->INSS", inss.Trim());
                    Global.DB.PutFieldValue("MEFFF->WORKERN", workerName.Trim());
                    Global.DB.PutFieldValue("MEFFF->WORKERFN", workerFirstName.Trim());
                }
                // Commits the changes to MEFFF before the caller's alias is reactivated.
                Global.DB.FlushAndUnlock("MEFFF");
            }

            Global.DB.ActivateAlias(previousAlias);
        }

        /// <summary>
        /// Create the mapping file and its indexes
        /// </summary>
        /// <returns></returns>
        public bool CreateMapping()
        {
            // Builds the company's mapping file from the EFFFSOC.ORG template and creates its five
            // indexes. It returns false only when the temporary folder is missing; otherwise it
            // returns true, even if opening the file failed.
            if (!Directory.Exists(tools.GetWinbooksTemporaryPath()))
            {
                return false;
            }

            string previousAlias = Global.DB.GetCurrentAlias();
            // Any open MEFFF work area is closed, because the file has to be opened exclusively
            // to build indexes.
            if (Global.DB.sx_Select(Global.DB.sx_WorkArea("MEFFF")) != 0)
            {
                // Any open MEFFF work area is closed, because the file has to be opened
                // exclusively to build indexes.
                Global.DB.CloseAlias(Global.DB.GetCurrentAlias());
            }

            string sourceFile = Path.Combine(tools.GetOrgPath(), "EFFFSOC.ORG");
            // An existing mapping file is kept. The template is copied only when there is no
            // mapping file yet and the template exists.
            if (File.Exists(sourceFile) && !File.Exists(Global.SocParam.PathName.Trim() + @"\" + Global.SocParam.SocShortName.Trim() + @"_MEFFFSOC.DBF"))
            {
                File.Copy(sourceFile, Global.SocParam.PathName.Trim() + @"\" + Global.SocParam.SocShortName.Trim() + @"_MEFFFSOC.DBF");
            }

            // The .dbf name differs from the .DBF checked elsewhere only in case, which the
            // Windows file system ignores.
            string dbfFile = Global.SocParam.PathName.Trim() + @"\" + Global.SocParam.SocShortName.Trim() + @"_MEFFFSOC.dbf";
            string cdxFile = Global.SocParam.PathName.Trim() + @"\" + Global.SocParam.SocShortName.Trim() + @"_MEFFFSOC.cdx";
            if (Directory.Exists(cdxFile))
            {
                Directory.Delete(cdxFile);
            }

            // Indexes are built only if the exclusive open succeeds. Otherwise the method goes
            // straight to closing and still returns true.
            if (Global.DB.FileOpenExternal("MEFFF", dbfFile, "EXCLUSIVE", null))
            {
                // Every index maps a deleted record to "X" followed by blanks. Seek keys always
                // start with "X0" or "X1" plus text, so deleted rows are never matched.
                Global.DB.CreateNewIndexes(new DbClass.IndexStructure("MEFFF", "TYPE", cdxFile, "IIf(.not.deleted(),'X' + LINETYPE + TYPE,'X' + space(41))", DbClass.IndexStructure.IndexType.idxNone, DbClass.IndexStructure.IndexDirection.idxAscend));
                Global.DB.CreateNewIndexes(new DbClass.IndexStructure("MEFFF", "DEST", cdxFile, "IIf(.not.deleted(),'X' + DEST,'X' + space(10))", DbClass.IndexStructure.IndexType.idxNone, DbClass.IndexStructure.IndexDirection.idxAscend));
                Global.DB.CreateNewIndexes(new DbClass.IndexStructure("MEFFF", "INSS", cdxFile, "IIf(.not.deleted(),'X' + INSS,'X' + space(12))", DbClass.IndexStructure.IndexType.idxNone, DbClass.IndexStructure.IndexDirection.idxAscend));
                // The DETAIL index joins line type, type and INSS. The "X1" seek keys in
                // GetMapping and UpdateMappingDetailByFile depend on its layout.
                Global.DB.CreateNewIndexes(new DbClass.IndexStructure("MEFFF", "DETAIL", cdxFile, "IIf(.not.deleted(),'X' + LINETYPE + TYPE + INSS,'X' + space(53))", DbClass.IndexStructure.IndexType.idxNone, DbClass.IndexStructure.IndexDirection.idxAscend));
                Global.DB.CreateNewIndexes(new DbClass.IndexStructure("MEFFF", "LIST", cdxFile, "IIf(.not.deleted(),'X' + TYPE,'X' + space(40))", DbClass.IndexStructure.IndexType.idxNone, DbClass.IndexStructure.IndexDirection.idxAscend));
            }
            // The alias is closed so the later shared opens in the other mapping methods can
            // reopen it.
            Global.DB.FileClose("MEFFF");

            Global.DB.ActivateAlias(previousAlias);
            return true;
        }

        /// <summary>
        /// Check if the prestation code is global (liberty to not antype in the mapping)
        /// </summary>
        /// <param name="imputType"></param>
        /// <returns></returns>
        public bool GetMappingIsGlobal(string imputType)
        {
            string previousAlias = Global.DB.GetCurrentAlias();
            // Defaults to global, so a missing file or an unknown type keeps the entry's total
            // during reading and ignores the worker details.
            bool bValue = true;

            if (!File.Exists(Global.SocParam.PathName.Trim() + @"\" + Global.SocParam.SocShortName.Trim() + @"_MEFFFSOC.DBF"))
                return bValue;

            if (!Global.DB.IsAlias("MEFFF"))
            {
                Global.DB.FileOpenExternal("MEFFF", Global.SocParam.PathName.ToString() + @"\" + this.Global.SocParam.SocShortName.ToString() + @"_MEFFFSOC.DBF", "SHARED", null);
            }
            Global.DB.ActivateAlias("MEFFF");
            Global.DB.AddQuery("MEFFF", "SEEKTYPE", "TYPE", "", 0, "X", "X", "NO COMMENT");
            Global.DB.ActivateQuery("SEEKTYPE");
            Global.DB.MoveTop();
            // The same type-row lookup as in GetMapping. Only the GLOBAL flag is read here.
            if (Global.DB.SeekKey("X0" + tools.UnTrim(imputType, 40), false, ""))
            {
                bValue = Convert.ToBoolean(Global.DB.GetFieldValue("MEFFF->GLOBAL"));
            }
            Global.DB.ActivateAlias(previousAlias);
            // Reactivates the caller's alias before returning the flag.
            return bValue;
        }

        /// <summary>
        /// Move the EFFF file in the PROCESSED directory
        /// </summary>
        /// <param name="pEfffFileName"></param>
        /// <param name="lstEfffHeaderStatus"></param>
        /// <returns></returns>
        private bool CopyFileProcessed(string pEfffFileName, string jnl, EfffHeader efffHeader, ref IList<EfffHeaderStatus> lstEfffHeaderStatus)
        {
            // A separate log is used, so the move details do not end up on the shared MyLog.
            Log logCR = new Log();
            logCR.InitLog("ImportEfffSoc", MethodInfo.GetCurrentMethod().Name, Global.SocParam.SocShortName, Global.SocParam.ShortLabel(), this.Global.SocParam.CurrentBookyearNum.ToString());
            logCR.AddValue("file_name", pEfffFileName.Substring(pEfffFileName.LastIndexOf("\\") + 1));

            // The file name has already been used for logging above, so a null path would throw
            // there before reaching this check.
            if (string.IsNullOrWhiteSpace(pEfffFileName))
            {
                return false;
            }

            // Keep the filename without path
            string FileName = pEfffFileName.Substring(pEfffFileName.LastIndexOf("\\") + 1);
            // The directory of docs
            string folderScan = pEfffFileName.Substring(0, pEfffFileName.LastIndexOf("\\")) + "\\" + "PROCESSED" + "\\";
            // The complet path
            if (pEfffFileName != Path.Combine(folderScan + FileName))
            {
                // The file is moved into a PROCESSED subfolder of its own folder. For example,
                // C:\in\a.xml goes to C:\in\PROCESSED\a.xml. A file already in that folder is left
                // alone.
                try
                {
                    if (!Directory.Exists(folderScan))
                    {
                        Directory.CreateDirectory(folderScan);
                    }
                    // An older file with the same name in PROCESSED is deleted first, so File.Move
                    // can succeed on a re-import.
                    if (File.Exists(Path.Combine(folderScan + FileName)))
                    {
                        File.Delete(Path.Combine(folderScan + FileName));
                    }
                    logCR.AddValue("action", $"Move file {pEfffFileName} to {Path.Combine(folderScan + FileName)}");
                    // Moving instead of copying removes the source, so File.Exists(PathFile) is
                    // false for any later attempt in the same run.
                    File.Move(pEfffFileName, Path.Combine(folderScan + FileName));

                    Logger.Debug<Coda>(logCR.AddValue("error_code", string.Empty).AddValue("error_message", string.Empty));
                }
                catch
                {
                    // Any exception while creating the folder, deleting or moving is turned into
                    // an ErrorMoveFile status, formatted with the source and target paths. It is
                    // appended to the caller's list and false is returned.
                    lstEfffHeaderStatus.Add(new EfffHeaderStatus(efffHeader, TreatmentStatus.ErrorMoveFile, string.Format(new PayrollMO().GetTreatmentStatus(Convert.ToInt16(TreatmentStatus.ErrorMoveFile)), pEfffFileName, Path.Combine(folderScan + FileName))));
                    Logger.Error<Coda>(logCR.AddValue("error_code", string.Format("{0:1000}", Convert.ToInt16(TreatmentStatus.ErrorMoveFile))).AddValue("error_message", string.Format(new PayrollMO().GetTreatmentStatus(Convert.ToInt16(TreatmentStatus.ErrorMoveFile)), pEfffFileName, Path.Combine(folderScan + FileName))));
                    return false;
                }
            }
            else
            {
                // Reached when the path already points into PROCESSED. This is not an error.
                logCR.AddValue("action", $"File not moved {pEfffFileName} to {Path.Combine(folderScan + FileName)}");
                Logger.Debug<Coda>(logCR.AddValue("error_code", string.Empty).AddValue("error_message", string.Empty));
            }

            // True means moved or already in place.
            return true;
        }

        /// <summary>
        /// Moves the payroll PDF that matches the XML's base name into the scanned-archive folder
        /// of the journal, book year and period. When the ParamWAP.Use parameter is "YES", it also
        /// reports the document through WbksCon. A missing PDF is not an error.
        /// </summary>
        private bool CopyFilePdfProcessed(string pEfffFileName, string jnl, EfffHeader efffHeader, ref IList<EfffHeaderStatus> lstEfffHeaderStatus)
        {
            Log logCR = new Log();
            logCR.InitLog("ImportEfffSoc", MethodInfo.GetCurrentMethod().Name, Global.SocParam.SocShortName, Global.SocParam.ShortLabel(), this.Global.SocParam.CurrentBookyearNum.ToString());
            logCR.AddValue("file_name", pEfffFileName.Substring(pEfffFileName.LastIndexOf("\\") + 1));

            if (string.IsNullOrWhiteSpace(pEfffFileName))
            {
                return false;
            }

            // The directory of docs
            string folderScan = pEfffFileName.Substring(0, pEfffFileName.LastIndexOf("\\")) + @"\" + "PDF" + @"\";
            // The PDF must sit in a PDF subfolder next to the XML, with the same base name. For
            // example, C:\in\a.xml gives C:\in\PDF\a.pdf.
            string sourcePdf = Path.GetFileNameWithoutExtension(pEfffFileName) + ".pdf";
            // The archive name is built from the journal, the period and the document number. For
            // example, journal "PAIE", period "03" and number 23000042 give
            // "PAIE_03_23000042_00.Pdf".
            string targetPdf = jnl.Trim() + "_" + efffHeader.BookPeriod + "_" + efffHeader.DocNumber + "_00" + ".Pdf";
            // The target folder comes from Tools.GetDirOfScannedArchive for the header's book
            // year, the journal and the period.
            string pdfPath = tools.GetDirOfScannedArchive(tools.YearVal(efffHeader.Bookyear), jnl.Trim(), efffHeader.BookPeriod, true);

            if (File.Exists(Path.Combine($@"{folderScan + sourcePdf}")))
            {
                try
                {
                    if (!Directory.Exists(pdfPath))
                    {
                        Directory.CreateDirectory(pdfPath);
                    }
                    // An existing archive PDF for the same document is deleted first, so a
                    // re-import replaces it.
                    if (File.Exists(Path.Combine(pdfPath + targetPdf)))
                    {
                        File.Delete(Path.Combine(pdfPath + targetPdf));
                    }
                    logCR.AddValue("action", $"Move file {Path.Combine(folderScan, sourcePdf)} to {Path.Combine(pdfPath, targetPdf)}");
                    File.Move(Path.Combine(folderScan + sourcePdf), Path.Combine(pdfPath + targetPdf));

                    Logger.Debug<Coda>(logCR.AddValue("error_code", string.Empty).AddValue("error_message", string.Empty));
                }
                catch
                {
                    // As for the XML, any exception becomes an ErrorMoveFile status with both
                    // paths, and the method returns false without notifying the connection
                    // service.
                    lstEfffHeaderStatus.Add(new EfffHeaderStatus(efffHeader, TreatmentStatus.ErrorMoveFile, string.Format(new PayrollMO().GetTreatmentStatus(Convert.ToInt16(TreatmentStatus.ErrorMoveFile)), Path.Combine(folderScan, sourcePdf), Path.Combine(pdfPath, targetPdf))));
                    Logger.Error<Coda>(logCR.AddValue("error_code", string.Format("{0:1000}", Convert.ToInt16(TreatmentStatus.ErrorMoveFile))).AddValue("error_message", string.Format(new PayrollMO().GetTreatmentStatus(Convert.ToInt16(TreatmentStatus.ErrorMoveFile)), Path.Combine(folderScan, sourcePdf), Path.Combine(pdfPath, targetPdf))));
                    return false;
                }

                // Connect
                if (Global.SocParam.GetParamValue("ParamWAP.Use").Trim().ToUpper() == "YES")
                {
                    string ErrorMSgWAP = string.Empty;

                    Log logWAP = logCR;

                    logWAP.AddValue("action", "Send information to Connect");
                    // Reports the document through UpdateFileCOT, using the journal, document
                    // number, book year, period and the year of GenDate. The error message comes
                    // back through the ref argument.
                    int pErrorWAP = wbksCon.UpdateFileCOT(ref ErrorMSgWAP, jnl.Trim(), "5", efffHeader.DocNumber.ToString(), efffHeader.Bookyear, efffHeader.BookPeriod, "", true, false, "", efffHeader.GenDate.Year.ToString(), "", FileCOTtype.COT, ref logWAP, false);
                    // Either a non-zero code or a non-empty message counts as a failure.
                    if (pErrorWAP != 0 || !string.IsNullOrWhiteSpace(ErrorMSgWAP))
                    {
                        // A connection failure adds ErrorConnect with the PDF name and the
                        // message. The method still returns true, because the file itself was
                        // moved.
                        lstEfffHeaderStatus.Add(new EfffHeaderStatus(efffHeader, TreatmentStatus.ErrorConnect, string.Format(new PayrollMO().GetTreatmentStatus(Convert.ToInt16(TreatmentStatus.ErrorConnect)), targetPdf, ErrorMSgWAP)));
                        Logger.Error<Coda>(logCR.AddValue("error_code", string.Format("{0:1000}", Convert.ToInt16(TreatmentStatus.ErrorConnect))).AddValue("error_message", string.Format(new PayrollMO().GetTreatmentStatus(Convert.ToInt16(TreatmentStatus.ErrorConnect)), targetPdf, ErrorMSgWAP)));
                    }
                    else
                    {
                        Logger.Debug<Coda>(logWAP.AddValue("error_code", string.Empty).AddValue("error_message", string.Empty));
                    }
                }
            }
            else
            {
                // Without a matching PDF nothing is moved or reported, and only a debug entry is
                // logged.
                logCR.AddValue("action", $"File not moved {Path.Combine(folderScan, sourcePdf)} to {Path.Combine(pdfPath, targetPdf)}");
                Logger.Debug<Coda>(logCR.AddValue("error_code", string.Empty).AddValue("error_message", string.Empty));
            }

            // True unless the PDF move threw.
            return true;
        }
    }
}
