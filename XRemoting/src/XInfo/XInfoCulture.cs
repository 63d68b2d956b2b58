/*
 * Holds the shared parsing and formatting rules for values exchanged as text. A private clone of
 * the invariant culture fixes '.' decimals, no grouping, and dd/MM/yyyy HH:mm:ss.ff patterns. The
 * Is* parsers and the Get*String formatters read these same patterns, so text written by one side
 * parses on the other. The Check overloads evaluate a filter operator on string, double, int or
 * DateTime operands and return false for operators they do not handle. GeneratePrimaryKey builds
 * composite keys by ending each part with a control-character separator.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Web;
using System.Web.Security;

namespace XRemoting.XInfo
{
	internal class XInfoCulture
	{
        /// <summary>
        /// Appended after every key part, including the last one.
        /// </summary>
        internal static char PRIMARY_KEY_SEPARATOR = '\u0003';
        /// <summary>
        /// Wildcard marker stripped from the pattern before BeginFor and Contain matching; its
        /// position is ignored, so "%AB" and "AB%" behave the same.
        /// </summary>
        internal static string JOLLY_CHAR = "%";
        /// <summary>
        /// Keywords matched case-insensitively by IsDateSpecialValues; because "sysdatetime" starts
        /// with "sysdate", it has to be tested first.
        /// </summary>
        internal static string SPECIAL_VALUE_SYSDATE = "sysdate";
        internal static string SPECIAL_VALUE_SYSDATETIME = "sysdatetime";
        private static readonly CultureInfo culture;

        static XInfoCulture()
        {
            // The clone is made because the invariant culture is read-only; a cloned copy is
            // writable, so the separators and patterns below can be set.
            culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            culture.NumberFormat.NumberDecimalSeparator = ".";
            culture.NumberFormat.NumberGroupSeparator = string.Empty;
            culture.DateTimeFormat.DateSeparator = "/";
            culture.DateTimeFormat.TimeSeparator = ":";
            culture.DateTimeFormat.ShortDatePattern = "dd/MM/yyyy";
            // "ff" keeps hundredths of a second; these patterns drive both IsDateSpecialValues and
            // the Get*String formatters.
            culture.DateTimeFormat.ShortTimePattern = "HH:mm:ss.ff";
            culture.DateTimeFormat.FullDateTimePattern = "dd/MM/yyyy HH:mm:ss.ff";
        }

        internal static DateTimeFormatInfo DateTimeFormat
        {
            get { return culture.DateTimeFormat; }
        }
        internal static NumberFormatInfo NumberFormat
        {
            get { return culture.NumberFormat; }
        }

		// str compare
		internal static bool Check (ComparisonOperators comp, string x, string y)
		{
			bool returnValue = false;
            // A null left operand is treated as empty, so IsNull holds for null or "", and the
            // other operators compare against "".
            if (x == null)
                x = String.Empty;
            if (comp == ComparisonOperators.Equal || comp == ComparisonOperators.NotEqual)
			{
				// Ordinal, case-sensitive equality; a null y never matches, so NotEqual is then
				// true.
				if (x.Equals(y))
                    returnValue = (comp == ComparisonOperators.Equal);
				else
                    returnValue = (comp == ComparisonOperators.NotEqual);
			}
            else if (comp == ComparisonOperators.BeginFor)
			{	
                // Example: x "ABCD" and y "AB%" make y "AB", and x starts with it, so the result
                // is true; the length test keeps Substring from throwing when y is longer than x.
                y = y.Replace (JOLLY_CHAR, "");
                returnValue = (x.Length >= y.Length && x.Substring(0, y.Length).Equals(y));
			}
            else if (comp == ComparisonOperators.Contain)
			{
                y = y.Replace (JOLLY_CHAR, "");
				returnValue = x.IndexOf(y) > -1;
			}
			else if (comp == ComparisonOperators.Major)
                returnValue = (x.CompareTo(y) > 0);
			else if (comp == ComparisonOperators.Minor)
				returnValue = (x.CompareTo(y) < 0);
			else if (comp == ComparisonOperators.MajorOrEqual)
				returnValue = (x.CompareTo(y) >= 0);
			else if (comp == ComparisonOperators.MinorOrEqual)
				returnValue = (x.CompareTo(y) <= 0);
            else if (comp == ComparisonOperators.IsNull)
                return x.Length == 0;
		
			return returnValue;
		}

		// double compare
		internal static bool Check (ComparisonOperators comp, double x, double y)
		{
			bool returnValue = false;
			if (comp == ComparisonOperators.Equal || comp == ComparisonOperators.NotEqual)
			{
				// Exact equality; NaN equals nothing, so with a NaN operand Equal is false and
				// NotEqual is true.
				if (x == y)
                    returnValue = (comp == ComparisonOperators.Equal);
				else 
                    returnValue = (comp == ComparisonOperators.NotEqual);
			}
			else if (comp == ComparisonOperators.Major)
                returnValue = (x > y);
			else if (comp == ComparisonOperators.Minor)
				returnValue = (x < y);
			else if (comp == ComparisonOperators.MajorOrEqual)
				returnValue = (x >= y);
			else if (comp == ComparisonOperators.MinorOrEqual)
				returnValue = (x <= y);

			return returnValue;
		}

		// int compare
		internal static bool Check (ComparisonOperators comp, int x, int y)
		{
			bool returnValue = false;
			if (comp == ComparisonOperators.Equal || comp == ComparisonOperators.NotEqual)
			{
				if (x == y)
					returnValue = (comp == ComparisonOperators.Equal);
				else
					returnValue = (comp == ComparisonOperators.NotEqual);
			}
			else if (comp == ComparisonOperators.Major)
                returnValue = (x > y);
			else if (comp == ComparisonOperators.Minor)
				returnValue = (x < y);
			else if (comp == ComparisonOperators.MajorOrEqual)
				returnValue = (x >= y);
			else if (comp == ComparisonOperators.MinorOrEqual)
				returnValue = (x <= y);

			return returnValue;
		}
        // DateTime compare
        internal static bool Check (ComparisonOperators comp, DateTime x, DateTime y)
        {
            bool returnValue = false;
            if (comp == ComparisonOperators.Equal || comp == ComparisonOperators.NotEqual)
            {
                // DateTime equality compares ticks only and ignores Kind.
                if (x.Equals(y))
                    returnValue = (comp == ComparisonOperators.Equal);
                else
                    returnValue = (comp == ComparisonOperators.NotEqual);
            }
            else if (comp == ComparisonOperators.Major)
                returnValue = (x.CompareTo(y) > 0);
            else if (comp == ComparisonOperators.Minor)
                returnValue = (x.CompareTo(y) < 0);
            else if (comp == ComparisonOperators.MajorOrEqual)
                returnValue = (x.CompareTo(y) >= 0);
            else if (comp == ComparisonOperators.MinorOrEqual)
                returnValue = (x.CompareTo(y) <= 0);

            return returnValue;
        }

		internal static bool IsNumeric (string data, out double number)
		{
            // Null or empty input reports false with zero instead of letting Parse throw.
            if (String.IsNullOrEmpty(data))
            {
                number = 0.0;
                return false;
            }

            try
			{
				// Parsed with the private format, so "1.5" reads as 1.5 on any machine; any
				// exception becomes false with zero.
				number = Double.Parse (data, XInfoCulture.NumberFormat);
				return true;
			}
			catch
			{
				number = 0.0;
				return false;
			}
		}

		internal static bool IsNumeric (string data, out float number)
		{
            if (String.IsNullOrEmpty(data))
            {
                number = 0;
                return false;
            }
            try
			{
				number = Single.Parse (data, XInfoCulture.NumberFormat);
				return true;
			}
			catch
			{
				number = 0.0F;
				return false;
			}
		}
		
		internal static bool IsNumeric (string data, out int number)
		{
            if (String.IsNullOrEmpty(data))
            {
                number = 0;
                return false;
            }
            try
			{
				// Unlike the double and float versions, no format provider is passed, so the
				// current culture applies; non-integers such as "1.5" return false.
				number = Int32.Parse (data);
				return true;
			}
			catch
			{
				number = 0;
				return false;
			}
		}

		internal static bool IsNumeric (char data)
		{
			int ascii = data;
			// Accepts ASCII digits plus ',' and '.', so a lone separator counts as numeric while
			// signs and spaces do not.
			if ((ascii >= 48 && ascii <= 57) || (ascii == 44 || ascii == 46))
				return true;
			else
				return false;
		}

		internal static bool IsDate (string data, out DateTime date)
		{
            if (String.IsNullOrEmpty(data))
            {
                date = DateTime.MinValue;
                return false;
            }
            try
			{
				// DateTime.Parse guided by the private patterns; more lenient than the exact
				// matching in IsDateSpecialValues.
				date = DateTime.Parse (data, XInfoCulture.DateTimeFormat);
				return true;
			}
			catch
			{
				date = DateTime.MinValue;
				return false;
			}
		}

        internal static bool IsDateSpecialValues(string data, out DateTime date)
        {
            if (String.IsNullOrEmpty(data))
            {
                date = DateTime.MinValue;
                return false;
            }
            try
            {
                // The longer keyword is checked first because every "sysdatetime…" text also
                // starts with "sysdate".
                if (data.ToLower().StartsWith(SPECIAL_VALUE_SYSDATETIME))
                {
                    // must be analized or parsed
                    string trimmedData = data.Replace(" ", String.Empty).ToLower();
                    // Spaces are removed first, so "sysdatetime + 30" and "sysdatetime+30" parse
                    // alike; if both signs appear, '+' wins.
                    int pos1 = trimmedData.IndexOf('+');
                    int pos2 = trimmedData.IndexOf('-');
                    if (pos1 > -1 || pos2 > -1)
                    {
                        if (pos1 > -1)
                        {
                            // The offset is in seconds: "sysdatetime+30" gives now plus 30
                            // seconds. A tail that is not an integer throws and ends as false.
                            int number = Int32.Parse(trimmedData.Substring(pos1 + 1));
                            date = DateTime.Now.Add(new TimeSpan(0, 0, 0, number, 0));
                            return true;
                        }
                        else
                        {
                            int number = Int32.Parse(trimmedData.Substring(pos2 + 1));
                            date = DateTime.Now.Subtract(new TimeSpan(0, 0, 0, number, 0));
                            return true;
                        }
                    }
                    else
                    {
                        // With no sign only the bare keyword is accepted; "sysdatetimex" returns
                        // false.
                        if (data.ToLower().Equals(SPECIAL_VALUE_SYSDATETIME))
                        {
                            date = DateTime.Now;
                            return true;
                        }
                        else
                        {
                            date = DateTime.MinValue;
                            return false;
                        }
                    }
                }
                else if (data.ToLower().StartsWith(SPECIAL_VALUE_SYSDATE))
                {
                    // must be analized or parsed
                    string trimmedData = data.Replace(" ", String.Empty).ToLower();
                    int pos1 = trimmedData.IndexOf('+');
                    int pos2 = trimmedData.IndexOf('-');
                    if (pos1 > -1 || pos2 > -1)
                    {
                        if (pos1 > -1)
                        {
                            int number = Int32.Parse(trimmedData.Substring(pos1 + 1));
                            // Here the offset is in days and the result is cut to midnight:
                            // "sysdate-2" gives the start of the day two days before today.
                            date = DateTime.Now.Add(new TimeSpan(number, 0, 0, 0, 0)).Date;
                            return true;
                        }
                        else
                        {
                            int number = Int32.Parse(trimmedData.Substring(pos2 + 1));
                            date = DateTime.Now.Subtract(new TimeSpan(number, 0, 0, 0, 0)).Date;
                            return true;
                        }
                    }
                    else
                    {
                        if (data.ToLower().Equals(SPECIAL_VALUE_SYSDATE))
                        {
                            date = DateTime.Now.Date;
                            return true;
                        }
                        else
                        {
                            date = DateTime.MinValue;
                            return false;
                        }
                    }
                }
                else
                {
                    // Tries full date-time, then date only, then time only. The last attempt uses
                    // ParseExact, whose failure is caught and returned as false; a time-only match
                    // takes today's date.
                    if (!DateTime.TryParseExact(data, DateTimeFormat.FullDateTimePattern, DateTimeFormat, DateTimeStyles.None, out date) &&
                        !DateTime.TryParseExact(data, DateTimeFormat.ShortDatePattern, DateTimeFormat, DateTimeStyles.None, out date))
                    {
                        date = DateTime.ParseExact(data, DateTimeFormat.ShortTimePattern, DateTimeFormat);
                    }
                    return true;
                }
            }
            catch
            {
                date = DateTime.MinValue;
                return false;
            }
        }
        internal static bool IsDate(string data, SupportedFieldTypes dateType, out DateTime date)       // multiple date format
        {
            if (String.IsNullOrEmpty(data))
            {
                date = DateTime.MinValue;
                return false;
            }
            try
            {
                // Fields are read at fixed positions with no separator check: day from characters
                // 0-1, month from 3-4, year from 6-9.
                if (dateType == SupportedFieldTypes.Date)
                {

                    if (data.Length > 0)
                    {
                        date = new DateTime(Convert.ToInt32(data.Substring(6, 4)), Convert.ToInt32(data.Substring(3, 2)), Convert.ToInt32(data.Substring(0, 2)));
                        return true;
                    }
                }
                else if (dateType == SupportedFieldTypes.FullDate)
                {
                    if (data.Length > 0)
                    {
                        // FullDate adds hour from 11-12, minute from 14-15 and second from 17-18;
                        // anything after that, such as hundredths, is ignored.
                        date = new DateTime(
                            Convert.ToInt32(data.Substring(6, 4)),
                            Convert.ToInt32(data.Substring(3, 2)),
                            Convert.ToInt32(data.Substring(0, 2)),
                            Convert.ToInt32(data.Substring(11, 2)),
                            Convert.ToInt32(data.Substring(14, 2)),
                            Convert.ToInt32(data.Substring(17, 2)));
                        return true;
                    }
                }
                else if (dateType == SupportedFieldTypes.Time)
                {
                    if (data.Length > 0)
                    {
                        // Time reads hour, minute and second from 0-1, 3-4 and 6-7 and places them
                        // on today's date.
                        date = new DateTime(
                            DateTime.Now.Year,
                            DateTime.Now.Month,
                            DateTime.Now.Day,
                            Convert.ToInt32(data.Substring(0, 2)),
                            Convert.ToInt32(data.Substring(3, 2)),
                            Convert.ToInt32(data.Substring(6, 2)));
                        return true;
                    }
                }
                // Any other field type reports false.
                date = DateTime.MinValue;
                return false;
            }
            catch
            {
                // Short strings or out-of-range values throw inside Substring or the DateTime
                // constructor and end up here.
                date = DateTime.MinValue;
                return false;
            }
        }

        internal static string GeneratePrimaryKey(ICollection keyValues)
        {
            string key = "";
            // Each element is cast to string, so the collection must hold only strings; the
            // enumerator is advanced exactly Count times.
            IEnumerator enumerator = keyValues.GetEnumerator();
            for (int i = 0; i < keyValues.Count; i++)
            {
                enumerator.MoveNext();
                key += (string)enumerator.Current + PRIMARY_KEY_SEPARATOR;
            }
            return key;
        }
        internal static string GeneratePrimaryKey(string[] keyValues)
        {
            string key = "";
            // Example: {"A","B"} gives "A", separator, "B", separator; an empty array gives "".
            for (int i = 0; i < keyValues.Length; i++)
            {
                key += keyValues[i] + PRIMARY_KEY_SEPARATOR;
            }
            return key;
        }
        internal static string GeneratePrimaryKey(string keyValue1, string keyValue2)
        {
            // Same shape as the array overload for exactly two parts, so keys built either way
            // match.
            return keyValue1 + PRIMARY_KEY_SEPARATOR + keyValue2 + PRIMARY_KEY_SEPARATOR;
        }

        internal static string GetStringDate(DateTime date)
        {
            // The pattern comes from the private culture and the provider is invariant; both use
            // '/' and ':', so the output parses back through IsDateSpecialValues.
            return date.ToString(XInfoCulture.DateTimeFormat.FullDateTimePattern, DateTimeFormatInfo.InvariantInfo);
        }
        internal static string GetShortStringDate(DateTime date)
        {
            return date.ToString(XInfoCulture.DateTimeFormat.ShortDatePattern, DateTimeFormatInfo.InvariantInfo);
        }
        internal static string GetShortStringTime(DateTime date)
        {
            return date.ToString(XInfoCulture.DateTimeFormat.ShortTimePattern, DateTimeFormatInfo.InvariantInfo);
        }

        internal static string GetStringNumber(double number)
        {
            // Up to eight decimals with trailing zeros dropped and '.' as separator: 1.5 gives
            // "1.5", 2.0 gives "2", 0.123456789 gives "0.12345679".
            return number.ToString("0.########", CultureInfo.InvariantCulture);
        }

        internal static string EncryptPassword(string password)
        {
           // Returns the SHA-1 digest of the password as hex text from the ASP.NET helper; the
           // same input always gives the same output, so stored values are compared by digest.
           return FormsAuthentication.HashPasswordForStoringInConfigFile(password, "SHA1");
        }
	}
}
