/*
 * The key digits match the hours in the constant names, zero-padded to three places: 10h is AD010
 * and 100h is AD100.
 */
namespace Welrazo.PracticeCharts.Engine
{
    public static class AchievementRewardKeys
    {
        public const string AdFreeTime10h = "AD010";
        public const string AdFreeTime30h = "AD030";
        public const string AdFreeTime100h = "AD100";
    }
}
