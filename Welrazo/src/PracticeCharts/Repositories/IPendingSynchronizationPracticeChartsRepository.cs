using Welrazo.PracticeCharts.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welrazo.PracticeCharts.Repositories
{
    // This table is expected to be synchronized with the Welrazo Cloud
    // It holds pending data that will be shortly sent to the Welrazo Cloud during synchronization
    // Once that data is synchronized, it will be removed from this table
    public interface IPendingSynchronizationPracticeChartsRepository
    {
        /// <summary>
        /// Gives how many entries still wait to be sent to the cloud.
        /// </summary>
        int GetPendingSynchronizationPracticeChartsEntriesCount();

        /// <summary>
        /// Gets at most maxRecordsCount entries, so a sync can send them in batches.
        /// </summary>
        Task<List<PendingSynchronizationPracticeChartsEntry>> SelectPendingSynchronizationPracticeChartsEntries(int maxRecordsCount);
        Task<List<PendingSynchronizationPracticeChartsEntry>> SelectPendingSynchronizationPracticeChartsEntries(string lowerPeriodBound, string upperPeriodBound);

        Task<List<PendingSynchronizationPracticeChartsEntry>> SelectPendingSynchronizationPracticeChartsEntriesDetailsForPeriod(string period);

        Task<PendingSynchronizationPracticeChartsEntry> SelectPendingSynchronizationPracticeChartsEntry(string entryKey);

        /// <summary>
        /// Adds the seconds to the entry for this key and tempo, creating it when it does not
        /// exist.
        /// </summary>
        Task AddOrUpdateMetronomeTime(string entryKey, int tempo, int seconds);

        /// <summary>
        /// Adds audio track seconds to the entry for this key, creating it when it does not exist.
        /// </summary>
        Task AddOrUpdateAudioTrackTime(string entryKey, int seconds);

        Task RemoveEntry(string entryKey);

        Task RemoveAllEntries();
    }
}
