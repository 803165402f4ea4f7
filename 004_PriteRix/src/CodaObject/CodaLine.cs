/*
 * Holds one statement movement: date, sign and amounts, classification codes, counterpart and
 * structured-reference data, global and detail flags, an optional parsed message and nested detail
 * lines. GetAmountSplit uppercases Comment and cuts it at each keyword from a SplitKey list. It
 * hands the piece next to the keyword to GetValue. GetValue scans character by character for
 * digits, separators, a leading minus and a three-letter code, then normalises what it collected
 * into an invariant decimal. Nothing here changes the line's fields.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace PriteRix.CodaObject
{
    public class CodaLine
    {

        public string SequenceHeader = string.Empty;
        public string Sequence = string.Empty;
        public DateTime? Date = null;

        public bool SignNegative = false;
        public decimal Amount;
        public decimal AmountCurr;
        public string Type = string.Empty;
        public string Family = string.Empty;
        public string Operation = string.Empty;
        public string Bank = string.Empty;
        public string Name = string.Empty;
        public string Currency = string.Empty;
        public string BIC = string.Empty;
        public string ISOCountry = string.Empty;
        public string DetailNumber = string.Empty;
        public string VCS = string.Empty;
        public string VCSType = string.Empty;
        public CodaThird CodaThird = null;
        public bool IsVCS = false;
        public string DetailType = string.Empty;
        public string Comment = string.Empty;

        public string GlobalComment = string.Empty;

        public string Detail = string.Empty;

        public bool GlobalMissing = false;

        public bool IsDetailLine = false;

        public bool IsGlobalCust = false;

        public bool IsGlobalBank = false;

        public bool IsDetailGlobalCust = false;

        public bool IsDetailGlobalBank = false;
        public bool IsCollective = false;

        public bool IsGlobal = false;

        public bool IsDetailGlobal = false;
        public CodaMessage CodaMessage = null;
        public int GLTransRecnoMatch = 0;
        /// <summary>
        /// Starts empty, so detail lines can be added without a null check.
        /// </summary>
        public IList<CodaLine> CodaLineDetails = new List<CodaLine>();

        /// <summary>
        /// Keys are tried in list order, and the first amount found is returned. The result is null
        /// when no key occurs or none yields a number. Keys are matched against the uppercased
        /// comment, so a key with lowercase letters never matches.
        /// </summary>
        public decimal? GetAmountSplit(List<SplitKey> listSplit)
        {
            string comment = this.Comment.ToUpper();
            int pos = 0;
            string tmp = string.Empty;
            string currency;
            decimal? amount = null;
            foreach (SplitKey splitKey in listSplit)
            {
                if (comment.Contains(splitKey.Key))
                {
                    tmp = comment;
                    // For a ToRight key, the loop moves past each occurrence in turn and retries
                    // on the text after it. For a left key, tmp becomes the text before the first
                    // occurrence, which cannot contain the key, so the loop runs only once.
                    while (tmp.Contains(splitKey.Key))
                    {
                        if (splitKey.ToRight)
                        {
                            pos = tmp.IndexOf(splitKey.Key) + splitKey.Key.Length;
                            tmp = tmp.Substring(pos);
                        }
                        else
                        {
                            pos = tmp.IndexOf(splitKey.Key);
                            tmp = tmp.Substring(0, pos);
                        }
                        // Example: Comment "fee EUR 12,50 x" with key "FEE" to the right gives tmp
                        // " EUR 12,50 X", and GetValue returns 12.50.
                        amount = GetValue(tmp, splitKey.ToRight, out currency);
                        if (amount != null)
                        {
                            break;
                        }
                    }
                    // This second break stops the remaining keys, which would otherwise be able to
                    // replace an amount already found.
                    if (amount != null)
                    {
                        break;
                    }
                }
            }
            return amount;
        }

        /// <summary>
        /// Returns one number read in the given direction as a non-negative decimal, or null when
        /// nothing parses. currency receives a three-letter code met during the scan, or stays
        /// empty.
        /// </summary>
        private decimal? GetValue(string comment, bool toRight, out string currency)
        {
            StringBuilder result = new StringBuilder();
            string tmp = string.Empty;
            bool breakWhile = false;
            int i = 0;
            // To the right the scan starts at the first character; to the left it starts at the
            // last character and walks back. The left loop runs down to and including the first
            // character.
            i = (toRight == true) ? 0 : (comment.Length - 1);
            currency = string.Empty;
            if (toRight)
            {
                // Spaces before the number are skipped. The number ends at a space after digits,
                // at a second minus, at a separator before any digit, or at a code met after
                // digits.
                while (i < comment.Length)
                {
                    char c = comment[i];
                    if (Char.IsDigit(c))
                    {
                        result.Append(c);
                    }
                    else if (c.Equals('-'))
                    {
                        // A minus is kept only as the first character. Met after digits it ends
                        // the number, so "12-34" yields 12.
                        if (string.IsNullOrEmpty(result.ToString()))
                        {
                            result.Append(c);
                        }
                        else
                        {
                            breakWhile = true;
                        }
                    }
                    else if (c.Equals(','))
                    {
                        // A comma or dot before anything is collected stops the scan, so ",5"
                        // yields null.
                        if (!string.IsNullOrEmpty(result.ToString()))
                        {
                            result.Append(c);
                        }
                        else
                        {
                            breakWhile = true;
                        }
                    }
                    else if (c.Equals('.'))
                    {
                        if (!string.IsNullOrEmpty(result.ToString()))
                        {
                            result.Append(c);
                        }
                        else
                        {
                            breakWhile = true;
                        }
                    }
                    else if (c.Equals(' '))
                    {
                        // A lone "-" stays open across spaces, so "- 12" collects "-12", later
                        // stripped to 12.
                        if (!string.IsNullOrEmpty(result.ToString()) && ((result.ToString() != "-")))
                        {
                            breakWhile = true;
                        }
                    }
                    else
                    {
                        // A letter counts as a code when the rest holds at least three non-space
                        // characters and positions 1 and 2 are not spaces. A space there stops the
                        // scan, and a shorter tail lets the letter be skipped.
                        string s = comment.Substring(i);
                        if (s.Trim().Length >= 3)
                        {
                            if (s[1] != ' ' && s[2] != ' ')
                            {
                                // With a space after the code, i moves past code and space (four
                                // characters counting the i++ below). Without one it moves past
                                // just the code, so in "EUR12" the scan lands on the 1.
                                if (s.Length > 3 && s[3] == ' ')
                                {
                                    currency = s.Substring(0, 3);
                                    i += 3;
                                    // A code met after digits ends the number, so "12EUR" gives 12
                                    // with currency "EUR".
                                    if (!string.IsNullOrEmpty(result.ToString()))
                                    {
                                        breakWhile = true;
                                    }
                                }
                                else
                                {
                                    currency = s.Substring(0, 3);
                                    i += 2;
                                    if (!string.IsNullOrEmpty(result.ToString()))
                                    {
                                        breakWhile = true;
                                    }
                                }
                            }
                            else
                            {
                                breakWhile = true;
                            }
                        }
                    }
                    if (breakWhile)
                    {
                        break;
                    }
                    i++;
                }
            }
            else
            {
                // Characters are prepended so result keeps the text's order. Trailing spaces are
                // skipped until digits start.
                while (i >= 0)
                {
                    char c = comment[i];
                    if (Char.IsDigit(c))
                    {
                        tmp = result.ToString();
                        result.Clear();
                        result.Append(c).Append(tmp);
                    }
                    else if (c.Equals('-'))
                    {
                        // Walking left, a minus is taken only in front of collected digits. A
                        // minus at the right end, before any digit, stops the scan with nothing
                        // collected.
                        if (!string.IsNullOrEmpty(result.ToString()))
                        {
                            tmp = result.ToString();
                            result.Clear();
                            result.Append(c).Append(tmp);
                        }
                        else
                        {
                            breakWhile = true;
                        }
                    }
                    else if (c.Equals(','))
                    {
                        if (!string.IsNullOrEmpty(result.ToString()))
                        {
                            tmp = result.ToString();
                            result.Clear();
                            result.Append(c).Append(tmp);
                        }
                        else
                        {
                            breakWhile = true;
                        }
                    }
                    else if (c.Equals('.'))
                    {
                        if (!string.IsNullOrEmpty(result.ToString()))
                        {
                            tmp = result.ToString();
                            result.Clear();
                            result.Append(c).Append(tmp);
                        }
                        else
                        {
                            breakWhile = true;
                        }
                    }
                    else if (c.Equals(' '))
                    {
                        if (!string.IsNullOrEmpty(result.ToString()))
                        {
                            breakWhile = true;
                        }
                    }
                    else
                    {
                        // A letter ends the number once digits are collected. Before that it may
                        // mark a code, and when the guard below fails the letter is just skipped.
                        if (!string.IsNullOrEmpty(result.ToString()))
                        {
                            breakWhile = true;
                        }
                        else
                        {
                            if ((comment.Length - i) >= 3 && i >= 3)
                            {
                                // Takes the three characters just before position i. This needs i
                                // >= 3, which the guard above also checks.
                                string s = comment.Substring(i - 3, 3);
                                // If the second and third of those characters are not spaces, the
                                // three become currency and i jumps back past them. Otherwise the
                                // scan stops.
                                if (s[1] != ' ' && s[2] != ' ')
                                {
                                    currency = s.Substring(0, 3);
                                    i -= 3;
                                }
                                else
                                {
                                    breakWhile = true;
                                }
                            }
                        }
                    }
                    if (breakWhile)
                    {
                        break;
                    }
                    i--;
                }
            }
            decimal amount = 0;
            // Drops one trailing non-digit, such as the comma in "12,". Only one character is
            // removed.
            if (!string.IsNullOrEmpty(result.ToString()) && !Char.IsDigit(Convert.ToChar(result.ToString().Substring(result.ToString().Length - 1, 1))))
            {
                result = new StringBuilder(result.ToString().Substring(0, result.Length - 1));
            }
            if (!string.IsNullOrEmpty(result.ToString()))
            {
                // When both separators appear, the first is taken as a thousands separator and
                // removed. "1.234,56" becomes "1234,56", and "1,234.56" becomes "1234.56".
                if (result.ToString().Contains(".") && result.ToString().Contains(","))
                {
                    if (result.ToString().IndexOf(".") < result.ToString().IndexOf(","))
                    {
                        result = result.Replace(".", "");
                    }
                    else
                    {
                        result = result.Replace(",", "");
                    }
                }
                // Any comma left becomes the decimal mark. Minus signs are removed, so the result
                // is never negative.
                result = result.Replace(",", ".");
                result = result.Replace("-", "");

                // AllowDecimalPoint with the invariant culture accepts digits and a single dot
                // only, so text such as "1.234.567" fails and gives null.
                if (decimal.TryParse(result.ToString(), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out amount))
                {
                    return amount;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns true when source starts with any string in listCompare, compared character by
        /// character and case-sensitively. It copies characters up to and including the first
        /// mismatch, then checks that copy against compare. A compare longer than source is
        /// skipped, and an empty compare always matches. Example: source "ABCD" with "ABX" copies
        /// "ABC" and fails, while with "AB" it copies "AB" and matches.
        /// </summary>
        private bool OneStringBegin(string source, IList<string> listCompare)
        {
            StringBuilder sb ;
            foreach (string compare in listCompare)
            {
                sb = new StringBuilder();
                if (source.Length >= compare.Length)
                {
                    for (int i = 0; i < compare.Length; i++)
                    {
                        sb.Append(source[i]);
                        if (source[i] != compare[i])
                        {
                            break;
                        }
                    }
                    if (sb.ToString().Equals(compare))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }

}
