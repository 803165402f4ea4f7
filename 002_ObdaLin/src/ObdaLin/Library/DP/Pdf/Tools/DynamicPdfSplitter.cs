/*
 * Splits a PDF by rendering each page to an image with the DynamicPDF rasterizer and writing it
 * back out as a one-page PDF or a JPEG. Page images come from Rasterizer.GetImage and are resized
 * with ImaginTools; BlankDetector can drop blank ones, and kept pages are numbered contiguously.
 * Any failure, including one page that cannot be rendered, makes Split return an empty list,
 * though files written before it stay on disk. The CountPage helpers return 0 instead of throwing.
 */
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using ceTe.DynamicPDF.Rasterizer;
using ObdaLin.Library.DP.Pdf.OM;

namespace ObdaLin.Library.DP.Pdf.Tools
{
    public class DynamicPdfSplitter
    {

        public static int CountPage(string path)
        {
            int count = 0;
            try
            {
                var pdf_rasterizer = new PdfRasterizer(path);
                count = pdf_rasterizer.Pages.Count;
                pdf_rasterizer.Dispose();
            }
            catch
            {

            }

            return count;

        }

        public static int CountPage(byte[] data)
        {

            int count = 0;
            try
            {
                var pdf_input = new InputPdf(data);
                var pdf_rasterizer = new PdfRasterizer(pdf_input);
                count = pdf_rasterizer.Pages.Count;
                pdf_rasterizer.Dispose();
                pdf_input.Dispose();
            }
            catch
            {

            }


            return count;

        }

        public static List<string> Split(byte[] data, string name, string outputDirectory, NameFormat format = null, bool outputJpg = false, bool removeBlank = false)
        {

            var list = new List<string>();

            try
            {

                var pdf_input = new InputPdf(data);
                var pdf_rasterizer = new PdfRasterizer(pdf_input);
                // The page count is read once and the rasterizer released; each page is then
                // rendered separately from the original bytes.
                int count = pdf_rasterizer.Pages.Count;
                pdf_rasterizer.Dispose();
                pdf_input.Dispose();

                string extension = ".pdf";
                if (outputJpg)
                    extension = ".jpg";
                int index = 0;
                for (int i = 0; i < count; i++)
                {
                    // GetImage tries several resolutions and widths before giving up, so null here
                    // means every attempt failed for this page.
                    var bmp = Rasterizer.GetImage(i, data);

                    if (bmp == null)
                    {
                        list.Clear();
                        return list;
                    }

                    bmp = ImaginTools.Resize(bmp, 2500, 2480);

                    if (removeBlank && BlankDetector.IsBlank(bmp))
                    {
                        bmp.Dispose();
                    }
                    else
                    {

                        string outputPath = "";

                        // Naming follows Debenu.Split. A single page uses format.Get(0, false)
                        // when name is empty and a format is given, and otherwise name with its
                        // extension replaced, so scan.pdf with outputJpg gives scan.jpg. More
                        // pages use format.Get(index, more than 100 pages), or otherwise name_NN,
                        // switching to name___NNNNN_A above 100 pages.
                        if (pdf_rasterizer.Pages.Count == 1)
                        {
                            if (string.IsNullOrEmpty(name) && format != null)
                                outputPath = FSTools.AddBackSlash(outputDirectory) + format.Get(0, false);
                            else
                                outputPath = FSTools.AddBackSlash(outputDirectory) + FSTools.RemoveExtention(name) + extension;
                        }
                        else if (format != null)
                        {
                            outputPath = FSTools.AddBackSlash(outputDirectory) + format.Get(index, pdf_rasterizer.Pages.Count > 100);
                        }
                        else
                        {
                            if (pdf_rasterizer.Pages.Count > 100)
                            {
                                outputPath = FSTools.AddBackSlash(outputDirectory) + FSTools.RemoveExtention(name) + "___" + FormatTools.FormatInt(5, index) + "_A" + extension;

                            }
                            else
                            {
                                outputPath = FSTools.AddBackSlash(outputDirectory) + FSTools.RemoveExtention(name) + "_" + FormatTools.FormatInt(2, index) + extension;
                            }
                        }

                        // The path is listed before the file is written, so a write failure still
                        // empties the whole list in the catch below.
                        list.Add(outputPath);

                        var localBytes = ImageToByte(bmp);

                        // For PDF output the JPEG bytes are wrapped by PdfTools.FromImageStream,
                        // so each output page holds only the rendered image.
                        if (!outputJpg)
                            localBytes = PdfTools.FromImageStream(localBytes);

                        File.WriteAllBytes(outputPath, localBytes);

                        bmp.Dispose();

                        index++;
                    }
                }
            }
            catch
            {
                list.Clear();
            }

            return list;

        }



        /// <summary>
        /// Encodes any System.Drawing image as JPEG and returns the bytes; the stream is disposed
        /// after copying.
        /// </summary>
        public static byte[] ImageToByte(Image img)
        {
            using (var stream = new MemoryStream())
            {
                img.Save(stream, System.Drawing.Imaging.ImageFormat.Jpeg);
                return stream.ToArray();
            }
        }

    }
}
