/*
 * Turns one bank statement line into a posting target by searching the company's lookup tables and
 * an XML voucher layout. SetQuery opens a named, ranged query on a table and index.
 * SeekInforWithCodeOperation tidies the communication and calls CheckIfVirementGroupe. When the
 * status stays "3" it falls back to the OPCODA table keyed by operation code. SearchKeyWord,
 * SearchCards and SearchChq match the communication against keyword, card and meal or eco voucher
 * records, and SearchCards and SearchChq read amounts at fixed positions. They all move the cursor
 * of the shared Global.DB, so callers must re-activate their own alias or query afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PriteRix.CodaObject;
using PriteRix.CodaObject.Serialize;
using PriteRix.Classes;
using PriteRix.Classes.Helpers;
using static PriteRix.Classes.Logger;
using Ionic.Zip;
using System.Xml;

namespace PriteRix
{
    public partial class Coda
    {

        #region Variables

        private string DocNumber = string.Empty;
        /// <summary>
        /// When not blank, SetQuery's "CSF_BNKIBAN" case uses this as the index name instead of the
        /// default "BNKIBAN".
        /// </summary>
        private string IBANTempIndex = string.Empty;
        private string ParamCoda = string.Empty;
        private string Language = string.Empty;
        /// <summary>
        /// Only the part after the last backslash is written to the log by each search method here.
        /// </summary>
        public string PathFile = string.Empty;
        public string PathCoda = string.Empty;
        public string PathProcess = string.Empty;
        public string PathPDF = string.Empty;
        #endregion

        /// <summary>
        /// Builds a query named "SEEK" plus the upper-cased type on the table and index that the
        /// type selects, limited to BegScope..EndScope, then activates it and moves to its first
        /// record. The caller can then read or seek at once. The default case adds no query, so
        /// activation then targets whatever query already has that name.
        /// </summary>
        public void SetQuery(string cTypeQuery, string BegScope, string EndScope)
        {

            // The query name is built from this upper-cased value, so "doc" and "DOC" both give
            // "SEEKDOC" on the ACT table with index "JNL".
            cTypeQuery = cTypeQuery.ToUpper();
            switch (cTypeQuery)
            {
                case "VCS":
                    Global.DB.AddQuery("ACT", "SEEK" + cTypeQuery, "VCS", "", 0, BegScope, EndScope, "NOCOMMENT");
                    break;

                case "DOC":
                    Global.DB.AddQuery("ACT", "SEEK" + cTypeQuery, "JNL", "", 0, BegScope, EndScope, "NOCOMMENT");
                    break;
                case "CSF_BNKNUM":
                    Global.DB.AddQuery("CSF", "SEEK" + cTypeQuery, "BNKNUM", "", 0, BegScope, EndScope, "NOCOMMENT");
                    break;
                case "CSF_BNKIBAN":
                    // IBANTempIndex lets a caller swap in a different CSF index for the IBAN seek.
                    // A blank or whitespace-only value keeps "BNKIBAN".
                    if (IBANTempIndex.Trim() == "")
                        Global.DB.AddQuery("CSF", "SEEK" + cTypeQuery, "BNKIBAN", "", 0, BegScope, EndScope, "NOCOMMENT");
                    else
                        Global.DB.AddQuery("CSF", "SEEK" + cTypeQuery, IBANTempIndex, "", 0, BegScope, EndScope, "NOCOMMENT");
                    break;
                case "BNK_CODA":
                    Global.DB.AddQuery("BNKCODA", "SEEK" + cTypeQuery, "BNKNUM", "", 0, BegScope, EndScope, "NOCOMMENT");
                    break;
                case "BNK_CODA_USEIT":
                    Global.DB.AddQuery("BNKCODA", "SEEK" + cTypeQuery, "BNKREF", "", 0, BegScope, EndScope, "NOCOMMENT");
                    break;
                case "ACF":
                    // The ACF index name gets the value of Global.SocParam.SigIndiceOfYear() as a
                    // suffix, so the index chosen varies with that setting. The "GLACCOUNT" case
                    // below does the same with "GLNUMBER".
                    Global.DB.AddQuery("ACF", "SEEK" + cTypeQuery, "GLCENTRAL" + Global.SocParam.SigIndiceOfYear(), "", 0, BegScope, EndScope, "NOCOMMENT");
                    break;

                case "CSF":
                    Global.DB.AddQuery("CSF", "SEEK" + cTypeQuery, "NUMBER", "", 0, BegScope, EndScope, "NOCOMMENT");
                    break;

                case "DBK":
                    Global.DB.AddQuery("DBK", "SEEK" + cTypeQuery, "ID", "", 0, BegScope, EndScope, "NOCOMMENT");
                    break;

                case "GLACCOUNT":
                    Global.DB.AddQuery("ACF", "SEEK" + cTypeQuery, "GLNUMBER" + Global.SocParam.SigIndiceOfYear(), "", 0, BegScope, EndScope, "NOCOMMENT");
                    break;

                default:
                    break;                    
            }
            // Activation runs after the switch, so every case ends with its query active and
            // positioned at the top.
            Global.DB.ActivateQuery("SEEK" + cTypeQuery);
            Global.DB.MoveTop();                      
        }

        /// <summary>
        /// Same search with an empty TypeOperation. All results come back through the ref
        /// parameters.
        /// </summary>
        private void SeekInforWithCodeOperation(string opCode, string Communication, decimal cAmount, ref string sAccountGl, ref string DocFounded, ref string FoundStatus, ref int nRecno, bool isVCS, ref string glAccountGlobal, ref bool IsRefFounded, ref string documentGlobal, ref int recnoGlobal, ref string currentStatus)
        {
            SeekInforWithCodeOperation(opCode, Communication, cAmount, ref sAccountGl, ref DocFounded, ref  FoundStatus, ref nRecno, isVCS, "", ref glAccountGlobal, ref IsRefFounded, ref documentGlobal, ref recnoGlobal, ref currentStatus);
        }

        /// <summary>
        /// Works out where a statement line should be posted and reports it through the ref
        /// parameters. The communication is first normalised, and a line can end early under the
        /// ONLYVCS setting. CheckIfVirementGroupe then gets the first attempt. Only when
        /// FoundStatus is still "3" after that call is the OPCODA table consulted. A non-blank
        /// ACCOUNTGL there raises FoundStatus to "4" and sets sAccountGl. The alias that was
        /// current on entry is restored before returning.
        /// </summary>
        private void SeekInforWithCodeOperation(string opCode, string Communication, decimal cAmount, ref string sAccountGl,
            ref string DocFounded, ref string FoundStatus, ref int nRecno, bool isVCS, string TypeOperation, ref string glAccountGlobal, ref bool IsRefFounded, ref string documentGlobal, ref int recnoGlobal, ref string currentStatus)
        {
            string temp_AliasCurrent = string.Empty;
            string temp_AccountGL = string.Empty;
            bool FounVCSComplexVir = false;
            string TempCommunication = "";

            // Starts a log entry that carries the method name, company, book year and statement
            // file name.
            MyLog.InitLog("ImportCoda", System.Reflection.MethodBase.GetCurrentMethod().Name, Global.SocParam.SocShortName, Global.SocParam.ShortLabel(), Global.SocParam.CurrentBookyearNum.ToString());
            MyLog.AddValue("file_name", PathFile.Substring(PathFile.LastIndexOf("\\") + 1));
            Classes.Logger.Info<Coda>(MyLog);

            //check operation code
            FounVCSComplexVir = false;
            // opCode must be at least five characters once it is not blank, because characters 1
            // to 4 are compared with the six listed codes.
            if (opCode.Trim() != "" && ((opCode.Substring(1, 4) == "0107" || opCode.Substring(1, 4) == "0150" || opCode.Substring(1, 4) == "0105" ||
                                    opCode.Substring(1, 4) == "0207" || opCode.Substring(1, 4) == "0250" || opCode.Substring(1, 4) == "0205")))
            {
                //check the communication start with WB and structrue is WB999999
                if (opCode.Substring(0, 1) == "1" && Communication != null && Communication.Length >= 8 && Communication.Substring(0, 2) == "WB" && this.Tools.IsNumeric(Communication.Substring(2, 6)) && this.Tools.Val(Communication.Substring(Communication.IndexOf("WB") + 2, 6)) > 0)
                {
                    // Reached only when opCode starts with "1" and the communication is "WB"
                    // followed by six numeric characters of non-zero value, for example
                    // "WB001234".
                    FounVCSComplexVir = true;
                    // Padding to nine characters keeps the ninth-character test below inside the
                    // string for an eight-character reference.
                    if (Communication.Length < 9)
                        Communication = Communication.PadRight(9);
                    // A numeric ninth character is kept as part of the reference. Example:
                    // "WB0012345" stays nine characters, while "WB001234A" is cut to "WB001234".
                    if (this.Tools.IsNumeric(Communication.Substring(8, 1)) == false)
                    {
                        TempCommunication = Communication.Substring(0, 8);
                    }
                    else
                    {
                        TempCommunication = Communication.Substring(0, 9);
                    }
                }
            }
            // A recognised WB reference is no longer treated as VCS, so the ONLYVCS early exit
            // below cannot skip it. From here on only the cut reference is searched.
            if (FounVCSComplexVir == true)
            {
                isVCS = false;
                Communication = TempCommunication;
            }
            // With ONLYVCS set to "1" in the CODA_PARAM list, a VCS line whose communication both
            // starts and ends with "+++" returns without setting any ref output. The length test
            // needs more than three characters, so a bare "+++" goes on.
            if (this.Tools.GetItemValueInList(Global.SocParam.GetParamValue("CODA_PARAM"), "ONLYVCS") == "1" & isVCS == true)
            {
                if (Communication != null && Communication.Length > 3 && Communication.Substring(0, 3) == "+++" && Communication.Substring(Communication.Length - 3) == "+++")
                    return;
            }
            // The first attempt belongs to CheckIfVirementGroupe. Any FoundStatus other than "3"
            // afterwards is final and skips the operation code table.
            CheckIfVirementGroupe(opCode, Communication, cAmount, ref sAccountGl, ref DocFounded, ref FoundStatus, ref nRecno, ref glAccountGlobal, ref IsRefFounded, ref documentGlobal, ref recnoGlobal, ref currentStatus);
            if (FoundStatus != "3")
                return;

            // The caller's alias is saved because the OPCODA seek changes the active alias, and it
            // is restored at the end.
            temp_AliasCurrent = Global.DB.GetCurrentAlias();

            Global.DB.ActivateAlias("OPCODA");
            Global.DB.MoveTop();

            // Only characters 1 to 4 form the OPCODA key, padded to ten characters. For example,
            // "10107" seeks "0107      ".
            opCode = opCode.Substring(1, 4);

            if (Global.DB.SeekKey(opCode.PadRight(10), false, ""))
            {
                // A matching OPCODA record with a blank ACCOUNTGL leaves both FoundStatus ("3")
                // and sAccountGl unchanged.
                temp_AccountGL = Global.DB.GetStringValue("ACCOUNTGL");
                if (temp_AccountGL.Trim() != "")
                {
                    FoundStatus = "4";
                    sAccountGl = temp_AccountGL;
                }
            }


            // Whitespace-only account values are returned as an empty string.
            if (sAccountGl.Trim() == "")
                sAccountGl = "";

            Global.DB.ActivateAlias(temp_AliasCurrent);

            
        }

        /// <summary>
        /// Returns a 21-character code made of a type digit, a 10-character third-party number and
        /// a 10-character GL account, or "". When accountgl is not the CODA_WAITIMPUT account, the
        /// keyword table must hold at least one entry for this document's own key; otherwise the
        /// search stops with "". The communication is then matched against every active BNKSKEY
        /// keyword, and the first match gives the result. With no match, the waiting account is
        /// returned unless accountgl already is that account. The BROWKEY query is left active.
        /// </summary>
        private string SearchKeyWord(string doctype, string accountrp, string accountgl, string communication)
        {
            int PosiFirstKey = 0, PosiSecondKey = 0;
            string SearchKeyWord = string.Empty;
            string FirstKeyWord = string.Empty;
            string SecondKeyWord = string.Empty;
            string ParamKeyWord = string.Empty;
            bool foundKey = false;
            string ChooseTheKeyWord = string.Empty;
            // The keywords are trimmed and upper-cased too, so every comparison below ignores case
            // and outer spaces.
            communication = communication.Trim().ToUpper();

            MyLog.InitLog("ImportCoda", System.Reflection.MethodBase.GetCurrentMethod().Name, Global.SocParam.SocShortName, Global.SocParam.ShortLabel(), Global.SocParam.CurrentBookyearNum.ToString());
            MyLog.AddValue("file_name", PathFile.Substring(PathFile.LastIndexOf("\\") + 1));
            Classes.Logger.Info<Coda>(MyLog);

            if (accountgl.Trim() != this.Global.SocParam.GetParamValue("CODA_WAITIMPUT"))
            {
                SearchKeyWord = doctype;
                switch (doctype)
                {
                    case "1":
                    case "2":
                        SearchKeyWord = SearchKeyWord + accountrp;
                        break;
                    case "3":
                        SearchKeyWord = SearchKeyWord + accountgl;
                        break;
                    default:
                        SearchKeyWord = SearchKeyWord;
                        break;
                }
                // Example: doctype "1" with accountrp "400100" looks up BNKREF key "1400100".
                // Doctype "3" uses the GL account instead.
                Global.DB.AddQuery("BNKSKEY", "BROWKEY", "BNKREF", "", 0, SearchKeyWord, SearchKeyWord, "NOCOMMENT");
                Global.DB.ActivateQuery("BROWKEY");
                Global.DB.MoveTop();
                if (Global.DB.SelectionReccount() <= 0)
                {
                    // The same query name BROWKEY is reused for the full scan, so the check query
                    // is removed before that happens.
                    Global.DB.RemoveQuery("BROWKEY");
                    return "";
                }
                Global.DB.RemoveQuery("BROWKEY");
                // Cleared so that, with no keyword match, the result starts out empty.
                SearchKeyWord = string.Empty;
            }

            // Empty bounds on the BNKREF index for the scan of all keyword entries. This query
            // stays active after the method returns.
            Global.DB.AddQuery("BNKSKEY", "BROWKEY", "BNKREF", "", 0, "", "", "NOCOMMENT");
            Global.DB.ActivateQuery("BROWKEY");
            Global.DB.MoveTop();

            if (Global.DB.SelectionReccount() > 0)
            {
                Global.DB.MoveTop();
                while (Global.DB.SelectionEof() == false)
                {
                    // Only entries flagged USEIT take part. The scan stops at the first match, so
                    // the order of the BNKREF index decides between competing keywords.
                    if (Global.DB.GetBooleanValue("BNKSKEY->USEIT") == true)
                    {
                        ChooseTheKeyWord = Global.DB.GetStringValue("BNKSKEY->USERKEY").Trim().ToUpper();
                        // A plain keyword matches anywhere in the communication. For example,
                        // "RENT" matches "MONTHLY RENT MAY".
                        if (Global.DB.GetBooleanValue("BNKSKEY->ISPARAM") == false)
                        {
                            if (communication.IndexOf(ChooseTheKeyWord) >= 0)
                                foundKey = true;
                        }
                        else
                        {
                            // A parameterised keyword holds one {...} part. The brace positions
                            // are taken from the stored USERKEY, and both braces must be present
                            // in the right order.
                            PosiFirstKey = Global.DB.GetStringValue("BNKSKEY->USERKEY").IndexOf("{");
                            PosiSecondKey = Global.DB.GetStringValue("BNKSKEY->USERKEY").IndexOf("}");
                            if (PosiFirstKey >= 0 & PosiSecondKey >= 0 & PosiFirstKey < PosiSecondKey)
                            {
                                // When the brace is at index 0 there is no prefix; otherwise the
                                // prefix is everything before the brace. Example: "AB{5}" has "{"
                                // at 2 and gives prefix "AB".
                                FirstKeyWord = PosiFirstKey == 0 ? string.Empty : ChooseTheKeyWord.Substring(0, PosiFirstKey);
                                SecondKeyWord = PosiSecondKey == 0 ? string.Empty : ChooseTheKeyWord.Substring((PosiSecondKey + 1));
                                // The text between the braces is either "*" (any text) or a number
                                // of characters to expect between prefix and suffix. Example:
                                // "REF{4}X" gives prefix "REF", parameter "4" and suffix "X".
                                ParamKeyWord = ChooseTheKeyWord.Substring((PosiFirstKey + 1), PosiSecondKey - PosiFirstKey - 1);
                                // With "*", the prefix may sit anywhere, and the suffix is
                                // searched from the closing brace's index in the key onward.
                                // Example: for "AB{*}CD", "AB" must occur and "CD" must occur at
                                // index 4 or later.
                                if (ParamKeyWord == "*")
                                {
                                    if ((PosiFirstKey == 0 || communication.IndexOf(FirstKeyWord) >= 0)
                                        && (ChooseTheKeyWord.Length == PosiSecondKey || communication.IndexOf(SecondKeyWord, PosiSecondKey) >= 0))
                                        foundKey = true;
                                }
                                else if (this.Tools.IsNumeric(ParamKeyWord) && communication.Length >= (FirstKeyWord.Length + this.Tools.Val(ParamKeyWord) + SecondKeyWord.Length))
                                {
                                    // The opening brace is at 1 and the closing brace is last, so
                                    // only the length is checked. For example, "X{8}" matches any
                                    // communication of exactly 8 characters.
                                    if (PosiFirstKey == 1 && PosiSecondKey == ChooseTheKeyWord.Length - 1)
                                    {
                                        if (communication.Length == this.Tools.Val(ParamKeyWord))
                                            foundKey = true;
                                    }
                                    else if (PosiFirstKey == 1)
                                    {
                                        // Opening brace at 1 with a suffix: the suffix must appear
                                        // at or after index N + 1. For example, "X{4}END" searches
                                        // for "END" from index 5.
                                        if (communication.IndexOf(SecondKeyWord, this.Tools.Val(ParamKeyWord) + 1) >= 0)
                                            foundKey = true;
                                    }
                                    else if (PosiSecondKey != communication.Length)
                                    {
                                        // The suffix must sit exactly the parameter length after
                                        // the end of the prefix. Example: prefix "REF" found at 0
                                        // with parameter 4 means the suffix is compared starting
                                        // at 3 + 4 = 7.
                                        if (communication.IndexOf(FirstKeyWord) >= 0 &&
                                            communication.Length >= communication.IndexOf(FirstKeyWord) + FirstKeyWord.Length + this.Tools.Val(ParamKeyWord) + SecondKeyWord.Length &&
                                            communication.Substring(communication.IndexOf(FirstKeyWord) + FirstKeyWord.Length + this.Tools.Val(ParamKeyWord), SecondKeyWord.Length) == SecondKeyWord)
                                            foundKey = true;
                                    }
                                }
                            }
                        }
                        // The break leaves the cursor on the matching entry, and the result below
                        // reads TYPE and NUMBER from that entry.
                        if (foundKey)
                            break;
                    }
                    Global.DB.MoveNext();
                }
                // Type "3" puts NUMBER in the GL slot, and other types put it in the third-party
                // slot. Example: TYPE "1", NUMBER "400100" gives "1" + "400100    " + ten spaces,
                // and TYPE "3", NUMBER "612000" gives "3" + ten spaces + "612000    ".
                if (foundKey == true)
                   SearchKeyWord = Global.DB.GetStringValue("BNKSKEY->TYPE") + (Global.DB.GetStringValue("BNKSKEY->TYPE") == "3" ? string.Empty.PadRight(10) : Global.DB.GetStringValue("BNKSKEY->NUMBER").PadRight(10)) + (Global.DB.GetStringValue("BNKSKEY->TYPE") == "3" ? Global.DB.GetStringValue("BNKSKEY->NUMBER").PadRight(10) : string.Empty.PadRight(10));
                
                else if (accountgl != this.Global.SocParam.GetParamValue("CODA_WAITIMPUT"))
                    SearchKeyWord = "3" + string.Empty.PadRight(10) + this.Global.SocParam.GetParamValue("CODA_WAITIMPUT").Trim().PadRight(10);
            }
            // The chosen code is logged, including an empty result.
            MyLog.AddValue("Info", SearchKeyWord);
            Classes.Logger.Info<Coda>(MyLog);
            return SearchKeyWord;
        }

        /// <summary>
        /// Recognises a card settlement line and returns "3" followed by the gross account (10
        /// characters), the commission account (10 characters) and the amount right-aligned in 8
        /// characters, or "". Only typrec "0" and "1" are handled. Typrec "0" picks a card type
        /// from the text and looks up BNKCARDS by TYPECARD. Typrec "1" looks it up by TYPECPT with
        /// the GL account. The amount comes from positions found by the grossTab and commTab keys
        /// in the information text, or from the voucher layout when a voucher name appears in the
        /// communication.
        /// </summary>
        private string SearchCards(CodeTransactionType doctype, string accountrp, string accountgl, string communic, string infocomm,
            string typrec, List<SplitKey> grossTab, List<SplitKey> commTab)
        {
            string temp_Amount = string.Empty;
            string temp_Gross = string.Empty;
            string temp_Commission = string.Empty;
            string VoucherTyp = string.Empty;
            int inti2;
            string TempUnity = string.Empty;
            string VoucherCode = string.Empty;
            string StrConvert = string.Empty;
            bool ItsOk = false;

            MyLog.InitLog("ImportCoda", System.Reflection.MethodBase.GetCurrentMethod().Name, Global.SocParam.SocShortName, Global.SocParam.ShortLabel(), Global.SocParam.CurrentBookyearNum.ToString());
            MyLog.AddValue("file_name", PathFile.Substring(PathFile.LastIndexOf("\\") + 1));
            // Communication and information text are logged with blank error fields.
            Classes.Logger.Info<Coda>(MyLog.AddValue("Communication", communic).AddValue("Infocomm", infocomm).AddValue("error_code", "").AddValue("error_message", ""));

            VoucherTyp = "";
            temp_Gross = communic.ToUpper();
            temp_Commission = infocomm.Trim().ToUpper();
            // Any other record type produces "" without touching the database.
            if (typrec != "0" && typrec != "1")
                return "";

            //CODA V1.1
            temp_Commission = temp_Commission.Replace("BIC:", "");

            VoucherCode = "";
            // The Find methods return -1 for an empty key table, so only non-empty tables with no
            // key found reach this branch. Typrec "1" can still go on when a voucher LongName
            // appears in the communication. Typrec "0" returns "" here.
            if (CodaFindGross(temp_Commission, grossTab) == 0 && CodaFindCommission(temp_Commission, commTab) == 0)
            {
                if (typrec == "1")
                    VoucherCode = GetVoucherCode(vouchers, temp_Gross);
                if (VoucherCode == "")
                    return "";
            }
            // Fixed markers are checked first. If none is present, a two-character code is
            // accepted between spaces at positions 16 and 19. For example, a communication with
            // "AX" at 17-18 and spaces at 16 and 19 gives "AX  ". Codes are padded to four
            // characters to match TYPECARD keys.
            if (typrec == "0")
            {
                if (temp_Gross.IndexOf("VISA-UID") >= 0)
                    VoucherTyp = "VI  ";
                else if (temp_Gross.IndexOf("MC-UID") >= 0)
                    VoucherTyp = "MC  ";
                else if (temp_Gross.IndexOf("MAESTRO-UID") >= 0)
                    VoucherTyp = "MA  ";
                else if (temp_Gross.Length >= 20 && temp_Gross.Substring(16, 1) == " " && temp_Gross.Substring(17, 2).Trim().Length == 2 && (temp_Gross.Substring(19, 1) == " "))
                    VoucherTyp = temp_Gross.Substring(17, 2) + "  ";
                else if (temp_Gross.IndexOf("EASYCASH") >= 0 || temp_Commission.IndexOf("EASYCASH") >= 0)
                    VoucherTyp = "AL  ";

                // A detected card type counts only if BNKCARDS has a "0"+type record. If it has
                // none, the type is cleared and the scan below is used.
                if (VoucherTyp.Trim() != "")
                {
                    Global.DB.AddQuery("BNKCARDS", "BROWCARDS", "TYPECARD", "", 0, typrec + VoucherTyp, typrec + VoucherTyp, "NOCOMMENT");
                    Global.DB.ActivateQuery("BROWCARDS");
                    Global.DB.MoveTop();
                    if (Global.DB.SelectionReccount() <= 0)
                        VoucherTyp = "";
                }

                // Fallback: the first typrec card whose CARDCODE appears as a space-separated
                // token in either text wins.
                if (VoucherTyp.Trim() == "")
                {
                    Global.DB.AddQuery("BNKCARDS", "BROWCARDS", "TYPECARD", "", 0, typrec, typrec, "NOCOMMENT");
                    Global.DB.ActivateQuery("BROWCARDS");
                    Global.DB.MoveTop();
                    while (Global.DB.SelectionEof() == false)
                    {
                        if (temp_Gross.IndexOf(" " + Global.DB.GetStringValue("CARDCODE").Trim()) >= 0 ||
                            temp_Gross.IndexOf(Global.DB.GetStringValue("CARDCODE").Trim() + " ") >= 0 ||
                            temp_Commission.IndexOf(" " + Global.DB.GetStringValue("CARDCODE").Trim()) >= 0 ||
                            temp_Commission.IndexOf(Global.DB.GetStringValue("CARDCODE").Trim() + " ") >= 0)
                        {
                            VoucherTyp = Global.DB.GetStringValue("CARDCODE");
                            break;
                        }
                        Global.DB.MoveNext();
                    }
                    // "**  " marks a line for which no card code was found. "SI" is narrowed to
                    // MC, VI or MA by markers in the information text, but only when that card
                    // record exists.
                    if (VoucherTyp.Trim() == "")
                        VoucherTyp = "**  ";
                    else if (VoucherTyp.Trim() == "SI")
                    {
                        if (temp_Commission.IndexOf("ECAMC/ ") >= 0)
                        {
                            Global.DB.AddQuery("BNKCARDS", "BROWCARDS", "TYPECARD", "", 0, typrec + "MC  ", typrec + "MC  ", "NOCOMMENT");
                            Global.DB.ActivateQuery("BROWCARDS");
                            Global.DB.MoveTop();
                            if (Global.DB.SelectionReccount() > 0)
                                VoucherTyp = "MC  ";
                        }
                        else if (temp_Commission.IndexOf("BCMC / ") >= 0)
                        {
                            Global.DB.AddQuery("BNKCARDS", "BROWCARDS", "TYPECARD", "", 0, typrec + "MC  ", typrec + "MC  ", "NOCOMMENT");
                            Global.DB.ActivateQuery("BROWCARDS");
                            Global.DB.MoveTop();
                            if (Global.DB.SelectionReccount() > 0)
                                VoucherTyp = "MC  ";
                        }
                        else if (temp_Commission.IndexOf("VISA / ") >= 0)
                        {
                            Global.DB.AddQuery("BNKCARDS", "BROWCARDS", "TYPECARD", "", 0, typrec + "VI  ", typrec + "VI  ", "NOCOMMENT");
                            Global.DB.ActivateQuery("BROWCARDS");
                            Global.DB.MoveTop();
                            if (Global.DB.SelectionReccount() > 0)
                                VoucherTyp = "VI  ";
                        }
                        else if (temp_Commission.IndexOf("MAES / ") >= 0)
                        {
                            Global.DB.AddQuery("BNKCARDS", "BROWCARDS", "TYPECARD", "", 0, typrec + "MA  ", typrec + "MA  ", "NOCOMMENT");
                            Global.DB.ActivateQuery("BROWCARDS");
                            Global.DB.MoveTop();
                            if (Global.DB.SelectionReccount() > 0)
                                VoucherTyp = "MA  ";
                        }
                    }
                }
            }

            // Key positions in the information text give the amount when both a commission key and
            // a gross key are found. inti2 is the commission key position used below.
            ItsOk = false;
            inti2 = CodaFindCommission(temp_Commission, commTab);
            if (inti2 > 0 && CodaFindGross(temp_Commission, grossTab) > 0)
                ItsOk = true;

            // Voucher layout path: the Gross and Cost slices of the communication must both be
            // numeric once spaces, commas and dots are removed. A non-numeric slice clears
            // VoucherCode, and temp_Amount is left holding the cost figure.
            if (!ItsOk && VoucherCode.Trim() != "")
            {
                int starting = -1;
                int ending = -1;
                string codeInfo = string.Empty;
                GetVoucherPost(vouchers, "Gross", string.Empty, VoucherCode, ref starting, ref ending, ref codeInfo);
                // End positions are exclusive. For example, starting 20 and ending 28 reads the 8
                // characters at 20..27. The length check keeps the slice inside the communication.
                if (starting != -1 && ending != -1 && temp_Gross.Length >= ending)
                {
                    temp_Amount = temp_Gross.Substring(starting, ending - starting);
                    temp_Amount = temp_Amount.Replace(" ", "");
                    temp_Amount = temp_Amount.Replace(",", "");
                    temp_Amount = temp_Amount.Replace(".", "").Trim();
                    if (!this.Tools.IsNumeric(temp_Amount))
                        VoucherCode = "";
                }
                if (VoucherCode.Trim() != "")
                {
                    GetVoucherPost(vouchers, "Cost", string.Empty, VoucherCode, ref starting, ref ending, ref codeInfo);
                    if (starting != -1 && ending != -1 && temp_Gross.Length >= ending)
                    {
                        temp_Amount = temp_Gross.Substring(starting, ending - starting);
                        temp_Amount = temp_Amount.Replace(" ", "");
                        temp_Amount = temp_Amount.Replace(",", "");
                        temp_Amount = temp_Amount.Replace(".", "").Trim();
                        if (!this.Tools.IsNumeric(temp_Amount))
                            VoucherCode = "";
                        else
                            ItsOk = true;
                    }
                }
            }
           
            if (ItsOk)
            {
                // Without a voucher code, the amount is read from the information text at inti2.
                // The method tries the longest piece first (at most 11 characters) and shortens it
                // one character at a time until the piece, stripped of separators and signs, is
                // numeric.
                if (VoucherCode.Trim() == "")
                {
                    // Example: 12 characters "1.234,56 EUR" remain after inti2, so pieces of 11,
                    // 10, 9... characters are tried. "1.234,56 " is the first to pass and yields
                    // "123456".
                    int amountLength = temp_Commission.Length - inti2;
                    if (amountLength > 11)
                        amountLength = 11;
                    for (int i = amountLength; i >= 0; i--)
                    {
                        temp_Amount = temp_Commission.Substring(inti2, i);
                        TempUnity = temp_Amount.Replace(",", "");
                        TempUnity = TempUnity.Replace(" ", "");
                        TempUnity = TempUnity.Replace(".", "");
                        TempUnity = TempUnity.Replace("+", "");
                        TempUnity = TempUnity.Replace("-", "").Trim();
                        if (this.Tools.IsNumeric(TempUnity))
                        {
                            temp_Amount = temp_Amount.Replace(" ", "");
                            temp_Amount = temp_Amount.Replace(",", "");
                            temp_Amount = temp_Amount.Replace(".", "");
                            temp_Amount = temp_Amount.Replace("+", "");
                            temp_Amount = temp_Amount.Replace("-", "").Trim();

                            break;
                        }
                    }
                }
                if (this.Tools.IsNumeric(temp_Amount))
                {
                    // Typrec "0" searches by card type, and typrec "1" searches by the GL account
                    // on the TYPECPT index. For example, typrec "1" with GL "550000" looks up
                    // "1550000".
                    StrConvert = typrec + (typrec == "0" ? VoucherTyp : accountgl.Trim());
                    Global.DB.AddQuery("BNKCARDS", "BROWCARDS", typrec == "0" ? "TYPECARD" : "TYPECPT", "", 0,
                        StrConvert, StrConvert, "NOCOMMENT");
                    Global.DB.ActivateQuery("BROWCARDS");
                    Global.DB.MoveTop();
                    if (Global.DB.SelectionReccount() > 0)
                    {
                        // Separators were stripped, so an amount written "12,50" is stored as "
                        // 1250".
                        StrConvert = "3" + Global.DB.GetStringValue("BNKCARDS->CPTBRUT").PadRight(10) +
                            Global.DB.GetStringValue("BNKCARDS->CPTCOM").PadRight(10) +
                            temp_Amount.PadLeft(8);
                        MyLog.AddValue("Info", StrConvert);
                        Classes.Logger.Info<Coda>(MyLog.AddValue("error_code", "").AddValue("error_message", ""));                       
                        return StrConvert ;
                    }
                }
            }
            // Reached when no numeric amount was found or no matching card record exists.
            return "";
        }

        /// <summary>
        /// Recognises meal and eco voucher lines and returns "3" + gross account + commission
        /// account + amount, or "". IsChqRepas enables a scan of type "9" cards matched by CARDNAME
        /// in the communication. A matched card whose voucher Type slice does not read as MEAL is
        /// handed on to the eco pass. The eco pass scans type "8" cards and needs the Type slice to
        /// match, unless the line was already handed on. In each pass the first card whose name
        /// appears and whose amount slices parse ends the scan.
        /// </summary>
        private string SearchChq(CodeTransactionType doctype, string accountrp, string accoungl, string communic, string infocomm)
        {
            string temp_Gross = string.Empty;
            string temp_Commission = string.Empty;
            bool LSort = false;
            int intii = -1;
            int intjj = -1;
            string VoucherTyp = string.Empty;
            string CodeInfo = string.Empty;
            string CptBrut = string.Empty;
            string CptCom = string.Empty;
            string GrossOrCost = string.Empty;
            bool CheckRepasWithEco = false;
            string CodeChq = string.Empty;
            string StrConvert = "";

            // Returns "" when vouchers exists with no entries. A null vouchers still goes through,
            // and every voucher lookup then reports -1.
            if(vouchers != null && vouchers.Voucher.Count() == 0)
                return "";
            MyLog.InitLog("ImportCoda", System.Reflection.MethodBase.GetCurrentMethod().Name, Global.SocParam.SocShortName, Global.SocParam.ShortLabel(), Global.SocParam.CurrentBookyearNum.ToString());
            MyLog.AddValue("file_name", PathFile.Substring(PathFile.LastIndexOf("\\") + 1));
            Classes.Logger.Info<Coda>(MyLog.AddValue("Communication", communic).AddValue("Infocomm", infocomm).AddValue("error_code", "").AddValue("error_message", ""));
            
            CodeChq = "";
            temp_Gross = communic.ToUpper();
            temp_Commission = infocomm.Trim().ToUpper();
            LSort = false;
            CheckRepasWithEco = false;
            if (IsChqRepas == true)
            {
                // TYPECARD key "9" selects the meal card records.
                Global.DB.AddQuery("BNKCARDS", "BROWCARDS", "TYPECARD", "", 0, "9", "9", "NOCOMMENT");
                Global.DB.ActivateQuery("BROWCARDS");
                Global.DB.MoveTop();
                if (Global.DB.SelectionReccount() <= 0)
                {
                    CodeChq = "";
                }
                else
                {
                    while (Global.DB.SelectionEof() == false)
                    {
                        // A card is picked when its trimmed CARDNAME occurs in the upper-cased
                        // communication.
                        if (temp_Gross.IndexOf(Global.DB.GetStringValue("CARDNAME").Trim(), 0) >= 0)
                        {
                            LSort = true;
                            CodeChq = Global.DB.GetStringValue("CARDCODE").Trim();
                            GetVoucherPost(vouchers, "Type", "MEAL", CodeChq, ref intii, ref intjj, ref CodeInfo);

                            // A readable Type slice that differs from the MEAL TypeInformation
                            // marks the line for the eco pass. An unreadable slice leaves the line
                            // treated as meal.
                            if (intii != -1 && intjj != -1 && temp_Gross.Length >= intjj)
                            {
                                if (temp_Gross.Substring(intii, intjj - intii) != CodeInfo)
                                    CheckRepasWithEco = true;
                            }
                            if (!CheckRepasWithEco)
                            {

                                GetVoucherPost(vouchers, "Gross", "MEAL", CodeChq, ref intii, ref intjj, ref CodeInfo);

                                if (intii != -1 && intjj != -1 && temp_Gross.Length >= intjj)
                                {
                                    // Accounts come from the matched card record. GrossOrCost is
                                    // overwritten by the cost slice, so the amount returned is the
                                    // cost figure.
                                    CptBrut = Global.DB.GetStringValue("BNKCARDS->CPTBRUT").PadRight(10);
                                    GrossOrCost = temp_Gross.Substring(intii, intjj - intii);
                                    GrossOrCost = GrossOrCost.Replace(",", "").Replace(".", "").Trim();
                                    if (!this.Tools.IsNumeric(GrossOrCost))
                                        LSort = false;
                                }
                                GetVoucherPost(vouchers, "Cost", "MEAL", CodeChq, ref intii, ref intjj, ref CodeInfo);

                                if (intii != -1 && intjj != -1 && temp_Gross.Length >= intjj)
                                {
                                    CptCom = Global.DB.GetStringValue("BNKCARDS->CPTCOM").PadRight(10);
                                    GrossOrCost = temp_Gross.Substring(intii, intjj - intii);
                                    GrossOrCost = GrossOrCost.Replace(",", "").Replace(".", "").Trim();
                                    if (!this.Tools.IsNumeric(GrossOrCost))
                                        LSort = false;
                                }
                            }
                        }
                        // The cursor advances before the exit test. A name match whose slices do
                        // not parse resets LSort, so scanning goes on with the next card.
                        Global.DB.MoveNext();
                        if (Global.DB.SelectionEof() == true || LSort == true)
                            break;
                    }
                    if (LSort && !CheckRepasWithEco)
                        StrConvert = "3" + CptBrut.PadRight(10) + CptCom.PadRight(10) + GrossOrCost.PadLeft(8);
                }
            }

            LSort = false;
            // The eco pass runs for eco-only setups, or when both are enabled and the meal pass
            // handed the line on. CodeChq then holds the meal card's code, so the query narrows to
            // "8" + that code. Otherwise the code is empty and every "8" card is scanned.
            if (IsChqEco == true && IsChqRepas == false || (IsChqEco && IsChqRepas) & CheckRepasWithEco)
            {
                Global.DB.AddQuery("BNKCARDS", "BROWCARDS", "TYPECARD", "", 0, "8" + CodeChq, "8" + CodeChq, "NOCOMMENT");
                Global.DB.ActivateQuery("BROWCARDS");
                Global.DB.MoveTop();
                if (Global.DB.SelectionReccount() <= 0)
                {
                    CodeChq = "";
                }
                else
                {
                    while (Global.DB.SelectionEof() == false)
                    {
                        if (temp_Gross.IndexOf(Global.DB.GetStringValue("CARDNAME").Trim(), 0) >= 0)
                        {
                            LSort = true;
                            CodeChq = Global.DB.GetStringValue("CARDCODE").Trim();
                            // A line handed on by the meal pass skips the Type test. Otherwise the
                            // Type slice must equal the ECO TypeInformation.
                            if (!CheckRepasWithEco)
                            {
                                GetVoucherPost(vouchers, "Type", "ECO", CodeChq, ref intii, ref intjj, ref CodeInfo);
                                if (intii != -1 && intjj != -1 && temp_Gross.Length >= intjj && temp_Gross.Substring(intii, intjj - intii) == CodeInfo)
                                    CheckRepasWithEco = true;
                            }
                            if (CheckRepasWithEco)
                            {
                                GetVoucherPost(vouchers, "Gross", "ECO", CodeChq, ref intii, ref intjj, ref CodeInfo);

                                if (intii != -1 && intjj != -1 && temp_Gross.Length >= intjj)
                                {
                                    CptBrut = Global.DB.GetStringValue("BNKCARDS->CPTBRUT").PadRight(10);
                                    GrossOrCost = temp_Gross.Substring(intii, intjj - intii);
                                    GrossOrCost = GrossOrCost.Replace(",", "").Replace(".", "").Trim();
                                    if (!this.Tools.IsNumeric(GrossOrCost))
                                        LSort = false;
                                }
                                GetVoucherPost(vouchers, "Cost", "ECO", CodeChq, ref intii, ref intjj, ref CodeInfo);

                                if (intii != -1 && intjj != -1 && temp_Gross.Length >= intjj)
                                {
                                    CptCom = Global.DB.GetStringValue("BNKCARDS->CPTCOM").PadRight(10);
                                    GrossOrCost = temp_Gross.Substring(intii, intjj - intii);
                                    GrossOrCost = GrossOrCost.Replace(",", "").Replace(".", "").Trim();
                                    if (!this.Tools.IsNumeric(GrossOrCost))
                                        LSort = false;
                                }
                            }
                        }
                        Global.DB.MoveNext();
                        if (Global.DB.SelectionEof() == true || LSort == true)
                            break;
                    }
                    // A result is built only for a card that matched by name, passed or skipped
                    // the Type test and had parsable slices. An eco result replaces nothing,
                    // because the meal pass sets no result in the cases that reach here.
                    if (LSort == true & CheckRepasWithEco)
                        StrConvert = "3" + CptBrut.PadRight(10) + CptCom.PadRight(10) + GrossOrCost.PadLeft(8);
                }
            }

            MyLog.AddValue("Info", StrConvert);
            Classes.Logger.Info<Coda>(MyLog.AddValue("error_code", "").AddValue("error_message", ""));

            // The result, possibly "", is logged before it is returned.
            return StrConvert;
        }

        public int CodaFindGross(string comment, List<SplitKey> grossTab)
        {
            return FindGross(comment, grossTab);
        }

        /// <summary>
        /// Returns -1 for an empty key table, 0 for a blank comment or when no key is found, and
        /// otherwise the amount position for the first key, in list order, that occurs. A ToRight
        /// key gives the index just after the key. For example, "BRUT:" found at 10 gives 15.
        /// Otherwise the amount is assumed to end at the key, and FindPositionBeforeKey walks left
        /// from it.
        /// </summary>
        public int FindGross(string comment, List<SplitKey> grossTab)
        {
            if (grossTab.Count <= 0)
                return -1;
            int thisPosition = 0;
            int intx;
            intx = 0;
            if (comment.Trim() != "")
            {
                while (intx < grossTab.Count && thisPosition <= 0)
                {
                    thisPosition = comment.IndexOf(grossTab[intx].Key);

                    if (thisPosition >= 0)
                    {
                        if (grossTab[intx].ToRight == false)
                            thisPosition = FindPositionBeforeKey(comment, thisPosition);
                        else
                            thisPosition += grossTab[intx].Key.Length;
                    }                    
                    intx += 1;
                }
            }
            if (thisPosition <= 0)
                return 0;
            return thisPosition;
        }
      
        /// <summary>
        /// Walks left from the key over at most 11 characters, or fewer when the key is closer to
        /// the start. Once a digit has been seen, the first character that is neither numeric nor a
        /// dot or comma stops the walk, and its index is returned. If no stop is found the window's
        /// left edge is returned. For example, a key at 20 gives 9, and a key at 5 gives 0.
        /// </summary>
        public int FindPositionBeforeKey(string comment, int positionKey)
        {
            int ilength = 11;
            string test;
            int inti;
            int inti2;
            bool number = false;
            if (positionKey < 11)
                ilength = positionKey;
            inti = positionKey;
            for (inti2 = 1; inti2 <= ilength; inti2++)
            {
                string valueToSearch = comment.Substring(positionKey - inti2, 1);
                test = valueToSearch.Replace(",", "");
                test = test.Replace(".", "").Trim();
                if (this.Tools.IsNumeric(test))
                    number = true;
                inti--;
                if (number == true && (!this.Tools.IsNumeric(valueToSearch)) && valueToSearch != "." && valueToSearch != ",")
                    return inti;
            }
            return inti;
        }

        public int CodaFindCommission(string comment, List<SplitKey> commTab)
        {
            return FindCommission(comment, commTab);
        }

        /// <summary>
        /// Same search as FindGross, except that a key found at index 0 is not taken. Its position
        /// stays 0, so the next key in the list is tried.
        /// </summary>
        public int FindCommission(string Comment, List<SplitKey> commTab)
        {
            if (commTab.Count <= 0)
                return -1;
            int thisPosition = 0;
            int intx;
            intx = 0;
            if (Comment.Trim() != "")
            {
                while (intx < commTab.Count && thisPosition <= 0)
                {
                    thisPosition = Comment.IndexOf(commTab[intx].Key);

                    if (thisPosition > 0)
                    {
                        if (commTab[intx].ToRight == false)
                            thisPosition = FindPositionBeforeKey(Comment, thisPosition);
                        else
                            thisPosition += commTab[intx].Key.Length;
                    }
                    intx += 1;
                }
            }
            if (thisPosition <= 0)
                return 0;
            return thisPosition;
        }


        /// <summary>
        /// Returns the Code of the first voucher whose LongName occurs in Info. Returns "" for a
        /// null or empty list or no match.
        /// </summary>
        public string GetVoucherCode(Vouchers vouchers, string Info)
        {
            if (vouchers != null && vouchers.Voucher.Count > 0)
            {
                foreach (var item in vouchers.Voucher)
                {
                    if (Info.IndexOf(item.LongName) >= 0)
                        return item.Code;
                }
            }
            return "";
        }

        /// <summary>
        /// Resets the outputs to -1, -1 and "", then scans every voucher with this Code. An empty
        /// cardType matches all vouchers, and a voucher without CardType matches any cardType. A
        /// later match overwrites an earlier one. A "Type" request on a voucher without a Type
        /// element leaves the earlier values, and an unknown Info leaves the outputs reset.
        /// </summary>
        public void GetVoucherPost(Vouchers vouchers, string Info, string cardType, string code, ref int starting, ref int ending, ref string codeInfo)
        {
            starting = -1;
            ending = -1;
            codeInfo = string.Empty;
            if (vouchers != null && vouchers.Voucher.Count > 0)
            {
                foreach (var item in vouchers.Voucher)
                {
                    if (code == item.Code
                        && (string.IsNullOrEmpty(cardType) || cardType == item.CardType || item.CardType == null))
                    {
                        switch (Info)
                        {
                            case "Gross":
                                starting = item.Gross.StartingPosition;
                                ending = item.Gross.EndingPosition;
                                codeInfo = string.Empty;
                                break;

                            case "Cost":
                                starting = item.Cost.StartingPosition;
                                ending = item.Cost.EndingPosition;
                                codeInfo = string.Empty;
                                break;

                            case "Type":
                                if (item.Type != null)
                                {
                                    starting = item.Type.StartingPosition;
                                    ending = item.Type.EndingPosition;
                                    codeInfo = item.Type.TypeInformation;
                                }
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the TypeInformation of the first voucher with this Code and card type, or "".
        /// Unlike GetVoucherPost, a voucher with a null CardType does not match a non-empty
        /// cardType here.
        /// </summary>
        public string GetVoucherType(Vouchers vouchers, string cardType, string code)
        {
            if (vouchers != null && vouchers.Voucher.Count > 0)
            {
                foreach (var item in vouchers.Voucher)
                {
                    if (code == item.Code && (string.IsNullOrEmpty(cardType) || cardType == item.CardType))
                    {
                        return item.Type != null ? item.Type.TypeInformation : string.Empty;
                    }
                }
            }
            return "";
        }
    }

    /// <summary>
    /// Root of the XML voucher layout read into the vouchers member that the search methods pass
    /// around.
    /// </summary>
    [XmlRoot(ElementName = "Vouchers")]

    public class Vouchers
    {
        /// <summary>
        /// Filled from each repeated &lt;Voucher&gt; child element.
        /// </summary>
        [XmlElement(ElementName = "Voucher")]
        public List<Voucher> Voucher;
    }

    /// <summary>
    /// One voucher layout. Code links it to card records, and LongName is searched for in the
    /// communication. Type, Gross and Cost give the slices to read.
    /// </summary>
    [XmlRoot(ElementName = "Voucher")]
    public class Voucher
    {
        /// <summary>
        /// Compared with the cardType argument ("MEAL" or "ECO" in SearchChq). A missing element
        /// still matches in GetVoucherPost.
        /// </summary>
        [XmlElement(ElementName = "CardType")]
        public string CardType { get; set; }
        [XmlElement(ElementName = "Code")]
        public string Code { get; set; }
        [XmlElement(ElementName = "Name")]
        public string Name { get; set; }
        [XmlElement(ElementName = "LongName")]
        public string LongName { get; set; }
        [XmlElement(ElementName = "Type")]
        public VoucherType Type { get; set; }
        /// <summary>
        /// Start and end of the gross figure in the upper-cased communication, used with an
        /// exclusive end.
        /// </summary>
        [XmlElement(ElementName = "Gross")]
        public VoucherPosition Gross { get; set; }
        [XmlElement(ElementName = "Cost")]
        public VoucherPosition Cost { get; set; }
    }


    /// <summary>
    /// Slice of the communication that identifies the voucher kind. For example, StartingPosition
    /// 10 and EndingPosition 14 read the characters at 10..13, which must equal TypeInformation.
    /// </summary>
    public class VoucherType
    {
        [XmlElement(ElementName = "StartingPosition")]
        public int StartingPosition { get; set; }
        [XmlElement(ElementName = "EndingPosition")]
        public int EndingPosition { get; set; }
        [XmlElement(ElementName = "TypeInformation")]
        public string TypeInformation { get; set; }
    }
}
