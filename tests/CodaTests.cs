using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    /// <summary>
    /// CODA bank statements (AddCoda, CodaCleanOnDemand) on the sample company; tests/data/coda/statements.cod holds
    /// statements 002 (a payment of invoice VEN 250002 by its structured communication, and bank fees) and 003.
    /// </summary>
    public class CodaTests
    {
        private static PriteRix.PriteRix OpenWithStatement(string name, out string file, out string root)
        {
            var priteRix = Sample.Open(out root, "2025");
            Directory.CreateDirectory(root + "/in");
            file = root + "/in/" + name;
            File.Copy(Sample.Data + "coda/" + name, file);
            return priteRix;
        }

        /// <summary>statements.cod in the input folder with each line passed through edit; the lines stay 128 characters.</summary>
        private static PriteRix.PriteRix OpenWithEditedStatements(Func<string, string> edit, out string file)
        {
            var priteRix = OpenWithStatement("statements.cod", out file, out _);
            var lines = File.ReadAllText(file).Split(new[] { "\r\n" }, StringSplitOptions.None).Select(edit).ToArray();
            Assert.All(lines.Where(l => l != ""), l => Assert.Equal(128, l.Length));
            File.WriteAllText(file, string.Join("\r\n", lines));
            return priteRix;
        }

        /// <summary>The line with text written over it from index on.</summary>
        private static string Put(string line, int index, string text) => line.Remove(index, text.Length).Insert(index, text);

        [Fact]
        public void AddCodaBooksBothStatementsMatchesTheStructuredCommunicationAndMovesTheFile()
        {
            var priteRix = OpenWithStatement("statements.cod", out var file, out var root);
            // The file path the way the application passes it, with a backslash before the name.
            Assert.True(priteRix.AddCoda(root + "/in\\statements.cod", null, root + "/processed", null));

            Assert.Equal(new[] { ("1001", "Processed", "250002", "02"), ("1001", "Processed", "250003", "03") },
                priteRix.Result.Select(r => (r.ErrorCode, r.ErrorMessage, r.Accounting.DocNr, r.Accounting.Period)));
            Assert.Equal(new[]
            {
                "250001 001 550000 242.00", "250001 002 400000 CLIENT1 -242.00 20000001",
                // The customer line matched with invoice 250002, the fees on the waiting account, the closing lines.
                "250002 001 400000 CLIENT2 -605.00 20000002", "250002 002 499000 12.50", "250002 998 550000 -12.50", "250002 999 550000 605.00",
                // Statement 003: the supplier found by the counterparty's IBAN and matched by the communication.
                "250003 001 440000 SUPPL1 121.00 20000003", "250003 998 550000 -121.00",
            }, Sample.Lines(priteRix, "BNK"));
            Assert.Contains("250002 001 400000 CLIENT2 605.00 20000002", Sample.Lines(priteRix, "VEN"));
            Assert.Contains("250001 001 440000 SUPPL1 -121.00 20000003", Sample.Lines(priteRix, "ACH"));

            Assert.False(File.Exists(file));
            Assert.True(File.Exists(root + "/processed/statements.cod"));
        }

        [Fact]
        public void AfterCodaCleanOnDemandTheStatementIsLeftWaiting()
        {
            var priteRix = OpenWithStatement("statements.cod", out var file, out _);
            priteRix.CodaCleanOnDemand();
            // The on-demand import ran up to TODATE; once cleared, no statement date falls inside it.
            Assert.True(priteRix.AddCoda(file));
            var result = Assert.Single(priteRix.Result);
            Assert.Equal(("1019", "Pending injection", PriteRix.ErrorType.Warning), (result.ErrorCode, result.ErrorMessage, result.ErrType));
            Assert.DoesNotContain(Sample.Lines(priteRix, "BNK"), l => l.StartsWith("250002"));
            Assert.True(File.Exists(file));
        }

        [Fact]
        public void AStatementOfAnAccountWithoutJournalIsRefused()
        {
            var priteRix = OpenWithStatement("unknown-account.cod", out var file, out _);
            Assert.False(priteRix.AddCoda(file));
            var result = Assert.Single(priteRix.Result);
            Assert.Equal(("1004", "The journal code wasn't found : BE71096123456769", PriteRix.ErrorType.Error), (result.ErrorCode, result.ErrorMessage, result.ErrType));
            Assert.True(File.Exists(file));
        }

        [Fact]
        public void AHeaderBusinessAccountFallsBackOnTheJournalOfTheIbanWithoutOne()
        {
            // IBAN/BIC mode is on (the IBANAUTO and BICAUTO zones). Statement 002 names business account 001 in its
            // header; BNK has the IBAN and no BUSACC option.
            var priteRix = OpenWithEditedStatements(l => l.StartsWith("12002") ? Put(l, 36, "001") : l, out var file);
            Assert.True(priteRix.AddCoda(file));
            Assert.Equal(new[] { ("1001", "250002"), ("1001", "250003") }, priteRix.Result.Select(r => (r.ErrorCode, r.Accounting.DocNr)));
            Assert.Contains("250002 001 400000 CLIENT2 -605.00 20000002", Sample.Lines(priteRix, "BNK"));
        }

        [Fact]
        public void AKeywordWithTextBeforeTheBraceBooksTheLineOnItsAccount()
        {
            // The fees line of statement 002 reads "REF1234X ..."; the keyword REF{4}X names 604000.
            var priteRix = OpenWithEditedStatements(l => l.Replace("FRAIS DE GESTION DE COMPTE", "REF1234X GESTION DE COMPTE"), out var file);
            // The keywords are switched on only if the table exists under its lower-case name too.
            var root = Path.GetDirectoryName(Path.GetDirectoryName(file));
            File.Copy(root + "/DEMO/DEMO_BNKSKEY.DBF", root + "/DEMO/DEMO_BNKSKEY.dbf");
            priteRix.Global.SocParam.SaveParamNewSoc("CODA_PARAM", "NUMAUTO=2,PICTURENUMEX=0000,KEYWORD=1");
            Assert.True(priteRix.AddCoda(file));
            Assert.Contains("250002 002 604000 12.50", Sample.Lines(priteRix, "BNK"));
        }

        [Fact]
        public void AGroupedTransferWithSevenDigitsInACompanyOfTenBookYearsIsImported()
        {
            // The fees line of statement 002 made a grouped transfer (type 1, 01 50) with reference WB1002001;
            // a journal of grouped transfers (miscellaneous, DBKTYPE2 3) and ten book years make it read all seven digits.
            var priteRix = OpenWithEditedStatements(l => l.StartsWith("2100020000") ? Put(l, 53, "10150000")
                : l.StartsWith("2200020000") ? Put(l, 63, "WB1002001") : l, out var file);
            priteRix.Global.SocParam.SaveParamNewSoc("BOOKYEARCOUNT", "10");
            var db = priteRix.Global.DB;
            Assert.True(db.RecordAdd("DBK"));
            db.PutFieldValue("DBK->DBKID", "ODV");
            db.PutFieldValue("DBK->DBKTYPE", "5");
            db.PutFieldValue("DBK->DBKTYPE2", "3");
            db.FlushAndUnlock("DBK");

            Assert.True(priteRix.AddCoda(file));
            // Statement 003 is also reported off balance: with ten book years the sample's year 2 has no account index.
            Assert.Equal(("1001", "Processed", "250002"), priteRix.Result.Select(r => (r.ErrorCode, r.ErrorMessage, r.Accounting.DocNr)).First());
            // No document of that reference: the line stays on the waiting account.
            Assert.Contains("250002 002 499000 12.50", Sample.Lines(priteRix, "BNK"));
        }
    }
}
