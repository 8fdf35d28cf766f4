namespace Shared.Billing.Service
{
    public enum PurchaseStatus
    {
        /// <summary>
        /// The store's billing services could not be connected.
        /// </summary>
        ServicesDisconnected,
        /// <summary>
        /// The store did not complete the purchase.
        /// </summary>
        ServicesUnavailable,
        UserCanceled,
        /// <summary>
        /// Bought but not consumed yet: the payment is pending, or the store did not consume it.
        /// </summary>
        Pending,
        /// <summary>
        /// An earlier purchase of the product, paid but never consumed, was consumed for this one
        /// instead of buying it again.
        /// </summary>
        ConsumedForThis,
        Consumed
    }
}
