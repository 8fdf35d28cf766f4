/*
 * One metronome sequence: tempo, time signature as numerator and denominator, a beat pattern
 * string, its position among the sequences, and a loop count.
 */
namespace Welrazo.PracticeLoops.Models.MetronomeSequences
{
    public sealed class PracticeLoopsMetronomeSequence
    {
        #region Properties

        public int Tempo { get; set; }

        public int MeterNumerator { get; set; }

        public int MeterDenominator { get; set; }

        public string BeatPattern { get; set; }

        public int SequencePosition { get; set; }

        public int LoopCount { get; set; }

        #endregion
    }
}
