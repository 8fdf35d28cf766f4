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
    public class MetronomeSequenceViewModel : MetronomeSequenceValuesViewModel
    {
        /// <summary>
        /// Loop counts above this value read as infinite; infinite is stored as
        /// CrossPlatformConstants.InfiniteLoopsCodeValue.
        /// </summary>
        private const int InfiniteLoopCountThreshold = 999;

        #region Properties

        public MetronomeSequenceModel Sequence { get; }

        public MetronomeModel SourceMetronome { get; }

        public ICommand DeleteCommand { get; }

        #endregion

        #region Constructors

        public MetronomeSequenceViewModel(MetronomeSequenceModel sequence, MetronomeModel sourceMetronome, int barNumber)
        {
            Sequence = sequence;
            SourceMetronome = sourceMetronome;

            BarNumber = barNumber;
            Tempo = sequence.Tempo;
            MeterNumerator = sequence.MeterNumerator;
            MeterDenominator = sequence.MeterDenominator;
            BeatPattern = sequence.BeatPattern;
            LoopCount = sequence.LoopCount;
            IsInfinite = sequence.LoopCount > InfiniteLoopCountThreshold;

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
            // A pattern that no longer fits the meter is rebuilt for it.
            BeatPattern = !string.IsNullOrEmpty(edited.BeatPattern) && StaticHelpers.IsBeatPatternCorrect(edited.BeatPattern, MeterNumerator)
                ? edited.BeatPattern
                : StaticHelpers.CreateStandardBeatPattern(MeterNumerator, MeterDenominator);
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
