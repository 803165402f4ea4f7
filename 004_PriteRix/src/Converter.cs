/*
 * Static helpers that turn loosely typed values, often database column values or text, into bool,
 * numeric, char, date, time, decimal, enum, Guid and string values, and back again. Two families
 * sit side by side. The Get... methods return a fallback such as 0, false, DateTime.MinValue or
 * null when input is null, empty or unparsable. The To... methods pass the value straight to
 * System.Convert and let its exceptions reach the caller. Many paths go through the lazily built
 * DefaultCutureInfo, so numbers read with a dot as decimal separator and short dates read day
 * first, unless a provider is passed. GetUserNumberFormatInfo builds the number formats used for
 * decimal and file-size text.
 */
using System;
using System.Globalization;

namespace PriteRix
{
    public class Converter
    {

        /// <summary>
        /// Cached culture behind DefaultCutureInfo. It is null until the getter first runs and is
        /// then reused for every later call.
        /// </summary>
        private static CultureInfo _defaultCutureInfo;

        /// <summary>
        /// Culturi info de mac dinh
        /// </summary>
        public static CultureInfo DefaultCutureInfo
        {
            get
            {
                // Built on the first read and then shared, so every method that uses
                // DefaultCutureInfo sees the same settings.
                if (_defaultCutureInfo == null)
                {
                    // Starts from en-US with user overrides allowed (the true argument). The
                    // separators and patterns set below then pin those fields to fixed values.
                    _defaultCutureInfo = new CultureInfo("en-US", true);

                    _defaultCutureInfo.NumberFormat.NumberDecimalSeparator = ".";
                    _defaultCutureInfo.NumberFormat.NumberGroupSeparator = ",";

                    _defaultCutureInfo.DateTimeFormat.DateSeparator = "/";
                    // The short date pattern puts the day first. Text parsed through this culture
                    // reads its first number as the day and its second as the month, the reverse
                    // of the stock en-US order.
                    _defaultCutureInfo.DateTimeFormat.ShortDatePattern = "dd/MM/yyyy";
                    _defaultCutureInfo.DateTimeFormat.LongDatePattern = "dd MMMM yyyy";

                    _defaultCutureInfo.DateTimeFormat.ShortTimePattern = "HH:mm";
                    _defaultCutureInfo.DateTimeFormat.LongTimePattern = "HH:mm:ss";

                    _defaultCutureInfo.DateTimeFormat.FirstDayOfWeek = DayOfWeek.Monday;
                }

                return _defaultCutureInfo;
            }
        }

        //Boolean

        /// <summary>
        /// Trả về kiểu bool.
        /// </summary>
        /// <param name="value">Số nguyên hoặc ký tự có thể định dạng là bool.</param>
        /// <returns>Bool value.</returns>
        public static bool GetBoolean(object value)
        {
            // Null maps to false. Other values are turned into text and handled by the string
            // overload, so a boxed int 1 becomes "1" and yields true.
            if (value == null) return false;
            return GetBoolean(System.Convert.ToString(value));
        }

        public static bool GetBoolean(string value)
        {
            if (string.IsNullOrEmpty(value)) return false;
            // "1" and "0" are checked first because bool.TryParse accepts only the words true and
            // false, in any case and with surrounding whitespace. Any other text, such as "2" or
            // "yes", leaves result false.
            if (value == "1") return true;
            if (value == "0") return false;
            bool result = false;
            bool.TryParse(value, out result);
            return result;
        }

        /// <summary>
        /// Trả về kiểu bool.
        /// </summary>
        /// <param name="value">Số nguyên hoặc ký tự có thể định dạng là bool.</param>
        /// <returns>Bool value.</returns>
        public static bool ToBoolean(object value)
        {
            // Unlike GetBoolean, a string other than true or false throws here, so the text "1"
            // throws. Null gives false, and a number gives true when it is non-zero.
            return System.Convert.ToBoolean(value);
        }

