/*
 * Maps each achievement key to its localized name, its description and its badge image, so an
 * achievement can be shown from its key alone. The nine keys here match those used by the
 * requirement service, the rewarder and the evaluators. The name and description lookups reject
 * unknown keys, while the image lookup falls back to a generic icon.
 */
using System;
using Welrazo.Strings;
using Xamarin.Forms;

namespace Welrazo.PracticeCharts.Engine
{
    public class AchievementDataProvider : IAchievementDataProvider
    {
        /// <summary>
        /// Returns the localized display name from AppResources. An unknown or null key matches no
        /// case and throws ArgumentException, so any key added elsewhere needs a case here as well.
        /// </summary>
        public string GetAchievementName(string achievementKey)
        {
            return achievementKey switch
            {
                "PREP" => AppResources.AchievementPreparationName,
                "WRMP" => AppResources.AchievementWarmupName,
                "TRNG" => AppResources.AchievementTrainingName,
                "GDTR" => AppResources.AchievementGoodTrainingName,
                "PROD" => AppResources.AchievementProfessionalsDayName,
                "MDNS" => AppResources.AchievementMadnessName,
                "RWRM" => AppResources.AchievementEverydaysWarmupName,
                "RSYS" => AppResources.AchievementSystematicTrainingName,
                "RMAR" => AppResources.AchievementMarathonName,
                _ => throw new ArgumentException("Achievement with key " + achievementKey + " does not exist.")
            };
        }

        /// <summary>
        /// Works like GetAchievementName but uses the description resources; it accepts the same
        /// nine keys and throws for anything else.
        /// </summary>
        public string GetAchievementDescription(string achievementKey)
        {
            return achievementKey switch
            {
                "PREP" => AppResources.AchievementPreparationDesc,
                "WRMP" => AppResources.AchievementWarmupDesc,
                "TRNG" => AppResources.AchievementTrainingDesc,
                "GDTR" => AppResources.AchievementGoodTrainingDesc,
                "PROD" => AppResources.AchievementProfessionalsDayDesc,
                "MDNS" => AppResources.AchievementMadnessDesc,
                "RWRM" => AppResources.AchievementEverydaysWarmupDesc,
                "RSYS" => AppResources.AchievementSystematicTrainingDesc,
                "RMAR" => AppResources.AchievementMarathonDesc,
                _ => throw new ArgumentException("Achievement with key " + achievementKey + " does not exist.")
            };
        }

        /// <summary>
        /// Picks the badge file for the key. Unlike the text lookups, an unknown key does not
        /// throw; it yields the generic achievements icon. ImageSource.FromFile creates a
        /// FileImageSource, and the cast exposes it as the declared return type.
        /// </summary>
        public FileImageSource GetAchievementImage(string achievementKey)
        {
            return achievementKey switch
            {
                "PREP" => (FileImageSource)ImageSource.FromFile("achievements_badge_bronze.png"),
                "WRMP" => (FileImageSource)ImageSource.FromFile("achievements_badge_silver.png"),
                "RWRM" => (FileImageSource)ImageSource.FromFile("achievements_cup_bronze.png"),
                "TRNG" => (FileImageSource)ImageSource.FromFile("achievements_badge_gold.png"),
                "RSYS" => (FileImageSource)ImageSource.FromFile("achievements_cup_silver.png"),
                "GDTR" => (FileImageSource)ImageSource.FromFile("achievements_medal_bronze.png"),
                "PROD" => (FileImageSource)ImageSource.FromFile("achievements_medal_silver.png"),
                "RMAR" => (FileImageSource)ImageSource.FromFile("achievements_cup_gold.png"),
                "MDNS" => (FileImageSource)ImageSource.FromFile("achievements_medal_gold.png"),
                _ => (FileImageSource)ImageSource.FromFile("ic_hamburger_achievements.png")
            };
        }
    }
}
