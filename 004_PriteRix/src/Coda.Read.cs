/*
 * Parses a fixed-width bank statement file into CodaHeader objects, then matches statement lines
 * against open accounting entries held in Global.DB. ReadCodaFile reads one record per block and
 * dispatches on the first character of each record. It keeps a current header and a current
 * CodaLine, so that 2.2, 2.3 and 3.x records add to the movement opened by the last 2.1 record.
 * ReturnInfoWithOutVCS and SeekWithAmountOnly return their results through ref parameters, with
 * status "4" for not found, "2" for found and "1" for a document-number match whose amount
 * differs. Both move the shared Global.DB cursor, and ReturnInfoWithOutVCS restores the alias that
 * was active on entry; each method re-initialises MyLog before logging.
 */
#region

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using PriteRix.Classes;
using PriteRix.CodaObject;

#endregion


namespace PriteRix
{
    /**
             * CODA reporting object to read into a coda file and sort the result  
             */

    public partial class Coda
    {
        #region Read

        /// <summary>
        /// Lecture du fichier CODA uploaded
        /// </summary>
        /// <param name="path">Chemin de circulation</param>
        /// <returns>New CodaHeader</returns>
        public IList<CodaHeader> ReadCodaFile(string path)
        {
            // Each record is read as 130 characters: 128 data characters followed by a CR LF
            // terminator. This drops to 129 below when the first record ends with a
            // single-character terminator; a wrong length would shift every later record by one
            // character and break all fixed column offsets.
            int lineLength = 130;
            char[] line = new char[130];

            // Holds the current record as a string so Substring can be used with the fixed column
            // offsets below.
            string lieneString = string.Empty;
            // Stays empty when the file is missing, unreadable, rejected by the format check or
            // contains no record starting with '0'.
            IList<CodaHeader> codaHeaders = new List<CodaHeader> { };
            CodaHeader codaHeader = null;
            CodaLine codaLine = null;
            // Becomes ToTreat at the first '0' record, which is what lets '1' records be
            // processed; Finished is set whenever a header is pushed to the list.
            HeaderStatus headerStatus = HeaderStatus.NotFound;
            DateTime date;
            decimal amount;
            string ibanNum;
            // Set by the first '1' record and never reset, so '2' and '3' records that come before
            // any '1' record are skipped.
            bool notReadTransaction = false;
            // Starts a fresh log entry for this read; every later AddValue and Logger call in this
            // method adds to this same entry.
            MyLog.InitLog("Read Coda file", System.Reflection.MethodBase.GetCurrentMethod().Name, Global.SocParam.SocShortName, Global.SocParam.ShortLabel(),
                          Global.SocParam.CurrentBookyearNum.ToString());
            // Only the part after the last backslash is logged, so a path ending in \in\x.cod logs
            // x.cod; a path without a backslash is logged whole because LastIndexOf returns -1 and
            // the substring starts at 0.
            MyLog.AddValue("file_name", path.Substring(path.LastIndexOf("\\") + 1));
            Logger.Info<Coda>(MyLog);
            // A missing file is logged as an error and gives an empty list rather than an
            // exception.
            if (!File.Exists(path))
            {
                codaHeader = new CodaHeader();
                // The custom format "1000" writes a literal 1 followed by at least three
                // zero-padded digits, so a status value of 5 is logged as error code 1005.
                MyLog.AddValue("error_code", Convert.ToInt16(HeaderStatus.FileNotFound).ToString("1000")).AddValue("error_message", this.GetHeaderStatus(Convert.ToInt16(HeaderStatus.FileNotFound), string.Empty)); ;
                Logger.Error<Coda>(MyLog);
                return codaHeaders;
            }

            try
            {
                // This separate reader only inspects the first record to validate the format and
                // detect the terminator length; the file is opened again below for the actual
                // parse.
                using (StreamReader sr = new StreamReader(path, Encoding.Default))
                {
                    // An empty file skips these checks and reaches the main loop, which reads
                    // nothing and returns an empty list.
                    if (sr.ReadBlock(line, 0, 130) != 0)
                    {
                        // The first record must carry '2' at index 127, its last data character;
                        // any other value rejects the whole file as BadFormat.
                        if (line[127] != '2')
                        {
                            sr.Close();
                            MyLog.AddValue("error_code", Convert.ToInt16(HeaderStatus.BadFormat).ToString("1000")).AddValue("error_message",
                                    GetHeaderStatus(Convert.ToInt16(HeaderStatus.BadFormat), string.Empty));
                            Logger.Error<Coda>(MyLog);
                            return codaHeaders;
                        }

                        // When the block does not end in CR LF but index 128 already holds a CR or
                        // LF, each record has a one-character terminator and later reads use 129
                        // characters. Example: an LF-only file has '\n' at index 128, so
                        // lineLength becomes 129, while a CR LF file keeps 130.
                        if (line[129] != '\n' || line[128] != '\r')
                            if (line[128] == '\n' || line[128] == '\r')
                                if (line[127] == '2')
                                {
                                    lineLength = 129;
                                    // The buffer is resized too, so that new string(line) below
                                    // yields exactly one record of the new length.
                                    line = new char[129];
                                }
                    }
                }
            }
            catch (Exception)
            {
                // Any I/O or access failure during the check is logged as ErrorFileInfo and
                // returns the empty list.
                MyLog.AddValue("error_code", Convert.ToInt16(HeaderStatus.ErrorFileInfo).ToString("1000"))
                 .AddValue("error_message", GetHeaderStatus(Convert.ToInt16(HeaderStatus.ErrorFileInfo), string.Empty));
                Logger.Error<Coda>(MyLog);
                return codaHeaders;
            }

            // The main reader starts again at the beginning of the file, so the first record is
            // parsed here as a normal '0' record.
            StreamReader file = new StreamReader(path, Encoding.Default);

            // ReadBlock fills the buffer with the next record; the loop ends when it returns 0 at
            // end of file.
            while (file.ReadBlock(line, 0, lineLength) != 0)
            {
                lieneString = new string(line);

                // Dispatch on the record type in column 0; record types with no case here are
                // ignored.
                switch (lieneString[0].ToString())
                {
                    case "0":
                        // A new '0' record closes the statement being built: it is added to the
                        // list before a new header replaces it.
                        if (headerStatus == HeaderStatus.ToTreat)
                        {
                            if (codaLine != null)
                            {
                                // Clearing the current movement stops 2.2 and 2.3 records of the
                                // next statement from being attached to a line of the previous
                                // statement.
                                codaLine = null;
                            }
                            codaHeaders.Add(codaHeader);
                            headerStatus = HeaderStatus.Finished;
                        }

                        codaHeader = new CodaHeader();
                        codaHeader.FilePath = path;
                        headerStatus = HeaderStatus.ToTreat;
                        // TRIO in columns 60-63 marks the header, so that 2.1 records may override
                        // the sequence they are linked to.
                        codaHeader.IsTriodos = lieneString.Substring(60, 4).Trim().Equals("TRIO");
                        codaHeader.IdFile = lieneString.Substring(24, 10).Trim();
                        codaHeader.NameRecipient = lieneString.Substring(34, 26).Trim();

                        // The creation date is stored as DDMMYY in columns 5-10 and rebuilt as
                        // yyyyMMdd with the century fixed to 20. The short.TryParse checks come
                        // first, so the Convert.ToInt16 calls are reached only through
                        // short-circuit evaluation and cannot throw. An impossible date, such as
                        // day 31 in a 30-day month, fails TryParseExact, and any failure leaves
                        // DateCreation unset through the break.
                        if (string.IsNullOrEmpty(lieneString.Substring(5, 6).Trim()) || !short.TryParse(lieneString.Substring(9, 2), out short _) || //year
                            !short.TryParse(lieneString.Substring(7, 2), out short _) ||
                            !short.TryParse(lieneString.Substring(5, 2), out short _) ||
                            !DateTime.TryParseExact(new StringBuilder().Append(Convert.ToInt16("20" + lieneString.Substring(9, 2)).ToString("0000")).Append(
                            Convert.ToInt16(lieneString.Substring(7, 2)).ToString("00")).Append(
                            Convert.ToInt16(lieneString.Substring(5, 2)).ToString("00")).ToString(), "yyyyMMdd",
                            CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                            break;
                        codaHeader.DateCreation = date;
                        break;
                    case "1":
                        {
                            // Ignored until a '0' record has started a statement.
                            if (headerStatus != HeaderStatus.ToTreat)
                                break;
                            if (codaHeader == null)
                            {
                                codaHeader = new CodaHeader();
                                codaHeader.FilePath = path;
                            }
                            // SequenceLeft is later copied into each 2.1 line as SequenceHeader,
                            // which links the movements to this statement.
                            codaHeader.SequenceLeft = lieneString.Substring(2, 3).Trim();
                            codaHeader.SequenceRight = lieneString.Substring(125, 3).Trim();
                            // Column 1 sets the width of the bank reference: '0' takes 12
                            // characters and any other value takes 31.
                            if (lieneString[1].ToString() == "0")
                            {
                                codaHeader.BankReference = lieneString.Substring(5, 12).Trim();
                            }
                            else
                            {
                                codaHeader.BankReference = lieneString.Substring(5, 31).Trim();
                            }
                            codaHeader.BusinessAccount = lieneString.Substring(36, 3).Trim();
                            codaHeader.ISOCountry = lieneString.Substring(39, 3).Trim();
                            codaHeader.Sign = lieneString[42].ToString();

                            // The 15-digit amount carries three implied decimals: 000000001234560
                            // parses as 1234560 and becomes 1234.560. If parsing fails, Amount
                            // keeps its previous value.
                            if (decimal.TryParse(lieneString.Substring(43, 15), out amount))
                                codaHeader.Amount = amount / 1000;

                            // Unlike movement lines, the header keeps its sign in the amount
                            // itself: sign '1' turns 1234.560 into -1234.560.
                            if (codaHeader.Sign == "1")
                                codaHeader.Amount = codaHeader.Amount * (-1);

                            // Uses the same DDMMYY to yyyyMMdd conversion as the '0' record, here
                            // on columns 58-63; on failure Date is left unchanged.
                            if (!string.IsNullOrEmpty(lieneString.Substring(58, 6).Trim()) &&
                            short.TryParse(lieneString.Substring(62, 2), out short _) && //year
                            short.TryParse(lieneString.Substring(60, 2), out short _) &&
                            short.TryParse(lieneString.Substring(58, 2), out short _) &&
                            DateTime.TryParseExact(new StringBuilder().Append(Convert.ToInt16("20" + lieneString.Substring(62, 2)).ToString("0000")).Append(
                               Convert.ToInt16(lieneString.Substring(60, 2)).ToString("00")).Append(
                               Convert.ToInt16(lieneString.Substring(58, 2)).ToString("00")).ToString(), "yyyyMMdd",
                            CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                                codaHeader.Date = date;

                            codaHeader.Name = lieneString.Substring(64, 26).Trim();

                            if (headerStatus != HeaderStatus.ToTreat)
                                break;

                            // From here on, '2' and '3' records are processed.
                            notReadTransaction = true;
                            break;
                        }
                    case "2":
                        {
                            // Movement records are skipped until a '1' record has been read.
                            if (headerStatus == HeaderStatus.Finished || !notReadTransaction)
                                break;

                            switch (lieneString[1].ToString())
                            {
                                // Enregistrement 2.1
                                case "1":
                                    {

                                        // Each 2.1 record starts a new current movement. It stays
                                        // current for the following 2.2, 2.3 and 3.x records until
                                        // the next 2.1 or '0' record.
                                        codaLine = new CodaLine();
                                        codaLine.CodaMessage = new CodaMessage();
                                        codaLine.SequenceHeader = codaHeader.SequenceLeft;
                                        // For TRIO statements, a nonblank value other than 000 in
                                        // columns 121-123 replaces the inherited SequenceLeft.
                                        if (codaHeader.IsTriodos && !string.IsNullOrWhiteSpace(lieneString.Substring(121, 3)) && lieneString.Substring(121, 3).Trim() != "000")
                                            codaLine.SequenceHeader = lieneString.Substring(121, 3).Trim();

                                        // Numéro de séquence
                                        codaLine.Sequence = lieneString.Substring(2, 4).Trim();
                                        // Détail
                                        codaLine.DetailNumber = lieneString.Substring(6, 4).Trim();
                                        // Nom contrepartie
                                        codaLine.Name = lieneString.Substring(10, 21).Trim();
                                        // Signe
                                        codaLine.SignNegative = lieneString[31].ToString() == "1";
                                        // Uses the same three-implied-decimal rule as the header,
                                        // but the sign stays in SignNegative and Amount remains
                                        // positive.
                                        if (decimal.TryParse(lieneString.Substring(32, 15), out amount))
                                            codaLine.Amount = amount / 1000;

                                        // The date comes from columns 47-52 unless its day digits
                                        // are 00, in which case the date in columns 115-120 is
                                        // used instead; both are DDMMYY with century 20, and a
                                        // failed parse leaves Date unset.
                                        if (lieneString.Substring(47, 2) != "00")
                                        {
                                            if (!string.IsNullOrEmpty(lieneString.Substring(47, 6).Trim()) &&
                                                short.TryParse(lieneString.Substring(51, 2), out short _) && //year
                                                short.TryParse(lieneString.Substring(49, 2), out short _) &&
                                                short.TryParse(lieneString.Substring(47, 2), out short _) &&
                                                DateTime.TryParseExact(new StringBuilder().Append(Convert.ToInt16("20" + lieneString.Substring(51, 2)).ToString("0000")).Append(
                                                Convert.ToInt16(lieneString.Substring(49, 2)).ToString("00")).Append(
                                                Convert.ToInt16(lieneString.Substring(47, 2)).ToString("00")).ToString(), "yyyyMMdd",
                                                CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                                                codaLine.Date = date;
                                        }
                                        else
                                        {
                                            if (!string.IsNullOrEmpty(lieneString.Substring(115, 6).Trim()) &&
                                                      short.TryParse(lieneString.Substring(119, 2), out short _) && //year
                                                      short.TryParse(lieneString.Substring(117, 2), out short _) &&
                                                      short.TryParse(lieneString.Substring(115, 2), out short _) &&
                                                      DateTime.TryParseExact(new StringBuilder().Append(Convert.ToInt16("20" + lieneString.Substring(119, 2)).ToString("0000")).Append(
                                                      Convert.ToInt16(lieneString.Substring(117, 2)).ToString("00")).Append(
                                                      Convert.ToInt16(lieneString.Substring(115, 2)).ToString("00")).ToString(), "yyyyMMdd",
                                                      CultureInfo.InvariantCulture, DateTimeStyles.None, out date))
                                                codaLine.Date = date;
                                        }

                                        // Famille d'opération
                                        codaLine.Family = lieneString.Substring(54, 2);
                                        // Code d'opération
                                        codaLine.Operation = lieneString.Substring(56, 2);
                                        // Type de communication détaillée
                                        codaLine.Type = lieneString.Substring(53, 1);
                                        // The type character in column 53 sets the movement flags
                                        // that ReturnCodeType later maps back to a code; '0' and
                                        // any character without a case leave all flags false.
                                        switch (lieneString.Substring(53, 1))
                                        {
                                            case "0": // NRTC
                                                break;
                                            case "1": // NRTC global client collective
                                                codaLine.IsCollective = true;
                                                codaLine.IsGlobalCust = true;
                                                break;
                                            case "5": // Detail Nrtc global client collective
                                                codaLine.IsDetailGlobalCust = true;
                                                break;
                                            case "2": // Nrtc global banque collective
                                                codaLine.IsCollective = true;
                                                codaLine.IsGlobalBank = true;
                                                break;
                                            case "6": // Detail Nrtc global banque collective
                                                codaLine.IsDetailGlobalBank = true;
                                                break;
                                            case "3": // Nrtc global collective
                                                codaLine.IsCollective = true;
                                                codaLine.IsGlobal = true;
                                                break;
                                            case "8": // Detail Nrtc global collective
                                                codaLine.IsDetailGlobal = true;
                                                break;
                                        }
                                        // Family and operation join into a four-character code,
                                        // e.g. family 01 and operation 50 give 0150.
                                        codaLine.CodaMessage.FamilyOperationCode = codaLine.Family + codaLine.Operation;

                                        // Column 61 set to '1' marks a structured communication,
                                        // with its three-character type in columns 62-64 and its
                                        // 50-character text in 65-114. Otherwise the whole 53
                                        // characters of 62-114 become the untrimmed comment.
                                        if (lieneString[61].ToString() == "1")
                                        {
                                            codaLine.CodaMessage.IsVCS = true;
                                            codaLine.IsVCS = true;

                                            // Appending to a null Comment simply yields the new
                                            // text.
                                            codaLine.Comment += lieneString.Substring(65, 50);
                                            codaLine.VCSType = lieneString.Substring(62, 3).Trim();

                                        }
                                        else
                                        {
                                            codaLine.Comment = lieneString.Substring(62, 53);
                                        }
                                        string isoBank;
                                        if (lieneString.Substring(121, 3).Trim() != string.Empty && lieneString.Substring(121, 3).Trim() != "000")
                                        {
                                            isoBank = codaHeader.BankReference.Substring(4, 3);
                                            if (isoBank.Substring(0, 2) != "BE")
                                                isoBank = string.Empty;
                                        }

                                        // The movement is added to the header now, so later 2.2,
                                        // 2.3 and 3.x records change an object the header already
                                        // holds.
                                        codaHeader.CodaLines.Add(codaLine);

                                        break;
                                    }
                                // Enregistrement 2.2
                                case "2":
                                    {
                                        // A 2.2 record with no current movement, such as one
                                        // directly after a '0' record, is ignored.
                                        if (codaLine == null || codaHeader.CodaLines.Count <= 0)
                                            break;

                                        // codaLine2 only holds values used in the marker test
                                        // below; the data kept for the statement is written
                                        // through codaLine.
                                        CodaLine codaLine2 = new CodaLine();
                                        codaLine2.Sequence = lieneString.Substring(2, 4).Trim();
                                        codaLine2.BIC = lieneString.Substring(98, 11).Trim();

                                        if (codaLine.CodaMessage == null)
                                            codaLine.CodaMessage = new CodaMessage();

                                        codaLine.CodaMessage.BIC = lieneString.Substring(98, 11).Trim();
                                        codaLine2.Comment = lieneString.Substring(10, 53); //Communicated structured

                                        codaLine2.Name = lieneString.Substring(63, 35).Trim();
                                        codaLine.CodaMessage.CustomerReference = lieneString.Substring(63, 35).Trim();

                                        // The 53 characters of columns 10-62 are appended
                                        // untrimmed to the movement comment, after the text taken
                                        // from 2.1.
                                        codaLine.Comment += lieneString.Substring(10, 53);

                                        // The text becomes CardMessage only if it contains one of
                                        // these markers; otherwise CardMessage keeps its current
                                        // value.
                                        if (!codaLine2.Comment.Contains("BRT:") &&
                                            !codaLine2.Comment.Contains("BRUT:") &&
                                            !codaLine2.Comment.Contains("BRUTO:") &&
                                            !codaLine2.Comment.Contains("BRUTO ") &&
                                            !codaLine2.Comment.Contains("AMT:") &&
                                            !codaLine2.Comment.Contains("GRS:") &&
                                            !codaLine2.Comment.Contains("GROSS ") &&
                                            !codaLine2.Comment.Contains("/B ") &&
                                            !codaLine2.Comment.Contains(" TOT ") &&
                                            !codaLine2.Comment.Contains("ALL / "))
                                            break;

                                        codaLine.CodaMessage.CardMessage = codaLine2.Comment.Trim();

                                        break;
                                    }
                                // Enregistrement 2.3
                                case "3":
                                    {
                                        if (codaLine == null || codaHeader.CodaLines.Count <= 0)
                                            break;
                                        CodaLine codaLine3 = new CodaLine();
                                        codaLine3.Sequence = lieneString.Substring(2, 4).Trim();
                                        codaLine3.DetailNumber = lieneString.Substring(6, 4).Trim();
                                        // The counterparty account occupies 34 characters in
                                        // columns 10-43.
                                        ibanNum = lieneString.Substring(10, 34);

                                        if (codaLine3.CodaThird == null)
                                            codaLine3.CodaThird = new CodaThird();
                                        if (codaLine.CodaThird == null)
                                            codaLine.CodaThird = new CodaThird();
                                        // BE 
                                        if (char.IsNumber(ibanNum[0]) && char.IsNumber(ibanNum[1]) && lieneString.Substring(22, 1) == " ")
                                        {
                                            // Two leading digits with a space at column 22, the
                                            // 13th character of the field, mark a 12-character
                                            // account number rather than an IBAN, and it is
                                            // converted with Tools.ComputeIban below.
                                            ibanNum = ibanNum.Trim();
                                            codaLine3.CodaThird.BankReference = ibanNum;

                                            // The movement keeps the first bank reference it
                                            // receives; later 2.3 records for the same movement
                                            // only fill it while it is still empty.
                                            if (string.IsNullOrEmpty(codaLine.CodaThird.BankReference))
                                                codaLine.CodaThird.BankReference = ibanNum;

                                            int value = 0;
                                            // After spaces are removed, a trailing three-character
                                            // group that is not an integer is dropped when more
                                            // than five characters remain. Example: twelve digits,
                                            // a space and three letters give 15 characters; the
                                            // letters fail int.TryParse, so only the twelve digits
                                            // go on to ComputeIban.
                                            if (ibanNum.Replace(" ", "").Length > 5 && !int.TryParse(ibanNum.Replace(" ", "").Substring(ibanNum.Replace(" ", "").Length - 3), out value))
                                                ibanNum = ibanNum.Replace(" ", "").Substring(0, ibanNum.Replace(" ", "").Length - 3);

                                            ibanNum = Tools.ComputeIban(ibanNum);
                                            codaLine3.CodaThird.IBAN = ibanNum;
                                            // The message IBAN is overwritten by each 2.3 record,
                                            // while CodaThird.IBAN below is set only once.
                                            codaLine.CodaMessage.IBAN = ibanNum;


                                            if (string.IsNullOrEmpty(codaLine.CodaThird.IBAN))
                                                codaLine.CodaThird.IBAN = ibanNum;
                                        }
                                        else
                                        {
                                            // Anything else is taken as an IBAN already and is
                                            // only trimmed.
                                            ibanNum = ibanNum.Trim();
                                            codaLine3.CodaThird.IBAN = ibanNum;

                                            if (string.IsNullOrEmpty(codaLine.CodaThird.IBAN))
                                                codaLine.CodaThird.IBAN = ibanNum.Trim();
                                        }

                                        // At this point ibanNum holds either the computed IBAN or
                                        // the trimmed raw field.
                                        codaLine3.Bank = ibanNum;
                                        codaLine3.ISOCountry = lieneString.Substring(44, 3).Trim();
                                        codaLine3.Comment = lieneString.Substring(82, 43); // reference du paiement


                                        if (codaLine.CodaMessage == null)
                                            codaLine.CodaMessage = new CodaMessage();

                                        // An empty result leaves any IBAN already on the message
                                        // untouched.
                                        if (!string.IsNullOrEmpty(ibanNum))
                                            codaLine.CodaMessage.IBAN = ibanNum;

                                        // Columns 47-81 give the compensation reference, and the
                                        // 43 characters of 82-124 are appended to the movement
                                        // comment.
                                        codaLine.CodaMessage.CompensationReference = lieneString.Substring(47, 35).Trim();
                                        codaLine.Comment += codaLine3.Comment;

                                        break;
                                    }
                            }
                            break;
                        }
                    case "3":
                        {
                            // A '3' record needs a prior '1' record and at least one movement in
                            // the current statement; continue ends this record just as break
                            // would.
                            if (headerStatus == HeaderStatus.Finished || !notReadTransaction || codaHeader.CodaLines.Count <= 0)
                                continue;
                            // Each '3' record that passes this check becomes a detail line, added
                            // to the current movement's CodaLineDetails at the end of this case.
                            CodaLine codaLine4 = new CodaLine();
                            codaLine4.IsDetailLine = true;
                            switch (lieneString[1].ToString())
                            {
                                // Enregistrement 3.1
                                case "1":
                                    // Column 31 maps differently from 2.1: '0', '5', '6' and '8'
                                    // all set IsDetailGlobal, while '1', '2' and '3' set
                                    // IsCollective and IsGlobal, without the customer or bank
                                    // variants.
                                    switch (lieneString.Substring(31, 1))
                                    {
                                        case "0": // NRTC
                                            codaLine4.IsDetailGlobal = true;
                                            break;
                                        case "1": // NRTC global client collective
                                            codaLine4.IsCollective = true;
                                            codaLine4.IsGlobal = true;
                                            break;
                                        case "5": // Detail Nrtc global client collective
                                            codaLine4.IsDetailGlobal = true;
                                            break;
                                        case "2": // Nrtc global banque collective
                                            codaLine4.IsCollective = true;
                                            codaLine4.IsGlobal = true;
                                            break;
                                        case "6": // Detail Nrtc global banque collective
                                            codaLine4.IsDetailGlobal = true;
                                            break;
                                        case "3": // Nrtc global collective
                                            codaLine4.IsCollective = true;
                                            codaLine4.IsGlobal = true;
                                            break;
                                        case "8": // Detail Nrtc global collective
                                            codaLine4.IsDetailGlobal = true;
                                            break;
                                    }

                                    // code Partenaire
                                    if (lieneString[39].ToString() == "0")
                                    {
                                        // Column 39 set to '0' means the 73 characters of columns
                                        // 40-112 are free text. They are kept as the detail and
                                        // appended to the message, and the break only leaves the
                                        // inner switch, so the detail is still added below.
                                        codaLine4.Detail = lieneString.Substring(40, 73);
                                        if (codaLine.CodaMessage == null)
                                            codaLine.CodaMessage = new CodaMessage();

                                        if (!string.IsNullOrEmpty(codaLine.CodaMessage.Message))
                                            codaLine.CodaMessage.Message += "\n\r";

                                        codaLine.CodaMessage.Message += lieneString.Substring(40, 73).Trim();

                                        break;
                                    }

                                    // Otherwise columns 40-42 give a detail type, stored on both
                                    // the detail and the movement, and the detail text starts at
                                    // column 43.
                                    codaLine4.DetailType = lieneString.Substring(40, 3);
                                    codaLine.DetailType = lieneString.Substring(40, 3);
                                    codaLine4.Detail = lieneString.Substring(43, 73);
                                    break;
                                // Enregistrement 3.2
                                case "2":
                                    // 3.2 text from columns 10-114 is appended to the message,
                                    // with a \n\r separator when the message already has text.
                                    codaLine4.Detail = lieneString.Substring(10, 105);
                                    if (codaLine.CodaMessage == null)
                                        codaLine.CodaMessage = new CodaMessage();

                                    if (!string.IsNullOrEmpty(codaLine.CodaMessage.Message))
                                        codaLine.CodaMessage.Message += "\n\r";

                                    codaLine.CodaMessage.Message += lieneString.Substring(10, 105).Trim();

                                    // The same text is also appended to the previous detail line,
                                    // continuing it, before this record is added as its own
                                    // detail.
                                    if (codaLine.CodaLineDetails?.Count > 0)
                                        codaLine.CodaLineDetails[codaLine.CodaLineDetails.Count - 1].Detail += codaLine4.Detail;
                                    break;
                                // Enregistrement 3.3
                                case "3":
                                    // 3.3 follows the same pattern with 90 characters from columns
                                    // 10-99.
                                    codaLine4.Detail = lieneString.Substring(10, 90);
                                    if (codaLine.CodaMessage == null)
                                        codaLine.CodaMessage = new CodaMessage();

                                    if (!string.IsNullOrEmpty(codaLine.CodaMessage.Message))
                                        codaLine.CodaMessage.Message += "\n\r";

                                    codaLine.CodaMessage.Message += lieneString.Substring(10, 90).Trim();

                                    if (codaLine.CodaLineDetails?.Count > 0)
                                        codaLine.CodaLineDetails[codaLine.CodaLineDetails.Count - 1].Detail += codaLine4.Detail;
                                    break;
                            }
                            // For a sub-type without a case, Detail is null, so no text is added
                            // here, yet an empty detail line is still appended.
                            codaLine.Detail += codaLine4.Detail;
                            codaLine.CodaLineDetails.Add(codaLine4);
                            break;
                        }
                }
            }
            // The last statement has no later '0' record to close it, so it is added here.
            if (headerStatus == HeaderStatus.ToTreat)
            {
                if (codaLine != null)
                {
                    codaLine = null;
                }
                codaHeaders.Add(codaHeader);
                headerStatus = HeaderStatus.Finished;
            }
            file.Close();
            return codaHeaders;
        }

        /// <summary>
        /// Recherche l'écriture ouverte correspondant à une ligne CODA sans communication structurée
        /// </summary>
        /// <param name="Comm">La communication de la ligne CODA</param>
        /// <param name="AccountNum">Numero du tiers (s'il existe)</param>
        /// <param name="nAmount">Le montant de la ligne CODA</param>
        private void ReturnInfoWithOutVCS(string Comm, string AccountNum, decimal nAmount, ref string Document, ref string nAccountGL, ref string nAccountRp, ref string nType, ref string nStatus, ref Int32 nRecno)
        {
            // The active alias is saved here and restored before each return, because the queries
            // below switch the active selection.
            string alias = Global.DB.GetCurrentAlias();
            string nAccountNum = string.Empty;
            string nAccountType = string.Empty;

            int nRecnoCap = 0;
            int nRecnoMul = 0;

            MyLog.InitLog("ImportCoda", System.Reflection.MethodBase.GetCurrentMethod().Name, Global.SocParam.SocShortName, Global.SocParam.ShortLabel(),
                          Global.SocParam.CurrentBookyearNum.ToString());
            MyLog.AddValue("file_name", PathFile.Substring(PathFile.LastIndexOf("\\") + 1));
            Logger.Info<Coda>(MyLog);
            // ReturnNumAccnt receives AccountNum and the amount and may fill nAccountNum,
            // nAccountType and nAccountGL. A nonblank nAccountNum leads to the third-party search;
            // otherwise only the amount search is possible.
            ReturnNumAccnt(AccountNum, ref nAccountNum, ref nAccountType, ref nAccountGL, nAmount);

            if (!string.IsNullOrWhiteSpace(nAccountNum))
            {
                // The third party found becomes the default result, even when no open entry
                // matches.
                nAccountRp = nAccountNum;
                nType = nAccountType;

                // The key is the account type followed by the account number padded to 10
                // characters, passed twice with the same value; e.g. type 1 and number 4000 give
                // 1, then 4000, then six spaces.
                Global.DB.AddQuery("ACT", "TRANSOPEN", "OPEN", "", 0, (nAccountType + nAccountNum.PadRight(10)), (nAccountType + nAccountNum.PadRight(10)), "NO COMMENT");
                Global.DB.ActivateQuery("TRANSOPEN");
                Global.DB.MoveTop();


                // Status starts as not found, and the loop stops early only on status 2.
                nStatus = "4"; // => Pas trouvé  
                while (!Global.DB.SelectionEof() && nStatus != "2")
                {
                    // First test: a nonblank COMMENT or COMMENTEXT that appears in the
                    // communication, compared without case after trimming. A text match fills the
                    // outputs, but status 2 also needs AMOUNTEUR to equal nAmount; otherwise
                    // scanning continues and a later row may overwrite those outputs.
                    if ((!string.IsNullOrWhiteSpace((Global.DB.GetStringValue("COMMENT"))) && Comm.ToUpper().Trim().Contains(Global.DB.GetStringValue("COMMENT").ToUpper().Trim())) ||
                        (!string.IsNullOrWhiteSpace((Global.DB.GetStringValue("COMMENTEXT"))) && Comm.ToUpper().Trim().Contains(Global.DB.GetStringValue("COMMENTEXT").ToUpper().Trim())))
                    {
                        Document = Global.DB.GetStringValue("ACT->DBKCODE") + Global.DB.GetStringValue("ACT->BOOKYEAR") + Global.DB.GetStringValue("ACT->PERIOD") + Global.DB.GetStringValue("ACT->DOCNUMBER").PadLeft(8);
                        nAccountGL = Global.DB.GetStringValue("ACT->ACCOUNTGL");
                        nAccountRp = Global.DB.GetStringValue("ACT->ACCOUNTRP");
                        nType = Global.DB.GetStringValue("ACT->DOCTYPE");

                        if (Convert.ToDecimal(Global.DB.GetFieldValue("AMOUNTEUR")) == nAmount)
                        {
                            nStatus = "2";   // trouvé
                            nRecno = Global.DB.RecNo();
                        }
                    }
                    else if (!string.IsNullOrWhiteSpace(Global.DB.GetStringValue("DBKTYPE")) && (Convert.ToInt16(Global.DB.GetStringValue("DBKTYPE")) < 4) &&
                            Comm.ToUpper().Trim().Contains(Global.DB.GetStringValue("DOCNUMBER").ToUpper().Trim()))
                    {
                        // Second test: journals with DBKTYPE below 4 whose DOCNUMBER appears in
                        // the communication. An equal amount counts as found; otherwise the row is
                        // remembered in nRecnoMul, and the last such row wins.
                        Document = Global.DB.GetStringValue("ACT->DBKCODE") + Global.DB.GetStringValue("ACT->BOOKYEAR") + Global.DB.GetStringValue("ACT->PERIOD") + Global.DB.GetStringValue("ACT->DOCNUMBER").PadLeft(8);
                        nAccountGL = Global.DB.GetStringValue("ACT->ACCOUNTGL");
                        nAccountRp = Global.DB.GetStringValue("ACT->ACCOUNTRP");
                        nType = Global.DB.GetStringValue("ACT->DOCTYPE");
                        if (Convert.ToDecimal(Global.DB.GetFieldValue("AMOUNTEUR")) == nAmount)
                        {
                            nStatus = "2";   // trouvé
                            nRecno = Global.DB.RecNo();
                        }
                        else
                        {
                            nRecnoMul = Global.DB.RecNo();
                        }
                    }
                    // cherche un  montant complet uniquement dans le tiers sélectionné      
                    else if (Convert.ToDecimal(Global.DB.GetFieldValue("AMOUNTEUR")) == nAmount)
                    {
                        // Third test: rows matching only by amount. The first such row sets
                        // nRecnoCap and a second sets -1, which marks the amount as ambiguous so
                        // it is not used; e.g. two open entries of 100.00 on this third party
                        // leave nRecnoCap at -1.
                        if (nRecnoCap == 0)
                            nRecnoCap = Global.DB.RecNo();
                        else
                        {
                            nRecnoCap = -1;
                        }
                    }
                    Global.DB.MoveNext();
                }

                // Without a full match, a unique amount row is preferred and returns status 2;
                // otherwise the last document-number row is used with status 1. Example: nRecnoCap
                // -1 and nRecnoMul 7 move the cursor to record 7 and return 1.
                if (nStatus == "4" && (nRecnoCap > 0 || nRecnoMul != 0))
                {
                    Global.DB.MoveAbsolute(nRecnoCap > 0 ? nRecnoCap : nRecnoMul);
                    Document = Global.DB.GetStringValue("ACT->DBKCODE") + Global.DB.GetStringValue("ACT->BOOKYEAR") + Global.DB.GetStringValue("ACT->PERIOD") + Global.DB.GetStringValue("ACT->DOCNUMBER").PadLeft(8);
                    nAccountGL = Global.DB.GetStringValue("ACT->ACCOUNTGL");
                    nAccountRp = Global.DB.GetStringValue("ACT->ACCOUNTRP");
                    nType = Global.DB.GetStringValue("ACT->DOCTYPE");
                    nRecno = Global.DB.RecNo();
                    nStatus = nRecnoCap > 0 ? "2" : "1";
                }
            }
            else
            {
                // Without a third party, a zero amount triggers no search at all.
                if (nAmount != 0)
                {
                    SeekWithAmountOnly(nAmount, Comm, ref Document, ref nAccountGL, ref nAccountRp, ref nType, ref nStatus, ref nRecno);
                }
            }

            // Trat VCS uniquement pour les clients => clean du code de retour
            if (!string.IsNullOrWhiteSpace(Tools.GetItemValueInList(ParamCoda, "ONLYVCSCLI")) && Tools.GetItemValueInList(ParamCoda, "ONLYVCSCLI") == "1" && nType == "1")
            {
                // When the ONLYVCSCLI setting is 1, a result of type 1 is cleared back to not
                // found, with an empty document, type and accounts and record 0.
                nStatus = "4";
                nAccountGL = "";
                nAccountRp = "";
                nType = "";
                Document = "";
                nRecno = 0;

                MyLog.AddValue("Document", Document);
                MyLog.AddValue("AccountGL", nAccountGL);
                MyLog.AddValue("AccountRp", nAccountRp);
                MyLog.AddValue("Type", nType);
                MyLog.AddValue("Status", nStatus);
                MyLog.AddValue("Recno", nRecno.ToString());
                Logger.Info<Coda>(MyLog);
                // Restoring the alias is needed here because this branch returns early.
                Global.DB.ActivateAlias(alias);
                return;
            }

            // The normal path logs the same result fields and then restores the saved alias.
            MyLog.AddValue("Document", Document);
            MyLog.AddValue("AccountGL", nAccountGL);
            MyLog.AddValue("AccountRp", nAccountRp);
            MyLog.AddValue("Type", nType);
            MyLog.AddValue("Status", nStatus);
            MyLog.AddValue("Recno", nRecno.ToString());
            Logger.Info<Coda>(MyLog);
            Global.DB.ActivateAlias(alias);
        }
        /// <summary>
        /// Renvoi le type de code
        /// </summary>
        /// <param name="codaLine">codaLine</param>
        /// <returns></returns>
        private string ReturnCodeType(CodaLine codaLine)
        {
            //global client collective + lineStringFor2nd lineStringFor3nd
            if (codaLine.IsCollective && codaLine.IsGlobalCust)
                return "1";
            //detail global client collective
            else if (codaLine.IsDetailGlobalCust)
                return "5";
            //global banque collective + lineStringFor2nd lineStringFor3nd
            else if (codaLine.IsCollective && codaLine.IsGlobalBank)
                return "2";
            //detail global banque collective
            else if (codaLine.IsDetailGlobalBank)
                return "6";
            //global collective + lineStringFor2nd lineStringFor3nd
            else if (codaLine.IsCollective && codaLine.IsGlobal)
                return "3";
            //detail global collective
            else if (codaLine.IsDetailGlobal)
                return "8";

            // Flags are tested in this order so that a 2.1 line maps back to the type that set it:
            // 1, 5, 2, 6, 3, 8, and 0 when no flag is set, as for type 0 or an unknown type. 3.1
            // detail lines only carry IsCollective with IsGlobal, or IsDetailGlobal, so they give
            // 3 or 8; e.g. a 3.1 record with '5' in column 31 returns 8.
            return "0";
        }
        #endregion

        /// <summary>
        /// Recherche une écriture ouverte à partir du montant uniquement
        /// </summary>
        /// <param name="nAmount">montant de la ligne idnexée</param>
        /// <param name="Comm">Communication  recherchée</param>
        /// <param name="Document">Document de la ligne indexée</param>
        /// <param name="nAccountGL">Compte general de la ligne indexée</param>
        /// <param name="nAccountRp">Compte tiers de la ligne indexée</param>
        /// <param name="nType">Type de ligne</param>
        /// <param name="nStatus">status de la ligne</param>
        /// <param name="nRecno">position de la ligne dans la requete</param>
        private void SeekWithAmountOnly(decimal nAmount, string Comm, ref string Document, ref string nAccountGL, ref string nAccountRp, ref string nType, ref string nStatus, ref Int32 nRecno)
        {
            string nDebitAmount = "";
            string nCreditAmount = "";
            string AccountType = "";

            MyLog.InitLog("ImportCoda", System.Reflection.MethodBase.GetCurrentMethod().Name, Global.SocParam.SocShortName, Global.SocParam.ShortLabel(),
                          Global.SocParam.CurrentBookyearNum.ToString());
            MyLog.AddValue("file_name", PathFile.Substring(PathFile.LastIndexOf("\\") + 1));
            MyLog.AddValue("Amount", nAmount.ToString());
            Logger.Info<Coda>(MyLog);
            // The absolute amount is formatted with two decimals, right-aligned in 17 characters
            // and cut to its last 17 if longer. The current culture may write a comma, so it is
            // replaced by a dot before a leading 0 is added. Example: -12.5 gives 12.50 padded to
            // 17 characters, then a 0 in front, 18 characters in all.
            nDebitAmount = string.Format("{0:0.00}", Math.Abs(nAmount)).PadLeft(17);
            nDebitAmount = nDebitAmount.Substring(nDebitAmount.Length - 17);

            // The credit key is built the same way, so both query arguments are the same string.
            nCreditAmount = string.Format("{0:0.00}", Math.Abs(nAmount)).PadLeft(17);
            nCreditAmount = nCreditAmount.Substring(nCreditAmount.Length - 17);

            nDebitAmount = "0" + nDebitAmount.Replace(",", ".");
            nCreditAmount = "0" + nCreditAmount.Replace(",", ".");

            // The ACTSRC query uses the amount without its sign; the sign is checked row by row
            // below.
            Global.DB.AddQuery("ACT", "ACTSRC", "AMOUNT", "", 0, nDebitAmount, nCreditAmount, "NO COMMENT");
            Global.DB.ActivateQuery("ACTSRC");
            Global.DB.MoveTop();

            while (!Global.DB.SelectionEof())
            {
                // Only unmatched rows from journals with DBKTYPE below 4 are candidates for the
                // document-number search.
                if (!Convert.ToBoolean(Global.DB.GetFieldValue("ISMATCHED")) && Convert.ToInt16(Global.DB.GetFieldValue("DBKTYPE")) < 4)
                {
                    // Recherche spéciale avec numéro de document
                    if (Comm.ToUpper().Trim().Contains(Global.DB.GetStringValue("DOCNUMBER").ToUpper().Trim()))
                    {
                        // Document type 1 is accepted for a positive amount and type 2 for a
                        // negative one; a zero amount accepts neither.
                        AccountType = Global.DB.GetStringValue("ACT->DOCTYPE");
                        if ((AccountType == "1" && nAmount > 0) || (AccountType == "2" && nAmount < 0))
                        {
                            Document = Global.DB.GetStringValue("ACT->DBKCODE") + Global.DB.GetStringValue("ACT->BOOKYEAR") + Global.DB.GetStringValue("ACT->PERIOD") + Global.DB.GetStringValue("ACT->DOCNUMBER").PadLeft(8);
                            nAccountGL = Global.DB.GetStringValue("ACT->ACCOUNTGL");
                            nAccountRp = Global.DB.GetStringValue("ACT->ACCOUNTRP");
                            nType = Global.DB.GetStringValue("ACT->DOCTYPE");

                            // The outputs are filled for any row passing the type check, but only
                            // an equal signed AMOUNTEUR sets status 2 and stops. Otherwise the
                            // last such row's values remain, with the status the caller passed.
                            if (Convert.ToDecimal(Global.DB.GetFieldValue("AMOUNTEUR")) == nAmount)
                            {
                                nStatus = "2";   // trouvé
                                nRecno = Global.DB.RecNo();
                                break;
                            }
                        }
                    }
                }
                else if (nType == "VIREMENTGROUPE" && !Convert.ToBoolean(Global.DB.GetFieldValue("ISMATCHED")) && Convert.ToInt16(Global.DB.GetFieldValue("DBKTYPE")) == 5 &&
                        Global.DB.GetStringValue("ACCOUNTGL").ToString() == nAccountGL)
                {
                    // Reached for rows that fail the first test: when the caller passes nType
                    // VIREMENTGROUPE, an unmatched row of journal type 5 on the caller's
                    // nAccountGL is taken at once. DOCORDER is appended to the document and nType
                    // is changed to 3.
                    Document = Global.DB.GetStringValue("ACT->DBKCODE") + Global.DB.GetStringValue("ACT->BOOKYEAR") + Global.DB.GetStringValue("ACT->PERIOD") + Global.DB.GetStringValue("ACT->DOCNUMBER").PadLeft(8) + Global.DB.GetFieldValue("ACT->DOCORDER")?.ToString();
                    nStatus = "2";   // trouvé
                    nRecno = Global.DB.RecNo();
                    nType = "3";
                    break;
                }
                // A break above skips this step, which leaves the cursor on the found row; its
                // position is also returned in nRecno.
                Global.DB.MoveNext();
            }
            // nStatus is never reset in this method, so when no row is found it reports whatever
            // the caller passed.
            MyLog.AddValue("Document", Document);
            MyLog.AddValue("AccountGL", nAccountGL);
            MyLog.AddValue("AccountRp", nAccountRp);
            MyLog.AddValue("Type", nType);
            MyLog.AddValue("Status", nStatus);
            MyLog.AddValue("Recno", nRecno.ToString());
            Logger.Info<Coda>(MyLog);
        }
        /// <summary>
        /// Retourne le numéro IBAN à partir du numéro de compte
        /// </summary>
        /// <param name="NumCompte">numéro de compte à convertir</param>
        /// <returns>Le numéro IBAN</returns>
        private string NumBnkToIban(string NumCompte)
        {

            // The trimmed input is the default result, returned when no conversion applies.
            string nAccountRpIban = NumCompte.Trim();

            // Only a number of 12 characters after removing hyphens is converted, e.g.
            // 123-4567890-12. The length check uses the untrimmed string, so surrounding spaces
            // prevent conversion.
            if (!(string.IsNullOrWhiteSpace(NumCompte)) && NumCompte.Replace("-", "").Length == 12)
            {
                // Tools.CalculIban receives the country code BE and the untrimmed input. A
                // nonblank result replaces the default with its first 34 characters, trimmed,
                // while a blank result keeps the trimmed input.
                string IbanAccount = Tools.CalculIban("BE", NumCompte);
                if (!string.IsNullOrWhiteSpace(IbanAccount))
                    nAccountRpIban = IbanAccount.Substring(0, 34).Trim();
            }
            return nAccountRpIban;
        }
    }
}
