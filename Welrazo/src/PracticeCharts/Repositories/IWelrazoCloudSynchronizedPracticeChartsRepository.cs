/*
 * Async store of practice chart entries keyed by a string entry key. Entries can be read for a
 * period range, as one period's details, or singly by key. Entries are written only by adding, and
 * removed either one by key or all at once.
 */
using Welrazo.Enums;
using Welrazo.PracticeCharts.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welrazo.PracticeCharts.Repositories
{
    // This table is expected to be synchronized with the Welrazo Cloud
    public interface IWelrazoCloudSynchronizedPracticeChartsRepository
    {
        Task<List<WelrazoCloudSynchronizedPracticeChartsEntry>> SelectWelrazoCloudPracticeChartsEntries(string lowerPeriodBound, string upperPeriodBound);

        Task<List<WelrazoCloudSynchronizedPracticeChartsEntry>> SelectWelrazoCloudPracticeChartsEntriesDetailsForPeriod(string period);

        Task<WelrazoCloudSynchronizedPracticeChartsEntry> SelectWelrazoCloudPracticeChartsEntry(string entryKey);

        Task AddWelrazoCloudPracticeChartsEntry(WelrazoCloudSynchronizedPracticeChartsEntry entry);

        /// <summary>
        /// Removes only the entry with the given key, while RemoveAllEntries clears the whole
        /// store.
        /// </summary>
        Task RemoveEntry(string entryKey);

        Task RemoveAllEntries();
    }
}
