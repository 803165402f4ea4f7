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
    }
}
