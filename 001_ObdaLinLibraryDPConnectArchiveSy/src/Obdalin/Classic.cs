/*
 * Wraps one PriteRix connection and remembers which folder and book year are open, so repeated
 * lookups for the same folder and year do not reopen them. GetAccounting runs the steps in order:
 * GetFolderCode picks the folder, OpenFolder switches to it and closes any other, OpenBookYear
 * opens the year, and only then is the connection queried. The static helpers search a
 * FolderInformation or Bookyear by letter, number or code. The nested Convert class turns text
 * fields into ints, whole amounts and dates.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using ObdaLin.Library.DP.Pdf.Tools;
using PriteRix;
using PriteRix.Classes;

using ObdaLin.Library.DP.Connect.ArchiveSync.Tools;

namespace ObdaLin.Library.DP.Connect.ArchiveSync.Obdalin
{
    public class Classic
    {
        /// <summary>
        /// Folder data from the last successful OpenFolder, or null while no folder is open; Close
        /// uses it to decide whether anything needs closing.
        /// </summary>
        protected FolderInformation currentFolder;
        protected PriteRix.PriteRix connection;

        public PriteRix.PriteRix Connection
        {
            get { return this.connection; }
        }

        /// <summary>
        /// Name of the open book year, or empty when none is open; OpenFolder clears it every time
        /// it opens a folder, so a year is opened again after a folder switch.
        /// </summary>
        protected string currentBookYear = "";
        /// <summary>
        /// Code of the open folder; an empty value means no folder is open, and OpenFolder uses
        /// that to decide whether to close first.
        /// </summary>
        protected string currentFolderName = "";

        public Classic(string obdalinIniPath, string orgDirectory = null, string tmpDirectory = null)
        {
            connection = new PriteRix.PriteRix();
            // Init runs before any other call on the connection; null directories are passed to it
            // as given.
            connection.Init(obdalinIniPath, orgDirectory, tmpDirectory);
        }

        public FolderInformation OpenFolder(string folderCode)
        {
            // When a folder is already open, a matching code reuses the cached data and a
            // different code closes the old folder first.
            if (!string.IsNullOrEmpty(currentFolderName))
            {
                if (currentFolderName != folderCode)
                {
                    this.Close();
                    currentFolder = null;
                    currentFolderName = "";
                }
                else
                {
                    // no change in folder info necessary
                    return currentFolder;
                }
            }

            // Resets the state so that a failed open below leaves nothing marked as open and drops
            // any cached book year.
            currentBookYear = "";
            currentFolder = null;
            currentFolderName = "";

            // OpenDossier signals success with 1; any other result, or a null connection, makes
            // the method return null.
            if (connection != null && connection.OpenDossier(folderCode) == 1)
            {
                try
                {
                    currentFolder = connection.GetFolderInformation();
                    currentFolderName = folderCode;
                }
                catch(Exception e)
                {
                    // Logs the error and returns null; currentFolderName stays empty, so the next
                    // call tries the open again.
                    Logger.Error<Classic>(new Logger.Log("message", "Crash while GetFolderInformation() for the Folder {folder.name}.".Replace("{folder.name}", folderCode)).AddValue("exception", e.Message));
                    currentFolder = null;
                }
            }

            return currentFolder;
        }

        public bool OpenBookYear(string bookYearName)
        {
            // The same year as last time returns true without calling the connection.
            if (!string.IsNullOrEmpty(currentBookYear) && currentBookYear.CompareTo(bookYearName) == 0)
            {
                return true;
            }
            currentBookYear = "";

            // Any result other than 1 leaves currentBookYear empty and returns false.
            if (connection != null && connection.OpenBookYear(bookYearName, false) == 1)
            {
                currentBookYear = bookYearName;
                return true;
            }

            return false;
        }

        public AccountingInformation GetAccounting(Bookyear bookYear, Journal journal, Period period, string docNumber, string folderCode = "")
        {
            // Each missing argument or failed step returns null instead of throwing.
            if (period == null) return null;
            if (journal == null) return null;
            if (bookYear == null) return null;
            if (connection != null)
            {
                // The book year's ArchiveName overrides the folderCode argument.
                folderCode = GetFolderCode(bookYear, folderCode);
                if (!string.IsNullOrEmpty(folderCode))
                {
                    // Open folder to get information
                    if (OpenFolder(folderCode) != null)
                    {
                        if (OpenBookYear(bookYear.Name))
                        {
                            // The query is keyed on the journal code, the document number, the
                            // year's letter and the period number.
                            return connection.GetAccountingInformation(journal.Code, docNumber, bookYear.Letter, period.Number);
                        }
                    }
                }
            }

            return null;
        }

        public string GetFolderCode(Bookyear bookYear, string folderCode)
        {
            // bookYear must not be null. For example, ArchiveName "X1" returns "X1" whatever
            // folderCode is, and an empty ArchiveName returns folderCode unchanged.
            if (!string.IsNullOrEmpty(bookYear.ArchiveName))
            {
                return bookYear.ArchiveName;
            }
            else
            {
                return folderCode;
            }
        }

        public string GetBankName(string country, string ibanPrefix, string bic)
        {
            if (connection != null)
            {
                return connection.GetBankName(country, ibanPrefix, bic);
            }

            // Without a connection the name is an empty string rather than null;
            // ComputeBankReference reads that as no bank found.
            return "";
        }

        public void UpdateCot(Bookyear bookYear, Journal journal, NameInfo nameInfo, int id)
        {
            // The period is matched by its Number against nameInfo.Period, and nothing is updated
            // when no period matches.
            Period currentPeriod = Classic.GetPeriod(bookYear, nameInfo.Period);

            if (currentPeriod != null)
            {
                connection.Connect.UpdateCOTFile(journal.Code, journal.Type, nameInfo.DocNumber, bookYear.Letter, currentPeriod.Number, id.ToString(), false, false, false);
            }
        }

        public void Close()
        {
            // Only close when a folder is open
            if (currentFolder != null)
            {
                // Clearing both fields lets the next OpenFolder start fresh.
                connection.CloseDossier();
                currentFolder = null;
                currentFolderName = "";
            }
        }

        //----------------------------------------------------
        //
        //  SEARCH METHODS HELPERS
        //
        //----------------------------------------------------

        public static Bookyear GetBookYear(FolderInformation folderInfo, string letter)
        {
            if (folderInfo != null)
            {
                // Linear search that returns the first book year whose Letter equals letter
                // exactly; a null folder or no match gives null. GetPeriod and GetJournal below
                // follow the same pattern.
                for (int c = 0; c < folderInfo.Bookyears.Count; c++)
                {
                    if (folderInfo.Bookyears[c].Letter == letter)
                    {
                        return folderInfo.Bookyears[c];
                    }
                }
            }
            return null;
        }

        public static Period GetPeriod(Bookyear bookYear, string number)
        {
            if (bookYear != null)
            {
                for (int c = 0; c < bookYear.Periods.Count; c++)
                {
                    if (bookYear.Periods[c].Number == number)
                    {
                        return bookYear.Periods[c];
                    }
                }
            }
            return null;
        }

        public static Journal GetJournal(Bookyear bookYear, string code)
        {
            if (bookYear != null)
            {
                for (int c = 0; c < bookYear.Journals.Count; c++)
                {
                    if (bookYear.Journals[c].Code == code)
                    {
                        return bookYear.Journals[c];
                    }
                }
            }
            return null;
        }

        //----------------------------------------------------
        //
        //   MISC HELPER
        //
        //----------------------------------------------------
        public string ComputeBankReference(string folderCode, Journal journal)
        {
            string bankName = "";
            // Returns "" when the IBAN is blank or has 8 characters or fewer, because no bank name
            // is looked up in those cases.
            if (!string.IsNullOrWhiteSpace(journal.IBAN))
            {
                if (journal.IBAN.Length > 8)
                {
                    // Open up folder to query additional information, if any...
                    string country = journal.IBAN.Substring(0, 2);
                    // Example: for IBAN "BE00123456789012" the country is "BE", Substring(5, 3)
                    // gives "234", and the last four characters give the suffix " 9012".
                    string ibanPrefix = journal.IBAN.Substring(5, 3);
                    // Opens the folder first so that GetBankName runs against it.
                    OpenFolder(folderCode);
                    bankName = GetBankName(country, ibanPrefix, journal.BIC);
                }

                // Append the last IBAN digits if bankName and IBAN are available
                if (!string.IsNullOrEmpty(bankName))
                {
                    string ibanSuffix = "";

                    if (!string.IsNullOrEmpty(journal.IBAN))
                    {
                        string trimmedValue = journal.IBAN.Trim();
                        // The suffix is taken from the trimmed IBAN, while country and prefix come
                        // from the untrimmed value.
                        if (trimmedValue.Length > 4)
                        {
                            ibanSuffix = " " + trimmedValue.Substring(trimmedValue.Length - 4, 4);
                        }
                    }

                    bankName = bankName + ibanSuffix;
                }
            }
            return bankName;
        }

        /// <summary>
        /// Lookup from lower-case three-letter period-name prefixes to two-digit month strings. It
        /// is filled on first use and shared by all instances.
        /// </summary>
        protected static IDictionary<string, string> periodstrings;
        public static string GetPeriodDate(Period period)
        {
            if (periodstrings == null)
            {
                periodstrings = new Dictionary<string, string>();

                // Several abbreviations map to the same month; for example "mar" and "maa" both
                // give "03". The keys tr1 to tr4 give 01, 04, 07 and 10.
                periodstrings.Add("jan", "01");
                periodstrings.Add("feb", "02");
                periodstrings.Add("fév", "02");
                periodstrings.Add("maa", "03");
                periodstrings.Add("mar", "03");
                periodstrings.Add("apr", "04");
                periodstrings.Add("avr", "04");
                periodstrings.Add("mai", "05");
                periodstrings.Add("may", "05");
                periodstrings.Add("mei", "05");
                periodstrings.Add("jun", "06");
                periodstrings.Add("jul", "07");
                periodstrings.Add("aug", "08");
                periodstrings.Add("aoû", "08");
                periodstrings.Add("sep", "09");
                periodstrings.Add("okt", "10");
                periodstrings.Add("oct", "10");
                periodstrings.Add("nov", "11");
                periodstrings.Add("dec", "12");
                periodstrings.Add("déc", "12");
                periodstrings.Add("tr1", "01");
                periodstrings.Add("tr2", "04");
                periodstrings.Add("tr3", "07");
                periodstrings.Add("tr4", "10");
            }

            // The name is split at spaces. For "Mar 2021", "Mar" lowercases to "mar", which maps
            // to "03", and the result is "202103". A name with no space or an unknown prefix gives
            // "".
            string[] parts = period.Name.Split(' ');
            if (parts.Length > 1)
            {
                if (periodstrings.ContainsKey(parts[0].ToLower()))
                {
                    return parts[1] + periodstrings[parts[0].ToLower()];
                }
            }
            return "";
        }

        public class Convert
        {
            public static int? GetInt(string value, int? default_value = null)
            {
                if (!string.IsNullOrEmpty(value))
                {
                    // Only null or empty input falls back to default_value; every other string
                    // goes to FormatTools.ToSignedInt.
                    return ObdaLin.Library.DP.Pdf.Tools.FormatTools.ToSignedInt(value);
                }
                return default_value;
            }

            /// <summary>
            /// Drops the fraction at the last '.' or ',', e.g. "1234,56" gives 1234. Any thousands
            /// separator before it is removed, so "1.234,56" gives 1234.
            /// </summary>
            public static int? GetAmount(string value)
            {
                if (!string.IsNullOrEmpty(value))
                {
                    int pos = value.LastIndexOfAny(new[] { '.', ',' });
                    if (pos > -1)
                    {
                        value = value.Substring(0, pos).Replace(".", "").Replace(",", "");
                    }

                    // Without any '.' or ',' the whole string is parsed, so "1234" gives 1234.
                    return GetInt(value);
                }

                return null;
            }

            public static DateTime? GetDate(string value)
            {
                if (!string.IsNullOrEmpty(value))
                {
                    return DateTools.StringToDate(value, "D-M-Y");
                }

                return null;
            }

            public static string FormatDate(string value)
            {
                // When GetDate returns null the result is ""; a date is written as yyyy-MM-dd in
                // the invariant culture, for example 2021-03-05.
                DateTime? result = GetDate(value);
                if (result != null)
                {
                    return result.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                }

                return "";
            }

        }
    }
}
