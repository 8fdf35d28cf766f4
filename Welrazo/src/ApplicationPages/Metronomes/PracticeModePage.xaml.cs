/*
 * Builds and lays out a metronome practice-mode screen, and forwards hardware-key presses to the
 * metronome view model's commands. On appearing, it makes sure a beat-modifier view model exists
 * and creates its controls lazily. On platforms other than UWP the controls are created on
 * thread-pool tasks, and each control queues its own insertion into the grids with
 * BeginInvokeOnMainThread. The page switches between landscape and portrait cell layouts by
 * comparing the content's width with its height. Those sizes are cached by the size-change
 * handler, and the Instantine methods read the cache for first placement. On disappearing, it
 * closes the settings dialog, saves settings, detaches and nulls several controls so the next
 * appearance rebuilds them, and releases the keyboard listener.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.ComponentModel;
using System.Collections.Generic;
using Shared.CameraControl.Views;
using Welrazo.AnimatedDialogs;
using Welrazo.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Shared.PlatformComponents.HardwareKeyboardManager.Interfaces;
using Welrazo.CustomControls.Metronomes;
using Welrazo.Helpers;
using Welrazo.Models;
using Welrazo.Strings;
using Welrazo.Views;
using FormsHelper.Controls;
using FormsHelper.Utils;

namespace Welrazo.ApplicationPages.Metronomes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PracticeModePage : ContentPage, IGridRootPage, IMetronomeTabPage
    {
        #region Fields

        /// <summary>
        /// Navigator given at construction; its CurrentPage.Navigation is passed to the
        /// beat-modifier view model the first time the page appears.
        /// </summary>
        private IDetailsPartNavigator _parent;
        /// <summary>
        /// Created by InstantineMetronomeDiodesView; removed from the grid and nulled in
        /// OnDisappearing, so each appearance builds a new one.
        /// </summary>
        private MetronomeDiodesView _metronomeDiodesView;
        /// <summary>
        /// The tap, play/stop and record buttons are created once and never removed, so they stay
        /// in their grids across appearances.
        /// </summary>
        private QuickButton _btnTap;
        private QuickButton _btnPlayStop;
        private QuickButton _btnRecord;
        private StackLayout _btnOpenTimeSignatureDialog;
        private StackLayout _btnOpenPracticeModeSettingsDialog;
        /// <summary>
        /// Created per appearance like the diodes view; it is bound to the camera view model rather
        /// than the page's context.
        /// </summary>
        private CameraControlView _cameraControlView;

        private RegularMetronomeTempoControl _metronomeTempoControl;
        private TimeSignatureSelectorDialog _metronomeTimeSignatureDialog;
        private PracticeModeSettingsDialog _practiceModeSettingsDialog;
        /// <summary>
        /// Last integer content width and height seen by the size handler; both start at 0. While
        /// they are still 0, every "_recentWidth &gt; _recentHeight" test is false (0 &gt; 0), so
        /// controls are first placed in portrait cells until the size handler repositions them.
        /// </summary>
        private int _recentWidth;
        private int _recentHeight;

        /// <summary>
        /// Created only when at least one key binding exists; unsubscribed and nulled in
        /// OnDisappearing.
        /// </summary>
        private IHardwareKeysListener _keyboardManager;
        /// <summary>
        /// Key bindings reread from settings on each appearance; both key handlers search this
        /// list.
        /// </summary>
        private List<HardwareKeyboardKeyBindingModel> _keyboardSettings;

        /// <summary>
        /// Null when the context is of another type; most methods here dereference it without a
        /// check, so the page relies on a MetronomePageViewModel context being set before it
        /// appears.
        /// </summary>
        private MetronomePageViewModel BoundViewModel => BindingContext as MetronomePageViewModel;
        /// <summary>
        /// Reports false while the dialog has not been created yet.
        /// </summary>
        public bool IsPracticeModeControlPanelOpened => _practiceModeSettingsDialog?.IsOpened ?? false;
        public bool IsTimeSignatureDialogOpened => _metronomeTimeSignatureDialog?.IsOpened ?? false;

        #endregion
        #region IGridRootPage

        /// <summary>
        /// Exposes the XAML-named grid, content and toolbar items through the IGridRootPage
        /// interface.
        /// </summary>
        public Grid GridRootLayout => GridRoot;
        public View ContentView => Content;
        public IList<ToolbarItem> ToolbarMenu => ToolbarItems;

        #endregion

        #region Constructors

        /// <summary>
        /// Only stores the navigator and zeroes the cached size; controls are built later, on
        /// appearing.
        /// </summary>
        public PracticeModePage(IDetailsPartNavigator parent)
        {
            InitializeComponent();

            _parent = parent;
            _recentWidth = 0;
            _recentHeight = 0;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Lets a host run the appearing logic directly instead of waiting for the platform
        /// lifecycle event.
        /// </summary>
        public void ExecuteOnAppearing()
        {
            OnAppearing();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // The modifier is created only once and kept across appearances; the practice-settings
            // button and dialog bind to it.
            if (BoundViewModel.PracticeModeBeatModifier == null)
            {
                BoundViewModel.PracticeModeBeatModifier = new PracticeModeBeatModifierViewModel(_parent.CurrentPage.Navigation);
            }

            BoundViewModel.SelectedPlaylist = null;
            // Removed again in OnDisappearing, so each appear/disappear pair leaves exactly one
            // subscription.
            GridButtonsSecondRow.PropertyChanged += GridButtonsSecondRow_PropertyChanged;

            // Neither call is awaited on non-UWP platforms, so the rest of this method runs before
            // the controls exist. Each control adds itself to the grid later through the main
            // thread.
            if (Device.RuntimePlatform != Device.UWP)
            {
                Task.Run(() => InstantineControls());
                Task.Run(() => InstantineKeyboardManager());
            }
            else
            {
                InstantineControls();
                InstantineKeyboardManager();
            }

            BoundViewModel.RefreshCameraViewVisibility();
            BoundViewModel.EnableLicenseChecking();

            if (StaticValues.Settings.IsRecordingEnabled)
            {
                MessagingCenter.Send<Page>(this, "OnHostPageAppearing");
            }
            if (StaticValues.Settings.IsScreenSleepBlocked)
            {
                BoundViewModel.DisableScreenSleep();
            }

            // Both return early while the content has no size yet. In that case the size handler
            // applies the layout once a real size arrives.
            SetPlayerButtonsGridConfiguration();
            SetGridRootRowsConfiguration();
        }

        #region OnDisappearing Method

        /// <summary>
        /// Lets a host run the disappearing teardown directly.
        /// </summary>
        public void ExecuteOnDisappearing()
        {
            OnDisappearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // ClosePracticeModeControls is async void, so the dialog's CloseDialog(300) is not
            // awaited here. Teardown continues at once, and the dialog is removed from the grid
            // further down.
            ClosePracticeModeControls(null, null);
            BoundViewModel.EnableScreenSleep();
            GridButtonsSecondRow.PropertyChanged -= GridButtonsSecondRow_PropertyChanged;

            if (StaticValues.Settings.IsRecordingEnabled)
            {
                MessagingCenter.Send<Page>(this, "OnHostPageDisappearing");
            }

            // Persists the practice-mode settings before the controls that edit them are detached.
            BoundViewModel.SavePracticeModeSettings();

            // Only the diodes view, the time-signature dialog, the settings dialog and the camera
            // view are removed and nulled here. The tempo control, the two dialog-open buttons and
            // the player buttons keep their fields and stay in their grids.
            if (_metronomeDiodesView != null)
            {
                GridMetronomeControls.Children.Remove(_metronomeDiodesView);
                _metronomeDiodesView = null;
            }
            if (_metronomeTimeSignatureDialog != null)
            {
                GridMetronomeControls.Children.Remove(_metronomeTimeSignatureDialog);
                _metronomeTimeSignatureDialog = null;
            }
            if (_practiceModeSettingsDialog != null)
            {
                GridRoot.Children.Remove(_practiceModeSettingsDialog);
                // Detaches the close handler so the released dialog no longer calls back into this
                // page.
                _practiceModeSettingsDialog.OnPanelClosed -= ClosePracticeModeControls;
                _practiceModeSettingsDialog = null;
            }
            if (_cameraControlView != null)
            {
                GridButtonsSecondRow.Children.Remove(_cameraControlView);
                _cameraControlView = null;
            }
            // Nulling the listener lets InstantineKeyboardManager create a fresh one on the next
            // appearance.
            if (_keyboardManager != null)
            {
                _keyboardManager.Unsubscribe();
                _keyboardManager.OnKeyPressed -= KeyboardManager_OnKeyPressed;
                _keyboardManager.OnKeyLongPressed -= KeyboardManager_OnKeyLongPressed;
                _keyboardManager = null;
            }
        }

        #endregion

        /// <summary>
        /// On non-UWP this starts three independent tasks whose grid insertions may interleave.
        /// Inside the first task the calls run in sequence, so the time-signature dialog is queued
        /// after the tempo control and buttons whose cells it overlaps. On UWP everything runs
        /// synchronously in the same order.
        /// </summary>
        private void InstantineControls()
        {
            if (Device.RuntimePlatform != Device.UWP)
            {
                Task.Run(() =>
                {
                    InstantineMetronomeDiodesView();
                    InstantineTempoControl();
                    InstantineOpenTimeSignatureDialogButton();
                    InstantineOpenPracticeModeSettingsDialogButton();
                    InstantineTimeSignatureControlDialog();
                    InstantinePracticeModeSettingsControl();
                });
                Task.Run(() =>
                {
                    InstantinePlayerButtons();
                });
                Task.Run(() =>
                {
                    InstantineCameraControl();
                });
            }
            else
            {
                InstantineMetronomeDiodesView();
                InstantineTempoControl();
                InstantineOpenTimeSignatureDialogButton();
                InstantineOpenPracticeModeSettingsDialogButton();
                InstantineTimeSignatureControlDialog();
                InstantinePracticeModeSettingsControl();
                InstantinePlayerButtons();
                InstantineCameraControl();
            }
        }

        #region MetronomeCowbellView

        /// <summary>
        /// Builds the beat-diode strip. In landscape it occupies row 0 of column 0 only; in
        /// portrait it spans both columns. BeatPattern is bound two-way so edits made in the view
        /// reach the view model.
        /// </summary>
        private void InstantineMetronomeDiodesView()
        {
            if (_metronomeDiodesView == null)
            {
                _metronomeDiodesView = ViewFactory.GetView<MetronomeDiodesView>();
                _metronomeDiodesView.Margin = new Thickness(0, 0, 0, 0);
                // Copies the page's context so the nameof-based bindings below resolve against
                // MetronomePageViewModel properties.
                _metronomeDiodesView.BindingContext = BindingContext;
                _metronomeDiodesView.IsOnTop = false;
                _metronomeDiodesView.BackgroundCornerRadiusBottom = 32;
                _metronomeDiodesView.ParentBackgroundColor = (Color)Application.Current.Resources["MetronomeBackground"];
                _metronomeDiodesView.BackgroundColor = (Color)Application.Current.Resources["MetronomeDarkerFirst"];
                _metronomeDiodesView.CowbellDiodeColor = (Color)Application.Current.Resources["PrimaryDark"];
                _metronomeDiodesView.AccentDiodeColor = (Color)Application.Current.Resources["Primary"];
                _metronomeDiodesView.HelperDiodeColor = (Color)Application.Current.Resources["PrimaryLight"];
                _metronomeDiodesView.SetBinding(MetronomeDiodesView.BeatsPerBarProperty, new Binding(nameof(BoundViewModel.MeterNumerator)));
                _metronomeDiodesView.SetBinding(MetronomeDiodesView.BarBaseProperty, new Binding(nameof(BoundViewModel.MeterDenominator)));
                _metronomeDiodesView.SetBinding(MetronomeDiodesView.BeatPatternProperty, new Binding(nameof(BoundViewModel.BeatPattern), BindingMode.TwoWay));

                // The field is checked again inside the queued action because OnDisappearing may
                // null it between queuing and execution.
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (_metronomeDiodesView != null)
                    {
                        GridMetronomeControls.Children.Add(_metronomeDiodesView);

                        if (_recentWidth > _recentHeight)
                        {
                            Grid.SetRow(_metronomeDiodesView, 0);
                            Grid.SetColumn(_metronomeDiodesView, 0);
                            Grid.SetColumnSpan(_metronomeDiodesView, 1);
                        }
                        else
                        {
                            Grid.SetRow(_metronomeDiodesView, 0);
                            Grid.SetColumn(_metronomeDiodesView, 0);
                            Grid.SetColumnSpan(_metronomeDiodesView, 2);
                        }
                    }
                });
            }
        }

        #endregion
        #region MetronomeTempoControl

        /// <summary>
        /// The tempo control gets no explicit context; its "Tempo" and long-tap command bindings
        /// resolve once it inherits the grid's context on insertion.
        /// </summary>
        private void InstantineTempoControl()
        {
            if (_metronomeTempoControl == null)
            {
                _metronomeTempoControl = new RegularMetronomeTempoControl
                {
                    Margin = new Thickness(18, 6, 18, 0),
                };
                _metronomeTempoControl.SetBinding(RegularMetronomeTempoControl.TempoProperty, new Binding("Tempo", BindingMode.TwoWay));
                _metronomeTempoControl.SetBinding(RegularMetronomeTempoControl.WheelPickerLongTappedCommandProperty, new Binding("TempoWheelPickerLongTappedCommand"));

                Device.BeginInvokeOnMainThread(() =>
                {
                    if (_metronomeTempoControl != null)
                    {
                        GridMetronomeControls.Children.Add(_metronomeTempoControl);

                        // In landscape it fills column 1 across rows 0–3; in portrait it sits in
                        // row 2 across both columns. These are the same cells
                        // SetMetronomeControlsGridConfiguration uses.
                        if (_recentWidth > _recentHeight)
                        {
                            Grid.SetRow(_metronomeTempoControl, 0);
                            Grid.SetColumn(_metronomeTempoControl, 1);
                            Grid.SetRowSpan(_metronomeTempoControl, 4);
                            Grid.SetColumnSpan(_metronomeTempoControl, 1);
                        }
                        else
                        {
                            Grid.SetRow(_metronomeTempoControl, 2);
                            Grid.SetColumn(_metronomeTempoControl, 0);
                            Grid.SetRowSpan(_metronomeTempoControl, 1);
                            Grid.SetColumnSpan(_metronomeTempoControl, 2);
                        }
                    }
                });
            }
        }

        #endregion

        #region OpenTimeSignatureDialogButton

        /// <summary>
        /// The button shows the bound TimeSignatureString and opens the time-signature dialog when
        /// clicked. It does nothing if the dialog has not been created yet.
        /// </summary>
        private void InstantineOpenTimeSignatureDialogButton()
        {
            if (_btnOpenTimeSignatureDialog == null)
            {
                _btnOpenTimeSignatureDialog = new StackLayout
                {
                    Spacing = 0,
                    VerticalOptions = LayoutOptions.Center,
                };

                var button = new QuickButton
                {
                    Style = (Style)Application.Current.Resources["LargeFontQuickButtonStyle"],
                    Margin = new Thickness(0, 6, 0, 6),
                    WidthRequest = Convert.ToDouble(Application.Current.Resources["OpenTimeSignatureButtonWidth"]),
                    HeightRequest = Device.Idiom == TargetIdiom.Phone ? 50 : 70,
                };
                button.SetBinding(Button.TextProperty, new Binding("TimeSignatureString"));
                button.Clicked += async (a, b) =>
                {
                    if (_metronomeTimeSignatureDialog != null)
                    {
                        await _metronomeTimeSignatureDialog.OpenDialog(300);
                    }
                };
                _btnOpenTimeSignatureDialog.Children.Add(button);

                Device.BeginInvokeOnMainThread(() =>
                {
                    if (_btnOpenTimeSignatureDialog != null)
                    {
                        GridMetronomeControls.Children.Add(_btnOpenTimeSignatureDialog);

                        // In landscape it sits in row 2 of the left column; in portrait it sits in
                        // row 1 across both columns.
                        if (_recentWidth > _recentHeight)
                        {
                            Grid.SetRow(_btnOpenTimeSignatureDialog, 2);
                            Grid.SetColumn(_btnOpenTimeSignatureDialog, 0);
                            Grid.SetColumnSpan(_btnOpenTimeSignatureDialog, 1);
                        }
                        else
                        {
                            Grid.SetRow(_btnOpenTimeSignatureDialog, 1);
                            Grid.SetColumn(_btnOpenTimeSignatureDialog, 0);
                            Grid.SetColumnSpan(_btnOpenTimeSignatureDialog, 2);
                        }
                    }
                });
            }
        }

        #endregion
        #region OpenPracticeModeSettingsDialogButton

        /// <summary>
        /// Opens the practice-settings dialog. The button switches to its alternative background
        /// colour while any beat modifier is selected.
        /// </summary>
        private void InstantineOpenPracticeModeSettingsDialogButton()
        {
            if (_btnOpenPracticeModeSettingsDialog == null)
            {
                _btnOpenPracticeModeSettingsDialog = new StackLayout
                {
                    Spacing = 0,
                    VerticalOptions = LayoutOptions.Center,
                };

                var button = new QuickButton
                {
                    Style = (Style)Application.Current.Resources["LargeFontQuickButtonStyle"],
                    AlternativeBackgroundColor = (Color)Application.Current.Resources["PrimaryDark"],
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(18, 0, 18, 0),
                    HeightRequest = Device.Idiom == TargetIdiom.Phone ? 50 : 70,
                    Text = AppResources.PracticeSettings,
                };
                // Rebinds the button's own context to the modifier view model, so the
                // IsAnyModifierSelected binding below resolves on the modifier, not on the page
                // model.
                button.SetBinding(BindingContextProperty, new Binding("PracticeModeBeatModifier"));
                button.SetBinding(QuickButton.IsAlternativeBackgroundColorAppliedProperty, new Binding("IsAnyModifierSelected", BindingMode.TwoWay));
                button.Clicked += async (a, b) =>
                {
                    if (_practiceModeSettingsDialog != null)
                    {
                        await _practiceModeSettingsDialog.OpenDialog(300);
                    }
                };
                _btnOpenPracticeModeSettingsDialog.Children.Add(button);

                Device.BeginInvokeOnMainThread(() =>
                {
                    if (_btnOpenPracticeModeSettingsDialog != null)
                    {
                        GridMetronomeControls.Children.Add(_btnOpenPracticeModeSettingsDialog);

                        // Row 3 in both orientations; only the column span changes, 1 in landscape
                        // and 2 in portrait.
                        if (_recentWidth > _recentHeight)
                        {
                            Grid.SetRow(_btnOpenPracticeModeSettingsDialog, 3);
                            Grid.SetColumn(_btnOpenPracticeModeSettingsDialog, 0);
                            Grid.SetColumnSpan(_btnOpenPracticeModeSettingsDialog, 1);
                        }
                        else
                        {
                            Grid.SetRow(_btnOpenPracticeModeSettingsDialog, 3);
                            Grid.SetColumn(_btnOpenPracticeModeSettingsDialog, 0);
                            Grid.SetColumnSpan(_btnOpenPracticeModeSettingsDialog, 2);
                        }
                    }
                });
            }
        }

        #endregion

        /// <summary>
        /// The dialog edits the meter numerator and denominator through two-way bindings resolved
        /// on the inherited page context.
        /// </summary>
        private void InstantineTimeSignatureControlDialog()
        {
            if (_metronomeTimeSignatureDialog == null)
            {
                _metronomeTimeSignatureDialog = new TimeSignatureSelectorDialog();
                _metronomeTimeSignatureDialog.SetBinding(TimeSignatureSelectorDialog.BeatsPerBarProperty, new Binding("MeterNumerator", BindingMode.TwoWay));
                _metronomeTimeSignatureDialog.SetBinding(TimeSignatureSelectorDialog.BarBaseProperty, new Binding("MeterDenominator", BindingMode.TwoWay));

                Device.BeginInvokeOnMainThread(() =>
                {
                    if (_metronomeTimeSignatureDialog != null)
                    {
                        // The view model's suppression flag is true only while the dialog is
                        // inserted. Insertion is when the dialog takes on the grid's context and
                        // its two-way meter bindings first apply.
                        BoundViewModel.IsMetronomeMeterParametersBindingSupressed = true;
                        GridMetronomeControls.Children.Add(_metronomeTimeSignatureDialog);
                        BoundViewModel.IsMetronomeMeterParametersBindingSupressed = false;

                        // In landscape it covers the tempo control's cells; in portrait it covers
                        // rows 1–3 across both columns, over the time-signature button, tempo
                        // control and settings button.
                        if (_recentWidth > _recentHeight)
                        {
                            Grid.SetRow(_metronomeTimeSignatureDialog, 0);
                            Grid.SetColumn(_metronomeTimeSignatureDialog, 1);
                            Grid.SetRowSpan(_metronomeTimeSignatureDialog, 4);
                            Grid.SetColumnSpan(_metronomeTimeSignatureDialog, 1);
                        }
                        else
                        {
                            Grid.SetRow(_metronomeTimeSignatureDialog, 1);
                            Grid.SetColumn(_metronomeTimeSignatureDialog, 0);
                            Grid.SetRowSpan(_metronomeTimeSignatureDialog, 3);
                            Grid.SetColumnSpan(_metronomeTimeSignatureDialog, 2);
                        }
                    }
                });
            }
        }

        /// <summary>
        /// The settings dialog lives in the root grid, not the controls grid. Its closed event is
        /// routed to ClosePracticeModeControls.
        /// </summary>
        private void InstantinePracticeModeSettingsControl()
        {
            if (_practiceModeSettingsDialog == null)
            {
                _practiceModeSettingsDialog = ViewFactory.GetView<PracticeModeSettingsDialog>();
                _practiceModeSettingsDialog.Margin = new Thickness(3, 0, 3, 3);
                _practiceModeSettingsDialog.OnPanelClosed += ClosePracticeModeControls;

                Device.BeginInvokeOnMainThread(() =>
                {
                    if (_practiceModeSettingsDialog != null)
                    {
                        // The modifier is read once, when the dialog is added. Replacing
                        // PracticeModeBeatModifier later does not update this dialog's context. It
                        // is set on the main thread: its two-way bindings write back to the
                        // modifier, whose bound views are then updated on the main thread.
                        _practiceModeSettingsDialog.BindingContext = BoundViewModel.PracticeModeBeatModifier;
                        GridRoot.Children.Add(_practiceModeSettingsDialog);
                        // Spans both root rows so the panel covers the controls area and the
                        // button area together.
                        Grid.SetRowSpan(_practiceModeSettingsDialog, 2);
                    }
                });
            }
        }

        #region StartStopWelrazoButton

        /// <summary>
        /// Builds the tap, play/stop and record buttons, then places the tap and play/stop buttons
        /// in the first button row and the record button in the second.
        /// </summary>
        private void InstantinePlayerButtons()
        {
            #region SetupButtons

            if (_btnPlayStop == null)
            {
                _btnPlayStop = new QuickButton
                {
                    Style = StaticValues.SimpleMetronomeButtonStyle,
                    ImageSource = StaticHelpers.GetIconFileNameForTheme("ic_play_big.png"),
                };
                _btnPlayStop.SetBinding(Button.CommandProperty, new Binding("StartStopMetronomeCommand"));
                // A binding with a Source and no path yields the source object itself. The command
                // therefore receives the play/stop button as its parameter, and the keyboard path
                // passes the same button.
                _btnPlayStop.SetBinding(Button.CommandParameterProperty, new Binding
                {
                    Source = _btnPlayStop,
                });
            }

            if (_btnTap == null)
            {
                _btnTap = new QuickButton
                {
                    Style = StaticValues.SimpleMetronomeButtonStyle,
                    Text = "TAP",
                };
                _btnTap.SetBinding(Button.CommandProperty, new Binding("TapCommand"));
            }

            if (_btnRecord == null)
            {
                _btnRecord = new QuickButton
                {
                    Style = StaticValues.SimpleMetronomeButtonStyle,
                    ImageSource = "button_record_overlay.png",
                };
                // The record button is shown only while the view model's IsRecordingEnabled is
                // true.
                _btnRecord.SetBinding(IsVisibleProperty, new Binding("IsRecordingEnabled"));
                _btnRecord.SetBinding(Button.CommandProperty, new Binding("StartStopRecordingCommand"));
                _btnRecord.SetBinding(Button.CommandParameterProperty, new Binding
                {
                    Source = _btnRecord,
                });
            }

            #endregion

            Device.BeginInvokeOnMainThread(() =>
            {
                // The Parent checks keep buttons that are still attached from an earlier
                // appearance from being added a second time.
                if (_btnTap != null && _btnTap.Parent == null)
                {
                    GridButtonsFirstRow.Children.Add(_btnTap);
                    Grid.SetColumn(_btnTap, 0);
                }
                if (_btnPlayStop != null && _btnPlayStop.Parent == null)
                {
                    GridButtonsFirstRow.Children.Add(_btnPlayStop);
                    Grid.SetColumn(_btnPlayStop, 1);
                }
                if (_btnRecord != null && _btnRecord.Parent == null)
                {
                    GridButtonsSecondRow.Children.Add(_btnRecord);
                    Grid.SetColumn(_btnRecord, 0);
                }
            });
        }

        #endregion

        #region Camera

        /// <summary>
        /// Builds the camera control bound to the camera view model, placed beside the record
        /// button in column 1 of the second button row.
        /// </summary>
        private void InstantineCameraControl()
        {
            if (_cameraControlView == null)
            {
                _cameraControlView = ViewFactory.GetView<CameraControlView>();
                _cameraControlView.Margin = new Thickness(18, 12, 18, 12);
                _cameraControlView.HorizontalOptions = LayoutOptions.FillAndExpand;
                _cameraControlView.VerticalOptions = LayoutOptions.FillAndExpand;
                _cameraControlView.IsConfirmationToastEnabled = true;
                _cameraControlView.RecordingAudioOnlyViewText = AppResources.AudioOnlyRecording;
                // Android uses the RecordSavedIn text for the confirmation toast; every other
                // platform uses RecordingStopped.
                _cameraControlView.ConfirmationToastText = Device.RuntimePlatform == Device.Android
                    ? AppResources.RecordSavedIn
                    : AppResources.RecordingStopped;
                _cameraControlView.BindingContext = BoundViewModel.CameraPropertiesViewModel;
                // Two-way visibility binding to the camera view model's IsRecordingEnabled; the
                // recording, stop and exception commands are also taken from that view model.
                _cameraControlView.SetBinding(IsVisibleProperty, new Binding("IsRecordingEnabled", BindingMode.TwoWay));
                _cameraControlView.SetBinding(CameraControlView.OnRecordingStartedCommandProperty, new Binding("OnRecordingStartedCommand", BindingMode.OneWay));
                _cameraControlView.SetBinding(CameraControlView.OnRecordingStoppedCommandProperty, new Binding("OnRecordingStoppedCommand", BindingMode.OneWay));
                _cameraControlView.SetBinding(CameraControlView.OnCameraExceptionCommandProperty, new Binding("OnCameraExceptionCommand", BindingMode.OneWay));

                Device.BeginInvokeOnMainThread(() =>
                {
                    if (_cameraControlView != null)
                    {
                        GridButtonsSecondRow.Children.Add(_cameraControlView);
                        Grid.SetColumn(_cameraControlView, 1);
                    }
                });
            }
        }

        #endregion

        #region Controls Management Methods

        /// <summary>
        /// Event-handler adapter used for the dialog's OnPanelClosed and by OnDisappearing; its
        /// arguments are ignored.
        /// </summary>
        private async void ClosePracticeModeControls(object sender, EventArgs e)
        {
            await HidePracticeModeControls();
        }

        /// <summary>
        /// Public so a host can close the panel; it returns at once when the dialog does not exist.
        /// </summary>
        public async Task HidePracticeModeControls()
        {
            if (_practiceModeSettingsDialog != null)
            {
                await _practiceModeSettingsDialog.CloseDialog(300);
            }
        }

        /// <summary>
        /// Same pattern for the time-signature dialog.
        /// </summary>
        public async Task HideTimeSignatureDialog()
        {
            if (_metronomeTimeSignatureDialog != null)
            {
                await _metronomeTimeSignatureDialog.CloseDialog(300);
            }
        }

        #endregion

        #region HardwareKeyboardManager Methods

        /// <summary>
        /// Rereads the bindings on each call. A listener is created only when none exists and the
        /// list is non-empty, so an empty or null list leaves hardware keys unhandled.
        /// </summary>
        private void InstantineKeyboardManager()
        {
            // Keyboard settings and initialization
            _keyboardSettings = StaticValues.Settings.HardwareKeyboardKeyBindings;

            if (_keyboardManager == null && _keyboardSettings != null && _keyboardSettings.Any())
            {
                _keyboardManager = DependencyResolver.GetHardwareKeyboardManager();
                // Uses the first short-press TapTempo binding; the keycode stays null when there
                // is none.
                _keyboardManager.TapTempoActionKeycode = _keyboardSettings.FirstOrDefault(kb => kb.Action == Enums.HardwareKeyboardAction.TapTempo && !kb.IsLongPress)?.ActionKeycode;
                _keyboardManager.Subscribe();
                _keyboardManager.OnKeyPressed += KeyboardManager_OnKeyPressed;
                _keyboardManager.OnKeyLongPressed += KeyboardManager_OnKeyLongPressed;
            }
        }

        /// <summary>
        /// Short presses match only bindings with IsLongPress false. When two bindings share a
        /// keycode, the first one in the list wins.
        /// </summary>
        private void KeyboardManager_OnKeyPressed(object sender, string keycode)
        {
            var action = _keyboardSettings.FirstOrDefault(s => !s.IsLongPress && s.ActionKeycode == keycode);

            PerformKeyboardAction(action);
        }

        /// <summary>
        /// Long presses match only bindings with IsLongPress true, so one key can carry separate
        /// short and long actions.
        /// </summary>
        private void KeyboardManager_OnKeyLongPressed(object sender, string keycode)
        {
            var action = _keyboardSettings.FirstOrDefault(s => s.IsLongPress && s.ActionKeycode == keycode);

            PerformKeyboardAction(action);
        }

        /// <summary>
        /// A null action, meaning no binding matched, does nothing, and actions without a case are
        /// ignored. For example, a short-press StartStopMetronome binding runs
        /// StartStopMetronomeCommand with _btnPlayStop as its parameter, as a tap on the screen
        /// button would.
        /// </summary>
        private void PerformKeyboardAction(HardwareKeyboardKeyBindingModel action)
        {
            if (action == null) return;

            switch (action.Action)
            {
                case Enums.HardwareKeyboardAction.StartStopMetronome:
                    {
                        BoundViewModel.ExecuteCommandFromRemoteController(BoundViewModel.StartStopMetronomeCommand, _btnPlayStop);
                        break;
                    }
                case Enums.HardwareKeyboardAction.StartStopRecording:
                    {
                        BoundViewModel.ExecuteCommandFromRemoteController(BoundViewModel.StartStopRecordingCommand, _btnRecord);
                        break;
                    }
                case Enums.HardwareKeyboardAction.TapTempo:
                    {
                        // Tap tempo passes no parameter, matching the on-screen TAP button, which
                        // binds no CommandParameter.
                        BoundViewModel.ExecuteCommandFromRemoteController(BoundViewModel.TapCommand, null);
                        break;
                    }
            }
        }

        #endregion

        #region SetLandscapeModeGridConfiguration

        /// <summary>
        /// Reapplies the landscape or portrait cells set by the Instantine methods to any controls
        /// that already exist. It skips the work while the content has no positive size.
        /// </summary>
        private void SetMetronomeControlsGridConfiguration()
        {
            if (Content.Width <= 0 || Content.Height <= 0)
            {
                return;
            }

            if (Content.Width > Content.Height)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (_metronomeDiodesView != null)
                    {
                        Grid.SetRow(_metronomeDiodesView, 0);
                        Grid.SetColumn(_metronomeDiodesView, 0);
                        Grid.SetColumnSpan(_metronomeDiodesView, 1);
                    }
                    if (_metronomeTempoControl != null)
                    {
                        Grid.SetRow(_metronomeTempoControl, 0);
                        Grid.SetColumn(_metronomeTempoControl, 1);
                        Grid.SetRowSpan(_metronomeTempoControl, 4);
                        Grid.SetColumnSpan(_metronomeTempoControl, 1);
                    }
                    if (_btnOpenTimeSignatureDialog != null)
                    {
                        Grid.SetRow(_btnOpenTimeSignatureDialog, 2);
                        Grid.SetColumn(_btnOpenTimeSignatureDialog, 0);
                        Grid.SetColumnSpan(_btnOpenTimeSignatureDialog, 1);
                    }
                    if (_btnOpenPracticeModeSettingsDialog != null)
                    {
                        Grid.SetRow(_btnOpenPracticeModeSettingsDialog, 3);
                        Grid.SetColumn(_btnOpenPracticeModeSettingsDialog, 0);
                        Grid.SetColumnSpan(_btnOpenPracticeModeSettingsDialog, 1);
                    }
                    if (_metronomeTimeSignatureDialog != null)
                    {
                        Grid.SetRow(_metronomeTimeSignatureDialog, 0);
                        Grid.SetColumn(_metronomeTimeSignatureDialog, 1);
                        Grid.SetRowSpan(_metronomeTimeSignatureDialog, 4);
                        Grid.SetColumnSpan(_metronomeTimeSignatureDialog, 1);
                    }
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (_metronomeDiodesView != null)
                    {
                        Grid.SetRow(_metronomeDiodesView, 0);
                        Grid.SetColumn(_metronomeDiodesView, 0);
                        Grid.SetColumnSpan(_metronomeDiodesView, 2);
                    }
                    if (_metronomeTempoControl != null)
                    {
                        Grid.SetRow(_metronomeTempoControl, 2);
                        Grid.SetColumn(_metronomeTempoControl, 0);
                        Grid.SetRowSpan(_metronomeTempoControl, 1);
                        Grid.SetColumnSpan(_metronomeTempoControl, 2);
                    }
                    if (_btnOpenTimeSignatureDialog != null)
                    {
                        Grid.SetRow(_btnOpenTimeSignatureDialog, 1);
                        Grid.SetColumn(_btnOpenTimeSignatureDialog, 0);
                        Grid.SetColumnSpan(_btnOpenTimeSignatureDialog, 2);
                    }
                    if (_btnOpenPracticeModeSettingsDialog != null)
                    {
                        Grid.SetRow(_btnOpenPracticeModeSettingsDialog, 3);
                        Grid.SetColumn(_btnOpenPracticeModeSettingsDialog, 0);
                        Grid.SetColumnSpan(_btnOpenPracticeModeSettingsDialog, 2);
                    }
                    if (_metronomeTimeSignatureDialog != null)
                    {
                        Grid.SetRow(_metronomeTimeSignatureDialog, 1);
                        Grid.SetColumn(_metronomeTimeSignatureDialog, 0);
                        Grid.SetRowSpan(_metronomeTimeSignatureDialog, 3);
                        Grid.SetColumnSpan(_metronomeTimeSignatureDialog, 2);
                    }
                });
            }
        }

        /// <summary>
        /// Lays the two button rows side by side in landscape and stacked in portrait. The second
        /// track is 1* when recording is enabled and 0* otherwise. For example, landscape with
        /// recording off gives columns 1* and 0*, so the first row takes the full width.
        /// </summary>
        private void SetPlayerButtonsGridConfiguration()
        {
            if (Content.Width <= 0 || Content.Height <= 0)
            {
                return;
            }

            if (Content.Width > Content.Height)
            {
                // Clears the unused definitions so a grid switching orientation does not keep
                // tracks from the other layout.
                GridButtons.RowDefinitions.Clear();
                GridButtons.ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star), },
                    new ColumnDefinition { Width = new GridLength(BoundViewModel.IsRecordingEnabled ? 1 : 0, GridUnitType.Star), },
                };
                Device.BeginInvokeOnMainThread(() =>
                {
                    Grid.SetRow(GridButtonsFirstRow, 0);
                    Grid.SetRow(GridButtonsSecondRow, 0);
                    Grid.SetColumn(GridButtonsFirstRow, 0);
                    Grid.SetColumn(GridButtonsSecondRow, 1);
                });
            }
            else
            {
                GridButtons.ColumnDefinitions.Clear();
                GridButtons.RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star), },
                    new RowDefinition { Height = new GridLength(BoundViewModel.IsRecordingEnabled ? 1 : 0, GridUnitType.Star), },
                };
                Device.BeginInvokeOnMainThread(() =>
                {
                    Grid.SetColumn(GridButtonsFirstRow, 0);
                    Grid.SetColumn(GridButtonsSecondRow, 0);
                    Grid.SetRow(GridButtonsFirstRow, 0);
                    Grid.SetRow(GridButtonsSecondRow, 1);
                });
            }
        }

        /// <summary>
        /// Landscape splits the root rows 0.6/0.4. Portrait uses 0.6/0.4 with recording and
        /// 0.75/0.25 without. For example, 800 units of star space in portrait without recording
        /// give rows of 600 and 200.
        /// </summary>
        private void SetGridRootRowsConfiguration()
        {
            if (Content.Width <= 0 || Content.Height <= 0)
            {
                return;
            }

            if (Content.Width > Content.Height)
            {
                GridRoot.RowDefinitions = new RowDefinitionCollection()
                {
                    new RowDefinition { Height = new GridLength(0.6, GridUnitType.Star), },
                    new RowDefinition { Height = new GridLength(0.4, GridUnitType.Star), },
                };
            }
            else
            {
                GridRoot.RowDefinitions = new RowDefinitionCollection()
                {
                    new RowDefinition { Height = new GridLength(BoundViewModel.IsRecordingEnabled ? 0.6 : 0.75, GridUnitType.Star), },
                    new RowDefinition { Height = new GridLength(BoundViewModel.IsRecordingEnabled ? 0.4 : 0.25, GridUnitType.Star), },
                };
            }

            // Forces a new layout pass so the replaced row definitions take effect at once.
            GridRoot.ForceLayout();
        }

        /// <summary>
        /// Only visibility changes of the second button row trigger a relayout; other property
        /// changes are ignored.
        /// </summary>
        private void GridButtonsSecondRow_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == IsVisibleProperty.PropertyName)
            {
                SetPlayerButtonsGridConfiguration();
                SetGridRootRowsConfiguration();
            }
        }

        /// <summary>
        /// Lets a host forward size changes when the page is not receiving its own SizeChanged
        /// event.
        /// </summary>
        public void ExecuteSizeChanged()
        {
            PracticeModePage_SizeChanged(null, null);
        }

        /// <summary>
        /// Compares integer sizes, so fractional jitter is ignored. For example, 400.4×800 followed
        /// by 400.7×800 both truncate to 400×800, and no relayout happens. The stored size also
        /// decides where the Instantine methods first place new controls.
        /// </summary>
        private void PracticeModePage_SizeChanged(object sender, EventArgs e)
        {
            if (Content.Width > 0 && Content.Height > 0)
            {
                if ((int)Content.Width != _recentWidth || (int)Content.Height != _recentHeight)
                {
                    _recentWidth = (int)Content.Width;
                    _recentHeight = (int)Content.Height;
                    SetPlayerButtonsGridConfiguration();
                    SetGridRootRowsConfiguration();
                    SetMetronomeControlsGridConfiguration();
                }
            }
        }

        #endregion

        #endregion
    }
}
