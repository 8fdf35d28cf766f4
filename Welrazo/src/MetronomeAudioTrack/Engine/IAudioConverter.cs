/*
 * Converts audio either from one stream into another or in place from a file path, and the
 * in-place variant returns a string. Both accept an optional progress callback, which defaults to
 * null, and a cancellation token, which defaults to none.
 */
using Welrazo.MetronomeAudioTrack.Models;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Welrazo.MetronomeAudioTrack.Engine
{
    public interface IAudioConverter
    {
        Task ConvertAsync(Stream sourceStream, Stream targetStream, Action<AudioConverterProgress> conversionProgressCallback = null, CancellationToken cancellationToken = default);
        Task<string> ConvertInPlaceAsync(string sourceFilePath, Action<AudioConverterProgress> conversionProgressCallback = null, CancellationToken cancellationToken = default);
    }
}
