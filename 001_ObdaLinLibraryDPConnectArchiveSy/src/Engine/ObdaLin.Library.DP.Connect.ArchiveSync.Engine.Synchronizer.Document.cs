using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using ObdaLin.Connect.SDK.Client;
using ObdaLin.Connect.SDK.Client.DAO;
using ObdaLin.Connect.SDK.Client.OM;
using PriteRix.Classes;
using ObdaLin.Library.DP.Connect.ArchiveSync.OM;
using ObdaLin.Library.DP.Connect.ArchiveSync.Obdalin;
using ObdaLin.Library.DP.Pdf.Tools;
using ObdaLin.Library.DP.Connect.ArchiveSync.Tools;
using ObdaLin.Library.DP.Connect.ArchiveSync.Xml;

namespace ObdaLin.Library.DP.Connect.ArchiveSync.Engine
{
    public partial class Synchronizer
    {
        #region Document part
        /// <summary>
        /// Synchronizes the page files of one document: the pages not yet online are uploaded, to a
        /// new document when none is known, and the ids are written in the page XML files and the
        /// COT. In full mode the online documents of the folder are kept in the cache, and the
        /// document found here is taken out of it.
        /// </summary>
        public bool Synchronize(Connection connection, OM.Company company, PriteRix.Bookyear bookYear, PriteRix.Journal journal, List<string> files, bool fullMode, Folder garbage, ConnectCache cache)
        {
            // Nothing to synchronize
            if (files.Count == 0)
            {
                return true;
            }

            try
            {
                // Split the PDF, rename the pages and extract the EFFF attached files
                List<string> pages = Formater.Format(files, this.tempDirectory);
                if (pages.Count == 0)
                {
                    return true;
                }

                // Compute the document informations from the first page
                NameInfo nameInfo = NameInfo.FromPath(pages[0]);
                if (nameInfo == null || !nameInfo.IsValid())
                {
                    Logger.Error<Synchronizer>(new Logger.Log(
                        "message",
                        "The file {file.name} cannot be synchronized, its name is not valid.".Replace("{file.name}", FSTools.GetName(pages[0]))
                    ).AddValue("journal_code", journal.Code).AddValue("bookyear_name", bookYear.Name).AddValue("company_identifier", company.identifier));
                    return false;
                }

                DocumentProperties documentProperties = new DocumentProperties();
                documentProperties.company = company;
                documentProperties.bookYear = bookYear;
                documentProperties.journal = journal;
                documentProperties.nameInfo = nameInfo;
                documentProperties.cache = cache;
                documentProperties.period = Classic.GetPeriod(bookYear, nameInfo.Period);
                if (documentProperties.period == null)
                {
                    Logger.Error<Synchronizer>(new Logger.Log(
                        "message",
                        "The document {document.name} cannot be synchronized, its period is not in the bookyear.".Replace("{document.name}", nameInfo.NameClean)
                    ).AddValue("journal_code", journal.Code).AddValue("bookyear_name", bookYear.Name).AddValue("company_identifier", company.identifier).AddValue("document_name", nameInfo.NameClean));
                    return false;
                }
                documentProperties.accounting_informations = this.classicWrapper.GetAccounting(bookYear, journal, documentProperties.period, nameInfo.DocNumber, company.identifier);

                // Load the page XML files, the document id is the first one found
                List<PageInfo> pageInfos = new List<PageInfo>();
                int? documentId = null;
                for (int i = 0; i < pages.Count; i++)
                {
                    PageInfo pageInfo = new PageInfo(pages[i], new XPage(pages[i] + ".xml"));
                    // A page without XML gets an attachment one, as the split pages do
                    if (!pageInfo.XPage.Load() && !File.Exists(pages[i] + ".xml"))
                    {
                        pageInfo.XPage.CreateAttachment();
                    }

                    if (documentId == null && pageInfo.IsLoadSuccess)
                    {
                        documentId = pageInfo.XPage.DocumentId;
                    }
                    pageInfos.Add(pageInfo);
                }

                // Search the online document
                DocumentDAO documentDAO = new DocumentDAO(connection);
                Document document = null;
                if (fullMode)
                {
                    ConnectCache.FolderCache folderCache = this.GetFolderCache(connection, documentProperties);
                    if (folderCache == null)
                    {
                        Logger.Error<Synchronizer>(new Logger.Log(
                            "message",
                            "The document {document.name} cannot be synchronized, the folder cannot be get or create.".Replace("{document.name}", nameInfo.NameClean)
                        ).AddValue("journal_code", journal.Code).AddValue("bookyear_name", bookYear.Name).AddValue("company_identifier", company.identifier).AddValue("document_name", nameInfo.NameClean));
                        return false;
                    }

                    // The document is still into the accounting, it is not cleaned
                    for (int i = 0; documentId.HasValue && i < folderCache.documents.Count; i++)
                    {
                        if (folderCache.documents[i].id == documentId.Value)
                        {
                            document = folderCache.documents[i];
                            folderCache.documents.RemoveAt(i);
                            break;
                        }
                    }
                }
                else if (documentId.HasValue)
                {
                    document = documentDAO.Get(documentId.Value);
                }

                // Tell the pages already online by their id or their hash. A page known by its id
                // but missing online is not sent again when the DEP manages the document.
                List<PageInfo> newPages = new List<PageInfo>();
                bool? isDepManaged = null;
                Pages onlinePages = new Pages();
                if (document != null && document.pages != null)
                {
                    onlinePages.AddRange(document.pages);
                }
                for (int i = 0; i < pageInfos.Count; i++)
                {
                    PageInfo pageInfo = pageInfos[i];
                    if (document == null)
                    {
                        newPages.Add(pageInfo);
                        continue;
                    }

                    bool isKnown = pageInfo.XPage.DocumentId == document.id && pageInfo.XPage.PageId.HasValue;
                    if (isKnown && document.pages != null && Obdalin.Connect.Document.IsPage(document, pageInfo.XPage.PageId.Value))
                    {
                        continue;
                    }

                    Page page = onlinePages.GetHash(GetHash(pageInfo.Path));
                    if (page != null)
                    {
                        this.SavePage(pageInfo, document.id, page.id);
                        continue;
                    }

                    if (isKnown)
                    {
                        if (isDepManaged == null)
                        {
                            isDepManaged = Obdalin.Connect.Document.IsDepManaged(connection, document.id);
                        }

                        if (isDepManaged == true)
                        {
                            continue;
                        }
                    }
                    newPages.Add(pageInfo);
                }

                // Upload the new pages
                if (newPages.Count > 0)
                {
                    if (document == null)
                    {
                        document = Obdalin.Connect.Document.Create(this.classicWrapper, connection, documentProperties, !fullMode);
                        if (document == null)
                        {
                            return false;
                        }
                    }

                    for (int i = 0; i < newPages.Count; i++)
                    {
                        Page page = documentDAO.AddPage(document.id, newPages[i].Path);
                        if (page == null)
                        {
                            Logger.Error<Synchronizer>(new Logger.Log(
                                "message",
                                "The page {file.name} cannot be uploaded on ObdaLin Connect.".Replace("{file.name}", FSTools.GetName(newPages[i].Path))
                            ).AddValue("journal_code", journal.Code).AddValue("bookyear_name", bookYear.Name).AddValue("company_identifier", company.identifier).AddValue("document_name", nameInfo.NameClean));
                            return false;
                        }
                        this.SavePage(newPages[i], document.id, page.id);
                    }
                }

                // Store the document id into the accounting
                this.classicWrapper.UpdateCot(bookYear, journal, nameInfo, document.id);
                return true;
            }
            catch (Exception exception)
            {
                Logger.Error<Synchronizer>(new Logger.Log(
                    "message",
                    "The file {file.name} cannot be synchronized.".Replace("{file.name}", FSTools.GetName(files[0]))
                ).AddValue("journal_code", journal.Code).AddValue("bookyear_name", bookYear.Name).AddValue("company_identifier", company.identifier).AddValue("exception", exception.Message));
                return false;
            }
        }

