/*
 * Builds and reads the 44-byte header of a WAV (RIFF) file holding uncompressed PCM audio, and
 * converts, mixes and sizes sample buffers. CreatePcmDataHeaders wraps WritePcmDataHeaders to
 * return a byte array, and ReadPcmDataHeaders reads back the offsets that writer fills. The buffer
 * methods write into arrays the caller passes in. They check that the lengths match before writing
 * anything and throw InvalidOperationException if they do not. Float samples are scaled by the
 * maximum integer of the target width, and bytes are laid out low byte first.
 */
namespace Welrazo.Helpers
{
    using System;
    using System.IO;
    using System.Text;

    public static class AudioDataOperations
    {
        /// <summary>
        /// Returns the header bytes alone; pcmDataLength is the length of the PCM data that follows
        /// these 44 bytes.
        /// </summary>
        public static byte[] CreatePcmDataHeaders(int pcmDataLength, int sampleRate, int bitDepth, int channelsCount)
        {
            using MemoryStream memoryStream = new MemoryStream();
            // The stream is created here and disposed on return, so the caller gets only the
            // copied bytes from ToArray.
            WritePcmDataHeaders(memoryStream, pcmDataLength, sampleRate, bitDepth, channelsCount);
            return memoryStream.ToArray();
        }

        public static void WritePcmDataHeaders(
            Stream stream,
            int pcmDataLength,
            int sampleRate,
            int bitDepth,
            int channelsCount)
        {
            // Integer division, so 16 bits gives 2 bytes and 24 gives 3. Byte rate and block align
            // are derived from this value, e.g. 44100 Hz, 16 bits, 2 channels gives 176400 bytes
            // per second and a block align of 4.
            int bitDepthInBytes = bitDepth / 8;
            int avgBytesPerSec = sampleRate * bitDepthInBytes * channelsCount;
            int blockAlign = bitDepthInBytes * channelsCount;

            var encoding = Encoding.UTF8;
            stream.Write(encoding.GetBytes("RIFF"), 0, 4);
            // RIFF chunk size excludes the "RIFF" tag and this size field: the 36 header bytes after
            // them plus the data.
            stream.Write(BitConverter.GetBytes(pcmDataLength + 36), 0, 4);
            stream.Write(encoding.GetBytes("WAVE"), 0, 4);
            stream.Write(encoding.GetBytes("fmt "), 0, 4);
            // Size of the fmt chunk body that follows: 2+2+4+4+2+2 = 16 bytes.
            stream.Write(BitConverter.GetBytes(16), 0, 4);
            // Format tag 1 marks plain integer PCM.
            stream.Write(BitConverter.GetBytes((short)1), 0, 2);
            stream.Write(BitConverter.GetBytes((short)channelsCount), 0, 2);
            stream.Write(BitConverter.GetBytes(sampleRate), 0, 4);
            stream.Write(BitConverter.GetBytes(avgBytesPerSec), 0, 4);
            stream.Write(BitConverter.GetBytes((short)blockAlign), 0, 2);
            stream.Write(BitConverter.GetBytes((short)bitDepth), 0, 2);
            stream.Write(encoding.GetBytes("data"), 0, 4);
            // The data chunk size is the PCM length alone. The sizes of the ten fields written
            // above (4+4+4+4+4+2+2+4+4+2+2) add up to 36, which with these 8 makes the fixed
            // 44-byte header.
            stream.Write(BitConverter.GetBytes(pcmDataLength), 0, 4);
        }

        public static (int sampleRate, int bitDepth, int channelsCount) ReadPcmDataHeaders(byte[] pcmHeaders)
        {
            // Only a header of exactly the size WritePcmDataHeaders produces is accepted, since
            // the fields below are read at fixed offsets.
            if (pcmHeaders.Length != 44)
            {
                throw new ArgumentException(
                    $"PCM data headers must have exactly 44 bytes, but had {pcmHeaders.Length}.");
            }

            short channelsCount = BitConverter.ToInt16(pcmHeaders, 22);
            int sampleRate = BitConverter.ToInt32(pcmHeaders, 24);
            int avgBytesPerSec = BitConverter.ToInt32(pcmHeaders, 28);
            // The bit depth is rebuilt from the byte rate rather than read from offset 34, e.g.
            // 176400 / 2 channels / 44100 Hz = 2 bytes, times 8 = 16. A header with zero channels
            // or zero sample rate makes this integer division throw.
            int bitDepth = avgBytesPerSec / channelsCount / sampleRate * 8;
            return (sampleRate, bitDepth, channelsCount);
        }

        public static int CalculateSamplesPlaybackTimeLength(
            int samplesCount,
            int sampleRate,
            int bitDepth,
            int channelsCount)
        {
            int bitDepthInBytes = bitDepth / 8;
            int avgBytesPerSec = sampleRate * bitDepthInBytes * channelsCount;
            // Divides the count by the bytes per second and scales the result to milliseconds,
            // truncated, e.g. 88200 with 44100 Hz, 16 bits, 2 channels gives 500.
            return (int)(((double)samplesCount / avgBytesPerSec) * 1000);
        }

