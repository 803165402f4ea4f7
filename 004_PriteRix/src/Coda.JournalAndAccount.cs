/*
 * Links a bank statement being imported to rows of the accounting database. GetJournal and
 * FoundTheDBK scan the journal table for the journal whose option list holds the statement's bank
 * number or IBAN. CheckIfVirementGroupe and SeekInforWithComm turn a payment communication into a
 * document key and look that document up. ReturnNumAccnt finds the customer or supplier whose bank
 * details match a counterparty account. All of them share the Global.DB cursor and move it between
 * aliases, queries and records. Only some of them put the previous alias back, so callers must not
 * expect the selection to survive a call. Results go back through return values and ref
 * parameters, and the search state of one CheckIfVirementGroupe call feeds the next.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using log4net;
using System.Reflection;
using PriteRix.Classes;

namespace PriteRix
{
    public partial class Coda
    {
        #region Variables
        /// <summary>
        /// Find the journal of the bank account
        /// </summary>
        private string GetJournal(string BankNumber, string BusinessAccount, string currency = null)
        {
            // cResult holds the DBKOPT option list of the current journal; on a match it is
            // overwritten with the DBKID that is returned.
            string cResult = string.Empty;
            string busacc = string.Empty;
            // tmpAccnt keeps the input exactly as given, so the fallback after the loop can take
            // its length and its last three characters.
            string tmpAccnt = BankNumber;
            int nQuery = 1;
            // recnoBicb is the record number of a candidate journal with the same IBAN and
            // currency but a blank BUSACC item; zero means no candidate.
            int recnoBicb = 0;

            // Returns null for a missing or very short number. A number that simply matches no
            // journal gets the empty string at the end, so callers can tell the two cases apart.
            if (string.IsNullOrEmpty(BankNumber) || BankNumber.Length < 3)
            {
                return null;
            }
            if (currency == null)
                currency = string.Empty;

            //Start
            MyLog.InitLog("ImportCoda", System.Reflection.MethodBase.GetCurrentMethod().Name, this.Global.SocParam.SocShortName, this.Global.SocParam.ShortLabel(), this.Global.SocParam.CurrentBookyearNum.ToString());
            // Only the part after the last backslash is logged. A path without a backslash gives
            // IndexOf -1, so the whole path is logged.
            MyLog.AddValue("file_name", this.PathFile.Substring(this.PathFile.LastIndexOf(@"\") + 1));
            MyLog.AddValue("BankNumber", BankNumber);

            // Registers the FNDBKPNUM query on the DBK table, makes it the current selection and
            // moves to its first record, so the loop below scans every journal it selects in query
            // order.
            this.Global.DB.AddQuery("DBK", "FNDBKPNUM", "ID", "", 0, "4", "4", "NO COMMENT");
            this.Global.DB.ActivateQuery("FNDBKPNUM");
            this.Global.DB.MoveTop();
            // A number that starts with letters is treated as an IBAN and matched on its "IBAN="
            // item (nQuery 2). A number that starts with digits is matched on the formatted
            // "BKCPT=" item (nQuery 1).
            if(Tools.IsNumeric(BankNumber.Substring(0, 2))==false)
            {
                if(this.isIbanBicAuto)
                {
                    // With IBAN/BIC auto-detection on, a Belgian number of 30 or more characters
                    // carries its business account in the last three characters. Those are split
                    // off, and the rest has its spaces removed below.
                    if(BankNumber.Substring(0, 2)=="BE" && BankNumber.Length>=30)
                    {
                        busacc = BankNumber.Substring(BankNumber.Length-3);
                        BankNumber = BankNumber.Substring(0, BankNumber.Length-3);
                    }
                    else if(BankNumber.Substring(0, 2)=="BE" && BusinessAccount.Length>=0)
                    {
                        busacc = BusinessAccount.Trim();
                        BankNumber = BankNumber.Trim();
                    }
                    else
                    {
                        busacc = "";
                    }
                }
                // Spaces are removed so the number can match an "IBAN=" item written without
                // blanks, e.g. "BE00 1111 2222 3333" becomes "BE00111122223333".
                BankNumber = BankNumber.Replace(" ", "");
                nQuery = 2;
            }

            while (!this.Global.DB.SelectionEof())
            {
                cResult = this.Global.DB.GetStringValue("DBKOPT");
                switch (nQuery)
                {
                    case 1:
                        if (string.IsNullOrEmpty(currency))
                        {
                            // No currency requested: the number is parsed and laid out in the
                            // domestic mask, e.g. "001234567890" parses to 1234567890 and must
                            // appear as "BKCPT=001-2345678-90". Shorter numbers gain leading
                            // zeros. The journal's DEV item must be the company currency or blank.
                            if (cResult.IndexOf(@"BKCPT=" + string.Format("{0:000-0000000-00}", long.Parse(BankNumber))) >= 0 && (Tools.GetItemValueInList(cResult, "DEV") == Global.SocParam.SocCurrency() || Tools.GetItemValueInList(cResult, "DEV") == string.Empty))
                            {

                                cResult = this.Global.DB.GetStringValue("DBKID");
                                Logger.Info<Coda>(MyLog.AddValue("DbkId", cResult));
                                return cResult;
                            }
                        }
                        else if (cResult.IndexOf(@"BKCPT=" + string.Format("{0:000-0000000-00}", long.Parse(BankNumber))) >= 0 && (Tools.GetItemValueInList(cResult, "DEV") == currency || (string.IsNullOrEmpty(currency) && Tools.GetItemValueInList(cResult, "DEV") == this.Global.SocParam.SocCurrency())))
                        {
                            // A currency was requested, so DEV must equal it exactly; a journal
                            // with a blank DEV no longer qualifies.
                            cResult = this.Global.DB.GetStringValue("DBKID");
                            Logger.Info<Coda>(MyLog.AddValue("DbkId", cResult));
                            return cResult;
                        }
                        break;
                    case 2:
                        if (this.isIbanBicAuto)
                        {
                            // With no business account to match, only journals whose BUSACC item
                            // is blank qualify. A journal tied to a business account is never
                            // picked for a bare IBAN.
                            if (string.IsNullOrEmpty(busacc))
                            {
                                // IndexOf makes this a substring test on the option list. The
                                // currency rule is the same in every IBAN branch: DEV equals the
                                // requested currency or, when none was requested, the company
                                // currency.
                                if (cResult.IndexOf("IBAN=" + BankNumber) >= 0 && (Tools.GetItemValueInList(cResult, "DEV") == currency || (string.IsNullOrEmpty(currency) && Tools.GetItemValueInList(cResult, "DEV") == this.Global.SocParam.SocCurrency())) && (Tools.GetItemValueInList(cResult, "BUSACC") == string.Empty))
                                {
                                    cResult = this.Global.DB.GetStringValue("DBKID");
                                    Logger.Info<Coda>(MyLog.AddValue("DbkId", cResult));
                                    return cResult;
                                }
                            }
                            else
                            {
                                if (cResult.IndexOf("IBAN=" + BankNumber) >= 0 && (Tools.GetItemValueInList(cResult, "DEV") == currency || (string.IsNullOrEmpty(currency) && Tools.GetItemValueInList(cResult, "DEV") == this.Global.SocParam.SocCurrency())))
                                {

                                    // An exact business-account match wins at once and ends the
                                    // scan, whatever fallback was remembered earlier.
                                    if (Tools.GetItemValueInList(cResult, "BUSACC").Trim() == busacc.Trim())
                                    {
                                        BankNumber = tmpAccnt;
                                        recnoBicb = 0;
                                        cResult = this.Global.DB.GetStringValue("DBKID");
                                        Logger.Info<Coda>(MyLog.AddValue("DbkId", cResult));
                                        return cResult;

                                    }
                                    else if (Tools.GetItemValueInList(cResult, "BUSACC") == string.Empty)
                                    {
                                        // A journal with the right IBAN and currency but no
                                        // business account is kept as a fallback. Later ones
                                        // overwrite it, so the last such journal in query order is
                                        // used, and only when no exact match turns up.
                                        recnoBicb = this.Global.DB.RecNo();
                                    }
                                }
                            }
                        }
                        else if(cResult.IndexOf("IBAN=" + BankNumber) >= 0)
                        {
                            // Without auto-detection, business accounts are ignored: the first
                            // journal whose IBAN and currency match is returned.
                            if (Tools.GetItemValueInList(cResult, "DEV") == currency || (string.IsNullOrEmpty(currency) && Tools.GetItemValueInList(cResult, "DEV") == this.Global.SocParam.SocCurrency()))
                            {
                                cResult = this.Global.DB.GetStringValue("DBKID");
                                Logger.Info<Coda>(MyLog.AddValue("DbkId", cResult));
                                return cResult;
                            }
                        }
                        break;
                }
                // Advances to the next journal; a return above leaves the cursor on the matching
                // record instead.
                this.Global.DB.MoveNext();
            }
            if(this.isIbanBicAuto)
            {
                // The fallback applies only when the scan found no exact business-account match, a
                // candidate was recorded, and a business account was being looked for.
                if (recnoBicb !=0 && !string.IsNullOrWhiteSpace(busacc))
                {
                    // Rebuilds the full account number: the spaceless IBAN, then blanks to make up
                    // the length lost to trimming, then the last three characters of the input.
                    // Example: a 33-character input whose IBAN part is 16 characters long becomes
                    // 16 + 14 blanks + 3 characters, 33 characters in all. A business account
                    // taken from the header trimmed nothing, so no blanks are added.
                    BankNumber = BankNumber + new string(' ', Math.Max(0, tmpAccnt.Length - BankNumber.Length - 3)) + tmpAccnt.Substring(tmpAccnt.Length - 3, 3) ;
                    // Moves the cursor back to the remembered journal so its DBKID can be read;
                    // the selection stays on that record.
                    this.Global.DB.MoveAbsolute(recnoBicb);
                    cResult = this.Global.DB.GetStringValue("DBKID");
                    Logger.Info<Coda>(MyLog.AddValue("DbkId", cResult));
                    return cResult;
                }
            }
            // No journal matched: logs an empty DbkId and returns the empty string, not null.
            Logger.Info<Coda>(MyLog.AddValue("DbkId", ""));
            return "";
        }

        private void CheckIfVirementGroupe(string sTypeOp, string sComm, decimal sAmount, ref string Accountgl, ref string Document, ref string nStatus, ref int nRecno, ref string tmpAccountgl, ref bool IsRefFounded, ref string tmpDocument, ref int tmpRecno, ref string tmpCurrentStatus)
        {
            // Recognises a grouped-transfer reference "WB…" in the communication of certain
            // operation codes and, when a document with that key exists, proposes its account,
            // document key, status and record number. Proposals are built in the tmp ref
            // parameters. Accountgl, Document, nStatus and nRecno change only at the end, and only
            // when both account and document are non-blank and the status is not "3".
            string orderAlias = string.Empty;
            string strParam = string.Empty;
            string g = string.Empty;
            // ok turns true only when "WB" is followed by exactly the number of digits the
            // book-year rule below expects.
            bool ok = false;
            string Ref = string.Empty;
            // isTwoChar marks the seven-digit form, whose first two digits give the book year.
            bool isTwoChar=false;

            MyLog.InitLog("ImportCoda", System.Reflection.MethodBase.GetCurrentMethod().Name, this.Global.SocParam.SocShortName, this.Global.SocParam.ShortLabel(), this.Global.SocParam.CurrentBookyearNum.ToString());
            MyLog.AddValue("file_name", this.PathFile.Substring(this.PathFile.LastIndexOf(@"\") + 1));

            // Characters two to five of sTypeOp must be 0107, 0105, 0207 or 0205, or 0150 or 0250
            // with a first character other than "0", so sTypeOp needs at least five characters.
            // Any other code takes the else branch, which keeps the caller's values with status
            // "3".
            if (sTypeOp.Substring(1, 4) == "0107" | (sTypeOp.Substring(1, 4) == "0150" && sTypeOp.Substring(0, 1) != "0") | sTypeOp.Substring(1, 4) == "0105" | sTypeOp.Substring(1, 4) == "0207" | (sTypeOp.Substring(1, 4) == "0250" && sTypeOp.Substring(0, 1) != "0") | sTypeOp.Substring(1, 4) == "0205")
            {
                // The current alias is saved here and restored after the lookups, because SetQuery
                // switches the active selection.
                orderAlias = this.Global.DB.GetCurrentAlias();
                // A first character of "1" or "2" performs the lookup. A first character of "5" or
                // "6" relies on IsRefFounded and the tmp values left by an earlier call.
                if (sTypeOp.Substring(0, 1) == "1" | sTypeOp.Substring(0, 1) == "2")
                {
                    // Clearing tmpAccountgl means the final copy can only happen if the BTRSF
                    // query below supplies an account.
                    tmpAccountgl = "";
                    this.IsODVirColExist = false;

                    if (sComm.IndexOf("WB") >= 0)
                    {
                        // Padding short communications to nine characters keeps the
                        // Substring(sComm.Length - 9) calls below inside the string.
                        if (sComm.Length >= 9)
                        {
                            sComm = sComm;
                        }
                        else
                        {
                            sComm = sComm.PadRight(9);
                        }
                        // With more than nine book years, a seven-digit reference carries a
                        // two-digit book year. A six-digit reference keeps the one-digit layout
                        // used in the else branch.
                        if (this.Global.SocParam.BookyearCount > 9)
                        {
                            // Ref is the communication without "WB", trimmed, e.g. "WB1203004"
                            // gives "1203004" (seven digits, two-digit year) and "WB103004" gives
                            // "103004" (six digits). Val > 0 rejects an all-zero reference.
                            Ref = (sComm.Replace("WB", "")).Trim();
                            if (Ref.Trim() != "" && Tools.Val(Ref) > 0)
                            {
                                if (Ref.Length==7)
                                {
                                    isTwoChar=true;
                                    ok = (sComm.Substring(sComm.IndexOf("WB"), 2) == "WB" && Tools.IsNumeric(sComm.Substring(sComm.IndexOf("WB") + 2, 7)));
                                    g = Ref;
                                    
                                }
                                else if (Ref.Length == 6)
                                {
                                    isTwoChar=false;
                                    ok = (sComm.Substring(sComm.IndexOf("WB"), 2) == "WB" && Tools.IsNumeric(sComm.Substring(sComm.IndexOf("WB") + 2, 6)));
                                    // The six-digit form keeps the "WB" prefix: g is the last nine
                                    // characters trimmed, e.g. "WB103004 " gives "WB103004", which
                                    // is the layout the key built below reads by position.
                                    g = sComm.Substring(sComm.Length - 9).Trim();
                                    
                                }
                            }
                        }
                        else
                        {
                            // In the one-digit layout, the two characters after "WB" must have a
                            // positive value, and ok then requires six digits after "WB".
                            if (Tools.Val(sComm.Substring(sComm.IndexOf("WB")+2, 2)) > 0)
                            {
                                ok = (sComm.Substring(sComm.IndexOf("WB"), 2) == "WB" && Tools.IsNumeric(sComm.Substring(sComm.IndexOf("WB") + 2, 6)));

                                g = sComm.Substring(sComm.Length - 9).Trim();
                                // If the communication ends in nine or more blanks, the tail is
                                // empty. An eight-character reference such as "WB103004" followed
                                // by ten blanks is then taken from the trimmed text instead.
                                if (g.Trim() == "" && sComm.Trim().Length == 8)
                                {
                                    g = sComm.Trim();
                                }
                            }
                        }
                    }
                    if (ok)
                    {
                        IsRefFounded = true;
                        // The account for the transfer is the NUMBER of the first record of the
                        // ACF query BTRSF. If that query is empty, tmpAccountgl stays blank and
                        // the final copy does not happen.
                        SetQuery(@"ACF", @"BTRSF", "BTRSF");
                        if (this.Global.DB.SelectionReccount() > 0)
                        {
                            this.Global.DB.MoveTop();
                            tmpAccountgl = this.Global.DB.GetStringValue("NUMBER");
                        }

                        //11  2 11 2 11111111 (odvir.ref)
                        //     12    2 44321013  (odcol.ref)
                        SetQuery("DBK", "5", "5");
                        // Among the journals of DBK query "5", the first whose DBKTYPE2 is "3"
                        // supplies the DBKID at the head of the DOC key. If there is none,
                        // strParam stays empty and the DOC query below runs with an empty range.
                        if (this.Global.DB.SelectionReccount() > 0)
                        {
                            this.Global.DB.MoveTop();
                            while (!this.Global.DB.SelectionEof())
                            {
                                if (this.Global.DB.GetStringValue("DBKTYPE2") == "3")
                                {
                                    if(isTwoChar)
                                    {
                                        // The key is the journal id, the book year derived from
                                        // the first two digits, the period and the document number
                                        // (all seven digits, as the six after "WB" below) padded to
                                        // eight characters. This must follow the layout of the DOC
                                        // query key.
                                        strParam = this.Global.DB.GetStringValue("DBKID") + Tools.ValYear(Tools.Val(g.Substring(0, 2))) + g.Substring(2, 2);
                                        strParam = strParam + g.Substring(0, 7).PadLeft(8);
                                        break;
                                    }
                                    // One-digit form, traced with g = "WB103004": character 2 "1"
                                    // is the book year, characters 3-4 "03" the period, and
                                    // characters 2-7 "103004" padded to "  103004" the document
                                    // number. The key is DBKID + "1" + "03" + "  103004".
                                    strParam = this.Global.DB.GetStringValue("DBKID") + g.Substring(2, 1) + g.Substring(3, 2);
                                    strParam = strParam + g.Substring(2, 6).PadLeft(8);
                                    break;
                                }
                                this.Global.DB.MoveNext();
                            }
                        }
                        SetQuery("DOC", strParam, strParam);
                        // Each document in the key range becomes a candidate with status "1", so
                        // without an amount match the last record of the range is proposed.
                        if (this.Global.DB.SelectionReccount() > 0)
                        {
                            this.Global.DB.MoveTop();
                            while (!this.Global.DB.SelectionEof())
                            {
                                IsRefFounded = true;
                                this.IsODVirColExist = true;
                                // tmpDocument is the journal code, book year, period, document
                                // number padded to eight characters, and document order,
                                // concatenated.
                                tmpDocument = this.Global.DB.GetStringValue("DBKCODE") + this.Global.DB.GetStringValue("BOOKYEAR") + this.Global.DB.GetStringValue("PERIOD") + this.Global.DB.GetStringValue("DOCNUMBER").PadLeft(8) + this.Global.DB.GetStringValue("DOCORDER");
                                tmpCurrentStatus = "1";
                                tmpRecno = this.Global.DB.RecNo();
                                // A record whose AMOUNTEUR equals the statement amount exactly is
                                // preferred: it gets status "2" and ends the scan.
                                if (sAmount == this.Global.DB.GetDecimalValue("AMOUNTEUR"))
                                {
                                    tmpDocument = this.Global.DB.GetStringValue("DBKCODE") + this.Global.DB.GetStringValue("BOOKYEAR") + this.Global.DB.GetStringValue("PERIOD") + this.Global.DB.GetStringValue("DOCNUMBER").PadLeft(8) + this.Global.DB.GetStringValue("DOCORDER");
                                    tmpCurrentStatus = "2";
                                    tmpRecno = this.Global.DB.RecNo();
                                    break;
                                }
                                this.Global.DB.MoveNext();
                            }
                        }
                        else
                        {
                            // No document with that key: the reference counts as not found and
                            // status "3" keeps the outputs unchanged.
                            IsRefFounded = false;
                            tmpCurrentStatus = "3";
                        }
                    }
                    else
                    {
                        IsRefFounded = false;
                    }
                }
                else if (sTypeOp.Substring(0, 1) == "5" || sTypeOp.Substring(0, 1) == "6")
                {
                    // Rows with a first character of "5" or "6" do no lookup of their own. If the
                    // earlier call found nothing, status "3" is set, so nothing is copied. If it
                    // succeeded, the tmp values kept from that call are copied below.
                    if (!IsRefFounded)
                    {
                        tmpCurrentStatus = "3";
                        tmpAccountgl = Accountgl;
                        tmpDocument = Document;
                        tmpRecno = 0;
                    }
                }
                // Restores the alias saved before the lookups; the non-matching branch below never
                // changed it.
                this.Global.DB.ActivateAlias(orderAlias);
            }
            else
            {
                // For other operation codes, status "3" makes the final test fail, so the caller's
                // values stay as they were.
                this.IsODVirColExist = false;
                tmpAccountgl = Accountgl;
                tmpDocument = Document;
                tmpCurrentStatus = "3";
                tmpRecno = nRecno;
            }

            // The outputs are replaced only by a complete proposal: an account and a document
            // found, and a status of "1" or "2".
            if (tmpAccountgl.Trim() != "" && tmpDocument.Trim() != "" && tmpCurrentStatus != "3")
            {
                Accountgl = tmpAccountgl;
                Document = tmpDocument;
                nStatus = tmpCurrentStatus;
                nRecno = tmpRecno;
            }
            MyLog.AddValue("Document", Document);
            MyLog.AddValue("AccountGL", Accountgl);
            MyLog.AddValue("Status", nStatus);
            MyLog.AddValue("Recno", nRecno.ToString());
            Logger.Info<Coda>(MyLog);
        }
        /// <summary>
        /// Find the journal of the bank account
        /// </summary>
        /// <param name="Accnt"></param>
        /// <returns></returns>
        private string FoundTheDBK(ref string Accnt)
        {
            // Performs the same journal search as GetJournal, but without a currency argument and
            // with the account by reference. The caller gets Accnt back trimmed and
            // space-stripped, restored to its original text on an exact business-account match, or
            // rebuilt on the fallback. The return value is the DBKID, or an empty string when no
            // journal matches.
            int nQuery;
            string tmpRemovedSpace = string.Empty;
            int recnoBicb;
            string busacc = string.Empty;
            string dbkid = string.Empty;


            MyLog.InitLog("ImportCoda", System.Reflection.MethodBase.GetCurrentMethod().Name, this.Global.SocParam.SocShortName, this.Global.SocParam.ShortLabel(), this.Global.SocParam.CurrentBookyearNum.ToString());
            MyLog.AddValue("file_name", this.PathFile.Substring(this.PathFile.LastIndexOf(@"\") + 1));

            // DBK is activated before the query is added, and the FNDBKPNUM query then becomes the
            // scanned selection.
            this.Global.DB.ActivateAlias("DBK");
            this.Global.DB.MoveTop();
            this.Global.DB.AddQuery("DBK", "FNDBKPNUM", "ID", "", 0, "4", "4", "NOCOMMENT");
            this.Global.DB.ActivateQuery("FNDBKPNUM");
            this.Global.DB.MoveTop();
            nQuery = 1;
            recnoBicb=0;
            // tmpRemovedSpace keeps the untrimmed input for restoring Accnt and for rebuilding it
            // from its length and last three characters.
            tmpRemovedSpace = Accnt;
            busacc = "";
            // Trimming comes before the prefix test, so leading blanks do not hide the country
            // code; Substring(0, 2) needs at least two characters.
            Accnt = Accnt.Trim();
            if (Tools.IsNumeric(Accnt.Substring(0, 2))==false)
            {
                if (this.isIbanBicAuto)
                {
                    // Example: a 31-character input made of "BE00111122223333", 12 blanks and
                    // "001" gives busacc "001" and Accnt "BE00111122223333".
                    if (Accnt.Substring(0, 2) == "BE" && Accnt.Trim().Length >= 30)
                    {
                        busacc = Accnt.Substring(Accnt.Length - 3);
                        Accnt = Accnt.Substring(0, Accnt.Length - 3).Replace(" ","");
                    }
                    else
                    {
                        busacc = "";
                        Accnt = Accnt.Replace(" ","");
                    }
                }
                else
                {
                    Accnt = Accnt.Replace(" ","");
                }
                nQuery = 2;
            }

            while (!this.Global.DB.SelectionEof())
            {
                if (nQuery == 1)
                {
                    // Domestic numbers are matched on "BKCPT=" with the account text as given, not
                    // reformatted as in GetJournal. DEV must be the company currency or blank.
                    if (this.Global.DB.GetStringValue("DBKOPT").IndexOf(@"BKCPT=" + Accnt) >= 0 && (Tools.GetItemValueInList(this.Global.DB.GetStringValue("DBKOPT"), "DEV") == this.Global.SocParam.SocCurrency() || Tools.GetItemValueInList(this.Global.DB.GetStringValue("DBKOPT"), "DEV") == string.Empty))
                    {
                        dbkid = this.Global.DB.GetStringValue("DBKID");
                        break;
                    }
                }
                else if (this.isIbanBicAuto)
                {
                    // This method applies no currency test to IBAN matches. Without a business
                    // account, only journals with a blank BUSACC item qualify.
                    if (busacc.Trim() == "")
                    {
                        // BUSACC is read through the qualified name "DBK->DBKOPT", which is the
                        // option list of the same journal record.
                        if (this.Global.DB.GetStringValue("DBKOPT").IndexOf(@"IBAN=" + Accnt) >= 0 && Tools.GetItemValueInList(this.Global.DB.GetStringValue("DBK->DBKOPT"), "BUSACC").Trim() == "")
                        {
                            dbkid = this.Global.DB.GetStringValue("DBKID");
                            break;
                        }
                    }
                    else if (this.Global.DB.GetStringValue("DBKOPT").IndexOf(@"IBAN=" + Accnt) >= 0)
                    {
                        // An exact business-account match ends the scan, and Accnt goes back to
                        // the caller's original text.
                        if (Tools.GetItemValueInList(this.Global.DB.GetStringValue("DBK->DBKOPT"), "BUSACC").Trim() == busacc.Trim())
                        {
                            dbkid = this.Global.DB.GetStringValue("DBKID");
                            Accnt = tmpRemovedSpace;
                            recnoBicb = 0;
                            break;
                        }
                        else if (Tools.GetItemValueInList(this.Global.DB.GetStringValue("DBK->DBKOPT"), "BUSACC").Trim() == "")
                        {
                            // A journal with the IBAN but no business account is remembered; the
                            // last one in query order is used if no exact match follows.
                            recnoBicb = this.Global.DB.RecNo();
                        }
                    }
                }
                else if (this.Global.DB.GetStringValue("DBKOPT").IndexOf(@"IBAN=" + Accnt) >= 0)
                {
                    // Without auto-detection, the first journal whose option list contains the
                    // IBAN wins, whatever its BUSACC and DEV items.
                    dbkid = this.Global.DB.GetStringValue("DBKID");
                    break;
                }
                this.Global.DB.MoveNext();
            }
            if (this.isIbanBicAuto)
            {
                // The fallback applies only when the scan found no exact business-account match
                // and a blank-BUSACC journal was remembered.
                if (recnoBicb != 0 && busacc.Trim() != "")
                {
                    // Rebuilds the account to its original length: with the 31-character example,
                    // 16 IBAN characters + (31 - 16 - 3 = 12) blanks + "001".
                    Accnt = Accnt + string.Empty.PadLeft(tmpRemovedSpace.Length - Accnt.Length - 3) + tmpRemovedSpace.Substring(tmpRemovedSpace.Length - 3);
                    if (recnoBicb != 0)
                    {
                        this.Global.DB.MoveAbsolute(recnoBicb);
                        dbkid = this.Global.DB.GetStringValue("DBKID");
                    }
                }
            }
            // Logs the chosen DBKID, empty when nothing matched, and returns it with the cursor on
            // the last record read.
            MyLog.AddValue("DbkId", dbkid);
            Logger.Info<Coda>(MyLog);
            return dbkid;
        }
        /// <summary>
        /// Seek the document matching the communication
        /// </summary>
        /// <param name="Comm"></param>
        /// <param name="isVCS"> if true communication is a vir com struc else communication is normal</param>
        /// <param name="sAmountEur"></param>
        /// <param name="NumCpt"></param>
        /// <param name="DocFounded"></param>
        /// <param name="sAccountRp"></param>
        /// <param name="sAccountGL"></param>
        /// <param name="sType"></param>
        /// <param name="FoundStatus"></param>
        /// <param name="cRecNo"></param>
        /// <param name="VcsCom"></param>
        private void SeekInforWithComm(string Comm, bool isVCS, decimal sAmountEur, string NumCpt, ref string DocFounded, ref string sAccountRp, ref string sAccountGL, ref string sType, ref string FoundStatus, ref int cRecNo, string VcsCom)
        {
            // Runs the full search with an empty operation code, so only isVCS decides between the
            // structured and free-text lookups.
            SeekInforWithComm(Comm, isVCS, sAmountEur, NumCpt, ref DocFounded, ref sAccountRp, ref sAccountGL, ref sType, ref FoundStatus, ref cRecNo, VcsCom, "");
        }
        /// <summary>
        /// Seek the document matching the communication and the type of operation
        /// </summary>
        /// <param name="Comm"></param>
        /// <param name="isVCS"> if true communication is a vir com struc else communication is normal</param>
        /// <param name="sAmountEur"></param>
        /// <param name="NumCpt"></param>
        /// <param name="DocFounded"></param>
        /// <param name="sAccountRp"></param>
        /// <param name="sAccountGL"></param>
        /// <param name="sType"></param>
        /// <param name="FoundStatus"></param>
        /// <param name="cRecNo"></param>
        /// <param name="VcsCom"></param>
        private void SeekInforWithComm(string Comm, bool isVCS, decimal sAmountEur, string NumCpt, ref string DocFounded, ref string sAccountRp, ref string sAccountGL, ref string sType, ref string FoundStatus, ref int cRecNo, string VcsCom, string TypeOperation)
        {
            // Resolves a communication to a document and its accounts through ReturnInfoWithVCS
            // (structured) or ReturnInfoWithOutVCS (free text), which fill the ref outputs.
            // FoundStatus "3" means nothing has been found yet, and each fallback step checks it.
            bool virGroup;
            string tmpComm = string.Empty;

            MyLog.InitLog("ImportCoda", System.Reflection.MethodBase.GetCurrentMethod().Name, this.Global.SocParam.SocShortName, this.Global.SocParam.ShortLabel(), this.Global.SocParam.CurrentBookyearNum.ToString());
            MyLog.AddValue("file_name", this.PathFile.Substring(this.PathFile.LastIndexOf(@"\") + 1));
            Logger.Info<Coda>(MyLog);
            
            virGroup = false;
            // The ONLYVCS item of CODA_PARAM decides below whether a structured communication may
            // fall back to the free-text lookup.
            bool OnlyVcs = (Tools.GetItemValueInList(this.Global.SocParam.GetParamValue("CODA_PARAM"), "ONLYVCS") == "1");

            // Reset at the start, so the later "!= 3" tests see only what this call found.
            FoundStatus = "3";
            if (TypeOperation.Trim() != "")
            {
                // These are the same grouped-transfer codes as in CheckIfVirementGroupe, except
                // that 0150 and 0250 are accepted whatever the first character. Only a first
                // character of "1" goes on to check for a "WB" reference.
                if (TypeOperation.Substring(1, 4) == "0107" | TypeOperation.Substring(1, 4) == "0150" | TypeOperation.Substring(1, 4) == "0105" | TypeOperation.Substring(1, 4) == "0207" | TypeOperation.Substring(1, 4) == "0250" | TypeOperation.Substring(1, 4) == "0205")
                {
                    if (TypeOperation.Substring(0, 1) == "1")
                    {
                        // The communication must start with "WB" followed by six digits of
                        // positive value; Substring(8, 1) below needs at least nine characters.
                        if (Comm.Substring(0, 2) == "WB" && Tools.IsNumeric(Comm.Substring(2, 6)) && Tools.Val(Comm.Substring(Comm.IndexOf("WB") + 2, 6)) > 0)
                        {
                            virGroup = true;
                            // A digit in the ninth position means the seven-digit form, e.g.
                            // "WB1203004…" gives "WB1203004". A non-digit there gives the
                            // eight-character form, e.g. "WB103004 …" gives "WB103004".
                            if (!Tools.IsNumeric(Comm.Substring(8, 1)))
                            {
                                tmpComm = Comm.Substring(0, 8);
                            }
                            else
                            {
                                tmpComm = Comm.Substring(0, 9);
                            }
                        }
                    }
                }
                else
                {
                    if (!isVCS)
                    {
                        if (TypeOperation.Substring(1, 4) == "0101" || TypeOperation.Substring(1, 4) == "0201")
                        {
                            if (FoundStatus != "3")
                            {
                                return;
                            }
                        }
                    }

                    if (!isVCS && TypeOperation.Substring(1, 4) == "0301")
                    {
                        // A free-text communication with operation code 0301 or 0550 is first
                        // tried as a structured one with its raw text; a hit ends the search.
                        ReturnInfoWithVCS(Comm, sAmountEur, ref DocFounded, ref sAccountGL, ref sAccountRp, ref sType, ref FoundStatus, ref cRecNo);
                        if (FoundStatus != "3")
                        {
                            return;
                        }
                    }
                    else if (!isVCS && TypeOperation.Substring(1, 4) == "0550")
                    {
                        ReturnInfoWithVCS(Comm, sAmountEur, ref DocFounded, ref sAccountGL, ref sAccountRp, ref sType, ref FoundStatus, ref cRecNo);
                        if (FoundStatus != "3")
                        {
                            return;
                        }
                    }
                }
            }
            // A grouped-transfer reference is always searched as free text, even if the caller
            // flagged the communication as structured.
            if (virGroup)
            {
                isVCS = false;
                Comm = tmpComm;
            }
            if (isVCS == true)
            {
                double number = 0;
                // A structured communication is parsed as a number and rendered in the +++ mask,
                // e.g. "123456789012" becomes "+++123/4567/89012+++" and "42" becomes
                // "+++000/0000/00042+++".
                if (!string.IsNullOrWhiteSpace(Comm) && double.TryParse(Comm.Trim(), out number))
                {
                    Comm = string.Format("{0:+++000/0000/00000+++}", Convert.ToDouble(number));
                    //security to reject the invalid format of vcs
                    if (OnlyVcs && Comm.StartsWith("+++") && Comm.EndsWith("+++"))
                    {
                        ReturnInfoWithVCS(Comm, sAmountEur, ref DocFounded, ref sAccountGL, ref sAccountRp, ref sType, ref FoundStatus, ref cRecNo);
                    }
                    else
                    {
                        // Otherwise the structured lookup comes first, and the formatted text is
                        // passed to the free-text lookup when the status is still "3".
                        ReturnInfoWithVCS(Comm, sAmountEur, ref DocFounded, ref sAccountGL, ref sAccountRp, ref sType, ref FoundStatus, ref cRecNo);
                        if (FoundStatus == "3")
                        {
                            ReturnInfoWithOutVCS(Comm, NumCpt, sAmountEur, ref DocFounded, ref sAccountGL, ref sAccountRp, ref sType, ref FoundStatus, ref cRecNo);
                        }

                    }
                }
                else
                {
                    // A communication that is not numeric goes to the free-text lookup unchanged.
                    ReturnInfoWithOutVCS(Comm, NumCpt, sAmountEur, ref DocFounded, ref sAccountGL, ref sAccountRp, ref sType, ref FoundStatus, ref cRecNo);
                }
            }
            else
            {
                ReturnInfoWithOutVCS(Comm, NumCpt, sAmountEur, ref DocFounded, ref sAccountGL, ref sAccountRp, ref sType, ref FoundStatus, ref cRecNo);
            }
        }
        /// <summary>
        /// Find the customer or supplier linked to the bank account
        /// </summary>
        /// <param name="nAccnt"></param>
        /// <param name="nType"></param>
         private void ReturnNumAccnt(string nAccnt, ref string nNumber, ref string nType, ref string Centralisateur, decimal Amount)
        {
            // Tries three sources in order: the IBANAUTO index on CSF, the CSF bank numbers, then
            // BNKCODA. It stops at the first source whose match has a TYPE compatible with the
            // sign of the amount. nNumber and nType change only when such a record is found, and
            // Centralisateur is taken from the CSF row.
            int nskeyofsingcsf=0;
            string nqydata = string.Empty;
            string SingCSFIntriAlias = string.Empty;
            int recno;
            bool exist = false;
            string cType;
            string nAccntAlt;

            // A blank account or "0" returns before any logging or cursor movement, leaving every
            // output untouched.
            if (nAccnt.Trim()=="" || nAccnt.Trim()== "0")
            {
                return;
            }

            MyLog.InitLog("ImportCoda", System.Reflection.MethodBase.GetCurrentMethod().Name, this.Global.SocParam.SocShortName, this.Global.SocParam.ShortLabel(), this.Global.SocParam.CurrentBookyearNum.ToString());
            MyLog.AddValue("file_name", this.PathFile.Substring(this.PathFile.LastIndexOf(@"\") + 1));
            Logger.Info<Coda>(MyLog);
            // Index keys begin with a type character: "1" for a positive amount, "2" for zero or
            // negative.
            if (Amount > 0)
            {
                cType = "1";
            }
            else
            {
                cType = "2";
            }
            nAccntAlt = nAccnt;
            // A 16-character Belgian IBAN also gets a domestic form built from the twelve digits
            // after the country code and check digits, e.g. "BE00123456789012" gives
            // "123-4567890-12". Non-digits are kept as the raw remainder.
            if (nAccntAlt.Substring(0, 2).ToUpper() == "BE" && nAccntAlt.Trim().Length == 16)
            {
                long bankNumber;
                if (long.TryParse(nAccntAlt.Substring(4), out bankNumber))
                {
                    nAccntAlt = string.Format("{0:000-0000000-00}", bankNumber);
                }
                else
                {
                    nAccntAlt = nAccntAlt.Substring(4);
                }

            }
            else if (nAccntAlt.Length == 14 && Tools.IsNumeric(nAccntAlt.Substring(0, 3)) == true && nAccntAlt.Substring(3, 1) == "-" && Tools.IsNumeric(nAccntAlt.Substring(4, 7)) == true && nAccntAlt.Substring(11, 1) == "-" && Tools.IsNumeric(nAccntAlt.Substring(12, 2)) == true)
            {
                //convert the bank account number to IBAN
                nAccntAlt = NumBnkToIban(nAccntAlt.Trim());
            }

            // The alias active on entry is saved and restored at the end of the method.
            SingCSFIntriAlias = this.Global.DB.GetCurrentAlias();
           

            // Clears the ranges of both bank-number queries, so no restriction from an earlier
            // call remains.
            SetQuery("CSF_BNKNUM", "", "");
            SetQuery("BNK_CODA", "", "");
            string[] singCSF;
            // A MATCHBNK item of "0" in CODA_PARAM turns the matching off, and the method returns
            // here with the outputs unchanged. Any other value searches all three sources.
            if (Tools.GetItemValueInList(this.Global.SocParam.GetParamValue("CODA_PARAM"), "MATCHBNK") != "0")
            {
                singCSF = new string[] { "IBANAUTO", "CSF", "BNKCODA" };
            }
            else
            {
                return;
            }
            for (nskeyofsingcsf = 0; nskeyofsingcsf < singCSF.Count(); nskeyofsingcsf++)
            {
                if (singCSF[nskeyofsingcsf] == "IBANAUTO")
                {

                    if (this.Global.DB.FieldExist("CSF->IBANAUTO") == true)
                    {
                        this.Global.DB.ActivateAlias("CSF");
                        // The temporary IBAN index is built once: it is skipped when the
                        // SEEKCSF_BNKIBAN query already exists or a BNKIBAN tag is present. Its
                        // key is TYPE + IBANAUTO for live rows with an IBAN, and 35 blanks
                        // otherwise, so deleted or empty rows cannot match a real key.
                        if (!this.Global.DB.IsQuery("SEEKCSF_BNKIBAN") && this.Global.DB.sx_TagArea("BNKIBAN") == 0)
                        {
                            int nTempIndex = this.Global.DB.BuildTempIndex("CSF", @"iif(.not. deleted() .and. .not. empty(IBANAUTO), type+IBANAUTO, space(35))", "");
                            if (nTempIndex > 0)
                            {
                                // The tag name is kept in IBANTempIndex; it is left empty when
                                // BuildTempIndex returned zero or less.
                                this.IBANTempIndex = "" + this.Global.DB.sx_Tagname(nTempIndex);
                                this.Global.DB.AddQuery("CSF", "SEEKCSF_BNKIBAN", "" + this.Global.DB.sx_Tagname(nTempIndex), "", 0, "", "", "NOCOMMENT");
                                this.Global.DB.ActivateQuery("SEEKCSF_BNKIBAN");
                            }
                            else
                            {
                                this.IBANTempIndex = "";
                            }
                            this.Global.DB.MoveTop();
                        }
                    }
                    // The IBAN seeks run only when either form of the account starts with a
                    // country code that CheckIbanCountryValidity accepts.
                    if (this.Tools.CheckIbanCountryValidity(nAccnt.Trim().Substring(0, 2)) || this.Tools.CheckIbanCountryValidity(nAccntAlt.Trim().Substring(0, 2)))
                    {
                        if (exist == false)
                        {
                            this.Global.DB.ActivateAlias("CSF");
                            if (this.Global.DB.FieldExist("CSF->IBANAUTO") && this.Global.DB.FieldExist("CSF->BICAUTO"))
                            {
                                SetQuery("CSF_BNKIBAN", "", "");
                                this.Global.DB.MoveTop();
                                // Accounts are padded to 34 characters so the key is 35 long, like
                                // the index expression. Both forms are tried with the amount's own
                                // type, then with the opposite one, e.g. an amount of -50 tries
                                // "2" keys first, then "1" keys.
                                exist = this.Global.DB.SeekKey(cType + nAccnt.PadRight(34), false, "");
                                if (exist == false)
                                {
                                    exist = this.Global.DB.SeekKey(cType + nAccntAlt.PadRight(34), false, "");
                                }
                                if (exist == false)
                                {
                                    if (cType == "1")
                                    {
                                        exist = this.Global.DB.SeekKey("2" + nAccnt.PadRight(34), false, "");
                                        if (exist == false)
                                        {
                                            exist = this.Global.DB.SeekKey("2" + nAccntAlt.PadRight(34), false, "");
                                        }
                                    }
                                    else
                                    {
                                        exist = this.Global.DB.SeekKey("1" + nAccnt.PadRight(34), false, "");
                                        if (exist == false)
                                        {
                                            exist = this.Global.DB.SeekKey("1" + nAccntAlt.PadRight(34), false, "");
                                        }
                                    }
                                }
                            }
                        }
                        // If the padded seeks all fail, the unpadded account is sought with the
                        // amount's own type only.
                        if (exist == false)
                        {
                            if (this.Global.DB.FieldExist("CSF->IBANAUTO") && this.Global.DB.FieldExist("CSF->BICAUTO"))
                            {
                                SetQuery("CSF_BNKIBAN", "", "");
                                this.Global.DB.MoveTop();
                                exist = this.Global.DB.SeekKey(cType + nAccnt, false);
                                if (exist == false)
                                {
                                    exist = this.Global.DB.SeekKey(cType + nAccntAlt, false);
                                }

                            }
                        }
                    }
                }
                else
                {
                    if (singCSF[nskeyofsingcsf] == "CSF")
                    {
                        SetQuery("CSF_BNKNUM", "", "");
                    }
                    else
                    {
                        SetQuery("BNK_CODA", "", "");
                    }
                    this.Global.DB.ActivateAlias(singCSF[nskeyofsingcsf]);
                    this.Global.DB.MoveTop();
                    // CSF and BNKCODA are sought by type character plus the raw account, each
                    // through its own query.
                    exist = this.Global.DB.SeekKey(cType + nAccnt, false);
                    if (singCSF[nskeyofsingcsf] == "BNKCODA" && exist == true)
                    {
                        // A BNKCODA hit counts only if USEIT is set. Otherwise the query is
                        // narrowed to that exact key and scanned for a row with USEIT set, leaving
                        // the cursor on it.
                        exist = this.Global.DB.GetBooleanValue("USEIT");
                        if (exist == false)
                        {
                            SetQuery("BNK_CODA", cType + nAccnt, cType + nAccnt);
                            while (!this.Global.DB.SelectionEof() && exist == false)
                            {
                                if (this.Global.DB.GetBooleanValue("USEIT") == true)
                                {
                                    exist = true;
                                }
                                else
                                {
                                    this.Global.DB.MoveNext();
                                }
                            }
                        }
                    }

                    // The alternative form is tried only when it differs from the account as
                    // given.
                    if (exist == false && nAccnt.Trim() != nAccntAlt.Trim())
                    {
                        exist = this.Global.DB.SeekKey(cType + nAccntAlt, false);
                        if (singCSF[nskeyofsingcsf] == "BNKCODA" && exist == true)
                        {
                            exist = this.Global.DB.GetBooleanValue("USEIT");
                            if (exist == false)
                            {
                                SetQuery("BNK_CODA", cType + nAccntAlt, cType + nAccntAlt);
                                while (!this.Global.DB.SelectionEof() && exist == false)
                                {
                                    if (this.Global.DB.GetBooleanValue("USEIT") == true)
                                    {
                                        exist = true;
                                    }
                                    else
                                    {
                                        this.Global.DB.MoveNext();
                                    }
                                }
                            }
                        }
                    }

                    if (exist == false)
                    {
                        // When the type-specific keys fail, type "3" keys are tried with both
                        // forms of the account, under the same USEIT rule for BNKCODA.
                        exist = this.Global.DB.SeekKey("3" + nAccnt, false);
                        if (singCSF[nskeyofsingcsf] == "BNKCODA" && exist == true)
                        {
                            exist = this.Global.DB.GetBooleanValue("USEIT");
                            if (exist == false)
                            {
                                SetQuery("BNK_CODA", "3" + nAccnt, "3" + nAccnt);
                                while (!this.Global.DB.SelectionEof() && exist == false)
                                {
                                    if (this.Global.DB.GetBooleanValue("USEIT") == true)
                                    {
                                        exist = true;
                                    }
                                    else
                                    {
                                        this.Global.DB.MoveNext();
                                    }
                                }
                            }
                        }

                        if (exist == false && nAccnt.Trim() != nAccntAlt.Trim())
                        {
                            exist = this.Global.DB.SeekKey("3" + nAccntAlt, false);
                            if (singCSF[nskeyofsingcsf] == "BNKCODA" && exist == true)
                            {
                                exist = this.Global.DB.GetBooleanValue("USEIT");
                                if (exist == false)
                                {
                                    SetQuery("BNK_CODA", "3" + nAccntAlt, "3" + nAccntAlt);
                                    while (!this.Global.DB.SelectionEof() && exist == false)
                                    {
                                        if (this.Global.DB.GetBooleanValue("USEIT") == true)
                                        {
                                            exist = true;
                                        }
                                        else
                                        {
                                            this.Global.DB.MoveNext();
                                        }
                                    }
                                }
                            }
                        }
                    }

                    if (exist == true)
                    {
                        // A match must be unique: if the next record in the index has the same
                        // key, the match is dropped and the next source is tried. Otherwise the
                        // cursor returns to the matched record. IBANAUTO hits skip this check.
                        recno = this.Global.DB.RecNo();
                        nqydata = this.Global.DB.sx_KeyData();
                        this.Global.DB.MoveNext();
                        if (this.Global.DB.sx_KeyData() != nqydata || this.Global.DB.SelectionEof())
                        {
                            this.Global.DB.MoveAbsolute(recno);
                        }
                        else
                        {
                            exist = false;
                        }
                    }

                }


                if (exist == true)
                {
                    // TYPE "1" needs a positive amount, "2" a negative one, and "3" accepts any,
                    // so an amount of zero matches only type "3". A mismatch moves on to the next
                    // source.
                    if ((this.Global.DB.GetStringValue("TYPE") == "1" && Amount > 0) || ((this.Global.DB.GetStringValue("TYPE") == "2" && Amount < 0) || this.Global.DB.GetStringValue("TYPE") == "3"))
                    {
                        nNumber = this.Global.DB.GetStringValue("NUMBER");
                        nType = this.Global.DB.GetStringValue("TYPE");
                        // nType is already set here. A blank NUMBER clears nNumber and lets the
                        // loop try the next source.
                        if (nNumber.Trim() != "")
                        {
                            if (singCSF[nskeyofsingcsf] == "CSF" || singCSF[nskeyofsingcsf] == "IBANAUTO")
                            {
                                // For CSF and IBANAUTO matches, the cursor is on the CSF record
                                // itself, so CENTRAL is read directly.
                                Centralisateur = this.Global.DB.GetStringValue("CENTRAL"); 
                                
                                break;
                            }
                            else
                            {
                                // For a BNKCODA match, CENTRAL comes from the CSF record with the
                                // same type and number. If that record is not found,
                                // Centralisateur keeps its value. BNKCODA is reactivated before
                                // leaving the loop.
                                SetQuery("CSF", nType, nType);
                                if (this.Global.DB.SeekKey(nType + nNumber, false))
                                {
                                    Centralisateur = this.Global.DB.GetStringValue("CENTRAL");
                                }
                                this.Global.DB.ActivateAlias(singCSF[nskeyofsingcsf]);
                                break;
                            }
                        }
                        else
                        {
                            nNumber = "";
                        }
                    }
                }
            }
            // For type "3", the number itself is returned as Centralisateur; nType may still hold
            // the caller's value if no source matched.
            if (nType == "3")
            {
                Centralisateur = nNumber;
            }
            MyLog.AddValue("Number", nNumber);
            MyLog.AddValue("Centralisateur", Centralisateur);
            Logger.Info<Coda>(MyLog);
            // Restores the alias saved on entry, after all the query and alias switching above.
            this.Global.DB.ActivateAlias(SingCSFIntriAlias);
        }
        #endregion

        /// <summary>
        /// Runs the query of the given type with empty lower and upper range values.
        /// </summary>
        public void SetQuery(string cTypeQuery)
        {
            SetQuery(cTypeQuery, "", "");
        }
    }
}
