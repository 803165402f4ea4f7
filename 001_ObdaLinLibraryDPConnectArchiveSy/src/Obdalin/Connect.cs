/*
 * Drives the ObdaLin Connect SDK for the archive sync. It classifies a journal into a document
 * type, folder type and status, fills an SDK document from DocumentProperties and creates it,
 * pages through document listings, and finds or creates folders. Create runs Bind first, and the
 * folder type that Bind returns picks the folder before DocumentDAO sends anything. IsAccounting,
 * Bind and GetFolderType share the same journal classification, so a change to one must be
 * mirrored in the others. The methods are static and keep no state between calls beyond what
 * callers pass in.
 */
using System;
using System.Collections.Generic;
using System.Net;
using ObdaLin.Library.DP.Connect.ArchiveSync.Tools;
using static ObdaLin.Connect.SDK.Client.Tools.JTools;
using ObdaLin.Connect.SDK.Client.OM;
using ObdaLin.Connect.SDK.Client.DAO;
using ObdaLin.Connect.SDK.Client;
using ObdaLin.Connect.SDK.Client.Tools;
using ObdaLin.Library.DP.Pdf.Tools;
using ObdaLin.Library.DP.Connect.ArchiveSync.OM;
using PriteRix;
using PriteRix.Classes;
using OMDocument = ObdaLin.Connect.SDK.Client.OM.Document;

namespace ObdaLin.Library.DP.Connect.ArchiveSync.Obdalin
{
    public partial class Connect
    {

        public partial class Document
        {
            /// <summary>
            /// Journal Type codes, compared after integer conversion. Both members equal 4, so the
            /// accounting cutoff in IsAccounting and the sale test in Bind use the same number.
            /// </summary>
            private enum JournalType
            {
                NON_ACCOUNTING = 4,
                SALE = 4
            }

            /// <summary>
            /// Journal Type2 code that marks a supplier journal when Type is not the sale code.
            /// </summary>
            private enum JournalType2
            {
                SUPPLIER = 8
            }

            /// <summary>
            /// Values written to the document's type field.
            /// </summary>
            private enum DocumentType
            {
                ACCOUNTING = 0,
                OTHER = 2,
                SUPPLIER = 3,
                SALE = 4
            }

            /// <summary>
            /// Values written to the document's status field: AUTOMATIC for accounting journals,
            /// UNREAD for every other kind.
            /// </summary>
            private enum DocumentStatus
            {
                AUTOMATIC = 2,
                UNREAD = 3
            }

            /// <summary>
            /// Folder type codes returned by Bind and GetFolderType. They match DocumentType except
            /// for accounting, which is 1 here and 0 there.
            /// </summary>
            private enum FolderType
            {
                ACCOUNTING = 1,
                OTHER = 2,
                SUPPLIER = 3,
                SALE = 4
            }

            private enum PaymentReferenceFormat
            {
                STRUCTURED = 0,
                PLAIN = 1
            }

            /// <summary>
            /// Builds a date-range label from the first and last period of the book year, or an
            /// empty string when there are no periods. MonthDeb must start with two digits and Year
            /// must convert to an int, otherwise Substring or Convert throws.
            /// </summary>
            public static string ComputeGroup(Bookyear bookYear)
            {
                string result = "";
                if (bookYear.Periods != null && bookYear.Periods.Count > 0)
                {
                    result += bookYear.Periods[0].Year + "-" + bookYear.Periods[0].MonthDeb.Substring(0, 2) + "-" + "01" + "->";
                    // The end day is the length of the last period's month. Example: a last period
                    // with Year "2024" and MonthDeb starting "02" gives "2024-02-" followed by
                    // FormatInt(2, 29), and then " (Name)".
                    result += bookYear.Periods[bookYear.Periods.Count - 1].Year + "-" + bookYear.Periods[bookYear.Periods.Count - 1].MonthDeb.Substring(0, 2) + "-" + FormatTools.FormatInt(2, DateTime.DaysInMonth(Convert.ToInt32(bookYear.Periods[bookYear.Periods.Count - 1].Year), Convert.ToInt32(bookYear.Periods[bookYear.Periods.Count - 1].MonthDeb.Substring(0, 2))));

                    result += " (" + bookYear.Name + ")";
                }

                return result;
            }

