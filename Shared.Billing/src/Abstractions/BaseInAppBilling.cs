using System.Collections.Generic;
using System.Threading.Tasks;

namespace Shared.Billing.Abstractions
{
    /// <summary>
    /// The store's billing client, implemented by each platform.
    /// </summary>
    public abstract class BaseInAppBilling
    {
        /// <returns>False when the store's billing services cannot be reached.</returns>
        public abstract Task<bool> ConnectAsync(bool enablePendingPurchases);

        public abstract Task DisconnectAsync();

        public abstract Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType);

        public abstract Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds);

        /// <summary>
        /// Starts the store's purchase flow. The returned purchase has State Canceled when the user
        /// cancels it and Pending while its payment is pending; null means the purchase failed.
        /// </summary>
        public abstract Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType);

        /// <summary>
        /// Acknowledges purchases, so the store does not refund them.
        /// </summary>
        /// <returns>For each transaction identifier, whether it was finalized.</returns>
        public abstract Task<IDictionary<string, bool>> FinalizePurchaseAsync(params string[] transactionIdentifiers);

        /// <returns>True when the store has consumed the purchase, so the product can be bought again.</returns>
        public abstract Task<bool> ConsumePurchaseAsync(string productId, string purchaseToken);
    }
}
