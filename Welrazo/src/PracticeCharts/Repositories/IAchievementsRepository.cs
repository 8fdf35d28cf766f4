using Welrazo.PracticeCharts.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welrazo.PracticeCharts.Repositories
{
    // This table is NOT expected to be synchronized with the Welrazo Cloud at any time
    public interface IAchievementsRepository
    {
        /// <summary>
        /// Returns all stored achievement entries.
        /// </summary>
        Task<List<AchievementEntry>> SelectAchievementEntries();

        /// <summary>
        /// Returns the entry stored under the given achievement key.
        /// </summary>
        Task<AchievementEntry> SelectAchievementEntry(string achievementKey);

        Task InsertAchievementEntry(AchievementEntry achievementEntry);

        Task UpdateAchievementEntry(AchievementEntry achievementEntry);

        /// <summary>
        /// Deletes every achievement entry.
        /// </summary>
        Task RemoveAllEntries();
    }
}
