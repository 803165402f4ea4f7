using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ObdaLin.Library.DP.Connect.ArchiveSync.Obdalin;
using ObdaLin.Library.DP.Connect.ArchiveSync.Xml;
using ObdaLin.Library.DP.Pdf;
using ObdaLin.Library.DP.Pdf.Tools;
using PriteRix.Classes;

namespace ObdaLin.Library.DP.Connect.ArchiveSync.Engine
{
    /// <summary>
    /// Static helpers that prepare one document's page files for upload: multi-page PDFs are split,
    /// pages renamed in order, and PDFs embedded in XML invoices written next to them.
    /// </summary>
    class Formater
    {
        #region Format method
        /// <summary>
        /// Format the pages for the connect upload
        /// </summary>
        /// <param name="pagesPaths"></param>
        /// <returns></returns>
        public static List<string> Format(List<string> pagesPaths, string tempDirectory)
        {
            // Deduce informations from the first file
            NameInfo nameInfo = NameInfo.FromPath(pagesPaths[0]);
            // Without name information the pages are returned untouched, since the new names are
            // built from NameClean.
            if(nameInfo == null)
            {
                return pagesPaths;
            }

            // pagesPaths can be replaced or grown inside this loop, so the count is read again on
            // every pass.
            for (int pagesIndex = 0; pagesIndex < pagesPaths.Count; pagesIndex++)
            {
                // After a split, path still holds the deleted multi-page PDF, so the XML step
                // below sees the old name for this pass.
                string path = pagesPaths[pagesIndex];



                // Skip file informations
                if (XPage.IsLinkedXml(path))
                {
                    // Linked XML files travel with their page file through Move, so they are never
                    // handled on their own.
                    continue;
                }

                // Check the file exists
                if (!File.Exists(path))
                {
                    // A file may already have been renamed or deleted by an earlier split in this
                    // same loop.
                    continue;
                }

                // Manage PDF
                bool isPDF = FSTools.IsExtention(path, "pdf");

                // Split the PDF pages
                // If there is more than 1 page
                if (isPDF && Document.GetPageCount(path) > 1)
                {
                    #region Create temporary directory
                    // Create the directory
                    string sDocumentTempPath = FSTools.AddBackSlash(tempDirectory) + FSTools.AddBackSlash("connect-sync-format") + FSTools.AddBackSlash(Guid.NewGuid().ToString());
                    // A fresh GUID folder per split keeps split pages from two documents apart.
                    if (!Directory.Exists(sDocumentTempPath))
                    {
                        Directory.CreateDirectory(sDocumentTempPath);
                    }
                    #endregion

                    // Split the PDF in the temporary directory
                    List<string> splitedFiles = Document.Split(File.ReadAllBytes(path), nameInfo.NameClean + ".pdf", sDocumentTempPath, null, false);

                    // Check the splited file list exists
                    if (splitedFiles.Count == 0)
                    {
                        // The original PDF is kept when the split yields nothing, and only a log
                        // entry is written.
                        Logger.Info<Formater>(new Logger.Log("message", "The file cannot be split  {file.name}.".Replace("{file.name}", FSTools.GetName(path))).AddValue("document_name", nameInfo.NameClean));
                    }
                    else
                    {
                        // Merge the temporary directory in the upload directory
                        Merge(pagesPaths, splitedFiles, path, nameInfo);
                    }

                    // Refresh the file lists
                    pagesPaths = GetPages(FSTools.GetRoot(path), nameInfo);
                    // Delete the directory
                    Directory.Delete(sDocumentTempPath, true);
                }

                #region XML Manipulation
                // If the file is an XML, extract attached base64 in a file if exists
                if (FSTools.IsExtention(path, "xml") && !XEfff.IsLinkedEfff(path))
                {
                    // Create the efff loader
                    XEfff efff = new XEfff(path);
                    // Load the XML file
                    efff.Load();
                    // Check if a file is attached
                    if (!String.IsNullOrEmpty(efff.Base64))
                    {
                        // Convert the base64
                        byte[] data = Convert.FromBase64String(efff.Base64);
                        // Write the file
                        if (data != null)
                        {
                            // The embedded PDF takes the XML's name with a .pdf extension,
                            // overwriting any file already there.
                            string sFilePath = FSTools.RemoveExtention(path) + ".pdf";
                            File.WriteAllBytes(sFilePath, data);
                            // Inserting before the XML and stepping back one means the loop next
                            // visits the new PDF, so a multi-page attachment is split too, and
                            // then reaches the XML again.
                            pagesPaths.Insert(pagesIndex, sFilePath);
                            // On the second visit the XML is expected to be recognised by
                            // XEfff.IsLinkedEfff, otherwise it would be extracted again and the
                            // loop would not advance.
                            pagesIndex--;
                            continue;
                        }
                    }
                }
                #endregion
            }

            // The content of the files list changing, a new loop is needed
            List<string> resultPaths = new List<string>();
            // Only the page files are returned; linked XML files are dropped from the result.
            for (int pagesIndex = 0; pagesIndex < pagesPaths.Count; pagesIndex++)
            {
                string path = pagesPaths[pagesIndex];

                // Skip the linked XML files
                if (XPage.IsLinkedXml(path) || XEfff.IsLinkedEfff(path))
                {
                    continue;
                }

                resultPaths.Add(path);
            }

            return resultPaths;
        }
        #endregion