        /// <summary>
        /// Gets the folder of the document and, the first time, loads its online documents.
        /// </summary>
        protected ConnectCache.FolderCache GetFolderCache(Connection connection, DocumentProperties documentProperties)
        {
            Folder folder = Obdalin.Connect.Document.GetFolder(this.classicWrapper, connection, documentProperties, Obdalin.Connect.Document.GetFolderType(documentProperties));
            if (folder == null)
            {
                return null;
            }

            ConnectCache.FolderCache folderCache = documentProperties.cache.Get(folder);
            if (!folderCache.is_bind)
            {
                Obdalin.Connect.Document.List(connection, null, null, null, folderCache.documents, this.Cancel, false, folder.id);
                folderCache.is_bind = true;
            }
            return folderCache;
        }

        /// <summary>
        /// Writes the ids in the page XML; an XML that cannot be read is left as it is.
        /// </summary>
        protected void SavePage(PageInfo pageInfo, int documentId, int pageId)
        {
            pageInfo.XPage.DocumentId = documentId;
            pageInfo.XPage.PageId = pageId;
            if (pageInfo.XPage.IsValidXml)
            {
                pageInfo.XPage.Save();
            }
        }

        /// <summary>
        /// MD5 of the file, in lower case hexadecimal
        /// </summary>
        protected static string GetHash(string path)
        {
            using (MD5 md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(File.ReadAllBytes(path))).Replace("-", "").ToLowerInvariant();
            }
        }

        /// <summary>
        /// Moves the documents whose name starts with the prefix to the garbage folder.
        /// </summary>
        protected bool CleanFromName(Connection connection, List<Document> documents, Folder garbage, string namePrefix, Cancel cancel)
        {
            for (int i = 0; i < documents.Count; i++)
            {
                if (cancel != null && cancel.Value)
                {
                    return false;
                }

                if (!string.IsNullOrEmpty(documents[i].name) && documents[i].name.StartsWith(namePrefix, StringComparison.OrdinalIgnoreCase))
                {
                    Obdalin.Connect.Document.MoveToGarbage(connection, documents[i], garbage);
                }
            }
            return true;
        }
        #endregion
    }
}
