/*
 * Private helpers of the Coda class for reconciling bank statement lines with accounting data.
 * WriteMatch finds a bank line through the SJNL query, marks it and an accounting entry on the
 * MATCH query, has MatchClass write the match, and then copies the entry's amount into the bank
 * line's COMMENTEXT. IsLocked and IsMatchable look up general and relation accounts through
 * temporary ISLOCK and ISMATCH queries. Both restore the caller's alias, because all of these
 * methods share one cursor and one active query on Global.DB. MsgT supplies labels in the current
 * language. FillCodaDetail cuts fixed-width detail records into the fields of a line's
 * CodaMessageDetail.
 */
using System;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Security.AccessControl;
using System.Text;
using PriteRix.CodaObject;
using WinBooksConnect;

namespace PriteRix
{
    public partial class Coda
    {
        #region  " Méthodes privées "


        #region " Pointages "

        /// <summary>
        /// Builds the seek key for the bank line on the SJNL query: journal padded to 6, book year,
        /// period as two digits, document number right-aligned in 8, then the line. Example: "BNK",
        /// "2", "3", "125", "001" gives "BNK   203     125001". Convert.ToInt16 throws if the
        /// period is not numeric.
        /// </summary>
        private void WriteMatch(string journal, string bookyear, string period, string docnumber, string line, int recno)
        {
            string strKey = string.Empty;
            // The "{0:00}" format pads only up to two digits: period "3" gives "03" and "12" stays
            // "12". A period of 100 or more would print three digits and shift every later part of
            // the key.
            strKey = journal.PadRight(6) + bookyear + string.Format("{0:00}", Convert.ToInt16(period)) + docnumber.PadLeft(8) + line;

            // Add the query

            this.Global.DB.AddQuery("ACT", "MATCH", "ALL", "", 0, "", "", "NO COMMENT");
            // Both queries are added before either is activated. Activating switches the shared
            // cursor between them, which is why each later step first activates the query it reads
            // or writes.
            this.Global.DB.AddQuery("ACT", "SJNL", "JNL", "", 0, "", "", "NO COMMENT");

            // The seek runs from the top of SJNL. Its key layout must follow the index named when
            // the query was added.
            this.Global.DB.ActivateQuery("SJNL");
            this.Global.DB.MoveTop();

            // recno, the parameter, is the accounting entry's record number. recnoActWin holds the
            // bank line's record number, found here from the key.
            int recnoActWin = -1;
            // Stays -1 when the bank line is not found, and then nothing is marked or written.
            if (this.Global.DB.SeekKey(strKey, false))
            {
                // The bank line's record number is kept so the cursor can come back to it after
                // the MATCH work and after reading the entry's amount.
                recnoActWin = this.Global.DB.RecNo();
            }
            else
            {
                // On this early return the MATCH query is added but never activated, and SJNL
                // stays the active query.
                return;
            }

            // The MATCH query must be active before MatchClass marks anything, because the marks
            // apply to that query.
            this.Global.DB.ActivateQuery("MATCH");
            // Positions MATCH at its first record before MatchClass uses the query. The marks are
            // then applied through record numbers, not through the cursor position.
            this.Global.DB.MoveTop();

            // A fresh MatchClass is created for each call and shares this object's Global, so it
            // works on the same database connection and queries.
            var mcClass = new MatchClass();
            mcClass.Global = this.Global;

            //Unmark trans for MATCH xml query
            mcClass.UnMarkAll();

            //Mark trans CODA for MATCH xml query
            mcClass.MarkUnMarkTrans(recnoActWin);

            //Mark trans ACT for MATCH xml query	
            mcClass.MarkUnMarkTrans(recno);

            //Write pointage
            mcClass.WriteMatch();

            //Unmark trans for MATCH xml query
            mcClass.UnMarkAll();

            // Write the amount in COMMENTEXT
            this.Global.DB.ActivateQuery("SJNL");
            // Reads the amount from the accounting entry first. The cursor then moves to the bank
            // line, so these two steps cannot be swapped.
            this.Global.DB.MoveAbsolute(recno);

            // The text always ends in ",0", whatever the culture. Only the decimal separator
            // before it depends on the culture.
            string strAmountSigned = string.Empty;
            // Where the culture uses a comma as decimal separator, the comma in the amount becomes
            // a dot, so the stored text always uses a dot for decimals. Example: "125,50" is
            // stored as "125.50,0".
            if (System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator == ",")
            {
                // Replace changes every comma in the converted value, not only the decimal one.
                // The result is read from the entry positioned at recno.
                strAmountSigned = Convert.ToString(this.Global.DB.GetFieldValue("ACT->AMOUNTEUR")).Replace(",", ".") + ",0";
            }
            else
            {
                // With a dot culture the amount is already dot-formatted. Example: "125.50" is
                // stored as "125.50,0".
                strAmountSigned = Convert.ToString(this.Global.DB.GetFieldValue("ACT->AMOUNTEUR")) + ",0";
            }


            // Writes the amount onto the bank line, not onto the entry read above.
            this.Global.DB.MoveAbsolute(recnoActWin);
            // The cursor is on the bank line at this point, so the entry at recno keeps its own
            // COMMENTEXT.
            this.Global.DB.PutFieldValue("ACT->COMMENTEXT", strAmountSigned);
        }

        #endregion

        #region " Message table "

