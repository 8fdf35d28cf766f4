/*
 * Code-behind for a recording settings page that refreshes its view model and ad banner when
 * shown, and broadcasts a quick-settings change message when hidden or when its switch toggles.
 */
using Welrazo.Helpers;
using Welrazo.ViewModels.Settings;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.ApplicationPages.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RecordingBasicSettingsTab : ContentPage
    {
        public RecordingBasicSettingsTab()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// The view model is notified only when BindingContext is a
        /// RecordingBasicSettingsTabViewModel; otherwise that step is skipped.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            (BindingContext as RecordingBasicSettingsTabViewModel)?.OnViewPageAppeared();
            StaticHelpers.SetBannerAdVisibility(this, StaticHelpers.HasAdsTurnedOff(), 50);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Sends the same message as the switch handler, so subscribers also update after the
            // page is left.
            MessagingCenter.Send<Page>(this, "OnQuickSettingsValuesChange");
        }
      
        void OnSwitchRecordingEnabledEntry_ToggledChanged(object sender, ToggledEventArgs e)
        {
            MessagingCenter.Send<Page>(this, "OnQuickSettingsValuesChange");
        }
    }
}
