/*
 * Shows the achievement rewards page, whose view model serves as binding context and is told when
 * the page appears; after that, the banner ad visibility is set from whether ads are turned off.
 */
using Welrazo.Helpers;
using Welrazo.ViewModels.PracticeCharts;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.ApplicationPages.PracticeCharts
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AchievementRewardsPage : ContentPage
    {
        private AchievementRewardsViewModel _viewModel;

        public AchievementRewardsPage(AchievementRewardsViewModel viewModel)
        {
            InitializeComponent();

            BindingContext = viewModel;
            _viewModel = viewModel;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Awaited before the banner call, so the ad visibility is set only after the view
            // model has handled appearing.
            await _viewModel.OnHostPageAppearing();

            StaticHelpers.SetBannerAdVisibility(this, StaticHelpers.HasAdsTurnedOff(), 50);
        }
    }
}
