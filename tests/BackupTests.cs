using System.IO;
using System.Linq;
using System.Xml.Linq;
using Ionic.Zip;
using Xunit;

namespace Tests
{
    public class BackupTests
    {
        // The entry names of the outer zip, of the @CIE@ zip inside it, and the Signature.xml beside it.
        private static (string[] outer, string[] inner, XDocument signature) ReadBackup(string file)
        {
            // Extracting writes each entry into a memory stream and leaves the stream's position
            // at its end, so both positions are set back to 0 before ZipFile.Read and
            // XDocument.Load read them.
            using (var zip = ZipFile.Read(file))
            using (var cie = new MemoryStream())
            using (var signature = new MemoryStream())
            {
                zip["@CIE@DEMO.zip"].Extract(cie);
                zip["Signature.xml"].Extract(signature);
                cie.Position = signature.Position = 0;
                // The entry names are copied into arrays and the XML is loaded before the using
                // blocks dispose the streams and zips.
                using (var inner = ZipFile.Read(cie))
                    return (zip.EntryFileNames.ToArray(), inner.EntryFileNames.ToArray(), XDocument.Load(signature));
            }
        }

        [Fact]
        public void CreateBackupZipsTablesDocumentsAndSignature()
        {
            var priteRix = Sample.Open(out var root);
            Assert.Equal(1, priteRix.OpenBookYear());
            // The folder passed as the fourth argument of CreateBackup holds one file.
            Directory.CreateDirectory(root + "/processed");
            File.WriteAllText(root + "/processed/invoice.xml", "<Invoice/>");

            var file = priteRix.CreateBackup(root + "/backup", false, true, root + "/processed");
            // The last entry of Result holds the backup's status, and CreateBackup returns the
            // path of the archive.
            Assert.True(priteRix.Result.Last().Status);
            Assert.EndsWith(".ZIP", file);
            var (outer, inner, signature) = ReadBackup(file);
            // The outer names are sorted before comparing, so only the set of entries is checked
            // and not their order in the zip.
            Assert.Equal(new[] { "@CIE@DEMO.zip", "Signature.xml" }, outer.OrderBy(n => n));
            Assert.Contains("DEMO_PARAM.DBF", inner);
            Assert.Contains("@SCANDBK@DEMO.zip", inner);
            Assert.Contains("@SCANWAIT@DEMO.zip", inner);
            // A scanned document of purchase 250002 is stored under Document/<year>/<journal>/.
            Assert.Contains("Document/2025/ACH/ACH_02_250002_00.pdf", inner);
            Assert.Equal("Demo company", signature.Descendants("Folder").Single().Attribute("Name").Value);
            // The book years in the signature are expected newest first.
            Assert.Equal(new[] { "2025", "2024" }, signature.Descendants("BookYear").Select(b => b.Element("Name").Value));
            Assert.Equal("True", signature.Descendants("ScanWait").Single().Value);
        }

        [Fact]
        public void CreateBackupViewZipsTheTablesWithoutDocuments()
        {
            var priteRix = Sample.Open(out var root);
            Assert.Equal(1, priteRix.OpenBookYear());

            var (outer, inner, signature) = ReadBackup(priteRix.CreateBackupView(root + "/view"));
            Assert.Contains("DEMO_ACT.DBF", inner);
            // The view holds tables only: no entry name starts with Document/.
            Assert.DoesNotContain(inner, n => n.StartsWith("Document/"));
            Assert.Equal("False", signature.Descendants("ScanWait").Single().Value);
        }

        [Fact]
        public void CreateBackupIsRefusedWhileParamIsHeldOpenElsewhere()
        {
            var priteRix = Sample.Open(out var root);
            Assert.Equal(1, priteRix.OpenBookYear());
            // FileShare.ReadWrite lets other readers and writers in, yet the handle stays open for
            // the whole CreateBackup call.
            using (File.Open(root + "/DEMO/DEMO_PARAM.DBF", FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                Assert.Equal("", priteRix.CreateBackup(root + "/backup"));
            // The refusal is reported as error 0005, CreateBackup returns "", and the backup
            // folder is never created, so the check comes before anything is written.
            Assert.Equal("0005", priteRix.Result.Last().ErrorCode);
            Assert.False(Directory.Exists(root + "/backup"));
        }
    }
}
