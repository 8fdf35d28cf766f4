/*
 * Declares a disposable metronome contract with meter, tempo and beat-pattern settings, a working
 * flag, a bar-looped event, one start/stop method and inherited diode-lighting members.
 */
using System;

using Welrazo.Timing;

namespace Welrazo.Timing
{
    public interface IMetronome : IDisposable, IMetronomeDiodeLighter
    {
        #region Attributes

        bool IsWorking { get; }

        int MeterDenominator { get; set; }
        int MeterNumerator { get; set; }
        int Tempo { get; set; }

        string BeatPattern { get; set; }

        #endregion

        #region Events

        event EventHandler OnBarLooped;

        #endregion

        #region Methods

        void StartStopMetronome();

        #endregion
    }
}