            /// <summary>
            /// Queries one document's batch endpoint. A 200 or 204 status gives false and a 404
            /// gives true; any other status gives null, leaving the answer undetermined.
            /// </summary>
            public static bool? IsDepManaged(Connection connection, int document_id)
            {
                var result = connection.Query(WebRequestMethods.Http.Get, new Uri(connection.Auth.host + "documents/" + document_id + "/batch"));

                switch (result.status)
                {
                    case HttpStatusCode.OK:
                        return false;
                    case HttpStatusCode.NoContent:
                        return false;
                    case HttpStatusCode.NotFound:
                        return true;
                    default:
                        return null;
                }
            }

            /// <summary>
            /// Pages through v1/documents using the cursor returned with each page. Results are
            /// appended to the given list, or to a new one when none is passed, and that list is
            /// returned.
            /// </summary>
            public static List<OMDocument> List(Connection connection, int? status, int? type, int? depStatus, List<OMDocument> list = null, Cancel cancel = null, bool minimal = true, int? folder_id = null)
            {
                Array<OMDocument> documents;
                Result result;
                Url url;

                // The first request starts at cursor 0, and each page asks for up to 100
                // documents.
                int cursor = 0;
                int limit = 100;

                if (list == null)
                    list = new Array<OMDocument>();

                // The loop ends on a non-OK status, an unparsable body (which is logged), an empty
                // page, a cancel request or a page with no next cursor. In each case the documents
                // gathered so far are returned.
                while (true)
                {
                    url = new Url(connection, "v1/documents");
                    url.Add("status", status);
                    url.Add("type", type);

                    // minimal is sent only when it is true; false is expressed by leaving the
                    // parameter out.
                    if (minimal)
                        url.Add("minimal", minimal);

                    url.Add("cursor", cursor);
                    url.Add("limit", limit);

                    if (folder_id.HasValue)
                        url.Add("folder_id", folder_id.Value);

                    if (depStatus.HasValue == true)
                        url.Add("dep_status", depStatus.Value);

                    result = connection.Query(WebRequestMethods.Http.Get, url.ToUri());

                    if (result.status != HttpStatusCode.OK)
                        break;

                    documents = result.Array<OMDocument>();

                    if (documents == null)
                    {
                        Logger.Error<Connect>(new Logger.Log("message", "Error while listing the documents from connect.").AddValue("payload", result.result));
                        break;
                    }

                    if (documents.Count == 0)
                        break;

                    // Cancel is checked after a page arrives but before it is added, so that
                    // page's documents are dropped.
                    if (cancel != null && cancel.Value == true)
                        return list;

                    // The type filter is applied again locally, so only documents whose type
                    // matches are kept even if the server returns others.
                    if (type.HasValue)
                    {
                        for (int i = 0; i < documents.Count; i++)
                        {
                            if (documents[i].type == type.Value)
                                list.Add(documents[i]);
                        }
                    }
                    else
                    {
                        list.AddRange(documents);
                    }

                    // A page with no next cursor is the last one.
                    if (documents.Cursor.next.HasValue == false)
                        break;

                    cursor = documents.Cursor.next.Value;
                }

                return list;
            }

