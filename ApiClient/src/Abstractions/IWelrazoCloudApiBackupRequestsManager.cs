/*
 * Covers the per-account cloud backup: playlists with their metronomes, practice-chart entries,
 * points and achievements, each read and written through its own call. Every call takes the token
 * as a string, and writes return only a string. Summary calls such as
 * GetWelrazoAccountBackupsVersionInfo and the entries count let a caller inspect what is stored
 * before downloading it.
 */
using ApiClient.DTO.WelrazoCloudBackups;
using Networking.HttpServices.Models;
using System.Threading.Tasks;

namespace ApiClient.Abstractions
{
	public interface IWelrazoCloudApiBackupRequestsManager
	{
		Task<HttpResponse<WelrazoBackupVersionInfoDTO>> GetWelrazoBackupVersionInfo(string authorizationToken);

		Task<HttpResponse<AccountBackupInfoDTO>> GetWelrazoAccountBackupsVersionInfo(string authorizationToken);

		Task<HttpResponse<AchievementRewardEligibilityDTO>> GetAchievementRewardEligibility(string authorizationToken, string achievementKey);

		Task<HttpResponse<string>> PostWelrazoBackup(string authorizationToken, WelrazoPlaylistsDTO welrazoPlaylists);

		Task<HttpResponse<WelrazoPlaylistsDTO>> GetWelrazoBackup(string authorizationToken);

		Task<HttpResponse<PracticeChartsEntriesCountDTO>> GetWelrazoPracticeChartsEntriesCount(string authorizationToken);

		/// <summary>
		/// A caller can page with skip 0, take 50, then skip 50, take 50, stopping once skip
		/// reaches the entries count.
		/// </summary>
		Task<HttpResponse<PracticeChartsDTO>> GetWelrazoPracticeChartsEntries(string authorizationToken, int skip, int take);

		Task<HttpResponse<WelrazoPointsDTO>> GetWelrazoPoints(string authorizationToken);

		Task<HttpResponse<AchievementsDTO>> GetAchievements(string authorizationToken);

		Task<HttpResponse<string>> PostPendingSynchronizationPracticeChartsEntries(string authorizationToken, PracticeChartsDTO practiceCharts);

		Task<HttpResponse<string>> PostPendingSynchronizationWelrazoPoints(string authorizationToken, WelrazoPointsDTO pendingSynchronizationWelrazoPoints);

		Task<HttpResponse<string>> PostAchievements(string authorizationToken, AchievementsDTO achievements);

		/// <summary>
		/// Takes only the token, so the account is chosen by the token alone.
		/// </summary>
		Task<HttpResponse<string>> DeleteCurrentAccount(string authorizationToken);
	}
}
