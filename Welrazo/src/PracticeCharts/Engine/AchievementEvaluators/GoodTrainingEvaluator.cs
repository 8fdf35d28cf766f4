/*
 * Grants the single-day GDTR achievement whenever today's practice sum is strictly greater than
 * its threshold. It keeps no progress state, so the stored entry argument is not used.
 */
using Welrazo.Enums;
using Welrazo.PracticeCharts.Models;

namespace Welrazo.PracticeCharts.Engine.AchievementEvaluators
{
    public class GoodTrainingEvaluator : IAchievementEvaluator
    {
        private IAchievementRequirementService _achievementRequirementService;

        public string AchievementKey => "GDTR";

        public int EvaluationOrder => 40;

        public GoodTrainingEvaluator(IAchievementRequirementService achievementRequirementService)
        {
            _achievementRequirementService = achievementRequirementService;
        }

        public AchievementEvaluationResult EvaluateProgressOrGrant(AchievementEntry achievement, int todayPracticeChartsSum)
        {
            // For this key the threshold is 7200, and a sum exactly equal to it does not qualify.
            if (todayPracticeChartsSum > _achievementRequirementService.GetAchievementGrantOrProgressSecondRequirement(AchievementKey))
            {
                return AchievementEvaluationResult.Granted;
            }

            return AchievementEvaluationResult.NotGrantedNotProgressed;
        }
    }
}
