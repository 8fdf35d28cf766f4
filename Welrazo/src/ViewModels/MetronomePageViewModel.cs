/*
 * Coordinates the engines behind the metronome pages: a bar-based metronome engine, an audio track
 * metronome player and a plain audio player, one of which StartPlayback starts according to the
 * current metronome's type. For the simple and practice mode metronome, tempo, meter and beat
 * pattern come from stored settings; for a playlist metronome they come from its sequences, which
 * the engine's bar events step through by counting loops, handing the next sequence to the engine
 * before the page catches up on the main thread. Every start and stop ends in
 * OnPlaybackStateChanged, which keeps the foreground service, the ad-free countdown and the play
 * button in step. Licence limits are cached and checked again before playing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Welrazo.Analytics;
using Welrazo.Analytics.Engine;
using Welrazo.ApplicationPages;
using Welrazo.ApplicationPages.Settings;
using Welrazo.Enums;
using Welrazo.ExceptionsReporting;
using Welrazo.Helpers;
using Welrazo.Interfaces;
using Welrazo.Licensing;
using Welrazo.Licensing.Features;
using Welrazo.Licensing.Models;
using Welrazo.MetronomeAudioTrack.Engine;
using Welrazo.Models;
using Welrazo.MultilayerAudio.Models;
using Welrazo.OfflineMode;
using Welrazo.PracticeCharts.Engine;
using Welrazo.Strings;
using Welrazo.Timing;
using FormsHelper.Controls;
using FormsHelper.Mvvm;
using Shared.PlatformComponents.GenericTasksLauncher.Interfaces;
using Shared.PlatformComponents.ScreenSleepManager.Interfaces;
using Shared.PlatformComponents.TextToSpeech.Interfaces;
using Xamarin.Forms;

namespace Welrazo.ViewModels
{
    /// <summary>
    /// The one view model of the simple metronome, practice mode and playlist (complex) metronome
    /// pages. It owns the metronome engines, plays a playlist metronome sequence by sequence, and
    /// keeps the licence checks, the ad-free time countdown, speech prompts and recording of those
    /// pages. A null SelectedPlaylist means the simple or practice mode metronome is shown.
    /// </summary>
    public class MetronomePageViewModel : ViewModelBase
    {
        #region Constants

        /// <summary>
        /// The neutral multiplier: sequence tempos and audio speed are used unchanged.
        /// </summary>
        public const double DefaultTempoMultiplierValue = 1.0;

        /// <summary>
        /// A pause longer than this between two taps starts a new tap tempo measurement.
        /// </summary>
        private const int TapTempoResetMilliseconds = 2000;

        #endregion

        #region Fields

        /// <summary>
        /// Gives access to the shown page, for navigation to the premium page and for the ad
        /// banner.
        /// </summary>
        private readonly IDetailsPartNavigator _parent;
        private readonly ILicenseManager _licenseManager;
        private readonly IOfflineModeTimeManager _offlineModeTimeManager;
        private readonly IScreenSleepManager _screenSleepManager;
        private readonly IPracticeTimeTracker _practiceTimeTracker;
        private readonly IForegroundMetronomeService _foregroundMetronomeService;
        /// <summary>
        /// Both are resolved only on first use, with thread-safe initialisation.
        /// </summary>
        private readonly Lazy<IAnalyticsEventLogger> _analyticsEventLogger;
        private readonly Lazy<IToastDisplayer> _toastDisplayer;
        /// <summary>
        /// Returned by AudioTrackMetronomeSettings while no player exists, so bindings never get
        /// null.
        /// </summary>
        private readonly AudioTrackMetronomeSettings _defaultAudioTrackMetronomeSettings;
        /// <summary>
        /// Times of recent taps, oldest first; TapTempo trims it to the last TapTempoTapsRequired
        /// taps and clears it after a long pause.
        /// </summary>
        private readonly List<DateTime> _tapTimes;

        /// <summary>
        /// Created lazily by InitializeMetronomeEngine and dropped in DisposeMetronomeEngine; null
        /// before the first start.
        /// </summary>
        private IMetronome _metronome;
        private IAudioTrackMetronomePlayer _audioTrackMetronomePlayer;
        private IAudioPlayer _audioPlayer;
        private ISpeechEngine _speechEngine;
        /// <summary>
        /// The button whose icon shows play or stop; it stays null until the page or a
        /// StartStopMetronome parameter supplies it.
        /// </summary>
        private QuickButton _playStopButton;
        /// <summary>
        /// Cache for GetLicenseLimits; null forces the next call to load the limits again.
        /// </summary>
        private LicenseLimits _licenseLimits;

        /// <summary>
        /// True between EnableLicenseChecking and DisableLicenseChecking, while the shown page
        /// counts ad-free time.
        /// </summary>
        private bool _isLicenseCheckingEnabled;
        /// <summary>
        /// The ads state seen last, so OfflineModeTimeManager_OnOfflineTimeElapsed touches the
        /// banner only on a change.
        /// </summary>
        private bool _hadAdsTurnedOff;
        /// <summary>
        /// Mirrors the foreground service, which is driven by a single start-stop call.
        /// </summary>
        private bool _isForegroundServiceRunning;

        /// <summary>
        /// Fields behind the page's tempo and meter; several methods write them directly to skip
        /// the side effects of the setters.
        /// </summary>
        private int _tempo;
        private int _meterNumerator;
        private int _meterDenominator;
        private string _beatPattern;
        private double _tempoMultiplier;
        private bool _isMetronomeMeterParametersBindingSupressed;

        private PlaylistModel _selectedPlaylist;
        private MetronomeModel _currentMetronome;
        private PracticeModeBeatModifierViewModel _practiceModeBeatModifier;
        /// <summary>
        /// Playlist playback state: the index of the sequence being played and how many of its
        /// loops have already completed.
        /// </summary>
        private int _currentSequenceIndex;
        private int _currentSequenceElapsedLoops;
        private int _currentPosition;
        private int _metronomeLength;
        private int _loops;
        private int _countInLoops;

        #endregion

        #region Properties

        private IAnalyticsEventLogger AnalyticsEventLogger => _analyticsEventLogger.Value;

        public CameraCurrentPropertiesViewModel CameraPropertiesViewModel { get; }

        public bool IsRecordingEnabled => StaticValues.Settings.IsRecordingEnabled;

        /// <summary>
        /// True while any engine plays: the metronome, the audio track metronome or the audio
        /// track player.
        /// </summary>
        public bool IsPlaying => (_metronome?.IsWorking ?? false)
            || (_audioTrackMetronomePlayer?.IsPlaying ?? false)
            || _audioPlayer?.PlayerState == MediaPlayerState.Playing;

        public int Tempo
        {
            get => _tempo;
            set
            {
                var tempo = value;
                // Clamped into the allowed range before it is stored or reaches the engine, so a
                // typed or tapped tempo outside it is pulled in.
                StaticHelpers.CorrectMaximumMinimumTempoValues(ref tempo);
                _tempo = tempo;
                if (_metronome != null)
                {
                    _metronome.Tempo = tempo;
                }
                // The practice tracker hears only changes made while playing;
                // StartTrackingMetronome picks up the tempo on the next start.
                if (IsPlaying)
                {
                    _practiceTimeTracker.NotifyTempoChange(tempo);
                }
                OnPropertyChanged();
            }
        }

        public int MeterNumerator
        {
            get => _meterNumerator;
            set
            {
                // Writes coming from a time signature dialog that is only being attached to the
                // page are ignored, so they cannot overwrite the loaded meter.
                if (_isMetronomeMeterParametersBindingSupressed)
                {
                    return;
                }

                var meterNumerator = value;
                StaticHelpers.CorrectMaximumMinimumMeterNumeratorValues(ref meterNumerator);
                // An unchanged value returns early, so writing the current meter again keeps a
                // custom beat pattern.
                if (meterNumerator == _meterNumerator)
                {
                    return;
                }
                _meterNumerator = meterNumerator;
                SetMeterOnEngine();
                OnPropertyChanged();
                OnPropertyChanged(nameof(TimeSignatureString));
                // A real meter change replaces the beat pattern with the standard one for the new
                // meter, after the engine has received that meter.
                BeatPattern = StaticHelpers.CreateStandardBeatPattern(_meterNumerator, _meterDenominator);
            }
        }

        public int MeterDenominator
        {
            get => _meterDenominator;
            set
            {
                if (_isMetronomeMeterParametersBindingSupressed)
                {
                    return;
                }

                var meterDenominator = value;
                StaticHelpers.CorrectMeterDenominatorValues(ref meterDenominator);
                if (meterDenominator == _meterDenominator)
                {
                    return;
                }
                // Same order as MeterNumerator: suppression check, clamp, early return on an
                // unchanged value, engine, then a standard beat pattern.
                _meterDenominator = meterDenominator;
                SetMeterOnEngine();
                OnPropertyChanged();
                OnPropertyChanged(nameof(TimeSignatureString));
                BeatPattern = StaticHelpers.CreateStandardBeatPattern(_meterNumerator, _meterDenominator);
            }
        }

        public string BeatPattern
        {
            get => _beatPattern;
            set
            {
                _beatPattern = value;
                if (_metronome != null)
                {
                    // Pushed to the engine when one exists; otherwise InitializeMetronomeEngine
                    // copies it later.
                    _metronome.BeatPattern = value;
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// A 7/8 meter reads "7 / 8".
        /// </summary>
        public string TimeSignatureString => $"{MeterNumerator} / {MeterDenominator}";

        public bool IsMetronomeMeterParametersBindingSupressed
        {
            get => _isMetronomeMeterParametersBindingSupressed;
            // Only the flag changes; nothing is re-raised when it is cleared.
            set => _isMetronomeMeterParametersBindingSupressed = value;
        }

        public double TempoMultiplier
        {
            get => _tempoMultiplier;
            set
            {
                // Clamped to the multiplier range. The audio players take it as playback speed,
                // and a playlist sequence's tempo is scaled by it: a 100 BPM sequence at x1.25
                // plays at 125. The simple metronome's Tempo is left as it is.
                _tempoMultiplier = Math.Max(CrossPlatformConstants.MinimumTempoMultiplierValue, Math.Min(CrossPlatformConstants.MaximumTempoMultiplierValue, value));
                if (_audioTrackMetronomePlayer != null)
                {
                    _audioTrackMetronomePlayer.PlaybackSpeed = _tempoMultiplier;
                }
                if (_audioPlayer != null)
                {
                    _audioPlayer.PlaybackSpeed = _tempoMultiplier;
                }
                ApplyCurrentSequenceTempo();
                OnPropertyChanged();
                OnPropertyChanged(nameof(TempoMultiplierString));
            }
        }

        /// <summary>
        /// Two decimals, so 0.75 shows as "x0.75".
        /// </summary>
        public string TempoMultiplierString => $"x{TempoMultiplier:0.00}";

        /// <summary>
        /// Set by the practice mode page; null on every other tab. While it is set, bars are
        /// passed through its modifier and the stored settings are the practice mode ones.
        /// </summary>
        public PracticeModeBeatModifierViewModel PracticeModeBeatModifier
        {
            get => _practiceModeBeatModifier;
            set
            {
                // The old modifier is unsubscribed and deactivated before it is replaced, so it
                // stops changing bars.
                if (_practiceModeBeatModifier != null)
                {
                    _practiceModeBeatModifier.OnBeatModifierDisabled -= PracticeModeBeatModifier_OnBeatModifierDisabled;
                    _practiceModeBeatModifier.Deactivate();
                }
                _practiceModeBeatModifier = value;
                if (_practiceModeBeatModifier != null)
                {
                    _practiceModeBeatModifier.OnBeatModifierDisabled += PracticeModeBeatModifier_OnBeatModifierDisabled;
                    // Uses the cached limits; EnableLicenseChecking sets this flag again from
                    // freshly loaded ones.
                    _practiceModeBeatModifier.HasFullPracticeModeLicense = GetLicenseLimits().HasFeature(ProductFeatures.FullPracticeMode);
                }
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Setting null returns to the simple or practice mode metronome and loads its stored
        /// tempo and meter.
        /// </summary>
        public PlaylistModel SelectedPlaylist
        {
            get => _selectedPlaylist;
            set
            {
                _selectedPlaylist = value;
                // A non-null playlist is only stored; PreLoadPlaylistData loads its metronomes and
                // picks the current one.
                if (value == null)
                {
                    SetCurrentMetronomeModel(null);
                    // LoadStoredMetronomeSettings picks the practice values only when
                    // PracticeModeBeatModifier is set at this point, the simple metronome values
                    // otherwise.
                    LoadStoredMetronomeSettings();
                }
                OnPropertyChanged();
                OnPropertyChanged(nameof(ApplicationToolbarTitle));
            }
        }

        public MetronomeModel CurrentMetronome => _currentMetronome;

        /// <summary>
        /// Falls back from the metronome name to the playlist name to the application title.
        /// </summary>
        public string ApplicationToolbarTitle => _currentMetronome?.Name ?? _selectedPlaylist?.Name ?? AppResources.ApplicationTitle;

        /// <summary>
        /// A plain audio track, shown by time instead of bars.
        /// </summary>
        public bool IsAudioTrack => _currentMetronome?.MetronomeType == MetronomeType.AudioTrack;

        /// <summary>
        /// An audio track played together with metronome sequences, whose two volumes can be set.
        /// </summary>
        public bool IsAudioTrackMetronome => _currentMetronome?.MetronomeType == MetronomeType.AudioTrackMetronome
            || _currentMetronome?.MetronomeType == MetronomeType.PracticeLoop;

        /// <summary>
        /// AudioTrackMetronomeSettings is never null, so only the type needs checking.
        /// </summary>
        public bool IsLoopedAudioTrackMetronome => IsAudioTrackMetronome && AudioTrackMetronomeSettings.IsLooped;

        /// <summary>
        /// The live settings of the audio track metronome player, so volume changes are heard at
        /// once. Without a player, a default set is returned.
        /// </summary>
        public AudioTrackMetronomeSettings AudioTrackMetronomeSettings =>
            _audioTrackMetronomePlayer?.AudioTrackMetronomeSettings ?? _defaultAudioTrackMetronomeSettings;

        /// <summary>
        /// Bar number (or second, for an audio track) within the current metronome, 1-based.
        /// </summary>
        public int CurrentPosition
        {
            get => _currentPosition;
            set
            {
                _currentPosition = value;
                OnPropertyChanged();
            }
        }

        public int MetronomeLength
        {
            get => _metronomeLength;
            set
            {
                _metronomeLength = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Loop count of the sequence being played.
        /// </summary>
        public int Loops
        {
            get => _loops;
            set
            {
                _loops = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Count-in bars still to play before the metronome's first bar.
        /// </summary>
        public int CountInLoops
        {
            get => _countInLoops;
            set
            {
                _countInLoops = value;
                OnPropertyChanged();
            }
        }

        public string RemainingOfflineTimeString
        {
            get
            {
                var remaining = _isLicenseCheckingEnabled
                    ? _offlineModeTimeManager.OfflineTimeRemainingBuffered
                    : TimeSpan.FromSeconds(StaticValues.Settings.RemainingOfflineTimeSeconds);
                // Hours are total hours, so a value above a day keeps counting: 26 h 3 min 4 s
                // shows as 26:03:04. With checking off, the stored seconds are shown instead of
                // the running countdown.
                return $"{AppResources.OfflineTimeRemaining}: {(int)remaining.TotalHours}:{remaining.Minutes:00}:{remaining.Seconds:00}";
            }
        }

        #endregion

        #region Commands

        public ICommand StartStopMetronomeCommand { get; }
        public ICommand StartStopRecordingCommand { get; }
        public ICommand TapCommand { get; }
        public ICommand TempoWheelPickerLongTappedCommand { get; }
        public ICommand TimelineSliderTappedCommand { get; }
        public ICommand MetronomeMarkerTappedCommand { get; }
        public ICommand LoadSelectedMetronomeCommand { get; }
        public ICommand PreviousCommand { get; }
        public ICommand ForwardCommand { get; }
        public ICommand RewindCommand { get; }
        public ICommand FastForwardCommand { get; }

        #endregion

        #region Constructor

        public MetronomePageViewModel(IDetailsPartNavigator parent)
        {
            _parent = parent;
            _licenseManager = DependencyResolver.LocalGetLicenseManager();
            _offlineModeTimeManager = DependencyResolver.LocalGetOfflineModeTimeManager();
            _offlineModeTimeManager.OnOfflineTimeElapsed += OfflineModeTimeManager_OnOfflineTimeElapsed;
            _screenSleepManager = DependencyResolver.GetScreenSleepManager();
            _practiceTimeTracker = DependencyResolver.LocalGetPracticeTimeTracker();
            _foregroundMetronomeService = DependencyResolver.GetForegroundMetronomeService();
            // The service may be null, and every use of it here checks for that.
            if (_foregroundMetronomeService != null)
            {
                _foregroundMetronomeService.OnStoppedFromSystemNotification += ForegroundMetronomeService_OnStoppedFromSystemNotification;
            }
            _analyticsEventLogger = new Lazy<IAnalyticsEventLogger>(DependencyResolver.GetAnalyticsEventLogger, true);
            _toastDisplayer = new Lazy<IToastDisplayer>(DependencyResolver.GetToastDisplayer, true);
            _defaultAudioTrackMetronomeSettings = new AudioTrackMetronomeSettings();
            _tapTimes = new List<DateTime>();

            CameraPropertiesViewModel = new CameraCurrentPropertiesViewModel();
            CameraPropertiesViewModel.OnRecordingStarted += CameraPropertiesViewModel_OnRecordingStarted;
            CameraPropertiesViewModel.OnRecordingStopped += CameraPropertiesViewModel_OnRecordingStopped;
            CameraPropertiesViewModel.OnCameraException += CameraPropertiesViewModel_OnCameraException;

            // Defaults that LoadStoredMetronomeSettings at the end overrides with the stored
            // simple metronome values, since no practice modifier is set yet.
            _tempoMultiplier = DefaultTempoMultiplierValue;
            _meterNumerator = CrossPlatformConstants.DefaultBeatsPerBar;
            _meterDenominator = CrossPlatformConstants.DefaultBarBase;
            _tempo = CrossPlatformConstants.DefaultTempo;
            _beatPattern = CrossPlatformConstants.DefaultBeatPattern;
            _currentPosition = 1;
            _metronomeLength = 1;

            StartStopMetronomeCommand = new DelegateCommand(StartStopMetronome);
            StartStopRecordingCommand = new DelegateCommand(StartStopRecording);
            TapCommand = new DelegateCommand(TapTempo);
            TempoWheelPickerLongTappedCommand = new DelegateCommand(TypeTempo);
            TimelineSliderTappedCommand = new DelegateCommand(TimelineSliderTapped);
            MetronomeMarkerTappedCommand = new DelegateCommand(MetronomeMarkerTapped);
            LoadSelectedMetronomeCommand = new DelegateCommand(LoadSelectedMetronome);
            // Previous and next move within the playlist; rewind and fast forward move by the
            // FastForwardRewindAmount setting, in bars, or seconds for an audio track.
            PreviousCommand = new DelegateCommand(obj => ChangeMetronome(-1));
            ForwardCommand = new DelegateCommand(obj => ChangeMetronome(1));
            RewindCommand = new DelegateCommand(obj => MoveCurrentPosition(-StaticValues.Settings.FastForwardRewindAmount));
            FastForwardCommand = new DelegateCommand(obj => MoveCurrentPosition(StaticValues.Settings.FastForwardRewindAmount));

            LoadStoredMetronomeSettings();
        }

        #endregion

        #region Public methods

        public void DefaultTempoMultiplier()
        {
            // Goes through the setter so the players' speed and the sequence tempo follow.
            TempoMultiplier = DefaultTempoMultiplierValue;
        }

        public void SetPlayStopButton(QuickButton playStopButton)
        {
            _playStopButton = playStopButton;
            // Shows the right icon at once, even when playback is already running.
            RefreshPlayStopButton();
        }

        /// <summary>
        /// Starts the ad-free time countdown of the shown page and refreshes the licence features
        /// the page depends on. The countdown only moves while a metronome plays.
        /// </summary>
        public void EnableLicenseChecking()
        {
            _licenseLimits = _licenseManager.GetCurrentLicenseLimits(true);
            // Baseline for the ads-state comparison in
            // OfflineModeTimeManager_OnOfflineTimeElapsed.
            _hadAdsTurnedOff = StaticHelpers.HasAdsTurnedOff();
            if (_practiceModeBeatModifier != null)
            {
                _practiceModeBeatModifier.HasFullPracticeModeLicense = _licenseLimits.HasFeature(ProductFeatures.FullPracticeMode);
            }

            _isLicenseCheckingEnabled = true;
            // The countdown starts frozen unless something is already playing.
            _offlineModeTimeManager.StartTimer(IsOfflineTimerFrozen());
            RefreshRemainingOfflineTime();
        }

        public void DisableLicenseChecking()
        {
            if (_isLicenseCheckingEnabled)
            {
                _offlineModeTimeManager.StopTimer();
                _isLicenseCheckingEnabled = false;
            }
            // With the flag cleared, this shows the stored seconds instead of the running
            // countdown.
            RefreshRemainingOfflineTime();
        }

        public void RefreshRemainingOfflineTime()
        {
            if (_isLicenseCheckingEnabled)
            {
                _offlineModeTimeManager.RefreshTime();
            }
            OnPropertyChanged(nameof(RemainingOfflineTimeString));
        }

        public void DisableScreenSleep()
        {
            _screenSleepManager?.DisableScreenSleep();
        }

        public void EnableScreenSleep()
        {
            _screenSleepManager?.EnableScreenSleep();
        }

        public void RefreshCameraViewVisibility()
        {
            CameraPropertiesViewModel.RefreshCameraVisibility();
            OnPropertyChanged(nameof(IsRecordingEnabled));
        }

        public void SaveSimpleMetronomeSettings()
        {
            // Playlist metronomes are stored in the database, not in these settings.
            if (_currentMetronome != null)
            {
                return;
            }

            StaticValues.Settings.SimpleMetronomeStoredTempo = Tempo;
            StaticValues.Settings.SimpleMetronomeStoredMeterNumerator = MeterNumerator;
            StaticValues.Settings.SimpleMetronomeStoredMeterDenominator = MeterDenominator;
            StaticValues.Settings.SimpleMetronomeStoredBeatPattern = BeatPattern;
        }

        public void SavePracticeModeSettings()
        {
            if (_currentMetronome != null)
            {
                return;
            }

            StaticValues.Settings.PracticeModeStoredTempo = Tempo;
            StaticValues.Settings.PracticeModeStoredMeterNumerator = MeterNumerator;
            StaticValues.Settings.PracticeModeStoredMeterDenominator = MeterDenominator;
            StaticValues.Settings.PracticeModeStoredBeatPattern = BeatPattern;
        }

        public void StopMetronomeIfWorking()
        {
            if (IsPlaying)
            {
                StopPlayback();
            }
        }

        /// <summary>
        /// Disposes the metronome engine. With isEngineReinitialized the engine is built again at
        /// once, e.g. to pick up a new volume or balance. An audio track that is playing is left
        /// alone; a stopped one is released.
        /// </summary>
        public void DisposeMetronomeEngine(bool isEngineReinitialized = false)
        {
            if (_metronome != null)
            {
                if (_metronome.IsWorking)
                {
                    // Stopping first brings the tracker, the service and the button into the
                    // stopped state before the engine goes away.
                    StopPlayback();
                }
                _metronome.OnBarLooped -= Metronome_OnBarLooped;
                _metronome.Dispose();
                _metronome = null;
            }

            // With the bar engine gone, IsPlaying reflects only the audio players, so a playing
            // audio track survives and a stopped one is released.
            if (!IsPlaying)
            {
                DisposeAudioTrackEngines();
            }

            if (isEngineReinitialized)
            {
                InitializeMetronomeEngine();
            }
        }

        /// <summary>
        /// Speech needs the audio prompter feature as well as the speech setting.
        /// </summary>
        public void InitializeSpeechEngine()
        {
            DisposeSpeechEngine();

            // The previous engine is already disposed, so with speech off or unlicensed
            // _speechEngine stays null and every Speak call is skipped.
            if (!StaticValues.Settings.IsSpeechSynthesisEnabled || !GetLicenseLimits().HasFeature(ProductFeatures.AudioPrompter))
            {
                return;
            }

            try
            {
                _speechEngine = DependencyResolver.GetSpeechEngine();
                if (_speechEngine == null)
                {
                    return;
                }
                // Falls back to "en-US" when no culture is set; the voice is panned like the
                // metronome sound.
                _speechEngine.SetLocale(AppResources.Culture?.Name ?? "en-US");
                _speechEngine.PanAsMetronome(StaticValues.Settings.MetronomeSoundBalance);
                _speechEngine.Volume = StaticValues.Settings.SpeechSynthesisVolumePercent;
                _speechEngine.Initialize();
            }
            catch (Exception ex)
            {
                // A failed engine is dropped and the failure logged; playback still works without
                // speech.
                _speechEngine = null;
                ex.LogException("MetronomeSpeechEngine").ConfigureAwait(false);
            }
        }

        public void DisposeSpeechEngine()
        {
            _speechEngine?.Dispose();
            _speechEngine = null;
        }

        /// <summary>
        /// Runs a command asked for by a hardware keyboard or remote, which needs the remote
        /// controller feature.
        /// </summary>
        public void ExecuteCommandFromRemoteController(ICommand command, object parameter)
        {
            // The cached limits are reloaded first, so a changed licence is seen.
            if (!GetLicenseLimits(true).HasFeature(ProductFeatures.RemoteController))
            {
                ShowMissingLicenseDialog(GetWelrazoPremiumPromptReason.MissingRemoteController);
                return;
            }

            // The command runs on the main thread, and only if it can execute with the given
            // parameter.
            Device.BeginInvokeOnMainThread(() =>
            {
                if (command != null && command.CanExecute(parameter))
                {
                    command.Execute(parameter);
                }
            });
        }

        /// <summary>
        /// Loads the metronomes of the selected playlist with their sequences, markers and audio
        /// track settings, and makes the first one current when none of them is.
        /// </summary>
        public void PreLoadPlaylistData()
        {
            // Captured once, so the main-thread check below can tell whether another playlist was
            // selected while loading.
            var playlist = _selectedPlaylist;
            if (playlist == null)
            {
                return;
            }

            if (playlist.Metronomes == null)
            {
                // Lazy loads fill the models in place; parts already loaded are kept.
                StaticValues.Database.SelectPlaylistMetronomes(playlist);
            }
            foreach (var metronome in playlist.Metronomes)
            {
                LoadMetronomeDetails(metronome);
            }

            Device.BeginInvokeOnMainThread(() =>
            {
                if (playlist != _selectedPlaylist)
                {
                    return;
                }

                OnPropertyChanged(nameof(SelectedPlaylist));
                // Keeps the current metronome if one with the same id is in the playlist,
                // otherwise takes the first; an empty playlist changes nothing. The comparison
                // below is by reference, so a matching id held in another object is made current
                // again, which rewinds it.
                var current = playlist.Metronomes.FirstOrDefault(m => m.Id == _currentMetronome?.Id) ?? playlist.Metronomes.FirstOrDefault();
                if (current != null && current != _currentMetronome)
                {
                    SetCurrentMetronome(current);
                }
            });
        }

        /// <summary>
        /// Makes the metronome current and rewinds it to its first bar; a playing metronome is
        /// stopped first.
        /// </summary>
        public void SetCurrentMetronome(MetronomeModel metronome)
        {
            // Stopping first keeps the running engine from carrying on into the new metronome.
            StopMetronomeIfWorking();
            LoadMetronomeDetails(metronome);
            SetCurrentMetronomeModel(metronome);
        }

        #endregion

        #region Playback

        private void StartStopMetronome(object parameter)
        {
            // A button passed as parameter replaces the stored one, so its icon is the one
            // updated.
            if (parameter is QuickButton button)
            {
                _playStopButton = button;
            }

            if (IsPlaying)
            {
                StopPlayback();
            }
            else
            {
                StartPlayback();
            }
        }

        private void StartPlayback()
        {
            // A refused metronome shows the premium dialog and nothing starts.
            if (!CanPlayCurrentMetronome())
            {
                return;
            }

            try
            {
                // A null current metronome, as on the simple and practice pages, falls to the
                // default and plays the bar engine.
                switch (_currentMetronome?.MetronomeType)
                {
                    case MetronomeType.AudioTrack:
                        StartAudioTrack();
                        break;
                    case MetronomeType.AudioTrackMetronome:
                    case MetronomeType.PracticeLoop:
                        StartAudioTrackMetronome();
                        break;
                    default:
                        StartMetronome();
                        break;
                }
            }
            catch (Exception ex)
            {
                // A failed start is logged and shown as an error toast; the state update is
                // skipped since nothing plays.
                ex.LogException("MetronomeStartPlayback").ConfigureAwait(false);
                _toastDisplayer.Value?.ShowToast(AppResources.Error);
                return;
            }

            // Titles are spoken only for playlist metronomes.
            if (StaticValues.Settings.IsSpeechForTitlesEnabled && _currentMetronome != null)
            {
                _speechEngine?.Speak(_currentMetronome.Name);
            }
            OnPlaybackStateChanged();
        }

        private void StartMetronome()
        {
            if (_metronome == null)
            {
                InitializeMetronomeEngine();
            }

            if (_currentMetronome != null)
            {
                // A playlist metronome starts from the bar shown, after the count-in.
                CountInLoops = StaticValues.Settings.ComplexMetronomeCountInLoops;
                // The count-in restarts on every start, but the sequence index and elapsed loops
                // are kept, so playback resumes at the bar shown; ApplyCurrentSequence puts that
                // sequence on the engine.
                ApplyCurrentSequence();
            }
            _practiceModeBeatModifier?.Activate();

            _metronome.StartStopMetronome();
            // Tracking starts with the page tempo, which ApplyCurrentSequence has just updated.
            _practiceTimeTracker.StartTrackingMetronome(Tempo);
        }

        private void StartAudioTrackMetronome()
        {
            if (_audioTrackMetronomePlayer == null)
            {
                InitializeAudioTrackMetronomePlayer();
            }

            _audioTrackMetronomePlayer.Play();
            _practiceTimeTracker.StartTrackingAudioTrack();
        }

        private void StartAudioTrack()
        {
            if (_audioPlayer == null)
            {
                InitializeAudioPlayer();
            }

            _audioPlayer.Play();
            _practiceTimeTracker.StartTrackingAudioTrack();
            // The player raises no position events, so the position is read once a second while
            // it plays.
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                // Returning false ends the timer once the player stops or is released, so each
                // start creates a new one.
                if (_audioPlayer == null || _audioPlayer.PlayerState != MediaPlayerState.Playing)
                {
                    return false;
                }
                CurrentPosition = _audioPlayer.CurrentPlayerPositionSeconds;
                return true;
            });
        }

        private void StopPlayback()
        {
            // Each engine is stopped only if running, so this works with one, several or none
            // playing.
            if (_metronome?.IsWorking == true)
            {
                _metronome.StartStopMetronome();
            }
            if (_audioTrackMetronomePlayer?.IsPlaying == true)
            {
                _audioTrackMetronomePlayer.Stop();
            }
            if (_audioPlayer?.PlayerState == MediaPlayerState.Playing)
            {
                _audioPlayer.Stop();
            }

            _practiceModeBeatModifier?.Deactivate();
            _practiceTimeTracker.StopTracking();
            OnPlaybackStateChanged();
        }

        /// <summary>
        /// Keeps the play button, the foreground service and the ad-free countdown in step with
        /// the playing state.
        /// </summary>
        private void OnPlaybackStateChanged()
        {
            // Read once, so the service and the countdown decide on the same state.
            var isPlaying = IsPlaying;

            // The same call serves for starting and stopping the service, so it is made only when
            // the playing state differs from _isForegroundServiceRunning; a second stop does not
            // start it again.
            if (_foregroundMetronomeService != null && isPlaying != _isForegroundServiceRunning)
            {
                _foregroundMetronomeService.NotificationTitle = AppResources.ApplicationTitle;
                _foregroundMetronomeService.NotificationContent = ApplicationToolbarTitle;
                _foregroundMetronomeService.NotificationActionContent = AppResources.MetronomeServiceNotificationStop;
                _foregroundMetronomeService.StartStopService();
                _isForegroundServiceRunning = isPlaying;
            }

            if (_isLicenseCheckingEnabled)
            {
                // Restarted with the new frozen state: playing lets the countdown run, stopping
                // freezes it.
                _offlineModeTimeManager.StartTimer(IsOfflineTimerFrozen());
            }

            Device.BeginInvokeOnMainThread(() => OnPropertyChanged(nameof(RemainingOfflineTimeString)));
            Device.BeginInvokeOnMainThread(RefreshPlayStopButton);
        }

        private void RefreshPlayStopButton()
        {
            if (_playStopButton != null)
            {
                _playStopButton.ImageSource = StaticHelpers.GetIconFileNameForTheme(IsPlaying ? "ic_stop_big.png" : "ic_play_big.png");
            }
        }

        private void InitializeMetronomeEngine()
        {
            // The new engine gets the page's current values before its bar event is hooked.
            _metronome = DependencyResolver.LocalGetMetronome();
            _metronome.Tempo = Tempo;
            _metronome.MeterNumerator = MeterNumerator;
            _metronome.MeterDenominator = MeterDenominator;
            _metronome.BeatPattern = BeatPattern;
            _metronome.OnBarLooped += Metronome_OnBarLooped;
        }

        private void InitializeAudioTrackMetronomePlayer()
        {
            _audioTrackMetronomePlayer = DependencyResolver.LocalGetAudioTrackMetronomePlayer();
            // Needs a current metronome with an audio track; it is called only for the audio track
            // metronome and practice loop types.
            _audioTrackMetronomePlayer.AudioTrackPath = _currentMetronome.AudioTrackFullPath;
            AudioTrackMetronomeConfigurator.ConfigureSettings(_audioTrackMetronomePlayer, _currentMetronome.AudioTrackMetronomeSettings);
            AudioTrackMetronomeConfigurator.ConfigureSequences(_audioTrackMetronomePlayer, _currentMetronome.MetronomeSequences ?? new List<MetronomeSequenceModel>());
            _audioTrackMetronomePlayer.OnBarLooped += AudioTrackMetronomePlayer_OnBarLooped;
            _audioTrackMetronomePlayer.OnCurrentTrackEnded += AudioTrack_OnCurrentTrackEnded;
            // Playback is prepared after the settings and sequences are set, and the length and
            // remaining count-in bars are read from the player afterwards.
            _audioTrackMetronomePlayer.InitializePlayback();
            _audioTrackMetronomePlayer.PlaybackSpeed = TempoMultiplier;

            MetronomeLength = _audioTrackMetronomePlayer.MetronomeLength;
            CountInLoops = _audioTrackMetronomePlayer.RemainingCountInBars;
            // Bound volume controls now edit the player's live settings instead of the default
            // set.
            OnPropertyChanged(nameof(AudioTrackMetronomeSettings));
            OnPropertyChanged(nameof(IsLoopedAudioTrackMetronome));
        }

        private void InitializeAudioPlayer()
        {
            _audioPlayer = DependencyResolver.GetAudioPlayer();
            _audioPlayer.OnCurrentTrackReady += AudioPlayer_OnCurrentTrackReady;
            _audioPlayer.OnCurrentTrackEnded += AudioTrack_OnCurrentTrackEnded;
            // The track duration arrives later through OnCurrentTrackReady, which sets
            // MetronomeLength in seconds.
            _audioPlayer.SetCurrentTrackPath(_currentMetronome.AudioTrackFullPath);
            _audioPlayer.PlaybackSpeed = TempoMultiplier;
        }

        /// <summary>
        /// Handlers are removed before disposal, so a late event from a released player no longer
        /// reaches this view model.
        /// </summary>
        private void DisposeAudioTrackEngines()
        {
            if (_audioTrackMetronomePlayer != null)
            {
                _audioTrackMetronomePlayer.OnBarLooped -= AudioTrackMetronomePlayer_OnBarLooped;
                _audioTrackMetronomePlayer.OnCurrentTrackEnded -= AudioTrack_OnCurrentTrackEnded;
                _audioTrackMetronomePlayer.Dispose();
                _audioTrackMetronomePlayer = null;
            }
            if (_audioPlayer != null)
            {
                _audioPlayer.OnCurrentTrackReady -= AudioPlayer_OnCurrentTrackReady;
                _audioPlayer.OnCurrentTrackEnded -= AudioTrack_OnCurrentTrackEnded;
                _audioPlayer.Dispose();
                _audioPlayer = null;
            }
        }

        private void SetMeterOnEngine()
        {
            // Without an engine the meter waits in the fields until InitializeMetronomeEngine
            // copies it.
            if (_metronome != null)
            {
                _metronome.MeterNumerator = _meterNumerator;
                _metronome.MeterDenominator = _meterDenominator;
            }
        }

        /// <summary>
        /// Runs on the rendering thread at the start of every bar after the first. The engine is
        /// changed at once; the bound properties follow on the main thread.
        /// </summary>
        private void Metronome_OnBarLooped(object sender, EventArgs e)
        {
            // On the simple and practice pages only the practice mode modifier acts: it returns
            // the tempo and beat pattern for the new bar, the engine takes them at once and the
            // page follows on the main thread.
            if (_currentMetronome == null)
            {
                if (_practiceModeBeatModifier != null && _metronome != null)
                {
                    var (tempo, beatPattern) = _practiceModeBeatModifier.ApplyMetronomeModifier(_metronome.Tempo, _metronome.BeatPattern);
                    _metronome.Tempo = tempo;
                    _metronome.BeatPattern = beatPattern;
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        Tempo = tempo;
                        BeatPattern = beatPattern;
                    });
                }
                return;
            }

            // A sequence that ends with the last bar hands the next one to the engine at once, so
            // this bar's first beat is rendered with it; the bound state follows on the main thread.
            // After the metronome's last bar the engine plays a muted bar until the stop arrives.
            var sequences = _currentMetronome.MetronomeSequences;
            var index = _currentSequenceIndex;
            // With a first sequence of 4 loops and no count-in: bar 1 starts without an event; the
            // events at bars 2, 3 and 4 read 0, 1 and 2 elapsed loops and change nothing; the
            // event at bar 5 reads 3, and 3 + 1 >= 4, so the engine gets the second sequence for
            // bar 5 while AdvancePlaylistMetronomeBar moves the page to it.
            if (_metronome != null && CountInLoops == 0 && sequences != null && index < sequences.Count
                && sequences[index].LoopCount != CrossPlatformConstants.InfiniteLoopsCodeValue
                && _currentSequenceElapsedLoops + 1 >= sequences[index].LoopCount)
            {
                if (index + 1 == sequences.Count)
                {
                    // The pattern has one zero per beat of the engine's meter.
                    _metronome.BeatPattern = new string('0', _metronome.MeterNumerator);
                }
                else
                {
                    var next = sequences[index + 1];
                    _metronome.MeterNumerator = next.MeterNumerator;
                    _metronome.MeterDenominator = next.MeterDenominator;
                    _metronome.BeatPattern = next.BeatPattern;
                    // The multiplier applies here too: 120 BPM at x0.9 gives 108.
                    _metronome.Tempo = (int)Math.Round(next.Tempo * TempoMultiplier);
                }
            }

            Device.BeginInvokeOnMainThread(AdvancePlaylistMetronomeBar);
        }

        private void AdvancePlaylistMetronomeBar()
        {
            var sequences = _currentMetronome?.MetronomeSequences;
            // Events queued before a stop, or after the last sequence, are dropped here.
            if (sequences == null || _currentSequenceIndex >= sequences.Count || _metronome?.IsWorking != true)
            {
                return;
            }

            // Count-in bars consume events without moving the position or the loops: with a
            // count-in of 2, the events at the second and third bars played count 2 down to 0, so
            // the third bar played is bar 1 of the metronome.
            if (CountInLoops > 0)
            {
                CountInLoops--;
                return;
            }

            var sequence = sequences[_currentSequenceIndex];
            _currentSequenceElapsedLoops++;
            // A sequence with the infinite loop value never ends, though the bar number still
            // grows.
            if (sequence.LoopCount != CrossPlatformConstants.InfiniteLoopsCodeValue && _currentSequenceElapsedLoops >= sequence.LoopCount)
            {
                _currentSequenceElapsedLoops = 0;
                _currentSequenceIndex++;
                if (_currentSequenceIndex >= sequences.Count)
                {
                    OnMetronomeFinished();
                    return;
                }
                // The engine already has this sequence from the bar event; this puts it on the
                // page.
                ApplyCurrentSequence();
            }

            CurrentPosition++;
            // Markers are looked up for the bar just begun, shifted by the reading offset.
            SpeakMarkerOfBar(CurrentPosition);
        }

        private void AudioTrackMetronomePlayer_OnBarLooped(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                var player = _audioTrackMetronomePlayer;
                if (player == null)
                {
                    return;
                }

                // The player counts its own bars and sequences; the page only copies its state.
                CountInLoops = player.RemainingCountInBars;
                var sequence = player.CurrentSequence;
                if (sequence != null)
                {
                    // Fields are written directly so these values do not go back into the bar
                    // engine and the meter setters do not replace the beat pattern; each property
                    // is re-raised by hand. A 90 BPM sequence at x0.5 shows 45.
                    _tempo = (int)Math.Round(sequence.Tempo * TempoMultiplier);
                    _meterNumerator = sequence.MeterNumerator;
                    _meterDenominator = sequence.MeterDenominator;
                    _beatPattern = sequence.BeatPattern;
                    Loops = sequence.LoopCount;
                    OnPropertyChanged(nameof(Tempo));
                    OnPropertyChanged(nameof(MeterNumerator));
                    OnPropertyChanged(nameof(MeterDenominator));
                    OnPropertyChanged(nameof(BeatPattern));
                    OnPropertyChanged(nameof(TimeSignatureString));
                }
                // A marker is spoken only when the bar actually changes, so repeated events for
                // one bar speak once.
                if (player.CurrentMetronomeBar != CurrentPosition)
                {
                    CurrentPosition = player.CurrentMetronomeBar;
                    SpeakMarkerOfBar(CurrentPosition);
                }
            });
        }

        private void AudioPlayer_OnCurrentTrackReady(object sender, string trackPath)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                if (_audioPlayer != null)
                {
                    // For an audio track the length is counted in seconds.
                    MetronomeLength = _audioPlayer.CurrentTrackDurationSeconds;
                }
            });
        }

        private void AudioTrack_OnCurrentTrackEnded(object sender, EventArgs e)
        {
            // Shared by both audio players.
            Device.BeginInvokeOnMainThread(OnMetronomeFinished);
        }

        /// <summary>
        /// The end of a playlist metronome stops it and, with autostart on, starts the next one of
        /// the playlist. An audio track's player has already stopped itself: the page, the service
        /// and the trackers are stopped all the same.
        /// </summary>
        private void OnMetronomeFinished()
        {
            StopPlayback();

            // ChangeMetronome(1) makes the next metronome current, rewound, and returns false at
            // the end of the playlist; with autostart it is then played.
            if (StaticValues.Settings.IsPlaylistMetronomeAutostartEnabled && ChangeMetronome(1))
            {
                StartPlayback();
            }
            else if (_currentMetronome != null)
            {
                // Without autostart, or after the last metronome, the same metronome is rewound to
                // its start.
                ResetCurrentMetronomePosition();
            }
        }

        private void ForegroundMetronomeService_OnStoppedFromSystemNotification(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // The service does not stop itself: stopping playback stops it with the rest.
                StopMetronomeIfWorking();
            });
        }

        private void PracticeModeBeatModifier_OnBeatModifierDisabled(object sender, string baseBeatPattern)
        {
            // The base pattern is restored only when it fits the current meter numerator.
            if (!string.IsNullOrEmpty(baseBeatPattern) && StaticHelpers.IsBeatPatternCorrect(baseBeatPattern, MeterNumerator))
            {
                Device.BeginInvokeOnMainThread(() => BeatPattern = baseBeatPattern);
            }
        }

        #endregion

        #region Playlist metronomes

        private void LoadMetronomeDetails(MetronomeModel metronome)
        {
            if (metronome == null)
            {
                return;
            }

            // Each part is loaded only once; later calls reuse what the model holds.
            if (metronome.MetronomeSequences == null)
            {
                StaticValues.Database.SelectMetronomeSequences(metronome);
            }
            if (metronome.MetronomeMarkers == null)
            {
                StaticValues.Database.SelectMetronomeMarkers(metronome);
            }
            // Audio track settings are loaded only for metronomes with an audio track.
            if (metronome.AudioTrackMetronomeSettings == null && metronome.IsAudioTrack())
            {
                StaticValues.Database.SelectAudioTrackMetronomeSettings(metronome);
            }
        }

        private void SetCurrentMetronomeModel(MetronomeModel metronome)
        {
            // The engines were built from the old metronome's track and sequences, so they are
            // released before the field changes.
            DisposeAudioTrackEngines();
            _currentMetronome = metronome;

            if (metronome != null)
            {
                // The position is reset before the player is built;
                // InitializeAudioTrackMetronomePlayer then overwrites MetronomeLength and
                // CountInLoops with the player's values.
                ResetCurrentMetronomePosition();
                if (metronome.MetronomeType == MetronomeType.AudioTrackMetronome || metronome.MetronomeType == MetronomeType.PracticeLoop)
                {
                    try
                    {
                        InitializeAudioTrackMetronomePlayer();
                    }
                    catch (Exception ex)
                    {
                        // On failure the metronome stays current without a player, and
                        // StartAudioTrackMetronome tries to build one again on play.
                        DisposeAudioTrackEngines();
                        ex.LogException("MetronomeAudioTrackInitialization").ConfigureAwait(false);
                    }
                }
            }

            OnPropertyChanged(nameof(CurrentMetronome));
            OnPropertyChanged(nameof(ApplicationToolbarTitle));
            OnPropertyChanged(nameof(IsAudioTrack));
            OnPropertyChanged(nameof(IsAudioTrackMetronome));
            OnPropertyChanged(nameof(IsLoopedAudioTrackMetronome));
            OnPropertyChanged(nameof(AudioTrackMetronomeSettings));
        }

        private void ResetCurrentMetronomePosition()
        {
            var sequences = _currentMetronome?.MetronomeSequences;
            _currentSequenceIndex = 0;
            _currentSequenceElapsedLoops = 0;
            // Audio tracks count seconds from 0; bar metronomes count bars from 1.
            CurrentPosition = IsAudioTrack ? 0 : 1;
            CountInLoops = IsAudioTrackMetronome
                ? _currentMetronome.AudioTrackMetronomeSettings?.CountInBars ?? 0
                : StaticValues.Settings.ComplexMetronomeCountInLoops;
            // The length in bars is the sum of loop counts: sequences of 4 and 8 loops give 12.
            // Audio tracks and metronomes without sequences get 1 until a player sets it.
            MetronomeLength = IsAudioTrack || sequences == null || sequences.Count == 0
                ? 1
                : sequences.Sum(s => s.LoopCount);
            ApplyCurrentSequence();
        }

        /// <summary>
        /// Puts the tempo, meter and beat pattern of the current sequence on the page and the
        /// engine, with the tempo multiplier applied.
        /// </summary>
        private void ApplyCurrentSequence()
        {
            var sequences = _currentMetronome?.MetronomeSequences;
            if (sequences == null || sequences.Count == 0 || _currentSequenceIndex >= sequences.Count)
            {
                return;
            }

            var sequence = sequences[_currentSequenceIndex];
            // The meter is written to the fields directly: the setters would replace the
            // sequence's beat pattern with a standard one, and they do nothing while suppression
            // is on.
            _meterNumerator = sequence.MeterNumerator;
            _meterDenominator = sequence.MeterDenominator;
            SetMeterOnEngine();
            BeatPattern = sequence.BeatPattern;
            Loops = sequence.LoopCount;
            ApplyCurrentSequenceTempo();
            OnPropertyChanged(nameof(MeterNumerator));
            OnPropertyChanged(nameof(MeterDenominator));
            OnPropertyChanged(nameof(TimeSignatureString));
        }

        private void ApplyCurrentSequenceTempo()
        {
            var sequences = _currentMetronome?.MetronomeSequences;
            // Skipped for plain audio tracks and when no sequence is current, as on the simple
            // page.
            if (IsAudioTrack || sequences == null || _currentSequenceIndex >= sequences.Count)
            {
                return;
            }

            Tempo = (int)Math.Round(sequences[_currentSequenceIndex].Tempo * TempoMultiplier);
        }

        /// <summary>
        /// Moves to the metronome the given number of places away in the playlist. Returns false
        /// when there is none there.
        /// </summary>
        private bool ChangeMetronome(int offset)
        {
            var metronomes = _selectedPlaylist?.Metronomes;
            if (metronomes == null || _currentMetronome == null)
            {
                return false;
            }

            // FindIndex gives -1 when the current metronome is not in the list, so offset 1 then
            // lands on the first metronome and -1 fails. With the current one at index 2 of 5,
            // offset -1 gives index 1.
            var index = metronomes.FindIndex(m => m.Id == _currentMetronome.Id) + offset;
            if (index < 0 || index >= metronomes.Count)
            {
                return false;
            }

            SetCurrentMetronome(metronomes[index]);
            return true;
        }

        private void LoadSelectedMetronome(object parameter)
        {
            if (parameter is MetronomeModel metronome && metronome != _currentMetronome)
            {
                SetCurrentMetronome(metronome);
            }
        }

        private void MetronomeMarkerTapped(object parameter)
        {
            if (parameter is MetronomeMarkerModel marker)
            {
                SeekToPosition(marker.BarNumber);
            }
        }

        private void TimelineSliderTapped(object parameter)
        {
            // The slider value is rounded; any other parameter seeks to the current position,
            // rebuilding its sequence state.
            var position = parameter is double value ? (int)Math.Round(value) : CurrentPosition;
            SeekToPosition(position);
        }

        private void MoveCurrentPosition(int offset)
        {
            SeekToPosition(CurrentPosition + offset);
        }

        /// <summary>
        /// Jumps to a bar of the current metronome (a second, for an audio track); the playing
        /// state is kept.
        /// </summary>
        private void SeekToPosition(int position)
        {
            if (_currentMetronome == null)
            {
                return;
            }

            if (IsAudioTrack)
            {
                // Seconds are clamped to 0..MetronomeLength, so rewinding 10 s from second 4 lands
                // on 0.
                position = Math.Max(0, Math.Min(position, MetronomeLength));
                if (_audioPlayer != null)
                {
                    _audioPlayer.CurrentPlayerPositionSeconds = position;
                }
                CurrentPosition = position;
                return;
            }

            // Bars are clamped to 1..MetronomeLength: fast forward by 8 from bar 10 of 12 lands on
            // bar 12.
            position = Math.Max(1, Math.Min(position, MetronomeLength));
            if (_audioTrackMetronomePlayer != null)
            {
                _audioTrackMetronomePlayer.CurrentMetronomeBar = position;
                // The player's bar is read back, since it is the value the player holds.
                CurrentPosition = _audioTrackMetronomePlayer.CurrentMetronomeBar;
                return;
            }

            var sequences = _currentMetronome.MetronomeSequences;
            if (sequences == null || sequences.Count == 0)
            {
                return;
            }

            // Finds the sequence holding the bar and how many of its loops lie before it.
            var barsBefore = 0;
            var index = 0;
            // With sequences of 4 and 8 loops and bar 6: 0 + 4 < 6 moves on with 4 bars before,
            // and the loop stops at the last sequence, so index 1 with 6 - 4 - 1 = 1 elapsed loop.
            // Bar 4 stays in sequence 0 with 3 elapsed.
            while (index < sequences.Count - 1 && barsBefore + sequences[index].LoopCount < position)
            {
                barsBefore += sequences[index].LoopCount;
                index++;
            }

            _currentSequenceIndex = index;
            _currentSequenceElapsedLoops = position - barsBefore - 1;
            // A seek skips any remaining count-in, so playback goes on from that bar.
            CountInLoops = 0;
            ApplyCurrentSequence();
            CurrentPosition = position;
        }

        #endregion

        #region Tempo input

        private void TapTempo(object parameter)
        {
            var now = DateTime.Now;
            // A pause of more than two seconds starts a new measurement.
            if (_tapTimes.Count > 0 && (now - _tapTimes.Last()).TotalMilliseconds > TapTempoResetMilliseconds)
            {
                _tapTimes.Clear();
            }

            _tapTimes.Add(now);
            // Only the last TapTempoTapsRequired taps are kept, so the tempo follows recent
            // tapping.
            if (_tapTimes.Count > CrossPlatformConstants.TapTempoTapsRequired)
            {
                _tapTimes.RemoveAt(0);
            }

            if (_tapTimes.Count > 1)
            {
                // The average gap between the kept taps is one beat.
                var averageMilliseconds = (_tapTimes.Last() - _tapTimes.First()).TotalMilliseconds / (_tapTimes.Count - 1);
                // Taps 500 ms apart give 60000 / 500 = 120 BPM; the setter then clamps the result.
                Tempo = (int)Math.Round(60000 / averageMilliseconds);
            }
        }

        private async void TypeTempo(object parameter)
        {
            var dialog = DependencyResolver.GetTextInputDialog();
            if (dialog == null)
            {
                return;
            }

            dialog.Title = AppResources.BpmLocalized;
            dialog.Content = $"{Tempo}";
            dialog.IsNumericInputOnly = true;
            dialog.HasOkCancel = true;
            dialog.CancelButtonText = AppResources.Cancel;

            // A cancelled dialog or text that is not a whole number leaves the tempo unchanged;
            // accepted numbers are clamped by the setter.
            if (await dialog.ShowAsync() && int.TryParse(dialog.TextEntered, out var tempo))
            {
                Tempo = tempo;
            }
        }

        #endregion

        #region Recording and speech

        private void StartStopRecording(object parameter)
        {
            if (!IsRecordingEnabled)
            {
                return;
            }

            // Recording is left to the subscriber of this message, which is given the toolbar
            // title.
            MessagingCenter.Send<ViewModelBase, string>(this, "OnStartStopRecordingClicked", ApplicationToolbarTitle);
        }

        private void CameraPropertiesViewModel_OnRecordingStarted(object sender, EventArgs e)
        {
            if (StaticValues.Settings.IsSpeechForRecordingConfirmationEnabled)
            {
                _speechEngine?.Speak(AppResources.RecordingStarted);
            }
        }

        private void CameraPropertiesViewModel_OnRecordingStopped(object sender, string confirmationText)
        {
            // The toast is shown on the main thread; the speech is started where the event is
            // raised.
            Device.BeginInvokeOnMainThread(() => _toastDisplayer.Value?.ShowToast(confirmationText));
            if (StaticValues.Settings.IsSpeechForRecordingConfirmationEnabled)
            {
                _speechEngine?.Speak(AppResources.RecordingStopped);
            }
        }

        private void CameraPropertiesViewModel_OnCameraException(object sender, Exception exception)
        {
            exception?.LogException("MetronomePageRecording").ConfigureAwait(false);
            Device.BeginInvokeOnMainThread(() => _toastDisplayer.Value?.ShowToast(AppResources.Error));
        }

        /// <summary>
        /// Speaks the name of a marker that lies MetronomeMarkerReadingOffset bars ahead of the
        /// bar just started.
        /// </summary>
        private void SpeakMarkerOfBar(int bar)
        {
            if (_speechEngine == null || _currentMetronome?.MetronomeMarkers == null)
            {
                return;
            }

            var markedBar = bar + StaticValues.Settings.MetronomeMarkerReadingOffset;
            // With a reading offset of 2, the start of bar 5 speaks the marker on bar 7.
            var marker = _currentMetronome.MetronomeMarkers.FirstOrDefault(m => m.BarNumber == markedBar);
            if (!string.IsNullOrEmpty(marker?.Name))
            {
                _speechEngine.Speak(marker.Name);
            }
        }

        #endregion

        #region Licence

        private LicenseLimits GetLicenseLimits(bool isRefreshed = false)
        {
            if (_licenseLimits == null || isRefreshed)
            {
                // The licence manager is asked only when the cache is empty or a refresh is
                // requested.
                _licenseLimits = _licenseManager.GetCurrentLicenseLimits(false);
            }
            return _licenseLimits;
        }

        /// <summary>
        /// The ad-free time runs down only while a metronome plays, and never for licences that
        /// freeze it.
        /// </summary>
        private bool IsOfflineTimerFrozen()
        {
            // A stopped metronome also freezes the countdown.
            return !IsPlaying || GetLicenseLimits().HasFeature(ProductFeatures.FreezesOfflineTime);
        }

        /// <summary>
        /// Checks the current playlist metronome against the licence: its position among the
        /// allowed metronomes, its sequence count and its audio track kind.
        /// </summary>
        private bool CanPlayCurrentMetronome()
        {
            if (_currentMetronome == null)
            {
                // The simple and practice mode metronome have no playlist limits to check.
                return true;
            }

            var limits = GetLicenseLimits(true);
            GetWelrazoPremiumPromptReason? missingReason = null;

            // The checks run in order and the first one that fails sets the dialog's reason; here
            // the metronome's id is compared with the limit.
            if (_currentMetronome.Id > limits.MaxPlayableMetronomeId)
            {
                missingReason = GetWelrazoPremiumPromptReason.PlaylistExceededMaxMetronomesCount;
            }
            else if ((_currentMetronome.MetronomeSequences?.Count ?? 0) > limits.MaxSequencesCountInMetronome)
            {
                missingReason = GetWelrazoPremiumPromptReason.PlaylistExceededMaxMetronomeSequencesCount;
            }
            else if (_currentMetronome.MetronomeType == MetronomeType.AudioTrack && !limits.HasFeature(ProductFeatures.AudioTrackSupport))
            {
                missingReason = GetWelrazoPremiumPromptReason.PlaylistMissingAudioTrackSupport;
            }
            else if (_currentMetronome.MetronomeType == MetronomeType.AudioTrackMetronome && !limits.HasFeature(ProductFeatures.AudioTrackMetronomeSupport))
            {
                missingReason = GetWelrazoPremiumPromptReason.PlaylistMissingAudioTrackMetronomeSupport;
            }

            if (missingReason.HasValue)
            {
                ShowMissingLicenseDialog(missingReason.Value);
                return false;
            }

            return true;
        }

        private void ShowMissingLicenseDialog(GetWelrazoPremiumPromptReason reason)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                await DialogHelpers.ShowCustomActionDialog(AppResources.LicenseInfoDialogHeader, AppResources.LicenseInfoMissingFeature,
                    AppResources.PagenameOfflineModeSettings, async () =>
                    {
                        // Everything is stopped and the countdown disabled before moving to the
                        // offline mode settings page; the tap is logged after navigation.
                        StopMetronomeIfWorking();
                        DisposeMetronomeEngine();
                        DisableLicenseChecking();
                        await NavigationHelper.NavigateOnce(_parent.CurrentPage.Navigation, new OfflineModeSettings());
                        AnalyticsEventLogger.LogGetWelrazoPremiumDialogActionTapped(reason);
                    });
            });
        }

        /// <summary>
        /// Raised again every few seconds while no ad-free time is left; the licence cache and the
        /// ad banner are refreshed when the ads state has changed.
        /// </summary>
        private void OfflineModeTimeManager_OnOfflineTimeElapsed(object sender, EventArgs e)
        {
            Device.BeginInvokeOnMainThread(() =>
            {
                // The feature cache is refreshed and the local limits cleared, so the next
                // GetLicenseLimits reloads them.
                _licenseManager.RefreshCurrentProductFeaturesCache();
                _licenseLimits = null;
                RefreshRemainingOfflineTime();

                var hasAdsTurnedOff = StaticHelpers.HasAdsTurnedOff();
                // The banner is changed only when the ads state differs from the last one seen and
                // a page is shown.
                if (hasAdsTurnedOff != _hadAdsTurnedOff && _parent?.CurrentPage != null)
                {
                    StaticHelpers.SetBannerAdVisibility(_parent.CurrentPage, hasAdsTurnedOff, 50);
                }
                _hadAdsTurnedOff = hasAdsTurnedOff;
            });
        }

        #endregion

        #region Stored settings

        /// <summary>
        /// Loads the practice mode values while a practice mode modifier is set, the simple
        /// metronome values otherwise. Unset values fall back to the defaults.
        /// </summary>
        private void LoadStoredMetronomeSettings()
        {
            // The stored set is chosen by whether a practice mode modifier is set when this runs.
            var isPracticeMode = _practiceModeBeatModifier != null;
            var tempo = isPracticeMode ? StaticValues.Settings.PracticeModeStoredTempo : StaticValues.Settings.SimpleMetronomeStoredTempo;
            var meterNumerator = isPracticeMode ? StaticValues.Settings.PracticeModeStoredMeterNumerator : StaticValues.Settings.SimpleMetronomeStoredMeterNumerator;
            var meterDenominator = isPracticeMode ? StaticValues.Settings.PracticeModeStoredMeterDenominator : StaticValues.Settings.SimpleMetronomeStoredMeterDenominator;
            var beatPattern = isPracticeMode ? StaticValues.Settings.PracticeModeStoredBeatPattern : StaticValues.Settings.SimpleMetronomeStoredBeatPattern;

            // A stored tempo of 0 means none was saved, so the default is used.
            if (tempo == 0)
            {
                tempo = CrossPlatformConstants.DefaultTempo;
            }
            StaticHelpers.CorrectMaximumMinimumMeterNumeratorValues(ref meterNumerator);
            StaticHelpers.CorrectMeterDenominatorValues(ref meterDenominator);
            // A missing pattern, or one that does not fit the numerator, is replaced by the
            // standard pattern.
            if (string.IsNullOrEmpty(beatPattern) || !StaticHelpers.IsBeatPatternCorrect(beatPattern, meterNumerator))
            {
                beatPattern = StaticHelpers.CreateStandardBeatPattern(meterNumerator, meterDenominator);
            }

            // The meter is written to the fields directly, as in ApplyCurrentSequence, so the
            // setters do not replace the loaded beat pattern.
            _meterNumerator = meterNumerator;
            _meterDenominator = meterDenominator;
            SetMeterOnEngine();
            BeatPattern = beatPattern;
            Tempo = tempo;
            // Loops and count-in only apply to playlist metronomes, so they are zeroed here.
            Loops = 0;
            CountInLoops = 0;
            OnPropertyChanged(nameof(MeterNumerator));
            OnPropertyChanged(nameof(MeterDenominator));
            OnPropertyChanged(nameof(TimeSignatureString));
        }

        #endregion
    }
}
