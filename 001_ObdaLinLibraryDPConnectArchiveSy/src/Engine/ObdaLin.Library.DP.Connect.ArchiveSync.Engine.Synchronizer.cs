/*
 * Mirrors companies' archived accounting documents into Connect, reports progress through named
 * counters (Company, BookYear, Journal, File, Main) and stops early once Cancel is set. The
 * company-list overload runs the per-company overload for each selected company. That overload
 * selects the company on the connection and moves the Connect documents found by five listing
 * queries into a garbage folder. It then walks each non-global book year and each journal to a
 * directory on disk. SynchronizePath groups that directory's sorted files by document name and
 * hands each group, with the garbage folder and a ConnectCache shared within the journal, to the
 * eight-argument Synchronize overload.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ObdaLin.Connect.SDK.Client;
using ObdaLin.Connect.SDK.Client.DAO;
using ObdaLin.Connect.SDK.Client.OM;
using ObdaLin.Library.DP.UIHelper.Progress;
using PriteRix.Classes;
using ObdaLin.Library.DP.Connect.ArchiveSync.OM;
using ObdaLin.Library.DP.Connect.ArchiveSync.Obdalin;
using ObdaLin.Library.DP.Pdf.Tools;
using ObdaLin.Library.DP.Connect.ArchiveSync.Tools;
using System.IO;
using ObdaLin.Library.DP.Connect.ArchiveSync.Xml;

namespace ObdaLin.Library.DP.Connect.ArchiveSync.Engine
{
    public partial class Synchronizer : ProgressProvider
    {
        #region Members

        // Global informations about update progress
        public ProgressCollection Progress;

        /// <summary>
        /// Wrapper given by the caller; Manager passes the same instance it used to load the
        /// company.
        /// </summary>
        protected Classic classicWrapper;

        /// <summary>
        /// Base directory for temporary work, stored as given by the caller.
        /// </summary>
        protected string tempDirectory;

        // To cancel the update
        public Cancel Cancel = new Cancel();
        #endregion

        public Synchronizer(Classic classic, string tempDirectory, IProgressListener listener = null) : base(listener)
        {
            // Counters are fetched by name through Progress.Get, so each synchronizer starts with
            // its own fresh set.
            this.Progress = new ProgressCollection();
            this.classicWrapper = classic;
            this.tempDirectory = tempDirectory;
        }

        #region Global part
        public bool Synchronize(Connection connection, System.Collections.Generic.List<OM.Company> companies)
        {
            // Count is the whole list length, and Step advances for selected and unselected
            // companies alike, so the two stay in step.
            this.Progress.Get("Company").Count = companies.Count;
            bool hasFail = false;
            for (int i = 0; i < companies.Count; i++)
            {
                if (companies[i].IsSelected)
                {
                    Logger.Info<Synchronizer>(new Logger.Log(
                        "message",
                        "Start the synchronization of the company {company.name}".Replace("{company.name}", companies[i].identifier)
                    ).AddValue("company_identifier", companies[i].identifier));

                    // A failed company is only recorded in hasFail; the loop goes on with the next
                    // company.
                    if (!this.Synchronize(connection, companies[i]))
                    {
                        hasFail = true;
                    }
                }

                // Cancel is checked after each company and before its step, and breaking still
                // fires the final update and finish.
                if (this.Cancel.Value)
                {
                    break;
                }
                this.Progress.Get("Company").Step++;
            }
            this.FireUpdate();
            // Listeners learn of any failure only through this finish flag; the method itself
            // returns true in every case.
            this.FireFinish(hasFail == false);

            return true;
        }

        /// <summary>
        /// Gathers the documents from five listing queries into one list and moves each into the
        /// garbage folder. The File counter first counts the five queries and is then reset to the
        /// number of documents. Every path shown returns true, including cancellation.
        /// </summary>
        protected bool ManageGarbage(Connection connection, Folder garbage)
        {
            // Search all document with the unknown attribute set
            // The non signed document cannot be be removed in the synchronization multiple company mode
            this.Progress.Get("Main").Name = "Please wait while discovering Connect documents";
            FireUpdate();
            this.Progress.Get("File").Count = 5;
            List<Document> garbageDocuments = new List<Document>();
            // Each listing call appends into garbageDocuments and is given the Cancel object.
            Obdalin.Connect.Document.List(connection, 1, null, 1, garbageDocuments, Cancel, true, null);
            this.Progress.Get("File").Step++;
            FireUpdate();
            // Hard copy
            Obdalin.Connect.Document.List(connection, 2, null, null, garbageDocuments, Cancel, true, null);
            this.Progress.Get("File").Step++;
            FireUpdate();
            // EFFF files
            Obdalin.Connect.Document.List(connection, 4, null, 1, garbageDocuments, Cancel, true, null);
            this.Progress.Get("File").Step++;
            FireUpdate();
            // Attachment in page level
            Obdalin.Connect.Document.List(connection, 5, 3, null, garbageDocuments, Cancel, true, null);
            this.Progress.Get("File").Step++;
            FireUpdate();
            // Attachment file
            Obdalin.Connect.Document.List(connection, 5, 4, null, garbageDocuments, Cancel, true, null);
            this.Progress.Get("File").Step++;
            FireUpdate();

            // Load all documents, move documents into the garbage directory
            this.Progress.Get("File").Count = garbageDocuments.Count;
            this.Progress.Get("Main").Name = "Please wait while backuping Connect documents";
            // Cancel is checked only after the current document has been moved, so at most one
            // move follows a cancel request.
            for (int i = 0; i < garbageDocuments.Count; i++)
            {
                Document document = garbageDocuments[i];
                this.Progress.Get("File").Name = document.name;
                Obdalin.Connect.Document.MoveToGarbage(connection, document, garbage);

                if (this.Cancel.Value)
                {
                    return true;
                }

                this.Progress.Get("File").Step++;
                FireUpdate();
            }
            return true;
        }

        /// <summary>
        /// Returns false when the company has no local folder information or cannot be selected.
        /// Otherwise it returns true, including when cancelled.
        /// </summary>
        public bool Synchronize(Connection connection, OM.Company company)
        {
            if (company.Informations == null)
            {
                return false;
            }

            // Selects the company on the connection, and the garbage and document calls below use
            // the same connection.
            if (!new CompanyDAO(connection).Set(company.id))
            {
                Logger.Info<Synchronizer>(new Logger.Log(
                        "message",
                        "Cannot connect to the company {company.name}.".Replace("{company.name}", company.identifier)
                    ).AddValue("company_identifier", company.identifier));
                return false;
            }




            // Search the garbage folder or create it if it doesn't exist
            Folder garbage = Obdalin.Connect.Folder.GetOrCreate(connection, "garbage", 0, "");
            // A missing garbage folder is only logged; work goes on, and the null folder is passed
            // to ManageGarbage and SynchronizePath.
            if (garbage == null)
            {
                Logger.Info<Synchronizer>(new Logger.Log(
                       "message",
                       "Cannot get the garbage folder for the company {company.name}.".Replace("{company.name}", company.identifier)
                   ).AddValue("company_identifier", company.identifier));
            }

            this.Progress.Get("Company").Name = company.name;
            if (!this.ManageGarbage(connection, garbage))
            {
                return false;
            }

            // Check the cancel value
            if (this.Cancel.Value)
            {
                return true;
            }

            this.Progress.Get("BookYear").Count = company.Informations.Bookyears.Count;
            this.Progress.Get("Main").Name = "Please wait while synchronizing documents";
            this.FireUpdate();
            for (int i = 0; i < company.Informations.Bookyears.Count; i++)
            {
                // Book year Number 0 is skipped, and because continue also skips the step
                // increment, the BookYear step stays below its Count when such a year exists.
                PriteRix.Bookyear bookYear = company.Informations.Bookyears[i];

                // Skip the global book year
                if (bookYear.Number == 0)
                {
                    continue;
                }

                // Get the document directory
                string path = null;
                // The journal directory is built as {archive path or company path}\Document\{book
                // year name}\{journal code}, and the book year's own ArchivePath wins when it is
                // set.
                if(!String.IsNullOrEmpty(bookYear.ArchivePath))
                {
                    path = FSTools.AddBackSlash(bookYear.ArchivePath) + FSTools.AddBackSlash("Document");
                } else
                {
                    path = FSTools.AddBackSlash(company.Informations.Path) + FSTools.AddBackSlash("Document");
                }
                path += FSTools.AddBackSlash(bookYear.Name);

                this.Progress.Get("BookYear").Name = bookYear.Name;
                Logger.Info<Synchronizer>(new Logger.Log(
                    "message",
                    "Start the synchronization of the bookyear {bookyear.name}.".Replace("{bookyear.name}", bookYear.Name)
                ).AddValue("bookyear_name", bookYear.Name).AddValue("company_identifier", company.identifier));

                this.Progress.Get("Journal").Count = bookYear.Journals.Count;
                for (int j = 0; j < bookYear.Journals.Count; j++)
                {
                    PriteRix.Journal journal = bookYear.Journals[j];
                    this.Progress.Get("Journal").Name = journal.Code;
                    // Journals with blank codes are not synchronized but still advance the Journal
                    // counter.
                    if (!String.IsNullOrWhiteSpace(journal.Code))
                    {
                        Logger.Info<Synchronizer>(new Logger.Log(
                            "message",
                            "Start the synchronization of the journal {journal.code}.".Replace("{journal.code}", journal.Code)
                        ).AddValue("journal_code", journal.Code).AddValue("bookyear_name", bookYear.Name).AddValue("company_identifier", company.identifier));

                        // The result is not checked; failures inside a journal only show up in its
                        // log lines.
                        this.SynchronizePath(connection, company, bookYear, journal, garbage, path + journal.Code);
                    }

                    // Check the cancel value
                    if (this.Cancel.Value)
                    {
                        return true;
                    }
                    this.Progress.Get("Journal").Step++;
                }

                this.Progress.Get("BookYear").Step++;
            }
            this.FireUpdate();

            return true;
        }
        #endregion

        #region Path parser
        /// <summary>
        /// Returns true when the directory is missing or the run is cancelled, and false after a
        /// full pass. The caller ignores this value.
        /// </summary>
        protected bool SynchronizePath(Connection connection, OM.Company company, PriteRix.Bookyear bookYear, PriteRix.Journal journal, Folder garbage, string path)
        {
            // Get all file from the path
            // Check the directory exists
            if (!System.IO.Directory.Exists(path))
            {
                Logger.Error<Synchronizer>(new Logger.Log(
                    "message",
                    "The journal {journal.code} cannot be synchronized, the path doesn't exists.".Replace("{journal.code}", journal.Code)
                ).AddValue("journal_code", journal.Code).AddValue("bookyear_name", bookYear.Name).AddValue("company_identifier", company.identifier).AddValue("path", path));
                return true;
            }

            // Cache that stores all documents
            ConnectCache connectCache = new ConnectCache();

            // Get all the file
            // On Mono the names come back joined with '/', which FSTools does not split.
            string[] files = System.IO.Directory.GetFiles(path).Select(f => FSTools.AddBackSlash(path) + Path.GetFileName(f)).ToArray();
            // Sorting places the files of one document next to each other, and the grouping below
            // depends on that.
            Array.Sort(files);

            #region Update variable
            string name = "";
            List<String> sameDocumentFiles = new List<string>();
            #endregion

            this.Progress.Get("File").Count = files.Length;
            int updateCount = 0;
            int failCount = 0;
            // The loop runs one step past the end so the last group is flushed. If the files
            // reduce to names X, X, Y, then i=0 sets X without a flush and i=1 matches. At i=2 the
            // name changes to Y and [f0,f1] is flushed, and at i=3 the end is reached and [f2] is
            // flushed.
            for (int i = 0; i <= files.Length; i++)
            {
                bool update = false;
                string file = "";

                // Last document to update
                if (i == files.Length)
                {
                    update = true;
                }
                else
                {
                    // Get the file
                    file = files[i];
                    this.Progress.Get("File").Name = FSTools.GetName(file);
                    this.FireUpdate();
                    // Names are compared in upper case, so files that differ only in case fall
                    // into the same group.
                    string fileName = FormatTools.RemoveFileEnd(file);
                    if (name.CompareTo(fileName.ToUpperInvariant()) != 0)
                    {
                        // First file
                        name = fileName.ToUpperInvariant();
                        // With no group collected yet at the first file, no flush happens here.
                        if (i != 0)
                        {
                            update = true;
                        }
                    }
                }

                // Check the cancel value
                if (this.Cancel.Value)
                {
                    return true;
                }

                // Update the document
                if (update)
                {
                    // Increment the document count to update
                    updateCount += 1;
                    // A call that returns true counts toward failCount, which therefore holds the
                    // number of successful groups.
                    if (this.Synchronize(connection, company, bookYear, journal, sameDocumentFiles, true, garbage, connectCache))
                    {
                        // Increment the success update count
                        failCount += 1;
                    }

                    // Clear the same file list
                    sameDocumentFiles.Clear();

                    // Check the cancel value
                    if (this.Cancel.Value)
                    {
                        return true;
                    }
                }

                this.Progress.Get("File").Step++;
                // The file is added after any flush, so it opens the new group.
                sameDocumentFiles.Add(file);
                this.FireUpdate();
            }

            // Clean all documents that are no more into the accounting
            if(connectCache != null)
            {
                // Each cache entry's documents are cleaned, limited to names that start with the
                // journal code followed by an underscore.
                for(int i=0; i < connectCache.Count; i++)
                {
                    Logger.Info<Synchronizer>(new Logger.Log(
                        "message",
                        "Cleaning the documents that are not more into the accounting for the journal {journal.code}".Replace("{journal.code}", journal.Code)
                    ).AddValue("journal_code", journal.Code).AddValue("bookyear_name", bookYear.Name).AddValue("company_identifier", company.identifier));

                    this.CleanFromName(connection, connectCache[i].documents, garbage, journal.Code + "_", null);
                }
            }

            // A mismatch means at least one group was not synchronized; both messages print
            // failCount as the success count over updateCount.
            if (failCount != updateCount)
            {
                Logger.Error<Synchronizer>(new Logger.Log(
                    "message",
                    "The journal {journal.code} has not successfully been synchronized {count.success}/{count.total}.".Replace("{count.success}", failCount.ToString()).Replace("{count.total}", updateCount.ToString()).Replace("{journal.code}", journal.Code)
                ).AddValue("journal_code", journal.Code).AddValue("bookyear_name", bookYear.Name).AddValue("company_identifier", company.identifier));
            }
            else
            {
                Logger.Info<Synchronizer>(new Logger.Log(
                    "message",
                    "The journal {journal.code} has been synchronized {count.success}/{count.total}.".Replace("{count.success}", failCount.ToString()).Replace("{count.total}", updateCount.ToString()).Replace("{journal.code}", journal.Code)
                ).AddValue("journal_code", journal.Code).AddValue("bookyear_name", bookYear.Name).AddValue("company_identifier", company.identifier));

            }

            return false;
        }
        #endregion

        #region PageInfo class
        /// <summary>
        /// Contains information about non uploaded document
        /// </summary>
        protected class PageInfo
        {
            #region Members
            /// <summary>
            /// Complete path to the file
            /// </summary>
            public string Path;

            /// <summary>
            /// The XPage of the document
            /// </summary>
            public XPage XPage;

            /// <summary>
            /// Tells if the load of the data is a success
            /// </summary>
            public bool IsLoadSuccess
            {
                get
                {
                    // False when no XPage was given, so a null page never counts as loaded.
                    return this.XPage != null && this.XPage.IsLoadSuccess;
                }
            }
            #endregion

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="path"></param>
            /// <param name="page"></param>
            public PageInfo(string path, XPage page)
            {
                this.Path = path;
                this.XPage = page;
            }
        }
        #endregion
    }
}
