/*
 * For an achievement key, gives an int requirement in seconds and computes a double progress from
 * an AchievementEntry and today's practice charts sum.
 */
using Welrazo.PracticeCharts.Models;

namespace Welrazo.PracticeCharts.Engine
{
    public interface IAchievementRequirementService
    {
        int GetAchievementGrantOrProgressSecondRequirement(string achievementKey);

        double CalculateAchievementProgress(string achievementKey, AchievementEntry achievementEntry, int todayPracticeChartsSum);
    }
}
