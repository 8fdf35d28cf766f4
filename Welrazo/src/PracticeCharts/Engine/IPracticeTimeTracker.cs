/*
 * Tracks practice time either for a metronome at a given tempo or for an audio track, until
 * StopTracking. NotifyTempoChange passes a new tempo.
 */
using Welrazo.Models;
using Welrazo.MultilayerAudio.Models;

namespace Welrazo.PracticeCharts.Engine
{
    public interface IPracticeTimeTracker
    {
        void StartTrackingMetronome(int tempo);

        void StartTrackingAudioTrack();

        void StopTracking();

        void NotifyTempoChange(int tempo);
    }
}
