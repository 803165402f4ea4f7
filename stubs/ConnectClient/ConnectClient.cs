// Stand-in for the Connect service client library that 004 (Connect.cs, PriteRix.Token.cs) creates by
// its full name. Only the members the code calls. Until it talks to the local Connect stand-in server,
// every service call returns a failed Result saying the service is not reached.
using System.Collections.Generic;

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
        private string baseUrl = "";
        private string clientId = "";
        private string clientSecret = "";
        private int application;
        private string accessToken = "";
        private string tokenType = "";
        private string companyId = "";

        public WinBooksConnect() { }
        public WinBooksConnect(string baseUrl) { this.baseUrl = baseUrl; }

        public string GetDefaultLogin() { return ""; }
        public string GetDefaultPassword() { return ""; }
        public string GetDefaultCompanyId() { return ""; }
        public void SetApplication(int application) { this.application = application; }
        public void SetClientId(string clientId) { this.clientId = clientId; }
        public void SetClientSecret(string clientSecret) { this.clientSecret = clientSecret; }

        public Result SetAccessToken(string accessToken, string tokenType, int expiresIn)
        {
            this.accessToken = accessToken;
            this.tokenType = tokenType;
            return NotReached();
        }

        public Result SetAccessTokenAndBaseUrl(string accessToken, string tokenType, int expiresIn, string baseUrl)
        {
            this.baseUrl = baseUrl;
            return SetAccessToken(accessToken, tokenType, expiresIn);
        }

        public Result Login(string login, string password) { return NotReached(); }
        public Result Logout() { return NotReached(); }
        public Result GetCompanies() { return NotReached(); }
        public Result ConnectToCompany(string companyId) { this.companyId = companyId; return NotReached(); }
        public Result DocumentIdExists(string documentId) { return NotReached(); }
        public Result SoftDeleteInvoice(string documentId) { return NotReached(); }
        public Result CombineDocuments(string documentId, string otherDocumentId) { return NotReached(); }
        public Result UpdateDocumentBasic(string documentId, string status, string dueDate, string amount, string vatNo, string companyName) { return NotReached(); }
        public Result UpdateDocumentByQueryString(string queryString) { return NotReached(); }
        public Result UpdatePageOcr(string pageId, string ocr) { return NotReached(); }
        public Result UploadPage(string fileName, string documentId, int position, string ocr) { return NotReached(); }
        public Result UploadInvoiceWithoutFile(string queryString) { return NotReached(); }
        public Result UploadBankStatementWithoutFile(string queryString) { return NotReached(); }
        public Result UploadBankStatementFileByQueryString(string queryString) { return NotReached(); }
        public Result UpdateBankStatementFileByQueryString(string queryString) { return NotReached(); }
        public Result UploadPayslipFileWithoutFile(string queryString) { return NotReached(); }
        public Result UploadPayslipFileByQueryString(string queryString) { return NotReached(); }
        public Result UpdatePayslipFileByQueryString(string queryString) { return NotReached(); }
        public Result UploadReportFileWithoutFile(string queryString) { return NotReached(); }
        public Result UploadReportFileByQueryString(string queryString) { return NotReached(); }
        public Result UpdateReportFileByQueryString(string queryString) { return NotReached(); }

        private Result NotReached()
        {
            // 503 is none of the service's error codes, so Connect.GetErrorMessage passes this text on.
            return new Result { IsSuccess = false, ErrorCode = 503, ErrorMessage = "The Connect service is not reached." };
        }
    }
}
