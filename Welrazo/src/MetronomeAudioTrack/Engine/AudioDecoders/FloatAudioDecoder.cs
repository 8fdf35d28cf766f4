using System;
using System.IO;
using Welrazo.Helpers;

namespace Welrazo.MetronomeAudioTrack.Engine.AudioDecoders
{
    public class FloatAudioDecoder : IAudioDecoder
    {
        #region Constructors

        /// <summary>
        /// Constructs a Float decoder for a float file at a given path.
        /// </summary>
        public FloatAudioDecoder(string path)
        {
            // A decoder opened from a path owns its file stream and closes it in Dispose.
            _floatStream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read);
            _isOwningStream = true;

            _negativePositionSilenceSamplesCount = 0;
            _floatReadingByteBuffer = null;
        }

        /// <summary>
        /// Constructs a Float decoder for a float file as a stream.
        /// If the stream is going to be controlled externally, it should not dispose itself via the <see cref="Dispose"/> method.
        /// </summary>
        public FloatAudioDecoder(Stream stream)
        {
            _floatStream = stream;
            _isOwningStream = false;

            _negativePositionSilenceSamplesCount = 0;
            _floatReadingByteBuffer = null;
        }

        #endregion

        #region Private Fields

        private Stream _floatStream;
        private bool _isOwningStream;
        private long _negativePositionSilenceSamplesCount;
        private byte[] _floatReadingByteBuffer;

        #endregion

        #region Properties

        /// <summary>
        /// The number of audio frames that are present in the specified file stream.
        /// </summary>
        public long AudioFramesCount => _floatStream?.Length / FrameSize ?? 0;

        /// <summary>
        /// The fixed frame size of a single PCM Float audio frame
        /// </summary>
        public int FrameSize => 4;

        #endregion

        public void Seek(long targetSamplePosition)
        {
            // Positions are compared with and assigned to the stream as byte offsets, so callers
            // pass byte positions.
            if (targetSamplePosition > _floatStream.Length)
            {
                _negativePositionSilenceSamplesCount = 0;
                _floatStream.Position = _floatStream.Length;
            }
            else if (targetSamplePosition < 0)
            {
                // A negative byte position becomes a count of leading silent samples, e.g. -400
                // bytes gives 100 zero floats.
                _negativePositionSilenceSamplesCount = Math.Abs(targetSamplePosition) / FrameSize;
                _floatStream.Position = 0;
            }
            else
            {
                _negativePositionSilenceSamplesCount = 0;
                _floatStream.Position = targetSamplePosition;
            }
        }

        public int ReadSamples(byte[] buffer, int index, int count)
        {
            throw new InvalidOperationException("This is a float-only decoder.");
        }

        public int ReadSamples(float[] buffer, int index, int count)
        {
            if (_floatStream.Position >= _floatStream.Length)
            {
                AudioDataOperations.FillWithSilence(buffer);
                return 0;
            }

            // If the target sample is negative, we feed silence (zeros) into the buffer.
            if (_negativePositionSilenceSamplesCount > 0)
            {
                // Each call that is entirely silence uses up one buffer length of the pending
                // silence.
                if (_negativePositionSilenceSamplesCount >= buffer.Length)
                {
                    _negativePositionSilenceSamplesCount -= buffer.Length;
                    AudioDataOperations.FillWithSilence(buffer);
                    return 0;
                }
                else
                {
                    // Only the part after the silence is read from the file, e.g. 30 silent
                    // samples in a 100-sample buffer read 70.
                    float[] tempBuffer = new float[buffer.Length - _negativePositionSilenceSamplesCount];
                    ReadSamplesImpl(tempBuffer, 0, tempBuffer.Length);

                    int sourceBufferIndex = 0;
                    for (int i = 0; i < buffer.Length; i++)
                    {
                        if (_negativePositionSilenceSamplesCount > 0)
                        {
                            _negativePositionSilenceSamplesCount--;
                            buffer[i] = 0;
                        }
                        else
                        {
                            buffer[i] = tempBuffer[sourceBufferIndex];
                            sourceBufferIndex++;
                        }
                    }
                    // Returns a sample count here, while the other paths return bytes read.
                    return tempBuffer.Length;
                }
            }

            // If the stream position isn't negative, read samples normally
            return ReadSamplesImpl(buffer, index, count);
        }

        private int ReadSamplesImpl(float[] buffer, int index, int count)
        {
            if (_floatReadingByteBuffer == null || _floatReadingByteBuffer.Length != buffer.Length * 4)
                _floatReadingByteBuffer = new byte[buffer.Length * 4];

            // Bytes are read into the scratch buffer and then copied in whole, so the scratch buffer
            // is cleared first and a short read at the end of the file leaves zeros in the tail.
            Array.Clear(_floatReadingByteBuffer, 0, _floatReadingByteBuffer.Length);
            int resultBytesRead = _floatStream.Read(_floatReadingByteBuffer, index * FrameSize, count * FrameSize);
            Buffer.BlockCopy(_floatReadingByteBuffer, 0, buffer, 0, _floatReadingByteBuffer.Length);
            
            return resultBytesRead;
        }

        public void Dispose()
        {
            _floatReadingByteBuffer = null;
            if (_isOwningStream) _floatStream?.Dispose();
            _floatStream = null;
        }
    }
}
