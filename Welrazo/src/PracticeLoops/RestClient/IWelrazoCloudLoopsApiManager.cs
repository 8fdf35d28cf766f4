/*
 * Async cloud calls for loop ownership, each taking an optional CancellationToken. They reconcile
 * local purchases with cloud-owned loop IDs, read or post ownership for one loop ID, and check
 * eligibility for a price tier.
 */
using Welrazo.PracticeLoops.Models;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Welrazo.PracticeLoops.RestClient
{
    /// <summary>
    /// Syncs loop ownership with the Welrazo Cloud.
    /// </summary>
    public interface IWelrazoCloudLoopsApiManager
    {
        /// <summary>
        /// Returns the resulting list of PracticeLoopsPurchase records.
        /// </summary>
        Task<List<PracticeLoopsPurchase>> SynchronizeLocalWithWelrazoCloudOwnedLoopIds(CancellationToken cancellationToken = default);

        Task<LoopOwnershipInfo> GetLoopOwnershipInfoAsync(System.Guid loopId, CancellationToken cancellationToken = default);

        Task<bool> PostLoopOwnershipGrantedAsync(System.Guid loopId, CancellationToken cancellationToken = default);

        /// <summary>
        /// priceTier is a byte, so tiers can only range from 0 to 255.
        /// </summary>
        Task<bool> GetPriceTierEligibility(byte priceTier, CancellationToken cancellationToken = default);
    }
}
