/*
 * Achievement evaluator for key PROD, with evaluation order 50. It grants only when today's
 * practice sum strictly exceeds the service's requirement for this key, otherwise it reports no
 * progress. It ignores the passed entry and never returns Progressed.
 */
using Welrazo.Enums;
using Welrazo.PracticeCharts.Models;

namespace Welrazo.PracticeCharts.Engine.AchievementEvaluators
{
  public class ProfessionalsDayEvaluator : IAchievementEvaluator
  {
    private IAchievementRequirementService _achievementRequirementService;

    public string AchievementKey { get { return "PROD"; } }

    public int EvaluationOrder { get { return 50; } }

    public ProfessionalsDayEvaluator(IAchievementRequirementService achievementRequirementService)
    {
      _achievementRequirementService = achievementRequirementService;
    }

    public AchievementEvaluationResult EvaluateProgressOrGrant(AchievementEntry achievement, int todayPracticeChartsSum)
    {
      // The comparison is strict: with a requirement of 120, a sum of 120 is not granted and 121
      // is.
      if (todayPracticeChartsSum > _achievementRequirementService.GetAchievementGrantOrProgressSecondRequirement(AchievementKey))
        return AchievementEvaluationResult.Granted;
      else
        return AchievementEvaluationResult.NotGrantedNotProgressed;
    }
  }
}
