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
        private const string ProductId = "welrazo.loop.tier1";

        [Theory]
        [InlineData(PurchaseState.Purchased, true, PurchaseStatus.Consumed)]
        [InlineData(PurchaseState.Purchased, false, PurchaseStatus.Pending)]
        [InlineData(PurchaseState.Pending, true, PurchaseStatus.Pending)]
        [InlineData(PurchaseState.Canceled, true, PurchaseStatus.UserCanceled)]
        public async Task PurchaseMapsTheStoreOutcome(PurchaseState storeState, bool canConsume, PurchaseStatus expected)
        {
            var billing = new TestBilling { PurchaseState = storeState, CanConsume = canConsume };

            var result = await new BillingService(billing).PurchaseConsumableProductAsync(ProductId);

            Assert.Equal(expected, result.PurchaseStatus);
            Assert.Equal(expected == PurchaseStatus.UserCanceled ? null : "token-new", result.PurchaseToken);
            Assert.Equal(storeState == PurchaseState.Purchased, billing.ConsumeRequests.Contains("token-new"));
            Assert.False(billing.IsConnected);
        }

        [Fact]
        public async Task DisconnectedStoreBuysNothing()
        {
            var billing = new TestBilling { CanConnect = false, PurchaseState = PurchaseState.Purchased };

            var result = await new BillingService(billing).PurchaseConsumableProductAsync(ProductId);

            Assert.Equal(PurchaseStatus.ServicesDisconnected, result.PurchaseStatus);
            Assert.Equal(0, billing.PurchaseCalls);
        }

        [Fact]
        public async Task UnconsumedEarlierPurchaseIsConsumedInsteadOfBuyingAgain()
        {
            var billing = new TestBilling { PurchaseState = PurchaseState.Purchased };
            billing.Owned.Add(new InAppBillingPurchase { ProductId = ProductId, State = PurchaseState.Purchased, PurchaseToken = "token-old" });

            var result = await new BillingService(billing).PurchaseConsumableProductAsync(ProductId);

            Assert.Equal(PurchaseStatus.ConsumedForThis, result.PurchaseStatus);
            Assert.Equal("token-old", result.PurchaseToken);
            Assert.Equal(new[] { "token-old" }, billing.ConsumeRequests);
            Assert.Equal(0, billing.PurchaseCalls);
        }

        private class TestBilling : BaseInAppBilling
        {
            public bool CanConnect { get; set; } = true;
            public bool CanConsume { get; set; } = true;
            public PurchaseState PurchaseState { get; set; }
            public bool IsConnected { get; private set; }
            public int PurchaseCalls { get; private set; }
            public List<InAppBillingPurchase> Owned { get; } = new List<InAppBillingPurchase>();
            public List<string> ConsumeRequests { get; } = new List<string>();

            public override Task<bool> ConnectAsync(bool enablePendingPurchases)
            {
                IsConnected = CanConnect;
                return Task.FromResult(CanConnect);
            }

            public override Task DisconnectAsync()
            {
                IsConnected = false;
                return Task.CompletedTask;
            }

            public override Task<IEnumerable<InAppBillingPurchase>> GetPurchasesAsync(ItemType itemType)
            {
                return Task.FromResult<IEnumerable<InAppBillingPurchase>>(Owned);
            }

            public override Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds)
            {
                return Task.FromResult(Enumerable.Empty<InAppBillingProduct>());
            }

            public override Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType)
            {
                PurchaseCalls++;
                return Task.FromResult(PurchaseState == PurchaseState.Canceled ? new InAppBillingPurchase { State = PurchaseState }
                    : new InAppBillingPurchase { ProductId = productId, State = PurchaseState, PurchaseToken = "token-new" });
            }

            public override Task<IDictionary<string, bool>> FinalizePurchaseAsync(params string[] transactionIdentifiers)
            {
                return Task.FromResult<IDictionary<string, bool>>(new Dictionary<string, bool>());
            }

            public override Task<bool> ConsumePurchaseAsync(string productId, string purchaseToken)
            {
                ConsumeRequests.Add(purchaseToken);
                return Task.FromResult(CanConsume);
            }
        }
    }
}
