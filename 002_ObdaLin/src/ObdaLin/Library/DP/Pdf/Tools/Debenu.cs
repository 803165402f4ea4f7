/*
 * Wraps the native Debenu PDF library in a disposable object and builds page counting, splitting,
 * merging, annotation removal, text extraction and image-to-PDF conversion on it. The constructor
 * loads and unlocks the library, throwing if either step fails, and Dispose releases it, so each
 * instance is created, used and then disposed. Byte-array inputs are first written to GUID-named
 * temp files because the library loads from paths, and those files are deleted afterwards. Most
 * methods load a document, select it, work on it and then remove it from the library.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using DebenuPDFLibraryDLL1312;
using ceTe.DynamicPDF.Rasterizer;
using ObdaLin.Library.DP.Pdf.OM;


namespace ObdaLin.Library.DP.Pdf.Tools
{
    public class Debenu : IDisposable
    {
        private static string lib_name = "DebenuPDFLibraryDLL1312.dll";
        private static string lib_key = "YOUR-DEBENU-LICENSE-KEY";

        /// <summary>
        /// Handle to the loaded native library; every method goes through it, and it stays valid
        /// only until Dispose.
        /// </summary>
        protected PDFLibrary qp;

        public Debenu() : this("")
        {

        }

        public Debenu(string library_path)
        {

            // An empty path becomes the bare DLL name, or that name inside the folder given by the
            // library:debenu:root app setting. For example, a root of C:\libs gives
            // C:\libs\DebenuPDFLibraryDLL1312.dll.
            if (string.IsNullOrEmpty(library_path))
            {
                library_path = lib_name;
                var root = ConfigurationManager.AppSettings["library:debenu:root"];
                if (!string.IsNullOrEmpty(root))
                    library_path = FSTools.AddBackSlash(root) + lib_name;
            }

            qp = new PDFLibrary(library_path);
            if (qp.LibraryLoaded())
            {
                qp.UnlockKey(lib_key);
                // A zero status from Unlocked makes the constructor throw, so no instance exists
                // with a library that is not unlocked.
                int Status = qp.Unlocked();
                if (Status == 0)
                    throw new Exception("The debenu key is not valid.");
            }
            else
            {
                throw new Exception("The debenu library cannot be found, please use library:debenu:root in your app.config");
            }
        }

        public void Dispose()
        {
            qp.ReleaseLibrary();
        }


        /// <summary>
        /// Only builds a unique path and creates no file; the api-pdf-image folder is created on
        /// first use.
        /// </summary>
        protected string getTempFile()
        {
            var tempDirectory = Path.Combine(Path.GetTempPath(), "api-pdf-image");
            if (!Directory.Exists(tempDirectory))
                Directory.CreateDirectory(tempDirectory);

            var tempPath = Path.Combine(tempDirectory, Guid.NewGuid().ToString());

            return tempPath;

        }

        protected string getTempFile(byte[] data)
        {
            var tempPath = getTempFile();

            File.WriteAllBytes(tempPath, data);

            return tempPath;

        }

        /// <summary>
        /// Delete failures are swallowed, so cleanup never replaces the method's own result with an
        /// exception.
        /// </summary>
        protected void deleteTemp(string path)
        {
            try
            {
                File.Delete(path);
            }
            catch
            {

            }
        }


        /// <summary>
        /// Returns 0 for a missing file or one the library cannot load. A non-zero LoadFromFile
        /// result is treated as success here and in the other methods.
        /// </summary>
        public int GetPageCount(string path)
        {

            int nb = 0;

            if (File.Exists(path))
            {
                if (qp.LoadFromFile(path, "") != 0)
                {
                    int docID = qp.SelectedDocument();
                    nb = qp.PageCount();
                    qp.RemoveDocument(docID);
                }
            }

            return nb;

        }

        public List<string> Split(byte[] data, string name, string outputDirectory, NameFormat format = null, bool removeBlank = false)
        {

            var list = new List<string>();

            // The temp copy stays on disk for the whole split because each page is extracted from
            // it by path.
            var tempPath = getTempFile(data);

            if (qp.LoadFromFile(tempPath, "") != 0)
            {

                //security info
                if (qp.SecurityInfo(0) != 0)
                {
                    deleteTemp(tempPath);
                    list.Clear();
                    return list;
                }

                int docId = qp.SelectedDocument();
                //Gets the page count
                int nb = qp.PageCount();
                // The document is removed right after counting, because the per-page extraction
                // below works from the temp file rather than the loaded document.
                qp.RemoveDocument(docId);

                // A single page is copied byte for byte from the input rather than extracted, so
                // no blank check runs. The output name is name as given, extension included, or
                // format.Get(0, false) when name is empty and a format exists.
                if (nb == 1)
                {
                    //single page pdf

                    var outputPath = "";
                    if (string.IsNullOrEmpty(name) && format != null)
                    {
                        outputPath = FSTools.AddBackSlash(outputDirectory) + format.Get(0, false);
                    }
                    else
                    {
                        outputPath = FSTools.AddBackSlash(outputDirectory) + name;
                    }

                    File.WriteAllBytes(outputPath, data);
                    list.Add(outputPath);

                    deleteTemp(tempPath);

                    return list;

                }

                int index = 0;

                //loop through the page count and split the pages
                for (int currentPageCount = 1; currentPageCount <= nb; currentPageCount++)
                {


                    string newPageFilePath = "";

                    // For name scan.pdf, 3 pages give scan_00.pdf, scan_01.pdf and scan_02.pdf.
                    // With more than 100 pages the names become scan___00000_A.pdf and so on, a
                    // pattern FormatTools.RemoveFileEnd recognises. index counts only kept pages,
                    // so numbers stay contiguous after blank pages are dropped.
                    if (format != null)
                    {
                        newPageFilePath = FSTools.AddBackSlash(outputDirectory) + format.Get(index, false);
                    }
                    else
                    {
                        if (nb > 100)
                        {
                            newPageFilePath = FSTools.AddBackSlash(outputDirectory) + FSTools.RemoveExtention(name) + "___" + FormatTools.FormatInt(5, index) + "_A.pdf";

                        }
                        else
                        {
                            newPageFilePath = FSTools.AddBackSlash(outputDirectory) + FSTools.RemoveExtention(name) + "_" + FormatTools.FormatInt(2, index) + ".pdf";
                        }
                    }



                    // Extraction uses 1-based page numbers, so currentPageCount is the source page
                    // while index is the 0-based output number.
                    qp.ExtractFilePagesEx(tempPath, "", newPageFilePath, currentPageCount.ToString(), 0);

                    if (removeBlank)
                    {
                        // The page is rendered 1000 pixels wide at 96 DPI only for the blank test;
                        // a page that fails to render is kept.
                        var bmp = Rasterizer.GetImageFast(0, File.ReadAllBytes(newPageFilePath), 1000, 96);
                        if (bmp != null)
                        {
                            if (BlankDetector.IsBlank(bmp))
                            {
                                bmp.Dispose();
                                deleteTemp(newPageFilePath);
                                continue; //we don't add to the list
                            }
                        }
                    }


                    list.Add(newPageFilePath);

                    // If the stored document id is 0, the split stops: the temp copy is deleted
                    // and an empty list is returned, but page files already written stay on disk.
                    // Otherwise the id is refreshed from the selected document.
                    if (docId != 0)
                    {
                        docId = qp.SelectedDocument();
                        qp.RemoveDocument(docId);
                    }
                    else
                    {
                        deleteTemp(tempPath);
                        list.Clear();
                        return list;
                    }

                    index++;

                }

            }

            deleteTemp(tempPath);

            return list;

        }

        public byte[] PdfFromImage(byte[] data, int resolution = 300, List<Link> links = null)
        {
            var tempPath = getTempFile(data);

            qp.NewDocument();

            int imgId = qp.AddImageFromFile(tempPath, 0);
            qp.SelectImage(imgId);
            int imgW = qp.ImageWidth();
            int imgH = qp.ImageHeight();

            qp.SetOrigin(1);
            int imgPageId = qp.DrawImage(0, 0, imgW, imgH);

            // The image is first drawn at its pixel size, and the page is then sized in points.
            // For a 2480 x 3508 image at 300, ratio is 0.24 and the page is 595.2 x 841.92 points.
            float ratio = 72f / resolution; /*72 dpi is a 1:1 ratio -> 300 dpi out pdf image will be very small but in 300 dpi*/
            qp.SetPageDimensions(imgW * ratio, imgH * ratio);

            // FitImage then stretches the image over the whole resized page, so its pixel density
            // matches resolution.
            qp.FitImage(0, 0, imgW * ratio, imgH * ratio, 0, 0, 0); /*stretch to fit*/

            //add link
            if (links != null)
            {
                // Link rectangles are given in image pixels and scaled by the same ratio so they
                // land over the same spot on the page.
                for (int i = 0; i < links.Count; i++)
                {
                    var link = links[i];
                    qp.AddLinkToWeb(link.Left * ratio, link.Top * ratio, link.Width * ratio, link.Height * ratio, link.Value, 0);
                }

            }

            var outputPath = getTempFile();

            var res = qp.SaveToFile(outputPath);

            byte[] pdf = null;

            // A failed save leaves pdf null, and the document is removed from the library only
            // when the save succeeds.
            if (res != 0)
            {
                qp.RemoveDocument(qp.SelectedDocument());

                pdf = File.ReadAllBytes(outputPath);
            }


            qp.ClearImage(imgPageId);
            qp.ClearImage(imgId);
            deleteTemp(tempPath);
            deleteTemp(outputPath);

            return pdf;
        }

        public bool Merge(string[] paths, string output_path)
        {

            //create file list
            string guid = Guid.NewGuid().ToString();
            // Each call names its file list with a fresh GUID, so lists from different calls
            // cannot mix. The first path the library refuses makes Merge return false before any
            // merging.
            for (int i = 0; i < paths.Length; i++)
            {
                var res = qp.AddToFileList(guid, paths[i]);
                if (res == 0)
                    return false;
            }

            //merge list
            int nb = qp.MergeFileList(guid, output_path);

            //Clear the list afterwards.
            qp.ClearFileList(guid);

            // MergeFileList returns how many files it merged; anything short of all of them counts
            // as failure.
            if (nb != paths.Length)
                return false;

            return true;

        }


        public byte[] RemoveAnnotations(byte[] data, string author)
        {

            var tempPath = getTempFile(data);

            // Input and output are the same temp file, so it is rewritten in place and re-read
            // only when an annotation was removed. Otherwise the original bytes come back
            // unchanged.
            if (RemoveAnnotations(tempPath, tempPath, author))
                data = File.ReadAllBytes(tempPath);

            deleteTemp(tempPath);

            return data;
        }

        public bool RemoveAnnotations(string input_path, string output_path, string tag)
        {
            bool removed = false;

            if (qp.LoadFromFile(input_path, "") != 0)
            {
                int docID = qp.SelectedDocument();
                int pages = qp.PageCount();

                for (int i = 1; i <= pages; i++)
                {

                    // Pages and annotations are numbered from 1. On each page only the first
                    // annotation whose property equals tag is deleted before the scan moves to the
                    // next page. A failed delete also moves on without counting as a removal.
                    qp.SelectPage(i);

                    int annotations = qp.AnnotationCount();

                    for (int j = 1; j <= annotations; j++)
                    {
                        var modified = qp.GetAnnotStrProperty(j, 110);

                        if (modified.CompareTo(tag) == 0)
                        {
                            if (qp.DeleteAnnotation(j) == 0)
                            {
                                break;
                            }

                            removed = true;
                            break;
                        }

                    }
                }


                // The file is saved only when something was removed, so output_path is left
                // untouched when the method returns false.
                if (removed)
                {
                    qp.SaveToFile(output_path);
                    qp.RemoveDocument(docID);
                    return true;
                }

                qp.RemoveDocument(docID);
            }

            return false;
        }

        public string GetText(string input_path, int pageNumber)
        {

            // pageNumber is 1-based. Text blocks are joined with single spaces into one string,
            // which stays empty when the file cannot be loaded or the page has no text blocks.
            string line = "";

            int res = qp.LoadFromFile(input_path, "");
            if (res != 0)
            {
                int docID = qp.SelectedDocument();

                qp.SelectPage(pageNumber);

                //We need to call SetTextExtractionOptions so we can get the text.
                qp.SetTextExtractionOptions(1 + 4, 1);
                /*
                SetExtractionOptions Modes
                0 = Cache in memory
                1 = Extract text
                2 = Extract decompressed page bitmaps (Page Scanning only, licensed version)
                4 = Check silent errors (Text Extraction only, licensed version)
                8 = Fast text scan - at the cost of accuracy */


                // Create a text block representing the visible text of each line in the page
                int textBlockCollectionID = qp.ExtractPageTextBlocks(4); // in coordinates: Top Left origin

                // Get the number of text blocks
                int NumberOfBlocks = qp.GetTextBlockCount(textBlockCollectionID);

                for (int blockIndex = 1; blockIndex <= NumberOfBlocks; ++blockIndex)
                {
                    string NextCharStr = qp.GetTextBlockText(textBlockCollectionID, blockIndex);

                    if (!string.IsNullOrEmpty(line))
                        line += " ";

                    line += NextCharStr;
                }

                qp.ReleaseTextBlocks(textBlockCollectionID);
                qp.RemoveDocument(docID);
            }

            return line;

        }


        public bool IsTextEmbedded(byte[] data, int countPageToCheck = 2)
        {
            // The bytes go to a temp file because the check below loads the document by path.
            var path = getTempFile(data);
            var res = IsTextEmbedded(path, countPageToCheck);
            deleteTemp(path);
            return res;
        }

        
        public bool IsTextEmbedded(string input_path, int countPageToCheck = 2)
        {
            bool embedded = false;
            int res = qp.LoadFromFile(input_path, "");
            if (res != 0)
            {
                int docID = qp.SelectedDocument();
                int count = qp.PageCount();

                // At most countPageToCheck pages are checked from the first, stopping early on a
                // shorter document. The first page with any text block makes the result true. A
                // countPageToCheck of 0 always gives false.
                for (int page = 0; page < countPageToCheck; page++)
                {
                    if (page >= count)
                        break;

                    qp.SelectPage(page + 1);

                    // Make sure the page has been interpreted.
                    qp.GetPageText(0);

                    //We need to call SetTextExtractionOptions so we can get the text.
                    qp.SetTextExtractionOptions(1 + 4, 1);
                    /*
                    SetExtractionOptions Modes
                    0 = Cache in memory
                    1 = Extract text
                    2 = Extract decompressed page bitmaps (Page Scanning only, licensed version)
                    4 = Check silent errors (Text Extraction only, licensed version)
                    8 = Fast text scan - at the cost of accuracy */


                    // Create a text block representing the visible text of each line in the page
                    int textBlockCollectionID = qp.ExtractPageTextBlocks(4); // in coordinates: Top Left origin

                    // Get the number of text blocks
                    int NumberOfBlocks = qp.GetTextBlockCount(textBlockCollectionID);

                    if (NumberOfBlocks > 0)
                    {
                        embedded = true;
                        break;
                    }



                }

                qp.RemoveDocument(docID);
            }

            return embedded;


        }

    }
}
