/*
 * Selects in-app products or subscriptions when querying or buying from the store.
 */
namespace Shared.Billing.Abstractions
{
    public enum ItemType
    {
        InAppPurchase,
        Subscription
    }
}
