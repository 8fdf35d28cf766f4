/*
 * Builds the metronome screen each time the page appears. It creates the diode strip, the sequence
 * timeline, the markers list and its opener, the previous/next bar, the play/record buttons, the
 * camera control and two dialogs. It binds them to the page's MetronomePageViewModel and queues
 * their insertion into the XAML grids on the main thread. On UWP this setup runs inline; on other
 * platforms it runs on thread-pool tasks. Layout switches between a two-column landscape
 * arrangement and a three-row portrait one, and is recomputed whenever the integer page size
 * changes. On disappearing, most of these views and the hardware keyboard listener are detached
 * and nulled, so the next OnAppearing creates them again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Welrazo.AnimatedDialogs;
using Welrazo.CustomControls.Metronomes;
using Welrazo.Enums;
using Welrazo.Helpers;
using Welrazo.Models;
using Welrazo.ViewModels;
using Welrazo.Views;
using FormsHelper.Controls;
using FormsHelper.Utils;
using Shared.CameraControl.Views;
using Shared.PlatformComponents.HardwareKeyboardManager.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MetronomePreviousNext = Welrazo.CustomControls.MetronomePreviousNext;

namespace Welrazo.ApplicationPages.Metronomes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ComplexMetronomePage : ContentPage, IGridRootPage
    {
        private MetronomeDiodesView _metronomeDiodesView;
        private MetronomeSequenceState _metronomeSequenceState;
        private StackLayout _btnOpenMetronomeMarkersDialog;
        private MetronomeMarkersListDialog _metronomeMarkersListDialog;
        private MetronomePreviousNext _metronomePreviousNext;
        private CameraControlView _cameraControlView;
        private TempoMultiplierSetupDialog _tempoMultiplierSetupDialog;
        private AudioTrackMetronomeVolumeControlDialog _audioTrackMetronomeVolumeControlDialog;
        private QuickButton _btnPlayStop;
        private QuickButton _btnRecord;
        /// <summary>
        /// Last page size seen by SizeChanged, truncated to int. Both stay 0 until the first valid
        /// size arrives, so the "width &gt; height" checks in the Instantine methods choose the
        /// portrait placement until then.
        /// </summary>
        private int _recentWidth;
        private int _recentHeight;
        private MetronomePageViewModel _viewModel;
        private IHardwareKeysListener _keyboardManager;
        /// <summary>
        /// Snapshot of the user's key bindings, taken in InstantineKeyboardManager and searched by
        /// both key handlers.
        /// </summary>
        private List<HardwareKeyboardKeyBindingModel> _keyboardSettings;

        /// <summary>
        /// Each of these properties reports false when its dialog has not been created yet or was
        /// released in OnDisappearing, through the null-conditional with a false fallback.
        /// </summary>
        public bool IsTempoMultiplierSetupDialogOpened => _tempoMultiplierSetupDialog?.IsOpened ?? false;

        public bool IsAudioTrackMetronomeVolumeControlDialogOpened =>
            _audioTrackMetronomeVolumeControlDialog?.IsOpened ?? false;

        public bool IsMetronomeMarkersListDialogOpened => _metronomeMarkersListDialog?.IsOpened ?? false;

        /// <summary>
        /// Exposes the XAML root grid through IGridRootPage.
        /// </summary>
        public Grid GridRootLayout => GridRoot;

        /// <summary>
        /// The view model becomes the page's BindingContext here, so the Source-less bindings
        /// created later in the Instantine methods resolve against it once their views are in the
        /// page's tree.
        /// </summary>
        public ComplexMetronomePage(MetronomePageViewModel viewModel)
        {
            InitializeComponent();
            _recentWidth = 0;
            _recentHeight = 0;
            _viewModel = viewModel;
            BindingContext = _viewModel;
        }

        #region events handlers

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Off UWP, the four setup steps are queued on the thread pool and run concurrently
            // with each other and with the rest of this method. On UWP they run inline, in order,
            // before the lines below. Either way, every change to the visual tree inside them goes
            // through Device.BeginInvokeOnMainThread.
            if (Device.RuntimePlatform != Device.UWP)
            {
                Task.Run(() => InstantineControls());
                Task.Run(() => InstantineKeyboardManager());
                Task.Run(() => { _viewModel.PreLoadPlaylistData(); });
                Task.Run(() => InstantineTempoMultiplierDialog());
            }
            else
            {
                InstantineControls();
                InstantineKeyboardManager();
                _viewModel.PreLoadPlaylistData();
                InstantineTempoMultiplierDialog();
            }
            
            // The volume dialog is always created on the calling thread, and its grid insertion is
            // then queued like the others.
            InstantineAudioTrackMetronomeVolumeControlDialog();
            _viewModel.SetPlayStopButton(_btnPlayStop);
            _viewModel.RefreshCameraViewVisibility();
            _viewModel.EnableLicenseChecking();
            // The appearing message is sent only when recording is enabled. It pairs with the
            // disappearing message sent under the same setting in OnDisappearing.
            if (StaticValues.Settings.IsRecordingEnabled)
            {
                MessagingCenter.Send<Page>(this, "OnHostPageAppearing");
            }

            // Speech engine and screen-sleep state are set up here and undone in OnDisappearing,
            // under the same settings flags for speech.
            if (StaticValues.Settings.IsSpeechSynthesisEnabled)
            {
                _viewModel.InitializeSpeechEngine();
            }

            if (StaticValues.Settings.IsScreenSleepBlocked)
            {
                _viewModel.DisableScreenSleep();
            }

            // Both layout methods return immediately while Width or Height is not yet positive, so
            // before the first layout pass only SizeChanged ends up applying the arrangement.
            SetGridRootConfiguration();
            SetControlsGridConfiguration();
            // Slider orientation is computed from the stored size, which is still 0 by 0 until
            // SizeChanged has run once.
            _audioTrackMetronomeVolumeControlDialog?.ChangeSlidersOrientation(_recentWidth, _recentHeight);
            StaticHelpers.SetBannerAdVisibility(this, StaticHelpers.HasAdsTurnedOff(), 50);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Screen sleep is re-enabled unconditionally, whether or not OnAppearing disabled it.
            _viewModel.EnableScreenSleep();
            if (StaticValues.Settings.IsRecordingEnabled)
            {
                MessagingCenter.Send<Page>(this, "OnHostPageDisappearing");
            }

            if (StaticValues.Settings.IsSpeechSynthesisEnabled)
            {
                _viewModel.DisposeSpeechEngine();
            }

            // Each created view is removed from its grid and its field is nulled. Because every
            // Instantine method builds only when its field is null, this is what makes the next
            // OnAppearing build fresh instances.
            if (_metronomeDiodesView != null)
            {
                GridMetronomeSequenceState.Children.Remove(_metronomeDiodesView);
                _metronomeDiodesView = null;
            }

            if (_metronomeSequenceState != null)
            {
                GridMetronomeSequenceState.Children.Remove(_metronomeSequenceState);
                // The tempo-label handler attached in InstantineMetronomeSequenceState is detached
                // before the view is dropped.
                _metronomeSequenceState.OnTempoLabelTapped -= MetronomeSequenceState_OnTempoLabelTapped;
                _metronomeSequenceState = null;
                _metronomeDiodesView = null;
            }

            if (_metronomeMarkersListDialog != null)
            {
                GridMetronomeSequenceState.Children.Remove(_metronomeMarkersListDialog);
                _metronomeMarkersListDialog = null;
            }

            if (_metronomePreviousNext != null)
            {
                GridRoot.Children.Remove(_metronomePreviousNext);
                _metronomePreviousNext = null;
            }

            if (_cameraControlView != null)
            {
                GridButtons.Children.Remove(_cameraControlView);
                _cameraControlView = null;
            }

            if (_tempoMultiplierSetupDialog != null)
            {
                GridRoot.Children.Remove(_tempoMultiplierSetupDialog);
                _tempoMultiplierSetupDialog = null;
            }

            if (_audioTrackMetronomeVolumeControlDialog != null)
            {
                GridRoot.Children.Remove(_audioTrackMetronomeVolumeControlDialog);
                _audioTrackMetronomeVolumeControlDialog = null;
            }

            // The listener is unsubscribed and its handlers are detached before the field is
            // cleared. Clearing it lets InstantineKeyboardManager subscribe a new listener on the
            // next appearance.
            if (_keyboardManager != null)
            {
                _keyboardManager.Unsubscribe();
                _keyboardManager.OnKeyPressed -= KeyboardManager_OnKeyPressed;
                _keyboardManager.OnKeyLongPressed -= KeyboardManager_OnKeyLongPressed;
                _keyboardManager = null;
            }
        }

        #endregion

        #region initialize controls

        /// <summary>
        /// Off UWP, the five views that sit in the sequence-state area are built in one task in a
        /// fixed order, while the player buttons and the camera control each get their own task.
        /// Within that first task, the main-thread insertions are queued in the same order: the
        /// markers dialog is added after its opener button and therefore sits above it in the
        /// grid's child order.
        /// </summary>
        private void InstantineControls()
        {
            if (Device.RuntimePlatform != Device.UWP)
            {
                Task.Run(() =>
                {
                    InstantineMetronomeDiodesView();
                    InstantineMetronomeSequenceState();
                    InstantineOpenMetronomeMarkersDialogButton();
                    InstantineMetronomeMarkersListDialog();
                    InstantineMetronomePreviousNext();
                });
                Task.Run(() => InstantinePlayerButtons());
                Task.Run(() => InstantineCameraControl());
            }
            else
            {
                InstantineMetronomeDiodesView();
                InstantineMetronomeSequenceState();
                InstantineOpenMetronomeMarkersDialogButton();
                InstantineMetronomeMarkersListDialog();
                InstantineMetronomePreviousNext();
                InstantinePlayerButtons();
                InstantineCameraControl();
            }
        }

        /// <summary>
        /// Builds the diode strip only when none exists. It copies the page's BindingContext so its
        /// Source-less bindings resolve against the page view model even before it joins the tree.
        /// Beat pattern is bound TwoWay, so pattern edits made in the strip are written back to the
        /// view model.
        /// </summary>
        private void InstantineMetronomeDiodesView()
        {
            if (_metronomeDiodesView == null)
            {
                _metronomeDiodesView = ViewFactory.GetView<MetronomeDiodesView>();
                _metronomeDiodesView.Margin = new Thickness(35, 0, 3, 0);
                _metronomeDiodesView.BindingContext = BindingContext;
                _metronomeDiodesView.IsOnTop = false;
                _metronomeDiodesView.BackgroundCornerRadiusBottom = 0;
                _metronomeDiodesView.BackgroundColor =
                    (Color) Application.Current.Resources["MetronomeDarkerFirst"];
                _metronomeDiodesView.CowbellDiodeColor = (Color) Application.Current.Resources["PrimaryDark"];
                _metronomeDiodesView.AccentDiodeColor = (Color) Application.Current.Resources["Primary"];
                _metronomeDiodesView.HelperDiodeColor = (Color) Application.Current.Resources["PrimaryLight"];

                _metronomeDiodesView.SetBinding(MetronomeDiodesView.BeatsPerBarProperty,
                    new Binding(nameof(_viewModel.MeterNumerator)));
                _metronomeDiodesView.SetBinding(MetronomeDiodesView.BarBaseProperty,
                    new Binding(nameof(_viewModel.MeterDenominator)));
                _metronomeDiodesView.SetBinding(MetronomeDiodesView.BeatPatternProperty,
                    new Binding(nameof(_viewModel.BeatPattern), BindingMode.TwoWay));
                Device.BeginInvokeOnMainThread(() =>
                {
                    // This is re-checked inside the queued callback because OnDisappearing may
                    // null the field before the callback runs. In that case nothing is added.
                    if (_metronomeDiodesView != null)
                    {
                        // The strip occupies row 0 across columns 0 and 1. Column 2 is reserved
                        // for the markers opener.
                        GridMetronomeSequenceState.Children.Add(_metronomeDiodesView);
                        Grid.SetRow(_metronomeDiodesView, 0);
                        Grid.SetColumn(_metronomeDiodesView, 0);
                        Grid.SetColumnSpan(_metronomeDiodesView, 2);
                    }
                });
            }
        }

        /// <summary>
        /// Unlike the diode strip, no BindingContext is assigned here. Its bindings resolve through
        /// the context inherited from GridMetronomeSequenceState once it has been added. Position
        /// and length are bound TwoWay, so timeline changes made in the control flow back to the
        /// view model.
        /// </summary>
        private void InstantineMetronomeSequenceState()
        {
            if (_metronomeSequenceState == null)
            {
                _metronomeSequenceState = new MetronomeSequenceState
                {
                    Margin = new Thickness(35, 0, 3, 6)
                };
                _metronomeSequenceState.SetBinding(MetronomeSequenceState.SliderTappedCommandProperty,
                    new Binding(nameof(_viewModel.TimelineSliderTappedCommand)));
                _metronomeSequenceState.SetBinding(MetronomeSequenceState.CurrentPositionProperty,
                    new Binding(nameof(_viewModel.CurrentPosition), BindingMode.TwoWay));
                _metronomeSequenceState.SetBinding(MetronomeSequenceState.MetronomeLengthProperty,
                    new Binding(nameof(_viewModel.MetronomeLength), BindingMode.TwoWay));
                _metronomeSequenceState.SetBinding(MetronomeSequenceState.BeatsPerBarProperty,
                    new Binding(nameof(_viewModel.MeterNumerator)));
                _metronomeSequenceState.SetBinding(MetronomeSequenceState.BarBaseProperty,
                    new Binding(nameof(_viewModel.MeterDenominator)));
                _metronomeSequenceState.SetBinding(MetronomeSequenceState.TempoProperty,
                    new Binding(nameof(_viewModel.Tempo)));
                _metronomeSequenceState.SetBinding(MetronomeSequenceState.LoopsProperty,
                    new Binding(nameof(_viewModel.Loops)));
                _metronomeSequenceState.SetBinding(MetronomeSequenceState.CountInLoopsProperty,
                    new Binding(nameof(_viewModel.CountInLoops)));
                _metronomeSequenceState.SetBinding(MetronomeSequenceState.IsAudioTrackProperty,
                    new Binding(nameof(_viewModel.IsAudioTrack)));
                _metronomeSequenceState.SetBinding(MetronomeSequenceState.IsLoopedProperty,
                    new Binding(nameof(_viewModel.IsLoopedAudioTrackMetronome)));
                // Tapping the tempo label opens the tempo multiplier dialog. The handler is
                // detached in OnDisappearing.
                _metronomeSequenceState.OnTempoLabelTapped += MetronomeSequenceState_OnTempoLabelTapped;
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (_metronomeSequenceState != null)
                    {
                        // The timeline sits in row 1, columns 0 and 1, directly beneath the diode
                        // strip.
                        GridMetronomeSequenceState.Children.Add(_metronomeSequenceState);
                        Grid.SetRow(_metronomeSequenceState, 1);
                        Grid.SetColumn(_metronomeSequenceState, 0);
                        Grid.SetColumnSpan(_metronomeSequenceState, 2);
                    }
                });
            }
        }


        /// <summary>
        /// Wraps a single QuickButton in a filling StackLayout that spans both rows of column 2.
        /// The click handler reads _metronomeMarkersListDialog at click time, so after
        /// OnDisappearing has nulled it, a click does nothing.
        /// </summary>
        private void InstantineOpenMetronomeMarkersDialogButton()
        {
            if (_btnOpenMetronomeMarkersDialog == null)
            {
                _btnOpenMetronomeMarkersDialog = new StackLayout
                {
                    Spacing = 0,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };
                var actualButton = new QuickButton()
                {
                    Style = (Style) Application.Current.Resources["HideDialogArrowButtonStyle"],
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    ImageSource = StaticHelpers.GetIconFileNameForTheme("ic_arrow_left.png")
                };
                actualButton.Clicked += async (sender, args) =>
                {
                    if (_metronomeMarkersListDialog != null)
                    {
                        await _metronomeMarkersListDialog.OpenDialog(300);
                    }
                };
                Device.BeginInvokeOnMainThread(() =>
                {
                    _btnOpenMetronomeMarkersDialog.Children.Add(actualButton);
                    if (_btnOpenMetronomeMarkersDialog != null)
                    {
                        GridMetronomeSequenceState.Children.Add(_btnOpenMetronomeMarkersDialog);
                        Grid.SetRow(_btnOpenMetronomeMarkersDialog, 0);
                        Grid.SetColumn(_btnOpenMetronomeMarkersDialog, 2);
                        // The opener spans rows 0 and 1, covering the height of both the diode
                        // strip and the timeline.
                        Grid.SetRowSpan(_btnOpenMetronomeMarkersDialog, 2);
                        Grid.SetColumnSpan(_btnOpenMetronomeMarkersDialog, 1);
                    }
                });
            }
        }

        /// <summary>
        /// The markers dialog is bound to the current metronome and to the marker-tap command. It
        /// is placed at column 1 spanning two columns and both rows, so it covers the right half of
        /// the timeline area and the opener button.
        /// </summary>
        private void InstantineMetronomeMarkersListDialog()
        {
            if (_metronomeMarkersListDialog == null)
            {
                _metronomeMarkersListDialog = new MetronomeMarkersListDialog();
                _metronomeMarkersListDialog.SetBinding(MetronomeMarkersListDialog.CurrentMetronomeProperty,
                    new Binding(nameof(_viewModel.CurrentMetronome)));
                _metronomeMarkersListDialog.SetBinding(MetronomeMarkersListDialog.MarkerTappedCommandProperty,
                    new Binding(nameof(_viewModel.MetronomeMarkerTappedCommand)));
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (_metronomeMarkersListDialog != null)
                    {
                        GridMetronomeSequenceState.Children.Add(_metronomeMarkersListDialog);
                        Grid.SetRow(_metronomeMarkersListDialog, 0);
                        Grid.SetColumn(_metronomeMarkersListDialog, 1);
                        Grid.SetRowSpan(_metronomeMarkersListDialog, 2);
                        Grid.SetColumnSpan(_metronomeMarkersListDialog, 2);
                    }
                });
            }
        }

        /// <summary>
        /// The previous/next bar goes into GridRoot, not the sequence-state grid. Its playlist,
        /// current metronome and five navigation commands are bound to the page view model.
        /// </summary>
        private void InstantineMetronomePreviousNext()
        {
            if (_metronomePreviousNext == null)
            {
                _metronomePreviousNext = new MetronomePreviousNext
                {
                    Margin = new Thickness(6, 0, 6, 0)
                };
                _metronomePreviousNext.SetBinding(MetronomePreviousNext.PlaylistProperty,
                    new Binding(nameof(_viewModel.SelectedPlaylist)));
                _metronomePreviousNext.SetBinding(MetronomePreviousNext.CurrentMetronomeProperty,
                    new Binding(nameof(_viewModel.CurrentMetronome)));
                _metronomePreviousNext.SetBinding(MetronomePreviousNext.MetronomeTappedCommandProperty,
                    new Binding(nameof(_viewModel.LoadSelectedMetronomeCommand)));
                _metronomePreviousNext.SetBinding(MetronomePreviousNext.PreviousMetronomeTappedCommandProperty,
                    new Binding(nameof(_viewModel.PreviousCommand)));
                _metronomePreviousNext.SetBinding(MetronomePreviousNext.NextMetronomeTappedCommandProperty,
                    new Binding(nameof(_viewModel.ForwardCommand)));
                _metronomePreviousNext.SetBinding(MetronomePreviousNext.RewindTappedCommandProperty,
                    new Binding(nameof(_viewModel.RewindCommand)));
                _metronomePreviousNext.SetBinding(MetronomePreviousNext.FastForwardTappedCommandProperty,
                    new Binding(nameof(_viewModel.FastForwardCommand)));
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (_metronomePreviousNext != null)
                    {
                        GridRoot.Children.Add(_metronomePreviousNext);
                        // Placement uses the stored size at callback time and mirrors
                        // SetControlsGridConfiguration. For example, 800 by 480 puts the bar in
                        // row 0, column 0, spanning both rows (the whole left column). 480 by 800,
                        // or the initial 0 by 0, puts it in row 1 alone.
                        if (_recentWidth > _recentHeight)
                        {
                            Grid.SetRow(_metronomePreviousNext, 0);
                            Grid.SetColumn(_metronomePreviousNext, 0);
                            Grid.SetRowSpan(_metronomePreviousNext, 2);
                        }
                        else
                        {
                            Grid.SetRow(_metronomePreviousNext, 1);
                            Grid.SetColumn(_metronomePreviousNext, 0);
                            Grid.SetRowSpan(_metronomePreviousNext, 1);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Both buttons are built once and kept across appearances, because OnDisappearing does not
        /// null them. Each button binds CommandParameter to itself as Source, so the command
        /// receives the pressed button. This is the same object PerformKeyboardAction passes for
        /// key-triggered starts.
        /// </summary>
        private void InstantinePlayerButtons()
        {
            if (_btnPlayStop == null)
            {
                _btnPlayStop = new QuickButton
                {
                    Style = StaticValues.ComplexMetronomeButtonStyle,
                    ImageSource = StaticHelpers.GetIconFileNameForTheme("ic_play_big.png")
                };
                _btnPlayStop.SetBinding(Button.CommandProperty,
                    new Binding(nameof(_viewModel.StartStopMetronomeCommand)));
                _btnPlayStop.SetBinding(Button.CommandParameterProperty, new Binding {Source = _btnPlayStop});
            }

            if (_btnRecord == null)
            {
                _btnRecord = new QuickButton
                {
                    Style = StaticValues.ComplexMetronomeButtonStyle,
                    ImageSource = "button_record_overlay.png"
                };
                // Record button visibility follows the view model's recording flag.
                _btnRecord.SetBinding(IsVisibleProperty, new Binding(nameof(_viewModel.IsRecordingEnabled)));
                _btnRecord.SetBinding(Button.CommandProperty,
                    new Binding(nameof(_viewModel.StartStopRecordingCommand)));
                _btnRecord.SetBinding(Button.CommandParameterProperty, new Binding {Source = _btnRecord});
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                // The Parent check means a later call does not insert a button that is already in
                // a layout. Record goes in column 0, play/stop in column 1, and the camera control
                // in column 2.
                if (_btnRecord != null && _btnRecord.Parent == null)
                {
                    GridButtons.Children.Add(_btnRecord);
                    Grid.SetColumn(_btnRecord, 0);
                }

                if (_btnPlayStop != null && _btnPlayStop.Parent == null)
                {
                    GridButtons.Children.Add(_btnPlayStop);
                    Grid.SetColumn(_btnPlayStop, 1);
                }
            });
        }

        /// <summary>
        /// The camera control's BindingContext is the view model's CameraPropertiesViewModel, not
        /// the page view model. The IsVisible binding therefore looks up a property named
        /// IsRecordingEnabled on the camera view model; nameof only supplies the string. The three
        /// command bindings likewise name members of that camera view model.
        /// </summary>
        private void InstantineCameraControl()
        {
            if (_cameraControlView == null)
            {
                _cameraControlView = ViewFactory.GetView<CameraControlView>();
                _cameraControlView.Margin = new Thickness(6, 3, 6, 6);
                _cameraControlView.HorizontalOptions = LayoutOptions.FillAndExpand;
                _cameraControlView.VerticalOptions = LayoutOptions.FillAndExpand;
                _cameraControlView.IsConfirmationToastEnabled = true;
                _cameraControlView.RecordingAudioOnlyViewText = Strings.AppResources.AudioOnlyRecording;
                // The toast text after recording depends on the platform: Android uses one
                // resource string and every other platform uses the other.
                _cameraControlView.ConfirmationToastText = Device.RuntimePlatform == Device.Android
                    ? Strings.AppResources.RecordSavedIn
                    : Strings.AppResources.RecordingStopped;
                _cameraControlView.BindingContext =
                    (BindingContext as MetronomePageViewModel).CameraPropertiesViewModel;
                _cameraControlView.SetBinding(IsVisibleProperty,
                    new Binding(nameof(_viewModel.IsRecordingEnabled), BindingMode.TwoWay));
                _cameraControlView.SetBinding(CameraControlView.OnRecordingStartedCommandProperty,
                    new Binding("OnRecordingStartedCommand", BindingMode.OneWay));
                _cameraControlView.SetBinding(CameraControlView.OnRecordingStoppedCommandProperty,
                    new Binding("OnRecordingStoppedCommand", BindingMode.OneWay));
                _cameraControlView.SetBinding(CameraControlView.OnCameraExceptionCommandProperty,
                    new Binding("OnCameraExceptionCommand", BindingMode.OneWay));
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (_cameraControlView != null)
                    {
                        GridButtons.Children.Add(_cameraControlView);
                        Grid.SetColumn(_cameraControlView, 2);
                    }
                });
            }
        }

        /// <summary>
        /// The dialog gets its own view model wrapping the page view model. It is seeded with the
        /// page's current TempoMultiplier after construction. In either orientation it covers the
        /// whole root grid: two rows by two columns in landscape, or all three rows of the single
        /// portrait column.
        /// </summary>
        private void InstantineTempoMultiplierDialog()
        {
            if (_tempoMultiplierSetupDialog == null)
            {
                var viewModel = new TempoMultiplierSetupViewModel(_viewModel);
                _tempoMultiplierSetupDialog = new TempoMultiplierSetupDialog
                {
                    BindingContext = viewModel,
                    Margin = new Thickness(3, 0, 3, 3)
                };
                viewModel.TempoMultiplier = _viewModel.TempoMultiplier;
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                if (_tempoMultiplierSetupDialog != null)
                {
                    GridRoot.Children.Add(_tempoMultiplierSetupDialog);
                    if (_recentWidth > _recentHeight)
                    {
                        Grid.SetRow(_tempoMultiplierSetupDialog, 0);
                        Grid.SetColumn(_tempoMultiplierSetupDialog, 0);
                        Grid.SetRowSpan(_tempoMultiplierSetupDialog, 2);
                        Grid.SetColumnSpan(_tempoMultiplierSetupDialog, 2);
                    }
                    else
                    {
                        Grid.SetRow(_tempoMultiplierSetupDialog, 0);
                        Grid.SetColumn(_tempoMultiplierSetupDialog, 0);
                        Grid.SetRowSpan(_tempoMultiplierSetupDialog, 3);
                        Grid.SetColumnSpan(_tempoMultiplierSetupDialog, 1);
                    }
                }
            });
        }

        /// <summary>
        /// The dialog's view model receives the toast displayer from DependencyResolver together
        /// with the page view model. Its placement follows the same orientation rule as the tempo
        /// multiplier dialog, covering the whole root grid.
        /// </summary>
        private void InstantineAudioTrackMetronomeVolumeControlDialog()
        {
            if (_audioTrackMetronomeVolumeControlDialog == null)
            {
                var viewModel = new AudioTrackMetronomeVolumeControlViewModel(DependencyResolver.GetToastDisplayer(),
                    _viewModel);
                _audioTrackMetronomeVolumeControlDialog = new AudioTrackMetronomeVolumeControlDialog
                {
                    BindingContext = viewModel,
                    Margin = new Thickness(3, 0, 3, 3)
                };
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                if (_audioTrackMetronomeVolumeControlDialog != null)
                {
                    GridRoot.Children.Add(_audioTrackMetronomeVolumeControlDialog);
                    if (_recentWidth > _recentHeight)
                    {
                        Grid.SetRow(_audioTrackMetronomeVolumeControlDialog, 0);
                        Grid.SetColumn(_audioTrackMetronomeVolumeControlDialog, 0);
                        Grid.SetRowSpan(_audioTrackMetronomeVolumeControlDialog, 2);
                        Grid.SetColumnSpan(_audioTrackMetronomeVolumeControlDialog, 2);
                    }
                    else
                    {
                        Grid.SetRow(_audioTrackMetronomeVolumeControlDialog, 0);
                        Grid.SetColumn(_audioTrackMetronomeVolumeControlDialog, 0);
                        Grid.SetRowSpan(_audioTrackMetronomeVolumeControlDialog, 3);
                        Grid.SetColumnSpan(_audioTrackMetronomeVolumeControlDialog, 1);
                    }
                }
            });
        }

        /// <summary>
        /// Bindings are re-read from settings on every call. A listener is created and subscribed
        /// only when there is none yet and at least one binding exists, so with a null or empty
        /// list no keys are handled at all.
        /// </summary>
        private void InstantineKeyboardManager()
        {
            _keyboardSettings = StaticValues.Settings.HardwareKeyboardKeyBindings;
            if (_keyboardManager == null && _keyboardSettings != null && _keyboardSettings.Any())
            {
                _keyboardManager = DependencyResolver.GetHardwareKeyboardManager();
                _keyboardManager.Subscribe();
                _keyboardManager.OnKeyPressed += KeyboardManager_OnKeyPressed;
                _keyboardManager.OnKeyLongPressed += KeyboardManager_OnKeyLongPressed;
            }
        }

        /// <summary>
        /// Picks the first short-press binding whose keycode matches. For example, with bindings
        /// ("A", short, StartStopMetronome) and ("A", long, StartStopRecording), a short press of A
        /// starts or stops the metronome, while a long press goes to the other handler and toggles
        /// recording. If nothing matches, the null result makes PerformKeyboardAction return.
        /// </summary>
        private void KeyboardManager_OnKeyPressed(object sender, string keycode)
        {
            var actionBinding = _keyboardSettings.FirstOrDefault(s => !s.IsLongPress && s.ActionKeycode == keycode);
            PerformKeyboardAction(actionBinding);
        }

        private void KeyboardManager_OnKeyLongPressed(object sender, string keycode)
        {
            var actionBinding = _keyboardSettings.FirstOrDefault(s => s.IsLongPress && s.ActionKeycode == keycode);
            PerformKeyboardAction(actionBinding);
        }

        /// <summary>
        /// Key-triggered actions go through the view model's remote-controller entry point.
        /// Play/stop and record pass their own buttons, matching the CommandParameter their
        /// bindings supply on a tap, while next and previous pass null. Any action value without a
        /// case here is ignored.
        /// </summary>
        private void PerformKeyboardAction(HardwareKeyboardKeyBindingModel action)
        {
            if (action == null)
            {
                return;
            }

            switch (action.Action)
            {
                case HardwareKeyboardAction.StartStopMetronome:
                    _viewModel.ExecuteCommandFromRemoteController(_viewModel.StartStopMetronomeCommand, _btnPlayStop);
                    break;
                case HardwareKeyboardAction.StartStopRecording:
                    _viewModel.ExecuteCommandFromRemoteController(_viewModel.StartStopRecordingCommand, _btnRecord);
                    break;
                case HardwareKeyboardAction.Next:
                    _viewModel.ExecuteCommandFromRemoteController(_viewModel.ForwardCommand, null);
                    break;
                case HardwareKeyboardAction.Previous:
                    _viewModel.ExecuteCommandFromRemoteController(_viewModel.PreviousCommand, null);
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Each Hide method closes its dialog with the same 300 argument the Open calls use. It is
        /// a no-op when the dialog has not been created or was released.
        /// </summary>
        public async System.Threading.Tasks.Task HideTempoMultiplierSetupDialog()
        {
            if (_tempoMultiplierSetupDialog != null)
            {
                await _tempoMultiplierSetupDialog.CloseDialog(300);
            }
        }

        public async System.Threading.Tasks.Task HideAudioTrackMetronomeVolumeControlDialog()
        {
            if (_audioTrackMetronomeVolumeControlDialog != null)
            {
                await _audioTrackMetronomeVolumeControlDialog.CloseDialog(300);
            }
        }

        public async System.Threading.Tasks.Task HideMetronomeMarkersListDialog()
        {
            if (_metronomeMarkersListDialog != null)
            {
                await _metronomeMarkersListDialog.CloseDialog(300);
            }
        }

        #region private methods

        /// <summary>
        /// Opens the same tempo multiplier dialog as a tempo-label tap does, and only when the
        /// dialog currently exists.
        /// </summary>
        private async void BarTempoMultiplier_Clicked(object sender, EventArgs e)
        {
            if (_tempoMultiplierSetupDialog != null)
            {
                await _tempoMultiplierSetupDialog.OpenDialog(300);
            }
        }

        private async void MetronomeSequenceState_OnTempoLabelTapped(object sender, EventArgs e)
        {
            if (_tempoMultiplierSetupDialog != null)
            {
                await _tempoMultiplierSetupDialog.OpenDialog(300);
            }
        }

        /// <summary>
        /// Opens the volume dialog when it exists. Nothing happens between OnDisappearing and the
        /// next creation.
        /// </summary>
        private async void BarAudioTrackMetronomeVolumeControl_Clicked(object sender, EventArgs e)
        {
            if (_audioTrackMetronomeVolumeControlDialog != null)
            {
                await _audioTrackMetronomeVolumeControlDialog.OpenDialog(300);
            }
        }

        /// <summary>
        /// Uses the live Width and Height rather than the stored values. A square page (Width ==
        /// Height) takes the portrait branch. Landscape gives two star rows and two star columns:
        /// at 800 by 400, the rows are 220 and 180 and the columns are 320 and 480. Portrait
        /// defines three star rows and no columns, leaving a single column: at 800 tall, the rows
        /// are 320, 280 and 200.
        /// </summary>
        private void SetGridRootConfiguration()
        {
            if (Width <= 0 || Height <= 0)
            {
                return;
            }

            if (Width > Height)
            {
                GridRoot.ColumnDefinitions.Clear();
                GridRoot.RowDefinitions.Clear();
                GridRoot.RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition {Height = new GridLength(0.55, GridUnitType.Star)},
                    new RowDefinition {Height = new GridLength(0.45, GridUnitType.Star)},
                };
                GridRoot.ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition {Width = new GridLength(0.4, GridUnitType.Star)},
                    new ColumnDefinition {Width = new GridLength(0.6, GridUnitType.Star)},
                };
            }
            else
            {
                GridRoot.ColumnDefinitions.Clear();
                GridRoot.RowDefinitions.Clear();
                GridRoot.RowDefinitions = new RowDefinitionCollection()
                {
                    new RowDefinition {Height = new GridLength(0.4, GridUnitType.Star)},
                    new RowDefinition {Height = new GridLength(0.35, GridUnitType.Star)},
                    new RowDefinition {Height = new GridLength(0.25, GridUnitType.Star)},
                };
            }
        }

        /// <summary>
        /// Repositions the XAML containers and the created views so their indices match the row and
        /// column definitions from SetGridRootConfiguration; the two methods are always called
        /// together. In landscape, the sequence area is top right, the buttons are bottom right,
        /// the previous/next bar fills the left column and both dialogs span the whole 2 by 2 grid.
        /// In portrait, the three rows hold the sequence area, the previous/next bar and the
        /// buttons, and the dialogs span all three rows.
        /// </summary>
        private void SetControlsGridConfiguration()
        {
            if (Width <= 0 || Height <= 0)
            {
                return;
            }

            if (Width > Height)
            {
                // Each view is null-checked inside the queued callback, so views that are not yet
                // created or already released are simply skipped. They get their placement when
                // their own Instantine method inserts them.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (GridMetronomeSequenceState != null)
                    {
                        Grid.SetRow(GridMetronomeSequenceState, 0);
                        Grid.SetColumn(GridMetronomeSequenceState, 1);
                    }

                    if (_metronomePreviousNext != null)
                    {
                        Grid.SetRow(_metronomePreviousNext, 0);
                        Grid.SetColumn(_metronomePreviousNext, 0);
                        Grid.SetRowSpan(_metronomePreviousNext, 2);
                    }

                    if (GridButtons != null)
                    {
                        Grid.SetRow(GridButtons, 1);
                        Grid.SetColumn(GridButtons, 1);
                    }

                    if (_tempoMultiplierSetupDialog != null)
                    {
                        Grid.SetRow(_tempoMultiplierSetupDialog, 0);
                        Grid.SetColumn(_tempoMultiplierSetupDialog, 0);
                        Grid.SetRowSpan(_tempoMultiplierSetupDialog, 2);
                        Grid.SetColumnSpan(_tempoMultiplierSetupDialog, 2);
                    }

                    if (_audioTrackMetronomeVolumeControlDialog != null)
                    {
                        Grid.SetRow(_audioTrackMetronomeVolumeControlDialog, 0);
                        Grid.SetColumn(_audioTrackMetronomeVolumeControlDialog, 0);
                        Grid.SetRowSpan(_audioTrackMetronomeVolumeControlDialog, 2);
                        Grid.SetColumnSpan(_audioTrackMetronomeVolumeControlDialog, 2);
                    }
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (GridMetronomeSequenceState != null)
                    {
                        Grid.SetRow(GridMetronomeSequenceState, 0);
                        Grid.SetColumn(GridMetronomeSequenceState, 0);
                    }

                    if (_metronomePreviousNext != null)
                    {
                        Grid.SetRow(_metronomePreviousNext, 1);
                        Grid.SetColumn(_metronomePreviousNext, 0);
                        Grid.SetRowSpan(_metronomePreviousNext, 1);
                    }

                    if (GridButtons != null)
                    {
                        Grid.SetColumn(GridButtons, 0);
                        Grid.SetRow(GridButtons, 2);
                    }

                    if (_tempoMultiplierSetupDialog != null)
                    {
                        Grid.SetRow(_tempoMultiplierSetupDialog, 0);
                        Grid.SetColumn(_tempoMultiplierSetupDialog, 0);
                        Grid.SetRowSpan(_tempoMultiplierSetupDialog, 3);
                        Grid.SetColumnSpan(_tempoMultiplierSetupDialog, 1);
                    }

                    if (_audioTrackMetronomeVolumeControlDialog != null)
                    {
                        Grid.SetRow(_audioTrackMetronomeVolumeControlDialog, 0);
                        Grid.SetColumn(_audioTrackMetronomeVolumeControlDialog, 0);
                        Grid.SetRowSpan(_audioTrackMetronomeVolumeControlDialog, 3);
                        Grid.SetColumnSpan(_audioTrackMetronomeVolumeControlDialog, 1);
                    }
                });
            }
        }

        /// <summary>
        /// Re-layout happens only when the integer-truncated size differs from the stored one. A
        /// change from 800.4 to 800.9 wide leaves both at 800 and does nothing, while the first
        /// valid size after 0 by 0 always triggers it. The stored size is updated first, so the
        /// volume dialog and any later Instantine callbacks see the new orientation.
        /// </summary>
        private void ComplexMetronomePage_SizeChanged(object sender, EventArgs e)
        {
            if (Width > 0 && Height > 0)
            {
                if ((int) Width != _recentWidth || (int) Height != _recentHeight)
                {
                    _recentWidth = (int) Width;
                    _recentHeight = (int) Height;
                    SetGridRootConfiguration();
                    SetControlsGridConfiguration();
                    _audioTrackMetronomeVolumeControlDialog?.ChangeSlidersOrientation(_recentWidth, _recentHeight);
                }
            }
        }

        #endregion
    }
}
