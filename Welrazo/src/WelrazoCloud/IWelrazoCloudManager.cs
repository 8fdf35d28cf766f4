/*
 * Declares the lower-level cloud contract. It covers connection status, the stored user email and
 * token, backup version and account info, and reading local playlists. It also covers building,
 * uploading and downloading playlists, practice charts, points and achievements, and applying
 * downloaded data locally. Practice charts move in pieces: uploads take a chunk size, downloads
 * take skip and take, and uploaded entries can be removed by their period dates.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using ApiClient.DTO.WelrazoCloudBackups;
using Welrazo.WelrazoCloud.Enums;
using Welrazo.WelrazoCloud.Models;
using Welrazo.Models;

namespace Welrazo.WelrazoCloud
{
    public interface IWelrazoCloudManager
    {
        string WelrazoCloudLoggedUserEmail { get; }

        bool IsUserLoggedToTheWelrazoCloud { get; }

        Task<CloudConnectionStatus> TryConnect();

        /// <summary>
        /// The token arrives already encrypted, matching
        /// IWelrazoCloudSettingsProvider.SetEncryptedJwtUserToken.
        /// </summary>
        void PersistLoggedUserData(string email, string encryptedJwtToken);

        Task<CloudBackupVersionInfo> GetCloudBackupVersionInfo();

        Task<AccountBackupInfo> GetWelrazoCloudAccountBackupsInfo();

        Task<bool> GetAchievementRewardEligibility(string rewardKey);

        List<PlaylistModel> DeepReadDatabasePlaylists();

        /// <summary>
        /// The pending count lets a caller plan chunks: 250 pending entries with a chunk size of
        /// 100 need three upload chunks.
        /// </summary>
        int GetPendingSynchronizationPracticeChartsEntriesCount();

        Task<PracticeChartsDTO> GetPracticeChartsUploadChunk(int chunkSize);

        Task<AchievementsDTO> GetAchievementsToUpload();

        Task<bool> UploadWelrazoBackup(WelrazoPlaylistsDTO welrazoPlaylists);

        Task<bool> UploadPendingSynchronizationPracticeChartsEntries(PracticeChartsDTO practiceCharts);

        Task<bool> UploadPendingSynchronizationWelrazoPoints(int pendingSynchronizationWelrazoPoints);

        Task<bool> UploadAchievements(AchievementsDTO achievements);

        Task<WelrazoPlaylistsDTO> DownloadWelrazoBackup();

        /// <summary>
        /// skip and take page through entries; for example, skip 200 with take 100 requests the
        /// 201st to 300th entries.
        /// </summary>
        Task<PracticeChartsDTO> DownloadPracticeChartsEntries(int skip, int take);

        Task<WelrazoPointsDTO> DownloadWelrazoPoints();

        Task<AchievementsDTO> DownloadAchievements();

        /// <summary>
        /// It takes both the playlists to remove and those to save, so one call exchanges one local
        /// set for the other.
        /// </summary>
        Task SwapLocalPlaylistsData(List<PlaylistModel> playlistsToRemove, List<PlaylistModel> playlistsToSave);

        Task DeleteRangeUploadedPendingSynchronizationPracticeChartsEntries(List<string> uploadedEntryPeriodDates);

        Task<bool> RefreshWelrazoCloudSynchronizedPracticeChartsEntries(int downloadChunkSize);

        Task<bool> RefreshAchievements(AchievementsDTO achievements);

        Task<bool> DeleteCurrentAccountAsync();

        Task WipeLoggedUserDataAsync();
    }
}
