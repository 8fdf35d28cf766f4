using Welrazo.ViewModels.Settings;

using Shared.Billing;

using System.Runtime.CompilerServices;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.ApplicationPages.Settings {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OfflineModeSettings : ContentPage {
        /// <summary>
        /// Store products load on each appearance, not just once.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Runs on every appearance, so products are fetched again each time the page returns;
            // does nothing if ViewModel or the command is null.
            ViewModel?.FetchLocalizedStoreProductsCommand?.Execute(null);
        }
    }
}
