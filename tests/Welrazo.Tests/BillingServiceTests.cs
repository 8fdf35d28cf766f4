/*
 * Checks that a consumable purchase the store reports as bought, but then refuses to consume,
 * comes back Pending with its token. A private BaseInAppBilling subclass connects at once and
 * lists no products or earlier purchases. It answers every purchase with Purchased and a fixed
 * token, and it records each consume request while failing it. The test reads both the service's
 * result and the tokens that were recorded.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Shared.Billing.Abstractions;
using Shared.Billing.Service;
using Xunit;

namespace Welrazo.Tests
{
    public class BillingServiceTests
    {
        /// <summary>
        /// A bought purchase the store cannot consume is Pending with its token, so the loops
        /// purchase records it and a later purchases check consumes it.
        /// </summary>
        [Fact]
        public async Task BoughtPurchaseTheStoreCannotConsumeIsPendingWithItsToken()
        {
            var billing = new TestBilling();

            // TestBilling answers this purchase as Purchased with "token-new". The Pending status
            // expected below can therefore only come from the consume step that follows, which
            // fails.
            var result = await new BillingService(billing).PurchaseConsumableProductAsync("welrazo.loop.tier1");

            Assert.Equal((PurchaseStatus.Pending, "token-new"), (result.PurchaseStatus, result.PurchaseToken));
            // A single recorded request that carries the bought token shows that the service asked
            // once to consume exactly that purchase.
            Assert.Equal(new[] { "token-new" }, billing.ConsumeRequests);
        }

        private class TestBilling : BaseInAppBilling
        {
            /// <summary>
            /// Tokens passed to ConsumePurchaseAsync, in call order.
            /// </summary>
            public List<string> ConsumeRequests { get; } = new List<string>();

            public override Task<bool> ConnectAsync(bool enablePendingPurchases)
            {
                return Task.FromResult(true);
            }

            public override Task DisconnectAsync()
            {
                return Task.CompletedTask;
            }

            public override Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
            {
                return Task.FromResult(Enumerable.Empty<InAppBillingPurchase>());
            }

            public override Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds)
            {
                return Task.FromResult(Enumerable.Empty<InAppBillingProduct>());
            }

            public override Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType)
            {
                return Task.FromResult(new InAppBillingPurchase { ProductId = productId, State = PurchaseState.Purchased, PurchaseToken = "token-new" });
            }

            public override Task<IDictionary<string, bool>> FinalizePurchaseAsync(params string[] transactionIdentifiers)
            {
                return Task.FromResult<IDictionary<string, bool>>(new Dictionary<string, bool>());
            }

            public override Task<bool> ConsumePurchaseAsync(string productId, string purchaseToken)
            {
                ConsumeRequests.Add(purchaseToken);
                // Every consume attempt fails, which is the case under test.
                return Task.FromResult(false);
            }
        }
    }
}
