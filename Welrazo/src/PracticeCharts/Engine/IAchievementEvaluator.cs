using Welrazo.Enums;
using Welrazo.PracticeCharts.Models;

namespace Welrazo.PracticeCharts.Engine
{
    /// <summary>
    /// Checks one condition for the achievement named by AchievementKey.
    /// </summary>
    public interface IAchievementEvaluator
    {
        string AchievementKey { get; }
        // Used when multiple evaluators grant the same achievement (e.g. Marathon has two conditions)
        int EvaluationOrder { get; }

        /// <summary>
        /// Takes the stored entry and today's practice sum in seconds, and returns progress or a
        /// grant.
        /// </summary>
        AchievementEvaluationResult EvaluateProgressOrGrant(AchievementEntry achievement, int todayPracticeChartsSum);
    }
}
