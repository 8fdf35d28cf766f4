/*
 * A Xamarin.Forms page that builds its compiled XAML and broadcasts a MessagingCenter message each
 * time it leaves the screen.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.ApplicationPages.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SoundsBalanceSettingsTab : ContentPage
    {
        public SoundsBalanceSettingsTab()
        {
            InitializeComponent();   
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The sender is cast to Page, so only subscribers registered with Page as the sender
            // type receive this message.
            MessagingCenter.Send((Page)this, "OnQuickSettingsValuesChange");
        }
    }
}
