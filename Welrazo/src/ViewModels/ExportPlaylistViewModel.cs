/*
 * Lets the user pick metronomes from one playlist and write them out in one of three forms: one
 * encrypted file per metronome, one encrypted playlist file holding all picked metronomes, or a
 * pair of rendered WAV files per metronome. The mode given at construction decides where output
 * goes. Share mode writes into an internal temp folder named after the playlist and then hands the
 * file list to the platform share task. Export mode asks the user for a target directory and
 * writes there. Each export command checks the selection, then assigns a Task.Run job to a
 * non-cancelable progress dialog and awaits the dialog's ShowAsync. MetronomeTappedForExport
 * toggles the per-item selection flag that all three commands read.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Welrazo.Analytics.Engine;
using Welrazo.Cryptography;
using Welrazo.Enums;
using Welrazo.ExceptionsReporting;
using Welrazo.Helpers;
using Welrazo.Interfaces;
using Welrazo.Licensing;
using Welrazo.Licensing.Features;
using Welrazo.Strings;
using Welrazo.Models;
using Welrazo.Timing;
using FormsHelper.Mvvm;
using Shared.FilePicker.Interfaces;
using Shared.FilePicker.Models;
using Shared.NativeDialogs.Interfaces;
using Shared.PlatformComponents.GenericTasksLauncher.Interfaces;
using Xamarin.Forms;
using FormsHelper.Utils;
using Welrazo.FeatureAvailabilityCheckers;

namespace Welrazo.ViewModels
{
    public class ExportPlaylistViewModel : ViewModelBase
    {
        /// <summary>
        /// Used as both the playlist file's MIME type and the share type, matching the ".ctp"
        /// extension written in ExportAsSinglePlaylist.
        /// </summary>
        private const string PlaylistMimeType = "application/ctp";
        /// <summary>
        /// Paired with the ".ctm" extension used for single-metronome files in
        /// ExportAsMultipleMetronomes.
        /// </summary>
        private const string MetronomeMimeType = "application/ctm";
        private const string WavMimeType = "audio/wav";
        /// <summary>
        /// Passed as the second argument to every ReadSoundAssetAsync call, so all three sound
        /// assets are read with the same value.
        /// </summary>
        private const int WavMetadataLengthBytes = 44;

        /// <summary>
        /// Only ExportAsAudioTracks consults the license, to gate the audio export on the
        /// StudioExport feature.
        /// </summary>
        private readonly ILicenseManager _licenseManager;

        private PlaylistModel _playlistModel;
        private ExportPlaylistMode _mode;
        /// <summary>
        /// Holds one wrapper per playlist metronome. The export commands filter it by
        /// IsSelectedForExport, and HasRecords reads it directly.
        /// </summary>
        private ObservableCollection<ExportMetronomeViewModel> _metronomes;

        /// <summary>
        /// The services below are resolved from DependencyResolver in the constructor rather than
        /// passed in. Only the license manager is injected.
        /// </summary>
        private IPublicFileManager _publicFileManager;
        private ILocalFileManager _localFileManager;
        private IDirectoryPicker _directoryPicker;
        private IToastDisplayer _toastDisplayer;
        private IGenericTasksLauncher _genericTasksLauncher;
        private IAesManager _aesManager;
        private IAudioMetronomeGenerator _audioMetronomeGenerator;
        private ISoundAssetsProvider _soundAssetsProvider;
        private IAnalyticsEventLogger _analyticsEventLogger;

        public string PlaylistName => _playlistModel.Name;

        /// <summary>
        /// The setter swaps the backing field directly, so HasRecords and the export commands see
        /// whatever collection was assigned last.
        /// </summary>
        public ObservableCollection<ExportMetronomeViewModel> Metronomes
        {
            get => _metronomes;
            set => _metronomes = value;
        }

        /// <summary>
        /// Every mode other than Share falls through to the Export wording. The same two-way choice
        /// is used by the three properties below.
        /// </summary>
        public string BarActionText
        {
            get
            {
                return _mode == ExportPlaylistMode.Share ? AppResources.Share : AppResources.Export;
            }
        }

        public string PageTitle
        {
            get
            {
                return _mode == ExportPlaylistMode.Share ? AppResources.ShareMetronomes : AppResources.PagenameExportMetronomes;
            }
        }

        public string DialogTitle
        {
            get
            {
                return _mode == ExportPlaylistMode.Share ? AppResources.ShareAs : AppResources.ExportAs;
            }
        }

        public string DialogDesc
        {
            get
            {
                return _mode == ExportPlaylistMode.Share ? AppResources.ShareSingleOrMultipleFiles : AppResources.ExportSingleOrMultipleFiles;
            }
        }

        /// <summary>
        /// False both when the collection is null and when it is empty.
        /// </summary>
        public bool HasRecords => _metronomes != null && _metronomes.Any();
        public INavigation ParentNavigation { get; set; }
        public ICommand ExportAsMultipleMetronomesCommand { get; set; }
        public ICommand ExportAsSinglePlaylistCommand { get; set; }
        public ICommand ExportAsAudioTracksCommand { get; set; }
        public ICommand MetronomeTappedForExportCommand { get; set; }

        /// <summary>
        /// A null playlist is accepted; the metronome list then stays empty and no wrappers are
        /// built.
        /// </summary>
        public ExportPlaylistViewModel(ILicenseManager licenseManager, PlaylistModel playlist, ExportPlaylistMode mode)
        {
            _licenseManager = licenseManager;
            _playlistModel = playlist;
            _mode = mode;
            // Created before AssignPlaylistMetronomes runs, because that method adds through the
            // Metronomes property.
            _metronomes = new ObservableCollection<ExportMetronomeViewModel>();

            _publicFileManager = DependencyResolver.GetPublicFileManager();
            _localFileManager = DependencyResolver.GetLocalFileManager();
            _directoryPicker = DependencyResolver.GetDirectoryPicker();
            _toastDisplayer = DependencyResolver.GetToastDisplayer();
            _genericTasksLauncher = DependencyResolver.GetGenericTasksLauncher();
            // Both this resolver and the audio generator resolver use Local-prefixed getters,
            // unlike the other services.
            _aesManager = DependencyResolver.LocalGetAesManager();
            _audioMetronomeGenerator = DependencyResolver.LocalGetAudioMetronomeGenerator();
            _soundAssetsProvider = DependencyResolver.GetSoundAssetsProvider();
            _analyticsEventLogger = DependencyResolver.GetAnalyticsEventLogger();

            // Each command is bound to a private handler. The three export handlers are async
            // void, so their exceptions outside the inner try blocks are not observed by the
            // command.
            ExportAsMultipleMetronomesCommand = new DelegateCommand(ExportAsMultipleMetronomes);
            ExportAsSinglePlaylistCommand = new DelegateCommand(ExportAsSinglePlaylist);
            ExportAsAudioTracksCommand = new DelegateCommand(ExportAsAudioTracks);
            MetronomeTappedForExportCommand = new DelegateCommand(MetronomeTappedForExport);

            if (_playlistModel != null)
            {
                AssignPlaylistMetronomes();
            }
        }

        /// <summary>
        /// Wraps each playlist metronome, in order, and copies the view model's mode into each
        /// wrapper's ExportMode. A null or empty metronome list adds nothing.
        /// </summary>
        private void AssignPlaylistMetronomes()
        {
            if (_playlistModel.Metronomes != null && _playlistModel.Metronomes.Any())
            {
                foreach (var metronome in _playlistModel.Metronomes)
                {
                    Metronomes.Add(new ExportMetronomeViewModel(metronome) { ExportMode = _mode });
                }
            }
        }

        /// <summary>
        /// Toggles one item's selection, with a mode-dependent rule. In Export mode, an item that
        /// is not a practice loop always toggles. In every other case, the item toggles only when
        /// it has no audio track; otherwise a toast explains it cannot be shared. For example, in
        /// Export mode a practice loop with an audio track only shows the toast. In Share mode an
        /// item without an audio track toggles. A parameter that is not an ExportMetronomeViewModel
        /// is ignored.
        /// </summary>
        private void MetronomeTappedForExport(object parameter)
        {
            var selectedMetronome = parameter as ExportMetronomeViewModel;
            if (selectedMetronome is null)
            {
                return;
            }
            if (_mode == ExportPlaylistMode.Export && !selectedMetronome.IsPracticeLoop)
            {
                selectedMetronome.IsSelectedForExport = !selectedMetronome.IsSelectedForExport;
            }
            else if (!selectedMetronome.HasAudioTrack)
            {
                selectedMetronome.IsSelectedForExport = !selectedMetronome.IsSelectedForExport;
            }
            else
            {
                _toastDisplayer.ShowToast(AppResources.CannotShareAudioTrackMetronomes);
            }
        }

        private async void ExportAsMultipleMetronomes(object obj)
        {
            // A deferred LINQ query, so it is re-evaluated by Any, by the foreach and by Count.
            // Each of those reflects the selection flags at that moment.
            var selectedMetronomes = _metronomes.Where(m => m.IsSelectedForExport);
            if (!selectedMetronomes.Any())
            {
                await DialogHelpers.ShowSimpleMessageDialog(AppResources.Error, AppResources.NoMetronomesSelectedToExport);
                return;
            }

            // Task.Run starts the work as soon as it is assigned, so export begins before
            // ShowAsync displays the dialog. IsCancelable false keeps the user from dismissing it
            // while files are written.
            var progressDialog = DependencyResolver.GetProgressDialog();
            progressDialog.Title = _mode == ExportPlaylistMode.Share ? AppResources.PreparingToShare : AppResources.ExportingMetronomes;
            progressDialog.IsCancelable = false;
            progressDialog.TaskToPerform = Task.Run(async () =>
            {
                try
                {
                    DirectoryData targetDirectory = null;
                    // Share mode prepares the temp folder up front. Export mode shows a hint and
                    // waits for the directory picker. A null result ends the job with no message
                    // and no files written.
                    if (_mode == ExportPlaylistMode.Share)
                    {
                        await _localFileManager.CreateInternalTempDirectoryIfNotExistsAsync($"share_temp/{ReplacePathCharsFromName(_playlistModel.Name)}");
                    }
                    else
                    {
                        _toastDisplayer.ShowToast(AppResources.ExportMetronomesToFilePickerInfo);
                        targetDirectory = await _directoryPicker.PickDirectory();

                        if (targetDirectory == null)
                        {
                            return;
                        }
                    }

                    // filesToShare collects relative temp paths for the share task.
                    // usedMetronomeNames tracks names already written in this run so two
                    // metronomes never produce the same file name.
                    List<string> filesToShare = new List<string>();
                    List<string> usedMetronomeNames = new List<string>();

                    foreach (var m in selectedMetronomes)
                    {
                        var metronomeModel = m.MetronomeModel;
                        progressDialog.SetProgressMessage(metronomeModel.Name);

                        // Makes sure sequences and markers are present, because
                        // CreateExportMetronomeModel iterates both lists.
                        LoadSequencesAndMarkers(metronomeModel);

                        // A duplicate is renamed on the MetronomeModel itself, so the new name is
                        // also what gets serialized and used as the file name. For example, a
                        // second "Intro" becomes "Intro_(1)".
                        if (usedMetronomeNames.Contains(metronomeModel.Name))
                        {
                            metronomeModel.Name = CreateUniqueMetronomeName(metronomeModel.Name, usedMetronomeNames);
                        }

                        usedMetronomeNames.Add(metronomeModel.Name);

                        // Each metronome is serialized and encrypted on its own, giving one
                        // independent file per metronome.
                        var text = StaticHelpers.SerializeObject(CreateExportMetronomeModel(metronomeModel));
                        byte[] data = _aesManager.Encrypt(text);

                        if (_mode == ExportPlaylistMode.Share)
                        {
                            var tempDir = $"share_temp/{ReplacePathCharsFromName(_playlistModel.Name)}";
                            // Slashes in the name are replaced first, so the name adds no path
                            // segments under the temp folder.
                            var tempFileName = $"{ReplacePathCharsFromName(metronomeModel.Name)}.ctm";
                            await _localFileManager.WriteInternalTempBinaryFileAsync(tempDir, tempFileName, data);
                            filesToShare.Add(Path.Combine(tempDir, tempFileName));
                        }
                        else
                        {
                            // Export mode writes straight to the picked directory, passing the
                            // sanitized playlist name alongside the file name and MIME type.
                            await _publicFileManager.WriteBinaryFileAsync(targetDirectory, ReplacePathCharsFromName(_playlistModel.Name), $"{ReplacePathCharsFromName(metronomeModel.Name)}.ctm", MetronomeMimeType, data).ConfigureAwait(false);
                        }
                    }

                    // Sharing happens once, after every file exists, with all collected paths in
                    // one share request. An analytics event records the MIME type and the source
                    // command.
                    if (_mode == ExportPlaylistMode.Share)
                    {
                        _genericTasksLauncher.ShareTempFilesTask($"Welrazo - {AppResources.ShareMetronomes}", MetronomeMimeType, filesToShare);
                        _analyticsEventLogger.LogUserSharedContent(MetronomeMimeType, "ExportAsMultipleMetronomes");
                    }
                    else
                    {
                        // Count re-runs the selection query, so the reported number counts
                        // selected items, not files written.
                        await DialogHelpers.ShowSimpleMessageDialog(AppResources.Success, string.Format(AppResources.ExportedMetronomes, selectedMetronomes.Count(), ReplacePathCharsFromName(_playlistModel.Name) ?? ""));
                    }
                }
                catch (Exception ex)
                {
                    await ex.LogException("ExportingMetronomes").ConfigureAwait(false);
                    await DialogHelpers.ShowSimpleMessageDialog(AppResources.Error, AppResources.ErrorWhileExportingMetronomes);
                }
            });

            await progressDialog.ShowAsync();
        }

        /// <summary>
        /// Builds a single playlist file: the playlist is flat-mapped to an export model, and each
        /// selected metronome is appended to it. The whole object is serialized and encrypted once.
        /// No name deduplication is done here, since all metronomes share one file.
        /// </summary>
        private async void ExportAsSinglePlaylist(object obj)
        {
            var selectedMetronomes = _metronomes.Where(m => m.IsSelectedForExport);
            if (!selectedMetronomes.Any())
            {
                await DialogHelpers.ShowSimpleMessageDialog(AppResources.Error, AppResources.NoMetronomesSelectedToExport);
                return;
            }

            var progressDialog = DependencyResolver.GetProgressDialog();
            progressDialog.Title = _mode == ExportPlaylistMode.Share ? AppResources.PreparingToShare : AppResources.ExportingMetronomes;
            progressDialog.IsCancelable = false;
            progressDialog.TaskToPerform = Task.Run(async () =>
            {
                try
                {
                    DirectoryData targetDirectory = null;
                    if (_mode == ExportPlaylistMode.Share)
                    {
                        await _localFileManager.CreateInternalTempDirectoryIfNotExistsAsync($"share_temp/{ReplacePathCharsFromName(_playlistModel.Name)}");
                    }
                    else
                    {
                        _toastDisplayer.ShowToast(AppResources.ExportMetronomesToFilePickerInfo);
                        targetDirectory = await _directoryPicker.PickDirectory();

                        if (targetDirectory == null)
                        {
                            return;
                        }
                    }

                    var exportMetronomeObj = Mapper.FlatMap<PlaylistModel, ExportPlaylistModel>(_playlistModel);
                    // TrackCount is the number of selected metronomes, not the playlist's full
                    // metronome count. It matches the number added in the loop below.
                    exportMetronomeObj.TrackCount = selectedMetronomes.Count();

                    foreach (var m in selectedMetronomes)
                    {
                        var metronomeModel = m.MetronomeModel;
                        progressDialog.SetProgressMessage(metronomeModel.Name);

                        LoadSequencesAndMarkers(metronomeModel);

                        // Each metronome is converted with the same helper used for individual
                        // files, so both formats carry identical metronome data.
                        var exportedMetronome = CreateExportMetronomeModel(metronomeModel);
                        exportMetronomeObj.Metronomes.Add(exportedMetronome);
                    }

                    var text = StaticHelpers.SerializeObject(exportMetronomeObj);
                    byte[] data = _aesManager.Encrypt(text);

                    if (_mode == ExportPlaylistMode.Share)
                    {
                        var tempDir = $"share_temp/{ReplacePathCharsFromName(_playlistModel.Name)}";
                        // The file name comes from the mapped export object's Name. The folder
                        // name and the success message use the playlist model's name.
                        var tempFileName = $"{ReplacePathCharsFromName(exportMetronomeObj.Name)}.ctp";
                        await _localFileManager.WriteInternalTempBinaryFileAsync(tempDir, tempFileName, data);
                        // The share request is sent right after the single temp file is written,
                        // with just that one path.
                        _genericTasksLauncher.ShareTempFilesTask($"Welrazo - {AppResources.ShareMetronomes}", PlaylistMimeType, new List<string> { Path.Combine(tempDir, tempFileName) });
                        _analyticsEventLogger.LogUserSharedContent(PlaylistMimeType, "ExportAsSinglePlaylist");
                    }
                    else
                    {
                        await _publicFileManager.WriteBinaryFileAsync(targetDirectory, ReplacePathCharsFromName(_playlistModel.Name), $"{ReplacePathCharsFromName(exportMetronomeObj.Name)}.ctp", PlaylistMimeType, data).ConfigureAwait(false);
                        // The success message shows the sanitized playlist name plus ".ctp", while
                        // the file itself was named from exportMetronomeObj.Name.
                        await DialogHelpers.ShowSimpleMessageDialog(AppResources.Success, string.Format(AppResources.ExportedMetronomesAsPlaylist, selectedMetronomes.Count(), ReplacePathCharsFromName(_playlistModel.Name) + ".ctp"));
                    }
                }
                catch (Exception ex)
                {
                    await ex.LogException("ExportingMetronomes").ConfigureAwait(false);
                    await DialogHelpers.ShowSimpleMessageDialog(AppResources.Error, AppResources.ErrorWhileExportingMetronomes);
                }
            });

            await progressDialog.ShowAsync();
        }

        /// <summary>
        /// Renders selected metronomes to audio, two WAV files each, after three gates in this
        /// order: license feature, platform feature availability, and a non-empty selection.
        /// Per-metronome skips and rendering outcomes are gathered into one closing dialog.
        /// </summary>
        private async void ExportAsAudioTracks(object obj)
        {
            // Without the StudioExport feature, a dialog offers navigation to the offline mode
            // settings page. The analytics event is logged only when ParentNavigation is set and
            // navigation happened.
            if (!_licenseManager.GetCurrentLicenseLimits().HasFeature(ProductFeatures.StudioExport))
            {
                await DialogHelpers.ShowCustomActionDialog(AppResources.LicenseInfoDialogHeader, AppResources.LicenseInfoMissingFeature, AppResources.PagenameOfflineModeSettings,
                    async () =>
                    {
                        if (ParentNavigation != null)
                        {
                            await NavigationHelper.NavigateOnce(ParentNavigation, new Welrazo.ApplicationPages.Settings.OfflineModeSettings());
                            _analyticsEventLogger.LogGetWelrazoPremiumDialogActionTapped(Analytics.GetWelrazoPremiumPromptReason.MissingStudioExport);
                        }
                    });
                return;
            }

            // Rendering depends on the speech-to-file checker passing. If it fails, a toast is
            // shown and nothing else runs.
            if (!FeatureAvailabilityCheckerExecutor.CheckFeatureAvailability<SpeechSynthesisToFileRenderingAvailabilityChecker>())
            {
                _toastDisplayer.ShowToast(AppResources.FeatureNotAvailableOnYourOperatingSystemVersion);
                return;
            }

            var selectedMetronomes = _metronomes.Where(m => m.IsSelectedForExport);
            if (!selectedMetronomes.Any())
            {
                await DialogHelpers.ShowSimpleMessageDialog(AppResources.Error, AppResources.NoMetronomesSelectedToExport);
                return;
            }

            var progressDialog = DependencyResolver.GetProgressDialog();
            progressDialog.Title = _mode == ExportPlaylistMode.Share ? AppResources.PreparingToShare : AppResources.ExportingMetronomes;
            progressDialog.IsCancelable = false;
            progressDialog.TaskToPerform = Task.Run(async () =>
            {
                try
                {
                    DirectoryData targetDirectory = null;
                    if (_mode == ExportPlaylistMode.Share)
                    {
                        await _localFileManager.CreateInternalTempDirectoryIfNotExistsAsync($"share_temp/{ReplacePathCharsFromName(_playlistModel.Name)}");
                    }
                    else
                    {
                        _toastDisplayer.ShowToast(AppResources.ExportMetronomesToFilePickerInfo);
                        targetDirectory = await _directoryPicker.PickDirectory();

                        if (targetDirectory == null)
                        {
                            return;
                        }
                    }

                    List<string> filesToShare = new List<string>();
                    List<string> usedMetronomeNames = new List<string>();
                    // renderingResults receives one entry per metronome that reaches rendering.
                    // Skipped items add nothing, so an all-skipped run ends with an empty list.
                    List<AudioMetronomeGeneratorOutputResult> renderingResults = new List<AudioMetronomeGeneratorOutputResult>();

                    foreach (var m in selectedMetronomes)
                    {
                        // Audio-track items are skipped with a toast naming the metronome and
                        // export continues with the rest.
                        if (m.IsAudioTrack)
                        {
                            _toastDisplayer.ShowToast($"{m.MetronomeName} - {AppResources.ErrorOpeningFile}");
                            continue;
                        }

                        var metronomeModel = m.MetronomeModel;
                        progressDialog.SetProgressMessage(metronomeModel.Name);

                        LoadSequencesAndMarkers(metronomeModel);

                        // Runs after LoadSequencesAndMarkers so the sequence list is populated.
                        // Any sequence with LoopCount of 99999 or more skips the whole metronome.
                        if (metronomeModel.MetronomeSequences.Any(s => s.LoopCount >= 99999))
                        {
                            _toastDisplayer.ShowToast(AppResources.ExportMetronomesToFileInfiniteSkipped);
                            continue;
                        }

                        // Deduplication happens only after both skip checks, so skipped metronomes
                        // do not reserve names.
                        if (usedMetronomeNames.Contains(metronomeModel.Name))
                        {
                            metronomeModel.Name = CreateUniqueMetronomeName(metronomeModel.Name, usedMetronomeNames);
                        }

                        usedMetronomeNames.Add(metronomeModel.Name);

                        // The three sound assets are re-read for every metronome that reaches this
                        // point, not once per run.
                        var cowbellSoundSamples = await _soundAssetsProvider.ReadSoundAssetAsync(StaticValues.Settings.MetronomeSoundKeyForCowbell, WavMetadataLengthBytes).ConfigureAwait(false);
                        var accentSoundSamples = await _soundAssetsProvider.ReadSoundAssetAsync(StaticValues.Settings.MetronomeSoundKeyForAccent, WavMetadataLengthBytes).ConfigureAwait(false);
                        var helperSoundSamples = await _soundAssetsProvider.ReadSoundAssetAsync(StaticValues.Settings.MetronomeSoundKeyForHelper, WavMetadataLengthBytes).ConfigureAwait(false);

                        // Each metronome yields a pair of files that share the sanitized name, one
                        // with a "_metronome" suffix and one with "_speech".
                        var metronomeFileName = $"{ReplacePathCharsFromName(metronomeModel.Name)}_metronome.wav";
                        var speechFileName = $"{ReplacePathCharsFromName(metronomeModel.Name)}_speech.wav";

                        if (_mode == ExportPlaylistMode.Share)
                        {                            
                            var tempDir = $"share_temp/{ReplacePathCharsFromName(_playlistModel.Name)}";
                            // The writes are nested. Writing the metronome file invokes
                            // metronomeAction with its stream, and that action writes the speech
                            // file, invoking speechAction with the second stream. Both streams are
                            // therefore available together when RenderMetronome writes into them.
                            Func<Stream, Task> metronomeAction = async (metronomeStream) =>
                            {
                                Func<Stream, Task> speechAction = async (speechStream) =>
                                {
                                    var renderingResult = await _audioMetronomeGenerator.RenderMetronome(metronomeStream, speechStream, metronomeModel, StaticValues.Settings.MetronomeMarkerReadingOffset, cowbellSoundSamples, accentSoundSamples, helperSoundSamples).ConfigureAwait(false);
                                    // Each call adds one outcome to the shared results list read
                                    // after the loop.
                                    renderingResults.Add(renderingResult);
                                };
                                await _localFileManager.WriteInternalTempBinaryFileAsync(tempDir, speechFileName, speechAction).ConfigureAwait(false);
                            };
                            await _localFileManager.WriteInternalTempBinaryFileAsync(tempDir, metronomeFileName, metronomeAction).ConfigureAwait(false);

                            // Both paths are added once the nested writes complete, whatever
                            // rendering outcome was recorded.
                            filesToShare.Add(Path.Combine(tempDir, metronomeFileName));
                            filesToShare.Add(Path.Combine(tempDir, speechFileName));
                        }
                        else
                        {
                            // Export mode uses the same nested-callback pattern, but writes
                            // through the public file manager into the picked directory with the
                            // WAV MIME type.
                            Func<Stream, Task> metronomeAction = async (metronomeStream) =>
                            {
                                Func<Stream, Task> speechAction = async (speechStream) =>
                                {
                                    var renderingResult = await _audioMetronomeGenerator.RenderMetronome(metronomeStream, speechStream, metronomeModel, StaticValues.Settings.MetronomeMarkerReadingOffset, cowbellSoundSamples, accentSoundSamples, helperSoundSamples).ConfigureAwait(false);
                                    renderingResults.Add(renderingResult);
                                };
                                await _publicFileManager.WriteBinaryFileAsync(targetDirectory, ReplacePathCharsFromName(_playlistModel.Name), speechFileName, WavMimeType, speechAction).ConfigureAwait(false);
                            };
                            await _publicFileManager.WriteBinaryFileAsync(targetDirectory, ReplacePathCharsFromName(_playlistModel.Name), metronomeFileName, WavMimeType, metronomeAction).ConfigureAwait(false);
                        }
                    }

                    // The count covers both successful outcomes. Any RenderedMetronomeOnly result
                    // takes priority and gives a warning, even if InvalidInput is also present.
                    // Otherwise any InvalidInput gives an error, and everything else a success
                    // message. For example, results WithUtterance, MetronomeOnly and InvalidInput
                    // give count 2 and the warning. An empty list gives success with count 0.
                    var renderedResultsCount = renderingResults.Count(rr => rr == AudioMetronomeGeneratorOutputResult.RenderedMetronomeOnly || rr == AudioMetronomeGeneratorOutputResult.RenderedMetronomeWithUtterance);
                    if (renderingResults.Any(rr => rr == AudioMetronomeGeneratorOutputResult.RenderedMetronomeOnly))
                    {
                        if (_mode == ExportPlaylistMode.Share)
                        {
                            await DialogHelpers.ShowSimpleMessageDialog(AppResources.Warning, string.Format(AppResources.ExportedMetronomesAsAudioNoUtteranceToShare, renderedResultsCount));                            
                        }
                        else
                        {
                            await DialogHelpers.ShowSimpleMessageDialog(AppResources.Warning, string.Format(AppResources.ExportedMetronomesAsAudioNoUtterance, renderedResultsCount, ReplacePathCharsFromName(_playlistModel.Name) ?? ""));
                        }
                    }
                    else if (renderingResults.Any(rr => rr == AudioMetronomeGeneratorOutputResult.InvalidInput))
                    {
                        await DialogHelpers.ShowSimpleMessageDialog(AppResources.Error, AppResources.ErrorWhileExportingMetronomes);
                    }
                    else
                    {
                        if (_mode == ExportPlaylistMode.Share)
                        {
                            await DialogHelpers.ShowSimpleMessageDialog(AppResources.Success, string.Format(AppResources.ExportedMetronomesAsAudioToShare, renderedResultsCount));
                        }
                        else
                        {
                            await DialogHelpers.ShowSimpleMessageDialog(AppResources.Success, string.Format(AppResources.ExportedMetronomesAsAudio, renderedResultsCount, ReplacePathCharsFromName(_playlistModel.Name) ?? ""));
                        }
                    }

                    // Sharing follows the awaited dialog and runs whether the dialog was a
                    // success, a warning or an error.
                    if (_mode == ExportPlaylistMode.Share)
                    {
                        _genericTasksLauncher.ShareTempFilesTask($"Welrazo - {AppResources.ShareMetronomes}", WavMimeType, filesToShare);
                        _analyticsEventLogger.LogUserSharedContent(WavMimeType, "ExportAsAudioTracks");
                    }
                }
                catch (Exception ex)
                {
                    await ex.LogException("ExportingMetronomes").ConfigureAwait(false);
                    await DialogHelpers.ShowSimpleMessageDialog(AppResources.Error, AppResources.ErrorWhileExportingMetronomes);
                }
            });

            await progressDialog.ShowAsync();
        }

        /// <summary>
        /// Only null lists are loaded. The model is passed to the database select methods, and
        /// lists that are already set, even empty ones, are kept as they are.
        /// </summary>
        private static void LoadSequencesAndMarkers(MetronomeModel metronomeModel)
        {
            if (metronomeModel.MetronomeSequences == null)
            {
                StaticValues.Database.SelectMetronomeSequences(metronomeModel);
            }
            if (metronomeModel.MetronomeMarkers == null)
            {
                StaticValues.Database.SelectMetronomeMarkers(metronomeModel);
            }
        }

        /// <summary>
        /// Counts used names that start with the given name, ignoring case through ToUpper, and
        /// appends that count. With used names "Intro" and "Intro_(1)", a third "Intro" gets count
        /// 2 and becomes "Intro_(2)". Any other name with that prefix, such as "Intro2", also
        /// raises the count.
        /// </summary>
        private string CreateUniqueMetronomeName(string name, List<string> usedMetronomeNames)
        {
            var cnt = usedMetronomeNames.Count(mn => mn.ToUpper().StartsWith(name.ToUpper()));
            return $"{name}_({cnt})";
        }

        /// <summary>
        /// Replaces forward and back slashes with hyphens, so "A/B\C" becomes "A-B-C". Every other
        /// character is left unchanged.
        /// </summary>
        private string ReplacePathCharsFromName(string name)
        {
            return name.Replace('/', '-').Replace('\\', '-');
        }

        /// <summary>
        /// Flat-maps the metronome, then replaces its sequence and marker lists with flat-mapped
        /// copies, one per source item in the same order. Both source lists must be non-null, which
        /// LoadSequencesAndMarkers arranges before each call.
        /// </summary>
        private ExportMetronomeModel CreateExportMetronomeModel(MetronomeModel metronomeModel)
        {
            var exportMetronomeModel = Mapper.FlatMap<MetronomeModel, ExportMetronomeModel>(metronomeModel);

            var exportSequences = new List<ExportMetronomeSequenceModel>();
            var exportMarkers = new List<ExportMetronomeMarkerModel>();

            foreach (var sequence in metronomeModel.MetronomeSequences)
            {
                var expSeq = Mapper.FlatMap<MetronomeSequenceModel, ExportMetronomeSequenceModel>(sequence);
                exportSequences.Add(expSeq);
            }

            foreach (var marker in metronomeModel.MetronomeMarkers)
            {
                var expMrk = Mapper.FlatMap<MetronomeMarkerModel, ExportMetronomeMarkerModel>(marker);
                exportMarkers.Add(expMrk);
            }

            // Assigned after both loops, so the export model gets complete lists built only from
            // the source model's current sequences and markers.
            exportMetronomeModel.MetronomeMarkers = exportMarkers;
            exportMetronomeModel.MetronomeSequences = exportSequences;

            return exportMetronomeModel;
        }
    }
}
