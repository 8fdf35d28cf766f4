/*
 * Camera settings page that builds its own view model as binding context and, each time it
 * appears, notifies that view model and resets banner ad visibility.
 */
using Welrazo.Helpers;
using Welrazo.ViewModels.Settings;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.ApplicationPages.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CameraSettings : ContentPage
    {
        private CameraSettingsViewModel _viewModel;

        public CameraSettings()
        {
            InitializeComponent();
            // Created once per page instance, so every later appearance reuses this same view
            // model.
            _viewModel = new CameraSettingsViewModel();
            BindingContext = _viewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            _viewModel.OnViewPageAppeared();
            // Re-read each time so the banner follows the current ads-off state.
            StaticHelpers.SetBannerAdVisibility(this, StaticHelpers.HasAdsTurnedOff(), 50);
        }
    }
}
