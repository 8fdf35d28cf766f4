/*
 * Merges practice chart rows from a cloud-synchronized store and a local pending store into summed
 * rows. Each query reads the same period filter from both stores in turn, pairs rows by
 * EntryPeriodDate and builds a SummedPracticeChartsEntry from each pair.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Welrazo.Helpers;
using Welrazo.PracticeCharts.Models;
using System.Linq;

namespace Welrazo.PracticeCharts.Repositories
{
    public class SummedPracticeChartsRepository : ISummedPracticeChartsRepository
    {
        private IWelrazoCloudSynchronizedPracticeChartsRepository _cloudSynchronizedDataRepository;
        private IPendingSynchronizationPracticeChartsRepository _localDataRepository;

        /// <summary>
        /// Resolves both stores eagerly, so a resolution failure surfaces at construction rather
        /// than at the first query.
        /// </summary>
        public SummedPracticeChartsRepository()
        {
            _cloudSynchronizedDataRepository = DependencyResolver.LocalGetWelrazoCloudSynchronizedPracticeChartsRepository();
            _localDataRepository = DependencyResolver.LocalGetPendingSynchronizationPracticeChartsRepository();
        }

        public async Task<List<SummedPracticeChartsEntry>> SelectSummedPracticeChartsEntries(string lowerPeriodBound, string upperPeriodBound)
        {
            List<WelrazoCloudSynchronizedPracticeChartsEntry> cloudSynchronizedEntries = await _cloudSynchronizedDataRepository.SelectWelrazoCloudPracticeChartsEntries(lowerPeriodBound, upperPeriodBound).ConfigureAwait(false);

            // Runs only after the cloud query finishes; ConfigureAwait(false) lets each
            // continuation resume without the caller's synchronization context.
            List<PendingSynchronizationPracticeChartsEntry> pendingSynchronizationEntries = await _localDataRepository.SelectPendingSynchronizationPracticeChartsEntries(lowerPeriodBound, upperPeriodBound).ConfigureAwait(false);

            // Pairs rows sharing a period date string; FullOuterJoin decides how a date found in
            // only one source reaches the constructor.
            return cloudSynchronizedEntries.FullOuterJoin(pendingSynchronizationEntries, cloudEntry => cloudEntry.EntryPeriodDate, localEntry => localEntry.EntryPeriodDate,
                (cloudEntry, localEntry) => new SummedPracticeChartsEntry(cloudEntry, localEntry)).ToList();
        }

        /// <summary>
        /// Same merge as above, but both sources are filtered by a single period instead of lower
        /// and upper bounds.
        /// </summary>
        public async Task<List<SummedPracticeChartsEntry>> SelectSummedPracticeChartsEntriesDetailsForPeriod(string period)
        {
            List<WelrazoCloudSynchronizedPracticeChartsEntry> cloudSynchronizedEntries = await _cloudSynchronizedDataRepository.SelectWelrazoCloudPracticeChartsEntriesDetailsForPeriod(period).ConfigureAwait(false);

            List<PendingSynchronizationPracticeChartsEntry> pendingSynchronizationEntries = await _localDataRepository.SelectPendingSynchronizationPracticeChartsEntriesDetailsForPeriod(period).ConfigureAwait(false);

            return cloudSynchronizedEntries.FullOuterJoin(pendingSynchronizationEntries, cloudEntry => cloudEntry.EntryPeriodDate, localEntry => localEntry.EntryPeriodDate,
                (cloudEntry, localEntry) => new SummedPracticeChartsEntry(cloudEntry, localEntry)).ToList();
        }
    }
}
