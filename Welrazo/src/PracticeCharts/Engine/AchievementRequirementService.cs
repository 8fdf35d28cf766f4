/*
 * Supplies the practice-sum threshold for each key and computes an achievement's progress
 * fraction. Three keys, RWRM, RSYS and RMAR, are six-day streaks whose progress is counted in days
 * rather than in today's sum.
 */
using System;
using Welrazo.Enums;
using Welrazo.Helpers;
using Welrazo.PracticeCharts.Models;
using Welrazo.PracticeCharts.Repositories;

namespace Welrazo.PracticeCharts.Engine
{
    public class AchievementRequirementService : IAchievementRequirementService
    {
        /// <summary>
        /// A sum must be strictly greater than these values to count. Unknown keys throw
        /// ArgumentException.
        /// </summary>
        public int GetAchievementGrantOrProgressSecondRequirement(string achievementKey)
        {
            return achievementKey switch
            {
                "PREP" => 900,
                "WRMP" => 1800,
                "TRNG" => 3600,
                "GDTR" => 7200,
                "PROD" => 14400,
                "MDNS" => 21600,
                "RWRM" => 1800,
                "RSYS" => 3600,
                "RMAR" => 14400,
                _ => throw new ArgumentException("Achievement key does not exist: " + achievementKey + ".")
            };
        }

        /// <summary>
        /// For a streak key with an entry, the result is stored days over 6 while the streak is
        /// alive (last updated today or yesterday), for example 3 gives 0.5; otherwise it is 0. For
        /// other keys it is today's sum over the threshold, for example 450 of 900 gives 0.5, and
        /// the value is not capped at 1. A streak key without an entry returns 0.
        /// </summary>
        public double CalculateAchievementProgress(string achievementKey, AchievementEntry _achievementEntry, int _todayPracticeChartsSum)
        {
            if ((_achievementEntry != null) && IsSixDayAchievment(_achievementEntry.Key))
            {
                var todayPeriodString = DateTime.Now.AsPeriodString(DateTimePeriodResolution.Day);
                var yesterdayPeriodString = DateTime.Now.AddDays(-1).AsPeriodString(DateTimePeriodResolution.Day);

                var achievementIsPendingClaimOrIsProgressedToday = (todayPeriodString == _achievementEntry.LastUpdatePeriodDate) || (yesterdayPeriodString == _achievementEntry.LastUpdatePeriodDate);
                if (achievementIsPendingClaimOrIsProgressedToday)
                {
                    return (double)_achievementEntry.AchievingProgressValue / 6;
                }
                else
                {
                    return 0;
                }
            }

            if (IsSixDayAchievment(achievementKey) == false)
            {
                return (double)_todayPracticeChartsSum / GetAchievementGrantOrProgressSecondRequirement(achievementKey);
            }

            return 0;
        }

        private bool IsSixDayAchievment(string achievementKey)
        {
            return (achievementKey == "RWRM") || (achievementKey == "RSYS") || (achievementKey == "RMAR");
        }
    }
}
