using System;

namespace Shared.Billing.Abstractions
{
    public class InAppBillingPurchase
    {
        #region Properties

        public string ProductId { get; set; }

        public PurchaseState State { get; set; }

        /// <summary>
        /// Null when the store does not report an acknowledgement state.
        /// </summary>
        public bool? IsAcknowledged { get; set; }

        public string TransactionIdentifier { get; set; }

        public ConsumptionState ConsumptionState { get; set; }

        public string PurchaseToken { get; set; }

        public DateTime TransactionDateUtc { get; set; }

        #endregion
    }
}
