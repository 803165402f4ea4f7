using ObdaLin.Connect.SDK.Client;
using ObdaLin.Connect.SDK.Client.DAO;
using ObdaLin.Library.DP.Connect.ArchiveSync.OM;
using ObdaLin.Library.DP.Connect.ArchiveSync.Tools;
using PriteRix.Classes;
using OMDocument = ObdaLin.Connect.SDK.Client.OM.Document;
using OMFolder = ObdaLin.Connect.SDK.Client.OM.Folder;

namespace ObdaLin.Library.DP.Connect.ArchiveSync.Obdalin
{
    public partial class Connect
    {
        public partial class Document
        {
            /// <summary>
            /// The journal's folder in the book year group: a bank journal is named by its bank
            /// reference, any other journal by its code. A folder found once is kept in the cache.
            /// </summary>
            public static OMFolder GetFolder(Classic wbClassic, Connection connection, DocumentProperties documentProperties, int? folderType)
            {
                string name = wbClassic.ComputeBankReference(wbClassic.GetFolderCode(documentProperties.bookYear, documentProperties.company.identifier), documentProperties.journal);
                if (string.IsNullOrEmpty(name))
                    name = documentProperties.journal.Code;

                string group = ComputeGroup(documentProperties.bookYear);

                if (documentProperties.cache != null)
                {
                    var folderCache = documentProperties.cache.Get(name, group, folderType.Value);
                    if (folderCache != null)
                        return folderCache.folder;
                }

                var folder = Folder.GetOrCreate(connection, name, folderType.Value, group);

                if (folder != null && documentProperties.cache != null)
                    documentProperties.cache.Add(new ConnectCache.FolderCache(name, group, folderType.Value, folder));

                return folder;
            }

            /// <summary>
            /// Moves the document into the garbage folder; nothing is moved without a garbage
            /// folder.
            /// </summary>
            public static bool MoveToGarbage(Connection connection, OMDocument document, OMFolder garbage)
            {
                if (garbage == null)
                    return false;

                var documentDAO = new DocumentDAO(connection);

                if (!documentDAO.Move(document.id, garbage.id))
                {
                    Logger.Error<Connect>(new Logger.Log("message", "Cannot move the document {document.name} to the garbage folder.".Replace("{document.name}", document.name)).AddValue("document_id", document.id.ToString()));
                    return false;
                }

                Logger.Info<Connect>(new Logger.Log("message", "The document {document.name} has been moved to the garbage folder.".Replace("{document.name}", document.name)).AddValue("document_id", document.id.ToString()));
                return true;
            }
        }
    }
}
