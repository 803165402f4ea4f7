using System;
using System.IO;
using System.Reflection;
using PriteRix.Classes;
using static PriteRix.Classes.Logger;
using WinBooksConnect;

namespace PriteRix
{
    public partial class PriteRix
    {
        /// <summary>
        /// Initialize the file folders and create temporary files on disk ... has to be called first to all other functions
        /// </summary>
        /// <param name="licenceNumber">LicenceNumber</param>
        /// <param name="nameFolder">Name of the folder for accounting and invoice process</param>
        /// <param name="pathFolder">Directory path for the accounting folder</param>
        /// <param name="pathOrgFiles">Directory path for the PDF Processed, PDF Originals, Scan folder and AT_Invoice_SOAP folder</param>
        /// <param name="pathUserExt">Directory path for the user exit: preprocessor</param>
        /// <param name="pathTemporaryFiles">Directory path for the users.dbf and temporary files</param>
        /// <returns>If > 0: initialization successfull</returns>
        public int InitFolder(string licenceNumber, string nameFolder, string pathFolder, string pathOrgFiles, string pathUserExt, string pathTemporaryFiles = null)
        {
            var myLog = new Log() ;

            // Selects the non-ini mode, so InitFolderDone and DossierOpened read _Initialize and
            // _OpenDossier from here on.
            this.Tools.UseIniFile = false;
            this.Tools.SetWinbooksLicenceNumber(licenceNumber);
            this.Tools.SetWinbooksFolderName(nameFolder);
            this.Tools.SetWinbooksFolderPath(pathFolder);
            this.Tools.SetWinbooksSpecificOrgPath(pathOrgFiles);
            this.Tools.SetWinbooksUserExtPath(pathUserExt);
            this.Tools.SetWinbooksTemporaryPath(pathTemporaryFiles);
            this.Global.DB = new DbClass();
            this.Global.DB.Tools = this.Tools;
            this.Global.DB.Global = this.Global;
            // A new database object replaces any earlier one, so handles from a previous folder
            // are no longer reached through Global.DB.
            this.Global.DB.Initialize();
            this.Global.SerialClass = new WBCSerialClass();
            this.Global.SerialClass.Tools = this.Tools;

            myLog.InitLog("Initialize", MethodBase.GetCurrentMethod().Name);

            // The folder counts as present only when its "<name>_PARAM.DBF" file exists directly
            // under pathFolder.
            if (File.Exists(pathFolder + "\\" + nameFolder + "_PARAM.DBF"))
            {
                // Set before the open attempt, so InitFolderDone stays true even if opening PARAM
                // fails below and -2 is returned.
                InitFolderDone = true;

                this._Result.Add(new PriteRixResult("Initialize done", true, "", pathFolder + "\\" + nameFolder + "_param.dbf", ResultType.NoType));
                Logger.Info<PriteRix>(myLog.AddValue("error_code", "").AddValue("error_message", "").AddValue("return_code", "1"));

                this.Global.SocParam = new SocParam();
                this.Global.SocParam.Tools = this.Tools;
                this.Global.SocParam.Global = this.Global;
                this.Global.SocParam.PathName = pathFolder.Trim();
                this.Global.SocParam.SocShortName = nameFolder.Trim();

                /* Initialize the param import to retrieving date... */
                this.Import = new Import();
                this.Import.Global = this.Global;
                this.Import.Tools = this.Tools;
                this.Import.DBTools = this.DBTools;
                this.Import.WbksConnect = this.Connect;

                // Ouverture du parametrage en mode SHARED 
                // afin de n'ouvrir en EXCLUSIVE que lorsque que
                // Import ou Backup est utilisé
                if (this.Global.DB.OpenFileParam(pathFolder, nameFolder, "SHARED"))
                {
                    DossierOpened = true;

                    // PARAM was opened shared; a read-only open marks the folder as locked for
                    // later steps.
                    this.Global.SocParam.IsDossierLocked = this.Global.DB.IsOpenFileReadOnly("PARAM");
                    if (this.Global.SocParam.IsAnalytical)
                    {
                        // Initialization of description...
                        this.Global.SocParam.InitializeAnalDescription();
                    }

                    _Result.Add(new PriteRixResult("OpenDossier done", true, "", nameFolder));
                    Logger.Info<PriteRix>(myLog.AddValue("error_code", "").AddValue("error_message", "").AddValue("return_code", "1"));

                    return 1;
                }
                else
                {
                    DossierOpened = false;
                    this._Result.Add(new PriteRixResult("OpenDossier failed", false, "0021", "Can not open Param in shared mode"));

                    myLog.AddValue("message", "Error while opening folder, can not open PARAM in shared mode");
                    Logger.Error<PriteRix>(myLog.AddValue("error_code", "0021").AddValue("error_message", "Can not open Param in shared mode").AddValue("return_code", "-2"));


                    return -2;
                }
            }
            else
            {
                InitFolderDone = false;
                this._Result.Add(new PriteRixResult("Initialize folder failed", false, "0023", "Can not find the path of the folder"));

                myLog.AddValue("message", "Error while opening folder, can not find the path of the folder");
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "0023").AddValue("error_message", "Can not find the path of the folder").AddValue("return_code", "-3"));