        /// <summary>
        /// These To... wrappers hand the value to System.Convert unchanged. Out-of-range numbers
        /// throw OverflowException, bad text throws FormatException, and text is read with the
        /// current thread culture.
        /// </summary>
        public static byte ToByte(object value)
        {
            return System.Convert.ToByte(value);
        }

        public static sbyte ToSByte(object value)
        {
            return System.Convert.ToSByte(value);
        }

        public static float ToSingle(object value)
        {
            return System.Convert.ToSingle(value);
        }

        public static float ToSingle(string value)
        {
            return ToSingle(value, DefaultCutureInfo);
        }

        public static float ToSingle(string value, IFormatProvider formatProvider)
        {
            return System.Convert.ToSingle(value, formatProvider);
        }

        public static double ToDouble(object value)
        {
            return System.Convert.ToDouble(value);
        }

        public static double ToDouble(object value, IFormatProvider formatProvider)
        {
            return System.Convert.ToDouble(value, formatProvider);
        }

        public static double ToDouble(string value)
        {
            return System.Convert.ToDouble(value, DefaultCutureInfo);
        }

        public static double ToDouble(string value, IFormatProvider formatProvider)
        {
            return System.Convert.ToDouble(value, formatProvider);
        }

        public static Int16 GetInt16(object value)
        {
            // Null yields 0. Anything else is turned into text and parsed, so a boxed 12.7 becomes
            // "12.7", fails Int16.TryParse and gives 0 rather than 12.
            if (value == null) return 0;
            return GetInt16(System.Convert.ToString(value));
        }
        public static Int16 GetInt16(string value)
        {
            if (string.IsNullOrEmpty(value)) return 0;
            Int16 result = 0;
            // TryParse sets result to 0 on any failure, including overflow. For example, "40000"
            // exceeds Int16.MaxValue (32767) and returns 0.
            Int16.TryParse(value, out result);
            return result;
        }

        public static Int16? GetNullInt16(object value)
        {
            // Only null becomes null here. A value that fails to parse still comes back as 0 from
            // the non-nullable method, not as null.
            if (value == null) return null;
            return GetInt16(value);
        }
        public static Int32? GetNullInt32(object value)
        {
            if (value == null) return null;
            return GetInt32(value);
        }
        public static Int64? GetNullInt64(object value)
        {
            if (value == null) return null;
            return GetInt64(value);
        }

        public static Int32 GetInt32(object value)
        {
            if (value == null) return 0;
            return GetInt32(System.Convert.ToString(value));
        }
        public static Int32 GetInt32(string value)
        {
            if (string.IsNullOrEmpty(value)) return 0;
            Int32 result = 0;
            Int32.TryParse(value, out result);
            return result;
        }

        public static Int64 GetInt64(object value)
        {
            if (value == null) return 0;
            return GetInt64(System.Convert.ToString(value));
        }

        public static Int64 GetInt64(string value)
        {
            if (string.IsNullOrEmpty(value)) return 0;
            Int64 result;
            // No initializer is needed because TryParse always assigns result, setting it to 0 on
            // failure.
            Int64.TryParse(value, out result);
            return result;
        }

        public static Int16 ToInt16(object value)
        {
            return System.Convert.ToInt16(value);
        }

        public static UInt32 ToUInt16(object value)
        {
            // The UInt16 from Convert widens implicitly to the UInt32 return type.
            return System.Convert.ToUInt16(value);
        }

        public static Int32 ToInt32(object value)
        {
            return System.Convert.ToInt32(value);
        }

        public static UInt32 ToUInt32(object value)
        {
            return System.Convert.ToUInt32(value);
        }

        public static Int64 ToInt64(object value)
        {
            return System.Convert.ToInt64(value);
        }

        public static UInt64 ToUInt64(object value)
        {
            return System.Convert.ToUInt64(value);
        }

        public static Char GetChar(object value)
        {
            // Convert.ToString turns null into an empty string, so null reaches the string
            // overload and yields the default char '\0'.
            return GetChar(System.Convert.ToString(value));
        }

        public static Char GetChar(string value)
        {
            if (string.IsNullOrEmpty(value)) return default(Char);
            char result;
            // Char.TryParse succeeds only for text of exactly one character. Text such as "ab"
            // leaves result as '\0'.
            Char.TryParse(value, out result);
            return result;
        }

