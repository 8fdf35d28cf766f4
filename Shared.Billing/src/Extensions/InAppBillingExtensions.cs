using System.Collections.Generic;

namespace Shared.Billing.Extensions
{
    public static class InAppBillingExtensions
    {
        /// <summary>
        /// True only when the finalization results report this transaction as finalized.
        /// </summary>
        public static bool IsPurchaseFinalized(this IDictionary<string, bool> finalizationResults, string transactionIdentifier)
        {
            return finalizationResults != null && finalizationResults.TryGetValue(transactionIdentifier, out var isFinalized) && isFinalized;
        }
    }
}
