using Welrazo.Helpers;
using Welrazo.ViewModels.Settings;
using Shared.PlatformComponents.GenericTasksLauncher.Interfaces;
using System;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.ApplicationPages.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OfflineModeSettings : ContentPage
    {
        private OfflineModeSettingsViewModel _viewModel;
        private CancellationTokenSource _pricesLoadingCancellationTokenSource;
        private IGenericTasksLauncher _tasksLauncher;

        /// <summary>
        /// The view model gets this page's Navigation plus the license manager and billing service.
        /// </summary>
        public OfflineModeSettings()
        {
            InitializeComponent();

            // The offer cards take their feature rows and price buttons from these templates,
            // built in code by the other pieces of this page.
            Resources.Add("purchaseOptionFeatureTemplate", CreatePurchaseOptionFeatureTemplate());
            Resources.Add("priceOfferTemplate", CreatePriceOfferTemplate());

            _viewModel = new OfflineModeSettingsViewModel(Navigation, DependencyResolver.LocalGetLicenseManager(), DependencyResolver.GetBillingService());
            BindingContext = _viewModel;

            _tasksLauncher = DependencyResolver.GetGenericTasksLauncher();
        }

        protected async override void OnAppearing()
        {
            base.OnAppearing();

            _pricesLoadingCancellationTokenSource = new CancellationTokenSource();

            // Runs on every appearance, so products are fetched again each time the page returns;
            // does nothing if ViewModel or the command is null. OnHostPageAppearing below joins
            // this fetch rather than starting a second one.
            ViewModel?.FetchLocalizedStoreProductsCommand?.Execute(null);

            // The await yields, so the subscription and banner update below run only after prices
            // finish loading or the token is cancelled; leaving the page before then means they
            // run after OnDisappearing has unsubscribed.
            await _viewModel.OnHostPageAppearing(_pricesLoadingCancellationTokenSource.Token);

            // Subscribed per appearance and removed in OnDisappearing, so a purchase hides the
            // banner only while the page is shown.
            MessagingCenter.Subscribe<OfflineModeSettingsViewModel>(this, "OnAdFreeTimePurchased", OnAdFreeTimePurchased);

            StaticHelpers.SetBannerAdVisibility(this, StaticHelpers.HasAdsTurnedOff(), 50);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // A fresh source is created on every appearance, so cancelling here stops only this
            // visit's price loading.
            _pricesLoadingCancellationTokenSource.Cancel();
            _pricesLoadingCancellationTokenSource.Dispose();

            MessagingCenter.Unsubscribe<OfflineModeSettingsViewModel>(this, "OnAdFreeTimePurchased");
        }

        /// <summary>
        /// Rechecks the ad-free state right after a purchase so the banner hides without leaving
        /// the page.
        /// </summary>
        private void OnAdFreeTimePurchased(OfflineModeSettingsViewModel obj)
        {
            StaticHelpers.SetBannerAdVisibility(this, StaticHelpers.HasAdsTurnedOff(), 50);
        }

        private void PrivacyPolicyLabel_Tapped(object sender, EventArgs e)
        {
            _tasksLauncher.OpenWebUri(StaticHelpers.GetPrivacyPolicyUrl());
        }

        private void TermsOfUseLabel_Tapped(object sender, EventArgs e)
        {
            _tasksLauncher.OpenWebUri(StaticHelpers.GetTermsOfUseUrl());
        }
    }
}
