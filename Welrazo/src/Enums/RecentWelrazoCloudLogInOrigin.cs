/*
 * Records which screen started a cloud login; None, value 0, means there is no origin.
 */
namespace Welrazo.Enums
{
    public enum RecentWelrazoCloudLogInOrigin
    {
        None, 
        Playlists, 
        PracticeCharts, 
        Achievements, 
        Rewards, 
        Loops,
        WelrazoCloudManager
    }
}
