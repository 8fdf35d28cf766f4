/*
 * Lets the user choose a marker's position by playing the track, in seconds with IAudioPlayer or
 * in bars with IAudioTrackMetronomePlayer. TrackPosition and TrackLength back the slider. SeekTo
 * clamps the position and pushes it into whichever player exists, and SetMarkerPositionCommand
 * copies it into the marker. PlayStop toggles whichever player exists and shares the
 * _isPlayerPlaying flag with the one-second polling timer and the track-ended handler. Each
 * Prepare method subscribes the handlers that its matching Release method removes. SpeakMarkerName
 * does nothing until InitializeSpeechEngine has created the engine.
 */
using System;
using System.Windows.Input;
using Welrazo.Enums;
using Welrazo.Helpers;
using Welrazo.Interfaces;
using Welrazo.MetronomeAudioTrack.Engine;
using Welrazo.Strings;
using Welrazo.ViewModels.PlaylistEditor;
using FormsHelper.Controls;
using FormsHelper.Mvvm;
using Shared.PlatformComponents.TextToSpeech.Interfaces;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.AnimatedDialogs.PlaylistEditor
{
    /// <summary>
    /// Edits one marker. For a plain audio track the position is picked in seconds with an audio
    /// player, for an audio track played with sequences in bars with the audio-track metronome
    /// player; otherwise the bar number is typed. The marker name can be spoken.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditMetronomeMarkerDialog : AnimatedDialogBase
    {
        #region Fields

        private bool _isAudioTrackSession;
        private bool _isAudioTrackMetronomeSession;
        /// <summary>
        /// This flag is shared by PlayStop, the polling timer and the track-ended handler; both
        /// release methods reset it.
        /// </summary>
        private bool _isPlayerPlaying;
        private int _trackLength;
        private int _trackPosition;

        private ISpeechEngine _speechEngine;
        private IAudioPlayer _audioPlayer;

        #endregion

        #region Properties

        public MetronomeMarkerViewModel MetronomeMarkerViewModel
        {
            get => (MetronomeMarkerViewModel)GetValue(MetronomeMarkerViewModelProperty);
            set => SetValue(MetronomeMarkerViewModelProperty, value);
        }

        public ICommand OkTappedCommand
        {
            get => (ICommand)GetValue(OkTappedCommandProperty);
            set => SetValue(OkTappedCommandProperty, value);
        }

        public ICommand CancelTappedCommand
        {
            get => (ICommand)GetValue(CancelTappedCommandProperty);
            set => SetValue(CancelTappedCommandProperty, value);
        }

        public string DialogTitle => AppResources.BtnEditMetronomeMarker;

        /// <summary>
        /// Seconds for a plain audio track, bars for an audio-track metronome.
        /// </summary>
        public int TrackLength
        {
            get => _trackLength;
            set
            {
                _trackLength = value;
                OnPropertyChanged(nameof(TrackLength));
            }
        }

        /// <summary>
        /// Uses the same unit as TrackLength, and the setter notifies so the slider follows the
        /// polling timer and the bar-loop events.
        /// </summary>
        public int TrackPosition
        {
            get => _trackPosition;
            set
            {
                _trackPosition = value;
                OnPropertyChanged(nameof(TrackPosition));
            }
        }

        /// <summary>
        /// Null outside an audio-track metronome session.
        /// </summary>
        private IAudioTrackMetronomePlayer AudioTrackMetronomePlayer { get; set; }

        public ICommand SliderTappedCommand { get; }
        public ICommand PlayerRewindCommand { get; }
        public ICommand PlayerPlayStopCommand { get; }
        public ICommand PlayerForwardCommand { get; }
        public ICommand SetMarkerPositionCommand { get; }
        public ICommand SpeakMarkerNameCommand { get; }

        #endregion

        public EditMetronomeMarkerDialog() : base(HideDirection.Down)
        {
            // The slider passes its value as the parameter; Convert.ToInt32 rounds a double to the
            // nearest even integer, so 2.5 becomes 2 and 3.5 becomes 4.
            SliderTappedCommand = new DelegateCommand(p => SeekTo(Convert.ToInt32(p)));
            // SeekTo clamps the result, so with position 3 and an amount of 5 the target of -2
            // becomes 1.
            PlayerRewindCommand = new DelegateCommand(p => SeekTo(TrackPosition - StaticValues.Settings.FastForwardRewindAmount));
            PlayerForwardCommand = new DelegateCommand(p => SeekTo(TrackPosition + StaticValues.Settings.FastForwardRewindAmount));
            PlayerPlayStopCommand = new DelegateCommand(p => PlayStop());
            // The marker takes the position shown in the dialog, in seconds or bars depending on
            // which player is in use.
            SetMarkerPositionCommand = new DelegateCommand(p => MetronomeMarkerViewModel.MarkerPosition = TrackPosition);
            SpeakMarkerNameCommand = new DelegateCommand(p => SpeakMarkerName());

            InitializeComponent();

            // The bindings inside GridRoot resolve against the dialog's own properties and
            // commands.
            GridRoot.BindingContext = this;
        }

        #region Speech

        public void InitializeSpeechEngine()
        {
            _speechEngine = DependencyResolver.GetSpeechEngine();
            // The engine speaks in the app's current UI culture.
            _speechEngine.SetLocale(AppResources.Culture.Name);

            // Speech is panned with the metronome sound balance, and locale and pan are set before
            // Initialize is called.
            _speechEngine.PanAsMetronome(StaticValues.Settings.MetronomeSoundBalance);

            _speechEngine.Initialize();
        }

        public void DisposeSpeechEngine()
        {
            // The null-conditional call makes a second call, or a call without initialization, do
            // nothing.
            _speechEngine?.Dispose();
            _speechEngine = null;
        }

        private void SpeakMarkerName()
        {
            var markerName = MetronomeMarkerViewModel?.MarkerName;
            // Whitespace-only or missing names are not spoken.
            if (_speechEngine != null && !string.IsNullOrWhiteSpace(markerName))
            {
                _speechEngine.Speak(markerName);
            }
        }

        #endregion

        #region Players

        /// <summary>
        /// Shows the player section in its stopped state.
        /// </summary>
        private void PrepareAudioPlayerButtons()
        {
            _isPlayerPlaying = false;
            BtnPlayStopPlayer.Image = StaticHelpers.GetIconFileNameForTheme("ic_play.png");
        }

        /// <summary>
        /// Opens the audio track at the marker's second; the length is known once the track is
        /// ready.
        /// </summary>
        private void PrepareAudioPlayer()
        {
            _audioPlayer = DependencyResolver.GetAudioPlayer();
            _audioPlayer.OnCurrentTrackReady += AudioPlayer_OnCurrentTrackReady;
            _audioPlayer.OnCurrentTrackEnded += Player_OnCurrentTrackEnded;
            _audioPlayer.SetCurrentTrackPath(MetronomeMarkerViewModel.SourceMetronome.AudioTrackFullPath);

            // This is read right after the path is set; AudioPlayer_OnCurrentTrackReady overwrites
            // it when the player reports the track as ready.
            TrackLength = _audioPlayer.CurrentTrackDurationSeconds;
            // Only the shown position starts at the marker; the player itself is moved only by
            // SeekTo.
            TrackPosition = MetronomeMarkerViewModel.MarkerPosition;
        }

        private void PrepareAudioTrackMetronomePlayer()
        {
            var metronome = MetronomeMarkerViewModel.SourceMetronome;
            // Sequences and settings are loaded from the database only when the metronome object
            // does not carry them yet.
            if (metronome.MetronomeSequences == null)
            {
                StaticValues.Database.SelectMetronomeSequences(metronome);
            }

            if (metronome.AudioTrackMetronomeSettings == null)
            {
                StaticValues.Database.SelectAudioTrackMetronomeSettings(metronome);
            }

            AudioTrackMetronomePlayer = DependencyResolver.LocalGetAudioTrackMetronomePlayer();
            AudioTrackMetronomePlayer.OnBarLooped += AudioTrackMetronomePlayer_OnBarLooped;
            AudioTrackMetronomePlayer.OnCurrentTrackEnded += Player_OnCurrentTrackEnded;

            // Sequences and settings are applied before the track path is set and playback is
            // initialized.
            AudioTrackMetronomeConfigurator.ConfigureSequences(AudioTrackMetronomePlayer, metronome.MetronomeSequences);
            AudioTrackMetronomeConfigurator.ConfigureSettings(AudioTrackMetronomePlayer, metronome.AudioTrackMetronomeSettings);
            // The marker is placed from the start of the track, so no count-in is played.
            AudioTrackMetronomePlayer.AudioTrackMetronomeSettings.CountInBars = 0;
            AudioTrackMetronomePlayer.AudioTrackPath = metronome.AudioTrackFullPath;
            AudioTrackMetronomePlayer.InitializePlayback();
        }

        private void ReleaseAudioPlayer()
        {
            if (_audioPlayer != null)
            {
                // Handlers are detached before disposal, so a late event cannot reach the dialog
                // after release.
                _audioPlayer.OnCurrentTrackReady -= AudioPlayer_OnCurrentTrackReady;
                _audioPlayer.OnCurrentTrackEnded -= Player_OnCurrentTrackEnded;
                _audioPlayer.Stop();
                _audioPlayer.Dispose();
                _audioPlayer = null;
            }

            // The flag is reset even when no player existed, so the play icon logic starts from
            // stopped.
            _isPlayerPlaying = false;
        }

        private void ReleaseAudioTrackMetronomePlayer()
        {
            if (AudioTrackMetronomePlayer != null)
            {
                AudioTrackMetronomePlayer.OnBarLooped -= AudioTrackMetronomePlayer_OnBarLooped;
                AudioTrackMetronomePlayer.OnCurrentTrackEnded -= Player_OnCurrentTrackEnded;
                AudioTrackMetronomePlayer.Dispose();
                AudioTrackMetronomePlayer = null;
            }

            _isPlayerPlaying = false;
        }

        private void PlayStop()
        {
            if (_isPlayerPlaying)
            {
                // Both calls are null-conditional, so whichever player exists is stopped.
                _audioPlayer?.Stop();
                AudioTrackMetronomePlayer?.Stop();
                _isPlayerPlaying = false;
            }
            else
            {
                _audioPlayer?.Play();
                AudioTrackMetronomePlayer?.Play();
                // With no player prepared, the flag stays false and the play icon remains.
                _isPlayerPlaying = _audioPlayer != null || AudioTrackMetronomePlayer != null;

                // The audio player reports no progress, so its position is polled while it plays.
                if (_audioPlayer != null)
                {
                    // The timer stops itself by returning false once playback is stopped or the
                    // player is released.
                    Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                    {
                        if (_audioPlayer == null || !_isPlayerPlaying)
                        {
                            return false;
                        }

                        TrackPosition = _audioPlayer.CurrentPlayerPositionSeconds;
                        return true;
                    });
                }
            }

            BtnPlayStopPlayer.Image = StaticHelpers.GetIconFileNameForTheme(_isPlayerPlaying ? "ic_stop.png" : "ic_play.png");
        }

        /// <summary>
        /// Moves the position within 1 and the track length, and moves the player with it.
        /// </summary>
        private void SeekTo(int position)
        {
            // With TrackLength 180, a target of 200 gives 180 and a target of 0 gives 1; with
            // TrackLength 0 every target gives 1.
            TrackPosition = Math.Max(1, Math.Min(position, TrackLength));

            if (_audioPlayer != null)
            {
                _audioPlayer.CurrentPlayerPositionSeconds = TrackPosition;
            }

            if (AudioTrackMetronomePlayer != null)
            {
                // In a metronome session the position is a bar number.
                AudioTrackMetronomePlayer.CurrentMetronomeBar = TrackPosition;
            }
        }

        private void AudioPlayer_OnCurrentTrackReady(object sender, string trackPath)
        {
            // If the player has already been released, the previous length is kept.
            TrackLength = _audioPlayer?.CurrentTrackDurationSeconds ?? TrackLength;
        }

        private void AudioTrackMetronomePlayer_OnBarLooped(object sender, EventArgs e)
        {
            // The bar-loop event advances the shown position bar by bar; the old value is kept if
            // the player is gone.
            TrackPosition = AudioTrackMetronomePlayer?.CurrentMetronomeBar ?? TrackPosition;
        }

        private void Player_OnCurrentTrackEnded(object sender, EventArgs e)
        {
            // The button image is UI state, so the update is posted to the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                _isPlayerPlaying = false;
                BtnPlayStopPlayer.Image = StaticHelpers.GetIconFileNameForTheme("ic_play.png");
            });
        }

        #endregion

        private async void BottomEntryFocused(object sender, FocusEventArgs e)
        {
            // On Android the dialog slides up by a third of its height so the name entry stays
            // above the keyboard.
            if (Device.RuntimePlatform == Device.Android)
            {
                // The slide is a 250 ms linear move that keeps the current horizontal offset.
                await this.TranslateTo(TranslationX, -Height / 3, 250, Easing.Linear);
            }
        }

        private async void BottomEntryUnfocused(object sender, FocusEventArgs e)
        {
            if (Device.RuntimePlatform == Device.Android)
            {
                // On unfocus the dialog returns to its resting vertical offset of 0.
                await this.TranslateTo(TranslationX, 0, 250, Easing.Linear);
            }
        }
    }
}
