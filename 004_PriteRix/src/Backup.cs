/*
 * Packs one company's data folder into a dated zip archive that carries a descriptive
 * Signature.xml. CreateBackup drives the run. It rebuilds a work folder named after the company
 * short name under backupPath and fills a GUID-named subfolder through MakeZipScanWait,
 * MakeZipScanJnl and ProcessDirectory. It zips that subfolder into an @CIE@ archive and deletes
 * it, has CreateSignatureFile write Signature.xml into the work folder, then zips the work folder
 * into the final file. All names and settings come from Global.SocParam and Tools, and every info
 * and error entry goes through the shared static MyLog. Most failures are logged with a numeric
 * code and end the run with false or an empty string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using Ionic.Zip;
using System.Xml;
using System.Xml.Serialization;
using System.Diagnostics;
using PriteRix.Classes;
using static PriteRix.Classes.Logger;
namespace PriteRix
{
    /// <summary>
    /// Instances need Global, Tools and the static MyLog set before use; apart from those, the
    /// class keeps no state between calls.
    /// </summary>
    public class Backup
    {
        /// <summary>
        /// Shared by every Backup instance and never assigned here, so it must be set before any
        /// method runs, since each method starts by calling InitLog on it. Error entries are built
        /// by chaining AddValue onto this same object.
        /// </summary>
        public static Log MyLog;
        #region variable membres
        private DBTools dbTools;
        /// <summary>
        /// Source of the company context: SocParam gives the short name, the data folder path and
        /// all parameters, and DB is queried for the ACF alias.
        /// </summary>
        private Global global;
        /// <summary>
        /// Only CreateSignatureFile uses it, to read keyed items out of parameter values, but
        /// CreateBackup calls that method, so it must be set before any backup.
        /// </summary>
        private Tools tools;
        #endregion
        #region accesseurs
        public DBTools DBTools
        {
            get { return this.dbTools; }
            set { this.dbTools = value; }
        }
        public Global Global
        {
            get { return this.global; }
            set { this.global = value; ; }
        }
        public Tools Tools
        {
            get { return this.tools; }
            set { this.tools = value; ; }
        }
        #endregion
        #region Backup
        /// <summary>
        /// Runs a backup with every option at its default. No Document branch and no caller-given
        /// scan folders are included, so the archive can hold only the data tables, the fixed
        /// Document\Scan folder and the book-year document folders.
        /// </summary>
        public string CreateBackupView(string backupPath)
        {
            return this.CreateBackup(backupPath);
        }
        /// <summary>
        /// Builds "&lt;backupPath&gt;\&lt;short name&gt;_yyyy_MM_dd.ZIP" and returns its full path,
        /// or an empty string on any failure or empty backupPath. withSubDirectory is logged but
        /// never passed on: the data folder is always copied without subfolders, apart from the
        /// Document branch when withDocument is set. When the company data folder does not exist,
        /// the work folder is removed and an empty string is returned.
        /// </summary>
        public string CreateBackup(string backupPath, bool withSubDirectory = false, bool withDocument = false, string pathProcessed = "", string pathOriginals = "", string pathScans = "", string pathAtInvoice = "")
        {
            // Logging starts before the path check, so Global.SocParam must already be usable even
            // for a call that returns at once.
            Backup.MyLog.InitLog("Create Backup", System.Reflection.MethodInfo.GetCurrentMethod().Name, Global.SocParam.SocShortName, Global.SocParam.ShortLabel(), Global.SocParam.CurrentBookyearNum.ToString());
            Backup.MyLog.AddValue("backupPath", backupPath.ToString()).AddValue("withSubDirectory", withSubDirectory.ToString()).AddValue("withDocument", withDocument.ToString()).AddValue("pathProcessed", pathProcessed.ToString()).AddValue("pathOriginals", pathOriginals.ToString()).AddValue("pathScans", pathScans.ToString()).AddValue("pathAtInvoice", pathAtInvoice.ToString());
            Logger.Info<Backup>(Backup.MyLog);
            // A blank or whitespace path ends the run before any folder is created.
            if (String.IsNullOrWhiteSpace(backupPath))
            {
                return string.Empty;
            }
            // The trailing backslash lets later string joins form separate segments. For example,
            // "D:\Bak" becomes "D:\Bak\", and with short name DEMO the work folder is
            // "D:\Bak\DEMO\".
            if (backupPath[backupPath.Length - 1] != '\\')
            {
                backupPath = backupPath + "\\";
            }
            // The builder starts as the short name, and that text becomes the work folder name
            // before the suffix is appended. The work folder and the archive therefore share the
            // same prefix.
            StringBuilder backupName = new StringBuilder(this.Global.SocParam.SocShortName);
            string backupInfoPath = backupPath + backupName.ToString() + "\\";
            // Append returns the same builder, so backupName now reads "DEMO_yyyy_MM_dd.ZIP" with
            // today's date. A second run on the same day produces the same name.
            backupName = backupName.Append("_").Append(String.Format("{0:yyyy_MM_dd}", DateTime.Now)).Append(".ZIP");
            //Supprimer le dossier temporaire
            if (Directory.Exists(backupInfoPath))
            {
                // Directory.Delete fails on read-only files, so attributes are reset first. A work
                // folder left by an earlier run is wiped so its files cannot slip into this
                // archive.
                if (!this.SetAttributesNormal(new DirectoryInfo(backupInfoPath)))
                {
                    return String.Empty;
                }
                try
                {
                    Directory.Delete(backupInfoPath, true);
                }

                catch (Exception e)
                {
                    Logger.Error<Backup>(Backup.MyLog.AddValue("error_code", "1006").AddValue("error_message", String.Format("Delete directory {0}", backupInfoPath)));
                    return String.Empty;
                }
            }
            //Créer le dossier avec le code
            try
            {
                // A fresh, empty work folder. The final archive is made from whatever sits here at
                // the end.
                Directory.CreateDirectory(backupInfoPath);
            }
            catch (Exception e)
            {
                Logger.Error<Backup>(Backup.MyLog.AddValue("error_code", "1004").AddValue("error_message", String.Format("Create directory {0}", backupInfoPath)));
                return String.Empty;
            }
            //les fichiers à sauvegarder seront mis dans le sous-dossier avec un nom aléatoire afin d'éviter tout problème avec une 
            //division ingénieuse (exemple 'Dossier/' ==> 'Dossier/' + 'Dossier/')
            string backupPathWithGuid = backupInfoPath + Guid.NewGuid().ToString() + "\\";
            try
            {
                // Files staged here go into the @CIE@ archive, and then the folder is deleted so
                // it does not appear in the final archive.
                Directory.CreateDirectory(backupPathWithGuid);
            }
            catch (Exception e)
            {
                Logger.Error<Backup>(Backup.MyLog.AddValue("error_code", "1004").AddValue("error_message", String.Format("Create directory {0}", backupPathWithGuid)));
                return String.Empty;
            }
            //Créer le zip
            if (Directory.Exists(this.Global.SocParam.PathName + "\\"))
            {
                // Both scan helpers run first and only report whether they produced a zip. A false
                // result, from nothing to copy or a failed step, does not stop the backup; it only
                // sets the ScanWait and ScanDbk flags in Signature.xml. Their zips are saved in
                // the GUID folder, so they end up inside the @CIE@ archive.
                bool scanWait = this.MakeZipScanWait(backupPathWithGuid, pathProcessed, pathOriginals, pathScans, pathAtInvoice);
                bool scanJnl = this.MakeZipScanJnl(backupPathWithGuid);
                // This top-level call has subfolders off. Only the .DBF and .FPT files directly in
                // the data folder are copied, plus the Document branch when withDocument is true.
                if (!ProcessDirectory(this.Global.SocParam.PathName + "\\", backupPathWithGuid, false, withDocument))
                {
                    //Retourne une erreur
                    return String.Empty;
                }
                try
                {
                    using (ZipFile zip = new ZipFile())
                    {
                        // The staged content is the data tables, the @SCANWAIT@ and @SCANDBK@
                        // zips, and any Document copy. The helpers' DocumentTmp folders are
                        // already gone at this point.
                        zip.AddDirectory(backupPathWithGuid);
                        // The archive comment is a comma-separated list of key=value items. It
                        // holds a subject made of the short name and a dd.MM.yyyy hh:mm:ss stamp,
                        // then the company name. The StringBuilder is turned into text by the +
                        // concatenation.
                        zip.Comment = "@WINBOOKS@," + "TXTSUBJECT=" + new StringBuilder(this.Global.SocParam.SocShortName).Append(" ").Append(String.Format("{0:dd.MM.yyyy hh:mm:ss}", DateTime.Now)).Append(" ") + ",SOCIETY=" + this.Global.SocParam.Name + ",";
                        // Saved in the work folder rather than the GUID folder, so deleting the
                        // GUID folder next keeps this archive.
                        zip.Save(backupInfoPath + "\\@CIE@" + this.Global.SocParam.SocShortName + ".zip");
                        zip.Dispose();
                    }
                }
                catch (Exception e)
                {
                    Logger.Error<Backup>(Backup.MyLog.AddValue("error_code", "1003").AddValue("error_message", String.Format("Create zip file {0}", backupInfoPath + "\\@CIE@" + this.Global.SocParam.SocShortName + ".zip")));
                    return String.Empty;
                }
                //Supprimer le dossier temporaire
                if (!this.SetAttributesNormal(new DirectoryInfo(backupPathWithGuid)))
                {
                    return String.Empty;
                }
                try
                {
                    Directory.Delete(backupPathWithGuid, true);
                }

                catch (Exception e)
                {
                    Logger.Error<Backup>(Backup.MyLog.AddValue("error_code", "1006").AddValue("error_message", String.Format("Delete directory {0}", backupPathWithGuid)));
                    return String.Empty;
                }
                //Création du fichier XML signature
                if (!this.CreateSignatureFile(backupPath, backupName.ToString(), string.Empty, DateTime.Now.ToString(), this.Global.SocParam.SocShortName, this.Global.SocParam.Name, string.Empty, string.Empty, string.Empty, string.Empty, scanJnl, scanWait))
                {
                    // Because backupCode is the short name, Signature.xml is written into the work
                    // folder next to the @CIE@ archive. On failure the work folder is left on
                    // disk.
                    return String.Empty;
                }
                //on supprime le fichier si celui-ci existe
                try
                {
                    // Same-day runs share a file name, so an archive already made that day is
                    // removed before the new one is saved.
                    if (File.Exists(backupPath + backupName))
                    {
                        File.Delete(backupPath + backupName);
                    }
                }
                catch (Exception e)
                {
                    Logger.Error<Backup>(Backup.MyLog.AddValue("error_code", "1002").AddValue("error_message", String.Format("Delete file {0}", backupPath + backupName)));
                    return String.Empty;
                }
                //Créer le zip de la backup
                try
                {
                    using (ZipFile zip = new ZipFile())
                    {
                        // The work folder now holds only the @CIE@ archive and Signature.xml, and
                        // these become the final archive's contents.
                        zip.AddDirectory(backupInfoPath);
                        zip.Comment = "@WINBOOKS@," + "TXTSUBJECT=" + new StringBuilder(this.Global.SocParam.SocShortName).Append(" ").Append(String.Format("{0:dd.MM.yyyy hh:mm:ss}", DateTime.Now)).Append(" ") + ",SOCIETY=" + this.Global.SocParam.Name + ",";
                        zip.Save(backupPath + backupName);
                        zip.Dispose();
                    }
                }
                catch (Exception e)
                {
                    Logger.Error<Backup>(Backup.MyLog.AddValue("error_code", "1003").AddValue("error_message", String.Format("Create zip file {0}", backupPath + backupName)));
                    return String.Empty;
                }
                try
                {
                    // After this delete, only the final zip of this run remains in backupPath.
                    Directory.Delete(backupInfoPath, true);

                }

                catch (Exception e)
                {
                    Logger.Error<Backup>(Backup.MyLog.AddValue("error_code", "1006").AddValue("error_message", String.Format("Delete directory {0}", backupInfoPath)));
                    return String.Empty;
                }
            }
            else
            {
                // When the company data folder is missing, the new work folder and its empty GUID
                // subfolder are removed. This delete sits outside any try, so a failure here
                // throws to the caller.
                Directory.Delete(backupInfoPath, true);
                return String.Empty;
            }
            // The success result is the full archive path, for example
            // "D:\Bak\DEMO_yyyy_MM_dd.ZIP".
            return backupPath + backupName.ToString();
        }
        private bool MakeZipScanJnl(string backupPath)
        {
            bool scan = false;
            int year;
            string year_1 = string.Empty;
            if (this.Global.SocParam.IsDossierArchive())
            {
                // BOOKYEARCOUNT is stored as text, and Convert.ToInt16 throws FormatException on
                // non-numeric text, which nothing here catches. For an archived company with
                // BOOKYEARCOUNT "5", year is 4.
                year = Convert.ToInt16(this.Global.SocParam.GetParamValue("BOOKYEARCOUNT")) - 1;
            }
            else
            {
                year = Convert.ToInt16(this.Global.SocParam.GetParamValue("BOOKYEARCOUNT"));
            }
            // The trimmed label of that year, for example BOOKYEAR4.SHORTLABEL, names the
            // subfolder looked up under Document.
            string year_encoded = this.Global.SocParam.GetParamValue("BOOKYEAR" + year.ToString() + ".SHORTLABEL").Trim();
            //Création du dossier
            //on déplace dans un sous dossier Document (pour être plus clair)
            try
            {
                // Created even when there is nothing to copy, and removed at the end of the
                // method.
                Directory.CreateDirectory(backupPath + "\\DocumentTmp");
            }
            catch (Exception e)
            {
                Logger.Error<Backup>(Backup.MyLog.AddValue("error_code", "1004").AddValue("error_message", String.Format("Create directory {0}", backupPath + "\\DocumentTmp")));
                return false;
            }
            if (Directory.Exists(this.Global.SocParam.PathName + "\\" + "Document\\" + year_encoded))
            {
                try
                {
                    Directory.CreateDirectory(backupPath + "\\DocumentTmp\\" + year_encoded);
                }
                catch (Exception e)
                {
                    Logger.Error<Backup>(Backup.MyLog.AddValue("error_code", "1004").AddValue("error_message", String.Format("Create directory {0}", backupPath + "\\DocumentTmp\\" + year_encoded)));
                    return false;
                }
                //on copie Scannerizza
                this.DirectoryCopy(this.Global.SocParam.PathName + "\\" + "Document\\" + year_encoded, backupPath + "\\DocumentTmp\\" + year_encoded, true);
                scan = true;
            }
            if (this.Global.SocParam.IsDossierArchive())
            {
                // This guard keeps the lookup at BOOKYEAR1 or above. With year 4, the second
                // folder is the one labelled by BOOKYEAR3.
                if (year > 1)
                {
                    int y__1 = year - 1;
                    year_1 = this.Global.SocParam.GetParamValue("BOOKYEAR" + y__1.ToString() + ".SHORTLABEL").Trim();
                    if (Directory.Exists(this.Global.SocParam.PathName + "\\" + "Document\\" + year_1))
                    {
                        try
                        {
                            Directory.CreateDirectory(backupPath + "\\DocumentTmp\\" + year_1);
                        }
                        catch (Exception e)
                        {
                            Logger.Error<Backup>(Backup.MyLog.AddValue("error_code", "1004").AddValue("error_message", String.Format("Create directory {0}", backupPath + "\\DocumentTmp\\" + year_1)));
                            return false;
                        }
                        //on copie Scannerizza
                        this.DirectoryCopy(this.Global.SocParam.PathName + "\\" + "Document\\" + year_1, backupPath + "\\DocumentTmp\\" + year_1, true);
                        scan = true;
                    }
                }
            }
            // No zip is written when no year folder existed.
            if (scan)
            {
                try
                {
                    using (ZipFile zip = new ZipFile())
                    {
                        zip.AddDirectory(backupPath + "\\DocumentTmp\\");
                        // Saved next to DocumentTmp rather than inside it, so deleting the staging
                        // folder below keeps the zip.
                        zip.Save(backupPath + "\\@SCANDBK@" + this.Global.SocParam.SocShortName + ".zip");
                        zip.Dispose();
                    }
                }
                catch (Exception e)
                {
                    Logger.Error<Backup>(Backup.MyLog.AddValue("error_code", "1003").AddValue("error_message", String.Format("Create zip file {0}", backupPath + "\\@SCANDBK@" + this.Global.SocParam.SocShortName + ".zip")));
                    return false;
                }
            }
            //Supprimer le dossier temporaire
            if (Directory.Exists(backupPath + "\\DocumentTmp\\"))
            {
                // Clears read-only flags on the copied files so the recursive delete can remove
                // them.
                if (!this.SetAttributesNormal(new DirectoryInfo(backupPath + "\\DocumentTmp\\")))
                {
                    return false;
                }
                try
                {
                    Directory.Delete(backupPath + "\\DocumentTmp\\", true);
                }

                catch (Exception e)
                {
                    Logger.Error<Backup>(Backup.MyLog.AddValue("error_code", "1006").AddValue("error_message", String.Format("Delete directory {0}", backupPath + "\\DocumentTmp\\")));
                    return false;
                }
            }
            // Reaching this line means either the zip was saved or there was nothing to zip.
            return scan;
        }
        private bool MakeZipScanWait(string backupPath, string pathProcessed, string pathOriginals, string pathScans, string pathAtInvoice)
        {
            bool scanWait = false;
            string pathScanWait = this.Global.SocParam.PathName + "\\" + "Document\\" + "Scan";
            // MakeZipScanJnl uses the same staging folder name. Each helper deletes the folder
            // before a normal return, so neither sees the other's copies.
            if (!Directory.Exists(backupPath + "\\DocumentTmp\\"))
            {
                try
                {
                    Directory.CreateDirectory(backupPath + "\\DocumentTmp\\");
                }
                catch (Exception e)
                {
                    Logger.Error<Backup>(Backup.MyLog.AddValue("error_code", "1004").AddValue("error_message", String.Format("Create directory {0}", backupPath + "\\DocumentTmp\\")));
                    return false;
                }
            }
            // Directory.Exists returns false for an empty path, so the empty defaults passed from
            // CreateBackupView simply skip these folders.
            if (Directory.Exists(pathProcessed))
            {
                try
                {
                    Directory.CreateDirectory(backupPath + "\\DocumentTmp\\Processed\\");
                }
                catch (Exception e)
                {
                    Logger.Error<Backup>(Backup.MyLog.AddValue("error_code", "1004").AddValue("error_message", String.Format("Create directory {0}", backupPath + "\\DocumentTmp\\Processed\\")));
                    return false;
                }
                //on copie Processed
                this.DirectoryCopy(pathProcessed, backupPath + "\\DocumentTmp\\Processed\\", true);
                scanWait = true;
            }
            // This folder is looked for inside the company data folder whatever arguments were
            // given.
            if (Directory.Exists(pathScanWait))
            {
                try
                {
                    Directory.CreateDirectory(backupPath + "\\DocumentTmp\\Scan\\");
                }
                catch (Exception e)
                {
                    Logger.Error<Backup>(Backup.MyLog.AddValue("error_code", "1004").AddValue("error_message", String.Format("Create directory {0}", backupPath + "\\DocumentTmp\\Scan\\")));
                    return false;
                }
                //on copie Scan
                this.DirectoryCopy(pathScanWait, backupPath + "\\DocumentTmp\\Scan", true);
                scanWait = true;
            }
            if (Directory.Exists(pathScans))
            {
                try
                {
                    Directory.CreateDirectory(backupPath + "\\DocumentTmp\\Scans\\");
                }
                catch (Exception e)
                {
                    Logger.Error<Backup>(Backup.MyLog.AddValue("error_code", "1004").AddValue("error_message", String.Format("Create directory {0}", backupPath + "\\DocumentTmp\\Scans\\")));
                    return false;
                }
                //on copie Scans
                this.DirectoryCopy(pathScans, backupPath + "\\DocumentTmp\\Scans", true);
                scanWait = true;
            }
            if (Directory.Exists(pathAtInvoice))
            {
                try
                {
                    Directory.CreateDirectory(backupPath + "\\DocumentTmp\\@Invoices\\");
                }
                catch (Exception e)
                {
                    Logger.Error<Backup>(Backup.MyLog.AddValue("error_code", "1004").AddValue("error_message", String.Format("Create directory {0}", backupPath + "\\DocumentTmp\\@Invoices\\")));
                    return false;
                }
                //on copie @Invoices
                this.DirectoryCopy(pathAtInvoice, backupPath + "\\DocumentTmp\\@Invoices", true);
                scanWait = true;
            } if (Directory.Exists(pathOriginals))
            {
                try
                {
                    Directory.CreateDirectory(backupPath + "\\DocumentTmp\\Originals\\");
                }
                catch (Exception e)
                {
                    Logger.Error<Backup>(Backup.MyLog.AddValue("error_code", "1004").AddValue("error_message", String.Format("Create directory {0}", backupPath + "\\DocumentTmp\\Originals\\")));
                    return false;
                }
                //on copie Originals
                this.DirectoryCopy(pathOriginals, backupPath + "\\DocumentTmp\\Originals", true);
                scanWait = true;
            }
            // One existing folder is enough to build the zip. For example, if only pathScans
            // exists, the zip holds just Scans.
            if (scanWait)
            {
                try
                {
                    using (ZipFile zip = new ZipFile())
                    {
                        zip.AddDirectory(backupPath + "\\DocumentTmp\\");
                        // Like the @SCANDBK@ zip, it is saved in backupPath so it survives the
                        // removal of DocumentTmp and is picked up by the @CIE@ archive.
                        zip.Save(backupPath + "\\@SCANWAIT@" + this.Global.SocParam.SocShortName + ".zip");
                        zip.Dispose();
                    }
                }
                catch (Exception e)
                {
                    Logger.Error<Backup>(Backup.MyLog.AddValue("error_code", "1003").AddValue("error_message", String.Format("Create zip file {0}", backupPath + "\\@SCANWAIT@" + this.Global.SocParam.SocShortName + ".zip")));                    
                    return false;
                }
            }
            //Supprimer le dossier temporaire
            if (Directory.Exists(backupPath + "\\DocumentTmp\\"))
            {
                if (!this.SetAttributesNormal(new DirectoryInfo(backupPath + "\\DocumentTmp\\")))
                {
                    return false;
                }
                try
                {
                    Directory.Delete(backupPath + "\\DocumentTmp\\", true);
                }

                catch (Exception e)
                {
                    Logger.Error<Backup>(Backup.MyLog.AddValue("error_code", "1006").AddValue("error_message", String.Format("Delete directory {0}", backupPath + "\\DocumentTmp\\")));
                    return false;
                }
            }
            // A false return does not remove copies or zips already made.
            return scanWait;
        }
        /// <summary>
        /// Recursively copies a folder tree. It throws DirectoryNotFoundException when the source
        /// is missing and lets copy errors propagate. The callers here check Directory.Exists
        /// before calling it.
        /// </summary>
        private void DirectoryCopy(string sourceDirName, string destDirName, bool copySubDirs)
        {
            // Get the subdirectories for the specified directory.
            DirectoryInfo dir = new DirectoryInfo(sourceDirName);
            if (!dir.Exists)
            {
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: " + sourceDirName);
            }
            // The subfolder list is read before any copying, so folders created in the destination
            // are not walked.
            DirectoryInfo[] dirs = dir.GetDirectories();
            // If the destination directory doesn't exist, create it. 
            if (!Directory.Exists(destDirName))
            {
                Directory.CreateDirectory(destDirName);
            }
            // Get the files in the directory and copy them to the new location.
            FileInfo[] files = dir.GetFiles();
            foreach (FileInfo file in files)
            {
                string temppath = Path.Combine(destDirName, file.Name);
                // With overwrite set to false, an existing file of the same name makes CopyTo
                // throw IOException.
                file.CopyTo(temppath, false);
            }
            // If copying subdirectories, copy them and their contents to new location. 
            if (copySubDirs)
            {
                foreach (DirectoryInfo subdir in dirs)
                {
                    string temppath = Path.Combine(destDirName, subdir.Name);
                    // Each subfolder is mirrored under the destination with the same name.
                    // Recursion ends at folders that have no subfolders.
                    DirectoryCopy(subdir.FullName, temppath, copySubDirs);
                }
            }
        }
        /// <summary>
        /// Clears file attributes under dir, depth first, so a later recursive Directory.Delete is
        /// not blocked by read-only files. The results of the recursive calls are not used. Only
        /// the files directly in dir decide the return value, and the first of them that cannot be
        /// changed gives false.
        /// </summary>
        private bool SetAttributesNormal(DirectoryInfo dir)
        {
            // Every call, recursive ones included, re-initialises the shared log and writes an
            // info entry, so a deep tree produces one entry per folder.
            Backup.MyLog.InitLog("Create Backup", System.Reflection.MethodInfo.GetCurrentMethod().Name, Global.SocParam.SocShortName, Global.SocParam.ShortLabel(), Global.SocParam.CurrentBookyearNum.ToString());
            Backup.MyLog.AddValue("dir", dir.Name);
            Logger.Info<Backup>(Backup.MyLog);
            foreach (DirectoryInfo subDir in dir.GetDirectories())
            {
                SetAttributesNormal(subDir);
            }
            foreach (FileInfo file in dir.GetFiles())
            {
                try
                {
                    // Normal replaces all attribute flags, including ReadOnly and Hidden.
                    file.Attributes = FileAttributes.Normal;
                }
                catch (Exception e)
                {
                    Logger.Error<Backup>(Backup.MyLog.AddValue("error_code", "1005").AddValue("error_message", String.Format("Update FileAttributes of {0}", file.Name)));
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Copies qualifying files from sourceDirectory into targetDirectory. targetDirectory must
        /// end with a backslash because target names are built by concatenation. Subfolders are
        /// walked with the same flags when withSubDirectories is set. Otherwise, with withDocument,
        /// only a subfolder named Document is walked, and everything below it is taken. Returns
        /// false after logging the first failed copy or folder creation.
        /// </summary>
        public bool ProcessDirectory(string sourceDirectory, string targetDirectory, bool withSubDirectories = false, bool withDocument = false)
        {
            Backup.MyLog.InitLog("Create Backup", System.Reflection.MethodInfo.GetCurrentMethod().Name, Global.SocParam.SocShortName, Global.SocParam.ShortLabel(), Global.SocParam.CurrentBookyearNum.ToString());
            Backup.MyLog.AddValue("sourceDirectory", sourceDirectory).AddValue("targetDirectory", targetDirectory).AddValue("withSubDirectories", withSubDirectories.ToString()).AddValue("withDocument", withDocument.ToString());
            Logger.Info<Backup>(Backup.MyLog);
            // Process the list of files found in the directory.
            string[] fileEntries = Directory.GetFiles(sourceDirectory);
            foreach (string fileName in fileEntries)
            {
                //le dossier $TMP$ ne doit pas être sauvegardé
                if (!fileName.ToUpper().Contains("USERS\\$TMP$"))
                {
                    try
                    {
                        // The extension test ignores case. For example, "Acc.dbf" is copied, while
                        // "UsersLog.DBF" and "Notes.txt" are not unless the Document rule below
                        // applies.
                        if ((Path.GetExtension(fileName).ToUpper() == ".FPT" || Path.GetExtension(fileName).ToUpper() == ".DBF") && Path.GetFileName(fileName).ToUpper()!="USERSLOG.DBF")
                        {
                            // File.Copy does not overwrite, so a file already in the target
                            // throws. That exception is logged with code 1003 and ends the walk.
                            System.IO.File.Copy(fileName, targetDirectory + Path.GetFileName(fileName));
                        }
                        // Compared in the backslash form: Mono gives "/" separators (and "DEMO\/Document").
                        else if (withDocument && sourceDirectory.Replace('/', '\\').Replace("\\\\", "\\").ToUpper().Contains(this.Global.SocParam.SocShortName.ToUpper() + "\\DOCUMENT\\"))
                        {
                            // The match needs a backslash after DOCUMENT. For example,
                            // "C:\Data\DEMO\Document\2023" uppercases to a path containing
                            // "DEMO\DOCUMENT\", so files there are copied whatever their
                            // extension.
                            System.IO.File.Copy(fileName, targetDirectory + Path.GetFileName(fileName));
                        }
                    }
                    catch (Exception e)
                    {
                        Logger.Error<Backup>(Backup.MyLog.AddValue("error_code", "1003").AddValue("error_message", String.Format("Copy file {0} to {1}", fileName, targetDirectory + Path.GetFileName(fileName))));
                        return false;
                    }
                }
            }
            // The bool | evaluates both plain flags and acts like ||. When both flags are false,
            // subfolders are not read at all.
            if (withSubDirectories | withDocument)
            {
                //si on souhaite copier les sous-dossiers
                // Recursively process the sub directories.
                string[] subdirectoryEntries = Directory.GetDirectories(sourceDirectory);
                foreach (string subdirectory in subdirectoryEntries)
                {
                    // withSubDirectories takes precedence: every subfolder is recreated and walked
                    // with the same flags.
                    if (withSubDirectories)
                    {
                        try
                        {
                            Directory.CreateDirectory(targetDirectory + Path.GetFileName(subdirectory) + "\\");
                        }
                        catch (Exception e)
                        {
                            Logger.Error<Backup>(Backup.MyLog.AddValue("error_code", "1004").AddValue("error_message", String.Format("Create directory {0}", targetDirectory + Path.GetFileName(subdirectory) + "\\")));
                            return false;
                        }
                        if (!ProcessDirectory(subdirectory, targetDirectory + Path.GetFileName(subdirectory) + "\\", withSubDirectories, withDocument))
                        {
                            return false;
                        }

                    }
                    else if (withDocument && Path.GetFileName(subdirectory).ToUpper() == "DOCUMENT")
                    {
                        // This is the Document branch, the only subfolder taken when subfolders
                        // are otherwise off; the name test ignores case.
                        try
                        {
                            Directory.CreateDirectory(targetDirectory + Path.GetFileName(subdirectory) + "\\");
                        }
                        catch (Exception e)
                        {
                            Logger.Error<Backup>(Backup.MyLog.AddValue("error_code", "1004").AddValue("error_message", String.Format("Create directory {0}", targetDirectory + Path.GetFileName(subdirectory) + "\\")));
                            return false;
                        }
                        // Both flags are true from here on, so the whole tree under Document is
                        // copied, its files qualifying through the Document path test.
                        if (!ProcessDirectory(subdirectory, targetDirectory + Path.GetFileName(subdirectory) + "\\", true, true))
                        {
                            return false;
                        }
                    }
                }
            }
            // Reached only when every file and folder in this subtree was handled.
            return true;
        }
        /// <summary>
        /// Builds a Signature.Backup object from the passed names and from company parameters read
        /// through Global.SocParam and Tools, then serializes it to backupPath + backupCode +
        /// "\Signature.xml". backupDate and backupFolder are only logged: the timestamp comes from
        /// the clock and the folder name from SocParam.Name. Returns false after logging code 1007
        /// when the XML cannot be written.
        /// </summary>
        public bool CreateSignatureFile(string backupPath, string backupName, string backupMD5, string backupDate, string backupCode, string backupFolder, string backupLicence, string backupSubject, string backupNote, string alternativeLang, bool withScanDBK, bool withScanWait)
        {
            Backup.MyLog.InitLog("Create Backup", System.Reflection.MethodInfo.GetCurrentMethod().Name, Global.SocParam.SocShortName, Global.SocParam.ShortLabel(), Global.SocParam.CurrentBookyearNum.ToString());
            Backup.MyLog.AddValue("backupName", backupName).AddValue("backupMD5", backupMD5).AddValue("backupDate", backupDate).AddValue("backupCode", backupCode).AddValue("backupFolder", backupFolder).AddValue("backupLicence", backupLicence).AddValue("backupSubject", backupSubject).AddValue("backupNote", backupNote).AddValue("alternativeLang", alternativeLang).AddValue("withScanDBK", withScanDBK.ToString()).AddValue("withScanWait", withScanWait.ToString());
            Logger.Info<Backup>(Backup.MyLog);
            Signature.Backup backupSignature;
            backupSignature = new Signature.Backup();
            backupSignature.XmlVersion = "1.0.0";
            // DateTime.Now.ToString formats the time with the current culture.
            backupSignature.DateTime = DateTime.Now.ToString();
            backupSignature.DataFile = backupName;
            backupSignature.MD5 = backupMD5;
            backupSignature.Subject = backupSubject;
            backupSignature.Note = backupNote;
            backupSignature.Root = new Signature.Root();
            backupSignature.Root.Code = "";
            backupSignature.Root.Id = Guid.Empty.ToString();
            backupSignature.Root.Licence = new Signature.Licence();
            backupSignature.Root.Licence.Code = backupLicence;
            backupSignature.Root.Licence.Id = Guid.Empty.ToString();
            backupSignature.Root.Folder = new Signature.Folder();
            backupSignature.Root.Folder.Code = backupCode;
            backupSignature.Root.Folder.Id = Guid.Empty.ToString();
            backupSignature.Root.Folder.Name = this.Global.SocParam.Name;
            backupSignature.Root.Information = new Signature.Information();
            backupSignature.Root.Information.ShortName = this.Global.SocParam.SocShortName;
            backupSignature.Root.Information.FullName = this.Global.SocParam.Name;
            backupSignature.Root.Information.VatNumber = (this.Global.SocParam.SocVatNo);
            backupSignature.Root.Information.Address1 = this.Global.SocParam.Address;
            backupSignature.Root.Information.Address2 = this.Global.SocParam.GetParamValue("SocAdr2");
            backupSignature.Root.Information.Zip = this.Global.SocParam.Zip;
            backupSignature.Root.Information.Town = this.Global.SocParam.City;
            backupSignature.Root.Information.Country = this.Global.SocParam.Country;
            // Only TYPESOC "ASBLVZW", in any case, marks the company as non-profit; the same code
            // maps to "NPO" just below.
            backupSignature.Root.Information.IsNpo = this.Global.SocParam.GetParamValue("TYPESOC").ToUpper() == "ASBLVZW" ? "True" : "False";
            // Unknown or empty types fall through to "SOCIETY".
            switch (this.Global.SocParam.GetParamValue("TYPESOC").ToUpper())
            {
                case "ASBLVZW":
                    backupSignature.Root.Information.SocietyType = "NPO";
                    break;
                case "CO":
                    backupSignature.Root.Information.SocietyType = "CONDOMINIUM";
                    break;
                case "SOCAPP":
                    backupSignature.Root.Information.SocietyType = "WITHOUTCAPITAL";
                    break;
                case "SOCCAP":
                    backupSignature.Root.Information.SocietyType = "WITHCAPITAL";
                    break;
                default:
                    backupSignature.Root.Information.SocietyType = "SOCIETY";
                    break;
            }
            // ReturnLanguage maps one- or two-letter codes and turns anything unknown into "fr".
            backupSignature.Root.Information.Language = this.ReturnLanguage(this.Global.SocParam.LangOfCreation);
            // A blank or whitespace LEGISLATION gives "BE".
            backupSignature.Root.Information.Legislation = String.IsNullOrWhiteSpace(this.Global.SocParam.GetParamValue("LEGISLATION")) ? "BE" : this.Global.SocParam.GetParamValue("LEGISLATION");
            backupSignature.Root.Information.Currency = this.Global.SocParam.CompanyCurrency();
            backupSignature.Root.Information.IsArchive = this.Global.SocParam.IsDossierArchive() ? "True" : "False";
            backupSignature.Root.Information.WBCFileRevision = this.Global.SocParam.GetParamValue("FileRevision");
            backupSignature.Root.FolderSettings = new Signature.FolderSettings();
            backupSignature.Root.FolderSettings.AccountingSettings = new Signature.AccountingSettings();
            backupSignature.Root.FolderSettings.AccountingSettings.UseCostAccounting = this.Global.SocParam.IsAnalytical ? "True" : "False";
            backupSignature.Root.FolderSettings.AccountingSettings.UseVat = this.Global.SocParam.IsGestTva() ? "True" : "False";
            backupSignature.Root.FolderSettings.AccountingSettings.UseCurrencies = this.Global.SocParam.IsGestDev() ? "True" : "False";
            string param_value = this.Global.SocParam.GetParamValue("PARAMDISCOUNT");
            // PARAMDISCOUNT holds several keyed items. Each flag is "True" only when its item is
            // "YES" in any case, so missing items read as "False".
            backupSignature.Root.FolderSettings.AccountingSettings.UseDiscounts = this.Tools.GetItemValueInList(param_value, "DISCSUPP").ToUpper() == "YES" ? "True" : "False";
            backupSignature.Root.FolderSettings.AccountingSettings.UseDiscountsInSuppliersForm = this.Tools.GetItemValueInList(param_value, "DISCSUPPCSF").ToUpper() == "YES" ? "True" : "False";
            backupSignature.Root.FolderSettings.AccountingSettings.DiscountPercentage = this.Tools.GetItemValueInList(param_value, "DISCPC");
            backupSignature.Root.FolderSettings.AccountingSettings.ShowAddInvoiceToBeApproved = this.Tools.GetItemValueInList(param_value, "TOAPPROVE").ToUpper() == "YES" ? "True" : "False";
            backupSignature.Root.FolderSettings.AccountingSettings.ManageHiddenReference = this.Tools.GetItemValueInList(param_value, "FIELDSINVISIBLE").ToUpper() == "YES" ? "True" : "False";
            backupSignature.Root.FolderSettings.AccountingSettings.CodeGLAccount = new Signature.CodeGLAccount();
            // Masks is the LENGEN item of ACCOUNTPICTURE, copied as text.
            backupSignature.Root.FolderSettings.AccountingSettings.CodeGLAccount.Masks = this.Tools.GetItemValueInList(this.Global.SocParam.GetParamValue("ACCOUNTPICTURE"), "LENGEN");
            bool ok = false;
            // The field check runs only when the database layer knows the ACF alias; otherwise
            // UseDisallowedExpense stays "False".
            if (this.Global.DB.IsAlias("ACF"))
            {
                ok = this.Global.DB.FieldExist("ACF->TAXCODE");
            }
            backupSignature.Root.FolderSettings.AccountingSettings.UseDisallowedExpense = ok? "True" : "False";
            backupSignature.Root.FolderSettings.AccountingSettings.PurchasesSettings = new Signature.PurchasesSettings();
            //Vat Tab
            backupSignature.Root.FolderSettings.AccountingSettings.PurchasesSettings.UseMultiDeductibiltyRate = this.Global.SocParam.GetParamValue("MULTIDED").ToUpper() == "YES" ? "True" : "False";
            param_value = this.Global.SocParam.GetParamValue("VatParam");
            // PARTDEDRATE in VatParam becomes rate text without separators. A missing item or "0"
            // gives "5000". Otherwise dots and commas are removed, and a result of one or two
            // characters gets "00" appended. For example, "50" gives "5000", "75,00" gives "7500"
            // and "12.5" gives "125".
            if (this.Tools.GetItemValueInList(param_value, "PARTDEDRATE") != "")
            {
                if (this.Tools.GetItemValueInList(param_value, "PARTDEDRATE") == "0")
                {
                    backupSignature.Root.FolderSettings.AccountingSettings.PurchasesSettings.DeductibiltyRate = "5000";
                }
                else
                {
                    backupSignature.Root.FolderSettings.AccountingSettings.PurchasesSettings.DeductibiltyRate = this.Tools.GetItemValueInList(param_value, "PARTDEDRATE").Replace(".", "").Replace(",", "");
                    if (backupSignature.Root.FolderSettings.AccountingSettings.PurchasesSettings.DeductibiltyRate.Length <= 2 && backupSignature.Root.FolderSettings.AccountingSettings.PurchasesSettings.DeductibiltyRate.Length > 0)
                    {
                        backupSignature.Root.FolderSettings.AccountingSettings.PurchasesSettings.DeductibiltyRate = backupSignature.Root.FolderSettings.AccountingSettings.PurchasesSettings.DeductibiltyRate + "00";
                    }
                }
            } else
            {
                backupSignature.Root.FolderSettings.AccountingSettings.PurchasesSettings.DeductibiltyRate = "5000";
            }
            // Only a DEDIMPUT item equal to "BASE", in any case, gives "0"; anything else, empty
            // included, gives "1".
            backupSignature.Root.FolderSettings.AccountingSettings.PurchasesSettings.NonDeductableAccount = this.Tools.GetItemValueInList(param_value, "DEDIMPUT").ToUpper() == "BASE" ? "0" : "1";
            // The purchase VAT defaults come from the VAT parameter of the book year numbered
            // BookyearCount.
            param_value = this.Global.SocParam.GetParamValue("BOOKYEAR" + this.Global.SocParam.BookyearCount.ToString() + ".VAT");
            backupSignature.Root.FolderSettings.AccountingSettings.PurchasesSettings.DefaultNationalVatGuid = this.Tools.GetItemValueInList(param_value, "SUPNAT");
            backupSignature.Root.FolderSettings.AccountingSettings.PurchasesSettings.DefaultIntracomVatGuid = this.Tools.GetItemValueInList(param_value, "SUPCEE");
            backupSignature.Root.FolderSettings.AccountingSettings.PurchasesSettings.DefaultExtracomVatGuid = this.Tools.GetItemValueInList(param_value, "SUPEXP");
            backupSignature.Root.FolderSettings.AccountingSettings.SalesSettings = new Signature.SalesSettings();
            param_value = this.Global.SocParam.GetParamValue("PARAMGET");
            backupSignature.Root.FolderSettings.AccountingSettings.SalesSettings.DefaultPayCodeGuid = this.Tools.GetItemValueInList(param_value, "CUSTDELPAY");
            backupSignature.Root.FolderSettings.AccountingSettings.SalesSettings.DefaultGLAccountGuid = this.Tools.GetItemValueInList(param_value, "SALESACCNT");
            // The same parameter is reloaded because PARAMGET replaced param_value just above.
            param_value = this.Global.SocParam.GetParamValue("BOOKYEAR" + this.Global.SocParam.BookyearCount.ToString() + ".VAT");
            backupSignature.Root.FolderSettings.AccountingSettings.SalesSettings.DefaultNationalVatGuid = this.Tools.GetItemValueInList(param_value, "CUSTNAT");
            backupSignature.Root.FolderSettings.AccountingSettings.SalesSettings.DefaultIntracomVatGuid = this.Tools.GetItemValueInList(param_value, "CUSTCEE");
            backupSignature.Root.FolderSettings.AccountingSettings.SalesSettings.DefaultExtracomVatGuid = this.Tools.GetItemValueInList(param_value, "CUSTEXP");
            // CreateBackup passes an empty string, so on that path the setting comes from
            // ACCOUNTLISTPARAM. A language given by the caller forces UseLanguages to "True".
            if (string.IsNullOrWhiteSpace(alternativeLang))
            {
                param_value = this.Global.SocParam.GetParamValue("ACCOUNTLISTPARAM");
                if (this.Tools.GetItemValueInList(param_value, "ISLIBALT").ToUpper() == "TRUE")
                {
                    backupSignature.Root.FolderSettings.UseLanguages = "True";
                    backupSignature.Root.FolderSettings.AlternativeLanguage = this.ReturnLanguage(this.Tools.GetItemValueInList(param_value, "LOADLIBALT"));
                }
                else
                {
                    backupSignature.Root.FolderSettings.UseLanguages = "False";
                    backupSignature.Root.FolderSettings.AlternativeLanguage = "";
                }
            }
            else
            {
                backupSignature.Root.FolderSettings.UseLanguages = "True";
                backupSignature.Root.FolderSettings.AlternativeLanguage = this.ReturnLanguage(alternativeLang);
            }
            backupSignature.Root.FolderSettings.ReportSettings = new Signature.ReportSettings();
            param_value = this.Global.SocParam.GetParamValue("PRINTPARAMETER");
            // An empty THE_DATE means reports use today's date; a set value goes to SpecificDate
            // instead.
            backupSignature.Root.FolderSettings.ReportSettings.DateToday = this.Tools.GetItemValueInList(param_value, "THE_DATE") == "" ? "True" : "False";
            // THE_DATE is a string, and composite formatting ignores format specifiers for
            // strings, so the value is copied unchanged.
            backupSignature.Root.FolderSettings.ReportSettings.SpecificDate = this.Tools.GetItemValueInList(param_value, "THE_DATE") == "" ? "" : String.Format("{0:mm/DD/yyyy}", this.Tools.GetItemValueInList(param_value, "THE_DATE"));
            backupSignature.Root.FolderSettings.ReportSettings.AskDateBeforePrint = this.Tools.GetItemValueInList(param_value, "ASKBEFORE").ToUpper() == "YES" ? "True" : "False";
            backupSignature.Root.FolderSettings.ReportSettings.PrintShortFolderName = this.Tools.GetItemValueInList(param_value, "PRINTSHORT").ToUpper() == "YES" ? "True" : "False";
            backupSignature.Root.FolderSettings.ReportSettings.SummarizedPrint = this.Tools.GetItemValueInList(param_value, "PRINTRESUME").ToUpper() == "YES" ? "True" : "False";
            backupSignature.Root.FolderSettings.VatSettings = new Signature.VatSettings();
            param_value = this.Global.SocParam.GetParamValue("VATPARAM");
            string param_value2 = this.Global.SocParam.GetParamValue("ADMINPARAM2");
            backupSignature.Root.FolderSettings.VatSettings.CompanyName = this.Tools.GetItemValueInList(param_value, "NAMESOC");
            backupSignature.Root.FolderSettings.VatSettings.CompanyPhone = this.Tools.GetItemValueInList(param_value, "NUMTEL");
            backupSignature.Root.FolderSettings.VatSettings.Email = this.Tools.GetItemValueInList(param_value2, "SOCMAIL");
            // Only an exact "0" gives "False"; an empty PERIODIC item gives "True".
            backupSignature.Root.FolderSettings.VatSettings.PeriodicityQuarterly = this.Tools.GetItemValueInList(param_value, "PERIODIC") == "0" ? "False" : "True";
            backupSignature.Root.FolderSettings.VatSettings.VCSAdmin = this.Tools.GetItemValueInList(param_value, "VSCADMIN");
            // SOCLANG in ADMINPARAM2 takes precedence; when it is blank, the LANGCREATION
            // parameter is used.
            if (string.IsNullOrWhiteSpace(this.Tools.GetItemValueInList(param_value2, "SOCLANG")))
            {
                backupSignature.Root.FolderSettings.VatSettings.DefaultLanguage = this.ReturnLanguage(this.Global.SocParam.GetParamValue("LANGCREATION"));
            }
            else
            {
                backupSignature.Root.FolderSettings.VatSettings.DefaultLanguage = this.ReturnLanguage(this.Tools.GetItemValueInList(param_value2, "SOCLANG"));
            }
            backupSignature.Root.FolderSettings.VatSettings.Representative = new Signature.Representative();
            // The representative block is filled from XMLGROUPVATIDENTIFIER items, with keys
            // passed in the mixed case written here.
            param_value = this.Global.SocParam.GetParamValue("XMLGROUPVATIDENTIFIER");
            backupSignature.Root.FolderSettings.VatSettings.Representative.CompanyName = this.Tools.GetItemValueInList(param_value, "Name");
            backupSignature.Root.FolderSettings.VatSettings.Representative.CompanyPhone = this.Tools.GetItemValueInList(param_value, "Tel");
            backupSignature.Root.FolderSettings.VatSettings.Representative.VatNumber = this.Tools.GetItemValueInList(param_value, "NTVA");
            backupSignature.Root.FolderSettings.VatSettings.Representative.Address1 = this.Tools.GetItemValueInList(param_value, "Adress");
            backupSignature.Root.FolderSettings.VatSettings.Representative.Zip = this.Tools.GetItemValueInList(param_value, "CP");
            backupSignature.Root.FolderSettings.VatSettings.Representative.Town = this.Tools.GetItemValueInList(param_value, "Locality");
            backupSignature.Root.FolderSettings.VatSettings.Representative.Country = this.Tools.GetItemValueInList(param_value, "Country");
            backupSignature.Root.FolderSettings.VatSettings.Representative.Email = this.Tools.GetItemValueInList(param_value, "Email");
            //Reminder
            backupSignature.Root.FolderSettings.ReminderSettings = new Signature.ReminderSettings();
            // The reminder parameters are copied as raw text. Amounts use "@" as the decimal mark,
            // and it is removed below.
            backupSignature.Root.FolderSettings.ReminderSettings.MaxLevel = (this.Global.SocParam.GetParamValue("MaxLevelReminder"));
            backupSignature.Root.FolderSettings.ReminderSettings.MinDue = this.Global.SocParam.GetParamValue("MinSoldReminder");
            backupSignature.Root.FolderSettings.ReminderSettings.UseDaysBetween = this.Global.SocParam.GetParamValue("DelayBetweenReminder") == "0" ? "False" : "True";
            backupSignature.Root.FolderSettings.ReminderSettings.DaysBetween = this.Global.SocParam.GetParamValue("DelayBetweenReminder");
            backupSignature.Root.FolderSettings.ReminderSettings.Historic = this.Global.SocParam.GetParamValue("ReminderHist").ToUpper() == "TRUE" ? "True" : "False";
            backupSignature.Root.FolderSettings.ReminderSettings.UseInterest = this.Global.SocParam.GetParamValue("WithParamInterest").ToUpper() == "TRUE" ? "True" : "False";
            backupSignature.Root.FolderSettings.ReminderSettings.InterestLevel = this.Global.SocParam.GetParamValue("LevelReminderInterest");
            // Removing "@" turns "12@50" into "1250".
            backupSignature.Root.FolderSettings.ReminderSettings.InterestRate = this.Global.SocParam.GetParamValue("ReminderTaeg").Replace("@", "");
            backupSignature.Root.FolderSettings.ReminderSettings.IsInterestInDay = this.Global.SocParam.GetParamValue("ReminderInterestCalcPeriod") == "0" ? "True" : "False";
            // "0@00" and "99999@00" stand for no minimum and no maximum. Any other stored value,
            // empty included, turns the matching Use flag on.
            backupSignature.Root.FolderSettings.ReminderSettings.UseInterestMin = this.Global.SocParam.GetParamValue("ReminderInterestMin") == "0@00" ? "False" : "True";
            backupSignature.Root.FolderSettings.ReminderSettings.InterestMin = this.Global.SocParam.GetParamValue("ReminderInterestMin").Replace("@", "");
            backupSignature.Root.FolderSettings.ReminderSettings.UseInterestMax = this.Global.SocParam.GetParamValue("ReminderInterestMax") == "99999@00" ? "False" : "True";
            backupSignature.Root.FolderSettings.ReminderSettings.InterestMax = this.Global.SocParam.GetParamValue("ReminderInterestMax").Replace("@", "");
            backupSignature.Root.FolderSettings.ReminderSettings.UseCost = this.Global.SocParam.GetParamValue("WithExpense").ToUpper() == "TRUE" ? "True" : "False";
            backupSignature.Root.FolderSettings.ReminderSettings.CostLevel = this.Global.SocParam.GetParamValue("LevelReminderExpense");
            backupSignature.Root.FolderSettings.ReminderSettings.UseCostFixed = this.Global.SocParam.GetParamValue("WithFixedAmount") == "0@00" ? "False" : "True";
            backupSignature.Root.FolderSettings.ReminderSettings.CostFixed = this.Global.SocParam.GetParamValue("ReminderFixedAmount").Replace("@", "");
            // ReminderExpenseType "0" means costs are charged per invoice.
            backupSignature.Root.FolderSettings.ReminderSettings.IsCostByInvoice = this.Global.SocParam.GetParamValue("ReminderExpenseType") == "0" ? "True" : "False";
            backupSignature.Root.FolderSettings.ReminderSettings.CostVariableRate = this.Global.SocParam.GetParamValue("ReminderExpenseTaeg").Replace("@", "");
            backupSignature.Root.FolderSettings.ReminderSettings.UseCostMin = this.Global.SocParam.GetParamValue("ReminderExpenseMin") == "0@00" ? "False" : "True";
            backupSignature.Root.FolderSettings.ReminderSettings.CostMin = this.Global.SocParam.GetParamValue("ReminderExpenseMin").Replace("@", "");
            backupSignature.Root.FolderSettings.ReminderSettings.UseCostMax = this.Global.SocParam.GetParamValue("ReminderExpenseMax") == "99999@00" ? "False" : "True";
            backupSignature.Root.FolderSettings.ReminderSettings.CostMax = this.Global.SocParam.GetParamValue("ReminderExpenseMax").Replace("@", "");
            // There is no ToUpper here, so only an exact "TRUE" item turns BlankCopy on.
            backupSignature.Root.FolderSettings.ReminderSettings.BlankCopy = this.Tools.GetItemValueInList(this.Global.SocParam.GetParamValue("CopyMail"), "COPY") == "TRUE" ? "True" : "False";
            backupSignature.Root.FolderSettings.ReminderSettings.MessageMail = new Signature.MessageMail();
            // The assignments to indexes 0 to 3 assume Bodies starts empty on a new MessageMail.
            // Each language gets its stored text with [!Name!] and [!Contact!] both mapped to
            // %ContactLastName% and [!Date!] mapped to %TodaysDate%.
            backupSignature.Root.FolderSettings.ReminderSettings.MessageMail.Bodies.Add(new Signature.Body());
            backupSignature.Root.FolderSettings.ReminderSettings.MessageMail.Bodies[0].Language = "fr";
            backupSignature.Root.FolderSettings.ReminderSettings.MessageMail.Bodies[0].Value = this.Global.SocParam.GetParamValue("MessageMailFR").Replace("[!Name!]", "%ContactLastName%").Replace("[!Contact!]", "%ContactLastName%").Replace("[!Date!]", "%TodaysDate%");
            backupSignature.Root.FolderSettings.ReminderSettings.MessageMail.Bodies.Add(new Signature.Body());
            backupSignature.Root.FolderSettings.ReminderSettings.MessageMail.Bodies[1].Language = "nl";
            backupSignature.Root.FolderSettings.ReminderSettings.MessageMail.Bodies[1].Value = this.Global.SocParam.GetParamValue("MessageMailNL").Replace("[!Name!]", "%ContactLastName%").Replace("[!Contact!]", "%ContactLastName%").Replace("[!Date!]", "%TodaysDate%");
            backupSignature.Root.FolderSettings.ReminderSettings.MessageMail.Bodies.Add(new Signature.Body());
            backupSignature.Root.FolderSettings.ReminderSettings.MessageMail.Bodies[2].Language = "en";
            backupSignature.Root.FolderSettings.ReminderSettings.MessageMail.Bodies[2].Value = this.Global.SocParam.GetParamValue("MessageMailEN").Replace("[!Name!]", "%ContactLastName%").Replace("[!Contact!]", "%ContactLastName%").Replace("[!Date!]", "%TodaysDate%");
            backupSignature.Root.FolderSettings.ReminderSettings.MessageMail.Bodies.Add(new Signature.Body());
            backupSignature.Root.FolderSettings.ReminderSettings.MessageMail.Bodies[3].Language = "de";
            backupSignature.Root.FolderSettings.ReminderSettings.MessageMail.Bodies[3].Value = this.Global.SocParam.GetParamValue("MessageMailDE").Replace("[!Name!]", "%ContactLastName%").Replace("[!Contact!]", "%ContactLastName%").Replace("[!Date!]", "%TodaysDate%");
            //Cost accounting
            backupSignature.Root.FolderSettings.CostAccountingSettings = new Signature.CostAccountingSettings();
            param_value = this.Global.SocParam.GetParamValue("AnalParam");
            backupSignature.Root.FolderSettings.CostAccountingSettings.IsInputImmediately = this.Tools.GetItemValueInList(param_value, "AUTO").ToUpper() == "TRUE" ? "True" : "False";
            backupSignature.Root.FolderSettings.CostAccountingSettings.IsInputPerLineForCashbookAndPrincipal = this.Tools.GetItemValueInList(param_value, "LINE").ToUpper() == "TRUE" ? "True" : "False";
            // Blank DISCORDANCE or COMMENTFIN items are written as "0".
            backupSignature.Root.FolderSettings.CostAccountingSettings.DifferenceOfCostAccountingAndGLAccount = string.IsNullOrWhiteSpace(this.Tools.GetItemValueInList(param_value, "DISCORDANCE")) ? "0" : this.Tools.GetItemValueInList(param_value, "DISCORDANCE");
            backupSignature.Root.FolderSettings.CostAccountingSettings.CommentOfCashbookAndPrincipal = string.IsNullOrWhiteSpace(this.Tools.GetItemValueInList(param_value, "COMMENTFIN")) ? "0" : this.Tools.GetItemValueInList(param_value, "COMMENTFIN");
            //Period
            backupSignature.Root.Period = new Signature.Period();
            backupSignature.Root.Period.Accounting = new Signature.Accounting();
            // An archived company lists a single book year numbered BookyearCount - 1. For
            // example, BookyearCount 5 gives 4, and BookyearCount 1 gives 0.
            if (this.Global.SocParam.IsDossierArchive())
            {
                backupSignature.Root.Period.Accounting.BookYears.Add(new Signature.BookYear());
                int nbAdd = this.Global.SocParam.BookyearCount - 1;
                backupSignature.Root.Period.Accounting.BookYears[0].Number = Convert.ToString(nbAdd);
                backupSignature.Root.Period.Accounting.BookYears[0].Name = this.Global.SocParam.GetParamValue("BOOKYEAR" + Convert.ToString(nbAdd) + ".SHORTLABEL");
                param_value = this.Global.SocParam.GetParamValue("BOOKYEAR" + Convert.ToString(nbAdd) + ".ClosedPer");
                backupSignature.Root.Period.Accounting.BookYears[0].IsSalesClosed = this.Tools.GetItemValueInList(param_value, "SALES");
                backupSignature.Root.Period.Accounting.BookYears[0].IsPurchaseClosed = this.Tools.GetItemValueInList(param_value, "PURCHASES");
                backupSignature.Root.Period.Accounting.BookYears[0].IsCashbookClosed = this.Tools.GetItemValueInList(param_value, "FINANCIALS");
                backupSignature.Root.Period.Accounting.BookYears[0].IsMiscellaneousOperationClosed = this.Tools.GetItemValueInList(param_value, "OPERATIONS");
            }
            else
            {
                int countAdd = 0;
                // Counts down from the newest year and keeps only the first two. BookyearCount 5
                // gives years 5 and 4, 1 gives a single entry and 0 gives none. countAdd also
                // serves as the list index, which works because entries are added in order.
                for (int i = this.Global.SocParam.BookyearCount; i > 0; i--)
                {
                    if (countAdd < 2)
                    {
                        backupSignature.Root.Period.Accounting.BookYears.Add(new Signature.BookYear());
                        backupSignature.Root.Period.Accounting.BookYears[countAdd].Number = Convert.ToString(i);
                        backupSignature.Root.Period.Accounting.BookYears[countAdd].Name = this.Global.SocParam.GetParamValue("BOOKYEAR" + Convert.ToString(i) + ".SHORTLABEL");
                        param_value = this.Global.SocParam.GetParamValue("BOOKYEAR" + Convert.ToString(i) + ".ClosedPer");
                        backupSignature.Root.Period.Accounting.BookYears[countAdd].IsSalesClosed = this.Tools.GetItemValueInList(param_value, "SALES");
                        backupSignature.Root.Period.Accounting.BookYears[countAdd].IsPurchaseClosed = this.Tools.GetItemValueInList(param_value, "PURCHASES");
                        backupSignature.Root.Period.Accounting.BookYears[countAdd].IsCashbookClosed = this.Tools.GetItemValueInList(param_value, "FINANCIALS");
                        backupSignature.Root.Period.Accounting.BookYears[countAdd].IsMiscellaneousOperationClosed = this.Tools.GetItemValueInList(param_value, "OPERATIONS");
                    }
                    countAdd++;
                }
            }
            //BACKUPINFO
            backupSignature.Root.Documents = new Signature.Documents();
            // These flags carry the scan helpers' results from CreateBackup.
            backupSignature.Root.Documents.ScanDbk = withScanDBK ? "True" : "False";
            backupSignature.Root.Documents.ScanWait = withScanWait ? "True" : "False";
            try
            {
                XmlSerializer serializer = new
                System.Xml.Serialization.XmlSerializer(typeof(Signature.Backup));
                // backupPath must end with a separator. CreateBackup's path does, so the file
                // lands in the work folder "<backupPath><short>\".
                TextWriter textWriter = new StreamWriter(backupPath + backupCode + "\\Signature.xml");
                XmlSerializerNamespaces ns = new XmlSerializerNamespaces();
                // An empty prefix and namespace pair stops the serializer from adding its default
                // xsi and xsd declarations to the root element.
                ns.Add("", "");
                serializer.Serialize(textWriter, backupSignature, ns);
                textWriter.Close();
            }
            catch (Exception e)
            {
                Logger.Error<Backup>(Backup.MyLog.AddValue("error_code", "1007").AddValue("error_message", String.Format("Create xml {0}", backupPath + backupCode + "\\Signature.xml")));                
                return false;
            }
            return true;

        }
        #endregion
        /// <summary>
        /// Maps a language code to a lowercase two-letter tag: F or FR, N or NL, E or UK, and D or
        /// DE, in any case. Every other value, empty included, gives "fr". A null argument throws
        /// at ToUpper.
        /// </summary>
        public string ReturnLanguage(string lang)
        {
            switch (lang.ToUpper())
            {
                case "F":
                case "FR":
                    return "fr";
                case "N":
                case "NL":
                    return "nl";
                case "E":
                case "UK":
                    return "en";
                case "D":
                case "DE":
                    return "de";
                default:
                    return "fr";
            }
        }
    }
}
