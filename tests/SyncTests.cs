/*
 * Runs archive synchronisation against a Connect server started inside each test and logs in as a
 * seed user. The main test calls Synchronize three times on the same Synchronizer. The first run
 * is cancelled, the second uploads the archive and writes the returned ids into each page's XML,
 * and the third finds that nothing is new and moves a deleted document to the garbage folder. Each
 * server is stopped in a finally block. The other tests check helpers used along the way: the
 * page-XML repair, the structured-reference check, and the Classic conversions of bank, period,
 * amount and date values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ObdaLin.Connect.SDK.Client;
using ObdaLin.Connect.SDK.Client.DAO;
using ObdaLin.Connect.SDK.Client.Tools;
using ObdaLin.Library.DP.Connect.ArchiveSync.Engine;
using ObdaLin.Library.DP.Connect.ArchiveSync.Obdalin;
using ObdaLin.Library.DP.Connect.ArchiveSync.Tools;
using ObdaLin.Library.DP.Connect.ArchiveSync.Xml;
using Xunit;
using Company = ObdaLin.Library.DP.Connect.ArchiveSync.OM.Company;

namespace Tests
{
    public class SyncTests
    {
        /// <summary>
        /// A Connect session of a seed user on a fresh stand-in server.
        /// </summary>
        static Connection Login(string root, out ConnectServer.Server server)
        {
            server = new ConnectServer.Server();
            // The Url is read only after Start; it serves both the Authentication and the login
            // request.
            server.Start(0, root + "/connect", null);
            var auth = new Authentication(server.Url, "", "", "accountant", "secret");
            // The token is obtained by posting the same credentials to auth/login and is stored on
            // the Authentication before the Connection is built from it.
            auth.access_token = Result.Send("POST", new Uri(server.Url + "auth/login"), null, new { username = "accountant", password = "secret" }).Value<AuthResponse>().access_token;
            return new Connection(auth);
        }

        [Fact]
        public void SynchronizeUploadsTheArchiveAndMovesWhatIsGoneToTheGarbage()
        {
            var root = Sample.Copy();
            var classic = Sample.OpenClassic(root, out var company);
            company.IsSelected = true;
            var connection = Login(root, out var server);
            try
            {
                var companies = new List<Company> { company };
                // Temporary files go under the sample copy, so nothing outside it is touched.
                var synchronizer = new Synchronizer(classic, root + "/temp");
                // Cancel stops the run before the first document
                synchronizer.Cancel.Value = true;
                synchronizer.Synchronize(connection, companies);
                // An empty listing shows that the cancelled run uploaded nothing.
                Assert.Empty(Connect.Document.List(connection, null, null, null));

                // 2025 has no archive folder for BNK, OD and SAL: logged and skipped
                synchronizer.Cancel.Value = false;
                synchronizer.Synchronize(connection, companies);
                var documents = Connect.Document.List(connection, null, null, null, null, null, false);
                // The names are sorted before comparing, so upload order does not matter.
                Assert.Equal(new[] { "ACH_01_250001", "ACH_02_250002", "VEN_01_250001", "VEN_02_250002", "VEN_12_240001" }, documents.Select(d => d.name).OrderBy(n => n));
                var multiPage = documents.Single(d => d.name == "ACH_02_250002");
                Assert.Equal(3, multiPage.pages.Count);
                var archive = root + "/DEMO/Document/2025/ACH/";
                var xPage = new XPage(archive + "ACH_02_250002_02.pdf.xml");
                Assert.True(xPage.Load());
                Assert.Equal(multiPage.id, xPage.DocumentId);
                // The file suffix _02 is a zero-based page index: ACH_02_250002_02 is pages[2],
                // the third of the three pages.
                Assert.Equal(multiPage.pages[2].id, xPage.PageId);
                // Exactly one file in DEMO must end in _COT.dbf, in any letter case.
                var cot = Directory.GetFiles(root + "/DEMO").Single(f => f.EndsWith("_COT.dbf", StringComparison.OrdinalIgnoreCase));
                // The synchronised document number 250002 must appear in that file.
                Assert.Contains("250002", File.ReadAllText(cot));

                // A second run uploads nothing new; a document gone from the archive goes to the garbage
                foreach (var file in Directory.GetFiles(archive, "ACH_01_250001*"))
                    File.Delete(file);
                // This is the third run on the same Synchronizer and server, so the ids written by
                // the second run are already in the page XMLs.
                synchronizer.Synchronize(connection, companies);
                var garbage = new FolderDAO(connection).Get("garbage", 0, "", 0);
                // The garbage folder holds only the deleted document.
                Assert.Equal("ACH_01_250001", Assert.Single(Connect.Document.List(connection, null, null, null, null, null, false, garbage.id)).name);
                // The total count is unchanged, so nothing new was uploaded on this run.
                Assert.Equal(documents.Count, Connect.Document.List(connection, null, null, null).Count);
                // The same page ids in the same order show that the multi-page document's pages
                // were kept and not replaced.
                Assert.Equal(multiPage.pages.Select(p => p.id), new DocumentDAO(connection).Get(multiPage.id).pages.Select(p => p.id));
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void ManagerUpdateNeedsTheFolderOpenedWithTheLicence()
        {
            var root = Sample.Copy();
            var classic = Sample.OpenClassic(root, out _);
            var connection = Login(root, out var server);
            try
            {
                // CompanyDAO opens the folder through OpenDossier, which Init's licence result refuses
                Assert.False(Manager.Update(classic, connection, root + "/temp", "DEMO", "2", root + "\\DEMO\\Document\\2025\\ACH\\ACH_01_250001_00.pdf"));
                Assert.Empty(Connect.Document.List(connection, null, null, null));
            }
            finally
            {
                server.Stop();
            }
        }

        [Fact]
        public void XmlReparatorEscapesTheSupplierNameSoThePageXmlLoads()
        {
            var path = Path.Combine(PdfTests.TempFolder(), "ACH_01_250001_00.pdf.xml");
            // The unescaped angle brackets inside the supplier name make this XML malformed until
            // it is repaired.
            File.WriteAllText(path, "<Document><AttributedSupplierName>Sample Supplier <G000001></AttributedSupplierName><SourceInformation><Connect><Document_Id>7</Document_Id></Connect></SourceInformation></Document>");
            var xPage = new XPage(path);
            Assert.True(xPage.Load());
            Assert.True(xPage.IsRepaired);
            // After the repair the document id is read from SourceInformation/Connect/Document_Id.
            Assert.Equal(7, xPage.DocumentId);
            // The repair is written back to the file on disk, not only applied in memory.
            Assert.Contains("Sample Supplier &lt;G000001&gt;", File.ReadAllText(path));
            // A name that is already escaped stays as it is while another one is repaired.
            File.WriteAllText(path, "<Document><AttributedSupplierName>Smith &amp; Sons</AttributedSupplierName><AttributedSupplierName>Sample <G1></AttributedSupplierName></Document>");
            Assert.True(global::Tools.XmlReparator.Repair(path));
            Assert.Contains(">Smith &amp; Sons<", File.ReadAllText(path));

            File.WriteAllText(path, "<Document><Comment>a < b</Comment></Document>");
            // A bare < inside another element is not repaired: Repair returns false.
            Assert.False(global::Tools.XmlReparator.Repair(path));
        }

        [Fact]
        public void VCSToolsChecksTheStructuredReference()
        {
            // Valid because the first ten digits, 1234567890, leave 2 after division by 97 (97 ×
            // 12727504 = 1234567888), which matches the check digits 02.
            Assert.True(VCSTools.IsValid("+++123/4567/89002+++", true));
            // The first ten digits, 0000000097, leave 0 after division by 97, and the check digits
            // 97 stand for that remainder.
            Assert.True(VCSTools.IsValid("000000009797", true));
            // The same digits with 03 fail because the remainder is 2.
            Assert.False(VCSTools.IsValid("+++123/4567/89003+++"));
            // With the second argument true, text that is not a structured reference is refused;
            // without it, free text such as INV 42 passes.
            Assert.False(VCSTools.IsValid("INV 42", true));
            Assert.True(VCSTools.IsValid("INV 42"));
        }

        [Fact]
        public void ClassicBankReferenceAndPeriodDate()
        {
            var classic = Sample.OpenClassic(Sample.Copy(), out _);
            // The last four digits of the IBAN, 5678, follow the bank name.
            Assert.Equal("Banque Exemple 5678", classic.ComputeBankReference("DEMO", new PriteRix.Journal { IBAN = "BE68073512345678", BIC = "SAMPBEBB" }));
            // A short IBAN with no BIC gives an empty reference.
            Assert.Equal("", classic.ComputeBankReference("DEMO", new PriteRix.Journal { IBAN = "BE680735" }));
            Assert.Equal("202502", Classic.GetPeriodDate(new PriteRix.Period { Name = "F\u00e9v 2025" }));
            Assert.Equal("", Classic.GetPeriodDate(new PriteRix.Period { Name = "Q1 2025" }));
            // Decimals are dropped, not rounded: 1234,56 gives 1234, not 1235. A dot used as a
            // thousands separator, as in 1.234,56, is ignored.
            Assert.Equal(1234, Classic.Convert.GetAmount("1234,56"));
            Assert.Equal(1234, Classic.Convert.GetAmount("1.234,56"));
            // Day/month/year becomes year-month-day, and an impossible date such as 31/02 gives an
            // empty string.
            Assert.Equal("2020-12-31", Classic.Convert.FormatDate("31/12/2020"));
            Assert.Equal("", Classic.Convert.FormatDate("31/02/2020"));
        }
    }
}
