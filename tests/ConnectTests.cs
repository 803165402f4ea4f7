using System;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class ConnectTests : IDisposable
    {
        readonly ConnectServer.Server server = new ConnectServer.Server();
        readonly string data = PdfTests.TempFolder();
        readonly PriteRix.PriteRix priteRix;
        readonly string root;

        /// <summary>
        /// The Connect stand-in started in-process, and the sample company given its url and a
        /// token from the server's login, as the program does.
        /// </summary>
        public ConnectTests()
        {
            server.Start(0, data, null);
            var login = JObject.Parse(Post("auth/login", "{\"username\":\"accountant\",\"password\":\"secret\"}"));
            priteRix = Sample.Open(out root);
            priteRix.InitConnect(server.Url, "", "");
            priteRix.SetConnectToken((string)login["access_token"], (string)login["token_type"], (int)login["expires_in"]);
        }

        public void Dispose()
        {
            priteRix.CloseDossier();
            server.Stop();
        }

        string Post(string path, string body)
        {
            using (var client = new WebClient { Proxy = null })
            {
                client.Headers["Content-Type"] = "application/json";
                return client.UploadString(server.Url + path, body);
            }
        }

        [Fact]
        public void CompaniesInConnectListsTheServersCompanies()
        {
            Assert.Equal("list of retrieve company : ##Demo company#Other company", priteRix.CompaniesInConnect());
        }

        /// <summary>
        /// The purchase 250002 (three pages in one PDF) becomes an invoice document of the company
        /// DEMO with the PDF as its page, and the PDF's sidecar xml keeps the document's id.
        /// </summary>
        [Fact]
        public void UpdateFileCOTUploadsTheEntrysArchive()
        {
            string error = "";
            Assert.Equal(1, priteRix.OpenBookYear("2025"));
            Assert.Equal(0, priteRix.Connect.UpdateFileCOT(ref error, "ACH", "0", "250002", "2", "02", "", true, false, "", "", "", PriteRix.Connect.CONNECT_Invoice));

            var document = (JObject)JArray.Parse(File.ReadAllText(Path.Combine(data, "documents.json"))).Single();
            Assert.Equal(1, (int)document["company_id"]);
            Assert.Equal("ACH_02_250002_00", (string)document["name"]);
            Assert.Equal(5, (int)document["type"]);
            Assert.Equal("36300", (string)document["amount"]);
            var page = document["pages"].Single();
            Assert.Equal("ACH_02_250002_00.pdf", (string)page["file"]["name"]);
            Assert.True(File.Exists(Path.Combine(data, "files", page["id"] + ".pdf")));
            string pageId = "", ocr = "";
            Assert.Equal((string)document["id"], priteRix.Connect.GetWinBooksConnectInfo(root + "/DEMO/Document/2025/ACH/ACH_02_250002_00.pdf", ref pageId, ref ocr));
            Assert.Equal((string)page["id"], pageId);
        }
    }
}
