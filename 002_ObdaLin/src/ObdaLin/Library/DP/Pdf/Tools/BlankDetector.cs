/*
 * Decides whether a rendered page is blank by measuring how much its pixel colours vary. A
 * standard deviation under the fixed threshold counts as blank, and a failed measurement counts as
 * not blank, so an unreadable page is kept.
 */
using System.Drawing;
using System.Drawing.Imaging;
namespace ObdaLin.Library.DP.Pdf.Tools
{
    public class BlankDetector
    {
        public static bool IsBlank(Bitmap b)
        {

            var std = GetStdDev(b);

            if (std == -1)
                return false; //error -> don't remove

            return std < 800000;
        }

        /// <summary>
        /// Each pixel is packed into one integer as red*65536 + green*256 + blue, so white is
        /// 16777215 and red differences weigh most. Each pixel's deviation is taken against the
        /// mean of the pixels seen so far, not the final mean. Returns -1 on any exception.
        /// </summary>
        public static unsafe double GetStdDev(Bitmap b)
        {

            double stdDev = 0;

            try
            {

                double rSum = 0, sGray = 0;
                int nb_pixels = 0;

                // GDI+ still lies to us - the return format is BGR, NOT RGB.
                BitmapData bmData = b.LockBits(new Rectangle(0, 0, b.Width, b.Height), ImageLockMode.ReadOnly, b.PixelFormat);
                int stride = bmData.Stride;
                System.IntPtr Scan0 = bmData.Scan0;


                double sumSquaredMeanDiff = 0;

                byte* p = (byte*)(void*)Scan0;

                // Pixels are read as 3 bytes each, so the bitmap is expected to be 24 bits per
                // pixel. nOffset skips the row padding between width*3 bytes and the stride.
                int nOffset = stride - b.Width * 3;

                for (int y = 0; y < b.Height; ++y)
                {

                    for (int x = 0; x < b.Width; ++x)
                    {

                        nb_pixels++;

                        byte blue = p[0], green = p[1], red = p[2];

                        int colorNum = Color.FromArgb(0, red, green, blue).ToArgb();
                        rSum += colorNum;

                        sGray = rSum / (nb_pixels);

                        sumSquaredMeanDiff += System.Math.Pow((double)(colorNum) - (double)(sGray), 2);

                        stdDev = System.Math.Sqrt(sumSquaredMeanDiff / nb_pixels);

                        p += 3;
                    }
                    p += nOffset;
                }

                b.UnlockBits(bmData);
            }
            catch
            {
                return -1;
            }

            return stdDev;
        }
    }
}