        public static Char ToChar(object value)
        {
            return System.Convert.ToChar(value);
        }

        public static DateTime ToDateTime(object value)
        {
            // The value is formatted with DefaultCutureInfo and then parsed back with it. A
            // DateTime input therefore round-trips through the day-first patterns and loses
            // fractions of a second, since the general format stops at seconds.
            return System.Convert.ToDateTime(System.Convert.ToString(value, DefaultCutureInfo), DefaultCutureInfo);
        }

        public static DateTime ToDateTime(string value, IFormatProvider provider)
        {
            return System.Convert.ToDateTime(value, provider);
        }


        /// <summary>
        /// Dùng cho nhưng cột DateOnly trong database
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static DateTime GetDateTime(object value)
        {
            if (value == null) return DateTime.MinValue;
            // Null gives DateTime.MinValue and a DateTime passes through as it is. Other values
            // are formatted and parsed with DefaultCutureInfo, so day-first text reads correctly.
            // Unparsable text also gives MinValue, because TryParse leaves result at its default.
            if (value is DateTime) return (DateTime)value;

            DateTime result;
            DateTime.TryParse(System.Convert.ToString(value, DefaultCutureInfo), DefaultCutureInfo, DateTimeStyles.None, out result);

            return result;
        }
        public static DateTime GetDateTimeWithoutCulture(object value)
        {
            if (value == null) return DateTime.MinValue;
            if (value is DateTime) return (DateTime)value;

            DateTime result;
            // Unlike GetDateTime, both formatting and parsing here use the current thread culture.
            // The same text can therefore give different dates under different regional settings.
            DateTime.TryParse(value.ToString(), out result);

            return result;
        }

        public static DateTime? GetNullDatetime(object value)
        {
            // Null becomes an empty string here, which the string overload maps to null.
            return GetNullDatetime(System.Convert.ToString(value, DefaultCutureInfo));
        }

        public static DateTime? GetNullDatetime(string value)
        {
            // Empty or unparsable text yields null rather than MinValue, which is what separates
            // this from GetDateTime.
            if (string.IsNullOrEmpty(value)) return null;
            DateTime result;
            if (DateTime.TryParse(value, DefaultCutureInfo, DateTimeStyles.None, out result))
            {
                return result;
            }
            return null;
        }

