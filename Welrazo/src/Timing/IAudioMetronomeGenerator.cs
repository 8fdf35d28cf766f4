/*
 * Renders a metronome model into two destination streams, one for metronome audio and one for
 * speech. It uses raw cowbell, accent and helper sound bytes and a marker reading offset, and
 * returns a result object asynchronously.
 */
using Welrazo.Enums;
using Welrazo.Models;
using Welrazo.MultilayerAudio.Models;
using System.IO;
using System.Threading.Tasks;

namespace Welrazo.Timing
{
    public interface IAudioMetronomeGenerator
    {
        Task<AudioMetronomeGeneratorOutputResult> RenderMetronome(Stream metronomeDestination, Stream speechDestination, MetronomeModel metronome, int metronomeMarkerReadingOffset, byte[] cowbellSoundSamples, byte[] accentSoundSamples, byte[] helperSoundSamples);
    }
}
