/*
 * Backs one expandable metronome header in the playlist editor and switches it between a sequences
 * tab and a markers tab. LoadDetails reads the sequences and markers only when the model lacks
 * them. It then rebuilds both row collections, giving each sequence row the bar it starts on. The
 * Add and Remove methods change those collections and announce the counters and captions that
 * depend on them. LoadDetails must run before any Add or Remove, because the collections are null
 * until then. Taps on rows and on the audio-track settings are not handled here; they are posted
 * through MessagingCenter with the row or header as sender.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Welrazo.Enums;
using Welrazo.Helpers;
using Welrazo.Models;
using FormsHelper.Mvvm;
using Xamarin.Forms;

namespace Welrazo.ViewModels.PlaylistEditor
{
    /// <summary>
    /// One metronome of the edited playlist, shown by an ExpandableMetronomeHeader. Its sequences
    /// and markers are read from the database on the first expansion.
    /// </summary>
    public class MetronomeHeaderViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Setting it only notifies; expanding does not call LoadDetails by itself.
        /// </summary>
        private bool _isExpanded;
        private bool _isMarkedForSelection;
        /// <summary>
        /// Set in the constructor through the field, so the first value raises no change
        /// notifications.
        /// </summary>
        private MetronomeHeaderDetailsType _metronomeHeaderDetailsType;
        /// <summary>
        /// Null until LoadDetails; the caption properties allow for that, but AddSequence and
        /// RemoveSequence need the collection to exist.
        /// </summary>
        private ObservableCollection<MetronomeSequenceViewModel> _metronomeSequenceDetails;
        private ObservableCollection<MetronomeMarkerViewModel> _metronomeMarkerDetails;

        #endregion

        #region Properties

        public MetronomeModel MetronomeModel { get; }

        public string MetronomeName
        {
            get => MetronomeModel.Name;
            set
            {
                MetronomeModel.Name = value;

                // A blank name changes the model in memory but is not written to the database.
                if (!string.IsNullOrWhiteSpace(value))
                {
                    StaticValues.Database.UpdateMetronome(MetronomeModel);
                }

                OnPropertyChanged(nameof(MetronomeName));
            }
        }

        /// <summary>
        /// Comes from the model, so adding or removing rows here does not change it;
        /// RefreshDetailsState only re-announces it.
        /// </summary>
        public int MetronomeSequencesCount => MetronomeModel.SequenceCount;

        public MetronomeType MetronomeType => MetronomeModel.MetronomeType;

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                _isExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
            }
        }

        public bool IsMarkedForSelection
        {
            get => _isMarkedForSelection;
            set
            {
                _isMarkedForSelection = value;
                OnPropertyChanged(nameof(IsMarkedForSelection));
            }
        }

        /// <summary>
        /// The tab flags and both captions are computed from this value, so each one is announced
        /// again here.
        /// </summary>
        public MetronomeHeaderDetailsType MetronomeHeaderDetailsType
        {
            get => _metronomeHeaderDetailsType;
            set
            {
                _metronomeHeaderDetailsType = value;
                OnPropertyChanged(nameof(MetronomeHeaderDetailsType));
                OnPropertyChanged(nameof(IsSequencesButtonSelected));
                OnPropertyChanged(nameof(IsMarkersButtonSelected));
                OnPropertyChanged(nameof(HasNoSequencesCaptionVisible));
                OnPropertyChanged(nameof(HasNoMarkersCaptionVisible));
            }
        }

        public bool IsSequencesButtonSelected => MetronomeHeaderDetailsType == MetronomeHeaderDetailsType.Sequences;

        public bool IsMarkersButtonSelected => MetronomeHeaderDetailsType == MetronomeHeaderDetailsType.Markers;

        public ObservableCollection<MetronomeSequenceViewModel> MetronomeSequenceDetails
        {
            get => _metronomeSequenceDetails;
            private set
            {
                _metronomeSequenceDetails = value;
                OnPropertyChanged(nameof(MetronomeSequenceDetails));
            }
        }

        public ObservableCollection<MetronomeMarkerViewModel> MetronomeMarkerDetails
        {
            get => _metronomeMarkerDetails;
            private set
            {
                _metronomeMarkerDetails = value;
                OnPropertyChanged(nameof(MetronomeMarkerDetails));
            }
        }

        /// <summary>
        /// Also true before LoadDetails, when the collection is null, so an unloaded header on the
        /// sequences tab shows the empty caption.
        /// </summary>
        public bool HasNoSequencesCaptionVisible => IsSequencesButtonSelected && MetronomeSequenceDetails?.Any() != true;

        public bool HasNoMarkersCaptionVisible => IsMarkersButtonSelected && MetronomeMarkerDetails?.Any() != true;

        public ICommand SequencesTabTappedCommand { get; }

        public ICommand MarkersTabTappedCommand { get; }

        /// <summary>
        /// Runs with the tapped sequence or marker row; the editor opens the matching dialog.
        /// </summary>
        public ICommand DetailsRowTappedCommand { get; }

        public ICommand EditAudioTrackMetronomeSettingsTappedCommand { get; }

        #endregion

        #region Constructors

        public MetronomeHeaderViewModel(MetronomeModel metronome)
        {
            MetronomeModel = metronome;

            // Plain audio tracks have no sequences, so they open on their markers.
            _metronomeHeaderDetailsType = metronome.MetronomeType == MetronomeType.AudioTrack
                ? MetronomeHeaderDetailsType.Markers
                : MetronomeHeaderDetailsType.Sequences;

            // Switching tabs only changes which list is shown; nothing is reloaded from the
            // database.
            SequencesTabTappedCommand = new DelegateCommand(o => MetronomeHeaderDetailsType = MetronomeHeaderDetailsType.Sequences);
            MarkersTabTappedCommand = new DelegateCommand(o => MetronomeHeaderDetailsType = MetronomeHeaderDetailsType.Markers);
            DetailsRowTappedCommand = new DelegateCommand(DetailsRowTapped);
            // The header itself is the message sender, so the subscriber can tell which
            // metronome's settings were tapped.
            EditAudioTrackMetronomeSettingsTappedCommand = new DelegateCommand(
                o => MessagingCenter.Send(this, MessagingCenterMessageNames.OnPlaylistEditorAudioTrackMetronomeSettingsTapped));
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reads sequences and markers once, then builds the detail rows. Bars are numbered from 1
        /// and each sequence starts after the previous one's loops: loop counts 4, 2 and 3 start at
        /// bars 1, 5 and 7.
        /// </summary>
        public void LoadDetails()
        {
            // Null means never read; an empty list counts as loaded and is not read again.
            if (MetronomeModel.MetronomeSequences == null)
            {
                StaticValues.Database.SelectMetronomeSequences(MetronomeModel);
            }

            if (MetronomeModel.MetronomeMarkers == null)
            {
                StaticValues.Database.SelectMetronomeMarkers(MetronomeModel);
            }

            var sequences = new ObservableCollection<MetronomeSequenceViewModel>();
            var barNumber = 1;
            foreach (var sequence in MetronomeModel.MetronomeSequences)
            {
                sequences.Add(new MetronomeSequenceViewModel(sequence, MetronomeModel, barNumber));
                // The next sequence starts after this one's loop count, so a loop count of 0 gives
                // two rows the same bar.
                barNumber += sequence.LoopCount;
            }

            // Fresh collections are made on each call, so rows built earlier are dropped and the
            // setters re-announce both lists.
            MetronomeSequenceDetails = sequences;
            MetronomeMarkerDetails = new ObservableCollection<MetronomeMarkerViewModel>(
                MetronomeModel.MetronomeMarkers.Select(m => new MetronomeMarkerViewModel(m, MetronomeModel)));
            RefreshDetailsState();
        }

        /// <summary>
        /// Appends at the end without renumbering, so the row keeps whatever BarNumber it was built
        /// with.
        /// </summary>
        public void AddSequence(MetronomeSequenceViewModel sequence)
        {
            MetronomeSequenceDetails.Add(sequence);
            RefreshDetailsState();
        }

        /// <summary>
        /// Later rows move up, so all rows are renumbered: removing the 4-loop row from loop counts
        /// 4, 2, 3 puts the others at bars 1 and 3.
        /// </summary>
        public void RemoveSequence(MetronomeSequenceViewModel sequence)
        {
            MetronomeSequenceDetails.Remove(sequence);
            RefreshSequenceBarNumbers();
        }

        public void AddMarker(MetronomeMarkerViewModel marker)
        {
            MetronomeMarkerDetails.Add(marker);
            RefreshDetailsState();
        }

        /// <summary>
        /// Markers have no derived numbering, so only the counters and captions are announced
        /// again.
        /// </summary>
        public void RemoveMarker(MetronomeMarkerViewModel marker)
        {
            MetronomeMarkerDetails.Remove(marker);
            RefreshDetailsState();
        }

        /// <summary>
        /// Renumbers the sequence rows in their current order, with the same rule as loading.
        /// </summary>
        public void RefreshSequenceBarNumbers()
        {
            // Numbers follow the collection's current order, so this must run after any change to
            // that order.
            var barNumber = 1;
            foreach (var sequence in MetronomeSequenceDetails)
            {
                sequence.BarNumber = barNumber;
                barNumber += sequence.LoopCount;
            }

            RefreshDetailsState();
        }

        /// <summary>
        /// Announces the counters and captions that follow the detail collections.
        /// </summary>
        public void RefreshDetailsState()
        {
            OnPropertyChanged(nameof(MetronomeSequencesCount));
            OnPropertyChanged(nameof(MetronomeType));
            OnPropertyChanged(nameof(HasNoSequencesCaptionVisible));
            OnPropertyChanged(nameof(HasNoMarkersCaptionVisible));
        }

        /// <summary>
        /// The row is sent as the message sender, so subscribers get the exact row; a row of any
        /// other type is ignored.
        /// </summary>
        private void DetailsRowTapped(object row)
        {
            if (row is MetronomeSequenceViewModel sequence)
            {
                MessagingCenter.Send(sequence, MessagingCenterMessageNames.OnPlaylistEditorMetronomeSequenceTapped);
            }
            else if (row is MetronomeMarkerViewModel marker)
            {
                MessagingCenter.Send(marker, MessagingCenterMessageNames.OnPlaylistEditorMetronomeMarkerTapped);
            }
        }

        #endregion
    }
}
