/*
 * Works on periods encoded as strings: it gives the string length for a resolution, shifts a
 * period by a value, compares two periods, subtracts them into a TimeSpan, and fills gaps in a
 * period-keyed sequence.
 */
using System;
using System.Collections.Generic;
using Welrazo.Enums;

namespace Welrazo.LocalServices
{
    public interface IDateTimePeriodService
    {
        int DeterminePeriodStringProperLength(DateTimePeriodResolution dateTimePeriodResolution);
        string AddValueToPeriod(string period, int additionValue);
        bool IsLesser(string period1, string period2);
        bool IsGreater(string period1, string period2);
        TimeSpan Subtract(string period1, string period2);
        /// <summary>
        /// The lower bound is inclusive and the upper bound exclusive. periodSelector reads each
        /// item's period, and fillerValueFactory builds an item for a period string it is given.
        /// </summary>
        IEnumerable<TSource> FillDiscontinuousPeriodCollection<TSource>(IEnumerable<TSource> source, string lowerPeriodBoundInclusive, string upperPeriodBoundExclusive, Func<TSource, string> periodSelector, Func<string, TSource> fillerValueFactory);
    }
}
