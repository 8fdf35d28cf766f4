/*
 * Achievement evaluator for key TRNG, with evaluation order 30. It grants when today's practice
 * sum is strictly above the service's requirement for this key, and otherwise reports no progress.
 * The passed entry is not used.
 */
using Welrazo.Enums;
using Welrazo.PracticeCharts.Models;

namespace Welrazo.PracticeCharts.Engine.AchievementEvaluators
{
  public class TrainingEvaluator : IAchievementEvaluator
  {
    private IAchievementRequirementService _achievementRequirementService;

    public string AchievementKey { get { return "TRNG"; } }

    public int EvaluationOrder { get { return 30; } }

    public TrainingEvaluator(IAchievementRequirementService achievementRequirementService)
    {
      _achievementRequirementService = achievementRequirementService;
    }

    public AchievementEvaluationResult EvaluateProgressOrGrant(AchievementEntry achievement, int todayPracticeChartsSum)
    {
      // The comparison is strict: with a requirement of 60, a sum of 60 is not granted and 61 is.
      if (todayPracticeChartsSum > _achievementRequirementService.GetAchievementGrantOrProgressSecondRequirement(AchievementKey))
        return AchievementEvaluationResult.Granted;
      else
        return AchievementEvaluationResult.NotGrantedNotProgressed;
    }
  }
}
