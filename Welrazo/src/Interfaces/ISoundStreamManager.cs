/*
 * Disposable output stream for metronome audio, whose rendering engine is first set up with a PCM
 * mode. Samples are pushed as bytes or floats through Write or WriteAsync, and Play and Stop
 * control output, while read-only properties report bytes written, byte rate and sample rate.
 */
using Welrazo.Enums;
using System;
using System.Threading.Tasks;

namespace Welrazo.Interfaces
{
    public interface ISoundStreamManager : IDisposable
    {
        void InitializeRenderingEngine(SoundStreamPcmMode pcmMode);

        event EventHandler<int> OnTickPlayed;
        MetronomeSoundBalance SoundBalance { get; set; }
        int SoundVolumePercent { get; set; }
        double PlaybackSpeed { get; set; }
        long BytesWritten { get; }
        int PlayerByteRate { get; }
        int PlayerSampleRate { get; }

        void Play();
        void Stop();

        void Write(byte[] samples);
        void Write(float[] samples);
        /// <summary>
        /// These overloads pass a tick delay in samples and a current tick index along with the
        /// samples, while the plain overloads pass samples alone.
        /// </summary>
        void Write(byte[] samples, int tickDelaySamples, int currentMetronomeTick);
        void Write(float[] samples, int tickDelaySamples, int currentMetronomeTick);
        Task WriteAsync(byte[] samples);
        Task WriteAsync(float[] samples);
        Task WriteAsync(byte[] samples, int tickDelaySamples, int currentMetronomeTick);
        Task WriteAsync(float[] samples, int tickDelaySamples, int currentMetronomeTick);
    }
}
