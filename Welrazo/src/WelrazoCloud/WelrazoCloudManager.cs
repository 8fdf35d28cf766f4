/*
 * Coordinates cloud backup by reading the token through the settings provider, calling the backup
 * API, and moving playlists, practice chart entries, achievements and points between local stores
 * and the server. Every request method decrypts the stored token per call. A response counts as
 * success only when it has no non-cancellation exception and a success status. Otherwise the
 * method logs any such exception and returns null, false or a failure status. Refresh methods
 * clear a local repository before refilling it from downloaded data. WipeLoggedUserDataAsync
 * clears credentials, then all synchronized local data.
 */
using ApiClient;
using ApiClient.Abstractions;
using ApiClient.DTO.WelrazoCloudBackups;
using Welrazo.WelrazoCloud.Enums;
using Welrazo.WelrazoCloud.Models;
using Welrazo.WelrazoCloud.Providers;
using Welrazo.ExceptionsReporting;
using Welrazo.Helpers;
using Welrazo.Mappers;
using Welrazo.Models;
using Welrazo.PracticeCharts.Engine;
using Welrazo.PracticeCharts.Models;
using Welrazo.PracticeCharts.Repositories;
using Networking.HttpServices.Models;
using Shared.FilePicker.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Welrazo.WelrazoCloud
{
    public class WelrazoCloudManager : IWelrazoCloudManager
    {
        #region Fields

        /// <summary>
        /// Each dependency below is wrapped in Lazy and read through a property, so it is resolved
        /// from DependencyResolver on first use rather than at construction.
        /// </summary>
        private Lazy<ILocalFileManager> _localFileManager;
        private ILocalFileManager LocalFileManager => this._localFileManager.Value;

        private Lazy<IPendingSynchronizationPracticeChartsRepository> _pendingSynchronizationPracticeChartsRepository;
        private IPendingSynchronizationPracticeChartsRepository PendingSynchronizationPracticeChartsRepository => this._pendingSynchronizationPracticeChartsRepository.Value;

        private Lazy<IWelrazoCloudSynchronizedPracticeChartsRepository> _welrazoCloudSynchronizedPracticeChartsRepository;
        private IWelrazoCloudSynchronizedPracticeChartsRepository WelrazoCloudSynchronizedPracticeChartsRepository => this._welrazoCloudSynchronizedPracticeChartsRepository.Value;

        private Lazy<IAchievementsRepository> _achievementsRepository;
        private IAchievementsRepository AchievementsRepository => this._achievementsRepository.Value;

        private Lazy<IWelrazoPointsManager> _welrazoPointsManager;
        private IWelrazoPointsManager WelrazoPointsManager => this._welrazoPointsManager.Value;

        private Lazy<IFlatMapper> _flatMapper;
        private IFlatMapper FlatMapper => this._flatMapper.Value;

        /// <summary>
        /// Assigned once in the constructor and used by every request method.
        /// </summary>
        private IWelrazoCloudApiBackupRequestsManager? _welrazoCloudApiBackupRequestsManager;
        private IWelrazoCloudSettingsProvider _welrazoCloudSettingsProvider;

        #endregion

        #region IWelrazoCloudManagerMembers

        public string WelrazoCloudLoggedUserEmail => _welrazoCloudSettingsProvider.WelrazoCloudLoggedUserEmail;

        /// <summary>
        /// True only for a non-empty stored email; both the settings provider's empty-string seed
        /// and the null written by WipeLoggedUserDataAsync read as logged out.
        /// </summary>
        public bool IsUserLoggedToTheWelrazoCloud => !string.IsNullOrEmpty(_welrazoCloudSettingsProvider.WelrazoCloudLoggedUserEmail);

        #endregion

        public WelrazoCloudManager()
        {
            // The API client and settings provider are resolved eagerly; the remaining
            // dependencies wait for first use.
            this._welrazoCloudApiBackupRequestsManager = WelrazoCloudApiClient.GetBackupsManager("https://cloudapi.backup-service.example", isSslValidationEnabled: true);
            this._welrazoCloudSettingsProvider = DependencyResolver.LocalGetWelrazoCloudSettingsProvider();
            this._localFileManager = new Lazy<ILocalFileManager>(() => DependencyResolver.GetLocalFileManager());
            this._pendingSynchronizationPracticeChartsRepository = new Lazy<IPendingSynchronizationPracticeChartsRepository>(() => DependencyResolver.LocalGetPendingSynchronizationPracticeChartsRepository());
            this._welrazoCloudSynchronizedPracticeChartsRepository = new Lazy<IWelrazoCloudSynchronizedPracticeChartsRepository>(() => DependencyResolver.LocalGetWelrazoCloudSynchronizedPracticeChartsRepository());
            this._achievementsRepository = new Lazy<IAchievementsRepository>(() => DependencyResolver.LocalGetAchievementsRepository());
            this._welrazoPointsManager = new Lazy<IWelrazoPointsManager>(() => DependencyResolver.LocalGetWelrazoPointsManager());
            this._flatMapper = new Lazy<IFlatMapper>(() => DependencyResolver.LocalGetFlatMapper());
        }

        #region IWelrazoCloudManagerMethods

        /// <summary>
        /// Maps one version-info request to a connection status. A non-cancellation exception gives
        /// ConnectionFailed. A 401 gives the missing-account-or-expired-token status. Version 0
        /// gives logged in without a backup, and any other response gives logged in.
        /// </summary>
        public async Task<CloudConnectionStatus> TryConnect()
        {
            // The token is decrypted on each call; when decryption fails, the request goes out
            // with an empty token.
            var cloudBackupVersionInfo = await this._welrazoCloudApiBackupRequestsManager.GetWelrazoBackupVersionInfo(this._welrazoCloudSettingsProvider.GetDecryptedJwtUserToken()).ConfigureAwait(false);
            if (!cloudBackupVersionInfo.HasNonOperationCanceledException)
            {
                if (cloudBackupVersionInfo.StatusCode == HttpStatusCode.Unauthorized)
                {
                    //Handle the "HTTP 401 Unauthorized" case as a missing account, even if the user did not deleted its account by his own, but this is not a big deal since the user can create
                    //another account and the HTTP 401 Unauthorized will flush all app data and free the user to try other recovery options.
                    return CloudConnectionStatus.MissingWelrazoCloudAccountOrTokenExpired;
                }
                // A missing response body yields null here, which does not equal 0, so it falls
                // through to UserLoggedIn.
                if (cloudBackupVersionInfo.ResponseData?.Version == 0)
                {
                    return CloudConnectionStatus.UserLoggedInButMissingBackup;
                }
                return CloudConnectionStatus.UserLoggedIn;
            }
            // Reached only when the response carries a non-cancellation exception, so the
            // exception is always logged here.
            await LogRequestExceptionIfPresent(cloudBackupVersionInfo).ConfigureAwait(false);
            return CloudConnectionStatus.ConnectionFailed;
        }

        /// <summary>
        /// The email drives IsUserLoggedToTheWelrazoCloud, and the stored token is what every
        /// request method decrypts and sends.
        /// </summary>
        public void PersistLoggedUserData(string email, string encryptedJwtToken)
        {
            this._welrazoCloudSettingsProvider.WelrazoCloudLoggedUserEmail = email;
            this._welrazoCloudSettingsProvider.SetEncryptedJwtUserToken(encryptedJwtToken);
        }

        /// <summary>
        /// Copies the four version fields into a local model. Null stands for a failed request,
        /// whereas TryConnect reports version 0 as a separate status.
        /// </summary>
        public async Task<CloudBackupVersionInfo?> GetCloudBackupVersionInfo()
        {
            var cloudBackupVersionInfo = await this._welrazoCloudApiBackupRequestsManager.GetWelrazoBackupVersionInfo(this._welrazoCloudSettingsProvider.GetDecryptedJwtUserToken()).ConfigureAwait(false);
            if (!cloudBackupVersionInfo.HasNonOperationCanceledException && cloudBackupVersionInfo.IsSuccessStatusCode)
            {
                return new CloudBackupVersionInfo()
                {
                    Version = cloudBackupVersionInfo.ResponseData.Version,
                    CreationDate = cloudBackupVersionInfo.ResponseData.CreationDate,
                    PlaylistsCount = cloudBackupVersionInfo.ResponseData.PlaylistsCount,
                    MetronomesCount = cloudBackupVersionInfo.ResponseData.MetronomesCount
                };
            }
            await LogRequestExceptionIfPresent(cloudBackupVersionInfo).ConfigureAwait(false);
            return null;
        }

        public async Task<AccountBackupInfo?> GetWelrazoCloudAccountBackupsInfo()
        {
            var welrazoAccountBackupsVersionInfo = await this._welrazoCloudApiBackupRequestsManager.GetWelrazoAccountBackupsVersionInfo(this._welrazoCloudSettingsProvider.GetDecryptedJwtUserToken()).ConfigureAwait(false);
            if (!welrazoAccountBackupsVersionInfo.HasNonOperationCanceledException && welrazoAccountBackupsVersionInfo.IsSuccessStatusCode)
            {
                // FlatMapper converts the server DTO into AccountBackupInfo with its three nested
                // parts.
                return FlatMapper.Map<AccountBackupInfoDTO, AccountBackupInfo>(welrazoAccountBackupsVersionInfo!.ResponseData);
            }
            await LogRequestExceptionIfPresent(welrazoAccountBackupsVersionInfo).ConfigureAwait(false);
            return null;
        }

        public async Task<bool> GetAchievementRewardEligibility(string rewardKey)
        {
            var achievementRewardEligibilityHttpResponse = await this._welrazoCloudApiBackupRequestsManager.GetAchievementRewardEligibility(this._welrazoCloudSettingsProvider.GetDecryptedJwtUserToken(), rewardKey).ConfigureAwait(false);
            if (!achievementRewardEligibilityHttpResponse.HasNonOperationCanceledException && achievementRewardEligibilityHttpResponse.IsSuccessStatusCode)
            {
                // Eligible only if the server says so and echoes the same key, compared after
                // invariant upper-casing. Asking for "daily_bonus" and receiving "DAILY_BONUS"
                // with eligibility true gives true. A different echoed key gives false even when
                // eligible.
                return achievementRewardEligibilityHttpResponse!.ResponseData.RewardEligibility && (achievementRewardEligibilityHttpResponse!.ResponseData.RewardKey.ToUpperInvariant() == rewardKey.ToUpperInvariant());
            }
            await LogRequestExceptionIfPresent(achievementRewardEligibilityHttpResponse).ConfigureAwait(false);
            return false;
        }

        /// <summary>
        /// Builds the full playlist tree from the database: playlists, then each playlist's
        /// metronomes, then each metronome's sequences, markers and audio track settings. The
        /// results of these Select calls are discarded and playlist.Metronomes is read right after,
        /// so they fill the passed object in place.
        /// </summary>
        public List<PlaylistModel> DeepReadDatabasePlaylists()
        {
            var playlists = StaticValues.Database.SelectPlaylists();
            foreach (var playlist in playlists)
            {
                StaticValues.Database.SelectPlaylistMetronomes(playlist);
                foreach (var metronome in playlist.Metronomes)
                {
                    StaticValues.Database.SelectMetronomeSequences(metronome);
                    StaticValues.Database.SelectMetronomeMarkers(metronome);
                    StaticValues.Database.SelectAudioTrackMetronomeSettings(metronome);
                }
            }
            return playlists;
        }

        public int GetPendingSynchronizationPracticeChartsEntriesCount() => this.PendingSynchronizationPracticeChartsRepository.GetPendingSynchronizationPracticeChartsEntriesCount();

        /// <summary>
        /// Returns null when the repository yields null or no pending entries. Otherwise it returns
        /// a DTO holding the selected chunk, with each entry mapped by FlatMapper; chunkSize goes
        /// straight to the repository query.
        /// </summary>
        public async Task<ApiClient.DTO.WelrazoCloudBackups.PracticeChartsDTO?> GetPracticeChartsUploadChunk(int chunkSize)
        {
            ApiClient.DTO.WelrazoCloudBackups.PracticeChartsDTO? practiceChartsDto = null;
            var chunkOfPracticeChartsEntriesForSynchro = await this.PendingSynchronizationPracticeChartsRepository.SelectPendingSynchronizationPracticeChartsEntries(chunkSize).ConfigureAwait(false);
            if (chunkOfPracticeChartsEntriesForSynchro != null && chunkOfPracticeChartsEntriesForSynchro.Any())
            {
                practiceChartsDto = new ApiClient.DTO.WelrazoCloudBackups.PracticeChartsDTO();
                practiceChartsDto.PracticeChartsEntries = new List<ApiClient.DTO.WelrazoCloudBackups.PracticeChartsEntryDTO>();
                foreach (var entry in chunkOfPracticeChartsEntriesForSynchro)
                {
                    practiceChartsDto.PracticeChartsEntries.Add(FlatMapper.Map<PracticeChartsEntry, ApiClient.DTO.WelrazoCloudBackups.PracticeChartsEntryDTO>(entry));
                }
            }
            return practiceChartsDto;
        }

        /// <summary>
        /// Unlike the practice chart chunk, this never returns null: with no stored achievements it
        /// returns a DTO with an empty entry list.
        /// </summary>
        public async Task<AchievementsDTO?> GetAchievementsToUpload()
        {
            var achievementsDTO = new AchievementsDTO();
            achievementsDTO.AchievementEntries = new List<AchievementEntryDTO>();
            var achievements = await this.AchievementsRepository.SelectAchievementEntries().ConfigureAwait(false);
            if (achievements != null && achievements.Any())
            {
                foreach (var achievementEntry in achievements!)
                {
                    achievementsDTO.AchievementEntries.Add(FlatMapper.Map<AchievementEntry, AchievementEntryDTO>(achievementEntry));
                }
            }
            return achievementsDTO;
        }

        /// <summary>
        /// The upload methods share one shape: true only for a success status with no
        /// non-cancellation exception. Otherwise any such exception is logged and false is
        /// returned.
        /// </summary>
        public async Task<bool> UploadWelrazoBackup(WelrazoPlaylistsDTO welrazoPlaylists)
        {
            var httpResponse = await this._welrazoCloudApiBackupRequestsManager.PostWelrazoBackup(this._welrazoCloudSettingsProvider.GetDecryptedJwtUserToken(), welrazoPlaylists).ConfigureAwait(false);
            if (!httpResponse.HasNonOperationCanceledException && httpResponse.IsSuccessStatusCode)
            {
                return true;
            }
            await LogRequestExceptionIfPresent(httpResponse).ConfigureAwait(false);
            return false;
        }

        /// <summary>
        /// A false result leaves the pending entries in place, since nothing here removes them.
        /// </summary>
        public async Task<bool> UploadPendingSynchronizationPracticeChartsEntries(ApiClient.DTO.WelrazoCloudBackups.PracticeChartsDTO practiceCharts)
        {
            var httpResponse = await this._welrazoCloudApiBackupRequestsManager.PostPendingSynchronizationPracticeChartsEntries(this._welrazoCloudSettingsProvider.GetDecryptedJwtUserToken(), practiceCharts).ConfigureAwait(false);
            if (!httpResponse.HasNonOperationCanceledException && httpResponse.IsSuccessStatusCode)
            {
                return true;
            }
            await LogRequestExceptionIfPresent(httpResponse).ConfigureAwait(false);
            return false;
        }

        public async Task<bool> UploadPendingSynchronizationWelrazoPoints(int pendingSynchronizationWelrazoPoints)
        {
            // The pending point count is sent as CloudUserWelrazoPoints; no local counter is
            // changed here.
            var welrazoPointsDTO = new WelrazoPointsDTO() { CloudUserWelrazoPoints = pendingSynchronizationWelrazoPoints };
            var httpResponse = await this._welrazoCloudApiBackupRequestsManager.PostPendingSynchronizationWelrazoPoints(this._welrazoCloudSettingsProvider.GetDecryptedJwtUserToken(), welrazoPointsDTO).ConfigureAwait(false);
            if (!httpResponse.HasNonOperationCanceledException && httpResponse.IsSuccessStatusCode)
            {
                return true;
            }
            await LogRequestExceptionIfPresent(httpResponse).ConfigureAwait(false);
            return false;
        }

        public async Task<bool> UploadAchievements(AchievementsDTO achievements)
        {
            var httpResponse = await this._welrazoCloudApiBackupRequestsManager.PostAchievements(this._welrazoCloudSettingsProvider.GetDecryptedJwtUserToken(), achievements).ConfigureAwait(false);
            if (!httpResponse.HasNonOperationCanceledException && httpResponse.IsSuccessStatusCode)
            {
                return true;
            }
            await LogRequestExceptionIfPresent(httpResponse).ConfigureAwait(false);
            return false;
        }

        /// <summary>
        /// Returns a new DTO carrying only the Playlists of the response, or null on failure.
        /// </summary>
        public async Task<WelrazoPlaylistsDTO?> DownloadWelrazoBackup()
        {
            var welrazoBackups = await this._welrazoCloudApiBackupRequestsManager.GetWelrazoBackup(this._welrazoCloudSettingsProvider.GetDecryptedJwtUserToken()).ConfigureAwait(false);
            if (!welrazoBackups.HasNonOperationCanceledException && welrazoBackups.IsSuccessStatusCode)
            {
                return new WelrazoPlaylistsDTO
                {
                    Playlists = welrazoBackups.ResponseData!.Playlists
                };
            }
            await LogRequestExceptionIfPresent(welrazoBackups).ConfigureAwait(false);
            return null;
        }

        /// <summary>
        /// skip and take page through the server's entries, using the same request as the private
        /// GetWelrazoPracticeChartsEntries.
        /// </summary>
        public async Task<ApiClient.DTO.WelrazoCloudBackups.PracticeChartsDTO?> DownloadPracticeChartsEntries(int skip, int take)
        {
            var welrazoPracticeChartsEntries = await this._welrazoCloudApiBackupRequestsManager.GetWelrazoPracticeChartsEntries(this._welrazoCloudSettingsProvider.GetDecryptedJwtUserToken(), skip, take).ConfigureAwait(false);
            if (!welrazoPracticeChartsEntries.HasNonOperationCanceledException && welrazoPracticeChartsEntries.IsSuccessStatusCode)
            {
                return welrazoPracticeChartsEntries.ResponseData;
            }
            await LogRequestExceptionIfPresent(welrazoPracticeChartsEntries).ConfigureAwait(false);
            return null;
        }

        /// <summary>
        /// Returns the server's points DTO unchanged, or null on failure.
        /// </summary>
        public async Task<WelrazoPointsDTO?> DownloadWelrazoPoints()
        {
            var welrazoPoints = await this._welrazoCloudApiBackupRequestsManager.GetWelrazoPoints(this._welrazoCloudSettingsProvider.GetDecryptedJwtUserToken()).ConfigureAwait(false);
            if (!welrazoPoints.HasNonOperationCanceledException && welrazoPoints.IsSuccessStatusCode)
            {
                return welrazoPoints.ResponseData;
            }
            await LogRequestExceptionIfPresent(welrazoPoints).ConfigureAwait(false);
            return null;
        }

        /// <summary>
        /// Returns the server's achievements DTO unchanged, or null on failure.
        /// </summary>
        public async Task<AchievementsDTO?> DownloadAchievements()
        {
            var achievements = await this._welrazoCloudApiBackupRequestsManager.GetAchievements(this._welrazoCloudSettingsProvider.GetDecryptedJwtUserToken()).ConfigureAwait(false);
            if (!achievements.HasNonOperationCanceledException && achievements.IsSuccessStatusCode)
            {
                return achievements.ResponseData;
            }
            await LogRequestExceptionIfPresent(achievements).ConfigureAwait(false);
            return null;
        }

        /// <summary>
        /// Every playlist to save is inserted before any is removed, so a failure while deleting
        /// files leaves the new data already stored. Either list may be null or empty and is then
        /// skipped.
        /// </summary>
        public async Task SwapLocalPlaylistsData(List<PlaylistModel> playlistsToRemove, List<PlaylistModel> playlistsToSave)
        {
            if (playlistsToSave != null && playlistsToSave.Any())
            {
                foreach (var playlistToSave in playlistsToSave)
                {
                    StaticValues.Database.InsertPlaylistWithMetronomes(playlistToSave);
                }
            }
            if (playlistsToRemove != null && playlistsToRemove.Any())
            {
                foreach (var currentPlaylist in playlistsToRemove)
                {
                    //Removing audio tracks for each playlist if upload to server was successfully
                    foreach (var metronome in currentPlaylist.Metronomes)
                    {
                        if (metronome.HasAudioTrack())
                        {
                            // Files are deleted before the playlist row. A failing delete throws
                            // before DeletePlaylist runs, so that playlist stays in the database.
                            await LocalFileManager.DeleteFileAsync(metronome.AudioTrackFullPath).ConfigureAwait(false);
                        }
                    }
                    StaticValues.Database.DeletePlaylist(currentPlaylist);
                }
            }
        }

        /// <summary>
        /// This method remove the Practice chart entry when it has been successfully uploaded to avoid duplications on next try..
        /// </summary>
        /// <param name="uploadedEntryPeriodDates"></param>
        public async Task DeleteRangeUploadedPendingSynchronizationPracticeChartsEntries(List<string> uploadedEntryPeriodDates)
        {
            // Removes one entry per date, awaiting each in turn; an empty list removes nothing.
            foreach (var date in uploadedEntryPeriodDates)
            {
                await this.PendingSynchronizationPracticeChartsRepository.RemoveEntry(date);
            }
        }

        /// <summary>
        /// Rebuilds the local copy of the cloud's practice chart entries. The count request serves
        /// only as a success check: if it fails, nothing is touched and false is returned.
        /// Otherwise all local entries are removed and pages are downloaded with skip set to the
        /// number stored so far. With downloadChunkSize 50 and 120 cloud entries, the requests use
        /// skip 0, 50, 100 and 120. The last request returns an empty list, ending the loop after
        /// 120 inserts.
        /// </summary>
        public async Task<bool> RefreshWelrazoCloudSynchronizedPracticeChartsEntries(int downloadChunkSize)
        {
            var cloudPracticeChartsEntriesCountDTO = await GetCloudPracticeChartsEntriesCount();
            if (cloudPracticeChartsEntriesCountDTO != null)
            {
                int processedRecordsCount = 0;

                // Cleared before the first page is downloaded, so a failed first page leaves the
                // repository empty and returns false.
                await this.WelrazoCloudSynchronizedPracticeChartsRepository.RemoveAllEntries().ConfigureAwait(false);

                var welrazoPracticeChartsEntries = await GetWelrazoPracticeChartsEntries(processedRecordsCount, downloadChunkSize);
                if (welrazoPracticeChartsEntries != null && welrazoPracticeChartsEntries.PracticeChartsEntries != null)
                {
                    // The loop ends on an empty page or a failed request (null); either way true
                    // is returned once the first page has arrived.
                    while (welrazoPracticeChartsEntries != null && welrazoPracticeChartsEntries.PracticeChartsEntries.Any())
                    {
                        foreach (var cloudPracticeChartsEntry in welrazoPracticeChartsEntries.PracticeChartsEntries)
                        {
                            await this.WelrazoCloudSynchronizedPracticeChartsRepository.AddWelrazoCloudPracticeChartsEntry(FlatMapper.Map<ApiClient.DTO.WelrazoCloudBackups.PracticeChartsEntryDTO, WelrazoCloudSynchronizedPracticeChartsEntry>(cloudPracticeChartsEntry)).ConfigureAwait(false);
                            // This running count is the skip offset of the next page request.
                            processedRecordsCount++;
                        }
                        welrazoPracticeChartsEntries = await GetWelrazoPracticeChartsEntries(processedRecordsCount, downloadChunkSize);
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Always clears local achievements, even for null input. Returns true only when at least
        /// one entry is inserted, so a null or empty DTO leaves the repository empty and returns
        /// false.
        /// </summary>
        public async Task<bool> RefreshAchievements(AchievementsDTO? achievements)
        {
            await this.AchievementsRepository.RemoveAllEntries().ConfigureAwait(false);
            if (achievements != null) 
            {
                if (achievements.AchievementEntries?.Any() == true)
                {
                    foreach (var achievementEntry in achievements.AchievementEntries!)
                    {
                        await this.AchievementsRepository.InsertAchievementEntry(FlatMapper.Map<AchievementEntryDTO, AchievementEntry>(achievementEntry));
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Deletes the account on the server only; local data and credentials are left for
        /// WipeLoggedUserDataAsync.
        /// </summary>
        public async Task<bool> DeleteCurrentAccountAsync()
        {
            var httpResponse = await this._welrazoCloudApiBackupRequestsManager.DeleteCurrentAccount(this._welrazoCloudSettingsProvider.GetDecryptedJwtUserToken()).ConfigureAwait(false);
            if (!httpResponse.HasNonOperationCanceledException && httpResponse.IsSuccessStatusCode)
            {
                return true;
            }
            await LogRequestExceptionIfPresent(httpResponse).ConfigureAwait(false);
            return false;
        }

        /// <summary>
        /// Clears credentials first so IsUserLoggedToTheWelrazoCloud turns false even if a later
        /// repository wipe throws.
        /// </summary>
        public async Task WipeLoggedUserDataAsync()
        {
            this._welrazoCloudSettingsProvider.WelrazoCloudLoggedUserEmail = null;
            this._welrazoCloudSettingsProvider.SetEncryptedJwtUserToken(null);

            // Pending entries, synchronized entries and achievements are cleared in that order; an
            // exception stops the remaining steps.
            await this.PendingSynchronizationPracticeChartsRepository.RemoveAllEntries().ConfigureAwait(false);
            await this.WelrazoCloudSynchronizedPracticeChartsRepository.RemoveAllEntries().ConfigureAwait(false);
            await this.AchievementsRepository.RemoveAllEntries().ConfigureAwait(false);
            // Both point counters are reset, pending to its reset value and the cloud-synchronized
            // total to 0.
            this.WelrazoPointsManager.ResetPendingSynchronizationWelrazoPoints();
            this.WelrazoPointsManager.UpdateCloudSynchronizedWelrazoPoints(0);

            StaticValues.Settings.HasPendingClaimAchievements = false;
        }

        #endregion

        #region CloudApi

        /// <summary>
        /// Used by the refresh method only as a success check; the count value itself is not read.
        /// </summary>
        private async Task<PracticeChartsEntriesCountDTO?> GetCloudPracticeChartsEntriesCount()
        {
            var httpResponse = await this._welrazoCloudApiBackupRequestsManager.GetWelrazoPracticeChartsEntriesCount(this._welrazoCloudSettingsProvider.GetDecryptedJwtUserToken()).ConfigureAwait(false);
            if (!httpResponse.HasNonOperationCanceledException && httpResponse.IsSuccessStatusCode)
            {
                return httpResponse.ResponseData;
            }
            await LogRequestExceptionIfPresent(httpResponse).ConfigureAwait(false);
            return null;
        }

        /// <summary>
        /// Requests the page that starts at skip with take entries; null on failure ends the
        /// refresh loop.
        /// </summary>
        private async Task<ApiClient.DTO.WelrazoCloudBackups.PracticeChartsDTO?> GetWelrazoPracticeChartsEntries(int skip, int take)
        {
            var httpResponse = await this._welrazoCloudApiBackupRequestsManager.GetWelrazoPracticeChartsEntries(this._welrazoCloudSettingsProvider.GetDecryptedJwtUserToken(), skip, take).ConfigureAwait(false);
            if (!httpResponse.HasNonOperationCanceledException && httpResponse.IsSuccessStatusCode)
            {
                return httpResponse.ResponseData;
            }
            await LogRequestExceptionIfPresent(httpResponse).ConfigureAwait(false);
            return null;
        }

        /// <summary>
        /// Logs only responses carrying a non-cancellation exception, under one shared tag. Error
        /// statuses without an exception, and cancellations, are not logged. Returning a completed
        /// task lets callers await either way.
        /// </summary>
        private Task LogRequestExceptionIfPresent<T>(HttpResponse<T> httpResponse)
            where T : class
        {
            return httpResponse.HasNonOperationCanceledException ? httpResponse.CallingException!.LogException("WelrazoCloudManagerRequests") : Task.CompletedTask;
        }

        #endregion
    }
}
