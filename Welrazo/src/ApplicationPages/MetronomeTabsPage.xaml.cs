/*
 * Hosts four tab views (simple metronome, practice mode, playlists and loops browser) in one grid,
 * showing one tab's ContentView at a time beside a tab bar of four buttons. The bar sits at the
 * bottom in portrait and on the right in landscape. SwitchToTab is the central path: it marks the
 * button, resets the page's MetronomePageViewModel, detaches the old tab, creates or reuses the
 * new one, then attaches it and sets its toolbar, layout and analytics. On the first appearance it
 * also takes the app's pending launch parameters once and routes them to file import, cloud log
 * in, promo code redemption or a shared loop. Size changes rebuild the layout only when the
 * whole-number width or height changes.
 */
using System;
using System.Collections.Generic;
using Welrazo.ApplicationPages.Metronomes;
using Welrazo.Analytics.Engine;
using Welrazo.ApplicationPages.Playlists;
using Welrazo.ExceptionsReporting;
using Welrazo.Helpers;
using Welrazo.Interfaces;
using Welrazo.Strings;
using Welrazo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Welrazo.ApplicationPages.PracticeLoops;
using Welrazo.PracticeLoops.Models;
using Welrazo.ViewModels.PracticeLoops;
using FormsHelper.Utils;
using System.Net;
using System.Threading.Tasks;
using ApiClient;
using ApiClient.DTO.Enums;
using ApiClient.DTO.PromoCodes;
using Welrazo.Enums;
using Welrazo.Models;
using Welrazo.RestAds.Providers;
using Welrazo.WelrazoCloud.Models;

