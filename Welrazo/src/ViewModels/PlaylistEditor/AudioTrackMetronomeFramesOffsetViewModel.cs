/*
 * Lets the user shift an audio track against a generated metronome while previewing both together.
 * The constructor sets the starting state, builds the commands, then gets a player from the
 * resolver, subscribes to its bar-looped and track-ended events, configures it and initializes
 * playback. Transport commands move the player's CurrentMetronomeBar and copy it back into
 * TrackPosition, and the player's events push position and playing state the other way. Each
 * change to AudioTrackFramesOffset reaches the player's settings through the OnPropertyChanged
 * override, and the offset buttons are disabled while playing. DisposeAudioTrackMetronomePlayer
 * unsubscribes from and releases the player.
 */
using Welrazo.Enums;
using Welrazo.Helpers;
using Welrazo.MetronomeAudioTrack.Engine;
using Welrazo.Models;
using FormsHelper.Mvvm;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Welrazo.ViewModels.PlaylistEditor
{
    public class AudioTrackMetronomeFramesOffsetViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Frame offset between audio track and metronome; the buttons step it by 1000, and each
        /// change is copied into the player's settings.
        /// </summary>
        private int _audioTrackFramesOffset;

        /// <summary>
        /// Sum of LoopCount over all sequences, e.g. sequences with 4 and 8 loops give 12; an empty
        /// list gives 0.
        /// </summary>
        private int _trackLength;
        /// <summary>
        /// Current bar as shown to the UI; starts at 1 and is refreshed from the player's
        /// CurrentMetronomeBar after seeks and on player events.
        /// </summary>
        private int _trackPosition;
        private bool _isAudioTrackPlaying;

        /// <summary>
        /// Created in PrepareAudioTrackMetronomePlayer and set to null by
        /// DisposeAudioTrackMetronomePlayer, which is why several handlers check it for null first.
        /// </summary>
        private IAudioTrackMetronomePlayer _audioTrackMetronomePlayer;

        #endregion

        #region Properties

        public int AudioTrackFramesOffset
        {
            get { return _audioTrackFramesOffset; }
            set
            {
                _audioTrackFramesOffset = value;
                OnPropertyChanged(nameof(AudioTrackFramesOffset));
            }
        }

        public int TrackLength
        {
            get { return _trackLength; }
            set
            {
                _trackLength = value;
                OnPropertyChanged(nameof(TrackLength));
            }
        }

        public int TrackPosition
        {
            get { return _trackPosition; }
            set
            {
                _trackPosition = value;
                OnPropertyChanged(nameof(TrackPosition));
            }
        }

        public bool IsAudioTrackPlaying
        {
            get { return _isAudioTrackPlaying; }
            // Setting this also raises CanExecuteChanged on both offset commands through the
            // OnPropertyChanged override, so the buttons follow the playing state.
            set
            {
                _isAudioTrackPlaying = value;
                OnPropertyChanged(nameof(IsAudioTrackPlaying));
            }
        }

        public System.Windows.Input.ICommand SliderTappedCommand { get; set; }
        public System.Windows.Input.ICommand PlayerRewindCommand { get; set; }
        public System.Windows.Input.ICommand PlayerPlayStopCommand { get; set; }
        public System.Windows.Input.ICommand PlayerFastForwardCommand { get; set; }
        public System.Windows.Input.ICommand IncreaseFramesOffsetCommand { get; set; }
        public System.Windows.Input.ICommand DecreaseFramesOffsetCommand { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Fields are assigned directly instead of through the setters, so no notifications fire
        /// before the commands and player exist; SetupCommands must run before anything sets
        /// IsAudioTrackPlaying, because the override calls methods on the offset commands.
        /// </summary>
        public AudioTrackMetronomeFramesOffsetViewModel(List<MetronomeSequenceModel> metronomeSequences,
            string audioTrackPath, int audioTrackFramesOffset, int audioTrackVolume, int metronomeVolume,
            MetronomeSoundBalance audioTrackBalance, MetronomeSoundBalance metronomeBalance, bool isLooped)
        {
            _audioTrackFramesOffset = audioTrackFramesOffset;

            _trackPosition = 1;
            _trackLength = metronomeSequences.Sum(s => s.LoopCount);
            _isAudioTrackPlaying = false;

            SetupCommands();

            PrepareAudioTrackMetronomePlayer(audioTrackPath, metronomeSequences, audioTrackVolume, metronomeVolume,
                audioTrackBalance, metronomeBalance, isLooped);
        }

        #endregion

        #region Base methods overriding

        public override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (propertyName == nameof(AudioTrackFramesOffset))
            {
                // The player is null before setup and after disposal; the offset then lives only
                // in the field, and setup copies it into the player's settings.
                if (_audioTrackMetronomePlayer != null)
                {
                    _audioTrackMetronomePlayer.AudioTrackMetronomeSettings.AudioTrackFramesOffset =
                        AudioTrackFramesOffset;
                }
            }

            // The casts rely on SetupCommands having created both offset commands as
            // DelegateCommand.
            if (propertyName == nameof(IsAudioTrackPlaying))
            {
                ((DelegateCommand)IncreaseFramesOffsetCommand).RaiseCanExecuteChanged();
                ((DelegateCommand)DecreaseFramesOffsetCommand).RaiseCanExecuteChanged();
            }

            base.OnPropertyChanged(propertyName);
        }

        #endregion

        #region Private methods

        private void SetupCommands()
        {
            SliderTappedCommand = new DelegateCommand(method: SliderTapped);
            PlayerRewindCommand = new DelegateCommand(method: PlayerRewind);
            PlayerPlayStopCommand = new DelegateCommand(method: PlayerPlayStop);
            PlayerFastForwardCommand = new DelegateCommand(method: PlayerFastForward);
            // Both offset commands report CanExecute false during playback; their handlers check
            // the flag again before changing anything.
            DecreaseFramesOffsetCommand = new DelegateCommand(method: DecreaseFramesOffset,
                canExecute: (a) =>
                {
                    return !IsAudioTrackPlaying;
                });
            IncreaseFramesOffsetCommand = new DelegateCommand(method: IncreaseFramesOffset,
                canExecute: (a) =>
                {
                    return !IsAudioTrackPlaying;
                });
        }

        private void PrepareAudioTrackMetronomePlayer(string audioTrackPath, List<MetronomeSequenceModel> metronomeSequences,
            int audioTrackVolume, int metronomeVolume, MetronomeSoundBalance audioTrackBalance,
            MetronomeSoundBalance metronomeBalance, bool isLooped)
        {
            // Handlers are attached before configuration, and DisposeAudioTrackMetronomePlayer
            // removes these same two.
            _audioTrackMetronomePlayer = DependencyResolver.LocalGetAudioTrackMetronomePlayer();

            _audioTrackMetronomePlayer.OnBarLooped += AudioTrackMetronomePlayer_OnBarLooped;
            _audioTrackMetronomePlayer.OnCurrentTrackEnded += AudioTrackMetronomePlayer_OnCurrentTrackEnded;

            // Sequences are configured first, then every setting and the audio path are assigned,
            // and InitializePlayback comes last, after all of them are in place.
            AudioTrackMetronomeConfigurator.ConfigureSequences(_audioTrackMetronomePlayer, metronomeSequences);
            _audioTrackMetronomePlayer.AudioTrackMetronomeSettings.AudioTrackFramesOffset = _audioTrackFramesOffset;
            _audioTrackMetronomePlayer.AudioTrackMetronomeSettings.AudioTrackVolume = audioTrackVolume;
            _audioTrackMetronomePlayer.AudioTrackMetronomeSettings.MetronomeVolume = metronomeVolume;
            _audioTrackMetronomePlayer.AudioTrackMetronomeSettings.AudioTrackBalance = audioTrackBalance;
            _audioTrackMetronomePlayer.AudioTrackMetronomeSettings.MetronomeSoundBalance = metronomeBalance;
            _audioTrackMetronomePlayer.AudioTrackMetronomeSettings.IsLooped = isLooped;
            _audioTrackMetronomePlayer.AudioTrackMetronomeSettings.CountInBars = 0; // we are not using CountIn here

            _audioTrackMetronomePlayer.AudioTrackPath = audioTrackPath;
            _audioTrackMetronomePlayer.InitializePlayback();
        }

        /// <summary>
        /// Converts the tapped value to a bar number and seeks the player to it; if the value is a
        /// double, Convert.ToInt32 rounds halves to even, e.g. 6.5 gives 6 and 7.5 gives 8.
        /// </summary>
        private void SliderTapped(object tappedPosition)
        {
            int result = Convert.ToInt32(tappedPosition);
            TrackPosition = result;
            _audioTrackMetronomePlayer.CurrentMetronomeBar = result;
        }

        /// <summary>
        /// Subtracts FastForwardRewindAmount from the player's bar and then reads the bar back, so
        /// TrackPosition shows whatever value the player keeps.
        /// </summary>
        private void PlayerRewind(object obj)
        {
            if (_audioTrackMetronomePlayer != null)
            {
                _audioTrackMetronomePlayer.CurrentMetronomeBar -=
                    StaticValues.Settings.FastForwardRewindAmount;
                TrackPosition = _audioTrackMetronomePlayer.CurrentMetronomeBar;
            }
        }

        private void PlayerPlayStop(object obj)
        {
            // Branches on the stored flag, not on a query to the player; the setter afterwards
            // re-evaluates the offset buttons.
            if (!_isAudioTrackPlaying)
            {
                _audioTrackMetronomePlayer.Play();
                IsAudioTrackPlaying = true;
            }
            else
            {
                _audioTrackMetronomePlayer?.Stop();
                IsAudioTrackPlaying = false;
            }
        }

        private void PlayerFastForward(object obj)
        {
            if (_audioTrackMetronomePlayer != null)
            {
                _audioTrackMetronomePlayer.CurrentMetronomeBar +=
                    StaticValues.Settings.FastForwardRewindAmount;
                TrackPosition = _audioTrackMetronomePlayer.CurrentMetronomeBar;
            }
        }

        /// <summary>
        /// Each press moves the offset by 1000 frames, e.g. 0 becomes -1000; the setter forwards
        /// the new value to the player.
        /// </summary>
        private void DecreaseFramesOffset(object obj)
        {
            if (!IsAudioTrackPlaying)
            {
                AudioTrackFramesOffset -= 1000;
            }
        }

        private void IncreaseFramesOffset(object obj)
        {
            if (!IsAudioTrackPlaying)
            {
                AudioTrackFramesOffset += 1000;
            }
        }

        private void AudioTrackMetronomePlayer_OnBarLooped(object sender, EventArgs e)
        {
            TrackPosition = _audioTrackMetronomePlayer.CurrentMetronomeBar;
        }

        /// <summary>
        /// Clearing the flag re-enables the offset buttons, and the final bar is copied into
        /// TrackPosition.
        /// </summary>
        private void AudioTrackMetronomePlayer_OnCurrentTrackEnded(object sender, EventArgs e)
        {
            IsAudioTrackPlaying = false;
            TrackPosition = _audioTrackMetronomePlayer.CurrentMetronomeBar;
        }

        /// <summary>
        /// Handlers are removed before Dispose, and the field is then nulled, so a second call does
        /// nothing and the null checks elsewhere skip the player.
        /// </summary>
        public void DisposeAudioTrackMetronomePlayer()
        {
            if (_audioTrackMetronomePlayer != null)
            {
                _audioTrackMetronomePlayer.OnBarLooped -= AudioTrackMetronomePlayer_OnBarLooped;
                _audioTrackMetronomePlayer.OnCurrentTrackEnded -= AudioTrackMetronomePlayer_OnCurrentTrackEnded;
            }

            _audioTrackMetronomePlayer?.Dispose();
            _audioTrackMetronomePlayer = null;
        }

        #endregion
    }
}
