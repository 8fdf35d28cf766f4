using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Shared.Billing.Abstractions;

namespace Shared.Billing.Service
{
    /// <summary>
    /// Connects to the store for each call and disconnects when it is done.
    /// </summary>
    public class BillingService : IBillingService
    {
        private readonly BaseInAppBilling _inAppBilling;

        public BillingService(BaseInAppBilling inAppBilling)
        {
            _inAppBilling = inAppBilling;
        }

        public async Task<IEnumerable<InAppBillingProduct>> GetInAppBillingPurchaseProductsAsync(string[] productIds)
        {
            try
            {
                if (!await _inAppBilling.ConnectAsync(true))
                {
                    return Enumerable.Empty<InAppBillingProduct>();
                }

                var products = await _inAppBilling.GetProductInfoAsync(ItemType.InAppPurchase, productIds);
                return products.Concat(await _inAppBilling.GetProductInfoAsync(ItemType.Subscription, productIds)).ToList();
            }
            finally
            {
                await _inAppBilling.DisconnectAsync();
            }
        }

        /// <summary>
        /// A paid purchase of the product that was never consumed is consumed for this one, since
        /// the store does not sell a product again while it is owned.
        /// </summary>
        public async Task<PurchaseResult> PurchaseConsumableProductAsync(string productId)
        {
            try
            {
                if (!await _inAppBilling.ConnectAsync(true))
                {
                    return new PurchaseResult(PurchaseStatus.ServicesDisconnected);
                }

                var ownedPurchases = await _inAppBilling.GetPurchasesAsync(ItemType.InAppPurchase);
                var unconsumedPurchase = ownedPurchases.FirstOrDefault(p => p.ProductId == productId
                    && p.State == PurchaseState.Purchased && p.ConsumptionState == ConsumptionState.NoYetConsumed);
                if (unconsumedPurchase != null)
                {
                    return await ConsumeAsync(unconsumedPurchase, PurchaseStatus.ConsumedForThis);
                }

                var purchase = await _inAppBilling.PurchaseAsync(productId, ItemType.InAppPurchase);
                switch (purchase?.State)
                {
                    case PurchaseState.Purchased:
                        return await ConsumeAsync(purchase, PurchaseStatus.Consumed);
                    case PurchaseState.Pending:
                        return new PurchaseResult(PurchaseStatus.Pending, purchase.PurchaseToken);
                    case PurchaseState.Canceled:
                        return new PurchaseResult(PurchaseStatus.UserCanceled);
                    default:
                        return new PurchaseResult(PurchaseStatus.ServicesUnavailable);
                }
            }
            finally
            {
                await _inAppBilling.DisconnectAsync();
            }
        }

        /// <summary>
        /// A purchase the store fails to consume is reported Pending with its token, so it is
        /// recorded and consumed by a later purchases check.
        /// </summary>
        private async Task<PurchaseResult> ConsumeAsync(InAppBillingPurchase purchase, PurchaseStatus consumedStatus)
        {
            var hasConsumed = await _inAppBilling.ConsumePurchaseAsync(purchase.ProductId, purchase.PurchaseToken);
            return new PurchaseResult(hasConsumed ? consumedStatus : PurchaseStatus.Pending, purchase.PurchaseToken);
        }
    }
}
