using System.Windows.Input;
using Welrazo.Enums;
using Welrazo.Helpers;
using Welrazo.Models;
using FormsHelper.Mvvm;
using Xamarin.Forms;

namespace Welrazo.ViewModels.PlaylistEditor
{
    /// <summary>
    /// One marker row of a metronome in the playlist editor, and the edited copy the marker
    /// dialog binds. The position is a bar number, or seconds for a plain audio track.
    /// </summary>
    public class MetronomeMarkerViewModel : ViewModelBase
    {
        #region Fields

        private int _markerPosition;
        private string _markerName;

        #endregion

        #region Properties

        public MetronomeMarkerModel Marker { get; }

        public MetronomeModel SourceMetronome { get; }

        public int MarkerPosition
        {
            get => _markerPosition;
            set
            {
                _markerPosition = value;
                OnPropertyChanged(nameof(MarkerPosition));
            }
        }

        public string MarkerName
        {
            get => _markerName;
            set
            {
                _markerName = value;
                OnPropertyChanged(nameof(MarkerName));
            }
        }

        public MetronomeType MetronomeType => SourceMetronome.MetronomeType;

        /// <summary>
        /// A plain audio track, whose markers are positioned in seconds.
        /// </summary>
        public bool IsAudioTrack => MetronomeType == MetronomeType.AudioTrack;

        public bool IsMetronomeAudioTrack => IsAudioTrack;

        /// <summary>
        /// An audio track played with sequences (practice loops included), whose markers are
        /// positioned in bars.
        /// </summary>
        public bool IsAudioTrackMetronome => MetronomeType == MetronomeType.AudioTrackMetronome || MetronomeType == MetronomeType.PracticeLoop;

        /// <summary>
        /// Audio positions are picked with a player; other markers take a typed bar number.
        /// </summary>
        public bool IsPositionPickedWithPlayer => IsAudioTrack || IsAudioTrackMetronome;

        public ICommand DeleteCommand { get; }

        #endregion

        #region Constructors

        public MetronomeMarkerViewModel(MetronomeMarkerModel marker, MetronomeModel sourceMetronome)
        {
            Marker = marker;
            SourceMetronome = sourceMetronome;
            _markerPosition = marker.BarNumber;
            _markerName = marker.Name;

            DeleteCommand = new DelegateCommand(Delete);
        }

        #endregion

        #region Methods

        /// <summary>
        /// A detached copy for the edit dialog, so cancelling leaves this row untouched.
        /// </summary>
        public MetronomeMarkerViewModel CopyForEdit()
        {
            return new MetronomeMarkerViewModel(Marker, SourceMetronome)
            {
                MarkerPosition = MarkerPosition,
                MarkerName = MarkerName
            };
        }

        public void ApplyEdit(MetronomeMarkerViewModel edited)
        {
            MarkerPosition = edited.MarkerPosition;
            MarkerName = edited.MarkerName;

            Marker.BarNumber = MarkerPosition;
            Marker.Name = MarkerName;
        }

        private void Delete(object obj)
        {
            MessagingCenter.Send(this, MessagingCenterMessageNames.OnPlaylistEditorMetronomeMarkerDeleted);
        }

        #endregion
    }
}
