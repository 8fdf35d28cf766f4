/*
 * Builds a view model around the page's navigation and binds it, then loads directory files each
 * time the page appears and clears them when it disappears.
 */
using Welrazo.ViewModels.RecordsBrowsing;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.ApplicationPages.RecordsBrowsing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RecordsListPage : ContentPage
    {
        private RecordsListViewModel _viewModel;

        public RecordsListPage()
        {
            InitializeComponent();

            // One view model is created per page instance and receives this page's Navigation
            // object.
            _viewModel = new RecordsListViewModel(Navigation);
            BindingContext = _viewModel;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();

            Helpers.StaticHelpers.SetBannerAdVisibility(this, Helpers.StaticHelpers.HasAdsTurnedOff(), 50);
            await _viewModel.LoadDirectoryFiles();
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Because OnAppearing always reloads, clearing here means each later appearance
            // repopulates the list from LoadDirectoryFiles.
            _viewModel.ClearDirectoryFiles();
        }
    }
}
