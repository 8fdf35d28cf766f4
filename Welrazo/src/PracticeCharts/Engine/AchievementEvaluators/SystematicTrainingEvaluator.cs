/*
 * Streak evaluator for key RSYS, with evaluation order 35. A day qualifies when today's sum is
 * strictly above the service's requirement. A qualifying day progresses the streak if the last
 * update was today or one day earlier, and it grants once stored progress has reached 5. If the
 * last update lies any other number of days away, a qualifying day restarts progress. A
 * non-qualifying day always returns NotGrantedNotProgressed.
 */
using System;
using Welrazo.Enums;
using Welrazo.Helpers;
using Welrazo.LocalServices;
using Welrazo.PracticeCharts.Models;

namespace Welrazo.PracticeCharts.Engine.AchievementEvaluators
{
  public class SystematicTrainingEvaluator : PracticeCharts.Engine.IAchievementEvaluator
  {
    private const int AchievementTargetProgressValue = 6;
    private IAchievementRequirementService _achievementRequirementService;
    private IDateTimePeriodService _dateTimePeriodService;

    public SystematicTrainingEvaluator(IAchievementRequirementService achievementRequirementService, IDateTimePeriodService dateTimePeriodService)
    {
      _achievementRequirementService = achievementRequirementService;
      _dateTimePeriodService = dateTimePeriodService;
    }

    public string AchievementKey { get { return "RSYS"; } }

    public int EvaluationOrder { get { return 35; } }
    
    public AchievementEvaluationResult EvaluateProgressOrGrant(AchievementEntry achievement, int todayPracticeChartsSum)
    {
      var newPeriodDate = DateTime.Now.AsPeriodString(DateTimePeriodResolution.Day);
      // A null entry counts as updated today with progress 0, so a first qualifying day returns
      // Progressed.
      var lastUpdatePeriodDate = achievement?.LastUpdatePeriodDate ?? newPeriodDate;
      var achievingProgressValue = achievement?.AchievingProgressValue ?? 0;

      int calendarDaysDifferenceFromPreviousUpadte = _dateTimePeriodService
        .Subtract(newPeriodDate, lastUpdatePeriodDate).Days;
      if (calendarDaysDifferenceFromPreviousUpadte == 0 || calendarDaysDifferenceFromPreviousUpadte == 1)
      {
        if (todayPracticeChartsSum > _achievementRequirementService
          .GetAchievementGrantOrProgressSecondRequirement(AchievementKey))
        {
          // Target 6 minus one: stored progress 5 plus today's qualifying day makes 6 and grants,
          // while stored progress 4 returns Progressed.
          if (achievingProgressValue >= AchievementTargetProgressValue - 1)
            return AchievementEvaluationResult.Granted;
          else
            return AchievementEvaluationResult.Progressed;
        }
      }
      else
      {
        if (todayPracticeChartsSum > _achievementRequirementService.GetAchievementGrantOrProgressSecondRequirement(AchievementKey))
        {
          return AchievementEvaluationResult.ProgressRestarted;
        }
      }

      return AchievementEvaluationResult.NotGrantedNotProgressed;
    }
  }
}
