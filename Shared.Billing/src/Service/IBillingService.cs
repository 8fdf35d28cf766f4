using System.Collections.Generic;
using System.Threading.Tasks;
using Shared.Billing.Abstractions;

namespace Shared.Billing.Service
{
    public interface IBillingService
    {
        /// <summary>
        /// The store's details of the given in-app products and subscriptions; empty when the store
        /// cannot be connected.
        /// </summary>
        Task<IEnumerable<InAppBillingProduct>> GetInAppBillingPurchaseProductsAsync(string[] productIds);

        /// <summary>
        /// Buys the product and consumes the purchase, so it can be bought again.
        /// </summary>
        Task<PurchaseResult> PurchaseConsumableProductAsync(string productId);
    }
}
