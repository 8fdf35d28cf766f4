/*
 * Runs achievement evaluation asynchronously, taking no inputs and returning no result.
 */
using System.Threading.Tasks;

namespace Welrazo.PracticeCharts.Engine
{
    public interface IAchievementsEvaluator
    {
        Task EvaluateAchievements();
    }
}
