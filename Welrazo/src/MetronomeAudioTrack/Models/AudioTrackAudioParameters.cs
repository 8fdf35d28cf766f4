/*
 * Immutable description of a track's audio format. The default value has zero numbers and a null
 * FileType, and readers return it for blank or unknown paths.
 */
namespace Welrazo.MetronomeAudioTrack.Models
{
  public readonly struct AudioTrackAudioParameters
  {
    public int FrameRate { get; }
    public int BitDepth { get; }
    public int ChannelCount { get; }
    public string FileType { get; }

    public AudioTrackAudioParameters(int frameRate, int bitDepth, int channelCount, string fileType)
    {
      FrameRate = frameRate;
      BitDepth = bitDepth;
      ChannelCount = channelCount;
      FileType = fileType;
    }
  }
}
