/*
 * Copies sample payroll files into a fresh sample company, books them with AddSoda or AddEfffSoc,
 * and checks three things. It checks the single result entry, the lines written to the SAL
 * journal, and where the file ends up. A booked file is moved to a PROCESSED subfolder of the
 * payroll folder, and a refused file stays where it was dropped. The EFFF test first builds the
 * mapping table and adds one record to it, so that one line type is mapped and another falls to
 * the waiting account.
 */
using System.IO;
using PriteRix;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Payroll files (SODA, EFFF) booked into the payroll journal SAL of the sample company, book year 2025.
    /// </summary>
    public class PayrollTests
    {
        // The payroll file copied into the sample copy; the path is given with backslashes, as the code splits it.
        static string Drop(string root, string name)
        {
            // CreateDirectory does nothing if the folder already exists, so Drop can be called
            // more than once on the same root.
            Directory.CreateDirectory(root + "/payroll");
            // File.Copy throws if the target exists, so each file name can be dropped only once
            // per sample copy.
            File.Copy(Sample.Data + "payroll/" + name, root + "/payroll/" + name);
            // Only the returned path gets backslashes; the tests keep using forward slashes when
            // they touch the file themselves.
            return (root + "/payroll/" + name).Replace('/', '\\');
        }

        [Fact]
        public void AddSodaBooksTheLinesAndMovesTheFile()
        {
            var priteRix = Sample.Open(out var root, "2025");

            Assert.True(priteRix.AddSoda(Drop(root, "0001_soda.xml")));

            // Assert.Single fails unless the result log holds exactly one entry, and it returns
            // that entry.
            var result = Assert.Single(priteRix.Result);
            Assert.Equal("1001", result.ErrorCode);
            Assert.Equal(ErrorType.None, result.ErrType);
            // The journal code is trimmed before comparing, so padding in the stored code does not
            // matter.
            Assert.Equal("SAL 20250001 03", result.Accounting.Journal.Trim() + " " + result.Accounting.DocNr + " " + result.Accounting.Period);
            // 6200 mapped by MSODA, 455000 to itself, 4530 unmapped to the waiting account; credit minus debit.
            Assert.Equal(new[] { "20250001 001 620200 -2500.00", "20250001 002 455000 1800.00", "20250001 003 499000 700.00" }, Sample.Lines(priteRix, "SAL"));
            // On success the file is no longer at the dropped path but under PROCESSED.
            Assert.True(File.Exists(root + "/payroll/PROCESSED/0001_soda.xml"));
        }

        [Fact]
        public void AddSodaBooksAFileWhoseFirstLineIsZeroAndMovesIt()
        {
            var priteRix = Sample.Open(out var root, "2025");
            // The backslashed path is kept for AddSoda, while the copy on disk is edited through
            // its forward-slash path.
            var path = Drop(root, "0001_soda.xml");
            var zeroLine = "<TransactionLine><SocialPeriod>202503</SocialPeriod><Accounting><Account>6200</Account><Label>Bonus</Label><Amount><Debit>0.00</Debit></Amount></Accounting></TransactionLine>";
            var file = root + "/payroll/0001_soda.xml";
            // Inserting right after the opening Transactions tag makes the zero-amount line the
            // first transaction in the file.
            File.WriteAllText(file, File.ReadAllText(file).Replace("<Transactions>", "<Transactions>" + zeroLine));

            Assert.True(priteRix.AddSoda(path));

            Assert.Equal("1001", Assert.Single(priteRix.Result).ErrorCode);
            // Still three lines, the same as in the first test: the zero line adds no booking line
            // and does not stop the file from being booked.
            Assert.Equal(3, Sample.Lines(priteRix, "SAL").Count);
            Assert.True(File.Exists(root + "/payroll/PROCESSED/0001_soda.xml"));
        }

        [Fact]
        public void AddSodaReportsAFileWithoutTransactions()
        {
            var priteRix = Sample.Open(out var root, "2025");

            // The return value is not checked; the outcome is read from the result log.
            priteRix.AddSoda(Drop(root, "0002_soda.xml"));

            var result = Assert.Single(priteRix.Result);
            Assert.Equal("1104", result.ErrorCode);
            Assert.Equal(ErrorType.Error, result.ErrType);
            // A refused file is not moved to PROCESSED.
            Assert.True(File.Exists(root + "/payroll/0002_soda.xml"));
        }

        [Fact]
        public void AddEfffSocBooksThroughTheMapping()
        {
            var priteRix = Sample.Open(out var root, "2025");
            // CreateMapping runs before the mapping table is opened, so the table exists when the
            // test adds a record to it.
            Assert.True(new EfffSoc { Global = priteRix.Global, Tools = priteRix.Tools }.CreateMapping());
            var db = priteRix.Global.DB;
            // Opened under the alias MEFFF in shared mode; the field names below are addressed
            // through that alias.
            Assert.True(db.FileOpenExternal("MEFFF", root + "/DEMO/DEMO_MEFFFSOC.DBF", "SHARED"));
            Assert.True(db.RecordAdd("MEFFF"));
            db.PutFieldValue("MEFFF->LINETYPE", "0");
            db.PutFieldValue("MEFFF->TYPE", "GROSS");
            db.PutFieldValue("MEFFF->DEST", "620200");
            db.PutFieldValue("MEFFF->GLOBAL", true);
            // The record is flushed and unlocked before AddEfffSoc runs, so the booking reads the
            // stored mapping.
            db.FlushAndUnlock("MEFFF");

            Assert.True(priteRix.AddEfffSoc(Drop(root, "efff_0325.xml")));

            var result = Assert.Single(priteRix.Result);
            Assert.Equal("1001", result.ErrorCode);
            Assert.Equal(ResultType.EfffSoc, result.Type);
            Assert.Equal("SAL 25000042 03", result.Accounting.Journal.Trim() + " " + result.Accounting.DocNr + " " + result.Accounting.Period);
            // GROSS mapped, NET unmapped to the waiting account; amounts with their sign reversed.
            Assert.Equal(new[] { "25000042 001 620200 2500.00", "25000042 002 499000 -2500.00" }, Sample.Lines(priteRix, "SAL"));
            Assert.True(File.Exists(root + "/payroll/PROCESSED/efff_0325.xml"));
        }

        [Fact]
        public void AddEfffSocRefusesEntriesWithoutDate()
        {
            var priteRix = Sample.Open(out var root, "2025");

            // Entries without a date make AddEfffSoc return false, unlike the SODA file without
            // transactions, whose return value is never checked.
            Assert.False(priteRix.AddEfffSoc(Drop(root, "efff_nodate.xml")));

            Assert.Equal("1006", Assert.Single(priteRix.Result).ErrorCode);
            // Like any refused file, it stays in the payroll folder.
            Assert.True(File.Exists(root + "/payroll/efff_nodate.xml"));
        }
    }
}
