/*
 * Result of GetWelrazoAccountBackupsVersionInfo, grouping the summaries of the achievements,
 * playlists and practice-charts backups.
 */
namespace ApiClient.DTO.WelrazoCloudBackups
{
	public class AccountBackupInfoDTO : DTOBase
	{
		public AchievementsBackupInfoDTO AchievementsBackupInfo { get; set; }

		public PlaylistsBackupInfoDTO PlaylistsBackupInfo { get; set; }

		public PracticeChartsBackupInfoDTO PracticeChartsBackupInfo { get; set; }
	}
}
