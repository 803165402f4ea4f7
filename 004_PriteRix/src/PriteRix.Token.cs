/*
 * Covers the work done once a folder is set up: storing Connect credentials and tokens, opening a
 * book year, reading folder, book year, accounting and bank details, importing invoices and Coda,
 * Soda and Efff files, making backups, and reading stored results back. The calls share the flags
 * InitFolderDone, DossierOpened, BookYearOpened, ErrorModeOpened and ErrorEncrypted, the _Result
 * list and the cursor of Global.DB. They expect folder initialisation first, then OpenBookYear,
 * then any import, backup or result query, and they refuse with a code when a step is missing.
 * Import and backup calls add PriteRixResult rows and pass the list to Tools.SaveResultToDBF.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using WinBooksConnect;
using PriteRix.Classes;
using static PriteRix.Classes.Logger;
using System.Reflection;

namespace PriteRix
{
    public partial class PriteRix
    {
        #region private properties and methods 

        /// <summary>
        /// Builds the Connect object once and links it to the shared Global and Tools. The
        /// constructor calls this, so every Connect setter below can use this.Connect. The token
        /// starts as an empty AuthToken rather than null, and the client id, secret and base URL
        /// start as empty strings, so CompaniesInConnect first sees blank credentials and falls
        /// back to SetApplication(0). Returns true whether or not a Connect already existed.
        /// </summary>
        private Boolean InitializeConnectDll()
        {
            // When a Connect already exists nothing is reset, so a second call keeps the token and
            // credentials set through the public setters.
            if (this.Connect == null)
            {
                Connect = new Connect() ;
                Connect.Global = this.Global;
                Connect.Tools = this.Tools;
                Tools.ConnectToken = new AuthToken("", "", 0);
                Tools.ConnectClientId = "";
                Tools.ConnectClientSecret = "";
                Tools.ConnectBaseUrl = "";
                // Each public setter below repeats this call after it changes a value, so the
                // connected flag is false after any change of token, base URL, client id or
                // secret.
                this.Connect.SetIsConnected(false);
            }

            return true;
        }

        /// <summary>
        /// Only drops the reference; Tools keeps its token and credentials. A later
        /// InitializeConnectDll would build a new Connect and overwrite them with empty values.
        /// While Connect is null, the setters and COTToSynchronise, which all call members of
        /// this.Connect, would dereference null.
        /// </summary>
        private void UnInitializeConnectDll()
        {
            this.Connect = null;
        }

        #endregion private properties and methods 

        #region GlobalCommand

        /// <summary>
        /// Reset the token for using WinBooks via Connect
        /// </summary>
        public void ResetConnectionToConnect()
        {
            // The log entry carries only the method name, and the setters below log only the
            // method name and parameter names, so no token, client id or secret value is written
            // to the log.
            Logger.Info<PriteRix>(new Log("ResetConnectionToConnect", ""));

            // Unlike InitializeConnectDll, this sets the token to null. A later CompaniesInConnect
            // then throws while it reads access_token inside its first try block, and it returns
            // that exception's message as text until a token is set again.
            Tools.ConnectToken = null;
            Tools.ConnectClientId = "";
            Tools.ConnectClientSecret = "";
            Tools.ConnectBaseUrl = "";
            this.Connect.SetIsConnected(false);
        }

        #endregion GlobalCommand

        #region ConnectCommands
        /// <summary>
        /// Set the token for using WinBooks via Connect
        /// </summary>
        /// <param name="_token"></param>
        public void SetConnectToken(AuthToken _token)
        {
            // Stores the caller's AuthToken as given, including null, in Tools. CompaniesInConnect
            // reads its access_token, token_type and expires_in from there.
            Logger.Info<PriteRix>(new Log("SetConnectToken", "AuthToken"));

            Tools.ConnectToken = _token;
            this.Connect.SetIsConnected(false);
        }

        /// <summary>
        /// Set the token for using WinBooks via Connect
        /// </summary>
        /// <param name="_token"></param>
        /// <param name="_type"></param>
        /// <param name="_expires"></param>
        public void SetConnectToken(string _token, string _type, int _expires)
        {
            Logger.Info<PriteRix>(new Log("SetConnectToken", "token, type, expires"));

            // Wraps the three parts in a new AuthToken. CompaniesInConnect later passes them back
            // as access_token, token_type and expires_in, so _expires reaches the client
            // unchanged.
            Tools.ConnectToken = new AuthToken(_token, _type, _expires);
            this.Connect.SetIsConnected(false);
        }

        /// <summary>
        /// Set the base url for using WinBooks via Connect
        /// </summary>
        /// <param name="baseUrl"></param>
        public void SetConnectBaseUrl(String baseUrl)
        {
            Logger.Info<PriteRix>(new Log("SetConnectBaseUrl", ""));

            // A blank base URL makes CompaniesInConnect call SetAccessToken. Any non-blank value
            // makes it call SetAccessTokenAndBaseUrl with this URL.
            Tools.ConnectBaseUrl = baseUrl;
            this.Connect.SetIsConnected(false);
        }

        /// <summary>
        /// Set the Client Id for Winbooks RestAPI server
        /// </summary>
        /// <param name="sClientId"></param>
        public void SetConnectClientId(String sClientId)
        {
            Logger.Info<PriteRix>(new Log("SetConnectClientId", ""));

            // CompaniesInConnect sends the client id only when both the id and the secret are
            // non-blank; otherwise it calls SetApplication(0).
            Tools.ConnectClientId = sClientId;
            this.Connect.SetIsConnected(false);
        }

        /// <summary>
        /// Set the client secret
        /// </summary>
        /// <param name="sClientSecret"></param>
        public void SetConnectClientSecret(String sClientSecret)
        {
            Logger.Info<PriteRix>(new Log("SetConnectClientSecret", ""));

            // Same pairing as the client id: a blank secret alone is enough to switch
            // CompaniesInConnect to SetApplication(0), even when the id is set.
            Tools.ConnectClientSecret = sClientSecret;
            this.Connect.SetIsConnected(false);
        }

        /// <summary>
        /// Set the base url the client id and client secret for Winbooks RestAPI server
        /// </summary>
        /// <param name="sbaseurl"></param>
        /// <param name="sClientId"></param>
        /// <param name="sClientSecret"></param>
        public void InitConnect(String sbaseurl, String sClientId, String sClientSecret)
        {
            Logger.Info<PriteRix>(new Log("InitConnect", ""));

            // Sets all three values and resets the connected flag once. The token is not touched
            // here; it stays whatever SetConnectToken or the constructor left.
            Tools.ConnectBaseUrl = sbaseurl;
            Tools.ConnectClientId = sClientId;
            Tools.ConnectClientSecret = sClientSecret;
            this.Connect.SetIsConnected(false);
        }

        /// <summary>
        /// Return the list of the companies available in Connect
        /// </summary>
        public String CompaniesInConnect()
        {
            // Builds its own WinBooksConnect client on each call from the values stored in Tools;
            // this.Connect is not used here. The answer is always a string: an error text from the
            // first step that fails, or the list of company names.
            WinBooksConnect.WinBooksConnect wbcCon = new WinBooksConnect.WinBooksConnect();
            WinBooksConnect.Result res = new WinBooksConnect.Result();

            // Both the client id and the client secret must be non-blank to be sent. If either is
            // null, empty or white space, neither is sent and SetApplication(0) is used.
            if (String.IsNullOrWhiteSpace(Tools.ConnectClientId) || String.IsNullOrWhiteSpace(Tools.ConnectClientSecret))
                wbcCon.SetApplication(0);
            else
            {
                wbcCon.SetClientId(Tools.ConnectClientId);
                wbcCon.SetClientSecret(Tools.ConnectClientSecret);
            }

            try
            {
                // The three token parts go to the client as stored. A null ConnectToken throws at
                // this point, and the catch below turns the exception into returned text.
                if (String.IsNullOrWhiteSpace(Tools.ConnectBaseUrl))
                    res = wbcCon.SetAccessToken(Tools.ConnectToken.access_token, Tools.ConnectToken.token_type, Tools.ConnectToken.expires_in);
                else
                    res = wbcCon.SetAccessTokenAndBaseUrl(Tools.ConnectToken.access_token, Tools.ConnectToken.token_type, Tools.ConnectToken.expires_in, Tools.ConnectBaseUrl);
            }
            catch (System.Exception exc)
            {
                // Any exception from the token step ends the call with its message, and
                // GetCompanies is not tried.
                return "Error when calling SetAccessToken : " + exc.Message;
            }

            //Test la connexion à Connect :
            if (res.IsSuccess == false)
                return "Error when trying to login : " + res.ErrorCode.ToString() + " - " + res.ErrorMessage;

            // Get companies
            try
            {
                // Reached only when the token step reported success. The result object is then
                // replaced by the companies answer.
                res = wbcCon.GetCompanies();
            }
            catch (System.Exception exc)
            {
                // An exception thrown by GetCompanies is also turned into returned text, so no
                // exception leaves this method.
                return "Error when calling SetAccessToken : " + exc.Message;
            }

            // A reply with IsSuccess false gives its error code and message. For example, code 5
            // with message M returns "Error when trying to connect to Company : 5 - M".
            if (res.IsSuccess == false)
                return "Error when trying to connect to Company : " + res.ErrorCode.ToString() + " - " + res.ErrorMessage;

            // List all companies in WinBooks Connect:
            String myListCompanies = "#";

            // Builds the list as one string. It starts with "#" and each company adds "#" plus its
            // name, so companies A and B give "##A#B" and no company gives "#". A fixed label is
            // put in front on return.
            for (int v = 0; v < res.Companies.Count(); v++)
            {
                // Item(v) is read by index from 0 to Count() - 1, in the order the reply holds.
                myListCompanies += "#" + res.Companies.Item(v).name;
            }

            return "list of retrieve company : " + myListCompanies;

        }
        #endregion ConnectCommands

        #region BookyearCommands

        /// <summary>
        /// Open the last bookyear of the folder
        /// </summary>
        /// <param name="exclusive">open the booyear in exclusive mode</param>
        /// <returns>1: if OK, >0 : if nok</returns>
        public int OpenBookYear(Boolean exclusive = false)
        {
            // Opens the book year whose number equals the folder's book year count. Return codes:
            // 1 opened, -1 no folder, -2 blank folder name, -3 no book year, -4 number 0, -6 files
            // could not be opened in the asked mode, -7 encrypted.
            Log myLog = new Log();
            myLog.InitLog("Trying open Bookyear", MethodBase.GetCurrentMethod().Name);

            // All three flags are cleared first, so after a failed call BookYearOpened is false
            // and at most one of ErrorModeOpened and ErrorEncrypted is true. The import, backup
            // and result methods read these two flags to answer "Database opening failed" or
            // "Encrypted folder" instead of a plain "Bookyear not opened".
            BookYearOpened = false;
            ErrorModeOpened = false;
            ErrorEncrypted = false;

            // DossierOpened reads the ini flag that OpenDossier sets when Tools.UseIniFile is
            // true, and the flag InitFolder sets otherwise.
            if (DossierOpened == false)
            {
                _Result.Add(new PriteRixResult("OpenBookYear failed", false, "0030", "Folder not opened"));

                myLog.AddValue("message", "Error while opening bookyear, folder not opened");
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "0030").AddValue("error_message", "folder not opened").AddValue("return_code", "-1"));

                return -1;
            }

            // SocParam.Name is checked here, not SocShortName. An empty name stops the call with
            // -2 before the book year count is read.
            if (String.IsNullOrEmpty(Global.SocParam.Name) == true)
            {
                _Result.Add(new PriteRixResult("OpenBookYear failed", false, "0033", "Folder Name is empty"));

                myLog.AddValue("message", "Error while opening bookyear, folder name is empty");
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "0033").AddValue("error_message", "Folder name is empty").AddValue("return_code", "-2"));

                return -2;
            }

            myLog.AddValue("folder_name", this.Global.SocParam.SocShortName);

            // A folder with no book year gives -3, and nothing is opened.
            if (this.Global.SocParam.BookyearCount.Equals(0))
            {
                _Result.Add(new PriteRixResult("OpenBookYear failed", false, "0031", "No Bookyear found in folder (BookYearCount = 0)"));

                myLog.AddValue("message", "Error while opening bookyear, no bookyear found in the folder");
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "0031").AddValue("error_message", "No bookyear found in the folder (bookyear count = 0)").AddValue("return_code", "-3"));

                return -3;
            }

            // The number opened is the count itself: a folder with 5 book years opens number 5.
            int bookYearNum = this.Global.SocParam.BookyearCount;
            // CurrentBookyearNum changes before the open is tried, so it keeps the new number even
            // when the mode or encryption checks below fail.
            this.Global.SocParam.CurrentBookyearNum = bookYearNum;

            myLog.AddValue("bookyear_num", bookYearNum.ToString());
            if (this.Global.SocParam.CurrentBookyearNum.Equals(0))
            {
                _Result.Add(new PriteRixResult("OpenBookYear failed", false, "0032", "Trying to open the bookyear number 0"));

                myLog.AddValue("message", "Error while opening bookyear, can not open the bookyear number 0");
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "0032").AddValue("error_message", "Can not open the bookyear number 0").AddValue("return_code", "-4"));

                return -4;
            }


            // The mode passed to FilesOpenAll is a word: exclusive true gives "EXCLUSIVE", and
            // false or omitted gives "SHARED".
            myLog.AddValue("database_mode", exclusive ? "EXCLUSIVE" : "SHARED");
            // The book year number is passed as its decimal string, so 5 becomes "5". A false
            // result sets ErrorModeOpened and returns -6 with result code 0036.
            if (this.Global.DB.FilesOpenAll(Convert.ToString(this.Global.SocParam.CurrentBookyearNum), exclusive ? "EXCLUSIVE" : "SHARED") == false)
            {
                // We can not Open bookyear in exclusive mode
                ErrorModeOpened = true;
                this._Result.Add(new PriteRixResult("OpenBookYear failed", false, "0036", "Trying to open the bookyear in " + (exclusive ? "EXCLUSIVE" : "SHARED") + " mode"));

                myLog.AddValue("message", "Error while opening bookyear, can not open the bookyear in asked mode");
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "0036").AddValue("error_message", "Can not open the bookyear in asked mode : " + (exclusive ? "EXCLUSIVE" : "SHARED")).AddValue("return_code", "-6"));

                return -6;
            }

            // Encryption is tested on the ACT alias after all files are open. ErrorEncrypted makes
            // later import and backup calls answer with code 0007.
            if (this.Global.DB.FileIsEncrypted("ACT"))
            {
                myLog.AddValue("is_encrypted", "true");
                ErrorEncrypted = true;
                this._Result.Add(new PriteRixResult("OpenBookYear failed", false, "0037", "Folder is encrypted"));

                myLog.AddValue("message", "Error while opening bookyear, can not open because it's a encrypted folder");
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "0037").AddValue("error_message", "Folder is encrypted").AddValue("return_code", "-7"));

                return -7;
            }

            myLog.AddValue("is_encrypted", "false");
            // ShortLabel is read only after the open succeeded, and only for the log.
            myLog.AddValue("bookyear_name", this.Global.SocParam.ShortLabel());
            _Result.Add(new PriteRixResult("OpenBookYear done", true, "", String.Format("Bookyear nr {0} opened", this.Global.SocParam.CurrentBookyearNum.ToString())));

            // BookYearOpened becomes true only here, after every check passed. The import, backup
            // and query methods all require this flag.
            BookYearOpened = true;
            Logger.Info<PriteRix>(myLog.AddValue("error_code", "").AddValue("error_message", "").AddValue("return_code", "1"));

            return 1;
        }

        /// <summary>
        /// Open the bookyear of the folder for the shortname
        /// </summary>
        /// <param name="shortName">Bookyear name to open</param>
        /// <param name="exclusive">open the booyear in exclusive mode</param>
        /// <returns>1: if OK, >0 : if nok</returns>
        public int OpenBookYear(string shortName, Boolean exclusive = false)
        {
            Log myLog = new Log();
            // Same checks and return codes as the parameterless overload. Only the way the book
            // year number is found differs, and the log records the requested short name.
            myLog.InitLog("Opening bookyear", MethodBase.GetCurrentMethod().Name, "", shortName);

            BookYearOpened = false;
            ErrorModeOpened = false;
            ErrorEncrypted = false;

            if (DossierOpened == false)
            {
                this._Result.Add(new PriteRixResult("OpenBookYear failed", false, "0030", "Folder not opened"));

                myLog.AddValue("message", "Error while opening bookyear, folder not opened");
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "0030").AddValue("error_message", "Folder not opened").AddValue("return_code", "-1"));

                return -1;
            }

            // On an empty folder name the log also records SocShortName and Name, so the entry
            // shows both values.
            if (String.IsNullOrEmpty(Global.SocParam.Name) == true)
            {
                _Result.Add(new PriteRixResult("OpenBookYear failed", false, "0033", "Folder Name is empty"));

                myLog.AddValue("message", "Error while opening bookyear, folder name is empty");
                myLog.AddValue("ShortName", Global.SocParam.SocShortName);
                myLog.AddValue("SocName", Global.SocParam.Name);
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "0033").AddValue("error_message", "Folder name is empty").AddValue("return_code", "-2"));

                return -2;
            }

            myLog.AddValue("folder_name", this.Global.SocParam.SocShortName);

            if (this.Global.SocParam.BookyearCount.Equals(0))
            {
                _Result.Add(new PriteRixResult("OpenBookYear failed", false, "0031", "No Bookyear found in folder (BookYearCount = 0)"));
                myLog.AddValue("message", "Error while opening bookyear, no bookyear found in folder");
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "0031").AddValue("error_message", "No bookyear found in folder (bookyear count = 0)").AddValue("return_code", "-3"));

                return -3;
            }

            // The number comes from the short name through SocParam. A name that yields 0 is
            // rejected by the check below with -4, after CurrentBookyearNum has already been set
            // to 0.
            int bookYearNum = this.Global.SocParam.GetBookyearNumFromName(shortName);
            this.Global.SocParam.CurrentBookyearNum = bookYearNum;

            myLog.AddValue("bookyear_num", bookYearNum.ToString());

            if (Global.SocParam.CurrentBookyearNum.Equals(0))
            {
                this._Result.Add(new PriteRixResult("OpenBookYear failed", false, "0032", "Trying to open the bookyear number 0"));

                myLog.AddValue("message", "Error while opening bookyear, can not open the bookyear number 0");
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "0032").AddValue("error_message", "Can not open the bookyear number 0").AddValue("return_code", "-4"));

                return -4;
            }

            myLog.AddValue("database_mode", exclusive ? "EXCLUSIVE" : "SHARED");
            // A failure here leaves CurrentBookyearNum on the looked-up number, with
            // BookYearOpened false and ErrorModeOpened true.
            if (Global.DB.FilesOpenAll(Convert.ToString(Global.SocParam.CurrentBookyearNum), exclusive ? "EXCLUSIVE" : "SHARED") == false)
            {
                // We can not Open bookyear in exclusive mode
                ErrorModeOpened = true;
                this._Result.Add(new PriteRixResult("OpenBookYear failed", false, "0036", "Trying to open the bookyear in " + (exclusive ? "EXCLUSIVE" : "SHARED") + " mode"));

                myLog.AddValue("message", "Error while opening bookyear, can not open the bookyear in asked mode");
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "0036").AddValue("error_message", "Can not open the bookyear in asked mode : " + (exclusive ? "EXCLUSIVE" : "SHARED")).AddValue("return_code", "-6"));

                return -6;
            }

            // As in the other overload, an encrypted ACT file ends the call with -7 after the
            // files were opened.
            if (Global.DB.FileIsEncrypted("ACT"))
            {
                myLog.AddValue("is_encrypted", "true");
                ErrorEncrypted = true;
                this._Result.Add(new PriteRixResult("OpenBookYear failed", false, "0037", "Folder is encrypted"));

                myLog.AddValue("message", "Error while opening bookyear, can not open because it's a encrypted folder");
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "0037").AddValue("error_message", "Folder is encrypted").AddValue("return_code", "-7"));

                return -7;
            }

            myLog.AddValue("is_encrypted", "false");

            BookYearOpened = true;
            // The result text names both values: short name A and number 3 give "Bookyear A - nr 3
            // opened".
            this._Result.Add(new PriteRixResult("OpenBookYear done", true, "", String.Format("Bookyear {0} - nr {1} opened", shortName, this.Global.SocParam.CurrentBookyearNum.ToString())));
            Logger.Info<PriteRix>(myLog.AddValue("error_code", "").AddValue("error_message", "").AddValue("return_code", "1"));

            return 1;
        }

        #endregion

        #region InformationCommands

        /// <summary>
        /// Return Folder information (bookyear opened or not)
        /// </summary>
        /// <returns>FolderInformation object</returns>
        public FolderInformation GetFolderInformation()
        {
            // The FolderInformation object is built from the shared Global and Tools before the
            // folder check. When no folder is open, null is returned and only a log entry with
            // code 9999 records why; no row is added to _Result.
            FolderInformation folderInformation = new FolderInformation(Global, Tools);

            Log myLog = new Log();
            myLog.InitLog("Retrieve folder information", MethodBase.GetCurrentMethod().Name);

            if (!DossierOpened)
            {
                myLog.AddValue("message", "Error while retrieve folder information, no folder opened");
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "9999").AddValue("error_message", "No folder opened"));
                return null;
            }

            // ShortName and Name are read from the returned object only for the log.
            myLog.AddValue("folder_shortname", folderInformation.ShortName);
            myLog.AddValue("folder_name", folderInformation.Name);

            Logger.Info<PriteRix>(myLog.AddValue("error_code", "").AddValue("error_message", ""));
            return folderInformation;
        }

        /// <summary>
        /// Return the information for bookyear
        /// </summary>
        /// <returns>Bookyear object</returns>
        public Bookyear GetBookyearInformation()
        {
            // Returns the open book year. It returns null when either the folder or the book year
            // is not open, with a 9999 log entry and nothing added to _Result.
            Bookyear bookyear = new Bookyear();
            bookyear.Global = this.Global;
            bookyear.Tools = this.Tools;

            Log myLog = new Log();
            myLog.InitLog("Retrieve bookyear information", MethodBase.GetCurrentMethod().Name);

            if (!DossierOpened || !BookYearOpened)
            {
                myLog.AddValue("message", "Error while retrieve bookyear information, folder or bookyear not opened");
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "9999").AddValue("error_message", "folder or bookyear not opened"));
                return null;
            }

            // Only Number is set here; the object shares Global and Tools with this class.
            bookyear.Number = this.Global.SocParam.CurrentBookyearNum;
            myLog.AddValue("folder_name", Global.SocParam.SocShortName);
            myLog.AddValue("bookyear_num", Global.SocParam.CurrentBookyearNum.ToString());
            myLog.AddValue("bookyear_name", Global.SocParam.ShortLabel());

            Logger.Info<PriteRix>(myLog.AddValue("error_code", "").AddValue("error_message", ""));
            return bookyear;
        }

        /// <summary>
        /// Return the information of the bookyear number
        /// </summary>
        /// <param name="myBookyearnum">Bookyear number</param>
        /// <returns>Bookyear object</returns>
        public Bookyear GetBookyearInformation(int myBookyearnum)
        {
            // Works on any book year number of the open folder without opening it: only
            // DossierOpened is required, not BookYearOpened.
            Bookyear bookyear = new Bookyear();
            bookyear.Global = this.Global;
            bookyear.Tools = this.Tools;

            Log myLog = new Log();
            myLog.InitLog("Retrieve bookyear information for bookyear num : " + myBookyearnum.ToString(), MethodBase.GetCurrentMethod().Name);

            myLog.AddValue("booyear_num", myBookyearnum.ToString());
            if (!DossierOpened)
            {
                myLog.AddValue("message", "Error while retrieving bookyear information, folder not opened");
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "0001").AddValue("error_message", "Folder not opened"));
                return null;
            }

            myLog.AddValue("folder_name", Global.SocParam.SocShortName);

            bookyear.Number = myBookyearnum;
            // Zero is the only number refused (log code 0002, null result). A number above the
            // folder's book year count is not checked here.
            if (bookyear.Number == 0)
            {
                myLog.AddValue("message", "Error while retrieving bookyear information, the bookyear number can not be 0");
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "0002").AddValue("error_message", "the bookyear number can not be 0"));
                return null;

            }

            // Name is read back from the object after Number was set, and only for the log.
            myLog.AddValue("bookyear_name", bookyear.Name);

            Logger.Info<PriteRix>(myLog.AddValue("error_code", "").AddValue("error_message", ""));
            return bookyear;
        }

        /// <summary>
        /// Return the information of the bookyear for the bookyear name
        /// </summary>
        /// <param name="myBookyearname">Bookyear name</param>
        /// <returns>Bookyear object</returns>
        public Bookyear GetBookyearInformation(string myBookyearname)
        {
            // Three cases. A closed folder gives null. A blank name with a book year open gives
            // the open book year. A non-blank name gives the book year for that name, provided its
            // Number is not 0.
            Bookyear bookyear = new Bookyear();
            bookyear.Global = this.Global;
            bookyear.Tools = this.Tools;

            Log myLog = new Log();
            myLog.InitLog("Retrieve bookyear information for " + myBookyearname, MethodBase.GetCurrentMethod().Name, "", myBookyearname);

            if (!DossierOpened)
            {
                myLog.AddValue("message", "Error while retrieving bookyear information, no folder opened");
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "0001").AddValue("error_message", "No folder opened"));
                return null;
            }

            myLog.AddValue("folder_name", Global.SocParam.SocShortName);

            // A null, empty or white-space name with no open book year leaves nothing to fall back
            // on, so null is returned with code 0002.
            if (string.IsNullOrWhiteSpace(myBookyearname) && !BookYearOpened)
            {
                myLog.AddValue("message", "Error while retrieving bookyear information, no bookyear opened and no bookyear name specified");
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "0002").AddValue("error_message", "No bookyear opened and no bookyear name specified"));
                return null;
            }

            if (string.IsNullOrWhiteSpace(myBookyearname))
            {
                // A blank name falls back to the number of the open book year.
                bookyear.Number = this.Global.SocParam.CurrentBookyearNum;

                myLog.AddValue("bookyear_num", this.Global.SocParam.CurrentBookyearNum.ToString());
                myLog.AddValue("bookyear_name", bookyear.Name);

                Logger.Info<PriteRix>(myLog.AddValue("error_code", "").AddValue("error_message", ""));
                return bookyear;
            }

            // The name is set and then the object's Number is checked. When Number is 0 after the
            // name is set, the call returns null with code 0003.
            bookyear.Name = myBookyearname;

            myLog.AddValue("bookyear_num", bookyear.Number.ToString());
            myLog.AddValue("bookyear_name", bookyear.Name);

            if (bookyear.Number == 0)
            {
                myLog.AddValue("message", "Error while retrieving bookyear information, can not retrieve information for the bookyear");
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "0003").AddValue("error_message", "Can not retrieve information for the bookyear"));
                return null;
            }

            Logger.Info<PriteRix>(myLog.AddValue("error_code", "").AddValue("error_message", ""));
            return bookyear;
        }

        /// <summary>
        /// Get accounting information for a journal, docnumber, bookyear letter, period number
        /// </summary>
        /// <param name="journalCode">The journal code</param>
        /// <param name="docNumber">The document number</param>
        /// <param name="bookYearLetter">The bookyear letter</param>
        /// <param name="periodNumber">The period number</param>
        /// <returns>An AccountingInformation object (the journal code can be null if not found and in this case the others members are null)</returns>
        public AccountingInformation GetAccountingInformation(String journalCode, String docNumber, String bookYearLetter, String periodNumber)
        {
            // Needs both the folder and a book year to be open. Any null or blank argument also
            // gives null.
            AccountingInformation accountingInformation;

            Log myLog = new Log();
            myLog.InitLog(String.Format("Retrieve accounting information for journal {0}, document number {1}, bookyear {2}, period {3}", journalCode, docNumber, bookYearLetter, periodNumber), MethodBase.GetCurrentMethod().Name);

            if (!DossierOpened || !BookYearOpened)
            {
                myLog.AddValue("message", "Error while retrieving accounting information, no folder or no bookyear opened");
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "0001").AddValue("error_message", "No folder or no bookyear opened"));
                return null;
            }

            myLog.AddValue("folder_name", Global.SocParam.SocShortName);
            myLog.AddValue("bookyear_num", Global.SocParam.CurrentBookyearNum.ToString());
            myLog.AddValue("bookyear_name", Global.SocParam.ShortLabel());

            // All four keys are mandatory. A single blank value ends the call with code 0002
            // before any lookup.
            if (String.IsNullOrWhiteSpace(journalCode) || String.IsNullOrWhiteSpace(docNumber) || String.IsNullOrWhiteSpace(bookYearLetter) || String.IsNullOrWhiteSpace(periodNumber))
            {
                myLog.AddValue("message", "Error while retrieving accounting information, some parameters are missing");
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "0002").AddValue("error_message", "some parameters are missing"));

                return null;
            }

            // The constructor receives the four keys together with the shared Global and Tools.
            // The next check treats a blank JournalCode on the result as not found.
            accountingInformation = new AccountingInformation(Global, Tools, journalCode, docNumber, bookYearLetter, periodNumber);

            if (string.IsNullOrWhiteSpace(accountingInformation.JournalCode))
            {
                myLog.AddValue("message", "Error while retrieving accouting information, no information retrieve");
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "0003").AddValue("error_message", "Can not retrieve accounting information"));
                return null;
            }

            Logger.Info<PriteRix>(myLog.AddValue("error_code", "").AddValue("error_message", ""));
            return accountingInformation;
        }

        /// <summary>
        /// Return the name of the bank based on swift code (bic)
        /// </summary>
        /// <param name="country">Country of the bank</param>
        /// <param name="prefix">Prefix of the bank</param>
        /// <param name="bic">Bic code</param>
        /// <returns>The name of the bank</returns>
        public string GetBankName(string country, string prefix, string bic)
        {
            Log myLog = new Log();
            myLog.InitLog(
                string.Format("Retrieve bank information for country {0}, prefix {1}, bic {2}", country, prefix, bic),
                MethodBase.GetCurrentMethod().Name);

            // Only an open folder is required; this lookup does not depend on a book year.
            if (!DossierOpened)
            {
                myLog.AddValue("message", "Error while retrieving bank information, no folder opened");
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "0001").AddValue("error_message", "No folder opened"));
                return null;
            }

            myLog.AddValue("folder_name", Global.SocParam.SocShortName);

            // Country and BIC must be non-blank; the prefix may be missing.
            if (String.IsNullOrWhiteSpace(country) || String.IsNullOrWhiteSpace(bic))
            {
                myLog.AddValue("message", "Error while retrieving bank information, country and bic are mandatory");
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "0002").AddValue("error_message", "Country and Bic are mandatory"));
                return null;
            }

            // A null prefix becomes "" so the Trim call below does not throw. A white-space prefix
            // trims to "" either way.
            if (String.IsNullOrWhiteSpace(prefix))
                prefix = "";

            // The success entry is logged before the lookup runs, so the log does not show which
            // bank name was found.
            Logger.Info<PriteRix>(myLog.AddValue("error_code", "").AddValue("error_message", ""));
            // All three values are trimmed before the lookup, so " BE " is passed as "BE".
            return this.Tools.GetBankName(country.Trim(), prefix.Trim(), bic.Trim());
        }

        #endregion InformationCommands

        #region InvoiceCommands

        /// <summary>
        /// Import an inbound electronic invoice with path of the file
        /// </summary>
        /// <param name="PathInvoice">Path of the invoice to import</param>
        /// <returns>"" if all done, else error</returns>
        public string ImportInvoice(string PathInvoice)
        {
            // Imports with no journal code and no processed or original path; all three are passed
            // as "".
            return ImportInvoice(PathInvoice, "", "", "");
        }

        /// <summary>
        /// Import an inbound electronic invoice with path of the file and journal code
        /// </summary>
        /// <param name="pathInvoice">Path of the invoice to import</param>
        /// <param name="journalCode">Journal code where the invoice will be save</param>
        /// <returns>"" if all done, else error</returns>
        public string ImportInvoice(String pathInvoice, String journalCode)
        {
            // Same as the full overload, with blank processed and original paths.
            return ImportInvoice(pathInvoice, journalCode, "", "");
        }

        /// <summary>
        /// Import an inbound electronic invoice with path of the file, path processed and path original
        /// </summary>
        /// <param name="pathinvoice">Path of the invoice to import</param>
        /// <param name="pathVIProcessed">Path of the processed invoice</param>
        /// <param name="pathVIOriginal">Path of the original invoice</param>
        /// <returns>"" if all done, else error</returns>
        public string importinvoice(string pathinvoice, String pathVIProcessed, String pathVIOriginal)
        {
            // The name is all lower case. It forwards to ImportInvoice with a blank journal code
            // and the two given paths.
            return ImportInvoice(pathinvoice, "", pathVIProcessed, pathVIOriginal);
        }

        /// <summary>
        /// Import an inbound electronic invoice with path of the file, path processed and path original
        /// </summary>
        /// <param name="pathInvoice">Path of the invoice to import</param>
        /// <param name="journalCode">Journal code where the invoice will be save</param>
        /// <param name="pathVIProcessed">Path of the processed invoice</param>
        /// <param name="pathVIOriginal">Path of the original invoice</param>
        /// <returns>"" if all done, else error</returns>
        public String ImportInvoice(String pathInvoice, String journalCode, String pathVIProcessed, String pathVIOriginal)
        {
            // Unlike ImportInvoices, this method does not clear _Result, so rows from earlier
            // calls stay in the list and are passed to SaveResultToDBF again. The gate codes are
            // 0001 for init, 0002 for folder, and 0006, 0007 or 0003 for book year. Each gate
            // returns a short text; success returns "".
            Log myLog = new Log();
            // Blank paths are stored as "", so Global never receives null or white space for them.
            if (String.IsNullOrWhiteSpace(pathVIProcessed))
                pathVIProcessed = "";
            if (String.IsNullOrWhiteSpace(pathVIOriginal))
                pathVIOriginal = "";

            myLog.InitLog("Import invoice (" + pathInvoice + ")", MethodBase.GetCurrentMethod().Name);

            // With an ini file, InitFolderDone needs both InitDoneWithIni and
            // DossierOpenedWithIni, so Init alone is not enough. Without an ini file it is the
            // flag InitFolder sets.
            if (InitFolderDone == false)
            {
                this._Result.Add(new PriteRixResult("ImportInvoice", false, "0001", "Initialize not done", ResultType.Invoice));
                // The row just added is the last one in the list, so its ErrType is set through
                // Count() - 1.
                this._Result[this._Result.Count() - 1].ErrType = ErrorType.Error;

                myLog.AddValue("message", "Error while importing invoice (" + pathInvoice + "), initialization not done");
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "0001").AddValue("error_message", "Initialization not done"));

                return "Initialization not done";
            }

            if (DossierOpened == false)
            {
                this._Result.Add(new PriteRixResult("ImportInvoice", false, "0002", "Folder not opened", ResultType.Invoice));
                this._Result[this._Result.Count() - 1].ErrType = ErrorType.Error;

                myLog.AddValue("message", "Error while importing invoice (" + pathInvoice + "), no folder opened");
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "0002").AddValue("error_message", "No folder opened"));

                return "Folder not opened";
            }

            myLog.AddValue("folder_name", Global.SocParam.SocShortName);


            // When no book year is open, the cause left by the last OpenBookYear decides the
            // message. A mode failure is reported first, then encryption, and otherwise a plain
            // not-opened error.
            if (BookYearOpened == false)
            {
                if (ErrorModeOpened == true)
                {
                    this._Result.Add(new PriteRixResult("ImportInvoice", false, "0006", "Database opening failed", ResultType.Invoice));
                    this._Result[this._Result.Count() - 1].ErrType = ErrorType.Error;

                    myLog.AddValue("message", "Error while import invoice (" + pathInvoice + "), database mode problem");
                    Logger.Error<PriteRix>(myLog.AddValue("error_code", "0006").AddValue("error_message", "Database mode problem"));

                    return "Database opening failed";
                }

                if (ErrorEncrypted == true)
                {
                    this._Result.Add(new PriteRixResult("ImportInvoice", false, "0007", "Encrypted folder", ResultType.Invoice));
                    this._Result[this._Result.Count() - 1].ErrType = ErrorType.Error;

                    myLog.AddValue("message", "Error while import invoice (" + pathInvoice + "), encrypted folder");
                    Logger.Error<PriteRix>(myLog.AddValue("error_code", "0007").AddValue("error_message", "Encrypted folder"));

                    return "Encrypted folder";
                }

                this._Result.Add(new PriteRixResult("ImportInvoice", false, "0003", "Bookyear not Opened", ResultType.Invoice));
                this._Result[this._Result.Count() - 1].ErrType = ErrorType.Error;

                myLog.AddValue("message", "Error while import invoice (" + pathInvoice + "), no bookyear opened");
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "0003").AddValue("error_message", "No bookyear opened"));

                return "BookYear not Opened";
            }

            myLog.AddValue("bookyear_num", Global.SocParam.CurrentBookyearNum.ToString());
            myLog.AddValue("bookyear_name", Global.SocParam.ShortLabel());

            // Both paths are stored on the shared Global object just before ImportPeppol runs. The
            // Import object was built with that same Global when the folder was opened.
            this.Global.VIOriginalPath = pathVIOriginal;
            this.Global.VIProcessedPath = pathVIProcessed;

            /* Exec in a specific function to simplify the update of the code for import and XML Import */
            List<ImportResult> results = this.Import.ImportPeppol(pathInvoice, journalCode);

            // Collects one line per failed file, and stays "" when every result is OK.
            string ErrorReturn = "";

            // Each ImportResult becomes one PriteRixResult, in the order ImportPeppol returned
            // them.
            for (int index = 0; index < results.Count; index++)
            {

                if (results[index].StatusOK == true)
                {
                    // The row's key is the file name after the last backslash: "C:\in\a.xml" gives
                    // "a.xml". With no backslash, LastIndexOf gives -1, and -1 + 1 = 0 keeps the
                    // whole string.
                    this._Result.Add(new PriteRixResult(results[index].FileName.Substring(results[index].FileName.LastIndexOf(@"\") + 1), results[index].StatusOK, results[index].ErrorCode, results[index].ErrorMessage, ResultType.Invoice));
                    // A successful row also carries the accounting entry, error type and output
                    // file that the import reported.
                    _Result[_Result.Count() - 1].Accounting = results[index].Accounting;
                    _Result[_Result.Count() - 1].ErrType = results[index].ErrorType;
                    _Result[_Result.Count() - 1].OutputFile = results[index].OutputFile;
                    _Result[_Result.Count() - 1].InputFile = results[index].FileName;

                    Logger.Info<PriteRix>(myLog.AddValue("error_code", results[index].ErrorCode).AddValue("error_message", results[index].ErrorMessage).AddValue("file_name", results[index].FileName));

                    // SaveResultToDBF is called inside the loop, with the whole list, after each
                    // row is added.
                    this.Tools.SaveResultToDBF(_Result);
                }
                else
                {
                    // A failed row gets no accounting entry and blank ErrCoda and OutputFile; it
                    // keeps only the input file and the import's error details.
                    this._Result.Add(new PriteRixResult(results[index].FileName.Substring(results[index].FileName.LastIndexOf(@"\") + 1), results[index].StatusOK, results[index].ErrorCode, results[index].ErrorMessage, ResultType.Invoice));
                    _Result[_Result.Count() - 1].ErrType = results[index].ErrorType;
                    _Result[_Result.Count() - 1].ErrCoda = "";
                    _Result[_Result.Count() - 1].OutputFile = "";
                    _Result[_Result.Count() - 1].InputFile = results[index].FileName;

                    myLog.AddValue("message", "Error while import invoice (" + results[index].FileName + "), " + results[index].ErrorMessage);
                    Logger.Error<PriteRix>(myLog.AddValue("error_code", results[index].ErrorCode).AddValue("error_message", results[index].ErrorMessage).AddValue("file_name", results[index].FileName));

                    this.Tools.SaveResultToDBF(_Result);
                    // The text added is Import.LastErrorMessage, not this row's ErrorMessage, with
                    // a newline in front. Two failures give two such lines.
                    ErrorReturn = ErrorReturn + "\nError during the Import of invoice : " + this.Import.LastErrorMessage;
                }
            }

            // Returns "" when no row failed, otherwise the collected lines.
            return ErrorReturn;
        }

        /// <summary>
        /// Import inbound electronic invoice files with path of the file
        /// </summary>
        /// <param name="pathInvoices">Path of the invoices to import</param>
        /// <returns>"" if all done, else error</returns>
        public String ImportInvoices(String pathInvoices)
        {
            // Imports every file with no journal code and blank processed and original paths.
            return ImportInvoices(pathInvoices, "", "", "");
        }

        /// <summary>
        /// Import inbound electronic invoice files with path of the file and journalcode
        /// </summary>
        /// <param name="PathInvoices">Path of the invoices to import</param>
        /// <param name="JournalCode">Journal code where the invoice will be save</param>
        /// <returns>"" if all done, else error</returns>
        public String ImportInvoices(string PathInvoices, String JournalCode)
        {
            // Same as the full overload, with blank processed and original paths.
            return ImportInvoices(PathInvoices, JournalCode, "", "");
        }

        /// <summary>
        /// Import inbound electronic invoice files with path of the file, path processed, path scans and path original
        /// </summary>
        /// <param name="PathInvoice">Path of the invoices to import</param>
        /// <param name="pathVIProcessed">Path of the processed invoices</param>
        /// <param name="pathVIOriginal">Path of the original invoices</param>
        /// <returns>"" if all done, else error</returns>
        public String ImportInvoices(String PathInvoice, String pathVIProcessed, String pathVIOriginal)
        {
            // Same as the full overload, with a blank journal code.
            return ImportInvoices(PathInvoice, "", pathVIProcessed, pathVIOriginal);
        }

        /// <summary>
        /// Import inbound electronic invoice files with path of the file, path processed, path scans and path original
        /// </summary>
        /// <param name="pathInvoices">Path of the invoices to import</param>
        /// <param name="JournalCode">Journal code where the invoice will be save</param>
        /// <param name="pathVIProcessed">Path of the processed invoices</param>
        /// <param name="pathVIOriginal">Path of the original invoices</param>
        /// <returns>"" if all done, else error</returns>
        public String ImportInvoices(String pathInvoices, String JournalCode, String pathVIProcessed, String pathVIOriginal)
        {
            // Imports through Import.ImportInvoiceFiles. _Result is cleared first, so it holds
            // only this call's rows, and the list is saved once after the loop on either branch.
            bool myReturn;

            Log myLog = new Log();
            myLog.InitLog("Import invoices from path " + pathInvoices, MethodBase.GetCurrentMethod().Name);

            _Result.Clear();

            if (String.IsNullOrWhiteSpace(pathVIProcessed))
                pathVIProcessed = String.Empty;

            if (String.IsNullOrWhiteSpace(pathVIOriginal))
                pathVIOriginal = String.Empty;

            // Same gate order and codes as ImportInvoice. The failing gate adds one row and
            // returns its text.
            if (InitFolderDone == false)
            {
                this._Result.Add(new PriteRixResult("ImportInvoices", false, "0001", "Initialize not done", ResultType.Invoice));
                this._Result[this._Result.Count() - 1].ErrType = ErrorType.Error;

                myLog.AddValue("message", "Error while import invoices, initialization not done");
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "0001").AddValue("error_message", "Initialization not done"));

                return "Initialization not done";
            }

            if (DossierOpened == false)
            {
                this._Result.Add(new PriteRixResult("ImportInvoices", false, "0002", "Folder not opened", ResultType.Invoice));
                this._Result[this._Result.Count() - 1].ErrType = ErrorType.Error;

                myLog.AddValue("message", "Error while import invoices, no folder opened");
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "0002").AddValue("error_message", "No folder opened"));

                return "Folder not opened";
            }

            myLog.AddValue("folder_name", this.Global.SocParam.SocShortName);

            if (BookYearOpened == false)
            {
                if (ErrorModeOpened == true)
                {
                    this._Result.Add(new PriteRixResult("ImportInvoices", false, "0006", "Database opening failed", ResultType.Invoice));
                    this._Result[this._Result.Count() - 1].ErrType = ErrorType.Error;

                    myLog.AddValue("message", "Error while import invoices, no bookyear opened");
                    Logger.Error<PriteRix>(myLog.AddValue("error_code", "0006").AddValue("error_message", "Database mode problem"));

                    return "Database opening failed";
                }

                if (ErrorEncrypted == true)
                {
                    this._Result.Add(new PriteRixResult("ImportInvoices", false, "0007", "Encrypted folder", ResultType.Invoice));
                    this._Result[this._Result.Count() - 1].ErrType = ErrorType.Error;

                    myLog.AddValue("message", "Error while import invoices, encrypted folder");
                    Logger.Error<PriteRix>(myLog.AddValue("error_code", "0007").AddValue("error_message", "Encrypted folder"));

                    return "Encrypted folder";
                }

                this._Result.Add(new PriteRixResult("ImportInvoices", false, "0003", "Bookyear not opened", ResultType.Invoice));
                this._Result[this._Result.Count() - 1].ErrType = ErrorType.Error;

                myLog.AddValue("message", "Error while import invoices, no bookyear opened");
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "0003").AddValue("error_message", "No bookyear opened"));

                return "BookYear not Opened";
            }

            myLog.AddValue("bookyear_num", Global.SocParam.CurrentBookyearNum.ToString());
            myLog.AddValue("bookyear_name", Global.SocParam.ShortLabel());

            // Stored on Global before the import, as in ImportInvoice.
            this.Global.VIProcessedPath = pathVIProcessed;
            this.Global.VIOriginalPath = pathVIOriginal;

            // ImportInvoiceFiles returns one overall flag and leaves one entry per file in
            // Import.Result. Both branches below read that list.
            myReturn = this.Import.ImportInvoiceFiles(pathInvoices, JournalCode);

            // When the import reports success, every row is copied with its own status and error
            // type, the list is saved once, and "" is returned.
            if (myReturn == true)
            {
                for (int index = 0; index < this.Import.Result.Count; index++)
                {
                    // The row key is the file name after the last backslash, as in ImportInvoice,
                    // while the full path goes in as the input file.
                    _Result.Add(new PriteRixResult(this.Import.Result[index].FileName.Substring(this.Import.Result[index].FileName.LastIndexOf(@"\") + 1), this.Import.Result[index].StatusOK, this.Import.Result[index].ErrorCode, this.Import.Result[index].ErrorMessage, "", this.Import.Result[index].Accounting, this.Import.Result[index].FileName, this.Import.Result[index].OutputFile, this.Import.Result[index].ErrorType, "", ResultType.Invoice));

                    Logger.Info<PriteRix>(myLog.AddValue("error_code", this.Import.Result[index].ErrorCode).AddValue("error_message", this.Import.Result[index].ErrorMessage).AddValue("file_name", this.Import.Result[index].FileName));
                }

                this.Tools.SaveResultToDBF(_Result);

                return "";
            }
            else
            {
                // When the import reports failure, all rows are still copied. Rows with StatusOK
                // false are forced to ErrorType.Error, whatever type Import gave them.
                for (int index = 0; index < this.Import.Result.Count; index++)
                {
                    _Result.Add(new PriteRixResult(this.Import.Result[index].FileName.Substring(this.Import.Result[index].FileName.LastIndexOf(@"\") + 1), this.Import.Result[index].StatusOK, this.Import.Result[index].ErrorCode, this.Import.Result[index].ErrorMessage, "", this.Import.Result[index].Accounting, this.Import.Result[index].FileName, this.Import.Result[index].OutputFile, this.Import.Result[index].ErrorType, "", ResultType.Invoice));

                    if (this.Import.Result[index].StatusOK == true)
                    {
                        myLog.AddValue("message", "Import invoices (" + this.Import.Result[0].FileName + ")");
                        Logger.Info<PriteRix>(myLog.AddValue("error_code", this.Import.Result[index].ErrorCode).AddValue("error_message", this.Import.Result[index].ErrorMessage).AddValue("file_name", this.Import.Result[index].FileName));
                    }
                    else
                    {
                        _Result[_Result.Count() - 1].ErrType = ErrorType.Error;

                        myLog.AddValue("message", "Error while import invoices (" + this.Import.Result[0].FileName + "), " + this.Import.Result[0].ErrorMessage);
                        Logger.Error<PriteRix>(myLog.AddValue("error_code", this.Import.Result[index].ErrorCode).AddValue("error_message", this.Import.Result[index].ErrorMessage).AddValue("file_name", this.Import.Result[index].FileName));
                    }
                }

                // The list is saved before the error text is built from Import.LastErrorMessage.
                this.Tools.SaveResultToDBF(_Result);
                return "Error during the Import of invoice : " + this.Import.LastErrorMessage;
            }
        }

        #endregion InvoiceCommands

        #region ConnectCommands

        /// <summary>
        /// Get COT to atualize for this folder and bookyear
        /// </summary>
        /// <returns>A list of COTToTreat</returns>
        public List<COTToTreat> COTToSynchronise()
        {
            // Needs init, folder and book year. Each missing step returns null with a log code
            // (9999, 9998 or 9997) and adds no row to _Result.
            Log myLog = new Log();
            myLog.InitLog("Retrieve COT to synchronise", MethodBase.GetCurrentMethod().Name);

            if (InitFolderDone == false)
            {
                myLog.AddValue("message", "Error while retrieve information to synchronise, Initialization not done");
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "9999").AddValue("error_message", "Initialization not done"));
                return null;
            }

            if (DossierOpened == false)
            {
                myLog.AddValue("message", "Error while retrieve information to synchronise, no folder opened");
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "9998").AddValue("error_message", "No folder opened"));
                return null;
            }

            if (BookYearOpened == false)
            {
                myLog.AddValue("message", "Error while retrieve information to synchronise, no bookyear opened");
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "9997").AddValue("error_message", "No bookyear opened"));
                return null;
            }

            // The list comes from the Connect object built in InitializeConnectDll.
            return Connect.GetCOTToSynchronize();
        }

        #endregion ConnectCommands

        /// <summary>
        /// Return the data that with a journal, period and the document number
        /// </summary>
        /// <param name="Journal">Journal of the doc</param>
        /// <param name="Period">Period of the doc</param>
        /// <param name="DocNumer">Document number</param>
        /// <returns>The data or No data found</returns>
        public String ReadData(String Journal, String Period, String DocNumer)
        {
            // Answers only in plain text: the gates return a message, nothing is logged and
            // _Result is not touched.
            if (InitFolderDone == false)
            {
                return "Initialization not done";
            }

            if (DossierOpened == false)
            {
                return "Folder not opened";
            }

            if (BookYearOpened == false)
            {
                return "Bookyear Not Opened";
            }

            // Builds one key and uses it as both the low and the high bound, so only rows with
            // exactly that key on JNL are selected. The key is the journal through Tools.UnTrim
            // with 6, then Tools.ValYear of the current book year number, the period as given, and
            // the document number trimmed and right-aligned to 8 characters: " 42 " becomes "
            // 42".
            this.Global.DB.AddQuery("ACT", "SEEKACT", "JNL", "", 0, this.Tools.UnTrim(Journal, 6) + this.Tools.ValYear(this.Global.SocParam.CurrentBookyearNum) + Period + DocNumer.Trim().PadLeft(8), this.Tools.UnTrim(Journal, 6) + this.Tools.ValYear(this.Global.SocParam.CurrentBookyearNum) + Period + DocNumer.Trim().PadLeft(8), "NOCOMMENT");
            // Activating the query and moving to its top puts the cursor on the first matching
            // row, which the count and the field reads below use.
            this.Global.DB.ActivateQuery("SEEKACT");
            this.Global.DB.MoveTop();

            // Only the first matching row is reported, even when the selection holds several lines
            // of the same document.
            if (this.Global.DB.SelectionReccount() > 0)
            {
                // Joins five ACT fields as read, under the labels Journal, Document, Compte, Tiers
                // and Montant.
                return "Journal: " + this.Global.DB.GetStringValue("ACT->DBKCODE") + ", Document: " + this.Global.DB.GetStringValue("ACT->DOCNUMBER") + ", Compte: " + this.Global.DB.GetStringValue("ACT->ACCOUNTGL") + ", Tiers: " + this.Global.DB.GetStringValue("ACT->ACCOUNTRP") + "; Montant: " + this.Global.DB.GetStringValue("ACT->AMOUNTEUR");
            }
            else
            {
                return "No data found";
            }

        }

        /// <summary>
        /// Sample : Add Invoice without Xquotation
        /// </summary>
        /// <param name="Journal"></param>
        /// <param name="Period"></param>
        /// <param name="DocNumber"></param>
        /// <returns></returns>
        public String AddInvoice(String Journal, String Period, String DocNumber)
        {
            // Writes a fixed three-line document into ACT after the same gates as ReadData. Only
            // the journal, period and document number come from the caller, and the book year
            // comes from the open book year.
            if (InitFolderDone == false)
            {
                return "Initialization not done";
            }

            if (DossierOpened == false)
            {
                return "Folder not opened";
            }

            if (BookYearOpened == false)
            {
                return "BookYear not Opened";
            }

            // ACT becomes the active alias before the query is built on it.
            this.Global.DB.ActivateAlias("ACT");
            // Same exact-key lookup as ReadData. A document already stored under that key stops
            // the insert.
            this.Global.DB.AddQuery("ACT", "SEEKACT", "JNL", "", 0, this.Tools.UnTrim(Journal, 6) + this.Tools.ValYear(this.Global.SocParam.CurrentBookyearNum) + Period + DocNumber.Trim().PadLeft(8), this.Tools.UnTrim(Journal, 6) + this.Tools.ValYear(this.Global.SocParam.CurrentBookyearNum) + Period + DocNumber.Trim().PadLeft(8), "NOCOMMENT");
            this.Global.DB.ActivateQuery("SEEKACT");
            this.Global.DB.MoveTop();

            // Any matching row, even a single one, ends the call with "Document AlreadyExist", and
            // nothing is written.
            if (this.Global.DB.SelectionReccount() > 0)
            {
                return "Document AlreadyExist";
            }

            // First of three rows: DOCTYPE 1 with DOCORDER 001 on account 400000 for 9875.23. Each
            // PutFieldValue after a RecordAdd fills the row that was just added.
            this.Global.DB.RecordAdd("ACT");
            this.Global.DB.PutFieldValue("DBKCODE", Journal);
            this.Global.DB.PutFieldValue("DOCNUMBER", DocNumber);
            this.Global.DB.PutFieldValue("DOCTYPE", "1");
            this.Global.DB.PutFieldValue("DBKTYPE", "2");
            this.Global.DB.PutFieldValue("DOCORDER", "001");
            this.Global.DB.PutFieldValue("ACCOUNTGL", "400000");
            this.Global.DB.PutFieldValue("ACCOUNTRP", "TESTXS");
            // BOOKYEAR uses the same Tools.ValYear value that forms part of the lookup key above.
            this.Global.DB.PutFieldValue("BOOKYEAR", this.Tools.ValYear(this.Global.SocParam.CurrentBookyearNum));
            this.Global.DB.PutFieldValue("PERIOD", Period);
            this.Global.DB.PutFieldValue("DATE", "17/03/2017");
            this.Global.DB.PutFieldValue("DATEDOC", "17/03/2017");
            this.Global.DB.PutFieldValue("DUEDATE", "17/03/2017");
            this.Global.DB.PutFieldValue("COMMENT", "TEST ADD RECORD PRITERIXTURK");
            // The first two rows balance: 9875.23 here and -9875.23 on the second row sum to 0.
            this.Global.DB.PutFieldValue("AMOUNTEUR", 9875.23);
            this.Global.DB.PutFieldValue("VATBASE", 9875.23);
            this.Global.DB.PutFieldValue("VATTAX", 0);
            this.Global.DB.PutFieldValue("ISTEMP", false);
            this.Global.DB.PutFieldValue("ISPOSITIVE", true);

            // Second row: DOCTYPE 3, DOCORDER 002, account 700000, with VATIMPUT set.
            this.Global.DB.RecordAdd("ACT");
            this.Global.DB.PutFieldValue("DBKCODE", Journal);
            this.Global.DB.PutFieldValue("DOCNUMBER", DocNumber);
            this.Global.DB.PutFieldValue("DOCTYPE", "3");
            this.Global.DB.PutFieldValue("DBKTYPE", "2");
            this.Global.DB.PutFieldValue("DOCORDER", "002");
            this.Global.DB.PutFieldValue("ACCOUNTGL", "700000");
            this.Global.DB.PutFieldValue("ACCOUNTRP", "TESTXS");
            this.Global.DB.PutFieldValue("BOOKYEAR", this.Tools.ValYear(this.Global.SocParam.CurrentBookyearNum));
            this.Global.DB.PutFieldValue("PERIOD", Period);
            this.Global.DB.PutFieldValue("DATE", "17/03/2017");
            this.Global.DB.PutFieldValue("DATEDOC", "17/03/2017");
            this.Global.DB.PutFieldValue("DUEDATE", "17/03/2017");
            this.Global.DB.PutFieldValue("COMMENT", "TEST ADD RECORD PRITERIXTURK");
            this.Global.DB.PutFieldValue("AMOUNTEUR", (-9875.23));
            this.Global.DB.PutFieldValue("VATIMPUT", "221000");
            this.Global.DB.PutFieldValue("ISTEMP", false);
            this.Global.DB.PutFieldValue("ISPOSITIVE", true);

            // Third row: DOCTYPE 4 with DOCORDER "VAT", amount 0 and VATBASE 9875.23, so it adds
            // nothing to the balance of the first two rows.
            this.Global.DB.RecordAdd("ACT");
            this.Global.DB.PutFieldValue("DBKCODE", Journal);
            this.Global.DB.PutFieldValue("DOCNUMBER", DocNumber);
            this.Global.DB.PutFieldValue("DOCTYPE", "4");
            this.Global.DB.PutFieldValue("DBKTYPE", "2");
            this.Global.DB.PutFieldValue("DOCORDER", "VAT");
            this.Global.DB.PutFieldValue("OPCODE", "FIXED");
            this.Global.DB.PutFieldValue("ACCOUNTRP", "TESTXS");
            this.Global.DB.PutFieldValue("BOOKYEAR", this.Tools.ValYear(this.Global.SocParam.CurrentBookyearNum));
            this.Global.DB.PutFieldValue("PERIOD", Period);
            this.Global.DB.PutFieldValue("DATE", "17/03/2017");
            this.Global.DB.PutFieldValue("DATEDOC", "17/03/2017");
            this.Global.DB.PutFieldValue("DUEDATE", "17/03/2017");
            this.Global.DB.PutFieldValue("COMMENT", "TEST ADD RECORD PRITERIXTURK");
            this.Global.DB.PutFieldValue("AMOUNTEUR", 0);
            this.Global.DB.PutFieldValue("VATBASE", 9875.23);
            this.Global.DB.PutFieldValue("VATCODE", "221000");
            this.Global.DB.PutFieldValue("ISTEMP", false);
            this.Global.DB.PutFieldValue("ISPOSITIVE", true);

            // The three rows are flushed and unlocked together, once, after the last field is set.
            this.Global.DB.FlushAndUnlock();
            return "Invoice Added";
        }

        /// <summary>
        /// Export data in a zip with the folder, bookyear, extention and Version.txt
        /// </summary>
        /// <param name="backupPath">Path where the result will be save</param>
        /// <param name="withSubDirectory">True if we want the subdirectory of Winbooks folder</param>
        /// <param name="withDocument">True if we want the Document of Winbooks folder</param>
        /// <param name="pathProcessed">Path of the processed folder</param>
        /// <param name="pathOriginals">Path of the original folder</param>
        /// <param name="pathScans">Path of the scan folder</param>
        /// <param name="pathAtInvoice">Path of the AT Invoice SOAP</param>
        /// <returns>The name of the file or empty if not all file</returns>
        public String CreateBackup(String backupPath, Boolean withSubDirectory = false, Boolean withDocument = false, String pathProcessed = "", String pathOriginals = "", String pathScans = "", String pathAtInvoice = "")
        {
            // Logs every argument in one line, then runs the gates. Each failure adds one row,
            // saves _Result and returns. Most failures return string.Empty, but a mode failure
            // returns "Database opening failed" and an encrypted folder returns "Encrypted
            // folder". Success returns the file name Backup produced.
            Log myLog = new Log();
            myLog.InitLog("Create Backup (Path:" + backupPath + "|SubDirectory:" + withSubDirectory.ToString() + "|Document:" + withDocument.ToString() + "|PathProcessed:" + pathProcessed.ToString() + "|PathOriginals:" + pathOriginals.ToString() + "|PathScans:" + pathScans.ToString() + "|PathAtInvoice:" + pathAtInvoice.ToString() + ")", MethodBase.GetCurrentMethod().Name);

            // The list holds only this call's rows, and it is saved on every exit path.
            _Result.Clear();

            if (InitFolderDone == false)
            {
                this._Result.Add(new PriteRixResult("CreateBackup", false, "0001", "Initialize not done", ResultType.Backup));
                this._Result[this._Result.Count() - 1].ErrType = ErrorType.Error;

                myLog.AddValue("message", "Error while creating backup, initialization not done");
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "0001").AddValue("error_message", "Initialization not done"));
                this.Tools.SaveResultToDBF(_Result);
                return string.Empty;
            }

            if (DossierOpened == false)
            {
                this._Result.Add(new PriteRixResult("CreateBackup", false, "0002", "Folder not opened", ResultType.Backup));
                this._Result[this._Result.Count() - 1].ErrType = ErrorType.Error;

                myLog.AddValue("message", "Error while creating backup, no folder opened");
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "0002").AddValue("error_message", "No folder opened"));
                this.Tools.SaveResultToDBF(_Result);
                return string.Empty;
            }

            myLog.AddValue("folder_name", Global.SocParam.SocShortName);

            if (BookYearOpened == false)
            {
                if (ErrorModeOpened == true)
                {
                    this._Result.Add(new PriteRixResult("CreateBackup", false, "0006", "Database opening failed", ResultType.Backup));
                    this._Result[this._Result.Count() - 1].ErrType = ErrorType.Error;

                    myLog.AddValue("message", "Error while creating backup, no bookyear opened");
                    Logger.Error<PriteRix>(myLog.AddValue("error_code", "0006").AddValue("error_message", "Database mode problem"));
                    this.Tools.SaveResultToDBF(_Result);
                    return "Database opening failed";
                }

                if (ErrorEncrypted == true)
                {
                    this._Result.Add(new PriteRixResult("CreateBackup", false, "0007", "Encrypted folder", ResultType.Backup));
                    this._Result[this._Result.Count() - 1].ErrType = ErrorType.Error;

                    myLog.AddValue("message", "Error while creating backup, encrypted folder");
                    Logger.Error<PriteRix>(myLog.AddValue("error_code", "0007").AddValue("error_message", "Encrypted folder"));
                    this.Tools.SaveResultToDBF(_Result);
                    return "Encrypted folder";
                }

                this._Result.Add(new PriteRixResult("CreateBackup", false, "0003", "Bookyear not opened", ResultType.Backup));
                this._Result[this._Result.Count() - 1].ErrType = ErrorType.Error;

                myLog.AddValue("message", "Error while creating backup, no bookyear opened");
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "0003").AddValue("error_message", "No bookyear opened"));
                this.Tools.SaveResultToDBF(_Result);
                return string.Empty;
            }

            myLog.AddValue("bookyear_num", Global.SocParam.CurrentBookyearNum.ToString());
            myLog.AddValue("bookyear_name", Global.SocParam.ShortLabel());

            // ParamAlreadyOpen closes and reopens PARAM to test for another opener. A true result
            // blocks the backup with code 0005.
            if (ParamAlreadyOpen() == true)
            {
                this._Result.Add(new PriteRixResult("CreateBackup", false, "0005", "Can't be open in exclusive mode", ResultType.Backup));
                this._Result[this._Result.Count() - 1].ErrType = ErrorType.Error;

                myLog.AddValue("message", "Error while creating backup, the param file can't be open in exclusive mode");
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "0005").AddValue("error_message", "Can't be open in exclusive mode"));
                this.Tools.SaveResultToDBF(_Result);
                return string.Empty;
            }

            // A new Backup is built on every call. It shares Global, Tools, DBTools and this
            // call's Log, so the entries it adds land in the same log record.
            this.Backup = new Backup();
            Backup.MyLog = myLog;
            this.Backup.Global = this.Global;
            this.Backup.Tools = this.Tools;
            this.Backup.DBTools = this.DBTools;

            // All seven arguments are passed through unchanged. A blank answer means the backup
            // failed.
            string newFileName = this.Backup.CreateBackup(backupPath, withSubDirectory, withDocument, pathProcessed, pathOriginals, pathScans, pathAtInvoice);
            
            PriteRixResult BackupResult = null;
            // Success and failure each add one final row. Failure uses code 1000; success stores
            // the file name, a tab and "OK", so "b.zip" gives "b.zip" + tab + "OK".
            if (String.IsNullOrWhiteSpace(newFileName))
            {
                BackupResult = new PriteRixResult("CreateBackup", false, "1000", "Create backup failed", ResultType.Backup);
                BackupResult.ErrType = ErrorType.Error;
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "1000").AddValue("error_message", "Create backup failed"));
            }
            else
                BackupResult = new PriteRixResult("CreateBackup", true, String.Empty, new System.Text.StringBuilder(newFileName).Append("\t").Append("OK").ToString(), ResultType.Backup);

            this._Result.Add(BackupResult);
            this.Tools.SaveResultToDBF(_Result);

            return newFileName;
        }

        /// <summary>
        /// Export data in a zip with the folder and bookyear name
        /// </summary>
        /// <param name="backupPath">Path where the result will be save</param>
        /// <returns>The name of the file or empty if not all file</returns>
        public String CreateBackupView(String backupPath)
        {
            // Same flow as CreateBackup but with ResultType.BackupView rows: the gates, then
            // ParamAlreadyOpen, then a new Backup object that calls CreateBackupView with only the
            // target path.
            Log myLog = new Log();
            myLog.InitLog("Create Backup View (Path:" + backupPath + ")", MethodBase.GetCurrentMethod().Name);

            _Result.Clear();

            if (InitFolderDone == false)
            {
                this._Result.Add(new PriteRixResult("CreateBackupView", false, "0001", "Initialize not done", ResultType.BackupView));
                this._Result[this._Result.Count() - 1].ErrType = ErrorType.Error;

                myLog.AddValue("message", "Error while creating backup View, initialization not done");
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "0001").AddValue("error_message", "Initialization not done"));
                this.Tools.SaveResultToDBF(_Result);
                return string.Empty;
            }

            if (DossierOpened == false)
            {
                this._Result.Add(new PriteRixResult("CreateBackupView", false, "0002", "Folder not opened", ResultType.BackupView));
                this._Result[this._Result.Count() - 1].ErrType = ErrorType.Error;

                myLog.AddValue("message", "Error while creating backup View, no folder opened");
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "0002").AddValue("error_message", "No folder opened"));
                this.Tools.SaveResultToDBF(_Result);
                return string.Empty;
            }

            myLog.AddValue("folder_name", Global.SocParam.SocShortName);

            if (BookYearOpened == false)
            {
                if (ErrorModeOpened == true)
                {
                    this._Result.Add(new PriteRixResult("CreateBackupView", false, "0006", "Database opening failed", ResultType.BackupView));
                    this._Result[this._Result.Count() - 1].ErrType = ErrorType.Error;

                    myLog.AddValue("message", "Error while creating backup View, no bookyear opened");
                    Logger.Error<PriteRix>(myLog.AddValue("error_code", "0006").AddValue("error_message", "Database mode problem"));
                    this.Tools.SaveResultToDBF(_Result);
                    return "Database opening failed";
                }

                if (ErrorEncrypted == true)
                {
                    this._Result.Add(new PriteRixResult("CreateBackupView", false, "0007", "Encrypted folder", ResultType.BackupView));
                    this._Result[this._Result.Count() - 1].ErrType = ErrorType.Error;

                    myLog.AddValue("message", "Error while creating backup, encrypted folder");
                    Logger.Error<PriteRix>(myLog.AddValue("error_code", "0007").AddValue("error_message", "Encrypted folder"));

                    this.Tools.SaveResultToDBF(_Result);
                    return "Encrypted folder";
                }

                this._Result.Add(new PriteRixResult("CreateBackupView", false, "0003", "Bookyear not opened", ResultType.BackupView));
                this._Result[this._Result.Count() - 1].ErrType = ErrorType.Error;

                myLog.AddValue("message", "Error while creating backup View, no bookyear opened");
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "0003").AddValue("error_message", "No bookyear opened"));

                this.Tools.SaveResultToDBF(_Result);
                return string.Empty;
            }

            myLog.AddValue("bookyear_num", Global.SocParam.CurrentBookyearNum.ToString());
            myLog.AddValue("bookyear_name", Global.SocParam.ShortLabel());

            // The same PARAM test as CreateBackup; a positive result stops the view with code
            // 0005.
            if (ParamAlreadyOpen() == true)
            {
                this._Result.Add(new PriteRixResult("CreateBackupView", false, "0005", "Can't be open in exclusive mode", ResultType.BackupView));
                this._Result[this._Result.Count() - 1].ErrType = ErrorType.Error;

                myLog.AddValue("message", "Error while creating backup View, the param file can't be open in exclusive mode");
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "0005").AddValue("error_message", "Can't be open in exclusive mode"));
                this.Tools.SaveResultToDBF(_Result);
                return string.Empty;
            }

            this.Backup = new Backup();
            Backup.MyLog = myLog;
            this.Backup.Global = this.Global;
            this.Backup.Tools = this.Tools;
            this.Backup.DBTools = this.DBTools;

            // The returned name decides the final row, and a blank name gives code 1000.
            string newFileName = this.Backup.CreateBackupView(backupPath);

            PriteRixResult BackupViewResult = null;
            if (String.IsNullOrWhiteSpace(newFileName))
            {
                BackupViewResult = new PriteRixResult("CreateBackupView", false, "1000", "Create backup View failed", ResultType.BackupView);
                BackupViewResult.ErrType = ErrorType.Error;
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "1000").AddValue("error_message", "Create backup View failed"));
            }
            else
                BackupViewResult = new PriteRixResult("CreateBackupView", true, String.Empty, new System.Text.StringBuilder(newFileName).Append("\t").Append("OK").ToString(), ResultType.BackupView);

            this._Result.Add(BackupViewResult);
            this.Tools.SaveResultToDBF(_Result);

            return newFileName;
        }

        /// <summary>
        /// Return the general error if exist, use to return the errore without using the Import or Coda
        /// </summary>
        /// <param name="resultType">Type of the result</param>
        public void ReturnError(ResultType resultType = ResultType.NoType)
        {
            // Maps the result type to the method name stored in each row. NoType, Soda and EfffSoc
            // have no case, so their rows get an empty name.
            string methodName = "";
            switch (resultType)
            {
                case ResultType.Invoice:
                    methodName = "ImportInvoices";
                    break;
                case ResultType.Coda:
                    methodName = "ImportCoda";
                    break;
                case ResultType.Backup:
                    methodName = "CreateBackup";
                    break;
                case ResultType.BackupView:
                    methodName = "CreateBackupView";
                    break;
            }

            // The list is cleared first, so only the rows added here are saved.
            _Result.Clear();

            // These two checks add a row and save, but they do not return, so the book year checks
            // below still run. With nothing open, one call can add a 0001 row, a 0002 row and a
            // book year row, saving after each.
            if (InitFolderDone == false)
            {
                this._Result.Add(new PriteRixResult(methodName, false, "0001", "Initialize not done", resultType));
                this._Result[this._Result.Count() - 1].ErrType = ErrorType.Error;

                this.Tools.SaveResultToDBF(_Result);
            }

            if (DossierOpened == false)
            {
                this._Result.Add(new PriteRixResult(methodName, false, "0002", "Folder not opened", resultType));
                this._Result[this._Result.Count() - 1].ErrType = ErrorType.Error;

                this.Tools.SaveResultToDBF(_Result);
            }

            // For a closed book year only one of three codes is added: 0006 first, else 0007, else
            // 0003. When everything is open, nothing is added and nothing is saved.
            if (BookYearOpened == false)
            {
                if (ErrorModeOpened == true)
                {
                    this._Result.Add(new PriteRixResult(methodName, false, "0006", "Database opening failed", resultType));
                    this._Result[this._Result.Count() - 1].ErrType = ErrorType.Error;
                    this.Tools.SaveResultToDBF(_Result);
                    return;
                }

                if (ErrorEncrypted == true)
                {
                    this._Result.Add(new PriteRixResult(methodName, false, "0007", "Encrypted folder", resultType));
                    this._Result[this._Result.Count() - 1].ErrType = ErrorType.Error;
                    this.Tools.SaveResultToDBF(_Result);
                    return;
                }

                this._Result.Add(new PriteRixResult(methodName, false, "0003", "Bookyear not opened", resultType));
                this._Result[this._Result.Count() - 1].ErrType = ErrorType.Error;
                this.Tools.SaveResultToDBF(_Result);
            }

            return;
        }

        /// <summary>
        /// Import a Coda into the folder opened
        /// </summary>
        /// <param name="filePath">Path to the file to import</param>
        /// <param name="codaPath">Path where the coda are save</param>
        /// <param name="codaProcessPath">Path where the coda's json is save</param>
        /// <param name="codaPDFPath">Path where the coda's pdf is save</param>
        /// <returns>If OK (true) or NOK (false)</returns>
        public Boolean AddCoda(string filePath, string codaPath = null, string codaProcessPath = null, string codaPDFPath = null)
        {
            // Imports a Coda file into the open book year. Returns false on a gate failure or when
            // any entry ends in an error status; warnings and treated entries keep true. _Result
            // is cleared first and saved once at the end of the import path.
            Log myLog = new Log();
            myLog.InitLog("ImportCoda (" + filePath + ")", MethodBase.GetCurrentMethod().Name);

            _Result.Clear();

            if (InitFolderDone == false)
            {
                this._Result.Add(new PriteRixResult("ImportCoda", false, "0001", "Initialize not done", ResultType.Coda));
                this._Result[this._Result.Count() - 1].ErrType = ErrorType.Error;

                myLog.AddValue("message", "Error while importing coda (" + filePath + "), initialization not done");
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "0001").AddValue("error_message", "Initialization not done"));
                this.Tools.SaveResultToDBF(_Result);
                return false;
            }

            if (DossierOpened == false)
            {
                this._Result.Add(new PriteRixResult("ImportCoda", false, "0002", "Folder not opened", ResultType.Coda));
                this._Result[this._Result.Count() - 1].ErrType = ErrorType.Error;

                myLog.AddValue("message", "Error while importing coda (" + filePath + "), no folder opened");
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "0002").AddValue("error_message", "No folder opened"));
                this.Tools.SaveResultToDBF(_Result);
                return false;
            }

            myLog.AddValue("folder_name", Global.SocParam.SocShortName);

            if (BookYearOpened == false)
            {
                if (ErrorModeOpened == true)
                {
                    this._Result.Add(new PriteRixResult("ImportCoda", false, "0006", "Database opening failed", ResultType.Coda));
                    this._Result[this._Result.Count() - 1].ErrType = ErrorType.Error;

                    myLog.AddValue("message", "Error while import coda (" + filePath + "), no bookyear opened");
                    Logger.Error<PriteRix>(myLog.AddValue("error_code", "0006").AddValue("error_message", "Database mode problem"));
                    this.Tools.SaveResultToDBF(_Result);
                    return false;
                }

                if (ErrorEncrypted == true)
                {
                    this._Result.Add(new PriteRixResult("ImportCoda", false, "0007", "Encrypted folder", ResultType.Coda));
                    this._Result[this._Result.Count() - 1].ErrType = ErrorType.Error;

                    myLog.AddValue("message", "Error while import coda (" + filePath + "), encrypted folder");
                    Logger.Error<PriteRix>(myLog.AddValue("error_code", "0007").AddValue("error_message", "Encrypted folder"));
                    this.Tools.SaveResultToDBF(_Result);
                    return false;
                }

                this._Result.Add(new PriteRixResult("ImportCoda", false, "0003", "Bookyear not opened", ResultType.Coda));
                this._Result[this._Result.Count() - 1].ErrType = ErrorType.Error;

                myLog.AddValue("message", "Error while import coda (" + filePath + "), no bookyear opened");
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "0003").AddValue("error_message", "No bookyear opened"));
                this.Tools.SaveResultToDBF(_Result);
                return false;
            }

            myLog.AddValue("bookyear_num", Global.SocParam.CurrentBookyearNum.ToString());
            myLog.AddValue("bookyear_name", Global.SocParam.ShortLabel());

            // Starts true and is set to false only by ErrorPeriod and by the error-status group
            // below.
            Boolean myReturn = true;

            // A new Coda object is built per call. It shares the Connect, Global, Tools and
            // DBTools of this class and uses this call's log.
            this.Coda = new Coda();
            this.Coda.MyLog = myLog;
            this.Coda.PathFile = filePath;
            this.Coda.WbksCon = this.Connect;
            this.Coda.Global = this.Global;
            this.Coda.Tools = this.Tools;
            this.Coda.DBTools = this.DBTools;

            // Null or empty paths become null. The coda path is upper-cased (it is only compared with
            // the upper-cased folder of the file); the processed and PDF paths name folders, so they
            // keep their case for a case-sensitive file system.
            this.Coda.PathCoda = string.IsNullOrEmpty(codaPath) ? null : codaPath.ToUpper();
            this.Coda.PathProcess = string.IsNullOrEmpty(codaProcessPath) ? null : codaProcessPath;
            this.Coda.PathPDF = string.IsNullOrEmpty(codaPDFPath) ? null : codaPDFPath;

            // ReadCodaFile receives the original filePath. A null or empty list leads to the
            // single ErrorFileInfo row in the else branch.
            IList <CodaObject.CodaHeader> lstCodaHeader = this.Coda.ReadCodaFile(filePath);
            PriteRixResult rsltCoda = null;
            if (lstCodaHeader != null && lstCodaHeader.Count > 0)
            {
                // ImportCoda_WBC turns the headers into statuses, and each status becomes at most
                // one result row.
                IList <CodaObject.CodaHeaderStatus> lstCodaStatus = this.Coda.ImportCoda_WBC(lstCodaHeader);

                // Statuses whose CodaHeader is null add no row and do not change the return value.
                foreach (CodaObject.CodaHeaderStatus itemStatus in lstCodaStatus)
                {
                    WinbooksEntryInformation accountingInformation = new WinbooksEntryInformation();

                    if (itemStatus.CodaHeader != null)
                    {
                        accountingInformation.Journal = itemStatus.CodaHeader.Journal;
                        // A document number of -1 is stored as ""; any other number is stored as
                        // its decimal text.
                        accountingInformation.DocNr = itemStatus.CodaHeader.DocNumber.ToString() == "-1" ? "" : itemStatus.CodaHeader.DocNumber.ToString();
                        accountingInformation.Period = itemStatus.CodaHeader.BookPeriod;
                        accountingInformation.Bookyear = itemStatus.CodaHeader.Bookyear;

                        // The status chooses the error type and the text. ErrorPeriod and the
                        // error group are errors and set the return to false. Move, connect and
                        // skip failures and ErrorBalanceJournal are warnings. Treated has no error
                        // type and carries the PDF name.
                        switch (itemStatus.Status) {
                            case CodaObject.TreatmentStatus.ErrorPeriod:
                                // The custom format "{0:1000}" keeps the leading 1 and pads the
                                // status to three digits: Treated (1) gives "1001".
                                rsltCoda = new PriteRixResult("ImportCoda", false, string.Format("{0:1000}", Convert.ToInt16(itemStatus.Status)), this.Coda.GetTreatmentStatus(Convert.ToInt16(itemStatus.Status)), itemStatus.Info, accountingInformation, filePath, "", ErrorType.Error, this.Global.SocParam.ShortLabel(), ResultType.Coda);
                                // The row and the log both use the Coda status text; the Info text
                                // goes only into the row.
                                Logger.Error<PriteRix>(myLog.AddValue("error_code", string.Format("{0:1000}", Convert.ToInt16(itemStatus.Status))).AddValue("error_message", this.Coda.GetTreatmentStatus(Convert.ToInt16(itemStatus.Status))).AddValue("file_name", filePath));
                                myReturn= false; 
                                break;
                            case CodaObject.TreatmentStatus.ToTreat:
                            case CodaObject.TreatmentStatus.ToCheck:
                            case CodaObject.TreatmentStatus.Error:
                            case CodaObject.TreatmentStatus.ErrorJournal:
                            case CodaObject.TreatmentStatus.ErrorNumDoc:
                            case CodaObject.TreatmentStatus.ErrorArchive:
                            case CodaObject.TreatmentStatus.ErrorEmpty:
                                // A non-blank Info replaces the standard status text in the row,
                                // but the log keeps the standard text.
                                rsltCoda = new PriteRixResult("ImportCoda", false, string.Format("{0:1000}", Convert.ToInt16(itemStatus.Status)), String.IsNullOrWhiteSpace(itemStatus.Info) ? this.Coda.GetTreatmentStatus(Convert.ToInt16(itemStatus.Status)) : itemStatus.Info, "", accountingInformation, filePath, "", ErrorType.Error, this.Global.SocParam.ShortLabel(), ResultType.Coda);
                                Logger.Error<PriteRix>(myLog.AddValue("error_code", string.Format("{0:1000}", Convert.ToInt16(itemStatus.Status))).AddValue("error_message", this.Coda.GetTreatmentStatus(Convert.ToInt16(itemStatus.Status))).AddValue("file_name", filePath));
                                myReturn= false; 
                                break;
                            case CodaObject.TreatmentStatus.ErrorMoveFile:
                            case CodaObject.TreatmentStatus.ErrorConnect:
                            case CodaObject.TreatmentStatus.ToSkip:
                                // Warnings are not logged and do not count against the return
                                // value. Their book year label is left blank.
                                rsltCoda = new PriteRixResult("ImportCoda", false, string.Format("{0:1000}", Convert.ToInt16(itemStatus.Status)), String.IsNullOrWhiteSpace(itemStatus.Info) ? this.Coda.GetTreatmentStatus(Convert.ToInt16(itemStatus.Status)) : itemStatus.Info, "", accountingInformation, filePath, "", ErrorType.Warning, "", ResultType.Coda);
                                break;
                            case CodaObject.TreatmentStatus.ErrorBalanceJournal:
                                // For ErrorBalanceJournal the row text is Info alone, whether
                                // blank or not.
                                rsltCoda = new PriteRixResult("ImportCoda", false, string.Format("{0:1000}", Convert.ToInt16(itemStatus.Status)), itemStatus.Info, "", accountingInformation, filePath, "", ErrorType.Warning, "", ResultType.Coda);
                                break;
                            case CodaObject.TreatmentStatus.Treated:
                                // Treated passes false as the status argument, like the other
                                // rows, with ErrorType.None and the header's PDFName in the slot
                                // the invoice rows use for the output file.
                                rsltCoda = new PriteRixResult("ImportCoda", false, string.Format("{0:1000}", Convert.ToInt16(itemStatus.Status)), this.Coda.GetTreatmentStatus(Convert.ToInt16(itemStatus.Status)), "", accountingInformation, filePath, itemStatus.CodaHeader.PDFName, ErrorType.None, "", ResultType.Coda);
                                break;
                        }

                        this._Result.Add(rsltCoda);
                    }
                }
            }
            else
            {
                // A file that gives no header produces one row with the ErrorFileInfo header
                // status, no accounting entry and the book year label. myReturn is not changed on
                // this path, so the method returns true.
                rsltCoda = new PriteRixResult("ImportCoda", false, string.Format("{0:1000}", Convert.ToInt16(CodaObject.HeaderStatus.ErrorFileInfo)), this.Coda.GetHeaderStatus(Convert.ToInt16(CodaObject.HeaderStatus.ErrorFileInfo)), "", null, filePath, "", ErrorType.Error, this.Global.SocParam.ShortLabel(), ResultType.Coda);

                this._Result.Add(rsltCoda);
            }

            // Saved once, on every path, after all rows are in the list.
            this.Tools.SaveResultToDBF(_Result);
            return myReturn;
        }

        /// <summary>
        /// Force Cleaning Coda Table for this SOC 
        /// In case of Abnormal Off of the synchro processus ... 
        /// </summary>
        public void CodaCleanOnDemand()
        {
            // Only SocParam must exist; the folder, book year and init flags are not checked.
            // Without SocParam the call logs code 0001 and saves _Result as it stands, adding no
            // row.
            Log myLog = new Log();
            myLog.InitLog("Coda CleanOnDemande", MethodBase.GetCurrentMethod().Name);

            if (this.Global.SocParam != null)
            {
                this.Global.SocParam.CodaCleanOnDemand();
            }
            else
            {
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "0001").AddValue("error_message", "No folder opened"));
                this.Tools.SaveResultToDBF(_Result);
            }
        }

        /// <summary>
        /// Import a Soda into the folder opened
        /// </summary>
        /// <param name="filePath">Path to the file to import</param>
        /// <returns>If OK (true) or NOK (false)</returns>
        public Boolean AddSoda(string filePath)
        {
            // Same gates, codes and flow as AddCoda, with ResultType.Soda rows and a new Soda
            // object. The status texts come from PayrollMO instead of the Coda object.
            Log myLog = new Log();
            myLog.InitLog("ImportSoda (" + filePath + ")", MethodBase.GetCurrentMethod().Name);

            _Result.Clear();

            if (InitFolderDone == false)
            {
                this._Result.Add(new PriteRixResult("ImportSoda", false, "0001", "Initialize not done", ResultType.Soda));
                this._Result[this._Result.Count() - 1].ErrType = ErrorType.Error;

                myLog.AddValue("message", "Error while importing soda (" + filePath + "), initialization not done");
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "0001").AddValue("error_message", "Initialization not done"));
                this.Tools.SaveResultToDBF(_Result);
                return false;
            }

            if (DossierOpened == false)
            {
                this._Result.Add(new PriteRixResult("ImportSoda", false, "0002", "Folder not opened", ResultType.Soda));
                this._Result[this._Result.Count() - 1].ErrType = ErrorType.Error;

                myLog.AddValue("message", "Error while importing soda (" + filePath + "), no folder opened");
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "0002").AddValue("error_message", "No folder opened"));
                this.Tools.SaveResultToDBF(_Result);
                return false;
            }

            myLog.AddValue("folder_name", Global.SocParam.SocShortName);

            if (BookYearOpened == false)
            {
                if (ErrorModeOpened == true)
                {
                    this._Result.Add(new PriteRixResult("ImportSoda", false, "0006", "Database opening failed", ResultType.Soda));
                    this._Result[this._Result.Count() - 1].ErrType = ErrorType.Error;

                    myLog.AddValue("message", "Error while import soda (" + filePath + "), no bookyear opened");
                    Logger.Error<PriteRix>(myLog.AddValue("error_code", "0006").AddValue("error_message", "Database mode problem"));
                    this.Tools.SaveResultToDBF(_Result);
                    return false;
                }

                if (ErrorEncrypted == true)
                {
                    this._Result.Add(new PriteRixResult("ImportSoda", false, "0007", "Encrypted folder", ResultType.Soda));
                    this._Result[this._Result.Count() - 1].ErrType = ErrorType.Error;

                    myLog.AddValue("message", "Error while import soda (" + filePath + "), encrypted folder");
                    Logger.Error<PriteRix>(myLog.AddValue("error_code", "0007").AddValue("error_message", "Encrypted folder"));
                    this.Tools.SaveResultToDBF(_Result);
                    return false;
                }

                this._Result.Add(new PriteRixResult("ImportSoda", false, "0003", "Bookyear not opened", ResultType.Soda));
                this._Result[this._Result.Count() - 1].ErrType = ErrorType.Error;

                myLog.AddValue("message", "Error while import soda (" + filePath + "), no bookyear opened");
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "0003").AddValue("error_message", "No bookyear opened"));
                this.Tools.SaveResultToDBF(_Result);
                return false;
            }

            myLog.AddValue("bookyear_num", Global.SocParam.CurrentBookyearNum.ToString());
            myLog.AddValue("bookyear_name", Global.SocParam.ShortLabel());

            Boolean myReturn = true;

            this.Soda = new Soda();
            this.Soda.MyLog = myLog;
            this.Soda.WbksCon = this.Connect;
            this.Soda.Global = this.Global;
            this.Soda.Tools = this.Tools;
            this.Soda.DBTools = this.DBTools;

            // A null or empty path is stored as null on the Soda object, while ReadSodaFile still
            // receives filePath as given.
            this.Soda.PathFile = string.IsNullOrEmpty(filePath) ? null : filePath;

            IList<SodaObject.SodaHeader> lstSodaHeader = this.Soda.ReadSodaFile(filePath);
            PriteRixResult rsltCoda = null;
            if (lstSodaHeader != null && lstSodaHeader.Count > 0)
            {
                IList<SodaObject.SodaHeaderStatus> lstSodaStatus = this.Soda.ImportSoda_WBC(lstSodaHeader);

                foreach (SodaObject.SodaHeaderStatus itemStatus in lstSodaStatus)
                {
                    WinbooksEntryInformation accountingInformation = new WinbooksEntryInformation();

                    if (itemStatus.SodaHeader != null)
                    {
                        accountingInformation.Journal = itemStatus.SodaHeader.Journal;
                        accountingInformation.DocNr = itemStatus.SodaHeader.DocNumber.ToString() == "-1" ? "" : itemStatus.SodaHeader.DocNumber.ToString();
                        accountingInformation.Period = itemStatus.SodaHeader.BookPeriod;
                        accountingInformation.Bookyear = itemStatus.SodaHeader.Bookyear;

                        // A PayrollMO is created per header and supplies the status texts for that
                        // row.
                        PayrollMO myMO = new PayrollMO();

                        // Statuses use the CodaObject.TreatmentStatus values. Compared with
                        // AddCoda, ErrorWaitingAccount joins the error group, AlreadyTreated is a
                        // warning in place of ToSkip, and Treated gives no output file.
                        switch (itemStatus.Status)
                        {
                            case CodaObject.TreatmentStatus.ErrorPeriod:
                                rsltCoda = new PriteRixResult("ImportSoda", false, string.Format("{0:1000}", Convert.ToInt16(itemStatus.Status)), myMO.GetTreatmentStatus(Convert.ToInt16(itemStatus.Status)), itemStatus.Info, accountingInformation, filePath, "", ErrorType.Error, this.Global.SocParam.ShortLabel(), ResultType.Soda);
                                Logger.Error<PriteRix>(myLog.AddValue("error_code", string.Format("{0:1000}", Convert.ToInt16(itemStatus.Status))).AddValue("error_message", myMO.GetTreatmentStatus(Convert.ToInt16(itemStatus.Status))).AddValue("file_name", filePath));
                                myReturn = false;
                                break;
                            case CodaObject.TreatmentStatus.ToTreat:
                            case CodaObject.TreatmentStatus.ToCheck:
                            case CodaObject.TreatmentStatus.Error:
                            case CodaObject.TreatmentStatus.ErrorJournal:
                            case CodaObject.TreatmentStatus.ErrorNumDoc:
                            case CodaObject.TreatmentStatus.ErrorArchive:
                            case CodaObject.TreatmentStatus.ErrorEmpty:
                            case CodaObject.TreatmentStatus.ErrorWaitingAccount:
                                rsltCoda = new PriteRixResult("ImportSoda", false, string.Format("{0:1000}", Convert.ToInt16(itemStatus.Status)), String.IsNullOrWhiteSpace(itemStatus.Info) ? myMO.GetTreatmentStatus(Convert.ToInt16(itemStatus.Status)) : itemStatus.Info, "", accountingInformation, filePath, "", ErrorType.Error, this.Global.SocParam.ShortLabel(), ResultType.Soda);
                                Logger.Error<PriteRix>(myLog.AddValue("error_code", string.Format("{0:1000}", Convert.ToInt16(itemStatus.Status))).AddValue("error_message", myMO.GetTreatmentStatus(Convert.ToInt16(itemStatus.Status))).AddValue("file_name", filePath));
                                myReturn = false;
                                break;
                            case CodaObject.TreatmentStatus.ErrorMoveFile:
                            case CodaObject.TreatmentStatus.ErrorConnect:
                            case CodaObject.TreatmentStatus.AlreadyTreated:
                                rsltCoda = new PriteRixResult("ImportSoda", false, string.Format("{0:1000}", Convert.ToInt16(itemStatus.Status)), String.IsNullOrWhiteSpace(itemStatus.Info) ? myMO.GetTreatmentStatus(Convert.ToInt16(itemStatus.Status)) : itemStatus.Info, "", accountingInformation, filePath, "", ErrorType.Warning, "", ResultType.Soda);
                                break;
                            case CodaObject.TreatmentStatus.ErrorBalanceJournal:
                                rsltCoda = new PriteRixResult("ImportSoda", false, string.Format("{0:1000}", Convert.ToInt16(itemStatus.Status)), itemStatus.Info, "", accountingInformation, filePath, "", ErrorType.Warning, "", ResultType.Soda);
                                break;
                            case CodaObject.TreatmentStatus.Treated:
                                rsltCoda = new PriteRixResult("ImportSoda", false, string.Format("{0:1000}", Convert.ToInt16(itemStatus.Status)), myMO.GetTreatmentStatus(Convert.ToInt16(itemStatus.Status)), "", accountingInformation, filePath, "", ErrorType.None, "", ResultType.Soda);
                                break;
                        }

                        this._Result.Add(rsltCoda);
                    }
                }
            }
            else
            {
                // The row for a file with no header also takes its text from PayrollMO, and the
                // return value stays true.
                PayrollMO myMO = new PayrollMO();

                rsltCoda = new PriteRixResult("ImportSoda", false, string.Format("{0:1000}", Convert.ToInt16(CodaObject.HeaderStatus.ErrorFileInfo)), myMO.GetHeaderStatus(Convert.ToInt16(CodaObject.HeaderStatus.ErrorFileInfo)), "", null, filePath, "", ErrorType.Error, this.Global.SocParam.ShortLabel(), ResultType.Soda);

                this._Result.Add(rsltCoda);
            }

            this.Tools.SaveResultToDBF(_Result);
            return myReturn;
        }

        /// <summary>
        /// Import a EfffSoc into the folder opened
        /// </summary>
        /// <param name="filePath">Path to the file to import</param>
        /// <returns>If OK (true) or NOK (false)</returns>
        public Boolean AddEfffSoc(string filePath)
        {
            // Same flow as AddSoda, with EfffSoc objects and ResultType.EfffSoc rows. Statuses map
            // to error, warning and treated rows in the same way.
            Log myLog = new Log();
            myLog.InitLog("ImportEfffSoc (" + filePath + ")", MethodBase.GetCurrentMethod().Name);

            _Result.Clear();

            if (InitFolderDone == false)
            {
                this._Result.Add(new PriteRixResult("ImportEfffSoc", false, "0001", "Initialize not done", ResultType.EfffSoc));
                this._Result[this._Result.Count() - 1].ErrType = ErrorType.Error;

                myLog.AddValue("message", "Error while importing efffsoc (" + filePath + "), initialization not done");
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "0001").AddValue("error_message", "Initialization not done"));
                this.Tools.SaveResultToDBF(_Result);
                return false;
            }

            if (DossierOpened == false)
            {
                this._Result.Add(new PriteRixResult("ImportEfffSoc", false, "0002", "Folder not opened", ResultType.EfffSoc));
                this._Result[this._Result.Count() - 1].ErrType = ErrorType.Error;

                myLog.AddValue("message", "Error while importing efffsoc (" + filePath + "), no folder opened");
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "0002").AddValue("error_message", "No folder opened"));
                this.Tools.SaveResultToDBF(_Result);
                return false;
            }

            myLog.AddValue("folder_name", Global.SocParam.SocShortName);

            if (BookYearOpened == false)
            {
                if (ErrorModeOpened == true)
                {
                    this._Result.Add(new PriteRixResult("ImportEfffSoc", false, "0006", "Database opening failed", ResultType.EfffSoc));
                    this._Result[this._Result.Count() - 1].ErrType = ErrorType.Error;

                    myLog.AddValue("message", "Error while import efffsoc (" + filePath + "), no bookyear opened");
                    Logger.Error<PriteRix>(myLog.AddValue("error_code", "0006").AddValue("error_message", "Database mode problem"));
                    this.Tools.SaveResultToDBF(_Result);
                    return false;
                }

                if (ErrorEncrypted == true)
                {
                    this._Result.Add(new PriteRixResult("ImportEfffSoc", false, "0007", "Encrypted folder", ResultType.EfffSoc));
                    this._Result[this._Result.Count() - 1].ErrType = ErrorType.Error;

                    myLog.AddValue("message", "Error while import efffsoc (" + filePath + "), encrypted folder");
                    Logger.Error<PriteRix>(myLog.AddValue("error_code", "0007").AddValue("error_message", "Encrypted folder"));
                    this.Tools.SaveResultToDBF(_Result);
                    return false;
                }

                this._Result.Add(new PriteRixResult("ImportEfffSoc", false, "0003", "Bookyear not opened", ResultType.EfffSoc));
                this._Result[this._Result.Count() - 1].ErrType = ErrorType.Error;

                myLog.AddValue("message", "Error while import efffsoc (" + filePath + "), no bookyear opened");
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "0003").AddValue("error_message", "No bookyear opened"));
                this.Tools.SaveResultToDBF(_Result);
                return false;
            }

            myLog.AddValue("bookyear_num", Global.SocParam.CurrentBookyearNum.ToString());
            myLog.AddValue("bookyear_name", Global.SocParam.ShortLabel());

            Boolean myReturn = true;

            this.EfffSoc = new EfffSoc();
            this.EfffSoc.MyLog = myLog;
            this.EfffSoc.WbksCon = this.Connect;
            this.EfffSoc.Global = this.Global;
            this.EfffSoc.Tools = this.Tools;
            this.EfffSoc.DBTools = this.DBTools;

            // Stored as null when blank, while ReadEfffSocFile receives filePath unchanged.
            this.EfffSoc.PathFile = string.IsNullOrEmpty(filePath) ? null : filePath;

            IList<EfffSocObject.EfffHeader> lstEfffHeader = this.EfffSoc.ReadEfffSocFile(filePath);
            PriteRixResult rsltCoda = null;
            if (lstEfffHeader != null && lstEfffHeader.Count > 0)
            {
                IList<EfffSocObject.EfffHeaderStatus> lstEfffStatus = this.EfffSoc.ImportEfffSoc_WBC(lstEfffHeader);

                foreach (EfffSocObject.EfffHeaderStatus itemStatus in lstEfffStatus)
                {
                    WinbooksEntryInformation accountingInformation = new WinbooksEntryInformation();

                    if (itemStatus.EfffHeader != null)
                    {
                        accountingInformation.Journal = itemStatus.EfffHeader.Journal;
                        // A document number of -1 becomes "", as for Coda and Soda.
                        accountingInformation.DocNr = itemStatus.EfffHeader.DocNumber.ToString() == "-1" ? "" : itemStatus.EfffHeader.DocNumber.ToString();
                        accountingInformation.Period = itemStatus.EfffHeader.BookPeriod;
                        accountingInformation.Bookyear = itemStatus.EfffHeader.Bookyear;

                        PayrollMO myMO = new PayrollMO();

                        // Same status mapping as AddSoda, case by case, with PayrollMO texts.
                        switch (itemStatus.Status)
                        {
                            case CodaObject.TreatmentStatus.ErrorPeriod:
                                rsltCoda = new PriteRixResult("ImportEfffSoc", false, string.Format("{0:1000}", Convert.ToInt16(itemStatus.Status)), myMO.GetTreatmentStatus(Convert.ToInt16(itemStatus.Status)), itemStatus.Info, accountingInformation, filePath, "", ErrorType.Error, this.Global.SocParam.ShortLabel(), ResultType.EfffSoc);
                                Logger.Error<PriteRix>(myLog.AddValue("error_code", string.Format("{0:1000}", Convert.ToInt16(itemStatus.Status))).AddValue("error_message", myMO.GetTreatmentStatus(Convert.ToInt16(itemStatus.Status))).AddValue("file_name", filePath));
                                myReturn = false;
                                break;
                            case CodaObject.TreatmentStatus.ToTreat:
                            case CodaObject.TreatmentStatus.ToCheck:
                            case CodaObject.TreatmentStatus.Error:
                            case CodaObject.TreatmentStatus.ErrorJournal:
                            case CodaObject.TreatmentStatus.ErrorNumDoc:
                            case CodaObject.TreatmentStatus.ErrorArchive:
                            case CodaObject.TreatmentStatus.ErrorEmpty:
                            case CodaObject.TreatmentStatus.ErrorWaitingAccount:
                                rsltCoda = new PriteRixResult("ImportEfffSoc", false, string.Format("{0:1000}", Convert.ToInt16(itemStatus.Status)), String.IsNullOrWhiteSpace(itemStatus.Info) ? myMO.GetTreatmentStatus(Convert.ToInt16(itemStatus.Status)) : itemStatus.Info, "", accountingInformation, filePath, "", ErrorType.Error, this.Global.SocParam.ShortLabel(), ResultType.EfffSoc);
                                Logger.Error<PriteRix>(myLog.AddValue("error_code", string.Format("{0:1000}", Convert.ToInt16(itemStatus.Status))).AddValue("error_message", myMO.GetTreatmentStatus(Convert.ToInt16(itemStatus.Status))).AddValue("file_name", filePath));
                                myReturn = false;
                                break;
                            case CodaObject.TreatmentStatus.ErrorMoveFile:
                            case CodaObject.TreatmentStatus.ErrorConnect:
                            case CodaObject.TreatmentStatus.AlreadyTreated:
                                rsltCoda = new PriteRixResult("ImportEfffSoc", false, string.Format("{0:1000}", Convert.ToInt16(itemStatus.Status)), String.IsNullOrWhiteSpace(itemStatus.Info) ? myMO.GetTreatmentStatus(Convert.ToInt16(itemStatus.Status)) : itemStatus.Info, "", accountingInformation, filePath, "", ErrorType.Warning, "", ResultType.EfffSoc);
                                break;
                            case CodaObject.TreatmentStatus.ErrorBalanceJournal:
                                rsltCoda = new PriteRixResult("ImportEfffSoc", false, string.Format("{0:1000}", Convert.ToInt16(itemStatus.Status)), itemStatus.Info, "", accountingInformation, filePath, "", ErrorType.Warning, "", ResultType.EfffSoc);
                                break;
                            case CodaObject.TreatmentStatus.Treated:
                                rsltCoda = new PriteRixResult("ImportEfffSoc", false, string.Format("{0:1000}", Convert.ToInt16(itemStatus.Status)), myMO.GetTreatmentStatus(Convert.ToInt16(itemStatus.Status)), "", accountingInformation, filePath, "", ErrorType.None, "", ResultType.EfffSoc);
                                break;
                        }

                        this._Result.Add(rsltCoda);
                    }
                }
            }
            else
            {
                PayrollMO myMO = new PayrollMO();

                rsltCoda = new PriteRixResult("ImportEfffSoc", false, string.Format("{0:1000}", Convert.ToInt16(CodaObject.HeaderStatus.ErrorFileInfo)), myMO.GetHeaderStatus(Convert.ToInt16(CodaObject.HeaderStatus.ErrorFileInfo)), "", null, filePath, "", ErrorType.Error, this.Global.SocParam.ShortLabel(), ResultType.EfffSoc);

                this._Result.Add(rsltCoda);
            }

            this.Tools.SaveResultToDBF(_Result);
            return myReturn;
        }

        /// <summary>
        /// Close the dossier opened
        /// </summary>
        /// <returns>0 if Ok or error code</returns>
        public int CloseDossier()
        {
            // Flushes pending writes before closing every file. Only the ini-path folder flag is
            // cleared; the InitFolder flag and BookYearOpened keep their values. Always returns 0.
            this.Global.DB.FlushAndUnlock();
            this.Global.DB.FileCloseAll();
            _OpenDossierWithIni = false;

            return 0;
        }

        /// <summary>
        /// Return if the Param file is open in exclusive mode or not
        /// </summary>
        /// <returns>True if open in exclusive mode</returns>
        public Boolean ParamAlreadyOpen()
        {
            // A missing SocParam or a blank folder path counts as opened elsewhere, so
            // CreateBackup and CreateBackupView refuse to run.
            if (this.Global.SocParam == null || string.IsNullOrWhiteSpace(this.Global.SocParam.PathName))
                return true;
            
            string pathFolder; 
            string folderName;

            pathFolder = this.Global.SocParam.PathName;
            folderName = this.Global.SocParam.SocShortName;
            
            // PARAM is closed on this object's side first, so the test sees only other openers. It
            // is reopened in SHARED mode afterwards.
            this.Global.DB.FileClose("PARAM");
            // The file tested is the path, a backslash, the trimmed short name and "_PARAM.DBF":
            // path P with short name "ABC " gives "P\ABC_PARAM.DBF".
            Boolean resultExclusive = this.Global.DB.IsExternalOpen(pathFolder + @"\" + folderName.Trim() + "_PARAM.DBF");
            // Reopened whatever the test found; the result of OpenFileParam is not checked.
            this.Global.DB.OpenFileParam(pathFolder, folderName, "SHARED");
            
            return resultExclusive;
        }

        /// <summary>
        /// Get a list of automate result with some filter
        /// </summary>
        /// <param name="type">Type of result</param>
        /// <param name="status">Status of result (True/OK or False/KO)</param>
        /// <param name="from">Date from</param>
        /// <param name="to">Date to</param>
        /// <param name="read">Read (True or False)</param>
        /// <returns></returns>
        public List<PriteRixResult> GetAutomateResult(ResultType? type = null, string status = "", DateTime? from = null, DateTime? to = null, Boolean? read = null)
        {
            // Reads stored result rows from the folder's AUTOMATE table, filtered by read flag,
            // type, status and date range. Gate failures come back as a one-element list rather
            // than null, and _Result is not used.
            Log myLog = new Log();
            List<PriteRixResult> results = new List<PriteRixResult>();
            myLog.InitLog("GetAutomateResult", MethodBase.GetCurrentMethod().Name);

            results.Clear();

            if (InitFolderDone == false)
            {
                results.Add(new PriteRixResult("GetAutomateResult", false, "0001", "Initialize not done"));
                results[results.Count() - 1].ErrType = ErrorType.Error;

                myLog.AddValue("message", String.Format("Error while retryving Automateresult({0}, {1},{2}, {3}) : {4}", type, status, from, to, "initialization not done"));
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "0001").AddValue("error_message", "Initialization not done"));

                return results;
            }

            if (DossierOpened == false)
            {
                results.Add(new PriteRixResult("GetAutomateResult", false, "0002", "Folder not opened"));
                results[results.Count() - 1].ErrType = ErrorType.Error;

                myLog.AddValue("message", String.Format("Error while retryving Automateresult({0}, {1},{2}, {3}) : {4}", type, status, from, to, "no folder opened"));
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "0002").AddValue("error_message", "No folder opened"));

                return results;
            }

            myLog.AddValue("folder_name", Global.SocParam.SocShortName);

            if (BookYearOpened == false)
            {
                if (ErrorModeOpened == true)
                {
                    results.Add(new PriteRixResult("GetAutomateResult", false, "0006", "Database opening failed"));
                    results[results.Count() - 1].ErrType = ErrorType.Error;

                    myLog.AddValue("message", String.Format("Error while retryving Automateresult({0}, {1},{2}, {3}) : {4}", type, status, from, to, "no bookyear opened"));
                    Logger.Error<PriteRix>(myLog.AddValue("error_code", "0006").AddValue("error_message", "Database mode problem"));

                    return results;
                }

                if (ErrorEncrypted == true)
                {
                    results.Add(new PriteRixResult("GetAutomateResult", false, "0007", "Encrypted folder"));
                    results[results.Count() - 1].ErrType = ErrorType.Error;

                    myLog.AddValue("message", String.Format("Error while retryving Automateresult({0}, {1},{2}, {3}) : {4}", type, status, from, to, "encrypted folder"));
                    Logger.Error<PriteRix>(myLog.AddValue("error_code", "0007").AddValue("error_message", "Encrypted folder"));

                    return results;
                }

                results.Add(new PriteRixResult("GetAutomateResult", false, "0003", "Bookyear not Opened"));
                results[results.Count() - 1].ErrType = ErrorType.Error;

                myLog.AddValue("message", String.Format("Error while retryving Automateresult({0}, {1},{2}, {3}) : {4}", type, status, from, to, "no bookyear opened"));
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "0003").AddValue("error_message", "No bookyear opened"));

                return results;
            }

            // The AUTOMATE alias is reused when it is already open. Otherwise the _AUTOMATE.DBF
            // file under PathName, named with SocShortName, is opened SHARED with its .CDX index.
            // A failure gives row code 0004.
            if (!this.Global.DB.IsAlias("AUTOMATE") && !this.Global.DB.FileOpenExternal("AUTOMATE", this.Global.SocParam.PathName + @"\" + this.Global.SocParam.SocShortName + "_AUTOMATE.DBF", "SHARED", this.Global.SocParam.PathName + @"\" + this.Global.SocParam.SocShortName + "_AUTOMATE.CDX"))
            {
                results.Add(new PriteRixResult("GetAutomateResult", false, "0004", "Unable to open Automate file"));
                results[results.Count() - 1].ErrType = ErrorType.Error;

                myLog.AddValue("message", String.Format("Error while retryving Automateresult({0}, {1},{2}, {3}) : {4}", type, status, from, to, "unable to open automate file"));
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "0003").AddValue("error_message", "No bookyear opened"));

                return results;
            }

            // The key and the index name grow together in a fixed order: read, type, status, then
            // date. Read true with status "OK" gives key "11" and index name "READSTATUS".
            String myKeyMin = "";
            String myKeyMax;
            String myNomKey = "";

            if (read.HasValue)
            {
                if (read.Value)
                    myKeyMin = "1";
                else
                    myKeyMin = "0";
                myNomKey = "READ";
            }

            if (type.HasValue)
            {
                // The number of the type, aligned to 2 characters as str(type, 2) stores it.
                myKeyMin += this.Tools.RAligne(((int)type.Value).ToString(), 2);
                myNomKey += "TYPE";
            }

            // A status other than TRUE, OK, FALSE or KO still adds STATUS to the index name but
            // adds no character to the key.
            if (!string.IsNullOrWhiteSpace(status))
            {
                myNomKey += "STATUS";

                switch (status.ToUpper().Trim())
                {
                    case "TRUE":
                    case "OK":
                        myKeyMin += "1";
                        break;

                    case "FALSE":
                    case "KO":
                        myKeyMin += "0";
                        break;
                }
            }

            // With no read flag, type or status, the index is "ALL" and the key holds only the
            // dates, if any.
            if (string.IsNullOrWhiteSpace(myNomKey))
                myNomKey = "ALL";

            // The upper bound starts as a copy of the prefix, so both bounds share it before the
            // dates are added.
            myKeyMax = myKeyMin;

            // Without a "to" date but with a "from" date, the upper bound takes the last
            // possible date, so every later row is in the range.
            if (to.HasValue)
                myKeyMax += to.Value.ToString("yyyyMMdd");
            else if (from.HasValue)
                myKeyMax += "99991231";

            // The from date is added to the lower bound after the upper bound was built, so it
            // never becomes part of the upper bound.
            if (from.HasValue)
                myKeyMin += from.Value.ToString("yyyyMMdd");

            // Only the full three-part name is shortened. Every other combination is used as
            // built, such as "READTYPE" or "TYPESTATUS".
            if (myNomKey == "READTYPESTATUS")
                myNomKey = "RDTPST";

            this.Global.DB.ActivateAlias("AUTOMATE");

            // The query covers all keys from myKeyMin to myKeyMax on the chosen index. With no
            // filter and no date, both bounds are "".
            this.Global.DB.AddQuery("AUTOMATE", "SEEKAUTOMATE", myNomKey, "", Convert.ToInt64(0), myKeyMin, myKeyMax, "NOCOMMENT");
            this.Global.DB.ActivateQuery("SEEKAUTOMATE");
            this.Global.DB.MoveTop();

            // Each selected row becomes one PriteRixResult, filled field by field from AUTOMATE,
            // in index order.
            while (this.Global.DB.SelectionEof() == false)
            {
                results.Add(new PriteRixResult());
                // TYPE is stored as a number and cast directly to ResultType.
                results[results.Count() - 1].Type = (ResultType) this.Global.DB.GetDecimalValue("AUTOMATE->TYPE");
                results[results.Count() - 1].ErrCoda = this.Global.DB.GetStringValue("AUTOMATE->ERRCODA");
                results[results.Count() - 1].ErrorCode = this.Global.DB.GetStringValue("AUTOMATE->ERRCODE");
                results[results.Count() - 1].ErrorInfo = this.Global.DB.GetStringValue("AUTOMATE->ERRINFO");
                results[results.Count() - 1].ErrorMessage = this.Global.DB.GetStringValue("AUTOMATE->ERRMESS");
                // ERRTYPE holds the letter SaveResultToDBF writes: E, W or blank.
                results[results.Count() - 1].ErrType = this.Global.DB.GetStringValue("AUTOMATE->ERRTYPE") == "E" ? ErrorType.Error : this.Global.DB.GetStringValue("AUTOMATE->ERRTYPE") == "W" ? ErrorType.Warning : ErrorType.None;
                results[results.Count() - 1].InputFile = this.Global.DB.GetStringValue("AUTOMATE->INFILE");
                results[results.Count() - 1].Key = this.Global.DB.GetStringValue("AUTOMATE->KEY");
                results[results.Count() - 1].OutputFile = this.Global.DB.GetStringValue("AUTOMATE->OUTFILE");
                results[results.Count() - 1].Status = this.Global.DB.GetBooleanValue("AUTOMATE->STATUS");
                results[results.Count() - 1].DateTrt = this.Global.DB.GetDateValue("AUTOMATE->DATETRT");
                results[results.Count() - 1].TimeTrt = this.Global.DB.GetStringValue("AUTOMATE->TIMETRT");

                // The accounting entry is rebuilt from four AUTOMATE fields: book year, period,
                // document number and journal.
                results[results.Count() - 1].Accounting = new WinbooksEntryInformation();
                results[results.Count() - 1].Accounting.Bookyear = this.Global.DB.GetStringValue("AUTOMATE->BOOKYEAR");
                results[results.Count() - 1].Accounting.Period = this.Global.DB.GetStringValue("AUTOMATE->PERIOD");
                results[results.Count() - 1].Accounting.DocNr = this.Global.DB.GetStringValue("AUTOMATE->DOCNUMBER");
                results[results.Count() - 1].Accounting.Journal = this.Global.DB.GetStringValue("AUTOMATE->DBKCODE");

                this.Global.DB.MoveNext();
            }

            return results;
        }
    }
}
