/*
 * Returns the list of IAchievementEvaluator instances to use.
 */
using System.Collections.Generic;

namespace Welrazo.PracticeCharts.Engine
{
    public interface IAchievementEvaluatorsProvider
    {
        List<IAchievementEvaluator> ProvideAchievementEvaluators();
    }
}
