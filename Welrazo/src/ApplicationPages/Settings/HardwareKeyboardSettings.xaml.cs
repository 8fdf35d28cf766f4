/*
 * Sets up a hardware keyboard settings page bound to its view model. Each appearance starts the
 * keyboard manager and awaits the remote controller license before setting banner ad visibility;
 * each disappearance releases the keyboard manager.
 */
using System;
using System.Threading.Tasks;
using Welrazo.ViewModels.Settings;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.ApplicationPages.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class HardwareKeyboardSettings : ContentPage
    {
        private HardwareKeyboardSettingsViewModel _vm;

        public HardwareKeyboardSettings()
        {
            InitializeComponent();
            _vm = new HardwareKeyboardSettingsViewModel(Navigation);
            BindingContext = _vm;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            _vm.InitializeKeyboardManager();
            // ConfigureAwait(true) resumes on the captured context, so the banner update below
            // touches the page from there.
            await _vm.InitializeRemoteControllerLicense().ConfigureAwait(true);
            Helpers.StaticHelpers.SetBannerAdVisibility(this, Helpers.StaticHelpers.HasAdsTurnedOff(), 50);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Pairs with the initialization in OnAppearing, so each show and hide cycle starts and
            // stops the manager once.
            _vm.UninitializeKeyboardManager();
        }
    }
}
