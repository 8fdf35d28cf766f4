/*
 * Lists ad-free-time rewards priced in points and carries out a claim for the reward that was
 * tapped. When the host page appears, the list is built if it is empty, and a one-time greeting
 * toast is shown if the page was opened as a cloud login continuation. A tap checks the local
 * point balance and asks for confirmation. Unless the remaining offline time is near a fixed
 * value, it then starts HandleItemPurchase. That method runs a chain inside a non-cancelable
 * progress dialog: connect, sync points, sync achievements, ask the server about eligibility,
 * deduct the price and sync points again. It grants the hours only if every step succeeds, and a
 * volatile flag blocks a second claim while one is running.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ApiClient.DTO.WelrazoCloudBackups;
using Welrazo.WelrazoCloud;
using Welrazo.WelrazoCloud.Enums;
using Welrazo.Enums;
using Welrazo.ExceptionsReporting;
using Welrazo.Helpers;
using Welrazo.PracticeCharts.Engine;
using Welrazo.Strings;
using FormsHelper.Mvvm;
using Shared.NativeDialogs;
using Shared.NativeDialogs.Interfaces;
using Shared.PlatformComponents.GenericTasksLauncher.Interfaces;
using Xamarin.Forms;

namespace Welrazo.ViewModels.PracticeCharts
{
    public class AchievementRewardsViewModel : ViewModelBase
    {
        /// <summary>
        /// Set by the constructor and cleared after its first use in OnHostPageAppearing, so the
        /// greeting toast appears once.
        /// </summary>
        private bool _isWelrazoCloudLoginContinuation;
        /// <summary>
        /// Defaults to true, which is the only case RefreshRewardsList fills rows for.
        /// </summary>
        private bool _isAdFreeTimeRewardsSelected;
        private IWelrazoPointsManager _welrazoPointsManager;
        private IAchievementRewarder _achievementRewarder;
        /// <summary>
        /// These dependencies are resolved on first use, which can happen inside the background
        /// claim task. The isThreadSafe argument ensures only one instance is created even if two
        /// threads ask at once.
        /// </summary>
        private Lazy<IWelrazoCloudManager> _welrazoCloudManager;
        private Lazy<IGenericTasksLauncher> _genericTasksLauncher;
        private Lazy<IToastDisplayer> _toastDisplayer;
        private ObservableCollection<AchievementRewardViewModel> _achievementRewardDataRows = null;
        /// <summary>
        /// Volatile because it is set on the tap path and cleared in a continuation that can run on
        /// another thread.
        /// </summary>
        private volatile bool _isInRewardClaimingProcess;

        private IGenericTasksLauncher GenericTasksLauncher => _genericTasksLauncher.Value;
        private IWelrazoCloudManager WelrazoCloudManager => _welrazoCloudManager.Value;
        private IToastDisplayer ToastDisplayer => _toastDisplayer.Value;

        public bool IsAdFreeTimeRewardsSelected
        {
            get => _isAdFreeTimeRewardsSelected;
            set
            {
                _isAdFreeTimeRewardsSelected = value;
                OnPropertyChanged(nameof(IsAdFreeTimeRewardsSelected));
            }
        }

        public ObservableCollection<AchievementRewardViewModel> AchievementRewardDataRows
        {
            get => _achievementRewardDataRows;
            set
            {
                _achievementRewardDataRows = value;
                OnPropertyChanged(nameof(AchievementRewardDataRows));
            }
        }

        /// <summary>
        /// Read from the manager on every get. The claim continuation raises a notification for it
        /// so the shown balance updates.
        /// </summary>
        public int WelrazoPoints => _welrazoPointsManager.GetCurrentWelrazoPointsAmount();

        // Commands
        public ICommand RewardTappedCommand { get; set; }

        public AchievementRewardsViewModel(bool isWelrazoCloudLoginContinuation = false)
        {
            _isWelrazoCloudLoginContinuation = isWelrazoCloudLoginContinuation;
            _isAdFreeTimeRewardsSelected = true;
            _isInRewardClaimingProcess = false;

            // Unlike the lazy members, these two are resolved as soon as the view model is built.
            _welrazoPointsManager = DependencyResolver.LocalGetWelrazoPointsManager();
            _achievementRewarder = DependencyResolver.LocalGetAchievementRewarder();

            // The command parameter must be an AchievementRewardViewModel. Any other object is
            // ignored in RewardTapped.
            RewardTappedCommand = new DelegateCommand(RewardTapped);

            _genericTasksLauncher = new Lazy<IGenericTasksLauncher>(() => DependencyResolver.GetGenericTasksLauncher(), true);
            _welrazoCloudManager = new Lazy<IWelrazoCloudManager>(() => DependencyResolver.LocalGetWelrazoCloudManager(), true);
            _toastDisplayer = new Lazy<IToastDisplayer>(() => DependencyResolver.GetToastDisplayer(), true);
        }

        public async Task OnHostPageAppearing()
        {
            // Rows are only built when missing or empty, so returning to the page keeps the
            // existing list.
            if (AchievementRewardDataRows is null || !AchievementRewardDataRows.Any())
            {
                await RefreshRewardsList();
            }

            if (_isWelrazoCloudLoginContinuation)
            {
                DisplayWelrazoCloudUserLogin();
                _isWelrazoCloudLoginContinuation = false;
            }
        }

        private Task RefreshRewardsList()
        {
            // The rows are built on a thread pool thread. When ad-free rewards are not selected,
            // nothing is assigned and the current rows stay as they are.
            return Task.Run(() =>
            {
                if (IsAdFreeTimeRewardsSelected)
                {
                    // The three keys here must match the cases in AddAdFreeTimeReward; any other
                    // key makes it throw. Prices come from the rewarder by the same key.
                    AchievementRewardDataRows = new ObservableCollection<AchievementRewardViewModel>()
                    {
                        new AchievementRewardViewModel("AD010", "+ 10 h", AppResources.AchievementsRewardsExchangeAddFreeTime, _achievementRewarder.GetAchievementRewardWelrazoPointsPrice("AD010")),
                        new AchievementRewardViewModel("AD030", "+ 30 h", AppResources.AchievementsRewardsExchangeAddFreeTime, _achievementRewarder.GetAchievementRewardWelrazoPointsPrice("AD030")),
                        new AchievementRewardViewModel("AD100", "+ 100 h", AppResources.AchievementsRewardsExchangeAddFreeTime, _achievementRewarder.GetAchievementRewardWelrazoPointsPrice("AD100")),
                    };
                }
            });
        }

        private async void RewardTapped(object obj)
        {
            if (obj is AchievementRewardViewModel tappedReward)
            {
                // This is a local pre-check only: a balance of 120 against a price of 100
                // continues, while 80 shows the not-enough-points dialog. The server makes the
                // final eligibility decision later.
                if (_welrazoPointsManager.GetCurrentWelrazoPointsAmount() >= tappedReward.WelrazoPointsPrice)
                {
                    if (await DialogHelpers.ShowYesNoMessageDialog(AppResources.AreYouSure, String.Format(AppResources.AchievementsRewardsAreYouSure, tappedReward.WelrazoPointsPrice)))
                    {
                        // When StaticHelpers.IsIntNearby reports the remaining offline seconds as
                        // within 3600 * 1000 of 39999600, the claim is refused with a
                        // not-available dialog and nothing is bought.
                        if (StaticHelpers.IsIntNearby(StaticValues.Settings.RemainingOfflineTimeSeconds, 39999600, 3600 * 1000))
                        {
                            await DialogHelpers.ShowSimpleMessageDialog(AppResources.AchievementsRewardsAdFreeTimeNotAvailableHeader, AppResources.AchievementsRewardsAdFreeTimeNotAvailableDescription);
                        }
                        else
                        {
                            await HandleItemPurchase(tappedReward.Key);
                        }
                    }
                }
                else
                {
                    await DialogHelpers.ShowSimpleMessageDialog(AppResources.AchievementRewardsNotEnoughPointsHeader, AppResources.AchievementRewardsNotEnoughPointsDescription);
                }
            }
        }

        private async Task HandleItemPurchase(string rewardKey)
        {
            // The flag is set before the first await, so a second tap during a claim returns at
            // once. It is cleared only in the continuation after the dialog completes.
            if (!_isInRewardClaimingProcess)
            {
                _isInRewardClaimingProcess = true;
                IProgressDialog cloudConnectingProgressDialog = DependencyResolver.GetProgressDialog();
                cloudConnectingProgressDialog.Title = AppResources.AchievementRewardsClaiming;
                // With cancellation turned off, the user cannot leave the chain halfway through.
                cloudConnectingProgressDialog.IsCancelable = false;
                // The whole claim chain is built as one task and handed to the progress dialog
                // before it is shown.
                cloudConnectingProgressDialog.TaskToPerform = Task.Run(async () =>
                {
                    cloudConnectingProgressDialog.SetProgressMessage(AppResources.CloudSyncProgressConnecting);
                    // ConfigureAwait(false) means the later steps may continue on a thread pool
                    // thread rather than the captured context.
                    CloudConnectionStatus connectionStatus = await WelrazoCloudManager.TryConnect().ConfigureAwait(false);
                    // Both logged-in states go ahead. A missing backup does not block a claim.
                    if (connectionStatus == CloudConnectionStatus.UserLoggedIn || connectionStatus == CloudConnectionStatus.UserLoggedInButMissingBackup)
                    {
                        // Synchronizing points, fetching achievements
                        cloudConnectingProgressDialog.SetProgressMessage(AppResources.AchievementsBrowserPointsSynchronization);
                        bool isSucceed = true;
                        try
                        {
                            // Synchronizing Welrazo Points
                            bool hasUploadedWelrazoPoints = await WelrazoCloudManager.UploadPendingSynchronizationWelrazoPoints(_welrazoPointsManager.GetPendingSynchronizationWelrazoPointsAmount());
                            WelrazoPointsDTO downloadedWelrazoPoints = await WelrazoCloudManager.DownloadWelrazoPoints();
                            if (hasUploadedWelrazoPoints && downloadedWelrazoPoints != null)
                            {
                                _welrazoPointsManager.UpdateCloudSynchronizedWelrazoPoints(downloadedWelrazoPoints.CloudUserWelrazoPoints);
                                _welrazoPointsManager.ResetPendingSynchronizationWelrazoPoints();

                                // Synchronizing achievements
                                cloudConnectingProgressDialog.SetProgressMessage(AppResources.AchievementsBrowserAchievementsSynchronization);
                                // Achievements follow the same pattern: upload local ones,
                                // download the server set, and refresh local state only when both
                                // steps succeed.
                                AchievementsDTO achievementsToUpload = await WelrazoCloudManager.GetAchievementsToUpload();
                                bool hasUploadedAchievements = await WelrazoCloudManager.UploadAchievements(achievementsToUpload);
                                AchievementsDTO downloadedAchievements = await WelrazoCloudManager.DownloadAchievements();
                                if (hasUploadedAchievements && downloadedAchievements != null)
                                {
                                    await WelrazoCloudManager.RefreshAchievements(downloadedAchievements);

                                    // Verifying eligibility
                                    cloudConnectingProgressDialog.SetProgressMessage(AppResources.AchievementRewardsRewardVerification);
                                    // Eligibility comes from the server, not the local balance. A
                                    // refusal shows the not-enough-points dialog and marks the
                                    // claim as failed.
                                    bool isRewardEligible = await WelrazoCloudManager.GetAchievementRewardEligibility(rewardKey);
                                    if (isRewardEligible)
                                    {
                                        // Claiming reward
                                        cloudConnectingProgressDialog.SetProgressMessage(AppResources.AchievementRewardsRewardClaiming);
                                        // The price is passed as a negative amount to
                                        // AddWelrazoPoints; a price of 300 becomes
                                        // AddWelrazoPoints(-300). The upload that follows sends
                                        // the manager's pending synchronization amount.
                                        SubtractPendingSynchronizationWelrazoPoints(_achievementRewarder.GetAchievementRewardWelrazoPointsPrice(rewardKey));
                                        bool hasUploadedWelrazoPointsAfterClaimingRewards = await WelrazoCloudManager.UploadPendingSynchronizationWelrazoPoints(_welrazoPointsManager.GetPendingSynchronizationWelrazoPointsAmount());
                                        WelrazoPointsDTO downloadedWelrazoPointsAfterClaimingRewards = await WelrazoCloudManager.DownloadWelrazoPoints();
                                        if (hasUploadedWelrazoPointsAfterClaimingRewards && downloadedWelrazoPointsAfterClaimingRewards != null)
                                        {
                                            _welrazoPointsManager.UpdateCloudSynchronizedWelrazoPoints(downloadedWelrazoPointsAfterClaimingRewards.CloudUserWelrazoPoints);
                                            _welrazoPointsManager.ResetPendingSynchronizationWelrazoPoints();
                                            isSucceed = true;
                                        }
                                        else
                                        {
                                            isSucceed = false;
                                        }
                                    }
                                    else
                                    {
                                        await DialogHelpers.ShowSimpleMessageDialog(AppResources.AchievementRewardsNotEnoughPointsHeader, AppResources.AchievementRewardsNotEnoughPointsDescription);
                                        isSucceed = false;
                                    }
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
                            isSucceed = false;
                            await ex.LogException("WelrazoCloudRewardClaiming");
                        }

                        // Hours are added only after every step of the chain has succeeded.
                        if (isSucceed)
                        {
                            int addedFreeTimeHours = AddAdFreeTimeReward(rewardKey);
                            await DialogHelpers.ShowSimpleMessageDialog(AppResources.Success, string.Format(AppResources.AchievementRewardsClaimSucceed, addedFreeTimeHours));
                        }
                        else
                        {
                            await DialogHelpers.ShowSimpleMessageDialog(AppResources.Error, AppResources.AchievementRewardsClaimFailed);
                        }
                    }
                    else if (connectionStatus == CloudConnectionStatus.ConnectionFailed)
                    {
                        await DialogHelpers.ShowSimpleMessageDialog(AppResources.Error, AppResources.AchievementRewardsClaimFailed);
                    }
                    else if (await DialogHelpers.ShowYesNoMessageDialog(AppResources.AchievementRewardsCloudRequiredHeader, AppResources.AchievementRewardsCloudRequiredDescription))
                    {
                        StaticValues.Settings.RecentWelrazoCloudLogInOrigin = RecentWelrazoCloudLogInOrigin.Rewards;
                        GenericTasksLauncher.OpenWebUri("https://cloud.example");
                    }
                });

                // ContinueWith with no options runs whether the dialog task succeeded, faulted or
                // was cancelled. That ensures the flag is always cleared and the balance binding
                // refreshed.
                await cloudConnectingProgressDialog.ShowAsync().ContinueWith(_ =>
                {
                    _isInRewardClaimingProcess = false;
                    OnPropertyChanged(nameof(WelrazoPoints));
                });
            }
        }

        private void SubtractPendingSynchronizationWelrazoPoints(int welrazoPoints)
        {
            _welrazoPointsManager.AddWelrazoPoints(-welrazoPoints);
        }

        /// <summary>
        /// Each known key maps to a fixed number of hours, and any other key throws before the
        /// settings are touched.
        /// </summary>
        private int AddAdFreeTimeReward(string rewardKey)
        {
            int hours = 0;
            switch (rewardKey)
            {
                case "AD010": hours = 10; break;
                case "AD030": hours = 30; break;
                case "AD100": hours = 100; break;
                default: throw new ArgumentException("Incorrect reward key in AddAdFreeTimeReward: " + rewardKey);
            }

            // The hours are added as seconds: AD030 gives 30 * 3600 = 108000 seconds on top of the
            // current remaining time.
            StaticValues.Settings.RemainingOfflineTimeSeconds += 3600 * hours;

            return hours;
        }

        private void DisplayWelrazoCloudUserLogin()
        {
            // The toast greets the user with the email the cloud manager reports for the logged-in
            // account.
            ToastDisplayer.ShowToast(AppResources.Welcome + ", " + WelrazoCloudManager.WelrazoCloudLoggedUserEmail + ".");
        }
    }

    /// <summary>
    /// A read-only row for the rewards list. Key is the value used for the price lookup, the
    /// eligibility check and the hours mapping.
    /// </summary>
    public class AchievementRewardViewModel : ViewModelBase
    {
        public string Key { get; }
        public string Name { get; }
        public string Description { get; }
        public int WelrazoPointsPrice { get; }

        public AchievementRewardViewModel(string key, string name, string description, int welrazoPointsPrice)
        {
            Key = key;
            Name = name;
            Description = description;
            WelrazoPointsPrice = welrazoPointsPrice;
        }
    }
}
