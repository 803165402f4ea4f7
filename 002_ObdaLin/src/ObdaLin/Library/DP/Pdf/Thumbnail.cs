/*
 * Shrinks a bitmap to outWidth pixels wide and returns it as a Base64 JPEG string, optionally also
 * saving it to save_path. The input bitmap is disposed, so callers must not use it afterwards.
 */
using System.Drawing;
using System.Drawing.Imaging;
using ObdaLin.Library.DP.Pdf.Tools;

namespace ObdaLin.Library.DP.Pdf
{
    public class Thumbnail
    {
        public static string Create(Bitmap image, bool get_base64 = true, string save_path = "", int outWidth = 200)
        {

            if (image == null)
                return "";

            if (image != null)
            {

                var smallBmp = ImaginTools.ResizeBitmapFromWidth(image, outWidth);

                image.Dispose();

                var str_res = "";

                // With get_base64 false the result is an empty string, for calls that only want
                // the file at save_path.
                if (get_base64)
                    str_res = ImaginTools.ToBase64String(smallBmp, ImageFormat.Jpeg);

                if (!string.IsNullOrEmpty(save_path))
                    smallBmp.Save(save_path);

                smallBmp.Dispose();
                return str_res;
            }


            return "";
        }
    }
}
