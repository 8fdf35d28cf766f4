/*
 * Decodes an MP3 stream into raw 32-bit float PCM with NLayer's MpegFile and writes the samples,
 * with no header, to a target stream. ConvertInPlaceAsync wraps ConvertAsync with file handling:
 * it writes the output next to the source under the same name plus .loop and returns that path.
 */
namespace Welrazo.MetronomeAudioTrack.Engine.AudioConverters
{
    using Welrazo.MetronomeAudioTrack.Models;
    using NLayer;
    using Shared.FilePicker.Interfaces;
    using System;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;

    public class Mp3ToPcmFloatAudioConverter : IAudioConverter
    {
        private const string ConversionResultExtension = ".loop";

        private ILocalFileManager _localFileManager;

        public Mp3ToPcmFloatAudioConverter(ILocalFileManager localFileManager)
        {
            _localFileManager = localFileManager;
        }

        public async Task ConvertAsync(Stream sourceStream, Stream targetStream, Action<AudioConverterProgress> conversionProgressCallback = default, CancellationToken cancellationToken = default)
        {
            using (var mpegFile = new MpegFile(sourceStream))
            {
                // Samples are handled in chunks of 32,768 floats. The byte buffer is four times
                // larger, 131,072 bytes, because each float takes 4 bytes.
                var readBuffer = new float[32_768];
                var writeBuffer = new byte[readBuffer.Length * 4];

                var previousMpegFilePosition = 0L;
                while (mpegFile.Position < mpegFile.Length && !cancellationToken.IsCancellationRequested)
                {
                    var samplesRead = mpegFile.ReadSamples(readBuffer, 0, readBuffer.Length);
                    // A negative sample count is clamped to zero, so nothing is copied or written
                    // on that pass.
                    var bytesToWrite = Math.Max(0, samplesRead) * 4;

                    Buffer.BlockCopy(readBuffer, 0, writeBuffer, 0, bytesToWrite);

                    if (!cancellationToken.IsCancellationRequested)
                    {
                        await targetStream.WriteAsync(writeBuffer, 0, bytesToWrite).ConfigureAwait(false);
                    }

                    // Stops if decoding did not advance the position, which keeps a stalled
                    // decoder from looping forever.
                    if (mpegFile.Position <= previousMpegFilePosition)
                    {
                        break;
                    }

                    previousMpegFilePosition = mpegFile.Position;

                    // Progress is measured on the compressed source stream, so it tracks input
                    // bytes consumed, not decoded samples.
                    conversionProgressCallback?.Invoke(new AudioConverterProgress(sourceStream.Position, sourceStream.Length));
                }
            }
        }

        public async Task<string> ConvertInPlaceAsync(string sourceFilePath, Action<AudioConverterProgress> conversionProgressCallback = default, CancellationToken cancellationToken = default)
        {
            // For example, song.mp3 becomes song.mp3.loop.
            var convertedFilePath = sourceFilePath + ConversionResultExtension;

            using (var readingStream = await _localFileManager.OpenFileForReadingAsync(string.Empty, sourceFilePath).ConfigureAwait(false))
            {
                using (var targetFile = await _localFileManager.CreateFileForWritingAsync(string.Empty, convertedFilePath).ConfigureAwait(false))
                {
                    await ConvertAsync(readingStream, targetFile, conversionProgressCallback, cancellationToken).ConfigureAwait(false);
                }
            }

            // On cancellation the loop just stops, so the returned path can point at a partly
            // written file. The source file is left in place.
            return convertedFilePath;
        }
    }
}
