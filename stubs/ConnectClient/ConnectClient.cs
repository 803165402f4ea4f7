// Stand-in for the Connect service client library that 004 (Connect.cs, PriteRix.Token.cs) creates by
// its full name. Only the members the code calls. Each call is a real HTTP call to the Connect service
// (the local stand-in server): sign-in, token, companies, documents and their page files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace WinBooksConnect
{
    public class Company
    {
        public string name;
    }

    public class Companies
    {
        private readonly List<Company> items = new List<Company>();
        public int Count() { return items.Count; }
        public Company Item(int index) { return items[index]; }
        internal void Add(Company company) { items.Add(company); }
    }

    public class Result
    {
        public bool IsSuccess { get; set; }
        public int ErrorCode { get; set; } = -1;
        public string ErrorMessage { get; set; } = "";
        public string Id { get; set; } = "";
        public Companies Companies { get; set; } = new Companies();
    }

    public class WinBooksConnect
    {
        // Document types as 004 names them (Connect.CONNECT_*).
        private const int Report = 0, BankStatement = 1, Payslip = 2, Invoice = 5;

        // The Connect host of the program's configuration, used when no base url is given.
        private string baseUrl = "http://127.0.0.1:8123/";
        private string accessToken = "";

        public string GetDefaultLogin() { return ""; }
        public string GetDefaultPassword() { return ""; }
        public string GetDefaultCompanyId() { return ""; }
        // The service checks neither the application nor the client id and secret.
        public void SetApplication(int application) { }
        public void SetClientId(string clientId) { }
        public void SetClientSecret(string clientSecret) { }

        /// <summary>
        /// The token is checked by reading the user's profile with it.
        /// </summary>
        public Result SetAccessToken(string accessToken, string tokenType, int expiresIn)
        {
            this.accessToken = accessToken;
            return Call("GET", "profile", null, out _);
        }

        public Result SetAccessTokenAndBaseUrl(string accessToken, string tokenType, int expiresIn, string baseUrl)
        {
            this.baseUrl = baseUrl;
            return SetAccessToken(accessToken, tokenType, expiresIn);
        }

        public Result Login(string login, string password)
        {
            var result = Call("POST", "auth/login", new JObject { ["username"] = login, ["password"] = password }, out var reply);
            if (result.IsSuccess)
                accessToken = (string)reply["access_token"];
            return result;
        }

        public Result Logout() { return Call("POST", "auth/logout", null, out _); }

        public Result GetCompanies()
        {
            var result = Call("GET", "v1/companies", null, out var reply);
            if (result.IsSuccess)
                foreach (var company in reply)
                    result.Companies.Add(new Company { name = (string)company["name"] });
            return result;
        }

        /// <summary>
        /// The company is given by its id or by its identifier.
        /// </summary>
        public Result ConnectToCompany(string companyId)
        {
            if (!int.TryParse(companyId, out _))
            {
                var result = Call("GET", "v1/companies?identifier=" + Uri.EscapeDataString(companyId ?? ""), null, out var reply);
                if (!result.IsSuccess)
                    return result;
                if (!reply.Any())
                    return new Result { ErrorCode = 5, ErrorMessage = "The company doesn't exist." };
                companyId = (string)reply[0]["id"];
            }
            return Call("POST", "v1/companies/" + companyId + "/select", null, out _);
        }

        public Result DocumentIdExists(string documentId) { return Call("GET", "v1/documents/" + documentId, null, out _); }
        public Result SoftDeleteInvoice(string documentId) { return Call("DELETE", "v1/documents/" + documentId, null, out _); }

        /// <summary>
        /// The pages of the other document move into the document.
        /// </summary>
        public Result CombineDocuments(string documentId, string otherDocumentId)
        {
            return Call("POST", "v1/documents/" + documentId + "/combine", new JObject { ["document_id"] = otherDocumentId }, out _);
        }

        /// <summary>
        /// Only the values given are changed.
        /// </summary>
        public Result UpdateDocumentBasic(string documentId, string status, string dueDate, string amount, string vatNo, string companyName)
        {
            var fields = new JObject();
            if (!string.IsNullOrEmpty(status))
                fields["status"] = int.Parse(status);
            if (!string.IsNullOrEmpty(dueDate))
                fields["due_date"] = dueDate;
            if (!string.IsNullOrEmpty(amount))
                fields["amount"] = amount;
            if (!string.IsNullOrEmpty(vatNo))
                fields["vat_numbers"] = vatNo;
            if (!string.IsNullOrEmpty(companyName))
                fields["third_name"] = companyName;
            return Call("PUT", "v1/documents/" + documentId, fields, out _);
        }

        public Result UpdateDocumentByQueryString(string queryString) { return Update(queryString, null); }

        public Result UpdatePageOcr(string pageId, string ocr)
        {
            return new Result { ErrorCode = 14, ErrorMessage = "The service keeps no OCR data of a page." };
        }

        /// <summary>
        /// The file is added as the document's last page; the Result's Id is the page's id.
        /// </summary>
        public Result UploadPage(string fileName, string documentId, int position, string ocr)
        {
            var result = Call("POST", "v1/documents/" + documentId + "/pages?name=" + Uri.EscapeDataString(Path.GetFileName(fileName)), File.ReadAllBytes(fileName), out var reply);
            if (result.IsSuccess)
                result.Id = (string)reply["id"];
            return result;
        }

        public Result UploadInvoiceWithoutFile(string queryString) { return Upload(queryString, Invoice, false); }
        public Result UploadBankStatementWithoutFile(string queryString) { return Upload(queryString, BankStatement, false); }
        public Result UploadBankStatementFileByQueryString(string queryString) { return Upload(queryString, BankStatement, true); }
        public Result UpdateBankStatementFileByQueryString(string queryString) { return Update(queryString, BankStatement); }
        public Result UploadPayslipFileWithoutFile(string queryString) { return Upload(queryString, Payslip, false); }
        public Result UploadPayslipFileByQueryString(string queryString) { return Upload(queryString, Payslip, true); }
        public Result UpdatePayslipFileByQueryString(string queryString) { return Update(queryString, Payslip); }
        public Result UploadReportFileWithoutFile(string queryString) { return Upload(queryString, Report, false); }
        public Result UploadReportFileByQueryString(string queryString) { return Upload(queryString, Report, true); }
        public Result UpdateReportFileByQueryString(string queryString) { return Update(queryString, Report); }

        /// <summary>
        /// A document of the type with the fields of the query string, its name the file_name;
        /// withFile adds the file at file_path as its page. The Result's Id is the document's id.
        /// </summary>
        private Result Upload(string queryString, int type, bool withFile)
        {
            var fields = Fields(queryString);
            fields["name"] = fields["file_name"];
            fields["type"] = type;
            var result = Call("POST", "v1/documents", fields, out var reply);
            if (!result.IsSuccess)
                return result;
            string id = (string)reply["id"];
            if (withFile)
                result = UploadPage((string)fields["file_path"], id, -1, "");
            result.Id = id;
            return result;
        }

        /// <summary>
        /// The document named by document_id takes the other fields of the query string.
        /// </summary>
        private Result Update(string queryString, int? type)
        {
            var fields = Fields(queryString);
            if (type != null)
                fields["type"] = type;
            var result = Call("PUT", "v1/documents/" + (string)fields["document_id"], fields, out _);
            result.Id = (string)fields["document_id"];
            return result;
        }

        /// <summary>
        /// Reads the [#name#]="value", list Connect.cs builds; a [...] value becomes the list of its
        /// non-blank quoted items.
        /// </summary>
        private static JObject Fields(string queryString)
        {
            var fields = new JObject();
            foreach (Match field in Regex.Matches(queryString, "\\[#(\\w+)#\\]=(\\[.*?\\]|\"[^\"]*\")(?=,\\[#|$)"))
            {
                string value = field.Groups[2].Value;
                if (value.StartsWith("["))
                    fields[field.Groups[1].Value] = new JArray(value.Trim('[', ']').Split('"', ',').Select(item => item.Trim()).Where(item => item != ""));
                else
                    fields[field.Groups[1].Value] = value.Substring(1, value.Length - 2);
            }
            return fields;
        }

        /// <summary>
        /// A byte[] body is sent as a file, any other as JSON. A refusal gives the service's code
        /// and message; a service not reached, 503 (none of the service's codes, so Connect's
        /// GetErrorMessage passes the message on).
        /// </summary>
        private Result Call(string method, string path, object body, out JToken reply)
        {
            var result = new Result();
            var sent = ObdaLin.Connect.SDK.Client.Tools.Result.Send(method, new Uri(baseUrl.TrimEnd('/') + "/" + path), accessToken, body);
            reply = null;
            result.IsSuccess = sent.status != 0 && (int)sent.status < 400;
            if (sent.status == 0)
            {
                result.ErrorCode = 503;
                result.ErrorMessage = sent.result;
                return result;
            }
            reply = string.IsNullOrEmpty(sent.result) ? null : JToken.Parse(sent.result);
            if (!result.IsSuccess)
            {
                result.ErrorCode = (int?)reply?["code"] ?? (int)sent.status;
                result.ErrorMessage = (string)reply?["message"] ?? sent.status.ToString();
            }
            return result;
        }
    }
}
