/*
 * One achievement's saved state. Its period dates travel as strings rather than DateTime, so their
 * format is whatever the writer uses.
 */
namespace ApiClient.DTO.WelrazoCloudBackups
{
	public class AchievementEntryDTO : DTOBase
	{
		public string Key { get; set; }

		public string LastUpdatePeriodDate { get; set; }

		public string LastAchievedPeriodDate { get; set; }

		public int AchievingProgressValue { get; set; }

		public int CurrentLevel { get; set; }

		public int PendingClaimCount { get; set; }

		public int ClientVersion { get; set; }
	}
}
