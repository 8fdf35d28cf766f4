/*
 * Marks a practice chart row held locally awaiting synchronization.
 */
namespace Welrazo.PracticeCharts.Models
{
    public class PendingSynchronizationPracticeChartsEntry : PracticeChartsEntry
    {
    }
}