        /// <summary>
        /// Sorted by name, so the order follows the index numbers that Merge wrote into the names.
        /// </summary>
        public static List<string> GetPages(string root, NameInfo name)
        {
            // The pattern is a prefix match, so any file whose name starts with NameClean is
            // included.
            // On Mono the names come back joined with '/', which FSTools does not split.
            string[] result = Directory.GetFiles(root, name.NameClean + "*").Select(f => FSTools.AddBackSlash(root) + Path.GetFileName(f)).ToArray();
            Array.Sort(result);
            return result.ToList();
        }

        /// <summary>
        /// Renames every page of a document into one numbered sequence, putting the split pages in
        /// place of replacePath, and returns the new file names without their folder.
        /// </summary>
        public static List<string> Merge(List<string> files, List<string> split, string replacePath, NameInfo name)
        {
            if (split == null || split.Count == 0)
            {
                // Nothing was split, so the list is returned unchanged and no file is renamed.
                return files;
            }

            #region Rename and moving
            List<string> renamed = new List<string>();

            // The root folder
            string root = FSTools.AddBackSlash(FSTools.GetRoot(replacePath));

            #region Compute the new name scheme
            // Count the number of document + splitted files
            List<string> documentFiles = new List<string>();
            // Linked XML files are left out so that they do not use up page numbers.
            for (int i = 0; i < files.Count; i++)
            {
                // Skip XML pages
                if (XPage.IsLinkedXml(files[i]) || XEfff.IsLinkedEfff(files[i]))
                {
                    continue;
                }
                documentFiles.Add(files[i]);
            }
            // The file version name
            bool longDocument = (documentFiles.Count + split.Count) > 100;
            #endregion

            // index is the running page number across the kept pages and the split pages, starting
            // at 0.
            int index = 0;
            // Example: pages A, B, C where B splits into 3 pages gives A=0, B1=1, B2=2, B3=3, C=4.
            for (int i = 0; i < documentFiles.Count; i++)
            {
                // Ordinal, case-sensitive comparison, so replacePath must match the list entry
                // exactly.
                if (documentFiles[i].CompareTo(replacePath) == 0)
                {
                    // Remove the non splited file
                    File.Delete(replacePath);

                    // Get the page letter
                    bool isAttachmentFile = true;
                    // The letter taken from the first page's XML decides whether every following
                    // split page is marked as an attachment or as unknown.
                    for (int j = 0; j < split.Count; j++)
                    {
                        bool isNewXPage = true;
                        XPage xPage = null;

                        // Change the first xml file informations from the non splited file
                        if (j == 0)
                        {
                            // Only the first split page inherits the original page's XML, so its
                            // existing metadata is kept.
                            if (File.Exists(replacePath + ".xml"))
                            {
                                // Rename with the new name
                                File.Move(replacePath + ".xml", split[j] + ".xml");
                                isNewXPage = false;

                                // Get the XML informations
                                xPage = new XPage(split[j] + ".xml");

                                // Load the XML informations
                                if (xPage.Load())
                                {
                                    // isAttachmentFile stays true when there is no XML or it fails
                                    // to load.
                                    isAttachmentFile = xPage.ComputeLetter() == 'Z';
                                }
                            }

                            // Rename the pdf version of the XML file
                            if (File.Exists(FSTools.RemoveExtention(replacePath) + ".xml"))
                            {
                                // A sidecar XML that drops the .pdf extension is moved to the
                                // first split page as well.
                                File.Move(FSTools.RemoveExtention(replacePath) + ".xml", FSTools.RemoveExtention(split[j]) + ".xml");
                            }
                        }

                        // Create the xml file informations
                        if (isNewXPage)
                        {
                            xPage = new XPage(split[j] + ".xml");
                            xPage.Load();

                            // Later split pages get a new XML, built as an attachment or as
                            // unknown depending on the first page's letter.
                            if(isAttachmentFile)
                            {
                                xPage.CreateAttachment();
                            } else
                            {
                                xPage.CreateUnknow();
                            }

                            xPage.Save();
                        }

                        // Rename the splitted file
                        renamed.Add(Rename(split[j], name.NameClean, root, index, longDocument, xPage));

                        // Split pages take consecutive numbers before the pages that follow them.
                        index++;
                    }
                }
                else
                {
                    // Rename the file
                    renamed.Add(Rename(documentFiles[i], name.NameClean, root, index, longDocument));
                    index++;
                }
            }

            // Second pass: every file first gets a name ending in ---renamed so that a new name
            // cannot overwrite a page that has not been moved yet; the suffix is then removed.
            for (int i = 0; i < renamed.Count; i++)
            {
                if (renamed[i].IndexOf("---renamed") > -1)
                {
                    // Temporary file name
                    Formater.Move(root + renamed[i], root + renamed[i].Replace("---renamed", ""));
                    renamed[i] = renamed[i].Replace("---renamed", "");
                }
            }
            #endregion

            return renamed;
        }


