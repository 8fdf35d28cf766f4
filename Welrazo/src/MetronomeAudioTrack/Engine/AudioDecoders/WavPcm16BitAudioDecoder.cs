/*
 * Reads a 16-bit PCM WAV file by skipping a fixed 44-byte header and serves the data as raw bytes
 * or as floats scaled to about -1..1. Like the MP3 decoder, a negative Seek owes silence that
 * ReadSamples plays out before real data, and reads at the end return silence and 0. The float
 * path goes through ReadSamplesImpl, which converts little-endian 16-bit samples through a scratch
 * byte buffer that is reused between calls.
 */
namespace Welrazo.MetronomeAudioTrack.Engine.AudioDecoders
{
    using Welrazo.Helpers;
    using System;
    using System.IO;

    public class WavPcm16BitAudioDecoder : IAudioDecoder, IDisposable
    {
        /// <summary>
        /// Header size assumed for every file. The constructor reads past it, and Seek offsets
        /// every position by it.
        /// </summary>
        private const int WavMetadataLength = 44;

        private Stream _fileStream;

        /// <summary>
        /// Scratch bytes for float reads, two per float. The array is kept between calls and
        /// reallocated only when the float buffer length changes.
        /// </summary>
        private byte[] _floatReadingByteBuffer;

        private long _negativePositionSilenceSamplesCount;

        /// <summary>
        /// Divides the whole file length, header included, by 4, so a 4,044-byte file gives 1,011.
        /// </summary>
        public long AudioFramesCount => (_fileStream?.Length / 4L) ?? 0L;

        /// <summary>
        /// Divisor that turns a negative Seek into owed silence.
        /// </summary>
        public int FrameSize => 2;

        /// <summary>
        /// Opens with FileShare.Read so other readers can open the file at the same time. The
        /// stream is left at the first data byte.
        /// </summary>
        public WavPcm16BitAudioDecoder(string path)
        {
            _negativePositionSilenceSamplesCount = 0;

            _fileStream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);

            //  Service wav file metadata is 44 bytes.
            _fileStream.Read(new byte[WavMetadataLength], 0, WavMetadataLength);
        }

        public void Seek(long targetSamplePosition)
        {
            // Seek works in bytes of the PCM data, which starts after the header.
            if (targetSamplePosition > _fileStream.Length - WavMetadataLength)
            {
                // In a 1,044-byte file, targets up to 1,000 are in range; 1,001 parks the stream
                // at its end.
                _negativePositionSilenceSamplesCount = 0;

                _fileStream.Position = _fileStream.Length;
            }
            else if (targetSamplePosition < 0L)
            {
                //  Count negative position as FrameSize instead of just the samples count (1 frame = 2 samples).
                //  Otherwise we will get misfire to the left stereo speaker, for example when we set negative position which is not even.
                _negativePositionSilenceSamplesCount = Math.Abs(targetSamplePosition) / FrameSize;

                // For example, Seek(-10) owes 10 / 2 = 5 silent elements and parks the stream at
                // the first data byte.
                _fileStream.Position = WavMetadataLength;
            }
            else
            {
                _negativePositionSilenceSamplesCount = 0;

                // For example, Seek(100) puts the stream at byte 144.
                _fileStream.Position = WavMetadataLength + targetSamplePosition;
            }
        }

        public int ReadSamples(byte[] buffer, int index, int count)
        {
            // End of data is detected when Position equals Length exactly.
            if (_fileStream.Position == _fileStream.Length)
            {
                AudioDataOperations.FillWithSilence(buffer);

                return 0;
            }

            if (_negativePositionSilenceSamplesCount > 0L)
            {
                if (_negativePositionSilenceSamplesCount >= buffer.Length)
                {
                    _negativePositionSilenceSamplesCount -= buffer.Length;

                    AudioDataOperations.FillWithSilence(buffer);

                    return 0;
                }
                else
                {
                    // Only the bytes after the silent lead-in are read from the file, then copied
                    // in behind the zeros.
                    var realSamplesReadBuffer = new byte[buffer.Length - _negativePositionSilenceSamplesCount];

                    _fileStream.Read(realSamplesReadBuffer, 0, realSamplesReadBuffer.Length);

                    var realSamplesReadBufferIndex = 0;
                    for (var i = 0; i < buffer.Length; i++)
                    {
                        if (i < _negativePositionSilenceSamplesCount)
                        {
                            buffer[i] = 0;
                        }
                        else
                        {
                            _negativePositionSilenceSamplesCount--;

                            buffer[i] = realSamplesReadBuffer[realSamplesReadBufferIndex];
                            realSamplesReadBufferIndex++;
                        }
                    }

                    return realSamplesReadBuffer.Length;
                }
            }

            // With no silence owed, index and count go straight to Stream.Read, which may return
            // fewer bytes than asked for near the end.
            return _fileStream.Read(buffer, index, count);
        }

