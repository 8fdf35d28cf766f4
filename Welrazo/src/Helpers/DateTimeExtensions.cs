/*
 * Converts dates to and from compact digit-only period keys such as yyyyMM or yyyyMMddHH.
 * AsPeriodString formats with the invariant culture at one of five resolutions. FromPeriodString
 * picks the resolution from the string length alone (4, 6, 8 or 10) and builds the earliest
 * DateTime of that period. A 12-character minute string from AsPeriodString is not one of the
 * parsed lengths and ends in the exception at the bottom.
 */
namespace Welrazo.Helpers
{
    using System;
    using System.Globalization;
    using Welrazo.Enums;

    public static class DateTimeExtensions
    {
        public static string AsPeriodString(
            this DateTime source,
            DateTimePeriodResolution resolution)
        {
            switch (resolution)
            {
                case DateTimePeriodResolution.Year:
                    // Digit-only patterns with no separators, so the keys sort in time order as
                    // plain strings, e.g. 14:30 on a day in March 2024 at Hour resolution gives
                    // "2024031514".
                    return source.ToString("yyyy", CultureInfo.InvariantCulture);

                case DateTimePeriodResolution.Month:
                    return source.ToString("yyyyMM", CultureInfo.InvariantCulture);

                case DateTimePeriodResolution.Day:
                    return source.ToString("yyyyMMdd", CultureInfo.InvariantCulture);

                case DateTimePeriodResolution.Hour:
                    return source.ToString("yyyyMMddHH", CultureInfo.InvariantCulture);

                case DateTimePeriodResolution.Minute:
                    return source.ToString("yyyyMMddHHmm", CultureInfo.InvariantCulture);

                default:
                    // Reached for any enum value without a case above, including values cast from
                    // integers.
                    throw new ArgumentException("Incorrect DateTimePeriodResolution.");
            }
        }

        /// <summary>
        /// Parse period as yyyyMMddHH, yyyyMMdd, yyyyMM, yyyy.
        /// </summary>
        /// <param name="period">Period to be parsed.</param>
        /// <returns>DateTime representing given period.</returns>
        public static DateTime FromPeriodString(this string period)
        {
            if (
                period.Length == 4 &&
                int.TryParse(period, out int year))
            {
                // Fields missing from a shorter period default to their start, so "2024" becomes 1
                // January 2024 at midnight.
                return new DateTime(year, 1, 1);
            }
            else if (
                period.Length == 6 &&
                int.TryParse(period.Substring(0, 4), out int yearFromSix) &&
                int.TryParse(period.Substring(4, 2), out int monthFromSix))
            {
                // A month outside 1 to 12, e.g. "202413", passes TryParse but makes the DateTime
                // constructor throw ArgumentOutOfRangeException rather than the ArgumentException
                // below.
                return new DateTime(yearFromSix, monthFromSix, 1);
            }
            else if (
                period.Length == 8 &&
                int.TryParse(period.Substring(0, 4), out int yearFromEight) &&
                int.TryParse(period.Substring(4, 2), out int monthFromEight) &&
                int.TryParse(period.Substring(6, 2), out int dayFromEight))
            {
                return new DateTime(yearFromEight, monthFromEight, dayFromEight);
            }
            else if (
                period.Length == 10 &&
                int.TryParse(period.Substring(0, 4), out int yearFromTen) &&
                int.TryParse(period.Substring(4, 2), out int monthFromTen) &&
                int.TryParse(period.Substring(6, 2), out int dayFromTen))
            {
                // The TryParse result is not checked, so a non-numeric hour part leaves
                // hourFromTen at 0 and the period is read as midnight of that day.
                int.TryParse(period.Substring(8, 2), out int hourFromTen);
                return new DateTime(yearFromTen, monthFromTen, dayFromTen, hourFromTen, 0, 0);
            }

            // Any other length, or a date part that is not numeric, ends here.
            throw new ArgumentException("FromPeriodString had wrong, missing or improper parameters: " + period + ".");
        }
    }
}