            /// <summary>
            /// Fills a new SDK document through Bind, sets its unread flag, assigns it to the
            /// folder that GetFolder returns for Bind's folder type, and posts it through
            /// DocumentDAO. Returns the created document, or null after logging the journal, book
            /// year, company and name when the folder or the creation fails.
            /// </summary>
            public static OMDocument Create(Classic wbClassic, Connection connection, DocumentProperties documentProperties, bool unread)
            {
                var document = new OMDocument();

                var type = Bind(documentProperties, document);

                if (type.HasValue == false)
                {
                    Logger.Error<Connect>(new Logger.Log("message", "Cannot create the document {document.name} on ObdaLin Connect, the journal has no type.".Replace("{document.name}", documentProperties.nameInfo.NameClean)).AddValue("journal_code", documentProperties.journal.Code).AddValue("bookyear_name", documentProperties.bookYear.Name).AddValue("company_identifier", documentProperties.company.identifier).AddValue("document_name", documentProperties.nameInfo.NameClean));
                    return null;
                }

                document.unread = unread;

                // The folder type returned by Bind selects the target folder. A null folder aborts
                // before anything is sent to Connect.
                var folder = GetFolder(wbClassic, connection, documentProperties, type);
                if (folder == null)
                {
                    Logger.Error<Connect>(new Logger.Log("message", "Cannot create the document {document.name} on ObdaLin Connect, the folder cannot be get or create.".Replace("{document.name}", documentProperties.nameInfo.NameClean)).AddValue("journal_code", documentProperties.journal.Code).AddValue("bookyear_name", documentProperties.bookYear.Name).AddValue("company_identifier", documentProperties.company.identifier).AddValue("document_name", documentProperties.nameInfo.NameClean));
                    return null;
                }

                var documentDAO = new DocumentDAO(connection);

                // folder_id is set before DocumentDAO.Create so the request carries the folder the
                // document belongs to.
                document.folder_id = folder.id;

                var response = documentDAO.Create(document);

                if (response == null)
                {
                    // The failure log carries the serialized document and, when the DAO recorded
                    // one, the Connect error message and code.
                    var log = new Logger.Log("message", "Cannot create the document {document.name} on ObdaLin Connect.".Replace("{document.name}", documentProperties.nameInfo.NameClean)).AddValue("journal_code", documentProperties.journal.Code).AddValue("bookyear_name", documentProperties.bookYear.Name).AddValue("company_identifier", documentProperties.company.identifier).AddValue("document_name", documentProperties.nameInfo.NameClean).AddValue("document_data", Serialize(document));

                    if (documentDAO.Error != null)
                    {
                        log.AddValue("connect_error", documentDAO.Error.message);
                        log.AddValue("connect_error_code", documentDAO.Error.code.ToString());
                    }

                    Logger.Error<Connect>(log);
                    return response;
                }

                Logger.Info<Connect>(new Logger.Log("message", "The document {document.name} has been created on ObdaLin Connect.".Replace("{document.name}", documentProperties.nameInfo.NameClean)).AddValue("journal_code", documentProperties.journal.Code).AddValue("bookyear_name", documentProperties.bookYear.Name).AddValue("company_identifier", documentProperties.company.identifier).AddValue("document_name", documentProperties.nameInfo.NameClean));
                return response;
            }

            /// <summary>
            /// Only a journal whose Type converts to an integer below 4 counts as accounting. A
            /// Type that yields no integer, or any value of 4 or more, does not. Example: "2" gives
            /// true, "4" gives false.
            /// </summary>
            public static bool IsAccounting(Journal journal)
            {
                var type = journal.Type;
                var type2 = Classic.Convert.GetInt(type);

                if (type2.HasValue == false || type2 >= (int)JournalType.NON_ACCOUNTING)
                    return false;

                return true;
            }

