/*
 * A named marker placed at a bar number of the metronome.
 */
namespace Welrazo.PracticeLoops.Models.MetronomeSequences
{
    public sealed class PracticeLoopsMetronomeMarker
    {
        #region Properties

        public int BarNumber { get; set; }

        public string Name { get; set; }

        #endregion
    }
}
