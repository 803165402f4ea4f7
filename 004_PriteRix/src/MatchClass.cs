using System;
using System.Collections.Generic;
using System.Linq;
using PriteRix.Classes;
using static PriteRix.Classes.Logger;

namespace PriteRix
{
    public class MatchClass
    {
        /// <summary>
        /// lookup table containing the amounts per currency archived for the selected transactions
        /// one row in the table is the sum of the amounts for this transactions in for instance 'EUR'
        /// </summary>
        private Dictionary<string, decimal> pAmounts = new Dictionary<string, decimal>();
        /// <summary>
        /// list of transactions this object is referring to, the recordnumbers are saved in this list during this MatchClass lifetime
        /// </summary>
        private List<int> SelBks = new List<int>();
        /// <summary>
        /// list of transactions this object is referring to, the bookmarks are saved in this list during this MatchClass lifetime
        /// </summary>
        private List<int> SelectedRecno = new List<int>(); // list of selected record numbers order by acccount  (used in the match windows for the selector column)
        private Dictionary<string, decimal> pAmounts2 = new Dictionary<string, decimal>(); // variable pAmounts for  SelectedRecno
        private decimal pTotalMatchedInBef;
        private decimal pTotalMatchedinEur;
        private bool pIsAllTransactionsInBef;
        private decimal pTotalMatchedInBef2;
        private decimal pTotalMatchedInEur2;
        private bool pIsAllTransactionsInBef2;
        private Global global;
        /// <summary>
        /// Referece to the global
        /// </summary>
        
        public Global Global
        {
            set { global = value; }
            get { return global; }
        }
        /// <summary>
        /// Referenced transactions are those from the account clicked in the matchwindow
        /// </summary>
        public int NbrOfTransactionsMarked2()
        {
            return SelectedRecno.Count();
        }
        /// <summary>
        /// Referenced transactions are those marked with a checkbox in the window, the SelBks
        /// </summary>
        public int NbrOfTransactionsMarked()
        {
            return SelBks.Count();
        }

