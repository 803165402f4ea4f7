/*
 * Helpers for importing bank statement files into the accounting data through the shared Global.DB
 * cursor. They match a payment reference against booked documents, read journal options and import
 * flags, build file names, and read or write a journal's central-account records. Most methods
 * switch the active alias or query on Global.DB; GetBalanceOfJournal and GetCentralisateur save
 * the alias active on entry and reactivate it before returning. Results go back through ref
 * parameters, return values, a status list or the shared nbRecVCS field. Each method that logs
 * restarts MyLog with InitLog before adding its values.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using PriteRix.Classes;
using PriteRix.CodaObject;
using static PriteRix.CodaObject.CodaHeader;

namespace PriteRix
{
    public partial class Coda
    {
        /// <summary>
        /// Looks up booked documents by a payment reference and reports the match through the ref
        /// parameters. The search runs at most twice: first with the reference as given, then with
        /// a digit-only form of it. Each matching record overwrites Document, the accounts, type
        /// and nRecno, so the last record visited wins. nStatus becomes "1" when the booked amount
        /// equals sAmountEur and "2" when it differs, and no further record is read once it is "2".
        /// </summary>
        private void ReturnInfoWithVCS(string VCS, decimal sAmountEur, ref string Document, ref string nAccountGL, ref string nAccountRp, ref string nType, ref string nStatus, ref int nRecno)
        {
            string vcs = string.Empty;
            // Document and nStatus are not reset here, so they keep the caller's values when
            // nothing matches, and an incoming "2" keeps the record loop from running at all.
            nAccountGL = string.Empty;
            nAccountRp = string.Empty;
            nType = string.Empty;
            nRecno = -1;
            // A null or empty reference returns with the outputs cleared and nRecno at -1, before
            // anything is logged.
            if (string.IsNullOrEmpty(VCS)) { return; }

            MyLog.InitLog("ImportCoda", System.Reflection.MethodBase.GetCurrentMethod().Name, Global.SocParam.SocShortName, Global.SocParam.ShortLabel(), Global.SocParam.CurrentBookyearNum.ToString());
            MyLog.AddValue("file_name", PathFile.Substring(PathFile.LastIndexOf(@"\") + 1));
            MyLog.AddValue("VCS", VCS);
            for (int ctr = 0; ctr < 2; ctr++)
            {
                // SetQuery selects the records for this reference and nbRecVCS takes their count,
                // so the second pass replaces the first pass's count.
                SetQuery("VCS", VCS, VCS);
                Global.DB.MoveTop();
                nbRecVCS = Global.DB.SelectionReccount();
                while (!Global.DB.SelectionEof() && nStatus != "2")
                {
                    // The document key joins journal code, book year and period with the document
                    // number right-aligned to 8 characters.
                    Document = Global.DB.GetStringValue("ACT->DBKCODE") + Global.DB.GetStringValue("ACT->BOOKYEAR") + Global.DB.GetStringValue("ACT->PERIOD") + Tools.RAligne(Global.DB.GetStringValue("ACT->DOCNUMBER"), 8);
                    nAccountGL = Global.DB.GetStringValue("ACT->ACCOUNTGL");
                    nAccountRp = Global.DB.GetStringValue("ACT->ACCOUNTRP");
                    nType = Global.DB.GetStringValue("ACT->DOCTYPE");
                    if (Convert.ToDecimal(Global.DB.GetFieldValue("ACT->AMOUNTEUR")) != Convert.ToDecimal(sAmountEur))
                    {
                        //send back an error that the amount recorded in WinBooks is not the same as in the Coda file
                        nStatus = "2";
                        // On a mismatch the count is set to 1; if this happens on the first pass,
                        // the second pass's query count replaces it.
                        nbRecVCS = 1;
                        nRecno = Global.DB.RecNo();
                    }
                    else
                    {
                        nStatus = "1";
                        nRecno = Global.DB.RecNo();
                    }

                    Global.DB.MoveNext();
                }
                // After the first pass the reference is reduced to its digits, keeping at most 12;
                // for example "+++123/4567/89012+++" becomes "123456789012" for the second pass.
                if (ctr == 0)
                {
                    // The loop runs to the end, so the last character of the reference is also
                    // taken into the digit-only form.
                    for (int i = 0; i < VCS.Length; i++)
                    {
                        if (Tools.IsNumeric(VCS.Substring(i, 1)))
                        {
                            vcs = vcs + VCS.Substring(i, 1);
                            if (vcs.Length == 12)
                            {
                                break;
                            }
                        }
                    }
                    VCS = vcs;
                    // A reference with no digits at all skips the second pass.
                    if (string.IsNullOrEmpty(VCS))
                    {
                        break;
                    }
                }
            }
            // The log records the final outputs, whichever pass produced them.
            MyLog.AddValue("Document", Document);
            MyLog.AddValue("AccountGL", nAccountGL);
            MyLog.AddValue("AccountRp", nAccountRp);
            MyLog.AddValue("Type", nType);
            MyLog.AddValue("Status", nStatus);
            MyLog.AddValue("Recno", nRecno.ToString());
            Logger.Info<Coda>(MyLog);
        }

        #region CODA - Manager Cards

        /// <summary>
        /// Returns the BKCPT item from the option list of journal DbkCode, found in the DBK alias
        /// under key "4" plus the code, or an empty string when no journal matches. The DBK alias
        /// stays active afterwards.
        /// </summary>
        private string FoundTheAcc(string DbkCode)
        {
            Global.DB.ActivateAlias("DBK");
            Global.DB.MoveTop();
            if (Global.DB.SeekKey("4" + DbkCode, false, ""))
            {
                return Tools.GetItemValueInList(Global.DB.GetStringValue("DBKOPT"), "BKCPT");
            }
            return string.Empty;
        }

        /// <summary>
        /// Reads import flags from the codaParam option list, where an item counts as on only when
        /// its value is exactly "1". The info, card and cheque flags are read only when KEYWORD is
        /// on; otherwise their ref values stay as the caller passed them.
        /// </summary>
        private void IsKeyWordsCards(string codaParam, ref bool IsKeyWord, ref bool isKeyWordInfo, ref bool isCards, ref bool isCardsTerm, ref bool isChqRepas, ref bool isChqEco)
        {
            MyLog.InitLog("ImportCoda", System.Reflection.MethodBase.GetCurrentMethod().Name, Global.SocParam.SocShortName, Global.SocParam.ShortLabel(), Global.SocParam.CurrentBookyearNum.ToString());
            MyLog.AddValue("file_name", PathFile.Substring(PathFile.LastIndexOf(@"\") + 1));
            IsKeyWord = (Tools.GetItemValueInList(codaParam, "KEYWORD") == "1" ? true : false);
            if (IsKeyWord)
            {
                isKeyWordInfo = (Tools.GetItemValueInList(codaParam, "KEYWORDINFO") == "1" ? true : false);
                // Keyword matching needs the company's _BNKSKEY.dbf file in PathName; when it is
                // missing the method logs only IsKeyWord and returns, leaving the card and cheque
                // flags unread while isKeyWordInfo keeps the value already read.
                if (!File.Exists(Global.SocParam.PathName + "\\" + Global.SocParam.SocShortName.Trim() + "_BNKSKEY.dbf"))
                {
                    IsKeyWord = false;
                    Logger.Info<Coda>(MyLog.AddValue("IsKeyWord", IsKeyWord.ToString()));
                    return;
                }
                isCards = (Tools.GetItemValueInList(codaParam, "CREDCARD") == "1" ? true : false);
                isChqRepas = (Tools.GetItemValueInList(codaParam, "CHQMEAL") == "1" ? true : false);
                isChqEco = (Tools.GetItemValueInList(codaParam, "CHQECO") == "1" ? true : false);
                isCardsTerm = (Tools.GetItemValueInList(codaParam, "CREDCARDTERM") == "1" ? true : false);
                // If any card or cheque option is on but the company's _BNKCARDS.dbf file is
                // missing, all four are switched off together.
                if ((isCards || isCardsTerm || isChqRepas || isChqEco) && !File.Exists(Global.SocParam.PathName + "\\" + Global.SocParam.SocShortName.Trim() + "_BNKCARDS.dbf"))
                {
                    isCards = false;
                    isCardsTerm = false;
                    isChqRepas = false;
                    isChqEco = false;
                }
            }
            MyLog.AddValue("IsKeyWord", IsKeyWord.ToString());
            MyLog.AddValue("isKeyWordInfo", isKeyWordInfo.ToString());
            MyLog.AddValue("isCards", isCards.ToString());
            MyLog.AddValue("isCardsTerm", isCardsTerm.ToString());
            MyLog.AddValue("isChqRepas", isChqRepas.ToString());
            MyLog.AddValue("isChqEco", isChqEco.ToString());
            Logger.Info<Coda>(MyLog);
        }

        /// <summary>
        /// Builds a numbered name from numBefore and value. With isCodaRecup the number is
        /// formatted with the caller's picture and ext is ignored; otherwise it is padded to four
        /// digits and ext appended, so "AB", "7", ".cod" gives "AB0007.cod". A value that is not an
        /// Int32 makes Convert.ToInt32 throw.
        /// </summary>
        private string PictureNumExFormat(bool isCodaRecup, string numBefore, string picture, string value, string ext)
        {
            if (isCodaRecup)
            {
                return numBefore + string.Format(picture, Convert.ToInt32(value));
            }
            else
            {
                return numBefore + string.Format("{0:0000}", Convert.ToInt32(value)) + ext;
            }            
        }

        private string SearchNamePdf(string pFile)
        {
            // Everything after the last dot is replaced with "pdf", so "a.b.cod" becomes
            // "a.b.pdf".
            if (pFile.IndexOf(".") >= 0)
            {
                return pFile.Substring(0, pFile.LastIndexOf(".") + 1) + "pdf";
            }
            else
            {
                return pFile + "pdf";
            }
        }
        #endregion

        #region CODA : Centralisateur

        /// <summary>
        /// GEtBalanceOf the journal in Debit
        /// </summary>
        private decimal GetBalanceOfJournal(string journal, bool inCurrency)
        {
            // The alias active on entry is saved here and reactivated at the end, after the
            // temporary CNTRL query is removed.
            string strTemp = Global.DB.GetCurrentAlias();
            decimal dRtn = 0;
            Global.DB.ActivateAlias("ACF");
            // The query runs on the GLCENTRAL index for the current year index, limited to key "F"
            // plus the journal code; when the seek fails the balance stays 0.
            Global.DB.AddQuery("ACF", "CNTRL", "GLCENTRAL" + Global.SocParam.SigIndiceOfYear().ToString(), "", 0, "F" + journal, "F" + journal, "NO COMMENT");
            Global.DB.ActivateQuery("CNTRL");
            if (Global.DB.SeekKey("F" + journal, false, ""))
            {
                // In currency the result is TOTCUR1 plus TOTCUR2. Otherwise year index 1 uses
                // debit minus credit of the first columns, so TOTDEB1 500 and TOTCRE1 200 give
                // 300.
                if (inCurrency)
                {
                    dRtn = Global.DB.GetDecimalValue("TOTCUR1") + Global.DB.GetDecimalValue("TOTCUR2");
                }
                else if (Global.SocParam.SigIndiceOfYear() == 1)
                {
                    dRtn = Global.DB.GetDecimalValue("TOTDEB1") - Global.DB.GetDecimalValue("TOTCRE1");
                }
                else //common year
                {
                    // For other years, IsYear1BEFYear2Eur selects whether the second-column
                    // balance is added to TOTCUR1 or to the first-column balance.
                    if (Global.SocParam.IsYear1BEFYear2Eur)
                    {
                        dRtn = Global.DB.GetDecimalValue("TOTDEB2") - Global.DB.GetDecimalValue("TOTCRE2") + Global.DB.GetDecimalValue("TOTCUR1");
                    }
                    else
                    {
                        dRtn = Global.DB.GetDecimalValue("TOTDEB1") - Global.DB.GetDecimalValue("TOTCRE1") + Global.DB.GetDecimalValue("TOTDEB2") - Global.DB.GetDecimalValue("TOTCRE2");
                    }

                }
            }
            Global.DB.RemoveQuery("CNTRL");
            Global.DB.ActivateAlias(strTemp);
            return dRtn;
        }

        /// <summary>
        /// GetCentralisateur account
        /// </summary>
        private string GetCentralisateur(string cDoctype)
        {
            // Doc type "3" returns an empty string without touching the cursor.
            if (cDoctype.Equals("3"))
            {
                return string.Empty;
            }
            string centTemp = string.Empty;
            string strtemp = Global.DB.GetCurrentAlias();
            string strCentratName = string.Empty;
            Global.DB.ActivateAlias("ACF");
            Global.DB.AddQuery("ACF", "SKCENTR", "GLCENTRAL" + Global.SocParam.SigIndiceOfYear().ToString(), "", 0, "", "", "NO COMMENT");
            Global.DB.ActivateQuery("SKCENTR");
            // Type "1" seeks key "C1" and type "2" seeks "S1"; the NUMBER of the found record is
            // returned, or an empty string when the seek fails.
            switch (cDoctype)
            {
                case "1":
                    centTemp = "C1";
                    break;

                case "2":
                    centTemp = "S1";
                    break;
            }
            Global.DB.MoveTop();
            if (Global.DB.SeekKey(centTemp, false, ""))
            {
                strCentratName = Global.DB.GetStringValue("ACF->NUMBER");
            }
            Global.DB.ActivateAlias(strtemp);
            return strCentratName;
        }

        #endregion

        #region CODA Set Centralisateur

        /// <summary>
        /// Centralisateur
        /// </summary>
        private void AddCentralisateur(
            string docNumber,
            string journal,
            string pPeriod,
            decimal Val998,
            decimal Val998Curr,
            decimal Val999,
            decimal Val999Curr,
            string currency,
            DateTime? DateExtrait,
            bool pisDoc,
            CodaHeader codaHeader,
            ref IList<CodaHeaderStatus> lstCodaHeaderStatus)
        {
            // Writes a journal's central-account lines for one document as ACT records tagged
            // "998" and "999", each only when its amount is nonzero. The account comes from the
            // ACF record under key "F" plus the journal; if none is found, facc stays empty and
            // the records are still written with it.
            string facc = string.Empty;
            MyLog.InitLog("ImportCoda", System.Reflection.MethodBase.GetCurrentMethod().Name, Global.SocParam.SocShortName, Global.SocParam.ShortLabel(), Global.SocParam.CurrentBookyearNum.ToString());
            Logger.Log log = MyLog;
            Global.DB.ActivateAlias("ACF");
            Global.DB.AddQuery("ACF", "SKCENTR", "GLCENTRAL" + Global.SocParam.SigIndiceOfYear().ToString(), "", 0, "", "", "NO COMMENT");
            Global.DB.ActivateQuery("SKCENTR");
            Global.DB.MoveTop();
            if (Global.DB.SeekKey("F" + journal, false, ""))
            {
                facc = Global.DB.GetStringValue("ACF->NUMBER");
            }
            // ACT is left active when the method returns; the alias active on entry is not
            // restored.
            Global.DB.ActivateAlias("ACT");

            log.AddValue("action", string.Format("Add centralizator record in accounting {0} - {1}", journal, docNumber));
            #region "Add 998 Document Type = Orig.Doc.Number"
            // A failed 998 write appends an ErrorCentralAccount status naming "998" to
            // lstCodaHeaderStatus and logs an error; the 999 record is still attempted afterwards.
            if (Val998 != 0)
            {
                if (!DBTools.AddRecordACT("3", journal, "4", docNumber, "998", string.Empty, facc, string.Empty, Tools.ValYear(Global.SocParam.CurrentBookyearNum), pPeriod, DateExtrait, DateExtrait, null, string.Empty, string.Empty, 0, Val998, 0, string.Empty, Val998Curr, currency, 0, 0, string.Empty, 0, string.Empty, null, false, false, ref log, pisDoc))
                {
                    lstCodaHeaderStatus.Add(new CodaHeaderStatus(codaHeader, TreatmentStatus.ErrorCentralAccount, string.Format(GetTreatmentStatus(Convert.ToInt16(TreatmentStatus.ErrorCentralAccount)), "998")));
                    Logger.Error<Coda>(log.AddValue("error_code", string.Format("{0:1000}", Convert.ToInt16(TreatmentStatus.ErrorCentralAccount))).AddValue("error_message", GetTreatmentStatus(Convert.ToInt16(TreatmentStatus.Error), string.Empty)));
                }
                else
                {
                    Logger.Debug<Coda>(log.AddValue("error_code", string.Empty)
                                    .AddValue("error_message", string.Empty));
                }
            }
            #endregion

            #region "Add 999 Document Type = Orig.Doc.Number"
            // A failed 999 write records the same status naming "999" and returns before the debug
            // entry.
            if (Val999 != 0)
            {
                if (!DBTools.AddRecordACT("3", journal, "4", docNumber, "999", string.Empty, facc, string.Empty, Tools.ValYear(Global.SocParam.CurrentBookyearNum), pPeriod, DateExtrait, DateExtrait, null, string.Empty, string.Empty, 0, Val999, 0, string.Empty, Val999Curr, currency, 0, 0, string.Empty, 0, string.Empty, null, false, false, ref log, pisDoc))
                {
                    lstCodaHeaderStatus.Add(new CodaHeaderStatus(codaHeader, TreatmentStatus.ErrorCentralAccount, string.Format(GetTreatmentStatus(Convert.ToInt16(TreatmentStatus.ErrorCentralAccount)), "999")));
                    Logger.Error<Coda>(log.AddValue("error_code", string.Format("{0:1000}", Convert.ToInt16(TreatmentStatus.ErrorCentralAccount))).AddValue("error_message", GetTreatmentStatus(Convert.ToInt16(TreatmentStatus.Error), string.Empty)));
                    return;
                }
                Logger.Debug<Coda>(log.AddValue("error_code", string.Empty)
                                .AddValue("error_message", string.Empty));
            }
            #endregion
        }

        #endregion
    }
}
