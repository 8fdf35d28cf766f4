/*
 * Disposable decoder that reports its frame count and frame size, seeks to a sample position, and
 * reads samples into a byte or float buffer at an index, returning an int.
 */
using System;

namespace Welrazo.MetronomeAudioTrack.Engine
{
    public interface IAudioDecoder : IDisposable
    {
        long AudioFramesCount { get; }
        int FrameSize { get; }

        void Seek(long targetSamplePosition);
        int ReadSamples(byte[] buffer, int index, int count);
        int ReadSamples(float[] buffer, int index, int count);
    }
}
