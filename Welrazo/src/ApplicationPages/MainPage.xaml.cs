/*
 * Hosts the app's root master-detail layout: a menu pane, plus a navigation stack that wraps a tab
 * host, with all of them bound to one metronome view model. It subscribes to the app's sleep and
 * resume events to save settings, release and rebuild engines and toggle screen sleep, mostly on
 * iOS. Each time the page disappears, it schedules or cancels the practice reminder. When
 * TerminateApp has set the termination flag, disappearing also saves, stops and disposes the
 * metronome and then asks the host process to end. Back presses close the menu or an open dialog
 * before the default handling runs, and each appearance may show a license notice or a rating
 * prompt.
 */
using Welrazo.ApplicationPages.Metronomes;
using Welrazo.Helpers;
using Welrazo.Interfaces;
using Welrazo.ViewModels;
using Shared.NativeDialogs.Interfaces;
using Shared.PlatformComponents.ScreenSleepManager.Interfaces;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.ApplicationPages
{
	// Learn more about making custom code visible in the Xamarin.Forms previewer
	// by visiting https://aka.ms/xamarinforms-previewer
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MainPage : MasterDetailPage, IDetailsPartNavigator
    {
        /// <summary>
        /// Maps onto IsPresented, the Xamarin.Forms flag that controls whether the master pane is
        /// shown.
        /// </summary>
        public bool IsHamburgerOpened { get => IsPresented; set => IsPresented = value; }
        /// <summary>
        /// If Detail is not a NavigationPage, the cast yields null and Detail itself is returned;
        /// otherwise the page on top of its stack is returned.
        /// </summary>
        public Page CurrentPage => (Detail as NavigationPage)?.CurrentPage ?? Detail;

        /// <summary>
        /// RestartDetails replaces this field, so the event handlers use the newest instance, while
        /// this page and the master pane keep the binding context set in the constructor.
        /// </summary>
        private MetronomePageViewModel _viewModel;
        private MasterPart _masterPage;
        private readonly App _currentApp;
        private readonly IScreenSleepManager _screenManager;
        /// <summary>
        /// Set only by TerminateApp and cleared in OnAppearing, so an ordinary disappearance never
        /// ends the process.
        /// </summary>
        private bool _isTerminatingProcess;
        private MetronomeTabsPage _tabHost;
        private Page _detailsPage;

        public MainPage()
        {
            InitializeComponent();

            // Requires the running application to be App, because the subscriptions below
            // dereference the result without a null check.
            _currentApp = Application.Current as App;
            _currentApp.OnAppSleep += CurrentApp_OnAppSleep;
            _currentApp.OnAppResume += CurrentApp_OnAppResume;
            _screenManager = DependencyResolver.GetScreenSleepManager();

            // The view model receives this page as its navigator, through IDetailsPartNavigator.
            _viewModel = ViewModelFactory.GetViewModel<MetronomePageViewModel>(this);

            _tabHost = new MetronomeTabsPage(this);
            _detailsPage = new NavigationPage(_tabHost)
            {
                BarBackgroundColor = (Color)Application.Current.Resources["Primary"],
                BarTextColor = Color.White
            };
            _masterPage = new MasterPart(this);

            if (Device.RuntimePlatform == Device.iOS)
                _masterPage.IconImageSource = "hamburger_icon.png";

            // The page, the menu pane and the navigation stack all share the same view model
            // instance.
            BindingContext = _viewModel;
            _masterPage.BindingContext = _viewModel;
            _detailsPage.BindingContext = _viewModel;
            Master = _masterPage;
            Detail = _detailsPage;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Clears any termination request left over, so a later ordinary OnDisappearing does
            // not end the process.
            _isTerminatingProcess = false;

            ShowRateAppReminderIfRanEnoughTimes();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Screen sleep is re-enabled whenever the page leaves view, whatever the current
            // setting is.
            _screenManager.EnableScreenSleep();

            // Practice reminder handling:
            IPracticeReminder practiceReminder = DependencyResolver.GetPracticeReminder();
            // Each disappearance with the setting on calls ScheduleNotification again; with the
            // setting off, any pending notification is cancelled. A null reminder skips both.
            if (StaticValues.Settings.IsPracticeReminderEnabled)
            {
                if (practiceReminder != null)
                    practiceReminder.ScheduleNotification(172800000, Strings.AppResources.PracticeReminderNotificationTitle, Strings.AppResources.PracticeReminderNotificationContent); //fires notifcation in 2 days - 48 hours
            }
            else
            {
                if (practiceReminder != null)
                    practiceReminder.CancelScheduledNotification();
            }

            // Terminating process:
            if (_isTerminatingProcess)
            {
                // Runs only after TerminateApp: settings are saved, license checking is turned
                // off, playback is stopped and the engine is disposed, in that order, before the
                // host process is asked to end. A null process manager skips the termination.
                _viewModel.SaveSimpleMetronomeSettings();
                _viewModel.DisableLicenseChecking();
                _viewModel.StopMetronomeIfWorking();
                _viewModel.DisposeMetronomeEngine(false);

                DependencyResolver.GetHostProcessManager()?.TerminateHostProcess();
            }
        }

        public void TerminateApp()
        {
            _isTerminatingProcess = true;
            // Reuses the disappearance teardown, so the reminder and screen-sleep steps also run
            // before termination.
            OnDisappearing();
        }

        protected override bool OnBackButtonPressed()
        {
            // The work is posted to the main thread so dialog hiding can be awaited. The method
            // returns true at once, so the default back handling happens only through the base
            // call inside the closure, and that call's result is ignored.
            Device.BeginInvokeOnMainThread(async () =>
            {
                // When the menu is open, a press only closes it.
                if (IsHamburgerOpened)
                {
                    IsHamburgerOpened = false;
                    return;
                }
                
                if (CurrentPage is ComplexMetronomePage)
                {
                    ComplexMetronomePage complexMetronomePage = CurrentPage as ComplexMetronomePage;
                    // Each press closes at most one dialog, checked in this order: tempo
                    // multiplier, volume control, markers list. Only when none is open does the
                    // default back handling run.
                    if (complexMetronomePage.IsTempoMultiplierSetupDialogOpened == true)
                        await complexMetronomePage.HideTempoMultiplierSetupDialog();
                    else if (complexMetronomePage.IsAudioTrackMetronomeVolumeControlDialogOpened)
                        await complexMetronomePage.HideAudioTrackMetronomeVolumeControlDialog();
                    else if (complexMetronomePage.IsMetronomeMarkersListDialogOpened)
                        await complexMetronomePage.HideMetronomeMarkersListDialog();
                    else
                        base.OnBackButtonPressed();
                }
                else
                    base.OnBackButtonPressed();
            });

            return true;
        }

        //https://stackoverflow.com/questions/37559440/programmatically-changing-tabbedpage-tab
        public void ChangeTabTo(Type pageType, object navigationParameter = null)
        {
            // Does nothing when the current tab already has the requested type, and
            // navigationParameter is then dropped.
            if (pageType != _tabHost.CurrentTab.GetType())
                _tabHost.SwitchToTab(pageType, navigationParameter);
        }

        // When an iOS user sends an app to background by double tap on Home button AND
        // paste/reset a complex tempo with markers, the app may freeze (it does not crash).
        // The Embedded Google Ads controls may be the reason:
        // https://stackoverflow.com/questions/47903507/first-load-contentview-after-application-resumed-throws-exception
        // https://firebase.google.com/support/release-notes/ios
        public void RestartDetails()
        {
            // Builds a new tab host, navigation stack and view model on the main thread and swaps
            // them into Detail. The new NavigationPage does not get the bar colors that the
            // constructor sets.
            Device.BeginInvokeOnMainThread(() =>
            {
                _tabHost = new MetronomeTabsPage(this);
                _detailsPage = new NavigationPage(_tabHost);
                _viewModel = ViewModelFactory.GetViewModel<MetronomePageViewModel>(this);
                _detailsPage.BindingContext = _viewModel;
                Detail = _detailsPage;
            });
        }

        private void CurrentApp_OnAppResume(object sender, EventArgs e)
        {
            // The page is sent as the message sender only while recording is enabled; any
            // subscribers live outside this class.
            if (StaticValues.Settings.IsRecordingEnabled == true)
                MessagingCenter.Send(this as Page, "OnAppResume");

            // The iOS branch reverses the sleep handler: camera visibility and the speech engine
            // are restored, screen sleep is blocked again if configured, and license checking
            // resumes.
            if (Device.RuntimePlatform == Device.iOS)
            {
                _viewModel.RefreshCameraViewVisibility();

                if (StaticValues.Settings.IsSpeechSynthesisEnabled == true)
                    _viewModel.InitializeSpeechEngine();

                if (StaticValues.Settings.IsScreenSleepBlocked == true)
                    _screenManager.DisableScreenSleep();

                _viewModel.EnableLicenseChecking();

                // Without higher bottom padding of Detail pages, it seems that Ad banners is not always nicely
                // visible on iOS. Unfortulately we have to calculate extra padding manually.
                StaticHelpers.SetBannerAdVisibility(this, StaticHelpers.HasAdsTurnedOff(), 50);
            }
        }

        private void CurrentApp_OnAppSleep(object sender, EventArgs e)
        {
            if (StaticValues.Settings.IsRecordingEnabled == true)
                MessagingCenter.Send(this as Page, "OnAppSleep");

            // Teardown here happens on sleep instead of on OnDisappearing, because OnDisappearing
            // runs too late on iOS.
            if (Device.RuntimePlatform == Device.iOS)
            {
                // In iOS it does not work when speech engine is going to be disposed on OnDisappearing event.
                if (StaticValues.Settings.IsSpeechSynthesisEnabled == true)
                    _viewModel.DisposeSpeechEngine();

                _screenManager.EnableScreenSleep();

                // View model on OnDisappearing event does not have enough time to work properly
                // in iOS platform when app switches its state from foreground to background.
                if (_tabHost.CurrentTab is SimpleMetronomePage)
                    _viewModel.SaveSimpleMetronomeSettings();
                else if (_tabHost.CurrentTab is PracticeModePage)
                    _viewModel.SavePracticeModeSettings();

                _viewModel.DisableLicenseChecking();
                _viewModel.DisposeMetronomeEngine(false);
            }
        }

        private async void ShowRateAppReminderIfRanEnoughTimes()
        {
            // The license notice shows for installs made before the cutoff date, while the flag is
            // unread and the remaining offline seconds are not near the given value as judged by
            // IsIntNearby. The flag is set only after the dialog closes.
            if (StaticValues.Settings.DeviceApplicationFirstLaunchDate < new DateTime(2022, 12, 28)
                && StaticValues.Settings.TODO_REMOVE_HasReadLicenseChangesInfo == false
                && StaticHelpers.IsIntNearby(StaticValues.Settings.RemainingOfflineTimeSeconds, 39999600, 3600000) == false)
            {
                await DialogHelpers.ShowSimpleMessageDialog(
                    Strings.AppResources.Warning,
                    Strings.AppResources.TEMP_LICENSE_MESSAGE);

                StaticValues.Settings.TODO_REMOVE_HasReadLicenseChangesInfo = true;
            }
            else if (StaticValues.Settings.RateAppReminderLaunchCounter == 10)
            {
                // The prompt appears only when the counter equals exactly 10.
                bool hasUsedCustomAction = false;
                IMessageDialog dialog = DependencyResolver.GetMessageDialog();
                dialog.Title = Strings.AppResources.RateThisApp;
                dialog.Content = Strings.AppResources.RateThisAppDesc;
                dialog.CancelButtonText = Strings.AppResources.Cancel;
                dialog.HasOkCancel = true;
                // Setting the counter to 11 means the equality check above never matches again
                // unless the counter is reset.
                dialog.AddCustomActionButton(Strings.AppResources.DoNotShowAgain, () =>
                {
                    hasUsedCustomAction = true;
                    StaticValues.Settings.RateAppReminderLaunchCounter = 11;
                });

                // If the user confirms, the rating page opens and the counter becomes 11. A plain
                // cancel resets the counter to 0 so the count starts over. If the custom action
                // ran and the result is false, the counter stays at 11.
                bool hasConfirmed = await dialog.ShowAsync();
                if (hasConfirmed)
                {
                    DependencyResolver.GetGenericTasksLauncher().OpenRateAppTask();
                    StaticValues.Settings.RateAppReminderLaunchCounter = 11;
                }
                else if (hasConfirmed == false
                    && hasUsedCustomAction == false)
                {
                    StaticValues.Settings.RateAppReminderLaunchCounter = 0;
                }
            }
        }
    }
}
