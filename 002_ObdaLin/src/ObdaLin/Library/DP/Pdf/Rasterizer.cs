/*
 * Turns one page of an in-memory PDF into a System.Drawing Bitmap using the DynamicPDF rasterizer,
 * with 0-based page indexes throughout. Rasterize draws a single page at a preset DPI.
 * RasterizeFixedWidth draws every page to JPEG at a fixed pixel width and keeps one of them. Both
 * return null instead of throwing. The public GetImage(index, data) chains these from higher to
 * lower resolution until one succeeds, while GetImageFast goes straight to the fixed-width route.
 */
using System.Drawing;
using ceTe.DynamicPDF.Rasterizer;
using ObdaLin.Library.DP.Pdf.Tools;
using System.IO;

namespace ObdaLin.Library.DP.Pdf
{
    public class Rasterizer
    {
        /// <summary>
        /// Returns null when index is past the last page or drawing throws; the rasterizer is
        /// disposed in both cases, and a failure to dispose it is ignored.
        /// </summary>
        protected static Bitmap Rasterize(int index, byte[] data, ImageSize size)
        {
            var rasterizer = new PdfRasterizer(new InputPdf(data));
            Bitmap bmp = null;

            try
            {
                if (rasterizer.Pages.Count > index)
                    bmp = rasterizer.Pages[index].DrawToBitmap(BitmapColorFormat.Color, size, true);
            }
            catch
            {
                bmp = null;
            }

            if (rasterizer != null)
            {

                try
                {
                    rasterizer.Dispose();
                }
                catch
                {

                }
            }

            return bmp;

        }


        /// <summary>
        /// Renders at exactly new_width pixels wide and scales the height by the requested page's
        /// aspect ratio. Example: a 612 x 792 page with new_width 2500 gives ratio 0.2448 and
        /// height_out 3235. Returns null on any error.
        /// </summary>
        protected static Bitmap RasterizeFixedWidth(int index, byte[] data, float resolution, int new_width = 2500)
        {
            Bitmap bmp = null;
            InputPdf pdf_input = null;
            PdfRasterizer rasterizer = null;

            try
            {
                pdf_input = new InputPdf(data);

                if (pdf_input.Pages.Count > index)
                {

                    double width = pdf_input.Pages[index].Width;
                    double height = pdf_input.Pages[index].Height;
                    double ratio = width / new_width;
                    // This guard covers a zero page width, which would otherwise make the height
                    // calculation divide by zero.
                    if (ratio == 0)
                        ratio = 1;
                    int height_out = (int)((double)height / ratio);


                    rasterizer = new PdfRasterizer(pdf_input);
                    FixedImageSize size = new FixedImageSize(new_width, height_out, resolution, resolution, UnitType.Pixel);
                    // Draw renders every page of the document and returns one encoded JPEG per
                    // page, so index picks the requested page out of that array.
                    var files = rasterizer.Draw(ImageFormat.Jpeg, size);

                    if (files.Length > index)
                        bmp = new Bitmap(new MemoryStream(files[index]));

                }

            }
            catch
            {
                bmp = null;
            }

            if (rasterizer != null)
            {
                try
                {
                    rasterizer.Dispose();
                }
                catch
                {

                }
            }

            if (pdf_input != null)
            {
                try
                {
                    pdf_input.Dispose();
                }
                catch
                {

                }
            }


            return bmp;

        }


        public static Bitmap GetImage(int index, string path)
        {
            // Clears a read-only flag on the file before reading it. Failures there are ignored,
            // and any read error comes from File.ReadAllBytes.
            FSTools.RemoveReadOnly(path);
            var fileBytes = File.ReadAllBytes(path);
            return GetImage(index, fileBytes);
        }

        public static Bitmap GetImage(int index, byte[] data, int resolution)
        {

            // Only 72, 96 and 150 map to their own presets; any other value, such as 200, renders
            // at 300 DPI.
            ImageSize size = ImageSize.Dpi300;
            switch (resolution)
            {
                case 72:
                    size = ImageSize.Dpi72;
                    break;
                case 96:
                    size = ImageSize.Dpi96;
                    break;
                case 150:
                    size = ImageSize.Dpi150;
                    break;
            }

            try
            {
                var pdf_input = new InputPdf(data);

                var rasterizer = new PdfRasterizer(pdf_input);
                // A single-page document ignores the requested index, so any index returns its
                // only page.
                if (rasterizer.Pages.Count == 1)
                    index = 0;
                if (rasterizer.Pages.Count > index)
                {
                    var bmp = rasterizer.Pages[index].DrawToBitmap(BitmapColorFormat.Color, size, true);
                    rasterizer.Dispose();
                    pdf_input.Dispose();

                    return bmp;
                }
                rasterizer.Dispose();
                pdf_input.Dispose();

            }
            catch
            {

            }

            return null;

        }


        /// <summary>
        /// Skips the preset-DPI attempts and uses only the fixed-width route: new_width pixels
        /// wide, with the height following the page's aspect ratio, and null on failure.
        /// </summary>
        public static Bitmap GetImageFast(int index, byte[] data, int new_width, float resolution = 200)
        {
            return RasterizeFixedWidth(index, data, resolution, new_width);
        }

        public static Bitmap GetImage(int index, byte[] data)
        {

            int resolution = 300;

            // The order is 300 DPI, then 150 DPI, then a fixed 2500-pixel width at 300, 150 and
            // 96. resolution is overwritten even when an attempt returns null, but it is read only
            // once bmp is non-null, so it always holds the tier that produced the bitmap.
            var bmp = Rasterize(index, data, ImageSize.Dpi300);
            if (bmp == null)
            {
                bmp = Rasterize(index, data, ImageSize.Dpi150);
                resolution = 150;
            }

            if (bmp == null)
            {
                bmp = RasterizeFixedWidth(index, data, 300, 2500);
                resolution = 300;
            }

            if (bmp == null)
            {
                bmp = RasterizeFixedWidth(index, data, 150, 2500);
                resolution = 150;
            }

            if (bmp == null)
            {
                bmp = RasterizeFixedWidth(index, data, 96, 2500);
                resolution = 96;
            }


            if (bmp != null)
            {
                // SetResolution changes only the DPI stored on the bitmap, not its pixel size, so
                // pixel-to-physical conversions use the DPI of the tier that succeeded.
                bmp.SetResolution(resolution, resolution);
            }

            return bmp;

        }
    }
}
