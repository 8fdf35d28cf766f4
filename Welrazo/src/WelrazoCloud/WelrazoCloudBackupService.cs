/*
 * Runs the user-facing cloud operations: connecting and the account handoff, playlist backup
 * upload and restore, points and achievements sync, practice chart sync, and account deletion.
 * Each long operation builds a progress dialog that can't be cancelled, gives it the work as a
 * Task.Run task and awaits ShowAsync. A volatile flag per operation makes a repeated call return
 * at once while one is in flight, and a continuation on ShowAsync clears the flag. All network and
 * storage work goes through the injected cloud manager, the mapper converts playlists to and from
 * transfer objects, and the audio tracks picker restores loops and audio after a restore. Outcomes
 * reach the user as message dialogs; only the connection and deletion methods also return a bool.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Welrazo.WelrazoCloud.Mappers;
using Welrazo.WelrazoCloud.Enums;
using Welrazo.Enums;
using Welrazo.Helpers;
using Welrazo.WelrazoCloud.Models;
using Welrazo.Models;
using Xamarin.Forms;
using Welrazo.ApplicationPages.Settings;
using Welrazo.LocalServices;
using Welrazo.Analytics;
using Welrazo.Analytics.Engine;
using Welrazo.Strings;
using Welrazo.Licensing;
using Welrazo.Licensing.Features;
using Welrazo.PracticeCharts.Engine;
using Shared.PlatformComponents.GenericTasksLauncher.Interfaces;
using Shared.NativeDialogs.Interfaces;
using Welrazo.ExceptionsReporting;

namespace Welrazo.WelrazoCloud
{
    /// <summary>
    /// Holds no data of its own beyond the injected services and four in-progress flags, so every
    /// operation reads fresh state from the cloud manager each time it runs.
    /// </summary>
    public class WelrazoCloudBackupService : IWelrazoCloudBackupService
    {
        /// <summary>
        /// Used twice: as the number of entries taken per upload chunk and as the argument to the
        /// practice chart refresh after the upload loop.
        /// </summary>
        private const int CloudPracticeChartsExchangeChunkSize = 10;

        /// <summary>
        /// Opened in the browser whenever TryConnect reports a missing account or an expired token,
        /// by three different methods.
        /// </summary>
        private const string CloudAccountUrl = "https://cloud.practice-sync.example";

        readonly IWelrazoCloudManager _welrazoCloudManager;

        readonly IGenericTasksLauncher _genericTasksLauncher;

        readonly IBidirectionalWelrazoDataToDtoMapper _bidirectionalWelrazoDataToDtoMapper;

        readonly IMissingAudioTracksPicker _missingAudioTracksPicker;

        readonly IWelrazoPointsManager _welrazoPointsManager;

        readonly ILicenseManager _licenseManager;

        readonly IAnalyticsEventLogger _analyticsEventLogger;

        /// <summary>
        /// One flag per operation, so an upload and a download may run at the same time, but two
        /// uploads may not. Each flag is set just before its dialog is built and cleared in the
        /// continuation on ShowAsync.
        /// </summary>
        volatile bool _isInPlaylistsUploadProcess;
        volatile bool _isInPlaylistsDownloadProcess;
        volatile bool _isInAchievementsSyncingProcess;
        volatile bool _isInPracticeChartsSyncingProcess;

        /// <summary>
        /// Both properties pass straight through to the cloud manager on each read, so they change
        /// as soon as the manager's login state changes.
        /// </summary>
        public string WelrazoCloudLoggedUserEmail => _welrazoCloudManager.WelrazoCloudLoggedUserEmail;

        public bool IsUserLoggedToTheWelrazoCloud => _welrazoCloudManager.IsUserLoggedToTheWelrazoCloud;

        public WelrazoCloudBackupService(IWelrazoCloudManager welrazoCloudManager, IGenericTasksLauncher genericTasksLauncher,
            IBidirectionalWelrazoDataToDtoMapper bidirectionalWelrazoDataToDtoMapper, IMissingAudioTracksPicker missingAudioTracksPicker,
            IWelrazoPointsManager welrazoPointsManager, ILicenseManager licenseManager, IAnalyticsEventLogger analyticsEventLogger)
        {
            _welrazoCloudManager = welrazoCloudManager;
            _genericTasksLauncher = genericTasksLauncher;
            _bidirectionalWelrazoDataToDtoMapper = bidirectionalWelrazoDataToDtoMapper;
            _missingAudioTracksPicker = missingAudioTracksPicker;
            _welrazoPointsManager = welrazoPointsManager;
            _licenseManager = licenseManager;
            _analyticsEventLogger = analyticsEventLogger;
        }

        /// <summary>
        /// Tries to connect to Welrazo Cloud. Use this method at app launch to determine if logging process should be initialized.
        /// </summary>
        /// <returns>Returns <code>true</code> if connection succeeded, otherwise <code>false</code>.</returns>
        public async Task<bool> TryConnectToCloudInDialogAsync(RecentWelrazoCloudLogInOrigin recentWelrazoCloudLogInOrigin)
        {
            // The dialog's task has no return value, so this completion source carries the answer
            // out of it. It is awaited only after ShowAsync has returned.
            var result = new TaskCompletionSource<bool>();
            IProgressDialog cloudConnectingProgressDialog = DependencyResolver.GetProgressDialog();
            cloudConnectingProgressDialog.Title = AppResources.CloudBackupDialogTitle;
            cloudConnectingProgressDialog.IsCancelable = false;
            cloudConnectingProgressDialog.TaskToPerform = Task.Run(async () =>
            {
                cloudConnectingProgressDialog.SetProgressMessage(AppResources.CloudSyncProgressConnecting);
                // try to connect to Welrazo Cloud
                var cloudConnectionStatus = await _welrazoCloudManager.TryConnect().ConfigureAwait(false);
                // Only the three statuses below complete the source, and the dialog is not
                // cancelable, so the caller's result depends on TryConnect returning one of them.
                switch (cloudConnectionStatus)
                {
                    // Having no backup yet still counts as connected, because only the login
                    // matters here.
                    case CloudConnectionStatus.UserLoggedIn:
                    case CloudConnectionStatus.UserLoggedInButMissingBackup:
                        result.SetResult(true);
                        break;

                    case CloudConnectionStatus.ConnectionFailed:
                        await DialogHelpers.ShowSimpleMessageDialog(AppResources.Error, AppResources.CloudBackupFailed);
                        result.SetResult(false);
                        break;

                    // The screen that started the attempt is saved in settings before the account
                    // page opens, and false is returned because the user is not connected yet.
                    case CloudConnectionStatus.MissingWelrazoCloudAccountOrTokenExpired:
                        StaticValues.Settings.RecentWelrazoCloudLogInOrigin = recentWelrazoCloudLogInOrigin;
                        _genericTasksLauncher.OpenWebUri(CloudAccountUrl);
                        result.SetResult(false);
                        break;
                }
            });
            // The dialog is shown after its task has been assigned, and the result is read only
            // after ShowAsync completes.
            await cloudConnectingProgressDialog.ShowAsync();
            return await result.Task;
        }

        /// <summary>
        /// Determines whether the user has requested the cloud jwt token refresh.
        /// </summary>
        public async Task<bool> HasRequestedCloudJwtTokenRefreshAsync(RecentWelrazoCloudLogInOrigin recentWelrazoCloudLogInOrigin)
        {
            // try to connect to Welrazo Cloud
            var cloudConnectionStatus = await _welrazoCloudManager.TryConnect().ConfigureAwait(false);
            // Same status handling as the dialog version but silent: no progress dialog and no
            // error message. True means only that the account page was opened, not that a login
            // happened.
            switch (cloudConnectionStatus)
            {
                case CloudConnectionStatus.UserLoggedIn:
                    return false;

                case CloudConnectionStatus.UserLoggedInButMissingBackup:
                    return false;

                case CloudConnectionStatus.ConnectionFailed:
                    return false;

                case CloudConnectionStatus.MissingWelrazoCloudAccountOrTokenExpired:
                    StaticValues.Settings.RecentWelrazoCloudLogInOrigin = recentWelrazoCloudLogInOrigin;
                    _genericTasksLauncher.OpenWebUri(CloudAccountUrl);
                    return true;

                default:
                    return false;
            }
        }

        /// <summary>
        /// Gets the welrazo cloud account backups info.
        /// </summary>
        public Task<AccountBackupInfo> GetWelrazoCloudAccountBackupsInfo()
        {
            // Plain pass-through with no dialog, no guard flag and no license check.
            return _welrazoCloudManager.GetWelrazoCloudAccountBackupsInfo();
        }

        /// <summary>
        /// Overwrites the cloud backup with the local playlists after the user confirms a dialog
        /// that shows what the cloud holds now.
        /// </summary>
        public async Task UploadPlaylistsDataAsync(INavigation parentNavigation)
        {
            // A second tap during an upload does nothing. It gets no message and does not wait for
            // the running upload.
            if (_isInPlaylistsUploadProcess)
                return;

            // The license check runs before the flag is set, so a user without the feature never
            // leaves the flag stuck true.
            if (!await HasLicenseToBackupPlaylistsAndShowInfoDialogAsync(parentNavigation))
                return;

            _isInPlaylistsUploadProcess = true;
            IProgressDialog cloudUploadProgressDialog = DependencyResolver.GetProgressDialog();
            cloudUploadProgressDialog.Title = AppResources.CloudSynchronization;
            cloudUploadProgressDialog.IsCancelable = false;
            cloudUploadProgressDialog.TaskToPerform = Task.Run(async () =>
            {
                // check if the user have the saved backup and eventually show report with the dates of the latest versions of the data
                cloudUploadProgressDialog.SetProgressMessage(AppResources.CloudSyncProgressCheckingCloudData);
                // A null version info is treated as a failed request. The dialog work stops there,
                // and the flag is still cleared by the continuation below.
                CloudBackupVersionInfo cloudBackupVersionInfo = await _welrazoCloudManager.GetCloudBackupVersionInfo().ConfigureAwait(false);
                if (cloudBackupVersionInfo == null)
                {
                    await DialogHelpers.ShowSimpleMessageDialog(AppResources.Error, AppResources.CloudBackupFailed);
                    return;
                }

                // The user sees the current cloud backup's date and counts before agreeing to
                // replace it. Declining shows a cancelled message and uploads nothing.
                if (await DisplayCloudReplaceDialog(cloudBackupVersionInfo.CreationDate, cloudBackupVersionInfo.PlaylistsCount, cloudBackupVersionInfo.MetronomesCount))
                {
                    try
                    {
                        // map local data to dtos
                        cloudUploadProgressDialog.SetProgressMessage(AppResources.CloudSyncProgressPreparingForUpload);
                        // Playlists are read in depth and mapped in one pass. The mapper returns
                        // both the transfer data and the list of audio track paths it met.
                        var playlists = _welrazoCloudManager.DeepReadDatabasePlaylists();
                        var mappedLocalData = _bidirectionalWelrazoDataToDtoMapper.DeepMapLocalToDTO(playlists);
                        // upload backup and show result
                        cloudUploadProgressDialog.SetProgressMessage(AppResources.CloudSyncProgressUploadingPlaylistsData);
                        // Only WelrazoPlaylistsData is passed to the upload. AudioTracksFullPaths
                        // is used here just to decide whether the success message gets the extra
                        // audio-tracks note.
                        var res = await _welrazoCloudManager.UploadWelrazoBackup(mappedLocalData.WelrazoPlaylistsData).ConfigureAwait(false);
                        cloudUploadProgressDialog.SetProgressMessage(AppResources.CloudSyncProgressFinishing);
                        if (res)
                        {
                            await DialogHelpers.ShowSimpleMessageDialog(AppResources.Success,
                                AppResources.CloudSynchronizationSucceed + " " + (mappedLocalData.AudioTracksFullPaths.Any() ? AppResources.CloudSynchronizationSucceedAudioTracksInfo : string.Empty));
                        }
                        else
                        {
                            await DialogHelpers.ShowSimpleMessageDialog(AppResources.Error, AppResources.CloudBackupFailed);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception from reading, mapping or uploading ends in the same
                        // generic failure dialog as a false upload result. The exception is logged
                        // under the upload tag first.
                        await ex.LogException("WelrazoCloudUploadingBackup").ConfigureAwait(false);
                        await DialogHelpers.ShowSimpleMessageDialog(AppResources.Error, AppResources.CloudBackupFailed);
                    }
                }
                else
                {
                    await DialogHelpers.ShowSimpleMessageDialog(AppResources.OperationCanceled, AppResources.OperationCanceledDesc);
                }
            });

            // The continuation runs whether ShowAsync completes normally or faults, so the flag is
            // reset in both cases.
            await cloudUploadProgressDialog.ShowAsync()
                .ContinueWith(t =>
                {
                    if (_welrazoCloudManager != null)
                        _isInPlaylistsUploadProcess = false;
                });
        }

        /// <summary>
        /// Replaces the local playlists with the cloud backup after confirmation, then restores
        /// practice loops and audio tracks. The optional delegate lets the caller refresh its list
        /// right after the swap.
        /// </summary>
        public async Task DownloadPlaylistsDataAsync(INavigation parentNavigation, Action refreshPlaylistsDelegate = null)
        {
            if (_isInPlaylistsDownloadProcess)
                return;

            // Same license gate as the upload, checked before the flag is set.
            if (!await HasLicenseToBackupPlaylistsAndShowInfoDialogAsync(parentNavigation))
                return;

            _isInPlaylistsDownloadProcess = true;
            IProgressDialog cloudDownloadProgressDialog = DependencyResolver.GetProgressDialog();
            cloudDownloadProgressDialog.Title = AppResources.CloudSynchronization;
            cloudDownloadProgressDialog.IsCancelable = false;
            cloudDownloadProgressDialog.TaskToPerform = Task.Run(async () =>
            {
                // check if the user have the saved backup and eventually show report with the dates of the latest versions of the data
                cloudDownloadProgressDialog.SetProgressMessage(AppResources.CloudSyncProgressCheckingCloudData);
                CloudBackupVersionInfo cloudBackupVersionInfo = await _welrazoCloudManager.GetCloudBackupVersionInfo().ConfigureAwait(false);
                if (cloudBackupVersionInfo == null)
                {
                    await DialogHelpers.ShowSimpleMessageDialog(AppResources.Error, AppResources.CloudBackupFailed);
                    return;
                }

                // Version 0 is taken to mean the account has no backup yet. The user gets a
                // warning instead of being asked to replace local data with nothing.
                if (cloudBackupVersionInfo.Version == 0)
                {
                    await DialogHelpers.ShowSimpleMessageDialog(AppResources.Warning, AppResources.CloudEmptyError);
                    return;
                }

                // This dialog warns that the phone's data will be replaced, using the cloud
                // backup's date and counts, the reverse of the upload's warning.
                if (await DisplayPhoneReplaceDialog(cloudBackupVersionInfo.CreationDate, cloudBackupVersionInfo.PlaylistsCount, cloudBackupVersionInfo.MetronomesCount))
                {
                    // try to download backup and replace local data
                    cloudDownloadProgressDialog.SetProgressMessage(AppResources.CloudSyncProgressDownloadingPlaylistsData);
                    // A null download skips the whole local update and shows the failure dialog,
                    // so local data stays as it was.
                    var downloadedBackup = await _welrazoCloudManager.DownloadWelrazoBackup().ConfigureAwait(false);
                    if (downloadedBackup != null)
                    {
                        try
                        {
                            cloudDownloadProgressDialog.SetProgressMessage(AppResources.CloudSyncProgressUpdatingLocalData);
                            // The current local playlists are read before mapping, so the swap
                            // receives both the old set to replace and the restored set.
                            var playlists = _welrazoCloudManager.DeepReadDatabasePlaylists();
                            var restoredBackup = _bidirectionalWelrazoDataToDtoMapper.DeepMapDTOToLocal(downloadedBackup);
                            await _welrazoCloudManager.SwapLocalPlaylistsData(playlists, restoredBackup).ConfigureAwait(false);
                            // The refresh callback fires right after the swap, before any loops or
                            // audio are restored, so the list can update while the restore still
                            // runs.
                            refreshPlaylistsDelegate?.Invoke();

                            // refresh remaining data (sync practice loops and sync missing audio tracks)
                            await _missingAudioTracksPicker.DownloadMissingPracticeLoopsAsync(restoredBackup.SelectMany(p => p.Metronomes.Where(m => !string.IsNullOrEmpty(m.EncryptedLoopId))), progressMessage =>
                            {
                                cloudDownloadProgressDialog.SetProgressMessage(progressMessage);
                            }).ConfigureAwait(false);
                            // Only metronomes that have an audio track and no loop id reach the
                            // picker, so no metronome is handled by both restore steps.
                            await _missingAudioTracksPicker.TryPickMissingAudioTracks(restoredBackup.SelectMany(p => p.Metronomes.Where(m => m.HasAudioTrack() &&
                                string.IsNullOrEmpty(m.EncryptedLoopId)))).ConfigureAwait(false);

                            cloudDownloadProgressDialog.SetProgressMessage(AppResources.CloudSyncProgressFinishing);
                            await DialogHelpers.ShowSimpleMessageDialog(AppResources.Success, AppResources.CloudDownloadSucceed);
                        }
                        catch (Exception ex)
                        {
                            // A failure anywhere after the download, including in the swap or in
                            // either restore step, is logged and shown as one generic error.
                            // Nothing here undoes a swap that has already happened.
                            await ex.LogException("WelrazoCloudPersistingBackup").ConfigureAwait(false);
                            await DialogHelpers.ShowSimpleMessageDialog(AppResources.Error, AppResources.CloudBackupFailed);
                        }
                    }
                    else
                    {
                        await DialogHelpers.ShowSimpleMessageDialog(AppResources.Error, AppResources.CloudBackupFailed);
                    }
                }
                else
                {
                    await DialogHelpers.ShowSimpleMessageDialog(AppResources.OperationCanceled, AppResources.OperationCanceledDesc);
                }
            });

            await cloudDownloadProgressDialog.ShowAsync()
                .ContinueWith(t =>
                {
                    if (_welrazoCloudManager != null)
                        _isInPlaylistsDownloadProcess = false;
                });
        }

        /// <summary>
        /// Unlike the playlist operations, this has no license check, and it connects first so that
        /// login problems are handled before any points move.
        /// </summary>
        public async Task SynchronizeAchievementsWithWelrazoPointsAsync()
        {
            if (_isInAchievementsSyncingProcess)
                return;

            _isInAchievementsSyncingProcess = true;
            IProgressDialog cloudSyncProgressDialog = DependencyResolver.GetProgressDialog();
            cloudSyncProgressDialog.Title = AppResources.CloudBackupDialogTitle;
            cloudSyncProgressDialog.IsCancelable = false;
            cloudSyncProgressDialog.TaskToPerform = Task.Run(async () =>
            {
                // try to connect to Welrazo Cloud
                cloudSyncProgressDialog.SetProgressMessage(AppResources.CloudSyncProgressConnecting);
                // Both logged-in statuses allow the sync, because it does not need a playlist
                // backup.
                var cloudConnectionStatus = await _welrazoCloudManager.TryConnect().ConfigureAwait(false);
                if (cloudConnectionStatus == CloudConnectionStatus.UserLoggedIn
                    || cloudConnectionStatus == CloudConnectionStatus.UserLoggedInButMissingBackup)
                {
                    cloudSyncProgressDialog.SetProgressMessage(AppResources.AchievementsBrowserPointsSynchronization);
                    bool isSucceed = true;
                    try
                    {
                        // update user's Welrazo Points
                        var hasUploadedWelrazoPoints = await _welrazoCloudManager.UploadPendingSynchronizationWelrazoPoints(_welrazoPointsManager.GetPendingSynchronizationWelrazoPointsAmount());
                        var downloadedWelrazoPoints = await _welrazoCloudManager.DownloadWelrazoPoints();
                        if (hasUploadedWelrazoPoints && downloadedWelrazoPoints != null)
                        {
                            // The local pending amount is reset only after the cloud total is
                            // stored. A failed upload therefore keeps the pending points for the
                            // next attempt.
                            _welrazoPointsManager.UpdateCloudSynchronizedWelrazoPoints(downloadedWelrazoPoints.CloudUserWelrazoPoints);
                            _welrazoPointsManager.ResetPendingSynchronizationWelrazoPoints();

                            cloudSyncProgressDialog.SetProgressMessage(AppResources.AchievementsBrowserAchievementsSynchronization);
                            // sync achievements - upload and download operations
                            var achievementsToUpload = await _welrazoCloudManager.GetAchievementsToUpload();
                            var hasUploadedAchievements = await _welrazoCloudManager.UploadAchievements(achievementsToUpload);
                            var downloadedAchievements = await _welrazoCloudManager.DownloadAchievements();
                            if (hasUploadedAchievements && downloadedAchievements != null)
                            {
                                isSucceed = await _welrazoCloudManager.RefreshAchievements(downloadedAchievements);
                            }
                            else
                            {
                                isSucceed = false;
                            }

                        }
                        else
                        {
                            isSucceed = false;
                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception also marks the sync as failed, so the message below is the
                        // same whether the failure was reported or thrown.
                        isSucceed = false;
                        await ex.LogException("WelrazoCloudAchievementsSynchronization");
                    }

                    if (isSucceed)
                    {
                        await DialogHelpers.ShowSimpleMessageDialog(AppResources.Success, AppResources.AchievementsBrowserAchievementsSynchronizationSucceed);
                    }
                    else
                    {
                        await DialogHelpers.ShowSimpleMessageDialog(AppResources.Error, AppResources.CloudBackupFailed);
                    }
                }
                else if (cloudConnectionStatus == CloudConnectionStatus.ConnectionFailed)
                {
                    await DialogHelpers.ShowSimpleMessageDialog(AppResources.Error, AppResources.CloudBackupFailed);
                }
                else
                {
                    // user is not fully logged and does not have the verified e-mail address or does not have the account at all, so we need him to verify the subscription, by signing in or registering the account
                    StaticValues.Settings.RecentWelrazoCloudLogInOrigin = RecentWelrazoCloudLogInOrigin.Achievements;
                    _genericTasksLauncher.OpenWebUri(CloudAccountUrl);
                }
            });
            await cloudSyncProgressDialog.ShowAsync()
                .ContinueWith(t =>
                {
                    // This continuation clears the flag without the null check used by the other
                    // three.
                    _isInAchievementsSyncingProcess = false;
                });
        }

        /// <summary>
        /// Uploads pending practice chart entries in chunks, then pulls the cloud's entries back.
        /// No connection check or license check runs first, so failures show up as a false result
        /// or as an exception.
        /// </summary>
        public async Task SynchronizePracticeChartsAsync()
        {
            if (_isInPracticeChartsSyncingProcess)
                return;

            _isInPracticeChartsSyncingProcess = true;
            IProgressDialog cloudSyncProgressDialog = DependencyResolver.GetProgressDialog();
            cloudSyncProgressDialog.Title = AppResources.CloudSynchronization;
            cloudSyncProgressDialog.IsCancelable = false;
            cloudSyncProgressDialog.TaskToPerform = Task.Run(async () =>
            {
                // check if the user have the saved backup and eventually show report with the dates of the latest versions of the data
                cloudSyncProgressDialog.SetProgressMessage(AppResources.CloudSyncProgressCheckingCloudData);
                bool isSucceed = true;
                try
                {
                    int uploadedRecordsCount = 0;
                    // The total is read once, before the loop, and used as the denominator for
                    // every progress update.
                    int recordsToUploadCount = _welrazoCloudManager.GetPendingSynchronizationPracticeChartsEntriesCount();
                    // The first update reports progress for 0 uploaded entries, before any chunk
                    // is fetched.
                    cloudSyncProgressDialog.SetProgressMessage(string.Format(AppResources.CloudSyncChartProgressUploadingCharts, StaticHelpers.CalculateProgressPercentage(uploadedRecordsCount, recordsToUploadCount)));
                    var pendingSynchronizationDataChunk = await _welrazoCloudManager.GetPracticeChartsUploadChunk(CloudPracticeChartsExchangeChunkSize);
                    // The loop keeps no index of its own. It advances only through deleting
                    // uploaded entries before asking for the next chunk, and it ends when the
                    // manager returns null.
                    while (pendingSynchronizationDataChunk != null)
                    {
                        // update user's practice charts enties
                        var hasUploadedPracticeChartsChunk = await _welrazoCloudManager.UploadPendingSynchronizationPracticeChartsEntries(pendingSynchronizationDataChunk);
                        if (hasUploadedPracticeChartsChunk)
                        {
                            // if upload of the current chunk succeeds, then remove it from the SQLite database
                            var dates = pendingSynchronizationDataChunk.PracticeChartsEntries.Select(c => c.EntryPeriodDate).ToList();
                            uploadedRecordsCount += dates.Count;
                            // Entries are deleted only after their chunk uploads, so an
                            // interrupted sync leaves the rest pending for the next run.
                            await _welrazoCloudManager.DeleteRangeUploadedPendingSynchronizationPracticeChartsEntries(dates);
                        }
                        else
                        {
                            // A failed chunk stops the upload, but the download below still runs.
                            // The failure is kept, so a later successful refresh still reports
                            // the sync as failed.
                            isSucceed = false;
                            break;
                        }

                        cloudSyncProgressDialog.SetProgressMessage(string.Format(AppResources.CloudSyncChartProgressUploadingCharts, StaticHelpers.CalculateProgressPercentage(uploadedRecordsCount, recordsToUploadCount)));
                        pendingSynchronizationDataChunk = await _welrazoCloudManager.GetPracticeChartsUploadChunk(CloudPracticeChartsExchangeChunkSize);
                        // The 250 ms pause runs after each successful chunk, including the last
                        // one, before the loop checks for null.
                        await Task.Delay(250);
                    }

                    cloudSyncProgressDialog.SetProgressMessage(AppResources.CloudSyncChartProgressDownloadingCharts);
                    // The download runs even after a failed upload. A successful refresh cannot
                    // clear the earlier failure, because only false is ever written here.
                    var refreshResult = await _welrazoCloudManager.RefreshWelrazoCloudSynchronizedPracticeChartsEntries(CloudPracticeChartsExchangeChunkSize);
                    if (!refreshResult)
                    {
                        isSucceed = false;
                    }
                }
                catch (Exception ex)
                {
                    isSucceed = false;
                    // An exception skips any remaining upload chunks and the download, and still
                    // ends in the failure dialog.
                    await ex.LogException("WelrazoCloudPracticeChartsSynchronization");
                }

                if (isSucceed)
                {
                    await DialogHelpers.ShowSimpleMessageDialog(AppResources.Success, AppResources.CloudSynchronizationPracticeChartsSucceed);
                }
                else
                {
                    await DialogHelpers.ShowSimpleMessageDialog(AppResources.Error, AppResources.CloudBackupFailed);
                }
            });

            await cloudSyncProgressDialog.ShowAsync()
                .ContinueWith(t =>
                {
                    if (_welrazoCloudManager != null)
                        _isInPracticeChartsSyncingProcess = false;
                });
        }

        /// <summary>
        /// Deletes the cloud account after a yes/no prompt that shows the logged-in email. The
        /// user's local cloud data is wiped only after the server reports success, so a failed
        /// delete leaves the login in place.
        /// </summary>
        public async Task<bool> DeleteCurrentAccountAsync()
        {
            if (!await DialogHelpers.ShowYesNoMessageDialog(AppResources.AreYouSure,
                string.Format(AppResources.AreYouSureDeleteWelrazoCloudAccount, WelrazoCloudLoggedUserEmail)))
                return false;

            if (!await _welrazoCloudManager.DeleteCurrentAccountAsync().ConfigureAwait(false))
            {
                await DialogHelpers.ShowSimpleMessageDialog(AppResources.Error, AppResources.CloudBackupFailed);
                return false;
            }

            await _welrazoCloudManager.WipeLoggedUserDataAsync().ConfigureAwait(false);
            // True is returned only on this path. Declining the prompt and a server failure both
            // return false, and only the failure shows an error.
            await DialogHelpers.ShowSimpleMessageDialog(AppResources.Success, AppResources.OperationSucceed + ".");
            return true;
        }

        /// <summary>
        /// Returns false whenever the license lacks the feature, whatever the user picks in the
        /// dialog. The dialog's action opens the offline mode settings page and logs the analytics
        /// event for the missing-backup prompt.
        /// </summary>
        async Task<bool> HasLicenseToBackupPlaylistsAndShowInfoDialogAsync(INavigation navigation)
        {
            if (!_licenseManager.GetCurrentLicenseLimits().HasFeature(ProductFeatures.WelrazoCloudPlaylistsBackup))
            {
                await DialogHelpers.ShowCustomActionDialog(
                    AppResources.LicenseInfoDialogHeader,
                    AppResources.LicenseInfoMissingFeature,
                    AppResources.PagenameOfflineModeSettings,
                    async () =>
                    {
                        // Navigation happens before the analytics event is logged. If the
                        // navigation throws, the event is not recorded.
                        await NavigationHelper.NavigateOnce(navigation, new OfflineModeSettings());
                        _analyticsEventLogger.LogGetWelrazoPremiumDialogActionTapped(GetWelrazoPremiumPromptReason.MissingCloudBackupSupport);
                    });
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the warning that the cloud copy will be replaced. A missing date and zero counts
        /// each show as the None text, so a count of 3 prints "3" but 0 prints None. The "G" format
        /// gives a general date and time in the current culture.
        /// </summary>
        async Task<bool> DisplayCloudReplaceDialog(DateTime? backupVersionDate, int playlistsCount, int metronomesCount)
        {
            var desc = string.Format(AppResources.CloudSyncCloudWillBeReplaced,
                backupVersionDate.HasValue ? backupVersionDate.Value.ToString("G") : AppResources.None,
                playlistsCount > 0 ? playlistsCount.ToString() : AppResources.None,
                metronomesCount > 0 ? metronomesCount.ToString() : AppResources.None);
            return await DialogHelpers.ShowYesNoMessageDialog(AppResources.Warning, desc);
        }

        /// <summary>
        /// Same formatting as the cloud warning but with the text saying the phone's data will be
        /// replaced. Here the values describe the cloud backup that is about to overwrite local
        /// playlists.
        /// </summary>
        async Task<bool> DisplayPhoneReplaceDialog(DateTime? backupVersionDate, int playlistsCount, int metronomesCount)
        {
            var desc = string.Format(AppResources.CloudSyncPhoneWillBeReplaced,
                backupVersionDate.HasValue ? backupVersionDate.Value.ToString("G") : AppResources.None,
                playlistsCount > 0 ? playlistsCount.ToString() : AppResources.None,
                metronomesCount > 0 ? metronomesCount.ToString() : AppResources.None);
            return await DialogHelpers.ShowYesNoMessageDialog(AppResources.Warning, desc);
        }
    }
}
