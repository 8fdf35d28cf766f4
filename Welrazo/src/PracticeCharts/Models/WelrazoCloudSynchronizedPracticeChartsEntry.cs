/*
 * Marks a practice chart row already synchronized with the cloud.
 */
namespace Welrazo.PracticeCharts.Models
{
    public class WelrazoCloudSynchronizedPracticeChartsEntry : PracticeChartsEntry
    {
    }
}
