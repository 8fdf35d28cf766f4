/*
 * Settings page whose view model, built with the page's Navigation, is its binding context;
 * settings are added on each appearance and cleared on disappearance, and the banner ad is shown
 * or hidden.
 */
using Welrazo.ViewModels.Settings;
using Welrazo.Helpers;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.ApplicationPages.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SettingsList : ContentPage
    {
        SettingsListViewModel _vm;

        public SettingsList()
        {
            InitializeComponent();

            _vm = new SettingsListViewModel(Navigation);
            BindingContext = _vm;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Paired with the clear in OnDisappearing, so every return to this page rebuilds the
            // list.
            _vm.AddAvailableSettings();

            StaticHelpers.SetBannerAdVisibility(
                this,
                StaticHelpers.HasAdsTurnedOff(),
                50);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            _vm.ClearAvailableSettings();
        }
    }
}