        public int ReadSamples(float[] buffer, int index, int count)
        {
            if (_fileStream.Position >= _fileStream.Length)
            {
                AudioDataOperations.FillWithSilence(buffer);

                return 0;
            }

            if (_negativePositionSilenceSamplesCount > 0L)
            {
                if (_negativePositionSilenceSamplesCount >= buffer.Length)
                {
                    _negativePositionSilenceSamplesCount -= buffer.Length;

                    AudioDataOperations.FillWithSilence(buffer);

                    return 0;
                }
                else
                {
                    var realSamplesReadBuffer = new float[buffer.Length - _negativePositionSilenceSamplesCount];

                    // Goes through ReadSamplesImpl so the tail holds scaled floats, not raw bytes.
                    ReadSamplesImpl(realSamplesReadBuffer, 0, realSamplesReadBuffer.Length);

                    var realSamplesReadBufferIndex = 0;
                    for (var i = 0; i < buffer.Length; i++)
                    {
                        // Here the counter counts down only while zeros are written, so it ends at
                        // exactly zero. An 8-element buffer owing 2 gets two zeros, then six
                        // converted samples.
                        if (_negativePositionSilenceSamplesCount > 0L)
                        {
                            _negativePositionSilenceSamplesCount--;

                            buffer[i] = 0f;
                        }
                        else
                        {
                            buffer[i] = realSamplesReadBuffer[realSamplesReadBufferIndex];
                            realSamplesReadBufferIndex++;
                        }
                    }

                    // Returns the number of floats requested for the real portion, not the byte
                    // count that ReadSamplesImpl returns.
                    return realSamplesReadBuffer.Length;
                }
            }

            return ReadSamplesImpl(buffer, index, count);
        }

        /// <summary>
        /// Converts from the current stream position, and always rewrites the float buffer in full.
        /// </summary>
        public int ReadSamplesImpl(float[] buffer, int index, int count)
        {
            // Two bytes per 16-bit sample, so a 4,096-float buffer needs an 8,192-byte scratch
            // array.
            if (_floatReadingByteBuffer == null || _floatReadingByteBuffer.Length != (buffer.Length * 2))
            {
                _floatReadingByteBuffer = new byte[buffer.Length * 2];
            }

            // The loop converts the whole buffer, not just readCount, so the scratch buffer is
            // cleared first and a short read at the end of the file leaves silence in the tail.
            Array.Clear(_floatReadingByteBuffer, 0, _floatReadingByteBuffer.Length);
            // Bytes land at offset index * 2 in the scratch array. readCount is in bytes, twice
            // the number of samples read.
            var readCount = _fileStream.Read(_floatReadingByteBuffer, index * 2, count * 2);
            for (var i = 0; i < buffer.Length; i++)
            {
                // Little-endian: the low byte comes first, and the cast to short restores the
                // sign. Bytes FF 7F give 32767, which becomes 1.0; bytes 00 C0 give -16384, which
                // becomes about -0.5.
                buffer[i] = (short)(_floatReadingByteBuffer[i * 2] | (_floatReadingByteBuffer[i * 2 + 1]) << 8);
                buffer[i] /= 32767.0f;
            }

            return readCount;
        }

        public void Dispose()
        {
            // A second call finds a null stream and does nothing more.
            _floatReadingByteBuffer = null;

            _fileStream?.Dispose();
            _fileStream = null;
        }
    }
}
