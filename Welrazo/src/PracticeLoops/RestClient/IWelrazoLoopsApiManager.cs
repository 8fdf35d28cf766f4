/*
 * Async client for the loops catalogue, covering tags by language, headers by query, details by
 * loop ID, share-ID resolution, price tiers, binary file info and data, and interaction events.
 * Every call accepts an optional CancellationToken.
 */
using ApiClient.Models;
using Welrazo.PracticeLoops.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Welrazo.PracticeLoops.RestClient
{
    public interface IWelrazoLoopsApiManager
    {
        Task<List<LoopTag>> GetLoopTagsAsync(string lang, CancellationToken cancellationToken = default);

        Task<List<LoopHeader>> GetLoopHeadersAsync(GetLoopHeadersQueryParameters queryParameters, CancellationToken cancellationToken = default);

        Task<LoopDetails> GetLoopDetailsAsync(Guid loopId, CancellationToken cancellationToken = default);

        /// <summary>
        /// Turns a share ID string into the loop's Guid, the form that the ID-based calls take.
        /// </summary>
        Task<Guid> GetLoopIdFromShareIdAsync(string shareId, CancellationToken cancellationToken = default);

        Task<List<PriceTierInfo>> GetPriceTiersInfoAsync(CancellationToken cancellationToken = default);

        Task<BinaryInfo> GetBinaryInfoAsync(Guid fileId, CancellationToken cancellationToken = default);
        /// <summary>
        /// The reading offset is a long while count is an int, so a single chunk is limited to int
        /// range but its offset is not.
        /// </summary>
        Task<byte[]> GetBinaryDataChunkAsync(Guid fileId, long readingOffset, int count, CancellationToken cancellationToken = default);
        /// <summary>
        /// Writes into a caller-supplied stream, capped at maxBytesCountToDownload bytes, reports
        /// progress through the optional callback, and returns a bool.
        /// </summary>
        Task<bool> DownloadLoopBinaryFileAsync(Stream targetStream, Guid binaryFileId, long maxBytesCountToDownload, Action<LoopDownloadProgress> downloadProgressCallback = null, CancellationToken cancellationToken = default);

        Task PostLoopInteractionEventAsync(LoopInteractionEvent loopInteractionEvent, CancellationToken cancellationToken = default);
    }
}
