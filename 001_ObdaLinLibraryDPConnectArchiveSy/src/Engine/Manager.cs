/*
 * Synchronizes the pages of one archived document into the Connect company that matches a folder
 * code, starting from the path of one of its files. Update checks its inputs, loads the company
 * with its local folder information and selects it on the connection. It then resolves the book
 * year by letter and the journal named in the file name, gathers every sibling file that shares
 * the document's clean name, and passes them to a new Synchronizer. Any missing piece makes it
 * return false.
 */
using ObdaLin.Connect.SDK.Client;
using ObdaLin.Library.DP.Connect.ArchiveSync.DAO;
using ObdaLin.Library.DP.Connect.ArchiveSync.Tools;
using ObdaLin.Library.DP.Connect.ArchiveSync.Obdalin;
using ObdaLin.Library.DP.Pdf.Tools;

namespace ObdaLin.Library.DP.Connect.ArchiveSync.Engine
{
    public class Manager
    {
        /// <summary>
        /// Update a single file from path
        /// </summary>
        /// <param name="folderCode"></param>
        /// <param name="bookYearLetter"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool Update(Classic classicWrapper, Connection connection, string tempDirectory, string folderCode, string bookYearLetter, string path)
        {
            // No classic object
            if (classicWrapper == null)
            {
                return false;
            }

            // No connection
            if (connection == null)
            {
                return false;
            }

            if (string.IsNullOrEmpty(path))
            {
                return false;
            }

            // This DAO fills cpy.Informations from the wrapper, and GetBookYear below reads from
            // it.
            CompanyDAO cDao = new CompanyDAO(connection, classicWrapper);
            OM.Company cpy = cDao.Get(folderCode);
            if (cpy == null)
            {
                return false;
            }

            // Set the connect's company
            if (!cDao.Set(cpy.id))
            {
                return false;
            }

            // Compute the folder informations
            NameInfo nameInfo = NameInfo.FromPath(path);
            // NameInfo is null for a path it cannot parse, and that case ends in false.
            if (nameInfo != null)
            {
                PriteRix.Bookyear bookyear = Classic.GetBookYear(cpy.Informations, bookYearLetter);
                if (bookyear == null)
                {
                    return false;
                }

                PriteRix.Journal journal = Classic.GetJournal(bookyear, nameInfo.Journal);
                if (journal == null)
                {
                    return false;
                }

                // Get all splitted files
                // On Mono the names come back joined with '/', which FSTools does not split.
                string[] splittedFiles = System.Array.ConvertAll(System.IO.Directory.GetFiles(FSTools.AddBackSlash(FSTools.GetRoot(path)), nameInfo.NameClean + "_*"), f => FSTools.AddBackSlash(FSTools.GetRoot(path)) + System.IO.Path.GetFileName(f));
                // The pattern NameClean + "_*" matches only files in the same directory whose
                // names continue with an underscore; sorting hands them to the synchronizer in
                // name order.
                System.Array.Sort(splittedFiles);

                Synchronizer synchornizer = new Synchronizer(classicWrapper, tempDirectory);

                // Called with the flag false and with no garbage folder and no cache, unlike the
                // per-journal pass, and its result becomes Update's result.
                return synchornizer.Synchronize(connection, cpy, bookyear, journal, new System.Collections.Generic.List<string>(splittedFiles), false, null, null);
            }
            return false;
        }
    }
}
