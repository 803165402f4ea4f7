/*
 * Decodes the fixed-position text of one CodaLine into the typed fields of its CodaMessage,
 * working in place through the ref parameter. Structured lines pick one layout by a
 * three-character type code, while other lines only copy a 50-character communication and, for two
 * operation keys, the name and BIC. Every field is read from a fixed slice only when the Comment
 * is long enough and is parsed with TryParse, so short or malformed text leaves fields unset
 * instead of throwing. Amounts and rates are scaled by fixed powers of ten, and six-character
 * DDMMYY dates are expanded into the 2000s. A log entry is opened first, collects the dispatch key
 * and is written after the switch.
 */
using log4net;
using System;
using System.Globalization;
using System.Reflection;
using PriteRix.CodaObject;
using PriteRix.Classes;

namespace PriteRix
{
    public partial class Coda
    {
        /// <summary>
        /// Fills codaLine.CodaMessage from the fixed-position text in codaLine.Comment. Comment and
        /// CodaMessage must not be null, because every branch reads Comment.Length and writes
        /// CodaMessage without a null check. Fields whose slice is absent, blank or unparsable are
        /// left as they were, so the caller's existing values survive. Unknown codes also leave the
        /// message untouched.
        /// </summary>
        public void FillCodaMessage(ref CodaObject.CodaLine codaLine)
        {
            // Opens the log entry before any parsing. The entry is only written at the end of the
            // method, so an exception part way through leaves nothing logged for this line.
            MyLog.InitLog("ImportCoda", MethodBase.GetCurrentMethod().Name, Global.SocParam.SocShortName
                , Global.SocParam.ShortLabel(), Global.SocParam.CurrentBookyearNum.ToString());

            // Records which branch will run, so the log shows whether a VCS type or a Family and
            // Operation key follows. A line with IsVCS false never reaches the type-code switch,
            // whatever its Comment holds.
            MyLog.AddValue("IsVCS", codaLine.IsVCS.ToString());

            // Target of every Int16 parse. In the date blocks it is overwritten by the year, month
            // and day checks in turn, and only the last value is used. In codes 122 and 123 it
            // carries the four-digit day count into Days.
            short tmpShort;
            // Receives each raw amount or rate before it is divided by its scaling factor. It is
            // shared by all blocks, so a value is only meaningful inside the if that just parsed
            // it.
            decimal tmpDecimal;
            // Target for the 12-digit references and account numbers. These are parsed as Int64
            // only to be formatted into fixed patterns. They are never stored as numbers.
            long tmpLong;
            // Set by TryParseExact to the parsed day at midnight. It is only copied into a message
            // field when every check in the surrounding condition has succeeded.
            DateTime tmpDateTime;
            // There are two separate dispatch schemes. Structured lines switch on VCSType; all
            // other lines switch on Family + Operation.
            if (codaLine.IsVCS)
            {
                // Logs the raw type code before the switch. Codes that fall through to the default
                // case can then still be identified from the log entry.
                MyLog.AddValue("VCS Type", codaLine.VCSType);
                // Each case reads its own fixed layout with zero-based offsets into Comment. Every
                // Substring is guarded by a Length check that reaches the end of that slice,
                // because Substring throws when the string is shorter. Fields are therefore filled
                // in order until the text runs out, and a short comment yields a partly filled
                // message.
                switch (codaLine.VCSType)
                {
                    // Codes 101 and 102 share one layout, a 12-digit structured reference at
                    // offset 0. Anything after the first 12 characters is ignored for these codes.
                    case "101":
                    // This label falls through from 101 with no statements in between. C# allows
                    // that only because the label above has an empty body.
                    case "102":
                        // A blank slice would fail TryParse anyway. The whitespace test keeps the
                        // skip explicit, so the VCS value is left unset rather than overwritten.
                        if (codaLine.Comment.Length >= 12 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(0, 12))
                            && Int64.TryParse(codaLine.Comment.Substring(0, 12), out tmpLong))
                        {
                            // The custom format pads to 12 digits and inserts the separators. For
                            // example, 123456789012 becomes +++123/4567/89012+++, and 1234 becomes
                            // +++000/0000/01234+++, because the zero placeholders restore the
                            // leading zeros that the long parse drops.
                            codaLine.CodaMessage.VCS = string.Format("{0:+++000/0000/00000+++}", tmpLong);
                        }
                        // Leaving the switch here skips every other layout. The Family and
                        // Operation switch is never reached for a structured line.
                        break;
                    // Code 103 holds only a 12-character free communication. It goes into
                    // Communication, not VCS, so a numeric reference here is not given the +++
                    // formatting.
                    case "103":
                        // The text is kept as-is apart from trimming. No numeric check is made
                        // here, unlike codes 101 and 102.
                        if (codaLine.Comment.Length >= 12)
                            codaLine.CodaMessage.Communication = codaLine.Comment.Substring(0, 12).Trim();
                        // Nothing else is read for code 103. A Comment shorter than 12 characters
                        // leaves Communication as it was.
                        break;

                    // Amounts in this layout carry three implied decimals. For example,
                    // "000000000012345" divided by 1000 is 12.345.
                    case "105":
                        // Code 105 layout: gross amount, gross amount in currency, rate, currency,
                        // reference, country code and EUR amount, all back to back from offset 0.
                        // Decimal.TryParse runs with the current culture, but all-digit slices
                        // parse the same in every culture. A decimal holds far more than 15
                        // significant digits, so a full slice and its division keep every digit.
                        if (codaLine.Comment.Length >= 15 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(0, 15))
                            && Decimal.TryParse(codaLine.Comment.Substring(0, 15), out tmpDecimal))
                        {
                            // The division by 1000 is exact in decimal, so no rounding is
                            // introduced.
                            codaLine.CodaMessage.AmountGross = tmpDecimal / 1000;
                        }
                        // The second 15-character slot at offset 15 is stored in AmountGrossCurr.
                        // That value also feeds codaLine.AmountCurr at the end of this case. For
                        // example, "000000001500000" gives 1500.000.
                        if (codaLine.Comment.Length >= 30 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(15, 15))
                            && Decimal.TryParse(codaLine.Comment.Substring(15, 15), out tmpDecimal))
                        {
                            // Divided by 1000 like the other amounts in this layout. Any earlier
                            // AmountGrossCurr stays in place when the slice is blank or does not
                            // parse.
                            codaLine.CodaMessage.AmountGrossCurr = tmpDecimal / 1000;
                        }
                        // Rates carry eight implied decimals. For example, "000150000000" divided
                        // by 100000000 is 1.5.
                        if (codaLine.Comment.Length >= 42 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(30, 12))
                            && Decimal.TryParse(codaLine.Comment.Substring(30, 12), out tmpDecimal))
                        {
                            // Twelve characters at offset 30 carry eight implied decimals. For
                            // example, "000087654321" gives 0.87654321 and "000100000000" gives 1.
                            codaLine.CodaMessage.Rate = tmpDecimal / 100000000;
                        }
                        // The three-character currency at offset 42 is trimmed. An all-blank slice
                        // therefore stores an empty string and overwrites any earlier Currency
                        // instead of keeping it.
                        if (codaLine.Comment.Length >= 45)
                            codaLine.CodaMessage.Currency = codaLine.Comment.Substring(42, 3).Trim();
                        // In this layout the VCS slice is stored trimmed but not reformatted,
                        // unlike codes 101, 102 and 114.
                        if (codaLine.Comment.Length >= 57)
                            codaLine.CodaMessage.VCS = codaLine.Comment.Substring(45, 12).Trim();
                        // The two-character country code at offset 57 is trimmed, as with
                        // currency. A blank slice stores an empty string once the Comment reaches
                        // 59 characters.
                        if (codaLine.Comment.Length >= 59)
                            codaLine.CodaMessage.ISOCountry = codaLine.Comment.Substring(57, 2).Trim();
                        // The last amount starts at offset 59, right after the country code, with
                        // the same three implied decimals. A Comment of 74 or more characters is
                        // needed for the whole slice.
                        if (codaLine.Comment.Length >= 74 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(59, 15))
                            && Decimal.TryParse(codaLine.Comment.Substring(59, 15), out tmpDecimal))
                        {
                            // Stored in AmountExchangeEUR. Code 106 fills the same field from
                            // offset 43.
                            codaLine.CodaMessage.AmountExchangeEUR = tmpDecimal / 1000;
                        }
                        // The line-level currency amount is taken from AmountGrossCurr. It falls
                        // back to 0 when that slice was missing or unparsable, so AmountCurr is
                        // always assigned for code 105.
                        codaLine.AmountCurr = (codaLine.CodaMessage.AmountGrossCurr.HasValue ? codaLine.CodaMessage.AmountGrossCurr.Value : 0);
                        // Copies whatever Currency holds after parsing. If the Comment was shorter
                        // than 45 characters, that is the message's previous value.
                        codaLine.Currency = codaLine.CodaMessage.Currency;
                        // Ends code 105 after the line-level AmountCurr and Currency have been
                        // set. Only this code writes back to codaLine outside CodaMessage.
                        break;

                    // Uses the same 15-digit amounts with three implied decimals and the same
                    // 12-digit rate with eight implied decimals as code 105, but at different
                    // meanings per slot.
                    case "106":
                        // Code 106 layout: exchanged amount, percentage base, rate, a minimum flag
                        // at offset 42, then an EUR amount at offset 43. The first slot goes to
                        // AmountExchange, not AmountGross as in code 105.
                        if (codaLine.Comment.Length >= 15 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(0, 15))
                            && Decimal.TryParse(codaLine.Comment.Substring(0, 15), out tmpDecimal))
                        {
                            // The same AmountExchange field is filled by codes 108 and 126. The
                            // value from the last line processed wins.
                            codaLine.CodaMessage.AmountExchange = tmpDecimal / 1000;
                        }
                        // The second 15-character slot at offset 15 is the amount a percentage is
                        // taken of. For example, "000000000250000" gives 250.000.
                        if (codaLine.Comment.Length >= 30 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(15, 15))
                            && Decimal.TryParse(codaLine.Comment.Substring(15, 15), out tmpDecimal))
                        {
                            // Stored under the field name as written, AmountForPourcentage.
                            codaLine.CodaMessage.AmountForPourcentage = tmpDecimal / 1000;
                        }
                        // The rate sits at offset 30 with eight implied decimals, the same slot
                        // position as in code 105.
                        if (codaLine.Comment.Length >= 42 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(30, 12))
                            && Decimal.TryParse(codaLine.Comment.Substring(30, 12), out tmpDecimal))
                        {
                            // Rate is shared by most codes in this switch, and only the slot it is
                            // read from differs.
                            codaLine.CodaMessage.Rate = tmpDecimal / 100000000;
                        }
                        // Only the character "1" counts as Yes. Any other character, including a
                        // space, sets No, so IsMinimum is always assigned once the Comment reaches
                        // 43 characters.
                        if (codaLine.Comment.Length >= 43)
                            if (codaLine.Comment.Substring(42, 1) == "1")
                                codaLine.CodaMessage.IsMinimum = CodaObject.MinimumApplicable.Yes;
                            else
                                codaLine.CodaMessage.IsMinimum = CodaObject.MinimumApplicable.No;
                        // The EUR amount starts at offset 43, one past the flag. In code 105
                        // offset 42 starts the currency instead, so the two layouts cannot share
                        // offsets after the rate.
                        if (codaLine.Comment.Length >= 58 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(43, 15))
                            && Decimal.TryParse(codaLine.Comment.Substring(43, 15), out tmpDecimal))
                        {
                            // Three implied decimals, as in code 105. For example,
                            // "000000000099900" gives 99.900.
                            codaLine.CodaMessage.AmountExchangeEUR = tmpDecimal / 1000;
                        }
                        // Ends code 106. Nothing here writes back to codaLine's own amount or
                        // currency, unlike code 105.
                        break;

                    // Code 107 layout: a 12-digit number, a DDMMYY date at offset 12, a
                    // 30-character communication area, one status character at offset 48 and an
                    // 11-character creditor number at offset 49.
                    case "107":
                        // The same 12-digit value is written to both DirectDebitNumber and
                        // BankReference. The format pads and dashes it: 123456789012 becomes
                        // 123-4567890-12.
                        if (codaLine.Comment.Length >= 12 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(0, 12))
                            && Int64.TryParse(codaLine.Comment.Substring(0, 12), out tmpLong))
                        {
                            // The pattern uses 12 zero placeholders, so short values are
                            // left-padded. For example, 4567 becomes 000-0000045-67.
                            codaLine.CodaMessage.DirectDebitNumber = string.Format("{0:000-0000000-00}", tmpLong);
                            // Formats the same tmpLong a second time, so BankReference and
                            // DirectDebitNumber always hold identical text after this block.
                            codaLine.CodaMessage.BankReference = string.Format("{0:000-0000000-00}", tmpLong);
                        }
                        // The dates are stored as DDMMYY. The three Int16 parses only check that
                        // year, month and day are numeric. They run day last, so tmpShort holds
                        // the day when the string is built. The year is taken as 20YY, so the
                        // range is always 2000 to 2099. For example, "150324" becomes "20240315"
                        // and 15 March 2024. TryParseExact then rejects impossible dates such as
                        // "310224", leaving the field unset instead of throwing.
                        if (codaLine.Comment.Length >= 18 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(12, 6).Trim())
                            && Int16.TryParse(codaLine.Comment.Substring(16, 2), out tmpShort) //year
                            && Int16.TryParse(codaLine.Comment.Substring(14, 2), out tmpShort) //month
                            && Int16.TryParse(codaLine.Comment.Substring(12, 2), out tmpShort) //day
                            && DateTime.TryParseExact(new System.Text.StringBuilder()
                                                                .Append(string.Format("{0:0000}", Converter.ToInt16("20" + codaLine.Comment.Substring(16, 2)))) //year
                                                                .Append(string.Format("{0:00}", Converter.ToInt16(codaLine.Comment.Substring(14, 2)))) //month
                                                                .Append(string.Format("{0:00}", tmpShort)) //day
                                                                .ToString()
                                                                , "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out tmpDateTime))
                        {
                            // Stored at midnight, because this layout has no time slice for the
                            // pivot date.
                            codaLine.CodaMessage.DatePivot = tmpDateTime;
                        }
                        // The communication area is fixed at 30 characters starting at offset 18.
                        if (codaLine.Comment.Length >= 48)
                            codaLine.CodaMessage.CommunicationArea = codaLine.Comment.Substring(18, 30).Trim();
                        // The status is read whenever offset 48 exists. It does not depend on the
                        // number, date or area above having parsed.
                        if (codaLine.Comment.Length >= 49)
                        {
                            // The status is a single character. Characters not listed leave
                            // DirectDebitStatus unchanged.
                            switch (codaLine.Comment.Substring(48, 1))
                            {
                                // String case labels compare exactly. The letter codes "D" and "E"
                                // therefore only match in upper case, and "d" or "e" leave the
                                // status unchanged.
                                case "0":
                                    codaLine.CodaMessage.DirectDebitStatus = CodaObject.DirectDebitStatus.Paid;
                                    break;
                                case "1":
                                    codaLine.CodaMessage.DirectDebitStatus = CodaObject.DirectDebitStatus.RevokedNonExist;
                                    break;
                                case "2":
                                    codaLine.CodaMessage.DirectDebitStatus = CodaObject.DirectDebitStatus.OtherReason;
                                    break;
                                case "D":
                                    codaLine.CodaMessage.DirectDebitStatus = CodaObject.DirectDebitStatus.DontAgree;
                                    break;
                                case "E":
                                    codaLine.CodaMessage.DirectDebitStatus = CodaObject.DirectDebitStatus.BadLink;
                                    break;
                            }
                        }
                        // The creditor number is kept untrimmed. The 11 characters from offset 49
                        // are stored exactly.
                        if (codaLine.Comment.Length >= 60)
                            codaLine.CodaMessage.CreditorNumber = codaLine.Comment.Substring(49, 11);
                        // Ends code 107 with up to six fields filled, depending on how far the
                        // Comment reaches.
                        break;

                    // Layout: exchanged amount, base amount, rate, then two DDMMYY dates that give
                    // the period's begin and end.
                    case "108":
                        // Code 108 starts with the exchanged amount at offset 0, three implied
                        // decimals. For example, "000000001234567" gives 1234.567.
                        if (codaLine.Comment.Length >= 15 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(0, 15))
                            && Decimal.TryParse(codaLine.Comment.Substring(0, 15), out tmpDecimal))
                        {
                            codaLine.CodaMessage.AmountExchange = tmpDecimal / 1000;
                        }
                        // The second slot at offset 15 is stored in AmountBase, the same field
                        // code 123 fills from offset 12.
                        if (codaLine.Comment.Length >= 30 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(15, 15))
                            && Decimal.TryParse(codaLine.Comment.Substring(15, 15), out tmpDecimal))
                        {
                            // Any earlier AmountBase survives when this slice is blank or not
                            // numeric.
                            codaLine.CodaMessage.AmountBase = tmpDecimal / 1000;
                        }
                        if (codaLine.Comment.Length >= 42 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(30, 12))
                            && Decimal.TryParse(codaLine.Comment.Substring(30, 12), out tmpDecimal))
                        {
                            // Rate at offset 30, eight implied decimals, as in codes 105 and 106.
                            codaLine.CodaMessage.Rate = tmpDecimal / 100000000;
                        }
                        // Uses the same DDMMYY to 20YY conversion as the other dates. Begin and
                        // end are parsed independently, so one can be set without the other.
                        if (codaLine.Comment.Length >= 48 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(42, 6).Trim())
                            && Int16.TryParse(codaLine.Comment.Substring(46, 2), out tmpShort) //year
                            && Int16.TryParse(codaLine.Comment.Substring(44, 2), out tmpShort) //month
                            && Int16.TryParse(codaLine.Comment.Substring(42, 2), out tmpShort) //day
                            && DateTime.TryParseExact(new System.Text.StringBuilder()
                                                                .Append(string.Format("{0:0000}", Converter.ToInt16("20" + codaLine.Comment.Substring(46, 2)))) //year
                                                                .Append(string.Format("{0:00}", Converter.ToInt16(codaLine.Comment.Substring(44, 2)))) //month
                                                                .Append(string.Format("{0:00}", tmpShort)) //day
                                                                .ToString()
                                                                , "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out tmpDateTime))
                        {
                            // A blank begin slice skips only this field. The end date below is
                            // still tried.
                            codaLine.CodaMessage.DateBegin = tmpDateTime;
                        }
                        // The end date occupies offsets 48 to 53 and needs 54 characters. A
                        // Comment that stops after the begin date leaves DateEnd as it was.
                        if (codaLine.Comment.Length >= 54 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(48, 6).Trim())
                            && Int16.TryParse(codaLine.Comment.Substring(52, 2), out tmpShort) //year
                            && Int16.TryParse(codaLine.Comment.Substring(50, 2), out tmpShort) //month
                            && Int16.TryParse(codaLine.Comment.Substring(48, 2), out tmpShort) //day
                            && DateTime.TryParseExact(new System.Text.StringBuilder()
                                                                .Append(string.Format("{0:0000}", Converter.ToInt16("20" + codaLine.Comment.Substring(52, 2)))) //year
                                                                .Append(string.Format("{0:00}", Converter.ToInt16(codaLine.Comment.Substring(50, 2)))) //month
                                                                .Append(string.Format("{0:00}", tmpShort)) //day
                                                                .ToString()
                                                                , "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out tmpDateTime))
                        {
                            // For example, "311224" gives 31 December 2024 at midnight. No time is
                            // added for either date of code 108.
                            codaLine.CodaMessage.DateEnd = tmpDateTime;
                        }
                        break;

                    // Code 111 layout: card kind, POS, period, first sequence and date, last
                    // sequence and date, an operation type at offset 34, then terminal name and
                    // locality.
                    case "111":
                        // The card kind is the first character. Codes outside the listed ones
                        // leave CreditCard unchanged.
                        if (codaLine.Comment.Length >= 1)
                            switch (codaLine.Comment.Substring(0, 1))
                            {
                                // "4", "6" to "8" and any non-digit fall through without a match,
                                // so CreditCard keeps any value it already had.
                                case "1":
                                    codaLine.CodaMessage.CreditCard = CodaObject.CreditCard.Bancontact;
                                    break;
                                case "2":
                                    codaLine.CodaMessage.CreditCard = CodaObject.CreditCard.Maestro;
                                    break;
                                case "3":
                                    codaLine.CodaMessage.CreditCard = CodaObject.CreditCard.Private;
                                    break;
                                case "5":
                                    codaLine.CodaMessage.CreditCard = CodaObject.CreditCard.Tina;
                                    break;
                                case "9":
                                    codaLine.CodaMessage.CreditCard = CodaObject.CreditCard.Other;
                                    break;
                            }
                        // The POS, period and sequence numbers are kept as trimmed text, not
                        // numbers, so leading zeros are preserved.
                        if (codaLine.Comment.Length >= 7)
                            codaLine.CodaMessage.POSNumber = codaLine.Comment.Substring(1, 6).Trim();
                        // The period number is three characters at offset 7, stored as trimmed
                        // text.
                        if (codaLine.Comment.Length >= 10)
                            codaLine.CodaMessage.PeriodNumber = codaLine.Comment.Substring(7, 3).Trim();
                        // The first-operation sequence is six characters at offset 10. Its date
                        // starts straight after it at offset 16.
                        if (codaLine.Comment.Length >= 16)
                            codaLine.CodaMessage.SequenceNumberFirstOperation = codaLine.Comment.Substring(10, 6).Trim();
                        // The first-operation date is a DDMMYY slice starting at offset 16,
                        // converted to 20YY.
                        if (codaLine.Comment.Length >= 22 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(16, 6).Trim())
                            && Int16.TryParse(codaLine.Comment.Substring(20, 2), out tmpShort) //year
                            && Int16.TryParse(codaLine.Comment.Substring(18, 2), out tmpShort) //month
                            && Int16.TryParse(codaLine.Comment.Substring(16, 2), out tmpShort) //day
                            && DateTime.TryParseExact(new System.Text.StringBuilder()
                                                                .Append(string.Format("{0:0000}", Converter.ToInt16("20" + codaLine.Comment.Substring(20, 2)))) //year
                                                                .Append(string.Format("{0:00}", Converter.ToInt16(codaLine.Comment.Substring(18, 2)))) //month
                                                                .Append(string.Format("{0:00}", tmpShort)) //day
                                                                .ToString()
                                                                , "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out tmpDateTime))
                        {
                            // Stored at midnight, because this layout has no time slice for the
                            // first or the last operation.
                            codaLine.CodaMessage.DateFirstOperation = tmpDateTime;
                        }
                        // The last-operation sequence is six characters at offset 22, directly
                        // after the first-operation date.
                        if (codaLine.Comment.Length >= 28)
                            codaLine.CodaMessage.SequenceNumberLastOperation = codaLine.Comment.Substring(22, 6).Trim();
                        // The last-operation date at offset 28 is parsed independently of the
                        // first one. Either date can be set while the other stays unset.
                        if (codaLine.Comment.Length >= 34 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(28, 6).Trim())
                            && Int16.TryParse(codaLine.Comment.Substring(32, 2), out tmpShort) //year
                            && Int16.TryParse(codaLine.Comment.Substring(30, 2), out tmpShort) //month
                            && Int16.TryParse(codaLine.Comment.Substring(28, 2), out tmpShort) //day
                            && DateTime.TryParseExact(new System.Text.StringBuilder()
                                                                .Append(string.Format("{0:0000}", Converter.ToInt16("20" + codaLine.Comment.Substring(32, 2)))) //year
                                                                .Append(string.Format("{0:00}", Converter.ToInt16(codaLine.Comment.Substring(30, 2)))) //month
                                                                .Append(string.Format("{0:00}", tmpShort)) //day
                                                                .ToString()
                                                                , "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out tmpDateTime))
                        {
                            // For example, "280224" gives 28 February 2024 at midnight.
                            codaLine.CodaMessage.DateLastOperation = tmpDateTime;
                        }
                        // The operation type is the single character at offset 34. Unlisted values
                        // leave OperationType as it was.
                        if (codaLine.Comment.Length >= 35)
                            switch (codaLine.Comment.Substring(34, 1))
                            {
                                // "3" to "6" and any non-digit have no case here and leave
                                // OperationType as it was. Code 113 uses the same six-value
                                // mapping, and code 114 a narrower one.
                                case "0":
                                    codaLine.CodaMessage.OperationType = CodaObject.OperationType.Cumul;
                                    break;
                                case "1":
                                    codaLine.CodaMessage.OperationType = CodaObject.OperationType.Withdrawal;
                                    break;
                                case "2":
                                    codaLine.CodaMessage.OperationType = CodaObject.OperationType.Concurrent;
                                    break;
                                case "7":
                                    codaLine.CodaMessage.OperationType = CodaObject.OperationType.Retailing;
                                    break;
                                case "8":
                                    codaLine.CodaMessage.OperationType = CodaObject.OperationType.Teledate;
                                    break;
                                case "9":
                                    codaLine.CodaMessage.OperationType = CodaObject.OperationType.Energy;
                                    break;
                            }
                        // A new Terminal replaces any previous one. Name and Locality are only
                        // filled when the whole 61-character span is present.
                        if (codaLine.Comment.Length >= 61)
                        {
                            // Created only inside this block. A shorter Comment leaves any
                            // Terminal the message already held in place.
                            codaLine.CodaMessage.Terminal = new CodaObject.Terminal();
                            // Name takes 16 characters at offset 35 and Locality 10 at offset 51.
                            // Both end exactly at character 61, the length tested above.
                            codaLine.CodaMessage.Terminal.Name = codaLine.Comment.Substring(35, 16).Trim();
                            // Trimmed, so a blank locality becomes an empty string rather than ten
                            // spaces.
                            codaLine.CodaMessage.Terminal.Locality = codaLine.Comment.Substring(51, 10).Trim();
                        }

                        // Ends code 111. No amount or rate is read in this layout.
                        break;

                    // Code 113 layout: card number, card kind, terminal number, sequence, DDMMYY
                    // date with HHMM, operation type, terminal name and locality, then amount,
                    // rate, currency, volume, product code and unit price, ending at offset 107.
                    case "113":
                        // The PAN is the first 16 characters, trimmed.
                        if (codaLine.Comment.Length >= 16)
                            codaLine.CodaMessage.PAN = codaLine.Comment.Substring(0, 16).Trim();
                        // This mapping has no case for "5", unlike codes 111 and 115, so a "5"
                        // here leaves CreditCard unchanged.
                        if (codaLine.Comment.Length >= 17)
                            switch (codaLine.Comment.Substring(16, 1))
                            {
                                case "1":
                                    codaLine.CodaMessage.CreditCard = CodaObject.CreditCard.Bancontact;
                                    break;
                                case "2":
                                    codaLine.CodaMessage.CreditCard = CodaObject.CreditCard.Maestro;
                                    break;
                                case "3":
                                    codaLine.CodaMessage.CreditCard = CodaObject.CreditCard.Private;
                                    break;
                                case "9":
                                    codaLine.CodaMessage.CreditCard = CodaObject.CreditCard.Other;
                                    break;
                            }
                        // The Terminal is created here when the number slice exists. It is reused
                        // further down, so Number and Name end up on the same object.
                        if (codaLine.Comment.Length >= 23)
                        {
                            // Replaces any Terminal the message already held. Number is then the
                            // only filled member until Name and Locality are added below.
                            codaLine.CodaMessage.Terminal = new CodaObject.Terminal();
                            codaLine.CodaMessage.Terminal.Number = codaLine.Comment.Substring(17, 6).Trim();
                        }

                        // The operation sequence is six characters at offset 23, stored as trimmed
                        // text.
                        if (codaLine.Comment.Length >= 29)
                            codaLine.CodaMessage.SequenceNumberOperation = codaLine.Comment.Substring(23, 6).Trim();
                        // The date slice runs from offset 29 to 34, directly before the HHMM at
                        // offset 35.
                        if (codaLine.Comment.Length >= 35 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(29, 6).Trim())
                            && Int16.TryParse(codaLine.Comment.Substring(33, 2), out tmpShort) //year
                            && Int16.TryParse(codaLine.Comment.Substring(31, 2), out tmpShort) //month
                            && Int16.TryParse(codaLine.Comment.Substring(29, 2), out tmpShort) //day
                            && DateTime.TryParseExact(new System.Text.StringBuilder()
                                                                .Append(string.Format("{0:0000}", Converter.ToInt16("20" + codaLine.Comment.Substring(33, 2)))) //year
                                                                .Append(string.Format("{0:00}", Converter.ToInt16(codaLine.Comment.Substring(31, 2)))) //month
                                                                .Append(string.Format("{0:00}", tmpShort)) //day
                                                                .ToString()
                                                                , "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out tmpDateTime))
                        {
                            // Stored at midnight. The hour and minute are added afterwards.
                            codaLine.CodaMessage.DateTimeOperation = tmpDateTime;
                        }
                        // Hour and minute are only added when DateTimeOperation already holds a
                        // value. Each is added on its own, so a bad minute still keeps the added
                        // hour. For example, "1430" on midnight gives 14:30.
                        if (codaLine.Comment.Length >= 39)
                            if (codaLine.CodaMessage.DateTimeOperation.HasValue)
                                if (!String.IsNullOrWhiteSpace(codaLine.Comment.Substring(35, 4)))
                                {
                                    // Both halves come from the four characters tested above. A
                                    // slice such as "14  " still adds 14 hours, because the minute
                                    // parse of two spaces fails and adds nothing.
                                    if (Int16.TryParse(codaLine.Comment.Substring(35, 2), out tmpShort)) //hour
                                        codaLine.CodaMessage.DateTimeOperation = codaLine.CodaMessage.DateTimeOperation.Value.AddHours(tmpShort);//hour
                                    if (Int16.TryParse(codaLine.Comment.Substring(37, 2), out tmpShort)) //minute
                                        codaLine.CodaMessage.DateTimeOperation = codaLine.CodaMessage.DateTimeOperation.Value.AddMinutes(tmpShort); //minute
                                }
                        // The operation type at offset 39 uses the same six-value mapping as code
                        // 111.
                        if (codaLine.Comment.Length >= 40)
                            switch (codaLine.Comment.Substring(39, 1))
                            {
                                case "0":
                                    codaLine.CodaMessage.OperationType = CodaObject.OperationType.Cumul;
                                    break;
                                case "1":
                                    codaLine.CodaMessage.OperationType = CodaObject.OperationType.Withdrawal;
                                    break;
                                case "2":
                                    codaLine.CodaMessage.OperationType = CodaObject.OperationType.Concurrent;
                                    break;
                                case "7":
                                    codaLine.CodaMessage.OperationType = CodaObject.OperationType.Retailing;
                                    break;
                                case "8":
                                    codaLine.CodaMessage.OperationType = CodaObject.OperationType.Teledate;
                                    break;
                                case "9":
                                    codaLine.CodaMessage.OperationType = CodaObject.OperationType.Energy;
                                    break;
                            }
                        // Name and Locality occupy offsets 40 to 65, so 66 characters are needed
                        // before either is written.
                        if (codaLine.Comment.Length >= 66)
                        {
                            // The Terminal is created only if absent, which keeps the Number set
                            // above on the same object.
                            if (codaLine.CodaMessage.Terminal == null)
                                codaLine.CodaMessage.Terminal = new CodaObject.Terminal();
                            codaLine.CodaMessage.Terminal.Name = codaLine.Comment.Substring(40, 16).Trim();
                            codaLine.CodaMessage.Terminal.Locality = codaLine.Comment.Substring(56, 10).Trim();
                        }
                        // Here the initial amount has two implied decimals. For example,
                        // "000000000012345" gives 123.45. Code 115 uses three.
                        if (codaLine.Comment.Length >= 81 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(66, 15))
                            && Decimal.TryParse(codaLine.Comment.Substring(66, 15), out tmpDecimal))
                        {
                            // For example, "000000000250075" gives 2500.75 here, while code 115
                            // would read the same text as 250.075.
                            codaLine.CodaMessage.AmountInitial = tmpDecimal / 100;
                        }
                        // Rate at offset 81, eight implied decimals. For example, "000110000000"
                        // gives 1.1.
                        if (codaLine.Comment.Length >= 93 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(81, 12))
                            && Decimal.TryParse(codaLine.Comment.Substring(81, 12), out tmpDecimal))
                        {
                            // Shares the Rate field with every other code that fills it.
                            codaLine.CodaMessage.Rate = tmpDecimal / 100000000;
                        }
                        // Currency at offset 93, trimmed. An all-blank slice stores an empty
                        // string.
                        if (codaLine.Comment.Length >= 96)
                            codaLine.CodaMessage.Currency = codaLine.Comment.Substring(93, 3).Trim();
                        // Volume and UnitPrice each have two implied decimals. For example,
                        // "01250" gives 12.50.
                        if (codaLine.Comment.Length >= 101 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(96, 5))
                            && Decimal.TryParse(codaLine.Comment.Substring(96, 5), out tmpDecimal))
                        {
                            // The slice is five characters, so with two implied decimals the
                            // largest value is "99999", giving 999.99.
                            codaLine.CodaMessage.Volume = tmpDecimal / 100;
                        }
                        // The product is a two-character code. Unlisted codes, including "05" and
                        // "13" to "15", leave ProductCode unchanged.
                        if (codaLine.Comment.Length >= 103)
                            switch (codaLine.Comment.Substring(101, 2))
                            {
                                // Both characters are compared as one string. " 1" or "1 " do not
                                // match "01", and the field is left unchanged.
                                case "01":
                                    codaLine.CodaMessage.ProductCode = CodaObject.ProductCode.Premium;
                                    break;
                                case "02":
                                    codaLine.CodaMessage.ProductCode = CodaObject.ProductCode.Eurosuper;
                                    break;
                                case "03":
                                    codaLine.CodaMessage.ProductCode = CodaObject.ProductCode.Diesel;
                                    break;
                                case "04":
                                    codaLine.CodaMessage.ProductCode = CodaObject.ProductCode.LPG;
                                    break;
                                case "06":
                                    codaLine.CodaMessage.ProductCode = CodaObject.ProductCode.Premium98;
                                    break;
                                case "07":
                                    codaLine.CodaMessage.ProductCode = CodaObject.ProductCode.Regular;
                                    break;
                                case "08":
                                    codaLine.CodaMessage.ProductCode = CodaObject.ProductCode.Heating;
                                    break;
                                case "09":
                                    codaLine.CodaMessage.ProductCode = CodaObject.ProductCode.Lubricants;
                                    break;
                                case "10":
                                    codaLine.CodaMessage.ProductCode = CodaObject.ProductCode.Petroleum;
                                    break;
                                case "11":
                                    codaLine.CodaMessage.ProductCode = CodaObject.ProductCode.Premium99;
                                    break;
                                case "12":
                                    codaLine.CodaMessage.ProductCode = CodaObject.ProductCode.Avgas;
                                    break;
                                case "16":
                                    codaLine.CodaMessage.ProductCode = CodaObject.ProductCode.Others;
                                    break;
                            }
                        // Unit price at offset 103, five characters with two implied decimals. For
                        // example, "00150" gives 1.50. This is the last slice read for code 113.
                        if (codaLine.Comment.Length >= 108 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(103, 5))
                            && Decimal.TryParse(codaLine.Comment.Substring(103, 5), out tmpDecimal))
                        {
                            // Volume and UnitPrice are stored separately, and no total is computed
                            // here.
                            codaLine.CodaMessage.UnitPrice = tmpDecimal / 100;
                        }

                        // Ends code 113. A Comment of 108 characters or more fills every field of
                        // this layout.
                        break;

                    // Layout: card kind, POS, period, sequence, a DDMMYY date, HHMM time,
                    // operation type, terminal, and reference.
                    case "114":
                        // Card kind at offset 0 uses the four-value mapping without "5", as in
                        // code 113.
                        if (codaLine.Comment.Length >= 1)
                            switch (codaLine.Comment.Substring(0, 1))
                            {
                                case "1":
                                    codaLine.CodaMessage.CreditCard = CodaObject.CreditCard.Bancontact;
                                    break;
                                case "2":
                                    codaLine.CodaMessage.CreditCard = CodaObject.CreditCard.Maestro;
                                    break;
                                case "3":
                                    codaLine.CodaMessage.CreditCard = CodaObject.CreditCard.Private;
                                    break;
                                case "9":
                                    codaLine.CodaMessage.CreditCard = CodaObject.CreditCard.Other;
                                    break;
                            }
                        // POS and period use the same offsets as code 111. The sequence at offset
                        // 10 is stored in SequenceNumberOperation rather than
                        // SequenceNumberFirstOperation.
                        if (codaLine.Comment.Length >= 7)
                            codaLine.CodaMessage.POSNumber = codaLine.Comment.Substring(1, 6).Trim();
                        if (codaLine.Comment.Length >= 10)
                            codaLine.CodaMessage.PeriodNumber = codaLine.Comment.Substring(7, 3).Trim();
                        if (codaLine.Comment.Length >= 16)
                            codaLine.CodaMessage.SequenceNumberOperation = codaLine.Comment.Substring(10, 6).Trim();
                        // The date goes into DateTimeOperation at midnight. The time slice below
                        // is added onto it, so the date must be parsed first.
                        if (codaLine.Comment.Length >= 22 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(16, 6).Trim())
                            && Int16.TryParse(codaLine.Comment.Substring(20, 2), out tmpShort) //year
                            && Int16.TryParse(codaLine.Comment.Substring(18, 2), out tmpShort) //month
                            && Int16.TryParse(codaLine.Comment.Substring(16, 2), out tmpShort) //day
                            && DateTime.TryParseExact(new System.Text.StringBuilder()
                                                                .Append(string.Format("{0:0000}", Converter.ToInt16("20" + codaLine.Comment.Substring(20, 2)))) //year
                                                                .Append(string.Format("{0:00}", Converter.ToInt16(codaLine.Comment.Substring(18, 2)))) //month
                                                                .Append(string.Format("{0:00}", tmpShort)) //day
                                                                .ToString()
                                                                , "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out tmpDateTime))
                        {
                            // For example, "150324" at offset 16 gives 15 March 2024 at midnight,
                            // before the time is added.
                            codaLine.CodaMessage.DateTimeOperation = tmpDateTime;
                        }
                        // The time is only applied when the date above parsed. A blank HHMM leaves
                        // the time at midnight.
                        if (codaLine.Comment.Length >= 26)
                            if (codaLine.CodaMessage.DateTimeOperation.HasValue)
                                if (!String.IsNullOrWhiteSpace(codaLine.Comment.Substring(22, 4)))
                                {
                                    // For example, "0905" at offset 22 adds 9 hours and then 5
                                    // minutes, giving 09:05 on the parsed date.
                                    if (Int16.TryParse(codaLine.Comment.Substring(22, 2), out tmpShort)) //hour
                                        codaLine.CodaMessage.DateTimeOperation = codaLine.CodaMessage.DateTimeOperation.Value.AddHours(tmpShort);//hour
                                    if (Int16.TryParse(codaLine.Comment.Substring(24, 2), out tmpShort)) //minute
                                        codaLine.CodaMessage.DateTimeOperation = codaLine.CodaMessage.DateTimeOperation.Value.AddMinutes(tmpShort); //minute
                                }
                        // This set is narrower than in codes 111 and 113. "0" and "2" are not
                        // mapped here and leave OperationType unchanged.
                        if (codaLine.Comment.Length >= 27)
                            switch (codaLine.Comment.Substring(26, 1))
                            {
                                // Only "1", "7", "8" and "9" are mapped.
                                case "1":
                                    codaLine.CodaMessage.OperationType = CodaObject.OperationType.Withdrawal;
                                    break;
                                case "7":
                                    codaLine.CodaMessage.OperationType = CodaObject.OperationType.Retailing;
                                    break;
                                case "8":
                                    codaLine.CodaMessage.OperationType = CodaObject.OperationType.Teledate;
                                    break;
                                case "9":
                                    codaLine.CodaMessage.OperationType = CodaObject.OperationType.Energy;
                                    break;
                            }
                        // A new Terminal holds only Name and Locality for this code.
                        if (codaLine.Comment.Length >= 53)
                        {
                            // This replaces any earlier Terminal, and code 114 never sets a Number
                            // on it.
                            codaLine.CodaMessage.Terminal = new CodaObject.Terminal();
                            codaLine.CodaMessage.Terminal.Name = codaLine.Comment.Substring(27, 16).Trim();
                            codaLine.CodaMessage.Terminal.Locality = codaLine.Comment.Substring(43, 10).Trim();
                        }
                        // Reference of the operation, 16 characters at offset 53, needs a Comment
                        // of 69 characters.
                        if (codaLine.Comment.Length >= 69)
                            codaLine.CodaMessage.ReferenceOperation = codaLine.Comment.Substring(53, 16).Trim();
                        // Runs last in this case. The first 12 characters, which also carry card,
                        // POS and period fields, are reinterpreted as a VCS when they are all
                        // digits.
                        if (codaLine.Comment.Length >= 12 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(0, 12))
                            && Int64.TryParse(codaLine.Comment.Substring(0, 12), out tmpLong))
                        {
                            // This only succeeds when card kind, POS, period and the start of the
                            // sequence are all digits. For example, card "1", POS "234567", period
                            // "890" and sequence start "12" give +++123/4567/89012+++.
                            codaLine.CodaMessage.VCS = string.Format("{0:+++000/0000/00000+++}", tmpLong);
                        }
                        // Ends code 114. VCS may now hold text taken from the same characters as
                        // CreditCard, POSNumber and PeriodNumber.
                        break;

                    // Layout: PAN, card kind, terminal number, sequence, payment date and time,
                    // validation date, validation sequence, amount, terminal name and locality,
                    // and communication.
                    case "115":
                        // The PAN is 16 characters at offset 0, trimmed, as in code 113.
                        if (codaLine.Comment.Length >= 16)
                            codaLine.CodaMessage.PAN = codaLine.Comment.Substring(0, 16).Trim();
                        // Card kind at offset 16. Unlike code 113, this mapping includes "5" for
                        // Tina.
                        if (codaLine.Comment.Length >= 17)
                            switch (codaLine.Comment.Substring(16, 1))
                            {
                                case "1":
                                    codaLine.CodaMessage.CreditCard = CodaObject.CreditCard.Bancontact;
                                    break;
                                case "2":
                                    codaLine.CodaMessage.CreditCard = CodaObject.CreditCard.Maestro;
                                    break;
                                case "3":
                                    codaLine.CodaMessage.CreditCard = CodaObject.CreditCard.Private;
                                    break;
                                case "5":
                                    codaLine.CodaMessage.CreditCard = CodaObject.CreditCard.Tina;
                                    break;
                                case "9":
                                    codaLine.CodaMessage.CreditCard = CodaObject.CreditCard.Other;
                                    break;
                            }
                        // Terminal number, six characters at offset 17, placed on a new Terminal.
                        if (codaLine.Comment.Length >= 23)
                        {
                            codaLine.CodaMessage.Terminal = new CodaObject.Terminal();
                            codaLine.CodaMessage.Terminal.Number = codaLine.Comment.Substring(17, 6).Trim();
                        }
                        // Operation sequence, six characters at offset 23.
                        if (codaLine.Comment.Length >= 29)
                            codaLine.CodaMessage.SequenceNumberOperation = codaLine.Comment.Substring(23, 6).Trim();
                        if (codaLine.Comment.Length >= 35 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(29, 6).Trim())
                            && Int16.TryParse(codaLine.Comment.Substring(33, 2), out tmpShort) //year
                            && Int16.TryParse(codaLine.Comment.Substring(31, 2), out tmpShort) //month
                            && Int16.TryParse(codaLine.Comment.Substring(29, 2), out tmpShort) //day
                            && DateTime.TryParseExact(new System.Text.StringBuilder()
                                                                .Append(string.Format("{0:0000}", Converter.ToInt16("20" + codaLine.Comment.Substring(33, 2)))) //year
                                                                .Append(string.Format("{0:00}", Converter.ToInt16(codaLine.Comment.Substring(31, 2)))) //month
                                                                .Append(string.Format("{0:00}", tmpShort)) //day
                                                                .ToString()
                                                                , "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out tmpDateTime))
                        {
                            // The payment date is set at midnight. The HHMM at offset 35 is added
                            // next, and only when this date parsed.
                            codaLine.CodaMessage.DateTimePayment = tmpDateTime;
                        }
                        // For example, "1745" at offset 35 turns a payment date at midnight into
                        // 17:45 on the same day.
                        if (codaLine.Comment.Length >= 39)
                            if (codaLine.CodaMessage.DateTimePayment.HasValue)
                                if (!String.IsNullOrWhiteSpace(codaLine.Comment.Substring(35, 4)))
                                {
                                    if (Int16.TryParse(codaLine.Comment.Substring(35, 2), out tmpShort)) //hour
                                        codaLine.CodaMessage.DateTimePayment = codaLine.CodaMessage.DateTimePayment.Value.AddHours(tmpShort);//hour
                                    if (Int16.TryParse(codaLine.Comment.Substring(37, 2), out tmpShort)) //minute
                                        codaLine.CodaMessage.DateTimePayment = codaLine.CodaMessage.DateTimePayment.Value.AddMinutes(tmpShort); //minute
                                }
                        // This test uses IsNullOrEmpty after Trim, which gives the same effect as
                        // the whitespace test used elsewhere.
                        if (codaLine.Comment.Length >= 45 && !String.IsNullOrEmpty(codaLine.Comment.Substring(39, 6).Trim())
                            && Int16.TryParse(codaLine.Comment.Substring(43, 2), out tmpShort) //year
                            && Int16.TryParse(codaLine.Comment.Substring(41, 2), out tmpShort) //month
                            && Int16.TryParse(codaLine.Comment.Substring(39, 2), out tmpShort) //day
                            && DateTime.TryParseExact(new System.Text.StringBuilder()
                                                                .Append(string.Format("{0:0000}", Converter.ToInt16("20" + codaLine.Comment.Substring(43, 2)))) //year
                                                                .Append(string.Format("{0:00}", Converter.ToInt16(codaLine.Comment.Substring(41, 2)))) //month
                                                                .Append(string.Format("{0:00}", tmpShort)) //day
                                                                .ToString()
                                                                , "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out tmpDateTime))
                        {
                            // Stored at midnight.
                            codaLine.CodaMessage.DateValidate = tmpDateTime;
                        }
                        // Validation sequence, six characters at offset 45, directly after the
                        // validation date.
                        if (codaLine.Comment.Length >= 51)
                            codaLine.CodaMessage.SequenceNumberValidate = codaLine.Comment.Substring(45, 6).Trim();
                        // Three implied decimals. For example, "000000000012345" gives 12.345.
                        if (codaLine.Comment.Length >= 66 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(51, 15))
                            && Decimal.TryParse(codaLine.Comment.Substring(51, 15), out tmpDecimal))
                        {
                            // Shares AmountInitial with code 113, which scales its own slice by
                            // 100 instead of 1000.
                            codaLine.CodaMessage.AmountInitial = tmpDecimal / 1000;
                        }
                        // This creates a new Terminal instance at offset 67 whenever the Comment
                        // reaches 93 characters.
                        if (codaLine.Comment.Length >= 93)
                        {
                            // The character at offset 66, between the amount and the terminal
                            // name, is not read.
                            codaLine.CodaMessage.Terminal = new CodaObject.Terminal();
                            codaLine.CodaMessage.Terminal.Name = codaLine.Comment.Substring(67, 16).Trim();
                            codaLine.CodaMessage.Terminal.Locality = codaLine.Comment.Substring(83, 10).Trim();
                        }
                        // Communication, 12 characters at offset 93, right after the terminal
                        // locality. It is the last field of code 115.
                        if (codaLine.Comment.Length >= 105)
                            codaLine.CodaMessage.Communication = codaLine.Comment.Substring(93, 12).Trim();
                        break;

                    // Layout: effect amount, three DDMMYY dates, company number, currency, effect
                    // number and rate.
                    case "121":
                        if (codaLine.Comment.Length >= 15 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(0, 15))
                            && Decimal.TryParse(codaLine.Comment.Substring(0, 15), out tmpDecimal))
                        {
                            // The effect amount has two implied decimals. For example,
                            // "000000000012345" gives 123.45.
                            codaLine.CodaMessage.AmountEffect = tmpDecimal / 100;
                        }
                        // The three dates follow back to back at offsets 15, 21 and 27. This first
                        // one goes into DateOfPaymentEffect, the field code 122 also fills.
                        if (codaLine.Comment.Length >= 21 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(15, 6).Trim())
                            && Int16.TryParse(codaLine.Comment.Substring(19, 2), out tmpShort) //year
                            && Int16.TryParse(codaLine.Comment.Substring(17, 2), out tmpShort) //month
                            && Int16.TryParse(codaLine.Comment.Substring(15, 2), out tmpShort) //day
                            && DateTime.TryParseExact(new System.Text.StringBuilder()
                                                                .Append(string.Format("{0:0000}", Converter.ToInt16("20" + codaLine.Comment.Substring(19, 2)))) //year
                                                                .Append(string.Format("{0:00}", Converter.ToInt16(codaLine.Comment.Substring(17, 2)))) //month
                                                                .Append(string.Format("{0:00}", tmpShort)) //day
                                                                .ToString()
                                                                , "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out tmpDateTime))
                        {
                            // For example, "010624" gives 1 June 2024 at midnight.
                            codaLine.CodaMessage.DateOfPaymentEffect = tmpDateTime;
                        }
                        // The second date at offset 21 goes into DateOfPayment.
                        if (codaLine.Comment.Length >= 27 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(21, 6).Trim())
                            && Int16.TryParse(codaLine.Comment.Substring(25, 2), out tmpShort) //year
                            && Int16.TryParse(codaLine.Comment.Substring(23, 2), out tmpShort) //month
                            && Int16.TryParse(codaLine.Comment.Substring(21, 2), out tmpShort) //day
                            && DateTime.TryParseExact(new System.Text.StringBuilder()
                                                                .Append(string.Format("{0:0000}", Converter.ToInt16("20" + codaLine.Comment.Substring(25, 2)))) //year
                                                                .Append(string.Format("{0:00}", Converter.ToInt16(codaLine.Comment.Substring(23, 2)))) //month
                                                                .Append(string.Format("{0:00}", tmpShort)) //day
                                                                .ToString()
                                                                , "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out tmpDateTime))
                        {
                            // Each date is independent, so a blank second slice does not stop the
                            // third from being read.
                            codaLine.CodaMessage.DateOfPayment = tmpDateTime;
                        }
                        // The third date at offset 27 goes into DateDeliveryEffect, the same field
                        // codes 123, 125 and 126 fill.
                        if (codaLine.Comment.Length >= 33 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(27, 6).Trim())
                            && Int16.TryParse(codaLine.Comment.Substring(31, 2), out tmpShort) //year
                            && Int16.TryParse(codaLine.Comment.Substring(29, 2), out tmpShort) //month
                            && Int16.TryParse(codaLine.Comment.Substring(27, 2), out tmpShort) //day
                            && DateTime.TryParseExact(new System.Text.StringBuilder()
                                                                .Append(string.Format("{0:0000}", Converter.ToInt16("20" + codaLine.Comment.Substring(31, 2)))) //year
                                                                .Append(string.Format("{0:00}", Converter.ToInt16(codaLine.Comment.Substring(29, 2)))) //month
                                                                .Append(string.Format("{0:00}", tmpShort)) //day
                                                                .ToString()
                                                                , "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out tmpDateTime))
                        {
                            codaLine.CodaMessage.DateDeliveryEffect = tmpDateTime;
                        }
                        // An 11-character slice is formatted into groups. For example, 123456789
                        // gives 0123.456.789. Digits beyond ten are placed in front of the first
                        // group.
                        if (codaLine.Comment.Length >= 44 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(33, 11))
                            && Int64.TryParse(codaLine.Comment.Substring(33, 11), out tmpLong))
                        {
                            // The periods are quoted because an unquoted period in a custom
                            // numeric format is the decimal separator. InvariantCulture keeps the
                            // output the same whatever the current culture is.
                            codaLine.CodaMessage.CompanyNumber = string.Format(CultureInfo.InvariantCulture, "{0:0000'.'000'.'000}", tmpLong);
                        }
                        // Currency at offset 44, trimmed.
                        if (codaLine.Comment.Length >= 47)
                            codaLine.CodaMessage.Currency = codaLine.Comment.Substring(44, 3).Trim();
                        // The effect number starts at offset 50, so characters 47 to 49 are not
                        // read.
                        if (codaLine.Comment.Length >= 64)
                            codaLine.CodaMessage.EffectNumber = codaLine.Comment.Substring(50, 13).Trim();
                        // Rate at offset 63, directly after the 13-character effect number, with
                        // eight implied decimals.
                        if (codaLine.Comment.Length >= 75 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(63, 12))
                            && Decimal.TryParse(codaLine.Comment.Substring(63, 12), out tmpDecimal))
                        {
                            // For example, "000002500000" gives 0.025.
                            codaLine.CodaMessage.Rate = tmpDecimal / 100000000;
                        }

                        // Ends code 121.
                        break;

                    // Layout: day count, rate, amount to calculate, minimum flag, effect number
                    // and payment date.
                    case "122":
                        // The day count is four digits, so it always fits in Int16.
                        if (codaLine.Comment.Length >= 4 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(0, 4))
                            && Int16.TryParse(codaLine.Comment.Substring(0, 4), out tmpShort))
                        {
                            // For example, "0090" gives 90 days.
                            codaLine.CodaMessage.Days = tmpShort;
                        }
                        // Rate at offset 4, directly after the day count, with eight implied
                        // decimals.
                        if (codaLine.Comment.Length >= 16 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(4, 12))
                            && Decimal.TryParse(codaLine.Comment.Substring(4, 12), out tmpDecimal))
                        {
                            codaLine.CodaMessage.Rate = tmpDecimal / 100000000;
                        }
                        // Amount to calculate at offset 16, three implied decimals. For example,
                        // "000000010000000" gives 10000.000.
                        if (codaLine.Comment.Length >= 31 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(16, 15))
                            && Decimal.TryParse(codaLine.Comment.Substring(16, 15), out tmpDecimal))
                        {
                            codaLine.CodaMessage.AmountToCalculate = tmpDecimal / 1000;
                        }
                        // As for code 106, anything other than "1" sets No.
                        if (codaLine.Comment.Length >= 32)
                            if (codaLine.Comment.Substring(31, 1) == "1")
                                codaLine.CodaMessage.IsMinimum = CodaObject.MinimumApplicable.Yes;
                            else
                                codaLine.CodaMessage.IsMinimum = CodaObject.MinimumApplicable.No;
                        // Effect number, 13 characters at offset 32, right after the minimum flag.
                        if (codaLine.Comment.Length >= 45)
                            codaLine.CodaMessage.EffectNumber = codaLine.Comment.Substring(32, 13).Trim();
                        // Payment date at offset 45, stored in DateOfPaymentEffect like the first
                        // date of code 121.
                        if (codaLine.Comment.Length >= 51 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(45, 6).Trim())
                            && Int16.TryParse(codaLine.Comment.Substring(49, 2), out tmpShort) //year
                            && Int16.TryParse(codaLine.Comment.Substring(47, 2), out tmpShort) //month
                            && Int16.TryParse(codaLine.Comment.Substring(45, 2), out tmpShort) //day
                            && DateTime.TryParseExact(new System.Text.StringBuilder()
                                                                .Append(string.Format("{0:0000}", Converter.ToInt16("20" + codaLine.Comment.Substring(49, 2)))) //year
                                                                .Append(string.Format("{0:00}", Converter.ToInt16(codaLine.Comment.Substring(47, 2)))) //month
                                                                .Append(string.Format("{0:00}", tmpShort)) //day
                                                                .ToString()
                                                                , "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out tmpDateTime))
                        {
                            // Stored at midnight.
                            codaLine.CodaMessage.DateOfPaymentEffect = tmpDateTime;
                        }
                        // Ends code 122.
                        break;

                    // Layout: delivery date, payment date, base amount, rate, days, minimum flag
                    // and guarantee number.
                    case "123":
                        // Code 123 layout: delivery date at offset 0, payment date at offset 6,
                        // base amount, rate, day count, minimum flag and a 13-character guarantee
                        // number.
                        if (codaLine.Comment.Length >= 6 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(0, 6).Trim())
                            && Int16.TryParse(codaLine.Comment.Substring(4, 2), out tmpShort) //year
                            && Int16.TryParse(codaLine.Comment.Substring(2, 2), out tmpShort) //month
                            && Int16.TryParse(codaLine.Comment.Substring(0, 2), out tmpShort) //day
                            && DateTime.TryParseExact(new System.Text.StringBuilder()
                                                                .Append(string.Format("{0:0000}", Converter.ToInt16("20" + codaLine.Comment.Substring(4, 2)))) //year
                                                                .Append(string.Format("{0:00}", Converter.ToInt16(codaLine.Comment.Substring(2, 2)))) //month
                                                                .Append(string.Format("{0:00}", tmpShort)) //day
                                                                .ToString()
                                                                , "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out tmpDateTime))
                        {
                            // For example, "300924" gives 30 September 2024.
                            codaLine.CodaMessage.DateDeliveryEffect = tmpDateTime;
                        }
                        // The comparison is exact, so only six nines skip the date for that
                        // reason. Any other non-date text is turned away by the usual numeric and
                        // calendar checks.
                        if (codaLine.Comment.Length >= 12 && codaLine.Comment.Substring(6, 6) != "999999" //this to detect that it is settlement and not interest revenues
                            && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(6, 6).Trim())
                            && Int16.TryParse(codaLine.Comment.Substring(10, 2), out tmpShort) //year
                            && Int16.TryParse(codaLine.Comment.Substring(8, 2), out tmpShort) //month
                            && Int16.TryParse(codaLine.Comment.Substring(6, 2), out tmpShort) //day
                            && DateTime.TryParseExact(new System.Text.StringBuilder()
                                                                .Append(string.Format("{0:0000}", Converter.ToInt16("20" + codaLine.Comment.Substring(10, 2)))) //year
                                                                .Append(string.Format("{0:00}", Converter.ToInt16(codaLine.Comment.Substring(8, 2)))) //month
                                                                .Append(string.Format("{0:00}", tmpShort)) //day
                                                                .ToString()
                                                                , "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out tmpDateTime))
                        {
                            // DateOfPayment keeps any earlier value when the slice is "999999".
                            codaLine.CodaMessage.DateOfPayment = tmpDateTime;
                        }
                        // Base amount at offset 12, three implied decimals.
                        if (codaLine.Comment.Length >= 27 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(12, 15))
                            && Decimal.TryParse(codaLine.Comment.Substring(12, 15), out tmpDecimal))
                        {
                            codaLine.CodaMessage.AmountBase = tmpDecimal / 1000;
                        }
                        // Rate at offset 27, eight implied decimals.
                        if (codaLine.Comment.Length >= 39 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(27, 12))
                            && Decimal.TryParse(codaLine.Comment.Substring(27, 12), out tmpDecimal))
                        {
                            codaLine.CodaMessage.Rate = tmpDecimal / 100000000;
                        }
                        // Day count, four characters at offset 39. It comes after the rate here,
                        // while code 122 puts it first.
                        if (codaLine.Comment.Length >= 43 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(39, 4))
                            && Int16.TryParse(codaLine.Comment.Substring(39, 4), out tmpShort))
                        {
                            codaLine.CodaMessage.Days = tmpShort;
                        }
                        // Flag at offset 43. As in codes 106 and 122, only "1" gives Yes.
                        if (codaLine.Comment.Length >= 44)
                            if (codaLine.Comment.Substring(43, 1) == "1")
                                codaLine.CodaMessage.IsMinimum = CodaObject.MinimumApplicable.Yes;
                            else
                                codaLine.CodaMessage.IsMinimum = CodaObject.MinimumApplicable.No;
                        // Guarantee number, 13 characters at offset 44, stored as trimmed text.
                        if (codaLine.Comment.Length >= 57)
                            codaLine.CodaMessage.GuaranteeNumber = codaLine.Comment.Substring(44, 13).Trim();

                        // Ends code 123.
                        break;

                    // Layout: account number, card kind, invoice number, identification number and
                    // date.
                    case "124":
                        // The account is kept as 20 trimmed characters of text, not reformatted.
                        if (codaLine.Comment.Length >= 20)
                            codaLine.CodaMessage.CreditBankNumber = codaLine.Comment.Substring(0, 20).Trim();
                        // Card kind at offset 20, using the four-value mapping without "5".
                        if (codaLine.Comment.Length >= 21)
                            switch (codaLine.Comment.Substring(20, 1))
                            {
                                case "1":
                                    codaLine.CodaMessage.CreditCard = CodaObject.CreditCard.Bancontact;
                                    break;
                                case "2":
                                    codaLine.CodaMessage.CreditCard = CodaObject.CreditCard.Maestro;
                                    break;
                                case "3":
                                    codaLine.CodaMessage.CreditCard = CodaObject.CreditCard.Private;
                                    break;
                                case "9":
                                    codaLine.CodaMessage.CreditCard = CodaObject.CreditCard.Other;
                                    break;
                            }
                        // Invoice number, 12 characters at offset 21, and identification number,
                        // 15 characters at offset 33, are stored as trimmed text.
                        if (codaLine.Comment.Length >= 33)
                            codaLine.CodaMessage.InvoiceNumber = codaLine.Comment.Substring(21, 12).Trim();
                        if (codaLine.Comment.Length >= 48)
                            codaLine.CodaMessage.IdentificationNumber = codaLine.Comment.Substring(33, 15).Trim();
                        // Date at offset 48, stored in the general Date field, which no other code
                        // in this switch writes.
                        if (codaLine.Comment.Length >= 54 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(48, 6).Trim())
                            && Int16.TryParse(codaLine.Comment.Substring(52, 2), out tmpShort) //year
                            && Int16.TryParse(codaLine.Comment.Substring(50, 2), out tmpShort) //month
                            && Int16.TryParse(codaLine.Comment.Substring(48, 2), out tmpShort) //day
                            && DateTime.TryParseExact(new System.Text.StringBuilder()
                                                                .Append(string.Format("{0:0000}", Converter.ToInt16("20" + codaLine.Comment.Substring(52, 2)))) //year
                                                                .Append(string.Format("{0:00}", Converter.ToInt16(codaLine.Comment.Substring(50, 2)))) //month
                                                                .Append(string.Format("{0:00}", tmpShort)) //day
                                                                .ToString()
                                                                , "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out tmpDateTime))
                        {
                            codaLine.CodaMessage.Date = tmpDateTime;
                        }
                        // Ends code 124.
                        break;

                    // Code 125 layout: account, expanded account, old and new balances, amount,
                    // currency, two DDMMYY dates, an interest rate and a 13-character suffix that
                    // ends at offset 111.
                    case "125":
                        // A 12-digit account is formatted with dashes: 123456789012 becomes
                        // 123-4567890-12.
                        if (codaLine.Comment.Length >= 12 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(0, 12))
                            && Int64.TryParse(codaLine.Comment.Substring(0, 12), out tmpLong))
                        {
                            // This value may be extended by the suffix at the end of this case.
                            codaLine.CodaMessage.CreditBankNumber = string.Format("{0:000-0000000-00}", tmpLong);
                        }
                        // A 15-digit value goes through the same 12-digit pattern. Extra leading
                        // digits stay in front of the first group.
                        if (codaLine.Comment.Length >= 27 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(12, 15))
                            && Int64.TryParse(codaLine.Comment.Substring(12, 15), out tmpLong))
                        {
                            codaLine.CodaMessage.CreditBankNumberExpansion = string.Format("{0:000-0000000-00}", tmpLong);
                        }
                        // Old balance, new balance and amount all carry three implied decimals.
                        if (codaLine.Comment.Length >= 42 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(27, 15))
                            && Decimal.TryParse(codaLine.Comment.Substring(27, 15), out tmpDecimal))
                        {
                            // Three implied decimals. For example, "000000012345000" gives
                            // 12345.000.
                            codaLine.CodaMessage.CreditBalanceOld = tmpDecimal / 1000;
                        }
                        if (codaLine.Comment.Length >= 57 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(42, 15))
                            && Decimal.TryParse(codaLine.Comment.Substring(42, 15), out tmpDecimal))
                        {
                            // New balance at offset 42, parsed on its own. One balance can be set
                            // while the other is not.
                            codaLine.CodaMessage.CreditBalanceNew = tmpDecimal / 1000;
                        }
                        if (codaLine.Comment.Length >= 72 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(57, 15))
                            && Decimal.TryParse(codaLine.Comment.Substring(57, 15), out tmpDecimal))
                        {
                            // Amount at offset 57, stored in the general Amount field.
                            codaLine.CodaMessage.Amount = tmpDecimal / 1000;
                        }
                        // Currency at offset 72, trimmed.
                        if (codaLine.Comment.Length >= 75)
                            codaLine.CodaMessage.Currency = codaLine.Comment.Substring(72, 3).Trim();
                        // Delivery date at offset 75 and payment date at offset 81 follow directly
                        // after the currency.
                        if (codaLine.Comment.Length >= 81 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(75, 6).Trim())
                            && Int16.TryParse(codaLine.Comment.Substring(79, 2), out tmpShort) //year
                            && Int16.TryParse(codaLine.Comment.Substring(77, 2), out tmpShort) //month
                            && Int16.TryParse(codaLine.Comment.Substring(75, 2), out tmpShort) //day
                            && DateTime.TryParseExact(new System.Text.StringBuilder()
                                                                .Append(string.Format("{0:0000}", Converter.ToInt16("20" + codaLine.Comment.Substring(79, 2)))) //year
                                                                .Append(string.Format("{0:00}", Converter.ToInt16(codaLine.Comment.Substring(77, 2)))) //month
                                                                .Append(string.Format("{0:00}", tmpShort)) //day
                                                                .ToString()
                                                                , "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out tmpDateTime))
                        {
                            codaLine.CodaMessage.DateDeliveryEffect = tmpDateTime;
                        }
                        // Payment date at offset 81, parsed independently of the delivery date.
                        if (codaLine.Comment.Length >= 87 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(81, 6).Trim())
                            && Int16.TryParse(codaLine.Comment.Substring(85, 2), out tmpShort) //year
                            && Int16.TryParse(codaLine.Comment.Substring(83, 2), out tmpShort) //month
                            && Int16.TryParse(codaLine.Comment.Substring(81, 2), out tmpShort) //day
                            && DateTime.TryParseExact(new System.Text.StringBuilder()
                                                                .Append(string.Format("{0:0000}", Converter.ToInt16("20" + codaLine.Comment.Substring(85, 2)))) //year
                                                                .Append(string.Format("{0:00}", Converter.ToInt16(codaLine.Comment.Substring(83, 2)))) //month
                                                                .Append(string.Format("{0:00}", tmpShort)) //day
                                                                .ToString()
                                                                , "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out tmpDateTime))
                        {
                            codaLine.CodaMessage.DateOfPayment = tmpDateTime;
                        }
                        // The interest rate has eight implied decimals. For example,
                        // "000150000000" gives 1.5.
                        if (codaLine.Comment.Length >= 99 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(87, 12))
                            && Decimal.TryParse(codaLine.Comment.Substring(87, 12), out tmpDecimal))
                        {
                            // Stored in RateInterest, not Rate. Code 126 fills the same field from
                            // offset 57.
                            codaLine.CodaMessage.RateInterest = tmpDecimal / 100000000;
                        }
                        // The trailing text is appended to CreditBankNumber rather than replacing
                        // it. String concatenation treats a null left side as empty, so this still
                        // works when the account slice above did not parse.
                        if (codaLine.Comment.Length >= 112)
                            codaLine.CodaMessage.CreditBankNumber += codaLine.Comment.Substring(99, 13).Trim();

                        break;

                    // Layout: deposit number, deposit amount, exchanged amount, two DDMMYY dates,
                    // interest rate, interest amount, currency and rate.
                    case "126":
                        // Code 126 starts with a 15-character deposit number kept as trimmed text,
                        // so leading zeros stay.
                        if (codaLine.Comment.Length >= 15)
                            codaLine.CodaMessage.DepositNumber = codaLine.Comment.Substring(0, 15).Trim();
                        // Deposit amount at offset 15 and exchanged amount at offset 30, both with
                        // three implied decimals.
                        if (codaLine.Comment.Length >= 30 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(15, 15))
                            && Decimal.TryParse(codaLine.Comment.Substring(15, 15), out tmpDecimal))
                        {
                            codaLine.CodaMessage.AmountDeposit = tmpDecimal / 1000;
                        }
                        if (codaLine.Comment.Length >= 45 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(30, 15))
                            && Decimal.TryParse(codaLine.Comment.Substring(30, 15), out tmpDecimal))
                        {
                            codaLine.CodaMessage.AmountExchange = tmpDecimal / 1000;
                        }
                        // Delivery date at offset 45, followed by the payment date at offset 51.
                        if (codaLine.Comment.Length >= 51 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(45, 6).Trim())
                            && Int16.TryParse(codaLine.Comment.Substring(49, 2), out tmpShort) //year
                            && Int16.TryParse(codaLine.Comment.Substring(47, 2), out tmpShort) //month
                            && Int16.TryParse(codaLine.Comment.Substring(45, 2), out tmpShort) //day
                            && DateTime.TryParseExact(new System.Text.StringBuilder()
                                                                .Append(string.Format("{0:0000}", Converter.ToInt16("20" + codaLine.Comment.Substring(49, 2)))) //year
                                                                .Append(string.Format("{0:00}", Converter.ToInt16(codaLine.Comment.Substring(47, 2)))) //month
                                                                .Append(string.Format("{0:00}", tmpShort)) //day
                                                                .ToString()
                                                                , "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out tmpDateTime))
                        {
                            codaLine.CodaMessage.DateDeliveryEffect = tmpDateTime;
                        }
                        // This test uses IsNullOrEmpty after Trim, which behaves like the
                        // whitespace test used on the other dates.
                        if (codaLine.Comment.Length >= 57 && !String.IsNullOrEmpty(codaLine.Comment.Substring(51, 6).Trim())
                            && Int16.TryParse(codaLine.Comment.Substring(55, 2), out tmpShort) //year
                            && Int16.TryParse(codaLine.Comment.Substring(53, 2), out tmpShort) //month
                            && Int16.TryParse(codaLine.Comment.Substring(51, 2), out tmpShort) //day
                            && DateTime.TryParseExact(new System.Text.StringBuilder()
                                                                .Append(string.Format("{0:0000}", Converter.ToInt16("20" + codaLine.Comment.Substring(55, 2)))) //year
                                                                .Append(string.Format("{0:00}", Converter.ToInt16(codaLine.Comment.Substring(53, 2)))) //month
                                                                .Append(string.Format("{0:00}", tmpShort)) //day
                                                                .ToString()
                                                                , "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out tmpDateTime))
                        {
                            // For example, "311224" at offset 51 gives 31 December 2024.
                            codaLine.CodaMessage.DateOfPayment = tmpDateTime;
                        }
                        // Interest rate at offset 57, eight implied decimals, stored in
                        // RateInterest.
                        if (codaLine.Comment.Length >= 69 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(57, 12))
                            && Decimal.TryParse(codaLine.Comment.Substring(57, 12), out tmpDecimal))
                        {
                            codaLine.CodaMessage.RateInterest = tmpDecimal / 100000000;
                        }
                        // Interest amount at offset 69, three implied decimals.
                        if (codaLine.Comment.Length >= 84 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(69, 15))
                            && Decimal.TryParse(codaLine.Comment.Substring(69, 15), out tmpDecimal))
                        {
                            codaLine.CodaMessage.AmountInterest = tmpDecimal / 1000;
                        }
                        // Currency at offset 84, then a general Rate at offset 87. That makes two
                        // rates in this layout.
                        if (codaLine.Comment.Length >= 87)
                            codaLine.CodaMessage.Currency = codaLine.Comment.Substring(84, 3).Trim();
                        // For example, "000108500000" gives 1.085.
                        if (codaLine.Comment.Length >= 99 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(87, 12))
                            && Decimal.TryParse(codaLine.Comment.Substring(87, 12), out tmpDecimal))
                        {
                            codaLine.CodaMessage.Rate = tmpDecimal / 100000000;
                        }

                        // Ends code 126.
                        break;

                    // Layout: settlement date, three one-character codes, creditor id, mandate id,
                    // communication, transaction type and reason code.
                    case "127":
                        // Settlement date at offset 0, the only date in code 127.
                        if (codaLine.Comment.Length >= 6 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(0, 6).Trim())
                            && Int16.TryParse(codaLine.Comment.Substring(4, 2), out tmpShort) //year
                            && Int16.TryParse(codaLine.Comment.Substring(2, 2), out tmpShort) //month
                            && Int16.TryParse(codaLine.Comment.Substring(0, 2), out tmpShort) //day
                            && DateTime.TryParseExact(new System.Text.StringBuilder()
                                                                .Append(string.Format("{0:0000}", Converter.ToInt16("20" + codaLine.Comment.Substring(4, 2)))) //year
                                                                .Append(string.Format("{0:00}", Converter.ToInt16(codaLine.Comment.Substring(2, 2)))) //month
                                                                .Append(string.Format("{0:00}", tmpShort)) //day
                                                                .ToString()
                                                                , "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out tmpDateTime))
                        {
                            codaLine.CodaMessage.DateSettlement = tmpDateTime;
                        }
                        // Each one-character code is mapped independently. Unlisted values leave
                        // the corresponding field unchanged.
                        if (codaLine.Comment.Length >= 7)
                            switch (codaLine.Comment.Substring(6, 1))
                            {
                                // The type digit at offset 6 maps "0" to "4". Anything else,
                                // including a space, leaves DirectDebitType as it was.
                                case "0":
                                    codaLine.CodaMessage.DirectDebitType = CodaObject.DirectDebitType.Unspecified;
                                    break;
                                case "1":
                                    codaLine.CodaMessage.DirectDebitType = CodaObject.DirectDebitType.Recurrent;
                                    break;
                                case "2":
                                    codaLine.CodaMessage.DirectDebitType = CodaObject.DirectDebitType.OneOff;
                                    break;
                                case "3":
                                    codaLine.CodaMessage.DirectDebitType = CodaObject.DirectDebitType.FirstCollection;
                                    break;
                                case "4":
                                    codaLine.CodaMessage.DirectDebitType = CodaObject.DirectDebitType.LastCollection;
                                    break;
                            }
                        // Only three schema values exist. Any other character at offset 7 leaves
                        // DirectDebitSchema unchanged.
                        if (codaLine.Comment.Length >= 8)
                            switch (codaLine.Comment.Substring(7, 1))
                            {
                                case "0":
                                    codaLine.CodaMessage.DirectDebitSchema = CodaObject.DirectDebitSchema.Unspecified;
                                    break;
                                case "1":
                                    codaLine.CodaMessage.DirectDebitSchema = CodaObject.DirectDebitSchema.SEPACore;
                                    break;
                                case "2":
                                    codaLine.CodaMessage.DirectDebitSchema = CodaObject.DirectDebitSchema.SEPAB2B;
                                    break;
                            }
                        // Here "2" maps to Unspecified, whereas for type and schema "0" is
                        // Unspecified. Each one-character code has its own table.
                        if (codaLine.Comment.Length >= 9)
                            switch (codaLine.Comment.Substring(8, 1))
                            {
                                case "0":
                                    codaLine.CodaMessage.DirectDebitEuropeStatus = CodaObject.DirectDebitEuropeStatus.Paid;
                                    break;
                                case "1":
                                    codaLine.CodaMessage.DirectDebitEuropeStatus = CodaObject.DirectDebitEuropeStatus.TechnicalProblem;
                                    break;
                                case "2":
                                    codaLine.CodaMessage.DirectDebitEuropeStatus = CodaObject.DirectDebitEuropeStatus.Unspecified;
                                    break;
                                case "3":
                                    codaLine.CodaMessage.DirectDebitEuropeStatus = CodaObject.DirectDebitEuropeStatus.DontAgree;
                                    break;
                                case "4":
                                    codaLine.CodaMessage.DirectDebitEuropeStatus = CodaObject.DirectDebitEuropeStatus.BankProblem;
                                    break;
                            }
                        // The creditor id takes 35 characters at offset 9 and is trimmed, unlike
                        // the untrimmed 11-character creditor number of code 107.
                        if (codaLine.Comment.Length >= 44)
                            codaLine.CodaMessage.CreditorNumber = codaLine.Comment.Substring(9, 35).Trim();
                        // Mandate id, 35 characters at offset 44, stored as trimmed text.
                        if (codaLine.Comment.Length >= 79)
                            codaLine.CodaMessage.MandateNumber = codaLine.Comment.Substring(44, 35).Trim();
                        // The communication is the 62 characters from offset 79. It is only taken
                        // when the whole slice is present.
                        if (codaLine.Comment.Length >= 141)
                        {
                            codaLine.CodaMessage.Communication = codaLine.Comment.Substring(79, 62).Trim();
                            // A communication of exactly 12 digits is treated as a structured
                            // reference. IsVCS is set and the value is formatted as
                            // +++000/0000/00000+++.
                            if (codaLine.CodaMessage.Communication.Length == 12 && Int64.TryParse(codaLine.CodaMessage.Communication, out tmpLong))
                            {
                                codaLine.CodaMessage.IsVCS = true;
                                codaLine.CodaMessage.VCS = string.Format("{0:+++000/0000/00000+++}", tmpLong);
                            }
                        }
                        // Transaction type at offset 141. Only "0" to "5" are mapped.
                        if (codaLine.Comment.Length >= 142)
                            switch (codaLine.Comment.Substring(141, 1))
                            {
                                case "0":
                                    codaLine.CodaMessage.TransactionType = CodaObject.CodeTransactionType.Paid;
                                    break;
                                case "1":
                                    codaLine.CodaMessage.TransactionType = CodaObject.CodeTransactionType.Reject;
                                    break;
                                case "2":
                                    codaLine.CodaMessage.TransactionType = CodaObject.CodeTransactionType.Return;
                                    break;
                                case "3":
                                    codaLine.CodaMessage.TransactionType = CodaObject.CodeTransactionType.Refund;
                                    break;
                                case "4":
                                    codaLine.CodaMessage.TransactionType = CodaObject.CodeTransactionType.Reversal;
                                    break;
                                case "5":
                                    codaLine.CodaMessage.TransactionType = CodaObject.CodeTransactionType.Cancellation;
                                    break;
                            }
                        // Reason code, four characters at offset 142, trimmed.
                        if (codaLine.Comment.Length >= 146)
                            codaLine.CodaMessage.ReasonCode = codaLine.Comment.Substring(142, 4).Trim();
                        // BankReference is always cleared for this code, whatever it held before.
                        codaLine.CodaMessage.BankReference = string.Empty;
                        break;
                    // Any code not listed above lands here, as does a null VCSType, because a
                    // switch on a null string matches no case label.
                    default:
                        // Any non-blank first 12 characters mark the message as VCS, even when
                        // they are not numeric. In that case VCS itself stays unset.
                        if (codaLine.Comment.Length >= 12 && !String.IsNullOrWhiteSpace(codaLine.Comment.Substring(0, 12)))
                        {
                            codaLine.CodaMessage.IsVCS = true;
                            if (Int64.TryParse(codaLine.Comment.Substring(0, 12), out tmpLong))
                            {
                                // Uses the same 12-digit formatting as codes 101 and 102.
                                codaLine.CodaMessage.VCS = string.Format("{0:+++000/0000/00000+++}", tmpLong);
                            }
                        }
                        break;
                }
            }
            else
            {
                // The key is the two strings joined. For example, Family "01" and Operation "50"
                // give "0150".
                MyLog.AddValue("Type", codaLine.Family + codaLine.Operation);
                // String concatenation treats a null Family or Operation as empty. Such a key
                // matches no case and goes to default.
                switch (codaLine.Family + codaLine.Operation)
                {
                    // Keys 0150 and 0250 share one handler. They also copy the name and BIC
                    // carried on codaLine.
                    case "0150":
                    case "0250":
                        // The communication is the first 50 characters and is not trimmed. A
                        // Comment shorter than 50 characters sets nothing.
                        if (codaLine.Comment.Length >= 50)
                            codaLine.CodaMessage.Communication = codaLine.Comment.Substring(0, 50);
                        // Name is taken from codaLine itself, not from the Comment, and an empty
                        // name creates no CodaThird.
                        if (!String.IsNullOrEmpty(codaLine.Name))
                        {
                            // An existing CodaThird is kept and only its Name is overwritten.
                            if (codaLine.CodaThird == null)
                                codaLine.CodaThird = new CodaObject.CodaThird();
                            // Only Name is set, so other members of an existing CodaThird are
                            // kept.
                            codaLine.CodaThird.Name = codaLine.Name;
                        }
                        // BIC is only copied when non-empty, so an earlier value is not cleared.
                        if (!String.IsNullOrEmpty(codaLine.BIC))
                        {
                            codaLine.CodaMessage.BIC = codaLine.BIC;
                        }
                        break;

                    default:
                        // Other keys only get the untrimmed 50-character communication. Name and
                        // BIC are not copied for them.
                        if (codaLine.Comment.Length >= 50)
                            codaLine.CodaMessage.Communication = codaLine.Comment.Substring(0, 50);
                        break;
                }

            }

            // Writes the log entry opened at the start, with the values added along the way.
            Logger.Info<Coda>(MyLog);
        }
    }
}
