/*
 * Drives the achievements browser page. It loads the stored achievement entries, builds one dialog
 * row view model per fixed achievement key for the repeatable tab, and walks the user through
 * claiming pending Welrazo point rewards in an animated dialog. The host page must call
 * OnHostPageAppearing, which sets up the dialog host, reloads entries, rebuilds rows when the list
 * is empty and opens the first pending claim; OnHostPageDisappearing disposes the dialog manager
 * and clears both lists. Pending claims wait in a queue ordered by reward, and each claim grants
 * points, versions and zeroes the stored entry, and logs analytics before the dialog advances or
 * closes. Sharing screenshots a row's grid into a temporary PNG, and cloud sync refreshes points
 * and rows once the backup service finishes.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Welrazo.Analytics.Engine;
using Welrazo.ApplicationPages.PracticeCharts;
using Welrazo.WelrazoCloud;
using Welrazo.Enums;
using Welrazo.ExceptionsReporting;
using Welrazo.Helpers;
using Welrazo.PracticeCharts.Engine;
using Welrazo.PracticeCharts.Models;
using Welrazo.PracticeCharts.Repositories;
using Welrazo.Strings;
using FormsHelper.Mvvm;
using Shared.FilePicker.Interfaces;
using Shared.PlatformComponents.GenericTasksLauncher.Interfaces;
using Xamarin.Forms;

namespace Welrazo.ViewModels.PracticeCharts
{
    public class AchievementsBrowserViewModel : ViewModelBase
    {
        /// <summary>
        /// Subdirectory under the share_temp root where screenshot PNGs for sharing are written.
        /// </summary>
        private const string ShareAchievementsTempRootSubDirectory = "achievements";
        /// <summary>
        /// Set by the constructor when the page opens right after a cloud login.
        /// OnHostPageAppearing consumes it once to greet the user and run a cloud sync, then resets
        /// it so later appearances skip that step.
        /// </summary>
        private bool _isWelrazoCloudLoginContinuation;
        /// <summary>
        /// Tab selection flags. RefreshAchievementsList builds rows only while the repeatable flag
        /// is set; when the one-time tab is selected the refresh assigns nothing, so the current
        /// rows stay.
        /// </summary>
        private bool _isRepeatableAchievementsSelected;
        private bool _isOneTimeAchievementsSelected;
        private IWelrazoPointsManager _welrazoPointsManager;
        private IAchievementsRepository _achievementsRepository;
        private IAchievementRewarder _achievementRewarder;
        private IAchievementDataProvider _achievementDataProvider;
        private IAchievementRequirementService _achievementRequirementService;
        private ISummedPracticeChartsRepository _summedPracticeChartsRepository;
        private AnimatedDialogs.StateManager.IAnimatedDialogStateManager _dialogStateManager;
        private ObservableCollection<AchievementBrowserDialogViewModel> _achievementDataRows;
        /// <summary>
        /// Rows still waiting for their reward claim. StartAchievementClaimingIfPending fills it in
        /// descending reward order and the claim commands drain it. It stays null until a pending
        /// claim has been found.
        /// </summary>
        private Queue<AchievementBrowserDialogViewModel> _pendingClaimAchievementDataRows;
        /// <summary>
        /// Snapshot of the stored entries, replaced on each RefreshAchievementEntries.
        /// FindAchievementEntry and the pending-claim scan both read from it.
        /// </summary>
        private List<AchievementEntry> _achievementEntires;

        /// <summary>
        /// Platform services are wrapped in thread-safe Lazy instances, so they are resolved on
        /// first use and not in the constructor.
        /// </summary>
        private Lazy<IGenericTasksLauncher> _genericTasksLauncher;
        private Lazy<IToastDisplayer> _toastDisplayer;
        private Lazy<IViewScreenshotTaker> _viewScreenshotTaker;
        private Lazy<ILocalFileManager> _localFileManager;
        private Lazy<IWelrazoCloudBackupService> _welrazoCloudBackupService;
        private Lazy<IAnalyticsEventLogger> _analyticsEventLogger;

        /// <summary>
        /// Blocks a second share from starting while one is running. It is reset after a successful
        /// share and in the catch block, and marked volatile because the share steps resume across
        /// awaits.
        /// </summary>
        private volatile bool _isInSharingProcess;

        private IGenericTasksLauncher GenericTasksLauncher => _genericTasksLauncher.Value;
        private IToastDisplayer ToastDisplayer => _toastDisplayer.Value;
        private IViewScreenshotTaker ViewScreenshotTaker => _viewScreenshotTaker.Value;
        private ILocalFileManager LocalFileManager => _localFileManager.Value;
        private IWelrazoCloudBackupService WelrazoCloudBackupService => _welrazoCloudBackupService.Value;
        private IAnalyticsEventLogger AnalyticsEventLogger => _analyticsEventLogger.Value;

        /// <summary>
        /// Read live from the points manager on every get; the view model raises a change notice
        /// for it after claims, after syncs and on appearing.
        /// </summary>
        public int WelrazoPoints => _welrazoPointsManager.GetCurrentWelrazoPointsAmount();

        public bool IsRepeatableAchievementsSelected
        {
            get => _isRepeatableAchievementsSelected;
            set
            {
                _isRepeatableAchievementsSelected = value;
                OnPropertyChanged(nameof(IsRepeatableAchievementsSelected));
            }
        }

        public bool IsOneTimeAchievementsSelected
        {
            get => _isOneTimeAchievementsSelected;
            set
            {
                _isOneTimeAchievementsSelected = value;
                OnPropertyChanged(nameof(IsOneTimeAchievementsSelected));
            }
        }

        public ObservableCollection<AchievementBrowserDialogViewModel> AchievementDataRows
        {
            get => _achievementDataRows;
            set
            {
                _achievementDataRows = value;
                OnPropertyChanged(nameof(AchievementDataRows));
            }
        }

        public ICommand BrowseRewardsTappedCommand { get; set; }
        public ICommand RepeatableTabTappedCommand { get; set; }
        public ICommand OneTimeTabTappedCommand { get; set; }
        public ICommand AchievementTappedCommand { get; set; }
        public ICommand AchievementDialogShareTappedCommand { get; set; }
        public ICommand AchievementClaimRewardTappedCommand { get; set; }
        public ICommand AchievementClaimAllRewardsTappedCommand { get; set; }
        public ICommand CloudSyncTappedCommand { get; set; }

        public INavigation Navigation { get; set; }

        /// <summary>
        /// Core services are resolved right away and the repeatable tab starts selected. The
        /// commands are bound to their handlers here so the dialog factory in OnHostPageAppearing
        /// can pass them on.
        /// </summary>
        public AchievementsBrowserViewModel(bool isWelrazoCloudLoginContinuation = false)
        {
            _isWelrazoCloudLoginContinuation = isWelrazoCloudLoginContinuation;

            _isRepeatableAchievementsSelected = true;
            _isOneTimeAchievementsSelected = false;
            _isInSharingProcess = false;

            _welrazoPointsManager = DependencyResolver.LocalGetWelrazoPointsManager();
            _achievementsRepository = DependencyResolver.LocalGetAchievementsRepository();
            _achievementRewarder = DependencyResolver.LocalGetAchievementRewarder();
            _achievementDataProvider = DependencyResolver.LocalGetAchievementDataProvider();
            _achievementRequirementService = DependencyResolver.LocalGetAchievementRequirementService();
            _summedPracticeChartsRepository = DependencyResolver.LocalGetSummedPracticeChartsRepository();
            _dialogStateManager = DependencyResolver.LocalGetAnimatedDialogStateManager();

            BrowseRewardsTappedCommand = new DelegateCommand(BrowseRewardsTapped);
            RepeatableTabTappedCommand = new DelegateCommand(RepeatableTabTapped);
            OneTimeTabTappedCommand = new DelegateCommand(OneTimeTabTapped);
            AchievementTappedCommand = new DelegateCommand(AchievementTapped);
            AchievementDialogShareTappedCommand = new DelegateCommand(AchievementDialogShareTapped);
            AchievementClaimRewardTappedCommand = new DelegateCommand(AchievementClaimRewardTapped);
            AchievementClaimAllRewardsTappedCommand = new DelegateCommand(AchievementClaimAllRewardsTapped);
            CloudSyncTappedCommand = new DelegateCommand(CloudSyncTapped);

            _genericTasksLauncher = new Lazy<IGenericTasksLauncher>(() => DependencyResolver.GetGenericTasksLauncher(), true);
            _toastDisplayer = new Lazy<IToastDisplayer>(() => DependencyResolver.GetToastDisplayer(), true);
            _viewScreenshotTaker = new Lazy<IViewScreenshotTaker>(() => DependencyResolver.GetViewScreenshotTaker(), true);
            _localFileManager = new Lazy<ILocalFileManager>(() => DependencyResolver.GetLocalFileManager(), true);
            _welrazoCloudBackupService = new Lazy<IWelrazoCloudBackupService>(() => DependencyResolver.LocalGetWelrazoCloudBackupService(), true);
            _analyticsEventLogger = new Lazy<IAnalyticsEventLogger>(() => DependencyResolver.GetAnalyticsEventLogger(), true);
        }

        public async Task OnHostPageAppearing()
        {
            // The factory hands the share and both claim commands to each dialog it creates, so
            // the dialog buttons route back to this view model.
            await _dialogStateManager.InitializeInCurrentGridRootPage(() => new AnimatedDialogs.PracticeCharts.AchievementBrowserDialog(AchievementDialogShareTappedCommand, AchievementClaimRewardTappedCommand, AchievementClaimAllRewardsTappedCommand));

            // Entries are loaded first because building rows looks each key up with
            // FindAchievementEntry. The list is empty on first appearance and after
            // OnHostPageDisappearing has cleared it, so rows are rebuilt in both cases.
            await RefreshAchievementEntries();
            if (AchievementDataRows == null || !AchievementDataRows.Any())
            {
                await RefreshAchievementsList();
            }

            // Runs only after both refreshes, because it matches entries that have pending claims
            // against the rows.
            StartAchievementClaimingIfPending();

            if (_isWelrazoCloudLoginContinuation)
            {
                await HandleWelrazoCloudUserLogin();
                _isWelrazoCloudLoginContinuation = false;
            }

            // Points may have changed since the page was last shown, so bindings are told to read
            // the value again.
            OnPropertyChanged(nameof(WelrazoPoints));
        }

        public void OnHostPageDisappearing()
        {
            // The dialog host is disposed and both lists are cleared, which makes the next
            // appearance rebuild everything.
            _dialogStateManager.Dispose();
            _achievementEntires?.Clear();
            _achievementDataRows?.Clear();
        }

        /// <summary>
        /// Returns true when the back press was used to close an open dialog, so the page stays.
        /// The other-claims counters are zeroed first; the pending queue itself is left as it is.
        /// </summary>
        public bool OnHostPageBackButtonPressed()
        {
            if (_dialogStateManager.IsDialogOpened)
            {
                ClearPendingAchievementClaims();
                _dialogStateManager.CloseDialog();
                return true;
            }

            return false;
        }

        private async void BrowseRewardsTapped(object obj)
        {
            if (Navigation != null)
            {
                await Welrazo.Helpers.NavigationHelper.NavigateOnce(Navigation, new AchievementRewardsPage(new AchievementRewardsViewModel(false)));
            }
        }

        private async void RepeatableTabTapped(object obj)
        {
            IsRepeatableAchievementsSelected = true;
            IsOneTimeAchievementsSelected = false;
            await RefreshAchievementsList();
        }

        private async void OneTimeTabTapped(object obj)
        {
            IsRepeatableAchievementsSelected = false;
            IsOneTimeAchievementsSelected = true;
            await RefreshAchievementsList();
        }

        /// <summary>
        /// Sets OtherAchievementsToClaimCount to zero on every loaded row. Nothing happens when the
        /// rows are null or empty.
        /// </summary>
        private void ClearPendingAchievementClaims()
        {
            if (_achievementDataRows?.Any() == true)
            {
                foreach (var achievementDataRow in _achievementDataRows)
                {
                    achievementDataRow.OtherAchievementsToClaimCount = 0;
                }
            }
        }

        /// <summary>
        /// Opens the claim dialog when any entry has PendingClaimCount above zero. For example,
        /// matching rows with rewards 20 and 50 are ordered 50 then 20, both get a count of 2 and
        /// both are enqueued, and the dialog opens on the 50 row with one row left in the queue.
        /// </summary>
        private void StartAchievementClaimingIfPending()
        {
            var achievementsToBeClaimed = _achievementEntires
                .Where(ae => ae.PendingClaimCount > 0)
                .ToList();

            if (achievementsToBeClaimed.Any())
            {
                // Keeps the rows whose key matches an entry with a pending claim, highest
                // WelrazoPointsReward first. The query is lazy and is evaluated again by each
                // enumeration.
                var dessrtedSourceRows = _achievementDataRows
                    .Where(dr => achievementsToBeClaimed.Any(achievement => achievement.Key == dr.Key))
                    .OrderByDescending(dr => dr.WelrazoPointsReward);

                _pendingClaimAchievementDataRows = new Queue<AchievementBrowserDialogViewModel>(achievementsToBeClaimed.Count);
                foreach (var dr in dessrtedSourceRows)
                {
                    // Count() enumerates the query again each time, so every row gets the total
                    // number of matching rows.
                    dr.OtherAchievementsToClaimCount = dessrtedSourceRows.Count();
                    _pendingClaimAchievementDataRows.Enqueue(dr);
                }

                // A pending entry with no matching row adds nothing to the queue, so this check
                // avoids dequeuing from an empty queue.
                if (_pendingClaimAchievementDataRows.Any())
                {
                    _dialogStateManager.OpenDialog(_pendingClaimAchievementDataRows.Dequeue());
                }
            }
        }

        private async Task RefreshAchievementEntries()
        {
            // ConfigureAwait(false) means the field assignment may happen off the UI thread.
            var achievementEntires = await _achievementsRepository.SelectAchievementEntries().ConfigureAwait(false);
            _achievementEntires = achievementEntires;
        }

        /// <summary>
        /// Builds the rows on a thread-pool task and only assigns them back on the main thread. The
        /// rows use nine fixed keys, in a fixed display order.
        /// </summary>
        private async Task RefreshAchievementsList()
        {
            await Task.Run(
                async () =>
                {
                    if (IsRepeatableAchievementsSelected)
                    {
                        // Today's period string at day resolution. The Sum values of all summed
                        // practice chart entries for that period are added up and passed to every
                        // row.
                        var currentDate = DateTime.Now.AsPeriodString(DateTimePeriodResolution.Day);
                        var todaySummedMinutes = (await _summedPracticeChartsRepository
                            .SelectSummedPracticeChartsEntriesDetailsForPeriod(currentDate).ConfigureAwait(false))
                            .Sum(pc => pc.Sum);

                        // Each row gets the requirement service, its name, description and image
                        // from the data provider, its point reward from the rewarder, its stored
                        // entry (null when none exists), today's sum, and a pending count of zero.
                        var achievementDataRows = new ObservableCollection<AchievementBrowserDialogViewModel>
                        {
                            new AchievementBrowserDialogViewModel(
                                _achievementRequirementService,
                                "PREP",
                                _achievementDataProvider.GetAchievementName("PREP"),
                                _achievementDataProvider.GetAchievementDescription("PREP"),
                                _achievementDataProvider.GetAchievementImage("PREP"),
                                _achievementRewarder.GetAchievementWelrazoPointsReward("PREP"),
                                FindAchievementEntry("PREP"),
                                todaySummedMinutes,
                                pendingClaimCount: 0),

                            new AchievementBrowserDialogViewModel(
                                _achievementRequirementService,
                                "WRMP",
                                _achievementDataProvider.GetAchievementName("WRMP"),
                                _achievementDataProvider.GetAchievementDescription("WRMP"),
                                _achievementDataProvider.GetAchievementImage("WRMP"),
                                _achievementRewarder.GetAchievementWelrazoPointsReward("WRMP"),
                                FindAchievementEntry("WRMP"),
                                todaySummedMinutes,
                                pendingClaimCount: 0),

                            new AchievementBrowserDialogViewModel(
                                _achievementRequirementService,
                                "TRNG",
                                _achievementDataProvider.GetAchievementName("TRNG"),
                                _achievementDataProvider.GetAchievementDescription("TRNG"),
                                _achievementDataProvider.GetAchievementImage("TRNG"),
                                _achievementRewarder.GetAchievementWelrazoPointsReward("TRNG"),
                                FindAchievementEntry("TRNG"),
                                todaySummedMinutes,
                                pendingClaimCount: 0),

                            new AchievementBrowserDialogViewModel(
                                _achievementRequirementService,
                                "GDTR",
                                _achievementDataProvider.GetAchievementName("GDTR"),
                                _achievementDataProvider.GetAchievementDescription("GDTR"),
                                _achievementDataProvider.GetAchievementImage("GDTR"),
                                _achievementRewarder.GetAchievementWelrazoPointsReward("GDTR"),
                                FindAchievementEntry("GDTR"),
                                todaySummedMinutes,
                                pendingClaimCount: 0),

                            new AchievementBrowserDialogViewModel(
                                _achievementRequirementService,
                                "PROD",
                                _achievementDataProvider.GetAchievementName("PROD"),
                                _achievementDataProvider.GetAchievementDescription("PROD"),
                                _achievementDataProvider.GetAchievementImage("PROD"),
                                _achievementRewarder.GetAchievementWelrazoPointsReward("PROD"),
                                FindAchievementEntry("PROD"),
                                todaySummedMinutes,
                                pendingClaimCount: 0),

                            new AchievementBrowserDialogViewModel(
                                _achievementRequirementService,
                                "MDNS",
                                _achievementDataProvider.GetAchievementName("MDNS"),
                                _achievementDataProvider.GetAchievementDescription("MDNS"),
                                _achievementDataProvider.GetAchievementImage("MDNS"),
                                _achievementRewarder.GetAchievementWelrazoPointsReward("MDNS"),
                                FindAchievementEntry("MDNS"),
                                todaySummedMinutes,
                                pendingClaimCount: 0),

                            new AchievementBrowserDialogViewModel(
                                _achievementRequirementService,
                                "RWRM",
                                _achievementDataProvider.GetAchievementName("RWRM"),
                                _achievementDataProvider.GetAchievementDescription("RWRM"),
                                _achievementDataProvider.GetAchievementImage("RWRM"),
                                _achievementRewarder.GetAchievementWelrazoPointsReward("RWRM"),
                                FindAchievementEntry("RWRM"),
                                todaySummedMinutes,
                                pendingClaimCount: 0),

                            new AchievementBrowserDialogViewModel(
                                _achievementRequirementService,
                                "RSYS",
                                _achievementDataProvider.GetAchievementName("RSYS"),
                                _achievementDataProvider.GetAchievementDescription("RSYS"),
                                _achievementDataProvider.GetAchievementImage("RSYS"),
                                _achievementRewarder.GetAchievementWelrazoPointsReward("RSYS"),
                                FindAchievementEntry("RSYS"),
                                todaySummedMinutes,
                                pendingClaimCount: 0),

                            new AchievementBrowserDialogViewModel(
                                _achievementRequirementService,
                                "RMAR",
                                _achievementDataProvider.GetAchievementName("RMAR"),
                                _achievementDataProvider.GetAchievementDescription("RMAR"),
                                _achievementDataProvider.GetAchievementImage("RMAR"),
                                _achievementRewarder.GetAchievementWelrazoPointsReward("RMAR"),
                                FindAchievementEntry("RMAR"),
                                todaySummedMinutes,
                                pendingClaimCount: 0),
                        };

                        // Assigning through the property on the main thread raises the change
                        // notice where bindings expect it.
                        await Device.InvokeOnMainThreadAsync(() => AchievementDataRows = achievementDataRows);
                    }
                }
            );
        }

        /// <summary>
        /// Returns null when entries are not loaded or no entry has the key; on duplicate keys the
        /// first match wins.
        /// </summary>
        private AchievementEntry FindAchievementEntry(string achievementKey)
        {
            return _achievementEntires?.FirstOrDefault(a => a.Key == achievementKey);
        }

        /// <summary>
        /// The command parameter is the tapped row, which becomes the dialog's binding context.
        /// </summary>
        private async void AchievementTapped(object obj)
        {
            if (obj is AchievementBrowserDialogViewModel tappedAchievementRow)
            {
                await _dialogStateManager.OpenDialog(tappedAchievementRow);
            }
        }

        /// <summary>
        /// The parameter is a tuple of the dialog's grid and its bound object. Any other parameter,
        /// or an object that is not a row, is ignored.
        /// </summary>
        private async void AchievementDialogShareTapped(object obj)
        {
            if (obj is ValueTuple<Grid, object> achievementRowTuple)
            {
                var (achievementRowGrid, achievementRow) = achievementRowTuple;
                var tappedAchievementRow = achievementRow as AchievementBrowserDialogViewModel;

                if (tappedAchievementRow != null)
                {
                    try
                    {
                        // A tap that arrives while a share is running is ignored without any
                        // message.
                        if (!_isInSharingProcess)
                        {
                            var visualElement = achievementRowGrid;

                            if (visualElement != null)
                            {
                                _isInSharingProcess = true;
                                // The screenshot background comes from the app resource
                                // "MetronomeDarkerFirst". Any exception in these steps lands in
                                // the catch, which resets the flag, logs the error and shows a
                                // toast.
                                var backgroundColor = (Color)Application.Current.Resources["MetronomeDarkerFirst"];

                                var rootDirectory = $"share_temp/{ShareAchievementsTempRootSubDirectory}";
                                // A tick-based file name makes each share write a new file.
                                var targetFileName = $"{DateTime.Now.Ticks}.png";
                                byte[] screenshotData = null;

                                // The watermark is shown on the main thread, and the 500 ms delay
                                // gives the layout time to render it before the capture.
                                await Device.InvokeOnMainThreadAsync(() => tappedAchievementRow.IsWatermarkVisible = true);
                                await Task.Delay(500);
                                await Device.InvokeOnMainThreadAsync(() => screenshotData = ViewScreenshotTaker.TakeScreenshot(visualElement, backgroundColor));
                                await LocalFileManager.CreateInternalTempDirectoryIfNotExistsAsync(rootDirectory);
                                await LocalFileManager.WriteInternalTempBinaryFileAsync(rootDirectory, targetFileName, screenshotData);
                                await Device.InvokeOnMainThreadAsync(() => tappedAchievementRow.IsWatermarkVisible = false);

                                // The file has already been written at this point. An empty or
                                // null capture throws so that the catch reports the failure.
                                if (screenshotData != null && screenshotData.Length > 0)
                                {
                                    GenericTasksLauncher.ShareTempFilesTask(
                                        shareSubject: "Welrazo",
                                        mimeType: "image/png",
                                        filesToShareFullPath: new List<string> { Path.Combine(rootDirectory, targetFileName) });
                                }
                                else
                                {
                                    throw new Exception("Chained awaits failed.");
                                }

                                _isInSharingProcess = false;
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        _isInSharingProcess = false;
                        await ex.LogException("ShareAchievements");
                        ToastDisplayer.ShowToast("Share unavailable.");
                    }
                }
            }
        }

        /// <summary>
        /// Claims the row shown in the dialog. It grants that key's reward with the row's pending
        /// count, persists the entry with the claim zeroed, logs the redemption and refreshes the
        /// points binding.
        /// </summary>
        private async void AchievementClaimRewardTapped(object obj)
        {
            if (obj is AchievementBrowserDialogViewModel claimedAchievementDataRow)
            {
                claimedAchievementDataRow.OtherAchievementsToClaimCount = 0;
                _achievementRewarder.GrantWelrazoPointsReward(claimedAchievementDataRow.Key, claimedAchievementDataRow.PendingClaimCount);
                await ZeroAchievementEntryPendingClaimCount(claimedAchievementDataRow.SourceAchievementEntry);
                LogAchievementRedeemedEvent(claimedAchievementDataRow.SourceAchievementEntry, claimedAchievementDataRow.PendingClaimCount);
                OnPropertyChanged(nameof(WelrazoPoints));

                // Shows the next queued row in the same dialog by swapping its binding context.
                // The counter becomes the rows left plus one; for example, with two queued rows,
                // one remains after the dequeue and the counter shows 2.
                if (_pendingClaimAchievementDataRows.Any())
                {
                    var pendingClaiming = _pendingClaimAchievementDataRows.Dequeue();
                    pendingClaiming.OtherAchievementsToClaimCount = _pendingClaimAchievementDataRows.Count + 1;
                    _dialogStateManager.ChangeBindingContext(pendingClaiming);
                }
                else
                {
                    // When the queue is empty, the pending-claims flag is cleared and the claim is
                    // broadcast. A toast asks users who are not logged in to the cloud to log in,
                    // and then the dialog closes.
                    NotifyAchievementsClaimed();

                    if (!WelrazoCloudBackupService.IsUserLoggedToTheWelrazoCloud)
                    {
                        ToastDisplayer.ShowToast(AppResources.AchievementsBrowserPointsGrantedLogInToCloud);
                    }

                    await _dialogStateManager.CloseDialog();
                }
            }
        }

        /// <summary>
        /// Claims the shown row if the parameter is one, then drains the queue and claims every
        /// remaining row the same way. The notification, the toast check and the close happen once
        /// at the end.
        /// </summary>
        private async void AchievementClaimAllRewardsTapped(object obj)
        {
            if (obj is AchievementBrowserDialogViewModel claimedAchievementDataRow)
            {
                claimedAchievementDataRow.OtherAchievementsToClaimCount = 0;
                _achievementRewarder.GrantWelrazoPointsReward(claimedAchievementDataRow.Key, claimedAchievementDataRow.PendingClaimCount);
                await ZeroAchievementEntryPendingClaimCount(claimedAchievementDataRow.SourceAchievementEntry);
                LogAchievementRedeemedEvent(claimedAchievementDataRow.SourceAchievementEntry, claimedAchievementDataRow.PendingClaimCount);
            }

            while (_pendingClaimAchievementDataRows.Any())
            {
                var pendingClaiming = _pendingClaimAchievementDataRows.Dequeue();
                pendingClaiming.OtherAchievementsToClaimCount = 0;
                _achievementRewarder.GrantWelrazoPointsReward(pendingClaiming.Key, pendingClaiming.PendingClaimCount);
                await ZeroAchievementEntryPendingClaimCount(pendingClaiming.SourceAchievementEntry);
                LogAchievementRedeemedEvent(pendingClaiming.SourceAchievementEntry, pendingClaiming.PendingClaimCount);
            }

            OnPropertyChanged(nameof(WelrazoPoints));
            NotifyAchievementsClaimed();

            if (!WelrazoCloudBackupService.IsUserLoggedToTheWelrazoCloud)
            {
                ToastDisplayer.ShowToast(AppResources.AchievementsBrowserPointsGrantedLogInToCloud);
            }

            await _dialogStateManager.CloseDialog();
        }

        /// <summary>
        /// Increments the entry's Version and zeroes its pending count before the repository
        /// update, so the stored record shows the claim; for example, version 3 is written as 4
        /// with count 0. The returned task is the repository update.
        /// </summary>
        private Task ZeroAchievementEntryPendingClaimCount(AchievementEntry achievementEntry)
        {
            achievementEntry.Version += 1;
            achievementEntry.PendingClaimCount = 0;
            return _achievementsRepository.UpdateAchievementEntry(achievementEntry);
        }

        private async void CloudSyncTapped(object obj)
        {
            await HandleCloudSync();
        }

        /// <summary>
        /// ContinueWith runs after the synchronization completes whatever its outcome. It then
        /// refreshes the points binding, reloads entries and rebuilds the rows.
        /// </summary>
        private async Task HandleCloudSync()
        {
            await WelrazoCloudBackupService.SynchronizeAchievementsWithWelrazoPointsAsync()
                .ContinueWith(async a =>
                {
                    OnPropertyChanged(nameof(WelrazoPoints));
                    await RefreshAchievementEntries();
                    await RefreshAchievementsList();
                });
        }

        /// <summary>
        /// Greets the logged-in user by email and then runs the same sync used by the cloud sync
        /// button.
        /// </summary>
        private async Task HandleWelrazoCloudUserLogin()
        {
            ToastDisplayer.ShowToast($"{AppResources.Welcome}, {WelrazoCloudBackupService.WelrazoCloudLoggedUserEmail}.");

            await HandleCloudSync();
        }

        /// <summary>
        /// Analytics failures are caught and logged, so a failure here does not interrupt a claim.
        /// The logging task is not awaited.
        /// </summary>
        private void LogAchievementRedeemedEvent(AchievementEntry achievementEntry, int stackedCount)
        {
            try
            {
                AnalyticsEventLogger.LogAchievementRedeemed(achievementEntry.ToFriendlyShortDescription(), stackedCount);
            }
            catch (Exception ex)
            {
                ex.LogException("AnalyticsReporting").ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Clears the static settings flag for pending claims and sends "OnAchievementsClaimed"
        /// through MessagingCenter with this view model as sender, so subscribers can react.
        /// </summary>
        private void NotifyAchievementsClaimed()
        {
            StaticValues.Settings.HasPendingClaimAchievements = false;
            MessagingCenter.Send(this, "OnAchievementsClaimed");
        }
    }
}
