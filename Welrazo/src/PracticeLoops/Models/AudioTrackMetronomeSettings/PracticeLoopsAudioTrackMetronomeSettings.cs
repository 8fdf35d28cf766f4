/*
 * Holds per-loop playback settings for an audio track and its metronome: looping, count-in bars, a
 * frame offset and two integer volumes. The loop details mapper fills it.
 */
namespace Welrazo.PracticeLoops.Models.AudioTrackMetronomeSettings
{
    public sealed class PracticeLoopsAudioTrackMetronomeSettings
    {
        #region Properties

        public bool IsLooped { get; set; }

        public int CountInBars { get; set; }

        public int AudioTrackFramesOffset { get; set; }

        public int AudioTrackVolume { get; set; }

        public int MetronomeVolume { get; set; }

        #endregion
    }
}
