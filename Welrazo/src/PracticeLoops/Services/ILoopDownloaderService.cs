/*
 * Loop acquisition split into steps: prevalidating a points or money purchase, purchasing the
 * content with points, with money or for free, and downloading the loop contents or a single
 * binary. Purchase and download steps report progress text through a callback and return a
 * LoopDownloaderResult.
 */
using Welrazo.PracticeLoops.Models;
using Welrazo.Timing;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Welrazo.PracticeLoops.Services
{
    public interface ILoopDownloaderService
    {
        Task<LoopDownloaderResult> PrevalidateWelrazoPointsPurchaseAsync(Guid loopId, int welrazoPointsPrice, CancellationToken cancellationToken = default);
        Task<LoopDownloaderResult> PrevalidateMoneyPurchaseAsync(Guid loopId, CancellationToken cancellationToken = default);
        Task<LoopDownloaderResult> PurchaseContentWithWelrazoPointsAsync(Guid purchasingLoopId, byte priceTier, Action<string> progressMessagesCallback);
        /// <summary>
        /// The money purchase additionally takes an ad-free time bonus in seconds and a product ID.
        /// Only the two prevalidation methods accept a CancellationToken.
        /// </summary>
        Task<LoopDownloaderResult> PurchaseContentWithMoneyAsync(Guid purchasingLoopId, byte priceTier, int adFreeTimeBonusSeconds, string productId, Action<string> progressMessagesCallback);
        Task<LoopDownloaderResult> PurchaseContentForFreeAsync(Guid purchasingLoopId, byte priceTier, Action<string> progressMessagesCallback);
        // Called after the purchase has been confirmed
        Task<LoopDownloaderResult> DownloadWelrazoLoopContentsAsync(Guid purchasedLoopId, int selectedPlaylistId, Action<string> progressMessagesCallback);
        /// <summary>
        /// Takes a binary file ID with no playlist ID, unlike DownloadWelrazoLoopContentsAsync,
        /// which takes a loop ID and a playlist ID.
        /// </summary>
        Task<LoopDownloaderResult> DownloadWelrazoLoopBinaryAsync(Guid binaryFileId, Action<string> progressMessagesCallback);
    }
}