            /// <summary>
            /// Writes type, status, name, journal, period and document number onto the document and
            /// returns its folder type. It returns null only when document is null. Example: Type
            /// "6" with Type2 "8" is not accounting and not a sale, so it yields document type 3,
            /// folder type 3 and UNREAD.
            /// </summary>
            protected static int? Bind(DocumentProperties documentProperties, OMDocument document)
            {
                int? status = null;

                if (document == null)
                    return status;

                // The accounting block is needed in every branch because doc_nr, journal and
                // period are written to it below.
                if (document.accounting == null)
                    document.accounting = new OMDocument.Accounting();

                var type = Classic.Convert.GetInt(documentProperties.journal.Type);
                var type2 = Classic.Convert.GetInt(documentProperties.journal.Type2);

                int document_type;
                int document_status;

                if (!IsAccounting(documentProperties.journal))
                {
                    // Type 4 is tested first, so a journal with Type 4 and Type2 8 is classed as a
                    // sale, not a supplier.
                    if (type.HasValue && type.Value == (int)JournalType.SALE)
                    {
                        document_type = (int)DocumentType.SALE;
                        status = (int)FolderType.SALE;
                    }
                    else if (type2.HasValue && type2.Value == (int)JournalType2.SUPPLIER)
                    {
                        document_type = (int)DocumentType.SUPPLIER;
                        status = (int)FolderType.SUPPLIER;
                    }
                    else
                    {
                        document_type = (int)DocumentType.OTHER;
                        status = (int)FolderType.OTHER;
                    }

                    document_status = (int)DocumentStatus.UNREAD;
                }
                else
                {
                    status = (int)FolderType.ACCOUNTING;
                    document_type = (int)DocumentType.ACCOUNTING;

                    // Invoice fields are filled only for accounting journals that carry accounting
                    // information; otherwise any existing invoice is left as it is.
                    if (documentProperties.accounting_informations != null)
                    {
                        if (document.invoice == null)
                            document.invoice = new OMDocument.Invoice();

                        document.invoice.amount = Classic.Convert.GetAmount(documentProperties.accounting_informations.Amount);
                        document.invoice.currency = documentProperties.accounting_informations.Currency;
                        document.invoice.date = Classic.Convert.FormatDate(documentProperties.accounting_informations.DateDoc);
                        document.invoice.due_date = Classic.Convert.FormatDate(documentProperties.accounting_informations.DueDate);
                        document.invoice.payment_reference = documentProperties.accounting_informations.PaymentReference;
                        // A reference that passes VCSTools.IsValid with the strong check is marked
                        // STRUCTURED (0); anything else, including an empty reference, is marked
                        // PLAIN (1).
                        document.invoice.payment_reference_format = VCSTools.IsValid(documentProperties.accounting_informations.PaymentReference, true) ? (int)PaymentReferenceFormat.STRUCTURED : (int)PaymentReferenceFormat.PLAIN;
                        document.invoice.payment_status = documentProperties.accounting_informations.PaymentStatus;
                        document.invoice.reference = documentProperties.accounting_informations.Reference;
                        // third_name receives ThirdCode, the same value that is stored in
                        // accounting.third_code below.
                        document.invoice.third_name = documentProperties.accounting_informations.ThirdCode;

                        // The VAT number and bank account are set only when present, each as a
                        // one-element list that replaces any earlier list.
                        if (string.IsNullOrEmpty(documentProperties.accounting_informations.VATNo) == false)
                            document.invoice.vat_numbers = new List<OMDocument.VatNumber>() { new OMDocument.VatNumber(documentProperties.accounting_informations.VATNo) };

                        if (string.IsNullOrEmpty(documentProperties.accounting_informations.BankAccountIban) == false)
                            document.invoice.bank_accounts = new List<OMDocument.BankAccount>() { new OMDocument.BankAccount(documentProperties.accounting_informations.BankAccountIban, documentProperties.accounting_informations.BankAccountBic) };

                        document.accounting.third_code = documentProperties.accounting_informations.ThirdCode;
                    }

                    document_status = (int)DocumentStatus.AUTOMATIC;
                }

                document.status = document_status;
                document.type = document_type;

                // doc_nr is set only when NameInfo.Number has a value, which requires a non-empty
                // DocNumber.
                if (documentProperties.nameInfo.Number != null)
                    document.accounting.doc_nr = documentProperties.nameInfo.Number.Value;

                // The journal comes from the parsed file name and the period from the period
                // object's Name, so nameInfo and period must both be non-null.
                document.accounting.journal = documentProperties.nameInfo.Journal;
                document.accounting.period = documentProperties.period.Name;

                document.name = documentProperties.nameInfo.NameClean;

                return status;
            }


            /// <summary>
            /// Repeats Bind's classification but returns only the folder type (1 accounting, 4
            /// sale, 3 supplier, 2 other) and changes no document. Every branch returns a value,
            /// despite the nullable return type.
            /// </summary>
            public static int? GetFolderType(DocumentProperties documentProperties)
            {
                var type = Classic.Convert.GetInt(documentProperties.journal.Type);
                var type2 = Classic.Convert.GetInt(documentProperties.journal.Type2);

                if (!IsAccounting(documentProperties.journal))
                {
                    if (type.HasValue && type.Value == (int)JournalType.SALE)
                    {
                        return (int)FolderType.SALE;
                    }
                    else if (type2.HasValue && type2.Value == (int)JournalType2.SUPPLIER)
                    {
                        return (int)FolderType.SUPPLIER;
                    }
                    else
                    {
                        return (int)FolderType.OTHER;
                    }
                }
                else
                {
                    return (int)FolderType.ACCOUNTING;
                }
            }

            /// <summary>
            /// Scans the document's pages linearly for a matching id; document.pages must be
            /// non-null.
            /// </summary>
            public static bool IsPage(OMDocument document, int page_id)
            {
                for(int i = 0; i < document.pages.Count; i++)
                {
                    if (document.pages[i].id == page_id)
                        return true;
                }

                return false;
            }

        }

        public static class Folder
        {
            /// <summary>
            /// Passed as the system argument to both the lookup and the creation, so a folder
            /// created here is found by later lookups with the same name, type and group.
            /// </summary>
            private const int SYSTEM_NONE = 0;

            /// <summary>
            /// Looks a folder up by name, type and group, creates it only when the lookup returns
            /// null, and returns whatever Create returns.
            /// </summary>
            public static ObdaLin.Connect.SDK.Client.OM.Folder GetOrCreate(Connection connection, string name, int type, string group)
            {
                var folder_dao = new FolderDAO(connection);

                var folder = folder_dao.Get(name, type, group, SYSTEM_NONE);

                if (folder == null)
                    folder = folder_dao.Create(name, type, group, SYSTEM_NONE);

                return folder;
            }
        }
    }
}