        /// <summary>
        /// Builds a date from text whose parts are arranged as dateFormat describes. With
        /// dateFormat "yyyy.MM.dd" and separator '.', the first part of valueString is the year,
        /// the second the month and the third the day. A time after a space is ignored.
        /// </summary>
        public static DateTime? GetDateTimeWithFormat(string valueString, string dateFormat, char separator, bool withTime)
        {
            // A blank or whitespace-only format falls back to culture-based parsing through
            // GetNullDatetime.
            if (string.IsNullOrWhiteSpace(dateFormat)) return GetNullDatetime(valueString);
            if (string.IsNullOrEmpty(valueString) || string.IsNullOrEmpty(dateFormat)) return null;

            try
            {
                // Only the part before the first space is read, and it is split on the given
                // separator, like dateFormat.
                string[] dateArray = valueString.Split(' ')[0].Split(separator);
                string[] formats = dateFormat.Split(separator);

                /*date*/
                for (int i = 0; i < dateArray.Length; i++)
                {
                    dateArray[i] = GetString(dateArray[i]);
                }

                // Each index is the position of the format part that contains the letter, compared
                // without case. "MM" and "mm" both count as the month, and -1 means the letter is
                // absent.
                int yearIndex = (GetDateFormatIndex(formats, "y"));
                int monthIndex = (GetDateFormatIndex(formats, "m"));
                int dayIndex = (GetDateFormatIndex(formats, "d"));

                /*neu trong chuoi co 3 khoi*/
                if (dateArray.Length == 3)
                {
                    // Only text with exactly three parts is used; fewer or more parts reach the
                    // final return null. An index missing from the format or past the end gives an
                    // empty string, which the check below turns into null.
                    var yearStr = (yearIndex >= 0 && yearIndex < dateArray.Length) ? dateArray[yearIndex] : "";
                    var monthStr = (monthIndex >= 0 && monthIndex < dateArray.Length) ? dateArray[monthIndex] : "";
                    var dayStr = (dayIndex >= 0 && dayIndex < dateArray.Length) ? dateArray[dayIndex] : "";

                    if (!string.IsNullOrEmpty(yearStr)
                        && !string.IsNullOrEmpty(monthStr)
                        && !string.IsNullOrEmpty(dayStr))
                    {
                        // ToInt32 throws on a non-numeric part, such as a month written as a name,
                        // and the catch turns that into null.
                        var yearAsInt = ToInt32(yearStr);
                        var monthAsInt = ToInt32(monthStr);
                        var dayAsInt = ToInt32(dayStr);

                        // The range checks come before construction so that DateTime never throws:
                        // the year must be 1 to 9999, the month 1 to 12, and the day within that
                        // month. A day 30 in month 2 therefore returns null.
                        if (yearAsInt >= DateTime.MinValue.Year
                            && yearAsInt <= DateTime.MaxValue.Year
                            && monthAsInt >= 1 && monthAsInt <= 12)
                        {
                            var daysInMonth = DateTime.DaysInMonth(yearAsInt, monthAsInt);

                            if (dayAsInt >= 1 && dayAsInt <= daysInMonth)
                            {
                                if (withTime)
                                {
                                    // withTime stamps the date with the current local hour, minute
                                    // and second. Otherwise the time is midnight.
                                    return new DateTime(yearAsInt, monthAsInt, dayAsInt, DateTime.Now.Hour, DateTime.Now.Minute, DateTime.Now.Second);
                                }
                                else
                                {
                                    return new DateTime(yearAsInt, monthAsInt, dayAsInt, 0, 0, 0);
                                }
                            }
                        }
                    }
                }
                /*else: convert 1 ans 2 khoi vẫn lỗi thi return null*/
            }
            catch
            {
                // Any exception, including overflow when a part has too many digits, yields null.
                return null;
            }

            return null;
        }

        /// <summary>
        /// Returns the index of the first non-blank format part that contains value, ignoring case,
        /// or -1 if there is none. A part matches when the letter appears anywhere in it, so "yyyy"
        /// and "yy" both match "y".
        /// </summary>
        static int GetDateFormatIndex(string[] formats, string value)
        {
            if (formats == null || formats.Length == 0) return -1;
            if (string.IsNullOrWhiteSpace(value)) return -1;

            for (int i = 0; i < formats.Length; i++)
            {
                string item = formats[i];
                if (!string.IsNullOrWhiteSpace(item) && item.ToLower().Contains(value.ToLower()))
                {
                    return i;
                }
            }

            return -1;
        }

        public static TimeSpan? GetNullTimeSpan(object value)
        {
            if (value == null) return null;
            TimeSpan result;
            // Parsed with the current culture's TimeSpan rules, so "1:30" gives 1 hour 30 minutes.
            // Text that does not parse gives null.
            if (TimeSpan.TryParse(System.Convert.ToString(value), out result))
            {
                return result;
            }
            return null;
        }

        public static string DateTimeToString(DateTime dateTime, string dateFormat)
        {
            // The pattern is rendered with DefaultCutureInfo, so "/" in it prints as the date
            // separator and month names come out in English.
            return dateTime.ToString(dateFormat, DefaultCutureInfo);
        }

        /// <summary>
        /// Chuyển đổi dữ liệu string -> datetime. Sử dụng <see cref="DateTimeFormatInfo.CurrentInfo"/> để parse.
        /// </summary>
        /// <param name="strValue">String value</param>
        /// <returns>Datetime</returns>
        public static DateTime StringToDateTime(string strValue)
        {
            return StringToDateTime(strValue, DateTimeFormatInfo.CurrentInfo);
        }

        public static DateTime StringToDateTime2(string strValue)
        {
            // Uses the day-first patterns of DefaultCutureInfo instead of the current culture.
            return StringToDateTime(strValue, DefaultCutureInfo.DateTimeFormat);
        }

