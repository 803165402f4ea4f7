/*
 * Imports invoice files into Winbooks through an ImportUBL instance and records one or more
 * ImportResult entries per file. ImportInvoiceFiles walks a folder and can first test every file,
 * rejecting the whole batch if any test fails. ImportPeppol tests and imports a single file.
 * Before importing, Global (with SocParam), Tools, DBTools and WbksConnect must be set; their
 * setters forward the values to the shared ImportUBL. Errors from ImportUBL arrive as "code#text"
 * strings in LastErrorMessage and are split into ErrorCode and ErrorMessage.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PriteRix.Classes;

namespace PriteRix
{
    /// <summary>
    /// Outcome of one import attempt for a file: status, error code and text, error type, the
    /// accounting entry data and an output file.
    /// </summary>
    public class ImportResult
    {
        private String _FileName;
        private bool _Status;
        private String _ErrorCode;
        private String _ErrorMessage;
        private WinbooksEntryInformation _Accounting = null;
        private String _outputfile;
        private ErrorType _ErrorType;

        public ErrorType ErrorType {
          get { return _ErrorType; }
          set { _ErrorType = value; }
        }

        public WinbooksEntryInformation Accounting {
          get { return _Accounting; }
          set { _Accounting = value; }
        }

        public String OutputFile {
            get { return _outputfile; }
            set { _outputfile = value; }
          }

        public String FileName {
            get { return _FileName; }
            set { _FileName = value; }
        }


        public bool StatusOK {
            get { return _Status; }
            set { _Status = value; }
        }

        public String ErrorCode {
            get { return _ErrorCode; }
            set { _ErrorCode = value; }
        }

        public String ErrorMessage {
            get { return _ErrorMessage; }
            set { _ErrorMessage = value; }
        }

        /// <summary>
        /// Starts with an empty accounting object, so Accounting is not null after this
        /// constructor.
        /// </summary>
        public ImportResult()
        {
            _Accounting = new WinbooksEntryInformation();
        }

        public ImportResult(String File, bool Stat, string ErrCode, string ErrMess) {
            _FileName = File;
            _Status = Stat;
            _ErrorCode = ErrCode;
            _ErrorMessage = ErrMess;
            _Accounting = new WinbooksEntryInformation();
        }

        /// <summary>
        /// Unlike the other constructors, this one keeps the accounting object it is given, so
        /// Accounting is null if null is passed.
        /// </summary>
        public ImportResult(String File, bool Stat, string ErrCode, string ErrMess, WinbooksEntryInformation accounting, string outputfile)
        {
            _FileName = File;
            _Status = Stat;
            _ErrorCode = ErrCode;
            _ErrorMessage = ErrMess;
            _outputfile = outputfile;
            _Accounting = accounting;
        }
    }

    /// <summary>
    /// Runs folder and single-file imports and accumulates every ImportResult in Result; the list
    /// is never cleared, so results from earlier calls on the same instance remain.
    /// </summary>
    class Import
    {
        private IList<ImportResult> _Results;
        private String _LastErrorMessage;
        private Connect wbksConnect;
        private Global global;
        private Tools tools;
        private DBTools dbTools;

      /// <summary>
      /// Setting Global also sets it on importUBL; the import methods read Global.SocParam for
      /// logging, so this must be set beforehand.
      /// </summary>
      public Global Global
      {
        get { return global; }
        set { global = value;
            this.importUBL.Global = value; }
      }

      public Tools Tools
      {
        get { return tools; }
        set { tools = value;
            this.importUBL.Tools = value; }
      }

      public DBTools DBTools
      {
        get { return dbTools; }
        set { dbTools = value;
            this.importUBL.DBTools = value; }
      }

      public String LastErrorMessage
        {
            get { return _LastErrorMessage; }
            set { _LastErrorMessage = value; }
        }

        /// <summary>
        /// Created with the instance so the property setters above can forward values to it from
        /// construction on.
        /// </summary>
        private ImportUBL importUBL = new ImportUBL();

        public Import()
        {
            _Results = new List<ImportResult>();
            _Results.Clear();
        }

        public IList<ImportResult> Result
        {
            get { return _Results; }
        }

        public Connect WbksConnect
        {
            get { return wbksConnect; }
            set { wbksConnect = value;
                this.importUBL.WbksCon = value; }
        }

        /// <summary>
        /// Shortcut with an empty journal code and no batch rejection.
        /// </summary>
        public bool ImportInvoiceFiles(string directoryInvoice) {
            return ImportInvoiceFiles(directoryInvoice, "", false);
        }

        public bool ImportInvoiceFiles(string directoryInvoice, string JournalCode) {
            return ImportInvoiceFiles(directoryInvoice, JournalCode, false);
        }

        public bool ImportInvoiceFiles(string directoryInvoice, bool rejectAllBatch)  {
            return ImportInvoiceFiles(directoryInvoice, "", rejectAllBatch);
        }

        /// <summary>
        /// Import the Files from the given directory
        /// </summary>
        /// <param name="directoryInvoice">The Directory containing all files to import</param>
        public bool ImportInvoiceFiles(string directoryInvoice, string JournalCode, bool rejectAllBatch)
        {

            //create a log
            Logger.Log log = new Logger.Log();
            // Needs Global.SocParam to be set, because its name, label and current book year are
            // read for the log header.
            log.InitLog("Import Invoices files from directory " + directoryInvoice, System.Reflection.MethodBase.GetCurrentMethod().Name, Global.SocParam.Name, Global.SocParam.ShortLabel(), Global.SocParam.CurrentBookyearNum.ToString());

            if (!Directory.Exists(directoryInvoice))
            {
                LastErrorMessage = string.Format("Directory {0} not found!", directoryInvoice);
                // A missing folder yields a single result with code "1000" and ends the call with
                // false.
                _Results.Add(new ImportResult(directoryInvoice, false, "1000", LastErrorMessage));

                //add error in log
                log.AddValue("message", String.Format("Error when import invoice files from {0}, the directory doesn't exist", directoryInvoice));
                Logger.Error<Import>(log.AddValue("error_code", "1000").AddValue("error_message", LastErrorMessage));

                return false;
            }

            DirectoryInfo dirInfo = new DirectoryInfo(directoryInvoice);
            // Only the files directly in the folder are listed, with no filter, so every file
            // there is tested and imported.
            FileInfo[] files = dirInfo.GetFiles();
            string result = "";
            bool Status = true;

            //first look if each files is correct
            if (rejectAllBatch)
            {
                foreach (FileInfo f in files)
                {
                    //add file name in log
                    log.AddValue("file_name", f.Name);

                    if (!TestImportPEPPOL(f.FullName))
                    {
                        if (string.IsNullOrWhiteSpace(result))
                        {
                            result = LastErrorMessage;
                            // The message has the form "code#text", so "2001#Bad VAT" becomes code
                            // "2001" and text "Bad VAT"; a message without '#' makes split[1]
                            // throw.
                            string[] split = LastErrorMessage.Split('#');
                            _Results.Add(new ImportResult(f.FullName, false, split[0], split[1]));

                            //add error in log
                            log.AddValue("message", String.Format("Error while testing invoice file {0} , {1}", f.Name, split[1]));
                            Logger.Error<Import>(log.AddValue("error_code", split[0]).AddValue("error_message", split[1]));

                        } else
                        {
                            result += Environment.NewLine + LastErrorMessage;
                            string[] split = LastErrorMessage.Split('#');
                            _Results.Add(new ImportResult(f.FullName, false, split[0], split[1]));

                            //add error in log
                            log.AddValue("message", String.Format("Error while testing invoice file {0}, {1}", f.Name, split[1]));
                            Logger.Error<Import>(log.AddValue("error_code", split[0]).AddValue("error_message", split[1]));

                        }
                        Status = false;
                    }
                }

                if (!Status)
                {
                    //add error in log
                    log.AddValue("message", String.Format("Error while import invoices batch, somes invoices can not be imported. All the batch is rejected."));
                    Logger.Error<Import>(log.AddValue("error_code", "9999").AddValue("error_message", "error in the batch"));

                    // On this return LastErrorMessage holds only the last failed test's message,
                    // not the joined list built in result.
                    return Status;
                }
            }


            //import the files
            foreach (FileInfo f in files)
            {
                // Imports without a further test, even when batch mode is off; the first result
                // carries the status of the whole file.
                List<ImportResult> listResults =  ImportPeppolWithoutTest(f.FullName, JournalCode);

                // On failure only the first result is recorded; the file name was already set when
                // the result was built from the file path.
                if (!listResults[0].StatusOK)
                {
                    //add file name in log
                    log.AddValue("file_name", f.Name);

                    if (string.IsNullOrWhiteSpace(result))
                    {
                        result = LastErrorMessage;
                        string[] split = LastErrorMessage.Split('#');
                        _Results.Add(listResults[0]);

                        //add error in log
                        log.AddValue("message", String.Format("Error while import invoice file {0}, {1}", f.Name, split[1]));
                        Logger.Error<Import>(log.AddValue("error_code", split[0]).AddValue("error_message", split[1]));

                    }
                    else
                    {
                        result += Environment.NewLine + LastErrorMessage;
                        string[] split = LastErrorMessage.Split('#');
                        _Results.Add(listResults[0]);

                        //add error in log
                        log.AddValue("message", String.Format("Error while import invoice file {0}, {1}", f.Name, split[1]));
                        Logger.Error<Import>(log.AddValue("error_code", split[0]).AddValue("error_message", split[1]));

                    }
                    // A failed file does not stop the loop, so later files are still imported and
                    // the method returns false at the end.
                    Status = false;
                }
                else
                {
                    for (int i = 0; i < listResults.Count; i++)
                    {
                        // Every result of a successful file is tagged with its full path before
                        // being added.
                        listResults[i].FileName = f.FullName;
                        _Results.Add(listResults[i]);
                    }


                    //LOG
                    Logger.Info<Import>(log.AddValue("error_code", "").AddValue("error_message", ""));
                }
            }
            // One "code#text" line per failed file, joined with Environment.NewLine, or empty if
            // all succeeded.
            LastErrorMessage = result;
            return Status;
        }

        public bool TestImportPEPPOL(string pathinvoice)
        {
            // Tests with an empty journal code.
            return TestImportPEPPOL(pathinvoice, "");
        }

        public bool TestImportPEPPOL(string pathInvoice, string JournalCode)
        {
            // Copies ImportUBL's error text on failure and clears LastErrorMessage on success, so
            // callers can split it afterwards.
            if (!importUBL.TestDocument(pathInvoice, JournalCode))
            {
                LastErrorMessage = importUBL.LastErrorMessage;
                return false;
            }

            LastErrorMessage = "";
            return true;
        }

        /// <summary>
        /// Tests the file first and imports only if the test passes; on a failed test the single
        /// result has StatusOK false, the file name, and the code and text of LastErrorMessage.
        /// </summary>
        public List<ImportResult> ImportPeppol(string pathInvoice, string journalCode)
        {
            List<ImportResult> listResult;

            // The test runs with an empty journal code, while the import below uses journalCode.
            if (!TestImportPEPPOL(pathInvoice))
            {
                listResult = new List<ImportResult>();
                string[] split = LastErrorMessage.Split('#');
                listResult.Add(new ImportResult(pathInvoice, false, split[0], split[1]) { ErrorType = ErrorType.Error });
                return listResult;
            }

            listResult = ImportPeppolWithoutTest(pathInvoice, journalCode);

            if (!listResult[0].StatusOK)
            {
                // Refreshes the message from ImportUBL so it matches this file's import failure.
                LastErrorMessage = importUBL.LastErrorMessage;
                return listResult;
            }

            LastErrorMessage = "";

            return listResult;
        }


        /// <summary>
        /// Leaves LastErrorMessage unchanged on success, and on failure copies ImportUBL's message
        /// for the caller to split.
        /// </summary>
        private List<ImportResult> ImportPeppolWithoutTest(string pathInvoice, string journalCode)
        {
            List<ImportResult> listResultImportPeppol = importUBL.ImportDocument(pathInvoice, journalCode);

            if (!listResultImportPeppol[0].StatusOK)
            {
                LastErrorMessage = importUBL.LastErrorMessage;
            }

            return listResultImportPeppol;
        }
    }
}
