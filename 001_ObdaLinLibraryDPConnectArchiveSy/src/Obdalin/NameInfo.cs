/*
 * Splits a file name of the form journal_period_number into its three parts and exposes the number
 * part as a nullable int.
 */
using System;
using ObdaLin.Library.DP.Pdf.Tools;

namespace ObdaLin.Library.DP.Connect.ArchiveSync.Obdalin
{
    public class NameInfo
    {
        public string NameClean;
        public string Path;
        public string Journal;
        public string Period;
        public string DocNumber;

        public int? Number
        {
            get
            {
                // An empty DocNumber gives null; otherwise the result is whatever
                // FormatTools.StringToInt returns.
                if(string.IsNullOrEmpty(DocNumber) == false)
                    return FormatTools.StringToInt(DocNumber);

                return null;
            }
        }

        /// <summary>
        /// Example: "VEN_03_0042_" loses its trailing underscore, and the name "VEN_03_0042" gives
        /// Journal "VEN", Period "03" and DocNumber "0042". A name that does not split into exactly
        /// three parts gives null.
        /// </summary>
        public static NameInfo FromPath(string path)
        {
            // Only one trailing underscore is removed, and this happens before RemoveFileEnd. Path
            // stores this trimmed value.
            if (string.IsNullOrEmpty(path) == false && path[path.Length - 1] == '_')
                path = path.Substring(0, path.Length - 1);

            var name = FormatTools.RemoveFileEnd(path);

            var tab = name.Split('_');

            NameInfo nameInfo = null;

            if (tab.Length == 3)
            {
                nameInfo = new NameInfo();
                nameInfo.Journal = tab[0];
                nameInfo.Period = tab[1];
                nameInfo.DocNumber = tab[2];
                nameInfo.Path = path;
                nameInfo.NameClean = name;
            }

            return nameInfo;
        }

        /// <summary>
        /// Requires a non-blank Period and non-empty Journal and DocNumber; it does not check that
        /// DocNumber parses as a number.
        /// </summary>
        public bool IsValid()
        {
            if (string.IsNullOrWhiteSpace(Period) || string.IsNullOrEmpty(Period))
                return false;

            if (string.IsNullOrEmpty(Journal))
                return false;

            if (string.IsNullOrEmpty(DocNumber))
                return false;

            return true;
        }
    }
}
