/*
 * Drives a page for editing a playlist's metronomes. The page binds to a view model and, each time
 * it appears, creates the sequence-edit, marker-edit and tutorial dialogs. When the view model
 * asks to edit an item, the page stores that item in _currentlyEditedItemOriginal and opens the
 * matching dialog. OK copies the dialog's values back and inserts or updates the database record;
 * Cancel drops an item that was never saved. The list switches between a grouped detail view and a
 * flat reorder view by swapping templates and column widths. OnDisappearing unhooks and discards
 * every dialog and the import toolbar item, so each appearance builds them again.
 */
using System;
using System.Linq;
using Welrazo.AnimatedDialogs;
using Welrazo.Cryptography;
using Welrazo.Strings;
using Welrazo.Helpers;
using Welrazo.Models;
using Welrazo.ViewModels.PlaylistEditing;
using Shared.FilePicker.Enums;
using Shared.FilePicker.Interfaces;
using Shared.PlatformComponents.GenericTasksLauncher.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Welrazo.ExceptionsReporting;
using System.Threading.Tasks;
using FormsHelper.Controls;

namespace Welrazo.ApplicationPages.Playlists
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddEditPlaylistPage : ContentPage
    {
        /// <summary>
        /// The null-conditional makes a missing dialog count as closed, so back-button and tap
        /// handling fall through to their other cases.
        /// </summary>
        private bool IsEditSequenceDialogOpened => _dialogEditSequence?.IsOpened ?? false;
        private bool IsEditMarkerDialogOpened => _dialogEditMarker?.IsOpened ?? false;
        private const int LayoutHideMargin = 30;

        private IAesManager _aesManager;
        private IToastDisplayer _toastDisplayer;
        private HideableToolbarItem _toolbarItemImportMetronome;

        private AddEditPlaylistPageViewModel _viewModel;
        private EditMetronomeSequenceDialog _dialogEditSequence;
        private EditMetronomeMarkerDialog _dialogEditMarker;
        private TutorialTemplateDialog _editPlaylistTutorialDialog;
        /// <summary>
        /// Holds the list item that the open dialog edits, shared by the OK and Cancel handlers of
        /// both dialogs. Since there is one field, only one edit can be pending at a time; every
        /// OK, Cancel and OnAppearing sets it back to null.
        /// </summary>
        private MetronomeListItemViewModel _currentlyEditedItemOriginal;

        public AddEditPlaylistPage(PlaylistModel playlist)
        {
            InitializeComponent();

            // The detail and reorder row templates are built in code (LoadSequenceItemTemplate and
            // InitUi) and kept with the XAML group header template.
            Resources["DtMetronomeListGroupDetail"] = new DataTemplate(LoadSequenceItemTemplate);
            InitUi();
            // Saves the template InitUi put in ItemTemplate before SetListViewGroupedMode
            // overwrites it, so it must run after InitUi and before the page first appears.
            Resources["DtMetronomeListForReorder"] = LvMetronomes.ItemTemplate;

            _viewModel = new AddEditPlaylistPageViewModel(playlist);
            BindingContext = _viewModel;
            _aesManager = DependencyResolver.LocalGetAesManager();
            _toastDisplayer = DependencyResolver.GetToastDisplayer();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Clears any edit left over from before the page was hidden, so a later OK cannot
            // write back to a stale item.
            _currentlyEditedItemOriginal = null;

            // Outside UWP the three creators run on a background task and each posts its GridRoot
            // insertion to the main thread. On UWP they run directly on the calling thread.
            if (Device.RuntimePlatform != Device.UWP)
            {
                Task.Run(() =>
                {
                    DisplayTutorialDialogIfNotLearned();
                    InstantineEditSequenceDialog();
                    InstantineEditMarkerDialog();
                });
            }
            else
            {
                DisplayTutorialDialogIfNotLearned();
                InstantineEditSequenceDialog();
                InstantineEditMarkerDialog();
            }

            // These subscriptions are paired with the removals in OnDisappearing, so repeated
            // appearances do not stack duplicate handlers.
            _viewModel.OnShowEditMarkerDialogRequest += ViewModel_OnShowEditMarkerDialogRequest;
            _viewModel.OnShowEditMetronomeSequenceDialogRequest += ViewModel_OnShowEditMetronomeSequenceDialogRequest;

            // The list always comes back in grouped detail mode, even if it was left in reorder
            // mode.
            SetListViewGroupedMode();

            if (Device.RuntimePlatform == Device.Android || Device.RuntimePlatform == Device.UWP)
            {
                // The null check stops the toolbar item being added twice. OnDisappearing nulls
                // it, so it is created again on the next appearance.
                if (_toolbarItemImportMetronome is null)
                {
                    _toolbarItemImportMetronome = new HideableToolbarItem
                    {
                        Text = AppResources.ImportMetronome,
                        Order = ToolbarItemOrder.Secondary,
                    };
                    _toolbarItemImportMetronome.Clicked += BarImportMetronome_Clicked;
                    ToolbarItems.Add(_toolbarItemImportMetronome);
                    _toolbarItemImportMetronome.IsVisible = true;
                }
            }

            StaticHelpers.SetBannerAdVisibility(this, StaticHelpers.HasAdsTurnedOff(), 50);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            _viewModel.OnShowEditMarkerDialogRequest -= ViewModel_OnShowEditMarkerDialogRequest;
            _viewModel.OnShowEditMetronomeSequenceDialogRequest -= ViewModel_OnShowEditMetronomeSequenceDialogRequest;

            // The dialogs are torn down completely so OnAppearing creates fresh ones. The null
            // checks inside the posted callbacks in the creator methods stop a late callback from
            // adding a dialog that has already been dropped here.
            if (_dialogEditSequence != null)
            {
                _dialogEditSequence.OnCancelClicked -= DialogEditSequence_OnCancelClicked;
                _dialogEditSequence.OnOkClicked -= DialogEditSequence_OnOkClicked;
                _dialogEditSequence.DisposeMetronomeDiodesView();

                GridRoot.Children.Remove(_dialogEditSequence);
                _dialogEditSequence = null;
            }

            if (_dialogEditMarker != null)
            {
                _dialogEditMarker.OnCancelClicked -= DialogEditMarker_OnCancelClicked;
                _dialogEditMarker.OnOkClicked -= DialogEditMarker_OnOkClicked;
                // Releases the speech engine started in InstantineEditMarkerDialog.
                _dialogEditMarker.DisposeSpeechEngine();
                _dialogEditMarker.ReleaseResources();

                GridRoot.Children.Remove(_dialogEditMarker);
                _dialogEditMarker = null;
            }

            if (_editPlaylistTutorialDialog != null)
            {
                GridRoot.Children.Remove(_editPlaylistTutorialDialog);
                _editPlaylistTutorialDialog.OnUnderstoodClicked -= EditPlaylistTutorialDialog_OnUnderstoodClicked;
                _editPlaylistTutorialDialog = null;
            }

            if (_toolbarItemImportMetronome != null)
            {
                _toolbarItemImportMetronome.Clicked -= BarImportMetronome_Clicked;
                ToolbarItems.Remove(_toolbarItemImportMetronome);
                _toolbarItemImportMetronome = null;
            }
        }

        /// <summary>
        /// Order of handling: first close any open edit dialog, then collapse or untap groups, and
        /// only then let default navigation run. Returning true consumes the press.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if (IsEditMarkerDialogOpened || IsEditSequenceDialogOpened)
            {
                if (IsEditMarkerDialogOpened)
                {
                    // Null sender and arguments are fine here because neither cancel handler reads
                    // them.
                    DialogEditMarker_OnCancelClicked(null, null);
                }
                if (IsEditSequenceDialogOpened)
                {
                    // Both if-blocks are checked separately, so if both dialogs report open, both
                    // are cancelled.
                    DialogEditSequence_OnCancelClicked(null, null);
                }
                return true;
            }
            if (_viewModel.IsAnyGroupOpenedOrTappedForReorder)
            {
                UnselectEverything();
                return true;
            }
            return base.OnBackButtonPressed();
        }

        /// <summary>
        /// Creates the dialog only once per appearance and hooks its handlers straight away. Adding
        /// it to GridRoot is deferred to the main thread because this method may run on a
        /// background task.
        /// </summary>
        private void InstantineEditSequenceDialog()
        {
            if (_dialogEditSequence == null)
            {
                _dialogEditSequence = new EditMetronomeSequenceDialog();
                _dialogEditSequence.OnCancelClicked += DialogEditSequence_OnCancelClicked;
                _dialogEditSequence.OnOkClicked += DialogEditSequence_OnOkClicked;
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (_dialogEditSequence != null)
                    {
                        GridRoot.Children.Add(_dialogEditSequence);
                        // Spanning three rows lets the dialog overlay the whole page grid rather
                        // than a single row.
                        Grid.SetRowSpan(_dialogEditSequence, 3);
                    }
                });
            }
        }

        private void InstantineEditMarkerDialog()
        {
            if (_dialogEditMarker == null)
            {
                _dialogEditMarker = new EditMetronomeMarkerDialog();
                _dialogEditMarker.OnCancelClicked += DialogEditMarker_OnCancelClicked;
                _dialogEditMarker.OnOkClicked += DialogEditMarker_OnOkClicked;
                _dialogEditMarker.InitializeSpeechEngine();
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (_dialogEditMarker != null)
                    {
                        GridRoot.Children.Add(_dialogEditMarker);
                        Grid.SetRowSpan(_dialogEditMarker, 3);
                    }
                });
            }
        }

        private void DisplayTutorialDialogIfNotLearned()
        {
            // The tutorial is shown only when none exists yet and the setting has not been turned
            // on by its Understood button.
            if (_editPlaylistTutorialDialog == null && !StaticValues.Settings.IsEditPlaylistlDialogDisabled)
            {
                _editPlaylistTutorialDialog = TutorialDialogsFactory.CreatePlaylistEditorTutorialDialog(true);
                _editPlaylistTutorialDialog.OnUnderstoodClicked += EditPlaylistTutorialDialog_OnUnderstoodClicked;
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (_editPlaylistTutorialDialog != null)
                    {
                        GridRoot.Children.Add(_editPlaylistTutorialDialog);
                        Grid.SetRowSpan(_editPlaylistTutorialDialog, 3);
                        _editPlaylistTutorialDialog.OpenDialog(300);
                    }
                });
            }
        }

        private async void DialogEditSequence_OnOkClicked(object sender, EventArgs e)
        {
            // The dialog is bound to a separate view model built in the request handler, so the
            // list item is changed only here, on OK.
            var ctxt = _dialogEditSequence?.BindingContext as EditMetronomeSequenceViewModel;
            if (_currentlyEditedItemOriginal != null && ctxt != null)
            {
                _currentlyEditedItemOriginal.MeterNumerator = ctxt.MeterNumerator;
                _currentlyEditedItemOriginal.MeterDenominator = ctxt.MeterDenominator;
                _currentlyEditedItemOriginal.Tempo = ctxt.Tempo;
                _currentlyEditedItemOriginal.BeatPattern = ctxt.BeatPattern;
                _currentlyEditedItemOriginal.LoopCount = Math.Max(ctxt.IsInfinite ? 99999 : ctxt.LoopCount, 1);
                // A new sequence is inserted under the expanded metronome, which is then updated
                // as well. An existing sequence only has its own row updated.
                if (_currentlyEditedItemOriginal.IsNewRecord)
                {
                    StaticValues.Database.InsertMetronomeSequenceToMetronome(_currentlyEditedItemOriginal.Sequence, _viewModel.ExpandedMetronome.MetronomeModel);
                    StaticValues.Database.UpdateMetronome(_viewModel.ExpandedMetronome.MetronomeModel);
                }
                else
                {
                    StaticValues.Database.UpdateMetronomeSequence(_currentlyEditedItemOriginal.Sequence);
                }
                _currentlyEditedItemOriginal = null;
                // Runs after the write so the displayed bar numbers follow the values just saved.
                _viewModel.ExpandedMetronome?.RefreshSequenceBarNumbers();
            }
            // The dialog closes whether or not anything was saved, for example when ctxt is not
            // the expected type.
            await HideEditSequenceDialog();
        }

        private async void DialogEditSequence_OnCancelClicked(object sender, EventArgs e)
        {
            // A new item is undone on cancel: it is removed from the model's sequence list and
            // from the group, and the group's sequence count is decremented. Existing items are
            // left as they were, because the dialog edited a copy.
            if (_currentlyEditedItemOriginal?.IsNewRecord ?? false)
            {
                _viewModel.ExpandedMetronome.MetronomeSequences.Remove(_currentlyEditedItemOriginal.Sequence);
                _viewModel.ExpandedMetronome.Remove(_currentlyEditedItemOriginal);
                _viewModel.ExpandedMetronome.MetronomeSequencesCount--;
            }
            _currentlyEditedItemOriginal = null;
            await HideEditSequenceDialog();
        }

        private async void DialogEditMarker_OnOkClicked(object sender, EventArgs e)
        {
            // The marker dialog is bound to the result of CopyForEdit, so the original item only
            // receives values here.
            var ctxt = _dialogEditMarker?.BindingContext as MetronomeListItemViewModel;
            if (_currentlyEditedItemOriginal != null && ctxt != null)
            {
                _currentlyEditedItemOriginal.MarkerPosition = ctxt.MarkerPosition;
                _currentlyEditedItemOriginal.MarkerName = ctxt.MarkerName;
                if (_currentlyEditedItemOriginal.IsNewRecord)
                {
                    // Unlike the sequence path, the metronome itself is not updated after a marker
                    // insert.
                    StaticValues.Database.InsertMetronomeMarkerToMetronome(_currentlyEditedItemOriginal.Marker, _viewModel.ExpandedMetronome.MetronomeModel);
                }
                else
                {
                    StaticValues.Database.UpdateMetronomeMarker(_currentlyEditedItemOriginal.Marker);
                }
                _currentlyEditedItemOriginal = null;
            }
            await HideAndReleaseResourcesEditMarkerDialog();
        }

        private async void DialogEditMarker_OnCancelClicked(object sender, EventArgs e)
        {
            if (_currentlyEditedItemOriginal?.IsNewRecord ?? false)
            {
                _viewModel.ExpandedMetronome.MetronomeMarkers.Remove(_currentlyEditedItemOriginal.Marker);
                _viewModel.ExpandedMetronome.Remove(_currentlyEditedItemOriginal);
            }
            _currentlyEditedItemOriginal = null;
            await HideAndReleaseResourcesEditMarkerDialog();
        }

        /// <summary>
        /// The setting is saved before the dialog closes, so the tutorial stays disabled even if
        /// closing throws. Exceptions are logged because an exception escaping an async void
        /// handler would crash the app.
        /// </summary>
        private async void EditPlaylistTutorialDialog_OnUnderstoodClicked(object sender, EventArgs e)
        {
            try
            {
                if (_editPlaylistTutorialDialog != null)
                {
                    StaticValues.Settings.IsEditPlaylistlDialogDisabled = true;
                    await _editPlaylistTutorialDialog.CloseDialog(300);
                    GridRoot.Children.Remove(_editPlaylistTutorialDialog);
                    _editPlaylistTutorialDialog.OnUnderstoodClicked -= EditPlaylistTutorialDialog_OnUnderstoodClicked;
                    _editPlaylistTutorialDialog = null;
                }
            }
            catch (Exception ex)
            {
                await ex.LogException("XamarinBug").ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Grouped mode shows the header and detail templates and gives the up/down button column
        /// zero width, so the list takes the full width.
        /// </summary>
        private void SetListViewGroupedMode()
        {
            _viewModel.IsInReorderMode = false;
            LvMetronomes.IsGroupingEnabled = true;
            LvMetronomes.GroupHeaderTemplate = (DataTemplate)Resources["DtMetronomeListGroupHeader"];
            LvMetronomes.ItemTemplate = (DataTemplate)Resources["DtMetronomeListGroupDetail"];
            ColumnUpDownButtons.Width = new GridLength(0, GridUnitType.Star);
            ColumnList.Width = new GridLength(1, GridUnitType.Star);
        }

        /// <summary>
        /// Reorder mode shows a flat list with the saved reorder template and splits the width 0.9
        /// to 0.1 between the list and the up/down buttons.
        /// </summary>
        private void SetListViewReorderMode()
        {
            _viewModel.IsInReorderMode = true;
            LvMetronomes.IsGroupingEnabled = false;
            LvMetronomes.ItemTemplate = (DataTemplate)Resources["DtMetronomeListForReorder"];
            ColumnList.Width = new GridLength(0.9, GridUnitType.Star);
            ColumnUpDownButtons.Width = new GridLength(0.1, GridUnitType.Star);
        }

        /// <summary>
        /// Groups are collapsed first, then ItemsSource is detached before the templates change and
        /// reattached afterwards, so the list rebuilds every row with the new template.
        /// </summary>
        private void BarSwitchToReorderMode_Clicked(object sender, EventArgs e)
        {
            _viewModel.UntapOtherGroups(null);
            _viewModel.HideOtherGroups(null);
            LvMetronomes.ItemsSource = null;
            SetListViewReorderMode();
            LvMetronomes.ItemsSource = _viewModel.Metronomes;
            _toastDisplayer?.ShowToast(AppResources.MetronomeReorderMode);
        }

        private void BarSwitchToDetailMode_Clicked(object sender, EventArgs e)
        {
            _viewModel.HideOtherGroups(null);
            _viewModel.UntapOtherGroups(null);
            LvMetronomes.ItemsSource = null;
            SetListViewGroupedMode();
            LvMetronomes.ItemsSource = _viewModel.Metronomes;
            _toastDisplayer?.ShowToast(AppResources.MetronomeEditMode);
        }

        /// <summary>
        /// The import runs in order: pick a file, read its bytes, decrypt them, deserialize an
        /// ExportMetronomeModel and hand it to the view model. Any exception at any step shows the
        /// same generic error dialog.
        /// </summary>
        private async void BarImportMetronome_Clicked(object sender, EventArgs e)
        {
            try
            {
                var filePicker = DependencyResolver.GetFilePicker();
                var fileManager = DependencyResolver.GetPublicFileManager();
                var fileData = await filePicker.PickSingleFileAsync(FilePickerFilesType.CtpCtm);
                var loadedBytes = await fileManager.ReadBinaryFileAsync(fileData);
                ExportMetronomeModel exportedMetronomeModel =
                    StaticHelpers.DeserializeObject<ExportMetronomeModel>(_aesManager.Decrypt(loadedBytes));
                await _viewModel.AddImportedMetronome(exportedMetronomeModel);
            }
            catch (Exception)
            {
                await DialogHelpers.ShowSimpleMessageDialog(AppResources.Error, AppResources.ErrorWhileImportingMetronome);
            }
        }

        /// <summary>
        /// The sequence dialog edits a new EditMetronomeSequenceViewModel filled from the item, so
        /// cancelling leaves the item unchanged.
        /// </summary>
        private async void ViewModel_OnShowEditMetronomeSequenceDialogRequest(object sender, MetronomeListItemViewModel editingItem)
        {
            _currentlyEditedItemOriginal = editingItem;
            EditMetronomeSequenceViewModel ctxt = new EditMetronomeSequenceViewModel
            {
                BarNumber = editingItem.BarNumber,
                Tempo = editingItem.Tempo,
                MeterDenominator = editingItem.MeterDenominator,
                MeterNumerator = editingItem.MeterNumerator,
                LoopCount = editingItem.LoopCount,
            };
            // Only the last item of the expanded group may loop forever; an empty group yields
            // false without calling Last.
            ctxt.CanBeInfinite = _viewModel.ExpandedMetronome.Any() && _viewModel.ExpandedMetronome.Last() == editingItem;
            // A saved infinite sequence (99999 loops) reopens with the infinite option ticked, and
            // so would any count from 1000 up. A count of 999 opens as a finite count.
            if (ctxt.CanBeInfinite && editingItem.LoopCount > 999)
            {
                ctxt.IsInfinite = true;
            }
            if (_dialogEditSequence != null)
            {
                _dialogEditSequence.BindingContext = ctxt;
                ctxt.BeatPattern = editingItem.BeatPattern;
                await OpenEditSequenceDialog();
            }
        }

        private async void ViewModel_OnShowEditMarkerDialogRequest(object sender, MetronomeListItemViewModel editingItem)
        {
            // The item is recorded even if the dialog is missing, so a later OnAppearing or cancel
            // clears it.
            _currentlyEditedItemOriginal = editingItem;

            if (_dialogEditMarker != null)
            {
                _dialogEditMarker.BindingContext = editingItem.CopyForEdit();
                await OpenEditMarkerDialog();
            }
        }

        private async Task OpenEditSequenceDialog()
        {
            await _dialogEditSequence?.OpenDialog(300);
        }

        private async Task OpenEditMarkerDialog()
        {
            await _dialogEditMarker?.OpenDialog(300);
        }

        /// <summary>
        /// Any running metronome preview is stopped before the dialog closes.
        /// </summary>
        private async Task HideEditSequenceDialog()
        {
            _dialogEditSequence?.StopMetronomePreviewIfWorking();
            await Task.Delay(50);
            await _dialogEditSequence?.CloseDialog(300);
        }

        /// <summary>
        /// Both callers in this page use the default, so resources are released on every close. The
        /// speech engine is kept until OnDisappearing.
        /// </summary>
        private async Task HideAndReleaseResourcesEditMarkerDialog(bool hasToSupressReleasingResources = false)
        {
            if (hasToSupressReleasingResources == false)
            {
                _dialogEditMarker?.ReleaseResources();
            }
            await Task.Delay(50);
            await _dialogEditMarker?.CloseDialog(300);
        }

        /// <summary>
        /// Reorder mode clears tapped items, while detail mode collapses expanded groups.
        /// </summary>
        private void UnselectEverything()
        {
            if (_viewModel.IsInReorderMode)
            {
                _viewModel.UntapOtherGroups(null);
            }
            else
            {
                _viewModel.HideOtherGroups(null);
            }
        }

        /// <summary>
        /// A tap below the list clears the selection only while neither edit dialog is open.
        /// </summary>
        private void BottomFrame_Tapped(object sender, EventArgs e)
        {
            if (!IsEditSequenceDialogOpened && !IsEditMarkerDialogOpened)
            {
                UnselectEverything();
            }
        }
    }
}
