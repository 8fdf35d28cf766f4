namespace Shared.Billing.Abstractions
{
    /// <summary>
    /// Unknown comes first so that a purchase whose state was never set is not taken as purchased.
    /// </summary>
    public enum PurchaseState
    {
        Unknown,
        Purchased,
        Pending,
        Canceled
    }
}
