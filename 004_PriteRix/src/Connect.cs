/*
 * Links accounting entries to documents on a remote Connect service and keeps a per-company COT
 * table recording that link. UpdateFileCOT first writes or finds the entry's COT record through
 * UpdateCOTFile, then opens or reuses a cached client session and reads the entry's data through
 * GetACTValue. It then groups the entry's archive files with SortedFiles and UpdateTab and
 * uploads, combines or soft-deletes them. Document and page ids are kept both in COT->DOCID and in
 * an XML sidecar beside each file, written by SaveWinBooksConnectInfo and read by
 * GetWinBooksConnectInfo. Most methods save the active alias and reactivate it before returning;
 * UpdateCOTFile leaves COT active for its caller.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms.VisualStyles;
using Newtonsoft.Json;
using WinBooksConnect;

namespace PriteRix
{
    public class Connect
    {
        /// <summary>
        /// File-type codes passed to UpdateFileCOT as fileType. Only CONNECT_BankStatement,
        /// CONNECT_Payslip and CONNECT_Invoice get past its first check; the other codes make it
        /// return CONNECT_BadUser at once.
        /// </summary>
        public const int CONNECT_Report = 0;

        public const int CONNECT_BankStatement = 1;

        public const int CONNECT_Payslip = 2;

        public const int CONNECT_Invoice = 5;

        public const int CONNECT_Other = 9;

        /// <summary>
        /// Returned by UpdateFileCOT for an unsupported fileType, next to its other results: 0 when
        /// done and 1 when failed.
        /// </summary>
        public const int CONNECT_BadUser = -1;

        /// <summary>
        /// Pipe-delimited list of upper-case extensions that UpdateFileCOT will send. The lookup
        /// wraps the extension in pipes, so ".TIF" matches only "|.TIF|" and not the start of
        /// "|.TIFF|". A file with no extension looks up "||", which the list does not contain.
        /// </summary>
        public const string EXT_FILE_ON_CONNECT = "|.PDF|.DOC|.DOCX|.XLSX|.XLS|.ODS|.ODT|.PNG|.JPG|.JPEG|.BMP|.TIF|.TIFF|.XML|";

        /// <summary>
        /// Error codes as carried in Result.ErrorCode. GetErrorMessage casts the int to short and
        /// then to this enum, and maps each named value to a Msgt index; for example,
        /// BadLoginPassword goes to 80 and FileNotReady to 190. Codes with no name here keep the
        /// service's own message.
        /// </summary>
        public enum ErrorType : short
        {
            None = -1,
            BadLoginPassword = 0,
            TokenExpired = 1,
            FolderDoesntExists = 2,
            FileDoesntExists = 3,
            DocumentDoesntExists = 4,
            CompanyDoesntExists = 5,
            CreationFolder = 6,
            BadUpdateFormatStatus = 7,
            BadUpdateFormatAmount = 8,
            BadUpdateFormatPayment = 9,
            BadUpdateFormatType = 10,
            BadUpdateFormatFolderId = 11,
            DocumentIdDoesntExists = 12,
            NoParameters = 13,
            InvalidParameters = 14,
            CreationBankAccount = 15,
            FileNotReady = 16
        }

        /// <summary>
        /// Selects which client call SendToConnectOnly makes. Each value maps to exactly one client
        /// method, and the string arguments of SendToConnectOnly are used or ignored according to
        /// that call.
        /// </summary>
        private enum TypeOfSend : short
        {
            UploadBankStatementByQueryString,
            UploadPage,
            UploadInvoiceWithoutFile,
            UpdateDocumentByQueryString,
            UpdatePageOcr,
            UpdateBankStatetementFileByQueryString,
            UploadPayslipFileByQueryString,
            UpdatePayslipFileByQueryString,
            UpdateReportFileByQueryString,
            UploadReportFileWithoutFile,
            UploadPayslipFileWithoutFile,
            UploadReportFileByQueryString,
            UpdateDocumentBasic,
            CombineDocuments,
            UploadBankStatementWithoutFile,
        }

        /// <summary>
        /// Set by the caller before use. It supplies the DB layer (Global.DB) and the company
        /// parameters (Global.SocParam) that most methods here read, and GetLoginPwd hands it on to
        /// UserExt.
        /// </summary>
        private Global global;

        /// <summary>
        /// Helper object set by the caller. It holds the stored Connect token, client id, client
        /// secret and base URL, and it provides the list, path and value helpers used throughout.
        /// </summary>
        public Tools Tools { get { return tools; } set { tools = value; } }

        public Global Global { get { return global; } set { global = value; } }

        private Tools tools;

        /// <summary>
        /// Session cache shared between UpdateFileCOT calls. While isConnected is true and WbksCon
        /// is not null, a later call skips login and company selection and reuses the same client.
        /// </summary>
        private bool isConnected = false;
        private WinBooksConnect.WinBooksConnect WbksCon;

        /// <summary>
        /// Passing false makes the next UpdateFileCOT build a new client and log in again.
        /// </summary>
        public void SetIsConnected(bool value)
        {
            isConnected = value;
        }

        /// <summary>
        /// Overload that runs the full UpdateFileCOT without logging, by passing a null log.
        /// </summary>
        public int UpdateFileCOT(ref string errorMessage, string DbkCode, string dbktype, string DocNumber, string Bookyear, string Period, string docId, bool toUpdate, bool toDelete, string fileNotes, string fileDirectory, string fileKeywords, int fileType, bool reattrib = false)
        {
            Classes.Logger.Log myLog = null;
            return UpdateFileCOT(ref errorMessage, DbkCode, dbktype, DocNumber, Bookyear, Period, docId, toUpdate, toDelete, fileNotes, fileDirectory, fileKeywords, fileType, ref myLog, reattrib);
        }
        /// <summary>
        /// Synchronises one accounting entry with the remote service. It returns -1 for an
        /// unsupported fileType, 1 when the session, an upload, a deletion or the final call fails,
        /// and 0 otherwise. The reattrib flag is passed to UpdateCOTFile as byId, so the COT record
        /// is then sought by document id instead of by journal key. The docId argument is only used
        /// for that seek, because it is overwritten from COT-&gt;DOCID once connected.
        /// </summary>
        public int UpdateFileCOT(ref string errorMessage, string DbkCode, string dbktype, string DocNumber, string Bookyear, string Period, string docId, bool toUpdate, bool toDelete, string fileNotes, string fileDirectory, string fileKeywords, int fileType, ref Classes.Logger.Log myLog, bool reattrib = false)
        {
            string cur_ALIAS = null;
            WinBooksConnect.Result result = null;

            string companyName = null;
            string duedate = null;
            string amount = null;
            string vat_no = null;
            string refAccountName = null;
            string datedoc = null;
            string curr = null;
            string paymentReference = null;
            int paymentStatus = 0;
            string reference = null;
            string bankAccountIban = null;
            string bankAccountBic = null;
            bool connectToCompany = false;
            string thirdCode = null;

            string login = null;
            string pwd = null;
            string ocr = null; // page xml containing ocr data
            string page_id = string.Empty; // IdPage WinBooks Connect
            string[] arrKeywords = null;
            // filesList receives the sorted archive file names of the entry. filesConnect is
            // rebuilt from that list by UpdateTab, with one tFileConnect per base name.
            System.Collections.Generic.IList<string> filesList = new System.Collections.Generic.List<string>();
            System.Collections.Generic.IList<tFileConnect> filesConnect = new System.Collections.Generic.List<tFileConnect>();
            // date_Start and cur_date build the [#year#] value sent with invoice uploads, in the
            // block that follows the delete branch.
            string date_Start = string.Empty;
            string cur_date = string.Empty;
            if (!string.IsNullOrEmpty(fileKeywords))
                arrKeywords = fileKeywords.Split(';');
            // The bool & evaluates both sides, which gives the same result as && here because each
            // operand is a plain comparison. Example: fileType 0 (report) or 9 (other) returns -1
            // before the COT table is touched.
            if (fileType != CONNECT_BankStatement & fileType != CONNECT_Payslip & fileType != CONNECT_Invoice) // Not supported yet
                return CONNECT_BadUser;
            // Saved before UpdateCOTFile, which activates COT and leaves it active, so that the
            // exit paths can reactivate the caller's alias.
            cur_ALIAS = Global.DB.GetCurrentAlias();
            // Runs before any connection attempt. The COT record is therefore created or refreshed
            // with the toUpdate and toDelete flags even when login later fails. It also leaves COT
            // active with its SEEKLINE query positioned on that record, and the later COT->DOCID
            // reads and PutFieldValue calls rely on that position.
            UpdateCOTFile(DbkCode, dbktype, DocNumber, Bookyear, Period, docId, toUpdate, toDelete, ref myLog, reattrib);
            // A new client is built only when there is no cached session. Otherwise everything
            // down to the isConnected test is skipped.
            if (!isConnected || WbksCon == null)
            {
                WbksCon = new WinBooksConnect.WinBooksConnect();
                // With no stored token, or with a token missing access_token or token_type, the
                // code falls back to logging in with a login and password.
                if (Tools.ConnectToken == null || string.IsNullOrWhiteSpace(Tools.ConnectToken.access_token) || string.IsNullOrWhiteSpace(Tools.ConnectToken.token_type))
                {
                    if (myLog != null)
                        myLog.AddValue("ConnectToken", "null");
                    // The client's default credentials are replaced by GetLoginPwd with the user's
                    // stored ones when any are configured.
                    login = WbksCon.GetDefaultLogin();
                    pwd = WbksCon.GetDefaultPassword();
                    GetLoginPwd(ref login, ref pwd);
                    // Only both values being empty counts as "no credentials"; a login with an
                    // empty password still goes on to Login. A new Result with IsSuccess false is
                    // built here so that the IsSuccess test below takes its failure branch.
                    if (string.IsNullOrEmpty(login) && string.IsNullOrEmpty(pwd))
                    {
                        isConnected = false;
                        result = new WinBooksConnect.Result();
                        result.IsSuccess = false;
                    }
                    else
                    {
                        // Without both a client id and a client secret, the client is switched
                        // with SetApplication(0); otherwise the configured pair is set.
                        if (string.IsNullOrWhiteSpace(Tools.ConnectClientId) || string.IsNullOrWhiteSpace(Tools.ConnectClientSecret))
                        {
                            WbksCon.SetApplication(0);
                        }
                        else
                        {
                            WbksCon.SetClientId(Tools.ConnectClientId);
                            WbksCon.SetClientSecret(Tools.ConnectClientSecret);
                        }

                        result = WbksCon.Login(login, pwd);
                    }
                }
                else
                {
                    if (myLog != null)
                        myLog.AddValue("ConnectToken", "not null");
                    if (string.IsNullOrWhiteSpace(Tools.ConnectClientId) || string.IsNullOrWhiteSpace(Tools.ConnectClientSecret))
                    {
                        if (myLog != null)
                            myLog.AddValue("ConnectSetApplication", "0");
                        WbksCon.SetApplication(0);
                    }
                    else
                    {
                        WbksCon.SetClientId(Tools.ConnectClientId);
                        WbksCon.SetClientSecret(Tools.ConnectClientSecret);
                        if (myLog != null)
                            myLog.AddValue("ConnectSetApplication", "Set Client Id and client Secret");
                    }

                    // A configured base URL is passed together with the token. Otherwise only the
                    // token, its type and expires_in are given.
                    if (!string.IsNullOrWhiteSpace(Tools.ConnectBaseUrl))
                    {
                        result = WbksCon.SetAccessTokenAndBaseUrl(Tools.ConnectToken.access_token, Tools.ConnectToken.token_type, Tools.ConnectToken.expires_in, Tools.ConnectBaseUrl);
                        if (myLog != null)
                            myLog.AddValue("Connect_AccessToken", "Set Access Token And Base URL");
                    }
                    else
                    {
                        result = WbksCon.SetAccessToken(Tools.ConnectToken.access_token, Tools.ConnectToken.token_type, Tools.ConnectToken.expires_in);
                        if (myLog != null)
                            myLog.AddValue("Connect_AccessToken", "Set Access Token");
                    }
                }

                if (result.IsSuccess)
                {
                    // The company id comes from the WBConnect company parameter and falls back to
                    // the client's default when that parameter is empty. Setting connectToCompany
                    // enables the error reporting at the end of the method.
                    companyName = Global.SocParam.GetParamValue("WBConnect");
                    if (string.IsNullOrEmpty(companyName))
                        companyName = WbksCon.GetDefaultCompanyId();
                    result = WbksCon.ConnectToCompany(companyName);
                    connectToCompany = true;
                    // Only a successful company selection marks the session as connected. A failed
                    // selection leaves errorMessage unchanged, and the method returns 1 at the
                    // next test.
                    if (result.IsSuccess)
                    {
                        isConnected = true;
                    }
                    else
                    {
                        isConnected = false;
                    }
                }
                else
                {
                    // A failed login or token setup is turned into a localised message through
                    // GetErrorMessage, and both the code and the raw text are logged.
                    errorMessage = GetErrorMessage(result.ErrorCode, result.ErrorMessage);
                    if (myLog != null)
                    {
                        myLog.AddValue("Connection_to_Connect", "failed");
                        myLog.AddValue("Result", string.Format("{0} - {1}" , result.ErrorCode, result.ErrorMessage));
                    }
                }
            }

            // The COT record keeps the flags written by UpdateCOTFile, so GetCOTToSynchronize
            // still lists it while TOUPDATE or TODELETE is true.
            if (!isConnected)
            {
                if (myLog != null)
                    myLog.AddValue("Connection_to_Connect", "not Connected");
                return 1;
            }

            // Always true here, because the not-connected case has already returned.
            if (isConnected)
            {
                // Fills the invoice fields from the entry's ACT line and the CSF record of its
                // third party. Fields for which no line or record is found keep their null start
                // values.
                GetACTValue(DbkCode, DocNumber, Bookyear, Period, ref duedate, ref amount, ref vat_no, ref refAccountName, ref datedoc, ref dbktype, ref curr, ref paymentReference, ref paymentStatus, ref reference, ref thirdCode, ref bankAccountIban, ref bankAccountBic);

                // The stored COT->DOCID takes priority over the docId argument. A blank field
                // becomes "0", which the rest of the method treats the same as an empty id.
                if (string.IsNullOrWhiteSpace(Global.DB.GetStringValue("COT->DOCID")))
                {
                    docId = "0";
                }
                else
                {
                    docId = Global.DB.GetFieldValue("COT->DOCID")?.ToString() ?? "";
                }

                // A stored id that the service no longer reports as existing is cleared. The entry
                // is then treated as never sent, and its files are uploaded again below.
                if (docId != "0" && docId != "")
                {
                    connectToCompany = true;
                    result = WbksCon.DocumentIdExists(docId);
                    if (!result.IsSuccess)
                        docId = "";
                } // treat deleting of doc

                // Every delete path ends the method. With no id there is nothing remote to delete,
                // so 0 is returned with a message. Otherwise the remote document is soft-deleted,
                // and only after that call succeeds is the COT record deleted and flushed.
                if (toDelete)
                {
                    if (docId == "" || docId == "0")
                    {
                        Global.DB.ActivateAlias(cur_ALIAS);
                        errorMessage = "Must delete empty document ID";
                        if (myLog != null)
                            myLog.AddValue("Connect_TODelete", "epmty DocID");
                        return 0;
                    }

                    result = WbksCon.SoftDeleteInvoice(docId);
                    if (!result.IsSuccess)
                    {
                        errorMessage = GetErrorMessage(result.ErrorCode, result.ErrorMessage);
                        if (myLog != null)
                            myLog.AddValue("Connect_SofTDelete", "Failed : " + errorMessage);
                        return 1;
                    }
                    Global.DB.RecordDelete("COT", ref myLog);
                    Global.DB.FlushAndUnlock("COT");
                    Global.DB.ActivateAlias(cur_ALIAS);
                    if (myLog != null)
                        myLog.AddValue("Connect_SoftDelete", "done");
                    return 0;
                }
                {
                    // Builds cur_date from the PerDate string of the book year. Its first 8 chars
                    // and its last 8 chars are each reordered as last four, chars 2-3, chars 0-1,
                    // so a ddMMyyyy value becomes yyyy-MM-dd. The result is start->end followed by
                    // the ShortLabel in brackets.
                    date_Start = Global.SocParam.PerDate(Tools.YearVal(Bookyear)).Substring(0, 8);
                    cur_date = date_Start.Substring(date_Start.Length - 4, 4) + "-" + date_Start.Substring(2, 2) + "-" + date_Start.Substring(0, 2);
                    date_Start = Global.SocParam.PerDate(Tools.YearVal(Bookyear)).Substring(Global.SocParam.PerDate(Tools.YearVal(Bookyear)).Length - 8, 8);
                    cur_date += "->" + date_Start.Substring(date_Start.Length - 4, 4) + "-" + date_Start.Substring(2, 2) + "-" + date_Start.Substring(0, 2) + " (" + Global.SocParam.ShortLabel(Tools.YearVal(Bookyear)) + ")";
                }

                // With no valid remote id, every eligible archive file of the entry is considered
                // for sending. The else branch handles an entry already linked to a valid
                // document.
                if (docId == "" || docId == "0")
                {
                    string currentFolder = Tools.GetDirOfScannedArchive(Tools.YearVal(Bookyear), DbkCode.Trim(), Period.Trim(), true);
                    // Files are matched by the prefix journal_period_docnumber_. For example,
                    // journal "VEN", period "01" and number "42" give "VEN_01_42_".
                    filesList = SortedFiles(currentFolder, DbkCode.Trim() + "_" + Period.Trim() + "_" + DocNumber.Trim() + "_");
                    // Groups the sorted names into one tFileConnect per base name, pairing an
                    // image with its UBL file and its sidecar XML.
                    UpdateTab(ref filesList, ref filesConnect);
                    ocr = "";
                    page_id = "";
                    // uploaded becomes true after the first file that is processed. currentDocId
                    // is the remote document that later files are attached to: either one created
                    // for the first file or the id read from its sidecar.
                    bool uploaded = false;
                    string currentDocId = "";
                    for (int i = 0, loopTo = filesConnect.Count - 1; i <= loopTo; i++)
                    {
                        // Entries cleared by UpdateTab (empty baseName) and files whose extension
                        // is not in EXT_FILE_ON_CONNECT are skipped entirely, including the COT
                        // status update.
                        if (!string.IsNullOrEmpty(filesConnect[i].baseName) && EXT_FILE_ON_CONNECT.IndexOf("|" + System.IO.Path.GetExtension(filesConnect[i].fileName).ToUpper() + "|") > -1)
                        {
                            // For a file without a VirtualInvoice XML, a sidecar with empty ids is
                            // created when it is missing, so that the read and save below have a
                            // file to work on. Without UBL the sidecar name is baseName +
                            // ".pdf.xml"; with UBL it is fileName + ".xml".
                            if (string.IsNullOrEmpty(filesConnect[i].VIFile))
                            {
                                if (string.IsNullOrEmpty(filesConnect[i].UBLFile))
                                {
                                    if (!System.IO.File.Exists(currentFolder + filesConnect[i].baseName + ".pdf.xml"))
                                        SaveWinBooksConnectInfo(currentFolder + filesConnect[i].baseName + ".pdf", "", "");
                                }
                                else if (!System.IO.File.Exists(currentFolder + filesConnect[i].fileName + ".xml"))
                                    SaveWinBooksConnectInfo(currentFolder + filesConnect[i].fileName, "", "");
                            }
                            // The id is read back from the sidecar: for UBL entries from baseName
                            // + ".pdf.xml", for the others from fileName + ".xml". page_id and ocr
                            // are refreshed at the same time, and ocr is then sent with the page.
                            if (!string.IsNullOrEmpty(filesConnect[i].UBLFile))
                                docId = GetWinBooksConnectInfo(currentFolder + filesConnect[i].baseName + ".pdf", ref page_id, ref ocr);
                            else
                                docId = GetWinBooksConnectInfo(currentFolder + filesConnect[i].fileName, ref page_id, ref ocr);
                            // An id that the service rejects is cleared, so this file is sent as
                            // new.
                            if (docId != "0" && docId != "")
                            {
                                result = WbksCon.DocumentIdExists(docId);
                                if (!result.IsSuccess) 
                                    docId = "";
                            }

                            // Until the first upload, currentDocId follows each file's own id.
                            // Example: the first file has no id, so currentDocId is "" and a
                            // document is created, say "12". A second file whose sidecar holds
                            // "77" then differs from "12" and is merged into it by
                            // CombineDocuments.
                            if (!uploaded)
                                currentDocId = docId;
                            // A file is processed when it has no id or an id other than
                            // currentDocId. A file that already holds currentDocId needs no call
                            // and only gets its COT status refreshed.
                            if (docId == "" || docId == "0" || docId != currentDocId)
                            {
                                // Reset so that a fileType with no case would leave null, which
                                // the check after the switch treats as a failure.
                                result = null;
                                switch (fileType)
                                {
                                    // Bank statement: the first file with no id creates an empty
                                    // remote document from ReturnQueryString, and the new id is
                                    // kept in currentDocId. Each file without an id is then added
                                    // to currentDocId as a page at position "-1". A file that
                                    // already has its own document gets status "3" set on it and
                                    // is combined into currentDocId, and result.Id is replaced by
                                    // that file's page_id.
                                    case CONNECT_BankStatement:
                                        {
                                            if (!uploaded)
                                            {
                                                if (docId == "" || docId == "0")
                                                { // Not sended and not already attached : the docId must be added to the file_xml

                                                    // A failed creation logs the error, drops the
                                                    // BROWSECOT query, restores the caller's alias and
                                                    // logs out before returning 1. An exception during
                                                    // logout is only logged.
                                                    result = SendToConnectWithError(TypeOfSend.UploadBankStatementWithoutFile, "", "", "", ReturnQueryString(currentFolder + filesConnect[i].fileName, filesConnect[i].baseName, "", fileDirectory, fileKeywords, -1, false, true, false), "", ref WbksCon);
                                                    if (!result.IsSuccess)
                                                    {
                                                        if (myLog != null)
                                                        {
                                                            myLog.AddValue("upload_connect", "failed");
                                                            myLog.AddValue("Result", string.Format("{0} - {1}" , result.ErrorCode, result.ErrorMessage));
                                                        }
                                                        Global.DB.RemoveQuery("BROWSECOT");
                                                        Global.DB.ActivateAlias(cur_ALIAS);
                                                        try
                                                        {
                                                            result = WbksCon.Logout();
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            if (myLog != null)
                                                                myLog.AddValue("Error Logout_connect", ex.Message);
                                                        }
                                                        return 1;
                                                    }

                                                    currentDocId = result.Id;
                                                }
                                            }
                                            // Set even when this file kept an existing id, so from
                                            // here on currentDocId no longer follows the ids of
                                            // later files.
                                            uploaded = true;
                                            if (docId == "" || docId == "0")
                                            {
                                                result = SendToConnectWithError(TypeOfSend.UploadPage, currentFolder + filesConnect[i].fileName, currentDocId, ocr, "", "-1", ref WbksCon);
                                            }
                                            else
                                            {
                                                // The UpdateDocumentBasic result is overwritten
                                                // straight away, so only the CombineDocuments result
                                                // decides success for this file.
                                                result = SendToConnectOnly(TypeOfSend.UpdateDocumentBasic, "", docId, "", UpdateDocumentBasicParam("3", "", "", "", ""), "", ref WbksCon);
                                                result = SendToConnectWithError(TypeOfSend.CombineDocuments, "", currentDocId, "", docId, "", ref WbksCon);
                                                result.Id = page_id;
                                            }

                                            break;
                                        }

                                    // Same flow as the bank statement case, except that a payslip
                                    // document is created for the first file.
                                    case CONNECT_Payslip:
                                        {
                                            if (!uploaded)
                                            {
                                                if (docId == "" || docId == "0")
                                                { // Not sended and not already attached : the docId must be added to the file_xml

                                                    result = SendToConnectWithError(TypeOfSend.UploadPayslipFileWithoutFile, "", "", "", ReturnQueryString(currentFolder + filesConnect[i].fileName, filesConnect[i].baseName, "", fileDirectory, fileKeywords, -1, false, true, false), "", ref WbksCon);
                                                    if (!result.IsSuccess)
                                                    {
                                                        if (myLog != null)
                                                        {
                                                            myLog.AddValue("upload_connect", "failed");
                                                            myLog.AddValue("Result", string.Format("{0} - {1}" , result.ErrorCode, result.ErrorMessage));
                                                        }
                                                        Global.DB.RemoveQuery("BROWSECOT");
                                                        Global.DB.ActivateAlias(cur_ALIAS);
                                                        try
                                                        {
                                                            result = WbksCon.Logout();
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            if (myLog != null)
                                                                myLog.AddValue("Error Logout_connect", ex.Message);
                                                        }
                                                        return 1;
                                                    }

                                                    currentDocId = result.Id;
                                                }
                                            }
                                            uploaded = true;
                                            if (docId == "" || docId == "0")
                                            {
                                                result = SendToConnectWithError(TypeOfSend.UploadPage, currentFolder + filesConnect[i].fileName, currentDocId, ocr, "", "-1", ref WbksCon);
                                            }
                                            else
                                            {
                                                result = SendToConnectOnly(TypeOfSend.UpdateDocumentBasic, "", docId, "", UpdateDocumentBasicParam("3", "", "", "", ""), "", ref WbksCon);
                                                result = SendToConnectWithError(TypeOfSend.CombineDocuments, "", currentDocId, "", docId, "", ref WbksCon);
                                                result.Id = page_id;
                                            }

                                            break;
                                        }

                                    // Invoice: the creation query carries the accounting data read
                                    // by GetACTValue instead of ReturnQueryString's file metadata.
                                    // It uses the same comma-separated [#key#]="value" layout.
                                    case CONNECT_Invoice:
                                        {
                                            string queryString = string.Empty;
                                            queryString += "[#file_name#]=\"" + filesConnect[i].baseName + "\",";
                                            queryString += "[#file_path#]=\"" + currentFolder + filesConnect[i].fileName + "\",";
                                            queryString += "[#date#]=\"" + datedoc + "\",";
                                            // A due date that is null or 4 characters or fewer is
                                            // sent blank.
                                            queryString += "[#due_date#]=\"" + (duedate == null || duedate.Trim().Length <= 4 ? "" : duedate) + "\",";
                                            queryString += "[#inv_type#]=\"" + dbktype + "\",";
                                            queryString += "[#vat_numbers#]=\"" + vat_no + "\",";
                                            queryString += "[#iban#]=\"" + bankAccountIban + "\",";
                                            queryString += "[#bic#]=\"" + bankAccountBic + "\",";
                                            queryString += "[#amount#]=\"" + amount + "\",";
                                            queryString += "[#currency#]=\"" + curr + "\",";
                                            queryString += "[#third_name#]=\"" + refAccountName + "\",";
                                            queryString += "[#reference#]=\"" + reference + "\",";
                                            queryString += "[#payment_reference#]=\"" + paymentReference + "\",";
                                            // payment_reference_format is added only with a
                                            // non-blank reference: "0" when Tools.IsValidVCS
                                            // accepts the reference, otherwise "1". payment_status
                                            // is added only when positive, which GetACTValue sets
                                            // to 1 for a matched entry.
                                            if (!string.IsNullOrWhiteSpace(paymentReference))
                                                queryString += "[#payment_reference_format#]=\"" + (Tools.IsValidVCS(paymentReference) ? "0" : "1") + "\",";
                                            if (paymentStatus > 0)
                                                queryString += "[#payment_status#]=\"" + paymentStatus.ToString() + "\",";
                                            queryString += "[#third_code#]=\"" + thirdCode + "\",";
                                            queryString += "[#doc_nr#]=\"" + DocNumber + "\",";
                                            queryString += "[#journal#]=\"" + DbkCode + "\",";
                                            // The period is sent as the label from
                                            // Tools.GetPerLib, and [#year#] carries the cur_date
                                            // range built earlier.
                                            queryString += "[#period#]=\"" + Tools.GetPerLib(Tools.YearVal(Bookyear), Period) + "\",";
                                            queryString += "[#year#]=\"" + cur_date + "\",";
                                            queryString += "[#read#]=\"" + (-1).ToString() + "\",";
                                            queryString += "[#ocr#]=\"" + ocr + "\"";
                                            if (!uploaded)
                                            {
                                                if (docId == "" || docId == "0")
                                                { // Not sended and not already attached : the docId must be added to the file_xml

                                                    // Unlike the other two types, the query here was
                                                    // built before the uploaded test. It is therefore
                                                    // rebuilt for every eligible file, even though only
                                                    // the first file without an id uses it.
                                                    result = SendToConnectWithError(TypeOfSend.UploadInvoiceWithoutFile, "", "", "", queryString, "", ref WbksCon);
                                                    if (!result.IsSuccess)
                                                    {
                                                        if (myLog != null)
                                                        {
                                                            myLog.AddValue("upload_connect", "failed");
                                                            myLog.AddValue("Result", string.Format("{0} - {1}" , result.ErrorCode, result.ErrorMessage));
                                                        }
                                                        Global.DB.RemoveQuery("BROWSECOT");
                                                        Global.DB.ActivateAlias(cur_ALIAS);
                                                        try
                                                        {
                                                            result = WbksCon.Logout();
                                                        }
                                                        catch (Exception ex)
                                                        {
                                                            if (myLog != null)
                                                                myLog.AddValue("Error Logout_connect", ex.Message);
                                                        }
                                                        return 1;
                                                    }

                                                    currentDocId = result.Id;
                                                }
                                            }
                                            uploaded = true;
                                            if (docId == "" || docId == "0")
                                            {
                                                result = SendToConnectWithError(TypeOfSend.UploadPage, currentFolder + filesConnect[i].fileName, currentDocId, ocr, "", "-1", ref WbksCon);
                                            }
                                            else
                                            {
                                                // An invoice already on the service gets status "2"
                                                // before it is combined, where the other two types
                                                // use "3".
                                                result = SendToConnectOnly(TypeOfSend.UpdateDocumentBasic, "", docId, "", UpdateDocumentBasicParam("2", "", "", "", ""), "", ref WbksCon);
                                                result = SendToConnectWithError(TypeOfSend.CombineDocuments, "", currentDocId, "", docId, "", ref WbksCon);
                                                result.Id = page_id;
                                            }

                                            break;
                                        }
                                }
                                // A null result after the switch is treated as a failure, with the
                                // same cleanup as the other upload failures.
                                if (result == null)
                                {
                                    Global.DB.RemoveQuery("BROWSECOT");
                                    Global.DB.ActivateAlias(cur_ALIAS);
                                    try
                                    {
                                        result = WbksCon.Logout();
                                    }
                                    catch (Exception ex)
                                    {
                                        if (myLog != null)
                                            myLog.AddValue("Error Logout_connect", ex.Message);
                                    }
                                    if (myLog != null)
                                    {
                                        myLog.AddValue("upload_connect", "failed");
                                    }

                                    return 1;
                                }
                                // Covers failures of UploadPage or CombineDocuments; the creation
                                // failures return earlier inside the switch.
                                if (!result.IsSuccess)
                                {
                                    if (myLog != null)
                                    {
                                        myLog.AddValue("upload_connect", "failed");
                                        myLog.AddValue("Result", string.Format("{0} - {1}" , result.ErrorCode, result.ErrorMessage));
                                    }
                                    Global.DB.RemoveQuery("BROWSECOT");
                                    Global.DB.ActivateAlias(cur_ALIAS);
                                    try
                                    {
                                        result = WbksCon.Logout();
                                    }
                                    catch (Exception ex)
                                    {
                                        if (myLog != null)
                                            myLog.AddValue("Error Logout_connect", ex.Message);
                                    }
                                    return 1;
                                }

                                // When a document was created or reused, the file keeps that
                                // document id and the returned page id. Otherwise the returned id
                                // becomes the document id.
                                if (!string.IsNullOrWhiteSpace(currentDocId))
                                {
                                    docId = currentDocId;
                                    page_id = result.Id;
                                }
                                else
                                    docId = result.Id;


                                // saving Attribution Information into the file.xml
                                if (docId != "0" && docId != "")
                                {
                                    // The ids go to the same sidecar that was read above, so a
                                    // later run finds this file already attached and skips it.
                                    if (!string.IsNullOrEmpty(filesConnect[i].UBLFile))
                                        SaveWinBooksConnectInfo(currentFolder + filesConnect[i].baseName + ".pdf", docId, page_id);
                                    else
                                        SaveWinBooksConnectInfo(currentFolder + filesConnect[i].fileName, docId, page_id);
                                }

                                if (myLog != null)
                                {
                                    myLog.AddValue("update_file", "COT");
                                    myLog.AddValue("update_recno", Global.DB.RecNo("COT").ToString());
                                }
                                // DOCID is written for each processed file, so with several files
                                // the last value written is currentDocId. DATESTAMP uses
                                // dd/MM/yyyy and TIMESTAMP the 12-hour hh:mm:ss, whose eight
                                // characters fit that field.
                                Global.DB.PutFieldValue("COT->DOCID", docId, ref myLog);
                                Global.DB.PutFieldValue("COT->DATESTAMP", DateTime.Now.ToString("dd/MM/yyyy"), ref myLog);
                                Global.DB.PutFieldValue("COT->TIMESTAMP", DateTime.Now.ToString("hh:mm:ss"), ref myLog);
                            } // next file
                            if (myLog != null)
                            {
                                myLog.AddValue("update_file", "COT");
                                myLog.AddValue("update_recno", Global.DB.RecNo("COT").ToString());
                            }
                            // Runs for every eligible file, whether processed or not: it clears
                            // TOUPDATE, sets LASTSTATUS to "1", and FlushAndUnlock commits after
                            // each file.
                            Global.DB.PutFieldValue("COT->TOUPDATE", false, ref myLog);
                            Global.DB.PutFieldValue("COT->LASTUPD", DateTime.Now.ToString("dd/MM/yyyy"), ref myLog);
                            Global.DB.PutFieldValue("COT->LASTSTATUS", "1", ref myLog);
                            Global.DB.FlushAndUnlock("COT");
                        }
                    } // next filename
                }
                else
                {
                    // The entry is already linked to a valid remote document, so no file is sent
                    // and the record is only marked as up to date.
                    if (myLog != null)
                    {
                        myLog.AddValue("update_file", "COT");
                        myLog.AddValue("update_recno", Global.DB.RecNo("COT").ToString());
                    }
                    Global.DB.PutFieldValue("COT->TOUPDATE", false, ref myLog);
                    Global.DB.PutFieldValue("COT->LASTUPD", DateTime.Now.ToString("dd/MM/yyyy"), ref myLog);
                    Global.DB.PutFieldValue("COT->LASTSTATUS", "1", ref myLog);
                    Global.DB.FlushAndUnlock("COT");
                }
            }

            // Final test on the last result: if a company or document call was made and the last
            // result failed, its code becomes a localised errorMessage and 1 is returned. Both
            // exits drop the SEEKLINE query left by UpdateCOTFile and restore the caller's alias.
            if (connectToCompany && result != null && !result.IsSuccess)
            {
                errorMessage = GetErrorMessage(result.ErrorCode, result.ErrorMessage);
                Global.DB.RemoveQuery("SEEKLINE");
                Global.DB.ActivateAlias(cur_ALIAS);
                return 1;
            }

            Global.DB.RemoveQuery("SEEKLINE");
            Global.DB.ActivateAlias(cur_ALIAS);
            return 0;
        }

        /// <summary>
        /// Builds the metadata string for the WithoutFile creation calls as comma-separated
        /// [#key#]="value" pairs. Keywords are split on ';', each one is wrapped in quotes and
        /// followed by a comma, and the joined text is placed between [" and "]. notify, isbulk and
        /// read are sent as "-1" for true and "0" for false.
        /// </summary>
        private string ReturnQueryString(string FilePath, string fileName, string fileNotes, string fileDirectory, string fileKeywords, int fileType, bool notify, bool read, bool isbulk)
        {
            string[] arrKeywords = new string[1];
            string keywords = string.Empty;
            string queryString = string.Empty;
            queryString += "[#file_name#]=\"" + fileName + "\",";
            queryString += "[#file_path#]=\"" + FilePath + "\",";
            queryString += "[#notes#]=\"" + fileNotes + "\",";
            queryString += "[#file_directory#]=\"" + fileDirectory + "\",";
            // A null or empty keyword string becomes one space, so the Split below always yields
            // at least one item.
            if (string.IsNullOrEmpty(fileKeywords))
                fileKeywords = " ";
            if (fileKeywords != "")
                arrKeywords = fileKeywords.Split(';');
            foreach (var keyword in arrKeywords)
                keywords = keywords + "\"" + keyword + "\",";

            if (!string.IsNullOrEmpty(keywords))
                keywords = keywords.Substring(0, keywords.Length);
            queryString += "[#keywords#]=[\"" + keywords + "\"],";
            queryString += "[#notify#]=\"" + ((notify) ? -1 : 0) + "\",";
            queryString += "[#isbulk#]=\"" + ((isbulk) ? -1 : 0) + "\",";
            queryString += "[#read#]=\"" + ((read) ? -1 : 0) + "\"";
            return queryString;
        }

        /// <summary>
        /// Turns a service error code into a message in the language from Tools.GetLanguage.
        /// Example: code 3 casts to FileDoesntExists and returns Msgt(40), "File doesn't exists"
        /// for language "E". Code 42 has no enum name, reaches the default case and returns
        /// errorMessage unchanged.
        /// </summary>
        public string GetErrorMessage(int errorCode, string errorMessage)
        {
            string lang = Tools.GetLanguage();
            switch ((ErrorType)(short)errorCode)
            {
                case ErrorType.None:
                    {
                        return Msgt(20, lang);
                    }

                case ErrorType.FolderDoesntExists:
                    {
                        return Msgt(30, lang);
                    }

                case ErrorType.FileDoesntExists:
                    {
                        return Msgt(40, lang);
                    }

                case ErrorType.DocumentDoesntExists:
                    {
                        return Msgt(50, lang);
                    }

                case ErrorType.CompanyDoesntExists:
                    {
                        return Msgt(60, lang);
                    }

                case ErrorType.CreationFolder:
                    {
                        return Msgt(70, lang);
                    }

                case ErrorType.BadLoginPassword:
                    {
                        return Msgt(80, lang);
                    }

                case ErrorType.TokenExpired:
                    {
                        return Msgt(90, lang);
                    }

                case ErrorType.BadUpdateFormatStatus:
                    {
                        return Msgt(100, lang);
                    }

                case ErrorType.BadUpdateFormatAmount:
                    {
                        return Msgt(110, lang);
                    }

                case ErrorType.BadUpdateFormatPayment:
                    {
                        return Msgt(120, lang);
                    }

                case ErrorType.BadUpdateFormatType:
                    {
                        return Msgt(130, lang);
                    }

                case ErrorType.BadUpdateFormatFolderId:
                    {
                        return Msgt(140, lang);
                    }

                case ErrorType.DocumentIdDoesntExists:
                    {
                        return Msgt(150, lang);
                    }

                case ErrorType.NoParameters:
                    {
                        return Msgt(160, lang);
                    }

                case ErrorType.InvalidParameters:
                    {
                        return Msgt(170, lang);
                    }

                case ErrorType.CreationBankAccount:
                    {
                        return Msgt(180, lang);
                    }

                case ErrorType.FileNotReady:
                    {
                        return Msgt(190, lang);
                    }

                default:
                    {
                        return errorMessage;
                    }
            }
        }

        /// <summary>
        /// Packs the five UpdateDocumentBasic arguments into one keyed list with
        /// Tools.PutItemValueInList, so they can travel through SendToConnectOnly's single
        /// queryString parameter. The UpdateDocumentBasic case reads them back with
        /// Tools.GetItemValueInList under the same five keys.
        /// </summary>
        private string UpdateDocumentBasicParam(string status, string duedate, string amount, string vatno, string companyname)
        {
            string retVal = "";
            retVal = Tools.PutItemValueInList(retVal, "Status", status);
            retVal = Tools.PutItemValueInList(retVal, "Duedate", duedate);
            retVal = Tools.PutItemValueInList(retVal, "Amount", amount);
            retVal = Tools.PutItemValueInList(retVal, "VatNo", vatno);
            retVal = Tools.PutItemValueInList(retVal, "CompanyName", companyname);
            return retVal;
        }

        /// <summary>
        /// Makes one client request chosen by ToSend. The result starts as a failure, so a value
        /// outside the cases returns IsSuccess false with a message naming it. Any exception from
        /// the client is caught and returned as a failed result carrying the exception message,
        /// instead of propagating to the caller.
        /// </summary>
        private WinBooksConnect.Result SendToConnectOnly(TypeOfSend ToSend, string filetosend, string idmaindoc, string ocr, string queryString, string pageposition, ref WinBooksConnect.WinBooksConnect wbkscon)
        {
            WinBooksConnect.Result result = new WinBooksConnect.Result();
            result.IsSuccess = false;
            try
            {
                switch (ToSend)
                {
                    case TypeOfSend.CombineDocuments:
                        {
                            // For CombineDocuments, the queryString argument carries the id of the
                            // document that is merged into idmaindoc.
                            result = wbkscon.CombineDocuments(idmaindoc, queryString);
                            break;
                        }

                    case TypeOfSend.UpdateBankStatetementFileByQueryString:
                        {
                            result = wbkscon.UpdateBankStatementFileByQueryString(queryString);
                            break;
                        }

                    case TypeOfSend.UpdateDocumentBasic:
                        {
                            result = wbkscon.UpdateDocumentBasic(idmaindoc, Tools.GetItemValueInList(queryString, "Status"), Tools.GetItemValueInList(queryString, "Duedate"), Tools.GetItemValueInList(queryString, "Amount"), Tools.GetItemValueInList(queryString, "VatNo"), Tools.GetItemValueInList(queryString, "CompanyName"));
                            break;
                        }

                    case TypeOfSend.UpdateDocumentByQueryString:
                        {
                            result = wbkscon.UpdateDocumentByQueryString(queryString);
                            break;
                        }

                    case TypeOfSend.UpdatePageOcr:
                        {
                            result = wbkscon.UpdatePageOcr(pageposition, ocr);
                            break;
                        }

                    case TypeOfSend.UpdatePayslipFileByQueryString:
                        {
                            result = wbkscon.UpdatePayslipFileByQueryString(queryString);
                            break;
                        }

                    case TypeOfSend.UpdateReportFileByQueryString:
                        {
                            result = wbkscon.UpdateReportFileByQueryString(queryString);
                            break;
                        }

                    case TypeOfSend.UploadBankStatementByQueryString:
                        {
                            result = wbkscon.UploadBankStatementFileByQueryString(queryString);
                            break;
                        }

                    case TypeOfSend.UploadBankStatementWithoutFile:
                        {
                            result = wbkscon.UploadBankStatementWithoutFile(queryString);
                            break;
                        }

                    case TypeOfSend.UploadInvoiceWithoutFile:
                        {
                            result = wbkscon.UploadInvoiceWithoutFile(queryString);
                            break;
                        }

                    case TypeOfSend.UploadPage:
                        {
                            // pageposition is converted with Tools.Val; UpdateFileCOT always
                            // passes "-1" here.
                            result = wbkscon.UploadPage(filetosend, idmaindoc, Tools.Val(pageposition), ocr);
                            break;
                        }

                    case TypeOfSend.UploadPayslipFileByQueryString:
                        {
                            result = wbkscon.UploadPayslipFileByQueryString(queryString);
                            break;
                        }

                    case TypeOfSend.UploadPayslipFileWithoutFile:
                        {
                            result = wbkscon.UploadPayslipFileWithoutFile(queryString);
                            break;
                        }

                    case TypeOfSend.UploadReportFileByQueryString:
                        {
                            result = wbkscon.UploadReportFileByQueryString(queryString);
                            break;
                        }

                    case TypeOfSend.UploadReportFileWithoutFile:
                        {
                            result = wbkscon.UploadReportFileWithoutFile(queryString);
                            break;
                        }

                    default:
                        {
                            result.ErrorMessage = "No action defined for the send to connect : " + ToSend.ToString();
                            break;
                        }
                }
            }
            catch (Exception ex)
            {
                result.ErrorMessage = "Error when send information to connect : " + ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Calls SendToConnectOnly and retries at most once, for two specific error texts. For the
        /// first text the request is simply repeated. For the closed-connection text, the session
        /// is rebuilt first, then ConnectToCompany is called with the WBConnect parameter as
        /// stored, and the request is repeated only if both steps succeed. Any other failure, or a
        /// failed rebuild, is returned as it is.
        /// </summary>
        private WinBooksConnect.Result SendToConnectWithError(TypeOfSend TypeSend, string filetosend, string idmaindoc, string ocr, string queryString, string pageposition, ref WinBooksConnect.WinBooksConnect wbkscon)
        {
            WinBooksConnect.Result result = new WinBooksConnect.Result();
            result = SendToConnectOnly(TypeSend, filetosend, idmaindoc, ocr, queryString, pageposition, ref wbkscon);
            if (!result.IsSuccess)
            {
                string errorMessage = result.ErrorMessage;
                // The texts are compared after Trim and as exact strings, so a message with
                // different wording or casing does not trigger a retry.
                if (errorMessage.Trim() == "Objet reference not set to an instance of an object.")
                {
                    result = SendToConnectOnly(TypeSend, filetosend, idmaindoc, ocr, queryString, pageposition, ref wbkscon);
                }
                else if (errorMessage.Trim() == "The underlying connection was closed: A connection that was expected to be kept alive was closed by the server.")
                {
                    string login;
                    string pwd;
                    // Here only a null token leads to password login; a token object with empty
                    // fields still goes through SetAccessToken. The client id and secret are not
                    // set again.
                    if (Tools.ConnectToken == null)
                    {
                        login = wbkscon.GetDefaultLogin();
                        pwd = wbkscon.GetDefaultPassword();
                        GetLoginPwd(ref login, ref pwd);
                        result = wbkscon.Login(login, pwd);
                    }
                    else if (!string.IsNullOrWhiteSpace(Tools.ConnectBaseUrl))
                    {
                        result = wbkscon.SetAccessTokenAndBaseUrl(Tools.ConnectToken.access_token, Tools.ConnectToken.token_type, Tools.ConnectToken.expires_in, Tools.ConnectBaseUrl);
                    }
                    else
                    {
                        result = wbkscon.SetAccessToken(Tools.ConnectToken.access_token, Tools.ConnectToken.token_type, Tools.ConnectToken.expires_in);
                    }

                    if (result.IsSuccess)
                    {
                        result = wbkscon.ConnectToCompany(Global.SocParam.GetParamValue("WBConnect"));
                        if (result.IsSuccess)
                        {
                            result = SendToConnectOnly(TypeSend, filetosend, idmaindoc, ocr, queryString, pageposition, ref wbkscon);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Message table: indice selects a row of texts and language selects the column, "F", "N",
        /// "G" or "E". Any other language returns an empty string, and so does an indice with no
        /// case, because all four texts then stay empty.
        /// </summary>
        public string Msgt(int indice, string language)
        {
            string retVal = string.Empty;
            string francais = string.Empty;
            string nederlands = string.Empty;
            string deutsch = string.Empty;
            string english = string.Empty;
            switch (indice)
            {
                case 30:
                    {
                        francais = "Le dossier n'existe pas";
                        nederlands = "";
                        deutsch = "";
                        english = "Folder doesn't exists";
                        break;
                    }

                case 40:
                    {
                        francais = "Le fichier n'existe pas";
                        nederlands = "";
                        deutsch = "";
                        english = "File doesn't exists";
                        break;
                    }

                case 50:
                    {
                        francais = "Le document n'existe pas";
                        nederlands = "";
                        deutsch = "";
                        english = "Document doesn't exists";
                        break;
                    }

                case 60:
                    {
                        francais = "La société n'existe pas";
                        nederlands = "";
                        deutsch = "";
                        english = "Company doesn't exists";
                        break;
                    }

                case 70:
                    {
                        francais = "Probléme lors de la création du dossier";
                        nederlands = "";
                        deutsch = "";
                        english = "Creation folder problem";
                        break;
                    }

                case 80:
                    {
                        francais = "Login ou mot de passe incorrect";
                        nederlands = "";
                        deutsch = "";
                        english = "Login or Password is not correct";
                        break;
                    }

                case 90:
                    {
                        francais = "La session a expiré";
                        nederlands = "";
                        deutsch = "";
                        english = "The session has expired";
                        break;
                    }

                case 100:
                    {
                        francais = "Le format du Status n'est pas correct";
                        nederlands = "";
                        deutsch = "";
                        english = "The format of the Status is not correct";
                        break;
                    }

                case 110:
                    {
                        francais = "Le format du moment n'est pas correct";
                        nederlands = "";
                        deutsch = "";
                        english = "The format of the Amount is not correct";
                        break;
                    }

                case 120:
                    {
                        francais = "Le format du Paiement n'est pas correct";
                        nederlands = "";
                        deutsch = "";
                        english = "The format of the Payment is not correct";
                        break;
                    }

                case 130:
                    {
                        francais = "Le format du Type n'est pas correct";
                        nederlands = "";
                        deutsch = "";
                        english = "The format of the Type is not correct";
                        break;
                    }

                case 140:
                    {
                        francais = "Le format du FolderId n'est pas correct";
                        nederlands = "";
                        deutsch = "";
                        english = "The format of the FolderId is not correct";
                        break;
                    }

                case 150:
                    {
                        francais = "Le DocumentId n'existe pas";
                        nederlands = "";
                        deutsch = "";
                        english = "DocumentId doesn't exists";
                        break;
                    }

                case 160:
                    {
                        francais = "Pas de paramétre reçu";
                        nederlands = "";
                        deutsch = "";
                        english = "No parameters received";
                        break;
                    }

                case 170:
                    {
                        francais = "Paramétre reçu invalide";
                        nederlands = "";
                        deutsch = "";
                        english = "Invalid parameters received";
                        break;
                    }

                case 180:
                    {
                        francais = "Problème durant la création du compte bancaire";
                        nederlands = "";
                        deutsch = "";
                        english = "Creation bank account problem";
                        break;
                    }

                case 190:
                    {
                        francais = "Le fichier est pas prêt pour cette action";
                        nederlands = "";
                        deutsch = "";
                        english = "File not ready for this";
                        break;
                    }

                // Contains the #ERRORMSG# marker, which this method returns unreplaced.
                case 200:
                    {
                        francais = "Une erreur est survenue:" + Environment.NewLine + "#ERRORMSG#" + Environment.NewLine + Environment.NewLine + "Voulez-vous poursuivre?";
                        nederlands = "";
                        deutsch = "";
                        english = "An error has occurred:" + Environment.NewLine + "#ERRORMSG#" + Environment.NewLine + Environment.NewLine + "Do you want to continue?";
                        break;
                    }
            }

            switch (language ?? "")
            {
                case "F":
                    {
                        return francais;
                    }

                case "N":
                    {
                        return nederlands;
                    }

                case "G":
                    {
                        return deutsch;
                    }

                case "E":
                    {
                        return english;
                    }
            }
            return string.Empty;
        }

        /// <summary>
        /// Writes Document_Id and Page_Id into the sidecar fileName + ".xml" under
        /// Document/SourceInformation/Connect. An existing Connect element is updated in place. A
        /// missing SourceInformation is inserted right after AttributionInformation, else after
        /// ProcessingInformation, else appended to the Document root. If loading or editing throws,
        /// as it does for a missing file, a new document holding only that path is saved under the
        /// same name.
        /// </summary>
        public void SaveWinBooksConnectInfo(string fileName, string Document_Id, string page_Id)
        {
            fileName += ".xml";
            System.Xml.XmlProcessingInstruction processingInstruction;
            System.Xml.XmlNode rootNode, sourceInformationNode, connectInfoNode = default, refNode, nextNode = default, node;
            var xmlDoc = new System.Xml.XmlDocument();
            // A null XmlResolver stops XmlDocument from resolving external DTDs or entities
            // referenced by the file.
            xmlDoc.XmlResolver = null;
            try
            {
                xmlDoc.Load(fileName);
                connectInfoNode = xmlDoc.SelectSingleNode("Document/SourceInformation/Connect");
                if (connectInfoNode == null)
                {
                    sourceInformationNode = xmlDoc.SelectSingleNode("Document/SourceInformation");
                    if (sourceInformationNode == null)
                    {
                        sourceInformationNode = xmlDoc.CreateElement("SourceInformation");
                        refNode = xmlDoc.SelectSingleNode("Document/AttributionInformation");
                        if (refNode == null)
                            refNode = xmlDoc.SelectSingleNode("Document/ProcessingInformation");
                        if (refNode != null)
                        {
                            nextNode = refNode.NextSibling;
                            if (nextNode != null)
                            {
                                refNode.ParentNode.InsertBefore(sourceInformationNode, nextNode);
                            }
                            else
                            {
                                refNode.ParentNode.AppendChild(sourceInformationNode);
                            }
                        }
                        else
                        {
                            refNode = xmlDoc.SelectSingleNode("Document");
                            if (refNode != null)
                            {
                                refNode.AppendChild(sourceInformationNode);
                            }
                            else
                            {
                                // When the root is SigningInformations rather than Document, a new
                                // Document element is appended under it and used as the parent of
                                // Connect.
                                refNode = xmlDoc.SelectSingleNode("SigningInformations");
                                if (refNode != null)
                                {
                                    sourceInformationNode = xmlDoc.CreateElement("Document");
                                    refNode.AppendChild(sourceInformationNode);
                                }
                            }
                        }
                    }

                    connectInfoNode = xmlDoc.CreateElement("Connect");
                    sourceInformationNode.AppendChild(connectInfoNode);
                    node = xmlDoc.CreateElement("Document_Id");
                    connectInfoNode.AppendChild(node);
                    node.InnerText = Document_Id;
                    node = xmlDoc.CreateElement("Page_Id");
                    connectInfoNode.AppendChild(node);
                    node.InnerText = page_Id;
                }
                else
                {
                    node = xmlDoc.SelectSingleNode("Document/SourceInformation/Connect/Document_Id");
                    // A Connect element without a Document_Id child is emptied first. This removes
                    // any text that GetWinBooksConnectInfo would otherwise read as the id directly
                    // from Connect.
                    if (node == null)
                    {
                        connectInfoNode.InnerText = "";
                        node = xmlDoc.CreateElement("Document_Id");
                        connectInfoNode.AppendChild(node);
                    }

                    node.InnerText = Document_Id;
                    node = xmlDoc.SelectSingleNode("Document/SourceInformation/Connect/Page_Id");
                    if (node == null)
                    {
                        node = xmlDoc.CreateElement("Page_Id");
                        connectInfoNode.AppendChild(node);
                    }

                    node.InnerText = page_Id;
                }

                xmlDoc.Save(fileName);
            }
            catch (Exception e)
            {
                // Fallback layout: an ISO-8859-15 declaration, then
                // Document/SourceInformation/Connect holding the two ids.
                processingInstruction = xmlDoc.CreateProcessingInstruction("xml", "version='1.0' encoding='ISO-8859-15'");
                xmlDoc.AppendChild(processingInstruction);
                rootNode = xmlDoc.CreateNode(System.Xml.XmlNodeType.Element, "Document", null);
                xmlDoc.AppendChild(rootNode);
                sourceInformationNode = xmlDoc.CreateElement("SourceInformation");
                rootNode.AppendChild(sourceInformationNode);
                connectInfoNode = xmlDoc.CreateElement("Connect");
                sourceInformationNode.AppendChild(connectInfoNode);
                node = xmlDoc.CreateElement("Document_Id");
                connectInfoNode.AppendChild(node);
                node.InnerText = Document_Id;
                node = xmlDoc.CreateElement("Page_Id");
                connectInfoNode.AppendChild(node);
                node.InnerText = page_Id;
                xmlDoc.Save(fileName);
            }
        }

        /// <summary>
        /// Appends two tab-separated lines, the message and then the parameter text, to
        /// Connect_ErrorLog.txt in the company folder. Each line is stamped dd/MM/yyyy hh:mm:ss on
        /// the 12-hour clock. The writer opens in append mode and is disposed by the using block.
        /// </summary>
        private void AddErrorLog(string errorMessage, string paramInfo)
        {
            string shtime = DateTime.Now.ToString("dd/MM/yyyy hh:mm:ss");
            using (var writer = new System.IO.StreamWriter(Global.SocParam.PathName + @"\" + "Connect_ErrorLog.txt", true))
            {
                writer.WriteLine(shtime + "\t" + errorMessage);
                writer.WriteLine(shtime + "\t" + paramInfo);
            }
        }

        /// <summary>
        /// Reads the ids and OCR text back from fileName + ".xml". The document id comes from
        /// Connect/Document_Id, or from the text of Connect itself when that child is absent.
        /// Page_Id and RecognizedText/Content fill page_Id and ocr. Missing nodes, a missing file
        /// or invalid XML all give empty strings, because every exception is swallowed.
        /// </summary>
        public string GetWinBooksConnectInfo(string fileName, ref string page_Id, ref string ocr)
        {
            string retVal = "";
            // The outputs are cleared first, so values from the previous file in UpdateFileCOT's
            // loop cannot carry over when this file's sidecar lacks them.
            ocr = string.Empty;
            page_Id = string.Empty;
            fileName += ".xml";
            try
            {
                var xmlDoc = new System.Xml.XmlDocument();
                xmlDoc.XmlResolver = null;
                xmlDoc.Load(fileName);
                System.Xml.XmlNode node = xmlDoc.SelectSingleNode("Document/SourceInformation/Connect/Document_Id");
                if (node != null)
                {
                    retVal = node.InnerText;
                }
                else
                {
                    node = xmlDoc.SelectSingleNode("Document/SourceInformation/Connect");
                    if (node != null)
                        retVal = node.InnerText;
                }

                node = xmlDoc.SelectSingleNode("Document/SourceInformation/Connect/Page_Id");
                if (node != null)
                    page_Id = node.InnerText;
                node = xmlDoc.SelectSingleNode("Document/RecognizedText/Content");
                if (node != null)
                    ocr = node.InnerText;
            }
            catch (Exception ex)
            {
            }

            return retVal;
        }

        /// <summary>
        /// Replaces the default credentials with those stored in an extended user setting read
        /// through UserExt. When that setting is multi-user, the value is looked up under the
        /// Windows user name; otherwise the shared value is used. When nothing is stored, login and
        /// Pwd keep the values passed in.
        /// </summary>
        public void GetLoginPwd(ref string login, ref string Pwd)
        {
            string userData = string.Empty;
            string nameMachine = string.Empty;
            var userExt = new UserExt();
            userExt.Global = Global;
            userExt.Tools = Tools;
            if (userExt.IsMultiUserExtented("WinbooksId", "Auth"))
            {
                nameMachine = Environment.UserName;
                userData = userExt.GetValueUserExtented("WinbooksId", nameMachine, "Auth", false);
            }
            else
                userData = userExt.GetValueUserExtented("WinbooksId", "", "Auth", true);

            if (!string.IsNullOrEmpty(userData))
            {
                login = Tools.GetItemValueInList(userData, "Login").Trim();
                // Both values are read with Tools.GetItemValueInList from the same keyed list and
                // trimmed. The password also goes through Tools.SimpleCrypt before use.
                Pwd = Tools.SimpleCrypt("", Tools.GetItemValueInList(userData, "Pwd").Trim());
            }
        }

        /// <summary>
        /// Returns the names, not the full paths, of files in dir_path whose name contains
        /// fileName, sorted in place by Quicksort. Lists of zero or one name are returned as found.
        /// UpdateTab meets an entry's files in this order, so "x.pdf" comes before "x.pdf.xml".
        /// </summary>
        private System.Collections.Generic.IList<string> SortedFiles(string dir_path, string fileName)
        {
            System.Collections.Generic.IList<string> dir_file_name = new System.Collections.Generic.List<string>();
            FindFiles(dir_path, fileName, ref dir_file_name);
            if (dir_file_name.Count > 1)
                Quicksort(dir_file_name, 0, dir_file_name.Count - 1);
            return dir_file_name;
        }

        /// <summary>
        /// Adds every file of dir_path whose name contains fileName anywhere, using a
        /// culture-sensitive IndexOf, not only as a prefix. A missing, forbidden or over-long
        /// folder path is written to the console and leaves the list as it was.
        /// </summary>
        private void FindFiles(string dir_path, string fileName, ref System.Collections.Generic.IList<string> file_names)
        {
            var TheFolder = new System.IO.DirectoryInfo(dir_path);
            try
            {
                foreach (System.IO.FileInfo nextfile in TheFolder.EnumerateFiles())
                {
                    try
                    {
                        if (nextfile.Name.IndexOf(fileName) > -1)
                        {
                            // Non-XML names are always kept. An XML name is kept when
                            // Path.GetExtension is empty for the substring that starts at the
                            // second character and is as long as the position of the extension.
                            if (nextfile.Extension.ToUpper() != ".XML" || (nextfile.Extension.ToUpper() == ".XML" && string.IsNullOrEmpty(System.IO.Path.GetExtension(nextfile.Name.Substring(1, nextfile.Name.LastIndexOf(nextfile.Extension))))))
                                file_names.Add(nextfile.Name);
                        }
                    }
                    catch (UnauthorizedAccessException e)
                    {
                        Console.WriteLine("{0}", e.Message);
                    }
                }
            }
            catch (System.IO.DirectoryNotFoundException e)
            {
                Console.WriteLine("{0}", e.Message);
            }
            catch (UnauthorizedAccessException butAuth)
            {
                Console.WriteLine("UnAuthDir: {0}", butAuth.Message);
            }
            catch (System.IO.PathTooLongException longPath)
            {
                Console.WriteLine("{0}", longPath.Message);
            }
        }

        /// <summary>
        /// Sorts elements[left..right] in place, using a middle pivot and the culture-sensitive
        /// string.CompareTo. Both bounds are inclusive and must be valid indices. Example:
        /// ["c","a","b"] with 0 and 2: pivot "a"; "c" and "a" swap to give ["a","c","b"] with i=1
        /// and j=0. Only the right part recurses, on 1..2 with pivot "c", and its swap gives
        /// ["a","b","c"].
        /// </summary>
        public void Quicksort(System.Collections.Generic.IList<string> elements, int left, int right)
        {
            int i = left;
            int j = right;
            // (left + right) / 2 picks the middle index. The pivot value then stops both scans, so
            // i and j cannot run past the range in the first pass.
            string pivot = elements[(left + right) / 2];
            do
            {
                while (elements[i].CompareTo(pivot) < 0)
                {
                    i += 1;
                }

                while (elements[j].CompareTo(pivot) > 0)
                {
                    j -= 1;
                }

                // i <= j allows i == j; swapping an element with itself just moves both indices
                // past it.
                if (i <= j)
                {
                    string tmp = elements[i];
                    elements[i] = elements[j];
                    elements[j] = tmp;
                    i += 1;
                    j -= 1;
                }
            }
            while (i <= j);
            if (left < j)
                Quicksort(elements, left, j);
            if (i < right)
                Quicksort(elements, i, right);
        }

        /// <summary>
        /// Rebuilds fConnect from the sorted names, grouping files with the same base name. A name
        /// ending in .xml is a VirtualInvoice sidecar when the rest still has an extension
        /// (x.pdf.xml, grouped under x) and a UBL file otherwise (x.xml, grouped under x); any
        /// other name is an image. Example: x.pdf, x.pdf.xml and x.xml give one entry with IMGFile
        /// x.pdf, VIFile x.pdf.xml and UBLFile x.xml, and its fileName is x.xml because UBL takes
        /// priority.
        /// </summary>
        private void UpdateTab(ref System.Collections.Generic.IList<string> filesList, ref System.Collections.Generic.IList<tFileConnect> fConnect)
        {
            int i;
            string fname;
            string fExt;
            {
                // isVI stays true only when no entry was created, and in that case the fileName
                // pass below is skipped.
                bool isVI = true;
                fConnect = new System.Collections.Generic.List<tFileConnect>() { };
                var loopTo = filesList.Count - 1;
                for (int iFile = 0; iFile <= loopTo; iFile++)
                {
                    bool baseUBL = false; // UBL or other xml
                    bool baseVI = false; // VirtualInvoice or other xml
                    fname = System.IO.Path.GetFileNameWithoutExtension(filesList[iFile]);
                    if (fname != "")
                    {
                        fExt = System.IO.Path.GetExtension(filesList[iFile]).ToUpper();
                        if (fExt == ".XML")
                        {
                            if (string.IsNullOrEmpty(System.IO.Path.GetExtension(fname))) // base file file1.pdf = UBL, file1.png = IMG else file1.png.xml = VIFile
                            {
                                baseUBL = true;
                            }
                            else
                            {
                                baseVI = true;
                                fname = System.IO.Path.GetFileNameWithoutExtension(fname);
                            }
                        }

                        // On an existing entry, a UBL name fills IMGFile when that slot is still
                        // empty and UBLFile otherwise, while any non-XML name overwrites IMGFile.
                        i = GetIndexFilesConnect(ref fConnect, fname);
                        if (i == -1)
                        {
                            var fileN = new tFileConnect();
                            isVI = false;
                            fileN.baseName = fname;
                            if (baseVI)
                                fileN.VIFile = filesList[iFile];
                            else if (baseUBL)
                                fileN.UBLFile = filesList[iFile];
                            else
                                fileN.IMGFile = filesList[iFile];
                            fConnect.Add(fileN);
                        }
                        else if (baseVI)
                            fConnect[i].VIFile = filesList[iFile];
                        else if (string.IsNullOrEmpty(fConnect[i].IMGFile) || !baseUBL)
                            fConnect[i].IMGFile = filesList[iFile];
                        else
                            fConnect[i].UBLFile = filesList[iFile];
                    }
                } // next File

                if (!isVI)
                {
                    var loopTo1 = fConnect.Count - 1;
                    // fileName is the UBL file when present, otherwise the image. An entry with
                    // neither, holding only a VirtualInvoice sidecar, has its baseName cleared so
                    // that UpdateFileCOT skips it.
                    for (int ifConnect = 0; ifConnect <= loopTo1; ifConnect++)
                    {
                        if (!string.IsNullOrEmpty(fConnect[ifConnect].UBLFile))
                            fConnect[ifConnect].fileName = fConnect[ifConnect].UBLFile;
                        else
                            fConnect[ifConnect].fileName = fConnect[ifConnect].IMGFile;
                        // Clean View if it's not a virtual invoice
                        if (string.IsNullOrEmpty(fConnect[ifConnect].fileName))
                            fConnect[ifConnect].baseName = "";
                    }
                }
            }
        }

        /// <summary>
        /// One group of archive files sharing a base name, built by UpdateTab. Every field starts
        /// as an empty string rather than null.
        /// </summary>
        public class tFileConnect
        {
            public string baseName = string.Empty; // base file name without UBL or VirtualInvoice extension
            public string fileName = string.Empty; // file name  UBL else IMG
            public string VIFile = string.Empty; // VirtualInvoice file name if exist else Empty
            public string UBLFile = string.Empty; // UBL file name if exist else Empty
            public string IMGFile = string.Empty; // Bitmap file (Png, Jpg, ...) if exist else Empty
        }

        /// <summary>
        /// Linear search for the first entry whose baseName equals the given name exactly, using
        /// ordinal and case-sensitive string equality. It returns that entry's index, or -1 when
        /// none matches.
        /// </summary>
        private int GetIndexFilesConnect(ref System.Collections.Generic.IList<tFileConnect> fConnect, string baseName)
        {
            for (int i = 0; i < fConnect.Count; i++)
            {
                if (fConnect[i].baseName == baseName)
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Overload without logging; it passes a null log to the main UpdateCOTFile.
        /// </summary>
        public void UpdateCOTFile(string DbkCode, string dbktype, string DocNumber, string Bookyear, string Period, string docId, bool toUpdate, bool toDelete, bool byId = false)
        {
            Classes.Logger.Log myLog = null;
            UpdateCOTFile(DbkCode, dbktype, DocNumber, Bookyear, Period, docId, toUpdate, toDelete, ref myLog, byId);
        }

        /// <summary>
        /// Creates or updates the COT record of one entry. The table and index files are created
        /// when absent, and the table is opened shared. The record is sought by DOCID when byId is
        /// set with a real id, and by the journal key otherwise. A found record has all its fields
        /// rewritten, but DOCID only when docId is non-empty; when nothing is found, a new record
        /// is appended with docId as given. COT stays active with the SEEKLINE query in place when
        /// the method returns.
        /// </summary>
        public void UpdateCOTFile(string DbkCode, string dbktype, string DocNumber, string Bookyear, string Period, string docId, bool toUpdate, bool toDelete, ref Classes.Logger.Log myLog, bool byId = false)
        {
            bool found = false;

            string cur_ALIAS = Global.DB.GetCurrentAlias();
            // .DBF/.CDX, as DbClass.CreateNewTable writes them (case-sensitive file systems).
            // The table and its index file are created on first use.
            if (!System.IO.File.Exists(Global.SocParam.PathName.Trim() + @"\" + Global.SocParam.SocShortName.Trim() + "_COT.DBF"))
            {
                CreateCOT();
            }

            if (!System.IO.File.Exists(Global.SocParam.PathName.Trim() + @"\" + Global.SocParam.SocShortName.Trim() + "_COT.CDX"))
            {
                CreateCOTIndex();
            }

            if (!Global.DB.IsAlias("COT"))
            {
                Global.DB.FileOpenExternal("COT", Global.SocParam.PathName.Trim() + @"\" + Global.SocParam.SocShortName.Trim() + "_COT.DBF", "SHARED");
            }

            Global.DB.ActivateAlias("COT");
            // The ID key is docId padded to the 10-character DOCID width, so "123" is followed by
            // seven spaces, which matches the DOCID/space(10) index expression.
            if (byId && docId != "" && docId != "0")
            {
                Global.DB.AddQuery("COT", "SEEKLINE", "ID", "", 0L, "", "", "NO COMMENT");
                Global.DB.ActivateQuery("SEEKLINE");
                Global.DB.MoveTop();
                if (Global.DB.SeekKey(docId.PadRight(10), false))
                {
                    found = true;
                }

            }
            else
            {
                Global.DB.AddQuery("COT", "SEEKLINE", "JNL", "", 0L, "", "", "NO COMMENT");
                Global.DB.ActivateQuery("SEEKLINE");
                Global.DB.MoveTop();
                // The journal key matches the JNL index: DbkCode padded right to 6, the
                // one-character book year, the period as two digits and DocNumber padded left to
                // 8, 17 characters in all. Example: "VEN", "3", "1" and "42" give "VEN   301
                // 42". Convert.ToInt16 throws a FormatException on a non-numeric Period.
                if (Global.DB.SeekKey(DbkCode.PadRight(6) + Bookyear + string.Format("{0:00}", Convert.ToInt16(Period)) + DocNumber.PadLeft(8), false))
                {
                    found = true;
                }
            }

            if (found)
            {
                if (myLog != null)
                {
                    myLog.AddValue("update_file", "COT");
                    myLog.AddValue("update_recno", Global.DB.RecNo("COT").ToString());
                    // The logged key ends with the unpadded DocNumber, because Trim applies to the
                    // padded number.
                    myLog.AddValue("update_reckey", DbkCode.PadRight(6) + Bookyear + string.Format("{0:00}", Convert.ToInt16(Period)) + DocNumber.PadLeft(8).Trim());
                }
                Global.DB.PutFieldValue("COT->DBKCODE", DbkCode, ref myLog);
                Global.DB.PutFieldValue("COT->DBKTYPE", dbktype, ref myLog);
                Global.DB.PutFieldValue("COT->DOCNUMBER", DocNumber, ref myLog);
                Global.DB.PutFieldValue("COT->BOOKYEAR", Bookyear, ref myLog);
                Global.DB.PutFieldValue("COT->PERIOD", string.Format("{0:00}", Convert.ToInt16(Period)), ref myLog);
                if (!string.IsNullOrEmpty(docId))
                    Global.DB.PutFieldValue("COT->DOCID", docId, ref myLog);
                Global.DB.PutFieldValue("COT->TOUPDATE", toUpdate, ref myLog);
                Global.DB.PutFieldValue("COT->TODELETE", toDelete, ref myLog);
                Global.DB.PutFieldValue("COT->DATESTAMP", DateTime.Now.ToString("dd/MM/yyyy"), ref myLog);
                Global.DB.PutFieldValue("COT->TIMESTAMP", DateTime.Now.ToString("hh:mm:ss"), ref myLog);
            }
            else if (Global.DB.RecordAdd("COT", ref myLog))
            {
                Global.DB.PutFieldValue("COT->DBKCODE", DbkCode, ref myLog);
                Global.DB.PutFieldValue("COT->DBKTYPE", dbktype, ref myLog);
                Global.DB.PutFieldValue("COT->DOCNUMBER", DocNumber, ref myLog);
                Global.DB.PutFieldValue("COT->BOOKYEAR", Bookyear, ref myLog);
                Global.DB.PutFieldValue("COT->PERIOD", string.Format("{0:00}", Convert.ToInt16(Period)), ref myLog);
                Global.DB.PutFieldValue("COT->DOCID", docId, ref myLog);
                Global.DB.PutFieldValue("COT->TOUPDATE", toUpdate, ref myLog);
                Global.DB.PutFieldValue("COT->TODELETE", toDelete, ref myLog);
                Global.DB.PutFieldValue("COT->DATESTAMP", DateTime.Now.ToString("dd/MM/yyyy"), ref myLog);
                Global.DB.PutFieldValue("COT->TIMESTAMP", DateTime.Now.ToString("hh:mm:ss"), ref myLog);
            }
            // Flushes and unlocks whether a record was found, added, or neither because RecordAdd
            // returned false.
            Global.DB.FlushAndUnlock("COT");
        }

        /// <summary>
        /// Creates the empty COT table and its three index tags, then closes the table and
        /// reactivates the previous alias.
        /// </summary>
        public bool CreateCOT()
        {
            string cur_ALIAS = Global.DB.GetCurrentAlias();
            bool retVal = true;
            // When sx_Select on the COT work area returns a non-zero code, the alias that
            // GetCurrentAlias then reports is closed before the table is built.
            int rc = Global.DB.sx_Select(Global.DB.sx_WorkArea("COT"));
            if (rc != 0)
            {
                Global.DB.CloseAlias(Global.DB.GetCurrentAlias());
            }

            string tmp = Global.SocParam.SocShortName.Trim() + "_COT";
            string fPName = Global.SocParam.PathName + @"\" + tmp + ".DBF";
            string fPName_cdx = Global.SocParam.PathName + @"\" + tmp + ".CDX";
            // A directory occupying the .DBF path is removed. Directory.Delete without recursion
            // only succeeds when that directory is empty.
            if (System.IO.Directory.Exists(fPName))
                System.IO.Directory.Delete(fPName);
            var copyFile = new DbClass.FileStructure();
            {
                copyFile.Alias = "COT";
                copyFile.Name = Global.SocParam.SocShortName.Trim() + "_COT";
                copyFile.Path = Global.SocParam.PathName + @"\";

                // Define the file structure
                copyFile.Fields.Add(new DbClass.Fields("DBKCODE", "C", 6));
                // The field widths fix the key formats used elsewhere: DBKCODE 6 and DOCNUMBER 8
                // match the PadRight(6) and PadLeft(8) seek keys, and BOOKYEAR 1 and PERIOD 2
                // match the one-character year and two-digit period. DOCID 10 matches the
                // PadRight(10) id key, and TIMESTAMP 8 fits the hh:mm:ss text.
                copyFile.Fields.Add(new DbClass.Fields("DBKTYPE", "C", 1));
                copyFile.Fields.Add(new DbClass.Fields("DOCNUMBER", "C", 8));
                copyFile.Fields.Add(new DbClass.Fields("BOOKYEAR", "C", 1));
                copyFile.Fields.Add(new DbClass.Fields("PERIOD", "C", 2));
                copyFile.Fields.Add(new DbClass.Fields("DOCID", "C", 10));
                copyFile.Fields.Add(new DbClass.Fields("LASTUPD", "D", 8));
                copyFile.Fields.Add(new DbClass.Fields("TOUPDATE", "L", 1));
                copyFile.Fields.Add(new DbClass.Fields("TODELETE", "L", 1));
                copyFile.Fields.Add(new DbClass.Fields("LASTSTATUS", "C", 1));
                copyFile.Fields.Add(new DbClass.Fields("DATESTAMP", "D", 8));
                copyFile.Fields.Add(new DbClass.Fields("TIMESTAMP", "C", 8));
            }

            // Create the file
            if (Global.DB.CreateNewTable(copyFile))
            {
                // Define indexes
                Global.DB.CreateNewIndexes(new DbClass.IndexStructure("COT", "JNL", tmp, "iif(.not. deleted(),dbkcode+bookyear+period+str(val(docnumber),8),space(17))", DbClass.IndexStructure.IndexType.idxNone, DbClass.IndexStructure.IndexDirection.idxAscend));
                // There are three tags. JNL orders by the journal key (6+1+2+8 = 17 characters),
                // DATE by 'X' + DTOS date + time + journal key (1+8+8+17 = 34), and ID by DOCID
                // (10). Deleted records are indexed as spaces of the same width.
                Global.DB.CreateNewIndexes(new DbClass.IndexStructure("COT", "DATE", tmp, "iif(.not. deleted(),'X'+DTOS(DATESTAMP)+TIMESTAMP+dbkcode+bookyear+period+str(val(docnumber),8), Space(34))", DbClass.IndexStructure.IndexType.idxNone, DbClass.IndexStructure.IndexDirection.idxAscend));
                Global.DB.CreateNewIndexes(new DbClass.IndexStructure("COT", "ID", tmp, "iif(.not. deleted(),DOCID,space(10))", DbClass.IndexStructure.IndexType.idxNone, DbClass.IndexStructure.IndexDirection.idxAscend));
                Global.DB.FileClose("COT");
                // Ferme la table
            }
            Global.DB.ActivateAlias(cur_ALIAS);
            return retVal;
        }

        /// <summary>
        /// Rebuilds the three COT tags into the .CDX beside an existing table, and returns false
        /// only when the .DBF is missing. It opens COT when needed and closes it afterwards, which
        /// is why UpdateCOTFile tests IsAlias after calling it.
        /// </summary>
        public bool CreateCOTIndex()
        {
            string tmp = Global.SocParam.SocShortName.Trim() + "_COT";
            if (!System.IO.File.Exists(Global.SocParam.PathName.Trim() + @"\" + tmp + ".DBF"))
                return false;
            string cur_ALIAS = Global.DB.GetCurrentAlias();
            int rc = Global.DB.sx_Select(Global.DB.sx_WorkArea("COT"));
            if (rc != 0)
            {
                Global.DB.CloseAlias(Global.DB.GetCurrentAlias());
            }

            if (!Global.DB.IsAlias("COT"))
            {
                Global.DB.FileOpenExternal("COT", Global.SocParam.PathName.Trim() + @"\" + tmp + ".DBF", "SHARED");
            }

            string fPName_cdx = Global.SocParam.PathName + @"\" + tmp + ".CDX";
            if (System.IO.Directory.Exists(fPName_cdx))
                System.IO.Directory.Delete(fPName_cdx);


            // Define indexes
            Global.DB.CreateNewIndexes(new DbClass.IndexStructure("COT", "JNL", fPName_cdx, "iif(.not. deleted(),dbkcode+bookyear+period+str(val(docnumber),8),space(17))", DbClass.IndexStructure.IndexType.idxNone, DbClass.IndexStructure.IndexDirection.idxAscend));
            Global.DB.CreateNewIndexes(new DbClass.IndexStructure("COT", "DATE", fPName_cdx, "iif(.not. deleted(),'X'+DTOS(DATESTAMP)+TIMESTAMP+dbkcode+bookyear+period+str(val(docnumber),8), Space(34))", DbClass.IndexStructure.IndexType.idxNone, DbClass.IndexStructure.IndexDirection.idxAscend));
            Global.DB.CreateNewIndexes(new DbClass.IndexStructure("COT", "ID", fPName_cdx, "iif(.not. deleted(),DOCID,space(10))", DbClass.IndexStructure.IndexType.idxNone, DbClass.IndexStructure.IndexDirection.idxAscend));
            Global.DB.FileClose("COT");
            // Ferme la table
            Global.DB.ActivateAlias(cur_ALIAS);
            return true;
        }
        /// <summary>
        /// Fills the ref outputs from the first line of the entry with DOCTYPE "1" or "2", read
        /// through a JNL range query whose start and end keys are the same 17-character entry key.
        /// It also reads the CSF record of that line's third party. Outputs that no matching line
        /// or record supplies keep the caller's values. It returns straight away, with nothing
        /// changed, when the company's _COT.DBF file is absent.
        /// </summary>
        private void GetACTValue(string DbkCode, string DocNumber, string Bookyear, string Period, ref string duedate, ref string Amount, ref string vat_no, ref string refAccountName, ref string datedoc, ref string dbktype, ref string curr, ref string paymentReference, ref int paymentStatus, ref string reference, ref string thirdCode, ref string bankAccountIban, ref string bankAccountBic)
        {
            bool found = false;
            string cur_ALIAS = Global.DB.GetCurrentAlias();
            if (!System.IO.File.Exists(Global.SocParam.PathName + @"\" + Global.SocParam.SocShortName.Trim() + "_COT.DBF"))
            {
                return;
            }

            Global.DB.ActivateAlias("ACT");
            Global.DB.AddQuery("ACT", "SEEKACT", "JNL", "", 0L, DbkCode.PadRight(6) + Bookyear + string.Format("{0:00}", Convert.ToInt16(Period)) + DocNumber.PadLeft(8), DbkCode.PadRight(6) + Bookyear + string.Format("{0:00}", Convert.ToInt16(Period)) + DocNumber.PadLeft(8), "NO COMMENT");
            Global.DB.ActivateQuery("SEEKACT");
            Global.DB.MoveTop();
            while (!Global.DB.SelectionEof() && !found)
            {
                if (Global.DB.GetStringValue("ACT->DOCTYPE") == "1" || Global.DB.GetStringValue("ACT->DOCTYPE") == "2")
                {
                    // Only raw date strings longer than 4 characters are converted, to yyyy-MM-dd;
                    // with shorter ones, duedate and datedoc keep their previous values.
                    if (!string.IsNullOrWhiteSpace(Global.DB.GetStringValue("ACT->DUEDATE")) && Global.DB.GetStringValue("ACT->DUEDATE").Trim().Length > 4)
                        duedate = Global.DB.GetDateValue("ACT->DUEDATE").ToString("yyyy-MM-dd");
                    if (!string.IsNullOrWhiteSpace(Global.DB.GetStringValue("ACT->DATEDOC")) && Global.DB.GetStringValue("ACT->DATEDOC").Trim().Length > 4)
                        datedoc = Global.DB.GetDateValue("ACT->DATEDOC").ToString("yyyy-MM-dd");
                    dbktype = Global.DB.GetStringValue("ACT->DBKTYPE");
                    curr = Global.DB.GetStringValue("ACT->CURRCODE").Trim();
                    if (string.IsNullOrEmpty(curr))
                        curr = "EUR";
                    // Amount is sent in hundredths and negated when dbktype is below 2. Example:
                    // AMOUNTEUR 123.45 gives "-12345" with dbktype "1" and "12345" with dbktype
                    // "2". Foreign currencies use CURRAMOUNT instead. Convert.ToInt32 rounds any
                    // remaining fraction to the nearest even integer and throws beyond the Int32
                    // range.
                    if (curr == "EUR")
                        Amount = Convert.ToString(Convert.ToInt32(Global.DB.GetDecimalValue("ACT->AMOUNTEUR") * 100 * (Convert.ToInt16(dbktype) < 2 ? -1 : 1)));
                    else
                        Amount = Convert.ToString(Convert.ToInt32(Global.DB.GetDecimalValue("ACT->CURRAMOUNT") * 100 * (Convert.ToInt16(dbktype) < 2 ? -1 : 1)));
                    reference = Global.DB.GetStringValue("ACT->COMMENT").Trim();
                    paymentReference = Global.DB.GetStringValue("ACT->COMMENTEXT").Trim();
                    // A matched entry reports status 1, which UpdateFileCOT then adds to the
                    // invoice query as payment_status.
                    paymentStatus = Global.DB.GetBooleanValue("ACT->IsMatched") ? 1 : 0;
                    thirdCode = Global.DB.GetStringValue("act->accountrp");
                    Global.DB.ActivateAlias("CSF");
                    Global.DB.AddQuery("CSF", "SEEKCSF", "NUMBER", "", 0L, "", "", "");
                    Global.DB.ActivateQuery("SEEKCSF");
                    Global.DB.MoveTop();
                    // The CSF key is the line's DOCTYPE followed by its ACCOUNTRP, so the lookup
                    // depends on both the document type and the account code.
                    if (Global.DB.SeekKey(Global.DB.GetStringValue("act->doctype") + Global.DB.GetStringValue("act->accountrp"), false))
                    {
                        vat_no = Global.DB.GetStringValue("csf->VATNUMBER").Trim();
                        refAccountName = Global.DB.GetStringValue("csf->NAME1").Trim();
                        bankAccountIban = Global.DB.GetStringValue("csf->ibanauto").Trim();
                        bankAccountBic = Global.DB.GetStringValue("csf->Bicauto").Trim();
                    }
                    // ACT is reactivated before MoveNext so that the loop keeps walking the
                    // SEEKACT selection, and found ends the loop after this line.
                    Global.DB.ActivateAlias("ACT");
                    found = true;
                }
                Global.DB.MoveNext();
            }
            // Removes both queries and restores the caller's alias, whether or not a line matched.
            Global.DB.RemoveQuery("SEEKCSF");
            Global.DB.RemoveQuery("SEEKACT");
            Global.DB.ActivateAlias(cur_ALIAS);
        }

        /// <summary>
        /// Lists the COT records whose TOUPDATE or TODELETE is true, in JNL key order, as
        /// COTToTreat items carrying the entry key, both flags and DOCID. Path is set to the
        /// archive folder plus the journal_period_docnumber_ prefix only when at least one file
        /// with that prefix exists, and stays empty otherwise. It returns null, not an empty list,
        /// when COT is not open and its .DBF or .CDX file is missing.
        /// </summary>
        public System.Collections.Generic.List<COTToTreat> GetCOTToSynchronize()
        {
            System.Collections.Generic.List<COTToTreat> retVal = new System.Collections.Generic.List<COTToTreat>();
            string cur_alias = Global.DB.GetCurrentAlias();
            if (!Global.DB.IsAlias("COT"))
            {
                if (!System.IO.File.Exists(Global.SocParam.PathName.Trim() + @"\" + Global.SocParam.SocShortName.Trim() + "_COT.DBF") || !System.IO.File.Exists(Global.SocParam.PathName.Trim() + @"\" + Global.SocParam.SocShortName.Trim() + "_COT.CDX"))
                {
                    return null;
                }

                if (!Global.DB.IsAlias("COT"))
                {
                    Global.DB.FileOpenExternal("COT", Global.SocParam.PathName.Trim() + @"\" + Global.SocParam.SocShortName.Trim() + "_COT.DBF", "SHARED");
                }
            }

            Global.DB.ActivateAlias("COT");
            // The filter is the expression TOUPDATE=.T. OR TODELETE=.T., applied to the JNL tag.
            Global.DB.AddQuery("COT", "SEEKCOT", "JNL", "TOUPDATE=.T. OR TODELETE=.T.", 0L, "", "", "NOCOMMENT");
            Global.DB.ActivateQuery("SEEKCOT");
            Global.DB.MoveTop();
            while (!Global.DB.SelectionEof())
            {
                var toSync = new COTToTreat();
                // Bare field names are read from the active COT alias at the current record of
                // SEEKCOT.
                toSync.EntryInformation.Bookyear = Global.DB.GetStringValue("BOOKYEAR");
                toSync.EntryInformation.DocNr = Global.DB.GetStringValue("DOCNUMBER");
                toSync.EntryInformation.Journal = Global.DB.GetStringValue("DBKCODE");
                toSync.EntryInformation.Period = Global.DB.GetStringValue("PERIOD");
                toSync.ToDelete = Global.DB.GetBooleanValue("TODELETE");
                toSync.ToUpdate = Global.DB.GetBooleanValue("TOUPDATE");
                toSync.DocID = Global.DB.GetStringValue("DOCID");
                toSync.Path = "";
                string path = Tools.GetDirOfScannedArchive(Tools.YearVal(toSync.EntryInformation.Bookyear), toSync.EntryInformation.Journal.Trim(), toSync.EntryInformation.Period.Trim(), true);
                string prefix = toSync.EntryInformation.Journal.Trim() + "_" + toSync.EntryInformation.Period.Trim() + "_" + toSync.EntryInformation.DocNr.Trim() + "_";
                string pathDoc = path + prefix;
                // The pattern prefix + "*.*" matches names that start with the prefix, for example
                // "VEN_01_42_a.pdf" for the prefix "VEN_01_42_".
                if (System.IO.Directory.GetFiles(path, prefix + "*.*").Length > 0)
                {
                    toSync.Path = pathDoc;
                }

                retVal.Add(toSync);
                Global.DB.MoveNext();
            }

            Global.DB.RemoveQuery("SEEKCOT");
            Global.DB.ActivateAlias(cur_alias);
            return retVal;
        }
    }
}
