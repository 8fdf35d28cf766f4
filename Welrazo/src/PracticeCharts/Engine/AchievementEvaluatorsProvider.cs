/*
 * Builds the list of achievement evaluators, all sharing one requirement service and one
 * date-period service resolved through DependencyResolver. Each call creates a new list with new
 * evaluator instances; AchievementsEvaluator requests it once and keeps it.
 */
using System.Collections.Generic;
using Welrazo.Helpers;
using Welrazo.LocalServices;
using Welrazo.PracticeCharts.Engine.AchievementEvaluators;

namespace Welrazo.PracticeCharts.Engine
{
    public class AchievementEvaluatorsProvider : IAchievementEvaluatorsProvider
    {
        public List<IAchievementEvaluator> ProvideAchievementEvaluators()
        {
            IDateTimePeriodService dateTimePeriodService = DependencyResolver.LocalGetDateTimePeriodService();
            IAchievementRequirementService achievementRequirementService = DependencyResolver.LocalGetAchievementRequirementService();

            // List order is evaluation order, and the loop stops at the first evaluator that
            // reports no outcome. Thresholds never decrease along this list (900, 1800, 1800,
            // 3600, 3600, 7200, 14400, 14400, 21600), so a sum that fails one entry also fails
            // every later one.
            List<IAchievementEvaluator> achievementEvaluators = new List<IAchievementEvaluator>
            {
                new PreparationEvaluator(achievementRequirementService),
                new WarmupEvaluator(achievementRequirementService),
                new EverydaysWarmupEvaluator(achievementRequirementService, dateTimePeriodService),
                new TrainingEvaluator(achievementRequirementService),
                new SystematicTrainingEvaluator(achievementRequirementService, dateTimePeriodService),
                new GoodTrainingEvaluator(achievementRequirementService),
                new ProfessionalsDayEvaluator(achievementRequirementService),
                new MarathonEvaluator(achievementRequirementService, dateTimePeriodService),
                new MadnessEvaluator(achievementRequirementService)
            };

            return achievementEvaluators;
        }
    }
}
