/*
 * Switch toggles on this quick settings page are broadcast as an "OnQuickSettingsMenuChanging"
 * message, but only after the page has first appeared, so any toggle raised earlier is ignored.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Welrazo.CustomControls;
using Welrazo.ViewModels.Settings;

namespace Welrazo.ApplicationPages.Settings
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class QuickSettingsOptions : ContentPage
    {

        /// <summary>
        /// Starts false, becomes true on the first OnAppearing, and is never reset afterwards.
        /// </summary>
        private volatile bool _hasInitialized;

        /// <summary>
        /// Page for the user to select what settings values to display in the quick settings
        /// </summary>
        public QuickSettingsOptions()
        {
            this.InitializeComponent();
            this._hasInitialized = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            this._hasInitialized = true;
        }

        void OnSwitchSettingsEntry_ToggledChanged(object sender, ToggledEventArgs e)
        {
            // For example, a toggle raised before OnAppearing sends nothing.
            if(this._hasInitialized)
            {
                // The message is sent with this page as a Page, so only subscribers registered for
                // the Page sender type receive it.
                MessagingCenter.Send<Page>(this, "OnQuickSettingsMenuChanging");
            }
        }
    }
}
