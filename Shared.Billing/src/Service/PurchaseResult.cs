namespace Shared.Billing.Service
{
    public class PurchaseResult
    {
        public PurchaseResult(PurchaseStatus purchaseStatus, string purchaseToken = null)
        {
            PurchaseStatus = purchaseStatus;
            PurchaseToken = purchaseToken;
        }

        #region Properties

        public PurchaseStatus PurchaseStatus { get; }

        /// <summary>
        /// The store's token of the purchase; null when nothing was bought.
        /// </summary>
        public string PurchaseToken { get; }

        #endregion
    }
}
