using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;

namespace ObdaLin.Library.DP.Pdf.Tools
{
    public class PdfTools
    {
        /// <summary>
        /// Wraps a JPEG in a one-page PDF without the PDF library. The page size in points is pixels × 72 /
        /// the image's resolution (96 dpi when the JPEG gives none).
        /// </summary>
        public static byte[] FromImageStream(byte[] jpeg)
        {
            int width, height;
            float dpiX, dpiY;
            using (var image = Image.FromStream(new MemoryStream(jpeg)))
            {
                width = image.Width;
                height = image.Height;
                dpiX = image.HorizontalResolution > 1 ? image.HorizontalResolution : 96;
                dpiY = image.VerticalResolution > 1 ? image.VerticalResolution : 96;
            }

            string pageWidth = (width * 72f / dpiX).ToString("0.##", CultureInfo.InvariantCulture);
            string pageHeight = (height * 72f / dpiY).ToString("0.##", CultureInfo.InvariantCulture);
            string content = "q " + pageWidth + " 0 0 " + pageHeight + " 0 0 cm /Im0 Do Q";

            var latin = Encoding.GetEncoding(28591);
            var pdf = new MemoryStream();
            var offsets = new long[6];
            void Write(string text) { var b = latin.GetBytes(text); pdf.Write(b, 0, b.Length); }

            Write("%PDF-1.4\n");
            offsets[1] = pdf.Position;
            Write("1 0 obj\n<</Type /Catalog /Pages 2 0 R>>\nendobj\n");
            offsets[2] = pdf.Position;
            Write("2 0 obj\n<</Type /Pages /Kids [3 0 R]\n/Count 1\n>>\nendobj\n");
            offsets[3] = pdf.Position;
            Write("3 0 obj\n<</Type /Page /Parent 2 0 R /MediaBox [0 0 " + pageWidth + " " + pageHeight + "] /Resources <</XObject <</Im0 4 0 R>>>> /Contents 5 0 R>>\nendobj\n");
            offsets[4] = pdf.Position;
            Write("4 0 obj\n<</Type /XObject /Subtype /Image /Width " + width + " /Height " + height + " /ColorSpace /DeviceRGB /BitsPerComponent 8 /Filter /DCTDecode /Length " + jpeg.Length + ">>\nstream\n");
            pdf.Write(jpeg, 0, jpeg.Length);
            Write("\nendstream\nendobj\n");
            offsets[5] = pdf.Position;
            Write("5 0 obj\n<</Length " + content.Length + ">>\nstream\n" + content + "\nendstream\nendobj\n");

            long xref = pdf.Position;
            Write("xref\n0 6\n0000000000 65535 f \n");
            for (int i = 1; i < 6; i++)
                Write(offsets[i].ToString("0000000000") + " 00000 n \n");
            Write("trailer\n<</Size 6 /Root 1 0 R>>\nstartxref\n" + xref + "\n%%EOF\n");

            return pdf.ToArray();
        }
    }
}
