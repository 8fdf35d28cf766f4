/*
 * Copies a cloud achievement DTO field by field into an AchievementEntry; the DTO's ClientVersion
 * goes into Version.
 */
using ApiClient.DTO.WelrazoCloudBackups;
using Welrazo.Mappers;
using Welrazo.PracticeCharts.Models;
using System;

namespace Welrazo.WelrazoCloud.Mappers.MappingExecutors
{
    public class AchievementEntryDTOToAchievementEntryMappingExecutor : IMappingExecutor<AchievementEntryDTO, AchievementEntry>
    {
        public AchievementEntry Map(AchievementEntryDTO source)
        {
            // A null DTO throws ArgumentException with the message "source" instead of returning
            // null.
            if (source == null)
            {
                throw new ArgumentException("source");
            }

            return new AchievementEntry()
            {
                Key = source.Key,
                LastUpdatePeriodDate = source.LastUpdatePeriodDate,
                LastAchievedPeriodDate = source.LastAchievedPeriodDate,
                AchievingProgressValue = source.AchievingProgressValue,
                CurrentLevel = source.CurrentLevel,
                PendingClaimCount = source.PendingClaimCount,
                Version = source.ClientVersion
            };
        }
    }
}
