/*
 * Drives the dialog that stores a metronome in a chosen playlist, either as a quick-save of the
 * simple metronome or from an imported file. RefreshPlaylists fills the list and clears the form
 * each time the dialog opens. Row taps keep at most one playlist selected. Every change to the
 * selection, the name or the imported metronome re-raises IsFormCorrect and OkButtonOpacity
 * through OnFormChanged. SaveMetronome checks the form and the licence's total metronome limit,
 * builds the metronome from the live page view model or from the file, and appends it to the
 * playlist.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Welrazo.Analytics;
using Welrazo.ApplicationPages.Settings;
using Welrazo.Helpers;
using Welrazo.Models;
using Welrazo.Strings;
using FormsHelper.Mvvm;
using Xamarin.Forms;

namespace Welrazo.ViewModels.FileImportExport
{
    /// <summary>
    /// Binding context of ImportQuickSaveMetronomeDialog. When the simple metronome is quick-saved
    /// the user picks a playlist (or creates one), names the metronome, and the current tempo,
    /// meter and beat pattern are stored as one endless sequence; when a metronome file is
    /// imported, only the playlist is picked and the file's metronome is stored.
    /// </summary>
    public class ImportQuickSaveMetronomeViewModel : ViewModelBase
    {
        /// <summary>
        /// Source of the tempo, meter and beat pattern copied when quick-saving.
        /// </summary>
        private readonly MetronomePageViewModel _metronomePageViewModel;
        /// <summary>
        /// Used only to open the premium page when the licence limit is reached.
        /// </summary>
        private readonly INavigation _navigation;
        private ImportQuickSaveMetronomePlaylistModel _selectedPlaylist;
        private string _metronomeName;
        private ExportMetronomeModel _importedMetronome;

        public string DialogTitle => IsQuickSavingMetronome ? AppResources.QuickSaveMetronome : AppResources.ImportMetronome;

        /// <summary>
        /// The mode follows ImportedMetronome alone: setting it back to null switches to
        /// quick-saving.
        /// </summary>
        public bool IsQuickSavingMetronome => _importedMetronome == null;

        /// <summary>
        /// The metronome of an imported file; null when quick-saving.
        /// </summary>
        public ExportMetronomeModel ImportedMetronome
        {
            get => _importedMetronome;
            set
            {
                _importedMetronome = value;
                // The title, the mode and the form check all depend on this field, so all of them
                // are re-raised.
                OnPropertyChanged(nameof(DialogTitle));
                OnPropertyChanged(nameof(IsQuickSavingMetronome));
                OnFormChanged();
            }
        }

        public ObservableCollection<ImportQuickSaveMetronomePlaylistModel> Playlists { get; }

        public bool HasRecords => Playlists.Any();

        public string MetronomeName
        {
            get => _metronomeName;
            set
            {
                _metronomeName = value;
                OnPropertyChanged();
                OnFormChanged();
            }
        }

        /// <summary>
        /// A playlist must be selected; a name is needed only when quick-saving, since an import
        /// takes its metronome from the file. Importing with a playlist and an empty name passes;
        /// quick-saving with a name of blanks does not.
        /// </summary>
        public bool IsFormCorrect => _selectedPlaylist != null && (!IsQuickSavingMetronome || !string.IsNullOrWhiteSpace(_metronomeName));

        /// <summary>
        /// The OK button is only dimmed to half opacity while the form is incomplete, so
        /// SaveMetronome checks IsFormCorrect again itself.
        /// </summary>
        public double OkButtonOpacity => IsFormCorrect ? 1.0 : 0.5;

        public ICommand PlaylistTappedCommand { get; }
        public ICommand CreatePlaylistCommand { get; }
        public ICommand SaveMetronomeCommand { get; }

        public ImportQuickSaveMetronomeViewModel(MetronomePageViewModel metronomePageViewModel, INavigation navigation)
        {
            _metronomePageViewModel = metronomePageViewModel;
            _navigation = navigation;
            Playlists = new ObservableCollection<ImportQuickSaveMetronomePlaylistModel>();

            PlaylistTappedCommand = new DelegateCommand(PlaylistTapped);
            CreatePlaylistCommand = new DelegateCommand(CreatePlaylist);
            SaveMetronomeCommand = new DelegateCommand(SaveMetronome);
        }

        /// <summary>
        /// Reloads the playlists and clears the form; call it each time the dialog opens.
        /// </summary>
        public void RefreshPlaylists()
        {
            Playlists.Clear();
            foreach (var playlist in StaticValues.Database.SelectPlaylists())
            {
                Playlists.Add(new ImportQuickSaveMetronomePlaylistModel(playlist) { ListRowBackgroundColor = Color.Transparent });
            }

            // The rows are new objects and none is marked, so the selection is cleared directly;
            // MetronomeName goes through its setter, which also re-raises the form state.
            _selectedPlaylist = null;
            MetronomeName = string.Empty;
            // HasRecords is computed, so its change is raised by hand once the list is rebuilt.
            OnPropertyChanged(nameof(HasRecords));
        }

        private void PlaylistTapped(object parameter)
        {
            // Anything other than a playlist row, null included, is ignored.
            if (!(parameter is ImportQuickSaveMetronomePlaylistModel playlist))
            {
                return;
            }

            // Only one playlist is marked at a time: a tap on another one unmarks the previous.
            if (_selectedPlaylist != null && _selectedPlaylist != playlist)
            {
                _selectedPlaylist.TapForSelection();
            }
            // TapForSelection toggles the row, so tapping the marked row again unmarks it:
            // _selectedPlaylist becomes null and the form is incomplete again.
            playlist.TapForSelection();
            _selectedPlaylist = playlist.IsTappedForSelection ? playlist : null;
            OnFormChanged();
        }

        private async void CreatePlaylist(object parameter)
        {
            var dialog = DependencyResolver.GetTextInputDialog();
            dialog.Title = AppResources.LabelPlaylistName;
            dialog.Content = string.Empty;
            dialog.HasOkCancel = true;
            dialog.CancelButtonText = AppResources.Cancel;

            // Cancelling, or entering only white space, creates nothing.
            if (!await dialog.ShowAsync() || string.IsNullOrWhiteSpace(dialog.TextEntered))
            {
                return;
            }

            StaticValues.Database.InsertPlaylistWithMetronomes(new PlaylistModel
            {
                Name = dialog.TextEntered.Trim(),
                TrackCount = 0,
                Metronomes = new List<MetronomeModel>(),
            });
            // Reloading shows the new playlist but also clears the selection and the typed
            // metronome name.
            RefreshPlaylists();
        }

        /// <summary>
        /// The free licence limits the total number of metronomes; above it the premium page is
        /// offered instead of saving.
        /// </summary>
        private async void SaveMetronome(object parameter)
        {
            if (!IsFormCorrect)
            {
                return;
            }

            var limits = DependencyResolver.LocalGetLicenseManager().GetCurrentLicenseLimits(false);
            // The count covers the metronomes of every playlist; with a limit of 10 and 10 stored,
            // the save is refused and the premium dialog is shown, whose action opens the offline
            // mode settings page and logs the analytics event.
            if (StaticValues.Database.SelectAllMetronomes().Count >= limits.MaxTotalMetronomesCount)
            {
                await DialogHelpers.ShowCustomActionDialog(AppResources.LicenseInfoDialogHeader, AppResources.LicenseInfoMissingFeature,
                    AppResources.PagenameOfflineModeSettings, async () =>
                    {
                        await NavigationHelper.NavigateOnce(_navigation, new OfflineModeSettings());
                        DependencyResolver.GetAnalyticsEventLogger().LogGetWelrazoPremiumDialogActionTapped(GetWelrazoPremiumPromptReason.PlaylistEditorExceededMaxMetronomesCount);
                    });
                return;
            }

            var playlist = _selectedPlaylist.Playlist;
            // A quick-save stores one sequence that loops without end, so the saved metronome
            // plays on like the simple metronome.
            var metronome = IsQuickSavingMetronome ? new MetronomeModel
            {
                Name = _metronomeName.Trim(),
                SequenceCount = 1,
                MetronomeSequences = new List<MetronomeSequenceModel>
                {
                    new MetronomeSequenceModel
                    {
                        Tempo = _metronomePageViewModel.Tempo,
                        MeterNumerator = _metronomePageViewModel.MeterNumerator,
                        MeterDenominator = _metronomePageViewModel.MeterDenominator,
                        BeatPattern = _metronomePageViewModel.BeatPattern,
                        SequencePosition = 0,
                        LoopCount = CrossPlatformConstants.InfiniteLoopsCodeValue,
                    },
                },
            } : PlaylistsViewModel.CreateMetronomeModel(_importedMetronome);
            // The position is the track count before insertion: with 3 tracks the metronome gets
            // position 3, then the count becomes 4 and the playlist row is updated with it.
            metronome.PositionOnPlaylist = playlist.TrackCount;

            StaticValues.Database.InsertMetronomeToPlaylist(metronome, playlist);
            playlist.TrackCount++;
            StaticValues.Database.UpdatePlaylist(playlist);
        }

        /// <summary>
        /// IsFormCorrect and OkButtonOpacity are computed, so every input that affects them calls
        /// this to refresh their bindings.
        /// </summary>
        private void OnFormChanged()
        {
            OnPropertyChanged(nameof(IsFormCorrect));
            OnPropertyChanged(nameof(OkButtonOpacity));
        }
    }
}
