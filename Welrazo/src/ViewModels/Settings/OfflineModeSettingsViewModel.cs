/*
 * Shows the licence in force and the store offers for the paid tiers, and runs their purchase.
 * GetOfferedProducts fixes the three products for the platform, and LoadStoreProductsAsync pairs
 * each one with the store's product to build the options list. Fetches go through
 * _storeProductsFetchingTask, so a fetch that is still running is joined instead of started again.
 * A purchase connects to billing, buys the product, finalizes an unacknowledged purchase, rebuilds
 * the licence from every store purchase and then refreshes the shown state. Billing is
 * disconnected at the end whatever the outcome.
 */
using FormsHelper.Mvvm;
using Shared.Billing.Abstractions;
using Shared.Billing.Extensions;
using Shared.Billing.Service;
using Shared.PlatformComponents.GenericTasksLauncher.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Welrazo.ExceptionsReporting;
using Welrazo.Helpers;
using Welrazo.Licensing;
using Welrazo.Licensing.Features;
using Welrazo.Models;
using Welrazo.Strings;
using Xamarin.Forms;

namespace Welrazo.ViewModels.Settings
{
    /// <summary>
    /// The premium page: the licence in force, the remaining ad-free time and the store offers of
    /// the licence tiers with their features. The licence changes only when the store reports a
    /// purchase as bought.
    /// </summary>
    public class OfflineModeSettingsViewModel : ViewModelBase
    {
        #region Fields

        private readonly ILicenseManager _licenseManager;
        private readonly IBillingService _billingService;
        private readonly IGenericTasksLauncher _tasksLauncher;
        /// <summary>
        /// The last store fetch. While it runs, every request gets this same task back.
        /// </summary>
        private Task _storeProductsFetchingTask;
        private bool _isLoading;
        private bool _isSubscriptionActive;
        private string _activeSubscriptionName;
        private TimeSpan _remainingOfflineTime;
        private string _storeProductsFetchingError;
        private int _selectedPurchaseOption;

        #endregion

        #region Properties

