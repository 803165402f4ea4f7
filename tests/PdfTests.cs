/*
 * Tests the PDF helpers: page counting, splitting, merging, rasterizing, thumbnails and blank-page
 * detection, plus the file-name and path helpers. Each file test writes the hand-built two-page
 * PDF from TwoPagePdf into a new folder from TempFolder. ConnectTests also uses that folder
 * helper.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using ObdaLin.Library.DP.Pdf;
using ObdaLin.Library.DP.Pdf.Tools;
using Xunit;

namespace Tests
{
    public class PdfTests
    {
        // A two-page A4 PDF, the shape a scanner writes: one Pages node and two Page objects.
        internal static byte[] TwoPagePdf()
        {
            // Object 1 is the catalog and points to Pages node 2, whose Kids are objects 3 and 4.
            // Each of those is an A4 page with a MediaBox of 595 by 842 points. The text has no
            // xref table, only a trailer naming the root.
            return Encoding.ASCII.GetBytes("%PDF-1.4\n1 0 obj\n<</Type /Catalog /Pages 2 0 R>>\nendobj\n"
                + "2 0 obj\n<</Type /Pages /Kids [3 0 R 4 0 R]\n/Count 2\n>>\nendobj\n"
                + "3 0 obj\n<</Type /Page /Parent 2 0 R /MediaBox [0 0 595 842]>>\nendobj\n"
                + "4 0 obj\n<</Type /Page /Parent 2 0 R /MediaBox [0 0 595 842]>>\nendobj\n"
                + "trailer\n<</Root 1 0 R>>\n%%EOF\n");
        }

        internal static string TempFolder()
        {
            // The "N" format gives 32 hex digits without hyphens, so each call makes a new folder
            // under the system temp path. Nothing here deletes these folders.
            var path = Path.Combine(Path.GetTempPath(), "tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        [Fact]
        public void PageCountIsReadFromThePdf()
        {
            var path = Path.Combine(TempFolder(), "two.pdf");
            File.WriteAllBytes(path, TwoPagePdf());
            Assert.Equal(2, Document.GetPageCount(path));
        }

        [Fact]
        public void SplitFallsBackToItsOwnSplitterWhenTheLibraryRefuses()
        {
            var folder = TempFolder();
            // Split takes the PDF bytes, a file name and the output folder, and returns the paths
            // of the page files it wrote. The pages are numbered from _00 after the name without
            // its extension.
            var pages = Document.Split(TwoPagePdf(), "inv.pdf", folder);

            // The returned paths may use backslashes, so they are turned into '/' first; on Unix,
            // Path.GetFileName does not split at '\'.
            Assert.Equal(new[] { "inv_00.pdf", "inv_01.pdf" }, pages.ConvertAll(p => Path.GetFileName(p.Replace('\\', '/'))).ToArray());
            foreach (var page in pages)
                Assert.Equal(1, Document.GetPageCount(page));
        }

        [Fact]
        public void LibraryOnlyCallsEndInTheLicenceRefusal()
        {
            // Merge throws a plain Exception, and the test only checks that the message ends with
            // the licence key refusal.
            var error = Assert.Throws<Exception>(() => Document.Merge(new[] { "a.pdf", "b.pdf" }, "out.pdf"));
            Assert.EndsWith("key is not valid.", error.Message);
        }

        [Fact]
        public void PagesAreRasterizedAndThumbnailed()
        {
            var path = Path.Combine(TempFolder(), "two.pdf");
            File.WriteAllBytes(path, TwoPagePdf());

            var bmp = Rasterizer.GetImage(1, path);
            // A4 at 300 dpi: 595/72*300 is 2479.2 and 842/72*300 is 3508.3, which gives the 2479
            // by 3508 pixels asserted.
            Assert.Equal(2479, bmp.Width);
            Assert.Equal(3508, bmp.Height);

            // Create returns the thumbnail as base64 text, so it is decoded into a stream to read
            // the image back; it is 200 pixels wide.
            var thumb = Thumbnail.Create(bmp);
            using (var small = new Bitmap(new MemoryStream(Convert.FromBase64String(thumb))))
                Assert.Equal(200, small.Width);
            // The overload taking bytes and 72 returns null for the arguments 2 and the two-page
            // PDF.
            Assert.Null(Rasterizer.GetImage(2, TwoPagePdf(), 72));
        }

        [Fact]
        public void BlankPagesAreTold()
        {
            using (var white = new Bitmap(300, 400, System.Drawing.Imaging.PixelFormat.Format24bppRgb))
            {
                using (var g = Graphics.FromImage(white))
                    g.Clear(Color.White);
                Assert.True(BlankDetector.IsBlank(white));

                // A 200 by 100 black rectangle covers 20000 of the page's 120000 pixels, a sixth
                // of it, and that is enough for the page not to count as blank.
                using (var g = Graphics.FromImage(white))
                    g.FillRectangle(Brushes.Black, 20, 20, 200, 100);
                Assert.False(BlankDetector.IsBlank(white));
            }
        }

        [Fact]
        public void PageEndingsAreRemovedFromFileNames()
        {
            string end;
            // RemoveFileEnd drops the directory, the extension and the trailing page ending, and
            // gives that ending out, here 03.
            Assert.Equal("inv", FormatTools.RemoveFileEnd(@"C:\a\inv_03.pdf", out end));
            Assert.Equal("03", end);
            // Both extensions are dropped, and the ending covers the run of underscores, the
            // digits and the letter part.
            Assert.Equal("inv", FormatTools.RemoveFileEnd("inv___00007_A.pdf.xml", out end));
            Assert.Equal("___00007_A", end);
            // A name whose underscored parts mix digits and letters like these keeps them; it only
            // loses its extension.
            Assert.Equal("doc_02V_12X", FormatTools.RemoveFileEnd("doc_02V_12X.pdf"));
        }

        [Fact]
        public void NumbersAndPathsAreNormalised()
        {
            // ToNumeric keeps only the digits, and null gives an empty string.
            Assert.Equal("12", FormatTools.ToNumeric("a1b2"));
            Assert.Equal("", FormatTools.ToNumeric(null));
            // AddBackSlash adds a trailing backslash only when there is none yet.
            Assert.Equal(@"C:\a\", FSTools.AddBackSlash(@"C:\a"));
            Assert.Equal(@"C:\a\", FSTools.AddBackSlash(@"C:\a\"));
            // GetRoot on a path with a trailing backslash gives the parent folder without its own
            // trailing backslash.
            Assert.Equal(@"C:\a", FSTools.GetRoot(@"C:\a\b\"));
        }
    }
}
