/*
 * Holds the stored progress state of one achievement, identified by a short code, and turns that
 * code into a short duration label for display.
 */
using System;

namespace Welrazo.PracticeCharts.Models
{
    public class AchievementEntry
    {
        public string Key { get; set; }
        public string LastUpdatePeriodDate { get; set; }
        public string LastAchievedPeriodDate { get; set; }
        public int AchievingProgressValue { get; set; }
        public int CurrentLevel { get; set; }
        public int PendingClaimCount { get; set; }
        public int Version { get; set; }


        /// <summary>
        /// Matches Key by exact, case-sensitive string comparison against nine four-letter codes;
        /// for example "RSYS" gives "6 x 1h".
        /// </summary>
        public string ToFriendlyShortDescription()
        {
            switch (Key)
            {
                case "PREP":
                    return "15min";

                case "WRMP":
                    return "30min";

                case "TRNG":
                    return "1h";

                case "GDTR":
                    return "2h";

                case "PROD":
                    return "4h";

                case "MDNS":
                    return "6h";

                case "RWRM":
                    return "6 x 30min";

                case "RSYS":
                    return "6 x 1h";

                case "RMAR":
                    return "6 x 4h";
            }

            // Any other key, including null, falls through to "Unknown" instead of throwing.
            return "Unknown";
        }
    }
}