        /// <summary>
        /// for the referenced transactions, will return the NR of transactions in a different currency then the legal currency
        /// </summary>
        public int NbrOfTransactionsMarkedInCurrency()
        {
            var lActiveAlias = Global.DB.GetCurrentAlias();
            Global.DB.ActivateAlias("ACT");
            string lCurrCode;
            int returnValue = 0;
            if (SelBks.Count() > 0)
            {
                foreach (int bk in SelBks)
                {
                    { var withBlock = Global.DB;
                        withBlock.MoveAbsolute(bk);
                        lCurrCode = withBlock.GetStringValue("ACT->CURRCODE");
                        if (lCurrCode.Trim() != "" && lCurrCode.Trim() != "BEF" && lCurrCode.Trim() != "EUR")
                        {
                            returnValue += 1;
                        }
                    }
                }
            }

            Global.DB.ActivateAlias(lActiveAlias);
            return returnValue;
        }
        /// <summary>
        /// returns the amount of the selected transactions in the national currency
        /// </summary>
        public decimal AmountInBase2()
        {
            return pAmounts2[Global.SocParam.SocCurrency()];
        }
        /// <summary>
        /// returns the amount of the selected transactions in Euro
        /// </summary>
        public decimal AmountInEur2
        {
            set { pTotalMatchedInEur2 = value; }
            get { return pTotalMatchedInEur2; }
        }
        /// <summary>
        /// returns the amount of the selected transactions in the national currency
        /// </summary>
        public decimal AmountInBase()
        {
            return pAmounts[Global.SocParam.SocCurrency()];
        }
        /// <summary>
        /// returns the amount of the selected transactions in Euro
        /// </summary>
        public decimal AmountInEur
        {
            set { pTotalMatchedinEur = value; }
            get { return pTotalMatchedinEur; }
        }
        /// <summary>
        /// returns the amount of the selected transactions in the list of currencies selected in 'Match' menu
        /// </summary>
        public decimal AmountInCurrency(string currencyCode)
        {
            return pAmounts[currencyCode];
        }
        /// <summary>
        /// returns if the amount is equal to zero in each currency where there are transactions in selected
        /// </summary>
        public bool IsTransMatchedInCurrency()
        {
            int nr = 0;
            foreach (decimal val in pAmounts.Values)
            {
                if (nr != 0 && val != 0m)
                {
                    return false;
                }

                nr += 1;
            }

            return true;
        }
        /// <summary>
        /// returns if when closing bookyear , matching with legal currency up to 31/12, the amount of the balance is equal to zero for the articles in the legal currency
        /// </summary>
        public bool IsTransMatchedInBefInEuroBookyear()
        {
            // All four conditions must hold. The legal-currency total may be non-zero while the
            // older-currency amounts cancel out, which happens when a bookyear kept in euro is
            // closed.
            if (Global.SocParam.IsBookyearInEuro() == true && pIsAllTransactionsInBef == true && NbrOfTransactionsMarked() != 0 && pTotalMatchedInBef == 0m)
            {
                // total of currency transactions in IEP=0, but not necessary in EUR
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// returns if when closing bookyear , matching with legal currency up to 31/12, the amount of the balance is equal to zero for the articles in the legal currency
        /// </summary>

        public bool IsTransMatchedInBefInEuroBookyear2()
        {
            if (Global.SocParam.IsBookyearInEuro() == true && pIsAllTransactionsInBef2 == true && NbrOfTransactionsMarked2() != 0 && pTotalMatchedInBef2 == 0m)
            {
                // total of currency transactions in IEP=0, but not necessary in EUR
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// returns the number of currencies, other than the legal currency, whose total of the selected transactions is not zero
        /// </summary>
        public int NbCurrencyInTransMatched()
        {
            decimal val;
            int nbr = 0;
            int nr = 0;
            // count the number of currency where the total amount of the selected transactions is not equal to 0
            // normally, should be 1 (currency is the same for all of the transactions)

            foreach (string currency in pAmounts.Keys)
            {
                val = pAmounts[currency];
                // Relies on the legal currency being the first key in pAmounts, as
                // AddAmountMatched always adds it before any foreign code. Example: totals {legal:
                // 40, USD: 0, GBP: 12} give 1.
                if (nr != 0) // skip legal currency
                {
                    if (val != 0m)
                        nbr += 1;
                }

                nr += 1;
            }

            return nbr;
        }
        /// <summary>
        /// initializes all variables, so all selections are deselected
        /// </summary>
        public void UnMarkAll()
        {
            pAmounts.Clear();
            pTotalMatchedInBef = 0m;
            pTotalMatchedinEur = 0m;
            pIsAllTransactionsInBef = false;// can be possible that all transactions are in other currency then amounts, but not in legal currency
        }
        /// <summary>
        /// initializes all variables, so all selections are deselected
        /// </summary>
        public void UnMarkAll2()
        {
            pAmounts2.Clear();
            pTotalMatchedInBef2 = 0m;
            pTotalMatchedInEur2 = 0m;
            pIsAllTransactionsInBef2 = false;// can be possible that all transactions are in other currency then amounts, but not in legal currency
        }
        /// <summary>
        /// mark/unmark a trans with the bookmark in the list of transactions this object is referring to
        /// </summary>
        /// <param name="Bookmark"></param>
        public void MarkUnMarkTrans(int Bookmark)
        {
            MarkUnMarkTrans(Bookmark, false);
        }
        /// <summary>
        /// With lJustCurrentRecord false, clicking an already matched entry selects every entry
        /// sharing its match number, not only the clicked one. Calling it again with a bookmark
        /// already in SelBks removes that entry and its amounts.
        /// </summary>
        public void MarkUnMarkTrans(int Bookmark, bool lJustCurrentRecord)
        {
            // Once the selection is empty, the totals are reset so that amounts left over from an
            // earlier selection never carry into the new one.
            if (SelBks.Count() == 0)
            {
                UnMarkAll();
            }

            // search the bookmark in the list of currently selection bookmarks
            int currentTransIndex = -1;
            if (SelBks.Count() > 0)
            {
                // The loop does not stop at the first hit. If a bookmark was added twice, the last
                // index found is the one removed.
                for (int cnt = 0; cnt <= SelBks.Count() - 1; cnt++)
                {
                    if (SelBks[cnt] == Bookmark)
                    {
                        currentTransIndex = cnt;
                    }
                }
            }

            string currentAlias = Global.DB.GetCurrentAlias();
            Global.DB.ActivateAlias("ACT");
            // AddAmountMatched and RemoveAmountMatched read the current ACT record, so the cursor
            // must be on Bookmark before either of them runs.
            Global.DB.MoveAbsolute(Bookmark);
            if (currentTransIndex == -1) // currentTransIndex=-1 -> bookmark not found -> needs to be added to the selection list
            {
                string lMatchNo = Global.DB.GetStringValue("ACT->MATCHNO");
                if (lMatchNo.Trim() == "")
                {
                    // trans not matched? -> needs to be added to the selection list
                    SelBks.Add(Bookmark);
                    AddAmountMatched();
                }
                else
                {
                    if (lJustCurrentRecord == false)
                    {
                        // transaction is part of a multiple line artile
                        // add the article and all transactions of the article to the list of bookmarked trans to allow multi transaction article marking
                        // can happens if flag mlAccountByMlTrans is on and function mark_TransOfTypeAccount() called (from trans windows only)
                        // first determine the master transaction
                        int lrecno = Bookmark;
                        string lKeyMatchAct;
                        // Document type "3" keys the search on the general ledger account; every
                        // other type uses the customer or supplier account.
                        if (Global.DB.GetStringValue("ACT->DOCTYPE") == "3")
                        {
                            lKeyMatchAct = Global.DB.GetStringValue("ACT->DOCTYPE") + Global.DB.GetStringValue("ACCOUNTGL");
                        }
                        else
                        {
                            lKeyMatchAct = Global.DB.GetStringValue("ACT->DOCTYPE") + Global.DB.GetStringValue("ACCOUNTRP");
                        }

                        // The key is doctype + account + old date as yyyyMMdd + match number. It
                        // is both the lower and the upper bound, so the query returns only the
                        // rows of this one match.
                        lKeyMatchAct = lKeyMatchAct + Global.DB.GetDateValue("ACT->OLDDATE").ToString("yyyyMMdd") + Global.DB.GetStringValue("ACT->MATCHNO");
                        Global.DB.AddQuery("ACT", "MATCHACT", "ALL", "", 0L, lKeyMatchAct, lKeyMatchAct, "NOCOMMENT");
                        Global.DB.ActivateQuery("MATCHACT");
                        // Walks back to the first row carrying this match number, so the forward
                        // pass below adds the whole group from its start.
                        while (Global.DB.GetStringValue("ACT->MATCHNO") == lMatchNo && Global.DB.SelectionBof() == false)
                        {
                            lrecno = Global.DB.RecNo();
                            Global.DB.MovePrevious();
                        }

                        // add the trans of the article to the list
                        Global.DB.MoveAbsolute(lrecno);
                        while (Global.DB.GetStringValue("ACT->MATCHNO") == lMatchNo && Global.DB.SelectionEof() == false)
                        {
                            // The count is compared after Add to decide whether the amounts are
                            // summed. A row already in the selection is not added again, so its
                            // amounts are not counted twice.
                            var startnb = SelBks.Count();
                            int lCurrentBookmark = Global.DB.RecNo();
                            if (!SelBks.Contains(lCurrentBookmark)) SelBks.Add(lCurrentBookmark);
                            // Repositions on the row just read so the amounts come from the same
                            // record that was added to SelBks.
                            Global.DB.MoveAbsolute(lCurrentBookmark);
                            if (startnb != SelBks.Count())
                            {
                                AddAmountMatched(); // if transaction added, the add the amounts
                            }

                            Global.DB.MoveNext();
                        }

                        // The temporary query is removed before the alias is restored, so later
                        // navigation is not limited to this match.
                        Global.DB.RemoveQuery("MATCHACT");
                    }
                    else
                    {
                        SelBks.Add(Bookmark);
                        AddAmountMatched();
                    }
                }
            }
            else
            {
                // trans found in the selection list, so it needs to be removed
                if (SelBks.Count == 1)
                {
                    // if it's the last transaction in the list and there
                    if (currentTransIndex == 0 && Global.DB.GetDecimalValue("ACT->AMOUNTEUR") == 0m)
                    {
                        // don't remove (avoid empty SelBks)                    
                    }
                    else
                    {
                        RemoveAmountMatched();
                        SelBks.RemoveAt(currentTransIndex);
                    }
                }
                else
                {
                    RemoveAmountMatched();
                    SelBks.RemoveAt(currentTransIndex);
                }
            }

            // The previous alias is restored only when there was one. An empty name would leave
            // ACT active.
            if (currentAlias.Trim() != "")
            {
                Global.DB.ActivateAlias(currentAlias);
            }
        }
        /// <summary>
        /// Adds the current ACT record to the totals. The record must already be in SelBks before
        /// this call, because the reset below checks for an empty selection.
        /// </summary>
        private void AddAmountMatched()
        {
            // used when mark a transaction
            // in the list

            // 1) first the totals expressed in the national currency
            if (!pAmounts.ContainsKey(Global.SocParam.SocCurrency()))
            {
                pAmounts.Add(Global.SocParam.SocCurrency(), 0m);
            }
            // In a euro bookyear the legal total is summed from AMOUNTEUR; otherwise it is summed
            // from AMOUNT.
            if (Global.SocParam.IsBookyearInEuro())
            {
                pAmounts[Global.SocParam.SocCurrency()] += Global.DB.GetDecimalValue("ACT->AMOUNTEUR");
            }
            else
            {
                pAmounts[Global.SocParam.SocCurrency()] += Global.DB.GetDecimalValue("ACT->AMOUNT");
            }

            pTotalMatchedinEur += Global.DB.GetDecimalValue("ACT->AMOUNTEUR");
            // Only reached when nothing is marked, which resets the secondary totals, including
            // the euro amount just added.
            if (NbrOfTransactionsMarked() == 0)
            {
                pTotalMatchedInBef = 0m;
                pTotalMatchedinEur = 0m;
                pIsAllTransactionsInBef = false;
            }

            if (Global.SocParam.IsBookyearInEuro())
            {
                if (Global.DB.GetDecimalValue("ACT->AMOUNT") != 0m)
                {
                    // pIsAllTransactionsInBef stays true only while every added entry has a
                    // non-zero AMOUNT. An entry with a zero AMOUNT turns it to false.
                    pTotalMatchedInBef += Global.DB.GetDecimalValue("ACT->AMOUNT");  // if transaction are all in Bef and total =0 then we can close the bookyear within BEF! 
                    pIsAllTransactionsInBef = NbrOfTransactionsMarked() == 1 || pIsAllTransactionsInBef;
                }
                else
                {
                    pIsAllTransactionsInBef = false;
                }
            }
            // 2) total expressed in foreign currency
            string value = Global.DB.GetStringValue("ACT->CURRCODE");
            // Foreign totals are kept only for a non-blank currency code that differs from the
            // legal one.
            if (Global.DB.GetStringValue("ACT->CURRCODE").Trim() != "" && Global.SocParam.SocCurrency() != Global.DB.GetStringValue("ACT->CURRCODE"))
            {


                decimal val;
                // 100691 EDIT TO AVOID TRANSACTION IEP BEING ADDED IN EURO TOTAL WHEN FOREIGN CURRENCY IS SET
                // EVEN BOOKYEAR ISN'T IN EURO
                if (value != null && value == "EUR")
                {
                    // In a euro bookyear an EUR-coded entry is already counted in the legal total,
                    // so it adds nothing here. This keeps it from being counted twice.
                    if (!Global.SocParam.IsBookyearInEuro())
                        val = Global.DB.GetDecimalValue("ACT->AMOUNTEUR");
                    else
                        val = 0m;
                }
                else
                {
                    val = Global.DB.GetDecimalValue("ACT->CURRAMOUNT");
                }

                // Zero amounts create no dictionary entry, so a currency with only zero amounts
                // never shows up in the per-currency checks.
                if (val != 0m)
                {
                    if (!pAmounts.ContainsKey(Global.DB.GetStringValue("ACT->CURRCODE")))
                    {
                        pAmounts.Add(Global.DB.GetStringValue("ACT->CURRCODE"), 0m);
                    }
                    pAmounts[Global.DB.GetStringValue("ACT->CURRCODE")] += val;
                }
            }
        }
        /// <summary>
        /// Mirrors AddAmountMatched for the current ACT record. Nothing is subtracted if the
        /// legal-currency key was never created.
        /// </summary>
        private void RemoveAmountMatched()
        {
            // used when unmark a transaction
            // in the lst

            // 1) first the totals expressed in the national currency
            if (!pAmounts.ContainsKey(Global.SocParam.SocCurrency()))
            {
                return;
            }

            // The same field that AddAmountMatched added is subtracted for each kind of bookyear.
            if (Global.SocParam.IsBookyearInEuro())
                pAmounts[Global.SocParam.SocCurrency()] -= Global.DB.GetDecimalValue("ACT->AMOUNTEUR");
            else
                pAmounts[Global.SocParam.SocCurrency()] -= Global.DB.GetDecimalValue("ACT->AMOUNT");
            pTotalMatchedinEur -= Global.DB.GetDecimalValue("ACT->AMOUNTEUR");
            if (Global.SocParam.IsBookyearInEuro() && Global.DB.GetDecimalValue("ACT->AMOUNT") != 0m)
            {
                pTotalMatchedInBef -= Global.DB.GetDecimalValue("ACT->AMOUNT");
            }

            decimal lCurrAmount;
            switch (Global.DB.GetStringValue("ACT->CURRCODE"))
            {
                case "":
                    {
                        lCurrAmount = 0m;
                        break;
                    }

                case "EUR":
                    {
                        if (!Global.SocParam.IsBookyearInEuro())
                            lCurrAmount = Global.DB.GetDecimalValue("ACT->AMOUNTEUR");
                        else
                            lCurrAmount = 0m;
                        break;
                    }

                default:
                    {
                        lCurrAmount = Global.DB.GetDecimalValue("ACT->CURRAMOUNT");
                        break;
                    }
            }
            // 2) total expressed in foreign currency
            if (lCurrAmount != 0m)
            {
                // A currency that was never added is skipped, so subtracting never creates a
                // negative-only key.
                if (!pAmounts.ContainsKey(Global.DB.GetStringValue("ACT->CURRCODE")))
                {
                    return;
                }

                pAmounts[Global.DB.GetStringValue("ACT->CURRCODE")] -= lCurrAmount;
            }
        }
        /// <summary>
        /// keeps track of the list of transactions the user selected in the match window (over all accounts), 
        /// this method will add or remove particular transaction from the list
        /// </summary>
        /// <param name="lRecNo"></param>
        public void MarkUnMarkTrans2(int lRecNo)
        {
            int cnt;
            bool lIsFound;
            int bookmark = Global.DB.RecNo();
            string lastAlias = Global.DB.GetCurrentAlias();
            Global.DB.ActivateAlias("ACT");
            Global.DB.MoveAbsolute(lRecNo);
            cnt = 0;
            if (SelectedRecno.Count() == 0)
            {
                // lIsFound actually means "add". It is true when the record is not in the list
                // yet.
                lIsFound = true; // add to array if empty
            }
            else
            {
                lIsFound = true; // or add to array if record not found
                for (int i = 0; i < SelectedRecno.Count(); i += 1)
                {
                    if (SelectedRecno[i] == lRecNo)
                    {
                        lIsFound = false;
                        cnt = i;
                        break;
                    }
                }
            }
            if (lIsFound == true) // add to array if record not found
            {
                SelectedRecno.Add(lRecNo);
                AddAmountMatched2();
            }
            else // remove from array if record found
            {
                // The record is removed before its amounts are subtracted. This order is harmless,
                // since RemoveAmountMatched2 does not check the list count.
                SelectedRecno.RemoveAt(cnt);
                RemoveAmountMatched2();
            }

            Global.DB.ActivateAlias(lastAlias);
            Global.DB.MoveAbsolute(bookmark);
        }
        /// <summary>
        /// Same totals as AddAmountMatched, but kept in pAmounts2 for SelectedRecno. It reads the
        /// current ACT record, so the caller must position the cursor on it first.
        /// </summary>
        public void AddAmountMatched2()
        {
            if (!pAmounts2.ContainsKey(Global.SocParam.SocCurrency()))
            {
                pAmounts2.Add(Global.SocParam.SocCurrency(), 0m);
            }
            if (Global.SocParam.IsBookyearInEuro())
            {
                pAmounts2[Global.SocParam.SocCurrency()] += Global.DB.GetDecimalValue("ACT->AMOUNTEUR");
            }
            else
            {
                pAmounts2[Global.SocParam.SocCurrency()] += Global.DB.GetDecimalValue("ACT->AMOUNT");
            }

            pTotalMatchedInEur2 += Global.DB.GetDecimalValue("ACT->AMOUNTEUR");
            // SelectedRecno already contains the new record when this runs, so the reset only
            // happens if this is called without a prior add.
            if (NbrOfTransactionsMarked2() == 0)
            {
                pTotalMatchedInBef2 = 0m;
                pTotalMatchedInEur2 = 0m;
                pIsAllTransactionsInBef2 = false;
            }
            if (Global.SocParam.IsBookyearInEuro())
            {
                if (Global.DB.GetDecimalValue("ACT->AMOUNT") != 0)
                {
                    pTotalMatchedInBef2 += Global.DB.GetDecimalValue("ACT->AMOUNT");
                    pIsAllTransactionsInBef2 = NbrOfTransactionsMarked2() == 1 || pIsAllTransactionsInBef2;
                }
                else
                {
                    pIsAllTransactionsInBef2 = false;
                }
            }
            if (Global.DB.GetStringValue("ACT->CURRCODE").Trim() != "" && Global.SocParam.SocCurrency() != Global.DB.GetStringValue("ACT->CURRCODE"))
            {
                decimal lCurrAmnt;
                switch (Global.DB.GetStringValue("ACT->CURRCODE"))
                {
                    case "":
                        {
                            lCurrAmnt = 0;
                            break;
                        }

                    case "EUR":
                        {
                            if (Global.SocParam.IsBookyearInEuro())
                                lCurrAmnt = 0;
                            else
                                lCurrAmnt = Global.DB.GetDecimalValue("ACT->AMOUNTEUR");
                            break;
                        }

                    default:
                        {
                            lCurrAmnt = Global.DB.GetDecimalValue("ACT->CURRAMOUNT");
                            break;
                        }
                }

                if (lCurrAmnt != 0)
                {
                    if (!pAmounts2.ContainsKey(Global.DB.GetStringValue("ACT->CURRCODE")))
                    {
                        pAmounts2.Add(Global.DB.GetStringValue("ACT->CURRCODE"), 0m);
                    }
                    pAmounts2[Global.DB.GetStringValue("ACT->CURRCODE")] += lCurrAmnt;
                }
            }
        }
        public void RemoveAmountMatched2()
        {
            // The euro total is decreased even when the legal key is missing. AddAmountMatched2
            // increases it by the same field.
            pTotalMatchedInEur2 -= Global.DB.GetDecimalValue("ACT->AMOUNTEUR");
            if (!pAmounts2.ContainsKey(Global.SocParam.SocCurrency()))
            {
                return;
            }
            // Subtracts the same field that AddAmountMatched2 added for each kind of bookyear, so
            // the marks and unmarks balance out.
            if (Global.SocParam.IsBookyearInEuro())
            {
                pAmounts2[Global.SocParam.SocCurrency()] -= Global.DB.GetDecimalValue("ACT->AMOUNTEUR");
                if (Global.DB.GetDecimalValue("ACT->AMOUNT") != 0)
                {
                    pTotalMatchedInBef2 -= Global.DB.GetDecimalValue("ACT->AMOUNT");
                }
            }
            else
            {
                pAmounts2[Global.SocParam.SocCurrency()] -= Global.DB.GetDecimalValue("ACT->AMOUNT");
            }
            decimal lCurrAmount;
            switch (Global.DB.GetStringValue("ACT->CURRCODE"))
            {
                case "":
                    {
                        lCurrAmount = 0;
                        break;
                    }

                case "EUR":
                    {
                        if (Global.SocParam.IsBookyearInEuro())
                            lCurrAmount = 0;
                        else
                            lCurrAmount = Global.DB.GetDecimalValue("ACT->AMOUNTEUR");
                        break;
                    }

                default:
                    {
                        lCurrAmount = Global.DB.GetDecimalValue("ACT->CURRAMOUNT");
                        break;
                    }
            }
            if (lCurrAmount != 0)
            {
                if (!pAmounts2.ContainsKey(Global.DB.GetStringValue("ACT->CURRCODE")))
                {
                    return;
                }
                pAmounts2[Global.DB.GetStringValue("ACT->CURRCODE")] -= lCurrAmount;
            }
        }
        /// <summary>
        /// locks the ACf/CSF jhrows associated with the transactions in the list, probaly to ensure integrity
        /// </summary>
        public bool LockAssociatedAcfCsf()
        {
            string aliasOrder;
            string matchKey;
            if (Global.DB.GetStringValue("ACT->DOCTYPE") == "3")
            {
                Global.DB.ActivateAlias("ACF");
                aliasOrder = Global.DB.GetIndexTagName();
                // The year index suffix makes the seek find the ACF header of this bookyear only.
                Global.DB.SetIndex("ACF", "GLNUMBER" + Global.SocParam.SigIndiceOfYear());
                // ACF headers are keyed "3" + general ledger account, matching the doctype-3
                // branch for ACT entries.
                matchKey = "3" + Global.DB.GetStringValue("ACT->ACCOUNTGL");
                if (Global.DB.SeekKey(matchKey, false, "") && Global.DB.RecLock(Global.DB.GetCurrentAlias(), Global.DB.RecNo()))
                {
                    Global.DB.SetIndex("ACF", aliasOrder);
                    return true;
                }

                Global.DB.SetIndex("ACF", aliasOrder);
                return false;
            }
            else
            {
                Global.DB.ActivateAlias("CSF");
                aliasOrder = Global.DB.GetIndexTagName();
                // The query over CSF, ordered by NUMBER, is what the seek runs against. The key is
                // doctype + customer or supplier account.
                Global.DB.AddQuery("CSF", "LOOKFORMATCH", "NUMBER", "", 0L, "", "", "NOCOMMENT");
                Global.DB.ActivateQuery("LOOKFORMATCH");
                Global.DB.MoveTop();
                matchKey = Global.DB.GetStringValue("ACT->DOCTYPE") + Global.DB.GetStringValue("ACT->ACCOUNTRP");
                if (Global.DB.SeekKey(matchKey, false, "") && Global.DB.RecLock(Global.DB.GetCurrentAlias(), Global.DB.RecNo()))
                {
                    Global.DB.RemoveQuery("LOOKFORMATCH");
                    Global.DB.SetIndex("CSF", aliasOrder);
                    return true;
                }
                Global.DB.RemoveQuery("LOOKFORMATCH");
                Global.DB.SetIndex("CSF", aliasOrder);
                return false;
            }
        }
        /// <summary>
        /// UnMatch the transactions in the list
        /// script must be in Authent mode
        /// Parameters:
        /// BookMark remark that the MatchClass must be openned in Fifo and not ACTReset mode
        /// </summary>
        /// <param name="BookMark"></param>
        public bool UnMatch(int BookMark)
        {
            var lTransForArticle = new List<int>();
            int lLastRecNo = 0;
            string oldMatchNo;
            int nbTransMatched = 0;
            string lActiveAlias = Global.DB.GetCurrentAlias();
            Global.DB.ActivateAlias("ACT");
            Global.DB.MoveAbsolute(BookMark);
            oldMatchNo = Global.DB.GetStringValue("ACT->MATCHNO");
            // On a network the header lock is taken before any entry lock, and the attempt stops
            // at the first failed lock without undoing earlier locks.
            if (Global.SocParam.IsNetwork == true)
            {
                if (LockAssociatedAcfCsf() == false)
                {
                    return false;
                }
                Global.DB.ActivateAlias("ACT");
            }
            if (Global.DB.GetBooleanValue("ACT->ISMATCHED") == false)
            {
                // Uniquement dans le fil selected is exclusively trans on account
                if (Global.SocParam.IsNetwork == true)
                {
                    for (int cnt = 0; cnt < SelBks.Count; cnt++)
                    {
                        if (Global.DB.RecLock("ACT", SelBks[cnt]) == false)
                        {
                            return false;
                        }
                    }
                }

                for (int cnt = 0; cnt < SelBks.Count; cnt++)
                {
                    Global.DB.MoveAbsolute(SelBks[cnt]);
                    Global.DB.PutFieldValue("ACT->MATCHNO", "");
                }
            }
            else
            {
                string lKeyMatchAct;
                if (Global.DB.GetStringValue("ACT->DOCTYPE") == "3")
                {
                    lKeyMatchAct = Global.DB.GetStringValue("ACT->DOCTYPE") + Global.DB.GetStringValue("ACCOUNTGL");
                }
                else
                {
                    lKeyMatchAct = Global.DB.GetStringValue("ACT->DOCTYPE") + Global.DB.GetStringValue("ACCOUNTRP");
                }

                // Here OLDDATE is read as a string, while MarkUnMarkTrans formats it as yyyyMMdd.
                // The key matches only if both produce the same text.
                lKeyMatchAct += (Global.DB.GetStringValue("ACT->OLDDATE")) + Global.DB.GetStringValue("ACT->MATCHNO");
                Global.DB.AddQuery("ACT", "UNMATCHACT", "ALL", "", 0L, lKeyMatchAct, lKeyMatchAct, "NOCOMMENT");
                Global.DB.ActivateQuery("UNMATCHACT");
                // Walks back while the rows are still matched under the old match number. The loop
                // ends on the first row outside the group or at the start of the selection.
                while (!(Global.DB.SelectionBof() == true || (Global.DB.GetStringValue("ACT->MATCHNO") != oldMatchNo || Global.DB.GetBooleanValue("ACT->ISMATCHED") == false)))
                {
                    lLastRecNo = Global.DB.RecNo();
                    Global.DB.MovePrevious();
                }

                // If the starting row itself fails the test, lLastRecNo stays 0 and the forward
                // pass starts from record 0.
                Global.DB.MoveAbsolute(lLastRecNo);
                while (!(Global.DB.SelectionEof() == true || (Global.DB.GetStringValue("ACT->MATCHNO") != oldMatchNo || Global.DB.GetBooleanValue("ACT->ISMATCHED") == false)))
                {
                    nbTransMatched += 1;
                    lTransForArticle.Add(Global.DB.RecNo());
                    Global.DB.MoveNext();
                }

                Global.DB.RemoveQuery("UNMATCHACT");

                //BEGIN Locking all necessary tables*********************************************
                if (Global.SocParam.IsNetwork == true)
                {
                    for (int cnt = 0; cnt < lTransForArticle.Count; cnt++)
                    {
                        if (Global.DB.RecLock("ACT", lTransForArticle[cnt]) == false)
                        {
                            return false;
                        }
                    }
                }

                //END Locking all necessary tables***********************************************
                for (int cnt = 0; cnt < lTransForArticle.Count; cnt++)
                {
                    Global.DB.MoveAbsolute(lTransForArticle[cnt]);
                    // A group of exactly two loses its match number on both rows. In a larger
                    // group only the clicked row loses the number and the others keep it with the
                    // flag cleared.
                    if (Global.DB.RecNo() == BookMark || nbTransMatched == 2)
                    {
                        Global.DB.PutFieldValue("ISMATCHED", false);
                        Global.DB.PutFieldValue("MATCHNO", "");
                    }
                    else
                    {
                        Global.DB.PutFieldValue("ISMATCHED", false);
                    }
                }
            }

            // Writes the changes but keeps the locks, so the caller stays responsible for
            // releasing them.
            Global.DB.FlushButDontUnlock("ACT");
            if (lActiveAlias.Trim() != "")
            {
                Global.DB.ActivateAlias(lActiveAlias);
            }
            return true;
        }
        /// <summary>
        /// Mark the transactions in the lit 
        /// script must be in Authent mode
        /// Parameters:
        /// BookMark remark that the MatchClass must be openned in Fifo and not ACTReset mode
        /// </summary>
        public bool WriteMatch()
        {
            return WriteMatch(false);
        }
        /// <summary>
        /// Writes one new match number and the earliest date to every SelBks entry. With DontFlush
        /// true the caller must flush, which allows several writes to go out together.
        /// </summary>
        public bool WriteMatch(bool DontFlush)
        {
            string lActiveAlias = Global.DB.GetCurrentAlias();
            string lNewMatchNo;
            DateTime oldDate;
            bool allIsZero;
            int nr;
            lNewMatchNo = Global.SocParam.GetNewMatchNumber();
            // "-1" from GetNewMatchNumber means no number could be issued. In that case nothing is
            // locked or written.
            if (lNewMatchNo == "-1")
            {
                return false;
            }

            Global.DB.ActivateAlias("ACT");
            if (Global.SocParam.IsNetwork == true && SelBks.Count > 0)
            {
                Global.DB.MoveAbsolute(SelBks[0]);
                if (LockAssociatedAcfCsf() == false)
                {
                    return false;
                }

                Global.DB.ActivateAlias("ACT");
            }
            // if the balance is not 0 (can happay for balanced entry when mlOpenning is not on or to close the bookyear), the transaction is not matched!
            allIsZero = false;
            // Despite its name, allIsZero becomes true when the legal total is non-zero. Those
            // entries get the number but stay unmatched, unless the bookyear-closing rule in
            // IsTransMatchedInBefInEuroBookyear applies.
            if (pAmounts.ContainsKey(Global.SocParam.SocCurrency()) && AmountInBase() != 0m)
            {
                allIsZero = true;
                // si l'IEP ou l'EUR est a 0 et que l'on cloture l'exercice, pas de pb
                if (IsTransMatchedInBefInEuroBookyear())
                {
                    allIsZero = false;
                }
            }

            //BEGIN Locking all necessary tables*********************************************

            if (Global.SocParam.IsNetwork == true)
            {
                for (int cnt = 0; cnt < SelBks.Count; cnt++)
                {
                    if (Global.DB.RecLock("ACT", SelBks[cnt]) == false)
                    {
                        return false;
                    }
                }
            }

            //END Locking all necessary tables***********************************************
            oldDate = DateTime.MaxValue;
            if (SelBks.Count > 0)
            {
                Global.DB.MoveAbsolute(SelBks[0]);
                oldDate = Global.DB.GetDateValue("ACT->DATE");
            }
            // The earliest DATE across the selection becomes OLDDATE on every entry. It is part of
            // the match search key, so all rows of one match must share it.
            for (int cnt = 0; cnt < SelBks.Count; cnt++)
            {
                Global.DB.MoveAbsolute(SelBks[cnt]);
                if (Global.DB.GetDateValue("ACT->DATE") < oldDate)
                {
                    oldDate = Global.DB.GetDateValue("ACT->DATE");
                }
            }
            for (int cnt = 0; cnt < SelBks.Count; cnt++)
            {
                nr = SelBks[cnt];
                Global.DB.MoveAbsolute(nr);
                if (allIsZero == false)
                {
                    Global.DB.PutFieldValue("ISMATCHED", true);
                }
                else
                {
                    Global.DB.PutFieldValue("ISMATCHED", false);
                }

                Global.DB.PutFieldValue("MATCHNO", lNewMatchNo);
                Global.DB.PutFieldValue("OLDDATE", Converter.DateTimeToString(oldDate));
            }

            if (DontFlush == false)
            {
                Global.DB.FlushButDontUnlock("ACT");
            }

            if (lActiveAlias.Trim() != "")
            {
                Global.DB.ActivateAlias(lActiveAlias);
            }
            return true;
        }
        /// <summary>
        /// Match the transactions in the list
        /// script must be in Authent mode
        /// Parameters:
        /// BookMark remark that the MatchClass must be openned in Fifo and not ACTReset mode
        /// </summary>
        /// <param name="myLog"></param>
        public bool MatchEntries(ref Classes.Logger.Log myLog)
        {
            return MatchEntries(false, ref myLog);
        }
        public bool MatchEntries()
        {
            return MatchEntries(false);
        }
        public bool MatchEntries(bool DontFlush)
        {
            Log nullLog = null;
            return MatchEntries(DontFlush, ref nullLog);
        }
        public bool MatchEntries(bool DontFlush, ref Classes.Logger.Log myLog)
        {
            string lActiveAlias = Global.DB.GetCurrentAlias();
            // An empty SelectedRecno returns true without taking a match number, so no number is
            // used up for nothing.
            if (SelectedRecno.Count <= 0)
            {
                return true;
            }

            string lNewMatchNo;
            DateTime oldDate;
            bool allIsZero;
            int nr;
            lNewMatchNo = Global.SocParam.GetNewMatchNumber();
            if (lNewMatchNo == "-1")
            {
                return false;
            }

            Global.DB.ActivateAlias("ACT");
            if (Global.SocParam.IsNetwork == true)
            {
                // Locking CF header even if no ecriture on a client is made
                // carefull : from the matching windows,we can have selected some trans (of the current client)
                // with double click we change bookmark to other client, and call MatchEntries (of other client)
                // so SelBks.Count() = 0 , but SelectedRecno.Count() <> 0 => locking pb
                // test on SelectedRecno.Count() instead  of SelBks.Count()
                Global.DB.MoveAbsolute(SelectedRecno[0]);
                if (LockAssociatedAcfCsf() == false)
                {
                    return false;
                }
                Global.DB.ActivateAlias("ACT");
            }
            // if the balance is not 0 (can happay for balanced entry when mlOpenning is not on or to close the bookyear), the transaction is not matched!
            allIsZero = false;
            // Uses the SelectedRecno totals and the SelectedRecno bookyear-closing check.
            if (AmountInBase2() != 0m)
            {
                allIsZero = true;
                // si l'IEP ou l'EUR est a 0 et que l'on cloture l'exercice, pas de pb
                if (IsTransMatchedInBefInEuroBookyear2())
                    allIsZero = false;
            }
            //BEGIN Locking all necessary tables*********************************************
            if (Global.SocParam.IsNetwork == true)
            {
                for (int cnt = 0; cnt < SelectedRecno.Count; cnt++)
                {
                    if (Global.DB.RecLock("ACT", SelectedRecno[cnt]) == false)
                    {
                        return false;
                    }
                }
            }
            //END Locking all necessary tables***********************************************

            // 
            // the writing of oldDate cannot be in the MatchEntries() common source
            // because the source cannot be modified due to its ever breaking V700 bookmarks
            Global.DB.MoveAbsolute(SelectedRecno[0]);
            oldDate = Global.DB.GetDateValue("ACT->DATE");
            for (int cnt = 0; cnt < SelectedRecno.Count; cnt++)
            {
                Global.DB.MoveAbsolute(SelectedRecno[cnt]);
                if (Global.DB.GetDateValue("ACT->DATE") < oldDate)
                    oldDate = Global.DB.GetDateValue("ACT->DATE");
            }

            for (int cnt = 0; cnt < SelectedRecno.Count; cnt++)
            {
                nr = SelectedRecno[cnt];
                Global.DB.MoveAbsolute(nr);
                // myLog is optional. Every record number written is logged before its fields
                // change, so a partial write can be traced.
                if (myLog != null)
                {
                    myLog.AddValue("match_entries_recno", nr.ToString());
                }
                if (allIsZero == false)
                {
                    Global.DB.PutFieldValue("ISMATCHED", true, ref myLog);
                }
                else
                {
                    Global.DB.PutFieldValue("ISMATCHED", false, ref myLog);
                }
                Global.DB.PutFieldValue("MATCHNO", lNewMatchNo, ref myLog);
                Global.DB.PutFieldValue("OLDDATE", Converter.DateTimeToString(oldDate), ref myLog);
            }
            if (DontFlush == false)
            {
                Global.DB.FlushButDontUnlock("ACT");
            }
            if (lActiveAlias.Trim() != "")
            {
                Global.DB.ActivateAlias(lActiveAlias);
            }
            return true;
        }
        /// <summary>
        /// UnMatch the transactions in the list
        /// script must be in Authent mode
        /// Parameters:
        /// BookMark remark that the MatchClass must be openned in Fifo and not ACTReset mode
        /// </summary>
        public bool UnMatchEntries()
        {
            return UnMatchEntries(false);
        }
        /// <summary>
        /// Clears the flag, match number and old date on each SelectedRecno entry. It does not
        /// touch other rows that share the match number.
        /// </summary>
        public bool UnMatchEntries(bool DontFlush)
        {
            string lActiveAlias = Global.DB.GetCurrentAlias();
            if (SelectedRecno.Count <= 0)
            {
                return true;
            }

            Global.DB.ActivateAlias("ACT");
            if (Global.SocParam.IsNetwork == true)
            {
                // The header lock comes before the entry locks, the same order as in MatchEntries.
                Global.DB.MoveAbsolute(SelectedRecno[0]);
                if (LockAssociatedAcfCsf() == false)
                {
                    return false;
                }
                Global.DB.ActivateAlias("ACT");

                for (int cnt = 0; cnt < SelectedRecno.Count; cnt++)
                {
                    if (Global.DB.RecLock("ACT", SelectedRecno[cnt]) == false)
                    {
                        return false;
                    }
                }
            }
            for (int cnt = 0; cnt < SelectedRecno.Count; cnt++)
            {
                int nr = SelectedRecno[cnt];
                Global.DB.MoveAbsolute(nr);
                Global.DB.PutFieldValue("ISMATCHED", false);
                Global.DB.PutFieldValue("MATCHNO", "");
                Global.DB.PutFieldValue("OLDDATE", "");
            }
            if (DontFlush == false)
            {
                Global.DB.FlushButDontUnlock("ACT");
            }
            if (lActiveAlias.Trim() != "")
            {
                Global.DB.ActivateAlias(lActiveAlias);
            }
            return true;
        }
    }
}
