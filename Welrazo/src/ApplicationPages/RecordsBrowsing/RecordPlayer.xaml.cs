using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Shared.PlatformComponents.ScreenSleepManager.Interfaces;

using Welrazo.Helpers;
using Welrazo.ViewModels.RecordsBrowsing;

namespace Welrazo.ApplicationPages.RecordsBrowsing
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RecordPlayer : ContentPage
    {
        //
        // Declaration
        //
        private RecordPlayerViewModel          _viewModel;
        /// <summary>
        /// False until the page has disappeared once; gates the re-appearing message in
        /// OnAppearing.
        /// </summary>
        private bool                           _isOnAppearingEventAllowed;
        private ImageSource                    _playImage;
        private ImageSource                    _stopImage;
        private IScreenSleepManager            _screenManager;

        //
        // Initialization
        //
        public RecordPlayer(RecordPlayerViewModel viewModel)
        {
            InitializeComponent();

            // Set ViewModel
            _viewModel = viewModel;
            // Must follow InitializeComponent so the XAML bindings resolve against this view
            // model.
            BindingContext = _viewModel;

            // Screen sleep
            _screenManager = DependencyResolver.GetScreenSleepManager();

            // Preload images
            Task.Run(() =>
            {
                // Runs off the UI thread, so the play/stop icons may still be null if IsPlaying
                // changes right after construction; the button then gets no icon.
                _playImage = ImageSource.FromFile(StaticHelpers.GetIconFileNameForTheme("ic_play.png"));
                _stopImage = ImageSource.FromFile(StaticHelpers.GetIconFileNameForTheme("ic_stop.png"));
            });

            // Initial properties
            _isOnAppearingEventAllowed = false;
        }



        //
        // Page navigation events
        //

        // Show page
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Common init
            NavigationPage.SetHasNavigationBar(this, false);// Hide navigation bar (for custom navigation bar)

            // Forbid screen sleep
            _screenManager.DisableScreenSleep();

            // Notify that the player page appears again
            if (_isOnAppearingEventAllowed)
            {
                // Skipped on the first appearance, because the flag only becomes true in
                // OnDisappearing, so only a return to this page sends the message.
                MessagingCenter.Send<Page>(this, "OnMediaPlayerPageAppearing");
            }

            // Set trigger for view model properties change
            _viewModel.PropertyChanged += RecordPlayer_PropertyChanged;
        }

        // Hide page
        protected override void OnDisappearing()
        {
            // Unsubscribing here pairs with the subscription in OnAppearing, so repeated show/hide
            // never stacks duplicate handlers on the shared view model.
            base.OnDisappearing();

            // Allow screen sleep automatically after leaving playback screen
            _screenManager.EnableScreenSleep();

            // Allow appearing notification on next show
            _isOnAppearingEventAllowed = true;

            // Remove trigger for view model properties change
            _viewModel.PropertyChanged -= RecordPlayer_PropertyChanged;
        }



        //
        // Properties change events
        //
        private void RecordPlayer_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Update button Play/Stop icon
            if (e.PropertyName == nameof(_viewModel.IsPlaying))
            {
                if (_viewModel.IsPlaying)
                {
                    // Guarded because the named button may not exist yet if the event arrives
                    // early.
                    if (BtnPlayStopPlayer != null)
                        BtnPlayStopPlayer.ImageSource = (_stopImage as FileImageSource);
                }
                else
                {
                    if (BtnPlayStopPlayer != null)
                        BtnPlayStopPlayer.ImageSource = (_playImage as FileImageSource);
                }
            }

            // Update ControlPanel visibility
            if (e.PropertyName == nameof(_viewModel.IsControlPanelVisible))
            {
                if (_viewModel.IsControlPanelVisible)
                {
                    // Fading only changes opacity; IsVisible is bound to the same property, so
                    // hiding may remove the panels before the fade-out is seen.
                    ControlPanelUpper.FadeTo(1.0, 250, Easing.SpringIn);
                    ControlPanelBottom.FadeTo(1.0, 250, Easing.SpringIn);
                }
                else
                {
                    // Fade-out takes 500 ms, twice the 250 ms fade-in.
                    ControlPanelUpper.FadeTo(0.0, 500, Easing.SpringOut);
                    ControlPanelBottom.FadeTo(0.0, 500, Easing.SpringOut);
                }
            }
        }
    }
}
