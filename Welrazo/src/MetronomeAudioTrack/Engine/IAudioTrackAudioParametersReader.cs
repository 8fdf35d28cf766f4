/*
 * Reads AudioTrackAudioParameters for the audio file at the given path.
 */
using Welrazo.MetronomeAudioTrack.Models;

namespace Welrazo.MetronomeAudioTrack.Engine
{
    public interface IAudioTrackAudioParametersReader
    {
        AudioTrackAudioParameters ReadAudioParameters(string filePath);
    }
}