        public TimeSpan RemainingOfflineTime
        {
            get => _remainingOfflineTime;
            set { _remainingOfflineTime = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// True while a Basic or Pro subscription is the licence in force.
        /// </summary>
        public bool IsSubscriptionActive
        {
            get => _isSubscriptionActive;
            set { _isSubscriptionActive = value; OnPropertyChanged(); }
        }

        public string ActiveSubscriptionName
        {
            get => _activeSubscriptionName;
            set { _activeSubscriptionName = value; OnPropertyChanged(); }
        }

        public bool IsLoading
        {
            get => _isLoading;
            set { _isLoading = value; OnPropertyChanged(); }
        }

        public ObservableCollection<OfflineModeSettingsPurchaseOptionModel> PurchaseOptions { get; } = new ObservableCollection<OfflineModeSettingsPurchaseOptionModel>();

        public int SelectedPurchaseOption
        {
            get => _selectedPurchaseOption;
            set { _selectedPurchaseOption = value; OnPropertyChanged(); }
        }

        /// <summary>
        /// Null when the last fetch brought offers.
        /// </summary>
        public string StoreProductsFetchingError
        {
            get => _storeProductsFetchingError;
            set
            {
                _storeProductsFetchingError = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(HasStoreProductsFetchingError));
            }
        }

        public bool HasStoreProductsFetchingError => !string.IsNullOrEmpty(StoreProductsFetchingError);

        public ICommand FetchLocalizedStoreProductsCommand { get; }
        public ICommand ManageSubscriptionCommand { get; }
        public ICommand OnFeatureInfoIconTappedCommand { get; }
        public ICommand PurchaseProductOfferTappedCommand { get; }

        #endregion

        /// <summary>
        /// RefreshLicenseState runs here so the licence fields are filled before the first
        /// appearance.
        /// </summary>
        public OfflineModeSettingsViewModel(INavigation navigation, ILicenseManager licenseManager, IBillingService billingService)
        {
            _licenseManager = licenseManager;
            _billingService = billingService;
            _tasksLauncher = DependencyResolver.GetGenericTasksLauncher();

            FetchLocalizedStoreProductsCommand = new DelegateCommand(async _ => await FetchLocalizedStoreProductsAsync(CancellationToken.None));
            // Passes the product id of the current licence, or null when there are no status
            // details.
            ManageSubscriptionCommand = new DelegateCommand(_ => _tasksLauncher.OpenManageSubscription(_licenseManager.GetCurrentLicenseStatusDetails()?.ProductId));
            OnFeatureInfoIconTappedCommand = new DelegateCommand(OnFeatureInfoIconTapped);
            // A parameter that is not a price offer is passed on as null.
            PurchaseProductOfferTappedCommand = new DelegateCommand(async offer => await PurchaseProductOfferAsync(offer as OfflineModeSettingsPriceOfferModel));

            RefreshLicenseState();
        }

        #region Methods

        /// <summary>
        /// Refreshes the licence state and waits for the store offers; a fetch already running is
        /// joined rather than started again.
        /// </summary>
        public async Task OnHostPageAppearing(CancellationToken cancellationToken)
        {
            RefreshLicenseState();
            await FetchLocalizedStoreProductsAsync(cancellationToken);
        }

        private Task FetchLocalizedStoreProductsAsync(CancellationToken cancellationToken)
        {
            // A new fetch starts only when there is none yet or the last one has finished. A
            // caller that joins a running fetch does not have its own token applied to it.
            if (_storeProductsFetchingTask == null || _storeProductsFetchingTask.IsCompleted)
            {
                _storeProductsFetchingTask = LoadStoreProductsAsync(cancellationToken);
            }

            return _storeProductsFetchingTask;
        }

        private void RefreshLicenseState()
        {
            var licenseKind = _licenseManager.GetCurrentLicenseKind();
            // Only Basic and Pro count as a subscription. An Ultimate licence leaves this false
            // and the name null.
            IsSubscriptionActive = licenseKind == LicenseKind.WelrazoPremiumBasic || licenseKind == LicenseKind.WelrazoPremiumPro;
            ActiveSubscriptionName = IsSubscriptionActive ? GetLicenseName(licenseKind) : null;
            // The remaining ad-free time is stored in settings as whole seconds.
            RemainingOfflineTime = TimeSpan.FromSeconds(StaticValues.Settings.RemainingOfflineTimeSeconds);
        }

        /// <summary>
        /// One option per paid licence tier, each with the features of its tier; a tier gets a
        /// price offer only when the store returns its product.
        /// </summary>
        private async Task LoadStoreProductsAsync(CancellationToken cancellationToken)
        {
            // The error is cleared at the start, so a retry hides the previous message while it
            // loads.
            IsLoading = true;
            StoreProductsFetchingError = null;
            try
            {
                var offeredProducts = GetOfferedProducts();
                // All offered product ids are sent to the store in a single query.
                var products = (await _billingService.GetInAppBillingPurchaseProductsAsync(offeredProducts.Select(p => p.ProductId).ToArray())).ToList();
                // Cancellation is checked once, after the store answers. A cancelled fetch leaves
                // the options as they were and ends without an error.
                cancellationToken.ThrowIfCancellationRequested();

                // The owned product id is only looked up while a subscription is active, so an
                // Ultimate licence marks no offer as owned.
                var ownedProductId = IsSubscriptionActive ? _licenseManager.GetCurrentLicenseStatusDetails()?.ProductId : null;
                // The options are rebuilt from scratch on each fetch, in the order given by
                // GetOfferedProducts.
                PurchaseOptions.Clear();
                foreach (var offeredProduct in offeredProducts)
                {
                    // When the store did not return this product, the tier still appears with its
                    // features but with no price offer.
                    var product = products.FirstOrDefault(p => p.ProductId == offeredProduct.ProductId);
                    var purchaseOption = new OfflineModeSettingsPurchaseOptionModel
                    {
                        ProductId = offeredProduct.ProductId,
                        ProductNameHeader = GetLicenseName(offeredProduct.LicenseKind),
                        LicenseKind = offeredProduct.LicenseKind,
                        WelrazoPointsBonusAmount = offeredProduct.LicenseKind == LicenseKind.WelrazoPremiumUltimate ? CrossPlatformConstants.ForeverUnlockWelrazoPointsBonus : 0,
                        Features = _licenseManager.GetLicenseProductFeatureDetails(offeredProduct.LicenseKind)
                            .Where(f => f.IsVisible)
                            .Select(f => new OfflineModeSettingsPurchaseOptionFeatureModel(f.ShortDescription, f.LongDescription))
                            .ToList(),
                        DisplayOrder = (short)offeredProduct.LicenseKind
                    };
                    // The list is always created, so a tier without a store product has an empty
                    // list instead of null.
                    purchaseOption.PriceOffers = new List<OfflineModeSettingsPriceOfferModel>();
                    if (product != null)
                    {
                        // The offer is marked owned only when its product id equals the owned
                        // subscription's id. Monthly offers also note that some subscription is
                        // already owned.
                        purchaseOption.PriceOffers.Add(new OfflineModeSettingsPriceOfferModel
                        {
                            ParentProduct = purchaseOption,
                            OwnedProductId = ownedProductId == product.ProductId ? ownedProductId : null,
                            OfferId = product.ProductId,
                            CurrencyCode = product.FirstOfferCurrencyCode,
                            LocalizedPrice = product.FirstOfferLocalizedPrice,
                            Price = product.FirstOfferPrice,
                            BillingPeriod = offeredProduct.BillingPeriod,
                            HasAnySubscriptionOwned = IsSubscriptionActive && offeredProduct.BillingPeriod == BillingPeriod.Month
                        });
                    }
                    PurchaseOptions.Add(purchaseOption);
                }

                // An empty store answer shows the connection message, but the tiers are still
                // listed, each without offers.
                if (!products.Any())
                {
                    StoreProductsFetchingError = AppResources.PleaseCheckYourInternetConnection;
                }
            }
            catch (OperationCanceledException)
            {
            }
            catch (Exception ex)
            {
                // Any other failure is logged and shown as the same connection message.
                await ex.LogException(nameof(OfflineModeSettingsViewModel));
                StoreProductsFetchingError = AppResources.PleaseCheckYourInternetConnection;
            }
            finally
            {
                // Cleared on every path, cancellation included.
                IsLoading = false;
            }
        }

        /// <summary>
        /// Buys the offer's product; the licence is rebuilt from the store's purchases only when the
        /// store reports it bought and acknowledged. The one-time Ultimate product is never
        /// consumed: App's purchases check (on start and resume) grants its ad-free time.
        /// </summary>
        private async Task PurchaseProductOfferAsync(OfflineModeSettingsPriceOfferModel offer)
        {
            // A billing instance is fetched for each purchase, and the finally block disconnects
            // it whatever the outcome.
            var inAppBilling = DependencyResolver.GetInAppBilling();
            try
            {
                // When the connection fails, the dialog is shown and the method returns. The
                // finally block still disconnects.
                if (!await inAppBilling.ConnectAsync(true))
                {
                    await DialogHelpers.ShowSimpleMessageDialog(AppResources.Error, AppResources.PleaseCheckYourInternetConnection);
                    return;
                }

                // Monthly and yearly offers are bought as subscriptions. Every other billing
                // period, such as the Ultimate's None, is bought as a one-time purchase.
                var itemType = offer.BillingPeriod == BillingPeriod.Month || offer.BillingPeriod == BillingPeriod.Year ? ItemType.Subscription : ItemType.InAppPurchase;
                var purchase = await inAppBilling.PurchaseAsync(offer.ParentProductId, itemType);
                // A null purchase falls to the default case and shows the failure dialog.
                switch (purchase?.State)
                {
                    case PurchaseState.Purchased:
                        // Only the Purchased state changes the licence. Pending shows a notice,
                        // and Canceled shows nothing.
                        await ApplyPurchaseAsync(inAppBilling, purchase, offer.ParentLicenseKind);
                        break;
                    case PurchaseState.Pending:
                        await DialogHelpers.ShowSimpleMessageDialog(AppResources.Warning, AppResources.ProcessingPurchase);
                        break;
                    case PurchaseState.Canceled:
                        break;
                    default:
                        await DialogHelpers.ShowSimpleMessageDialog(AppResources.Error, AppResources.PurchaseFailedContent);
                        break;
                }
            }
            catch (Exception ex)
            {
                await ex.LogException(nameof(OfflineModeSettingsViewModel));
                await DialogHelpers.ShowSimpleMessageDialog(AppResources.Error, AppResources.PurchaseFailedContent);
            }
            finally
            {
                await inAppBilling.DisconnectAsync();
            }
        }

        /// <summary>
        /// Applies a bought purchase: confirms it, rebuilds the licence from the store and tells
        /// the rest of the app.
        /// </summary>
        private async Task ApplyPurchaseAsync(BaseInAppBilling inAppBilling, InAppBillingPurchase purchase, LicenseKind licenseKind)
        {
            // An unacknowledged purchase is finalized first. If the store does not confirm that,
            // the user is told it is processing and the licence stays as it was.
            if (purchase.IsAcknowledged != true
                && !(await inAppBilling.FinalizePurchaseAsync(purchase.TransactionIdentifier)).IsPurchaseFinalized(purchase.TransactionIdentifier))
            {
                await DialogHelpers.ShowSimpleMessageDialog(AppResources.Warning, AppResources.ProcessingPurchase);
                return;
            }

            // The licence is rebuilt from all one-time and subscription purchases together, not
            // from this purchase alone.
            var purchases = (await inAppBilling.GetPurchasesAsync(ItemType.InAppPurchase))
                .Concat(await inAppBilling.GetPurchasesAsync(ItemType.Subscription)).ToList();
            _licenseManager.UpdateCurrentLicenseStatusDetails(purchases);
            _licenseManager.RefreshCurrentProductFeaturesCache();

            // The Ultimate purchase sends an extra message before the general one that every
            // purchase sends.
            if (licenseKind == LicenseKind.WelrazoPremiumUltimate)
            {
                MessagingCenter.Send(this, "OnAdFreeTimeForeverPurchased");
            }

            MessagingCenter.Send(this, "OnAdFreeTimePurchased");
            // Refreshed before the dialog, because the subscription message reads
            // ActiveSubscriptionName.
            RefreshLicenseState();

            await DialogHelpers.ShowSimpleMessageDialog(AppResources.ThankYou, licenseKind == LicenseKind.WelrazoPremiumUltimate
                ? string.Format(AppResources.PurchaseForeverConfirmation, CrossPlatformConstants.ForeverUnlockWelrazoPointsBonus)
                : $"{ActiveSubscriptionName}: {AppResources.SubscriptionActive}");
        }

        /// <summary>
        /// The dialog task is not awaited, so the command returns right away.
        /// </summary>
        private void OnFeatureInfoIconTapped(object parameter)
        {
            if (parameter is OfflineModeSettingsPurchaseOptionFeatureModel feature)
            {
                DialogHelpers.ShowSimpleMessageDialog(feature.ShortDescription, feature.LongDescription);
            }
        }

        /// <summary>
        /// The store products of the paid tiers on this platform, in the order they are shown.
        /// </summary>
        private static (string ProductId, LicenseKind LicenseKind, BillingPeriod BillingPeriod)[] GetOfferedProducts()
        {
            // iOS has its own product ids. Every other platform uses the shared ids.
            var isIos = Device.RuntimePlatform == Device.iOS;
            return new[]
            {
                (isIos ? CrossPlatformConstants.WelrazoBasicSubscriptionProductIdIos : CrossPlatformConstants.WelrazoBasicSubscriptionProductId, LicenseKind.WelrazoPremiumBasic, BillingPeriod.Month),
                (isIos ? CrossPlatformConstants.WelrazoProSubscriptionProductIdIos : CrossPlatformConstants.WelrazoProSubscriptionProductId, LicenseKind.WelrazoPremiumPro, BillingPeriod.Month),
                (isIos ? CrossPlatformConstants.PurchaseForeverProductIdIos : CrossPlatformConstants.PurchaseForeverProductId, LicenseKind.WelrazoPremiumUltimate, BillingPeriod.None)
            };
        }

        /// <summary>
        /// Returns null for any kind other than the three paid tiers.
        /// </summary>
        private static string GetLicenseName(LicenseKind licenseKind)
        {
            switch (licenseKind)
            {
                case LicenseKind.WelrazoPremiumBasic:
                    return AppResources.LicenseNameWelrazoPremiumBasic;
                case LicenseKind.WelrazoPremiumPro:
                    return AppResources.LicenseNameWelrazoPremiumPro;
                case LicenseKind.WelrazoPremiumUltimate:
                    return AppResources.LicenseNameWelrazoPremiumUltimate;
                default:
                    return null;
            }
        }

        #endregion
    }
}
