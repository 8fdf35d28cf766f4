/*
 * Sealed holder for rendered speech audio: the raw bytes plus the sample rate, channel count and
 * bit depth needed to read them.
 */
namespace Shared.PlatformComponents.TextToSpeech.Models
{
    public sealed class RenderedUtteranceData
    {
        public int SampleRate { get; set; }
        public int ChannelCount { get; set; }
        public int BitDepth { get; set; }
        public byte[] UtteranceBuffer { get; set; }
    }
}
