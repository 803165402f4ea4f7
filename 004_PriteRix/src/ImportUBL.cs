/*
 * Imports UBL sales invoices and credit notes from XML files into the company's accounting tables
 * through Global.DB and DBTools. The two-argument ImportDocument reads the root element name and
 * hands the file to the three-argument overload. That overload deserializes the file and has the
 * private TestDocument validate it. It then writes header, line, ristourne, VAT, cash-discount and
 * Intrastat records, tries to match the header against open entries, saves the XML and PDF copies
 * and may notify Connect. Failures travel as "code#text" strings in LastErrorMessage, and failed
 * files other than code 2007 go to SendFileToVI. Global, DBTools and Tools must be set before use.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using PriteRix.Classes;
using PriteRix.UBL;

namespace PriteRix
{
    /// <summary>
    /// The class keeps no state of its own beyond LastErrorMessage. Every lookup and write goes
    /// through the injected Global, DBTools, Tools and WbksCon objects, so an instance shares the
    /// database cursor and the active alias with anything else that uses the same Global. Many
    /// helpers save the current alias, add a named query such as SEEKVAT or SEEKCSF, and remove it
    /// afterwards, so that later lookups start from a known state.
    /// </summary>
    public class ImportUBL
    {
        /// <summary>
        /// Holds the outcome of the last test or import as "NNNN#text", the code coming from
        /// ErrorMessage. ImportDocument splits it at '#', SendFileToVI prints it in the error
        /// stamp, and the public wrappers reset it to "" after a success, so a caller must read it
        /// straight after a failing call.
        /// </summary>
        private string _LastErrorMessage;

        public string LastErrorMessage
        {
            get
            {
                return this._LastErrorMessage;
            }

            set
            {
                this._LastErrorMessage = value;
            }
        }


        /// <summary>
        /// Used only at the end of the three-argument ImportDocument, and only when the company
        /// parameter ParamWAP.Use reads "YES". It must be assigned in that case.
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

        /// <summary>
        /// Writes the ACT header and line records and the analytical data. It also finds central
        /// accounts for third parties and VAT codes, and answers the duplicate-document check in
        /// TestDocument.
        /// </summary>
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


        /// <summary>
        /// Supplies the company parameters (SocParam), the database cursor (DB) and the VI output
        /// paths. Nearly every method reads it, so it must be assigned before any import or test.
        /// </summary>
        private Global global;

        public Global Global
        {
            get
            {
                return this.global;
            }

            set
            {
                this.global = value;
            }
        }

        /// <summary>
        /// Helper for parameter lists (GetItemValueInList), numeric and VCS tests, lock checks,
        /// directory creation and analytical split writes.
        /// </summary>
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
            }
        }


        /// <summary>
        /// Imports one file that is already known to be an Invoice (isCN false) or a CreditNote
        /// (isCN true). A read failure, a validation failure or a non-sales document gives a single
        /// entry with StatusOK false. Otherwise the method returns any warning entries followed by
        /// the main result, all marked StatusOK true and sharing its Accounting, FileName and
        /// OutputFile. Warnings do not stop the import, and records already written stay in the
        /// tables.
        /// </summary>
        public List<ImportResult> ImportDocument(string pathDocument, string JournalCode, bool isCN)
        {
            Logger.Log myLog = new Logger.Log();
            Logger.Log myNewLog;

            ImportResult resultat = new ImportResult();

            List<ImportResult> tabResults = new List<ImportResult>();
            tabResults.Clear();
            // Keeps only the part after the last backslash. With no backslash, LastIndexOf gives
            // -1, the start index becomes 0 and the whole path is kept, so "inv.xml" stays
            // "inv.xml".
            resultat.FileName = pathDocument.Substring(pathDocument.LastIndexOf("\\") + 1);
            resultat.StatusOK = false;

            myLog.InitLog("Import document", System.Reflection.MethodBase.GetCurrentMethod().Name, this.Global.SocParam.SocShortName,
                                this.Global.SocParam.ShortLabel(), this.Global.SocParam.CurrentBookyearNum.ToString());
            myLog.AddValue("file_name", pathDocument.Substring(pathDocument.LastIndexOf("\\") + 1));

            // The serializer type must match the root element. A CreditNote file read with isCN
            // false makes Deserialize throw, which ends as error 1003 below.
            System.Xml.Serialization.XmlSerializer serializer;
            if (isCN == false)
            {
                serializer = new System.Xml.Serialization.XmlSerializer(typeof(Invoice));
            }
            else
            {
                serializer = new System.Xml.Serialization.XmlSerializer(typeof(CreditNote));
            }

            // The stream is opened before the try, so only deserialization errors are turned into
            // 1003. The public two-argument ImportDocument checks that the file exists before it
            // calls this overload.
            FileStream fs = new FileStream(pathDocument, FileMode.Open);
            // Setting XmlResolver to null keeps the reader from fetching external resources that
            // the document refers to.
            XmlReader reader = new XmlTextReader(fs) { XmlResolver = null };

            Invoice I;
            CreditNote CN;
            DocumentUbl myDocument;
            try
            {
                if (isCN == false)
                {
                    I = (Invoice)serializer.Deserialize(reader);
                    // DocumentUbl wraps both document kinds, so the rest of the method reads one
                    // shape. From here on, isCN is the only trace of which kind was read.
                    myDocument = new DocumentUbl(I);
                }
                else
                {
                    CN = (CreditNote)serializer.Deserialize(reader);
                    myDocument = new DocumentUbl(CN);
                }
            }
            catch (Exception excep)
            {
                // ErrorMessage(1003) returns "1003#Bad file structure". Substring(4) below drops
                // the four-digit code and keeps everything from the '#' on, for example "#Bad file
                // structure : <exception text>".
                this.LastErrorMessage = this.ErrorMessage(1003) + " : " + excep.Message;
                myLog.AddValue("message", string.Format("Error while import document {0}, {1}", pathDocument.Substring(pathDocument.LastIndexOf("\\") + 1), this.LastErrorMessage.Substring(4)));
                Logger.Error<ImportUBL>(myLog.AddValue("error_code", "1003")
                         .AddValue("error_message", this.LastErrorMessage.Substring(4)));
                resultat.ErrorCode = "1003";
                resultat.ErrorMessage = this.LastErrorMessage.Substring(4);
                resultat.StatusOK = false;
                resultat.ErrorType = ErrorType.Error;
                tabResults.Add(resultat);
                return tabResults;
            }
            finally
            {
                // The finally block runs on both the success path and the catch path. It releases
                // the file before SaveInvoiceFiles later copies it.
                reader.Close();
                fs.Close();
            }

            // TestDocument repeats every lookup this method depends on (book year, period, party,
            // journal, central account, VAT codes) and rejects the document with a code in
            // LastErrorMessage. No accounting entry has been written before this point, although
            // FindReferenceParty inside TestDocument can already create a missing customer in CSF.
            if (this.TestDocument(myDocument, JournalCode, isCN) == false)
            {
                string BAErrorCode = "";
                string BAErrorMessag = "";
                string OdooAccJou = "";
                string OdooAccDocNr = "";
                string OdooAccBY = "";
                string OdooAccPer = "";

                // A failing TestDocument normally leaves a message. This fallback keeps the
                // parsing below from working on an empty or blank string.
                if (string.IsNullOrWhiteSpace(this.LastErrorMessage))
                {
                    this.LastErrorMessage = "9999#Testing document failed";
                }


                // IndexOf > 0 requires a code before the first '#'. Most messages split into two
                // parts. The duplicate message from TestDocument splits into six, "2007#Document
                // already exists#J#D#B#X", and parts 2 to 5 are copied into Accounting's Journal,
                // DocNr, Bookyear and Period below. The caller can therefore see where the
                // existing document sits.
                if (this.LastErrorMessage.IndexOf("#") > 0)
                {
                    string[] myErrorMsgArray = this.LastErrorMessage.Split('#');
                    BAErrorCode = myErrorMsgArray[0];
                    BAErrorMessag = myErrorMsgArray[1];
                    if (myErrorMsgArray.Count() == 6)
                    {
                        OdooAccJou = myErrorMsgArray[2];
                        OdooAccDocNr = myErrorMsgArray[3];
                        OdooAccBY = myErrorMsgArray[4];
                        OdooAccPer = myErrorMsgArray[5];
                    }
                }
                else
                {
                    // Without a leading code, the whole message becomes the error text under the
                    // generic code 9999.
                    BAErrorCode = "9999";
                    BAErrorMessag = this.LastErrorMessage;
                }

                myLog.AddValue("message", string.Format("Error while testing document {0}", pathDocument.Substring(pathDocument.LastIndexOf("\\") + 1)));
                Logger.Error<ImportUBL>(myLog.AddValue("error_code", BAErrorCode)
                         .AddValue("error_message", BAErrorMessag));
                resultat.ErrorCode = BAErrorCode;
                resultat.ErrorMessage = BAErrorMessag;
                resultat.StatusOK = false;
                resultat.ErrorType = ErrorType.Error;
                // ImportResult is a reference type: its list entries are changed in place through
                // the indexer elsewhere in this method. Filling Accounting after the Add therefore
                // still shows in the returned entry.
                tabResults.Add(resultat);
                // Only non-empty parts overwrite Accounting, so a two-part message leaves those
                // fields at their defaults.
                if(string.IsNullOrEmpty(OdooAccJou) == false)
                {
                    resultat.Accounting.Journal = OdooAccJou;
                }
                if( string.IsNullOrEmpty(OdooAccDocNr) == false)
                {
                    resultat.Accounting.DocNr = OdooAccDocNr;
                }
                if( string.IsNullOrEmpty(OdooAccBY) == false)
                {
                    resultat.Accounting.Bookyear = OdooAccBY;
                }
                if( string.IsNullOrEmpty(OdooAccPer) == false)
                {
                    resultat.Accounting.Period = OdooAccPer;
                }


                return tabResults;
            }

            decimal totalHT;
            decimal totalTTC;

            decimal TotIntrastatAmount;
            bool hasIntrastatLine;

            string bookyear;
            string period;
            bool isSales;
            string thirdPartyEPC;
            string journal;
            string docnum;
            string accountgl;
            string account;
            string centralThirdPary;
            string intFileName;
            string typeOfJournal;
            List<TVAArray> tabVatArray = new List<TVAArray>();
            string allocVatID;
            string allocVat;
            int vcsLineIndex;
            decimal MatchTotalAmount;
            bool UBLAccountingExist;

            string I_ItemCode;
            string I_CountryOrigin;
            string I_TransCode;
            string I_Weight;
            string I_UnitCounted;
            string I_QuantityUnit;
            string I_RegioOfOrigine;

            string ccnCode; //Taric-controle numbert

            TotIntrastatAmount = 0; // Intrastat
            hasIntrastatLine = false;

            // TestDocument has already rejected the document when either the book year or the
            // period for this IssueDate comes back empty.
            bookyear = this.Global.SocParam.FindBookYearFromDate(myDocument.IssueDate);

            period = this.Global.SocParam.FindPeriodFromDate(myDocument.IssueDate, bookyear);

            // TestDocument already rejects purchase documents with 2016. This second check answers
            // with code 1004 instead, still before any record is written.
            isSales = this.CheckIfSalesInvoice(myDocument.AccountingSupplierParty.Party, myDocument.AccountingCustomerParty.Party);
            if (isSales == false)
            {
                myLog.AddValue("message", "Only Importation of sales invoices / sales credit note are allowes");
                Logger.Error<ImportUBL>(myLog.AddValue("error_code", "1004")
                         .AddValue("error_message", "Only Sales allowed"));
                resultat.ErrorCode = "1004";
                resultat.ErrorMessage = "Only Saled allowed";
                resultat.StatusOK = false;
                resultat.ErrorType = ErrorType.Error;
                tabResults.Add(resultat);
                return tabResults;
            }

            if (isSales == true)
            {
                // For a sales document the customer is the third party. FindReferenceParty returns
                // its CSF number, finding it by VAT number or name, or creating it. thirdPartyEPC
                // "1" is the same type digit that prefixes customer keys in the CSF lookups.
                centralThirdPary = this.FindReferenceParty(isSales, bookyear, myDocument.AccountingCustomerParty.Party);
                thirdPartyEPC = "1";
            }
            else
            {
                centralThirdPary = this.FindReferenceParty(isSales, bookyear, myDocument.AccountingSupplierParty.Party);
                thirdPartyEPC = "2";
            }

            // These calls repeat lookups that TestDocument has already validated, so journal and
            // intFileName are non-empty here. The totals are read as the positive amounts written
            // in the UBL file and get their signs below.
            journal = this.FindJournal(isSales, JournalCode, isCN);
            docnum = myDocument.ID.Text;
            accountgl = this.FindAccountGL(isSales, centralThirdPary, isCN);
            intFileName = this.FindCentralThirdParty(centralThirdPary, bookyear, isSales);
            totalHT = Converter.GetDecimal(myDocument.LegalMonetaryTotal.TaxExclusiveAmount.Text);
            totalTTC = Converter.GetDecimal(myDocument.LegalMonetaryTotal.TaxInclusiveAmount.Text);

            // A document-level TaxSubtotal whose exemption reason is "CASH DISCOUNT" carries the
            // discount. Its share of the net total becomes cashPercent, and the net total is
            // reduced. With TaxExclusiveAmount 1000 and a discount of 20, cashPercent is 2 and
            // totalHT becomes 980. A zero net total with a positive discount throws
            // DivideByZeroException.
            decimal globalCashDiscount = this.FindGlobalCashDiscount(myDocument.TaxTotal);
            decimal cashPercent = 0;
            if (globalCashDiscount > 0)
            {
                cashPercent = (globalCashDiscount / totalHT) * 100;
                totalHT -= globalCashDiscount;
            }

            decimal totalRistourne;
            decimal ristournePercent;

            // The allowance is measured against net plus allowance, so a net of 900 with an
            // allowance of 100 gives 100 / 1000 * 100 = 10. The net used here is the one already
            // reduced by the cash discount above.
            if (myDocument.LegalMonetaryTotal.AllowanceTotalAmount != null)
            {
                totalRistourne = Converter.GetDecimal(myDocument.LegalMonetaryTotal.AllowanceTotalAmount.Text);
                ristournePercent = (totalRistourne / (totalHT + totalRistourne)) * 100;
            }
            else
            {
                totalRistourne = 0;
                ristournePercent = 0;
            }

            // For a sales document FindTypeOfJnl returns "2" or "3", whichever DBK key exists for
            // the journal, and falls back to "2". The digit feeds signOfDbkType below and is
            // stored on every record.
            typeOfJournal = this.FindTypeOfJnl(isSales, journal);

            // A sales credit note flips every header total first, so its amounts start with the
            // opposite sign of an invoice's.
            if (isSales & isCN)
            {
                totalHT *= -1;
                totalTTC *= -1;
                totalRistourne *= -1;
                globalCashDiscount *= -1;
            }

            // For purchase documents only one total is flipped: the net for credit notes and the
            // gross for invoices.
            if (!isSales & isCN)
            {
                totalHT *= -1;
            }

            if (!isSales && !isCN)
            {
                totalTTC *= -1;
            }

            // signOfDbkType is -1 when the journal type does not fit the document kind: "2" fits a
            // sales invoice, "3" a sales credit note, "1" a purchase credit note and "0" a
            // purchase invoice. A sales credit note booked in a type "2" journal has its net of
            // 100 turned into -100 above and back into 100 here.
            decimal signOfDbkType = 1;
            if ((isSales & isCN & typeOfJournal != "3") ||
                (isSales & !isCN & typeOfJournal != "2") ||
                (!isSales & isCN & typeOfJournal != "1") ||
                (!isSales & !isCN & typeOfJournal != "0"))
            {
                signOfDbkType = -1;
            }

            // The same factor is applied again to every line, VAT and discount amount below, so
            // all records of one document share one orientation.
            totalHT *= signOfDbkType;
            totalTTC *= signOfDbkType;
            totalRistourne *= signOfDbkType;
            globalCashDiscount *= signOfDbkType;

            // Taken after all sign changes. TryToMatch looks for an open entry whose AMOUNTEUR is
            // exactly the negative of this gross total.
            MatchTotalAmount = totalTTC;

            // IssueDate is written with dashes, so they are replaced by '/' to fit the separator
            // and format passed to Converter.GetDateTimeWithFormat.
            DateTime? entryDate = Converter.GetDateTimeWithFormat(myDocument.IssueDate.ToString().Replace("-", "/"), "yyyy/mm/dd", '/', false);

            DateTime? dueDate;

            // Without PaymentMeans or a due date, the due date falls back to the issue date.
            if (myDocument.PaymentMeans != null && !string.IsNullOrWhiteSpace(myDocument.PaymentMeans.PaymentDueDate))
            {
                dueDate = Converter.GetDateTimeWithFormat(myDocument.PaymentMeans.PaymentDueDate.ToString().Replace("-", "/"), "yyyy/mm/dd", '/', false);
            }
            else
            {
                dueDate = entryDate;
            }

            myNewLog = new Logger.Log(myLog);
            myLog.AddValue("error_code", "")
                      .AddValue("error_message", "");
            myNewLog.AddValue("action", "Add header record in accounting");
            // The header record uses the third-party document type thirdPartyEPC and order "001",
            // posted on the central account intFileName. It carries the gross total, the net total
            // and their difference. For a sales invoice of 100 net and 21 VAT these are 121, 100
            // and 21.
            this.DBTools.AddRecordACT(thirdPartyEPC, journal, typeOfJournal, myDocument.ID.Text, "001", "", intFileName, centralThirdPary, bookyear, period,
                                      entryDate, entryDate, dueDate, myDocument.DocumentUblReference.ID.Text, myDocument.PaymentMeans != null ? myDocument.PaymentMeans.PaymentID : "",
                                      0, totalTTC, totalHT, "", 0, "", 0, totalTTC - totalHT, "", 0, "", null, false, false, ref myNewLog);
            Logger.Debug<ImportUBL>(myNewLog.AddValue("error_code", "").AddValue("error_message", ""));

            // Accounting is filled only once the header exists. Every earlier return leaves it at
            // its defaults, except the duplicate case, which copies the existing document's keys.
            resultat.Accounting.Bookyear = bookyear;
            resultat.Accounting.Journal = journal;
            resultat.Accounting.Period = period;
            resultat.Accounting.DocNr = myDocument.ID.Text;

            myNewLog = new Logger.Log(myLog);
            myNewLog.AddValue("action", "Add analytical data of the header");
            // An analytical write failure adds a separate warning entry with code 2023 and the
            // import goes on. The header record stays in ACT.
            if (this.DBTools.WriteAnalytical("001", typeOfJournal, journal, myDocument.ID.Text, intFileName, totalTTC, bookyear, period, myDocument.DocumentUblReference.ID.Text, ref myNewLog) == false)
            {
                tabResults.Add(new ImportResult());
                tabResults[tabResults.Count - 1].ErrorType = ErrorType.Warning;
                tabResults[tabResults.Count - 1].ErrorCode = "2023";
                tabResults[tabResults.Count - 1].ErrorMessage = "Error when writing analytical data";
            }
            Logger.Debug<ImportUBL>(myNewLog.AddValue("error_code", "").AddValue("error_message", ""));

            // Record number of the current ACT record, read right after the header is written.
            // TryToMatch later receives it as matchto and marks that record together with the open
            // entry it finds.
            vcsLineIndex = this.Global.DB.RecNo("ACT");

            // Line orders start after the header's "001". lineOrdCount is raised before each use,
            // so the first UBL line gets "002" and the third gets "004". The ristourne record
            // continues the same count.
            int lineOrdCount = 1;
            // The Intrastat fields start empty and change only when a line carries a non-empty
            // property. The header values (country, transaction, ccnCode, region) are never reset
            // inside the loop, so the Intrastat header written after it uses the last values seen
            // on any line.
            I_CountryOrigin = "";
            I_RegioOfOrigine = "";
            I_ItemCode = "";
            ccnCode = "";
            I_TransCode = "";
            I_QuantityUnit = "";
            I_UnitCounted = "";
            I_Weight = "";


            // Each UBL line produces one ACT line record, its analytical data, an optional
            // Intrastat detail record and a contribution to tabVatArray. The VAT records
            // themselves are written only after the loop, one per VAT code.
            foreach (DocumentUblLine myLine in myDocument.DocumentUblLine)
            {
                UBLAccountingExist = false;
                lineOrdCount++;
                // allocVatID is the order number padded to three digits, so 2 becomes "002". The
                // same value is the ACT line order and the analytical key, which keeps each line
                // paired with its analytical data.
                allocVatID = lineOrdCount.ToString();
                allocVatID = allocVatID.Trim().PadLeft(3, '0');
                // The line net is LineExtensionAmount, and totalTTC first holds only the line's
                // tax; after the sign steps the net is added to it. A sales invoice line of 100
                // net and 21 tax ends with totalHT 100 and totalTTC 121. A sales credit note line
                // in a type "3" journal ends with -100 and -121.
                totalHT = Converter.GetDecimal(myLine.LineExtensionAmount.Text);
                totalTTC = Converter.GetDecimal(myLine.TaxTotal.TaxAmount.Text);

                // Sales credit notes and purchase invoices flip both line amounts before the
                // journal-type factor is applied.
                if (isSales == false && isCN == false || isSales && isCN)
                {
                    totalHT *= -1;
                    totalTTC *= -1;
                }
                totalHT *= signOfDbkType;
                totalTTC *= signOfDbkType;
                totalTTC += totalHT;

                // The loop keeps the last TaxSubtotal of the line. With none, an empty TaxSubtotal
                // is used, and the guards below give it an empty category, ID and name so that the
                // following test cannot hit a null.
                TaxTotal myTaxTotal = myLine.TaxTotal;
                TaxSubtotal myTaxSubTotal = new TaxSubtotal();
                foreach (TaxSubtotal tstTS in myTaxTotal.TaxSubtotal)
                {
                    myTaxSubTotal = tstTS;
                }

                string internalVATCode = "";
                if (myTaxSubTotal.TaxCategory == null)
                {
                    myTaxSubTotal.TaxCategory = new TaxCategory();
                }

                if (myTaxSubTotal.TaxCategory.ID == null)
                {
                    myTaxSubTotal.TaxCategory.ID = new UBL.ID();
                }

                if (string.IsNullOrEmpty(myTaxSubTotal.TaxCategory.ID.Text))
                {
                    myTaxSubTotal.TaxCategory.ID.Text = "";
                }

                if (string.IsNullOrEmpty(myTaxSubTotal.TaxCategory.Name))
                {
                    myTaxSubTotal.TaxCategory.Name = "";
                }

                // With neither a category ID nor a name, the line keeps an empty VAT code. Its ACT
                // line is written without one, and its amounts are grouped under "" in
                // tabVatArray.
                if (myTaxSubTotal.TaxCategory.ID.Text.Trim() != "" || myTaxSubTotal.TaxCategory.Name.Trim() != "")
                {
                    // Each party's EndpointID scheme gives its country code. Numeric schemes are
                    // mapped, and a missing endpoint or scheme gives an empty code.
                    internalVATCode = this.FindInternalCodeFromPeppol(myTaxSubTotal.TaxCategory, isSales,
                                this.FindCountryFromEndpoint(myDocument.AccountingCustomerParty.Party),
                                this.FindCountryFromEndpoint(myDocument.AccountingSupplierParty.Party));

                    // When the UBL category maps to nothing, FindThirdPartyVATCode supplies a code
                    // instead: the third party's own VAT code from CSF, or the configured default.
                    if (string.IsNullOrWhiteSpace(internalVATCode))
                    {
                        internalVATCode = this.FindThirdPartyVATCode(isSales, centralThirdPary);
                    }

                    //---------------------------------------------------------------------------------
                    // Intrastat :
                    //
                    if (this.IsIntrastatVATCode(internalVATCode))
                    {
                        TotIntrastatAmount += totalTTC;
                        // Intrastat values come from AdditionalItemProperty entries named
                        // IntrastatEX.... Only the item values (goods code, weight, units, value)
                        // are cleared per line, so a line without them cannot reuse the previous
                        // line's figures.
                        if (myLine.Item.AdditionalItemProperty != null)
                        {
                            I_ItemCode = "";
                            I_Weight = "";
                            I_UnitCounted = "";
                            I_QuantityUnit = "";

                            // Entries with a blank name or value are ignored, and an unknown name
                            // matches no case. When a name occurs twice on one line, the later
                            // value wins.
                            foreach (AdditionalItemProperty myProperty in myLine.Item.AdditionalItemProperty)
                            {
                                if (!string.IsNullOrWhiteSpace(myProperty.Name.ToString()) &&
                                    !string.IsNullOrWhiteSpace(myProperty.Value.ToString()))
                                {
                                    switch (myProperty.Name.ToString())
                                    {
                                        case "IntrastatEXTRF":
                                            ccnCode = myProperty.Value.ToString();
                                            break;
                                        case "IntrastatEXCNT":
                                            I_CountryOrigin = myProperty.Value.ToString();
                                            break;
                                        case "IntrastatEXTTA":
                                            I_TransCode = myProperty.Value.ToString();
                                            break;
                                        case "IntrastatEXREG":
                                            I_RegioOfOrigine = myProperty.Value.ToString();
                                            break;
                                        case "IntrastatEXTGO":
                                            I_ItemCode = myProperty.Value.ToString();
                                            break;
                                        case "IntrastatEXWEIGHT":
                                            I_Weight = myProperty.Value.ToString();
                                            break;
                                        case "IntrastatEXUNITS":
                                            I_UnitCounted = myProperty.Value.ToString();
                                            break;
                                        case "IntrastatEXTXVAL":
                                            I_QuantityUnit = myProperty.Value.ToString();
                                            break;
                                    }
                                }
                            }

                            // A detail record is written only when IntrastatEXTXVAL holds a
                            // non-zero number. That value goes into ImputIntrastatDetail's amount
                            // position, while IntrastatEXUNITS fills the quantity and
                            // IntrastatEXTGO the statistical code. hasIntrastatLine is set before
                            // the write, so the header follows after the loop even when this
                            // detail write fails.
                            if (!string.IsNullOrWhiteSpace(I_QuantityUnit) &&
                                Converter.StringToDecimal(I_QuantityUnit) != 0)
                            {
                                hasIntrastatLine = true;
                                myNewLog = new Logger.Log(myLog);
                                myNewLog.AddValue("action", "Imput Intrastat data of the detail");
                                if (!this.ImputIntrastatDetail(journal, myDocument.ID.Text, I_ItemCode, I_Weight, I_UnitCounted,
                                    I_QuantityUnit, 0, bookyear, "", ref myNewLog))
                                {
                                    resultat.ErrorType = ErrorType.Warning;
                                    resultat.ErrorCode = "2024";
                                    resultat.ErrorMessage = "Error when imput Intrastat data";
                                    tabResults.Add(resultat);
                                    resultat.ErrorType = ErrorType.None;
                                    resultat.ErrorCode = "";
                                    resultat.ErrorMessage = "";
                                }

                                Logger.Debug<ImportUBL>(myNewLog.AddValue("error_code", "").AddValue("error_message", ""));
                            }
                        }
                    }
                }

                decimal AlloanceChargePer = 0;

                if (myLine.AllowanceCharge != null)
                {
                    decimal tmpAlloanceChargeAmount = Converter.GetDecimal(myLine.AllowanceCharge.Amount.Text);
                    AlloanceChargePer = (tmpAlloanceChargeAmount /
                        (Converter.GetDecimal(myLine.LineExtensionAmount.Text)
                        + tmpAlloanceChargeAmount)) * 100;
                }

                // The line account defaults to accountgl from FindAccountGL. A GeneralAccount
                // property, compared without regard to case, replaces it, and the last one on the
                // line wins. Any property whose name starts with "CostAccount" (a case-sensitive
                // test) switches the analytical data to WriteUBLAnalytical.
                account = accountgl;

                if (myLine.Item.AdditionalItemProperty != null)
                {
                    // Analytical imputation
                    foreach (AdditionalItemProperty myProperty in myLine.Item.AdditionalItemProperty)
                    {
                        if (string.Compare(myProperty.Name.ToString(), "GeneralAccount", true) == 0)
                        {
                            account = myProperty.Value.ToString();
                        }
                        if (myProperty.Name.ToString().StartsWith("CostAccount"))
                        {
                            UBLAccountingExist = true;
                        }
                    }
                }

                myNewLog = new Logger.Log(myLog);
                myNewLog.AddValue("action", "Imput accounting line entries");
                // Line record: document type "3", order allocVatID, the line account, the item
                // description and note as texts, the negated net and the resolved VAT code. A
                // sales invoice line of 100 net is written as -100. Together with the -21 VAT
                // record written later, it offsets the +121 header.
                this.DBTools.AddRecordACT("3", journal, typeOfJournal, myDocument.ID.Text, allocVatID, "", account, centralThirdPary, bookyear, period,
                                            entryDate, entryDate, dueDate, myLine.Item.Description, myLine.Note, 0, -totalHT, 0, "", 0, "", 0, 0, internalVATCode, 0, "", null, false, false, ref myNewLog);
                Logger.Debug<ImportUBL>(myNewLog.AddValue("error_code", "").AddValue("error_message", ""));

                // Analytical data is written with the unscaled line net. The ristourne and
                // cash-discount percentages below shrink totalHT only afterwards, and only for the
                // VAT base.
                if (UBLAccountingExist == false)
                {
                    myNewLog = new Logger.Log(myLog);
                    myNewLog.AddValue("action", "Imput analytical line data");
                    if (this.DBTools.WriteAnalytical(allocVatID, typeOfJournal, journal, myDocument.ID.Text, account, -totalHT, bookyear, period, myLine.Item.Description, ref myNewLog) == false)
                    {
                        tabResults.Add(new ImportResult());
                        tabResults[tabResults.Count - 1].ErrorCode = "2023";
                        tabResults[tabResults.Count - 1].ErrorMessage = "Error when imput analytical data";
                        tabResults[tabResults.Count - 1].ErrorType = ErrorType.Warning;
                    }
                    Logger.Debug<ImportUBL>(myNewLog.AddValue("error_code", "").AddValue("error_message", ""));
                }
                else
                {
                    myNewLog = new Logger.Log(myLog);
                    myNewLog.AddValue("action", "Imput analytical line data from UBL");
                    if( WriteUBLAnalytical(allocVatID, typeOfJournal, journal, myDocument.ID.Text, account, -totalHT, bookyear, period, myLine, ref myNewLog) == false)
                    {
                        tabResults.Add(new ImportResult());
                        tabResults[tabResults.Count - 1].ErrorCode = "2023";
                        tabResults[tabResults.Count - 1].ErrorMessage = "Error when imput analytical data";
                        tabResults[tabResults.Count - 1].ErrorType = ErrorType.Warning;
                    }
                    Logger.Debug<ImportUBL>(myNewLog);

                }

                // Ristourne and cash discount are spread over the lines proportionally, and only
                // for the VAT totals. With a 10 % ristourne and a 2 % cash discount, a net of 100
                // becomes 90 and then 88.2.
                if (ristournePercent != 0)
                {
                    totalTTC = (totalTTC / 100) * (100 - ristournePercent);
                    totalHT = (totalHT / 100) * (100 - ristournePercent);
                }

                if (cashPercent != 0)
                {
                    totalTTC = (totalTTC / 100) * (100 - cashPercent);
                    totalHT = (totalHT / 100) * (100 - cashPercent);
                }

                // Rounding to two decimals happens only when a percentage was applied. Lines of
                // 1000 net and 210 tax with a 10 % ristourne give 900 and 1089, so the VAT base is
                // 900 and the VAT is 189.
                if (ristournePercent != 0 || cashPercent != 0)
                {
                    totalHT = Math.Round(totalHT, 2);
                    totalTTC = Math.Round(totalTTC, 2);
                }

                // In a journal whose type fits the document, AddVatData receives positive amounts
                // for both kinds. Sales invoices pass theirs as they are, and sales credit notes
                // pass their negated amounts. The VAT record's sign is restored later through
                // signOfVAT.
                if ((isSales && isCN == false) || (isSales == false && isCN))
                {
                    this.AddVatData(ref tabVatArray, internalVATCode, totalTTC, totalHT);
                }
                else
                {
                    this.AddVatData(ref tabVatArray, internalVATCode, totalTTC * -1, totalHT * -1);
                }
            }

            //Imput accounting for ristourne
            if (ristournePercent != 0)
            {
                // The ristourne gets its own line record on the CPTRIST account, with the next
                // order number. TestDocument has already rejected the document with 2019 when a
                // ristourne is present and that parameter is empty.
                string ristouneAccount = FindRistourneAccountGL(isSales);
                lineOrdCount += 1;
                allocVatID = lineOrdCount.ToString();
                allocVatID = allocVatID.Trim().PadLeft(3, '0');
                myNewLog = new Logger.Log(myLog);
                myNewLog.AddValue("action", "Add accounting for global ristourne");
                // For a sales invoice totalRistourne stays positive while the lines are written
                // negated. A header of 1089, lines of -1000, a ristourne of +100 and VAT of -189
                // therefore sum to zero.
                this.DBTools.AddRecordACT("3", journal, typeOfJournal, myDocument.ID.Text, allocVatID, "", ristouneAccount, centralThirdPary, bookyear,
                          period, entryDate, entryDate, dueDate, "", "", 0, totalRistourne, 0, "", 0, "", 0, 0, "", 0, "", null, false, false, ref myNewLog);
                Logger.Debug<ImportUBL>(myNewLog);

                myNewLog = new Logger.Log(myLog);
                myNewLog.AddValue("action", "Add analytical data for global ristourne");
                if (this.DBTools.WriteAnalytical(allocVatID, typeOfJournal, journal, myDocument.ID.Text, ristouneAccount, totalRistourne, bookyear, period, "", ref myNewLog) == false)
                {
                    tabResults.Add(new ImportResult());
                    tabResults[tabResults.Count - 1].ErrorMessage = "Error when imput analytical data";
                    tabResults[tabResults.Count - 1].ErrorCode = "2023";
                    tabResults[tabResults.Count - 1].ErrorType = ErrorType.Warning;
                }
                Logger.Debug<ImportUBL>(myNewLog);
            }

            //Imput accounting for VAT
            //----------------------------------------------------
            foreach (TVAArray tmpArray in tabVatArray)
            {
                // Each distinct VAT code is looked up in CODEVAT, and a code without a CODEVAT
                // record gets no VAT record at all. FindCentralVat supplies the VAT account for
                // the journal type and book year.
                this.Global.DB.AddQuery("CODEVAT", "SEEKVAT", "CODE", "", 0, tmpArray.TVACODE, tmpArray.TVACODE, "");
                this.Global.DB.ActivateQuery("SEEKVAT");
                this.Global.DB.MoveTop();
                if (this.Global.DB.SelectionReccount() > 0)
                {
                    allocVat = this.DBTools.FindCentralVat(tmpArray.TVACODE, typeOfJournal, bookyear);
                    // The rate is compared as text. Only a RATE field that reads exactly "0" takes
                    // this branch, which writes document type "4" with the plainly negated VAT
                    // amount and no analytical data.
                    if (this.Global.DB.GetStringValue("CODEVAT->RATE") == "0")
                    {
                        //Write Datas for VATs with 0%
                        myNewLog = new Logger.Log(myLog);
                        myNewLog.AddValue("action", "Add VAT record in accounting for VAT Rate = 0");
                        this.DBTools.AddRecordACT("4", journal, typeOfJournal, myDocument.ID.Text, "VAT", "FIXED", allocVat, centralThirdPary, bookyear,
                                               period, entryDate, entryDate, dueDate, "", "", 0, -tmpArray.VatAmount, tmpArray.BaseAmount, tmpArray.TVACODE, 0, "", 0, 0, "", 0, "", null, false, false, ref myNewLog);
                        Logger.Debug<ImportUBL>(myNewLog);
                    }
                    else
                    {
                        //Write Datas for others VATs
                        myNewLog = new Logger.Log(myLog);
                        myNewLog.AddValue("action", "Add VAT record in accounting");
                        decimal signOfVAT = 1;
                        // signOfVAT undoes the negation that AddVatData received for sales credit
                        // notes. Their entry holds 21 VAT, and -21 * 1 * -1 = 21 offsets the
                        // credit note's -121 header and +100 line.
                        if ((isSales && isCN) || (!isSales && !isCN)) signOfVAT = -1;
                        this.DBTools.AddRecordACT("3", journal, typeOfJournal, myDocument.ID.Text, "VAT", "FIXED", allocVat, centralThirdPary, bookyear,
                                               period, entryDate, entryDate, dueDate, "", "", 0, -tmpArray.VatAmount * signOfDbkType * signOfVAT, tmpArray.BaseAmount * signOfDbkType, tmpArray.TVACODE, 0, "", 0, 0, "", 0, "", null, false, false, ref myNewLog);
                        Logger.Debug<ImportUBL>(myNewLog);

                        myNewLog = new Logger.Log(myLog);
                        myNewLog.AddValue("action", "Write Analytical part of VAT record");
                        // The analytical part of the VAT record uses the same signed amount on the
                        // VAT account, under order "VAT".
                        if (this.DBTools.WriteAnalytical("VAT", typeOfJournal, journal, myDocument.ID.Text, allocVat, -tmpArray.VatAmount * signOfDbkType * signOfVAT, bookyear, period, "", ref myNewLog) == false)
                        {
                            tabResults.Add(new ImportResult());
                            tabResults[tabResults.Count - 1].ErrorCode = "2023";
                            tabResults[tabResults.Count - 1].ErrorMessage = "Error when imput analytical data";
                            tabResults[tabResults.Count - 1].ErrorType = ErrorType.Warning;
                        }
                        Logger.Debug<ImportUBL>(myNewLog);
                    }
                }
            }

            //----------------------------------------------------
            if (cashPercent != 0)
            {
                myNewLog = new Logger.Log(myLog);
                myNewLog.AddValue("action", "Write accounting data for Global Discount");
                this.DBTools.AddRecordACT("4", journal, typeOfJournal, myDocument.ID.Text, "ESC", "", "", "", bookyear, period, entryDate, entryDate, dueDate,
                                          "", "", 0, 0, globalCashDiscount, "244200",
                                          0, "", 0, 0, "", 0, "", null, false, false, ref myNewLog);
                Logger.Debug<ImportUBL>(myNewLog);
            }

            // One Intrastat header per document, written when at least one detail write was
            // attempted. It uses the header values from the last lines that carried them, and no
            // customer ID or delivery term is passed.
            if (hasIntrastatLine)
            {
                myNewLog = new Logger.Log(myLog);
                myNewLog.AddValue("action", "Write Intrastat header data");
                if (!this.ImputIntrastatHeader(journal, myDocument.ID.Text, myDocument.DocumentUblReference.ID.Text, "",
                                          I_CountryOrigin, I_TransCode, ccnCode, "", I_RegioOfOrigine, bookyear, ref myNewLog))
                {
                    tabResults.Add(new ImportResult());
                    tabResults[tabResults.Count - 1].ErrorMessage = "Error when imput Intrastat data";
                    tabResults[tabResults.Count - 1].ErrorCode = "2024";
                    tabResults[tabResults.Count - 1].ErrorType = ErrorType.Warning;
                }
                Logger.Debug<ImportUBL>(myNewLog);
            }

            // Matching runs after all records exist and uses the gross total. It does nothing when
            // no open entry qualifies.
            myNewLog = new Logger.Log(myLog);
            myNewLog.AddValue("action", "Try to make matching");
            TryToMatch(thirdPartyEPC, centralThirdPary, myDocument.DocumentUblReference.ID.Text,
                myDocument.PaymentMeans != null ? myDocument.PaymentMeans.PaymentID : "", myDocument.ID.Text, MatchTotalAmount, "", vcsLineIndex, ref myNewLog);
            Logger.Debug<ImportUBL>(myNewLog);

            // Flushes and unlocks the tables after the last write. SaveInvoiceFiles then reads
            // this document's ACT and ANT records back to build the VI stamp.
            this.Global.DB.FlushAndUnlock();

            myNewLog = new Logger.Log(myLog);
            myNewLog.AddValue("action", "Save invoice file");
            // The embedded attachment's base64 text becomes the PDF; it is null when any part of
            // that path is absent. entryDate is round-tripped through its string form so it can be
            // printed as dd/MM/yyyy. An empty OutputFile means that SaveInvoiceFiles hit an
            // exception.
            resultat.OutputFile = SaveInvoiceFiles(pathDocument,  this.Tools.YearVal(bookyear), journal, period, myDocument.ID.Text,
                (myDocument.AdditionalDocumentReference != null && myDocument.AdditionalDocumentReference.Attachment != null &&
                 myDocument.AdditionalDocumentReference.Attachment.EmbeddedDocumentBinaryObject != null
                    ? myDocument.AdditionalDocumentReference.Attachment.EmbeddedDocumentBinaryObject.Text : null), centralThirdPary,
                System.DateTime.Parse(entryDate.ToString()).ToString("dd/MM/yyyy"), ref myNewLog);
            Logger.Debug<ImportUBL>(myNewLog);

            string myResult = "";
            // Connect is informed only when the parameter, trimmed and upper-cased, reads "YES". A
            // non-zero return or any text in myResult adds warning 2017, but the accounting
            // records stay and the import still counts as done.
            if( this.Global.SocParam.GetParamValue("ParamWAP.Use").Trim().ToUpper() == "YES")
            {
                myNewLog = new Logger.Log(myLog);
                myNewLog.AddValue("action", "Send information to Connect");
                // The document is identified to Connect by journal, journal type, number, book
                // year and period.
                int rValue = WbksCon.UpdateFileCOT(ref myResult, journal, typeOfJournal, myDocument.ID.Text, bookyear, period, "", false, false, "", "", "", 5, ref myNewLog, false);
                if (rValue != 0 || !string.IsNullOrWhiteSpace(myResult))
                {
                    this.LastErrorMessage = this.ErrorMessage(2017) + " " + string.IsNullOrWhiteSpace(myResult).ToString() ;
                    myNewLog.AddValue("message", string.Format("Error while import document {0}, {1}", pathDocument.Substring(pathDocument.LastIndexOf("\\") + 1), this.LastErrorMessage.Substring(4)));
                    Logger.Error<ImportUBL>(myNewLog);
                    tabResults.Add(new ImportResult());
                    tabResults[tabResults.Count - 1].ErrorCode = "2017";
                    tabResults[tabResults.Count - 1].ErrorMessage = "Error while sending document to Connect";
                    tabResults[tabResults.Count - 1].ErrorType = ErrorType.Warning;
                }
                else
                {
                    Logger.Debug<ImportUBL>(myNewLog);
                }
            }

            // The main result goes last, after any warning entries added above.
            tabResults.Add(resultat);

            myNewLog = new Logger.Log(myLog);
            myNewLog.AddValue("results_count", tabResults.Count.ToString());
            Logger.Info<ImportUBL>(myNewLog);
            // Every entry, warnings included, is marked StatusOK and given the main result's
            // Accounting, FileName and OutputFile. Callers can tell warnings apart only by
            // ErrorType and ErrorCode, so the outer ImportDocument's check of entry 0 sees true
            // whatever kind of entry that is.
            for (int lp = 0; lp < tabResults.Count; lp++)
            {
                myNewLog = new Logger.Log(myLog);
                myNewLog.AddValue("update_result_nr", lp.ToString());
                tabResults[lp].StatusOK = true;
                myNewLog.AddValue("StatusOK", "true");
                tabResults[lp].Accounting = resultat.Accounting;
                myNewLog.AddValue("Accounting_Bookyear", string.Format("{0}/{1}/{2}/{3}", resultat.Accounting.Journal, resultat.Accounting.Bookyear,
                                                                                          resultat.Accounting.Period, resultat.Accounting.DocNr));
                tabResults[lp].FileName = resultat.FileName;
                myNewLog.AddValue("FileName", resultat.FileName);
                tabResults[lp].OutputFile = resultat.OutputFile;
                myNewLog.AddValue("OutputFile", resultat.OutputFile);

                Logger.Info<ImportUBL>(myNewLog);
            }

            return tabResults;
        }

        /// <summary>
        /// Overload without a log; a null log is passed on by reference.
        /// </summary>
        private bool WriteUBLAnalytical(string docOrder, string typeOfJnl, string journal,
                                        string docNumber, string accountGL, decimal amount, string bookYear,
                                        string period, DocumentUblLine ublLine)
        {
            Logger.Log log = null;
            return WriteUBLAnalytical(docOrder, typeOfJnl, journal, docNumber, accountGL, amount, bookYear, period, ublLine, ref log);
        }

        /// <summary>
        /// Called only for lines that have a CostAccount property, so the property list is not null
        /// here. The first CostAccountN entry creates the analytical data for amount, either split
        /// by Tools or as one ANT record, and each later entry updates what exists. "CostAccount2"
        /// with value "P1" gives plan 2 and sets ANT-&gt;ZONANA2 to "P1". TestDocument has already
        /// limited N to 1..AnalyticalPlansCount.
        /// </summary>
        private bool WriteUBLAnalytical(string docOrder, string typeOfJnl, string journal,
                                        string docNumber, string accountGL, decimal amount, string bookYear,
                                        string period, DocumentUblLine ublLine, ref Logger.Log myLog)
        {

            string mydbfname = this.Global.DB.GetCurrentAlias();
            bool addRecord = false;

            int myPlan;
            string myAccount;
            int curRec = 1;

            foreach (AdditionalItemProperty myProperty in ublLine.Item.AdditionalItemProperty)
            {
                if (!string.IsNullOrWhiteSpace(myProperty.Name) && !string.IsNullOrWhiteSpace(myProperty.Value) &&
                    myProperty.Name.StartsWith("CostAccount"))
                {
                    myPlan = Converter.ToInt32(myProperty.Name.Substring("CostAccount".Length));
                    myAccount = myProperty.Value;

                    if (addRecord == false)
                    {
                        // A non-empty result describes a split across several analytical records,
                        // which LoopForWriteSplitAna writes. "*ERROR*" returns false, and the ACT
                        // line already written stays.
                        string myResult = this.Tools.GetStringOfSplitImputsImmo(myPlan, myAccount, amount);
                        if (myResult == "*ERROR*")
                        {
                            return false;
                        }

                        if (!string.IsNullOrWhiteSpace(myResult))
                        {
                            this.Tools.LoopForWriteSplitAna(myResult, myAccount, myPlan, accountGL, amount, docNumber, bookYear, period, docOrder, journal, System.DateTime.Now.ToShortDateString(), ref myLog, curRec);
                        }
                        else
                        {
                            // Without a split, a single ANT record is filled. The journal is
                            // padded to 6, AMOUNTEUR and AMOUNTGL get the full amount while AMOUNT
                            // gets 0, the note is cut to 40 characters, and DOCORDER is written
                            // only where the table has that field.
                            if (this.Global.DB.RecordAdd("ANT", ref myLog))
                            {
                                this.Global.DB.PutFieldValue("ANT->DBKCODE", System.Convert.ToString(journal.PadRight(6)), ref myLog);
                                this.Global.DB.PutFieldValue("ANT->DBKTYPE", typeOfJnl, ref myLog);
                                this.Global.DB.PutFieldValue("ANT->DOCNUMBER", docNumber, ref myLog);
                                this.Global.DB.PutFieldValue("ANT->BOOKYEAR", bookYear, ref myLog);
                                this.Global.DB.PutFieldValue("ANT->PERIOD", period, ref myLog);
                                this.Global.DB.PutFieldValue("ANT->ACCOUNTGL", accountGL, ref myLog);
                                this.Global.DB.PutFieldValue("ANT->DATE", DateTime.Now, ref myLog);
                                this.Global.DB.PutFieldValue("ANT->AMOUNT", 0, ref myLog);
                                this.Global.DB.PutFieldValue("ANT->AMOUNTEUR", amount, ref myLog);
                                this.Global.DB.PutFieldValue("ANT->AMOUNTGL", amount, ref myLog);
                                this.Global.DB.PutFieldValue("ANT->COMMENT", ublLine.Note == null ? "" : ublLine.Note.Substring(0, ublLine.Note.Length > 40 ? 40 : ublLine.Note.Length), ref myLog);
                                if (this.Global.DB.FieldExist("ANT->DOCORDER"))
                                {
                                    this.Global.DB.PutFieldValue("ANT->DOCORDER", docOrder, ref myLog);
                                }
                                this.Global.DB.PutFieldValue("ANT->LINEORDER", 1, ref myLog);
                                this.Global.DB.PutFieldValue("ANT->ZONANA" + myPlan.ToString(), myAccount, ref myLog);
                                // For plans whose section type is "AT", the analytical account's
                                // totals are updated with the amount just stored.
                                if (this.Global.SocParam.AnalyticalSectionType(myPlan) == "AT")
                                {
                                    this.Tools.MajTotANF(myPlan, myAccount, this.Global.DB.GetDecimalValue("ANT->AMOUNTEUR"), true, ref myLog);
                                }
                            }
                        }
                        curRec += 1;
                        // addRecord is set after the first qualifying property, whichever path it
                        // took, so every further CostAccount property goes to the update branch.
                        addRecord = true;
                    }
                    else
                    {
                        // Later plans use the current ANT record's AMOUNTEUR to choose between
                        // writing a split over the existing records and updating them in place.
                        string myResult = this.Tools.GetStringOfSplitImputsImmo(myPlan, myAccount, this.Global.DB.GetDecimalValue("ANT->AMOUNTEUR"));
                        if (myResult == "*ERROR*")
                        {
                            return false;
                        }

                        if (!string.IsNullOrWhiteSpace(myResult))
                        {
                            this.Tools.LoopForWriteSplitExistingAna(myPlan, myAccount);
                        }
                        else
                        {
                            this.Tools.UpdateExistingAna(myPlan, myAccount);
                        }
                    }
                }
            }

            return true;
        }




        /// <summary>
        /// Overload without a log; the result is discarded.
        /// </summary>
        private void ImputIntrastatHeader(string journal, string docnum, string lib, string custID, string country,
                                          string transact, string expedit, string dlvterm,
                                          string regio, string bookyear)
        {
            Logger.Log myLog = null;
            ImputIntrastatHeader(journal, docnum, lib, custID, country, transact, expedit, dlvterm,
                                 regio, bookyear, ref myLog);
        }

        /// <summary>
        /// Unlike ImputIntrastatDetail, this never creates the Intrastat files. It returns false
        /// when the directory or {SocShortName}_DOCHEAD.DBF is absent. In ImportDocument the detail
        /// writer runs first and can create both files through CreateIntrastatFile.
        /// </summary>
        private bool ImputIntrastatHeader(string journal, string docnum, string lib, string custID, string country,
                                          string transact, string expedit, string dlvterm,
                                          string regio, string bookyear, ref Logger.Log myLog)
        {
            if ( !Directory.Exists(this.Global.SocParam.PathName + @"\Intrastat\"))
            {
                if (myLog != null) { myLog.AddValue("imput_intrastat_header_failed", "Intrastat directory not found"); }
                return false;
            }

            if ( !File.Exists(this.Global.SocParam.PathName + @"\Intrastat\" + this.Global.SocParam.SocShortName + @"_DOCHEAD.DBF"))
            {
                if (myLog != null) { myLog.AddValue("imput_intrastat_header_failed", "file DOCHEAD.DBF not found"); }
                return false;
            }
            string temp = this.Global.DB.GetCurrentAlias();
            bool myOpen = false;
            // The alias is opened SHARED only when no alias of that name is open yet. myOpen makes
            // sure that only an alias opened here is closed again.
            if (this.Global.DB.IsAlias("DOCHEAD") == false)
            {
                this.Global.DB.OpenFileExternal("DOCHEAD", this.Global.SocParam.PathName + @"\Intrastat\" + this.Global.SocParam.SocShortName +
                                                    @"_DOCHEAD.DBF", "SHARED");
                myOpen = true;
            }

            bool result = false;
            // The && chain stops at the first write that returns false, and the method then
            // returns false. The document number is padded left to 8 to fill the DOCNUMBER field,
            // and BOOKYEAR receives YearVal of the book year.
            if (this.Global.DB.RecordAdd("DOCHEAD", ref myLog) == true &&
                this.Global.DB.PutFieldValue("DOCHEAD->DBKCODE", journal, ref myLog) == true &&
                this.Global.DB.PutFieldValue("DOCHEAD->DOCNUMBER", docnum.PadLeft(8), ref myLog) == true &&
                this.Global.DB.PutFieldValue("DOCHEAD->LIB", lib, ref myLog) == true &&
                this.Global.DB.PutFieldValue("DOCHEAD->CUSTID", custID, ref myLog) == true &&
                this.Global.DB.PutFieldValue("DOCHEAD->COUNTRY", country, ref myLog) == true &&
                this.Global.DB.PutFieldValue("DOCHEAD->TRANSACT", transact, ref myLog) == true &&
                this.Global.DB.PutFieldValue("DOCHEAD->EXPEDIT", expedit, ref myLog) == true &&
                this.Global.DB.PutFieldValue("DOCHEAD->DLVTERM", dlvterm, ref myLog) == true &&
                this.Global.DB.PutFieldValue("DOCHEAD->REGIO", regio, ref myLog) == true &&
                this.Global.DB.PutFieldValue("DOCHEAD->BOOKYEAR", this.Tools.YearVal(bookyear), ref myLog) == true)
            {
                result = true;
            }

            if (myOpen) { this.Global.DB.CloseAlias("DOCHEAD"); }

            return result;
        }



        /// <summary>
        /// Overload without a log; the result is discarded.
        /// </summary>
        private void ImputIntrastatDetail(string journal, string docnum, string intrastatCode, string intrastatWeight, string intrastatQte,
                                            string intrastatAmount, decimal intrastatCurrAmount, string bookYear, string origin)
        {
            Logger.Log log = null;
            ImputIntrastatDetail(journal, docnum, intrastatCode, intrastatWeight, intrastatQte,
                                            intrastatAmount, intrastatCurrAmount, bookYear, origin, ref log);
        }


        /// <summary>
        /// Writes one DOCDET record. When the alias is not open and the DBF file is absent,
        /// CreateIntrastatFile must succeed first; otherwise the previous alias is reactivated and
        /// false is returned. Weight, quantity and amount arrive as text and are converted with
        /// Converter.StringToDecimal.
        /// </summary>
        private bool ImputIntrastatDetail(string journal, string docnum, string intrastatCode, string intrastatWeight, string intrastatQte,
            string intrastatAmount, decimal intrastatCurrAmount, string bookYear, string origin, ref Logger.Log log)
        {
            string temp = this.Global.DB.GetCurrentAlias();
            bool myOpen = false;
            if (this.Global.DB.IsAlias("DOCDET") == false)
            {
                if (File.Exists(this.Global.SocParam.PathName + @"\Intrastat\" + this.Global.SocParam.SocShortName +
                                                   @"_DOCDET.DBF") == false && CreateIntrastatFile() == false)
                {
                    this.Global.DB.ActivateAlias(temp);
                    return false;
                }
                this.Global.DB.OpenFileExternal("DOCDET", this.Global.SocParam.PathName + @"\Intrastat\" + this.Global.SocParam.SocShortName +
                                                    @"_DOCDET.DBF", "SHARED");
                myOpen = true;
            }

            bool retValue = false;
            // A failed RecordAdd leaves retValue false, and a failing field write stops the chain
            // the same way. In either case an alias opened here is closed before returning.
            if (this.Global.DB.RecordAdd("DOCDET", ref log))
            {
                if( this.Global.DB.PutFieldValue("DOCDET->DBKCODE", journal, ref log) == true &&
                        this.Global.DB.PutFieldValue("DOCDET->DOCNUMBER", docnum.PadLeft(8), ref log) == true &&
                        this.Global.DB.PutFieldValue("DOCDET->STATID", intrastatCode, ref log) == true &&
                        this.Global.DB.PutFieldValue("DOCDET->ORIGIN", origin, ref log) == true &&
                        this.Global.DB.PutFieldValue("DOCDET->WEIGHT", Converter.StringToDecimal(intrastatWeight), ref log) == true &&
                        this.Global.DB.PutFieldValue("DOCDET->QTY", Converter.StringToDecimal(intrastatQte), ref log) == true &&
                        this.Global.DB.PutFieldValue("DOCDET->AMOUNT", Converter.StringToDecimal(intrastatAmount), ref log) == true &&
                        this.Global.DB.PutFieldValue("DOCDET->AMOUNTCUR", intrastatCurrAmount, ref log) == true &&
                        this.Global.DB.PutFieldValue("DOCDET->BOOKYEAR", this.Tools.YearVal(bookYear), ref log) == true )
                {
                    retValue = true;
                }
                else
                {
                    retValue = false;
                }
            }

            if (myOpen) { this.Global.DB.CloseAlias("DOCDET"); }

            return retValue;
        }


        /// <summary>
        /// Creates the Intrastat directory and any DOCHEAD or DOCDET table that does not exist yet
        /// under the company path, leaving existing files untouched. When the directory and both
        /// files are present it returns true at once. Table names are the trimmed SocShortName plus
        /// "_DOCHEAD" or "_DOCDET", and each new table is closed after creation.
        /// </summary>
        private bool CreateIntrastatFile()
        {
            string myPath;
            string temp = this.Global.DB.GetCurrentAlias();

            myPath = this.Global.SocParam.PathName + Path.DirectorySeparatorChar.ToString() + "Intrastat" +
                Path.DirectorySeparatorChar.ToString();

            if (Directory.Exists(myPath) &&
                File.Exists(myPath + this.Global.SocParam.SocShortName.Trim() + "_DOCHEAD.DBF") &&
                File.Exists(myPath + this.Global.SocParam.SocShortName.Trim() + "_DOCDET.DBF")
                )
            {
                return true;
            }

            if (Directory.Exists(myPath) == false)
            {
                Directory.CreateDirectory(myPath);
            }

            if (File.Exists(myPath + this.Global.SocParam.SocShortName.Trim() + "_DOCHEAD.DBF") == false)
            {
                //DOCHEAD
                DbClass.FileStructure myFileStructDOCHEAD = new DbClass.FileStructure();
                myFileStructDOCHEAD.Alias = "DOCHEAD";
                myFileStructDOCHEAD.Name = this.Global.SocParam.SocShortName.Trim() + "_DOCHEAD";
                myFileStructDOCHEAD.Path = myPath;
                // DOCHEAD layout. DOCNUMBER is 8 characters wide, which fits the PadLeft(8) used
                // when writing and the 8-character limit that TestDocument places on document IDs.
                myFileStructDOCHEAD.Fields.Add(new DbClass.Fields("DBKCODE", "C", 6, 0));
                myFileStructDOCHEAD.Fields.Add(new DbClass.Fields("DOCNUMBER", "C", 8, 0));
                myFileStructDOCHEAD.Fields.Add(new DbClass.Fields("LIB", "C", 40, 0));
                myFileStructDOCHEAD.Fields.Add(new DbClass.Fields("CUSTID", "C", 16, 0));
                myFileStructDOCHEAD.Fields.Add(new DbClass.Fields("COUNTRY", "C", 2, 0));
                myFileStructDOCHEAD.Fields.Add(new DbClass.Fields("TRANSACT", "C", 2, 0));
                myFileStructDOCHEAD.Fields.Add(new DbClass.Fields("EXPEDIT", "C", 2, 0));
                myFileStructDOCHEAD.Fields.Add(new DbClass.Fields("DLVTERM", "C", 3, 0));
                myFileStructDOCHEAD.Fields.Add(new DbClass.Fields("REGIO", "C", 1, 0));
                myFileStructDOCHEAD.Fields.Add(new DbClass.Fields("BOOKYEAR", "C", 2, 0));
                if (this.Global.DB.CreateNewTable(myFileStructDOCHEAD) == false)
                {
                    this.Global.DB.ActivateAlias(temp);
                    return false;
                }
                this.Global.DB.FileClose("DOCHEAD");
            }

            if (File.Exists(myPath + this.Global.SocParam.SocShortName.Trim() + "_DOCDET.DBF") == false)
            {
                //DOCDET
                DbClass.FileStructure myFileStructDOCDET = new DbClass.FileStructure();
                myFileStructDOCDET.Alias = "DOCDET";
                myFileStructDOCDET.Name = this.Global.SocParam.SocShortName.Trim() + "_DOCDET";
                myFileStructDOCDET.Path = myPath;
                myFileStructDOCDET.Fields.Add(new DbClass.Fields("DBKCODE", "C", 6, 0));
                myFileStructDOCDET.Fields.Add(new DbClass.Fields("DOCNUMBER", "C", 8, 0));
                myFileStructDOCDET.Fields.Add(new DbClass.Fields("STATID", "C", 8, 0));
                myFileStructDOCDET.Fields.Add(new DbClass.Fields("ORIGIN", "C", 3, 0));
                // Numeric fields have 17 digits with 2 decimals, and ImputIntrastatDetail writes
                // decimal values into them.
                myFileStructDOCDET.Fields.Add(new DbClass.Fields("WEIGHT", "N", 17, 2));
                myFileStructDOCDET.Fields.Add(new DbClass.Fields("QTY", "N", 17, 2));
                myFileStructDOCDET.Fields.Add(new DbClass.Fields("AMOUNT", "N", 17, 2));
                myFileStructDOCDET.Fields.Add(new DbClass.Fields("AMOUNTCUR", "N", 17, 2));
                myFileStructDOCDET.Fields.Add(new DbClass.Fields("BOOKYEAR", "C", 2, 0));
                if (this.Global.DB.CreateNewTable(myFileStructDOCDET) == false)
                {
                    this.Global.DB.ActivateAlias(temp);
                    return false;
                }
                this.Global.DB.FileClose("DOCDET");

            }
            // The alias that was active before the call is restored on every path that touched
            // tables.
            this.Global.DB.ActivateAlias(temp);
            return true;
        }


        /// <summary>
        /// Returns true only when the VAT code exists in CODEVAT and its ISTAT flag is set. The
        /// query is removed and the previous alias reactivated on both outcomes, so the caller's
        /// active alias is back when this returns.
        /// </summary>
        private bool IsIntrastatVATCode(string myVatCode)
        {
            string temp = this.Global.DB.GetCurrentAlias();

            this.Global.DB.AddQuery("CODEVAT", "SEEKINTRAST", "CODE", "", 0, "", "", "NOCOMMENT");
            this.Global.DB.ActivateQuery("SEEKINTRAST");
            this.Global.DB.MoveTop();

            if (this.Global.DB.SeekKey(myVatCode) && this.Global.DB.GetBooleanValue("CODEVAT->ISTAT") == true)
            {
                this.Global.DB.RemoveQuery("SEEKINTRAST");
                this.Global.DB.ActivateAlias(temp);
                return true;
            }

            this.Global.DB.RemoveQuery("SEEKINTRAST");
            this.Global.DB.ActivateAlias(temp);
            return false;
        }







        /// <summary>
        /// Entry point for one file path. It checks that the file exists, reads the root element
        /// name and dispatches to the three-argument overload, then sends failed files to
        /// SendFileToVI. This method's own entries carry the full path as FileName, whereas the
        /// inner overload stores only the file name.
        /// </summary>
        public List<ImportResult> ImportDocument(string pathDocument, string JournalCode)
        {
            XmlDocument myDoc;
            bool retValue;

            Logger.Log myLog = new Logger.Log();

            List<ImportResult> tabResults = new List<ImportResult>();
            // tabResults starts with one entry carrying the full path for early errors. A dispatch
            // to the inner overload replaces the whole list with that overload's results.
            List<ImportResult> myResult = new List<ImportResult>();

            myLog.InitLog("Import Document", System.Reflection.MethodBase.GetCurrentMethod().Name, this.Global.SocParam.SocShortName,
                                this.Global.SocParam.ShortLabel(), this.Global.SocParam.CurrentBookyearNum.ToString());
            myLog.AddValue("file_name", pathDocument);

            retValue = true;

            tabResults.Add(new ImportResult());
            tabResults[0].FileName = pathDocument;


            // A file that does not exist returns here with 1001, so it never reaches SendFileToVI.
            if (File.Exists(pathDocument) == false)
            {
                this.LastErrorMessage = string.Format("1001#File {0} not found!", pathDocument);
                myLog.AddValue("error_code", "1001")
                    .AddValue("error_message", "File not found");
                myLog.AddValue("message", string.Format("Error while import document {0}, file not found", pathDocument.Substring(pathDocument.LastIndexOf("\\") + 1)));
                Logger.Error<ImportUBL>(myLog);
                tabResults[0].ErrorCode = "1001";
                tabResults[0].ErrorMessage = string.Format("File {0} not found!", pathDocument);
                tabResults[0].StatusOK = false;
                myResult.Add(tabResults[0]);
                return myResult;
            }

            // The whole file is loaded only to read its root element; the inner overload opens it
            // again to deserialize. With XmlResolver null, external references are not fetched.
            myDoc = new XmlDocument();
            myDoc.XmlResolver = null;
            try
            {
                myDoc.Load(pathDocument);
            }
            catch (Exception excep)
            {
                this.LastErrorMessage = string.Format("1000#Can not load file {0} : {1}", pathDocument, excep.Message);
                myLog.AddValue("error_code", "1000")
                    .AddValue("error_message", "Can not load file : " + excep.Message);
                myLog.AddValue("message", string.Format("Error while import document {0}, can not load file", pathDocument.Substring(pathDocument.LastIndexOf("\\") + 1)));
                Logger.Error<ImportUBL>(myLog);
                tabResults[0].ErrorCode = "1000";
                tabResults[0].ErrorMessage = string.Format("Can not load file {0} : {1}", pathDocument, excep.Message);
                tabResults[0].StatusOK = false;
                myResult.Add(tabResults[0]);
                retValue = false;
            }

            if (retValue == true)
            {
                // The switch uses the root's qualified name. A root written with a prefix, such as
                // "inv:Invoice", therefore falls to the default branch and error 1002.
                switch (myDoc.DocumentElement.Name)
                {
                    case "Invoice":
                        tabResults = this.ImportDocument(pathDocument, JournalCode, false);
                        // The inner overload marks every entry StatusOK true on success and
                        // returns a single false entry on failure, so entry 0 decides the outcome.
                        if (tabResults[0].StatusOK == true)
                        {
                            this.LastErrorMessage = "";
                            Logger.Info<ImportUBL>(myLog.AddValue("error_code", "")
                                 .AddValue("error_message", ""));
                            retValue = true;
                            break;
                        }
                        myLog.AddValue("message", string.Format("Error while import document {0} : {1}", pathDocument.Substring(pathDocument.LastIndexOf("\\") + 1),
                                        this.LastErrorMessage));
                        Logger.Error<ImportUBL>(myLog.AddValue("error_code", "9999")
                        .AddValue("error_message", this.LastErrorMessage));
                        retValue = false;
                        break;
                    case "CreditNote":
                        tabResults = this.ImportDocument(pathDocument, JournalCode, true);
                        if (tabResults[0].StatusOK == false)
                        {
                            myLog.AddValue("message", string.Format("Error while import document {0} : {1}", pathDocument.Substring(pathDocument.LastIndexOf("\\") + 1),
                                                this.LastErrorMessage));
                            Logger.Error<ImportUBL>(myLog.AddValue("error_code", "9999")
                                    .AddValue("error_message", this.LastErrorMessage));
                            retValue = false;
                            break;
                        }
                        this.LastErrorMessage = "";
                        Logger.Info<ImportUBL>(myLog.AddValue("error_code", "")
                             .AddValue("error_message", ""));
                        retValue = true;
                        break;
                    default:
                        // An unknown root type leaves the entry created at the start, now carrying
                        // 1002, and the file then goes to SendFileToVI.
                        this.LastErrorMessage = string.Format("1002#File {0} is not a valid file", pathDocument);
                        myLog.AddValue("message", string.Format("Error while import document {0} : {1}", pathDocument.Substring(pathDocument.LastIndexOf("\\") + 1),
                                                this.LastErrorMessage));
                        Logger.Error<ImportUBL>(myLog.AddValue("error_code", "1002")
                            .AddValue("error_message", "File is not a valid file"));
                        tabResults[0].ErrorCode = "1002";
                        tabResults[0].ErrorMessage = string.Format("File {0} is not a valid file", pathDocument);
                        tabResults[0].StatusOK = false;
                        retValue = false;
                        break;
                }

            }


            for (int lp = 0; lp < tabResults.Count; lp++)
            {
                myResult.Add(tabResults[lp]);
            }

            //Trying to send document to VI
            this.Tools.CloseXMLDocument(ref myDoc);

            // Failed files go to SendFileToVI, and its result is appended. The exception is a
            // LastErrorMessage starting with 2007, a document already in the accounting, which is
            // not sent. An empty message, or one shorter than four characters, is still sent.
            if(retValue == false)
            { 
                if ( string.IsNullOrWhiteSpace(this.LastErrorMessage) || this.LastErrorMessage.Length < 4 || 
                    string.Compare(this.LastErrorMessage.Substring(0, 4), "2007") != 0 )
                {
                    myResult.Add(this.SendFileToVI(pathDocument, ref myLog));
                }
            }

            return myResult;

        }


        /// <summary>
        /// Overload without a log.
        /// </summary>
        public ImportResult SendFileToVI(string pathDocument)
        {
            Logger.Log myLog = null;
            return SendFileToVI(pathDocument, ref myLog);
        }


        /// <summary>
        /// Copies the failed file into the processed folder, which is VIProcessedPath without its
        /// trailing backslash or PathName\Document\Processed. Beside the copy it writes an XML
        /// whose note stamp shows LastErrorMessage. Each failing step returns at once with its own
        /// code, 1005 to 1008. Success leaves ErrorCode empty and OutputFile set, while StatusOK
        /// stays false.
        /// </summary>
        public ImportResult SendFileToVI(string pathDocument, ref Logger.Log myLog)
        {
            ImportResult result = new ImportResult();
            string thirdpartyEFacture;
            // The names below are cut at backslashes; a path with "/" separators (Mono) had none, and Substring threw.
            pathDocument = pathDocument.Replace('/', '\\');
            // temp becomes the name of the folder that holds the file and is later written as
            // BatchID: "C:\in\batch7\inv.xml" gives "batch7".
            string temp = pathDocument.Substring(0, pathDocument.LastIndexOf("\\"));
            temp = temp.Substring(temp.LastIndexOf("\\") + 1);

            ClassXML viXmlFile;
            result.StatusOK = false;
            result.FileName = pathDocument;

            string destinationDir;
            if( string.IsNullOrWhiteSpace(this.Global.VIProcessedPath))
            {
                destinationDir = this.Global.SocParam.PathName + @"\Document\Processed";
            }
            else
            {
                destinationDir = this.Global.VIProcessedPath;
                if( destinationDir.EndsWith(@"\"))
                {
                    destinationDir = destinationDir.Substring(0,destinationDir.LastIndexOf(@"\"));
                }
            }

            try
            {
                // CheckAndCreateDir may throw, and that is reported as 1005 before anything is
                // copied.
                this.Tools.CheckAndCreateDir(destinationDir);
            }
            catch (Exception excep)
            {
                if( myLog != null) { myLog.AddValue("Unable_to_create_directory", destinationDir + " " + excep.Message); }
                result.ErrorCode = "1005";
                result.ErrorMessage = string.Format("Unable to create directory '{0}' : {1}", destinationDir, excep.Message);
                return result;
            }
 
            try
            {
                // The copy overwrites a file of the same name already in the destination.
                System.IO.File.Copy(pathDocument, destinationDir + @"\" + pathDocument.Substring(pathDocument.LastIndexOf("\\") + 1), true);
                if (myLog != null) { myLog.AddValue("copy_file_from", pathDocument); }
                if (myLog != null) { myLog.AddValue("copy_file_to", destinationDir + @"\" + pathDocument.Substring(pathDocument.LastIndexOf("\\") + 1)); }
            }
            catch (Exception excep)
            {
                if ( myLog != null) { myLog.AddValue("Error_when_copy_file", "from " + pathDocument + " to " + destinationDir + @"\" + pathDocument.Substring(pathDocument.LastIndexOf("\\") + 1) + " " + excep.Message); }
                result.ErrorCode = "1006";
                result.ErrorMessage = string.Format("Error when copying file to '{0}' : {1}", destinationDir + @"\" + pathDocument.Substring(pathDocument.LastIndexOf("\\") + 1), excep.Message);
                return result;
            }


            if (File.Exists(destinationDir + @"\" + pathDocument.Substring(pathDocument.LastIndexOf('\\') + 1) + ".XML"))
            {
                try
                {
                    File.Delete(destinationDir + @"\" + pathDocument.Substring(pathDocument.LastIndexOf('\\') + 1) + ".XML");
                    if (myLog != null) { myLog.AddValue("delete_file", destinationDir + @"\" + pathDocument.Substring(pathDocument.LastIndexOf('\\') + 1) + ".XML"); }
                }
                catch (Exception excep)
                {
                    if (myLog != null) { myLog.AddValue("Error_delete_file", destinationDir + @"\" + pathDocument.Substring(pathDocument.LastIndexOf('\\') + 1) + ".XML" + " " + excep.Message); }
                    result.ErrorCode = "1007";
                    result.ErrorMessage = string.Format("Error deleting file '{0}' : {1}", destinationDir + @"\" + pathDocument.Substring(pathDocument.LastIndexOf("\\") + 1) + ".XML", excep.Message);

                    return result;
                }
            }

            try
            {
                viXmlFile = new ClassXML();
                // The stamp file is named after the file name without its last extension, plus
                // ".PDF.XML", so "inv.xml" gives "inv.PDF.XML". A name without any dot makes
                // Substring throw, and the catch reports that as 1008.
                thirdpartyEFacture = pathDocument.Substring(pathDocument.LastIndexOf('\\') + 1);
                thirdpartyEFacture = thirdpartyEFacture.Substring(0, thirdpartyEFacture.LastIndexOf('.'));
                viXmlFile.CreateXmlFile(destinationDir + @"\" + thirdpartyEFacture + ".PDF.XML", 
                                       System.Text.Encoding.UTF8);
                viXmlFile.AddParentNode("Document", null);
                viXmlFile.AddSingleNode("FileVersion", "2.5", null);
                viXmlFile.AddParentNode("UserStamps", null);
                viXmlFile.AddParentNode("UserDefinedStamp", null);
                viXmlFile.AddSingleNode("Id", "VI_STAMP_NOTE0", null);
                viXmlFile.AddSingleNode("TypeStamp", "NOTES", null);
                viXmlFile.AddSingleNode("FGColor", "0", null);
                viXmlFile.AddSingleNode("BGColor", "7460847", null);
                viXmlFile.AddSingleNode("OnlyOneUSer", "FALSE", null);
                viXmlFile.AddSingleNode("Resolution", "300", null);
                // '#' separators are shown as " - ", so "2006#Can not find Journal" reads "Error :
                // 2006 - Can not find Journal".
                viXmlFile.AddSingleNode("PredefText", "Error : " + this.LastErrorMessage.Replace("#", " - "), null);
                viXmlFile.AddSingleNode("RecPos", "361,464,735,711", null);
                viXmlFile.AddSingleNode("Font", "-11,0,0,0,400,0,0,0,0,3,2,1,34,Segoe~UI", null);
                viXmlFile.AddSingleNode("UserCreate", "PriteRix", null);
                viXmlFile.AddSingleNode("DateCreate", DateTime.Now.ToString("dd/MM/yyyy-hh:mm:ss"), null);
                viXmlFile.AddSingleNode("ZOrder", "3", null);
                viXmlFile.AddSingleNode("Page", "0", null);
                viXmlFile.AddParentNode("ApprovalNewLook", null);
                viXmlFile.AddSingleNode("IsApprovalNewLook", "IsApprovalNewLook", null);
                viXmlFile.CloseParentNode(); //ApprovalNewLook
                viXmlFile.CloseParentNode(); //UserDefinedStamp
                viXmlFile.CloseParentNode(); //UserStamps
                viXmlFile.AddParentNode("SourceInformation", null);
                viXmlFile.AddParentNode("PriteRix", null);
                viXmlFile.AddSingleNode("TreatmentDate", DateTime.Now.ToString("dd/MM/yyyy"), null);
                viXmlFile.AddSingleNode("BatchID", temp, null);
                viXmlFile.AddParentNode("Result", null);
                viXmlFile.AddSingleNode("Key", pathDocument.Substring(pathDocument.LastIndexOf('\\') + 1), null);
                viXmlFile.AddSingleNode("Status", "False", null);
                // When a '#' appears after the first character, the text before the first '#'
                // becomes ErrorCode and the rest becomes ErrorMessage. Otherwise the code is
                // "UNKNOW" and the whole message is kept.
                if (!string.IsNullOrWhiteSpace(this.LastErrorMessage) && this.LastErrorMessage.LastIndexOf("#") > 0)
                {
                    viXmlFile.AddSingleNode("ErrorCode", this.LastErrorMessage.Substring(0, this.LastErrorMessage.IndexOf('#')), null);
                    viXmlFile.AddSingleNode("ErrorMessage", this.LastErrorMessage.Substring(this.LastErrorMessage.IndexOf('#') + 1), null);
                }
                else
                {
                    viXmlFile.AddSingleNode("ErrorCode", "UNKNOW", null);
                    viXmlFile.AddSingleNode("ErrorMessage", this.LastErrorMessage, null);
                }
                viXmlFile.CloseParentNode(); //Result
                viXmlFile.CloseParentNode(); //PriteRix
                viXmlFile.CloseParentNode(); //SourceInformation
                viXmlFile.CloseParentNode(); //Document
                viXmlFile.SaveXmlFile();
                viXmlFile.CloseXmlFile();
                if (myLog != null) { myLog.AddValue("create_file", destinationDir + @"\" + pathDocument.Substring(pathDocument.LastIndexOf('\\') + 1) + ".XML");}
            }
            catch (Exception excep)
            {
                if (myLog != null) { myLog.AddValue("Error_create_file", destinationDir + @"\" + pathDocument.Substring(pathDocument.LastIndexOf('\\') + 1) + ".XML"  + " " + excep.Message); }
                result.ErrorCode = "1008";
                result.ErrorMessage = string.Format("Error when creating file '{0}' : {1}", destinationDir + @"\" + pathDocument.Substring(pathDocument.LastIndexOf("\\") + 1) + ".XML",
                                                                                              excep.Message);
                return result;
            }
            result.OutputFile = destinationDir + @"\" + pathDocument.Substring(pathDocument.LastIndexOf("\\") + 1);
            return result;
        }

        /// <summary>
        /// Find the account number of G/L Account for Ristourn
        /// </summary>
        /// <param name="isSales"></param>
        /// <returns></returns>
        public string FindRistourneAccountGL(bool isSales)
        {
            string param;
            if (isSales == true)
            {
                param = this.Global.SocParam.GetParamValue("WBKSAUTOMATE.INVSALES").Trim();
            }
            else
            {
                param = this.Global.SocParam.GetParamValue("WBKSAUTOMATE.INVP").Trim();
            }

            // CPTRIST is read from the same parameter list that supplies CPT, VAT, DBK and NC. An
            // empty result means no ristourne account is configured.
            string myCpt = this.Tools.GetItemValueInList(param, "CPTRIST");
            return myCpt;
        }


        /// <summary>
        /// Returns the journal type digit. For sales it returns "2" when DBK holds the key "2" plus
        /// the code padded to 6, else "3" when that key exists, else "2". Purchases use "0" and "1"
        /// the same way. "VEN" is looked up as "2VEN   " and then as "3VEN   ".
        /// </summary>
        public string FindTypeOfJnl(bool isSales, string jnlCode)
        {
            string currAlias = this.Global.DB.GetCurrentAlias();
            string temp;

            if (isSales == true)
            {
                temp = "2";
            }
            else
            {
                temp = "0";
            }

            this.Global.DB.AddQuery("DBK", "SKDBKTYPE", "ID", "", 0, temp + jnlCode.PadRight(6), temp + jnlCode.PadRight(6), "");
            this.Global.DB.ActivateQuery("SKDBKTYPE");
            this.Global.DB.MoveTop();
            if (this.Global.DB.SelectionReccount() > 0)
            {
                this.Global.DB.RemoveQuery("SKDBKTYPE");
                this.Global.DB.ActivateAlias(currAlias);
                return temp;
            }
            this.Global.DB.RemoveQuery("SKDBKTYPE");

            if (isSales == true)
            {
                temp = "3";
            }
            else
            {
                temp = "1";
            }

            this.Global.DB.AddQuery("DBK", "SKDBKTYPE", "ID", "", 0, temp + jnlCode.PadRight(6), temp + jnlCode.PadRight(6), "");
            this.Global.DB.ActivateQuery("SKDBKTYPE");
            this.Global.DB.MoveTop();
            if (this.Global.DB.SelectionReccount() > 0)
            {
                this.Global.DB.RemoveQuery("SKDBKTYPE");
                this.Global.DB.ActivateAlias(currAlias);
                return temp;
            }

            if (isSales == true)
            {
                return "2";
            }
            else
            {
                return "0";
            }

        }

        #region Private methodes

        /// <summary>
        /// Returns the TaxableAmount of the first subtotal whose exemption reason equals "CASH
        /// DISCOUNT", ignoring case, or 0 when none does. ImportDocument passes only the
        /// document-level TaxTotal.
        /// </summary>
        private decimal FindGlobalCashDiscount(TaxTotal myTaxTotal)
        {
            TaxSubtotal myTaxSubtotal;
            foreach (TaxSubtotal tstTS in myTaxTotal.TaxSubtotal)
            {
                myTaxSubtotal = tstTS;
                if (myTaxSubtotal.TaxCategory != null &&
                    myTaxSubtotal.TaxCategory.TaxExemptionReason != null &&
                    string.IsNullOrWhiteSpace(myTaxSubtotal.TaxCategory.TaxExemptionReason) == false &&
                    string.Compare(myTaxSubtotal.TaxCategory.TaxExemptionReason, "CASH DISCOUNT", true) == 0)
                {
                    return Converter.ToDecimal(myTaxSubtotal.TaxableAmount.Text);
                }

            }
            return 0;
        }


        /// <summary>
        /// Groups amounts by VAT code: a new code appends an entry and a known code adds to its
        /// entry. The VAT amount is the difference between the inclusive and exclusive figures, so
        /// (121, 100) and (60.5, 50) under one code give base 150 and VAT 31.5. TVAArray is a
        /// struct, so the entry is copied, changed and stored back; changing the copy alone would
        /// leave the list as it was.
        /// </summary>
        private void AddVatData(ref List<TVAArray> vatDetail, string vatCode, decimal taxInclusiveAmount, decimal taxExclusiveAmount)
        {
            // A null list is replaced with a new one, which is why the list is passed by ref.
            if (vatDetail == null) { vatDetail = new List<TVAArray>(); }
            if (vatDetail.Count() > 0)
            {
                int i;
                for (i = 0; i < vatDetail.Count(); i++)
                {
                    if (vatDetail[i].TVACODE == vatCode)
                    {
                        break;
                    }
                }

                if (i < vatDetail.Count())
                {
                    TVAArray myVat = vatDetail[i];
                    myVat.BaseAmount += taxExclusiveAmount;
                    myVat.VatAmount += taxInclusiveAmount - taxExclusiveAmount;
                    vatDetail[i] = myVat;
                }
                else
                {
                    TVAArray newArray;
                    newArray.TVACODE = vatCode;
                    newArray.BaseAmount = taxExclusiveAmount;
                    newArray.VatAmount = taxInclusiveAmount - taxExclusiveAmount;
                    vatDetail.Add(newArray);
                }
            }
            else
            {
                TVAArray newArray;
                newArray.TVACODE = vatCode;
                newArray.BaseAmount = taxExclusiveAmount;
                newArray.VatAmount = taxInclusiveAmount - taxExclusiveAmount;
                vatDetail.Add(newArray);
            }
        }

        /// <summary>
        /// Maps a numeric EndpointID or CompanyID scheme to the two-letter prefix that this class
        /// prepends to party IDs or compares against them. Several listed schemes and every
        /// unlisted value give "", which means no prefix.
        /// </summary>
        private string FindCountryFromSchemID(string mySchemeID)
        {

            switch (mySchemeID)
            {
                case "0002":
                    return "FR";
                case "0007":
                    return "SE";
                case "0009":
                    return "FR";
                case "0037":
                    return "FI";
                case "0060":
                    return "";
                case "0088":
                    return "";
                case "0096":
                    return "DK";
                case "0097":
                    return "IT";
                case "0106":
                    return "NL";
                case "0135":
                    return "IT";
                case "0142":
                    return "IT";
                case "0184":
                    return "";
                case "0190":
                    return "";
                case "0191":
                    return "";
                case "0192":
                    return "NO";
                case "0193":
                    return "";
                case "0195":
                    return "";
                case "0196":
                    return "";
                case "9901":
                    return "DK";
                case "9902":
                    return "DK";
                case "9904":
                    return "DK";
                case "9905":
                    return "DK";
                case "9906":
                    return "IT";
                case "9907":
                    return "IT";
                case "9908":
                    return "NO";
                case "9909":
                    return "NO";
                case "9910":
                    return "HU";
                case "9912":
                    return "EU";
                case "9913":
                    return "EU";
                case "9914":
                    return "AT";
                case "9915":
                    return "AT";
                case "9916":
                    return "AT";
                case "9917":
                    return "IS";
                case "9918":
                    return "";
                case "9919":
                    return "AT";
                case "9920":
                    return "ES";
                case "9921":
                    return "IT";
                case "9922":
                    return "AD";
                case "9923":
                    return "AL";
                case "9924":
                    return "BA";
                case "9925":
                    return "BE";
                case "9926":
                    return "BG";
                case "9927":
                    return "CH";
                case "9928":
                    return "CY";
                case "9929":
                    return "CZ";
                case "9930":
                    return "DE";
                case "9931":
                    return "EE";
                case "9932":
                    return "GB";
                case "9933":
                    return "GR";
                case "9934":
                    return "HR";
                case "9935":
                    return "IE";
                case "9936":
                    return "LI";
                case "9937":
                    return "LT";
                case "9938":
                    return "LU";
                case "9939":
                    return "LV";
                case "9940":
                    return "MC";
                case "9941":
                    return "ME";
                case "9942":
                    return "MK";
                case "9943":
                    return "MT";
                case "9944":
                    return "NL";
                case "9945":
                    return "PL";
                case "9946":
                    return "PT";
                case "9947":
                    return "RO";
                case "9948":
                    return "RS";
                case "9949":
                    return "SI";
                case "9950":
                    return "SK";
                case "9951":
                    return "SM";
                case "9952":
                    return "TR";
                case "9953":
                    return "VA";
                case "9954":
                    return "NL";
                case "9955":
                    return "SE";
                case "9956":
                    return "BE";
                case "9957":
                    return "FR";
                case "9958":
                    return "";
                case "9999":
                    return "";
            }

            return "";
        }


        /// <summary>
        /// Country prefix of a party's endpoint scheme: numeric schemes are mapped, others give
        /// their first two characters, and a missing endpoint or scheme gives "".
        /// </summary>
        private string FindCountryFromEndpoint(Party myParty)
        {
            if (myParty == null || myParty.EndpointID == null || string.IsNullOrWhiteSpace(myParty.EndpointID.SchemeID)) { return ""; }
            if (this.Tools.IsNumeric(myParty.EndpointID.SchemeID)) { return this.FindCountryFromSchemID(myParty.EndpointID.SchemeID); }
            // A non-numeric scheme contributes its first two characters, so "XY:ABC" gives "XY". A
            // scheme only one character long makes Substring throw.
            return myParty.EndpointID.SchemeID.Substring(0, 2);
        }

        /// <summary>
        /// Decides whether the document is a sale by comparing the company's VAT number, with dots
        /// removed, against the supplier's and the customer's IDs. Each party ID is its tax-scheme
        /// CompanyID or, failing that, its endpoint ID prefixed by the scheme's country. Returns
        /// true when the company is the supplier and false when it is the customer. When it is
        /// neither the result is true again, and it is false when the company number or both party
        /// IDs are empty.
        /// </summary>
        private bool CheckIfSalesInvoice(Party supplierParty, Party customerParty)
        {
            string myCompanyID;
            string supplierCompanyID = "";
            string customerCompanyID = "";
            if (supplierParty.PartyTaxScheme == null || supplierParty.PartyTaxScheme.CompanyID == null
               || string.IsNullOrWhiteSpace(supplierParty.PartyTaxScheme.CompanyID.Text))
            {
                if (supplierParty.EndpointID == null)
                {
                    supplierCompanyID = "";
                }
                else if (string.IsNullOrWhiteSpace(supplierParty.EndpointID.Text) || string.IsNullOrWhiteSpace(supplierParty.EndpointID.SchemeID))
                {
                    supplierCompanyID = "";
                }
                else
                {
                    supplierCompanyID = supplierParty.EndpointID.Text;
                    if (this.Tools.IsNumeric(supplierParty.EndpointID.SchemeID))
                    {
                        // A numeric scheme is turned into a country prefix. When the table maps it
                        // to "", the bare endpoint ID remains.
                        supplierCompanyID = this.FindCountryFromSchemID(supplierParty.EndpointID.SchemeID) + supplierCompanyID;
                    }
                    else
                    {
                        supplierCompanyID = supplierParty.EndpointID.SchemeID.Substring(0, 2) + supplierCompanyID;
                    }
                }
            }
            else
            {
                supplierCompanyID = supplierParty.PartyTaxScheme.CompanyID.Text;
            }

            if (customerParty.PartyTaxScheme == null || customerParty.PartyTaxScheme.CompanyID == null
               || string.IsNullOrWhiteSpace(customerParty.PartyTaxScheme.CompanyID.Text))
            {
                if (customerParty.EndpointID == null)
                {
                    customerCompanyID = "";
                }
                else if (string.IsNullOrWhiteSpace(customerParty.EndpointID.Text) || string.IsNullOrWhiteSpace(customerParty.EndpointID.SchemeID))
                {
                    customerCompanyID = "";
                }
                else
                {
                    customerCompanyID = customerParty.EndpointID.Text;
                    if (this.Tools.IsNumeric(customerParty.EndpointID.SchemeID))
                    {
                        customerCompanyID = this.FindCountryFromSchemID(customerParty.EndpointID.SchemeID) + customerCompanyID;
                    }
                    else
                    {
                        customerCompanyID = customerParty.EndpointID.SchemeID.Substring(0, 2) + customerCompanyID;
                    }
                }
            }
            else
            {
                customerCompanyID = customerParty.PartyTaxScheme.CompanyID.Text;
            }

            myCompanyID = this.Global.SocParam.VatNumber.Replace(".", "");

            if( string.IsNullOrWhiteSpace(myCompanyID)) {return false;  }

            //Insert the leading '0' if company is in Belgium
            if(myCompanyID.Length > 3)
            {
                // Only the "BE" prefix is normalised: "BE123456789" becomes "BE0123456789", while
                // a number already starting with "BE0" is kept, so both spellings compare equal
                // below.
                if( string.Compare(myCompanyID.Substring(0,2),"BE")==0)
                {
                    if( string.Compare(myCompanyID.Substring(2,1),"0") != 0 )
                    {
                        myCompanyID = myCompanyID.Substring(0, 2) + "0" + myCompanyID.Substring(2);
                    }
                }
            }

            if( string.IsNullOrWhiteSpace(supplierCompanyID) && string.IsNullOrWhiteSpace(customerCompanyID)) { return false; }

            //Insert the leading '0' if company is in Belgium
            if (string.IsNullOrWhiteSpace(supplierCompanyID) == false && supplierCompanyID.Length > 3)
            {
                if (string.Compare(supplierCompanyID.Substring(0, 2), "BE") == 0)
                {
                    if (string.Compare(supplierCompanyID.Substring(2, 1), "0") != 0)
                    {
                        supplierCompanyID = supplierCompanyID.Substring(0, 2) + "0" + supplierCompanyID.Substring(2);
                    }
                }
            }

            if (string.IsNullOrWhiteSpace(customerCompanyID) == false && customerCompanyID.Length > 3)
            {
                if (string.Compare(customerCompanyID.Substring(0, 2), "BE") == 0)
                {
                    if (string.Compare(customerCompanyID.Substring(2, 1), "0") != 0)
                    {
                        customerCompanyID = customerCompanyID.Substring(0, 2) + "0" + customerCompanyID.Substring(2);
                    }
                }
            }

            // The comparison is exact and case-sensitive after normalisation. A document that
            // names the company as neither party is still treated as a sale.
            if (string.Compare(myCompanyID, supplierCompanyID) == 0)
            {
                return true;
            }
            else  if (string.Compare(myCompanyID, customerCompanyID) == 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Returns the CSF number of the document party, looking it up by VAT number, then by name,
        /// and creating it if both fail; "" means it could be neither found nor created. A party
        /// without a name returns "" at once. The name is cut or padded to 40 characters and
        /// upper-cased for the name index, so names that differ only after 40 characters match the
        /// same record.
        /// </summary>
        private string FindReferenceParty(bool isSale, string bookYear, Party myParty)
        {

            string refThirdPart;
            string temp;
            if(myParty.PartyName != null && string.IsNullOrWhiteSpace(myParty.PartyName.Name) == false)
            {
                temp = myParty.PartyName.Name;
            }
            else
            {
                return "";
            }

            if (temp.Length < 40)
            {
                temp = temp.PadRight(40);
            }
            else
            {
                temp = temp.Substring(0, 40);
            }

            // The country comes from the CompanyID scheme, or from the CompanyID's first two
            // characters when no scheme is given, or else from the endpoint scheme. A leading
            // country prefix is then stripped from the ID, so "BE0123456789" with country "BE"
            // leaves "0123456789".
            string myCompanyID = "";
            string myCountry = "";

            if ( myParty.PartyTaxScheme != null && myParty.PartyTaxScheme.CompanyID != null && 
                string.IsNullOrWhiteSpace(myParty.PartyTaxScheme.CompanyID.Text) == false)
            {
                myCompanyID = myParty.PartyTaxScheme.CompanyID.Text;
                if (string.IsNullOrWhiteSpace(myParty.PartyTaxScheme.CompanyID.SchemeID) == false)
                {
                    if (this.Tools.IsNumeric(myParty.PartyTaxScheme.CompanyID.SchemeID))
                    {
                        myCountry = this.FindCountryFromSchemID(myParty.PartyTaxScheme.CompanyID.SchemeID);
                    }
                    else
                    {
                        myCountry = myParty.PartyTaxScheme.CompanyID.SchemeID.Substring(0, 2);
                    }
                }
                else 
                { 
                    myCountry = myParty.PartyTaxScheme.CompanyID.Text.Substring(0,2); 
                }
            }
            else if(myParty.EndpointID != null)
            {
                if( string.IsNullOrWhiteSpace(myParty.EndpointID.SchemeID) == false)
                {
                    if (this.Tools.IsNumeric(myParty.EndpointID.SchemeID))
                    {
                        myCountry = this.FindCountryFromSchemID(myParty.EndpointID.SchemeID);
                    }
                    else
                    {
                        myCountry = myParty.EndpointID.SchemeID.Substring(0, 2);
                    }
                }

                if( string.IsNullOrWhiteSpace(myParty.EndpointID.Text) == false)
                {
                    myCompanyID = myParty.EndpointID.Text;
                }
            }

            if( string.IsNullOrEmpty(myCompanyID)) { myCompanyID = ""; }

            // With an empty country, StartsWith("") is true and Substring(0) leaves the ID
            // unchanged.
            if( myCompanyID.StartsWith(myCountry))
            {
                myCompanyID = myCompanyID.Substring(myCountry.Length);
            }


            if (isSale == true)
            {
                if (string.IsNullOrWhiteSpace(myCompanyID) == false)
                {
                    // Customers within the VAT index range for "1" plus the country are scanned
                    // one by one, with each stored VATNUMBER stripped of dots and spaces. A stored
                    // "0123.456.789" thus matches the ID "0123456789", and the first match wins.
                    this.Global.DB.AddQuery("CSF", "SEEKCUSTREF", "VAT", "", 0, "1" + myCountry, "1" + myCountry, "");
                    this.Global.DB.ActivateQuery("SEEKCUSTREF");
                    this.Global.DB.MoveTop();

                    while (this.Global.DB.SelectionEof() == false)
                    {
                        if (this.Global.DB.GetStringValue("CSF->VATNUMBER").Replace(".", "").Replace(" ", "").Trim() == myCompanyID.Trim() && string.IsNullOrWhiteSpace(myCompanyID) == false)
                        {
                            refThirdPart = this.Global.DB.GetStringValue("CSF->NUMBER");
                            this.Global.DB.RemoveQuery("SEEKCUSTREF");

                            return refThirdPart;
                        }
                        this.Global.DB.MoveNext();
                    }
                    this.Global.DB.RemoveQuery("SEEKCUSTREF");
                }

                this.Global.DB.AddQuery("CSF", "SEEKCUSTREF", "NAME", "", 0, "1", "1", "");
                this.Global.DB.ActivateQuery("SEEKCUSTREF");
                this.Global.DB.MoveTop();
                // The name index is keyed by the type digit plus the upper-cased name padded to 40
                // characters.
                if (this.Global.DB.SeekKey("1" + temp.ToUpper()))
                {
                    refThirdPart = this.Global.DB.GetStringValue("CSF->NUMBER");
                    this.Global.DB.RemoveQuery("SEEKCUSTREF");

                    return refThirdPart;
                }

                this.Global.DB.MoveTop();

                // A new reference is derived from the name. If that key already belongs to another
                // customer, "" is returned instead of reusing it, and a CreateCustomer failure
                // also gives "".
                refThirdPart = this.Tools.CreateKeyRefFromName(temp);

                if( this.Global.DB.SeekKey("1" + refThirdPart) )
                {
                    refThirdPart = "";
                }
                else if ( !this.CreateCustomer(refThirdPart, myParty, bookYear))
                {
                    refThirdPart = "";
                }

                this.Global.DB.RemoveQuery("SEEKSUPREF");
                return refThirdPart;

            }


            // The supplier lookup follows the customer one with type "2", except that only dots,
            // not spaces, are removed from stored VAT numbers before comparing.
            if (string.IsNullOrWhiteSpace(myCompanyID) == false)
            {
                this.Global.DB.AddQuery("CSF", "SEEKSUPREF", "VAT", "", 0, "2" + myCountry, "2" + myCountry, "");
                this.Global.DB.ActivateQuery("SEEKSUPREF");
                this.Global.DB.MoveTop();

                while (this.Global.DB.SelectionEof() == false)
                {
                    if (this.Global.DB.GetStringValue("CSF->VATNUMBER").Replace(".", "").Trim() == myCompanyID.Trim())
                    {
                        refThirdPart = this.Global.DB.GetStringValue("CSF->NUMBER");
                        this.Global.DB.RemoveQuery("SEEKSUPREF");

                        return refThirdPart;
                    }
                    this.Global.DB.MoveNext();
                }
                this.Global.DB.RemoveQuery("SEEKSUPREF");
            }

            this.Global.DB.AddQuery("CSF", "SEEKSUPREF", "NAME", "", 0, "2", "2", "");
            this.Global.DB.ActivateQuery("SEEKSUPREF");
            this.Global.DB.MoveTop();
            if (this.Global.DB.SeekKey("2" + temp.ToUpper()))
            {
                refThirdPart = this.Global.DB.GetStringValue("CSF->NUMBER");
                this.Global.DB.RemoveQuery("SEEKSUPREF");

                return refThirdPart;
            }

            this.Global.DB.MoveTop();

            refThirdPart = this.Tools.CreateKeyRefFromName(temp);

            if (this.Global.DB.SeekKey("2" + refThirdPart))
            {
                refThirdPart = "";
            }
            else if (!this.CreateSupplier(refThirdPart, myParty, bookYear))
            {
                refThirdPart = "";
            }

            this.Global.DB.RemoveQuery("SEEKSUPREF");

            return refThirdPart;
        }

        /// <summary>
        /// Returns the default G/L account: the third party's DEFLTPOST when it is set in CSF,
        /// otherwise the "CPT" item of the sales or purchase parameter list, which may itself be
        /// empty.
        /// </summary>
        private string FindAccountGL(bool isSales, string refParty, bool isCreditNote)
        {
            string param;

            if (isSales == true)
            {
                param = this.Global.SocParam.GetParamValue("WBKSAUTOMATE.INVSALES").Trim();
            }
            else
            {
                param = this.Global.SocParam.GetParamValue("WBKSAUTOMATE.INVP").Trim();
            }

            string myCpt = this.Tools.GetItemValueInList(param, "CPT");

            if (isSales == true)
            {
                this.Global.DB.AddQuery("CSF", "SEEKCUSTGL", "NUMBER", "", 0, "1" + refParty, "1" + refParty, "");
                this.Global.DB.ActivateQuery("SEEKCUSTGL");
                this.Global.DB.MoveTop();
                if (this.Global.DB.SelectionReccount() > 0 && this.Global.DB.GetStringValue("CSF->DEFLTPOST").Trim() != "")
                {
                    myCpt = this.Global.DB.GetStringValue("CSF->DEFLTPOST");
                    this.Global.DB.RemoveQuery("SEEKCUSTGL");
                    return myCpt;
                }
                this.Global.DB.RemoveQuery("SEEKCUSTGL");
            }
            else
            {
                this.Global.DB.AddQuery("CSF", "SEEKSUPGL", "NUMBER", "", 0, "2" + refParty, "2" + refParty, "");
                this.Global.DB.ActivateQuery("SEEKSUPGL");
                this.Global.DB.MoveTop();
                if (this.Global.DB.SelectionReccount() > 0 && this.Global.DB.GetStringValue("CSF->DEFLTPOST").Trim() != "")
                {
                    myCpt = this.Global.DB.GetStringValue("CSF->DEFLTPOST");
                    this.Global.DB.RemoveQuery("SEEKCUSTGL");
                    return myCpt;
                }
                this.Global.DB.RemoveQuery("SEEKSUPGL");
            }

            return myCpt;
        }

        /// <summary>
        /// VAT code fallback for lines whose UBL category maps to nothing. It starts from the "VAT"
        /// item of the parameter list and replaces it with the third party's CSF VATCODE when that
        /// field exists and exactly one record matches. The field is returned even when blank, and
        /// TestDocument then reports 2009.
        /// </summary>
        private string FindThirdPartyVATCode(bool isSales, string refParty)
        {
            string vatCode;
            string tmpstr = "";
            if (isSales == true)
            {
                tmpstr = this.Global.SocParam.GetParamValue("WBKSAUTOMATE.INVSALES").Trim();
            }
            else
            {
                tmpstr = this.Global.SocParam.GetParamValue("WBKSAUTOMATE.INVP").Trim();
            }
            vatCode = this.Tools.GetItemValueInList(tmpstr, "VAT");

            if (this.Global.DB.FieldExist("CSF->VATCODE") == false)
            {
                return vatCode;
            }

            if (isSales == true)
            {
                this.Global.DB.AddQuery("CSF", "SEEKVATTP", "NUMBER", "", 0, "1" + refParty, "1" + refParty, "");
            }
            else
            {
                this.Global.DB.AddQuery("CSF", "SEEKVATTP", "NUMBER", "", 0, "2" + refParty, "2" + refParty, "");
            }


            this.Global.DB.ActivateQuery("SEEKVATTP");
            this.Global.DB.MoveTop();
            if (this.Global.DB.SelectionReccount() == 1)
            {
                this.Global.DB.RemoveQuery("SEEKVATTP");
                return this.Global.DB.GetStringValue("CSF->VATCODE");
            }
            this.Global.DB.RemoveQuery("SEEKVATTP");
            return vatCode;
        }

        /// <summary>
        /// Without a JournalCode the parameter list gives the journal ("NC" for credit notes, "DBK"
        /// otherwise), and DBK is not checked. With a code, the code is kept only when DBK holds
        /// the key of type 2 for sales or 0 for purchases, plus 1 for credit notes, followed by the
        /// code padded to 6. A sales credit note in "VNC" needs "3VNC   "; when the key is absent
        /// the result is "" and TestDocument reports 2006.
        /// </summary>
        private string FindJournal(bool isSale, string JournalCode, bool isCreditNote)
        {
            string param;
            string myJournal;
            int kindOfJnl;
            string currAlias = "";

            if (string.IsNullOrWhiteSpace(JournalCode))
            {
                if (isSale == true)
                {
                    param = this.Global.SocParam.GetParamValue("WBKSAUTOMATE.INVSALES").Trim();
                }
                else
                {
                    param = this.Global.SocParam.GetParamValue("WBKSAUTOMATE.INVP").Trim();
                }

                myJournal = "";
                if (isCreditNote == true)
                {
                    myJournal = this.Tools.GetItemValueInList(param, "NC");
                }
                else
                {
                    myJournal = this.Tools.GetItemValueInList(param, "DBK");
                }
            }
            else
            {
                kindOfJnl = -2;
                if (isSale == true)
                {
                    kindOfJnl = 2;
                }
                else
                {
                    kindOfJnl = 0;
                }


                if (isCreditNote)
                {
                    kindOfJnl += 1;
                }
                if (kindOfJnl < 0 || kindOfJnl > 3) { return ""; }

                currAlias = this.Global.DB.GetCurrentAlias();

                this.Global.DB.AddQuery("DBK", "SEEKJNL", "ID", "", 0, kindOfJnl.ToString() + JournalCode.PadRight(6), kindOfJnl.ToString() + JournalCode.PadRight(6), "");
                this.Global.DB.ActivateQuery("SEEKJNL");
                if (this.Global.DB.SelectionReccount() == 0)
                {
                    myJournal = "";
                }
                else
                {
                    myJournal = JournalCode;
                }
                this.Global.DB.RemoveQuery("SEEKJNL");
                this.Global.DB.ActivateAlias(currAlias);
            }
            return myJournal;
        }



        /// <summary>
        /// Maps the UBL tax category to an internal VAT code. For S, AA, AE and G, the category
        /// name is tried first against a fixed list, some entries depending on isSales. If that
        /// gives nothing, sales rules on the ID and the percentage apply, and AE also needs both
        /// parties' countries to be "BE". B, E and Z map to fixed codes, and any other ID returns
        /// "", leaving the fallback to the caller.
        /// </summary>
        private string FindInternalCodeFromPeppol(TaxCategory myTaxCategory, bool isSales, string vatCountryCust, string vatCountrySupp)
        {
            string allocVat = "";
            decimal myPercent;
            switch (myTaxCategory.ID.Text)
            {
                case "S":
                case "AA":
                case "AE":
                case "G":
                    switch (myTaxCategory.Name)
                    {
                        case "03":
                            if (isSales == false) { allocVat = "111104"; }
                            else allocVat = "211400";
                            break;
                        case "02":
                            if (isSales == false) { allocVat = "111103"; }
                            else allocVat = "211300";
                            break;
                        case "01":
                            if (isSales == false) { allocVat = "111101"; }
                            else allocVat = "211200";
                            break;
                        case "00":
                            if (isSales == false) { allocVat = "111100"; }
                            else allocVat = "211100";
                            break;


                        case "45":
                            allocVat = "212000";
                            break;
                        case "46/GO":
                            allocVat = "221000";
                            break;
                        case "46/TR":
                            allocVat = "221400";
                            break;
                        case "47/AS":
                            allocVat = "221100";
                            break;
                        case "47/TO":
                            allocVat = "221200";
                            break;
                        case "47/DI":
                            allocVat = "221300";
                            break;
                        case "44":
                            allocVat = "222000";
                            break;
                        case "00/44":
                            allocVat = "244600";
                            break;

                    }

                    if (allocVat != "") { break; }

                    // Percent is parsed with the installed UI culture's number format, so the
                    // accepted decimal separator depends on the machine. A missing or unparsable
                    // percentage throws here.
                    myPercent = decimal.Parse(myTaxCategory.Percent, CultureInfo.InstalledUICulture);

                    // A sales line of category S at exactly 21 takes the same code as the name
                    // "03" above. Percentages without a rule leave allocVat empty.
                    if (isSales == true && myTaxCategory.ID.Text == "S" && myPercent == 21) { allocVat = "211400"; }

                    // The AA rules pair the percentages 12, 6 and 0 with the same codes as the
                    // names "02", "01" and "00" on the sales side.
                    if( isSales == true && myTaxCategory.ID.Text == "AA" && myPercent == 12 ) { allocVat = "211300"; }
                    if (isSales == true && myTaxCategory.ID.Text == "AA" && myPercent == 6) { allocVat = "211200"; }
                    if (isSales == true && myTaxCategory.ID.Text == "AA" && myPercent == 0) { allocVat = "211100"; }

                    if (isSales == true && myTaxCategory.ID.Text == "AE" && vatCountryCust == "BE" && vatCountrySupp == "BE")
                    {
                        allocVat = "212000";
                    }

                    break;
                case "B":
                    allocVat = "212000";
                    break;
                case "E":
                    allocVat = "244300";
                    break;
                case "Z":
                    allocVat = "211100";
                    break;
            }


            return allocVat;
        }

        /// <summary>
        /// The central account comes from DBTools for type "1". When that gives none, the first ACF
        /// record whose book-year GLCENTRAL key starts with "C1" padded to 7 is taken. With no such
        /// record the result is "", which TestDocument reports as 2008.
        /// </summary>
        private string FindCentralCustomer(string reference, string bookYear)
        {
            string refIntFile = this.DBTools.FindCentralThirdParty("1", reference);

            if (string.IsNullOrWhiteSpace(refIntFile))
            {
                this.Global.DB.AddQuery("ACF", "SEEKCENTRAL", "GLCENTRAL" + this.Global.SocParam.SigIndiceOfYear(this.Tools.YearVal(bookYear)), "", 0, "C1".PadRight(7), "C1".PadRight(7), "");
                this.Global.DB.ActivateQuery("SEEKCENTRAL");
                this.Global.DB.MoveTop();
                if (this.Global.DB.SelectionReccount() == 0)
                {
                    refIntFile = "";
                    this.Global.DB.RemoveQuery("SEEKCENTRAL");
                }
                else
                {
                    refIntFile = this.Global.DB.GetStringValue("ACF->NUMBER");
                    this.Global.DB.RemoveQuery("SEEKCENTRAL");
                }
            }
            return refIntFile;

        }

        /// <summary>
        /// Works like FindCentralCustomer for type "2", with the fallback key "S1".
        /// </summary>
        private string FindCentralSupplier(string reference, string bookYear)
        {
            string refIntFile = this.DBTools.FindCentralThirdParty("2", reference);
            

            if (string.IsNullOrWhiteSpace(refIntFile))
            {
                this.Global.DB.AddQuery("ACF", "SEEKCENTRAL", "GLCENTRAL" + this.Global.SocParam.SigIndiceOfYear(this.Tools.YearVal(bookYear)), "", 0, "S1".PadRight(7), "S1".PadRight(7), "");
                this.Global.DB.ActivateQuery("SEEKCENTRAL");
                this.Global.DB.MoveTop();
                if (this.Global.DB.SelectionReccount() == 0)
                {
                    refIntFile = "";
                    this.Global.DB.RemoveQuery("SEEKCENTRAL");
                }
                else
                {
                    refIntFile = this.Global.DB.GetStringValue("ACF->NUMBER");
                    this.Global.DB.RemoveQuery("SEEKCENTRAL");
                }
            }
            return refIntFile;
        }

        private string FindCentralThirdParty(string reference, string bookYear, bool isSales)
        {
            if (isSales == true)
            {
                return this.FindCentralCustomer(reference, bookYear);
            }
            else
            {
                return this.FindCentralSupplier(reference, bookYear);
            }
        }


        private bool CreateCustomer(string reference, Party customerParty, string bookYear)
        {
            Logger.Log myLog = null;
            return CreateCustomer(reference, customerParty, bookYear, ref myLog);
        }

        /// <summary>
        /// Needs a "C1" central account to exist. It returns true without changes if the customer
        /// number is already taken, and false if any write throws, the new record then deleted.
        /// </summary>
        private bool CreateCustomer(string reference, Party customerParty, string bookYear, ref Logger.Log myLog)
        {
            // The central account is resolved before anything is written, so when no "C1" account
            // exists, CSF stays untouched.
            this.Global.DB.AddQuery("ACF", "SEEKCENTRAL", "GLCENTRAL" + this.Global.SocParam.SigIndiceOfYear(this.Tools.YearVal(bookYear)), "", 0, "C1".PadRight(7), "C1".PadRight(7), "");
            this.Global.DB.ActivateQuery("SEEKCENTRAL");
            this.Global.DB.MoveTop();
            if (this.Global.DB.SelectionReccount() == 0)
            {
                this.Global.DB.RemoveQuery("SEEKCENTRAL");
                return false;
            }
            string centralThirdPary = this.Global.DB.GetStringValue("ACF->NUMBER");
            this.Global.DB.RemoveQuery("SEEKCENTRAL");

            this.Global.DB.AddQuery("CSF", "SEEKCSF", "NUMBER", "", 0, "1" + reference, "1" + reference, "");
            this.Global.DB.ActivateQuery("SEEKCSF");
            this.Global.DB.MoveTop();
            // An existing customer under this reference counts as success and nothing is changed.
            if (this.Global.DB.SelectionReccount() > 0)
            {
                this.Global.DB.RemoveQuery("SEEKCSF");
                return true;
            }


            // Fields are written by bare name into the record that RecordAdd just added. An
            // exception anywhere, for example a null PostalAddress when StreetName is read,
            // deletes that record again.
            try
            {
                this.Global.DB.RecordAdd("CSF", ref myLog);
                this.Global.DB.PutFieldValue("TYPE", "1");
                this.Global.DB.PutFieldValue("NUMBER", reference);
                this.Global.DB.PutFieldValue("NAME1", customerParty.PartyName.Name);
                this.Global.DB.PutFieldValue("ADRESS1", customerParty.PostalAddress.StreetName);
                string myCompanyID;
                bool isVAT = false;
                myCompanyID = "";

                string myCountry = "";
                // A tax-scheme CompanyID sets VATCAT "1" and takes its country from its own first
                // two characters. An endpoint ID sets VATCAT "3" and takes its country from the
                // scheme.
                if (customerParty.PartyTaxScheme != null && customerParty.PartyTaxScheme.CompanyID != null && 
                    string.IsNullOrWhiteSpace(customerParty.PartyTaxScheme.CompanyID.Text) == false)
                {
                    myCompanyID = customerParty.PartyTaxScheme.CompanyID.Text;
                    isVAT = true;
                    myCountry = myCompanyID.Substring(0, 2);
                }
                else if(customerParty.EndpointID.SchemeID != null )
                {
                    if (this.Tools.IsNumeric(customerParty.EndpointID.SchemeID))
                    {
                        myCountry = this.FindCountryFromSchemID(customerParty.EndpointID.SchemeID);
                    }
                    else
                    {
                        myCountry = customerParty.EndpointID.SchemeID.Substring(0, 2);
                    }

                    if (string.IsNullOrWhiteSpace(customerParty.EndpointID.Text) == false)
                    {
                        myCompanyID = customerParty.EndpointID.Text;
                    }
                }

                if (string.IsNullOrWhiteSpace(myCompanyID) == false)
                {
                    // Numeric IDs are formatted only for Belgium: ten digits such as "0123456789"
                    // become "0123.456.789", while other countries store the number as given. A
                    // prefixed ID drops its two letters, and "BE" followed by ten digits is
                    // formatted the same way.
                    if( this.Tools.IsNumeric(myCompanyID))
                    {
                        if (myCountry is string && myCountry == "BE")
                        {
                            if (myCompanyID.Length == 10)
                            {
                                this.Global.DB.PutFieldValue("VATNUMBER", myCompanyID.Substring(0, 4) + "." + myCompanyID.Substring(4, 3) + "." + myCompanyID.Substring(7, 3));
                            }
                            else
                            {
                                this.Global.DB.PutFieldValue("VATNUMBER", "0" + myCompanyID.Substring(0, 3) + "." + myCompanyID.Substring(4, 3) + "." + myCompanyID.Substring(7, 3));
                            }
                        }
                        else
                        {
                            this.Global.DB.PutFieldValue("VATNUMBER", myCompanyID);
                        }
                    }
                    else
                    {
                        switch (myCompanyID.Substring(0, 2))
                        {
                            case "BE":
                                if (myCompanyID.Substring(2).Trim().Length == 10)
                                {
                                    this.Global.DB.PutFieldValue("VATNUMBER", myCompanyID.Substring(2, 4) + "." + myCompanyID.Substring(6, 3) + "." + myCompanyID.Substring(9, 3));
                                }
                                else
                                {
                                    this.Global.DB.PutFieldValue("VATNUMBER", "0" + myCompanyID.Substring(0, 3) + "." + myCompanyID.Substring(4, 3) + "." + myCompanyID.Substring(7, 3));
                                }
                                break;
                            default:
                                this.Global.DB.PutFieldValue("VATNUMBER", myCompanyID.Substring(2));
                                break;
                        }
                    }

                    if (isVAT == true)
                    {
                        this.Global.DB.PutFieldValue("VATCAT", "1");
                    }
                    else
                    {
                        this.Global.DB.PutFieldValue("VATCAT", "3");
                    }
                }

                // Country, postal code and city are copied only when present. An absent part of
                // the address leaves that field as RecordAdd created it.
                if (customerParty != null && customerParty.PostalAddress != null && customerParty.PostalAddress.Country != null &&
                    customerParty.PostalAddress.Country.IdentificationCode != null &&
                    string.IsNullOrWhiteSpace(customerParty.PostalAddress.Country.IdentificationCode.Text) == false)
                {
                    this.Global.DB.PutFieldValue("COUNTRY", customerParty.PostalAddress.Country.IdentificationCode.Text);
                }

                if (customerParty != null && customerParty.PostalAddress != null && customerParty.PostalAddress.PostalZone != null &&
                    string.IsNullOrWhiteSpace(customerParty.PostalAddress.PostalZone) == false)
                {
                    this.Global.DB.PutFieldValue("ZIPCODE", customerParty.PostalAddress.PostalZone);
                }

                if (customerParty != null && customerParty.PostalAddress != null && customerParty.PostalAddress.CityName != null &&
                    string.IsNullOrWhiteSpace(customerParty.PostalAddress.CityName) == false)
                {
                    this.Global.DB.PutFieldValue("CITY", customerParty.PostalAddress.CityName);
                }

                // Links the new customer to the "C1" central account found at the start.
                this.Global.DB.PutFieldValue("CENTRAL", centralThirdPary);

                return true;
            }
            catch
            {
                this.Global.DB.RecordDelete("CSF", ref myLog);
                return false;
            }
        }

        private bool CreateSupplier(string reference, Party supplierParty, string bookYear)
        {
            Logger.Log myLog = null;
            return CreateSupplier(reference, supplierParty, bookYear, ref myLog);
        }

        /// <summary>
        /// Follows the same steps as CreateCustomer for type "2" and the "S1" central account, with
        /// every write logged. Here an absent EndpointID is checked for, and the numeric test looks
        /// only at the ID's first two characters.
        /// </summary>
        private bool CreateSupplier(string reference, Party supplierParty, string bookYear, ref Logger.Log myLog)
        {
            this.Global.DB.AddQuery("ACF", "SEEKCENTRAL", "GLCENTRAL" + this.Global.SocParam.SigIndiceOfYear(this.Tools.YearVal(bookYear)), "", 0, "S1".PadRight(7), "S1".PadRight(7), "");
            this.Global.DB.ActivateQuery("SEEKCENTRAL");
            this.Global.DB.MoveTop();
            if (this.Global.DB.SelectionReccount() == 0)
            {
                this.Global.DB.RemoveQuery("SEEKCENTRAL");
                return false;
            }

            string sIntFile = this.Global.DB.GetStringValue("ACF->NUMBER");
            this.Global.DB.RemoveQuery("SEEKCENTRAL");

            this.Global.DB.AddQuery("CSF", "SEEKCSF", "NUMBER", "", 0, "2" + reference, "2" + reference, "");
            this.Global.DB.ActivateQuery("SEEKCSF");
            this.Global.DB.MoveTop();
            if (this.Global.DB.SelectionReccount() > 0)
            {
                this.Global.DB.RemoveQuery("SEEKCSF");
                return true;
            }


            try
            {
                this.Global.DB.RecordAdd("CSF", ref myLog);
                this.Global.DB.PutFieldValue("TYPE", "2", ref myLog);
                this.Global.DB.PutFieldValue("NUMBER", reference, ref myLog);
                this.Global.DB.PutFieldValue("NAME1", supplierParty.PartyName.Name, ref myLog);
                this.Global.DB.PutFieldValue("ADRESS1", supplierParty.PostalAddress.StreetName, ref myLog);
                string myCompanyID;
                string myCountry = "";
                bool isVAT = false;
                myCompanyID = "";
                if (supplierParty.PartyTaxScheme != null && supplierParty.PartyTaxScheme.CompanyID != null && 
                    string.IsNullOrWhiteSpace(supplierParty.PartyTaxScheme.CompanyID.Text) == false)
                {
                    myCompanyID = supplierParty.PartyTaxScheme.CompanyID.Text;
                    myCountry = myCompanyID.Substring(0, 2);
                    isVAT = true;
                }
                else if (supplierParty.EndpointID != null)
                {
                    if (string.IsNullOrWhiteSpace(supplierParty.EndpointID.SchemeID) == false)
                    {
                        if (this.Tools.IsNumeric(supplierParty.EndpointID.SchemeID))
                        {
                            myCountry = this.FindCountryFromSchemID(supplierParty.EndpointID.SchemeID);
                        }
                        else
                        {
                            myCountry = supplierParty.EndpointID.SchemeID.Substring(0, 2);
                        }
                    }

                    if (string.IsNullOrWhiteSpace(supplierParty.EndpointID.Text) == false)
                    {
                        myCompanyID = supplierParty.EndpointID.Text;
                    }
                }

                if (string.IsNullOrWhiteSpace(myCompanyID) == false)
                {
                    if (this.Tools.IsNumeric(myCompanyID.Substring(0, 2)))
                    {
                        if (myCountry is string && myCountry == "BE")
                        {
                            if (myCompanyID.Trim().Length == 10)
                            {
                                this.Global.DB.PutFieldValue("VATNUMBER", myCompanyID.Substring(0, 4) + "." + myCompanyID.Substring(4, 3) + "." + myCompanyID.Substring(7, 3));
                            }
                            else
                            {
                                this.Global.DB.PutFieldValue("VATNUMBER", "0" + myCompanyID.Substring(0, 3) + "." + myCompanyID.Substring(4, 3) + "." + myCompanyID.Substring(7, 3));
                            }
                        }
                        else
                        {
                            this.Global.DB.PutFieldValue("VATNUMBER", myCompanyID);
                        }
                    }
                    else
                    {
                        switch (myCompanyID.Substring(0, 2))
                        {
                            case "BE":
                                if (myCompanyID.Substring(2).Trim().Length == 10)
                                {
                                    this.Global.DB.PutFieldValue("VATNUMBER", myCompanyID.Substring(2, 4) + "." + myCompanyID.Substring(6, 3) + "." + myCompanyID.Substring(9, 3));
                                }
                                else
                                {
                                    this.Global.DB.PutFieldValue("VATNUMBER", "0" + myCompanyID.Substring(0, 3) + "." + myCompanyID.Substring(4, 3) + "." + myCompanyID.Substring(7, 3));
                                }
                                break;
                            default:
                                this.Global.DB.PutFieldValue("VATNUMBER", myCompanyID.Substring(2));
                                break;
                        }
                    }

                    if (isVAT == true)
                    {
                        this.Global.DB.PutFieldValue("VATCAT", "1");
                    }
                    else
                    {
                        this.Global.DB.PutFieldValue("VATCAT", "3");
                    }
                }

                if (supplierParty != null && supplierParty.PostalAddress != null && supplierParty.PostalAddress.Country != null &&
                    supplierParty.PostalAddress.Country.IdentificationCode != null &&
                    string.IsNullOrWhiteSpace(supplierParty.PostalAddress.Country.IdentificationCode.Text) == false)
                {
                    this.Global.DB.PutFieldValue("COUNTRY", supplierParty.PostalAddress.Country.IdentificationCode.Text, ref myLog);
                }

                if (supplierParty != null && supplierParty.PostalAddress != null && supplierParty.PostalAddress.PostalZone != null &&
                    string.IsNullOrWhiteSpace(supplierParty.PostalAddress.PostalZone) == false)
                {
                    this.Global.DB.PutFieldValue("ZIPCODE", supplierParty.PostalAddress.PostalZone, ref myLog);
                }

                if (supplierParty != null && supplierParty.PostalAddress != null && supplierParty.PostalAddress.CityName != null &&
                    string.IsNullOrWhiteSpace(supplierParty.PostalAddress.CityName) == false)
                {
                    this.Global.DB.PutFieldValue("CITY", supplierParty.PostalAddress.CityName, ref myLog);
                }

                this.Global.DB.PutFieldValue("CENTRAL", sIntFile, ref myLog);
                return true;
            }
            catch
            {
                this.Global.DB.RecordDelete("CSF", ref myLog);
                return false;
            }

        }

        /// <summary>
        /// Overload without a log.
        /// </summary>
        private string SaveInvoiceFiles(string fileName, int bookYear, string journal, string period,
                                        string docNumber, string pdfBase64,
                                        string thirdPary, string invDate)
        {
            Logger.Log myLog = null;
            return SaveInvoiceFiles(fileName, bookYear, journal, period, docNumber, pdfBase64,
                                        thirdPary, invDate, ref myLog);
        }

        /// <summary>
        /// Stores the imported XML and its embedded PDF in the invoice folder under
        /// GetInvoiceFileName's name, and returns that name, or "" after any exception. With the
        /// scan module it also copies the original to the VI originals folder, logging a failed
        /// copy only, and writes a "&lt;name&gt;.PDF.XML" stamp of the document's allocation. A
        /// null pdfBase64 makes Convert.FromBase64String throw after the XML copy, so the method
        /// returns "" with the XML already saved.
        /// </summary>
        private string SaveInvoiceFiles(string fileName, int bookYear, string journal, string period,
                                        string docNumber, string pdfBase64, 
                                        string thirdPary, string invDate, ref Logger.Log myLog)
        {
            string dir = "";
            string invoiceFileName = "";

            dir = this.Global.SocParam.GetInvoicePath(bookYear, journal, true);
            invoiceFileName = this.Global.SocParam.GetInvoiceFileName(journal, period, docNumber);


            string destinationDir;

            // VIOriginalPath is used without its trailing backslash; when it is blank, the
            // company's Document\Originals folder is used.
            if (string.IsNullOrWhiteSpace(this.Global.VIOriginalPath))
            {
                destinationDir = this.Global.SocParam.PathName + @"\Document\Originals";
            }
            else
            {
                destinationDir = this.Global.VIOriginalPath;
                if (destinationDir.EndsWith(@"\"))
                {
                    destinationDir = destinationDir.Substring(0, destinationDir.LastIndexOf(@"\"));
                }
            }

            try
            {
                if (this.Global.SocParam.IsScanModule &&
                    this.Tools.CheckAndCreateDir(destinationDir) == true)
                {
                    try
                    {
                        System.IO.File.Copy(fileName, destinationDir + @"\" + fileName.Substring(fileName.LastIndexOf('\\') + 1), true);
                        if (myLog != null) { myLog.AddValue("VI_Originals", "done"); }
                    }
                    catch (Exception excep)
                    {
                        if (myLog != null) { myLog.AddValue("VI_Originals", string.Format("Can not copy to VI Originals : {0}", excep.Message)); }
                    }
                }

                // Existing copies are overwritten, and an existing PDF is deleted before the new
                // bytes are written.
                System.IO.File.Copy(fileName, dir + @"\" + invoiceFileName + ".XML", true);
                byte[] pdfBytes = System.Convert.FromBase64String(pdfBase64);
                dir = dir + @"\" + invoiceFileName + ".PDF";
                if (System.IO.File.Exists(dir))
                {
                    System.IO.File.Delete(dir);
                    if (myLog != null) { myLog.AddValue("delete_file", dir); }
                }


                System.IO.File.WriteAllBytes(dir, pdfBytes);
                if (myLog != null) { myLog.AddValue("write_file", dir); }

                if (this.Global.SocParam.IsScanModule)
                {
                    string batchID;

                    // BatchID is the name of the folder holding the source file, as in
                    // SendFileToVI. A bare file name is used whole.
                    if (fileName.LastIndexOf('\\') >= 0)
                    {
                        batchID = fileName.Substring(0, fileName.LastIndexOf("\\"));
                    }
                    else
                    {
                        batchID = fileName;
                    }

                    if (batchID.LastIndexOf('\\') >= 0)
                    {
                        batchID = batchID.Substring(batchID.LastIndexOf("\\") + 1);
                    }

                    ClassXML classXml = new ClassXML();
                    classXml.CreateXmlFile(dir + ".XML", System.Text.Encoding.UTF8);
                    classXml.AddParentNode("Document", null);
                    classXml.AddSingleNode("FileVersion", "2.5", null);
                    classXml.AddParentNode("ProcessingInformation", null);
                    classXml.AddSingleNode("Status", "USERENCODED", null);
                    classXml.AddSingleNode("BackupFileName", fileName, null);
                    classXml.CloseParentNode(); //ProcessingInformation
                    classXml.AddParentNode("AttributionInformation", null);
                    classXml.AddSingleNode("AttributedSupplierName", thirdPary, null);
                    classXml.AddSingleNode("AttributedInvoiceNumer", docNumber, null);
                    classXml.AddSingleNode("AttributedInvoiceDate", invDate, null);


                    classXml.CloseParentNode(); //AttributionInformation
                    classXml.AddParentNode("SourceInformation", null);
                    classXml.AddParentNode("PriteRix", null);
                    classXml.AddSingleNode("TreatmendDate", System.DateTime.Now.ToString("dd/MM/yyyy"), null);
                    classXml.AddSingleNode("BatchID", batchID, null);
                    classXml.CloseParentNode(); //PriteRix
                    classXml.CloseParentNode(); //SourceInformation
                    classXml.AddParentNode("UserStamps", null);

                    classXml.AddParentNode("UserDefinedStamp", null);
                    classXml.AddSingleNode("Id", "VI_STAMP_STAMP_ACCOUNTING_ALLOCATION", null);
                    classXml.AddSingleNode("TypeStamp", "STAMP", null);
                    classXml.AddSingleNode("Resolution", "0", null);
                    classXml.AddSingleNode("RecPos", "827,0,1177,100", null);
                    classXml.AddSingleNode("UserCreate", "PriteRix", null);
                    classXml.AddSingleNode("DateCreate", DateTime.Now.ToString("dd/MM/yyy-hh:mm:ss"), null);

                    classXml.AddParentNode("AccountingAllocation", null);

                    // Selects this document's ACT records through the JNL key: the journal padded
                    // to 6, the year value, the period and the document number padded left to 8.
                    this.Global.DB.AddQuery("ACT", "TRTVIACT", "JNL", "", 0, journal.PadRight(6) + this.Tools.ValYear(bookYear) + period + docNumber.PadLeft(8), journal.PadRight(6) + this.Tools.ValYear(bookYear) + period + docNumber.PadLeft(8), "");
                    this.Global.DB.ActivateQuery("TRTVIACT");
                    this.Global.DB.MoveTop();
                    while (this.Global.DB.SelectionEof() == false)
                    {
                        // Every record of the document is flagged ISDOC where the field exists,
                        // before the filter below.
                        if (this.Global.DB.FieldExist("ACT->ISDOC")) { this.Global.DB.PutFieldValue("ACT->ISDOC", true); }
                        // Only document-type "3" records whose order is not "VAT" become
                        // allocation lines, that is, the item lines and the ristourne. Amounts are
                        // printed as absolute values with DC "C" when negative and "D" otherwise,
                        // so a sales line of -100 appears as 100 with C.
                        if (this.Global.DB.GetStringValue("ACT->DOCTYPE") == "3" && 
                                        !this.Global.DB.GetStringValue("ACT->DOCORDER").Equals("VAT"))
                        {
                            List<ClassXMLAttribute> attrList = new List<ClassXMLAttribute>();
                            attrList.Add(new ClassXMLAttribute("AccountGL", this.Global.DB.GetStringValue("ACT->ACCOUNTGL")));
                            attrList.Add(new ClassXMLAttribute("AmountEur", Converter.DecimalToString(Math.Abs(this.Global.DB.GetDecimalValue("ACT->AMOUNTEUR")))));
                            attrList.Add(new ClassXMLAttribute("Comment", this.Global.DB.GetStringValue("ACT->COMMENT")));
                            if (this.Global.DB.GetDecimalValue("ACT->AMOUNTEUR") < 0)
                            {
                                attrList.Add(new ClassXMLAttribute("DC", "C"));
                            }
                            else
                            {
                                attrList.Add(new ClassXMLAttribute("DC", "D"));
                            }

                            // The VAT attribute falls back to VATIMPUT when the record has no
                            // VATCODE.
                            if (string.IsNullOrWhiteSpace(this.Global.DB.GetStringValue("ACT->VATCODE"))) 
                            { attrList.Add(new ClassXMLAttribute("VAT", this.Global.DB.GetStringValue("ACT->VATIMPUT"))); }
                            else { attrList.Add(new ClassXMLAttribute("VAT", this.Global.DB.GetStringValue("ACT->VATCODE"))); }

                            classXml.AddSingleNode("AccountingAllocationLine", "", attrList);
                            attrList.Clear();
                        }
                        this.Global.DB.MoveNext();
                    }
                    this.Global.DB.RemoveQuery("TRTVIACT");
                    classXml.CloseParentNode(); //AccountingAllocation
                    classXml.CloseParentNode(); //UserDefinedStamp

                    // The analytical stamp is added only for analytical companies that have ANT
                    // records for the document. For each record it lists the non-empty ZONANA
                    // account of every plan whose section type is "AT".
                    if (this.Global.SocParam.IsAnalytical)
                    {
                        this.Global.DB.AddQuery("ANT", "TRTVIANT", "JNL", "", 0, journal.PadRight(6) + this.Tools.ValYear(bookYear) + period + docNumber.PadLeft(8), journal.PadRight(6) + this.Tools.ValYear(bookYear) + period + docNumber.PadLeft(8), "");
                        this.Global.DB.ActivateQuery("TRTVIANT");
                        this.Global.DB.MoveTop();

                        if (this.Global.DB.SelectionReccount() > 0)
                        {

                            classXml.AddParentNode("UserDefinedStamp", null);
                            classXml.AddSingleNode("Id", "VI_STAMP_STAMP_ANALYTICAL", null);
                            classXml.AddSingleNode("TypeStamp", "STAMP", null);
                            classXml.AddSingleNode("Resolution", "0", null);
                            classXml.AddSingleNode("RecPos", "0,0,350,100", null);
                            classXml.AddSingleNode("UserCreate", "PriteRix", null);
                            classXml.AddSingleNode("DateCreate", DateTime.Now.ToString("dd/MM/yyy-hh:mm:ss"), null);

                            classXml.AddParentNode("Analytical", null);
                            while (this.Global.DB.SelectionEof() == false)
                            {
                                List<ClassXMLAttribute> attrList = new List<ClassXMLAttribute>();
                                attrList.Add(new ClassXMLAttribute("Allocatedtotal", Converter.DecimalToString(this.Global.DB.GetDecimalValue("ANT->AMOUNTEUR"))));
                                classXml.AddParentNode("AnalyticalLine", attrList);
                                for (int lp = 1; lp <= this.Global.SocParam.AnalyticalPlansCount; lp++)
                                {
                                    if (this.Global.SocParam.AnalyticalSectionType(lp).Equals("AT"))
                                    {
                                        attrList = new List<ClassXMLAttribute>();
                                        if (!string.IsNullOrWhiteSpace(this.Global.DB.GetStringValue("ANT->ZONANA" + lp.ToString())))
                                        {
                                            attrList.Add(new ClassXMLAttribute("Type", lp.ToString()));
                                            attrList.Add(new ClassXMLAttribute("Number", this.Global.DB.GetStringValue("ANT->ZONANA" + lp.ToString())));
                                            classXml.AddSingleNode("AnalyticalAccount", "", attrList);
                                        }
                                    }
                                }
                                classXml.CloseParentNode(); //AnalyticalLine
                                this.Global.DB.MoveNext();
                            }
                            classXml.CloseParentNode(); //Analytical
                            classXml.CloseParentNode(); //UserDefinedStamp
                        }
                    }

                    classXml.CloseParentNode(); //UserStamps
                    classXml.CloseParentNode(); //Document
                    classXml.SaveXmlFile();
                    classXml.CloseXmlFile();
                    if (myLog != null) { myLog.AddValue("create_file", dir + ".XML"); }
                }
                return invoiceFileName;

            }
            catch (Exception excep)
            {
                if (myLog != null) { myLog.AddValue("Save_invoice_files", "failed - " + excep.Message); }
                return "";
            }
        }

        private void TryToMatch(string type, string reference, string comment, string vcs, string entryRef,
            decimal amount, string currency, int matchto)
        {
            Logger.Log myLog = null;
            TryToMatch(type, reference, comment, vcs, entryRef, amount, currency, matchto, ref myLog);
        }

        /// <summary>
        /// Searches the open ACT entries of the same third party (key type plus reference) for one
        /// whose AMOUNTEUR is the exact negative of amount, has no MATCHNO, and whose comment
        /// contains the structured communication, the document number or the document reference.
        /// The first hit is matched with the record at matchto through MatchClass. Only a blank or
        /// EUR currency is compared.
        /// </summary>
        private void TryToMatch(string type, string reference, string comment, string vcs, string entryRef, 
                                decimal amount, string currency, int matchto, ref Logger.Log myLog)
        {
            int idx= 0;
            string vcsPlus3;
            MatchClass myMatch = new MatchClass();
            myMatch.Global = this.Global;

            this.Global.DB.AddQuery("ACT", "SEEKMATCH", "OPEN", "", 0, type + reference, type + reference, "NOCOMMENT");
            this.Global.DB.ActivateQuery("SEEKMATCH");
            this.Global.DB.MoveTop();
            while(this.Global.DB.SelectionEof()==false)
            {
                if( string.IsNullOrWhiteSpace(currency) || currency.Trim()=="EUR")
                {
                    if( amount == this.Global.DB.GetDecimalValue("ACT->AMOUNTEUR") * -1 &&
                        string.IsNullOrWhiteSpace(this.Global.DB.GetStringValue("ACT->MATCHNO")) )
                    {
                        // A valid VCS is tried in three spellings: "123456789012",
                        // "123/4567/89012" and "+++123/4567/89012+++". A token counts only at the
                        // start of the comment followed by a space, or surrounded by spaces, so
                        // one that ends the comment without a trailing space is not found.
                        if (this.Tools.IsValidVCS(vcs))
                        {
                            if(this.Global.DB.GetStringValue("ACT->COMMENT").IndexOf(vcs + " ") == 0 || this.Global.DB.GetStringValue("ACT->COMMENT").Contains(" " + vcs + " "))
                            {
                                idx = this.Global.DB.RecNo();
                                break;
                            }
                            vcsPlus3 = vcs.Substring(0, 3) + "/" + vcs.Substring(3, 4) + "/" + vcs.Substring(7, 5);
                            if( this.Global.DB.GetStringValue("ACT->COMMENT").IndexOf(vcsPlus3 + " ") == 0 || this.Global.DB.GetStringValue("ACT->COMMENT").Contains(" " + vcsPlus3 + " "))
                            {
                                idx = this.Global.DB.RecNo();
                                break;
                            }
                            vcsPlus3 = "+++" + vcsPlus3 + "+++";
                            if (this.Global.DB.GetStringValue("ACT->COMMENT").IndexOf(vcsPlus3 + " ") == 0 || this.Global.DB.GetStringValue("ACT->COMMENT").Contains(" " + vcsPlus3 + " "))
                            {
                                idx = this.Global.DB.RecNo();
                                break;
                            }
                        }

                        // The document number is tried next, then the reference passed as comment,
                        // with the same spacing rule.
                        if (this.Global.DB.GetStringValue("ACT->COMMENT").IndexOf(entryRef + " ") == 0 || this.Global.DB.GetStringValue("ACT->COMMENT").Contains(" " + entryRef + " "))
                        {
                            idx = this.Global.DB.RecNo();
                            break;
                        }

                        if (this.Global.DB.GetStringValue("ACT->COMMENT").IndexOf(comment + " ") == 0 || this.Global.DB.GetStringValue("ACT->COMMENT").Contains(" " + comment + " "))
                        {
                            idx = this.Global.DB.RecNo();
                            break;
                        }
                    }
                }
                this.Global.DB.MoveNext();
            }

            // idx stays 0 when nothing matches, and then nothing is marked. Otherwise both records
            // are marked through MarkUnMarkTrans2 after positioning ACT on each, and MatchEntries
            // then runs on the marked records.
            if( idx > 0 )
            {
                this.Global.DB.ActivateAlias("ACT");
                this.Global.DB.MoveAbsolute(idx);
                myMatch.MarkUnMarkTrans2(idx);
                this.Global.DB.MoveAbsolute(matchto);
                myMatch.MarkUnMarkTrans2(matchto);
                myMatch.MatchEntries(ref myLog);
                return;
            }
        }



        /// <summary>
        /// Tells whether the journal exists as either type of the sales pair ("2", "3") or of the
        /// purchase pair ("0", "1"). The code is trimmed but not padded, unlike the padded keys in
        /// FindTypeOfJnl.
        /// </summary>
        private bool JournalExist(string journal, bool isSales)
        {
            //DBK
            this.Global.DB.AddQuery("DBK", "SEEKDBK", "ID", "", 0, "", "", "NOCOMMENT");
            this.Global.DB.ActivateQuery("SEEKDBK");
            this.Global.DB.MoveTop();

            if (isSales)
            {
                if (this.Global.DB.SeekKey("2" + journal.Trim()))
                {
                    return true;
                }
                else if(this.Global.DB.SeekKey("3" + journal.Trim()))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                if (this.Global.DB.SeekKey("0" + journal.Trim()))
                {
                    return true;
                }
                else if(this.Global.DB.SeekKey("1" + journal.Trim()))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        #endregion Private methodes




        
        /// <summary>
        /// Tests without a journal code, so FindJournal falls back to the parameter list.
        /// </summary>
        public bool TestDocument(string pathDocument)
        {
            return this.TestDocument(pathDocument, "");
        }

        public bool TestDocument(string PathInvoice, bool isCN)
        {
            return this.TestDocument(PathInvoice, "", isCN);
        }

        /// <summary>
        /// Checks a file the way ImportDocument would, without writing accounting entries, although
        /// a customer not yet in CSF may be created. It checks existence (1001), loadable XML
        /// (1000) and a root of Invoice or CreditNote (1002), then runs the full validation.
        /// LastErrorMessage is cleared on success and otherwise holds the first failing code.
        /// </summary>
        public bool TestDocument(string pathDocument, string Journalcode)
        {
            if (File.Exists(pathDocument) == false)
            {
                this.LastErrorMessage = string.Format("1001#File {0} not found!", pathDocument);
                return false;
            }

            XmlDocument myDoc = new XmlDocument();
            myDoc.XmlResolver = null;

            try
            {
                myDoc.Load(pathDocument);
            }
            catch (Exception excep)
            {
                this.LastErrorMessage = string.Format("1000#Can not load file {0} : {1}", pathDocument, excep.Message);
                this.Tools.CloseXMLDocument(ref myDoc);
                return false;
            }

            switch (myDoc.DocumentElement.Name)
            {
                case "Invoice":
                    if (this.TestDocument(pathDocument, Journalcode, false) == true)
                    {
                        this.LastErrorMessage = "";
                        this.Tools.CloseXMLDocument(ref myDoc);
                        return true;
                    }
                    this.Tools.CloseXMLDocument(ref myDoc);
                    return false;
                case "CreditNote":
                    if (this.TestDocument(pathDocument, Journalcode, true) == true)
                    {
                        this.LastErrorMessage = "";
                        this.Tools.CloseXMLDocument(ref myDoc);
                        return true;
                    }
                    this.Tools.CloseXMLDocument(ref myDoc);
                    return false;
                default:
                    this.LastErrorMessage = string.Format("1002#File {0} is not a valid file", pathDocument);
                    this.Tools.CloseXMLDocument(ref myDoc);
                    return false;
            }
        }

        /// <summary>
        /// Deserializes the file as the given kind and validates it, turning a structure error into
        /// 1003. The stream is opened outside the try, and reader and stream are closed on both
        /// paths.
        /// </summary>
        public bool TestDocument(string pathInvoice, string JournalCode, bool isCN)
        {
            System.Xml.Serialization.XmlSerializer serializer;

            if (isCN == false)
            {
                serializer = new System.Xml.Serialization.XmlSerializer(typeof(Invoice));
            }
            else
            {
                serializer = new System.Xml.Serialization.XmlSerializer(typeof(CreditNote));
            }

            FileStream fs = new FileStream(pathInvoice, FileMode.Open);
            XmlReader reader = new XmlTextReader(fs) { XmlResolver = null };

            Invoice I;
            CreditNote CN;
            DocumentUbl myDocument;
            try
            {
                if (isCN == false)
                {
                    I = (Invoice)serializer.Deserialize(reader);
                    myDocument = new DocumentUbl(I);
                }
                else
                {
                    CN = (CreditNote)serializer.Deserialize(reader);
                    myDocument = new DocumentUbl(CN);
                }
            }
            catch (Exception excep)
            {
                this.LastErrorMessage = this.ErrorMessage(1003) + " : " + excep.Message;
                return false;
            }
            finally
            {
                reader.Close();
                fs.Close();
            }

            return this.TestDocument(myDocument, JournalCode, isCN);
        }

        /// <summary>
        /// Runs, in order, the checks ImportDocument relies on, and returns false with the first
        /// failing code in LastErrorMessage. Only the final VAT-account check carries on after a
        /// failure and leaves 2010. The party lookup inside can create a missing customer in CSF.
        /// </summary>
        private bool TestDocument(DocumentUbl myDoc, string JournalCode, bool isCN)
        {
            bool retValue = true;
            List<TVAArray> tabVatArray = new List<TVAArray>();
            // A locked dossier is reported with code 2001, the same code as a missing book year.
            if (this.Global.SocParam.IsDossierLocked == true)
            {
                this.LastErrorMessage = this.ErrorMessage(2001);
                return false;
            }

            if (myDoc != null)
            {
                // Document numbers longer than 8 characters are rejected with 2025; the ACT query
                // key and the DOCHEAD and DOCDET records pad the number to 8 characters.
                if (myDoc.ID == null || string.IsNullOrWhiteSpace(myDoc.ID.Text) ||
                    myDoc.ID.Text.Length > 8)
                {
                    this.LastErrorMessage = this.ErrorMessage(2025); return false;
                }
            }


            // Only EUR documents are accepted. This checks the document currency, and the
            // currencies of both totals are checked further down, all failing with 2015.
            if (string.IsNullOrWhiteSpace(myDoc.DocumentCurrencyCode.Text) || string.Compare(myDoc.DocumentCurrencyCode.Text.Trim().ToUpper(), "EUR") != 0)
            {
                this.LastErrorMessage = this.ErrorMessage(2015);
                return false;
            }

            string bookYear = this.Global.SocParam.FindBookYearFromDate(myDoc.IssueDate);

            if (String.IsNullOrWhiteSpace(bookYear))
            {
                this.LastErrorMessage = this.ErrorMessage(2001);
                return false;
            }

            // The book year found from IssueDate must not be archived (2002), and the date must
            // fall within a period of it (2003).
            if (this.Global.SocParam.IsBookYearArchive(this.Tools.YearVal(bookYear)) == true)
            {
                this.LastErrorMessage = this.ErrorMessage(2002);
                return false;
            }

            string period = this.Global.SocParam.FindPeriodFromDate(myDoc.IssueDate, bookYear);

            if (string.IsNullOrWhiteSpace(period))
            {
                this.LastErrorMessage = this.ErrorMessage(2003);
                return false;
            }

            bool isSales = this.CheckIfSalesInvoice(myDoc.AccountingSupplierParty.Party, myDoc.AccountingCustomerParty.Party);

            if (isSales == true)
            {
                // The closed-period list holds separate SALES and PURCHASES items. A period number
                // below the closed value is rejected with 2012, so period 02 fails when SALES is
                // 03.
                if( Convert.ToInt32(period.Trim()) < Convert.ToInt32(this.Tools.GetItemValueInList(this.Global.SocParam.PeriodClosed(this.Tools.YearVal(bookYear)),"SALES")))
                {
                    this.LastErrorMessage = this.ErrorMessage(2012);
                    return false;
                }
            }
            else if (Convert.ToInt32(period.Trim()) < Convert.ToInt32(this.Tools.GetItemValueInList(this.Global.SocParam.PeriodClosed(this.Tools.YearVal(bookYear)), "PURCHASES")))
            {
                this.LastErrorMessage = this.ErrorMessage(2012);
                return false;
            }


            // Purchase documents get past the period check but are rejected here with 2016.
            if (isSales == false)
            {
                this.LastErrorMessage = this.ErrorMessage(2016);
                return false;
            }


            // Reference Third Party
            string referenceParty;

            if (isSales == true)
            {
                referenceParty = this.FindReferenceParty(isSales, bookYear, myDoc.AccountingCustomerParty.Party);
            }
            else
            {
                referenceParty = this.FindReferenceParty(isSales, bookYear, myDoc.AccountingSupplierParty.Party);
            }

            // FindReferenceParty returns "" when the party has no name or can be neither found nor
            // created, which is error 2004.
            if (string.IsNullOrWhiteSpace(referenceParty))
            {
                this.LastErrorMessage = this.ErrorMessage(2004);
                return false;
            }


           
            // Journal
            string journal, accountgl, account, intFileName, docnum, tmpstr;
            journal = this.FindJournal(isSales, JournalCode, isCN);
            accountgl = this.FindAccountGL(isSales, referenceParty, isCN);


            docnum = myDoc.ID.Text;

            if (string.IsNullOrWhiteSpace(journal))
            {
                this.LastErrorMessage = this.ErrorMessage(2006);
                return false;
            }

            string typeOfJnl = this.FindTypeOfJnl(isSales, journal);


            string alreadyInDB;
            // A duplicate adds four '#'-separated fields after the message: journal, number, book
            // year and the text returned by CheckIfDocExist. ImportDocument copies them into its
            // result, and the outer ImportDocument skips SendFileToVI for code 2007.
            if(this.DBTools.CheckIfDocExist(bookYear, journal, docnum, out alreadyInDB))
            {
                this.LastErrorMessage = this.ErrorMessage(2007) + "#" + journal + "#" + docnum + "#" + bookYear + "#" + alreadyInDB;
                return false;
            }


            // The central account must exist (2008). The third party (type "1" or "2") must not be
            // locked (2013), and neither may the central account (type "3", 2014).
            intFileName = this.FindCentralThirdParty(referenceParty, bookYear, isSales);
            if (string.IsNullOrWhiteSpace(intFileName))
            {
                this.LastErrorMessage = this.ErrorMessage(2008);
                return false;
            }

            if(isSales)
            {
                if (this.Tools.IsAccountLocked(referenceParty.Trim(), "1") == true)
                {
                    this.LastErrorMessage = this.ErrorMessage(2013);
                    return false;
                }
            }
            else
            {
                if (this.Tools.IsAccountLocked(referenceParty.Trim(), "2") == true)
                {
                    this.LastErrorMessage = this.ErrorMessage(2013);
                    return false;
                }
            }

            if (this.Tools.IsAccountLocked(intFileName.Trim(), "3") == true)
            {
                this.LastErrorMessage = this.ErrorMessage(2014);
                return false;
            }

            if (string.IsNullOrWhiteSpace(myDoc.LegalMonetaryTotal.TaxExclusiveAmount.CurrencyID) || 
                string.Compare(myDoc.LegalMonetaryTotal.TaxExclusiveAmount.CurrencyID.Trim().ToUpper(), "EUR") != 0)
            {
                this.LastErrorMessage = this.ErrorMessage(2015); return false;
            }

            if (string.IsNullOrWhiteSpace(myDoc.LegalMonetaryTotal.TaxInclusiveAmount.CurrencyID) ||
                 string.Compare(myDoc.LegalMonetaryTotal.TaxInclusiveAmount.CurrencyID.Trim().ToUpper(), "EUR") != 0)
            {
                this.LastErrorMessage = this.ErrorMessage(2015); return false;
            }

            decimal HTAmount;
            decimal TTCAmount;

            HTAmount = Converter.GetDecimal(myDoc.LegalMonetaryTotal.TaxExclusiveAmount.Text);
            TTCAmount = Converter.GetDecimal(myDoc.LegalMonetaryTotal.TaxInclusiveAmount.Text);

            if (isSales == false)
            {
                HTAmount *= -1;
                TTCAmount *= -1;
            }
            decimal TotalRistourne;
            decimal RistournePourcent;

            // Here the ristourne percentage only decides whether a CPTRIST account must be
            // configured (2019); its value is not used again.
            if( myDoc.LegalMonetaryTotal.AllowanceTotalAmount != null)
            {
                TotalRistourne = Converter.GetDecimal(myDoc.LegalMonetaryTotal.AllowanceTotalAmount.Text);
                RistournePourcent = (TotalRistourne / (HTAmount + TotalRistourne)) * 100;
            }
            else
            {
                TotalRistourne = 0;
                RistournePourcent = 0;
            }

            if (RistournePourcent != 0 && String.IsNullOrWhiteSpace(this.FindRistourneAccountGL(isSales)))
            {
                this.LastErrorMessage = this.ErrorMessage(2019);
                return false;
            }

            TaxTotal myTaxTotal;
            TaxSubtotal myTaxSubTotal;
            string internalVATCode;


            foreach (DocumentUblLine myLine in myDoc.DocumentUblLine)
            {
                // For each line, the first non-empty GeneralAccount must exist in the book year's
                // ACF (2018). Without one the default account is used, which must not be empty
                // (2005). Whichever account is chosen must not be locked (2014).
                HTAmount = Converter.GetDecimal(myLine.LineExtensionAmount.Text);
                TTCAmount = Converter.GetDecimal(myLine.TaxTotal.TaxAmount.Text);
                tmpstr = "";
                if (myLine.Item.AdditionalItemProperty != null)
                {
                    foreach (AdditionalItemProperty myProperty in myLine.Item.AdditionalItemProperty)
                    {
                        if (string.IsNullOrWhiteSpace(myProperty.Name) == false && string.Compare(myProperty.Name, "GeneralAccount", true) == 0 &&
                                !string.IsNullOrWhiteSpace(myProperty.Value.ToString()))
                        {
                            tmpstr = myProperty.Value.ToString();
                            break;
                        }
                    }

                    if (!string.IsNullOrWhiteSpace(tmpstr))
                    {
                        if (this.CheckIfGLAccountExist(tmpstr, bookYear) == false)
                        {
                            this.LastErrorMessage = this.ErrorMessage(2018);
                            return false;
                        }
                    }
                }

                if (string.IsNullOrWhiteSpace(tmpstr)) { account = accountgl; }
                else { account = tmpstr; }

                if (string.IsNullOrWhiteSpace(account))
                {
                    this.LastErrorMessage = this.ErrorMessage(2005);
                    return false;
                }


                if (this.Tools.IsAccountLocked(account.Trim(), "3") == true)
                {
                    this.LastErrorMessage = this.ErrorMessage(2014);
                    return false;
                }

                if (myLine.Item.AdditionalItemProperty != null)
                {
                    // Analytical imputation
                    foreach (AdditionalItemProperty myProperty in myLine.Item.AdditionalItemProperty)
                    {
                        int analyticNumber;
                        string analyticAccount;

                        // Each CostAccountN must name a plan from 1 to AnalyticalPlansCount
                        // (2021). The line account must be analytical for that plan (2020), and
                        // the cost account must exist in ANF (2022).
                        if (!string.IsNullOrWhiteSpace(myProperty.Name) && myProperty.Name.StartsWith("CostAccount") &&
                            !string.IsNullOrWhiteSpace(myProperty.Value))
                        {
                            analyticNumber = Converter.ToInt32(myProperty.Name.Substring("CostAccount".Length));
                            if (analyticNumber <= 0 || analyticNumber > this.Global.SocParam.AnalyticalPlansCount)
                            {
                                this.LastErrorMessage = this.ErrorMessage(2021);
                                return false;
                            }
                            analyticAccount = myProperty.Value;

                            if (!this.AccountGLIsAnalytique(account, analyticNumber, bookYear))
                            {
                                this.LastErrorMessage = this.ErrorMessage(2020);
                                return false;
                            }

                            if( this.AnaAccountExist(analyticNumber, analyticAccount) == false)
                            {
                                this.LastErrorMessage = this.ErrorMessage(2022);
                                return false;
                            }

                        }
                    }
                }

                if (isSales == false)
                {
                    HTAmount *= -1;
                    TTCAmount *= -1;
                }
                TTCAmount += HTAmount;

                // The VAT code is resolved as in ImportDocument and must not be empty when the
                // line has a category (2009). Lines without a category are grouped under "".
                myTaxTotal = myLine.TaxTotal;
                myTaxSubTotal = new TaxSubtotal();
                foreach (TaxSubtotal tstTS in myTaxTotal.TaxSubtotal)
                {
                    myTaxSubTotal = tstTS;
                }

                internalVATCode = "";
                if (myTaxSubTotal.TaxCategory == null)
                {
                    myTaxSubTotal.TaxCategory = new TaxCategory();
                }

                if (myTaxSubTotal.TaxCategory.ID == null)
                {
                    myTaxSubTotal.TaxCategory.ID = new UBL.ID();
                }

                if (string.IsNullOrEmpty(myTaxSubTotal.TaxCategory.ID.Text))
                {
                    myTaxSubTotal.TaxCategory.ID.Text = "";
                }

                if (string.IsNullOrWhiteSpace(myTaxSubTotal.TaxCategory.Name))
                {
                    myTaxSubTotal.TaxCategory.Name = "";
                }

                if (myTaxSubTotal.TaxCategory.ID.Text.Trim() != "" || myTaxSubTotal.TaxCategory.Name.Trim() != "")
                {
                    internalVATCode = this.FindInternalCodeFromPeppol(myTaxSubTotal.TaxCategory, isSales,
                                this.FindCountryFromEndpoint(myDoc.AccountingCustomerParty.Party),
                                this.FindCountryFromEndpoint(myDoc.AccountingSupplierParty.Party));

                    if (string.IsNullOrWhiteSpace(internalVATCode))
                    {
                        internalVATCode = this.FindThirdPartyVATCode(isSales, referenceParty);
                    }

                    if (string.IsNullOrWhiteSpace(internalVATCode))
                    {
                        this.LastErrorMessage = this.ErrorMessage(2009);
                        return false;
                    }
                }

                // Only the codes in tabVatArray are used below; the accumulated amounts play no
                // part in the checks.
                if (isSales)
                {
                    this.AddVatData(ref tabVatArray, internalVATCode, TTCAmount, HTAmount);
                }
                else
                {
                    this.AddVatData(ref tabVatArray, internalVATCode, TTCAmount * -1, HTAmount * -1);
                }
            }

            // Every VAT code known in CODEVAT needs a central VAT account for the journal type and
            // book year. A missing one sets 2010, but the loop carries on over the remaining
            // codes.
            foreach (TVAArray tmpArray in tabVatArray)
            {
                this.Global.DB.AddQuery("CODEVAT", "SEEKVAT", "CODE", "", 0, tmpArray.TVACODE, tmpArray.TVACODE, "");
                this.Global.DB.ActivateQuery("SEEKVAT");
                this.Global.DB.MoveTop();
                if (this.Global.DB.SelectionReccount() > 0)
                {
                    string allocVat = this.DBTools.FindCentralVat(tmpArray.TVACODE, typeOfJnl, bookYear);
                    if (string.IsNullOrWhiteSpace(allocVat))
                    {
                        this.LastErrorMessage = this.ErrorMessage(2010);
                        retValue = false;
                    }
                }
            }

            return retValue;
        }


        /// <summary>
        /// Returns false when the company is not analytical, when the plan is out of range, or when
        /// the account is found in ACF and its ISANALYT character for the plan is not "1"; "101"
        /// fails for plan 2. In every other case, an account not found included, it returns true.
        /// </summary>
        private bool AccountGLIsAnalytique(string accountGL, int anaPlan, string bookyear)
        {
            string mydbName = this.Global.DB.GetCurrentAlias();
            if (this.Global.SocParam.IsAnalytical == false) { return false; }

            int myPlan = Converter.ToInt32(anaPlan);
            if (myPlan <= 0 || myPlan > this.Global.SocParam.AnalyticalPlansCount) { return false; }


            this.Global.DB.AddQuery("ACF", "SEEKISANA", "GLNUMBER" + this.Global.SocParam.SigIndiceOfYear(bookyear).ToString(), "", 0, "3", "3", "");
            this.Global.DB.ActivateQuery("SEEKISANA");
            this.Global.DB.MoveTop();

            if (this.Global.DB.SeekKey("3" + accountGL.PadRight(8)) && this.Global.DB.GetStringValue("ACF->ISANALYT").Substring(myPlan - 1, 1) != "1")
            {
                this.Global.DB.RemoveQuery("SEEKISANA");
                this.Global.DB.ActivateAlias(mydbName);
                return false;
            }


            this.Global.DB.RemoveQuery("SEEKISANA");
            return true;
        }

        /// <summary>
        /// Looks up the analytical account by plan number plus the upper-cased account, so plan 2
        /// and "ab12" seek "2AB12". The previous alias is restored either way.
        /// </summary>
        private bool AnaAccountExist(int anaPlan, string account)
        {
            string mydbName = this.Global.DB.GetCurrentAlias();

            this.Global.DB.AddQuery("ANF", "SEEKANA", "NUMBER", "", 0, anaPlan.ToString(), anaPlan.ToString(), "NOCOMMENT");
            this.Global.DB.ActivateQuery("SEEKANA");
            this.Global.DB.MoveTop();

            if (this.Global.DB.SeekKey(anaPlan.ToString() + account.ToUpper()))
            {
                this.Global.DB.RemoveQuery("SEEKANA");
                this.Global.DB.ActivateAlias(mydbName);
                return true;
            }

            this.Global.DB.RemoveQuery("SEEKANA");
            this.Global.DB.ActivateAlias(mydbName);
            return false;
        }

        /// <summary>
        /// Seeks the G/L account in the book year's ACF index with the key "3" plus the account
        /// padded to 8. The previous alias is restored either way.
        /// </summary>
        private bool CheckIfGLAccountExist(string myaccount, string mybookyear)
        {
            string tmpdb = this.Global.DB.GetCurrentAlias();
            this.Global.DB.AddQuery("ACF", "SEEKGLCPT", "GLNUMBER" + this.Global.SocParam.SigIndiceOfYear(mybookyear), "", 0, "3", "3", "NOCOMMENT");
            this.Global.DB.ActivateQuery("SEEKGLCPT");
            this.Global.DB.MoveTop();

            if (this.Global.DB.SeekKey("3" + myaccount.PadRight(8)))
            {
                this.Global.DB.RemoveQuery("SEEKGLCPT");
                this.Global.DB.ActivateAlias(tmpdb);
                return true;
            }

            this.Global.DB.RemoveQuery("SEEKGLCPT");
            this.Global.DB.ActivateAlias(tmpdb);
            return false;
        }

        /// <summary>
        /// Builds "code#text" for LastErrorMessage, and unlisted numbers get "Error". All codes are
        /// four digits, so Substring(0, 4) reads the code back and Substring(4) starts at the '#'.
        /// </summary>
        private string ErrorMessage(int errorNum)
        {
            string retValue = " ";
            switch (errorNum)
            {
                case 1000:
                    retValue = "Directory not found";
                    break;
                case 1001:
                    retValue = "File not found";
                    break;
                case 1002:
                    retValue = "File is not a valide file";
                    break;
                case 1003:
                    retValue = "Bad file structure";
                    break;
                case 2001:
                    retValue = "Bookyear not found";
                    break;
                case 2002:
                    retValue = "Bookyear archived";
                    break;
                case 2003:
                    retValue = "Period not found";
                    break;
                case 2004:
                    retValue = "Can not find Third Party reference";
                    break;
                case 2005:
                    retValue = "No General Ledger Account found";
                    break;
                case 2006:
                    retValue = "Can not find Journal";
                    break;
                case 2007:
                    retValue = "Document already exists";
                    break;
                case 2008:
                    retValue = "Can not find Third Party CentralID";
                    break;
                case 2009:
                    retValue = "No VAT Code Found";
                    break;
                case 2010:
                    retValue = "Can not find VAT General Ledger Account";
                    break;

                case 2011:
                    retValue = "Folder is locked";
                    break;

                case 2012:
                    retValue = "Period is closed";
                    break;

                case 2013:
                    retValue = "Third party is locked";
                    break;

                case 2014:
                    retValue = "General Ledger Account is locked";
                    break;

                case 2015:
                    retValue = "Only invoice in Euro are allowed";
                    break;

                case 2016:
                    retValue = "Only sales invoice are allowed";
                    break;
                case 2017:
                    retValue = "Warning: Document not send to Connect";
                    break;
                case 2018:
                    retValue = "General Ledger define in the Invoice file doesn't exist in Accounting";
                    break;
                case 2019:
                    retValue = "No General Ledger Account define for discount";
                    break;
                case 2020:
                    retValue = "Bad Analytical imputation (General Ledger Account not analytical or cost account dimension not defined for this general ledger account)";
                    break;
                case 2021:
                    retValue = "Bad Analytical dimension";
                    break;
                case 2022:
                    retValue = "Bad Cost Account (Cost account doen't exist)";
                    break;
                case 2023:
                    retValue = "Error when writing cost accounting";
                    break;
                case 2024:
                    retValue = "Error when create Intrastat data";
                    break;
                case 2025:
                    retValue = "Bad invoice number";
                    break;

                default:
                    retValue = "Error";
                    break;
            }

            return errorNum.ToString() + "#" + retValue;
        }

        /// <summary>
        /// One entry per VAT code: BaseAmount sums the line nets, and VatAmount sums the inclusive
        /// amounts minus the exclusive ones. Being a struct, it is copied on every read from the
        /// list, which AddVatData handles by storing the changed copy back.
        /// </summary>
        private struct TVAArray
        {
            public string TVACODE;
            public decimal BaseAmount;
            public decimal VatAmount;
        }
    }
}