        /// <summary>
        /// Moves a page to its numbered name with the ---renamed suffix and returns that name
        /// without the folder. Named isNewName here, the flag is the long-document flag.
        /// </summary>
        protected static string Rename(string oldPath, string newName, string newDir, int index, bool isNewName, XPage xpage = null)
        {
            // By default, page is hardcopy, its attachment files
            char letter = 'A';
            // The letter is read from the XML only for long documents, the only format that writes
            // it.
            if (isNewName && File.Exists(oldPath + ".xml"))
            {
                if (xpage == null)
                {
                    xpage = new XPage(oldPath + ".xml");
                } 
                if (xpage.Load())
                {
                    letter = xpage.ComputeLetter(); 
                }
            }

            // Get the extention
            string ext = FSTools.GetExtention(oldPath);
            // Example: the base name X, index 7, extension pdf gives X_07.pdf, or X___00007_A.pdf
            // for a long document.
            string name = GetName(newName, ext, index, isNewName, letter);
            // Temporary name
            name += "---renamed";
            // newDir has to end with a backslash, because the name is appended to it directly.
            Move(oldPath, newDir + name);
            return name;
        }

        #region Files loading and moving
        /// <summary>
        /// Move a source file to a destination file
        /// </summary>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        protected static void Move(string source, string destination)
        {
            // Write the information file
            // The XML File
            try
            {
                // Both XML forms (file.pdf.xml and file.xml) are moved before the page so that
                // they stay next to it.
                if (File.Exists(source + ".xml"))
                {
                    FSTools.RemoveReadOnly(source + ".xml");
                    Formater.MoveAndOverride(source + ".xml", destination + ".xml");
                }

                // An XML source has no separate sidecar to move, and moving it would move the
                // source itself.
                if (!FSTools.IsExtention(source.Replace("---renamed", ""), "XML"))
                {
                    string xmlpath = SidecarPath(source);
                    if (File.Exists(xmlpath))
                    {
                        FSTools.RemoveReadOnly(xmlpath);
                        Formater.MoveAndOverride(xmlpath, SidecarPath(destination));
                    }
                }

                Formater.MoveAndOverride(source, destination);
            }
            catch (Exception exception)
            {
                Logger.Info<Formater>(new Logger.Log("message", "Error, the file cannot be moved  {file.name}.".Replace("{file.name}", FSTools.GetName(destination))).AddValue("source", source).AddValue("destination", destination).AddValue("exception", exception.Message));
                // Rethrown after logging, so one failed move stops the whole Merge.
                throw exception;
            }
        }

        /// <summary>
        /// Path of the sidecar XML named without the page extension, keeping the temporary suffix
        /// </summary>
        private static string SidecarPath(string path)
        {
            if (path.EndsWith("---renamed"))
            {
                return FSTools.RemoveExtention(path.Substring(0, path.Length - "---renamed".Length)) + ".xml---renamed";
            }
            return FSTools.RemoveExtention(path) + ".xml";
        }

        /// <summary>
        /// Move source file to destination file and override if exists
        /// </summary>
        /// <param name="source"></param>
        /// <param name="destination"></param>
        protected static void MoveAndOverride(string source, string destination)
        {
            // Destination path is the same that source path
            if (source.ToLowerInvariant().CompareTo(destination.ToLowerInvariant()) == 0)
            {
                // The comparison ignores case, as Windows paths do, so a move onto the same file
                // only changes nothing rather than deleting it.
                return;
            }

            // If the file exists in the destination, delete it
            if (File.Exists(destination))
            {
                FSTools.RemoveReadOnly(destination);
                // A read-only destination cannot be deleted, so its flag is removed first.
                File.Delete(destination);
            }

            File.Move(source, destination);
        }
        #endregion

        #region Naming tools
        /// <summary>
        /// More than 100 pages switches to 5 digits and a letter, because 2 digits only reach 99.
        /// </summary>
        protected static string GetName(string baseName, string ext, int pageIndex, bool longDocument, char letter = ' ')
        {
            string sName;
            if (longDocument)
            {
                sName = baseName + "___" + FormatTools.FormatInt(5, pageIndex) + "_" + letter + "." + ext;
            }
            else
            {
                sName = baseName + "_" + FormatTools.FormatInt(2, pageIndex) + "." + ext;
            }
            return sName;
        }
        #endregion
    }
}
