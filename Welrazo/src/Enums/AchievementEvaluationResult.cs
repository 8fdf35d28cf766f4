/*
 * Lists the outcomes of evaluating an achievement: progressed, granted, unchanged or restarted.
 */
namespace Welrazo.Enums
{
    public enum AchievementEvaluationResult
    {
        Progressed, 
        Granted, 
        NotGrantedNotProgressed, 
        ProgressRestarted
    }
}
