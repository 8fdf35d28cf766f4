/*
 * Decides the outcome of the RWRM streak achievement from today's practice sum and the stored
 * entry. A qualifying day extends the streak and the sixth consecutive one grants it. A qualifying
 * day after a gap restarts the streak. The caller turns the result into an insert or update of the
 * entry.
 */
using Welrazo.Enums;
using Welrazo.Helpers;
using Welrazo.LocalServices;
using Welrazo.PracticeCharts.Models;

namespace Welrazo.PracticeCharts.Engine.AchievementEvaluators
{
    public class EverydaysWarmupEvaluator : IAchievementEvaluator
    {
        /// <summary>
        /// This is the streak length in days. The check below uses one less, because the stored
        /// value counts only the earlier days.
        /// </summary>
        private const int AchievementTargetProgressValue = 6;

        private IAchievementRequirementService _achievementRequirementService;
        private IDateTimePeriodService _dateTimePeriodService;

        public string AchievementKey => "RWRM";

        public int EvaluationOrder => 25;

        public EverydaysWarmupEvaluator(IAchievementRequirementService achievementRequirementService, IDateTimePeriodService dateTimePeriodService)
        {
            _achievementRequirementService = achievementRequirementService;
            _dateTimePeriodService = dateTimePeriodService;
        }

        public AchievementEvaluationResult EvaluateProgressOrGrant(AchievementEntry achievement, int todayPracticeChartsSum)
        {
            var todayDateTimePeriodString = DateTimeExtensions.AsPeriodString(System.DateTime.Now, DateTimePeriodResolution.Day);

            // Without a stored entry, the last update defaults to today and progress defaults to
            // 0. The gap is then 0 days, so a qualifying first day returns Progressed.
            var achievementLastUpdatePeriodDateTimePeriodString = achievement?.LastUpdatePeriodDate ?? todayDateTimePeriodString;
            var achievementProgressValue = achievement?.AchievingProgressValue ?? 0;

            var oneDayDifferenceBetweenLastUpdateAndTodaysDateResult = _dateTimePeriodService.Subtract(todayDateTimePeriodString, achievementLastUpdatePeriodDateTimePeriodString);

            if ((oneDayDifferenceBetweenLastUpdateAndTodaysDateResult.Days == 0) || (oneDayDifferenceBetweenLastUpdateAndTodaysDateResult.Days == 1))
            {
                if (todayPracticeChartsSum > _achievementRequirementService.GetAchievementGrantOrProgressSecondRequirement(AchievementKey))
                {
                    // Example: with progress 5 and a qualifying day today, 5 >= 5 returns Granted
                    // on the sixth day; with progress 4 it returns Progressed.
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
                // After a longer gap, a qualifying day starts a new streak. A day that does not
                // qualify leaves the old entry as it is.
                if (todayPracticeChartsSum > _achievementRequirementService.GetAchievementGrantOrProgressSecondRequirement(AchievementKey))
                {
                    return AchievementEvaluationResult.ProgressRestarted;
                }
            }

            return AchievementEvaluationResult.NotGrantedNotProgressed;
        }
    }
}
