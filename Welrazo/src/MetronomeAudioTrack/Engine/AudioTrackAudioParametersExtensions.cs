/*
 * Checks whether a track's format can be played: only 44100 Hz stereo, as 16-bit WAV or 32-bit
 * MP3, passes, and MP3 is flagged for float conversion. A LOOP or default parameter set fails
 * because its frame rate is 0.
 */
using Welrazo.MetronomeAudioTrack.Models;

namespace Welrazo.MetronomeAudioTrack.Engine
{
  public static class AudioTrackAudioParametersExtensions
  {
    public static bool IsSupported(this AudioTrackAudioParameters audioTrackAudioParameters)
    {
      return audioTrackAudioParameters.FrameRate == 44100
        && audioTrackAudioParameters.ChannelCount == 2
        && ((audioTrackAudioParameters.FileType == "WAV" && audioTrackAudioParameters.BitDepth == 16)
          || (audioTrackAudioParameters.FileType == "MP3" && audioTrackAudioParameters.BitDepth == 32));
    }

    public static bool ShouldConvertToFloat(this AudioTrackAudioParameters audioTrackAudioParameters)
    {
      return audioTrackAudioParameters.FileType == "MP3";
    }
  }
}
