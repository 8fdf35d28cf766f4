/*
 * Groups one cloud account's achievements, playlists and practice chart backup details; any part
 * may be null.
 */
namespace Welrazo.WelrazoCloud.Models
{
    public class AccountBackupInfo
    {
        public AchievementsBackupInfo? AchievementsBackupInfo { get; set; }
        public PlaylistsBackupInfo? PlaylistsBackupInfo { get; set; }
        public PracticeChartsBackupInfo? PracticeChartsBackupInfo { get; set; }
    }
}
