// Stand-in for the commercial PDF renderer. A renderer is not rebuilt here: this one reads the page
// count and each page's MediaBox from the PDF bytes and draws blank white pages of the asked size.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace ceTe.DynamicPDF.Rasterizer
{
    public enum BitmapColorFormat { Color }

    public enum UnitType { Pixel }

    public class ImageFormat
    {
        public static readonly ImageFormat Jpeg = new ImageFormat(System.Drawing.Imaging.ImageFormat.Jpeg);

        internal readonly System.Drawing.Imaging.ImageFormat Format;

        private ImageFormat(System.Drawing.Imaging.ImageFormat format) { Format = format; }
    }

    public class ImageSize
    {
        public static readonly ImageSize Dpi72 = new ImageSize(72);
        public static readonly ImageSize Dpi96 = new ImageSize(96);
        public static readonly ImageSize Dpi150 = new ImageSize(150);
        public static readonly ImageSize Dpi300 = new ImageSize(300);

        internal readonly float Dpi;

        protected ImageSize(float dpi) { Dpi = dpi; }

        internal virtual Size PixelSize(InputPdfPage page)
        {
            return new Size((int)Math.Round(page.Width * Dpi / 72), (int)Math.Round(page.Height * Dpi / 72));
        }
    }

    public class FixedImageSize : ImageSize
    {
        private readonly Size size;

        public FixedImageSize(int width, int height, float horizontalDpi, float verticalDpi, UnitType unit) : base(horizontalDpi)
        {
            size = new Size(width, height);
        }

        internal override Size PixelSize(InputPdfPage page) { return size; }
    }

    public class InputPdfPage
    {
        public float Width { get; internal set; }
        public float Height { get; internal set; }
    }

    /// <summary>
    /// The pages of a PDF, found as its "/Type /Page" objects; a page without its own MediaBox takes
    /// the first one of the file, or US Letter.
    /// </summary>
    public class InputPdf : IDisposable
    {
        private static readonly Regex pageObject = new Regex(@"/Type\s*/Page(?![a-zA-Z])");
        private static readonly Regex mediaBox = new Regex(@"/MediaBox\s*\[\s*([-\d.]+)\s+([-\d.]+)\s+([-\d.]+)\s+([-\d.]+)\s*\]");

        public List<InputPdfPage> Pages { get; } = new List<InputPdfPage>();

        public InputPdf(byte[] data)
        {
            string text = Encoding.GetEncoding(28591).GetString(data);
            if (!text.StartsWith("%PDF"))
                throw new FormatException("The data is not a PDF document.");

            var first = mediaBox.Match(text);
            foreach (Match page in pageObject.Matches(text))
            {
                int start = text.LastIndexOf(" obj", page.Index, StringComparison.Ordinal);
                int end = text.IndexOf("endobj", page.Index, StringComparison.Ordinal);
                var box = start < 0 || end < 0 ? Match.Empty : mediaBox.Match(text.Substring(start, end - start));
                if (!box.Success)
                    box = first;
                var p = new InputPdfPage { Width = 612, Height = 792 };
                if (box.Success)
                {
                    p.Width = Number(box.Groups[3]) - Number(box.Groups[1]);
                    p.Height = Number(box.Groups[4]) - Number(box.Groups[2]);
                }
                Pages.Add(p);
            }
            if (Pages.Count == 0)
                throw new FormatException("The PDF document has no page.");
        }

        private static float Number(Group g)
        {
            return float.Parse(g.Value, CultureInfo.InvariantCulture);
        }

        public void Dispose() { }
    }

    public class RasterizerPage
    {
        private readonly InputPdfPage page;

        internal RasterizerPage(InputPdfPage page) { this.page = page; }

        public Bitmap DrawToBitmap(BitmapColorFormat colorFormat, ImageSize size, bool fit)
        {
            var pixels = size.PixelSize(page);
            var bmp = new Bitmap(Math.Max(1, pixels.Width), Math.Max(1, pixels.Height), System.Drawing.Imaging.PixelFormat.Format24bppRgb);
            using (var g = Graphics.FromImage(bmp))
                g.Clear(Color.White);
            bmp.SetResolution(size.Dpi, size.Dpi);
            return bmp;
        }
    }

    public class PdfRasterizer : IDisposable
    {
        public List<RasterizerPage> Pages { get; } = new List<RasterizerPage>();

        public PdfRasterizer(string path) : this(new InputPdf(File.ReadAllBytes(path))) { }

        public PdfRasterizer(InputPdf pdf)
        {
            foreach (var page in pdf.Pages)
                Pages.Add(new RasterizerPage(page));
        }

        public byte[][] Draw(ImageFormat format, ImageSize size)
        {
            var images = new byte[Pages.Count][];
            for (int i = 0; i < Pages.Count; i++)
            {
                using (var bmp = Pages[i].DrawToBitmap(BitmapColorFormat.Color, size, true))
                using (var stream = new MemoryStream())
                {
                    bmp.Save(stream, format.Format);
                    images[i] = stream.ToArray();
                }
            }
            return images;
        }

        public void Dispose() { }
    }
}
