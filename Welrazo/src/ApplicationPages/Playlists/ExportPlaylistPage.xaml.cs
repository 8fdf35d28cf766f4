/*
 * Hosts the playlist export screen, bound to the supplied view model, with a save/share options
 * dialog laid over its root grid. Each time the page appears, the view model receives the page's
 * navigation, and the dialog is built on a background task and then added to the grid on the main
 * thread. The toolbar button opens the dialog, and its cancel event or the back button closes it.
 * When the page disappears, the dialog is detached and discarded, so the next appearance builds a
 * fresh one.
 */
using Welrazo.AnimatedDialogs;
using Welrazo.Helpers;
using Welrazo.ViewModels;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.ApplicationPages.Playlists
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ExportPlaylistPage : ContentPage
    {
        private SaveShareMetronomeOptionsDialog _saveShareMetronomeOptionsDialog;
        private ExportPlaylistViewModel _viewModel;

        public ExportPlaylistPage(ExportPlaylistViewModel viewModel)
        {
            InitializeComponent();

            _viewModel = viewModel;

            BindingContext = _viewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // This is set on every appearance, so the view model always uses this page's current
            // navigation stack.
            _viewModel.ParentNavigation = Navigation;

            Task.Run(() => InitializeControls());
            StaticHelpers.SetBannerAdVisibility(this, StaticHelpers.HasAdsTurnedOff(), 50);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            if (_saveShareMetronomeOptionsDialog != null)
            {
                _saveShareMetronomeOptionsDialog.OnCancelClicked -= SaveShareMetronomeOptionsDialog_OnCancelClicked;
                GridRoot.Children.Remove(_saveShareMetronomeOptionsDialog);
                // Clearing the field lets the next InitializeControls call build a new dialog.
                _saveShareMetronomeOptionsDialog = null;
            }
        }

		protected override bool OnBackButtonPressed()
		{
			// If the dialog is open, the back press only starts closing it and returns true to
			// consume the press; otherwise the default back handling runs.
			if (_saveShareMetronomeOptionsDialog?.IsOpened ?? false)
			{
                _saveShareMetronomeOptionsDialog.CloseDialog(defaultDurationMilliseconds: 300);
                return true;
            }

			return base.OnBackButtonPressed();
		}

		private void InitializeControls()
		{
            if (_saveShareMetronomeOptionsDialog == null)
            {
                _saveShareMetronomeOptionsDialog = new SaveShareMetronomeOptionsDialog();
                _saveShareMetronomeOptionsDialog.OnCancelClicked += SaveShareMetronomeOptionsDialog_OnCancelClicked;
                Device.BeginInvokeOnMainThread(() =>
                {
                    // The field is checked again because OnDisappearing may have cleared it before
                    // this main-thread callback runs.
                    if (_saveShareMetronomeOptionsDialog != null)
                    {
                        GridRoot.Children.Add(_saveShareMetronomeOptionsDialog);
                        // The dialog spans three grid rows so that it overlays the page content.
                        Grid.SetRowSpan(_saveShareMetronomeOptionsDialog, 3);
                    }
                });
            }
		}

		private async void ToolbarShareExport_Clicked(object sender, EventArgs e)
        {
            // The field is null until the background initialization has run, and again after the
            // page disappears.
            if (_saveShareMetronomeOptionsDialog != null)
                await _saveShareMetronomeOptionsDialog.OpenDialog(defaultDurationMilliseconds: 300);
        }

        private async void SaveShareMetronomeOptionsDialog_OnCancelClicked(object sender, EventArgs e)
        {
            if (_saveShareMetronomeOptionsDialog != null)
                await _saveShareMetronomeOptionsDialog.CloseDialog(defaultDurationMilliseconds: 300);
        }
    }
}
