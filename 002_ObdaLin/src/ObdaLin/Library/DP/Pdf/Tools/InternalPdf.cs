/*
 * Counts the pages of a PDF by reading the file as text, with no PDF library. It first uses the
 * first line that begins with a /Count entry. If that gives nothing, it counts page objects with a
 * regular expression. A result of 0 means neither approach found anything, and
 * Document.GetPageCount then asks the Debenu library.
 */
using System.IO;
using System.Text.RegularExpressions;

namespace ObdaLin.Library.DP.Pdf.Tools
{
   
    public class InternalPdf
    {

        public static int GetPageCount(string pdfPath)
        {
            int pageCount = 0;
            FileStream fs = new FileStream(pdfPath, FileMode.Open, FileAccess.Read);
            TextReader reader = new StreamReader(fs);
            
            string pdfText = reader.ReadToEnd();
            
            string[] lines = pdfText.Split(new[] { "\r\n", "\r", "\n" }, System.StringSplitOptions.RemoveEmptyEntries);
            if (lines != null)
            {
                for (int i = 0; i < lines.Length; i++)
                {
                    string text = lines[i];
                    bool found = false;
                    // A line /Count 12 becomes 12, and for <</Count 12/Kids the text is also cut
                    // at the next '/', again giving 12. Only the first such line is used; if it
                    // does not parse, pageCount stays 0 and the regex count runs.
                    if (text.IndexOf("/Count") == 0)
                    {
                        text = text.Replace("/Count ", "");
                        found = true;
                    }

                    if (text.IndexOf("<</Count") == 0)
                    {
                        text = text.Replace("<</Count ", "");
                        int pos = text.IndexOf("/");
                        if (pos>-1)
                            text = text.Substring(0, pos);
                        found = true;
                    }

                    if (found)
                    {
                        int.TryParse(text, out pageCount);
                        break;
                    }
                }
            }

            if (pageCount == 0)
            {
                //Find all "/Type /Page" and ignore "/Type /Pages" in the doc
                string text = pdfText;

                // Only text before the first %%EOF is searched, and the whole file is searched
                // again if that finds nothing. [^s] needs one more character that is not s, so
                // /Type /Page>> counts and /Type /Pages does not.
                int pos = text.IndexOf("%%EOF");
                if (pos > -1)
                    text = text.Substring(0, pos);
                Regex rx = new Regex(@"/Type\s*/Page[^s]");
                pageCount = rx.Matches(text).Count;
                if (pageCount == 0)
                    pageCount = rx.Matches(pdfText).Count;
            }

            reader.Close();
            fs.Close();
            return pageCount;
        }

    }
}