        /// <summary>
        /// Returns a label for the message code in the current language. An unknown code or an
        /// unknown language gives an empty string, and "G" always gives an empty string because no
        /// German text is set.
        /// </summary>
        private string MsgT(int msgtNum)
        {
            // All four texts start empty. A code that no case handles, such as 15, therefore
            // returns an empty string in every language.
            string strMsgTitleFR = string.Empty;
            string strMsgTitleNL = string.Empty;
            string strMsgTitleDE = string.Empty;
            string strMsgTitleEN = string.Empty;

            // Codes are multiples of ten. Each case sets all four language variants together, so
            // one code always gives consistent texts.
            switch (msgtNum)
            {
                case 10:
                    {
                        strMsgTitleFR = "Référence:";
                        strMsgTitleNL = "Referentie:";
                        strMsgTitleDE = "";
                        strMsgTitleEN = "Reference:";
                        break;
                    }

                case 20:
                    {
                        strMsgTitleFR = "Contrepartie:";
                        strMsgTitleNL = "Tegenpartij:";
                        strMsgTitleDE = "";
                        strMsgTitleEN = "Counterpart:";
                        break;
                    }

                case 30:
                    {
                        // Codes 30 and 50 end with a space and codes 10 and 20 do not. A caller
                        // that appends text straight after the label gets a separator only for 30
                        // and 50.
                        strMsgTitleFR = "Communication: ";
                        strMsgTitleNL = "Mededeling: ";
                        strMsgTitleDE = "";
                        strMsgTitleEN = "Communication: ";
                        break;
                    }

                case 40:
                    {
                        // One comma-separated "code=label" list of transaction families. Callers
                        // split it themselves, so the commas and "=" signs must stay in place.
                        strMsgTitleFR = "00=Opération non définie,01=Virements,03=Chèques,05=Domiciliations,07=Effets de commerce,09=Opération de guichet,11=Titres coupons,13=Crédits,30=Opérations diverses,35=Clôture,80=Frais et commissions isolés,41=Virements étrangers,43=Chèques étrangers,47=Effets de commerces étrangers,49=Opérations de guichets étrangères";
                        // The family codes appear in the same order in every language, so a caller
                        // that splits by commas gets matching entries across languages.
                        strMsgTitleNL = "00=Niet bepaalde verrichting,01=Overschrijving,03=Cheques,05=Domiciliatie,07=Handelseffecten,09=Guichetverrichtingen,11=Titels coupons,13=Kredieten,30=Diverse verrichtingen,35=Afsluiting,80=Aparte kosten en commissies,41=Buitenlandse overschrijvingen,43=Buitenlandse cheques,47=Buitenlandse handelseffecten,49=Buitenlandse guichetverrichtingen";
                        strMsgTitleDE = "";
                        strMsgTitleEN = "00=Undefined transaction,01=Transfers,03=Cheques,05=Domiciliations,07= Commercial papers,09=Counter transaction,11=Coupons,13=Credits,30=Sundry entries,35=Closure,80=Charges and commissions apart,41=Foreign transfers,43=Foreign cheques,47=Effects of foreign trade, 49 = Foreign counter operations";
                        break;
                    }

                case 50:
                    {
                        strMsgTitleFR = "Code interne bancaire: ";
                        strMsgTitleNL = "Interne bankcodee: ";
                        strMsgTitleDE = "";
                        strMsgTitleEN = "Internal banking code: ";
                        break;
                    }
            }

            // Only the one-letter codes F, N, G and E are recognised.
            switch (this.Language)
            {
                case "F":
                    {
                        return strMsgTitleFR;
                    }

                case "N":
                    {
                        return strMsgTitleNL;
                    }

                case "G":
                    {
                        return strMsgTitleDE;
                    }

                case "E":
                    {
                        return strMsgTitleEN;
                    }
            }

            // Reached for any language other than the four one-letter codes, including null, even
            // when the code itself is known.
            return string.Empty;
        }

        #endregion

