/*
 * Imports UBL invoices into the sample company's 2025 book year and checks the result: the booked
 * document, its matched payment, the files saved beside it, and the duplicate and non-UBL
 * refusals. It also covers a new customer, analytic splitting, folder imports, ReadData/AddInvoice
 * and filtering of the result log. Most tests derive a variant of invoice.xml by text or regex
 * replacement and write it into the copied root. The checks then read the Accounting or ErrorCode
 * of the entries PriteRix appends to Result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using PriteRix;
using Xunit;

namespace Tests
{
    /// <summary>
    /// UBL invoice import, ReadData/AddInvoice and the result log on the sample company DEMO, book year 2025.
    /// </summary>
    public class UblImportTests
    {
        /// <summary>
        /// Ends with a slash, so file and folder names can be appended directly.
        /// </summary>
        private static readonly string Data = Sample.Data + "ubl/";

        [Fact]
        public void ImportInvoiceBooksTheInvoiceMatchesThePaymentAndSavesItsFiles()
        {
            var priteRix = Sample.Open(out var root, "2025");
            // An empty answer means the invoice was booked; the booked document is then read back
            // from the last Result entry.
            Assert.Equal("", priteRix.ImportInvoice(Data + "invoice.xml", "VEN"));
            var accounting = priteRix.Result.Last().Accounting;
            // The invoice's cbc:ID, 250010, becomes the document number, booked in book year 2,
            // period 03.
            Assert.Equal("VEN 2 03 250010", string.Join(" ", accounting.Journal, accounting.Bookyear, accounting.Period, accounting.DocNr));
            var info = priteRix.GetAccountingInformation("VEN", "250010", "2", "03");
            Assert.Equal(("CLIENT1", "Alpha Retail", "18150", 1), (info.ThirdCode.Trim(), info.RefAccountName, info.Amount.Split('.')[0], info.PaymentStatus));
            // The attachment is saved as a PDF and the source XML is saved with its text
            // unchanged, both named journal_period_docnumber in the company's Document folder.
            Assert.StartsWith("%PDF", File.ReadAllText(root + "/DEMO/Document/VEN_03_250010.PDF"));
            Assert.Equal(File.ReadAllText(Data + "invoice.xml"), File.ReadAllText(root + "/DEMO/Document/VEN_03_250010.XML"));

            // The same file again: refused as already booked, reported with its code, and not sent to the processed folder.
            Assert.EndsWith("2007#Document already exists#VEN#250010#2#03", priteRix.importinvoice(Data + "invoice.xml", root + @"\processed", root + @"\originals"));
            Assert.Equal(("2007", Data + "invoice.xml"), (priteRix.Result.Last().ErrorCode, priteRix.Result.Last().InputFile));
            // For this refusal the processed folder is never created, unlike the non-UBL case at
            // the end of the class.
            Assert.False(Directory.Exists(root + "/processed"));
        }

        [Fact]
        public void ImportInvoiceBooksAnInvoiceWithoutPaymentMeansOrAttachment()
        {
            var priteRix = Sample.Open(out var root, "2025");
            var text = File.ReadAllText(Data + "invoice.xml").Replace("<cbc:ID>250010</cbc:ID>", "<cbc:ID>250011</cbc:ID>");
            // The backreference \1 makes each removed block end with the tag it opened, the lazy
            // .*? stops at the first such closing tag, and Singleline lets a match span line
            // breaks.
            text = Regex.Replace(text, "<cac:(PaymentMeans|AdditionalDocumentReference)>.*?</cac:\\1>", "", RegexOptions.Singleline);
            File.WriteAllText(root + "/invoice.xml", text);

            Assert.Equal("", priteRix.ImportInvoice(root + "/invoice.xml", "VEN"));
            Assert.Equal("250011", priteRix.Result.Last().Accounting.DocNr.Trim());
        }

        [Fact]
        public void ImportInvoiceMatchesThePaymentByAStructuredReferenceWhoseCheckDigitsAre97()
        {
            var priteRix = Sample.Open(out var root, "2025");
            // The open payment names only the structured reference; its base 0000000097 is a multiple of 97.
            var db = priteRix.Global.DB;
            // ACT is scanned row by row, and only the OD line with DOCORDER 002 gets the new
            // comment.
            db.ActivateAlias("ACT");
            for (db.MoveTop(); !db.SelectionEof(); db.MoveNext())
                if (db.GetStringValue("DBKCODE").Trim() == "OD" && db.GetStringValue("DOCORDER") == "002")
                    db.PutFieldValue("COMMENT", "Payment 000000009797 Alpha");
            // Worked example: 0000000097 divided by 97 leaves 0, which a Belgian structured
            // communication writes as check digits 97; this gives 000000009797 in both the payment
            // comment and the invoice's PaymentID.
            File.WriteAllText(root + "/invoice.xml", File.ReadAllText(Data + "invoice.xml").Replace("<cbc:ID>250010</cbc:ID>", "<cbc:ID>250014</cbc:ID>")
                .Replace("<cbc:PaymentID>250010000179</cbc:PaymentID>", "<cbc:PaymentID>000000009797</cbc:PaymentID>"));

            Assert.Equal("", priteRix.ImportInvoice(root + "/invoice.xml", "VEN"));
            // The same PaymentStatus the first test expects shows the payment was matched through
            // the reference alone.
            Assert.Equal(1, priteRix.GetAccountingInformation("VEN", "250014", "2", "03").PaymentStatus);
        }

        [Fact]
        public void ACustomerWithoutPostalAddressIsRefusedAndNotLeftHalfWritten()
        {
            var priteRix = Sample.Open(out var root, "2025");
            // The regex drops the new customer's postal address from the batch invoice, leaving
            // that customer without one.
            File.WriteAllText(root + "/invoice.xml", Regex.Replace(File.ReadAllText(Data + "batch/invoice-new-party.xml"), "<cac:PostalAddress><cbc:StreetName>Meir 5.*?</cac:PostalAddress>", ""));

            priteRix.ImportInvoice(root + "/invoice.xml", "VEN");
            Assert.Equal(("2004", "Can not find Third Party reference"), (priteRix.Result.Last().ErrorCode, priteRix.Result.Last().ErrorMessage));
            var db = priteRix.Global.DB;
            db.ActivateAlias("CSF");
            // Every CSF row is checked, so a customer record written before the refusal would fail
            // the test.
            for (db.MoveTop(); !db.SelectionEof(); db.MoveNext())
                Assert.NotEqual("Epsilon Trading", db.GetStringValue("NAME1").Trim());
        }

        [Fact]
        public void ImportInvoiceSplitsTheAnalyticalLineOverTheCompositeKeyOfTheSecondPlan()
        {
            var priteRix = Sample.Open(out var root, "2025");
            // Each name=value pair becomes one property element; for example,
            // GeneralAccount=700100 gives
            // <cac:AdditionalItemProperty><cbc:Name>GeneralAccount</cbc:Name><cbc:Value>700100</cbc:Value></cac:AdditionalItemProperty>.
            var properties = string.Concat(new[] { "GeneralAccount=700100", "CostAccount1=PROJ1", "CostAccount2=SPLIT" }.Select(p =>
                "<cac:AdditionalItemProperty><cbc:Name>" + p.Replace("=", "</cbc:Name><cbc:Value>") + "</cbc:Value></cac:AdditionalItemProperty>"));
            var text = File.ReadAllText(Data + "invoice.xml").Replace("<cbc:Name>Consulting March</cbc:Name>", "<cbc:Name>Consulting March</cbc:Name>" + properties);
            File.WriteAllText(root + "/invoice.xml", text);
            Assert.Equal("", priteRix.ImportInvoice(root + "/invoice.xml", "VEN"));

            // The line of plan 1 (PROJ1) is split 60/40 over the composite key of SPLIT in plan 2. All ANT lines are read,
            // without the scope the job leaves on the table.
            var db = priteRix.Global.DB;
            var lines = new List<string>();
            db.AddQuery("ANT", "ALLANT", "JNL", "", 0, "", "", "");
            db.ActivateQuery("ALLANT");
            for (db.MoveTop(); !db.SelectionEof(); db.MoveNext())
                lines.Add(string.Join(" ", new[] { "DBKCODE", "DOCNUMBER", "ACCOUNTGL", "ZONANA1", "ZONANA2" }.Select(f => db.GetStringValue(f).Trim())
                    .Append(db.GetDecimalValue("AMOUNTEUR").ToString("0.00", CultureInfo.InvariantCulture))));
            // The two lines add up to -150.00: 60 percent gives -90.00 on DEPTA and 40 percent
            // gives -60.00 on DEPTB; sorting makes the check independent of read order.
            Assert.Equal(new[] { "VEN 250010 700100 PROJ1 DEPTA -90.00", "VEN 250010 700100 PROJ1 DEPTB -60.00" }, lines.OrderBy(s => s));
        }

        [Fact]
        public void ImportInvoicesBooksAFolderWithANewCustomerAndACreditNote()
        {
            var priteRix = Sample.Open(out _, "2025");
            Assert.Equal("", priteRix.ImportInvoices(Data + "batch", ""));
            // The results are sorted because a folder's files may be read in any order; the credit
            // note goes to VNC.
            Assert.Equal(new[] { "VEN 250012", "VNC 250013" }, priteRix.Result.Select(r => r.Accounting.Journal + " " + r.Accounting.DocNr).OrderBy(s => s));
            var created = priteRix.GetAccountingInformation("VEN", "250012", "2", "03");
            Assert.Equal(("EPSILON TR", "Epsilon Trading", "0123.456.749"), (created.ThirdCode.Trim(), created.RefAccountName, created.VATNo));
            // ReadData pads journal, document, account and third-party code to fixed widths and
            // prints the amount without trailing zeros, here -121 for the credit note.
            Assert.Equal("Journal: VNC   , Document: 250013  , Compte: 400000  , Tiers: CLIENT2   ; Montant: -121", priteRix.ReadData("VNC", "03", "250013"));
        }

        [Fact]
        public void ReadDataAndAddInvoice()
        {
            var priteRix = Sample.Open(out _, "2025");
            Assert.Equal("Journal: VEN   , Document: 250001  , Compte: 400000  , Tiers: CLIENT1   ; Montant: 242", priteRix.ReadData("VEN", "01", "250001"));
            Assert.Equal("No data found", priteRix.ReadData("OD", "04", "250060"));
            Assert.Equal("Invoice Added", priteRix.AddInvoice("OD", "04", "250060"));
            Assert.Equal("Journal: OD    , Document: 250060  , Compte: 400000  , Tiers: TESTXS    ; Montant: 9875.23", priteRix.ReadData("OD", "04", "250060"));
            Assert.Equal("Document AlreadyExist", priteRix.AddInvoice("OD", "04", "250060"));
        }

        [Fact]
        public void ReturnErrorAndGetAutomateResultFilterTheResultLog()
        {
            var priteRix = Sample.Open(out _);
            // With no book year passed to Sample.Open, ReturnError logs one Invoice result under
            // the key ImportInvoices with code 0003.
            priteRix.ReturnError(ResultType.Invoice);
            Assert.Equal(("ImportInvoices", "0003"), (priteRix.Result.Single().Key, priteRix.Result.Single().ErrorCode));
            Assert.Equal(1, priteRix.OpenBookYear("2025"));
            priteRix.ImportInvoices(Data + "batch");

            // That 0003 entry is the only KO result; the import then adds two OK ones.
            var failed = Assert.Single(priteRix.GetAutomateResult(ResultType.Invoice, "KO"));
            Assert.Equal(("0003", ErrorType.Error), (failed.ErrorCode.Trim(), failed.ErrType));
            // With both from and to set to today, the two imports are kept, so the range includes
            // its end date.
            var imported = priteRix.GetAutomateResult(ResultType.Invoice, "OK", DateTime.Today, DateTime.Today);
            Assert.Equal(new[] { "250012", "250013" }, imported.Select(r => r.Accounting.DocNr.Trim()).OrderBy(s => s));
            // A from date alone reaches every later result.
            Assert.Equal(2, priteRix.GetAutomateResult(ResultType.Invoice, "OK", DateTime.Today.AddDays(-1)).Count);
            // Without the OK/KO filter and with read set to false, all three entries come back:
            // the 0003 error and the two imports.
            Assert.Equal(3, priteRix.GetAutomateResult(ResultType.Invoice, read: false).Count);
            Assert.Empty(priteRix.GetAutomateResult(ResultType.Coda));
            Assert.Empty(priteRix.GetAutomateResult(ResultType.Invoice, "OK", DateTime.Today.AddDays(1), DateTime.Today.AddDays(1)));
        }

        [Fact]
        public void ANonUblXmlFileIsReportedWithItsCodeAndCopiedToTheProcessedFolder()
        {
            var priteRix = Sample.Open(out var root, "2025");
            Directory.CreateDirectory(root + "/in");
            File.Copy(Data + "not-ubl.xml", root + "/in/not-ubl.xml");
            Assert.StartsWith("Error during the Import of invoice : 1002#", priteRix.ImportInvoices(root + "/in", root + @"\processed", root + @"\originals"));
            Assert.Equal(("1002", false), (priteRix.Result.Single().ErrorCode, priteRix.Result.Single().Status));
            // The non-UBL file is copied to the processed folder, with a report named after the
            // input plus .PDF.XML that holds its code.
            Assert.True(File.Exists(root + "/processed/not-ubl.xml"));
            Assert.Contains("<ErrorCode>1002</ErrorCode>", File.ReadAllText(root + "/processed/not-ubl.PDF.XML"));
        }

        [Fact]
        public void ConverterSplitsADateOnTheSeparatorItIsGiven()
        {
            // Although mm means minutes in .NET format strings, the month comes out as 3 here,
            // because the value is split on the separator it is given, '-'.
            Assert.Equal(new DateTime(2025, 3, 10), Converter.GetDateTimeWithFormat("2025-03-10", "yyyy-mm-dd", '-', false));
        }
    }
}
