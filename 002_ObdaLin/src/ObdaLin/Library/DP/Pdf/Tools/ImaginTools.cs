using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace ObdaLin.Library.DP.Pdf.Tools
{
    public class ImaginTools
    {
        /// <summary>
        /// A new bitmap of the given width, the height scaled by the same ratio. The source is kept.
        /// </summary>
        public static Bitmap ResizeBitmapFromWidth(Bitmap image, int width)
        {
            int height = Math.Max(1, (int)((long)image.Height * width / image.Width));
            return Draw(image, width, height);
        }

        /// <summary>
        /// Shrinks the image, keeping its ratio, until it fits in maxWidth x maxHeight. A smaller
        /// image is returned as it is; otherwise the source is disposed and the new one returned.
        /// </summary>
        public static Bitmap Resize(Bitmap image, int maxWidth, int maxHeight)
        {
            double ratio = Math.Min((double)maxWidth / image.Width, (double)maxHeight / image.Height);
            if (ratio >= 1)
                return image;

            var res = Draw(image, Math.Max(1, (int)(image.Width * ratio)), Math.Max(1, (int)(image.Height * ratio)));
            res.SetResolution(image.HorizontalResolution, image.VerticalResolution);
            image.Dispose();
            return res;
        }

        public static string ToBase64String(Bitmap image, ImageFormat format)
        {
            using (var stream = new MemoryStream())
            {
                image.Save(stream, format);
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        private static Bitmap Draw(Image image, int width, int height)
        {
            var res = new Bitmap(width, height, PixelFormat.Format24bppRgb);
            using (var g = Graphics.FromImage(res))
            {
                g.InterpolationMode = InterpolationMode.HighQualityBicubic;
                g.DrawImage(image, 0, 0, width, height);
            }
            return res;
        }
    }
}
