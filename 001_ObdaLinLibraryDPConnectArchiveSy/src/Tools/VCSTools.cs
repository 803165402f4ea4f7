/*
 * Checks a payment reference of at least twelve digits against mod-97 check digits. A weak check
 * also accepts shorter references that contain more than digits.
 */
using ObdaLin.Library.DP.Pdf.Tools;

namespace ObdaLin.Library.DP.Connect.ArchiveSync.Tools
{
    public class VCSTools
    {
        public static bool IsValid(string vcs, bool strong_check = false)
        {
            if (string.IsNullOrEmpty(vcs))
                return false;

            var numeric = FormatTools.ToNumeric(vcs);

            // The first ten digits must leave the next two as their remainder modulo 97, and a
            // remainder of 0 is written as 97. Example: 1234567890 mod 97 is 2, so "123456789002"
            // passes.
            if (numeric.Length >= 12)
            {
                var num = numeric.Substring(0, 10);
                var index = numeric.Substring(10, 2);

                var n_num = FormatTools.ToInt64(num);
                var n_index = FormatTools.ToInt(index);

                if (n_num % 97 == n_index || (n_num % 97 == 0 && n_index == 97))
                    return true;
            }
            else if(strong_check == false)
            {
                var n_index_numeric = numeric.Length;

                var output = FormatTools.ToAlphaNumeric(vcs);

                if (output.Length > n_index_numeric)
                    return true;
            }

            return false;
        }
    }
}
