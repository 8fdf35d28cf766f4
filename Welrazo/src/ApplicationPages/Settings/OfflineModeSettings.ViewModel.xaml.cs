using Welrazo.ViewModels.Settings;


using System.Runtime.CompilerServices;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.ApplicationPages.Settings {
    public partial class OfflineModeSettings : ContentPage {
        /// <summary>
        /// Store products load on each appearance, not just once (see OnAppearing).
        /// </summary>
        private OfflineModeSettingsViewModel ViewModel => _viewModel;
    }
}
