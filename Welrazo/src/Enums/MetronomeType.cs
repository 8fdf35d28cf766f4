/*
 * Lists the metronome kinds: plain, audio track, audio track with metronome, or practice loop.
 */
namespace Welrazo.Enums
{
    public enum MetronomeType
    {
        Metronome, 
        AudioTrack, 
        AudioTrackMetronome, 
        PracticeLoop
    }
}
