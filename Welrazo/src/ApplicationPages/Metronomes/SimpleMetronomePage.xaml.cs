/*
 * Shows the simple metronome tab. On appearing it clears the playlist selection and builds its
 * views: the metronome controls with their diode view, the quick-save dialog, the player buttons
 * and the camera view. It also builds the hardware keyboard listener, off the main thread except
 * on UWP. Each builder creates only what is null, then posts the grid insertion to the main
 * thread, where it compares the field with the captured instance so an insertion queued before a
 * disappearance is dropped. On disappearing it saves the settings, removes and nulls the views
 * other than the buttons, and unsubscribes the keyboard. The layout methods rearrange the button
 * grid and the root row stars by orientation and by whether recording is enabled, and keyboard
 * events are mapped through the key bindings to view model commands.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Shared.CameraControl.Views;
using Shared.PlatformComponents.HardwareKeyboardManager.Interfaces;
using Welrazo.AnimatedDialogs;
using Welrazo.CustomControls;
using Welrazo.Helpers;
using Welrazo.Models;
using Welrazo.Strings;
using Welrazo.ViewModels;
using Welrazo.ViewModels.FileImportExport;
using Welrazo.Views;
using FormsHelper.Controls;
using FormsHelper.Utils;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.ApplicationPages.Metronomes
{
    /// <summary>
    /// Tab 0: the simple metronome with tempo, time signature, tap tempo, recording and the quick
    /// save of the current settings into a playlist. Its controls are built on appearing and torn
    /// down on disappearing, as on the practice mode page.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SimpleMetronomePage : ContentPage, IGridRootPage, IMetronomeTabPage
    {
        #region Fields

        private readonly IDetailsPartNavigator _parent;
        private RegularMetronomeControls _regularMetronomeControls;
        private MetronomeDiodesView _metronomeDiodesView;
        private ImportQuickSaveMetronomeDialog _importQuickSaveMetronomeDialog;
        private ImportQuickSaveMetronomeViewModel _importQuickSaveMetronomeViewModel;
        private QuickButton _btnTap;
        private QuickButton _btnPlayStop;
        private QuickButton _btnRecord;
        private CameraControlView _cameraControlView;
        /// <summary>
        /// These fields hold the last integer content size that was laid out, so size events that
        /// round to the same size cause no relayout.
        /// </summary>
        private int _recentWidth;
        private int _recentHeight;

        private IHardwareKeysListener _keyboardManager;
        /// <summary>
        /// The key bindings are looked up on every key event, using the list read at the last
        /// appearance.
        /// </summary>
        private List<HardwareKeyboardKeyBindingModel> _keyboardSettings;

        /// <summary>
        /// This is null when BindingContext is not a MetronomePageViewModel; the page's methods
        /// dereference it without checking.
        /// </summary>
        private MetronomePageViewModel BoundViewModel => BindingContext as MetronomePageViewModel;

        /// <summary>
        /// Reports false while the dialog has not been built.
        /// </summary>
        public bool IsImportQuickSaveMetronomeDialogOpened => _importQuickSaveMetronomeDialog?.IsOpened ?? false;
        public bool IsTimeSignatureDialogOpened => _regularMetronomeControls?.IsTimeSignatureDialogOpened ?? false;

        #endregion

        #region IGridRootPage

        public Grid GridRootLayout => GridRoot;
        public View ContentView => Content;
        public IList<ToolbarItem> ToolbarMenu => ToolbarItems;

        #endregion

        #region Constructors

        public SimpleMetronomePage(IDetailsPartNavigator parent)
        {
            InitializeComponent();

            // The parent supplies the navigation that the quick-save view model is built with.
            _parent = parent;
            _recentWidth = 0;
            _recentHeight = 0;
        }

        #endregion

        #region Appearing and disappearing

        /// <summary>
        /// Lets a host page run the protected appearing logic, including base.OnAppearing.
        /// </summary>
        public void ExecuteOnAppearing()
        {
            OnAppearing();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Leaving any playlist loads the stored simple metronome settings.
            BoundViewModel.SelectedPlaylist = null;
            GridButtonsSecondRow.PropertyChanged += GridButtonsSecondRow_PropertyChanged;

            if (Device.RuntimePlatform != Device.UWP)
            {
                // Both builders run concurrently on the thread pool, which is why every grid
                // insertion inside them is posted back to the main thread.
                Task.Run(() => InstantineControls());
                Task.Run(() => InstantineKeyboardManager());
            }
            else
            {
                InstantineControls();
                InstantineKeyboardManager();
            }

            BoundViewModel.SetPlayStopButton(_btnPlayStop);
            BoundViewModel.RefreshCameraViewVisibility();
            BoundViewModel.EnableLicenseChecking();

            if (StaticValues.Settings.IsRecordingEnabled)
            {
                // This message is sent only when recording is enabled, paired with the
                // disappearing message below.
                MessagingCenter.Send<Page>(this, "OnHostPageAppearing");
            }
            if (StaticValues.Settings.IsSpeechSynthesisEnabled)
            {
                BoundViewModel.InitializeSpeechEngine();
            }
            if (StaticValues.Settings.IsScreenSleepBlocked)
            {
                BoundViewModel.DisableScreenSleep();
            }

            // Both layout methods return early while the content has no size yet;
            // SimpleMetronomePage_SizeChanged applies them later.
            SetPlayerButtonsGridConfiguration();
            SetGridRootRowsConfiguration();
        }

        public void ExecuteOnDisappearing()
        {
            OnDisappearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Screen sleep is re-enabled on every disappearance, whether or not it was blocked on
            // appearing.
            BoundViewModel.EnableScreenSleep();
            GridButtonsSecondRow.PropertyChanged -= GridButtonsSecondRow_PropertyChanged;

            if (StaticValues.Settings.IsRecordingEnabled)
            {
                MessagingCenter.Send<Page>(this, "OnHostPageDisappearing");
            }
            if (StaticValues.Settings.IsSpeechSynthesisEnabled)
            {
                BoundViewModel.DisposeSpeechEngine();
            }

            // The simple metronome settings are saved each time the tab is left.
            BoundViewModel.SaveSimpleMetronomeSettings();

            // Removed views are rebuilt on the next appearance, because each Instantine method
            // only creates what is null. The player buttons are kept.
            if (_regularMetronomeControls != null)
            {
                // The diode view is detached from the controls, and both are nulled together so
                // the next appearance rebuilds them as a pair.
                _regularMetronomeControls.RemoveMetronomeDiodeView(_metronomeDiodesView);
                GridRoot.Children.Remove(_regularMetronomeControls);
                _regularMetronomeControls = null;
                _metronomeDiodesView = null;
            }
            if (_importQuickSaveMetronomeDialog != null)
            {
                GridRoot.Children.Remove(_importQuickSaveMetronomeDialog);
                // The close handler is detached so the dropped dialog no longer calls into the
                // page.
                _importQuickSaveMetronomeDialog.OnPanelClosed -= ImportQuickSaveMetronomeDialog_OnPanelClosed;
                _importQuickSaveMetronomeDialog = null;
            }
            if (_cameraControlView != null)
            {
                GridButtonsSecondRow.Children.Remove(_cameraControlView);
                _cameraControlView = null;
            }
            if (_keyboardManager != null)
            {
                // The listener is unsubscribed before its handlers are removed, and then nulled so
                // InstantineKeyboardManager makes a new one next time.
                _keyboardManager.Unsubscribe();
                _keyboardManager.OnKeyPressed -= KeyboardManager_OnKeyPressed;
                _keyboardManager.OnKeyLongPressed -= KeyboardManager_OnKeyLongPressed;
                _keyboardManager = null;
            }
        }

        #endregion

        #region Controls

        private void InstantineControls()
        {
            InstantineRegularMetronomeControls();
            InstantineQuickSaveDialog();
            InstantinePlayerButtons();
            InstantineCameraControl();
        }

        private void InstantineRegularMetronomeControls()
        {
            // The null check lets this run on every appearance without duplicating the controls.
            if (_regularMetronomeControls != null)
            {
                return;
            }

            _regularMetronomeControls = new RegularMetronomeControls
            {
                Margin = new Thickness(18, 0, 18, 6),
            };
            // These bindings have no source, so they resolve against the BindingContext the
            // controls inherit once they are added to GridRoot.
            _regularMetronomeControls.SetBinding(RegularMetronomeControls.TempoProperty, new Binding(nameof(MetronomePageViewModel.Tempo), BindingMode.TwoWay));
            _regularMetronomeControls.SetBinding(RegularMetronomeControls.BeatsPerBarProperty, new Binding(nameof(MetronomePageViewModel.MeterNumerator), BindingMode.TwoWay));
            _regularMetronomeControls.SetBinding(RegularMetronomeControls.BarBaseProperty, new Binding(nameof(MetronomePageViewModel.MeterDenominator), BindingMode.TwoWay));
            _regularMetronomeControls.SetBinding(RegularMetronomeControls.BeatPatternProperty, new Binding(nameof(MetronomePageViewModel.BeatPattern), BindingMode.TwoWay));

            _metronomeDiodesView = ViewFactory.GetView<MetronomeDiodesView>();
            // The diode view gets its context explicitly because it is not in the visual tree yet.
            _metronomeDiodesView.BindingContext = BindingContext;
            _metronomeDiodesView.IsOnTop = false;
            _metronomeDiodesView.BackgroundCornerRadiusBottom = 32;
            _metronomeDiodesView.ParentBackgroundColor = (Color)Application.Current.Resources["MetronomeBackground"];
            _metronomeDiodesView.BackgroundColor = (Color)Application.Current.Resources["MetronomeDarkerFirst"];
            _metronomeDiodesView.CowbellDiodeColor = (Color)Application.Current.Resources["PrimaryDark"];
            _metronomeDiodesView.AccentDiodeColor = (Color)Application.Current.Resources["Primary"];
            _metronomeDiodesView.HelperDiodeColor = (Color)Application.Current.Resources["PrimaryLight"];
            _metronomeDiodesView.SetBinding(MetronomeDiodesView.BeatsPerBarProperty, new Binding(nameof(MetronomePageViewModel.MeterNumerator)));
            _metronomeDiodesView.SetBinding(MetronomeDiodesView.BarBaseProperty, new Binding(nameof(MetronomePageViewModel.MeterDenominator)));
            _metronomeDiodesView.SetBinding(MetronomeDiodesView.BeatPatternProperty, new Binding(nameof(MetronomePageViewModel.BeatPattern), BindingMode.TwoWay));

            // The captured instance is what the queued check compares against.
            var controls = _regularMetronomeControls;
            Device.BeginInvokeOnMainThread(() =>
            {
                // The page may have disappeared before this queued add runs.
                if (_regularMetronomeControls != controls)
                {
                    return;
                }

                // The meter dialog's two-way bindings attach here, so their first writes must
                // not reach the view model.
                BoundViewModel.IsMetronomeMeterParametersBindingSupressed = true;
                GridRoot.Children.Add(controls);
                BoundViewModel.IsMetronomeMeterParametersBindingSupressed = false;
                // The controls take root row 0, whose star share SetGridRootRowsConfiguration
                // sets.
                Grid.SetRow(controls, 0);

                // The diode view and the tempo and time-signature controls are set up only after
                // the controls have been added to the tree.
                controls.AddMetronomeDiodesViewToLayout(_metronomeDiodesView);
                controls.InitializeTempoControl();
                controls.InitializeTimeSignatureControl();
            });
        }

        private void InstantineQuickSaveDialog()
        {
            if (_importQuickSaveMetronomeDialog != null)
            {
                return;
            }

            if (_importQuickSaveMetronomeViewModel == null)
            {
                // The view model is created once and reused when the dialog is rebuilt; its
                // navigation is null when the parent has no current page.
                _importQuickSaveMetronomeViewModel = new ImportQuickSaveMetronomeViewModel(BoundViewModel, _parent.CurrentPage?.Navigation);
            }

            _importQuickSaveMetronomeDialog = new ImportQuickSaveMetronomeDialog
            {
                BindingContext = _importQuickSaveMetronomeViewModel,
                Margin = new Thickness(3, 0, 3, 3),
            };
            _importQuickSaveMetronomeDialog.OnPanelClosed += ImportQuickSaveMetronomeDialog_OnPanelClosed;

            var dialog = _importQuickSaveMetronomeDialog;
            Device.BeginInvokeOnMainThread(() =>
            {
                // As with the controls, a dialog replaced or dropped before this runs is not
                // added.
                if (_importQuickSaveMetronomeDialog == dialog)
                {
                    GridRoot.Children.Add(dialog);
                    // Spanning both root rows lets the dialog cover the controls and the buttons.
                    Grid.SetRowSpan(dialog, 2);
                }
            });
        }

        private void InstantinePlayerButtons()
        {
            if (_btnPlayStop == null)
            {
                _btnPlayStop = new QuickButton
                {
                    Style = StaticValues.SimpleMetronomeButtonStyle,
                    ImageSource = StaticHelpers.GetIconFileNameForTheme("ic_play_big.png"),
                };
                // The command resolves against the page's view model once the button is in the
                // grid.
                _btnPlayStop.SetBinding(Button.CommandProperty, new Binding(nameof(MetronomePageViewModel.StartStopMetronomeCommand)));
                // The button passes itself, so the view model can switch its image.
                _btnPlayStop.SetBinding(Button.CommandParameterProperty, new Binding { Source = _btnPlayStop });

                var btnPlayStop = _btnPlayStop;
                // On the first appearance, OnAppearing can pass the view model a null button
                // because this runs on a background thread; this posted call hands over the real
                // button.
                Device.BeginInvokeOnMainThread(() => BoundViewModel.SetPlayStopButton(btnPlayStop));
            }

            if (_btnTap == null)
            {
                _btnTap = new QuickButton
                {
                    Style = StaticValues.SimpleMetronomeButtonStyle,
                    Text = "TAP",
                };
                _btnTap.SetBinding(Button.CommandProperty, new Binding(nameof(MetronomePageViewModel.TapCommand)));
            }

            if (_btnRecord == null)
            {
                _btnRecord = new QuickButton
                {
                    Style = StaticValues.SimpleMetronomeButtonStyle,
                    ImageSource = "button_record_overlay.png",
                };
                // The record button is visible only while recording is enabled.
                _btnRecord.SetBinding(IsVisibleProperty, new Binding(nameof(MetronomePageViewModel.IsRecordingEnabled)));
                _btnRecord.SetBinding(Button.CommandProperty, new Binding(nameof(MetronomePageViewModel.StartStopRecordingCommand)));
                // Like play/stop, the record button passes itself as the command parameter.
                _btnRecord.SetBinding(Button.CommandParameterProperty, new Binding { Source = _btnRecord });
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                // The buttons outlive a disappearance, so they are only added the first time.
                if (_btnTap.Parent == null)
                {
                    GridButtonsFirstRow.Children.Add(_btnTap);
                    Grid.SetColumn(_btnTap, 0);
                }
                if (_btnPlayStop.Parent == null)
                {
                    GridButtonsFirstRow.Children.Add(_btnPlayStop);
                    Grid.SetColumn(_btnPlayStop, 1);
                }
                if (_btnRecord.Parent == null)
                {
                    GridButtonsSecondRow.Children.Add(_btnRecord);
                    Grid.SetColumn(_btnRecord, 0);
                }
            });
        }

        private void InstantineCameraControl()
        {
            if (_cameraControlView != null)
            {
                return;
            }

            _cameraControlView = ViewFactory.GetView<CameraControlView>();
            _cameraControlView.Margin = new Thickness(18, 12, 18, 12);
            _cameraControlView.HorizontalOptions = LayoutOptions.FillAndExpand;
            _cameraControlView.VerticalOptions = LayoutOptions.FillAndExpand;
            _cameraControlView.IsConfirmationToastEnabled = true;
            _cameraControlView.RecordingAudioOnlyViewText = AppResources.AudioOnlyRecording;
            // On Android the toast says where the recording was saved; elsewhere it only says that
            // recording stopped.
            _cameraControlView.ConfirmationToastText = Device.RuntimePlatform == Device.Android
                ? AppResources.RecordSavedIn
                : AppResources.RecordingStopped;
            // The camera view binds to the camera properties view model, not to the page's.
            _cameraControlView.BindingContext = BoundViewModel.CameraPropertiesViewModel;
            // The binding paths are names on the camera properties view model.
            _cameraControlView.SetBinding(IsVisibleProperty, new Binding("IsRecordingEnabled", BindingMode.TwoWay));
            _cameraControlView.SetBinding(CameraControlView.OnRecordingStartedCommandProperty, new Binding("OnRecordingStartedCommand", BindingMode.OneWay));
            _cameraControlView.SetBinding(CameraControlView.OnRecordingStoppedCommandProperty, new Binding("OnRecordingStoppedCommand", BindingMode.OneWay));
            _cameraControlView.SetBinding(CameraControlView.OnCameraExceptionCommandProperty, new Binding("OnCameraExceptionCommand", BindingMode.OneWay));

            var cameraControlView = _cameraControlView;
            // The camera view takes column 1 of the second row, beside the record button in column
            // 0.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (_cameraControlView == cameraControlView)
                {
                    GridButtonsSecondRow.Children.Add(cameraControlView);
                    Grid.SetColumn(cameraControlView, 1);
                }
            });
        }

        #endregion

        #region Dialogs

        public async Task HideSaveSimpleMetronomeDialog()
        {
            if (_importQuickSaveMetronomeDialog != null)
            {
                // The entry is unfocused before the 300 ms close animation.
                _importQuickSaveMetronomeDialog.UnfocusEntry();
                await _importQuickSaveMetronomeDialog.CloseDialog(300);
            }
        }

        public async Task HideTimeSignatureDialog()
        {
            if (_regularMetronomeControls != null)
            {
                await _regularMetronomeControls.HideTimeSignatureDialog();
            }
        }

        private async void BarQuickSave_Clicked(object sender, EventArgs e)
        {
            // Null selects quick save rather than import.
            await ShowImportQuickSaveMetronomeDialog(null);
        }

        /// <summary>
        /// Opens the dialog to quick-save the current settings (null) or to import the metronome
        /// of a file into a chosen playlist.
        /// </summary>
        public async Task ShowImportQuickSaveMetronomeDialog(ExportMetronomeModel importedMetronome)
        {
            // A file given at launch can come before the controls that appearing builds in the
            // background; the dialog is built here then (InstantineQuickSaveDialog builds only once).
            InstantineQuickSaveDialog();
            if (_importQuickSaveMetronomeDialog != null)
            {
                // The metronome is stopped before the dialog opens.
                BoundViewModel.StopMetronomeIfWorking();
                // Playlists are reloaded on each opening, so playlists created since the last
                // opening are offered.
                _importQuickSaveMetronomeViewModel.RefreshPlaylists();
                // Set before opening so the dialog shows the import or the quick-save case.
                _importQuickSaveMetronomeViewModel.ImportedMetronome = importedMetronome;
                await _importQuickSaveMetronomeDialog.OpenDialog(300);
            }
        }

        private async void ImportQuickSaveMetronomeDialog_OnPanelClosed(object sender, EventArgs e)
        {
            // Closing from inside the panel goes through the same hide path as closing from the
            // page, which unfocuses the entry first.
            await HideSaveSimpleMetronomeDialog();
        }

        #endregion

        #region HardwareKeyboardManager

        private void InstantineKeyboardManager()
        {
            // The bindings are read again on each appearance, so changed settings take effect on
            // the next visit.
            _keyboardSettings = StaticValues.Settings.HardwareKeyboardKeyBindings;

            // A listener is made only when at least one key binding exists.
            if (_keyboardManager == null && _keyboardSettings != null && _keyboardSettings.Any())
            {
                _keyboardManager = DependencyResolver.GetHardwareKeyboardManager();
                // Only the first short-press TapTempo binding's key is passed to the listener;
                // this is null when there is none.
                _keyboardManager.TapTempoActionKeycode = _keyboardSettings.FirstOrDefault(kb => kb.Action == Enums.HardwareKeyboardAction.TapTempo && !kb.IsLongPress)?.ActionKeycode;
                _keyboardManager.Subscribe();
                _keyboardManager.OnKeyPressed += KeyboardManager_OnKeyPressed;
                _keyboardManager.OnKeyLongPressed += KeyboardManager_OnKeyLongPressed;
            }
        }

        private void KeyboardManager_OnKeyPressed(object sender, string keycode)
        {
            // A key with no short-press binding yields null, which PerformKeyboardAction ignores.
            PerformKeyboardAction(_keyboardSettings.FirstOrDefault(s => !s.IsLongPress && s.ActionKeycode == keycode));
        }

        private void KeyboardManager_OnKeyLongPressed(object sender, string keycode)
        {
            // Long presses match only bindings marked as long press, so one key can carry two
            // actions.
            PerformKeyboardAction(_keyboardSettings.FirstOrDefault(s => s.IsLongPress && s.ActionKeycode == keycode));
        }

        private void PerformKeyboardAction(HardwareKeyboardKeyBindingModel action)
        {
            if (action == null)
            {
                return;
            }

            switch (action.Action)
            {
                case Enums.HardwareKeyboardAction.StartStopMetronome:
                    // The button is passed so the view model can switch its image as it does for a
                    // tap.
                    BoundViewModel.ExecuteCommandFromRemoteController(BoundViewModel.StartStopMetronomeCommand, _btnPlayStop);
                    break;
                case Enums.HardwareKeyboardAction.StartStopRecording:
                    BoundViewModel.ExecuteCommandFromRemoteController(BoundViewModel.StartStopRecordingCommand, _btnRecord);
                    break;
                case Enums.HardwareKeyboardAction.TapTempo:
                    // Tap tempo has no button to update, so null is passed.
                    BoundViewModel.ExecuteCommandFromRemoteController(BoundViewModel.TapCommand, null);
                    break;
            }
        }

        #endregion

        #region Layout

        private void SetPlayerButtonsGridConfiguration()
        {
            // Xamarin.Forms reports -1 before the first layout, so nothing is arranged until a
            // real size is known.
            if (Content.Width <= 0 || Content.Height <= 0)
            {
                return;
            }

            // In landscape the two button rows sit side by side; with recording disabled the
            // second column gets 0 stars, so the first row fills the width.
            if (Content.Width > Content.Height)
            {
                GridButtons.RowDefinitions.Clear();
                GridButtons.ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(BoundViewModel.IsRecordingEnabled ? 1 : 0, GridUnitType.Star) },
                };
                Grid.SetRow(GridButtonsFirstRow, 0);
                Grid.SetRow(GridButtonsSecondRow, 0);
                Grid.SetColumn(GridButtonsFirstRow, 0);
                Grid.SetColumn(GridButtonsSecondRow, 1);
            }
            else
            {
                // In portrait the rows are stacked, and the second row gets 0 stars when recording
                // is disabled.
                GridButtons.ColumnDefinitions.Clear();
                GridButtons.RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(BoundViewModel.IsRecordingEnabled ? 1 : 0, GridUnitType.Star) },
                };
                Grid.SetColumn(GridButtonsFirstRow, 0);
                Grid.SetColumn(GridButtonsSecondRow, 0);
                Grid.SetRow(GridButtonsFirstRow, 0);
                Grid.SetRow(GridButtonsSecondRow, 1);
            }
        }

        private void SetGridRootRowsConfiguration()
        {
            if (Content.Width <= 0 || Content.Height <= 0)
            {
                return;
            }

            var isLandscape = Content.Width > Content.Height;
            // The condition is (isLandscape || IsRecordingEnabled): portrait with recording off
            // gives 0.75 and 0.25, while landscape or recording on gives 0.6 and 0.4.
            var controlsShare = isLandscape || BoundViewModel.IsRecordingEnabled ? 0.6 : 0.75;
            GridRoot.RowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition { Height = new GridLength(controlsShare, GridUnitType.Star) },
                new RowDefinition { Height = new GridLength(1 - controlsShare, GridUnitType.Star) },
            };
            // Forces the new row sizes to apply at once.
            GridRoot.ForceLayout();
        }

        private void GridButtonsSecondRow_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The second row's visibility follows IsRecordingEnabled, and the star sizes with it.
            if (e.PropertyName == IsVisibleProperty.PropertyName)
            {
                SetPlayerButtonsGridConfiguration();
                SetGridRootRowsConfiguration();
            }
        }

        public void ExecuteSizeChanged()
        {
            // The handler ignores its arguments, so null is passed.
            SimpleMetronomePage_SizeChanged(null, null);
        }

        private void SimpleMetronomePage_SizeChanged(object sender, EventArgs e)
        {
            if (Content.Width > 0 && Content.Height > 0)
            {
                // Sizes are compared as integers, so 411.6 and 411.2 both count as 411 and no
                // relayout happens.
                if ((int)Content.Width != _recentWidth || (int)Content.Height != _recentHeight)
                {
                    _recentWidth = (int)Content.Width;
                    _recentHeight = (int)Content.Height;
                    SetPlayerButtonsGridConfiguration();
                    SetGridRootRowsConfiguration();
                }
            }
        }

        #endregion
    }
}
