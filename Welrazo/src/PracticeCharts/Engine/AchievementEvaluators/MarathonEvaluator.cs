/*
 * Evaluates the RMAR streak, which needs six consecutive days, each with a practice sum above
 * 14400. A qualifying day within one day of the last update adds progress, and the sixth such day
 * grants the achievement. A qualifying day after a longer gap restarts it.
 */
using Welrazo.Enums;
using Welrazo.Helpers;
using Welrazo.LocalServices;
using Welrazo.PracticeCharts.Models;

namespace Welrazo.PracticeCharts.Engine.AchievementEvaluators
{
    public class MarathonEvaluator : IAchievementEvaluator
    {
        /// <summary>
        /// This is the required streak length. It is compared as 6 - 1 = 5 against the progress
        /// stored before today.
        /// </summary>
        private const int AchievementTargetProgressValue = 6;

        private IAchievementRequirementService _achievementRequirementService;
        private IDateTimePeriodService _dateTimePeriodService;

        public string AchievementKey => "RMAR";

        public int EvaluationOrder => 55;

        public MarathonEvaluator(IAchievementRequirementService achievementRequirementService, IDateTimePeriodService dateTimePeriodService)
        {
            _achievementRequirementService = achievementRequirementService;
            _dateTimePeriodService = dateTimePeriodService;
        }

        public AchievementEvaluationResult EvaluateProgressOrGrant(AchievementEntry achievement, int todayPracticeChartsSum)
        {
            var todayDateTimePeriodString = DateTimeExtensions.AsPeriodString(System.DateTime.Now, DateTimePeriodResolution.Day);

            // A null entry is read as last updated today with progress 0, which gives a 0-day gap.
            var achievementLastUpdatePeriodDateTimePeriodString = achievement?.LastUpdatePeriodDate ?? todayDateTimePeriodString;
            var achievementProgressValue = achievement?.AchievingProgressValue ?? 0;

            var oneDayDifferenceBetweenLastUpdateAndTodaysDateResult = _dateTimePeriodService.Subtract(todayDateTimePeriodString, achievementLastUpdatePeriodDateTimePeriodString);

            if ((oneDayDifferenceBetweenLastUpdateAndTodaysDateResult.Days == 0) || (oneDayDifferenceBetweenLastUpdateAndTodaysDateResult.Days == 1))
            {
                if (todayPracticeChartsSum > _achievementRequirementService.GetAchievementGrantOrProgressSecondRequirement(AchievementKey))
                {
                    if (achievementProgressValue >= (AchievementTargetProgressValue - 1))
                    {
                        return AchievementEvaluationResult.Granted;
                    }
                    else
                    {
                        return AchievementEvaluationResult.Progressed;
                    }
                }
            }
            else
            {
                // Outside the streak window, a qualifying day restarts progress at 1. Falling
                // short leaves the entry, and so the broken streak, unchanged.
                if (todayPracticeChartsSum > _achievementRequirementService.GetAchievementGrantOrProgressSecondRequirement(AchievementKey))
                {
                    return AchievementEvaluationResult.ProgressRestarted;
                }
            }

            // This is also reached when the sum is at or below 14400 inside the window, and that
            // result makes the caller stop evaluating later keys.
            return AchievementEvaluationResult.NotGrantedNotProgressed;
        }
    }
}