        public static DateTime StringToDateTime(string strValue, DateTimeFormatInfo dateTimeFormatInfo)
        {
            // Null gives DateTime.MinValue. Any other text that does not parse throws
            // FormatException.
            return System.Convert.ToDateTime(strValue, dateTimeFormatInfo);
        }

        /// <summary>
        /// Chuyển đổi String ngày tháng ra giá trị Datetime. Nếu tham số <paramref name="strValue"/> null hoặc rỗng, phương thức trả về ngày giờ hiện tại.
        /// </summary>
        /// <param name="strValue">Ngày tháng dạng string value</param>
        /// <param name="formatPattern">Định dạng</param>
        /// <returns>Datetime value</returns>
        public static DateTime StringToDateTime(string strValue, string formatPattern)
        {
            if (string.IsNullOrEmpty(strValue)) return DateTime.Now;
            // The text must match formatPattern exactly under the invariant culture, or ParseExact
            // throws. There is no fallback.
            return DateTime.ParseExact(strValue, formatPattern, DateTimeFormatInfo.InvariantInfo);
        }

        public static string DateTimeToString(DateTime? value)
        {
            if (value == null) return null;
            // The boxed DateTime is formatted with the general pattern of DefaultCutureInfo:
            // day/month/year, then a 24-hour time with seconds.
            return System.Convert.ToString(value, DefaultCutureInfo.DateTimeFormat);
        }

        public static string DateTimeToString(DateTime dateTime, DateTimeFormatInfo dateTimeFormatInfo)
        {
            return System.Convert.ToString(dateTime, dateTimeFormatInfo);
        }

        public static string DateTimeToString(DateTime? dateTime, DateTimeFormatInfo dateTimeFormatInfo)
        {
            if (dateTime == null) return null;
            return System.Convert.ToString(dateTime, dateTimeFormatInfo);
        }

        public static string TimeSpanToString(TimeSpan time)
        {
            // No padding is applied, so 1 h 5 min 3 s gives "1:5:3". Hours is the hour-of-day
            // component (0 to 23), so whole days are not included: 26 hours prints as 2.
            var hours = ToString(time.Hours);
            var minute = ToString(time.Minutes);
            var second = ToString(time.Seconds);

            var total = hours + ":" + minute + ":" + second;

            return total;
        }

        public static string TimeSpanToString2(TimeSpan time, bool withSecond = true)
        {
            var hours = ToString(time.Hours);
            var minute = ToString(time.Minutes);
            var second = ToString(time.Seconds);

            var total = string.Empty;

            if (withSecond)
            {
                // Each part is padded to two digits, so 1 h 5 min 3 s gives "01:05:03", or "01:05"
                // without seconds.
                total = hours.PadLeft(2, '0') + ":" + minute.PadLeft(2, '0') + ":" + second.PadLeft(2, '0');
            }
            else
            {
                total = hours.PadLeft(2, '0') + ":" + minute.PadLeft(2, '0');
            }

            return total;
        }

        public static decimal ToDecimal(object value)
        {
            return System.Convert.ToDecimal(value);
        }

        public static decimal ToDecimal(object value, IFormatProvider provider)
        {
            return System.Convert.ToDecimal(value, provider);
        }

        public static decimal ToDecimal(string value)
        {
            return ToDecimal(value, DefaultCutureInfo);
        }

        public static decimal ToDecimal(string value, IFormatProvider provider)
        {
            return System.Convert.ToDecimal(value, provider);
        }

        /// <summary>
        /// Get giá trị decimal từ obj. Mặc định nó sẽ sử dụng <see cref="DefaultCutureInfo "/>. Return default value nếu null.
        /// </summary>
        /// <param name="value">Obj</param>
        /// <returns>Decimal</returns>
        public static decimal GetDecimal(object value)
        {
            if (value == null) return decimal.Zero;

            // A decimal is returned directly, without the text round trip. Other values are
            // formatted with DefaultCutureInfo, so a boxed double 1.5 becomes "1.5" and parses
            // back as 1.5.
            if (value is decimal) return (decimal)value;

            return GetDecimal(System.Convert.ToString(value, DefaultCutureInfo));
        }