        /// <summary>
        /// Returns true only when the general account, or failing that the customer/supplier
        /// account, is locked. Locked accounts are appended to strCptLock. When a default relation
        /// is missing, the account goes to strCptLockCentral instead and the result stays false.
        /// The active alias is restored before returning.
        /// </summary>
        private bool IsLocked(ref string typeRP, string accountgl, string accountrp, ref string strCptLock, ref string strCptLockCentral)
        {
            // Saved so the caller's active query can be reactivated after this method switches to
            // ISLOCK.
            string cAlias = this.Global.DB.GetCurrentAlias();

            // Marks a line whose required account is blank. In that case found accounts are sent
            // to strCptLockCentral and the method never reports a lock.
            bool missingDefaultRelation = false;
            // Stays false unless an account is found with ISLOCKED set while no default relation
            // is missing. This value is also what is returned.
            bool isLocked = false;

            // The waiting-imputation account is never treated as locked. This return comes before
            // any query is opened, so the alias needs no restoring here.
            if (accountgl == this.Global.SocParam.GetParamValue("CODA_WAITIMPUT"))
            {
                // Waiting imputation
                return false;
            }

            // Types "1" and "2" need a relation account, and every other type needs a general
            // account. Without one, the line is reported in the central list and not as locked.
            if (((typeRP.Trim() == "1") || (typeRP.Trim() == "2")) && string.IsNullOrWhiteSpace(accountrp))
            {
                // Example: typeRP "1", accountgl "400000", accountrp blank. The flag is set here,
                // the general account found below goes into strCptLockCentral as "G:400000, ", the
                // relation check is skipped, and the result is false.
                missingDefaultRelation = true;
            }
            else if (string.IsNullOrWhiteSpace(accountgl))
            {
                // This branch runs for types other than "1" and "2", and also for those two types
                // when the relation account is filled. So any line with a blank general account is
                // flagged, whatever its type.
                missingDefaultRelation = true;
            }

            // Control locked CPTG
            this.Global.DB.AddQuery("ACF", "ISLOCK", "GLNUMBER" + this.Global.SocParam.SigIndiceOfYear().ToString(), "", 0, "3", "3", "NO COMMENT");
            this.Global.DB.ActivateQuery("ISLOCK");
            this.Global.DB.MoveTop();
            // A blank general account skips this lookup completely, so it can never be listed as
            // locked or as central.
            if (!string.IsNullOrWhiteSpace(accountgl))
            {
                // General accounts are sought with the prefix "3" and the number padded to 8,
                // matching the key format of the query opened above.
                if (this.Global.DB.SeekKey("3" + accountgl.PadRight(8), false))
                {
                    // Only a found general account is considered. An account missing from the
                    // query adds nothing to either list and leaves isLocked false.
                    if (!missingDefaultRelation)
                    {
                        // ISLOCKED is read through Convert.ToBoolean, so the field's value must be
                        // convertible to a boolean.
                        isLocked = (Convert.ToBoolean(this.Global.DB.GetFieldValue("ISLOCKED")));
                        if ((isLocked))
                        {
                            // Entries have the form "G:<account>, ". The search includes the
                            // trailing ", " so that one account number cannot match the start of a
                            // longer one, and each account is listed only once.
                            if (strCptLock.IndexOf("G:" + accountgl.Trim() + ", ") < 0)
                            {
                                strCptLock = strCptLock + "G:" + accountgl.Trim() + ", ";
                            }
                        }
                    }
                    else if (strCptLockCentral.IndexOf("G:" + accountgl.Trim() + ", ") < 0)
                    {
                        // The central list uses the same "G:<account>, " format and the same
                        // duplicate check as the locked list. Each account therefore appears there
                        // at most once too.
                        strCptLockCentral = strCptLockCentral + "G:" + accountgl.Trim() + ", ";
                    }
                }
            }


            // The relation account is checked only when the general account is not locked, so each
            // line adds at most one entry to strCptLock.
            if (!(isLocked))
            {
                // Control locked tiers only if the GLaccount if free
                if ((typeRP.Trim() == "1") || (typeRP.Trim() == "2"))
                {
                    // In this branch the default relation is missing only when the general account
                    // is blank. Example: typeRP "2", accountgl blank, accountrp "ABC". The flag is
                    // set, the seek key is "2ABC     ", and a found record adds "S: ABC, " to
                    // strCptLockCentral.
                    if (!string.IsNullOrWhiteSpace(accountrp))
                    {
                        // ISLOCK is opened again on the relation file, filtered on the type so
                        // that customers and suppliers are kept apart.
                        this.Global.DB.AddQuery("CSF", "ISLOCK", "NUMBER", "", 0, typeRP, typeRP, "NO COMMENT");
                        this.Global.DB.ActivateQuery("ISLOCK");
                        this.Global.DB.MoveTop();
                        // The seek key uses typeRP as passed, while the comparisons above use its
                        // trimmed value.
                        if (this.Global.DB.SeekKey(typeRP + accountrp.PadRight(8), false))
                        {
                            if (!missingDefaultRelation)
                            {
                                // When the relation account is locked, isLocked becomes true and
                                // is returned, even though the general account was free.
                                isLocked = (Convert.ToBoolean(this.Global.DB.GetFieldValue("ISLOCKED")));
                                if ((isLocked))
                                {
                                    // Type "1" is listed as "C: " and type "2" as "S: ", each
                                    // followed by the account and ", ". Example: "C: 400123, ".
                                    if (strCptLock.IndexOf((typeRP.Trim() == "1" ? "C: " : "S: ") + accountrp.Trim() + ", ") < 0)
                                    {
                                        strCptLock = strCptLock + (typeRP.Trim() == "1" ? "C: " : "S: ") + accountrp.Trim() + ", ";
                                    }
                                }
                            }
                            else if (strCptLockCentral.IndexOf((typeRP.Trim() == "1" ? "C: " : "S: ") + accountrp.Trim() + ", ") < 0)
                            {
                                strCptLockCentral = strCptLockCentral + (typeRP.Trim() == "1" ? "C: " : "S: ") + accountrp.Trim() + ", ";
                            }
                        }
                    }
                }
            }

            // Restore the alias
            this.Global.DB.ActivateAlias(cAlias);

            // True means an entry was added to strCptLock during this call or was already in it.
            // False can still come with an entry added to strCptLockCentral.
            return isLocked;
        }

        /// <summary>
        /// Defaults to true, so an account not found in the general ledger is treated as matchable.
        /// The active alias is restored before returning.
        /// </summary>
        private bool IsMatchable(string accountNum)
        {

            // The caller's alias is saved before ISMATCH is activated, and it is reactivated below
            // on every path.
            string cAlias = this.Global.DB.GetCurrentAlias();
            bool isMatchable = true;
            // Control the matchable flag for a G.account
            this.Global.DB.AddQuery("ACF", "ISMATCH", "GLNUMBER" + this.Global.SocParam.SigIndiceOfYear().ToString(), "", 0, "", "", "NO COMMENT");
            this.Global.DB.ActivateQuery("ISMATCH");
            this.Global.DB.MoveTop();
            // The account is padded to 8 characters after the "3" prefix, as in IsLocked. Example:
            // "550000" is sought as "3550000  ".
            if (this.Global.DB.SeekKey("3" + accountNum.PadRight(8), false))
            {
                // Only a found account can turn the result to false. A blank or unknown account
                // number keeps the default of true.
                isMatchable = Convert.ToBoolean(this.Global.DB.GetFieldValue("ISTOMATCH"));
            }

            // Restore the alias
            this.Global.DB.ActivateAlias(cAlias);

            // Unlike IsLocked, there is no test for the waiting-imputation account here. That
            // account is answered from its own ISTOMATCH flag.
            return isMatchable;
        }

