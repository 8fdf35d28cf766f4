/*
 * Copies an AchievementEntry field by field into its cloud DTO; Version goes out as ClientVersion,
 * which is the reverse of the DTO-to-entry executor.
 */
using ApiClient.DTO.WelrazoCloudBackups;
using Welrazo.Mappers;
using Welrazo.PracticeCharts.Models;
using System;

namespace Welrazo.WelrazoCloud.Mappers.MappingExecutors
{
    public class AchievementEntryToAchievementEntryDTOMappingExecutor : IMappingExecutor<AchievementEntry, AchievementEntryDTO>
    {
        public AchievementEntryDTO Map(AchievementEntry source)
        {
            // A null entry throws ArgumentException with the message "source".
            if (source == null)
            {
                throw new ArgumentException("source");
            }

            return new AchievementEntryDTO()
            {
                Key = source.Key,
                LastUpdatePeriodDate = source.LastUpdatePeriodDate,
                LastAchievedPeriodDate = source.LastAchievedPeriodDate,
                AchievingProgressValue = source.AchievingProgressValue,
                CurrentLevel = source.CurrentLevel,
                PendingClaimCount = source.PendingClaimCount,
                ClientVersion = source.Version
            };
        }
    }
}
