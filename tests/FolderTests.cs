/*
 * Checks how PriteRix reports the sample company's folder and book years, looks up a posted
 * document and bank names, and lists the rows UpdateCOTFile writes for synchronisation. It also
 * checks how it refuses an unknown book year, an unlicensed dossier and a folder without
 * parameters. Each refusal is checked through the return value together with the ErrorCode of the
 * last entry in Result, so a call's code has to be read before the next call appends another
 * entry.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    public class FolderTests
    {
        [Fact]
        public void FolderAndBookYearsComeFromParamAndDbk()
        {
            var priteRix = Sample.Open(out _);
            var folder = priteRix.GetFolderInformation();
            Assert.Equal("Demo company", folder.Name);
            Assert.Equal(new[] { "2024", "2025" }, folder.Bookyears.Select(b => b.Name));
            // Bookyears keeps the order of the names checked above, so index 1 is 2025.
            var periods = folder.Bookyears[1].Periods;
            Assert.Equal(14, periods.Count);
            Assert.Equal("99", periods.Last().Number);
            // In this order, Journals[1] on the next line is BNK.
            Assert.Equal(new[] { "ACH", "BNK", "OD", "SAL", "VEN" }, folder.Bookyears[0].Journals.Select(j => j.Code));
            Assert.Equal("BE48001123456727", folder.Bookyears[0].Journals[1].IBAN);

            // With no name given, the call opens 2025, as the next line shows; a successful open
            // returns 1.
            Assert.Equal(1, priteRix.OpenBookYear());
            Assert.Equal("2025", priteRix.GetBookyearInformation().Name);
            Assert.Equal(1, priteRix.OpenBookYear("2024"));
            Assert.Equal(1, priteRix.GetBookyearInformation().Number);
            // A lookup by name gives 2025 its number 2 while 2024 is the open year, so the lookup
            // doesn't depend on which year is open.
            Assert.Equal(2, priteRix.GetBookyearInformation("2025").Number);
            Assert.Equal(-4, priteRix.OpenBookYear("1999"));
            Assert.Equal("0032", priteRix.Result.Last().ErrorCode);
        }

        [Fact]
        public void AccountingInformationAndBankNameOfAPostedDocument()
        {
            var priteRix = Sample.Open(out _, "2025");
            var info = priteRix.GetAccountingInformation("ACH", "250001", "2", "01");
            // Only the part before the decimal point is compared, so the check doesn't depend on
            // how many decimals Amount carries.
            Assert.Equal("12100", info.Amount.Split('.')[0]);
            Assert.Equal("Gamma Supplies", info.RefAccountName);
            Assert.Equal("0403170701", info.VATNo);
            Assert.Equal("BE22068223344547", info.BankAccountIban);
            // A document number that isn't posted gives null.
            Assert.Null(priteRix.GetAccountingInformation("ACH", "999999", "2", "01"));

            Assert.Equal("Banque Exemple", priteRix.GetBankName("BE", "735", "SAMPBEBB"));
            Assert.Equal("Banque Demo", priteRix.GetBankName("BE", "999", "DEMOBEBB"));
        }

        [Fact]
        public void COTToSynchroniseListsTheRowWrittenByUpdateCOTFile()
        {
            var priteRix = Sample.Open(out _, "2025");
            priteRix.Connect.UpdateCOTFile("ACH", "0", "250002", "2", "2", "", true, false);
            var row = Assert.Single(priteRix.COTToSynchronise());
            Assert.Equal("250002", row.EntryInformation.DocNr.Trim());
            Assert.True(row.ToUpdate);
            // row.Path is a prefix: exactly one file in its folder has a name that starts with it.
            Assert.Single(Directory.GetFiles(Path.GetDirectoryName(row.Path), Path.GetFileName(row.Path) + "*"));
            // The prefix ends with journal, two-digit period and document number, each followed by
            // an underscore.
            Assert.EndsWith("ACH_02_250002_", row.Path);
        }

        [Fact]
        public void UpdateCOTFileRebuildsTheCOTIndexesWhenTheirFileIsGone()
        {
            var priteRix = Sample.Open(out var root, "2025");
            priteRix.Connect.UpdateCOTFile("ACH", "0", "250002", "2", "2", "", true, false);
            // COT closed, as in a later session, and its index file gone with the engine stand-in's tag definitions.
            priteRix.Global.DB.FileClose("COT");
            File.Delete(root + "/DEMO/DEMO_COT.CDX");
            File.Delete(root + "/DEMO/DEMO_COT.tags");

            // The row of the same entry is found again through the rebuilt index, not added twice.
            priteRix.Connect.UpdateCOTFile("ACH", "0", "250002", "2", "2", "", true, false);
            // Assert.Single fails if the second call added a row instead of finding the first one.
            Assert.Equal("250002", Assert.Single(priteRix.COTToSynchronise()).EntryInformation.DocNr.Trim());
        }

        [Fact]
        public void CloseDossierParamAlreadyOpenAndUsersDbf()
        {
            var priteRix = Sample.Open(out var root);
            Assert.Equal(1, priteRix.OpenBookYear());
            Assert.False(priteRix.ParamAlreadyOpen());
            // Both calls pass a blank eight-character user, so only the folder differs between
            // them.
            Assert.True(priteRix.IsUSersDBFAvailable(root + "/ini", new string(' ', 8)));
            Assert.False(priteRix.IsUSersDBFAvailable(root + "/temp", new string(' ', 8)));
            Assert.Equal(0, priteRix.CloseDossier());
            // The same lookup that finds 250001 in the test above returns null once the dossier is
            // closed.
            Assert.Null(priteRix.GetAccountingInformation("ACH", "250001", "2", "01"));
        }

        [Fact]
        public void InitEndsInItsLicenceResultAndAFolderWithoutParamIsRefused()
        {
            var root = Sample.Copy();
            var priteRix = new PriteRix.PriteRix();
            // Init still returns a value, 3, and logs code 0011 when no serial is found;
            // OpenDossier then returns -4 with code 0020.
            Assert.Equal(3, priteRix.Init(root + "/ini"));
            Assert.Equal(("0011", "Serial not found"), (priteRix.Result.Last().ErrorCode, priteRix.Result.Last().ErrorMessage));
            Assert.Equal(-4, priteRix.OpenDossier("DEMO"));
            Assert.Equal("0020", priteRix.Result.Last().ErrorCode);

            Assert.Equal(-1, priteRix.InitFolder("", "DEMO", root + "/temp", root + "/ini/Resources/Org/", root + "/ini/", root + "/temp/"));
            Assert.Equal("0023", priteRix.Result.Last().ErrorCode);
        }
    }
}
