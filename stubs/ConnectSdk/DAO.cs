// Stands in for the Connect service's client library: the data access objects for companies,
// folders, documents and pages, each call an HTTP request to the Connect service.
using System.Collections.Generic;
using System.IO;
using ObdaLin.Connect.SDK.Client.OM;
using ObdaLin.Connect.SDK.Client.Tools;

namespace ObdaLin.Connect.SDK.Client.DAO
{
    public class IDAO
    {
        protected Connection connection;

        /// <summary>
        /// The error of the last call, null when it succeeded.
        /// </summary>
        public ApiError Error;

        public IDAO(Connection connection)
        {
            this.connection = connection;
        }

        /// <summary>
        /// The reply read as T on a 2xx status; otherwise null with Error set.
        /// </summary>
        protected T Send<T>(string method, Url url, object body = null) where T : class
        {
            var result = connection.Query(method, url.ToUri(), body);
            Error = (int)result.status / 100 == 2 ? null : result.Value<ApiError>() ?? new ApiError { message = result.result, code = (int)result.status };
            return Error == null ? result.Value<T>() : null;
        }
    }

    public class CompanyDAO : IDAO
    {
        public CompanyDAO(Connection connection) : base(connection)
        {
        }

        /// <summary>
        /// All the companies by name; search, sort and order are not applied.
        /// </summary>
        public List<Company> List(string search, string sort, string order)
        {
            return Send<List<Company>>("GET", new Url(connection, "v1/companies"));
        }

        public Company Get(string identifier)
        {
            var url = new Url(connection, "v1/companies");
            url.Add("identifier", identifier);
            var list = Send<List<Company>>("GET", url);
            return list != null && list.Count > 0 ? list[0] : null;
        }

        /// <summary>
        /// Selects the company the next folder and document calls of this session apply to.
        /// </summary>
        public bool Set(int company_id)
        {
            return Send<Company>("POST", new Url(connection, "v1/companies/" + company_id + "/select")) != null;
        }
    }

    public class FolderDAO : IDAO
    {
        public FolderDAO(Connection connection) : base(connection)
        {
        }

        public Folder Get(string name, int type, string group, int system)
        {
            var url = new Url(connection, "v1/folders");
            url.Add("name", name);
            url.Add("type", type);
            url.Add("group", group ?? "");
            url.Add("system", system);
            var list = Send<List<Folder>>("GET", url);
            return list != null && list.Count > 0 ? list[0] : null;
        }

        public Folder Create(string name, int type, string group, int system)
        {
            return Send<Folder>("POST", new Url(connection, "v1/folders"), new { name, type, group = group ?? "", system });
        }
    }

    public class DocumentDAO : IDAO
    {
        public DocumentDAO(Connection connection) : base(connection)
        {
        }

        public Document Create(Document document)
        {
            return Send<Document>("POST", new Url(connection, "v1/documents"), document);
        }

        /// <summary>
        /// The document with its pages.
        /// </summary>
        public Document Get(int document_id)
        {
            return Send<Document>("GET", new Url(connection, "v1/documents/" + document_id));
        }

        public bool Move(int document_id, int folder_id)
        {
            return Send<Document>("PUT", new Url(connection, "v1/documents/" + document_id), new { folder_id }) != null;
        }

        /// <summary>
        /// Uploads the file as the document's next page; the page returned carries its id and the
        /// file's hash.
        /// </summary>
        public Page AddPage(int document_id, string path)
        {
            var url = new Url(connection, "v1/documents/" + document_id + "/pages");
            url.Add("name", Path.GetFileName(path));
            return Send<Page>("POST", url, File.ReadAllBytes(path));
        }
    }
}
