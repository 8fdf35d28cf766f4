using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Welrazo.AnimatedDialogs;
using Welrazo.ExceptionsReporting;
using Welrazo.Helpers;
using Welrazo.ViewModels.PlaylistEditor;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.ApplicationPages.Playlists
{
    /// <summary>
    /// A page that allows playlist editing.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlaylistEditorPage : ContentPage
    {
        // constants
        private const int MetronomesLoadingPageTransitionThreshold = 200; // 200 ms added to delay metronome loading so that page transition is smoother

        // fields
        private PlaylistEditorViewModel _viewModel;
        private TutorialTemplateDialog _editPlaylistTutorialDialog;
        
        /// <summary>
        /// Initializes an instance of <see cref="PlaylistEditorPage" />.
        /// </summary>
        /// <param name="viewModel">A view model for this page.</param>
        public PlaylistEditorPage(PlaylistEditorViewModel viewModel)
        {
            InitializeComponent();

            BindingContext = viewModel;
            _viewModel = viewModel;
        }

        /// <summary>
        /// Occurs when the page appears.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();

            // Subscribed on appearing and unsubscribed on disappearing, so the handler is attached
            // only once per appearance.
            GridBottomButtons.PropertyChanged += GridBottomButtons_PropertyChanged;

            // The delay lets the page transition finish before the view model loads metronomes;
            // removing it can make the transition stutter.
            await Task.Delay(MetronomesLoadingPageTransitionThreshold);
            await _viewModel.OnHostPageAppearing();

            if (Device.RuntimePlatform != Device.UWP)
            {
                // On platforms other than UWP the dialog is created off the UI thread; on UWP it
                // is created directly on the calling thread.
                await Task.Run(() =>
                {
                    DisplayTutorialDialogIfNotLearned();
                });
            }
            else
            {
                DisplayTutorialDialogIfNotLearned();
            }

            StaticHelpers.SetBannerAdVisibility(this, StaticHelpers.HasAdsTurnedOff(), 50);
        }

        /// <summary>
        /// Occurs when the page disappears.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            GridBottomButtons.PropertyChanged -= GridBottomButtons_PropertyChanged;

            if (_editPlaylistTutorialDialog != null)
            {
                // Removing the dialog and unsubscribing here means the next appearance creates a
                // fresh dialog if the tutorial is still not learned.
                GridRoot.Children.Remove(_editPlaylistTutorialDialog);
                _editPlaylistTutorialDialog.OnUnderstoodClicked -= EditPlaylistTutorialDialog_OnUnderstoodClicked;
                _editPlaylistTutorialDialog = null;
            }

            _viewModel.OnHostPageDisappearing();
        }

        /// <summary>
        /// Occurs when the back button is pressed.
        /// </summary>
        /// <returns><c>true</c> key was handled; otherwise <c>false</c>.</returns>
        protected override bool OnBackButtonPressed()
        {
            // The view model gets the first chance to handle back, for example to close its own
            // overlays.
            if (_viewModel.OnBackButtonPressed())
                return true;

            return base.OnBackButtonPressed(); // base does not do anything for mobiles; it is needed for UWP for back key to work
        }

        /// <summary>
        /// A method that fades bottom buttons in or out when their visibility changes.
        /// </summary>
        private void GridBottomButtons_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == IsVisibleProperty.PropertyName)
            {
                if (GridBottomButtons.IsVisible)
                    GridBottomButtons.FadeTo(1, 300, Easing.SpringIn);
                else
                    GridBottomButtons.FadeTo(0, 300, Easing.SpringOut);
            }
        }

        /// <summary>
		/// Displays tutorial dialog if it was not learned already.
		/// </summary>
		private void DisplayTutorialDialogIfNotLearned()
        {
            // The null check keeps a second dialog from being created when the page appears again
            // while one is still shown.
            if (_editPlaylistTutorialDialog == null && !StaticValues.Settings.IsEditPlaylistlDialogDisabled)
            {
                _editPlaylistTutorialDialog = TutorialDialogsFactory.CreatePlaylistEditorTutorialDialog(true);

                _editPlaylistTutorialDialog.OnUnderstoodClicked += EditPlaylistTutorialDialog_OnUnderstoodClicked;

                // Adding the dialog to the visual tree must happen on the main thread, since this
                // method may run on a background thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    if (_editPlaylistTutorialDialog != null)
                    {
                        // The field is checked again here because the dialog may have been removed
                        // and nulled by OnDisappearing between queuing this work and running it on
                        // the main thread.
                        GridRoot.Children.Add(_editPlaylistTutorialDialog);
                        // The dialog spans three rows so it covers the page as an overlay.
                        Grid.SetRowSpan(_editPlaylistTutorialDialog, 3);
                        await _editPlaylistTutorialDialog.OpenDialog(300);
                    }
                });
            }
        }

        /// <summary>
        /// An event that occurs when the "Understood" button of an editing tutorial is clicked.
        /// </summary>
        private async void EditPlaylistTutorialDialog_OnUnderstoodClicked(object sender, EventArgs e)
        {
            try
            {
                if (_editPlaylistTutorialDialog != null)
                {
                    // The setting is saved before the close animation so the tutorial stays
                    // disabled even if closing fails.
                    StaticValues.Settings.IsEditPlaylistlDialogDisabled = true;

                    await _editPlaylistTutorialDialog.CloseDialog(300);

                    GridRoot.Children.Remove(_editPlaylistTutorialDialog);
                    _editPlaylistTutorialDialog.OnUnderstoodClicked -= EditPlaylistTutorialDialog_OnUnderstoodClicked;
                    _editPlaylistTutorialDialog = null;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged here because an async void handler would otherwise crash
                // the app.
                await ex.LogException("XamarinBug").ConfigureAwait(false);
            }
        }
    }
}
