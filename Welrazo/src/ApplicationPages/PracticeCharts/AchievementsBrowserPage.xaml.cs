/*
 * Xamarin.Forms page that binds an achievements view model and forwards appearing, disappearing
 * and back-button events to it. On each appearance it may overlay a tutorial dialog unless a
 * setting marks it as learned. The `_achievementsTutorialDialog` field is the state shared by
 * every method here: it is created off the main thread, added to `GridRoot` on the main thread,
 * and cleared either when the page disappears or when the user acknowledges the dialog.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Welrazo.AnimatedDialogs;
using Welrazo.ExceptionsReporting;
using Welrazo.Helpers;
using Welrazo.ViewModels.PracticeCharts;
using FormsHelper.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.ApplicationPages.PracticeCharts
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AchievementsBrowserPage : ContentPage, IGridRootPage
    {
        /************************ reference to viewmodel ************************/
        AchievementsBrowserViewModel _viewModel;

        /************************ tutorial dialog display ************************/
        TutorialTemplateDialog _achievementsTutorialDialog;

        /************************ responsibility for the page layout is now here ************************/

        public Grid GridRootLayout => GridRoot;

        // constructors
        public AchievementsBrowserPage(AchievementsBrowserViewModel viewModel)
        {
            InitializeComponent();

            // The view model receives the page's navigation before binding, so its commands can
            // push or pop pages.
            viewModel.Navigation = Navigation;
            BindingContext = viewModel;
            _viewModel = viewModel;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The view model's appearing work finishes before the tutorial is scheduled.
            await _viewModel.OnHostPageAppearing();

            // show the tutorial dialog (unless it's disabled)
            Task.Run(() => DisplayTutorialDialogIfNotLearned());

            // Banner visibility follows the ad-free state.
            StaticHelpers.SetBannerAdVisibility(this, StaticHelpers.HasAdsTurnedOff(), 50);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _viewModel.OnHostPageDisappearing();

            // Destroy the tutorial dialog if it's open
            if (_achievementsTutorialDialog != null)
            {
                GridRoot.Children.Remove(_achievementsTutorialDialog);
                // Unsubscribing means a discarded dialog can no longer invoke the handler.
                _achievementsTutorialDialog.OnUnderstoodClicked -= AchievementsTutorialDialog_OnUnderstoodClicked;
                _achievementsTutorialDialog = null;
            }
        }

        protected override bool OnBackButtonPressed()
        {
            // The view model gets the first chance at the back press, and true means it consumed
            // it.
            bool hasHandledBackButton = _viewModel.OnHostPageBackButtonPressed();
            if (hasHandledBackButton) return true;

            return base.OnBackButtonPressed();
        }

        // Tutorial dialog display control below

        private void DisplayTutorialDialogIfNotLearned()
        {
            if (_achievementsTutorialDialog == null && !StaticValues.Settings.IsAchievementsDialogDisabled)
            {
                _achievementsTutorialDialog = TutorialDialogsFactory.CreateAchievementsTutorialDialog(true);
                _achievementsTutorialDialog.OnUnderstoodClicked += AchievementsTutorialDialog_OnUnderstoodClicked;

                // open the dialog, call once just available
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Disappearing may clear the field before this queued callback runs, so
                    // nothing is added then.
                    if (_achievementsTutorialDialog == null) return;

                    GridRoot.Children.Add(_achievementsTutorialDialog);
                    // The dialog spans three rows from row 0 of `GridRoot`.
                    Grid.SetRowSpan(_achievementsTutorialDialog, 3);
                    _achievementsTutorialDialog.OpenDialog();
                });
            }
        }

        private async void AchievementsTutorialDialog_OnUnderstoodClicked(object sender, EventArgs e)
        {
            try
            {
                if (_achievementsTutorialDialog != null)
                {
                    // The flag is stored before the close animation, so the dialog won't reappear
                    // even if closing throws.
                    StaticValues.Settings.IsAchievementsDialogDisabled = true;
                    await _achievementsTutorialDialog.CloseDialog();
                    GridRoot.Children.Remove(_achievementsTutorialDialog);
                    _achievementsTutorialDialog.OnUnderstoodClicked -= AchievementsTutorialDialog_OnUnderstoodClicked;
                    _achievementsTutorialDialog = null;
                }
            }
            catch (Exception ex)
            {
                // In an `async void` handler an uncaught exception would escape to the
                // synchronization context, so it is logged here instead.
                await ex.LogException("XamarinBug").ConfigureAwait(false);
            }

        }
    }
}
