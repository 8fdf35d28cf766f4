// Stand-in for the store's billing client: it has no purchases, answers product queries from
// its catalogue (storeProducts.json, copied beside it), and every purchase fails, so the app
// stays unpaid. Only a test's own call (AddPurchase) gives it a purchase.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Services;
using Shared.Billing.Abstractions;

[assembly: Xamarin.Forms.Dependency(typeof(BillingStandIn))]

namespace Services
{
    public class BillingStandIn : BaseInAppBilling
    {
        private readonly List<(ItemType ItemType, InAppBillingPurchase Purchase)> _purchases = new List<(ItemType, InAppBillingPurchase)>();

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
            lock (_purchases)
            {
                return Task.FromResult<IEnumerable<InAppBillingPurchase>>(_purchases.Where(p => p.ItemType == itemType).Select(p => p.Purchase).ToList());
            }
        }

        /// <summary>
        /// The catalogue's products of the type among the ids, read at each query, priced in US
        /// dollars.
        /// </summary>
        public override Task<IEnumerable<InAppBillingProduct>> GetProductInfoAsync(ItemType itemType, params string[] productIds)
        {
            var catalogue = Path.Combine(Path.GetDirectoryName(typeof(BillingStandIn).Assembly.Location), "storeProducts.json");
            var products = JArray.Parse(File.ReadAllText(catalogue))
                .Where(p => (string)p["Type"] == itemType.ToString() && productIds.Contains((string)p["Id"]))
                .Select(p => new InAppBillingProduct
                {
                    ProductId = (string)p["Id"],
                    FirstOfferPrice = (decimal)p["Price"],
                    FirstOfferLocalizedPrice = "$" + ((decimal)p["Price"]).ToString("0.00", CultureInfo.InvariantCulture),
                    FirstOfferCurrencyCode = "USD"
                })
                .ToList();
            return Task.FromResult<IEnumerable<InAppBillingProduct>>(products);
        }

        /// <summary>
        /// Every purchase fails (null).
        /// </summary>
        public override Task<InAppBillingPurchase> PurchaseAsync(string productId, ItemType itemType)
        {
            return Task.FromResult<InAppBillingPurchase>(null);
        }

        /// <summary>
        /// Only a purchase it holds is finalized.
        /// </summary>
        public override Task<IDictionary<string, bool>> FinalizePurchaseAsync(params string[] transactionIdentifiers)
        {
            lock (_purchases)
            {
                IDictionary<string, bool> results = transactionIdentifiers.Distinct()
                    .ToDictionary(id => id, id => _purchases.Any(p => p.Purchase.TransactionIdentifier == id));
                return Task.FromResult(results);
            }
        }

        /// <summary>
        /// Only a purchase it holds is consumed, and is then gone.
        /// </summary>
        public override Task<bool> ConsumePurchaseAsync(string productId, string purchaseToken)
        {
            lock (_purchases)
            {
                var removed = _purchases.RemoveAll(p => p.Purchase.ProductId == productId && p.Purchase.PurchaseToken == purchaseToken);
                return Task.FromResult(removed > 0);
            }
        }

        /// <summary>
        /// For tests only: gives the stand-in a purchase. The program never calls it.
        /// </summary>
        internal void AddPurchase(ItemType itemType, InAppBillingPurchase purchase)
        {
            lock (_purchases)
            {
                _purchases.Add((itemType, purchase));
            }
        }
    }
}
