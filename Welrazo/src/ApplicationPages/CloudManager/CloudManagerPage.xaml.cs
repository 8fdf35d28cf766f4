/*
 * Hosts the cloud manager screen: the page builds its view model around its own navigation, binds
 * to it, and on each appearance awaits the view model's appearing hook before applying banner ad
 * visibility.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Welrazo.Helpers;
using Welrazo.ViewModels.CloudManager;

namespace Welrazo.ApplicationPages.CloudManager
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CloudManagerPage : ContentPage
    {
        private CloudManagerViewModel _vm;

        public CloudManagerPage()
        {
            InitializeComponent();

            // Passing the page's Navigation lets the view model navigate from this page without
            // holding the page itself.
            _vm = new CloudManagerViewModel(Navigation);

            BindingContext = _vm;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // Awaited first, so the ad visibility call below runs only after the view model's hook
            // completes.
            await _vm.OnHostPageAppearing();

            // Banner ads
            StaticHelpers.SetBannerAdVisibility(this, StaticHelpers.HasAdsTurnedOff(), 50);
        }
    }
}