        /// <summary>
        /// Fills codaLine.CodaMessage.CodaMessageDetail from the fixed-width detail records,
        /// creating the message and the detail objects on first use. A detail type that is not
        /// listed is ignored. Records are read in list order, so a later record overwrites fields
        /// already set by an earlier one; "010" and "011", for example, share several fields.
        /// </summary>
        private void FillCodaDetail(ref CodaObject.CodaLine codaLine)
        {
            // Retrieve the DC and message from the detail lines (000,001...)
            if (((codaLine.CodaLineDetails) != null) && codaLine.CodaLineDetails.Count > 0)
            {
                // Records are handled strictly in list order. When two records set the same field,
                // such as Currency from "006" and "011", the later one is kept.
                foreach (var d in codaLine.CodaLineDetails)
                {
                    // DetailType is compared as an exact three-character string. "003", for
                    // example, has no case and leaves the message untouched.
                    switch (d.DetailType)
                    {
                        case "001":
                            {
                                // The message and its detail object are created only when a
                                // handled record appears. A line whose records are all unhandled
                                // keeps CodaMessage null, and callers must allow for that.
                                if ((codaLine.CodaMessage) == null)
                                {
                                    codaLine.CodaMessage = new CodaObject.CodaMessage();
                                }

                                if ((codaLine.CodaMessage.CodaMessageDetail) == null)
                                {
                                    codaLine.CodaMessage.CodaMessageDetail = new CodaObject.CodaMessageDetail();
                                }

                                // Each field is set only when the record is long enough to hold
                                // all of it. A short record fills its leading fields and leaves
                                // the rest at their earlier values, so Substring never runs past
                                // the end.
                                if (d.Detail.Length >= 70)
                                {
                                    // Layout: name in 0-69, then street, town and identifier in
                                    // 35-character slots at 70, 105 and 140.
                                    codaLine.CodaMessage.CodaMessageDetail.CounterpartyName = d.Detail.Substring(0, 70).Trim();
                                }

                                if (d.Detail.Length >= 105)
                                {
                                    // Example: a 120-character record fills the name and the
                                    // street. The town needs 140 characters and the identifier
                                    // 175, so both keep their earlier values.
                                    codaLine.CodaMessage.CodaMessageDetail.CounterpartyStreet = d.Detail.Substring(70, 35).Trim();
                                }

                                if (d.Detail.Length >= 140)
                                {
                                    codaLine.CodaMessage.CodaMessageDetail.CounterpartyTown = d.Detail.Substring(105, 35).Trim();
                                }

                                if (d.Detail.Length >= 175)
                                {
                                    codaLine.CodaMessage.CodaMessageDetail.CounterpartyId = d.Detail.Substring(140, 35).Trim();
                                }

                                break;
                            }

                        case "002":
                            {
                                if ((codaLine.CodaMessage) == null)
                                {
                                    codaLine.CodaMessage = new CodaObject.CodaMessage();
                                }

                                if ((codaLine.CodaMessage.CodaMessageDetail) == null)
                                {
                                    codaLine.CodaMessage.CodaMessageDetail = new CodaObject.CodaMessageDetail();
                                }

                                // Four 35-character slots at 0, 35, 70 and 105.
                                if (d.Detail.Length >= 35)
                                {
                                    // Example: an 80-character record sets BankComment1 and
                                    // BankComment2. BankComment3 needs 105 characters, so it and
                                    // BankComment4 are not touched.
                                    codaLine.CodaMessage.CodaMessageDetail.BankComment1 = d.Detail.Substring(0, 35).Trim();
                                }

                                if (d.Detail.Length >= 70)
                                {
                                    codaLine.CodaMessage.CodaMessageDetail.BankComment2 = d.Detail.Substring(35, 35).Trim();
                                }

                                if (d.Detail.Length >= 105)
                                {
                                    codaLine.CodaMessage.CodaMessageDetail.BankComment3 = d.Detail.Substring(70, 35).Trim();
                                }

                                if (d.Detail.Length >= 140)
                                {
                                    codaLine.CodaMessage.CodaMessageDetail.BankComment4 = d.Detail.Substring(105, 35).Trim();
                                }

                                break;
                            }

                        case "004":
                            {
                                if ((codaLine.CodaMessage) == null)
                                {
                                    codaLine.CodaMessage = new CodaObject.CodaMessage();
                                }

                                if ((codaLine.CodaMessage.CodaMessageDetail) == null)
                                {
                                    codaLine.CodaMessage.CodaMessageDetail = new CodaObject.CodaMessageDetail();
                                }

                                // Same four-slot layout as the bank comments.
                                if (d.Detail.Length >= 35)
                                {
                                    codaLine.CodaMessage.CodaMessageDetail.CounterpartyBank1 = d.Detail.Substring(0, 35).Trim();
                                }

                                if (d.Detail.Length >= 70)
                                {
                                    codaLine.CodaMessage.CodaMessageDetail.CounterpartyBank2 = d.Detail.Substring(35, 35).Trim();
                                }

                                if (d.Detail.Length >= 105)
                                {
                                    codaLine.CodaMessage.CodaMessageDetail.CounterpartyBank3 = d.Detail.Substring(70, 35).Trim();
                                }

                                if (d.Detail.Length >= 140)
                                {
                                    codaLine.CodaMessage.CodaMessageDetail.CounterpartyBank4 = d.Detail.Substring(105, 35).Trim();
                                }

                                break;
                            }

                        case "005":
                            {
                                if ((codaLine.CodaMessage) == null)
                                {
                                    codaLine.CodaMessage = new CodaObject.CodaMessage();
                                }

                                if ((codaLine.CodaMessage.CodaMessageDetail) == null)
                                {
                                    codaLine.CodaMessage.CodaMessageDetail = new CodaObject.CodaMessageDetail();
                                }

                                // Same four-slot layout as the bank comments.
                                if (d.Detail.Length >= 35)
                                {
                                    codaLine.CodaMessage.CodaMessageDetail.CorrespondentInfo1 = d.Detail.Substring(0, 35).Trim();
                                }

                                if (d.Detail.Length >= 70)
                                {
                                    codaLine.CodaMessage.CodaMessageDetail.CorrespondentInfo2 = d.Detail.Substring(35, 35).Trim();
                                }

                                if (d.Detail.Length >= 105)
                                {
                                    codaLine.CodaMessage.CodaMessageDetail.CorrespondentInfo3 = d.Detail.Substring(70, 35).Trim();
                                }

                                if (d.Detail.Length >= 140)
                                {
                                    codaLine.CodaMessage.CodaMessageDetail.CorrespondentInfo4 = d.Detail.Substring(105, 35).Trim();
                                }

                                break;
                            }

                        case "006":
                            {
                                if ((codaLine.CodaMessage) == null)
                                {
                                    codaLine.CodaMessage = new CodaObject.CodaMessage();
                                }

                                if ((codaLine.CodaMessage.CodaMessageDetail) == null)
                                {
                                    codaLine.CodaMessage.CodaMessageDetail = new CodaObject.CodaMessageDetail();
                                }

                                // Layout: wording in 0-29, currency in 30-32, amount in 36-50,
                                // sign at 51, section in 52-54.
                                if (d.Detail.Length >= 30)
                                {
                                    // Characters 33 to 35 are not read. The amount starts at 36.
                                    codaLine.CodaMessage.CodaMessageDetail.WordingDetail = d.Detail.Substring(0, 30).Trim();
                                }

                                if (d.Detail.Length >= 33)
                                {
                                    // Currency set here can be replaced later by a "011" record
                                    // for the same line, since that record also writes Currency.
                                    codaLine.CodaMessage.CodaMessageDetail.Currency = d.Detail.Substring(30, 3).Trim();
                                }

                                decimal decResult = 0m;
                                // The amount is given with three implied decimals. Example:
                                // "000000000012500" becomes 12.5. If parsing fails, Amount is left
                                // unchanged.
                                if (d.Detail.Length >= 51 && decimal.TryParse(d.Detail.Substring(36, 15), out decResult))
                                {
                                    // The amount is stored without a sign. The direction is kept
                                    // apart in AmountSign, so callers must combine the two.
                                    codaLine.CodaMessage.CodaMessageDetail.Amount = decResult / 1000;
                                }

                                if (d.Detail.Length >= 52)
                                {
                                    // "0" means debit, and any other character, a blank included,
                                    // means credit.
                                    codaLine.CodaMessage.CodaMessageDetail.AmountSign = d.Detail.Substring(51, 1) == "0" ? AmountSign.Debit : AmountSign.Credit;
                                }

                                if (d.Detail.Length >= 55)
                                {
                                    // Section is the last field read from this record. Anything
                                    // after character 54 is ignored.
                                    codaLine.CodaMessage.CodaMessageDetail.Section = d.Detail.Substring(52, 3).Trim();
                                }

                                break;
                            }

                        case "007":
                            {
                                if ((codaLine.CodaMessage) == null)
                                {
                                    codaLine.CodaMessage = new CodaObject.CodaMessage();
                                }

                                if ((codaLine.CodaMessage.CodaMessageDetail) == null)
                                {
                                    codaLine.CodaMessage.CodaMessageDetail = new CodaObject.CodaMessageDetail();
                                }

                                // The results are initialised only because they are out targets. A
                                // failed TryParse leaves the matching field as it was.
                                int intResult = 0;
                                decimal decResult = 0m;
                                // Number of notes in 0-6, denomination in 7-12, total in 13-27
                                // with three implied decimals.
                                if (d.Detail.Length >= 7 && int.TryParse(d.Detail.Substring(0, 7), out intResult))
                                {
                                    // Example: "0000025" gives NotesCount 25. Text that is not a
                                    // number leaves NotesCount unchanged.
                                    codaLine.CodaMessage.CodaMessageDetail.NotesCount = intResult;
                                }

                                if (d.Detail.Length >= 13)
                                {
                                    // The denomination is kept as trimmed text, not as a number.
                                    codaLine.CodaMessage.CodaMessageDetail.NotesDenomination = d.Detail.Substring(7, 6).Trim();
                                }

                                if (d.Detail.Length >= 28 && decimal.TryParse(d.Detail.Substring(13, 15), out decResult))
                                {
                                    // Example: "000000000050000" gives AmountTot 50, with three
                                    // implied decimals as in "006".
                                    codaLine.CodaMessage.CodaMessageDetail.AmountTot = decResult / 1000;
                                }

                                break;
                            }

                        case "008":
                            {
                                if ((codaLine.CodaMessage) == null)
                                {
                                    codaLine.CodaMessage = new CodaObject.CodaMessage();
                                }

                                if ((codaLine.CodaMessage.CodaMessageDetail) == null)
                                {
                                    codaLine.CodaMessage.CodaMessageDetail = new CodaObject.CodaMessageDetail();
                                }

                                // Name in 0-34, identifier in 35-69.
                                if (d.Detail.Length >= 35)
                                {
                                    // Example: a 40-character record sets CreditorName only,
                                    // because CreditorId needs all 70 characters.
                                    codaLine.CodaMessage.CodaMessageDetail.CreditorName = d.Detail.Substring(0, 35).Trim();
                                }

                                if (d.Detail.Length >= 70)
                                {
                                    codaLine.CodaMessage.CodaMessageDetail.CreditorId = d.Detail.Substring(35, 35).Trim();
                                }

                                break;
                            }

                        case "009":
                            {
                                if ((codaLine.CodaMessage) == null)
                                {
                                    codaLine.CodaMessage = new CodaObject.CodaMessage();
                                }

                                if ((codaLine.CodaMessage.CodaMessageDetail) == null)
                                {
                                    codaLine.CodaMessage.CodaMessageDetail = new CodaObject.CodaMessageDetail();
                                }

                                // Same layout as the creditor record.
                                if (d.Detail.Length >= 35)
                                {
                                    // Debtor fields are set separately from the creditor fields,
                                    // so a line that has both "008" and "009" records keeps both.
                                    codaLine.CodaMessage.CodaMessageDetail.DebtorName = d.Detail.Substring(0, 35).Trim();
                                }

                                if (d.Detail.Length >= 70)
                                {
                                    codaLine.CodaMessage.CodaMessageDetail.DebtorId = d.Detail.Substring(35, 35).Trim();
                                }

                                break;
                            }

                        case "010":
                            {
                                if ((codaLine.CodaMessage) == null)
                                {
                                    codaLine.CodaMessage = new CodaObject.CodaMessage();
                                }

                                if ((codaLine.CodaMessage.CodaMessageDetail) == null)
                                {
                                    codaLine.CodaMessage.CodaMessageDetail = new CodaObject.CodaMessageDetail();
                                }

                                // Order number in 0-12, reference in 13-27, customer reference in
                                // 28-40, and the security code type at 41-42.
                                if (d.Detail.Length >= 13)
                                {
                                    // The three references are trimmed text and are never parsed,
                                    // so leading zeros and inner spaces are kept.
                                    codaLine.CodaMessage.CodaMessageDetail.OrderNumber = d.Detail.Substring(0, 13).Trim();
                                }

                                if (d.Detail.Length >= 28)
                                {
                                    codaLine.CodaMessage.CodaMessageDetail.ReferenceNumber = d.Detail.Substring(13, 15).Trim();
                                }

                                if (d.Detail.Length >= 41)
                                {
                                    codaLine.CodaMessage.CodaMessageDetail.ReferenceCustomer = d.Detail.Substring(28, 13).Trim();
                                }

                                if (d.Detail.Length >= 43)
                                {
                                    // Code types that are not listed leave TitleType at its
                                    // earlier value.
                                    switch (d.Detail.Substring(41, 2))
                                    {
                                        case "01":
                                            {
                                                // Code "03" and any code other than those listed
                                                // here leave TitleType unchanged.
                                                codaLine.CodaMessage.CodaMessageDetail.TitleType = TitleType.SVM;
                                                break;
                                            }

                                        case "02":
                                            {
                                                codaLine.CodaMessage.CodaMessageDetail.TitleType = TitleType.ISIN;
                                                break;
                                            }

                                        case "04":
                                            {
                                                codaLine.CodaMessage.CodaMessageDetail.TitleType = TitleType.Telekurs;
                                                break;
                                            }

                                        case "05":
                                            {
                                                codaLine.CodaMessage.CodaMessageDetail.TitleType = TitleType.Sedol;
                                                break;
                                            }

                                        case "06":
                                            {
                                                codaLine.CodaMessage.CodaMessageDetail.TitleType = TitleType.Cedel;
                                                break;
                                            }

                                        case "07":
                                            {
                                                codaLine.CodaMessage.CodaMessageDetail.TitleType = TitleType.Euroclear;
                                                break;
                                            }

                                        case "08":
                                            {
                                                codaLine.CodaMessage.CodaMessageDetail.TitleType = TitleType.Wertpapier;
                                                break;
                                            }

                                        case "09":
                                            {
                                                codaLine.CodaMessage.CodaMessageDetail.TitleType = TitleType.EOE;
                                                break;
                                            }

                                        case "99":
                                            {
                                                codaLine.CodaMessage.CodaMessageDetail.TitleType = TitleType.InternalCode;
                                                break;
                                            }
                                    }
                                }

                                if (d.Detail.Length >= 58)
                                {
                                    // TitleCode is the 15 characters at 43 to 57, right after the
                                    // two-character code type.
                                    codaLine.CodaMessage.CodaMessageDetail.TitleCode = d.Detail.Substring(43, 15).Trim();
                                }

                                if (d.Detail.Length >= 59)
                                {
                                    // Only "N" and "P" set a mode. Any other character leaves
                                    // AccountingMode unchanged.
                                    switch (d.Detail.Substring(58, 1))
                                    {
                                        case "N":
                                            {
                                                codaLine.CodaMessage.CodaMessageDetail.AccountingMode = AccountingMode.Nominal;
                                                break;
                                            }

                                        case "P":
                                            {
                                                codaLine.CodaMessage.CodaMessageDetail.AccountingMode = AccountingMode.Individually;
                                                break;
                                            }
                                    }
                                }

                                // decResult is reused by every numeric field of this record. Each
                                // assignment is guarded by its own TryParse, so a failed parse
                                // never writes the leftover value.
                                decimal decResult = 0m;
                                // Quantity with four implied decimals. Example: "000000015000"
                                // becomes 1.5.
                                if (d.Detail.Length >= 71 && decimal.TryParse(d.Detail.Substring(59, 12), out decResult))
                                {
                                    codaLine.CodaMessage.CodaMessageDetail.Number = decResult / 10000m;
                                }

                                if (d.Detail.Length >= 74)
                                {
                                    // Issuing currency at 71 to 73, number of titles at 74 to 77,
                                    // quotation currency at 78 to 80, all kept as trimmed text.
                                    codaLine.CodaMessage.CodaMessageDetail.CurrencyIssuing = d.Detail.Substring(71, 3).Trim();
                                }

                                if (d.Detail.Length >= 78)
                                {
                                    codaLine.CodaMessage.CodaMessageDetail.TitleCount = d.Detail.Substring(74, 4).Trim();
                                }

                                if (d.Detail.Length >= 81)
                                {
                                    codaLine.CodaMessage.CodaMessageDetail.CurrencyQuotation = d.Detail.Substring(78, 3).Trim();
                                }

                                if (d.Detail.Length >= 93 && decimal.TryParse(d.Detail.Substring(81, 12), out decResult))
                                {
                                    // Market price, also with four implied decimals.
                                    codaLine.CodaMessage.CodaMessageDetail.MarketPrice = decResult / 10000m;
                                }

                                if (d.Detail.Length >= 105 && decimal.TryParse(d.Detail.Substring(93, 12), out decResult))
                                {
                                    // Rate with eight implied decimals. Example: "000150000000"
                                    // becomes 1.5.
                                    codaLine.CodaMessage.CodaMessageDetail.Rate = decResult / 100000000m;
                                }

                                if (d.Detail.Length >= 145)
                                {
                                    // Title name at 105 to 144, slip number at 145 to 157 and
                                    // coupon link at 158 to 165.
                                    codaLine.CodaMessage.CodaMessageDetail.TitleName = d.Detail.Substring(105, 40).Trim();
                                }

                                if (d.Detail.Length >= 158)
                                {
                                    codaLine.CodaMessage.CodaMessageDetail.SlipNumber = d.Detail.Substring(145, 13).Trim();
                                }

                                if (d.Detail.Length >= 166)
                                {
                                    codaLine.CodaMessage.CodaMessageDetail.CouponNumberLink = d.Detail.Substring(158, 8).Trim();
                                }

                                // The coupon date is read from codaLine.Comment, not from the
                                // detail record. It is eight characters at 166: day, month, then a
                                // four-digit year. A blank field leaves DateCoupon unchanged.
                                if (codaLine.Comment.Length >= 174 && !string.IsNullOrEmpty(codaLine.Comment.Substring(166, 8).Trim()))
                                {
                                    // The three TryParse calls each write to today, so after them
                                    // today holds the day from 166 and 167. Year and month are
                                    // converted again when the text is built.
                                    short today = 0;
                                    if (Int16.TryParse(codaLine.Comment.Substring(170, 4), out today) &&
                                        Int16.TryParse(codaLine.Comment.Substring(168, 2), out today) &&
                                        Int16.TryParse(codaLine.Comment.Substring(166, 2), out today))
                                    {
                                        // The starting value never survives, because TryParseExact
                                        // always assigns its out argument. The field is set only
                                        // when the parse succeeds.
                                        DateTime dateresult = DateTime.Now;
                                        // The parts are put together as year, month, day. Example:
                                        // "15032024" at 166 gives "20240315", which parses as 15
                                        // March 2024. A month of "13" fails and leaves DateCoupon
                                        // unchanged.
                                        if (DateTime.TryParseExact(new StringBuilder().Append(string.Format("{0:0000}", Converter.ToInt16(codaLine.Comment.Substring(170, 4))))
                                                .Append(string.Format("{0:00}", Converter.ToInt16(codaLine.Comment.Substring(168, 2)))).Append(string.Format("{0:00}", today)).ToString(), "yyyyMMdd",
                                            System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.None, out dateresult))
                                        {
                                            codaLine.CodaMessage.CodaMessageDetail.DateCoupon = dateresult;
                                        }
                                    }
                                }

                                if (d.Detail.Length >= 204)
                                {
                                    // Country is the 30 characters at 174 to 203 of the detail
                                    // record, read separately from the date taken from the comment
                                    // above.
                                    codaLine.CodaMessage.CodaMessageDetail.Country = d.Detail.Substring(174, 30).Trim();
                                }

                                // The same eight-character day, month, year layout, now at 204 to
                                // 211 of codaLine.Comment, fills Date.
                                if (codaLine.Comment.Length >= 212 && !string.IsNullOrEmpty(codaLine.Comment.Substring(204, 8).Trim()))
                                {
                                    short today = 0;
                                    // As with the coupon date, today ends up holding the day from
                                    // 204 and 205 after these three parses.
                                    if (Int16.TryParse(codaLine.Comment.Substring(208, 4), out today) &&
                                        Int16.TryParse(codaLine.Comment.Substring(206, 2), out today) &&
                                        Int16.TryParse(codaLine.Comment.Substring(204, 2), out today))
                                    {
                                        DateTime dateresult = DateTime.Now;
                                        // Example: "01122023" at 204 gives "20231201", so Date is
                                        // 1 December 2023. A "011" record later in the list can
                                        // replace this Date.
                                        if (DateTime.TryParseExact(new StringBuilder().Append(string.Format("{0:0000}", Converter.ToInt16(codaLine.Comment.Substring(208, 4))))
                                                .Append(string.Format("{0:00}", Converter.ToInt16(codaLine.Comment.Substring(206, 2)))).Append(string.Format("{0:00}", today)).ToString(), "yyyyMMdd",
                                            System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.None, out dateresult))
                                        {
                                            codaLine.CodaMessage.CodaMessageDetail.Date = dateresult;
                                        }
                                    }
                                }

                                if (d.Detail.Length >= 244)
                                {
                                    // Characters 212 to 219 are not read. The operation name
                                    // starts at 220 and runs to 243.
                                    codaLine.CodaMessage.CodaMessageDetail.OperationName = d.Detail.Substring(220, 24).Trim();
                                }

                                if (d.Detail.Length >= 259 && decimal.TryParse(d.Detail.Substring(244, 15), out decResult))
                                {
                                    // Nominal amount in 244-258 with three implied decimals.
                                    codaLine.CodaMessage.CodaMessageDetail.AmountNominal = decResult / 1000m;
                                }

                                break;
                            }

                        case "011":
                            {
                                if ((codaLine.CodaMessage) == null)
                                {
                                    codaLine.CodaMessage = new CodaObject.CodaMessage();
                                }

                                if ((codaLine.CodaMessage.CodaMessageDetail) == null)
                                {
                                    codaLine.CodaMessage.CodaMessageDetail = new CodaObject.CodaMessageDetail();
                                }

                                // This record shares its first 71 characters with "010", so the
                                // same fields are overwritten when both records are present.
                                if (d.Detail.Length >= 13)
                                {
                                    // These first fields use the same offsets as in "010". A later
                                    // "011" record therefore replaces the order number and the
                                    // references set by "010".
                                    codaLine.CodaMessage.CodaMessageDetail.OrderNumber = d.Detail.Substring(0, 13).Trim();
                                }

                                if (d.Detail.Length >= 28)
                                {
                                    codaLine.CodaMessage.CodaMessageDetail.ReferenceNumber = d.Detail.Substring(13, 15).Trim();
                                }

                                if (d.Detail.Length >= 41)
                                {
                                    codaLine.CodaMessage.CodaMessageDetail.ReferenceCustomer = d.Detail.Substring(28, 13).Trim();
                                }

                                if (d.Detail.Length >= 43)
                                {
                                    switch (d.Detail.Substring(41, 2))
                                    {
                                        case "01":
                                            {
                                                codaLine.CodaMessage.CodaMessageDetail.TitleType = TitleType.SVM;
                                                break;
                                            }

                                        case "02":
                                            {
                                                codaLine.CodaMessage.CodaMessageDetail.TitleType = TitleType.ISIN;
                                                break;
                                            }

                                        case "04":
                                            {
                                                codaLine.CodaMessage.CodaMessageDetail.TitleType = TitleType.Telekurs;
                                                break;
                                            }

                                        case "05":
                                            {
                                                codaLine.CodaMessage.CodaMessageDetail.TitleType = TitleType.Sedol;
                                                break;
                                            }

                                        case "06":
                                            {
                                                codaLine.CodaMessage.CodaMessageDetail.TitleType = TitleType.Cedel;
                                                break;
                                            }

                                        case "07":
                                            {
                                                codaLine.CodaMessage.CodaMessageDetail.TitleType = TitleType.Euroclear;
                                                break;
                                            }

                                        case "08":
                                            {
                                                codaLine.CodaMessage.CodaMessageDetail.TitleType = TitleType.Wertpapier;
                                                break;
                                            }

                                        case "09":
                                            {
                                                codaLine.CodaMessage.CodaMessageDetail.TitleType = TitleType.EOE;
                                                break;
                                            }

                                        case "99":
                                            {
                                                codaLine.CodaMessage.CodaMessageDetail.TitleType = TitleType.InternalCode;
                                                break;
                                            }
                                    }
                                }

                                if (d.Detail.Length >= 58)
                                {
                                    // From here the layout differs from "010". Only the quantity
                                    // at 59 to 70 keeps the same place.
                                    codaLine.CodaMessage.CodaMessageDetail.TitleCode = d.Detail.Substring(43, 15).Trim();
                                }

                                decimal decResult = 0m;
                                // Position 58 is not read here, unlike in "010", so AccountingMode
                                // is not set by this record.
                                if (d.Detail.Length >= 71 && decimal.TryParse(d.Detail.Substring(59, 12), out decResult))
                                {
                                    codaLine.CodaMessage.CodaMessageDetail.Number = decResult / 10000m;
                                }

                                if (d.Detail.Length >= 111)
                                {
                                    // In this record the title name starts at 71, not at 105 as in
                                    // "010".
                                    codaLine.CodaMessage.CodaMessageDetail.TitleName = d.Detail.Substring(71, 40).Trim();
                                }

                                if (d.Detail.Length >= 114)
                                {
                                    // Issuing currency at 111 to 113, the same three-letter field
                                    // that "010" reads at 71.
                                    codaLine.CodaMessage.CodaMessageDetail.CurrencyIssuing = d.Detail.Substring(111, 3).Trim();
                                }

                                // Coupon amount, 14 digits with six implied decimals. Example:
                                // "00000001500000" becomes 1.5.
                                if (d.Detail.Length >= 128 && decimal.TryParse(d.Detail.Substring(114, 14), out decResult))
                                {
                                    codaLine.CodaMessage.CodaMessageDetail.AmountCoupon = decResult / 1000000m;
                                }

                                if (d.Detail.Length >= 129)
                                {
                                    // "1" means dividend and "2" means interest. Any other
                                    // character leaves AmountType unchanged.
                                    switch (d.Detail.Substring(128, 1))
                                    {
                                        case "1":
                                            {
                                                // Code "1" and code "2" are the only values that set
                                                // AmountType. A blank keeps the value from an
                                                // earlier record.
                                                codaLine.CodaMessage.CodaMessageDetail.AmountType = AmountType.Dividend;
                                                break;
                                            }

                                        case "2":
                                            {
                                                codaLine.CodaMessage.CodaMessageDetail.AmountType = AmountType.Interest;
                                                break;
                                            }
                                    }
                                }

                                if (d.Detail.Length >= 144 && decimal.TryParse(d.Detail.Substring(129, 15), out decResult))
                                {
                                    // Foreign tax with three implied decimals.
                                    codaLine.CodaMessage.CodaMessageDetail.ForeignTax = decResult / 1000m;
                                }

                                if (d.Detail.Length >= 168)
                                {
                                    // The operation name is at 144 to 167 here and replaces any
                                    // name set by "010".
                                    codaLine.CodaMessage.CodaMessageDetail.OperationName = d.Detail.Substring(144, 24).Trim();
                                }

                                if (d.Detail.Length >= 174)
                                {
                                    // The paid coupon number is six characters of text at 168 to
                                    // 173 and is not parsed.
                                    codaLine.CodaMessage.CodaMessageDetail.CouponNumberPaid = d.Detail.Substring(168, 6).Trim();
                                }

                                // This date has only six characters at 174 of codaLine.Comment:
                                // day, month, two-digit year. A blank field leaves Date unchanged.
                                if (codaLine.Comment.Length >= 180 && !string.IsNullOrEmpty(codaLine.Comment.Substring(174, 6).Trim()))
                                {
                                    short today = 0;
                                    // The last parse writes the day into today. The year is
                                    // rebuilt below from the two digits at 178 with "20" put in
                                    // front.
                                    if (Int16.TryParse(codaLine.Comment.Substring(178, 2), out today) &&
                                        Int16.TryParse(codaLine.Comment.Substring(176, 2), out today) &&
                                        Int16.TryParse(codaLine.Comment.Substring(174, 2), out today))
                                    {
                                        DateTime dateresult = DateTime.Now;
                                        // Example: "150324" gives "2024" + "03" + "15" =
                                        // "20240315", that is 15 March 2024. Years before 2000
                                        // cannot come out of this record.
                                        if (DateTime.TryParseExact(new StringBuilder().Append(string.Format("{0:0000}", Converter.ToInt16("20" + codaLine.Comment.Substring(178, 2))))
                                                .Append(string.Format("{0:00}", Converter.ToInt16(codaLine.Comment.Substring(176, 2)))).Append(string.Format("{0:00}", today)).ToString(), "yyyyMMdd",
                                            System.Globalization.CultureInfo.InvariantCulture, DateTimeStyles.None, out dateresult))
                                        {
                                            codaLine.CodaMessage.CodaMessageDetail.Date = dateresult;
                                        }
                                    }
                                }

                                // Rate at 180 to 191, the same eight implied decimals as "010".
                                // Example: "000150000000" gives 1.5.
                                if (d.Detail.Length >= 192 && decimal.TryParse(d.Detail.Substring(180, 12), out decResult))
                                {
                                    // Rate with eight implied decimals, as in "010".
                                    codaLine.CodaMessage.CodaMessageDetail.Rate = decResult / 100000000m;
                                }

                                if (d.Detail.Length >= 195)
                                {
                                    // This Currency replaces the one set by any earlier "006"
                                    // record of the same line.
                                    codaLine.CodaMessage.CodaMessageDetail.Currency = d.Detail.Substring(192, 3).Trim();
                                }

                                // Example: "000000001000000" gives 1000 for AmountNominal,
                                // replacing any value set by "010".
                                if (d.Detail.Length >= 210 && decimal.TryParse(d.Detail.Substring(195, 15), out decResult))
                                {
                                    // Nominal amount in 195-209 with three implied decimals.
                                    codaLine.CodaMessage.CodaMessageDetail.AmountNominal = decResult / 1000m;
                                }

                                break;
                            }
                    }
                }
            }
        }

        #endregion
    }
}