                // Returns -1, while the log records return_code -3.
                return -1;
            }
        }

        /// <summary>
        /// Initialize the file folders and create temporary files on disk ... has to be called first to all other functions
        /// </summary>
        /// <param name="pathIniFile">Directory path for the folder</param>
        /// <param name="pathOrgFiles">Directory path for the PDF Processed, PDF Originals and Scan folder</param>
        /// <param name="pathTemporaryFiles">Directory path for the users.dbf file</param>
        /// <returns>If > 0: initialization successfull</returns>
        public int Init(string pathIniFile, string pathOrgFiles = null, string pathTemporaryFiles = null)
        {
            Log myLog = new Log();

            this.Global.WinbooksIni = new Ini();
            this.Global.WinbooksIni.Tools = this.Tools;

            // Selects ini mode, so the init and open state comes from the WithIni flags from here
            // on.
            this.Tools.UseIniFile = true;
            this.Tools.SetWinbooksPath(pathIniFile);
            this.Tools.SetWinbooksSpecificOrgPath(pathOrgFiles);
            this.Tools.SetWinbooksTemporaryPath(pathTemporaryFiles);
            // Any folder opened before is treated as closed until OpenDossier succeeds again.
            this._OpenDossierWithIni = false;

            this.Global.WinbooksIni.FileName = pathIniFile + "\\Obdalin.ini";

            this.Global.DB = new DbClass();
            this.Global.DB.Tools = this.Tools;
            this.Global.DB.Global = this.Global;
            this.Global.DB.Initialize();

            this.Global.SerialClass = new WBCSerialClass();
            this.Global.SerialClass.Tools = this.Tools;

            myLog.InitLog("Initialize", MethodBase.GetCurrentMethod().Name);

            // Look for the winbooks.ini file 
            // => add this test to prevent abnormal condition during the use of Checkini
            if (!File.Exists(Global.WinbooksIni.FileName))
            {
                this._Result.Add(new PriteRixResult("Initialize failed", false, "001", "winbooks.ini file not found", ResultType.NoType));

                myLog.AddValue("message", String.Format("Error while initializing, winbooks.ini file ({0}) not found", this.Global.WinbooksIni.FileName));
                // The result carries code "001", while the log records "0010".
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "0010").AddValue("error_message", String.Format("winbooks.ini file ({0}) not found", this.Global.WinbooksIni.FileName)).AddValue("return_code", "4"));

                return 4;
            }

            // Check File Ini 
            // Add a check of the ini file that content the description of winbooks installation
            // Not check all line for not putting error with old version => Check only line [YEAR1] to [YEAR9] and [TRANSFER], [CLOSED], [OLD_DATA]
            string result = Tools.CheckIni();

            // CheckIni returns exactly "99,OK" on success; any other text is passed back as the
            // error message.
            if (result != "99,OK")
            {
                InitDoneWithIni = false;
                this._Result.Add(new PriteRixResult("Initialize failed", false, "0011", result, ResultType.NoType));

                myLog.AddValue("message", "Error while initializing, can not validating winbooks.ini file");
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "0011").AddValue("error_message", "Initialize failed, error when validating winbooks.ini file (checkini return code: " + result + ")").AddValue("return_code", "3"));

                return 3;
            }

            // Check File Users 
            if (System.IO.File.Exists(Global.WinbooksIni.UserDbfPath + @"\users.dbf"))
            {
                // Only this branch sets InitDoneWithIni true; OpenDossier refuses to run without
                // it.
                InitDoneWithIni = true;
                this._Result.Add(new PriteRixResult("Initialize done", true, "", Global.WinbooksIni.UserDbfPath + @"\users.dbf", ResultType.NoType));
                Logger.Info<PriteRix>(myLog.AddValue("error_code", "").AddValue("error_message", "").AddValue("return_code", "1"));

                return 1;
            }
            else
            {
                // When users.dbf is missing at the configured path, the ini folder is checked as
                // well so the two causes can be told apart.
                if (!pathIniFile.Equals(Global.WinbooksIni.UserDbfPath))
                {
                    if (File.Exists(pathIniFile + @"\users.dbf"))
                    {
                        this._Result.Add(new PriteRixResult("Initialize failed", false, "0012", String.Format("No Users.dbf file found on {0} but local Users.dbf file found", this.Global.WinbooksIni.UserDbfPath), ResultType.NoType));

                        myLog.AddValue("message", String.Format("Error while initializing, no Users.dbf file found on {0} but local Users.dbf file found", this.Global.WinbooksIni.UserDbfPath));
                        Logger.Error<PriteRix>(myLog.AddValue("error_code", "0012").AddValue("error_message", String.Format("No Users.dbf file found on {0} but local Users.dbf file found", this.Global.WinbooksIni.UserDbfPath)).AddValue("return_code", "2"));

                        // Return code 2: users.dbf exists only beside the ini file, not at the
                        // configured path.
                        return 2;
                    }
                    else
                    {
                        this._Result.Add(new PriteRixResult("Initialize failed", false, "0013", String.Format("No Users.dbf file found (neither on {0} neither locally)", this.Global.WinbooksIni.UserDbfPath), ResultType.NoType));

                        myLog.AddValue("message", String.Format("Error while initializing, no Users.dbf file found (neither on {0} neither locally)", this.Global.WinbooksIni.UserDbfPath));
                        Logger.Error<PriteRix>(myLog.AddValue("error_code", "0013").AddValue("error_message", String.Format("No Users.dbf file found (neither on {0} neither locally)", this.Global.WinbooksIni.UserDbfPath)).AddValue("return_code", "0"));

                        // Return code 0 means failure here even though the summary says a value
                        // above 0 is success; 2 and 4 above are also failures.
                        return 0;
                    }
                }
                else
                {
                    this._Result.Add(new PriteRixResult("Initialize failed", false, "0014", "No Users.dbf file found", ResultType.NoType));

                    myLog.AddValue("message", "Error while initializing, no users.dbf file found");
                    Logger.Error<PriteRix>(myLog.AddValue("error_code", "0014").AddValue("error_message", "No users.dbf file found").AddValue("return_code", "-1"));

                    return -1;
                }
            }
        }

        /// <summary>
        ///  Initialize the file folders and create temporary files on disk ... has to be called first to all other functions
        ///  use path for ini file in Global
        /// </summary>
        /// <returns></returns>
        public int Init()
        {
            // add to prevent residual error
            this.Tools.ConnectToken = null;

            return Init(Tools.GetWinbooksPath(), null, null);
        }

        /// <summary>
        /// Check if users.dbf available to update path
        /// </summary>
        /// <param name="path">Path where the users.dbf is</param>
        /// <param name="serial">The winbooks serial number</param>
        /// <returns>True if ok or false if not able to update</returns>
        public Boolean IsUSersDBFAvailable(String path, String serial)
        {
            Boolean result;

            // Works on its own DbClass and Tools, so the shared Global.DB and Tools are left
            // untouched.
            DbClass myDB = new DbClass();
            myDB.Tools = new Tools();
            myDB.Tools.UseIniFile = false;

            myDB.Initialize();

            result = myDB.TryToReadUserFiles(path, serial);

            myDB = null;

            return result;
        }

        /// <summary>
        /// Open the folder
        /// </summary>
        /// <param name="socName">Name of the folder to open</param>
        /// <returns>1: if OK, >0 : if nok</returns>
        public int OpenDossier(string socName)
        {
            string tempPathFolder;
            SocParam mySoc;
            bool linkedVersion;
            string socModules, socInstallCode, socSerial, socCheckSum;
            bool businessVersion;
            string controlCode, lineCode;

            Log myLog = new Log();
            myLog.InitLog("Try to open folder", MethodBase.GetCurrentMethod().Name, socName);

            mySoc = new SocParam();
            mySoc.Tools = this.Tools;
            mySoc.Global = this.Global;

            // Set to false before any check, so any failure exit leaves the folder marked as not
            // opened.
            DossierOpenedWithIni = false;
            if (InitDoneWithIni == false)
            {
                DossierOpenedWithIni = false;
                
                this._Result.Add(new PriteRixResult("OpenDossier failed", false, "0020", "Initialize not done"));
                myLog.AddValue("message", "Error while opening folder, initialize not done");
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "0020").AddValue("error_message", "Initialize not done").AddValue("return_code", "-4"));

                return -4;
            }

            // Looks up the folder path in users.dbf: the first row with NAME "SYSTEM" and a
            // matching CODESOC gives the PATH.
            if (Global.DB.OpenUserFile(false))
            {
                Global.DB.ActivateAlias("USERS");
                Global.DB.MoveTop();

                // rare erreur lors de la recopie lors de l'exécution ... révérifier le chemin sur disque et le renvoyer ... 
                tempPathFolder = "";
                // The folder name is trimmed and upper-cased before the comparison, so lookup
                // ignores case and surrounding spaces.
                socName = socName.Trim().ToUpper();
                while (Global.DB.SelectionEof() == false)
                {

                    if (Global.DB.GetStringValue("USERS->NAME").Trim().ToUpper() == "SYSTEM")
                    {
                        if (Global.DB.GetStringValue("USERS->CODESOC").Trim().ToUpper() == socName)
                        {
                            tempPathFolder = Global.DB.GetStringValue("USERS->PATH").Trim();
                            break;
                        }
                    }
                    Global.DB.MoveNext();
                }

                // An empty path means no SYSTEM row matched this folder.
                if (tempPathFolder.Trim() != "")
                {
                    // This is Ok!
                    mySoc.PathName = tempPathFolder.Trim();
                    mySoc.SocShortName = socName.Trim();
                    // Global.SocParam is replaced before the licence check, so it already points
                    // at the new folder even when CheckSoc fails.
                    Global.SocParam = mySoc;

                    // Check Soc Subscript (and KeyEnv for BusinessVersion)
                    // Attention pour les licences Business Wallet ou Studio : c'est le serial Fiduciaire qui compte ... 
                    // Et comme il s'agit de Business Edition, c'est le checksum dans le socparam qui est pris en compte
                    // et le KeyEnv qui peut être à ""

                    if (Global.SerialClass.Prog_Serial.Substring(0, 1) == "1")
                    {
                        linkedVersion = true;
                        socModules = Global.SerialClass.Fiduc_Modules;
                        socInstallCode = Global.SerialClass.Fiduc_InstallCode;
                        socCheckSum = Global.WinbooksIni.ReadValue("Install", "Checksum");
                        socSerial = Global.SerialClass.Fiduc_Name;
                        businessVersion = false;
                    }
                    else
                    {
                        linkedVersion = false;
                        socModules = Global.SocParam.GetParamValue("SOC_MODULES");
                        socSerial = Global.SocParam.GetParamValue("SOCNAME");
                        socInstallCode = Global.SocParam.GetParamValue("SOC_INSTALLCODE");
                        if (Global.SocParam.GetParamValue("ISBUSINESSVERSION") == "1")
                            businessVersion = true;
                        else
                            businessVersion = false;
                        socCheckSum = Global.SocParam.GetParamValue("SOC_CHECKSUM");
                    }

                    // controlCode and lineCode are passed to CheckSoc as empty strings.
                    controlCode = "";
                    lineCode = "";

                    if (Tools.CheckSoc(socSerial, socModules, socInstallCode, socCheckSum, businessVersion, controlCode, linkedVersion, lineCode, Global.SerialClass.Prog_Serial) == false)
                    {
                        DossierOpenedWithIni = false; // Mise à false en cas d'erreur !!!

                        this._Result.Add(new PriteRixResult("OpenDossier failed", false, "0025", "Error in CheckSoc"));
                        myLog.AddValue("message", "Error while opening folder, error when check the licence (checksoc)");
                        Logger.Error<PriteRix>(myLog.AddValue("error_code", "0025").AddValue("error_message", "Error when check licence (CheckSoc)").AddValue("return_code", "-1"));

                        return -1;
                    }

                    /* Initialize the param import to retrieving date... */
                    this.Import = new Import();
                    this.Import.Global = this.Global;
                    this.Import.Tools = this.Tools;
                    this.Import.DBTools = this.DBTools;
                    this.Import.WbksConnect = this.Connect;

                    // Ouverture du parametrage en mode SHARED 
                    // afin de n'ouvrir en EXCLUSIVE que lorsque que
                    // Import ou Backup est utilisé
                    if (Global.DB.OpenFileParam(tempPathFolder, socName, "SHARED"))
                    {
                        DossierOpenedWithIni = true;

                        this.Global.SocParam.IsDossierLocked = this.Global.DB.IsOpenFileReadOnly("PARAM");
                        if (mySoc.IsAnalytical)
                        {
                            // Initialization of description...
                            mySoc.InitializeAnalDescription();
                        }

                        _Result.Add(new PriteRixResult("OpenDossier done", true, "", socName));
                        Logger.Info<PriteRix>(myLog.AddValue("error_code", "").AddValue("error_message", "").AddValue("return_code", "1"));

                        return 1;
                    }
                    else
                    {
                        DossierOpenedWithIni = false;
                        this._Result.Add(new PriteRixResult("OpenDossier failed", false, "0021", "Can not open Param in shared mode"));

                        myLog.AddValue("message", "Error while opening folder, can not open PARAM in shared mode");
                        Logger.Error<PriteRix>(myLog.AddValue("error_code", "0021").AddValue("error_message", "Can not open Param in shared mode").AddValue("return_code", "-2"));

                        return -2;
                    }
                }
                else
                {
                    DossierOpenedWithIni = false;
                    this._Result.Add(new PriteRixResult("OpenDossier failed", false, "0023", "Can not find the path of the folder"));

                    myLog.AddValue("message", "Error while opening folder, can not find the path of the folder");
                    Logger.Error<PriteRix>(myLog.AddValue("error_code", "0023").AddValue("error_message", "Can not find the path of the folder").AddValue("return_code", "-3"));

                    // Return code -3: no matching SYSTEM row was found. Like -1, -2 and -4, it is
                    // a failure, not the value above 0 that the summary describes.
                    return -3;
                }
            }
            else
            {
                DossierOpenedWithIni = false;
                this._Result.Add(new PriteRixResult("OpenDossier failed", false, "0024", "Can not open users.dbf file"));

                myLog.AddValue("message", "Error while opening folder, can not open users.dbf file");
                Logger.Error<PriteRix>(myLog.AddValue("error_code", "0024").AddValue("error_message", "Can not open users.dbf file").AddValue("return_code", "-4"));

                return -4;
            }
        }
    }
}
