/*
 * Grants the single-day MDNS achievement whenever today's practice sum is strictly greater than
 * its threshold. It keeps no progress, so the stored entry argument is not read.
 */
using Welrazo.Enums;
using Welrazo.PracticeCharts.Models;

namespace Welrazo.PracticeCharts.Engine.AchievementEvaluators
{
    public class MadnessEvaluator : IAchievementEvaluator
    {
        private IAchievementRequirementService _achievementRequirementService;

        public string AchievementKey => "MDNS";

        public int EvaluationOrder => 60;

        public MadnessEvaluator(IAchievementRequirementService achievementRequirementService)
        {
            _achievementRequirementService = achievementRequirementService;
        }

        public AchievementEvaluationResult EvaluateProgressOrGrant(AchievementEntry achievement, int todayPracticeChartsSum)
        {
            // The threshold is 21600, the highest of all keys; a sum equal to it still falls
            // short.
            if (todayPracticeChartsSum > _achievementRequirementService.GetAchievementGrantOrProgressSecondRequirement(AchievementKey))
            {
                return AchievementEvaluationResult.Granted;
            }

            return AchievementEvaluationResult.NotGrantedNotProgressed;
        }
    }
}
