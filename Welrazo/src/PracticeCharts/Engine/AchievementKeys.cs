/*
 * String keys identifying achievements, every one exactly four characters long.
 */
namespace Welrazo.PracticeCharts.Engine
{
    /// <summary>
    /// These are const, so their values are compiled into each calling assembly, and changing a
    /// value requires rebuilding every assembly that uses it.
    /// </summary>
    public static class AchievementKeys
    {
        public const string Preparation = "PREP";
        public const string Warmup = "WRMP";
        public const string EverydaysWarmup = "RWRM";
        public const string Training = "TRNG";
        public const string SystematicTraining = "RSYS";
        public const string GoodTraining = "GDTR";
        public const string ProfessionalsDay = "PROD";
        public const string Marathon = "RMAR";
        public const string Madness = "MDNS";
    }
}