        public static decimal GetDecimal(string value)
        {
            if (string.IsNullOrEmpty(value)) return decimal.Zero;

            decimal result = default(decimal);

            // NumberStyles.Any allows currency symbols, thousands separators, parentheses and
            // exponents, so "(1,234.50)" parses as -1234.50. A failed parse leaves 0.
            decimal.TryParse(value, NumberStyles.Any, DefaultCutureInfo, out result);

            return result;
        }

        public static decimal GetDecimal(string value, IFormatProvider provider)
        {
            if (string.IsNullOrEmpty(value)) return decimal.Zero;

            decimal result = default(decimal);

            decimal.TryParse(value, NumberStyles.Any, provider, out result);

            return result;
        }

        /// <summary>
        /// Trả về null decimal trong trường hợp object có format sai
        /// </summary>
        /// <param name="value">Obj</param>
        /// <returns>Null decimal</returns>
        public static decimal? GetNullDecimal(object value)
        {
            if (value == null) return null;

            // Both type checks match a boxed decimal, because a boxed nullable is either null or a
            // plain boxed decimal.
            if (value is decimal?) return (decimal?)value;

            if (value is decimal) return (decimal?)value;

            decimal d = default(decimal);

            // Other values go through value.ToString() and the current culture, not
            // DefaultCutureInfo. On a machine whose decimal separator is a comma, "1.5" may fail
            // and return null.
            if (decimal.TryParse(value.ToString(), out d))
            {
                return d;
            }
            return null;
        }

        /// <summary>
        /// Hàm chuyển đổi sang kiểu <see cref="decimal "/>. Trả về 0 nếu không thể chuyển đổi.
        /// </summary>
        /// <param name="value">string value</param>
        /// <returns>Decimal</returns>
        public static decimal StringToDecimal(string value)
        {
            decimal result = default(decimal);

            if (!string.IsNullOrWhiteSpace(value))
            {
                try
                {
                    // decimal.Parse with only a provider uses NumberStyles.Number. Thousands
                    // separators and a sign are accepted, but a currency symbol or exponent throws
                    // and ends as 0.
                    result = decimal.Parse(value, DefaultCutureInfo);
                }
                catch
                {
                    result = default(decimal);
                }
            }
            else
            {
                return decimal.Zero;
            }

            return result;
        }

        public static decimal StringToDecimal(string value, IFormatProvider provider)
        {
            decimal result = default(decimal);

            if (!string.IsNullOrWhiteSpace(value))
            {
                try
                {
                    result = decimal.Parse(value, provider);
                }
                catch
                {
                    result = default(decimal);
                }
            }
            else
            {
                return decimal.Zero;
            }

            return result;

        }

        /// <summary>
        /// Hàm chuyển đổi giá trị decimal -> string value. Mặc đinh sử dụng Culture US.
        /// </summary>
        /// <param name="decimalValue">Decimal value cần chuyển đổi</param>
        /// <returns>String value</returns>
        public static string DecimalToString(decimal decimalValue)
        {
            return decimalValue.ToString(DefaultCutureInfo);
        }

