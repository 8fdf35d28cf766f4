using System.Windows.Input;
using Welrazo.Helpers;
using Welrazo.Models;
using FormsHelper.Mvvm;
using Xamarin.Forms;

namespace Welrazo.ViewModels.PlaylistEditor
{
    /// <summary>
    /// One sequence row of a metronome in the playlist editor, and the edited copy the sequence
    /// dialog binds. Values are held here and written to the model only by ApplyTo.
    /// </summary>
    public class MetronomeSequenceViewModel : ViewModelBase
    {
        /// <summary>
        /// Loop counts above this value read as infinite; infinite is stored as
        /// CrossPlatformConstants.InfiniteLoopsCodeValue.
        /// </summary>
        private const int InfiniteLoopCountThreshold = 999;

        #region Fields

        private int _barNumber;
        private int _tempo;
        private int _meterNumerator;
        private int _meterDenominator;
        private string _beatPattern;
        private int _loopCount;
        private bool _isInfinite;

        #endregion

        #region Properties

        public MetronomeSequenceModel Sequence { get; }

        public MetronomeModel SourceMetronome { get; }

        public int BarNumber
        {
            get => _barNumber;
            set
            {
                _barNumber = value;
                OnPropertyChanged(nameof(BarNumber));
                OnPropertyChanged(nameof(RepeatUntil));
            }
        }

        public int Tempo
        {
            get => _tempo;
            set
            {
                _tempo = value;
                OnPropertyChanged(nameof(Tempo));
            }
        }

        public int MeterNumerator
        {
            get => _meterNumerator;
            set
            {
                _meterNumerator = value;
                OnPropertyChanged(nameof(MeterNumerator));
            }
        }

        public int MeterDenominator
        {
            get => _meterDenominator;
            set
            {
                _meterDenominator = value;
                OnPropertyChanged(nameof(MeterDenominator));
            }
        }

        public string BeatPattern
        {
            get => _beatPattern;
            set
            {
                _beatPattern = value;
                OnPropertyChanged(nameof(BeatPattern));
            }
        }

        public int LoopCount
        {
            get => _loopCount;
            set
            {
                _loopCount = value;
                OnPropertyChanged(nameof(LoopCount));
                OnPropertyChanged(nameof(RepeatUntil));
            }
        }

        /// <summary>
        /// The bar this sequence repeats until, one past its last bar: BarNumber 5 with 3 loops
        /// gives 8. Setting it changes the loop count.
        /// </summary>
        public int RepeatUntil
        {
            get => BarNumber + LoopCount;
            set => LoopCount = value - BarNumber;
        }

        public bool IsInfinite
        {
            get => _isInfinite;
            set
            {
                _isInfinite = value;
                OnPropertyChanged(nameof(IsInfinite));
                OnPropertyChanged(nameof(RepeatUntilFontColor));
            }
        }

        /// <summary>
        /// The loop fields are dimmed while the sequence loops forever.
        /// </summary>
        public Color RepeatUntilFontColor =>
            (Color)Application.Current.Resources[IsInfinite ? "SecondaryText" : "FontWhite"];

        public ICommand DeleteCommand { get; }

        #endregion

        #region Constructors

        public MetronomeSequenceViewModel(MetronomeSequenceModel sequence, MetronomeModel sourceMetronome, int barNumber)
        {
            Sequence = sequence;
            SourceMetronome = sourceMetronome;

            _barNumber = barNumber;
            _tempo = sequence.Tempo;
            _meterNumerator = sequence.MeterNumerator;
            _meterDenominator = sequence.MeterDenominator;
            _beatPattern = sequence.BeatPattern;
            _loopCount = sequence.LoopCount;
            _isInfinite = sequence.LoopCount > InfiniteLoopCountThreshold;

            DeleteCommand = new DelegateCommand(Delete);
        }

        #endregion

        #region Methods

        /// <summary>
        /// A detached copy for the edit dialog, so cancelling leaves this row untouched.
        /// </summary>
        public MetronomeSequenceViewModel CopyForEdit()
        {
            return new MetronomeSequenceViewModel(Sequence, SourceMetronome, BarNumber)
            {
                Tempo = Tempo,
                MeterNumerator = MeterNumerator,
                MeterDenominator = MeterDenominator,
                BeatPattern = BeatPattern,
                LoopCount = LoopCount,
                IsInfinite = IsInfinite
            };
        }

        /// <summary>
        /// Takes the edited values of a copy and writes them to the model. Infinite is stored as
        /// CrossPlatformConstants.InfiniteLoopsCodeValue and any count below 1 becomes 1.
        /// </summary>
        public void ApplyEdit(MetronomeSequenceViewModel edited)
        {
            Tempo = edited.Tempo;
            MeterNumerator = edited.MeterNumerator;
            MeterDenominator = edited.MeterDenominator;
            BeatPattern = edited.BeatPattern;
            IsInfinite = edited.IsInfinite;
            LoopCount = System.Math.Max(edited.IsInfinite ? CrossPlatformConstants.InfiniteLoopsCodeValue : edited.LoopCount, 1);

            Sequence.Tempo = Tempo;
            Sequence.MeterNumerator = MeterNumerator;
            Sequence.MeterDenominator = MeterDenominator;
            Sequence.BeatPattern = BeatPattern;
            Sequence.LoopCount = LoopCount;
        }

        private void Delete(object obj)
        {
            MessagingCenter.Send(this, MessagingCenterMessageNames.OnPlaylistEditorMetronomeSequenceDeleted);
        }

        #endregion
    }
}
