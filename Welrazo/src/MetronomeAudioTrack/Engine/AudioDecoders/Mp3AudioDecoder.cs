/*
 * Decodes MP3 data through NLayer's MpegFile and serves it as raw bytes or as floats, including
 * positions before the start of the audio. A negative Seek records how much silence is owed. Both
 * ReadSamples overloads play that silence out before real decoded data, then fall back to direct
 * reads. Past the end the buffer is filled with silence and 0 is returned.
 */
namespace Welrazo.MetronomeAudioTrack.Engine.AudioDecoders
{
    using Welrazo.Helpers;
    using NLayer;
    using System;
    using System.IO;

    public class Mp3AudioDecoder : IAudioDecoder, IDisposable
    {
        private MpegFile _mpegFile;

        /// <summary>
        /// Silence still owed from a negative Seek, counted in buffer elements. Seek sets it and
        /// ReadSamples uses it up.
        /// </summary>
        private long _negativePositionSilenceSamplesCount;

        /// <summary>
        /// Divides MpegFile.Length by 4 bytes per float times the channel count, so a Length of 800
        /// on a two-channel file gives 100 frames.
        /// </summary>
        public long AudioFramesCount => (_mpegFile?.Length / (4 * _mpegFile.Channels)) ?? 0L;

        public int FrameSize => 4;

        public Mp3AudioDecoder(string path)
        {
            _negativePositionSilenceSamplesCount = 0;

            _mpegFile = new MpegFile(path);
        }

        public Mp3AudioDecoder(Stream stream)
        {
            _negativePositionSilenceSamplesCount = 0;

            _mpegFile = new MpegFile(stream);
        }

        /// <summary>
        /// Positions use the same units as MpegFile.Position. A target past the end clamps to the
        /// end, so the next read returns silence.
        /// </summary>
        public void Seek(long targetSamplePosition)
        {
            if (targetSamplePosition > _mpegFile.Length)
            {
                _negativePositionSilenceSamplesCount = 0;

                _mpegFile.Position = _mpegFile.Length;
            }
            else if (targetSamplePosition < 0L)
            {
                //  Count negative position as FrameSize instead of just the samples count (1 frame = 2 samples).
                //  Otherwise we will get misfire to the left stereo speaker, for example when we set negative position which is not even.
                _negativePositionSilenceSamplesCount = Math.Abs(targetSamplePosition) / FrameSize;

                // For example, Seek(-10) owes 10 / 4 = 2 silent elements and rewinds the decoder
                // to the start.
                _mpegFile.Position = 0L;
            }
            else
            {
                _negativePositionSilenceSamplesCount = 0;

                _mpegFile.Position = targetSamplePosition;
            }
        }

        public int ReadSamples(byte[] buffer, int index, int count)
        {
            if (_mpegFile.Position >= _mpegFile.Length)
            {
                AudioDataOperations.FillWithSilence(buffer);

                return 0;
            }

            if (_negativePositionSilenceSamplesCount > 0L)
            {
                // If the owed silence covers the whole buffer, the buffer is zeroed, the debt
                // shrinks by the buffer length and the decoder does not move.
                if (_negativePositionSilenceSamplesCount >= buffer.Length)
                {
                    _negativePositionSilenceSamplesCount -= buffer.Length;

                    AudioDataOperations.FillWithSilence(buffer);

                    return 0;
                }
                else
                {
                    // Otherwise only the remainder after the silent lead-in is decoded: an
                    // 8-element buffer owing 2 decodes 6.
                    var realSamplesReadBuffer = new byte[buffer.Length - _negativePositionSilenceSamplesCount];

                    _mpegFile.ReadSamples(realSamplesReadBuffer, 0, realSamplesReadBuffer.Length);

                    var realSamplesReadBufferIndex = 0;
                    for (var i = 0; i < buffer.Length; i++)
                    {
                        if (i < _negativePositionSilenceSamplesCount)
                        {
                            buffer[i] = 0;
                        }
                        else
                        {
                            // The counter drops once per copied element, so it ends at or below
                            // zero and later calls take the direct read. The i < count test is
                            // checked before each decrement, so exactly the first owed elements
                            // are zeroed.
                            _negativePositionSilenceSamplesCount--;

                            buffer[i] = realSamplesReadBuffer[realSamplesReadBufferIndex];
                            realSamplesReadBufferIndex++;
                        }
                    }

                    // Reports the size of the decoded portion that was requested, not the count
                    // MpegFile actually returned.
                    return realSamplesReadBuffer.Length;
                }
            }

            // With no silence owed, index and count pass through to the decoder unchanged.
            return _mpegFile.ReadSamples(buffer, index, count);
        }

        /// <summary>
        /// Handles silence the same way as the byte overload, with 0f as the silent value.
        /// </summary>
        public int ReadSamples(float[] buffer, int index, int count)
        {
            if (_mpegFile.Position >= _mpegFile.Length)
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

                    _mpegFile.ReadSamples(realSamplesReadBuffer, 0, realSamplesReadBuffer.Length);

                    var realSamplesReadBufferIndex = 0;
                    for (var i = 0; i < buffer.Length; i++)
                    {
                        if (i < _negativePositionSilenceSamplesCount)
                        {
                            buffer[i] = 0f;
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

            //  Samples read buffer from .mp3 file is in the [-1:1] range. A short read at the end
            //  leaves the rest of the cleared buffer silent.
            Array.Clear(buffer, index, count);
            return _mpegFile.ReadSamples(buffer, index, count);
        }

        public void Dispose()
        {
            _mpegFile.Dispose();
        }
    }
}
