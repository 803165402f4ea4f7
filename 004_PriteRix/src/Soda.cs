/*
 * Reads payroll accounting XML files into SodaHeader/SodaLine objects and posts them as journal
 * records through the injected DBTools and Global.DB. ReadSodaFile builds one header per "Social"
 * element, each carrying its transaction lines. ImportSoda_WBC works out each header's book year,
 * period and document number and writes one record plus analytical data per nonzero line. It then
 * hands every resulting status to FinishImport, which moves the XML and its PDF and stores the
 * file name in SODA_LASTFILE. PathFile, MyLog, Global, Tools and DBTools must all be assigned
 * before the import runs, because the constructor sets none of them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using PriteRix.CodaObject;
using PriteRix.Classes;
using static PriteRix.Classes.Logger;
using PriteRix.SodaObject;


namespace PriteRix
{
    /// <summary>
    /// The constructor sets up nothing, so every collaborator comes in through a public field or
    /// property. Several methods share MyLog and the Global.DB query/alias state, so they are not
    /// independent of each other.
    /// </summary>
    public class Soda
    {
        /// <summary>
        /// A shared log entry. ReadSodaFile, ImportSoda_WBC and GetPayrollJournal each call InitLog
        /// on it again, and it is passed by ref to the DBTools writes, so later calls overwrite its
        /// values.
        /// </summary>
        public Log MyLog;
        /// <summary>
        /// Full backslash-separated path of the file being imported. ImportSoda_WBC uses it to
        /// build the stored file name and, outside ACERTA paths, the document number. FinishImport
        /// moves this file and the PDF beside it.
        /// </summary>
        public string PathFile = string.Empty;
        private Connect wbksCon;
        private DBTools dbTools;
        private Global global;
        private Tools tools;
        /// <summary>
        /// Filled from tools.GetLanguage() whenever Tools is assigned. ImportSoda_WBC sets it to
        /// "F" when it is still empty.
        /// </summary>
        private string Language = string.Empty;

        public Soda()
        {

        }


        public Connect WbksCon { get => wbksCon; set => wbksCon = value; }
        public DBTools DBTools { get => dbTools; set => dbTools = value; }
        public Global Global { get => global; set => global = value; }
        public Tools Tools
        {
            // Assigning null makes the setter throw a NullReferenceException, because it calls
            // GetLanguage on the new value right away.
            get => tools; set
            {
                tools = value;
                Language = tools.GetLanguage();
            }
        }

        /// <summary>
        /// Returns an empty list when the file is missing or its extension is not .xml; the
        /// extension check ignores case. Malformed XML makes LoadXml throw, and this method does
        /// not catch that. A header joins the result only when its "Transactions" element is
        /// reached, so a Social element with no Transactions child is dropped.
        /// </summary>
        public IList<SodaHeader> ReadSodaFile(string path)
        {
            MyLog.InitLog(MethodBase.GetCurrentMethod().Name, MethodBase.GetCurrentMethod().Name,
             Global.SocParam.SocShortName, Global.SocParam.ShortLabel(), Global.SocParam.CurrentBookyearNum.ToString());
            // Logs only the part after the last backslash, so a path with forward slashes is
            // logged whole.
            MyLog.AddValue("file_name", path.Substring(path.LastIndexOf("\\") + 1));
            Logger.Info<Coda>(MyLog);
            Log log = new Log();
            IList<SodaHeader> lstSodaHeader = new List<SodaHeader>();
            SodaHeader sodaHeader = null;

            if (File.Exists(path) && Path.GetExtension(path).ToUpper() == ".XML")
            {
                string xmlStr = File.ReadAllText(path);
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(xmlStr);
                XmlElement root = doc.DocumentElement;
                // A relative XPath, so only "Social" elements that are direct children of the root
                // element are read.
                XmlNodeList grp = root.SelectNodes("Social");
                if (grp != null)
                {
                    if (grp.Count > 0)
                    {
                        foreach (XmlNode row in grp)
                        {
                            sodaHeader = new SodaHeader();
                            // Every header starts as ToTreat; ImportSoda_WBC assigns its real
                            // outcome.
                            sodaHeader.Status = TreatmentStatus.ToTreat;
                            foreach (XmlNode column in row.ChildNodes)
                            {
                                switch (column.Name)
                                {
                                    // Parse data in the prop collection
                                    case "SeqNumber":
                                        // The text of SeqNumber is ignored. -1 makes
                                        // ImportSoda_WBC compute the document number, because it
                                        // only does so when DocNumber is below 1.
                                        sodaHeader.DocNumber = -1;
                                        break;
                                    case "GenDate":
                                        // Only the yyyy-MM-dd shape is parsed: exactly 10
                                        // characters with a hyphen at index 4. Year, month and day
                                        // come from offsets 0, 5 and 8. Any other length or layout
                                        // falls back to the current time. Non-numeric parts that
                                        // pass the shape check make Convert.ToInt16 throw.
                                        if (column.InnerText.Length == 10 && column.InnerText.IndexOf("-") == 4)
                                        {
                                            sodaHeader.GenDate = new DateTime(Convert.ToInt16(column.InnerText.Substring(0, 4)), Convert.ToInt16(column.InnerText.Substring(5, 2)), Convert.ToInt16(column.InnerText.Substring(8, 2)));
                                        }
                                        else
                                        {
                                            sodaHeader.GenDate = DateTime.Now;
                                        }
                                        break;
                                    case "AccountPeriod":
                                        // Kept only when it has exactly six characters.
                                        // ImportSoda_WBC reads the first four as the year and the
                                        // next two as the month. A null value there makes the
                                        // header end as ErrorPeriod.
                                        if (column.InnerText.Length == 6)
                                        {
                                            sodaHeader.AccountPeriod = column.InnerText;
                                        }
                                        else
                                        {
                                            sodaHeader.AccountPeriod = null;
                                        }
                                        break;
                                    case "Transactions":
                                        // The list is created when Transactions is reached, and
                                        // the header is added to the result at the end of this
                                        // case. A second Transactions element would replace the
                                        // lines and add the same header object again.
                                        sodaHeader.SodaLines = new List<SodaLine>();
                                        SodaLine sodaLine = null;
                                        foreach (XmlNode column2 in column.ChildNodes)
                                        {
                                            switch (column2.Name)
                                            {
                                                case "TransactionLine":
                                                    // Each TransactionLine gives one SodaLine, even if
                                                    // none of its children are recognised. Unknown child
                                                    // elements are skipped at every level.
                                                    sodaLine = new SodaLine();
                                                    foreach (XmlNode column3 in column2.ChildNodes)
                                                    {
                                                        switch (column3.Name)
                                                        {
                                                            case "SocialPeriod":
                                                                if (column3.InnerText.Length == 6)
                                                                {
                                                                    sodaLine.SocialPeriod = column3.InnerText;
                                                                }
                                                                else
                                                                {
                                                                    sodaLine.SocialPeriod = null;
                                                                }
                                                               
                                                                break;

                                                            case "Accounting":
                                                                foreach (XmlNode column4 in column3.ChildNodes)
                                                                {
                                                                    switch (column4.Name)
                                                                    {
                                                                        case "Account":
                                                                            sodaLine.Account = column4.InnerText;
                                                                            break;
                                                                        case "Label":
                                                                            sodaLine.Label = column4.InnerText;
                                                                            break;
                                                                        case "Amount":
                                                                            foreach (XmlNode column5 in column4.ChildNodes)
                                                                            {
                                                                                switch (column5.Name)
                                                                                {
                                                                                    case "Debit":
                                                                                        // The debit amount goes into the Dedit property.
                                                                                        // ImportSoda_WBC later subtracts it from Credit.
                                                                                        sodaLine.Dedit = new PayrollMO().GetAmount(column5.InnerText);
                                                                                        break;
                                                                                    case "Credit":
                                                                                        sodaLine.Credit = new PayrollMO().GetAmount(column5.InnerText);
                                                                                        break;
                                                                                    default:
                                                                                        break;
                                                                                }
                                                                            }
                                                                            break;
                                                                        case "WorkerCategory":
                                                                            sodaLine.WorkerCategory = column4.InnerText;
                                                                            break;
                                                                        case "WorkerCategoryLabel":
                                                                            sodaLine.WorkerCategoryLabel = column4.InnerText;
                                                                            break;
                                                                        case "PayrollCode":
                                                                            sodaLine.PayrollCode = column4.InnerText;
                                                                            break;
                                                                        case "PayrollCodeLabel":
                                                                            sodaLine.PayrollCodeLabel = column4.InnerText;
                                                                            break;
                                                                        default:
                                                                            break;
                                                                    }
                                                                }
                                                                break;
                                                            case "Department":
                                                                sodaLine.Department = column3.InnerText;
                                                                break;
                                                            case "Remarks":
                                                                sodaLine.Remarks = column3.InnerText;
                                                                break;
                                                            default:
                                                                break;
                                                        }
                                                    }
                                                    // The line is added after all of its children have
                                                    // been read, so child order inside a TransactionLine
                                                    // does not matter.
                                                    sodaHeader.SodaLines.Add(sodaLine);
                                                    break;
                                                default:
                                                    break;
                                            }
                                        }
                                        // The header object is added by reference. Elements that
                                        // come after Transactions in the same Social element still
                                        // fill fields of the object already in the list.
                                        lstSodaHeader.Add(sodaHeader);
                                        break;
                                    default:
                                        break;
                                }
                            }                           
                        }
                    }
                }
            }

            return lstSodaHeader;
        }

        /// <summary>
        /// Finds the period number and book year for a year/month, but only within the current book
        /// year. The date key is "01" plus the two-digit month plus the four-digit year, so month 3
        /// gives "0103" followed by the year. On failure it sets sodaStatus and returns false. The
        /// caller ignores the return value and checks the status instead.
        /// </summary>
        private bool GetBookPeriod(int relatedYear, int relatedMonth, ref string period, ref string bookyear, ref TreatmentStatus sodaStatus, ref string errorStatus)
        {
            string dtRelated = string.Format("01" + string.Format("{0:00}", relatedMonth) + string.Format("{0:0000}", relatedYear));

            // Monthly set-ups look the key up directly in the PerDate() string of 8-character
            // period blocks. Other set-ups first map the date through DateToPer and PerToDate.
            if (Global.SocParam.IsMonthly())
            {
                // If the key is not found in the current book year, the method only works out
                // which error to report. It looks up the owning book year from a slash-formatted
                // date.
                if (Global.SocParam.PerDate().IndexOf(dtRelated) < 0)
                {
                    dtRelated = string.Format("01/" + string.Format("{0:00}", relatedMonth) + "/" + string.Format("{0:0000}", relatedYear));
                    bookyear = Global.SocParam.FindBookYearFromDate(dtRelated);
                    // No book year at all gives ErrorPeriod. errorStatus then receives that blank
                    // value.
                    if (string.IsNullOrWhiteSpace(bookyear))
                    {
                        sodaStatus = TreatmentStatus.ErrorPeriod;
                        errorStatus = bookyear;
                        return false;
                    }
                    // An archived book year gives ErrorArchive, and errorStatus is left unchanged.
                    if (Global.SocParam.IsBookYearArchive(Tools.YearVal(bookyear)))
                    {
                        sodaStatus = TreatmentStatus.ErrorArchive;
                        return false;
                    }
                    // The date belongs to another open book year. That is still an ErrorPeriod,
                    // with that year's short label as the error text.
                    errorStatus = Global.SocParam.ShortLabel(Tools.YearVal(bookyear));
                    sodaStatus = TreatmentStatus.ErrorPeriod;
                    return false;
                }
                bookyear = Tools.ValYear(Global.SocParam.CurrentBookyearNum);
                // PerDate() minus its first and last 8-character blocks is searched, and the
                // offset is turned into a block number with (offset + 8) / 8. A match at offset 16
                // gives 24 / 8 = 3, so the period is "03". A match found only in the dropped
                // blocks gives IndexOf -1, so (7) / 8 = 0 and the period is "00".
                period = string.Format("{0:00}", (Global.SocParam.PerDate().Substring(8, Global.SocParam.PerDate().Length - 16).IndexOf(dtRelated) + 8) / 8);
            }
            else
            {
                // An empty result from PerToDate means the date falls in no period of the current
                // book year. The same error chain as the monthly branch follows.
                if (Tools.PerToDate(Tools.DateToPer(
                   new DateTime(Convert.ToInt16(dtRelated.Substring(4, 4)),
                    Convert.ToInt16(dtRelated.Substring(2, 2)),
                    Convert.ToInt16(dtRelated.Substring(0, 2)))), false) == string.Empty)
                {
                    dtRelated = string.Format("01/" + string.Format("{0:00}", relatedMonth) + "/" + string.Format("{0:0000}", relatedYear));
                    bookyear = Global.SocParam.FindBookYearFromDate(dtRelated);
                    if (string.IsNullOrWhiteSpace(bookyear))
                    {
                        sodaStatus = TreatmentStatus.ErrorPeriod;
                        errorStatus = bookyear;
                        return false;
                    }
                    if (Global.SocParam.IsBookYearArchive(Tools.YearVal(bookyear)))
                    {
                        sodaStatus = TreatmentStatus.ErrorArchive;
                        return false;
                    }
                    errorStatus = Global.SocParam.ShortLabel(Tools.YearVal(bookyear));
                    sodaStatus = TreatmentStatus.ErrorPeriod;
                    return false;
                }
                bookyear = Tools.ValYear(Global.SocParam.CurrentBookyearNum);
                // Same block arithmetic as the monthly branch, but searching for the period date
                // returned by PerToDate rather than the raw key.
                period = string.Format("{0:00}", (Global.SocParam.PerDate().Substring(8, Global.SocParam.PerDate().Length - 16).IndexOf(Tools.
                   PerToDate(Tools.DateToPer(new DateTime(Convert.ToInt16(dtRelated.Substring(4, 4)),
                    Convert.ToInt16(dtRelated.Substring(2, 2)),
                    Convert.ToInt16(dtRelated.Substring(0, 2)))), false))
                    + 8) / 8);
            }
            return true;
        }
        /// <summary>
        /// Posts every header and returns one status entry per handled header. It may return extra
        /// ErrorAnalytical, ErrorMoveFile or ErrorConnect entries, which sit right after the entry
        /// they relate to. It returns null for a null or empty input list. PathFile must already
        /// point at the imported file.
        /// </summary>
        public IList<SodaHeaderStatus> ImportSoda_WBC(IList<SodaHeader> listSoda)
        {
            MyLog.InitLog("ImportSoda", MethodBase.GetCurrentMethod().Name,
             Global.SocParam.SocShortName, Global.SocParam.ShortLabel(), Global.SocParam.CurrentBookyearNum.ToString());
            MyLog.AddValue("file_name", PathFile.Substring(PathFile.LastIndexOf("\\") + 1));
            Logger.Info<Coda>(MyLog);

            Log log;
            TreatmentStatus treatmentStatus = TreatmentStatus.ToTreat;
            TreatmentStatus finalTreatmentStatus = TreatmentStatus.Treated;

            if (listSoda == null || listSoda.Count <= 0)
            {
                return null;
            }

            if (string.IsNullOrEmpty(this.Language))
            {
               this. Language = "F";
            }
            long docOrder = 0;
            string gl = string.Empty;
            string comment = string.Empty;
            string glSrc = string.Empty;
            string glAna = string.Empty;
            string anaType =  Global.SocParam.GetParamValue("SODA_ANATYPE").Trim();
            // Journal and waiting account are read once for the whole batch. GetPayrollJournal
            // also resets MyLog.
            string jnl = GetPayrollJournal();
            string waitingAccount = GetWaitingAccount();
            // The line order counter starts at "000" and moves forward through
            // Tools.GetNextDocOrder for each nonzero line. It is never reset between headers.
            string dbordre = "000";
            decimal amount = 0;
            DateTime expDate;
            string folder = Path.GetDirectoryName(PathFile);
            string parentFolder = Path.GetDirectoryName(folder);
            int num = parentFolder.LastIndexOf("\\");
            string fileName;
            // If the grandparent folder's last segment is four characters long, the stored name
            // keeps that segment and everything after it. For "C:\in\ABCD\sub\f.xml", num is 5,
            // which equals 10 - 5, so the name becomes "ABCD\sub\f.xml". Otherwise the name is the
            // bare file name.
            if (num == parentFolder.Length - 5)
            {
                fileName = PathFile.Substring(num + 1);
            }
            else
            {
                fileName = Path.GetFileName(PathFile);
            }
            IList<SodaHeaderStatus> lstSodaHeaderStatus = new List<SodaHeaderStatus>();
            foreach (SodaHeader sodaHeader in listSoda)
            {
                // log and MyLog refer to the same object, so values added through either show in
                // both.
                log = MyLog;
                treatmentStatus = TreatmentStatus.ToTreat;
                finalTreatmentStatus = TreatmentStatus.Treated;
                string treatmentErrorStatus = null;
                sodaHeader.FileName = fileName;
                // Test if file is aready treated
                if (Global.SocParam.GetParamValue("SODA_LASTFILE") == sodaHeader.FileName)
                {
                    lstSodaHeaderStatus.Add(new SodaHeaderStatus(sodaHeader, TreatmentStatus.AlreadyTreated, treatmentErrorStatus));
                    break;
                }

                // With no SODA_WAITIMPUT account configured, nothing is posted. The first header
                // gets ErrorWaitingAccount and the loop stops.
                if (string.IsNullOrWhiteSpace(waitingAccount))
                {                    
                    lstSodaHeaderStatus.Add(new SodaHeaderStatus(sodaHeader, TreatmentStatus.ErrorWaitingAccount, treatmentErrorStatus));
                    break;
                }

                // The book period is worked out only when it is blank. AccountPeriod gives the
                // year from characters 0–3 and the month from 4–5.
                if (string.IsNullOrWhiteSpace(sodaHeader.BookPeriod))
                {
                    if (!string.IsNullOrWhiteSpace(sodaHeader.AccountPeriod))
                    {
                        GetBookPeriod(Convert.ToInt16(sodaHeader.AccountPeriod.Substring(0, 4)),
                            Convert.ToInt16(sodaHeader.AccountPeriod.Substring(4, 2)), ref sodaHeader.BookPeriod, ref sodaHeader.Bookyear, ref treatmentStatus,
                            ref treatmentErrorStatus);
                    }
                    else
                    {
                        treatmentStatus = TreatmentStatus.ErrorPeriod;
                    }

                    // GetBookPeriod leaves the status at ToTreat on success. Processing goes on
                    // only while the status still equals default(TreatmentStatus); otherwise this
                    // header is reported and the batch stops.
                    if (treatmentStatus != default(TreatmentStatus))
                    {
                        finalTreatmentStatus = treatmentStatus;
                        lstSodaHeaderStatus.Add(new SodaHeaderStatus(sodaHeader, treatmentStatus, treatmentErrorStatus));
                        break;
                    }
                }

                sodaHeader.Journal = jnl;
                for (int i = 0; i < sodaHeader.SodaLines.Count; i++)
                {

                    docOrder += 1000;
                    // Signed amount is Credit minus Debit, with a missing side counted as zero.
                    // Credit 100 and Debit 40 give 60; Debit 40 alone gives -40. Lines that come
                    // to zero write nothing and do not advance dbordre.
                    amount = (sodaHeader.SodaLines[i].Credit != null ? (decimal)sodaHeader.SodaLines[i].Credit : decimal.Zero) - (sodaHeader.SodaLines[i].Dedit != null ? (decimal)sodaHeader.SodaLines[i].Dedit : decimal.Zero);
                    if (amount != decimal.Zero)
                    {
                        dbordre = Tools.GetNextDocOrder(dbordre);
                        // A backslash-joined text of social period, source account and label. It
                        // is passed as the record's text to AddRecordACT and WriteAnalytical.
                        gl = sodaHeader.SodaLines[i].SocialPeriod + "\\" + sodaHeader.SodaLines[i].Account + "\\" + sodaHeader.SodaLines[i].Label;
                        // The source account is mapped through the company's MSODA table. With no
                        // mapping, the line is posted to the waiting account.
                        glSrc = GetMapping(sodaHeader.SodaLines[i].Account);
                        if (string.IsNullOrWhiteSpace(glSrc))
                        {
                            glSrc = GetWaitingAccount();
                        }

                        // Assigned once per header, on its first nonzero line; later lines reuse
                        // it. ACERTA paths (matched case-insensitively) continue after the last
                        // number already in this journal, year and period. Otherwise the number is
                        // built from the account year and the file name.
                        if (sodaHeader.DocNumber < 1)
                        {
                            if (PathFile.ToUpper().Contains("ACERTA"))
                            {
                                long lastDocDumber = GetLastDocnumber(jnl, sodaHeader.Bookyear, sodaHeader.BookPeriod);
                                if (lastDocDumber != 0)
                                {
                                    sodaHeader.DocNumber = ++lastDocDumber;
                                }
                                else
                                {
                                    // With no earlier record, numbering starts at the account year
                                    // followed by "0001". A year of 2024 gives 20240001.
                                    sodaHeader.DocNumber = Convert.ToInt32(sodaHeader.AccountPeriod.Substring(0, 4) + "0001");
                                }
                            }
                            else
                            {
                                // Joins the account year with the first four characters of the
                                // bare file name. File "0012_x.xml" with year 2024 gives 20240012.
                                // Convert.ToInt32 throws when those characters are not digits.
                                sodaHeader.DocNumber = Convert.ToInt32(sodaHeader.AccountPeriod.Substring(0, 4) + Path.GetFileName(PathFile).Substring(0, 4));
                            }
                        }

                        // The comment is held to 35 characters. For glSrc "600000" the prefix
                        // "S_GL=600000,S_AN=" is 17 long, so at most 18 department characters
                        // follow.
                        string act_comment = "S_GL=" + glSrc.Trim() + ",S_AN=";
                        if (!string.IsNullOrWhiteSpace(sodaHeader.SodaLines[i].Department))
                        {
                            act_comment += sodaHeader.SodaLines[i].Department.Substring(0, Math.Min(sodaHeader.SodaLines[i].Department.Length, 35 - act_comment.Length));
                            // glAna is declared outside the loops. A line without a department
                            // passes on the value set by an earlier line.
                            glAna = GetMappingANA(sodaHeader.SodaLines[i].Department);
                        }

                        // Compute expiratation Date
                        string period;
                        // The header's period number selects its 8-character ddMMyyyy block in the
                        // book year's PerDate string. Period 3 reads offset 24.
                        period = Global.SocParam.PerDate(Tools.YearVal(sodaHeader.Bookyear)).Substring(Convert.ToInt16(sodaHeader.BookPeriod) * 8, 8);
                        DateTime dtPeriod = new DateTime(Convert.ToInt16(period.Substring(4, 4)), Convert.ToInt16(period.Substring(2, 2)), 1);
                        dtPeriod = dtPeriod.AddMonths(1);
                        // First day of that month, plus one month, minus one day, gives the
                        // month's last day. A February block in a leap year yields the 29th.
                        expDate = dtPeriod.AddDays(-1);

                        if (!dbTools.AddRecordACT("3", jnl, "5", sodaHeader.DocNumber.ToString(),
                        dbordre, "MAIN", glSrc, string.Empty, sodaHeader.Bookyear,
                        sodaHeader.BookPeriod, expDate, sodaHeader.GenDate, null, gl, act_comment, decimal.Zero,
                        amount, decimal.Zero, string.Empty, decimal.Zero, string.Empty, decimal.Zero, decimal.Zero, string.Empty,
                        decimal.Zero, string.Empty, null, false, false, ref MyLog, true, string.Empty))
                        {
                            treatmentStatus = TreatmentStatus.ErrorACT;
                            // The custom format "1000" keeps the leading 1 as a literal and fills
                            // three zero placeholders. An enum value of 5 is logged as "1005".
                            Logger.Error<Soda>(log.AddValue("error_code", string.Format("{0:1000}", Convert.ToInt16(TreatmentStatus.ErrorACT))).
                                  AddValue("error_message", new PayrollMO().GetTreatmentStatus(Convert.ToInt16(TreatmentStatus.ErrorACT), string.Empty)));
                        }
                        else
                        {
                            Logger.Debug<Soda>(log.AddValue("error_code", String.Empty).AddValue("error_message", String.Empty));
                            // Skipped while the status is Error; this method itself never sets
                            // Error.
                            if (treatmentStatus != TreatmentStatus.Error)
                            {
                                log = MyLog;
                                log.AddValue("action", string.Format("Add analytical data of the header {0} - {1}", jnl, sodaHeader.DocNumber));
                                // A failed analytical write adds a separate ErrorAnalytical entry
                                // at once. It does not change treatmentStatus, so the header's own
                                // entry can still end as Treated.
                                if (!dbTools.WriteAnalytical(dbordre, "5", jnl, sodaHeader.DocNumber.ToString(), glSrc, amount,
                                sodaHeader.Bookyear, sodaHeader.BookPeriod, gl, ref MyLog, 1, anaType, glAna))
                                {
                                    lstSodaHeaderStatus.Add(new SodaHeaderStatus(sodaHeader, TreatmentStatus.ErrorAnalytical));
                                    Logger.Warn<Soda>(log.AddValue("error_code", string.Format("{0:1000}", Convert.ToInt16(TreatmentStatus.ErrorAnalytical))).
                                 AddValue("error_message", new PayrollMO().GetTreatmentStatus(Convert.ToInt16(TreatmentStatus.ErrorAnalytical), string.Empty)));
                                }
                                else
                                {
                                    Logger.Debug<Soda>(log.AddValue("error_code", String.Empty).AddValue("error_message", String.Empty));
                                }
                            }
                            // Runs after each record that was written successfully, before the
                            // next line is processed.
                            Global.DB.FlushAndUnlock();
                            treatmentStatus = TreatmentStatus.Treated;
                        }
                    }
                    // Any error status from a line sticks to the header. A later successful
                    // line does not reset finalTreatmentStatus.
                    if (treatmentStatus != TreatmentStatus.Treated && treatmentStatus != TreatmentStatus.ToTreat)
                    {
                        finalTreatmentStatus = treatmentStatus;
                    }
                }
                // Headers that reach this point get exactly one entry carrying the worst
                // non-Treated status seen on their lines.
                lstSodaHeaderStatus.Add(new SodaHeaderStatus(sodaHeader, finalTreatmentStatus));
            }

            if (lstSodaHeaderStatus != null && lstSodaHeaderStatus.Count > 0)
            {
                // A new list is filled while the old one is iterated. This lets FinishImport
                // append move and Connect errors without changing the collection being enumerated,
                // and puts those errors right after their source entry.
                IList<SodaHeaderStatus> finalListSodaHeaderStatus = new List<SodaHeaderStatus>();
                foreach (SodaHeaderStatus sodaHeaderStatus in lstSodaHeaderStatus)
                {
                    finalListSodaHeaderStatus.Add(sodaHeaderStatus);
                    FinishImport(sodaHeaderStatus, jnl, ref finalListSodaHeaderStatus);
                }
                lstSodaHeaderStatus = finalListSodaHeaderStatus;
            }
            return lstSodaHeaderStatus;
        }

        /// <summary>
        /// Runs only for the listed statuses, so headers ending with ErrorACT, ErrorPeriod,
        /// ErrorArchive or ErrorWaitingAccount leave the files in place and do not update
        /// SODA_LASTFILE. A header with both an ErrorAnalytical entry and its own entry passes
        /// through here twice. The File.Exists check means the XML is moved only once, while the
        /// PDF step and the parameter save run each time.
        /// </summary>
        private void FinishImport(SodaHeaderStatus sodaHeaderStatus, string jnl, ref IList<SodaHeaderStatus> lstSodaHeaderStatus)
        {
            if (sodaHeaderStatus.Status == TreatmentStatus.ErrorAnalytical
                || sodaHeaderStatus.Status == TreatmentStatus.Treated
                || sodaHeaderStatus.Status == TreatmentStatus.ErrorBalanceJournal
                || sodaHeaderStatus.Status == TreatmentStatus.ErrorConnect
                || sodaHeaderStatus.Status == TreatmentStatus.ErrorMoveFile
                || sodaHeaderStatus.Status == TreatmentStatus.ErrorEmpty
                || sodaHeaderStatus.Status == TreatmentStatus.AlreadyTreated)
            {
                // The XML is moved only when the MOVE item of the PAYROLMO parameter is "1".
                if (Tools.GetItemValueInList(Global.SocParam.GetParamValue("PAYROLMO"), "MOVE") == "1" && File.Exists(PathFile))
                {
                    CopyFileProcessed(PathFile, jnl, sodaHeaderStatus.SodaHeader, ref lstSodaHeaderStatus);
                }
                CopyFilePdfProcessed(PathFile, jnl, sodaHeaderStatus.SodaHeader, ref lstSodaHeaderStatus);

                // Save last file name used to avoid file beeing aready treated
                Global.SocParam.SaveParamNewSoc("SODA_LASTFILE", sodaHeaderStatus.SodaHeader.FileName, true);
            }
        }

        /// <summary>
        /// Reads the first DBK record whose DBKTYPE2 is '8' and returns its DBKID, or an empty
        /// string when none exists. The temporary query is removed afterwards. It also
        /// re-initialises MyLog.
        /// </summary>
        private string GetPayrollJournal()
        {
            MyLog.InitLog("ImportSoda", MethodBase.GetCurrentMethod().Name,
             Global.SocParam.SocShortName, Global.SocParam.ShortLabel(), Global.SocParam.CurrentBookyearNum.ToString());
            MyLog.AddValue("file_name", PathFile.Substring(PathFile.LastIndexOf("\\") + 1));

            string pay_jnl = string.Empty;
            // Retrieve PAYJNL in DBK://DBKTYPE2 = 8
            // 8         Modele ED
            Global.DB.AddQuery("DBK", "FNDBKPNUM", "ID", "DBKTYPE2='8'", 0, "5", "5");
            Global.DB.ActivateQuery("FNDBKPNUM");
            Global.DB.MoveTop();
            if (Global.DB.SelectionReccount() > 0)
            {
                pay_jnl = Global.DB.GetFieldValue("DBKID").ToString();
            }
            Global.DB.RemoveQuery("FNDBKPNUM");
            Logger.Info<Coda>(MyLog.AddValue("DbkId", pay_jnl));
            return pay_jnl;
        }
        private long GetLastDocnumber(string jnl, string bkj, string period)
        {
            // From and to keys are the same, so the range covers exactly one journal, book year
            // and period. The journal code goes through tools.UnTrim with width 6.
            string jnlFrom = tools.UnTrim(jnl, 6) + bkj + period;
            string jnlTo = tools.UnTrim(jnl, 6) + bkj + period;

            Global.DB.AddQuery("ACT", "BROWSE_TMP", "JNLFINOD", "", 0, jnlFrom, jnlTo);
            Global.DB.ActivateQuery("BROWSE_TMP");

            // MoveBottom takes the last record in JNLFINOD key order. Its DOCNUMBER is returned,
            // or 0 when the range is empty, which makes the caller start a new sequence.
            if (Global.DB.SelectionReccount() != 0)
            {
                Global.DB.MoveBottom();
                return Convert.ToInt32(Global.DB.GetFieldValue("ACT->DOCNUMBER"));
            }
            return 0;
        }
        /// <summary>
        /// Returns the trimmed SODA_WAITIMPUT parameter. ImportSoda_WBC treats blank as a
        /// configuration error.
        /// </summary>
        public string GetWaitingAccount()
        {
            return Global.SocParam.GetParamValue("SODA_WAITIMPUT").Trim();
        }

        /// <summary>
        /// Returns the DEST value mapped to a source account, or null when the company's _MSODA.dbf
        /// file does not exist or has no match. The table is opened shared on first use and stays
        /// open under the MSODA alias. The seek key is "X" plus the account right-padded to 10. The
        /// alias that was active before is restored on both paths that change it.
        /// </summary>
        public string GetMapping(string glSource)
        {
            string actualAlias = Global.DB.GetCurrentAlias();
            if (!File.Exists((Global.SocParam.PathName + ("\\" + (Global.SocParam.SocShortName.Trim() + "_MSODA.dbf"))).ToString()))
            {
                return null;
            }

            if (!Global.DB.IsAlias("MSODA"))
            {
                Global.DB.FileOpenExternal("MSODA", Global.SocParam.PathName + ("\\" + (Global.SocParam.SocShortName.Trim() + "_MSODA.dbf")), "SHARED", null);
            }
            Global.DB.ActivateAlias("MSODA");
            Global.DB.AddQuery("MSODA", "SEEKSOURCE", "SOURCE", "", 0, "X", "X");
            Global.DB.ActivateQuery("SEEKSOURCE");
            Global.DB.MoveTop();
           
            if (Global.DB.SeekKey("X" + glSource.PadRight(10), false, ""))
            {
                Global.DB.ActivateAlias(actualAlias);
                return Global.DB.GetFieldValue("MSODA->DEST").ToString();
            }
            
            Global.DB.ActivateAlias(actualAlias);
            return null;
        }

        /// <summary>
        /// Same lookup as GetMapping, but against _MSODAANA.dbf under the MSODAANA alias with its
        /// own query name. ImportSoda_WBC uses it for department-to-analytical mapping.
        /// </summary>
        public string GetMappingANA(string glSource)
        {
            string actualAlias = Global.DB.GetCurrentAlias();

            if (!File.Exists((Global.SocParam.PathName + ("\\" + (Global.SocParam.SocShortName.Trim() + "_MSODAANA.dbf"))).ToString()))
            {
                return null;
            }

            if (!Global.DB.IsAlias("MSODAANA"))
            {
                Global.DB.FileOpenExternal("MSODAANA", Global.SocParam.PathName + ("\\" + (Global.SocParam.SocShortName.Trim() + "_MSODAANA.dbf")), "SHARED", null);
            }
            Global.DB.ActivateAlias("MSODAANA");
            Global.DB.AddQuery("MSODAANA", "SEEKSOURCEA", "SOURCE", "", 0, "X", "X");
            Global.DB.ActivateQuery("SEEKSOURCEA");
            Global.DB.MoveTop();

            if (Global.DB.SeekKey("X" + glSource.PadRight(10), false, ""))
            {
                Global.DB.ActivateAlias(actualAlias);
                return Global.DB.GetFieldValue("MSODAANA->DEST").ToString();
            }

            Global.DB.ActivateAlias(actualAlias);
            return null;
        }

        /// <summary>
        /// Returns 0 when SODA_ANATYPE is empty. Otherwise the value goes through Convert.ToInt16,
        /// which throws on non-numeric text.
        /// </summary>
        public int GetSODAAnaType()
        {
            if (string.IsNullOrEmpty(Global.SocParam.GetParamValue("SODA_ANATYPE")))
            {
                return 0;
            }
            return Convert.ToInt16(Global.SocParam.GetParamValue("SODA_ANATYPE"));
        }

        /// <summary>
        /// Moves the file into a PROCESSED subfolder of its own folder, replacing any file of the
        /// same name there. A file that already sits in that folder is only logged. A failure adds
        /// an ErrorMoveFile entry, whose message is formatted with the source and target paths, and
        /// returns false.
        /// </summary>
        private bool CopyFileProcessed(string pSodaFileName, string jnl, SodaHeader sodaHeader, ref IList<SodaHeaderStatus> lstSodaHeaderStatus)
        {

            Log log = new Log();
            log.InitLog("ImportSoda", MethodBase.GetCurrentMethod().Name,
             Global.SocParam.SocShortName, Global.SocParam.ShortLabel(), Global.SocParam.CurrentBookyearNum.ToString());
            log.AddValue("file_name", pSodaFileName.Substring(pSodaFileName.LastIndexOf("\\") + 1));

            Log subLog = log;

            if (string.IsNullOrWhiteSpace(pSodaFileName))
            {
                return false;
            }

            string fileName = pSodaFileName.Substring(pSodaFileName.LastIndexOf("\\") + 1);
            // For "C:\in\f.xml" the target folder is "C:\in\PROCESSED\". Path.Combine with one
            // argument returns that string joined with the file name unchanged.
            string dirName = pSodaFileName.Substring(0, (pSodaFileName.LastIndexOf("\\") + 1)) + (@"PROCESSED\");
            if (pSodaFileName != Path.Combine(dirName + fileName))
            {
                try
                {
                    // create dir if required
                    if (!Directory.Exists(dirName))
                    {
                        Directory.CreateDirectory(dirName);
                    }

                    if (File.Exists(Path.Combine(dirName + fileName)))
                    {
                        File.Delete(Path.Combine(dirName + fileName));
                    }
                    subLog.AddValue("action", string.Format("Move file {0} to {1}", pSodaFileName, Path.Combine(dirName + fileName)));
                    File.Move(pSodaFileName, Path.Combine(dirName + fileName));
                    Logger.Debug<Coda>(subLog.AddValue("error_code", String.Empty).AddValue("error_message", String.Empty));
                }
                catch
                {
                    lstSodaHeaderStatus.Add(new SodaHeaderStatus(sodaHeader, TreatmentStatus.ErrorMoveFile,
                        string.Format(new PayrollMO().GetTreatmentStatus(Convert.ToInt16(TreatmentStatus.ErrorMoveFile), string.Empty),
                        pSodaFileName, Path.Combine(dirName + fileName))));
                    Logger.Error<Coda>(log.AddValue("error_code", string.Format("{0:1000}", Convert.ToInt16(TreatmentStatus.ErrorMoveFile))).
                           AddValue("error_message", string.Format(new PayrollMO().GetTreatmentStatus(Convert.ToInt16(TreatmentStatus.ErrorMoveFile), string.Empty),
                           pSodaFileName, Path.Combine(dirName + fileName))));
                    return false;
                }
            }
            else
            {
                subLog.AddValue("action", string.Format("File not moved {0} to {1}", pSodaFileName, Path.Combine(dirName + fileName)));
                Logger.Debug<Coda>(subLog.AddValue("error_code", String.Empty).AddValue("error_message", String.Empty));
            }
            return true;
        }
        /// <summary>
        /// Moves the PDF with the same base name from the PDF subfolder into the scanned-archive
        /// folder given by tools.GetDirOfScannedArchive. It renames the file to
        /// journal_period_docnumber_00.Pdf; journal "SAL", period "03" and document 20240012 give
        /// "SAL_03_20240012_00.Pdf". With no such PDF nothing moves and no Connect update happens.
        /// </summary>
        private bool CopyFilePdfProcessed(string pSodaFileName, string jnl, SodaHeader sodaHeader, ref IList<SodaHeaderStatus> lstSodaHeaderStatus)
        {

            Log log = new Log();
            log.InitLog("ImportSoda", MethodBase.GetCurrentMethod().Name,
             Global.SocParam.SocShortName, Global.SocParam.ShortLabel(), Global.SocParam.CurrentBookyearNum.ToString());
            log.AddValue("file_name", pSodaFileName.Substring(pSodaFileName.LastIndexOf("\\") + 1));

            Log subLog = log;

            if (string.IsNullOrWhiteSpace(pSodaFileName))
            {
                return false;
            }

          
            string dirFileName = pSodaFileName.Substring(0, pSodaFileName.LastIndexOf("\\") + 1) + @"PDF\";
            string fileName = Path.GetFileNameWithoutExtension(pSodaFileName) + ".pdf";
            string finalfileName = jnl.Trim() + "_" + sodaHeader.BookPeriod + "_" + sodaHeader.DocNumber.ToString() + "_00.Pdf";
            // The archive folder depends on the header's book year and period, so FinishImport
            // must run after ImportSoda_WBC has filled them in.
            string dirBasket = tools.GetDirOfScannedArchive(Tools.YearVal(sodaHeader.Bookyear), jnl.Trim(), sodaHeader.BookPeriod, true);

            if (File.Exists(Path.Combine(dirFileName + fileName)))
            {
                try
                {
                    // create dir if required
                    if (!Directory.Exists(dirBasket))
                    {
                        Directory.CreateDirectory(dirBasket);
                    }

                    if (File.Exists(Path.Combine(dirBasket + finalfileName)))
                    {
                        File.Delete(Path.Combine(dirBasket + finalfileName));
                    }
                    
                    subLog.AddValue("action", string.Format("Move file {0} to {1}", Path.Combine(dirFileName, fileName), Path.Combine(dirBasket, finalfileName)));
                    File.Move(Path.Combine(dirFileName + fileName), Path.Combine(dirBasket + finalfileName));
                    Logger.Debug<Coda>(subLog.AddValue("error_code", String.Empty).AddValue("error_message", String.Empty));
                }
                catch
                {
                    lstSodaHeaderStatus.Add(
                        new SodaHeaderStatus(sodaHeader, TreatmentStatus.ErrorMoveFile,
                        string.Format(new PayrollMO().GetTreatmentStatus(Convert.ToInt16(TreatmentStatus.ErrorMoveFile), string.Empty),
                        Path.Combine(dirFileName, fileName), Path.Combine(dirBasket, finalfileName)))
                        );
                    Logger.Error<Coda>(subLog.AddValue("error_code", string.Format("{0:1000}", Convert.ToInt16(TreatmentStatus.ErrorMoveFile))).
                           AddValue("error_message", string.Format(new PayrollMO().GetTreatmentStatus(Convert.ToInt16(TreatmentStatus.ErrorMoveFile), string.Empty),
                           Path.Combine(dirFileName, fileName), Path.Combine(dirBasket, finalfileName))));
                    // A failed move returns before the Connect update, so that update is tried
                    // only when the PDF reached the archive folder.
                    return false;
                }

                // The Connect update runs only when ParamWAP.Use is "YES", ignoring case and
                // surrounding spaces.
                if (Global.SocParam.GetParamValue("ParamWAP.Use").Trim().ToUpper() == "YES")
                {
                    string finalStatus = string.Empty;
                    subLog = log;
                    subLog.AddValue("action", "Send information to Connect");
                    // A nonzero return or any text left in finalStatus counts as failure and adds
                    // an ErrorConnect entry. The method still returns true in that case.
                    if (wbksCon.UpdateFileCOT(ref finalStatus, jnl.Trim(), "5", sodaHeader.DocNumber.ToString(), sodaHeader.Bookyear,
                    sodaHeader.BookPeriod, string.Empty, true, false, string.Empty, sodaHeader.GenDate.Year.ToString(), string.Empty, 2, ref subLog, false) != 0 || !string.IsNullOrWhiteSpace(finalStatus))
                    {
                        lstSodaHeaderStatus.Add(new SodaHeaderStatus(sodaHeader, TreatmentStatus.ErrorConnect,
                        string.Format(new PayrollMO().GetTreatmentStatus(Convert.ToInt16(TreatmentStatus.ErrorConnect), string.Empty),
                        finalfileName, finalStatus)));
                        Logger.Error<Coda>(log.AddValue("error_code", string.Format("{0:1000}", Convert.ToInt16(TreatmentStatus.ErrorConnect))).
                             AddValue("error_message", string.Format(new PayrollMO().GetTreatmentStatus(Convert.ToInt16(TreatmentStatus.ErrorConnect), string.Empty),
                             finalfileName, finalStatus)));
                    }
                    else
                    {
                        Logger.Debug<Coda>(subLog.AddValue("error_code", String.Empty).AddValue("error_message", String.Empty));
                    }
                }
            }
            else
            {
                subLog.AddValue("action", string.Format("File not moved {0} to {1}", Path.Combine(dirFileName, fileName), Path.Combine(dirBasket, finalfileName)));
                Logger.Debug<Coda>(subLog.AddValue("error_code", String.Empty).AddValue("error_message", String.Empty));
            }
            return true;
        }
    }
}
