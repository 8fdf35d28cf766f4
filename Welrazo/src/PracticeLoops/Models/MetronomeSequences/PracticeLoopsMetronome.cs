/*
 * A loop's metronome: its list of sequences and its bar markers. The details mapper always sets
 * both lists, leaving them empty when there is no data.
 */
using System.Collections.Generic;

namespace Welrazo.PracticeLoops.Models.MetronomeSequences
{
    public sealed class PracticeLoopsMetronome
    {
        #region Properties

        public List<PracticeLoopsMetronomeSequence> MetronomeSequences { get; set; }

        public List<PracticeLoopsMetronomeMarker> MetronomeMarkers { get; set; }

        #endregion
    }
}
