/*
 * Static entry points for PDF page counting, splitting, merging, annotation removal, text reading
 * and image-to-PDF conversion. Each call creates its own Debenu instance, which loads and unlocks
 * the native library, and disposes it after the call, so no library state carries over between
 * calls. Page counting first scans the raw file with InternalPdf, and splitting first uses Debenu;
 * each falls back to another route when the first one yields nothing.
 */
using System.Collections.Generic;
using ObdaLin.Library.DP.Pdf.Tools;
using ObdaLin.Library.DP.Pdf.OM;

namespace ObdaLin.Library.DP.Pdf
{
    public class Document
    {
        public static int GetPageCount(string path)
        {

            // A zero from the raw text scan means neither a /Count entry nor any page object was
            // found, so the Debenu library is asked instead.
            int nb = InternalPdf.GetPageCount(path);
            if (nb == 0)
            {
                var debenu = new ObdaLin.Library.DP.Pdf.Tools.Debenu();
                nb = debenu.GetPageCount(path);
                debenu.Dispose();
            }


            return nb;
        }

        public static List<string> Split(byte[] data, string name, string outputDirectory, NameFormat format = null, bool removeBlank = false)
        {

            var paths = new List<string>();

            bool need_ceTe = false;

            // Any exception from Debenu switches to the DynamicPdfSplitter route, including a
            // failure to load or unlock the library in its constructor.
            try
            {
                var debenu = new ObdaLin.Library.DP.Pdf.Tools.Debenu();
                paths = debenu.Split(data, name, outputDirectory, format, removeBlank);
                debenu.Dispose();
            }
            catch
            {
                need_ceTe = true;
            }

            // An empty Debenu result also triggers the fallback, including a document refused by
            // its security check. DynamicPdfSplitter rasterizes every page, so its output pages
            // are images rather than the original page content.
            if (!need_ceTe && paths.Count == 0)
                need_ceTe = true;

            if (need_ceTe)
            {
                paths.Clear();
                try
                {
                    // outputJpg is false so the fallback still writes .pdf files; if it throws as
                    // well, an empty list is returned.
                    paths = DynamicPdfSplitter.Split(data, name, outputDirectory, format, false, removeBlank);
                }
                catch
                {

                }

            }

            return paths;

        }

        public static bool Merge(string[] paths, string output_path)
        {

            var debenu = new ObdaLin.Library.DP.Pdf.Tools.Debenu();
            bool res = debenu.Merge(paths, output_path);
            debenu.Dispose();
            return res;

        }

        public static byte[] RemoveAnnotations(byte[] data, string author)
        {
            var debenu = new ObdaLin.Library.DP.Pdf.Tools.Debenu();

            var new_pdf = debenu.RemoveAnnotations(data, author);

            debenu.Dispose();

            return new_pdf;
        }

        //0 based index, returns a string
        public static string GetText(string path, int pageIndex = 0)
        {
            var debenu = new ObdaLin.Library.DP.Pdf.Tools.Debenu();

            // Debenu numbers pages from 1, so pageIndex 0 selects the first page.
            var new_pdf = debenu.GetText(path, pageIndex + 1);

            debenu.Dispose();

            return new_pdf;
        }

        public static bool IsTextEmbedded(string path, int countPageToCheck = 2)
        {
            var debenu = new ObdaLin.Library.DP.Pdf.Tools.Debenu();

            var res = debenu.IsTextEmbedded(path, countPageToCheck);

            debenu.Dispose();

            return res;
        }


        public static bool IsTextEmbedded(byte[] data, int countPageToCheck = 2)
        {
            var debenu = new ObdaLin.Library.DP.Pdf.Tools.Debenu();

            var res = debenu.IsTextEmbedded(data, countPageToCheck);

            debenu.Dispose();

            return res;
        }

        /// <summary>
        /// resolution sets the PDF page size: with the default 300, each image pixel becomes 72/300
        /// of a point.
        /// </summary>
        public static byte[] CreateFromImage(byte[] image, int resolution = 300, List<Link> links = null)
        {
            var dbu = new ObdaLin.Library.DP.Pdf.Tools.Debenu();
            var res = dbu.PdfFromImage(image, resolution, links);
            dbu.Dispose();
            return res;
        }
    }
}
