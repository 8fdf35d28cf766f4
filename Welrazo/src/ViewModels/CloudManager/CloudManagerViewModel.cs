/*
 * Backs a cloud backup management page. It shows the signed-in account's email, the synchronized
 * point count, playlist and metronome counts, and three synchronization dates, and it offers
 * commands that run synchronization or account deletion through the backup service. The host page
 * must call OnHostPageAppearing when it appears, and that call either leaves the page when a token
 * refresh was requested or loads the backup summary. Each synchronization handler calls the
 * service and then reloads the same summary, so the shown values follow the server after the
 * action.
 */
namespace Welrazo.ViewModels.CloudManager
{
    using global::FormsHelper.Mvvm;
    using Welrazo.WelrazoCloud;
    using Welrazo.Enums;
    using Welrazo.Strings;
    using Welrazo.Helpers;
    using System;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Xamarin.Forms;

    public class CloudManagerViewModel :
        ViewModelBase
    {
        /// <summary>
        /// Navigation of the host page, used to pop the page on exit paths and also handed to the
        /// playlist upload call.
        /// </summary>
        private readonly INavigation _navigation;
        /// <summary>
        /// Obtained from the resolver in the constructor rather than passed in; all server work in
        /// this class goes through it.
        /// </summary>
        private readonly IWelrazoCloudBackupService _welrazoCloudBackupService;
        private bool _hasLoaded;
        private int _synchronizedWelrazoPoints;
        private DateTime? _achievementsSynchronizationDate;
        private int _playlistsCount;
        private int _metronomesCount;
        private DateTime? _playlistsSynchronizationDate;
        private DateTime? _practiceChartsSynchronizationDate;

        /// <summary>
        /// Cleared at the start of OnHostPageAppearing and set again after the summary load
        /// returns, so it stays false only on the token refresh path; after a failed summary load
        /// it still becomes true.
        /// </summary>
        public bool HasLoaded
        {
            get => _hasLoaded;
            set
            {
                _hasLoaded = value;
                OnPropertyChanged(nameof(HasLoaded));
            }
        }

        /// <summary>
        /// Read from the service on every get; this class raises no change notification for it.
        /// </summary>
        public string WelrazoCloudLoggedUserEmail => _welrazoCloudBackupService.WelrazoCloudLoggedUserEmail;

        public int SynchronizedWelrazoPoints
        {
            get => _synchronizedWelrazoPoints;
            set
            {
                _synchronizedWelrazoPoints = value;
                OnPropertyChanged(nameof(SynchronizedWelrazoPoints));
            }
        }

        /// <summary>
        /// Also raises change for the formatted text, because that property has no field of its own
        /// and is computed from this one.
        /// </summary>
        public DateTime? AchievementsSynchronizationDate
        {
            get => _achievementsSynchronizationDate;
            set
            {
                _achievementsSynchronizationDate = value;
                OnPropertyChanged(nameof(AchievementsSynchronizationDate));
                OnPropertyChanged(nameof(AchievementsSynchronizationDateFormatted));
            }
        }

        /// <summary>
        /// Shows the localized None text when no date is known; otherwise ToShortDateString follows
        /// the current culture, so the layout depends on the device settings.
        /// </summary>
        public string AchievementsSynchronizationDateFormatted
        {
            get
            {
                if (AchievementsSynchronizationDate == null)
                    return AppResources.None;
                else
                    return AchievementsSynchronizationDate.Value.ToShortDateString();
            }
        }

        public int PlaylistsCount
        {
            get => _playlistsCount;
            set
            {
                _playlistsCount = value;
                OnPropertyChanged(nameof(PlaylistsCount));
            }
        }

        public int MetronomesCount
        {
            get => _metronomesCount;
            set
            {
                _metronomesCount = value;
                OnPropertyChanged(nameof(MetronomesCount));
            }
        }

        /// <summary>
        /// Same pairing with its formatted text as the achievements date.
        /// </summary>
        public DateTime? PlaylistsSynchronizationDate
        {
            get => _playlistsSynchronizationDate;
            set
            {
                _playlistsSynchronizationDate = value;
                OnPropertyChanged(nameof(PlaylistsSynchronizationDate));
                OnPropertyChanged(nameof(PlaylistsSynchronizationDateFormatted));
            }
        }

        public string PlaylistsSynchronizationDateFormatted
        {
            get
            {
                if (PlaylistsSynchronizationDate == null)
                    return AppResources.None;
                else
                    return PlaylistsSynchronizationDate.Value.ToShortDateString();
            }
        }

        /// <summary>
        /// Same pairing with its formatted text as the achievements date.
        /// </summary>
        public DateTime? PracticeChartsSynchronizationDate
        {
            get => _practiceChartsSynchronizationDate;
            set
            {
                _practiceChartsSynchronizationDate = value;
                OnPropertyChanged(nameof(PracticeChartsSynchronizationDate));
                OnPropertyChanged(nameof(PracticeChartsSynchronizationDateFormatted));
            }
        }

        public string PracticeChartsSynchronizationDateFormatted
        {
            get
            {
                if (PracticeChartsSynchronizationDate == null)
                    return AppResources.None;
                else
                    return PracticeChartsSynchronizationDate.Value.ToShortDateString();
            }
        }

        /// <summary>
        /// Bound from the view; each command is created once in the constructor and wraps one
        /// private handler below.
        /// </summary>
        public ICommand SynchronizeAllCommand { get; set; }
        public ICommand SynchronizeAchievementsCommand { get; set; }
        public ICommand UploadPlaylistsCommand { get; set; }
        public ICommand SynchronizePracticeChartsCommand { get; set; }
        public ICommand DeleteWelrazoCloudAccountCommand { get; set; }

        public CloudManagerViewModel(
            INavigation navigation)
        {
            _navigation = navigation;
            _welrazoCloudBackupService = DependencyResolver.LocalGetWelrazoCloudBackupService();

            SynchronizeAllCommand = new DelegateCommand(SynchronizeAll);
            SynchronizeAchievementsCommand = new DelegateCommand(SynchronizeAchievements);
            UploadPlaylistsCommand = new DelegateCommand(UploadPlaylists);
            SynchronizePracticeChartsCommand = new DelegateCommand(SynchronizePracticeCharts);
            DeleteWelrazoCloudAccountCommand = new DelegateCommand(DeleteWelrazoCloudAccount);
        }

        /// <summary>
        /// If the service reports a requested token refresh for the cloud manager origin, the page
        /// is popped and nothing is loaded; otherwise the summary is fetched before HasLoaded turns
        /// true.
        /// </summary>
        public async Task OnHostPageAppearing()
        {
            HasLoaded = false;

            if (await _welrazoCloudBackupService.HasRequestedCloudJwtTokenRefreshAsync(
                RecentWelrazoCloudLogInOrigin.WelrazoCloudManager))
            {
                await _navigation.PopAsync(true);
                return;
            }

            await RefreshAccountBackupInfo();

            HasLoaded = true;
        }

        /// <summary>
        /// Fetches the account summary. A null result counts as a connection failure, so the error
        /// dialog is awaited first and the page is popped after it. The appearing path and four of
        /// the command handlers reuse this method.
        /// </summary>
        private async Task RefreshAccountBackupInfo()
        {
            var accountBackupInfo = await _welrazoCloudBackupService.GetWelrazoCloudAccountBackupsInfo();

            if (accountBackupInfo == null)
            {
                await DialogHelpers.ShowSimpleMessageDialog(AppResources.Error, AppResources.PleaseCheckYourInternetConnection);
                await _navigation.PopAsync(true);
                return;
            }

            await ExtractAccountBackupInfo(accountBackupInfo);
        }

        /// <summary>
        /// Copies the sections in a fixed order: achievements, playlists, practice charts. At the
        /// first null section it returns the error dialog's task and stops, so a missing playlists
        /// section leaves the achievements values updated while the counts and both later dates
        /// keep what they held before. When all three sections are present it returns a completed
        /// task.
        /// </summary>
        private Task ExtractAccountBackupInfo(
            Welrazo.WelrazoCloud.Models.AccountBackupInfo accountBackupInfo)
        {
            // Achievements
            if (accountBackupInfo.AchievementsBackupInfo == null)
            {
                return DialogHelpers.ShowSimpleMessageDialog(AppResources.Error, AppResources.PleaseCheckYourInternetConnection);
            }

            SynchronizedWelrazoPoints = accountBackupInfo.AchievementsBackupInfo.SynchronizedWelrazoPoints;
            AchievementsSynchronizationDate = accountBackupInfo.AchievementsBackupInfo.ModificationDate;

            // Playlists
            if (accountBackupInfo.PlaylistsBackupInfo == null)
            {
                return DialogHelpers.ShowSimpleMessageDialog(AppResources.Error, AppResources.PleaseCheckYourInternetConnection);
            }

            PlaylistsCount = accountBackupInfo.PlaylistsBackupInfo.PlaylistsCount;
            MetronomesCount = accountBackupInfo.PlaylistsBackupInfo.MetronomesCount;
            PlaylistsSynchronizationDate = accountBackupInfo.PlaylistsBackupInfo.ModificationDate;

            // Practice Charts
            if (accountBackupInfo.PracticeChartsBackupInfo == null)
            {
                return DialogHelpers.ShowSimpleMessageDialog(AppResources.Error, AppResources.PleaseCheckYourInternetConnection);
            }

            PracticeChartsSynchronizationDate = accountBackupInfo.PracticeChartsBackupInfo.ModificationDate;
            
            return Task.CompletedTask;
        }

        /// <summary>
        /// Runs achievements, practice charts and playlist upload one after another, then reloads
        /// the summary once. Being an async void command handler, its caller does not wait for it.
        /// </summary>
        private async void SynchronizeAll(object obj)
        {
            await _welrazoCloudBackupService.SynchronizeAchievementsWithWelrazoPointsAsync();
            await _welrazoCloudBackupService.SynchronizePracticeChartsAsync();
            await _welrazoCloudBackupService.UploadPlaylistsDataAsync(_navigation);

            await RefreshAccountBackupInfo();
        }

        private async void SynchronizeAchievements(object obj)
        {
            await _welrazoCloudBackupService.SynchronizeAchievementsWithWelrazoPointsAsync();
            await RefreshAccountBackupInfo();
        }

        /// <summary>
        /// Passes the page navigation to the upload call, then reloads the summary.
        /// </summary>
        private async void UploadPlaylists(object obj)
        {
            await _welrazoCloudBackupService.UploadPlaylistsDataAsync(_navigation);
            await RefreshAccountBackupInfo();
        }

        private async void SynchronizePracticeCharts(object obj)
        {
            await _welrazoCloudBackupService.SynchronizePracticeChartsAsync();
            await RefreshAccountBackupInfo();
        }

        /// <summary>
        /// Pops the page only when the service reports true; otherwise the page stays and no
        /// summary reload happens.
        /// </summary>
        private async void DeleteWelrazoCloudAccount(object obj)
        {
            if (await _welrazoCloudBackupService.DeleteCurrentAccountAsync())
            {
                await _navigation.PopAsync(true);
            }
        }
    }
}
