/*
 * Wraps the cloud account endpoints: playlist backups and their version, account backup info,
 * practice charts, points, achievements, reward eligibility and account deletion. Every method
 * takes the caller's token, calls a fixed relative path on a lazily created HTTP service and
 * returns that service's task without awaiting it. Uploads send DTOs by POST and expect a string
 * reply, while downloads return typed DTOs. Read and write pairs share paths or prefixes, such as
 * 'backup' for both GET and POST.
 */
using System;
using System.Threading.Tasks;
using ApiClient.Abstractions;
using ApiClient.DTO.WelrazoCloudBackups;
using Networking.HttpServices;
using Networking.HttpServices.Models;
using Networking.Resolvers;

namespace ApiClient.InterfaceImplementations
{
    public class WelrazoCloudApiBackupRequestsManager : IWelrazoCloudApiBackupRequestsManager
    {
        #region properties

        Lazy<IHttpService> _httpService;


        IHttpService HttpService => _httpService.Value;

        #endregion


        #region construction

        public WelrazoCloudApiBackupRequestsManager(string baseUrl, bool isSslValidationEnabled)
        {
            _httpService = new Lazy<IHttpService>(
                () => NetworkingServicesResolver.GetHttpService(baseUrl, isSslValidationEnabled, timeoutInSeconds: ConfigurationConstants.DefaultHttpClientTimeoutSeconds)
                , isThreadSafe: true);
        }

        #endregion


        #region backups

        /// <summary>
        /// Reads only the stored backup's version info, a separate call from GetWelrazoBackup,
        /// which returns the playlists themselves.
        /// </summary>
        public Task<HttpResponse<WelrazoBackupVersionInfoDTO>> GetWelrazoBackupVersionInfo(string authorizationToken)
        {
            Task<HttpResponse<WelrazoBackupVersionInfoDTO>> result =
                HttpService.HttpGet<WelrazoBackupVersionInfoDTO>("backup/currentVersion", authorizationToken);

            return result;
        }

        /// <summary>
        /// Reads from the 'accountManagement' prefix, which it shares with DeleteCurrentAccount,
        /// rather than from 'backup'.
        /// </summary>
        public Task<HttpResponse<AccountBackupInfoDTO>> GetWelrazoAccountBackupsVersionInfo(string authorizationToken)
        {
            Task<HttpResponse<AccountBackupInfoDTO>> result =
                HttpService.HttpGet<AccountBackupInfoDTO>("accountManagement/backupInfo", authorizationToken);

            return result;
        }

        /// <summary>
        /// The achievement key is inserted into the path as given; for example, key 'first' gives
        /// 'cp/eligibility/first'.
        /// </summary>
        public Task<HttpResponse<AchievementRewardEligibilityDTO>> GetAchievementRewardEligibility(string authorizationToken, string achievementKey)
        {
            Task<HttpResponse<AchievementRewardEligibilityDTO>> result =
                HttpService.HttpGet<AchievementRewardEligibilityDTO>($"cp/eligibility/{achievementKey}", authorizationToken);

            return result;
        }
        #endregion


        #region playlists

        /// <summary>
        /// Posts to the same 'backup' path that GetWelrazoBackup reads with GET.
        /// </summary>
        public Task<HttpResponse<String>> PostWelrazoBackup(string authorizationToken, WelrazoPlaylistsDTO welrazoPlaylists)
        {
            Task<HttpResponse<String>> result =
                HttpService.HttpPost<WelrazoPlaylistsDTO, String>("backup", welrazoPlaylists, authorizationToken);

            return result;
        }

        public Task<HttpResponse<WelrazoPlaylistsDTO>> GetWelrazoBackup(string authorizationToken)
        {
            Task<HttpResponse<WelrazoPlaylistsDTO>> result =
                HttpService.HttpGet<WelrazoPlaylistsDTO>("backup", authorizationToken);

            return result;
        }

        #endregion


        #region charts

        /// <summary>
        /// Returns the number of chart entries, which callers can use to page through
        /// GetWelrazoPracticeChartsEntries.
        /// </summary>
        public Task<HttpResponse<PracticeChartsEntriesCountDTO>> GetWelrazoPracticeChartsEntriesCount(string authorizationToken)
        {
            Task<HttpResponse<PracticeChartsEntriesCountDTO>> result =
                HttpService.HttpGet<PracticeChartsEntriesCountDTO>("charts/count", authorizationToken);

            return result;
        }

        /// <summary>
        /// skip and take go into the query unchecked: skip 40 and take 20 give
        /// 'charts/download?skip=40&amp;take=20', and zero or negative values are sent as they are.
        /// </summary>
        public Task<HttpResponse<PracticeChartsDTO>> GetWelrazoPracticeChartsEntries(string authorizationToken, int skip, int take)
        {
            Task<HttpResponse<PracticeChartsDTO>> result =
                HttpService.HttpGet<PracticeChartsDTO>($"charts/download?skip={skip}&take={take}", authorizationToken);

            return result;
        }

        #endregion


        #region welrazo points

        /// <summary>
        /// Reads from 'cp/current', while PostPendingSynchronizationWelrazoPoints writes to
        /// 'cp/add' under the same prefix.
        /// </summary>
        public Task<HttpResponse<WelrazoPointsDTO>> GetWelrazoPoints(string authorizationToken)
        {
            Task<HttpResponse<WelrazoPointsDTO>> result =
                HttpService.HttpGet<WelrazoPointsDTO>("cp/current", authorizationToken);

            return result;
        }


        #region achievements

        /// <summary>
        /// Downloads from 'achievements/download', the counterpart of the 'achievements/upload'
        /// path used by PostAchievements.
        /// </summary>
        public Task<HttpResponse<AchievementsDTO>> GetAchievements(string authorizationToken)
        {
            Task<HttpResponse<AchievementsDTO>> result =
                HttpService.HttpGet<AchievementsDTO>("achievements/download", authorizationToken);

            return result;
        }

        #endregion

        #endregion


        #region synchronization

        /// <summary>
        /// Uploads to 'charts/upload', the counterpart of the 'charts/download' read above.
        /// </summary>
        public Task<HttpResponse<String>> PostPendingSynchronizationPracticeChartsEntries(
            string authorizationToken, PracticeChartsDTO practiceCharts)
        {
            Task<HttpResponse<String>> result =
                HttpService.HttpPost<PracticeChartsDTO, String>("charts/upload", practiceCharts, authorizationToken);

            return result;
        }

        public Task<HttpResponse<String>> PostPendingSynchronizationWelrazoPoints(
            string authorizationToken, WelrazoPointsDTO pendingSynchronizationWelrazoPoints)
        {
            Task<HttpResponse<String>> result =
                HttpService.HttpPost<WelrazoPointsDTO, String>("cp/add", pendingSynchronizationWelrazoPoints, authorizationToken);

            return result;
        }


        #region achievements

        public Task<HttpResponse<String>> PostAchievements(string authorizationToken, AchievementsDTO achievements)
        {
            Task<HttpResponse<String>> result =
                HttpService.HttpPost<AchievementsDTO, String>("achievements/upload", achievements, authorizationToken);

            return result;
        }

        #endregion
        #endregion


        #region delete

        /// <summary>
        /// Uses HttpDelete with no body, the only DELETE call here. No account id appears in the
        /// path, so the target account is the one the token belongs to.
        /// </summary>
        public Task<HttpResponse<String>> DeleteCurrentAccount(string authorizationToken)
        {
            Task<HttpResponse<String>> result = HttpService.HttpDelete("accountManagement/delete", authorizationToken);

            return result;
        }

        #endregion
    }
}
