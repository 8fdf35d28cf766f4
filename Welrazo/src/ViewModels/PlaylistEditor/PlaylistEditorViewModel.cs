/*
 * Drives the playlist editor page: it loads the playlist's metronomes into header rows when the
 * page appears, keeps at most one row expanded, reorders rows with a tap-to-mark, tap-to-move
 * mode, and adds metronomes, sequences and markers. Rows and dialogs reach it through
 * MessagingCenter messages that are subscribed in OnHostPageAppearing and dropped in
 * OnHostPageDisappearing, so the two must stay paired. Each edit runs through a dialog bound to
 * one of the Opened properties; the dialog works on a copy or a fresh row, DialogOkTapped writes
 * it to the database, and cancel discards it through CloseDialogs. The _edited fields carry the
 * target row from opening a dialog to saving it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Welrazo.Analytics;
using Welrazo.Analytics.Engine;
using Welrazo.ApplicationPages;
using Welrazo.ApplicationPages.Settings;
using Welrazo.Enums;
using Welrazo.Helpers;
using Welrazo.Licensing;
using Welrazo.Licensing.Features;
using Welrazo.MetronomeAudioTrack.Engine;
using Welrazo.Models;
using Welrazo.Strings;
using FormsHelper.Mvvm;
using Shared.FilePicker.Enums;
using Xamarin.Forms;

namespace Welrazo.ViewModels.PlaylistEditor
{
    /// <summary>
    /// Edits one playlist: its name, its metronomes and their order, and each metronome's
    /// sequences, markers and audio-track settings. A new playlist is stored once it gets a name
    /// or its first metronome. The licence caps the number of metronomes and of sequences per
    /// metronome, and gates audio tracks.
    /// </summary>
    public class PlaylistEditorViewModel : ViewModelBase
    {
        #region Constants

        /// <summary>
        /// Defaults for a metronome's first sequence only; later sequences copy the last one, and 4
        /// serves as both numerator and denominator, giving 4/4.
        /// </summary>
        private const int NewSequenceTempo = 120;
        private const int NewSequenceMeter = 4;

        #endregion

        #region Fields

        /// <summary>
        /// The playlist being edited; its Name backs PlaylistName, and its Metronomes list is kept
        /// in step with the rows after adds and reorders.
        /// </summary>
        private readonly PlaylistModel _playlist;
        private readonly ILicenseManager _licenseManager;
        private readonly IAnalyticsEventLogger _analyticsEventLogger;

        /// <summary>
        /// Replaced as a whole on each load, so views must bind through the Metronomes property,
        /// which announces the new collection.
        /// </summary>
        private ObservableCollection<MetronomeHeaderViewModel> _metronomes;
        /// <summary>
        /// Survives a reload: OnHostPageAppearing finds the row with the same metronome Id in the
        /// new list, and ItemsRendered expands it again.
        /// </summary>
        private MetronomeHeaderViewModel _expandedMetronome;
        /// <summary>
        /// Set between the first and second tap in reorder mode; null while nothing is marked.
        /// </summary>
        private MetronomeHeaderViewModel _markedForReorderMetronome;
        private bool _isInReorderMode;
        /// <summary>
        /// False until the first load ends, so the empty-playlist label is not shown before the
        /// metronomes have been read.
        /// </summary>
        private bool _isLoaded;

        private MetronomeSequenceViewModel _openedMetronomeSequence;
        private MetronomeMarkerViewModel _openedMetronomeMarker;
        private AudioTrackMetronomeSettingsViewModel _openedAudioTrackMetronomeSettings;
        /// <summary>
        /// IsAnyDialogOpened tests all four; the offset dialog is opened from the settings dialog
        /// and sits on top of it.
        /// </summary>
        private AudioTrackMetronomeFramesOffsetViewModel _openedAudioTrackMetronomeFramesOffsetSettings;

        // The rows the opened dialogs edit copies of; null for a row that is not stored yet.
        private MetronomeSequenceViewModel _editedSequenceOriginal;
        private MetronomeMarkerViewModel _editedMarkerOriginal;
        /// <summary>
        /// The header row whose audio-track settings dialog is open; the offset, detach and save
        /// handlers take the metronome from it.
        /// </summary>
        private MetronomeHeaderViewModel _editedAudioTrackMetronome;

        #endregion

        #region Properties

        public string PlaylistName
        {
            get => _playlist.Name;
            set
            {
                _playlist.Name = value;

                // A blank name is kept in memory only.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    // The first non-blank name inserts a new playlist; once it is stored, each
                    // later name updates it.
                    SavePlaylist();
                }

                OnPropertyChanged(nameof(PlaylistName));
                OnPropertyChanged(nameof(TitleCaption));
            }
        }

        /// <summary>
        /// An unnamed playlist shows the generic playlists title.
        /// </summary>
        public string TitleCaption => string.IsNullOrWhiteSpace(PlaylistName) ? AppResources.Playlists : PlaylistName;

        public bool IsRunningOnIOS => Device.RuntimePlatform == Device.iOS;

        public string FramedLabelCaption => AppResources.NoMetronomesForThisPlaylist;

        /// <summary>
        /// Both conditions are needed, since the list is also empty while loading is still under
        /// way.
        /// </summary>
        public bool IsFramedLabelVisible => _isLoaded && !_metronomes.Any();

        public ObservableCollection<MetronomeHeaderViewModel> Metronomes
        {
            get => _metronomes;
            private set
            {
                _metronomes = value;
                OnPropertyChanged(nameof(Metronomes));
                OnPropertyChanged(nameof(IsFramedLabelVisible));
            }
        }

        public MetronomeHeaderViewModel ExpandedMetronome
        {
            get => _expandedMetronome;
            set
            {
                _expandedMetronome = value;
                OnPropertyChanged(nameof(ExpandedMetronome));
            }
        }

        public bool IsInReorderMode
        {
            get => _isInReorderMode;
            set
            {
                _isInReorderMode = value;
                OnPropertyChanged(nameof(IsInReorderMode));
            }
        }

        public MetronomeSequenceViewModel OpenedMetronomeSequence
        {
            get => _openedMetronomeSequence;
            set
            {
                _openedMetronomeSequence = value;
                OnPropertyChanged(nameof(OpenedMetronomeSequence));
            }
        }

        public MetronomeMarkerViewModel OpenedMetronomeMarker
        {
            get => _openedMetronomeMarker;
            set
            {
                _openedMetronomeMarker = value;
                OnPropertyChanged(nameof(OpenedMetronomeMarker));
            }
        }

        public AudioTrackMetronomeSettingsViewModel OpenedAudioTrackMetronomeSettings
        {
            get => _openedAudioTrackMetronomeSettings;
            set
            {
                _openedAudioTrackMetronomeSettings = value;
                OnPropertyChanged(nameof(OpenedAudioTrackMetronomeSettings));
            }
        }

        public AudioTrackMetronomeFramesOffsetViewModel OpenedAudioTrackMetronomeFramesOffsetSettings
        {
            get => _openedAudioTrackMetronomeFramesOffsetSettings;
            set
            {
                _openedAudioTrackMetronomeFramesOffsetSettings = value;
                OnPropertyChanged(nameof(OpenedAudioTrackMetronomeFramesOffsetSettings));
            }
        }

        /// <summary>
        /// Used to keep a second dialog from opening over a shown one, and to let Back close
        /// dialogs before anything else.
        /// </summary>
        private bool IsAnyDialogOpened => OpenedMetronomeSequence != null || OpenedMetronomeMarker != null
            || OpenedAudioTrackMetronomeSettings != null || OpenedAudioTrackMetronomeFramesOffsetSettings != null;

        /// <summary>
        /// Uses the navigation of the current page in the details part when the main page offers
        /// one, and otherwise the main page's own stack.
        /// </summary>
        private static INavigation CurrentNavigation =>
            (Application.Current.MainPage as IDetailsPartNavigator)?.CurrentPage?.Navigation ?? Application.Current.MainPage.Navigation;

        public ICommand SwitchReorderModeCommand { get; }
        public ICommand ImportMetronomeCommand { get; }
        public ICommand ItemsRenderedCommand { get; }
        public ICommand MetronomeHeaderTappedCommand { get; }
        public ICommand MetronomeHeaderLongTappedCommand { get; }
        public ICommand ItemsReorderedCommand { get; }
        public ICommand AddAudioTrackCommand { get; }
        public ICommand CollapseAllCommand { get; }
        public ICommand AddEntityCommand { get; }
        public ICommand DialogOkTappedCommand { get; }
        public ICommand DialogCancelTappedCommand { get; }

        #endregion

        #region Constructor

        /// <summary>
        /// A null playlist starts a new one.
        /// </summary>
        public PlaylistEditorViewModel(PlaylistModel playlist)
        {
            // The empty list lets counts and adds work on a new playlist that has no metronomes
            // yet.
            _playlist = playlist ?? new PlaylistModel { Metronomes = new List<MetronomeModel>() };
            _licenseManager = DependencyResolver.LocalGetLicenseManager();
            _analyticsEventLogger = DependencyResolver.GetAnalyticsEventLogger();
            _metronomes = new ObservableCollection<MetronomeHeaderViewModel>();

            SwitchReorderModeCommand = new DelegateCommand(o => SwitchReorderMode());
            ImportMetronomeCommand = new DelegateCommand(ImportMetronome);
            ItemsRenderedCommand = new DelegateCommand(ItemsRendered);
            MetronomeHeaderTappedCommand = new DelegateCommand(MetronomeHeaderTapped);
            MetronomeHeaderLongTappedCommand = new DelegateCommand(MetronomeHeaderLongTapped);
            // Runs after the list view's own reordering and stores the new positions.
            ItemsReorderedCommand = new DelegateCommand(o => SaveMetronomesOrder());
            AddAudioTrackCommand = new DelegateCommand(AddAudioTrack);
            CollapseAllCommand = new DelegateCommand(o => CollapseAll());
            AddEntityCommand = new DelegateCommand(AddEntity);
            DialogOkTappedCommand = new DelegateCommand(DialogOkTapped);
            // Cancel writes nothing; it only clears the dialogs and the rows they were editing.
            DialogCancelTappedCommand = new DelegateCommand(o => CloseDialogs());
        }

        #endregion

        #region Host page events

        /// <summary>
        /// Subscribes to the row and dialog messages and loads the playlist's metronomes.
        /// </summary>
        public async Task OnHostPageAppearing()
        {
            // Subscribing on each appearance and unsubscribing on each disappearance keeps a
            // single subscription while the page is shown; each pair must use the same sender type
            // and message name.
            MessagingCenter.Subscribe<MetronomeSequenceViewModel>(this, MessagingCenterMessageNames.OnPlaylistEditorMetronomeSequenceTapped, OpenSequenceDialog);
            MessagingCenter.Subscribe<MetronomeMarkerViewModel>(this, MessagingCenterMessageNames.OnPlaylistEditorMetronomeMarkerTapped, OpenMarkerDialog);
            MessagingCenter.Subscribe<MetronomeSequenceViewModel>(this, MessagingCenterMessageNames.OnPlaylistEditorMetronomeSequenceDeleted, DeleteSequence);
            MessagingCenter.Subscribe<MetronomeMarkerViewModel>(this, MessagingCenterMessageNames.OnPlaylistEditorMetronomeMarkerDeleted, DeleteMarker);
            MessagingCenter.Subscribe<MetronomeHeaderViewModel>(this, MessagingCenterMessageNames.OnPlaylistEditorAudioTrackMetronomeSettingsTapped, OpenAudioTrackMetronomeSettingsDialog);
            MessagingCenter.Subscribe<AudioTrackMetronomeSettingsViewModel>(this, MessagingCenterMessageNames.OnPlaylistEditorAudioTrackMetronomeSetupFramesOffsetTapped, OpenFramesOffsetDialog);
            MessagingCenter.Subscribe<AudioTrackMetronomeSettingsViewModel>(this, MessagingCenterMessageNames.OnPlaylistEditorAudioTrackMetronomeDetachingFinished, AudioTrackDetached);

            // Loading runs off the UI thread; a stored playlist (Id above 0) reads its metronomes
            // from the database into _playlist.Metronomes, while a new one keeps its in-memory
            // list.
            var metronomes = await Task.Run(() =>
            {
                if (_playlist.Id > 0)
                {
                    StaticValues.Database.SelectPlaylistMetronomes(_playlist);
                }

                return _playlist.Metronomes.Select(m => new MetronomeHeaderViewModel(m)).ToList();
            });

            // Set before Metronomes, whose setter announces IsFramedLabelVisible, so the label is
            // computed with loading done.
            _isLoaded = true;
            Metronomes = new ObservableCollection<MetronomeHeaderViewModel>(metronomes);
            // The old expanded row belongs to the replaced list, so it is matched by metronome Id;
            // no match, or nothing expanded before, gives null.
            ExpandedMetronome = Metronomes.FirstOrDefault(m => m.MetronomeModel.Id == _expandedMetronome?.MetronomeModel.Id);
        }

        public void OnHostPageDisappearing()
        {
            MessagingCenter.Unsubscribe<MetronomeSequenceViewModel>(this, MessagingCenterMessageNames.OnPlaylistEditorMetronomeSequenceTapped);
            MessagingCenter.Unsubscribe<MetronomeMarkerViewModel>(this, MessagingCenterMessageNames.OnPlaylistEditorMetronomeMarkerTapped);
            MessagingCenter.Unsubscribe<MetronomeSequenceViewModel>(this, MessagingCenterMessageNames.OnPlaylistEditorMetronomeSequenceDeleted);
            MessagingCenter.Unsubscribe<MetronomeMarkerViewModel>(this, MessagingCenterMessageNames.OnPlaylistEditorMetronomeMarkerDeleted);
            MessagingCenter.Unsubscribe<MetronomeHeaderViewModel>(this, MessagingCenterMessageNames.OnPlaylistEditorAudioTrackMetronomeSettingsTapped);
            MessagingCenter.Unsubscribe<AudioTrackMetronomeSettingsViewModel>(this, MessagingCenterMessageNames.OnPlaylistEditorAudioTrackMetronomeSetupFramesOffsetTapped);
            MessagingCenter.Unsubscribe<AudioTrackMetronomeSettingsViewModel>(this, MessagingCenterMessageNames.OnPlaylistEditorAudioTrackMetronomeDetachingFinished);

            // Also releases the offset dialog's player if that dialog is still open.
            CloseDialogs();
        }

        /// <summary>
        /// Back closes an open dialog first, then leaves reorder mode, then collapses the
        /// expanded metronome; only after that does the page go back.
        /// </summary>
        public bool OnBackButtonPressed()
        {
            if (IsAnyDialogOpened)
            {
                CloseDialogs();
                return true;
            }

            if (IsInReorderMode)
            {
                SwitchReorderMode();
                return true;
            }

            if (ExpandedMetronome != null)
            {
                CollapseAll();
                return true;
            }

            // False lets the page go back as usual.
            return false;
        }

        #endregion

        #region Metronomes

        private void ItemsRendered(object obj)
        {
            // Rows are rebuilt after each load, so the metronome expanded before is opened again.
            if (ExpandedMetronome != null && !ExpandedMetronome.IsExpanded)
            {
                Expand(ExpandedMetronome);
            }
        }

        private void MetronomeHeaderTapped(object parameter)
        {
            // Ignores taps whose parameter is not a header row.
            if (!(parameter is MetronomeHeaderViewModel metronome))
            {
                return;
            }

            // In reorder mode taps mark and move rows instead of expanding them.
            if (IsInReorderMode)
            {
                MoveMarkedMetronomeTo(metronome);
            }
            else if (metronome == ExpandedMetronome && metronome.IsExpanded)
            {
                // Tapping the expanded row again closes it.
                CollapseAll();
            }
            else
            {
                // Keeps at most one row expanded.
                CollapseAll();
                Expand(metronome);
            }
        }

        /// <summary>
        /// A long tap starts reordering with the tapped metronome marked for moving.
        /// </summary>
        private void MetronomeHeaderLongTapped(object parameter)
        {
            if (parameter is MetronomeHeaderViewModel metronome)
            {
                if (!IsInReorderMode)
                {
                    SwitchReorderMode();
                }

                // Outside reorder mode, SwitchReorderMode has cleared any mark, so the tapped row
                // becomes the marked one; inside it, the long tap acts like a plain tap.
                MoveMarkedMetronomeTo(metronome);
            }
        }

        /// <summary>
        /// In reorder mode the first tap marks a metronome and the second moves it to the tapped
        /// place; tapping the marked one again unmarks it.
        /// </summary>
        private void MoveMarkedMetronomeTo(MetronomeHeaderViewModel target)
        {
            if (_markedForReorderMetronome == null)
            {
                _markedForReorderMetronome = target;
                target.IsMarkedForSelection = true;
                return;
            }

            var marked = _markedForReorderMetronome;
            marked.IsMarkedForSelection = false;
            _markedForReorderMetronome = null;

            if (marked != target)
            {
                // Move shifts the rows in between: with rows A B C D, marking A and tapping C
                // gives B C A D, so the marked row takes the target's index.
                Metronomes.Move(Metronomes.IndexOf(marked), Metronomes.IndexOf(target));
                SaveMetronomesOrder();
            }
        }

        private void SaveMetronomesOrder()
        {
            // Every row is renumbered from 0 and stored, so stored positions match the list order
            // exactly.
            for (var i = 0; i < Metronomes.Count; i++)
            {
                Metronomes[i].MetronomeModel.PositionOnPlaylist = i;
                StaticValues.Database.UpdateMetronome(Metronomes[i].MetronomeModel);
            }

            // The model list is rebuilt in the new order for later counts and saves.
            _playlist.Metronomes = Metronomes.Select(m => m.MetronomeModel).ToList();
        }

        private void SwitchReorderMode()
        {
            // Rows are collapsed on entering and on leaving reorder mode, and a half-done mark is
            // cleared.
            CollapseAll();

            if (_markedForReorderMetronome != null)
            {
                _markedForReorderMetronome.IsMarkedForSelection = false;
                _markedForReorderMetronome = null;
            }

            IsInReorderMode = !IsInReorderMode;
        }

        private void Expand(MetronomeHeaderViewModel metronome)
        {
            // Details are loaded before the row opens, so the expanded content has its sequences
            // and markers.
            metronome.LoadDetails();
            metronome.IsExpanded = true;
            ExpandedMetronome = metronome;
        }

        private void CollapseAll()
        {
            foreach (var metronome in Metronomes.Where(m => m.IsExpanded))
            {
                metronome.IsExpanded = false;
            }

            // Clearing this also stops ItemsRendered from reopening a row after the next load.
            ExpandedMetronome = null;
        }

        /// <summary>
        /// With a metronome expanded, adds a sequence or marker to it on the open tab; otherwise
        /// adds a new metronome.
        /// </summary>
        private async void AddEntity(object obj)
        {
            // With no row expanded, the add button makes a metronome, checked against the total
            // metronome limit first.
            if (ExpandedMetronome == null)
            {
                if (await CheckMetronomesCountLimit())
                {
                    var metronome = new MetronomeModel
                    {
                        Name = AppResources.UnnamedMetronome,
                        MetronomeSequences = new List<MetronomeSequenceModel>(),
                        MetronomeMarkers = new List<MetronomeMarkerModel>()
                    };
                    AddMetronome(metronome);
                }
            }
            else if (ExpandedMetronome.IsSequencesButtonSelected)
            {
                // The selected tab of the expanded row chooses between a sequence and a marker.
                await AddSequence(ExpandedMetronome);
            }
            else
            {
                AddMarker(ExpandedMetronome);
            }
        }

        private async void AddAudioTrack(object obj)
        {
            // The feature check comes first, so a missing feature is reported even when the count
            // limit is also reached.
            if (!_licenseManager.GetCurrentLicenseLimits().HasFeature(ProductFeatures.AudioTrackSupport))
            {
                await ShowMissingLicenseDialog(GetWelrazoPremiumPromptReason.PlaylistEditorMissingAudioTrackSupport);
                return;
            }

            if (!await CheckMetronomesCountLimit())
            {
                return;
            }

            // Null means nothing was picked or an error was already shown.
            var metronome = await PickAudioTrackMetronomeAsync();
            if (metronome != null)
            {
                AddMetronome(metronome);
            }
        }

        /// <summary>
        /// Lets the user pick an audio file and copies it into the app's audio tracks folder.
        /// Returns an audio-track metronome named after the file, or null when nothing was picked,
        /// the copy failed or the file cannot be decoded (an error is shown then).
        /// </summary>
        public static async Task<MetronomeModel> PickAudioTrackMetronomeAsync()
        {
            try
            {
                var fileData = await DependencyResolver.GetFilePicker().PickSingleFileAsync(FilePickerFilesType.Audio);
                if (fileData == null)
                {
                    return null;
                }

                var localFileManager = DependencyResolver.GetLocalFileManager();
                // A new GUID as the file name keeps copies of files with the same name apart; the
                // picked file's extension is kept.
                var audioTrackPath = Path.Combine(CrossPlatformConstants.AudioTracksPath, $"{Guid.NewGuid()}.{fileData.Extension}");
                await localFileManager.CreateDirectoryIfNotExistsAsync(CrossPlatformConstants.AudioTracksPath);
                await localFileManager.CopyFileAsync(fileData, audioTrackPath);

                // The decoders take 44100 Hz stereo MP3 or 16-bit WAV only; a file they cannot read
                // throws on reading, and either is reported below as a file that cannot be opened.
                if (!DependencyResolver.LocalGetAudioTrackAudioParametersReader().ReadAudioParameters(audioTrackPath).IsSupported())
                {
                    throw new InvalidDataException(fileData.FileName);
                }

                // The name comes from the picked file, and the path is that of the copy, not of
                // the source.
                return new MetronomeModel
                {
                    Name = Path.GetFileNameWithoutExtension(fileData.FileName),
                    AudioTrackFullPath = audioTrackPath,
                    MetronomeSequences = new List<MetronomeSequenceModel>(),
                    MetronomeMarkers = new List<MetronomeMarkerModel>()
                };
            }
            catch (Exception)
            {
                await DialogHelpers.ShowSimpleMessageDialog(AppResources.Error, AppResources.ErrorOpeningFile);
                return null;
            }
        }

        private async void ImportMetronome(object obj)
        {
            try
            {
                // Read, decryption and deserialisation failures all land in the catch below and
                // show the import error.
                var fileData = await DependencyResolver.GetFilePicker().PickSingleFileAsync(FilePickerFilesType.CtpCtm);
                var loadedBytes = await DependencyResolver.GetPublicFileManager().ReadBinaryFileAsync(fileData);
                // The file is decrypted with the app's AES manager before it is read as an
                // ExportMetronomeModel.
                var exportedMetronome = StaticHelpers.DeserializeObject<ExportMetronomeModel>(DependencyResolver.LocalGetAesManager().Decrypt(loadedBytes));

                // The limit is checked only after the file has been read, so a bad file reports
                // the import error rather than the licence prompt.
                if (await CheckMetronomesCountLimit())
                {
                    AddMetronome(PlaylistsViewModel.CreateMetronomeModel(exportedMetronome));
                }
            }
            catch (Exception)
            {
                await DialogHelpers.ShowSimpleMessageDialog(AppResources.Error, AppResources.ErrorWhileImportingMetronome);
            }
        }

        /// <summary>
        /// Stores the metronome at the end of the playlist, storing a new playlist first.
        /// </summary>
        private void AddMetronome(MetronomeModel metronome)
        {
            // A new playlist gets a placeholder name before it is stored, and the change is
            // announced to the bound title.
            if (string.IsNullOrWhiteSpace(_playlist.Name))
            {
                _playlist.Name = AppResources.UnnamedPlaylist;
                OnPropertyChanged(nameof(PlaylistName));
                OnPropertyChanged(nameof(TitleCaption));
            }

            // Saving first gives a new playlist its stored row before the metronome is inserted
            // into it.
            SavePlaylist();

            // The new metronome goes after the last row's position: with rows at 0, 1 and 4 it
            // gets 5, not 3.
            metronome.PositionOnPlaylist = Metronomes.Count == 0 ? 0 : Metronomes.Last().MetronomeModel.PositionOnPlaylist + 1;
            StaticValues.Database.InsertMetronomeToPlaylist(metronome, _playlist);
            _playlist.Metronomes.Add(metronome);

            // TrackCount follows the model list and is stored again.
            _playlist.TrackCount = _playlist.Metronomes.Count;
            StaticValues.Database.UpdatePlaylist(_playlist);

            Metronomes.Add(new MetronomeHeaderViewModel(metronome));
            // Adding to the collection does not run the Metronomes setter, so the label is
            // announced here.
            OnPropertyChanged(nameof(IsFramedLabelVisible));
        }

        private void SavePlaylist()
        {
            // An Id above 0 means the playlist is stored; otherwise it is inserted with its
            // current metronome list and count.
            if (_playlist.Id > 0)
            {
                StaticValues.Database.UpdatePlaylist(_playlist);
            }
            else
            {
                _playlist.TrackCount = _playlist.Metronomes.Count;
                StaticValues.Database.InsertPlaylistWithMetronomes(_playlist);
            }
        }

        /// <summary>
        /// The licence caps the metronomes of all playlists together.
        /// </summary>
        private async Task<bool> CheckMetronomesCountLimit()
        {
            var limits = _licenseManager.GetCurrentLicenseLimits();
            // Counts the stored metronomes of every playlist, so when the cap is reached, adding
            // is refused in any playlist.
            if (StaticValues.Database.SelectAllMetronomes().Count >= limits.MaxTotalMetronomesCount)
            {
                await ShowMissingLicenseDialog(GetWelrazoPremiumPromptReason.PlaylistEditorExceededMaxMetronomesCount);
                return false;
            }

            return true;
        }

        private Task ShowMissingLicenseDialog(GetWelrazoPremiumPromptReason reason)
        {
            return DialogHelpers.ShowCustomActionDialog(AppResources.LicenseInfoDialogHeader, AppResources.LicenseInfoMissingFeature, AppResources.PagenameOfflineModeSettings,
                async () =>
                {
                    // The prompt's action opens the offline-mode settings page and logs which
                    // limit led to it.
                    await NavigationHelper.NavigateOnce(CurrentNavigation, new OfflineModeSettings());
                    _analyticsEventLogger.LogGetWelrazoPremiumDialogActionTapped(reason);
                });
        }

        #endregion

        #region Sequences and markers

        /// <summary>
        /// Opens the dialog on a new sequence that continues from the last one. Sequences on an
        /// audio track need the audio-track metronome feature.
        /// </summary>
        private async Task AddSequence(MetronomeHeaderViewModel metronome)
        {
            var limits = _licenseManager.GetCurrentLicenseLimits();
            // The cap is checked against the sequence rows of the expanded metronome.
            if (metronome.MetronomeSequenceDetails.Count >= limits.MaxSequencesCountInMetronome)
            {
                await ShowMissingLicenseDialog(GetWelrazoPremiumPromptReason.PlaylistEditorMetronomeSequencesFull);
                return;
            }

            if (metronome.MetronomeModel.HasAudioTrack() && !limits.HasFeature(ProductFeatures.AudioTrackMetronomeSupport))
            {
                await ShowMissingLicenseDialog(GetWelrazoPremiumPromptReason.PlaylistMissingAudioTrackMetronomeSupport);
                return;
            }

            // The new sequence copies the last one's tempo, meter and pattern and starts where it
            // ends: last at bar 5 with 3 loops starts it at 8. With none, it is 120 in 4/4 at bar
            // 1, with one loop.
            var last = metronome.MetronomeSequenceDetails.LastOrDefault();
            var sequence = new MetronomeSequenceModel
            {
                Tempo = last?.Tempo ?? NewSequenceTempo,
                MeterNumerator = last?.MeterNumerator ?? NewSequenceMeter,
                MeterDenominator = last?.MeterDenominator ?? NewSequenceMeter,
                BeatPattern = last?.BeatPattern ?? StaticHelpers.CreateStandardBeatPattern(NewSequenceMeter, NewSequenceMeter),
                LoopCount = 1
            };

            // A null original marks the dialog's row as new, so SaveSequence inserts it instead of
            // updating; nothing is stored until OK.
            _editedSequenceOriginal = null;
            OpenedMetronomeSequence = new MetronomeSequenceViewModel(sequence, metronome.MetronomeModel, last == null ? 1 : last.RepeatUntil);
        }

        private void AddMarker(MetronomeHeaderViewModel metronome)
        {
            // The new marker goes one past the highest existing one, or at 1.
            var marker = new MetronomeMarkerModel
            {
                BarNumber = (metronome.MetronomeMarkerDetails.Select(m => m.MarkerPosition).DefaultIfEmpty(0).Max()) + 1,
                Name = AppResources.UnnamedMarker
            };

            // The same new-row signal as for sequences, read by SaveMarker.
            _editedMarkerOriginal = null;
            OpenedMetronomeMarker = new MetronomeMarkerViewModel(marker, metronome.MetronomeModel);
        }

        private void OpenSequenceDialog(MetronomeSequenceViewModel sequence)
        {
            // A tap while any dialog is shown is ignored; the dialog edits a copy and the tapped
            // row is kept for saving.
            if (!IsAnyDialogOpened)
            {
                _editedSequenceOriginal = sequence;
                OpenedMetronomeSequence = sequence.CopyForEdit();
            }
        }

        private void OpenMarkerDialog(MetronomeMarkerViewModel marker)
        {
            if (!IsAnyDialogOpened)
            {
                _editedMarkerOriginal = marker;
                OpenedMetronomeMarker = marker.CopyForEdit();
            }
        }

        private void DeleteSequence(MetronomeSequenceViewModel sequence)
        {
            // The row is found by reference to the sequence's metronome model; if the row is gone,
            // nothing is deleted.
            var metronome = Metronomes.FirstOrDefault(m => m.MetronomeModel == sequence.SourceMetronome);
            if (metronome == null)
            {
                return;
            }

            // Removed from the database, the model list and the row's details, in that order.
            StaticValues.Database.DeleteMetronomeSequence(sequence.Sequence);
            metronome.MetronomeModel.MetronomeSequences.Remove(sequence.Sequence);
            metronome.RemoveSequence(sequence);

            // Positions stay zero-based and follow the list order.
            for (var i = 0; i < metronome.MetronomeModel.MetronomeSequences.Count; i++)
            {
                metronome.MetronomeModel.MetronomeSequences[i].SequencePosition = i;
                StaticValues.Database.UpdateMetronomeSequence(metronome.MetronomeModel.MetronomeSequences[i]);
            }

            // The metronome's stored sequence count follows the shortened list.
            metronome.MetronomeModel.SequenceCount = metronome.MetronomeModel.MetronomeSequences.Count;
            StaticValues.Database.UpdateMetronome(metronome.MetronomeModel);
            metronome.RefreshDetailsState();
        }

        private void DeleteMarker(MetronomeMarkerViewModel marker)
        {
            var metronome = Metronomes.FirstOrDefault(m => m.MetronomeModel == marker.SourceMetronome);
            if (metronome == null)
            {
                return;
            }

            // Markers hold their own bar positions, so the remaining ones are left as they are.
            StaticValues.Database.DeleteMetronomeMarker(marker.Marker);
            metronome.MetronomeModel.MetronomeMarkers.Remove(marker.Marker);
            metronome.RemoveMarker(marker);
        }

        #endregion

        #region Audio track settings

        private void OpenAudioTrackMetronomeSettingsDialog(MetronomeHeaderViewModel metronome)
        {
            if (IsAnyDialogOpened)
            {
                return;
            }

            // Settings are read from the database into the model before the dialog opens; when
            // none are stored, the dialog is built from the metronome alone.
            StaticValues.Database.SelectAudioTrackMetronomeSettings(metronome.MetronomeModel);
            var settings = metronome.MetronomeModel.AudioTrackMetronomeSettings;

            _editedAudioTrackMetronome = metronome;
            OpenedAudioTrackMetronomeSettings = settings == null
                ? new AudioTrackMetronomeSettingsViewModel(metronome.MetronomeModel)
                : new AudioTrackMetronomeSettingsViewModel(metronome.MetronomeModel, settings);
        }

        /// <summary>
        /// Opens the offset player with the settings as edited so far, not as stored.
        /// </summary>
        private void OpenFramesOffsetDialog(AudioTrackMetronomeSettingsViewModel settings)
        {
            var metronome = _editedAudioTrackMetronome?.MetronomeModel;
            // Ignored when no settings dialog has a metronome or an offset dialog is already open.
            if (metronome == null || OpenedAudioTrackMetronomeFramesOffsetSettings != null)
            {
                return;
            }

            // Sequences are read only when the model has none loaded (null); an empty list is kept
            // as it is.
            if (metronome.MetronomeSequences == null)
            {
                StaticValues.Database.SelectMetronomeSequences(metronome);
            }

            // Values come from the settings view model, so edits not yet saved are used; the
            // balance numbers are cast to the enum.
            OpenedAudioTrackMetronomeFramesOffsetSettings = new AudioTrackMetronomeFramesOffsetViewModel(metronome.MetronomeSequences,
                metronome.AudioTrackFullPath, settings.AudioTrackFramesOffset, settings.AudioTrackVolume, settings.MetronomeVolume,
                (MetronomeSoundBalance)settings.AudioTrackBalance, (MetronomeSoundBalance)settings.MetronomeSoundBalance, settings.IsLooped);
        }

        /// <summary>
        /// The audio file is gone, so the dialog closes and the row shows the new type.
        /// </summary>
        private void AudioTrackDetached(AudioTrackMetronomeSettingsViewModel settings)
        {
            var metronome = _editedAudioTrackMetronome;
            // The row is taken before CloseDialogs clears _editedAudioTrackMetronome.
            CloseDialogs();
            metronome?.RefreshDetailsState();
        }

        #endregion

        #region Dialogs

        /// <summary>
        /// Stores what the dialog edited; the parameter is the dialog's view model.
        /// </summary>
        private void DialogOkTapped(object parameter)
        {
            switch (parameter)
            {
                case MetronomeSequenceViewModel editedSequence:
                    SaveSequence(editedSequence);
                    break;
                case MetronomeMarkerViewModel editedMarker:
                    SaveMarker(editedMarker);
                    break;
                case AudioTrackMetronomeSettingsViewModel editedSettings:
                    SaveAudioTrackMetronomeSettings(editedSettings);
                    break;
                case AudioTrackMetronomeFramesOffsetViewModel framesOffset:
                    // The offset goes back into the settings dialog, which stays open; it is
                    // stored only when that dialog's OK runs.
                    OpenedAudioTrackMetronomeSettings.AudioTrackFramesOffset = framesOffset.AudioTrackFramesOffset;
                    // The player is released before the dialog is dropped.
                    framesOffset.DisposeAudioTrackMetronomePlayer();
                    OpenedAudioTrackMetronomeFramesOffsetSettings = null;
                    break;
            }
        }

        private void SaveSequence(MetronomeSequenceViewModel edited)
        {
            var metronome = Metronomes.FirstOrDefault(m => m.MetronomeModel == edited.SourceMetronome);
            if (metronome != null)
            {
                if (_editedSequenceOriginal == null)
                {
                    var model = metronome.MetronomeModel;
                    // A new row applies its own values to itself, so it gets the same pattern
                    // check, loop clamp and infinite code as an edit, and they are written to its
                    // model.
                    edited.ApplyEdit(edited);
                    // Appended at the end: with 3 sequences the new one gets position 3.
                    edited.Sequence.SequencePosition = model.MetronomeSequences.Count;
                    StaticValues.Database.InsertMetronomeSequenceToMetronome(edited.Sequence, model);
                    model.MetronomeSequences.Add(edited.Sequence);
                    model.SequenceCount = model.MetronomeSequences.Count;
                    StaticValues.Database.UpdateMetronome(model);
                    metronome.AddSequence(edited);
                }
                else
                {
                    // An existing row takes the copy's values; the copy goes away with the dialog.
                    _editedSequenceOriginal.ApplyEdit(edited);
                    StaticValues.Database.UpdateMetronomeSequence(_editedSequenceOriginal.Sequence);
                }

                // A changed loop count or a new sequence moves where the following sequences
                // start.
                metronome.RefreshSequenceBarNumbers();
            }

            // Cleared even when the metronome row is gone, so the dialog closes either way.
            _editedSequenceOriginal = null;
            OpenedMetronomeSequence = null;
        }

        private void SaveMarker(MetronomeMarkerViewModel edited)
        {
            var metronome = Metronomes.FirstOrDefault(m => m.MetronomeModel == edited.SourceMetronome);
            if (metronome != null)
            {
                if (_editedMarkerOriginal == null)
                {
                    // As for sequences, a new marker applies its own values so they reach its
                    // model before insertion.
                    edited.ApplyEdit(edited);
                    StaticValues.Database.InsertMetronomeMarkerToMetronome(edited.Marker, metronome.MetronomeModel);
                    metronome.MetronomeModel.MetronomeMarkers.Add(edited.Marker);
                    metronome.AddMarker(edited);
                }
                else
                {
                    _editedMarkerOriginal.ApplyEdit(edited);
                    StaticValues.Database.UpdateMetronomeMarker(_editedMarkerOriginal.Marker);
                }
            }

            _editedMarkerOriginal = null;
            OpenedMetronomeMarker = null;
        }

        private void SaveAudioTrackMetronomeSettings(AudioTrackMetronomeSettingsViewModel edited)
        {
            var metronome = _editedAudioTrackMetronome?.MetronomeModel;
            // A metronome without an audio track has no settings to store, so the dialog just
            // closes.
            if (metronome != null && metronome.HasAudioTrack())
            {
                StaticValues.Database.InsertOrUpdateAudioTrackMetronomeSettingsToMetronome(edited.CreateModel(), metronome);
                // Read back so the model holds the stored settings.
                StaticValues.Database.SelectAudioTrackMetronomeSettings(metronome);
            }

            _editedAudioTrackMetronome = null;
            OpenedAudioTrackMetronomeSettings = null;
        }

        /// <summary>
        /// Closes every dialog without storing; the offset player is released first.
        /// </summary>
        private void CloseDialogs()
        {
            // The player is disposed before its dialog is cleared, since it can no longer be
            // reached once the reference is gone.
            OpenedAudioTrackMetronomeFramesOffsetSettings?.DisposeAudioTrackMetronomePlayer();
            OpenedAudioTrackMetronomeFramesOffsetSettings = null;
            OpenedAudioTrackMetronomeSettings = null;
            OpenedMetronomeMarker = null;
            OpenedMetronomeSequence = null;

            // Clearing the rows too means a later OK cannot write to a row from a closed dialog.
            _editedSequenceOriginal = null;
            _editedMarkerOriginal = null;
            _editedAudioTrackMetronome = null;
        }

        #endregion
    }
}
