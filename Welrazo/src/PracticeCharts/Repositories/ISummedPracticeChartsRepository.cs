/*
 * Reads summed practice chart entries asynchronously, either across a lower-to-upper period range
 * or as the details for a single period.
 */
using Welrazo.PracticeCharts.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Welrazo.PracticeCharts.Repositories
{
    public interface ISummedPracticeChartsRepository
    {
        Task<List<SummedPracticeChartsEntry>> SelectSummedPracticeChartsEntries(string lowerPeriodBound, string upperPeriodBound);

        Task<List<SummedPracticeChartsEntry>> SelectSummedPracticeChartsEntriesDetailsForPeriod(string period);
    }
}
