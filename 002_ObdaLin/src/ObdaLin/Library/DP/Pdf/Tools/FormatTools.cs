/*
 * Number and text helpers for page-file naming and parsing. They zero-pad counters, convert
 * strings to integers leniently, filter characters, and strip the page suffixes the splitters add
 * to file names through RemoveFileEnd. ToInt returns 0 and StringToInt returns null or 0 on bad
 * input rather than throwing, while ToInt64 lets Convert's exceptions through.
 */
using System;
using System.Linq;
using System.Text;

namespace ObdaLin.Library.DP.Pdf.Tools
{
    public class FormatTools
    {

        /// <summary>
        /// Left-pads with zeros up to digitCount and never truncates: FormatInt(2, 5) is 05,
        /// FormatInt(5, 12) is 00012, and FormatInt(2, 123) stays 123.
        /// </summary>
        public static string FormatInt(int digitCount, int value)
        {
            string res = value.ToString();
            if (res.Length < digitCount)
            {
                var add = new StringBuilder();
                add.Append(res);
                var missing = digitCount - res.Length;
                for (int i = 0; i < missing; i++)
                {
                    add.Insert(0, "0");
                }
                res = add.ToString();
            }
            return res;
        }

        /// <summary>
        /// Only a single leading '-' is honoured, and the rest goes through ToInt, so -12x gives
        /// -12.
        /// </summary>
        public static int ToSignedInt(string value)
        {
            bool isNegative = false;
            if (value.Length == 0)
                return 0;

            if (value[0] == '-')
            {
                value = value.Substring(1, value.Length - 1);
                isNegative = true;
            }

            int intValue = ToInt(value);

            if (isNegative)
                intValue = intValue * -1;


            return intValue;
        }

        /// <summary>
        /// Returns null unless every character is a digit. An all-digit string too large for int
        /// gives 0, because ToInt swallows the overflow.
        /// </summary>
        public static Nullable<int> StringToInt(string nbr)
        {

            if (!string.IsNullOrEmpty(nbr))
            {
                if (IsNumeric(nbr))
                {
                    return (ToInt(nbr));
                }
            }

            return null;
        }

        /// <summary>
        /// Keeps only the leading run of digits: 12ab3 gives 12, while ab and the empty string give
        /// 0. A leading sign or space also gives 0, and an overflowing value is caught and returns
        /// 0.
        /// </summary>
        public static int ToInt(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                try
                {
                    string clean = "";
                    for (int i = 0; i < value.Length; i++)
                    {
                        if (!IsNumeric(value[i]))
                            break;
                        clean += value[i].ToString();
                    }

                    if (string.IsNullOrEmpty(clean))
                        return 0;

                    return Convert.ToInt32(clean);
                }
                catch
                {
                }
            }
            return 0;
        }

        public static bool IsNumeric(char c)
        {
            return (c >= '0' && c <= '9');
        }

        public static bool IsNumeric(string value)
        {

            if (!string.IsNullOrEmpty(value))
            {
                for (int i = 0; i < value.Length; i++)
                {
                    if (!IsNumeric(value[i]))
                        return false;
                }
                return true;
            }
            return false;

        }

        public static bool IsAlpha(char c)
        {
            // ASCII letters plus the listed accented lowercase letters; accented capitals do not
            // count.
            return (c >= 'a' && c <= 'z' || c >= 'A' && c <= 'Z' || "àâèéêçîûïüùôö".Contains(c));
        }

        public static bool IsAlpha(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                for (int i = 0; i < value.Length; i++)
                {
                    if (!IsAlpha(value[i]))
                        return false;
                }
                return true;
            }
            return false;
        }

        public static Int64 ToInt64(string value)
        {
            if (!string.IsNullOrEmpty(value))
            {
                // Convert.ToInt64 throws on non-numeric or out-of-range text; only null or empty
                // input gives 0.
                return Convert.ToInt64(value);
            }
            return 0;
        }

        /// <summary>
        /// Keeps every digit wherever it is, so a1-b2 becomes 12.
        /// </summary>
        public static string ToNumeric(string str)
        {
            string res = "";

            if (!string.IsNullOrEmpty(str))
            {
                for (int i = 0; i < str.Length; i++)
                {

                    if (IsNumeric(str[i]))
                    {
                        res += str[i].ToString();
                    }

                }

            }

            return res;
        }

        public static string ToAlphaNumeric(string str)
        {
            string res = "";

            if (!string.IsNullOrEmpty(str))
            {
                for (int i = 0; i < str.Length; i++)
                {

                    if (IsAlpha(str[i]) || IsNumeric(str[i]))
                    {
                        res += str[i].ToString();
                    }

                }

            }

            return res;
        }

        public static bool IsAlphaMajNotAccent(char c)
        {
            return (c >= 'A' && c <= 'Z');
        }

        public static string RemoveFileEnd(string path)
        {
            string ending;
            // The split-off ending is discarded, and only the base name is returned.
            return RemoveFileEnd(path, out ending);
        }

        //path -> with extension
        public static string RemoveFileEnd(string path, out string fileEnd)
        {
            fileEnd = "";

            // Only the file name is used, so the folder part is dropped. The extension is removed
            // too, after stripping a .xml first, so C:\in\x.pdf.xml reduces to x.
            string name = FSTools.GetName(path);

            if (!string.IsNullOrEmpty(name))
            {

                if (FSTools.GetExtention(name).ToUpper() == "XML")
                    name = FSTools.RemoveExtention(name);

                name = FSTools.RemoveExtention(name);

                //first check ___000X_A
                if (name.Length > 10)
                {
                    // Matches the ten-character tail of three underscores, five digits, an
                    // underscore and a capital letter, as written for documents over 100 pages. In
                    // scan___00012_A the underscores start at 4, which is 14 - 10, so fileEnd is
                    // ___00012_A and scan is returned.
                    int pos = name.LastIndexOf("___");
                    if (pos == name.Length - 10)
                    {
                        var fileNumber = name.Substring(pos + 3, 5);
                        if (IsNumeric(fileNumber))
                        {
                            if (name[pos + 8] == '_')
                            {
                                if (IsAlphaMajNotAccent(name[pos + 9]))
                                {
                                    //ok new file system detected
                                    fileEnd = name.Substring(pos);
                                    return name.Substring(0, pos);
                                }
                            }

                        }
                    }
                }

                // Otherwise a tail after the last '_' that is two digits, optionally followed by V
                // or R in either case, is split off. inv_07 gives inv with fileEnd 07, and inv_07v
                // gives fileEnd 07v, while inv_123 and inv_07X are returned whole.
                int start = name.LastIndexOf('_');
                if (start > -1)
                {
                    var last = name.Substring(start + 1, name.Length - (start + 1));
                    if (last.Length == 2 || last.Length == 3)
                    {
                        if (IsNumeric(last.Substring(0, 2)))
                        {
                            //we don't want that case
                            //_01_124_02.pdf - this is not an invoice!
                            bool res = true;
                            if (last.Length == 3)
                            {
                                if (last.ToUpper()[2] != 'V' && last.ToUpper()[2] != 'R')
                                    res = false; //special case for last number is a letter!
                            }

                            if (res)
                            {
                                fileEnd = last;

                                return name.Substring(0, start);
                            }
                        }
                    }
                }
            }


            return name;
        }

    }
}
