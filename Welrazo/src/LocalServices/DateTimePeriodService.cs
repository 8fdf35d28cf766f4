/*
 * Does arithmetic and comparisons on period strings whose length sets the resolution: 4 for year,
 * 6 for month, 8 for day, 10 for hour. It can also pad a sorted sequence so that every period in a
 * half-open range has one entry. AddValueToPeriod parses the digits itself and formats the result
 * back at the same length. The comparison methods and Subtract convert both strings through
 * DateTimeExtensions.FromPeriodString instead. FillDiscontinuousPeriodCollection steps period by
 * period with AddValueToPeriod and checks its position with IsLesser.
 */
using Welrazo.Enums;
using Welrazo.Helpers;
using Welrazo.Interfaces;
using Welrazo.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Welrazo.LocalServices
{
    public class DateTimePeriodService : IDateTimePeriodService
    {
        /// <summary>
        /// Gives the string length that period strings use for a resolution, matching the formats
        /// AddValueToPeriod recognises; any other enum value throws.
        /// </summary>
        public int DeterminePeriodStringProperLength(DateTimePeriodResolution dateTimePeriodResolution)
        {
            switch(dateTimePeriodResolution)
            {
                case DateTimePeriodResolution.Year:
                    return 4;
                case DateTimePeriodResolution.Month:
                    return 6;
                case DateTimePeriodResolution.Day:
                    return 8;
                case DateTimePeriodResolution.Hour:
                    return 10;
                default:
                    throw new ArgumentException($"Unsupported DateTimePeriodResolution: {dateTimePeriodResolution}");
            }
        }

        /// <summary>
        /// Shifts a period by additionValue units of its own resolution, picked from the string
        /// length, e.g. "202312" plus 1 month gives "202401". A zero addition, an empty string,
        /// another length or unparsable digits all reach the final throw. Out-of-range parts such
        /// as month 13 make the DateTime constructor throw.
        /// </summary>
        public string AddValueToPeriod(string period, int additionValue)
        {
            if (additionValue != 0 && !string.IsNullOrEmpty(period))
            {
                int year;
                if(period.Length == 4 && int.TryParse(period, out year))
                {
                    var date = new DateTime(year, 1, 1);
                    return date.AddYears(additionValue).ToString("yyyy");
                }
                else if (period.Length == 6)
                {
                    int year2, month;
                    if (int.TryParse(period.Substring(0, 4), out year2) && int.TryParse(period.Substring(4, 2), out month))
                    {
                        var date = new DateTime(year2, month, 1);
                        return date.AddMonths(additionValue).ToString("yyyyMM");
                    }
                }
                else if(period.Length == 8)
                {
                    int year2, month, day;
                    if (int.TryParse(period.Substring(0, 4), out year2) && int.TryParse(period.Substring(4, 2), out month) && int.TryParse(period.Substring(6, 2), out day))
                    {
                        var date = new DateTime(year2, month, day);
                        return date.AddDays(additionValue).ToString("yyyyMMdd");
                    }
                }
                else if (period.Length == 10)
                {
                    int year2, month, day, hour;
                    if (int.TryParse(period.Substring(0, 4), out year2) && int.TryParse(period.Substring(4, 2), out month) && int.TryParse(period.Substring(6, 2), out day))
                    {
                        // The hour part is read separately and not checked; TryParse leaves hour
                        // at 0 when it fails.
                        int.TryParse(period.Substring(8, 2), out hour);
                        var date = new DateTime(year2, month, day, hour, 0, 0);
                        return date.AddHours(additionValue).ToString("yyyyMMddHH");
                    }
                }
            }
            throw new ArgumentException($"{nameof(AddValueToPeriod)} had wrong, missing or improper parameters: {period}, {additionValue}");
        }

        /// <summary>
        /// Both periods must be non-empty and of equal length, so they share a resolution;
        /// otherwise this throws.
        /// </summary>
        public bool IsLesser(string period1, string period2)
        {
            if (!string.IsNullOrEmpty(period1) && !string.IsNullOrEmpty(period2) && period1.Length == period2.Length)
            {
                var date1 = DateTimeExtensions.FromPeriodString(period1);
                var date2 = DateTimeExtensions.FromPeriodString(period2);
                return date1 < date2;
            }
            throw new ArgumentException($"{nameof(IsLesser)} had wrong, missing or improper parameters: {period1}, {period2}");
        }

        public bool IsGreater(string period1, string period2)
        {
            if (!string.IsNullOrEmpty(period1) && !string.IsNullOrEmpty(period2) && period1.Length == period2.Length)
            {
                var date1 = DateTimeExtensions.FromPeriodString(period1);
                var date2 = DateTimeExtensions.FromPeriodString(period2);
                return date1 > date2;
            }
            throw new ArgumentException($"{nameof(IsGreater)} had wrong, missing or improper parameters: {period1}, {period2}");
        }

        /// <summary>
        /// The result is positive when period1 is later, e.g. "2024010112" minus "2024010110" is
        /// two hours.
        /// </summary>
        public TimeSpan Subtract(string period1, string period2)
        {
            if (!string.IsNullOrEmpty(period1) && !string.IsNullOrEmpty(period2) && period1.Length == period2.Length)
            {
                var date1 = DateTimeExtensions.FromPeriodString(period1);
                var date2 = DateTimeExtensions.FromPeriodString(period2);
                return (date1 - date2);
            }
            throw new ArgumentException($"Subtract had wrong, missing or improper parameters: {period1}, {period2}");
        }

        /// <summary>
        /// Yields one element per period from the lower bound up to but not including the upper
        /// bound. It uses source items where their period matches and fillerValueFactory output for
        /// the gaps. Source must be sorted ascending, at the same resolution and inside the bounds.
        /// Because this is an iterator, even the null check runs only when enumeration starts.
        /// </summary>
        public IEnumerable<TSource> FillDiscontinuousPeriodCollection<TSource>(IEnumerable<TSource> source, string lowerPeriodBoundInclusive, string upperPeriodBoundExclusive, Func<TSource, string> periodSelector, Func<string, TSource> fillerValueFactory)
        {
            if(source == null)
            {
                throw new ArgumentException($"FillDiscontinuousPeriodCollection source was null.");
            }

            using (var iterator = source.GetEnumerator())
            {
                var hasItems = iterator.MoveNext();
                var first = hasItems ? periodSelector(iterator.Current) : null;
                // Enumerates source a second time to learn the final period, so the walk knows
                // when the items are used up.
                var last = hasItems ? source.Select(periodSelector).LastOrDefault() : null;
                var nextExpected = lowerPeriodBoundInclusive;

                // Stops only on an exact string match, so the upper bound must be reachable from
                // the lower bound in single steps.
                while(nextExpected != upperPeriodBoundExclusive) 
                {
                    // With source periods "202401" and "202403" and bounds "202312" to "202405",
                    // this yields filler, item, filler, item, filler. An empty source leaves first
                    // null and yields only fillers.
                    if (first == null || IsLesser(nextExpected, first))
                    {
                        yield return fillerValueFactory(nextExpected);
                        nextExpected = AddValueToPeriod(nextExpected, 1);
                    } 
                    else
                    {
                        yield return iterator.Current;
                        // The next expected period follows the item just returned, not the
                        // previous expectation.
                        nextExpected = AddValueToPeriod(first, 1);
                        if(first != last)
                        {
                            iterator.MoveNext();
                            first = periodSelector(iterator.Current);
                        }
                        else
                        {
                            // Once the last item is yielded, first is set to the upper bound so
                            // every remaining period compares lesser and gets a filler.
                            first = upperPeriodBoundExclusive;
                        }
                    }
                }
            }
        }
    }
}
