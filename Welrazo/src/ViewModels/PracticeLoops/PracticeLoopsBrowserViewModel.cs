/*
 * Backs a page that lists practice loops in pages of ten, with a debounced name search, tag
 * filters, store prices adjusted by the current license, and a purchase dialog opened from a
 * tapped row. The host page calls OnHostPageAppearing, which hooks dialog events, reads license
 * limits, starts a data refresh and prepares three animated dialogs, and it calls
 * OnHostPageDisappearing to cancel work and undo all of that. RefreshDataRows fills the shared
 * fields for tags, price tiers, owned loop ids and the first page of headers, then rebuilds the
 * bound rows on the main thread. Search, paging and page appearance each cancel and replace the
 * single shared CancellationTokenSource, so only the newest request's results are added to the
 * rows.
 */
using Welrazo.AnimatedDialogs;
using Welrazo.AnimatedDialogs.PracticeLoops;
using Welrazo.AnimatedDialogs.StateManager;
using Welrazo.Helpers;
using Welrazo.WelrazoCloud;
using Welrazo.ExceptionsReporting;
using Welrazo.Licensing;
using Welrazo.Licensing.Features;
using Welrazo.Licensing.Models;
using Welrazo.LocalServices;
using Welrazo.PracticeLoops.Models;
using Welrazo.PracticeLoops.Models.MetronomeSequences;
using Welrazo.PracticeLoops.Providers;
using Welrazo.PracticeLoops.RestClient;
using Welrazo.RestAds.Providers;
using FormsHelper.Mvvm;
using Shared.Billing.Abstractions;
using Shared.Billing.Service;
using Shared.PlatformComponents.GenericTasksLauncher.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Welrazo.ViewModels.PracticeLoops
{
    /// <summary>
    /// The host page must pair OnHostPageAppearing with OnHostPageDisappearing, because event
    /// handlers are attached in the first and detached in the second, and the dialog state managers
    /// are disposed in the second.
    /// </summary>
    public class PracticeLoopsBrowserViewModel : ViewModelBase
    {
        IWelrazoLoopsApiManager _welrazoLoopsApiManager;
        IWelrazoCloudLoopsApiManager _welrazoCloudLoopsApiManager;
        IWelrazoCloudManager _welrazoCloudManager;
        ILoopsDataLanguageProvider _loopsDataLanguageProvider;
        IBillingService _billingService;
        ILicenseManager _licenseManager;
        Shared.PlatformComponents.GenericTasksLauncher.Interfaces.IToastDisplayer _toastDisplayer;
        /// <summary>
        /// Each dialog gets its own state manager from the resolver, and each one's IsDialogOpened
        /// is checked on its own in OnHostPageBackButtonPressed.
        /// </summary>
        IAnimatedDialogStateManager _playlistSelectorDialogStateManager;
        IAnimatedDialogStateManager _practiceLoopBrowserFiltersDialogStateManager;
        IAnimatedDialogStateManager _purchaseLoopDialogStateManager;
        /// <summary>
        /// These three services are resolved only on first use through Lazy, not in the
        /// constructor.
        /// </summary>
        Lazy<IRestAdsSettingsProvider> _restAdsSettingsProvider;
        IRestAdsSettingsProvider RestAdsSettingsProvider => _restAdsSettingsProvider.Value;
        Lazy<IActionNotificationDisplayer> _actionNotificationDisplayer;
        IActionNotificationDisplayer ActionNotificationDisplayer => _actionNotificationDisplayer.Value;
        Lazy<IGenericTasksLauncher> _genericTasksLauncher;
        IGenericTasksLauncher GenericTasksLauncher => _genericTasksLauncher.Value;

        /// <summary>
        /// The purchase dialog view model receives this same playlist selector view model, so
        /// cancelling it here also affects the selector that the purchase dialog uses.
        /// </summary>
        PlaylistSelectorDialogViewModel _playlistSelectorDialogViewModel;
        PracticeLoopsBrowserFiltersDialogViewModel _filtersDialogViewModel;
        PurchaseLoopDialogViewModel _purchaseLoopDialogViewModel;

        /// <summary>
        /// Shared by every download in this class. It is replaced rather than reset, so a token
        /// captured before a replacement keeps reporting the old source's state.
        /// </summary>
        CancellationTokenSource _cts;
        private List<LoopTag> _loopTags;
        /// <summary>
        /// Keyed by price tier. Tier 0 is treated as free by GetLoopActualLocalizedPriceString.
        /// LocalizedPrice is set only for tiers whose store product came back from the billing
        /// service.
        /// </summary>
        private IDictionary<byte, PriceTierInfoDetails> _priceTierPricingDetails;
        private List<LoopHeader> _currentLoopHeaders;
        /// <summary>
        /// Null until the first ownership sync or purchase event. IsLoopOwned treats null as owning
        /// nothing.
        /// </summary>
        private List<Guid> _ownedLoopIds;
        private LicenseLimits _licenseLimits;
        /// <summary>
        /// A Stopwatch timestamp of the last action notification, which ShowActionNotification
        /// compares against to limit how often it appears.
        /// </summary>
        long _lastActionNotificationPopupTick;

        /// <summary>
        /// Shown as-is as price labels. They are not localized.
        /// </summary>
        private const string FreeLocalizedPrice = "FREE";
        private const string OwnedLocalizedPrice = "OWNED";

        /// <summary>
        /// MessagingCenter message that PurchaseLoopDialogViewModel sends, with the playlist id,
        /// when the user asks to open the playlist the loop was added to.
        /// </summary>
        public const string OnPurchaseLoopDialogOpenPlaylistRequested = nameof(OnPurchaseLoopDialogOpenPlaylistRequested);

        /* Bindable properties */

        volatile bool _isLoading;
        /// <summary>
        /// Written both on the UI thread and after ConfigureAwait(false) continuations in
        /// RefreshDataRows, so the backing field is volatile. PropertyChanged is raised on
        /// whichever thread sets the value, and the setter raises it even when the value is
        /// unchanged.
        /// </summary>
        public bool IsLoading
        {
            get { return _isLoading; }
            set
            {
                _isLoading = value;
                OnPropertyChanged(nameof(IsLoading));
            }
        }

        bool _hasError;
        public bool HasError
        {
            get { return _hasError; }
            set
            {
                _hasError = value;
                OnPropertyChanged(nameof(HasError));
            }
        }

        string _errorMessage;
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                _errorMessage = value;
                OnPropertyChanged(nameof(ErrorMessage));
            }
        }

        /// <summary>
        /// Set from the filters dialog selection handler. CreateQueryParameters sends the selected
        /// tag ids only while this is true.
        /// </summary>
        bool _isAnyTagFilterSelected;
        public bool IsAnyTagFilterSelected
        {
            get { return _isAnyTagFilterSelected; }
            set
            {
                _isAnyTagFilterSelected = value;
                OnPropertyChanged(nameof(IsAnyTagFilterSelected));
            }
        }

        /// <summary>
        /// Setting this raises OnPropertyChanged, which the override below turns into a delayed,
        /// cancellable refresh.
        /// </summary>
        string _loopsSearchQuery;
        public string LoopsSearchQuery
        {
            get { return _loopsSearchQuery; }
            set
            {
                _loopsSearchQuery = value;
                OnPropertyChanged(nameof(LoopsSearchQuery));
            }
        }

        /// <summary>
        /// Replaced with a new collection on each full refresh and appended to when paging. Null
        /// until the first successful refresh, and AddMoreLoopBrowserRowsAsync adds nothing while
        /// it is null.
        /// </summary>
        ObservableCollection<LoopsBrowserHeaderViewModel> _loopsBrowserDataRows;
        public ObservableCollection<LoopsBrowserHeaderViewModel> LoopsBrowserDataRows
        {
            get { return _loopsBrowserDataRows; }
            set
            {
                _loopsBrowserDataRows = value;
                OnPropertyChanged(nameof(LoopsBrowserDataRows));
            }
        }

        /// <summary>
        /// The playlist selector is not part of this check, so the back button reaches the selector
        /// branch only while the filters or purchase dialog is also open.
        /// </summary>
        bool IsAnyDialogOpened => _practiceLoopBrowserFiltersDialogStateManager.IsDialogOpened || _purchaseLoopDialogStateManager.IsDialogOpened;


        /* Commands */

        public ICommand OpenFiltersDialogCommand { get; set; }
        public ICommand RefreshDataRowsCommand { get; set; }
        public ICommand LoopRowTappedCommand { get; set; }
        public ICommand LastLoopRowAppearedCommand { get; set; }
        public ICommand SendLoopsSupportEmailCommand { get; set; }


        /// <summary>
        /// Resolves all services, builds the three dialog view models and creates the first token
        /// source, so _cts is non-null for the life of the instance.
        /// </summary>
        public PracticeLoopsBrowserViewModel()
        {
            _welrazoLoopsApiManager = DependencyResolver.LocalGetWelrazoLoopsApiManager();
            _welrazoCloudLoopsApiManager = DependencyResolver.LocalGetWelrazoCloudLoopsApiManager();
            _welrazoCloudManager = DependencyResolver.LocalGetWelrazoCloudManager();
            _loopsDataLanguageProvider = DependencyResolver.LocalGetLoopsDataLanguageProvider();
            _billingService = DependencyResolver.GetBillingService();
            _licenseManager = DependencyResolver.LocalGetLicenseManager();
            _toastDisplayer = Helpers.DependencyResolver.GetToastDisplayer();
            _playlistSelectorDialogStateManager = DependencyResolver.LocalGetAnimatedDialogStateManager();
            _practiceLoopBrowserFiltersDialogStateManager = DependencyResolver.LocalGetAnimatedDialogStateManager();
            _purchaseLoopDialogStateManager = DependencyResolver.LocalGetAnimatedDialogStateManager();
            _restAdsSettingsProvider = new Lazy<IRestAdsSettingsProvider>(() => DependencyResolver.LocalGetRestAdsSettingsProvider());
            _actionNotificationDisplayer = new Lazy<IActionNotificationDisplayer>(() => DependencyResolver.LocalGetActionNotificationDisplayer());
            _genericTasksLauncher = new Lazy<IGenericTasksLauncher>(() => DependencyResolver.GetGenericTasksLauncher());

            _playlistSelectorDialogViewModel = new PlaylistSelectorDialogViewModel();
            _filtersDialogViewModel = new PracticeLoopsBrowserFiltersDialogViewModel();
            _purchaseLoopDialogViewModel = new PurchaseLoopDialogViewModel(_welrazoLoopsApiManager
                                                                          , _playlistSelectorDialogStateManager
                                                                          , _toastDisplayer
                                                                          , _playlistSelectorDialogViewModel);

            _loopTags = null;
            _priceTierPricingDetails = null;
            _currentLoopHeaders = null;
            _ownedLoopIds = null;

            _loopsSearchQuery = null;

            _isLoading = false;
            _hasError = false;
            _isAnyTagFilterSelected = false;
            _lastActionNotificationPopupTick = 0;

            InitializeCommands();
            RecreateCancellationTokenSource();
        }


        void InitializeCommands()
        {
            OpenFiltersDialogCommand = new DelegateCommand(OpenFiltersDialog);
            RefreshDataRowsCommand = new DelegateCommand(RefreshDataRows);
            LoopRowTappedCommand = new DelegateCommand(LoopRowTapped);
            LastLoopRowAppearedCommand = new DelegateCommand(LastLoopRowAppeared);
            SendLoopsSupportEmailCommand = new DelegateCommand(SendLoopsSupportEmail);
        }

        /// <summary>
        /// Disposing alone does not cancel the old source, so callers that must stop earlier work
        /// call Cancel before this.
        /// </summary>
        private void RecreateCancellationTokenSource()
        {
            _cts?.Dispose();
            _cts = new CancellationTokenSource();
        }

        /// <summary>
        /// The license limits are read again on every appearance, and a fresh token source replaces
        /// the one cancelled on the last disappearance. The returned task completes when the
        /// refresh and all three dialog initializations have finished. Each initializer gets a
        /// factory for its dialog view.
        /// </summary>
        public Task OnHostPageAppearing()
        {
            _filtersDialogViewModel.OnFilterSelectionChanged += FiltersDialog_OnTagSelectionChanged;
            _filtersDialogViewModel.OnDialogClosed += FiltersDialog_OnDialogClosed;
            _purchaseLoopDialogViewModel.OnLoopPurchased += PurchaseLoopDialogViewModel_OnLoopPurchased;

            _licenseLimits = _licenseManager.GetCurrentLicenseLimits(false);

            RecreateCancellationTokenSource();
            return Task.WhenAll(RefreshDataRows(_cts.Token)
                , _playlistSelectorDialogStateManager.InitializeInCurrentGridRootPage(() => new AnimatedDialogs.PlaylistSelectorDialog { Margin = new Thickness(0d, 60d, 0d, 60d) })
                , _practiceLoopBrowserFiltersDialogStateManager.InitializeInCurrentGridRootPage(() => new PracticeLoopsBrowserFiltersDialog())
                , _purchaseLoopDialogStateManager.InitializeInCurrentGridRootPage(() => new PurchaseLoopDialog()));
        }

        /// <summary>
        /// Cancels the shared token first, so downloads that are still running observe
        /// cancellation. Then it detaches the handlers that OnHostPageAppearing attached, cleans up
        /// an open purchase dialog, disposes the dialog managers and cancels the playlist selector.
        /// </summary>
        public Task OnHostPageDisappearing()
        {
            _cts?.Cancel(); // Note: This is very important to ensure that nothing keeps the view model alive and causes memory leaks.

            _filtersDialogViewModel.OnFilterSelectionChanged -= FiltersDialog_OnTagSelectionChanged;
            _filtersDialogViewModel.OnDialogClosed -= FiltersDialog_OnDialogClosed;
            _purchaseLoopDialogViewModel.OnLoopPurchased -= PurchaseLoopDialogViewModel_OnLoopPurchased;

            if(_purchaseLoopDialogStateManager.IsDialogOpened)
            {
                _purchaseLoopDialogViewModel.ExecuteCleanupOnDialogClose();
            }

            _playlistSelectorDialogStateManager.Dispose();
            _practiceLoopBrowserFiltersDialogStateManager.Dispose();
            _purchaseLoopDialogStateManager.Dispose();

            _playlistSelectorDialogViewModel.SetCanceledResult();

            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns true when a dialog consumed the back press and false to let the host page handle
        /// it. The checks run in the order playlist selector, filters, purchase, and only the first
        /// open dialog found is handled.
        /// </summary>
        public bool OnHostPageBackButtonPressed()
        {
            if(IsAnyDialogOpened)
            {
                if(_playlistSelectorDialogStateManager.IsDialogOpened)
                {
                    _playlistSelectorDialogViewModel.SetCanceledResult();
                    return true;
                }
                else if (_practiceLoopBrowserFiltersDialogStateManager.IsDialogOpened)
                {
                    // A dirty filters dialog means the selection changed while it was open, so the
                    // rows are refreshed. The refresh task is not awaited.
                    _practiceLoopBrowserFiltersDialogStateManager.CloseDialog(300);
                    if (_filtersDialogViewModel.IsDialogDirty)
                    {
                        RefreshDataRows(_cts.Token);
                    }

                    return true;
                }
                else if (_purchaseLoopDialogStateManager.IsDialogOpened)
                {
                    // Cleanup runs before closing, the same as in OnHostPageDisappearing.
                    _purchaseLoopDialogViewModel.ExecuteCleanupOnDialogClose();
                    _purchaseLoopDialogStateManager.CloseDialog(300);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Every property change on this view model passes through here, but only LoopsSearchQuery
        /// does extra work. Each change cancels the pending delay and starts a new 500 ms wait, so
        /// a burst of typing triggers one refresh. For example, typing "a" and then "b" 200 ms
        /// later cancels the first wait, and the query "ab" is refreshed at about 700 ms. Passing
        /// true keeps IsLoading set when a newer change supersedes this refresh.
        /// </summary>
        public override async void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            switch (propertyName)
            {
                case nameof(LoopsSearchQuery):
                    try
                    {
                        // Cancelling before replacement makes an earlier delay or download on the
                        // old token stop. The cancelled Task.Delay throws, and the empty catch
                        // below absorbs that.
                        _cts.Cancel();

                        RecreateCancellationTokenSource();
                        await Task.Delay(500, _cts.Token);
                        await RefreshDataRows(_cts.Token, true);
                    }
                    catch (Exception)
                    {

                    }
                    break;
            }
        }

        /// <summary>
        /// Shows a welcome toast with the signed-in cloud user's email.
        /// </summary>
        public void DisplayWelrazoCloudUserLogin()
        {
            _toastDisplayer.ShowToast(Strings.AppResources.Welcome + ", " + _welrazoCloudManager.WelrazoCloudLoggedUserEmail + ".");
        }

        /// <summary>
        /// Opens the purchase dialog for one loop by id, for example after navigating from a shared
        /// link. A default Guid does nothing, and missing details show a not-found toast. The row
        /// model is built as in AddMoreLoopBrowserRowsAsync, except that the description is chosen
        /// from all languages and the tempo falls back to 120 when there is no metronome sequence.
        /// The dictionary indexer requires _priceTierPricingDetails to already hold the loop's
        /// tier.
        /// </summary>
        public async Task OpenDialogForLoopId(Guid loopId, PracticeLoopsBrowserNavigationOrigin practiceLoopsBrowserNavigationOrigin)
        {
            if(loopId != default)
            {
                LoopDetails loopDetails = await _welrazoLoopsApiManager.GetLoopDetailsAsync(loopId, _cts.Token);
                if(loopDetails == null)
                {
                    _toastDisplayer.ShowToast(Strings.AppResources.PracticeLoopsBrowserContentNotFound);
                    return;
                }

                if(practiceLoopsBrowserNavigationOrigin == PracticeLoopsBrowserNavigationOrigin.LoopShare)
                {
                    // The interaction event is posted without awaiting, so opening the dialog does
                    // not wait on it.
                    _welrazoLoopsApiManager.PostLoopInteractionEventAsync(new LoopInteractionEvent()
                    {
                        ApiClientId = RestAdsSettingsProvider.ApiClientId,
                        InteractionType = LoopInteractionType.LoopShareOpen,
                        LoopId = loopDetails.Id,
                        PriceTier = loopDetails.PriceTier,
                        ProductId = null,
                        PurchaseCurrency = null,
                        PurchaseValue = 0m
                    });
                }

                string tagNames = CreateTagNames(loopDetails.TagIds);

                LoopsBrowserHeaderViewModel loopsBrowserHeader = new LoopsBrowserHeaderViewModel(loopDetails.Id
                                                                                                , loopDetails.ShareId
                                                                                                , loopDetails.Name
                                                                                                , _loopsDataLanguageProvider.SelectCurrentLanguageDescription(Helpers.StaticValues.Settings.ApplicationLanguage, loopDetails.Descriptions)
                                                                                                , loopDetails.CalculatedLength
                                                                                                , loopDetails.MetronomeConfiguration?.MetronomeSequences?.FirstOrDefault()?.Tempo ?? 120
                                                                                                , tagNames
                                                                                                , loopDetails.LoopVendorDisplayName
                                                                                                , loopDetails.PriceTier
                                                                                                , IsLoopOwned(loopDetails.Id) ? PracticeLoopsBrowserViewModel.OwnedLocalizedPrice : _priceTierPricingDetails[loopDetails.PriceTier].LocalizedPrice
                                                                                                , GetLoopActualLocalizedPriceString(loopDetails.Id, loopDetails.PriceTier)
                                                                                                , _priceTierPricingDetails[loopDetails.PriceTier].WelrazoPointsPrice
                                                                                                , _priceTierPricingDetails[loopDetails.PriceTier].AdFreeTimeBonusSeconds);

                LoopRowTapped(loopsBrowserHeader);
            }
        }

        /// <summary>
        /// Returns the price label after license benefits and ownership. With AllLoopsDiscounted,
        /// tier 3 shows tier 2's price and tier 1 drops to 0, which shows FREE. Ownership is
        /// checked next, so owned loops show OWNED. AllLoopsAvailable makes every unowned loop
        /// FREE. The decrement changes only the local parameter. _licenseLimits must already be set
        /// by OnHostPageAppearing.
        /// </summary>
        private string GetLoopActualLocalizedPriceString(Guid loopId, byte priceTier)
        {
            if(_licenseLimits.HasFeature(ProductFeatures.AllLoopsDiscounted) && priceTier > 0)
            {
                priceTier--;
            }

            if(IsLoopOwned(loopId))
            {
                return PracticeLoopsBrowserViewModel.OwnedLocalizedPrice;
            }

            if (priceTier == 0 || _licenseLimits.HasFeature(ProductFeatures.AllLoopsAvailable))
            {
                return PracticeLoopsBrowserViewModel.FreeLocalizedPrice;
            }
            else
            {
                return _priceTierPricingDetails[priceTier].LocalizedPrice;
            }
        }

        /// <summary>
        /// A linear scan. Duplicate ids don't change the result.
        /// </summary>
        private bool IsLoopOwned(Guid loopId)
        {
            return _ownedLoopIds != null && _ownedLoopIds.Any(ownedLoopId => ownedLoopId == loopId);
        }

        /// <summary>
        /// When tags or pricing are missing, it downloads tags, pricing, the first page of headers
        /// and owned loops in parallel. Otherwise it re-downloads only the first page with the
        /// current filters and search. The downloads read _cts.Token when they start, not the
        /// parameter. Rows are rebuilt only if the passed token is still live. Cancellation is
        /// swallowed, and other errors are logged.
        /// </summary>
        async Task RefreshDataRows(CancellationToken cancellationToken, bool isFinalizationSupressedWhenTokenCancelled = false)
        {
            IsLoading = true;
            HasError = false;

            try
            {
                // Owned loop ids are synced only in this branch, so later refreshes rely on
                // purchase events to keep ownership current.
                if (_loopTags is null || !_loopTags.Any() || _priceTierPricingDetails is null || !_priceTierPricingDetails.Any())
                {
                    await Task.WhenAll
                        (
                            DownloadLoopTags()
                            , DownloadPriceTiersPricingDetails()
                            , DownloadUnskippedCurrentLoopHeaders()
                            , RefreshOwnedPracticeLoopsPurchases()
                        ).ConfigureAwait(false);
                }
                else
                {
                    await DownloadUnskippedCurrentLoopHeaders().ConfigureAwait(false);
                }

                if (!cancellationToken.IsCancellationRequested)
                {
                    // Row changes inside are marshalled to the main thread, because after
                    // ConfigureAwait(false) this point may run on a worker thread.
                    await AssignUnskippedLoopHeadersAsync();
                }
            }
            catch (OperationCanceledException)
            {
                // NOTE: Nothing needs to happen - task was cancelled.
            }
            catch (Exception ex)
            {
                await ex.LogException("WelrazoLoopsBrowser").ConfigureAwait(false);
            }
            finally
            {
                // A superseded search refresh has the flag true and a cancelled token, so it
                // leaves IsLoading on for the newer refresh. Callers passing false always clear
                // it.
                if (!isFinalizationSupressedWhenTokenCancelled || !cancellationToken.IsCancellationRequested)
                {
                    IsLoading = false;
                }
            }
        }

        /// <summary>
        /// Stores whatever the API returns, including null, which AssignUnskippedLoopHeadersAsync
        /// reports as a connection error.
        /// </summary>
        private async Task DownloadLoopTags()
        {
            string currentLanguageCode = _loopsDataLanguageProvider.GetCurrentLanguageCode(Helpers.StaticValues.Settings.ApplicationLanguage);
            List<LoopTag> loopTags = await _welrazoLoopsApiManager.GetLoopTagsAsync(currentLanguageCode, _cts.Token).ConfigureAwait(false);
            _loopTags = loopTags;
        }

        /// <summary>
        /// Builds a new tier dictionary from the API list. An empty result or cancellation returns
        /// before the existing dictionary is replaced. Store products are then requested only for
        /// paid tiers (tier above 0), and each returned product's first-offer price is written into
        /// the tier with the matching store product id. Dictionary.Add throws if the list repeats a
        /// tier.
        /// </summary>
        private async Task DownloadPriceTiersPricingDetails()
        {
            List<PriceTierInfo> priceTiersInfo = await _welrazoLoopsApiManager.GetPriceTiersInfoAsync(_cts.Token).ConfigureAwait(false);
            if (priceTiersInfo is null || !priceTiersInfo.Any() || _cts.Token.IsCancellationRequested)
            {
                return;
            }

            _priceTierPricingDetails = new Dictionary<byte, PriceTierInfoDetails>();
            foreach(var pti in priceTiersInfo)
            {
                _priceTierPricingDetails.Add(pti.PriceTier, new PriceTierInfoDetails()
                {
                    PriceTier = pti.PriceTier,
                    StoreProductId = pti.StoreProductId,
                    WelrazoPointsPrice = pti.WelrazoPointsPrice,
                    AdFreeTimeBonusSeconds = pti.AdFreeTimeBonusSeconds
                });
            }

            string[] iapProductIds = priceTiersInfo.Where(pti => pti.PriceTier > 0).Select(pti => pti.StoreProductId).ToArray();
            if (iapProductIds is null || !iapProductIds.Any() || _cts.Token.IsCancellationRequested)
            {
                return;
            }

            // Tiers whose product the billing service does not return keep a null LocalizedPrice.
            List<InAppBillingProduct> iapProducts = (await _billingService.GetInAppBillingPurchaseProductsAsync(iapProductIds).ConfigureAwait(false)).ToList();

            if(!iapProducts.Any())
            {
                return;
            }

            foreach(var iapProduct in iapProducts)
            {
                // Matches the store product back to its tier by product id.
                var priceTierInfo = priceTiersInfo.FirstOrDefault(pti => pti.StoreProductId == iapProduct.ProductId);
                _priceTierPricingDetails[priceTierInfo.PriceTier].LocalizedPrice = iapProduct?.FirstOfferLocalizedPrice;
            }
        }

        /// <summary>
        /// Always the first page (skip 0). Paging uses GetLoopHeadersWithSkip instead.
        /// </summary>
        private async Task DownloadUnskippedCurrentLoopHeaders()
        {
            var queryParameters = CreateQueryParameters(0);

            List<LoopHeader> loopHeaders = await _welrazoLoopsApiManager.GetLoopHeadersAsync(queryParameters, _cts.Token).ConfigureAwait(false);
            _currentLoopHeaders = loopHeaders;
        }

        /// <summary>
        /// Page size is 10. For example, skip 20 asks for headers 21 to 30 under the same language,
        /// tag and name filters. Whitespace-only search text sends no name filter.
        /// </summary>
        private ApiClient.Models.GetLoopHeadersQueryParameters CreateQueryParameters(int skip)
        {
            var queryParameters = new ApiClient.Models.GetLoopHeadersQueryParameters();

            queryParameters.Lang = _loopsDataLanguageProvider.GetCurrentLanguageCode(Helpers.StaticValues.Settings.ApplicationLanguage);
            queryParameters.Skip = skip;
            queryParameters.Take = 10;

            if (_isAnyTagFilterSelected)
            {
                queryParameters.Tags = _filtersDialogViewModel.SelectedTagIds;
            }

            if (!string.IsNullOrWhiteSpace(_loopsSearchQuery))
            {
                queryParameters.Name = _loopsSearchQuery;
            }

            return queryParameters;
        }

        /// <summary>
        /// Only purchases whose status is Owned count. A null result becomes an empty list, so
        /// after this runs IsLoopOwned always has a list to scan.
        /// </summary>
        private async Task RefreshOwnedPracticeLoopsPurchases()
        {
            List<PracticeLoopsPurchase> practiceLoopsPurchases = await _welrazoCloudLoopsApiManager.SynchronizeLocalWithWelrazoCloudOwnedLoopIds(_cts.Token).ConfigureAwait(false);
            if (practiceLoopsPurchases is null)
            {
                _ownedLoopIds = new List<Guid>();
            }
            else
            {
                _ownedLoopIds = practiceLoopsPurchases.Where(plp => plp.LoopOwnershipStatus == LoopOwnershipStatus.Owned).Select(plp => plp.LoopId).ToList();
            }
        }

        /// <summary>
        /// Returns the API task directly, with the token current at the moment of the call.
        /// </summary>
        private Task<List<LoopHeader>> GetLoopHeadersWithSkip(int skip)
        {
            var queryParameters = CreateQueryParameters(skip);
            return _welrazoLoopsApiManager.GetLoopHeadersAsync(queryParameters, _cts.Token);
        }

        /// <summary>
        /// Null tags, pricing or headers mean a download failed, so a connection error is shown. An
        /// empty header list is a successful query with no matches. In both cases the existing rows
        /// are cleared.
        /// </summary>
        async Task AssignUnskippedLoopHeadersAsync()
        {
            if (_loopTags is null || _currentLoopHeaders is null || _priceTierPricingDetails is null)
            {
                await Device.InvokeOnMainThreadAsync(() =>
                {
                    ErrorMessage = Strings.AppResources.PleaseCheckYourInternetConnection;
                    HasError = true;
                    LoopsBrowserDataRows?.Clear();
                });
                return;
            }

            if (_currentLoopHeaders is not null && !_currentLoopHeaders.Any())
            {
                await Device.InvokeOnMainThreadAsync(() =>
                {
                    ErrorMessage = Strings.AppResources.PracticeLoopsBrowserNoRecords;
                    HasError = true;
                    LoopsBrowserDataRows?.Clear();
                });
                return;
            }

            // Replacing the collection raises one LoopsBrowserDataRows change, and
            // AddMoreLoopBrowserRowsAsync needs a non-null collection to add into.
            await Device.InvokeOnMainThreadAsync(() =>
            {
                LoopsBrowserDataRows = new ObservableCollection<LoopsBrowserHeaderViewModel>();
            });

            await AddMoreLoopBrowserRowsAsync(_currentLoopHeaders);

            // The error state clears only after the new rows are in place.
            await Device.InvokeOnMainThreadAsync(() =>
            {
                ErrorMessage = null;
                HasError = false;
            });
        }

        /// <summary>
        /// Appends one row per header in a single main-thread call. Nothing is added when the
        /// collection or input is null or empty. Each row carries two prices: OWNED or the tier's
        /// raw store price, and the license-adjusted price from GetLoopActualLocalizedPriceString.
        /// </summary>
        async Task AddMoreLoopBrowserRowsAsync(List<LoopHeader> moreRecords, bool isUsingClientSideFiltering = false)
        {
            if (LoopsBrowserDataRows is null || moreRecords is null || !moreRecords.Any())
            {
                return;
            }

            await Device.InvokeOnMainThreadAsync(() =>
            {
                foreach (var headerRecord in moreRecords)
                {
                    string tagNames = CreateTagNames(headerRecord.TagIds);

                    LoopsBrowserDataRows.Add(new LoopsBrowserHeaderViewModel(headerRecord.Id
                                                                            , headerRecord.ShareId
                                                                            , headerRecord.Name
                                                                            , headerRecord.Description
                                                                            , headerRecord.CalculatedLength
                                                                            , headerRecord.FirstSequenceTempo
                                                                            , tagNames
                                                                            , headerRecord.LoopVendorDisplayName
                                                                            , headerRecord.PriceTier
                                                                            , IsLoopOwned(headerRecord.Id) ? PracticeLoopsBrowserViewModel.OwnedLocalizedPrice : _priceTierPricingDetails[headerRecord.PriceTier].LocalizedPrice
                                                                            , GetLoopActualLocalizedPriceString(headerRecord.Id, headerRecord.PriceTier)
                                                                            , _priceTierPricingDetails[headerRecord.PriceTier].WelrazoPointsPrice
                                                                            , _priceTierPricingDetails[headerRecord.PriceTier].AdFreeTimeBonusSeconds));
                }
            });
        }

        /// <summary>
        /// Joins tag names with ", ". An id missing from _loopTags contributes an empty name but
        /// still gets its separator, so a known tag followed by an unknown one gives "Rock, ".
        /// _loopTags must be non-null when tagIds is not empty.
        /// </summary>
        string CreateTagNames(Guid[] tagIds)
        {
            StringBuilder stringBuilder = new StringBuilder();

            foreach (Guid tagId in tagIds)
            {
                if (stringBuilder.Length > 0)
                {
                    stringBuilder.Append(", ");
                }

                stringBuilder.Append(_loopTags.FirstOrDefault(lt => lt.Id == tagId)?.Name ?? string.Empty);
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Only updates the flag. The rows are refreshed when the dialog closes dirty, not on each
        /// selection change.
        /// </summary>
        void FiltersDialog_OnTagSelectionChanged(object sender, EventArgs e)
        {
            IsAnyTagFilterSelected = _filtersDialogViewModel.SelectedTagIds.Any();
        }

        /// <summary>
        /// The refresh is started without awaiting, using the token current at close time.
        /// </summary>
        void FiltersDialog_OnDialogClosed(object sender, EventArgs e)
        {
            if (_filtersDialogViewModel.IsDialogDirty)
            {
                _ = RefreshDataRows(_cts.Token);
            }
        }

        /// <summary>
        /// Records the purchase locally and relabels the visible row as OWNED. If the loop is not
        /// among the loaded rows, only the owned list changes, and the label appears when rows are
        /// next built.
        /// </summary>
        private void PurchaseLoopDialogViewModel_OnLoopPurchased(object sender, Guid purchasedLoopId)
        {
            if(_ownedLoopIds is null)
            {
                _ownedLoopIds = new List<Guid>();
            }
            _ownedLoopIds.Add(purchasedLoopId);

            LoopsBrowserHeaderViewModel purchasedLoop = LoopsBrowserDataRows?.FirstOrDefault(row => row.LoopId == purchasedLoopId);
            if(purchasedLoop == null)
            {
                return;
            }

            purchasedLoop.UpdateLocalizedPrices(PracticeLoopsBrowserViewModel.OwnedLocalizedPrice);
        }

        /// <summary>
        /// Does nothing until tags have loaded. Marking the dialog clean before opening means close
        /// and back-button handling refresh only if the user changes the selection during this
        /// opening.
        /// </summary>
        void OpenFiltersDialog(object obj)
        {
            if (_loopTags is null || !_loopTags.Any())
            {
                return;
            }

            _filtersDialogViewModel.SetDialogNotDirty();
            _filtersDialogViewModel.UpdateAllLoopTagsList(_loopTags);
            _practiceLoopBrowserFiltersDialogStateManager.OpenDialog(_filtersDialogViewModel);
        }

        /// <summary>
        /// The command entry point. It starts a full refresh with the current token without
        /// awaiting it.
        /// </summary>
        void RefreshDataRows(object obj)
        {
            _ = RefreshDataRows(_cts.Token);
        }

        /// <summary>
        /// License flags default to false if the limits have not been read yet. The dialog receives
        /// this view model's own pricing dictionary instance, and setup is awaited before the
        /// dialog opens.
        /// </summary>
        async void LoopRowTapped(object obj)
        {
            LoopsBrowserHeaderViewModel tappedHeader = obj as LoopsBrowserHeaderViewModel;
            if(tappedHeader is null)
            {
                return;
            }

            bool allLoopsDiscounted = _licenseLimits?.HasFeature(ProductFeatures.AllLoopsDiscounted) ?? false;
            bool allLoopsAvailable = _licenseLimits?.HasFeature(ProductFeatures.AllLoopsAvailable) ?? false;
            await _purchaseLoopDialogViewModel.SetupDialogAsync(tappedHeader, _priceTierPricingDetails, allLoopsDiscounted, allLoopsAvailable);

            await _purchaseLoopDialogStateManager.OpenDialog(_purchaseLoopDialogViewModel);
        }

        /// <summary>
        /// Loads the next page when the last row appears. Fewer than 10 rows means the first page
        /// was not full, so it stops. With 10 rows it asks for skip 10, take 10. Starting this
        /// cancels any pending search delay or refresh on the old token.
        /// </summary>
        async void LastLoopRowAppeared(object obj)
        {
            if (LoopsBrowserDataRows is null || LoopsBrowserDataRows.Count < 10) // NOTE: No point in querying if row count is smaller (no more data left).
            {
                return;
            }

            IsLoading = true;
            HasError = false;

            // A new token is used for this page. Earlier work on the previous token is
            // cancelled.
            _cts.Cancel();
            RecreateCancellationTokenSource();
            CancellationToken cancellationToken = _cts.Token;

            try
            {
                // Skip equals the rows already shown, so the next page starts after them.
                int recordsToSkip = LoopsBrowserDataRows?.Count ?? 0;
                List<LoopHeader> loopHeaders = await GetLoopHeadersWithSkip(recordsToSkip).ConfigureAwait(false);

                // An empty page leaves the rows unchanged and may show the feedback notification,
                // which is throttled.
                if(loopHeaders is not null && !loopHeaders.Any()) // NOTE: Everything has actually been fed to the results enumerator, so nothing left to add.
                {
                    await ShowActionNotification();
                }

                if (!cancellationToken.IsCancellationRequested)
                {
                    await AddMoreLoopBrowserRowsAsync(loopHeaders);
                }
            }
            catch (OperationCanceledException)
            {
                // NOTE: Operation was cancelled, nothing to do about it.
                return;
            }
            catch (Exception ex)
            {
                await ex.LogException("WelrazoLoopsBrowser").ConfigureAwait(false);
            }
            finally
            {
                // Runs even on the cancellation return, so paging always clears IsLoading.
                IsLoading = false;
            }
        }

        /// <summary>
        /// Converts the threshold in seconds to Stopwatch ticks by multiplying by
        /// Stopwatch.Frequency. For example, 10,000,000 ticks per second and a 60-second threshold
        /// give 600,000,000 ticks. Inside that window it returns a completed task and shows
        /// nothing.
        /// </summary>
        Task ShowActionNotification()
        {
            long freqIn3Mins = Stopwatch.Frequency * CrossPlatformConstants.PracticeLoopsBrowserActionNotificationThresholdSeconds;

            if (Stopwatch.GetTimestamp() - _lastActionNotificationPopupTick < freqIn3Mins)
            {
                return Task.FromResult(0);
            }

            // NOTE: Choose the question text randomly
            string actionMessage = new Random().NextDouble() < 0.5 ? Strings.AppResources.PracticeLoopsBrowserLookingForOtherLoops : Strings.AppResources.PracticeLoopsBrowserWhatDoYouThink;

            // The timestamp is stored before showing, so calls that arrive while this one is still
            // displaying are throttled.
            _lastActionNotificationPopupTick = Stopwatch.GetTimestamp();

            return ActionNotificationDisplayer.ShowWithSingleAction(StaticHelpers.GetIconFileNameForTheme("ic_hamburger_help.png"), actionMessage, Strings.AppResources.PracticeLoopsBrowserLetUsKnow, SendLoopsSupportEmailCommand, true);            
        }

        /// <summary>
        /// Opens the platform email task with the feedback subject and template. This is the action
        /// offered by ShowActionNotification.
        /// </summary>
        void SendLoopsSupportEmail(object obj)
        {
            GenericTasksLauncher.OpenSendEmailTask("support@loops-feedback.example", Strings.AppResources.PracticeLoopsBrowserFeedbackSubject, Strings.AppResources.PracticeLoopsBrowserFeedbackTemplate);
        }
    }
}
