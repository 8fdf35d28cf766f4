/*
 * Achievement evaluator for key PREP, with evaluation order 10. It grants when today's practice
 * sum is strictly above the requirement the service returns for this key; otherwise it reports no
 * progress. The stored achievement entry is ignored.
 */
using Welrazo.Enums;
using Welrazo.PracticeCharts.Models;

namespace Welrazo.PracticeCharts.Engine.AchievementEvaluators
{
  public class PreparationEvaluator : PracticeCharts.Engine.IAchievementEvaluator
  {
    private IAchievementRequirementService _achievementRequirementService;

    public string AchievementKey { get { return "PREP"; } }

    public int EvaluationOrder { get { return 10; } }

    public PreparationEvaluator(IAchievementRequirementService achievementRequirementService)
    {
      _achievementRequirementService = achievementRequirementService;
    }

    public AchievementEvaluationResult EvaluateProgressOrGrant(AchievementEntry achievement, int todayPracticeChartsSum)
    {
      // The comparison is strict: with a requirement of 30, a sum of 30 is not granted and 31 is.
      if (todayPracticeChartsSum > _achievementRequirementService.GetAchievementGrantOrProgressSecondRequirement(AchievementKey))
        return AchievementEvaluationResult.Granted;
      else
        return AchievementEvaluationResult.NotGrantedNotProgressed;
    }
  }
}