        /// <summary>
        /// Làm tròn theo mặc định
        /// </summary>
        /// <param name="d"></param>
        /// <returns></returns>
        public static decimal RoundUp(decimal d)
        {
            // AwayFromZero pushes midpoints outward: 2.5 becomes 3 and -2.5 becomes -3.
            // Math.Round's default rounds to even and would give 2 for 2.5.
            return Math.Round(d, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Làm tròn theo mặc định
        /// </summary>
        /// <param name="d"></param>
        /// <param name="decimals"></param>
        /// <returns></returns>
        public static decimal RoundUp(decimal d, int decimals)
        {
            return Math.Round(d, decimals, MidpointRounding.AwayFromZero);
        }

        /// <summary>
        /// Get format string giá trị decimal theo config rounding decimal user
        /// </summary>
        /// <param name="d"></param>
        /// <param name="decimalDigits"></param>
        /// <returns></returns>
        public static string GetFormatStringByUserSetting(decimal d, int decimalDigits)
        {
            // The number of digits comes from decimalDigits; separators come from the culture.
            return GetFormatStringByUserSetting(d, GetUserNumberFormatInfo(decimalDigits));
        }

        /// <summary>
        /// Get format string giá trị decimal theo config rounding decimal user
        /// </summary>
        /// <param name="d"></param>
        /// <param name="provider"></param>
        /// <returns></returns>
        public static string GetFormatStringByUserSetting(decimal d, IFormatProvider provider)
        {
            // The "N" format adds group separators and takes its digit count from the provider's
            // NumberDecimalDigits. With 2 digits, 1234.5 gives "1,234.50".
            return d.ToString("N", provider);
        }

        /// <summary>
        /// Lấy chính xác decimal theo user config. Trường hợp có sổ lẻ sẽ bị làm tròn round chuẩn
        /// </summary>
        /// <param name="d"></param>
        /// <param name="decimals"></param>
        /// <returns></returns>
        public static decimal RoundUpExact(decimal d, int decimals)
        {
            var nfi = DefaultCutureInfo.NumberFormat;
            // "F" with the requested number of decimals keeps that precision before the final
            // rounding. 1.23456 with decimals 4 becomes 1.2346.
            string dStr = d.ToString("F" + decimals.ToString(CultureInfo.InvariantCulture), nfi);
            // The text is parsed back with the same NumberFormatInfo, so the dot written by
            // ToString reads as the decimal separator.
            d = GetDecimal(dStr, nfi);
            return Math.Round(d, decimals, MidpointRounding.AwayFromZero);
        }

        public static T GetEnum<T>(object objValue) where T : struct
        {
            if (objValue == null) return default(T);

            T result = default(T);

            // Enum.TryParse accepts a member name (case-sensitive) or a number. An unknown name
            // gives default(T), and a number is accepted even when no member has that value.
            Enum.TryParse(System.Convert.ToString(objValue), out result);

            return result;
        }

        public static T ToEnum<T>(string enumString)
        {
            if (string.IsNullOrEmpty(enumString)) return default(T);

            // Enum.Parse throws ArgumentException for an unknown name. Only null or empty text
            // gets default(T).
            return (T)Enum.Parse(typeof(T), enumString);
        }

        public static string GetEnumName(object enumObj)
        {

            if (enumObj == null) return string.Empty;

            // Returns null, not an empty string, when the value is not a defined member. A
            // non-enum object throws ArgumentException.
            return Enum.GetName(enumObj.GetType(), enumObj);
        }

        public static byte[] StringToByteArray(string input)
        {
            // Whitespace-only input returns null rather than bytes.
            if (string.IsNullOrEmpty(input.Trim())) return null;

            // ASCII encoding writes '?' for any character above 127, so non-ASCII text does not
            // survive a round trip through ByteArrayToString.
            return System.Text.Encoding.ASCII.GetBytes(input);
        }

        public static string ByteArrayToString(byte[] array)
        {
            if (array != null)
            {
                return System.Text.Encoding.ASCII.GetString(array);
            }
            return string.Empty;
        }

        public static string GetString(object value)
        {
            if (value == null) return string.Empty;
            return value.ToString();
        }

        public static string ToString(object value)
        {
            return System.Convert.ToString(value);
        }

        public static string ToString(object value, IFormatProvider provider)
        {
            return System.Convert.ToString(value, provider);
        }

        /// <summary>
        /// Trả về một <see cref="Guid"/> rỗng nếu tham số <paramref name="objValue"/> là null.
        /// </summary>
        /// <param name="objValue"></param>
        /// <returns></returns>
        public static Guid GetGuid(object objValue)
        {
            if (objValue == null) return Guid.Empty;

            if (objValue is Guid) return (Guid)objValue;

            // A Guid passes through. Other values are read from their text with the dashes
            // removed, so exactly 32 characters are needed. A braced Guid string still has 34 and
            // returns Guid.Empty.
            string guid = objValue.ToString();

            if (string.IsNullOrEmpty(guid)) return Guid.Empty;

            guid = guid.Replace("-", "");

            if (guid.Length != 32) return Guid.Empty;

            // new Guid throws FormatException when any of the 32 characters is not a hex digit.
            return new Guid(guid);
        }

        public static string FormatCurrency(decimal amount, string currencyCode)
        {
            var culture = DefaultCutureInfo;

            // Formatting goes through the currency settings of DefaultCutureInfo, which this class
            // leaves at their en-US values.
            return FormatCurrency(culture, amount);
        }

        public static string FormatCurrency(CultureInfo culture, decimal amount)
        {
            return String.Format(culture, "{0:C}", amount);
        }
        public static object ChangeType(object obj, Type converionType)
        {

            return System.Convert.ChangeType(obj, converionType);
        }

        public static string ToBase64String(byte[] value)
        {

            return System.Convert.ToBase64String(value);
        }

        public static TimeSpan DecimalToTimeSpan(decimal duration)
        {
            // Whole hours come from the integer part, and the fraction becomes minutes: 1.75 gives
            // 1 hour and 0.75 × 60 = 45 minutes. Seconds are dropped, and ToInt32 rounds the
            // minutes to the nearest whole number, sending midpoints to even.
            int hour = ToInt32(Math.Truncate(duration));
            decimal mint = duration - hour;
            int minute = ToInt32(mint * 60);

            return new TimeSpan(hour, minute, 0);
        }

        public static decimal TimeSpanToDecimal(TimeSpan? timeSpan)
        {
            if (!timeSpan.HasValue) return decimal.Zero;

            // Whole hours come from TotalHours, so days count: a span of 1 day 2 hours gives 26.
            // Only the Minutes component is added, as a fraction rounded to four places, so 20
            // minutes adds 0.3333; seconds are ignored.
            decimal d = ToInt32(Math.Truncate(timeSpan.Value.TotalHours));
            d = d + (RoundUp(timeSpan.Value.Minutes / 60M, 4));

            return d;
        }

        public static string ToFileSize(long value)
        {
            // Each step divides by 1024 and stops at the first unit below 1024. 1536 gives "1.50
            // KB", 5,242,880 gives "5.00 MB", and anything from 1024 MB up is shown in GB.
            if (value < 1024)
            {
                return string.Format("{0} byte", value.ToString("N2", GetUserNumberFormatInfo(2)));
            }
            else
            {
                double newValue = (double)value / 1024d;
                if (newValue < 1024)
                {
                    return string.Format("{0} KB", newValue.ToString("N2", GetUserNumberFormatInfo(2)));
                }
                else
                {
                    newValue = (double)newValue / 1024;
                    if (newValue < 1024)
                    {
                        return string.Format("{0} MB", Math.Round(newValue, 2).ToString("N2", GetUserNumberFormatInfo(2)));
                    }
                    else
                    {
                        return string.Format("{0} GB", Math.Round(newValue / 1024, 2).ToString("N2", GetUserNumberFormatInfo(2)));
                    }
                }
            }
        }

        /// <summary>
        /// Builds a fresh NumberFormatInfo with the separators of DefaultCutureInfo, groups of
        /// three digits and the requested decimal count for the "N" format. Other fields keep
        /// invariant defaults, and decimalDigits must be 0 to 99 or the setter throws.
        /// </summary>
        public static NumberFormatInfo GetUserNumberFormatInfo(int decimalDigits)
        {
            NumberFormatInfo numberFormatInfo = new NumberFormatInfo();
            numberFormatInfo.NumberDecimalDigits = decimalDigits;
            numberFormatInfo.NumberDecimalSeparator = DefaultCutureInfo.NumberFormat.NumberDecimalSeparator;
            numberFormatInfo.NumberGroupSeparator = DefaultCutureInfo.NumberFormat.NumberGroupSeparator;
            numberFormatInfo.NumberGroupSizes = new int[] { 3 };

            return numberFormatInfo;
        }
    }
}
