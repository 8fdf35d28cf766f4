/*
 * Page that sets its banner ad visibility from the ads-off flag when shown, and broadcasts a
 * settings-change message when left.
 */
using Welrazo.Helpers;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.ApplicationPages.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RecordingAdvancedSettingsTab : ContentPage
    {
        public RecordingAdvancedSettingsTab()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            StaticHelpers.SetBannerAdVisibility(this, StaticHelpers.HasAdsTurnedOff(), 50);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The cast makes the sender type Page, so only subscribers registered for Page senders
            // under this message receive it.
            MessagingCenter.Send(this as Page, "OnQuickSettingsValuesChange");
        }
    }
}
