/*
 * Declares the user-level cloud backup operations: connecting through a dialog or a token refresh,
 * each tagged with the screen that started it, and reading backup info. It also uploads and
 * downloads playlists using the caller's INavigation, synchronizes achievements and practice
 * charts, and deletes the account.
 */
using System;
using System.Threading.Tasks;
using Welrazo.WelrazoCloud.Models;
using Welrazo.Enums;
using Xamarin.Forms;

namespace Welrazo.WelrazoCloud
{
    public interface IWelrazoCloudBackupService
    {
        string WelrazoCloudLoggedUserEmail { get; }

        bool IsUserLoggedToTheWelrazoCloud { get; }

        Task<bool> TryConnectToCloudInDialogAsync(RecentWelrazoCloudLogInOrigin recentWelrazoCloudLogInOrigin);

        Task<bool> HasRequestedCloudJwtTokenRefreshAsync(RecentWelrazoCloudLogInOrigin recentWelrazoCloudLogInOrigin);

        Task<AccountBackupInfo> GetWelrazoCloudAccountBackupsInfo();

        Task UploadPlaylistsDataAsync(INavigation parentNavigation);

        /// <summary>
        /// refreshPlaylistsDelegate defaults to null, so callers may omit a refresh action.
        /// </summary>
        Task DownloadPlaylistsDataAsync(INavigation parentNavigation, Action refreshPlaylistsDelegate = null);

        Task SynchronizeAchievementsWithWelrazoPointsAsync();

        Task SynchronizePracticeChartsAsync();

        Task<bool> DeleteCurrentAccountAsync();
    }
}
