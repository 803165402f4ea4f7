using System;
using System.Collections.Generic;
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
            Directory.CreateDirectory(root + "/payroll");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../tests/data/payroll", name), root + "/payroll/" + name);
            return (root + "/payroll/" + name).Replace('/', '\\');
        }

        // "account amount" of each SAL line of the document, in ACT.
        static List<string> Booked(PriteRix.PriteRix priteRix, string docNumber)
        {
            var lines = new List<string>();
            var db = priteRix.Global.DB;
            db.ActivateAlias("ACT");
            for (db.MoveTop(); !db.SelectionEof(); db.MoveNext())
                if (db.GetStringValue("DBKCODE").Trim() == "SAL" && db.GetStringValue("DOCNUMBER").Trim() == docNumber)
                    lines.Add(db.GetStringValue("ACCOUNTGL").Trim() + " " + db.GetDecimalValue("AMOUNTEUR").ToString("0.##"));
            return lines;
        }

        [Fact]
        public void AddSodaBooksTheLinesAndMovesTheFile()
        {
            var priteRix = Sample.Open(out var root);
            Assert.Equal(1, priteRix.OpenBookYear("2025"));

            Assert.True(priteRix.AddSoda(Drop(root, "0001_soda.xml")));

            var result = Assert.Single(priteRix.Result);
            Assert.Equal("1001", result.ErrorCode);
            Assert.Equal(ErrorType.None, result.ErrType);
            Assert.Equal("SAL 20250001 03", result.Accounting.Journal.Trim() + " " + result.Accounting.DocNr + " " + result.Accounting.Period);
            // 6200 mapped by MSODA, 455000 to itself, 4530 unmapped to the waiting account; credit minus debit.
            Assert.Equal(new[] { "620200 -2500", "455000 1800", "499000 700" }, Booked(priteRix, "20250001"));
            Assert.True(File.Exists(root + "/payroll/PROCESSED/0001_soda.xml"));
        }

        [Fact]
        public void AddSodaReportsAFileWithoutTransactions()
        {
            var priteRix = Sample.Open(out var root);
            Assert.Equal(1, priteRix.OpenBookYear("2025"));

            priteRix.AddSoda(Drop(root, "0002_soda.xml"));

            var result = Assert.Single(priteRix.Result);
            Assert.Equal("1104", result.ErrorCode);
            Assert.Equal(ErrorType.Error, result.ErrType);
            Assert.True(File.Exists(root + "/payroll/0002_soda.xml"));
        }

        [Fact]
        public void AddEfffSocBooksThroughTheMapping()
        {
            var priteRix = Sample.Open(out var root);
            Assert.Equal(1, priteRix.OpenBookYear("2025"));
            Assert.True(new EfffSoc { Global = priteRix.Global, Tools = priteRix.Tools }.CreateMapping());
            var db = priteRix.Global.DB;
            Assert.True(db.FileOpenExternal("MEFFF", root + "/DEMO/DEMO_MEFFFSOC.DBF", "SHARED"));
            Assert.True(db.RecordAdd("MEFFF"));
            db.PutFieldValue("MEFFF->LINETYPE", "0");
            db.PutFieldValue("MEFFF->TYPE", "GROSS");
            db.PutFieldValue("MEFFF->DEST", "620200");
            db.PutFieldValue("MEFFF->GLOBAL", true);
            db.FlushAndUnlock("MEFFF");

            Assert.True(priteRix.AddEfffSoc(Drop(root, "efff_0325.xml")));

            var result = Assert.Single(priteRix.Result);
            Assert.Equal("1001", result.ErrorCode);
            Assert.Equal(ResultType.EfffSoc, result.Type);
            Assert.Equal("SAL 25000042 03", result.Accounting.Journal.Trim() + " " + result.Accounting.DocNr + " " + result.Accounting.Period);
            // GROSS mapped, NET unmapped to the waiting account; amounts with their sign reversed.
            Assert.Equal(new[] { "620200 2500", "499000 -2500" }, Booked(priteRix, "25000042"));
            Assert.True(File.Exists(root + "/payroll/PROCESSED/efff_0325.xml"));
        }

        [Fact]
        public void AddEfffSocRefusesEntriesWithoutDate()
        {
            var priteRix = Sample.Open(out var root);
            Assert.Equal(1, priteRix.OpenBookYear("2025"));

            Assert.False(priteRix.AddEfffSoc(Drop(root, "efff_nodate.xml")));

            Assert.Equal("1006", Assert.Single(priteRix.Result).ErrorCode);
            Assert.True(File.Exists(root + "/payroll/efff_nodate.xml"));
        }
    }
}
