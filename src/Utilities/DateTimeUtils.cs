/*
 * Parses a date string with the invariant culture, and returns null for null or empty input
 * instead of throwing.
 */
using System;
using System.Globalization;

namespace LormeRia.Utilities
{
    public class DateTimeUtils
    {
        public static DateTime? Parse(string s)
        {
            if (string.IsNullOrEmpty(s))
            {
                return null;
            }
            return DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
        }
    }
}