namespace Welrazo.ApplicationPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MetronomeTabsPage : ContentPage, IGridRootPage
    {
        /// <summary>
        /// Height of the tab bar row in portrait and width of its column in landscape. It is also
        /// passed to SetBannerAdVisibility.
        /// </summary>
        private const int TabBarSize = 50;
        /// <summary>
        /// Radius applied to two corners of every tab button. Which two depends on orientation; see
        /// SetupTabBarButtonsCornersRadius.
        /// </summary>
        private const int TabBarButtonsCornersRadius = 12;

        /// <summary>
        /// Null until the first SwitchToTab. OnAppearing treats null as the first appearance.
        /// </summary>
        private IMetronomeTabPage _currentTab;
        /// <summary>
        /// Starts at -1, outside the valid 0..3 range, so the first SwitchToTab never returns early
        /// through the same-tab check.
        /// </summary>
        private short _currentTabId;

        /// <summary>
        /// Last whole-number size handled by ContentPage_SizeChanged. Starting at 0 means the first
        /// positive size always triggers a layout.
        /// </summary>
        private int _recentWidth;
        private int _recentHeight;

        /// <summary>
        /// Tab pages are cached across switches. The simple and practice pages are always reused;
        /// the playlists and loops pages are replaced when a navigation parameter asks for a fresh
        /// one.
        /// </summary>
        private SimpleMetronomePage _simpleMetronomePage;
        private PracticeModePage _practiceModePage;
        private PlaylistsPage _playlistsPage;
        private PracticeLoopsBrowserPage _practiceLoopsBrowserPage;

        /// <summary>
        /// Passed to every tab page that is created here, and used for TerminateApp when the user
        /// confirms exit.
        /// </summary>
        private readonly IDetailsPartNavigator _parent;

        /// <summary>
        /// Resolved on first use in LogTabSelectionEventIfNotAppearing. The true flag in the
        /// constructor makes the Lazy thread-safe.
        /// </summary>
        private readonly Lazy<IAnalyticsEventLogger> _analyticsEventLogger;
        private IAnalyticsEventLogger AnalyticsEventLogger => _analyticsEventLogger.Value;

        public IMetronomeTabPage CurrentTab => _currentTab;

        /// <summary>
        /// Delegates to the current tab when that tab implements IGridRootPage; otherwise it is
        /// null, including before any tab is shown.
        /// </summary>
        public Grid GridRootLayout => (_currentTab as IGridRootPage)?.GridRootLayout;

        public MetronomeTabsPage(IDetailsPartNavigator parent)
        {
            InitializeComponent();

            _parent = parent;

            _currentTab = null;
            _currentTabId = -1;

            _recentHeight = 0;
            _recentWidth = 0;

            _analyticsEventLogger =
                new Lazy<IAnalyticsEventLogger>(() => DependencyResolver.GetAnalyticsEventLogger(), true);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // When the page reappears on the playlists or loops tab, the view model is reset the
            // same way SwitchToTab resets it before leaving a tab.
            if (_currentTab != null)
            {
                if (_currentTab is PlaylistsPage || _currentTab is PracticeLoopsBrowserPage)
                {
                    var viewModel = BindingContext as MetronomePageViewModel;
                    viewModel.StopMetronomeIfWorking();
                    viewModel.DisposeMetronomeEngine();

                    viewModel.DisableLicenseChecking();
                    viewModel.DefaultTempoMultiplier();
                    viewModel.PracticeModeBeatModifier = null;
                }
            }

            if (_currentTab == null)
            {
                // First appearance: with _currentTabId still -1, this performs a full switch to
                // tab 0.
                SwitchToTab(0);//Simple Metronome

                // A new tabs page (at start or after App.SetReadLaunchParametersTask) acts on the
                // file or link the app was opened with, once.
                ReadLaunchParametersIfPresent();
            }
            else
            {
                // Later appearances only forward the event to the tab already shown; no switch
                // happens.
                _currentTab.ExecuteOnAppearing();
            }

            // Banner visibility is recomputed on every appearance, so a change to the ads setting
            // shows up when the user returns.
            StaticHelpers.SetBannerAdVisibility(this, StaticHelpers.HasAdsTurnedOff(), TabBarSize);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            
            // The null check covers a page that disappears before any tab was activated.
            _currentTab?.ExecuteOnDisappearing();
        }

        protected override bool OnBackButtonPressed()
        {
            // The work is posted to the main thread because the dialogs are awaited. The method
            // itself returns true at once, so the platform never handles back. The app exits only
            // through TerminateApp after the user confirms.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (_currentTab is SimpleMetronomePage)
                {
                    // Priority order for this tab: close the import dialog first, then the time
                    // signature dialog, and only then ask whether to exit.
                    var simpleMetronomePage = (SimpleMetronomePage) _currentTab;

                    if (simpleMetronomePage.IsImportQuickSaveMetronomeDialogOpened)
                    {
                        await simpleMetronomePage.HideSaveSimpleMetronomeDialog();
                        return;
                    }

                    if (simpleMetronomePage.IsTimeSignatureDialogOpened)
                    {
                        await simpleMetronomePage.HideTimeSignatureDialog();
                        return;
                    }

                    if (await DialogHelpers.ShowYesNoMessageDialog(AppResources.ExitApplication, AppResources.AreYouSureExitApplication))
                    {
                        _parent.TerminateApp();
                    }
                }
                else if(_currentTab is PracticeModePage)
                {
                    var practiceModePage = (PracticeModePage) _currentTab;

                    // Practice mode closes its control panel first, then the time signature
                    // dialog; with nothing open, back returns to tab 0 instead of exiting.
                    if (practiceModePage.IsPracticeModeControlPanelOpened)
                    {
                        await practiceModePage.HidePracticeModeControls();
                    }
                    else if(practiceModePage.IsTimeSignatureDialogOpened)
                    {
                        await practiceModePage.HideTimeSignatureDialog();
                    }
                    else
                    {
                        SwitchToTab(0);//Simple Metronome
                    }
                }
                else if (_currentTab is PlaylistsPage)
                {
                    var playlistsPage = (PlaylistsPage)_currentTab;
                    // An open cloud backup dialog takes the back press; otherwise back returns to
                    // tab 0.
                    if (playlistsPage.IsCloudBackupDialogOpened)
                    {
                        await playlistsPage.HideCloudBackupDialog();
                        return;
                    }

                    SwitchToTab(0);//Simple Metronome
                }
                else if (_currentTab is PracticeLoopsBrowserPage)
                {
                    var practiceLoopsBrowserPage = (PracticeLoopsBrowserPage)_currentTab;
                    // The loops browser gets the first chance to handle back. A false return means
                    // it did nothing, so the page falls back to tab 0.
                    if (!practiceLoopsBrowserPage.ExecuteBackButtonPressed())
                    {
                        SwitchToTab(0);//Simple Metronome
                    }
                }
            });

            return true;
        }

        /// <summary>
        /// Maps a page type to its tab id. The types are distinct, so at most one branch runs, and
        /// an unknown type does nothing. Only the playlists and loops tabs receive
        /// navigationParameter.
        /// </summary>
        public void SwitchToTab(Type targetPageType, object navigationParameter = null)
        {
            if (targetPageType == typeof(SimpleMetronomePage))
            {
                SwitchToTab(0);
            }

            if (targetPageType == typeof(PracticeModePage))
            {
                SwitchToTab(1);
            }

            if (targetPageType == typeof(PlaylistsPage))
            {
                SwitchToTab(2, navigationParameter);
            }

            if (targetPageType == typeof(PracticeLoopsBrowserPage))
            {
                SwitchToTab(3, navigationParameter);
            }
        }

        private void SwitchToTab(int tabId, object navigationParameter = null)
        {
            // Valid ids are 0 to 3, matching the four cached pages and the four buttons.
            if (tabId < 0 || tabId > 3)
            {
                throw new ArgumentException("tabId");
            }

            // A navigation parameter is also ignored here. For example, a shared-loop link
            // arriving while the loops tab is already shown does not rebuild that page.
            if (tabId == _currentTabId)
            {
                //no need to switch to the same tab
                return;
            }

            // Throws for a bad id before any state changes; the id was already range-checked
            // above.
            SetTabAsSelected(tabId);

            // Skipped on the very first switch. Otherwise the metronome is stopped and disposed,
            // license checking is turned off, and the tempo multiplier and beat modifier are
            // reset. Each tab therefore starts without leftover playback state.
            if (_currentTab != null)
            {
                var viewModel = BindingContext as MetronomePageViewModel;
                viewModel.StopMetronomeIfWorking();
                viewModel.DisposeMetronomeEngine();

                viewModel.DisableLicenseChecking();
                viewModel.DefaultTempoMultiplier();
                viewModel.PracticeModeBeatModifier = null;

                _currentTab.ExecuteOnDisappearing();
                // Removing the old view keeps exactly one tab's content in GridRoot next to the
                // buttons.
                GridRoot.Children.Remove(_currentTab.ContentView);
            }

            switch (tabId)
            {
                case 0:
                    //Simple metronome page is selected
                    ActivateSimpleMetronomePage();
                    break;
                case 1:
                    // Practice Mode page is selected
                    ActivatePracticeModePage();
                    break;
                case 2:
                    // Playlists page is selected
                    ActivatePlaylistsPage(navigationParameter);
                    break;
                case 3:
                    // Practice loops page is selected
                    ActivatePracticeLoopsBrowserPage(navigationParameter);
                    break;
                default:
                    throw new ArgumentException("tabId");
            }

            // Runs after the Activate method has set _currentTab to the new page.
            GridRoot.Children.Add(_currentTab.ContentView);

            _currentTab.ExecuteOnAppearing();

            // The toolbar comes from the new tab. The content's grid cell is placed before
            // ExecuteSizeChanged, so the tab measures itself in its final position.
            RefreshToolbarItems(_currentTab.ToolbarMenu);
            AllocateCurrentTabContent();
            _currentTab.ExecuteSizeChanged();

            LogTabSelectionEventIfNotAppearing(tabId);
        }

        private void ActivateSimpleMetronomePage()
        {
            if (_simpleMetronomePage == null)
            {
                _simpleMetronomePage = new SimpleMetronomePage(_parent);
            }

            // The binding context is fetched again on every activation, not only when the page is
            // created.
            _simpleMetronomePage.BindingContext = ViewModelFactory.GetViewModel<MetronomePageViewModel>();

            _currentTab = _simpleMetronomePage;
            _currentTabId = 0;

            Title = AppResources.SimpleMetronome;
        }

        private void ActivatePracticeModePage()
        {
            if (_practiceModePage == null)
            {
                _practiceModePage = new PracticeModePage(_parent);
            }

            _practiceModePage.BindingContext = ViewModelFactory.GetViewModel<MetronomePageViewModel>();
            
            _currentTab = _practiceModePage;
            _currentTabId = 1;

            Title = AppResources.PracticeMode;
        }

        private void ActivatePlaylistsPage(object navigationParameter)
        {
            // A bool parameter always builds a new playlists page and view model with that flag.
            // For example, the cloud log in path passes true. Without a bool, the cached page is
            // reused or first created with false.
            if (navigationParameter is bool isNewPlaylistsPage)
            {
                var vm = new PlaylistsViewModel(_parent);
                _playlistsPage = new PlaylistsPage(vm, isNewPlaylistsPage);
            }

            if (_playlistsPage == null)
            {
                var vm = new PlaylistsViewModel(_parent);
                _playlistsPage = new PlaylistsPage(vm, false);
            }

            _currentTab = _playlistsPage;
            _currentTabId = 2;

            Title = AppResources.Playlists;
        }

        private void ActivatePracticeLoopsBrowserPage(object navigationParameter)
        {
            // A navigation parameter always builds a new loops page that opens with it. Otherwise
            // the cached page is reused or created without one.
            if (navigationParameter is PracticeLoopsBrowserNavigationParameter navigationParam)
            {
                var vm = ViewModelFactory.GetViewModel<PracticeLoopsBrowserViewModel>();
                _practiceLoopsBrowserPage = new PracticeLoopsBrowserPage(_parent, vm, navigationParam);
            }

            if (_practiceLoopsBrowserPage == null)
            {
                var vm = ViewModelFactory.GetViewModel<PracticeLoopsBrowserViewModel>();
                _practiceLoopsBrowserPage = new PracticeLoopsBrowserPage(_parent, vm);
            }           

            _currentTab = _practiceLoopsBrowserPage;
            _currentTabId = 3;

            Title = AppResources.LoopsPage;
        }

        #region Launch parameters

        /// <summary>
        /// Fire-and-forget from OnAppearing. The task is taken and cleared on the App before
        /// awaiting, so a later appearance cannot act on the same launch a second time.
        /// </summary>
        private async void ReadLaunchParametersIfPresent()
        {
            var app = Application.Current as App;
            var readLaunchParametersTask = app?.ReadLaunchParametersTask;
            if (readLaunchParametersTask == null)
            {
                return;
            }

            app.CleanReadLaunchParametersTask();

            // ConfigureAwait(false) is why the result is marshalled back with
            // BeginInvokeOnMainThread below.
            AppLaunchParameter launchParameter = await readLaunchParametersTask.ConfigureAwait(false);
            // The task may end on any thread; the tabs are switched on the main thread.
            Device.BeginInvokeOnMainThread(() => OpenLaunchParameter(launchParameter));
        }

        /// <summary>
        /// Also async void, so the catch-all is what keeps a failed import, log in or network call
        /// from escaping. It is logged instead. A null parameter, or an unlisted type, matches no
        /// case and does nothing.
        /// </summary>
        private async void OpenLaunchParameter(AppLaunchParameter launchParameter)
        {
            try
            {
                switch (launchParameter?.AppLaunchParameterType)
                {
                    case AppLaunchParameterType.FileStream:
                        await OpenLaunchFileImport(launchParameter.EncryptedData);
                        break;
                    case AppLaunchParameterType.WelrazoCloud:
                        LogInToWelrazoCloud(launchParameter);
                        break;
                    case AppLaunchParameterType.PromoCode:
                        await RedeemPromoCode(launchParameter.EncryptedData);
                        break;
                    case AppLaunchParameterType.LoopShare:
                        await OpenSharedLoop(launchParameter.AdditionalData);
                        break;
                }
            }
            catch (Exception e)
            {
                await e.LogException("AppLaunchParameters");
            }
        }

        /// <summary>
        /// A metronome file opens the simple metronome's import dialog to choose its playlist; a
        /// playlist file is imported as the playlists tab's own import does.
        /// </summary>
        private async Task OpenLaunchFileImport(byte[] fileData)
        {
            // With no bytes, the playlist import error is shown, whatever kind of file was
            // intended.
            if (fileData == null)
            {
                await DialogHelpers.ShowSimpleMessageDialog(AppResources.Error, AppResources.ErrorWhileImportingPlaylist);
                return;
            }

            // The bytes are decrypted and read as an exported metronome, with a check that
            // requires MetronomeSequences to be set. A null result falls through to the playlist
            // import, which is given the original undecrypted bytes.
            var exportedMetronome = StaticHelpers.DeserializeObject<ExportMetronomeModel>(
                DependencyResolver.LocalGetAesManager().Decrypt(fileData), m => m.MetronomeSequences != null);
            if (exportedMetronome != null)
            {
                // Switching first guarantees _simpleMetronomePage exists and is on screen before
                // its dialog opens.
                SwitchToTab(0);//Simple Metronome
                await _simpleMetronomePage.ShowImportQuickSaveMetronomeDialog(exportedMetronome);
                return;
            }

            // Likewise, the switch creates _playlistsPage if needed before ImportPlaylistData is
            // called on it.
            SwitchToTab(2);//Playlists
            await _playlistsPage.ImportPlaylistData(fileData);
        }

        /// <summary>
        /// The link carries the encrypted cloud token and the e-mail; after storing them the app
        /// returns to the place the log in was started from.
        /// </summary>
        private void LogInToWelrazoCloud(AppLaunchParameter launchParameter)
        {
            // Both the encrypted token and the e-mail are required; if either is missing, nothing
            // is stored and nothing is shown.
            if (launchParameter.EncryptedData == null || string.IsNullOrEmpty(launchParameter.AdditionalData))
            {
                return;
            }

            var cloudPortalLaunchParameters = new ExtractedCloudPortalLaunchParameters
            {
                Email = launchParameter.AdditionalData,
                EncryptedAccessToken = launchParameter.EncryptedData
            };
            // The token is stored as the Base64 text of its encrypted bytes.
            DependencyResolver.LocalGetWelrazoCloudManager().PersistLoggedUserData(cloudPortalLaunchParameters.Email,
                Convert.ToBase64String(cloudPortalLaunchParameters.EncryptedAccessToken));

            var logInOrigin = StaticValues.Settings.RecentWelrazoCloudLogInOrigin;
            // The origin is cleared before switching. A later log in started without a new origin
            // then only shows the welcome toast.
            StaticValues.Settings.RecentWelrazoCloudLogInOrigin = RecentWelrazoCloudLogInOrigin.None;
            switch (logInOrigin)
            {
                case RecentWelrazoCloudLogInOrigin.Playlists:
                    // true forces a fresh playlists page rather than the cached one.
                    SwitchToTab(typeof(PlaylistsPage), true);
                    break;
                case RecentWelrazoCloudLogInOrigin.Loops:
                    // Opens a fresh loops page at the loop id saved when this log in began, tagged
                    // with the cloud log in origin.
                    SwitchToTab(typeof(PracticeLoopsBrowserPage),
                        new PracticeLoopsBrowserNavigationParameter(StaticValues.Settings.RecentWelrazoLoopsCloudLogInLoopId, PracticeLoopsBrowserNavigationOrigin.WelrazoCloudLogin));
                    break;
                default:
                    DependencyResolver.GetToastDisplayer().ShowToast(AppResources.Welcome + ", " + cloudPortalLaunchParameters.Email + ".");
                    break;
            }
        }

        /// <summary>
        /// The link carries the encrypted promo code id: its value is shown, and on confirmation
        /// the code is redeemed and its reward granted.
        /// </summary>
        private async Task RedeemPromoCode(byte[] encryptedPromoCodeId)
        {
            // The decrypted text must parse as a Guid. Missing data or any other text shows the
            // not-found message without calling the server.
            if (encryptedPromoCodeId == null
                || !Guid.TryParse(DependencyResolver.LocalGetAesManager().Decrypt(encryptedPromoCodeId), out Guid promoCodeId))
            {
                await DialogHelpers.ShowSimpleMessageDialog(AppResources.Error, AppResources.PracticeLoopsBrowserContentNotFound);
                return;
            }

            var settingsProvider = DependencyResolver.LocalGetRestAdsSettingsProvider();
            var promoCodesApi = RestApiClient.GetPromoCodesApiRequestsManager(CrossPlatformConstants.WelrazoRestBaseUrl, CrossPlatformConstants.IsSslValidationEnabled);

            var valueInfo = await promoCodesApi.GetPromoCodeValueInfo(settingsProvider.JwtToken, promoCodeId);
            // A 401 triggers one token refresh and one retry. The second response is used as is,
            // even if it is again unauthorized.
            if (valueInfo.StatusCode == HttpStatusCode.Unauthorized)
            {
                await RefreshRestApiToken(settingsProvider);
                valueInfo = await promoCodesApi.GetPromoCodeValueInfo(settingsProvider.JwtToken, promoCodeId);
            }

            // NotFound gets the not-found message. Any other failure, or a success without data,
            // gets the connection message.
            if (!valueInfo.IsSuccessStatusCode || valueInfo.ResponseData == null)
            {
                await DialogHelpers.ShowSimpleMessageDialog(AppResources.Error,
                    valueInfo.StatusCode == HttpStatusCode.NotFound ? AppResources.PracticeLoopsBrowserContentNotFound : AppResources.PleaseCheckYourInternetConnection);
                return;
            }

            var promoCode = valueInfo.ResponseData;
            // The user sees the vendor's name and message; answering no redeems nothing.
            if (!await DialogHelpers.ShowYesNoMessageDialog(promoCode.VendorName, promoCode.VendorMessage))
            {
                return;
            }

            // Redemption is sent with the stored JWT and ApiClientId. It may use the token
            // refreshed above.
            var redeemResponse = await promoCodesApi.PostRedeemPromoCode(settingsProvider.JwtToken, promoCodeId,
                new RedeemPromoCodeDTO { ApiClientId = settingsProvider.ApiClientId });
            if (!redeemResponse.IsSuccessStatusCode)
            {
                await DialogHelpers.ShowSimpleMessageDialog(AppResources.Error, AppResources.PleaseCheckYourInternetConnection);
                return;
            }

            // Reward types other than these two grant nothing here, yet the success dialog below
            // is still shown.
            switch (promoCode.RewardType)
            {
                case PromoCodeRewardType.AdFreeTime:
                    // The value is added to the remaining seconds. For example, 3600 remaining
                    // plus a value of 1800 gives 5400.
                    StaticValues.Settings.RemainingOfflineTimeSeconds += promoCode.Value;
                    // The running ad-free timer takes the new time, or it would write its own over it.
                    MessagingCenter.Send(_simpleMetronomePage, MessagingCenterMessageNames.OnAdFreeTimeGranted);
                    break;
                case PromoCodeRewardType.WelrazoPoints:
                    DependencyResolver.LocalGetWelrazoPointsManager().AddWelrazoPoints(promoCode.Value);
                    break;
            }

            await DialogHelpers.ShowSimpleMessageDialog(AppResources.Success, AppResources.OperationSucceed + ".");
        }

        /// <summary>
        /// Stores a new JWT only when the response carries data; otherwise the old token stays and
        /// the caller's retry uses it.
        /// </summary>
        private static async Task RefreshRestApiToken(IRestAdsSettingsProvider settingsProvider)
        {
            var clientAuthenticator = RestApiClient.GetClientAuthenticator(CrossPlatformConstants.WelrazoRestBaseUrl, CrossPlatformConstants.IsSslValidationEnabled);
            var authorizationToken = await clientAuthenticator.GetAuthorizationToken(
                DependencyResolver.LocalGetWelrazoRestApiCredentialsProvider().GetApiCredentials());
            if (authorizationToken.ResponseData != null)
            {
                settingsProvider.JwtToken = authorizationToken.ResponseData.Token;
            }
        }

        /// <summary>
        /// A shared loop opens in the loops browser.
        /// </summary>
        private async Task OpenSharedLoop(string loopShareId)
        {
            // With an empty share id, nothing happens, not even a toast.
            if (string.IsNullOrEmpty(loopShareId))
            {
                return;
            }

            Guid loopId = await DependencyResolver.LocalGetWelrazoLoopsApiManager().GetLoopIdFromShareIdAsync(loopShareId);
            // An empty Guid from the lookup is treated as not found.
            if (loopId == default)
            {
                DependencyResolver.GetToastDisplayer().ShowToast(AppResources.PracticeLoopsBrowserContentNotFound);
                return;
            }

            // The switch is posted to the main thread, and it builds a fresh loops page opened at
            // the found loop.
            Device.BeginInvokeOnMainThread(() => SwitchToTab(typeof(PracticeLoopsBrowserPage),
                new PracticeLoopsBrowserNavigationParameter(loopId, PracticeLoopsBrowserNavigationOrigin.LoopShare)));
        }

        #endregion

        /// <summary>
        /// The tab's own ToolbarItem instances are added; the list is cleared first so items from
        /// the previous tab do not remain.
        /// </summary>
        private void RefreshToolbarItems(IList<ToolbarItem> toolbarMenu)
        {
            ToolbarItems.Clear();

            foreach (var menuItem in toolbarMenu)
            {
                ToolbarItems.Add(menuItem);
            }
        }

        private void MetronomeTabTapped(object sender, EventArgs e)
        {
            var btnTab = sender as CustomControls.MetronomeTabButton;
            if (btnTab == null)
            {
                return;
            }

            // Each button's AutomationId holds its tab index as text. Convert.ToInt32 turns a null
            // id into 0, and an index outside 0..3 throws in SwitchToTab.
            int tabId = Convert.ToInt32(btnTab.AutomationId);

            SwitchToTab(tabId);
        }

        private void SetTabAsSelected(int tabId)
        {
            // Exactly one button is selected for every valid id.
            switch (tabId)
            {
                case 0:
                    BtnTab01.IsSelected = true;
                    BtnTab02.IsSelected = false;
                    BtnTab03.IsSelected = false;
                    BtnTab04.IsSelected = false;
                    break;
                case 1:
                    BtnTab01.IsSelected = false;
                    BtnTab02.IsSelected = true;
                    BtnTab03.IsSelected = false;
                    BtnTab04.IsSelected = false;
                    break;
                case 2:
                    BtnTab01.IsSelected = false;
                    BtnTab02.IsSelected = false;
                    BtnTab03.IsSelected = true;
                    BtnTab04.IsSelected = false;
                    break;
                case 3:
                    BtnTab01.IsSelected = false;
                    BtnTab02.IsSelected = false;
                    BtnTab03.IsSelected = false;
                    BtnTab04.IsSelected = true;
                    break;
                default:
                    throw new ArgumentException("tabId");
            }
        }

        private void SetupGridWithButtons()
        {
            // Before the first real measure, Width and Height are not positive, so layout is
            // skipped and done later by ContentPage_SizeChanged.
            if (Width <= 0 || Height <= 0)
            {
                return;
            }

            if(Height > Width) //portrait mode
            {
                GridRoot.RowDefinitions.Clear();
                GridRoot.ColumnDefinitions.Clear();
                
                // On iOS the bar row also covers the bottom safe-area inset. For example, an inset
                // of 34 gives a row 50 + 34 = 84 high.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    var safeAreaInsetsProvider = DependencyResolver.GetSafeAreaInsetsProvider();
                    GridRoot.RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(TabBarSize + safeAreaInsetsProvider.GetBottomSafeAreaInsets(), GridUnitType.Absolute) }
                    };
                }
                else
                {
                    GridRoot.RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                        new RowDefinition { Height = new GridLength(TabBarSize, GridUnitType.Absolute) }
                    };
                }
                

                // Four equal columns, one per button, all in the bar row 1.
                GridRoot.ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                };

                Grid.SetRow(BtnTab01, 1);
                Grid.SetRow(BtnTab02, 1);
                Grid.SetRow(BtnTab03, 1);
                Grid.SetRow(BtnTab04, 1);			

                Grid.SetColumn(BtnTab01, 0);
                Grid.SetColumn(BtnTab02, 1);
                Grid.SetColumn(BtnTab03, 2);
                Grid.SetColumn(BtnTab04, 3);				
            }
            else //landscape
            {
                GridRoot.RowDefinitions.Clear();
                GridRoot.ColumnDefinitions.Clear();

                // Landscape uses four equal rows. The buttons are stacked bottom to top, so
                // BtnTab01 lands in row 3, the bottom one.
                GridRoot.RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                };

                // The content takes the star column; the bar column is a fixed TabBarSize wide.
                GridRoot.ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(TabBarSize, GridUnitType.Absolute) }
                };

                Grid.SetRow(BtnTab01, 3);
                Grid.SetRow(BtnTab02, 2);
                Grid.SetRow(BtnTab03, 1);
                Grid.SetRow(BtnTab04, 0);	   

                Grid.SetColumn(BtnTab01, 1);
                Grid.SetColumn(BtnTab02, 1);
                Grid.SetColumn(BtnTab03, 1);
                Grid.SetColumn(BtnTab04, 1);	
            }
        }

        private void AllocateCurrentTabContent()
        {
            // A zero size or a missing tab leaves the content's placement unchanged until the next
            // size change or switch.
            if (Width <= 0 || Height <= 0 || _currentTab == null)
            {
                return;
            }
            if (Height > Width) //portrait mode
            {
                // Portrait: the content spans all four button columns above the bar.
                Grid.SetColumn(_currentTab.ContentView, 0);
                Grid.SetColumnSpan(_currentTab.ContentView, 4);

                Grid.SetRow(_currentTab.ContentView, 0);
                Grid.SetRowSpan(_currentTab.ContentView, 1);
            }
            else
            {
                // Landscape: the content spans all four button rows, left of the bar.
                Grid.SetColumn(_currentTab.ContentView, 0);
                Grid.SetColumnSpan(_currentTab.ContentView, 1);

                Grid.SetRow(_currentTab.ContentView, 0);
                Grid.SetRowSpan(_currentTab.ContentView, 4);
            }
        }

        private void SetupTabBarButtonsCornersRadius()
        {
            CornerRadius radius;

            // CornerRadius takes top-left, top-right, bottom-left and bottom-right. Portrait
            // rounds the bottom two corners; landscape rounds the two right-hand corners.
            if (Height > Width) //portrait mode
            {
                radius = new CornerRadius(0.0, 0.0, TabBarButtonsCornersRadius, TabBarButtonsCornersRadius);
            }
            else
            {
                radius = new CornerRadius(0.0, TabBarButtonsCornersRadius, 0.0, TabBarButtonsCornersRadius);
            }

            BtnTab01.CornersRadius = radius;
            BtnTab02.CornersRadius = radius;
            BtnTab03.CornersRadius = radius;
            BtnTab04.CornersRadius = radius;
        }

        private void LogTabSelectionEventIfNotAppearing(int tabId)
        {
            try
            {
                string pageName;

                // Ids map to fixed analytics names; an unknown id gives null and nothing is
                // logged.
                switch (tabId)
                {
                    case 0:
                        pageName = "SimpleMetronomeTab";
                        break;
                    case 1:
                        pageName = "PracticeModeTab";
                        break;
                    case 2:
                        pageName = "PlaylistsTab";
                        break;
                    case 3:
                        pageName = "LoopsTab";
                        break;
                    default:
                        pageName = null;
                        break;
                }

                if (string.IsNullOrEmpty(pageName))
                {
                    return;
                }

                AnalyticsEventLogger.LogPageNavigation(pageName);
            }
            catch (Exception e)
            {
                // Failures are logged without awaiting, so analytics errors never interrupt a tab
                // switch.
                e.LogException("AnalyticsReporting").ConfigureAwait(false);
            }
        }

        private void ContentPage_SizeChanged(object sender, EventArgs e)
        {
            if (Width > 0 && Height > 0)
            {
                // Comparing whole-number sizes means sub-pixel changes do not rebuild the grid.
                // Layout and corner radii are redone only on a real size or orientation change.
                if ((int)Width != _recentWidth || (int)Height != _recentHeight)
                {
                    _recentWidth = (int) Width;
                    _recentHeight = (int) Height;

                    SetupGridWithButtons();
                    AllocateCurrentTabContent();
                    SetupTabBarButtonsCornersRadius();
                }
            }

            // The current tab is notified on every size event, even when the layout above was not
            // rebuilt.
            _currentTab?.ExecuteSizeChanged();
        }
    }
}
