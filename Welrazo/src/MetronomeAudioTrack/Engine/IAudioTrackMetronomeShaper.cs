/*
 * Changes volume over time on an IAudioTrackMetronomePlayer: one call plays with a fade-in to
 * separate track and metronome volume targets, and the other starts a fade-out. Durations are
 * unsigned milliseconds.
 */
using System.Threading.Tasks;

namespace Welrazo.MetronomeAudioTrack.Engine
{
    public interface IAudioTrackMetronomeShaper
    {
        Task PlayWithFadeIn(IAudioTrackMetronomePlayer audioTrackMetronomePlayer, uint durationMilliseconds, int targetAudioTrackVolume, int targetMetronomeVolume);
        Task StartFadeOut(IAudioTrackMetronomePlayer audioTrackMetronomePlayer, uint durationMilliseconds);
    }
}