        public static void SumBuffers(
            float[] buffer1,
            float[] buffer2,
            float[] result,
            Func<float, int, float> buffer1TransfromFunction = null,
            Func<float, int, float> buffer2TransfromFunction = null)
        {
            // All three arrays must be the same length; result may be the same array as an input,
            // since each index is read before it is written.
            if (buffer1.Length != buffer2.Length || buffer2.Length != result.Length)
            {
                throw new InvalidOperationException("All arrays have to be of the same size.");
            }

            for (int i = 0; i < result.Length; i++)
            {
                // The transforms apply only when both are given; if just one is non-null, the
                // plain sum below is used and that transform is ignored.
                if (buffer1TransfromFunction != null && buffer2TransfromFunction != null)
                {
                    result[i] = buffer1TransfromFunction(buffer1[i], i) + buffer2TransfromFunction(buffer2[i], i);
                }
                else
                {
                    result[i] = buffer1[i] + buffer2[i];
                }
            }
        }

        public static void TransformBuffer(
            float[] buffer,
            float[] result,
            Func<float, int, float> bufferTransformFunction)
        {
            if (buffer.Length != result.Length)
            {
                throw new InvalidOperationException("Both arrays have to be of the same size.");
            }

            for (int i = 0; i < buffer.Length; i++)
            {
                result[i] = bufferTransformFunction(buffer[i], i);
            }
        }

        public static void ConvertFloatToPcm16Byte(float[] source, byte[] target, float gain = 1)
        {
            if (source.Length * 2 != target.Length)
            {
                throw new InvalidOperationException("Target byte array have to be twice the size of the source size.");
            }

            short temp;
            for (int i = 0; i < source.Length; i++)
            {
                // Scales into the short range and truncates, e.g. 0.5 gives 16383 (0x3FFF), stored
                // as bytes 0xFF then 0x3F.
                temp = (short)(source[i] * short.MaxValue * gain);
                target[i * 2] = (byte)(temp & 0xff);
                // The mask keeps the high byte and the shift moves it down, giving the second of
                // the two little-endian bytes.
                target[(i * 2) + 1] = (byte)((temp & 0xff00) >> 8);
            }
        }

        public static void ConvertFloatToPcm32Byte(float[] source, byte[] target, float gain = 1)
        {
            if (source.Length * 4 != target.Length)
            {
                throw new InvalidOperationException("Target byte array have to be four times the size of the source size.");
            }

            int temp;
            for (int i = 0; i < source.Length; i++)
            {
                // Same scaling as the 16-bit version against int.MaxValue; the four bytes follow
                // from lowest to highest.
                temp = (int)(source[i] * int.MaxValue * gain);
                target[i * 4] = (byte)(temp & 0xff);
                target[(i * 4) + 1] = (byte)((temp >> 8) & 0xff);
                target[(i * 4) + 2] = (byte)((temp >> 16) & 0xff);
                target[(i * 4) + 3] = (byte)((temp >> 24) & 0xff);
            }
        }

        public static void ConvertPcm16ByteToFloat(byte[] source, float[] target)
        {
            if (source.Length != target.Length * 2)
            {
                throw new InvalidOperationException("Source byte array have to be twice the size of the target size.");
            }

            short temp;
            for (int i = 0; i < target.Length; i++)
            {
                // Rebuilds the little-endian sample, and the cast to short restores its sign, e.g.
                // bytes 0x01, 0x80 give 0x8001 = -32767.
                temp = (short)(source[i * 2] | (source[(i * 2) + 1] << 8));
                // Divides by short.MaxValue, the inverse of the 16-bit conversion above, so -32767
                // maps to -1.0.
                target[i] = temp / (float)short.MaxValue;
            }
        }

        public static int CalculateMetronomeTickSamplesCount(
            int frameRate,
            int samplesPerFrameChannel,
            int channels,
            int tempo,
            int barBase)
        {
            // Beats per minute converted to frames per beat, e.g. tempo 120 at 50 frames per second
            // gives 25.
            double framesPerBeat = (60.0 / tempo) * frameRate;
            int helperNotesCount = StaticHelpers.CalculateHelperNotesCount(barBase);
            // Frames per beat are truncated and split evenly across the helper notes, then
            // converted to interleaved samples. For example, 25 frames with 4 helper notes gives 6
            // frames, times samples per frame channel, times channels.
            return ((int)framesPerBeat / helperNotesCount) * samplesPerFrameChannel * channels;
        }

        public static void FillWithSilence<TBuffer>(TBuffer[] buffer)
        {
            for (int i = 0; i < buffer.Length; i++)
            {
                // default(TBuffer) is zero for numeric sample types, which reads as silence.
                buffer[i] = default(TBuffer);
            }
        }
    }
}
