using System;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Welrazo.Enums;
using Welrazo.Helpers;
using Welrazo.Interfaces;
using Welrazo.Models;
using Welrazo.Strings;
using FormsHelper.Controls;
using FormsHelper.Mvvm;
using Xamarin.Forms;

namespace Welrazo.ViewModels.PlaylistEditing
{
    /// <summary>
    /// One row of an expanded metronome group: a sequence or a marker (the row template binds the
    /// values of both, so the other kind reads as empty). A marker copy made for
    /// editing an audio-track marker carries an audio player, so the position can be picked by
    /// ear; ReleaseAudioPlayer frees it.
    /// </summary>
    public class MetronomeListItemViewModel : ViewModelBase
    {
        #region Fields

        private readonly MetronomeListGroupViewModel _group;

        private int _barNumber;
        private int _trackLength;
        private int _trackPosition;

        private IAudioPlayer _audioPlayer;
        private bool _isAudioPlayerPlaying;

        #endregion

        #region Properties

        public MetronomeSequenceModel Sequence { get; }

        public MetronomeMarkerModel Marker { get; }

        public bool IsContainingMarker => Marker != null;

        /// <summary>
        /// A row not stored yet has no database id.
        /// </summary>
        public bool IsNewRecord => (Sequence?.Id ?? Marker.Id) == 0;

        /// <summary>
        /// A plain audio track, whose marker positions are seconds.
        /// </summary>
        public bool IsAudioTrack => _group.MetronomeModel.MetronomeType == MetronomeType.AudioTrack;

        public string DialogTitle => AppResources.BtnEditMetronomeMarker;

        public int BarNumber
        {
            get => _barNumber;
            set => StoreAndNotify(() => _barNumber = value);
        }

        public int Tempo
        {
            get => Sequence?.Tempo ?? 0;
            set => StoreAndNotify(() => Sequence.Tempo = value);
        }

        public int MeterNumerator
        {
            get => Sequence?.MeterNumerator ?? 0;
            set => StoreAndNotify(() => Sequence.MeterNumerator = value);
        }

        public int MeterDenominator
        {
            get => Sequence?.MeterDenominator ?? 0;
            set => StoreAndNotify(() => Sequence.MeterDenominator = value);
        }

        public string BeatPattern
        {
            get => Sequence.BeatPattern;
            set => StoreAndNotify(() => Sequence.BeatPattern = value);
        }

        public int LoopCount
        {
            get => Sequence?.LoopCount ?? 0;
            set => StoreAndNotify(() => Sequence.LoopCount = value);
        }

        public string MarkerName
        {
            get => Marker?.Name;
            set => StoreAndNotify(() => Marker.Name = value);
        }

        /// <summary>
        /// A bar number, or seconds for a plain audio track.
        /// </summary>
        public int MarkerPosition
        {
            get => Marker?.BarNumber ?? 0;
            set => StoreAndNotify(() => Marker.BarNumber = value);
        }

        public int TrackLength
        {
            get => _trackLength;
            set => StoreAndNotify(() => _trackLength = value);
        }

        public int TrackPosition
        {
            get => _trackPosition;
            set => StoreAndNotify(() => _trackPosition = value);
        }

        public ICommand DeleteCommand { get; }
        public ICommand SliderTappedCommand { get; }
        public ICommand PlayerRewindCommand { get; }
        public ICommand PlayerPlayCommand { get; }
        public ICommand PlayerForwardCommand { get; }
        public ICommand SetMarkerForAudioTrackCommand { get; }
        public ICommand CurrentPositionTappedCommand { get; }

        #endregion

        #region Constructors

        public MetronomeListItemViewModel(MetronomeSequenceModel sequence, MetronomeListGroupViewModel group)
        {
            Sequence = sequence;
            _group = group;
            DeleteCommand = new DelegateCommand(DeleteSequence);
        }

