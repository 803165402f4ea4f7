/*
 * Handles the follow-up work once a bank statement file (coda) has been imported, chiefly moving
 * that file and its matching PDF into a processed folder and putting a copy of the PDF in the
 * scanned archive. Folder templates may hold %YEAR% and %IBAN% placeholders. %YEAR% is filled from
 * the year folder of the source file, and %IBAN% from the account number plus currency and
 * business-account suffixes. Copy and move failures do not throw: they are appended to the
 * caller's lstCodaHeaderStatus list as CodaHeaderStatus entries and logged. The database helpers
 * each save the active alias, seek a journal or operation code, and restore the alias before
 * returning, so callers keep their cursor context. The remaining helpers turn a DDMMYYYY date into
 * a two-digit period, build RTF text and swap in keyword-matched third parties.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using PriteRix.Classes;
using PriteRix.CodaObject;
using Log = PriteRix.Classes.Logger.Log;

namespace PriteRix
{
    public partial class Coda
    {
        #region function

        /// <summary>
        /// Get limit string
        /// </summary>
        /// <param name="sValue">input string</param>
        /// <param name="count">string length</param>
        /// <returns></returns>
        public string LastChar(string sValue, int count)
        {
            // Returns the input unchanged when it is null or not longer than count; otherwise
            // keeps the last count characters, e.g. ("ABCDEF", 3) gives "DEF".
            if (sValue == null || sValue.Length <= count)
                return sValue;
            return sValue.Substring(sValue.Length - count);
        }

        /// <summary>
        /// Move processed coda file and save last coda file
        /// </summary>
        /// <param name="codaHeaderStatus"></param>
        /// <param name="lstCodaHeaderStatus"></param>
        private void FinishImport(CodaHeaderStatus codaHeaderStatus, ref IList<CodaHeaderStatus> lstCodaHeaderStatus)
        {
            // Only headers that reached one of these final statuses are archived; any other status
            // leaves the file in place and LastCodaFile untouched.
            if (codaHeaderStatus.Status == TreatmentStatus.ErrorAnalytical || codaHeaderStatus.Status == TreatmentStatus.Treated || codaHeaderStatus.Status == TreatmentStatus.ErrorBalanceJournal || codaHeaderStatus.Status == TreatmentStatus.ErrorConnect || codaHeaderStatus.Status == TreatmentStatus.ErrorMoveFile || codaHeaderStatus.Status == TreatmentStatus.ErrorEmpty)
            {
                // The move runs only when the PROCES item of the CODA_PARAMFILE option list is
                // exactly "TRUE". Its boolean result is not checked, so failures show up only
                // through entries added to lstCodaHeaderStatus.
                if (this.Tools.GetItemValueInList(this.Global.SocParam.GetParamValue("CODA_PARAMFILE"), "PROCES") == "TRUE")
                    CopyFileCodaProcessed(codaHeaderStatus.CodaHeader.FilePath, codaHeaderStatus.CodaHeader.DocNumber.ToString(), codaHeaderStatus.CodaHeader.BankReference, codaHeaderStatus.CodaHeader.BusinessAccount, codaHeaderStatus.CodaHeader.ISOCountry, codaHeaderStatus.CodaHeader ,ref lstCodaHeaderStatus);

                // LastCodaFile is saved for every final status, whether or not the file was moved.
                this.Global.SocParam.SaveParamNewSoc("LastCodaFile", codaHeaderStatus.CodaHeader.FilePath, true);
            }
        }

        /// <summary>
        /// Return comm operation
        /// </summary>
        /// <param name="codeOp">operation code</param>
        /// <returns>Freeltext</returns>
        public string ReturnCodeOperation(string codeOp)
        {
            // The active alias is saved so it can be restored at the end, because the lookup
            // switches to the OPCODA table.
            string saveAlias = this.Global.DB.GetCurrentAlias();
            string Message = string.Empty;
            this.Global.DB.ActivateAlias("OPCODA");
            this.Global.DB.MoveTop();

            // Operation codes are keyed as 10-character fields, so the code is right-padded with
            // spaces before seeking. When no row matches, the method returns an empty string.
            if (this.Global.DB.SeekKey(codeOp.PadRight(10), false, ""))
            {
                // Language "F" reads F_DESC; any other language reads N_DESC.
                if (Language == "F")
                {
                    // A description equal to the OPCODE field counts as having no real text. The
                    // message is then built from MsgT(50) plus the item of the MsgT(40) list keyed
                    // by the first two characters of the code, so codeOp must hold at least two
                    // characters.
                    if (this.Global.DB.GetFieldValue("F_DESC") == this.Global.DB.GetFieldValue("OPCODE"))
                        Message = MsgT(50) + this.Tools.GetItemValueInList(MsgT(40), codeOp.Substring(0, 2)) + " (" + codeOp + ")";
                    else
                        Message = this.Global.DB.GetStringValue("F_DESC").Trim() + " (" + codeOp + ")";
                }
                else
                {
                    if (this.Global.DB.GetFieldValue("N_DESC") == this.Global.DB.GetFieldValue("OPCODE"))
                        Message = MsgT(50) + this.Tools.GetItemValueInList(MsgT(40), codeOp.Substring(0, 2)) + " (" + codeOp + ")";
                    else
                        Message = this.Global.DB.GetStringValue("N_DESC").Trim() + " (" + codeOp + ")";
                }
            }
            // The caller's alias is restored on every path that reaches the end.
            this.Global.DB.ActivateAlias(saveAlias);
            return Message;
        }

        /// <summary>
        /// Copy scanned attachment
        /// </summary>
        /// <param name="pCodaFileName"></param>
        /// <param name="pBY"></param>
        /// <param name="pDbkCode"></param>
        /// <param name="pDateDoc"></param>
        /// <param name="pDocNumber"></param>
        /// <param name="pSilent"></param>
        /// <param name="Iban"></param>
        /// <param name="businessAccount"></param>
        /// <param name="currency"></param>
        /// <param name="codaHeader"></param>
        /// <param name="lstCodaHeaderStatus"></param>
        /// <returns></returns>
        private string CopyFilePdfProcessed(string pCodaFileName, int pBY, string pDbkCode, string pDateDoc, string pDocNumber, bool pSilent, string Iban, string businessAccount, string currency, CodaHeader codaHeader, ref IList<CodaHeaderStatus> lstCodaHeaderStatus)
        {
            // One log record is shared by every step below, and each AddValue updates it before it
            // is written by Debug or Error.
            Log log = new Log();
            log.InitLog("ImportCoda", System.Reflection.MethodBase.GetCurrentMethod().Name, this.Global.SocParam.SocShortName, this.Global.SocParam.ShortLabel(), this.Global.SocParam.CurrentBookyearNum.ToString());
            // Logs the file name of the PathFile member, taking everything after its last
            // backslash.
            log.AddValue("file_name", PathFile.Substring(PathFile.LastIndexOf(@"\") + 1));
            log.AddValue("pdf_file_name", pCodaFileName.Substring(pCodaFileName.LastIndexOf(@"\") + 1));

            string bankName = string.Empty;
            string sFileCopied = string.Empty;
            string sIBAN = string.Empty;
            string sPathCopied = string.Empty;
            string sPathPdf = string.Empty;

            // The raw account number is first converted by NumBnkToIban. Spaces and dashes are
            // stripped only further down.
            Iban = NumBnkToIban(Iban);
            pCodaFileName = pCodaFileName.Trim();

            // The expected PDF has the same base name as the coda file, e.g. "C:\IN\STMT01.COD"
            // gives "STMT01.pdf".
            sFileCopied = Path.GetFileNameWithoutExtension(pCodaFileName) + ".pdf";
            // The PathPDF member takes priority; the PROCESPDF item of CODA_PARAMFILE is the
            // fallback. A trailing backslash is then ensured, because later paths are built by
            // string concatenation.
            sPathCopied = PathPDF;
            if (string.IsNullOrEmpty(sPathCopied))
                sPathCopied = this.Tools.GetItemValueInList(this.Global.SocParam.GetParamValue("CODA_PARAMFILE").Trim(), "PROCESPDF");
            if (!string.IsNullOrWhiteSpace(sPathCopied) && sPathCopied.LastIndexOf(@"\") != (sPathCopied.Length - 1))
                sPathCopied = sPathCopied + @"\";

            // %YEAR% is resolved from the source file's own folder. Template "C:\CODA\%YEAR%\"
            // puts %YEAR% at position 8; for file "C:\CODA\2023\A.COD" the uppercased folder
            // "C:\CODA\2023\" shares the 8-character prefix and holds "2023" followed by a
            // backslash, so 2023 is used.
            if (sPathCopied.Contains("%YEAR%"))
            {
                string sDefaultPath = this.PathCoda;
                if (string.IsNullOrEmpty(sDefaultPath))
                    sDefaultPath = this.Tools.GetItemValueInList(this.Global.SocParam.GetParamValue("CODA_PARAMFILE"), "DEFAULT").ToUpper().Trim();
                int PosK = sDefaultPath.IndexOf("%YEAR%");
                // PosK must be greater than zero, so a template that begins with %YEAR% or lacks
                // it fails. Every failed check in this block returns an empty string, and then no
                // PDF is copied and Connect is not called.
                if (PosK > 0)
                {
                    string sCurrentPath = System.IO.Path.GetDirectoryName(pCodaFileName).ToUpper() + @"\";
                    // Ensures the folder string is long enough for four year digits plus the
                    // backslash that must follow them.
                    if ((sCurrentPath.Length - 1) >= PosK + 4)
                    {
                        if (sDefaultPath.Substring(0, PosK) == sCurrentPath.Substring(0, PosK))
                        {
                            int yearPath = 0;
                            if (int.TryParse(sCurrentPath.Substring(PosK, 4), out yearPath))
                            {
                                // Only years 2001 through 2098 that are followed by a backslash
                                // are accepted.
                                if (yearPath > 2000 && yearPath < 2099 && sCurrentPath.Substring(PosK + 4, 1) == @"\")
                                {
                                    sPathCopied = sPathCopied.Replace("%YEAR%", yearPath.ToString());
                                }
                                else
                                    return string.Empty;
                            }
                            else
                            {
                                return string.Empty;
                            }
                        }
                        else
                        {
                            return string.Empty;
                        }
                    }
                    else
                    {
                        return string.Empty;
                    }
                }
                else
                {
                    return string.Empty;
                }
            }

            // sIBAN keeps dashes and is used later for the bank-name lookup. Iban loses both
            // spaces and dashes and becomes the folder token.
            sIBAN = Iban.Replace(" ", "");
            Iban = Iban.Replace(" ", "").Replace("-", "").Trim();
            if (sPathCopied.Contains("%IBAN%"))
            {

                // Folder token rules: a non-EUR currency adds "-USD" (or whatever the code is). A
                // business account forces an explicit currency and then appends the account, e.g.
                // "BE123456" with EUR and account "A1" gives "BE123456-EUR-A1", and with USD gives
                // "BE123456-USD-A1".
                if (!string.IsNullOrWhiteSpace(currency) && currency.Trim() != "EUR")
                {
                    Iban = Iban + "-" + currency.Trim();
                }
                if (!string.IsNullOrWhiteSpace(businessAccount))
                {
                    if (string.IsNullOrWhiteSpace(currency) || currency.Trim() == "EUR")
                        Iban += "-" + "EUR";
                    Iban = Iban + "-" + businessAccount.Trim();
                }

                sPathCopied = sPathCopied.Replace("%IBAN%", Iban);
            }   
            

            // Without a PDF in the processed folder there is nothing to attach, so the method
            // returns an empty string.
            if (!File.Exists(Path.Combine(sPathCopied, sFileCopied)))       //Check the pdf file exists in processed location
            {
                return string.Empty;
            }

            // The archive name is journal_period_document_00.Pdf, e.g. journal "BQ1", period "03",
            // document "12" gives "BQ1_03_12_00.Pdf".
            string sPathAttachement = pDbkCode.Trim() + "_" + DateToNumPer(pDateDoc) + "_" + pDocNumber.Trim() + "_00.Pdf";

            // Asks Tools for the scanned-archive folder for this book year, journal and period,
            // then ensures a trailing backslash as above.
            sPathPdf = this.Tools.GetDirOfScannedArchive(pBY, pDbkCode.Trim(), DateToNumPer(pDateDoc), true);        //Get the location of scanned location
            if (!string.IsNullOrWhiteSpace(sPathPdf) && sPathPdf.LastIndexOf(@"\") != (sPathPdf.Length - 1))         //If not end with \
                sPathPdf = sPathPdf + @"\";    
            
            // When the processed folder and the archive folder are the same string, the copy is
            // skipped, but the Connect update below still runs.
            if (sPathCopied != sPathPdf)                                    //Check not the same path scanned vs processed
            {
                try
                {
                    if (!Directory.Exists(sPathPdf))    //Create directory when not exists
                        Directory.CreateDirectory(sPathPdf);

                    // File.Copy without the overwrite flag throws if the target exists, so an
                    // older archive copy is deleted first.
                    if (System.IO.File.Exists(Path.Combine(sPathPdf + sPathAttachement)))               //Delete scanned file when exists
                        System.IO.File.Delete(Path.Combine(sPathPdf + sPathAttachement));

                    log.AddValue("action", string.Format("Copy pdf file {0} to {1}", Path.Combine(sPathCopied + sFileCopied), Path.Combine(sPathPdf + sPathAttachement)));
                    System.IO.File.Copy(Path.Combine(sPathCopied + sFileCopied), Path.Combine(sPathPdf + sPathAttachement));
                    Logger.Debug<Coda>(log.AddValue("error_code", "").AddValue("error_message", ""));

                }
                catch
                {
                    // A failed copy is recorded as ErrorMoveFile and logged. The method carries on
                    // and still returns the attachment name.
                    lstCodaHeaderStatus.Add(new CodaHeaderStatus(codaHeader, CodaObject.TreatmentStatus.ErrorMoveFile, string.Format(GetTreatmentStatus(Convert.ToInt16(CodaObject.TreatmentStatus.ErrorMoveFile)), Path.Combine(sPathCopied + sFileCopied), Path.Combine(sPathPdf + sPathAttachement))));
                    Logger.Error<Coda>(log.AddValue("error_code", string.Format("{0:1000}", Convert.ToInt16(CodaObject.TreatmentStatus.ErrorMoveFile))).AddValue("error_message", string.Format(GetTreatmentStatus(Convert.ToInt16(CodaObject.TreatmentStatus.ErrorMoveFile)), Path.Combine(sPathCopied + sFileCopied), Path.Combine(sPathPdf + sPathAttachement))));
                }
            }


            // Connect is notified only when the company parameter ParamWAP.Use equals "YES",
            // ignoring case and spaces.
            if (this.Global.SocParam.GetParamValue("ParamWAP.Use").Trim().ToUpper() == "YES" &&
                !string.IsNullOrWhiteSpace(sPathAttachement))
            {
                string ErrMessage = string.Empty;
                // The label starts from the IBAN. When the journal's BIC yields a bank name
                // through its country (first two characters) and characters five to seven, the
                // label becomes that name plus the last four IBAN characters. This requires sIBAN
                // to be at least seven characters long.
                if (!string.IsNullOrEmpty(sIBAN))
                {
                    string BIC = GetBic(pDbkCode);
                    if (!string.IsNullOrWhiteSpace(BIC))
                        bankName = this.Tools.GetBankName(sIBAN.Substring(0, 2), sIBAN.Substring(4, 3), BIC);
                    if (string.IsNullOrEmpty(bankName))
                        bankName = sIBAN;
                    else
                        bankName += " " + sIBAN.Substring(sIBAN.Length - 4, 4);
                }
                // The folder sent to UpdateFileCOT is the bank label, or the journal code when no
                // label exists, plus a backslash and the last four characters of the period label.
                string PerLib = this.Tools.GetPerLib(this.Global.SocParam.CurrentBookyearNum, DateToNumPer(pDateDoc));
                log.AddValue("action", "Send information to Connect");
                Int32 nRet = this.wbksCon.UpdateFileCOT(ref ErrMessage, pDbkCode.Trim(), "4", pDocNumber, this.Tools.ValYear(pBY), DateToNumPer(pDateDoc), string.Empty, true, false, string.Empty, (!String.IsNullOrEmpty(bankName) ? bankName : pDbkCode.Trim()) + @"\" + PerLib.Substring(PerLib.Length - 4, 4), string.Empty, 1, ref log, false);
                // A non-zero return or any error text counts as failure and is recorded as
                // ErrorConnect with the attachment name and message.
                if (nRet != 0 || !String.IsNullOrWhiteSpace(ErrMessage))
                {
                    lstCodaHeaderStatus.Add(new CodaHeaderStatus(codaHeader, CodaObject.TreatmentStatus.ErrorConnect, string.Format(GetTreatmentStatus(Convert.ToInt16(CodaObject.TreatmentStatus.ErrorConnect)), sPathAttachement, ErrMessage)));
                    Logger.Error<Coda>(log.AddValue("error_code", string.Format("{0:1000}", Convert.ToInt16(CodaObject.TreatmentStatus.ErrorConnect))).AddValue("error_message", string.Format(GetTreatmentStatus(Convert.ToInt16(CodaObject.TreatmentStatus.ErrorConnect)), sPathAttachement, ErrMessage)));
                }
                else
                {
                    Logger.Debug<Coda>(log.AddValue("error_code", "").AddValue("error_message", ""));
                }
            }

            // The attachment name is returned even when the copy or the Connect call failed; those
            // failures are reported only through lstCodaHeaderStatus.
            return sPathAttachement;
        }

        /// <summary>
        /// Copy file coda
        /// </summary>
        /// <param name="pCodaFileName"></param>
        /// <param name="pNumExtrait"></param>
        /// <param name="Iban"></param>
        /// <param name="businessAccount"></param>
        /// <param name="currency"></param>
        /// <param name="codaHeader"></param>
        /// <param name="lstCodaHeaderStatus"></param>
        /// <returns></returns>
        private bool CopyFileCodaProcessed(string pCodaFileName, string pNumExtrait, string Iban, string businessAccount, string currency, CodaHeader codaHeader, ref IList<CodaHeaderStatus> lstCodaHeaderStatus)
        {
            Log log = new Log();
            log.InitLog("ImportCoda", System.Reflection.MethodBase.GetCurrentMethod().Name, this.Global.SocParam.SocShortName, this.Global.SocParam.ShortLabel(), this.Global.SocParam.CurrentBookyearNum.ToString());
            log.AddValue("file_name", pCodaFileName.Substring(pCodaFileName.LastIndexOf(@"\") + 1));

            // A blank file name ends the method with false before any path work.
            if (string.IsNullOrWhiteSpace(pCodaFileName))
                return false;

            Iban = NumBnkToIban(Iban);
            string sFileCopied = pCodaFileName.Substring(pCodaFileName.LastIndexOf(@"\") + 1);

            // The PathProcess member takes priority; the PROCESPATH item of CODA_PARAMFILE is the
            // fallback.
            string sPathCopied = PathProcess;
            if (string.IsNullOrEmpty(sPathCopied))
                sPathCopied = this.Tools.GetItemValueInList(this.Global.SocParam.GetParamValue("CODA_PARAMFILE"), "PROCESPATH");

            if (!string.IsNullOrWhiteSpace(sPathCopied) && sPathCopied.LastIndexOf(@"\") != (sPathCopied.Length - 1))
                sPathCopied = sPathCopied + @"\";


            // The default import template (PathCoda, else the DEFAULT item, uppercased) and the
            // uppercased source folder are computed once. The PDF step reuses them to resolve
            // %YEAR% in the same way.
            string sDefaultPath = PathCoda;
            if (string.IsNullOrEmpty(sDefaultPath))
                sDefaultPath = this.Tools.GetItemValueInList(this.Global.SocParam.GetParamValue("CODA_PARAMFILE"), "DEFAULT").ToUpper().Trim();
            int PosK = sDefaultPath.IndexOf("%YEAR%");
            string sCurrentPath = Path.GetDirectoryName(pCodaFileName).ToUpper() + @"\";
            int yearPath = 0;

            Logger.Debug<Coda>(log.AddValue("error_code", "").AddValue("error_message", "pCodaFileName:" + pCodaFileName + "|PathProcess:" + PathProcess + "|sPathCopied:" + sPathCopied + "|PathCoda:" + PathCoda + "|defaultPath:" + sDefaultPath + "|currentPath:" + sCurrentPath + "|postYear:" + PosK.ToString()));
            // tracep collects a marker for each check that passed and is logged after the block,
            // showing which test stopped the year resolution.
            string tracep = "";
            // Uses the same year checks as CopyFilePdfProcessed, but a failed check does not abort
            // here. It removes the "%YEAR%\" segment, so the file goes to the parent folder. Only
            // a placeholder followed by a backslash is removed this way.
            if (sPathCopied.Contains("%YEAR%"))
            {
                tracep += "Contains %YEAR%|";
                if (PosK > 0)
                {
                    tracep += "postYear > 0|";
                    if ((sCurrentPath.Length - 1) >= PosK + 4)
                    {
                        tracep += "currentPath.Length - 1 >= (postYear + 4)|";
                        if (sDefaultPath.Substring(0, PosK) == sCurrentPath.Substring(0, PosK))
                        {
                            tracep += "==|";
                            if (int.TryParse(sCurrentPath.Substring(PosK, 4), out yearPath))
                            {
                                tracep += "yearPath" + yearPath.ToString() + "|";
                                if (yearPath > 2000 && yearPath < 2099 && sCurrentPath.Substring(PosK + 4, 1) == @"\")
                                {
                                    tracep += "yearPath > 2000 && yearPath < 2099|";
                                    sPathCopied = sPathCopied.Replace("%YEAR%", yearPath.ToString());
                                }
                                else
                                    sPathCopied = sPathCopied.Replace(@"%YEAR%\", "");
                            }
                            else
                                sPathCopied = sPathCopied.Replace(@"%YEAR%\", "");
                        }
                        else
                            sPathCopied = sPathCopied.Replace(@"%YEAR%\", "");
                    }
                    else
                        sPathCopied = sPathCopied.Replace(@"%YEAR%\", "");
                }
                else
                    sPathCopied = sPathCopied.Replace(@"%YEAR%\", "");
            }
            Logger.Debug<Coda>(log.AddValue("error_code", "").AddValue("error_message", tracep + "|sPathCopied:" + sPathCopied));
            string sPathProcAttachement = string.Empty;

            // The stripped IBAN and any currency or account suffixes added next are also what the
            // PDF step below puts in place of %IBAN%. Those suffixes are present only when this
            // processed path itself contained %IBAN%.
            Iban = Iban.Replace(" ", "").Replace("-", "").Trim();
            if (sPathCopied.Contains("%IBAN%"))
            {

                if (!string.IsNullOrWhiteSpace(currency) && currency.Trim() != "EUR")
                {
                    Iban = Iban + "-" + currency.Trim();
                }
                if (!string.IsNullOrWhiteSpace(businessAccount))
                {
                    if (string.IsNullOrWhiteSpace(currency) || currency.Trim() == "EUR")
                        Iban += "-" + "EUR";
                    Iban = Iban + "-" + businessAccount.Trim();
                }

                sPathCopied  = sPathCopied.Replace("%IBAN%", Iban);
            }
            
            // When the file already sits at its destination, nothing is moved and only the skip is
            // logged.
            if (pCodaFileName != Path.Combine(sPathCopied, sFileCopied))
            {
                try
                {
                    if (!Directory.Exists(sPathCopied))    //Create directory when not exists
                        Directory.CreateDirectory(sPathCopied);

                    // File.Move throws if the destination exists, so an earlier copy with the same
                    // name is removed first.
                    if (System.IO.File.Exists(Path.Combine(sPathCopied + sFileCopied)))          //Delete file when exists
                        System.IO.File.Delete(Path.Combine(sPathCopied + sFileCopied));

                    log.AddValue("action", string.Format("Move file {0} to {1}", pCodaFileName, Path.Combine(sPathCopied + sFileCopied)));
                    System.IO.File.Move(pCodaFileName, Path.Combine(sPathCopied + sFileCopied));
                    Logger.Debug<Coda>(log.AddValue("error_code", "").AddValue("error_message", ""));
                }
                catch
                {
                    // A failed move is recorded as ErrorMoveFile and ends the method with false,
                    // so the PDF step is not attempted.
                    lstCodaHeaderStatus.Add(new CodaHeaderStatus(codaHeader, TreatmentStatus.ErrorMoveFile, string.Format(GetTreatmentStatus(Convert.ToInt16(TreatmentStatus.ErrorMoveFile)), pCodaFileName, Path.Combine(sPathCopied + sFileCopied))));
                    Logger.Error<Coda>(log.AddValue("error_code", string.Format("{0:1000}", Convert.ToInt16(CodaObject.TreatmentStatus.ErrorMoveFile))).AddValue("error_message", string.Format(GetTreatmentStatus(Convert.ToInt16(CodaObject.TreatmentStatus.ErrorMoveFile)), pCodaFileName, Path.Combine(sPathCopied + sFileCopied))));
                    return false;
                }
            }
            else
            {
                log.AddValue("action", string.Format("File not moved {0} to {1}", pCodaFileName, Path.Combine(sPathCopied + sFileCopied)));
                Logger.Debug<Coda>(log.AddValue("error_code", "").AddValue("error_message", ""));
            }
            // The matching PDF travels along only when the PROCESSCAN item is exactly "TRUE". Its
            // destination is the same resolved processed folder as the coda file.
            if (this.Tools.GetItemValueInList(this.Global.SocParam.GetParamValue("CODA_PARAMFILE"), "PROCESSCAN").Trim() == "TRUE")
            {
                // The name comes from the original coda file name with a ".pdf" extension.
                sFileCopied = Path.GetFileNameWithoutExtension(pCodaFileName) + ".pdf";
                sPathProcAttachement = PathPDF;
                if (string.IsNullOrEmpty(sPathProcAttachement))
                    sPathProcAttachement = this.Tools.GetItemValueInList(this.Global.SocParam.GetParamValue("CODA_PARAMFILE"), "PROCESPDF").Trim();
                sPathProcAttachement = sPathProcAttachement.Replace("%IBAN%", Iban);
                if (!string.IsNullOrWhiteSpace(sPathProcAttachement) && sPathProcAttachement.LastIndexOf(@"\") != (sPathProcAttachement.Length - 1))
                    sPathProcAttachement = sPathProcAttachement + @"\";

                Logger.Debug<Coda>(log.AddValue("error_code", "").AddValue("error_message", "pCodaFileName:" + pCodaFileName + "|PathProcess:" + PathProcess + "|sPathCopied:" + sPathCopied + "|PathCoda:" + PathCoda + "|defaultPath:" + sDefaultPath + "|currentPath:" + sCurrentPath + "|postYear:" + PosK.ToString() + "|sFileCopied:" + sFileCopied + "|PathPDF:" + PathPDF + "|sPathPdf:" + sPathProcAttachement));
                tracep = "";
                // Year resolution here clears the whole source path on any failed check. An empty
                // path skips the PDF move, and the method still returns true.
                if (sPathProcAttachement.Contains("%YEAR%"))
                {
                    tracep += "Contains %YEAR%|";
                    if (PosK > 0)
                    {
                        tracep += "postYear > 0|";
                        if ((sCurrentPath.Length - 1) >= PosK + 4)
                        {
                            tracep += "currentPath.Length - 1 >= (postYear + 4)|";
                            if (sDefaultPath.Substring(0, PosK) == sCurrentPath.Substring(0, PosK))
                            {
                                tracep += "==|";
                                if (int.TryParse(sCurrentPath.Substring(PosK, 4), out yearPath))
                                {
                                    tracep += "yearPath" + yearPath.ToString() + "|";
                                    if (yearPath > 2000 && yearPath < 2099 && sCurrentPath.Substring(PosK + 4, 1) == @"\")
                                    {
                                        tracep += "yearPath > 2000 && yearPath < 2099|";
                                        sPathProcAttachement = sPathProcAttachement.Replace("%YEAR%", yearPath.ToString());
                                    }
                                    else
                                        sPathProcAttachement = string.Empty;
                                }
                                else
                                    sPathProcAttachement = string.Empty;
                            }
                            else
                                sPathProcAttachement = string.Empty;
                        }
                        else
                            sPathProcAttachement = string.Empty;
                    }
                    else
                        sPathProcAttachement = string.Empty;
                }
                Logger.Debug<Coda>(log.AddValue("error_code", "").AddValue("error_message", tracep + "|sPathPdf:" + sPathProcAttachement));

                // A missing PDF is not an error: the block is skipped and the method returns true.
                if (!string.IsNullOrWhiteSpace(sPathProcAttachement) && System.IO.File.Exists(Path.Combine(sPathProcAttachement, sFileCopied)))                //Validated if exists pdf file
                {
                  // Compared case-insensitively, so a source and destination that differ only in
                  // letter case are treated as the same place and nothing is moved.
                  if (sPathProcAttachement.ToUpper() != sPathCopied.ToUpper())                                                                               //Validated not the same location              
                    {
                        try
                        {
                            if (!Directory.Exists(sPathCopied))    //Create directory when not exists
                                Directory.CreateDirectory(sPathCopied);

                            // The destination PDF is deleted first, because File.Move would fail
                            // if it already existed.
                            if (System.IO.File.Exists(Path.Combine(sPathCopied + sFileCopied)))             //Delete fil when file exists
                                System.IO.File.Delete(Path.Combine(sPathCopied + sFileCopied));

                            log.AddValue("action", string.Format("Move file {0} to {1}", Path.Combine(sPathProcAttachement, sFileCopied), Path.Combine(sPathCopied, sFileCopied)));
                            // The source path is built by concatenating strings, which relies on
                            // the trailing backslash added to the PDF folder above.
                            System.IO.File.Move(Path.Combine(sPathProcAttachement + sFileCopied), Path.Combine(sPathCopied + sFileCopied));
                            Logger.Debug<Coda>(log.AddValue("error_code", "").AddValue("error_message", ""));
                        }
                        catch
                        {
                            // A failed PDF move is recorded as ErrorMoveFile and returns false,
                            // even though the coda file itself was already moved.
                            lstCodaHeaderStatus.Add(new CodaHeaderStatus(codaHeader, TreatmentStatus.ErrorMoveFile, string.Format(GetTreatmentStatus(Convert.ToInt16(TreatmentStatus.ErrorMoveFile)), Path.Combine(sPathProcAttachement, sFileCopied), Path.Combine(sPathCopied, sFileCopied))));
                            Logger.Error<Coda>(log.AddValue("error_code", string.Format("{0:1000}", Convert.ToInt16(CodaObject.TreatmentStatus.ErrorMoveFile))).AddValue("error_message", string.Format(GetTreatmentStatus(Convert.ToInt16(CodaObject.TreatmentStatus.ErrorMoveFile)), Path.Combine(sPathProcAttachement, sFileCopied), Path.Combine(sPathCopied, sFileCopied))));
                            return false;
                        }

                    }
                    else
                    {
                        log.AddValue("action", string.Format("File not moved {0} to {1}", Path.Combine(sPathProcAttachement, sFileCopied), Path.Combine(sPathCopied, sFileCopied)));
                        Logger.Debug<Coda>(log.AddValue("error_code", "").AddValue("error_message", ""));
                    }
                }
            
            }

            // True means the coda file was moved or already in place, and any PDF move that was
            // tried succeeded.
            return true;
        }


        /// <summary>
        /// Get BIC
        /// </summary>
        /// <param name="the_DbkID">Code journal</param>
        /// <returns>BIC</returns>
        private string GetBic(string the_DbkID)
        {
            string Ret = string.Empty;

            // An empty journal code returns an empty BIC without touching the database.
            if (string.IsNullOrEmpty(the_DbkID))
                return Ret;

            string saveAlias = this.Global.DB.GetCurrentAlias();

            // The journal table is opened through the BROWSEJNL query, positioned at the top and
            // searched by journal code.
            this.Global.DB.AddQuery("DBK", "BROWSEJNL", "JNL", "", 0, "", "", "NO_COMMENT");
            this.Global.DB.ActivateQuery("BROWSEJNL");
            this.Global.DB.MoveTop();

            if (this.Global.DB.SeekKey(the_DbkID, false, ""))
            {
                // The BIC is the BICIBAN item of the journal's DBKOPT option list. It stays empty
                // when the journal is not found.
                Ret = this.Tools.GetItemValueInList(this.Global.DB.GetFieldValue("DBKOPT"), "BICIBAN");
            }
            // Restores the alias that was active before the query was switched in.
            this.Global.DB.ActivateAlias(saveAlias);
            return Ret;
        }


        /// <summary>
        /// Get boolean for use coda number 
        /// </summary>
        /// <param name="the_DbkID">Code journal</param>
        /// <returns>boolean</returns>
        private bool GetSequenceHeader(string the_DbkID)
        {
            // False is the default for an empty code or a journal that is not found.
            bool Ret = false;

            if (string.IsNullOrEmpty(the_DbkID))
                return Ret;

            string saveAlias = this.Global.DB.GetCurrentAlias();

            // Uses the same BROWSEJNL lookup and alias restore as GetBic.
            this.Global.DB.AddQuery("DBK", "BROWSEJNL", "JNL", "", 0, "", "", "NO_COMMENT");
            this.Global.DB.ActivateQuery("BROWSEJNL");
            this.Global.DB.MoveTop();

            if (this.Global.DB.SeekKey(the_DbkID, false, ""))
            {
                // True only when the trimmed CODANUM item of DBKOPT is exactly "TRUE"; the
                // comparison is case-sensitive.
                Ret = this.Tools.GetItemValueInList(this.Global.DB.GetFieldValue("DBKOPT"), "CODANUM").Trim() == "TRUE";
            }
            this.Global.DB.ActivateAlias(saveAlias);
            return Ret;
        }

        /// <summary>
        /// Get journal currency
        /// </summary>
        /// <param name="the_DbkID">Code journal</param>
        /// <returns>Curency</returns>
        private string GetJournalCurrency(string the_DbkID)
        {
            // The company currency is the starting value and also the result for an empty journal
            // code.
            string Ret = this.Global.SocParam.SocCurrency();

            if (string.IsNullOrEmpty(the_DbkID))
                return Ret;

            string saveAlias = this.Global.DB.GetCurrentAlias();

            this.Global.DB.AddQuery("DBK", "BROWSEJNL", "JNL", "", 0, "", "", "NO_COMMENT");
            this.Global.DB.ActivateQuery("BROWSEJNL");
            this.Global.DB.MoveTop();

            if (this.Global.DB.SeekKey(the_DbkID, false, ""))
            {
                // The DEV item of the journal options overrides it. When that item is blank or the
                // journal is not found, the company currency is returned again.
                Ret = this.Tools.GetItemValueInList(this.Global.DB.GetFieldValue("DBKOPT"), "DEV").Trim();
            }
            this.Global.DB.ActivateAlias(saveAlias);

            if (!string.IsNullOrWhiteSpace(Ret))
                return Ret;

            return this.Global.SocParam.SocCurrency();
        }

        /// <summary>
        /// Get bank name
        /// </summary>
        /// <param name="country">Code country</param>
        /// <param name="prefix">Code prefix</param>
        /// <param name="bic">Code bic</param>
        /// <returns>Bank name</returns>
        public string GetBankName(string country, string prefix, string bic)
        {
            // Passes straight to Tools.GetBankName with no extra handling.
            return this.Tools.GetBankName(country, prefix, bic);
        }

        /// <summary>
        /// Get period from date
        /// </summary>
        /// <param name="dateText">date value</param>
        /// <returns>string</returns>
        public string DateToNumPer(string dateText)
        {
            // dateText must be DDMMYYYY: characters 0-1 are the day, 2-3 the month and 4-7 the
            // year, so "15032023" becomes 15 March 2023. The date goes through DateToPer and back
            // through PerToDate, which yields that period's date string. Non-numeric text makes
            // Convert.ToInt16 throw.
            string iDate = this.Tools.PerToDate(this.Tools.DateToPer(new DateTime(Convert.ToInt16(dateText.Substring(4, 4)), Convert.ToInt16(dateText.Substring(2, 2)), Convert.ToInt16(dateText.Substring(0, 2)))), false);
            // PerDate returns the book year's period dates joined as 8-character blocks. The index
            // of the matching block becomes the period number.
            string sDates = this.Global.SocParam.PerDate(this.Global.SocParam.CurrentBookyearNum);
            for (int i = 0; i < sDates.Length / 8; i++)
            {
                // A match at block 3 gives "03". Blocks 0 and 1 both give "01", and no match gives
                // an empty string.
                if (sDates.Substring(i * 8, 8) == iDate)
                {
                    if (i != 0)
                        return string.Format("{0:00}", (i));
                    else
                        return "01";
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// convert string to RTF
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private String ConvertStringToRTF(String input)
        {
            // A temporary RichTextBox produces the RTF markup for blue, bold, 10-point Arial text.
            // The using block disposes the control once Rtf has been read.
            using (RichTextBox rtBox = new RichTextBox())
            {
                rtBox.ForeColor = System.Drawing.Color.Blue;
                rtBox.Font = new System.Drawing.Font("Arial", 10, System.Drawing.FontStyle.Bold);
                rtBox.Text = input;

                return rtBox.Rtf;
            }
        }

        /// <summary>
        /// Manage key word to replaced passed values in freetext or message by validated values
        /// </summary>
        /// <param name="codaLine">Coda line</param>
        /// <param name="IsKeyWord">Boolean to determine if is used in freetext</param>
        /// <param name="IsKeyWordInfo">Boolean to determine if is used in message</param>
        private void ManageKeyWord(ref CodaLine codaLine, bool IsKeyWord, bool IsKeyWordInfo)
        {
            // Keywords are applied only to lines whose third-party account still equals the
            // CODA_WAITIMPUT parameter, so lines that already have a real account are left alone.
            if (codaLine.CodaThird.GLAccount == this.Global.SocParam.GetParamValue("CODA_WAITIMPUT"))
            {
                // Needs keyword use switched on, a non-null message object and a non-blank
                // comment.
                if (IsKeyWord == true && codaLine.CodaMessage != null && !string.IsNullOrWhiteSpace(codaLine.Comment))
                {
                    // Lines with structured communication of type 101 or 102 are skipped. Other
                    // structured types and free communication are searched.
                    if (!codaLine.IsVCS || (codaLine.IsVCS && codaLine.VCSType != "101" && codaLine.VCSType != "102"))
                    {
                        string keyword = SearchKeyWord(codaLine.Type, codaLine.CodaThird.Name, codaLine.CodaThird.GLAccount, codaLine.Comment);
                        // The comment is searched first. The message text is tried only when
                        // IsKeyWordInfo is set and the comment found nothing.
                        if (IsKeyWordInfo && string.IsNullOrWhiteSpace(keyword) && !string.IsNullOrWhiteSpace(codaLine.CodaMessage.Message))
                        {
                            keyword = SearchKeyWord(codaLine.Type, codaLine.CodaThird.Name, codaLine.CodaThird.GLAccount, codaLine.CodaMessage.Message);
                        }
                        if (!string.IsNullOrWhiteSpace(keyword))
                        {
                            // The match is read by position: the first character is the line type,
                            // the next 10 are the third-party name and the last 10 are the GL
                            // account. The keyword must therefore be at least 11 characters long.
                            codaLine.Type = keyword.Substring(0, 1);
                            codaLine.CodaThird.Name = keyword.Substring(1, 10);
                            codaLine.CodaThird.GLAccount = keyword.Substring(keyword.Length - 10);
                        }
                    }
                }
            }
        }
        #endregion
    }
}