        /// <summary>
        /// With hasAudioPlayer set, an audio-track marker gets a player opened at its position.
        /// </summary>
        public MetronomeListItemViewModel(MetronomeMarkerModel marker, MetronomeListGroupViewModel group, bool hasAudioPlayer)
        {
            Marker = marker;
            _group = group;
            _barNumber = marker.BarNumber;
            DeleteCommand = new DelegateCommand(DeleteMarker);

            SliderTappedCommand = new DelegateCommand(p => SeekTo(Convert.ToInt32(p)));
            PlayerRewindCommand = new DelegateCommand(p => SeekTo(TrackPosition - StaticValues.Settings.FastForwardRewindAmount));
            PlayerForwardCommand = new DelegateCommand(p => SeekTo(TrackPosition + StaticValues.Settings.FastForwardRewindAmount));
            PlayerPlayCommand = new DelegateCommand(PlayStop);
            SetMarkerForAudioTrackCommand = new DelegateCommand(p => MarkerPosition = TrackPosition);
            CurrentPositionTappedCommand = new DelegateCommand(p => SeekTo(MarkerPosition));

            if (hasAudioPlayer && IsAudioTrack)
            {
                PrepareAudioPlayer();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Stores a property's value, then tells the bindings the property changed.
        /// </summary>
        private void StoreAndNotify(Action store, [CallerMemberName] string propertyName = null)
        {
            store();
            OnPropertyChanged(propertyName);
        }

        /// <summary>
        /// A marker copy detached from the stored marker, so the dialog's edits touch nothing until
        /// OK copies them back.
        /// </summary>
        public MetronomeListItemViewModel CopyForEdit()
        {
            var markerCopy = new MetronomeMarkerModel { Id = Marker.Id, BarNumber = Marker.BarNumber, Name = Marker.Name };
            return new MetronomeListItemViewModel(markerCopy, _group, true);
        }

        public void ReleaseAudioPlayer()
        {
            if (_audioPlayer != null)
            {
                _audioPlayer.OnCurrentTrackReady -= AudioPlayer_OnCurrentTrackReady;
                _audioPlayer.OnCurrentTrackEnded -= AudioPlayer_OnCurrentTrackEnded;
                _audioPlayer.Stop();
                _audioPlayer.Dispose();
                _audioPlayer = null;
            }

            _isAudioPlayerPlaying = false;
        }

        private void PrepareAudioPlayer()
        {
            _audioPlayer = DependencyResolver.GetAudioPlayer();
            _audioPlayer.OnCurrentTrackReady += AudioPlayer_OnCurrentTrackReady;
            _audioPlayer.OnCurrentTrackEnded += AudioPlayer_OnCurrentTrackEnded;
            _audioPlayer.SetCurrentTrackPath(_group.MetronomeModel.AudioTrackFullPath);

            TrackLength = _audioPlayer.CurrentTrackDurationSeconds;
            TrackPosition = MarkerPosition;
        }

        /// <summary>
        /// The parameter is the play button, whose image follows the player state.
        /// </summary>
        private void PlayStop(object playButton)
        {
            if (_audioPlayer == null)
            {
                return;
            }

            if (_isAudioPlayerPlaying)
            {
                _audioPlayer.Stop();
                _isAudioPlayerPlaying = false;
            }
            else
            {
                _audioPlayer.CurrentPlayerPositionSeconds = TrackPosition;
                _audioPlayer.Play();
                _isAudioPlayerPlaying = true;

                // The player reports no progress, so its position is polled while it plays.
                Device.StartTimer(TimeSpan.FromSeconds(1), () =>
                {
                    if (_audioPlayer == null || !_isAudioPlayerPlaying)
                    {
                        return false;
                    }

                    TrackPosition = _audioPlayer.CurrentPlayerPositionSeconds;
                    return true;
                });
            }

            if (playButton is AnimatedButton button)
            {
                button.Image = StaticHelpers.GetIconFileNameForTheme(_isAudioPlayerPlaying ? "ic_stop.png" : "ic_play.png");
            }
        }

        private void SeekTo(int position)
        {
            TrackPosition = Math.Max(1, Math.Min(position, TrackLength));

            if (_audioPlayer != null)
            {
                _audioPlayer.CurrentPlayerPositionSeconds = TrackPosition;
            }
        }

        private void AudioPlayer_OnCurrentTrackReady(object sender, string trackPath)
        {
            TrackLength = _audioPlayer?.CurrentTrackDurationSeconds ?? TrackLength;
        }

        private void AudioPlayer_OnCurrentTrackEnded(object sender, EventArgs e)
        {
            _isAudioPlayerPlaying = false;
        }

        /// <summary>
        /// Removes the sequence from the database, the metronome and the group, then renumbers the
        /// remaining rows.
        /// </summary>
        private void DeleteSequence(object obj)
        {
            StaticValues.Database.DeleteMetronomeSequence(Sequence);
            _group.MetronomeSequences.Remove(Sequence);
            _group.Remove(this);
            _group.MetronomeSequencesCount--;
            StaticValues.Database.UpdateMetronome(_group.MetronomeModel);
            _group.RefreshSequenceBarNumbers();
        }

        private void DeleteMarker(object obj)
        {
            StaticValues.Database.DeleteMetronomeMarker(Marker);
            _group.MetronomeMarkers.Remove(Marker);
            _group.Remove(this);
        }

        #endregion
    }
}
